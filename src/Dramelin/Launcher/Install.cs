using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Dramelin.Launcher
{
    /// The directories a version channel lives on.
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Install
    {
        /// The on-disk layout of the launcher home (ADR 0011).
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class Layout
        {
            internal string root;

            public Layout(string root)
            {
                this.root = root;
            }

            public string Root => root;
            public string Builds => Path.Combine(root, "builds");
            public string Lock => Path.Combine(Builds, ".lock");
            public string Trash => Path.Combine(Builds, ".trash");
            /// <summary>
            /// Any channel that is not production maps to "testing".
            /// </summary>
            public string Channel(Dramelin.Launcher.Channel channel) =>
                Path.Combine(Builds, channel.IsProduction ? "production" : "testing");
            public string Build(Dramelin.Launcher.Channel channel, BuildVersion version) =>
                Path.Combine(Channel(channel), version.Text);
            public string Manifest(Dramelin.Launcher.Channel channel, BuildVersion version) =>
                Path.Combine(Channel(channel), version.Text + ".manifest.json");
            public string Staging(Dramelin.Launcher.Channel channel) => Path.Combine(Channel(channel), ".staging");
            public string StagingBuild(Dramelin.Launcher.Channel channel, BuildVersion version) =>
                Path.Combine(Staging(channel), version.Text);
            public string SavedIndex(Dramelin.Launcher.Channel channel) =>
                Path.Combine(Channel(channel), "index.json");
            public string SavedMirrors => Path.Combine(Builds, "mirrors.json");
            public string BrokenMark(Dramelin.Launcher.Channel channel, BuildVersion version) =>
                Path.Combine(Channel(channel), version.Text + ".broken");
            /// <summary>
            /// Every locale other than Russian uses the "en" file.
            /// </summary>
            public string Changelog(Dramelin.Launcher.Channel channel, BuildVersion version, Locale locale) =>
                Path.Combine(Channel(channel),
                    $"{version.Text}.changelog.{(locale.IsRu ? "ru" : "en")}.txt");

            /// <summary>
            /// Forward slashes in a manifest-relative path become the platform separator:
            /// "data/a.pak" becomes data\a.pak on Windows.
            /// </summary>
            public static string FilePath(string dir, string path) =>
                Path.Combine(dir, path.Replace('/', Path.DirectorySeparatorChar));
        }

        public static string buildsDirName => "builds";

        /// <summary>
        /// For an exe at C:\Game\builds\production\1.2.3 this returns C:\Game. The builds folder
        /// name is matched case-insensitively, and both the channel and version names must parse.
        /// Any other location, including a drive root with nothing above builds, returns the exe
        /// directory itself.
        /// </summary>
        public static string findRoot(string exeDir)
        {
            var dir = new DirectoryInfo(Path.GetFullPath(exeDir));
            var build = dir.Parent;
            var channel = build?.Parent;
            if (channel != null
                && channel.Parent != null
                && string.Equals(channel.Name, buildsDirName, StringComparison.OrdinalIgnoreCase)
                && ChannelModule.tryParse(build.Name) != null
                && BuildVersionModule.tryParse(dir.Name) != null)
            {
                return channel.Parent.FullName;
            }
            return dir.FullName;
        }

        internal static FSharpSet<BuildVersion> versionDirs(string dir)
        {
            if (Directory.Exists(dir))
            {
                var dirs = Directory.GetDirectories(dir);
                // Names that do not parse as a version are skipped, and equal versions collapse
                // into one entry. A missing directory gives an empty set.
                return SetModule.OfSeq<BuildVersion>(SeqModule.Choose<string, BuildVersion>(FuncConvert.FromFunc(new Func<string, FSharpOption<BuildVersion>>(d => BuildVersionModule.tryParse(Path.GetFileName(d)))), dirs));
            }
            return SetModule.Empty<BuildVersion>();
        }

        /// Versions present on disk with their manifests. An incomplete download has no manifest
        /// and, per ADR 0024, is not an installed version.
        public static FSharpSet<BuildVersion> installed(Layout layout, Channel channel) =>
            SetModule.Filter<BuildVersion>(FuncConvert.FromFunc(new Func<BuildVersion, bool>(v => File.Exists(Path.Combine(layout.Channel(channel), v.Text + ".manifest.json")))), versionDirs(layout.Channel(channel)));

        public static FSharpSet<BuildVersion> incomplete(Layout layout, Channel channel) =>
            versionDirs(Path.Combine(layout.Channel(channel), ".staging"));

        /// Bytes already in a download's staging folder, unfinished .part files included; 0 when
        /// there is none.
        public static long stagedBytes(Layout layout, Channel channel, BuildVersion version)
        {
            var dir = layout.StagingBuild(channel, version);
            if (!Directory.Exists(dir)) return 0L;
            return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
        }

        public static FSharpSet<BuildVersion> broken(Layout layout, Channel channel) =>
            SetModule.Filter<BuildVersion>(FuncConvert.FromFunc(new Func<BuildVersion, bool>(v => File.Exists(Path.Combine(layout.Channel(channel), v.Text + ".broken")))), installed(layout, channel));

        /// A version whose files are on disk but which does not start (ADR 0026) — a mark beside
        /// it, not in it, since it lives inside the directory a redownload empties.
        public static void markBroken(Layout layout, Channel channel, BuildVersion version, FSharpList<string> lines)
        {
            try
            {
                Directory.CreateDirectory(layout.Channel(channel));
                // Each line ends in CRLF, including the last: ["a"; "b"] is written as
                // "a\r\nb\r\n". An empty list writes a single "\r\n".
                var content = string.Join("\r\n", lines) + "\r\n";
                // I/O and access failures are swallowed, so marking is best effort and a caller
                // cannot tell it failed.
                Disk.writeAtomic(Path.Combine(layout.Channel(channel), version.Text + ".broken"), Encoding.UTF8.GetBytes(content));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
        }

        public static void clearBroken(Layout layout, Channel channel, BuildVersion version)
        {
            try
            {
                var mark = Path.Combine(layout.Channel(channel), version.Text + ".broken");
                // An absent mark is a no-op, and failures to delete are swallowed.
                if (File.Exists(mark))
                    File.Delete(mark);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
        }

        /// A saved document and its signature, trusted only once the signature checks out
        /// (ADR 0010: "unsigned is unsigned" applies to our own disk, nothing is cached unsigned).
        internal static FSharpOption<Mirror.SignedDocument<T>> loadSigned<T>(string path, FSharpList<Minisign.PublicKey> keys, FSharpFunc<byte[], FSharpResult<T, string>> parse)
        {
            try
            {
                // A missing document or a missing .minisig file throws FileNotFoundException,
                // which is an IOException, so either one reads as nothing saved. Other exception
                // types still propagate.
                var bytes = File.ReadAllBytes(path);
                var sig = File.ReadAllBytes(path + ".minisig");
                // The signature is checked before parsing, so the parser only ever sees signed
                // bytes.
                var v = Minisign.verify(keys, bytes, sig);
                if (!v.IsOk) return null;
                var p = parse.Invoke(bytes);
                if (p.IsError) return null;
                return FSharpOption<Mirror.SignedDocument<T>>.Some(new Mirror.SignedDocument<T>(p.ResultValue, bytes, sig));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return null; }
        }

        /// Write iff nothing newer than the caller's view has been saved: an offline run can end
        /// up holding another instance's newer write, and must not put it back (ADR 0012).
        internal static void writeNewer<T>(string path, FSharpList<Minisign.PublicKey> keys, FSharpFunc<byte[], FSharpResult<T, string>> parse, FSharpFunc<T, string> publishedAt, Mirror.SignedDocument<T> doc)
        {
            var saved = loadSigned<T>(path, keys, parse);
            // A saved copy whose PublishedAt is equal to or later than the incoming one is kept,
            // so writing the same document twice is a no-op. The strings are compared ordinally,
            // not as times, so they only order correctly if they share one fixed-width format. A
            // saved copy that is missing, unsigned or unparsable never blocks the write.
            if (saved != null && LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<string>(
                publishedAt.Invoke(saved.Value.DocumentValue),
                publishedAt.Invoke(doc.DocumentValue)))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The signature goes first. If the run stops between the two writes, the new signature
            // sits beside the old bytes, verification fails, and loadSigned returns nothing rather
            // than an unverified document.
            Disk.writeAtomic(path + ".minisig", doc.SignatureData);
            Disk.writeAtomic(path, doc.BytesData);
        }

        /// Runs a save of a signed document under the install lock, so another instance cannot
        /// write between its read and its write (ADR 0012). A cache only: when the lock stays
        /// taken past the wait, or the disk fails, nothing is saved.
        internal static Task<Unit> saveNewer(Layout layout, FSharpFunc<Unit, Unit> write, CancellationToken ct) =>
            Task.Run(() =>
            {
                try
                {
                    var held = Disk.tryLock(layout.Lock, TimeSpan.FromSeconds(2.0), ct);
                    if (held != null)
                        using (held.Value)
                            write.Invoke(null);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
                return (Unit)null;
            }, ct);

        public static void writeIndex(Layout layout, FSharpList<Minisign.PublicKey> keys, Channel channel, Mirror.SignedDocument<Index> doc) =>
            writeNewer<Index>(Path.Combine(layout.Channel(channel), "index.json"), keys,
                FuncConvert.FromFunc(new Func<byte[], FSharpResult<Index, string>>(bytes => IndexModule.parse(channel, bytes))),
                FuncConvert.FromFunc(new Func<Index, string>(ix => ix.PublishedAt)),
                doc);

        public static Task<Unit> saveIndex(Layout layout, FSharpList<Minisign.PublicKey> keys, Channel channel, Mirror.SignedDocument<Index> doc, CancellationToken ct) =>
            saveNewer(layout, FuncConvert.FromFunc(new Func<Unit, Unit>(_ => { writeIndex(layout, keys, channel, doc); return null; })), ct);

        public static Task<Unit> saveMirrors(Layout layout, FSharpList<Minisign.PublicKey> keys, Mirror.SignedDocument<MirrorList> doc, CancellationToken ct) =>
            saveNewer(layout, FuncConvert.FromFunc(new Func<Unit, Unit>(_ =>
            {
                // This is the same path as Layout.SavedMirrors. The mirror list is shared by all
                // channels.
                writeNewer<MirrorList>(Path.Combine(Path.Combine(layout.root, "builds"), "mirrors.json"), keys,
                    FuncConvert.FromFunc(new Func<byte[], FSharpResult<MirrorList, string>>(MirrorListModule.parse)),
                    FuncConvert.FromFunc(new Func<MirrorList, string>(l => l.PublishedAt)),
                    doc);
                return null;
            })), ct);

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class SavedIndex : IEquatable<SavedIndex>, IStructuralEquatable, IComparable<SavedIndex>, IComparable, IStructuralComparable
        {
            internal readonly Mirror.SignedDocument<Index> document;
            internal readonly DateTime savedAt;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Mirror.SignedDocument<Index> Document => document;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public DateTime SavedAt => savedAt;

            public SavedIndex(Mirror.SignedDocument<Index> document, DateTime savedAt)
            {
                this.document = document;
                this.savedAt = savedAt;
            }

            public override string ToString() =>
                PrintFormatToString<FSharpFunc<SavedIndex, string>>(new PrintfFormat<FSharpFunc<SavedIndex, string>, Unit, string, string, SavedIndex>("%+A")).Invoke(this);

            public int CompareTo(SavedIndex obj) =>
                CompareTo(obj, LanguagePrimitives.GenericComparer);

            public int CompareTo(object obj) => CompareTo((SavedIndex)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((SavedIndex)obj, comp);

            /// <summary>
            /// This orders by document first and by save time only when the documents tie. A null
            /// other sorts below this one.
            /// </summary>
            private int CompareTo(SavedIndex other, IComparer comp)
            {
                if (other == null) return 1;
                var byDocument = document.CompareTo(other.document, comp);
                if (byDocument != 0) return byDocument;
                return DateTime.Compare(savedAt, other.savedAt);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // The save time is mixed in first and the document second. The order has to stay
                // fixed so that equal records hash alike.
                int Mix(int acc, int part) => -1640531527 + (part + ((acc << 6) + (acc >> 2)));
                var hash = Mix(0, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, savedAt));
                return Mix(hash, document.GetHashCode(comp));
            }

            public override int GetHashCode() =>
                GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Both fields must match, so the same document saved at two different times counts as
            /// two different records.
            /// </summary>
            public bool Equals(SavedIndex obj, IEqualityComparer comp) =>
                obj != null && document.Equals(obj.document, comp) && DateTime.Equals(savedAt, obj.savedAt);

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is SavedIndex other && Equals(other, comp);

            public bool Equals(SavedIndex obj) =>
                obj != null && document.Equals(obj.document) && DateTime.Equals(savedAt, obj.savedAt);

            public override bool Equals(object obj) =>
                obj is SavedIndex other && Equals(other);
        }

        /// The last index this installation saw, with when it was saved. The signature
        /// is the authority; the timestamp is only how long the user is told the data is
        /// offline (ADR 0025) — the mtime is ours and a clock moved back would read as
        /// "checked now" rather than inventing a warning.
        public static FSharpOption<SavedIndex> loadSavedIndex(Layout layout, FSharpList<Minisign.PublicKey> keys, Channel channel)
        {
            var path = Path.Combine(layout.Channel(channel), "index.json");
            var doc = loadSigned<Index>(path, keys,
                FuncConvert.FromFunc(new Func<byte[], FSharpResult<Index, string>>(bytes => IndexModule.parse(channel, bytes))));
            if (doc == null) return null;
            try
            {
                // The time is the file's UTC last-write time. If it cannot be read, the whole
                // result is nothing, even though the document verified.
                return FSharpOption<SavedIndex>.Some(new SavedIndex(doc.Value, File.GetLastWriteTimeUtc(path)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return null; }
        }

        /// The last mirror list this installation saw — offline on the real one needs only
        /// the sidecar the last update check saved, not the index (V2.7).
        public static FSharpOption<Mirror.SignedDocument<MirrorList>> loadSavedMirrors(Layout layout, FSharpList<Minisign.PublicKey> keys) =>
            loadSigned<MirrorList>(Path.Combine(Path.Combine(layout.root, "builds"), "mirrors.json"), keys,
                FuncConvert.FromFunc(new Func<byte[], FSharpResult<MirrorList, string>>(MirrorListModule.parse)));

        /// The saved index as the view to show, but only for failures that mean we could
        /// not reach or trust the network right now — a page that answered with an error is
        /// the publisher's state, however trusted (ADR 0025).
        public static FSharpOption<SavedIndex> offlineIndex(Layout layout, FSharpList<Minisign.PublicKey> keys, Channel channel, UpdateError error)
        {
            // Every other UpdateError falls back to the saved index.
            if (error.IsMissing) return null;
            return loadSavedIndex(layout, keys, channel);
        }

    }
}
