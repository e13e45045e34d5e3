/*
 * Holds one user's profile and login state and implements IIdentity, so it can be wrapped by
 * ObbevoPrincipal. Every member is a plain field-backed property except three: LogonName returns
 * the e-mail address, AuthenticationType is a constant, and PersonalizationOptions is a get-only
 * table. Nothing here validates input. Login code fills the properties, and the principal later
 * reads Roles.
 */
using System;
using System.Collections;
using System.Security.Principal;


namespace Obbevo.Security
{
    /// <summary>
    /// Identity of a user.
    /// </summary>
    //
    // Serializable so that the embedded engine can marshal the identity
    //
    [Serializable]
    public class BaseIdentity : System.Security.Principal.IIdentity
    {
        #region Private members

        /// <summary>
        /// Before any login data is set, Name is an empty string and UserId is -1.
        /// </summary>
        string  _userName = "";
        int     _userId = -1;

        bool    _loginState;
        AuthenticationMethod _authenticationMethod;

        LoginResult _loginResult;
		
        string _emailAddress;
		
        string _phone;

		
        string _fax;

		
        string _notes;
		
        /// <summary>
        /// AuditName starts as this text until login code overwrites it.
        /// </summary>
        string _auditName = "Unauthenticated User";
        int _accountType;
        /// <summary>
        /// ObbevoPrincipal splits this value on '|' and sorts the parts for binary search, so
        /// "admin|login" gives two roles. A null or empty value gives no roles at all.
        /// </summary>
        string _roles;

        /// <summary>
        /// Only the table reference is read-only. Callers can still add and remove entries, and the
        /// contents travel with the identity when it is serialized.
        /// </summary>
        Hashtable _personalizationOptions = new Hashtable();
       
        #endregion

        #region Public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseIdentity() {}

        
        #endregion

        #region Public properites

        /// <summary>
        /// User logon name property
        /// </summary>
		public virtual string LogonName
		{
			get
			{
				// Because this returns EmailAddress, the logon name is null until EmailAddress is
				// set. GenerateAuthenticationTicket uses it as the ticket name.
				return EmailAddress;
			}
		}


        /// <summary>
        /// Authentication type used
        /// </summary>
        public string AuthenticationType
        {
            get
            {
                // The same text is returned for every instance, whatever the Authentication value
                // is.
                return "EMS Authentication";
            }
        }


        /// <summary>
        /// Is Authenticated
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                return _loginState;
            }
            // The setter lets login code decide authentication; the field defaults to false.
            set
            {
                _loginState = value;
            }

        }

        /// <summary>
        /// Display Name of the user
        /// </summary>
		public virtual string Name
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public string Phone
		{
			get { return _phone; }
			set { _phone = value; }
		}

		public string Fax
		{
			get { return _fax; }
			set { _fax = value; }
		}

		public string Notes
		{
			get { return _notes; }
			set { _notes = value; }
		}

        public LoginResult LoginResult
        {
            get {return _loginResult;}
            set {_loginResult=value;}
        }

		public virtual string EmailAddress
		{
			get{ return _emailAddress; }
			set{ _emailAddress = value; }
		}
            
        public virtual int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public virtual int AccountType 
        {
            get {return _accountType;}
            set { _accountType = value;}
        }

		public virtual string AuditName
		{
			get{ return _auditName; }
			set{ _auditName = value; }
		}

        public string Roles
        {
            get { return _roles; }
            set { _roles = value; }
        }

        public AuthenticationMethod Authentication
        {
            get { return _authenticationMethod; }
            set { _authenticationMethod = value;}
        }

        public Hashtable PersonalizationOptions
        {
            get { return _personalizationOptions; }
        }
        #endregion

    }
}
