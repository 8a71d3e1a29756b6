using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    public static class UpdateErrorModule
    {
        /// <summary>
        /// Prefixes the payload with a label by case; any tag outside 1 to 4 is treated as Network,
        /// so tag 0 lands in default.
        /// </summary>
        public static string message(UpdateError error)
        {
            switch (error.Tag)
            {
                case 1:
                    return "Not found: " + ((UpdateError.Missing)error).item;
                case 2:
                    return "Signature: " + ((UpdateError.Signature)error).item;
                case 3:
                    return "Format: " + ((UpdateError.Format)error).item;
                case 4:
                    return "Disk: " + ((UpdateError.Disk)error).item;
                default:
                    return "Network: " + ((UpdateError.Network)error).item;
            }
        }
    }
}

namespace Dramelin.Support
{
    static class ErrorHashing
    {
        internal static readonly System.Text.UTF8Encoding StrictUtf8Encoding = new System.Text.UTF8Encoding(false, true);
        internal static int Counter;

        /// <summary>
        /// Tag values mirror the ones read in the switch, with Network mapped to 0 so it matches
        /// default in message.
        /// </summary>
        internal static int ComputeErrorHash(global::Dramelin.Launcher.UpdateError @this, Unit unitVar)
        {
            int tag;
            string item;
            switch (@this.Tag)
            {
                case 1:
                    tag = 1;
                    item = ((global::Dramelin.Launcher.UpdateError.Missing)@this).item;
                    break;
                case 2:
                    tag = 2;
                    item = ((global::Dramelin.Launcher.UpdateError.Signature)@this).item;
                    break;
                case 3:
                    tag = 3;
                    item = ((global::Dramelin.Launcher.UpdateError.Format)@this).item;
                    break;
                case 4:
                    tag = 4;
                    item = ((global::Dramelin.Launcher.UpdateError.Disk)@this).item;
                    break;
                default:
                    tag = 0;
                    item = ((global::Dramelin.Launcher.UpdateError.Network)@this).item;
                    break;
            }

            // Seed plus the item hash plus a mix of the tag; e.g. tag 3 adds (3 << 6) + (3 >> 2) =
            // 192. A null item counts as 0. Overflow wraps, since the code is unchecked by
            // default.
            return -1640531527 + ((item != null ? item.GetHashCode() : 0) + ((tag << 6) + (tag >> 2)));
        }
    }
}
