/*
 * Lets a user set a new password from a link that carries an encrypted query string. Page_Load
 * requires email settings and password emailing to be enabled, then ValidateQueryString checks
 * that the decrypted values describe a PasswordReset for an email with an expiry date; a parsed
 * date in the past sends the request to Confirmation.aspx. The button handler runs the same
 * validation again, encrypts the new password by the configured method, stores it for the email in
 * the link and redirects to Default.aspx with a new PasswordReset confirmation.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Security;
using Obbevo.Web;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using DevExpress.Web;
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using Utilities = Obbevo.Web.Core.Utilities;
namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    partial class ChangePassword : Obbevo.Ems.Web.Sites.VirtualEms.BasePage
    {
        /// <summary>
        /// Set from the ConfirmEmail value in Page_Load and shown through PageHeader; it stays
        /// empty until then.
        /// </summary>
        private string emailAddress = String.Empty;

        #region Properties
        public string PageHeader
        {
            get
            {
                return string.Format(Resources.ScreenText.ResetMyPasswordX, emailAddress);
            }
        }
        #endregion

        #region Event Handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Title = Resources.PageTitles.PasswordAssistance;
            Master.SuppressHelpText();

            if (!Emailer.HaveEmailParameters ||
                !EmsParameters.AllowEmailMyPassword)
            {
                Utilities.RedirectToExpectedError("NoPageAccess");
                return;
            }

            NameValueCollection qs = Utilities.DecryptedQueryString;

            ValidateQueryString();

            emailAddress = qs["ConfirmEmail"];

            DateTime expDate;
            // A date that fails to parse causes no redirect; only a parsed date earlier than the
            // current local time does, and the raw query string is passed on as it came in.
            if (DateTime.TryParse(qs["ConfirmExpDate"], out expDate))
            {
                if (expDate < DateTime.Now)
                {
                    Utilities.RedirectUser("Confirmation.aspx", HttpContext.Current.Request.QueryString.ToString(), true);
                }
            }
        }

        protected void resetPasswordBtn_Click(object sender, EventArgs e)
        {
            // This is a reset of a forgotten password, so no validation is necessary.

            ValidateQueryString();

            string password = passwordInput.Value;
            string verifyPassword = passwordVerify.Value;

            // Mismatched entries end the handler without saving or redirecting, so the page just
            // renders again with no change.
            if (password != verifyPassword)
            {
                return;
            }

            if (EmsParameters.UserPasswordEncryptionMethod == 0)
            {
                password = PasswordHelper.Encrypt(password);
            }
            else // PasswordEncryptionType.TripleDeSCryptography
            {
                password = PasswordHelper.TripleDESEncrypt(password);
            }

            // The address comes from the decrypted link rather than a form field, so the password
            // that changes belongs to the address the link was made for.
            string email = Utilities.DecryptedQueryString["ConfirmEmail"];
            SecurityDatabase.ChangeWebUserPassword(email, password);

            // Redirect to the main page
            SecureQueryString qs = new SecureQueryString();
            qs["ConfirmType"] = "PasswordReset";
            qs["ConfirmEmail"] = email;
            Utilities.RedirectUser("Default.aspx", qs.EncryptedString, true);
        }
        #endregion

        #region Helper Methods
        private void ValidateQueryString()
        {
            NameValueCollection qs = Utilities.DecryptedQueryString;

            // Every check must pass: the raw "data" parameter must be present, and the decrypted
            // values must hold ConfirmEmail, ConfirmExpDate and a ConfirmType of exactly
            // "PasswordReset", compared case-sensitively. The expiry is only checked for presence
            // here; Page_Load compares it with the clock.
            if (string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["data"]) ||
                string.IsNullOrEmpty(qs["ConfirmEmail"]) ||
                string.IsNullOrEmpty(qs["ConfirmType"]) ||
                qs["ConfirmType"] != "PasswordReset" ||
                string.IsNullOrEmpty(qs["ConfirmExpDate"]))
            {
                Utilities.RedirectToExpectedError("NoPageAccess");
                return;
            }
        }
        #endregion

        #region Master
        public new BaseMasterPage Master
        {
            get
            {
                return (BaseMasterPage)base.Master;
            }
        }
        #endregion
    }
}
