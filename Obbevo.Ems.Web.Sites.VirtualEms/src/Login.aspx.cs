/*
 * Handles sign-in visits and links that carry a reservation or booking. Page_Load reads the
 * encrypted query string. With no reservation or booking id it sends a signed-in user to
 * Default.aspx; otherwise it calls redirectUser. For an active, validated user, redirectUser
 * routes to the summary, cancel, check-in or reconfirm page. For anyone else it may store a
 * routing cookie for SAML sign-in, or sign the booking's owner in through handleLogin, which maps
 * each LoginResult to a message or redirect. OnPreRender warns when the default web template is 0.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.WebText;
using Obbevo.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Resources;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Web;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Web.Core.Utilities;

public partial class ObbevoLogin : BasePage
{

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

	#region PageEvents

	private int _reservationId = -1;
	private int _bookingId = -1;
	private string _action;
	private int _statusId;
	/// <summary>
	/// Set once a link sign-in has run; while true, Page_Load skips its redirects to Default.aspx,
	/// so the message left by handleLogin can be shown.
	/// </summary>
	private bool _linkLoginFailed;
	protected bool Timeout;

	protected override void OnInit(EventArgs e)
	{
		base.OnInit(e);
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		SetDefaultHelpLookupKey("VemsLoginHelp");
        Master.RegisterPageCss("login");
        NameValueCollection decryptedQueryStrings = Obbevo.Web.Core.Utilities.DecryptedQueryString;
		// Convert.ToBoolean treats a missing value as false, parses "true" or "false" in any case,
		// and throws FormatException for any other text.
		Timeout = Convert.ToBoolean(GetItemFromQueryString("Timeout", decryptedQueryStrings, false));
        if (Timeout)
        {
            // A timed-out visit marks the client as signed out in EMSCookie.
            SetCookie("EMSCookie", "loggedIn", "0");
        }

		GetItemFromQueryString(ref _reservationId, "ReservationId", decryptedQueryStrings, false);
		GetItemFromQueryString(ref _bookingId, "BookingId", decryptedQueryStrings, false);
		GetItemFromQueryString(ref _statusId, "StatusId", decryptedQueryStrings, false);
		_action = GetItemFromQueryString("Action", decryptedQueryStrings, false);

		// Both ids still at -1 means the link carried neither, so this is a plain visit to the
		// sign-in page.
		if (_reservationId == -1 && _bookingId == -1)
		{
			//Navigate to Login screen

			if (WebUser.UserId > 0)
			{
				//Send to default screen they have access to
				Utilities.RedirectUser("Default.aspx");
			}
			else
			{
				//Assume they are legitimate and are coming here to login. 
				//Don't allow them on page either
				AllowedRoles.Add(VemsRoles.login);
			}
		}
		else
		{
			//Navigate to Reconfirm screen
			redirectUser(false);
			//Not signed in: the sign-in form on Default keeps the link and follows it once the user signs in
			if (!_linkLoginFailed)
				Utilities.RedirectUser("Default.aspx", Request.Url.Query.TrimStart('?'));
		}

		// Unless a link sign-in has run, every path reaching here is sent on to Default.aspx,
		// including a signed-out visitor who was just given the login role.
		if (!_linkLoginFailed)
			Utilities.RedirectUser("Default.aspx");
	}

	protected override void OnPreRender(EventArgs e)
	{
		base.OnPreRender(e);
		// A DefaultWebTemplate of 0 puts the invalid-default-template warning on every render of
		// the page.
		if (EmsParameters.DefaultWebTemplate == 0)
		{
			Master.OutMessage = Messages.LoginInvalidDefaultSecurityTemplate;
		}
	}
	#endregion

	private void redirectUser(bool sendToDefault)
	{
		// Link routing applies only to a signed-in user who is active and validated; anyone else
		// goes to the sign-in branches further down.
		if ((WebUser.UserId > 0) && (WebUser.SecurityState == UserSecurityState.Active) && (WebUser.Validated))
		{
			if (_reservationId > 0)
			{
				// A reservation link opens the summary only for the reservation's owner; for
				// anyone else sendToDefault is forced, so the user lands on Default.aspx.
				if (ReservationsDatabase.DoesWebUserOwnReservation(_reservationId))
				{
					QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
					Utilities.RedirectUser("ReservationSummary.aspx", QSBuilder.EncryptedString);
				}
				else
				{
					sendToDefault = true;//Security what security?  Make sure they can edit THIS reservation.
				}
			}
			else if (_bookingId > 0)
			{
				// Here _reservationId may still be -1, since a positive one took the branch above;
				// the check-in path replaces it from the booking row.
				QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
				QSBuilder["BookingId"] = _bookingId.ToString(CultureInfo.InvariantCulture);

				// The comparison ignores case, and a null action compares as unequal, so a missing
				// action falls through to the reconfirm page.
				if (StringComparer.OrdinalIgnoreCase.Compare(_action, "cancel") == 0)
				{
					Utilities.RedirectUser("CancelBookings.aspx", QSBuilder.EncryptedString);
				}
				else if (StringComparer.OrdinalIgnoreCase.Compare(_action, "checkin") == 0)
				{

					DataTable bookingInfoTable = ReservationsDatabase.GetBookingById(_bookingId);
					Booking booking = new Booking();
					if (bookingInfoTable != null && bookingInfoTable.Rows.Count > 0)
					{
						booking.Load(bookingInfoTable.Rows[0]);
						if (_reservationId <= 0)
							_reservationId = Obbevo.Core.Utilities.GetInt(bookingInfoTable.Rows[0]["ReservationID"]);

						QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);

						// Check-in is allowed only while the booking's GMT end time is still in
						// the future and its status type is BookedSpace; otherwise the summary
						// shows the check-in-unavailable notice.
						if (booking.GmtEnd > DateTime.UtcNow && booking.StatusType == StatusType.BookedSpace)
						{
							//Allow Checkin
							ReservationsDatabase.ReservationSummaryBookingCheckin(0, _bookingId, 1, -1, String.Empty);
							QSBuilder["ShowCheckInSuccess"] = "1";
							Utilities.RedirectUser("ReservationSummary.aspx", QSBuilder.EncryptedString);
						}
						else
						{
							//Show they can not checkin cause it's overdue
							QSBuilder["ShowCheckInUnavailable"] = "1";
						}
					}
					else
					{
						//booking doesn't exist.
						QSBuilder["ShowCheckInUnavailable"] = "1";
					}

					// Covers both unavailable cases, carrying the flag to the summary page.
					Utilities.RedirectUser("ReservationSummary.aspx", QSBuilder.EncryptedString);
				}
				else
				{
					QSBuilder["StatusId"] = _statusId.ToString(CultureInfo.InvariantCulture);
					Utilities.RedirectUser("ReconfirmBookings.aspx", QSBuilder.EncryptedString);
				}
			}

			if (sendToDefault)
				Response.Redirect("Default.aspx", true);//Must abort thread
		}
		else
		{

			if (_reservationId > 0)
			{
				bool usingSaml = false;
				// A missing or unparsable useSaml setting leaves usingSaml false.
				bool.TryParse(ConfigurationManager.AppSettings["useSaml"], out usingSaml);
				if (usingSaml)
				{
					//get rid of the current cookie and then create a new one overriding container.
					HttpCookie EntireCookie = Request.Cookies["EmsRoutingCookie"];
					if (EntireCookie == null)
					{
						EntireCookie = new HttpCookie("EmsRoutingCookie");
					}
					else
					{
						Response.Cookies.Remove("EmsRoutingCookie");
					}

					EntireCookie["reservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
					EntireCookie["action"] = _action;
					EntireCookie["bookingId"] = _bookingId.ToString(CultureInfo.InvariantCulture);
					// The routing cookie keeps the reservation, action and booking id for five
					// minutes while the user signs in at LoginUrl.
					EntireCookie.Expires = DateTime.Now.AddMinutes(5);
					Response.Cookies.Add(EntireCookie);

					Utilities.RedirectUser(LoginUrl);

				}
			}
			// When links do not require authentication, the booking's owner is signed in by login
			// key with an empty password.
			if (_bookingId > 0 && !EmsParameters.RequireAuthenticationFromLink)
			{
				string bookingUserId = SecurityDatabase.GetLoginKeyForBooking(_bookingId);
				handleLogin(bookingUserId, string.Empty);
				_linkLoginFailed = true;
			}


		}
	}

	private void handleLogin(string userId, string pwd)
	{
		// Logon fills WebUser.LoginResult and SecurityState, which the switch below reads; any
		// result not listed leaves no message.
		this.SecurityObject.Logon(userId, -1, pwd, WebUser, License.AllowedNumberOfWebUsers);
		switch (WebUser.LoginResult)
		{
			case LoginResult.LoginSuccess:
				{
					switch (WebUser.SecurityState)
					{
						case UserSecurityState.Active:
							{
								// redirectUser(true) ends on Default.aspx whenever no link route
								// redirects first.
								SetPrincipal(WebUser);
								SetCookie("EMSCookie", "loggedIn", "1");
								redirectUser(true);
							}
							break;
						case UserSecurityState.Pending:
							{
								Master.OutMessage = Messages.LoginAccountPending;
							}
							break;
						case UserSecurityState.Inactive:
							{
								Master.OutMessage = Messages.LoginAccountInactive;
							}
							break;
					}
				}
				break;
			case LoginResult.AmbiguousUserFound:
				{
					Master.OutMessage = Messages.LoginAmbigous;
					Master.OutMessageTitle = "Authentication Error";
				}
				break;
			case LoginResult.InvalidPassword:
				{
					Master.OutMessage = Messages.LoginInvalidPassword;
					Master.OutMessageTitle = "Authentication Error";
				}
				break;
			case LoginResult.UserNotFound:
				{
					Master.OutMessage = Messages.LoginUserNotFound;
					Master.OutMessageTitle = "Authentication Error";
				}
				break;

			case LoginResult.NoWebUserDatabaseRecord:
				{
					// The principal is set before the redirect even though no web user record
					// exists, so AccountManagement.aspx sees the signed-in identity.
					SetPrincipal(WebUser);
					Utilities.RedirectUser("AccountManagement.aspx");
				}
				break;
			case LoginResult.DirectoryServiceAuthenticationFailure:
				{
					Master.OutMessage = Messages.LoginDirectoryServiceFailure;
					Master.OutMessageTitle = "Authentication Error";
				}
				break;
			case LoginResult.UserNotValidated:
			case LoginResult.ResetPassword:
				{
					// The hash is built from the sign-up confirmation key and the user's email and
					// id, and is placed in a link that calls vems.sendEmail.
					string hash = GenerateQsHash("SignUpConfirmation", WebUser.EmailAddress, WebUser.UserId.ToString());
					Master.OutMessage = string.Format(Messages.LoginUserNotValidated, "<a role=\"button\" href=\"#\" onclick=\"vems.sendEmail('" + hash + "')\">" + Messages.LoginUserNotValidatedLink + "</a>");
					Master.OutMessageTitle = "Authentication Error";
				}
				break;
		}
	}
}
