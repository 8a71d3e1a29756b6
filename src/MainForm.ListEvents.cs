/*
 * Connects the launcher form's menu, list and button events to F# function values. For each event
 * there is an adder and remover pair that subscribes or unsubscribes a delegate on one control,
 * and a shared factory that wraps a curried callback (sender, then args) in an invoker object and
 * returns the matching .NET delegate. RuntimeHelpers.CreateEvent joins the adder, remover and
 * factory into one observable, and a handler is attached by adding it to that observable, as
 * ChannelMenuBuilder does. The remaining function classes are the handlers, each holding the
 * LauncherForm it acts on: selecting or copying note text, repainting the build list, rebuilding
 * the channel menu, switching channel and refreshing controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Dramelin.Launcher;
using static Dramelin.Launcher.Builds;
using static Theme;

public static partial class MainForm
{
  internal sealed partial class SelectAllClickAdder : FSharpFunc<EventHandler, Unit>
  {
    /// <summary>
    /// Keeps the menu item so the adder can attach handlers to its Click later; the matching
    /// remover is a separate object built on the same item.
    /// </summary>
    internal SelectAllClickAdder(ToolStripMenuItem selectAllItem)
    {
      this.selectAllItem = selectAllItem;
    }

    /// <summary>
    /// Subscribes the delegate built by a handler factory; the null return is F#'s unit value,
    /// which the function type requires as a result.
    /// </summary>
    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.selectAllItem.Click += eventDelegate;
      return null;
    }
  }

  internal sealed class SelectAllClickRemover : FSharpFunc<EventHandler, Unit>
  {
    /// <summary>
    /// The item whose Click list is changed; it must be the same instance the adder used, because
    /// removing a delegate from another item's Click changes nothing.
    /// </summary>
    public ToolStripMenuItem selectAllItem;

    internal SelectAllClickRemover(ToolStripMenuItem selectAllItem)
    {
      this.selectAllItem = selectAllItem;
    }

    /// <summary>
    /// As with any .NET event, removing a delegate that was never subscribed does nothing and
    /// throws nothing.
    /// </summary>
    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.selectAllItem.Click -= eventDelegate;
      return null;
    }
  }

  /// <summary>
  /// Holds a curried callback and exposes it with the (object, EventArgs) signature that
  /// EventHandler needs, so an F# function can sit in a WinForms event list.
  /// </summary>
  internal sealed class ObjectEventInvoker
  {
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public ObjectEventInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) : base()
    {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1)
    {
      // InvokeFast passes sender and args in one call when the callback accepts both at once, and
      // otherwise applies them one after the other; the result is the same either way.
      FSharpFunc<object, EventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
    }
  }

  internal sealed class ObjectEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
  {
    /// <summary>
    /// The factory keeps no state, so this one shared instance serves every subscription.
    /// </summary>
    internal static readonly ObjectEventHandlerFactory Instance;

    static ObjectEventHandlerFactory()
    {
      ObjectEventHandlerFactory.Instance = new ObjectEventHandlerFactory();
    }

    internal ObjectEventHandlerFactory()
    {
    }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
    {
      // A new invoker and delegate are made per callback, so removal has to be given this same
      // delegate; a second call with the same callback builds a different delegate that would not
      // match.
      return new EventHandler(new ObjectEventInvoker(callback).Invoke);
    }
  }

  internal sealed class NotesSelectAllHandler : FSharpFunc<EventArgs, Unit>
  {
    /// <summary>
    /// No constructor sets this field, so it must be assigned before the handler fires, or reading
    /// notesBox throws NullReferenceException.
    /// </summary>
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e)
    {
      // Sender and args are ignored: whichever item raised the event, the whole text of the notes
      // box is selected.
      this.@this.notesBox.SelectAll();
      return null;
    }
  }

  internal sealed class ContextMenuOpeningAdder : FSharpFunc<CancelEventHandler, Unit>
  {
    public ContextMenuStrip eventTarget;

    internal ContextMenuOpeningAdder(ContextMenuStrip eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(CancelEventHandler eventDelegate)
    {
      // Opening is raised before the context menu is shown, which lets handlers adjust items or
      // set Cancel on the CancelEventArgs.
      this.eventTarget.Opening += eventDelegate;
      return null;
    }
  }

  internal sealed class ContextMenuOpeningRemover : FSharpFunc<CancelEventHandler, Unit>
  {
    public ContextMenuStrip eventTarget;

    internal ContextMenuOpeningRemover(ContextMenuStrip eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(CancelEventHandler eventDelegate)
    {
      this.eventTarget.Opening -= eventDelegate;
      return null;
    }
  }

  internal sealed class CancelEventInvoker
  {
    public FSharpFunc<object, FSharpFunc<CancelEventArgs, Unit>> callback;

    public CancelEventInvoker(FSharpFunc<object, FSharpFunc<CancelEventArgs, Unit>> callback) : base()
    {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, CancelEventArgs delegateArg1)
    {
      // Same two-argument call as the EventArgs invoker, but CancelEventArgs is passed through, so
      // the callback can set Cancel and the menu sees it.
      FSharpFunc<object, CancelEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
    }
  }

  internal sealed class CancelEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<CancelEventArgs, Unit>>, CancelEventHandler>
  {
    internal static readonly CancelEventHandlerFactory Instance;

    static CancelEventHandlerFactory()
    {
      CancelEventHandlerFactory.Instance = new CancelEventHandlerFactory();
    }

    internal CancelEventHandlerFactory()
    {
    }

    public override CancelEventHandler Invoke(FSharpFunc<object, FSharpFunc<CancelEventArgs, Unit>> callback)
    {
      // Produces CancelEventHandler instead of EventHandler; otherwise it matches
      // ObjectEventHandlerFactory, with one new invoker per callback.
      return new CancelEventHandler(new CancelEventInvoker(callback).Invoke);
    }
  }

  internal sealed class CopyEnabledUpdater : FSharpFunc<CancelEventArgs, Unit>
  {
    public LauncherForm @this;

    public ToolStripMenuItem copyItem;

    public override Unit Invoke(CancelEventArgs e)
    {
      // Runs on each opening, so Copy is enabled only when the notes box has selected text at that
      // moment; with nothing selected it is greyed out. This handler never sets Cancel, so it
      // never keeps the menu from opening.
      this.copyItem.Enabled = this.@this.notesBox.HasSelection;
      return null;
    }
  }

  internal sealed class ListDrawItemAdder : FSharpFunc<DrawItemEventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListDrawItemAdder(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(DrawItemEventHandler eventDelegate)
    {
      // DrawItem lets handlers paint each row of the list themselves; the DrawItemEventArgs carry
      // the row index, bounds and state.
      this.eventTarget.DrawItem += eventDelegate;
      return null;
    }
  }

  internal sealed class ListDrawItemRemover : FSharpFunc<DrawItemEventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListDrawItemRemover(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(DrawItemEventHandler eventDelegate)
    {
      this.eventTarget.DrawItem -= eventDelegate;
      return null;
    }
  }

  internal sealed class DrawItemInvoker
  {
    public FSharpFunc<object, FSharpFunc<DrawItemEventArgs, Unit>> callback;

    public DrawItemInvoker(FSharpFunc<object, FSharpFunc<DrawItemEventArgs, Unit>> callback) : base()
    {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, DrawItemEventArgs delegateArg1)
    {
      FSharpFunc<object, DrawItemEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
    }
  }

  internal sealed class DrawItemHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<DrawItemEventArgs, Unit>>, DrawItemEventHandler>
  {
    internal static readonly DrawItemHandlerFactory Instance;

    static DrawItemHandlerFactory()
    {
      DrawItemHandlerFactory.Instance = new DrawItemHandlerFactory();
    }

    internal DrawItemHandlerFactory()
    {
    }

    public override DrawItemEventHandler Invoke(FSharpFunc<object, FSharpFunc<DrawItemEventArgs, Unit>> callback)
    {
      // Builds DrawItemEventHandler through DrawItemInvoker, so the draw callback receives the
      // sender and the full DrawItemEventArgs.
      return new DrawItemEventHandler(new DrawItemInvoker(callback).Invoke);
    }
  }

  internal sealed class BuildVersionMatcher : FSharpFunc<BuildRow, bool>
  {
    public BuildVersion version;

    internal BuildVersionMatcher(BuildVersion version)
    {
      this.version = version;
    }

    public override bool Invoke(BuildRow r)
    {
      // F#'s generic equality compares BuildVersion values by their contents, not by reference, so
      // two separately built equal versions match; each row is checked against the one version
      // captured here.
      return r.Version.Equals(this.version, LanguagePrimitives.GenericEqualityComparer);
    }
  }

  internal sealed class ListGotFocusAdder : FSharpFunc<EventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListGotFocusAdder(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      // GotFocus and LostFocus are paired on the same list so its drawing can follow focus both
      // ways.
      this.eventTarget.GotFocus += eventDelegate;
      return null;
    }
  }

  internal sealed class ListGotFocusRemover : FSharpFunc<EventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListGotFocusRemover(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.eventTarget.GotFocus -= eventDelegate;
      return null;
    }
  }

  internal sealed class ListGotFocusInvoker
  {
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public ListGotFocusInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) : base()
    {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1)
    {
      FSharpFunc<object, EventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
    }
  }

  internal sealed class ListGotFocusHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
  {
    internal static readonly ListGotFocusHandlerFactory Instance;

    static ListGotFocusHandlerFactory()
    {
      ListGotFocusHandlerFactory.Instance = new ListGotFocusHandlerFactory();
    }

    internal ListGotFocusHandlerFactory()
    {
    }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
    {
      // Same EventHandler wrapping as ObjectEventHandlerFactory, kept as its own instance for the
      // GotFocus subscription.
      return new EventHandler(new ListGotFocusInvoker(callback).Invoke);
    }
  }

  internal sealed class BuildListRefresher : FSharpFunc<EventArgs, Unit>
  {
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e)
    {
      // Invalidate only marks the list for repaint; the rows are drawn again on the next paint, so
      // their look can reflect the focus just gained.
      this.@this.buildList.Invalidate();
      return null;
    }
  }

  internal sealed class ListLostFocusAdder : FSharpFunc<EventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListLostFocusAdder(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.eventTarget.LostFocus += eventDelegate;
      return null;
    }
  }

  internal sealed class ListLostFocusRemover : FSharpFunc<EventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListLostFocusRemover(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.eventTarget.LostFocus -= eventDelegate;
      return null;
    }
  }

  internal sealed class ListLostFocusInvoker
  {
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public ListLostFocusInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) : base()
    {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1)
    {
      FSharpFunc<object, EventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
    }
  }

  internal sealed class ListLostFocusHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
  {
    internal static readonly ListLostFocusHandlerFactory Instance;

    static ListLostFocusHandlerFactory()
    {
      ListLostFocusHandlerFactory.Instance = new ListLostFocusHandlerFactory();
    }

    internal ListLostFocusHandlerFactory()
    {
    }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
    {
      return new EventHandler(new ListLostFocusInvoker(callback).Invoke);
    }
  }

  internal sealed class BuildListRepainter : FSharpFunc<EventArgs, Unit>
  {
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e)
    {
      // Same repaint on focus loss, so rows drawn while focused are not left on screen after focus
      // moves away.
      this.@this.buildList.Invalidate();
      return null;
    }
  }

  internal sealed class FlatButtonClickAdder : FSharpFunc<EventHandler, Unit>
  {
    public FlatButton eventTarget;

    internal FlatButtonClickAdder(FlatButton eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      // FlatButton's Click takes a plain EventHandler, so the same add and remove pattern as for
      // menu items applies.
      this.eventTarget.Click += eventDelegate;
      return null;
    }
  }

  internal sealed class FlatButtonClickRemover : FSharpFunc<EventHandler, Unit>
  {
    public FlatButton eventTarget;

    internal FlatButtonClickRemover(FlatButton eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.eventTarget.Click -= eventDelegate;
      return null;
    }
  }

  internal sealed class ChannelClickInvoker
  {
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public ChannelClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) : base()
    {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1)
    {
      // Forwards the button's sender and args unchanged to the callback; a two-argument callback
      // is called directly, otherwise the arguments are applied in turn.
      FSharpFunc<object, EventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
    }
  }

  internal sealed class ChannelClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
  {
    internal static readonly ChannelClickHandlerFactory Instance;

    static ChannelClickHandlerFactory()
    {
      ChannelClickHandlerFactory.Instance = new ChannelClickHandlerFactory();
    }

    internal ChannelClickHandlerFactory()
    {
    }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
    {
      return new EventHandler(new ChannelClickInvoker(callback).Invoke);
    }
  }

  internal sealed class ChannelMenuBuilder : FSharpFunc<EventArgs, Unit>
  {
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e)
    {
      // The menu is rebuilt on every click, so its items always follow ChannelModule.all; clearing
      // first keeps items from earlier clicks from adding up.
      this.@this.channelMenu.Items.Clear();
      FSharpList<Channel> channels = ChannelModule.all;
      // TailOrNull is null only on the empty list, which ends the loop. For [A; B]: A runs with
      // rest = [B]; B runs with rest = []; then channels is [], its TailOrNull is null and the
      // loop stops. An empty channel list adds no items.
      for (FSharpList<Channel> rest = channels.TailOrNull; rest != null; rest = channels.TailOrNull)
      {
        // HeadOrDefault is read only when channels is not empty, which the rest check above
        // ensures.
        Channel channel = channels.HeadOrDefault;

        // Testing is labelled "Testing" and every other tag is labelled "Production", so any added
        // channel kind shows as Production until this test changes.
        ToolStripMenuItem item = this.@this.choiceItem(channel.Tag == Channel.Tags.Testing ? "Testing" : "Production");
        // Each item gets its own ChannelSelectHandler holding this pass's channel, so each item
        // selects the channel it was built for and not the last one in the loop.
        CommonExtensions.AddToObservable<EventArgs>(RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new ChannelChoiceClickAdder(item), new ChannelChoiceClickRemover(item), ChannelChoiceClickHandlerFactory.Instance), new ChannelSelectHandler(this.@this, channel));
        this.@this.channelMenu.Items.Add(item);
        channels = rest;
      }
      // Shown only after every item is added, so the menu opens with the full list, positioned by
      // showChoices for channelButton.
      this.@this.showChoices(this.@this.channelMenu, this.@this.channelButton);
      return null;
    }
  }

  internal sealed class ChannelChoiceClickAdder : FSharpFunc<EventHandler, Unit>
  {
    public ToolStripMenuItem entry;

    internal ChannelChoiceClickAdder(ToolStripMenuItem entry)
    {
      this.entry = entry;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.entry.Click += eventDelegate;
      return null;
    }
  }

  internal sealed class ChannelChoiceClickRemover : FSharpFunc<EventHandler, Unit>
  {
    public ToolStripMenuItem entry;

    internal ChannelChoiceClickRemover(ToolStripMenuItem entry)
    {
      this.entry = entry;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      this.entry.Click -= eventDelegate;
      return null;
    }
  }

  internal sealed class ChannelChoiceClickInvoker
  {
    public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

    public ChannelChoiceClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback) : base()
    {
      this.callback = callback;
    }

    internal void Invoke(object delegateArg0, EventArgs delegateArg1)
    {
      // Passes the clicked item as sender; ChannelSelectHandler ignores it and uses only the
      // channel it holds.
      FSharpFunc<object, EventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
    }
  }

  /// <summary>
  /// Builds the EventHandler for a channel choice item, through ChannelChoiceClickInvoker.
  /// </summary>
  internal sealed class ChannelChoiceClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
  {
    internal static readonly ChannelChoiceClickHandlerFactory Instance = new ChannelChoiceClickHandlerFactory();

    internal ChannelChoiceClickHandlerFactory()
    {
    }

    public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
    {
      return new EventHandler(new ChannelChoiceClickInvoker(callback).Invoke);
    }
  }

  /// <summary>
  /// Click handler of one channel choice item; it holds the channel that item stands for.
  /// </summary>
  internal sealed class ChannelSelectHandler : FSharpFunc<EventArgs, Unit>
  {
    public LauncherForm @this;

    public Channel channel;

    internal ChannelSelectHandler(LauncherForm @this, Channel channel)
    {
      // Both values are fixed when the menu is built and never change afterwards; a new handler is
      // made on each rebuild.
      this.@this = @this;
      this.channel = channel;
    }

    public override Unit Invoke(EventArgs e)
    {
      // All the channel switching is done by selectChannel; this handler only remembers which
      // channel its item stands for.
      this.@this.selectChannel(this.channel);
      return null;
    }
  }

  internal sealed class ListSelectionAdder : FSharpFunc<EventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListSelectionAdder(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      // In WinForms, SelectedIndexChanged is also raised when code changes SelectedIndex, not only
      // for user input, so setting the selection in code runs these handlers too.
      this.eventTarget.SelectedIndexChanged += eventDelegate;
      return null;
    }
  }

  internal sealed class ListSelectionRemover : FSharpFunc<EventHandler, Unit>
  {
    public ListBox eventTarget;

    internal ListSelectionRemover(ListBox eventTarget)
    {
      this.eventTarget = eventTarget;
    }

    public override Unit Invoke(EventHandler eventDelegate)
    {
      // Removal uses the same list the adder used; removing a delegate that was never subscribed
      // changes nothing.
      this.eventTarget.SelectedIndexChanged -= eventDelegate;
      return null;
    }
  }

  /// <summary>
  /// Runs when another build is selected, by mouse or keyboard: the buttons follow the new row,
  /// and its notes are shown (the same job a change of language runs).
  /// </summary>
  internal sealed class SelectedBuildChangedAction : FSharpFunc<EventArgs, Unit>
  {
    public LauncherForm @this;

    public override Unit Invoke(EventArgs e)
    {
      this.@this.updateControls();
      // A new LocaleChangedMessage is built for each change of selection and passed to the form's
      // fire method.
      this.@this.fire(new LocaleChangedMessage(this.@this));
      return null;
    }
  }
}
