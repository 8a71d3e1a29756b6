/*
 * Turns the bytes of a build manifest into a Manifest value or an error message. parse stores its
 * arguments in a ManifestJsonParser closure and passes it to Common.catchFormat. The closure
 * parses the JSON under the maxBytes limit and calls fromJson. fromJson reads the top-level fields
 * in a fixed order through DocRules and Json.Read, maps each files entry through file, and checks
 * paths, duplicates and required names before summing sizes. The nested classes are the small
 * functions handed to list operations and to formatted failures.
 */
using System;
using System.Diagnostics;
using Dramelin.Support;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ManifestModule
    {
        /// <summary>
        /// Upper bound of 8 MiB (8 × 1024 × 1024 = 8388608 bytes). ManifestJsonParser passes it
        /// to Json.parse.
        /// </summary>
        public static int maxBytes
        {
            [DebuggerNonUserCode]
            get
            {
                return 8388608;
            }
        }

        /// <summary>
        /// Cap on the length of the files array. fromJson checks it on the raw array before any
        /// entry is parsed.
        /// </summary>
        public static int maxFiles
        {
            [DebuggerNonUserCode]
            get
            {
                return 100000;
            }
        }

        /// <summary>
        /// Names that must each appear as an exact entry path unless the rules set
        /// AllowMissingRequired.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpList<string> requiredFiles
        {
            get
            {
                return ManifestComparers.ExecutableNames;
            }
        }

        /// <summary>
        /// The rules used by default, taken from ManifestComparers.DefaultRules.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static ManifestRules strict
        {
            get
            {
                return ManifestComparers.DefaultRules;
            }
        }

        /// <summary>
        /// Example: a version whose Text is "1.2.3" gives "1.2.3.manifest.json".
        /// </summary>
        public static string fileName(BuildVersion version)
        {
            return version.Text + ".manifest.json";
        }

        /// <summary>
        /// True only for exactly 64 characters, each in 0-9 or a-f. Upper-case hex digits fail, and
        /// so does an empty string, on length.
        /// </summary>
        internal static bool isSha256(string s)
        {
            if (s.Length == 64)
            {
                return SeqModule.ForAll<char>(ManifestModule.HexDigitPredicate.Instance, s);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one files entry, which must be an object with path, size and sha256. The label is
        /// built from the path with %A, which quotes the string as in file "bin/x", and it starts
        /// the later errors for this entry. size must pass Json.Read.nonNegative.
        /// </summary>
        internal static ManifestFile file(Json.JsonValue item)
        {
            FSharpList<Tuple<string, Json.JsonValue>> entry = Json.Read.obj("manifest file entry", item);
            string path = Json.Read.str("manifest file path", Json.Read.field("manifest file entry", "path", entry));
            string what = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("file %A")).Invoke(path);
            long size = Json.Read.nonNegative(what + " size", Json.Read.field(what, "size", entry));
            string sha256 = Json.Read.str(what + " sha256", Json.Read.field(what, "sha256", entry));
            if (ManifestModule.isSha256(sha256))
            {
            }
            else
            {
                Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("%s sha256 is not 64 lower-case hex digits")).Invoke(what);
            }
            return new ManifestFile(path, size, sha256);
        }

        /// <summary>
        /// The manifest document: schema 1, the channel and version it was fetched for, an
        /// optional released_at and at most maxFiles entries. Every path must pass
        /// BuildPath.check, no path may be listed twice, and each required file must be listed
        /// unless the rules allow its absence. The total is the checked sum of the sizes.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1,
            1
        })]
        internal static Manifest fromJson(ManifestRules rules, Channel channel, BuildVersion version, Json.JsonValue root)
        {
            FSharpList<Tuple<string, Json.JsonValue>> top = Json.Read.obj("manifest", root);
            // The schema is checked before anything else, so a document for a newer launcher
            // reports that first.
            DocRules.schema("manifest", top);
            string text = Json.Read.str("manifest channel", Json.Read.field("manifest", "channel", top));
            // The channel text must equal ChannelModule.name exactly; string.Equals here is
            // ordinal and case-sensitive.
            if (!string.Equals(text, ChannelModule.name(channel)))
            {
                FSharpFunc<string, string>.InvokeFast<Unit>(new ManifestModule.CurriedStringSink(Common.fail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>("manifest channel %A is not %A"))), text, ChannelModule.name(channel));
            }
            text = Json.Read.str("manifest version", Json.Read.field("manifest", "version", top));
            // The same exact, case-sensitive comparison, against version.Text.
            if (!string.Equals(text, version.Text))
            {
                FSharpFunc<string, string>.InvokeFast<Unit>(new ManifestModule.CurriedStringLog(Common.fail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>("manifest version %A is not %A"))), text, version.Text);
            }
            FSharpOption<DateTime> released = DocRules.releasedAt("manifest", top);
            FSharpList<Json.JsonValue> items = Json.Read.array("manifest files", Json.Read.field("manifest", "files", top));
            if (items.Length > ManifestModule.maxFiles)
            {
                Common.fail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>("manifest lists more than %d files")).Invoke(ManifestModule.maxFiles);
            }
            // Entries are parsed in list order through file; no path, duplicate or required-name
            // check runs until all of them have parsed.
            FSharpList<ManifestFile> files = ListModule.Map<Json.JsonValue, ManifestFile>(ManifestModule.ManifestFileParser.Instance, items);
            foreach (ManifestFile f in files)
            {
                BuildPath.check(f.Path);
            }
            // CountBy groups paths by plain string equality, so "a/b" and "A/B" count as different
            // paths. A path listed three times is reported once, because its count is above 1.
            foreach (Tuple<string, int> counted in ListModule.CountBy<ManifestFile, string>(ManifestModule.ManifestFilePathSelector.Instance, files))
            {
                if (counted.Item2 > 1)
                {
                    Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("manifest lists %A twice")).Invoke(counted.Item1);
                }
            }
            if (!rules.AllowMissingRequired)
            {
                // Each required name needs an entry whose path equals it exactly; entries are
                // matched by path alone.
                foreach (string required in ManifestModule.requiredFiles)
                {
                    if (!ListModule.Exists<ManifestFile>(new ManifestModule.RequiredFileMatcher(required), files))
                    {
                        Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("manifest has no %s")).Invoke(required);
                    }
                }
            }
            // The total folds the sizes with checked addition starting from 0. Sizes 10, 20 and 5
            // give 35, and a sum past Int64.MaxValue raises OverflowException instead of wrapping
            // around.
            return new Manifest(version, released, ListModule.Fold<ManifestFile, long>(ManifestModule.FileSizeAccumulator.Instance, 0L, files), files);
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1,
            1
        })]
        public static FSharpResult<Manifest, string> parse(ManifestRules rules, Channel channel, BuildVersion version, byte[] bytes)
        {
            // Nothing is read here. The closure carries the four arguments, and the Result of
            // Common.catchFormat, Ok with the manifest or Error with a string, is returned.
            return Common.catchFormat<Manifest>(new ManifestModule.ManifestJsonParser(rules, channel, version, bytes));
        }

        /// <summary>
        /// Accepts only '0'-'9' and lower-case 'a'-'f'; isSha256 uses it through the shared
        /// Instance.
        /// </summary>
        [Serializable]
        internal sealed class HexDigitPredicate : FSharpFunc<char, bool>
        {
            [DebuggerNonUserCode]
            internal HexDigitPredicate()
            {
            }

            public override bool Invoke(char c)
            {
                if (c >= '0' && c <= '9')
                {
                    return true;
                }
                else
                {
                    return c >= 'a' && c <= 'f';
                }
            }

            internal static readonly HexDigitPredicate Instance = new HexDigitPredicate();
        }

        /// <summary>
        /// Second stage of CurriedStringSink: forwards the expected channel name to Inner.
        /// </summary>
        [Serializable]
        internal sealed class StringSinkAdapter : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> Inner;

            [DebuggerNonUserCode]
            internal StringSinkAdapter(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(string expected)
            {
                return this.Inner.Invoke(expected);
            }
        }

        /// <summary>
        /// Wraps the channel-mismatch failure so it takes the found text first and the expected
        /// name second; fromJson supplies both through InvokeFast.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringSink : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedStringSink(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, Unit> Invoke(string found)
            {
                FSharpFunc<string, Unit> func = this.Inner.Invoke(found);
                return new ManifestModule.StringSinkAdapter(func);
            }
        }

        /// <summary>
        /// Second stage of CurriedStringLog, forwarding the expected version text.
        /// </summary>
        [Serializable]
        internal sealed class StringLogAdapter : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> Inner;

            [DebuggerNonUserCode]
            internal StringLogAdapter(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(string expected)
            {
                return this.Inner.Invoke(expected);
            }
        }

        /// <summary>
        /// The same two-step wrapper as CurriedStringSink, used for the version-mismatch failure:
        /// the found text first, then version.Text.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringLog : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedStringLog(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, Unit> Invoke(string found)
            {
                FSharpFunc<string, Unit> func = this.Inner.Invoke(found);
                return new ManifestModule.StringLogAdapter(func);
            }
        }

        /// <summary>
        /// Shared instance passed to ListModule.Map; applies file to each JSON entry.
        /// </summary>
        [Serializable]
        internal sealed class ManifestFileParser : FSharpFunc<Json.JsonValue, ManifestFile>
        {
            [DebuggerNonUserCode]
            internal ManifestFileParser()
            {
            }

            public override ManifestFile Invoke(Json.JsonValue item)
            {
                return file(item);
            }

            internal static readonly ManifestFileParser Instance = new ManifestFileParser();
        }

        /// <summary>
        /// Key function for CountBy. Duplicates are judged by Path alone, so two entries with the
        /// same path but different sizes or hashes still count as a duplicate.
        /// </summary>
        [Serializable]
        internal sealed class ManifestFilePathSelector : FSharpFunc<ManifestFile, string>
        {
            [DebuggerNonUserCode]
            internal ManifestFilePathSelector()
            {
            }

            public override string Invoke(ManifestFile f)
            {
                return f.Path;
            }

            internal static readonly ManifestFilePathSelector Instance = new ManifestFilePathSelector();
        }

        /// <summary>
        /// One instance is built per required name. Exists applies it to the entries and stops at
        /// the first one whose path equals that name.
        /// </summary>
        [Serializable]
        internal sealed class RequiredFileMatcher : FSharpFunc<ManifestFile, bool>
        {
            public string required;

            [DebuggerNonUserCode]
            internal RequiredFileMatcher(string required)
            {
                this.required = required;
            }

            public override bool Invoke(ManifestFile f)
            {
                return string.Equals(f.Path, this.required);
            }
        }

        /// <summary>
        /// Fold step for the total; its checked addition is what raises the overflow.
        /// </summary>
        [Serializable]
        internal sealed class FileSizeAccumulator : OptimizedClosures.FSharpFunc<long, ManifestFile, long>
        {
            [DebuggerNonUserCode]
            internal FileSizeAccumulator()
            {
            }

            public override long Invoke(long acc, ManifestFile f)
            {
                return checked(acc + f.Size);
            }

            internal static readonly FileSizeAccumulator Instance = new FileSizeAccumulator();
        }

        /// <summary>
        /// Holds parse's four arguments so that the whole read can run later as a single call with
        /// no arguments. The constructor sets each field once.
        /// </summary>
        [Serializable]
        internal sealed class ManifestJsonParser : FSharpFunc<Unit, Manifest>
        {
            public ManifestRules rules;

            public Channel channel;

            public BuildVersion version;

            public byte[] bytes;

            [DebuggerNonUserCode]
            internal ManifestJsonParser(ManifestRules rules, Channel channel, BuildVersion version, byte[] bytes)
            {
                this.rules = rules;
                this.channel = channel;
                this.version = version;
                this.bytes = bytes;
            }

            /// <summary>
            /// Parses the bytes with the maxBytes limit, then builds the
            /// manifest from the JSON tree using the captured rules, channel and version.
            /// </summary>
            public override Manifest Invoke(Unit unitVar0)
            {
                return ManifestModule.fromJson(this.rules, this.channel, this.version, Json.parse(ManifestModule.maxBytes, this.bytes));
            }
        }
    }
}
