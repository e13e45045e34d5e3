namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Globalization;
    using System.Web.Services;

    /// <summary>
    /// The home page's web methods: the signed-in user's bookings of another day and the booked
    /// dates and booking counts of another month (date as yyyy-MM-dd), as the page loads them.
    /// </summary>
    public partial class ServerApi
    {
        [WebMethod(EnableSession = true)]
        public string MyRequestData(string date)
        {
            return SetMyRequestDataVar(DateTime.Parse(date, CultureInfo.InvariantCulture));
        }

        [WebMethod(EnableSession = true)]
        public string BookedDatesForMonth(string date)
        {
            return GetUserBookedDatesForMonth(DateTime.Parse(date, CultureInfo.InvariantCulture));
        }

        [WebMethod(EnableSession = true)]
        public string EventCountsForMonth(string date)
        {
            return GetEventCountsBydate(DateTime.Parse(date, CultureInfo.InvariantCulture));
        }
    }
}
