using System;
using System.Security.Cryptography;
using System.Text;

using Obbevo.Core;

namespace Obbevo.Ems.Security
{
    /// <summary>
    /// some static security
    /// </summary>
    public class CampusServiceSecurity
    {
        private static Guid _privateKey = Guid.Empty;
        private static DateTime _privateKeySetTime = DateTime.Now;

        /// <summary>
        /// Compute the hash fo the public key .
        /// </summary>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        public static byte[] ComputeSHA1Hash(Guid publicKey)
        {
            byte[] bCombined = new byte[32];
            publicKey.ToByteArray().CopyTo(bCombined, 0);
            privateKey.ToByteArray().CopyTo(bCombined, 16);

            SHA1Managed sha = new SHA1Managed();
            return sha.ComputeHash(bCombined);
        }
        /// <summary>
        /// validate the hash is good.
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        public static bool CompareSHA1Hash(string base64String)
        {
            Guid publicKey = new Guid(base64String.Substring(0, 36));
            string hash = base64String.Substring(36);

            byte[] bCombined = new byte[32];
            publicKey.ToByteArray().CopyTo(bCombined, 0);
            privateKey.ToByteArray().CopyTo(bCombined, 16);

            SHA1Managed sha = new SHA1Managed();
            byte[] data = sha.ComputeHash(bCombined);

            if (Convert.ToBase64String(data) == hash)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Combine with public key to make a hash.
        /// </summary>
        private static Guid privateKey
        {
            get
            {
                if (PrivateKeySetTime.Day == DateTime.Now.Day && _privateKey != Guid.Empty)
                {
                    return _privateKey;
                }

                _privateKey = Guid.NewGuid();
                PrivateKeySetTime = DateTime.Now;
                return _privateKey;
            }
        }
        /// <summary>
        /// The time the private key was generated.
        /// </summary>
        private static DateTime PrivateKeySetTime
        {
            get { return _privateKeySetTime; }
            set { _privateKeySetTime = value; }
        }
        /// <summary>
        /// Utility function to revere strings
        /// </summary>
        /// <param name="InputStr"></param>
        /// <returns></returns>
        public static string ReverseString(string InputStr)
        {
            int i, iCount;
            iCount = InputStr.Length - 1;
            StringBuilder str = new StringBuilder();

            for (i = 0; i <= iCount; i++)
            {
                str.Append(InputStr[iCount - i]);
            }
            return str.ToString();
        }

        /// <summary>
        /// Wrapper to validate a user name and password from the Campus security
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ValidateUser(string userName, string password)
        {
            return CampusSecurity.Logon(userName, password);
        }
    }
}
