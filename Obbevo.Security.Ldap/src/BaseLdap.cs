/*
 * Supplies shared plumbing for LDAP and Active Directory access. BaseLdap holds the connection,
 * query and attribute-name settings passed to its constructor. It also offers helpers for escaping
 * search filters, matching group member values, turning byte attributes into GUIDs or strings, and
 * DES-encrypting stored values. BaseParameters keeps one static key/value table of settings loaded
 * from an ILdapDatabase, and its getters load that table on first use whenever it is empty.
 * Refresh runs the stored password setting through BaseLdap.Decrypt before caching it, so that
 * value must have been produced by BaseLdap.Encrypt.
 */
namespace Obbevo.Security.Ldap
{
	using System;
	using System.Data;
	using System.Text;

	using System.Security.Cryptography;
	using System.IO;
    using System.Configuration;
	using System.Globalization;

	using Obbevo.ExceptionHandling;

	/// <SUMMARY>
	/// BaseLdap Abstract Class
	//</SUMMARY>
	
	public abstract class BaseLdap
	{
        public const string GROUPNAME_FIELD_FILTER = "name";
        public const string GROUPTYPE_FIELD_FILTER = "groupType";


        public const int UNIVERSAL_SECURITY = -2147483640;
        public const int GLOBAL_SECURITY = -2147483646;
        public const int LOCAL_SECURITY = -2147483644;

        public const string OBJECT_GUID = "ObjectGuid";
        public const string MEMBER_OF = "memberOf";
        public const string SAM_ACCOUNT_NAME = "sAMAccountName";
        public const string EMAIL_ADDRESS = "mail";

        public const string LDAP_ROOT = "LDAP://";
        public const string ROOT_DSE = "RootDSE";
        public const string DEFAULT_NAMING_CONTEXT = "DefaultNamingContext";

        public const string CN = "cn";
        public const string DISTINGUISHED_NAME = "distinguishedname"; 
        public const string TOKEN_GROUPS = "tokengroups";

        public const int AD_ACCOUNTDISABLED = 2;
        public const string USER_ACCOUNT_CONTROL = "useraccountcontrol";
        public const string DESCRIPTION = "description";

		#region Private members

		private string _rootPath;
		private string _domainAndUser;
		private string _userQuery;
        private string _userQueryWithSpace;
		private string _filterForSecurityGroups;
		private string _password;
        private string _name;
        private string _phone;
		private bool _useAD;
        /// <summary>
        /// The constructor always assigns AuthenticationType from its argument, so this initial
        /// value is replaced once an instance is built.
        /// </summary>
        private int _authenticationType = 1; // Default authentication type = secure
        private string _ldapUserId;
        private string _ldapFullUserId;
        private string _ldapGroupCategoryName;
        private string _ldapGroupName;
        private string _ldapGroupMemberName;
        private string _ldapGroupMemberUserName;

		private ILdapDatabase _databaseObject;

		//Encryption Keys
		private static byte[] KEY_64 = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};			
		/// <summary>
		/// Encrypt and Decrypt both build their DES transforms from this key and IV, so a value
		/// only round-trips while both arrays stay the same.
		/// </summary>
		private static byte[] IV_64 = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
		#endregion

		#region Ctor
		/// <summary>
		/// Copies every argument into the internal properties, rewriting only the bind identity
		/// first.
		/// </summary>
		protected BaseLdap(string ldapRootPath, string ldapDomainAndUser, string ldapPassword, string ldapNameProperty, string ldapPhoneProperty, 
                            string ldapUserQueryWithSpace, string ldapUserQuery, string ldapFilterforSecurityGroups, int authenticationtype, bool useAD,
                            string ldapUserId, string ldapFullUserId, string ldapGroupCategoryName, string ldapGroupName, string ldapGroupMemberName, string ldapGroupMemberUserName)
		{
            string domainAndUser = ldapDomainAndUser;
            // For a non-AD directory with a login pattern, the bind name is built from the
            // pattern. For example, pattern "uid={0},ou=people" and user "jdoe" give
            // "uid=jdoe,ou=people"; a pattern without {0} is used unchanged. With useAD set, or an
            // empty pattern, the given value is used as is.
            if (!useAD && !String.IsNullOrEmpty(ldapFullUserId))
            {
                // if the login id's shape contains a {0} then that meant the full login contains the domain
                // if the login id's shape doesn't contain a {0} then that meant the full login doesn't contain the domain 
                // that's how we tell if the login include the domain
                // if the login includes the domain then we don't need to include it in the login string
                domainAndUser = String.Format(CultureInfo.InvariantCulture, ldapFullUserId, ldapDomainAndUser);
            }

            LdapRootPath = ldapRootPath;
            LdapDomainAndUser = domainAndUser;
			LdapPassword = ldapPassword;
			LdapNameProperty = ldapNameProperty;
			LdapPhoneProperty = ldapPhoneProperty;
            LdapUserQueryWithSpace = ldapUserQueryWithSpace;            
            LdapUserQuery = ldapUserQuery;
			LdapFilterforSecurityGroups = ldapFilterforSecurityGroups;
			AuthenticationType = authenticationtype;
			UseAD = useAD;
            LdapUserId = ldapUserId;
            LdapFullUserId = ldapFullUserId;

            LdapGroupCategoryName = ldapGroupCategoryName;
            LdapGroupName = ldapGroupName;
            LdapGroupMemberName = ldapGroupMemberName;
            LdapGroupMemberUserName = ldapGroupMemberUserName;
		}
		#endregion

		#region Public Methods

        /// <summary>
        /// Any array that is not exactly 16 bytes long yields Guid.Empty instead of throwing. A
        /// 16-byte array is handed straight to the Guid constructor.
        /// </summary>
        public Guid BytesToGuid(byte[] bytesToSearch)
        {
            if (bytesToSearch.Length != 16) {
                return Guid.Empty;
            }
            return new Guid(bytesToSearch);
        }

        /// <summary>
        /// Derives a stable GUID string from a group name, so the same name always maps to the same
        /// value.
        /// </summary>
        public string GetUniqueGuidFromGroupName(string groupName)
        {
            // use UTF8 because that's what Active Directory use
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(groupName);
            // SHA-1 produces 20 bytes; only the first 16 are needed for a GUID.
            SHA1Managed hasher = new SHA1Managed();
            byte[] resulted = hasher.ComputeHash(bytes);

            byte[] guidBytes = new byte[16];
            // Copies hash bytes 0 through 15, and the break after index 15 stops the copy before
            // the 16-byte target overflows.
            for (int i = 0; i < resulted.Length; i++)
            {
                guidBytes[i] = resulted[i];
                if (i >= 15)
                {
                    break;
                }
            }

            return new Guid(guidBytes).ToString();
        }

        /// <summary>
        /// Whether a group member value is cn itself, or a DN whose first RDN value is cn.
        /// </summary>
        /// <param name="memberValue">The member value.</param>
        /// <param name="cn">The cn.</param>
        protected static bool IsMemberValueMatch(string memberValue, string cn)
        {
            if (string.Equals(memberValue, cn, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // A value without '=' cannot be a DN, so a failed exact match is final.
            int equalsIndex = memberValue.IndexOf('=');
            if (equalsIndex < 0)
            {
                return false;
            }
            int end = equalsIndex + 1;
            while (end < memberValue.Length && memberValue[end] != ',' && memberValue[end] != '+')
            {
                // A backslash escapes the following character, so "CN=Smith\, J,OU=X" keeps
                // scanning past "\," and yields "Smith\, J". The escape is kept in the compared
                // text.
                if (memberValue[end] == '\\')
                {
                    end++;
                }
                end++;
            }
            // A trailing backslash makes the scan step one past the end, and this clamp keeps
            // Substring in range.
            if (end > memberValue.Length)
            {
                end = memberValue.Length;
            }
            return string.Equals(memberValue.Substring(equalsIndex + 1, end - equalsIndex - 1).Trim(), cn, StringComparison.OrdinalIgnoreCase);
        }

		#endregion

		#region Public Properties

		#endregion

		#region Internal Properties
		internal string LdapRootPath
		{
			get{ return _rootPath;}
			set{_rootPath = value;}
		}

		internal string LdapDomainAndUser
		{
			get{return _domainAndUser;}
			set{_domainAndUser = value;}
		}

        internal string LdapUserQuery
		{
			get{ return _userQuery;}
			set{ _userQuery = value;}
		}

        internal string LdapUserQueryWithSpace
        {
            get { return _userQueryWithSpace; }
            set { _userQueryWithSpace = value; }
        }
        
		internal string LdapFilterforSecurityGroups
		{
			get{ return _filterForSecurityGroups;}
			set{ _filterForSecurityGroups = value;}
		}

		internal string LdapPassword
		{
			get{ return _password;}			
			set{ _password = value;}
		}

        internal string LdapNameProperty
		{
            get { return _name; }			
            set { _name = value;}
		}

        internal string LdapPhoneProperty
		{
            get { return _phone; }			
            set { _phone = value;}
        }

		internal bool UseAD
		{
			get{return _useAD;}			
			set{_useAD = value;}
		}
		internal int AuthenticationType
		{
			get{return _authenticationType;}			
			set{_authenticationType = value;}		
		}

        internal string LdapUserId
        {
            get { return _ldapUserId; }
            set { _ldapUserId = value; }
        }

        internal string LdapFullUserId
        {
            get { return _ldapFullUserId; }
            set { _ldapFullUserId = value; }
        }

        internal string LdapGroupCategoryName
        {
            get { return _ldapGroupCategoryName; }
            set { _ldapGroupCategoryName = value; }
        }

        internal string LdapGroupName
        {
            get { return _ldapGroupName; }
            set { _ldapGroupName = value; }
        }

        internal string LdapGroupMemberName
        {
            get { return _ldapGroupMemberName; }
            set { _ldapGroupMemberName = value; }
        }

        internal string LdapGroupMemberUserName
        {
            get { return _ldapGroupMemberUserName; }
            set { _ldapGroupMemberUserName = value; }
        }

		#region Escape Search Filters
		/// <SUMMARY>
		/// Escape filter string for LDAP (Used to avoid LDAP Code Injection)
		//</SUMMARY>
		protected string EscapeLdapSearchFilter(string searchFilter)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < searchFilter.Length; i++)
			{
				char c = searchFilter[i];

				switch (c)
				{
					case '\\':
						sb.Append(@"\5c");
						break;
					
					case '*':
						sb.Append(@"\2a");
						break;
					
					case '(':
						sb.Append(@"\28");
						break;
					
					case ')':
						sb.Append(@"\29");
						break;
					
					case '\0':
						sb.Append(@"\00");
						break;

					case '/':
						sb.Append(@"\2f");
						break;
					
					default:
						sb.Append(c);
						break;
				}
			}

			return sb.ToString();
		}
		#endregion

        /// <summary>
        /// Decodes attribute bytes with the encoding named in the LdapByteEncoding app setting.
        /// That setting is read again on every call, so a configuration change affects the next
        /// call.
        /// </summary>
        protected static string ConvertByteToString(byte[] bytes)
        {
            Encoding resultEncoding = System.Text.UTF8Encoding.UTF8;

            string encodingString = ConfigurationManager.AppSettings["LdapByteEncoding"];
            if (!String.IsNullOrEmpty(encodingString))
            {
                // Names are matched case-sensitively, so "utf32" or an unknown name falls through
                // to UTF-8, the same result as a missing setting.
                switch (encodingString)
                {
                    case "ASCII":
                        resultEncoding = Encoding.ASCII;
                        break;
                    case "BigEndianUnicode":
                        resultEncoding = Encoding.BigEndianUnicode;
                        break;
                    case "Default":
                        resultEncoding = Encoding.Default;
                        break;
                    case "Unicode":
                        resultEncoding = Encoding.Unicode;
                        break;
                    case "UTF32":
                        resultEncoding = Encoding.UTF32;
                        break;
                    case "UTF7":
                        resultEncoding = Encoding.UTF7;
                        break;
                    case "UTF8":
                    default:
                        resultEncoding = Encoding.UTF8;
                        break;
                }
            }

            return resultEncoding.GetString(bytes);
        }
		#endregion

		#region Database Object
		internal ILdapDatabase DatabaseObject
		{
			get{return _databaseObject;}
			set{_databaseObject = value;}
		}
		#endregion

		#region Encryption/Decryption Methods
		/// <summary>
		/// Null or empty input gives an empty string. Otherwise the text is written through a DES
		/// encryptor into memory and returned as Base64.
		/// </summary>
		public static string Encrypt(string data)
		{			
			if (data != null && data.Length > 0)
			{
				DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
				MemoryStream stream = new MemoryStream();

				CryptoStream cryptStream = new CryptoStream(stream, 
					provider.CreateEncryptor(KEY_64, IV_64), 
					CryptoStreamMode.Write);

				StreamWriter writer = new StreamWriter(cryptStream);
				
				writer.Write(data);
				// The writer must flush its text into the crypto stream before FlushFinalBlock
				// adds the final padded block. In the reverse order, the last characters would be
				// lost.
				writer.Flush();
				cryptStream.FlushFinalBlock();
				stream.Flush();
				
				// GetBuffer can return a backing array longer than the data, so the length is
				// limited to stream.Length.
				return Convert.ToBase64String(stream.GetBuffer(),0,Convert.ToInt32(stream.Length, CultureInfo.InvariantCulture));
			}

			return string.Empty;			
		}
		
		/// <summary>
		/// Reverses Encrypt: Base64 decoding, then DES decryption, then reading the text. Null or
		/// empty input gives an empty string, and text that is not valid Base64 throws.
		/// </summary>
		public static string Decrypt(string data)
		{
			if (data != null && data.Length > 0)
			{
				DESCryptoServiceProvider provider = new DESCryptoServiceProvider();

				using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
				{
					using (CryptoStream cryptStream = new CryptoStream(stream, 
						provider.CreateDecryptor(KEY_64, IV_64), 
						CryptoStreamMode.Read))
					{
						using (StreamReader reader = new StreamReader(cryptStream))
						{
							return reader.ReadToEnd();
						}
					}
				}
			}

			return string.Empty;			
		}
		#endregion
	}

	//<SUMMARY>
	// Base Parameters Class
	// This class retrieves setting from the database and caches them in a hashtable object.
	// It also contains accessors to retrieve values in the proper format.
	//</SUMMARY>	
	public abstract class BaseParameters
	{
		#region Database Object
		public abstract ILdapDatabase DatabaseObject {get;}
		#endregion

		#region Public Properties
		public abstract string LdapRootPath {get;}
		public abstract string LdapDomainAndUser {get;}		
		public abstract string LdapUserQuery {get;}
        public abstract string LdapUserQueryWithSpace {get;}
		public abstract string LdapFilterforSecurityGroups {get;}
		public abstract string LdapPassword {get;}
        public abstract string LdapNameProperty {get;}
        public abstract string LdapPhoneProperty {get;}
		public abstract bool UseLdap {get;}
		public abstract int AuthenticationType {get;}
		public abstract bool UseAD {get;}		
        public abstract string LdapUserId { get; } // this is used to get login username when the RemoteUser is required
        public abstract string LdapFullUserId { get; }
        public abstract string LdapGroupCategoryName { get; }
        public abstract string LdapGroupName { get; }
        public abstract string LdapGroupMemberName { get; }
        public abstract string LdapGroupMemberUserName { get; }
		#endregion

		#region Private Fields
		/// <summary>
		/// One static table is shared by every BaseParameters subclass. Refresh fills it, and the
		/// getters read it.
		/// </summary>
		private static System.Collections.Hashtable _ht = new System.Collections.Hashtable(16, new Obbevo.Core.HashTableComparer(CultureInfo.CurrentCulture));		
		private static object _lock = new object();
		#endregion

		/// <summary>
		/// Exposes the live table itself, so changes made by a caller are seen by every getter.
		/// </summary>
		public static System.Collections.Hashtable ParametersTable
		{
			get{return _ht;}
		}

		/// <summary>
		/// Rebuilds the cache from the database while holding the lock: it clears the table and
		/// then loads each row. Column 0 is the key and column 1 the value.
		/// </summary>
		public static void Refresh(ILdapDatabase dbObject)
		{
			lock (_lock)
			{
				_ht.Clear();
				
				using ( IDataReader dr = dbObject.GetParameters())
				{	
					while (dr.Read())
					{
                        // Rows with a repeated key overwrite the earlier entry, so the last row
                        // read for a key wins.
                        if (!_ht.ContainsKey(dr[0]))
						{
							// The password key is matched ignoring case, and only that value is
							// decrypted before caching. Every other value is stored as the raw
							// reader object.
							if (string.Compare(dr[0].ToString(), "LDAP_LDAPPassword", true) == 0)
							{
								_ht.Add(dr[0], BaseLdap.Decrypt(dr[1].ToString()));
							}
							else
							{
								_ht.Add(dr[0], dr[1]);
							}								
						}
						else
						{
							if (string.Compare(dr[0].ToString(), "LDAP_LDAPPassword", true) == 0)
							{
                                _ht[dr[0]] = BaseLdap.Decrypt(dr[1].ToString());
                            }
                            else
                            {
                                _ht[dr[0]] = dr[1];
                            }
                        }
                    }
					dr.Close();
				}
			}
		}

		/// <summary>
		/// Loads the table if it is empty, then keeps only the time-of-day part of the stored
		/// value. For example, "02:30:00" gives 2 hours 30 minutes. A missing key returns the
		/// default.
		/// </summary>
		public TimeSpan GetTimeSpan(string key, TimeSpan defaultValue)
		{
			// If the database returns no rows, the table stays empty and every getter call queries
			// the database again.
			if (_ht.Count == 0)
				Refresh(DatabaseObject);

			object o = _ht[key];

			if (o == null)
				return defaultValue;
			
			return Convert.ToDateTime(o, CultureInfo.CurrentCulture).TimeOfDay;
		}

		/// <summary>
		/// Shares the lazy load and missing-key default of GetTimeSpan, and converts the stored
		/// value with Utilities.GetInt.
		/// </summary>
		public int GetNumber(string key, int defaultValue)
		{
			if (_ht.Count == 0)
				Refresh(DatabaseObject);

			object o = _ht[key];

			if (o == null)
				return defaultValue;
			
			return Obbevo.Core.Utilities.GetInt(o);
		}

		/// <summary>
		/// A present key returns the value's ToString(), so for the password key this is the
		/// decrypted text.
		/// </summary>
		public string GetString(string key, string defaultValue)
		{
			if (_ht.Count == 0)
				Refresh(DatabaseObject);

			object o = _ht[key];

			if (o == null)
				return defaultValue;
			
			return o.ToString();
		}		

		/// <summary>
		/// Only the exact text "1" gives true; values such as "true" or "yes" give false. A missing
		/// key returns the default.
		/// </summary>
		public bool GetBool(string key, bool defaultValue)
		{
			if (_ht.Count == 0)
				Refresh(DatabaseObject);

			object o = _ht[key];

			if (o == null)
				return defaultValue;
			
			return (o.ToString() == "1");
		}
	}
}
