/*
 * Defines a fixed field-by-field ordering for manifest, index-version and index records, and
 * builds static tables of text patterns and reserved path parts. Each compare method checks fields
 * in a set order and returns the first nonzero result, so a later field only matters when every
 * earlier one ties. The WithComparer variants pass a caller-supplied IComparer into the nested
 * comparisons, while the plain variants use the F# GenericComparer. The static constructors fill
 * the readonly tables once, before either class is first used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.FSharp.Core;

namespace Dramelin.Support {
    internal static partial class ManifestComparers {
        /// <summary>
        /// One-element list holding "dramelin.exe", built in the static constructor.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Microsoft.FSharp.Collections.FSharpList<string> ExecutableNames;

        /// <summary>
        /// Shared rules value, built once in the static constructor with a false argument.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Dramelin.Launcher.ManifestRules DefaultRules;

        /// <summary>
        /// The static constructor does not assign this counter, so it starts at zero.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int Sequence;

        /// <summary>
        /// Anchored with \A and \z, so the whole string must match and a trailing newline is
        /// rejected. Group 1 captures the date and whole-second time, and group 2 captures the
        /// optional fraction with its dot.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::System.Text.RegularExpressions.Regex FractionalTimestampPattern;

        /// <summary>
        /// Same shape as FractionalTimestampPattern but with no fractional seconds, so input
        /// carrying a fraction fails here.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::System.Text.RegularExpressions.Regex TimestampPattern;

        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::System.Text.RegularExpressions.Regex MirrorNamePattern;

        /// <summary>
        /// Runs once before first use. It assigns every readonly field except Sequence.
        /// </summary>
        static ManifestComparers() {
            // Only the digit layout is checked, not whether month, hour or other fields are in
            // range. The fraction takes one to nine digits, and the string must end in an
            // uppercase Z.
            FractionalTimestampPattern = new global::System.Text.RegularExpressions.Regex("\\A([0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2})(\\.[0-9]{1,9})?Z\\z", global::System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            TimestampPattern = new global::System.Text.RegularExpressions.Regex("\\A[0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2}Z\\z", global::System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            ExecutableNames = global::Microsoft.FSharp.Collections.FSharpList<string>.Cons("dramelin.exe", global::Microsoft.FSharp.Collections.FSharpList<string>.Empty);
            DefaultRules = new global::Dramelin.Launcher.ManifestRules(false);
            // Mirror names are lowercase ASCII letters, digits and hyphens, one to 32 characters;
            // an empty string or any uppercase letter does not match.
            MirrorNamePattern = new global::System.Text.RegularExpressions.Regex("\\A[a-z0-9-]{1,32}\\z", global::System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Any positive n is returned unchanged without reading either manifest. Zero or a negative
        /// n is ignored, and fields are compared in the order version, releasedAt, totalBytes,
        /// files. unitVar is not read.
        /// </summary>
        internal static int CompareManifests(global::Dramelin.Launcher.Manifest @this, global::Dramelin.Launcher.Manifest obj, int n, global::Microsoft.FSharp.Core.Unit unitVar) {
            if (n > 0)
            { return n; }
            int a;
            var b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            global::Dramelin.Launcher.BuildVersion c = @this.version;
            global::Dramelin.Launcher.BuildVersion d = obj.version;
            a = c.CompareTo(d, b);
            if (a < 0)
            { return a; }
            if (a > 0)
            { return a; }
            // Under F# structural comparison of options, None sorts before any Some, so a manifest
            // with no release time comes first when versions tie.
            int e = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::System.DateTime>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.releasedAt, obj.releasedAt);
            if (e < 0)
            { return e; }
            if (e > 0)
            { return e; }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int f;
            long g = @this.totalBytes;
            long h = obj.totalBytes;
            // Subtracting the two booleans yields -1, 0 or 1 with no risk of overflow, which a
            // plain g - h could hit. For example, g = 5 and h = 9 give 0 - 1 = -1.
            f = (g > h ? 1 : 0) - (g < h ? 1 : 0);
            if (f < 0)
            { return f; }
            if (f > 0)
            { return f; }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            global::Microsoft.FSharp.Collections.FSharpList<global::Dramelin.Launcher.ManifestFile> i = @this.files;
            global::Microsoft.FSharp.Collections.FSharpList<global::Dramelin.Launcher.ManifestFile> j = obj.files;
            // Lists compare element by element, and when one list is a prefix of the other, the
            // shorter one sorts first.
            return i.CompareTo(j, b);
        }

        /// <summary>
        /// Uses the same field order as CompareManifests, but comp reaches version, releasedAt and
        /// files. totalBytes still uses a direct long comparison, so comp never affects it.
        /// </summary>
        internal static int CompareManifestsWithComparer(global::System.Collections.IComparer comp, global::Dramelin.Launcher.Manifest @this, global::Dramelin.Launcher.Manifest obj, int n, global::Microsoft.FSharp.Core.Unit unitVar) {
            if (n > 0)
            { return n; }
            int a;
            global::Dramelin.Launcher.BuildVersion b = @this.version;
            global::Dramelin.Launcher.BuildVersion c = obj.version;
            a = b.CompareTo(c, comp);
            if (a < 0)
            {
                return a;
            }

            if (a > 0)
            {
                return a;
            }

            int d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::System.DateTime>>(comp, @this.releasedAt, obj.releasedAt);
            if (d < 0)
            {
                return d;
            }

            if (d > 0)
            {
                return d;
            }

            int e;
            long f = @this.totalBytes;
            long g = obj.totalBytes;
            // Sign trick as in CompareManifests: -1, 0 or 1, free of overflow.
            e = (f > g ? 1 : 0) - (f < g ? 1 : 0);
            if (e < 0)
            {
                return e;
            }

            if (e > 0)
            {
                return e;
            }

            global::Microsoft.FSharp.Collections.FSharpList<global::Dramelin.Launcher.ManifestFile> h = @this.files;
            global::Microsoft.FSharp.Collections.FSharpList<global::Dramelin.Launcher.ManifestFile> i = obj.files;
            return h.CompareTo(i, comp);
        }

        /// <summary>
        /// Field order is version, releasedAt, manifestPath, changelogs, then totalSize. Unlike
        /// CompareManifests, it has no leading result parameter.
        /// </summary>
        internal static int CompareIndexVersions(global::Dramelin.Launcher.IndexVersion @this, global::Dramelin.Launcher.IndexVersion obj, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            var b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            global::Dramelin.Launcher.BuildVersion c = @this.version;
            global::Dramelin.Launcher.BuildVersion d = obj.version;
            a = c.CompareTo(d, b);
            if (a < 0)
            { return a; }
            if (a > 0)
            { return a; }
            int e = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::System.DateTime>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.releasedAt, obj.releasedAt);
            if (e < 0)
            { return e; }
            if (e > 0)
            { return e; }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            // Ordinal comparison by UTF-16 code unit is case-sensitive and ignores culture, so "B"
            // sorts before "a". A null path sorts before any non-null one.
            int f = global::System.String.CompareOrdinal(@this.manifestPath, obj.manifestPath);
            if (f < 0)
            { return f; }
            if (f > 0)
            { return f; }
            // Structural comparison of the locale-to-text maps, reached only when version, release
            // time and path all tie.
            int g = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<global::Dramelin.Launcher.Locale, string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.changelogs, obj.changelogs);
            if (g < 0)
            { return g; }
            if (g > 0)
            { return g; }
            // A missing total size (None) sorts before any known size.
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<long>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.totalSize, obj.totalSize);
        }

        /// <summary>
        /// comp reaches version, releasedAt, changelogs and totalSize, but manifestPath is always
        /// compared ordinally whatever comp does.
        /// </summary>
        internal static int CompareIndexVersionsWithComparer(global::System.Collections.IComparer comp, global::Dramelin.Launcher.IndexVersion @this, global::Dramelin.Launcher.IndexVersion obj, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            global::Dramelin.Launcher.BuildVersion b = @this.version;
            global::Dramelin.Launcher.BuildVersion c = obj.version;
            a = b.CompareTo(c, comp);
            if (a < 0)
            { return a; }
            if (a > 0)
            { return a; }
            int d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::System.DateTime>>(comp, @this.releasedAt, obj.releasedAt);
            if (d < 0)
            {
                return d;
            }

            if (d > 0)
            {
                return d;
            }

            int e = global::System.String.CompareOrdinal(@this.manifestPath, obj.manifestPath);
            if (e < 0)
            {
                return e;
            }

            if (e > 0)
            {
                return e;
            }

            int f = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<global::Dramelin.Launcher.Locale, string>>(comp, @this.changelogs, obj.changelogs);
            if (f < 0)
            {
                return f;
            }

            if (f > 0)
            {
                return f;
            }

            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<long>>(comp, @this.totalSize, obj.totalSize);
        }

        /// <summary>
        /// Field order is channel, publishedAt, latest, then versions. A null obj is not read at
        /// all.
        /// </summary>
        internal static int CompareIndexes(global::Dramelin.Launcher.Index @this, global::Dramelin.Launcher.Index obj, global::Microsoft.FSharp.Core.Unit unitVar) {
            if (obj != null) {
                int a;
                var b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                global::Dramelin.Launcher.Channel c = @this.channel;
                global::Dramelin.Launcher.Channel d = obj.channel;
                a = c.CompareTo(d, b);
                if (a < 0)
                { return a; }
                if (a > 0)
                { return a; }
                b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                // publishedAt is a string here, so it is ordered by character codes rather than
                // parsed as a time.
                int e = global::System.String.CompareOrdinal(@this.publishedAt, obj.publishedAt);
                if (e < 0)
                { return e; }
                if (e > 0)
                { return e; }
                b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                int f;
                global::Dramelin.Launcher.BuildVersion g = @this.latest;
                global::Dramelin.Launcher.BuildVersion h = obj.latest;
                // latest is compared only after channel and publication text tie.
                f = g.CompareTo(h, b);
                if (f < 0)
                { return f; }
                if (f > 0)
                { return f; }
                b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                global::Microsoft.FSharp.Collections.FSharpList<global::Dramelin.Launcher.IndexVersion> i = @this.versions;
                global::Microsoft.FSharp.Collections.FSharpList<global::Dramelin.Launcher.IndexVersion> j = obj.versions;
                // The version lists compare element-wise through CompareIndexVersions-style
                // ordering, and a list that is a prefix of the other sorts first.
                return i.CompareTo(j, b);
            }
            // Reached only when obj is null, so any index sorts after a null one.
            return 1;
        }
    }
}

// Relative install-path safety: characters and device names that a path
// component may not use.
namespace Dramelin.Launcher.Startup {
    /// <summary>
    /// Builds two readonly sets once in the static constructor: characters a path component may not
    /// contain, and names it may not take.
    /// </summary>
    internal static class BuildPath {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Microsoft.FSharp.Collections.FSharpSet<char> ReservedChars;

        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Microsoft.FSharp.Collections.FSharpSet<string> ReservedNames;

        /// <summary>
        /// Not assigned in the static constructor, so it starts at zero.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int Position;

        static BuildPath() {
            // Characters forbidden in a path component.
            ReservedChars = new global::Microsoft.FSharp.Collections.FSharpSet<char>(global::Microsoft.FSharp.Collections.FSharpList<char>.Cons('<', global::Microsoft.FSharp.Collections.FSharpList<char>.Cons('>', global::Microsoft.FSharp.Collections.FSharpList<char>.Cons(':', global::Microsoft.FSharp.Collections.FSharpList<char>.Cons('\"', global::Microsoft.FSharp.Collections.FSharpList<char>.Cons('|', global::Microsoft.FSharp.Collections.FSharpList<char>.Cons('?', global::Microsoft.FSharp.Collections.FSharpList<char>.Cons('*', global::Microsoft.FSharp.Collections.FSharpList<char>.Cons('\\', global::Microsoft.FSharp.Collections.FSharpList<char>.Empty)))))))));

            // Reserved device names: con, prn, aux, nul, com1-com9, lpt1-lpt9.
            var deviceNames = global::Microsoft.FSharp.Collections.FSharpList<string>.Cons("con", global::Microsoft.FSharp.Collections.FSharpList<string>.Cons("prn", global::Microsoft.FSharp.Collections.FSharpList<string>.Cons("aux", global::Microsoft.FSharp.Collections.FSharpList<string>.Cons("nul", global::Microsoft.FSharp.Collections.FSharpList<string>.Empty))));
            // Collects com1 through com9 in order. Invariant culture keeps the digit text the same
            // whatever the current culture is.
            global::Microsoft.FSharp.Core.CompilerServices.ListCollector<string> comNames = default;
            for (int number = 1; number <= 9; number++) {
                comNames.Add("com" + number.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }
            global::Microsoft.FSharp.Core.CompilerServices.ListCollector<string> lptNames = default;
            for (int number = 1; number <= 9; number++) {
                lptNames.Add("lpt" + number.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }
            // The set holds 4 + 9 + 9 = 22 names, all lowercase. String lookup in an F# set is
            // ordinal, so only lowercase input matches an entry.
            ReservedNames = new global::Microsoft.FSharp.Collections.FSharpSet<string>(global::Microsoft.FSharp.Core.Operators.op_Append<string>(deviceNames, global::Microsoft.FSharp.Core.Operators.op_Append<string>(comNames.Close(), lptNames.Close())));
        }
    }
}
