/*
 * Shows available rooms and prepares each data row for client-side selection. Each row gets a
 * data-rId attribute holding the room id. Its AddRoom image calls addRoomToCart with the row's
 * data key and room type. Rooms with conflicts get a tooltip id on their Availability div. A role
 * check picks whether the building appears as a link or as plain text. The Price and Timezone
 * columns are hidden while rows bind, depending on ShowRoomPricing and
 * EmsParameters.ShowTimezones.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Security;
using Obbevo.Web.Controls;
using System.Data;
using Obbevo.Ems.Categories;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    public class RoomRequestGrid : ObbevoGridView
    {
        private bool _showRoomPricing;
        private ObbevoPrincipal _currentUser;
        public bool ShowRoomPricing
        {
            get { return _showRoomPricing; }
            set { _showRoomPricing = value; }
        }

        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    // The data item must be an AvailabilityRoom.
                    AvailabilityRoom availableRoom = e.Row.DataItem as AvailabilityRoom;
                    //Setting room id for each row, when the row is selected, the id will be availbale in the jQuery function to pupulate cart items.
                    e.Row.Attributes["data-rId"] = availableRoom.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    if (e.Row.FindControl("AddRoom") as Image != null)
                    {
                        Image addRoom = e.Row.FindControl("AddRoom") as Image;
                        // The handler receives the click event, the row's data key, the room type
                        // id and the image element. For key 12 and type 1, it reads
                        // addRoomToCart(event, 12, 1, this);.
                        addRoom.Attributes.Add("onclick", "addRoomToCart(event, " + DataKeys[e.Row.RowIndex].Value.ToString() + ", " + availableRoom.RoomTypeId.ToString() + ", this); ");
                        addRoom.Attributes.Add("alt", "Click to add " + availableRoom.Display + " to your selected locations");
                    }

                    var buildingLink = e.Row.FindControl("HyperLink1") as HyperLink;
                    if (buildingLink != null)
                    {
                        buildingLink.Visible = currentUser.IsInRole(VemsRoles.locationdetails);
                    }

                    var buildingName = e.Row.FindControl("LocationText") as Label;
                    if (buildingName != null)
                    {
                        buildingName.Visible = !currentUser.IsInRole(VemsRoles.locationdetails);
                    }
                    var availDiv = e.Row.FindControl("Availability") as Div;
                    // Conflicts must be non-null. Only rooms with at least one conflict get a
                    // data-tipId, and that id is the room id.
                    if (availDiv != null && availableRoom.Conflicts.Count > 0)
                    {
                        availDiv.Attributes.Add("data-tipId", availableRoom.Id.ToString());
                    }
                    // The column hiding runs inside the per-row handler. If no data rows are
                    // bound, neither column is hidden by this code.
                    if (!ShowRoomPricing)
                    {
                        
                        hideColumnByDatafield("Price");
                    }
                    if(!EmsParameters.ShowTimezones)
                    {
                        hideColumnByDatafield("Timezone");
                    }
                    break;
            }
        }
        /// <summary>
        /// Cached once Thread.CurrentPrincipal is an ObbevoPrincipal. Otherwise it returns null,
        /// and the role checks above require a non-null value.
        /// </summary>
        private ObbevoPrincipal currentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = System.Threading.Thread.CurrentPrincipal as ObbevoPrincipal;
                }
                return _currentUser;
            }
        }
        /// <summary>
        /// Hides only the first BoundField whose DataField equals the given name exactly, matching
        /// case. If no column matches, it does nothing.
        /// </summary>
        private void hideColumnByDatafield(string dataField)
        {
            for (int x = 0; x < this.Columns.Count; x++)
            {
                BoundField gridViewField = this.Columns[x] as BoundField;
                if (gridViewField != null && gridViewField.DataField == dataField) 
                {
                    this.Columns[x].Visible = false;
                    break;
                }
            }
        }
    }
}
