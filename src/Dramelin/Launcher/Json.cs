/*
 * Turns a byte array into a JsonValue tree, then offers typed reads of that tree. parse checks the
 * size, decodes the bytes strictly and hands the text to a Reader. The Reader walks the text once
 * by recursive descent, with each method advancing one shared index. Read unpacks objects,
 * members, strings, arrays and non-negative integers, and its failure messages name the value
 * being read. The only error path is Common.fail, reached through Bad in the Reader and through
 * notA and field in Read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// A strict JSON reader for the signed documents (RFC 8259). Every bad document, whether too
    /// large, not UTF-8 or not JSON, fails through Common.fail, so callers inside catchFormat get
    /// an Error and never a raw exception.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Json
    {
        /// <summary>
        /// Has seven cases, each a nested subclass. JNull is a single shared object; the other
        /// cases are made through the NewX factories.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class JsonValue
        {
            internal static readonly JsonValue _unique_JNull = new _JNull();

            internal JsonValue()
            {
            }

            public static JsonValue JNull { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return _unique_JNull; } }
            public bool IsJNull { get { return this is _JNull; } }
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static JsonValue NewJBool(bool item) { return new JBool(item); }
            public bool IsJBool { get { return this is JBool; } }
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static JsonValue NewJInt(long item) { return new JInt(item); }
            public bool IsJInt { get { return this is JInt; } }
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static JsonValue NewJFloat(double item) { return new JFloat(item); }
            public bool IsJFloat { get { return this is JFloat; } }
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static JsonValue NewJStr(string item) { return new JStr(item); }
            public bool IsJStr { get { return this is JStr; } }
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static JsonValue NewJArr(FSharpList<JsonValue> item) { return new JArr(item); }
            public bool IsJArr { get { return this is JArr; } }
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static JsonValue NewJObj(FSharpList<Tuple<string, JsonValue>> item) { return new JObj(item); }
            public bool IsJObj { get { return this is JObj; } }

            /// <summary>
            /// Works out the case by type tests; an object that matches none of them, which is only
            /// _JNull, gets Tags.JNull.
            /// </summary>
            public int Tag
            {
                get
                {
                    return this is JBool ? Tags.JBool : this is JInt ? Tags.JInt : this is JFloat ? Tags.JFloat
                        : this is JStr ? Tags.JStr : this is JArr ? Tags.JArr : this is JObj ? Tags.JObj : Tags.JNull;
                }
            }

            [Serializable]
            internal class _JNull : JsonValue
            {
                internal _JNull()
                {
                }
            }

            [Serializable]
            public class JBool : JsonValue
            {
                /// <summary>
                /// Case fields are internal; Read reaches them by pattern matching on the subclass.
                /// </summary>
                internal readonly bool item;

                internal JBool(bool item)
                {
                    this.item = item;
                }
            }

            /// <summary>
            /// A number written without fraction or exponent that fits in 64 bits.
            /// </summary>
            [Serializable]
            public class JInt : JsonValue
            {
                internal readonly long item;

                internal JInt(long item)
                {
                    this.item = item;
                }
            }

            /// <summary>
            /// Any other finite number, such as 1.5, 1.0, 1e3 or an integer past 64 bits.
            /// </summary>
            [Serializable]
            public class JFloat : JsonValue
            {
                internal readonly double item;

                internal JFloat(double item)
                {
                    this.item = item;
                }
            }

            [Serializable]
            public class JStr : JsonValue
            {
                internal readonly string item;

                internal JStr(string item)
                {
                    this.item = item;
                }
            }

            [Serializable]
            public class JArr : JsonValue
            {
                internal readonly FSharpList<JsonValue> item;

                internal JArr(FSharpList<JsonValue> item)
                {
                    this.item = item;
                }
            }

            /// <summary>
            /// Members in document order. A repeated name is kept twice; lookups take the first.
            /// </summary>
            [Serializable]
            public class JObj : JsonValue
            {
                internal readonly FSharpList<Tuple<string, JsonValue>> item;

                internal JObj(FSharpList<Tuple<string, JsonValue>> item)
                {
                    this.item = item;
                }
            }

            /// <summary>
            /// These numbers match the UnionCase numbers on the factories above.
            /// </summary>
            public static class Tags
            {
                public const int JNull = 0;
                public const int JBool = 1;
                public const int JInt = 2;
                public const int JFloat = 3;
                public const int JStr = 4;
                public const int JArr = 5;
                public const int JObj = 6;
            }
        }

        /// <summary>
        /// The size is checked before decoding. A byte-order mark is not whitespace, so a document
        /// starting with one is refused.
        /// </summary>
        public static JsonValue parse(int maxBytes, byte[] bytes)
        {
            // A length equal to maxBytes passes. For example, with a limit of 1000, a 1000-byte
            // document is read and a 1001-byte one fails before any decoding.
            if (bytes.Length > maxBytes)
            {
                Common.fail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>("JSON document is larger than %d bytes")).Invoke(maxBytes);
            }
            string text;
            try
            {
                // A DecoderFallbackException here means the bytes are not valid UTF-8, and it
                // becomes a format failure below.
                text = Common.strictUtf8.GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                // Assigns fail's result so that text is definitely assigned on this path.
                text = Common.fail<string, string>(new PrintfFormat<string, Unit, string, string, Unit>("JSON document is not valid UTF-8"));
            }
            // A new Reader is made for each document, so position state is never shared between
            // calls.
            return new Reader(text).Document();
        }

        /// <summary>
        /// Recursive descent over the decoded text; i is the index of the next character.
        /// </summary>
        internal sealed class Reader
        {
            readonly string s;
            /// <summary>
            /// Starts at 0 and only moves forward. Every method leaves it just past what it
            /// consumed.
            /// </summary>
            int i;

            internal Reader(string s)
            {
                this.s = s;
            }

            /// <summary>
            /// Typed to return T so a failure can stand where a value is expected. The position
            /// reported is the index in the decoded UTF-16 text, not a byte offset. For example,
            /// "[1,]" fails at character 3 expecting "a value".
            /// </summary>
            T Bad<T>(string expected) =>
                Common.fail<FSharpFunc<int, FSharpFunc<string, T>>, T>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, T>>, Unit, string, T, Tuple<int, string>>("JSON syntax error at character %d: expected %s")).Invoke(i).Invoke(expected);

            void Space()
            {
                // Skips only the four JSON whitespace characters. Other Unicode spaces, such as
                // the non-breaking space, stay in place and cause a syntax error.
                while (i < s.Length && (s[i] == ' ' || s[i] == '\t' || s[i] == '\n' || s[i] == '\r'))
                {
                    i++;
                }
            }

            /// <summary>
            /// Skips whitespace first, so callers need not, and consumes the character only when it
            /// matches.
            /// </summary>
            bool Eat(char c)
            {
                Space();
                if (i < s.Length && s[i] == c)
                {
                    i++;
                    return true;
                }
                return false;
            }

            void Expect(char c)
            {
                if (!Eat(c))
                {
                    Bad<Unit>("'" + c + "'");
                }
            }

            /// <summary>
            /// Only whitespace may follow the top-level value. For example, "1 2" reads 1, skips to
            /// index 2 and fails there expecting the end of the document.
            /// </summary>
            internal JsonValue Document()
            {
                JsonValue v = Value();
                Space();
                return i == s.Length ? v : Bad<JsonValue>("the end of the document");
            }

            JsonValue Value()
            {
                Space();
                // The end of the text maps to '\0', which falls through to Number and fails as "a
                // value"; this is how an empty or all-whitespace document is refused.
                switch (i < s.Length ? s[i] : '\0')
                {
                    case '{':
                        return Object();
                    case '[':
                        return Array();
                    case '"':
                        return JsonValue.NewJStr(String());
                    case 'n':
                        return Word("null", JsonValue.JNull);
                    case 't':
                        return Word("true", JsonValue.NewJBool(true));
                    case 'f':
                        return Word("false", JsonValue.NewJBool(false));
                    default:
                        return Number();
                }
            }

            JsonValue Word(string word, JsonValue v)
            {
                // Compares at most word.Length characters. A truncated word such as "tru" at the
                // end differs in length and fails, while "truex" matches the word and fails later
                // at the 'x'.
                if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0)
                {
                    return Bad<JsonValue>(word);
                }
                i += word.Length;
                return v;
            }

            JsonValue Object()
            {
                // Skips the '{' that Value has already seen.
                i++;
                var members = new List<Tuple<string, JsonValue>>();
                // Handles "{}" and "{ }" at once, since Eat skips whitespace before testing.
                if (!Eat('}'))
                {
                    do
                    {
                        Space();
                        // A name is required after every comma, so "{,}" and a trailing comma in
                        // {"a":1,} fail here expecting a member name.
                        string name = i < s.Length && s[i] == '"' ? String() : Bad<string>("a member name");
                        Expect(':');
                        members.Add(new Tuple<string, JsonValue>(name, Value()));
                    } while (Eat(','));
                    Expect('}');
                }
                // The members keep their document order, duplicates included.
                return JsonValue.NewJObj(ListModule.OfSeq(members));
            }

            JsonValue Array()
            {
                i++;
                var items = new List<JsonValue>();
                if (!Eat(']'))
                {
                    do
                    {
                        // After a comma a value is required, so "[1,]" fails in Number expecting
                        // "a value".
                        items.Add(Value());
                    } while (Eat(','));
                    Expect(']');
                }
                return JsonValue.NewJArr(ListModule.OfSeq(items));
            }

            string String()
            {
                // Skips the opening quote.
                i++;
                var b = new StringBuilder();
                while (true)
                {
                    // Running out of text before the closing quote fails expecting '"'.
                    char c = i < s.Length ? s[i] : Bad<char>("'\"'");
                    // Any raw character below U+0020, tab and newline included, is refused and
                    // must be escaped. The check runs before i++, so the error points at that
                    // character.
                    if (c < ' ')
                    {
                        return Bad<string>("an escape for a control character");
                    }
                    i++;
                    if (c == '"')
                    {
                        break;
                    }
                    if (c != '\\')
                    {
                        b.Append(c);
                        continue;
                    }
                    // The character after the backslash is consumed; end of text gives '\0' and
                    // fails as a bad escape.
                    switch (i < s.Length ? s[i++] : '\0')
                    {
                        case '"': b.Append('"'); break;
                        case '\\': b.Append('\\'); break;
                        case '/': b.Append('/'); break;
                        case 'b': b.Append('\b'); break;
                        case 'f': b.Append('\f'); break;
                        case 'n': b.Append('\n'); break;
                        case 'r': b.Append('\r'); break;
                        case 't': b.Append('\t'); break;
                        // Hex4 yields one UTF-16 unit. A character outside the basic plane arrives
                        // as two escapes, a high surrogate and then a low one, and is joined in
                        // the builder.
                        case 'u': b.Append(Hex4()); break;
                        default: return Bad<string>("an escape");
                    }
                }
                string r = b.ToString();
                // The decoder already refused unpaired surrogates in raw text; a \u escape can
                // still make one, and the strict encoder (BuildPath.byteLength) would then throw.
                for (int k = 0; k < r.Length; k++)
                {
                    if (char.IsSurrogatePair(r, k))
                    {
                        k++;
                    }
                    else if (char.IsSurrogate(r[k]))
                    {
                        return Bad<string>("no unpaired surrogate escape");
                    }
                }
                return r;
            }

            char Hex4()
            {
                int v = 0;
                for (int k = 0; k < 4; k++, i++)
                {
                    // Uri.IsHexDigit accepts upper and lower case. Fewer than four digits, or the
                    // end of text, fails.
                    if (i >= s.Length || !Uri.IsHexDigit(s[i]))
                    {
                        return Bad<char>("4 hex digits");
                    }
                    // At most four digits give at most 65535, so the cast to char keeps every bit.
                    // For example, "0041" gives 4*16 + 1 = 65.
                    v = v * 16 + Uri.FromHex(s[i]);
                }
                return (char)v;
            }

            /// <summary>
            /// Returns how many digits were consumed; zero means none, and i is then unchanged.
            /// </summary>
            int Digits()
            {
                int start = i;
                while (i < s.Length && s[i] >= '0' && s[i] <= '9')
                {
                    i++;
                }
                return i - start;
            }

            /// <summary>
            /// -?(0|[1-9][0-9]*)(.[0-9]+)?([eE][+-]?[0-9]+)?; the text is then read as an int64 if
            /// it is one, else as a finite double.
            /// </summary>
            JsonValue Number()
            {
                int start = i;
                if (i < s.Length && s[i] == '-')
                {
                    i++;
                }
                // A leading zero consumes only one digit. So "01" reads 0 and then fails at index
                // 1 expecting the end of the document.
                if (i < s.Length && s[i] == '0')
                {
                    i++;
                }
                else if (Digits() == 0)
                {
                    // Also covers a lone '-' and any character that cannot start a value, such as
                    // '+', '.' or an unknown letter.
                    return Bad<JsonValue>("a value");
                }
                if (i < s.Length && s[i] == '.')
                {
                    i++;
                    // "1." fails because a fraction needs at least one digit; the same holds after
                    // an exponent sign below.
                    if (Digits() == 0)
                    {
                        return Bad<JsonValue>("a digit");
                    }
                }
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                {
                    i++;
                    if (i < s.Length && (s[i] == '+' || s[i] == '-'))
                    {
                        i++;
                    }
                    if (Digits() == 0)
                    {
                        return Bad<JsonValue>("a digit");
                    }
                }
                // t is exactly the matched text, so the parses below never see whitespace or
                // trailing characters.
                string t = s.Substring(start, i - start);
                long n;
                double f;
                // This style rejects '.' and exponents, so only plain integer text can pass. For
                // example, 9223372036854775807 becomes a JInt, while 9223372036854775808 overflows
                // and falls through to double. "-0" becomes JInt 0.
                if (long.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n))
                {
                    return JsonValue.NewJInt(n);
                }
                // A magnitude past double's range, such as 1e400, is refused whether TryParse
                // fails or yields infinity.
                if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && !double.IsInfinity(f))
                {
                    return JsonValue.NewJFloat(f);
                }
                return Bad<JsonValue>("a number in the range of a double");
            }
        }

        /// <summary>
        /// Typed reads of a parsed value. what names the value in the failure message.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class Read
        {
            /// <summary>
            /// Builds messages such as "versions is not an array" from the caller's what and the
            /// kind expected.
            /// </summary>
            static T notA<T>(string what, string kind) =>
                Common.fail<FSharpFunc<string, FSharpFunc<string, T>>, T>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, T>>, Unit, string, T, Tuple<string, string>>("%s is not %s")).Invoke(what).Invoke(kind);

            /// <summary>
            /// Returns the member list as stored, repeated names included.
            /// </summary>
            public static FSharpList<Tuple<string, JsonValue>> obj(string what, JsonValue v) =>
                v is JsonValue.JObj o ? o.item : notA<FSharpList<Tuple<string, JsonValue>>>(what, "an object");

            /// <summary>
            /// The first member with the name, compared ordinally; None when there is none. An
            /// explicit null gives Some JNull.
            /// </summary>
            public static FSharpOption<JsonValue> tryField(string name, FSharpList<Tuple<string, JsonValue>> m)
            {
                // Scans linearly in document order and returns at the first ordinal match.
                foreach (Tuple<string, JsonValue> member in m)
                {
                    if (string.Equals(member.Item1, name))
                    {
                        return FSharpOption<JsonValue>.Some(member.Item2);
                    }
                }
                // null is how F# represents None.
                return null;
            }

            public static JsonValue field(string what, string name, FSharpList<Tuple<string, JsonValue>> m)
            {
                FSharpOption<JsonValue> found = tryField(name, m);
                // A missing member fails as "<what> has no <name>". A member given as null passes
                // here as JNull and fails later in the typed read.
                return found != null ? found.Value : Common.fail<FSharpFunc<string, FSharpFunc<string, JsonValue>>, JsonValue>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, JsonValue>>, Unit, string, JsonValue, Tuple<string, string>>("%s has no %s")).Invoke(what).Invoke(name);
            }

            public static string str(string what, JsonValue v) =>
                v is JsonValue.JStr t ? t.item : notA<string>(what, "a string");

            public static FSharpList<JsonValue> array(string what, JsonValue v) =>
                v is JsonValue.JArr a ? a.item : notA<FSharpList<JsonValue>>(what, "an array");

            /// <summary>
            /// Accepts only JInt values of 0 or more. Texts such as 5.0, 1e3 or integers past 64
            /// bits are JFloat and fail, as do negatives.
            /// </summary>
            public static long nonNegative(string what, JsonValue v) =>
                v is JsonValue.JInt n && n.item >= 0L ? n.item : notA<long>(what, "a non-negative integer");
        }
    }
}
