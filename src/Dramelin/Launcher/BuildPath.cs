/*
 * Validates relative paths built from '/'-separated components, reporting each violation through
 * Common.fail with a message that names the offending path. check enforces a whole-path limit of
 * maxBytes UTF-8 bytes and rejects a first component of baseq3. It then hands every component to
 * checkComponent, which screens out empty and dot components, control and listed characters,
 * trailing spaces or dots, and reserved names. checkFileName first requires that the name has no
 * slash, then applies check.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// Validation of relative file paths.
    /// </summary>
    public static partial class BuildPath
    {
        /// <summary>
        /// Maximum number of bytes in a path.
        /// </summary>
        public static int maxBytes => 200;

        /// <summary>
        /// The UTF-8 length. The strict encoding throws on an unpaired surrogate, which Json.parse
        /// never lets through.
        /// </summary>
        internal static int byteLength(string s) => Common.strictUtf8.GetByteCount(s);

        internal static FSharpSet<char> forbidden => Startup.BuildPath.ReservedChars;

        internal static FSharpSet<string> reserved => Startup.BuildPath.ReservedNames;

        public static void checkComponent(string whole, string c)
        {
            if (c.Length == 0)
            {
                Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("empty component in path %A")).Invoke(whole);
            }
            if (string.Equals(c, ".") || string.Equals(c, ".."))
            {
                Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("dot component in path %A")).Invoke(whole);
            }
            int num = c.Length - 1;
            for (int i = 0; i <= num; i++)
            {
                char ch = c[i];
                // Anything below a space covers the control characters U+0000 through U+001F;
                // U+007F (DEL) sits above the space, so it is tested separately.
                if (ch < ' ' || ch == '\u007f' || BuildPath.forbidden.Contains(ch))
                {
                    Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("forbidden character in path %A")).Invoke(whole);
                }
            }
            if (c.EndsWith(" ", StringComparison.Ordinal) || c.EndsWith(".", StringComparison.Ordinal))
            {
                Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("component ends with a space or a dot in path %A")).Invoke(whole);
            }
            string stem;
            // num is reused to hold the index of the first dot, so the stem is the text before it:
            // "con.txt" and "con.tar.gz" both give "con".
            if ((num = c.IndexOf('.')) != -1)
            {
                stem = c.Substring(0, num);
            }
            else
            {
                stem = c;
            }
            // The stem is lower-cased before lookup, so "CON.txt" and "con.txt" get the same
            // treatment.
            if (BuildPath.reserved.Contains(stem.ToLowerInvariant()))
            {
                Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("reserved Windows name in path %A")).Invoke(whole);
            }
        }

        public static void check(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                Common.fail<Unit, Unit>(new PrintfFormat<Unit, Unit, string, Unit, Unit>("empty path"));
            }
            // The limit counts bytes, not chars: a path of 150 'é' characters is 150 chars but 300
            // bytes, so it is over the limit.
            if (byteLength(path) > BuildPath.maxBytes)
            {
                FSharpFunc<string, int>.InvokeFast<Unit>(Common.fail<FSharpFunc<string, FSharpFunc<int, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, Unit>>, Unit, string, Unit, Tuple<string, int>>("path %A is longer than %d bytes")), path, BuildPath.maxBytes);
            }
            // Split keeps empty entries, so "a//b" or a leading or trailing slash yields an empty
            // component that checkComponent rejects.
            string[] components = path.Split(new char[]
            {
                '/'
            });
            // Only the first component is compared, ignoring case: "BaseQ3/x.cfg" fails while
            // "maps/baseq3" passes this test.
            if (string.Equals(components[0], "baseq3", StringComparison.OrdinalIgnoreCase))
            {
                Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("path %A is inside baseq3")).Invoke(path);
            }
            for (int i = 0; i < components.Length; i++)
            {
                string c = components[i];
                checkComponent(path, c);
            }
        }

        public static void checkFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                Common.fail<Unit, Unit>(new PrintfFormat<Unit, Unit, string, Unit, Unit>("empty file name"));
            }
            if (name.Contains("/"))
            {
                Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("file name %A is not bare")).Invoke(name);
            }
            // A bare name still goes through check, so the length, character and reserved-name
            // rules apply to it as well.
            BuildPath.check(name);
        }
    }
}
