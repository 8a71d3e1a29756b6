/*
 * Installs and repairs builds by bringing their files from a list of mirrors onto disk. install
 * takes the install lock and fetches the signed manifest from the first mirror that gives it. plan
 * then picks one FileStep per manifest file: keep a verified staged copy, hard-link an identical
 * file, continue a part file, or fetch. fetchAll runs parallelDownloads workers, each calling
 * transfer, which takes turns from a shared MirrorPool and calls attempt to stream one file
 * through its part file with a running SHA-256. repair runs fetchAll on only the files
 * Verify.build finds faulty, writing straight into the build folder. Progress goes to the caller's
 * callback through counters held in single-element arrays that the callback objects share.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Download
    {
        /// <summary>
        /// Maps every manifest file to a FileStep in list order and totals the bytes. DownloadBytes
        /// is what must still come over the network: the missing tail of each Resume plus the whole
        /// size of each Fetch. CarriedBytes is what is already on disk and counted as done: each
        /// Resume's part bytes plus each Staged file's size. LinkFrom and SameAs files count in
        /// neither total. Example: A 100 Staged, B 200 Resume 50, C 300 Fetch, D 300 SameAs C gives
        /// DownloadBytes 150 + 300 = 450 and CarriedBytes 100 + 50 = 150.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1, 1, 1 })]
        public static Plan plan(FSharpList<ManifestFile> files, FSharpFunc<ManifestFile, bool> isStaged, FSharpFunc<ManifestFile, FSharpOption<string>> localSource, FSharpFunc<ManifestFile, FSharpOption<long>> partBytes)
        {
            // Maps each (SHA-256, size) pair to the manifest path of the first file in the list
            // that has it. FilePlanner reads and fills it as the map walks the list, so each later
            // file with the same pair becomes SameAs that earlier path. plan makes a new one on
            // each call, so a SameAs only ever names a file of the same manifest.
            Dictionary<ValueTuple<string, long>, string> firstOfContent = new Dictionary<ValueTuple<string, long>, string>();
            // ListModule.Map applies the planner to the files in order, one at a time. The
            // callbacks install passes in hash files and may delete staged copies and part files,
            // so this call is itself the local scan and changes the disk.
            FSharpList<PlannedFile> plannedFiles = ListModule.Map(new Download.FilePlanner(isStaged, localSource, partBytes, firstOfContent), files);
            long downloadBytes = 0L;
            foreach (PlannedFile plannedFile in plannedFiles)
            {
                FileStep step = plannedFile.Step;
                if (step is FileStep.Resume resume)
                {
                    // As PartBytesLookup builds it, partBytes is at least 1 and at most Size, so
                    // rest lies between 0 and Size - 1. A part that is already whole adds 0 here,
                    // and attempt then checks it without making a request.
                    long rest = plannedFile.File.Size - resume.partBytes;
                    // checked makes an overflowing sum throw OverflowException instead of
                    // wrapping. install does not catch that exception, so it reaches install's
                    // caller.
                    downloadBytes = checked(downloadBytes + rest);
                }
                else if (step.IsFetch)
                {
                    downloadBytes = checked(downloadBytes + plannedFile.File.Size);
                }
            }
            // The second pass counts the bytes that are already in place. install's progress shows
            // them as done from the start of the Downloading stage.
            long carriedBytes = 0L;
            foreach (PlannedFile plannedFile in plannedFiles)
            {
                FileStep step = plannedFile.Step;
                if (step is FileStep.Resume resume)
                {
                    carriedBytes = checked(carriedBytes + resume.partBytes);
                }
                else if (step.IsStaged)
                {
                    carriedBytes = checked(carriedBytes + plannedFile.File.Size);
                }
            }
            return new Plan(plannedFiles, downloadBytes, carriedBytes);
        }

        /// <summary>
        /// Creates the folder that will hold path, with any missing folders above it.
        /// Directory.CreateDirectory does nothing when the folder already exists. transfer calls
        /// this before the part file is opened, and install calls it before each hard link.
        /// </summary>
        internal static void ensureParent(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// The part file sits beside its target with .part appended, so a target ending in data.bin
        /// has its part at data.bin.part. PartBytesLookup forms the same name on its own, so the
        /// two must keep the same suffix.
        /// </summary>
        internal static string partOf(string path)
        {
            return path + ".part";
        }

        /// <summary>
        ///  Up to this many files move at once.
        /// </summary>
        public static int parallelDownloads
        {
            // fetchAll starts exactly this many workers whatever the number of files. When there
            // are fewer files, the extra workers find the queue empty and end at once.
            [DebuggerNonUserCode()]
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Orders two Progress records whose stages are already equal, field by field: bytes, then
        /// totalBytes, then carried, then the mirror list under the generic comparer. The first
        /// field that differs decides. Each long comparison yields -1, 0 or 1 by explicit tests. A
        /// subtraction could overflow when squeezed into an int for values far apart.
        /// Progress.CompareTo calls this after its own stage check.
        /// </summary>
        internal static int CompareProgress(Progress @this, Progress obj, Unit unitVar)
        {
            long num = @this.bytes;
            long num2 = obj.bytes;
            int num3 = (num > num2) ? 1 : ((num < num2) ? (-1) : 0);
            if (num3 < 0)
            {
                return num3;
            }
            if (num3 > 0)
            {
                return num3;
            }
            num = @this.totalBytes;
            num2 = obj.totalBytes;
            int num4 = (num > num2) ? 1 : ((num < num2) ? (-1) : 0);
            if (num4 < 0)
            {
                return num4;
            }
            if (num4 > 0)
            {
                return num4;
            }
            num = @this.carried;
            num2 = obj.carried;
            int num5 = (num > num2) ? 1 : ((num < num2) ? (-1) : 0);
            if (num5 < 0)
            {
                return num5;
            }
            if (num5 > 0)
            {
                return num5;
            }
            // The mirror lists compare element by element under the generic comparer. A list that
            // is a prefix of the other sorts first.
            return @this.mirrors.CompareTo(obj.mirrors, LanguagePrimitives.GenericComparer);
        }

        /// <summary>
        /// Uses the same order as CompareProgress, except that the mirror lists are compared with
        /// the comparer the caller passes. This is what the IStructuralComparable form of
        /// Progress.CompareTo hands down.
        /// </summary>
        internal static int CompareProgressWith(IComparer comp, Progress @this, Progress objTemp, Unit unitVar)
        {
            long num = @this.bytes;
            long num2 = objTemp.bytes;
            int num3 = (num > num2) ? 1 : ((num < num2) ? (-1) : 0);
            if (num3 < 0)
            {
                return num3;
            }
            if (num3 > 0)
            {
                return num3;
            }
            num = @this.totalBytes;
            num2 = objTemp.totalBytes;
            int num4 = (num > num2) ? 1 : ((num < num2) ? (-1) : 0);
            if (num4 < 0)
            {
                return num4;
            }
            if (num4 > 0)
            {
                return num4;
            }
            num = @this.carried;
            num2 = objTemp.carried;
            int num5 = (num > num2) ? 1 : ((num < num2) ? (-1) : 0);
            if (num5 < 0)
            {
                return num5;
            }
            if (num5 > 0)
            {
                return num5;
            }
            return @this.mirrors.CompareTo(objTemp.mirrors, comp);
        }

        /// <summary>
        /// True only when the file at path has f.Size bytes and its SHA-256 equals f.Sha256.
        /// IOException and UnauthorizedAccessException give false; cancellation and any other
        /// exception propagate to the caller.
        /// </summary>
        internal static bool HashMatches(FSharpFunc<Progress, Unit> report, CancellationToken ct, long toHash, long[] hashed, string path, ManifestFile f)
        {
            try
            {
                // A file of the wrong length cannot match, so the length is checked first and the
                // file is read only when the size agrees. A wrong-size file costs no hashing and
                // adds nothing to hashed.
                if (new FileInfo(path).Length == f.Size)
                {
                    // sha256File is given a HashProgressReporter, which adds the counts it
                    // receives to hashed[0] and reports them against toHash. The comparison is
                    // ordinal, so the hex text must be in the same letter case as f.Sha256.
                    return string.Equals(Disk.sha256File(path, new Download.HashProgressReporter(report, toHash, hashed), ct), f.Sha256);
                }
                return false;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// A mirror with no entry in busyUntil has never been marked busy and is ready. A mirror
        /// with an entry is ready once its deadline is at or before now: with a deadline t and now
        /// equal to t it is ready, and one tick before t it is not. Entries stay in the dictionary
        /// after they expire, and only this comparison decides.
        /// </summary>
        internal static bool IsMirrorReady(MirrorPool pool, DateTime now, MirrorEntry m)
        {
            DateTime until;
            if (pool.busyUntil.TryGetValue(m.Url, out until))
            {
                return DateTime.Compare(until, now) <= 0;
            }
            return true;
        }

        /// <summary>
        /// Builds the Disk error that repair returns when the version is not among the channel's
        /// installed builds. Its message reads like testing/ followed by the version text, then is
        /// not installed. T only fixes the Ok type of the result, and unitVar is not read.
        /// </summary>
        internal static FSharpResult<T, UpdateError> NotInstalledResult<T>(Channel channel, BuildVersion version, Unit unitVar)
        {
            // The format takes two strings in turn. CurriedStringFactory wraps it so that
            // InvokeFast below can pass both strings in one call.
            FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s/%s is not installed"));
            Download.CurriedStringFactory curried = new Download.CurriedStringFactory(format);
            // Only the Testing tag maps to "testing"; every other tag reads "production".
            string channelName = (channel.Tag == Channel.Tags.Testing) ? "testing" : "production";
            return FSharpResult<T, UpdateError>.NewError(UpdateError.NewDisk(FSharpFunc<string, string>.InvokeFast<string>(curried, channelName, version.Text)));
        }

        /// <summary>
        /// Downloads version into staging and makes it the build. The manifest comes from the first
        /// mirror that has it. Each file is then planned (Staged, SameAs, LinkFrom, Resume, Fetch),
        /// up to parallelDownloads files come over the pool of mirrors, each checked against its
        /// size and SHA-256, and the rest are linked. The changelogs are kept beside the build, the
        /// staging folder becomes the build, and its signature and manifest are written last, since
        /// the manifest is what makes a build installed. Cancelling leaves the part files for a
        /// later Resume.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static async Task<FSharpResult<Outcome, UpdateError>> install(Mirror.MirrorClient client, FSharpList<Minisign.PublicKey> keys, Install.Layout layout, ManifestRules rules, Mirror.SignedDocument<Index> index, Channel channel, BuildVersion version, FSharpList<MirrorEntry> mirrors, FSharpFunc<Progress, Unit> report, CancellationToken ct)
        {
            // The install lock is taken before anything is read. The using block releases it on
            // every way out, including error results and exceptions. If the lock cannot be taken,
            // that error is returned and nothing else happens.
            FSharpResult<Disk.InstallLock, UpdateError> held = Remove.takeLock(layout, ct);
            if (held.IsError)
            {
                return FSharpResult<Outcome, UpdateError>.NewError(held.ErrorValue);
            }
            using (held.ResultValue)
            {
                // The version must be listed in the signed index. The entry found gives what
                // ManifestFetcher asks for and the changelog names fetched near the end.
                FSharpOption<IndexVersion> entry = ListModule.TryFind(new Download.BuildVersionFilter(version), index.Value.versions);
                if (entry == null)
                {
                    return FSharpResult<Outcome, UpdateError>.NewError(UpdateError.NewMissing($"{version.Text} is not in the index"));
                }
                // An installed build is left as it is: AlreadyInstalled returns before any network
                // request or disk change, and the staging folder is not touched.
                if (SetModule.Contains(version, Install.installed(layout, channel)))
                {
                    return FSharpResult<Outcome, UpdateError>.NewOk(Outcome.AlreadyInstalled);
                }
                // The first report, with every byte count at 0 and no mirrors, tells the caller
                // that the manifest is being fetched.
                report.Invoke(new Progress(Stage.FetchingManifest, 0L, 0L, 0L, FSharpList<MirrorEntry>.Empty));
                // firstOk asks the mirrors one after another in the given order, so a later mirror
                // is tried only when every earlier one failed. When all fail, the error kept is
                // the last mirror's.
                FSharpResult<Mirror.SignedDocument<Manifest>, UpdateError> doc = await firstOk(new Download.ManifestFetcher(client, keys, rules, channel, entry.Value, ct), mirrors);
                if (doc.IsError)
                {
                    return FSharpResult<Outcome, UpdateError>.NewError(doc.ErrorValue);
                }
                Manifest manifest = doc.ResultValue.Value;
                // The staging folder may still hold files from an earlier run that stopped. plan
                // reuses what still hashes right and resumes part files found there.
                string staging = layout.StagingBuild(channel, version);
                try
                {
                    // Directory.CreateDirectory leaves an existing staging folder and its contents
                    // in place, which is what lets an earlier run's work be reused.
                    Directory.CreateDirectory(staging);
                    // The other installed builds are indexed by content before planning, so a file
                    // this build shares with one of them can be hard-linked instead of downloaded.
                    Dictionary<ValueTuple<string, long>, List<string>> sources = localSources(layout, keys, rules, channel, version);
                    // What the scan may hash: the files that have a staged copy or a copy in another build.
                    long toHash = manifest.Files.Where(f => File.Exists(Install.Layout.FilePath(staging, f.Path)) || sources.ContainsKey((f.Sha256, f.Size))).Sum(f => f.Size);
                    // A single-element array gives the callback objects one counter that all of
                    // them update. hashed collects the bytes read during the scan, and received
                    // collects the bytes downloaded.
                    long[] hashed = new long[1];
                    // Planning runs the scan. StagedFileCheck hashes each staged copy and deletes
                    // one that does not match. LocalSourceFinder hashes candidates from other
                    // builds. PartBytesLookup measures part files and removes those it cannot use.
                    // The hashing reports ScanningLocalFiles progress through hashed against
                    // toHash.
                    Plan thePlan = plan(manifest.Files, new Download.StagedFileCheck(report, ct, staging, toHash, hashed), new Download.LocalSourceFinder(report, ct, sources, toHash, hashed), new Download.PartBytesLookup(staging));
                    // One pool serves every worker of this install. A mirror that is dropped or
                    // marked busy for one file is therefore dropped or waited for by all of them.
                    MirrorPool pool = new MirrorPool(mirrors);
                    long[] received = new long[1];
                    // wanted is the full count this stage shows: the bytes already on disk plus
                    // the bytes left to download. LinkFrom and SameAs files are not part of it.
                    Download.DownloadProgressReporter onBytes = new Download.DownloadProgressReporter(report, thePlan, received, thePlan.CarriedBytes + thePlan.DownloadBytes, pool);
                    // Reporting 0 bytes at once shows the Downloading stage, with the carried
                    // bytes already counted, before any file starts. With CarriedBytes 150 and
                    // DownloadBytes 450, the first report reads 150 of 600.
                    onBytes.Invoke(0L);
                    // Only Fetch and Resume files go to the network. Staged files are already in
                    // place, and links are made afterwards. A plan with neither kind passes an
                    // empty sequence, and fetchAll returns Ok without a request.
                    FSharpResult<Unit, UpdateError> fetched = await fetchAll(client, pool, channel, version, staging, thePlan.Files.Where(p => p.Step.IsFetch || p.Step is FileStep.Resume).Select(p => p.File), onBytes, ct);
                    if (fetched.IsError)
                    {
                        // On a failed fetch, the staging folder and its part files stay for the
                        // next install to resume. Nothing has been linked or moved yet.
                        return FSharpResult<Outcome, UpdateError>.NewError(fetched.ErrorValue);
                    }
                    // Finishing is reported with zero counts. The steps after it are local disk
                    // work and changelog requests.
                    report.Invoke(new Progress(Stage.Finishing, 0L, 0L, 0L, FSharpList<MirrorEntry>.Empty));
                    // In list order, so the first file a SameAs names is in staging by the time it is linked.
                    foreach (PlannedFile p in thePlan.Files)
                    {
                        // The target is the file's place in staging. Staged, Resume and Fetch
                        // files are already there, so only the two link steps act in this loop.
                        string target = Install.Layout.FilePath(staging, p.File.Path);
                        if (p.Step is FileStep.LinkFrom link)
                        {
                            ensureParent(target);
                            // A hard link shares the other build's file data rather than copying
                            // it. That file was hashed against this manifest during planning.
                            Disk.hardLink(target, link.source);
                        }
                        else if (p.Step is FileStep.SameAs same)
                        {
                            ensureParent(target);
                            // same.path is the manifest path of the first file with this content,
                            // so the link points at that file's place in staging.
                            Disk.hardLink(target, Install.Layout.FilePath(staging, same.path));
                        }
                    }
                    // A changelog no mirror gives is left out.
                    foreach (KeyValuePair<Locale, string> log in entry.Value.Changelogs)
                    {
                        // Each changelog is asked of the mirrors in list order, using the full
                        // list given to install rather than the pool. A mirror dropped during
                        // downloading is therefore still tried here.
                        FSharpResult<Tuple<byte[], string>, UpdateError> changelog = await firstOk(new Download.ChangelogFetcher(client, channel, ct, log.Value), mirrors);
                        if (changelog.IsOk)
                        {
                            // Item1 is the changelog's content. It is written to the file the
                            // layout names for this version and locale.
                            Disk.writeAtomic(layout.Changelog(channel, version, log.Key), changelog.ResultValue.Item1);
                        }
                    }
                    string build = layout.Build(channel, version);
                    // A folder left by a run that stopped before its manifest was written is not a build.
                    Disk.deleteTree(build);
                    // Directory.Move needs the destination not to exist, which the delete above
                    // ensures. After the move, the staging path no longer exists.
                    Directory.Move(staging, build);
                    // Files are made read-only only after the move, under their final paths in the
                    // build folder.
                    foreach (ManifestFile f in manifest.Files)
                    {
                        Disk.setReadOnly(Install.Layout.FilePath(build, f.Path));
                    }
                    string path = layout.Manifest(channel, version);
                    // The signature is written before the manifest. If the run stops between the
                    // two writes, no manifest exists, the build does not count as installed, and a
                    // later install replaces the folder.
                    Disk.writeAtomic(path + ".minisig", doc.ResultValue.SignatureBytes);
                    Disk.writeAtomic(path, doc.ResultValue.Bytes);
                    // Install.clearBroken runs only on this success path, after the manifest is on
                    // disk.
                    Install.clearBroken(layout, channel, version);
                    // received[0] is the net count reported through onBytes: the bytes downloaded,
                    // minus any taken back when a part was restarted or rejected. A run whose
                    // parts were all already whole reports 0.
                    return FSharpResult<Outcome, UpdateError>.NewOk(Outcome.NewInstalled(received[0]));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Only disk exceptions become a Disk error. Cancellation and any other
                    // exception, such as an overflow in plan, reach the caller.
                    return FSharpResult<Outcome, UpdateError>.NewError(UpdateError.NewDisk(e.Message));
                }
            }
        }

        /// <summary>
        /// Verifies an installed build and fetches back only its faulty files, straight into the
        /// build folder, each replacing the faulty one. A sound build gives 0 files.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static async Task<FSharpResult<Repaired, UpdateError>> repair(Mirror.MirrorClient client, FSharpList<Minisign.PublicKey> keys, Install.Layout layout, ManifestRules rules, Mirror.SignedDocument<Index> index, Channel channel, BuildVersion version, FSharpList<MirrorEntry> mirrors, FSharpFunc<Progress, Unit> report, CancellationToken ct)
        {
            // repair takes the same lock through Remove.takeLock that install takes, and releases
            // it in the using block on every way out.
            FSharpResult<Disk.InstallLock, UpdateError> held = Remove.takeLock(layout, ct);
            if (held.IsError)
            {
                return FSharpResult<Repaired, UpdateError>.NewError(held.ErrorValue);
            }
            using (held.ResultValue)
            {
                // Only an installed build can be repaired. Otherwise the Disk error from
                // NotInstalledResult is returned before any verifying.
                if (!SetModule.Contains(version, Install.installed(layout, channel)))
                {
                    return NotInstalledResult<Repaired>(channel, version, null);
                }
                // Verify.build checks the files on disk. Its progress is turned into
                // Verifying-stage reports by VerifyProgressMapper.
                FSharpResult<Verify.Report, UpdateError> check = Verify.build(layout, keys, rules, channel, version, new Download.VerifyProgressMapper(report), ct);
                if (check.IsError)
                {
                    return FSharpResult<Repaired, UpdateError>.NewError(check.ErrorValue);
                }
                FSharpList<Verify.Fault> faults = check.ResultValue.Faults;
                // received stays 0 when there is nothing to fetch, which is what Repaired reports
                // for a sound build.
                long[] received = new long[1];
                if (!faults.IsEmpty)
                {
                    // The files come from the mirrors, so the build must still be on them.
                    if (ListModule.TryFind(new Download.BuildVersionFilterForRepair(version), index.Value.versions) == null)
                    {
                        return FSharpResult<Repaired, UpdateError>.NewError(UpdateError.NewMissing($"{version.Text} is not in the index"));
                    }
                    // A fresh pool is made for this repair, so its mirrors start with no busy
                    // marks and none dropped.
                    MirrorPool pool = new MirrorPool(mirrors);
                    // The files are fetched into the build folder itself, not into a staging copy.
                    // Each target is the faulty file, which attempt replaces only once its part is
                    // complete and matches the manifest.
                    string build = layout.Build(channel, version);
                    try
                    {
                        // The expected total is the broken bytes from the verify report. The
                        // counter starts at 0, and nothing is shown as carried.
                        FSharpResult<Unit, UpdateError> fetched = await fetchAll(client, pool, channel, version, build, faults.Select(x => x.File), new Download.DownloadByteCounter(report, Verify.ReportModule.brokenBytes(check.ResultValue), received, pool), ct);
                        if (fetched.IsError)
                        {
                            return FSharpResult<Repaired, UpdateError>.NewError(fetched.ErrorValue);
                        }
                        // Files are made read-only only after every faulty file has arrived. On a
                        // failed fetch this loop is not reached.
                        foreach (Verify.Fault fault in faults)
                        {
                            Disk.setReadOnly(Install.Layout.FilePath(build, fault.File.Path));
                        }
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        return FSharpResult<Repaired, UpdateError>.NewError(UpdateError.NewDisk(e.Message));
                    }
                }
                // clearBroken is also reached with zero faults, so a sound build has it run as
                // well.
                Install.clearBroken(layout, channel, version);
                // Files is the number of faults found. On this path, that is also the number of
                // files fetched.
                return FSharpResult<Repaired, UpdateError>.NewOk(new Repaired(faults.Length, received[0]));
            }
        }

        /// <summary>
        /// Tries the mirrors in order and gives the first Ok; when none gives one, the last error.
        /// </summary>
        internal static async Task<FSharpResult<T, UpdateError>> firstOk<T>(FSharpFunc<MirrorEntry, Task<FSharpResult<T, UpdateError>>> fetch, FSharpList<MirrorEntry> mirrors)
        {
            // r starts as an error so that an empty mirror list still gives a result: a Network
            // error saying there was no mirror to ask.
            FSharpResult<T, UpdateError> r = FSharpResult<T, UpdateError>.NewError(UpdateError.NewNetwork("no mirror to ask"));
            foreach (MirrorEntry m in mirrors)
            {
                // Mirrors are asked strictly one after another, each awaited before the next. An
                // exception from fetch is not caught here and ends the search.
                r = await fetch.Invoke(m);
                if (r.IsOk)
                {
                    break;
                }
            }
            return r;
        }

        /// <summary>
        /// Every file of the other installed builds, on both channels, by (SHA-256, size), as their
        /// signed manifests list them.
        /// </summary>
        internal static Dictionary<ValueTuple<string, long>, List<string>> localSources(Install.Layout layout, FSharpList<Minisign.PublicKey> keys, ManifestRules rules, Channel channel, BuildVersion version)
        {
            Dictionary<ValueTuple<string, long>, List<string>> sources = new Dictionary<ValueTuple<string, long>, List<string>>();
            // Every channel in ChannelModule.all is searched, so a build on another channel can
            // also supply files.
            foreach (Channel ch in ChannelModule.all)
            {
                foreach (BuildVersion v in Install.installed(layout, ch))
                {
                    // Each build's local manifest is read through Verify. A build whose manifest
                    // gives an error is left out, and so are all its files.
                    FSharpResult<Manifest, UpdateError> m = Verify.localManifest(layout, keys, rules, ch, v);
                    // The build being installed is skipped, so it never lists its own paths as
                    // sources.
                    if ((ch.Equals(channel) && v.Equals(version)) || m.IsError)
                    {
                        continue;
                    }
                    foreach (ManifestFile f in m.ResultValue.Files)
                    {
                        // Paths are grouped by (SHA-256, size). When two builds hold the same
                        // file, the list has both paths in the order the loops met them, and
                        // LocalSourceFinder tries them in that order.
                        if (!sources.TryGetValue((f.Sha256, f.Size), out List<string> paths))
                        {
                            sources[(f.Sha256, f.Size)] = paths = new List<string>();
                        }
                        // The path is the file's place in the other build's folder. Nothing here
                        // checks that the file still exists; LocalSourceVerifier does that later.
                        paths.Add(Install.Layout.FilePath(layout.Build(ch, v), f.Path));
                    }
                }
            }
            return sources;
        }

        /// <summary>
        /// Brings the files into dir over the pool, up to parallelDownloads at once. After the first
        /// error no further file is started, and that error is the result.
        /// </summary>
        internal static async Task<FSharpResult<Unit, UpdateError>> fetchAll(Mirror.MirrorClient client, MirrorPool pool, Channel channel, BuildVersion version, string dir, IEnumerable<ManifestFile> files, FSharpFunc<long, Unit> onBytes, CancellationToken ct)
        {
            // A ConcurrentQueue lets the workers take files without a lock, and TryDequeue hands
            // each file to exactly one worker.
            ConcurrentQueue<ManifestFile> queue = new ConcurrentQueue<ManifestFile>(files);
            // failed holds the first error seen and is shared by all workers through the local
            // function's closure. null means there is no error so far.
            UpdateError failed = null;
            async Task worker()
            {
                // failed is checked before each dequeue, so after an error no worker starts
                // another file. Transfers already under way still run to their end.
                while (failed == null && queue.TryDequeue(out ManifestFile f))
                {
                    FSharpResult<Unit, UpdateError> r = await transfer(client, pool, channel, version, Install.Layout.FilePath(dir, f.Path), f, onBytes, ct);
                    if (r.IsError)
                    {
                        // CompareExchange stores the error only while failed is still null. When
                        // two workers fail, the first store wins and later errors are dropped.
                        Interlocked.CompareExchange(ref failed, r.ErrorValue, null);
                    }
                }
            }
            // All workers are awaited, even after an error. An exception thrown inside a transfer,
            // such as an IOException from moving a file, comes out of this await rather than
            // becoming a result.
            await Task.WhenAll(Enumerable.Range(0, parallelDownloads).Select(_ => worker()));
            return failed != null ? FSharpResult<Unit, UpdateError>.NewError(failed) : FSharpResult<Unit, UpdateError>.NewOk(null);
        }

        /// <summary>
        /// Brings one file to target, taking turns on the pool's mirrors. A busy mirror is waited
        /// for, at most BusyRetries times for this file; a failing one is dropped from the pool; when
        /// none is left, the last error is the result.
        /// </summary>
        internal static async Task<FSharpResult<Unit, UpdateError>> transfer(Mirror.MirrorClient client, MirrorPool pool, Channel channel, BuildVersion version, string target, ManifestFile f, FSharpFunc<long, Unit> onBytes, CancellationToken ct)
        {
            // The parent folder is made once, before any attempt, because attempt opens the part
            // file beside target.
            ensureParent(target);
            // busyTurns counts the busy answers this file has had from any mirror. The pool's
            // deadlines, by contrast, are shared by all files.
            int busyTurns = 0;
            while (true)
            {
                // Next takes the pool's lock and judges every mirror at this one instant.
                Turn turn = pool.Next(DateTime.UtcNow);
                if (turn is Turn.NoneLeft none)
                {
                    // With every mirror dropped, the error returned is the one from the last drop,
                    // which may have come from another file's worker.
                    return FSharpResult<Unit, UpdateError>.NewError(none.item);
                }
                if (turn is Turn.WaitFor wait)
                {
                    // Waits until the soonest busy mirror is free, then asks the pool again.
                    // Cancellation makes Task.Delay throw, and that exception leaves this method.
                    await Task.Delay(wait.item, ct);
                    continue;
                }
                MirrorEntry m = ((Turn.Take)turn).item;
                // A Busy or Failed attempt goes back round the loop for another turn. A file
                // therefore keeps going until it arrives or no mirror is left.
                Attempt a = await attempt(client, m, channel, version, target, f, onBytes, ct);
                if (a.IsFetched)
                {
                    return FSharpResult<Unit, UpdateError>.NewOk(null);
                }
                // With BusyRetries at 2, the first two busy answers only pause the mirror that
                // gave them. The third, from whichever mirror gives it, drops that mirror from the
                // pool for every file.
                if (a is Attempt.Busy busy && ++busyTurns <= client.Options.BusyRetries)
                {
                    pool.Busy(m, busy._retryAfter, client.Options);
                }
                else
                {
                    // Drop removes the mirror for all workers. The error kept is the attempt's
                    // error; for a Busy past the limit, it is the HTTP error that Busy carried.
                    pool.Drop(m, a is Attempt.Busy b ? b._error : ((Attempt.Failed)a).item);
                }
            }
        }

        /// <summary>
        /// One try at f on mirror m, through target's part file. The part is continued where it
        /// stops, the hash first reading what it holds; a whole part needs no request. The finished
        /// part must have the manifest's size and SHA-256, and then replaces target. A part that
        /// does not match is deleted and its bytes are taken back from the progress.
        /// </summary>
        internal static async Task<Attempt> attempt(Mirror.MirrorClient client, MirrorEntry m, Channel channel, BuildVersion version, string target, ManifestFile f, FSharpFunc<long, Unit> onBytes, CancellationToken ct)
        {
            // The URL is built from the mirror's base URL, the channel, the version and the file's
            // manifest path.
            string url = Mirror.buildFileUrl(m.Url, channel, version, f.Path);
            string part = partOf(target);
            // The hash and counters are held in refs so that the ResponseHandler and ChunkWriter
            // objects share them with this method. The handler can swap in a new hash object.
            FSharpRef<HashAlgorithm> hash = new FSharpRef<HashAlgorithm>(Disk.newSha256());
            FSharpRef<long> written = new FSharpRef<long>(0L);
            // busy is null until the response handler sees a 429 or 503. It then becomes Some,
            // holding the Retry-After hint or None.
            FSharpRef<FSharpOption<FSharpOption<TimeSpan>>> busy = new FSharpRef<FSharpOption<FSharpOption<TimeSpan>>>(null);
            // Every byte count for this attempt goes through counter to onBytes. Bytes added while
            // writing can then be taken back here by the same path.
            Download.ByteCounter counter = new Download.ByteCounter(onBytes, new FSharpRef<long>(0L));
            FSharpResult<Unit, UpdateError> r;
            try
            {
                // Not Append: a 200 after a resume truncates the part through SetLength.
                using (FileStream stream = new FileStream(part, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    byte[] buffer = new byte[Disk.hashChunk];
                    int n;
                    // Whatever the part already holds is read into the hash first, so a resumed
                    // file's hash covers the whole content. After the loop, the stream stands at
                    // the end, where new bytes are appended.
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        hash.contents.TransformBlock(buffer, 0, n, null, 0);
                    }
                    // The part's length is the resume point. It is the start passed with the
                    // request and the base that ChunkWriter checks each chunk against.
                    written.contents = stream.Length;
                    // A part that already has f.Size bytes makes no request; only its hash is
                    // checked below. A length above 0 is passed to client.Get as the start, and an
                    // empty part passes None.
                    r = written.contents == f.Size
                        ? FSharpResult<Unit, UpdateError>.NewOk(null)
                        : await client.Get<Unit>(url, written.contents > 0L ? FSharpOption<long>.Some(written.contents) : null, new Download.ResponseHandler(url, counter, stream, hash, written, busy), new Download.ChunkWriter(url, f, counter, part, stream, hash, written), ct);
                    if (r.IsOk)
                    {
                        // The empty final block closes the hash so its Hash property can be read.
                        // It covers the bytes from the old part and from the response alike.
                        hash.contents.TransformFinalBlock(new byte[0], 0, 0);
                        // Both size and hash are checked. A body that ended early leaves written
                        // below f.Size and fails here as a Format error, which then deletes the
                        // part.
                        if (written.contents != f.Size || Disk.toHex(hash.contents.Hash) != f.Sha256)
                        {
                            r = FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewFormat($"{url} does not match the manifest"));
                        }
                    }
                }
            }
            finally
            {
                // The hash object is disposed on every path, including an exception. hash.contents
                // is read at this point because the response handler may have replaced it.
                hash.contents.Dispose();
            }
            if (r.IsOk)
            {
                // In repair, the target is the faulty file and is removed first, because File.Move
                // does not overwrite an existing file.
                if (File.Exists(target))
                {
                    Disk.deleteName(target);
                }
                File.Move(part, target);
                return Attempt.Fetched;
            }
            // A busy answer is returned as Busy whatever its error. The part is kept so that a
            // later turn on any mirror resumes it.
            if (busy.contents != null)
            {
                return Attempt.NewBusy(r.ErrorValue, busy.contents.Value);
            }
            // Only a Format error, meaning a size or hash mismatch, deletes the part and takes its
            // bytes back from the progress. Network and disk errors keep the part for the next
            // turn to continue. Example: after 90 bytes are written, a refused chunk ends the
            // attempt, the part is deleted, and counter adds -90.
            if (r.ErrorValue.IsFormat)
            {
                File.Delete(part);
                counter.Invoke(-written.contents);
            }
            return Attempt.NewFailed(r.ErrorValue);
        }

        /// <summary>
        /// Names the step install or repair is at, as a union of five cases without data. Each case
        /// is one shared instance from the static fields below, so Equals, CompareTo and
        /// GetHashCode work from the tag alone. The tags order the stages: FetchingManifest 0,
        /// ScanningLocalFiles 1, Verifying 2, Downloading 3, Finishing 4.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class Stage : IEquatable<Stage>, IStructuralEquatable, IComparable<Stage>, IComparable, IStructuralComparable
        {
            public static class Tags
            {
                /// <summary>
                /// TAG for <see cref="Stage.FetchingManifest"/>
                /// </summary>
                public const int FetchingManifest = 0;

                /// <summary>
                /// TAG for <see cref="Stage.ScanningLocalFiles"/>
                /// </summary>
                public const int ScanningLocalFiles = 1;

                /// <summary>
                /// TAG for <see cref="Stage.Verifying"/>
                /// </summary>
                public const int Verifying = 2;

                /// <summary>
                /// TAG for <see cref="Stage.Downloading"/>
                /// </summary>
                public const int Downloading = 3;

                /// <summary>
                /// TAG for <see cref="Stage.Finishing"/>
                /// </summary>
                public const int Finishing = 4;
            }

            /// <summary>
            /// _tag is the only state, so two Stage values are equal exactly when their tags are.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Stage _unique_FetchingManifest = new Stage(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Stage _unique_ScanningLocalFiles = new Stage(1);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Stage _unique_Verifying = new Stage(2);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Stage _unique_Downloading = new Stage(3);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Stage _unique_Finishing = new Stage(4);

            [DebuggerNonUserCode()]
            internal Stage(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Stage FetchingManifest { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return _unique_FetchingManifest; } }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFetchingManifest { [DebuggerNonUserCode()] get { return Tag == 0; } }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Stage ScanningLocalFiles { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 1)] get { return _unique_ScanningLocalFiles; } }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsScanningLocalFiles { [DebuggerNonUserCode()] get { return Tag == 1; } }

            /// <summary>
            /// Tag = 2
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Stage Verifying { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 2)] get { return _unique_Verifying; } }

            /// <summary>
            /// Tag = 2
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsVerifying { [DebuggerNonUserCode()] get { return Tag == 2; } }

            /// <summary>
            /// Tag = 3
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Stage Downloading { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 3)] get { return _unique_Downloading; } }

            /// <summary>
            /// Tag = 3
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsDownloading { [DebuggerNonUserCode()] get { return Tag == 3; } }

            /// <summary>
            /// Tag = 4
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Stage Finishing { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 4)] get { return _unique_Finishing; } }

            /// <summary>
            /// Tag = 4
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFinishing { [DebuggerNonUserCode()] get { return Tag == 4; } }

            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag { [DebuggerNonUserCode()] get { return _tag; } }

            [SpecialName()]
            [DebuggerNonUserCode()]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Stage, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Stage, string>, Unit, string, string, Stage>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by tag, so FetchingManifest sorts first and Finishing last. tag - tag2 cannot
            /// overflow for tags 0 to 4. A null obj sorts below any stage.
            /// </summary>
            public int CompareTo(Stage obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Stage)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Stage stage = (Stage)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = stage._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// The hash is the tag itself, 0 to 4, so equal stages hash alike.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    return _tag;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Stage obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Stage obj2 && Equals(obj2, comp);
            }

            public bool Equals(Stage obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Stage obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// One report handed to the caller's report callback. Bytes and TotalBytes are the done and
        /// full counts of the current stage. While scanning, they are hashed and toHash; while
        /// verifying, the verifier's counts. While downloading, they are the carried bytes plus
        /// those received, against carried plus planned download. Carried is filled only by
        /// install's Downloading reports. Mirrors holds the pool's remaining mirrors then and is
        /// empty otherwise.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Progress : IEquatable<Progress>, IStructuralEquatable, IComparable<Progress>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Stage stage;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long bytes;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long totalBytes;

            /// <summary>
            /// carried is the share of bytes that was on disk before the download started. bytes
            /// minus carried gives what came over the network in this run.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long carried;

            /// <summary>
            /// The mirrors left in the pool when the report was made, in their order. It is a copy
            /// taken under the pool's lock, not the pool's own list.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpList<MirrorEntry> mirrors;

            /// <summary>
            /// Which stage the install is at.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Stage Stage { [DebuggerNonUserCode()] get { return stage; } }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public long Bytes { [DebuggerNonUserCode()] get { return bytes; } }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public long TotalBytes { [DebuggerNonUserCode()] get { return totalBytes; } }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public long Carried { [DebuggerNonUserCode()] get { return carried; } }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpList<MirrorEntry> Mirrors { [DebuggerNonUserCode()] get { return mirrors; } }

            public Progress(Stage stage, long bytes, long totalBytes, long carried, FSharpList<MirrorEntry> mirrors)
            {
                this.stage = stage;
                this.bytes = bytes;
                this.totalBytes = totalBytes;
                this.carried = carried;
                this.mirrors = mirrors;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Progress, string>, Unit, string, string, Progress>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Compares the stage first, so every report of an earlier stage sorts before any
            /// report of a later one. The other fields follow through CompareProgress.
            /// </summary>
            public int CompareTo(Progress obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.stage.CompareTo(obj.stage);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return Download.CompareProgress(this, obj, null);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Progress)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Progress progress = (Progress)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.stage.CompareTo(progress.stage, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return Download.CompareProgressWith(comp, this, progress, null);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    // Folds the fields into one int from last to first: mirrors, carried,
                    // totalBytes, bytes, stage. Each step adds the field's hash to the running
                    // value shifted left 6 and right 2, plus a fixed constant. A long is reduced
                    // to its two 32-bit halves XORed: 4294967298, which is 2^32 + 2, gives 2 ^ 1 =
                    // 3.
                    int num = 0;
                    num = -1640531527 + (mirrors.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    int num2 = -1640531527;
                    long num3 = carried;
                    int num4 = (int)num3 ^ (int)(num3 >> 32);
                    num = num2 + (num4 + ((num << 6) + (num >> 2)));
                    int num5 = -1640531527;
                    num3 = totalBytes;
                    int num6 = (int)num3 ^ (int)(num3 >> 32);
                    num = num5 + (num6 + ((num << 6) + (num >> 2)));
                    int num7 = -1640531527;
                    num3 = bytes;
                    int num8 = (int)num3 ^ (int)(num3 >> 32);
                    num = num7 + (num8 + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (stage.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two reports are equal only when stage, bytes, totalBytes, carried and the mirror
            /// lists all agree. The mirror lists are compared element by element with comp.
            /// </summary>
            public bool Equals(Progress obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        Stage stage1 = stage;
                        Stage stage2 = obj.stage;
                        if (stage1.Equals(stage2, comp))
                        {
                            if (bytes == obj.bytes)
                            {
                                if (totalBytes == obj.totalBytes)
                                {
                                    if (carried == obj.carried)
                                    {
                                        FSharpList<MirrorEntry> fSharpList = mirrors;
                                        FSharpList<MirrorEntry> obj2 = obj.mirrors;
                                        return fSharpList.Equals(obj2, comp);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Progress obj2 && Equals(obj2, comp);
            }

            public bool Equals(Progress obj)
            {
                if (this != null)
                {
                    return obj != null && stage.Equals(obj.stage) && bytes == obj.bytes && totalBytes == obj.totalBytes && carried == obj.carried && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(mirrors, obj.mirrors);
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Progress obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// What plan decided for one manifest file. Staged means a verified copy is already in
        /// staging. LinkFrom hard-links the full path of an identical file in another installed
        /// build. Resume continues a part file holding partBytes bytes. Fetch downloads from the
        /// start. SameAs hard-links an earlier file of this build with the same content. Staged and
        /// Fetch carry no data and are single shared instances.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class FileStep : IEquatable<FileStep>, IStructuralEquatable, IComparable<FileStep>, IComparable, IStructuralComparable
        {
            public static class Tags
            {
                /// <summary>
                /// TAG for <see cref="FileStep.Staged"/>
                /// </summary>
                public const int Staged = 0;

                /// <summary>
                /// TAG for <see cref="FileStep.LinkFrom"/>
                /// </summary>
                public const int LinkFrom = 1;

                /// <summary>
                /// TAG for <see cref="FileStep.Resume"/>
                /// </summary>
                public const int Resume = 2;

                /// <summary>
                /// TAG for <see cref="FileStep.Fetch"/>
                /// </summary>
                public const int Fetch = 3;

                /// <summary>
                /// TAG for <see cref="FileStep.SameAs"/>
                /// </summary>
                public const int SameAs = 4;
            }

            /// <summary>
            /// source is a full path inside another build's folder, as localSources built it. It
            /// was hashed against the manifest before this step was chosen.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(FileStep.LinkFromDebugView))]
            public class LinkFrom : FileStep
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _source;

                [DebuggerNonUserCode()]
                internal LinkFrom(string _source)
                    : base(1)
                {
                    this._source = _source;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode()]
                public string source { [DebuggerNonUserCode()] get { return _source; } }
            }

            /// <summary>
            /// partBytes is the part file's length at planning time, from 1 up to the file's size.
            /// plan counts it as carried and the rest as still to download.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(FileStep.ResumeDebugView))]
            public class Resume : FileStep
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly long _partBytes;

                [DebuggerNonUserCode()]
                internal Resume(long _partBytes)
                    : base(2)
                {
                    this._partBytes = _partBytes;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode()]
                public long partBytes { [DebuggerNonUserCode()] get { return _partBytes; } }
            }

            /// <summary>
            /// path is a manifest path, relative to the build, not a disk path. install turns it
            /// into a place in staging when it makes the link.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(FileStep.SameAsDebugView))]
            public class SameAs : FileStep
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _path;

                [DebuggerNonUserCode()]
                internal SameAs(string _path)
                    : base(4)
                {
                    this._path = _path;
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                [DebuggerNonUserCode()]
                public string path { [DebuggerNonUserCode()] get { return _path; } }
            }

            /// <summary>
            /// This debugger view shows only source; the other two debug views below do the same
            /// for their own case's field.
            /// </summary>
            [SpecialName()]
            internal class LinkFromDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal LinkFrom _obj;

                [DebuggerNonUserCode()]
                public LinkFromDebugView(LinkFrom obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode()]
                public string source { [DebuggerNonUserCode()] get { return _obj._source; } }
            }

            [SpecialName()]
            internal class ResumeDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Resume _obj;

                [DebuggerNonUserCode()]
                public ResumeDebugView(Resume obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode()]
                public long partBytes { [DebuggerNonUserCode()] get { return _obj._partBytes; } }
            }

            [SpecialName()]
            internal class SameAsDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal SameAs _obj;

                [DebuggerNonUserCode()]
                public SameAsDebugView(SameAs obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                [DebuggerNonUserCode()]
                public string path { [DebuggerNonUserCode()] get { return _obj._path; } }
            }

            /// <summary>
            /// _tag picks the case, and the subclass instances carry each case's data.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Staged and Fetch have no data, so every use shares these two instances.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly FileStep _unique_Staged = new FileStep(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly FileStep _unique_Fetch = new FileStep(3);

            [DebuggerNonUserCode()]
            internal FileStep(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static FileStep Staged { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return _unique_Staged; } }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsStaged { [DebuggerNonUserCode()] get { return Tag == 0; } }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode()]
            public static FileStep NewLinkFrom(string _source)
            {
                return new FileStep.LinkFrom(_source);
            }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsLinkFrom { [DebuggerNonUserCode()] get { return Tag == 1; } }

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode()]
            public static FileStep NewResume(long _partBytes)
            {
                return new FileStep.Resume(_partBytes);
            }

            /// <summary>
            /// Tag = 2
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsResume { [DebuggerNonUserCode()] get { return Tag == 2; } }

            /// <summary>
            /// Tag = 3
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static FileStep Fetch { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 3)] get { return _unique_Fetch; } }

            /// <summary>
            /// Tag = 3
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFetch { [DebuggerNonUserCode()] get { return Tag == 3; } }

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            [DebuggerNonUserCode()]
            public static FileStep NewSameAs(string _path)
            {
                return new FileStep.SameAs(_path);
            }

            /// <summary>
            /// Tag = 4
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsSameAs { [DebuggerNonUserCode()] get { return Tag == 4; } }

            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag { [DebuggerNonUserCode()] get { return _tag; } }

            [SpecialName()]
            [DebuggerNonUserCode()]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FileStep, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FileStep, string>, Unit, string, string, FileStep>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by tag first, so Staged &lt; LinkFrom &lt; Resume &lt; Fetch &lt; SameAs.
            /// Within a case it orders by the case's data: ordinal string order for source and
            /// path, numeric order for partBytes. Staged against Staged, or Fetch against Fetch,
            /// gives 0.
            /// </summary>
            public int CompareTo(FileStep obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            switch (Tag)
                            {
                                default:
                                    return 0;
                                case 1:
                                    {
                                        LinkFrom linkFrom = (LinkFrom)this;
                                        LinkFrom linkFrom2 = (LinkFrom)obj;
                                        return string.CompareOrdinal(linkFrom._source, linkFrom2._source);
                                    }
                                case 2:
                                    {
                                        Resume resume = (Resume)this;
                                        Resume resume2 = (Resume)obj;
                                        long partBytes = resume._partBytes;
                                        long partBytes2 = resume2._partBytes;
                                        return (partBytes > partBytes2) ? 1 : ((partBytes < partBytes2) ? (-1) : 0);
                                    }
                                case 4:
                                    {
                                        SameAs sameAs = (SameAs)this;
                                        SameAs sameAs2 = (SameAs)obj;
                                        return string.CompareOrdinal(sameAs._path, sameAs2._path);
                                    }
                            }
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((FileStep)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                FileStep fileStep = (FileStep)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = fileStep._tag;
                        if (tag == tag2)
                        {
                            switch (Tag)
                            {
                                default:
                                    return 0;
                                case 1:
                                    {
                                        LinkFrom linkFrom = (LinkFrom)this;
                                        LinkFrom linkFrom3 = (LinkFrom)fileStep;
                                        return string.CompareOrdinal(linkFrom._source, linkFrom3._source);
                                    }
                                case 2:
                                    {
                                        Resume resume = (Resume)this;
                                        Resume resume3 = (Resume)fileStep;
                                        long partBytes = resume._partBytes;
                                        long partBytes2 = resume3._partBytes;
                                        return (partBytes > partBytes2) ? 1 : ((partBytes < partBytes2) ? (-1) : 0);
                                    }
                                case 4:
                                    {
                                        SameAs sameAs = (SameAs)this;
                                        SameAs sameAs3 = (SameAs)fileStep;
                                        return string.CompareOrdinal(sameAs._path, sameAs3._path);
                                    }
                            }
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Staged and Fetch hash to their tags, 0 and 3. The cases with data start from their
            /// tag and fold in one value: the string's hash (0 for a null string) or the two halves
            /// of partBytes XORed.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    switch (Tag)
                    {
                        default:
                            return _tag;
                        case 1:
                            {
                                LinkFrom linkFrom = (LinkFrom)this;
                                num = 1;
                                int num6 = -1640531527;
                                string source = linkFrom._source;
                                int num7 = (source != null) ? source.GetHashCode() : 0;
                                num = num6 + (num7 + ((num << 6) + (num >> 2)));
                                return num;
                            }
                        case 2:
                            {
                                Resume resume = (Resume)this;
                                num = 2;
                                int num2 = -1640531527;
                                long partBytes = resume._partBytes;
                                int num3 = (int)partBytes ^ (int)(partBytes >> 32);
                                num = num2 + (num3 + ((num << 6) + (num >> 2)));
                                return num;
                            }
                        case 4:
                            {
                                SameAs sameAs = (SameAs)this;
                                num = 4;
                                int num4 = -1640531527;
                                string path = sameAs._path;
                                int num5 = (path != null) ? path.GetHashCode() : 0;
                                num = num4 + (num5 + ((num << 6) + (num >> 2)));
                                return num;
                            }
                    }
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two steps are equal only with the same tag and, for the cases with data, the same
            /// source, partBytes or path. Strings compare ordinally, and two nulls are equal.
            /// </summary>
            public bool Equals(FileStep obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            switch (Tag)
                            {
                                default:
                                    return true;
                                case 1:
                                    {
                                        LinkFrom linkFrom = (LinkFrom)this;
                                        LinkFrom linkFrom2 = (LinkFrom)obj;
                                        return string.Equals(linkFrom._source, linkFrom2._source);
                                    }
                                case 2:
                                    {
                                        Resume resume = (Resume)this;
                                        Resume resume2 = (Resume)obj;
                                        return resume._partBytes == resume2._partBytes;
                                    }
                                case 4:
                                    {
                                        SameAs sameAs = (SameAs)this;
                                        SameAs sameAs2 = (SameAs)obj;
                                        return string.Equals(sameAs._path, sameAs2._path);
                                    }
                            }
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is FileStep obj2 && Equals(obj2, comp);
            }

            public bool Equals(FileStep obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = _tag;
                        int tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            switch (Tag)
                            {
                                default:
                                    return true;
                                case 1:
                                    {
                                        LinkFrom linkFrom = (LinkFrom)this;
                                        LinkFrom linkFrom2 = (LinkFrom)obj;
                                        return string.Equals(linkFrom._source, linkFrom2._source);
                                    }
                                case 2:
                                    {
                                        Resume resume = (Resume)this;
                                        Resume resume2 = (Resume)obj;
                                        return resume._partBytes == resume2._partBytes;
                                    }
                                case 4:
                                    {
                                        SameAs sameAs = (SameAs)this;
                                        SameAs sameAs2 = (SameAs)obj;
                                        return string.Equals(sameAs._path, sameAs2._path);
                                    }
                            }
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is FileStep obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// One manifest file paired with the step chosen for it. install walks these in manifest
        /// order, both to pick the files to fetch and to make the links.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class PlannedFile : IEquatable<PlannedFile>, IStructuralEquatable, IComparable<PlannedFile>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ManifestFile manifestFile;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FileStep fileStep;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public ManifestFile File { [DebuggerNonUserCode()] get { return manifestFile; } }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FileStep Step { [DebuggerNonUserCode()] get { return fileStep; } }

            public PlannedFile(ManifestFile file, FileStep step)
            {
                manifestFile = file;
                fileStep = step;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PlannedFile, string>, Unit, string, string, PlannedFile>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by the manifest file first, then by step under the generic comparer.
            /// </summary>
            public int CompareTo(PlannedFile obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.manifestFile.CompareTo(obj.manifestFile);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return fileStep.CompareTo(obj.fileStep, LanguagePrimitives.GenericComparer);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((PlannedFile)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                PlannedFile plannedFile = (PlannedFile)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.manifestFile.CompareTo(plannedFile.manifestFile, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return fileStep.CompareTo(plannedFile.fileStep, comp);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    // Folds the step in first and the file last, each with the same shift-and-add
                    // step Progress uses.
                    int num = 0;
                    num = -1640531527 + (fileStep.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (manifestFile.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(PlannedFile obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        ManifestFile manifestFile1 = manifestFile;
                        ManifestFile obj2 = obj.manifestFile;
                        if (manifestFile1.Equals(obj2, comp))
                        {
                            FileStep fileStep1 = fileStep;
                            FileStep obj3 = obj.fileStep;
                            return fileStep1.Equals(obj3, comp);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is PlannedFile obj2 && Equals(obj2, comp);
            }

            public bool Equals(PlannedFile obj)
            {
                if (this != null)
                {
                    return obj != null && manifestFile.Equals(obj.manifestFile) && fileStep.Equals(obj.fileStep);
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is PlannedFile obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// What plan returns: one PlannedFile per manifest file, in the manifest's order, and the
        /// two byte totals that install builds its download progress from.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Plan : IEquatable<Plan>, IStructuralEquatable, IComparable<Plan>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpList<PlannedFile> files;

            /// <summary>
            /// downloadBytes holds the bytes still to come from mirrors: the Fetch sizes plus the
            /// missing tails of the Resume files.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long downloadBytes;

            /// <summary>
            /// carriedBytes holds the bytes already on disk and counted as done: the Staged sizes
            /// plus the Resume part lengths.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long carriedBytes;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpList<PlannedFile> Files { [DebuggerNonUserCode()] get { return files; } }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public long DownloadBytes { [DebuggerNonUserCode()] get { return downloadBytes; } }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public long CarriedBytes { [DebuggerNonUserCode()] get { return carriedBytes; } }

            public Plan(FSharpList<PlannedFile> files, long downloadBytes, long carriedBytes)
            {
                this.files = files;
                this.downloadBytes = downloadBytes;
                this.carriedBytes = carriedBytes;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Plan, string>, Unit, string, string, Plan>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Compares the file lists element by element, then downloadBytes, then carriedBytes.
            /// </summary>
            public int CompareTo(Plan obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.files.CompareTo(obj.files, LanguagePrimitives.GenericComparer);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        long num2 = downloadBytes;
                        long num3 = obj.downloadBytes;
                        int num4 = (num2 > num3) ? 1 : ((num2 < num3) ? (-1) : 0);
                        if (num4 < 0)
                        {
                            return num4;
                        }
                        if (num4 > 0)
                        {
                            return num4;
                        }
                        num2 = carriedBytes;
                        num3 = obj.carriedBytes;
                        return (num2 > num3) ? 1 : ((num2 < num3) ? (-1) : 0);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Plan)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Plan plan = (Plan)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.files.CompareTo(plan.files, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        long num2 = downloadBytes;
                        long num3 = plan.downloadBytes;
                        int num4 = (num2 > num3) ? 1 : ((num2 < num3) ? (-1) : 0);
                        if (num4 < 0)
                        {
                            return num4;
                        }
                        if (num4 > 0)
                        {
                            return num4;
                        }
                        num2 = carriedBytes;
                        num3 = plan.carriedBytes;
                        return (num2 > num3) ? 1 : ((num2 < num3) ? (-1) : 0);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    int num2 = -1640531527;
                    long num3 = carriedBytes;
                    int num4 = (int)num3 ^ (int)(num3 >> 32);
                    num = num2 + (num4 + ((num << 6) + (num >> 2)));
                    int num5 = -1640531527;
                    num3 = downloadBytes;
                    int num6 = (int)num3 ^ (int)(num3 >> 32);
                    num = num5 + (num6 + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (files.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Plan obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        FSharpList<PlannedFile> fSharpList = files;
                        FSharpList<PlannedFile> obj2 = obj.files;
                        return fSharpList.Equals(obj2, comp) && downloadBytes == obj.downloadBytes && carriedBytes == obj.carriedBytes;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Plan obj2 && Equals(obj2, comp);
            }

            public bool Equals(Plan obj)
            {
                if (this != null)
                {
                    return obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(files, obj.files) && downloadBytes == obj.downloadBytes && carriedBytes == obj.carriedBytes;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Plan obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// The per-file step choice that plan maps over the manifest. The checks run in a fixed
        /// order and stop at the first that applies: staged copy, earlier file with the same
        /// content, identical file in another build, part file, and otherwise Fetch. Each callback
        /// can hash or delete files, so a later check runs only for files the earlier ones did not
        /// settle.
        /// </summary>
        [Serializable]
        internal sealed class FilePlanner : FSharpFunc<ManifestFile, PlannedFile>
        {
            public FSharpFunc<ManifestFile, bool> isStaged;

            public FSharpFunc<ManifestFile, FSharpOption<string>> localSource;

            public FSharpFunc<ManifestFile, FSharpOption<long>> partBytes;

            /// <summary>
            /// firstOfContent is shared with plan and filled here as the list is walked.
            /// </summary>
            public Dictionary<ValueTuple<string, long>, string> firstOfContent;

            [DebuggerNonUserCode()]
            internal FilePlanner(FSharpFunc<ManifestFile, bool> isStaged, FSharpFunc<ManifestFile, FSharpOption<string>> localSource, FSharpFunc<ManifestFile, FSharpOption<long>> partBytes, Dictionary<ValueTuple<string, long>, string> firstOfContent)
            {
                this.isStaged = isStaged;
                this.localSource = localSource;
                this.partBytes = partBytes;
                this.firstOfContent = firstOfContent;
            }

            public override PlannedFile Invoke(ManifestFile f)
            {
                // Content identity is the pair (SHA-256, size). Two files with the same pair are
                // taken to hold the same bytes.
                ValueTuple<string, long> content = new ValueTuple<string, long>(f.Sha256, f.Size);
                FileStep fileStep;
                // Staged is tested before SameAs, so a duplicate whose own staged copy matches
                // stays Staged instead of becoming a link.
                if (isStaged.Invoke(f))
                {
                    fileStep = FileStep.Staged;
                }
                else if (firstOfContent.TryGetValue(content, out string firstPath))
                {
                    // An earlier file in the list has this content, and linking to it avoids both
                    // hashing other builds' files and a second download. Example: a.dat and b.dat
                    // share content and a.dat comes first as Fetch, so b.dat becomes SameAs a.dat.
                    fileStep = FileStep.NewSameAs(firstPath);
                }
                else
                {
                    // This is reached only for the first file of each content that has no staged
                    // copy. LocalSourceFinder hashes candidates until one matches.
                    FSharpOption<string> local = localSource.Invoke(f);
                    if (local != null)
                    {
                        fileStep = FileStep.NewLinkFrom(local.Value);
                    }
                    else
                    {
                        // A part file is considered only when no other build has the content,
                        // since a link costs no download at all.
                        FSharpOption<long> part = partBytes.Invoke(f);
                        if (part != null)
                        {
                            fileStep = FileStep.NewResume(part.Value);
                        }
                        else
                        {
                            fileStep = FileStep.Fetch;
                        }
                    }
                }
                // The path is recorded after the step is chosen, whatever that step is. The first
                // file of a content is therefore the one later duplicates link to.
                if (!firstOfContent.ContainsKey(content))
                {
                    firstOfContent[content] = f.Path;
                }
                return new PlannedFile(f, fileStep);
            }
        }

        /// <summary>
        /// Adds each count of hashed bytes to the shared hashed[0] and reports the running total at
        /// ScanningLocalFiles against toHash. The addition is not atomic; plan runs its callbacks
        /// one file at a time.
        /// </summary>
        [Serializable]
        internal sealed class HashProgressReporter : FSharpFunc<long, Unit>
        {
            public FSharpFunc<Progress, Unit> report;

            public long toHash;

            public long[] hashed;

            [DebuggerNonUserCode()]
            internal HashProgressReporter(FSharpFunc<Progress, Unit> report, long toHash, long[] hashed)
            {
                this.report = report;
                this.toHash = toHash;
                this.hashed = hashed;
            }

            public override Unit Invoke(long n)
            {
                hashed[0] = hashed[0] + n;
                return report.Invoke(new Progress(Stage.ScanningLocalFiles, hashed[0], toHash, 0L, FSharpList<MirrorEntry>.Empty));
            }
        }

        /// <summary>
        /// Decides Staged for plan: a copy in staging counts only if it has the manifest's size and
        /// hash. A copy that exists but does not match is deleted, so the later steps start from an
        /// empty place.
        /// </summary>
        [Serializable]
        internal sealed class StagedFileCheck : FSharpFunc<ManifestFile, bool>
        {
            public FSharpFunc<Progress, Unit> report;

            public CancellationToken ct;

            public string staging;

            public long toHash;

            public long[] hashed;

            [DebuggerNonUserCode()]
            internal StagedFileCheck(FSharpFunc<Progress, Unit> report, CancellationToken ct, string staging, long toHash, long[] hashed)
            {
                this.report = report;
                this.ct = ct;
                this.staging = staging;
                this.toHash = toHash;
                this.hashed = hashed;
            }

            public override bool Invoke(ManifestFile f)
            {
                string staged;
                string path = f.Path;
                // The manifest path uses forward slashes, which become the platform's separator
                // before it is joined to the staging folder.
                staged = Path.Combine(staging, path.Replace('/', Path.DirectorySeparatorChar));
                // A file that does not exist is not staged and costs no hashing.
                if (!File.Exists(staged))
                {
                    return false;
                }
                if (Download.HashMatches(report, ct, toHash, hashed, staged, f))
                {
                    return true;
                }
                // A copy that does not match, or one HashMatches could not read, is removed here.
                // It is not left in place to be overwritten.
                Disk.deleteName(staged);
                return false;
            }
        }

        /// <summary>
        /// Looks up files in other builds with this file's content and returns the first path that
        /// exists and hashes to the manifest value, or None. A candidate that fails is passed over,
        /// not deleted, because it belongs to another build.
        /// </summary>
        [Serializable]
        internal sealed class LocalSourceFinder : FSharpFunc<ManifestFile, FSharpOption<string>>
        {
            public FSharpFunc<Progress, Unit> report;

            public CancellationToken ct;

            public Dictionary<ValueTuple<string, long>, List<string>> sources;

            public long toHash;

            public long[] hashed;

            [DebuggerNonUserCode()]
            internal LocalSourceFinder(FSharpFunc<Progress, Unit> report, CancellationToken ct, Dictionary<ValueTuple<string, long>, List<string>> sources, long toHash, long[] hashed)
            {
                this.report = report;
                this.ct = ct;
                this.sources = sources;
                this.toHash = toHash;
                this.hashed = hashed;
            }

            public override FSharpOption<string> Invoke(ManifestFile f)
            {
                // When there is no entry for the content, no other build has it, and None lets
                // plan go on to part files.
                if (sources.TryGetValue(new ValueTuple<string, long>(f.Sha256, f.Size), out List<string> candidates))
                {
                    // SeqModule.TryFind stops at the first match, so the remaining candidates are
                    // not hashed once one is found.
                    return SeqModule.TryFind(new Download.LocalSourceVerifier(report, ct, toHash, hashed, f), candidates);
                }
                return null;
            }
        }

        /// <summary>
        /// Checks one candidate path: it must exist and pass HashMatches for the file being
        /// planned. An unreadable candidate gives false.
        /// </summary>
        [Serializable]
        internal sealed class LocalSourceVerifier : FSharpFunc<string, bool>
        {
            public FSharpFunc<Progress, Unit> report;

            public CancellationToken ct;

            public long toHash;

            public long[] hashed;

            public ManifestFile f;

            [DebuggerNonUserCode()]
            internal LocalSourceVerifier(FSharpFunc<Progress, Unit> report, CancellationToken ct, long toHash, long[] hashed, ManifestFile f)
            {
                this.report = report;
                this.ct = ct;
                this.toHash = toHash;
                this.hashed = hashed;
                this.f = f;
            }

            public override bool Invoke(string candidate)
            {
                return File.Exists(candidate) && Download.HashMatches(report, ct, toHash, hashed, candidate, f);
            }
        }

        /// <summary>
        /// Finds part files in staging for plan's Resume step and removes those that cannot be
        /// continued.
        /// </summary>
        [Serializable]
        internal sealed class PartBytesLookup : FSharpFunc<ManifestFile, FSharpOption<long>>
        {
            public string staging;

            [DebuggerNonUserCode()]
            internal PartBytesLookup(string staging)
            {
                this.staging = staging;
            }

            /// <summary>
            /// Returns the size of a usable part file for f, or None. Any Resume built from this
            /// holds a length from 1 up to f.Size.
            /// </summary>
            public override FSharpOption<long> Invoke(ManifestFile f)
            {
                string part;
                string path = f.Path;
                // The part name is built here as the staged path plus .part, the same name partOf
                // gives.
                part = Path.Combine(staging, path.Replace('/', Path.DirectorySeparatorChar)) + ".part";
                if (!File.Exists(part))
                {
                    return null;
                }
                // A part with more than one link shares its data with another file, and writing
                // into it would change that file as well. Only this name is removed, and the file
                // is fetched anew.
                if (Disk.linkCount(part) > 1)
                {
                    Disk.deleteName(part);
                    return null;
                }
                long length = new FileInfo(part).Length;
                // A part longer than the manifest size cannot be a prefix of the file and is
                // deleted. Example: with Size 100, a 120-byte part is deleted, None is returned,
                // and the file is planned as Fetch.
                if (length > f.Size)
                {
                    File.Delete(part);
                    return null;
                }
                // An empty part gives None, so the file is planned as Fetch. The empty file stays,
                // and attempt opens it as its part anyway.
                if (length == 0L)
                {
                    return null;
                }
                // A part of exactly f.Size is returned too. attempt then only hashes it and moves
                // it into place.
                return FSharpOption<long>.Some(length);
            }
        }

        /// <summary>
        /// What one download attempt came to.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        internal abstract class Attempt : IEquatable<Attempt>, IStructuralEquatable, IComparable<Attempt>, IComparable, IStructuralComparable
        {
            internal static class Tags
            {
                /// <summary>
                /// TAG for <see cref="Attempt.Fetched"/>
                /// </summary>
                public const int Fetched = 0;

                /// <summary>
                /// TAG for <see cref="Attempt.Busy"/>
                /// </summary>
                public const int Busy = 1;

                /// <summary>
                /// TAG for <see cref="Attempt.Failed"/>
                /// </summary>
                public const int Failed = 2;
            }

            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Attempt.FetchedDebugView))]
            internal class _Fetched : Attempt
            {
                [DebuggerNonUserCode()]
                internal _Fetched()
                {
                }
            }

            /// <summary>
            /// The mirror answered 429 or 503. error is the HTTP error built for that answer.
            /// retryAfter is the Retry-After hint as a span, or None when the header was missing or
            /// held neither form.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Attempt.BusyDebugView))]
            internal class Busy : Attempt
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly UpdateError _error;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpOption<TimeSpan> _retryAfter;

                [DebuggerNonUserCode()]
                internal Busy(UpdateError _error, FSharpOption<TimeSpan> _retryAfter)
                    : base()
                {
                    this._error = _error;
                    this._retryAfter = _retryAfter;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode()]
                internal UpdateError error { [DebuggerNonUserCode()] get { return _error; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [DebuggerNonUserCode()]
                internal FSharpOption<TimeSpan> retryAfter { [DebuggerNonUserCode()] get { return _retryAfter; } }
            }

            /// <summary>
            /// Any other failure. transfer drops the mirror with this error.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Attempt.FailedDebugView))]
            internal class Failed : Attempt
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly UpdateError item;

                [DebuggerNonUserCode()]
                internal Failed(UpdateError item)
                    : base()
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode()]
                internal UpdateError Item { [DebuggerNonUserCode()] get { return item; } }
            }

            [SpecialName()]
            internal class FetchedDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _Fetched _obj;

                [DebuggerNonUserCode()]
                public FetchedDebugView(_Fetched obj)
                {
                    _obj = obj;
                }
            }

            [SpecialName()]
            internal class BusyDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Busy _obj;

                [DebuggerNonUserCode()]
                public BusyDebugView(Busy obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode()]
                public UpdateError error { [DebuggerNonUserCode()] get { return _obj._error; } }

                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [DebuggerNonUserCode()]
                public FSharpOption<TimeSpan> retryAfter { [DebuggerNonUserCode()] get { return _obj._retryAfter; } }
            }

            [SpecialName()]
            internal class FailedDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Failed _obj;

                [DebuggerNonUserCode()]
                public FailedDebugView(Failed obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode()]
                public UpdateError Item { [DebuggerNonUserCode()] get { return _obj.item; } }
            }

            /// <summary>
            /// Fetched has no data, so one instance serves every success.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Attempt _unique_Fetched = new _Fetched();

            [DebuggerNonUserCode()]
            internal Attempt()
            {
            }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static Attempt Fetched { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return _unique_Fetched; } }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsFetched { [DebuggerNonUserCode()] get { return this is _Fetched; } }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode()]
            internal static Attempt NewBusy(UpdateError _error, FSharpOption<TimeSpan> _retryAfter)
            {
                return new Attempt.Busy(_error, _retryAfter);
            }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsBusy { [DebuggerNonUserCode()] get { return this is Busy; } }

            /// <summary>
            /// Tag = 2
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode()]
            internal static Attempt NewFailed(UpdateError item)
            {
                return new Attempt.Failed(item);
            }

            /// <summary>
            /// Tag = 2
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsFailed { [DebuggerNonUserCode()] get { return this is Failed; } }

            /// <summary>
            /// The tag comes from the subclass type: Failed is 2, Busy is 1, and anything else,
            /// which is Fetched, is 0.
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int Tag { [DebuggerNonUserCode()] get { return (!(this is Failed)) ? ((this is Busy) ? 1 : 0) : 2; } }

            [SpecialName()]
            [DebuggerNonUserCode()]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Attempt, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Attempt, string>, Unit, string, string, Attempt>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders Fetched before Busy before Failed. Two Busy values compare by error, then
            /// hint; two Failed values compare by error.
            /// </summary>
            public int CompareTo(Attempt obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is Failed)) ? ((!(this is Busy)) ? 0 : 1) : 2;
                        int num2 = (!(obj is Failed)) ? ((!(obj is Busy)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            if (this is Busy busy)
                            {
                                Busy busy2 = (Busy)obj;
                                int num3 = busy._error.CompareTo(busy2._error);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                if (num3 > 0)
                                {
                                    return num3;
                                }
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, busy._retryAfter, busy2._retryAfter);
                            }
                            if (this is Failed failed)
                            {
                                Failed failed2 = (Failed)obj;
                                return failed.item.CompareTo(failed2.item);
                            }
                            return 0;
                        }
                        return num - num2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Attempt)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Attempt attempt = (Attempt)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is Failed)) ? ((!(this is Busy)) ? 0 : 1) : 2;
                        int num2 = (!(attempt is Failed)) ? ((!(attempt is Busy)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            if (this is Busy busy)
                            {
                                Busy busy2 = (Busy)attempt;
                                int num3 = busy._error.CompareTo(busy2._error, comp);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                if (num3 > 0)
                                {
                                    return num3;
                                }
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, busy._retryAfter, busy2._retryAfter);
                            }
                            if (this is Failed failed)
                            {
                                Failed failed2 = (Failed)attempt;
                                return failed.item.CompareTo(failed2.item, comp);
                            }
                            return 0;
                        }
                        return num - num2;
                    }
                    return 1;
                }
                if (attempt != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    Attempt attempt = this;
                    if (attempt is Busy busy2)
                    {
                        num = 1;
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, busy2._retryAfter) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (busy2._error.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    if (attempt is Failed failed2)
                    {
                        num = 2;
                        num = -1640531527 + (failed2.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    return (!(attempt is Failed)) ? ((!(attempt is Busy)) ? 0 : 1) : 2;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            internal bool Equals(Attempt obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is Failed)) ? ((!(this is Busy)) ? 0 : 1) : 2;
                        int num2 = (!(obj is Failed)) ? ((!(obj is Busy)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            Attempt attempt = this;
                            if (!(attempt is Busy busy))
                            {
                                if (!(attempt is Failed failed))
                                {
                                    return true;
                                }
                                Failed failed2 = (Failed)obj;
                                UpdateError updateError = failed.item;
                                UpdateError obj3 = failed2.item;
                                return updateError.Equals(obj3, comp);
                            }
                            Busy busy2 = (Busy)obj;
                            UpdateError updateError2 = busy._error;
                            UpdateError obj2 = busy2._error;
                            if (updateError2.Equals(obj2, comp))
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, busy._retryAfter, busy2._retryAfter);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Attempt obj2 && Equals(obj2, comp);
            }

            public bool Equals(Attempt obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is Failed)) ? ((!(this is Busy)) ? 0 : 1) : 2;
                        int num2 = (!(obj is Failed)) ? ((!(obj is Busy)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            Attempt attempt = this;
                            if (!(attempt is Busy busy))
                            {
                                if (attempt is Failed failed)
                                {
                                    Failed failed2 = (Failed)obj;
                                    return failed.item.Equals(failed2.item);
                                }
                                return true;
                            }
                            Busy busy2 = (Busy)obj;
                            if (busy._error.Equals(busy2._error))
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(busy._retryAfter, busy2._retryAfter);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Attempt obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// Judges the status of the HTTP response for one attempt, with url, progress callback,
        /// stream, hash and counts shared with attempt and ChunkWriter. On a 200 answer to a
        /// resumed part, it resets that shared state so the whole body is written from the start.
        /// </summary>
        [Serializable]
        internal sealed class ResponseHandler : FSharpFunc<HttpResponseMessage, FSharpResult<Unit, UpdateError>>
        {
            public string url;

            public FSharpFunc<long, Unit> onBytes;

            public FileStream stream;

            public FSharpRef<HashAlgorithm> hash;

            public FSharpRef<long> written;

            public FSharpRef<FSharpOption<FSharpOption<TimeSpan>>> busy;

            [DebuggerNonUserCode()]
            internal ResponseHandler(string url, FSharpFunc<long, Unit> onBytes, FileStream stream, FSharpRef<HashAlgorithm> hash, FSharpRef<long> written, FSharpRef<FSharpOption<FSharpOption<TimeSpan>>> busy)
            {
                this.url = url;
                this.onBytes = onBytes;
                this.stream = stream;
                this.hash = hash;
                this.written = written;
                this.busy = busy;
            }

            public override FSharpResult<Unit, UpdateError> Invoke(HttpResponseMessage response)
            {
                // Content-Range is read from the content headers and is null when the server sent
                // none.
                ContentRangeHeaderValue contentRange = response.Content.Headers.ContentRange;
                HttpStatusCode statusCode = response.StatusCode;
                switch (statusCode)
                {
                    case HttpStatusCode.PartialContent:
                        // A 206 is accepted only for a resumed part, and only when the range
                        // starts exactly at the bytes already held. Example: with 40 bytes in the
                        // part, Content-Range from 40 gives Ok; from 0, or with no Content-Range,
                        // it falls through to the HTTP 206 error.
                        if (written.contents > 0L && contentRange != null && contentRange.From == written.contents)
                        {
                            return FSharpResult<Unit, UpdateError>.NewOk(null);
                        }
                        break;
                    case HttpStatusCode.OK:
                        // A 200 carries the whole file, so any bytes held are dropped: they are
                        // taken back from progress, the part is truncated, a fresh hash is begun,
                        // and written is set to 0. With nothing held, there is nothing to undo.
                        if (written.contents > 0L)
                        {
                            onBytes.Invoke(-written.contents);
                            stream.SetLength(0L);
                            hash.contents.Dispose();
                            hash.contents = new SHA256Cng();
                            written.contents = 0L;
                        }
                        return FSharpResult<Unit, UpdateError>.NewOk(null);
                    case HttpStatusCode.NotFound:
                    case HttpStatusCode.Gone:
                        // 404 and 410 give a Missing error, not a busy one, so transfer drops the
                        // mirror.
                        return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewMissing(url));
                    case (HttpStatusCode)429:
                    // 429 and 503 mark the attempt busy. The error built below is still the
                    // result, and attempt turns it into Busy because busy is set.
                    case HttpStatusCode.ServiceUnavailable:
                        {
                            RetryConditionHeaderValue retryAfter = response.Headers.RetryAfter;
                            FSharpOption<TimeSpan> hint;
                            if (retryAfter == null)
                            {
                                hint = null;
                            }
                            else
                            {
                                // Retry-After may be a number of seconds, read as Delta, or a
                                // date. A date becomes the span from now and is negative when it
                                // has passed; MirrorPool.Busy raises a negative pause to zero.
                                TimeSpan? delta = retryAfter.Delta;
                                if (delta.HasValue)
                                {
                                    hint = FSharpOption<TimeSpan>.Some(delta.Value);
                                }
                                else
                                {
                                    DateTimeOffset? date = retryAfter.Date;
                                    if (date.HasValue)
                                    {
                                        hint = FSharpOption<TimeSpan>.Some(date.Value - DateTimeOffset.UtcNow);
                                    }
                                    else
                                    {
                                        hint = null;
                                    }
                                }
                            }
                            busy.contents = FSharpOption<FSharpOption<TimeSpan>>.Some(hint);
                            break;
                        }
                }
                // Every status not accepted above ends here as a Network error naming the URL and
                // the numeric code, for example the URL followed by : HTTP 500.
                FSharpFunc<string, FSharpFunc<int, string>> format = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("%s: HTTP %d"));
                FSharpFunc<int, string> withUrl = format.Invoke(url);
                return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewNetwork(withUrl.Invoke((int)statusCode)));
            }
        }

        /// <summary>
        /// Writes one body chunk of n bytes to the part and feeds it to the hash, keeping written
        /// and the progress count in step with the file.
        /// </summary>
        [Serializable]
        internal sealed class ChunkWriter : OptimizedClosures.FSharpFunc<byte[], int, FSharpResult<Unit, UpdateError>>
        {
            public string url;

            public ManifestFile f;

            public FSharpFunc<long, Unit> onBytes;

            public string part;

            public FileStream stream;

            public FSharpRef<HashAlgorithm> hash;

            public FSharpRef<long> written;

            [DebuggerNonUserCode()]
            internal ChunkWriter(string url, ManifestFile f, FSharpFunc<long, Unit> onBytes, string part, FileStream stream, FSharpRef<HashAlgorithm> hash, FSharpRef<long> written)
            {
                this.url = url;
                this.f = f;
                this.onBytes = onBytes;
                this.part = part;
                this.stream = stream;
                this.hash = hash;
                this.written = written;
            }

            public override FSharpResult<Unit, UpdateError> Invoke(byte[] buffer, int n)
            {
                // The size check runs before anything is written, so a body larger than the
                // manifest never grows the part file past f.Size. With Size at 100 and 90
                // written, a chunk of 20 is refused whole, and the 90 bytes and the hash stay as
                // they were.
                if (written.contents + n > f.Size)
                {
                    return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewFormat(ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%s is larger than the manifest says")).Invoke(url)));
                }
                FSharpResult<Unit, UpdateError> result;
                try
                {
                    // The write comes first. If it throws, the hash, written and the progress
                    // count are all left without this chunk.
                    stream.Write(buffer, 0, n);
                    hash.contents.TransformBlock(buffer, 0, n, null, 0);
                    written.contents = written.contents + n;
                    // Progress goes up by n only after the bytes are on disk and in the hash.
                    onBytes.Invoke(n);
                    result = FSharpResult<Unit, UpdateError>.NewOk(null);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // A disk failure becomes a Disk error naming the part file. It is not a Format
                    // error, so attempt keeps the part.
                    FSharpFunc<string, string> withPart = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s: %s")).Invoke(part);
                    string message = ex.Message;
                    result = FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewDisk(withPart.Invoke(message)));
                }
                return result;
            }
        }

        /// <summary>
        /// What MirrorPool.Next offers: Take a mirror now, WaitFor a span before asking again, or
        /// NoneLeft with the last drop's error.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        internal abstract class Turn : IEquatable<Turn>, IStructuralEquatable, IComparable<Turn>, IComparable, IStructuralComparable
        {
            internal static class Tags
            {
                /// <summary>
                /// TAG for <see cref="Turn.Take"/>
                /// </summary>
                public const int Take = 0;

                /// <summary>
                /// TAG for <see cref="Turn.WaitFor"/>
                /// </summary>
                public const int WaitFor = 1;

                /// <summary>
                /// TAG for <see cref="Turn.NoneLeft"/>
                /// </summary>
                public const int NoneLeft = 2;
            }

            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Turn.TakeDebugView))]
            internal class Take : Turn
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly MirrorEntry item;

                [DebuggerNonUserCode()]
                internal Take(MirrorEntry item)
                    : base()
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode()]
                internal MirrorEntry Item { [DebuggerNonUserCode()] get { return item; } }
            }

            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Turn.WaitForDebugView))]
            internal class WaitFor : Turn
            {
                /// <summary>
                /// The span until the soonest busy deadline. It is positive, because only mirrors
                /// whose deadline is after now are measured.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly TimeSpan item;

                [DebuggerNonUserCode()]
                internal WaitFor(TimeSpan item)
                    : base()
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode()]
                internal TimeSpan Item { [DebuggerNonUserCode()] get { return item; } }
            }

            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Turn.NoneLeftDebugView))]
            internal class NoneLeft : Turn
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly UpdateError item;

                [DebuggerNonUserCode()]
                internal NoneLeft(UpdateError item)
                    : base()
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode()]
                internal UpdateError Item { [DebuggerNonUserCode()] get { return item; } }
            }

            [SpecialName()]
            internal class TakeDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Take _obj;

                [DebuggerNonUserCode()]
                public TakeDebugView(Take obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode()]
                public MirrorEntry Item { [DebuggerNonUserCode()] get { return _obj.item; } }
            }

            [SpecialName()]
            internal class WaitForDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal WaitFor _obj;

                [DebuggerNonUserCode()]
                public WaitForDebugView(WaitFor obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode()]
                public TimeSpan Item { [DebuggerNonUserCode()] get { return _obj.item; } }
            }

            [SpecialName()]
            internal class NoneLeftDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal NoneLeft _obj;

                [DebuggerNonUserCode()]
                public NoneLeftDebugView(NoneLeft obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode()]
                public UpdateError Item { [DebuggerNonUserCode()] get { return _obj.item; } }
            }

            [DebuggerNonUserCode()]
            internal Turn()
            {
            }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode()]
            internal static Turn NewTake(MirrorEntry item)
            {
                return new Turn.Take(item);
            }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsTake { [DebuggerNonUserCode()] get { return this is Take; } }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode()]
            internal static Turn NewWaitFor(TimeSpan item)
            {
                return new Turn.WaitFor(item);
            }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsWaitFor { [DebuggerNonUserCode()] get { return this is WaitFor; } }

            /// <summary>
            /// Tag = 2
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode()]
            internal static Turn NewNoneLeft(UpdateError item)
            {
                return new Turn.NoneLeft(item);
            }

            /// <summary>
            /// Tag = 2
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsNoneLeft { [DebuggerNonUserCode()] get { return this is NoneLeft; } }

            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int Tag { [DebuggerNonUserCode()] get { return (!(this is NoneLeft)) ? ((!(this is WaitFor)) ? 0 : 1) : 2; } }

            [SpecialName()]
            [DebuggerNonUserCode()]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Turn, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Turn, string>, Unit, string, string, Turn>("%+A")).Invoke(this);
            }

            public int CompareTo(Turn obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is NoneLeft)) ? ((!(this is WaitFor)) ? 0 : 1) : 2;
                        int num2 = (!(obj is NoneLeft)) ? ((!(obj is WaitFor)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            if (this is WaitFor waitFor)
                            {
                                WaitFor waitFor2 = (WaitFor)obj;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, waitFor.item, waitFor2.item);
                            }
                            if (this is NoneLeft noneLeft)
                            {
                                NoneLeft noneLeft2 = (NoneLeft)obj;
                                return noneLeft.item.CompareTo(noneLeft2.item);
                            }
                            Take take = (Take)this;
                            Take take2 = (Take)obj;
                            return take.item.CompareTo(take2.item);
                        }
                        return num - num2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Turn)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Turn turn = (Turn)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is NoneLeft)) ? ((!(this is WaitFor)) ? 0 : 1) : 2;
                        int num2 = (!(turn is NoneLeft)) ? ((!(turn is WaitFor)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            if (this is WaitFor waitFor)
                            {
                                WaitFor waitFor2 = (WaitFor)turn;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, waitFor.item, waitFor2.item);
                            }
                            if (this is NoneLeft noneLeft)
                            {
                                NoneLeft noneLeft2 = (NoneLeft)turn;
                                return noneLeft.item.CompareTo(noneLeft2.item, comp);
                            }
                            Take take = (Take)this;
                            Take take2 = (Take)turn;
                            return take.item.CompareTo(take2.item, comp);
                        }
                        return num - num2;
                    }
                    return 1;
                }
                if (turn != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    if (this is WaitFor waitFor)
                    {
                        num = 1;
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, waitFor.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    if (this is NoneLeft noneLeft)
                    {
                        num = 2;
                        num = -1640531527 + (noneLeft.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    Take take = (Take)this;
                    num = 0;
                    num = -1640531527 + (take.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            internal bool Equals(Turn obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is NoneLeft)) ? ((!(this is WaitFor)) ? 0 : 1) : 2;
                        int num2 = (!(obj is NoneLeft)) ? ((!(obj is WaitFor)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            if (this is WaitFor waitFor)
                            {
                                WaitFor waitFor2 = (WaitFor)obj;
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, waitFor.item, waitFor2.item);
                            }
                            if (this is NoneLeft noneLeft)
                            {
                                NoneLeft noneLeft2 = (NoneLeft)obj;
                                UpdateError updateError = noneLeft.item;
                                UpdateError obj3 = noneLeft2.item;
                                return updateError.Equals(obj3, comp);
                            }
                            Take take = (Take)this;
                            Take take2 = (Take)obj;
                            MirrorEntry mirrorEntry = take.item;
                            MirrorEntry obj2 = take2.item;
                            return mirrorEntry.Equals(obj2, comp);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Turn obj2 && Equals(obj2, comp);
            }

            public bool Equals(Turn obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is NoneLeft)) ? ((!(this is WaitFor)) ? 0 : 1) : 2;
                        int num2 = (!(obj is NoneLeft)) ? ((!(obj is WaitFor)) ? 0 : 1) : 2;
                        if (num == num2)
                        {
                            if (this is WaitFor waitFor)
                            {
                                WaitFor waitFor2 = (WaitFor)obj;
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(waitFor.item, waitFor2.item);
                            }
                            if (this is NoneLeft noneLeft)
                            {
                                NoneLeft noneLeft2 = (NoneLeft)obj;
                                return noneLeft.item.Equals(noneLeft2.item);
                            }
                            Take take = (Take)this;
                            Take take2 = (Take)obj;
                            return take.item.Equals(take2.item);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Turn obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// Binds the pool and one instant for Next's scan.
        /// </summary>
        [Serializable]
        internal sealed class MirrorAvailabilityCheck : FSharpFunc<int, bool>
        {
            public MirrorPool pool;

            public DateTime now;

            [DebuggerNonUserCode()]
            internal MirrorAvailabilityCheck(MirrorPool pool, DateTime now)
            {
                this.pool = pool;
                this.now = now;
            }

            /// <summary>
            /// Checks the mirror at index i of pool.alive against one fixed now, so every mirror
            /// in a single scan is judged at the same instant. An index outside alive throws.
            /// </summary>
            public override bool Invoke(int i)
            {
                return Download.IsMirrorReady(pool, now, pool.alive[i]);
            }
        }

        /// <summary>
        /// Gives how long m stays busy from now. It reads busyUntil with no fallback, so it is
        /// called only when every alive mirror is busy and therefore has a deadline.
        /// </summary>
        [Serializable]
        internal sealed class MirrorWaitTime : FSharpFunc<MirrorEntry, TimeSpan>
        {
            public MirrorPool pool;

            public DateTime now;

            [DebuggerNonUserCode()]
            internal MirrorWaitTime(MirrorPool pool, DateTime now)
            {
                this.pool = pool;
                this.now = now;
            }

            public override TimeSpan Invoke(MirrorEntry m)
            {
                return pool.busyUntil[m.Url] - now;
            }
        }

        /// <summary>
        /// Keeps this attempt's own running total in got while passing each count, positive or
        /// negative, on to onBytes.
        /// </summary>
        [Serializable]
        internal sealed class ByteCounter : FSharpFunc<long, Unit>
        {
            public FSharpFunc<long, Unit> onBytes;

            public FSharpRef<long> got;

            [DebuggerNonUserCode()]
            internal ByteCounter(FSharpFunc<long, Unit> onBytes, FSharpRef<long> got)
            {
                this.onBytes = onBytes;
                this.got = got;
            }

            public override Unit Invoke(long n)
            {
                got.contents = got.contents + n;
                return onBytes.Invoke(n);
            }
        }

        /// <summary>
        /// What install ends with: Installed with the net bytes received in this run, or
        /// AlreadyInstalled when the channel already had the version at the check made under the
        /// lock.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Outcome : IEquatable<Outcome>, IStructuralEquatable, IComparable<Outcome>, IComparable, IStructuralComparable
        {
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Outcome.InstalledDebugView))]
            public class Installed : Outcome
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly long _downloadedBytes;

                [DebuggerNonUserCode()]
                internal Installed(long _downloadedBytes)
                {
                    this._downloadedBytes = _downloadedBytes;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode()]
                public long downloadedBytes { [DebuggerNonUserCode()] get { return _downloadedBytes; } }
            }

            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName()]
            [DebuggerTypeProxy(typeof(Outcome.AlreadyInstalledDebugView))]
            internal class _AlreadyInstalled : Outcome
            {
                [DebuggerNonUserCode()]
                internal _AlreadyInstalled()
                {
                }
            }

            [SpecialName()]
            internal class InstalledDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Installed _obj;

                [DebuggerNonUserCode()]
                public InstalledDebugView(Installed obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode()]
                public long downloadedBytes { [DebuggerNonUserCode()] get { return _obj._downloadedBytes; } }
            }

            [SpecialName()]
            internal class AlreadyInstalledDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _AlreadyInstalled _obj;

                [DebuggerNonUserCode()]
                public AlreadyInstalledDebugView(_AlreadyInstalled obj)
                {
                    _obj = obj;
                }
            }

            public static class Tags
            {
                /// <summary>
                /// TAG for <see cref="Outcome.Installed"/>
                /// </summary>
                public const int Installed = 0;

                /// <summary>
                /// TAG for <see cref="Outcome.AlreadyInstalled"/>
                /// </summary>
                public const int AlreadyInstalled = 1;
            }

            /// <summary>
            /// AlreadyInstalled has no data and is one shared instance.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Outcome _unique_AlreadyInstalled = new _AlreadyInstalled();

            [DebuggerNonUserCode()]
            internal Outcome()
            {
            }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode()]
            public static Outcome NewInstalled(long _downloadedBytes)
            {
                return new Outcome.Installed(_downloadedBytes);
            }

            /// <summary>
            /// Tag = 0
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsInstalled { [DebuggerNonUserCode()] get { return this is Installed; } }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Outcome AlreadyInstalled { [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.UnionCase, 1)] get { return _unique_AlreadyInstalled; } }

            /// <summary>
            /// Tag = 1
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsAlreadyInstalled { [DebuggerNonUserCode()] get { return this is _AlreadyInstalled; } }

            /// <summary>
            /// Installed is 0 and AlreadyInstalled is 1, taken from the subclass type.
            /// </summary>
            [DebuggerNonUserCode()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag { [DebuggerNonUserCode()] get { return (!(this is _AlreadyInstalled)) ? 0 : 1; } }

            [SpecialName()]
            [DebuggerNonUserCode()]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Outcome, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Outcome, string>, Unit, string, string, Outcome>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Installed sorts before AlreadyInstalled, and two Installed values compare by
            /// downloaded bytes.
            /// </summary>
            public int CompareTo(Outcome obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is _AlreadyInstalled)) ? 0 : 1;
                        int num2 = (!(obj is _AlreadyInstalled)) ? 0 : 1;
                        if (num == num2)
                        {
                            if (this is Installed)
                            {
                                Installed installed = (Installed)this;
                                Installed installed2 = (Installed)obj;
                                long downloadedBytes = installed._downloadedBytes;
                                long downloadedBytes2 = installed2._downloadedBytes;
                                return (downloadedBytes > downloadedBytes2) ? 1 : ((downloadedBytes < downloadedBytes2) ? (-1) : 0);
                            }
                            return 0;
                        }
                        return num - num2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Outcome)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Outcome outcome = (Outcome)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is _AlreadyInstalled)) ? 0 : 1;
                        int num2 = (!(outcome is _AlreadyInstalled)) ? 0 : 1;
                        if (num == num2)
                        {
                            if (this is Installed)
                            {
                                Installed installed = (Installed)this;
                                Installed installed2 = (Installed)outcome;
                                long downloadedBytes = installed._downloadedBytes;
                                long downloadedBytes2 = installed2._downloadedBytes;
                                return (downloadedBytes > downloadedBytes2) ? 1 : ((downloadedBytes < downloadedBytes2) ? (-1) : 0);
                            }
                            return 0;
                        }
                        return num - num2;
                    }
                    return 1;
                }
                if (outcome != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    if (this is Installed)
                    {
                        Installed installed = (Installed)this;
                        num = 0;
                        int num2 = -1640531527;
                        long downloadedBytes = installed._downloadedBytes;
                        int num3 = (int)downloadedBytes ^ (int)(downloadedBytes >> 32);
                        num = num2 + (num3 + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    return (!(this is _AlreadyInstalled)) ? 0 : 1;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Outcome obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is _AlreadyInstalled)) ? 0 : 1;
                        int num2 = (!(obj is _AlreadyInstalled)) ? 0 : 1;
                        if (num == num2)
                        {
                            if (this is Installed)
                            {
                                Installed installed = (Installed)this;
                                Installed installed2 = (Installed)obj;
                                return installed._downloadedBytes == installed2._downloadedBytes;
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Outcome obj2 && Equals(obj2, comp);
            }

            public bool Equals(Outcome obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (!(this is _AlreadyInstalled)) ? 0 : 1;
                        int num2 = (!(obj is _AlreadyInstalled)) ? 0 : 1;
                        if (num == num2)
                        {
                            if (this is Installed)
                            {
                                Installed installed = (Installed)this;
                                Installed installed2 = (Installed)obj;
                                return installed._downloadedBytes == installed2._downloadedBytes;
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Outcome obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// Asks one mirror for the signed manifest of the index entry. firstOk calls it once per
        /// mirror, in order.
        /// </summary>
        [Serializable]
        internal sealed class ManifestFetcher : FSharpFunc<MirrorEntry, Task<FSharpResult<Mirror.SignedDocument<Manifest>, UpdateError>>>
        {
            public Mirror.MirrorClient client;

            public FSharpList<Minisign.PublicKey> keys;

            public ManifestRules rules;

            public Channel channel;

            public IndexVersion entry;

            public CancellationToken ct;

            [DebuggerNonUserCode()]
            internal ManifestFetcher(Mirror.MirrorClient client, FSharpList<Minisign.PublicKey> keys, ManifestRules rules, Channel channel, IndexVersion entry, CancellationToken ct)
            {
                this.client = client;
                this.keys = keys;
                this.rules = rules;
                this.channel = channel;
                this.entry = entry;
                this.ct = ct;
            }

            public override Task<FSharpResult<Mirror.SignedDocument<Manifest>, UpdateError>> Invoke(MirrorEntry m)
            {
                return Mirror.fetchManifest(client, keys, rules, m.Url, channel, entry, ct);
            }
        }

        /// <summary>
        /// install's onBytes. It adds each count atomically, since up to parallelDownloads workers
        /// call it at once, then reports Downloading with the carried bytes added. Example: with
        /// CarriedBytes 150, 90 received so far and wanted 600, the report shows 240 of 600,
        /// carried 150. Negative counts from restarts and rejected parts lower the figure.
        /// </summary>
        [Serializable]
        internal sealed class DownloadProgressReporter : FSharpFunc<long, Unit>
        {
            public FSharpFunc<Progress, Unit> report;

            public Plan thePlan;

            public long[] received;

            public long wanted;

            public MirrorPool pool;

            [DebuggerNonUserCode()]
            internal DownloadProgressReporter(FSharpFunc<Progress, Unit> report, Plan thePlan, long[] received, long wanted, MirrorPool pool)
            {
                this.report = report;
                this.thePlan = thePlan;
                this.received = received;
                this.wanted = wanted;
                this.pool = pool;
            }

            public override Unit Invoke(long n)
            {
                long total = Interlocked.Add(ref received[0], n);
                // pool.Mirrors takes the pool's lock to copy the alive list, so each report shows
                // the mirrors left at that moment.
                return report.Invoke(new Progress(Stage.Downloading, thePlan.CarriedBytes + total, wanted, thePlan.CarriedBytes, pool.Mirrors));
            }
        }

        /// <summary>
        /// Asks one mirror for one changelog file by name. install tries the mirrors in order
        /// through firstOk and leaves the changelog out when every mirror fails.
        /// </summary>
        [Serializable]
        internal sealed class ChangelogFetcher : FSharpFunc<MirrorEntry, Task<FSharpResult<Tuple<byte[], string>, UpdateError>>>
        {
            public Mirror.MirrorClient client;

            public Channel channel;

            public CancellationToken ct;

            public string fileName;

            [DebuggerNonUserCode()]
            internal ChangelogFetcher(Mirror.MirrorClient client, Channel channel, CancellationToken ct, string fileName)
            {
                this.client = client;
                this.channel = channel;
                this.ct = ct;
                this.fileName = fileName;
            }

            public override Task<FSharpResult<Tuple<byte[], string>, UpdateError>> Invoke(MirrorEntry m)
            {
                return Mirror.fetchChangelog(client, m.Url, channel, fileName, ct);
            }
        }

        /// <summary>
        /// Matches the index entry whose Version equals the wanted version under F# structural
        /// equality.
        /// </summary>
        [Serializable]
        internal sealed class BuildVersionFilter : FSharpFunc<IndexVersion, bool>
        {
            public BuildVersion version;

            [DebuggerNonUserCode()]
            internal BuildVersionFilter(BuildVersion version)
            {
                this.version = version;
            }

            public override bool Invoke(IndexVersion e)
            {
                return e.Version.Equals(version, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// What repair ends with: how many faulty files were found and replaced, and the net bytes
        /// received doing it. A sound build gives 0 and 0.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Repaired : IEquatable<Repaired>, IStructuralEquatable, IComparable<Repaired>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int files;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long downloadedBytes;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int Files { [DebuggerNonUserCode()] get { return files; } }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public long DownloadedBytes { [DebuggerNonUserCode()] get { return downloadedBytes; } }

            public Repaired(int files, long downloadedBytes)
            {
                this.files = files;
                this.downloadedBytes = downloadedBytes;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Repaired, string>, Unit, string, string, Repaired>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by file count, then by bytes.
            /// </summary>
            public int CompareTo(Repaired obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = files;
                        int num2 = obj.files;
                        int num5 = (num > num2) ? 1 : ((num < num2) ? (-1) : 0);
                        if (num5 < 0)
                        {
                            return num5;
                        }
                        if (num5 > 0)
                        {
                            return num5;
                        }
                        long num3 = downloadedBytes;
                        long num4 = obj.downloadedBytes;
                        return (num3 > num4) ? 1 : ((num3 < num4) ? (-1) : 0);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Repaired)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Repaired repaired = (Repaired)obj;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = files;
                        int num4 = repaired.files;
                        int num5 = (num > num4) ? 1 : ((num < num4) ? (-1) : 0);
                        if (num5 < 0)
                        {
                            return num5;
                        }
                        if (num5 > 0)
                        {
                            return num5;
                        }
                        long num2 = downloadedBytes;
                        long num3 = repaired.downloadedBytes;
                        return (num2 > num3) ? 1 : ((num2 < num3) ? (-1) : 0);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    int num2 = -1640531527;
                    long num3 = downloadedBytes;
                    int num4 = (int)num3 ^ (int)(num3 >> 32);
                    num = num2 + (num4 + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (files + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Repaired obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null && files == obj.files && downloadedBytes == obj.downloadedBytes;
                }
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Repaired obj2 && Equals(obj2, comp);
            }

            public bool Equals(Repaired obj)
            {
                if (this != null)
                {
                    return obj != null && files == obj.files && downloadedBytes == obj.downloadedBytes;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Repaired obj2 && Equals(obj2);
            }
        }

        /// <summary>
        /// Passes the second string to the format once the first has been applied.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringFunction : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> next;

            [DebuggerNonUserCode()]
            internal CurriedStringFunction(FSharpFunc<string, string> next)
            {
                this.next = next;
            }

            public override string Invoke(string second)
            {
                return next.Invoke(second);
            }
        }

        /// <summary>
        /// Applies the first string to the two-argument format and returns a function that waits
        /// for the second. FSharpFunc.InvokeFast makes the two calls in a row.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringFactory : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> format;

            [DebuggerNonUserCode()]
            internal CurriedStringFactory(FSharpFunc<string, FSharpFunc<string, string>> format)
            {
                this.format = format;
            }

            public override FSharpFunc<string, string> Invoke(string first)
            {
                FSharpFunc<string, string> next = format.Invoke(first);
                return new Download.CurriedStringFunction(next);
            }
        }

        /// <summary>
        /// Turns each Verify.Progress into a Verifying-stage Progress for the caller's report
        /// callback.
        /// </summary>
        [Serializable]
        internal sealed class VerifyProgressMapper : FSharpFunc<Verify.Progress, Unit>
        {
            public FSharpFunc<Progress, Unit> report;

            [DebuggerNonUserCode()]
            internal VerifyProgressMapper(FSharpFunc<Progress, Unit> report)
            {
                this.report = report;
            }

            public override Unit Invoke(Verify.Progress p)
            {
                return report.Invoke(Download.ProgressModule.ofVerify(p));
            }
        }

        /// <summary>
        /// repair's onBytes: an atomic running total reported against wanted, with nothing carried.
        /// With wanted at 1000, after 400 bytes arrive the report reads 400 of 1000.
        /// </summary>
        [Serializable]
        internal sealed class DownloadByteCounter : FSharpFunc<long, Unit>
        {
            public FSharpFunc<Progress, Unit> report;

            public long wanted;

            public long[] received;

            public MirrorPool pool;

            [DebuggerNonUserCode()]
            internal DownloadByteCounter(FSharpFunc<Progress, Unit> report, long wanted, long[] received, MirrorPool pool)
            {
                this.report = report;
                this.wanted = wanted;
                this.received = received;
                this.pool = pool;
            }

            public override Unit Invoke(long n)
            {
                long total = Interlocked.Add(ref received[0], n);
                return report.Invoke(new Progress(Stage.Downloading, total, wanted, 0L, pool.Mirrors));
            }
        }

        /// <summary>
        /// The same version test as BuildVersionFilter, used by repair only to learn whether the
        /// version is still listed.
        /// </summary>
        [Serializable]
        internal sealed class BuildVersionFilterForRepair : FSharpFunc<IndexVersion, bool>
        {
            public BuildVersion version;

            [DebuggerNonUserCode()]
            internal BuildVersionFilterForRepair(BuildVersion version)
            {
                this.version = version;
            }

            public override bool Invoke(IndexVersion e)
            {
                return e.Version.Equals(version, LanguagePrimitives.GenericEqualityComparer);
            }
        }

        [CompilationMapping(SourceConstructFlags.Module)]
        public static class ProgressModule
        {
            /// <summary>
            /// Keeps the verifier's byte counts as they are, with stage Verifying, no carried bytes
            /// and no mirrors.
            /// </summary>
            public static Progress ofVerify(Verify.Progress p)
            {
                return new Progress(Stage.Verifying, p.bytes, p.totalBytes, 0L, FSharpList<MirrorEntry>.Empty);
            }
        }

        [CompilationMapping(SourceConstructFlags.ObjectType)]
        [Serializable]
        internal partial class MirrorPool
        {
            /// <summary>
            /// The lock for every field below. Next, Busy, Drop and Mirrors each take it, because
            /// all workers share one pool.
            /// </summary>
            internal object gate;

            /// <summary>
            /// The mirrors still in use, in the order given. Drop removes from this list, and
            /// nothing adds back to it.
            /// </summary>
            internal List<MirrorEntry> alive;

            /// <summary>
            /// UTC deadlines by mirror URL; a mirror is not taken before its deadline. A later Busy
            /// call overwrites an entry, and no entry is ever removed.
            /// </summary>
            internal Dictionary<MirrorUrl, DateTime> busyUntil;

            /// <summary>
            /// The index where the next scan starts, one past the mirror last taken. It may pass
            /// alive's count after drops, and the modulo in Next wraps it.
            /// </summary>
            internal int turn;

            /// <summary>
            /// The error of the most recent Drop, returned as NoneLeft once alive is empty. It
            /// starts as the no-mirror error, so an empty list still has one.
            /// </summary>
            internal UpdateError lastError;

            internal MirrorPool(FSharpList<MirrorEntry> mirrors)
            {
                gate = new object();
                // Copies the list, so drops never change the caller's list.
                alive = new List<MirrorEntry>(mirrors);
                busyUntil = new Dictionary<MirrorUrl, DateTime>();
                lastError = UpdateError.NewNetwork("no mirror to ask");
            }

            /// <summary>
            /// The mirrors not dropped, in their order.
            /// </summary>
            internal FSharpList<MirrorEntry> Mirrors
            {
                get
                {
                    lock (gate)
                    {
                        return ListModule.OfSeq(alive);
                    }
                }
            }

            /// <summary>
            /// Takes the first ready mirror after the one taken last, so the files spread over the
            /// mirrors; otherwise waits for the first busy one to be free again; with every mirror
            /// dropped, gives the last error.
            /// </summary>
            internal Turn Next(DateTime now)
            {
                // Everything runs under one lock, so two workers never read and move turn at the
                // same time. Example: with alive A, B, C, turn 1 and B busy, k=0 looks at B, which
                // is not ready. k=1 takes C and sets turn to 3, so the next scan starts at (3 + 0)
                // % 3 = 0, with A.
                lock (gate)
                {
                    if (alive.Count == 0)
                    {
                        return Turn.NewNoneLeft(lastError);
                    }
                    MirrorAvailabilityCheck ready = new MirrorAvailabilityCheck(this, now);
                    for (int k = 0; k < alive.Count; k++)
                    {
                        int i = (turn + k) % alive.Count;
                        if (ready.Invoke(i))
                        {
                            turn = i + 1;
                            return Turn.NewTake(alive[i]);
                        }
                    }
                    // None is ready, so every mirror has a deadline ahead.
                    return Turn.NewWaitFor(alive.Select(new MirrorWaitTime(this, now).Invoke).Min());
                }
            }

            /// <summary>
            /// The mirror is left alone for retryAfter, or LongestBusyPause without a hint or past it.
            /// </summary>
            internal void Busy(MirrorEntry m, FSharpOption<TimeSpan> retryAfter, Mirror.MirrorOptions options)
            {
                // Example with LongestBusyPause at 60 seconds: a hint of 30 seconds gives 30. A
                // hint of 90, or no hint, gives 60, and a hint of exactly 60 also gives 60.
                TimeSpan pause = retryAfter != null && retryAfter.Value < options.LongestBusyPause ? retryAfter.Value : options.LongestBusyPause;
                lock (gate)
                {
                    // The deadline counts from the clock at this call, not from the now of the
                    // Next that gave the turn. A negative pause from a past Retry-After date
                    // becomes zero, so the mirror is ready at once.
                    busyUntil[m.Url] = DateTime.UtcNow + (pause < TimeSpan.Zero ? TimeSpan.Zero : pause);
                }
            }

            /// <summary>
            /// Removes the mirror from alive for every worker. Two workers may drop the same
            /// mirror; the second Remove finds nothing, but its error still becomes lastError.
            /// </summary>
            internal void Drop(MirrorEntry m, UpdateError e)
            {
                lock (gate)
                {
                    alive.Remove(m);
                    lastError = e;
                }
            }
        }
    }
}
