/*
 * Extends GridView with row click and double-click scripts that carry an encrypted query string of
 * each row's key values, an optional generated checkbox column, and header sort links. It also
 * adds placeholder formatting for headers, caption and empty text, and group header rows. OnLoad
 * registers the client scripts, CreateColumns adds the checkbox field, and the DataSource setter
 * sorts a DataView by group and sort column. OnRowDataBound rewrites header cells through setSort
 * and adds row attributes, OnPreRender writes the sort and group state into hidden fields, and
 * Render inserts group rows. CheckBoxColumnIndex and AutoGenerateCheckBoxColumn are shared by
 * these steps, because the generated checkbox field shifts header cells and row cells against the
 * Columns collection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Obbevo.Web.Controls
{
    public class ObbevoGridView : GridView
    {
        #region Private Data

        /// <summary>
        /// Placeholders: {0} is the header checkbox id and name, {1} is either a checked attribute
        /// or empty, and {2} is the grid ClientID handed to the client checkAll function.
        /// </summary>
        private const string CHECKBOX_COLUMN_HEADER_TEMPLATE = "<input type=\"checkbox\" hidefocus=\"true\" id=\"{0}\" name=\"{0}\" {1} onclick=\"Obbevo.Grid.checkAll(this, '{2}')\">";
        /// <summary>
        /// For a grid whose ClientID is "Grid1" this gives "Grid1_HeaderButton", the form field
        /// that AddCheckBoxColumn looks up to keep the header box checked.
        /// </summary>
        private const string CHECKBOX_COLUMN_HEADER_ID = "{0}_HeaderButton";

        #endregion

        #region Private Methods

        /// <summary>
        /// Header rows get their column texts formatted and their cells rewritten as sort links.
        /// Data rows bound from a DataRowView get mouse, click and double-click attributes whose
        /// script arguments are the encrypted key values of that row.
        /// </summary>
        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);

            var secureQueryString = new Obbevo.Web.Core.SecureQueryString();
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    if (!string.IsNullOrEmpty(ParameterKeys))
                    {
                        // In design mode a single empty argument stands in, so {0} placeholders
                        // format to empty text. The formatted result overwrites each column's
                        // HeaderText.
                        object[] parameters = DesignMode ? new object[] { string.Empty } : Utilities.buildParametersFromKeys(ColumnParameterKeys, this);
                        foreach (DataControlField column in this.Columns)
                        {
                            column.HeaderText = string.Format(CultureInfo.CurrentCulture, column.HeaderText, parameters);
                        }
                    }

                    // Call the sort so that the headers are corrected.
                    setSort(e.Row.Cells, ID);

                    break;

                case DataControlRowType.DataRow:
                    if (RegisterMouseEvents)
                    {
                        e.Row.Attributes.Add("onmouseover", "setRowColorOn(this)");
                        e.Row.Attributes.Add("onmouseout", "setRowColorOff(this);");
                    }

                    // Only DataRowView items get key-based handlers; rows bound to other item
                    // types keep only the mouse handlers.
                    if (e.Row.DataItem is DataRowView dataRowView)
                    {
                      if (dataRowView != null)
                      {
                        secureQueryString.Clear();
                        var keys = this.DataKeyNames;
                        var sb = new StringBuilder();
                        // Each name in DataKeyNames goes into the query string and into an id
                        // suffix. Keys Id=5 and Code=A give the suffix "_5_A".
                        for (var keyIndex = 0; keyIndex < keys.Length; keyIndex++)
                        {
                          secureQueryString[keys[keyIndex]] = dataRowView[keys[keyIndex]].ToString();

                          sb.AppendFormat("_{0}", dataRowView[keys[keyIndex]]);
                        }

                        // SuppressOnclick removes only the single-click handlers; the double-click
                        // handler below is still added.
                        if (!SuppressOnclick)
                        {
                          if (AutoGenerateCheckBoxColumn)
                          {
                            // The optional "Selected" column presets the checkbox and paints the
                            // row with SelectedColor when true.
                            if (dataRowView.Row.Table.Columns.Contains("Selected"))
                            {
                              var isSelected = Obbevo.Core.Utilities.GetBool(dataRowView["Selected"]);
                              // Expects the first control of the checkbox cell to be a CheckBox;
                              // any other control type makes the cast throw.
                              var checkBox = ((CheckBox)e.Row.Cells[CheckBoxColumnIndex].Controls[0]);
                              checkBox.Checked = isSelected;
                              if (isSelected)
                              { e.Row.BackColor = SelectedColor; }
                            }
                            // The ID is set before ClientID is read so the client id carries the
                            // key suffix. The row id "row" plus that id lets the client script
                            // pair a row with its checkbox.
                            e.Row.Cells[CheckBoxColumnIndex].Controls[0].ID = sb.ToString();
                            var clientId = e.Row.Cells[CheckBoxColumnIndex].Controls[0].ClientID;
                            e.Row.Attributes.Add("id", "row" + clientId);
                            e.Row.Attributes.Add("onclick",
                            "selectRowForMultiple(this, '" + secureQueryString.EncryptedString + "', '" + clientId + "', event); ");

                          }
                          else
                          {
                            e.Row.Attributes.Add("onclick", "selectRow(this, '" + secureQueryString.EncryptedString + "'); ");
                          }
                        }

                        //This code disables double click if the RecordState of the grid row is Delete
                        if (!String.IsNullOrEmpty(DoubleclickCall))
                        {
                          // Without a RecordState column every row gets the double-click handler;
                          // with one, only rows whose state is not 3.
                          var dataView = dataRowView.DataView;
                          if (dataView.Table.Columns.Contains("RecordState"))
                          {
                            if (Obbevo.Core.Utilities.GetInt(dataRowView["RecordState"]) != 3)
                            //RecordState 3 = Delete
                            {
                              // DoubleclickCall is a format string whose {0} receives the
                              // encrypted keys, formatted with the invariant culture.
                              e.Row.Attributes.Add("ondblclick",
                                                   String.Format(CultureInfo.InvariantCulture, DoubleclickCall,
                                                                 secureQueryString.EncryptedString));
                            }
                          }
                          else
                          {
                            e.Row.Attributes.Add("ondblclick",
                                                 String.Format(CultureInfo.InvariantCulture, DoubleclickCall,
                                                               secureQueryString.EncryptedString));
                          }
                        }
                      }
                      // Leaves the switch for DataRowView rows; other rows reach the break below.
                      break;
                    }

                    break;
            }
        }

        #endregion //Private Methods

        #region Properties

        /// <summary>
        /// Held in a plain auto-property, not in view state, so it must be set on every request.
        /// </summary>
        public bool RegisterMouseEvents { get; set; }

        public Color SelectedColor { get; set; }

        #endregion //Properties

        #region AutoGenerateCheckBoxColumn support

        /// <summary>
        /// Base column generation runs first; the checkbox field is then added to that result only
        /// when AutoGenerateCheckBoxColumn is on.
        /// </summary>
        protected override ICollection CreateColumns(PagedDataSource dataSource, bool useDataSource)
        {
            var list = base.CreateColumns(dataSource, useDataSource);

            if (!AutoGenerateCheckBoxColumn)
            { return list; }
            return AddCheckBoxColumn(list);
        }

        [Category("Behavior")]
        [Description("Indicates the 0-based position of the checkbox column")]
        [DefaultValue(0)]
        public int CheckBoxColumnIndex
        {
            // Defaults to 0 when never set, and the setter stores negative values as 0.
            get
            {
                var val = ViewState["CheckBoxColumnIndex"];
                if (val == null)
                    return 0;
                else
                    return (int)val;
            }
            set { ViewState["CheckBoxColumnIndex"] = (value < 0 ? 0 : value); }
        }

        [Category("Behavior")]
        [Description("Whether a checkbox column is generated automatically at runtime")]
        [DefaultValue(false)]
        public bool AutoGenerateCheckBoxColumn
        {
            get
            {
                var val = ViewState["AutoGenerateCheckBoxColumn"];
                if (val == null)
                    return false;
                else
                    return (bool)val;
            }
            set { ViewState["AutoGenerateCheckBoxColumn"] = value; }
        }

        /// <summary>
        /// Copies the generated columns into a new list and adds a read-only InputCheckBoxField
        /// whose header is raw checkbox HTML with a checkAll handler.
        /// </summary>
        protected virtual ArrayList AddCheckBoxColumn(ICollection columnList)
        {
            ArrayList list = new ArrayList(columnList);

            var val = string.Empty;

            // Persist the check all checkbox the across postbacks.
            var checkboxId = string.Format(CultureInfo.InvariantCulture, CHECKBOX_COLUMN_HEADER_ID, ClientID);
            // A checkbox is posted only when checked, so a non-null request value means the header
            // box was checked on the last post.
            if (!DesignMode && Page.Request[checkboxId] != null)
            { val = "checked=\"checked\""; }

            InputCheckBoxField h = new InputCheckBoxField();
            h.HeaderText = string.Format(CultureInfo.InvariantCulture, 
                CHECKBOX_COLUMN_HEADER_TEMPLATE, checkboxId, val, ClientID);
            h.ReadOnly = true;

            // An index past the end appends the field and stores the real position. Index 5 with 3
            // columns appends at 3 and sets the index to 3, while an index equal to the count
            // inserts at the end unchanged.
            if (CheckBoxColumnIndex > list.Count)
            {
                list.Add(h);
                CheckBoxColumnIndex = list.Count - 1;
            }
            else
            { list.Insert(CheckBoxColumnIndex, h); }

            return list;
        }

        #endregion //AutoGenerateCheckBoxColumn support

        #region PassToSort support 

        public string PassToSort { get; set; }

        /// <summary>
        /// Rewrites header cells, skipping the checkbox header, whose text starts with "&lt;input".
        /// Once past the checkbox column, a cell index is shifted by -1 because Columns does not
        /// hold the generated field. With the checkbox at 2, cells 0 and 1 map to Columns[0] and
        /// [1], and cell 3 maps to Columns[2].
        /// </summary>
        private void setSort(TableCellCollection tcc, string gridName)
        {
            if (AllowSorting)
            {
                string sortImgAsc;
                // A configured sort image is used only if its file exists under the mapped server
                // path; otherwise the embedded resource URL is used.
                if (File.Exists(HttpContext.Current.Server.MapPath(Core.Utilities.SortImageAscending)))
                { sortImgAsc = Core.Utilities.SortImageAscending; }
                else
                { sortImgAsc = Page.ClientScript.GetWebResourceUrl(typeof(ObbevoGridView), "Obbevo.Web.Controls.EmbeddedResources.SortAsc.gif"); }

                string sortImgDesc;
                if (File.Exists(HttpContext.Current.Server.MapPath(Core.Utilities.SortImageDescending)))
                { sortImgDesc = Core.Utilities.SortImageDescending; }
                else
                { sortImgDesc = Page.ClientScript.GetWebResourceUrl(typeof(ObbevoGridView), "Obbevo.Web.Controls.EmbeddedResources.SortDesc.gif"); }

                const string innerTemplate = "&nbsp;<img src='{0}' alt='{1}' {2} />";
                // "{0}" is passed as an argument so the result keeps a {0} placeholder for the
                // visibility attribute, e.g. "&nbsp;<img src='a.gif' alt='Sorted Ascending' {0}
                // />".
                var ascTemplate = String.Format(innerTemplate, sortImgAsc, HttpUtility.HtmlEncode(SortAscAltText), "{0}");
                var descTemplate = String.Format(innerTemplate, sortImgDesc, HttpUtility.HtmlEncode(SortDescAltText), "{0}");

                var colOffset = 0;
                for (var i = 0; i < tcc.Count; i++)
                {
                    TableCell tc = tcc[i];
                    if (!tc.Text.StartsWith("<input"))
                    {
                        if (i > CheckBoxColumnIndex && AutoGenerateCheckBoxColumn)
                        { colOffset = -1; }

                        DataControlField dcf;
                        if (i > 0)
                        { dcf = Columns[i + colOffset]; }
                        else
                        { dcf = Columns[i]; }

                        var html = dcf.HeaderText;

                        // Every sortable header gets an image, hidden unless the column's
                        // SortExpression equals CurrentSortColumn ignoring case.
                        var imgVisibility = "style=\"visibility:hidden\"";
                        if (string.Compare(CurrentSortColumn, dcf.SortExpression, StringComparison.OrdinalIgnoreCase) == 0)
                        { imgVisibility = ""; }

                        // Adjust the visibility of the sort image.  Hide all but the column we are currently sorted by.
                        string sortImageTemplate;
                        // An empty direction or "ASC" picks the ascending image; any other value
                        // picks the descending one.
                        if (string.IsNullOrEmpty(CurrentSortDirection) || CurrentSortDirection == "ASC")
                        { sortImageTemplate = string.Format(CultureInfo.CurrentCulture, ascTemplate, imgVisibility); }
                        else
                        { sortImageTemplate = string.Format(CultureInfo.CurrentCulture, descTemplate, imgVisibility); }

                        if (!string.IsNullOrEmpty(dcf.SortExpression))
                        {
                            // Both links pass the sort expression and the server ID, which the
                            // client script turns into the "ems_" hidden field names. Grids with a
                            // checkbox column call checkboxSort instead of sort.
                            if (AutoGenerateCheckBoxColumn)
                            {
                                tc.Text = string.Format(CultureInfo.CurrentCulture,
                                                        "<a href=\"#\" class=\"sorter\" onclick=\"Obbevo.Grid.checkboxSort('{0}', '{1}')\" title=\"{2}\">{3}{4}</a>",
                                                        dcf.SortExpression,
                                                        ID,
                                                        HttpUtility.HtmlEncode(ClickToSortText),
                                                        html,
                                                        sortImageTemplate);
                            }
                            else
                            {
                                tc.Text = string.Format(CultureInfo.CurrentCulture,
                                                        "<a href=\"#\" class=\"sorter\" onclick=\"Obbevo.Grid.sort('{0}', '{1}')\" title=\"{2}\">{3}{4}</a>",
                                                        dcf.SortExpression,
                                                        ID,
                                                        HttpUtility.HtmlEncode(ClickToSortText),
                                                        html,
                                                        sortImageTemplate);
                            }
                        }
                        else if (!string.IsNullOrEmpty(html))
                        {
                            tc.Text = html;
                        }
                    }
                }
            }
            else
            {
                // With sorting off, every header cell except the checkbox header is reset to the
                // raw HeaderText of its column.
                var colOffset = 0;
                for (var i = 0; i < tcc.Count; i++)
                {
                    TableCell tc = tcc[i];
                    if (!tc.Text.StartsWith("<input"))
                    {
                        if (i > CheckBoxColumnIndex && AutoGenerateCheckBoxColumn)
                        { colOffset = -1; }

                        DataControlField dcf;
                        if (i > 0)
                        { dcf = Columns[i + colOffset]; }
                        else
                        { dcf = Columns[i]; }

                        tc.Text = dcf.HeaderText;
                    }
                }
            }
        }

        #endregion //PassToSort support

        #region Non Css Doubleclick support

        /// <summary>
        /// Empty unless set; when non-empty it is used as a format string in OnRowDataBound.
        /// </summary>
        [Localizable(false)]
        public string DoubleclickCall
        {
            get
            {
                var val = (string)ViewState["DoubleclickCall"];
                if (val == null)
                    return "";
                else return val;
            }
            set { ViewState["DoubleclickCall"] = value; }
        }

        [Localizable(false)]
        public bool SuppressOnclick
        {
            get
            {
                var val = ViewState["SuppressOnclick"];
                return val != null && ((bool)val);
            }
            set { ViewState["SuppressOnclick"] = value; }
        }

        /// <summary>
        /// The alt texts and the link title fall back to English defaults when unset and are
        /// HTML-encoded by setSort.
        /// </summary>
        [Localizable(true)]
        public string SortAscAltText
        {
            get
            {
                var val = (string)ViewState["SortAscAltText"];
                return val ?? "Sorted Ascending";
            }
            set { ViewState["SortAscAltText"] = value; }
        }

        [Localizable(true)]
        public string SortDescAltText
        {
            get
            {
                var val = (string)ViewState["SortDescAltText"];
                return val ?? "Sorted Descending";
            }
            set { ViewState["SortDescAltText"] = value; }
        }

        [Localizable(true)]
        public string ClickToSortText
        {
            get
            {
                var val = (string)ViewState["ClickToSortText"];
                return val ?? "Click to sort";
            }
            set { ViewState["ClickToSortText"] = value; }
        }

        #endregion //Non Css Doubleclick support

        #region Parameterized Header Text and Long Text support

        /// <summary>
        /// Formatted on every read with the values for ParameterKeys, so the stored text keeps its
        /// placeholders; design mode returns the raw text.
        /// </summary>
        public override string Caption
        {
            get
            {
				return DesignMode ? base.Caption : Obbevo.Core.Utilities.SafeStringFormat(base.Caption, Utilities.buildParametersFromKeys(ParameterKeys, this));
            }
            set { base.Caption = value; }
        }

        public override string EmptyDataText
        {
            get
            {
                return DesignMode ? base.EmptyDataText : Obbevo.Core.Utilities.SafeStringFormat(base.EmptyDataText, Utilities.buildParametersFromKeys(ParameterKeys, this));
            }
            set { base.EmptyDataText = value; }
        }

        [Localizable(false)]
        public string ParameterKeys
        {
            get
            {
                var val = (string)ViewState["ParameterKeys"];
                return val ?? String.Empty;
            }

            set { ViewState["ParameterKeys"] = value; }
        }

        /// <summary>
        /// Falls back to ParameterKeys only when unset (null); an explicit empty string is kept as
        /// empty.
        /// </summary>
        [Localizable(false)]
        public string ColumnParameterKeys
        {
            set { ViewState["ColumnParameterKeys"] = value; }
            get
            {
                var val = (string)ViewState["ColumnParameterKeys"];
                return val ?? ParameterKeys;
            }
        }

        #endregion //Parameterized Header Text and Long Text support

        /// <summary>
        /// Sort state lives in plain fields, not view state, so callers set it each request. It is
        /// read by the DataSource setter, setSort and OnPreRender.
        /// </summary>
        private string _currentSortColumn = "";

        [Localizable(false)]
        public string CurrentSortColumn
        {
            get
            {
                return _currentSortColumn;
            }
            set { _currentSortColumn = value; }
        }

        private string _currentSortDirection = "";

        [Localizable(false)]
        public string CurrentSortDirection
        {
            get
            {
                return _currentSortDirection;
            }
            set
            {
                _currentSortDirection = value;
            }
        }

        /// <summary>
        /// These names match the ones the client sort script builds as 'ems_' + g + '_sortColumn'
        /// from the ID in the header link.
        /// </summary>
        public string SortColumnEmsDataId
        {
            get { return "ems_" + ID + "_sortColumn"; }
        }

        public string SortDirectionEmsDataId
        {
            get { return "ems_" + ID + "_sortDirection"; }
        }

        public string GroupByEmsDataId
        {
            get { return "ems_" + ID + "_groupBy"; }
        }

        /// <summary>
        /// Nothing is registered on callbacks. Otherwise it registers a hidden checked-rows field
        /// and the Grid.js include, plus the sort script and multi-select include when those
        /// features are on.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!Page.IsCallback)
            {
                Page.ClientScript.RegisterHiddenField("ems_" + ID + "_CheckedRows", "");

                // Registration is keyed by type and "GridSort", so several grids on one page emit
                // the script once.
                if (AllowSorting)
                { Page.ClientScript.RegisterClientScriptBlock(GetType(), "GridSort", sortScript, true); }

                if (RenderMultiSelectScript || AutoGenerateCheckBoxColumn)
                {
                    Page.ClientScript.RegisterClientScriptInclude("MultiSelectScript",
                        Page.ClientScript.GetWebResourceUrl(typeof(ObbevoGridView), "Obbevo.Web.Controls.EmbeddedResources.MultiSelectGrid.js"));
                }
                Page.ClientScript.RegisterClientScriptInclude("GridScript",
                    Page.ClientScript.GetWebResourceUrl(typeof(ObbevoGridView), "Obbevo.Web.Controls.EmbeddedResources.Grid.js"));
            }
        }

        /// <summary>
        /// Writes the current sort column, direction and group column into hidden fields for the
        /// client script, unless a caller has set SortFieldsRegistered to avoid a second
        /// registration.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (!Page.IsCallback)
            { 
                if(!SortFieldsRegistered)
                {
                  Page.ClientScript.RegisterHiddenField(SortColumnEmsDataId, CurrentSortColumn);
                  Page.ClientScript.RegisterHiddenField(SortDirectionEmsDataId, CurrentSortDirection);
                  Page.ClientScript.RegisterHiddenField(GroupByEmsDataId, GroupByColumnName);
                }
            }
        }

        private bool _sortFeildsRegistered = false;

        public bool SortFieldsRegistered
        {
            get { return _sortFeildsRegistered; }
            set { _sortFeildsRegistered = value; }
        }


        /// <summary>
        /// Clicking the already sorted column toggles the direction, for example ASC to DESC;
        /// clicking another column selects it with ASC. Either way it calls setEmsData and a 'sort'
        /// + ID callback. groupByChanged returns without a callback when the value is unchanged.
        /// </summary>
        private string sortScript
        {
            get
            {
                return @"
                 Obbevo.Grid = function() { };

                Obbevo.Grid.sort = function (c, g) {
                    var oCC = Obbevo.Get('ems_' + g + '_sortColumn');
                    var oCD = Obbevo.Get('ems_' + g + '_sortDirection');
                    if(oCC && oCD) {
                        if(c === oCC.value) {
                            if(oCD.value === 'ASC') {
                                oCD.value = 'DESC';
                            }
                            else {
                                oCD.value = 'ASC';
                            }
                        }
                        else {
                            oCC.value = c;
                            oCD.value = 'ASC';
                        }

                        Obbevo.setEmsData(true);
                        Obbevo.makeCallback('sort' + g);
                    }
                };
                Obbevo.Grid.groupByChanged = function(c, g) {
                    var oCGB = Obbevo.Get('ems_' + g + '_groupBy');
                    if(oCGB) {
                        if(c == oCGB.value) {
                            return;
                        }
                        oCGB.value = c;
                    }
                    Obbevo.setEmsData();
                     Obbevo.makeCallback('groupByChanged' + g);
                };";
            }
        }

        private string _groupByColumnName;

        public string GroupByColumnName
        {
            get { return _groupByColumnName; }
            set { _groupByColumnName = value; }
        }

        private string _groupBySortDirection = "ASC";

        public string GroupBySortDirection
        {
            get { return _groupBySortDirection; }
            set { _groupBySortDirection = value; }
        }

        private string _groupByColumnHeader;

        /// <summary>
        /// Stays -1 until resolveGroupingData finds a matching column.
        /// </summary>
        private int _groupByColumnIndex = -1;

        /// <summary>
        /// Finds the first column whose SortExpression equals GroupByColumnName, case-sensitively,
        /// hides it and records its header and index. The index is raised by one when the checkbox
        /// column sits at or before it, because row cells include the checkbox cell. Group column
        /// Columns[2] with the checkbox at 0 gives cell 3.
        /// </summary>
        private void resolveGroupingData()
        {
            foreach (DataControlField dcf in Columns)
            {
                if (dcf.SortExpression == GroupByColumnName)
                {
                    dcf.Visible = false;

                    _groupByColumnHeader = dcf.HeaderText;
                    _groupByColumnIndex = Columns.IndexOf(dcf);

                    if (AutoGenerateCheckBoxColumn && CheckBoxColumnIndex <= _groupByColumnIndex)
                    { _groupByColumnIndex++; }
                    break;
                }
            }
        }

        /// <summary>
        /// Only a DataView is re-sorted, with the group column first. Group "Region" ASC with sort
        /// "Name" DESC gives "Region ASC, Name DESC". Sort and group properties must be set before
        /// assigning the source, and other sources pass through unchanged.
        /// </summary>
        public override object DataSource
        {
            get { return base.DataSource; }
            set
            {
                if (value is DataView dv)
                {
                    if (!string.IsNullOrEmpty(GroupByColumnName))
                    {
                        if (!string.IsNullOrEmpty(CurrentSortColumn))
                        { dv.Sort = GroupByColumnName + " " + GroupBySortDirection + ", " + CurrentSortColumn + " " + CurrentSortDirection; }
                        else
                        { dv.Sort = GroupByColumnName + " " + GroupBySortDirection; }
                    }
                    else if (!string.IsNullOrEmpty(CurrentSortColumn))
                    { dv.Sort = CurrentSortColumn + " " + CurrentSortDirection; }

                    base.DataSource = dv;
                }
                else
                {
                    base.DataSource = value;
                }
            }
        }

        /// <summary>
        /// Color.Empty means the group cell keeps its CSS colors; only other values are applied.
        /// </summary>
        private Color _groupingRowBackColor = Color.Empty;

        [Themeable(true)]
        public Color GroupingRowBackColor
        {
            get { return _groupingRowBackColor; }
            set { _groupingRowBackColor = value; }
        }

        private Color _groupingRowForeColor = Color.Empty;

        [Themeable(true)]
        public Color GroupingRowForeColor
        {
            get { return _groupingRowForeColor; }
            set { _groupingRowForeColor = value; }
        }

        private bool _renderMultiSelectScript;

        [Localizable(false)]
        public bool RenderMultiSelectScript
        {
            get { return _renderMultiSelectScript; }
            set { _renderMultiSelectScript = value; }
        }

        private string _groupingRowCssClass = "ui-widget-groupby";

        public string GroupingRowCssClass
        {
            get { return _groupingRowCssClass; }
            set { _groupingRowCssClass = value; }
        }

        /// <summary>
        /// Group rows are added at render time, after binding, so they are not part of Rows or view
        /// state. The group value is read from DataKeys, so GroupByColumnName must be one of the
        /// DataKeyNames.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(GroupByColumnName))
            {
                resolveGroupingData();
                Table myTable = Controls[0] as Table;
                string curGroup = string.Empty;
                foreach (GridViewRow row in Rows)
                {
                    // The table index is looked up again for each row, because every inserted
                    // group row shifts the rows below it.
                    int index = myTable.Rows.GetRowIndex(row);
                    string colText = DataKeys[row.RowIndex].Values[GroupByColumnName].ToString();
                    // A group row starts whenever the key text differs, ordinally, from the
                    // previous row's, so the data must be sorted by the group column. A first
                    // group whose text is empty gets no header, because curGroup starts empty.
                    if (string.CompareOrdinal(colText, curGroup) != 0)
                    {
                        GridViewRow newGroupRow = new GridViewRow(index, index,
                             DataControlRowType.DataRow, DataControlRowState.Normal);
                        TableCell newCell = new TableCell();
                        newGroupRow.Cells.Add(newCell);
                        // Columns.Count includes the hidden group column; one more cell is spanned
                        // for the generated checkbox column.
                        if (AutoGenerateCheckBoxColumn)
                        { newCell.ColumnSpan = Columns.Count + 1; }
                        else
                        { newCell.ColumnSpan = Columns.Count; }

                        newCell.CssClass = GroupingRowCssClass;
                        if (GroupingRowBackColor != Color.Empty)
                        { newCell.BackColor = GroupingRowBackColor; }
                        if (GroupingRowForeColor != Color.Empty)
                        { newCell.ForeColor = GroupingRowForeColor; }
                        // Cells holding controls, such as template fields, are rendered to HTML
                        // for the group row; otherwise the cell's plain text is copied.
                        if (row.Cells[_groupByColumnIndex].Controls.Count > 0)
                        {
                            var sw = new StringBuilder();

                            using (var stringWriter = new StringWriter(sw))
                            using (var htmlWriter = new HtmlTextWriter(stringWriter))
                            {
                              foreach (Control c in row.Cells[_groupByColumnIndex].Controls)
                              { c.RenderControl(htmlWriter); }

                              htmlWriter.Flush();
                              newCell.Text = sw.ToString();
                              htmlWriter.Close();
                            }
                        }
                        else
                        { newCell.Text = row.Cells[_groupByColumnIndex].Text; }

                        // Inserting at the data row's index puts the group row directly above it.
                        myTable.Controls.AddAt(index, newGroupRow);
                        curGroup = colText;
                    }
                }
            }
            base.Render(writer);
        }
    }
}
