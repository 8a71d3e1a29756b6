/*
 * Builds mirror URLs for channel documents and build files, and fetches them over one shared HTTP
 * client with a per-read idle timeout and a byte limit. Signed documents (index, mirror list,
 * manifest) go through fetchSignedCore. It reads the body and then its ".minisig" into memory
 * under a size cap, checks the signature against the given keys with one delayed retry, and only
 * then parses the bytes into a SignedDocument. Every request in this file runs through
 * MirrorClient.Get, which passes the response headers to a checker and each body chunk to a
 * writer, and either one can stop the request with an UpdateError. Get also records how long each
 * host took to send headers, keeping the most recent few per host so roundTrip can report them.
 * Changelogs are fetched without a signature and decoded as strict UTF-8, and probeManifest reads
 * only the status of a manifest URL.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using static Dramelin.Launcher.Minisign;

namespace Dramelin.Launcher
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Mirror {
    /// <summary>
    /// Escapes each '/'-separated segment on its own and joins them back with '/', so the slashes
    /// stay path separators while characters such as spaces, '%' or '?' inside a segment are
    /// percent-encoded. For example, "lib/my file.dll" becomes "lib/my%20file.dll". Empty segments
    /// stay empty, so leading, trailing or doubled slashes are kept as they were.
    /// </summary>
    internal static string escapeSegments(string path) {
      string[] segments = path.Split('/');
      string[] escaped = new string[segments.Length];
      for (int i = 0; i < escaped.Length; i++) {
        escaped[i] = Uri.EscapeDataString(segments[i]);
      }

      return StringModule.Concat("/", escaped);
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    public static string documentUrl(MirrorUrl mirror, Channel channel, string fileName) {
      FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>("%s/%s/%s"));
      FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> curried = new DocumentUrlCurry(format);

      string baseUrl = mirror.item;
      string channelName;
      if (channel.IsTesting) {
        channelName = "testing";
      }
      else {
        channelName = "production";
      }

      return FSharpFunc<string, string>.InvokeFast(curried, baseUrl, channelName, Uri.EscapeDataString(fileName));
    }

    /// <summary>
    /// Like documentUrl with one more level:
    /// "&lt;mirror&gt;/&lt;channel&gt;/&lt;version&gt;/&lt;path&gt;". The version text is escaped
    /// as a single segment, but the path goes through escapeSegments so its slashes keep their
    /// meaning. For example, version "1.2 beta" and path "bin/a b.dll" on production give
    /// "&lt;mirror&gt;/production/1.2%20beta/bin/a%20b.dll".
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    public static string buildFileUrl(MirrorUrl mirror, Channel channel, BuildVersion version, string path) {
      FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>, Unit, string, string, Tuple<string, string, string, string>>("%s/%s/%s/%s"));
      FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> curried = new BuildFileUrlCurry(format);

      string baseUrl = mirror.item;
      string channelName;
      if (channel.IsTesting) {
        channelName = "testing";
      }
      else {
        channelName = "production";
      }

      return FSharpFunc<string, string>.InvokeFast(curried, baseUrl, channelName, Uri.EscapeDataString(version.Text), escapeSegments(path));
    }

    /// <summary>
    /// Reads the options held by Startup.Mirror on every get; nothing is cached in this property.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static MirrorOptions defaultOptions {
      get => global::Dramelin.Launcher.Startup.Mirror.Options;
    }

    /// <summary>
    /// Walks InnerException down to the deepest exception and returns only that message. Get uses
    /// it to word a Network error when the idle timer was not what stopped the request.
    /// </summary>
    internal static string innermost(Exception e) {
      while (e.InnerException != null) {
        e = e.InnerException;
      }

      return e.Message;
    }

    /// <summary>
    /// Fetches, verifies, and parses one signed document.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
    internal static Task<FSharpResult<SignedDocument<T>, UpdateError>> fetchSigned<T>(MirrorClient client, FSharpList<PublicKey> keys, string url, int limit, FSharpFunc<byte[], FSharpResult<T, string>> parse, CancellationToken ct) {
      // Starts with retried set to false, so a document whose signature fails is fetched a second
      // time at most once before the Signature error is returned.
      return fetchSignedCore<T>(client, keys, url, limit, parse, ct, false);
    }

    /// <summary>
    /// The index is "index.json" under the channel directory and may be at most 1,048,576 bytes (1
    /// MiB). The channel is passed to IndexModule.parse along with the bytes.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    public static Task<FSharpResult<SignedDocument<Index>, UpdateError>> fetchIndex(MirrorClient client, FSharpList<PublicKey> keys, MirrorUrl mirror, Channel channel, CancellationToken ct) {
      return fetchSigned<Index>(client, keys, documentUrl(mirror, channel, "index.json"), 1_048_576, new IndexParser(channel), ct);
    }

    /// <summary>
    /// The mirror list sits at the mirror root, "&lt;mirror&gt;/mirrors.json", not under a channel
    /// directory, and is capped at 65,536 bytes. Its URL is built with a two-argument format
    /// instead of documentUrl, so the file name is not escaped.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    public static Task<FSharpResult<SignedDocument<MirrorList>, UpdateError>> fetchMirrorList(MirrorClient client, FSharpList<PublicKey> keys, MirrorUrl mirror, CancellationToken ct) {
      FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s/%s"));
      return fetchSigned<MirrorList>(client, keys, FSharpFunc<string, string>.InvokeFast(new CurriedStringFunc(format), mirror.item, "mirrors.json"), 65_536, MirrorListParser.Instance, ct);
    }

    /// <summary>
    /// A cheap request that reads headers only — no commitment to the body.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    public static Task<FSharpResult<Unit, UpdateError>> probeManifest(MirrorClient client, MirrorUrl mirror, Channel channel, IndexVersion entry, CancellationToken ct) {
      // Uses the same URL fetchManifest reads, so a Missing result here means the mirror answered
      // 404 or 410 for exactly that manifest.
      return client.Probe(documentUrl(mirror, channel, entry.ManifestPath), ct);
    }

    /// <summary>
    /// Manifests may reach 8,388,608 bytes (8 MiB), the largest limit in this file. The parser gets
    /// the rules, the channel and the version named by the index entry, so the manifest is parsed
    /// in the context of the entry that pointed to it.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1 })]
    public static Task<FSharpResult<SignedDocument<Manifest>, UpdateError>> fetchManifest(MirrorClient client, FSharpList<PublicKey> keys, ManifestRules rules, MirrorUrl mirror, Channel channel, IndexVersion entry, CancellationToken ct) {
      return fetchSigned<Manifest>(client, keys, documentUrl(mirror, channel, entry.ManifestPath), 8_388_608, new ManifestParser(rules, channel, entry.Version), ct);
    }

    /// <summary>
    /// Largest changelog that gets fetched.
    /// </summary>
    public static int maxChangelogBytes {
      [DebuggerNonUserCode]
      get => 1_048_576;
    }

    /// <summary>
    /// The document, then its ".minisig" (at most maxSignatureBytes), both read within their limits.
    /// The signature is checked before the bytes are parsed. A signature that does not verify is
    /// fetched once more after SignatureRetryDelay, since a mirror may be caught between writing
    /// the two files.
    /// </summary>
    internal static async Task<FSharpResult<SignedDocument<T>, UpdateError>> fetchSignedCore<T>(MirrorClient client, FSharpList<PublicKey> keys, string url, int limit, FSharpFunc<byte[], FSharpResult<T, string>> parse, CancellationToken ct, bool retried) {
      // The document is buffered whole in memory. ContentLengthChecker rejects a declared length
      // over limit before any body is read, and BoundedChunkWriter refuses to let the buffer grow
      // past limit.
      MemoryStream body = new MemoryStream();
      FSharpResult<Unit, UpdateError> got = await client.Get<Unit>(url, null, new ContentLengthChecker(url, limit), new BoundedChunkWriter(url, limit, body), ct);
      if (got.IsError) {
        return FSharpResult<SignedDocument<T>, UpdateError>.NewError(got.ErrorValue);
      }

      // The signature URL is the document URL with ".minisig" appended and is fetched only after
      // the body succeeded. Any failure here (Missing, Network, too large) is returned as is,
      // without the retry that a bad signature gets.
      string sigUrl = url + ".minisig";
      MemoryStream sig = new MemoryStream();
      got = await client.Get<Unit>(sigUrl, null, new ContentLengthChecker(sigUrl, maxSignatureBytes), new BoundedChunkWriter(sigUrl, maxSignatureBytes, sig), ct);
      if (got.IsError) {
        return FSharpResult<SignedDocument<T>, UpdateError>.NewError(got.ErrorValue);
      }

      byte[] bytes = body.ToArray();
      byte[] signature = sig.ToArray();
      // Verification sees the body exactly as received, the same array later stored in
      // SignedDocument.Bytes, so the value that is parsed and returned matches what was verified.
      FSharpResult<Unit, string> verified = Minisign.verify(keys, bytes, signature);
      if (verified.IsError) {
        // Only a failed verification is retried. The recursive call passes retried = true and
        // fetches both files afresh rather than just the signature. A second failure ends with a
        // Signature error that names the URL and the verifier's message.
        if (!retried) {
          // If ct is cancelled during this pause, Task.Delay throws instead of the method
          // returning an error.
          await Task.Delay(client.Options.SignatureRetryDelay, ct);
          return await fetchSignedCore<T>(client, keys, url, limit, parse, ct, true);
        }

        return FSharpResult<SignedDocument<T>, UpdateError>.NewError(UpdateError.NewSignature($"{url}: {verified.ErrorValue}"));
      }

      // A parse failure becomes a Format error prefixed with the URL. On success the result
      // carries the raw bytes and signature alongside the parsed value.
      FSharpResult<T, string> parsed = parse.Invoke(bytes);
      if (parsed.IsError) {
        return FSharpResult<SignedDocument<T>, UpdateError>.NewError(UpdateError.NewFormat($"{url}: {parsed.ErrorValue}"));
      }

      return FSharpResult<SignedDocument<T>, UpdateError>.NewOk(new SignedDocument<T>(parsed.ResultValue, bytes, signature));
    }

    /// <summary>
    /// A changelog is not signed: its bytes as served, up to maxChangelogBytes, and their text. Bytes
    /// that are not UTF-8 are a Format error.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    public static async Task<FSharpResult<Tuple<byte[], string>, UpdateError>> fetchChangelog(MirrorClient client, MirrorUrl mirror, Channel channel, string fileName, CancellationToken ct) {
      // Uses the same channel path as the other documents, but no ".minisig" is fetched.
      // maxChangelogBytes caps both the declared Content-Length and the bytes actually read.
      string url = documentUrl(mirror, channel, fileName);
      MemoryStream body = new MemoryStream();
      FSharpResult<Unit, UpdateError> got = await client.Get<Unit>(url, null, new ContentLengthChecker(url, maxChangelogBytes), new BoundedChunkWriter(url, maxChangelogBytes, body), ct);
      if (got.IsError) {
        return FSharpResult<Tuple<byte[], string>, UpdateError>.NewError(got.ErrorValue);
      }

      // Returns both the raw bytes and the decoded text. Any DecoderFallbackException raised while
      // decoding through Common.strictUtf8 is caught below and turned into a Format error prefixed
      // with the URL.
      byte[] bytes = body.ToArray();
      try {
        return FSharpResult<Tuple<byte[], string>, UpdateError>.NewOk(new Tuple<byte[], string>(bytes, Common.strictUtf8.GetString(bytes)));
      }
      catch (System.Text.DecoderFallbackException e) {
        return FSharpResult<Tuple<byte[], string>, UpdateError>.NewError(UpdateError.NewFormat($"{url}: {e.Message}"));
      }
    }

    /// <summary>
    /// Compares two options field by field in declaration order: IdleTimeout, SignatureRetryDelay,
    /// Grace, BusyRetries, LongestBusyPause. The first non-zero result is returned and equal fields
    /// fall through to the next. For example, equal idle timeouts with retry delays of 1 s and 2 s
    /// give a negative result without looking at Grace. The unit argument is ignored.
    /// </summary>
    internal static int CompareOptions(MirrorOptions @this, MirrorOptions obj, Unit unitVar) {
      int idle = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.IdleTimeoutValue, obj.IdleTimeoutValue);
      if (idle < 0) {
        return idle;
      }
      if (idle > 0) {
        return idle;
      }

      int retryDelay = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.SignatureRetryDelayValue, obj.SignatureRetryDelayValue);
      if (retryDelay < 0) {
        return retryDelay;
      }
      if (retryDelay > 0) {
        return retryDelay;
      }

      int grace = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.GraceValue, obj.GraceValue);
      if (grace < 0) {
        return grace;
      }
      if (grace > 0) {
        return grace;
      }

      // BusyRetries is an int and is compared with int.CompareTo directly.
      int retries = @this.BusyRetriesValue.CompareTo(obj.BusyRetriesValue);
      if (retries < 0) {
        return retries;
      }
      if (retries > 0) {
        return retries;
      }

      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.LongestBusyPauseValue, obj.LongestBusyPauseValue);
    }

    /// <summary>
    /// Same field order as CompareOptions, but every TimeSpan field goes through the supplied
    /// comparer. BusyRetries still uses int.CompareTo, so comp has no say over that field.
    /// </summary>
    internal static int CompareOptionsWithComparer(IComparer comp, MirrorOptions @this, MirrorOptions obj, Unit unitVar) {
      int idle = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.IdleTimeoutValue, obj.IdleTimeoutValue);
      if (idle < 0) {
        return idle;
      }
      if (idle > 0) {
        return idle;
      }

      int retryDelay = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.SignatureRetryDelayValue, obj.SignatureRetryDelayValue);
      if (retryDelay < 0) {
        return retryDelay;
      }
      if (retryDelay > 0) {
        return retryDelay;
      }

      int grace = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.GraceValue, obj.GraceValue);
      if (grace < 0) {
        return grace;
      }
      if (grace > 0) {
        return grace;
      }

      int retries = @this.BusyRetriesValue.CompareTo(obj.BusyRetriesValue);
      if (retries < 0) {
        return retries;
      }
      if (retries > 0) {
        return retries;
      }

      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.LongestBusyPauseValue, obj.LongestBusyPauseValue);
    }

    /// <summary>
    /// Builds the Format error "&lt;url&gt; is larger than &lt;limit&gt; bytes", for example "… is
    /// larger than 65536 bytes". ContentLengthChecker and BoundedChunkWriter both use it, so an
    /// oversize document gives the same message whether its Content-Length declared the size or its
    /// bytes ran over.
    /// </summary>
    internal static FSharpResult<T, UpdateError> TooLargeResult<T>(string url, int limit, Unit unitVar0) {
      FSharpFunc<int, string> message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("%s is larger than %d bytes")).Invoke(url);
      return FSharpResult<T, UpdateError>.NewError(UpdateError.NewFormat(message.Invoke(limit)));
    }

    /// <summary>
    /// Returns a ResponseAnswerHandler that writes its status verdict into answer; Probe reads that
    /// cell after Get returns.
    /// </summary>
    internal static FSharpFunc<HttpResponseMessage, FSharpResult<T, UpdateError>> CreateResponseHandler<T>(string url, FSharpRef<FSharpOption<FSharpResult<Unit, UpdateError>>> answer) {
      return new ResponseAnswerHandler<T>(url, answer);
    }

    /// <summary>
    /// Last stage of the three-argument documentUrl format. It passes the file name to the function
    /// that already holds the mirror base and channel, and returns the finished URL.
    /// </summary>
    [Serializable]
    internal sealed class StringPrefixForwarder : FSharpFunc<string, string> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, string> Inner;

      [DebuggerNonUserCode]
      internal StringPrefixForwarder(FSharpFunc<string, string> inner) {
        this.Inner = inner;
      }

      public override string Invoke(string value) => 
        Inner.Invoke(value);
    }

    /// <summary>
    /// Second stage of the documentUrl chain: applies the channel name and wraps the resulting
    /// one-argument function in StringPrefixForwarder.
    /// </summary>
    [Serializable]
    internal sealed class StringPairCurry : FSharpFunc<string, FSharpFunc<string, string>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> Inner;

      [DebuggerNonUserCode]
      internal StringPairCurry(FSharpFunc<string, FSharpFunc<string, string>> inner) {
        this.Inner = inner;
      }

      public override FSharpFunc<string, string> Invoke(string value) {
        FSharpFunc<string, string> next = Inner.Invoke(value);
        return new StringPrefixForwarder(next);
      }
    }

    /// <summary>
    /// First stage, built by documentUrl around the "%s/%s/%s" format. Each Invoke applies one
    /// string and returns the next stage, so InvokeFast with three strings yields the same text the
    /// format would give directly.
    /// </summary>
    [Serializable]
    internal sealed class DocumentUrlCurry : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Inner;

      [DebuggerNonUserCode]
      internal DocumentUrlCurry(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> inner) {
        this.Inner = inner;
      }

      public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value) {
        FSharpFunc<string, FSharpFunc<string, string>> next = Inner.Invoke(value);
        return new StringPairCurry(next);
      }
    }

    /// <summary>
    /// Final stage of the four-argument buildFileUrl chain. It forwards the escaped path to the
    /// function that already holds the mirror base, channel and version.
    /// </summary>
    [Serializable]
    internal sealed class StringSuffixForwarder : FSharpFunc<string, string> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, string> Inner;

      [DebuggerNonUserCode]
      internal StringSuffixForwarder(FSharpFunc<string, string> inner) {
        this.Inner = inner;
      }

      public override string Invoke(string value) => 
        Inner.Invoke(value);
    }

    /// <summary>
    /// Third stage of the buildFileUrl chain: takes the escaped version and returns
    /// StringSuffixForwarder for the path.
    /// </summary>
    [Serializable]
    internal sealed class StringTripleCurry : FSharpFunc<string, FSharpFunc<string, string>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> Inner;

      [DebuggerNonUserCode]
      internal StringTripleCurry(FSharpFunc<string, FSharpFunc<string, string>> inner) {
        this.Inner = inner;
      }

      public override FSharpFunc<string, string> Invoke(string value) {
        FSharpFunc<string, string> next = Inner.Invoke(value);
        return new StringSuffixForwarder(next);
      }
    }

    /// <summary>
    /// Second stage of the buildFileUrl chain: takes the channel name and returns
    /// StringTripleCurry.
    /// </summary>
    [Serializable]
    internal sealed class StringTripleCurryPartial : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Inner;

      [DebuggerNonUserCode]
      internal StringTripleCurryPartial(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> inner) {
        this.Inner = inner;
      }

      public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value) {
        FSharpFunc<string, FSharpFunc<string, string>> next = Inner.Invoke(value);
        return new StringTripleCurry(next);
      }
    }

    /// <summary>
    /// First stage, built by buildFileUrl around "%s/%s/%s/%s". It takes the mirror base and
    /// returns StringTripleCurryPartial. The four stages together yield the same text as the format
    /// applied to all four strings.
    /// </summary>
    [Serializable]
    internal sealed class BuildFileUrlCurry : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> Inner;

      [DebuggerNonUserCode]
      internal BuildFileUrlCurry(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> inner) {
        this.Inner = inner;
      }

      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Invoke(string value) {
        FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> next = Inner.Invoke(value);
        return new StringTripleCurryPartial(next);
      }
    }

    /// <summary>
    /// One fetch's worth of tunable time limits.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MirrorOptions : IEquatable<MirrorOptions>, IStructuralEquatable, IComparable<MirrorOptions>, IComparable, IStructuralComparable {
      /// <summary>
      /// Set in the constructor and exposed read-only through the properties below. Their
      /// declaration order is the order in which CompareOptions and Equals walk them.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal TimeSpan IdleTimeoutValue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal TimeSpan SignatureRetryDelayValue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal TimeSpan GraceValue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal int BusyRetriesValue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal TimeSpan LongestBusyPauseValue;

      /// <summary>
      /// In this file, Get uses IdleTimeout to bound the wait for headers and each body read.
      /// SignatureRetryDelay is the pause before fetchSignedCore fetches again after a failed
      /// signature check.
      /// </summary>
      public MirrorOptions(TimeSpan idleTimeout, TimeSpan signatureRetryDelay, TimeSpan grace, int busyRetries, TimeSpan longestBusyPause) {
        this.IdleTimeoutValue = idleTimeout;
        this.SignatureRetryDelayValue = signatureRetryDelay;
        this.GraceValue = grace;
        this.BusyRetriesValue = busyRetries;
        this.LongestBusyPauseValue = longestBusyPause;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public TimeSpan IdleTimeout {
        [DebuggerNonUserCode]
        get => IdleTimeoutValue;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public TimeSpan SignatureRetryDelay {
        [DebuggerNonUserCode]
        get => SignatureRetryDelayValue;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public TimeSpan Grace {
        [DebuggerNonUserCode]
        get => GraceValue;
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int BusyRetries {
        [DebuggerNonUserCode]
        get => BusyRetriesValue;
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public TimeSpan LongestBusyPause {
        [DebuggerNonUserCode]
        get => LongestBusyPauseValue;
      }

      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MirrorOptions, string>, Unit, string, string, MirrorOptions>("%+A")).Invoke(this);

      /// <summary>
      /// The same reference gives 0 at once. A null other gives 1, so null sorts first. Otherwise
      /// CompareOptions decides by the fields.
      /// </summary>
      public int CompareTo(MirrorOptions obj) {
        if (this != obj) {
          if (obj != null) {
            return CompareOptions(this, obj, null);
          }

          return 1;
        }

        return 0;
      }

      /// <summary>
      /// Casts without a type check, so an argument of another type throws InvalidCastException.
      /// Null casts to null and compares as 1.
      /// </summary>
      public int CompareTo(object obj) => this.CompareTo((MirrorOptions) obj);

      /// <summary>
      /// The this != obj test is by reference, so the very same instance answers 0 without looking
      /// at fields. Otherwise comp is used for the TimeSpan fields through
      /// CompareOptionsWithComparer.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        MirrorOptions other = (MirrorOptions) obj;
        if (this != obj) {
          if (other != null) {
            return CompareOptionsWithComparer(comp, this, other, null);
          }

          return 1;
        }

        return 0;
      }

      /// <summary>
      /// Mixes the fields from last to first, LongestBusyPause down to IdleTimeout. Each step adds
      /// the field's hash, the running value shifted left by 6 and right by 2, and a fixed
      /// constant, so equal records hash alike and field order matters.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          int i = 0;
          i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, LongestBusyPauseValue) + ((i << 6) + (i >> 2)));
          i = -1640531527 + (BusyRetriesValue + ((i << 6) + (i >> 2)));
          i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, GraceValue) + ((i << 6) + (i >> 2)));
          i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, SignatureRetryDelayValue) + ((i << 6) + (i >> 2)));
          i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, IdleTimeoutValue) + ((i << 6) + (i >> 2)));
          return i;
        }

        return 0;
      }

      public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// True only when every field matches under comp, checked in declaration order and stopping
      /// at the first mismatch. A null other is never equal.
      /// </summary>
      public bool Equals(MirrorOptions obj, IEqualityComparer comp) {
        if (this != null) {
          return obj != null && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, IdleTimeoutValue, obj.IdleTimeoutValue) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, SignatureRetryDelayValue, obj.SignatureRetryDelayValue) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, GraceValue, obj.GraceValue) && (BusyRetriesValue == obj.BusyRetriesValue && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, LongestBusyPauseValue, obj.LongestBusyPauseValue)))));
        }

        return !(obj != null);
      }

      /// <summary>
      /// Anything that is not a MirrorOptions, null included, is unequal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        MirrorOptions other = obj as MirrorOptions;
        return other != null && this.Equals(other, comp);
      }

      public bool Equals(MirrorOptions obj) {
        if (this != null) {
          return obj != null && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(IdleTimeoutValue, obj.IdleTimeoutValue) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(SignatureRetryDelayValue, obj.SignatureRetryDelayValue) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(GraceValue, obj.GraceValue) && (BusyRetriesValue == obj.BusyRetriesValue && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(LongestBusyPauseValue, obj.LongestBusyPauseValue)))));
        }

        return !(obj != null);
      }

      public sealed override bool Equals(object obj) {
        MirrorOptions other = obj as MirrorOptions;
        return other != null && this.Equals(other);
      }
    }

    /// <summary>
    /// One client shared by every request of a refresh.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class MirrorClient : IDisposable {
      /// <summary>
      /// options is fixed for the client's life. handler and http are created here and released
      /// together in Dispose.
      /// </summary>
      internal MirrorOptions options;
      internal HttpClientHandler handler;
      internal HttpClient http;
      /// <summary>
      /// Per-host record of recent header waits. The key is the scheme, host and port from hostOf,
      /// and each entry is the Stopwatch stamp when the request began plus how long the headers
      /// took. recordWait creates each queue on first use and trims it to keptWaits.
      /// </summary>
      internal ConcurrentDictionary<string, ConcurrentQueue<Tuple<long, TimeSpan>>> waits;
      internal int keptWaits;

      public MirrorOptions Options => options;

      /// <summary>
      /// keptWaits is how many waits recordWait keeps per host.
      /// </summary>
      public MirrorClient(MirrorOptions options) {
        this.options = options;
        this.handler = new HttpClientHandler();
        // No overall time limit: a large file may take long. IdleTimeout is applied per read in Get.
        this.http = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        this.waits = new ConcurrentDictionary<string, ConcurrentQueue<Tuple<long, TimeSpan>>>();
        this.keptWaits = 8;
      }

      /// <summary>
      /// One GET. from asks for the bytes from that offset on ("Range: bytes=N-"). onResponse sees
      /// the status and headers first; an error there ends the request with the body unread.
      /// Otherwise each chunk of the body goes to onChunk, and an error there ends it too. A
      /// request that gets no headers or no bytes for IdleTimeout is given up. Transport failures
      /// are Network errors; cancelling ct throws OperationCanceledException.
      /// </summary>
      internal async Task<FSharpResult<T, UpdateError>> Get<T>(string url, FSharpOption<long> from, FSharpFunc<HttpResponseMessage, FSharpResult<T, UpdateError>> onResponse, OptimizedClosures.FSharpFunc<byte[], int, FSharpResult<Unit, UpdateError>> onChunk, CancellationToken ct) {
        // The stamp is taken before the request is built, so the recorded wait spans sending the
        // request and receiving the headers.
        long started = Stopwatch.GetTimestamp();
        // idle is linked to ct, so it fires when the caller cancels or when the timer set by
        // CancelAfter runs out; the catch below tells the two apart.
        using (CancellationTokenSource idle = CancellationTokenSource.CreateLinkedTokenSource(ct))
        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url)) {
          // No Range header is sent for None, 0 or a negative offset. From 1000 sends
          // "bytes=1000-", and whether the server honoured it shows in the status that onResponse
          // judges.
          if (from != null && from.Value > 0L) {
            request.Headers.Range = new RangeHeaderValue(from.Value, null);
          }

          try {
            // This first window covers only the wait for headers, because with ResponseHeadersRead
            // SendAsync returns as soon as they arrive.
            idle.CancelAfter(options.IdleTimeout);
            using (HttpResponseMessage response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, idle.Token)) {
              // Recorded before onResponse runs, so a wait is kept even when the handler then
              // rejects the response, for example on a 404.
              recordWait(url, started);
              // The handler's Ok value is what Get returns once the body is fully read. An Error
              // returns at once, and the using blocks dispose the response with its body unread.
              FSharpResult<T, UpdateError> answer = onResponse.Invoke(response);
              if (answer.IsError) {
                return answer;
              }

              // A read that ignores the token is still ended by disposing the response.
              using (idle.Token.Register(new ResponseDisposer(response).Invoke))
              using (Stream body = await response.Content.ReadAsStreamAsync()) {
                // The 81,920-byte buffer is reused for every read, so onChunk must copy what it
                // needs from the first n bytes before returning, as BoundedChunkWriter does.
                byte[] buffer = new byte[81920];
                while (true) {
                  // The timer restarts before each read, so the limit applies to silence between
                  // chunks, not to total time. A download that keeps delivering bytes within each
                  // window is not cut off.
                  idle.CancelAfter(options.IdleTimeout);
                  int n = await body.ReadAsync(buffer, 0, buffer.Length, idle.Token);
                  // A zero-byte read marks the end of the stream, and the Ok value from onResponse
                  // is returned.
                  if (n == 0) {
                    return answer;
                  }

                  // An Error from onChunk stops reading, and its UpdateError is returned under the
                  // caller's result type.
                  FSharpResult<Unit, UpdateError> written = onChunk.Invoke(buffer, n);
                  if (written.IsError) {
                    return FSharpResult<T, UpdateError>.NewError(written.ErrorValue);
                  }
                }
              }
            }
          }
          catch (Exception e) when (e is OperationCanceledException || e is HttpRequestException || e is IOException || e is WebException || e is ObjectDisposedException) {
            // Caller cancellation takes precedence: if ct was cancelled, this throws
            // OperationCanceledException instead of returning a Network error. Only past this
            // point can a cancelled idle token mean that the timer fired.
            ct.ThrowIfCancellationRequested();
            // With a 30 s timeout the message reads "no data for 30 s". Otherwise the deepest
            // inner exception's message is used. ObjectDisposedException is in the filter because
            // the registration above disposes the response when the timer fires, which can end a
            // pending read that way.
            string why = idle.IsCancellationRequested ? $"no data for {options.IdleTimeout.TotalSeconds} s" : innermost(e);
            return FSharpResult<T, UpdateError>.NewError(UpdateError.NewNetwork($"{url}: {why}"));
          }
        }
      }

      /// <summary>
      /// Asks for url and reads the status only: 200 or 206 is Ok, 404 or 410 Missing, any other
      /// status or a failed request a Network error.
      /// </summary>
      public async Task<FSharpResult<Unit, UpdateError>> Probe(string url, CancellationToken ct) {
        // The ref cell starts as None and receives the status verdict from ResponseAnswerHandler.
        // That handler always returns an error, so Get stops before reading any body and
        // NoOpChunkHandler is never fed.
        FSharpRef<FSharpOption<FSharpResult<Unit, UpdateError>>> answer = new FSharpRef<FSharpOption<FSharpResult<Unit, UpdateError>>>(null);
        FSharpResult<Unit, UpdateError> r = await Get<Unit>(url, null, CreateResponseHandler<Unit>(url, answer), NoOpChunkHandler.Instance, ct);
        // When headers arrived, the cell holds the real verdict and Get's stopping error is
        // discarded. When the request failed before headers, the cell is still None and Get's
        // Network error is returned.
        return answer.contents != null ? answer.contents.Value : r;
      }

      /// <summary>
      /// The shortest wait for headers from url's host among the kept waits that began at or after
      /// since (a Stopwatch stamp); None when there is none.
      /// </summary>
      internal FSharpOption<TimeSpan> roundTrip(string url, long since) {
        // Example: kept waits (stamp 100, 300 ms), (stamp 200, 120 ms) and (stamp 50, 80 ms) with
        // since = 100 give 120 ms; the 80 ms wait began too early to count. Older waits have
        // already been dropped by recordWait, and a host with no queue or no qualifying entry
        // gives None.
        FSharpOption<TimeSpan> best = null;
        if (waits.TryGetValue(hostOf(url), out ConcurrentQueue<Tuple<long, TimeSpan>> bucket)) {
          foreach (Tuple<long, TimeSpan> w in bucket) {
            if (w.Item1 >= since && (best == null || w.Item2 < best.Value)) {
              best = FSharpOption<TimeSpan>.Some(w.Item2);
            }
          }
        }

        return best;
      }

      /// <summary>
      /// Disposes the HttpClient before its handler.
      /// </summary>
      void IDisposable.Dispose() {
        http.Dispose();
        handler.Dispose();
      }

      /// <summary>
      /// GetLeftPart(Authority) keeps the scheme, host and port, so two ports on one host, or http
      /// and https, are tracked as separate keys.
      /// </summary>
      internal string hostOf(string url) => new Uri(url).GetLeftPart(UriPartial.Authority);

      /// <summary>
      /// For each pair the stamp is when the wait began.
      /// </summary>
      [CompilationArgumentCounts(new int[] { 1, 1 })]
      internal void recordWait(string url, long started) {
        // Stopwatch ticks are turned into seconds with Stopwatch.Frequency, then into TimeSpan
        // ticks of 100 ns. With a frequency of 10,000,000, a difference of 2,500,000 is 0.25 s,
        // which is 2,500,000 TimeSpan ticks.
        double elapsedSeconds = (double) (Stopwatch.GetTimestamp() - started) / (double) Stopwatch.Frequency;
        TimeSpan elapsed = TimeSpan.FromTicks((long) (elapsedSeconds * 1e7));
        // GetOrAdd creates the host's queue the first time the host is seen.
        ConcurrentQueue<Tuple<long, TimeSpan>> bucket = waits.GetOrAdd(this.hostOf(url), new Func<string, ConcurrentQueue<Tuple<long, TimeSpan>>>(WaitQueueFactory.Invoke));
        bucket.Enqueue(new Tuple<long, TimeSpan>(started, elapsed));
        // Drops the oldest waits until at most keptWaits remain; with 8 kept, a ninth wait for a
        // host pushes out the first. The count is checked again on every pass, so concurrent
        // callers trimming the same queue stop once it is short enough.
        while (bucket.Count > keptWaits) {
          Tuple<long, TimeSpan> dropped = null;
          bucket.TryDequeue(out dropped);
        }
      }
    }

    /// <summary>
    /// Creates an empty wait queue for a new host key; the host string is not used.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal static class WaitQueueFactory {
      internal static ConcurrentQueue<Tuple<long, TimeSpan>> Invoke(string host) => 
        new ConcurrentQueue<Tuple<long, TimeSpan>>();
    }

    /// <summary>
    /// Holds the response so that the idle token's registration can dispose it, which ends a body
    /// read that does not observe the token.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ResponseDisposer {
      public HttpResponseMessage response;

      public ResponseDisposer(HttpResponseMessage response) {
        this.response = response;
      }

      internal void Invoke() => response.Dispose();
    }

    /// <summary>
    /// Header check for fetched documents. 404 and 410 give Missing, any other status than 200
    /// gives a Network error with the code, and a declared Content-Length over limit gives the
    /// too-large Format error. A response without Content-Length passes here and is left to
    /// BoundedChunkWriter.
    /// </summary>
    [Serializable]
    internal sealed class ContentLengthChecker : FSharpFunc<HttpResponseMessage, FSharpResult<Unit, UpdateError>> {
      public string url;
      public int limit;

      [DebuggerNonUserCode]
      internal ContentLengthChecker(string url, int limit) {
        this.url = url;
        this.limit = limit;
      }

      public override FSharpResult<Unit, UpdateError> Invoke(HttpResponseMessage response) {
        long? contentLength = response.Content.Headers.ContentLength;
        if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Gone) {
          return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewMissing(url));
        }

        // Only 200 is accepted. The document fetches in this file pass no offset, so a 206 reply
        // is treated like any other unexpected status.
        if (response.StatusCode != HttpStatusCode.OK) {
          FSharpFunc<int, string> message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("%s: HTTP %d")).Invoke(url);
          return FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewNetwork(message.Invoke((int) response.StatusCode)));
        }

        if (contentLength.HasValue && contentLength.Value > limit) {
          return TooLargeResult<Unit>(url, limit, null);
        }

        return FSharpResult<Unit, UpdateError>.NewOk(null);
      }
    }

    /// <summary>
    /// Appends each chunk to the shared MemoryStream while keeping the total at or below limit.
    /// </summary>
    [Serializable]
    internal sealed class BoundedChunkWriter : OptimizedClosures.FSharpFunc<byte[], int, FSharpResult<Unit, UpdateError>> {
      public string url;
      public int limit;
      public MemoryStream body;

      [DebuggerNonUserCode]
      internal BoundedChunkWriter(string url, int limit, MemoryStream body) {
        this.url = url;
        this.limit = limit;
        this.body = body;
      }

      public override FSharpResult<Unit, UpdateError> Invoke(byte[] buffer, int n) {
        // Checked before writing, so the stream never exceeds limit. With limit 65,536 and 60,000
        // bytes held, a chunk of 5,536 is written (total exactly 65,536), but a chunk of 8,000 is
        // refused and none of it is kept.
        if (body.Length + n > limit) {
          return TooLargeResult<Unit>(url, limit, null);
        }

        body.Write(buffer, 0, n);
        return FSharpResult<Unit, UpdateError>.NewOk(null);
      }
    }

    /// <summary>
    /// Status-only handler for Probe: it stores its verdict in the shared ref cell instead of
    /// returning it.
    /// </summary>
    [Serializable]
    internal sealed class ResponseAnswerHandler<T> : FSharpFunc<HttpResponseMessage, FSharpResult<T, UpdateError>> {
      public string url;
      public FSharpRef<FSharpOption<FSharpResult<Unit, UpdateError>>> answer;

      [DebuggerNonUserCode]
      internal ResponseAnswerHandler(string url, FSharpRef<FSharpOption<FSharpResult<Unit, UpdateError>>> answer) {
        this.url = url;
        this.answer = answer;
      }

      public override FSharpResult<T, UpdateError> Invoke(HttpResponseMessage response) {
        HttpStatusCode statusCode = response.StatusCode;
        FSharpResult<Unit, UpdateError> answer;
        // 200 and 206 both count as present, and 404 and 410 as Missing. Every other status
        // becomes a Network error "<url>: HTTP <code>".
        switch (statusCode) {
          case HttpStatusCode.OK:
          case HttpStatusCode.PartialContent:
            answer = FSharpResult<Unit, UpdateError>.NewOk(null);
            break;
          case HttpStatusCode.NotFound:
          case HttpStatusCode.Gone:
            answer = FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewMissing(url));
            break;
          default:
            FSharpFunc<int, string> message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("%s: HTTP %d")).Invoke(url);
            answer = FSharpResult<Unit, UpdateError>.NewError(UpdateError.NewNetwork(message.Invoke((int) statusCode)));
            break;
        }

        this.answer.contents = FSharpOption<FSharpResult<Unit, UpdateError>>.Some(answer);
        // Always an error, so Get returns before reading the body; this value is not what Probe
        // reports when the cell has been set.
        return FSharpResult<T, UpdateError>.NewError(UpdateError.NewNetwork(url));
      }
    }

    /// <summary>
    /// Chunk handler that accepts and discards everything; it holds no state, so one shared
    /// instance serves every call.
    /// </summary>
    [Serializable]
    internal sealed class NoOpChunkHandler : OptimizedClosures.FSharpFunc<byte[], int, FSharpResult<Unit, UpdateError>> {
      internal static readonly NoOpChunkHandler Instance = new NoOpChunkHandler();

      [DebuggerNonUserCode]
      internal NoOpChunkHandler() {
      }

      public override FSharpResult<Unit, UpdateError> Invoke(byte[] buffer, int count) => 
        FSharpResult<Unit, UpdateError>.NewOk(null);
    }

    /// <summary>
    /// A parsed document together with its bytes and the signature over them.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SignedDocument<T> : IEquatable<SignedDocument<T>>, IStructuralEquatable, IComparable<SignedDocument<T>>, IComparable, IStructuralComparable {
      /// <summary>
      /// These fields keep the arrays passed in. fetchSignedCore passes the exact buffers it
      /// verified, so Value, Bytes and SignatureBytes describe the same download.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal T DocumentValue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal byte[] BytesData;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal byte[] SignatureData;

      /// <param name="value">The parsed document.</param>
      /// <param name="bytes">The document&#39;s own bytes, verbatim — what the signature covers.</param>
      /// <param name="signatureBytes">The signature&#39;s bytes, verbatim.</param>
      public SignedDocument(T value, byte[] bytes, byte[] signatureBytes) {
        this.DocumentValue = value;
        this.BytesData = bytes;
        this.SignatureData = signatureBytes;
      }

      /// <summary>
      /// The parsed document.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public T Value {
        [DebuggerNonUserCode]
        get => DocumentValue;
      }

      /// <summary>
      /// The document&#39;s own bytes, verbatim — what the signature covers.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public byte[] Bytes {
        [DebuggerNonUserCode]
        get => BytesData;
      }

      /// <summary>
      /// The signature&#39;s bytes, verbatim.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public byte[] SignatureBytes {
        [DebuggerNonUserCode]
        get => SignatureData;
      }

      public override string ToString() => 
        ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SignedDocument<T>, string>, Unit, string, string, SignedDocument<T>>("%+A")).Invoke(this);

      /// <summary>
      /// Orders by the parsed value first, then the document bytes, then the signature bytes,
      /// stopping at the first difference. A null other sorts below this.
      /// </summary>
      public int CompareTo(SignedDocument<T> obj) {
        if (this != null) {
          if (obj != null) {
            int valueOrder = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, DocumentValue, obj.DocumentValue);
            if (valueOrder < 0) {
              return valueOrder;
            }
            if (valueOrder > 0) {
              return valueOrder;
            }

            int bytesOrder = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, BytesData, obj.BytesData);
            if (bytesOrder < 0) {
              return bytesOrder;
            }
            if (bytesOrder > 0) {
              return bytesOrder;
            }

            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, SignatureData, obj.SignatureData);
          }

          return 1;
        }

        if (obj != null) {
          return -1;
        }

        return 0;
      }

      public int CompareTo(object obj) => this.CompareTo((SignedDocument<T>) obj);

      /// <summary>
      /// The cast comes first, so an argument of another type throws instead of comparing. Ordering
      /// then follows the same three steps through comp.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        SignedDocument<T> other = (SignedDocument<T>) obj;
        if (this != null) {
          if (other != null) {
            int valueOrder = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, DocumentValue, other.DocumentValue);
            if (valueOrder < 0) {
              return valueOrder;
            }
            if (valueOrder > 0) {
              return valueOrder;
            }

            int bytesOrder = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, BytesData, other.BytesData);
            if (bytesOrder < 0) {
              return bytesOrder;
            }
            if (bytesOrder > 0) {
              return bytesOrder;
            }

            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, SignatureData, other.SignatureData);
          }

          return 1;
        }

        if (other != null) {
          return -1;
        }

        return 0;
      }

      /// <summary>
      /// Combines the hashes of signature, bytes and value, in that order, with the same
      /// shift-and-add mixing as MirrorOptions.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          int i = 0;
          i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, SignatureData) + ((i << 6) + (i >> 2)));
          i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, BytesData) + ((i << 6) + (i >> 2)));
          i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, DocumentValue) + ((i << 6) + (i >> 2)));
          return i;
        }

        return 0;
      }

      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Equal only when value, bytes and signature all match under comp. The byte arrays go
      /// through F#'s generic equality, which compares arrays element by element rather than by
      /// reference.
      /// </summary>
      public bool Equals(SignedDocument<T> obj, IEqualityComparer comp) {
        if (this != null) {
          if (obj != null) {
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, DocumentValue, obj.DocumentValue) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, BytesData, obj.BytesData) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, SignatureData, obj.SignatureData));
          }

          return false;
        }

        return !(obj != null);
      }

      public bool Equals(object obj, IEqualityComparer comp) {
        SignedDocument<T> other = obj as SignedDocument<T>;
        return other != null && this.Equals(other, comp);
      }

      public bool Equals(SignedDocument<T> obj) {
        if (this != null) {
          if (obj != null) {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(DocumentValue, obj.DocumentValue) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(BytesData, obj.BytesData) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(SignatureData, obj.SignatureData));
          }

          return false;
        }

        return !(obj != null);
      }

      public sealed override bool Equals(object obj) {
        SignedDocument<T> other = obj as SignedDocument<T>;
        return other != null && this.Equals(other);
      }
    }

    /// <summary>
    /// Adapts IndexModule.parse to the bytes-to-result shape that fetchSigned expects, with the
    /// channel fixed when fetchIndex builds it.
    /// </summary>
    [Serializable]
    internal sealed class IndexParser : FSharpFunc<byte[], FSharpResult<Index, string>> {
      public Channel channel;

      [DebuggerNonUserCode]
      internal IndexParser(Channel channel) {
        this.channel = channel;
      }

      public override FSharpResult<Index, string> Invoke(byte[] bytes) => 
        IndexModule.parse(channel, bytes);
    }

    /// <summary>
    /// Final stage of CurriedStringFunc: applies the file name to the function that already holds
    /// the mirror base.
    /// </summary>
    [Serializable]
    internal sealed class StringForwarder : FSharpFunc<string, string> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, string> Inner;

      [DebuggerNonUserCode]
      internal StringForwarder(FSharpFunc<string, string> inner) {
        this.Inner = inner;
      }

      public override string Invoke(string value) => 
        Inner.Invoke(value);
    }

    /// <summary>
    /// Two-stage form of the "%s/%s" format used by fetchMirrorList: the mirror base comes first,
    /// then StringForwarder applies the file name.
    /// </summary>
    [Serializable]
    internal sealed class CurriedStringFunc : FSharpFunc<string, FSharpFunc<string, string>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> Inner;

      [DebuggerNonUserCode]
      internal CurriedStringFunc(FSharpFunc<string, FSharpFunc<string, string>> inner) {
        this.Inner = inner;
      }

      public override FSharpFunc<string, string> Invoke(string value) {
        FSharpFunc<string, string> next = Inner.Invoke(value);
        return new StringForwarder(next);
      }
    }

    /// <summary>
    /// Stateless, so one shared Instance serves every fetchMirrorList call.
    /// </summary>
    [Serializable]
    internal sealed class MirrorListParser : FSharpFunc<byte[], FSharpResult<MirrorList, string>> {
      internal static readonly MirrorListParser Instance = new MirrorListParser();

      [DebuggerNonUserCode]
      internal MirrorListParser() {
      }

      public override FSharpResult<MirrorList, string> Invoke(byte[] bytes) => 
        MirrorListModule.parse(bytes);
    }

    /// <summary>
    /// Carries the rules, channel and version from fetchManifest so that ManifestModule.parse
    /// receives them with each body.
    /// </summary>
    [Serializable]
    internal sealed class ManifestParser : FSharpFunc<byte[], FSharpResult<Manifest, string>> {
      public ManifestRules rules;
      public Channel channel;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] public BuildVersion version;

      [DebuggerNonUserCode]
      internal ManifestParser(ManifestRules rules, Channel channel, BuildVersion version) {
        this.rules = rules;
        this.channel = channel;
        this.version = version;
      }

      public override FSharpResult<Manifest, string> Invoke(byte[] bytes) => 
        ManifestModule.parse(rules, channel, version, bytes);
    }
  }
}
