/*
 * Landing point for a link whose query string is encrypted. It switches the connection to the
 * server and database that the link names and stores the link's values in a short-lived routing
 * cookie. It then forwards the booking details to Default.aspx in an encrypted query string. An
 * access error goes to an error page; any other failure is logged and the redirect still happens.
 */
using Obbevo.ExceptionHandling;
using Obbevo.Security;
using Obbevo.Web.Core;
using System;
using System.Collections.Specialized;
using System.Web;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public partial class LinkLander : BasePage, IExternalRequestHandler
{
	protected void Page_Load(object sender, EventArgs e)
	{
		try
		{
			NameValueCollection decryptedQueryStrings = Utilities.DecryptedQueryString;

			string dbs = decryptedQueryStrings["dbs"];
			string dbn = decryptedQueryStrings["dbn"];

			string actionRequested = decryptedQueryStrings["action"];
			string bookingId = decryptedQueryStrings["bookingId"];
			string statusId = decryptedQueryStrings["statusId"];
			string reservationId = decryptedQueryStrings["reservationId"];

			QSBuilder["BookingId"] = bookingId;
			QSBuilder["Action"] = actionRequested;
			QSBuilder["StatusId"] = statusId;
			QSBuilder["ReservationId"] = reservationId;

			// Switches the connection to the server and database named in the link.
			ChangeDatabase(string.Empty, dbs, dbn);

			//get rid of the current cookie and then create a new one overriding container.
			HttpCookie EntireCookie = Request.Cookies["EmsRoutingCookie"];
			// The existing cookie object is reused and taken out of the response collection, so
			// the Add below sends one copy with every field replaced.
			if (EntireCookie == null)
			{
				EntireCookie = new HttpCookie("EmsRoutingCookie");
			}
			else
			{
				Response.Cookies.Remove("EmsRoutingCookie");
			}
			// Only the server and database names are encrypted in the cookie; the other values are
			// stored as plain text, and the cookie lapses after five minutes.
			EntireCookie["dbs"] = PasswordHelper.TripleDESEncrypt(dbs);
			EntireCookie["dbn"] = PasswordHelper.TripleDESEncrypt(dbn);
			EntireCookie["action"] = actionRequested;
			EntireCookie["bookingId"] = bookingId;
			EntireCookie["statusId"] = statusId;
			EntireCookie["reservationId"] = reservationId;
			EntireCookie.Expires = DateTime.Now.AddMinutes(5);
			Response.Cookies.Add(EntireCookie);
		}
		catch (UnauthorizedAccessException)
		{
			// An UnauthorizedAccessException from anywhere in the block sends the user to the
			// missing-querystring error instead of Default.aspx.
			Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
			return;
		}
		catch (Exception ex)
		{
			// Other errors are only logged; execution falls through to the redirect with whatever
			// QSBuilder values were set before the failure.
			ExceptionPrep.LogError(ex, "LinkLander");
		}

		Utilities.RedirectUser("Default.aspx", QSBuilder.EncryptedString);
	}

	#region Properties
	/// <summary>
	/// Access the master page we need to present for this particular page
	/// </summary>
	public new BaseMasterPage Master
	{
		get
		{
			return (BaseMasterPage)base.Master;
		}
	}
	#endregion Properties
}
