using System.Reflection;
using Microsoft.FSharp.Core;

namespace aa.af.Launcher {
  internal static class Product {
    /// <summary>
    /// Only BuildCounter lacks readonly, so it is the only field here that can change after type
    /// initialization.
    /// </summary>
    internal static readonly string ProductName;
    internal static readonly Assembly LauncherAssembly;
    internal static readonly Assembly EntryAssembly;
    internal static readonly AssemblyInformationalVersionAttribute ProductVersionInfo;
    internal static readonly string VersionString;
    internal static readonly int MajorVersion;
    internal static int BuildCounter;
  }
}
