/*
 * Builds the JSON view model for the account create, request and edit page and publishes it
 * through jsonViewModel for the markup to use. Page_Load first picks help keys and the title from
 * whether a user id exists. It then sets the captcha and tab flags on every request and registers
 * a month-name array for client script. Only on the first request does it go on to the field rules
 * that depend on the authentication method, the personalization data for existing users, and the
 * stored account data read from one SecurityDatabase data set. It also saves the user's group id
 * in Session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.WebText;
using Obbevo.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Web.Text;

using Newtonsoft.Json;
using Utilities = Obbevo.Core.Utilities;
using Resources;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class AccountManagement : BasePage, IRegisterHolidays
    {
        /// <summary>
        /// Left empty when Page_Load returns early for a timed-out session, so the markup then
        /// receives an empty string rather than JSON.
        /// </summary>
        public string jsonViewModel = string.Empty;
        public BaseMasterPage Master
        {
            get { return (BaseMasterPage)this.Page.Master; }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Pages open to guests holding createaccount skip the timeout check. Any other request
            // whose session timed out stops here, before any model is built.
            if (!IsAvailableToGuest(VemsRoles.createaccount) && DidSessionTimeout())
            {
                return;
            }

            Page.Title = PageTitles.AccountManagement;

            // A positive UserId means an existing account is being edited. Zero or less means
            // someone without an account is requesting one.
            if (WebUser.UserId > 0)
            {// Edit Account
                OnPageHelpGuest.Visible = false;
                // Check if admin info is filled in.
                if (!string.IsNullOrEmpty(WebUser.EmailAddress) && WebUser.WebTemplateId != -1)
                {
                    // The edit help keys apply only when the account has an email address and a
                    // web template other than -1. An existing user missing either one sees the
                    // create-account help instead.
                    SetDefaultHelpLookupKey("VEMSEditAccountHelp");

                    OnPageHelpGuest.LookupKey = "VemsEditAccountOnPage";
                    OnPageHelpAuth.LookupKey = "VemsEditAccountOnPage";
                }
                else
                {
                    SetDefaultHelpLookupKey("VemsAccountManagementHelp");

                    OnPageHelpGuest.LookupKey = "VemsCreateAccountOnPage";
                    OnPageHelpAuth.LookupKey = "VemsCreateAccountOnPage";

                }
            }
            else
            {// Request Account
                // Adds createaccount to the roles this page allows, on the request-account path
                // only.
                AllowedRoles.Add(VemsRoles.createaccount);
                SetDefaultHelpLookupKey("VemsAccountManagementHelp");

                OnPageHelpGuest.LookupKey = "VemsCreateAccountOnPage";
                OnPageHelpAuth.LookupKey = "VemsCreateAccountOnPage";
                this.Page.Title = PageTitles.RequestAccount;
            }

            // A new model is built on every request, postbacks included. On a postback only the
            // captcha and tab flags set just below reach jsonViewModel.
            AccountManagementModel accountManagementModel = new AccountManagementModel();
            accountManagementModel.EnableCaptcha = IsCaptchaVisible(WebUser.UserId);
            if ((CurrentPrincipal.IsInRole(VemsRoles.delegation)) && (WebUser.UserId > 0))
            {// Let delegate's edit account if there is a proxy account present, and it is for an existing user.
                accountManagementModel.ShowDelegatesTab = true;
            }
            if ((WebUser.UserId <= 0) ||           // Request account
                ((CurrentPrincipal.IsInRole(VemsRoles.createaccount) && (WebUser.UserId > 0)) || // Guest edit
                (WebUser.LoginResult == LoginResult.NoWebUserDatabaseRecord))) // Login w/LDAP, no VEMS account
            {// Enable account tab.
                accountManagementModel.ShowAccountDetailsTab = true;
            }

            string monthJs = "";
            // DateTimeFormat.MonthNames has 13 entries, and the 13th is empty for 12-month
            // calendars, so stopping at Length - 1 gives 12 quoted names. Under en-US that is
            // "January","February",…,"December", joined with commas and no leading comma.
            for (int i = 0; i < (CultureInfo.CurrentCulture.DateTimeFormat.MonthNames).Length - 1; i++)
            {
                if (i == 0)
                {
                    monthJs += string.Format(
                        CultureInfo.CurrentCulture,
                        "\"{0}\"",
                        CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[i]);
                }
                else
                {
                    monthJs += string.Format(
                        CultureInfo.CurrentCulture,
                        ",\"{0}\"",
                        CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[i]);
                }
            }

            this.Page.ClientScript.RegisterArrayDeclaration("monthLabels", monthJs);

            // Everything that fills fields runs only on the first GET, so later postbacks never
            // reread the database.
            if (!Page.IsPostBack)
            {
                // An LDAP login without a VEMS record counts as a create even though UserId may be
                // positive. For example, LoginResult NoWebUserDatabaseRecord gives IsCreate true
                // whatever the id.
                accountManagementModel.IsCreate = WebUser.UserId <= 0 || WebUser.LoginResult == LoginResult.NoWebUserDatabaseRecord;
                accountManagementModel.CreateVsRequestText = ScreenText.RequestAccount;
                accountManagementModel.AccountInstructionsText = ScreenText.AccountInstructionsRequest;

                // The wording switches from Request to Create only when new web users start out
                // Active and this is a create. Edits and inactive defaults keep the request text.
                if (EmsParameters.DefaultWebUserSecurityState == SecurityState.Active)
                {
                    if (accountManagementModel.IsCreate)
                    {
                        accountManagementModel.CreateVsRequestText = ScreenText.CreateAccount;
                        accountManagementModel.AccountInstructionsText = ScreenText.AccountInstructionsCreate;
                        Page.Title = PageTitles.CreateAccount;
                    }
                }

                DataSet ds;
                DataTable dtWebUserData = null;
                // The edit path drops the password requirement. It offers only menu templates
                // whose Id belongs to a template that allows personalization, and it requires both
                // the floor-map license and the viewfloormap role.
                if (accountManagementModel.IsCreate == false)
                {
                    accountManagementModel.userInfoViewModel.PasswordIsRequired = false;
                    accountManagementModel.userInfoViewModel.ConfirmPasswordIsRequired = false;
                    ObbevoPrincipal userObbevoPrincipal = new ObbevoPrincipal(HttpContext.Current.User.Identity);
                    MenuHelper menuHelper = new MenuHelper(WebUser, userObbevoPrincipal);
                    IEnumerable<int> editableTempIds = WebUser.Templates.Where(temp => temp.AllowPersonalization).Select(temp => temp.Id);
                    accountManagementModel.personalizationViewModel.Templates = menuHelper.BuildTemplateItems().Where(temp => editableTempIds.Contains(temp.Id)).ToList();
                    accountManagementModel.personalizationViewModel.AllowFloorMap = License.HasFloorMapLicense && CurrentPrincipal.IsInRole(VemsRoles.viewfloormap);

                    var apiRet = JsonConvert.DeserializeObject<List<filterModel>>(
                                    ServerApi.GetFilterItems("Locations", null, -1));

                    // Location descriptions are HTML-encoded before they go into the serialized
                    // model, and the ids become string keys.
                    accountManagementModel.favoriteRoomsViewModel.Locations = apiRet.Select(loc => new KeyValuePair<string, string>(loc.Id.ToString(), HttpUtility.HtmlEncode(loc.Description))).ToList();
                }
                accountManagementModel.userInfoViewModel.PhoneIsRequired = EmsParameters.AccountRequirePhone;

                // Check if they are logged in with LDAP
                if (WebUser.Authentication == AuthenticationMethod.DirectoryService)
                {
                    // If they are logged in w/ LDAP, and they are not allowed to update their information, then prevent them from having the option.
                    if (EmsParameters.LdapUpdateUserFromDirectoryServices)
                    {
                        accountManagementModel.EnableDisplayName = false;
                        accountManagementModel.EnableEmailAddress = false;
                        // The chained assignment sets both EnableFax and EnablePhone to false.
                        accountManagementModel.EnableFax = accountManagementModel.EnablePhone = false;
                    }
                }
                else if (WebUser.Authentication == AuthenticationMethod.DynamicLDAPAndStandardVems)
                {
                    accountManagementModel.userInfoViewModel.PasswordIsRequired = false;
                    accountManagementModel.userInfoViewModel.ConfirmPasswordIsRequired = false;
                }

                // Every method other than Standard disables the password field, so
                // DirectoryService and DynamicLDAPAndStandardVems logins both end up here.
                if (WebUser.Authentication != AuthenticationMethod.Standard)
                {
                    accountManagementModel.EnablePassword = false;
                }

                accountManagementModel.EnableOptOutOfEmail = EmsParameters.AllowEmailOptOut;

                // A single call returns every table used below, looked up by name: WebUserData,
                // TimeZones, UserDefinedFields, UserDefinedFieldItems and Delegates. The create
                // path calls it too, with a non-positive id.
                ds = SecurityDatabase.GetAccountManagementForUser(WebUser.UserId);
                dtWebUserData = ds.Tables["WebUserData"];

                // The using block disposes the reader after AutoMapper has copied the rows. Each
                // mapped TimeZone name then passes through Decode.
                using (var reader = ds.Tables["TimeZones"].CreateDataReader())
                {
                    accountManagementModel.TimeZones = AutoMapper.Mapper.DynamicMap<IDataReader, List<TimeZoneModel>>(reader);
                    foreach (var timeZoneModel in accountManagementModel.TimeZones)
                    {
                        timeZoneModel.TimeZone = Decode(timeZoneModel.TimeZone);
                    }
                }

                // User-defined fields load only when WebTemplateId is -1, the same value that
                // sends existing users to the create help above.
                if (WebUser.WebTemplateId == -1)
                {
                    UserDefinedFieldsCollection userDefinedFieldsCollection = new UserDefinedFieldsCollection();
                    userDefinedFieldsCollection.LoadCollectionFromTables(ds.Tables["UserDefinedFields"], ds.Tables["UserDefinedFieldItems"]);

                    accountManagementModel.userInfoViewModel.UserDefinedFields = userDefinedFieldsCollection;
                }

                // Exactly one row is needed. With zero rows, as for a new request, or with several
                // rows, the user fields and delegates keep their model defaults.
                if (dtWebUserData != null && dtWebUserData.Rows.Count == 1)
                {
                    DataTable dtDelegates = ds.Tables["Delegates"];
                    accountManagementModel.delegatesViewModel.Delegates = AutoMapper.Mapper.DynamicMap<IDataReader, List<DelegateModel>>(dtDelegates.CreateDataReader());

                    DataRow row = dtWebUserData.Rows[0];

                    accountManagementModel.userInfoViewModel.EmailAddress = row["EmailAddress"].ToString();
                    accountManagementModel.userInfoViewModel.UserName = row["UserName"].ToString();
                    accountManagementModel.userInfoViewModel.GroupId = Utilities.GetInt(row["GroupId"]);
                    accountManagementModel.userInfoViewModel.ChangeCounter = Utilities.GetInt(row["ChangeCounter"]);
                    accountManagementModel.userInfoViewModel.Fax = row["Fax"].ToString();
                    accountManagementModel.userInfoViewModel.EmailOptOut = Utilities.GetBool(row["EmailOptOut"]);
                    accountManagementModel.userInfoViewModel.Phone = row["Phone"].ToString();
                    accountManagementModel.userInfoViewModel.Note = row["Note"].ToString();
                    accountManagementModel.userInfoViewModel.TimeZoneId = Utilities.GetInt(row["TimeZoneId"]);
                    accountManagementModel.userInfoViewModel.WebUserDatabaseId = Utilities.GetInt(row["WebUserDatabaseId"]);

                    // Add WebUserData GroupId to session.
                    Session["GroupId"] = Utilities.GetInt(row["GroupId"]);
                }
            }

            // Whatever the model holds at this point becomes the JSON the page embeds.
            this.jsonViewModel = JsonConvert.SerializeObject(accountManagementModel);
        }
    }
}
