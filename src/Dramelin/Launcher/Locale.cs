/*
 * Models the interface language as a class whose behavior rests on one integer tag, with En and Ru
 * served as two shared instances created once in static fields. Tag, IsEn and IsRu read that tag.
 * The ordering puts En before Ru, which also sets the key order of the changelog maps in
 * IndexVersion. Since equality compares tags, an instance built elsewhere through the internal
 * constructor still equals the shared one with the same tag.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// The interface language: En (tag 0) or Ru (tag 1). Equality, hashing and ordering depend only on the tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class Locale : IEquatable<Locale>, IStructuralEquatable, IComparable<Locale>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Holds Tags.En or Tags.Ru; every comparison, hash and case test reads only this field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Stores the tag unchecked; values other than 0 and 1 match neither IsEn nor IsRu.
        /// </summary>
        internal Locale(int _tag)
        {
            this._tag = _tag;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Locale En
        {
            get => _unique_En;
        }

        public bool IsEn
        {
            get => _tag == Tags.En;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Locale Ru
        {
            get => _unique_Ru;
        }

        public bool IsRu
        {
            get => _tag == Tags.Ru;
        }

        public int Tag
        {
            get => _tag;
        }

        /// <summary>
        /// Initialized before the first read of En or Ru, so those properties never return null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly static Locale _unique_En = new Locale(Tags.En);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly static Locale _unique_Ru = new Locale(Tags.Ru);

        public int CompareTo(Locale obj)
        {
            // Any locale sorts after null; otherwise declaration order: En, then Ru.
            if (obj == null) return 1;
            // For tags 0 and 1 this gives -1, 0 or 1, e.g. Ru.CompareTo(En) = 1 - 0 = 1.
            return _tag - obj._tag;
        }

        public int CompareTo(object obj)
        {
            // A non-Locale argument throws InvalidCastException; null passes the cast and sorts
            // first.
            return CompareTo((Locale)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer is not used; the result is the tag order.
            return CompareTo((Locale)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is the tag, 0 or 1, which stays consistent with Equals.
            return _tag;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // The comparer is not used; equality is tag equality.
            return obj is Locale other && Equals(other);
        }

        public bool Equals(Locale obj)
        {
            return obj != null && _tag == obj._tag;
        }

        public override bool Equals(object obj)
        {
            return obj is Locale other && Equals(other);
        }

        public static class Tags
        {
            public const int En = 0;
            public const int Ru = 1;
        }
    }
}
