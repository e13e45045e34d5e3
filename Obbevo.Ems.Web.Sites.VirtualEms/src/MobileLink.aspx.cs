/*
 * Entry point for external links that must log the user in. It reads parameters either from the
 * ordinary decrypted query string or, when a data parameter is present, from the mobile-encrypted
 * form, trying the Rfc2898 key first and then the legacy key. It copies every parameter into
 * QSBuilder, switches the database and keeps the encrypted server and database names in a
 * five-minute routing cookie. It then redirects in priority order: password change, two-factor
 * check, account activation, and finally Default.aspx with the parameters passed on.
 */
using System;
using Obbevo.Security;
using Obbevo.ExceptionHandling;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web.Core;
using System.Web;
using System.Collections.Specialized;
using Obbevo.Web.Controls;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Web.Core.Utilities;

public partial class MobileLink : BasePage, IExternalRequestHandler
{
    /// <summary>
    /// Hides the base Master so callers get a BaseMasterPage; the cast throws for any other master
    /// type.
    /// </summary>
    public new BaseMasterPage Master
    {
        get
        {
            return (BaseMasterPage)base.Master;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        //// No session timeout precheck (as is usually done) as this page must login the user

        bool weakPassword = false;
        // These flags are set inside the try and decide the redirect after it; a logged non-access
        // exception leaves the ones not yet set false.
        bool requireTwoFactor = false;
        bool confirmNeeded = false;

        string ConfirmEmail = string.Empty; 
        string WebuserId = string.Empty;


        // This is the call from the FAB within Outlook or anything on a campus that does not require authentication beyond that
        // which switches the database and handles Mobile Authentication, Confirm Pending Users and Password Expiration
        try
        {
            // This is the call from Outlook or other sources that should be allowed to connect as a mobile request
			string dbServer;
			string dbName;
			string twoFactor;
			string restPort;
			string confirmType;
			NameValueCollection nameValues;

			// The presence of a non-empty data parameter chooses between the two decryption paths.
			if (string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["data"]))
			{
				nameValues = Utilities.DecryptedQueryString;
				dbServer = nameValues["dbs"];
				dbName = nameValues["dbn"];
				twoFactor = nameValues["twofa"];
				restPort = nameValues["rp"];
				confirmType = nameValues["ConfirmType"];
				ConfirmEmail = nameValues["ConfirmEmail"];
				WebuserId = nameValues["WebUserId"];
			}
			else
			{
				// A null result from the Rfc2898 key causes a retry with the legacy key on the
				// same data.
				nameValues = Utilities.GetRequiredDecryptedMobileQueryString(EmsParameters.MobileQueryStringKey, Utilities.KeyType.Rfc2898);
				if (nameValues == null)
				{
					nameValues = Utilities.GetRequiredDecryptedMobileQueryString(EmsParameters.MobileQueryStringKey, Utilities.KeyType.Legacy);
				}
				dbServer = nameValues["dbs"];
				dbName = nameValues["dbn"];
				twoFactor = nameValues["twofa"];
				restPort = nameValues["rp"];
				confirmType = nameValues["ConfirmType"];
				ConfirmEmail = nameValues["ConfirmEmail"];
				WebuserId = nameValues["WebUserId"];
			}
			// Every decrypted key is copied, so the redirect target receives the same parameters
			// re-encrypted through EncryptedString.
			foreach (string key in nameValues.AllKeys)
			{
				this.QSBuilder[key] = nameValues[key];
			}
			      
            // Only the exact value "1" sets the flag; the same holds for twofa below.
            if (!String.IsNullOrEmpty(restPort) && restPort == "1")
            {
                weakPassword = true;
            }

            if (!String.IsNullOrEmpty(twoFactor) && twoFactor == "1")
            {
                requireTwoFactor = true;
            }

			// The match is exact and case-sensitive: "activateaccount" would not trigger
			// activation.
			if (!String.IsNullOrEmpty(confirmType) && confirmType == "ActivateAccount")
			{
				confirmNeeded = true;
			}

            ChangeDatabase(string.Empty, dbServer, dbName);

            // Cache this for Secondary authentication
            HttpCookie cookie = Request.Cookies["EmsRoutingCookie"];
            if (cookie == null)
            {
                cookie = new HttpCookie("EmsRoutingCookie");
            }
            else
            {
                Response.Cookies.Remove("EmsRoutingCookie");
            }

            // Server and database names are TripleDES-encrypted before being stored, and the
            // cookie expires five minutes after the server's local time.
            cookie["dbs"] = Obbevo.Security.PasswordHelper.TripleDESEncrypt(dbServer);
            cookie["dbn"] = Obbevo.Security.PasswordHelper.TripleDESEncrypt(dbName);
            cookie.Expires = DateTime.Now.AddMinutes(5);
            Response.Cookies.Add(cookie);
        }
        catch (System.UnauthorizedAccessException)
        {
            // An access exception goes to the error page and stops here; any other exception is
            // only logged, and the redirects below still run.
            Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
            return;
        }
        catch (Exception ex)
        {
            ExceptionPrep.LogError(ex, "MobileLink");
        }

        // The password change is checked before two-factor, and each removes its own flag key so
        // that it is not sent on.
        if (weakPassword)
        {
            this.QSBuilder.Remove("rp");
            Utilities.RedirectUser("ChangePassword.aspx", this.QSBuilder.EncryptedString);
            return;
        }

        if (requireTwoFactor)
        {
            this.QSBuilder.Remove("twofa");
            Utilities.RedirectUser("TwoFactor.aspx", this.QSBuilder.EncryptedString);
            return;
        }

        if (confirmNeeded)
        {
            // Activation goes ahead only when ValidateUser accepts the confirmation email; the
            // confirmation URL sends the user back to Default.aspx.
            if (VirtualSecurity.ValidateUser(ConfirmEmail))
            {
                Utilities.RedirectUser(BasePage.GenerateConfirmationUrl("ActivateAccount", ConfirmEmail, WebuserId, "Default.aspx"));
            }
            else
            {
                Utilities.RedirectToExpectedError("UserValidationFailed");
            }
        }
        else
        {
            // Check User LOGIN (which changes the database) using the QueryString
            Utilities.RedirectUser("Default.aspx", this.QSBuilder.EncryptedString);
        }
    }
}
