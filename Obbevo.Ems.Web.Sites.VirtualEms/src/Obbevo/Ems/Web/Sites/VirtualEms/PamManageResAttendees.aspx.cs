/*
 * Loads the attendees of a reservation's calendar meeting and lets the user change them through
 * page callbacks. The first, non-postback load reads the encrypted query string, checks access
 * through one database row, fetches the calendar item and builds a Reservation that holds only the
 * meeting ids, the original GMT start and the attendee lists. It stores that Reservation in the
 * session and sends the attendees and PageOptions to the client as JSON. Each callback then works
 * on that same session Reservation: getPamBook draws the availability book for a day, save sends
 * the invite list to the calendar and keeps the new change key, and any other router goes to the
 * shared attendee callback handler. If the session no longer holds the Reservation, callbacks
 * answer with a session timeout error.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Obbevo.Data;
using Obbevo.ExceptionHandling;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Newtonsoft.Json;
using Obbevo.Web.Controls;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class PamManageResAttendees : BasePage, ICallbackEventHandler, IRegisterHolidays
    {
        
        #region Member Variables
        private int _reservationId = -1;
        private int _bookingId = -1;
        private int _templateId;
        protected HelpButton VEMSManageAttendeesHelp;
        protected Controls_PamBook AttendeeBook;

        /// <summary>
        /// The signed-in user's time zone, where -1 means none is set and the server time zone is
        /// used instead; the book callbacks and PageOptions both take this value.
        /// </summary>
        private int timezoneId
        {
            get
            {
                return ((WebUser.TimeZoneId == -1)
                            ? EmsParameters.ServerTimezone
                            : WebUser.TimeZoneId);

            }
        }

        /// <summary>
        /// The key has the same format as the one PamManageBookings uses, so both pages read and
        /// write the same session slot for a given template.
        /// </summary>
        protected string resSessionKey
        {
            get
            {
                return "Reservation" + _templateId.ToString();
            }
        }

        #endregion

        public string PageOptions { get; set; }
        public string Attendees { get; set; }
        public string OriginalAttendees { get; set; }
        public string PAMServiceError { get; set; }
        public BaseMasterPage Master
        {
            get
            {
                return (BaseMasterPage)this.Page.Master;
            }

        }
        #region Events
        protected void Page_Load(object sender, EventArgs e)
        {
            if (DidSessionTimeout())
            {
                return;
            }

            // Get querystring values
            NameValueCollection qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;

            BasePage.GetItemFromQueryString(ref _templateId, "ProcessTemplateId", qs, true);
            BasePage.GetItemFromQueryString(ref _reservationId, "ReservationId", qs, true);
            var redirectFromRR = 0; //from the RR page indicate the session should be cleared so it works correctly on the 2nd call to the RR page
            BasePage.GetItemFromQueryString(ref redirectFromRR, "rr", qs, false);

            if (!Page.IsPostBack)
            {
                if (redirectFromRR == 1)
                {
                    //reset session here
                    Session[resSessionKey] = null;
                }

                Master.SetDefaultHelpParentValues("VemsManageAttendeesHelp", ParentTypes.WebTemplate, _templateId);

                //set encrypted querystring
                QSBuilder["ReservationId"] = _reservationId.ToString();

                // Validate access 
                DataTable EmailDT = ReservationsDatabase.PamManageResAttendeesLoadData(_reservationId);

                // No row means the user may not see this reservation, so the page redirects before
                // any calendar call.
                if (EmailDT.Rows.Count == 0)
                {
                    Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoAccessToItem");
                    return;
                }

                VEMSManageAttendeesHelp.ParentId = _templateId;
                // The Reservation gets no bookings; ItemId, ChangeKey, PamOriginalGmtStart and the
                // attendee lists are the only values the callbacks below read from it.
                Reservation res = new Reservation();
                try
                {
                    res.ItemId = EmailDT.Rows[0]["ItemId"].ToString();
                    res.ChangeKey = EmailDT.Rows[0]["ChangeKey"].ToString();
                    // Kept on the Reservation because getPamBook later turns this GMT start into
                    // the meeting's local day.
                    res.PamOriginalGmtStart = Utilities.GetDate(EmailDT.Rows[0]["GmtStart"]);
                    
                    // Only the Exchange Web Service provider receives the start time; other
                    // providers get DateTime.MinValue and find the item by id and change key
                    // alone.
                    DataSet ds = PamService.GetCalendarItem(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(WebUser.EmailAddress), WebUser.CalendarPathText, res.ItemId, res.ChangeKey, EmsParameters.PamProvider == PamProviders.Exchange2007Provider ? res.PamOriginalGmtStart : DateTime.MinValue);

                    if (ds.Tables["Attendees"] != null && ds.Tables["Attendees"].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables["Attendees"].Rows)
                        {
                            var newAttendee = new PamAttendee(dr["DisplayName"].ToString(), dr["Email"].ToString(), Utilities.GetBool(dr["IsDistributionList"]), true, dr["ResponseType"].ToString());
                            // Case-insensitive email match marks the signed-in user as the meeting
                            // owner.
                            if (newAttendee.Email.ToLower() == this.WebUser.EmailAddress.ToLower())
                            {
                                newAttendee.IsOwner = true;
                            }                            
                            res.Attendees.Add(newAttendee);
                            // The same object goes into both lists, so changing an attendee in one
                            // also changes it in the other.
                            res.OriginalAttendees.Add(newAttendee);
                        }

                    }
                }
                catch (Exception ex)
                {
                    ExceptionPrep.LogError(ex, "Getting Calendar Item on PamManageBookings.aspx");
                    Obbevo.Web.Core.Utilities.RedirectToExpectedError("CouldNotFindCalendarItem");
                    return;
                }

                // The new Reservation always replaces any cached one, so leftover booking edits
                // under this template key are discarded.
                Session[resSessionKey] = res;
                // The client receives the same book start time that getPamBook adds to the chosen
                // day.
                Page.ClientScript.RegisterHiddenField("ems_onTime", EmsParameters.BookStartTime.ToString());
                Attendees = JsonConvert.SerializeObject(res.Attendees);
                OriginalAttendees = JsonConvert.SerializeObject(res.OriginalAttendees);


                // Serialized once on first load; postbacks and callbacks do not rebuild it.
                PageOptions = JsonConvert.SerializeObject(new
                {
                    ReservationId = _reservationId,
                    BookingId = _bookingId,
                    TemplateId = _templateId,
                    TimeZoneId = timezoneId,
                    PamProvider = EmsParameters.PamProvider != PamProviders.ExchangeOffice365, // COn API does not allow to see/decline/accepts attendees of meeting
                    Reservation = new
                                {
                                    EventName = EmailDT.Rows[0]["EventName"].ToString(),
                                    BreadCrumbLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString)
                                }
                                
                });

            }
        }

       
        #endregion

        #region Callbacks

        /// <summary>
        /// The page's callbacks on the attendees of the session reservation: the invitation callbacks (PamAttendeeCallbacks),
        /// a change answering the attendees; getPamBook, the attendee book of the meeting's day moved by Days, from the book's
        /// start time moved by Hours; save, the attendees sent to the calendar item (those added or taken off notified), its
        /// new change key kept, answering the page's message.
        /// </summary>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            base.RaiseCallbackEvent(eventArgument);

            if (ProcessCallback)
            {
                try
                {
                    // The "as" cast gives null both when the session slot is empty and when it
                    // holds another type, and either case is answered as a session timeout.
                    var res = Session[resSessionKey] as Reservation;
                    if (res == null)
                    {
                        _callbackResult = ErrorJsonString(Resources.Messages.SessionTimedOut);
                        return;
                    }
                    // Set before the router is chosen, because both getPamBook and the default
                    // handler pass AttendeeBook on.
                    AttendeeBook.TemplateId = _templateId;
                    switch (_callbackParameters["router"].ToString())
                    {
                        case "getPamBook":
                            var tz = new EmsTimeZone(res.PamOriginalGmtStart, timezoneId);
                            // Subtracting Bias minutes from the GMT start gives the local time
                            // before Date drops the clock. For example, with a Bias of 300, a GMT
                            // start at 02:00 becomes 21:00 on the previous day, so that previous
                            // day is the base; Days=1 then moves to the next day. A missing or
                            // non-numeric Days gives 0.
                            DateTime day = res.PamOriginalGmtStart.AddMinutes(-tz.Bias).Date.AddDays(Utilities.GetInt(_callbackParameters["Days"], 0));
                            // The book starts at the chosen day plus BookStartTime, moved by
                            // Hours. For example, with a BookStartTime of 07:00 and Hours=2 the
                            // book starts at 09:00, and with Hours=-1 it starts at 06:00.
                            string book = AttendeeBook.BuildBookCallback(day.Add(EmsParameters.BookStartTime).AddHours(Utilities.GetInt(_callbackParameters["Hours"], 0)), timezoneId);
                            // PamConfigOk is read after the book is built; when it is false the
                            // built book is thrown away and only the error is returned.
                            _callbackResult = AttendeeBook.PamConfigOk ? book : ErrorJsonString(Resources.Errors.PamBookProblem);
                            break;
                        case "save":
                            // Attendees gets the current user before EmailsToInvite is read in the
                            // update call below.
                            res.Attendees.WebUser = WebUser;
                            try
                            {
                                // The attendee list is the only value sent here; subject, body,
                                // location and time zone go as null and both times as
                                // DateTime.MinValue. The final false is the same send-to-all flag
                                // that PamManageBookings takes from its SendToAll value.
                                DataTable item = PamService.UpdateCalendarItem(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(WebUser.EmailAddress),
                                    WebUser.CalendarPathText, res.ItemId, res.ChangeKey, null, null, null, DateTime.MinValue, DateTime.MinValue, null, res.Attendees.EmailsToInvite, false);
                                // The new change key is written both to the session Reservation
                                // and to the database, so a second save in the same session sends
                                // the current key. ItemId is stored again unchanged.
                                res.ChangeKey = item.Rows[0]["ChangeKey"].ToString();
                                ReservationsDatabase.AddPamIdsToReservation(_reservationId, res.ItemId, res.ChangeKey);
                            }
                            catch (Exception ex)
                            {
                                ExceptionPrep.LogError(ex, "Updating the calendar item on PamManageResAttendees.aspx");
                                // On failure the session Reservation keeps its old change key and
                                // the error is returned in place of the success message.
                                _callbackResult = ErrorJsonString(Resources.Messages.PamManageResAttendeesError);
                                return;
                            }
                            _callbackResult = JsonConvert.SerializeObject(new { saved = Resources.Messages.PamManageResAttendeesSuccess });
                            break;
                        default:
                            // Every router other than getPamBook and save goes to the shared
                            // invitation handler. An answer of "{}" means that handler built no
                            // reply, so the page answers with the attendees whose
                            // SendToFreebusyCall is set.
                            _callbackResult = Infrastructure.PamAttendeeCallbacks.Answer(this, AttendeeBook, res.Attendees, _callbackParameters, timezoneId);
                            if (_callbackResult == "{}")
                            {
                                _callbackResult = JsonConvert.SerializeObject(new { attendees = res.Attendees.Where(a => a.SendToFreebusyCall) });
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers errors outside the save call's own try, such as a missing
                    // router parameter or a failure while building the book.
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }

        #endregion
    }
}
