using Microsoft.FSharp.Collections;
using Dramelin.Launcher;

namespace Dramelin.Launcher.Startup
{
    /// <summary>
    /// Built-in keys that signed downloads are checked against.
    /// </summary>
    internal static class TrustedKeys
    {
        /// <summary>
        /// Two keys, in this order; Dramelin.Launcher.Minisign.publicKey is handed each string when this class is
        /// first touched.
        /// </summary>
        internal static readonly FSharpList<Dramelin.Launcher.Minisign.PublicKey> Keys = FSharpList<Dramelin.Launcher.Minisign.PublicKey>.Cons(
            Dramelin.Launcher.Minisign.publicKey("RWTgmDtTs62l5OBn6eLMwDIdVLyYwRevVXDTXjTnCRFZW/VZjJDZGPh6"),
            FSharpList<Dramelin.Launcher.Minisign.PublicKey>.Cons(
                Dramelin.Launcher.Minisign.publicKey("RWQ7xr0Vt5xzx7eJH2rquGI+oSR8Lq9LxvV54+cIM3dKPtVjzMMyiwpE"),
                FSharpList<Dramelin.Launcher.Minisign.PublicKey>.Empty));

        internal static int Version;

        static TrustedKeys()
        {
        }
    }
}
