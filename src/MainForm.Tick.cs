/*
 * Refreshes the launcher's progress display on each tick from the most recent progress snapshot,
 * and defines the small function objects the form passes around as F# closures. ProgressReporter
 * turns verify progress into a download progress value and stores it in latestProgress. onTick
 * later reads that value, picks a branch by stage, rewrites the figures panel fields and calls
 * setProgress. While downloading, it also feeds the speed meter with the form clock's elapsed
 * seconds and the byte count to get a rate and an ETA. The other classes are version and build-row
 * predicates, a width fold step, curried string formatter wrappers, and thunks that start a mirror
 * refresh or a form refresh.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Theme;

public static partial class MainForm
{
    public partial class LauncherForm : Form
    {
        /// <summary>
        /// Does nothing until a snapshot exists. After that it redraws from whichever snapshot is
        /// current, so a tick that sees no change redraws the same values.
        /// </summary>
        internal void onTick()
        {
            // Copying the field into a local makes the whole tick work on one snapshot, even if
            // ProgressReporter replaces the field meanwhile.
            FSharpOption<global::Dramelin.Launcher.Download.Progress> latestProgress = this.latestProgress;
            // An F# None option is represented as null, so this is the "no progress yet" case.
            if (latestProgress == null)
            {
                return;
            }
            global::Dramelin.Launcher.Download.Progress value = latestProgress.Value;
            switch (value.Stage.Tag)
            {
                // Scanning and verifying share one display: a single "done / total" field with no
                // speed or ETA, because the speed meter is only fed while downloading.
                case global::Dramelin.Launcher.Download.Stage.Tags.ScanningLocalFiles:
                case global::Dramelin.Launcher.Download.Stage.Tags.Verifying:
                    {
                        global::Theme.Figures figuresPanel = this.figures;
                        // Builds a curried "%s / %s" formatter, so size texts A and B become "A /
                        // B".
                        FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s / %s"));
                        // Replaces the whole Fields list with a one-element list rather than
                        // appending.
                        figuresPanel.Fields = FSharpList<string>.Cons(FSharpFunc<string, string>.InvokeFast<string>(new MainForm.ComposedStringFuncFactory(format), global::Dramelin.Launcher.Presentation.sizeText(value.Bytes), global::Dramelin.Launcher.Presentation.sizeText(value.TotalBytes)), FSharpList<string>.Empty);
                        this.setProgress(MainForm.ComputePercent(value.Bytes, value.TotalBytes));
                        break;
                    }
                case global::Dramelin.Launcher.Download.Stage.Tags.Downloading:
                    {
                        FSharpOption<string> planText;
                        FSharpOption<ActiveDownload> download = this.download;
                        // With no active download there is no plan text, so the plan label keeps
                        // whatever it last showed.
                        if (download == null)
                        {
                            planText = null;
                        }
                        else
                        {
                            // A repair only gets plan text once TotalBytes is positive, so a
                            // repair that has not yet sized its work leaves the label alone.
                            if (download.Value.repair)
                            {
                                ActiveDownload repairing = download.Value;
                                if (value.TotalBytes > 0L)
                                {
                                    // The mirrors reported in this snapshot are put in the
                                    // download's listed order before being passed to
                                    // recoveringText together with the version and total.
                                    planText = FSharpOption<string>.Some(global::Dramelin.Launcher.Presentation.recoveringText(repairing.version, global::Dramelin.Launcher.Presentation.inListOrder(repairing.listed, value.Mirrors), value.TotalBytes));
                                }
                                else
                                {
                                    planText = null;
                                }
                            }
                            else
                            {
                                ActiveDownload downloading = download.Value;
                                // The second size is the part fetched in this session: with
                                // TotalBytes 500 and Carried 200 it passes 300, alongside the
                                // download's own totalBytes.
                                planText = FSharpOption<string>.Some(global::Dramelin.Launcher.Presentation.downloadingText(downloading.version, global::Dramelin.Launcher.Presentation.inListOrder(downloading.listed, value.Mirrors), value.TotalBytes - value.Carried, downloading.totalBytes));
                            }
                        }
                        if (planText != null)
                        {
                            string text = planText.Value;
                            // Compared with the label's current text so showInfo runs only when
                            // the wording changes, not on every tick.
                            if (!string.Equals(text, this.planLabel.Text))
                            {
                                this.showInfo(text);
                            }
                        }
                        global::Dramelin.Launcher.Presentation.SpeedMeter meter = this.speed;
                        TimeSpan elapsed = this.clock.Elapsed;
                        // The meter receives the running byte count stamped with clock seconds,
                        // and BytesPerSecond is read only after this sample is added.
                        meter.Add(elapsed.TotalSeconds, value.Bytes);
                        double bytesPerSecond = this.speed.BytesPerSecond;
                        // The ETA is remaining bytes divided by rate: 600 bytes left at 200 B/s
                        // gives etaText(3.0). A zero rate shows "-:--" instead of dividing by
                        // zero.
                        string eta = (bytesPerSecond > 0.0) ? global::Dramelin.Launcher.Presentation.etaText((double)(value.TotalBytes - value.Bytes) / bytesPerSecond) : "-:--";
                        global::Theme.Figures figuresPanel = this.figures;
                        FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s / %s"));
                        // Three fields in display order: progress as "done / total", the rate
                        // truncated to whole bytes plus "/s", and the ETA text.
                        figuresPanel.Fields = FSharpList<string>.Cons(FSharpFunc<string, string>.InvokeFast<string>(new MainForm.ChainedStringFuncFactory(format), global::Dramelin.Launcher.Presentation.sizeText(value.Bytes), global::Dramelin.Launcher.Presentation.sizeText(value.TotalBytes)), FSharpList<string>.Cons(global::Dramelin.Launcher.Presentation.sizeText((long)bytesPerSecond) + "/s", FSharpList<string>.Cons(eta, FSharpList<string>.Empty)));
                        // A zero total goes straight to 1000, the same value used for Finishing,
                        // instead of computing a ratio against zero.
                        this.setProgress((value.TotalBytes == 0L) ? 1000 : MainForm.ComputePercent(value.Bytes, value.TotalBytes));
                        break;
                    }
                case global::Dramelin.Launcher.Download.Stage.Tags.Finishing:
                    // Only the bar moves here; the figures keep the fields written on the previous
                    // tick.
                    this.setProgress(1000);
                    break;
                default:
                    // Any other stage clears the figures but leaves the progress bar where it was.
                    this.figures.Fields = ListModule.Empty<string>();
                    break;
            }
        }
    }

    [Serializable]
    internal sealed class MaxItemWidth : OptimizedClosures.FSharpFunc<int, ToolStripItem, int>
    {
        [DebuggerNonUserCode]
        internal MaxItemWidth() { }
        /// <summary>
        /// Fold step: it keeps the larger of the running width and the item's unconstrained
        /// preferred width. With widest 80 and an item wanting 120, it returns 120.
        /// </summary>
        public override int Invoke(int widest, ToolStripItem item)
        {
            int width = item.GetPreferredSize(Size.Empty).Width;
            if (widest < width)
            {
                return width;
            }
            return widest;
        }
        internal static readonly MainForm.MaxItemWidth Instance = new MainForm.MaxItemWidth();
    }

    /// <summary>
    /// Row predicate that is true when the row's version equals the captured version under F#
    /// generic equality.
    /// </summary>
    [Serializable]
    internal sealed class VersionMatch : FSharpFunc<global::Dramelin.Launcher.Builds.BuildRow, bool>
    {
        public global::Dramelin.Launcher.BuildVersion version;

        [DebuggerNonUserCode]
        internal VersionMatch(global::Dramelin.Launcher.BuildVersion version) { this.version = version; }
        public override bool Invoke(global::Dramelin.Launcher.Builds.BuildRow r)
        {
            return r.Version.Equals(version, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// The same equality test as VersionMatch, but applied to bare versions instead of rows.
    /// </summary>
    [Serializable]
    internal sealed class SameVersionIndex : FSharpFunc<global::Dramelin.Launcher.BuildVersion, bool>
    {
        public global::Dramelin.Launcher.BuildVersion version;

        [DebuggerNonUserCode]
        internal SameVersionIndex(global::Dramelin.Launcher.BuildVersion version) { this.version = version; }
        public override bool Invoke(global::Dramelin.Launcher.BuildVersion y)
        {
            return version.Equals(y, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Projection that pulls the version out of a build row, shared through Instance.
    /// </summary>
    [Serializable]
    internal sealed class RowVersion : FSharpFunc<global::Dramelin.Launcher.Builds.BuildRow, global::Dramelin.Launcher.BuildVersion>
    {
        [DebuggerNonUserCode]
        internal RowVersion() { }
        public override global::Dramelin.Launcher.BuildVersion Invoke(global::Dramelin.Launcher.Builds.BuildRow r)
        {
            return r.Version;
        }
        internal static readonly MainForm.RowVersion Instance = new MainForm.RowVersion();
    }

    /// <summary>
    /// Two-argument version equality using F# generic equality, shared through Instance.
    /// </summary>
    [Serializable]
    internal sealed class VersionEquality : OptimizedClosures.FSharpFunc<global::Dramelin.Launcher.BuildVersion, global::Dramelin.Launcher.BuildVersion, bool>
    {
        [DebuggerNonUserCode]
        internal VersionEquality() { }
        public override bool Invoke(global::Dramelin.Launcher.BuildVersion x, global::Dramelin.Launcher.BuildVersion y)
        {
            return x.Equals(y, LanguagePrimitives.GenericEqualityComparer);
        }
        internal static readonly MainForm.VersionEquality Instance = new MainForm.VersionEquality();
    }

    /// <summary>
    /// Forwards its one string argument to Inner and returns that result unchanged.
    /// </summary>
    [Serializable]
    internal sealed class StringFuncStep : FSharpFunc<string, string>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> Inner;

        [DebuggerNonUserCode]
        internal StringFuncStep(FSharpFunc<string, string> inner) { this.Inner = inner; }
        public override string Invoke(string value)
        {
            return Inner.Invoke(value);
        }
    }

    /// <summary>
    /// Applies First to the first string and wraps the resulting function in StringFuncStep.
    /// Supplying both strings therefore gives exactly what First would give.
    /// </summary>
    [Serializable]
    internal sealed class PartialStringApply : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, string>> First;

        [DebuggerNonUserCode]
        internal PartialStringApply(FSharpFunc<string, FSharpFunc<string, string>> first) { this.First = first; }
        public override FSharpFunc<string, string> Invoke(string value)
        {
            FSharpFunc<string, string> next = First.Invoke(value);
            return new MainForm.StringFuncStep(next);
        }
    }

    /// <summary>
    /// Last stage of the three-argument chain: it passes the final string to Last.
    /// </summary>
    [Serializable]
    internal sealed class StringFuncTail : FSharpFunc<string, string>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> Last;

        [DebuggerNonUserCode]
        internal StringFuncTail(FSharpFunc<string, string> last) { this.Last = last; }
        public override string Invoke(string value)
        {
            return Last.Invoke(value);
        }
    }

    /// <summary>
    /// Applies Second to the next string and wraps the result in StringFuncTail, so the final
    /// argument still reaches the wrapped formatter.
    /// </summary>
    [Serializable]
    internal sealed class PartialStringApplyTwo : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, string>> Second;

        [DebuggerNonUserCode]
        internal PartialStringApplyTwo(FSharpFunc<string, FSharpFunc<string, string>> second) { this.Second = second; }
        public override FSharpFunc<string, string> Invoke(string value)
        {
            FSharpFunc<string, string> next = Second.Invoke(value);
            return new MainForm.StringFuncTail(next);
        }
    }

    /// <summary>
    /// Curried three-string formatter wrapper. The first string goes to First here, the second to
    /// PartialStringApplyTwo and the third to StringFuncTail, and the output equals First applied
    /// to all three.
    /// </summary>
    [Serializable]
    internal sealed class FallbackNoticeFormatter : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> First;

        [DebuggerNonUserCode]
        internal FallbackNoticeFormatter(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> first) { this.First = first; }
        public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value)
        {
            FSharpFunc<string, FSharpFunc<string, string>> next = First.Invoke(value);
            return new MainForm.PartialStringApplyTwo(next);
        }
    }

    /// <summary>
    /// True for rows whose state is Installed or LocalOnly; every other state gives false.
    /// </summary>
    [Serializable]
    internal sealed class InstalledOrLocalMatcher : FSharpFunc<global::Dramelin.Launcher.Builds.BuildRow, bool>
    {
        [DebuggerNonUserCode]
        internal InstalledOrLocalMatcher() { }
        public override bool Invoke(global::Dramelin.Launcher.Builds.BuildRow r)
        {
            if (r.State.Equals(global::Dramelin.Launcher.Builds.BuildState.Installed, LanguagePrimitives.GenericEqualityComparer))
            {
                return true;
            }
            return r.State.Equals(global::Dramelin.Launcher.Builds.BuildState.LocalOnly, LanguagePrimitives.GenericEqualityComparer);
        }
        internal static readonly MainForm.InstalledOrLocalMatcher Instance = new MainForm.InstalledOrLocalMatcher();
    }

    /// <summary>
    /// Keeps rows whose version equals the captured version under F# generic equality.
    /// </summary>
    [Serializable]
    internal sealed class BuildVersionFilter : FSharpFunc<global::Dramelin.Launcher.Builds.BuildRow, bool>
    {
        public global::Dramelin.Launcher.BuildVersion version;

        [DebuggerNonUserCode]
        internal BuildVersionFilter(global::Dramelin.Launcher.BuildVersion version) { this.version = version; }
        public override bool Invoke(global::Dramelin.Launcher.Builds.BuildRow r)
        {
            return r.Version.Equals(version, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    [Serializable]
    internal sealed class MirrorRefreshFunc : FSharpFunc<Unit, global::System.Threading.Tasks.Task<global::Dramelin.Launcher.Mirrors.Refreshed>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public LauncherForm @this;

        public global::Dramelin.Launcher.Channel channel;

        public FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>> held;

        public override global::System.Threading.Tasks.Task<global::Dramelin.Launcher.Mirrors.Refreshed> Invoke(Unit unitVar0)
        {
            // client, keys, layout and mirror options are read from the form when Invoke runs, not
            // when the thunk is built. Passing CancellationToken.None means the refresh cannot be
            // cancelled from here.
            LauncherForm @this = this.@this;
            return global::Dramelin.Launcher.Mirrors.refresh(@this.client, @this.keys, @this.layout, @this.options.mirrors, this.channel, this.held, CancellationToken.None);
        }
    }

    /// <summary>
    /// Ignores its unit argument and returns the form's refresh task, so awaiting this thunk awaits
    /// a full form refresh.
    /// </summary>
    [Serializable]
    internal sealed class ChannelChangedEvent : FSharpFunc<Unit, global::System.Threading.Tasks.Task<Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public LauncherForm @this;

        internal ChannelChangedEvent(LauncherForm @this) { this.@this = @this; }

        public override global::System.Threading.Tasks.Task<Unit> Invoke(Unit a)
        {
            return this.@this.refresh();
        }
    }

    [Serializable]
    internal sealed class ProgressReporter : FSharpFunc<global::Dramelin.Launcher.Verify.Progress, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public LauncherForm @this;

        public override Unit Invoke(global::Dramelin.Launcher.Verify.Progress p)
        {
            this.@this.latestProgress = FSharpOption<global::Dramelin.Launcher.Download.Progress>.Some(global::Dramelin.Launcher.Download.ProgressModule.ofVerify(p));
            return null;
        }
    }
}
