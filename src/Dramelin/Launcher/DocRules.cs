/*
 * Checks the fields shared by the launcher's JSON documents. Each check takes the member list of a
 * JSON object and a label `what` that starts every error message. schema accepts only the
 * supported schema number and words its failure by whether the document is newer. releasedAt reads
 * an optional fractional UTC timestamp into a DateTime, and publishedAt validates a required
 * whole-second UTC timestamp and returns its text unchanged. Failures go through Common.fail with
 * printf-style formats, and the nested classes are one-argument function wrappers that pass each
 * argument on to an inner function, one at a time.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Dramelin.Support;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class DocRules
    {
        /// <summary>
        /// The one schema this launcher reads; schema compares against it.
        /// </summary>
        internal static long supportedSchema
        {
            [DebuggerNonUserCode]
            get
            {
                return 1L;
            }
        }

        /// <summary>
        /// Reads the required schema field and returns quietly only on an exact match. With what =
        /// "manifest", schema 2 fails with "manifest has schema 2, this launcher reads 1: a newer
        /// launcher is needed". Schema 0, a negative number or a non-integer value such as a string
        /// ends with "manifest schema is not 1".
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static void schema(string what, FSharpList<Tuple<string, Json.JsonValue>> m)
        {
            Json.JsonValue jsonValue = Json.Read.field(what, "schema", m);
            if (jsonValue.IsJInt)
            {
                Json.JsonValue.JInt jInt = (Json.JsonValue.JInt)jsonValue;
                if (jInt.item == supportedSchema)
                {
                    return;
                }
                // Only a larger integer gets the newer-launcher message; a smaller one falls
                // through to the generic message below.
                if (jInt.item > supportedSchema)
                {
                    long newer = jInt.item;
                    FSharpFunc<string, FSharpFunc<long, FSharpFunc<long, Unit>>> failNewer = Common.fail<FSharpFunc<string, FSharpFunc<long, FSharpFunc<long, Unit>>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<long, FSharpFunc<long, Unit>>>, Unit, string, Unit, Tuple<string, long, long>>("%s has schema %d, this launcher reads %d: a newer launcher is needed"));
                    // Supplies all three format arguments at once: the label, the document's
                    // schema, then the supported one.
                    FSharpFunc<string, long>.InvokeFast<long, Unit>(failNewer, what, newer, supportedSchema);
                    return;
                }
            }
            // Reached for a non-integer schema value and for any integer below the supported one.
            FSharpFunc<string, FSharpFunc<long, Unit>> failNotSupported = Common.fail<FSharpFunc<string, FSharpFunc<long, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<long, Unit>>, Unit, string, Unit, Tuple<string, long>>("%s schema is not %d"));
            FSharpFunc<string, long>.InvokeFast<Unit>(failNotSupported, what, supportedSchema);
        }

        /// <summary>
        /// Pattern taken from ManifestComparers. releasedAt reads group 1 as the date and time to
        /// the second and group 2 as the fractional part, which is empty when there is none.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Regex rfc3339Utc
        {
            get
            {
                return ManifestComparers.FractionalTimestampPattern;
            }
        }

        /// <summary>
        /// A missing released_at gives None rather than an error. A present field must be a string
        /// that matches rfc3339Utc and whose seconds part parses as a real calendar time; otherwise
        /// the failure names the label and the quoted text.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static FSharpOption<DateTime> releasedAt(string what, FSharpList<Tuple<string, Json.JsonValue>> m)
        {
            FSharpOption<Json.JsonValue> field = Json.Read.tryField("released_at", m);
            FSharpOption<Json.JsonValue> optionValue;
            if (field != null)
            {
                optionValue = field;
            }
            else
            {
                return null;
            }
            Json.JsonValue value = optionValue.Value;
            string text = Json.Read.str(what + " released_at", value);
            Match match = DocRules.rfc3339Utc.Match(text);
            DateTime dateTime;
            // The parse runs before match.Success is tested, and that order is harmless: on a
            // failed match group 1 is empty, so TryParseExact also returns false. AssumeUniversal
            // reads the zone-less text as UTC, and AdjustToUniversal keeps it in UTC instead of
            // converting to local time.
            bool parsed = DateTime.TryParseExact(match.Groups[1].Value, "yyyy'-'MM'-'dd'T'HH':'mm':'ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dateTime);
            if (match.Success && parsed)
            {
            }
            else
            {
                Common.fail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>("%s released_at %A is not an RFC 3339 UTC time")).Invoke(what).Invoke(text);
            }
            string fraction = match.Groups[2].Value;
            // Turns the fraction into ticks of 100 ns: the group's first character is dropped, six
            // zeros are appended and the result is cut to seven digits. For a group of ".5",
            // "5000000" gives 5,000,000 ticks, half a second. Digits past the seventh are
            // truncated, not rounded.
            long ticks = fraction.Length == 0 ? 0L : long.Parse((fraction.Substring(1) + "000000").Substring(0, 7), CultureInfo.InvariantCulture);
            // SpecifyKind marks the result as UTC whatever Kind the parse produced.
            DateTime result = DateTime.SpecifyKind(dateTime.AddTicks(ticks), DateTimeKind.Utc);
            return FSharpOption<DateTime>.Some(result);
        }

        /// <summary>
        /// Pattern from ManifestComparers that published_at text must match in addition to the
        /// exact parse.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Regex publishedAtFormat
        {
            get
            {
                return ManifestComparers.TimestampPattern;
            }
        }

        /// <summary>
        /// Reads the required published_at string and returns it exactly as written. The parsed
        /// DateTime serves only as a validity test, so a well-shaped but impossible time such as
        /// month 13 is still rejected.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static string publishedAt(string what, FSharpList<Tuple<string, Json.JsonValue>> m)
        {
            string text = Json.Read.str(what + " published_at", Json.Read.field(what, "published_at", m));
            DateTime dateTime;
            // The 'Z' is a literal in the format, so this parse accepts only a trailing upper-case
            // Z.
            bool parsed = DateTime.TryParseExact(text, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateTime);
            // The text must pass both the publishedAtFormat pattern and the exact parse. Either
            // failure is reported.
            if (DocRules.publishedAtFormat.IsMatch(text) && parsed)
            {
            }
            else
            {
                FSharpFunc<string, FSharpFunc<string, Unit>> failFormat = Common.fail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>("%s published_at %A is not YYYY-MM-DDTHH:MM:SSZ"));
                FSharpFunc<string, string>.InvokeFast<Unit>(failFormat, what, text);
            }
            return text;
        }

        /// <summary>
        /// Takes a single long and forwards it to Inner; CurriedLongSink returns it as the last
        /// stage of a three-argument chain.
        /// </summary>
        [Serializable]
        internal sealed class LongSinkWrapper : FSharpFunc<long, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<long, Unit> Inner;

            [DebuggerNonUserCode]
            internal LongSinkWrapper(FSharpFunc<long, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(long supported)
            {
                return this.Inner.Invoke(supported);
            }
        }

        /// <summary>
        /// Middle stage: applies Inner to the first long and wraps the remaining one-argument
        /// function in a LongSinkWrapper.
        /// </summary>
        [Serializable]
        internal sealed class CurriedLongSink : FSharpFunc<long, FSharpFunc<long, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<long, FSharpFunc<long, Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedLongSink(FSharpFunc<long, FSharpFunc<long, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<long, Unit> Invoke(long schema)
            {
                FSharpFunc<long, Unit> result = this.Inner.Invoke(schema);
                return new DocRules.LongSinkWrapper(result);
            }
        }

        /// <summary>
        /// Entry stage for a function of a string and two longs, the same type shape as the
        /// newer-schema message. Each Invoke consumes one argument and wraps the rest, so
        /// one-at-a-time calls pass through CurriedSchemaCheck, CurriedLongSink and LongSinkWrapper
        /// in turn.
        /// </summary>
        [Serializable]
        internal sealed class CurriedSchemaCheck : FSharpFunc<string, FSharpFunc<long, FSharpFunc<long, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<long, FSharpFunc<long, Unit>>> Inner;

            [DebuggerNonUserCode]
            internal CurriedSchemaCheck(FSharpFunc<string, FSharpFunc<long, FSharpFunc<long, Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<long, FSharpFunc<long, Unit>> Invoke(string what)
            {
                FSharpFunc<long, FSharpFunc<long, Unit>> result = this.Inner.Invoke(what);
                return new DocRules.CurriedLongSink(result);
            }
        }

        /// <summary>
        /// Last stage of the chain started by CurriedStringLongSink; it only forwards the long to
        /// Inner.
        /// </summary>
        [Serializable]
        internal sealed class LongSinkAdapter : FSharpFunc<long, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<long, Unit> Inner;

            [DebuggerNonUserCode]
            internal LongSinkAdapter(FSharpFunc<long, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(long supported)
            {
                return this.Inner.Invoke(supported);
            }
        }

        /// <summary>
        /// Has the string-then-long type of the "%s schema is not %d" failure: applies Inner to the
        /// label and wraps what is left in a LongSinkAdapter.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringLongSink : FSharpFunc<string, FSharpFunc<long, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<long, Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedStringLongSink(FSharpFunc<string, FSharpFunc<long, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<long, Unit> Invoke(string what)
            {
                FSharpFunc<long, Unit> result = this.Inner.Invoke(what);
                return new DocRules.LongSinkAdapter(result);
            }
        }

        /// <summary>
        /// Forwards one string to Inner, as the final stage returned by CurriedStringPrinter.
        /// </summary>
        [Serializable]
        internal sealed class StringSinkWrapper : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> Inner;

            [DebuggerNonUserCode]
            internal StringSinkWrapper(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(string text)
            {
                return this.Inner.Invoke(text);
            }
        }

        /// <summary>
        /// Two-string chain with the type shape of the released_at failure (label, then text):
        /// consumes the first string and wraps the rest in a StringSinkWrapper.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringPrinter : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedStringPrinter(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, Unit> Invoke(string what)
            {
                FSharpFunc<string, Unit> result = this.Inner.Invoke(what);
                return new DocRules.StringSinkWrapper(result);
            }
        }

        /// <summary>
        /// Forwards one string to Inner, as the last stage of CurriedStringChecker.
        /// </summary>
        [Serializable]
        internal sealed class StringCheckAdapter : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> Inner;

            [DebuggerNonUserCode]
            internal StringCheckAdapter(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(string text)
            {
                return this.Inner.Invoke(text);
            }
        }

        /// <summary>
        /// Has the same two-string shape as the published_at failure: consumes the label and wraps
        /// the rest in a StringCheckAdapter.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringChecker : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedStringChecker(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, Unit> Invoke(string what)
            {
                FSharpFunc<string, Unit> result = this.Inner.Invoke(what);
                return new DocRules.StringCheckAdapter(result);
            }
        }
    }
}
