using System;

using Obbevo.Ems.Configuration;
using Obbevo.Security;
using Obbevo.Ems;

namespace Obbevo.Ems.Security
{
	/// <summary>
	/// CampusIdentity identifies a Obbevo portal application user and holds data valid during the user session.
	/// </summary>
    [Serializable()]
    public sealed class CampusIdentity : BaseWebIdentity
	{
        private string _userNameInternal;

        public string UserNameInternal
        {
            get { return _userNameInternal; }
            set
            {
                _userNameInternal = value;
                DataForCookie.LogonName = value;
            }
        }

        public override string LogonName
        {
            get { return UserNameInternal; }
        }

        private int _domainId = -1;
        private int _termId = -1;
        private int _defaultDomainTermId = -1;
        private bool _allowEdit;
        private bool _canSetPreferences;

        private bool _isDomainTermPublished;
        private bool _termAvailableToUnits;
        private bool _isTermActive;
        private string _termDescription;
        private int _unitId;
        private int _templateId;
        private int _timezoneId;
        private EmsUserTypes _userType;
        private AcademicUserTypes _academicUserType;

        /// <summary>
        /// Empty Constructor used for building Security Anonymous Identity and used by the deserializer to create object.
        /// </summary>
        public CampusIdentity()
        {
            // Clear any possible TempName overrides
            Name = "";

            //Specifics for this object
            IsAuthenticated = false;
            UnitId = 0;
            Roles = "";
        }

        public bool IsAdministrator
        {
            get { return (UserType == EmsUserTypes.Administrator); }
        }

        /// <summary>
        /// AllowEdit specifies if the current user has permission to add/edit/delete from the database.
        ///				False indicates read-only ability, True indicates add/edit/delete ability.
        /// </summary>
        public bool AllowEdit
        {
            get { return _allowEdit; }
            set { _allowEdit = value; }
        }

        /// <summary>
        /// CanSetPreferences specifies if the current user has permission to set preferences.
        ///				False indicates they can't set preferences, True indicates they can.
        /// </summary> 
        public bool CanSetPreferences
        {
            get { return _canSetPreferences; }
            set { _canSetPreferences = value; }
        }

        /// <summary>
        /// IsDomainTermPublished specifies if the current domain and term combination is published.
        ///				False indicates it isn't published, True indicates it is.
        /// </summary> 
        public bool IsDomainTermPublished
        {
            get { return _isDomainTermPublished; }
            set { _isDomainTermPublished = value; }
        }

        public bool TermAvailableToUnits
        {
            get { return _termAvailableToUnits; }
            set { _termAvailableToUnits = value; }
        }

        /// <summary>
        /// DomainId set by Security on logon.
        /// </summary>
        public int DomainId
        {
            get { return _domainId; }
            set { _domainId = value; }
        }

        /// <summary>
        /// TermId set by Security on logon.
        /// </summary>
        public int TermId
        {
            get { return _termId; }
            set { _termId = value; }
        }

		/// <summary>
		/// Description of the current term.
		/// </summary>
		public string TermDescription
		{
			get { return _termDescription; }
			set { _termDescription = value; }
		}

        /// <summary>
        /// Unit Id set by Security on logon.
        /// </summary>
        public int UnitId
        {
            get { return _unitId; }
            set { _unitId = value; }
        }

        /// <summary>
        /// Template Id set by Security on logon.
        /// </summary>
        public int TemplateId
        {
            get { return _templateId; }
            set { _templateId = value; }
        }

        /// <summary>
        /// DomainTerm Id set by Security on logon.
        /// </summary>
        public int DefaultDomainTermId
        {
            get { return _defaultDomainTermId; }
            set { _defaultDomainTermId = value; }
        }

		public int TimezoneId
		{
			get { return _timezoneId; }
			set { _timezoneId = value; }
		}

		public EmsUserTypes UserType
        {
            get { return _userType; }
            set { _userType = value; }
        }

        public AcademicUserTypes AcademicUserType
        {
            get { return _academicUserType; }
            set { _academicUserType = value; }
        }

		public bool IsTermActive
		{
			get { return _isTermActive; }
			set { _isTermActive = value; }
		}

    }
}
