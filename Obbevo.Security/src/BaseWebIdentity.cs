/*
 * Extends the identity with web-only values. The setters of UserId, ExternalReference, IsLdapOnly,
 * WebTemplateId and UserTemplateId also copy each value into the CookieData held by DataForCookie,
 * which GenerateAuthenticationTicket serializes into the ticket. If DataForCookie is replaced,
 * earlier values are not copied into the new object. The cookie's logon name, audit name, original
 * ids and account type are not filled by this class.
 */
using System;
using System.Security.Principal;
using Obbevo.Security.Interfaces;

namespace Obbevo.Security
{
	/// <summary>
	/// Identity of a web user.
	/// </summary>
	//
    // Serializable so that the embedded engine can marshal the identity
    //
    [Serializable]
    public class BaseWebIdentity : BaseIdentity, IBaseWebIdentity
	{
        #region Private members
        string _externalReference;
        bool   _isLdapOnly;
        #endregion

        #region Public methods

        #endregion

        #region Public properites 
        /// <summary>
        /// User id property
        /// </summary>
        public override int UserId
        {
            get { return base.UserId; }
            set
            {
                base.UserId = value;
                _cookieData.CurrentUserId = value;
            }
        }
		
		public string ExternalReference
		{
			get{ return _externalReference; }
			set
			{ 
				_externalReference = value;
				_cookieData.ExternalReference = value;
			}
		}
		
		public bool IsLdapOnly
		{
			get{ return _isLdapOnly; }
			set
			{
				_isLdapOnly = value;
				_cookieData.IsLdapOnly = value;
			}
		}

        private int _webTemplateId = -1;
		public int WebTemplateId
		{
			get{ return _webTemplateId; }
			set
			{
				_webTemplateId = value;
				_cookieData.WebTemplateId = value;
			}
		}

        private int _userTemplateId = -1;
		public int UserTemplateId
		{
			get{ return _userTemplateId; }
			set
			{
				_userTemplateId = value;
				_cookieData.UserTemplateId = value;
			}
		}

        /// <summary>
        /// Field initializers run before the base constructor, so this object exists before any
        /// setter runs. The cookie keeps 0 for the user and template ids until their setters run,
        /// while the properties here start at -1.
        /// </summary>
        private CookieData _cookieData = new CookieData();
		public CookieData DataForCookie
		{
			get{ return _cookieData; }
			set{ _cookieData = value; }
		}

        public string RedirectToDuringSecurityCheck { get; set; }
        #endregion
    }
}
