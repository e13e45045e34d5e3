/*
 * Edits one booking that has only service orders: its event name, type, attendance and times. The
 * first load reads the booking's data set, stores a Booking with its room, setup and change
 * counter in Session["Booking"], and serializes everything the script needs (template, event
 * types, service orders, summary link) into PageData. The save callback reads that session booking
 * back, so it must follow a first load in the same session. The room, setup type and counter come
 * from the session, while the other fields come from the script.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using System.Collections.Specialized;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Newtonsoft.Json;
using Booking = Obbevo.Ems.Web.Sites.VirtualEms.Reservations.Booking;
using Room = Obbevo.Ems.Facilities.Room;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class EditServiceOnlyBooking: BasePage, ICallbackEventHandler, IRegisterHolidays
    {
        /// <summary>
        /// Set only on the first load; callbacks use the copy in Session["Booking"] instead.
        /// </summary>
        private Booking _booking;
        private int _bookingId = -1;
        private int _reservationId = -1;
        private int _processTemplateId = -1;

        protected Obbevo.Web.Controls.HelpButton VEMSEditServiceOnlyBooking;

        public string PageData = "{}";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (DidSessionTimeout())
                return;
            
            if (!License.HasReserveLicense)
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoLicense");
                return;
            }

            NameValueCollection queryString = Obbevo.Web.Core.Utilities.DecryptedQueryString;
            // Read on every request, so the save callback uses the booking and reservation ids
            // from the same query string.
            GetItemFromQueryString(ref _bookingId, "BookingId", queryString, true);
            GetItemFromQueryString(ref _reservationId, "ReservationId", queryString, true);
            GetItemFromQueryString(ref _processTemplateId, "ProcessTemplateId", queryString, true);

            if (!Page.IsPostBack)
            {
                Master.SetDefaultHelpParentValues("VEMSEditServiceOnlyBooking", ParentTypes.All, _processTemplateId);

                var eventData = ReservationsDatabase.EditServiceOnlyBookingLoadData(_reservationId, _bookingId);

                // A missing or empty data set sends the user to the NoAccessToItem error instead
                // of building the page.
                if (eventData == null || eventData.Tables.Count == 0)
                {
                    Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoAccessToItem");
                    return;
                }

                VEMSEditServiceOnlyBooking.ParentId = _processTemplateId;

                //this is the first table for event details
                DataRow eventRow = eventData.Tables["EventDetails"].Rows[0];

                // The counter, room and setup type kept here are the values the save sends back.
                _booking = new Booking(_bookingId);
                _booking.ChangeCounter = Utilities.GetInt(eventRow["ChangeCounter"]);
                _booking.Room = new Room(Utilities.GetInt(eventRow["RoomId"]));
                _booking.SetupCount = Utilities.GetInt(eventRow["SetupCount"]);
                _booking.SetupTypeId = Utilities.GetInt(eventRow["SetupTypeId"]);
                Session["Booking"] = _booking;

                ServiceOrdersCollection soCollection = new ServiceOrdersCollection();
                // The service orders are loaded from the whole data set, not from a single table.
                soCollection.LoadCollectionFromTable(eventData);

                var templateData = SecurityDatabase.GetProcessTemplateData(_processTemplateId, WebUser);
                MakeReservationProcessTemplate template = new MakeReservationProcessTemplate();
                template.Load(templateData.Tables[0], templateData.Tables["Parameters"]);
                // The id must be in QSBuilder before SummaryUrl reads EncryptedString below.
                QSBuilder["ReservationId"] = _reservationId.ToString();

                // EventStart and EventStartDate carry the same value. Event types with an empty
                // description are dropped from the list.
                PageData = JsonConvert.SerializeObject(new
                {
                    Template = template,
                    EventName = eventRow["EventName"].ToString(),
                    EventTypeId = (int)eventRow["EventTypeId"],
                    SetupTypeId = (int)eventRow["SetupTypeId"],
                    SetupCount = (int)eventRow["SetupCount"],
                    EventTypes = eventData.Tables["EventTypes"].AsEnumerable().Where(et => !string.IsNullOrEmpty(et.Field<string>("Description"))).Select(et => new { Id = et.Field<int>("ID"), Description = et.Field<string>("Description") }),
                    EventStart = Utilities.GetDate(eventRow["TimeEventStart"]),
                    EventStartDate = Utilities.GetDate(eventRow["TimeEventStart"]),
                    EventEnd = Utilities.GetDate(eventRow["TimeEventEnd"]),
                    RoomDescription = eventRow["TempRoomDescription"].ToString(),
                    ServiceOrders = soCollection,
                    Title = eventRow["EventName"].ToString(),
                    SummaryUrl = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString),
                    ReservationId =_reservationId,
                    BookingId = _bookingId,
                    RoomId = _booking.Room.Id,
                    ChangeCounter = _booking.ChangeCounter
                });
            }
        }

        /// <summary>
        /// The page's callback save: the booking's event name and type, attendance and event times, saved on the room and
        /// setup read (Session["Booking"]) when nothing changed it since; answers the reservation summary's address, or
        /// the message of the violation.
        /// </summary>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            base.RaiseCallbackEvent(eventArgument);
            // Only the "save" router is handled; any other leaves _callbackResult as it was.
            if (ProcessCallback && _callbackParameters["router"].ToString() == "save")
            {
                var booking = (Booking)Session["Booking"];
                // Event name, setup count, start, end and event type come from the script. The
                // room id, setup type and change counter come from the booking stored at load.
                EditBookingResult result = ReservationsDatabase.EditBookingSave(_bookingId, _callbackParameters["eventName"].ToString(), Utilities.GetInt(_callbackParameters["setupCount"]),
                    booking.Room.Id, Utilities.GetDate(_callbackParameters["eventStart"]), Utilities.GetDate(_callbackParameters["eventEnd"]),
                    Utilities.GetInt(_callbackParameters["eventTypeId"]), booking.SetupTypeId, booking.ChangeCounter, WebUser);
                QSBuilder["ReservationId"] = _reservationId.ToString();
                // On success the script receives the summary URL to navigate to; otherwise it
                // receives the unsuccessful-update message.
                _callbackResult = result.Success
                    ? JsonConvert.SerializeObject(new { url = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString) })
                    : ErrorJsonString(Resources.Messages.EditBookingUpdateUnsuccessful);
            }
        }

        public Obbevo.Web.Core.BaseMasterPage Master { get { return (Obbevo.Web.Core.BaseMasterPage)base.Master; } }
}
}
