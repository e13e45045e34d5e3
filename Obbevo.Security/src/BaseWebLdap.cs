/*
 * Carries a directory user's attributes and the groups they belong to. Its only logic turns the
 * group GUIDs into a single delimited string.
 */
using System.Text;

namespace Obbevo.Security
{
    public class BaseWebLdap
    {
        /// <summary>
        /// Pairs a group's name with its object GUID as strings.
        /// </summary>
        public struct GroupMembers
        {
            public string GroupName;
            public string GroupObjectGuid;
        }

        #region Constructors
        public BaseWebLdap()
        {
        }

        #endregion

        #region Private members

        /// <summary>
        /// Until it is set, UserName holds this text instead of null.
        /// </summary>
        private string _userName         = "Ldap User";
        private string _samAccountName;
        private string _email;
        private string _phone;
        private string _fax;
        private string _objectGUID;
        private string _description;
        private GroupMembers[] _arMem;

        #endregion


        #region Public properties
        public string SamAccountName
        {
            get {return _samAccountName;}
            set {_samAccountName = value;}
        }
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }
        public string Email
        {
            get {return _email;}
            set {_email = value;}
        }
        public string Phone
        {
            get {return _phone;}
            set {_phone = value;}
        }
        public string Fax
        {
            get {return _fax;}
            set {_fax = value;}
        }
        public string ObjectGUID
        {
            get {return _objectGUID;}
            set {_objectGUID = value;}
        }
        public string Description 
        {
            get {return _description;}
            set {_description = value;}
        }
        public GroupMembers[] Members
        {
            get {return _arMem;}
            set {_arMem = value;}
        }
        #endregion

        public string GetCommaDelimiteGroupIDs()
        {
            StringBuilder sb = new StringBuilder();

            // GetUpperBound(0) is the last index, so the loop visits every element. An empty array
            // has an upper bound of -1, so the loop does not run and the result is "". Members
            // must be assigned before this is called.
            for(int i=0; i <= Members.GetUpperBound(0); i++)
            {
                // Each GUID is followed by " ,". Removing the last character then leaves, for
                // GUIDs "g1" and "g2", the string "g1 ,g2 ": a space before each comma and a
                // trailing space.
                sb.Append(Members[i].GroupObjectGuid + " ,");
            }
            if (sb.Length > 0)
                sb.Remove(sb.Length-1,1);

            return sb.ToString();

        }
    }
}
