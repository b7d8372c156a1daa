/*
 * Exposes random byte generation backed by the platform's cryptographic RandomNumberGenerator.
 */
using System.Security.Cryptography;

namespace JaldaTo.Cryptos
{
    public static class LibRandom
    {
        /// <summary>Cryptographically strong random bytes.</summary>
        public static byte[] GetBytes(int pQuantidade) => RandomNumberGenerator.GetBytes(pQuantidade);
    }
}
