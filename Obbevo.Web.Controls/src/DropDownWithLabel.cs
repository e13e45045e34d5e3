/*
 * Renders a labelled drop-down list inside a div. The ObbevoDropDownList in _ddl is created with
 * the control, so the pass-through properties (items, selection, empty item, Ajax call) can be set
 * at any time. CreateChildControls builds the label, places the list and adds a required-field
 * validator. Reading DropDown, DataSource or BoxClientId forces CreateChildControls, which reads
 * BoxWidth, AjaxCall, AdditionalChangeEvents, Prompt and the label settings, so those must be set
 * before any of the three is touched. DataBind picks the list's text and value fields from the
 * data source's type before binding the children, and rendering adds required-field markers to the
 * list.
 */
using System;
using System.Data;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Security.Permissions;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Obbevo.Web.Core;
using Obbevo.Core;

namespace Obbevo.Web.Controls
{
    [ToolboxData("<{0}:DropDownWithLabel runat=server></{0}:DropDownWithLabel>")]
    [DefaultEvent("SelectedIndexChanged")]
    public class DropDownWithLabel : CompositeControlWithLabel
    {
        #region Fields(4) 

        /// <summary>
        /// Created with the control rather than in CreateChildControls, so properties that forward
        /// to it keep their values whether or not the child tree exists yet.
        /// </summary>
        private ObbevoDropDownList _ddl = new ObbevoDropDownList();
        private string _dropdownDisplayField;
        /// <summary>
        /// Raw value behind AdditionalChangeEvents; null means none and reads back as an empty
        /// string.
        /// </summary>
        private string _additionalChangeEvents = null;

        #endregion Fields 

        #region Properties(24)

        public bool IncludeEmptyItem
        {
            get
            {
                return _ddl.IncludeEmptyItem;
            }
            set
            {
                _ddl.IncludeEmptyItem = value;
            }
        }


        [Localizable(false)]
        public string AjaxCall
        {
            get
            {
                if (_ddl.AjaxCall != null)
                {
                    return _ddl.AjaxCall;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                _ddl.AjaxCall = value;
            }
        }

        public string EmsDataId
        {
            get
            {
                return _ddl.EmsDataId;
            }
            set
            {
                _ddl.EmsDataId = value;
            }
        }

        /// <summary>
        /// Returns the list's own collection, so items added here go straight onto the drop-down
        /// without building the child tree.
        /// </summary>
        public ListItemCollection Items
        {
            get
            {
                return _ddl.Items;
            }
        }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            // During a callback the markers are written as plain attributes on the list's tag. On
            // other requests isRequired and errorMsg are registered through ClientScript as
            // expando properties for the list's client id, while aria-required stays a plain
            // attribute. When IsRequired is false nothing is added in either case.
            if (Page.IsCallback)
            {
                if (this.IsRequired)
                {
                    _ddl.Attributes.Add("isRequired", "true");
                    _ddl.Attributes.Add("errorMsg", this.ErrorMessage);
                    _ddl.Attributes.Add("aria-required", "true");
                }
            }
            else
            {
                if (this.IsRequired)
                {
                    this.Page.ClientScript.RegisterExpandoAttribute(_ddl.ClientID, "isRequired", "true");
                    this.Page.ClientScript.RegisterExpandoAttribute(_ddl.ClientID, "errorMsg", this.ErrorMessage);
                    _ddl.Attributes.Add("aria-required", "true");
                }
            }
        }

        /// <summary>
        /// Lets outside code run CreateChildControls on demand; once the children exist the call
        /// does nothing.
        /// </summary>
        public void EnsureControls()
        {
            this.EnsureChildControls();
        }

        /// <summary> 
        /// This will be the width of the drop down
        /// </summary>
        [Category("Appearence")]
        [Localizable(false)]
        public virtual int BoxWidth
        {
            get
            {
                // Kept in view state so a width set in markup or code survives postbacks. When
                // unset it falls back to 205, which CreateChildControls assigns to the list's
                // Width as pixels.
                object o = this.ViewState["BoxWidth"];
                if (o != null)
                {
                    return int.Parse(o.ToString(), CultureInfo.InvariantCulture);
                }
                return 205;
            }
            set
            {
                this.ViewState["BoxWidth"] = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary> 
        /// This returns the drop down
        /// </summary>
        public ObbevoDropDownList DropDown
        {
            get
            {
                // Builds the child tree first, so the returned list already has its ID, width,
                // onchange handler and place beside the label.
                EnsureChildControls();
                return _ddl;
            }
        }

        public object DataSource
        {
            get
            {
                // Goes through DropDown, so even reading or setting the data source triggers
                // CreateChildControls.
                return DropDown.DataSource;
            }
            set
            {
                DropDown.DataSource = value;
            }
        }

        public string DropdownDisplayField
        {
            get
            {
                return _dropdownDisplayField;
            }
            set
            {
                _dropdownDisplayField = value;
            }
        }
        /// <summary>
        /// This does not wire up any events.  If you are going to use the controls events you would do it in the ascx
        /// </summary>
        public override void DataBind()
        {

            // DataTable and DataView use column 0 as the value and column 1 as the text unless
            // DropdownDisplayField names the text column. For example, columns (Id, Name, Code)
            // bind value Id and text Name. A one-column source with no display field makes
            // Columns[1] throw. DataView, Hashtable and SortedList are all ICollection, so they
            // must be tested before the ICollection branch. Any other source keeps whatever fields
            // were already set.
            if (DataSource is DataTable)
            {
                DataTable table = DataSource as DataTable;
                if (string.IsNullOrEmpty(DropdownDisplayField))
                {
                    _ddl.DataTextField = table.Columns[1].ColumnName;
                }
                else
                {
                    _ddl.DataTextField = DropdownDisplayField;
                }
                _ddl.DataValueField = table.Columns[0].ColumnName;
            }
            else if (DataSource is Hashtable || DataSource is SortedList)
            {
                // Entries of a Hashtable or SortedList bind their key as the value and their
                // stored value as the text.
                _ddl.DataTextField = "value";
                _ddl.DataValueField = "key";
            }
            else if (DataSource is DataView)
            {
                DataView view = DataSource as DataView;
                if (string.IsNullOrEmpty(DropdownDisplayField))
                {
                    _ddl.DataTextField = view.Table.Columns[1].ColumnName;
                }
                else
                {
                    _ddl.DataTextField = DropdownDisplayField;
                }
                _ddl.DataValueField = view.Table.Columns[0].ColumnName;
            }
            else if (DataSource is ICollection)
            {
                // Any other collection must hold objects that expose DropDownDisplay and Id
                // properties.
                _ddl.DataTextField = "DropDownDisplay";
                _ddl.DataValueField = "Id";
            }

            // Binds the child controls, the drop-down included, with the fields chosen above.
            base.DataBind();
        }

        /// <summary>
        /// This will be the selected value of the drop down
        /// </summary>
        public string SelectedValue
        {
            get
            {
                // Reads and writes the list directly without EnsureChildControls, so setting it
                // does not build the child tree.
                return _ddl.SelectedValue;
            }
            set
            {
                _ddl.SelectedValue = value;
            }
        }

        /// <summary> 
        /// This will be the selected value of the drop down as an int
        /// </summary>
        public int SelectedValueAsInt
        {
            get
            {
                return _ddl.SelectedValueAsInt;
            }
            set
            {
                _ddl.SelectedValueAsInt = value;
            }
        }

        public string BoxClientId
        {
            get
            {
                // Goes through DropDown, so reading the client id builds the child tree first.
                return DropDown.ClientID;
            }
        }

        private string onchangeAttribute
        {
            get
            {
                // Joins AjaxCall and AdditionalChangeEvents with no separator. For example,
                // AjaxCall "a();" and AdditionalChangeEvents "b();" give "a();b()", because
                // AdditionalChangeEvents drops its trailing semicolon. When both are empty the
                // result is empty, and CreateChildControls then adds no onchange attribute.
                string local_onchange = "";

                if (!string.IsNullOrEmpty(AjaxCall))
                {
                    local_onchange += AjaxCall;
                }

                if (!string.IsNullOrEmpty(AdditionalChangeEvents))
                {
                    local_onchange += AdditionalChangeEvents;
                }

                return local_onchange;
            }
        }

        

        /// <summary> 
        /// This will give you the client id of this control and the drop down
        /// </summary>
        [Localizable(false)]
        public string FinalClientId
        {
            get
            {
                // Joins this control's client id and the list's client id with an underscore. It
                // does not call EnsureChildControls first.
                return this.ClientID + "_" + _ddl.ClientID;
            }
        }

        public event EventHandler SelectedIndexChanged
        {
            add
            {
                // Subscribing turns on AutoPostBack so that a change posts back and raises the
                // event; removing a handler leaves AutoPostBack on.
                _ddl.SelectedIndexChanged += value;
                _ddl.AutoPostBack = true;
            }
            remove
            {
                _ddl.SelectedIndexChanged -= value;
            }
        }

        protected override void CreateChildControls()
        {
            // The fixed ID "ddl" only has to be unique inside this control's naming scope. The
            // required validator targets the list by this ID.
            this._ddl.ID = "ddl";
            this._ddl.CssClass = "float";
            // BoxWidth is copied here once, so changing it after the children exist does not alter
            // the list.
            this._ddl.Width = this.BoxWidth;

            if (!string.IsNullOrEmpty(onchangeAttribute))
            {

                this._ddl.Attributes.Add("onchange", onchangeAttribute);
            }
            HtmlGenericControl hc = new HtmlGenericControl("label");
            string css = Utilities.buildCss(LabelColorClass, LabelSizeClass);
            if (!string.IsNullOrEmpty(css))
            {
                hc.Attributes.Add("class", css);
            }
            // The drop-down's ID, not FinalClientId: Mono keeps a ClientID read before the drop-down
            // joins the tree ("ddl"), which would give every such drop-down on a page the same id.
            hc.Attributes.Add("for", this.ClientID + "_" + _ddl.ID);
            // Replaces Prompt with its formatted form, using values looked up from the page's
            // ParameterObject. The page must be a BasePage for the cast to succeed, and design
            // mode keeps the raw prompt.
            if (!string.IsNullOrEmpty(ParameterKeys) && !DesignMode)
            {
                Prompt = Obbevo.Core.Utilities.SafeStringFormat(Prompt, Utilities.buildParametersFromKeys(ParameterKeys, ((BasePage)this.Page).ParameterObject));
            }
            if (this.AccessKey.Length > 0)
            {
                hc.Attributes.Add("accesskey", this.AccessKey);
                // AccessKey is used as a case-insensitive regular expression, and only its first
                // match in Prompt is replaced by a span holding the key. For example, Prompt
                // "Name" with key "n" becomes <span class="ak">n</span>ame. The result is set as
                // HTML, not encoded.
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
            // TopLeft wraps the list in a div with class clear, while AsRow and any other value
            // add the list directly after the label. In both layouts inline help follows the list
            // only when InlineHelpText is set.
            switch (this.DisplayLabelAs)
            {
                case DisplayLabelOptions.TopLeft:
                    Panel cpnl = new Panel();
                    cpnl.CssClass = "clear";
                    cpnl.Controls.Add(_ddl);
                    this.Controls.Add(cpnl);

                    if (!string.IsNullOrEmpty(InlineHelpText))
                    {
                        this.Controls.Add(this.InlineHelpControl);
                    }
                    break;
                default:
                case DisplayLabelOptions.AsRow:
                    this.Controls.Add(_ddl);
                    if (!string.IsNullOrEmpty(InlineHelpText))
                    {
                        this.Controls.Add(this.InlineHelpControl);
                    }
                    break;

            }

            // Added after the list, and it refers to the list by its ID "ddl" within this control.
            if (IsRequired)
                Utilities.AddRequiredValidator(Controls, this.ErrorMessage, _ddl.ID);

            base.CreateChildControls();
        }

        [Localizable(false)]
        public string AdditionalChangeEvents
        {
            get
            {
                // Strips one trailing semicolon so the text can be appended in onchangeAttribute.
                // For example, "doA();" reads back as "doA()" and "doA();;" as "doA();".
                if (_additionalChangeEvents == null)
                    return string.Empty;

                if (_additionalChangeEvents.EndsWith(";"))
                    return _additionalChangeEvents.Substring(0, _additionalChangeEvents.Length - 1);
                else
                    return _additionalChangeEvents;
            }
            set
            {
                _additionalChangeEvents = value;
            }
        }

        #endregion Properties 

    }
}
