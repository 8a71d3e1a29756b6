/*
 * Exercises the launcher's disk-side jobs against a temporary root of their own. xUnit creates a
 * new DiskTests for each fact, so every test gets a fresh Layout root and TestKey, and Dispose
 * deletes that root afterwards. LayOut writes the given files into build V on the testing channel,
 * then writes a manifest of each file's path, size and SHA-256 hex, signed with the same key.
 * Check then verifies that build against that manifest. The last four tests drop below the build
 * level to the Disk helpers: hard links, atomic writes and the install lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dramelin.Launcher;
using Microsoft.FSharp.Core;
using Xunit;

namespace Launcher.Tests
{
    /// The on-disk jobs (verify, uninstall, play, config import, settings, the build list, the
    /// root launcher) on a build each test lays out under its own root, with a manifest signed by
    /// the test key; then the file rules they rest on.
    public class DiskTests : IDisposable
    {
        /// <summary>
        /// This key signs the manifests LayOut writes and is also handed to verify and uninstall as
        /// key.Keys, so every manifest written here passes their signature check.
        /// </summary>
        readonly TestKey key = new TestKey();
        /// <summary>
        /// The root is created during construction under the temp folder with a GUID in its name,
        /// so no two test instances share files.
        /// </summary>
        readonly Install.Layout layout = new Install.Layout(
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "disk-" + Guid.NewGuid().ToString("N"))).FullName);
        /// <summary>
        /// Parsed once for the class; every test lays out, checks or removes this one version on
        /// the testing channel.
        /// </summary>
        static readonly BuildVersion V = BuildVersionModule.parse("dramelin-2026-01-02");
        /// <summary>
        /// A progress callback that drops every report; returning null from the converter yields F#
        /// unit.
        /// </summary>
        static readonly FSharpFunc<Verify.Progress, Unit> Ignore = FSharpFunc<Verify.Progress, Unit>.FromConverter(_ => null);

        /// <summary>
        /// Removes the whole tree, including the builds, trash, leftovers and userdata folders that
        /// the jobs under test created.
        /// </summary>
        public void Dispose() => Directory.Delete(layout.Root, true);

        static byte[] B(string text) => Encoding.UTF8.GetBytes(text);

        /// <summary>
        /// Writes a text file straight into the layout root, outside any build, and returns its
        /// full path.
        /// </summary>
        string Write(string name, string text)
        {
            var path = Path.Combine(layout.Root, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// Installs V on the testing channel: the files and their signed manifest. Gives its folder.
        string LayOut(params (string path, byte[] bytes)[] files)
        {
            // Nothing creates this folder directly; the CreateDirectory of each file's parent
            // below makes it, along with any subfolders such as base.
            var dir = layout.Build(Channel.Testing, V);
            var entries = files.Select(f =>
            {
                // Manifest paths use forward slashes, as in "base/a.pk3"; FilePath maps them to a
                // file under the build folder.
                var full = Install.Layout.FilePath(dir, f.path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllBytes(full, f.bytes);
                // The hash covers exactly the bytes written on the next lines' caller, in the hex
                // form Disk.toHex produces, which is what the verify step compares against.
                var sha = Disk.toHex(SHA256.Create().ComputeHash(f.bytes));
                // The entry is built by interpolation with no escaping, so a path containing a
                // quote or backslash would break the JSON.
                return $"{{\"path\":\"{f.path}\",\"size\":{f.bytes.Length},\"sha256\":\"{sha}\"}}";
            });
            // Select is lazy, so the files are written only when string.Join enumerates entries
            // while this argument is built, which is still before WriteSigned writes the manifest.
            key.WriteSigned(layout.Manifest(Channel.Testing, V),
                $"{{\"schema\":1,\"channel\":\"testing\",\"version\":\"{V.Text}\",\"files\":[{string.Join(",", entries)}]}}");
            return dir;
        }

        /// <summary>
        /// Runs with strict manifest parsing, silent progress and no cancellation. It returns a
        /// Result, so callers read ResultValue.
        /// </summary>
        FSharpResult<Verify.Report, UpdateError> Check() =>
            Verify.check(layout, key.Keys, ManifestModule.strict, Channel.Testing, V, Ignore, CancellationToken.None);

        [Fact]
        public void VerifyPassesASoundBuildAndMarksAChangedOneBroken()
        {
            // The first check, on an untouched layout, must find no faults.
            var dir = LayOut(("dramelin.exe", B("exe")), ("base/a.pk3", B("pak")));
            Assert.Empty(Check().ResultValue.Faults);
            // "PAK" has the same 3-byte length as "pak", so the size still matches the manifest
            // and only the sha256 fault is expected.
            File.WriteAllText(Path.Combine(dir, "base", "a.pk3"), "PAK");
            Assert.Equal(new[] { "base/a.pk3 does not match its sha256" }, Verify.ReportModule.text(Check().ResultValue));
            // The failed check leaves a mark on disk that Install.broken reads back for the
            // channel.
            Assert.Contains(V, Install.broken(layout, Channel.Testing));
        }

        [Fact]
        public void UninstallRemovesTheBuildAndKeepsAFileTheUserAdded()
        {
            var dir = LayOut(("dramelin.exe", B("exe")), ("base/a.pk3", B("pak")));
            // A read-only file in the manifest makes sure uninstall can still remove it.
            Disk.setReadOnly(Path.Combine(dir, "base", "a.pk3"));
            // This file is not in the manifest, so uninstall must keep it rather than delete it.
            File.WriteAllText(Path.Combine(dir, "base", "user.cfg"), "bind x");
            var removed = Remove.uninstall(layout, key.Keys, Channel.Testing, V, Ignore).ResultValue;
            var leftovers = V.Text + ".leftovers";
            // Kept gives the leftovers folder relative to the root, named after the version plus
            // ".leftovers", and a count of 1 for the single kept file.
            Assert.Equal(new Remove.Kept(Path.Combine("builds", "testing", leftovers), 1), removed.Kept.Value);
            // Afterwards the leftovers folder is the only entry left directly in the channel
            // folder; the build folder itself is gone.
            Assert.Equal(new[] { Path.Combine(layout.Channel(Channel.Testing), leftovers) },
                Directory.GetFileSystemEntries(layout.Channel(Channel.Testing)));
            // The kept file keeps its relative path base/user.cfg inside the leftovers folder.
            Assert.True(File.Exists(Path.Combine(layout.Channel(Channel.Testing), leftovers, "base", "user.cfg")));
        }

        [Fact]
        public void PlayStartsTheGameInItsFolderWithTheUserdataFolder()
        {
            // The game program shipped beside the test assembly is installed as the build's
            // executable; the test then reads back the record it writes in its folder.
            var game = Path.Combine(Path.GetDirectoryName(typeof(DiskTests).Assembly.Location), "dramelin.exe");
            var dir = LayOut(("dramelin.exe", File.ReadAllBytes(game)));
            // start only reports that the launch went through; the game runs on its own, so the
            // record is polled for.
            Assert.True(Launch.start(layout, Channel.Testing, V, "").IsOk);
            var record = Path.Combine(dir, "dramelin-started.txt");
            // Waits at most 300 × 100 ms, about 30 s.
            for (var i = 0; i < 300 && !File.Exists(record); i++) Thread.Sleep(100);
            // The expected lines are the folder the game ran in, followed by "+set fs_homepath"
            // and the layout's userdata folder.
            Assert.Equal(new[] { dir, "+set", "fs_homepath", Path.Combine(layout.Root, "userdata") }, File.ReadAllLines(record));
        }

        [Fact]
        public void ImportConfigCopiesItKeepsTheOldOneAndRefusesABinaryFile()
        {
            // A fresh root has no userdata folder, so it is created before the existing config is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(UserData.configPath(layout)));
            File.WriteAllText(UserData.configPath(layout), "seta a 1");
            // With a config already in place, the import returns Copied(true), and the previous
            // text is expected in the backup path.
            Assert.Equal(UserData.Imported.NewCopied(true), UserData.importConfig(layout, Write("new.cfg", "seta a 2")).ResultValue);
            Assert.Equal("seta a 1", File.ReadAllText(UserData.backupPath(layout)));
            Assert.Equal("seta a 2", File.ReadAllText(UserData.configPath(layout)));
            // A NUL byte makes the file count as not text. The error names the file by its bare
            // name, not its full path.
            Assert.Equal("bin.cfg is not a text file", UserData.importConfig(layout, Write("bin.cfg", "a\0b")).ErrorValue);
        }

        [Fact]
        public void SettingsSavedAreLoadedBack()
        {
            // A fresh root has no saved settings and loads as Settings.defaults.
            Assert.Equal(Settings.defaults, Settings.load(layout));
            // Every optional field is Some, so each one must survive the save and load: the last
            // channel and version, the locale and the string.
            var config = new Settings.LauncherConfig(Channel.Testing, FSharpOption<Tuple<Channel, BuildVersion>>.Some(Tuple.Create(Channel.Testing, V)),
                FSharpOption<Locale>.Some(Locale.Ru), FSharpOption<string>.Some("two"));
            Settings.save(layout, config);
            Assert.Equal(config, Settings.load(layout));
        }

        [Fact]
        public void TheBuildListMergesTheIndexWithWhatIsOnDisk()
        {
            // Builds a name by appending one digit, so it only works for days 1 to 9.
            string name(int day) => "dramelin-2026-01-0" + day;
            // Single quotes keep the literal readable; they are turned into double quotes before
            // parsing.
            var json = "{'schema':1,'channel':'testing','published_at':'2026-01-05T00:00:00Z','latest':'dramelin-2026-01-05',"
                + "'versions':[{'name':'dramelin-2026-01-05'},{'name':'dramelin-2026-01-04'},{'name':'dramelin-2026-01-03'},{'name':'dramelin-2026-01-01'}]}";
            var index = IndexModule.parse(Channel.Testing, B(json.Replace('\'', '"'))).ResultValue;
            Microsoft.FSharp.Collections.FSharpSet<BuildVersion> set(params int[] days) =>
                new Microsoft.FSharp.Collections.FSharpSet<BuildVersion>(days.Select(d => BuildVersionModule.parse(name(d))));
            // Traced against the expected rows: day 5 is only in the index and is its latest, so
            // it shows Available and new. Day 4 is only in the second set and shows Incomplete.
            // Day 3 is in the first and third sets and shows Broken, so the third set wins there.
            // Day 2 is not in the index and shows Local only. Day 1 is in the index and the first
            // set and shows Installed. Rows run newest first, with the local-only build among
            // them.
            var list = Builds.merge(FSharpOption<Index>.Some(index), set(1, 2, 3), set(4), set(3));
            Assert.Equal(new[] { "dramelin-2026-01-05 Available new", "dramelin-2026-01-04 Incomplete", "dramelin-2026-01-03 Broken",
                    "dramelin-2026-01-02 Local only", "dramelin-2026-01-01 Installed" },
                list.Rows.Select(r => r.Version.Text + " " + Builds.BuildStateModule.text(r.State) + (r.IsNew ? " new" : "")));
            // With the index's latest build not on disk while older ones are, the list counts as
            // lagging.
            Assert.True(list.Lagging);
        }

        [Fact]
        public async Task TheRootLauncherFollowsTheNewestBuild()
        {
            // The installed build carries its own copy of the root launcher, with the content
            // "launcher".
            LayOut(("dramelin.exe", B("exe")), ("dramelin-launcher.exe", B("launcher")));
            // The root copy starts with different content, so the first pass must replace it.
            var root = Write("dramelin-launcher.exe", "old launcher");
            // The first pass copies the build's launcher over the root one and reports Replaced.
            Assert.True((await Launch.maintainRoot(layout, CancellationToken.None)).ResultValue.IsReplaced);
            Assert.Equal("launcher", File.ReadAllText(root));
            // A second pass finds the contents already equal and reports Unchanged.
            Assert.Equal(Launch.RootLauncher.Unchanged, (await Launch.maintainRoot(layout, CancellationToken.None)).ResultValue);
            // The replaced root file does not stay behind in the trash folder.
            Assert.Empty(Directory.GetFileSystemEntries(layout.Trash));
        }

        [Fact]
        public void HardLinksAreCountedAndDeletingOneNameLeavesTheData()
        {
            var a = Write("a", "data");
            var b = Path.Combine(layout.Root, "b");
            // The new name comes first and the existing file second; afterwards both names share
            // one file.
            Disk.hardLink(b, a);
            Assert.Equal(2, Disk.linkCount(a));
            Assert.Equal(Disk.fileIdentity(a), Disk.fileIdentity(b));
            // The file is read-only, yet deleteName below still removes its name.
            Disk.setReadOnly(a);
            // Sharing with FileShare.Delete lets the name be deleted while this handle is open;
            // the data stays readable through the handle.
            using (var open = new FileStream(a, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            {
                Disk.deleteName(a);
                Assert.False(File.Exists(a));
                Assert.Equal("data", new StreamReader(open).ReadToEnd());
            }
            // Removing one name drops the count on the other from 2 to 1.
            Assert.Equal(1, Disk.linkCount(b));
            // Deleting a name that no longer exists throws IOException; it does not pass silently.
            Assert.Throws<IOException>(() => Disk.deleteName(a));
        }

        [Fact]
        public void WriteAtomicPutsANewFileInThePlaceOfTheOld()
        {
            var path = Write("f", "old");
            var old = Path.Combine(layout.Root, "old");
            // A second name on the same data shows whether writeAtomic writes through the old file
            // or replaces it.
            Disk.hardLink(old, path);
            Disk.writeAtomic(path, B("new"));
            Assert.Equal("new", File.ReadAllText(path));
            // The old name still reads "old", so a new file took the place of path instead of the
            // shared data being overwritten.
            Assert.Equal("old", File.ReadAllText(old));
            // Only "f" and "old" remain, so no temporary file is left in the root.
            Assert.Equal(2, Directory.GetFiles(layout.Root).Length);
        }

        [Fact]
        public void TheInstallLockIsHeldByOneAtATime()
        {
            // A zero timeout means no waiting. tryLock returns an option, which is null in C# when
            // the lock is taken, so the second attempt inside the using block gets null.
            using (Disk.tryLock(layout.Lock, TimeSpan.Zero, CancellationToken.None).Value)
                Assert.Null(Disk.tryLock(layout.Lock, TimeSpan.Zero, CancellationToken.None));
            // Once the first holder is disposed, the lock can be taken again; .Value on null would
            // throw here otherwise.
            Disk.tryLock(layout.Lock, TimeSpan.Zero, CancellationToken.None).Value.Dispose();
        }
    }
}
