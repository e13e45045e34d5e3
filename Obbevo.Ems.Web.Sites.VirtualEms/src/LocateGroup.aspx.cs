/*
 * Shows a group search page. The first GET writes server values into client-side script variables:
 * the floor map service URL, the room label, the encrypted server and database names, and the
 * locale. It also serializes a LocateGroupModel with license and role flags into LocateModelJson.
 * The search runs through the page callback: RaiseCallbackEvent routes "locateGroup" to
 * locateGroup, which queries the matching groups and, for each one, its bookings for the user's
 * current day. The results are returned as JSON in _callbackResult.
 */
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Security;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Newtonsoft.Json;
using Resources;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public partial class LocateGroup : BasePage, ICallbackEventHandler
{
	/// <summary>
	/// Static, so one instance is shared by every request to this page.
	/// </summary>
	private static BasePageUtilities _basePageUtils = new BasePageUtilities();

	protected HelpButton VEMSLocateGroupHelp;
	protected string LocateModelJson = string.Empty;
	protected string srchString = string.Empty;

	protected void Page_Load(object sender, EventArgs e)
	{
		if (!BasePage.IsAvailableToGuest(VemsRoles.locategroup))
		{
			if (this.DidSessionTimeout())
				return;
		}

		if (!Page.IsPostBack)
		{
			Title = string.Format(PageTitles.LocateGroup, EmsParameters.GroupTitlePlural);
			AllowedRoles.Add(VemsRoles.locategroup);

			SetDefaultHelpLookupKey("vemslocateGroupHelp");

			// declare server values to client
			StringBuilder sb = new StringBuilder();
			// Each entry is written as name = "value" followed by a comma, and the last one ends
			// with a semicolon, so the block forms a single statement in the registered script.
			sb.AppendFormat("webServiceUrl = \"{0}\", ", EmsParameters.FloorMappingWebServiceUrl);
			sb.AppendFormat("roomLabel = \"{0}\", ", EmsParameters.RoomTitleSingular);
			sb.AppendFormat("product = 1,");
			string[] dbInfo = DatabaseFactory.GetActiveServerAndDBNames();
			// Server and database names are triple-DES encrypted and then URL-encoded, so the
			// script holds only the encoded ciphertext.
			sb.AppendFormat("server = \"{0}\",", HttpUtility.UrlEncode(FloorPlanCrypto.TripleDESEncrypt(dbInfo[0])));
			sb.AppendFormat("database = \"{0}\",", HttpUtility.UrlEncode(FloorPlanCrypto.TripleDESEncrypt(dbInfo[1])));
			sb.AppendFormat("browserLocale = \"{0}\"; ", Thread.CurrentThread.CurrentCulture.Name);
			Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientIds", sb.ToString(), true);

			EmsLicense license = _basePageUtils.CurrentLicense;

			// The optional srchstring query value is cleaned before it is placed in the model.
			if (!string.IsNullOrEmpty(Request.QueryString["srchstring"]))
				srchString = Request.QueryString["srchstring"].CleanStringParameter().ToString();

			LocateGroupModel model = new LocateGroupModel();
			model.FloorMapHash = SecurityHash.GetFloorMapHash();
			model.SearchString = srchString;
			model.HasFloorMapLicense = license.HasFloorMapLicense;
			model.HasHotelingLicense = license.HasHotelingLicense;
			model.ShowCheckinCol = model.CanCheckIn;
			// The map column needs all three at once: a role list, the viewfloormap role and a
			// floor map license; a null role list hides it.
			model.ShowViewMapCol = WebUser.Roles != null
				&& WebUser.IsInRole(VemsRoles.viewfloormap, WebUser.Roles)
				&& license.HasFloorMapLicense;

			LocateModelJson = JsonConvert.SerializeObject(model);


		}
	}

	#region Callback
	/// <summary>
	/// The page's callback router: "locateGroup" finds the groups whose name holds srchstring, each
	/// with its bookings of the user's today.
	/// </summary>
	public override void RaiseCallbackEvent(string eventArgument)
	{
		base.RaiseCallbackEvent(eventArgument);
		// Work happens only when the base call has set ProcessCallback; an unknown router value
		// leaves _callbackResult as the base left it.
		if (ProcessCallback)
		{
			try
			{
				switch (_callbackParameters["router"].ToString())
				{
					case "locateGroup":
						locateGroup();
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				// Any error in a routed call is turned into the callback result instead of
				// propagating.
				_callbackResult = HandleCallbackError(ex, _callbackParameters);
			}
		}
	}

	private void locateGroup()
	{
		// Only the first result table is used. Serialization enumerates the projection and calls
		// GetBookingsForGroup once per group row, so ten matching groups mean ten extra booking
		// queries.
		DataTable groups = GroupsDatabase.LocateGroup(_callbackParameters["srchstring"].ToString().CleanStringParameter().ToString(), WebUser.UserId, WebUser.TodayForUser).Tables[0];
		_callbackResult = JsonConvert.SerializeObject(groups.AsEnumerable().Select(g => new
		{
			GroupName = g["GroupName"].ToString(),
			IsCheckedIn = Obbevo.Core.Utilities.GetInt(g["IsCheckedIn"]),
			Bookings = GroupsDatabase.GetBookingsForGroup(Obbevo.Core.Utilities.GetInt(g["GroupId"]), WebUser.UserId, WebUser.TodayForUser).Tables[0].AsEnumerable()
				.Select(b => ServerApi.CreateBookingFromDataRow(WebUser, b, false))
		}));
	}
	#endregion

	#region Properties
	/// <summary>
	/// Access the master page we need to present for this particular page
	/// </summary>
	public new BaseMasterPage Master
	{
		get
		{
			return (BaseMasterPage)base.Master;
		}
	}
	#endregion
}
