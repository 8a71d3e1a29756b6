/*
 * Checks the launcher's parsers and its signature verification with small inline documents. The
 * tests cover version names, the channel index, manifests under strict and permissive rules, the
 * mirror list, malformed input, a signed document, and the built-in keys and mirrors. Each parse
 * returns an F# result, which the tests read through ErrorValue and ResultValue; error text is
 * matched exactly or by substring.
 */
using System.Linq;
using System.Text;
using Dramelin.Launcher;
using Xunit;

namespace Launcher.Tests
{
    /// Version names, the three documents (index, manifest, mirror list), the signature check and
    /// the built-in mirror list.
    public class CoreTests
    {
        /// JSON written with ' for " to keep the documents short.
        static byte[] Doc(string json) => Encoding.UTF8.GetBytes(json.Replace('\'', '"'));

        /// <summary>
        /// The versions are listed oldest first, so the index test can show they come back newest
        /// first.
        /// </summary>
        const string IndexJson = "{'schema':1,'channel':'testing','published_at':'2026-01-02T00:00:00Z','latest':'dramelin-2026-01-02',"
            + "'versions':[{'name':'dramelin-2026-01-01'},{'name':'dramelin-2026-01-02','total_size':3}]}";

        /// <summary>
        /// Two files of 3 and 4 bytes, so the manifest total is 7; both files share one hash, and
        /// the parse shown still succeeds.
        /// </summary>
        const string Files = "[{'path':'dramelin.exe','size':3,'sha256':'" + Sha + "'},{'path':'base/a.pk3','size':4,'sha256':'" + Sha + "'}]";
        const string Sha = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

        /// <summary>
        /// The half second in released_at lets the manifest test check that fractions of a second
        /// are kept: 0.5 s is 5,000,000 ticks.
        /// </summary>
        static string ManifestJson(string files) =>
            "{'schema':1,'channel':'testing','version':'dramelin-2026-01-02','released_at':'2026-01-02T10:00:00.5Z','files':" + files + "}";

        /// <summary>
        /// The first URL ends in '/' so the mirror test can see the slash trimmed; the hosts use
        /// the reserved .invalid name.
        /// </summary>
        const string MirrorsJson = "{'schema':1,'published_at':'2026-01-02T00:00:00Z','mirrors':[{'name':'one','url':'https://one.invalid/'},{'name':'two','url':'https://two.invalid'}]}";

        static BuildVersion V => BuildVersionModule.parse("dramelin-2026-01-02");

        [Fact]
        public void VersionNameIsAcceptedOnlyWithARealDate()
        {
            Assert.Equal("dramelin-2024-02-29-12", BuildVersionModule.tryParse("dramelin-2024-02-29-12").Value.Text);
            // 2024 is a leap year and 2023 is not, so only the first date is real; the first name
            // also shows that a trailing -12 part is accepted.
            Assert.Null(BuildVersionModule.tryParse("dramelin-2023-02-29"));
        }

        [Fact]
        public void IndexParsesNewestFirst()
        {
            var index = IndexModule.parse(Channel.Testing, Doc(IndexJson));
            // A null ErrorValue means the parse returned Ok.
            Assert.Null(index.ErrorValue);
            Assert.Equal(new[] { "dramelin-2026-01-02", "dramelin-2026-01-01" }, index.ResultValue.versions.Select(v => v.Version.Text));
        }

        [Fact]
        public void IndexOfANewerSchemaIsRefused()
        {
            var index = IndexModule.parse(Channel.Testing, Doc(IndexJson.Replace("'schema':1", "'schema':2")));
            Assert.Contains("a newer launcher is needed", index.ErrorValue);
        }

        [Fact]
        public void ManifestParsesWithTheTotalSize()
        {
            var manifest = ManifestModule.parse(ManifestModule.strict, Channel.Testing, V, Doc(ManifestJson(Files)));
            Assert.Null(manifest.ErrorValue);
            Assert.Equal(7L, manifest.ResultValue.TotalBytes);
            Assert.Equal(5000000L, manifest.ResultValue.releasedAt.Value.Ticks % 10000000L);
        }

        [Fact]
        public void ManifestWithoutDramelinExeIsRefusedUnlessTheRulesAllowIt()
        {
            var files = "[{'path':'base/a.pk3','size':4,'sha256':'" + Sha + "'}]";
            // The strict rules refuse a manifest whose only file is base/a.pk3; allowing missing
            // required files accepts the same bytes.
            Assert.Equal("manifest has no dramelin.exe", ManifestModule.parse(ManifestModule.strict, Channel.Testing, V, Doc(ManifestJson(files))).ErrorValue);
            Assert.True(ManifestModule.parse(new ManifestRules(true), Channel.Testing, V, Doc(ManifestJson(files))).IsOk);
        }

        [Fact]
        public void ManifestPathsMustBeSafeAndUnique()
        {
            // Renaming the second path to dramelin.exe lists that path twice, while ../a.pk3 is
            // refused for its dot component.
            var twice = Files.Replace("base/a.pk3", "dramelin.exe");
            Assert.Contains("twice", ManifestModule.parse(ManifestModule.strict, Channel.Testing, V, Doc(ManifestJson(twice))).ErrorValue);
            var outside = Files.Replace("base/a.pk3", "../a.pk3");
            Assert.Contains("dot component", ManifestModule.parse(ManifestModule.strict, Channel.Testing, V, Doc(ManifestJson(outside))).ErrorValue);
        }

        [Fact]
        public void MirrorListParsesAndTrimsTheSlash()
        {
            var list = MirrorListModule.parse(Doc(MirrorsJson));
            Assert.Null(list.ErrorValue);
            Assert.Equal("https://one.invalid", list.ResultValue.mirrors.Head.Url.Item);
        }

        [Fact]
        public void MirrorListWithADuplicateUrlIsRefused()
        {
            var list = MirrorListModule.parse(Doc(MirrorsJson.Replace("https://two.invalid", "https://one.invalid")));
            Assert.Equal("mirror url https://one.invalid is listed twice", list.ErrorValue);
        }

        [Fact]
        public void MalformedJsonIsAFormatError()
        {
            // TrimEnd drops only the final '}', because the character before it is ']', which
            // leaves the object unclosed.
            Assert.Contains("JSON syntax error", MirrorListModule.parse(Doc(MirrorsJson.TrimEnd('}'))).ErrorValue);
            Assert.Contains("not valid UTF-8", MirrorListModule.parse(new byte[] { 0x7B, 0xC3, 0x28, 0x7D }).ErrorValue);
        }

        [Fact]
        public void SignedDocumentVerifiesAndAChangedByteIsRefused()
        {
            var key = new TestKey();
            var doc = Doc(IndexJson);
            var sig = Encoding.ASCII.GetBytes(key.Signature(doc));
            Assert.True(Minisign.verify(key.Keys, doc, sig).IsOk);
            // Flipping the low bit of one byte inside the signed text must make verification fail
            // with the exact message below.
            doc[10] ^= 1;
            Assert.Equal("signature does not match the document", Minisign.verify(key.Keys, doc, sig).ErrorValue);
        }

        [Fact]
        public void BuiltInKeysAndMirrorListLoad()
        {
            // Pins the built-in key ids in order, and checks that the built-in mirror list has
            // exactly one entry.
            Assert.Equal(new[] { "E4A5ADB3533B98E0", "C7739CB715BDC63B" }, TrustedKeys.PublicKeys.Select(k => k.IdHex));
            Assert.Equal("placeholder", Mirrors.builtIn.mirrors.Single().Name);
        }
    }
}
