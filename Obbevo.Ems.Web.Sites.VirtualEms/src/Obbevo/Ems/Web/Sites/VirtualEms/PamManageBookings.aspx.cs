/*
 * Serves a page for editing the bookings (locations) of one reservation and, when the reservation
 * has a linked calendar item, that item's subject, body, times and attendees. On the first
 * request, OnLoad loads everything from one database call, merges it with any Reservation already
 * kept in the session, and turns it into JSON string properties for client script. Later client
 * callbacks use that session Reservation: getBook rebuilds the book grid for another day, and save
 * writes cancellations and new times to the database, then updates or cancels the calendar item
 * through PamService. OnLoad must therefore have stored the Reservation under resSessionKey before
 * any callback runs. BuildBookGridData is shared by both paths and fills the grid properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Obbevo.Data;
using Obbevo.ExceptionHandling;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Configuration;
using Newtonsoft.Json;
using Obbevo.Web.Controls;
using DevExpress.Web;
using System.Web.UI.WebControls;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class PamManageBookings : BaseRoomRequest, ICallbackEventHandler, IRegisterHolidays
    {
        #region Member Variables
        /// <summary>
        /// These are session keys, used as written; OnLoad stores the GMT bounds from the
        /// MinMaxDates table under them, with DateTime.MinValue standing for no bound.
        /// </summary>
        private const string PreviousBookingGmtDateTime = "PreviousBookingGmgDateTime";
        private const string NextBookingGmtDateTime = "NextBookingGmgDateTime";
        /// <summary>
        /// This session slot is set only when the dataset carries a GmtTimes table; otherwise
        /// whatever an earlier request stored stays.
        /// </summary>
        private const string OffsetFromGmt = "OffsetFromGmt";
        protected HelpButton VEMSMultiBookingHelp;
        /// <summary>
        /// OnLoad fills this from the UserOptions rows, with column 0 as the key and column 1 as
        /// the value, and getDefault reads it; Dictionary.Add throws on a duplicate key.
        /// </summary>
        private Dictionary<string, string> _userOptions = new Dictionary<string, string>();
        public string PAMServiceError = string.Empty;
        /// <summary>
        /// The key depends only on the template id, so template 12 gives "Reservation12"; every
        /// reservation edited under the same template shares this one session slot, which is why
        /// OnLoad checks the stored reservation's id.
        /// </summary>
        private string resSessionKey
        {
            get
            {
                return "Reservation" + _templateId.ToString();
            }
        }
        #endregion

        #region Properties
        public bool HasFloorMap
        {
            get
            {
                // Both the floor map license and the viewfloormap role are needed; either one
                // alone gives false.
                return License.HasFloorMapLicense && CurrentPrincipal.IsInRole(VemsRoles.viewfloormap);
            }
        }               

        public int ReservationId
        {
            get { return _reservationId; }
        }
        public int BookingId
        {
            get { return _bookingId; }
        }

        public int TemplateId
        {
            get { return _templateId; }
        }
        public BaseMasterPage Master
        {
            get
            {
                // The cast throws InvalidCastException if the page's master is not a
                // BaseMasterPage.
                return (BaseMasterPage)this.Page.Master;
            }
        }
        public DateTime PageStart { get; set; }

        public DateTime PageEnd { get; set; }
        public int EventTypeId { get; set; }
        public int TimeZoneId { get; set; }
        public string TemplateRules { get; set; }
        public int SetupTypeValidation { get; set; }
        public string PageOptions { get; set; }
        public string BreadcrumbText { get; set; }
        public string BreadcrumbLink { get; set; }
        /// <summary>
        /// These string properties hold JSON built in OnLoad or in a getBook callback, for use by
        /// client script.
        /// </summary>
        public string BookGridModel { get; set; }
        public string BookGridBookings { get; set; }
        public string AvailableBuildingsTimeZones { get; set; }
        public string ConflictedRooms { get; set; }
        public string Attendees { get; set; }
        public string OriginalAttendees { get; set; }

        /// <summary>
        /// This is read from the first RulesTemplate row in OnLoad.
        /// </summary>
        public int CurrentNumberOfBookingsBeforeLastDate { get; set; }
        public string PamSubject { get; set; }
        public string PamMessage { get; set; }

        public string cancelReasonData { get; set; }

        public bool RedirectedFromRoomRequest
        {
            get
            {
                // Only the presence of a key is checked, not its value; these are the keys that
                // SetPropertiesFromDataSet puts into the RoomRequest.aspx links.
                return QS.AllKeys.Contains("IsPamAdd") || QS.AllKeys.Contains("IsPamEdit");
            }
        }
        #endregion

        #region Events
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // After a session timeout nothing is read or loaded, and no page property is set.
            if (DidSessionTimeout())
            {
                return;
            }

            // Get querystring values
            BasePage.GetItemFromQueryString(ref _bookingId, "BookingId", QS, true);
            BasePage.GetItemFromQueryString(ref _templateId, "ProcessTemplateId", QS, true);
            BasePage.GetItemFromQueryString(ref _reservationId, "ReservationId", QS, true);

            var redirectFromRR = 0; //from the RR page indicate the session should be cleared so it works correctly on the 2nd call to the RR page
            // When rr=1, the session reservation is dropped before it is read below, so a fresh
            // one is built.
            BasePage.GetItemFromQueryString(ref redirectFromRR, "rr", QS, false);
            var allowEdit = true;

            // All loading happens on the first request only; callbacks work from the session
            // reservation stored at the end of this block.
            if (!Page.IsPostBack)
            {
                Reservation res;

                if (redirectFromRR == 1)
                {
                    //reset session here
                    Session[resSessionKey] = null;
                }

                Master.SetDefaultHelpParentValues("VEMSMultiBookingHelp", ParentTypes.WebTemplate, _templateId);

                //set encrypted querystring
                QSBuilder["ReservationId"] = _reservationId.ToString();

                var hadReservationInSession = false; //indicate if the session had been populated - this would indicate that a js error occured and that this is an add.

                // The session reservation is reused only when its Id is 0 (not yet saved) or
                // equals the requested id. For example, a session holding reservation 40 while the
                // query asks for 55 gives a new empty Reservation.
                if (Session[resSessionKey] == null || (((Reservation)Session[resSessionKey]).Id != 0 && ((Reservation)Session[resSessionKey]).Id != _reservationId))
                {
                    res = new Reservation();
                }
                else
                {
                    res = (Reservation)Session[resSessionKey];
                    hadReservationInSession = true;
                }

                VEMSMultiBookingHelp.ParentId = _templateId;
                // The session bookings are passed in as XML together with the ids, so the returned
                // tables reflect what the user has already changed.
                DataSet ds = ReservationsDatabase.PamManageBookingsLoadData(_reservationId, _bookingId, _templateId, res.Bookings.ToPamEditXml(), WebUser);

                // Validate access 
                    TimeZoneId = (int)ds.Tables["BookBuildings"].Rows[0]["TimeZoneId"];

                RoomRequestProcessTemplateModel ruleTemplateModel =
                    new RoomRequestProcessTemplateModel(ds);

                TemplateRules = JsonConvert.SerializeObject(ruleTemplateModel);
                SetupTypeValidation = ruleTemplateModel.Parameters.SetupTypeValidation;

                //set global session values.  These values are used when setting the min and max dates of the calendar control.
                DataRow minMaxRow = ds.Tables["MinMaxDates"].Rows[0];
                // Column 0 is the earlier bound and column 1 the later one, and a database null
                // becomes DateTime.MinValue in either case.
                if (minMaxRow[0] == DBNull.Value)
                {
                    Session[PreviousBookingGmtDateTime] = DateTime.MinValue;
                }
                else
                {
                    Session[PreviousBookingGmtDateTime] = Utilities.GetDate(minMaxRow[0]);
                }

                if (minMaxRow[1] == DBNull.Value)
                {
                    Session[NextBookingGmtDateTime] = DateTime.MinValue;
                }
                else
                {
                    Session[NextBookingGmtDateTime] = Utilities.GetDate(minMaxRow[1]);
                }

                CurrentNumberOfBookingsBeforeLastDate = (int)ds.Tables["RulesTemplate"].Rows[0]["CurrentNumberOfBookingsBeforeLastDate"];

                DataTable userOptions = ds.Tables["UserOptions"];

                if (userOptions != null)
                {
                    foreach (DataRow dr in userOptions.Rows)
                    {
                        _userOptions.Add(dr[0].ToString(), dr[1].ToString());
                    }
                }

                // No bookings on the reservation means nothing came from the session, so the
                // bookings are filled from RelatedBookings. A single row with CanEditBooking false
                // makes the whole page read-only through allowEdit.
                if (res.Bookings.Count == 0)
                {
                    //this is usually a new edit (not an error after a first request was made) -
                    // update the session data with the data we have in the database.

                    res.Id = Utilities.GetInt(ds.Tables["ReservationDetails"].Rows[0]["ReservationId"]);

                    foreach (DataRow dr in ds.Tables["RelatedBookings"].Rows)
                    {
                        RoomRequestBooking relatedBooking = new RoomRequestBooking();
                        relatedBooking.Load(dr);
                        // The room loaded from the database is also kept as OriginalRoomId on each
                        // booking.
                        relatedBooking.OriginalRoomId = Utilities.GetInt(dr["RoomId"]);
                        res.Bookings.Add(relatedBooking);

                        if (!Utilities.GetBool(dr["CanEditBooking"]))
                        {
                            allowEdit = false;
                        }
                    }
                }
                else
                {
                    //update the room info from the session with the room info from the DB
                    foreach (DataRow dr in ds.Tables["BookRooms"].Rows)
                    {
                        // When the session already has bookings, each BookRooms row replaces the
                        // Room object of the session booking with that room id. An override
                        // description that the user typed is carried over onto the fresh room.
                        var ctxRoom = res.Bookings.GetByRoomId(Utilities.GetInt(dr["RoomId"])).Room;
                        var dbRoom = new Obbevo.Ems.Web.Sites.VirtualEms.Facilities.Room();
                        dbRoom.Load(dr);
                        if (ctxRoom.IsOverrideDescription)
                        {
                            dbRoom.OverrideDescription = ctxRoom.OverrideDescription;
                        }
                        res.Bookings.GetByRoomId(Utilities.GetInt(dr["RoomId"])).Room = dbRoom;
                    }
                }

                // This must run after the bookings are filled, because PageOptions serializes
                // their id and room pairs and their IsHost flags.
                SetPropertiesFromDataSet(ds, res, allowEdit);

                // ChangeKey and ItemId identify the linked calendar item; an empty ChangeKey makes
                // both this method and save skip every calendar step.
                res.ChangeKey = ds.Tables["ReservationDetails"].Rows[0]["ChangeKey"].ToString();
                res.ItemId = ds.Tables["ReservationDetails"].Rows[0]["ItemId"].ToString();
                var allowAddBooking = Utilities.GetInt(ds.Tables["ReservationDetails"].Rows[0]["AllowAddBooking"]);
                var EventNameMaxLength = Utilities.GetInt(ds.Tables["ReservationDetails"].Rows[0]["EventNameMaxLength"]);

                // Get template
                MakeReservationProcessTemplate template = new MakeReservationProcessTemplate();
                // The loaded template is kept on the reservation; its ConflictStatusId is used
                // when ConflictedRooms is built at the end.
                template.Load(ds.Tables["RulesTemplate"], ds.Tables["TemplateParameters"]);
                res.RulesTemplate = template;

                // Load current reservation
                DataRow dr1 = ds.Tables["CoreBookingDetails"].Rows[0];
                res.PamOriginalEventStart = Utilities.GetDate(dr1["TimeEventStart"]);
                res.PamOriginalEventEnd = Utilities.GetDate(dr1["TimeEventEnd"]);
                res.PamOriginalGmtStart = Utilities.GetDate(dr1["GMTStartTime"]);

                // When the original GMT start falls on the same calendar day as the earlier bound,
                // the bound is reset to DateTime.MinValue, whatever the times of day are.
                if(res.PamOriginalGmtStart.Date==Convert.ToDateTime(Session[PreviousBookingGmtDateTime]).Date)
                {
                    Session[PreviousBookingGmtDateTime] = DateTime.MinValue;
                }


                String eventName = dr1["EventName"].ToString();
                EventTypeId = (int)dr1["EventTypeId"];

                BreadcrumbText = eventName;
                BreadcrumbLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);

                //set the start and end times from the current booking for the js time controls
                var booking = res.Bookings.GetById(_bookingId);
                Page.ClientScript.RegisterHiddenField("ems_TimezoneId", dr1["TimezoneId"].ToString());
                //end set start and end times
                
                //build encrypted query string to the manage room request page.
                QSBuilder["BookingId"] = _bookingId.ToString();
                QSBuilder["ProcessTemplateId"] = _templateId.ToString();
                QSBuilder["ReservationId"] = _reservationId.ToString();
                QSBuilder["IsPamAdd"] = "1";
                string RoomRequestModifyUrl = QSBuilder.EncryptedString;

                // QSBuilder is cleared once its string has been taken, so later uses start without
                // BookingId or IsPamAdd.
                QSBuilder.Clear();
                //end query string for manage room request.

                // Load pam item
                PageStart = Utilities.GetDateTime(booking.TimeEventStart.Date, Utilities.GetLocalizedTime(booking.TimeEventStart.ToShortTimeString()));
                PageEnd = Utilities.GetDateTime(booking.TimeEventStart.Date, Utilities.GetLocalizedTime(booking.TimeEventEnd.ToShortTimeString()));

                if (ds.Tables.Contains("GmtTimes"))
                {
                    DataRow drGmtTimes = ds.Tables["GmtTimes"].Rows[0];
                    Session[OffsetFromGmt] = Utilities.GetInt(drGmtTimes["OffsetToLocal"]);
                }


                // A change key means a calendar item exists, so its subject, body and attendees
                // are read from PamService. Any failure is logged and the user is sent to the
                // error page.
                if (!String.IsNullOrEmpty(res.ChangeKey))
                {
                    try
                    {
                        // The GMT start read from the booking is passed to GetCalendarItem under
                        // this name.
                        DateTime animatedStartTime = Utilities.GetDate(dr1["GMTStartTime"]);

                        DataSet ds1 = PamService.GetCalendarItem(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(WebUser.EmailAddress), WebUser.CalendarPathText, res.ItemId, res.ChangeKey, animatedStartTime);

                        PamSubject = ds1.Tables["CalendarDetails"].Rows[0]["Subject"].ToString();
                        PamMessage = ds1.Tables["CalendarDetails"].Rows[0]["Body"].ToString();
                        res.PamOriginalBody = ds1.Tables["CalendarDetails"].Rows[0]["Body"].ToString();
                        res.PamOriginalSubject = ds1.Tables["CalendarDetails"].Rows[0]["Subject"].ToString();


                        // Attendees come from the calendar only when the session had no
                        // reservation; otherwise the attendee lists already in the session are
                        // kept. Each list gets its own PamAttendee instances.
                        if (!hadReservationInSession && ds1.Tables["Attendees"] != null && ds1.Tables["Attendees"].Rows.Count > 0)
                        {
                            foreach (DataRow dr in ds1.Tables["Attendees"].Rows)
                            {
                                res.Attendees.Add(new PamAttendee(dr["DisplayName"].ToString(), dr["Email"].ToString(), Utilities.GetBool(dr["IsDistributionList"]), true, dr["ResponseType"].ToString()));
                                res.OriginalAttendees.Add(new PamAttendee(dr["DisplayName"].ToString(), dr["Email"].ToString(), Utilities.GetBool(dr["IsDistributionList"]), true, dr["ResponseType"].ToString()));
                            }
                        }

                        // These are serialized before the merge below, so the client sees only the
                        // current list. For example, original A and B with current A gives JSON
                        // [A], while res.Attendees on the server becomes A and B.
                        Attendees = JsonConvert.SerializeObject(res.Attendees);
                        OriginalAttendees = JsonConvert.SerializeObject(res.OriginalAttendees);

                        //when the status is pam decline we want to use the original attendees to notify the person that declined. This person's status in the UI is set to tentative
                        foreach (PamAttendee attendee in res.OriginalAttendees)
                        {
                            if (!res.Attendees.ContainsEmail(attendee.Email))
                            {
                                res.Attendees.Add(attendee);
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        ExceptionPrep.LogError(ex, "Getting Calendar Item on PamManageBookings.aspx");
                        sendToError("CouldNotFindCalendarItem");
                        return;
                    }

                    // Each branch registers under the same script keys, so only one value of each
                    // flag reaches the page.
                    if (EmsParameters.PamProvider == PamProviders.NoProvider)
                    {
                        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "suppress_pam_options", "var Ems_SuppressAttendeeOptions = true;", true);
                    }
                    else
                    {
                        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "suppress_pam_options", "var Ems_SuppressAttendeeOptions = false;", true);
                    }

                    Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "no_pam", "var Ems_isPam = true;", true);
                    // The session copy is stored only after all the calendar details above have
                    // been applied to it.
                    Session[resSessionKey] = res;
                }
                else
                {
                    Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "suppress_pam_options", "var Ems_SuppressAttendeeOptions = true;", true);
                    Attendees = "[]";
                    OriginalAttendees = "[]";
                    Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "no_pam", "var Ems_isPam = false;", true);
                    // When there is no calendar item, the attendee lists are sent as empty JSON
                    // arrays and the reservation is still stored for the callbacks.
                    Session[resSessionKey] = res;
                }


                // Load data
                var newBookings = res.Bookings.Where(bk => bk.Id == 0).ToList();
                BuildBookGridData(ds, PageStart.Date, newBookings);

                // Json.NET writes a DataTable as an array of row objects keyed by column name.
                cancelReasonData = JsonConvert.SerializeObject(ds.Tables["CancelReasons"]);

                if (res.Bookings.Count > 0)
                {
                    // These are the room ids of bookings whose status equals the template's
                    // conflict status and that are not marked IgnoreConflict. With no bookings,
                    // ConflictedRooms stays null.
                    ConflictedRooms = JsonConvert.SerializeObject(res.Bookings.Where(bk => !((RoomRequestBooking)bk).IgnoreConflict && ((RoomRequestBooking)bk).StatusId == res.RulesTemplate.ConflictStatusId).Select(c => c.RoomId).ToList());
                }
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The page's callbacks on the meeting's locations kept on the session reservation: getBook, the book grid of Date
        /// (yyyy-MM-dd); save, the event's name, type and times (Date, StartTime and EndTime as HH:mm, local to the
        /// booking's building) with the locations, less those Cancelled names ([{RoomId, ReasonId, Notes}] as JSON),
        /// then the calendar item changed to match (PamSubject, PamMessage, the rooms as its location, the times, the
        /// attendees, notified all when SendToAll) or cancelled when no location is left, its new change key kept;
        /// answers the reservation summary's link.
        /// </summary>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            base.RaiseCallbackEvent(eventArgument);

            if (ProcessCallback)
            {
                try
                {
                    // A missing session reservation means the session timed out, and the callback
                    // answers only with an error.
                    if (activeReservation == null)
                    {
                        _callbackResult = ErrorJsonString(Resources.Messages.SessionTimedOut);
                        return;
                    }

                    // A router value other than getBook or save leaves _callbackResult untouched.
                    // Any exception, including a date that fails to parse, becomes the result
                    // through HandleCallbackError.
                    switch (_callbackParameters["router"].ToString())
                    {
                        case "getBook":
                            DateTime day = DateTime.ParseExact(callbackValue("Date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                            BuildBookGridData(ReservationsDatabase.PamManageBookingsBookCallback(_reservationId, _bookingId, _templateId, day, activeReservation.Bookings.ToPamEditXml()),
                                day, activeReservation.Bookings.Where(bk => bk.Id == 0).ToList());
                            // Both parts are already JSON, so they are joined as raw text into one
                            // object rather than serialized again.
                            _callbackResult = "{\"BookGridModel\":" + BookGridModel + ",\"BookGridBookings\":" + BookGridBookings + "}";
                            break;
                        case "save":
                            save();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }

        private string callbackValue(string key)
        {
            // A missing key or a null value gives an empty string, so ParseExact on an absent Date
            // or time throws, and the error is reported by RaiseCallbackEvent.
            return _callbackParameters.ContainsKey(key) && _callbackParameters[key] != null ? _callbackParameters[key].ToString() : string.Empty;
        }

        /// <summary>
        /// The order matters: cancellations are first applied to the session reservation, then the
        /// database save runs, the session is cleared only after success, and the calendar item is
        /// changed last.
        /// </summary>
        private void save()
        {
            Reservation res = activeReservation;
            // An empty Cancelled value is read as an empty list. Each entry needs RoomId, ReasonId
            // and Notes keys, and a room with no matching booking is skipped.
            foreach (Dictionary<string, string> cancel in JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(callbackValue("Cancelled") == string.Empty ? "[]" : callbackValue("Cancelled")))
            {
                RoomRequestBooking booking = res.Bookings.GetByRoomId(Utilities.GetInt(cancel["RoomId"]));
                if (booking == null)
                    continue;
                // An unsaved booking has nothing in the database to cancel, so it is simply
                // removed from the reservation.
                if (booking.Id == 0)
                {
                    res.Bookings.Remove(booking);
                    continue;
                }
                // A location taken off keeps its booking id and is written as cancelled (room -1) with its reason.
                booking.CancelReasonId = Utilities.GetInt(cancel["ReasonId"], 0);
                booking.CancelReasonNotes = cancel["Notes"];
                booking.Room.Id = -1;
            }

            DateTime day = DateTime.ParseExact(callbackValue("Date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Times are parsed as two-digit hours and minutes and added to the day, so a StartTime
            // of 09:30 gives the day plus 9 hours and 30 minutes.
            DateTime start = day.Add(TimeSpan.ParseExact(callbackValue("StartTime"), "hh\\:mm", CultureInfo.InvariantCulture));
            DateTime end = day.Add(TimeSpan.ParseExact(callbackValue("EndTime"), "hh\\:mm", CultureInfo.InvariantCulture));
            // The same booking collection is passed twice, once as the save XML and once as the
            // cancel XML, and the result returns the GMT times that the calendar update uses.
            SavePamManageBookingsResult result = ReservationsDatabase.PamManageBookingsSave(_reservationId, callbackValue("EventName").Trim(), gcbp("EventTypeId"), start, end,
                _bookingId, res.Bookings.ToPamManageBookingsSaveXml(), _templateId, res.Bookings.ToPamManageBookingsCancelXml(), WebUser);
            // On failure the session reservation is kept, so the user can try the save again.
            if (!result.Success)
            {
                _callbackResult = ErrorJsonString(Resources.Messages.PamManageBookingsErrorSaving);
                return;
            }
            // The session is cleared before the calendar step, so a calendar failure leaves the
            // database saved and the session empty.
            Session[resSessionKey] = null;

            if (!String.IsNullOrEmpty(res.ChangeKey))
            {
                // This is computed outside the try block so the catch can choose between the
                // cancel message and the update message.
                bool allCancelled = res.Bookings.AllBookingsCancelled;
                try
                {
                    if (allCancelled)
                    {
                        PamService.CancelCalendarItem(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(WebUser.EmailAddress), WebUser.CalendarPathText, res.ItemId, res.ChangeKey);
                    }
                    else
                    {
                        res.Attendees.WebUser = WebUser;
                        // This must run before UpdateCalendarItem, which reads res.LocationForPam
                        // with the room names joined by commas.
                        res.FullLocationForPam(",", true);
                        DataTable item = PamService.UpdateCalendarItem(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(WebUser.EmailAddress), WebUser.CalendarPathText,
                            res.ItemId, res.ChangeKey, callbackValue("PamSubject"), callbackValue("PamMessage"), res.LocationForPam, result.GmtStart, result.GmtEnd,
                            new EmsTimeZone(start, gcbp("TimeZoneId")).TimeZoneId, res.Attendees.EmailsToInvite, Utilities.GetBool(callbackValue("SendToAll")));
                        // The update hands back a new item id and change key, which are stored so
                        // that the next edit uses the current change key.
                        ReservationsDatabase.AddPamIdsToReservation(_reservationId, item.Rows[0]["ItemId"].ToString(), item.Rows[0]["ChangeKey"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionPrep.LogError(ex, "Changing the calendar item on PamManageBookings.aspx");
                    _callbackResult = ErrorJsonString(allCancelled ? Resources.Messages.PamManageBookingsCalendaringCancelError : Resources.Messages.PamManageBookingsCalendaringUpdateError);
                    return;
                }
            }

            QSBuilder["ReservationId"] = _reservationId.ToString();
            // A successful save answers with a JSON object whose url is the encrypted
            // ReservationSummary.aspx link for this reservation.
            _callbackResult = JsonConvert.SerializeObject(new { url = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString) });
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Builds the PageOptions JSON for the client. It has two RoomRequest.aspx links: an add
        /// link carrying BookingId and IsPamAdd, given only when AllowAddBooking equals 1 and empty
        /// otherwise, and a modify link carrying IsPamEdit. ReadOnly is the inverse of
        /// allBookingsAllowEdit.
        /// </summary>
        private void SetPropertiesFromDataSet(DataSet ds, Reservation reservation, bool allBookingsAllowEdit)
        {
            #region Build encrypted query strings for pageOptions

            //build encrypted query string to the manage room request page.
            SecureQueryString rrPageQS = new SecureQueryString();
            rrPageQS["BookingId"] = _bookingId.ToString();
            rrPageQS["ProcessTemplateId"] = _templateId.ToString();
            rrPageQS["ReservationId"] = _reservationId.ToString();
            rrPageQS["IsPamAdd"] = "1";

            var allowAddBooking = Utilities.GetInt(ds.Tables["ReservationDetails"].Rows[0]["AllowAddBooking"]) == 1;
            string RoomRequestAddUrl = allowAddBooking ? Obbevo.Web.Core.Utilities.BuildVirtualPath("RoomRequest.aspx?" + rrPageQS.EncryptedString) : string.Empty;

            var EventNameMaxLength = Utilities.GetInt(ds.Tables["ReservationDetails"].Rows[0]["EventNameMaxLength"]);

            // The builder is cleared so the modify link does not carry BookingId or IsPamAdd.
            rrPageQS.Clear();

            //build encrypted query string to the manage room request page.
            rrPageQS["ProcessTemplateId"] = _templateId.ToString();
            rrPageQS["ReservationId"] = _reservationId.ToString();
            rrPageQS["IsPamEdit"] = "1";

            string RoomRequestModifyUrl = Obbevo.Web.Core.Utilities.BuildVirtualPath("RoomRequest.aspx?" + rrPageQS.EncryptedString);
            //end query string

            #endregion

            var bookingIdRoomIds = reservation.Bookings.Select(b => new { b.Id, b.RoomId });

            PageOptions = JsonConvert.SerializeObject(new
            {
                AllowAdd = allowAddBooking,
                RoomRequestAddUrl = RoomRequestAddUrl,
                EventNameMaxLength = EventNameMaxLength,
                ReadOnly = !allBookingsAllowEdit,
                RoomRequestModifyUrl = RoomRequestModifyUrl,
                BookingIdRoomIds = bookingIdRoomIds,
                RemainingReasonProcessTemplate = Utilities.GetBool(ds.Tables["ReservationDetails"].Rows[0]["RequireCancelReason"]),
                BookingOwner = reservation.Bookings.Any(b => b.IsHost), // this is to fix a bug that if someone outside of the pending booking owned the booking it would not show as editable.
                ShowSetupAndTear = EmsParameters.BookShowSetupTearDown
            });
        }

        private string getDefault(string key, string defaultValue)
        {
            // Returns the stored user option for the key, or defaultValue when OnLoad loaded no
            // such option.
            if (_userOptions.ContainsKey(key))
            {
                return _userOptions[key];
            }
            return defaultValue;
        }
        
        private void sendToError(string errorCode)
        {
            Obbevo.Web.Core.Utilities.RedirectToExpectedError(errorCode);
        }

        /// <summary>
        /// Both OnLoad and the getBook callback call this, and it sets BookGridModel,
        /// AvailableBuildingsTimeZones and BookGridBookings. Each dataset it receives must contain
        /// the BookBuildings, BookRooms, BuildingHours, AvailableBuildings and RelatedBookings
        /// tables.
        /// </summary>
        private void BuildBookGridData(DataSet ds, DateTime date, IList<Obbevo.Ems.Reservations.Booking> newBookings)
        {

            var buildingList = new EventGridModel()
            {
                CanBook = WebUser.UserId > 0
            };

            buildingList.Buildings = ServerApi.LoadEventGridModelBuildings(ds.Tables["BookBuildings"], ds.Tables["BookRooms"], ds.Tables["BuildingHours"], string.Empty, false);
            
            // Only the buildings are written here; the available buildings are serialized on their
            // own below.
            BookGridModel = JsonConvert.SerializeObject(buildingList.Buildings);

            // Each available building gets an empty room list, and Field<int> throws if the
            // BuildingId, TimeZoneId or OffsetMinutes column is null.
            buildingList.AvailableBuildings = ds.Tables["AvailableBuildings"].AsEnumerable()
                                                                                    .Select(b => new EventGridBuildingModel()
                                                                                    {
                                                                                        Id = b.Field<int>("BuildingId"),
                                                                                        Code = b.Field<string>("BuildingCode"),
                                                                                        Description = b.Field<string>("BuildingDescription"),
                                                                                        TimeZoneId = b.Field<int>("TimeZoneId"),
                                                                                        TimeZone = b.Field<string>("TimeZone"),
                                                                                        OffsetMinutes = b.Field<int>("OffsetMinutes"),
                                                                                        Rooms = new List<EventGridRoomModel>()
                                                                                    });


            AvailableBuildingsTimeZones = JsonConvert.SerializeObject(buildingList.AvailableBuildings);

            //find the host flag in the related bookings to add into the grid

            var bookGridBookings = ServerApi.GetPamBookGridBookings(ds, date, newBookings);


            // For each related booking flagged IsHost, the grid booking with the same id is marked
            // as host; rows with no matching grid booking are ignored.
            foreach (DataRow reservationRow in ds.Tables["RelatedBookings"].Rows)
            {

                if ((bool)reservationRow["IsHost"])
                {
                    var matchingBooking = bookGridBookings.FirstOrDefault(b => b.Id == (int)reservationRow["Id"]);

                    if (matchingBooking != null)
                    {
                        matchingBooking.IsHost = true;
                    }
                }
            }

            // The bookings are serialized together with the BuildingHours table that the grid was
            // built from.
            BookGridBookings = ServerApi.SerializeBookings(bookGridBookings, ds.Tables["BuildingHours"]);
        }
        #endregion
    }
}
