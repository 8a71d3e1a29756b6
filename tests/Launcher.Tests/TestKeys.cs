/*
 * Gives tests a signing key of their own, so they can write documents with a .minisig beside them
 * for the launcher to verify. Each instance draws a fresh Ed25519 secret and a random 8-byte key
 * id. Public and Keys expose the matching public key, Keys as a one-item F# list. Signature builds
 * the .minisig text, and WriteSigned saves it next to the document.
 */
using System;
using System.IO;
using System.Text;
using Dramelin.Launcher;
using Microsoft.FSharp.Collections;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Launcher.Tests
{
    /// The tests' own Ed25519 key, signing documents in minisign's format: "ED", the key id and a
    /// signature over BLAKE2b-512 of the document, then a global signature over that signature and
    /// the trusted comment.
    public sealed class TestKey
    {
        readonly Ed25519PrivateKeyParameters secret = new Ed25519PrivateKeyParameters(new SecureRandom());
        /// <summary>
        /// Filled with random bytes by the constructor; it is copied into bytes 2 to 9 of the
        /// signature line.
        /// </summary>
        readonly byte[] id = new byte[8];

        public TestKey() { new SecureRandom().NextBytes(id); }

        public Minisign.PublicKey Public => new Minisign.PublicKey(id, secret.GeneratePublicKey());

        public FSharpList<Minisign.PublicKey> Keys => FSharpList<Minisign.PublicKey>.Cons(Public, FSharpList<Minisign.PublicKey>.Empty);

        byte[] Sign(byte[] message)
        {
            var signer = new Ed25519Signer();
            signer.Init(true, secret);
            signer.BlockUpdate(message, 0, message.Length);
            return signer.GenerateSignature();
        }

        public string Signature(byte[] document)
        {
            var digest = new Blake2bDigest(512);
            var hash = new byte[64];
            digest.BlockUpdate(document, 0, document.Length);
            digest.DoFinal(hash, 0);
            var sig = Sign(hash);
            // 2 algorithm bytes, 8 id bytes and 64 signature bytes: 2 + 8 + 64 = 74.
            var line = new byte[74];
            line[0] = (byte)'E'; line[1] = (byte)'D';
            Array.Copy(id, 0, line, 2, 8);
            Array.Copy(sig, 0, line, 10, 64);
            // Must be the same text as the trusted comment line written below, since the global
            // signature covers these bytes.
            var comment = Encoding.UTF8.GetBytes("timestamp:0");
            // The first signature followed by the comment bytes: 64 + 11 = 75 bytes here.
            var global = new byte[64 + comment.Length];
            Array.Copy(sig, global, 64);
            Array.Copy(comment, 0, global, 64, comment.Length);
            return "untrusted comment: test\n" + Convert.ToBase64String(line) + "\ntrusted comment: timestamp:0\n"
                + Convert.ToBase64String(Sign(global)) + "\n";
        }

        /// Writes the document and its .minisig beside it.
        public void WriteSigned(string path, string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = Encoding.UTF8.GetBytes(json);
            File.WriteAllBytes(path, bytes);
            File.WriteAllText(path + ".minisig", Signature(bytes));
        }
    }
}
