/*
 * Admin page that builds a link to CustomBrowseEvents.aspx, filtered by one building, room, group,
 * event type, status or group type. The first load fills the filter type list and wires client
 * script. After that, the page works through client callbacks whose "router" value picks a
 * handler. Each handler rebinds the ItemIds or Facilities drop-down and returns its rendered HTML
 * inside a small JSON object. generateLink puts the chosen item, the display options and the
 * encrypted server and database names into an encrypted query string, and returns both the link
 * and an HTML-encoded anchor for it.
 */
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System.Collections;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using Categories;
    using Core;
    using Data;
    using Obbevo.Web.Controls;
    using Obbevo.Web.Core;
    using Ems.Configuration;
    using Ems.Web.Sites.VirtualEms.Facilities;
    using ExceptionHandling;
    using Facilities;
    using Reservations;
    using Resources;
    using Security;
    using Personalization;
    using Utilities = Obbevo.Core.Utilities;

    public partial class GenerateCustomLink : BasePage, ICallbackEventHandler
    {
        /// <summary>
        /// These numeric values match the keys "0" to "6" of the list built in Page_Load and the
        /// filterType callback parameter that the handlers switch on.
        /// </summary>
        private static class FilterTypes
        {
            public const int All = 0;
            public const int Building = 1;
            public const int Room = 2;
            public const int Group = 3;
            public const int EventType = 4;
            public const int EventStatus = 5;
            public const int GroupType = 6;
        }

        #region on our page

        protected void Page_Load(object sender, EventArgs e)
        {
            // The admin role is added on every request, postbacks included.
            AllowedRoles.Add(Obbevo.Security.VemsRoles.admin);
            if (!Page.IsPostBack)
            {
                Master.SuppressHelpText();
                // SortedList orders its keys as strings, so the single-digit keys keep the order 0
                // to 6; a key such as "10" would sort before "2".
                SortedList filterTypeItems = new SortedList(6);
                filterTypeItems.Add("0",""); //same as "Select A (type)...
                filterTypeItems.Add("1", EmsParameters.BuildingTitleSingular);
                filterTypeItems.Add("2", EmsParameters.RoomTitleSingular);
                filterTypeItems.Add("3", EmsParameters.GroupTitleSingular);
                filterTypeItems.Add("4", String.Format(ScreenText.EventType, EmsParameters.EventsTitleSingular));
                filterTypeItems.Add("5", ScreenText.Status);
                filterTypeItems.Add("6", String.Format(ScreenText.GroupType, EmsParameters.GroupTitleSingular));
                FilterType.DataSource = filterTypeItems;
                FilterType.DataBind();
                
                // The callbacks read this checkbox's state through the ignoreDislayOnWeb
                // parameter, so ticking it reloads the drop-downs.
                IgnoreDisplayOnWeb.InputAttributes.Add("onclick", "reloadDrops();");
                IgnoreDisplayOnWeb.InputAttributes.Add("onkeypress", "return suppressSubmitOnReturn(event);");

                RollUpToReservation.InputAttributes.Add("onclick", "clearLinks();");
                RollUpToReservation.InputAttributes.Add("onkeypress", "return suppressSubmitOnReturn(event);");

                var sb = new StringBuilder();
                // The resource text is placed inside a double-quoted script string without
                // escaping, so it must not contain a double quote or a backslash.
                sb.AppendFormat("var ems_ItemRequired = \"{0}\";", Messages.GenerateCustomLinkItemRequired);

                Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientIds", sb.ToString(), true);
            }
            else
            {
               DidSessionTimeout();
            }
        }//Page_Load

        #endregion

        #region callback world

        /// <summary>
        /// Raises the callback event.
        /// </summary>
        /// <param name="eventArgument">The event argument.</param>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            // Handlers run only when ProcessCallback is true after the base call. Each one reads
            // _callbackParameters and answers through _callbackResult, and an unrecognized router
            // value leaves the result as it was.
            base.RaiseCallbackEvent(eventArgument);
            if (ProcessCallback)
            {
                try
                {
                    switch (_callbackParameters["router"].ToString())
                    {
                        case "filterTypeChanged":
                            changeFilterType();
                            break;
                        case "loadRooms":
                            loadRooms();
                            break;
                        case "groupSearch":
                            loadGroups();
                            break;
                        case "generateLink":
                            generateLink();
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any handler becomes the callback result through
                    // HandleCallbackError instead of propagating to the page.
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }

        /// <summary>
        /// Builds the finished link from the callback parameters and returns it as previewLink,
        /// together with encodedLink, as JSON.
        /// </summary>
        private void generateLink()
        {
            var sb = new StringBuilder();
            sb.Append("{");

            SecureQueryString customQS = new SecureQueryString(true);

            var itemId = _callbackParameters["itemId"].ToString();
            
            // For filter type All or any unknown value, no item key is added and the link is
            // unfiltered; itemId is still read for every filter type.
            switch (Utilities.GetInt(_callbackParameters["filterType"]))
            {
                case FilterTypes.Building:
                    customQS["b"] = itemId;
                    break;
                case FilterTypes.Room:
                    customQS["r"] = itemId;
                    break;
                case FilterTypes.Group:
                    customQS["g"] = itemId;
                    break;
                case FilterTypes.EventType:
                    customQS["et"] = itemId;
                    break;
                case FilterTypes.EventStatus:
                    customQS["s"] = itemId;
                    break;
                case FilterTypes.GroupType:
                    customQS["gt"] = itemId;
                    break;
            }
            customQS["l"] = _callbackParameters["logo"].ToString();
            customQS["ti"] = _callbackParameters["linkTitle"].ToString();
            customQS["f"] = _callbackParameters["displayFormat"].ToString();
            // Carries the inverted checkbox value from zeroDisplayOnWeb: 0 when the ignore option
            // is ticked and 1 otherwise.
            customQS["o"] = zeroDisplayOnWeb.ToString();
            customQS["ru"] = _callbackParameters["rollupToReservation"].ToString();
            var dbnames = DatabaseFactory.GetActiveServerAndDBNames();
            // The server and database names are TripleDES-encrypted and URL-encoded before they go
            // into the query string, which is itself encrypted.
            customQS["dbs"] = HttpUtility.UrlEncode(Obbevo.Security.PasswordHelper.TripleDESEncrypt(dbnames[0]));
            customQS["dbn"] = HttpUtility.UrlEncode(Obbevo.Security.PasswordHelper.TripleDESEncrypt(dbnames[1]));

            // Scheme, host and port are joined with the application path, and a trailing slash is
            // ensured so the page name appends cleanly. An application at the site root has the
            // path "/" and keeps a single slash, while "/vems" becomes "/vems/".
            string url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.ApplicationPath;

            if (!url.EndsWith(@"/"))
            {
                url += @"/";
            }

            var link = String.Format(CultureInfo.InvariantCulture, "{0}{1}?{2}", url, "CustomBrowseEvents.aspx", customQS.EncryptedString);
            // The link serves as both href and visible text. The whole anchor is then
            // HTML-encoded, so it travels as literal markup text rather than as a live element.
            var asHtml = String.Format("<a href=\"{0}\" target=\"_blank\">{0}</a>", link);
            sb.Append(BuildJsonPair("previewLink", link, true));
            sb.Append(BuildJsonPair("encodedLink", HttpUtility.HtmlEncode(asHtml), false));

            sb.Append("}");
            _callbackResult = sb.ToString();
        }

        /// <summary>
        /// Searches groups by the searchFor text and returns them as itemsHtml, with filterType
        /// echoed back.
        /// </summary>
        private void loadGroups()
        {
            var sb = new StringBuilder();
            sb.Append("{");
            sb.Append(BuildJsonPair("filterType", _callbackParameters["filterType"].ToString(), true));
            DataTable groups = GroupsDatabase.GenerateCustomLinkGetGroups(_callbackParameters["searchFor"].ToString());
            setItems(groups, sb);
            sb.Append("}");
            _callbackResult = sb.ToString();
        }

        private void loadRooms()
        {
            var sb = new StringBuilder();
            sb.Append("{");
            sb.Append(BuildJsonPair("filterType", _callbackParameters["filterType"].ToString(), true)); 
            // Rooms of the chosen buildingId are filtered by the same display-on-web flag as
            // buildings.
            DataTable rooms = FacilitiesDatabase.CustomLinkGeneratorGetRooms(Utilities.GetInt(_callbackParameters["buildingId"]),zeroDisplayOnWeb);
            setItems(rooms, sb);
            sb.Append("}");
            _callbackResult = sb.ToString();
        }

        /// <summary>
        /// Inverts the ignoreDislayOnWeb parameter: a value of 1 (ignore ticked) yields 0, and any
        /// other value yields 1. The data queries and the "o" link key receive this result. The
        /// property throws when read outside a callback.
        /// </summary>
        private int zeroDisplayOnWeb
        {
            get
            {
                if (!Page.IsCallback)
                {
                    throw new Exception("only valid durning callback");
                }
                return Utilities.GetInt(_callbackParameters["ignoreDislayOnWeb"]) == 1 ? 0 : 1;
            }
        }

        private void changeFilterType()
        {
            var sb = new StringBuilder();
            sb.Append("{");

            sb.Append(BuildJsonPair("filterType", _callbackParameters["filterType"].ToString(), true));

            // All and Group clear the item list, because groups arrive later through a search.
            // Room clears the items and fills Facilities with buildings, since rooms load only
            // once a building is chosen. The last three types share one query, keyed by the filter
            // type number.
            switch (Utilities.GetInt(_callbackParameters["filterType"]))
            {
                case FilterTypes.All:
                case FilterTypes.Group:
                    setItems(null, sb);
                    break;
                case FilterTypes.Building:
                    setItems(FacilitiesDatabase.CustomLinkGeneratorGetBuildings(zeroDisplayOnWeb), sb);
                    ItemIds.DataSource = null;

                    ItemIds.DataBind();
                    break;
                case FilterTypes.Room:
                    //show rooms only if a building is selected
                    setItems(null, sb);

                    Facilities.DataSource = FacilitiesDatabase.CustomLinkGeneratorGetBuildings(zeroDisplayOnWeb);
                    Facilities.DataBind();

                    // Sends the building drop-down as facilitiesHtml, alongside the emptied
                    // itemsHtml.
                    BuildJsonPair("facilitiesHtml", Facilities, sb);

                    break;
                case FilterTypes.EventType:
                case FilterTypes.EventStatus:
                case FilterTypes.GroupType:
                    setItems(FacilitiesDatabase.CustomLinkGeneratorGetOther(zeroDisplayOnWeb,Utilities.GetInt(_callbackParameters["filterType"])), sb);
                    break;
            }
            sb.Append("}");
            _callbackResult = sb.ToString();
        }

        /// <summary>
        /// sets ItemIds properties
        /// puts html into sb
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sb"></param>
        private void setItems(DataTable dt, StringBuilder sb)
        {
            // Binding null empties the drop-down. The pair is appended to sb, so callers must open
            // the JSON object before this call and close it afterwards.
            ItemIds.DataSource = dt;
            ItemIds.DataBind();

            BuildJsonPair("itemsHtml", ItemIds, sb); 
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
