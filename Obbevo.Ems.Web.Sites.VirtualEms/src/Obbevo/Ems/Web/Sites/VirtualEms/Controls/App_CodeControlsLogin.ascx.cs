/*
 * Code-behind for a login user control that sets its field captions at init and routes users who
 * arrive with reservation or booking ids. For a signed-in, active and validated user, the routing
 * sends them to the reservation summary, cancel, check-in or reconfirm page, or to Default.aspx.
 * Each of these targets gets the query string kept on the hosting page's shared QSBuilder. For
 * anyone else with a reservation id, SAML mode stores the ids in a short-lived routing cookie and
 * redirects to the page's login URL. A booking link that needs no authentication instead calls
 * handleLogin with the booking's login key.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls {

  using System;
  using System.Configuration;
  using System.Data;
  using System.Globalization;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using Obbevo.Configuration;
  using Obbevo.Core;
  using Obbevo.Data;
  using Obbevo.Ems.Configuration;
  using Obbevo.Ems.Security;
  using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
  using Obbevo.Ems.Web.Sites.VirtualEms.Security;
  using Obbevo.Providers.PlanAMeeting.Types;
  using Obbevo.Security;
  using Obbevo.Web.Controls;
  using Obbevo.Web.Core;

  public class Login : UserControl {
    /// <summary>
    /// -1 means no id was given; every routing check tests for values above zero, so 0 is also
    /// treated as absent.
    /// </summary>
    private int _reservationId = -1;
    private int _bookingId = -1;
    private string _action;
    /// <summary>
    /// Written to the query string as StatusId only when a booking link has neither the cancel nor
    /// the checkin action.
    /// </summary>
    private int _statusId;
    protected bool Timeout;
    private BaseMasterPage _masterPage = null;
    private Obbevo.Ems.Web.Sites.VirtualEms.BasePage _basePage = null;
    protected WebText HomeHelp;
    protected Label UserIdLbl;
    protected HtmlGenericControl UserId;
    protected Label PasswordLbl;
    protected DropDownWithLabel DomainList;
    protected Button btnLogin;
    protected LinkButton EmailPassword;

    /// <summary>
    /// Casts the page's master to BaseMasterPage on first use and caches it; a page with another
    /// master type makes the cast throw InvalidCastException.
    /// </summary>
    protected BaseMasterPage Master {
      get {
        if (this._masterPage == null) {
          this._masterPage = (BaseMasterPage)this.Page.Master;
        }

        return this._masterPage;
      }
    }

    /// <summary>
    /// Gets _basePage.
    /// </summary>
    protected Obbevo.Ems.Web.Sites.VirtualEms.BasePage basePage {
      get {
        // Cast once and cached; the control must sit on a page deriving from this BasePage, or the
        // cast throws.
        if (this._basePage == null) {
          this._basePage = (Obbevo.Ems.Web.Sites.VirtualEms.BasePage)this.Page;
        }

        return this._basePage;
      }
    }

    /// <summary>
    /// Raises the init event.
    /// </summary>
    /// <param name="e">Pass to base.</param>
    protected override void OnInit(EventArgs e) {
      base.OnInit(e);

      // The user id caption comes from EmsParameters, while the password caption comes from the
      // screen text resources.
      this.UserIdLbl.Text = EmsParameters.UserIdLabel;
      this.PasswordLbl.Text = Resources.ScreenText.Password;
    }

    protected void Page_Load(object sender, EventArgs e) {
      
    }

    /// <summary>
    /// Redirects a logged in user to the reservation summary of a reservation
    /// found in parameters.
    /// </summary>
    /// <param name="sendToDefault">Boolean if true, send the user to the default page.</param>
    private void redirectUser(bool sendToDefault) {
      // All three must hold: a positive user id, an Active security state and a validated account;
      // otherwise the anonymous branch below runs.
      if (basePage.WebUser.UserId > 0 && basePage.WebUser.SecurityState == UserSecurityState.Active && basePage.WebUser.Validated) {
        if (_reservationId > 0) {
          // Only the owner is sent to the summary; anyone else falls through to Default.aspx
          // through sendToDefault.
          if (ReservationsDatabase.DoesWebUserOwnReservation(_reservationId)) {
            basePage.QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);

            Obbevo.Web.Core.Utilities.RedirectUser("ReservationSummary.aspx", basePage.QSBuilder.EncryptedString);
          } else {
            sendToDefault = true;
          }
        } else if (_bookingId > 0) {
          basePage.QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
          basePage.QSBuilder["BookingId"] = _bookingId.ToString(CultureInfo.InvariantCulture);

          // The action match ignores case, so "Cancel" and "CANCEL" both match; a null action
          // matches neither branch and goes to the reconfirm page.
          if (StringComparer.OrdinalIgnoreCase.Compare(this._action, "cancel") == 0) {
            Obbevo.Web.Core.Utilities.RedirectUser("CancelBookings.aspx", basePage.QSBuilder.EncryptedString);
          } else if (StringComparer.OrdinalIgnoreCase.Compare(this._action, "checkin") == 0) {
            // The reservation id for the summary link is read from the first row of this check-in
            // lookup.
            DataTable dt = ReservationsDatabase.ReservationSummaryBookingCheckin(0, this._bookingId, 1, -1, string.Empty);
            if (this._reservationId <= 0) {
              this._reservationId = Obbevo.Core.Utilities.GetInt(dt.Rows[0]["ReservationID"]);
              basePage.QSBuilder["ReservationId"] = this._reservationId.ToString(CultureInfo.InvariantCulture);
              // Adds ShowCheckInSuccess=1 to the query string for the summary page.
              basePage.QSBuilder["ShowCheckInSuccess"] = "1";
              Obbevo.Web.Core.Utilities.RedirectUser("ReservationSummary.aspx", basePage.QSBuilder.EncryptedString);
            }
          } else {
            basePage.QSBuilder["StatusId"] = this._statusId.ToString(CultureInfo.InvariantCulture);
            Obbevo.Web.Core.Utilities.RedirectUser("ReconfirmBookings.aspx", basePage.QSBuilder.EncryptedString);
          }
        }

        // True when the caller asked for it or the ownership check failed; the true argument ends
        // the response after the redirect.
        if (sendToDefault) {
          this.Response.Redirect("Default.aspx", true);
        }
      } else {
        if (this._reservationId > 0)
        {
          bool useSAML = false;
          // A missing or unparsable useSaml setting leaves useSAML false, because TryParse sets
          // its out value to false on failure.
          bool.TryParse(ConfigurationManager.AppSettings["useSaml"], out useSAML);
          if (useSAML) {
            // Reuses the request's routing cookie when one exists, and first drops any copy
            // already queued on the response, so Add below queues a single cookie.
            HttpCookie cookie = Request.Cookies["EmsRoutingCookie"];
            if (cookie == null) {
              cookie = new HttpCookie("EmsRoutingCookie");
            } else {
              this.Response.Cookies.Remove("EmsRoutingCookie");
            }

            // Example: reservation 42, action "cancel" and booking -1 are stored as three subkeys
            // of one cookie that expires five minutes after server local time.
            cookie["reservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
            cookie["action"] = _action;
            cookie["bookingId"] = _bookingId.ToString(CultureInfo.InvariantCulture);

            cookie.Expires = DateTime.Now.AddMinutes(5);
            this.Response.Cookies.Add(cookie);

            Obbevo.Web.Core.Utilities.RedirectUser((basePage).LoginUrl);
          }
        }

        // This check runs independently of the SAML step above. With a positive booking id and no
        // authentication required from links, it calls handleLogin with the booking's login key
        // and an empty password.
        if (this._bookingId > 0 && !EmsParameters.RequireAuthenticationFromLink) {
          string userId = SecurityDatabase.GetLoginKeyForBooking(this._bookingId);
          this.handleLogin(userId, string.Empty);
        }
      }
    }

    private void handleLogin(string userId, string pwd) {
    }
  }
}
