/*
 * Parses minisign public keys and signature files and checks a document's signature against a list
 * of trusted keys. verify drives the work: parseSignatureFile splits the file with lines,
 * BuildSignatureFile checks the comment prefixes and base64-decodes the signature lines, and the
 * result is a SignatureFile. verify then rejects any algorithm tag but the prehashed one and picks
 * the trusted key whose id matches. It checks the ed25519 signature over the blake2b-512 hash of
 * the document, then a second signature over the signature bytes followed by the trusted comment.
 * Every failed check calls Fail, and the whole sequence runs inside Common.catchFormat, whose
 * result verify returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Dramelin.Launcher
{
    public static partial class Minisign
    {
        /// <summary>
        /// Upper bound on a signature file's size (16 * 1024 = 16384 bytes), checked before the
        /// file is split into lines.
        /// </summary>
        public static int maxSignatureBytes => 16 * 1024;

        /// <summary>
        /// Two-byte algorithm tag, as it appears at the start of decoded key and signature data.
        /// Public keys must carry this tag, while verify refuses signatures that carry it.
        /// </summary>
        internal static byte[] legacyAlgorithm { get; } =
            new[] { (byte)'E', (byte)'d' };

        /// <summary>
        /// Tag for signatures made over the blake2b-512 hash of the document rather than the
        /// document itself; verify accepts only this tag.
        /// </summary>
        internal static byte[] prehashedAlgorithm { get; } =
            new[] { (byte)'E', (byte)'D' };

        /// The signature file starts with an untrusted comment.
        internal static byte[] untrustedPrefix { get; } =
            Encoding.ASCII.GetBytes("untrusted comment: ");

        /// The signature file must contain a trusted comment.
        internal static byte[] trustedPrefix { get; } =
            Encoding.ASCII.GetBytes("trusted comment: ");

        /// True iff the character is part of the standard base64 alphabet.
        internal static bool isBase64Char(char c) =>
            (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/' || c == '=';

        /// True iff the byte array starts with the given prefix.
        internal static bool startsWith(byte[] prefix, byte[] line) =>
            line.Length >= prefix.Length && SameBytes(Slice(line, 0, prefix.Length - 1), prefix);

        /// Split a byte buffer at '\n'; a '\r' before the '\n' is removed.
        internal static FSharpList<byte[]> lines(byte[] bytes)
        {
            var result = new List<byte[]>();
            int lineBeg = 0;
            // The loop runs one step past the last byte so that the final line is emitted even
            // without a trailing '\n'. For "a\r\nb\n" the result is "a", "b" and a final empty
            // line, and an empty buffer gives one empty line.
            for (int nextLineBeg = 0; nextLineBeg <= bytes.Length; nextLineBeg++)
            {
                if (nextLineBeg == bytes.Length || bytes[nextLineBeg] == 0x0A)
                {
                    // The nextLineBeg > lineBeg test keeps a '\r' that sits right after the
                    // previous '\n' from being stripped from an empty line's neighbour.
                    int lineEnd =
                        nextLineBeg > lineBeg && bytes[nextLineBeg - 1] == 0x0D
                            ? nextLineBeg - 1 : nextLineBeg;
                    result.Add(Slice(bytes, lineBeg, lineEnd - 1));
                    lineBeg = nextLineBeg + 1;
                }
            }
            return ListModule.OfSeq(result);
        }

        /// The 8-byte key id of the signing key, hex-encoded (as minisign prints it).
        public static string keyIdHex(byte[] id) =>
            string.Concat(id.Reverse().Select(b => b.ToString("X2")));

        /// Decode a standard base64 line that must give exactly expectedLength bytes.
        internal static byte[] decodeBase64(string what, string text, int expectedLength)
        {
            // Convert.FromBase64String skips whitespace, so the alphabet is checked first.
            if (!text.All(isBase64Char))
                Fail<Unit>(what + " is not base64");
            // Fail is typed to return byte[], so the catch branch also assigns bytes.
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                bytes = Fail<byte[]>(what + " is not base64");
            }
            // Valid base64 of the wrong size is rejected here, e.g. 42 for a public key and 74 or
            // 64 for the two signature lines.
            if (bytes.Length != expectedLength)
                Fail<Unit>($"{what} is {bytes.Length} bytes, not {expectedLength}");
            return bytes;
        }

        /// Parse a minisign public key (the second line of a .pub file): base64 of "Ed", the
        /// 8-byte key id and the 32-byte ed25519 key.
        public static PublicKey publicKey(string text)
        {
            // 42 bytes = 2 algorithm tag + 8 key id + 32 ed25519 key.
            byte[] bytes = decodeBase64("public key", text, 42);
            if (!SameBytes(Slice(bytes, 0, 1), legacyAlgorithm))
                Fail<Unit>("public key algorithm is not Ed");
            // Slice bounds are inclusive, so 2..9 is the 8-byte id; the key parameters read 32
            // bytes starting at offset 10.
            return new PublicKey(Slice(bytes, 2, 9), new Ed25519PublicKeyParameters(bytes, 10));
        }

        /// A parsed minisign signature file.
        internal sealed class SignatureFile : IEquatable<SignatureFile>, IComparable<SignatureFile>, IComparable
        {
            /// <summary>
            /// Fields hold the decoded pieces: the 2-byte tag, 8-byte key id, 64-byte signature,
            /// raw trusted comment text and 64-byte global signature.
            /// </summary>
            internal byte[] algorithmBytes;
            internal byte[] keyIdBytes;
            internal byte[] signatureBytes;
            internal byte[] trustedCommentBytes;
            internal byte[] globalSignatureBytes;

            internal SignatureFile(byte[] algorithm, byte[] keyId, byte[] signature, byte[] trustedComment, byte[] globalSignature)
            {
                algorithmBytes = algorithm;
                keyIdBytes = keyId;
                signatureBytes = signature;
                trustedCommentBytes = trustedComment;
                globalSignatureBytes = globalSignature;
            }

            internal byte[] Algorithm => algorithmBytes;
            internal byte[] KeyId => keyIdBytes;
            internal byte[] Signature => signatureBytes;
            internal byte[] TrustedComment => trustedCommentBytes;
            internal byte[] GlobalSignature => globalSignatureBytes;

            /// <summary>
            /// A null argument sorts before this instance; otherwise fields are compared in
            /// declaration order.
            /// </summary>
            public int CompareTo(SignatureFile obj) =>
                obj == null ? 1 : CompareSignatureFiles(this, obj);

            /// <summary>
            /// The cast throws InvalidCastException for objects that are not SignatureFile.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((SignatureFile)obj);

            /// <summary>
            /// Equality is by content of all five byte arrays, matching GetHashCode and CompareTo.
            /// </summary>
            public bool Equals(SignatureFile obj) =>
                obj != null
                && SameBytes(algorithmBytes, obj.algorithmBytes)
                && SameBytes(keyIdBytes, obj.keyIdBytes)
                && SameBytes(signatureBytes, obj.signatureBytes)
                && SameBytes(trustedCommentBytes, obj.trustedCommentBytes)
                && SameBytes(globalSignatureBytes, obj.globalSignatureBytes);

            public override bool Equals(object obj) => Equals(obj as SignatureFile);

            /// <summary>
            /// Combines the content hashes of the fields with the usual multiply-by-31 scheme;
            /// unchecked lets the arithmetic wrap instead of overflowing.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = HashBytes(algorithmBytes);
                hash = unchecked(hash * 31 + HashBytes(keyIdBytes));
                hash = unchecked(hash * 31 + HashBytes(signatureBytes));
                hash = unchecked(hash * 31 + HashBytes(trustedCommentBytes));
                return unchecked(hash * 31 + HashBytes(globalSignatureBytes));
            }
        }

        /// A public key: the 8-byte key id and a raw ed25519 public key.
        public sealed class PublicKey : IEquatable<PublicKey>
        {
            internal byte[] keyIdBytes;
            internal Ed25519PublicKeyParameters keyParams;

            internal PublicKey(byte[] id, Ed25519PublicKeyParameters key)
            {
                keyIdBytes = id;
                keyParams = key;
            }

            internal byte[] Id => keyIdBytes;
            internal Ed25519PublicKeyParameters Key => keyParams;

            /// The key id as it is printed by minisign.
            public string IdHex => keyIdHex(keyIdBytes);

            /// <summary>
            /// Key ids are compared by content; the key parameters go through object.Equals.
            /// </summary>
            public bool Equals(PublicKey obj) =>
                obj != null
                && SameBytes(keyIdBytes, obj.keyIdBytes)
                && object.Equals(keyParams, obj.keyParams);

            public override bool Equals(object obj) => Equals(obj as PublicKey);

            public override int GetHashCode() =>
                unchecked(HashBytes(keyIdBytes) * 31 + (keyParams == null ? 0 : keyParams.GetHashCode()));
        }

        /// <summary>
        /// Orders signature files field by field, returning at the first field that differs.
        /// </summary>
        internal static int CompareSignatureFiles(SignatureFile left, SignatureFile right)
        {
            int result = CompareBytes(left.algorithmBytes, right.algorithmBytes);
            if (result != 0) return result;
            result = CompareBytes(left.keyIdBytes, right.keyIdBytes);
            if (result != 0) return result;
            result = CompareBytes(left.signatureBytes, right.signatureBytes);
            if (result != 0) return result;
            result = CompareBytes(left.trustedCommentBytes, right.trustedCommentBytes);
            if (result != 0) return result;
            return CompareBytes(left.globalSignatureBytes, right.globalSignatureBytes);
        }

        internal static string ReadAsciiLine(byte[] line)
        {
            // Encoding.ASCII would turn such bytes into '?', so they are rejected here with a
            // clearer message.
            if (line.Any(b => b >= 0x80))
                Fail<Unit>("signature file has a non-ASCII base64 line");
            return Encoding.ASCII.GetString(line);
        }

        /// <summary>
        /// Expects the lines in file order untrusted comment, trusted comment, signature and global
        /// signature, even though the signature line comes second in the file and the trusted
        /// comment third.
        /// </summary>
        internal static SignatureFile BuildSignatureFile(byte[] untrusted, byte[] trusted, byte[] sigLine, FSharpList<byte[]> rest, byte[] globalLine)
        {
            if (!startsWith(untrustedPrefix, untrusted))
                Fail<Unit>("signature file does not start with an untrusted comment");
            if (!startsWith(trustedPrefix, trusted))
                Fail<Unit>("signature file has no trusted comment on the third line");
            // Lines may end with an empty final line.
            if (rest.Any(l => l.Length > 0))
                Fail<Unit>("signature file has extra lines");
            // 74 bytes = 2 algorithm tag + 8 key id + 64 signature, sliced below with inclusive
            // bounds 0..1, 2..9 and 10..73.
            byte[] decoded = decodeBase64("signature", ReadAsciiLine(sigLine), 74);
            return new SignatureFile(
                Slice(decoded, 0, 1),
                Slice(decoded, 2, 9),
                Slice(decoded, 10, 73),
                Slice(trusted, trustedPrefix.Length, trusted.Length - 1),
                decodeBase64("trusted comment signature", ReadAsciiLine(globalLine), 64));
        }

        /// Parse the contents of a signature file.
        internal static SignatureFile parseSignatureFile(byte[] bytes)
        {
            // Size is checked first so an oversized file is never split into lines.
            if (bytes.Length > maxSignatureBytes)
                Fail<Unit>($"signature file is larger than {maxSignatureBytes} bytes");
            FSharpList<byte[]> all = lines(bytes);
            if (all.Length >= 4)
            {
                FSharpList<byte[]> fourth = all.Tail.Tail.Tail;
                return BuildSignatureFile(all.Head, all.Tail.Tail.Head, all.Tail.Head, fourth.Tail, fourth.Head);
            }
            return Fail<SignatureFile>("signature file has fewer than four lines");
        }

        /// Verify an ed25519 signature with BouncyCastle.
        internal static bool ed25519Verify(Ed25519PublicKeyParameters key, byte[] message, byte[] signature)
        {
            var verifier = new Ed25519Signer();
            // false puts the signer into verify mode with the public key.
            verifier.Init(false, key);
            verifier.BlockUpdate(message, 0, message.Length);
            return verifier.VerifySignature(signature);
        }

        /// Compute the 64-byte blake2b digest of the given data.
        public static byte[] blake2b512(byte[] data)
        {
            // A 512-bit Blake2b digest, so the output buffer is 64 bytes.
            var digest = new Blake2bDigest(512);
            digest.BlockUpdate(data, 0, data.Length);
            var result = new byte[64];
            digest.DoFinal(result, 0);
            return result;
        }

        /// Check the signature over the document against the trusted key set.
        public static FSharpResult<Unit, string> verify(FSharpList<PublicKey> trusted, byte[] document, byte[] signatureFile)
        {
            return Common.catchFormat<Unit>(FSharpFunc<Unit, Unit>.FromConverter(_ =>
            {
                SignatureFile s = parseSignatureFile(signatureFile);
                // The legacy tag is tested on its own to give a more specific message than the
                // generic one below.
                if (SameBytes(s.Algorithm, legacyAlgorithm))
                    Fail<Unit>("signature uses the legacy Ed algorithm without prehashing");
                if (!SameBytes(s.Algorithm, prehashedAlgorithm))
                    Fail<Unit>("signature algorithm is not ED");
                // The first trusted key with a matching 8-byte id is used; an unknown id fails
                // with the id printed as minisign shows it.
                PublicKey key =
                    trusted.FirstOrDefault(k => SameBytes(k.Id, s.KeyId))
                    ?? Fail<PublicKey>($"signature is made by an unknown key {keyIdHex(s.KeyId)}");
                // For the ED algorithm the signature covers the hash of the document, so the
                // document is hashed before verifying.
                if (!ed25519Verify(key.Key, blake2b512(document), s.Signature))
                    Fail<Unit>("signature does not match the document");
                // The global signature covers the 64 signature bytes followed by the trusted
                // comment, which ties the comment to this signature.
                if (!ed25519Verify(key.Key, s.Signature.Concat(s.TrustedComment).ToArray(), s.GlobalSignature))
                    return Fail<Unit>("trusted comment signature does not match");
                // F# represents the unit value as null, so this is the successful unit result.
                return null;
            }));
        }

        /// <summary>
        /// Wraps the message as a printf format with no arguments. The generic return type lets a
        /// call stand wherever a value is expected, as in the ?? on the key lookup.
        /// </summary>
        private static T Fail<T>(string message) =>
            Common.fail<T, T>(new PrintfFormat<T, Unit, string, T, Unit>(message));

        /// <summary>
        /// Returns the bytes from first to last inclusive, clamped to the array. A range with last
        /// below first, such as (5, 4), gives an empty array, which is how empty lines come out.
        /// </summary>
        private static byte[] Slice(byte[] source, int first, int last)
        {
            int from = Math.Max(first, 0);
            int to = Math.Min(last, source.Length - 1);
            int count = to - from + 1;
            if (count <= 0)
                return Array.Empty<byte>();
            var result = new byte[count];
            Array.Copy(source, from, result, 0, count);
            return result;
        }

        /// <summary>
        /// Two nulls count as equal; otherwise both arrays must have the same length and bytes.
        /// </summary>
        private static bool SameBytes(byte[] left, byte[] right) =>
            left == null ? right == null : right != null && left.SequenceEqual(right);

        private static int CompareBytes(byte[] left, byte[] right) =>
            LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, left, right);

        /// <summary>
        /// Content-based hash, so equal arrays in the sense of SameBytes hash alike.
        /// </summary>
        private static int HashBytes(byte[] bytes) =>
            LanguagePrimitives.HashCompare.GenericHashIntrinsic(bytes);
    }
}
