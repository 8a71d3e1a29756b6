using System.IO;
using Dramelin.Launcher;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher.Startup
{
    static class Mirrors
    {
        /// <summary>
        /// Initial values come from a static initialiser.
        /// </summary>
        internal static readonly MirrorList All;
        internal static readonly Stream Resource;
        internal static int Revision;

        /// <summary>
        /// The built-in list is the embedded mirrors.json, read through the same parse as a
        /// downloaded one; a list that does not parse fails the type's initialisation.
        /// </summary>
        static Mirrors()
        {
            Resource = typeof(Mirrors).Assembly.GetManifestResourceStream("mirrors.json");
            var bytes = new MemoryStream();
            Resource.CopyTo(bytes);
            FSharpResult<MirrorList, string> parsed = MirrorListModule.parse(bytes.ToArray());
            All = parsed.IsOk ? parsed.ResultValue : Operators.FailWith<MirrorList>("built-in mirrors.json: " + parsed.ErrorValue);
        }
    }
}
