using System;
using System.Globalization;
using System.Web.UI.WebControls;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    /// <summary>
    /// Grid of a group's bookings for the day: time, event and location, with the booking's
    /// checked-in state (hoteling licence), a floor-map link (floor-map licence) and, when the
    /// group may check in, a check-in or check-out link that calls
    /// Obbevo.LG.toggleCheckin(groupId, buildingId, bookingId) on the page.
    /// </summary>
    public class LocateGroupBookinsGrid : ObbevoGridView
    {
        private DataControlField _checkedInField;
        private DataControlField _mapField;
        private DataControlField _checkinField;

        public bool CanCheckIn { get; set; }
        public bool IsCheckedIn { get; set; }
        public int CheckedIntoBuildingId { get; set; }
        public bool HasFloorMapLicense { get; set; }
        public bool HasHotelingLicense { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Columns declared in the markup are kept; without any the grid makes its own.
            if (Columns.Count == 0)
            {
                AutoGenerateColumns = false;
                GridColumns.Add(this, "EventTime", GridColumns.ScreenText("Time"), null, null);
                GridColumns.Add(this, "EventName", EmsParameters.EventsTitleSingular, null, null);
                GridColumns.Add(this, "LocationDisplay", GridColumns.ScreenText("Location"), null, null);
                _checkedInField = new CheckBoxField { DataField = "IsCheckedIn", HeaderText = GridColumns.ScreenText("CheckedIn"), ReadOnly = true };
                _mapField = new TemplateField { HeaderText = GridColumns.ScreenText("FloorMap") };
                _checkinField = new TemplateField { HeaderText = GridColumns.ScreenText("CheckinCheckout") };
                Columns.Add(_checkedInField);
                Columns.Add(_mapField);
                Columns.Add(_checkinField);
            }
        }

        protected override void OnDataBinding(EventArgs e)
        {
            if (_checkinField != null)
            {
                _checkedInField.Visible = HasHotelingLicense;
                _mapField.Visible = HasFloorMapLicense;
                _checkinField.Visible = CanCheckIn;
            }
            base.OnDataBinding(e);
        }

        /// <summary>
        /// A group checked into a building can only check out of that building; a group not
        /// checked in can check in at the building of any of its bookings.
        /// </summary>
        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);
            Booking booking = e.Row.DataItem as Booking;
            if (_checkinField == null || booking == null)
            {
                return;
            }
            if (HasFloorMapLicense)
            {
                e.Row.Cells[Columns.IndexOf(_mapField)].Text = GridColumns.ScriptLink(GridColumns.ScreenText("ViewOnMap"),
                    "Obbevo.LG.getMap(" + booking.RoomId.ToString(CultureInfo.InvariantCulture) + ")");
            }
            if (CanCheckIn && (!IsCheckedIn || booking.BuildingId == CheckedIntoBuildingId))
            {
                e.Row.Cells[Columns.IndexOf(_checkinField)].Text = GridColumns.ScriptLink(GridColumns.ScreenText(IsCheckedIn ? "CheckOut" : "Checkin"),
                    string.Format(CultureInfo.InvariantCulture, "Obbevo.LG.toggleCheckin({0}, {1}, {2})", booking.GroupId, booking.BuildingId, booking.Id));
            }
        }
    }
}
