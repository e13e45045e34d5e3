/*
 * Builds a one-day room availability grid and serves it to the browser: as JSON properties on the
 * first load, and later through callbacks. Page_Load and the loadGrid callback both go through
 * LoadEventGridModel. That method fills FilterModel when no filters were sent, settles the time
 * zone, queries bookable rooms for the chosen date and shapes the result into buildings.
 * FilterModel is state shared across these steps: a callback replaces it with the posted filters
 * before the grid is built, and Page_Load serializes it only after the grid call has created it.
 * Other callbacks return filter lists, room tips and booking links.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using Newtonsoft.Json;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
  public class BrowseForSpace : BasePage, ICallbackEventHandler, IRegisterHolidays
  {
    #region Members

    protected Obbevo.Web.Controls.HelpButton VEMSBrowseForSpaceHelp;

    #endregion Members

    #region Public Properties

    public string EventGridJSON { get; set; }
    public string FilterJSON { get; set; }
    public string TimeZoneJSON { get; set; }
    public DynamicFilterModel FilterModel { get; set; }

    #endregion Public Properties

    #region Event Handlers

    #region Page Level Events

    protected void Page_Load(object sender, EventArgs e)
    {
      // Guests may use the page when the spacebrowser role is open to them; otherwise a timed-out
      // session ends the load here, and the JSON properties stay unset.
      if (!IsAvailableToGuest(VemsRoles.spacebrowser) && DidSessionTimeout()) { return; }

      if (!Page.IsPostBack)
      {
        AllowedRoles.Add(VemsRoles.spacebrowser);
        SetDefaultHelpLookupKey("VemsBrowseForSpaceHelp");

        // The same time zone list serves as the grid's fallback zone and as TimeZoneJSON, so it is
        // fetched once per first load.
        IEnumerable<TimeZoneModel> tzData = ServerApi.GetTimeZonesData(-1);

        var eventGridModel = LoadEventGridModel(tzData);

        // The three JSON strings are set only on the first request; on a postback they stay null.
        EventGridJSON = JsonConvert.SerializeObject(eventGridModel);
        FilterJSON = JsonConvert.SerializeObject(FilterModel);
        TimeZoneJSON = JsonConvert.SerializeObject(tzData);
      }
    }
    #endregion Page Level Events

    #region Callback

    /// <summary>
    /// The page's callback router: "loadGrid" the grid of the day and filters sent (filters: the
    /// filter items as JSON), "loadFilters" and "changeArea" the filter lists, "roomTip" a room's
    /// tip, "book" the room requests a pick of room and time goes on to.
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
            case "loadGrid":
              // The posted filter items replace FilterModel before LoadEventGridModel runs, so its
              // default model is skipped and the grid follows the client's filters. Time zones are
              // fetched again because this request skips the first-load branch of Page_Load.
              FilterModel = new DynamicFilterModel { Filters = JsonConvert.DeserializeObject<List<DynamicFilterItem>>(_callbackParameters["filters"].ToString()) };
              _callbackResult = JsonConvert.SerializeObject(LoadEventGridModel(ServerApi.GetTimeZonesData(-1)));
              break;
            case "loadFilters":
              _callbackResult = JsonConvert.SerializeObject(FacilitiesDatabase.GetBrowseFacilitiesData(-1, -1, true, -1));
              break;
            case "changeArea":
              _callbackResult = JsonConvert.SerializeObject(FacilitiesDatabase.ChangeAreaCallback(Obbevo.Core.Utilities.GetInt(_callbackParameters["areaId"]), -1));
              break;
            case "roomTip":
              _callbackResult = JsonConvert.SerializeObject(FacilitiesDatabase.BrowseFacilitiesRoomTipCallback(Obbevo.Core.Utilities.GetInt(_callbackParameters["roomId"])));
              break;
            case "book":
              book();
              break;
            // An unknown router leaves _callbackResult as it is.
            default:
              break;
          }
        }
        catch (Exception ex)
        {
          // Any failure in a route, including bad JSON or an unparsable date, becomes the
          // callback's error result instead of propagating.
          _callbackResult = HandleCallbackError(ex, _callbackParameters);
        }
      }
    }

    /// <summary>
    /// The room request link of each of the user's templates that books the room, with the room,
    /// start, end and time zone picked; none for a user who may not book (CanBook).
    /// </summary>
    private void book()
    {
      var links = new List<object>();
      // A user id of 0 or below yields an empty JSON array, which matches CanBook being false in
      // the grid.
      if (WebUser.UserId > 0)
      {
        int roomId = Obbevo.Core.Utilities.GetInt(_callbackParameters["roomId"]);
        // One link per template row the room offers this user; a room with no templates also
        // yields an empty array.
        foreach (DataRow template in FacilitiesDatabase.GetRoomTemplates(roomId, WebUser.UserId).Rows)
        {
          var qs = new SecureQueryString();
          qs["ProcessTemplateId"] = template["TemplateId"].ToString();
          // Start and end are parsed with the invariant culture, then written back with ToString()
          // in the current culture before being encrypted.
          qs["start"] = DateTime.Parse(_callbackParameters["start"].ToString(), CultureInfo.InvariantCulture).ToString();
          qs["end"] = DateTime.Parse(_callbackParameters["end"].ToString(), CultureInfo.InvariantCulture).ToString();
          qs["roomid"] = roomId.ToString();
          qs["timezoneid"] = Obbevo.Core.Utilities.GetInt(_callbackParameters["timezoneId"]).ToString();
          // The encrypted query string hands template, start, end, room and zone to
          // RoomRequest.aspx together.
          links.Add(new { Description = template["Description"].ToString(), Url = Obbevo.Web.Core.Utilities.BuildVirtualPath("RoomRequest.aspx?" + qs.EncryptedString) });
        }
      }
      _callbackResult = JsonConvert.SerializeObject(links);
    }

    #endregion Callback
    #endregion Event Handlers

    #region Private Methods
    /// <summary>
    /// Returns the grid model for one whole day in the filter's time zone, with the booking flag
    /// set from the user id.
    /// </summary>
    private EventGridModel LoadEventGridModel(IEnumerable<TimeZoneModel> tzData)
    {
      // FilterModel is created here (unless a callback set it from the filters sent) and serialized
      // afterwards by Page_Load, so this call must run before FilterJSON is built.
      FilterModel = FilterModel ?? new DynamicFilterModel(DynamicFilterParents.Locations, -1);
      // These unboxing casts throw if the filter holds a start date, time zone or capacity of
      // another type.
      var date = (DateTime)FilterModel.GetValue(DynamicFilterNames.StartDate);
      int tz = (int)FilterModel.GetValue(DynamicFilterNames.TimeZone);

      // Only when both the filter and the user have no zone (-1) does the first listed zone become
      // the default. It is written to the filter value and to the matching required filter, so
      // both copies agree when FilterModel is serialized. If only the user has a zone, tz stays -1
      // and is passed on as -1.
      if (tz == -1 && WebUser.TimeZoneId == -1 && tzData.Count() > 0)
      {
        tz = tzData.First().TimeZoneID;
        FilterModel.SetValue(DynamicFilterNames.TimeZone, tz.ToString());
        var tzfilter = FilterModel.RequiredFilters.Where(f => f.filterName == DynamicFilterNames.TimeZone.ToString()).FirstOrDefault();
        if (tzfilter != null)
        {
          tzfilter.value = tz.ToString();
        }
      }

      // The query window runs from the chosen date to one minute before the next day: a date at
      // 00:00 gives a range ending at 23:59 the same day.
      DataSet ds = ReservationsDatabase.GetBookRooms(
          FilterModel.BuildXMLString(DynamicFilterNames.RoomTypes),
          FilterModel.BuildXMLString(DynamicFilterNames.SetupTypes),
          date,
          date.AddDays(1).AddMinutes(-1),
          tz,
          FilterModel.BuildXMLString(DynamicFilterNames.Features),
          FilterModel.BuildXMLString(DynamicFilterNames.Floors),
          (int)FilterModel.GetValue(DynamicFilterNames.Capacity),//capacity,
          -1,//reservationId,
          0,//setupValidationRule,
          EmsParameters.RowCountForBook,
          EmsParameters.RoomSortColumn.ToString(),
          0,//sortColumnDirection,
          FilterModel.BuildXMLString(DynamicFilterNames.Locations),
          WebUser,
          false);

      // The data set is read by position: tables 0 to 2 go to LoadEventGridModelBuildings, and
      // each row of table 3 becomes an available building with an empty room list.
      return new EventGridModel
      {
        CanBook = WebUser.UserId > 0,
        Buildings = ServerApi.LoadEventGridModelBuildings(ds.Tables[0], ds.Tables[1], ds.Tables[2],string.Empty,false),
        AvailableBuildings = ds.Tables[3].AsEnumerable().Select(
                delegate(System.Data.DataRow b)
                {
                  return new EventGridBuildingModel
                  {
                    Id = b.Field<int>("BuildingId"),
                    Code = b.Field<string>("BuildingCode"),
                    Description = b.Field<string>("BuildingDescription"),
                    TimeZoneId = b.Field<int>("TimeZoneId"),
                    TimeZone = b.Field<string>("TimeZone"),
                    OffsetMinutes = b.Field<int>("OffsetMinutes"),
                    Rooms = new List<EventGridRoomModel>()
                  };
                }
            )
      };
    }
    #endregion Private Methods

    #region Public Properties

    /// <summary>
    /// Typed access to the master page; the cast throws if the page runs under a master of another
    /// type.
    /// </summary>
    public new BaseMasterPage Master
    {
      get { return (BaseMasterPage)base.Master; }
    }
    #endregion Public Properties

  }
}
