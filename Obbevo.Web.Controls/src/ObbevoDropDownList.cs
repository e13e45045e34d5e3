using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;
using Obbevo.Core;

namespace Obbevo.Web.Controls
{
    /// <summary>
    /// Extends the <see cref="System.Web.UI.WebControls.DropDownList" /> to attach a specific client ID to the input tag, giving JavaScript a better handle on elements. <br />
    /// Pass an AjaxCall to generate an element onchange that will route to a specified stored procedure. <br />
    /// Adds an option to insert a default item at the beginning of the list.<br />
    /// Example: <br />
    /// &lt;fwef:dropdownlist ID="DropDownListHospital" runat="server" OnClientOnchange="validateHospitalIdSelection();" DataSourceId="AccessControlObjectDataSourceHospitals" DataTextField="Name" DataValueField="HospitalId" IncludeDefaultSelectItem="true" DefaultSelectItemCssClass="WarningText" DefaultSelectItemText="&lt;- Select a Hospital -&gt;" DefaultSelectItemValue="-1" AjaxCall="abstraction.saveHospitalIdInSession" /&gt;
    /// </summary>
    public class ObbevoDropDownList : DropDownList
    {

        private Hashtable _optionGroupings;

        private string _emsDataId;
        public virtual string EmsDataId
        {
            get { return _emsDataId; }
            set { _emsDataId = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.EmsDataId))
            {
                if (this.Page.IsPostBack)
                {
                    this.Attributes.Add("emsDataId", this.EmsDataId);
                }
                else //There is a bug in IE whereby the select onchange event always fires on page load. To prevent this, we have to add the attribute to the collection of expando attributes instead.
                {
                    this.Page.ClientScript.RegisterExpandoAttribute(this.ClientID, "emsDataId", this.EmsDataId);
                }
            }
            base.AddAttributesToRender(writer);
        }

        [Localizable(false)]
        private string _ajaxCall;
        public string AjaxCall
        {
            get
            {
                if (_ajaxCall != null)
                    return _ajaxCall;
                return string.Empty;
            }
            set { _ajaxCall = value; }
        }

        public override string SelectedValue
        {
            get
            {
                //This code checks to see if we have any NULL entries built into the select tag itself
                //The original, based his build the drop down list with dummy entries, but we do not have the luxry.
                //So we recheck the postback
                if (this.Page.IsPostBack && string.IsNullOrEmpty(_valueForHidden))
                {
                    string postbackName = this.ClientID.Replace(this.ClientIDSeparator, '$');
                    string postbackValue = System.Web.HttpContext.Current.Request.Form[postbackName];
                    if (!string.IsNullOrEmpty(postbackValue))
                    {
                        return postbackValue;
                    }
                }

                return base.SelectedValue;
            }
            set
            {
                _valueForHidden = value;
                base.SelectedValue = value;

            }
        }

        public int SelectedValueAsInt
        {
            get
            {
                if (!string.IsNullOrEmpty(this.SelectedValue))
                {
                    return Obbevo.Core.Utilities.GetInt(this.SelectedValue);
                }
                return -1;
            }
            set
            {
                SelectedValue = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        public override void DataBind()
        {
            if ((string.IsNullOrEmpty(this.DataValueField)) && (string.IsNullOrEmpty(this.DataTextField))) //Mar 28 2011: We use introspection to determine what the DataTextField and DataValueField should be, if not specified
            {
                if (this.DataSource is DataTable)
                {
                    DataTable dt = this.DataSource as DataTable;
                    this.DataTextField = dt.Columns[1].ColumnName;
                    this.DataValueField = dt.Columns[0].ColumnName;
                }
                else if ((this.DataSource is Hashtable) || (this.DataSource is SortedList))
                {
                    this.DataTextField = "value";
                    this.DataValueField = "key";
                }
                else if (this.DataSource is DataView)
                {
                    DataView dv = this.DataSource as DataView;
                    this.DataTextField = dv.Table.Columns[1].ColumnName;
                    this.DataValueField = dv.Table.Columns[0].ColumnName;
                }
                else if (this.DataSource is ICollection) //This is fastest, but can't treat generically; Thus, we assume a little here
                {
                    this.DataTextField = "DropDownDisplay";
                    this.DataValueField = "Id";
                }
            }
            _valueForHidden = "";
            base.DataBind();

            if ((this.Items.Count > 0) && (this.IncludeEmptyItem == true))
            {
                this.Items.Insert(0, new ListItem(string.Empty, string.Empty));
            }

        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if ((_optionGroupings == null) || (_optionGroupings.Count == 0))
            {
                base.RenderContents(writer);
                return;
            }

            ListItemCollection items = this.Items;
            string currGroup = null;
            int offset = this.IncludeEmptyItem ? 1 : 0;
            for (int index = 0; index < items.Count; index++)
            {
                String newGroup = this._optionGroupings[index].ToString();

                if (index >= offset)
                {
                    if (!String.IsNullOrEmpty(currGroup) && (currGroup != newGroup))
                    {
                        writer.WriteEndTag("optgroup");
                        writer.WriteLine();
                    }
                    if ((currGroup != newGroup) && (!String.IsNullOrEmpty(newGroup)))
                    {
                        writer.WriteBeginTag("optgroup");
                        writer.WriteAttribute("label", newGroup, true);
                        writer.Write(">");
                        writer.WriteLine();
                    }
                }

                currGroup = newGroup;

                ListItem item1 = items[index];
                writer.WriteBeginTag("option");
                if (item1.Selected)
                {
                    writer.WriteAttribute("selected", "selected");
                }
                writer.WriteAttribute("value", item1.Value, true);
                writer.Write('>');
                HttpUtility.HtmlEncode(item1.Text, writer);
                writer.WriteEndTag("option");
                writer.WriteLine();
            }

            writer.Write("</optgroup>");
        }


        private bool _includeEmptyItem = false;
        public bool IncludeEmptyItem
        {
            get
            {
                return _includeEmptyItem;
            }
            set
            {
                _includeEmptyItem = value;
            }
        }

        protected override void OnDataBinding(System.EventArgs e)
        {
            base.OnDataBinding(e);

            DataTable dt = this.DataSource as DataTable;
            if (dt != null) //Build the cache for optgroups, if available
            {
                if (dt.Columns.Contains("OptGroup"))
                {
                    int offset;
                    if (this.IncludeEmptyItem == true)
                    {
                        _optionGroupings = new Hashtable(dt.Rows.Count + 1);
                        _optionGroupings[0] = "";
                        offset = 1;
                    }
                    else
                    {
                        _optionGroupings = new Hashtable(dt.Rows.Count);
                        offset = 0;
                    }
                    for (int c = 0; c < dt.Rows.Count; c++)
                    {
                        _optionGroupings.Add(c + offset, dt.Rows[c]["OptGroup"]);
                    }
                }
            }
            else
            {
                ICollection c = this.DataSource as ICollection;
                if ((c is IBindableToDropDown) && (((IBindableToDropDown)c).SuppressOptGroups == false)) //This is faster than the dt.Columns.Contains(), even with caching of the column reference
                {
                    IEnumerator e1 = c.GetEnumerator();
                    if (e1.MoveNext() && (e1.Current is IDropDownBindableItem) && c != null)
                    {
                        int offset;
                        if (this.IncludeEmptyItem == true)
                        {
                            _optionGroupings = new Hashtable(c.Count + 1);
                            _optionGroupings[0] = "";
                            offset = 1;
                        }
                        else
                        {
                            _optionGroupings = new Hashtable(c.Count);
                            offset = 0;
                        }
                        int count = 0;
                        e1.Reset(); //No MoveFirst, so need to reset
                        while (e1.MoveNext())
                        {
                            IDropDownBindableItem ddbi = e1.Current as IDropDownBindableItem;
                            _optionGroupings.Add(count + offset, ddbi.OptGroup);
                            count++;
                        }
                    }
                }
            }
        }

        private string _valueForHidden = "";
    }
}
