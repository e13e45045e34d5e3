/*
 * Renders a labelled list box inside a div with class row. The ListBox in _listbox exists from
 * construction, so its width, height, data fields and data source can be set at any time.
 * CreateChildControls adds a label whose prompt may be formatted from parameter keys, places the
 * list box after it and adds a required-field validator. DataBind fills in the text and value
 * fields for a DataTable before binding the children. Rendering adds the required and
 * error-message markers to the list box.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Data;
using Obbevo.Web.Core;

namespace Obbevo.Web.Controls
{
    /// <summary> 
    /// This is a list box with a label and uses tableless css for layout.  This provides the ability 
    /// to format the string after databinding 
    /// </summary>
    [ToolboxData("<{0}:ListBoxWithLabel runat=server></{0}:ListBoxWithLabel>")]
    public class ListBoxWithLabel : CompositeControlWithLabel
    {

        private ListBox _listbox = new ListBox();

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            // On the first request, isRequired and errorMsg go out as client-script expandos and
            // aria-required as an attribute; on postbacks all of them are plain attributes on the
            // list box. errorMsg is added whether or not IsRequired is set.
            if (!Page.IsPostBack)
            {
                if (this.IsRequired)
                {
                    this.Page.ClientScript.RegisterExpandoAttribute(_listbox.ClientID, "isRequired", "true");
                    _listbox.Attributes.Add("aria-required", "true");
                }
                this.Page.ClientScript.RegisterExpandoAttribute(_listbox.ClientID, "errorMsg", this.ErrorMessage);
            }
            else
            {
                if (this.IsRequired)
                {
                    _listbox.Attributes.Add("isRequired", "true");
                    _listbox.Attributes.Add("aria-required", "true");
                }
                _listbox.Attributes.Add("errorMsg", this.ErrorMessage);
            }
        }

        #region Properties(7) 

        /// <summary> 
        /// What javascript would you like to call on the client for an ajax call
        /// </summary>
        [Localizable(false)]
        public string AjaxCall
        {
            get
            {
                // Kept in view state so it survives postbacks; an unset value reads as an empty
                // string.
                string _ajaxCall = (string)this.ViewState["AjaxCall"];
                if (_ajaxCall != null)
                {
                    return _ajaxCall;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                this.ViewState["AjaxCall"] = value;
            }
        }

        /// <summary> 
        /// This will be the width of the list box
        /// </summary>
        [Category("Appearence")]
        [Description("This will be the width of the list box")]
        [Localizable(false)]
        public virtual Unit BoxWidth
        {
            get
            {
                // Forwards straight to the list box, so the value is held by the child control
                // rather than in this control's view state.
                return _listbox.Width;
            }
            set
            {
                _listbox.Width = value;
            }
        }

        /// <summary> 
        /// This will be the height of the list box
        /// </summary>
        [Category("Appearence")]
        [Description("This will be the height of the text box")]
        [Localizable(false)]
        public virtual Unit BoxHeight
        {
            get
            {
                return _listbox.Height;
            }
            set
            {
                _listbox.Height = value;
            }
        }

        public string DataTextField
        {
            get
            {
                return _listbox.DataTextField;
            }
            set
            {
                _listbox.DataTextField = value;
            }
        }

        public string DataValueField
        {
            get
            {
                return _listbox.DataValueField;
            }
            set
            {
                _listbox.DataValueField = value;
            }
        }
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }
        public object DataSource
        {
            get
            {
                return _listbox.DataSource;
            }
            set
            {
                _listbox.DataSource = value;
            }
        }

        public override void DataBind()
        {
            // Only a DataTable source with no DataValueField is changed: column 1 becomes the text
            // and column 0 the value. For example, columns (Code, Label) bind text Label and value
            // Code. A one-column table makes Columns[1] throw. If DataValueField is set, both
            // fields stay as given, even an empty DataTextField.
            if (DataSource is DataTable)
            {
                if (string.IsNullOrEmpty(DataValueField))
                {
                    DataTable table = DataSource as DataTable;
                    _listbox.DataTextField = table.Columns[1].ColumnName;
                    _listbox.DataValueField = table.Columns[0].ColumnName;
                }
            }

            // Binds the children, the list box included, with the fields in place.
            base.DataBind();
        }


        /// <summary> 
        /// This returns the client id of the list box
        /// </summary>
        public string BoxClientId
        {
            get
            {
                // Builds the child tree so the list box has its ID "ddl" and sits inside this
                // control before its client id is read.
                this.EnsureChildControls();
                return _listbox.ClientID;
            }
        }

        #endregion Properties 

        #region methods 

        #region Methods(2) 

        protected override void CreateChildControls()
        {
            // ID "ddl" names the list box within this control, and the required validator refers
            // to it by that ID.
            this._listbox.ID = "ddl";
            this._listbox.CssClass = "float";
            // The row class is set on this control itself, replacing any CssClass given in markup.
            this.CssClass = "row";

            HtmlGenericControl hc = new HtmlGenericControl("label");
            string css = Utilities.buildCss(LabelColorClass,LabelSizeClass);
            if (!string.IsNullOrEmpty(css))
            {
                hc.Attributes.Add("class", css);
            }
            // Built from this control's client id and the list box's client id, which is read
            // before the list box is added to the control tree.
            string displayHolder = this.ClientID + "_" + _listbox.ClientID;

            hc.Attributes.Add("for", displayHolder);
            // Formats Prompt in place with values from the page's ParameterObject; the page must
            // be a BasePage for the cast to succeed.
            if (!string.IsNullOrEmpty(ParameterKeys))
            {
                Prompt = Obbevo.Core.Utilities.SafeStringFormat(Prompt, Utilities.buildParametersFromKeys(ParameterKeys, ((BasePage)this.Page).ParameterObject));
            }
            if (this.AccessKey.Length > 0)
            {
                hc.Attributes.Add("accesskey", this.AccessKey);
                // The access key acts as a case-insensitive pattern: its first match in Prompt is
                // replaced by a span with class ak holding the key, and the result is set as HTML.
                // For example, Prompt "Codes" with key "d" becomes Co<span class="ak">d</span>es,
                // followed by a colon when IncludeColon is set.
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(this.AccessKey, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string replace = re.Replace(Prompt, "<span class=\"ak\">" + this.AccessKey + "</span>", 1);
                hc.InnerHtml = IncludeColon ? replace + ":" : replace;
            }
            else
            {

                hc.InnerHtml = IncludeColon ? Prompt + ":" : Prompt;
            }

            Utilities.AddRequiredLabel(hc.Controls, this.IsRequired);

            this.Controls.Add(hc);
            if (DisplayLabelAs == DisplayLabelOptions.TopLeft)
            { //if it is a top left we need to close out the label with a clear div
                Panel cpnl = new Panel();
                cpnl.CssClass = "clear";
                cpnl.Controls.Add(_listbox);
                this.Controls.Add(cpnl);
            }
            else
            {
                // Any layout other than TopLeft places the list box directly after the label.
                this.Controls.Add(_listbox);
            }

            // The validator is added after the list box and targets it by its ID.
            if (IsRequired)
                Utilities.AddRequiredValidator(Controls, this.ErrorMessage, _listbox.ID);

            base.CreateChildControls();
        }

        #endregion Methods 

        #endregion methods 
    }
}
