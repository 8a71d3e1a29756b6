/*
 * Reads the launcher's mirror list from raw bytes. parse wraps the work in a BytesParser that
 * Common.catchFormat runs. Json.parse reads the bytes with maxBytes as its bound, and fromJson
 * checks the document's schema and published_at before turning each element of the mirrors array
 * into a MirrorEntry through entry. entry checks each name against nameFormat and each url through
 * MirrorUrlModule.parse, and fromJson then rejects an empty array and any name or url that appears
 * twice. The small FSharpFunc subclasses are the function values these steps hand to the F# list
 * functions and to Common.fail, and the stateless ones are shared through a static Instance.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Dramelin.Support;

namespace Dramelin.Launcher
{
    public static class MirrorListModule
    {
        /// input size bound for mirrors.json
        public static int maxBytes
        {
            [DebuggerNonUserCode]
            get
            {
                // Passed to Json.parse in BytesParser.Invoke together with the raw bytes, before
                // any mirror field is read.
                return 65536;
            }
        }

        /// file name of the mirror list
        public static string fileName
        {
            [DebuggerNonUserCode]
            get
            {
                return "mirrors.json";
            }
        }

        /// mirror names: [a-z0-9-], 1 to 32 characters
        internal static Regex nameFormat
        {
            get
            {
                // Shares the pattern object from ManifestComparers, so a change there also changes
                // which mirror names entry accepts.
                return ManifestComparers.MirrorNamePattern;
            }
        }

        /// <summary>
        /// Turns one element of the mirrors array into a MirrorEntry. The element must be an object
        /// whose name matches nameFormat and whose url MirrorUrlModule.parse accepts. The name is
        /// read and checked first because the labels used for the url are built from it.
        /// </summary>
        internal static MirrorEntry entry(Json.JsonValue item)
        {
            FSharpList<Tuple<string, Json.JsonValue>> members = Json.Read.obj("mirror", item);
            string name = Json.Read.str("mirror name", Json.Read.field("mirror", "name", members));
            if (!nameFormat.IsMatch(name))
            {
                Common.fail<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, string>("mirror name %A is not [a-z0-9-], 1 to 32 characters")).Invoke(name);
            }

            // Both context labels include the name, so for a mirror named eu-1 the field lookup is
            // labelled "mirror eu-1" and the string read "mirror eu-1 url".
            string url = Json.Read.str(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>("mirror %s url")).Invoke(name), Json.Read.field(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>("mirror %s")).Invoke(name), "url", members));
            // On Ok the parsed MirrorUrl goes into the entry; on Error its message is kept for the
            // failure built below.
            FSharpResult<MirrorUrl, string> parsed = MirrorUrlModule.parse(url);
            if (parsed.IsOk)
            {
                return new MirrorEntry(name, parsed.ResultValue);
            }
            string errorValue = parsed.ErrorValue;
            // The format has two %s holes, so fail is curried over two strings. EntryFactory and
            // EntryFunc wrap it, and InvokeFast applies the name and then the error, giving for
            // example "mirror eu-1 url: " followed by the url parser's message.
            FSharpFunc<string, FSharpFunc<string, MirrorEntry>> fail = Common.fail<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, MirrorEntry>>, MirrorEntry>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, MirrorEntry>>, Microsoft.FSharp.Core.Unit, string, MirrorEntry, Tuple<string, string>>("mirror %s url: %s"));
            return FSharpFunc<string, string>.InvokeFast<MirrorEntry>(new EntryFactory(fail), name, errorValue);
        }

        /// <summary>
        /// Checks the whole document in a fixed order: schema, published_at, the mirrors array, its
        /// non-emptiness, each entry from first to last, duplicate names, then duplicate urls. The
        /// returned MirrorList keeps the entries in array order.
        /// </summary>
        internal static MirrorList fromJson(Json.JsonValue root)
        {
            FSharpList<Tuple<string, Json.JsonValue>> members = Json.Read.obj("mirrors.json", root);
            DocRules.schema("mirrors.json", members);
            string publishedAt = DocRules.publishedAt("mirrors.json", members);
            FSharpList<Json.JsonValue> items = Json.Read.array("mirrors.json mirrors", Json.Read.field("mirrors.json", "mirrors", members));
            // An F# list is empty exactly when its TailOrNull is null, so this is the empty-array
            // check.
            if (items.TailOrNull == null)
            {
                Common.fail<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("mirrors.json mirrors is empty"));
            }

            // Map calls entry on each element from first to last, using the shared EntryParser
            // instance.
            FSharpList<MirrorEntry> mirrors = ListModule.Map<Json.JsonValue, MirrorEntry>(EntryParser.Instance, items);
            FSharpOption<string> duplicate = FirstDuplicateKey(mirrors, NameSelector.Instance);
            // The check is built whether or not a duplicate exists, and it is invoked only when
            // FirstDuplicateKey returns Some.
            FSharpFunc<string, Microsoft.FSharp.Core.Unit> check = new DuplicateNameCheck(Common.fail<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, string>("mirror %s is listed twice")));
            if (duplicate != null)
            {
                check.Invoke(duplicate.Value);
            }

            // Urls are compared by the string held in each MirrorUrl (see UrlSelector), using
            // ordinary exact string equality.
            duplicate = FirstDuplicateKey(mirrors, UrlSelector.Instance);
            check = new DuplicateUrlCheck(Common.fail<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, string>("mirror url %s is listed twice")));
            if (duplicate != null)
            {
                check.Invoke(duplicate.Value);
            }

            return new MirrorList(publishedAt, mirrors);
        }

        /// the first name or url string that occurs more than once, if any
        internal static FSharpOption<string> FirstDuplicateKey(FSharpList<MirrorEntry> mirrors, FSharpFunc<MirrorEntry, string> key)
        {
            // CountBy pairs each distinct key with its number of occurrences, and TryFind takes
            // the first pair whose count exceeds 1. For names a, b, a, this finds (a, 2) and
            // returns Some a. An empty or duplicate-free list gives None.
            FSharpOption<Tuple<string, int>> found = ListModule.TryFind<Tuple<string, int>>(DuplicateFilter.Instance, ListModule.CountBy<MirrorEntry, string>(key, mirrors));
            if (found == null)
            {
                return null;
            }

            return FSharpOption<string>.Some(found.Value.Item1);
        }

        /// <summary>
        /// Forwards one string to the function it wraps; EntryFactory wraps the second stage of the
        /// curried fail in it.
        /// </summary>
        [Serializable]
        internal sealed class EntryFunc : FSharpFunc<string, MirrorEntry>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, MirrorEntry> Inner;

            [DebuggerNonUserCode]
            internal EntryFunc(FSharpFunc<string, MirrorEntry> inner)
            {
                this.Inner = inner;
            }

            public override MirrorEntry Invoke(string error)
            {
                return Inner.Invoke(error);
            }
        }

        /// <summary>
        /// Applies the curried fail to the mirror name and returns the remaining one-string stage
        /// wrapped in an EntryFunc, ready for the url error.
        /// </summary>
        [Serializable]
        internal sealed class EntryFactory : FSharpFunc<string, FSharpFunc<string, MirrorEntry>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, MirrorEntry>> Step;

            [DebuggerNonUserCode]
            internal EntryFactory(FSharpFunc<string, FSharpFunc<string, MirrorEntry>> step)
            {
                this.Step = step;
            }

            public override FSharpFunc<string, MirrorEntry> Invoke(string name)
            {
                FSharpFunc<string, MirrorEntry> inner = this.Step.Invoke(name);
                return new EntryFunc(inner);
            }
        }

        /// <summary>
        /// Stateless adapter that lets ListModule.Map call entry on each array element.
        /// </summary>
        [Serializable]
        internal sealed class EntryParser : FSharpFunc<Json.JsonValue, MirrorEntry>
        {
            [DebuggerNonUserCode]
            internal EntryParser()
            {
            }

            public override MirrorEntry Invoke(Json.JsonValue item)
            {
                return entry(item);
            }

            internal static readonly EntryParser Instance = new EntryParser();
        }

        /// <summary>
        /// Keeps only the (key, count) pairs from CountBy whose count is at least 2; a count of
        /// exactly 1 is not a duplicate.
        /// </summary>
        [Serializable]
        internal sealed class DuplicateFilter : FSharpFunc<Tuple<string, int>, bool>
        {
            [DebuggerNonUserCode]
            internal DuplicateFilter()
            {
            }

            public override bool Invoke(Tuple<string, int> tupledArg)
            {
                return tupledArg.Item2 > 1;
            }

            internal static readonly DuplicateFilter Instance = new DuplicateFilter();
        }

        /// <summary>
        /// Key selector for duplicate-name detection: the entry's name as given, compared as an
        /// exact string.
        /// </summary>
        [Serializable]
        internal sealed class NameSelector : FSharpFunc<MirrorEntry, string>
        {
            [DebuggerNonUserCode]
            internal NameSelector()
            {
            }

            public override string Invoke(MirrorEntry e)
            {
                return e.name;
            }

            internal static readonly NameSelector Instance = new NameSelector();
        }

        /// <summary>
        /// Holds the one-argument fail built for the "listed twice" name message and forwards the
        /// duplicated name to it.
        /// </summary>
        [Serializable]
        internal sealed class DuplicateNameCheck : FSharpFunc<string, Microsoft.FSharp.Core.Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Microsoft.FSharp.Core.Unit> Check;

            [DebuggerNonUserCode]
            internal DuplicateNameCheck(FSharpFunc<string, Microsoft.FSharp.Core.Unit> check)
            {
                this.Check = check;
            }

            public override Microsoft.FSharp.Core.Unit Invoke(string name)
            {
                return Check.Invoke(name);
            }
        }

        /// <summary>
        /// Key selector for duplicate-url detection: the string stored in the entry's MirrorUrl.
        /// Two urls count as the same only when those strings are equal.
        /// </summary>
        [Serializable]
        internal sealed class UrlSelector : FSharpFunc<MirrorEntry, string>
        {
            [DebuggerNonUserCode]
            internal UrlSelector()
            {
            }

            public override string Invoke(MirrorEntry e)
            {
                return e.url.item;
            }

            internal static readonly UrlSelector Instance = new UrlSelector();
        }

        /// <summary>
        /// Same forwarding as DuplicateNameCheck, bound to the url message instead.
        /// </summary>
        [Serializable]
        internal sealed class DuplicateUrlCheck : FSharpFunc<string, Microsoft.FSharp.Core.Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Microsoft.FSharp.Core.Unit> Check;

            [DebuggerNonUserCode]
            internal DuplicateUrlCheck(FSharpFunc<string, Microsoft.FSharp.Core.Unit> check)
            {
                this.Check = check;
            }

            public override Microsoft.FSharp.Core.Unit Invoke(string url)
            {
                return Check.Invoke(url);
            }
        }

        /// <summary>
        /// Captures the input bytes so that parsing happens only when Common.catchFormat invokes
        /// it.
        /// </summary>
        [Serializable]
        internal sealed class BytesParser : FSharpFunc<Microsoft.FSharp.Core.Unit, MirrorList>
        {
            public byte[] bytes;

            [DebuggerNonUserCode]
            internal BytesParser(byte[] bytes)
            {
                this.bytes = bytes;
            }

            public override MirrorList Invoke(Microsoft.FSharp.Core.Unit unitVar0)
            {
                // The size bound goes to Json.parse with the bytes, so it applies before fromJson
                // examines any mirror field.
                Json.JsonValue root = Json.parse(maxBytes, bytes);
                return fromJson(root);
            }
        }

        /// the whole mirror list read: size bound, JSON
        /// schema and published_at, non-empty mirrors, mirror name and url shapes,
        /// no duplicate mirror name or url.
        public static FSharpResult<MirrorList, string> parse(byte[] bytes)
        {
            // Every check in this module runs inside the BytesParser handed to Common.catchFormat,
            // and the FSharpResult it produces is returned unchanged.
            return Common.catchFormat<MirrorList>(new BytesParser(bytes));
        }
    }
}
