/*
 * Carries the single switch that decides whether a manifest may lack required files, as an
 * immutable record with value equality, hashing and ordering over that flag. The tests use
 * ManifestModule.strict as the refusing setting and new ManifestRules(true) as the permissive one,
 * which accepts a manifest without dramelin.exe.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// How strictly a manifest is read: when allowMissingRequired is false, every name in
    /// ManifestModule.requiredFiles must be a file path of the manifest.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ManifestRules : IEquatable<ManifestRules>, IStructuralEquatable, IComparable<ManifestRules>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly bool allowMissingRequired;

        public ManifestRules(bool allowMissingRequired)
        {
            this.allowMissingRequired = allowMissingRequired;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public bool AllowMissingRequired => allowMissingRequired;

        public int CompareTo(ManifestRules obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((ManifestRules)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (ManifestRules)obj;
            if (other == null) return 1;
            // Maps false to 0 and true to 1 and subtracts, so false sorts first: true against
            // false gives 1, and false against true gives -1.
            return (allowMissingRequired ? 1 : 0) - (other.allowMissingRequired ? 1 : 0);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in reverse order, as for any record.
            int hash = 0;
            // With one field the hash is the constant plus 0 or 1: -1640531527 for false and
            // -1640531526 for true.
            hash = -1640531527 + ((allowMissingRequired ? 1 : 0) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Equality ignores the comparer and is plain bool equality.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is ManifestRules other
                && allowMissingRequired == other.allowMissingRequired;

        public bool Equals(ManifestRules obj) =>
            obj is ManifestRules other
                && allowMissingRequired == other.allowMissingRequired;

        public override bool Equals(object obj) => obj is ManifestRules other && Equals(other);
    }
}
