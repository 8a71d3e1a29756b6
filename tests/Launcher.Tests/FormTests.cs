/*
 * Drives the real launcher window end to end on the UI thread, since each fact runs inside Ui.Run,
 * against a local HTTP mirror on a free loopback port. The constructor writes a signed index, a
 * signed manifest, two changelogs and the build's two files under dir/site/production, then
 * creates SlowMirror over dir/site. Start builds the form from parsed command-line arguments
 * pointing at dir/home and that mirror, swaps in the test key, shows it, and pumps messages until
 * the first check ends. Tests click controls with PerformClick and wait with Until while
 * background work runs, then read the form's fields and the disk. A modal box must be handled by a
 * WhenShown armed before the click that opens it, because that click does not return until the box
 * closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Dramelin.Launcher;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Stubs.Mirror;
using Xunit;

namespace Launcher.Tests
{
    /// The launcher's window as Main makes it, shown under Xvfb, against the mirror stand-in serving
    /// one production build (the stand-in game and a pak) signed with the tests' own key. Each test
    /// drives the window's own controls and looks at what the window and the disk then hold.
    public class FormTests : IDisposable
    {
        /// The stand-in, sending large files slowly so that a download can be caught running.
        sealed class SlowMirror : MirrorServer
        {
            /// <summary>
            /// Takes a free port from Loopback, so every instance, including a second one in the
            /// same test, listens on its own port.
            /// </summary>
            public SlowMirror(string root) : base(root, Loopback.FreePort()) { }

            protected override void Serve(HttpListenerRequest request, HttpListenerResponse response)
            {
                // Only .pk3 requests are slowed; everything else is served by the base class.
                if (!request.Url.AbsolutePath.EndsWith(".pk3")) { base.Serve(request, response); return; }
                var bytes = File.ReadAllBytes(Path.Combine(Root, request.Url.AbsolutePath.TrimStart('/')));
                // Reads an open-ended header "bytes=N-": Substring(6) drops "bytes=" and TrimEnd
                // drops the dash, so "bytes=1000-" gives 1000. With no Range header, sending
                // starts at 0.
                var from = request.Headers["Range"] is string r ? long.Parse(r.Substring(6).TrimEnd('-')) : 0;
                // A partial answer, 206 with Content-Range, is sent only when resuming past 0. A
                // request from 0 gets a plain full response.
                if (from > 0)
                {
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {from}-{bytes.Length - 1}/{bytes.Length}");
                }
                response.ContentLength64 = bytes.Length - from;
                // Sends 64 KiB chunks with 25 ms pauses. The 2,000,000-byte pak takes 31 chunks,
                // about 0.8 s, long enough to see progress and press Stop.
                for (var at = (int)from; at < bytes.Length; at += 65536)
                {
                    response.OutputStream.Write(bytes, at, Math.Min(65536, bytes.Length - at));
                    Thread.Sleep(25);
                }
            }
        }

        /// <summary>
        /// The only build the site offers; tests look for this name in the list rows.
        /// </summary>
        const string Build = "dramelin-2026-03-04";
        static readonly BuildVersion V = BuildVersionModule.parse(Build);

        /// <summary>
        /// Holds both the served site and the launcher's home, so Dispose removes both.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "form-" + Guid.NewGuid().ToString("N"));
        readonly TestKey key = new TestKey();
        readonly SlowMirror mirror;
        /// <summary>
        /// Filled from a fixed seed in the constructor, so each run serves the same pak bytes and
        /// tests can compare installed files against this array.
        /// </summary>
        readonly byte[] pak = new byte[2_000_000];
        /// <summary>
        /// Set by Start; Dispose closes it on the UI thread if a test left it open.
        /// </summary>
        MainForm.LauncherForm form;

        string Root => Path.Combine(dir, "home");
        string Url => $"http://127.0.0.1:{mirror.Port}";
        /// <summary>
        /// Where a file of the installed build is expected:
        /// home/builds/production/&lt;build&gt;/&lt;path&gt;.
        /// </summary>
        string Installed(string path) => Path.Combine(Root, "builds", "production", Build, path);
        string Site(string path) => Path.Combine(dir, "site", "production", path);

        public FormTests()
        {
            new Random(7).NextBytes(pak);
            // The game program built beside the test assembly is served as the build's executable,
            // so Play can really start it.
            var game = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(FormTests).Assembly.Location), "dramelin.exe"));
            string Entry(string path, byte[] b) =>
                $"{{\"path\":\"{path}\",\"size\":{b.Length},\"sha256\":\"{Disk.toHex(SHA256.Create().ComputeHash(b))}\"}}";
            Directory.CreateDirectory(Site(Build + "/base"));
            File.WriteAllBytes(Site(Build + "/dramelin.exe"), game);
            File.WriteAllBytes(Site(Build + "/base/a.pk3"), pak);
            File.WriteAllText(Site("notes-en.txt"), "Faster downloads.");
            File.WriteAllText(Site("notes-ru.txt"), "Быстрее загрузка.");
            // total_size is the sum of both files' lengths; the changelogs map each locale to a
            // file name in the channel folder.
            key.WriteSigned(Site("index.json"), "{\"schema\":1,\"channel\":\"production\",\"published_at\":\"2026-03-04T00:00:00Z\",\"latest\":\"" + Build
                + "\",\"versions\":[{\"name\":\"" + Build + "\",\"total_size\":" + (game.Length + pak.Length)
                + ",\"changelogs\":{\"en\":\"notes-en.txt\",\"ru\":\"notes-ru.txt\"}}]}");
            key.WriteSigned(Site(Build + ".manifest.json"), "{\"schema\":1,\"channel\":\"production\",\"version\":\"" + Build + "\",\"files\":["
                + Entry("dramelin.exe", game) + "," + Entry("base/a.pk3", pak) + "]}");
            // Created last, after every site file exists.
            mirror = new SlowMirror(Path.Combine(dir, "site"));
        }

        public void Dispose()
        {
            // The form belongs to the UI thread, so it is disposed through Ui.Run. This is skipped
            // when a test already closed or disposed it.
            if (form != null && !form.IsDisposed)
                Ui.Run(form.Dispose);
            mirror.Dispose();
            // Installed files can be read-only, as the tests that clear the attribute before
            // writing show. Directory.Delete fails on read-only files on Windows, so every
            // attribute is reset first.
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                File.SetAttributes(f, FileAttributes.Normal);
            Directory.Delete(dir, true);
        }

        /// Runs the window's messages until the condition holds.
        static void Until(Func<bool> condition)
        {
            // Gives up after 60 s with a "timed out" assertion. DoEvents handles the window's
            // pending messages between checks, so the form keeps working while the test waits.
            for (var end = DateTime.Now.AddSeconds(60); !condition(); Thread.Sleep(10))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
            }
        }

        /// Once a box shows (a modal one runs its own message loop), acts on it.
        static void WhenShown(Func<Form, bool> which, Action<Form> act)
        {
            // A WinForms timer ticks on the UI thread, including inside a modal box's own message
            // loop, so it fires while the click that opened the box is still blocked.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && which(f));
                // The timer is disposed before acting so it cannot fire a second time on the same
                // box.
                if (box != null) { timer.Dispose(); act(box); }
            };
            timer.Start();
        }

        /// The window as Main creates it, trusting the tests' key, shown, after its first check.
        MainForm.LauncherForm Start(params string[] more)
        {
            // Extra arguments go after the defaults, so a test can add a second --mirror-url.
            var args = new[] { "--root", Root, "--mirror-url", Url }.Concat(more).ToArray();
            form = new MainForm.LauncherForm(Program.parseArgs(ListModule.OfArray(args)).ResultValue);
            // Replaced before Show, so the check that follows trusts the test key.
            form.keys = key.Keys;
            form.Show();
            // Waits until one check has been recorded and no refresh is still running.
            Until(() => form.checkedAt != null && !form.refreshing);
            return form;
        }

        /// <summary>
        /// The text of row i as "&lt;version&gt; &lt;state&gt;", matching the strings the tests
        /// expect.
        /// </summary>
        string Row(int i) => form.list.Rows.Select(r => r.Version.Text + " " + Builds.BuildStateModule.text(r.State)).ElementAt(i);

        /// <summary>
        /// Nothing is running: no download, no check and no removal.
        /// </summary>
        bool Idle => form.download == null && form.checking == null && !form.removing;

        /// <summary>
        /// Selects the first row, clicks Download, and waits until that row reads Installed.
        /// </summary>
        void Download()
        {
            form.buildList.SelectedIndex = 0;
            form.downloadButton.PerformClick();
            Until(() => Idle && Row(0) == Build + " Installed");
        }

        [Fact]
        public void StartListsTheBuildTheMirrorOffers() => Ui.Run(() =>
        {
            Start();
            // The list box holds BuildVersion values themselves, and here just the one build.
            Assert.Equal(new object[] { V }, form.buildList.Items.Cast<object>());
            Assert.Equal(Build + " Available", Row(0));
            Assert.Equal("", form.noticeLabel.Text);
            Assert.StartsWith("Checked ", form.checkedLabel.Text);
            Assert.True(form.downloadButton.Enabled);
            Assert.Equal("Download", form.downloadButton.Text);
            // The first check saves the fetched index under the channel folder.
            Assert.True(File.Exists(Path.Combine(Root, "builds", "production", "index.json")));
        });

        [Fact]
        public void ABadArgumentIsToldAndTheProgramEnds() => Ui.Run(() =>
        {
            string told = null;
            // Armed before Main, because Main shows the error box modally and returns only after
            // it is closed.
            WhenShown(f => f is Dialog.Box, box =>
            {
                told = string.Join(" ", All(box).Select(c => c.Text));
                box.Close();
            });
            // Main returns exit code 2 for an argument it cannot parse.
            Assert.Equal(2, Program.Main(new[] { "--bogus" }));
            Assert.Contains("unknown argument --bogus", told);
        });

        [Fact]
        public void RefreshWithTheMirrorGoneKeepsTheSavedListAndSaysOffline() => Ui.Run(() =>
        {
            Start();
            // Stopping the mirror after the first check means the next refresh cannot reach it.
            mirror.Dispose();
            var before = form.checkedAt.Value;
            form.refreshButton.PerformClick();
            // The failed refresh still records a new check time, and the wait keys on that change.
            Until(() => !form.refreshing && form.checkedAt.Value != before);
            Assert.StartsWith("Offline, the list is as of ", form.noticeLabel.Text);
            Assert.Equal(Build + " Available", Row(0));
            // Offline, the build can be listed but not downloaded.
            Assert.False(form.downloadButton.Enabled);
        });

        [Fact]
        public void TheHiddenChannelPickerSwitchesToTestingAndSavesIt() => Ui.Run(() =>
        {
            Start();
            var message = new Message();
            // ProcessCmdKey is protected, so it is called through reflection with Ctrl+Alt+C, as a
            // real key press would do.
            typeof(Form).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(form, new object[] { message, Keys.Control | Keys.Alt | Keys.C });
            Assert.True(form.channelButton.Visible);
            form.channelButton.PerformClick();
            form.channelMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == "TESTING").PerformClick();
            Until(() => form.checkedAt != null && !form.refreshing);
            Assert.Equal("Testing", form.channelButton.Text);
            Assert.Empty(form.buildList.Items);
            Assert.Equal("The testing channel has no builds on the mirrors", form.noticeLabel.Text);
            // The choice is saved as a line "channel=testing" in the settings file.
            Assert.Contains("channel=testing", File.ReadAllLines(Settings.path(form.layout)));
            // The next start is on Testing, so its picker shows.
            form.Dispose();
            // A new window started after the old one is disposed reads the saved channel, so its
            // picker shows without the key press.
            Assert.True(Start().channelButton.Visible);
        });

        [Fact]
        public void AMirrorPickedFromTheMenuIsSaved() => Ui.Run(() =>
        {
            // A second mirror over the same site files, named by its host and port in the menu.
            using (var second = new SlowMirror(mirror.Root))
            {
                var name = $"127.0.0.1:{second.Port}";
                Start("--mirror-url", "http://" + name);
                Assert.True(form.mirrorButton.Visible);
                form.mirrorButton.PerformClick();
                form.mirrorMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == name).PerformClick();
                Assert.Equal(name, form.mirrorButton.Text);
                // The wait lasts until the settings file exists and holds the line
                // mirror=<host:port>.
                Until(() => File.Exists(Settings.path(form.layout)) && File.ReadAllLines(Settings.path(form.layout)).Contains("mirror=" + name));
            }
        });

        [Fact]
        public void NotesShowInEnglishThenRussianAndCopy() => Ui.Run(() =>
        {
            Start();
            form.buildList.SelectedIndex = 0;
            // Selecting the build loads its notes, English first.
            Until(() => form.notesBox.Text == "Faster downloads.");
            form.ruButton.PerformClick();
            Until(() => form.notesBox.Text == "Быстрее загрузка.");
            // Accent marks the language button now in use.
            Assert.True(form.ruButton.Accent);
            // Clicking the notes menu's second item and then its first leaves the shown Russian
            // text on the clipboard.
            form.notesMenu.Items[1].PerformClick();
            form.notesMenu.Items[0].PerformClick();
            Assert.Equal("Быстрее загрузка.", Clipboard.GetText());
            // The chosen language is saved as notes=ru.
            Until(() => File.Exists(Settings.path(form.layout)) && File.ReadAllLines(Settings.path(form.layout)).Contains("notes=ru"));
        });

        [Fact]
        public void DownloadThenPlayStartsTheGameInItsFolder() => Ui.Run(() =>
        {
            Start();
            Download();
            Assert.StartsWith("Installed BUILD 2026-03-04", form.planLabel.Text);
            Assert.Equal(pak, File.ReadAllBytes(Installed("base/a.pk3")));
            Assert.True(form.playButton.Enabled);
            form.playButton.PerformClick();
            // Waits for the record the game writes once it has started.
            Until(() => File.Exists(Installed("dramelin-started.txt")));
            // The record's first line is the build folder the game ran in.
            Assert.Equal(Path.GetDirectoryName(Installed("dramelin.exe")), File.ReadAllLines(Installed("dramelin-started.txt"))[0]);
            // Playing saves the last played channel and build as "last=production <build>".
            Until(() => File.ReadAllLines(Settings.path(form.layout)).Contains("last=production " + Build));
        });

        [Fact]
        public void ADownloadStoppedMidwayResumes() => Ui.Run(() =>
        {
            Start();
            form.buildList.SelectedIndex = 0;
            form.downloadButton.PerformClick();
            // Waits until some bytes have arrived, so the stop lands mid-download.
            Until(() => form.latestProgress != null && form.latestProgress.Value.Bytes > 0);
            // While running, the download button reads Stop and clicking it stops the download.
            Assert.Equal("Stop", form.downloadButton.Text);
            form.downloadButton.PerformClick();
            Until(() => Idle);
            // The stopped build shows as Incomplete and the button offers Resume.
            Assert.Equal(Build + " Incomplete", Row(0));
            Assert.Equal("Resume", form.downloadButton.Text);
            form.downloadButton.PerformClick();
            Until(() => Idle && Row(0) == Build + " Installed");
            // After resuming, the pak matches the served bytes exactly.
            Assert.Equal(pak, File.ReadAllBytes(Installed("base/a.pk3")));
        });

        /// Installs the build, then changes a byte of its pak on disk.
        void InstallAndChangeThePak()
        {
            Start();
            Download();
            // The installed pak can be read-only, so the attribute is cleared before overwriting
            // it.
            File.SetAttributes(Installed("base/a.pk3"), FileAttributes.Normal);
            var changed = (byte[])pak.Clone();
            // Flipping one byte keeps the length, so only the hash check can catch the change.
            changed[1000] ^= 0xff;
            File.WriteAllBytes(Installed("base/a.pk3"), changed);
        }

        [Fact]
        public void VerifyFindsAChangedFileAndMarksTheBuildBroken() => Ui.Run(() =>
        {
            InstallAndChangeThePak();
            // For an installed build, the download button offers Verify.
            Assert.Equal("Verify", form.downloadButton.Text);
            form.downloadButton.PerformClick();
            Until(() => Idle && Row(0) == Build + " Broken");
            // The plan line counts the bad files out of the manifest's two.
            Assert.StartsWith("Broken BUILD 2026-03-04: 1 of 2 files", form.planLabel.Text);
            // A .broken marker is left beside the build folder.
            Assert.True(File.Exists(Path.Combine(Root, "builds", "production", Build + ".broken")));
            Assert.Equal("Recover", form.downloadButton.Text);
        });

        [Fact]
        public void RecoverMendsTheChangedFile() => Ui.Run(() =>
        {
            InstallAndChangeThePak();
            // Marks the build broken by verifying directly, outside the window. refreshView then
            // makes the window pick up the mark, so the button reads Recover.
            Verify.check(form.layout, key.Keys, ManifestModule.strict, Channel.Production, V,
                FSharpFunc<Verify.Progress, Unit>.FromConverter(_ => null), CancellationToken.None);
            form.refreshView();
            Assert.Equal("Recover", form.downloadButton.Text);
            form.downloadButton.PerformClick();
            Until(() => Idle && Row(0) == Build + " Installed");
            // Only the one changed file is fetched back.
            Assert.StartsWith("Recovered BUILD 2026-03-04: 1 file", form.planLabel.Text);
            Assert.Equal(pak, File.ReadAllBytes(Installed("base/a.pk3")));
        });

        [Fact]
        public void UninstallAsksThenRemovesTheBuild() => Ui.Run(() =>
        {
            Start();
            Download();
            // Confirms the uninstall box through its accept button.
            WhenShown(f => f is Dialog.Box, box => ((Button)box.AcceptButton).PerformClick());
            form.uninstallButton.PerformClick();
            Until(() => Idle && Row(0) == Build + " Available");
            Assert.StartsWith("Uninstalled BUILD 2026-03-04", form.planLabel.Text);
            // Installed("") is the build folder itself, which must be gone.
            Assert.False(Directory.Exists(Installed("")));
        });

        [Fact]
        public void ImportConfigCopiesThePickedFile() => Ui.Run(() =>
        {
            Start();
            var source = Path.Combine(dir, "mine.cfg");
            File.WriteAllText(source, "seta name player");
            // The box is any form other than the main window: here, the open-file dialog that
            // browsing shows.
            WhenShown(f => f != form, box =>
            {
                var controls = All(box).ToList();
                // Types the source path into the first visible editable combo box and clicks the
                // button labelled Open, with '&' stripped because it marks a mnemonic.
                controls.OfType<ComboBox>().First(c => c.Visible && c.DropDownStyle == ComboBoxStyle.DropDown).Text = source;
                controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            });
            form.browseConfigButton.PerformClick();
            // The picked file is copied to userdata/base/q3config.cfg under the root.
            Assert.Equal("seta name player", File.ReadAllText(Path.Combine(Root, "userdata", "base", "q3config.cfg")));
            Assert.StartsWith("Copied mine.cfg to userdata/base/q3config.cfg", form.planLabel.Text);
        });

        /// <summary>
        /// Yields the control itself first, then all of its descendants, depth first.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control c) =>
            c.Controls.Cast<Control>().SelectMany(All).Prepend(c);

        [Fact]
        public void ClosingDuringADownloadAsksThenStopsAndCloses() => Ui.Run(() =>
        {
            Start();
            form.buildList.SelectedIndex = 0;
            form.downloadButton.PerformClick();
            // Waits for the first progress report, so a download is running when the window is
            // closed.
            Until(() => form.latestProgress != null);
            string asked = null;
            WhenShown(f => f is Dialog.Box, box =>
            {
                asked = string.Join(" ", All(box).Select(c => c.Text));
                ((Button)box.AcceptButton).PerformClick();
            });
            form.Close();
            // Close does not end the window at once; it asks, stops the download, and only then
            // closes.
            Assert.False(form.IsDisposed);
            Until(() => form.IsDisposed);
            Assert.Contains("A download is in progress. Stop it and close?", asked);
            // The staging folder is kept, so the stopped download can be resumed later.
            Assert.True(Directory.Exists(Path.Combine(Root, "builds", "production", ".staging", Build)));
        });
    }
}
