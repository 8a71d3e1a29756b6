/*
 * Models a launcher's build list: a five-case build state, one row per build version, and a list
 * that carries the rows with the index's latest version, the newest installed version and a
 * lagging flag. merge builds that list from an optional index and three version sets (installed,
 * incomplete, broken). It gives each version a state, sorts the rows newest first, and marks the
 * index's latest build as new when it is ahead of every installed build. The text helpers turn a
 * row into a label, and New replaces the state label on such a row. Each type gets structural
 * equality, ordering and hashing over its fields in declared order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    public static class Builds
    {
        /// <summary>
        /// One of five cases, each held as a single shared instance in the static fields below, so
        /// the tag alone decides equality, hashing and ordering.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class BuildState : IEquatable<BuildState>, IStructuralEquatable, IComparable<BuildState>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case number from Tags, and also the sort key: Installed (0) sorts before Broken (1),
            /// then Incomplete, Available and LocalOnly (4).
            /// </summary>
            internal readonly int _tag;

            public static BuildState Installed
            {
                get => _unique_Installed;
            }

            public bool IsInstalled
            {
                get => _tag == Tags.Installed;
            }

            public static BuildState Broken
            {
                get => _unique_Broken;
            }

            public bool IsBroken
            {
                get => _tag == Tags.Broken;
            }

            public static BuildState Incomplete
            {
                get => _unique_Incomplete;
            }

            public bool IsIncomplete
            {
                get => _tag == Tags.Incomplete;
            }

            public static BuildState Available
            {
                get => _unique_Available;
            }

            public bool IsAvailable
            {
                get => _tag == Tags.Available;
            }

            public static BuildState LocalOnly
            {
                get => _unique_LocalOnly;
            }

            public bool IsLocalOnly
            {
                get => _tag == Tags.LocalOnly;
            }

            /// <summary>
            /// Internal, so code outside the assembly can only reach the five shared instances
            /// through the static properties.
            /// </summary>
            internal BuildState(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                get => _tag;
            }

            internal readonly static BuildState _unique_Installed = new BuildState(Tags.Installed);

            internal readonly static BuildState _unique_Broken = new BuildState(Tags.Broken);

            internal readonly static BuildState _unique_Incomplete = new BuildState(Tags.Incomplete);

            internal readonly static BuildState _unique_Available = new BuildState(Tags.Available);

            internal readonly static BuildState _unique_LocalOnly = new BuildState(Tags.LocalOnly);

            internal object __DebugDisplay()
            {
                // Backs the DebuggerDisplay attribute on the class, formatting this value with F#
                // structured printing.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<BuildState, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<BuildState, string>, Unit, string, string, BuildState>("%+A")).Invoke(this);
            }

            public int CompareTo(BuildState obj)
            {
                if (obj == null) return 1;
                // Tags run from 0 to 4, so the difference can't overflow. For example, Broken (1)
                // against Available (3) gives -2. A null argument returns 1, so null sorts below
                // every case.
                return _tag - obj._tag;
            }

            public int CompareTo(object obj)
            {
                // A non-BuildState argument throws InvalidCastException. A null argument passes
                // the cast and compares as above.
                return CompareTo((BuildState)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The comparer is ignored, because the tag needs no custom comparison.
                return CompareTo((BuildState)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // The hash is just the tag, so equal cases hash alike whatever comparer is passed.
                return _tag;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(BuildState obj, IEqualityComparer comp)
            {
                return obj != null && _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is BuildState other && Equals(other, comp);
            }

            public bool Equals(BuildState obj)
            {
                return obj != null && _tag == obj._tag;
            }

            public override bool Equals(object obj)
            {
                return obj is BuildState other && Equals(other);
            }

            /// <summary>
            /// Case numbers used by the Is* properties, by the shared instances and by
            /// BuildStateModule.text. Their numeric order is the order in which states sort.
            /// </summary>
            public static class Tags
            {
                public const int Installed = 0;
                public const int Broken = 1;
                public const int Incomplete = 2;
                public const int Available = 3;
                public const int LocalOnly = 4;
            }
        }
        public static class BuildStateModule
        {
            public static string text(BuildState state)
            {
                // The default arm covers LocalOnly and any tag outside Tags, so every state gets a
                // label.
                return state.Tag switch
                {
                    BuildState.Tags.Installed => "Installed",
                    BuildState.Tags.Broken => "Broken",
                    BuildState.Tags.Incomplete => "Incomplete",
                    BuildState.Tags.Available => "Available",
                    _ => "Local only"
                };
            }
        }
        /// <summary>
        /// One line of the build list: a version, its state, the index entry for it if the index
        /// has one, and whether it is the new latest build.
        /// </summary>
        [Serializable]
        public sealed class BuildRow : IEquatable<BuildRow>, IStructuralEquatable, IComparable<BuildRow>, IComparable, IStructuralComparable
        {
            internal BuildVersion buildVersion;
            internal BuildState buildState;
            /// <summary>
            /// None when the index does not list this version, which includes every row when no
            /// index was given.
            /// </summary>
            internal FSharpOption<IndexVersion> indexEntry;
            /// <summary>
            /// merge sets this only on the row equal to the index's latest version, and only while
            /// the list lags. stateText then shows New for that row.
            /// </summary>
            internal bool newFlag;

            public BuildVersion Version => buildVersion;
            public BuildState State => buildState;
            public FSharpOption<IndexVersion> Entry => indexEntry;
            public bool IsNew => newFlag;

            public BuildRow(BuildVersion version, BuildState state, FSharpOption<IndexVersion> entry, bool isNew)
            {
                buildVersion = version;
                buildState = state;
                indexEntry = entry;
                newFlag = isNew;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<BuildRow, string>, Unit, string, string, BuildRow>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by version, then state tag, then index entry, then the flag. F# option
            /// comparison puts None before Some.
            /// </summary>
            private int CompareWith(BuildRow obj, IComparer comp)
            {
                if (obj == null) return 1;

                int result = buildVersion.CompareTo(obj.buildVersion, comp);
                if (result != 0) return result;

                result = buildState.CompareTo(obj.buildState, comp);
                if (result != 0) return result;

                result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, indexEntry, obj.indexEntry);
                if (result != 0) return result;

                // Gives -1, 0 or 1, with false sorting before true.
                return (newFlag ? 1 : 0) - (obj.newFlag ? 1 : 0);
            }

            public int CompareTo(BuildRow obj)
            {
                return CompareWith(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((BuildRow)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareWith((BuildRow)obj, comp);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // Folds the fields in reverse of declared order. Each step adds the constant, the
                // field's hash and two shifted copies of the running hash, and the int arithmetic
                // wraps on overflow.
                hash = -1640531527 + ((newFlag ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, indexEntry) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (buildState.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (buildVersion.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(BuildRow obj, IEqualityComparer comp)
            {
                return obj != null
                    && buildVersion.Equals(obj.buildVersion, comp)
                    && buildState.Equals(obj.buildState, comp)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, indexEntry, obj.indexEntry)
                    && newFlag == obj.newFlag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is BuildRow other && Equals(other, comp);
            }

            public bool Equals(BuildRow obj)
            {
                // Runs the same field checks as the comparer overload, using each field's default
                // equality.
                return obj != null
                    && buildVersion.Equals(obj.buildVersion)
                    && buildState.Equals(obj.buildState)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(indexEntry, obj.indexEntry)
                    && newFlag == obj.newFlag;
            }

            public override bool Equals(object obj)
            {
                return obj is BuildRow other && Equals(other);
            }
        }
        /// <summary>
        /// Result of merge: the rows sorted newest first, together with the summary values that
        /// decided their states and flags.
        /// </summary>
        [Serializable]
        public sealed class BuildList : IEquatable<BuildList>, IStructuralEquatable, IComparable<BuildList>, IComparable, IStructuralComparable
        {
            internal FSharpList<BuildRow> rowItems;
            /// <summary>
            /// The index's latest version, or None when there was no index.
            /// </summary>
            internal FSharpOption<BuildVersion> latestBuild;
            /// <summary>
            /// Highest version in the installed set, or None when nothing is installed.
            /// </summary>
            internal FSharpOption<BuildVersion> newestInstalledBuild;
            /// <summary>
            /// True only when both versions above are present and the latest is strictly greater.
            /// </summary>
            internal bool isLagging;

            public FSharpList<BuildRow> Rows => rowItems;
            public FSharpOption<BuildVersion> Latest => latestBuild;
            public FSharpOption<BuildVersion> NewestInstalled => newestInstalledBuild;
            public bool Lagging => isLagging;

            public BuildList(FSharpList<BuildRow> rows, FSharpOption<BuildVersion> latest, FSharpOption<BuildVersion> newestInstalled, bool lagging)
            {
                rowItems = rows;
                latestBuild = latest;
                newestInstalledBuild = newestInstalled;
                isLagging = lagging;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<BuildList, string>, Unit, string, string, BuildList>("%+A")).Invoke(this);
            }

            private int CompareWith(BuildList obj, IComparer comp)
            {
                if (obj == null) return 1;

                // F# list comparison goes element by element, and a shorter list that is a prefix
                // of the other sorts first.
                int result = rowItems.CompareTo((object)obj.rowItems, comp);
                if (result != 0) return result;

                result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, latestBuild, obj.latestBuild);
                if (result != 0) return result;

                result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, newestInstalledBuild, obj.newestInstalledBuild);
                if (result != 0) return result;

                return (isLagging ? 1 : 0) - (obj.isLagging ? 1 : 0);
            }

            public int CompareTo(BuildList obj)
            {
                return CompareWith(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((BuildList)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareWith((BuildList)obj, comp);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // Same fold as BuildRow's hash, from the flag back to the rows.
                hash = -1640531527 + ((isLagging ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, newestInstalledBuild) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, latestBuild) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (rowItems.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(BuildList obj, IEqualityComparer comp)
            {
                return obj != null
                    && rowItems.Equals((object)obj.rowItems, comp)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, latestBuild, obj.latestBuild)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, newestInstalledBuild, obj.newestInstalledBuild)
                    && isLagging == obj.isLagging;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is BuildList other && Equals(other, comp);
            }

            public bool Equals(BuildList obj)
            {
                return obj != null
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(rowItems, obj.rowItems)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(latestBuild, obj.latestBuild)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(newestInstalledBuild, obj.newestInstalledBuild)
                    && isLagging == obj.isLagging;
            }

            public override bool Equals(object obj)
            {
                return obj is BuildList other && Equals(other);
            }
        }
        /// <summary>
        /// Pairs an index entry with its own version so merge can build a version-to-entry map. One
        /// shared Instance serves every call.
        /// </summary>
        [Serializable]
        internal sealed class IndexVersionPairer : FSharpFunc<IndexVersion, Tuple<BuildVersion, IndexVersion>>
        {
            internal IndexVersionPairer()
            {
            }

            public override Tuple<BuildVersion, IndexVersion> Invoke(IndexVersion entry)
            {
                return new Tuple<BuildVersion, IndexVersion>(entry.Version, entry);
            }

            internal static readonly IndexVersionPairer Instance = new IndexVersionPairer();
        }
        /// <summary>
        /// Swaps the arguments so that SortWith puts the highest BuildVersion first.
        /// </summary>
        [Serializable]
        internal sealed class BuildVersionDescendingComparer : OptimizedClosures.FSharpFunc<BuildVersion, BuildVersion, int>
        {
            internal BuildVersionDescendingComparer()
            {
            }

            public override int Invoke(BuildVersion left, BuildVersion right)
            {
                return right.CompareTo(left);
            }

            internal static readonly BuildVersionDescendingComparer Instance = new BuildVersionDescendingComparer();
        }
        /// <summary>
        /// The rows of the build list, newest first: every version the index lists or the disk
        /// holds. Broken wins over Installed; an installed build the index does not list is
        /// LocalOnly. The list lags when the index's latest build is newer than the newest
        /// installed one, and that row is new.
        /// </summary>
        public static BuildList merge(FSharpOption<Index> index, FSharpSet<BuildVersion> installed, FSharpSet<BuildVersion> incomplete, FSharpSet<BuildVersion> broken)
        {
            // F# represents None as null, so with no index there are no pairs and the lookup map
            // below is empty.
            FSharpList<Tuple<BuildVersion, IndexVersion>> pairs = index == null
                ? FSharpList<Tuple<BuildVersion, IndexVersion>>.Empty
                : ListModule.Map(IndexVersionPairer.Instance, index.Value.versions);
            // Map.ofList adds the pairs in order, so if the index lists a version twice, the later
            // entry wins.
            FSharpMap<BuildVersion, IndexVersion> entries = MapModule.OfList(pairs);
            FSharpOption<BuildVersion> latest = index == null ? null : FSharpOption<BuildVersion>.Some(index.Value.latest);
            // MaximumElement is read only for a non-empty set, since the set has no maximum
            // otherwise.
            FSharpOption<BuildVersion> newestInstalled = installed.IsEmpty ? null : FSharpOption<BuildVersion>.Some(installed.MaximumElement);
            // For example, latest v3 against newest installed v2 lags. Latest v2 against installed
            // v2 does not, and neither does any case where one side is None.
            bool lagging = latest != null && newestInstalled != null && latest.Value.CompareTo(newestInstalled.Value) > 0;
            // The row versions are the index's versions plus the installed and incomplete sets.
            // The broken set only changes the state of versions already gathered and adds no rows
            // of its own.
            FSharpSet<BuildVersion> versions = SetModule.Union(
                SetModule.OfList(ListModule.Map(FSharpFunc<Tuple<BuildVersion, IndexVersion>, BuildVersion>.FromConverter(p => p.Item1), pairs)),
                SetModule.Union(installed, incomplete));
            // Example with v1 < v2 < v3: the index lists v2 and v3 with latest v3, installed is
            // {v1, v2}, and the other sets are empty. Rows come out as v3 Available and new, v2
            // Installed, v1 LocalOnly.
            FSharpList<BuildRow> rows = ListModule.Map(FSharpFunc<BuildVersion, BuildRow>.FromConverter(v =>
            {
                // None here is what turns an installed version into LocalOnly below.
                FSharpOption<IndexVersion> entry = MapModule.TryFind(v, entries);
                // The checks run in order, so Broken wins over Installed and Incomplete, and an
                // installed version wins over an incomplete one. A version found in none of the
                // sets can only come from the index, so it is Available.
                BuildState state = broken.Contains(v) ? BuildState.Broken
                    : installed.Contains(v) ? (entry != null ? BuildState.Installed : BuildState.LocalOnly)
                    : incomplete.Contains(v) ? BuildState.Incomplete
                    : BuildState.Available;
                // latest.Value is read only when lagging is true, which already requires latest to
                // be Some. If the latest version has no row, no row is flagged.
                return new BuildRow(v, state, entry, lagging && v.CompareTo(latest.Value) == 0);
            }), ListModule.SortWith(BuildVersionDescendingComparer.Instance, SetModule.ToList(versions)));
            // The list also carries the values used to decide the states, so callers can show the
            // latest and installed versions without scanning the rows.
            return new BuildList(rows, latest, newestInstalled, lagging);
        }
        public static class BuildRowModule
        {
            /// <summary>
            /// Gives the display label for a row. The new flag takes precedence, so the index's
            /// latest row reads New while the list lags, and every other row shows its state's
            /// text.
            /// </summary>
            public static string stateText(BuildRow row)
            {
                if (row.newFlag) return "New";
                return BuildStateModule.text(row.buildState);
            }
        }
    }
}
