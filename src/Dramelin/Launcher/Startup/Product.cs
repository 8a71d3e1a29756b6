/*
 * Reads facts about the running program once, at type initialisation: the informational version
 * and its part before the first '+', the build part of the assembly version, and the entry
 * assembly.
 */
using System.Reflection;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher.Startup {
  internal static class Product {
    internal static readonly string Version = typeof(Product).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
    internal static readonly Assembly MainAssembly = typeof(Product).Assembly;
    internal static readonly Assembly SupportAssembly = Assembly.GetEntryAssembly();
    internal static readonly AssemblyInformationalVersionAttribute InformationalVersion = MainAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
    /// <summary>
    /// For example, "1.4.0+abc" gives "1.4.0", and a version without '+' is kept whole.
    /// </summary>
    internal static readonly string ShortVersion = Version.Split('+')[0];
    internal static readonly int BuildNumber = MainAssembly.GetName().Version.Build;
    internal static int BuildCounter;
  }
}
