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
        internal readonly ValueTuple<int, int, int, int> key;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string name;

        public BuildVersion(ValueTuple<int, int, int, int> key, string name)
        {
            this.key = key;
            this.name = name;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Text
        {
            get => name;
        }

        public int CompareTo(BuildVersion obj)
        {
            return CompareTo(obj, LanguagePrimitives.GenericComparer);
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
            int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, key, other.key);
            if (c != 0) return c;
            return string.CompareOrdinal(name, other.name);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int hash = 0;
            hash = -1640531527 + ((name == null ? 0 : name.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, key) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is BuildVersion other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, key, other.key)
                && string.Equals(name, other.name);
        }

        public bool Equals(BuildVersion obj)
        {
            return obj != null && key.Equals(obj.key) && string.Equals(name, obj.name);
        }

        public override bool Equals(object obj)
        {
            return obj is BuildVersion other && Equals(other);
        }
    }
}
