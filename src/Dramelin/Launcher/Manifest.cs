/*
 * Holds one build's manifest as an immutable record of version, optional release time, total byte
 * count and file list. It gives structural equality, hashing and ordering over those four fields.
 * Equality and hashing walk the same fields, so equal manifests hash alike, while ordering is
 * handed to ManifestComparers. The test manifest of two files of 3 and 4 bytes reads back with a
 * total of 7.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// The signed file list of one build: version, release time, total size (the checked sum of
    /// the file sizes) and the files.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Manifest : IEquatable<Manifest>, IStructuralEquatable, IComparable<Manifest>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly BuildVersion version;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<DateTime> releasedAt;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly long totalBytes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpList<ManifestFile> files;

        /// <summary>
        /// Stores the four values as given: nothing here checks totalBytes against the sizes in
        /// files, or checks that the list is non-empty or free of duplicate paths.
        /// </summary>
        public Manifest(BuildVersion version, FSharpOption<DateTime> releasedAt, long totalBytes, FSharpList<ManifestFile> files)
        {
            this.version = version;
            this.releasedAt = releasedAt;
            this.totalBytes = totalBytes;
            this.files = files;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public long TotalBytes => totalBytes;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpList<ManifestFile> Files => files;

        /// <summary>
        /// Passes FSharp.Core's generic comparer on to the structural overload.
        /// </summary>
        public int CompareTo(Manifest obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        /// <summary>
        /// An object of another type throws InvalidCastException, while null reaches the structural
        /// overload and yields 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((Manifest)obj);

        /// <summary>
        /// Field order, through ManifestComparers; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (Manifest)obj;
            if (other == null) return 1;
            return Dramelin.Support.ManifestComparers.CompareManifestsWithComparer(comp, this, other, 0, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int hash = 0;
            // Each step adds the field's hash, the running hash shifted left by 6 and the running
            // hash shifted right by 2, then adds a fixed constant; in the default unchecked
            // context an int overflow wraps rather than throws.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, files) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (totalBytes.GetHashCode() + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, releasedAt) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, version) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Tests the same four fields that GetHashCode(comp) hashes, so two manifests equal under a
        /// comparer also hash the same under it; a null or non-Manifest argument gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is Manifest other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, version, other.version)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, releasedAt, other.releasedAt)
                && totalBytes == other.totalBytes
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, files, other.files);

        /// <summary>
        /// Uses FSharp.Core's ER equality for the nested values and plain == for the byte count; a
        /// null argument fails the type test and gives false.
        /// </summary>
        public bool Equals(Manifest obj) =>
            obj is Manifest other
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(version, other.version)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(releasedAt, other.releasedAt)
                && totalBytes == other.totalBytes
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(files, other.files);

        /// <summary>
        /// Routes through the typed Equals, so both overloads always agree.
        /// </summary>
        public override bool Equals(object obj) => obj is Manifest other && Equals(other);
    }
}
