/*
 * Uninstalls one build version from a channel under the install lock and reports what was left
 * behind. uninstall takes the lock and loads the verified manifest, then removeBuild renames the
 * build folder to a free leftovers name. Inside that folder, sweep deletes each listed file whose
 * size and SHA-256 still match, pruneEmpty drops emptied folders and countKept tallies what
 * remains. Matching files that cannot be deleted, and unfinished downloads passed to discard, are
 * moved under builds/.trash with names made distinct by process id and a counter. The outcome
 * comes back as a Removed record, holding a Kept record for the leftovers folder when user files
 * survive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// Module holding the result records, the small function objects used by the name searches,
    /// formatting and progress callback, and the removal steps themselves.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Remove
    {
        /// <summary>
        /// Record naming a leftovers folder and how many entries countKept found in it; removeBuild
        /// creates one only when that count is above zero. Equality, hashing and ordering are
        /// structural over both fields.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Kept : IEquatable<Kept>, IStructuralEquatable, IComparable<Kept>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Backing field for Path, set once by the constructor and not changed afterwards, like
            /// every field of these records.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string path;

            /// <summary>
            /// Number of entries left, as counted by countKept: files at any depth plus one per
            /// reparse-point folder.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int files;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Path
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.path;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int Files
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.files;
                }
            }

            /// <summary>
            /// Stores both values as given; neither path nor files is checked.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Kept))]
            public Kept(string path, int files)
            {
                this.path = path;
                this.files = files;
            }

            /// <summary>
            /// Prints with the "%+A" format, which writes the record with its field names and
            /// values.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Kept, string>>(
                    new PrintfFormat<FSharpFunc<Kept, string>, Unit, string, string, Kept>("%+A")
                ).Invoke(this);
            }

            /// <summary>
            /// Orders by path first, using ordinal comparison so the result does not depend on
            /// culture, then by files. For example ("builds/a", 9) sorts before ("builds/b", 1),
            /// and ("x", 2) before ("x", 5). A null argument sorts before any instance.
            /// </summary>
            public int CompareTo(Kept obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        num = string.CompareOrdinal(
                                this.path,
                                obj.path);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            int num2 = this.files;
                            int num3 = obj.files;
                            // Yields -1, 0 or 1 without subtracting the counts themselves, so
                            // extreme values cannot overflow; with 2 and 5 this gives 0 - 1 = -1.
                            return (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return ((obj == null) ? 0 : (-1));
                }
            }

            /// <summary>
            /// Casts first, so an object that is not a Kept throws InvalidCastException, while null
            /// casts to null and compares as lower.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((Kept)obj);
            }

            /// <summary>
            /// Same ordering as CompareTo(Kept); the comparer argument is not consulted because
            /// both fields are compared directly.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Kept kept = (Kept)obj;
                if (this != null)
                {
                    if (kept != null)
                    {
                        int num = string.CompareOrdinal(
                                this.path,
                                kept.path);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            int num2 = this.files;
                            int num3 = kept.files;
                            return (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return ((kept == null) ? 0 : (-1));
                }
            }

            /// <summary>
            /// Mixes files and then the path's own string hash into a running value, each step
            /// adding a constant to the input and shifted copies of the previous value; the
            /// comparer is not used. Records that Equals treats as equal get equal hashes, since
            /// both inputs are the fields Equals checks.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (this.files + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (
                            (this.path != null ?
                            this.path.GetHashCode() :
                            0)
                        + ((num << 6) + (num >> 2)));
                    return num;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Delegates to the comparer overload with the generic equality comparer, which that
            /// overload does not use.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal when both path strings are equal by ordinal comparison and files match; a null
            /// path equals only another null path.
            /// </summary>
            public bool Equals(Kept obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null &&
                        (string.Equals(this.path, obj.path) &&
                            this.files == obj.files);
                }
                else
                {
                    return !(obj != null);
                }
            }

            /// <summary>
            /// Returns false for null or for any object that is not a Kept, instead of throwing.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                Kept self = this;
                Kept obj_cast = obj as Kept;
                return obj_cast != null && self.Equals(obj_cast, comp);
            }

            public bool Equals(Kept obj)
            {
                if (this != null)
                {
                    return obj != null &&
                        (string.Equals(this.path, obj.path) &&
                            this.files == obj.files);
                }
                else
                {
                    return !(obj != null);
                }
            }

            /// <summary>
            /// Overrides object equality so Kept values compare by content in collections and
            /// dictionaries.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                Kept obj_cast = obj as Kept;
                return obj_cast != null && this.Equals(obj_cast);
            }
        }

        /// <summary>
        /// Record returned by uninstall: whether an installed build was removed, whether an
        /// unfinished download existed, whether anything ended up in the trash, and the leftovers
        /// folder if user files were kept.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Removed : IEquatable<Removed>, IStructuralEquatable, IComparable<Removed>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// True when the version was in the channel's installed set at the moment uninstall
            /// checked.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool installed;

            /// <summary>
            /// True when a staging folder for the version existed and was passed to discard.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool incomplete;

            /// <summary>
            /// True when sweep moved an undeletable file to the trash or discard could not finish
            /// deleting the trashed folder.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool leftInTrash;

            /// <summary>
            /// None (null) when no user files were left; otherwise the leftovers folder and its
            /// entry count.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<Kept> kept;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public bool Installed
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.installed;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public bool Incomplete
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.incomplete;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public bool LeftInTrash
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.leftInTrash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpOption<Kept> Kept
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.kept;
                }
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Removed))]
            public Removed(bool installed, bool incomplete, bool leftInTrash, FSharpOption<Kept> kept)
            {
                this.installed = installed;
                this.incomplete = incomplete;
                this.leftInTrash = leftInTrash;
                this.kept = kept;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Removed, string>>(
                    new PrintfFormat<FSharpFunc<Removed, string>, Unit, string, string, Removed>("%+A")
                ).Invoke(this);
            }

            /// <summary>
            /// Compares installed, then incomplete, then leftInTrash, with false ordering before
            /// true, and falls back to F# generic comparison of kept only when all three flags
            /// agree. A record with installed false therefore sorts before one with installed true,
            /// whatever its other fields hold.
            /// </summary>
            public int CompareTo(Removed obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        bool left = this.installed;
                        bool right = obj.installed;
                        // Turns the two flags into a difference of -1, 0 or 1.
                        num = (left ? 1 : 0) - (right ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            left = this.incomplete;
                            right = obj.incomplete;
                            int num2 = (left ? 1 : 0) - (right ? 1 : 0);
                            if (num2 < 0)
                            {
                                return num2;
                            }
                            else if (num2 > 0)
                            {
                                return num2;
                            }
                            else
                            {
                                left = this.leftInTrash;
                                right = obj.leftInTrash;
                                int num3 = (left ? 1 : 0) - (right ? 1 : 0);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                else if (num3 > 0)
                                {
                                    return num3;
                                }
                                else
                                {
                                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
                                            LanguagePrimitives.GenericComparer,
                                            this.kept,
                                            obj.kept);
                                }
                            }
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return ((obj == null) ? 0 : (-1));
                }
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((Removed)obj);
            }

            /// <summary>
            /// Same ordering, but kept is compared with the supplied comparer rather than the
            /// default generic one; a non-Removed argument throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Removed other = (Removed)obj;
                if (this != null)
                {
                    if (other != null)
                    {
                        int num;
                        bool left = this.installed;
                        bool right = other.installed;
                        num = (left ? 1 : 0) - (right ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            left = this.incomplete;
                            right = other.incomplete;
                            int num2 = (left ? 1 : 0) - (right ? 1 : 0);
                            if (num2 < 0)
                            {
                                return num2;
                            }
                            else if (num2 > 0)
                            {
                                return num2;
                            }
                            else
                            {
                                left = this.leftInTrash;
                                right = other.leftInTrash;
                                int num3 = (left ? 1 : 0) - (right ? 1 : 0);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                else if (num3 > 0)
                                {
                                    return num3;
                                }
                                else
                                {
                                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
                                        comp,
                                        this.kept,
                                        other.kept);
                                }
                            }
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return ((other == null) ? 0 : (-1));
                }
            }

            /// <summary>
            /// Combines the fields in reverse declaration order: kept first, hashed through the
            /// supplied comparer, then leftInTrash, incomplete and installed as 0 or 1. Each is
            /// folded in with a constant and shifts of the running value, so two records differing
            /// in any one flag usually hash differently.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(
                            comp,
                            this.kept) + ((num << 6) + (num >> 2)));
                    bool flag = this.leftInTrash;
                    num = -1640531527 + ((flag ? 1 : 0) + ((num << 6) + (num >> 2)));
                    flag = this.incomplete;
                    num = -1640531527 + ((flag ? 1 : 0) + ((num << 6) + (num >> 2)));
                    flag = this.installed;
                    num = -1640531527 + ((flag ? 1 : 0) + ((num << 6) + (num >> 2)));
                    return num;
                }
                else
                {
                    return 0;
                }
            }

            public override sealed int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Field-by-field equality; kept is compared through comp, so two Some values are equal
            /// when their Kept records are equal.
            /// </summary>
            public bool Equals(Removed obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null &&
                        (this.installed == obj.installed &&
                            (this.incomplete == obj.incomplete &&
                                (this.leftInTrash == obj.leftInTrash &&
                                    LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(
                                        comp,
                                        this.kept,
                                        obj.kept))));
                }
                else
                {
                    return !(obj != null);
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                Removed self = this;
                Removed obj_cast = obj as Removed;
                return obj_cast != null && self.Equals(obj_cast, comp);
            }

            /// <summary>
            /// Same field test, but kept is compared with F# generic equality instead of a passed
            /// comparer.
            /// </summary>
            public bool Equals(Removed obj)
            {
                if (this != null)
                {
                    return obj != null &&
                        (this.installed == obj.installed &&
                            (this.incomplete == obj.incomplete &&
                                (this.leftInTrash == obj.leftInTrash &&
                                    LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(
                                        this.kept,
                                        obj.kept))));
                }
                else
                {
                    return !(obj != null);
                }
            }

            public override sealed bool Equals(object obj)
            {
                Removed obj_cast = obj as Removed;
                return obj_cast != null && this.Equals(obj_cast);
            }
        }

        /// <summary>
        /// Generates the numbered leftovers names for leftoversName. For index n it returns
        /// "&lt;first&gt;.&lt;n+2&gt;", so with first "1.4.leftovers" index 0 gives
        /// "1.4.leftovers.2" and index 1 gives "1.4.leftovers.3"; the offset of 2 continues after
        /// the bare name, which is the first candidate.
        /// </summary>
        [Serializable]
        internal sealed class NameWithIndex : FSharpFunc<int, string>
        {
            public string first;

            [DebuggerNonUserCode]
            internal NameWithIndex(string first)
            {
                this.first = first;
            }

            public override string Invoke(int n)
            {
                // Builds a fresh curried "%s.%d" formatter on every call; PrefixFormatter feeds it
                // first and then the shifted number.
                FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(
                        new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("%s.%d"));
                return FSharpFunc<string, int>.InvokeFast<string>(
                        new PrefixFormatter(format),
                        first,
                        n + 2);
            }
        }

        /// <summary>
        /// Passes an int straight to the wrapped function; PrefixFormatter returns it as the second
        /// stage of the curried "%s.%d" formatter.
        /// </summary>
        [Serializable]
        internal sealed class IntFuncForwarder : FSharpFunc<int, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, string> inner;

            [DebuggerNonUserCode]
            internal IntFuncForwarder(FSharpFunc<int, string> inner)
            {
                this.inner = inner;
            }

            public override string Invoke(int arg)
            {
                return this.inner.Invoke(arg);
            }
        }

        /// <summary>
        /// Applies the string argument to the wrapped curried formatter and wraps the resulting int
        /// function, so InvokeFast can supply the two arguments one at a time.
        /// </summary>
        [Serializable]
        internal sealed class PrefixFormatter : FSharpFunc<string, FSharpFunc<int, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, string>> inner;

            [DebuggerNonUserCode]
            internal PrefixFormatter(FSharpFunc<string, FSharpFunc<int, string>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<int, string> Invoke(string arg)
            {
                FSharpFunc<int, string> format = inner.Invoke(arg);
                return new IntFuncForwarder(format);
            }
        }

        /// <summary>
        /// Predicate for leftoversName: true when the candidate name is taken by neither a folder
        /// nor a file inside the channel folder, so the rename in removeBuild does not collide with
        /// either.
        /// </summary>
        [Serializable]
        internal sealed class NameAvailability : FSharpFunc<string, bool>
        {
            public Install.Layout layout;

            public Channel channel;

            [DebuggerNonUserCode]
            internal NameAvailability(Install.Layout layout, Channel channel)
            {
                this.layout = layout;
                this.channel = channel;
            }

            public override bool Invoke(string name)
            {
                string path = Path.Combine(
                        this.layout.Channel(this.channel),
                        name);
                return !Directory.Exists(path) && !File.Exists(path);
            }
        }

        /// <summary>
        /// Generates trash paths for trashName: index n maps to
        /// builds/.trash/&lt;name&gt;.&lt;pid&gt;.&lt;n&gt; under the layout root. With name
        /// "production.1.4", process id 4321 and n 0, the result ends in
        /// ".trash/production.1.4.4321.0". Including the process id keeps candidates from two
        /// running launchers with different ids apart.
        /// </summary>
        [Serializable]
        internal sealed class TrashNameCandidates : FSharpFunc<int, string>
        {
            public Install.Layout layout;

            public string name;

            public int pid;

            [DebuggerNonUserCode]
            internal TrashNameCandidates(Install.Layout layout, string name, int pid)
            {
                this.layout = layout;
                this.name = name;
                this.pid = pid;
            }

            public override string Invoke(int n)
            {
                // Rebuilds the trash folder path on each call; it has to match the folder that
                // discard and sweep create before moving anything there.
                string builds = Path.Combine(
                        this.layout.root,
                        "builds");
                string trash = Path.Combine(
                        builds,
                        ".trash");
                // Curried formatter fed name, pid and n in that order through PidCurry.
                FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, string>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, string>>>>(
                        new PrintfFormat<FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, string>>>, Unit, string, string, Tuple<string, int, int>>("%s.%d.%d"));
                return Path.Combine(
                        trash,
                        FSharpFunc<string, int>.InvokeFast<int, string>(
                            new PidCurry(format),
                            this.name,
                            this.pid,
                            n));
            }
        }

        [Serializable]
        internal sealed class IntFuncWrapper : FSharpFunc<int, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, string> inner;

            [DebuggerNonUserCode]
            internal IntFuncWrapper(FSharpFunc<int, string> inner)
            {
                this.inner = inner;
            }

            public override string Invoke(int arg)
            {
                return this.inner.Invoke(arg);
            }
        }

        [Serializable]
        internal sealed class SecondArgWrapper : FSharpFunc<int, FSharpFunc<int, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, string>> inner;

            [DebuggerNonUserCode]
            internal SecondArgWrapper(FSharpFunc<int, FSharpFunc<int, string>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<int, string> Invoke(int arg)
            {
                FSharpFunc<int, string> format = this.inner.Invoke(arg);
                return new IntFuncWrapper(format);
            }
        }

        [Serializable]
        internal sealed class PidCurry : FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, string>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, string>>> inner;

            [DebuggerNonUserCode]
            internal PidCurry(FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, string>>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<int, FSharpFunc<int, string>> Invoke(string arg)
            {
                FSharpFunc<int, FSharpFunc<int, string>> format = inner.Invoke(arg);
                return new SecondArgWrapper(format);
            }
        }

        /// <summary>
        /// Shared predicate for trashName: a full path is free when no folder and no file exists
        /// there. It keeps no state, so the single Instance is reused for every search.
        /// </summary>
        [Serializable]
        internal sealed class AbsencePredicate : FSharpFunc<string, bool>
        {
            internal static readonly AbsencePredicate Instance = new AbsencePredicate();

            [DebuggerNonUserCode]
            internal AbsencePredicate()
            {
            }

            public override bool Invoke(string p)
            {
                return !Directory.Exists(p) && !File.Exists(p);
            }
        }

        /// <summary>
        /// Second stage of the two-string formatter used by discard: forwards the version name.
        /// </summary>
        [Serializable]
        internal sealed class StringForwarder : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> inner;

            [DebuggerNonUserCode]
            internal StringForwarder(FSharpFunc<string, string> inner)
            {
                this.inner = inner;
            }

            public override string Invoke(string arg)
            {
                return this.inner.Invoke(arg);
            }
        }

        /// <summary>
        /// Takes the channel word and returns the stage waiting for the version name, giving
        /// "&lt;channel&gt;.&lt;version&gt;" from the "%s.%s" format.
        /// </summary>
        [Serializable]
        internal sealed class StringPairCurry : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> inner;

            [DebuggerNonUserCode]
            internal StringPairCurry(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> format = this.inner.Invoke(arg);
                return new StringForwarder(format);
            }
        }

        /// <summary>
        /// Per-file read callback that sweep hands to Disk.sha256File. finished is shared across
        /// the whole sweep and holds the sizes of files already handled; read is fresh for each
        /// file and accumulates bytes hashed so far. With 100 bytes finished and two 32-byte chunks
        /// read, the reports are 132 and 164.
        /// </summary>
        [Serializable]
        internal sealed class ProgressReporter : FSharpFunc<long, Unit>
        {
            public FSharpFunc<Verify.Progress, Unit> report;

            public long total;

            public FSharpRef<long> finished;

            public FSharpRef<long> read;

            [DebuggerNonUserCode]
            internal ProgressReporter(FSharpFunc<Verify.Progress, Unit> report, long total, FSharpRef<long> finished, FSharpRef<long> read)
            {
                this.report = report;
                this.total = total;
                this.finished = finished;
                this.read = read;
            }

            public override Unit Invoke(long n)
            {
                // Adds this chunk's count before reporting, so each report is cumulative within
                // the current file.
                this.read.contents = this.read.contents + n;
                return this.report.Invoke(
                    new Verify.Progress(
                        this.finished.contents + this.read.contents,
                        this.total));
            }
        }

        /// <summary>
        /// Last stage of the in-use error formatter in removeBuild: forwards the exception message.
        /// </summary>
        [Serializable]
        internal sealed class StringWrapper : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> inner;

            [DebuggerNonUserCode]
            internal StringWrapper(FSharpFunc<string, string> inner)
            {
                this.inner = inner;
            }

            public override string Invoke(string arg)
            {
                return this.inner.Invoke(arg);
            }
        }

        [Serializable]
        internal sealed class StringPairWrapper : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> inner;

            [DebuggerNonUserCode]
            internal StringPairWrapper(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> format = this.inner.Invoke(arg);
                return new StringWrapper(format);
            }
        }

        /// <summary>
        /// Picks the first free name among "&lt;name&gt;.leftovers", "&lt;name&gt;.leftovers.2",
        /// "&lt;name&gt;.leftovers.3" and so on. The search has no upper bound.
        /// </summary>
        public static string leftoversName(Install.Layout layout, Channel channel, BuildVersion version)
        {
            string first = version.name + ".leftovers";
            // Seq.Find stops at the first candidate the predicate accepts and produces the
            // infinite tail lazily, so only names up to the first free one are checked on disk.
            return SeqModule.Find(
                new NameAvailability(
                    layout,
                    channel),
                SeqModule.Append(
                    FSharpList<string>.Cons(
                        first,
                        FSharpList<string>.Empty),
                    SeqModule.InitializeInfinite(
                        new NameWithIndex(first))));
        }

        /// <summary>
        /// Read from Startup.Remove.RetryDelay on every access, so takeLock uses the current value
        /// each time.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static TimeSpan lockTimeout
        {
            get
            {
                return Startup.Remove.RetryDelay;
            }
        }

        /// <summary>
        /// The install lock, waited for up to lockTimeout. A lock held past that, or a lock file
        /// that cannot be made, is a Disk error.
        /// </summary>
        internal static FSharpResult<Disk.InstallLock, UpdateError> takeLock(Install.Layout layout, CancellationToken ct)
        {
            FSharpOption<Disk.InstallLock> held;
            try
            {
                // Only I/O and access failures while making or opening the lock file become a Disk
                // error here; other exception types propagate to the caller.
                held = Disk.tryLock(layout.Lock, lockTimeout, ct);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return FSharpResult<Disk.InstallLock, UpdateError>.NewError(UpdateError.NewDisk(e.Message));
            }
            // None means the lock stayed held for the whole wait; the message names the lock file
            // so the user can see what is busy.
            return held == null
                ? FSharpResult<Disk.InstallLock, UpdateError>.NewError(UpdateError.NewDisk(layout.Lock + " is held by another launcher, try again when it has finished"))
                : FSharpResult<Disk.InstallLock, UpdateError>.NewOk(held.Value);
        }

        /// <summary>
        /// Manifest rules taken from Startup.Remove.Rules and passed to Verify.localManifest when
        /// uninstall loads the manifest.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ManifestRules rules
        {
            get
            {
                return Startup.Remove.Rules;
            }
        }

        /// <summary>
        /// Returns the first free full path under builds/.trash, trying counters 0, 1, 2 and so on
        /// after the name and this process's id. It does not create the trash folder, so both
        /// callers create it first; the move that follows is what actually occupies the name.
        /// </summary>
        internal static string trashName(Install.Layout layout, string name)
        {
            int id = Process.GetCurrentProcess().Id;
            return SeqModule.Find(
                AbsencePredicate.Instance,
                SeqModule.InitializeInfinite(
                    new TrashNameCandidates(
                        layout,
                        name,
                        id)));
        }

        /// <summary>
        /// True when dir is a reparse point such as a symbolic link or junction; File.GetAttributes
        /// throws if the path does not exist.
        /// </summary>
        internal static bool isLink(string dir)
        {
            return File.GetAttributes(dir).HasFlag(FileAttributes.ReparsePoint);
        }

        /// <summary>
        /// Moves a whole folder into the trash under "production.&lt;name&gt;" or
        /// "testing.&lt;name&gt;", then deletes it there. Returns true when the delete stopped on an
        /// I/O or access error, leaving the rest in the trash.
        /// </summary>
        internal static bool discard(Install.Layout layout, Channel channel, BuildVersion version, string dir)
        {
            // The trash folder is created first, since trashName only looks for a free name inside
            // it; CreateDirectory does nothing when it already exists.
            Directory.CreateDirectory(
                Path.Combine(
                    Path.Combine(
                        layout.root,
                        "builds"),
                    ".trash"));
            // Builds "production.<version>" or "testing.<version>", so trashed downloads of both
            // channels can share one trash folder without clashing.
            string name = new StringPairCurry(
                PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(
                    new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s.%s")))
                .Invoke(channel.IsProduction ? "production" : "testing").Invoke(version.name);
            string trashed = trashName(layout, name);
            // After this move the staging path is free even if the delete below stops part way; a
            // failing move is not caught here and reaches the handler in uninstall.
            Directory.Move(dir, trashed);
            try
            {
                Disk.deleteTree(trashed);
                return false;
            }
            catch (Exception e)
            {
                // Only I/O and access errors are absorbed and reported as true; anything else is
                // rethrown unchanged.
                if (e is IOException || e is UnauthorizedAccessException)
                {
                    return true;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes from dir every file the manifest lists whose size and SHA-256 still match,
        /// leaving changed or unlisted files in place, and returns true when a matching file had to
        /// be moved to the trash instead of deleted. Manifest paths use '/' and are converted to
        /// the platform separator.
        /// </summary>
        internal static bool sweep(
            Install.Layout layout,
            string dir,
            Manifest manifest,
            FSharpFunc<Verify.Progress, Unit> report)
        {
            // totalBytes is the denominator of every report; finished is shared with each
            // ProgressReporter and holds the sizes of files already handled.
            long totalBytes = manifest.totalBytes;
            FSharpRef<long> finished = new FSharpRef<long>(0L);
            bool leftovers = false;
            // An initial report of 0 out of totalBytes is sent before the first file is hashed, so
            // progress starts at zero even for an empty manifest.
            report.Invoke(new Verify.Progress(0L, totalBytes));
            // Walks the F# list by hand: the empty list's TailOrNull is null, so the loop ends
            // once files reaches it, and an empty manifest skips the loop entirely.
            FSharpList<ManifestFile> files = manifest.files;
            FSharpList<ManifestFile> tailOrNull = files.TailOrNull;
            while (tailOrNull != null)
            {
                ManifestFile file = files.HeadOrDefault;
                string path;
                // A manifest path such as "data/levels/a.pak" is resolved under dir with the
                // platform's separator in place of each '/'.
                path = Path.Combine(dir, file.path.Replace('/', Path.DirectorySeparatorChar));
                FileInfo fileInfo = new FileInfo(path);
                // A new read counter for each file, so in-file progress restarts at zero while
                // finished carries the earlier totals.
                FSharpRef<long> read = new FSharpRef<long>(0L);
                FSharpFunc<long, Unit> onRead = new ProgressReporter(report, totalBytes, finished, read);
                bool matches;
                // The length is checked first, so a file whose size already differs from size is
                // never hashed. A missing file counts as not matching.
                if (fileInfo.Exists && fileInfo.Length == file.size)
                {
                    try
                    {
                        // The comparison is ordinal and case-sensitive, so sha256 must use the same
                        // letter case as the string sha256File returns.
                        matches = string.Equals(Disk.sha256File(path, onRead, CancellationToken.None), file.sha256);
                    }
                    catch (Exception e)
                    {
                        // A file that cannot be read is treated as changed and left in place
                        // instead of failing the whole removal.
                        if (e is IOException || e is UnauthorizedAccessException)
                        {
                            matches = false;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    matches = false;
                }

                // Only files shown to be identical to the manifest entry are removed; anything
                // that differs stays in dir for countKept to report.
                if (matches)
                {
                    try
                    {
                        Disk.deleteName(path);
                    }
                    catch (Exception e)
                    {
                        // When the delete fails, the file is moved into the trash so the leftovers
                        // folder keeps only files that differ; the trash name starts with the
                        // file's own name.
                        if (e is IOException || e is UnauthorizedAccessException)
                        {
                            try
                            {
                                Directory.CreateDirectory(
                                    Path.Combine(
                                        Path.Combine(
                                            layout.root,
                                            "builds"),
                                        ".trash"));
                                File.Move(path, Remove.trashName(layout, Path.GetFileName(path)));
                                leftovers = true;
                            }
                            catch (Exception e2)
                            {
                                // If the move fails too, the error is swallowed, leftovers is not
                                // set and the file remains in dir, where countKept will count it
                                // as kept.
                                if (e2 is IOException || e2 is UnauthorizedAccessException)
                                {
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                // Progress advances by size whether or not the file was read, and replaces any
                // partial in-file count. The final report equals totalBytes when the size values add up to
                // totalBytes.
                finished.contents = finished.contents + file.size;
                report.Invoke(new Verify.Progress(
                        finished.contents,
                        totalBytes));
                files = tailOrNull;
                tailOrNull = files.TailOrNull;
            }
            // True only when at least one matching file went to the trash.
            return leftovers;
        }

        /// <summary>
        /// Removes dir and every folder below it that ends up empty, working bottom-up so a folder
        /// holding only empty folders is removed too. For a file-free tree a/b/c, c goes first,
        /// then b, then a. Reparse-point subfolders are not entered, and since they stay as entries
        /// their parents are never empty.
        /// </summary>
        internal static void pruneEmpty(string dir)
        {
            foreach (string sub in Directory.GetDirectories(dir))
            {
                if (File.GetAttributes(sub).HasFlag(FileAttributes.ReparsePoint))
                {
                }
                else
                {
                    Remove.pruneEmpty(sub);
                }
            }
            // Checked after the children are handled, so it sees the folder as it is once any
            // empty subfolders are gone.
            if (SeqModule.IsEmpty<string>(Directory.EnumerateFileSystemEntries(dir)))
            {
                try
                {
                    Directory.Delete(dir);
                }
                catch (Exception e)
                {
                    // A folder that cannot be deleted is left in place without error; other
                    // exceptions propagate.
                    if (e is IOException || e is UnauthorizedAccessException)
                    {
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the entries left under dir: every file at any depth, plus one for each
        /// reparse-point folder, which is not entered. Empty ordinary folders add nothing. For a
        /// folder with 2 files, a subfolder holding 3 files and one link, the result is 2 + 3 + 1 =
        /// 6.
        /// </summary>
        internal static int countKept(string dir)
        {
            int length = Directory.GetFiles(dir).Length;
            string[] directories = Directory.GetDirectories(dir);
            if (directories == null)
            {
                throw new ArgumentNullException("array");
            }
            int inFolders = 0;
            for (int i = 0; i < directories.Length; i++)
            {
                string sub = directories[i];
                int inSub;
                if (File.GetAttributes(sub).HasFlag(FileAttributes.ReparsePoint))
                {
                    inSub = 1;
                }
                else
                {
                    inSub = Remove.countKept(sub);
                }

                // checked makes the running sum throw OverflowException instead of wrapping.
                inFolders = checked(inFolders + inSub);
            }
            return length + inFolders;
        }

        /// <summary>
        /// Removes the installed files of one version and returns whether anything went to the
        /// trash plus the Kept record for any user files left. The version folder is first renamed
        /// to a free leftovers name, so the version's own name is freed at once and every later
        /// step works inside the renamed folder.
        /// </summary>
        internal static Tuple<bool, FSharpOption<Kept>> removeBuild(
            Install.Layout layout,
            Channel channel,
            BuildVersion version,
            Manifest manifest,
            FSharpFunc<Verify.Progress, Unit> report)
        {
            string name = Remove.leftoversName(
                layout,
                channel,
                version);
            string leftoversDir = Path.Combine(
                layout.Channel(channel),
                name);
            string sourceDirName = Path.Combine(
                layout.Channel(channel),
                version.name);
            try
            {
                // When the rename fails with an I/O or access error, nothing has been deleted yet;
                // the error is rethrown as an IOException whose message names the folder and whose
                // inner exception is the original.
                Directory.Move(sourceDirName, leftoversDir);
            }
            catch (Exception e)
            {
                if (e is IOException || e is UnauthorizedAccessException)
                {
                    FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(
                        new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>(
                            "%s is in use, close the game or the launcher started from it: %s"));
                    throw new IOException(
                            FSharpFunc<string, string>.InvokeFast<string>(
                                new StringPairWrapper(format),
                                sourceDirName,
                                e.Message),
                            e);
                }
                else
                {
                    throw;
                }
            }
            bool leftInTrash = sweep(
                layout,
                leftoversDir,
                manifest,
                report);
            // pruneEmpty may delete the leftovers folder itself when the sweep removed everything,
            // which is why its existence is checked before counting.
            Remove.pruneEmpty(leftoversDir);
            int keptFiles;
            if (Directory.Exists(leftoversDir))
            {
                keptFiles = Remove.countKept(leftoversDir);
            }
            else
            {
                keptFiles = 0;
            }

            FSharpOption<Kept> kept;
            // kept stays None when nothing is left, so a complete removal reports no leftovers
            // folder.
            if (keptFiles > 0)
            {
                string channelDir;
                if (channel.IsProduction)
                {
                    channelDir = "production";
                }
                else
                {
                    channelDir = "testing";
                }

                // The reported path is relative and built from "builds", the channel word and the
                // leftovers name, for example builds/production/1.4.leftovers.
                kept = FSharpOption<Kept>.Some(
                    new Kept(
                        Path.Combine(
                            "builds",
                            channelDir,
                            name),
                        keptFiles));
            }
            else
            {
                kept = null;
            }
            return new Tuple<bool, FSharpOption<Kept>>(leftInTrash, kept);
        }

        /// <summary>
        /// Uninstalls a version under the install lock: an installed build through removeBuild,
        /// then its manifest, signature and broken mark; an unfinished download through discard.
        /// The manifest must load, since it tells the build's files from the user's.
        /// </summary>
        public static FSharpResult<Removed, UpdateError> uninstall(
            Install.Layout layout,
            FSharpList<Minisign.PublicKey> keys,
            Channel channel,
            BuildVersion version,
            FSharpFunc<Verify.Progress, Unit> report)
        {
            try
            {
                // A lock error is returned as it is, before any folder is touched.
                FSharpResult<Disk.InstallLock, UpdateError> held = takeLock(layout, CancellationToken.None);
                if (held.IsError)
                {
                    return FSharpResult<Removed, UpdateError>.NewError(held.ErrorValue);
                }
                // The using block releases the lock on every exit, including the early return
                // after a manifest error and any exception.
                using (held.ResultValue)
                {
                    // installed is fixed here from the channel's installed set; the staging check
                    // below is independent, so one call can handle both an installed build and an
                    // unfinished download of the same version.
                    bool installed = SetModule.Contains(version, Install.installed(layout, channel));
                    bool leftInTrash = false;
                    FSharpOption<Kept> kept = null;
                    if (installed)
                    {
                        // The manifest is loaded and checked against keys before anything is
                        // moved, so a manifest error leaves the build fully in place.
                        FSharpResult<Manifest, UpdateError> manifest = Verify.localManifest(layout, keys, rules, channel, version);
                        if (manifest.IsError)
                        {
                            return FSharpResult<Removed, UpdateError>.NewError(manifest.ErrorValue);
                        }
                        Tuple<bool, FSharpOption<Kept>> removed = removeBuild(layout, channel, version, manifest.ResultValue, report);
                        leftInTrash = removed.Item1;
                        kept = removed.Item2;
                        string path = layout.Manifest(channel, version);
                        // Once the build folder is handled, the manifest, its .minisig signature
                        // and the broken mark are each deleted when present; a missing one is
                        // skipped.
                        foreach (string sidecar in new[] { path, path + ".minisig", layout.BrokenMark(channel, version) })
                        {
                            if (File.Exists(sidecar))
                            {
                                Disk.deleteName(sidecar);
                            }
                        }
                    }
                    string staging = layout.StagingBuild(channel, version);
                    bool incomplete = Directory.Exists(staging);
                    if (incomplete)
                    {
                        // discard stands before the || so it always runs, and its result is
                        // combined with the one from sweep.
                        leftInTrash = discard(layout, channel, version, staging) || leftInTrash;
                    }
                    // When the version was neither installed nor staged, the result is Ok with
                    // every flag false and no Kept.
                    return FSharpResult<Removed, UpdateError>.NewOk(new Removed(installed, incomplete, leftInTrash, kept));
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Any I/O or access failure from the steps above, including the in-use error from
                // removeBuild, becomes a Disk error carrying the exception's message.
                return FSharpResult<Removed, UpdateError>.NewError(UpdateError.NewDisk(e.Message));
            }
        }
    }
}
