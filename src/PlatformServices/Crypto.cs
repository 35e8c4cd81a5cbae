/*
 * Implements the core Crypto service with .NET types: SHA-256 hashing plus RSA signing,
 * verification, encryption and decryption with a key given as an XML string. Each RSA method
 * creates a provider, loads the key with FromXmlString, performs one operation and disposes the
 * provider, so no key state is kept between calls.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.PlatformServices
{

    public class Crypto : VectorEditor.Core.Service.Crypto
    {

        public override byte[] HashSha256(byte[] data)
        {
            return new SHA256Managed().ComputeHash(data);
        }

        public override byte[] HashSha256(string data)
        {
            // UnicodeEncoding is little-endian UTF-16 and GetBytes adds no byte-order mark, so "A"
            // hashes as the two bytes 0x41 0x00, not as UTF-8.
            var unicode = new UnicodeEncoding();
            return HashSha256(unicode.GetBytes(data));
        }

        public override byte[] SignData(byte[] data, string keyXml)
        {
            // The 2048 size only sets up the provider; FromXmlString replaces it with the loaded
            // key, and signing needs that key to hold private parameters.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                rsa.FromXmlString(keyXml);
                return rsa.SignData(data, "SHA256");
            }
        }

        public override bool VerifySignature(byte[] data, byte[] signature, string keyXml)
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                rsa.FromXmlString(keyXml);
                return rsa.VerifyData(data, "SHA256", signature);
            }
        }

        public override byte[] Encrypt(byte[] data, string keyXml)
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                rsa.FromXmlString(keyXml);
                // Passing true selects OAEP padding, so Decrypt must also pass true to read this
                // output.
                return rsa.Encrypt(data, true);
            }
        }

        public override byte[] Decrypt(byte[] data, string keyXml)
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                rsa.FromXmlString(keyXml);
                try
                {
                    return rsa.Decrypt(data, true);
                }
                catch (CryptographicException)
                {
                    // A wrong key or corrupted input gives null instead of an exception.
                    return null;
                }
            }
        }

        public static void GenerateKeyPair()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                string keyPair = rsa.ToXmlString(false);
                Console.Out.WriteLine($"{2048} bit RSA key pair:");
                Console.Out.WriteLine(keyPair);
            }
        }

    }

}
