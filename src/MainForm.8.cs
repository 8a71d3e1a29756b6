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

        public Dramelin.Launcher.Channel channel4;

        public bool online;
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

        public Dramelin.Launcher.Channel channel5;

        /// <summary>
        /// This source is shared with whoever started the job, so cancelling it stops the running
        /// verification.
        /// </summary>
        public System.Threading.CancellationTokenSource cancellation;

        public FSharpFunc<Dramelin.Launcher.Verify.Progress, Unit> report;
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

        public Dramelin.Launcher.Channel channel6;

        public FSharpList<Dramelin.Launcher.MirrorEntry> from;

        public System.Threading.CancellationTokenSource cancellation;

        public FSharpFunc<Dramelin.Launcher.Download.Progress, Unit> report;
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
        public Dramelin.Launcher.Channel channel7;

        public FSharpFunc<Dramelin.Launcher.Verify.Progress, Unit> report;
    }
}
