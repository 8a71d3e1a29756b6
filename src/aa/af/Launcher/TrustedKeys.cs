using Microsoft.FSharp.Collections;
using Dramelin.Launcher;

namespace aa.af.Launcher
{
    /// <summary>
    /// Built-in keys that signed downloads are checked against.
    /// </summary>
    internal static class TrustedKeys
    {
        /// <summary>
        /// Two keys, in this order; Minisign.publicKey is handed each string when this class is
        /// first touched.
        /// </summary>
        internal static readonly FSharpList<Minisign.PublicKey> Keys = FSharpList<Minisign.PublicKey>.Cons(
            Minisign.publicKey("RWTgmDtTs62l5OBn6eLMwDIdVLyYwRevVXDTXjTnCRFZW/VZjJDZGPh6"),
            FSharpList<Minisign.PublicKey>.Cons(
                Minisign.publicKey("RWQ7xr0Vt5xzx7eJH2rquGI+oSR8Lq9LxvV54+cIM3dKPtVjzMMyiwpE"),
                FSharpList<Minisign.PublicKey>.Empty));

        internal static int Version;

        static TrustedKeys()
        {
        }
    }
}
