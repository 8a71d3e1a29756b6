/*
 * Keeps the launcher window's build list, badges, buttons, progress line and notes in step with
 * the form's shared state, and runs the long jobs that change that state: refresh, download,
 * verify and uninstall. Each job first sets its own marker (refreshing, download, checking or
 * removing) and redraws, so updateControls locks the buttons. It then hands the work to background
 * and clears the marker in a finally block. Download, verify and uninstall finish through
 * jobEnded, which rebuilds the view from disk. Channel changes reset everything fetched for the
 * old channel before anything is redrawn.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class MainForm
{
    public partial class LauncherForm : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Sizes every item of a drop-down menu to one width and opens the menu under its button.
        /// The width is the larger of a fold over the items (seeded with 0) and the button width
        /// less 2. With a fold result of 80 and a 120-pixel button, each item becomes 118 wide and
        /// as tall as the button. AutoSize is turned off first, because an auto-sized item ignores
        /// a Size set on it.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal void showChoices(global::System.Windows.Forms.ContextMenuStrip menu, global::Theme.FlatButton field)
        {
            global::Microsoft.FSharp.Collections.FSharpList<global::System.Windows.Forms.ToolStripItem> toolStripItems = global::Microsoft.FSharp.Collections.SeqModule.ToList<global::System.Windows.Forms.ToolStripItem>(global::Microsoft.FSharp.Collections.SeqModule.Cast<global::System.Windows.Forms.ToolStripItem>(menu.Items));
            int widest = global::Microsoft.FSharp.Collections.ListModule.Fold<global::System.Windows.Forms.ToolStripItem, int>(global::MainForm.MaxItemWidth.Instance, 0, toolStripItems);
            int itemWidth;
            int fieldWidth = field.Width - 2;
            itemWidth = widest >= fieldWidth ? widest : fieldWidth;
            global::Microsoft.FSharp.Collections.FSharpList<global::System.Windows.Forms.ToolStripItem> rest = toolStripItems;
            // Walks the F# list node by node, where a node whose tail is null is the empty end.
            // Each item is visited once, and an empty menu skips the loop.
            for (global::Microsoft.FSharp.Collections.FSharpList<global::System.Windows.Forms.ToolStripItem> tailOrNull = rest.TailOrNull; tailOrNull != null; tailOrNull = rest.TailOrNull)
            {
                global::System.Windows.Forms.ToolStripItem item = rest.HeadOrDefault;
                item.AutoSize = false;
                item.Size = new global::System.Drawing.Size(itemWidth, field.Height);
                rest = tailOrNull;
            }
            // Keeps the menu at least as wide as the button; the height of 0 leaves the height
            // free.
            menu.MinimumSize = new global::System.Drawing.Size(field.Width, 0);
            // The point is relative to the button, so the menu opens flush under its bottom edge.
            menu.Show(field, new global::System.Drawing.Point(0, field.Height));
        }

        /// <summary>
        /// Gives None both when nothing is selected (SelectedIndex is -1) and when the index lies
        /// outside Items; otherwise the item is unboxed as a BuildVersion, which is the only type
        /// rebuildList puts in the list.
        /// </summary>
        internal global::Microsoft.FSharp.Core.FSharpOption<global::Dramelin.Launcher.BuildVersion> selectedVersion()
        {
            int selectedIndex = this.buildList.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < this.buildList.Items.Count)
            {
                return global::Microsoft.FSharp.Core.FSharpOption<global::Dramelin.Launcher.BuildVersion>.Some(global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<global::Dramelin.Launcher.BuildVersion>(this.buildList.Items[selectedIndex]));
            }
            return null;
        }

        /// <summary>
        /// Maps the selection back to its row in list.Rows, giving None when nothing is selected or
        /// when no row matches the selected version.
        /// </summary>
        internal global::Microsoft.FSharp.Core.FSharpOption<global::Dramelin.Launcher.Builds.BuildRow> selectedRow()
        {
            global::Microsoft.FSharp.Core.FSharpOption<global::Dramelin.Launcher.BuildVersion> selected = this.selectedVersion();
            if (selected == null)
            {
                return null;
            }
            global::Dramelin.Launcher.BuildVersion value = selected.Value;
            return global::Microsoft.FSharp.Collections.ListModule.TryFind<global::Dramelin.Launcher.Builds.BuildRow>(new global::MainForm.VersionMatch(value), list.Rows);
        }

        /// <summary>
        /// True only while a download runs whose channel equals the current channel and whose
        /// version equals the row's. The channel test keeps a download on another channel from
        /// marking a row that has the same version here.
        /// </summary>
        internal bool isDownloading(global::Dramelin.Launcher.Builds.BuildRow row)
        {
            global::Microsoft.FSharp.Core.FSharpOption<global::MainForm.ActiveDownload> running = download;
            if (running != null)
            {
                global::MainForm.ActiveDownload value = running.Value;
                if (value.channel.Equals(channel, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
                {
                    return value.version.Equals(row.Version, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same test as isDownloading, applied to a running verify check.
        /// </summary>
        internal bool isChecking(global::Dramelin.Launcher.Builds.BuildRow row)
        {
            global::Microsoft.FSharp.Core.FSharpOption<global::MainForm.ActiveCheck> running = checking;
            if (running != null)
            {
                global::MainForm.ActiveCheck value = running.Value;
                if (value.channel.Equals(channel, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
                {
                    return value.version.Equals(row.Version, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// A running job outranks the row's stored state: a download reads Recovering when it is a
        /// repair and Downloading otherwise, and a check reads Verifying. The text is upper-cased
        /// invariantly, so the badge does not change with the user's culture.
        /// </summary>
        internal string stateText(global::Dramelin.Launcher.Builds.BuildRow row)
        {
            global::Microsoft.FSharp.Core.FSharpOption<global::MainForm.ActiveDownload> running = download;
            string text;
            // running is tested as well as isDownloading so that running.Value is never read from
            // None.
            if (running != null && isDownloading(row))
            {
                global::MainForm.ActiveDownload value = running.Value;
                text = value.repair ? "Recovering" : "Downloading";
            }
            else
            {
                text = (isChecking(row) ? "Verifying" : global::Dramelin.Launcher.Builds.BuildRowModule.stateText(row));
            }
            return text.ToUpperInvariant();
        }

        /// <summary>
        /// IsNew wins over any state. Broken and LocalOnly get their own colors, and Incomplete and
        /// Available fall through to the plain color. Every other tag, Installed among them, takes
        /// the installed color.
        /// </summary>
        internal global::System.Drawing.Color stateColor(global::Dramelin.Launcher.Builds.BuildRow row)
        {
            if (row.IsNew)
            {
                return global::Theme.badgeNew;
            }
            switch (row.State.Tag)
            {
                default:
                    return global::Theme.badgeInstalled;
                case global::Dramelin.Launcher.Builds.BuildState.Tags.Broken:
                    return global::Theme.badgeBroken;
                case global::Dramelin.Launcher.Builds.BuildState.Tags.LocalOnly:
                    return global::Theme.badgeOrphan;
                case global::Dramelin.Launcher.Builds.BuildState.Tags.Incomplete:
                case global::Dramelin.Launcher.Builds.BuildState.Tags.Available:
                    break;
            }
            return global::Theme.badgePlain;
        }

        internal void setProgress(int value)
        {
            progressBar.Value = value;
        }

        /// <summary>
        /// Hiding the bar also empties the figures and resets the bar to 0, so the next job starts
        /// from a blank line.
        /// </summary>
        internal void showProgress(bool running)
        {
            progressBar.Visible = running;
            figures.Visible = running;
            if (!running)
            {
                figures.Fields = global::Microsoft.FSharp.Collections.FSharpList<string>.Empty;
                setProgress(0);
            }
        }

        /// <summary>
        /// showError and showInfo write the same planLabel and differ only in color; passing an
        /// empty string clears the line.
        /// </summary>
        internal void showError(string text)
        {
            planLabel.ForeColor = global::Theme.accent;
            planLabel.Text = text;
        }

        internal void showInfo(string text)
        {
            planLabel.ForeColor = global::Theme.text;
            planLabel.Text = text;
        }

        /// <summary>
        /// Selects the first item whose version matches; when none does, the current selection is
        /// left as it was.
        /// </summary>
        internal void select(global::Dramelin.Launcher.BuildVersion version)
        {
            global::Microsoft.FSharp.Core.FSharpOption<int> found = global::Microsoft.FSharp.Collections.SeqModule.TryFindIndex<global::Dramelin.Launcher.BuildVersion>(new global::MainForm.SameVersionIndex(version), global::Microsoft.FSharp.Collections.SeqModule.Cast<global::Dramelin.Launcher.BuildVersion>(buildList.Items));
            if (found != null)
            {
                buildList.SelectedIndex = found.Value;
            }
        }

        /// <summary>
        /// Rebuilds list from the index in use and from what Install finds on disk for this
        /// channel. buildList is only refilled when the count or the order of versions differs.
        /// When the same versions stand in the same order, Invalidate just repaints, so changed
        /// states show without losing the selection or the scroll position.
        /// </summary>
        internal void rebuildList()
        {
            list = global::Dramelin.Launcher.Builds.merge(listIndex, global::Dramelin.Launcher.Install.installed(layout, channel), global::Dramelin.Launcher.Install.incomplete(layout, channel), global::Dramelin.Launcher.Install.broken(layout, channel));
            // Read before any clearing, because Items.Clear drops the selection.
            var selected = selectedVersion();
            FSharpList<global::Dramelin.Launcher.BuildVersion> versions = ListModule.Map<global::Dramelin.Launcher.Builds.BuildRow, global::Dramelin.Launcher.BuildVersion>(global::MainForm.RowVersion.Instance, this.list.Rows);

            // Check if need reordering / full refresh
            if (buildList.Items.Count != versions.Length || !SeqModule.ForAll2<global::Dramelin.Launcher.BuildVersion, global::Dramelin.Launcher.BuildVersion>(global::MainForm.VersionEquality.Instance, SeqModule.Cast<global::Dramelin.Launcher.BuildVersion>(buildList.Items), versions))
            {
                // BeginUpdate and EndUpdate suspend painting, so the refill draws once instead of
                // once per item.
                buildList.BeginUpdate();
                buildList.Items.Clear();
                foreach (global::Dramelin.Launcher.BuildVersion version in versions)
                {
                    buildList.Items.Add(version);
                }
                buildList.EndUpdate();

                // Re-selects the old version if it is still listed; if it is gone, the list is
                // left with nothing selected.
                if (selected != null)
                {
                    select(selected.Value);
                }
            }
            else
            {
                buildList.Invalidate();
            }
        }

        internal void updateNotice()
        {
            var option = global::Dramelin.Launcher.Presentation.notice(channel, offlineSince, fetchError);
            // None is null, so the type pattern fails for it and the else branch blanks the
            // notice.
            if (option is FSharpOption<string> text)
            {
                noticeLabel.Text = text.Value;
                noticeLabel.BackColor = global::Theme.fillHot;
            }
            else
            {
                noticeLabel.Text = "";
                noticeLabel.BackColor = global::Theme.bg;
            }
        }

        /// <summary>
        /// Derives the buttons' enabled states, the action button's label and the idle progress
        /// line from the job markers and the selected row's state. It is called after every marker
        /// change, so any new job must set and clear a marker for the buttons to follow it.
        /// </summary>
        internal void updateControls()
        {
            // busy counts download, check and removal; a running refresh only locks the refresh
            // button further down.
            bool busy = (download != null) || (checking != null) || removing;
            var option = selectedRow();
            FSharpOption<global::Dramelin.Launcher.Builds.BuildState> state = null;
            if (option != null)
            {
                state = FSharpOption<global::Dramelin.Launcher.Builds.BuildState>.Some(option.Value.State);
            }
            // True when the selected row is the target of the running download or check.
            bool downloading = option != null && (isDownloading(option.Value) || isChecking(option.Value));
            // Needs both an index entry for the row and a freshly fetched index; a saved offline
            // index only feeds listIndex and leaves index None.
            bool hasIndex = option != null
                    && option.Value.Entry != null
                    && index != null;

            downloadButton.Text = (global::Dramelin.Launcher.Presentation.actionLabel(downloading, hasIndex, state));
            bool canDownload;
            if (busy)
            {
                // While busy, the action button stays enabled only on the row whose job is
                // running; every other row is locked.
                canDownload = downloading;
            }
            else if (state == null)
            {
                canDownload = false;
            }
            else
            {
                // Incomplete and Available rows need data from the fetched index, so they wait for
                // hasIndex; Installed, Broken and LocalOnly rows act on local files and are always
                // enabled.
                switch (state.Value.Tag)
                {
                    case global::Dramelin.Launcher.Builds.BuildState.Tags.Incomplete:
                    case global::Dramelin.Launcher.Builds.BuildState.Tags.Available:
                        canDownload = hasIndex;
                        break;
                    default:
                        canDownload = true;
                        break;
                }
            }
            downloadButton.Enabled = canDownload;

            // Only when idle: while a job runs, its own progress drives the bar, and this code
            // must not overwrite it.
            if (download == null && checking == null && !removing)
            {
                if (option != null && option.Value.State.Equals(global::Dramelin.Launcher.Builds.BuildState.Incomplete, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
                {
                    global::Dramelin.Launcher.Builds.BuildRow row = option.Value;
                    // For 300 MB staged of a 1200 MB build, the figures read both sizes and the
                    // bar gets 300 * 1000 / 1200 = 250. Min caps it at 1000 when more is staged
                    // than the index lists.
                    long staged = global::Dramelin.Launcher.Install.stagedBytes(layout, channel, row.Version);
                    FSharpOption<long> totalSize = row.Entry != null ? row.Entry.Value.TotalSize : null;
                    // A missing or zero TotalSize hides the bar, which also keeps the division
                    // below from running with a zero divisor.
                    if (totalSize != null && totalSize.Value > 0L)
                    {
                        long dlSize = totalSize.Value;
                        showProgress(true);
                        FSharpFunc<string, FSharpFunc<string, string>> format = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, global::Microsoft.FSharp.Core.Unit, string, string, global::System.Tuple<string, string>>("%s / %s"));
                        figures.Fields = global::Microsoft.FSharp.Collections.FSharpList<string>.Cons(global::Microsoft.FSharp.Core.FSharpFunc<string, string>.InvokeFast<string>(new global::MainForm.PartialStringApply(format), global::Dramelin.Launcher.Presentation.sizeText(staged), global::Dramelin.Launcher.Presentation.sizeText(dlSize)), global::Microsoft.FSharp.Collections.FSharpList<string>.Empty);
                        setProgress((int)global::Microsoft.FSharp.Core.Operators.Min(1000L, staged * 1000L / dlSize));
                    }
                    else
                    {
                        showProgress(false);
                    }
                }
                else
                {
                    showProgress(false);
                }
            }

            bool canPlay;
            if (busy || state == null)
            {
                canPlay = false;
            }
            else
            {
                // Only states with files on disk can be started; Incomplete and Available cannot.
                switch (state.Value.Tag)
                {
                    case global::Dramelin.Launcher.Builds.BuildState.Tags.Installed:
                    case global::Dramelin.Launcher.Builds.BuildState.Tags.Broken:
                    case global::Dramelin.Launcher.Builds.BuildState.Tags.LocalOnly:
                        canPlay = true;
                        break;
                    default:
                        canPlay = false;
                        break;
                }
            }
            playButton.Enabled = canPlay;

            bool canUninstall;
            if (!busy && state != null)
            {
                canUninstall = global::Dramelin.Launcher.Presentation.canUninstall(state.Value);
            }
            else
            {
                canUninstall = false;
            }
            uninstallButton.Enabled = canUninstall;
            browseConfigButton.Enabled = (!busy);
            mirrorButton.Enabled = (!busy);
            channelButton.Enabled = (!busy);
            refreshButton.Enabled = !busy && !refreshing;
            // While a refresh runs, the label reads Checking... and the method returns early,
            // leaving the last check time unshown.
            if (refreshing)
            {
                checkedLabel.Text = "Checking...";
                return;
            }
            if (checkedAt != null)
            {
                DateTime checkedTime = checkedAt.Value;
                // The invariant culture and a fixed pattern keep the time format the same in every
                // locale.
                checkedLabel.Text = "Checked " + checkedTime.ToString("yyyy-MM-dd HH:mm", global::System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                checkedLabel.Text = "";
            }
        }

        /// <summary>
        /// Folding CRLF to LF first keeps mixed endings from gaining doubled carriage returns.
        /// "a\r\nb\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc", which a multi-line TextBox needs
        /// in order to break lines.
        /// </summary>
        internal string normalizeNewlines(string text)
        {
            return text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        /// <summary>
        /// None stands for Auto: runDownload switches to Auto by clearing settings.Mirror.
        /// </summary>
        internal FSharpOption<string> chosenMirror()
        {
            return global::Dramelin.Launcher.Presentation.mirrorChoice(mirrors, settings.Mirror);
        }

        internal void updateMirrors()
        {
            // The mirror picker is shown only when more than one mirror is known, but its label is
            // kept current either way.
            bool several = mirrors.Length > 1;
            mirrorTitle.Visible = several;
            mirrorButton.Visible = several;
            mirrorButton.Text = global::Dramelin.Launcher.Presentation.mirrorLabel(mirrors, settings.Mirror);
        }

        /// <summary>
        /// expected is false only when the index entry lists no changelogs; a row without an entry
        /// still counts as expecting one. choose then gives one of three outcomes: NoChangelog,
        /// NotAvailable, or a text, possibly in another language. With Ru wanted and an En text
        /// shown, the box reads "Not available in Russian, showing English", a blank line, then the
        /// body. Any locale other than Ru is named English.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal void showNotes(global::Dramelin.Launcher.Builds.BuildRow row, FSharpMap<global::Dramelin.Launcher.Locale, string> texts)
        {
            bool expected;
            FSharpOption<global::Dramelin.Launcher.IndexVersion> entry = row.Entry;
            expected = (entry == null || !entry.Value.Changelogs.IsEmpty);
            // The two locale buttons highlight whichever locale is current.
            enButton.Accent = notesLocale.Equals(global::Dramelin.Launcher.Locale.En, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            ruButton.Accent = notesLocale.Equals(global::Dramelin.Launcher.Locale.Ru, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            global::Dramelin.Launcher.Changelogs.Shown shown = global::Dramelin.Launcher.Changelogs.choose(texts, notesLocale, expected);
            string notes;
            if (!shown.IsNoChangelog)
            {
                if (!shown.IsNotAvailable)
                {
                    global::Dramelin.Launcher.Changelogs.Shown.Text text = (global::Dramelin.Launcher.Changelogs.Shown.Text)shown;
                    FSharpOption<global::Dramelin.Launcher.Locale> fallbackFrom = text.fallbackFrom;
                    if (fallbackFrom != null)
                    {
                        global::Dramelin.Launcher.Locale wanted = fallbackFrom.Value;
                        string body = text.text;
                        global::Dramelin.Launcher.Locale locale = text.locale;
                        FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>("Not available in %s, showing %s\r\n\r\n%s"));
                        string wantedName = (wanted.Tag == global::Dramelin.Launcher.Locale.Tags.Ru) ? "Russian" : "English";
                        notes = FSharpFunc<string, string>.InvokeFast<string, string>(new global::MainForm.FallbackNoticeFormatter(format), wantedName, (locale.Tag == global::Dramelin.Launcher.Locale.Tags.Ru) ? "Russian" : "English", normalizeNewlines(body));
                    }
                    else
                    {
                        notes = normalizeNewlines(text.text);
                    }
                }
                else
                {
                    notes = "The changelog is not available offline";
                }
            }
            else
            {
                notes = "No changelog";
            }
            notesBox.Text = notes;
        }

        /// <summary>
        /// The list is rebuilt first, so selectedRow inside updateControls sees the new rows.
        /// </summary>
        internal void refreshView()
        {
            rebuildList();
            updateNotice();
            updateMirrors();
            updateControls();
        }

        /// <summary>
        /// Writes the current settings through background. selectChannel and runDownload do not
        /// await the task, while play returns it to its caller.
        /// </summary>
        internal Task<Unit> saveSettings()
        {
            return global::MainForm.background<Unit>(new global::MainForm.SaveSettingsWork(this));
        }

        /// <summary>
        /// Tries, in order: the last launched build if it was on this channel and is among the
        /// candidate rows, then the first candidate, then the first row of any state. An empty list
        /// leaves nothing selected.
        /// </summary>
        internal void selectInitial()
        {
            FSharpList<global::Dramelin.Launcher.Builds.BuildRow> candidates = global::Microsoft.FSharp.Collections.ListModule.Filter<global::Dramelin.Launcher.Builds.BuildRow>(global::MainForm.InstalledOrLocalMatcher.Instance, list.Rows);
            FSharpOption<global::Dramelin.Launcher.Builds.BuildRow> lastRow;
            var option = settings.LastLaunched;
            if (option != null
                && option.Value.Item1.Equals(channel, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
            {
                var lastVersion = option.Value.Item2;
                lastRow = global::Microsoft.FSharp.Collections.ListModule.TryFind<global::Dramelin.Launcher.Builds.BuildRow>(new global::MainForm.BuildVersionFilter(lastVersion), candidates);
            }
            else
            {
                lastRow = null;
            }
            var rows = list.Rows;
            if (lastRow != null)
            {
                select(lastRow.Value.Version);
            }
            else if (!candidates.IsEmpty)
            {
                select(candidates.HeadOrDefault.Version);
            }
            else if (!rows.IsEmpty)
            {
                select(rows.HeadOrDefault.Version);
            }
        }

        /// <summary>
        /// Does nothing for the current channel. Otherwise it saves the new channel, keeping the
        /// other settings, and drops the fetched and saved index, the error, the offline time and
        /// the check time. refreshView then rebuilds the list without the old channel's index, and
        /// the ChannelChangedEvent job runs through fire, so its failure lands on the plan line.
        /// </summary>
        internal void selectChannel(global::Dramelin.Launcher.Channel ch)
        {
            if (!ch.Equals(this.channel, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
            {
                channel = ch;
                channelButton.Text = ((ch.Tag == global::Dramelin.Launcher.Channel.Tags.Testing) ? "Testing" : "Production");
                global::Dramelin.Launcher.Settings.LauncherConfig current = settings;
                settings = new global::Dramelin.Launcher.Settings.LauncherConfig(channel, current.LastLaunched, current.NotesLocale, current.Mirror);
                saveSettings();
                index = null;
                listIndex = null;
                fetchError = null;
                offlineSince = null;
                checkedAt = null;
                // Clearing first drops the selection, so rebuildList carries no version of the old
                // channel over.
                buildList.Items.Clear();
                notesBox.Text = "";
                showInfo("");
                refreshView();
                fire(new global::MainForm.ChannelChangedEvent(this));
            }
        }

        /// <summary>
        /// Works only while no download, check or removal runs. Hiding the field switches back to
        /// Production, so a hidden picker never leaves Testing in force.
        /// </summary>
        internal void toggleChannelField()
        {
            if (download == null && checking == null && !removing)
            {
                bool value = !channelButton.Visible;
                channelTitle.Visible = value;
                channelButton.Visible = value;
                if (!value)
                {
                    selectChannel(global::Dramelin.Launcher.Channel.Production);
                }
            }
        }

        /// <summary>
        /// Starts a job on the UI thread. The job's awaits come back to the UI thread, so only a
        /// failure needs handling here: it is shown on the plan line, never rethrown.
        /// </summary>
        internal async void fire(FSharpFunc<Unit, Task<Unit>> job)
        {
            try
            {
                // The job is invoked with null, F#'s unit value.
                await job.Invoke(null);
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// Ends a download, check or removal: the view follows what changed on disk, and a close
        /// that FormClosingAction held back goes ahead now that nothing runs.
        /// </summary>
        internal void jobEnded()
        {
            refreshView();
            if (closeWhenIdle)
                Close();
        }

        internal async Task<Unit> refresh()
        {
            // One check at a time; the refresh button is locked while one runs.
            if (refreshing)
                return null;
            // Set before updateControls, so the refresh button is already locked when the window
            // redraws.
            refreshing = true;
            updateControls();
            // The channel is captured so the answer can be checked against the channel in force
            // after the await.
            global::Dramelin.Launcher.Channel ch = channel;
            global::Dramelin.Launcher.Mirrors.Refreshed refreshed;
            try
            {
                refreshed = await global::MainForm.background(new global::MainForm.MirrorRefreshFunc { @this = this, channel = ch, held = index });
            }
            finally
            {
                // In the finally block so that a throwing fetch still unlocks the refresh button;
                // the exception then reaches the caller.
                refreshing = false;
                updateControls();
            }
            // The channel changed while this ran: its answer is stale, so check the new channel.
            if (!ch.Equals(channel, LanguagePrimitives.GenericEqualityComparer))
                return await refresh();
            // Every mirror in force, silent ones too (the picker dims them and notes "no answer"),
            // with those of a newer mirror list the refresh saved.
            mirrors = global::Dramelin.Launcher.Mirrors.known(layout, keys, options.mirrors);
            silentMirrors = global::Dramelin.Launcher.Presentation.silentMirrors(refreshed.Answers);
            mirrorNotes = global::Dramelin.Launcher.Presentation.mirrorNotes(refreshed.Answers);
            // Local time, as shown by updateControls.
            checkedAt = FSharpOption<DateTime>.Some(DateTime.Now);
            if (refreshed.Index.IsOk)
            {
                index = FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>>.Some(refreshed.Index.ResultValue);
                listIndex = FSharpOption<global::Dramelin.Launcher.Index>.Some(refreshed.Index.ResultValue.Value);
                fetchError = null;
                offlineSince = null;
            }
            else
            {
                // Without a fresh index nothing can be downloaded; the list falls back to the
                // saved index when the failure means the mirrors could not be reached or trusted.
                index = null;
                fetchError = FSharpOption<global::Dramelin.Launcher.UpdateError>.Some(refreshed.Index.ErrorValue);
                // offlineIndex receives the error, so it decides whether the failure allows
                // falling back to the saved index for this channel.
                FSharpOption<global::Dramelin.Launcher.Install.SavedIndex> saved = global::Dramelin.Launcher.Install.offlineIndex(layout, keys, ch, refreshed.Index.ErrorValue);
                listIndex = saved != null ? FSharpOption<global::Dramelin.Launcher.Index>.Some(saved.Value.Document.Value) : null;
                // The saved time feeds updateNotice's offline notice; with no saved index both
                // stay None and the list shows only local builds.
                offlineSince = saved != null ? FSharpOption<DateTime>.Some(saved.Value.SavedAt) : null;
            }
            refreshView();
            // A selection the user made survives a refresh; selectInitial runs only when nothing
            // is selected.
            if (selectedVersion() == null)
                selectInitial();
            return await showSelectedNotes();
        }

        /// <summary>
        /// Shows the notes of the selected row, from the cache, or read (or fetched) in the
        /// background. A selection that moved on meanwhile is left to its own call.
        /// </summary>
        internal async Task<Unit> showSelectedNotes()
        {
            FSharpOption<global::Dramelin.Launcher.Builds.BuildRow> option = selectedRow();
            if (option == null)
            {
                notesBox.Text = "";
                return null;
            }
            global::Dramelin.Launcher.Builds.BuildRow row = option.Value;
            (global::Dramelin.Launcher.Channel, global::Dramelin.Launcher.BuildVersion) key = (channel, row.Version);
            FSharpMap<global::Dramelin.Launcher.Locale, string> texts;
            if (!changelogs.TryGetValue(key, out texts))
            {
                // online is true only with a fetched index and an index entry for the row.
                texts = await global::MainForm.background(new global::MainForm.LocaleLoader { @this = this, row = row, channel = channel, online = index != null && row.Entry != null });
                // Nothing found is not kept, so a later look can still find the texts.
                if (!texts.IsEmpty)
                    changelogs[key] = texts;
            }
            FSharpOption<global::Dramelin.Launcher.Builds.BuildRow> now = selectedRow();
            // The selection or the channel may have changed during the await. The notes are shown
            // only if both still match; otherwise the newer call shows its own.
            if (now != null && now.Value.Version.Equals(row.Version, LanguagePrimitives.GenericEqualityComparer) && key.Item1.Equals(channel, LanguagePrimitives.GenericEqualityComparer))
                showNotes(now.Value, texts);
            return null;
        }

        /// <summary>
        /// Downloads (repair false: Download or Resume) or recovers (repair true) one build of the
        /// current channel from the fetched index.
        /// </summary>
        internal async Task<Unit> runDownload(global::Dramelin.Launcher.BuildVersion version, bool repair)
        {
            // Reads index.Value directly, so a fetched index must be in place when this runs.
            global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index> idx = index.Value;
            // entry is None for a version the index does not list; then TotalSize stays None and
            // the mirror check below is skipped.
            FSharpOption<global::Dramelin.Launcher.IndexVersion> entry = ListModule.TryFind(new global::MainForm.VersionMatchPredicate(version), idx.Value.versions);
            global::Dramelin.Launcher.Channel ch = channel;
            FSharpList<global::Dramelin.Launcher.MirrorEntry> from = global::Dramelin.Launcher.Presentation.downloadMirrors(mirrors, chosenMirror());
            global::System.Threading.CancellationTokenSource cancellation = new global::System.Threading.CancellationTokenSource();
            // Holds the URLs of all known mirrors, not just those the download will use.
            FSharpList<global::Dramelin.Launcher.MirrorUrl> listed = ListModule.Map(global::MainForm.MirrorUrlSelector.Instance, global::Dramelin.Launcher.Mirrors.known(layout, keys, options.mirrors));
            // Set before refreshView, so the row shows Downloading and updateControls locks the
            // other controls at once.
            download = FSharpOption<global::MainForm.ActiveDownload>.Some(new global::MainForm.ActiveDownload(ch, version, cancellation, entry != null ? entry.Value.TotalSize : null, repair, listed));
            latestProgress = null;
            speed.Reset();
            clock.Restart();
            showInfo("");
            showProgress(true);
            refreshView();
            global::MainForm.JobOutcome outcome;
            try
            {
                // A chosen mirror that answers it lacks the build is offered a switch to Auto, which
                // downloads from the mirrors that have it; refusing stops here.
                if (chosenMirror() != null && entry != null)
                {
                    Tuple<FSharpList<global::Dramelin.Launcher.MirrorEntry>, FSharpList<global::Dramelin.Launcher.UpdateError>> holding = await global::Dramelin.Launcher.Mirrors.holding(client, ch, entry.Value, from, global::System.Threading.CancellationToken.None);
                    // Both lists empty means no mirror holds the build and none failed. Errors
                    // alone do not trigger the question.
                    if (holding.Item1.IsEmpty && holding.Item2.IsEmpty)
                    {
                        if (global::Dialog.ask(this, Text, global::Dramelin.Launcher.Presentation.switchToAutoQuestion(from.Head, version), "Switch to Auto", "Cancel"))
                        {
                            global::Dramelin.Launcher.Settings.LauncherConfig current = settings;
                            settings = new global::Dramelin.Launcher.Settings.LauncherConfig(current.Channel, current.LastLaunched, current.NotesLocale, null);
                            saveSettings();
                            updateMirrors();
                            // After switching to Auto, the download uses every known mirror.
                            from = mirrors;
                        }
                        else
                            cancellation.Cancel();
                    }
                }
                outcome = cancellation.IsCancellationRequested ? global::MainForm.JobOutcome.Stopped : await global::MainForm.background(new global::MainForm.DownloadTask { @this = this, version = version, repair = repair, idx = idx, channel = ch, from = from, cancellation = cancellation, report = new global::MainForm.ProgressStateSetter { owner = this } });
            }
            finally
            {
                // The finally block clears the marker even when the download throws, so the
                // controls never stay locked.
                download = null;
                latestProgress = null;
                showProgress(false);
            }
            switch (outcome)
            {
                case global::MainForm.JobOutcome.Done done:
                    showInfo(done.text);
                    // A new build may carry a newer launcher: the root copy follows it.
                    FSharpResult<global::Dramelin.Launcher.Launch.RootLauncher, global::Dramelin.Launcher.UpdateError> root = await global::MainForm.background(new global::MainForm.MaintainRootFunc { owner = this });
                    if (root.IsError)
                        showError(global::Dramelin.Launcher.UpdateErrorModule.message(root.ErrorValue));
                    break;
                case global::MainForm.JobOutcome.Failed failed:
                    showError(global::Dramelin.Launcher.UpdateErrorModule.message(failed.Item));
                    break;
                // Stopped clears the plan line.
                default:
                    showInfo("");
                    break;
            }
            // Installing saved the build's notes beside it; what was cached may be stale.
            changelogs.Remove((ch, version));
            jobEnded();
            return null;
        }

        /// <summary>
        /// Checks an installed build's files against its manifest; the Verify path of the action
        /// button (BuildSelectedMessage).
        /// </summary>
        internal async Task<Unit> verify(global::Dramelin.Launcher.Builds.BuildRow row)
        {
            global::Dramelin.Launcher.Channel ch = channel;
            global::System.Threading.CancellationTokenSource cancellation = new global::System.Threading.CancellationTokenSource();
            // Set before refreshView, so the row reads Verifying and other actions lock.
            checking = FSharpOption<global::MainForm.ActiveCheck>.Some(new global::MainForm.ActiveCheck(ch, row.Version, cancellation));
            latestProgress = null;
            // Only the clock restarts here; unlike a download, no speed is reset.
            clock.Restart();
            showInfo("");
            showProgress(true);
            refreshView();
            FSharpOption<FSharpResult<global::Dramelin.Launcher.Verify.Report, global::Dramelin.Launcher.UpdateError>> result;
            try
            {
                result = await global::MainForm.background(new global::MainForm.VerifyTask { @this = this, version = row.Version, channel = ch, cancellation = cancellation, report = new global::MainForm.ProgressReporter { @this = this } });
            }
            finally
            {
                checking = null;
                latestProgress = null;
                showProgress(false);
            }
            // None is a stopped check: nothing to report.
            if (result != null)
            {
                // An error stops the check, a sound report is shown as info, and any other report
                // names the broken files as an error.
                if (result.Value.IsError)
                    showError(global::Dramelin.Launcher.UpdateErrorModule.message(result.Value.ErrorValue));
                else if (global::Dramelin.Launcher.Verify.ReportModule.isSound(result.Value.ResultValue))
                    showInfo(global::Dramelin.Launcher.Presentation.verifiedText(row.Version, result.Value.ResultValue));
                else
                    showError(global::Dramelin.Launcher.Presentation.brokenText(row.Version, result.Value.ResultValue));
            }
            jobEnded();
            return null;
        }

        internal async Task<Unit> uninstall(global::Dramelin.Launcher.BuildVersion version, global::Dramelin.Launcher.Builds.BuildState state)
        {
            // Choosing Keep returns at once with nothing changed.
            if (!global::Dialog.ask(this, Text, global::Dramelin.Launcher.Presentation.uninstallQuestion(version, state), "Uninstall", "Keep"))
                return null;
            global::Dramelin.Launcher.Channel ch = channel;
            removing = true;
            latestProgress = null;
            showInfo("");
            showProgress(true);
            // Only updateControls runs here; the list is rebuilt by jobEnded once the files are
            // gone.
            updateControls();
            FSharpResult<global::Dramelin.Launcher.Remove.Removed, global::Dramelin.Launcher.UpdateError> result;
            try
            {
                result = await global::MainForm.background(new global::MainForm.RemoveTask { @this = this, version = version, channel = ch, report = new global::MainForm.VerifyProgressStateSetter { owner = this } });
            }
            finally
            {
                removing = false;
                latestProgress = null;
                showProgress(false);
            }
            if (result.IsOk)
                showInfo(global::Dramelin.Launcher.Presentation.uninstalledText(version, result.ResultValue));
            else
                showError(global::Dramelin.Launcher.UpdateErrorModule.message(result.ErrorValue));
            // Removing the cache entry lets the notes be read again if the build reappears.
            changelogs.Remove((ch, version));
            jobEnded();
            return null;
        }

        internal Task<Unit> play(global::Dramelin.Launcher.Channel channel, global::Dramelin.Launcher.BuildVersion version)
        {
            // No control gives extra arguments to the game.
            FSharpResult<int, global::Dramelin.Launcher.UpdateError> started = global::Dramelin.Launcher.Launch.start(layout, channel, version, "");
            // On failure the settings are left untouched, so LastLaunched still names the previous
            // build.
            if (started.IsError)
            {
                showError(global::Dramelin.Launcher.UpdateErrorModule.message(started.ErrorValue));
                return Task.FromResult<Unit>(null);
            }
            showInfo("");
            // The started build is the one selected on the next start.
            global::Dramelin.Launcher.Settings.LauncherConfig current = settings;
            // The stored pair keeps the passed channel, which selectInitial compares against the
            // channel in force.
            settings = new global::Dramelin.Launcher.Settings.LauncherConfig(current.Channel, FSharpOption<Tuple<global::Dramelin.Launcher.Channel, global::Dramelin.Launcher.BuildVersion>>.Some(new Tuple<global::Dramelin.Launcher.Channel, global::Dramelin.Launcher.BuildVersion>(channel, version)), current.NotesLocale, current.Mirror);
            return saveSettings();
        }

        /// <summary>
        /// Starts in the folder with the expected config file name. CheckFileExists makes the
        /// dialog refuse a missing file, and cancelling returns with no message. The import result,
        /// success or error text, goes to the plan line.
        /// </summary>
        internal void browseConfig()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Import game config";
                dialog.Filter = "Game config (*.cfg)|*.cfg|All files (*.*)|*.*";
                dialog.FileName = global::Dramelin.Launcher.UserData.configName;
                dialog.CheckFileExists = true;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                FSharpResult<global::Dramelin.Launcher.UserData.Imported, string> imported = global::Dramelin.Launcher.UserData.importConfig(layout, dialog.FileName);
                if (imported.IsOk)
                    showInfo(global::Dramelin.Launcher.Presentation.configText(dialog.FileName, imported.ResultValue));
                else
                    showError(imported.ErrorValue);
            }
        }
    }
}
