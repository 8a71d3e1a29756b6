/*
 * Defines the launcher's main window and the small result and task-wrapper types it uses.
 * JobOutcome is a closed set of three cases: Done with text, Failed with an UpdateError, and a
 * payload-free Stopped. Its equality, ordering and hashing compare the case tag first and the
 * payload second. BackgroundWork holds a function that produces a Task and runs it only when
 * Invoke is called. LauncherForm's constructor loads settings and the mirror list, builds nested
 * table layouts (header, toolbar, list and notes panels, status, action row), subscribes a handler
 * object to each event, starts a 200 ms timer and then sets initStage to 1. OnLoad, ProcessCmdKey
 * and Dispose each check initStage before they do anything else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Dramelin.Launcher;
using static Dramelin.Launcher.Builds;
using static Dramelin.Launcher.Install;
using static Dramelin.Launcher.Minisign;
using static Dramelin.Launcher.Mirror;
using static Dramelin.Launcher.Presentation;
using static Dramelin.Launcher.Settings;

public static partial class MainForm
{
    internal abstract partial class JobOutcome : IEquatable<JobOutcome>, IStructuralEquatable, IComparable<JobOutcome>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// True only for the Failed case; a type test, so no tag arithmetic is involved.
        /// </summary>
        internal bool IsFailed =>
            this is Failed;

        /// <summary>
        /// Returns the one shared instance held in _unique_Stopped, so callers do not allocate a
        /// new Stopped each time.
        /// </summary>
        internal static JobOutcome Stopped => _unique_Stopped;

        internal bool IsStopped =>
            this is _Stopped;

        /// <summary>
        /// Maps Done to 0, Failed to 1 and Stopped to 2, matching the Tags constants. This number
        /// fixes the sort order Done &lt; Failed &lt; Stopped. Any subclass other than _Stopped or
        /// Failed falls to 0.
        /// </summary>
        internal int Tag => !(this is _Stopped) ? !(this is Failed) ? 0 : 1 : 2;

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Backs the DebuggerDisplay attribute on each case. It renders the value with F#
            // structured %A formatting, with its flags and 0.8 precision.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JobOutcome, string>>(
                new PrintfFormat<FSharpFunc<JobOutcome, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// Produces the same structured %A rendering as the debugger display, so a logged outcome
        /// shows its case and payload.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JobOutcome, string>>(
                new PrintfFormat<FSharpFunc<JobOutcome, string>, Unit, string, string, JobOutcome>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Ordering is by tag first. For example, Done("x") against Failed(e) gives 0 - 1 = -1.
        /// When the tags match, Done compares its text ordinally, Failed delegates to UpdateError's
        /// structural comparison, and two Stopped values tie at 0. A null argument gives 1, so null
        /// sorts before every outcome.
        /// </summary>
        public int CompareTo(JobOutcome obj)
        {
            if (obj != null)
            {
                var tag = Tag;
                var otherTag = obj.Tag;
                if (tag == otherTag)
                {
                    if (this is Done done)
                    {
                        // The cast is safe here because equal tags mean obj is also Done.
                        return string.CompareOrdinal(done._text, ((Done)obj)._text);
                    }
                    if (this is Failed failed)
                    {
                        // The generic comparer lets the UpdateError payload compare its own fields
                        // structurally.
                        IComparer comp = LanguagePrimitives.GenericComparer;
                        return failed.item.CompareTo(((Failed)obj).item, comp);
                    }
                    return 0;
                }
                // The tag difference is at most ±2, so this subtraction cannot overflow.
                return tag - otherTag;
            }
            return 1;
        }

        /// <summary>
        /// Casts directly, so a non-JobOutcome argument throws InvalidCastException, while null
        /// becomes a null JobOutcome and returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((JobOutcome)obj);
        }

        /// <summary>
        /// Same rules as the typed CompareTo, except that the Failed payload uses the caller's
        /// comparer instead of the generic one.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (JobOutcome)obj;
            if (other != null)
            {
                var tag = Tag;
                var otherTag = other.Tag;
                if (tag == otherTag)
                {
                    if (this is Done done)
                    {
                        return string.CompareOrdinal(done._text, ((Done)other)._text);
                    }
                    if (this is Failed failed)
                    {
                        return failed.item.CompareTo(((Failed)other).item, comp);
                    }
                    return 0;
                }
                return tag - otherTag;
            }
            return 1;
        }

        /// <summary>
        /// Mixes a per-case seed into a constant. For Done the seed is 0, so the shift term is 0
        /// and the result is the constant plus the text hash, with a null text counted as 0. For
        /// Failed the seed is 1, giving (1&lt;&lt;6)+(1&gt;&gt;2) = 64 added to the constant and
        /// the payload hash. The additions wrap on overflow in the default unchecked context.
        /// Stopped just returns its tag, 2.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this is Done done)
            {
                var hash = 0;
                var text = done._text;
                return -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
            }
            if (this is Failed failed)
            {
                var hash = 1;
                return -1640531527 + (failed.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            }
            return Tag;
        }

        /// <summary>
        /// Uses the generic equality comparer so that hashing agrees with the structural Equals
        /// below.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Values are equal only when the tags match and the payloads match. Done uses ordinal
        /// string equality, so two null texts are equal. Failed defers to the payload with the
        /// given comparer. Every Stopped equals every other Stopped. A null argument is unequal.
        /// </summary>
        internal bool Equals(JobOutcome obj, IEqualityComparer comp)
        {
            if (obj != null)
            {
                if (Tag == obj.Tag)
                {
                    if (this is Done done)
                    {
                        return string.Equals(done._text, ((Done)obj)._text);
                    }
                    if (this is Failed failed)
                    {
                        return failed.item.Equals(((Failed)obj).item, comp);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Unlike CompareTo(object), a null or foreign-typed argument returns false instead of
        /// throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as JobOutcome;
            return other != null && this.Equals(other, comp);
        }

        /// <summary>
        /// Same case-by-case rules as the comparer overload, but the Failed payload uses its own
        /// Equals.
        /// </summary>
        public bool Equals(JobOutcome obj)
        {
            if (obj != null)
            {
                if (Tag == obj.Tag)
                {
                    if (this is Done done)
                    {
                        return string.Equals(done._text, ((Done)obj)._text);
                    }
                    if (this is Failed failed)
                    {
                        return failed.item.Equals(((Failed)obj).item);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sealed so that subclasses cannot make equality disagree with the sealed GetHashCode.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as JobOutcome;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Successful outcome carrying a text; the text may be null, and hashing and equality both
        /// allow for that.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(DoneDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class Done : JobOutcome
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _text;

            [DebuggerNonUserCode]
            internal Done(string _text)
            {
                this._text = _text;
            }

            [DebuggerNonUserCode]
            internal string text => _text;
        }

        /// <summary>
        /// Failure outcome carrying the UpdateError that caused it.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(FailedDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class Failed : JobOutcome
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly UpdateError item;

            [DebuggerNonUserCode]
            internal Failed(UpdateError item)
            {
                this.item = item;
            }

            [DebuggerNonUserCode]
            internal UpdateError Item => item;
        }

        /// <summary>
        /// Payload-free case. Because equality and ordering use only the tag, any two instances
        /// behave as one value.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(StoppedDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _Stopped : JobOutcome
        {
            [DebuggerNonUserCode]
            internal _Stopped()
            {
            }
        }

        /// <summary>
        /// Debugger proxy that exposes the Done payload, since the field itself is hidden from the
        /// debugger.
        /// </summary>
        [SpecialName]
        internal class DoneDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Done _obj;

            [DebuggerNonUserCode]
            public DoneDebugView(Done obj)
            {
                _obj = obj;
            }

            [DebuggerNonUserCode]
            public string text => _obj._text;
        }

        /// <summary>
        /// Debugger proxy that exposes the Failed payload under the name Item.
        /// </summary>
        [SpecialName]
        internal class FailedDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Failed _obj;

            [DebuggerNonUserCode]
            public FailedDebugView(Failed obj)
            {
                _obj = obj;
            }

            [DebuggerNonUserCode]
            public UpdateError Item => _obj.item;
        }

        /// <summary>
        /// Debugger proxy for Stopped; it has nothing to show beyond the case.
        /// </summary>
        [SpecialName]
        internal class StoppedDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal _Stopped _obj;

            [DebuggerNonUserCode]
            public StoppedDebugView(_Stopped obj)
            {
                _obj = obj;
            }
        }

        /// <summary>
        /// These constants must stay in step with the Tag property: Done 0, Failed 1, Stopped 2.
        /// </summary>
        internal static class Tags
        {
            public const int Done = 0;

            public const int Failed = 1;

            public const int Stopped = 2;
        }
    }

    /// <summary>
    /// Holds the work unstarted. The constructor only stores the function, so no task exists until
    /// Invoke is called.
    /// </summary>
    [Serializable]
    internal sealed class BackgroundWork<T>
    {
        /// <summary>
        /// A public, writable field, so the function can be swapped after construction.
        /// </summary>
        public FSharpFunc<Unit, Task<T>> work;

        public BackgroundWork(FSharpFunc<Unit, Task<T>> work)
        {
            this.work = work;
        }

        /// <summary>
        /// F# represents unit as null, so passing null supplies the unit argument the function
        /// expects.
        /// </summary>
        internal Task<T> Invoke() =>
            work.Invoke(null);
    }

    [Serializable]
    public partial class LauncherForm : Form
    {
        /// <summary>
        /// Start options; Root decides where the layout, and hence the settings, live.
        /// </summary>
        internal StartOptions options;
        /// <summary>
        /// A ref cell that points back at this form, filled in at the very start of the
        /// constructor.
        /// </summary>
        internal FSharpRef<LauncherForm> form;
        internal Layout layout;
        /// <summary>
        /// Public keys taken from TrustedKeys and handed to Mirrors.known when the mirror list is
        /// built.
        /// </summary>
        internal FSharpList<PublicKey> keys;
        internal MirrorClient client;
        internal LauncherConfig settings;
        internal Channel channel;
        /// <summary>
        /// F# options: null means None. All of these start empty in the constructor.
        /// </summary>
        internal FSharpOption<SignedDocument<Dramelin.Launcher.Index>> index;
        internal FSharpOption<Dramelin.Launcher.Index> listIndex;
        internal FSharpOption<UpdateError> fetchError;
        internal FSharpOption<DateTime> offlineSince;
        internal FSharpOption<DateTime> checkedAt;
        internal FSharpList<MirrorEntry> mirrors;
        /// <summary>
        /// Starts as an empty set and is held alongside mirrors and mirrorNotes.
        /// </summary>
        internal FSharpSet<string> silentMirrors;
        /// <summary>
        /// Maps a string key to a note string; starts empty.
        /// </summary>
        internal FSharpMap<string, string> mirrorNotes;
        internal bool refreshing;
        internal BuildList list;
        internal FSharpOption<ActiveDownload> download;
        internal FSharpOption<ActiveCheck> checking;
        internal bool removing;
        internal bool closeWhenIdle;
        internal FSharpOption<Dramelin.Launcher.Download.Progress> latestProgress;
        internal SpeedMeter speed;
        internal Stopwatch clock;
        /// <summary>
        /// Cache keyed by channel and build version; each entry maps a locale to its text.
        /// </summary>
        internal Dictionary<(Channel, BuildVersion), FSharpMap<Locale, string>> changelogs;
        /// <summary>
        /// Locale of the notes pane; it decides which of the EN and RU buttons starts accented.
        /// </summary>
        internal Locale notesLocale;

        internal Font bodyFont;
        internal Font titleFont;
        internal Font buttonFont;
        internal Font nameFont;
        internal Font footFont;

        internal Label channelTitle;
        internal Theme.FlatButton channelButton;
        internal ContextMenuStrip channelMenu;

        internal Theme.FlatButton refreshButton;
        internal Label checkedLabel;
        internal Label noticeLabel;
        internal int badgeLeft;
        internal int badgeRight;
        internal int nameX;
        internal ListBox buildList;

        internal Theme.FlatButton enButton;
        internal Theme.FlatButton ruButton;
        internal Theme.TextView notesBox;
        internal ContextMenuStrip notesMenu;

        internal Theme.Line planLabel;
        internal Theme.Bar progressBar;
        internal Theme.Figures figures;

        internal Label mirrorTitle;
        internal Theme.FlatButton mirrorButton;
        internal ContextMenuStrip mirrorMenu;

        internal Theme.FlatButton downloadButton;
        internal Theme.FlatButton playButton;
        internal Theme.FlatButton uninstallButton;
        internal Theme.FlatButton browseConfigButton;
        internal Timer timer;
        /// <summary>
        /// Zero until the constructor's last statement sets it to 1. OnLoad, ProcessCmdKey and
        /// Dispose call FailInit when it is below 1.
        /// </summary>
        internal int initStage;

        public LauncherForm(StartOptions options)
        {
            this.options = options;
            // The self reference is filled first, so handlers that read the form through it
            // never see null.
            form = new FSharpRef<LauncherForm>(null);
            form.contents = this;
            // The layout must exist before settings and mirrors, because both are read through it.
            layout = new Layout(options.Root);
            keys = TrustedKeys.PublicKeys;
            client = new MirrorClient(Mirror.defaultOptions);
            settings = Settings.load(layout);
            // The starting channel comes from the saved settings; it also decides whether the
            // channel picker is visible.
            channel = settings.Channel;
            index = null;
            listIndex = null;
            fetchError = null;
            offlineSince = null;
            checkedAt = null;
            mirrors = Dramelin.Launcher.Mirrors.known(layout, keys, options.mirrors);
            silentMirrors = SetModule.Empty<string>();
            mirrorNotes = MapModule.Empty<string, string>();
            refreshing = false;
            // The build list starts with no rows and a false flag until data arrives.
            list = new BuildList(FSharpList<BuildRow>.Empty, null, null, false);
            download = null;
            checking = null;
            removing = false;
            closeWhenIdle = false;
            latestProgress = null;
            speed = new SpeedMeter();
            clock = new Stopwatch();
            changelogs = new Dictionary<(Channel, BuildVersion), FSharpMap<Locale, string>>();
            // With no saved choice the notes follow the language of the UI, English for any other.
            FSharpOption<Locale> uiLocale = LocaleModule.tryParse(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            // A saved locale wins. Otherwise the UI culture's two-letter code is used if
            // LocaleModule.tryParse accepts it. Otherwise the locale is En. For example, with no
            // saved choice and a code that tryParse rejects, the notes start in English.
            notesLocale = settings.NotesLocale != null ? settings.NotesLocale.Value : uiLocale != null ? uiLocale.Value : Locale.En;

            // The form owns these fonts and releases them at the end of Dispose.
            bodyFont = Theme.font(10f, FontStyle.Regular);
            titleFont = Theme.font(8.25f, FontStyle.Bold);
            buttonFont = Theme.font(9.5f, FontStyle.Bold);
            nameFont = Theme.font(10f, FontStyle.Bold);
            footFont = Theme.font(8.25f, FontStyle.Regular);

            Text = "Dramelin Launcher";
            // The window icon is set only when Theme.icon yields a value; otherwise the default
            // icon stays.
            if (Theme.icon.Value != null)
                Icon = Theme.icon.Value.Value;
            BackColor = Theme.bg;
            ForeColor = Theme.text;
            Font = bodyFont;
            // Automatic scaling is off, so every size below is in raw pixels.
            AutoScaleMode = AutoScaleMode.None;
            // Starts at 960×600 and cannot be shrunk below 760×480.
            ClientSize = new Size(960, 600);
            MinimumSize = new Size(760, 480);

            // Header: the art on the left, the channel picker on the right: hidden until Ctrl+Alt+C,
            // unless the saved channel is Testing (a hidden picker means Production).
            var wordmark = new Theme.Picture(Theme.Mark.Wordmark);
            wordmark.Size = new Size(200, 40);
            var resp = new Theme.Picture(Theme.Mark.Resp);
            resp.Size = new Size(40, 40);
            channelTitle = title("Channel");
            channelTitle.Visible = channel.IsTesting;
            channelButton = button(channel.Tag == Channel.Tags.Testing ? "Testing" : "Production", false);
            channelButton.Drop = true;
            channelButton.Visible = channel.IsTesting;
            channelButton.Anchor = AnchorStyles.Right;
            channelMenu = new ContextMenuStrip();
            channelMenu.Renderer = new Theme.FieldMenuRenderer();
            channelMenu.BackColor = Theme.fill;
            channelMenu.ShowImageMargin = false;
            // Column 2 is empty and set to 100 percent, so it takes all spare width and pushes the
            // channel title and button to the right edge.
            var header = new TableLayoutPanel();
            header.Dock = DockStyle.Fill;
            header.AutoSize = true;
            header.ColumnCount = 5;
            header.RowCount = 1;
            header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            header.Controls.Add(wordmark, 0, 0);
            header.Controls.Add(resp, 1, 0);
            header.Controls.Add(channelTitle, 3, 0);
            header.Controls.Add(channelButton, 4, 0);

            // Toolbar: refresh, when the list was checked, and the offline notice.
            refreshButton = button("", false);
            refreshButton.Glyph = Theme.Glyph.RefreshGlyph;
            refreshButton.MinimumSize = new Size(30, 30);
            refreshButton.Size = refreshButton.MinimumSize;
            checkedLabel = new Label();
            checkedLabel.AutoSize = true;
            checkedLabel.Font = footFont;
            checkedLabel.ForeColor = Theme.dim;
            checkedLabel.Margin = new Padding(8, 9, 8, 0);
            noticeLabel = new Label();
            noticeLabel.AutoSize = true;
            noticeLabel.Font = footFont;
            noticeLabel.ForeColor = Theme.text;
            noticeLabel.Margin = new Padding(8, 6, 0, 0);
            noticeLabel.Padding = new Padding(6, 3, 6, 3);
            var toolbar = new FlowLayoutPanel();
            toolbar.Dock = DockStyle.Fill;
            toolbar.AutoSize = true;
            toolbar.WrapContents = false;
            toolbar.Controls.Add(refreshButton);
            toolbar.Controls.Add(checkedLabel);
            toolbar.Controls.Add(noticeLabel);

            // The build list with its column titles, and the notes with the language buttons.
            var listTitles = new Panel();
            listTitles.Dock = DockStyle.Fill;
            listTitles.Margin = new Padding(0);
            // Rows are painted by the DrawItem handler subscribed below, not by the ListBox.
            // IntegralHeight off lets the list fill its cell exactly instead of snapping to whole
            // rows.
            buildList = new ListBox();
            buildList.DrawMode = DrawMode.OwnerDrawFixed;
            buildList.BorderStyle = BorderStyle.None;
            buildList.IntegralHeight = false;
            buildList.BackColor = Theme.bg;
            buildList.ForeColor = Theme.text;
            buildList.Font = nameFont;
            buildList.Dock = DockStyle.Fill;
            Theme.darkScrollBars(buildList);
            // Exactly one of the two buttons is accented: RU when the locale is Ru, EN in every
            // other case.
            enButton = button("EN", notesLocale.Tag != Locale.Tags.Ru);
            ruButton = button("RU", notesLocale.Tag == Locale.Tags.Ru);
            enButton.MinimumSize = new Size(44, 26);
            ruButton.MinimumSize = new Size(44, 26);
            enButton.Size = enButton.MinimumSize;
            ruButton.Size = ruButton.MinimumSize;
            enButton.Margin = new Padding(0, 0, 4, 0);
            ruButton.Margin = new Padding(0);
            var locales = new FlowLayoutPanel();
            locales.Dock = DockStyle.Fill;
            locales.Margin = new Padding(12, 0, 0, 0);
            locales.WrapContents = false;
            locales.Controls.Add(enButton);
            locales.Controls.Add(ruButton);
            // ShortcutKeyDisplayString only shows the key text in the menu; it does not bind the
            // key.
            var copyItem = new ToolStripMenuItem("Copy");
            copyItem.ForeColor = Theme.text;
            copyItem.ShortcutKeyDisplayString = "Ctrl+C";
            var selectAllItem = new ToolStripMenuItem("Select all");
            selectAllItem.ForeColor = Theme.text;
            selectAllItem.ShortcutKeyDisplayString = "Ctrl+A";
            notesMenu = new ContextMenuStrip();
            notesMenu.Renderer = new Theme.MenuRenderer();
            notesMenu.ShowImageMargin = false;
            notesMenu.Items.Add(copyItem);
            notesMenu.Items.Add(selectAllItem);
            notesBox = new Theme.TextView();
            notesBox.Dock = DockStyle.Fill;
            notesBox.Margin = new Padding(12, 0, 0, 0);
            notesBox.BackColor = Theme.bg;
            notesBox.ForeColor = Theme.text;
            notesBox.Font = bodyFont;
            notesBox.ContextMenuStrip = notesMenu;
            Theme.darkScrollBars(notesBox);
            // LayoutSizeAction sizes column 0 and row 0 on Load; both must stay Absolute.
            var panels = new TableLayoutPanel();
            panels.Dock = DockStyle.Fill;
            panels.Margin = new Padding(0, 8, 0, 8);
            panels.ColumnCount = 2;
            panels.RowCount = 2;
            // Column 0 starts 354 px wide and row 0 starts 30 px high. The Load handler resizes
            // both.
            panels.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 354f));
            panels.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            panels.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            panels.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            panels.Controls.Add(listTitles, 0, 0);
            panels.Controls.Add(locales, 1, 0);
            panels.Controls.Add(buildList, 0, 1);
            panels.Controls.Add(notesBox, 1, 1);

            // Status: the plan line, and the bar with its figures while a job runs.
            planLabel = new Theme.Line();
            planLabel.Dock = DockStyle.Fill;
            planLabel.Height = 24;
            planLabel.ForeColor = Theme.text;
            // The bar and the figures start hidden.
            progressBar = new Theme.Bar();
            progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Height = 6;
            progressBar.Visible = false;
            figures = new Theme.Figures();
            figures.Font = footFont;
            figures.ForeColor = Theme.dim;
            figures.Margin = new Padding(12, 3, 0, 3);
            figures.Templates = FSharpList<string>.Cons("0000 MiB / 0000 MiB", FSharpList<string>.Cons("0000 KiB/s", FSharpList<string>.Cons("0:00:00", FSharpList<string>.Empty)));
            figures.Visible = false;
            // The plan line spans both columns of row 0. On row 1 the bar takes the remaining
            // width beside the auto-sized figures.
            var status = new TableLayoutPanel();
            status.Dock = DockStyle.Fill;
            status.AutoSize = true;
            status.ColumnCount = 2;
            status.RowCount = 2;
            status.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            status.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            status.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            status.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            status.Controls.Add(planLabel, 0, 0);
            status.SetColumnSpan(planLabel, 2);
            status.Controls.Add(progressBar, 0, 1);
            status.Controls.Add(figures, 1, 1);

            // Actions: the mirror picker (shown only with several mirrors) and the four buttons.
            mirrorTitle = title("Mirror");
            mirrorButton = button("Auto", false);
            mirrorButton.Drop = true;
            mirrorMenu = new ContextMenuStrip();
            mirrorMenu.Renderer = new Theme.FieldMenuRenderer();
            mirrorMenu.BackColor = Theme.fill;
            mirrorMenu.ShowImageMargin = false;
            // Download and Play are the accented buttons; Uninstall and Import config are plain.
            downloadButton = button("Download", true);
            playButton = button("Play", true);
            uninstallButton = button("Uninstall", false);
            browseConfigButton = button("Import config", false);
            // Column 2 is an empty filler, so the four buttons sit right-aligned in the order
            // Import config, Uninstall, Play, Download.
            var actions = new TableLayoutPanel();
            actions.Dock = DockStyle.Fill;
            actions.Margin = new Padding(0);
            actions.ColumnCount = 7;
            actions.RowCount = 1;
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            actions.Controls.Add(mirrorTitle, 0, 0);
            actions.Controls.Add(mirrorButton, 1, 0);
            actions.Controls.Add(browseConfigButton, 3, 0);
            actions.Controls.Add(uninstallButton, 4, 0);
            actions.Controls.Add(playButton, 5, 0);
            actions.Controls.Add(downloadButton, 6, 0);

            // LayoutSizeAction sets row 4 (the action row) on Load; it must stay Absolute.
            var main = new TableLayoutPanel();
            main.Dock = DockStyle.Fill;
            main.Padding = new Padding(16);
            main.ColumnCount = 1;
            main.RowCount = 5;
            main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            main.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            main.RowStyles.Add(new RowStyle(SizeType.Absolute, 34f));
            main.Controls.Add(header, 0, 0);
            main.Controls.Add(toolbar, 0, 1);
            main.Controls.Add(panels, 0, 2);
            main.Controls.Add(status, 0, 3);
            main.Controls.Add(actions, 0, 4);
            Controls.Add(main);

            // The timer runs for the window's life; a tick with no progress to show does nothing.
            timer = new Timer();
            // With a 200 ms interval the timer ticks about five times a second.
            timer.Interval = 200;

            // Each line builds an F# event from an add and remove pair for one control event, then
            // subscribes a handler object to it. Every handler object holds this form. Those that
            // also need a local control receive it too, such as listTitles, copyItem, or panels
            // and main. Every subscription is made after every control exists, so no handler can
            // see an unbuilt field.
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new HandleCreatedEventAdder(this), new HandleCreatedEventRemover(this), HandleCreatedEventHandlerFactory.Instance), new DarkTitleBarHandler { owner = this });
            CommonExtensions.AddToObservable<PaintEventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<PaintEventHandler, PaintEventArgs>(new TitlesPaintAdder(listTitles), new TitlesPaintRemover(listTitles), TitlesPaintHandlerFactory.Instance), new TitleHeaderPainter { owner = this, listTitles = listTitles });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new CopyClickAdder(copyItem), new CopyClickRemover(copyItem), CopyClickHandlerFactory.Instance), new CopyNotesHandler { owner = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new SelectAllClickAdder(selectAllItem), new SelectAllClickRemover(selectAllItem), ObjectEventHandlerFactory.Instance), new NotesSelectAllHandler { @this = this });
            CommonExtensions.AddToObservable<CancelEventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<CancelEventHandler, CancelEventArgs>(new ContextMenuOpeningAdder(notesMenu), new ContextMenuOpeningRemover(notesMenu), CancelEventHandlerFactory.Instance), new CopyEnabledUpdater { @this = this, copyItem = copyItem });
            CommonExtensions.AddToObservable<DrawItemEventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<DrawItemEventHandler, DrawItemEventArgs>(new ListDrawItemAdder(buildList), new ListDrawItemRemover(buildList), DrawItemHandlerFactory.Instance), new OwnerDrawAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new ListGotFocusAdder(buildList), new ListGotFocusRemover(buildList), ListGotFocusHandlerFactory.Instance), new BuildListRefresher { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new ListLostFocusAdder(buildList), new ListLostFocusRemover(buildList), ListLostFocusHandlerFactory.Instance), new BuildListRepainter { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new ListSelectionAdder(buildList), new ListSelectionRemover(buildList), ObjectEventHandlerFactory.Instance), new SelectedBuildChangedAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new FlatButtonClickAdder(channelButton), new FlatButtonClickRemover(channelButton), ChannelClickHandlerFactory.Instance), new ChannelMenuBuilder { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new FlatButtonClickAdder(refreshButton), new FlatButtonClickRemover(refreshButton), CallbackInvokerFactory.Instance), new RefreshClickAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new FlatButtonClickAdder(enButton), new FlatButtonClickRemover(enButton), CallbackInvokerFactory.Instance), new SetEnglishLocaleAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new FlatButtonClickAdder(ruButton), new FlatButtonClickRemover(ruButton), CallbackInvokerFactory.Instance), new SetRussianLocaleAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new DownloadClickAdder(downloadButton), new DownloadClickRemover(downloadButton), DownloadClickHandlerFactory.Instance), new CancelOrRunSelectedAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new MirrorClickAdder(mirrorButton), new MirrorClickRemover(mirrorButton), MirrorClickHandlerFactory.Instance), new MirrorMenuRefresher { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new UninstallClickAdder(uninstallButton), new UninstallClickRemover(uninstallButton), UninstallClickHandlerFactory.Instance), new UninstallRequestAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new PlayClickAdder(playButton), new PlayClickRemover(playButton), PlayClickHandlerFactory.Instance), new SelectedBuildPlayAction { @this = this });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new BrowseConfigClickAdder(browseConfigButton), new BrowseConfigClickRemover(browseConfigButton), BrowseConfigClickHandlerFactory.Instance), new BrowseConfigAction { @this = this });
            // The Tick handler is subscribed before timer.Start below, so no tick arrives without
            // a handler.
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new TimerTickAdder(timer), new TimerTickRemover(timer), TimerTickHandlerFactory.Instance), new TickAction { @this = this });
            // The Load handler receives the local panels and main tables, because only it resizes
            // their Absolute rows and columns.
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new LoadEventAdder(this), new LoadEventRemover(this), LoadEventHandlerFactory.Instance), new LayoutSizeAction { @this = this, panels = panels, main = main });
            CommonExtensions.AddToObservable<EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new ShownEventAdder(this), new ShownEventRemover(this), ShownEventHandlerFactory.Instance), new ShownInitAction { @this = this });
            CommonExtensions.AddToObservable<FormClosingEventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<FormClosingEventHandler, FormClosingEventArgs>(new FormClosingEventAdder(this), new FormClosingEventRemover(this), FormClosingEventHandlerFactory.Instance), new FormClosingAction { @this = this });
            timer.Start();
            // Set last, so the overrides' init checks pass only once every field above has been
            // assigned.
            initStage = 1;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (initStage < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
            // The base call raises Load, which runs the subscribed size handler. PerformLayout
            // then applies those sizes, so the notes box height read below is current.
            base.OnLoad(e);
            PerformLayout();
            var lineHeight = notesBox.Font.Height;
            // This grows the window so the notes box shows whole lines. For example, with a 17 px
            // line and a 300 px notes box, 300 % 17 = 11, so 6 px is added to the client height.
            // The zero check avoids division by zero.
            var leftover = lineHeight > 0 ? notesBox.ClientSize.Height % lineHeight : 0;
            if (leftover > 0)
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + lineHeight - leftover);
            // Centering happens after the height change, so the final size is what gets centered.
            CenterToScreen();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keys)
        {
            if (initStage < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
            switch (keys)
            {
                // The match is on the exact key combination, so adding Shift, for example, does
                // not toggle the field. Returning true stops the key from being processed further.
                case Keys.Control | Keys.Alt | Keys.C:
                    toggleChannelField();
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keys);
        }

        protected override void Dispose(bool disposing)
        {
            if (initStage < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
            // The timer and menus are not in the Controls tree, so base.Dispose would not reach
            // them. The client is released here too.
            if (disposing)
            {
                timer.Dispose();
                channelMenu.Dispose();
                mirrorMenu.Dispose();
                notesMenu.Dispose();
                ((IDisposable)client).Dispose();
            }
            base.Dispose(disposing);
            // Fonts are released only after base.Dispose has torn down the controls that use them.
            if (disposing)
                foreach (var font in FSharpList<Font>.Cons(bodyFont, FSharpList<Font>.Cons(nameFont,
                             FSharpList<Font>.Cons(titleFont, FSharpList<Font>.Cons(buttonFont,
                                 FSharpList<Font>.Cons(footFont, FSharpList<Font>.Empty))))))
                {
                    font.Dispose();
                }
        }

        /// <summary>
        /// Makes a small dim section caption. The text is upper-cased invariantly, so "Mirror"
        /// shows as "MIRROR".
        /// </summary>
        internal Label title(string text)
        {
            var label = new Label();
            label.Text = text.ToUpperInvariant();
            label.AutoSize = true;
            label.Font = titleFont;
            label.ForeColor = Theme.dim;
            label.Anchor = AnchorStyles.Left;
            return label;
        }

        /// <summary>
        /// Shared button style. The 96×30 minimum keeps short labels from shrinking, and callers
        /// such as the refresh and locale buttons override it afterwards.
        /// </summary>
        internal Theme.FlatButton button(string text, bool accent)
        {
            var flatButton = new Theme.FlatButton();
            flatButton.Text = text;
            flatButton.Accent = accent;
            flatButton.Font = buttonFont;
            flatButton.AutoSize = true;
            flatButton.MinimumSize = new Size(96, 30);
            flatButton.Padding = new Padding(12, 0, 12, 0);
            return flatButton;
        }

        /// <summary>
        /// Builds a left-aligned menu entry with invariant upper-case text for the picker menus.
        /// </summary>
        internal ToolStripMenuItem choiceItem(string text)
        {
            var toolStripMenuItem = new ToolStripMenuItem(text.ToUpperInvariant());
            toolStripMenuItem.ForeColor = Theme.text;
            toolStripMenuItem.TextAlign = ContentAlignment.MiddleLeft;
            return toolStripMenuItem;
        }
    }
}
