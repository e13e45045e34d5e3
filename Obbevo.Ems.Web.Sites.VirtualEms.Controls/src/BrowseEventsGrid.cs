using System;
using System.Web;
using System.Web.UI.WebControls;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    /// <summary>
    /// Grid of event bookings: date, start and end time, event, location and group. The page sorts
    /// the bookings and may group them by Date, GroupName or LocationDisplay (the base grid puts a
    /// heading row above each group); the sort expressions are the booking properties the page
    /// sorts by. A booking that hides its group shows PrivateLabel in its place.
    /// </summary>
    public class BrowseEventsGrid : ObbevoGridView
    {
        private BoundField _groupField;

        public string PrivateLabel { get; set; }

        /// <summary>
        /// Columns declared in the markup are kept; without any the grid makes its own. The
        /// grouping columns are data keys because the base grid reads the group value from them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Columns.Count == 0)
            {
                AutoGenerateColumns = false;
                DataKeyNames = new[] { "Id", "Date", "GroupName", "LocationDisplay" };
                GridColumns.Add(this, "Date", GridColumns.ScreenText("Date"), "Date", "{0:dm}");
                GridColumns.Add(this, "TimeEventStart", GridColumns.ScreenText("StartTime"), "TimeEventStart", "{0:t}");
                GridColumns.Add(this, "TimeEventEnd", GridColumns.ScreenText("EndTime"), "TimeEventEnd", "{0:t}").Visible = EmsParameters.BrowseShowEndTime;
                GridColumns.Add(this, "EventName", EmsParameters.EventsTitleSingular, "EventName", null);
                GridColumns.Add(this, "LocationDisplay", GridColumns.ScreenText("Location"), "LocationDisplay", null).Visible = EmsParameters.BrowseEventsShowLocation;
                _groupField = GridColumns.Add(this, "GroupName", EmsParameters.GroupTitleSingular, "GroupName", null);
                _groupField.Visible = EmsParameters.BrowseEventsShowGroupName;
            }
        }

        /// <summary>
        /// A page that registers the sort fields itself sorts through callbacks, so there the
        /// headers become sort links.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (SortFieldsRegistered)
            {
                AllowSorting = true;
            }
            base.OnLoad(e);
        }

        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);
            Booking booking = e.Row.DataItem as Booking;
            if (_groupField != null && booking != null && booking.HideGroup)
            {
                e.Row.Cells[Columns.IndexOf(_groupField)].Text = HttpUtility.HtmlEncode(PrivateLabel);
            }
        }
    }
}
