using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;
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
        internal bool IsFailed =>
            this is Failed;

        /// <summary>
        /// Stopped has no payload, so every Stopped outcome is this one shared instance. Equality
        /// on it still goes through Tag, not through reference identity.
        /// </summary>
        internal static JobOutcome Stopped => _unique_Stopped;

        internal bool IsStopped =>
            this is _Stopped;

        /// <summary>
        /// Tag numbers match the constants in Tags and drive ordering, equality and hashing. Done
        /// is 0, Failed 1, Stopped 2.
        /// </summary>
        internal int Tag => !(this is _Stopped) ? !(this is Failed) ? 0 : 1 : 2;

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JobOutcome, string>>(
                new PrintfFormat<FSharpFunc<JobOutcome, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JobOutcome, string>>(
                new PrintfFormat<FSharpFunc<JobOutcome, string>, Unit, string, string, JobOutcome>("%+A")).Invoke(this);
        }

        public int CompareTo(JobOutcome obj)
        {
            if (obj != null)
            {
                var tag = Tag;
                var otherTag = obj.Tag;
                if (tag == otherTag)
                {
                    // Reaching this point means both tags match, so the cast of obj to the same
                    // case always succeeds.
                    if (this is Done done)
                    {
                        return string.CompareOrdinal(done._text, ((Done)obj)._text);
                    }
                    if (this is Failed failed)
                    {
                        // Failed payloads are compared with the generic F# comparer, so
                        // UpdateError's structural ordering decides the result.
                        IComparer comp = LanguagePrimitives.GenericComparer;
                        return failed.item.CompareTo((object)((Failed)obj).item, comp);
                    }
                    return 0;
                }
                // Cases of different kinds order by tag, so Done (0) sorts before Failed (1),
                // which sorts before Stopped (2). The result is the tag difference, between -2 and
                // 2, not just its sign.
                return tag - otherTag;
            }
            // Any outcome sorts after null.
            return 1;
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo((JobOutcome)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // A non-JobOutcome argument throws InvalidCastException here, while a null argument
            // falls through to the result of 1.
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
                        return failed.item.CompareTo((object)((Failed)other).item, comp);
                    }
                    return 0;
                }
                return tag - otherTag;
            }
            return 1;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this is Done done)
            {
                var hash = 0;
                var text = done._text;
                // Done's hash mixes its text with a zero seed and Failed's with a seed of 1, so a
                // Done and a Failed with equal-hashing payloads still tend to differ. Stopped
                // returns its tag, 2. A null text hashes as 0, which is consistent with
                // string.Equals treating two null texts as equal.
                return -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
            }
            if (this is Failed failed)
            {
                var hash = 1;
                return -1640531527 + (failed.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            }
            return Tag;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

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
                        return failed.item.Equals((object)((Failed)obj).item, comp);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as JobOutcome;
            // A null or foreign object is never equal, so the rule stays symmetric with the typed
            // overload.
            return other != null && this.Equals(other, comp);
        }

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
                        // This overload uses the payload's own Equals. The IEqualityComparer
                        // overload above passes comp down instead, so the two can differ when
                        // UpdateError holds values such as NaN.
                        return failed.item.Equals(((Failed)obj).item);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        public sealed override bool Equals(object obj)
        {
            var other = obj as JobOutcome;
            return other != null && Equals(other);
        }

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

        internal static class Tags
        {
            public const int Done = 0;

            public const int Failed = 1;

            public const int Stopped = 2;
        }
    }

    /// <summary>
    /// Holds a deferred task factory. Nothing runs until Invoke is called, and each call starts the
    /// work again.
    /// </summary>
    [Serializable]
    internal sealed class BackgroundWork<T>
    {
        public FSharpFunc<Unit, Task<T>> work;

        public BackgroundWork(FSharpFunc<Unit, Task<T>> work)
        {
            this.work = work;
        }

        /// <summary>
        /// The factory takes unit, which is passed as null.
        /// </summary>
        internal Task<T> Invoke() =>
            work.Invoke(null);
    }

    [Serializable]
    public partial class LauncherForm : Form
    {
        internal StartOptions options;
        internal FSharpRef<LauncherForm> form;
        internal Layout layout;
        internal FSharpList<PublicKey> keys;
        internal MirrorClient client;
        internal LauncherConfig settings;
        internal Channel channel;
        internal FSharpOption<SignedDocument<Dramelin.Launcher.Index>> index;
        internal FSharpOption<Dramelin.Launcher.Index> listIndex;
        internal FSharpOption<UpdateError> fetchError;
        internal FSharpOption<DateTime> offlineSince;
        internal FSharpOption<DateTime> checkedAt;
        internal FSharpList<MirrorEntry> mirrors;
        internal FSharpSet<string> silentMirrors;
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
        internal Dictionary<(Channel, BuildVersion), FSharpMap<Locale, string>> changelogs;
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
        internal int initStage;

        protected override void OnLoad(EventArgs e)
        {
            // Every override checks initStage first, so a call that arrives before the constructor
            // has finished initialising fields fails at once instead of reading null controls.
            if (initStage < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            base.OnLoad(e);
            // Layout has to run before the notes box height is measured, or the rounding below
            // works from stale sizes.
            PerformLayout();
            var n = notesBox.Font.Height;
            // This is the leftover pixel height of a partial text line. For example, with a 15 px
            // font and a 100 px box, the leftover is 10, so the form grows by 5 px to show exactly
            // 7 whole lines. A zero font height skips the adjustment, which avoids dividing by
            // zero.
            var rows = n > 0 ? notesBox.ClientSize.Height % n : 0;
            if (rows > 0)
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + n - rows);
            // Centring comes after the resize so the final size is the one that gets centred.
            CenterToScreen();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keys)
        {
            if (initStage < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            switch (keys)
            {
                // The shortcut is consumed here, so child controls never see Ctrl+Alt+C.
                case Keys.Control | Keys.Alt | Keys.C:
                    toggleChannelField();
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keys);
        }

        protected override void Dispose(bool disposing)
        {
            if (initStage < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            if (disposing)
            {
                // Menus and the timer are not in the Controls collection, so base.Dispose would
                // not release them. The client is released here along with them.
                timer.Dispose();
                channelMenu.Dispose();
                mirrorMenu.Dispose();
                notesMenu.Dispose();
                ((IDisposable)client).Dispose();
            }
            base.Dispose(disposing);
            // Fonts are disposed only after base.Dispose has torn down the controls that still
            // reference them.
            if (disposing)
                foreach (var font in FSharpList<Font>.Cons(bodyFont, FSharpList<Font>.Cons(nameFont,
                             FSharpList<Font>.Cons(titleFont, FSharpList<Font>.Cons(buttonFont,
                                 FSharpList<Font>.Cons(footFont, FSharpList<Font>.Empty))))))
                {
                    font.Dispose();
                }
        }

        /// <summary>
        /// Builds a section heading. The text is shown in upper case using invariant casing, so the
        /// result does not depend on the culture.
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

        internal Theme.FlatButton button(string text, bool accent)
        {
            var flatButton = new Theme.FlatButton();
            flatButton.Text = text;
            flatButton.Accent = accent;
            flatButton.Font = buttonFont;
            flatButton.AutoSize = true;
            // Auto-size can grow the button for longer text but never below 96×30. The 12 px side
            // padding keeps the text off the edges.
            flatButton.MinimumSize = new Size(96, 30);
            flatButton.Padding = new Padding(12, 0, 12, 0);
            return flatButton;
        }

        internal ToolStripMenuItem choiceItem(string text)
        {
            // Menu choices are shown in upper case, matching the section titles.
            var toolStripMenuItem = new ToolStripMenuItem(text.ToUpperInvariant());
            toolStripMenuItem.ForeColor = Theme.text;
            toolStripMenuItem.TextAlign = ContentAlignment.MiddleLeft;
            return toolStripMenuItem;
        }
    }
}
