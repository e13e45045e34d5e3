using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure
{
    /// <summary>
    /// The attendee callbacks of the pages that invite (RoomRequest, PamManageResAttendees), on the attendees of the
    /// session reservation their attendee book (PamBook.ascx) shows: findAttendee looks SearchText up on the calendar
    /// service, addAttendee adds the one found at Email, removeAttendee and explodeGroup are the book's own (the
    /// attendee's guid in toRemove / groupToExplode). Null for a router that is not one of them.
    /// </summary>
    public static class PamAttendeeCallbacks
    {
        public static string Answer(BasePage page, Controls_PamBook book, PamAttendeesCollection attendees, Dictionary<string, object> parameters, int timezoneId)
        {
            var helper = new PAMServiceHelper(page.WebUser, page.PamService);
            switch (parameters["router"].ToString())
            {
                case "findAttendee":
                    string text = parameters.ContainsKey("SearchText") ? (parameters["SearchText"] ?? string.Empty).ToString().Trim() : string.Empty;
                    if (text.Length == 0)
                        return page.ErrorJsonString(Resources.Messages.AttendeeSearchNoString);
                    DataTable found = helper.SearchAttendees(timezoneId, text, page.WebUser.EmailAddress, page.WebUser.CalendarPathText);
                    if (found == null || found.Rows.Count == 0)
                        return page.ErrorJsonString(Resources.ScreenText.NoMatchingAttendees);
                    return JsonConvert.SerializeObject(new
                    {
                        attendees = found.AsEnumerable().Select(r => new { Name = r["Name"].ToString(), Email = r["Email"].ToString(),
                            IsDistributionList = Obbevo.Core.Utilities.GetBool(r["isDistributionList"]), JobTitle = r["JobTitle"].ToString() })
                    });
                case "addAttendee":
                    PamAttendee attendee = helper.LookupAttendee(parameters["Email"].ToString());
                    if (attendee == null)
                        return page.ErrorJsonString(Resources.ScreenText.NoMatchingAttendees);
                    if (!attendees.ContainsEmail(attendee.Email))
                        attendees.Add(attendee);
                    return "{}";
                case "removeAttendee":
                    book.RemoveAttendeeCallback(attendees, parameters);
                    return "{}";
                case "explodeGroup":
                    book.ExplodeGroup(attendees, parameters);
                    return "{}";
            }
            return null;
        }
    }
}
