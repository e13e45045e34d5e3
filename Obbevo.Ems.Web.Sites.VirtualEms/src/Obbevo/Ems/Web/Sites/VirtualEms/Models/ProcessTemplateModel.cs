/*
 * Extends the basic template record (id, description, mode) with the settings that govern a
 * booking process. These cover status ids for requests, reservations, conflicts and cancellations,
 * limits on bookings, days and dates, cut-off rules for cancelling and for minimum notice, contact
 * requirements, default event values and counts of bookings already made. It is a plain property
 * bag, and nothing here checks that the values agree with one another.
 */
using System;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class ProcessTemplateModel : ProcessTemplateBaseModel
    {
        public string MenuText { get; set; }

        public int RequestStatusId { get; set; }

        public int ReserveStatusId { get; set; }

        public int ConflictStatusId { get; set; }

        public int CancelStatusId { get; set; }

        public int MaxBookings { get; set; }

        public int MaxDays { get; set; }

        public int AddWindow { get; set; }

        public DateTime MaxDate { get; set; }

        public bool UseMinDays { get; set; }

        public bool AllowAddGroups { get; set; }

        public bool AllowAddContacts { get; set; }

        public bool AllowAddTempContact { get; set; }

        public bool RequireContactEmail { get; set; }

        public bool RequireContactPhone { get; set; }

        public bool ShowAltContact { get; set; }

        /// <summary>
        /// The cancellation cut-off is kept as four separate values (a flag, a time, days and
        /// hours), and this class never combines them into one deadline.
        /// </summary>
        public bool CancelUseCutOff { get; set; }

        public DateTime CancelCutOffTime { get; set; }

        public int CancelCutOffDays { get; set; }

        public int CancelCutOffHours { get; set; }

        public bool MinUseCutOff { get; set; }

        public DateTime MinCutOffTime { get; set; }

        public int MinCutOffDays { get; set; }

        public int MinCutOffHours { get; set; }

        public bool AllowInvitations { get; set; }

        public string EventName { get; set; }

        public int EventTypeId { get; set; }

        /// <summary>
        /// StartTime and EndTime are nullable, so a template can leave them unset. MaxDate, MinDate
        /// and the cut-off times are plain DateTime and stay DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int BuildingId { get; set; }

        public int TimeZoneId { get; set; }

        public bool UseMaxDays { get; set; }

        public DateTime MinDate { get; set; }

        public string RequestStatus { get; set; }

        public string ReserveStatus { get; set; }

        public int ServicesPossible { get; set; }

        public bool CanSetDefaultContact { get; set; }

        public bool VideoConference { get; set; }

        public int FeatureID { get; set; }

        public int HostEventTypeID { get; set; }

        public bool NoEasyPass { get; set; }

        public int MaxNumberMinutes { get; set; }

        public string TermsAndConditions { get; set; }

        public int DefaultSetupTypeID { get; set; }

        /// <summary>
        /// These three counters are independent ints that default to zero; no comparison between
        /// allowed and current counts happens here.
        /// </summary>
        public int NumberOfAllowedBookingsPerDay { get; set; }

        public int NumberOfAllowedBookingsBeforeLastAllowedDate { get; set; }

        public int CurrentNumberOfBookingsBeforeLastDate { get; set; }
    }
}
