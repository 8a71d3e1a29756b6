using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// One download mirror: its name and base URL.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MirrorEntry : IEquatable<MirrorEntry>, IStructuralEquatable, IComparable<MirrorEntry>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string guo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly MirrorUrl gup;

        public MirrorEntry(string name, MirrorUrl url)
        {
            this.guo = name;
            this.gup = url;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name => guo;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public MirrorUrl Url => gup;

        public int CompareTo(MirrorEntry obj) => CompareTo((object)obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((MirrorEntry)obj);

        /// <summary>
        /// Orders by name (ordinal), then URL; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (MirrorEntry)obj;
            if (other == null) return 1;
            int c;
            c = string.CompareOrdinal(guo, other.guo);
            if (c != 0) return c;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, gup, other.gup);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gup) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((guo == null ? 0 : guo.GetHashCode()) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is MirrorEntry other
                && string.Equals(guo, other.guo)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gup, other.gup);

        public bool Equals(MirrorEntry obj) =>
            obj is MirrorEntry other
                && string.Equals(guo, other.guo)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gup, other.gup);

        public override bool Equals(object obj) => obj is MirrorEntry other && Equals(other);
    }
}
