/*
 * Holds shared static state, a cached invariant culture and a mutable integer code, both hidden
 * from debugger variable windows.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Dramelin.Launcher.Startup
{
    internal static class Presentation
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly CultureInfo InvariantCulture;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int StateCode;

        static Presentation()
        {
            InvariantCulture = CultureInfo.InvariantCulture;
        }
    }
}
