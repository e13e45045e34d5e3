namespace Obbevo.Security.Ldap
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.DirectoryServices;
	using System.DirectoryServices.Protocols;
	using System.Globalization;
	using System.Net;
	using System.Security.Authentication;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using Obbevo.ExceptionHandling;

	/// <summary>
	/// Communicator for LDAP directories using System.DirectoryServices.Protocols.
	/// </summary>

    public class ProtocolsCommunicator : BaseLdap, ILdapAuthAndGroupMembership
	{
		/// <summary>
		/// Constructor that sets up the LDAP directory settings.
		/// </summary>
		public ProtocolsCommunicator(
			string ldapRootPath, 
			string ldapDomainAndUser, 
			string ldapPassword,
			string ldapNameProperty,
			string ldapPhoneProperty,
			string ldapUserQueryWithSpace,
			string ldapUserQuery,
			string ldapFilterforSecurityGroups,
			int authenticationtype,
			bool useAD,
			string ldapUserId,
			string ldapFullUserId,
			string ldapGroupCategoryName,
			string ldapGroupName,
			string ldapGroupMemberName,
			string ldapGroupMemberUserName,
			bool protocolUseSSL,
			string certificatePath,
			int protoAuthType,
			string protocolSearchRoot,
			string protocolUserSearchFilter,
			string protocolGroupSearchFilter,
			int ldapProtocolVersion)
			: base(ldapRootPath, 
			ldapDomainAndUser, 
			ldapPassword, 
			ldapNameProperty, 
			ldapPhoneProperty,
			ldapUserQueryWithSpace,
			ldapUserQuery,
			ldapFilterforSecurityGroups,
			authenticationtype,
			useAD,
			ldapUserId,
			ldapFullUserId,
			ldapGroupCategoryName,
			ldapGroupName,
			ldapGroupMemberName,
			ldapGroupMemberUserName)
		{
			// The integer is cast straight to AuthType, so it must be a defined AuthType value.
			ProtocolAuthType = (AuthType)protoAuthType;
			SearchRoot = protocolSearchRoot;
			UserSearchFilter = protocolUserSearchFilter;
			tokenGroupsSearchFilter = protocolGroupSearchFilter;
			useSSL = protocolUseSSL;
			protocolVersion = ldapProtocolVersion;
		}

		/// <summary>
		/// AuthType used to connect to LDAP
		/// </summary>
		private AuthType ProtocolAuthType { get; set; }

		/// <summary>
		/// Search root (OU) to search for users
		/// </summary>
		private string SearchRoot { get; set; }

		/// <summary>
		/// Search filter to use to search OU for user
		/// </summary>
		public string UserSearchFilter { get; set; }

		/// <summary>
		/// Search filter to find users groups
		/// </summary>
		private string tokenGroupsSearchFilter { get; set; }

		/// <summary>
		/// Whether to use SSL when connecting to LDAP
		/// </summary>
		private bool useSSL { get; set; }

		/// <summary>
		/// Protocol version to use.  -1 sets to default value
		/// </summary>
		private int protocolVersion { get; set; }

		/// <summary>
		/// Returns an LDAP connection
		/// </summary>
		/// <returns></returns>
		private LdapConnection getConnection()
		{
			// create the connection
			LdapConnection ldapConnection = new LdapConnection(this.LdapRootPath);
			ldapConnection.Credential =
				new NetworkCredential(this.LdapDomainAndUser, this.LdapPassword);
			ldapConnection.AuthType = ProtocolAuthType;
			ldapConnection.SessionOptions.SecureSocketLayer = useSSL;
			// Any negative value leaves the library's default protocol version in place.
			if (protocolVersion >= 0)
			{
				ldapConnection.SessionOptions.ProtocolVersion = protocolVersion;
			}
			// The callback runs for every connection, including ones where SSL is off.
			ldapConnection.SessionOptions.VerifyServerCertificate = new VerifyServerCertificateCallback(verifyServerCertificate);
			return ldapConnection;
		}

		/// <summary>
		/// Verifies the server certificate.  If no file is specified in the web.config, the certificate
		/// chain is validated. Otherwise it verifies that the certificate matches the file.
		/// </summary>
		/// <param name="connection">The LDAP connection. Unusued.</param>
		/// <param name="certificate">The certificate passed back from LDAP</param>
		/// <returns>Whether the certificate could be verified</returns>
		private static bool verifyServerCertificate(
			LdapConnection connection, 
			X509Certificate certificate)
		{
			// The setting is read on each verification, so a config change takes effect without
			// recreating the communicator.
			string path = ConfigurationManager.AppSettings["LdapCertPath"];
			if (string.IsNullOrEmpty(path))
			{
				// With no pinned file, the certificate must pass full chain validation.
				return new X509Certificate2(certificate).Verify();
			}
			else
			{
				// With a file configured, only that exact certificate is accepted; chain trust is
				// not checked.
				if (X509Certificate.CreateFromCertFile(path).Equals(certificate))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}


		/// <summary>
		/// Method to verify the current configuration. 
		/// Binds to LDAP and throws if the connection fails.
		/// </summary>
		internal void CheckLdap()
		{
			// Disposing the connection after Bind means this only checks that the service
			// credentials bind.
			using (LdapConnection connection = getConnection())
			{
				connection.Bind();
			}
		}

		/// <summary>
		/// Method to check whether the user has authenticated
		/// </summary>
		public bool IsAuthenticated
		{
			get
			{
				try
				{
					CheckLdap();
					return true;
				}
				catch (Exception ex)
				{
					// Any bind failure is logged and reported as false rather than thrown.
					ExceptionPrep.LogError(ex, "LdapCommunicator.IsAuthenticated");
					return false;
				}
			}
		}

		/// <summary>
		/// Tests whether configuration is setup properly
		/// </summary>
		/// <returns>String array containing results</returns>
		public string[] ConfigurationCheck()
		{
			string[] returnResults = new string[1];
			returnResults[0] = this.ValidateConfiguration();
			// Success is detected by comparing against the resource text, so LdapConnected is set
			// only on an exact match.
			if (returnResults[0] == Resources.LdapConnectionSuccussful)
			{
				this.LdapConnected = true;
				return returnResults;
			}

			return returnResults;
		}

		/// <summary>
		/// True once LDAP connection has been established
		/// </summary>
		public bool LdapConnected { get; set; }


		/// <summary>
		/// Validates the AD configuration settings
		/// </summary>
		/// <returns>A string of either success or error</returns>
		private string ValidateConfiguration()
		{
			try
			{
				CheckLdap();
				return Resources.LdapConnectionSuccussful;
			}
			catch (System.Runtime.InteropServices.COMException aCOMException)
			{
				// COM errors get their own resource message. Both messages are returned as HTML
				// spans for display.
				return "<span class='ErrorMessage'>" +
					String.Format(CultureInfo.CurrentCulture, Resources.CheckLdapComError, aCOMException.Message)
					+ "</span>";
			}
			catch (Exception aException)
			{
				return "<span class='ErrorMessage'>" +
					String.Format(CultureInfo.CurrentCulture, Resources.CheckLdapError, aException.Message)
					+ "</span>";
			}
		}


		/// <summary>
		/// Returns the User Distinguished Name.
		/// </summary>
		/// <param name="userName">The users samAccountName to find</param>
		/// <param name="adsPathProperty">Original parameter, not used for this library</param>
		/// <returns>THe user distingushed name</returns>
		public string GetUserBindablePath(string userName, string adsPathProperty)
		{
			using (LdapConnection connection = getConnection())
			{
				try
				{
					// UserSearchFilter is a format string whose {0} takes the escaped user name.
					string filter = string.Format(UserSearchFilter, EscapeLdapSearchFilter(userName));
					// Asking for an empty attribute list is enough here, because only the entry's
					// DN is used.
					SearchRequest searchRequest = new SearchRequest(
						SearchRoot,
						filter,
						System.DirectoryServices.Protocols.SearchScope.Subtree,
						new string[0]);
					// Bind to the connection
					connection.Bind();

					// Send request to server, then search result is retrieved from SearchResponse object 
					SearchResponse searchResponse = (SearchResponse)connection.SendRequest(searchRequest);

					if (searchResponse.Entries.Count > 0)
					{
						// When several entries match, the first one returned is used.
						return searchResponse.Entries[0].DistinguishedName;
					}
					// This is thrown inside the try, so callers only ever see it wrapped in the
					// LdapException below.
					throw new Exception("User not found. Search OU = " + SearchRoot + ", filter = " + filter);
				}
				catch (Exception ex)
				{
					throw new LdapException(Obbevo.Security.Ldap.Resources.LookupError, ex);
				}
			}
		}

		/// <summary>
		/// Converts an object to an attribute value
		/// </summary>
		/// <param name="o">Attribute value to convert</param>
		/// <returns>A string representing the attribute</returns>
		private static string getAttributeValue(object o)
		{
			if (o is string || o is Uri)
			{
				return o.ToString();
			}
			else
			{
				if (o is byte[])
				{
					try
					{
						return BaseLdap.ConvertByteToString((byte[])o);
					}
					catch (ArgumentException)
					{
						// Do nothing, just fall through
					}
				}

			}
			return string.Empty;
		}
		
		/// <summary>
		/// Extracts a values for the specified user from LDAP
		/// </summary>
		/// <param name="userName">The users userQuery Attribute</param>
		/// <returns>The user found, or null if there is not exactly one match</returns>
		public User SearchGlobalCatalogForUser(string userName, string[] securityGroups, bool lookupGroupMembership)
		{
			using (LdapConnection connection = getConnection())
			{
				// The user name is escaped before it goes into the filter, so filter
				// metacharacters in it cannot change the query.
				string filter = string.Format(UserSearchFilter, EscapeLdapSearchFilter(userName));
				string[] attributes = {
							  EMAIL_ADDRESS,
							  this.LdapNameProperty,
							  OBJECT_GUID,
							  this.LdapPhoneProperty,
							  MEMBER_OF,
							  this.LdapGroupMemberUserName,
							  SAM_ACCOUNT_NAME,
						  };
				SearchRequest searchRequest = new SearchRequest(
					SearchRoot,
					filter,
					System.DirectoryServices.Protocols.SearchScope.Subtree,
					attributes);
				try
				{
					// Bind to the connection
					connection.Bind();

					// Send request to server, then search result is retrieved from SearchResponse object 
					SearchResponse searchResponse = (SearchResponse)connection.SendRequest(searchRequest);
					User searchResult = new User();

					string userCn = "";

					// Only an exact single match builds a User. Zero matches or several ambiguous
					// ones return null.
					if (searchResponse.Entries.Count == 1)
					{
						// Load values from search response directory attributes
						foreach (DirectoryAttribute searchAttribute in searchResponse.Entries[0].Attributes.Values)
						{
							// For a multi-valued attribute each value overwrites the last, so the
							// last value returned wins.
							foreach (object o in searchAttribute)
							{
								if (StringComparer.InvariantCultureIgnoreCase.Compare(
									searchAttribute.Name, this.LdapPhoneProperty) == 0)
								{
									searchResult.Phone = getAttributeValue(o);
								}
								else if (StringComparer.InvariantCultureIgnoreCase.Compare(
									searchAttribute.Name, this.LdapNameProperty) == 0)
								{
									searchResult.UserName = getAttributeValue(o);
								}
								else if (StringComparer.InvariantCultureIgnoreCase.Compare(
									searchAttribute.Name, EMAIL_ADDRESS) == 0)
								{
									searchResult.Email = getAttributeValue(o);
								}
								else if (StringComparer.InvariantCultureIgnoreCase.Compare(
									searchAttribute.Name, SAM_ACCOUNT_NAME) == 0)
								{
									searchResult.SamAccountName = getAttributeValue(o);
								}
								else if (StringComparer.InvariantCultureIgnoreCase.Compare(
									searchAttribute.Name, DESCRIPTION) == 0)
								{
									searchResult.Description = getAttributeValue(o);
								}
								else if (StringComparer.InvariantCultureIgnoreCase.Compare(
									searchAttribute.Name, OBJECT_GUID) == 0)
								{
									// objectGUID arrives as raw bytes, so it goes through
									// BytesToGuid rather than getAttributeValue.
									searchResult.ObjectGUID = BytesToGuid((byte[])o).ToString();
								}
								else if (StringComparer.InvariantCultureIgnoreCase.Compare(
										searchAttribute.Name, this.LdapGroupMemberUserName) == 0)
								{
									// The value kept here is the one later matched against each
									// group's member values when not using AD.
									userCn = getAttributeValue(o);
								}
							}
						}
						// Group lookup uses a separate connection, and its failures are wrapped by
						// the catch below like any lookup error.
						if (lookupGroupMembership)
						{
							if (this.UseAD)
							{
								searchResult.Members = this.GetUserSecurityGroups(
									searchResponse.Entries[0].DistinguishedName);
							}
							else
							{
								searchResult.Members = this.GetUserSecurityGroupsNotInAD(searchResponse.Entries[0].DistinguishedName, userCn, securityGroups);
							}
						}
					}
					else
					{
						return null;
					}
					return searchResult;
				}
				catch (Exception ex)
				{
					throw new LdapException(Obbevo.Security.Ldap.Resources.LookupError, ex);
				}
			}
		}

		/// <summary>
		/// Method to retrieve user's security groups (GroupMembers).
		/// Consider this an internal method (ahem) that may change in the future.
		/// </summary>
		/// <param name="usersDN">DistinguishedName of user</param>
		/// <returns>GroupMembers represenging user's security groups</returns>
		private BaseWebLdap.GroupMembers[] GetUserSecurityGroups(string usersDN)
		{
			using (LdapConnection connection = getConnection())
			{
				connection.Bind();
				// Base scope reads only the user's own entry. The tokenGroups attribute is
				// requested explicitly because it is computed by the server.
				SearchRequest searchRequest = new SearchRequest(
					usersDN,
					tokenGroupsSearchFilter,
					System.DirectoryServices.Protocols.SearchScope.Base,
					new string[] { TOKEN_GROUPS });
				try
				{
					

					// Send request to server, then search result is retrieved from SearchResponse object 
					SearchResponse tokenGroupResponse = (SearchResponse)connection.SendRequest(searchRequest);

					// Load the TokenGroups from Ldap and store them in a string
					StringBuilder tokenGroups = new StringBuilder();
					// The group filter ORs one objectSid clause per token. With no tokens it stays
					// "(|)", an empty OR.
					tokenGroups.Append("(|");
					foreach (SearchResultEntry r in tokenGroupResponse.Entries)
					{
						foreach (DirectoryAttribute e in r.Attributes.Values)
						{
							// GetValues with byte[] returns tokenGroups as raw binary; asking for
							// strings would lose the SID bytes.
							Array tokens = e.GetValues(Type.GetType("System.Byte[]"));
							for (int i = 0; i < tokens.Length; i++)
							{
								// Each tokenGroups value is a binary SID written as \XX per byte,
								// so it can be matched by objectSid. Example: bytes 01 05 give
								// "(objectSid=\01\05)".
								tokenGroups.AppendFormat("(objectSid={0})", this.BuildOctetString((byte[])tokens.GetValue(i)));
							}
						}
					}
					tokenGroups.Append(")");

					// Search the Base DN with the token groups as the filter.
					searchRequest = new SearchRequest(
						SearchRoot,
						tokenGroups.ToString(),
						System.DirectoryServices.Protocols.SearchScope.Subtree,
						new string[] { DISTINGUISHED_NAME, CN, OBJECT_GUID });

					// Send request to server, then search result is retrieved from SearchResponse object 
					SearchResponse searchResponse = (SearchResponse)connection.SendRequest(searchRequest);

					// Load the group names into the GroupMembers collection
					BaseWebLdap.GroupMembers[] groups = new BaseWebLdap.GroupMembers[searchResponse.Entries.Count];
					// Each slot in groups comes from its own entry, so groups[i] lines up with
					// Entries[i]. An entry without CN or objectGUID leaves that field at its
					// default.
					for (int i = 0; i < searchResponse.Entries.Count; i++)
					{
						foreach (DirectoryAttribute searchAttribute in searchResponse.Entries[i].Attributes.Values)
						{
							foreach (object o in searchAttribute)
							{
								if (StringComparer.InvariantCultureIgnoreCase.Compare(searchAttribute.Name, CN) == 0)
								{
									groups[i].GroupName = getAttributeValue(o);
								}
								else if (StringComparer.InvariantCultureIgnoreCase.Compare(searchAttribute.Name, OBJECT_GUID) == 0)
								{
									groups[i].GroupObjectGuid = BytesToGuid((byte[])o).ToString();
								}
							}
						}
					}

					return groups;
				}
				catch (Exception ex)
				{
					throw new LdapException("Error looking up groups", ex);
				}
			}
		}

		/// <summary>
		/// Method to retrieve user's security groups (GroupMembers) including groups not in AD.
		/// Consider this an internal method (ahem) that may change in the future.
		/// </summary>
		/// <param name="usersDN">DistinguishedName of user</param>
		/// <param name="cn">user's CN</param>
		/// <param name="securityGroups">list of security groups</param>
		/// <returns>GroupMembers represenging user's security groups</returns>
		private BaseWebLdap.GroupMembers[] GetUserSecurityGroupsNotInAD(string usersDn, string cn, string[] securityGroups)
		{
			// Enumerate each group specified in web.config
			if (securityGroups.Length > 0)
			{
				using (LdapConnection connection = getConnection())
				{
			
					// Form filter
					StringBuilder filter;

					filter = new StringBuilder("");
					// The filter matches entries of the group class whose name equals any
					// configured group.
					filter.AppendFormat("(& (|(objectClass={0}) )(|", this.LdapGroupCategoryName);

					foreach (string securityGroup in securityGroups)
					{
						// Configured group names go into the filter unescaped, so they must
						// already be valid filter values.
						filter.AppendFormat("({0}={1})", this.LdapGroupName, securityGroup);
					}

					filter.Append("))");

					// Create SearchRequest
					SearchRequest sr = new SearchRequest(
						SearchRoot,
						filter.ToString(),
						System.DirectoryServices.Protocols.SearchScope.Subtree,
						new string[] { this.LdapGroupMemberName, this.LdapGroupName, OBJECT_GUID });

					// Send request to server, then search result is retrieved from SearchResponse object 
					SearchResponse searchResponse = (SearchResponse)connection.SendRequest(sr);

					List<BaseWebLdap.GroupMembers> groups = new List<BaseWebLdap.GroupMembers>();

					int counter = 0;

					foreach (SearchResultEntry result in searchResponse.Entries)
					{
						// An entry is kept only if its member values contain the user's value.
						if (this.IsUserInGroup(result, cn))
						{
							BaseWebLdap.GroupMembers gm = new BaseWebLdap.GroupMembers();
							string groupName = result.Attributes[this.LdapGroupName].GetValues(typeof(string))[0].ToString();
							gm.GroupName = groupName;
							bool hasGuid = false;

							// Get GUID if present
							foreach (DirectoryAttribute searchAttribute in result.Attributes.Values)
							{
								foreach (object o in searchAttribute)
								{
									if (StringComparer.InvariantCultureIgnoreCase.Compare(searchAttribute.Name, OBJECT_GUID) == 0)
									{
										gm.GroupObjectGuid = BytesToGuid((byte[])o).ToString();
										hasGuid = true;
									}
								}
							}

							// Generate guid on the fly if one not present
							if (!hasGuid)
							{
								// A group with no objectGUID still gets an identifier, derived
								// from its name.
								gm.GroupObjectGuid = GetUniqueGuidFromGroupName(groupName);
							}

							// Add group
							groups.Add(gm);
							counter++;
						}
					}

					// counter equals groups.Count, so the array is sized exactly for CopyTo.
					BaseWebLdap.GroupMembers[] requestedGroups = new BaseWebLdap.GroupMembers[counter];
					groups.CopyTo(requestedGroups);

					return requestedGroups;
				}
			}
			else
			{
				// With no configured groups no connection is made and the result is empty.
				return new BaseWebLdap.GroupMembers[0];
			}
		}

		/// <summary>
		/// Method to find whether a user is in a specific group
		/// </summary>
		/// <param name="result"></param>
		/// <param name="cn"></param>
		/// <returns>True is member is True</returns>
		private bool IsUserInGroup(SearchResultEntry result, string cn)
		{
			// An empty cn is rejected so that it cannot match any member string.
			if (string.IsNullOrEmpty(cn))
			{
				return false;
			}

			foreach (DirectoryAttribute searchAttribute in result.Attributes.Values)
			{
				foreach (object o in searchAttribute)
				{
					// This name comparison is ordinal and case-sensitive, unlike the
					// case-insensitive comparisons elsewhere.
					if (searchAttribute.Name == this.LdapGroupMemberName)
					{
						// The member value must equal cn, or be a DN whose first RDN value
						// equals cn.
						if (IsMemberValueMatch(getAttributeValue(o), cn))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Builds the byte representation for the TokenGroups
		/// </summary>
		/// <param name="bytes">Bytes to convert</param>
		/// <returns>Byte representation for the TokenGroups</returns>
		private string BuildOctetString(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				sb.AppendFormat("\\{0}", bytes[i].ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
