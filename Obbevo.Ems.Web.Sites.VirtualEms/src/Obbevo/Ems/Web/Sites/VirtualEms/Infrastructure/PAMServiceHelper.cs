/*
 * Wraps the PlanAMeeting web service calls used to look up and search attendees, expand
 * distribution lists and fetch one day of free/busy data. Each call authenticates with the PAM
 * account from EmsParameters and passes an HTML-decoded web user email and calendar path.
 * GetAvailability and SearchAttendees first set a midnight-to-23:59 window in the _startDate and
 * _endDate fields, which the timezone-aware error log then reads. WebException, SoapException and
 * NullReferenceException are logged with call details and rethrown, while other exceptions pass
 * through unlogged. ExplodeGroup builds on GetAvailability, which in turn uses LookupAttendee, and
 * attendee collections passed in are modified in place.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.Service.PlanAMeeting;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure
{
    using Service = Obbevo.Ems.Web.Sites.VirtualEms.Service.PlanAMeeting.Service;

    public class PAMServiceHelper
    {
        private VirtualIdentity _webUser;
        private Service _pam;
        /// <summary>
        /// Window of the most recent availability or search call; set only by SetBookTimes and read
        /// when logging errors.
        /// </summary>
        private DateTime _startDate = DateTime.MinValue;
        private DateTime _endDate = DateTime.MinValue;

        public PAMServiceHelper(VirtualIdentity webUser, Service pam)
        {
            _webUser = webUser;
            _pam = pam;
        }

        public PAMServiceHelper(VirtualIdentity webUser)
        {
            _webUser = webUser;
            // Without an injected service, a new BasePage is created just to obtain its
            // PamService.
            _pam = new Obbevo.Ems.Web.Sites.VirtualEms.BasePage().PamService; 
        }

        /// <summary>
        /// Returns the attendee whose email matches the given address exactly, or null when the
        /// service returns no rows or no row matches.
        /// </summary>
        public PamAttendee LookupAttendee(string emailAddress)
        {
            PamAttendee attendee = null;

            try
            {
                var dt = _pam.LookupAttendee(EmsParameters.PamUserName, EmsParameters.PamPassword,
                    HttpUtility.HtmlDecode(_webUser.EmailAddress), _webUser.CalendarPathText, HttpUtility.HtmlDecode(emailAddress));

                //need to convert to a list because there could be more than 1 attendee found
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The service can return several partial matches, so the first row whose
                    // decoded Email equals the decoded address, ignoring case, is chosen.
                    DataRow row = dt.AsEnumerable().Where(x => HttpUtility.HtmlDecode(emailAddress).Equals(
                        HttpUtility.HtmlDecode(x["Email"].ToString()), StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (row != null)
                    {
                        // An address that fails IsValidEmail is stored as an empty string, and the
                        // attendee is still returned.
                        var email = Core.Utilities.IsValidEmail(HttpUtility.HtmlDecode(row["Email"].ToString()))
                            ? HttpUtility.HtmlDecode(row["Email"].ToString())
                            : "";
                        attendee = new PamAttendee(row["Name"].ToString(), email, Convert.ToBoolean(row["isDistributionList"]), true, "");
                        attendee.JobTitle = row["JobTitle"].ToString();
                    }
                }
            }
            catch (System.Net.WebException wEx)
            {
                logPamCallError(wEx);
                // Logged with the overload that has no timezone details, then rethrown to the
                // caller.
                throw wEx;
            }
            catch (SoapException sEx)
            {
                logPamCallError(sEx);
                throw sEx;
            }
            catch (System.NullReferenceException nullEx)
            {
                logPamCallError(nullEx);
                throw nullEx;
            }

            return attendee;
        }

        public PamAttendeesCollection GetAvailability(int timezoneId, DateTime startDate, PamAttendeesCollection pamColl,
            int minuteIncrement)
        {
            // Must run before EmsTimeZone is built, because that reads _startDate. For example, a
            // startDate of 14:30 gives a window from 00:00 through 23:59 of that day.
            SetBookTimes(startDate);

            //getting emsTimeZone obj all from ems database so we don't have to rely on the api
            var emsTimeZone = new EmsTimeZone(_startDate, timezoneId);

            try
            {
                // The bias and standard/daylight values come from the EMS database through
                // EmsTimeZone. They are sent together with the window, the minute increment and
                // the emails and names held in pamColl.
                var getAvailabilityRes = _pam.GetAvailability(EmsParameters.PamUserName, EmsParameters.PamPassword,
                    HttpUtility.HtmlDecode(_webUser.EmailAddress), 
                    _webUser.CalendarPathText,
                    pamColl.EmailsForFreeBusy,
                    _startDate, _endDate, minuteIncrement, emsTimeZone.Bias, emsTimeZone.StandardStart, emsTimeZone.StandardBias,
                    emsTimeZone.DaylightStart, emsTimeZone.DaylightBiasFromStandard,
                    false, pamColl.NamesForFreeBusy, emsTimeZone.TimeZoneId);
               
                if (getAvailabilityRes != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(getAvailabilityRes.InnerXml);
                 
                    // The three node lists are read with the same index i, so the code relies on
                    // the response listing one email and one fbdata element per display name, in
                    // the same order.
                    XmlNodeList displayNames = doc.GetElementsByTagName("a:displayname");
                    XmlNodeList emailAddresses = doc.GetElementsByTagName("a:email");
                    XmlNodeList freeBusyData = doc.GetElementsByTagName("a:fbdata");

                    for (var i = 0; i < displayNames.Count; i++)
                    {
                        PamAttendee attendee = null;

                        //loop thru each result. We set the pamAttendees free/busy variable
                        if (!emailAddresses[i].InnerText.Equals("All Attendees", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Entries labelled "All Attendees" are skipped; each other entry is
                            // matched back to the collection by decoded email and receives its raw
                            // free/busy string.
                            attendee = pamColl.GetAttendeeFromEmail(HttpUtility.HtmlDecode(emailAddresses[i].InnerText));
                            attendee.FreeBusyInfo = freeBusyData[i].InnerText;
                            // Each attendee without a job title costs one extra LookupAttendee
                            // service call.
                            if (string.IsNullOrEmpty(attendee.JobTitle))
                            {
                                //populate job title too
                                var pamAttendee = LookupAttendee(HttpUtility.HtmlDecode(attendee.Email));
                                if (pamAttendee != null && !string.IsNullOrEmpty(pamAttendee.JobTitle))
                                {
                                    attendee.JobTitle = pamAttendee.JobTitle;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Net.WebException wEx)
            {
                logPamCallError(wEx, emsTimeZone);
                throw wEx;
            }
            catch (SoapException sEx)
            {
                logPamCallError(sEx, emsTimeZone);
                throw sEx;
            }
            catch (System.NullReferenceException nullEx)
            {
                logPamCallError(nullEx, emsTimeZone);
                throw nullEx;
            }

            // This is the same collection instance that was passed in, now updated.
            return pamColl;
        }

        /// <summary>
        /// Takes a string that the user types in and attempts to find the user in PAM
        /// </summary>
        public DataTable SearchAttendees(int timezoneId, string searchString, string webUserEmailAddress, string webUserCalendarPathText)
        {
            // Only today's date is used; setting the window gives EmsTimeZone a date and gives the
            // error log book times.
            SetBookTimes(System.DateTime.Now);

            var emsTimeZone = new EmsTimeZone(_startDate, timezoneId);

            try
            {
                // The email parameter is decoded but searchString is passed as typed, and the
                // service's DataTable is returned unchanged. This method uses its parameters
                // rather than the stored web user.
                return _pam.LookupAttendee(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(webUserEmailAddress), webUserCalendarPathText, searchString);
            }
            catch (System.Net.WebException wEx)
            {
                logPamCallError(wEx, emsTimeZone);
                throw wEx;
            }
            catch (SoapException sEx)
            {
                logPamCallError(sEx, emsTimeZone);
                throw sEx;
            }
            catch (System.NullReferenceException nullEx)
            {
                logPamCallError(nullEx, emsTimeZone);
                throw nullEx;
            }
        }

        /// <summary>
        /// Explodes Exchange Distribution list into list of email addresses
        /// Then we do a free/busy availability lookup on each email
        /// </summary>
        public PamAttendeesCollection ExplodeGroup(int timezoneId, DateTime startDate, int minuteIncrement, string groupToExplode,
            string groupToExplodeName, PamAttendeesCollection pamColl, bool includeAvailability = true)
        {
            try
            {
                var dt = _pam.ExplodeDistributionList(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(_webUser.EmailAddress), _webUser.CalendarPathText, groupToExplode, groupToExplodeName);
                
                //remove distribution list
                pamColl.RemoveByEmail(groupToExplode);
               
                // Members already in the collection, compared by decoded email, are not added
                // again. A null table raises NullReferenceException here, after the group has
                // already been removed from pamColl.
                foreach (DataRow row in dt.Rows)
                {
                    var t = new PamAttendee(row["DisplayName"].ToString(), HttpUtility.HtmlDecode(row["Email"].ToString()), Core.Utilities.GetBool(row["IsDistributionList"]), true);
                    if (!pamColl.ContainsEmail(HttpUtility.HtmlDecode(t.Email)))
                    {
                        pamColl.Add(t);
                    }
                }

                // Availability is fetched for the whole collection, not only the new members. Each
                // attendee is then flagged as owner when its email matches the web user's, and
                // ConvertFreeBusyToEvents runs with startDate and the increment.
                if (includeAvailability)
                {
                    pamColl = GetAvailability(timezoneId, startDate, pamColl, minuteIncrement);
                    foreach (PamAttendee m in pamColl)
                    {
                        m.IsOwner = HttpUtility.HtmlDecode(_webUser.EmailAddress).Equals(HttpUtility.HtmlDecode(m.Email), StringComparison.CurrentCultureIgnoreCase);
                        m.ConvertFreeBusyToEvents(startDate, minuteIncrement);
                    }
                }
                return pamColl;
            }
            catch (System.Net.WebException wEx)
            {
                // An error raised inside GetAvailability is logged there with timezone details and
                // logged again here before being rethrown.
                logPamCallError(wEx);
                throw wEx;
            }
            catch (SoapException sEx)
            {
                logPamCallError(sEx);
                throw sEx;
            }
            catch (System.NullReferenceException nullEx)
            {
                logPamCallError(nullEx);
                throw nullEx;
            }
        }

        /// <summary>
        /// Moves the start to midnight of the given day and the end to one minute before the next
        /// midnight, 23:59. The DateTime constructor used here gives the result an Unspecified
        /// Kind.
        /// </summary>
        private void SetBookTimes(DateTime startTimeOfBook)
        {
            //ensure startTimeOfBook time is set to midnight before creating endTimeOfBook
            startTimeOfBook = new DateTime(startTimeOfBook.Year, startTimeOfBook.Month, startTimeOfBook.Day, 0, 0, 0);

            //Create a DateTime object to search activity records with
            _startDate = startTimeOfBook;
            _endDate = startTimeOfBook.AddDays(1).AddMinutes(-1);
        }

        /// <summary>
        /// Records the PAM account, the book window, the timezone values sent to the service and
        /// the web user; used by the calls that build an EmsTimeZone.
        /// </summary>
        private void logPamCallError(Exception errorCallingPam, EmsTimeZone tz)
        {
            var timezoneParams = new NameValueCollection();
            
            timezoneParams.Add("Auth Account", EmsParameters.PamUserName);
            timezoneParams.Add("Book Start", _startDate.ToString());
            timezoneParams.Add("Book End", _endDate.ToString());
            timezoneParams.Add("bias", tz.Bias.ToString());
            timezoneParams.Add("standardStart", tz.StandardStart.ToString());
            timezoneParams.Add("daylightStart", tz.DaylightStart.ToString());
            timezoneParams.Add("daylightBiasFromStandard", tz.DaylightBiasFromStandard.ToString());
            timezoneParams.Add("For User", HttpUtility.HtmlDecode(_webUser.EmailAddress));

            Obbevo.ExceptionHandling.ExceptionPrep.LogError(errorCallingPam, "Attendee Book", "Error Calling to get availability", timezoneParams);
        }

        /// <summary>
        /// Shorter variant for calls made without a timezone, logging only the PAM account and the
        /// web user under the same "Attendee Book" labels.
        /// </summary>
        private void logPamCallError(Exception errorCallingPam)
        {
            var timezoneParams = new NameValueCollection();
            
            timezoneParams.Add("Auth Account", EmsParameters.PamUserName);
            timezoneParams.Add("For User", HttpUtility.HtmlDecode(_webUser.EmailAddress));

            Obbevo.ExceptionHandling.ExceptionPrep.LogError(errorCallingPam, "Attendee Book", "Error Calling to get availability", timezoneParams);
        }
    }
}
