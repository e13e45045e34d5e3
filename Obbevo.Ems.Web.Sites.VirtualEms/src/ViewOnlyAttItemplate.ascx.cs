/*
 * Template control holding an AttCatGrid and a category label; BoolToYesNo turns a bound value
 * into the localized Yes or No text.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Obbevo.Core;

using Obbevo.Ems.Web.Sites.VirtualEms.Controls;

public partial class ViewOnlyAttItemplate : UserControl
{
    protected void Page_Load(object sender, EventArgs e) {}

    protected AttCatGrid sodsGrid;

    protected Literal CategoryLabel;

    protected string BoolToYesNo(object boolValue)
	{
        return Utilities.GetBool(boolValue) ? Resources.ScreenText.Yes : Resources.ScreenText.No;
    }
}
