using System;
using System.Reflection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// The product's assemblies, its version and the version text.
    /// </summary>
    public static class Product
    {
        /// <summary>
        /// Each forwarding property reads Startup.Product on every access; nothing is cached here.
        /// </summary>
        public static string version => Startup.Product.Version;

        internal static Assembly MainAssembly => Startup.Product.MainAssembly;
        internal static Assembly SupportAssembly => Startup.Product.SupportAssembly;
        internal static AssemblyInformationalVersionAttribute InformationalVersion => Startup.Product.InformationalVersion;

        public static string license => "GPL-2.0-or-later";
        public static string copyright => "Copyright (C) 2026 MILEREL (Sample Gaming Group)";

        public static string shortVersion => Startup.Product.ShortVersion;
        internal static int BuildNumber => Startup.Product.BuildNumber;

        public static string versionText(string program)
        {
            var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s %s"));
            return StringModule.Concat("\n", FSharpList<string>.Cons(FSharpFunc<string, string>.InvokeFast<string>(new CurriedPartial(format), program, version), FSharpList<string>.Cons("Copyright (C) 2026 MILEREL (Sample Gaming Group)", FSharpList<string>.Cons(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("License %s: GNU GPL version 2 or later <https://www.gnu.org/licenses/>.")).Invoke("GPL-2.0-or-later"), FSharpList<string>.Cons("This is free software: you are free to change and redistribute it.", FSharpList<string>.Cons("There is NO WARRANTY, to the extent permitted by law.", FSharpList<string>.Empty))))));
        }

        /// <summary>
        /// Forwards Invoke unchanged to Inner and adds no behaviour beyond the wrapping.
        /// </summary>
        [Serializable]
        internal sealed class FormatWrapper : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal FormatWrapper(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string arg)
            {
                return Inner.Invoke(arg);
            }
        }

        [Serializable]
        internal sealed class CurriedPartial : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Step;

            internal CurriedPartial(FSharpFunc<string, FSharpFunc<string, string>> step)
            {
                Step = step;
            }

            /// <summary>
            /// InvokeFast applies the program name here, getting the printf step that still waits
            /// for the version, and wraps that step so the second argument passes through
            /// FormatWrapper.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                var next = Step.Invoke(arg);
                return new FormatWrapper(next);
            }
        }
    }
}
