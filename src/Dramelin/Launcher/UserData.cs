using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using static Dramelin.Launcher.Install;

namespace Dramelin.Launcher
{
    using Microsoft.FSharp.Core;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class UserData
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Imported : IEquatable<Imported>, System.Collections.IStructuralEquatable, IComparable<Imported>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Unchanged is a single shared instance. Both IsUnchanged and Tag test the runtime
            /// type, so the instance is never compared by reference.
            /// </summary>
            internal static readonly Imported _unique_Unchanged = new _Unchanged();

            internal Imported()
            {
            }

            public static Imported Unchanged { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return _unique_Unchanged; } }
            public bool IsUnchanged { get { return this is Imported._Unchanged; } }
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Imported NewCopied(bool _backedUp) { return new Copied(_backedUp); }
            public bool IsCopied { get { return this is Imported.Copied; } }

            /// <summary>
            /// Unchanged sorts before Copied. CompareTo subtracts these tags, so changing their
            /// values changes the ordering.
            /// </summary>
            public int Tag { get { return this is Copied ? Tags.Copied : Tags.Unchanged; } }

            public override string ToString()
            {
                Copied copied = this as Copied;
                if (copied == null) return "Unchanged";
                return "Copied " + (copied._backedUp ? "true" : "false");
            }

            public int CompareTo(Imported obj)
            {
                if (obj == null) return 1;
                if (Tag != obj.Tag) return Tag - obj.Tag;
                Copied mine = this as Copied;
                if (mine == null) return 0;
                Copied theirs = (Copied)obj;
                // Within Copied, a result without a backup sorts before one with a backup.
                return (mine._backedUp ? 1 : 0) - (theirs._backedUp ? 1 : 0);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Imported)obj);
            }

            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                return CompareTo((Imported)obj);
            }

            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                Copied copied = this as Copied;
                if (copied == null) return 0;
                // Unchanged hashes to 0. Copied true gives -1640531527 + 1 + 64 = -1640531462, and
                // Copied false gives -1640531463, which stays consistent with Equals.
                return -1640531527 + ((copied._backedUp ? 1 : 0) + ((1 << 6) + (1 >> 2)));
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Imported obj, System.Collections.IEqualityComparer comp)
            {
                return Equals(obj);
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                Imported other = obj as Imported;
                return other != null && Equals(other, comp);
            }

            public bool Equals(Imported obj)
            {
                if (obj == null) return false;
                if (Tag != obj.Tag) return false;
                Copied mine = this as Copied;
                if (mine == null) return true;
                return mine._backedUp == ((Copied)obj)._backedUp;
            }

            public sealed override bool Equals(object obj)
            {
                Imported other = obj as Imported;
                return other != null && Equals(other);
            }

            [Serializable]
            internal class _Unchanged : Imported
            {
                internal _Unchanged()
                {
                }
            }

            [Serializable]
            public class Copied : Imported
            {
                internal readonly bool _backedUp;

                internal Copied(bool _backedUp)
                {
                    this._backedUp = _backedUp;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public bool backedUp { get { return _backedUp; } }
            }

            public static class Tags
            {
                public const int Unchanged = 0;
                public const int Copied = 1;
            }
        }

        /// Quake 3 stores local configuration in the base game directory. Keep it
        /// outside the versioned builds so updates do not discard bindings or
        /// rendering choices.
        public static string dirName { get { return "userdata"; } }

        public static string gameDirName { get { return "base"; } }

        public static string configName { get { return "q3config.cfg"; } }

        public static string dir(Layout layout)
        {
            return Path.Combine(layout.root, dirName);
        }

        public static string configPath(Layout layout)
        {
            return Path.Combine(Path.Combine(layout.root, dirName), gameDirName, configName);
        }

        public static string backupPath(Layout layout)
        {
            // The backup sits next to the live config, as q3config.cfg.bak.
            return configPath(layout) + ".bak";
        }

        /// <summary>
        /// Forward slashes here are for display in messages only, not for building paths.
        /// </summary>
        public static string configShown { get { return dirName + "/" + gameDirName + "/" + configName; } }

        /// Create the external userdata tree. A target that is not a directory is
        /// reported with the refused path and the I/O reason.
        public static FSharpResult<Unit, UpdateError> ensure(Layout layout)
        {
            string target = dir(layout);
            try
            {
                // This does nothing when the folder already exists. It throws IOException when a
                // file occupies the path, and that is reported as a Disk error.
                Directory.CreateDirectory(target);
                return FSharpResult<Unit, UpdateError>.NewOk(null);
            }
            catch (IOException e) { return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewDisk(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("creating %s: %s")).Invoke(target).Invoke(e.Message))); }
            catch (UnauthorizedAccessException e) { return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewDisk(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("creating %s: %s")).Invoke(target).Invoke(e.Message))); }
        }

        /// <summary>
        /// This is 31744 bytes. A file of exactly this size is accepted, because the checks use a
        /// strict greater-than.
        /// </summary>
        public static int maxConfigBytes { get { return 31 * 1024; } }

        public static FSharpResult<Imported, string> importConfig(Layout layout, string source)
        {
            string target = configPath(layout);
            string name = Path.GetFileName(source);
            try
            {
                string full = Path.GetFullPath(source);
                // Importing the live config onto itself would back it up and rewrite it for
                // nothing. The comparison ignores case to match Windows paths.
                if (string.Equals(full, Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                    return FSharpResult<Imported, string>.NewError("This is the config the game already uses");
                // The length is checked before reading, so an oversized file is never loaded into
                // memory.
                long length = new FileInfo(full).Length;
                if (length > maxConfigBytes) return ConfigTooLarge<Imported>(name, length);
                byte[] bytes = File.ReadAllBytes(full);
                FSharpOption<byte[]> previous = File.Exists(target) ? FSharpOption<byte[]>.Some(File.ReadAllBytes(target)) : null;
                // The file is checked again after reading, because it can grow between the length
                // check and the read.
                if (bytes.Length > maxConfigBytes) return ConfigTooLarge<Imported>(name, bytes.LongLength);
                return ImportBytes(layout, target, name, bytes, previous, null);
            }
            catch (Exception e)
            {
                // Only path, access and I/O failures become user messages. Any other exception
                // propagates.
                if (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                    return FSharpResult<Imported, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("Copying %s: %s")).Invoke(name).Invoke(e.Message));
                throw;
            }
        }

        internal static FSharpResult<T, string> ConfigTooLarge<T>(string name, long length)
        {
            // The size is rounded up. For example, 31745 bytes gives (31745 + 1023) / 1024 = 32,
            // so the message says 32 KiB against the 31 KiB limit instead of showing two equal
            // numbers.
            return FSharpResult<T, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<long, FSharpFunc<int, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<long, FSharpFunc<int, string>>>, Unit, string, string, Tuple<string, long, int>>("%s is %d KiB; the game ignores a config larger than %d KiB")).Invoke(name).Invoke((length + 1023L) / 1024L).Invoke(maxConfigBytes / 1024));
        }

        internal static FSharpResult<Imported, string> ImportBytes(Layout layout, string target, string name, byte[] bytes, FSharpOption<byte[]> previous, Unit unitVar)
        {
            if (bytes == null) throw new ArgumentNullException("array");
            bool binary = false;
            int index = 0;
            // A zero byte anywhere marks the file as binary. An empty file passes this check.
            while (!binary && index < bytes.Length) { binary = 0 == bytes[index]; index += 1; }
            if (binary) return FSharpResult<Imported, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%s is not a text file")).Invoke(name));
            // The option of arrays is compared structurally, byte by byte. Identical content
            // returns Unchanged before the running-game check, so an import that changes nothing
            // never asks the user to close the game.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<byte[]>>(previous, FSharpOption<byte[]>.Some(bytes)))
                return FSharpResult<Imported, string>.NewOk(Imported.Unchanged);
            // This check must come before any write, because a running game would overwrite the
            // imported file when it quits.
            if (gameRunning(layout))
                return FSharpResult<Imported, string>.NewError("Close the game first: it rewrites q3config.cfg when it quits");
            // ensure creates only the userdata folder, so the base subfolder may still be missing
            // here.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            FSharpFunc<byte[], Unit> preserve;
            string path = backupPath(layout);
            preserve = new ConfigBackupWriter(path);
            // The old copy is saved before the target is replaced, so a failed write of the new
            // file still leaves the backup. When there was no previous file, no backup is written
            // and Copied reports false.
            if (previous != null) { preserve.Invoke(previous.Value); }
            Disk.writeAtomic(target, bytes);
            return FSharpResult<Imported, string>.NewOk(Imported.NewCopied(previous != null));
        }

        /// True when any of the given image paths lies inside the versioned
        /// builds directory.
        public static bool runsFromBuilds(Layout layout, IEnumerable<string> images)
        {
            // Trimming and then appending one backslash gives a single separator. That stops a
            // sibling folder such as "builds2" from matching by prefix.
            string builds = Path.GetFullPath(Path.Combine(layout.root, "builds")).TrimEnd('\\') + "\\";
            return Microsoft.FSharp.Collections.SeqModule.Exists<string>(new BuildsPrefixMatcher(builds), images);
        }

        /// Whether a process runs an image from the builds folder: the game, or a launcher
        /// started from a build. Processes that cannot be opened are left out.
        internal static bool gameRunning(Layout layout)
        {
            var images = new List<string>();
            foreach (var p in Process.GetProcesses())
            {
                using (p)
                using (var h = Native.OpenProcess(Native.PROCESS_QUERY_LIMITED_INFORMATION, false, p.Id))
                {
                    if (h.IsInvalid) continue;
                    uint size = 1024;
                    var name = new StringBuilder((int)size);
                    if (Native.QueryFullProcessImageNameW(h, 0, name, ref size))
                        images.Add(name.ToString(0, (int)size));
                }
            }
            return runsFromBuilds(layout, images);
        }

        [Serializable]
        internal sealed class BuildsPrefixMatcher : FSharpFunc<string, bool>
        {
            public string builds;

            internal BuildsPrefixMatcher(string builds)
            {
                this.builds = builds;
            }

            public override bool Invoke(string image)
            {
                // The comparison is a plain case-insensitive prefix test. Only full paths in the
                // same form as the builds path can match.
                return image.StartsWith(builds, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Serializable]
        internal sealed class ConfigBackupWriter : FSharpFunc<byte[], Unit>
        {
            public string path;

            internal ConfigBackupWriter(string path)
            {
                this.path = path;
            }

            public override Unit Invoke(byte[] bytes)
            {
                Disk.writeAtomic(path, bytes);
                return null;
            }
        }

        [CompilationMapping(SourceConstructFlags.Module)]
        internal static class Native
        {
            [Literal]
            internal const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern SafeProcessHandle OpenProcess(uint access, bool inheritHandle, int processId);

            /// <summary>
            /// size is in characters. It goes in as the buffer capacity and comes back as the
            /// length written.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool QueryFullProcessImageNameW(
                SafeProcessHandle proc, uint flags,
                StringBuilder name, ref uint size);
        }
    }
}
