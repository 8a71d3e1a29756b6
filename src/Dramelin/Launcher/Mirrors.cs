/*
 * Chooses which download mirrors to use and asks them, in parallel, for signed documents. known
 * turns a Source into mirror entries. For a Listed source it goes through accepted, which loads a
 * saved mirror list and keeps the built-in one unless the saved publishedAt ranks higher. refresh
 * starts index fetches, plus mirror-list fetches for a Listed source, through gather. It saves a
 * newer mirror list and asks the mirrors that list adds, picks the newest index against the one
 * the caller holds, and builds one Answer per mirror. holding reuses gather to probe mirrors for a
 * build manifest, and the nested unions, records and small function classes carry the values and
 * predicates these steps pass to the F# list functions.
 */
namespace Dramelin.Launcher
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Operators = Microsoft.FSharp.Core.Operators;
    using Unit = Microsoft.FSharp.Core.Unit;

    /// <summary>
    /// Module for mirror selection. The built-in mirror list is the fallback, and a saved list
    /// replaces it only when it ranks strictly higher by publishedAt.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class Mirrors
    {
        /// <summary>
        /// This property reads Startup.Mirrors.All on every access. Nothing is cached here.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static global::Dramelin.Launcher.MirrorList builtIn
        {
            get
            {
                return global::Dramelin.Launcher.Startup.Mirrors.All;
            }
        }

        /// <summary>
        /// This property returns Startup.Mirrors.Resource on every access. The getter itself
        /// neither opens, copies nor rewinds a stream.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static global::System.IO.Stream BuiltInStream
        {
            get
            {
                return global::Dramelin.Launcher.Startup.Mirrors.Resource;
            }
        }

        /// <summary>
        /// Returns the saved mirror list when one is loaded and its publishedAt is strictly greater than
        /// builtIn's; otherwise returns builtIn. F# callers see three curried arguments, while C#
        /// sees three parameters.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static global::Dramelin.Launcher.MirrorList accepted(global::Dramelin.Launcher.Install.Layout layout, FSharpList<Minisign.PublicKey> keys, global::Dramelin.Launcher.MirrorList builtIn)
        {
            // loadSavedMirrors gets the layout and the key list and returns an F# option, where
            // None is represented by null. The choice below therefore depends on whatever saved
            // state sits under layout when accepted is called, so two calls can return different
            // lists if a save happens in between, as refresh does.
            FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>> saved = global::Dramelin.Launcher.Install.loadSavedMirrors(layout, keys);

            // A null option is None: with no saved list the method skips the comparison entirely
            // and falls through to return builtIn.
            if (saved != null)
            {
                // Only the DocumentValue part of the signed wrapper is compared and returned; the
                // rest of the SignedDocument is not part of the result.
                global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList> value = saved.Value;
                // The saved list replaces the built-in one only when its publishedAt is strictly greater.
                // F# string comparison is ordinal, going character by character, so "9" ranks
                // above "10" and "b" ranks above "B". When the two values are equal, the built-in
                // list is kept.
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericGreaterThanIntrinsic<string>(value.DocumentValue.publishedAt, builtIn.publishedAt))
                {
                    // The saved list is returned as a whole, so its mirrors and every other field
                    // replace those of builtIn together, never merged entry by entry.
                    return value.DocumentValue;
                }
            }
            // Reached when nothing is saved or the saved publishedAt is equal or lower. Example:
            // builtIn "b" and saved "a" keep builtIn, and saved "b" also keeps builtIn because the
            // test is strict.
            return builtIn;
        }

        /// <summary>
        /// Resolves a Source to the mirror entries to contact. A Fixed source returns its own list
        /// as given and never touches saved state. A Listed source goes through accepted with the
        /// built-in list it carries, so a saved list under layout can change the result from one
        /// call to the next. refresh calls this first to decide which mirrors are in force.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpList<global::Dramelin.Launcher.MirrorEntry> known(global::Dramelin.Launcher.Install.Layout layout, FSharpList<Minisign.PublicKey> keys, global::Dramelin.Launcher.Mirrors.Source source)
        {
            // Source has two cases, so any value that is not Listed is handled as Fixed and cast
            // directly.
            if (!(source is global::Dramelin.Launcher.Mirrors.Source.Listed))
            {
                return ((global::Dramelin.Launcher.Mirrors.Source.Fixed)source).Item;
            }

            global::Dramelin.Launcher.Mirrors.Source.Listed listed = (global::Dramelin.Launcher.Mirrors.Source.Listed)source;
            // A Listed source goes through accepted, so a saved list with a greater publishedAt replaces
            // the entries of the built-in list. Only the mirrors field of the chosen list is returned.
            return global::Dramelin.Launcher.Mirrors.accepted(layout, keys, listed._builtIn).mirrors;
        }

        /// <summary>
        /// Picks the document whose key, read by the publishedAt function, is highest. It folds
        /// from None across docs in list order. Ties keep the earlier document, so for keys "b",
        /// "c", "c" the second document (the first "c") is returned. An empty list gives None,
        /// which is null. refresh uses it for mirror lists and for indexes.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<T>> newest<T>(FSharpFunc<T, string> publishedAt, FSharpList<global::Dramelin.Launcher.Mirror.SignedDocument<T>> docs)
        {
            // The seed is null, the None option, so the folder always takes the first document and
            // then compares each later one against the current best.
            return ListModule.Fold<global::Dramelin.Launcher.Mirror.SignedDocument<T>, FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<T>>>(new global::Dramelin.Launcher.Mirrors.NewestFolder<T>(publishedAt), null, docs);
        }

        /// <summary>
        /// Turns gather's replies into (mirror, index result) pairs. Each ListReply is dropped, and
        /// the second element of each item key (in refresh, the list flag) is thrown away. Pairs
        /// keep the order of replies, which later first-match searches in refresh rely on.
        /// </summary>
        internal static FSharpList<Tuple<global::Dramelin.Launcher.MirrorEntry, global::Microsoft.FSharp.Core.FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>> SelectIndexResults<a>(FSharpList<Tuple<Tuple<global::Dramelin.Launcher.MirrorEntry, a>, Mirrors.Reply>> replies)
        {
            // IndexReplyChooser.Instance is a shared instance per type argument a, so no closure
            // is allocated per call.
            return ListModule.Choose<Tuple<Tuple<global::Dramelin.Launcher.MirrorEntry, a>, Mirrors.Reply>, Tuple<global::Dramelin.Launcher.MirrorEntry, global::Microsoft.FSharp.Core.FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>>(global::Dramelin.Launcher.Mirrors.IndexReplyChooser<a>.Instance, replies);
        }

        /// <summary>
        /// A mirror counts as in force when an entry with the same URL appears in inForce or in
        /// extras. Only url is compared, so other fields of the entry do not matter.
        /// </summary>
        internal static bool IsMirrorInForce(FSharpList<global::Dramelin.Launcher.MirrorEntry> extras, FSharpList<global::Dramelin.Launcher.MirrorEntry> inForce, global::Dramelin.Launcher.MirrorEntry m)
        {
            // The two lists are appended into a new list on every call, inForce first. Exists
            // stops at the first entry with an equal url, so the order only affects how far the
            // scan goes, not the answer.
            return ListModule.Exists<global::Dramelin.Launcher.MirrorEntry>(new global::Dramelin.Launcher.Mirrors.MatchesEntryUrl(m), Operators.op_Append<global::Dramelin.Launcher.MirrorEntry>(inForce, extras));
        }

        /// <summary>
        /// Maps a signed index result to its publishedAt value. An error passes through unchanged as the
        /// same UpdateError.
        /// </summary>
        internal static FSharpResult<string, global::Dramelin.Launcher.UpdateError> ExtractIndexVersion(FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> result)
        {
            // For FSharpResult, tag 0 is Ok and tag 1 is Error, so this branch handles every
            // error.
            if (result.Tag != 0)
            {
                // A new Result is built because the Ok type changes from a signed index to a
                // string. The error value itself is passed through unchanged.
                return FSharpResult<string, global::Dramelin.Launcher.UpdateError>.NewError(result.ErrorValue);
            }
            // Only publishedAt of the index document is kept; the index contents and the signature
            // wrapper are dropped.
            return FSharpResult<string, global::Dramelin.Launcher.UpdateError>.NewOk(result.ResultValue.DocumentValue.publishedAt);
        }

        /// <summary>
        /// Starts work on every item at once, all on one stop token linked to ct. Once a result
        /// that answered accepts has come in, the rest get grace longer; then stop is cancelled.
        /// Only the items that finished by then come back, in item order, each with its result.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
        internal static async Task<FSharpList<Tuple<a, r>>> gather<a, r>(FSharpFunc<a, FSharpFunc<CancellationToken, Task<r>>> work, FSharpFunc<r, bool> answered, TimeSpan grace, FSharpList<a> items, CancellationToken ct)
        {
            // stop is linked to ct. Cancelling ct also cancels stop, but stop.Cancel below never
            // affects ct, so the caller's token is left untouched. The using block disposes stop
            // when gather returns or throws, which also releases its link to ct.
            using (CancellationTokenSource stop = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Map calls work on every item right away, so all tasks are already running before
                // anything is awaited. Each task receives the same stop.Token. started keeps the
                // items in their given order next to their tasks, and the returned list is built
                // from it later in that same order.
                FSharpList<Tuple<a, Task<r>>> started = ListModule.Map<a, Tuple<a, Task<r>>>(new global::Dramelin.Launcher.Mirrors.StartWorkClosure<a, r>(work, stop), items);
                // pending holds the tasks not yet looked at. It loses exactly one task per loop
                // turn, so the loop ends after at most one turn per item.
                List<Task<r>> pending = started.Select(s => s.Item2).ToList();
                while (pending.Count > 0)
                {
                    // WhenAny completes with the first finished task and does not throw, even when
                    // that task faulted or was cancelled. A mirror that fails therefore only
                    // removes itself from the wait instead of ending it.
                    Task<r> done = await Task.WhenAny(pending);
                    pending.Remove(done);
                    // answered is only consulted for tasks that ran to completion; a faulted or
                    // cancelled task is never tested with it. Example: items a, b, c; a faults,
                    // then b completes with a result that answered accepts; the loop breaks while
                    // c is still running.
                    if (done.Status == TaskStatus.RanToCompletion && answered.Invoke(done.Result))
                    {
                        // Leaving the loop early skips waiting for the rest here; the remaining
                        // tasks are handled by the grace step below.
                        break;
                    }
                }
                // pending is only non-empty after an early break. When every task finished without
                // an accepted result, the list is empty, so there is no grace wait and no cancel.
                if (pending.Count > 0)
                {
                    // Waits until every remaining task has finished or grace has passed, whichever
                    // comes first. The delay uses ct, so cancelling ct ends this wait early, and
                    // WhenAny does not throw for the cancelled delay. Example: grace 2 s, c
                    // finishes 1.5 s after the break and is included; if c needed 3 s it would be
                    // cut off.
                    await Task.WhenAny(Task.WhenAll(pending), Task.Delay(grace, ct));
                    // Signals the tasks that are still running through the shared token. gather
                    // does not await them afterwards, so they end on their own.
                    stop.Cancel();
                }
                // Cancellation of ct is reported here as OperationCanceledException, even when
                // some results were already collected; those results are then lost to the caller.
                ct.ThrowIfCancellationRequested();
                // Status is read again at this point, so a task is included only if it has run to
                // completion by now. Faulted, cancelled and unfinished tasks are silently left
                // out. Each kept result is paired with its item, in item order rather than
                // completion order.
                return ListModule.OfSeq(started.Where(s => s.Item2.Status == TaskStatus.RanToCompletion).Select(s => new Tuple<a, r>(s.Item1, s.Item2.Result)));
            }
        }

        /// <summary>
        /// Asks every mirror in force for the channel's index, and for the mirror list when the
        /// source is Listed. A newer mirror list is saved, and the mirrors it adds are asked for the
        /// index as well. The newest index fetched is the answer, unless held is newer; a fetched
        /// one that wins is saved. With no index fetched, the error is the first one that is not
        /// transient, else the first Missing, else the first error.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1 })]
        public static async Task<global::Dramelin.Launcher.Mirrors.Refreshed> refresh(global::Dramelin.Launcher.Mirror.MirrorClient client, FSharpList<Minisign.PublicKey> keys, global::Dramelin.Launcher.Install.Layout layout, global::Dramelin.Launcher.Mirrors.Source source, global::Dramelin.Launcher.Channel channel, FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>> held, CancellationToken ct)
        {
            // Taken before any request is started. This timestamp is later passed with each
            // mirror's URL to client.roundTrip for the Answer list.
            long since = global::System.Diagnostics.Stopwatch.GetTimestamp();
            // For a Listed source this already applies any saved list that outranks the built-in
            // one. Those are exactly the mirrors asked first, for the index and, for a Listed
            // source, for the mirror list.
            FSharpList<global::Dramelin.Launcher.MirrorEntry> inForce = global::Dramelin.Launcher.Mirrors.known(layout, keys, source);
            // One RefreshWork serves both gather calls. It captures client, keys and channel, and
            // the flag in each item decides between an index fetch and a mirror-list fetch.
            global::Dramelin.Launcher.Mirrors.RefreshWork work = new global::Dramelin.Launcher.Mirrors.RefreshWork(client, keys, channel);
            // The second item says whether the mirror list is asked for rather than the index.
            FSharpList<Tuple<global::Dramelin.Launcher.MirrorEntry, bool>> items = ListModule.OfSeq(inForce.Select(m => new Tuple<global::Dramelin.Launcher.MirrorEntry, bool>(m, false))
                .Concat(source.IsListed ? inForce.Select(m => new Tuple<global::Dramelin.Launcher.MirrorEntry, bool>(m, true)) : Enumerable.Empty<Tuple<global::Dramelin.Launcher.MirrorEntry, bool>>()));
            // IndexAnswered lets this gather stop early once any mirror returns an Ok or Missing
            // index; a mirror-list reply never stops it. Mirror-list fetches still running at that
            // point only get the grace period, so a slow list reply can be cut off and missed.
            FSharpList<Tuple<Tuple<global::Dramelin.Launcher.MirrorEntry, bool>, Mirrors.Reply>> replies = await gather(work, global::Dramelin.Launcher.Mirrors.IndexAnswered.Instance, client.Options.Grace, items, ct);

            // extras stays empty unless a newer mirror list is accepted below. The answers list
            // and the Refreshed mirrors both read it, so it must be set before they are built.
            FSharpList<global::Dramelin.Launcher.MirrorEntry> extras = FSharpList<global::Dramelin.Launcher.MirrorEntry>.Empty;
            if (source.IsListed)
            {
                // Keeps every mirror list that came back Ok, in reply order. Failed list fetches
                // are dropped here and do not count toward any error.
                FSharpList<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>> lists = ListModule.OfSeq(replies
                    .Select(x => x.Item2).OfType<Mirrors.Reply.ListReply>().Where(x => x.item.IsOk).Select(x => x.item.ResultValue));
                // The newest of the fetched lists, with the first one winning ties; None when no
                // list fetch succeeded in time.
                FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>> list = global::Dramelin.Launcher.Mirrors.newest(global::Dramelin.Launcher.Mirrors.MirrorListVersionSelector.Instance, lists);
                // accepted is evaluated again so the fetched list is compared with the list in
                // force right now. This loads the saved list a second time rather than reusing
                // what known found.
                global::Dramelin.Launcher.MirrorList current = global::Dramelin.Launcher.Mirrors.accepted(layout, keys, ((global::Dramelin.Launcher.Mirrors.Source.Listed)source)._builtIn);
                // The same strict ordinal test as accepted: a fetched list equal to the current
                // one is neither saved nor used. Example: current "a" and fetched "b" pass;
                // fetched "a" does not.
                if (list != null && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericGreaterThanIntrinsic<string>(list.Value.DocumentValue.publishedAt, current.publishedAt))
                {
                    // The list is saved, and that save is awaited, before any of its new mirrors
                    // are asked. A later call to known already sees it, even if the index fetches
                    // that follow fail. null serves as the unit argument, which the closure
                    // ignores.
                    await new global::Dramelin.Launcher.Mirrors.SaveMirrorsClosure(keys, layout, ct, list.Value).Invoke(null);
                    // extras are the mirrors of the new list whose url matches no entry of
                    // inForce, so no mirror is asked twice. Mirrors that the new list no longer
                    // names stay in inForce for this refresh.
                    extras = ListModule.Filter(new global::Dramelin.Launcher.Mirrors.NotInBeforeFilter(inForce), list.Value.DocumentValue.mirrors);
                    // The second gather asks only the extras and only for the index. Its replies
                    // are appended after the first ones, so in every later first-match search,
                    // mirrors from inForce come before extras.
                    replies = Operators.op_Append(replies, await gather(work, global::Dramelin.Launcher.Mirrors.IndexAnswered.Instance, client.Options.Grace,
                        ListModule.OfSeq(extras.Select(m => new Tuple<global::Dramelin.Launcher.MirrorEntry, bool>(m, false))), ct));
                }
            }

            // From this point on only index results matter; the mirror-list replies have already
            // been used above.
            FSharpList<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>> results = global::Dramelin.Launcher.Mirrors.SelectIndexResults(replies);
            // fetched is the newest Ok index among all results, ranked by publishedAt; errors are
            // dropped before ranking.
            FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>> fetched = global::Dramelin.Launcher.Mirrors.newest(global::Dramelin.Launcher.Mirrors.IndexPublishedAtSelector.Instance, ListModule.Choose(global::Dramelin.Launcher.Mirrors.SuccessfulIndexChooser.Instance, results));
            FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> index;
            // With no Ok index at all, the error branch below builds the result instead, and held
            // is ignored there.
            if (fetched != null)
            {
                // On a tie the fetched document comes first and wins.
                FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>> best = global::Dramelin.Launcher.Mirrors.newest(global::Dramelin.Launcher.Mirrors.IndexPublishedAtProjector.Instance, ListModule.Choose(global::Dramelin.Launcher.Mirrors.IdentityOption.Instance, ListModule.OfArray(new[] { fetched, held })));
                // True when newest kept the fetched document, that is when held is None or has a
                // publishedAt not greater than fetched's. Example: fetched "c" and held "d" give
                // best = held; nothing is saved and held is returned.
                if (best.Value == fetched.Value)
                {
                    // Only a fetched index that wins is written under layout for channel; a held
                    // index that wins is not written again.
                    await new global::Dramelin.Launcher.Mirrors.SaveIndexClosure(keys, layout, channel, ct, fetched.Value).Invoke(null);
                }
                // The result is Ok even when best is the held index, so Index alone does not tell
                // the caller whether a newer index was fetched.
                index = FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>.NewOk(best.Value);
            }
            else
            {
                // Errors in result order: the first gather's mirrors in inForce order, then the
                // extras.
                FSharpList<global::Dramelin.Launcher.UpdateError> errors = ListModule.Choose(global::Dramelin.Launcher.Mirrors.ErrorChooser.Instance, results);
                // A tag number above Missing's counts as not transient here. Example: for errors
                // [E1 with a tag below Missing, a Missing, E3 with a tag above], E3 is chosen;
                // without E3 the Missing wins; with only E1 left, E1 is used.
                FSharpOption<global::Dramelin.Launcher.UpdateError> error = ListModule.TryFind(global::Dramelin.Launcher.Mirrors.NonTransientErrorFilter.Instance, errors)
                    ?? ListModule.TryFind(global::Dramelin.Launcher.Mirrors.MissingErrorFilter.Instance, errors)
                    ?? ListModule.TryHead(errors);
                // The fallback network error applies when no index reply finished at all, for
                // instance because every fetch faulted or timed out, or because inForce was empty.
                index = FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>.NewError(error != null ? error.Value : global::Dramelin.Launcher.UpdateError.NewNetwork("no mirror answered"));
            }

            // One answer per mirror asked: its index version or error, or None when it did not answer in time.
            FSharpList<global::Dramelin.Launcher.Mirrors.Answer> answers = ListModule.Map(FSharpFunc<global::Dramelin.Launcher.MirrorEntry, global::Dramelin.Launcher.Mirrors.Answer>.FromConverter(m =>
            {
                // Finds the first result with the same url. Because results list the first gather
                // before the extras, an earlier reply wins when a url was asked more than once.
                FSharpOption<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>> r = ListModule.TryFind(new global::Dramelin.Launcher.Mirrors.TupleUrlMatcher(m), results);
                // RoundTrip is only requested for a mirror that produced an index result; a mirror
                // without one gets None for both Index and RoundTrip. url.item, the value inside
                // the MirrorUrl, is what client.roundTrip receives.
                return new global::Dramelin.Launcher.Mirrors.Answer(m, OptionModule.Map(global::Dramelin.Launcher.Mirrors.IndexVersionMapper.Instance, r), r != null ? client.roundTrip(m.url.item, since) : null);
            }), ListModule.DistinctBy(global::Dramelin.Launcher.Mirrors.EntryUrlSelector.Instance, Operators.op_Append(inForce, extras)));
            // The Refreshed mirrors are the mirrors with an Ok index, in result order; Missing and
            // every other error leave a mirror out.
            return new global::Dramelin.Launcher.Mirrors.Refreshed(index, ListModule.Choose(new global::Dramelin.Launcher.Mirrors.NewMirrorChooser(extras, inForce), results), answers);
        }

        /// <summary>
        /// Asks the mirrors at once whether they have the build (its manifest). Gives the mirrors
        /// that do, and the errors of those that could not tell; a Missing is no such error.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
        public static async Task<Tuple<FSharpList<global::Dramelin.Launcher.MirrorEntry>, FSharpList<global::Dramelin.Launcher.UpdateError>>> holding(global::Dramelin.Launcher.Mirror.MirrorClient client, global::Dramelin.Launcher.Channel channel, global::Dramelin.Launcher.IndexVersion entry, FSharpList<global::Dramelin.Launcher.MirrorEntry> mirrors, CancellationToken ct)
        {
            // NotErrorFilter stops the early wait at the first Ok probe, after which the others
            // only get the grace period. Probes that are still running or faulted when gather
            // returns appear in neither list of the result.
            FSharpList<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>>> replies = await gather(new global::Dramelin.Launcher.Mirrors.ProbeClosure(client, channel, entry), global::Dramelin.Launcher.Mirrors.NotErrorFilter.Instance, client.Options.Grace, mirrors, ct);
            // The first list keeps the mirrors whose probe was Ok, in the given mirror order. The
            // second keeps every error except Missing, so a mirror that lacks the build is just
            // left out of both lists.
            return new Tuple<FSharpList<global::Dramelin.Launcher.MirrorEntry>, FSharpList<global::Dramelin.Launcher.UpdateError>>(
                ListModule.Map(global::Dramelin.Launcher.Mirrors.EntryFromTuple.Instance, ListModule.Filter(global::Dramelin.Launcher.Mirrors.TupleNotErrorFilter.Instance, replies)),
                ListModule.Choose(global::Dramelin.Launcher.Mirrors.ProbeErrorChooser.Instance, replies));
        }

        /// <summary>
        /// Where a refresh gets its mirrors. Listed carries a built-in MirrorList that a saved or
        /// fetched newer list can replace, and refresh also asks its mirrors for the mirror list.
        /// Fixed carries an exact entry list that known returns as it is. Both cases support
        /// structural equality, hashing and ordering over their single field.
        /// </summary>
        [global::System.Serializable]
        [global::System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        public abstract class Source : global::System.IEquatable<global::Dramelin.Launcher.Mirrors.Source>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Dramelin.Launcher.Mirrors.Source>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The constructor is internal, so outside code cannot derive further cases; values are
            /// made through NewListed and NewFixed.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Source))]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal Source()
            {
            }

            /// <summary>
            /// Creates the Listed case (tag 0); _builtIn is kept as the fallback that accepted
            /// compares against.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static global::Dramelin.Launcher.Mirrors.Source NewListed(global::Dramelin.Launcher.MirrorList _builtIn)
            {
                return new global::Dramelin.Launcher.Mirrors.Source.Listed(_builtIn);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsListed
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // known and refresh test this to decide whether mirror lists are loaded,
                    // fetched and saved.
                    return this is global::Dramelin.Launcher.Mirrors.Source.Listed;
                }
            }

            /// <summary>
            /// Creates the Fixed case (tag 1); the list is returned by known exactly as given here.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public static global::Dramelin.Launcher.Mirrors.Source NewFixed(FSharpList<global::Dramelin.Launcher.MirrorEntry> item)
            {
                return new global::Dramelin.Launcher.Mirrors.Source.Fixed(item);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public bool IsFixed
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this is global::Dramelin.Launcher.Mirrors.Source.Fixed;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public int Tag
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Gives 0 for Listed and 1 for Fixed, matching Tags; any instance that is not
                    // Fixed is reported as Listed.
                    return !(this is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Runtime.CompilerServices.SpecialName]
            internal object __DebugDisplay()
            {
                // Backs the DebuggerDisplay attribute; the format string prints the value through
                // F# structured formatting.
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Source,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Source,string>,global::Microsoft.FSharp.Core.Unit,string,string,string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // %+A prints the case name and its field through F# structured formatting.
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Source,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Source,string>,global::Microsoft.FSharp.Core.Unit,string,string,global::Dramelin.Launcher.Mirrors.Source>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by case first, Listed before Fixed, then by the field using the F# generic
            /// comparer. An instance compared with null gives 1, so null sorts first.
            /// </summary>
            public int CompareTo(global::Dramelin.Launcher.Mirrors.Source obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int typeFlag = !(this is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        int tag = !(obj is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Source.Listed listed)
                            {
                                global::Dramelin.Launcher.Mirrors.Source.Listed otherListed = (global::Dramelin.Launcher.Mirrors.Source.Listed)obj;
                                System.Collections.IComparer gencomp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                                global::Dramelin.Launcher.MirrorList _builtIn = listed._builtIn;
                                global::Dramelin.Launcher.MirrorList otherBuiltIn = otherListed._builtIn;
                                return _builtIn.CompareTo(otherBuiltIn, gencomp);
                            }
                            global::Dramelin.Launcher.Mirrors.Source.Fixed fixedCase = (global::Dramelin.Launcher.Mirrors.Source.Fixed)this;
                            global::Dramelin.Launcher.Mirrors.Source.Fixed otherFixed = (global::Dramelin.Launcher.Mirrors.Source.Fixed)obj;
                            System.Collections.IComparer gencomp1 = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> item = fixedCase.item;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> otherEntries = otherFixed.item;
                            return item.CompareTo(otherEntries, gencomp1);
                        }
                        // Different cases: 0 - 1 = -1 when this is Listed and obj is Fixed, and +1
                        // the other way around.
                        return typeFlag - tag;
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
            /// A non-null argument that is not a Source fails the cast with InvalidCastException;
            /// null goes on to the typed overload.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((global::Dramelin.Launcher.Mirrors.Source)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, except that the given comparer is passed down
            /// to the field comparison instead of the F# generic comparer.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                global::Dramelin.Launcher.Mirrors.Source source = (global::Dramelin.Launcher.Mirrors.Source)obj;
                if (this != null)
                {
                    if (source != null)
                    {
                        int typeFlag = !(this is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        int tag = !(source is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Source.Listed listed)
                            {
                                global::Dramelin.Launcher.Mirrors.Source.Listed otherListed = (global::Dramelin.Launcher.Mirrors.Source.Listed)source;
                                global::Dramelin.Launcher.MirrorList _builtIn = listed._builtIn;
                                global::Dramelin.Launcher.MirrorList otherBuiltIn = otherListed._builtIn;
                                return _builtIn.CompareTo(otherBuiltIn, comp);
                            }
                            global::Dramelin.Launcher.Mirrors.Source.Fixed fixedCase = (global::Dramelin.Launcher.Mirrors.Source.Fixed)this;
                            global::Dramelin.Launcher.Mirrors.Source.Fixed otherFixed = (global::Dramelin.Launcher.Mirrors.Source.Fixed)source;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> item = fixedCase.item;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> otherEntries = otherFixed.item;
                            return item.CompareTo(otherEntries, comp);
                        }
                        return typeFlag - tag;
                    }
                    return 1;
                }
                if (source != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// The case number seeds the mix: Listed adds (0&lt;&lt;6)+(0&gt;&gt;2) = 0 and Fixed
            /// adds (1&lt;&lt;6)+(1&gt;&gt;2) = 64. Two cases whose fields hash alike therefore
            /// still differ. The sums wrap around on int overflow, since C# arithmetic is unchecked
            /// by default.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (this is global::Dramelin.Launcher.Mirrors.Source.Listed listed)
                    {
                        int num = 0;
                        global::Dramelin.Launcher.MirrorList _builtIn = listed._builtIn;
                        return -1640531527 + (_builtIn.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    }
                    global::Dramelin.Launcher.Mirrors.Source.Fixed fixedCase = (global::Dramelin.Launcher.Mirrors.Source.Fixed)this;
                    int num1 = 1;
                    FSharpList<global::Dramelin.Launcher.MirrorEntry> item = fixedCase.item;
                    return -1640531527 + (item.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
                }
                return 0;
            }

            /// <summary>
            /// Uses the F# generic equality comparer, so this hash agrees with Equals called with
            /// that same comparer.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal only when both values are the same case and their fields are equal under comp;
            /// two nulls count as equal, and null against an instance does not.
            /// </summary>
            public bool Equals(global::Dramelin.Launcher.Mirrors.Source obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int typeFlag = !(this is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        int tag = !(obj is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Source.Listed listed)
                            {
                                global::Dramelin.Launcher.Mirrors.Source.Listed otherListed = (global::Dramelin.Launcher.Mirrors.Source.Listed)obj;
                                global::Dramelin.Launcher.MirrorList _builtIn = listed._builtIn;
                                global::Dramelin.Launcher.MirrorList otherBuiltIn = otherListed._builtIn;
                                return _builtIn.Equals(otherBuiltIn, comp);
                            }
                            global::Dramelin.Launcher.Mirrors.Source.Fixed fixedCase = (global::Dramelin.Launcher.Mirrors.Source.Fixed)this;
                            global::Dramelin.Launcher.Mirrors.Source.Fixed otherFixed = (global::Dramelin.Launcher.Mirrors.Source.Fixed)obj;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> item = fixedCase.item;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> otherEntries = otherFixed.item;
                            return item.Equals(otherEntries, comp);
                        }
                        return false;
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Returns false for null or for an object that is not a Source, rather than throwing.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Source source))
                {
                    return false;
                }
                return this.Equals(source, comp);
            }

            /// <summary>
            /// Fixed compares its entry lists with F# equivalence-relation equality, while Listed
            /// delegates to MirrorList.Equals.
            /// </summary>
            public bool Equals(global::Dramelin.Launcher.Mirrors.Source obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int typeFlag = !(this is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        int tag = !(obj is global::Dramelin.Launcher.Mirrors.Source.Fixed) ? 0 : 1;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Source.Listed listed)
                            {
                                global::Dramelin.Launcher.Mirrors.Source.Listed otherListed = (global::Dramelin.Launcher.Mirrors.Source.Listed)obj;
                                global::Dramelin.Launcher.MirrorList _builtIn = listed._builtIn;
                                global::Dramelin.Launcher.MirrorList otherBuiltIn = otherListed._builtIn;
                                return _builtIn.Equals(otherBuiltIn);
                            }
                            global::Dramelin.Launcher.Mirrors.Source.Fixed fixedCase = (global::Dramelin.Launcher.Mirrors.Source.Fixed)this;
                            global::Dramelin.Launcher.Mirrors.Source.Fixed otherFixed = (global::Dramelin.Launcher.Mirrors.Source.Fixed)obj;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> item = fixedCase.item;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> otherEntries = otherFixed.item;
                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<global::Dramelin.Launcher.MirrorEntry>>(item, otherEntries);
                        }
                        return false;
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Overrides object equality so Source values compare by case and content wherever .NET
            /// collections use Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Source source))
                {
                    return false;
                }
                return this.Equals(source);
            }

            /// <summary>
            /// The Listed case; _builtIn is the list handed to accepted when this source is
            /// resolved.
            /// </summary>
            [global::System.Serializable]
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerTypeProxy(typeof(Dramelin.Launcher.Mirrors.Source.ListedDebugView))]
            [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Listed : Dramelin.Launcher.Mirrors.Source
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly global::Dramelin.Launcher.MirrorList _builtIn;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Source))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal Listed(global::Dramelin.Launcher.MirrorList _builtIn)
                {
                    this._builtIn = _builtIn;
                }

                /// <summary>
                /// Public read access to the built-in list; the backing field is internal and
                /// hidden from the debugger.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public global::Dramelin.Launcher.MirrorList builtIn
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this._builtIn;
                    }
                }
            }

            /// <summary>
            /// The Fixed case; item is the entry list that known returns unchanged.
            /// </summary>
            [global::System.Serializable]
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerTypeProxy(typeof(Dramelin.Launcher.Mirrors.Source.FixedDebugView))]
            [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Fixed : Dramelin.Launcher.Mirrors.Source
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly FSharpList<global::Dramelin.Launcher.MirrorEntry> item;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Source))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal Fixed(FSharpList<global::Dramelin.Launcher.MirrorEntry> item)
                {
                    this.item = item;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public FSharpList<global::Dramelin.Launcher.MirrorEntry> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for Listed: it shows builtIn in place of the hidden field.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            internal class ListedDebugView
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal global::Dramelin.Launcher.Mirrors.Source.Listed _obj;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Source))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public ListedDebugView(global::Dramelin.Launcher.Mirrors.Source.Listed obj)
                {
                    this._obj = obj;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public global::Dramelin.Launcher.MirrorList builtIn
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this._obj.builtIn;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for Fixed: it shows Item in place of the hidden field.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            internal class FixedDebugView
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal global::Dramelin.Launcher.Mirrors.Source.Fixed _obj;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Source))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public FixedDebugView(global::Dramelin.Launcher.Mirrors.Source.Fixed obj)
                {
                    this._obj = obj;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public FSharpList<global::Dramelin.Launcher.MirrorEntry> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item;
                    }
                }
            }

            /// <summary>
            /// The tag numbers of the Source cases, the same values that Tag returns.
            /// </summary>
            public static class Tags
            {
                public const int Listed = 0;
                public const int Fixed = 1;
            }
        }

        /// <summary>
        /// Starts one item's work with the shared stop token and keeps the item next to its task,
        /// so gather can pair each finished result with the item that produced it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class StartWorkClosure<a, r> : FSharpFunc<a, Tuple<a, Task<r>>>
        {
            public FSharpFunc<a, FSharpFunc<CancellationToken, Task<r>>> work;

            public CancellationTokenSource stop;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal StartWorkClosure(FSharpFunc<a, FSharpFunc<CancellationToken, Task<r>>> work, CancellationTokenSource stop)
            {
                this.work = work;
                this.stop = stop;
            }

            public override Tuple<a, Task<r>> Invoke(a item)
            {
                // InvokeFast applies the curried work function to both arguments in a single call
                // when the function object supports that. The task is started here, while Map
                // runs, not when it is later awaited.
                return new Tuple<a, Task<r>>(item, FSharpFunc<a, CancellationToken>.InvokeFast<Task<r>>(this.work, item, this.stop.Token));
            }
        }

        /// <summary>
        /// The fold step behind newest: it keeps best while best's key is greater than or equal to
        /// doc's; otherwise doc becomes the new best.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NewestFolder<T> : OptimizedClosures.FSharpFunc<FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<T>>, global::Dramelin.Launcher.Mirror.SignedDocument<T>, FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<T>>>
        {
            public FSharpFunc<T, string> publishedAt;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NewestFolder(FSharpFunc<T, string> publishedAt)
            {
                this.publishedAt = publishedAt;
            }

            public override FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<T>> Invoke(FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<T>> best, global::Dramelin.Launcher.Mirror.SignedDocument<T> doc)
            {
                if (best != null)
                {
                    global::Dramelin.Launcher.Mirror.SignedDocument<T> value = best.Value;
                    // Using greater-or-equal here, not greater, is what makes the earlier document
                    // win ties. Keys are compared as strings, so "ab" ranks below "b".
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<string>(this.publishedAt.Invoke(value.DocumentValue), this.publishedAt.Invoke(doc.DocumentValue)))
                    {
                        return best;
                    }
                }
                // Reached for the first document, when best is None, and for every document with a
                // strictly greater key.
                return FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<T>>.Some(doc);
            }
        }

        /// <summary>
        /// The outcome of a refresh for one mirror: the mirror, its index publishedAt or the error
        /// (None when it gave no index result), and the round-trip time, requested only when there
        /// is a result.
        /// </summary>
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class Answer : global::System.IEquatable<global::Dramelin.Launcher.Mirrors.Answer>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Dramelin.Launcher.Mirrors.Answer>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Dramelin.Launcher.MirrorEntry mirror;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> index;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<TimeSpan> roundTrip;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public global::Dramelin.Launcher.MirrorEntry Mirror
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.mirror;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> Index
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.index;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public FSharpOption<TimeSpan> RoundTrip
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.roundTrip;
                }
            }

            /// <summary>
            /// The parameter index is stored in the field index, and Index reads that field back.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Answer))]
            public Answer(global::Dramelin.Launcher.MirrorEntry mirror, FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> index, FSharpOption<TimeSpan> roundTrip)
            {
                this.mirror = mirror;
                this.index = index;
                this.roundTrip = roundTrip;
            }

            public override string ToString()
            {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Dramelin.Launcher.Mirrors.Answer,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<global::Dramelin.Launcher.Mirrors.Answer,string>,Unit,string,string,global::Dramelin.Launcher.Mirrors.Answer>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by mirror, then index, then roundTrip; the first non-zero comparison decides.
            /// Under F# generic comparison a None sorts before any Some.
            /// </summary>
            public int CompareTo(global::Dramelin.Launcher.Mirrors.Answer obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        System.Collections.IComparer gencomp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        global::Dramelin.Launcher.MirrorEntry mirror = this.mirror;
                        global::Dramelin.Launcher.MirrorEntry otherMirror = obj.mirror;
                        int num = mirror.CompareTo(otherMirror, gencomp);
                        if (num != 0)
                        {
                            return num;
                        }
                        FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> _index = this.index;
                        FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> _indexs = obj.index;
                        int num1 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, _index, _indexs);
                        if (num1 != 0)
                        {
                            return num1;
                        }
                        FSharpOption<TimeSpan> _roundTrip = this.roundTrip;
                        FSharpOption<TimeSpan> _roundTrips = obj.roundTrip;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<TimeSpan>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, _roundTrip, _roundTrips);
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
                return this.CompareTo((global::Dramelin.Launcher.Mirrors.Answer)obj);
            }

            /// <summary>
            /// Same field order as the typed CompareTo, but each field is compared with the given
            /// comparer; a non-Answer argument throws on the cast.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                global::Dramelin.Launcher.Mirrors.Answer answer = (global::Dramelin.Launcher.Mirrors.Answer)obj;
                if (this != null)
                {
                    if (answer != null)
                    {
                        global::Dramelin.Launcher.MirrorEntry mirror = this.mirror;
                        global::Dramelin.Launcher.MirrorEntry otherMirror = answer.mirror;
                        int num = mirror.CompareTo(otherMirror, comp);
                        if (num != 0)
                        {
                            return num;
                        }
                        FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> _index = this.index;
                        FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> _indexs = answer.index;
                        int num1 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>>>(comp, _index, _indexs);
                        if (num1 != 0)
                        {
                            return num1;
                        }
                        FSharpOption<TimeSpan> _roundTrip = this.roundTrip;
                        FSharpOption<TimeSpan> _roundTrips = answer.roundTrip;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<TimeSpan>>(comp, _roundTrip, _roundTrips);
                    }
                    return 1;
                }
                if (answer != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Mixes the fields in reverse order, roundTrip first and mirror last. Each step adds
            /// the constant, the field's hash and (num&lt;&lt;6)+(num&gt;&gt;2) of the running
            /// value, which is 0 on the first step.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    FSharpOption<TimeSpan> _roundTrip = this.roundTrip;
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<TimeSpan>>(comp, _roundTrip) + ((num << 6) + (num >> 2)));
                    FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>> _index = this.index;
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>>>(comp, _index) + ((num << 6) + (num >> 2)));
                    global::Dramelin.Launcher.MirrorEntry mirror = this.mirror;
                    return -1640531527 + (mirror.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal when mirror, index and roundTrip are all equal under comp, checked in that
            /// order and stopping at the first difference.
            /// </summary>
            public bool Equals(global::Dramelin.Launcher.Mirrors.Answer obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        global::Dramelin.Launcher.MirrorEntry mirror = this.mirror;
                        global::Dramelin.Launcher.MirrorEntry otherMirror = obj.mirror;
                        return mirror.Equals(otherMirror, comp) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>>>(comp, this.index, obj.index) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<TimeSpan>>(comp, this.roundTrip, obj.roundTrip);
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Answer answer))
                {
                    return false;
                }
                return this.Equals(answer, comp);
            }

            /// <summary>
            /// The same field checks with F# equivalence-relation equality, used by the IEquatable
            /// and object overloads.
            /// </summary>
            public bool Equals(global::Dramelin.Launcher.Mirrors.Answer obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        global::Dramelin.Launcher.MirrorEntry mirror = this.mirror;
                        global::Dramelin.Launcher.MirrorEntry otherMirror = obj.mirror;
                        return mirror.Equals(otherMirror) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<FSharpResult<string, global::Dramelin.Launcher.UpdateError>>>(this.index, obj.index) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<TimeSpan>>(this.roundTrip, obj.roundTrip);
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Answer answer))
                {
                    return false;
                }
                return this.Equals(answer);
            }
        }

        /// <summary>
        /// The result of refresh: the chosen index or the error, the mirrors that gave an Ok index,
        /// and one Answer for each distinct mirror url asked.
        /// </summary>
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class Refreshed : global::System.IEquatable<global::Dramelin.Launcher.Mirrors.Refreshed>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Dramelin.Launcher.Mirrors.Refreshed>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> index;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpList<global::Dramelin.Launcher.MirrorEntry> mirrors;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpList<global::Dramelin.Launcher.Mirrors.Answer> answers;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> Index
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.index;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public FSharpList<global::Dramelin.Launcher.MirrorEntry> Mirrors
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.mirrors;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public FSharpList<global::Dramelin.Launcher.Mirrors.Answer> Answers
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.answers;
                }
            }

            [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Refreshed))]
            public Refreshed(FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> index, FSharpList<global::Dramelin.Launcher.MirrorEntry> mirrors, FSharpList<global::Dramelin.Launcher.Mirrors.Answer> answers)
            {
                this.index = index;
                this.mirrors = mirrors;
                this.answers = answers;
            }

            public override string ToString()
            {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Dramelin.Launcher.Mirrors.Refreshed,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<global::Dramelin.Launcher.Mirrors.Refreshed,string>,Unit,string,string,global::Dramelin.Launcher.Mirrors.Refreshed>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by index, then mirrors, then answers, each compared with the F# generic
            /// comparer; the first non-zero result decides.
            /// </summary>
            public int CompareTo(global::Dramelin.Launcher.Mirrors.Refreshed obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        System.Collections.IComparer gencomp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> index = this.index;
                        FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> otherIndex = obj.index;
                        int num = index.CompareTo(otherIndex, gencomp);
                        if (num != 0)
                        {
                            return num;
                        }
                        gencomp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        FSharpList<global::Dramelin.Launcher.MirrorEntry> mirrors = this.mirrors;
                        FSharpList<global::Dramelin.Launcher.MirrorEntry> otherMirrors = obj.mirrors;
                        int num1 = mirrors.CompareTo(otherMirrors, gencomp);
                        if (num1 != 0)
                        {
                            return num1;
                        }
                        gencomp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        FSharpList<global::Dramelin.Launcher.Mirrors.Answer> answers = this.answers;
                        FSharpList<global::Dramelin.Launcher.Mirrors.Answer> otherAnswers = obj.answers;
                        return answers.CompareTo(otherAnswers, gencomp);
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
                return this.CompareTo((global::Dramelin.Launcher.Mirrors.Refreshed)obj);
            }

            /// <summary>
            /// Same order as the typed CompareTo, passing the given comparer to each field; a
            /// non-Refreshed argument throws on the cast.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                global::Dramelin.Launcher.Mirrors.Refreshed refreshed = (global::Dramelin.Launcher.Mirrors.Refreshed)obj;
                if (this != null)
                {
                    if (refreshed != null)
                    {
                        FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> index = this.index;
                        FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> otherIndex = refreshed.index;
                        int num = index.CompareTo(otherIndex, comp);
                        if (num != 0)
                        {
                            return num;
                        }
                        FSharpList<global::Dramelin.Launcher.MirrorEntry> mirrors = this.mirrors;
                        FSharpList<global::Dramelin.Launcher.MirrorEntry> otherMirrors = refreshed.mirrors;
                        int num1 = mirrors.CompareTo(otherMirrors, comp);
                        if (num1 != 0)
                        {
                            return num1;
                        }
                        FSharpList<global::Dramelin.Launcher.Mirrors.Answer> answers = this.answers;
                        FSharpList<global::Dramelin.Launcher.Mirrors.Answer> otherAnswers = refreshed.answers;
                        return answers.CompareTo(otherAnswers, comp);
                    }
                    return 1;
                }
                if (refreshed != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Mixes answers first, then mirrors, then index, each step combining the running value
            /// the same way as in Answer.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    FSharpList<global::Dramelin.Launcher.Mirrors.Answer> answers = this.answers;
                    num = -1640531527 + (answers.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    FSharpList<global::Dramelin.Launcher.MirrorEntry> mirrors = this.mirrors;
                    num = -1640531527 + (mirrors.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    int num1 = -1640531527;
                    FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> index = this.index;
                    return num1 + (index.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal only when index, mirrors and answers are equal under comp, checked in that
            /// order.
            /// </summary>
            public bool Equals(global::Dramelin.Launcher.Mirrors.Refreshed obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> index = this.index;
                        FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> otherIndex = obj.index;
                        if (index.Equals(otherIndex, comp))
                        {
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> mirrors = this.mirrors;
                            FSharpList<global::Dramelin.Launcher.MirrorEntry> otherMirrors = obj.mirrors;
                            if (mirrors.Equals(otherMirrors, comp))
                            {
                                FSharpList<global::Dramelin.Launcher.Mirrors.Answer> answers = this.answers;
                                FSharpList<global::Dramelin.Launcher.Mirrors.Answer> otherAnswers = obj.answers;
                                return answers.Equals(otherAnswers, comp);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Refreshed refreshed))
                {
                    return false;
                }
                return this.Equals(refreshed, comp);
            }

            /// <summary>
            /// The same three field checks with F# equivalence-relation equality.
            /// </summary>
            public bool Equals(global::Dramelin.Launcher.Mirrors.Refreshed obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>(this.index, obj.index) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<global::Dramelin.Launcher.MirrorEntry>>(this.mirrors, obj.mirrors) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<global::Dramelin.Launcher.Mirrors.Answer>>(this.answers, obj.answers);
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Refreshed refreshed))
                {
                    return false;
                }
                return this.Equals(refreshed);
            }
        }

        /// <summary>
        /// What one refresh item produced: IndexReply carries an index fetch result and ListReply a
        /// mirror-list fetch result. Wrapping both lets one gather call run index and list fetches
        /// together.
        /// </summary>
        [global::System.Serializable]
        [global::System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
        internal abstract class Reply : global::System.IEquatable<global::Dramelin.Launcher.Mirrors.Reply>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Dramelin.Launcher.Mirrors.Reply>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Reply))]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal Reply()
            {
            }

            /// <summary>
            /// Creates IndexReply (tag 0); RefreshWork uses it for items whose flag is false.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal static global::Dramelin.Launcher.Mirrors.Reply NewIndexReply(FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> item)
            {
                return new global::Dramelin.Launcher.Mirrors.Reply.IndexReply(item);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal bool IsIndexReply
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this is global::Dramelin.Launcher.Mirrors.Reply.IndexReply;
                }
            }

            /// <summary>
            /// Creates ListReply (tag 1); RefreshWork uses it for items whose flag is true.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal static global::Dramelin.Launcher.Mirrors.Reply NewListReply(FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> item)
            {
                return new global::Dramelin.Launcher.Mirrors.Reply.ListReply(item);
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal bool IsListReply
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this is global::Dramelin.Launcher.Mirrors.Reply.ListReply;
                }
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal int Tag
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Gives 0 for IndexReply and 1 for ListReply; anything that is not a ListReply
                    // counts as an IndexReply.
                    return !(this is global::Dramelin.Launcher.Mirrors.Reply.ListReply) ? 0 : 1;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Runtime.CompilerServices.SpecialName]
            internal object __DebugDisplay()
            {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Reply,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Reply,string>,global::Microsoft.FSharp.Core.Unit,string,string,string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Reply,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Dramelin.Launcher.Mirrors.Reply,string>,global::Microsoft.FSharp.Core.Unit,string,string,global::Dramelin.Launcher.Mirrors.Reply>("%+A")).Invoke(this);
            }

            /// <summary>
            /// IndexReply sorts before ListReply; two replies of the same case are ordered by their
            /// Result fields.
            /// </summary>
            public int CompareTo(global::Dramelin.Launcher.Mirrors.Reply obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int typeFlag = this is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        int tag = obj is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply)
                            {
                                global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply1 = (global::Dramelin.Launcher.Mirrors.Reply.IndexReply)obj;
                                System.Collections.IComparer gencomp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> item = indexReply.item;
                                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> fSharpResult = indexReply1.item;
                                return item.CompareTo(fSharpResult, gencomp);
                            }
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)this;
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply1 = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)obj;
                            System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                            FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> item1 = listReply.item;
                            FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> fSharpResult1 = listReply1.item;
                            return item1.CompareTo(fSharpResult1, comparer);
                        }
                        // Different cases: 0 - 1 = -1 when this is an IndexReply and obj is a
                        // ListReply.
                        return typeFlag - tag;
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
                return this.CompareTo((global::Dramelin.Launcher.Mirrors.Reply)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, with the given comparer passed to the Result
            /// comparison.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                global::Dramelin.Launcher.Mirrors.Reply reply = (global::Dramelin.Launcher.Mirrors.Reply)obj;
                if (this != null)
                {
                    if (reply != null)
                    {
                        int typeFlag = this is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        int tag = reply is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply)
                            {
                                global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply1 = (global::Dramelin.Launcher.Mirrors.Reply.IndexReply)reply;
                                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> item = indexReply.item;
                                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> fSharpResult = indexReply1.item;
                                return item.CompareTo(fSharpResult, comp);
                            }
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)this;
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply1 = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)reply;
                            FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> item1 = listReply.item;
                            FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> fSharpResult1 = listReply1.item;
                            return item1.CompareTo(fSharpResult1, comp);
                        }
                        return typeFlag - tag;
                    }
                    return 1;
                }
                if (reply != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Case number 0 or 1 seeds the mix, adding 0 for IndexReply and 64 for ListReply, as
            /// in Source.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (this is global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply)
                    {
                        int num = 0;
                        int num1 = -1640531527;
                        FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> item = indexReply.item;
                        return num1 + (item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    }
                    global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)this;
                    int num2 = 1;
                    return -1640531527 + (listReply.item.GetHashCode(comp) + ((num2 << 6) + (num2 >> 2)));
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal only when both replies are the same case with equal Result fields under comp.
            /// </summary>
            internal bool Equals(global::Dramelin.Launcher.Mirrors.Reply obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int typeFlag = this is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        int tag = obj is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply)
                            {
                                global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply1 = (global::Dramelin.Launcher.Mirrors.Reply.IndexReply)obj;
                                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> item = indexReply.item;
                                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> fSharpResult = indexReply1.item;
                                return item.Equals(fSharpResult, comp);
                            }
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)this;
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply1 = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)obj;
                            FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> item1 = listReply.item;
                            FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> fSharpResult1 = listReply1.item;
                            return item1.Equals(fSharpResult1, comp);
                        }
                        return false;
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Reply reply))
                {
                    return false;
                }
                return this.Equals(reply, comp);
            }

            /// <summary>
            /// The same case test, then F# equivalence-relation equality on the Result field.
            /// </summary>
            public bool Equals(global::Dramelin.Launcher.Mirrors.Reply obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int typeFlag = this is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        int tag = obj is global::Dramelin.Launcher.Mirrors.Reply.ListReply ? 1 : 0;
                        if (typeFlag == tag)
                        {
                            if (this is global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply)
                            {
                                global::Dramelin.Launcher.Mirrors.Reply.IndexReply indexReply1 = (global::Dramelin.Launcher.Mirrors.Reply.IndexReply)obj;
                                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>(indexReply.item, indexReply1.item);
                            }
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)this;
                            global::Dramelin.Launcher.Mirrors.Reply.ListReply listReply1 = (global::Dramelin.Launcher.Mirrors.Reply.ListReply)obj;
                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError>>(listReply.item, listReply1.item);
                        }
                        return false;
                    }
                    return false;
                }
                if (obj != null)
                {
                    return false;
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                if (!(obj is global::Dramelin.Launcher.Mirrors.Reply reply))
                {
                    return false;
                }
                return this.Equals(reply);
            }

            /// <summary>
            /// Index reply case; item is the fetchIndex result, Ok with a signed index or Error.
            /// </summary>
            [global::System.Serializable]
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerTypeProxy(typeof(Dramelin.Launcher.Mirrors.Reply.IndexReplyDebugView))]
            [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class IndexReply : Dramelin.Launcher.Mirrors.Reply
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> item;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Reply))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal IndexReply(FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> item)
                {
                    this.item = item;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
            }

            /// <summary>
            /// Mirror-list reply case; item is the fetchMirrorList result, which refresh reads only
            /// when it is Ok.
            /// </summary>
            [global::System.Serializable]
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerTypeProxy(typeof(Dramelin.Launcher.Mirrors.Reply.ListReplyDebugView))]
            [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class ListReply : Dramelin.Launcher.Mirrors.Reply
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> item;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Reply))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal ListReply(FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> item)
                {
                    this.item = item;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy exposing the IndexReply result.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            internal class IndexReplyDebugView
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal global::Dramelin.Launcher.Mirrors.Reply.IndexReply _obj;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Reply))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public IndexReplyDebugView(global::Dramelin.Launcher.Mirrors.Reply.IndexReply obj)
                {
                    this._obj = obj;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy exposing the ListReply result.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            internal class ListReplyDebugView
            {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal global::Dramelin.Launcher.Mirrors.Reply.ListReply _obj;

                [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Dramelin.Launcher.Mirrors.Reply))]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public ListReplyDebugView(global::Dramelin.Launcher.Mirrors.Reply.ListReply obj)
                {
                    this._obj = obj;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList>, global::Dramelin.Launcher.UpdateError> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item;
                    }
                }
            }

            /// <summary>
            /// The tag numbers of the Reply cases, the same values that Tag returns.
            /// </summary>
            internal static class Tags
            {
                public const int IndexReply = 0;
                public const int ListReply = 1;
            }
        }

        /// <summary>
        /// Choose step for SelectIndexResults: it keeps (mirror, result) for an IndexReply and
        /// gives None for a ListReply. The second element of the item, of type a, is ignored.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IndexReplyChooser<a> : FSharpFunc<Tuple<Tuple<global::Dramelin.Launcher.MirrorEntry, a>, global::Dramelin.Launcher.Mirrors.Reply>, FSharpOption<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IndexReplyChooser()
            {
            }

            public override FSharpOption<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>> Invoke(Tuple<Tuple<global::Dramelin.Launcher.MirrorEntry, a>, global::Dramelin.Launcher.Mirrors.Reply> tupledArg)
            {
                Tuple<global::Dramelin.Launcher.MirrorEntry, a> item = tupledArg.Item1;
                global::Dramelin.Launcher.Mirrors.Reply reply = tupledArg.Item2;
                global::Dramelin.Launcher.MirrorEntry mirror = item.Item1;
                // Any reply that is not a ListReply is cast to IndexReply, since the union has no
                // third case.
                if (!(reply is global::Dramelin.Launcher.Mirrors.Reply.ListReply))
                {
                    return FSharpOption<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>>.Some(new Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>(mirror, ((global::Dramelin.Launcher.Mirrors.Reply.IndexReply)reply).item));
                }
                return null;
            }

            /// <summary>
            /// A shared instance for each type argument a; the chooser holds no state.
            /// </summary>
            internal static readonly global::Dramelin.Launcher.Mirrors.IndexReplyChooser<a> Instance = new global::Dramelin.Launcher.Mirrors.IndexReplyChooser<a>();
        }

        /// <summary>
        /// True for an Ok result or a Missing error, false for any other error; the same rule
        /// IndexAnswered applies to index replies.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ResultFilter : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ResultFilter()
            {
            }

            public override bool Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>> tupledArg)
            {
                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> result = tupledArg.Item2;
                // Tag 1 is Error; only then is the error's own tag inspected.
                if (result.Tag == 1)
                {
                    if (result.ErrorValue.Tag != global::Dramelin.Launcher.UpdateError.Tags.Missing)
                    {
                        return false;
                    }
                }
                return true;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.ResultFilter Instance = new global::Dramelin.Launcher.Mirrors.ResultFilter();
        }

        /// <summary>
        /// Keeps entries whose url matches none in before. refresh uses it to find the mirrors a
        /// new list adds. Example: before has urls A and B, the list has B and C, and only C is
        /// kept.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NotInBeforeFilter : FSharpFunc<global::Dramelin.Launcher.MirrorEntry, bool>
        {
            public FSharpList<global::Dramelin.Launcher.MirrorEntry> before;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NotInBeforeFilter(FSharpList<global::Dramelin.Launcher.MirrorEntry> before)
            {
                this.before = before;
            }

            public override bool Invoke(global::Dramelin.Launcher.MirrorEntry m)
            {
                // Scans all of before for each entry, so the work grows with the product of the
                // two list lengths.
                return !ListModule.Exists<global::Dramelin.Launcher.MirrorEntry>(new global::Dramelin.Launcher.Mirrors.SameUrlPredicate(m), this.before);
            }
        }

        /// <summary>
        /// URL-only match: two entries with equal url count as the same mirror, whatever their
        /// other fields hold.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SameUrlPredicate : FSharpFunc<global::Dramelin.Launcher.MirrorEntry, bool>
        {
            public global::Dramelin.Launcher.MirrorEntry m;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SameUrlPredicate(global::Dramelin.Launcher.MirrorEntry m)
            {
                this.m = m;
            }

            public override bool Invoke(global::Dramelin.Launcher.MirrorEntry k)
            {
                // url's structural Equals is called with the F# generic equality comparer, so
                // matching looks at url values, not at object identity.
                return k.url.Equals(this.m.url, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Returns the same publishedAt field that accepted compares, so newest and accepted rank mirror
        /// lists by one key.
        /// </summary>
        [global::System.Serializable]
        internal sealed class MirrorListVersionSelector : FSharpFunc<global::Dramelin.Launcher.MirrorList, string>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal MirrorListVersionSelector()
            {
            }

            public override string Invoke(global::Dramelin.Launcher.MirrorList l)
            {
                return l.publishedAt;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.MirrorListVersionSelector Instance = new global::Dramelin.Launcher.Mirrors.MirrorListVersionSelector();
        }

        /// <summary>
        /// Captures the arguments for Install.saveMirrors so the save can run as a unit function.
        /// refresh invokes it once, right after it accepts a newer list.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SaveMirrorsClosure : FSharpFunc<Unit, Task<Unit>>
        {
            public FSharpList<Minisign.PublicKey> keys;

            public global::Dramelin.Launcher.Install.Layout layout;

            public CancellationToken ct;

            public global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList> doc;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SaveMirrorsClosure(FSharpList<Minisign.PublicKey> keys, global::Dramelin.Launcher.Install.Layout layout, CancellationToken ct, global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.MirrorList> doc)
            {
                this.keys = keys;
                this.layout = layout;
                this.ct = ct;
                this.doc = doc;
            }

            public override Task<Unit> Invoke(Unit unitVar0)
            {
                // The stored values are passed in the order saveMirrors takes them: layout, keys,
                // doc, then ct.
                return global::Dramelin.Launcher.Install.saveMirrors(this.layout, this.keys, this.doc, this.ct);
            }
        }

        /// <summary>
        /// Keeps the document of an Ok index result and drops errors, which Missing is one of.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SuccessfulIndexChooser : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>, FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SuccessfulIndexChooser()
            {
            }

            public override FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>> Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>> tupledArg)
            {
                FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError> result = tupledArg.Item2;
                // Tag 1 is Error, so this branch is the Ok case.
                if (result.Tag != 1)
                {
                    return FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>>.Some(result.ResultValue);
                }
                return null;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.SuccessfulIndexChooser Instance = new global::Dramelin.Launcher.Mirrors.SuccessfulIndexChooser();
        }

        /// <summary>
        /// Returns publishedAt, the same field ExtractIndexVersion puts in Ok.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IndexPublishedAtSelector : FSharpFunc<global::Dramelin.Launcher.Index, string>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IndexPublishedAtSelector()
            {
            }

            public override string Invoke(global::Dramelin.Launcher.Index ix)
            {
                return ix.publishedAt;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.IndexPublishedAtSelector Instance = new global::Dramelin.Launcher.Mirrors.IndexPublishedAtSelector();
        }

        /// <summary>
        /// Identity function used with List.choose to drop None entries. For [fetched; held] with
        /// held None, only fetched remains, and newest then returns it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IdentityOption : FSharpFunc<FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>>, FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IdentityOption()
            {
            }

            public override FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>> Invoke(FSharpOption<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>> x)
            {
                return x;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.IdentityOption Instance = new global::Dramelin.Launcher.Mirrors.IdentityOption();
        }

        /// <summary>
        /// Same projection as IndexPublishedAtSelector: it returns publishedAt.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IndexPublishedAtProjector : FSharpFunc<global::Dramelin.Launcher.Index, string>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IndexPublishedAtProjector()
            {
            }

            public override string Invoke(global::Dramelin.Launcher.Index ix)
            {
                return ix.publishedAt;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.IndexPublishedAtProjector Instance = new global::Dramelin.Launcher.Mirrors.IndexPublishedAtProjector();
        }

        /// <summary>
        /// Pulls out the error of each failed result, in order and of any tag, Missing included.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ErrorChooser : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>, FSharpOption<global::Dramelin.Launcher.UpdateError>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ErrorChooser()
            {
            }

            public override FSharpOption<global::Dramelin.Launcher.UpdateError> Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>> tupledArg)
            {
                if (tupledArg.Item2.Tag != 0)
                {
                    return FSharpOption<global::Dramelin.Launcher.UpdateError>.Some(tupledArg.Item2.ErrorValue);
                }
                return null;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.ErrorChooser Instance = new global::Dramelin.Launcher.Mirrors.ErrorChooser();
        }

        /// <summary>
        /// True for an UpdateError whose tag number is above Missing's; Missing and every tag below
        /// it give false.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NonTransientErrorFilter : FSharpFunc<global::Dramelin.Launcher.UpdateError, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NonTransientErrorFilter()
            {
            }

            public override bool Invoke(global::Dramelin.Launcher.UpdateError error)
            {
                bool flag;
                // This depends on the order of UpdateError's cases, so moving a case to the other
                // side of Missing changes which error refresh reports first.
                if (error.Tag > global::Dramelin.Launcher.UpdateError.Tags.Missing)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
                return flag;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.NonTransientErrorFilter Instance = new global::Dramelin.Launcher.Mirrors.NonTransientErrorFilter();
        }

        /// <summary>
        /// True only for Missing; refresh uses it as the second choice when no error has a tag
        /// above Missing.
        /// </summary>
        [global::System.Serializable]
        internal sealed class MissingErrorFilter : FSharpFunc<global::Dramelin.Launcher.UpdateError, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal MissingErrorFilter()
            {
            }

            public override bool Invoke(global::Dramelin.Launcher.UpdateError error)
            {
                bool flag;
                if (error.Tag != global::Dramelin.Launcher.UpdateError.Tags.Missing)
                {
                    flag = false;
                }
                else
                {
                    flag = true;
                }
                return flag;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.MissingErrorFilter Instance = new global::Dramelin.Launcher.Mirrors.MissingErrorFilter();
        }

        /// <summary>
        /// Captures the arguments for Install.saveIndex; refresh invokes it only when the fetched
        /// index beats held.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SaveIndexClosure : FSharpFunc<Unit, Task<Unit>>
        {
            public FSharpList<Minisign.PublicKey> keys;

            public global::Dramelin.Launcher.Install.Layout layout;

            public global::Dramelin.Launcher.Channel channel;

            public CancellationToken ct;

            public global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index> doc;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SaveIndexClosure(FSharpList<Minisign.PublicKey> keys, global::Dramelin.Launcher.Install.Layout layout, global::Dramelin.Launcher.Channel channel, CancellationToken ct, global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index> doc)
            {
                this.keys = keys;
                this.layout = layout;
                this.channel = channel;
                this.ct = ct;
                this.doc = doc;
            }

            public override Task<Unit> Invoke(Unit unitVar0)
            {
                // The channel is passed, so the saved index is stored for that channel.
                return global::Dramelin.Launcher.Install.saveIndex(this.layout, this.keys, this.channel, this.doc, this.ct);
            }
        }

        /// <summary>
        /// URL-only match used by IsMirrorInForce, the same test as SameUrlPredicate.
        /// </summary>
        [global::System.Serializable]
        internal sealed class MatchesEntryUrl : FSharpFunc<global::Dramelin.Launcher.MirrorEntry, bool>
        {
            public global::Dramelin.Launcher.MirrorEntry m;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal MatchesEntryUrl(global::Dramelin.Launcher.MirrorEntry m)
            {
                this.m = m;
            }

            public override bool Invoke(global::Dramelin.Launcher.MirrorEntry k)
            {
                return k.url.Equals(this.m.url, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Choose step for the Refreshed mirrors: it yields the mirror of an Ok result when its url
        /// is among inForce or extras, otherwise None.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NewMirrorChooser : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>, FSharpOption<global::Dramelin.Launcher.MirrorEntry>>
        {
            public FSharpList<global::Dramelin.Launcher.MirrorEntry> extras;

            public FSharpList<global::Dramelin.Launcher.MirrorEntry> inForce;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NewMirrorChooser(FSharpList<global::Dramelin.Launcher.MirrorEntry> extras, FSharpList<global::Dramelin.Launcher.MirrorEntry> inForce)
            {
                this.extras = extras;
                this.inForce = inForce;
            }

            public override FSharpOption<global::Dramelin.Launcher.MirrorEntry> Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>> tupledArg)
            {
                global::Dramelin.Launcher.MirrorEntry mirror = tupledArg.Item1;
                // Tag 1 is Error, so Missing and every other error drop the mirror.
                if (tupledArg.Item2.Tag != 1 && global::Dramelin.Launcher.Mirrors.IsMirrorInForce(this.extras, this.inForce, mirror))
                {
                    return FSharpOption<global::Dramelin.Launcher.MirrorEntry>.Some(mirror);
                }
                return null;
            }
        }

        /// <summary>
        /// The key for DistinctBy in refresh: entries with the same url collapse to their first
        /// occurrence, so each url gets one Answer.
        /// </summary>
        [global::System.Serializable]
        internal sealed class EntryUrlSelector : FSharpFunc<global::Dramelin.Launcher.MirrorEntry, global::Dramelin.Launcher.MirrorUrl>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal EntryUrlSelector()
            {
            }

            public override global::Dramelin.Launcher.MirrorUrl Invoke(global::Dramelin.Launcher.MirrorEntry m)
            {
                return m.url;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.EntryUrlSelector Instance = new global::Dramelin.Launcher.Mirrors.EntryUrlSelector();
        }

        /// <summary>
        /// Keeps an entry whose url matches none in gave, compared with GaveUrlMatcher.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NotAlreadyGivenFilter : FSharpFunc<global::Dramelin.Launcher.MirrorEntry, bool>
        {
            public FSharpList<global::Dramelin.Launcher.MirrorEntry> gave;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NotAlreadyGivenFilter(FSharpList<global::Dramelin.Launcher.MirrorEntry> gave)
            {
                this.gave = gave;
            }

            public override bool Invoke(global::Dramelin.Launcher.MirrorEntry m)
            {
                return !ListModule.Exists<global::Dramelin.Launcher.MirrorEntry>(new global::Dramelin.Launcher.Mirrors.GaveUrlMatcher(m), this.gave);
            }
        }

        /// <summary>
        /// URL-only match against one captured entry m.
        /// </summary>
        [global::System.Serializable]
        internal sealed class GaveUrlMatcher : FSharpFunc<global::Dramelin.Launcher.MirrorEntry, bool>
        {
            public global::Dramelin.Launcher.MirrorEntry m;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal GaveUrlMatcher(global::Dramelin.Launcher.MirrorEntry m)
            {
                this.m = m;
            }

            public override bool Invoke(global::Dramelin.Launcher.MirrorEntry g)
            {
                return g.url.Equals(this.m.url, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Matches a (mirror, result) pair by the mirror's url; refresh uses it to find a mirror's
        /// first result for its Answer.
        /// </summary>
        [global::System.Serializable]
        internal sealed class TupleUrlMatcher : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>, bool>
        {
            public global::Dramelin.Launcher.MirrorEntry m;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TupleUrlMatcher(global::Dramelin.Launcher.MirrorEntry m)
            {
                this.m = m;
            }

            public override bool Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>> tupledArg)
            {
                return tupledArg.Item1.url.Equals(this.m.url, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
        }

        /// <summary>
        /// Turns a (mirror, result) pair into an Answer's index value through ExtractIndexVersion;
        /// the mirror is dropped.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IndexVersionMapper : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>>, FSharpResult<string, global::Dramelin.Launcher.UpdateError>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IndexVersionMapper()
            {
            }

            public override FSharpResult<string, global::Dramelin.Launcher.UpdateError> Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<global::Dramelin.Launcher.Mirror.SignedDocument<global::Dramelin.Launcher.Index>, global::Dramelin.Launcher.UpdateError>> x)
            {
                return global::Dramelin.Launcher.Mirrors.ExtractIndexVersion(x.Item2);
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.IndexVersionMapper Instance = new global::Dramelin.Launcher.Mirrors.IndexVersionMapper();
        }

        /// <summary>
        /// Two-argument work for holding's gather: it probes one mirror for the manifest at
        /// entry.manifestPath on the captured channel.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ProbeClosure : OptimizedClosures.FSharpFunc<global::Dramelin.Launcher.MirrorEntry, CancellationToken, Task<FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>>>
        {
            public global::Dramelin.Launcher.Mirror.MirrorClient client;

            public global::Dramelin.Launcher.Channel channel;

            public global::Dramelin.Launcher.IndexVersion entry;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ProbeClosure(global::Dramelin.Launcher.Mirror.MirrorClient client, global::Dramelin.Launcher.Channel channel, global::Dramelin.Launcher.IndexVersion entry)
            {
                this.client = client;
                this.channel = channel;
                this.entry = entry;
            }

            public override Task<FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>> Invoke(global::Dramelin.Launcher.MirrorEntry m, CancellationToken token)
            {
                // The token comes from the caller on each call and is not stored. The document URL
                // is built from the mirror's url, the captured channel and entry.manifestPath.
                return this.client.Probe(global::Dramelin.Launcher.Mirror.documentUrl(m.url, this.channel, this.entry.manifestPath), token);
            }
        }

        /// <summary>
        /// The answered test for holding: any Ok probe ends the early wait, and any error, Missing
        /// included, does not.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NotErrorFilter : FSharpFunc<FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NotErrorFilter()
            {
            }

            public override bool Invoke(FSharpResult<Unit, global::Dramelin.Launcher.UpdateError> result)
            {
                if (result.Tag != 1)
                {
                    return true;
                }
                return false;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.NotErrorFilter Instance = new global::Dramelin.Launcher.Mirrors.NotErrorFilter();
        }

        /// <summary>
        /// The same Ok test applied to (mirror, result) pairs, keeping the mirrors that have the
        /// build.
        /// </summary>
        [global::System.Serializable]
        internal sealed class TupleNotErrorFilter : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>>, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TupleNotErrorFilter()
            {
            }

            public override bool Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>> x)
            {
                if (x.Item2.Tag != 1)
                {
                    return true;
                }
                return false;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.TupleNotErrorFilter Instance = new global::Dramelin.Launcher.Mirrors.TupleNotErrorFilter();
        }

        /// <summary>
        /// Returns the mirror of a (mirror, result) pair for holding's first list.
        /// </summary>
        [global::System.Serializable]
        internal sealed class EntryFromTuple : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>>, global::Dramelin.Launcher.MirrorEntry>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal EntryFromTuple()
            {
            }

            public override global::Dramelin.Launcher.MirrorEntry Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>> tupledArg)
            {
                return tupledArg.Item1;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.EntryFromTuple Instance = new global::Dramelin.Launcher.Mirrors.EntryFromTuple();
        }

        /// <summary>
        /// Keeps errors other than Missing, so a mirror that reports Missing is left out of
        /// holding's error list.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ProbeErrorChooser : FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>>, FSharpOption<global::Dramelin.Launcher.UpdateError>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ProbeErrorChooser()
            {
            }

            public override FSharpOption<global::Dramelin.Launcher.UpdateError> Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, FSharpResult<Unit, global::Dramelin.Launcher.UpdateError>> tupledArg)
            {
                FSharpResult<Unit, global::Dramelin.Launcher.UpdateError> result = tupledArg.Item2;
                // Tag 0 is Ok; only an Error is inspected further.
                if (result.Tag != 0)
                {
                    if (result.ErrorValue.Tag != global::Dramelin.Launcher.UpdateError.Tags.Missing)
                    {
                        return FSharpOption<global::Dramelin.Launcher.UpdateError>.Some(result.ErrorValue);
                    }
                }
                return null;
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.ProbeErrorChooser Instance = new global::Dramelin.Launcher.Mirrors.ProbeErrorChooser();
        }

        /// <summary>
        /// The work of a refresh for one (mirror, list?) item: the mirror list when the flag is set,
        /// otherwise the channel's index.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RefreshWork : OptimizedClosures.FSharpFunc<Tuple<global::Dramelin.Launcher.MirrorEntry, bool>, CancellationToken, Task<Mirrors.Reply>>
        {
            public global::Dramelin.Launcher.Mirror.MirrorClient client;

            public FSharpList<Minisign.PublicKey> keys;

            public global::Dramelin.Launcher.Channel channel;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RefreshWork(global::Dramelin.Launcher.Mirror.MirrorClient client, FSharpList<Minisign.PublicKey> keys, global::Dramelin.Launcher.Channel channel)
            {
                this.client = client;
                this.keys = keys;
                this.channel = channel;
            }

            /// <summary>
            /// Wraps the fetch result in the matching Reply case so one gather can carry both
            /// kinds. The mirror's url and the token given by gather go to the fetch, and keys are
            /// passed along with them.
            /// </summary>
            public override async Task<Mirrors.Reply> Invoke(Tuple<global::Dramelin.Launcher.MirrorEntry, bool> item, CancellationToken token)
            {
                // Item2 true marks a mirror-list item; refresh only creates such items for a
                // Listed source.
                if (item.Item2)
                {
                    return Mirrors.Reply.NewListReply(await global::Dramelin.Launcher.Mirror.fetchMirrorList(this.client, this.keys, item.Item1.url, token));
                }
                // An index fetch for the channel captured when this RefreshWork was built.
                return Mirrors.Reply.NewIndexReply(await global::Dramelin.Launcher.Mirror.fetchIndex(this.client, this.keys, item.Item1.url, this.channel, token));
            }
        }

        /// <summary>
        /// An index reply that is Ok or Missing is an answer, as in ResultFilter. A list reply is not.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IndexAnswered : FSharpFunc<Mirrors.Reply, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IndexAnswered()
            {
            }

            public override bool Invoke(Mirrors.Reply reply)
            {
                // Because of short-circuiting, ErrorValue is read only for an index reply that is
                // an error; for an Ok reply the tag test already returns true.
                return reply is Mirrors.Reply.IndexReply r && (r.item.Tag == 0 || r.item.ErrorValue.Tag == global::Dramelin.Launcher.UpdateError.Tags.Missing);
            }

            internal static readonly global::Dramelin.Launcher.Mirrors.IndexAnswered Instance = new global::Dramelin.Launcher.Mirrors.IndexAnswered();
        }
    }
}
