/*
 * Models why an update step failed as a five-case union, each case holding one message string, and
 * gives it value semantics. Equality needs the same tag and an ordinally equal message, ordering
 * sorts by tag and then message, and hashing is computed in ErrorHashing from the same tag and
 * message. UpdateErrorModule.message renders any case as a prefixed line for display. The tag
 * constants, the case classes, the Text switch, message and the hash switch must agree: each
 * switch sends an unlisted tag to its Network arm, where the cast would throw.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// Why an update step failed. Tags: Network 0, Missing 1, Signature 2, Format 3, Disk 4; every
    /// case carries a message. Equal when the case and the message (ordinal) match.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class UpdateError : IEquatable<UpdateError>, IStructuralEquatable, IComparable<UpdateError>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Set once by each case's constructor from Tags; every switch and comparison goes through
        /// this number rather than type tests.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Internal, so only the nested cases in this assembly can derive and supply a tag.
        /// </summary>
        internal UpdateError(int _tag)
        {
            this._tag = _tag;
        }

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static UpdateError NewNetwork(string item) => new Network(item);

        public bool IsNetwork => _tag == Tags.Network;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static UpdateError NewMissing(string item) => new Missing(item);

        public bool IsMissing => _tag == Tags.Missing;

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static UpdateError NewSignature(string item) => new Signature(item);

        public bool IsSignature => _tag == Tags.Signature;

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static UpdateError NewFormat(string item) => new Format(item);

        public bool IsFormat => _tag == Tags.Format;

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static UpdateError NewDisk(string item) => new Disk(item);

        public bool IsDisk => _tag == Tags.Disk;

        /// <summary>
        /// The message of any case; the cases keep it in their own item field.
        /// </summary>
        string Text
        {
            get
            {
                // Network is the default arm, so it serves tag 0 and any tag not listed.
                switch (_tag)
                {
                    case Tags.Missing: return ((Missing)this).item;
                    case Tags.Signature: return ((Signature)this).item;
                    case Tags.Format: return ((Format)this).item;
                    case Tags.Disk: return ((Disk)this).item;
                    default: return ((Network)this).item;
                }
            }
        }

        /// <summary>
        /// Cases order by tag (the difference, not just its sign), then by message ordinally; any
        /// error sorts after null.
        /// </summary>
        public int CompareTo(UpdateError obj)
        {
            if (obj == null) return 1;
            // Returns the raw tag difference, e.g. Network against Disk gives 0 - 4 = -4, so
            // callers get more than the sign.
            if (_tag != obj._tag) return _tag - obj._tag;
            // Same case: order by message ordinally, where a null message sorts before any
            // non-null one.
            return string.CompareOrdinal(Text, obj.Text);
        }

        /// <summary>
        /// A non-UpdateError argument throws InvalidCastException; null yields 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((UpdateError)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((UpdateError)obj);

        /// <summary>
        /// The comparer argument is ignored; the hash depends only on tag and message.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => Dramelin.Support.ErrorHashing.ComputeErrorHash(this, null);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) => obj is UpdateError other && Equals(other);

        /// <summary>
        /// string.Equals here is ordinal and case-sensitive, so "Timeout" and "timeout" make
        /// different errors.
        /// </summary>
        public bool Equals(UpdateError obj) => obj != null && _tag == obj._tag && string.Equals(Text, obj.Text);

        public override bool Equals(object obj) => obj is UpdateError other && Equals(other);

        public static class Tags
        {
            /// <summary>
            /// These values match the union case indices in the CompilationMapping attributes and
            /// set the order CompareTo uses.
            /// </summary>
            public const int Network = 0;
            public const int Missing = 1;
            public const int Signature = 2;
            public const int Format = 3;
            public const int Disk = 4;
        }

        /// <summary>
        /// The mirror could not be reached, or the transfer broke off.
        /// </summary>
        [Serializable]
        public class Network : UpdateError
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            internal Network(string item) : base(Tags.Network)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// The mirror answered that the document is absent (HTTP 404 or 410).
        /// </summary>
        [Serializable]
        public class Missing : UpdateError
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            internal Missing(string item) : base(Tags.Missing)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// A document's signature did not check out against the trusted keys.
        /// </summary>
        [Serializable]
        public class Signature : UpdateError
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            internal Signature(string item) : base(Tags.Signature)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// A document was signed but malformed.
        /// </summary>
        [Serializable]
        public class Format : UpdateError
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            internal Format(string item) : base(Tags.Format)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// Reading or writing the local install failed.
        /// </summary>
        [Serializable]
        public class Disk : UpdateError
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            internal Disk(string item) : base(Tags.Disk)
            {
                this.item = item;
            }
        }
    }

    public static class UpdateErrorModule
    {
        /// <summary>
        /// Prefixes the message with a label per case, e.g. Missing("mirrors.json") gives "Not
        /// found: mirrors.json"; Network is again the default arm.
        /// </summary>
        public static string message(UpdateError error)
        {
            switch (error.Tag)
            {
                case UpdateError.Tags.Missing:
                    return "Not found: " + ((UpdateError.Missing)error).item;
                case UpdateError.Tags.Signature:
                    return "Signature: " + ((UpdateError.Signature)error).item;
                case UpdateError.Tags.Format:
                    return "Format: " + ((UpdateError.Format)error).item;
                case UpdateError.Tags.Disk:
                    return "Disk: " + ((UpdateError.Disk)error).item;
                default:
                    return "Network: " + ((UpdateError.Network)error).item;
            }
        }
    }
}

namespace Dramelin.Support
{
    static class ErrorHashing
    {
        /// <summary>
        /// UTF8Encoding(false, true) emits no byte-order mark and throws on invalid bytes instead
        /// of replacing them; Common.strictUtf8 returns this same instance.
        /// </summary>
        internal static readonly System.Text.UTF8Encoding StrictUtf8Encoding = new System.Text.UTF8Encoding(false, true);
        internal static int Counter;

        internal static int ComputeErrorHash(global::Dramelin.Launcher.UpdateError @this, Unit unitVar)
        {
            int tag;
            string item;
            // Maps each case to the same number as Tags; as in Text, the default arm covers
            // Network.
            switch (@this.Tag)
            {
                case global::Dramelin.Launcher.UpdateError.Tags.Missing:
                    tag = 1;
                    item = ((global::Dramelin.Launcher.UpdateError.Missing)@this).item;
                    break;
                case global::Dramelin.Launcher.UpdateError.Tags.Signature:
                    tag = 2;
                    item = ((global::Dramelin.Launcher.UpdateError.Signature)@this).item;
                    break;
                case global::Dramelin.Launcher.UpdateError.Tags.Format:
                    tag = 3;
                    item = ((global::Dramelin.Launcher.UpdateError.Format)@this).item;
                    break;
                case global::Dramelin.Launcher.UpdateError.Tags.Disk:
                    tag = 4;
                    item = ((global::Dramelin.Launcher.UpdateError.Disk)@this).item;
                    break;
                default:
                    tag = 0;
                    item = ((global::Dramelin.Launcher.UpdateError.Network)@this).item;
                    break;
            }

            // The constant plus the message hash plus (tag << 6) + (tag >> 2): tag 0 adds nothing,
            // tag 3 adds 192, tag 4 adds 256 + 1 = 257, and a null message hashes as 0.
            return -1640531527 + ((item != null ? item.GetHashCode() : 0) + ((tag << 6) + (tag >> 2)));
        }
    }
}
