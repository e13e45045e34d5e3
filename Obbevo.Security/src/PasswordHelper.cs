using System;

namespace Obbevo.Security
{
    /// <summary>
    /// Utility functions for encrypting and decrypting passwords.
    /// </summary>
    public sealed class PasswordHelper
    {

        #region "Private Constructor Methods"
        
            PasswordHelper(){}

        #endregion


        #region "Public Methods"
        
            /// <summary>
            /// Encrypt the String
            /// </summary>
            /// <param name="data">Data to Encrypt</param>
            /// <returns>Encrypted String</returns>
            public static string Encrypt(string data) 
            {
                return Crypto.Encrypt(data, CryptoKeyType.Default);
            }
            
            /// <summary>
            /// Decrypt the String
            /// </summary>
            /// <param name="data">Data to Decrypt</param>
            /// <returns>Decrypted String</returns>
            public static string Decrypt(string data) 
            {
                return Crypto.Decrypt(data, CryptoKeyType.Default);
            }

            /// <summary>
            /// TripleDES Encrypt the String
            /// </summary>
            /// <param name="data">Data to Encrypt</param>
            /// <returns>Encrypted String</returns>
            public static string TripleDESEncrypt(string data)
            {
                return Crypto.TripleDESEncrypt(data, CryptoKeyType.Default);
            }

            /// <summary>
            /// TripleDES Decrypt the String
            /// </summary>
            /// <param name="data">Data to Decrypt</param>
            /// <returns>Decrypted String</returns>
            public static string TripleDESDecrypt(string data)
            {
                return Crypto.TripleDESDecrypt(data, CryptoKeyType.Default);
            }
        #endregion

    }
}
