/*
 * Shows one booking's details from values in the encrypted query string. On first load a single
 * DataSet supplies the booking (table 0), related bookings (table 1), notes (table 2) and holidays
 * (table 3). The page binds the details, notes and related bookings sorted by start time, and adds
 * a share link built from the same query values. If table 0 has no row, the user is redirected to
 * the NoAccessToItem error. The calendar download handlers pass the reservation, a booking id and
 * the stored filters to IcsHelper.
 */
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.Personalization;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Web.Controls;
using Resources;
using Utilities = Obbevo.Web.Core.Utilities;

public partial class BookingDetails : Obbevo.Ems.Web.Sites.VirtualEms.BasePage, IPopupWindow
{
    private int _bookingId = -1;
    private int _reservationId = -1;
    /// <summary>
    /// Stays DateTime.MinValue when "Date" is absent.
    /// </summary>
    private DateTime _showBookingsFromDate = DateTime.MinValue;
    /// <summary>
    /// Starts at 1; "edow" or an "o" of 0 from custom events can change it.
    /// </summary>
    private int _enforceDisplayOnWeb = 1;
    private int _buildingId = -1;
    private int _groupTypeId = -1;
    private int _groupId = -1;
    private int _eventTypeId = -1;
    private int _roomId = -1;
    private int _statusId = -1;
    private int _zeroDisplayOnWeb = 1;
    /// <summary>
    /// Only the value 1 makes the page read the extra filter keys.
    /// </summary>
    private int _fromCustomEvents = -1;
    /// <summary>
    /// Filled from table 3 only during first load, before the grids bind; GetHolidaysForDate looks
    /// dates up in it.
    /// </summary>
    private HolidaysCollection _holidays = new HolidaysCollection();
    protected Image bookingIcs;
    protected LinkButton downloadBookingIcs;
    protected Image addResIcs;
    protected LinkButton DownloadIcs;
    protected HtmlGenericControl AddThisHolder;
    protected HyperLink AddThisLink;
    protected Controls_BookingDetails CoreBookingDetails;
    protected Repeater bookingNotes;
    protected BrowseEventsGrid RelatedBookingsGrid;

    protected void Page_Load(object sender, EventArgs e)
    {
        Master.RegisterPageCss("booking-details");

        SetDefaultHelpLookupKey("VemsBookingDetails");

        // grab the data needed and bind to the object.
        NameValueCollection qs = Utilities.DecryptedQueryString;
        // Only the two id reads pass true as the last argument; the other keys are read with false
        // and keep their defaults when absent.
        GetItemFromQueryString<int>(ref _bookingId, "BookingId", qs, true);
        GetItemFromQueryString<int>(ref _reservationId, "ReservationId", qs, true);
        GetItemFromQueryString<DateTime>(ref _showBookingsFromDate, "Date", qs, false);
        GetItemFromQueryString<int>(ref _enforceDisplayOnWeb, "edow", qs, false);
        GetItemFromQueryString<int>(ref _fromCustomEvents, "fce", qs, false);

        if (_fromCustomEvents == 1)
        {
            GetItemFromQueryString<int>(ref _buildingId, "b", qs, false);
            GetItemFromQueryString<int>(ref _groupTypeId, "gt", qs, false);
            GetItemFromQueryString<int>(ref _eventTypeId, "et", qs, false);
            GetItemFromQueryString<int>(ref _roomId, "r", qs, false);
            GetItemFromQueryString<int>(ref _groupId, "g", qs, false);
            GetItemFromQueryString<int>(ref _statusId, "s", qs, false);
            GetItemFromQueryString<int>(ref _zeroDisplayOnWeb, "o", qs, false);

            // For example, "o"=0 sets enforcement to 0 even when "edow" was 1.
            if (_zeroDisplayOnWeb == 0)
            {
                _enforceDisplayOnWeb = 0;
            }
        }

        RelatedBookingsGrid.PrivateLabel = String.Format(ScreenText.PrivateLabel, EmsParameters.PrivateLabel);
        if (!Page.IsPostBack)
        {
            // The chained assignment gives all four calendar controls the same setting.
            bookingIcs.Visible = downloadBookingIcs.Visible = DownloadIcs.Visible = addResIcs.Visible = EmsParameters.ShowAddToPersonalCalendarOnVirtual;
            AddThisHolder.Visible = EmsParameters.ShowSocialNetworkingOptions;

            // Filters that were not read stay at -1 and are passed that way.
            DataSet data = ReservationsDatabase.GetBookingDetailsData(_bookingId, _enforceDisplayOnWeb, _buildingId, _groupTypeId, _groupId, _eventTypeId, _roomId, _statusId);
            Booking booking = new Booking();
            if (data.Tables[0].Rows.Count > 0)
            {
                booking.Load(data.Tables[0].Rows[0]);
                CoreBookingDetails.Bookings.Add(booking);
                CoreBookingDetails.DataBind();

                // Writing the values back to QSBuilder lets the share URL reopen this same view.
                base.AddQuerystringValue("BookingId", this._bookingId);
                base.AddQuerystringValue("ReservationId", this._reservationId);
                // DateTime.ToString uses the current culture's general format.
                base.AddQuerystringValue("Date", this._showBookingsFromDate.ToString());
                base.AddQuerystringValue("edow", this._enforceDisplayOnWeb);
                base.AddQuerystringValue("fce", this._fromCustomEvents);

                string ShareUrl = Utilities.FullPathToRoot + "BookingDetails.aspx?" + QSBuilder.EncryptedString;
                AddThisLink.Attributes.Add("addthis:url", ShareUrl);
                AddThisLink.Attributes.Add("addthis:title", booking.EventName);

                BookingsCollection<BrowseEventsBooking> relatedBookings = new BookingsCollection<BrowseEventsBooking>();
                relatedBookings.LoadCollectionFromTable(data.Tables[1]);
                _holidays.LoadCollectionFromTable(data.Tables[3]);

                bookingNotes.DataSource = data.Tables[2];
                bookingNotes.DataBind();

                // Related bookings are sorted ascending by TimeEventStart before binding.
                Collection<Obbevo.Core.PropertySorter> sorter = new Collection<Obbevo.Core.PropertySorter>();
                sorter.Add(new Obbevo.Core.PropertySorter("TimeEventStart", ListSortDirection.Ascending));
                relatedBookings.Sort(new Obbevo.Core.GenericComparer<Obbevo.Ems.Reservations.Booking>(sorter));

                RelatedBookingsGrid.DataSource = relatedBookings;
                RelatedBookingsGrid.DataBind();
            }
            else
            {
                Utilities.RedirectToExpectedError("NoAccessToItem");
            }
        }
    }

    /// <summary>
    /// All three download handlers come here: DownloadIcs passes booking id 0, downloadBookingIcs
    /// passes the page's booking, and the grid command passes the row's booking.
    /// </summary>
    private void generateIcs(int reservationId, int bookingId)
    {
        IcsHelper.GenerateIcs(reservationId, bookingId, _showBookingsFromDate, _enforceDisplayOnWeb, _buildingId, _groupTypeId, _groupId, _eventTypeId, _roomId, _statusId);
    }

    protected void DownloadIcs_Click(object sender, EventArgs e)
    {
        generateIcs(_reservationId, 0);
    }

    protected void SelectedDatesGrid_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "addIcs")
        {
            // The booking id comes from the row's CommandArgument, parsed by GetInt.
            int bookingId = Obbevo.Core.Utilities.GetInt(e.CommandArgument);
            generateIcs(_reservationId, bookingId);
        }
    }
    protected string GetDateWithDay(object d)
    {
        // Returns the localized date, a line break, and then any holiday spans for that day.
        return Obbevo.Core.Utilities.GetLocalizedDateWithDay(d) + "<br />" + GetHolidaysForDate(d);
    }

    /// <summary>
    /// Each holiday on the date becomes a span with class gridHolidays; a date with none gives an
    /// empty string.
    /// </summary>
    protected string GetHolidaysForDate(object d)
    {
        HolidaysCollection dayHolidays = this._holidays.GetByDate(Obbevo.Core.Utilities.GetDate(d));
        StringBuilder sb = new StringBuilder();
        foreach (Holiday day in dayHolidays)
        {
            sb.AppendFormat("<span class=\"gridHolidays\">{0}</span>", day.Description);
        }
        return sb.ToString();
    }

    protected void downloadBookingIcs_Click(object sender, EventArgs e)
    {
        generateIcs(_reservationId, _bookingId);
    }

    public Obbevo.Web.Core.BaseMasterPage Master
    {
        get { return (Obbevo.Web.Core.BaseMasterPage)Page.Master; }
    }
}
