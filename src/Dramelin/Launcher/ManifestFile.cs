/*
 * Describes one file of a build as an immutable record of relative path, byte size and hex SHA-256
 * text. Equality, hashing and ordering are defined over exactly those three values. Strings are
 * compared ordinally and by exact value, so two paths that differ only in letter case count as
 * different files.
 */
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
        internal readonly string path;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly long size;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string sha256;

        /// <summary>
        /// No checks are made: path, size and hash are kept as given, and null strings are
        /// accepted.
        /// </summary>
        public ManifestFile(string path, long size, string sha256)
        {
            this.path = path;
            this.size = size;
            this.sha256 = sha256;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Path => path;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public long Size => size;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Sha256 => sha256;

        public int CompareTo(ManifestFile obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        /// <summary>
        /// A non-ManifestFile argument throws InvalidCastException; null gives 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((ManifestFile)obj);

        /// <summary>
        /// Orders by path (ordinal), then size, then hash; a null other sorts first.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (ManifestFile)obj;
            if (other == null) return 1;
            // The comparer argument is not consulted. For example, "base/a.pk3" sorts before
            // "dramelin.exe" because 'b' precedes 'd', and equal paths fall through to size, where
            // 3 comes before 4.
            int c;
            c = string.CompareOrdinal(path, other.path);
            if (c != 0) return c;
            // This three-way test yields -1, 0 or 1 however far apart the two sizes are.
            c = size < other.size ? -1 : (size > other.size ? 1 : 0);
            if (c != 0) return c;
            return string.CompareOrdinal(sha256, other.sha256);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int hash = 0;
            // A null string contributes 0, which matches Equals, where two null paths or two null
            // hashes count as equal.
            hash = -1640531527 + ((sha256 == null ? 0 : sha256.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (size.GetHashCode() + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((path == null ? 0 : path.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Both Equals overloads test the same three fields as GetHashCode and ignore the comparer,
        /// so equal files always hash alike.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is ManifestFile other
                && string.Equals(path, other.path)
                && size == other.size
                && string.Equals(sha256, other.sha256);

        public bool Equals(ManifestFile obj) =>
            obj is ManifestFile other
                && string.Equals(path, other.path)
                && size == other.size
                && string.Equals(sha256, other.sha256);

        public override bool Equals(object obj) => obj is ManifestFile other && Equals(other);
    }
}
