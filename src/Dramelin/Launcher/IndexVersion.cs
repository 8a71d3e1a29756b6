/*
 * Represents one build entry of an index as an immutable five-field record. Public properties
 * expose four fields; releasedAt is reachable only inside the assembly. Ordering goes to
 * ManifestComparers.CompareIndexVersionsWithComparer, which receives the caller's comparer.
 * Equality and hashing walk the same five fields here in declaration order, with the hash folding
 * them in reverse. Optional fields use F# options, where None is null, so an absent value and a
 * present one never compare equal.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// One build listed in an index: version, release time, manifest file name, changelogs by
    /// locale and the total size when given.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class IndexVersion : IEquatable<IndexVersion>, IStructuralEquatable, IComparable<IndexVersion>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly BuildVersion version;
        /// <summary>
        /// None when the index gives no release time for this build.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<DateTime> releasedAt;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string manifestPath;
        /// <summary>
        /// An F# Map keyed by Locale, kept in Locale order (En before Ru); its equality compares
        /// key-value pairs, so two maps built in a different order can still be equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpMap<Locale, string> changelogs;
        /// <summary>
        /// None when no size is given; None and Some 0 are different values for equality and
        /// hashing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<long> totalSize;

        /// <summary>
        /// Stores the arguments as given, with no validation of the path, the map or the size.
        /// </summary>
        public IndexVersion(BuildVersion version, FSharpOption<DateTime> releasedAt, string manifestPath, FSharpMap<Locale, string> changelogs, FSharpOption<long> totalSize)
        {
            this.version = version;
            this.releasedAt = releasedAt;
            this.manifestPath = manifestPath;
            this.changelogs = changelogs;
            this.totalSize = totalSize;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public BuildVersion Version => version;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string ManifestPath => manifestPath;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpMap<Locale, string> Changelogs => changelogs;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<long> TotalSize => totalSize;

        /// <summary>
        /// The typed overload uses the F# generic comparer by default.
        /// </summary>
        public int CompareTo(IndexVersion obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        /// <summary>
        /// A non-IndexVersion argument throws InvalidCastException; null passes the cast and sorts
        /// first below.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((IndexVersion)obj);

        /// <summary>
        /// Field order, through ManifestComparers; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (IndexVersion)obj;
            if (other == null) return 1;
            // The caller's comparer is forwarded, so a custom comparer also reaches the nested
            // fields.
            return Dramelin.Support.ManifestComparers.CompareIndexVersionsWithComparer(comp, this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int hash = 0;
            // Uses the same fold as the other records, h = -1640531527 + (fieldHash + (h << 6) +
            // (h >> 2)) from h = 0, starting at totalSize and ending at version.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, totalSize) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, changelogs) + ((hash << 6) + (hash >> 2)));
            // A null manifestPath adds 0 rather than throwing.
            hash = -1640531527 + ((manifestPath == null ? 0 : manifestPath.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, releasedAt) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, version) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Stops at the first unequal field, in declaration order; the comparer is passed into the
        /// nested version, option and map comparisons.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is IndexVersion other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, version, other.version)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, releasedAt, other.releasedAt)
                && string.Equals(manifestPath, other.manifestPath)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, changelogs, other.changelogs)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, totalSize, other.totalSize);

        /// <summary>
        /// Rejects null through the pattern test; the other record's fields are compared with the
        /// default F# structural equality.
        /// </summary>
        public bool Equals(IndexVersion obj) =>
            obj is IndexVersion other
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(version, other.version)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(releasedAt, other.releasedAt)
                && string.Equals(manifestPath, other.manifestPath)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(changelogs, other.changelogs)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(totalSize, other.totalSize);

        /// <summary>
        /// Delegates to the typed Equals so both overloads agree.
        /// </summary>
        public override bool Equals(object obj) => obj is IndexVersion other && Equals(other);
    }
}
