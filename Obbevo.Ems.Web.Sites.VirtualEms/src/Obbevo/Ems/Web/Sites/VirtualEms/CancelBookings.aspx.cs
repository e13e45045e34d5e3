/*
 * Shows a reservation's bookings for cancellation and cancels the ones the user selects. Page_Load
 * finds the reservation and process template from the encrypted query string. When either is
 * missing, it looks up a BookingId in the database instead. It then has the server API fill a
 * CancelBookingsModel, which is serialized into jsonViewModel for the page. The cancelBookings
 * callback turns the selected ids into an XML list and sends it, with the reason and notes, to the
 * database.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using AutoMapper;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.WebText;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Resources;
using Obbevo.ExceptionHandling;
using Newtonsoft.Json;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.WebText;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
  public class CancelBookings : BasePage, ICallbackEventHandler
  {
    #region Members

    protected Obbevo.Web.Controls.HelpButton VEMSCancelBookingsHelp;

    #endregion Members

    #region Control Events and Overrides

    #region Page Level Events

    protected void Page_Load(object sender, EventArgs e)
    {
      // A timed-out session ends the load before the query string is read.
      if (DidSessionTimeout())
      {
        return;
      }

      int reservationId = -1;
      int bookingId = -1;
      int processTemplateId = -1;
      NameValueCollection queryString = Utilities.DecryptedQueryString;
      // Each id starts at -1, and the checks below treat -1 as not given.
      GetItemFromQueryString(ref reservationId, "ReservationId", queryString, false);
      GetItemFromQueryString(ref bookingId, "BookingId", queryString, false);
      GetItemFromQueryString(ref processTemplateId, "ProcessTemplateId", queryString, false);

      // If either the reservation or the template id is -1, both are replaced from the booking's
      // row, so a BookingId alone is enough. Example: ReservationId 5 with no template but
      // BookingId 9 loads booking 9 and takes its ReservationID and WebTemplateId, dropping the 5.
      if (reservationId == -1 || processTemplateId == -1)
      {
        if (bookingId > -1)
        {
          DataTable tbl = ReservationsDatabase.GetBookingById(bookingId);
          // An unknown booking id, or no usable id at all, sends the user to the expected-error
          // page for a missing or invalid query string.
          if (tbl.Rows.Count == 0)
          {
            Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
          }
          else
          {
            reservationId = Obbevo.Core.Utilities.GetInt(tbl.Rows[0]["ReservationID"]);
            processTemplateId = Obbevo.Core.Utilities.GetInt(tbl.Rows[0]["WebTemplateId"]);
          }
        }
        else
        {
          Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
        }
      }

      if (!Page.IsPostBack)
      {
        VEMSCancelBookingsHelp.ParentId = processTemplateId;
        CancelBookingsModel cbm = new CancelBookingsModel();
        cbm.ReservationId = reservationId;
        cbm.ProcessTemplateId = processTemplateId;

        // The model sent carries only the two ids. The API's JSON reply replaces it whole, so
        // every later value comes from that reply.
        cbm = JsonConvert.DeserializeObject< CancelBookingsModel>(ServerApi.PopulateCancelBookingsList(cbm));

        // Video conference host bookings stay only when they have a single occurrence; all other
        // bookings are kept.
        cbm.BookingList = cbm.BookingList.Where
        (
          b => !b.VideoConferenceHost || b.OccurrenceCount == 1
        ).ToList();

        // An empty event name is treated as no access to the reservation, and the user is
        // redirected instead of shown the list.
        if (!String.IsNullOrEmpty(cbm.EventName))
        {
          Master.SetDefaultHelpParentValues("VemsCancelBookingsHelp", ParentTypes.Building | ParentTypes.Room, cbm.ProcessTemplateId);
          QSBuilder["ReservationId"] = cbm.ReservationId.ToString();
          // The breadcrumb points back to the reservation summary through the shared encrypted
          // query string builder.
          cbm.BreadcrumbLink = Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);

          jsonViewModel = JsonConvert.SerializeObject(cbm);

          return;
        }
        else
        {
          Utilities.RedirectToExpectedError("NoAccessToItem");
          return;
        }
      }


    }
    #endregion Page Level Events

    #region Callbacks

    /// <summary>
    /// cancelBookings: cancels the ticked bookings (bookingIds as "id|id|") of the reservation with
    /// the reason and notes from the cancel-reason dialog.
    /// </summary>
    public override void RaiseCallbackEvent(string eventArgument)
    {
      base.RaiseCallbackEvent(eventArgument);
      if (ProcessCallback)
      {
        try
        {
          switch (_callbackParameters["router"].ToString())
          {
            case "cancelBookings":
              // The selected ids are parsed from the grid's multi-select string, and each becomes
              // one element; ids 3 and 7 give <bookings><booking id="3" /><booking id="7"
              // /></bookings>.
              string bookingsXml = "<bookings>" + String.Concat(GetSelectedIdsFromMultiSelectGridString(_callbackParameters["bookingIds"].ToString())
                .Select(id => "<booking id=\"" + id + "\" />")) + "</bookings>";
              ReservationsDatabase.CancelBookings(Obbevo.Core.Utilities.GetInt(_callbackParameters["reservationId"]), bookingsXml,
                Obbevo.Core.Utilities.GetInt(_callbackParameters["cancelReason"]), Convert.ToString(_callbackParameters["cancelNotes"]));
              // This route adds nothing to JsonSB; the reply is that builder as closed by
              // CloseJsonSB.
              _callbackResult = CloseJsonSB(JsonSB);
              break;
            default:
              break;
          }
        }
        catch (Exception ex)
        {
          // Failures from parsing or the cancel call become the callback's error result.
          _callbackResult = HandleCallbackError(ex, _callbackParameters);
        }
      }
    }

    #endregion Callbacks

    #endregion Control Events and Overrides

    #region Public Properties

    public new BaseMasterPage Master
    {
      get { return (BaseMasterPage)base.Master; }
    }
    /// <summary>
    /// Set only when a first load finds an event name; it stays empty on postbacks and on redirect
    /// paths.
    /// </summary>
    protected string jsonViewModel = string.Empty;
    #endregion Public Properties

  }
}
