/*
 * Provides helpers for the launcher form: running work on the thread pool, switching the UI
 * locale, raising build-selection messages, building mirror-choice menu items, DPI scaling and
 * progress ratios. Every helper takes the form as an explicit argument and works through its
 * fields and its `fire` method, so messages go out through the form. The record types carry state
 * for the form. StartOptions holds the root, mirror source and manifest rules. ActiveDownload and
 * ActiveCheck describe jobs in progress, each with its own CancellationTokenSource. JobOutcome is
 * the union a job ends with: Done with a text, Failed with an UpdateError, or Stopped.
 */
using System;
using System.Runtime.InteropServices;

[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static partial class MainForm
{
  // Runs `work` on the thread pool; `work` must produce a Task<'a>.
  internal static System.Threading.Tasks.Task<T> background<T>(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,System.Threading.Tasks.Task<T>> work)
  {
      // The Task.Run overload taking a Func<Task<T>> returns a proxy that completes when the inner
      // task produced by `work` completes, so callers await a T rather than a nested task.
      // BackgroundWork adapts the F# function to that delegate through its Invoke method.
      return System.Threading.Tasks.Task.Run<T>(new System.Func<System.Threading.Tasks.Task<T>>(new MainForm.BackgroundWork<T>(work).Invoke));
  }

  /// <summary>
  /// Updates the two language buttons on every call, but saves settings and notifies listeners only
  /// when the locale actually changes.
  /// </summary>
  internal static void ApplyLocale(MainForm.LauncherForm @this, Dramelin.Launcher.Locale locale)
  {
    MainForm.LauncherForm self = @this;
    // Accent is set by comparing against each known locale, so at most one of the two buttons is
    // highlighted; a locale equal to neither En nor Ru leaves both unaccented.
    self.enButton.Accent = locale.Equals(Dramelin.Launcher.Locale.En, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    self.ruButton.Accent = locale.Equals(Dramelin.Launcher.Locale.Ru, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    // The guard makes repeated calls with the current locale cheap and keeps LocaleChangedMessage
    // from firing more than once for the same choice.
    if (!self.notesLocale.Equals(locale, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))
    {
      self.notesLocale = locale;
      Dramelin.Launcher.Settings.LauncherConfig config = self.settings;
      // The settings record is rebuilt with Channel, LastLaunched and Mirror copied over and only
      // the locale slot replaced with Some locale.
      self.settings = new Dramelin.Launcher.Settings.LauncherConfig(config.Channel, config.LastLaunched, Microsoft.FSharp.Core.FSharpOption<Dramelin.Launcher.Locale>.Some(locale), config.Mirror);
      // The new settings are assigned to the form and saved before the message fires, so any
      // handler of LocaleChangedMessage that reads `self.settings` already sees the new locale.
      self.saveSettings();
      self.fire(new MainForm.LocaleChangedMessage(self));
    }
  }

  /// <summary>
  /// The unit argument is ignored; the selected row and the form are packed into a
  /// BuildSelectedMessage and sent through the form's `fire`.
  /// </summary>
  internal static void RaiseBuildSelected(MainForm.LauncherForm @this, Dramelin.Launcher.Builds.BuildRow row, Microsoft.FSharp.Core.Unit unitVar0)
  {
    MainForm.LauncherForm self = @this;
    self.fire(new MainForm.BuildSelectedMessage(row, self));
  }

  /// <summary>
  /// `choice` is passed unchanged to the click handler, so one helper builds every mirror option,
  /// with None and Some values producing distinct items. The item's appearance comes from the
  /// form's `choiceItem`.
  /// </summary>
  internal static System.Windows.Forms.ToolStripMenuItem CreateChoiceMenuItem(MainForm.LauncherForm @this, string text, Microsoft.FSharp.Core.FSharpOption<string> choice)
  {
    MainForm.LauncherForm self = @this;
    System.Windows.Forms.ToolStripMenuItem item = self.choiceItem(text);
    // Click is wrapped as an F# event so the MirrorSelectHandler observer can subscribe to it. The
    // handler holds `choice` and the form for the lifetime of the item.
    Microsoft.FSharp.Control.CommonExtensions.AddToObservable<System.EventArgs>(Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<System.EventHandler, System.EventArgs>(new MainForm.MirrorChoiceClickAdder(item), new MainForm.MirrorChoiceClickRemover(item), MainForm.MirrorChoiceClickHandlerFactory.Instance), new MainForm.MirrorSelectHandler(choice, self));
    return item;
  }

  /// <summary>
  /// Scales a size given at the 96 DPI baseline to the screen's horizontal DPI. For example, n = 10
  /// at 144 DPI gives 10 * 144 / 96 = 15, and n = 10 at 120 DPI gives 12.5, which becomes 12.
  /// </summary>
  internal static int ScaleForDpi(MainForm.LauncherForm @this, int n)
  {
    // A new Graphics is created and disposed on each call, so heavy callers pay that cost every
    // time.
    MainForm.LauncherForm self = @this;
    // The arithmetic is done in float and the cast truncates toward zero, so results are never
    // rounded up. The DPI is read from the form's Graphics, which Mono has too (it lacks
    // Control.DeviceDpi).
    using (System.Drawing.Graphics graphics = self.form.contents.CreateGraphics())
      return (int)(n * graphics.DpiX / 96f);
  }

  /// <summary>
  /// Returns the ratio done/total in thousandths, not hundredths. For example, done = 512 and total
  /// = 2048 gives 512000 / 2048 = 250, and done equal to total gives 1000. Multiplying before
  /// dividing keeps the integer division from dropping everything below a whole unit.
  /// </summary>
  internal static int ComputePercent(long done, long total)
  {
    // A zero or negative total, such as a size not yet known, yields 0 instead of a division by
    // zero.
    if (total <= 0L)
    {
      return 0;
    }
    return (int)(done * 1000L / total);
  }

  /// <summary>
  /// Immutable start-up configuration. Equality, hashing and ordering all cover its three fields,
  /// ordered by root first, then mirrors, then rules.
  /// </summary>
  [Serializable]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class StartOptions : System.IEquatable<MainForm.StartOptions>, System.Collections.IStructuralEquatable, System.IComparable<MainForm.StartOptions>, System.IComparable, System.Collections.IStructuralComparable
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string root;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Dramelin.Launcher.Mirrors.Source mirrors;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Dramelin.Launcher.ManifestRules rules;

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string Root
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.root; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public Dramelin.Launcher.Mirrors.Source Mirrors
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.mirrors; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public Dramelin.Launcher.ManifestRules Rules
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.rules; }
    }

    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(MainForm.StartOptions))]
    public StartOptions(string root, Dramelin.Launcher.Mirrors.Source mirrors, Dramelin.Launcher.ManifestRules rules)
    {
      // The constructor stores the arguments as given with no checks; a null root is accepted and
      // handled by the comparison, hash and equality code below.
      this.root = root;
      this.mirrors = mirrors;
      this.rules = rules;
    }

    public override string ToString()
    {
      // "%+A" prints the record with its field names and values through F# structured formatting.
      return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<MainForm.StartOptions, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<MainForm.StartOptions, string>, Microsoft.FSharp.Core.Unit, string, string, MainForm.StartOptions>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Compares field by field and returns the first non-zero result. Root uses ordinal string
    /// comparison; mirrors and rules use their own CompareTo with the F# generic comparer. A null
    /// argument sorts before any instance, so it returns 1.
    /// </summary>
    public int CompareTo(MainForm.StartOptions obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          MainForm.StartOptions _ = this;
          MainForm.StartOptions obj1 = obj;
          System.Collections.IComparer gcomp = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
          // CompareOrdinal compares UTF-16 code units, so the order does not depend on the current
          // culture; "B" sorts before "a".
          int r0 = string.CompareOrdinal(_.root, obj1.root);
          if (r0 < 0)
          {
            return r0;
          }
          else if (r0 > 0)
          {
            return r0;
          }
          else
          {
            // The comparer is fetched again before each field, but it is the same generic comparer
            // each time.
            gcomp = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int r0_1 = _.mirrors.CompareTo(obj1.mirrors, gcomp);
            if (r0_1 < 0)
            {
              return r0_1;
            }
            else if (r0_1 > 0)
            {
              return r0_1;
            }
            else
            {
              gcomp = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
              return _.rules.CompareTo(obj1.rules, gcomp);
            }
          }
        }
        else
        {
          return 1;
        }
      }
      else
      {
        return obj == null ? 0 : -1;
      }
    }

    public int CompareTo(object obj)
    {
      // The cast throws InvalidCastException when `obj` is some other type; a null `obj` reaches
      // the null branch of the typed overload and returns 1.
      return this.CompareTo((MainForm.StartOptions) obj);
    }

    /// <summary>
    /// Same ordering as the typed CompareTo, except that the caller's comparer is handed down to
    /// mirrors and rules. Root is still compared ordinally.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
      MainForm.StartOptions _ = (MainForm.StartOptions) obj;
      if (this != null)
      {
        if ((MainForm.StartOptions) obj != null)
        {
          MainForm.StartOptions _1 = this;
          MainForm.StartOptions obj1 = _;
          int r0 = string.CompareOrdinal(_1.root, obj1.root);
          if (r0 < 0)
          {
            return r0;
          }
          else if (r0 > 0)
          {
            return r0;
          }
          else
          {
            int r0_1 = _1.mirrors.CompareTo(obj1.mirrors, comp);
            if (r0_1 < 0)
            {
              return r0_1;
            }
            else if (r0_1 > 0)
            {
              return r0_1;
            }
            else
            {
              return _1.rules.CompareTo(obj1.rules, comp);
            }
          }
        }
        else
        {
          return 1;
        }
      }
      else
      {
        return (MainForm.StartOptions) obj == null ? 0 : -1;
      }
    }

    /// <summary>
    /// Folds the field hashes in reverse declaration order: rules, then mirrors, then root. Each
    /// step adds a fixed constant and mixes the previous value with left and right shifts, so
    /// swapping field values changes the result. A null root adds 0.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        MainForm.StartOptions _ = this;
        int num = 0;
        // The first step starts from num = 0, so the shift terms contribute nothing there and only
        // the constant and the rules hash count.
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dramelin.Launcher.ManifestRules>(comp, _.rules) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dramelin.Launcher.Mirrors.Source>(comp, _.mirrors) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((_.root == null ? 0 : _.root.GetHashCode()) + ((num << 6) + (num >> 2)));
        return num;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Uses the F# generic equality comparer, the same one the comparer-less Equals path matches,
    /// so equal instances hash alike.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Fields are checked in order and the method stops at the first mismatch. Root uses
    /// string.Equals, which is ordinal and case-sensitive; mirrors and rules go through the
    /// supplied comparer.
    /// </summary>
    public bool Equals(MainForm.StartOptions obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          MainForm.StartOptions _ = this;
          MainForm.StartOptions obj1 = obj;
          if (string.Equals(_.root, obj1.root))
          {
            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dramelin.Launcher.Mirrors.Source>(comp, _.mirrors, obj1.mirrors))
            {
              return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dramelin.Launcher.ManifestRules>(comp, _.rules, obj1.rules);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    /// <summary>
    /// The `as` cast turns an argument of another type into null, so it compares unequal instead of
    /// throwing.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        MainForm.StartOptions _ = this;
        MainForm.StartOptions _1 = obj as MainForm.StartOptions;
        return _1 != null && _.Equals(_1, comp);
      }
      else
      {
        return obj == null;
      }
    }

    /// <summary>
    /// Without a comparer, mirrors and rules are compared with their own Equals methods rather than
    /// the generic comparer intrinsic.
    /// </summary>
    public bool Equals(MainForm.StartOptions obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          MainForm.StartOptions _ = this;
          MainForm.StartOptions obj1 = obj;
          return string.Equals(_.root, obj1.root) && (_.mirrors.Equals(obj1.mirrors) && _.rules.Equals(obj1.rules));
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    /// <summary>
    /// A null or foreign-typed argument gives false; otherwise the typed Equals decides.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      MainForm.StartOptions _ = obj as MainForm.StartOptions;
      return _ != null && this.Equals(_);
    }
  }

  /// <summary>
  /// Snapshot of one running download. It has equality and hashing but no ordering. Its
  /// CancellationTokenSource is a member of equality, so two snapshots count as equal only when
  /// they share the same token source, which ties each record to one specific run.
  /// </summary>
  [Serializable]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType | Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
  internal sealed class ActiveDownload : System.IEquatable<MainForm.ActiveDownload>, System.Collections.IStructuralEquatable
  {
    /// <summary>
    /// Channel the downloaded build belongs to.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Dramelin.Launcher.Channel channel;
    /// <summary>
    /// Version of the build being downloaded.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Dramelin.Launcher.BuildVersion version;
    /// <summary>
    /// Token source for this download; cancelling it is how the job is asked to stop.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal System.Threading.CancellationTokenSource cancel;
    /// <summary>
    /// Optional size of the download in bytes; None means no total is held, which fits
    /// ComputePercent's zero-total case.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<long> totalBytes;
    /// <summary>
    /// Flag kept alongside the download and included in equality and hashing.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal bool repair;
    /// <summary>
    /// List of MirrorUrl values kept for this download and included in equality and hashing.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.MirrorUrl> listed;

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    internal Dramelin.Launcher.Channel Channel
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.channel; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    internal Dramelin.Launcher.BuildVersion Version
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.version; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    internal System.Threading.CancellationTokenSource Cancel
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.cancel; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    internal Microsoft.FSharp.Core.FSharpOption<long> TotalBytes
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.totalBytes; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    internal bool Repair
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.repair; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    internal Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.MirrorUrl> Listed
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.listed; }
    }

    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(MainForm.ActiveDownload))]
    internal ActiveDownload(Dramelin.Launcher.Channel channel, Dramelin.Launcher.BuildVersion version, System.Threading.CancellationTokenSource cancel, Microsoft.FSharp.Core.FSharpOption<long> totalBytes, bool repair, Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.MirrorUrl> listed)
    {
      // The constructor stores all six values as given; the list and the token source are shared
      // with the caller, not copied.
      this.channel = channel;
      this.version = version;
      this.cancel = cancel;
      this.totalBytes = totalBytes;
      this.repair = repair;
      this.listed = listed;
    }

    public override string ToString()
    {
      return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<MainForm.ActiveDownload, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<MainForm.ActiveDownload, string>, Microsoft.FSharp.Core.Unit, string, string, MainForm.ActiveDownload>("%+A")).Invoke(this);
    }

    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        MainForm.ActiveDownload _ = this;
        int num = 0;
        // Hashes the six fields from last to first with the same shift-and-add mixing as
        // StartOptions; the bool adds 1 for true and 0 for false.
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.MirrorUrl>>(comp, _.listed) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((_.repair ? 1 : 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<long>>(comp, _.totalBytes) + ((num << 6) + (num >> 2)));
        // CancellationTokenSource does not override GetHashCode, so this term is based on object
        // identity, and equal-looking records with different token sources usually hash
        // differently.
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Threading.CancellationTokenSource>(comp, _.cancel) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dramelin.Launcher.BuildVersion>(comp, _.version) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dramelin.Launcher.Channel>(comp, _.channel) + ((num << 6) + (num >> 2)));
        return num;
      }
      else
      {
        return 0;
      }
    }

    public sealed override int GetHashCode()
    {
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Checks channel, version, token source, total bytes, repair flag and listed mirrors in that
    /// order and stops at the first mismatch; the token source check falls back to reference
    /// identity because the type does not override Equals.
    /// </summary>
    internal bool Equals(MainForm.ActiveDownload obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          MainForm.ActiveDownload _ = this;
          MainForm.ActiveDownload obj1 = obj;
          if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dramelin.Launcher.Channel>(comp, _.channel, obj1.channel))
          {
            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dramelin.Launcher.BuildVersion>(comp, _.version, obj1.version))
            {
              if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Threading.CancellationTokenSource>(comp, _.cancel, obj1.cancel))
              {
                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<long>>(comp, _.totalBytes, obj1.totalBytes))
                {
                  if (_.repair == obj1.repair)
                  {
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.MirrorUrl>>(comp, _.listed, obj1.listed);
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        MainForm.ActiveDownload _ = this;
        MainForm.ActiveDownload _1 = obj as MainForm.ActiveDownload;
        return _1 != null && _.Equals(_1, comp);
      }
      else
      {
        return obj == null;
      }
    }

    /// <summary>
    /// The comparer-less path calls Equals directly on channel and version and uses F# ER generic
    /// equality for the other reference fields; that makes the option compare by content and the
    /// list element by element.
    /// </summary>
    public bool Equals(MainForm.ActiveDownload obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          MainForm.ActiveDownload _ = this;
          MainForm.ActiveDownload obj1 = obj;
          return _.channel.Equals(obj1.channel) && (_.version.Equals(obj1.version) && (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Threading.CancellationTokenSource>(_.cancel, obj1.cancel) && (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<long>>(_.totalBytes, obj1.totalBytes) && (_.repair == obj1.repair && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Collections.FSharpList<Dramelin.Launcher.MirrorUrl>>(_.listed, obj1.listed)))));
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    public sealed override bool Equals(object obj)
    {
      MainForm.ActiveDownload _ = obj as MainForm.ActiveDownload;
      return _ != null && this.Equals(_);
    }
  }

  /// <summary>
  /// Snapshot of one running check with the channel, the version and its own token source. Equality
  /// works like ActiveDownload's, so records match only when they hold the same
  /// CancellationTokenSource instance.
  /// </summary>
  [Serializable]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType | Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
  internal sealed class ActiveCheck : System.IEquatable<MainForm.ActiveCheck>, System.Collections.IStructuralEquatable
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Dramelin.Launcher.Channel channel;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Dramelin.Launcher.BuildVersion version;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal System.Threading.CancellationTokenSource cancel;

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    internal Dramelin.Launcher.Channel Channel
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.channel; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    internal Dramelin.Launcher.BuildVersion Version
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.version; }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    internal System.Threading.CancellationTokenSource Cancel
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this.cancel; }
    }

    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(MainForm.ActiveCheck))]
    internal ActiveCheck(Dramelin.Launcher.Channel channel, Dramelin.Launcher.BuildVersion version, System.Threading.CancellationTokenSource cancel)
    {
      // Stores the three values as given; the token source is shared with whoever created it.
      this.channel = channel;
      this.version = version;
      this.cancel = cancel;
    }

    public override string ToString()
    {
      return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<MainForm.ActiveCheck, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<MainForm.ActiveCheck, string>, Microsoft.FSharp.Core.Unit, string, string, MainForm.ActiveCheck>("%+A")).Invoke(this);
    }

    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        MainForm.ActiveCheck _ = this;
        int num = 0;
        // Mixes cancel, then version, then channel, in the reverse of declaration order, as the
        // other records do.
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Threading.CancellationTokenSource>(comp, _.cancel) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dramelin.Launcher.BuildVersion>(comp, _.version) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dramelin.Launcher.Channel>(comp, _.channel) + ((num << 6) + (num >> 2)));
        return num;
      }
      else
      {
        return 0;
      }
    }

    public sealed override int GetHashCode()
    {
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Compares channel, then version, then token source, and stops at the first difference.
    /// </summary>
    internal bool Equals(MainForm.ActiveCheck obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          MainForm.ActiveCheck _ = this;
          MainForm.ActiveCheck obj1 = obj;
          if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dramelin.Launcher.Channel>(comp, _.channel, obj1.channel))
          {
            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dramelin.Launcher.BuildVersion>(comp, _.version, obj1.version))
            {
              return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Threading.CancellationTokenSource>(comp, _.cancel, obj1.cancel);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        MainForm.ActiveCheck _ = this;
        MainForm.ActiveCheck _1 = obj as MainForm.ActiveCheck;
        return _1 != null && _.Equals(_1, comp);
      }
      else
      {
        return obj == null;
      }
    }

    /// <summary>
    /// Uses the fields' own Equals for channel and version and ER generic equality for the token
    /// source, which ends in reference identity.
    /// </summary>
    public bool Equals(MainForm.ActiveCheck obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          MainForm.ActiveCheck _ = this;
          MainForm.ActiveCheck obj1 = obj;
          return _.channel.Equals(obj1.channel) && (_.version.Equals(obj1.version) && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Threading.CancellationTokenSource>(_.cancel, obj1.cancel));
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    public sealed override bool Equals(object obj)
    {
      MainForm.ActiveCheck _ = obj as MainForm.ActiveCheck;
      return _ != null && this.Equals(_);
    }
  }

  [Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType | Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
  internal abstract partial class JobOutcome : System.IEquatable<MainForm.JobOutcome>, System.Collections.IStructuralEquatable, System.IComparable<MainForm.JobOutcome>, System.IComparable, System.Collections.IStructuralComparable
  {
    /// <summary>
    /// The Stopped case has no data, so one shared instance is created when the type initializes,
    /// and every Stopped value is this same object.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly MainForm.JobOutcome _unique_Stopped = new MainForm.JobOutcome._Stopped();

    /// <summary>
    /// The constructor is internal so that only the union's own case classes can derive from
    /// JobOutcome.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(JobOutcome))]
    [System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal JobOutcome()
    {

    }

    /// <summary>
    /// Builds the Done case around the given text; each call allocates a new Done object, unlike
    /// Stopped.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    internal static MainForm.JobOutcome NewDone(string _text)
    {
      return new MainForm.JobOutcome.Done(_text);
    }

    /// <summary>
    /// A runtime type test against the Done case class; it is false for Failed and for the shared
    /// Stopped instance.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute]
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal bool IsDone
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is MainForm.JobOutcome.Done;
      }
    }

    /// <summary>
    /// Wraps the UpdateError in a new Failed case object.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    internal static MainForm.JobOutcome NewFailed(Dramelin.Launcher.UpdateError item)
    {
      return new MainForm.JobOutcome.Failed(item);
    }
  }
}
