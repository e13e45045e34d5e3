/*
 * Renders a row of tabs and the script that drives them. Labels and content keys come either from
 * comma lists or from arrays, and a comma list wins when set. At PreRender the control writes li/a
 * elements into tabList and registers a hidden field holding the selected index. Outside callbacks
 * it also registers a startup script that creates a TabPanel and one Tab per label. Markup IDs and
 * script IDs are both built from the control ID plus a content key, so keys must line up with
 * labels by index.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Globalization;

public partial class Controls_Tabs : System.Web.UI.UserControl
{
    private string[] _tabLabels;
    private string[] _tabContentKeys;
    private int _selectedTab;

    private string _commaListOfLabels;
    private string _commaListOfTabContentKeys;
    private string _clientScriptToCall = String.Empty;

    protected HtmlGenericControl tabList;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
    }

    /// <summary>
    /// Tabs are built at PreRender so that properties set during the page's load are included.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);

        buildTabs();
        Page.ClientScript.RegisterHiddenField(EmsDataId, SelectedTab.ToString(CultureInfo.InvariantCulture));
        if (!Page.IsCallback)
        {
            // The script key includes the control ID, so several tab controls on one page each
            // register their own script.
            Page.ClientScript.RegisterStartupScript(GetType(), "tabScript" + ID, tabScript, true);
        }
    }

    private void buildTabs()
    {
        var sb = new StringBuilder();
        if (TabLabels != null)
        {
            for (int i = 0; i < TabLabels.Length; i++)
            {
                // Only the first tab can be reached with the Tab key; the selected tab is marked
                // with a class.
                string selClass = (i == SelectedTab) ? "class='selected'" : "";
                sb.AppendFormat("<li id=\"{3}li{0}\" ><a id=\"{3}tab{0}\" {2} tabindex=\"{4}\" role=\"tab\" >{1}</a></li>", TabContentKeys[i], TabLabels[i], selClass, ID, i == 0 ? 0 : -1);
            }
        }
        tabList.InnerHtml = sb.ToString();
    }

    public string[] TabLabels
    {
        get
        {
            if (CommaListOfLabels != null)
            {
                // Split again on every read and not trimmed, so "Tab 1, Tab 2" gives " Tab 2" with
                // a leading space; the setter is ignored while a comma list is set.
                _tabLabels = CommaListOfLabels.Split(',');
            }
            return _tabLabels;
        }
        set
        {
            if (CommaListOfLabels == null)
            {
                _tabLabels = value;
            }
        }
    }

    public string[] TabContentKeys
    {
        get
        {
            if (CommaListOfTabContentKeys != null)
            {
                _tabContentKeys = CommaListOfTabContentKeys.Split(',');
            }
            else
            {
                // Without a comma list, keys default to each label's index: "0", "1", "2", and so
                // on.
                _tabContentKeys = new string[TabLabels.Length];
                for (int i = 0; i < TabLabels.Length; i++)
                {
                    _tabContentKeys[i] = i.ToString();
                }
            }
            return _tabContentKeys;
        }
    }

    public int SelectedTab
    {
        get { return _selectedTab; }
        set { _selectedTab = value; }
    }

    private string tabScript
    {
        get
        {
            var sb = new StringBuilder();
            // The control ID is used as a JavaScript variable name, and ClientScriptToCall is
            // inserted unquoted as a script argument.
            sb.AppendFormat("var {4} = new TabPanel(\"{0}\", \"{1}\", {2}, {3});Obbevo.widgets.add({4});", tabList.ClientID, EmsDataId, SelectedTab, ClientScriptToCall, ID);
            for (int i = 0; i < TabLabels.Length; i++)
            {
                // Each tab expects its panel element to have the ID formed from the control ID,
                // "TabPanel" and its content key.
                sb.AppendFormat("{0}.add(new Tab(\"{0}tab{1}\", \"{0}TabPanel{1}\", \"{0}li{1}\"));", ID, TabContentKeys[i]);
            }

            sb.AppendFormat("Obbevo.widgets.init();");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Gets or sets the Comma List of Labels.
    /// Example:  Tab 1, Tab 2, Tab 3
    /// </summary>
    public string CommaListOfLabels
    {
        get { return _commaListOfLabels; }
        set { _commaListOfLabels = value; }
    }

    public string ClientScriptToCall
    {
        // Trimmed so that stray whitespace from markup does not end up in the generated script.
        get { return _clientScriptToCall.Trim(); }
        set { _clientScriptToCall = value; }
    }

    /// <summary>
    /// Gets or sets the Comma List of LabelIds.
    /// Example:  3, 4, 5
    /// </summary>
    public string CommaListOfTabContentKeys
    {
        get { return _commaListOfTabContentKeys; }
        set { _commaListOfTabContentKeys = value; }
    }

    public string EmsDataId
    {
        // Name of the hidden field that carries the selected tab index to the client.
        get { return "ems_" + ID + "_onTab"; }
    }
}
