/*
 * Parses the launcher's command line into start options, then runs the launcher window. Main
 * passes the raw arguments to parseArgs. parseArgs builds defaults from the entry assembly's
 * directory, the built-in mirror list and strict manifest rules, then lets ParseOptionTokens apply
 * each recognised flag on top of them. A parse error stops startup with a message box and exit
 * code 2; otherwise the form runs until it closes and the exit code is 0.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Dramelin.Launcher;
using static MainForm;

[CompilationMapping(SourceConstructFlags.Module)]
public static class Program
{
    [System.STAThread]
    [EntryPoint]
    public static int Main(string[] argv)
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        var parsed = parseArgs(ListModule.OfArray(argv));
        // The program has no console, so a bad argument is told in a box, and the exit code says
        // the window never opened.
        if (parsed.IsError)
        {
            Dialog.tell(null, "Dramelin Launcher", parsed.ErrorValue);
            return 2;
        }
        using (var form = new LauncherForm(parsed.ResultValue))
            Application.Run(form);
        return 0;
    }

    public static FSharpResult<StartOptions, string> parseArgs(FSharpList<string> args)
    {
        // The default install root comes from Install.findRoot applied to the folder holding the
        // entry assembly, not from the current working directory.
        var asmDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        var defaults = new StartOptions(
            root: Install.findRoot(asmDir),
            mirrors: Dramelin.Launcher.Mirrors.Source.NewListed(Dramelin.Launcher.Mirrors.builtIn),
            rules: ManifestModule.strict);
        return ParseOptionTokens(defaults, args);
    }

    internal static FSharpResult<StartOptions, string> ParseOptionTokens(StartOptions opts, FSharpList<string> args)
    {
        // Tokens are consumed from the front, and each flag replaces opts with a new StartOptions,
        // so a later flag of the same kind wins: --root a --root b leaves root b.
        while (true)
        {
            // An empty F# list has a null tail, so running out of tokens ends parsing with the
            // options built so far.
            if (args.TailOrNull is null)
                return FSharpResult<StartOptions, string>.NewOk(opts);

            var head = args.HeadOrDefault;
            if (head == "--root")
            {
                // The flag needs a value after it; when it is the last token, parsing fails with a
                // message naming the flag itself.
                if (args.TailOrNull.TailOrNull is null)
                    return FSharpResult<StartOptions, string>.NewError(
                        PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("unknown argument %s")).Invoke(head));
                var path = args.TailOrNull.HeadOrDefault;
                var newOpts = new StartOptions(
                    root: Path.GetFullPath(path),
                    mirrors: opts.mirrors,
                    rules: opts.rules);
                args = args.TailOrNull.TailOrNull;
                opts = newOpts;
                continue;
            }
            if (head == "--mirror-url")
            {
                if (args.TailOrNull.TailOrNull is null)
                    return FSharpResult<StartOptions, string>.NewError(
                        PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("unknown argument %s")).Invoke(head));
                var urlStr = args.TailOrNull.HeadOrDefault;
                var urlResult = MirrorUrlModule.parse(urlStr);
                // A URL that fails to parse ends parsing with MirrorUrlModule's own error message.
                if (urlResult.IsError)
                    return FSharpResult<StartOptions, string>.NewError(urlResult.ErrorValue);
                var url = urlResult.ResultValue;
                var entry = new MirrorEntry(MirrorUrlModule.authority(url), url);
                FSharpList<MirrorEntry> mirrors;
                // The first --mirror-url drops a Listed source, such as the built-in defaults, and
                // starts a one-entry list; later ones append in command-line order, so
                // --mirror-url a --mirror-url b gives Fixed [a; b].
                switch (opts.mirrors)
                {
                    case Dramelin.Launcher.Mirrors.Source.Listed _:
                        mirrors = FSharpList<MirrorEntry>.Cons(entry, FSharpList<MirrorEntry>.Empty);
                        break;
                    default:
                        // Any source that is not Listed is cast to Fixed here.
                        var fixedSource = (Dramelin.Launcher.Mirrors.Source.Fixed)opts.mirrors;
                        mirrors = Operators.op_Append(fixedSource.Item, FSharpList<MirrorEntry>.Cons(entry, FSharpList<MirrorEntry>.Empty));
                        break;
                }
                var newOpts = new StartOptions(
                    root: opts.root,
                    mirrors: Dramelin.Launcher.Mirrors.Source.NewFixed(mirrors),
                    rules: opts.rules);
                args = args.TailOrNull.TailOrNull;
                opts = newOpts;
                continue;
            }
            // This flag takes no value, so only one token is consumed; it swaps the rules for
            // ManifestRules(true) and keeps root and mirrors.
            if (head == "--allow-missing-required")
            {
                args = args.TailOrNull;
                var newOpts = new StartOptions(
                    root: opts.root,
                    mirrors: opts.mirrors,
                    rules: new ManifestRules(true));
                opts = newOpts;
                continue;
            }
            // Any other token, including a bare value with no flag before it, ends parsing with an
            // error naming that token.
            return FSharpResult<StartOptions, string>.NewError(
                PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("unknown argument %s")).Invoke(head));
        }
    }
}
