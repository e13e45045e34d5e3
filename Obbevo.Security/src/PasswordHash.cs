using System;
using System.Security.Cryptography;
using System.Text;

namespace Obbevo.Security
{

    public class PasswordHash
    {
        /// <summary>
        /// Assign one of the many hashing algorithm supported in System.Security.Cryptography
        /// From the hardest to break to the easiest 
        /// hashAlgorithm can be one of the following
        /// (MACTripleDES | HMACSHA1 | SHA1 | SHA256 | SHA384 | SHA512 | MD5 | SHA1CryptoServiceProvider)
        /// The default is SHA1CryptoServiceProvider
        /// </summary>
        private static string _hashAlgorithm = "SHA1CryptoServiceProvider";

        public static string ComputeHash(string password, byte[] saltBytes)
        {
            if (saltBytes == null)
            {
                const int minBytes = 4;
                const int maxBytes = 8;

                // Generate a random number for the size of the salt.
                saltBytes = new byte[new Random().Next(minBytes, maxBytes)];

                new RNGCryptoServiceProvider().GetNonZeroBytes(saltBytes);

            }

            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);

            // Allocate array, which will hold plain text and salt.

            byte[] passwordSaltBytes = new byte[passwordBytes.Length + saltBytes.Length];

            for (int i = 0; i < passwordBytes.Length; i++)
                passwordSaltBytes[i] = passwordBytes[i];
            for (int i = 0; i < saltBytes.Length; i++)
                passwordSaltBytes[passwordBytes.Length + i] = saltBytes[i];

            // Make sure if it is null or blank then default to the default Algorithm
            if (_hashAlgorithm == null)
                _hashAlgorithm = "";

            // Compute hash value for password and salt.


            HashAlgorithm hash;

            switch (_hashAlgorithm.ToUpper())
            {
                case "MACTripleDES":
                    hash = new MACTripleDES();
                    break;
                case "HMACSHA1":
                    hash = new HMACSHA1();
                    break;
                case "SHA1":
                    hash = new SHA1Managed();
                    break;
                case "SHA256":
                    hash = new SHA256Managed();
                    break;
                case "SHA384":
                    hash = new SHA384Managed();
                    break;
                case "SHA512":
                    hash = new SHA512Managed();
                    break;
                case "SHA1CRYPTOSERVICEPROVIDER":
                    hash = new SHA1CryptoServiceProvider();
                    break;
                default:
                    hash = new MD5CryptoServiceProvider();
                    break;
            }

            byte[] hashBytes = hash.ComputeHash(passwordSaltBytes);

            byte[] hashWithSaltBytes = new byte[hashBytes.Length + saltBytes.Length];

            for (int i = 0; i < hashBytes.Length; i++) hashWithSaltBytes[i] = hashBytes[i];
            for (int i = 0; i < saltBytes.Length; i++) hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];

            return Convert.ToBase64String(hashWithSaltBytes);
        }

        public static bool VerifyHash(string plainText, string hashValue)
        {
            // Convert base64-encoded hash value into a byte array.
            byte[] hashWithSaltBytes = Convert.FromBase64String(hashValue);

            if (_hashAlgorithm == null)
                _hashAlgorithm = "";

            // Find the size of hash bits

            int hashBits;
            switch (_hashAlgorithm.ToUpper())
            {
                case "SHA1":
                case "SHA1CRYPTOSERVICEPROVIDER":
                    hashBits = 160;
                    break;
                case "SHA256":
                    hashBits = 256;
                    break;
                case "SHA384":
                    hashBits = 384;
                    break;
                case "SHA512":
                    hashBits = 512;
                    break;
                default:
                    hashBits = 128;
                    break;

            }

            // So that we can compute exactly where the hash actually ends and where the salt starts
            //
            int hashSize = hashBits / 8;

            if (hashWithSaltBytes.Length < hashSize)
                return false;

            byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSize];

            // Copy salt from the end of the hash to the new array.
            for (int i = 0; i < saltBytes.Length; i++)
                saltBytes[i] = hashWithSaltBytes[hashSize + i];

            // Compute a new hash using the password and the extracted salt
            //
            string expectedHashString = ComputeHash(plainText, saltBytes);


            // Since hashes are one way functions they cannot be checked by trying to compute the original text
            // Instead we compute the hash of the text with the salt and compare it with the hash (with salt)
            //
            // if both hashes match, then the original text matches since they both are derived from the original text.                                            
            return (hashValue == expectedHashString);
        }
    }
}
