/*
 * Reads and writes the launcher's persisted choices in launcher.ini under the install root: the
 * channel, the last channel and build played, the release-notes language and the chosen mirror
 * name. load is lenient and falls back field by field to the values of defaults. save writes only
 * the keys that have a value and hands the bytes to Disk.writeAtomic. load reads a saved file back
 * through the same four keys: channel, last, notes and mirror.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    /// The launcher's own choices, kept across restarts in a small text file under the install
    /// root: one "key=value" line each.
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Settings
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class LauncherConfig : IEquatable<LauncherConfig>
        {
            /// <summary>
            /// For the three option fields, null means None, which defaults relies on.
            /// </summary>
            internal Channel channel;
            internal FSharpOption<Tuple<Channel, BuildVersion>> lastLaunched;
            internal FSharpOption<Locale> notesLocale;
            internal FSharpOption<string> mirror;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Channel Channel => channel;

            /// The channel and build last started with Play.
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpOption<Tuple<Channel, BuildVersion>> LastLaunched => lastLaunched;

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpOption<Locale> NotesLocale => notesLocale;

            /// The chosen mirror's name; None is Auto.
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpOption<string> Mirror => mirror;

            public LauncherConfig(Channel channel, FSharpOption<Tuple<Channel, BuildVersion>> lastLaunched, FSharpOption<Locale> notesLocale, FSharpOption<string> mirror)
            {
                this.channel = channel;
                this.lastLaunched = lastLaunched;
                this.notesLocale = notesLocale;
                this.mirror = mirror;
            }

            public bool Equals(LauncherConfig obj) =>
                obj != null
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(channel, obj.channel)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(lastLaunched, obj.lastLaunched)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(notesLocale, obj.notesLocale)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(mirror, obj.mirror);

            public override bool Equals(object obj) => obj is LauncherConfig other && Equals(other);

            /// <summary>
            /// Hashes a tuple of the same four fields that Equals compares, so equal configs hash
            /// alike.
            /// </summary>
            public override int GetHashCode() =>
                LanguagePrimitives.HashCompare.GenericHashIntrinsic(
                    new Tuple<Channel, FSharpOption<Tuple<Channel, BuildVersion>>, FSharpOption<Locale>, FSharpOption<string>>(channel, lastLaunched, notesLocale, mirror));
        }

        public static string fileName => "launcher.ini";

        /// <summary>
        /// With a root of /opt/game this gives /opt/game/launcher.ini on Unix.
        /// </summary>
        public static string path(Install.Layout layout) => Path.Combine(layout.root, fileName);

        /// Production, nothing launched yet, the notes language of the UI, Auto.
        public static LauncherConfig defaults => new LauncherConfig(Channel.Production, null, null, null);

        /// <summary>
        /// The saved settings. A missing or unreadable file gives the defaults, and so does each
        /// line that is missing or does not parse.
        /// </summary>
        public static LauncherConfig load(Install.Layout layout)
        {
            string[] lines;
            try
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a missing file or folder gives the defaults; other exception types still
                // propagate.
                lines = File.ReadAllLines(path(layout), Encoding.UTF8);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return defaults;
            }
            // Returns the text after the '=' of the first line that starts with the key and '='.
            // The match is ordinal and so case-sensitive: with the lines "mirror=one" and
            // "mirror=two" it returns "one", and with no such line it returns null.
            string value(string key)
            {
                foreach (var line in lines)
                    if (line.StartsWith(key + "=", StringComparison.Ordinal))
                        return line.Substring(key.Length + 1);
                return null;
            }
            // A channel line that fails to parse leaves channel null, and the constructor call
            // below then falls back to Production.
            var channel = value("channel") is string c ? ChannelModule.tryParse(c) : null;
            // "last" holds the channel and the version name, split by one space.
            var last = value("last") is string l ? l.Split(' ') : new string[0];
            // Both parts must parse or LastLaunched stays None; a value with no space, or with two
            // spaces, does not split into exactly two parts and is dropped.
            var lastChannel = last.Length == 2 ? ChannelModule.tryParse(last[0]) : null;
            var lastVersion = last.Length == 2 ? BuildVersionModule.tryParse(last[1]) : null;
            var notes = value("notes") is string n ? LocaleModule.tryParse(n) : null;
            // An empty mirror value is read as None, the same as Auto.
            var mirror = value("mirror") is string m && m.Length > 0 ? FSharpOption<string>.Some(m) : null;
            return new LauncherConfig(
                channel != null ? channel.Value : Channel.Production,
                lastChannel != null && lastVersion != null
                    ? FSharpOption<Tuple<Channel, BuildVersion>>.Some(new Tuple<Channel, BuildVersion>(lastChannel.Value, lastVersion.Value))
                    : null,
                notes,
                mirror);
        }

        public static void save(Install.Layout layout, LauncherConfig config)
        {
            var text = new StringBuilder();
            // The channel line is always written; the other three lines appear only when set, so a
            // None value round-trips as an absent line.
            text.Append("channel=").Append(ChannelModule.name(config.channel)).Append('\n');
            // Written as the channel name, one space, then the version text, which is the form
            // load splits on ' '.
            if (config.lastLaunched != null)
                text.Append("last=").Append(ChannelModule.name(config.lastLaunched.Value.Item1)).Append(' ')
                    .Append(config.lastLaunched.Value.Item2.Text).Append('\n');
            if (config.notesLocale != null)
                text.Append("notes=").Append(LocaleModule.code(config.notesLocale.Value)).Append('\n');
            if (config.mirror != null)
                text.Append("mirror=").Append(config.mirror.Value).Append('\n');
            // Encoded as UTF-8 without a byte order mark; load reads it back with Encoding.UTF8.
            Disk.writeAtomic(path(layout), new UTF8Encoding(false).GetBytes(text.ToString()));
        }
    }
}
