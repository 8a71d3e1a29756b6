/*
 * Holds the mirror list document as an immutable record of its publication time text and its
 * entries in list order, with structural equality, hashing and ordering. Ordering compares the
 * time text first. Only on a tie does it compare the entries, item by item, through MirrorEntry's
 * own comparison.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// The signed list of download mirrors with its publication time.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MirrorList : IEquatable<MirrorList>, IStructuralEquatable, IComparable<MirrorList>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string publishedAt;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpList<MirrorEntry> mirrors;

        /// <summary>
        /// The time stays the text it was read as and is not parsed here; the list keeps whatever
        /// order the caller gives.
        /// </summary>
        public MirrorList(string publishedAt, FSharpList<MirrorEntry> mirrors)
        {
            this.publishedAt = publishedAt;
            this.mirrors = mirrors;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string PublishedAt => publishedAt;

        public int CompareTo(MirrorList obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((MirrorList)obj);

        /// <summary>
        /// Orders by publication time (ordinal), then the entries; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (MirrorList)obj;
            if (other == null) return 1;
            int c;
            // Ordinal order matches time order only while both texts share one fixed ISO 8601
            // form. For example, "2026-01-02T00:00:00Z" sorts before "2026-01-03T00:00:00Z"
            // because '2' precedes '3' at the first place where they differ.
            c = string.CompareOrdinal(publishedAt, other.publishedAt);
            if (c != 0) return c;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, mirrors, other.mirrors);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, mirrors) + ((num << 6) + (num >> 2)));
            // A null time contributes 0 to the hash, as two null times are equal under
            // string.Equals.
            num = -1640531527 + ((publishedAt == null ? 0 : publishedAt.GetHashCode()) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Both Equals overloads test the time text and then the whole entry list, the same pair
        /// that GetHashCode hashes.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is MirrorList other
                && string.Equals(publishedAt, other.publishedAt)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, mirrors, other.mirrors);

        public bool Equals(MirrorList obj) =>
            obj is MirrorList other
                && string.Equals(publishedAt, other.publishedAt)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(mirrors, other.mirrors);

        public override bool Equals(object obj) => obj is MirrorList other && Equals(other);
    }
}
