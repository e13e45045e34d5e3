/*
 * Code-behind for a user control that, on every load, makes key presses in the IsVisitor check
 * box's input return the result of the client-side suppressSubmitOnReturn function.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Configuration;

using Obbevo.Core;

public partial class ASAttITemplate : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        this.IsVisitor.InputAttributes.Add("onkeypress", "return suppressSubmitOnReturn(event);");
    }
}
