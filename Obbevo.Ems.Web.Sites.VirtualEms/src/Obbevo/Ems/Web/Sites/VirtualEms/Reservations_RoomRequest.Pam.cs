namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
    using Obbevo.ExceptionHandling;
    using Resources;
    using System;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Web;

    /// <summary>
    /// The room request's invitations, on templates that allow them: the attendees of the session reservation (found on
    /// the calendar service, a distribution list opened into its members, taken off) with their free/busy in the attendee
    /// book, and the meeting the save makes on the calendar service (its message, how it shows the time, its reminder and
    /// the attachment PamUploadAttachment.aspx keeps), whose ids the reservation keeps. Adding or changing a location of a
    /// meeting (IsPamAdd, IsPamEdit) works on the reservation PamManageBookings keeps and goes back there to save.
    /// </summary>
    public partial class Reservations_RoomRequest
    {
        protected Controls_PamBook AttendeeBook;
        private DataTable _pamItem;

        public bool IsPamLocation
        {
            get { return PageMode == PageMode.AddPamLocation || PageMode == PageMode.EditPamLocation; }
        }

        /// <summary>
        /// The invitation callbacks (PamAttendeeCallbacks), and getPamBook: the attendee book of Date from the book's start
        /// time moved by Hours, the requested time (StartTime, EndTime) marked, in TimeZoneId.
        /// </summary>
        private void pamCallback(string router)
        {
            AttendeeBook.TemplateId = _templateId;
            if (router != "getPamBook")
            {
                _callbackResult = PamAttendeeCallbacks.Answer(this, AttendeeBook, activeReservation.Attendees, _callbackParameters, gcbp("TimeZoneId"));
                return;
            }
            DateTime day = DateTime.ParseExact(callbackValue("Date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (callbackValue("StartTime").Length > 0 && callbackValue("EndTime").Length > 0)
            {
                AttendeeBook.RequestingStart = day.Add(callbackTime("StartTime"));
                AttendeeBook.RequestingEnd = day.Add(callbackTime("EndTime"));
            }
            string book = AttendeeBook.BuildBookCallback(day.Add(EmsParameters.BookStartTime).AddHours(Obbevo.Core.Utilities.GetInt(callbackValue("Hours"), 0)), gcbp("TimeZoneId"));
            _callbackResult = AttendeeBook.PamConfigOk ? book : ErrorJsonString(Errors.PamBookProblem);
        }

        /// <summary>
        /// On a template with invitations, makes the meeting on the calendar service before the reservation is saved: the
        /// event's name as its subject, the message (PamMessage), the rooms as its location, the first booking's event times
        /// in GMT with the recurrence, the attendees, how it shows the time (PamShowTimeAs), its reminder (PamReminder) and
        /// the attachment. False when the service can't make it (nothing is saved then).
        /// </summary>
        private bool createPamMeeting(Reservations.Reservation reservation)
        {
            _pamItem = null;
            if (!reservation.RulesTemplate.AllowInvitations)
                return true;
            try
            {
                var first = reservation.Bookings.OrderBy(b => b.GmtStart).First();
                reservation.Attendees.WebUser = WebUser;
                reservation.FullLocationForPam(",", true);
                _pamItem = PamService.CreateMeetingAndSendInvitations(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(WebUser.EmailAddress),
                    WebUser.CalendarPathText, reservation.EventName, callbackValue("PamMessage"), reservation.LocationForPam,
                    first.GmtStart.Add(first.TimeEventStart - first.TimeBookingStart), first.GmtEnd.Add(first.TimeEventEnd - first.TimeBookingEnd),
                    new EmsTimeZone(first.TimeEventStart, reservation.TimezoneId).TimeZoneId,
                    reservation.PamRecurrenceType == null ? string.Empty : reservation.PamRecurrenceType.RecurrenceRule, reservation.Attendees.EmailsToInvite,
                    callbackValue("PamShowTimeAs"), Obbevo.Core.Utilities.GetInt(callbackValue("PamReminder"), -1),
                    reservation.AttachmentName, reservation.AttachmentContentType, reservation.AttachmentAsBase64String);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionPrep.LogError(ex, "Creating the calendar item on RoomRequest.aspx");
                return false;
            }
        }

        /// <summary>
        /// The saved reservation keeps the ids of the meeting createPamMeeting made.
        /// </summary>
        private void addPamIds(int reservationId)
        {
            if (_pamItem != null)
            {
                ReservationsDatabase.AddPamIdsToReservation(reservationId, _pamItem.Rows[0]["ItemId"].ToString(), _pamItem.Rows[0]["ChangeKey"].ToString());
            }
        }
    }
}
