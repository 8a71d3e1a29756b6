/*
 * Represents one download mirror as an immutable record pairing a display name with a MirrorUrl.
 * It supplies structural equality, hashing and ordering over the two. The name is compared
 * ordinally and the URL through FSharp.Core's generic routines, so two entries are equal only when
 * both the name and the URL match.
 */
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
        internal readonly string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly MirrorUrl url;

        /// <summary>
        /// Stores name and url as given; nothing here checks that URLs are unique within a list.
        /// </summary>
        public MirrorEntry(string name, MirrorUrl url)
        {
            this.name = name;
            this.url = url;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name => name;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public MirrorUrl Url => url;

        public int CompareTo(MirrorEntry obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        /// <summary>
        /// An object of another type throws InvalidCastException; null yields 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((MirrorEntry)obj);

        /// <summary>
        /// Orders by name (ordinal), then URL; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (MirrorEntry)obj;
            if (other == null) return 1;
            int c;
            c = string.CompareOrdinal(name, other.name);
            if (c != 0) return c;
            // Reached only when the names match exactly; the URLs are then ordered with the
            // comparer that was passed in.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, url, other.url);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, url) + ((num << 6) + (num >> 2)));
            // A null name contributes 0, which is consistent with string.Equals treating two null
            // names as equal.
            num = -1640531527 + ((name == null ? 0 : name.GetHashCode()) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Tests the same fields as GetHashCode(comp), so entries equal under a comparer hash alike
        /// under it; null or another type gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is MirrorEntry other
                && string.Equals(name, other.name)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, url, other.url);

        public bool Equals(MirrorEntry obj) =>
            obj is MirrorEntry other
                && string.Equals(name, other.name)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(url, other.url);

        public override bool Equals(object obj) => obj is MirrorEntry other && Equals(other);
    }
}
