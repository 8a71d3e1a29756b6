/*
 * Turns build names made of the prefix, a date and an optional numeric suffix into BuildVersion
 * values, and back into display titles. tryParse checks the prefix, the length and the two date
 * dashes, then CreateVersion reads the digit fields, checks month and day against daysInMonth, and
 * reads the suffix. parse hands a None from tryParse, with the input, to Common.fail. The input
 * text is kept in the BuildVersion so that title can slice it.
 */
using System;
using System.Numerics;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Dramelin.Launcher {
  public static class BuildVersionModule {
    static string prefix => "dramelin-";

    static bool isDigit(char c) => '0' <= c && c <= '9';

    /// <summary>
    /// Reads exactly count decimal digits from start, giving None if the span runs past the end or
    /// holds any non-digit, so "0a" yields None.
    /// </summary>
    static FSharpOption<int> digits(string s, int start, int count) {
      var ok = start + count <= s.Length;
      var total = 0;
      var k = 0;
      while (ok && k < count) {
        var c = s[start + k];
        if (isDigit(c)) {
          total = total * 10 + (c - '0');
        } else {
          ok = false;
        }
        k++;
      }
      return ok ? FSharpOption<int>.Some(total) : null;
    }

    static int daysInMonth(int year, int month) {
      // Years divisible by 100 count as leap only when they are also divisible by 400.
      var leap = year % 4 == 0 && (year % 100 != 0 || year % 400 == 0);
      switch (month) {
        case 2:
          return leap ? 29 : 28;
        case 4:
        case 6:
        case 9:
        case 11:
          return 30;
        default:
          return 31;
      }
    }

    /// <summary>
    /// Accepts "dramelin-YYYY-MM-DD" with an optional "-N" suffix. Anything else gives None.
    /// </summary>
    public static FSharpOption<BuildVersion> tryParse(string s) {
      var p = prefix.Length;
      if (s == null || !s.StartsWith(prefix, StringComparison.Ordinal) || s.Length < p + 10) {
        return null;
      }
      // Offsets p+4 and p+7 are the dashes after the four-digit year and the two-digit month.
      if (s[p + 4] != '-' || s[p + 7] != '-') {
        return null;
      }
      return CreateVersion(s, p);
    }

    static FSharpOption<BuildVersion> CreateVersion(string s, int p) {
      var year = digits(s, p, 4);
      var month = digits(s, p + 5, 2);
      var day = digits(s, p + 8, 2);
      if (year == null || month == null || day == null) {
        return null;
      }
      var y = year.Value;
      var m = month.Value;
      var d = day.Value;
      if (m < 1 || m > 12 || d < 1 || d > daysInMonth(y, m)) {
        return null;
      }
      // With no text after the day, the suffix is 0. Otherwise a dash must be followed by one to
      // four digits that don't start with 0, so "-12" gives 12, while "-012", "-" and "-12345" all
      // give None.
      var suffix = s.Length == p + 10
        ? FSharpOption<int>.Some(0)
        : s[p + 10] == '-' && s.Length <= p + 15 && s.Length >= p + 12 && s[p + 11] != '0'
          ? digits(s, p + 11, s.Length - (p + 11))
          : null;
      if (suffix == null) {
        return null;
      }
      return FSharpOption<BuildVersion>.Some(new BuildVersion((y, m, d, suffix.Value), s));
    }

    public static BuildVersion parse(string s) {
      var parsed = tryParse(s);
      return parsed != null
        ? parsed.Value
        : Common.fail(new PrintfFormat<FSharpFunc<string, BuildVersion>, Unit, string, BuildVersion, string>("invalid version name %A")).Invoke(s);
    }

    /// <summary>
    /// "dramelin-" is dropped, so the title is "BUILD " followed by the date and any suffix.
    /// </summary>
    public static string title(BuildVersion v) => "BUILD " + v.Text.Substring(prefix.Length);
  }
}
