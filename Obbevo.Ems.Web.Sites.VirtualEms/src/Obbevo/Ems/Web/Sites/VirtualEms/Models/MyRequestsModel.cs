/*
 * Shapes a user's requests for display: events grouped under one MyRequestsModel per date, the
 * next booking date if there is one, and the user's time zone name and abbreviation.
 */
#region

using System;
using System.Collections.Generic;


#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
   
    public class MyRequestsDataModel
    {
        public DateTime? NextBookingDate { get; set; }
        public IList<MyRequestsModel> EventData { get; set; }
        public string UserTimeZone { get; set; }
        public string UserTimeZoneAbbr { get; set; }
    }

    public class MyRequestsModel
    {
        public DateTime Date { get; set; }
        public IEnumerable<BookingModel> Events { get; set; }
    }
}
