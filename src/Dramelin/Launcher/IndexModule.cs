/*
 * Turns raw index bytes into an Index for one channel. parse caps the input at maxBytes in
 * Json.parse, then runs fromJson inside Common.catchFormat, which produces the returned
 * FSharpResult. fromJson checks the schema, the channel, the published time and that versions is
 * non-empty. It then builds each entry, where changelogs reads per-locale links, and rejects
 * duplicate versions and a latest value absent from the list. Entries are returned newest first.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher;

/// <summary>
/// Parsing and validation of index.json (index root at most 1048576 bytes).
/// </summary>
public static class IndexModule
{
	/// <summary>
	/// Byte limit handed to Json.parse, so oversized input is refused before any field is read.
	/// </summary>
	public static int maxBytes => 1048576;

	public static string fileName => "index.json";

	/// <summary>
	/// Parses index bytes, failing rather than self-healing: a document outside
	/// the pattern is refused.
	/// Capped at the index document limit: a local cache file above it is not
	/// read into memory.
	/// </summary>
	[CompilationArgumentCounts(new int[] { 1, 1 })]
	public static FSharpResult<Index, string> parse(Channel channel, byte[] bytes) =>
		Common.catchFormat<Index>(FuncConvert.FromFunc<Unit, Index>(unit => fromJson(channel, Json.parse(maxBytes, bytes))));

	/// <summary>
	/// Optional localized changelog links; a key that is not a known locale is
	/// skipped, a locale listed twice is a validation failure.
	/// </summary>
	[CompilationArgumentCounts(new int[] { 1, 1 })]
	internal static FSharpMap<Locale, string> changelogs(string what, FSharpOption<Json.JsonValue> v)
	{
		// A null option means the key is absent; an explicit JSON null is treated the same way,
		// and both give an empty map.
		if (v == null || v.Value.Tag == Json.JsonValue.Tags.JNull)
		{
			return MapModule.Empty<Locale, string>();
		}

		FSharpList<Tuple<string, Json.JsonValue>> bindings = Json.Read.obj($"{what} changelogs", v.Value);
		FSharpList<Tuple<Locale, string>> validated = ListModule.Choose(FuncConvert.FromFunc<Tuple<string, Json.JsonValue>, FSharpOption<Tuple<Locale, string>>>(tupledArg =>
		{
			string key = tupledArg.Item1;
			Json.JsonValue value = tupledArg.Item2;
			// An unrecognised locale key yields None and is dropped by Choose before its value is
			// read, so such a key's value is never type-checked.
			FSharpOption<Locale> locale = LocaleModule.tryParse(key);
			if (locale == null)
			{
				return null;
			}

			string changelogWhat = $"{what} changelog {key}";
			string file = Json.Read.str(changelogWhat, value);
			// Every kept changelog file name passes BuildPath.checkFileName before it reaches the
			// map.
			BuildPath.checkFileName(file);
			return FSharpOption<Tuple<Locale, string>>.Some(new Tuple<Locale, string>(locale.Value, file));
		}), bindings);
		return ListModule.Fold(FuncConvert.FromFunc<FSharpMap<Locale, string>, Tuple<Locale, string>, FSharpMap<Locale, string>>((acc, tupledArg) =>
		{
			Locale locale = tupledArg.Item1;
			string file = tupledArg.Item2;
			// Duplicates are detected while folding: the second binding that resolves to an
			// already-added locale fails.
			if (acc.ContainsKey(locale))
			{
				// The message names Ru as "ru" and every other tag as "en".
				string language = locale.Tag == Locale.Tags.Ru ? "ru" : "en";
				_ = Common.fail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>("%s lists the %s changelog twice")).Invoke(what).Invoke(language);
			}

			return acc.Add(locale, file);
		}), MapModule.Empty<Locale, string>(), validated);
	}

	/// <summary>
	/// One index version entry; optional keys are read only when present:
	/// manifest (default "{V}.manifest.json"), released_at, changelogs, total_size.
	/// </summary>
	internal static IndexVersion entry(Json.JsonValue item)
	{
		FSharpList<Tuple<string, Json.JsonValue>> members = Json.Read.obj("index version", item);
		string name = Json.Read.str("index version name", Json.Read.field("index version", "name", members));
		// The default manifest name uses the parsed version's name rather than the raw string. For
		// a version named 1.2.0 it becomes "1.2.0.manifest.json".
		BuildVersion version = BuildVersionModule.parse(name);
		string versionWhat = $"index version {name}";
		FSharpOption<Json.JsonValue> json = Json.Read.tryField("manifest", members);
		string manifest;
		if (json == null)
		{
			manifest = $"{version.name}.manifest.json";
		}
		else
		{
			string file = Json.Read.str($"{versionWhat} manifest", json.Value);
			// Only an explicit manifest value is run through checkFileName; the default built
			// above is not.
			BuildPath.checkFileName(file);
			manifest = file;
		}

		FSharpOption<DateTime> released = DocRules.releasedAt(versionWhat, members);
		FSharpMap<Locale, string> links = changelogs(versionWhat, Json.Read.tryField("changelogs", members));
		json = Json.Read.tryField("total_size", members);
		string sizeWhat = $"{versionWhat} total_size";
		// An absent total_size stays None. A present one must pass Json.Read.nonNegative.
		FSharpOption<long> totalSize = json == null ? null : FSharpOption<long>.Some(Json.Read.nonNegative(sizeWhat, json.Value));
		return new IndexVersion(version, released, manifest, links, totalSize);
	}

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	internal static Index fromJson(Channel channel, Json.JsonValue root)
	{
		FSharpList<Tuple<string, Json.JsonValue>> top = Json.Read.obj("index", root);
		// The schema is checked before any field is read.
		DocRules.schema("index", top);
		string channelText = Json.Read.str("index channel", Json.Read.field("index", "channel", top));
		// This is an exact, case-sensitive ordinal comparison. The Testing tag expects "testing"
		// and any other tag expects "production".
		if (!string.Equals(channelText, channel.Tag == Channel.Tags.Testing ? "testing" : "production"))
		{
			_ = Common.fail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>("index channel %A is not %A")).Invoke(channelText).Invoke(channel.Tag == Channel.Tags.Testing ? "testing" : "production");
		}

		string publishedAt = DocRules.publishedAt("index", top);
		FSharpList<Json.JsonValue> items = Json.Read.array("index versions", Json.Read.field("index", "versions", top));
		// A null tail means the list itself is empty.
		if (items.TailOrNull == null)
		{
			_ = Common.fail<Unit, Unit>(new PrintfFormat<Unit, Unit, string, Unit, Unit>("index versions is empty"));
		}

		// Every item is fully validated here, so a malformed entry is reported before any
		// duplicate check runs.
		FSharpList<IndexVersion> entries = ListModule.Map(FuncConvert.FromFunc<Json.JsonValue, IndexVersion>(item => entry(item)), items);
		// CountBy groups the entries by structural version equality. TryFind takes the first group
		// counted more than once, so only one duplicate is ever named.
		FSharpOption<Tuple<BuildVersion, int>> duplicated = ListModule.TryFind(FuncConvert.FromFunc<Tuple<BuildVersion, int>, bool>(tupledArg => tupledArg.Item2 > 1), ListModule.CountBy(FuncConvert.FromFunc<IndexVersion, BuildVersion>(v => v.version), entries));
		if (duplicated != null)
		{
			BuildVersion version = duplicated.Value.Item1;
			_ = Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("index lists %s twice")).Invoke(version.name);
		}

		// latest is parsed with the same rules as entry names and must equal one of them.
		BuildVersion latest = BuildVersionModule.parse(Json.Read.str("index latest", Json.Read.field("index", "latest", top)));
		if (!ListModule.Exists(FuncConvert.FromFunc<IndexVersion, bool>(v => v.version.Equals(latest, LanguagePrimitives.GenericEqualityComparer)), entries))
		{
			_ = Common.fail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("index latest %s is not in versions")).Invoke(latest.name);
		}

		// Comparing b to a reverses the BuildVersion order, so the highest version comes first.
		return new Index(channel, publishedAt, latest, ListModule.SortWith(FuncConvert.FromFunc<IndexVersion, IndexVersion, int>((a, b) => b.version.CompareTo(a.version)), entries));
	}
}
