using System.IO;
using Dramelin.Launcher;

namespace aa.af.Launcher
{
    static class Mirrors
    {
        /// <summary>
        /// Initial values come from a static initialiser.
        /// </summary>
        internal static readonly MirrorList All;
        internal static readonly Stream Resource;
        internal static int Revision;
    }
}
