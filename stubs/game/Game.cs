// Stand-in for the game, dramelin.exe, which is a host program and is not rebuilt here. It
// writes the folder it was started in, then each argument it was given, one a line, to
// dramelin-started.txt beside itself, and exits. Mono runs it when the launcher's Play starts it.
using System;
using System.IO;

static class Game
{
    static void Main(string[] args)
    {
        var lines = new string[args.Length + 1];
        lines[0] = Environment.CurrentDirectory;
        args.CopyTo(lines, 1);
        // Written aside and moved in, so a reader never sees half a record.
        var record = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dramelin-started.txt");
        File.WriteAllLines(record + ".tmp", lines);
        File.Delete(record);
        File.Move(record + ".tmp", record);
    }
}
