/*
 * Runs the network-side jobs against TestMirror on a free loopback port: refresh of the signed
 * index, install, repair and changelog fetch. The mirror serves a two-file production build under
 * dir/site, and the launcher's layout is under dir/home. Each test gets fresh folders and a fresh
 * key, and Dispose stops the mirror and removes everything. Install first refreshes to get the
 * signed index, then installs V from it; Sound verifies the installed build again afterwards.
 * TestMirror's Log and BusyOnce let a test see which ranges were asked for and force one retry.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Dramelin.Launcher;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Stubs.Mirror;
using Xunit;

namespace Launcher.Tests
{
    /// Refresh, install, repair and changelogs against the mirror stand-in on 127.0.0.1, serving a
    /// production build of two files whose documents are signed with the tests' own key.
    public class NetTests : IDisposable
    {
        /// The stand-in, logging "path range" per request and answering 503 with Retry-After once
        /// for each path in BusyOnce.
        sealed class TestMirror : MirrorServer
        {
            /// <summary>
            /// Keys are URL paths. TryRemove takes a path out on its first hit, so each listed path
            /// is refused only once.
            /// </summary>
            public readonly ConcurrentDictionary<string, bool> BusyOnce = new ConcurrentDictionary<string, bool>();
            /// <summary>
            /// Each line is "&lt;path&gt; &lt;Range header&gt;", such as
            /// "/production/&lt;build&gt;/base/a.pk3 bytes=1000-". With no Range header, the line
            /// ends in a space.
            /// </summary>
            public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

            public TestMirror(string root) : base(root, Loopback.FreePort()) { }

            protected override void Serve(HttpListenerRequest request, HttpListenerResponse response)
            {
                // Logged before the busy check, so the refused request is counted too.
                Log.Enqueue(request.Url.AbsolutePath + " " + request.Headers["Range"]);
                if (BusyOnce.TryRemove(request.Url.AbsolutePath, out _))
                {
                    response.StatusCode = 503;
                    response.AddHeader("Retry-After", "1");
                    return;
                }
                base.Serve(request, response);
            }
        }

        const string Build = "dramelin-2026-01-02";
        static readonly BuildVersion V = BuildVersionModule.parse(Build);
        static readonly Channel Ch = Channel.Production;

        readonly string dir = Path.Combine(Path.GetTempPath(), "net-" + Guid.NewGuid().ToString("N"));
        readonly TestKey key = new TestKey();
        readonly TestMirror mirror;
        readonly Install.Layout layout;
        readonly Mirror.MirrorClient client = new Mirror.MirrorClient(new Mirror.MirrorOptions(
            TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(0.1), TimeSpan.FromSeconds(0.5), 5, TimeSpan.FromSeconds(60)));
        /// <summary>
        /// Different seeds give different contents. Later tests use seeds 3 and 4 to make other
        /// bytes of the same length.
        /// </summary>
        readonly byte[] exe = Bytes(3000, 1), pak = Bytes(3_000_000, 2);
        /// <summary>
        /// A single mirror entry named "local", used for every download.
        /// </summary>
        readonly FSharpList<MirrorEntry> mirrors;
        readonly FSharpFunc<Download.Progress, Unit> quiet = FSharpFunc<Download.Progress, Unit>.FromConverter(_ => null);

        static byte[] Bytes(int n, int seed)
        {
            var b = new byte[n];
            new Random(seed).NextBytes(b);
            return b;
        }

        string Site(string path) => Path.Combine(dir, "site", "production", path);
        /// <summary>
        /// The staging folder for V, where partial ".part" files are kept.
        /// </summary>
        string Staged(string path) => Path.Combine(layout.StagingBuild(Ch, V), path);

        public NetTests()
        {
            string Entry(string path, byte[] b) =>
                $"{{\"path\":\"{path}\",\"size\":{b.Length},\"sha256\":\"{Disk.toHex(SHA256.Create().ComputeHash(b))}\"}}";
            Directory.CreateDirectory(Site(Build + "/base"));
            File.WriteAllBytes(Site(Build + "/dramelin.exe"), exe);
            File.WriteAllBytes(Site(Build + "/base/a.pk3"), pak);
            File.WriteAllText(Site("notes-en.txt"), "Faster downloads.");
            key.WriteSigned(Site("index.json"), "{\"schema\":1,\"channel\":\"production\",\"published_at\":\"2026-01-02T00:00:00Z\",\"latest\":\"" + Build
                + "\",\"versions\":[{\"name\":\"" + Build + "\",\"changelogs\":{\"en\":\"notes-en.txt\"}}]}");
            key.WriteSigned(Site(Build + ".manifest.json"), "{\"schema\":1,\"channel\":\"production\",\"version\":\"" + Build + "\",\"files\":["
                + Entry("dramelin.exe", exe) + "," + Entry("base/a.pk3", pak) + "]}");
            mirror = new TestMirror(Path.Combine(dir, "site"));
            layout = new Install.Layout(Path.Combine(dir, "home"));
            var url = MirrorUrlModule.parse($"http://127.0.0.1:{mirror.Port}").ResultValue;
            mirrors = FSharpList<MirrorEntry>.Cons(new MirrorEntry("local", url), FSharpList<MirrorEntry>.Empty);
        }

        public void Dispose()
        {
            mirror.Dispose();
            // Installed files can be read-only, so attributes are reset before the recursive
            // delete.
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                File.SetAttributes(f, FileAttributes.Normal);
            Directory.Delete(dir, true);
        }

        Task<Mirrors.Refreshed> Refresh(FSharpList<Minisign.PublicKey> keys) =>
            Mirrors.refresh(client, keys, layout, Mirrors.Source.NewFixed(mirrors), Ch, null, CancellationToken.None);

        async Task<FSharpResult<Download.Outcome, UpdateError>> Install(CancellationToken ct, FSharpFunc<Download.Progress, Unit> report = null)
        {
            // ResultValue throws if the refresh failed, so every Install first needs a reachable,
            // correctly signed index.
            var index = (await Refresh(key.Keys)).Index.ResultValue;
            // With no report given, progress goes to the silent callback.
            return await Download.install(client, key.Keys, layout, ManifestModule.strict, index, Ch, V, mirrors, report ?? quiet, ct);
        }

        /// <summary>
        /// True when Verify.build finds the installed build matching the manifest.
        /// </summary>
        bool Sound() => Verify.ReportModule.isSound(Verify.build(layout, key.Keys, ManifestModule.strict, Ch, V,
            FSharpFunc<Verify.Progress, Unit>.FromConverter(_ => null), CancellationToken.None).ResultValue);

        [Fact]
        public async Task RefreshSavesTheIndexThatIsOfferedOnceTheMirrorStops()
        {
            var online = await Refresh(key.Keys);
            Assert.Equal("2026-01-02T00:00:00Z", online.Index.ResultValue.Value.PublishedAt);
            Assert.Equal(mirrors, online.Mirrors);
            // Stopping the mirror makes the next refresh fail with a network error, while the
            // saved index stays on disk.
            mirror.Dispose();
            var offline = await Refresh(key.Keys);
            Assert.True(offline.Index.ErrorValue.IsNetwork);
            // The unreachable mirror is listed by name among the silent ones.
            Assert.Contains("local", Presentation.silentMirrors(offline.Answers));
            var saved = Dramelin.Launcher.Install.offlineIndex(layout, key.Keys, Ch, offline.Index.ErrorValue).Value;
            // The index saved offline has exactly the bytes fetched online.
            Assert.Equal(online.Index.ResultValue.Bytes, saved.Document.Bytes);
        }

        [Fact]
        public async Task IndexSignedByAnotherKeyIsRefused()
        {
            var refreshed = await Refresh(new TestKey().Keys);
            // A key the index was not signed with gives a signature error, and no mirror is
            // accepted.
            Assert.True(refreshed.Index.ErrorValue.IsSignature);
            Assert.Empty(refreshed.Mirrors);
        }

        [Fact]
        public async Task InstallWaitsOutABusyMirrorResumesAPartFileAndTheBuildVerifies()
        {
            // The first request for the executable gets a 503 with Retry-After: 1.
            mirror.BusyOnce["/production/" + Build + "/dramelin.exe"] = true;
            Directory.CreateDirectory(Staged("base"));
            // A part file already holding the first 1000 pak bytes must be resumed, not fetched
            // again.
            File.WriteAllBytes(Staged("base/a.pk3.part"), pak.Take(1000).ToArray());
            var outcome = await Install(CancellationToken.None);
            // Only bytes fetched in this run count: 3000 + 3,000,000 − 1000 = 3,002,000.
            Assert.Equal(exe.Length + pak.Length - 1000, ((Download.Outcome.Installed)outcome.ResultValue).downloadedBytes);
            Assert.Contains("/production/" + Build + "/base/a.pk3 bytes=1000-", mirror.Log);
            // The trailing space matches the log's separator. Two lines means the refused request
            // plus its retry.
            Assert.Equal(2, mirror.Log.Count(l => l.Contains("dramelin.exe ")));
            Assert.True(Sound());
            // The English changelog is saved beside the build.
            Assert.Equal("Faster downloads.", File.ReadAllText(layout.Changelog(Ch, V, Locale.En)));
        }

        [Fact]
        public async Task StoppedDownloadLeavesItsPartAndResumesLater()
        {
            var stop = new CancellationTokenSource();
            var report = FSharpFunc<Download.Progress, Unit>.FromConverter(p =>
            {
                // Cancels once the progress count passes the executable's length, so the stop
                // comes with pak bytes already received.
                if (p.Bytes > exe.Length) stop.Cancel();
                return null;
            });
            // Cancellation ends the install with an exception, not an error Result.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Install(stop.Token, report));
            long kept = new FileInfo(Staged("base/a.pk3.part")).Length;
            // The part file is left partly filled: at least 1 byte and less than the whole pak.
            Assert.InRange(kept, 1, pak.Length - 1);
            var outcome = await Install(CancellationToken.None);
            // The second run fetches no more than what the part file lacks.
            Assert.True(((Download.Outcome.Installed)outcome.ResultValue).downloadedBytes <= exe.Length + pak.Length - kept);
            Assert.True(Sound());
        }

        [Fact]
        public async Task RepairFetchesBackTheOneChangedFile()
        {
            await Install(CancellationToken.None);
            var path = Path.Combine(layout.Build(Ch, V), "dramelin.exe");
            // The installed file can be read-only, so the attribute is cleared before overwriting
            // it.
            File.SetAttributes(path, FileAttributes.Normal);
            // Same length, different bytes, so only the hash marks it as changed.
            File.WriteAllBytes(path, Bytes(exe.Length, 3));
            var index = (await Refresh(key.Keys)).Index.ResultValue;
            var repaired = await Download.repair(client, key.Keys, layout, ManifestModule.strict, index, Ch, V, mirrors, quiet, CancellationToken.None);
            // One file repaired, 3000 bytes fetched.
            Assert.Equal(new Download.Repaired(1, exe.Length), repaired.ResultValue);
            Assert.True(Sound());
        }

        [Fact]
        public async Task FileWhoseBytesDoNotMatchTheManifestIsRefused()
        {
            // The served pak keeps its length but no longer matches the manifest's hash.
            File.WriteAllBytes(Site(Build + "/base/a.pk3"), Bytes(pak.Length, 4));
            var outcome = await Install(CancellationToken.None);
            Assert.True(outcome.ErrorValue.IsFormat);
            // The bad download leaves no part file behind.
            Assert.False(File.Exists(Staged("base/a.pk3.part")));
            Assert.Empty(Dramelin.Launcher.Install.installed(layout, Ch));
        }

        [Fact]
        public async Task ChangelogsAreFetchedAndKeptBesideTheBuild()
        {
            // The index's first and only version entry, which holds the changelog names.
            var entry = (await Refresh(key.Keys)).Index.ResultValue.Value.versions.Head;
            var texts = await Changelogs.fetch(client, layout, Ch, entry, mirrors, CancellationToken.None);
            Assert.Equal("Faster downloads.", texts[Locale.En]);
            // The fetched texts are stored locally, and readLocal returns the same map.
            Assert.Equal(texts, Changelogs.readLocal(layout, Ch, V));
        }
    }
}
