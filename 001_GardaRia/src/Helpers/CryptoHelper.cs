/*
 * Produces random URL-safe tokens and a truncated SHA-256 hash, all encoded through
 * Base64Helper.UrlEncode.
 */
using System.Security.Cryptography;
using System.Text;

namespace GardaRia.Helpers
{
    public static class CryptoHelper
    {
        public static string GenerateNonce()
        {
            // 32 bytes encode to 43 characters; the 12 bytes of GenerateState encode to 16.
            return GenerateRandom(32);
        }

        public static string GenerateState()
        {
            return GenerateRandom(12);
        }

        private static string GenerateRandom(int len)
        {
            var rng = RandomNumberGenerator.Create();
            var nonce = new byte[len];
            // Every byte is drawn as nonzero.
            rng.GetNonZeroBytes(nonce);

            return Base64Helper.UrlEncode(nonce);
        }

        internal static string Sha256AtHash(string token)
        {
            var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(token));
            // Only the first 16 of the 32 hash bytes are kept, giving 22 characters.
            return Base64Helper.UrlEncode(hash, 0, 16);
        }
    }
}
