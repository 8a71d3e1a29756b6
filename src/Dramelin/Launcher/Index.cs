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
        internal readonly Channel guk;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string gul;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly BuildVersion gum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpList<IndexVersion> gun;

        public Index(Channel channel, string publishedAt, BuildVersion latest, FSharpList<IndexVersion> versions)
        {
            this.guk = channel;
            this.gul = publishedAt;
            this.gum = latest;
            this.gun = versions;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string PublishedAt => gul;

        public int CompareTo(Index obj) => CompareTo((object)obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((Index)obj);

        /// <summary>
        /// Field order, through ManifestComparers; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (Index)obj;
            if (other == null) return 1;
            return Dramelin.Support.ManifestComparers.CompareIndexes(this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gun) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, gum) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((gul == null ? 0 : gul.GetHashCode()) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, guk) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is Index other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, guk, other.guk)
                && string.Equals(gul, other.gul)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gum, other.gum)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, gun, other.gun);

        public bool Equals(Index obj) =>
            obj is Index other
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(guk, other.guk)
                && string.Equals(gul, other.gul)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gum, other.gum)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gun, other.gun);

        public override bool Equals(object obj) => obj is Index other && Equals(other);
    }
}
