/*
 * Shows a chosen set of a reservation's details in a DetailsView, for the Book Now tooltip and its
 * accessible version. DataBind uses a table the caller supplies, or loads one by ReservationId,
 * binds it, and then sets each row's visibility by fixed position. Visibility follows the page's
 * ToolTipFields list, the record's HideGroup flag, the global setting for showing group names, and
 * whether a registration URL is present. Rules applied later override earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;

using Obbevo.Ems.Web.Sites.VirtualEms;


public partial class Controls_ReservationDetails : System.Web.UI.UserControl
{
    // This control is used to display appropriately chosen attributes from reservation details
    // in the Book Now Tool Tip and the Accessibility Version of Book Now
    private const int ReservationIdRow = 0;
    /// <summary>
    /// Positions in Details.Rows; they must match the order in which the DetailsView renders its
    /// fields.
    /// </summary>
    private const int EventNameRow = 1;
    private const int FirstBookingRow = 2;
    private const int LastBookingRow = 3;
    private const int TotalNumberOfBookingsRow = 4;
    private const int GroupRow = 5;
    private const int ContactNameRow = 6;
    private const int ContactPhoneRow = 7;
    private const int ContactFaxRow = 8;
    private const int ContactEmailRow = 9;
    private const int EventTypeRow = 10;
    private const int EventCoordinatorRow = 11;
    private const int SalespersonRow = 12;
    private const int RegistrationUrlRow = 13;

    // ReSharper disable once InconsistentNaming
    protected DetailsView Details;

    /// <summary>
    /// Passed to the database lookup when this control loads the details itself.
    /// </summary>
    private bool _enforceDisplayOnWeb = true;

    public bool EnforceDisplayOnWeb
    {
        set { _enforceDisplayOnWeb = value; }
        get { return _enforceDisplayOnWeb; }
    }

    private int _reservationId;
    private DataTable _reservationDetails;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    public string CssClass
    {
        get { return Details.CssClass; }
        set { Details.CssClass = value; }
    }

    public int ReservationId
    {
        set { _reservationId = value; }
        get { return _reservationId; }
    }

    public DataTable ReservationDetails
    {
        get { return _reservationDetails; }
        set { _reservationDetails = value; }
    }

    public override void DataBind()
    {
        base.DataBind();
        if (_reservationDetails == null)
        {
            // Loads the details only when the caller has not supplied a table; a supplied table is
            // used as given.
            _reservationDetails = Obbevo.Ems.Web.Sites.VirtualEms.Reservations.ReservationsDatabase.GetReservationForTip(ReservationId, EnforceDisplayOnWeb);
        }

        Details.DataSource = ReservationDetails;
        Details.DataBind();

        // Runs after binding, because Details.Rows exists only once the view has been bound.
        SetVisibility();
    }

    protected void SetVisibility()
    {
        // The hosting page must be a BasePage; its list holds the field names to show.
        List<string> shownFields = ((BasePage)Page).ToolTipFields;
            
        Details.Rows[ReservationIdRow].Visible = shownFields.Contains("ReservationID");
        Details.Rows[EventNameRow].Visible = shownFields.Contains("EventName");

        // Contact rows are first set from the field list; the group rules below can hide them
        // again.
        Details.Rows[ContactNameRow].Visible = shownFields.Contains("FirstContactName");
        Details.Rows[ContactPhoneRow].Visible = shownFields.Contains("FirstContactPhone");
        Details.Rows[ContactFaxRow].Visible = shownFields.Contains("FirstContactFax");
        Details.Rows[ContactEmailRow].Visible = shownFields.Contains("FirstContactEmailAddress");

        // HideGroup is checked only when exactly one row came back; otherwise the group row keeps
        // the visibility it had after binding.
        if (ReservationDetails != null && ReservationDetails.Rows.Count == 1)
        {
            if (Obbevo.Core.Utilities.GetInt(ReservationDetails.Rows[0]["HideGroup"]) == 1)
            {
                // HideGroup = true ==> Suppress the following rows...
                Details.Rows[GroupRow].Visible = false;
                Details.Rows[ContactNameRow].Visible = false;
                Details.Rows[ContactPhoneRow].Visible = false;
                Details.Rows[ContactFaxRow].Visible = false;
                Details.Rows[ContactEmailRow].Visible = false;
            }
            else
            {
                Details.Rows[GroupRow].Visible = shownFields.Contains("Group");
            }
        }

        if (!EmsParameters.BrowseEventsShowGroupName)
        {
            // The global setting overrides both the field list and HideGroup for the group and
            // contact rows.
            Details.Rows[GroupRow].Visible = false;
            Details.Rows[ContactNameRow].Visible = false;
            Details.Rows[ContactPhoneRow].Visible = false;
            Details.Rows[ContactFaxRow].Visible = false;
            Details.Rows[ContactEmailRow].Visible = false;
        }
            
        Details.Rows[EventTypeRow].Visible = shownFields.Contains("EventType");
        Details.Rows[EventCoordinatorRow].Visible = shownFields.Contains("EventCoordinator");
        Details.Rows[SalespersonRow].Visible = shownFields.Contains("Salesperson");
        Details.Rows[FirstBookingRow].Visible = shownFields.Contains("FirstBooking");
        Details.Rows[LastBookingRow].Visible = shownFields.Contains("LastBooking");
        Details.Rows[TotalNumberOfBookingsRow].Visible = shownFields.Contains("TotalNoBooking");

        // Registration URL
        if (string.IsNullOrEmpty(_reservationDetails.Rows[0]["RegistrationUrl"].ToString()))
        {
            // An empty RegistrationUrl hides the row whatever the field list says; a DBNull value
            // turns into an empty string here.
            Details.Rows[RegistrationUrlRow].Visible = false;
        }
        else
        {
            Details.Rows[RegistrationUrlRow].Visible = shownFields.Contains("RegistrationURL");
        }

    }
}
