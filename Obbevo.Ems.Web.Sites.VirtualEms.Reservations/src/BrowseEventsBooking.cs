/*
 * Extends a booking with display strings for a browse-events calendar: time text that follows the
 * timezone and end-time parameters, a string of id-based tokens, and a location built from a
 * configured format.
 */
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    public class BrowseEventsBooking : Booking
    {
        public BrowseEventsBooking()
        {
        }


        public string TimeEventStartTz
        {
            get
            {
                if (Ems.Configuration.EmsParameters.ShowTimezones)
                {
                    // Uses the culture's short time pattern with the timezone abbreviation
                    // appended.
                    return string.Format("{0:t} {1}", TimeEventStart, TimezoneAbbreviation);
                }
                return string.Format("{0:t}", TimeEventStart);
            }
        }

        public string BrowseEventsCalendarTimeDisplay
        {
            get
            {
                // The two parameters give four forms, from start time alone up to start, end and
                // timezone.
                if (Ems.Configuration.EmsParameters.ShowTimezones)
                {
                    if (Ems.Configuration.EmsParameters.BrowseShowEndTime)
                    {
                        return string.Format("{0:t} - {1:t} {2}", TimeEventStart, TimeEventEnd, TimezoneAbbreviation);
                    }
                    return string.Format("{0:t} {1}", TimeEventStart, TimezoneAbbreviation);
                }

                if (Ems.Configuration.EmsParameters.BrowseShowEndTime)
                {
                    return string.Format("{0:t} - {1:t}", TimeEventStart, TimeEventEnd);
                }
                return string.Format("{0:t}", TimeEventStart);
            }
        }

        public string BrowseEventsCalendarEventNameClass
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                // Each id becomes a space-padded token, so StatusTypeId 1 and EventTypeId 3
                // produce " st1  et3 " and so on.
                sb.AppendFormat(" st{0} ", StatusTypeId);
                sb.AppendFormat(" et{0} ", EventTypeId);
                sb.AppendFormat(" gt{0} ", GroupTypeId);
                sb.AppendFormat(" rt{0} ", RoomTypeId);
                sb.AppendFormat(" g{0} ", GroupId);
                sb.AppendFormat(" s{0} ", StatusId);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Overridden to allow display building code as well location.
        /// </summary>
        public override string LocationDisplay
        {
            get
            {
                // The configured format decides which of the room and building codes and
                // descriptions appear.
                return Builder.BuildLocationFromParameter(EmsParameters.BrowseEventsLocationFormat, Room.Code,
                                                          Room.Description, Room.Building.Code,
                                                          Room.Building.Description);
            }
        }

        public string RoomDescription
        {
            get { return Room.Description; }
        }
        public string BuildingCode
        {
            get { return Room.Building.Code; }
        }
    }
}
