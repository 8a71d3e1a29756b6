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
        internal readonly BuildVersion guf;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<DateTime> gug;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string guh;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpMap<Locale, string> gui;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<long> guj;

        public IndexVersion(BuildVersion version, FSharpOption<DateTime> releasedAt, string manifestPath, FSharpMap<Locale, string> changelogs, FSharpOption<long> totalSize)
        {
            this.guf = version;
            this.gug = releasedAt;
            this.guh = manifestPath;
            this.gui = changelogs;
            this.guj = totalSize;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public BuildVersion Version => guf;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string ManifestPath => guh;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpMap<Locale, string> Changelogs => gui;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<long> TotalSize => guj;

        public int CompareTo(IndexVersion obj) => CompareTo((object)obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((IndexVersion)obj);

        /// <summary>
        /// Field order, through ManifestComparers; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (IndexVersion)obj;
            if (other == null) return 1;
            return Dramelin.Support.ManifestComparers.CompareIndexVersionsWithComparer(comp, this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, guj) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gui) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((guh == null ? 0 : guh.GetHashCode()) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gug) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, guf) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is IndexVersion other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, guf, other.guf)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gug, other.gug)
                && string.Equals(guh, other.guh)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gui, other.gui)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, guj, other.guj);

        public bool Equals(IndexVersion obj) =>
            obj is IndexVersion other
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(guf, other.guf)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gug, other.gug)
                && string.Equals(guh, other.guh)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gui, other.gui)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(guj, other.guj);

        public override bool Equals(object obj) => obj is IndexVersion other && Equals(other);
    }
}
