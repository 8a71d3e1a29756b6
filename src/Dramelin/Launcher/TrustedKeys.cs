/*
 * Gives other code public read access to the startup key list, the two Minisign keys in order,
 * through one property.
 */
namespace Dramelin.Launcher {
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class TrustedKeys {
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static global::Microsoft.FSharp.Collections.FSharpList<global::Dramelin.Launcher.Minisign.PublicKey> PublicKeys {
      get {
        // Each call returns the same list, which is built once when Startup.TrustedKeys is first
        // used.
        return global::Dramelin.Launcher.Startup.TrustedKeys.Keys;
      }
    }
  }
}
