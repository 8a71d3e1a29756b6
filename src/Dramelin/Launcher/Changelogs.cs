/*
 * Decides which changelog text to show for a build and keeps changelog files on disk beside
 * installed builds. fetch downloads each changelog the index entry lists, trying mirrors through
 * FetchChangelogFunc. It writes each successful download atomically, then calls readLocal.
 * readLocal reads one file per known locale through ChangelogReader and leaves out locales whose
 * file cannot be read. choose turns such a locale-to-text map into a Shown value: the wanted text,
 * another locale's text marked as a fallback, or one of two cases with no text.
 */
namespace Dramelin.Launcher;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using global::Microsoft.FSharp.Collections;
using global::Microsoft.FSharp.Control;
using global::Microsoft.FSharp.Core;
using global::System.Runtime.InteropServices;
using Tuple = global::System.Tuple;
using Unit = Microsoft.FSharp.Core.Unit;

public static class Changelogs
{
    /// <summary>
    /// Any locale whose IsRu is false maps to English, so only two names can come back.
    /// </summary>
    public static string languageName(Locale locale)
    {
        return locale.IsRu ? "Russian" : "English";
    }

    /// <summary>
    /// Blank or whitespace-only texts are dropped first, so they never count as written. The
    /// fallback is the first locale in LocaleModule.all order that has text. Example: wanted is
    /// Russian, Russian is blank and English has text, so the result is Text(English, that text,
    /// Some Russian).
    /// </summary>
    public static Changelogs.Shown
    choose(FSharpMap<Locale, string> texts, Locale wanted, bool declared)
    {
        FSharpMap<Locale, string> written = MapModule.Filter<Locale, string>(NonBlankTextFilter.Instance, texts);
        FSharpOption<string> text = written.TryFind(wanted);
        // A null option means the wanted locale has no non-blank text. The emptiness test uses the
        // unfiltered texts, so when declared is true but every entry is blank, the result is
        // NoChangelog rather than NotAvailable.
        return text != null ? Shown.NewText(wanted, text.Value, null) :
            (
                ListModule.TryFind(new WrittenLocaleFilter(written), LocaleModule.all) is {} locale
                ? Shown.NewText(locale.Value, written[locale.Value], FSharpOption<Locale>.Some(wanted))
                : declared && texts.IsEmpty
                ? Shown.NotAvailable
                : Shown.NoChangelog
            );
    }

    /// <summary>
    /// Locales come from LocaleModule.all, not from an index listing, so a kept file for any known
    /// locale is read. A missing folder or file raises an IOException subclass, which
    /// ChangelogReader turns into None, so that locale is simply absent from the map.
    /// </summary>
    public static FSharpMap<Locale, string> readLocal(Install.Layout layout, Channel channel, BuildVersion version) =>
        MapModule.OfList<Locale, string>(ListModule.Choose(new ChangelogReader(layout, channel, version), LocaleModule.all));

    /// <summary>
    /// Fetches the changelogs the index lists for a build, each from the first mirror that gives
    /// it, keeps them beside the build (Layout.Changelog), and reads back what is kept. A changelog
    /// no mirror gives keeps whatever copy is already there.
    /// </summary>
    public static async Task<FSharpMap<Locale, string>> fetch(Mirror.MirrorClient client, Install.Layout layout, Channel channel, IndexVersion entry, FSharpList<MirrorEntry> mirrors, CancellationToken ct)
    {
        foreach (KeyValuePair<Locale, string> log in entry.Changelogs)
        {
            // A failure result is dropped here without raising, so one changelog that no mirror
            // gives does not stop the others.
            FSharpResult<Tuple<byte[], string>, UpdateError> got = await Download.firstOk(new FetchChangelogFunc(client, channel, ct, log.Value), mirrors);
            if (got.IsOk)
            {
                // CreateDirectory does nothing when the folder already exists. Only the bytes in
                // Item1 are written; the string in Item2 is not used here.
                Directory.CreateDirectory(layout.Channel(channel));
                Disk.writeAtomic(layout.Changelog(channel, entry.Version, log.Key), got.ResultValue.Item1);
            }
        }
        // The result is read back from disk rather than built from the downloads. It therefore
        // also holds copies kept earlier for this version, including locales that failed to
        // download this time.
        return readLocal(layout, channel, entry.Version);
    }

    /// <summary>
    /// Result of choose. Text carries the shown locale, its text and, for a fallback, the locale
    /// that was asked for; NoChangelog and NotAvailable carry nothing. Equality, hashing and
    /// ordering check the case tag before any Text field.
    /// </summary>
    [Serializable]
    public abstract class Shown : IEquatable<Shown>, IStructuralEquatable, IComparable<Shown>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Each text-less case is one shared instance returned by the static properties; equality
        /// compares tags, so it does not depend on this sharing.
        /// </summary>
        internal static readonly Shown _unique_NoChangelog = new _NoChangelog();
        internal static readonly Shown _unique_NotAvailable = new _NotAvailable();

        internal Shown()
        {
        }

        public static Shown NewText(Locale _locale, string _text, FSharpOption<Locale> _fallbackFrom) =>
            new Text(_locale, _text, _fallbackFrom);

        public bool IsText => this is Text;

        public static Shown NoChangelog => _unique_NoChangelog;

        public bool IsNoChangelog => this is _NoChangelog;

        public static Shown NotAvailable => _unique_NotAvailable;

        public bool IsNotAvailable => this is _NotAvailable;

        /// <summary>
        /// Anything that is not one of the two text-less cases reports Text.
        /// </summary>
        public int Tag =>
            this is _NotAvailable ? Tags.NotAvailable
            : this is _NoChangelog ? Tags.NoChangelog
            : Tags.Text;

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Shown, string>>(
                new PrintfFormat<FSharpFunc<Shown, string>, Unit, string, string, Shown>("%+A")).Invoke(this);

        public int CompareTo(Shown obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        /// <summary>
        /// A non-Shown argument fails the cast with InvalidCastException; a null argument passes
        /// through and compares as greater, returning 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((Shown)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            Shown other = (Shown)obj;
            if (other is null)
                return 1;
            // Different cases order by tag, so Text sorts before NoChangelog, which sorts before
            // NotAvailable. For example, Text against NotAvailable gives 0 - 2 = -2.
            if (Tag != other.Tag)
                return Tag - other.Tag;
            if (this is Text self && other is Text that)
            {
                int result = LanguagePrimitives.GenericComparisonWithComparer(comp, self._locale, that._locale);
                if (result != 0)
                    return result;
                // Texts compare ordinally, by UTF-16 code unit, not by culture.
                result = string.CompareOrdinal(self._text, that._text);
                if (result != 0)
                    return result;
                return LanguagePrimitives.GenericComparisonWithComparer(comp, self._fallbackFrom, that._fallbackFrom);
            }

            // Two instances of the same text-less case are equal.
            return 0;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this is Text self)
            {
                // Mix folds each field into the running hash with shifts and a fixed added
                // constant. Fields go in fallbackFrom, text, locale order, and a null text adds 0.
                static int Mix(int hash, int value) => -1640531527 + (value + ((hash << 6) + (hash >> 2)));

                int hash = 0;
                hash = Mix(hash, LanguagePrimitives.GenericHashWithComparer(comp, self._fallbackFrom));
                hash = Mix(hash, self._text?.GetHashCode() ?? 0);
                hash = Mix(hash, LanguagePrimitives.GenericHashWithComparer(comp, self._locale));
                return hash;
            }

            // Text-less cases hash to their tag, 1 or 2, which agrees with their tag-only
            // equality.
            return Tag;
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(Shown obj, IEqualityComparer comp)
        {
            if (obj is null || Tag != obj.Tag)
                return false;
            if (this is Text self && obj is Text that)
                return LanguagePrimitives.GenericEqualityWithComparer(comp, self._locale, that._locale)
                       && string.Equals(self._text, that._text)
                       && LanguagePrimitives.GenericEqualityWithComparer(comp, self._fallbackFrom, that._fallbackFrom);
            return true;
        }

        public bool Equals(object obj, IEqualityComparer comp) => obj is Shown other && Equals(other, comp);

        /// <summary>
        /// Same rule as the comparer overload, but locales use their own Equals and the option uses
        /// F# generic equality.
        /// </summary>
        public bool Equals(Shown obj)
        {
            if (obj is null || Tag != obj.Tag)
                return false;
            if (this is Text self && obj is Text that)
                return self._locale.Equals(that._locale)
                       && string.Equals(self._text, that._text)
                       && LanguagePrimitives.GenericEqualityER(self._fallbackFrom, that._fallbackFrom);
            return true;
        }

        public sealed override bool Equals(object obj) => obj is Shown other && Equals(other);

        /// <summary>
        /// Fields are set once in the constructor and exposed read-only. fallbackFrom is None
        /// (null) when the shown locale is the one asked for.
        /// </summary>
        [Serializable]
        public class Text : Shown
        {
            internal readonly Locale _locale;
            internal readonly string _text;
            internal readonly FSharpOption<Locale> _fallbackFrom;

            internal Text(Locale _locale, string _text, FSharpOption<Locale> _fallbackFrom)
            {
                this._locale = _locale;
                this._text = _text;
                this._fallbackFrom = _fallbackFrom;
            }

            public Locale locale => _locale;

            public string text => _text;

            public FSharpOption<Locale> fallbackFrom => _fallbackFrom;
        }

        [Serializable]
        internal class _NoChangelog : Shown
        {
            internal _NoChangelog()
            {
            }
        }

        [Serializable]
        internal class _NotAvailable : Shown
        {
            internal _NotAvailable()
            {
            }
        }

        /// <summary>
        /// These numbers also decide the order between cases in CompareTo.
        /// </summary>
        public static class Tags
        {
            public const int Text = 0;
            public const int NoChangelog = 1;
            public const int NotAvailable = 2;
        }
    }

    /// <summary>
    /// Map filter for choose. It ignores the locale and keeps an entry only when its text has a
    /// non-whitespace character, so null texts are dropped too. One stateless Instance serves every
    /// call.
    /// </summary>
    [Serializable]
    internal sealed class NonBlankTextFilter : OptimizedClosures.FSharpFunc<Locale, string, bool>
    {
        internal static readonly NonBlankTextFilter Instance = new NonBlankTextFilter();

        internal NonBlankTextFilter()
        {
        }

        public override bool Invoke(Locale _arg1, string t) => !string.IsNullOrWhiteSpace(t);
    }

    [Serializable]
    internal sealed class WrittenLocaleFilter : FSharpFunc<Locale, bool>
    {
        public FSharpMap<Locale, string> written;

        internal WrittenLocaleFilter(FSharpMap<Locale, string> written)
        {
            this.written = written;
        }

        /// <summary>
        /// Used with ListModule.TryFind in choose; true only for locales that kept non-blank text.
        /// </summary>
        public override bool Invoke(Locale key) => written.ContainsKey(key);
    }

    /// <summary>
    /// Per-locale step for ListModule.Choose in readLocal. It returns Some (locale, file text) when
    /// the read succeeds and None when it fails.
    /// </summary>
    [Serializable]
    internal sealed class ChangelogReader : FSharpFunc<Locale, FSharpOption<Tuple<Locale, string>>>
    {
        public Install.Layout layout;
        public Channel channel;
        public BuildVersion version;

        internal ChangelogReader(Install.Layout layout, Channel channel, BuildVersion version)
        {
            this.layout = layout;
            this.channel = channel;
            this.version = version;
        }

        public override FSharpOption<Tuple<Locale, string>> Invoke(Locale locale)
        {
            // Only IOException, which covers a missing file or folder, and
            // UnauthorizedAccessException are absorbed. Any other exception reaches the caller of
            // readLocal or fetch.
            try
            {
                return FSharpOption<Tuple<Locale, string>>.Some(
                    new Tuple<Locale, string>(locale, File.ReadAllText(layout.Changelog(channel, version, locale))));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Holds what fetch passes to Download.firstOk so the same request can be repeated against each
    /// mirror. fileName is the index's file name for one locale.
    /// </summary>
    [Serializable]
    internal sealed class FetchChangelogFunc : FSharpFunc<MirrorEntry, Task<FSharpResult<Tuple<byte[], string>, UpdateError>>>
    {
        public Mirror.MirrorClient client;
        public Channel channel;
        public CancellationToken ct;
        public string fileName;

        internal FetchChangelogFunc(Mirror.MirrorClient client, Channel channel, CancellationToken ct, string fileName)
        {
            this.client = client;
            this.channel = channel;
            this.ct = ct;
            this.fileName = fileName;
        }

        /// <summary>
        /// Each mirror entry gets the same channel, file name and cancellation token; only the
        /// entry's url differs between calls.
        /// </summary>
        public override Task<FSharpResult<Tuple<byte[], string>, UpdateError>> Invoke(MirrorEntry m) =>
            Mirror.fetchChangelog(client, m.url, channel, fileName, ct);
    }
}
