/*
 * Collects the details entered for a reservation: the event name, type and comment, the group and
 * course, a first and second contact with two phones, labels and email each, billing reference and
 * PO number with flags for whether they show, and calendar, terms and invitation choices. It also
 * holds a time zone id plus the Pam subject, message, privacy, reminder, show-as value and
 * attendees.
 */
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using System.Collections.Generic;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class ReservationDetailsModel
    {
        public string EventName { get; set; }

        public int EventTypeId { get; set; }

        public string Comment { get; set; }

        public int GroupId { get; set; }

        public int FirstContactId { get; set; }

        /// <summary>
        /// These four labels hold the captions for each contact's two phone values, kept apart from
        /// the phone numbers themselves.
        /// </summary>
        public string FirstPhoneOneLabel { get; set; }

        public string FirstPhoneTwoLabel { get; set; }

        public string SecondPhoneOneLabel { get; set; }

        public string SecondPhoneTwoLabel { get; set; }

        public int CourseId { get; set; }

        public string FirstContactName { get; set; }

        public string FirstPhoneOne { get; set; }

        public string FirstPhoneTwo { get; set; }

        public string FirstEmail { get; set; }

        public int SecondContactId { get; set; }

        public string SecondContactName { get; set; }

        public string SecondContactPhoneOne { get; set; }

        public string SecondContactPhoneTwo { get; set; }

        public string SecondContactEmail { get; set; }

        public string BillingReference { get; set; }

        public string PoNumber { get; set; }

        public bool AddReservationToCalendar { get; set; }

        public bool TermsAndConditionsAccepted { get; set; }

        public bool BillingReferenceShowing { get; set; }

        public bool PONumberShowing { get; set; }

        public bool SendInvitation { get; set; }

        public int TimezoneId { get; set; }

        /// <summary>
        /// No constructor creates this list, so it stays null unless a caller assigns it.
        /// </summary>
        public List<PamAttendee> Attendees { get; set; }

        public string PamSubject { get; set; }

        public bool PamPrivate { get; set; }

        public int PamReminderMinutes { get; set; }

        public string PamShowTimeAs { get; set; }

        public string PamMessage { get; set; }
    }
}
