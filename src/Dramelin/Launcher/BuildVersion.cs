using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// A build name "dramelin-YYYY-MM-DD[-N]" with its sort key (year, month, day, N), N being 0
    /// when there is no suffix. Built only by BuildVersionModule.tryParse.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BuildVersion : IEquatable<BuildVersion>, IStructuralEquatable, IComparable<BuildVersion>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ValueTuple<int, int, int, int> gtu;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string gtv;

        public BuildVersion(ValueTuple<int, int, int, int> key, string name)
        {
            this.gtu = key;
            this.gtv = name;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Text
        {
            get => gtv;
        }

        public int CompareTo(BuildVersion obj)
        {
            return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((BuildVersion)obj);
        }

        /// <summary>
        /// Orders by the key (year, month, day, N), then by the name, ordinally; a null other sorts
        /// first. A non-BuildVersion argument throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (BuildVersion)obj;
            if (other == null) return 1;
            int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, gtu, other.gtu);
            if (c != 0) return c;
            return string.CompareOrdinal(gtv, other.gtv);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int num = 0;
            num = -1640531527 + ((gtv == null ? 0 : gtv.GetHashCode()) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gtu) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is BuildVersion other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gtu, other.gtu)
                && string.Equals(gtv, other.gtv);
        }

        public bool Equals(BuildVersion obj)
        {
            return obj != null && gtu.Equals(obj.gtu) && string.Equals(gtv, obj.gtv);
        }

        public override bool Equals(object obj)
        {
            return obj is BuildVersion other && Equals(other);
        }
    }
}
