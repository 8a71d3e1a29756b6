using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// One file of a build: its relative path, size in bytes and SHA-256 (hex).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ManifestFile : IEquatable<ManifestFile>, IStructuralEquatable, IComparable<ManifestFile>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string gtw;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly long gtx;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string gty;

        public ManifestFile(string path, long size, string sha256)
        {
            this.gtw = path;
            this.gtx = size;
            this.gty = sha256;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Path => gtw;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public long Size => gtx;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Sha256 => gty;

        public int CompareTo(ManifestFile obj) => CompareTo((object)obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((ManifestFile)obj);

        /// <summary>
        /// Orders by path (ordinal), then size, then hash; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (ManifestFile)obj;
            if (other == null) return 1;
            int c;
            c = string.CompareOrdinal(gtw, other.gtw);
            if (c != 0) return c;
            c = gtx < other.gtx ? -1 : (gtx > other.gtx ? 1 : 0);
            if (c != 0) return c;
            return string.CompareOrdinal(gty, other.gty);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int num = 0;
            num = -1640531527 + ((gty == null ? 0 : gty.GetHashCode()) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (gtx.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((gtw == null ? 0 : gtw.GetHashCode()) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is ManifestFile other
                && string.Equals(gtw, other.gtw)
                && gtx == other.gtx
                && string.Equals(gty, other.gty);

        public bool Equals(ManifestFile obj) =>
            obj is ManifestFile other
                && string.Equals(gtw, other.gtw)
                && gtx == other.gtx
                && string.Equals(gty, other.gty);

        public override bool Equals(object obj) => obj is ManifestFile other && Equals(other);
    }
}
