/*
 * Resolves the F# core library's GenericToString method on its nested PrintfImpl ObjectPrinter
 * type once, in the static constructor, and holds it alongside a call counter that the debugger
 * hides.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.FSharp.Core;

namespace Interop.FSharpPrinting
{
    internal static class PrintfReflectionCache
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo GenericToStringMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int CallCount;
        static PrintfReflectionCache()
        {
            // The "+" marks a nested type, and the binding flags let the lookup match a static
            // method whether it is public or not.
            GenericToStringMethod = typeof(FSharpFunc<,>).Assembly.GetType("Microsoft.FSharp.Core.PrintfImpl+ObjectPrinter").GetMethod("GenericToString", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}
