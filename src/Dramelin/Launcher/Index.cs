/*
 * Holds one channel's index as an immutable record of four fields, set once by the constructor and
 * never changed. Only PublishedAt is a public property; the other fields are internal. Ordering
 * goes to ManifestComparers.CompareIndexes. Equality and hashing walk the fields here with F#
 * generic structural primitives, so they descend into the BuildVersion, the Channel and each
 * listed IndexVersion.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// A channel's signed index: channel, publication time, latest build and the builds, newest
    /// first.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Index : IEquatable<Index>, IStructuralEquatable, IComparable<Index>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Channel channel;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string publishedAt;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly BuildVersion latest;
        /// <summary>
        /// An immutable F# list; structural equality and hashing visit it element by element, so a
        /// long list costs time in proportion to its length.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpList<IndexVersion> versions;

        /// <summary>
        /// Stores the arguments as given; it checks neither for null nor that latest appears among
        /// versions.
        /// </summary>
        public Index(Channel channel, string publishedAt, BuildVersion latest, FSharpList<IndexVersion> versions)
        {
            this.channel = channel;
            this.publishedAt = publishedAt;
            this.latest = latest;
            this.versions = versions;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string PublishedAt => publishedAt;

        public int CompareTo(Index obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        /// <summary>
        /// A non-Index argument throws InvalidCastException; null passes the cast and reaches the
        /// null rule below.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((Index)obj);

        /// <summary>
        /// Field order, through ManifestComparers; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (Index)obj;
            if (other == null) return 1;
            // The comparer argument is not forwarded; ordering comes entirely from CompareIndexes,
            // which receives both records and null.
            return Dramelin.Support.ManifestComparers.CompareIndexes(this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int hash = 0;
            // Each step computes h = -1640531527 + (fieldHash + (h << 6) + (h >> 2)); from h = 0
            // the first step gives -1640531527 + hash(versions). The arithmetic is unchecked, so
            // it wraps instead of throwing.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, versions) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, latest) + ((hash << 6) + (hash >> 2)));
            // A null publishedAt adds 0 rather than throwing.
            hash = -1640531527 + ((publishedAt == null ? 0 : publishedAt.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, channel) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Checks fields in declaration order and stops at the first mismatch; publishedAt is
        /// compared ordinally, and two nulls are equal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is Index other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, channel, other.channel)
                && string.Equals(publishedAt, other.publishedAt)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, latest, other.latest)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, versions, other.versions);

        /// <summary>
        /// The pattern test rejects null, so Equals(null) is false instead of throwing.
        /// </summary>
        public bool Equals(Index obj) =>
            obj is Index other
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(channel, other.channel)
                && string.Equals(publishedAt, other.publishedAt)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(latest, other.latest)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(versions, other.versions);

        /// <summary>
        /// Delegates to the typed Equals, so both overloads give the same answer.
        /// </summary>
        public override bool Equals(object obj) => obj is Index other && Equals(other);
    }
}
