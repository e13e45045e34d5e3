/*
 * Holds one attendee of a planned meeting, with contact details, response status and a free/busy
 * string, and turns that string into timed availability events. ConvertFreeBusyToEvents reads
 * FreeBusyInfo one character per time slot, uses findEndOfEvent to measure each run of equal
 * characters, and fills AttendeeEvents with every run that is not free. Attendees sort by SortBy,
 * which puts the "All Attendees" entry ahead of ordinary names. Each instance gets its own Guid,
 * which the collection uses for lookup.
 */
using Obbevo.Data;
using Obbevo.Ems.Reservations;
using Obbevo.Security;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Obbevo.Ems;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    [Serializable]
    public class PamAttendee : IComparable<PamAttendee>
    {
        private string _responseStatus;
        private string _email;
        private string _displayName;
        private bool _isDistributionList;
        private string _freebusyinfo;
        private bool _sendToFreebusyCall;
        List<char[]> eventStrings = new List<char[]>();
        /// <summary>
        /// Backing list that AttendeeEvents exposes; ConvertFreeBusyToEvents clears and refills it.
        /// </summary>
        List<PamAttendeeEvent> _attendeeEvents = new List<PamAttendeeEvent>();

        /// <summary>
        /// Starts with an empty name and email, not a distribution list, included in free/busy
        /// requests, and status "Unknown".
        /// </summary>
        public PamAttendee()
        {
            AttendeeGuid = Guid.NewGuid();
            _displayName = "";
            _email = "";
            _isDistributionList = false;
            _sendToFreebusyCall = true;
            _responseStatus = "Unknown";
        }

        /// <summary>
        /// Defaults sendToFreebusyCall to true, then goes through the four-argument constructor,
        /// which supplies the "Unknown" status.
        /// </summary>
        public PamAttendee(string displayName, string email, bool isDistributionList) : this(displayName, email, isDistributionList, true)
        {
           
        }

        public PamAttendee(string displayName, string email, bool isDistributionList, bool sendToFreebusyCall) : this(displayName, email, isDistributionList, sendToFreebusyCall, "Unknown")
        {
            
        }

        /// <summary>
        /// Every constructor path ends here or in the parameterless one, and each assigns a fresh
        /// AttendeeGuid; PamAttendeesCollection.GetByGuid finds attendees by it.
        /// </summary>
        public PamAttendee(string displayName, string email, bool isDistributionList, bool sendToFreebusyCall, string responseStatus)
        {
            AttendeeGuid = Guid.NewGuid();
            _displayName = displayName;
            _email = email;
            _isDistributionList = isDistributionList;
            _sendToFreebusyCall = sendToFreebusyCall;
            _responseStatus = responseStatus;
        }

        /// <summary>
        /// The test is on Email, not DisplayName. The leading space makes the "All Attendees" entry
        /// sort ahead of names that start with a letter or digit under the ordinal comparison in
        /// CompareTo.
        /// </summary>
        public string SortBy 
        {
            get
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(Email, "All Attendees") == 0)
                {
                    return " " + DisplayName;
                }
                else
                {
                    return DisplayName;
                }
            }
        }

        public Guid AttendeeGuid { get; private set; }

        public string ResponseStatus
        {
            get
            {
                return _responseStatus;
            }
            set
            {
                _responseStatus = value;
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        public bool IsOwner { get; set; }
        public string JobTitle { get; set; }
        public bool IsDistributionList 
        {
            get
            {
                return _isDistributionList;
            }
            set
            {
                _isDistributionList = value;
            }
        }
        public string FreeBusyInfo
        {
            get
            {
                return _freebusyinfo;
            }
            set
            {
                _freebusyinfo = value;
            }
        }
        /// <summary>
        /// Read-only, so only a constructor sets it; it decides whether the attendee appears in the
        /// collection's free/busy and invitation lists.
        /// </summary>
        public bool SendToFreebusyCall
        {
            get
            {
                return _sendToFreebusyCall;
            }
        }

        /// <summary>
        /// Each character of FreeBusyInfo covers minuteIncrement minutes counted from startTime:
        /// '0' free, '1' tentative, '2' busy, '3' out of office, '4' unavailable. Example: start
        /// 8:00, increment 30, string "0022100" gives a Busy event from 9:00 to 10:00 and a
        /// Tentative event from 10:00 to 10:30, and the trailing free run is not stored. A null
        /// string leaves the list empty.
        /// </summary>
        public void ConvertFreeBusyToEvents(DateTime startTime, int minuteIncrement)
        {
            // Clearing first makes repeated calls replace the events instead of adding to them.
            AttendeeEvents.Clear();
            // Starting at '0' sends leading free slots to the else branch, which only moves
            // startTime forward.
            char lastChar = '0';
            DateTime eventStarttime = DateTime.MinValue;
            DateTime currentTime = DateTime.MinValue;

            if (_freebusyinfo != null)
            {
                // go through each intewrval and determine the free Busy type
                for (int i = 0; i < _freebusyinfo.Length; i++)
                {
                    if (_freebusyinfo[i] != lastChar)
                    {
                        PamAttendeeEvent attendeeEvent = new PamAttendeeEvent();
                        eventStarttime = startTime;

                        // endInterval is the first index after the run of identical characters, or
                        // the string length when the run reaches the end.
                        int endInterval = findEndOfEvent(i, _freebusyinfo[i]);
                        int numberOfEventIncrements = endInterval - i;
                        currentTime = eventStarttime.AddMinutes(minuteIncrement * numberOfEventIncrements);
                        // startTime moves past the whole run, so the next event begins where this
                        // one ends.
                        startTime = startTime.AddMinutes(minuteIncrement * numberOfEventIncrements);

                        attendeeEvent.EventStart = eventStarttime;
                        attendeeEvent.EventEnd = currentTime;

                        switch (_freebusyinfo[i])
                        {
                            case '0':
                                attendeeEvent.AvailableType = PamAvailabilityType.Free;
                                break;
                            case '1':
                                attendeeEvent.AvailableType = PamAvailabilityType.Tentative;
                                break;
                            case '2':
                                attendeeEvent.AvailableType = PamAvailabilityType.Busy;
                                break;
                            case '3':
                                attendeeEvent.AvailableType = PamAvailabilityType.OutOfOffice;
                                break;
                            case '4':
                                attendeeEvent.AvailableType = PamAvailabilityType.Unavailable;
                                break;
                            // An unrecognized character leaves AvailableType at the enum's default
                            // value, but the event still has its times.
                            default:
                                break;
                        }

                        // Free runs only move the clock forward; they are never stored.
                        if (attendeeEvent.AvailableType != PamAvailabilityType.Free)
                        {
                            _attendeeEvents.Add(attendeeEvent);
                        }
                        lastChar = _freebusyinfo[i];
                        // With i set to endInterval - 1, the loop's increment lands on the first
                        // character of the next run, so each run is handled once.
                        i = endInterval - 1;
                    }
                    else
                    {
                        // track simple starttime
                        lastChar = _freebusyinfo[i];
                        // A slot that matches the previous character adds one increment. A run
                        // always ends at a character that differs from it, so in practice only the
                        // leading '0' slots reach this branch.
                        startTime = startTime.AddMinutes(minuteIncrement);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index just past the run of currentOn that starts at currentIndex; if
        /// currentIndex is already at the end, it comes back unchanged.
        /// </summary>
        private int findEndOfEvent(int currentIndex, char currentOn)
        {
            // loop while we are still at the proper id for the match
            while (currentIndex < _freebusyinfo.Length)
            {
                if (_freebusyinfo[currentIndex] != currentOn)
                {
                    break;
                }
                else
                {
                    currentIndex++;
                }
            }
            return currentIndex;
        }

        public List<PamAttendeeEvent> AttendeeEvents
        {
            get
            {
                return _attendeeEvents;
            }
        }

        #region IComparable<PamAttendee> Members

        /// <summary>
        /// Compares SortBy case-sensitively and by ordinal, so uppercase initials come before
        /// lowercase ones; a null argument throws.
        /// </summary>
        public int CompareTo(PamAttendee other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other", "Other cannot be null");
            }
            else
            {
                return StringComparer.Ordinal.Compare(this.SortBy, other.SortBy);
            }
        }

        #endregion
    }
}
