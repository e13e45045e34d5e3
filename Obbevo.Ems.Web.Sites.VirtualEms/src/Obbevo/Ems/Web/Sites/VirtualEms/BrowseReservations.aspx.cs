/*
 * Builds the reservation and booking lists for the signed-in user's own events page. Page_Load
 * fills a MyEventsModel with the user's today, building ids, cancel reasons and the sort order of
 * each list. It then passes that model to ServerApi for the reservations and again for the
 * bookings, and keeps the final JSON in jsonViewModel for the page. Later callbacks, chosen by
 * their "router" value, refill parts of that model, give calendar data, or run a quick search
 * without reloading the page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using AutoMapper;
using Obbevo.Core;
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
using Obbevo.Ems.Categories;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.WebText;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using System.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
  public class Reservations_BrowseReservations : BasePage, ICallbackEventHandler
  {
    protected Obbevo.Web.Controls.HelpButton VEMSBrowseReservationsHelp;

    #region Control Events and Overrides

    #region Page Level Events

    protected void Page_Load(object sender, EventArgs e)
    {
      // A timed-out session leaves the page without loading any reservations.
      if (DidSessionTimeout())
      {
        return;
      }

      Page.Title = PageTitles.BrowseReservations;
      SetDefaultHelpLookupKey("VEMSBrowseReservationsHelp");

      MyEventsModel mem = new MyEventsModel();

      // The booking list starts at the user's own today rather than the server date.
      VirtualIdentity dp = (new ObbevoPrincipal(HttpContext.Current.User.Identity)).Identity as VirtualIdentity;
      // Taking the date from the identity means a user in another time zone sees the bookings of
      // their own day.
      mem.BookingListDate = dp.TodayForUser;

      foreach (DataRow row in FacilitiesDatabase.GetLocationsForFilter(WebUser, -1, null).Tables[0].Rows)
      {
        // Rows whose Type is -1 are buildings; only their ids go into the user's building list.
        if (row.Field<int>("Type") == -1)
        {
          mem.UserBuildingIdList.Add(row.Field<int>("Id"));
        }
      }

      // ServerApi answers with a JSON string, so it is turned back into a list before it goes into
      // the model.
      mem.CancelReasons = JsonConvert.DeserializeObject<List<CancelReason>>(ServerApi.GetCancelReasons());

      // current reservations
      mem.CurrentReservations.SortProperty = "Start";
      mem.CurrentReservations.SortDescending = false;

      // past reservations
      mem.PastReservations.SortProperty = "End";
      mem.PastReservations.SortDescending = true;

      // daily bookings
      mem.DailyBookings.SortProperty = "Start";
      mem.DailyBookings.SortDescending = false;

      // get the reservations
      mem = JsonConvert.DeserializeObject<MyEventsModel>(ServerApi.PopulateReservationList(mem));
      // The model comes back from ServerApi as JSON and replaces mem, so the booking list is built
      // from the filled model, not from the one set up above; its returned string is stored as it
      // is, with no further serializing.
      this.jsonViewModel = ServerApi.PopulateBookingList(mem);
    }
    #endregion Page Level Events

    /// <summary>
    /// The page's views: "reservations" (current and past, a page of each) and "bookings" (of the
    /// model's booking list date) refill the posted model; "calendar" gives the bookings and
    /// holidays from start to end; "quickSearch" the reservations whose id is the text or whose
    /// event name contains it.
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
            case "reservations":
              _callbackResult = ServerApi.PopulateReservationList(JsonConvert.DeserializeObject<MyEventsModel>(_callbackParameters["model"].ToString()));
              break;
            case "bookings":
              _callbackResult = ServerApi.PopulateBookingList(JsonConvert.DeserializeObject<MyEventsModel>(_callbackParameters["model"].ToString()));
              break;
            case "calendar":
              // Both dates are parsed with the invariant culture, so the client's format does not
              // depend on the user's culture; showCancelled decides whether cancelled bookings go
              // into the calendar data.
              DataSet calendar = ReservationsDatabase.BrowseReservationsCalendarData(DateTime.Parse(_callbackParameters["start"].ToString(), System.Globalization.CultureInfo.InvariantCulture),
                DateTime.Parse(_callbackParameters["end"].ToString(), System.Globalization.CultureInfo.InvariantCulture), Obbevo.Core.Utilities.GetBool(_callbackParameters["showCancelled"]));
              _callbackResult = WebUtilities.BuildBookingsAndHoldiaysForWeeklyCal(calendar, this, true, false);
              break;
            case "quickSearch":
              string text = _callbackParameters["searchText"].ToString();
              int reservationId;
              // Text that parses as a number is searched both as an id and as name text: "1042"
              // gives id 1042 and text "1042", while "Board" gives id -1 and text "Board".
              DataTable found = ReservationsDatabase.GetBrowseReservationsQuickSearch(int.TryParse(text, out reservationId) ? reservationId : -1, text, 0);
              // AutoMapper maps the reader's columns onto ReservationSummary by name; every
              // summary then gets its edit link before serializing.
              List<ReservationSummary> reservations = Mapper.DynamicMap<IDataReader, List<ReservationSummary>>(found.CreateDataReader());
              reservations.ForEach(r => r.EditLink = Helpers.UrlHelpers.GetNavigateUrlForReservation(r.Id, null));
              _callbackResult = JsonConvert.SerializeObject(reservations);
              break;
          }
        }
        catch (Exception ex)
        {
          // An exception in any route becomes the error result built from the same parameters, so
          // the client always gets an answer.
          _callbackResult = HandleCallbackError(ex, _callbackParameters);
        }
      }
    }

    #endregion Control Events and Overrides

    #region Public Properties

    public new BaseMasterPage Master
    {
      get { return (BaseMasterPage)base.Master; }
    }
    /// <summary>
    /// Stays empty when the session timed out, because Page_Load returns before filling it.
    /// </summary>
    protected string jsonViewModel = string.Empty;
    #endregion Public Properties

  }
}
