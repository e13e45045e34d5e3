/*
 * Starts password assistance for a visitor who is not signed in. Page_Load refuses signed-in users
 * and sites without email settings or password emailing. It shows the captcha unless the
 * disableCaptcha app setting is "true" in any letter case; a missing setting counts as an empty
 * string, so the captcha shows by default. On Continue the captcha must be valid whenever it is in
 * use, and then the browser goes to the confirmation URL built for the entered email.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Security;
using Obbevo.Web;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using DevExpress.Web;
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using Utilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    partial class ForgotPassword : Obbevo.Ems.Web.Sites.VirtualEms.BasePage
    {
        #region Properties
        public new BaseMasterPage Master
        {
            get
            {
                return (BaseMasterPage)base.Master;
            }
        }
        #endregion

        #region Event Handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Title = Resources.PageTitles.PasswordAssistance;
            Master.SuppressHelpText();

            // A UserId of -1 is treated as no signed-in user; any other value gets the no-access
            // error.
            if (WebUser.UserId != -1 ||
                !Emailer.HaveEmailParameters ||
                !EmsParameters.AllowEmailMyPassword)
            {
                Utilities.RedirectToExpectedError("NoPageAccess");
                return;
            }

            // setup captcha
            CaptchaCtl.ValidationSettings.ErrorText = Resources.Messages.EnterValidCode;

            // check for how the captcha control will behave
            CaptchaCtl.Visible = !StringComparer.InvariantCultureIgnoreCase.Compare("true", ConfigurationManager.AppSettings["disableCaptcha"]
                ?? "").Equals(0);
        }

        protected void btnContinue_Click(object sender, EventArgs e)
        {
            // The captcha check below uses the same disableCaptcha comparison as Page_Load,
            // lowercasing the value first, so when the captcha is disabled any entered email goes
            // on to the redirect.
            var email = inputEmail.Value;



            // only validate the captcha if they are using it
            if (!StringComparer.InvariantCultureIgnoreCase.Compare("true", (ConfigurationManager.AppSettings["disableCaptcha"]
                ?? "").ToLower()).Equals(0)
                && !CaptchaCtl.IsValid)
            {
                // An invalid captcha ends the handler with no redirect, so the page renders again
                // with the captcha's error text.
                return;
            }
            Response.Redirect(BasePage.GenerateConfirmationUrl("PasswordAssistance", email, "-1", "Confirmation.aspx"));
        }
        #endregion
    }
}
