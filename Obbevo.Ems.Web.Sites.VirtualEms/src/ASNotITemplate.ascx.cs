/*
 * Code-behind exposing the notes text box's client ID and a HideHelp switch that is simply the
 * inverse of the help button's visibility.
 */
using System;
using System.Web.UI.WebControls;

using Obbevo.Ems.Configuration;

using Obbevo.Core;
using Obbevo.ExceptionHandling.Loggers;

using Obbevo.Ems.Web.Sites.VirtualEms.Security;

public partial class ASNotITemplate : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }

    public string NotesBoxClientId
    {
        get { return NoteBox.ClientID; }
    }

    public bool HideHelp
    {
        get { return !CategoryHelp.Visible; }
        set { CategoryHelp.Visible = !value; }
    }
}
