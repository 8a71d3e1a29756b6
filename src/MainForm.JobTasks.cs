using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class MainForm
{
    [Serializable]
    internal sealed partial class BuildSelectedMessage : FSharpFunc<Unit, System.Threading.Tasks.Task<Unit>>
    {
        /// <summary>
        /// Captured state for the job run after a build row is selected; the row is fixed when the
        /// closure is built, not read again when it runs.
        /// </summary>
        public Dramelin.Launcher.Builds.BuildRow row;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        internal BuildSelectedMessage(Dramelin.Launcher.Builds.BuildRow row, MainForm.LauncherForm @this)
        {
            this.row = row;
            this.@this = @this;
        }

        public override System.Threading.Tasks.Task<Unit> Invoke(Unit unitVar0)
        {
            return this.@this.verify(this.row);
        }
    }

    /// <summary>
    /// Shows the selected build's notes again, after the notes language or the selection changed.
    /// </summary>
    [Serializable]
    internal sealed class LocaleChangedMessage : FSharpFunc<Unit, System.Threading.Tasks.Task<Unit>>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        internal LocaleChangedMessage(MainForm.LauncherForm @this)
        {
            this.@this = @this;
        }

        public override System.Threading.Tasks.Task<Unit> Invoke(Unit unitVar0)
        {
            return this.@this.showSelectedNotes();
        }
    }

    [Serializable]
    internal sealed partial class LocaleLoader : FSharpFunc<Unit, System.Threading.Tasks.Task<FSharpMap<Dramelin.Launcher.Locale, string>>>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        /// <summary>
        /// The loader reads texts for this row and channel; online tells it whether it may fetch
        /// them or must use what is already present.
        /// </summary>
        public Dramelin.Launcher.Builds.BuildRow row;

        public Dramelin.Launcher.Channel channel;

        public bool online;

        public override System.Threading.Tasks.Task<FSharpMap<Dramelin.Launcher.Locale, string>> Invoke(Unit unitVar0)
        {
            LauncherForm self = this.@this;
            if (this.online)
            {
                return Dramelin.Launcher.Changelogs.fetch(self.client, self.layout, this.channel, this.row.Entry.Value, Dramelin.Launcher.Presentation.notesMirrors(self.mirrors, self.chosenMirror()), CancellationToken.None);
            }
            return System.Threading.Tasks.Task.FromResult(Dramelin.Launcher.Changelogs.readLocal(self.layout, this.channel, this.row.Version));
        }
    }

    [Serializable]
    internal sealed partial class SaveSettingsWork : FSharpFunc<Unit, System.Threading.Tasks.Task<Unit>>
    {
        /// <summary>
        /// Holds only the form, so the settings are read from it when the job runs, not when it is
        /// queued.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        internal SaveSettingsWork(MainForm.LauncherForm @this)
        {
            this.@this = @this;
        }

        public override System.Threading.Tasks.Task<Unit> Invoke(Unit unitVar0)
        {
            Dramelin.Launcher.Settings.save(this.@this.layout, this.@this.settings);
            return System.Threading.Tasks.Task.FromResult<Unit>(null);
        }
    }

    [Serializable]
    internal sealed partial class VerifyTask : FSharpFunc<Unit, System.Threading.Tasks.Task<FSharpOption<FSharpResult<Dramelin.Launcher.Verify.Report, Dramelin.Launcher.UpdateError>>>>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        /// <summary>
        /// Verification of one version on one channel. The result is optional as well as a result,
        /// so a run can end with no report at all, apart from success or an UpdateError.
        /// </summary>
        public Dramelin.Launcher.BuildVersion version;

        public Dramelin.Launcher.Channel channel;

        /// <summary>
        /// This source is shared with whoever started the job, so cancelling it stops the running
        /// verification.
        /// </summary>
        public System.Threading.CancellationTokenSource cancellation;

        public FSharpFunc<Dramelin.Launcher.Verify.Progress, Unit> report;

        /// <summary>
        /// Verify.check runs to its end here, on the pool thread that background gives it; a
        /// cancelled check gives None.
        /// </summary>
        public override System.Threading.Tasks.Task<FSharpOption<FSharpResult<Dramelin.Launcher.Verify.Report, Dramelin.Launcher.UpdateError>>> Invoke(Unit unitVar0)
        {
            LauncherForm self = this.@this;
            try
            {
                return System.Threading.Tasks.Task.FromResult(FSharpOption<FSharpResult<Dramelin.Launcher.Verify.Report, Dramelin.Launcher.UpdateError>>.Some(Dramelin.Launcher.Verify.check(self.layout, self.keys, self.options.rules, this.channel, this.version, this.report, this.cancellation.Token)));
            }
            catch (OperationCanceledException)
            {
                return System.Threading.Tasks.Task.FromResult<FSharpOption<FSharpResult<Dramelin.Launcher.Verify.Report, Dramelin.Launcher.UpdateError>>>(null);
            }
        }
    }

    [Serializable]
    internal sealed partial class DownloadTask : FSharpFunc<Unit, System.Threading.Tasks.Task<MainForm.JobOutcome>>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public Dramelin.Launcher.BuildVersion version;

        public bool repair;

        /// <summary>
        /// The signed index and the mirror list are captured together, so the download uses the
        /// index it was planned against. The repair flag chooses a repair instead of a fresh
        /// download.
        /// </summary>
        public Dramelin.Launcher.Mirror.SignedDocument<Dramelin.Launcher.Index> idx;

        public Dramelin.Launcher.Channel channel;

        public FSharpList<Dramelin.Launcher.MirrorEntry> from;

        public System.Threading.CancellationTokenSource cancellation;

        public FSharpFunc<Dramelin.Launcher.Download.Progress, Unit> report;

        public override async System.Threading.Tasks.Task<MainForm.JobOutcome> Invoke(Unit unitVar0)
        {
            LauncherForm self = this.@this;
            try
            {
                if (this.repair)
                {
                    FSharpResult<Dramelin.Launcher.Download.Repaired, Dramelin.Launcher.UpdateError> repaired = await Dramelin.Launcher.Download.repair(self.client, self.keys, self.layout, self.options.rules, this.idx, this.channel, this.version, this.from, this.report, this.cancellation.Token);
                    return repaired.IsOk ? MainForm.JobOutcome.NewDone(Dramelin.Launcher.Presentation.repairedText(this.version, repaired.ResultValue)) : MainForm.JobOutcome.NewFailed(repaired.ErrorValue);
                }
                FSharpResult<Dramelin.Launcher.Download.Outcome, Dramelin.Launcher.UpdateError> installed = await Dramelin.Launcher.Download.install(self.client, self.keys, self.layout, self.options.rules, this.idx, this.channel, this.version, this.from, this.report, this.cancellation.Token);
                return installed.IsOk ? MainForm.JobOutcome.NewDone(Dramelin.Launcher.Presentation.installedText(this.version, installed.ResultValue)) : MainForm.JobOutcome.NewFailed(installed.ErrorValue);
            }
            catch (OperationCanceledException)
            {
                // Stop was pressed, or the window is closing.
                return MainForm.JobOutcome.Stopped;
            }
        }
    }

    [Serializable]
    internal sealed partial class RemoveTask : FSharpFunc<Unit, System.Threading.Tasks.Task<FSharpResult<Dramelin.Launcher.Remove.Removed, Dramelin.Launcher.UpdateError>>>
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public Dramelin.Launcher.BuildVersion version;

        /// <summary>
        /// Removal takes no cancellation source, so once it starts it cannot be stopped through
        /// this closure.
        /// </summary>
        public Dramelin.Launcher.Channel channel;

        public FSharpFunc<Dramelin.Launcher.Verify.Progress, Unit> report;

        public override System.Threading.Tasks.Task<FSharpResult<Dramelin.Launcher.Remove.Removed, Dramelin.Launcher.UpdateError>> Invoke(Unit unitVar0)
        {
            LauncherForm self = this.@this;
            return System.Threading.Tasks.Task.FromResult(Dramelin.Launcher.Remove.uninstall(self.layout, self.keys, this.channel, this.version, this.report));
        }
    }
}
