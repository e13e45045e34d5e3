/*
 * Lets an administrator edit a web text item, identified by a lookup key, parent id and parent
 * type, in an HTML editor, one culture at a time. The first load fills the culture list and the
 * current text and records the referring page. Changing the culture reloads that culture's text,
 * and saving writes the editor's HTML for the selected culture. The key and parent values are
 * re-read from the query string on every request, so each handler works on the same item.
 */
using System;
using System.Data;
using System.Threading;
using System.Web.UI.WebControls;
using Obbevo.Ems.WebText;
using Obbevo.Providers.ServiceOrders;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using CheckBox = System.Web.UI.WebControls.CheckBox;
using DropDownList = System.Web.UI.WebControls.DropDownList;
using ListItem = System.Web.UI.WebControls.ListItem;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class EditWebText : BasePage
    {
        private string _lookupKey;
        private int _parentId = -1;
        private int _parentTypeId;

        protected System.Web.UI.WebControls.Literal ResDetails;
        protected System.Web.UI.WebControls.Literal HelpTextKey;
        protected System.Web.UI.WebControls.Label CultureLabel;
        protected DropDownList CultureSettings;
        protected DevExpress.Web.ASPxHtmlEditor.ASPxHtmlEditor Editor1;
        protected System.Web.UI.WebControls.Button SaveButton;
        protected System.Web.UI.WebControls.Button BackToPage;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the admin role is added to the allowed roles.
            AllowedRoles.Add(VemsRoles.admin);

            Master.SuppressHelpText();
            // The message is cleared on each request, so a save's success message shows only on
            // the response to that save.
            Master.OutMessage = "";

            var queryString = Utilities.DecryptedQueryString;
            _lookupKey = GetItemFromQueryString("LookupKey", queryString, true);
            GetItemFromQueryString(ref _parentId, "ParentId", queryString, true);
            GetItemFromQueryString(ref _parentTypeId, "ParentType", queryString, true);

            if (!Page.IsPostBack)
            {
                // The referrer is captured only on the first load, since a postback's referrer
                // would be this page itself; ViewState keeps it across postbacks.
                ViewState["Referrer"] = Request.ServerVariables["HTTP_REFERER"];
                // The first load passes 0 and false for the culture arguments, whereas a culture
                // change passes the selected id and true.
                DataSet dataSet = EmsTextDatabase.EditWebTextLoadData(_lookupKey, _parentId, (ParentTypes) _parentTypeId, Thread.CurrentThread.CurrentCulture.Name, 0, false);

                CultureSettings.DataSource = dataSet.Tables["Cultures"];
                CultureSettings.DataValueField = "Id";
                CultureSettings.DataTextField = "Description";
                CultureSettings.DataBind();


                // The editor and key label are filled only when exactly one item row comes back;
                // SafeSetDropDown then selects the item's culture.
                if (dataSet.Tables["WebTextItem"].Rows.Count == 1)
                {
                    DataRow row = dataSet.Tables["WebTextItem"].Rows[0];
                    Editor1.Html = row["Text"].ToString();
                    HelpTextKey.Text = row["Description"].ToString();
                    SafeSetDropDown(row["TranslationId"].ToString(), CultureSettings);
                }
            }
        }

        protected void CultureSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataSet data = EmsTextDatabase.EditWebTextLoadData(_lookupKey, _parentId, (ParentTypes) _parentTypeId,
                Thread.CurrentThread.CurrentCulture.Name, Obbevo.Core.Utilities.GetInt(CultureSettings.SelectedValue), true);

            if (data.Tables["WebTextItem"].Rows.Count == 1)
            {
                DataRow row = data.Tables["WebTextItem"].Rows[0];
                Editor1.Html = row["Text"].ToString();
            }
            else
            {
                // The editor is cleared so that the previous culture's text does not stay when the
                // new one has no item.
                Editor1.Html = "";
            }
        }

        protected void SaveButton_Click(object sender, EventArgs e)
        {
            EmsTextDatabase.EditWebTextSave(_lookupKey, _parentId, (ParentTypes) _parentTypeId,
                Obbevo.Core.Utilities.GetInt(CultureSettings.SelectedValue), Editor1.Html, WebUser.AuditName);
            // WebTextCollection's list is cleared after the write.
            WebTextCollection.ClearList();
            Master.OutMessage = Resources.ScreenText.UpdateSuccessful;
        }

        protected void BackToPage_Click(object sender, EventArgs e)
        {
            // With no recorded referrer, the user goes to Default.aspx.
            if (ViewState["Referrer"] == null)
            {
                Obbevo.Web.Core.Utilities.RedirectUser("Default.aspx");
            }
            else
            {
                Response.Redirect(ViewState["Referrer"].ToString());
            }
        }

        public BaseMasterPage Master
        {
            get { return (BaseMasterPage) base.Master; }
        }
    }
}
