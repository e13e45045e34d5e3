// The page ForgotPassword leads to (BasePage.GenerateConfirmationUrl): for password assistance it e-mails the
// link to reset the password (ServerApi.SendEmail → ChangePassword.aspx) to the address asked for and says so.
using System;
using Obbevo.Ems.Web.Sites.VirtualEms.Constants;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class Confirmation : BasePage
    {
        protected string EmailAddress;
        protected bool EmailSent;

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Title = Resources.PageTitles.PasswordAssistance;
            var qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
            EmailAddress = qs["ConfirmEmail"];
            EmailSent = qs["ConfirmType"] == ConfirmationTypes.PasswordAssistance && !IsPostBack;
            if (EmailSent)
                ServerApi.SendEmail(GenerateQsHash(EmailTypes.PasswordReset, EmailAddress, qs["WebUserId"]));
        }
    }
}
