/*
 * Carries the data for the account page: the user's own details, delegates, personalization,
 * favorite rooms and time zones, plus flags that decide which inputs and tabs the view shows. The
 * constructor builds every nested model and list, so a view can read them before a controller
 * fills anything in. UserInfoModel is the per-user part, with password rules, a confirmation state
 * and a list of user-defined fields.
 */
#region

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.UserDefinedFields;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class AccountManagementModel
    {
        /// <summary>
        /// Every Enable flag starts true, so each input is editable unless a caller turns it off;
        /// IsCreate and the three Show flags stay false, so those tabs stay hidden until set.
        /// </summary>
        public AccountManagementModel()
        {
            TimeZones = new List<TimeZoneModel>();
            userInfoViewModel = new UserInfoModel();
            delegatesViewModel = new DelegatesViewModel();
            personalizationViewModel = new PersonalizationViewModel();
            favoriteRoomsViewModel = new FavoriteRoomsViewModel();
            EnableOptOutOfEmail = true;
            EnableEmailAddress = true;
            EnableDisplayName = true;
            EnablePassword = true;
            EnablePhone = true;
            EnableFax = true;
            EnableCaptcha = true;
        }

        public List<TimeZoneModel> TimeZones { get; set; }
        public UserInfoModel userInfoViewModel { get; set; }
        public DelegatesViewModel delegatesViewModel { get; set; }
        public PersonalizationViewModel personalizationViewModel { get; set; }
        public FavoriteRoomsViewModel favoriteRoomsViewModel { get; set; }
        public bool IsCreate { get; set; }
        public string CreateVsRequestText { get; set; }
        public string AccountInstructionsText { get; set; }
        public bool EnableOptOutOfEmail { get; set; }
        public bool EnableEmailAddress { get; set; }
        public bool EnableDisplayName { get; set; }
        public bool EnablePassword { get; set; }
        public bool EnablePhone { get; set; }
        public bool EnableFax { get; set; }
        public bool EnableCaptcha { get; set; }
        public bool ShowBillingReferences { get; set; }
        public bool ShowDelegatesTab { get; set; }
        public bool ShowAccountDetailsTab { get; set; }
    }

    /// <summary>
    /// Ideally, we want only WE EMS and CMS classes to be used in VEMS
    /// This class is used instead of a WebUser instance because it
    /// contains the extra data structures needed for this page as
    /// well as serves as a WEMS object. This must be treated as a
    /// WebUser object and not updated by certain methods.
    /// </summary>
    public class UserInfoModel
    {
        /// <summary>
        /// Both password fields start as required, while PhoneIsRequired and Validated stay false
        /// until set.
        /// </summary>
        public UserInfoModel()
        {
            PasswordIsRequired = ConfirmPasswordIsRequired = true;
            // Starts as an empty list so the page can loop over the fields even when the user has
            // none.
            UserDefinedFields = new List<UserDefinedField>();
            // Confirmed is a string, not a bool, so it starts as the text "False" and any code
            // that tests it must compare text, including its casing.
            Confirmed = "False";
        }

        public int UserId { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string CurrentPassword { get; set; }
        public string Note { get; set; }
        public int ChangeCounter { get; set; }
        public int TimeZoneId { get; set; }
        public bool EmailOptOut { get; set; }
        public int GroupId { get; set; }
        public int WebUserDatabaseId { get; set; }
        public bool PhoneIsRequired { get; set; }
        public bool PasswordIsRequired { get; set; }
        public bool ConfirmPasswordIsRequired { get; set; }
        public string Confirmed { get; set; }
        public string RedirectUrl { get; set; }
        public string SecurityState { get; set; }
        public bool Validated { get; set; }
        public List<UserDefinedField> UserDefinedFields { get; set; }
    }
}
