/*
 * Models the release channel as a class whose behavior rests entirely on one integer tag. The
 * public surface hands out two shared instances, built once in static fields, through the
 * Production and Testing properties. IsProduction, IsTesting and Tag only read that tag. Because
 * equality compares tags rather than references, an instance built elsewhere through the internal
 * constructor still equals the shared one with the same tag.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// The release channel: Production (tag 0) or Testing (tag 1). Equality, hashing and ordering depend only on the tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class Channel : IEquatable<Channel>, IStructuralEquatable, IComparable<Channel>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Holds Tags.Production or Tags.Testing; every comparison, hash and case test below reads
        /// this field alone.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Stores the tag without checking it, so any integer is accepted; only 0 and 1 match
        /// IsProduction or IsTesting.
        /// </summary>
        internal Channel(int _tag)
        {
            this._tag = _tag;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Channel Production
        {
            get => _unique_Production;
        }

        public bool IsProduction
        {
            get => _tag == Tags.Production;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Channel Testing
        {
            get => _unique_Testing;
        }

        public bool IsTesting
        {
            get => _tag == Tags.Testing;
        }

        public int Tag
        {
            get => _tag;
        }

        /// <summary>
        /// Static initializers run before the first read of Production or Testing, so those
        /// properties never return null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly static Channel _unique_Production = new Channel(Tags.Production);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly static Channel _unique_Testing = new Channel(Tags.Testing);

        public int CompareTo(Channel obj)
        {
            // Any channel sorts after null; otherwise declaration order: Production, then Testing.
            if (obj == null) return 1;
            // With tags 0 and 1 the difference is -1, 0 or 1, e.g. Production.CompareTo(Testing)
            // gives 0 - 1 = -1.
            return _tag - obj._tag;
        }

        public int CompareTo(object obj)
        {
            // A non-Channel argument throws InvalidCastException; null passes the cast and sorts
            // first.
            return CompareTo((Channel)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer is not used; the result is the plain tag order.
            return CompareTo((Channel)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is the tag itself, 0 or 1, so it agrees with Equals.
            return _tag;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // The comparer is not used; equality is tag equality.
            return obj is Channel other && Equals(other);
        }

        public bool Equals(Channel obj)
        {
            return obj != null && _tag == obj._tag;
        }

        public override bool Equals(object obj)
        {
            return obj is Channel other && Equals(other);
        }

        public static class Tags
        {
            public const int Production = 0;
            public const int Testing = 1;
        }
    }
}
