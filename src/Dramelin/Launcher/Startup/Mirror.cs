/*
 * Holds one shared MirrorOptions value and, on the class's first use, raises the process-wide HTTP
 * connection limit to at least 16.
 */
using System;
using System.Net;

namespace Dramelin.Launcher.Startup
{
    internal static class Mirror
    {
        internal static readonly global::Dramelin.Launcher.Mirror.MirrorOptions Options = new global::Dramelin.Launcher.Mirror.MirrorOptions(
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(3),
            TimeSpan.FromSeconds(2),
            5,
            TimeSpan.FromSeconds(60));

        internal static int Counter;

        static Mirror()
        {
            var current = ServicePointManager.DefaultConnectionLimit;
            // The limit only ever goes up: a limit of 2 becomes 16, while 32 stays 32.
            ServicePointManager.DefaultConnectionLimit = current < 16 ? 16 : current;
        }
    }
}
