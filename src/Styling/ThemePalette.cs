/*
 * Holds the shared theme values as static fields: a fixed set of colors parsed from hex strings, a
 * private font collection, and a lazily loaded font family, icon and two images. The static
 * constructor sets every readonly field once, and the runtime runs it before any member is first
 * used, so no reader sees an unset color. The font, icon and images are wrapped in Lazy of an F#
 * option. Loading is deferred until a caller reads Value, and a load that finds nothing can come
 * back as None rather than as a missing field.
 */
using System.Drawing;

namespace Styling
{
  internal static class ThemePalette
  {
    /// <summary>
    /// This attribute hides the field from debugger variable windows only; it has no effect on
    /// runtime behaviour.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color Background;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color TextMuted;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color TextDim;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color TextPrimary;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color Accent;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color AccentDark;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color AccentShadow;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color AccentDeep;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color Surface;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color SurfaceRaised;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color SurfaceAlt;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color InfoBlue;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color SuccessGreen;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color DangerRed;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color WarningOrange;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color Border;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color BorderStrong;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Color Divider;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::System.Drawing.Text.PrivateFontCollection FontCollection;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::System.Lazy<global::Microsoft.FSharp.Core.FSharpOption<FontFamily>> LazyFontFamily;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::System.Lazy<global::Microsoft.FSharp.Core.FSharpOption<Icon>> LazyIcon;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::System.Lazy<global::Microsoft.FSharp.Core.FSharpOption<Image>> LogoImage;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::System.Lazy<global::Microsoft.FSharp.Core.FSharpOption<Image>> RespImage;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int Generation;
    static ThemePalette()
    {
      // FromHtml reads each "#rrggbb" pair as hex and returns an opaque color. For example,
      // "#0a0c0f" gives R=10, G=12, B=15 with alpha 255.
      Background = ColorTranslator.FromHtml("#0a0c0f");
      TextMuted = ColorTranslator.FromHtml("#c7ccd6");
      TextDim = ColorTranslator.FromHtml("#6b7280");
      TextPrimary = ColorTranslator.FromHtml("#f4f6fa");
      Accent = ColorTranslator.FromHtml("#e01e2b");
      AccentDark = ColorTranslator.FromHtml("#7f161f");
      AccentShadow = ColorTranslator.FromHtml("#2d0e14");
      AccentDeep = ColorTranslator.FromHtml("#431116");
      Surface = ColorTranslator.FromHtml("#141619");
      SurfaceRaised = ColorTranslator.FromHtml("#202124");
      SurfaceAlt = ColorTranslator.FromHtml("#222527");
      InfoBlue = ColorTranslator.FromHtml("#1f5fa8");
      SuccessGreen = ColorTranslator.FromHtml("#1f7a34");
      DangerRed = ColorTranslator.FromHtml("#b3141f");
      WarningOrange = ColorTranslator.FromHtml("#a55716");
      Border = ColorTranslator.FromHtml("#4b5563");
      BorderStrong = ColorTranslator.FromHtml("#3a3f47");
      Divider = ColorTranslator.FromHtml("#1e1f22");
      // This is created before the lazy fields below, although none of their loaders runs until a
      // Value is first read.
      FontCollection = new global::System.Drawing.Text.PrivateFontCollection();
      // Create takes the provider's shared Instance as the loading function, so every access goes
      // through one cached Lazy.
      LazyFontFamily = global::Microsoft.FSharp.Control.LazyExtensions.Create<global::Microsoft.FSharp.Core.FSharpOption<FontFamily>>(global::Theme.AktFamilyProvider.Instance);
      LazyIcon = global::Microsoft.FSharp.Control.LazyExtensions.Create<global::Microsoft.FSharp.Core.FSharpOption<Icon>>(global::Theme.IconLoader.Instance);
      // Theme.art returns the Lazy itself, so this names the image file without reading it; the
      // file is only read when Value is first used.
      LogoImage = global::Theme.art("dramelin-logo-3d.png");
      RespImage = global::Theme.art("resp.png");
    }
  }
}
