/*
 * Keeps startup values shared across the process: a two-second retry delay, one ManifestRules
 * instance built once with true, and a launch attempt counter.
 */
using System;
using System.Diagnostics;

namespace Dramelin.Launcher.Startup
{
    internal static class Remove
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(2.0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Dramelin.Launcher.ManifestRules Rules = new Dramelin.Launcher.ManifestRules(true);

        /// <summary>
        /// Unlike the readonly fields above, callers can change this count; it starts at zero.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int LaunchAttempts;
    }
}
