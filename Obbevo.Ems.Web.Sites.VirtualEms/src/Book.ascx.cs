/*
 * Renders a room-availability grid as HTML strings and returns it either into the page or as a
 * JSON fragment for script callbacks. GetData runs setDates and setForPage, then queries
 * ReservationsDatabase for a DataSet of GMT times, rooms, buildings, bookings, building hours and
 * resources. BindBook reads that DataSet: it sets the book start and end and the local offset,
 * sorts the rooms and keeps the tables in fields. It then writes the header row and one block per
 * building, where bindRooms draws resource, booking, setup/teardown and building-hours bars for
 * each room. Shared fields carry state between these steps, so BindBook must follow setDates and
 * setForPage; BuildBookCallback runs them in that order.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Xsl;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using Obbevo.Security;
using Obbevo;
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Web.Core;
using Obbevo.Web.Controls;
using System.Text;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Reservations;

/// <summary>
/// Members called here without a definition, such as setDates, buildTimeCells, buildBarWidth,
/// getLeftOfBar, SetTimeValues and BuildRequestBarsAndTimeBlocks, come from the BookBase
/// inheritance chain.
/// </summary>
public class Controls_Book : Obbevo.Ems.Web.Sites.VirtualEms.BookBase
{
    #region Variables

    /// <summary>
    /// How wide the room selection column is on the book, in percent.
    /// 
    /// By default, this equals 100% minus the width of the time blocks on the book 
    /// minus the width of the capacity column.
    /// 
    /// It is recalculated if a user sets the width of the time blocks.
    /// </summary>
    private int _roomColumnWidth = -1;

    /// <summary>
    /// How wide the capacity column is on the book, in percent.
    /// 
    /// If the column should be hidden, this is initialized to 0, 
    /// but this is recalculated if the user sets the width of the time blocks.
    /// </summary>
    private int _capacityColumnWidth = -1;

    /// <summary>
    /// Which screen use is using the book control to display rooms.
    /// </summary>
    private Pages _onPage = Pages.BrowseForSpace;

    /// <summary>
    /// How many rooms to display in the book.
    /// </summary>
    private int _rowCount = 50;

    /// <summary>
    /// When true, BindBook hides the arrow wrappers with display:none; the date label itself is
    /// still set.
    /// </summary>
    private bool _hideDateRow = false;
	/// <summary>
	/// Lazily filled from Session by activeReservation; it stays null when no reservation is stored
	/// for TemplateId.
	/// </summary>
	private Reservation _activeReservation = null;
	/// <summary>
	/// Filled by BindBook from the BookRooms table and sorted there; bindBuildings then takes each
	/// building's subset through GetByBuilding.
	/// </summary>
	private RoomsCollection<BookRoom> _rooms = new RoomsCollection<BookRoom>();
	/// <summary>
	/// One instance is reused for every room in EditBooking mode; each room overwrites all four
	/// keys before EncryptedString is read, so the value in an edit link always belongs to that
	/// room's booking.
	/// </summary>
	SecureQueryString _qs = new SecureQueryString();
	/// <summary>
	/// Set only by setForPage and true only on RoomRequest, where bindRooms adds an add-room image
	/// to each row.
	/// </summary>
	private bool _showCheckBoxes = false;
	/// <summary>
	/// Passed to GetBookData; setForPage starts from the site parameter, may take the reservation's
	/// template value, and resets it to None on BrowseForSpace.
	/// </summary>
	private SetupTypeValidationRules _setupTypeValidationRule = SetupTypeValidationRules.None;
	/// <summary>
	/// Column name handed to GetBookData: "Description" or "SeqNo", chosen in setForPage.
	/// </summary>
	private string _sortRoomsBy = "";
	/// <summary>
	/// These four tables are copied from the DataSet in BindBook and read later while the room rows
	/// are built; they stay null when BindBook finds no rooms.
	/// </summary>
	private DataTable _eventsTable = null;
	private DataTable _buildingHoursTable = null;
	private DataTable _roomResources = null;
	private DataTable _resourcesInUse = null;
    /// <summary>
    /// Minutes from the book's GMT times to local time, read from OffsetToLocal. BookStart plus
    /// this bias gives the local start shown to the user.
    /// </summary>
    private int _bookGmtBias = 0;
    /// <summary>
    /// Overwritten for each building in bindBuildings just before bindRooms runs, because bindRooms
    /// reads it to move that building's hours to GMT.
    /// </summary>
    private int _buildingGmtBias = 0;
    /// <summary>
    /// Keyed by resource id, not room id, so rooms that share a resource reuse one computed bar
    /// table during a single bind.
    /// </summary>
    private Dictionary<int, DataTable> _resourceBars = new Dictionary<int, DataTable>();
    /// <summary>
    /// Per-resource in-use collections; the whole dictionary is also stored in Session under
    /// "ResourcesInUse" plus TemplateId.
    /// </summary>
    private Dictionary<int, ResourcesInUseCollection> _resourceAvailability = new Dictionary<int, ResourcesInUseCollection>();

    /// <summary>
    /// Server controls declared in the control's markup; the names must match the markup ids.
    /// </summary>
    protected Literal loadmsg;
    protected HtmlGenericControl resBookDateNav;
    protected HtmlGenericControl DateHolders;
    protected HtmlGenericControl arrowwrappers;
    protected LinkButton movePreviousDay;
    protected LinkButton moveNextDay;
    protected HtmlGenericControl hoursHolder;
    protected LinkButton movePrevious;
    protected LinkButton moveNext;
    protected Label HoursLabel;
    protected Label HoursPipe;
    protected LinkButton FilterImage;
    protected LinkButton filterButton;
    protected LocalizableLabel OnDateLabel;
    protected PlaceHolder BookHeaderContainer;
    protected PlaceHolder BookContent;
    protected Controls_BookingDetails BookingTip;

	#endregion

	#region Properties

    /// <summary>
    /// Computed on first read and then fixed. Example: timeBlockWidth 3 with 12 hours and a
    /// capacity column of 4 gives 100 - 36 - 4 = 60. The new modifier hides any base member of the
    /// same name.
    /// </summary>
    public new int roomColumnWidth
    {
        get
        {
            if (_roomColumnWidth == -1)
            {
                // Reading capacityColumnWidth here also triggers its own lazy initialization.
                _roomColumnWidth = 100 - timeBlockWidth * EmsParameters.BookNumberOfHoursToDisplay - capacityColumnWidth;
            }
            return _roomColumnWidth;
        }
    }

    public new int capacityColumnWidth
    {
        get
        {
            // -1 means not yet computed; after the first read the field holds the parameter value.
            if (_capacityColumnWidth == -1)
            {
                _capacityColumnWidth = EmsParameters.HiddenBookCapacityColumnWidth;
            }
            return _capacityColumnWidth;
        }
    }

    /// <summary>
    /// Room and capacity widths less 5 points, as a percent string in invariant culture; with 60
    /// and 4 the result is "59%".
    /// </summary>
    public string BuildingWidth
    {
        get
        {
            return (this.roomColumnWidth + this.capacityColumnWidth -5).ToString(CultureInfo.InvariantCulture) + "%";
        }
    }

    /// <summary>
    /// Left edge, in percent, where the time blocks start; with the example widths it is 60 + 4 =
    /// 64.
    /// </summary>
    protected override int OffsetToTimeBlocks
    {
        get
        {
            return this.roomColumnWidth + this.capacityColumnWidth;
        }
    }
	#endregion

    #region Events

	/// <summary>
	/// Initialize runs on every request; script registration, navigation handlers and page setup
	/// happen only on the first request, not on postbacks.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
        Initialize();
        
        // These attributes make screen readers announce the whole date label when script replaces
        // its text.
        OnDateLabel.Attributes.Add("aria-live", "polite");
        OnDateLabel.Attributes.Add("aria-atomic", "true");

		// With BookOverrideDOWForRoom set, the booking tooltip no longer enforces the room's web
		// display setting.
		if(EmsParameters.BookOverrideDOWForRoom)
		{
			this.BookingTip.EnforceRoomDisplayOnWeb = false;
		}

		if(!Page.IsPostBack)
		{
			Page.ClientScript.RegisterClientScriptInclude("BookScript", Obbevo.Web.Core.Utilities.ScriptInclude("book.js"));

			if(OnPage != Pages.EditBooking)
			{
                // Hidden field with the parameter start time, used by client script; BindBook also
                // registers ems_onTime with the bias-adjusted book start.
                Page.ClientScript.RegisterHiddenField("ems_onTime", EmsParameters.BookStartTime.ToString());
			}
			
			// A 24-hour book already shows the whole day, so the hour-step arrows are hidden;
			// otherwise they step by the displayed hour count.
			if(EmsParameters.BookNumberOfHoursToDisplay == 24)
			{
				this.movePrevious.Visible = false;
				this.moveNext.Visible = false;
			}
			else
			{
				this.DateHolders.Style.Add(HtmlTextWriterStyle.Width, this.totalBookWidth.ToString() + "%");
				if(this.OnPage == Pages.BrowseForSpace)
				{
					// Example: with 12 hours displayed the handlers become moveDate(-12, true) and
					// moveDate(12, true). BrowseForSpace uses the ResBook script while other pages
					// call movePamBook.
					this.movePrevious.OnClientClick = "return Obbevo.ResBook.moveDate(-" + EmsParameters.BookNumberOfHoursToDisplay + ", true)";
                    this.moveNext.OnClientClick = "return Obbevo.ResBook.moveDate(" + EmsParameters.BookNumberOfHoursToDisplay + ", true)";

					// Day buttons always shift by 24 hours, whatever the hour count.
					this.movePreviousDay.OnClientClick = "return Obbevo.ResBook.moveDate(-24, true);";
					this.moveNextDay.OnClientClick = "return Obbevo.ResBook.moveDate(24, true);";
				}
				else
				{
					this.movePrevious.OnClientClick = "return movePamBook(-" + EmsParameters.BookNumberOfHoursToDisplay + ")";
                    this.moveNext.OnClientClick = "return movePamBook(" + EmsParameters.BookNumberOfHoursToDisplay + ")";

                    this.movePreviousDay.OnClientClick = "return movePamBook(-24);";
                    this.moveNextDay.OnClientClick = "return movePamBook(24);";
				}

				this.HoursLabel.Text = string.Format(CultureInfo.CurrentCulture, Resources.ScreenText.NumberHours, EmsParameters.BookNumberOfHoursToDisplay);
			}

			// The first statement declares sOnDateLabelId; the rest is one comma-joined assignment
			// to globals ending in a semicolon. Resource texts are HTML-encoded before going
			// inside double-quoted script strings.
			StringBuilder script = new StringBuilder();
			script.AppendFormat("var sOnDateLabelId = '{0}';", OnDateLabel.ClientID);
			script.AppendFormat("ems_PauseToLoadMsg = \"{0}\",", Server.HtmlEncode(Resources.ScreenText.PauseToLoadTip));
			script.AppendFormat("filterImg = '{0}',", FilterImage.ClientID);
			script.AppendFormat("filterbtn = '{0}',", filterButton.ClientID);
			script.AppendFormat("ems_LocTitle = \"{0}\";", Server.HtmlEncode(Resources.PageTitles.LocationDetails));

			// The final true makes ASP.NET wrap the block in script tags.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientIds", script.ToString(), true);

			// Applies per-page visibility on the first load; GetData and BuildBookCallback call
			// setForPage again because they can run without this path.
			setForPage();
		}
	}
		
	#endregion

	#region Propeties
    /// <summary>
    /// Lets the hosting page reach the filter link button.
    /// </summary>
    public LinkButton FilterImageButton
    {
        get { return FilterImage; }
    }
	/// <summary>
	/// True to hide the Date row
	/// False to show the date row
	/// </summary>
	public bool HideDateRow
	{
		get	{return _hideDateRow;}
		set	
        {
            _hideDateRow = value;
        }
	}

	/// <summary>
	/// What page is using the book control.
	/// </summary>
	public Pages OnPage
	{
		get{return _onPage;}
		// The tooltip control gets the same page value, so BookingTip must already exist when
		// OnPage is set.
		set
		{
			_onPage = value;
			this.BookingTip.OnPage = value;
		}
	}

    /// <summary>
    /// Session key is "Reservation" plus TemplateId, e.g. TemplateId 7 gives "Reservation7". Only a
    /// non-null result is cached, so while none is stored the Session is checked on every read.
    /// </summary>
    private Reservation activeReservation
    {
        get
        {
            if (_activeReservation == null)
            {
                if (Session["Reservation" + this.TemplateId.ToString()] != null)
                {
                    _activeReservation = (Reservation)Session["Reservation" + this.TemplateId.ToString()];
                }
            }
            return _activeReservation;
        }
    }
	#endregion

    /// <summary>
    /// Shortcut that takes the time of day from the BookStartTime parameter.
    /// </summary>
    public void SetBookStart(DateTime startTimeOfBook)
    {
        SetBookStart(startTimeOfBook, true);
    }
    public void SetBookStart(DateTime startTimeOfBook,  bool useParameterStart)
    {
        // Minutes and seconds are dropped: 09:45 becomes 09:00 on the same date.
        _startDate = new DateTime(startTimeOfBook.Year, startTimeOfBook.Month, startTimeOfBook.Day, startTimeOfBook.Hour, 0, 0);
        // True uses the BookStartTime parameter as the time of day; false keeps the truncated hour
        // of the given start.
        if(useParameterStart)
        {
            setDates(_startDate, EmsParameters.BookStartTime);
        }
        else
        {
            setDates(_startDate, _startDate.TimeOfDay);
        }
    }
	/// <summary>
	/// Get the book data.
	/// 
	/// Should not be called when the page is posted back..
	/// </summary>
	public DataSet GetData(int buildingId, int roomTypeId, int setupTypeId, int timezoneId, int floorId, int attendance, int areaId, int roomId, string commaListOfFeatures, DateTime newBookStartDate, bool isVideoConference)
	{
		// Overload for callers with no process template or facility filter: passes 0 and null.
		return GetData(buildingId, roomTypeId, setupTypeId, timezoneId, floorId, attendance, areaId, roomId, commaListOfFeatures, newBookStartDate, 0, null, isVideoConference);
	}

	/// <summary>
	/// Get the book data.
	/// 
	/// Should not be called when the page is posted back..
	/// </summary>
	public DataSet GetData(int buildingId, int roomTypeId, int setupTypeId, int timezoneId, int floorId, int attendance, int areaId, int roomId, string commaListOfFeatures, DateTime newBookStartDate, int processTemplateId, string facilityIdsXml, bool isVideoConference)
	{
            // setDates derives _startDate and _endDate, which the query below uses as the book
            // window.
            setDates(newBookStartDate);
			// Load all data
			//We set this for page type, so it's safe to put here because we load the book on each refresh.
            setForPage();

			// Features go through BuildFeaturesXml, so an active video-conference reservation
			// replaces the caller's list with its template feature.
			return ReservationsDatabase.GetBookData(buildingId, roomTypeId, setupTypeId, this._startDate, this._endDate, timezoneId, BuildFeaturesXml(commaListOfFeatures), floorId, attendance, roomId, _setupTypeValidationRule, _rowCount, _sortRoomsBy, processTemplateId, facilityIdsXml, isVideoConference);
	}

	/// <summary>
	/// Set state of class based on what pages is using the book.
	/// </summary>
	private void setForPage()
	{
		// Defaults come from site parameters first; the reservation and page checks below may
		// override them.
		this._rowCount = EmsParameters.RowCountForBook;
		// Any sort option other than RoomDescription maps to "SeqNo".
		this._sortRoomsBy = EmsParameters.ReservationsRoomSort == RoomRequestSortOptions.RoomDescription ? "Description" : "SeqNo";
		this._setupTypeValidationRule = EmsParameters.SetupTypeValidationRule;
		
		//If there's an active reservation and 
		//the reservation is in process (we don't want to override the parameter when making a new reservation)
		//set setup validation rule by tak
		if(this.activeReservation != null && this.OnPage != Pages.BrowseForSpace)
		{
			// The template value is read as an int and cast; the current rule, as an int, is the
			// fallback when the template has no such parameter.
			this._setupTypeValidationRule = (SetupTypeValidationRules)this.activeReservation.RulesTemplate.GetParameter("VEMS_Reservations_SetupValidationRule", Obbevo.Core.Utilities.GetInt(_setupTypeValidationRule));
		}

		// Sets per-page behaviour; pages not listed keep the parameter defaults and current
		// control visibility.
		switch(OnPage)
		{
			case Pages.BrowseForSpace:
				this._showCheckBoxes = false;
				// Browsing never applies a setup-type rule, whatever the parameter says.
				this._setupTypeValidationRule = SetupTypeValidationRules.None;

				break;
			case Pages.RoomRequest:
				this._showCheckBoxes = true;

                // Chained assignment: all three filter-related controls are hidden on RoomRequest.
                this.HoursPipe.Visible = this.filterButton.Visible = this.FilterImage.Visible = false;
				break;
			case Pages.BookingDetails:
				this._showCheckBoxes = false;
				// Booking details hide the date and hour navigation arrows.
				this.arrowwrappers.Visible = false;

				break;
            // EditBooking hides filtering; bindRooms adds remove and edit icons for this page
            // instead.
            case Pages.EditBooking:
                this._showCheckBoxes = false;
                this.filterButton.Visible = false;
                this.FilterImage.Visible = false;
                this.HoursPipe.Visible = false;
                break;
			default:
				break;
		}
	}

	/// <summary>
	/// Cases in order: a video-conference reservation returns its single template FeatureId and
	/// ignores the input. Null, empty or "&lt;Features /&gt;" (case-insensitive) gives
	/// "&lt;Features /&gt;". Text that already contains "&lt;Features&gt;" is returned as is.
	/// Otherwise "3,7" becomes &lt;Features&gt;&lt;Data FeatureID="3" /&gt;&lt;Data FeatureID="7"
	/// /&gt;&lt;/Features&gt;.
	/// </summary>
	public string BuildFeaturesXml(string commaListOfFeatures)
	{
		if(this.activeReservation != null && this.activeReservation.RulesTemplate.IsVideoConference)
		{
            return String.Format(CultureInfo.InvariantCulture, "<Features><Data FeatureID=\"{0}\" /></Features>", this.activeReservation.RulesTemplate.FeatureId);
		}
		if(string.IsNullOrEmpty(commaListOfFeatures) || StringComparer.InvariantCultureIgnoreCase.Compare("<Features />", commaListOfFeatures) == 0)
		{
			return "<Features />";
		}

		//If it is already XML just use that.
		if(commaListOfFeatures.IndexOf("<Features>") >= 0)
		{
			return commaListOfFeatures;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append("<Features>");

		// Items are not trimmed, so "3, 7" yields FeatureID=" 7".
		List<string> featuresIdList = new List<string>(commaListOfFeatures.Split(','));
		foreach(string featureId in featuresIdList)
		{
			sb.AppendFormat("<Data FeatureID=\"{0}\" />", featureId);		
		}

		sb.Append("</Features>");

		return sb.ToString();
	}

    /// <summary>
    /// Reads the GMT window and offset, loads and sorts rooms, stores the data tables, then writes
    /// the header and building blocks into the placeholders; with no rooms only the date label and
    /// times are set.
    /// </summary>
    public void BindBook(DataSet ds)
    {
        if (this.HideDateRow)
        {
            this.arrowwrappers.Style.Add(HtmlTextWriterStyle.Display, "none");
        }

        // The DataSet must hold a GmtTimes table with at least one row; an empty table throws
        // here.
        DataRow row = ds.Tables["GmtTimes"].Rows[0];
        this.BookStart = Obbevo.Core.Utilities.GetDate(row["BookGmtStart"]);
        this.BookEnd = Obbevo.Core.Utilities.GetDate(row["BookGmtEnd"]);
        if (EmsParameters.ShowTimezones)
        {
            this._timezoneDisplay = row["Timezone"].ToString();
        }
        else
        {
            this._timezoneDisplay = "";
        }
        this._bookGmtBias = Obbevo.Core.Utilities.GetInt(row["OffsetToLocal"]);
        // DateTime.MinValue means no request is pending. Otherwise the requested times move from
        // local to GMT, e.g. a bias of 60 turns 10:00 into 09:00.
        if (this.RequestingStart != DateTime.MinValue)
        {
            this.RequestingStart = this.RequestingStart.AddMinutes(-1 * this._bookGmtBias);
            this.RequestingEnd = this.RequestingEnd.AddMinutes(-1 * this._bookGmtBias);
        }
        if (!Page.IsPostBack)
        {
            // Client start time in local form: GMT book start plus the bias.
            Page.ClientScript.RegisterHiddenField("ems_onTime", this.BookStart.AddMinutes(this._bookGmtBias).TimeOfDay.ToString());
        }
        // displayDate is read after BookStart and BookEnd have been set above.
        this.OnDateLabel.Text = this.displayDate;
        this._rooms.LoadCollectionFromTable(ds.Tables["BookRooms"]);

        // With no rooms the placeholders stay empty, and BuildBookCallback sends the no-space
        // message instead of book HTML.
        if (this._rooms.Count > 0)
        {
            bindHeader();

            RoomRequestSortOptions sortBy = EmsParameters.ReservationsRoomSort;
            if (this.activeReservation != null)
            {
                // An active reservation's template setting replaces the site sort parameter for
                // ordering rooms.
                sortBy = (RoomRequestSortOptions)this.activeReservation.RulesTemplate.GetParameter("Vems_Reservations_RoomSort", Obbevo.Core.Utilities.GetInt(EmsParameters.ReservationsRoomSort));
            }
            string sFieldName = sortBy == RoomRequestSortOptions.RoomDescription ? "Description" : "SeqNo";

            Collection<PropertySorter> sorters = new Collection<PropertySorter>();
            sorters.Add(new PropertySorter(sFieldName, ListSortDirection.Ascending));

            // SeqNo ties are broken by Description; Description sorting has no second key.
            if (sFieldName.Equals("SeqNo"))
            {
                sorters.Add(new PropertySorter("Description", ListSortDirection.Ascending));
            }

            this._rooms.Sort(new GenericComparer<IRoom>(sorters));
            
            // These tables must be stored before bindBuildings, because bindRooms, getResourceBars
            // and buildBuildingHoursTable read them from the fields.
            this._eventsTable = ds.Tables["Bookings"];
            this._buildingHoursTable = ds.Tables["BuildingHours"];
            this._roomResources = ds.Tables["RoomResource"];
            this._resourcesInUse = ds.Tables["ResourceBookings"];

            BuildingsCollection<BookBuilding> bc = new BuildingsCollection<BookBuilding>();
            bc.LoadCollectionFromTable(ds.Tables["BookBuildings"]);

            bindBuildings(bc);

            
        }
    }

    /// <summary>
    /// Part of the Session keys "Reservation" and "ResourcesInUse", so separate templates keep
    /// separate state.
    /// </summary>
    public int TemplateId { get; set; }

    /// <summary>
    /// SetTimeValues runs first; then the header gets a room cell, a capacity cell placed at left
    /// equal to the room width (e.g. left 60%, width 4%), and the time cells using the book bias.
    /// </summary>
    private void bindHeader()
    {
        SetTimeValues();

        StringBuilder sb = new StringBuilder();
        sb.Append("<div class=\"z zi\" >");

        sb.AppendFormat(CultureInfo.InvariantCulture
                , "<div class=\"c bp\" style=\"width:{1}%\">{0}</div>"
                , string.Format(CultureInfo.CurrentCulture, Resources.ScreenText.Room, EmsParameters.RoomTitleSingular)
                , roomColumnWidth);
        sb.AppendFormat(CultureInfo.InvariantCulture
                , "<div class=\"c bp\" style=\"width:{1}%;left:{2}%;\">{0}</div>"
                , Resources.ScreenText.Cap
                , capacityColumnWidth
                , roomColumnWidth);
        
        buildTimeCells(sb, this._bookGmtBias, true);

        sb.Append("</div>");

        this.BookHeaderContainer.Controls.Add(new LiteralControl(sb.ToString()));
    }

    /// <summary>
    /// Each building gets a "v" block with its name, its own time cells using the building bias,
    /// and its rooms; the third time-cell argument is whether the buildings span several timezones.
    /// </summary>
    private void bindBuildings(BuildingsCollection<BookBuilding> bc)
    {
        StringBuilder sb = new StringBuilder();

        int buildingCount = 0;
        foreach (BookBuilding building in bc)
        {
            buildingCount++;
            // Must be set before bindRooms below, which uses it to convert this building's hours.
            this._buildingGmtBias = building.GmtBias;
            sb.Append("<div class=\"v\">");

            // In kiosk mode, we create an link so towers and floor plans don't show.
            // The Location controls on the booking page take care of
            // showing tooltips.
              if(((Obbevo.Ems.Web.Sites.VirtualEms.BasePage)this.Page).CurrentPrincipal.IsInRole(VemsRoles.locationdetails))
              {
                // Only users in the locationdetails role get a link; others see plain text, and
                // the name is HTML-encoded either way.
                sb.AppendFormat("<a class=\"sm t c\" href=\"{0}\">{1}</a>", GetNavigateUrlForLocationLink(-1, building.Id), HttpUtility.HtmlEncode(building.Display));
            }
            else
            {
                sb.AppendFormat("<span class=\"t c\">{0}</span>", HttpUtility.HtmlEncode(building.Display));
            }

            buildTimeCells(sb, building.GmtBias, bc.HaveMultipleTimezones);
            // The last flag is true only for the final building, so bindRooms adds the closing
            // bottom border once.
            this.bindRooms(sb, this._rooms.GetByBuilding(building.Id), buildBuildingHoursTable(building.Id), buildingCount == bc.Count);

            sb.Append("</div>");
        }

        this.BookContent.Controls.Add(new LiteralControl(sb.ToString()));
    }

    /// <summary>
    /// Only the first RoomResource row for the room is used. The result is a table of 15-minute
    /// slots in which the resource is fully used, cached per resource id; rooms without resources
    /// get a fresh empty table that is not cached.
    /// </summary>
    private DataTable getResourceBars(int roomId)
    {
        //
        // binding each room with resources causes a performance hit due to 
        // the accessor method.  Therefore, we make a cache of the results of each method call
        // and then reuse that.
        //

        //don't need to look if there's no data.
        if (this._roomResources != null)
        {
            // Filtering by OriginalRows ignores rows added or changed after the DataSet was
            // loaded.
            DataView dv = new DataView(this._roomResources, "RoomId = " + roomId.ToString(NumberFormatInfo.InvariantInfo), "", DataViewRowState.OriginalRows);

            if (dv.Count > 0)
            {
                int resourceId = Obbevo.Core.Utilities.GetInt(dv[0]["ResourceId"]);
                if (!this._resourceBars.ContainsKey(resourceId))
                {
                    double resourceQuantityAvailable = Obbevo.Core.Utilities.GetDouble(dv[0]["QuantityAvailable"]);
                    DateTime start = BookStart.AddMinutes(_bookGmtBias);
                    // The walk begins at the local book start and stops at 24 hours after the GMT
                    // start.
                    DateTime end = BookStart.AddHours(24);

                    DataView dv2 = new DataView(this._resourcesInUse, "ResourceId=" + resourceId.ToString(CultureInfo.InvariantCulture), "", DataViewRowState.OriginalRows);

                    // Two collections are loaded from the same view, so the one trimmed by
                    // RemovePast in the loop is not the one stored in Session.
                    ResourcesInUseCollection resourcesInUse = new ResourcesInUseCollection();
                    resourcesInUse.Load(dv2);

                    ResourcesInUseCollection resourcesInUse2 = new ResourcesInUseCollection();
                    resourcesInUse2.Load(dv2);

                    this._resourceAvailability.Add(resourceId, resourcesInUse2);
                    // The whole dictionary is written back to Session each time a resource is
                    // added.
                    Session["ResourcesInUse" + this.TemplateId.ToString()] = this._resourceAvailability;

                    DataTable roomResourceDataTable = new DataTable();
                    roomResourceDataTable.Columns.Add("Start");
                    roomResourceDataTable.Columns.Add("End");

                    //if no resources in use, return empty data table
                    if (resourcesInUse.Count == 0)
                    {
                        this._resourceBars.Add(resourceId, roomResourceDataTable);
                        return this._resourceBars[resourceId];
                    }

                    // Example: with 2 available and 2 in use at 10:00, the row 10:00–10:15 is
                    // added. Each step checks the slot first and then drops bookings that have
                    // ended.
                    while (start <= end)
                    {
                        if (resourcesInUse.QuantityInUseForTime(start) >= resourceQuantityAvailable)
                        {
                            roomResourceDataTable.Rows.Add(start, start.AddMinutes(15));
                        }

                        resourcesInUse.RemovePast(start);

                        start = start.AddMinutes(15);
                    }

                    this._resourceBars.Add(resourceId, roomResourceDataTable);
                }

                //cache the results of gets
                return this._resourceBars[resourceId];
            }
        }

        return new DataTable();
    }

    /// <summary>
    /// Writes one row per room: action icons, name, capacity, resource bars, booking bars, request
    /// bars and time blocks, building-hours bars, and the bottom border after the very last room.
    /// </summary>
    private void bindRooms(StringBuilder sb, RoomsCollection<BookRoom> rooms, DataTable buildingHours, bool isLastBuilding)
    {
        // Outside IE6 the building-hours bars are drawn once, inside the first room row, tall
        // enough for all rows; the IE6 branch draws them in every row.
        bool buildingHoursBound = false;

        int roomCount = 0;

        string resourceUnavailable = Resources.ScreenText.ResourceUnavailable;

        foreach (BookRoom room in rooms)
        {
            roomCount++;

            // In IE6 the first room row gets a zero top margin.
            sb.AppendFormat("<div class=\"s\" {0}>"
                                , roomCount == 1 && this.isIE6 ? "style=margin-top:0;" : "");
            
            //We put the bottom border here so it is visible over the timeblocks.
            if (!this.isIE6)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "<div class=\"g\" style=\"width:{0}%;\"></div>", f2(totalBookWidth));
            }

            //The last part of this is added to be IE6 specific.
            sb.AppendFormat("<div class=\"r rw{0}\" >", (roomCount == rooms.Count && isLastBuilding && this.isIE6) ? " gb" : "");

            if (this._showCheckBoxes || this.OnPage == Pages.EditBooking)
            {
                sb.Append("<div class=\"f iw\">");

                if (this._showCheckBoxes)
                {
                    // The add image passes the room id to addRoomFromBook on the client.
                    sb.AppendFormat("<img class=\"f\" alt=\"{0}\" src=\"{1}btn-add.png\" title=\"{0}\" data-roomId=\"{2}\" onclick=\"return addRoomFromBook(event, {2}, this);\" />"
                        , Resources.ScreenText.Select
                        , Obbevo.Web.Core.Utilities.PathToImages
                        , room.Id);
                }

                if (this.OnPage == Pages.EditBooking && this.activeReservation != null)
                {

                    // Each room shown in EditBooking is expected to have a booking in the active
                    // reservation; a null result would throw when b.Room is read.
                    Obbevo.Ems.Web.Sites.VirtualEms.Reservations.Booking b = this.activeReservation.Bookings.GetByRoomId(room.Id);
                    if (b.Room.IsOverrideDescription)
                    {
                        room.OverrideDescription = b.Room.OverrideDescription;
                    }

                    // we take this out right after we decode it in the ashx.
                    this._qs["ProcessTemplateId"] = this.activeReservation.RulesTemplate.Id.ToString();
                    this._qs["ReservationId"] = this.activeReservation.Id.ToString();
                    this._qs["BookingId"] = b.Id.ToString();
                    this._qs["IsPamEdit"] = "1"; // this means use the wizard to edit and reset the location for the booking.

                    // The remove icon appears when cancelling is allowed or the booking has no
                    // original room (-1), and never for the host booking.
                    if (b.AllowCancel || b.OriginalRoomId == -1)
                    {
                        if (!b.IsHost)
                        {
                            sb.AppendFormat("<img alt=\"{0}\" src=\"{1}btn-remove.png\" title=\"{0}\" onclick=\"return removeLocation('{2}');\"/>"
                                , Resources.ScreenText.RemoveLocation
                                , Obbevo.Web.Core.Utilities.PathToImages
                                , room.Id);
                        }
                    }

                    // The edit icon carries the encrypted query string just filled, so
                    // editLocation receives this booking's template, reservation and booking ids.
                    if (b.CanEdit && b.OriginalRoomId != -1)
                    {
                        sb.AppendFormat("<img alt=\"{0}\" src=\"{1}btn-Edit.png\" title=\"{0}\" onclick=\"return editLocation('{2}');\"/>"
                            , Resources.ScreenText.ChangeLocation
                            , Obbevo.Web.Core.Utilities.PathToImages
                            , this._qs.EncryptedString);
                    }
                }

                sb.Append("</div>");
            }

            sb.Append("<div class=\"f lw\">");

            // In kiosk mode, we create an link so towers and floor plans don't show.
            // The Location controls on the booking page take care of
            // showing tooltips.
            if (((Obbevo.Ems.Web.Sites.VirtualEms.BasePage)this.Page).CurrentPrincipal.IsInRole(VemsRoles.locationdetails))
            {
                sb.AppendFormat("<a class=\"sm rl f h\" href=\"{1}\" title=\"{0}\">{0}</a>", HttpUtility.HtmlEncode(room.Display), GetNavigateUrlForLocationLink(room.Id, room.BuildingId));
            }
            else
            {
                sb.AppendFormat("<span class=\"rl f h\" title=\"{0}\">{0}</span>", HttpUtility.HtmlEncode(room.Display));
            }

            sb.Append("</div>");
            sb.Append("</div>");

            //We put the bottom border here so it is visible over the timeblocks.
            sb.AppendFormat("<div class=\"cl h{1}\">{0}</div>"
                , room.CapacityDisplay
                , (roomCount == rooms.Count && isLastBuilding && this.isIE6) ? " gb" : "");

            // Unavailable-resource bars for the room, from the cached per-resource table; bars
            // with no positive computed width are skipped.
            using (DataView resourceBars = new DataView(getResourceBars(room.Id), "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView requestBar in resourceBars)
                {
                    DateTime requestBarStart = Obbevo.Core.Utilities.GetLocalizedDate(requestBar["start"]);
                    DateTime requestBarEnd = Obbevo.Core.Utilities.GetLocalizedDate(requestBar["end"]);

                    double dBarWidth = buildBarWidth(requestBarStart, requestBarEnd);
                    double dLeft = getLeftOfBar(requestBarStart);

                    if (dBarWidth > 0)
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture
                                        , "<div class=\"e ab rb\" style=\"left:{0}%;width:{1}%\" title=\"{2}\">&nbsp;</div>"
                                        , lb(dLeft)
                                        , bw(dBarWidth)
                                        , resourceUnavailable);
                    }
                }
            }

            // Every booking row for this room is drawn as up to three bars: an extra setup span,
            // the main bar and a setup/teardown span.
            using (DataView eventsInRoom = new DataView(this._eventsTable, "RoomId = " + room.Id, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView roomBooking in eventsInRoom)
                {
                    // When RoomId and BookingInRoomId differ the bar gets class "ce" instead of
                    // "ec".
                    int originalRoomId = Obbevo.Core.Utilities.GetInt(roomBooking["RoomId"]);
                    int toolTipRoomId = Obbevo.Core.Utilities.GetInt(roomBooking["BookingInRoomId"]);

                    DateTime eventStart = Obbevo.Core.Utilities.GetDate(roomBooking["EventGmtStart"]);
                    DateTime eventEnd = Obbevo.Core.Utilities.GetDate(roomBooking["EventGmtEnd"]);
                    DateTime bookingStart = Obbevo.Core.Utilities.GetDate(roomBooking["BookingGmtStart"]);
                    DateTime bookingEnd = Obbevo.Core.Utilities.GetDate(roomBooking["BookingGmtEnd"]);
                    // Example: a booking from 10:00 to 12:00 with 1 setup hour and 0.5 teardown
                    // hours gives a span of 09:00 to 12:30.
                    DateTime setupTime = bookingStart.AddHours(-1 * room.SetupHours);
                    DateTime teardownTime = bookingEnd.AddHours(room.TeardownHours);

                    // Pairings to keep when editing: eventBarWidth spans booking times and
                    // roomBarWidth spans event times, and eventBarLeft and roomBarLeft are crossed
                    // the same way.
                    double eventBarWidth = buildBarWidth(bookingStart, bookingEnd);
                    double roomBarWidth = buildBarWidth(eventStart, eventEnd);
                    double stBarWidth = buildBarWidth(setupTime, teardownTime);

                    double eventBarLeft = getLeftOfBar(eventStart);
                    double roomBarLeft = getLeftOfBar(bookingStart);
                    double stBarLeft = getLeftOfBar(setupTime);

                    // With setup/teardown shown, an extra bar is drawn only when the two widths
                    // differ. Otherwise the main bar takes the left edge and width of the
                    // setup/teardown span, so no separate setup bar is needed.
                    if (EmsParameters.BookShowSetupTearDown)
                    {
                        //We need to draw an additional bar for the events between the 
                        //room booking time and the event time
                        if (eventBarWidth > 0 || roomBarWidth > 0)
                        {
                            if (eventBarWidth != roomBarWidth)
                            {
                                sb.AppendFormat(CultureInfo.InvariantCulture
                                        , "<div class=\"e sb stc\" style=\"left:{0}%;width:{1}%\">&nbsp;</div>"
                                        , lb(roomBarLeft)
                                        , bw(eventBarWidth));
                            }
                        }
                    }
                    else
                    {
                        //We need to set eventBarLeft to stBarLeft so that
                        //the event bar moves over the area the setup/teardown bar previously occupied.
                        //This also extends to widen the event bar.
                        eventBarLeft = stBarLeft;
                        roomBarWidth = stBarWidth;
                    }

                    if (roomBarWidth > 0)
                    {
                        string title = "";
                        string details = "&nbsp;";
                        // With details allowed, the bar shows the HTML-encoded event or group name
                        // as the setting chooses; otherwise it shows the private label unless the
                        // setting is None.
                        if (Obbevo.Core.Utilities.GetBool(roomBooking["DisplayDetails"]))
                        {
                            switch (EmsParameters.BookDisplayTextForBar)
                            {
                                case ReservationBookBarText.EventName:
                                    details = HttpUtility.HtmlEncode(roomBooking["EventName"].ToString());
                                    break;

                                case ReservationBookBarText.GroupName:
                                    details = HttpUtility.HtmlEncode(roomBooking["GroupName"].ToString());
                                    break;
                            }
                        }
                        else
                        {
                            if (EmsParameters.BookDisplayTextForBar != ReservationBookBarText.None)
                            {
                                details = string.Format(CultureInfo.CurrentCulture, Resources.ScreenText.Private, EmsParameters.PrivateLabel);

                            }
                        }
                        // The id joins booking id and room id; data-tipId holds the booking id
                        // only when details may be shown, and the title slot is always empty.
                        sb.AppendFormat(CultureInfo.InvariantCulture
                            , "<div id='id_{5}_{6}' class=\"e eb {0}\" style=\"left:{3}%;width:{4}%\" {1} data-tipId='{5}'>{2}</div>"
                            , originalRoomId != toolTipRoomId ? "ce" : "ec"
                            , title
                            , details
                            , lb(eventBarLeft)
                            , bw(roomBarWidth)
                            , Obbevo.Core.Utilities.GetBool(roomBooking["DisplayDetails"]) ? roomBooking["BookingId"] : ""
                            , originalRoomId
                            );
                    }

                    // Draw additional bar if we had to expand the roomBarWidth
                    if (stBarWidth != roomBarWidth && EmsParameters.BookShowSetupTearDown && stBarWidth > 0)
                    {
                        // The setup/teardown span is drawn only when it is positive, the setting
                        // is on and its width differs from the main bar.
                        sb.AppendFormat(CultureInfo.InvariantCulture
                                                , "<div class=\"e ab ac\" style=\"left:{0}%;width:{1}%\" >&nbsp;</div>"
                                                , lb(stBarLeft)
                                                , bw(stBarWidth));
                    }
                }
            }

            // The building-hours flag is passed in before this row sets it.
            BuildRequestBarsAndTimeBlocks(sb, rooms.Count, buildingHoursBound);

            if (!this.isIE6)
            {
                if (!buildingHoursBound)
                {
                    buildingHoursBound = true;

                    DataView hoursInDay = buildingHours.DefaultView;
                    foreach (DataRowView hoursBar in hoursInDay)
                    {
                        // Building hours are local to the building, so subtracting its bias moves
                        // them to GMT; only bars that overlap BookStart to BookEnd are drawn.
                        DateTime BookingHoursStart = Obbevo.Core.Utilities.GetLocalizedDate(hoursBar["barStart"]).AddMinutes(-1 * _buildingGmtBias);
                        DateTime BookingHoursEnd = Obbevo.Core.Utilities.GetLocalizedDate(hoursBar["barEnd"]).AddMinutes(-1 * _buildingGmtBias);

                        if (BookingHoursEnd > BookStart && BookingHoursStart < this.BookEnd)
                        {
                            double barWidth = buildBarWidth(BookingHoursStart, BookingHoursEnd);
                            double barLeft = getLeftOfBar(BookingHoursStart);
                            if (barWidth > 0)
                            {
                                sb.AppendFormat(CultureInfo.InvariantCulture
                                    , "<div class=\"e bh bhc\" style=\"left:{0}%;width:{1}%;height:{2}px\" >&nbsp;</div>"
                                    , lb(barLeft)
                                    , bw(barWidth)
                                    , (20 * rooms.Count - 2)
                                    );
                            }
                        }
                    }
                }
            }
            else
            {
                //And IE6 always has to loop over the buildingHours
                //We don't show all times a building is closed--just when building has
                //room for resevation
                DataView hoursInDay = buildingHours.DefaultView;
                // IE6 gets these bars in each room row and without a fixed height.
                foreach (DataRowView hoursBar in hoursInDay)
                {
                    DateTime BookingHoursStart = Obbevo.Core.Utilities.GetLocalizedDate(hoursBar["barStart"]).AddMinutes(-1 * _buildingGmtBias);
                    DateTime BookingHoursEnd = Obbevo.Core.Utilities.GetLocalizedDate(hoursBar["barEnd"]).AddMinutes(-1 * _buildingGmtBias);

                    if (BookingHoursEnd > BookStart && BookingHoursStart < this.BookEnd)
                    {
                        double barWidth = buildBarWidth(BookingHoursStart, BookingHoursEnd);
                        double barLeft = getLeftOfBar(BookingHoursStart);
                        if (barWidth > 0)
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture
                                , "<div class=\"e bh bhc\" style=\"left:{0}%;width:{1}%;\" >&nbsp;</div>"
                                , lb(barLeft)
                                , bw(barWidth)
                                );
                        }
                    }
                }
            }

            // The bottom border is added once, after the last room of the last building.
            if (roomCount == rooms.Count && isLastBuilding)
            {
                this.AddBottomBorder(sb);
            }

            sb.Append("</div>");
        }
    }

    /// <summary>
    /// This callback is called by the javascript only.
    /// </summary>
    public string BuildBookCallback(DataSet ds, DateTime bookStarting)
    {
        // Wraps the pairs in braces so the result is one JSON object.
        StringBuilder sb = new StringBuilder();
        sb.Append("{");
        BuildBookCallback(ds, bookStarting, sb);
        sb.Append("}");

        return sb.ToString();
    }

    /// <summary>
    /// This callback is called by the javascript only.
    /// </summary>
    public void BuildBookCallback(DataSet ds, DateTime bookStarting, StringBuilder sb)
    {
        // Order matters: setDates and setForPage must run before BindBook, and displayDate and the
        // placeholders are only filled after BindBook.
        this.setDates(bookStarting);
        // Since this is a callback the control has really not been initialized very well
        setForPage();

        // Have to quickly bind the control because render does not work yet....
        BindBook(ds);
        //This is set by binding the book
        WebUtilities.BuildJsonPair("displayDate", this.displayDate, sb);
        WebUtilities.BuildJsonPair("bookDate", Obbevo.Core.Utilities.GetLocalizedDateWithDay(this._startDate), sb);
        WebUtilities.BuildJsonPair("onTime", _startDate.ToShortTimeString(), sb);
        // The header placeholder is sent even with no rooms; bookHtml then carries the
        // NoSpaceAvailable text instead of markup.
        WebUtilities.BuildJsonPair("headerHtml", this.BookHeaderContainer, sb);
        if (this._rooms.Count > 0)
        {
            WebUtilities.BuildJsonPair("bookHtml", this.BookContent, sb);
        }
        else
        {
            WebUtilities.BuildJsonPair("bookHtml", Resources.Messages.NoSpaceAvailable, sb);
        }
    }

    /// <summary>
    /// Builds closed-time bars for one building. A closed day is one bar from midnight to midnight.
    /// Otherwise, with open 08:00 and close 18:00 on day one and 09:00–17:00 on day two, the rows
    /// are 00:00–08:00, 18:00–24:00, then 18:00 day one to 09:00 day two, and 17:00–24:00. Here
    /// nextEnd holds the opening time and nextStartTime the closing time.
    /// </summary>
    private DataTable buildBuildingHoursTable(int buildingId)
    {
        //The old book did not go over closed days, but we do.

        DataTable sbt = new DataTable();

        // Columns are added without a type, so DataTable stores the values as strings; bindRooms
        // parses them back with GetLocalizedDate.
        sbt.Columns.Add("barStart");
        sbt.Columns.Add("barEnd");

        using (DataView buildingHoursInDay = new DataView(this._buildingHoursTable, "BuildingId=" + buildingId, "", DataViewRowState.CurrentRows))
        {
            for (int i = 0; i < buildingHoursInDay.Count; i++)
            {

                if (Obbevo.Core.Utilities.GetBool(buildingHoursInDay[i]["ClosedAllDay"]) == true)
                {
                    sbt.Rows.Add(new object[] { Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i]["BuildingHoursDate"]).Date, Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i]["BuildingHoursDate"]).Date.AddDays(1) });
                }
                else
                {
                    DateTime nextStart = Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i]["BuildingHoursDate"]).Date;
                    DateTime nextEnd = Obbevo.Core.Utilities.GetLocalizedDate(Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i]["BuildingHoursDate"]).ToShortDateString() + " " + Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i]["OpenTime"]).ToShortTimeString());
                    DateTime nextStartTime = Obbevo.Core.Utilities.GetLocalizedDate(Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i]["BuildingHoursDate"]).ToShortDateString() + " " + Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i]["CloseTime"]).ToShortTimeString());

                    // A close time at or before the open time, such as open 22:00 and close 02:00,
                    // moves the close time to the next day, so no same-day evening bar is added.
                    if (nextEnd >= nextStartTime) nextStartTime = nextStartTime.AddDays(1);

                    if (i == 0)
                    {
                        // Building starts opens within the requested timeframe so use this.
                        sbt.Rows.Add(new object[] { nextStart, nextEnd });

                        if (nextStartTime.Date == nextEnd.Date)
                        {
                            sbt.Rows.Add(new object[] { nextStartTime, nextStartTime.Date.AddDays(1) });
                        }
                    }
                    else
                    {
                        // previous bar will span copy to next round
                        DateTime prevEnd = Obbevo.Core.Utilities.GetLocalizedDate(Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i - 1]["BuildingHoursDate"]).ToShortDateString() + " " + Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i - 1]["OpenTime"]).ToShortTimeString());
                        DateTime prevStartTime = Obbevo.Core.Utilities.GetLocalizedDate(Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i - 1]["BuildingHoursDate"]).ToShortDateString() + " " + Obbevo.Core.Utilities.GetLocalizedDate(buildingHoursInDay[i - 1]["CloseTime"]).ToShortTimeString());

                        if (prevEnd >= prevStartTime) prevStartTime = prevStartTime.AddDays(1);

                        // Bridges from the previous day's close to this day's opening, covering
                        // the overnight closed period.
                        sbt.Rows.Add(new object[] { prevStartTime, nextEnd });

                        if (nextEnd.Date == nextStartTime.Date)
                        {
                            sbt.Rows.Add(new object[] { nextStartTime, nextStartTime.Date.AddDays(1) });
                        }

                        if (i == buildingHoursInDay.Count - 1)
                        {
                            sbt.Rows.Add(new object[] { nextStartTime, nextStartTime.Date.AddDays(1) });
                        }
                    }
                }
            }
        }

        return sbt;
    }

    /// <summary>
    /// Binds the tooltip control for one booking and returns its rendered HTML for script callers.
    /// </summary>
    public string GetBookingTip(int bookingId)
    {
        this.BookingTip.BookingId = bookingId;
        this.BookingTip.DataBind();

        return Obbevo.Web.Core.BasePage.RenderContentsOfControl(this.BookingTip);
    }
    
    /// <summary>
    /// Delegates to UrlHelpers with the room and building ids; bindBuildings passes -1 as the room
    /// id for building links.
    /// </summary>
    protected string GetNavigateUrlForLocationLink(object roomId, object buildingId)
    {
        return UrlHelpers.GetNavigateUrlForLocationLink(roomId, buildingId);
    }
}
