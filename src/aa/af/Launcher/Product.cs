using System.Reflection;
using Microsoft.FSharp.Core;

namespace aa.af.Launcher {
  internal static class Product {
    /// <summary>
    /// Only BuildCounter lacks readonly, so it is the only field here that can change after type
    /// initialization.
    /// </summary>
    internal static readonly string hdi = typeof(Product).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
    internal static readonly Assembly hdj = typeof(Product).Assembly;
    internal static readonly Assembly hdk = Assembly.GetEntryAssembly();
    internal static readonly AssemblyInformationalVersionAttribute hdl = hdj.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
    internal static readonly string hdm = hdi.Split('+')[0];
    internal static readonly int hdn = hdj.GetName().Version.Build;
    internal static int BuildCounter;
  }
}
