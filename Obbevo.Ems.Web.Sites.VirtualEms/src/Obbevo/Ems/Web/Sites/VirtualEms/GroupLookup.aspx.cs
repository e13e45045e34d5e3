/*
 * Popup in which a signed-in web user manages the groups they may book for under a process
 * template. Page_Load sends visitors without a positive user id to login and reads
 * ProcessTemplateId from the encrypted query string. On a first load, it binds the groups already
 * granted and the groups available to add. Client callbacks add or remove a group, each returning
 * the rebound granted list as HTML, or search the available groups by text and return that list.
 * The effective template is taken from a Reservation held in session when there is one, and
 * otherwise from the query string.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Collections.Specialized;
    using System.Data;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using Categories;
    using Core;
    using Ems.Categories;
    using Ems.Configuration;
    using Obbevo.Ems.Reservations;
    using BaseMasterPage = Obbevo.Web.Core.BaseMasterPage;
    using Utilities = Obbevo.Web.Core.Utilities;
    using Obbevo.Web.Text;
    using Resources;
    using Security;
    using Ems.Web.Sites.VirtualEms.Groups;
    using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
    using Personalization;
    using Ems.Web.Sites.VirtualEms.Security;

    public partial class GroupLookup : BasePage, ICallbackEventHandler, IPopupWindow
    {
        #region on our page

        protected void Page_Load(object sender, EventArgs e)
        {
            //this pages cannot secured by standard roles
            //it is defacto secured by the requirement of the user having an associated group
            //and being in the userGroups template for this webuser
            if (WebUser.UserId <= 0)
            {
                Utilities.RedirectUser(LoginUrl);
                return;
            }

            //reset these: this page can be loaded with reservation session vars in place, but the processtemplateid in the qs
            NameValueCollection qs = Utilities.DecryptedQueryString;
            // The template id is read on every request, callbacks included, so the handlers have
            // it too. The field keeps its -1 default unless the helper sets it.
            GetItemFromQueryString(ref _processTemplateId, "ProcessTemplateId", qs, false);

            if (!Page.IsPostBack)
            {
                Page.Title = String.Format(CultureInfo.CurrentCulture, ScreenText.LookupTitle, EmsParameters.GroupTitleSingular);

                // Help is tied to the rules template cached in session under "RulesTemplate" plus
                // the id, for example RulesTemplate12; without it, the generic help key is used.
                if (Session["RulesTemplate" + _processTemplateId] != null)
                {
                    var rulesTemplate = (MakeReservationProcessTemplate)Session["RulesTemplate" + _processTemplateId];

                    Master.SetDefaultHelpParentValues("VemsManageUserGroupsHelp", ParentTypes.WebTemplate, rulesTemplate.Id);
                }
                else
                {
                    SetDefaultHelpLookupKey("VemsManageUserGroupsHelp");
                }

                // Uses the processTemplateId property rather than the field, so the template of a
                // Reservation in session takes precedence over the query string.
                GroupsAlreadyHaveAccessTo.DataSource = GroupsDatabase.GetGroupsWebUserCanBookFor(processTemplateId);
                GroupsAlreadyHaveAccessTo.DataBind();
                
                bindMatchingGroups(String.Empty);
            }
        }

        /// <summary>
        /// Returns the RulesTemplate id of the Reservation in session when one is present, and
        /// otherwise the id read from the query string.
        /// </summary>
        private int processTemplateId
        {
            get
            {
                if (Session["Reservation"] != null)
                {
                    return ((Reservation)Session["Reservation"]).RulesTemplate.Id;
                }
                return _processTemplateId;
            }
        }


        #endregion

        #region callback world

        /// <summary>
        /// Raises the callback event.
        /// </summary>
        /// <param name="eventArgument">The event argument.</param>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            base.RaiseCallbackEvent(eventArgument);
            if (ProcessCallback)
            {
                try
                {
                    // ReSharper disable StringLiteralTypo
                    // ReSharper disable InconsistentNaming
                    string router = _callbackParameters["router"].ToString();
                    switch (router)
                    // ReSharper restore InconsistentNaming
                    // ReSharper restore StringLiteralTypo
                    {
                        case "addGroup":
                            // Adding and removing both answer with the updated granted list that
                            // the database call returns, which setUserGroups renders into
                            // _callbackResult.
                            DataTable dtu = GroupsDatabase.AddGroupToUser(Obbevo.Core.Utilities.GetInt(_callbackParameters["groupId"]), processTemplateId);
                            setUserGroups(dtu);
                            break;
                        case "removeGroup":
                            DataTable dtu2 = GroupsDatabase.RemoveGroupToUser(Obbevo.Core.Utilities.GetInt(_callbackParameters["groupId"]), processTemplateId);
                            setUserGroups(dtu2);
                            break;
                        case "getGroupsContaining":
                            // The search text is read from the parameter keyed by the searchText
                            // control's EmsDataId, and the rendered AvailableGroups grid is
                            // returned as availableGroupsHtml.
                            bindMatchingGroups(_callbackParameters[searchText.EmsDataId].ToString());
                            _callbackResult = "{" + Obbevo.Web.Core.Utilities.JsonString("availableGroupsHtml") + ":" +
                                 Utilities.JsonString(RenderContentsOfControl(AvailableGroups)) + "}";
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }

        private void bindMatchingGroups(string searchString)
        {
            DataTable dt = GroupsDatabase.GetGroupsAvailableToAddForWebUser(searchString);
            // The caption reports how many rows came back; for example, 25 rows puts 25 into
            // TopXGroupsMatchingYourSearch together with the plural group title.
            AvailableGroups.Caption = String.Format(CultureInfo.CurrentCulture, ScreenText.TopXGroupsMatchingYourSearch, dt.Rows.Count, EmsParameters.GroupTitlePlural);
            AvailableGroups.DataSource = dt;
            AvailableGroups.DataBind();
        }
        private void setUserGroups(DataTable dt)
        {
            GroupsAlreadyHaveAccessTo.DataSource = dt;
            GroupsAlreadyHaveAccessTo.DataBind();

            // Both the name and the rendered grid pass through JsonString, so the HTML arrives as
            // one escaped JSON string.
            _callbackResult = "{" + Utilities.JsonString("groupsOnUserHtml") + ":" +
                    Utilities.JsonString(RenderContentsOfControl(GroupsAlreadyHaveAccessTo)) + "}";
        }

        #endregion        

        /// <summary>
        /// Stays -1 until Page_Load reads ProcessTemplateId; processTemplateId falls back to this
        /// value when no Reservation is in session.
        /// </summary>
        private int _processTemplateId = -1;
        #region accessors

        /// <summary>
        /// Gets the master.
        /// </summary>
        /// <value>The master.</value>
        public new BaseMasterPage Master
        {
            get
            {
                // Returns the base master cast to BaseMasterPage; the cast throws under a master
                // of another type.
                return (BaseMasterPage)base.Master;
            }
        }
        #endregion
    }
}
