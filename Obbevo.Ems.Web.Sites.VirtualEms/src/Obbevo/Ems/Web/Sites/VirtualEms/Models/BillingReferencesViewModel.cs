/*
 * Holds a list of billing references and the one being edited; each BillingReferenceModel keeps a
 * reference's audit fields, group, notes and stored card details as a token, type, last four
 * digits, name and billing zip.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class BillingReferencesViewModel
    {
        public BillingReferencesViewModel()
        {
            // Both members start non-null, so an empty list and a blank edit form render without
            // checks.
            BillingReferenceList = new List<BillingReferenceModel>();
            EditedBillingReferenceModel = new BillingReferenceModel();
        }

        public List<BillingReferenceModel> BillingReferenceList { get; set; }
        public BillingReferenceModel EditedBillingReferenceModel { get; set; }
    }

    public class BillingReferenceModel
    {
        public string BillingReference { get; set; }
        public DateTime DateAdded { get; set; }
        public string AddedBy { get; set; }
        public DateTime DateChanged { get; set; }
        public string ChangedBy { get; set; }
        public bool Active { get; set; }
        public int ChangeCounter { get; set; }
        public int GroupID { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public string CC_Token { get; set; }
        /// <summary>
        /// An unset DateTime is DateTime.MinValue; the month and year strings below are held
        /// separately, and nothing here keeps them in step with this date.
        /// </summary>
        public DateTime CC_ExpirationDate { get; set; }
        public string expireMonth { get; set; }
        public string expireYear { get; set; }
        public string CC_Type { get; set; }
        public string CC_LastFourDigits { get; set; }
        public string NameOnCard { get; set; }
        public string BillingZip { get; set; }
    }
}
