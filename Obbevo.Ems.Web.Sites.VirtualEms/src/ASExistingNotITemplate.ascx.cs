/*
 * Code-behind for a user control whose repeater of service order details wires each row's edit and
 * cancel image buttons to client-side editSod and cancelSod calls, or hides them when the detail
 * does not allow editing.
 */
using System;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;

public partial class ASExistingNotITemplate : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }

    protected void serviceOrderDetails_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item || e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)
        {
            var soDetail = (ServiceOrderDetail)e.Item.DataItem;

            var editBtn = e.Item.FindControl("EditImage") as System.Web.UI.WebControls.ImageButton;
            var deleteBtn = e.Item.FindControl("CancelImage") as System.Web.UI.WebControls.ImageButton;

            // Example: an editable detail with id 7 gets the edit button's OnClientClick set to
            // "return editSod(7);"; a button missing from the row is skipped, not created.
            if (soDetail.EditAllowed)
            {
                if (editBtn != null)
                    editBtn.OnClientClick = "return editSod(" + soDetail.Id + ");";

                if (deleteBtn != null)
                    deleteBtn.OnClientClick = "return cancelSod(" + soDetail.Id + ");";
            }
            else
            {
                Obbevo.Web.Core.Utilities.HideControl(editBtn);
                Obbevo.Web.Core.Utilities.HideControl(deleteBtn);
            }
        }
    }
}
