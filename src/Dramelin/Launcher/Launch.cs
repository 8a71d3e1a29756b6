using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// Starting the game from an installed build, and the tidy-up of the
    /// launcher's trash folder.
    /// </summary>
    public static partial class Launch
    {
        /// <summary>
        /// The game executable. Each channel/build directory holds its own copy, so
        /// `start` runs this by path and never resolves it by name.
        /// </summary>
        public static string gameExe => "dramelin.exe";

        /// <summary>
        /// The launcher's own executable name.
        /// </summary>
        public static string launcherExe => "dramelin-launcher.exe";

        public static int maxRootBytes => 140;

        /// <summary>
        /// Whether a local copy of Quake III Arena is offered to the game, as
        /// `baseq3/pak0.pk3` under the install root. Only an existence test.
        /// </summary>
        public static bool hasLocalQuake3(Install.Layout layout)
        {
            // The file is not opened or validated, so a truncated pak0.pk3 still counts.
            return File.Exists(Path.Combine(layout.root, "baseq3", "pak0.pk3"));
        }

        /// <summary>
        /// The command line for a play session: the redirected save root, then the pak
        /// override when a local copy is supplied.
        /// </summary>
        public static string arguments(Install.Layout layout, bool localQuake3)
        {
            var prefix = string.Format("+set fs_homepath \"{0}\"", Path.Combine(layout.root, "userdata"));
            return localQuake3 ? string.Format("{0} +set fs_q3apath \"{1}\"", prefix, layout.root) : prefix;
        }

        /// <summary>
        /// Starts the game from an installed build, after checking that the build is
        /// installed, that it holds the game executable and that the install root is usable.
        /// </summary>
        public static FSharpResult<int, UpdateError> start(Install.Layout layout, Channel channel, BuildVersion version, string extraArguments)
        {
            string installed = Path.Combine(layout.Channel(channel), version.name), target = Path.Combine(installed, Launch.gameExe);
            // The install set is checked before the file. A build that is not installed reports
            // that, even when a stray folder with an executable happens to exist.
            if(!SetModule.Contains(version, Install.installed(layout, channel)))
            {
                // The message names the channel as testing or production, followed by the build's
                // name.
                var channelName = (channel.IsTesting ? "testing" : "production");
                return FSharpResult<int, UpdateError>.NewError(UpdateError.NewDisk(
                    string.Format("{0}/{1} is not installed", channelName, version.name)));
            }
            if(!File.Exists(target))
            {
                return FSharpResult<int, UpdateError>.NewError(UpdateError.NewDisk(
                    string.Format("{0} has no {1}", installed, Launch.gameExe)));
            }
            // checkRoot runs first, and UserData.ensure runs only when it succeeds, so the
            // userdata folder is never created under a root that failed the check. Either error is
            // returned unchanged.
            FSharpResult<Unit, UpdateError> result = checkRoot(layout.root) is FSharpResult<Unit, UpdateError> rootCheck && rootCheck.IsError ? FSharpResult<Unit, UpdateError>.NewError(rootCheck.ErrorValue) : UserData.ensure(layout);
            if(result.IsError)
            {
                return FSharpResult<int, UpdateError>.NewError(result.ErrorValue);
            }

            // The outcome of startGame is returned as is. No result is wrapped or remapped here.
            return startGame(layout, extraArguments, installed, target, null);
        }

        /// <summary>
        /// The game takes its paths from the install root, so a root longer than maxRootBytes
        /// (UTF-8) is refused before anything is created under it.
        /// </summary>
        internal static FSharpResult<Unit, UpdateError> checkRoot(string root)
        {
            int bytes = Encoding.UTF8.GetByteCount(root);
            if (bytes > maxRootBytes)
            {
                return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewDisk(string.Format(
                    "{0} is {1} bytes long, the game needs an install folder of at most {2}; move the launcher to a shorter path",
                    root, bytes, maxRootBytes)));
            }
            return FSharpResult<Unit, UpdateError>.NewOk(null);
        }

        /// <summary>
        /// Starts target in the build's folder with the play arguments, then the extra ones.
        /// Gives the new process's id.
        /// </summary>
        internal static FSharpResult<int, UpdateError> startGame(Install.Layout layout, string extraArguments, string installed, string target, Unit unitVar)
        {
            string args = arguments(layout, hasLocalQuake3(layout));
            var info = new ProcessStartInfo(target, string.IsNullOrEmpty(extraArguments) ? args : args + " " + extraArguments)
            {
                WorkingDirectory = installed,
                UseShellExecute = false
            };
            try
            {
                using (var game = Process.Start(info))
                {
                    return FSharpResult<int, UpdateError>.NewOk(game.Id);
                }
            }
            catch (Exception e) when (e is Win32Exception || e is IOException)
            {
                return FSharpResult<int, UpdateError>.NewError(UpdateError.NewDisk(string.Format("starting {0}: {1}", target, e.Message)));
            }
        }

        /// <summary>
        /// Keeps the root copy of the launcher a hard link to the copy in the newest installed,
        /// sound build, and empties the trash first. A root copy in the way (it may be the
        /// running launcher) goes to the trash, and the next start deletes it.
        /// </summary>
        public static Task<FSharpResult<Launch.RootLauncher, UpdateError>> maintainRoot(Install.Layout layout, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                try
                {
                    cleanTrash(layout);
                    BuildVersion newest = null;
                    string source = null;
                    foreach (Channel channel in ChannelModule.all)
                    {
                        foreach (BuildVersion version in SetModule.Difference(Install.installed(layout, channel), Install.broken(layout, channel)))
                        {
                            string exe = Path.Combine(layout.Build(channel, version), launcherExe);
                            if ((newest == null || version.CompareTo(newest) > 0) && File.Exists(exe))
                            {
                                newest = version;
                                source = exe;
                            }
                        }
                    }
                    if (source == null)
                    {
                        return FSharpResult<Launch.RootLauncher, UpdateError>.NewOk(RootLauncher.NoneInstalled);
                    }
                    string target = Path.Combine(layout.root, launcherExe);
                    if (IsSameFile(target, source))
                    {
                        return FSharpResult<Launch.RootLauncher, UpdateError>.NewOk(RootLauncher.Unchanged);
                    }
                    // The link is staged beside the target, on its volume, and moved over it.
                    string staged = target + ".new";
                    if (File.Exists(staged))
                    {
                        Disk.deleteName(staged);
                    }
                    Disk.hardLink(staged, source);
                    if (File.Exists(target))
                    {
                        Directory.CreateDirectory(layout.Trash);
                        File.Move(target, Remove.trashName(layout, launcherExe));
                    }
                    if (!Disk.Native.MoveFileExW(staged, target, Disk.Native.MOVEFILE_REPLACE_EXISTING | Disk.Native.MOVEFILE_WRITE_THROUGH))
                    {
                        throw Disk.win32Error(string.Format("moving {0} to {1}", staged, target));
                    }
                    return FSharpResult<Launch.RootLauncher, UpdateError>.NewOk(RootLauncher.NewReplaced(staged));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return FSharpResult<Launch.RootLauncher, UpdateError>.NewError(UpdateError.NewDisk(e.Message));
                }
            }, ct);
        }

        /// <summary>
        /// Empties `builds/.trash` when it exists.
        /// </summary>
        public static void cleanTrash(Install.Layout layout)
        {
            string trash = Path.Combine(Path.Combine(layout.root, "builds"), ".trash");
            if(Directory.Exists(trash))
            {
                DeleteTrashContents(trash, null);
            }
        }

        /// <summary>
        /// Whether an update check may deliver the newest build rather than the
        /// channel's recommended one.
        /// </summary>
        public static bool followNewestBuild
        {
            get
            {
                // Fixed at false, so an update check always takes the channel's recommended build.
                return false;
            }
        }

        /// <summary>
        /// Best-effort removal of every file and folder in the trash; entries that
        /// are locked or denied are skipped.
        /// </summary>
        internal static void DeleteTrashContents(string trash, Unit unitVar)
        {
            // Files go before folders. A locked or denied entry is skipped without stopping the
            // rest, and any other exception propagates.
            foreach(string f in Directory.GetFiles(trash))
            {
                try
                {
                    Disk.deleteName(f);
                }
                catch(Exception ex)
                {
                    if(ex is IOException || ex is UnauthorizedAccessException)
                    {
                        continue;
                    }
                    throw;
                }
            }
            foreach(string d in Directory.GetDirectories(trash))
            {
                try
                {
                    Disk.deleteTree(d);
                }
                catch(Exception ex)
                {
                    if(ex is IOException || ex is UnauthorizedAccessException)
                    {
                        continue;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Whether `target` exists and has the same file identity as `source`.
        /// </summary>
        internal static bool IsSameFile(string target, string source)
        {
            // A missing target returns false without reading the source's identity.
            if(File.Exists(target))
            {
                return Disk.fileIdentity(target).Equals(Disk.fileIdentity(source));
            }

            return false;
        }

        /// <summary>
        /// How refreshing the root copy of the launcher turned out.
        /// </summary>
        [Serializable]
        public abstract class RootLauncher : IEquatable<Launch.RootLauncher>, IStructuralEquatable,
                     IComparable<Launch.RootLauncher>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Cases without data are shared single instances, but Equals still compares by tag,
            /// not by reference.
            /// </summary>
            internal static readonly Launch.RootLauncher _unique_Unchanged = new Launch.RootLauncher._Unchanged();
            internal static readonly Launch.RootLauncher _unique_NoneInstalled = new Launch.RootLauncher._NoneInstalled();

            /// <summary>
            /// The internal constructor keeps the set of cases fixed to those nested here.
            /// </summary>
            internal RootLauncher()
            {
            }

            /// <summary>
            /// The root copy is current: nothing differs.
            /// </summary>
            public static Launch.RootLauncher Unchanged
            {
                get
                {
                    return _unique_Unchanged;
                }
            }

            public bool IsUnchanged
            {
                get
                {
                    return this is Launch.RootLauncher._Unchanged;
                }
            }

            /// <summary>
            /// A replacement was moved over the root copy.
            /// </summary>
            /// <param name="_source">The staged file that was moved.</param>
            public static Launch.RootLauncher NewReplaced(string _source)
            {
                return new Launch.RootLauncher.Replaced(_source);
            }

            public bool IsReplaced
            {
                get
                {
                    return this is Launch.RootLauncher.Replaced;
                }
            }

            /// <summary>
            /// Nothing is installed at all.
            /// </summary>
            public static Launch.RootLauncher NoneInstalled
            {
                get
                {
                    return _unique_NoneInstalled;
                }
            }

            public bool IsNoneInstalled
            {
                get
                {
                    return this is Launch.RootLauncher._NoneInstalled;
                }
            }

            public int Tag
            {
                get
                {
                    return this is Launch.RootLauncher._NoneInstalled ? Tags.NoneInstalled : (this is Launch.RootLauncher.Replaced ? Tags.Replaced : Tags.Unchanged);
                }
            }

            public override string ToString()
            {
                var replaced = this as Launch.RootLauncher.Replaced;
                if(replaced != null)
                {
                    // The source is shown quoted, or as the bare word null.
                    return "Replaced " + (replaced._source == null ? "null" : "\"" + replaced._source + "\"");
                }
                return IsNoneInstalled ? "NoneInstalled" : "Unchanged";
            }

            public int CompareTo(Launch.RootLauncher obj)
            {
                if(obj == null)
                {
                    return 1;
                }
                int tag = Tag, otherTag = obj.Tag;
                if(tag != otherTag)
                {
                    // Cases order by tag: Unchanged < Replaced < NoneInstalled. Tags stay in 0..2,
                    // so the subtraction cannot overflow.
                    return tag - otherTag;
                }
                if(this is Launch.RootLauncher.Replaced replaced)
                {
                    // The tags are equal here, so the cast cannot fail. CompareOrdinal puts a null
                    // source before any string.
                    return string.CompareOrdinal(replaced._source, ((Launch.RootLauncher.Replaced)obj)._source);
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                // A null argument returns 1. An object of another type throws
                // InvalidCastException.
                return CompareTo((Launch.RootLauncher)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The comparer is ignored, and ordering always uses the ordinal rules above.
                return CompareTo((Launch.RootLauncher)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if(this is Launch.RootLauncher.Replaced replaced)
                {
                    int hash = 1;
                    string source = replaced._source;
                    // With hash = 1 the mixing term is (1 << 6) + (1 >> 2) = 64. A null source
                    // therefore gives -1640531527 + 64 = -1640531463. The sum wraps rather than
                    // throwing in the default unchecked context.
                    return -1640531527 + ((source != null ? source.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
                }
                // Cases without data hash to their tag, 0 or 2, which keeps equal values' hashes
                // equal.
                return Tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Launch.RootLauncher obj, IEqualityComparer comp)
            {
                // The comparer is ignored, and equality is always Equals(RootLauncher).
                return Equals(obj);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                var other = obj as Launch.RootLauncher;
                return other != null && Equals(other, comp);
            }

            public bool Equals(Launch.RootLauncher obj)
            {
                // Comparing tags first makes the cast to Replaced below safe.
                if(obj == null || Tag != obj.Tag)
                {
                    return false;
                }
                if(this is Launch.RootLauncher.Replaced replaced)
                {
                    // Equality is ordinal and case-sensitive. Two null sources are equal.
                    return string.Equals(replaced._source, ((Launch.RootLauncher.Replaced)obj)._source);
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                var other = obj as Launch.RootLauncher;
                return other != null && Equals(other);
            }

            [Serializable]
            internal class _Unchanged : Launch.RootLauncher
            {
                internal _Unchanged()
                {
                }
            }

            [Serializable]
            public class Replaced : Launch.RootLauncher
            {
                internal readonly string _source;

                internal Replaced(string _source)
                {
                    this._source = _source;
                }

                /// <summary>
                /// The staged file that was moved.
                /// </summary>
                public string source
                {
                    get
                    {
                        return _source;
                    }
                }
            }

            [Serializable]
            internal class _NoneInstalled : Launch.RootLauncher
            {
                internal _NoneInstalled()
                {
                }
            }

            public static class Tags
            {
                public const int Unchanged = 0;
                public const int Replaced = 1;
                public const int NoneInstalled = 2;
            }
        }
    }
}
