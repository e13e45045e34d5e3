/*
 * Holds the per-user values carried in the authentication cookie. It has two independent
 * encodings. The ISerializable members below write and read named entries for .NET formatters.
 * WebHelpers.Serialize and Deserialize instead use their own positional binary layout through the
 * public properties. A new field must be added to both pairs, and to both sides of each pair, or
 * it will not round-trip.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Obbevo.Security
{
    [Serializable]
    public sealed class CookieData : ISerializable
    {
        private string _logonName;
        private int  _currentUserId;
        private string _originalLogonName;
        private int _originalUserId;
        private string _auditName;
        private string _externalReference;
        private bool _isLdapOnly;
        private int _webTemplateId;
        private int _userTemplateId;
        /// <summary>
        /// Set only from outside this class; BaseWebIdentity never writes it.
        /// </summary>
        private int _currentAccountType;
        
        #region Public Properties
        public string LogonName
        {
            get { return _logonName; }
            set { _logonName = value; }
        }
        public int CurrentUserId
        {
            get { return _currentUserId; }
            set { _currentUserId = value; }
        }
        public string OriginalLogonName
        {
            get { return _originalLogonName; }
            set { _originalLogonName = value; }
        }

        public int OriginalUserId
        {
            get { return _originalUserId; }
            set { _originalUserId = value; }
        }

        public string AuditName
        {
            get { return _auditName; }
            set { _auditName = value; }
        }

        public string ExternalReference
        {
            get { return _externalReference; }
            set {_externalReference = value; }
        }

        public bool IsLdapOnly
        {
            get { return _isLdapOnly; }
            set {_isLdapOnly = value; }
        }
        public int WebTemplateId
        {
            get {return _webTemplateId;}
            set { _webTemplateId = value; }
        }
        public int UserTemplateId
        {
            get { return _userTemplateId; }
            set { _userTemplateId = value; }
        }

        public int CurrentAccountType
        {
            get { return _currentAccountType; }
            set { _currentAccountType = value; }
        }

        #endregion

        /// <summary>
        /// Needed because defining the private serialization constructor removes the implicit
        /// public one. WebHelpers.Deserialize and BaseWebIdentity create instances through it.
        /// </summary>
        public CookieData ()
        {
        }

        /// <summary>
        /// Constructor to initialize the object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.Demand,Flags = SecurityPermissionFlag.SerializationFormatter)]
        private CookieData(SerializationInfo info, StreamingContext context) 
        {
            // Get the required string properties out of the info object passed in
            // through the formatter.
            _logonName = info.GetString("LogonName");
            // The entry keys are not the property names: CurrentUserId is stored as "UserId" and
            // CurrentAccountType as "AccountType". The keys read here must match those written in
            // GetObjectData exactly, because GetInt32 and GetString throw SerializationException
            // for a missing key.
            _currentUserId = info.GetInt32("UserId");
            _originalUserId = info.GetInt32("OriginalUserId");
            _originalLogonName = info.GetString("OriginalLogonName");
            _auditName = info.GetString("AuditName");
           
            _externalReference = info.GetString("ExternalReference");
            // A bool is read by key like the other entries, so the order of these reads does not
            // matter, only the names.
            _isLdapOnly= info.GetBoolean("IsLdapOnly");

            _webTemplateId = info.GetInt32("WebTemplateId");
            _userTemplateId = info.GetInt32("UserTemplateId");
            // An entry written under "AccountType" is read back into _currentAccountType.
            _currentAccountType = info.GetInt32("AccountType");
        }


        /// <summary>
        /// Serialization method
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.Demand,Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            // Serialize the properties of the object into the serialization info.  This method 
            // is called by the serialization formatter when the object is being serialized.

            info.AddValue("LogonName", LogonName);
            // "UserId" must stay the same as the key read in the constructor; renaming either side
            // breaks deserialization of data written with the other.
            info.AddValue("UserId", this.CurrentUserId);
            info.AddValue("OriginalUserId", this.OriginalUserId);
            info.AddValue("OriginalLogonName", this.OriginalLogonName);
            info.AddValue("AuditName", this.AuditName);
            info.AddValue("ExternalReference", this.ExternalReference);
            info.AddValue("IsLdapOnly", this.IsLdapOnly);
            info.AddValue("WebTemplateId", this.WebTemplateId);
            info.AddValue("UserTemplateId", this.UserTemplateId);
            // All ten values are written whether or not they are null, so the constructor can read
            // each key without a presence check.
            info.AddValue("AccountType", this.CurrentAccountType);
        }

    }
}
