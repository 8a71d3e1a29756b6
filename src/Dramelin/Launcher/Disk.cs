/*
 * Handles the launcher's disk work through Win32 calls and .NET streams: hard links, file identity
 * and link counts, deleting single names, atomic replacement, chunked SHA-256 hashing, removing
 * whole trees, and an install lock shared between processes. Native declares the P/Invoke entry
 * points and constants. Each failed native call goes through win32Error, so it surfaces as an
 * IOException that names the operation. fileIdentity and linkCount both open the file with
 * openForInfo and read it with info. tryLock and InstallLock.Dispose share the heldLocks set and
 * change it only while holding a lock on it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.Win32.SafeHandles;

namespace Dramelin.Launcher
{
    // Disk file/directory operations
    public static partial class Disk
    {
        // P/Invoke stuff
        internal static class Native
        {
            /// <summary>
            /// Lets the move overwrite a target that already exists.
            /// </summary>
            internal const uint MOVEFILE_REPLACE_EXISTING = 1u;

            /// <summary>
            /// The move returns only once it has been flushed to disk.
            /// </summary>
            internal const uint MOVEFILE_WRITE_THROUGH = 8u;

            /// <summary>
            /// SetLastError is set here and on the other imports so that win32Error can read the
            /// failure code.
            /// </summary>
            [DllImport("kernel32.dll",
                EntryPoint = "MoveFileExW",
                CharSet = CharSet.Unicode,
                SetLastError = true)]
            internal static extern bool MoveFileExW(
                string existingFileName,
                string newFileName,
                uint flags);

            /// <summary>
            /// Delete access alone is enough to set the disposition, so deleteName needs neither
            /// read nor write access.
            /// </summary>
            internal const uint DELETE = 0x10000u;

            /// <summary>
            /// Read, write and delete sharing (1 | 2 | 4), so other open handles do not stop
            /// deleteName.
            /// </summary>
            internal const uint FILE_SHARE_ALL = 7u;

            internal const uint OPEN_EXISTING = 3u;

            /// <summary>
            /// Opens a symbolic link or junction itself rather than its target, which is why
            /// deleteName removes a link but leaves its target.
            /// </summary>
            internal const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000u;

            [DllImport("kernel32.dll", EntryPoint = "CreateHardLinkW", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool CreateHardLinkW(
                string fileName, string existingFileName, IntPtr securityAttributes);

            /// <summary>
            /// The fields are filled by position, so their order must match the Win32 structure,
            /// with each time split into a low and a high half. The properties expose them under
            /// the Win32 names.
            /// </summary>
            internal struct BY_HANDLE_FILE_INFORMATION
            {
                internal uint AttributeFlags;
                internal uint CreationTimeLowRaw;
                internal uint CreationTimeHighRaw;
                internal uint AccessTimeLowRaw;
                internal uint AccessTimeHighRaw;
                internal uint WriteTimeLowRaw;
                internal uint WriteTimeHighRaw;
                internal uint SerialNumberRaw;
                internal uint SizeHighRaw;
                internal uint SizeLowRaw;
                internal uint LinkCountRaw;
                internal uint IndexHighRaw;
                internal uint IndexLowRaw;

                internal uint FileAttributes { get { return AttributeFlags; } }
                internal uint CreationTimeLow { get { return CreationTimeLowRaw; } }
                internal uint CreationTimeHigh { get { return CreationTimeHighRaw; } }
                internal uint LastAccessTimeLow { get { return AccessTimeLowRaw; } }
                internal uint LastAccessTimeHigh { get { return AccessTimeHighRaw; } }
                internal uint LastWriteTimeLow { get { return WriteTimeLowRaw; } }
                internal uint LastWriteTimeHigh { get { return WriteTimeHighRaw; } }
                internal uint VolumeSerialNumber { get { return SerialNumberRaw; } }
                internal uint FileSizeHigh { get { return SizeHighRaw; } }
                internal uint FileSizeLow { get { return SizeLowRaw; } }
                internal uint NumberOfLinks { get { return LinkCountRaw; } }
                internal uint FileIndexHigh { get { return IndexHighRaw; } }
                internal uint FileIndexLow { get { return IndexLowRaw; } }
            }

            [DllImport("kernel32.dll", EntryPoint = "GetFileInformationByHandle", SetLastError = true)]
            internal static extern bool GetFileInformationByHandle(
                SafeFileHandle file, ref BY_HANDLE_FILE_INFORMATION info);

            [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern SafeFileHandle CreateFileW(
                string fileName, uint access, uint share, IntPtr securityAttributes,
                uint creation, uint flags, IntPtr template);

            /// <summary>
            /// Takes a single flags word, which is why SetFileInformationByHandle receives a ref
            /// uint of size 4.
            /// </summary>
            internal const int FileDispositionInfoEx = 21;

            internal const uint FILE_DISPOSITION_FLAG_DELETE = 1u;

            /// <summary>
            /// POSIX semantics removes the name while other handles stay open, rather than waiting
            /// for them to close.
            /// </summary>
            internal const uint FILE_DISPOSITION_FLAG_POSIX_SEMANTICS = 2u;

            internal const uint FILE_DISPOSITION_FLAG_IGNORE_READONLY_ATTRIBUTE = 16u;

            [DllImport("kernel32.dll", EntryPoint = "SetFileInformationByHandle", SetLastError = true)]
            internal static extern bool SetFileInformationByHandle(
                SafeFileHandle file, int infoClass, ref uint info, uint size);
        }

        /// <summary>
        /// Must be called right after the failing call, before any other native call can overwrite
        /// the last error. It returns the exception so the caller throws it, and it keeps the Win32
        /// HResult.
        /// </summary>
        internal static IOException win32Error(string what)
        {
            var error = new Win32Exception(Marshal.GetLastWin32Error());
            return new IOException(
                string.Format("{0}: {1}", what, error.Message),
                error.HResult);
        }

        internal static FileStream openForInfo(string path)
        {
            // Read, write and delete sharing, so reading metadata does not block other processes
            // that write or delete the file.
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
        }

        internal static Native.BY_HANDLE_FILE_INFORMATION info(FileStream fs)
        {
            var info = default(Native.BY_HANDLE_FILE_INFORMATION);
            if (!Native.GetFileInformationByHandle(fs.SafeFileHandle, ref info))
            {
                throw win32Error(string.Format("reading information of {0}", fs.Name));
            }
            return info;
        }

        /// <summary>
        /// The argument order follows CreateHardLinkW, with the new name first. The call fails and
        /// throws if newPath already exists.
        /// </summary>
        public static void hardLink(string newPath, string existingPath)
        {
            if (!Native.CreateHardLinkW(newPath, existingPath, IntPtr.Zero))
            {
                throw win32Error(string.Format("linking {0} to {1}", newPath, existingPath));
            }
        }

        /// <summary>
        /// Removes this one name. Other hard links keep the data, a handle open elsewhere (with
        /// delete sharing) keeps reading, a read-only file goes too, and a link goes without its
        /// target. A missing name throws.
        /// </summary>
        public static void deleteName(string path)
        {
            // An invalid handle means the name could not be opened, for example because it is
            // missing. That case throws here.
            using (var h = Native.CreateFileW(path, Native.DELETE, Native.FILE_SHARE_ALL, IntPtr.Zero,
                Native.OPEN_EXISTING, Native.FILE_FLAG_OPEN_REPARSE_POINT, IntPtr.Zero))
            {
                if (h.IsInvalid)
                {
                    throw win32Error(string.Format("opening {0}", path));
                }
                // The disposition takes effect when this handle closes at the end of the using
                // block.
                uint flags = Native.FILE_DISPOSITION_FLAG_DELETE | Native.FILE_DISPOSITION_FLAG_POSIX_SEMANTICS
                    | Native.FILE_DISPOSITION_FLAG_IGNORE_READONLY_ATTRIBUTE;
                if (!Native.SetFileInformationByHandle(h, Native.FileDispositionInfoEx, ref flags, 4u))
                {
                    throw win32Error(string.Format("deleting {0}", path));
                }
            }
        }

        /// <summary>
        /// Volume serial and file index: equal for two names of the same file.
        /// </summary>
        public static Tuple<uint, uint, uint> fileIdentity(string path)
        {
            using (var fs = openForInfo(path))
            {
                var i = info(fs);
                // Two hard links to one file give equal tuples, while a copy of the file gets a
                // different index.
                return new Tuple<uint, uint, uint>(i.VolumeSerialNumber, i.FileIndexHigh, i.FileIndexLow);
            }
        }

        public static int linkCount(string path)
        {
            using (var fs = openForInfo(path))
            {
                // A file with one name gives 1. After hardLink adds a second name, both names give
                // 2.
                return (int)info(fs).NumberOfLinks;
            }
        }

        /// <summary>
        /// Lower-case hex SHA-256 of a file, read in hashChunk blocks; onRead gets each block's
        /// byte count.
        /// </summary>
        public static string sha256File(string path, FSharpFunc<long, Unit> onRead, CancellationToken ct)
        {
            using (var sha = newSha256())
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            {
                var buffer = new byte[hashChunk];
                int n;
                // Read returns 0 at end of file. An empty file never enters the loop and gets the
                // hash of empty input.
                while ((n = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Cancellation is checked once per block, after the read, so a cancelled hash
                    // throws OperationCanceledException before the block is hashed or reported.
                    ct.ThrowIfCancellationRequested();
                    sha.TransformBlock(buffer, 0, n, null, 0);
                    // A 2.5 MiB file usually reports 1048576, 1048576 and then 524288.
                    onRead.Invoke(n);
                }
                // Finishes the hash with no extra bytes. sha.Hash is only valid after this call.
                sha.TransformFinalBlock(buffer, 0, 0);
                return toHex(sha.Hash);
            }
        }

        /// <summary>
        /// Writes a temporary file beside the target and moves it over the target, so a reader
        /// sees the old content or the new, never a part.
        /// </summary>
        public static void writeAtomic(string path, byte[] bytes)
        {
            // The temporary name is unique, so two writers of one file never share it.
            var tmp = string.Format("{0}.{1:N}.tmp", path, Guid.NewGuid());
            // CreateNew throws if the temporary name already exists. Flush(true) pushes the bytes
            // to disk before the move, so the replaced file is not left empty.
            using (var fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush(true);
            }
            // The temporary file sits in the target's directory, so the move is a rename on one
            // volume.
            if (!Native.MoveFileExW(tmp, path, Native.MOVEFILE_REPLACE_EXISTING | Native.MOVEFILE_WRITE_THROUGH))
            {
                throw win32Error(string.Format("replacing {0}", path));
            }
        }

        /// <summary>
        /// A missing path does nothing. Files are removed with deleteName, so read-only files and
        /// links inside the tree go as well. Directory.Delete needs the directory to be empty, and
        /// it is, because deleteName's POSIX semantics has already removed each name.
        /// </summary>
        public static void deleteTree(string path)
        {
            if (Directory.Exists(path))
            {
                foreach (var file in Directory.GetFiles(path))
                {
                    deleteName(file);
                }

                foreach (var sub in Directory.GetDirectories(path))
                {
                    deleteTree(sub);
                }

                Directory.Delete(path);
            }
        }

        public static void setReadOnly(string path)
        {
            // ORs ReadOnly into the current attributes and keeps the others.
            File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
        }

        public static int hashChunk
        {
            // 1 MiB, or 1048576 bytes, is the block size sha256File reads.
            get { return 1024 * 1024; }
        }

        // Get the hex representation of the bytes.
        public static string toHex(byte[] bytes)
        {
            var lookup = "0123456789abcdef";
            // The output has two characters per byte, so a 32-byte SHA-256 digest gives 64
            // characters.
            var result = new char[bytes.Length * 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                var b = bytes[i];
                // The high nibble comes first. For 0xA5, 0xA5 >> 4 is 10, which gives 'a', and
                // 0xA5 & 15 is 5, which gives '5'.
                result[2 * i] = lookup[b >> 4];
                result[2 * i + 1] = lookup[b & 15];
            }
            return new string(result);
        }

        public static HashAlgorithm newSha256()
        {
            // Returns a new instance on each call, and the caller disposes it, as sha256File does
            // with using.
            return new SHA256Cng();
        }

        /// <summary>
        /// Held while builds are installed, repaired, removed or saved, one launcher at a time.
        /// </summary>
        public partial class InstallLock : IDisposable
        {
            /// <summary>
            /// The open stream carries the OS lock. path is the full path under which it is
            /// recorded in heldLocks.
            /// </summary>
            internal FileStream stream;
            internal string path;

            internal InstallLock(FileStream stream, string path)
            {
                this.stream = stream;
                this.path = path;
            }

            public void Dispose()
            {
                // The stream is closed and the key removed under the same lock tryLock takes, so
                // no tryLock in this process sees the key gone while the file is still open.
                lock (heldLocks)
                {
                    stream.Dispose();
                    heldLocks.Remove(path);
                }
            }
        }

        /// <summary>
        /// The lock files this process holds. Under Mono, closing any descriptor of a file drops
        /// the process's byte-range lock on it, a refused second open included, so a held lock
        /// file is not opened again.
        /// </summary>
        internal static readonly System.Collections.Generic.HashSet<string> heldLocks = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Takes the install lock at path (builds/.lock), trying again until the timeout has
        /// passed (Timeout.InfiniteTimeSpan waits for ever). None when another holder keeps it.
        /// </summary>
        public static FSharpOption<InstallLock> tryLock(string path, TimeSpan timeout, CancellationToken ct)
        {
            // The full path is used, so different spellings of one path map to a single key in
            // heldLocks.
            var full = Path.GetFullPath(path);
            // Creates the lock file's directory on first use.
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                ct.ThrowIfCancellationRequested();
                lock (heldLocks)
                {
                    FileStream stream = null;
                    try
                    {
                        // If this process already holds the lock, the file is not opened again.
                        // The loop waits until Dispose removes the key or the timeout passes.
                        if (!heldLocks.Contains(full))
                        {
                            // OpenOrCreate creates the lock file the first time.
                            stream = new FileStream(full, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                            // FileShare.None keeps out other processes on Windows; the byte-range
                            // lock keeps them out under Mono.
                            stream.Lock(0L, 1L);
                            heldLocks.Add(full);
                            return FSharpOption<InstallLock>.Some(new InstallLock(stream, full));
                        }
                    }
                    catch (IOException)
                    {
                        // Open or Lock failed because another holder has the file. A stream that
                        // opened before Lock failed is closed here. Exceptions other than
                        // IOException propagate.
                        if (stream != null)
                            stream.Dispose();
                    }
                }
                // A null option is F# None. With a 5-second timeout, attempts repeat about every
                // 100 ms until 5 seconds have passed. TimeSpan.Zero makes a single attempt.
                if (timeout != Timeout.InfiniteTimeSpan && clock.Elapsed >= timeout)
                    return null;
                // Cancellation ends the wait early, and the check at the top of the loop then
                // throws.
                ct.WaitHandle.WaitOne(100);
            }
        }
    }
}
