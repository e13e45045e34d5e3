/*
 * Event browsing page whose bookings are loaded by callbacks. Every request first checks guest
 * access and session timeout and reads the roll-up setting. A first GET builds the JSON view
 * model, the floor map values and the tab layout. Callbacks are routed by "router": "loadTab"
 * loads the bookings for the tab's range, "loadFilters" returns the filter lists, and "changeArea"
 * returns an area's buildings. tabIndex uses the tab named in the callback, or the default display
 * format if none is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Facilities;
using Obbevo.Security;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Newtonsoft.Json;
using Obbevo.Ems.Web.Sites.VirtualEms;

public partial class BrowseEvents : BaseBrowseEvents
{
    private static BasePageUtilities _basePageUtils = new BasePageUtilities();
    /// <summary>
    /// Holds the JSON model after a first GET; it stays empty on postbacks and callbacks.
    /// </summary>
    protected string browseEventsViewModel = string.Empty;
    protected Obbevo.Web.Controls.HelpButton VEMSBrowseEventsHelp;

    /// <summary>
    /// Positions of the tables in the DataSet from GetBrowseEventsData; "Areas" is found by name
    /// instead.
    /// </summary>
    private struct TableIndex
    {
        public static int Buildings = 0;
        public static int EventTypes = 1;
        public static int GroupTypes = 2;
        public static int RoomTypes = 3;
        public static int Rooms = 4;
    };

    public DynamicFilterModel FilterModel
    {
        get;
        set;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        #region pre page load

        // Stops when guests cannot use the event browser and DidSessionTimeout reports a timeout.
        if (!BasePage.IsAvailableToGuest(VemsRoles.eventbrowser) && DidSessionTimeout())
        {
            return;
        }
        // Set on every request, including callbacks, because loadTab and
        // GetNavigateUrlForEventLink both read it.
        _rolllupToReservation = EmsParameters.BrowseEventsCollapseToReservation;
        // The grid's sort fields are the page's own (HandleLoad registers them), so its headers sort
        // through callbacks on callbacks too.
        ListViewGrid.SortFieldsRegistered = true;

        #endregion

        #region page load

        // Runs only on a plain first GET, not on postbacks or callbacks.
        if (!Page.IsPostBack && !this.Page.IsCallback)
        {
            Session["Reservation"] = null;
            AllowedRoles.Add(VemsRoles.eventbrowser);
            base.SetDefaultHelpLookupKey("VemsBrowseEventsHelp");

            // get the floormap webserviceurl config.. and hash.
            FloormapWebserviceUrl = EmsParameters.FloorMappingWebServiceUrl;
            FloorMapHash = Obbevo.Ems.Security.SecurityHash.GetFloorMapHash();

            GetIdentityForStaticContext();

            FilterModel = new DynamicFilterModel(DynamicFilterParents.Events, -1);
            BrowseEventsModel browseEventsModel = new BrowseEventsModel();
            // Uses the server's local date, while the filter lists use WebUser.TodayForUser.
            browseEventsModel.ListDate = DateTime.Now.Date;
            browseEventsModel.ShowGroupName = EmsParameters.BrowseEventsShowGroupName;
            browseEventsModel.ShowLocation = EmsParameters.BrowseEventsShowLocation;
            browseEventsModel.ShowEndTime = EmsParameters.BrowseShowEndTime;
            browseEventsModel.UserCanViewLocations = this.CurrentPrincipal.IsInRole(VemsRoles.locationdetails);
            browseEventsModel.RollupBookingsToReservation = EmsParameters.BrowseEventsCollapseToReservation;
            browseEventsModel.BrowseEventsDefaultDisplayFormat = EmsParameters.BrowseEventsDefaultDisplayFormat;
            browseEventsViewModel = JsonConvert.SerializeObject(browseEventsModel);

            // The tab strip, the list or calendar view and the buttons; the bookings come through the
            // callback router.
            BrowseTabs.SelectedTab = tabIndex;
            HandleLoad(BrowseEventsMultiView, tabIndex, ListViewGrid, GroupByLocation, GroupByGroup);
            WireUpJSEvents(TodayButton, ThisWeekButton, ThisMonthButton, GroupByDate, GroupByGroup, GroupByLocation);
        }

        #endregion
    }

    /// <summary>
    /// The tab asked for by a callback, else the default display format.
    /// </summary>
    protected override int tabIndex
    {
        get
        {
            // For example, a callback with the tab key set to "1" gives 1; without the key the
            // configured default format is used.
            return _callbackParameters.ContainsKey(onTabCallbackKey) ? Obbevo.Core.Utilities.GetInt(_callbackParameters[onTabCallbackKey]) : EmsParameters.BrowseEventsDefaultDisplayFormat;
        }
    }

    /// <summary>
    /// The page's callback router: "loadTab" the bookings of the tab's day, week or month,
    /// "loadFilters" the filter lists, "changeArea" the buildings of an area.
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
                    case "loadTab":
                        loadTab();
                        break;
                    case "loadFilters":
                        // Asks for today's range with no filters and no paging; only the lookup
                        // tables are sent back.
                        DataSet lists = ReservationsDatabase.GetBrowseEventsData(WebUser.TodayForUser, WebUser.TodayForUser, -1, -1, -1, -1, -1, string.Empty, string.Empty, 0, 0, false, _rolllupToReservation);
                        _callbackResult = JsonConvert.SerializeObject(new
                        {
                            Locations = lists.Tables[TableIndex.Buildings],
                            EventTypes = lists.Tables[TableIndex.EventTypes],
                            GroupTypes = lists.Tables[TableIndex.GroupTypes],
                            RoomTypes = lists.Tables[TableIndex.RoomTypes],
                            Areas = lists.Tables["Areas"]
                        });
                        break;
                    case "changeArea":
                        // Returns the facilities for the area id in the callback.
                        _callbackResult = JsonConvert.SerializeObject(ReservationsDatabase.BrowseEventsGetFacilitiesForArea(Obbevo.Core.Utilities.GetInt(_callbackParameters["areaId"])));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                _callbackResult = HandleCallbackError(ex, _callbackParameters);
            }
        }
    }

    /// <summary>
    /// The bookings of the tab's range from the date sent (moved by move days, weeks or months),
    /// grouped, sorted and paged as sent: with the dynamic filters sent when any holds a value,
    /// else all, rolled up to reservations or not as the setting says.
    /// </summary>
    private void loadTab()
    {
        int tab = tabIndex;
        setPageSize(tab);
        // The start date comes from the sent date moved by "move" units of the tab; the end date
        // follows from the tab and that start.
        _startDate = getStartDate((TabsIndex)tab, Obbevo.Core.Utilities.GetDateFromDateWithDay(_callbackParameters["date"]), Obbevo.Core.Utilities.GetInt(_callbackParameters["move"]));
        _endDate = getEndDate((TabsIndex)tab, _startDate);
        // Grouping defaults to "Date" when none is sent.
        _activeGrouping = callbackValue(ListViewGrid.GroupByEmsDataId, "Date");

        // A missing filter list becomes "[]", so an empty list is deserialized and the unfiltered
        // query runs.
        var filters = new DynamicFilterModel { Filters = JsonConvert.DeserializeObject<List<DynamicFilterItem>>(callbackValue("filters", "[]")) };
        DataSet ds;
        // The filtered query runs only if at least one filter has a non-empty value; only the
        // unfiltered query gets the active grouping.
        if (filters.Filters.Any(f => !string.IsNullOrEmpty(f.value)))
        {
            ds = ReservationsDatabase.GetBrowseEventsWithFilters(_startDate, _endDate, filters.BuildXMLString(DynamicFilterNames.GroupTypes), filters.BuildXMLString(DynamicFilterNames.EventTypes),
                (string)filters.GetValue(DynamicFilterNames.Room), filters.BuildXMLString(DynamicFilterNames.RoomTypes), filters.BuildXMLString(DynamicFilterNames.Locations),
                (string)filters.GetValue(DynamicFilterNames.GroupName), (string)filters.GetValue(DynamicFilterNames.EventName), _pageSize, onPage, dropEventsInPast(tab), _rolllupToReservation);
        }
        else
        {
            ds = ReservationsDatabase.GetBrowseEventsPostBackData(_startDate, _endDate, -1, -1, -1, -1, -1, string.Empty, string.Empty, _pageSize, onPage, dropEventsInPast(tab), _rolllupToReservation, _activeGrouping);
        }
        // Table 1 supplies the bookings, and table 0 is passed along to the collection loader.
        _bookings.LoadCollectionFromTable(ds.Tables[1], ds.Tables[0]);

        setMultiViewActiveIndex(BrowseEventsMultiView, tab);
        bindPage(tab, _activeGrouping, callbackValue(ListViewGrid.SortColumnEmsDataId, "TimeEventStart"), callbackValue(ListViewGrid.SortDirectionEmsDataId, "ASC"), ListViewGrid, CalendarHolder, ber);
        _callbackResult = buildCallbackResult(BrowseEventsMultiView, tab, GroupByGroup, GroupByLocation, GroupByDate, ListViewGrid);
    }

    /// <summary>
    /// Returns ifMissing when the key is absent or its value is null.
    /// </summary>
    private string callbackValue(string key, string ifMissing)
    {
        return _callbackParameters.ContainsKey(key) && _callbackParameters[key] != null ? _callbackParameters[key].ToString() : ifMissing;
    }

    /// <summary>
    /// Sets ReservationId and Date on the page's shared QSBuilder. With roll-up on, it links to
    /// ReservationDetails; otherwise it adds BookingId and links to BookingDetails.
    /// </summary>
    public string GetNavigateUrlForEventLink(object id, object date, object reservationId)
    {
        base.AddQuerystringValue("ReservationId", Obbevo.Core.Utilities.GetInt(reservationId));
        base.AddQuerystringValue("Date", Obbevo.Core.Utilities.GetDate(date).ToShortDateString());

        if (this._rolllupToReservation)
        {
            return Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationDetails.aspx?" + this.QSBuilder.EncryptedString);
        }
        else
        {
            base.AddQuerystringValue("BookingId", Obbevo.Core.Utilities.GetInt(id));
            return Obbevo.Web.Core.Utilities.BuildVirtualPath("BookingDetails.aspx?" + this.QSBuilder.EncryptedString);
        }
    }

    public Obbevo.Web.Core.BaseMasterPage Master
    {
        get { return (Obbevo.Web.Core.BaseMasterPage)Page.Master; }
    }

    /// <summary>
    /// Set only on a first GET, from settings and SecurityHash; otherwise both stay empty.
    /// </summary>
    public string FloormapWebserviceUrl = string.Empty;
    public string FloorMapHash = string.Empty;
}
