/*
 * Builds a JSON view model for the reservation summary e-mail screen on first load, and sends the
 * same confirmation by e-mail on a client callback. Page_Load reads the reservation and process
 * template ids from the decrypted query string on every request. The callback runs after Load, so
 * it uses the same ids. Both paths load the data set with ViewReservationSummaryLoadData and build
 * the HTML with DetailsBuilder.BuildConfirmation, so the sent body matches the preview. The
 * callback's answer is the master page's message text, held in _callbackResult between
 * RaiseCallbackEvent and GetCallbackResult.
 */
using System;
using System.Globalization;
using System.Linq;
using Obbevo.Core;
using System.Web;
using System.Web.UI;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;

using Newtonsoft.Json;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.UserDefinedFields;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// Entry point to the reservation summary e-mail page; there is no view on the server, it only builds the view model for the client
    /// </summary>
    public partial class ViewReservationSummary : BasePage, ICallbackEventHandler
    {
        /// <summary>
        /// Both stay -1 until Page_Load reads them from the query string.
        /// </summary>
        int _processTemplateId = -1;
        int _reservationId = -1;

        public string ViewModelData { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Master.SuppressHelpText();

            var qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
            GetItemFromQueryString(ref _processTemplateId, "ProcessTemplateId", qs, true);
            GetItemFromQueryString(ref _reservationId, "ReservationId", qs, true);

            // A callback is a postback, so this block runs only on the first request, and the
            // callback path skips building the view model.
            if (!Page.IsPostBack)
            {
                var ds = ReservationsDatabase.ViewReservationSummaryLoadData(_reservationId, Obbevo.Core.Utilities.GetInt(ConfirmationWebTemplateFormats.Detail), _processTemplateId);

                // When the data set has nine tables, the ninth supplies the sender and contact
                // columns; otherwise the eighth does. A missing or empty table sends the user to
                // the NoAccessToItem error.
                var dt = ds.Tables.Count== 9 ? ds.Tables[8] : ds.Tables[7];

                if (dt == null || dt.Rows.Count == 0)
                {
                    Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoAccessToItem");
                    return;
                }

                // The second table must hold a row: its EventName becomes the breadcrumb here and
                // the subject in the callback.
                if (ds.Tables[1].Rows.Count == 0)
                {
                    Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoReportSetupId");
                    return;
                }


                var viewMode = new ReservationSummaryEmailViewModel()
                {
                    ReservationId = _reservationId,
                    TemplateId = _processTemplateId
                };

                // The current user is always the first recipient. The group, contact and alternate
                // contact addresses follow only when they are non-empty and not already listed.
                // Both sides are lowercased for that check, so a group address equal to the user's
                // in different case is not added twice.
                viewMode.Emails.Add(new Recipient(WebUser.Name, WebUser.EmailAddress.ToLowerInvariant()));
                if(!string.IsNullOrEmpty(dt.Rows[0]["GroupEmail"].ToString()))
                {
                    if(!viewMode.Emails.Any(em => em.EmailAddress.ToLowerInvariant() == dt.Rows[0]["GroupEmail"].ToString().ToLowerInvariant()))
						viewMode.Emails.Add(new Recipient(dt.Rows[0]["GroupName"].ToString(), dt.Rows[0]["GroupEmail"].ToString().ToLowerInvariant() ));
				}
                if(!string.IsNullOrEmpty(dt.Rows[0]["ContactEmail"].ToString()))
                {
					if (!viewMode.Emails.Any(em => em.EmailAddress.ToLowerInvariant() == dt.Rows[0]["ContactEmail"].ToString().ToLowerInvariant()))
						viewMode.Emails.Add(new Recipient(dt.Rows[0]["PrimaryContact"].ToString(), dt.Rows[0]["ContactEmail"].ToString().ToLowerInvariant()));
				}
                if(!string.IsNullOrEmpty(dt.Rows[0]["AltContactEmail"].ToString()))
                {
					if (!viewMode.Emails.Any(em => em.EmailAddress.ToLowerInvariant() == dt.Rows[0]["AltContactEmail"].ToString().ToLowerInvariant()))
						viewMode.Emails.Add(new Recipient(dt.Rows[0]["AltContact"].ToString(), dt.Rows[0]["AltContactEmail"].ToString().ToLowerInvariant()));
				}
                

                Page.ClientScript.RegisterHiddenField("ems_CurrentUserEmail", WebUser.EmailAddress);

                // BuildConfirmation builds its reservation link from QSBuilder, so ReservationId
                // must be set first.
                QSBuilder ["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);

                viewMode.ConfirmationHtml = DetailsBuilder.BuildConfirmation(ds, Resources.ScreenText.ResourceManager, ServerApi.ReservationLink(QSBuilder), false, false, ConfirmationWebTemplateFormats.Detail);

                QSBuilder["ReservationId"] = _reservationId.ToString();

                viewMode.NameOfSender = dt.Rows[0]["NameOfSender"].ToString();
                viewMode.EmailOfSender = dt.Rows[0]["EmailOfSender"].ToString();


                viewMode.BreadcrumbText = ds.Tables[1].Rows[0]["EventName"].ToString();
                // The link carries QSBuilder's encrypted query string, which includes
                // ReservationId.
                viewMode.ReservationSummaryLink = $"ReservationSummary.aspx?{QSBuilder.EncryptedString}";
                viewMode.NoToAddressMessage = HttpUtility.HtmlEncode(Resources.Messages.NoToAddresses);
                viewMode.AllowEmail = Emailer.HaveEmailParameters;


                // The model reaches the client as this JSON string in ViewModelData.
                ViewModelData = JsonConvert.SerializeObject(viewMode);
            }
        }

        public new BaseMasterPage Master => (BaseMasterPage)base.Master;

        #region callback
        /// <summary>
        /// RaiseCallbackEvent sets this, and ASP.NET then calls GetCallbackResult in the same
        /// request to return it.
        /// </summary>
        private string _callbackResult;

        public string GetCallbackResult()
        {
            return _callbackResult;
        }

        /// <summary>
        /// Sends the confirmation built as on the page to the recipients the user chose ("recipients": addresses separated
        /// by ";") through the Emailer, and answers the message to show: sent to all of them, or the problem sending.
        /// </summary>
        public void RaiseCallbackEvent(string eventArgument)
        {
            base.RaiseCallbackEvent(eventArgument);
            // When ProcessCallback is false, the base class's result is passed back and no mail is
            // sent.
            if (!ProcessCallback)
            {
                _callbackResult = base.GetCallbackResult();
                return;
            }
            var m = Master.MessageToUser;
            try
            {
                // The data is reloaded here rather than taken from the client's model, using the
                // ids read in Page_Load.
                var ds = ReservationsDatabase.ViewReservationSummaryLoadData(_reservationId, Obbevo.Core.Utilities.GetInt(ConfirmationWebTemplateFormats.Detail), _processTemplateId);
                var dt = ds.Tables.Count == 9 ? ds.Tables[8] : ds.Tables[7];
                QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
                // The sender address and subject are HTML-decoded from the data; the sender name
                // is used as stored.
                var msg = new System.Net.Mail.MailMessage
                {
                    From = new System.Net.Mail.MailAddress(HttpUtility.HtmlDecode(dt.Rows[0]["EmailOfSender"].ToString()), dt.Rows[0]["NameOfSender"].ToString()),
                    IsBodyHtml = true,
                    Body = DetailsBuilder.BuildConfirmation(ds, Resources.ScreenText.ResourceManager, ServerApi.ReservationLink(QSBuilder), false, false, ConfirmationWebTemplateFormats.Detail),
                    Subject = HttpUtility.HtmlDecode(ds.Tables[1].Rows[0]["EventName"].ToString())
                };
                // Recipients come from the "recipients" callback parameter, split on ';' with
                // empty parts dropped, so "a;;b;" yields two addresses. An address that
                // MailAddressCollection cannot parse throws and ends in the warning below.
                foreach (string recipient in _callbackParameters["recipients"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    msg.To.Add(recipient);
                }
                // A false result from SendEmail and any exception both show the same
                // ProblemSendingResSummary warning; exceptions are also logged under
                // "ViewReservationSummary".
                if (Emailer.SendEmail(msg))
                    m.SetInformation("Email was sent to all selected recipients.");
                else
                    m.SetWarning(Resources.Messages.ProblemSendingResSummary);
            }
            catch (Exception ex)
            {
                Obbevo.ExceptionHandling.ExceptionPrep.LogError(ex, "ViewReservationSummary");
                m.SetWarning(Resources.Messages.ProblemSendingResSummary);
            }

            // The answer is whatever message SetInformation or SetWarning left on the master page.
            _callbackResult = Master.OutMessage;
        }
        #endregion callback

    }

}
