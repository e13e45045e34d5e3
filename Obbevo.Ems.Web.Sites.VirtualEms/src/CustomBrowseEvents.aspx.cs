/*
 * Reads a DES-decrypted query string and, on the first load only, can switch the database when
 * encrypted dbs/dbn values are present. On every load it fills a CustomBrowseModel with filter
 * ids. On the first load that is neither a postback nor a callback, it works out the current tab's
 * date range and fetches custom events for those filters. It turns the rows of the second result
 * table into bookings, rolling them up when asked. It then serializes the display settings with
 * the bookings, and the filter model, into two JSON strings kept in protected fields.
 */
using System;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.ExceptionHandling;
using Obbevo.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using System.Data;
using Newtonsoft.Json;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Web.Core.Utilities;

public partial class CustomBrowseEvents : BaseBrowseEvents
{
	/// <summary>
	/// JSON of the BrowseEventsModel; filled only on a first, non-callback load and left empty
	/// otherwise.
	/// </summary>
	protected string browseEventsViewModel = string.Empty;
	protected string browseEventsDataModel = string.Empty;
	/// <summary>
	/// Filter values read from the query string on every request; serialized into
	/// browseEventsDataModel on first load.
	/// </summary>
	private CustomBrowseModel browseData = new CustomBrowseModel();

	protected HelpButton VEMSCustomEventsTop;

	protected void Page_PreInit(object sender, EventArgs e)
	{
		// Set in PreInit so the page skips the CSRF token before Load runs.
		this.SuppressCSRFToken = true;
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		// Stops only when the customevents role is not open to guests and the session has timed
		// out.
		if (!IsAvailableToGuest(VemsRoles.customevents) && DidSessionTimeout())
			return;

		try
		{
			this.AllowedRoles.Add(VemsRoles.customevents);

			var nameValues = Utilities.DesDecryptedQueryString;
			if (!Page.IsPostBack)
			{
				string dbsEncrypted = BasePage.GetItemFromQueryString("dbs", nameValues, false);
				string dbnEncrypted = BasePage.GetItemFromQueryString("dbn", nameValues, false);

				if (!string.IsNullOrEmpty(dbsEncrypted))
				{
					// Both values are URL-decoded and then TripleDES-decrypted; dbn is decrypted
					// whenever dbs is present.
					var dbServer = Obbevo.Security.PasswordHelper.TripleDESDecrypt(System.Web.HttpUtility.UrlDecode(dbsEncrypted));
					var dbName = Obbevo.Security.PasswordHelper.TripleDESDecrypt(System.Web.HttpUtility.UrlDecode(dbnEncrypted));
					ChangeDatabase("", dbServer, dbName);
				}
			}
			// Each filter is read by ref into the model field; the last argument passed for every
			// key is false.
			BasePage.GetItemFromQueryString(ref browseData.BuildingId, "b", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.GroupTypeId, "gt", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.EventTypeId, "et", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.RoomId, "r", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.GroupId, "g", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.StatusId, "s", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.ZeroDisplayOnWeb, "o", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.Rollup, "ru", nameValues, false);
			BasePage.GetItemFromQueryString(ref browseData.Format, "f", nameValues, false);



			// Only ru=1 turns rollup on; any other value, for example 0 or 2, leaves bookings
			// unrolled.
			_rolllupToReservation = (browseData.Rollup == 1);

			// When b yields -1, the a key is read into the same BuildingId field.
			if (browseData.BuildingId == -1)
			{
				BasePage.GetItemFromQueryString(ref browseData.BuildingId, "a", nameValues, false);
			}

			if (!Page.IsPostBack && !Page.IsCallback)
			{
				this.AllowedRoles.Add(VemsRoles.customevents);
				this.SetDefaultHelpLookupKey("VemsCustomEventsTop");

				MasterEms myMaster = Page.Master as MasterEms;

				//// private labeling one
				browseData.HeaderUrl = BasePage.GetItemFromQueryString("l", nameValues, false);
				browseData.Title = System.Web.HttpUtility.HtmlEncode(BasePage.GetItemFromQueryString("ti", nameValues, false));
				if (!string.IsNullOrEmpty(browseData.Title))
				{
					this.Page.Title = browseData.Title;
					myMaster.ApplicationTitleText = browseData.Title;
				}

				// tabIndex sets the page size and the date range; the start comes from the user's
				// today with offset 0, and the end is derived from that start.
				setPageSize(tabIndex);
				browseData.PageSize = _pageSize;
				browseData.DropEventsInPast = dropEventsInPast(browseData.Format);
				_startDate = getStartDate((TabsIndex)tabIndex, this.WebUser.TodayForUser, 0);
				_endDate = getEndDate((TabsIndex)tabIndex, _startDate);

				// The start is passed as a date only; 0 is passed after the page size, so the
				// first page of PageSize rows is asked for.
				DataSet ds = ReservationsDatabase.CustomEventsData(_startDate.Date, _endDate,
				   browseData.GroupTypeId, browseData.GroupId, browseData.EventTypeId, browseData.BuildingId, browseData.RoomId,
				   browseData.StatusId, browseData.ZeroDisplayOnWeb, browseData.PageSize, 0, browseData.DropEventsInPast, this._rolllupToReservation, "Date");

				var eventsForToday = new BrowseEventsModel();

				// ListDate uses the server clock's date, while the query range uses the user's
				// today.
				eventsForToday.ListDate = DateTime.Now.Date;
				eventsForToday.ShowGroupName = EmsParameters.BrowseEventsShowGroupName;
				eventsForToday.ShowLocation = EmsParameters.BrowseEventsShowLocation;
				eventsForToday.ShowEndTime = EmsParameters.BrowseShowEndTime;
				eventsForToday.UserCanViewLocations = CurrentPrincipal.IsInRole(VemsRoles.locationdetails);
				eventsForToday.RollupBookingsToReservation = EmsParameters.BrowseEventsCollapseToReservation;
				eventsForToday.BrowseEventsDefaultDisplayFormat = EmsParameters.BrowseEventsDefaultDisplayFormat;

				var bookings = new System.Collections.Generic.List<BookingModel>();
				// Booking rows come only from the second table; if it has none, an empty list is
				// serialized.
				if (ds.Tables[1] != null && ds.Tables[1].Rows.Count > 0)
				{
					foreach (DataRow dr in ds.Tables[1].Rows)
					{
						BookingModel booking = ServerApi.CreateBookingFromDataRow(this.WebUser, dr, false);
						bookings.Add(booking);
					}

					// Rollup runs once, after every row has been converted.
					if (_rolllupToReservation)
					{
						bookings = ServerApi.RollupBookings(bookings);
					}
				}

				// Format 0 fills the daily list; any other format fills the monthly list and
				// leaves the daily one unset.
				if (browseData.Format == 0)
				{
					eventsForToday.DailyBookingResults = bookings;
				}
				else
				{
					eventsForToday.MonthlyBookingResults = bookings;
				}

				browseEventsViewModel = JsonConvert.SerializeObject(eventsForToday);
				browseEventsDataModel = JsonConvert.SerializeObject(browseData);
			}
		}
		catch (AccessViolationException)
		{
			// An AccessViolationException anywhere in loading is turned into the
			// missing-or-invalid query string error page.
			Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
		}
	}

	/// <summary>
	/// Hides the base Master so callers get a BaseMasterPage; the cast throws InvalidCastException
	/// for any other master type.
	/// </summary>
	public new BaseMasterPage Master
	{
		get
		{
			return (BaseMasterPage)base.Master;
		}
	}
}
