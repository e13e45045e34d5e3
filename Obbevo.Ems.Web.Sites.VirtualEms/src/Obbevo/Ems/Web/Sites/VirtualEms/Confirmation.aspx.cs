// The page ForgotPassword and a new account lead to (BasePage.GenerateConfirmationUrl): for password assistance it
// e-mails the link to reset the password (ServerApi.SendEmail → ChangePassword.aspx), for a created account the
// activation link (→ MobileLink.aspx), for a requested account the notice that the request was received, to the
// address asked for and says so.
using System;
using Obbevo.Ems.Web.Sites.VirtualEms.Constants;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class Confirmation : BasePage
    {
        protected string EmailAddress;
        protected string Heading;
        protected bool EmailSent;

        protected void Page_Load(object sender, EventArgs e)
        {
            var qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
            EmailAddress = qs["ConfirmEmail"];
            string emailType;
            switch (qs["ConfirmType"])
            {
                case ConfirmationTypes.PasswordAssistance:
                    emailType = EmailTypes.PasswordReset;
                    break;
                case ConfirmationTypes.CreateAccount:
                    emailType = EmailTypes.SignUpConfirmation;
                    break;
                case ConfirmationTypes.RequestAccount:
                    emailType = EmailTypes.SignUpRequest;
                    break;
                default:
                    emailType = null;
                    break;
            }
            Heading = emailType == EmailTypes.SignUpConfirmation || emailType == EmailTypes.SignUpRequest ? Resources.PageTitles.Confirmation : Resources.PageTitles.PasswordAssistance;
            Page.Title = Heading;
            EmailSent = emailType != null && !IsPostBack;
            if (EmailSent)
                ServerApi.SendEmail(GenerateQsHash(emailType, EmailAddress, qs["WebUserId"]));
        }
    }
}
