/*
 * Code-behind for a user control whose markup can call BoolToYesNo to show any value as localized
 * Yes or No text.
 */
using System;

using Obbevo.Core;

public partial class ASExistingAttITemplate : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
    protected string BoolToYesNo(Object boolValue)
    {
        return Utilities.GetBool(boolValue) ? Resources.ScreenText.Yes : Resources.ScreenText.No;
    }
}
