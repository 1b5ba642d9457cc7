using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;

namespace ZenbeRo
{
    /// <summary>
    /// How every page keeps a password. Tesserati.Password holds "sale$impronta": a random salt and the
    /// SHA-256 of the password's key, the key being PBKDF2 (HMAC-SHA256) of the password with that salt.
    /// Ricordami keeps only the key on the device: neither place holds the password, and the value in the
    /// database signs no one in.
    /// </summary>
    public static class Password
    {
        const int Iterazioni = 600000;

        /// <summary>The value to store for a new password, with a new random salt.</summary>
        public static string Cifra(string password)
        {
            byte[] sale = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(sale);
            string salvata = Convert.ToBase64String(sale) + "$";
            return salvata + Impronta(Chiave(password, salvata));
        }

        /// <summary>A new 8-character password, as registration and recovery give one.</summary>
        public static string Genera()
        {
            return Guid.NewGuid().ToString("N").Replace("1", "").Replace("o", "").Replace("0", "").Substring(0, 8);
        }

        /// <summary>The key of a password with the salt of a stored value: what Ricordami keeps.</summary>
        public static string Chiave(string password, string salvata)
        {
            byte[] sale = Convert.FromBase64String(salvata.Split('$')[0]);
            return Convert.ToBase64String(KeyDerivation.Pbkdf2(password, sale, KeyDerivationPrf.HMACSHA256, Iterazioni, 32));
        }

        /// <summary>Whether a password, or with chiave the key that Ricordami kept, matches a stored value.</summary>
        public static bool Corrisponde(string password, string salvata, bool chiave = false)
        {
            string[] parti = salvata.Split('$');
            return parti.Length == 2 && parti[1] == Impronta(chiave ? password : Chiave(password, salvata));
        }

        static string Impronta(string chiave)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(chiave)));
        }
    }
}
