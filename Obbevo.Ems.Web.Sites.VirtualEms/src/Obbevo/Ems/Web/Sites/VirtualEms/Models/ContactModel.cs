/*
 * Defines group and contact shapes on a shared Id and Name base. A contacts model is a group
 * display plus its contacts and alternate contacts.
 */
using Resources;
using System.Collections.Generic;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class GroupContactBaseModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class GroupDisplayModel : GroupContactBaseModel
    {
        public string BillingReference { get; set; }
        public string PONumber { get; set; }
        public string GroupType { get; set; }
        public string City { get; set; }
    }

    public class ContactDisplayModel : GroupContactBaseModel
    {
        public string PhoneOne { get; set; }
        public string PhoneTwo { get; set; }
        public string Email { get; set; }
        public bool IsDefault { get; set; }
        public string PhoneOneLabel { get; set; }
        public string PhoneTwoLabel { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// No constructor creates Contacts or AlternateContacts, so both are null until they are
    /// assigned.
    /// </summary>
    public class ContactsModel : GroupDisplayModel
    {
        public List<ContactDisplayModel> Contacts { get; set; }
        public List<ContactDisplayModel> AlternateContacts { get; set; }
        public string BillingRef { get; set; }
        public string PONum { get; set; }
    }
}
