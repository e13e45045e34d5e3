using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Web.Configuration;
using Obbevo.Core;

namespace Obbevo.Web.Core
{
	/// <summary>
	/// Contains all querystring data for a page.
	/// </summary>
	[Serializable]
	public class SecureQueryString : NameValueCollection
	{
		#region Class Members

		/// <summary>
		/// The key used to encrypt and decrypt the querystring.
		/// </summary>
		protected String _validationKey;

		private Boolean _useDes;

		private const String HELP_LINK_KEY = "HELP_LINK_KEY_PLACEHOLDER";

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureQueryString"/> class.
		/// </summary>
		public SecureQueryString() : this(false)
		{
		}

		/// <summary>
		/// Private field for the initialization vector that is used in 
		/// the encryption and decryption of the querystring.
		/// </summary>
		readonly Byte[] _initialVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureQueryString"/> class.
		/// </summary>
		/// <param name="useDes">if set to <c>true</c> [use DES].</param>
		public SecureQueryString(Boolean useDes) : this(useDes, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureQueryString"/> class.
		/// </summary>
		/// <param name="useDes">if set to <c>true</c> [use DES].</param>
		/// <param name="isHelpLink">if set to <c>true</c> [is help link].</param>
		public SecureQueryString(Boolean useDes, Boolean isHelpLink)
		{
			if (isHelpLink)
			{
				_validationKey = HELP_LINK_KEY;
			}
			else if (_validationKey == null)
			{
				_validationKey = getValidationKey();
			}
			_useDes = useDes;
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="SecureQueryString"/> class.
		/// </summary>
		/// <param name="querystring">The querystring.</param>
		public SecureQueryString(String querystring)
		{
			if (_validationKey == null)
			{
				_validationKey = getValidationKey();
			}
			addItemsToCollection(decryptQueryString(querystring));
		}

		/// <summary>
		/// Constructs an EMS secure querystring with a custom validation key.
		/// </summary>
		/// <param name="querystring">The querystring.</param>
		/// <param name="forceValidationKey"></param>
		public SecureQueryString(String querystring, String forceValidationKey)
		{
			_validationKey = forceValidationKey;
			addItemsToCollection(decryptQueryString(querystring));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureQueryString"/> class.
		/// </summary>
		/// <param name="querystring">The querystring.</param>
		/// <param name="useDes">if set to <c>true</c> [use DES].</param>
		public SecureQueryString(String querystring, Boolean useDes)
		{
			if (_validationKey == null)
			{
				_validationKey = getValidationKey();
			}
			_useDes = useDes;
			addItemsToCollection(decryptQueryString(querystring));
		}

		/// <summary>
		/// Initializes a new secure instance of the <see cref="SecureQueryString"/> class.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected SecureQueryString(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }

		/// <summary>
		/// When overridden in a derived class, populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Just call the base.
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Gets the encrypted string representation of the querystring data.
		/// </summary>
		public String EncryptedString
		{
			get
			{
				if (_validationKey == null)
				{
					return encryptQueryString(buildQueryStringFromCollection());
				}
				else
				{
					return "data=" + 
						HttpUtility.UrlEncode(encryptQueryString(buildQueryStringFromCollection()));
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets the validation key.
		/// </summary>
		/// <returns></returns>
		protected virtual String getValidationKey()
		{
			return WebConfigurationManager.AppSettings["QueryStringKey"];
		}

		#region TripleDES Encryption

		/// <summary>
		/// Derives the key from the validation key as CryptoAPI's CryptDeriveKey does (what
		/// PasswordDeriveBytes.CryptDeriveKey calls, and Mono lacks): DES takes the first 8 bytes
		/// of the MD5 hash; TripleDES hashes the SHA1 hash XORed into 64 bytes of 0x36 and of 0x5C
		/// and takes the first 24 bytes of the two results.
		/// </summary>
		private byte[] deriveKey(bool useDes)
		{
			byte[] password = Encoding.UTF8.GetBytes(_validationKey);
			byte[] key = new byte[useDes ? 8 : 24];
			if (useDes)
			{
				Array.Copy(MD5.Create().ComputeHash(password), key, 8);
				return key;
			}
			byte[] hash = SHA1.Create().ComputeHash(password);
			byte[] inner = new byte[64];
			byte[] outer = new byte[64];
			for (int i = 0; i < 64; i++)
			{
				byte h = i < hash.Length ? hash[i] : (byte)0;
				inner[i] = (byte)(0x36 ^ h);
				outer[i] = (byte)(0x5C ^ h);
			}
			Array.Copy(SHA1.Create().ComputeHash(inner), key, 20);
			Array.Copy(SHA1.Create().ComputeHash(outer), 0, key, 20, 4);
			return key;
		}

		/// <summary>
		/// Encrypts the specified string using the TripleDES algorithm.  For more information 
		/// about Encryption, see:<br/>http://msdn.microsoft.com/library/en-us/dv_vstechart/html/vbtchencryptiondecryptionsolution.asp
		/// </summary>
		/// <param name="queryString">String to be encrpytpted</param>
		/// <returns>Encrypted string value of the querystring</returns>
		protected virtual String encryptQueryString(String queryString)
		{
			if (_validationKey != null)
			{
				Byte[] toEncrypt = Encoding.ASCII.GetBytes(queryString);
				// Build the encrypter 
			
				byte[] desKey;
				if (_useDes)
				{
					desKey = deriveKey(true);
					DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
					desProvider.Key = desKey;
					desProvider.IV = _initialVector;
					return Convert.ToBase64String(desProvider.CreateEncryptor().TransformFinalBlock(toEncrypt, 0, toEncrypt.Length));
				}
				else
				{
					desKey = deriveKey(false);
					TripleDESCryptoServiceProvider objTDESProvider = new TripleDESCryptoServiceProvider();
					objTDESProvider.Key = desKey;
					objTDESProvider.IV = _initialVector;
					return Convert.ToBase64String(objTDESProvider.CreateEncryptor().TransformFinalBlock(toEncrypt, 0, toEncrypt.Length));
				}
			}
			else
			{
				return queryString;
			}
		}

		/// <summary>
		/// Decrypts the supplied string using the TripleDES algorithm.  For more information 
		/// about Encryption, see:<br/>http://msdn.microsoft.com/library/en-us/dv_vstechart/html/vbtchencryptiondecryptionsolution.asp
		/// </summary>
		/// <param name="encryptedQueryString">String to be decrypted</param>
		/// <returns>Decrypted string value of the querystring</returns>
		protected virtual String decryptQueryString(String encryptedQueryString)
		{
			if (_validationKey != null)
			{
				try
				{
					Byte[] toDecrypt = Convert.FromBase64String(encryptedQueryString.Replace(' ', '+'));
					// Build the encrypter 
			
					byte[] desKey;
					if (_useDes)
					{
						desKey = deriveKey(true);
						DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
						desProvider.Key = desKey;
						desProvider.IV = _initialVector;
						return Encoding.ASCII.GetString(desProvider.CreateDecryptor().TransformFinalBlock(toDecrypt, 0, toDecrypt.Length));
					}
					desKey = deriveKey(false);
					TripleDESCryptoServiceProvider triDesProvider = new TripleDESCryptoServiceProvider();
					triDesProvider.Key = desKey;
					triDesProvider.IV = _initialVector;
					return Encoding.ASCII.GetString(triDesProvider.CreateDecryptor().TransformFinalBlock(toDecrypt, 0, toDecrypt.Length));
				}
				catch (CryptographicException)
				{
					throw new InvalidSecureQueryStringException();
				}
				catch (FormatException)
				{
					throw new InvalidSecureQueryStringException();
				}
			}
			else
			{
				return encryptedQueryString;
			}
		}
		#endregion

		/// <summary>
		/// Adds the items to collection.
		/// </summary>
		/// <param name="queryString">The query string.</param>
		private void addItemsToCollection(String queryString)
		{
			foreach (String keyValuePair in queryString.Split('&'))
			{
				String[] keyAndValue = keyValuePair.Split(new Char[] { '=' }, 2);
				if (keyAndValue.Length == 2)
				{
					base.Add(keyAndValue[0], keyAndValue[1]);
				}
			}
		}

		/// <summary>
		/// Builds the query string from collection.
		/// </summary>
		/// <returns></returns>
		private String buildQueryStringFromCollection()
		{
			StringBuilder sbBuilder = new StringBuilder();
			Int32 intCount = base.Count;
			if (intCount > 0)
			{
				sbBuilder.AppendFormat("{0}={1}", base.Keys[0], base[0]);
				for (Int32 index = 1; index < intCount; index++)
				{
					sbBuilder.AppendFormat("&{0}={1}", base.Keys[index], base[index]);
				}
			}
			return sbBuilder.ToString();
		}
		#endregion
	}

	[Serializable]
	public class InvalidSecureQueryStringException : BaseApplicationException
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSecureQueryStringException"/> class.
		/// </summary>
		public InvalidSecureQueryStringException() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSecureQueryStringException"/> class.
		/// </summary>
		/// <param name="message">The message in regard to the exception.</param>
		public InvalidSecureQueryStringException(string message) : base (message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSecureQueryStringException"/> class.
		/// </summary>
		/// <param name="message">The message in regard to the exception.</param>
		/// <param name="inner">The inner exception.</param>
		public InvalidSecureQueryStringException(String message, Exception inner) : base (message, inner)
		{
		}

		/// <summary>
		/// Initializes a new secure instance of the <see cref="InvalidSecureQueryStringException"/> class.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected InvalidSecureQueryStringException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
		#endregion
	}
}
