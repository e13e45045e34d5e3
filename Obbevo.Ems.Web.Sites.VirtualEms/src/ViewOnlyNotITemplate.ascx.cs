/*
 * Template control that only declares a category label and a serviceOrderDetails repeater; its
 * Page_Load does nothing.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Obbevo.Core;

using Obbevo.Ems.Web.Sites.VirtualEms.Controls;

public partial class ViewOnlyNotITemplate : UserControl
{
    protected void Page_Load(object sender, EventArgs e) {}

    protected Literal CategoryLabel;

    protected Repeater serviceOrderDetails;
}
