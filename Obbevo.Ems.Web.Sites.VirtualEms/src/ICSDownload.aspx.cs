/*
 * Sends an ICS calendar file for a booking or reservation whose id comes from the decrypted query
 * string, but only to a logged-in user. A booking id is used first. Anyone else gets an empty 403
 * response.
 */
using System;
using System.Collections.Specialized;
using Obbevo.Ems.Configuration;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Ems.Web.Sites.VirtualEms;
using System.Web;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

/// <summary>
/// This class creates an .ICS file from one of the parameters passed into the URL.
/// It supports both the Booking and the Reservation types.
/// </summary>
public partial class ICSDownload : BasePage
{
    private static BasePageUtilities _basePageUtils = new BasePageUtilities();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (DidSessionTimeout())
        {
            return;
        }

        int bookingId = 0;
        int reservationId = 0;
        NameValueCollection qs = Utilities.DecryptedQueryString;

        GetItemFromQueryString(ref bookingId, "BookingId", qs, true);
        GetItemFromQueryString(ref reservationId, "ReservationId", qs, true);

        // A UserId above zero counts as logged in.
        if (this.WebUser.UserId > 0)
        {
            // If neither id is above zero, nothing is written for a logged-in user.
            if (bookingId > 0)
            {
                IcsHelper.GenerateIcsForBooking(bookingId);
            }
            else if (reservationId > 0)
            {
                // Only the reservation id varies; every other argument is fixed at 0, MinValue,
                // false or -1.
                IcsHelper.GenerateIcs(reservationId, 0, DateTime.MinValue, 0, false, -1, -1, -1, -1, -1, -1);
            }
        }
        else
        {
            // The response is cleared before the status is set, and the flush sends the 403 with
            // no body.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.StatusCode = 403;
            HttpContext.Current.Response.StatusDescription = "Not authorized for this request";
            HttpContext.Current.Response.Flush();
        }
    }
}
