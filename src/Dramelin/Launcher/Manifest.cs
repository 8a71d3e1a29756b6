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
        internal readonly BuildVersion gua;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<DateTime> gub;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly long guc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpList<ManifestFile> gud;

        public Manifest(BuildVersion version, FSharpOption<DateTime> releasedAt, long totalBytes, FSharpList<ManifestFile> files)
        {
            this.gua = version;
            this.gub = releasedAt;
            this.guc = totalBytes;
            this.gud = files;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public long TotalBytes => guc;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpList<ManifestFile> Files => gud;

        public int CompareTo(Manifest obj) => CompareTo((object)obj, LanguagePrimitives.GenericComparer);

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
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gud) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (guc.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gub) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gua) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is Manifest other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gua, other.gua)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gub, other.gub)
                && guc == other.guc
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gud, other.gud);

        public bool Equals(Manifest obj) =>
            obj is Manifest other
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gua, other.gua)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gub, other.gub)
                && guc == other.guc
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gud, other.gud);

        public override bool Equals(object obj) => obj is Manifest other && Equals(other);
    }
}
