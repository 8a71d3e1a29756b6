/*
 * Connects the launcher window's buttons and mirror menu to actions written as F# function
 * objects. Each button has an adder and a remover that attach or detach an EventHandler on its
 * Click event. A handler factory builds that EventHandler from a curried callback taking the
 * sender and then the EventArgs, wrapping it in a small invoker object. Most action classes hold
 * the LauncherForm and read or change its state: they switch the locale, rerun the mirror check,
 * cancel a running download or check or start work on the selected row, rebuild and show the
 * mirror menu, store a mirror choice, or uninstall a build. Work that yields a Task is handed to
 * the form's fire method as a function from Unit.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Dramelin.Launcher;
using static Dramelin.Launcher.Builds;
using static Dramelin.Launcher.Settings;

public static partial class MainForm {
  internal sealed partial class CallbackInvoker {
    /// <summary>
    /// Curried callback, applied to the sender and then to the EventArgs each time the event is
    /// raised.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public CallbackInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      this.callback = callback;
    }

    /// <summary>
    /// InvokeFast passes both arguments in one call rather than applying the first argument and
    /// then calling the function that returns.
    /// </summary>
    internal void Invoke(object delegateArg0, EventArgs delegateArg1) {
      FSharpFunc<object, EventArgs>.InvokeFast(callback, delegateArg0, delegateArg1);
    }
  }

  [Serializable]
  internal sealed class CallbackInvokerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler> {
    [DebuggerNonUserCode]
    internal CallbackInvokerFactory() { }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      return new EventHandler(new CallbackInvoker(callback).Invoke);
    }

    /// <summary>
    /// The factory keeps no state, so one shared instance serves every call.
    /// </summary>
    internal static readonly CallbackInvokerFactory Instance = new CallbackInvokerFactory();
  }

  [Serializable]
  internal sealed class SetRussianLocaleAction : FSharpFunc<EventArgs, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e) {
      ApplyLocale(@this, Locale.Ru);

      // F# has no Unit object at run time, so null stands for its one value; every action here
      // returns it.
      return null;
    }
  }

  [Serializable]
  internal sealed class SetEnglishLocaleAction : FSharpFunc<EventArgs, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e) {
      ApplyLocale(@this, Locale.En);

      return null;
    }
  }

  /// <summary>
  /// The refresh button checks the mirrors again, the same job as on start.
  /// </summary>
  [Serializable]
  internal sealed class RefreshClickAction : FSharpFunc<EventArgs, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    /// <summary>
    /// Refresh does not wait here; fire receives a function bound to this form and runs the work
    /// from there.
    /// </summary>
    public override Unit Invoke(EventArgs e) {
      @this.fire(new AsyncRefreshFunc(@this));

      return null;
    }
  }

  [Serializable]
  internal sealed class DownloadClickAdder : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal DownloadClickAdder(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click += eventDelegate;

      return null;
    }
  }

  [Serializable]
  internal sealed class DownloadClickRemover : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal DownloadClickRemover(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click -= eventDelegate;

      return null;
    }
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilerGenerated]
  internal sealed class DownloadClickInvoker {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public DownloadClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1) {
      FSharpFunc<object, EventArgs>.InvokeFast(callback, delegateArg0, delegateArg1);
    }
  }

  [Serializable]
  internal sealed class DownloadClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler> {
    [DebuggerNonUserCode]
    internal DownloadClickHandlerFactory() { }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      return new EventHandler(new DownloadClickInvoker(callback).Invoke);
    }

    internal static readonly DownloadClickHandlerFactory Instance = new DownloadClickHandlerFactory();
  }

  [Serializable]
  internal sealed class CancelOrRunSelectedAction : FSharpFunc<EventArgs, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e) {
      // The three values are read once before branching, so the whole decision uses one snapshot
      // of the form's state.
      var download = @this.download;
      var checking = @this.checking;
      var row = @this.selectedRow();

      if (download != null) {
        var d = download.Value;
        // This only signals the token source; the click returns without awaiting the download's
        // task.
        d.cancel.Cancel();
      } else if (checking != null) {
        var c = checking.Value;
        c.cancel.Cancel();
      } else if (row != null) {
        var b = row.Value;

        // A broken build is recovered only when both the index and the row's entry exist; without
        // them the click falls through to the plain build-selected path, which verifies it again.
        switch (b.State.Tag) {
        case BuildState.Tags.Broken:
          // Both the index and the entry must be non-null. With an index but no entry, the
          // build-selected path runs instead.
          if (@this.index != null && b.Entry != null)
            @this.fire(new RecoverBuildTask(@this, b));
          else RaiseBuildSelected(@this, b, null);
          break;
        case BuildState.Tags.Available:
        // An available build and an incomplete download share one path: runDownload with false
        // as its second argument, where a recovery passes true.
        case BuildState.Tags.Incomplete:
          @this.fire(new DownloadOrResumeTask(@this, b));
          break;
        // Every state other than Broken, Available and Incomplete raises the build-selected event
        // with no third argument.
        default:
          RaiseBuildSelected(@this, b, null);
          break;
        }
      }

      return null;
    }
  }

  [Serializable]
  internal sealed class RecoverBuildTask : FSharpFunc<Unit, Task<Unit>> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public BuildRow row;

    internal RecoverBuildTask(LauncherForm @this, BuildRow row) {
      this.@this = @this;
      this.row = row;
    }

    public override Task<Unit> Invoke(Unit unitVar0) {
      // Recover: runDownload gets true as its second argument, so it repairs the build.
      return @this.runDownload(row.Version, true);
    }
  }

  [Serializable]
  internal sealed class DownloadOrResumeTask : FSharpFunc<Unit, Task<Unit>> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public BuildRow row;

    internal DownloadOrResumeTask(LauncherForm @this, BuildRow row) {
      this.@this = @this;
      this.row = row;
    }

    public override Task<Unit> Invoke(Unit unitVar0) {
      // Download or resume: runDownload gets false as its second argument.
      return @this.runDownload(row.Version, false);
    }
  }

  [Serializable]
  internal sealed class MirrorClickAdder : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal MirrorClickAdder(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click += eventDelegate;

      return null;
    }
  }

  [Serializable]
  internal sealed class MirrorClickRemover : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal MirrorClickRemover(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click -= eventDelegate;

      return null;
    }
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilerGenerated]
  internal sealed class MirrorClickInvoker {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public MirrorClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1) {
      FSharpFunc<object, EventArgs>.InvokeFast(callback, delegateArg0, delegateArg1);
    }
  }

  [Serializable]
  internal sealed class MirrorClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler> {
    [DebuggerNonUserCode]
    internal MirrorClickHandlerFactory() { }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      return new EventHandler(new MirrorClickInvoker(callback).Invoke);
    }

    internal static readonly MirrorClickHandlerFactory Instance = new MirrorClickHandlerFactory();
  }

  [Serializable]
  internal sealed class MirrorMenuRefresher : FSharpFunc<EventArgs, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e) {
      ToolStripItemCollection items = @this.mirrorMenu.Items;

      // Clearing first keeps entries from earlier opens from piling up.
      items.Clear();

      // "Auto" carries no mirror name, so picking it stores None as the mirror setting.
      items.Add(CreateChoiceMenuItem(@this, "Auto", null));
      // The known mirror entries, taken from the layout, keys and configured mirrors, are reduced
      // to their URLs through MirrorEntryToUrl.
      FSharpList<MirrorUrl> urls = ListModule.Map(MirrorEntryToUrl.Instance, Mirrors.known(@this.layout, @this.keys, @this.options.mirrors));
      // inListOrder takes that URL list and the form's mirror entries and yields the entries this
      // loop shows.
      FSharpList<MirrorEntry> rows = Presentation.inListOrder(urls, @this.mirrors);

      foreach (var mirror in rows) {
        var title = MirrorEntryModule.title(mirror);

        var entry = CreateChoiceMenuItem(@this, title, FSharpOption<string>.Some(mirror.Name));

        // Mirrors in the silent set stay selectable but are drawn in the dimmed theme color.
        if (@this.silentMirrors.Contains(mirror.Name))
          entry.ForeColor = Theme.dim;

        // TryFind returns null when the mirror has no note, so the entry then gets no extra text.
        var found = @this.mirrorNotes.TryFind(mirror.Name);

        if (found != null) {
          var note = found.Value;

          // The note appears in the menu item's shortcut-key area, to the right of the title.
          entry.ShortcutKeyDisplayString = note;
        }

        items.Add(entry);
      }

      // The menu is shown only after every item is added, anchored to the mirror button.
      @this.showChoices(@this.mirrorMenu, @this.mirrorButton);

      return null;
    }
  }

  [Serializable]
  internal sealed class MirrorChoiceClickAdder : FSharpFunc<EventHandler, Unit> {
    public ToolStripMenuItem entry;

    [DebuggerNonUserCode]
    internal MirrorChoiceClickAdder(ToolStripMenuItem entry) {
      this.entry = entry;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      entry.Click += eventDelegate;

      return null;
    }
  }

  [Serializable]
  internal sealed class MirrorChoiceClickRemover : FSharpFunc<EventHandler, Unit> {
    public ToolStripMenuItem entry;

    [DebuggerNonUserCode]
    internal MirrorChoiceClickRemover(ToolStripMenuItem entry) {
      this.entry = entry;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      entry.Click -= eventDelegate;

      return null;
    }
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilerGenerated]
  internal sealed class MirrorChoiceClickInvoker {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public MirrorChoiceClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1) {
      FSharpFunc<object, EventArgs>.InvokeFast(callback, delegateArg0, delegateArg1);
    }
  }

  [Serializable]
  internal sealed class MirrorChoiceClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler> {
    [DebuggerNonUserCode]
    internal MirrorChoiceClickHandlerFactory() { }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      return new EventHandler(new MirrorChoiceClickInvoker(callback).Invoke);
    }

    internal static readonly MirrorChoiceClickHandlerFactory Instance = new MirrorChoiceClickHandlerFactory();
  }

  [Serializable]
  internal sealed class MirrorSelectHandler : FSharpFunc<EventArgs, Unit> {
    public FSharpOption<string> choice;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    internal MirrorSelectHandler(FSharpOption<string> choice, LauncherForm @this) {
      this.choice = choice;
      this.@this = @this;
    }

    public override Unit Invoke(EventArgs e) {
      FSharpOption<string> current = @this.settings.Mirror;

      // Uses F# structural equality on the options, so Some of equal names counts as unchanged.
      // Selecting the current mirror again skips the save.
      if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(current, choice)) {
        LauncherConfig config = @this.settings;

        // The config is rebuilt with every other field copied and only the mirror replaced. Any
        // field added to LauncherConfig must also be passed through here.
        @this.settings = new LauncherConfig(config.Channel, config.LastLaunched, config.NotesLocale, choice);
        @this.saveSettings();
      }

      // Runs even when the choice did not change.
      @this.updateMirrors();

      return null;
    }
  }

  [Serializable]
  internal sealed class MirrorEntryToUrl : FSharpFunc<MirrorEntry, MirrorUrl> {
    [DebuggerNonUserCode]
    internal MirrorEntryToUrl() { }

    public override MirrorUrl Invoke(MirrorEntry m) {
      return m.Url;
    }

    internal static readonly MirrorEntryToUrl Instance = new MirrorEntryToUrl();
  }

  [Serializable]
  internal sealed class UninstallClickAdder : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal UninstallClickAdder(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click += eventDelegate;

      return null;
    }
  }

  [Serializable]
  internal sealed class UninstallClickRemover : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal UninstallClickRemover(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click -= eventDelegate;

      return null;
    }
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilerGenerated]
  internal sealed class UninstallClickInvoker {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public UninstallClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1) {
      FSharpFunc<object, EventArgs>.InvokeFast(callback, delegateArg0, delegateArg1);
    }
  }

  [Serializable]
  internal sealed class UninstallClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler> {
    [DebuggerNonUserCode]
    internal UninstallClickHandlerFactory() { }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      return new EventHandler(new UninstallClickInvoker(callback).Invoke);
    }

    internal static readonly UninstallClickHandlerFactory Instance = new UninstallClickHandlerFactory();
  }

  [Serializable]
  internal sealed class UninstallRequestAction : FSharpFunc<EventArgs, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e) {
      FSharpOption<BuildRow> row = @this.selectedRow();

      if (row == null) {
      } else {
        var b = row.Value;

        @this.fire(new UninstallTask(@this, b));

        return null;
      }

      return null;
    }
  }

  [Serializable]
  internal sealed class UninstallTask : FSharpFunc<Unit, Task<Unit>> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public LauncherForm @this;

    public BuildRow row;

    internal UninstallTask(LauncherForm @this, BuildRow row) {
      this.@this = @this;
      this.row = row;
    }

    public override Task<Unit> Invoke(Unit unitVar0) {
      return @this.uninstall(row.Version, row.State);
    }
  }

  [Serializable]
  internal sealed class PlayClickAdder : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal PlayClickAdder(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click += eventDelegate;

      return null;
    }
  }

  [Serializable]
  internal sealed class PlayClickRemover : FSharpFunc<EventHandler, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Theme.FlatButton eventTarget;

    [DebuggerNonUserCode]
    internal PlayClickRemover(Theme.FlatButton eventTarget) {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate) {
      eventTarget.Click -= eventDelegate;

      return null;
    }
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilerGenerated]
  internal sealed class PlayClickInvoker {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public PlayClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1) {
      FSharpFunc<object, EventArgs>.InvokeFast(callback, delegateArg0, delegateArg1);
    }
  }
}
