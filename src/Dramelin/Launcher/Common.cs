using System;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// <c>fail</c>, <c>catchFormat</c> and the strict UTF-8 encoding.
    /// </summary>
    static class Common
    {
        /// <summary>
        /// The encoding has no byte-order mark and throws on invalid bytes instead of substituting
        /// characters.
        /// </summary>
        internal static System.Text.UTF8Encoding strictUtf8 => Dramelin.Support.ErrorHashing.StrictUtf8Encoding;

        /// <summary>
        /// Runs f and turns a FormatError into Error with its message. Any other exception passes
        /// through.
        /// </summary>
        internal static FSharpResult<T, string> catchFormat<T>(FSharpFunc<Unit, T> f)
        {
            try
            {
                return FSharpResult<T, string>.NewOk(f.Invoke(null));
            }
            catch (FormatError e)
            {
                return FSharpResult<T, string>.NewError(e.Data0);
            }
        }

        /// <summary>
        /// Formats the message like sprintf and then throws FormatError with it, so the call never
        /// returns normally.
        /// </summary>
        internal static T fail<T, TResult>(PrintfFormat<T, Unit, string, TResult> fmt) => PrintfModule.PrintFormatToStringThen<TResult, T>(FormatErrorThrower<TResult>.Instance, fmt);
        [Serializable]
        internal sealed class FormatErrorThrower<TResult> : FSharpFunc<string, TResult>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal FormatErrorThrower() { }
            /// <summary>
            /// Ends every format chain with a throw; the declared result type is never actually
            /// produced.
            /// </summary>
            public override TResult Invoke(string s)
            {
                throw new FormatError(s);
            }

            /// <summary>
            /// A single shared instance per result type, since the thrower holds no state.
            /// </summary>
            internal static readonly FormatErrorThrower<TResult> Instance = new FormatErrorThrower<TResult>();
        }
    }
}
