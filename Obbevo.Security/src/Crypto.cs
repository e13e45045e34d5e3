/*
 * Encrypts text to Base64 and decrypts Base64 back to text, using DES or TripleDES with a static
 * key and IV chosen by CryptoKeyType. PasswordHelper calls it with Default and FloorPlanCrypto
 * with FloorPlan. Null or empty input returns string.Empty in every method, without creating a
 * cipher. Encrypt and decrypt must be called with the same algorithm and key type to get the
 * original text back.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace Obbevo.Security
{
    /// <summary>
    /// Selects which static key and IV pair each public method uses.
    /// </summary>
    internal enum CryptoKeyType
    {
        Default,
        FloorPlan
    }

    /// <summary>
    /// Class to encrypt and decrypt data using DES
    /// </summary>
    internal sealed class Crypto
    {

        // Placeholder keys and IVs; supply the deployment values.
        private static byte[] KEY_64 = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>
        /// An 8-byte IV matches the 64-bit block size of both DES and TripleDES.
        /// </summary>
        private static byte[] IV_64 = new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 };

        /// <summary>
        /// 24 bytes make a 192-bit TripleDES key, used by the Default key type in the TripleDES
        /// methods.
        /// </summary>
        private static byte[] TRIPLE_DES_KEY = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8,
                                                            9, 10, 11, 12, 13, 14, 15, 16,
                                                            17, 18, 19, 20, 21, 22, 23, 24};

        /// <summary>
        /// This 8-byte IV is paired with TRIPLE_DES_KEY.
        /// </summary>
        private static byte[] TRIPLE_DES_IV = new byte[] { 10, 20, 30, 40, 50, 60, 70, 80};

        private static byte[] FLOORPLAN_TRIPLE_DES_KEY = new byte[] { 101, 102, 103, 104, 105, 106, 107, 108,
                                                                      109, 110, 111, 112, 113, 114, 115, 116,
                                                                      117, 118, 119, 120, 121, 122, 123, 124};

        private static byte[] FLOORPLAN_TRIPLE_DES_IV = new byte[] { 80, 70, 60, 50, 40, 30, 20, 10};

        internal static string Encrypt(string data, CryptoKeyType type)
        {
            byte[] key;
            byte[] iv;

            if (CryptoKeyType.FloorPlan == type)
            {
                key = FLOORPLAN_TRIPLE_DES_KEY;
                iv  = FLOORPLAN_TRIPLE_DES_IV; ;
            }
            else  // Default to what we use for everything else
            {
                key = KEY_64;
                iv  = IV_64;
            }

            // A new provider is created for each call, so no cipher state is shared between calls.
            if (data != null && data.Length > 0)
                return getEncryptedData(data, new DESCryptoServiceProvider(), key, iv);
            else return string.Empty;

        }

        public static string Decrypt(string data, CryptoKeyType type)
        {
            byte[] key;
            byte[] iv;

            if (CryptoKeyType.FloorPlan == type)
            {
                key = FLOORPLAN_TRIPLE_DES_KEY;
                iv = FLOORPLAN_TRIPLE_DES_IV; ;
            }
            else  // Default to what we use for everything else
            {
                key = KEY_64;
                iv = IV_64;
            }

            if (data != null && data.Length > 0)
                return getDecryptedData(data, new DESCryptoServiceProvider(), key, iv);
            else
                return string.Empty;
        }

        private static string getDecryptedData(string data, SymmetricAlgorithm decryptor, byte[] key, byte[] iv)
        {
            // FromBase64String throws FormatException for text that is not valid Base64. A key or
            // IV different from the one used to encrypt makes the decryption fail or return
            // different text.
            using (System.IO.MemoryStream input = new System.IO.MemoryStream(Convert.FromBase64String(data)))
            {
                using (CryptoStream inputStream = new CryptoStream(input, decryptor.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(inputStream))
                {
                    // The reader decodes the decrypted bytes as UTF-8, the same encoding the
                    // StreamWriter in getEncryptedData uses, so text round-trips.
                    return reader.ReadToEnd();
                }
            }
        }

        private static string getEncryptedData(string data, SymmetricAlgorithm provider, byte[] key, byte[] iv)
        {

            using (MemoryStream out1 = new MemoryStream())
            using (CryptoStream cs = new CryptoStream(out1, provider.CreateEncryptor(key, iv), CryptoStreamMode.Write))
            using (StreamWriter writer = new StreamWriter(cs))
            {
                // Write only fills the writer's buffer. Flush pushes the UTF-8 bytes into the
                // CryptoStream, and FlushFinalBlock pads and emits the last block. Without
                // FlushFinalBlock the last block would be missing from out1 when it is read below.
                writer.Write(data);
                writer.Flush();
                cs.FlushFinalBlock();
                out1.Flush();

                // GetBuffer returns the whole internal buffer, which can be longer than the data
                // written, so the encoding is limited to out1.Length. For example, "hello" is 5
                // UTF-8 bytes, padded to one 8-byte block, which gives 12 Base64 characters.
                return Convert.ToBase64String(out1.GetBuffer(), 0, Convert.ToInt32(out1.Length, CultureInfo.InvariantCulture));
            }
        }

        public static string TripleDESEncrypt(string data, CryptoKeyType type)
        {
            byte[] key;
            byte[] iv;

            if (CryptoKeyType.FloorPlan == type)
            {
                key = FLOORPLAN_TRIPLE_DES_KEY;
                iv = FLOORPLAN_TRIPLE_DES_IV; ;
            }
            else  // Default to what we use for everything else
            {
                key = TRIPLE_DES_KEY;
                iv = TRIPLE_DES_IV;
            }

            if (data != null && data.Length > 0)
            {

                return getEncryptedData(data, new TripleDESCryptoServiceProvider(), key, iv);
            }
            else return string.Empty;
        }

        internal static string TripleDESDecrypt(string data, CryptoKeyType type)
        {
            byte[] key;
            byte[] iv;

            if (CryptoKeyType.FloorPlan == type)
            {
                key = FLOORPLAN_TRIPLE_DES_KEY;
                iv = FLOORPLAN_TRIPLE_DES_IV; ;
            }
            else  // Default to what we use for everything else
            {
                key = TRIPLE_DES_KEY;
                iv = TRIPLE_DES_IV;
            }

            // IsNullOrEmpty is the same test as the null and Length check in the other three
            // methods.
            if (!string.IsNullOrEmpty(data))
            {
                return getDecryptedData(data, new TripleDESCryptoServiceProvider(), key, iv);
            }
            else
                return string.Empty;
        }
    }

}
