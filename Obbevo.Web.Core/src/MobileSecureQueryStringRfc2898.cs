/*
 * Encrypts and decrypts query strings with Triple DES and carries the ciphertext as Base64. The
 * cipher key comes from the validation key through Rfc2898DeriveBytes with 1000 iterations. Both
 * overrides use the same fixed salt and IV, so a given validation key always yields the same
 * cipher key. With no validation key, both methods return their input unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;

namespace Obbevo.Web.Core
{
    [Serializable]
    public class MobileSecureQueryStringRfc2898 : SecureQueryString
    {
        /// <summary>
        /// Fixed IV and salt shared by encrypt and decrypt; a round trip only works if both sides
        /// use the same values.
        /// </summary>
        private readonly byte[] _initialVector = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private readonly byte[] _salt = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };

        public MobileSecureQueryStringRfc2898(string querystring, string validationKey) : base(querystring, validationKey)
        {
        }
        protected MobileSecureQueryStringRfc2898(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        protected override string encryptQueryString(string queryString)
        {
            if (_validationKey != null)
            {
                // The key text is turned into UTF-16 bytes, but the payload is ASCII.
                // Encoding.ASCII replaces any non-ASCII character in the query string with '?', so
                // such characters do not survive the round trip.
                byte[] keyBytes = Encoding.Unicode.GetBytes(_validationKey);
                Byte[] inputByteArray = Encoding.ASCII.GetBytes(queryString);

                var key = new Rfc2898DeriveBytes(keyBytes, _salt, 1000);

                // The 24 derived bytes give a 192-bit Triple DES key; the provider's default CBC
                // mode and PKCS7 padding apply to both directions.
                var des = new TripleDESCryptoServiceProvider { Key = key.GetBytes(24), IV = _initialVector };
                Byte[] outputByteArray = des.CreateEncryptor().TransformFinalBlock(inputByteArray, 0, inputByteArray.Length);

                return Convert.ToBase64String(outputByteArray);
            }
            return queryString;
        }

        protected override string decryptQueryString(string encryptedQueryString)
        {

            if (_validationKey != null)
            {
                try
                {
                    // Spaces are turned back into '+' because a Base64 '+' placed unescaped in a
                    // URL is read back as a space.
                    Byte[] inputByteArray = Convert.FromBase64String(encryptedQueryString.Replace(" ", "+"));
                    byte[] keyBytes = Encoding.Unicode.GetBytes(_validationKey);

                    var key = new Rfc2898DeriveBytes(keyBytes, _salt, 1000);
                    var des = new TripleDESCryptoServiceProvider();
                    des.Key = key.GetBytes(24);
                    des.IV = _initialVector;
                    Byte[] outputByteArray = des.CreateDecryptor().TransformFinalBlock(inputByteArray, 0, inputByteArray.Length);
                    return Encoding.ASCII.GetString(outputByteArray);
                }
                catch(CryptographicException)
                {
                    // Padding failures from a wrong key or altered data, and malformed Base64
                    // caught below, both surface as InvalidSecureQueryStringException.
                    throw new InvalidSecureQueryStringException();

                }
                catch(FormatException)
                {
                    throw new InvalidSecureQueryStringException();
                }
            }
            return encryptedQueryString;
        }

    }
}
