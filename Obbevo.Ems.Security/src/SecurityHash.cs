/*
 * Issues and checks a day-bound token: the SHA-256 of the private key string followed by the
 * current UTC date, written as lowercase hex. GetFloorMapHash issues the token, and
 * CompareSHA256Hash recomputes it, so a token matches only while the UTC date is unchanged.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using Obbevo.Core;

namespace Obbevo.Ems.Security
{
    /// <summary>
    /// some static security
    /// </summary>
    public class SecurityHash
    {
        private static string _privateKey = "PRIVATE_KEY_PLACEHOLDER";
        /// <summary>
        /// Combine with public key to make a hash.
        /// </summary>
        private static string privateKey
        {
            get { return _privateKey; }
        }

        private static string GetSHA256(string text)
        {
            UTF8Encoding ue = new UTF8Encoding();
            byte[] bytes = ue.GetBytes(text);

            // hash bytes
            SHA256Managed hashstring = new SHA256Managed();
            byte[] hash = hashstring.ComputeHash(bytes);

            // Convert to hex string
            string hashString = "";
            foreach (byte x in hash)
            {
                // Each byte becomes two lowercase hex digits (10 becomes "0a"), so the 32-byte
                // hash gives 64 characters.
                hashString += String.Format("{0:x2}", x);
            }

            return hashString;
        }

        public static string GetFloorMapHash()
        {
            string dateSalt = DateTime.UtcNow.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            return GetSHA256(privateKey + dateSalt);
        }

        public static bool CompareSHA256Hash(string token)
        {
            string dateSalt = DateTime.UtcNow.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            string hash = GetSHA256(privateKey + dateSalt);

            // The comparison is exact and case-sensitive, so an uppercase hex token fails.
            if (token == hash)
            {
                return true;
            }

            return false;
        }
    }
}
