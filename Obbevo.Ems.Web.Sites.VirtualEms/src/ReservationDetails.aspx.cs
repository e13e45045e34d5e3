/*
 * Shows one reservation's details. On first load it fetches a four-table data set for the
 * reservation and binds the header, the notes and the booking grids. When the header table is
 * empty, it sends the user to an error page instead. Page_Load reads the filter fields on every
 * request. The calendar-file handlers reuse those fields, so a download matches the filters the
 * page was shown with. Holidays loaded during binding stay in _holidays, so the grid's date
 * template can add holiday names under each date.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Text;

using Obbevo.Core;
using Obbevo.Ems;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Web.Core;
using Obbevo.Web.Controls;
using Obbevo.Web.Text;

using Resources;

using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using ReservationsDatabase = Obbevo.Ems.Web.Sites.VirtualEms.Reservations.ReservationsDatabase;
using BookingsCollection = Obbevo.Ems.Web.Sites.VirtualEms.Reservations.BookingsCollection<Obbevo.Ems.Web.Sites.VirtualEms.Reservations.BrowseEventsBooking>;
using Utilities = Obbevo.Core.Utilities;

public partial class ReservationDetails : BasePage, IPopupWindow
{

/// <summary>
/// Starting values for the filters read in Page_Load. The seven custom-events filters below keep
/// these values unless fce is 1.
/// </summary>
private int _reservationId = -1;
/// <summary>
/// DateTime.MinValue means no date was given. Page_Load then skips the selected-date grid and runs
/// loadTab() instead.
/// </summary>
private DateTime _showBookingsFromDate = DateTime.MinValue;
private int _enforceDisplayOnWeb = 1;
/// <summary>
/// Filled only on first load, so on postbacks it stays empty.
/// </summary>
private HolidaysCollection _holidays = new HolidaysCollection();
private int _buildingId = -1;
private int _groupTypeId = -1;
private int _groupId = -1;
private int _eventTypeId = -1;
private int _roomId = -1;
private int _statusId = -1;
/// <summary>
/// Read only when fce is 1. A value of 0 forces _enforceDisplayOnWeb to 0, whatever edow said.
/// </summary>
private int _zeroDisplayOnWeb = 1;
private int _fromCustomEvents = -1;

protected void Page_Load(object sender, EventArgs e)
{
    // Read before the IsPostBack test, because DownloadIcs_Click and the grid command need the
    // same values on postbacks.
    NameValueCollection qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
    GetItemFromQueryString(ref _reservationId, "ReservationId", qs);
    GetItemFromQueryString(ref _showBookingsFromDate, "Date", qs, false);
    GetItemFromQueryString(ref _enforceDisplayOnWeb, "edow", qs, false);
    GetItemFromQueryString(ref _fromCustomEvents, "fce", qs, false);

    // Only exactly 1 enables the extra filters. For example, fce=1 with o=0 passes 0 as the
    // display-on-web flag.
    if (_fromCustomEvents == 1)
    {
        GetItemFromQueryString(ref _buildingId, "b", qs, false);
        GetItemFromQueryString(ref _groupTypeId, "gt", qs, false);
        GetItemFromQueryString(ref _eventTypeId, "et", qs, false);
        GetItemFromQueryString(ref _roomId, "r", qs, false);
        GetItemFromQueryString(ref _groupId, "g", qs, false);
        GetItemFromQueryString(ref _statusId, "s", qs, false);
        GetItemFromQueryString(ref _zeroDisplayOnWeb, "o", qs, false);

        if (_zeroDisplayOnWeb == 0)
        {
            _enforceDisplayOnWeb = 0;
        }
    }

    SetDefaultHelpLookupKey("VemsReservationDetailsHelp");

    if (!Page.IsPostBack)
    {
        addResIcs.Visible = EmsParameters.ShowAddToPersonalCalendarOnVirtual;
        DownloadIcs.Visible = EmsParameters.ShowAddToPersonalCalendarOnVirtual;
        AddThisHolder.Visible = EmsParameters.ShowSocialNetworkingOptions;

        // The code relies on table order: 0 is the header, 1 the bookings, 2 the holidays and 3
        // the notes.
        DataSet ds = ReservationsDatabase.GetReservationDetailsData(_reservationId, _showBookingsFromDate, _enforceDisplayOnWeb, _buildingId, _groupTypeId, _groupId, _eventTypeId, _roomId, _statusId);

        if (ds.Tables[0].Rows.Count > 0)
        {
            CoreBookingDetails.ReservationDetails = ds.Tables[0];
            CoreBookingDetails.DataBind();

            BookingsCollection bookings = new BookingsCollection();
            bookings.LoadCollectionFromTable(ds.Tables[1]);
            // Holidays are loaded before the grids bind, so GetDateWithDay finds them during
            // binding.
            _holidays.LoadCollectionFromTable(ds.Tables[2]);

            bookingNotes.DataSource = ds.Tables[3];
            bookingNotes.DataBind();
            
            // With a date given, the selected-dates grid lists only that date's bookings. The
            // all-bookings grid is bound either way.
            if (_showBookingsFromDate != DateTime.MinValue)
            {
                SelectedDatesGrid.DataSource = bookings.GetBookingsForDate(_showBookingsFromDate);
                SelectedDatesGrid.DataBind();
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "switchTab", "loadTab();", true);
            }

            AllBookingsGrid.DataSource = bookings;
            AllBookingsGrid.DataBind();
        }
        else
        {
            Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoAccessToItem");
        }
    }
}

/// <summary>
/// Used by grid templates: localized date, a line break, then one span per holiday on that day.
/// </summary>
protected string GetDateWithDay(object d)
{
    return Utilities.GetLocalizedDateWithDay(d) + "<br />" + GetHolidaysForDate(d);
}

protected string GetHolidaysForDate(object d)
{
    // Matching goes by the date from Utilities.GetDate. No match yields an empty string, so the
    // cell ends with the break.
    HolidaysCollection h = _holidays.GetByDate(Utilities.GetDate(d));
    StringBuilder builder = new StringBuilder();

    foreach (Holiday holiday in h)
    {
        builder.AppendFormat("<span class=\"gridHolidays\">{0}</span>", holiday.Description);
    }

    return builder.ToString();
}

protected void DownloadIcs_Click(object sender, EventArgs e)
{
    // Booking id 0 asks for the whole reservation rather than one booking.
    generateIcs(_reservationId, 0);
}


private void generateIcs(int reservationId, int bookingId)
{
    // Passes every filter, so the file matches what the page lists.
    IcsHelper.GenerateIcs(reservationId, bookingId, _showBookingsFromDate, _enforceDisplayOnWeb, _buildingId, _groupTypeId, _groupId, _eventTypeId, _roomId, _statusId);
}

protected void SelectedDatesGrid_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e)
{
    if (e.CommandName == "addIcs")
    {
        // The row's CommandArgument carries its booking id, so the file covers that booking only.
        int bookingId = Utilities.GetInt(e.CommandArgument);
        generateIcs(_reservationId, bookingId);
    }
}

	public BaseMasterPage Master
	{
		get { return (BaseMasterPage)base.Master; }
	}
}
