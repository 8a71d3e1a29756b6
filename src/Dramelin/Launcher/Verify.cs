/*
 * Checks an installed build of a channel against its signed manifest and records the outcome on
 * the install. check calls build, which confirms the version is installed and loads the manifest
 * through localManifest, with the signature verified before parsing. build then has files walk
 * every listed entry through verifyFile, streaming Progress and collecting one Fault per bad file,
 * and check passes the result to record, which marks the install broken or clears the mark. The
 * nested Fault, FileFault, Progress and Report records carry results, with structural equality,
 * ordering and hashing built on Mix and HashLong.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    public static class Verify
    {
        /// <summary>
        /// Reads "&lt;version text&gt;.manifest.json" and its ".minisig" sibling from the channel
        /// directory. Every error message is prefixed with the manifest path so the broken-mark
        /// text points at the file.
        /// </summary>
        public static FSharpResult<Manifest, UpdateError> localManifest(Install.Layout layout, FSharpList<Minisign.PublicKey> keys, ManifestRules rules, Channel channel, BuildVersion version)
        {
            string path = Path.Combine(layout.Channel(channel), version.Text + ".manifest.json");
            try
            {
                byte[] body = File.ReadAllBytes(path);
                byte[] signature = File.ReadAllBytes(path + ".minisig");

                // The signature is checked over the raw bytes before parse sees them, and parse
                // receives those same bytes. Swapping these two steps would let unsigned or
                // altered content reach the parser.
                FSharpResult<Unit, string> verified = Minisign.verify(keys, body, signature);
                if (verified.IsError)
                    return FSharpResult<Manifest, UpdateError>.NewError(UpdateError.NewSignature($"{path}: {verified.ErrorValue}"));

                FSharpResult<Manifest, string> parsed = ManifestModule.parse(rules, channel, version, body);
                if (parsed.IsError)
                    return FSharpResult<Manifest, UpdateError>.NewError(UpdateError.NewFormat($"{path}: {parsed.ErrorValue}"));

                return FSharpResult<Manifest, UpdateError>.NewOk(parsed.ResultValue);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return FSharpResult<Manifest, UpdateError>.NewError(UpdateError.NewDisk($"{path}: {e.Message}"));
            }
        }

        /// <summary>
        /// Emits Progress(0, total) before any file, then keeps only the Some results of
        /// verifyFile, in manifest order. An empty manifest yields just that first report and an
        /// empty list. Cancellation throws out of this method, so a partial fault list is never
        /// returned.
        /// </summary>
        public static FSharpList<Fault> files(string dir, Manifest manifest, FSharpFunc<Progress, Unit> report, CancellationToken ct)
        {
            // The total is taken from the manifest, not summed here. Bytes ends equal to it only
            // if TotalBytes matches the sum of the file sizes, because finished advances by each
            // file.Size.
            long total = manifest.TotalBytes;
            // One mutable cell is shared by every verifyFile call of this run, holding the
            // manifest bytes of the files already handled.
            FSharpRef<long> finished = new FSharpRef<long>(0L);
            report.Invoke(new Progress(0L, total));
            return ListModule.Choose(
                FSharpFunc<ManifestFile, FSharpOption<Fault>>.FromConverter(file => verifyFile(dir, report, ct, total, finished, file)),
                manifest.Files);
        }

        /// <summary>
        /// Each file starts with a cancellation check. Manifest paths use '/', which is converted
        /// to the platform separator before being combined with dir.
        /// </summary>
        private static FSharpOption<Fault> verifyFile(string dir, FSharpFunc<Progress, Unit> report, CancellationToken ct, long total, FSharpRef<long> finished, ManifestFile file)
        {
            ct.ThrowIfCancellationRequested();
            string path = Path.Combine(dir, file.Path.Replace('/', Path.DirectorySeparatorChar));
            FileInfo info = new FileInfo(path);

            // A null problem means the file passed every check.
            FileFault problem;
            // The checks run cheapest first: existence, then length, and only then the hash. A
            // file of the wrong size is never hashed.
            if (!info.Exists)
            {
                problem = FileFault.Absent;
            }
            else if (info.Length != file.Size)
            {
                // Keeps the length actually found on disk so the fault text can compare it with
                // the manifest size.
                problem = FileFault.NewWrongSize(info.Length);
            }
            else
            {
                try
                {
                    long read = 0L;
                    // Each count passed to onRead accumulates in read, so progress climbs inside a
                    // large file as finished plus the bytes hashed so far.
                    FSharpFunc<long, Unit> onRead = FSharpFunc<long, Unit>.FromConverter(n =>
                    {
                        read += n;
                        return report.Invoke(new Progress(finished.Value + read, total));
                    });
                    // The digest is compared with ordinal, case-sensitive string equality against
                    // the manifest's text. Any difference, even in letter case, yields
                    // WrongContent.
                    problem = string.Equals(Disk.sha256File(path, onRead, ct), file.Sha256) ? null : FileFault.WrongContent;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    problem = FileFault.NewUnreadable(e.Message);
                }
            }

            // Advances by the manifest size even for missing, wrong-size or unreadable files, so
            // progress is monotonic and ends at the total. Example: sizes 100 and 50 with the
            // first missing report 0/150, then 100/150, then 150/150.
            finished.Value = finished.Value + file.Size;
            report.Invoke(new Progress(finished.Value, total));

            if (problem == null)
                return FSharpOption<Fault>.None;
            return FSharpOption<Fault>.Some(new Fault(file, problem));
        }

        /// <summary>
        /// Refuses a version missing from the channel's installed set before touching the manifest.
        /// The Report counts files from the manifest and lists faults from files.
        /// </summary>
        public static FSharpResult<Report, UpdateError> build(Install.Layout layout, FSharpList<Minisign.PublicKey> keys, ManifestRules rules, Channel channel, BuildVersion version, FSharpFunc<Progress, Unit> report, CancellationToken ct)
        {
            if (!SetModule.Contains(version, Install.installed(layout, channel)))
            {
                // Any channel that is not IsTesting is named "production" in the message, for
                // example "testing/<version text> is not installed".
                string channelName = channel.IsTesting ? "testing" : "production";
                return FSharpResult<Report, UpdateError>.NewError(UpdateError.NewDisk($"{channelName}/{version.Text} is not installed"));
            }

            FSharpResult<Manifest, UpdateError> loaded = localManifest(layout, keys, rules, channel, version);
            if (loaded.IsError)
                return FSharpResult<Report, UpdateError>.NewError(loaded.ErrorValue);

            Manifest manifest = loaded.ResultValue;
            // Installed files sit in a directory named by the version text, beside that version's
            // manifest in the channel directory.
            string dir = Path.Combine(layout.Channel(channel), version.Text);
            return FSharpResult<Report, UpdateError>.NewOk(new Report(channel, version, manifest.Files.Length, manifest.TotalBytes, files(dir, manifest, report, ct)));
        }

        /// <summary>
        /// Turns an outcome into the install's broken state. An error marks it broken with its
        /// single message, an empty fault list clears the mark, and otherwise each fault
        /// contributes one line.
        /// </summary>
        public static void @record(Install.Layout layout, Channel channel, BuildVersion version, FSharpResult<Report, UpdateError> outcome)
        {
            if (outcome.IsError)
            {
                Install.markBroken(layout, channel, version, FSharpList<string>.Cons(UpdateErrorModule.message(outcome.ErrorValue), FSharpList<string>.Empty));
                return;
            }

            Report result = outcome.ResultValue;
            if (result.Faults.IsEmpty)
            {
                Install.clearBroken(layout, channel, version);
                return;
            }
            Install.markBroken(layout, channel, version, ListModule.Map(FSharpFunc<Fault, string>.FromConverter(FaultModule.text), result.Faults));
        }

        /// <summary>
        /// record runs even when build returns an error, so a bad signature or missing manifest
        /// also marks the version broken. An exception such as cancellation skips record and leaves
        /// the mark unchanged.
        /// </summary>
        public static FSharpResult<Report, UpdateError> check(Install.Layout layout, FSharpList<Minisign.PublicKey> keys, ManifestRules rules, Channel channel, BuildVersion version, FSharpFunc<Progress, Unit> report, CancellationToken ct)
        {
            FSharpResult<Report, UpdateError> outcome = build(layout, keys, rules, channel, version, report, ct);
            @record(layout, channel, version, outcome);
            return outcome;
        }

        /// <summary>
        /// Folds value into hash with shifts, an addition and a fixed constant. The result depends
        /// on call order, so Mix(Mix(0, a), b) generally differs from Mix(Mix(0, b), a).
        /// </summary>
        internal static int Mix(int hash, int value)
        {
            return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
        }

        /// <summary>
        /// XORs the low and high 32-bit halves. Example: 0x1_0000_0005 gives 5 ^ 1 = 4, and any
        /// long whose two halves are equal hashes to 0.
        /// </summary>
        internal static int HashLong(long value)
        {
            return (int)value ^ (int)(value >> 32);
        }

        /// <summary>
        /// A tagged union: Absent and WrongContent are shared singletons, while WrongSize and
        /// Unreadable are subclasses carrying the on-disk length or the error text. The Tags
        /// constants set both sort order and identity.
        /// </summary>
        [Serializable]
        public class FileFault : IEquatable<FileFault>, IStructuralEquatable, IComparable<FileFault>, IComparable, IStructuralComparable
        {
            internal readonly int _tag;
            internal static readonly FileFault absentFault = new FileFault(Tags.Absent);
            internal static readonly FileFault wrongContentFault = new FileFault(Tags.WrongContent);

            internal FileFault(int _tag)
            {
                this._tag = _tag;
            }

            public static FileFault Absent => absentFault;

            public bool IsAbsent => Tag == Tags.Absent;

            public static FileFault NewWrongSize(long _onDisk)
            {
                return new WrongSize(_onDisk);
            }

            public bool IsWrongSize => Tag == Tags.WrongSize;

            public static FileFault WrongContent => wrongContentFault;

            public bool IsWrongContent => Tag == Tags.WrongContent;

            public static FileFault NewUnreadable(string _reason)
            {
                return new Unreadable(_reason);
            }

            public bool IsUnreadable => Tag == Tags.Unreadable;

            public int Tag => _tag;

            /// <summary>
            /// Orders by tag first, so Absent (0) against Unreadable (3) returns -3. Equal tags
            /// compare payloads: WrongSize by on-disk length and Unreadable by ordinal reason. Any
            /// instance sorts after null.
            /// </summary>
            public int CompareTo(FileFault obj)
            {
                if (obj == null)
                    return 1;
                if (_tag != obj._tag)
                    return _tag - obj._tag;
                // The cast relies on equal tags meaning the same subclass.
                if (this is WrongSize size)
                    return size._onDisk.CompareTo(((WrongSize)obj)._onDisk);
                if (this is Unreadable unreadable)
                    return string.CompareOrdinal(unreadable._reason, ((Unreadable)obj)._reason);
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((FileFault)obj);
            }

            /// <summary>
            /// The comparer argument is ignored; comparison is always the plain CompareTo above.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((FileFault)obj);
            }

            /// <summary>
            /// Payload cases mix their tag with the payload hash, and a null reason counts as 0.
            /// Payloadless cases hash to their tag, so Absent hashes to 0 and WrongContent to 2.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this is WrongSize size)
                    return Mix(Tags.WrongSize, HashLong(size._onDisk));
                if (this is Unreadable unreadable)
                    return Mix(Tags.Unreadable, unreadable._reason != null ? unreadable._reason.GetHashCode() : 0);
                return _tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The comparer is ignored, so this agrees with Equals(FileFault).
            /// </summary>
            public bool Equals(FileFault obj, IEqualityComparer comp)
            {
                return Equals(obj);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is FileFault other && Equals(other, comp);
            }

            /// <summary>
            /// Different tags are never equal. Within a tag, WrongSize compares lengths and
            /// Unreadable compares reasons ordinally. The singletons are equal to any instance with
            /// the same tag, not only to themselves.
            /// </summary>
            public bool Equals(FileFault obj)
            {
                if (obj == null || _tag != obj._tag)
                    return false;
                if (this is WrongSize size)
                    return size._onDisk == ((WrongSize)obj)._onDisk;
                if (this is Unreadable unreadable)
                    return string.Equals(unreadable._reason, ((Unreadable)obj)._reason);
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                return obj is FileFault other && Equals(other);
            }

            [Serializable]
            public class WrongSize : FileFault
            {
                internal readonly long _onDisk;

                internal WrongSize(long _onDisk) : base(Tags.WrongSize)
                {
                    this._onDisk = _onDisk;
                }

                public long onDisk => _onDisk;
            }

            [Serializable]
            public class Unreadable : FileFault
            {
                internal readonly string _reason;

                internal Unreadable(string _reason) : base(Tags.Unreadable)
                {
                    this._reason = _reason;
                }

                public string reason => _reason;
            }

            /// <summary>
            /// These values are ordering keys and, for Absent and WrongContent, hash codes too, so
            /// renumbering them changes sort order and hashes.
            /// </summary>
            public static class Tags
            {
                public const int Absent = 0;
                public const int WrongSize = 1;
                public const int WrongContent = 2;
                public const int Unreadable = 3;
            }
        }

        /// <summary>
        /// Pairs a manifest entry with what was wrong with it. files produces one per failing
        /// entry, in manifest order.
        /// </summary>
        [Serializable]
        public sealed class Fault : IEquatable<Fault>, IStructuralEquatable, IComparable<Fault>, IComparable, IStructuralComparable
        {
            internal ManifestFile file;
            internal FileFault fault;

            public ManifestFile File => file;

            public FileFault Problem => fault;

            public Fault(ManifestFile @file, FileFault fault)
            {
                this.file = @file;
                this.fault = fault;
            }

            public int CompareTo(Fault obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Fault)obj);
            }

            /// <summary>
            /// Orders by manifest entry first and only then by problem, so faults sort by file.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Fault other = (Fault)obj;
                if (other == null)
                    return 1;
                int result = file.CompareTo(other.file, comp);
                if (result != 0)
                    return result;
                return fault.CompareTo(other.fault, comp);
            }

            /// <summary>
            /// Hashes the problem and then the file. The fields match those used by Equals, so
            /// equal faults hash alike.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = Mix(hash, fault.GetHashCode(comp));
                hash = Mix(hash, file.GetHashCode(comp));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Fault obj, IEqualityComparer comp)
            {
                // This overload passes the comparer down to both fields, whereas Equals(Fault)
                // uses their default equality.
                return obj != null && file.Equals(obj.file, comp) && fault.Equals(obj.fault, comp);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Fault other && Equals(other, comp);
            }

            public bool Equals(Fault obj)
            {
                return obj != null && file.Equals(obj.file) && fault.Equals(obj.fault);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Fault other && Equals(other);
            }
        }

        /// <summary>
        /// Bytes done so far out of TotalBytes for one verification run. files emits it at the
        /// start and at least once per file, and more often while hashing.
        /// </summary>
        [Serializable]
        public sealed class Progress : IEquatable<Progress>, IStructuralEquatable, IComparable<Progress>, IComparable, IStructuralComparable
        {
            internal long bytes;
            internal long totalBytes;

            public long Bytes => bytes;

            public long TotalBytes => totalBytes;

            public Progress(long bytes, long totalBytes)
            {
                this.bytes = bytes;
                this.totalBytes = totalBytes;
            }

            /// <summary>
            /// Orders by bytes done first, then by total.
            /// </summary>
            public int CompareTo(Progress obj)
            {
                if (obj == null)
                    return 1;
                int result = bytes.CompareTo(obj.bytes);
                if (result != 0)
                    return result;
                return totalBytes.CompareTo(obj.totalBytes);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Progress)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((Progress)obj);
            }

            /// <summary>
            /// Mixes the total before bytes. Swapping the calls changes every hash, though equality
            /// is unaffected.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = Mix(hash, HashLong(totalBytes));
                hash = Mix(hash, HashLong(bytes));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Progress obj, IEqualityComparer comp)
            {
                return Equals(obj);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Progress other && Equals(other, comp);
            }

            public bool Equals(Progress obj)
            {
                return obj != null && bytes == obj.bytes && totalBytes == obj.totalBytes;
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Progress other && Equals(other);
            }
        }

        /// <summary>
        /// Summarises one verification: channel, version, manifest file count and bytes, and the
        /// faults in manifest order. An empty Faults list means the build passed.
        /// </summary>
        [Serializable]
        public sealed class Report : IEquatable<Report>, IStructuralEquatable, IComparable<Report>, IComparable, IStructuralComparable
        {
            internal Channel channel;
            internal BuildVersion version;
            internal int files;
            internal long totalBytes;
            internal FSharpList<Fault> faults;

            public Channel Channel => channel;

            public BuildVersion Version => version;

            public int Files => files;

            public long TotalBytes => totalBytes;

            public FSharpList<Fault> Faults => faults;

            public Report(Channel channel, BuildVersion version, int files, long totalBytes, FSharpList<Fault> faults)
            {
                this.channel = channel;
                this.version = version;
                this.files = files;
                this.totalBytes = totalBytes;
                this.faults = faults;
            }

            public int CompareTo(Report obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Report)obj);
            }

            /// <summary>
            /// Compares fields in declaration order (channel, version, file count, total bytes,
            /// faults) and stops at the first difference.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Report other = (Report)obj;
                if (other == null)
                    return 1;
                int result = channel.CompareTo(other.channel, comp);
                if (result != 0)
                    return result;
                result = version.CompareTo(other.version, comp);
                if (result != 0)
                    return result;
                result = files.CompareTo(other.files);
                if (result != 0)
                    return result;
                result = totalBytes.CompareTo(other.totalBytes);
                if (result != 0)
                    return result;
                return faults.CompareTo(other.faults, comp);
            }

            /// <summary>
            /// Mixes the fields in reverse declaration order, the same fields Equals uses.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = Mix(hash, faults.GetHashCode(comp));
                hash = Mix(hash, HashLong(totalBytes));
                hash = Mix(hash, files);
                hash = Mix(hash, version.GetHashCode(comp));
                hash = Mix(hash, channel.GetHashCode(comp));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Report obj, IEqualityComparer comp)
            {
                return obj != null
                    && channel.Equals(obj.channel, comp)
                    && version.Equals(obj.version, comp)
                    && files == obj.files
                    && totalBytes == obj.totalBytes
                    && faults.Equals(obj.faults, comp);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Report other && Equals(other, comp);
            }

            public bool Equals(Report obj)
            {
                return obj != null
                    && channel.Equals(obj.channel)
                    && version.Equals(obj.version)
                    && files == obj.files
                    && totalBytes == obj.totalBytes
                    && faults.Equals(obj.faults);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Report other && Equals(other);
            }
        }

        public static class ReportModule
        {
            /// <summary>
            /// The same empty-faults test that makes record clear the broken mark.
            /// </summary>
            public static bool isSound(Report r)
            {
                return r.faults.IsEmpty;
            }

            /// <summary>
            /// Sums the manifest sizes of faulted files, not their on-disk lengths, so faults on
            /// 100- and 50-byte entries give 150 even if one is missing. The checked addition
            /// throws OverflowException instead of wrapping.
            /// </summary>
            public static long brokenBytes(Report r)
            {
                long sum = 0L;
                foreach (Fault fault in r.faults)
                {
                    sum = checked(sum + fault.file.Size);
                }
                return sum;
            }

            /// <summary>
            /// Produces one line per fault, the same lines record stores when marking the install
            /// broken.
            /// </summary>
            public static FSharpList<string> text(Report r)
            {
                return ListModule.Map(FSharpFunc<Fault, string>.FromConverter(FaultModule.text), r.faults);
            }
        }

        public static class FaultModule
        {
            /// <summary>
            /// WrongSize, WrongContent and Unreadable are matched explicitly, so Absent falls
            /// through to "is missing". Example: a 90-byte file listed at 100 gives "&lt;path&gt;
            /// is 90 bytes, the manifest says 100".
            /// </summary>
            public static string text(Fault f)
            {
                FileFault problem = f.fault;
                if (problem is FileFault.WrongSize wrongSize)
                    return $"{f.file.Path} is {wrongSize._onDisk} bytes, the manifest says {f.file.Size}";
                if (problem.IsWrongContent)
                    return $"{f.file.Path} does not match its sha256";
                if (problem is FileFault.Unreadable unreadable)
                    return $"{f.file.Path} cannot be read: {unreadable._reason}";
                return $"{f.file.Path} is missing";
            }
        }
    }
}
