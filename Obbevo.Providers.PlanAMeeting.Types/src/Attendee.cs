/*
 * Serializable holder for one meeting participant: email address, name, an IsDistributionList flag
 * and directory-style details such as job title, department and manager. Every property is a plain
 * get/set pair over its own field, with no validation, and no member depends on another.
 * AttendeesCollection groups these objects into a list.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public class Attendee
    {
        private bool _isDistributionList;
        private string _email;
        private string _name;
        private string _assistantName;
        private string _companyName;
        private string _department;
        private string _displayName;
        private string _givenName;
        private string _jobTitle;
        private string _manager;
        private string _nickname;
        private string _officeLocation;
        private string _surName;

        /// <summary>
        /// Leaves every string null and IsDistributionList false; the properties are filled in
        /// afterwards.
        /// </summary>
        public Attendee()
        {
        }
        /// <summary>
        /// Sets only Name and Email, so DisplayName, GivenName and the other details stay null and
        /// code reading them must allow for that. Neither argument is checked, so null or empty
        /// values are stored as given.
        /// </summary>
        public Attendee(string name, string email)
        {
            _name = name;
            _email = email;
        }

        /// <summary>
        /// Only stored here; none of these types reads it.
        /// </summary>
        public bool IsDistributionList
        {
            get { return _isDistributionList; }
            set { _isDistributionList = value; }
        }
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string AssistantName
        {
            get { return _assistantName; }
            set { _assistantName = value; }
        }
        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }
        public string Department
        {
            get { return _department; }
            set { _department = value; }
        }
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
        public string GivenName
        {
            get { return _givenName; }
            set { _givenName = value; }
        }
        public string JobTitle
        {
            get { return _jobTitle; }
            set { _jobTitle = value; }
        }
        public string Manager
        {
            get { return _manager; }
            set { _manager = value; }
        }
        public string Nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }
        public string OfficeLocation
        {
            get { return _officeLocation; }
            set { _officeLocation = value; }
        }
        public string SurName
        {
            get { return _surName; }
            set { _surName = value; }
        }
    }
}
