using System;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// <summary>
    /// A mirror base URL as MirrorUrlModule.parse accepts it. Equality, hashing and ordering are
    /// those of the text, compared ordinally.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class MirrorUrl : IEquatable<MirrorUrl>, System.Collections.IStructuralEquatable, IComparable<MirrorUrl>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// The text as parse left it; the constructor does no checking, so a value built directly
        /// through NewMirrorUrl skips every parse rule.
        /// </summary>
        internal readonly string item;

        internal MirrorUrl(string item)
        {
            this.item = item;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static MirrorUrl NewMirrorUrl(string item) => new MirrorUrl(item);

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public string Item => item;

        /// <summary>
        /// A null argument sorts first, so any MirrorUrl compares greater (1); otherwise the result
        /// is the ordinal comparison of the two texts.
        /// </summary>
        public int CompareTo(MirrorUrl obj) => obj == null ? 1 : string.CompareOrdinal(item, obj.item);

        /// <summary>
        /// The cast has no type check: a non-MirrorUrl argument throws InvalidCastException, while
        /// null reaches the typed overload and yields 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((MirrorUrl)obj);

        public int CompareTo(object obj, System.Collections.IComparer comp) => CompareTo((MirrorUrl)obj);

        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            int num = 0;
            // With num fixed at 0 the shift terms add nothing, so the hash is the text's own hash
            // plus the constant; a null text contributes 0.
            return -1640531527 + ((item == null ? 0 : item.GetHashCode()) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, System.Collections.IEqualityComparer comp) => obj is MirrorUrl other && Equals(other);

        public bool Equals(MirrorUrl obj) => obj != null && string.Equals(item, obj.item);

        public override bool Equals(object obj) => obj is MirrorUrl other && Equals(other);
    }

    /// <summary>
    /// A mirror base URL: must be https (http allowed only for loopback). Trailing slash
    /// normalised off.
    /// </summary>
    public static class MirrorUrlModule
    {
        public static FSharpResult<MirrorUrl, string> parse(string s)
        {
            Uri u;
            if (!Uri.TryCreate(s, UriKind.Absolute, out u))
                return FSharpResult<MirrorUrl, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%A is not an absolute URL")).Invoke(s));

            // Loopback counts only for these three host spellings; Uri reports an IPv6 host with
            // its brackets, hence "[::1]".
            var loopback = u.IsLoopback && (string.Equals(u.Host, "127.0.0.1") || string.Equals(u.Host, "localhost") || string.Equals(u.Host, "[::1]"));
            if (!string.Equals(u.Scheme, Uri.UriSchemeHttps) &&
                !(string.Equals(u.Scheme, Uri.UriSchemeHttp) && loopback))
                return FSharpResult<MirrorUrl, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%A is not https")).Invoke(s));
            if (u.Host != null && u.Host.Length == 0)
                return FSharpResult<MirrorUrl, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%A has no host")).Invoke(s));
            if (u.UserInfo == null || u.UserInfo.Length != 0)
                return FSharpResult<MirrorUrl, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%A has a user")).Invoke(s));
            // Checks the raw string, not the parsed Uri, so even a bare trailing "?" or "#" is
            // refused.
            if (s.Contains("?") || s.Contains("#"))
                return FSharpResult<MirrorUrl, string>.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%A has a query or a fragment")).Invoke(s));
            return FSharpResult<MirrorUrl, string>.NewOk(MirrorUrl.NewMirrorUrl(s.TrimEnd(new[] { '/' })));
        }

        public static string authority(MirrorUrl u) => new Uri(u.item).Authority;
    }
}

namespace Dramelin.Support
{
    static class SupportedOptions
    {
        /// <summary>
        /// Two elements in this order, Production then Testing; Locales below likewise holds En
        /// then Ru.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Channel> Channels = Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Channel>.Cons(Dramelin.Launcher.Channel.Production, Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Channel>.Cons(Dramelin.Launcher.Channel.Testing, Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Channel>.Empty));
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Locale> Locales = Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Locale>.Cons(Dramelin.Launcher.Locale.En, Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Locale>.Cons(Dramelin.Launcher.Locale.Ru, Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.Locale>.Empty));
        internal static int Generation;
    }
}
