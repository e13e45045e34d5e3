using System;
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
using Newtonsoft.Json;
using Obbevo.Ems.Web.Sites.VirtualEms;

public partial class BrowseEvents : BaseBrowseEvents
{
    private static BasePageUtilities _basePageUtils = new BasePageUtilities();
    protected string browseEventsViewModel = string.Empty;
    protected Obbevo.Web.Controls.HelpButton VEMSBrowseEventsHelp;

    private struct TableIndex
    {
        /// <summary>
        /// These are fixed indexes of tables in a filter data set. Shifting one would read the
        /// wrong table.
        /// </summary>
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

        // Non-guest users whose session timed out stop here, before any session or model state is
        // touched.
        if (!BasePage.IsAvailableToGuest(VemsRoles.eventbrowser) && DidSessionTimeout())
        {
            return;
        }
        // Read on every request, including callbacks, because GetNavigateUrlForEventLink depends
        // on it.
        _rolllupToReservation = EmsParameters.BrowseEventsCollapseToReservation;

        #endregion

        #region page load

        if (!Page.IsPostBack && !this.Page.IsCallback)
        {
            // Clears any reservation in progress kept in the session when the page is first
            // opened.
            Session["Reservation"] = null;
            AllowedRoles.Add(VemsRoles.eventbrowser);
            base.SetDefaultHelpLookupKey("VemsBrowseEventsHelp");

            // get the floormap webserviceurl config.. and hash.
            FloormapWebserviceUrl = EmsParameters.FloorMappingWebServiceUrl;
            FloorMapHash = Obbevo.Ems.Security.SecurityHash.GetFloorMapHash();

            GetIdentityForStaticContext();

            FilterModel = new DynamicFilterModel(DynamicFilterParents.Events, -1);
            BrowseEventsModel browseEventsModel = new BrowseEventsModel();
            browseEventsModel.ListDate = DateTime.Now.Date;
            browseEventsModel.ShowGroupName = EmsParameters.BrowseEventsShowGroupName;
            browseEventsModel.ShowLocation = EmsParameters.BrowseEventsShowLocation;
            browseEventsModel.ShowEndTime = EmsParameters.BrowseShowEndTime;
            browseEventsModel.UserCanViewLocations = this.CurrentPrincipal.IsInRole(VemsRoles.locationdetails);
            browseEventsModel.RollupBookingsToReservation = EmsParameters.BrowseEventsCollapseToReservation;
            browseEventsModel.BrowseEventsDefaultDisplayFormat = EmsParameters.BrowseEventsDefaultDisplayFormat;
            // The model is serialized to JSON so the page markup can hand it to client script. It
            // stays empty on postbacks and callbacks.
            browseEventsViewModel = JsonConvert.SerializeObject(browseEventsModel);
        }

        #endregion
    }

    /// <summary>
    /// Each call adds to the shared query string builder. BookingId is set only when bookings are
    /// not rolled up, so a value left from an earlier call can remain on reservation links.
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

    public string FloormapWebserviceUrl = string.Empty;
    public string FloorMapHash = string.Empty;
}
