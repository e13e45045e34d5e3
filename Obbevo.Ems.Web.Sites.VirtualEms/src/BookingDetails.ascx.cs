/*
 * Shows the details of one booking in the Details control and decides which of its rows the page
 * may show. DataBind loads the booking by BookingId through ReservationsDatabase unless a caller
 * has already filled Bookings. It then binds the collection, and only after that calls
 * SetVisibility, which reads the first booking and the page's ToolTipFields. Row visibility is
 * settled in layers: the tool-tip list first, then the booking's HideGroup flag, then the
 * site-wide BrowseEventsShowGroupName setting. Each later layer can only hide the group and
 * contact rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Configuration;

public partial class Controls_BookingDetails : System.Web.UI.UserControl {
	/// <summary>
	/// Each index is the position of a field's row in Details, so these values must follow the
	/// order in which Details lays out its rows; SetVisibility reaches rows only through them.
	/// </summary>
	int reservationIdRow = 0;
	int bookingIdRow = 1;
	int eventNameRow = 2;
	int eventTypeRow = 3;
	int dateRow = 4;
	int locationRow = 5;
	int reservedTimeRow = 6;
	int eventTimeRow = 7;
	int setupRow = 8;
	int statusRow = 9;
	int groupRow = 10;
	int contactNameRow = 11;
	int contactPhoneRow = 12;
	int contactFaxRow = 13;
	int contactEmailRow = 14;
    int eventCoordinatorRow = 15;
    int salespersonRow = 16;
    int firstBookingRow = 17;
    int lastBookingRow = 18;
    int totalNumberOfBookingsRow = 19;
    int registrationUrlRow = 20;

    private int _bookingId = -1;
    /// <summary>
    /// Holds the bookings bound to Details; DataBind adds at most one booking to it, and only when
    /// it is still empty.
    /// </summary>
    private BookingsCollection<Booking> _bc = new BookingsCollection<Booking>();
    /// <summary>
    /// Both Enforce flags default to true and are passed unchanged to GetBookingById.
    /// </summary>
    private bool _enforceDisplayOnWeb = true;
    private bool _enforceRoomDisplayOnWeb = true;
    private Pages _onPage;
	
    public Pages OnPage { get { return _onPage; } set { _onPage = value; } }

	protected void Page_Load(object sender, EventArgs e)
	{
	}

	public int BookingId {
		get { return _bookingId; }
		set { _bookingId = value; }
	}
	
	public string CssClass {
		get { return Details.CssClass; }
		set { Details.CssClass = value; }
	}
	
	/// <summary>
	/// Callers may add bookings here before DataBind, and then no database lookup by BookingId
	/// takes place.
	/// </summary>
	public BookingsCollection<Booking> Bookings {
		get { return _bc; }
	}

	public bool EnforceDisplayOnWeb { get { return _enforceDisplayOnWeb; } set { _enforceDisplayOnWeb = value; } }
	public bool EnforceRoomDisplayOnWeb { get { return _enforceRoomDisplayOnWeb; } set { _enforceRoomDisplayOnWeb = value; } }

	public override void DataBind() {
		base.DataBind();
		if (_bc.Count == 0) {
			var bookingTable = ReservationsDatabase.GetBookingById(this.BookingId, this.EnforceDisplayOnWeb, this.EnforceRoomDisplayOnWeb);
			// An id that is hidden from the web by the Enforce flags or does not exist gives an
			// empty table; nothing is loaded then.
			if (bookingTable.Rows.Count > 0) {
				Booking b = new Booking();
				b.Load(bookingTable.Rows[0]);
				_bc.Add(b);
			}
		}
		Details.DataSource = _bc;
		Details.DataBind();
		// SetVisibility reads _bc[0], so it runs only when there is a booking, and after
		// Details.DataBind so that the rows it hides exist.
		if (_bc.Count > 0)
			SetVisibility();
	}
	
	/// <summary>
	/// Expects at least one booking in _bc and a page derived from BasePage, whose ToolTipFields
	/// lists the field names allowed to show.
	/// </summary>
	protected void SetVisibility() {
		// hide stuff based on Brower ToolTips setting 
		List<String> ToolTipFields = ((BasePage)Page).ToolTipFields;
		Details.Rows[eventNameRow].Visible = ToolTipFields.Contains("EventName"); 		
		Details.Rows[dateRow].Visible = ToolTipFields.Contains("Date");		
		Details.Rows[contactNameRow].Visible = ToolTipFields.Contains("FirstContactName");	
		Details.Rows[contactPhoneRow].Visible = ToolTipFields.Contains("FirstContactPhone");	
		Details.Rows[contactFaxRow].Visible = ToolTipFields.Contains("FirstContactFax");	
		Details.Rows[contactEmailRow].Visible = ToolTipFields.Contains("FirstContactEmailAddress");
        // With a single booking, its HideGroup flag hides the group row and all four contact rows
        // even when ToolTipFields lists them; with several bookings the group row is left as
        // Details rendered it.
        if (_bc.Count == 1)
        {
            if (((Booking)_bc[0]).HideGroup)
            {
                Details.Rows[groupRow].Visible = false;
                Details.Rows[contactNameRow].Visible = false;
                Details.Rows[contactPhoneRow].Visible = false;
                Details.Rows[contactFaxRow].Visible = false;
                Details.Rows[contactEmailRow].Visible = false;
            }
            else
            {
                Details.Rows[groupRow].Visible = ToolTipFields.Contains("Group");
            }
        }

        // Runs after the tool-tip and HideGroup checks so the site-wide setting wins: when it is
        // off, these rows stay hidden whatever ToolTipFields holds.
        if (!EmsParameters.BrowseEventsShowGroupName)
        {
            Details.Rows[groupRow].Visible = false;
            Details.Rows[contactNameRow].Visible = false;
            Details.Rows[contactPhoneRow].Visible = false;
            Details.Rows[contactFaxRow].Visible = false;
            Details.Rows[contactEmailRow].Visible = false;
        }
        Details.Rows[reservedTimeRow].Visible = ToolTipFields.Contains("ReservedTime");	
		Details.Rows[eventTimeRow].Visible = ToolTipFields.Contains("EventTime");	
		Details.Rows[locationRow].Visible = ToolTipFields.Contains("Room");	
		Details.Rows[setupRow].Visible = ToolTipFields.Contains("SetupInformation");	
		Details.Rows[statusRow].Visible = ToolTipFields.Contains("Status");
		Details.Rows[reservationIdRow].Visible = ToolTipFields.Contains("ReservationID");
		Details.Rows[bookingIdRow].Visible = ToolTipFields.Contains("BookingID");
		Details.Rows[eventTypeRow].Visible = ToolTipFields.Contains("EventType");
        Details.Rows[eventCoordinatorRow].Visible = ToolTipFields.Contains("EventCoordinator");
        Details.Rows[salespersonRow].Visible = ToolTipFields.Contains("Salesperson");
        Details.Rows[firstBookingRow].Visible = ToolTipFields.Contains("FirstBooking");
        Details.Rows[lastBookingRow].Visible = ToolTipFields.Contains("LastBooking");
        Details.Rows[totalNumberOfBookingsRow].Visible = ToolTipFields.Contains("TotalNoBooking");

        // A null or empty registration URL hides the row even when ToolTipFields contains
        // "RegistrationURL".
        if (String.IsNullOrEmpty(_bc[0].RegistrationUrl))
        {
            Details.Rows[registrationUrlRow].Visible = false;
        }
        else
        {
            Details.Rows[registrationUrlRow].Visible = ToolTipFields.Contains("RegistrationURL");
        }
	}
}
