/*
 * Holds fixed byte sequences that the static constructor builds once: two 2-byte tags and two
 * prefixes of 19 and 17 bytes.
 */
namespace Dramelin.Launcher.Startup
{
    internal static class Minisign
    {
        internal static readonly byte[] AlgorithmTagA;

        internal static readonly byte[] AlgorithmTagB;

        internal static readonly byte[] CommentPrefixA;

        internal static readonly byte[] CommentPrefixB;

        internal static int Counter;

        /// <summary>
        /// The runtime runs this before first use of any static member, so readers always see
        /// filled arrays.
        /// </summary>
        static Minisign()
        {
            AlgorithmTagA = new byte[2] { 69, 100 };
            AlgorithmTagB = new byte[2] { 69, 68 };
            byte[] array = new byte[19]
            {
                117, 110, 116, 114, 117, 115, 116, 101, 100, 32,
                99, 111, 109, 109, 101, 110, 116, 58, 32
            };
            CommentPrefixA = array;
            CommentPrefixB = new byte[17]
            {
                116, 114, 117, 115, 116, 101, 100, 32, 99, 111,
                109, 109, 101, 110, 116, 58, 32
            };
        }
    }
}
