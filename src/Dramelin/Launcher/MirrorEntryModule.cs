/*
 * Derives a mirror entry's display title from its name and URL.
 */
using System;

namespace Dramelin.Launcher;

public static class MirrorEntryModule
{
    /// <summary>
    /// A name equal to the URL's authority is returned unchanged, as is an empty one; otherwise
    /// "main" becomes "Main".
    /// </summary>
    public static string title(MirrorEntry m) =>
        string.IsNullOrEmpty(m.Name) || string.Equals(m.Name, new Uri(m.Url.Item).Authority)
            ? m.Name
            : char.ToUpperInvariant(m.Name[0]) + m.Name.Substring(1);
}
