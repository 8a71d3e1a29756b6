/*
 * Turns launcher state into the short texts, button labels and mirror lists the interface shows:
 * byte sizes, download rates, remaining time, per-build status lines, confirmation questions and
 * per-mirror notes. Build texts cut the version string down to "BUILD x" the same way, and sizes
 * go through sizeText. Numbers and dates are formatted with the invariant culture. The mirror
 * helpers work on F# lists: downloadMirrors narrows the list to the chosen mirror when it is
 * present, notesMirrors puts that mirror first, and mirrorNotes relies on silentMirrors to mark
 * mirrors that gave no answer. SpeedMeter keeps its own sample queue, fed by Add and emptied by
 * Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using static Dramelin.Launcher.Builds;
using static Dramelin.Launcher.Download;
using static Dramelin.Launcher.Remove;
using static Dramelin.Launcher.UpdateErrorModule;
using static Dramelin.Launcher.UserData;
using static Dramelin.Launcher.Verify;
using AR = Dramelin.Launcher.Mirrors.Answer;
using ML = Microsoft.FSharp.Collections.ListModule;
using MM = Microsoft.FSharp.Collections.MapModule;
using STR = Microsoft.FSharp.Core.StringModule;
namespace Dramelin.Launcher
{
    public static partial class Presentation
    {
        /// <summary>
        /// Every format call here uses this culture, so decimal points and dates look the same
        /// whatever the machine's locale is.
        /// </summary>
        internal static System.Globalization.CultureInfo InvariantCulture = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Picks the unit by threshold, so each size gets a fitting precision. Below 10 MiB one
        /// decimal is shown, from there up to 1 GiB whole MiB. For example, 1500 gives "1 KiB",
        /// 5,242,880 gives "5.0 MiB" and 20,971,520 gives "20 MiB". A negative count takes the
        /// first branch and prints in bytes.
        /// </summary>
        static public string sizeText(long bytes)
        {
            // Converting to double first keeps the divisions below from becoming integer divisions
            // that would drop the fraction.
            double fb = bytes;
            if (bytes < 1024L) return string.Format(InvariantCulture, "{0} B", bytes);
            if (bytes < 1048576L) return string.Format(InvariantCulture, "{0:0} KiB", fb / 1024);
            if (bytes < 10485760L) return string.Format(InvariantCulture, "{0:0.0} MiB", fb / 1048576);
            if (bytes < 1073741824L) return string.Format(InvariantCulture, "{0:0} MiB", fb / 1048576);
            return string.Format(InvariantCulture, "{0:0.00} GiB", fb / 1073741824);
        }

        /// <summary>
        /// Download rate: bytes per second over the samples of the last few seconds, not the
        /// average since the download started.
        /// </summary>
        public partial class SpeedMeter
        {
            /// (seconds, running byte total), oldest first.
            internal Queue<(double, long)> samples = new Queue<(double, long)>();

            /// <summary>
            /// Times are expected to rise with each call. The loop drops samples more than five
            /// seconds older than the newest one but always keeps the newest. With samples at 0, 2,
            /// 4 and 6, adding 7 drops 0 (7 - 0 &gt; 5) and stops at 2, because 7 - 2 is not
            /// greater than 5.
            /// </summary>
            public void Add(double seconds, long bytes)
            {
                samples.Enqueue((seconds, bytes));
                while (samples.Count > 1 && seconds - samples.Peek().Item1 > 5.0)
                    samples.Dequeue();
            }

            public double BytesPerSecond
            {
                get
                {
                    // A rate needs two samples to form an interval.
                    if (samples.Count < 2)
                        return 0.0;
                    var oldest = samples.Peek();
                    var newest = samples.Last();
                    // Returns 0 rather than dividing by a span under half a second, where a few
                    // bytes would give a large, jumpy rate.
                    if (newest.Item1 - oldest.Item1 < 0.5)
                        return 0.0;
                    // The long difference is divided by a double, so the result keeps its
                    // fraction. For example, 1,000,000 bytes at 2 s and 6,000,000 at 7 s give
                    // 1,000,000 bytes per second.
                    return (newest.Item2 - oldest.Item2)
                         / (newest.Item1 - oldest.Item1);
                }
            }

            /// <summary>
            /// After a reset the rate reads 0 until two new samples arrive.
            /// </summary>
            public void Reset() { samples.Clear(); }
        }

        /// <summary>
        /// Rounds up to whole seconds, so 59.2 shows as "1:00". The hours come from TotalHours, so
        /// a time past a day keeps counting hours: 3725 seconds gives "1:02:05".
        /// </summary>
        static public string etaText(double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0.0)
                return "-:--";
            var t = TimeSpan.FromSeconds(Math.Ceiling(seconds));
            return t.TotalHours >= 1
                 ? string.Format(InvariantCulture, "{0}:{1:00}:{2:00}",
                                      (int)t.TotalHours, t.Minutes, t.Seconds)
                 : string.Format(InvariantCulture, "{0}:{1:00}", t.Minutes, t.Seconds);
        }

        /// <summary>
        /// The mirrors sorted by where their address stands in the listed order. Mirrors at an
        /// address the list does not carry are last, in the order they were given.
        /// </summary>
        static public Microsoft.FSharp.Collections.FSharpList<MirrorEntry> inListOrder(
            Microsoft.FSharp.Collections.FSharpList<MirrorUrl> listed,
            Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors)
        {
            // Ranks a mirror by the index of its address in listed, or int.MaxValue when the
            // address is absent. The F# sortBy is stable, so mirrors with equal rank, including
            // every unlisted one, keep their input order.
            int rank(MirrorEntry m)
            {
                var url = m.Url;
                var index = ML.TryFindIndex(FSharpFunc<MirrorUrl, bool>.FromConverter(u => url.Equals(u)), listed);
                return index != null ? index.Value : int.MaxValue;
            }
            return ML.SortBy(FSharpFunc<MirrorEntry, int>.FromConverter(m => rank(m)), mirrors);
        }

        static internal string fromMirrors(Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors)
        {
            // An empty F# list has a null TailOrNull, so no mirrors add nothing to the text. A
            // single mirror gives " from " and its title.
            if (mirrors.TailOrNull == null) return "";
            return " from " + STR.Concat(", ", ML.Map(FSharpFunc<MirrorEntry, string>.FromConverter(m => MirrorEntryModule.title(m)), mirrors));
        }

        static public string downloadingText(BuildVersion version, Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors, long downloadBytes, FSharpOption<long> totalBytes)
        {
            // Strips the first nine characters, the length of "dramelin-", without checking them:
            // "dramelin-1.2" gives "BUILD 1.2". A shorter version string throws
            // ArgumentOutOfRangeException.
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            // Zero bytes left to fetch means the install needs only what is already on disk.
            if (downloadBytes == 0)
                return $"Installing {build}: everything is on disk";
            // The part on disk is shown only when the total exceeds the download. A total of 100
            // MiB with 30 MiB to fetch reads "30 MiB, 70 MiB on disk". With no total, or a total
            // that is not larger, only the download size appears.
            if (totalBytes != null && totalBytes.Value > downloadBytes)
            {
                return $"Downloading {build}{fromMirrors(mirrors)}: {sizeText(downloadBytes)}, "
                     + $"{sizeText(totalBytes.Value - downloadBytes)} on disk";
            }
            return $"Downloading {build}{fromMirrors(mirrors)}: {sizeText(downloadBytes)}";
        }

        static public string recoveringText(BuildVersion version, Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors, long downloadBytes)
        {
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            return $"Recovering {build}{fromMirrors(mirrors)}: {sizeText(downloadBytes)}";
        }
        static public string installedText(BuildVersion version, Outcome outcome)
        {
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            if (outcome.IsAlreadyInstalled) return $"{build} is already installed";
            // Any outcome other than AlreadyInstalled is cast to Installed. A different case would
            // throw InvalidCastException here.
            var installed = (Outcome.Installed)outcome;
            if (installed.downloadedBytes == 0) return $"Installed {build}: everything was on disk";
            return $"Installed {build}: {sizeText(installed.downloadedBytes)} downloaded";
        }

        static public string verifiedText(BuildVersion version, Verify.Report report)
        {
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            return $"Verified {build}: {report.files} files, {sizeText(report.totalBytes)}";
        }

        static public string brokenText(BuildVersion version, Report report)
        {
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            var broken = sizeText(Verify.ReportModule.brokenBytes(report));
            // Exactly one fault uses the singular wording. Zero faults fall through to the default
            // and read "0 of N files".
            switch (report.faults.Length)
            {
                case 1: return $"Broken {build}: 1 of {report.files} files, {broken}; Recover fixes it";
                default: return $"Broken {build}: {report.faults.Length} of {report.files} files, {broken}; Recover fixes them";
            }
        }

        static public string repairedText(BuildVersion version, Repaired repaired)
        {
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            // Zero repaired files is reported as a verification, not a recovery.
            switch (repaired.files)
            {
                case 0: return $"Verified {build}: nothing to recover";
                case 1: return $"Recovered {build}: 1 file, {sizeText(repaired.downloadedBytes)}";
                default: return $"Recovered {build}: {repaired.files} files, {sizeText(repaired.downloadedBytes)}";
            }
        }

        /// <summary>
        /// A running task always shows "Stop", whatever the state. Broken offers "Recover" only
        /// when downloading is possible, otherwise "Verify". No state, or a tag not listed here,
        /// shows "Download".
        /// </summary>
        static public string actionLabel(bool running, bool canDownload, FSharpOption<BuildState> state)
        {
            if (running) return "Stop";
            if (state != null)
                switch (state.Value.Tag)
                {
                    case BuildState.Tags.Incomplete: return "Resume";
                    case BuildState.Tags.Broken: return canDownload ? "Recover" : "Verify";
                    case BuildState.Tags.LocalOnly: return "Verify";
                    case BuildState.Tags.Installed: return "Verify";
                }
            return "Download";
        }

        /// <summary>
        /// Only these four states have files on disk to remove; any other tag gives false.
        /// </summary>
        static public bool canUninstall(BuildState state)
        {
            switch (state.Tag)
            {
                case BuildState.Tags.Incomplete:
                case BuildState.Tags.Broken:
                case BuildState.Tags.Installed:
                case BuildState.Tags.LocalOnly: return true;
                default: return false;
            }
        }

        static public string uninstallQuestion(BuildVersion version, BuildState state)
        {
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            // An incomplete build gets the shorter question. Every other state also notes what
            // stays after uninstalling.
            return state.Tag == BuildState.Tags.Incomplete
                 ? $"Uninstall the unfinished download of {build}?"
                 : $"Uninstall {build}?\n\nSettings, demos and screenshots are shared by all builds and stay.";
        }

        static public string uninstalledText(BuildVersion version, Removed removed)
        {
            var build = "BUILD " + version.Text.Substring("dramelin-".Length);
            // The removed.installed flag picks the wording: false means only an unfinished
            // download was deleted.
            var gone = !removed.installed ? $"Uninstalled the unfinished download of {build}" : $"Uninstalled {build}";
            // The kept part is added only when some files were kept, with a singular form for
            // exactly one file.
            var kept = removed.kept != null
                     ? (removed.kept.Value.files == 1
                          ? $"{gone}, 1 file kept in {removed.kept.Value.path}"
                          : $"{gone}, {removed.kept.Value.files} files kept in {removed.kept.Value.path}")
                     : gone;
            // The note about files in use goes last, after any kept-files part.
            return removed.leftInTrash ? $"{kept}, files in use go on next start" : kept;
        }

        static public string configText(string source, Imported imported)
        {
            // Only the file name of the source path is shown. A copy with backedUp set mentions
            // the .bak file, a result other than Copied means nothing changed, and a copy without
            // a backup gets the plain sentence.
            var name = Path.GetFileName(source);
            return imported is Imported.Copied c && c.backedUp
                 ? $"Copied {name} to {configShown}; the previous config is kept as q3config.cfg.bak"
                 : !(imported is Imported.Copied)
                 ? $"{configShown} is already the same as {name}"
                 : $"Copied {name} to {configShown}";
        }

        /// <summary>
        /// With no fetch error there is no notice, even when offlineSince is set.
        /// </summary>
        static public FSharpOption<string> notice(Channel channel, FSharpOption<DateTime> offlineSince, FSharpOption<UpdateError> fetchError)
        {
            if (fetchError == null)
                return null;
            // A Missing error is reported as such even when offline.
            if (fetchError.Value.Tag == UpdateError.Tags.Missing)
                return FSharpOption<string>.Some($"The {(channel.Tag == Channel.Tags.Testing ? "testing" : "production")} channel has no builds on the mirrors");
            var error = fetchError.Value;
            if (offlineSince != null)
                return FSharpOption<string>.Some(
                    $"Offline, the list is as of {offlineSince.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm", InvariantCulture)}");
            return FSharpOption<string>.Some("Offline: " + message(error));
        }

        static public Microsoft.FSharp.Collections.FSharpList<MirrorEntry>
            downloadMirrors(
                Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors,
                FSharpOption<string> chosen)
        {
            // Matches the chosen mirror by Name. When nothing is chosen, or the name is not in the
            // list, the whole list is used.
            var m = chosen != null ? ML.TryFind(FSharpFunc<MirrorEntry, bool>.FromConverter(x => x.Name == chosen.Value), mirrors) : null;
            if (m != null)
                return Microsoft.FSharp.Collections.FSharpList<MirrorEntry>.Cons(m.Value, Microsoft.FSharp.Collections.FSharpList<MirrorEntry>.Empty);
            return mirrors;
        }

        static public Microsoft.FSharp.Collections.FSharpList<MirrorEntry>
            notesMirrors(
                Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors,
                FSharpOption<string> chosen)
        {
            var first = downloadMirrors(mirrors, chosen);
            // Puts the chosen mirror first and keeps the rest in their original order: [A; B; C]
            // with B chosen gives [B; A; C]. Contains uses F# structural equality.
            return ML.Append(first, ML.Filter(FSharpFunc<MirrorEntry, bool>.FromConverter(m => !ML.Contains(m, first)), mirrors));
        }

        static public FSharpOption<string> mirrorChoice(
            Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors,
            FSharpOption<string> chosen)
        {
            // A chosen name that is no longer among the mirrors comes back as None, so it reads
            // the same as Auto.
            if (chosen == null) return null;
            var name = chosen.Value;
            return ML.Exists(FSharpFunc<MirrorEntry, bool>.FromConverter(m => m.Name == name), mirrors) ? FSharpOption<string>.Some(name) : null;
        }

        static public string mirrorLabel(
            Microsoft.FSharp.Collections.FSharpList<MirrorEntry> mirrors,
            FSharpOption<string> chosen)
        {
            var m = chosen != null ? ML.TryFind(FSharpFunc<MirrorEntry, bool>.FromConverter(x => x.Name == chosen.Value), mirrors) : null;
            var title = m != null ? FSharpOption<string>.Some(MirrorEntryModule.title(m.Value)) : null;
            // Shows "Auto" when nothing is chosen or the chosen name matches no mirror.
            return title != null ? title.Value : "Auto";
        }

        static public string switchToAutoQuestion(MirrorEntry mirror, BuildVersion version)
            => $"{MirrorEntryModule.title(mirror)} does not have {"BUILD " + version.Text.Substring("dramelin-".Length)}.\n\nSwitch to Auto and download it from the mirrors that have it?";

        static public Microsoft.FSharp.Collections.FSharpSet<string>
            silentMirrors(Microsoft.FSharp.Collections.FSharpList<AR> answers)
        {
            // A mirror is silent when it gave no index answer, or an error other than Missing. A
            // Missing error still counts as an answer.
            FSharpOption<string> choose(AR a)
                => a.index != null
                && (!a.index.Value.IsError || a.index.Value.ErrorValue.IsMissing)
                 ? null
                 : FSharpOption<string>.Some(a.mirror.Name);
            // Building a set merges mirrors that appear more than once among the answers.
            return new Microsoft.FSharp.Collections.FSharpSet<string>(ML.Choose(FSharpFunc<AR, FSharpOption<string>>.FromConverter(choose), answers));
        }

        static public string roundTripText(TimeSpan time)
        {
            // Rounds to whole milliseconds. 12.6 ms shows as "13 ms", while 0.4 ms rounds to 0 and
            // shows as "<1 ms".
            var ms = (int)Math.Round(time.TotalMilliseconds);
            return ms < 1 ? "<1 ms" : string.Format(InvariantCulture, "{0} ms", ms);
        }

        static public Microsoft.FSharp.Collections.FSharpMap<string, string> mirrorNotes(Microsoft.FSharp.Collections.FSharpList<AR> answers)
        {
            var silent = silentMirrors(answers);
            // A silent mirror gets "no answer" even if it has a round-trip time. A mirror that
            // answered but has no round-trip time gets no entry. If a name appears twice, OfList
            // keeps the later pair.
            return MM.OfList(
                ML.Choose(FSharpFunc<AR, FSharpOption<Tuple<string, string>>>.FromConverter(a => silent.Contains(a.mirror.Name)
                             ? FSharpOption<Tuple<string, string>>.Some(new Tuple<string, string>(a.mirror.Name, "no answer"))
                             : (a.roundTrip != null ? FSharpOption<Tuple<string, string>>.Some(new Tuple<string, string>(a.mirror.Name, roundTripText(a.roundTrip.Value))) : null)),
                              answers));
        }
    }
}
