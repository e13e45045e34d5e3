/*
 * Shows a group's bookings and lets users with the check-in role check the group into or out of a
 * building. Visitors without a positive user id get a routing cookie holding encrypted server and
 * database names and the GroupCheckIn action, and are then sent to login. On a signed-in first
 * load, the page writes script variables for the floor map service and binds the bookings. Later
 * client callbacks route to getBookings, or to toggleCheckin, which changes the state in the
 * database and then rebinds. During a callback, getBookings returns the grid HTML and status text
 * as JSON instead of writing them into the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System.Data;
    using System.Globalization;
    using System.Threading;
    using System.Web.UI.WebControls.WebParts;
    using Categories;
    using Core;
    using Data;
    using Ems.Configuration;
    using Ems.Web.Sites.VirtualEms.Controls;
    using ExceptionHandling;
    using Groups;
    using Ems.Reservations;
    using Ems.Web.Sites.VirtualEms.Reservations;
    using Resources;
    using BaseMasterPage = Obbevo.Web.Core.BaseMasterPage;
    using Booking = Obbevo.Ems.Web.Sites.VirtualEms.Reservations.Booking;
    using Obbevo.Security;

    public partial class GroupCheckin : BasePage, ICallbackEventHandler
    {
        #region on our page

        protected void Page_Load(object sender, EventArgs e)
        {
            // Guests allowed to check in skip the session timeout check; for everyone else, a
            // timed-out session ends the load here.
            if (IsAvailableToGuest(VemsRoles.allowcheckin))
            {
                //guests may use this page
            }
            else if (DidSessionTimeout())//returns true if timed out
            {
                return;//bail out now we've handled it
            }

            if (!Page.IsPostBack)
            {
                //get the db that we're using and drop it in a cookie
                String[] dbnames = DatabaseFactory.GetActiveServerAndDBNames();

                // With no positive user id, the page stores routing data and sends the visitor to
                // login instead of loading bookings.
                if (WebUser.UserId <= 0)
                {
                    HttpCookie cookieRouter = Request.Cookies["EmsRoutingCookie"];

                    if (cookieRouter == null)
                    {
                        cookieRouter = new HttpCookie("EmsRoutingCookie");
                    }
                    else
                    {
                        // An existing routing cookie is reused, but any copy already queued on the
                        // response is removed, so only the one added below is sent.
                        Response.Cookies.Remove("EmsRoutingCookie");
                    }
                    cookieRouter["dbs"] = PasswordHelper.TripleDESEncrypt(dbnames[0]);
                    cookieRouter["dbn"] = PasswordHelper.TripleDESEncrypt(dbnames[1]);
                    
                    cookieRouter["action"] = "GroupCheckIn";
                    // The cookie expires five minutes after the current local server time.
                    cookieRouter.Expires = DateTime.Now.AddMinutes(5);
                    Response.Cookies.Add(cookieRouter);

                    Obbevo.Web.Core.Utilities.RedirectUser(LoginUrl);
                    return;
                }

                // The role and the help key are set only on a first signed-in load, not on
                // postbacks.
                AllowedRoles.Add(VemsRoles.allowcheckin);
                SetDefaultHelpLookupKey("VEMSGroupCheckinHelp");

                //some js params
                var clientIds = new StringBuilder();
                // Each value is placed inside a double-quoted script string without escaping, so
                // it must not contain a double quote.
                clientIds.AppendFormat("var webServiceUrl = \"{0}\", ", EmsParameters.FloorMappingWebServiceUrl);
                clientIds.AppendFormat("roomLabel = \"{0}\", ", EmsParameters.RoomTitleSingular);
                clientIds.AppendFormat("product = 1,");
                clientIds.AppendFormat("browserLocale = \"{0}\",", Thread.CurrentThread.CurrentCulture.Name);

                // The server and database names go to script encrypted with FloorPlanCrypto and
                // then URL-encoded.
                clientIds.AppendFormat("server = \"{0}\",", HttpUtility.UrlEncode(FloorPlanCrypto.TripleDESEncrypt(dbnames[0])));
                clientIds.AppendFormat("database = \"{0}\";", HttpUtility.UrlEncode(FloorPlanCrypto.TripleDESEncrypt(dbnames[1])));

                Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientIds", clientIds.ToString(), true);

                getBookings();
            }
        }//Page_Load


        /// <summary>
        /// roomId is inserted as raw script text, so it must render as a valid script literal such
        /// as a number; a null roomId throws on ToString.
        /// </summary>
        protected string GetMapEvent(object roomId)
        {
            return "return Obbevo.LG.getMap(" + roomId.ToString() + ");";
        }

        protected string GetYesNoFromBool(object yesNo)
        {
            // Any value that Utilities.GetBool reads as true shows the Yes resource text; anything
            // else shows No.
            return Utilities.GetBool(yesNo) ? ScreenText.Yes : ScreenText.No;
        }
        #endregion

        #region callback world

        /// <summary>
        /// Raises the callback event.
        /// </summary>
        /// <param name="eventArgument">The event argument.</param>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            // Handlers run only when ProcessCallback is true after the base call; an unrecognized
            // router value leaves _callbackResult untouched.
            base.RaiseCallbackEvent(eventArgument);
            if (ProcessCallback)
            {
                try
                {
                    switch (_callbackParameters["router"].ToString())
                    {
                        case "getBookings":
                            getBookings();
                            break;
                        case "toggleCheckin":
                            toggleCheckin();
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure becomes the callback result through HandleCallbackError instead of
                    // propagating.
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }


        private void toggleCheckin()
        {
            // The group, building and booking ids come from the callback. getBookings runs
            // afterwards, so the response reflects the new state.
            GroupsDatabase.ToggleCheckinForGroup(
                Utilities.GetInt(_callbackParameters["groupId"]),
                Utilities.GetInt(_callbackParameters["buildingId"]),
                Utilities.GetInt(_callbackParameters["bookingId"])
                );

            //requery
            getBookings();
        }

        private void getBookings()
        {
            BookingsCollection<Booking> bCollection = new BookingsCollection<Booking>();
            // Only a web user with an external reference gets data. Otherwise, the status area
            // states that the user is not tied to a group, and the grid is left unbound.
            if (!String.IsNullOrEmpty(WebUser.ExternalReference))
            {

                DataSet ds = GroupsDatabase.GroupCheckinLoadData();

                // Only the first row of table 0 is used, as the group row; table 1 holds the
                // bookings.
                DataRow userInfo = ds.Tables[0].Rows.Count > 0
                    ? ds.Tables[0].Rows[0]
                    : null;
                
                if (userInfo != null)
                {
                    bCollection.LoadCollectionFromTable(ds.Tables[1]);

                    BookingsGrid.Caption = String.Format(CultureInfo.CurrentCulture, ScreenText.BookingsCaption,
                                                                 userInfo["GroupName"]);
                    BookingsGrid.EmptyDataText = String.Format(CultureInfo.CurrentCulture,
                                                               ScreenText.BookingsEmptyText, userInfo["GroupName"]);
                    BookingsGrid.HasFloorMapLicense = License.HasFloorMapLicense;
                    BookingsGrid.HasHotelingLicense = License.HasHotelingLicense;

                    // The grid's IsCheckedIn is true only when the row's IsCheckedIn value is 0.
                    // Values of -1 and any other non-zero value both set it false, while
                    // buildCheckinStatus tells them apart.
                    BookingsGrid.CheckedIntoBuildingId = Utilities.GetInt(userInfo["CheckedIntoBuildingId"]);
                    BookingsGrid.CanCheckIn = Utilities.GetBool(userInfo["CanCheckIn"]);
                    BookingsGrid.IsCheckedIn = Utilities.GetInt(userInfo["IsCheckedIn"])==0;
                    BookingsGrid.DataSource = bCollection;
                    BookingsGrid.DataBind();

                    // In a callback, the grid HTML and status go back as JSON, and users without
                    // allowcheckin get an empty checkinHtml. On a normal load, the status is
                    // written into groupStatus instead.
                    if (Page.IsCallback)
                    {
                        var sb = new StringBuilder();
                        sb.Append("{");
                        sb.Append(BuildJsonPair("bookingsHtml", BookingsGrid, true));
                        //checkin status
                        if (CurrentPrincipal.IsInRole(VemsRoles.allowcheckin))
                        {
                            sb.Append(BuildJsonPair("checkinHtml", buildCheckinStatus(userInfo, bCollection.Count), false));
                        }
                        else
                        {
                            sb.Append(BuildJsonPair("checkinHtml","", false));
                        }
                        sb.Append("}");
                        _callbackResult = sb.ToString();
                    }
                    else
                    {
                        if (CurrentPrincipal.IsInRole(VemsRoles.allowcheckin))
                        {
                           groupStatus.InnerHtml = buildCheckinStatus(userInfo, bCollection.Count);
                        }
                    }
                }
                else
                {
                    // With no group row, the grid is bound to the empty collection and no status
                    // text is built.
                    BookingsGrid.DataSource = bCollection;
                    BookingsGrid.DataBind();
                }

            }
            else
            {
                groupStatus.InnerHtml = String.Format(CultureInfo.CurrentCulture,ScreenText.WebUserNotTiedToGroup, EmsParameters.GroupTitleSingular);
            }
        }
        /// <summary>
        /// Picks a template from IsCheckedIn: -1 means not yet checked in, 0 means currently in,
        /// and any other value means checked out. Every template receives the group name, the
        /// CheckedIn or CheckedOut word, and the building description. For example, 0 gives
        /// GroupIsCurrently filled with CheckedIn, and -1 gives GroupHasntCheckedIn filled with
        /// CheckedOut. With no bookings, an empty string is returned and no status shows.
        /// </summary>
        private string buildCheckinStatus(DataRow groupRow, int countOfBookings )
        {
            if (countOfBookings > 0)
            {
                int isCheckedIn = Utilities.GetInt(groupRow["IsCheckedIn"]);
                string templateString;
                switch (isCheckedIn)
                {
                    case -1:
                        templateString = ScreenText.GroupHasntCheckedIn;
                        break;
                    case 0:
                        templateString = ScreenText.GroupIsCurrently;
                        break;
                    default:
                        templateString = ScreenText.GroupIsCheckedOut;
                        break;
                }

                return String.Format(
                    CultureInfo.CurrentCulture,
                    templateString,
                    groupRow["GroupName"],
                    isCheckedIn == 0 ? ScreenText.CheckedIn : ScreenText.CheckedOut,
                    groupRow["BuildingDescription"]);
            }

            return String.Empty;
        }

        #endregion

        #region accessors

        /// <summary>
        /// Gets the master.
        /// </summary>
        /// <value>The master.</value>
        public new BaseMasterPage Master
        {
            get
            {
                // Returns the base master cast to BaseMasterPage; the cast throws under a master
                // of another type.
                return (BaseMasterPage)base.Master;
            }
        }
        #endregion
    }
}
