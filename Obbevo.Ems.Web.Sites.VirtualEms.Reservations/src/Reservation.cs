/*
 * Holds the state of one reservation while it is being built or edited: event details, primary and
 * alternate contact, billing and PO values, bookings, service orders, user-defined fields, an
 * attachment, and the item id, change key, original times, subject, body and attendees captured
 * for the Pam side. Most members are plain properties over fields with defaults, so a fresh
 * instance is usable without setup apart from ActiveRecurrence and RulesTemplate. The computed
 * members work from Bookings, ServiceOrders, Attendees and RulesTemplate. RulesTemplate must be
 * assigned before the billing and PO checks, which throw without it, and before ValidateForSave
 * gets past its first four checks. The Pam location text is cached and rebuilt only when empty or
 * when a refresh is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.UserDefinedFields;

using Obbevo.Providers.PlanAMeeting.Types;


namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations 
{
    /// <summary>
    /// Serializable means the whole object graph is serialized with the reservation, so every field
    /// type, including the collections, recurrence and attendee lists, must be serializable too,
    /// and so must any field type added later.
    /// </summary>
    [Serializable()]
	public class Reservation
    {
        private int _id = 0;
        private int _numberOfExistingBookings = 0;
        private string _eventName;
        private int _eventTypeId = 0;
        /// <summary>
        /// Created once and exposed only through a getter, so callers add and remove bookings on
        /// this same instance rather than replacing it.
        /// </summary>
        private BookingsCollection<RoomRequestBooking> _bookings = new BookingsCollection<RoomRequestBooking>();
        /// <summary>
        /// Stays null until assigned; RequestedDates dereferences it, so reading RequestedDates
        /// before a recurrence is set throws NullReferenceException.
        /// </summary>
        private Recurrence _activeRecurrence = null;
        private string _attachmentName;
        private string _attachmentContentType;
        private int _attachmentLength = 0;
        private string _attachmentAsBase64String;
        private MakeReservationProcessTemplate _rulesTemplate;
        private UserDefinedFieldsCollection _udfs = new UserDefinedFieldsCollection();
        private int _timezoneId = 0;
        private int _groupId = 0;
        private int _contactId = 0;
        private string _tempContact;
        private string _phone;
        private string _fax;
        private string _emailAddress;
        private int _altContactId = 0;
        private string _altTempContact;
        private string _altPhone;
        private string _altFax;
        private string _altEmailAddress;
        private string _billingReference;
        private string _poNumber;
        private int _commentTypeId = 0;
        private string _comment;
        /// <summary>
        /// Building and room default to -1, unlike the ids above, which default to 0.
        /// </summary>
        private int _buildingId = -1;
        private int _roomId = -1;
        private int _changeCounter = 0;
        private ServiceOrdersCollection _serviceOrders = new ServiceOrdersCollection();
        private string _tempRoomDescription;
        private string _groupName;
        private string _contactName;

        private int _setupCount = 0;
        private int _setupTypeId = 0;
        /// <summary>
        /// Returned by LocationForPam in place of the joined room list once that list exceeds 255
        /// characters.
        /// </summary>
        private string _multipleLabel = "Multiple";
        /// <summary>
        /// Cache for FullLocationForPam; once filled, changes to Bookings do not show until a call
        /// passes refresh as true.
        /// </summary>
        private string _fullLocationForPam;

        private string _itemId;
        private string _changeKey;

        /// <summary>
        /// new DateTime(1, 1, 1) equals DateTime.MinValue and marks the original start, GMT start
        /// and end as not yet captured.
        /// </summary>
        private DateTime _originalEventStart = new DateTime(1, 1, 1);
        private DateTime _originalGmtStart = new DateTime(1, 1, 1);
        private DateTime _originalEventEnd = new DateTime(1, 1, 1);
        private string _originalSubject;
        private string _originalBody;
        PamAttendeesCollection _attendees = new PamAttendeesCollection();
        /// <summary>
        /// Exposed only through a getter, so the baseline that HaveAttendeesChanged compares
        /// against is filled in place and never replaced.
        /// </summary>
        PamAttendeesCollection _originalAttendees = new PamAttendeesCollection();
        BaseRecurrenceType _pamRecurrenceType;

        public Reservation()
        {
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int NumberOfExisitingBookings
        {
            get { return _numberOfExistingBookings; }
            set { _numberOfExistingBookings = value; }
        }
        public string EventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }
        public int EventTypeId
        {
            get { return _eventTypeId; }
            set { _eventTypeId = value; }
        }
        public BookingsCollection<RoomRequestBooking> Bookings
        {
            get { return _bookings; }
        }
        public Recurrence ActiveRecurrence
        {
            get { return _activeRecurrence; }
            set { _activeRecurrence = value; }
        }
        public string AttachmentName
        {
            get { return _attachmentName; }
            set { _attachmentName = value; }
        }
        public string AttachmentContentType
        {
            get { return _attachmentContentType; }
            set { _attachmentContentType = value; }
        }
        public int AttachmentLength
        {
            get { return _attachmentLength; }
            set { _attachmentLength = value; }
        }
        public string AttachmentAsBase64String
        {
            get { return _attachmentAsBase64String; }
            set { _attachmentAsBase64String = value; }
        }
        public MakeReservationProcessTemplate RulesTemplate
        {
            get { return _rulesTemplate; }
            set { _rulesTemplate = value; }
        }
        public UserDefinedFieldsCollection Udfs
        {
            get { return _udfs; }
            set { _udfs = value; }
        }
        public int TimezoneId
        {
            get { return _timezoneId; }
            set { _timezoneId = value; }
        }
        public List<DateTime> RequestedDates
        {
            // Passes through the dates produced by ActiveRecurrence, so it reflects the current
            // recurrence each time it is read.
            get { return this.ActiveRecurrence.DatesFromRecurrence; } 
        }
        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }
        public int ContactId
        {
            get { return _contactId; }
            set { _contactId = value; }
        }
        public string TempContact
        {
            get { return _tempContact; }
            set { _tempContact = value; }
        }
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        public string Fax
        {
            get { return _fax; }
            set { _fax = value; }
        }
        public string EmailAddress
        {
            get { return _emailAddress; }
            set { _emailAddress = value; }
        }
        public int AltContactId
        {
            get { return _altContactId; }
            set { _altContactId = value; }
        }
        public string AltTempContact
        {
            get { return _altTempContact; }
            set { _altTempContact = value; }
        }
        public string AltPhone
        {
            get { return _altPhone; }
            set { _altPhone = value; }
        }
        public string AltFax
        {
            get { return _altFax; }
            set { _altFax = value; }
        }
        public string AltEmailAddress
        {
            get { return _altEmailAddress; }
            set { _altEmailAddress = value; }
        }
        public string BillingReference
        {
            get { return _billingReference; }
            set { _billingReference = value; }
        }
        public string PONumber
        {
            get { return _poNumber; }
            set { _poNumber = value; }
        }
        public int CommentTypeId
        {
            get { return _commentTypeId; }
            set { _commentTypeId = value; }
        }
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        /// <summary>
        /// Auto-property with no backing field; it defaults to 0 like the other ids.
        /// </summary>
        public int CommentId { get; set; }
        public int ChangeCounter
        {
            get { return _changeCounter; }
            set { _changeCounter = value; }
        }
        public ServiceOrdersCollection ServiceOrders
        {
            get { return _serviceOrders; }
            set { _serviceOrders = value; }
        }
        public string TempRoomDescription
        {
            get { return _tempRoomDescription; }
            set { _tempRoomDescription = value; }
        }
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }
        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }
        public int BuildingId
        {
            get { return _buildingId; }
            set { _buildingId = value; }
        }
        public int RoomId
        {
            get { return _roomId; }
            set { _roomId = value; }
        }
        public int SetupCount
        {
            get { return _setupCount; }
            set { _setupCount = value; }
        }
        public int SetupTypeId
        {
            get { return _setupTypeId; }
            set { _setupTypeId = value; }
        }
        public string LocationForPam
        {
            get
            {
                // The first call builds the cache if it is empty and the second call returns the
                // cached text. For example, rooms "B" and "A" give "A, B" (3 characters), which is
                // returned as is, while a joined result of 256 characters returns MultipleLabel.
                if (FullLocationForPam(",", false).Length > 255) // if bigger than pam limit, put multiple
                {
                    return MultipleLabel;
                }
                else
                {
                    return FullLocationForPam(",", false);
                }
            }
        }
        public string FullLocationForPam(string separator, bool refresh)
        {
            // The single | evaluates both sides. When no booking has a room, the result is an
            // empty string, so the list is rebuilt on every call because an empty cache counts as
            // unfilled.
            if (string.IsNullOrEmpty(_fullLocationForPam) | refresh)
            {
                List<string> locationList = new List<string>();
                foreach (RoomRequestBooking booking in this.Bookings)
                {
                    // Bookings with RoomId of 0 or less are skipped, and a location whose display
                    // text is already in the list is added only once, so two bookings in one room
                    // show a single entry.
                    if (booking.RoomId > 0 && !locationList.Contains(booking.LocationDisplay))
                    {
                        locationList.Add(booking.LocationDisplay);
                    }
                }
                // Sorting with the default string comparer makes the joined text independent of
                // booking order.
                locationList.Sort();

                StringBuilder sb = new StringBuilder();
                bool firstLocation = true;
                foreach (string location in locationList)
                {
                    if (firstLocation)
                    {
                        sb.Append(location);
                    }
                    else
                    {
                        // The separator is followed by a space, so "," between "A" and "B" yields
                        // "A, B"; a separator passed as ", " would yield "A,  B" with two spaces.
                        sb.AppendFormat("{0} {1}", separator, location);
                    }
                    firstLocation = false;
                }
                _fullLocationForPam = sb.ToString();
            }
            return _fullLocationForPam;
        }
        public string MultipleLabel
        {
            get { return _multipleLabel; }
            set { _multipleLabel = value; }
        }
        public string ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }
        public string ChangeKey
        {
            get { return _changeKey; }
            set { _changeKey = value; }
        }
        public DateTime PamOriginalEventStart
        {
            get
            {
                return _originalEventStart;
            }
            set
            {
                _originalEventStart = value;
            }
        }
        public DateTime PamOriginalGmtStart
        {
            get
            {
                return _originalGmtStart;
            }
            set
            {
                _originalGmtStart = value;
            }
        }
        public DateTime PamOriginalEventEnd
        {
            get
            {
                return _originalEventEnd;
            }
            set
            {
                _originalEventEnd = value;
            }
        }
        public string PamOriginalSubject
        {
            get
            {
                return _originalSubject;
            }
            set
            {
                _originalSubject = value;
            }
        }
        public string PamOriginalBody
        {
            get
            {
                return _originalBody;
            }
            set
            {
                _originalBody = value;
            }
        }
        public Boolean HaveAttendeesChanged
        {
            get
            {
                // Reports a change only when a current attendee's email is missing from the
                // original list. An attendee who was removed, or an empty current list, gives
                // false.
                foreach (PamAttendee attendee in this.Attendees)
                {
                    if (!this.OriginalAttendees.ContainsEmail(attendee.Email))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public Boolean HasLocationChanged
        {
            get
            {
                foreach (RoomRequestBooking booking in this.Bookings)
                {
                    // An OriginalRoomId of -1 marks a booking with no original room, which counts
                    // as a location change. Otherwise any booking whose room differs from its
                    // original counts, and empty Bookings gives false.
                    if (booking.OriginalRoomId == -1)
                    {
                        return true;
                    }
                    else if (booking.RoomId != booking.OriginalRoomId)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public PamAttendeesCollection Attendees
        {
            get
            {
                return _attendees;
            }
            set
            {
                _attendees = value;
            }
        }
        public PamAttendeesCollection OriginalAttendees
        {
            get
            {
                return _originalAttendees;
            }
        }
        public BaseRecurrenceType PamRecurrenceType
        {
            get
            {
                return _pamRecurrenceType;
            }
            set
            {
                _pamRecurrenceType = value;
            }
        }


        /// <summary>
        /// Checks run in order and return on the first failure: event name, event type, group,
        /// contact, then the rules-template flags. Only the flag checks read RulesTemplate, so a
        /// null template is reached only after the first four checks pass.
        /// </summary>
        public bool ValidateForSave()
        {
            // returns false if any of the potential validation failures occur, will not give reason to user
            if (string.IsNullOrEmpty(this.EventName))
            {
                return false;
            }
            if (this.EventTypeId == 0)
            {
                return false;
            }
            if (this.GroupId == 0)
            {
                return false;
            }
            // A ContactId of 0 is accepted only when a TempContact name is supplied; any other
            // contact id passes this check.
            if (this.ContactId == 0 && string.IsNullOrEmpty(this.TempContact)) //if not yet know require tempcontact
            {
                return false;
            }
            if (this.RulesTemplate.GetParameter("VEMS_Reservations_RequireContactPhone", EmsParameters.ReservationsRequireContactPhone) && string.IsNullOrEmpty(this.Phone))
            {
                return false;
            }
            if (this.RulesTemplate.GetParameter("VEMS_Reservations_RequireContactEmail", EmsParameters.ReservationsRequireContactEmail) && string.IsNullOrEmpty(this.EmailAddress))
            {
                return false;
            }
            // AltContactId -1 means no alternate contact, and all alternate checks are skipped. A
            // value of 0 needs AltTempContact. The alternate phone and email use the same
            // requirement flags as the primary contact.
            if (this.RulesTemplate.GetParameter("VEMS_Reservations_ShowAltContact", EmsParameters.ReservationsShowAltContact) && this.AltContactId != -1) //if not -1 must have an alt contact or if tempcontact make it
            {
                if (this.AltContactId == 0 && string.IsNullOrEmpty(this.AltTempContact))
                {
                    return false;
                }
                if (this.RulesTemplate.GetParameter("VEMS_Reservations_RequireContactPhone", EmsParameters.ReservationsRequireContactPhone) && string.IsNullOrEmpty(this.AltPhone))
                {
                    return false;
                }
                if (this.RulesTemplate.GetParameter("VEMS_Reservations_RequireContactEmail", EmsParameters.ReservationsRequireContactEmail) && string.IsNullOrEmpty(this.AltEmailAddress))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Compares only the time of day, so bookings on different dates from 09:00 to 10:00 count
        /// as the same time. One booking gives true, and no bookings gives false.
        /// </summary>
        public bool AllBookingsAtSameTime
        {
            get
            {
                if (this.Bookings.Count > 0)
                {
                    // The first booking's start and end times are the reference that every later
                    // booking must match on both ends.
                    TimeSpan time = this.Bookings[0].TimeEventStart.TimeOfDay;
                    TimeSpan timeEnd = this.Bookings[0].TimeEventEnd.TimeOfDay;
                    for (int i = 1; i < this.Bookings.Count; i++)
                    {
                        if (time != this.Bookings[i].TimeEventStart.TimeOfDay || timeEnd != this.Bookings[i].TimeEventEnd.TimeOfDay)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }
        public Boolean IsBillingReferenceValid
        {
            get
            {
                // Fails with a plain Exception instead of reading a null template.
                if (this.RulesTemplate == null)
                {
                    throw new Exception("You must give the reservation a valid rules template before validation can occur");
                }

                bool whatTheSystemSays = this.RulesTemplate.GetParameter("VEMS_BillingReferenceDisplay", EmsParameters.ReservationsShowBillingReference);
                // The template value is read as an int and cast to BillingAndPOValidation, so the
                // stored number must match an enum member for the switch below to act on it.
                BillingAndPOValidation validation = (BillingAndPOValidation)this.RulesTemplate.GetParameter("VEMS_BillingReferenceValidation", (int)EmsParameters.ReservationsBillingReferenceValidation);

                // Set when any booking asks for a billing reference; the loop stops at the first
                // such booking.
                bool bookingRequiredBillingReference = false;
                foreach (RoomRequestBooking booking in this.Bookings)
                {
                    if (booking.PromptForBillingReference)
                    {
                        bookingRequiredBillingReference = true;
                        break;
                    }
                }

                bool serviceOrderRequiredBillingReference = false;
                foreach (ServiceOrder serviceOrder in this.ServiceOrders)
                {
                    if (serviceOrder.BillingReferenceRequired)
                    {
                        serviceOrderRequiredBillingReference = true;
                        break;
                    }
                }

                // A reference is demanded when the system flag, any booking or any service order
                // requires one. When none does, the result is true whatever the validation mode
                // is.
                if (whatTheSystemSays || bookingRequiredBillingReference || serviceOrderRequiredBillingReference)
                {

                    // A validation value other than the two cases falls through to true, so the
                    // reference is then accepted even if it is empty.
                    switch (validation)
                    {
                        case BillingAndPOValidation.RequiredOnly:
                            if (String.IsNullOrEmpty(this.BillingReference))
                            {
                                return false;
                            }
                            break;
                        case BillingAndPOValidation.RequiredAndValid:
                            // RequiredAndValid mode also checks the reference against the group's list in
                            // the database, so changing GroupId can change the result.
                            if (string.IsNullOrEmpty(this.BillingReference) || !GroupsDatabase.IsBillingRefernceValid(this.BillingReference, this.GroupId))
                            {
                                return false;
                            }
                            break;
                    }
                }
                return true;
            }
        }
        public Boolean IsPONumberValid
        {
            get
            {
                if (this.RulesTemplate == null)
                {
                    throw new Exception("You must give the reservation a valid rules template before validation can occur");
                }

                // Reads the same kind of system flag and mode as the billing check, but from the
                // PO keys.
                bool whatTheSystemSays = this.RulesTemplate.GetParameter("VEMS_ShowPONumber", EmsParameters.ReservationsShowPONumber);
                BillingAndPOValidation validation = (BillingAndPOValidation)this.RulesTemplate.GetParameter("VEMS_PONumberValidation", (int)EmsParameters.ReservationsPOValidation);

                // Only service orders can force a PO number; bookings are not consulted here,
                // unlike the billing reference check.
                bool serviceOrderRequiredPONumber = false;
                foreach (ServiceOrder serviceOrder in this.ServiceOrders)
                {
                    if (serviceOrder.PONumberRequired)
                    {
                        serviceOrderRequiredPONumber = true;
                        break;
                    }
                }

                if (whatTheSystemSays || serviceOrderRequiredPONumber)
                {
                    switch (validation)
                    {
                        case BillingAndPOValidation.RequiredOnly:
                            // A PO number of "0" is treated like an empty one, so "0" fails; the
                            // billing reference has no such rule.
                            if (string.IsNullOrEmpty(this.PONumber) || this.PONumber == "0")
                            {
                                return false;
                            }
                            break;
                        case BillingAndPOValidation.RequiredAndValid:
                            // Also checks the PO number against the database for the current
                            // GroupId, so changing the group can change the result.
                            if (string.IsNullOrEmpty(this.PONumber) || this.PONumber == "0" || !GroupsDatabase.IsPONumberValid(this.PONumber, this.GroupId))
                            {
                                return false;
                            }
                            break;
                    }
                }
                return true;
            }
        }

        public Boolean HaveUnavailableBooking
        {
            get
            {
                // Returns true at the first booking whose Room reports the Unavailable type and
                // false when Bookings is empty; each booking's Room is dereferenced along the way.
                foreach (RoomRequestBooking booking in this.Bookings)
                {
                    if (booking.Room.RecordTypeForDisplay == RoomRequestType.Unavailable)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
