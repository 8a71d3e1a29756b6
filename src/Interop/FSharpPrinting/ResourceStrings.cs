/*
 * Holds one shared ResourceManager over the FSCore resources in the assembly that defines
 * FSharpFunc, created when the class is initialized, for looking up strings by name.
 */
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using Microsoft.FSharp.Core;

namespace Interop.FSharpPrinting
{
    internal static class ResourceStrings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ResourceManager Manager = new ResourceManager("FSCore", typeof(FSharpFunc<,>).GetTypeInfo().Assembly);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int ResourceVersion = 0;
    }
}
