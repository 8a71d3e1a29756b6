/*
 * Connects the launcher form's button, timer and window events to F# function values, and holds
 * the actions those events run. Most events have four parts: an adder and a remover that subscribe
 * or unsubscribe a delegate on one target, an invoker that holds a curried F# callback, and a
 * shared handler factory that wraps that callback into a .NET delegate. The action objects keep a
 * reference to the LauncherForm and call into it. The Shown action prepares the view and hands
 * fire an asynchronous refresh, which first maintains the root launcher and then calls refresh.
 * The closing action keeps the window open while a download, a check or a removal is in progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public static partial class MainForm
{
    /// <summary>
    /// Turns a curried callback (sender, then event args) into an EventHandler by wrapping it in a
    /// new PlayClickInvoker and binding that object's Invoke. Each call makes a fresh invoker, so
    /// converting the same callback twice gives two delegates that are not equal. Removing one of
    /// them with -= therefore leaves the other subscribed.
    /// </summary>
    [Serializable]
    internal sealed class PlayClickHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal PlayClickHandlerFactory() { }
        public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            return new System.EventHandler(new MainForm.PlayClickInvoker(callback).Invoke);
        }

        /// <summary>
        /// One shared instance; the factory holds no state, so a single object can do every
        /// conversion.
        /// </summary>
        internal static readonly MainForm.PlayClickHandlerFactory Instance = new MainForm.PlayClickHandlerFactory();
    }

    /// <summary>
    /// Play action: reads the current selection and, only when a row is selected, hands fire a
    /// PlayBuildTask for that row. With nothing selected the event does nothing. The event args are
    /// ignored.
    /// </summary>
    [Serializable]
    internal sealed class SelectedBuildPlayAction : Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventArgs args) {
            Microsoft.FSharp.Core.FSharpOption<Dramelin.Launcher.Builds.BuildRow> selected = this.@this.selectedRow();
            // selectedRow returns an F# option, and None is null at run time, so this test picks
            // the Some case.
            if (selected != null) {
                Dramelin.Launcher.Builds.BuildRow row = selected.Value;
                // The row is captured here, so the task plays the build that was selected at this
                // moment even if the selection changes before the task runs.
                this.@this.fire(new MainForm.PlayBuildTask(this.@this, row));
            }

            return null;
        }
    }

    /// <summary>
    /// Deferred play job. The version comes from the row fixed at construction, but channel is read
    /// from the form only when Invoke runs, so a channel change in between is picked up. The task
    /// from play is returned as is.
    /// </summary>
    [Serializable]
    internal sealed class PlayBuildTask : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Threading.Tasks.Task<Microsoft.FSharp.Core.Unit>> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        /// <summary>
        /// Row chosen when the task was built; only its Version is used.
        /// </summary>
        public Dramelin.Launcher.Builds.BuildRow row;

        internal PlayBuildTask(MainForm.LauncherForm @this, Dramelin.Launcher.Builds.BuildRow row) {
            this.@this = @this;
            this.row = row;
        }

        public override System.Threading.Tasks.Task<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unit) {
            return this.@this.play(this.@this.channel, row.Version);
        }
    }

    /// <summary>
    /// Adds a delegate to one FlatButton's Click event. BrowseConfigClickRemover must get this same
    /// delegate instance for the removal to match.
    /// </summary>
    [Serializable]
    internal sealed class BrowseConfigClickAdder : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Theme.FlatButton eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal BrowseConfigClickAdder(Theme.FlatButton eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Click += eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Removes a delegate from the button's Click event. A delegate that was never added leaves the
    /// subscription list unchanged.
    /// </summary>
    [Serializable]
    internal sealed class BrowseConfigClickRemover : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Theme.FlatButton eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal BrowseConfigClickRemover(Theme.FlatButton eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Click -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Holds the callback so that its Invoke method can be the target of an EventHandler. Invoke
    /// passes sender and args to the two-argument curried callback through InvokeFast in one call,
    /// instead of applying them one at a time.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class BrowseConfigClickInvoker {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;

        public BrowseConfigClickInvoker(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            this.callback = callback;
        }

        internal void Invoke(object delegateArg0, System.EventArgs delegateArg1) {
            Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.callback, delegateArg0, delegateArg1);
        }
    }

    /// <summary>
    /// Wraps a callback in a new BrowseConfigClickInvoker for each call; the delegates it returns
    /// are bound to distinct objects.
    /// </summary>
    [Serializable]
    internal sealed class BrowseConfigClickHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal BrowseConfigClickHandlerFactory() { }
        public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            return new System.EventHandler(new MainForm.BrowseConfigClickInvoker(callback).Invoke);
        }

        internal static readonly MainForm.BrowseConfigClickHandlerFactory Instance = new MainForm.BrowseConfigClickHandlerFactory();
    }

    /// <summary>
    /// Calls browseConfig on the form for each event and ignores the event args.
    /// </summary>
    [Serializable]
    internal sealed class BrowseConfigAction : Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventArgs args) {
            this.@this.browseConfig();
            return null;
        }
    }

    /// <summary>
    /// Subscribes a delegate to a Windows Forms timer's Tick, which is raised on the UI thread, so
    /// the handler can use controls directly.
    /// </summary>
    [Serializable]
    internal sealed class TimerTickAdder : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Windows.Forms.Timer eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal TimerTickAdder(System.Windows.Forms.Timer eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Tick += eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Unsubscribes from Tick; the delegate must be the instance that was added.
    /// </summary>
    [Serializable]
    internal sealed class TimerTickRemover : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Windows.Forms.Timer eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal TimerTickRemover(System.Windows.Forms.Timer eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Tick -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Holds the tick callback and forwards sender and args to it in one InvokeFast call.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class TimerTickInvoker {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;

        public TimerTickInvoker(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            this.callback = callback;
        }

        internal void Invoke(object delegateArg0, System.EventArgs delegateArg1) {
            Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.callback, delegateArg0, delegateArg1);
        }
    }

    /// <summary>
    /// Builds a Tick handler around a new TimerTickInvoker on each call.
    /// </summary>
    [Serializable]
    internal sealed class TimerTickHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal TimerTickHandlerFactory() { }
        public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            return new System.EventHandler(new MainForm.TimerTickInvoker(callback).Invoke);
        }

        internal static readonly MainForm.TimerTickHandlerFactory Instance = new MainForm.TimerTickHandlerFactory();
    }

    /// <summary>
    /// Calls onTick on the form for every tick. How often that happens depends on the timer's
    /// Interval and on whether it is enabled.
    /// </summary>
    [Serializable]
    internal sealed class TickAction : Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventArgs args) {
            this.@this.onTick();
            return null;
        }
    }

    /// <summary>
    /// Subscribes a delegate to the form's Load event.
    /// </summary>
    [Serializable]
    internal sealed class LoadEventAdder : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal LoadEventAdder(MainForm.LauncherForm eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Load += eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Unsubscribes from Load using the same delegate instance that was added.
    /// </summary>
    [Serializable]
    internal sealed class LoadEventRemover : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal LoadEventRemover(MainForm.LauncherForm eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Load -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Forwards Load's sender and args to the curried callback in one call.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class LoadEventInvoker {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;

        public LoadEventInvoker(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            this.callback = callback;
        }

        internal void Invoke(object delegateArg0, System.EventArgs delegateArg1) {
            Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.callback, delegateArg0, delegateArg1);
        }
    }

    /// <summary>
    /// Builds a Load handler around a new LoadEventInvoker on each call.
    /// </summary>
    [Serializable]
    internal sealed class LoadEventHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal LoadEventHandlerFactory() { }
        public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            return new System.EventHandler(new MainForm.LoadEventInvoker(callback).Invoke);
        }

        internal static readonly MainForm.LoadEventHandlerFactory Instance = new MainForm.LoadEventHandlerFactory();
    }

    /// <summary>
    /// Recomputes each size that depends on display scale: panels' first column and first row,
    /// main's fifth row, the list's item height, and the three offsets OwnerDrawAction uses to
    /// place the badge and the name. Each size is written unscaled and passed through ScaleForDpi
    /// with the form. The event args are ignored, so calling this again is harmless and gives the
    /// same result for the same scale.
    /// </summary>
    [Serializable]
    internal sealed class LayoutSizeAction : Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public System.Windows.Forms.TableLayoutPanel panels;

        public System.Windows.Forms.TableLayoutPanel main;

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventArgs args) {
            // ColumnStyles[0] and RowStyles[0] need at least one style each in panels, or the
            // indexer throws ArgumentOutOfRangeException.
            panels.ColumnStyles[0].Width = MainForm.ScaleForDpi(this.@this, 354);
            panels.RowStyles[0].Height = MainForm.ScaleForDpi(this.@this, 30);
            // Index 4 is the fifth row style, so main must have at least five row styles.
            main.RowStyles[4].Height = MainForm.ScaleForDpi(this.@this, 34);
            // OwnerDrawAction draws within e.Bounds, whose height follows this value. With the
            // unscaled 26, the badge gets a vertical inset of 26/5 = 5 and a height of 16.
            this.@this.buildList.ItemHeight = MainForm.ScaleForDpi(this.@this, 26);
            // Unscaled, the badge runs from 10 to 112, which is 102 wide, and the name starts at
            // 124, leaving a 12 gap. Keep badgeLeft < badgeRight <= nameX, or the badge width
            // becomes zero or negative and the name overlaps the badge.
            this.@this.badgeLeft = MainForm.ScaleForDpi(this.@this, 10);
            this.@this.badgeRight = MainForm.ScaleForDpi(this.@this, 112);
            this.@this.nameX = MainForm.ScaleForDpi(this.@this, 124);
            return null;
        }
    }

    /// <summary>
    /// Subscribes a delegate to the form's Shown event.
    /// </summary>
    [Serializable]
    internal sealed class ShownEventAdder : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ShownEventAdder(MainForm.LauncherForm eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Shown += eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Unsubscribes from Shown using the delegate that was added.
    /// </summary>
    [Serializable]
    internal sealed class ShownEventRemover : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ShownEventRemover(MainForm.LauncherForm eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate) {
            eventTarget.Shown -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Forwards Shown's sender and args to the curried callback in one call.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class ShownEventInvoker {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;

        public ShownEventInvoker(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            this.callback = callback;
        }

        internal void Invoke(object delegateArg0, System.EventArgs delegateArg1) {
            Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.callback, delegateArg0, delegateArg1);
        }
    }

    /// <summary>
    /// Builds a Shown handler around a new ShownEventInvoker on each call.
    /// </summary>
    [Serializable]
    internal sealed class ShownEventHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ShownEventHandlerFactory() { }
        public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            return new System.EventHandler(new MainForm.ShownEventInvoker(callback).Invoke);
        }

        internal static readonly MainForm.ShownEventHandlerFactory Instance = new MainForm.ShownEventHandlerFactory();
    }

    /// <summary>
    /// Startup action for the Shown event. It fills the view, selects a first item, focuses the
    /// list, makes sure the user data exists, and finally hands the asynchronous refresh to fire.
    /// </summary>
    [Serializable]
    internal sealed class ShownInitAction : Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public override Microsoft.FSharp.Core.Unit Invoke(System.EventArgs args) {
            // refreshView runs first, so selectInitial and the focus change below act on the list
            // as it has just been filled.
            this.@this.refreshView();
            this.@this.selectInitial();
            // form.contents is a reference cell holding the form. CheckThis raises if it is still
            // null, and setting ActiveControl sends keyboard input to buildList from the start.
            Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<MainForm.LauncherForm>(this.@this.form.contents).ActiveControl = this.@this.buildList;
            // ensure returns a Result. An error is only reported through showError and startup
            // goes on, so the refresh below still runs.
            Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, Dramelin.Launcher.UpdateError> ensured = Dramelin.Launcher.UserData.ensure(this.@this.layout);
            if (ensured.IsError) {
                Dramelin.Launcher.UpdateError error = ensured.ErrorValue;
                this.@this.showError(Dramelin.Launcher.UpdateErrorModule.message(error));
            }

            // fire receives the AsyncRefreshFunc itself rather than a started task, the same way
            // the play action passes a PlayBuildTask.
            this.@this.fire(new MainForm.AsyncRefreshFunc(this.@this));
            return null;
        }
    }

    /// <summary>
    /// Calls maintainRoot on the form's layout with CancellationToken.None. Nothing in the form,
    /// including the closing handler, can cancel this step. The task is returned unchanged for
    /// background to await.
    /// </summary>
    [Serializable]
    internal sealed class MaintainRootOnRefreshFunc : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Threading.Tasks.Task<Microsoft.FSharp.Core.FSharpResult<Dramelin.Launcher.Launch.RootLauncher, Dramelin.Launcher.UpdateError>>> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public override System.Threading.Tasks.Task<Microsoft.FSharp.Core.FSharpResult<Dramelin.Launcher.Launch.RootLauncher, Dramelin.Launcher.UpdateError>> Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Dramelin.Launcher.Launch.maintainRoot(this.@this.layout, System.Threading.CancellationToken.None);
        }
    }

    /// <summary>
    /// Uses FormClosingEventHandler rather than EventHandler, because the handler has to set Cancel
    /// on FormClosingEventArgs.
    /// </summary>
    [Serializable]
    internal sealed class FormClosingEventAdder : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.FormClosingEventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FormClosingEventAdder(MainForm.LauncherForm eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Forms.FormClosingEventHandler eventDelegate) {
            eventTarget.FormClosing += eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Unsubscribes from FormClosing using the delegate that was added.
    /// </summary>
    [Serializable]
    internal sealed class FormClosingEventRemover : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.FormClosingEventHandler, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm eventTarget;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FormClosingEventRemover(MainForm.LauncherForm eventTarget) {
            this.eventTarget = eventTarget;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Forms.FormClosingEventHandler eventDelegate) {
            eventTarget.FormClosing -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Forwards sender and FormClosingEventArgs to the curried callback in one InvokeFast call.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class FormClosingEventInvoker {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.FormClosingEventArgs, Microsoft.FSharp.Core.Unit>> callback;

        public FormClosingEventInvoker(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.FormClosingEventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            this.callback = callback;
        }

        internal void Invoke(object delegateArg0, System.Windows.Forms.FormClosingEventArgs delegateArg1) {
            Microsoft.FSharp.Core.FSharpFunc<object, System.Windows.Forms.FormClosingEventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.callback, delegateArg0, delegateArg1);
        }
    }

    /// <summary>
    /// Builds a FormClosing handler around a new FormClosingEventInvoker on each call.
    /// </summary>
    [Serializable]
    internal sealed class FormClosingEventHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.FormClosingEventArgs, Microsoft.FSharp.Core.Unit>>, System.Windows.Forms.FormClosingEventHandler> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FormClosingEventHandlerFactory() { }
        public override System.Windows.Forms.FormClosingEventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.FormClosingEventArgs, Microsoft.FSharp.Core.Unit>> callback) {
            return new System.Windows.Forms.FormClosingEventHandler(new MainForm.FormClosingEventInvoker(callback).Invoke);
        }

        internal static readonly MainForm.FormClosingEventHandlerFactory Instance = new MainForm.FormClosingEventHandlerFactory();
    }

    /// <summary>
    /// Decides whether the window may close now. It checks a running download first, then a running
    /// check, then a removal. When none of them is active it leaves Cancel as it arrived, so the
    /// close goes ahead. In every blocked case the close is refused, and closeWhenIdle records the
    /// request unless the user declines to stop a download.
    /// </summary>
    [Serializable]
    internal sealed class FormClosingAction : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.FormClosingEventArgs, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Forms.FormClosingEventArgs e) {
            Microsoft.FSharp.Core.FSharpOption<MainForm.ActiveDownload> download = this.@this.download;
            // download is an F# option, and null means no download is running, so the other busy
            // states are tested next.
            if (download == null) {
                if (this.@this.checking != null) {
                    // The check is cancelled through its token and not awaited. The close is
                    // refused for now, and closeWhenIdle records that one was asked for.
                    this.@this.closeWhenIdle = true;
                    Microsoft.FSharp.Core.FSharpOption<MainForm.ActiveCheck> check = this.@this.checking;
                    if (check != null) {
                        MainForm.ActiveCheck activeCheck = check.Value;
                        activeCheck.cancel.Cancel();
                    }

                    e.Cancel = true;
                    return null;
                }

                // A removal is not cancelled: it keeps running, the request is recorded and the
                // close is refused.
                if (this.@this.removing) {
                    this.@this.closeWhenIdle = true;
                    e.Cancel = true;
                }

                // Idle: nothing is busy and Cancel is left untouched.
                return null;
            }

            // The question is asked only once. After a confirmed stop closeWhenIdle is true, and
            // later close attempts skip the dialog but are still refused.
            if (!this.@this.closeWhenIdle) {
                MainForm.ActiveDownload active = download.Value;
                MainForm.LauncherForm form = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<MainForm.LauncherForm>(this.@this.form.contents);
                bool confirmed = Dialog.ask(form, form.Text, "A download is in progress. Stop it and close?", "Stop and close", "Keep downloading");
                // When ask returns true, the request is recorded and the download's token is
                // cancelled. The download option itself is not cleared here.
                if (confirmed) {
                    this.@this.closeWhenIdle = true;
                    active.cancel.Cancel();
                }
            }

            // While a download exists the close is always refused, whatever the answer. Declining
            // just leaves closeWhenIdle false, so the next attempt asks again.
            e.Cancel = true;
            return null;
        }
    }

    /// <summary>
    /// Owner-draw handler for buildList. It is called once per visible row on each repaint, and it
    /// paints the row's background, the state badge and the build name into e.Bounds.
    /// </summary>
    [Serializable]
    internal sealed class OwnerDrawAction : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Forms.DrawItemEventArgs, Microsoft.FSharp.Core.Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        /// <summary>
        /// Draws one row of the build list: the state badge from badgeLeft to badgeRight, then the
        /// build's name from nameX, on the selection colour when the row is selected.
        /// </summary>
        public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Forms.DrawItemEventArgs e) {
            MainForm.LauncherForm self = this.@this;
            // The list also asks for rows it no longer has while its items change.
            if (e.Index < 0 || e.Index >= self.buildList.Items.Count) {
                return null;
            }
            // Each list item is a BuildVersion. Its state comes from the first entry in list.Rows
            // that BuildVersionMatcher accepts. A version with no row there is drawn with its name
            // only and no badge.
            Dramelin.Launcher.BuildVersion version = (Dramelin.Launcher.BuildVersion)self.buildList.Items[e.Index];
            Microsoft.FSharp.Core.FSharpOption<Dramelin.Launcher.Builds.BuildRow> row = Microsoft.FSharp.Collections.ListModule.TryFind(new MainForm.BuildVersionMatcher(version), self.list.Rows);
            // Unselected rows use the plain background. A selected row uses rowSelHot while the
            // list has focus and rowSel otherwise, so the selection looks dimmer when focus moves
            // away.
            System.Drawing.Color back = (e.State & System.Windows.Forms.DrawItemState.Selected) == 0 ? Theme.bg : self.buildList.Focused ? Theme.rowSelHot : Theme.rowSel;
            // The brush is disposed right after the fill, since a new one is made for every row on
            // every repaint.
            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(back)) {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            if (row != null) {
                // The vertical inset is a fifth of the row height with integer division, applied
                // at top and bottom. A 26-pixel row gives 26/5 = 5, so the badge is 16 high, and a
                // radius of height/2 makes its ends fully round.
                System.Drawing.Rectangle badge = new System.Drawing.Rectangle(e.Bounds.X + self.badgeLeft, e.Bounds.Y + e.Bounds.Height / 5, self.badgeRight - self.badgeLeft, e.Bounds.Height - 2 * (e.Bounds.Height / 5));
                // Antialiasing smooths the rounded fill. TextRenderer draws through GDI and does
                // not use this setting.
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (System.Drawing.Drawing2D.GraphicsPath path = Theme.roundedPath(badge, badge.Height / 2f))
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(self.stateColor(row.Value))) {
                    e.Graphics.FillPath(brush, path);
                }
                // The state text is centred inside the badge rectangle and cut with an ellipsis
                // when it is wider than the badge.
                System.Windows.Forms.TextRenderer.DrawText(e.Graphics, self.stateText(row.Value), self.titleFont, badge, Theme.white, System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter | System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.EndEllipsis);
            }
            // The name area runs from nameX to the right edge of the row, at full row height.
            System.Drawing.Rectangle name = new System.Drawing.Rectangle(e.Bounds.X + self.nameX, e.Bounds.Y, e.Bounds.Width - self.nameX, e.Bounds.Height);
            // Substring drops as many characters as the prefix has, without checking that they
            // match it. A Text of dramelin-1234 shows as BUILD 1234, and a Text shorter than the
            // prefix throws ArgumentOutOfRangeException.
            System.Windows.Forms.TextRenderer.DrawText(e.Graphics, "BUILD " + version.Text.Substring("dramelin-".Length), self.nameFont, name, Theme.text, System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter | System.Windows.Forms.TextFormatFlags.Left | System.Windows.Forms.TextFormatFlags.EndEllipsis);
            return null;
        }
    }

    /// <summary>
    /// Asynchronous refresh that ShownInitAction hands to fire. It holds only the form, and each
    /// Invoke runs both steps again.
    /// </summary>
    [Serializable]
    internal sealed class AsyncRefreshFunc : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Threading.Tasks.Task<Microsoft.FSharp.Core.Unit>> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public MainForm.LauncherForm @this;

        internal AsyncRefreshFunc(MainForm.LauncherForm @this) {
            this.@this = @this;
        }

        /// <summary>
        /// Keeps the launcher in the root in step with the newest build, then checks the mirrors.
        /// A failure of the first is shown and does not stop the check.
        /// </summary>
        public override async System.Threading.Tasks.Task<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unit) {
            // background runs MaintainRootOnRefreshFunc. The RootLauncher in a successful result
            // is not used here; only the error case leads to any action.
            Microsoft.FSharp.Core.FSharpResult<Dramelin.Launcher.Launch.RootLauncher, Dramelin.Launcher.UpdateError> root = await MainForm.background(new MainForm.MaintainRootOnRefreshFunc { @this = this.@this });
            if (root.IsError) {
                this.@this.showError(Dramelin.Launcher.UpdateErrorModule.message(root.ErrorValue));
            }
            // The returned task finishes only when refresh does, so anything awaiting it sees both
            // steps complete.
            return await this.@this.refresh();
        }
    }
}
