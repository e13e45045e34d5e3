/*
 * List of PamAttendee entries for a meeting, with lookups by email or Guid and views that feed
 * free/busy and invitation requests. Attendees whose SendToFreebusyCall is false are left out of
 * every email and name view. EmailsToInvite also drops the current web user, so WebUser has to be
 * set before that view is read while any attendee is included. Email matching ignores case under
 * the invariant culture throughout.
 */
using Obbevo.Data;
using Obbevo.Ems.Reservations;
using Obbevo.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    [Serializable]
    public class PamAttendeesCollection : List<PamAttendee>
    {
        /// <summary>
        /// Identity whose email EmailsToInvite leaves out; the parameterless constructor leaves it
        /// null.
        /// </summary>
        public VirtualIdentity WebUser { get; set; }

        public PamAttendeesCollection()
        {

        }

        public PamAttendeesCollection(VirtualIdentity webUser)
        {
            this.WebUser = webUser;
        }

        /// <summary>
        /// Returns the first attendee whose email matches, ignoring case, or null when none does.
        /// </summary>
        public PamAttendee GetAttendeeFromEmail(string email)
        {
            PamAttendee found = null;
            foreach (PamAttendee attendee in this)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(attendee.Email, email) == 0)
                {
                    found = attendee;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Matches the Guid assigned when the attendee was constructed; returns null if no attendee
        /// has it.
        /// </summary>
        public PamAttendee GetByGuid(Guid uid)
        {
            PamAttendee returnVal = null;
            foreach (PamAttendee att in this)
            {
                if (uid == att.AttendeeGuid)
                {
                    returnVal = att;
                    break;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// The array is sized by countOfEmailsForFreeBusy, which uses the same filter, so every
        /// slot is filled. Its order matches NamesForFreeBusy, so index i in both arrays refers to
        /// the same attendee.
        /// </summary>
        public string[] EmailsForFreeBusy
        {
            get
            {
                string[] emails = new string[countOfEmailsForFreeBusy];
                int counter = 0;

                foreach (PamAttendee att in this)
                {
                    if (att.SendToFreebusyCall)
                    {
                        emails[counter] = att.Email;
                        counter++;
                    }
                }
                return emails;
            }
        }

        public string EmailsForFreeBusyDelimitedList
        {
            get
            {
                return buildDelimitedListFromEmailArray(this.EmailsForFreeBusy);
            }
        }

        public string EmailsForInvitationsDelimitedList
        {
            get
            {
                return buildDelimitedListFromEmailArray(this.EmailsToInvite);
            }
        }

        /// <summary>
        /// Puts a semicolon after every email but the last and a space after each one, so {"a","b"}
        /// gives "a; b " with a trailing space, and an empty array gives an empty string.
        /// </summary>
        private string buildDelimitedListFromEmailArray(string[] emails)
        {
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < emails.Length; i++)
            {
                sb.AppendFormat("{0}{1} ", emails[i], i < emails.Length - 1 ? ";" : "");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Applies the same filter as EmailsForFreeBusy, then leaves out any entry that matches
        /// WebUser's email; WebUser is read for every attendee that passes the first test.
        /// </summary>
        public string[] EmailsToInvite
        {
            get
            {
                List<string> attEmails = new List<string>();
                foreach (PamAttendee att in this)
                {
                    if (att.SendToFreebusyCall)
                    {
                        //since the current user is 1 of 2 things: top meeting planner, or the default attendee
                        //lets not add the current user before hand, we will do it my selection within the view
                        //because if we add the current user twice it will make EMS act funny and not trigger emails
                        //for the users if there is no custom emails set up with template letters
                        if (StringComparer.InvariantCultureIgnoreCase.Compare(att.Email, WebUser.EmailAddress) != 0)
                        {
                            attEmails.Add(att.Email);
                        }
                    }
                }
                string[] retVal = new string[attEmails.Count];
                attEmails.CopyTo(retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Display names of the same attendees as EmailsForFreeBusy, in the same order.
        /// </summary>
        public string[] NamesForFreeBusy 
        {
            get
            {
                List<string> reqNames = new List<string>();
                foreach (PamAttendee att in this)
                {
                    if (att.SendToFreebusyCall)
                    {
                        reqNames.Add(att.DisplayName);
                    }
                }
                string[] retVal = new string[reqNames.Count];
                reqNames.CopyTo(retVal);
                return retVal;
            }
        }

        private int countOfEmailsForFreeBusy
        {
            get
            {
                int accumulator = 0;
                foreach (PamAttendee att in this)
                {
                    if (att.SendToFreebusyCall)
                    {
                        accumulator++;
                    }
                }
                return accumulator;
            }
        }

        public bool ContainsEmail(string email)
        {
            foreach (PamAttendee att in this)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(email, att.Email) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The "All Attendees" pseudo-address empties the whole collection and returns true.
        /// Otherwise only the first matching attendee is removed. Returning straight after Remove
        /// keeps the foreach from moving on over the modified list, which would throw.
        /// </summary>
        public bool RemoveByEmail(string email)
        {
            if (StringComparer.InvariantCultureIgnoreCase.Compare(email, "All Attendees") == 0)
            {
                this.Clear();
                return true;
            }

            foreach (PamAttendee att in this)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(email, att.Email) == 0)
                {
                    return this.Remove(att);
                }
            }
            return false;
        }
    }
}
