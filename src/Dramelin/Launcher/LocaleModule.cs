/*
 * Maps Locale values to two-letter codes and parses codes back by searching the locales listed in
 * SupportedOptions.Locales.
 */
using Dramelin.Support;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Dramelin.Launcher {
  public static class LocaleModule {
    public static FSharpList<Locale> all => SupportedOptions.Locales;

    public static string code(Locale locale) =>
      locale.IsRu ? "ru" : "en";

    public static FSharpOption<Locale> tryParse(string s) {
      // Lowercasing first makes matching case-insensitive, so "RU" finds the locale whose code is
      // "ru". The first match in the list wins.
      var lower = s.ToLowerInvariant();
      return ListModule.TryFind(new LocaleMatcher(lower), all);
    }

    internal sealed class LocaleMatcher : FSharpFunc<Locale, bool> {
      public string lower;

      internal LocaleMatcher(string lower) {
        this.lower = lower;
      }

      public override bool Invoke(Locale l) => string.Equals(code(l), lower);
    }
  }
}
