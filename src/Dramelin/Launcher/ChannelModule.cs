/*
 * Maps Channel values to lowercase names and capitalised titles, and parses names back by
 * searching the channels listed in SupportedOptions.Channels.
 */
using Dramelin.Support;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Dramelin.Launcher {
  public static class ChannelModule {
    public static FSharpList<Channel> all => SupportedOptions.Channels;

    public static string name(Channel channel) =>
      channel.IsTesting ? "testing" : "production";

    public static string title(Channel channel) =>
      channel.IsTesting ? "Testing" : "Production";

    public static FSharpOption<Channel> tryParse(string s) =>
      ListModule.TryFind(new ChannelMatcher(s), all);

    internal sealed class ChannelMatcher : FSharpFunc<Channel, bool> {
      public string s;

      internal ChannelMatcher(string s) {
        this.s = s;
      }

      /// <summary>
      /// The comparison is exact and case-sensitive, so "Testing" does not parse. tryParse returns
      /// the first channel whose name matches.
      /// </summary>
      public override bool Invoke(Channel c) => name(c) == s;
    }
  }
}
