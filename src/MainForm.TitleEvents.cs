/*
 * Defines the F# closure objects that the launcher form passes to F# code: a version-match
 * predicate, a mirror URL selector, progress callbacks, a deferred root-maintenance call, string
 * function wrappers, and add/remove/factory sets for the HandleCreated, panel Paint and menu Click
 * events. In each event set, the factory wraps a curried F# callback in an invoker object and
 * exposes it as a .NET delegate, and the adder and remover attach or detach that delegate. The
 * progress setters, the maintenance thunk and the handlers read or write their public owner field,
 * so it must be assigned before they are invoked. Every Unit-returning Invoke returns null, which
 * is how F# represents the unit value at runtime.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using Dramelin.Launcher;

public static partial class MainForm
{
    /// <summary>
    /// Matches an IndexVersion whose Version equals the captured BuildVersion, using F# structural
    /// equality instead of reference equality, so two separately built but equal versions still
    /// match.
    /// </summary>
    internal sealed class VersionMatchPredicate : FSharpFunc<IndexVersion, bool>
    {
        public BuildVersion version;

        internal VersionMatchPredicate(BuildVersion version)
        {
            this.version = version;
        }

        public override bool Invoke(IndexVersion e)
        {
            return e.Version.Equals(version, LanguagePrimitives.GenericEqualityComparer);
        }
    }

    /// <summary>
    /// Stateless projection from a mirror entry to its URL; the shared Instance avoids allocating a
    /// new closure at each use.
    /// </summary>
    internal sealed class MirrorUrlSelector : FSharpFunc<MirrorEntry, MirrorUrl>
    {
        internal static readonly MirrorUrlSelector Instance = new MirrorUrlSelector();

        internal MirrorUrlSelector()
        {
        }

        public override MirrorUrl Invoke(MirrorEntry m)
        {
            return m.Url;
        }
    }

    /// <summary>
    /// Overwrites the owner's latestProgress with Some(p) on every report, so only the most recent
    /// progress is kept and earlier reports are discarded.
    /// </summary>
    internal sealed class ProgressStateSetter : FSharpFunc<Download.Progress, Unit>
    {
        public LauncherForm owner;

        public override Unit Invoke(Download.Progress p)
        {
            owner.latestProgress = FSharpOption<Download.Progress>.Some(p);
            return null;
        }
    }

    /// <summary>
    /// Defers the maintenance call until the function is applied, reading owner.layout at that
    /// moment rather than when the closure is built.
    /// </summary>
    internal sealed class MaintainRootFunc : FSharpFunc<Unit, Task<FSharpResult<Launch.RootLauncher, UpdateError>>>
    {
        public LauncherForm owner;

        public override Task<FSharpResult<Launch.RootLauncher, UpdateError>> Invoke(Unit unit)
        {
            // CancellationToken.None means the returned task cannot be cancelled through a token.
            return Launch.maintainRoot(owner.layout, CancellationToken.None);
        }
    }

    /// <summary>
    /// Converts verification progress to the download progress shape with ofVerify, so verify and
    /// download phases share the single latestProgress slot.
    /// </summary>
    internal sealed class VerifyProgressStateSetter : FSharpFunc<Verify.Progress, Unit>
    {
        public LauncherForm owner;

        public override Unit Invoke(Verify.Progress p)
        {
            owner.latestProgress = FSharpOption<Download.Progress>.Some(Download.ProgressModule.ofVerify(p));
            return null;
        }
    }

    /// <summary>
    /// Applying this function returns Second applied to the input unchanged.
    /// </summary>
    internal sealed class ComposedStringFunc : FSharpFunc<string, string>
    {
        public FSharpFunc<string, string> Second;

        internal ComposedStringFunc(FSharpFunc<string, string> second)
        {
            Second = second;
        }

        public override string Invoke(string value)
        {
            return Second.Invoke(value);
        }
    }

    /// <summary>
    /// Applies First to the first string, then wraps the resulting function in a
    /// ComposedStringFunc, so a two-argument curried call becomes two single-argument steps.
    /// </summary>
    internal sealed class ComposedStringFuncFactory : FSharpFunc<string, FSharpFunc<string, string>>
    {
        public FSharpFunc<string, FSharpFunc<string, string>> First;

        internal ComposedStringFuncFactory(FSharpFunc<string, FSharpFunc<string, string>> first)
        {
            First = first;
        }

        public override FSharpFunc<string, string> Invoke(string value)
        {
            FSharpFunc<string, string> next = First.Invoke(value);
            return new ComposedStringFunc(next);
        }
    }

    /// <summary>
    /// Forwards its input to Second and returns that result.
    /// </summary>
    internal sealed class ChainedStringFunc : FSharpFunc<string, string>
    {
        public FSharpFunc<string, string> Second;

        internal ChainedStringFunc(FSharpFunc<string, string> second)
        {
            Second = second;
        }

        public override string Invoke(string value)
        {
            return Second.Invoke(value);
        }
    }

    /// <summary>
    /// Same two-step shape as ComposedStringFuncFactory: First consumes the first string and the
    /// returned function is wrapped in a ChainedStringFunc.
    /// </summary>
    internal sealed class ChainedStringFuncFactory : FSharpFunc<string, FSharpFunc<string, string>>
    {
        public FSharpFunc<string, FSharpFunc<string, string>> First;

        internal ChainedStringFuncFactory(FSharpFunc<string, FSharpFunc<string, string>> first)
        {
            First = first;
        }

        public override FSharpFunc<string, string> Invoke(string value)
        {
            FSharpFunc<string, string> next = First.Invoke(value);
            return new ChainedStringFunc(next);
        }
    }

    /// <summary>
    /// Subscription half of an F# event binding for HandleCreated; paired with
    /// HandleCreatedEventRemover, which must be given the same delegate instance for removal to
    /// take effect.
    /// </summary>
    internal sealed class HandleCreatedEventAdder : FSharpFunc<EventHandler, Unit>
    {
        public LauncherForm eventTarget;

        internal HandleCreatedEventAdder(LauncherForm eventTarget)
        {
            this.eventTarget = eventTarget;
        }

        public override Unit Invoke(EventHandler eventDelegate)
        {
            eventTarget.HandleCreated += eventDelegate;
            return null;
        }
    }

    internal sealed class HandleCreatedEventRemover : FSharpFunc<EventHandler, Unit>
    {
        public LauncherForm eventTarget;

        internal HandleCreatedEventRemover(LauncherForm eventTarget)
        {
            this.eventTarget = eventTarget;
        }

        /// <summary>
        /// Removal only takes effect for the same delegate instance that was added; removing any
        /// other delegate leaves the subscription in place.
        /// </summary>
        public override Unit Invoke(EventHandler eventDelegate)
        {
            eventTarget.HandleCreated -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Holds the curried F# callback so that its Invoke method can be bound as an EventHandler with
    /// the standard sender and args signature.
    /// </summary>
    internal sealed class HandleCreatedEventInvoker
    {
        public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

        public HandleCreatedEventInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, EventArgs e)
        {
            // Applies the callback to sender and then to the event args in a single call.
            FSharpFunc<object, EventArgs>.InvokeFast(callback, sender, e);
        }
    }

    internal sealed class HandleCreatedEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
    {
        internal static readonly HandleCreatedEventHandlerFactory Instance = new HandleCreatedEventHandlerFactory();

        internal HandleCreatedEventHandlerFactory()
        {
        }

        /// <summary>
        /// Every call makes a new invoker and delegate, so the returned handler has to be kept and
        /// passed to the remover for unsubscription to work.
        /// </summary>
        public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            return new EventHandler(new HandleCreatedEventInvoker(callback).Invoke);
        }
    }

    /// <summary>
    /// Runs Theme.darkTitleBar on the form's contents; used as a HandleCreated handler, when the
    /// window handle exists.
    /// </summary>
    internal sealed class DarkTitleBarHandler : FSharpFunc<EventArgs, Unit>
    {
        public LauncherForm owner;

        public override Unit Invoke(EventArgs args)
        {
            // The form reference goes through CheckThis before use.
            Theme.darkTitleBar(LanguagePrimitives.IntrinsicFunctions.CheckThis(owner.form.contents));
            return null;
        }
    }

    /// <summary>
    /// Attaches a paint handler to the titles panel; paired with TitlesPaintRemover, which needs
    /// the same delegate instance.
    /// </summary>
    internal sealed class TitlesPaintAdder : FSharpFunc<PaintEventHandler, Unit>
    {
        public Panel listTitles;

        internal TitlesPaintAdder(Panel listTitles)
        {
            this.listTitles = listTitles;
        }

        public override Unit Invoke(PaintEventHandler eventDelegate)
        {
            listTitles.Paint += eventDelegate;
            return null;
        }
    }

    internal sealed class TitlesPaintRemover : FSharpFunc<PaintEventHandler, Unit>
    {
        public Panel listTitles;

        internal TitlesPaintRemover(Panel listTitles)
        {
            this.listTitles = listTitles;
        }

        public override Unit Invoke(PaintEventHandler eventDelegate)
        {
            listTitles.Paint -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Adapts the curried paint callback to the PaintEventHandler signature, the same way
    /// HandleCreatedEventInvoker does for EventHandler.
    /// </summary>
    internal sealed class TitlesPaintInvoker
    {
        public FSharpFunc<object, FSharpFunc<PaintEventArgs, Unit>> callback;

        public TitlesPaintInvoker(FSharpFunc<object, FSharpFunc<PaintEventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, PaintEventArgs e)
        {
            FSharpFunc<object, PaintEventArgs>.InvokeFast(callback, sender, e);
        }
    }

    internal sealed class TitlesPaintHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<PaintEventArgs, Unit>>, PaintEventHandler>
    {
        internal static readonly TitlesPaintHandlerFactory Instance = new TitlesPaintHandlerFactory();

        internal TitlesPaintHandlerFactory()
        {
        }

        public override PaintEventHandler Invoke(FSharpFunc<object, FSharpFunc<PaintEventArgs, Unit>> callback)
        {
            return new PaintEventHandler(new TitlesPaintInvoker(callback).Invoke);
        }
    }

    /// <summary>
    /// Paints the column header labels; owner supplies the font and column positions, and
    /// listTitles supplies the drawing bounds.
    /// </summary>
    internal sealed class TitleHeaderPainter : FSharpFunc<PaintEventArgs, Unit>
    {
        public LauncherForm owner;
        public Panel listTitles;

        public override Unit Invoke(PaintEventArgs e)
        {
            Rectangle tb = listTitles.ClientRectangle;
            // "STATE" is right-aligned in the strip from x = 0 to badgeRight, so its right edge
            // lines up with the badge column.
            TextRenderer.DrawText(e.Graphics, "STATE", owner.titleFont, new Rectangle(0, 0, owner.badgeRight, tb.Height), Theme.dim, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
            // "VERSION" starts at nameX and fills the remaining width; with a 400-pixel panel and
            // nameX 120, the box is 280 pixels wide, and EndEllipsis truncates the label if it
            // does not fit.
            TextRenderer.DrawText(e.Graphics, "VERSION", owner.titleFont, new Rectangle(owner.nameX, 0, tb.Width - owner.nameX, tb.Height), Theme.dim, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            return null;
        }
    }

    /// <summary>
    /// Attaches a Click handler to the copy menu item; CopyClickRemover detaches it and needs the
    /// same delegate instance.
    /// </summary>
    internal sealed class CopyClickAdder : FSharpFunc<EventHandler, Unit>
    {
        public ToolStripMenuItem copyItem;

        internal CopyClickAdder(ToolStripMenuItem copyItem)
        {
            this.copyItem = copyItem;
        }

        public override Unit Invoke(EventHandler eventDelegate)
        {
            copyItem.Click += eventDelegate;
            return null;
        }
    }

    internal sealed class CopyClickRemover : FSharpFunc<EventHandler, Unit>
    {
        public ToolStripMenuItem copyItem;

        internal CopyClickRemover(ToolStripMenuItem copyItem)
        {
            this.copyItem = copyItem;
        }

        public override Unit Invoke(EventHandler eventDelegate)
        {
            copyItem.Click -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Adapts the curried click callback to the EventHandler signature.
    /// </summary>
    internal sealed class CopyClickInvoker
    {
        public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

        public CopyClickInvoker(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, EventArgs e)
        {
            FSharpFunc<object, EventArgs>.InvokeFast(callback, sender, e);
        }
    }

    internal sealed class CopyClickHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
    {
        internal static readonly CopyClickHandlerFactory Instance = new CopyClickHandlerFactory();

        internal CopyClickHandlerFactory()
        {
        }

        /// <summary>
        /// Produces a new delegate on each call, like the other handler factories.
        /// </summary>
        public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
        {
            return new EventHandler(new CopyClickInvoker(callback).Invoke);
        }
    }

    /// <summary>
    /// Copies the notes box's current selection to the clipboard through TextBoxBase.Copy; with
    /// nothing selected there is nothing to copy.
    /// </summary>
    internal sealed class CopyNotesHandler : FSharpFunc<EventArgs, Unit>
    {
        public LauncherForm owner;

        public override Unit Invoke(EventArgs args)
        {
            owner.notesBox.Copy();
            return null;
        }
    }

    internal sealed partial class SelectAllClickAdder : FSharpFunc<EventHandler, Unit>
    {
        /// <summary>
        /// Menu item reference, stored as a public field in the same way as copyItem in
        /// CopyClickAdder.
        /// </summary>
        public ToolStripMenuItem selectAllItem;
    }
}
