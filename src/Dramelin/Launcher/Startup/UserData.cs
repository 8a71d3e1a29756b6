/*
 * Exposes process-wide static state: a relative config file path under userdata/base, and a
 * writable integer status.
 */
using System.Diagnostics;
using System.IO;

namespace Dramelin.Launcher.Startup
{
	internal static class UserData
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly string ConfigFilePath = Path.Combine("userdata", "base", "q3config.cfg");

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static int ConfigStatus;
	}
}
