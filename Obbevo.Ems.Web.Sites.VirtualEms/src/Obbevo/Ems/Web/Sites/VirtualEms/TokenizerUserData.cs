/*
 * Captures a serializable snapshot of a web user: the id, the audit name, an authentication key
 * and the time of creation. The key is the user's external reference, network id or email address,
 * depending on the configured authentication field. Any other setting falls back to the email
 * address.
 */
using System;
using Obbevo.Ems.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Configuration;
using Obbevo.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    [Serializable]
    public class TokenizerUserData
    {
        private int _webUserId;
        private string _authenticationKey;
        private string _auditName;
        /// <summary>
        /// Set once, in local time, by the field initializer when the object is built; RightNow
        /// returns it unchanged afterwards.
        /// </summary>
        private DateTime _rightNow = DateTime.Now;

        public TokenizerUserData(VirtualIdentity webUser)
        {
            WebUserId = webUser.UserId;
            AuditName = webUser.AuditName;
            switch (EmsParameters.FieldForAuthentication)
            {
                case AuthenticationFields.ExternalReference:
                    AuthenticationKey = webUser.ExternalReference;
                    break;
                case AuthenticationFields.NetworkId:
                    AuthenticationKey = webUser.NetworkId;
                    break;
                default:
                    AuthenticationKey = webUser.EmailAddress;
                    break;
            }
        }

        public DateTime RightNow { get { return _rightNow; } }
        public int WebUserId
        {
            get { return _webUserId; }
            private set  {  _webUserId = value; }
        }
        public string AuthenticationKey
        {
            get {  return _authenticationKey;}
            private set { _authenticationKey = value; }
        }
        public string AuditName
        {
            get { return _auditName; }
            private set { _auditName = value; }
        }

        /// <summary>
        /// Not stored: each read asks DatabaseFactory for the current connection name, so a
        /// deserialized copy reports the value of the process reading it, not of the one that
        /// created it.
        /// </summary>
        public string DbConnName
        {
            get {
                return DatabaseFactory.DatabaseConnectionName;
            }
        }
    }
}
