/*
 * Builds and sends the HTML confirmation email for a reservation and returns the sent MailMessage,
 * or null when nothing was sent. The body comes from DetailsBuilder and carries a link to
 * LinkLander.aspx with an encrypted query string. addEmailToMsg picks the recipients using
 * per-field options from the same DataSet. Sending is skipped when email parameters are missing,
 * the web user has opted out, or the first table of confirmation data is empty.
 */
using System;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Resources;
using Obbevo.Core;
using System.Data;
using Obbevo.Web.Core;
using Obbevo.Data;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class ReservationConfirmationEmailer
    {
        public MailMessage SendReservationConfirmation(ConfirmationWebTemplateFormats format, int reservationId, int templateId, int reportSetupId, SecureQueryString qsBuilder, string emailOfSender, string nameOfSender, string subject, VirtualIdentity webUser)
        {
            MailMessage result = null;

            if (Emailer.HaveEmailParameters && !webUser.EmailOptOut)
            {
                DataSet ds = ReservationsDatabase.GetConfirmationData(reservationId, Utilities.GetInt(format), templateId, reportSetupId);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    // These keys are set on the caller's qsBuilder before EncryptedString is read,
                    // so they are part of the encrypted link.
                    qsBuilder["ReservationId"] = reservationId.ToString();
                    string[] data = DatabaseFactory.GetActiveServerAndDBNames();
                    qsBuilder["dbs"] = data[0];
                    qsBuilder["dbn"] = data[1];
                    var UrlToEncode = EmsParameters.VirtualUrl + "/LinkLander.aspx?" + qsBuilder.EncryptedString;

                    var sbMessage = DetailsBuilder.BuildConfirmation(ds, ScreenText.ResourceManager, UrlToEncode, false, false, format);

                    var msg = new MailMessage();

                    msg.From = new MailAddress(HttpUtility.HtmlDecode(emailOfSender), nameOfSender);
                    msg.IsBodyHtml = true;
                    msg.Body = sbMessage;
                    msg.Subject = subject;

                    DataRow drDetails = ds.Tables["ResDetails"].Rows[0];

                    DataTable EmailOptions = ds.Tables["SuppressPricing"];

                    // Each of the four addresses is checked for To and then for CC under its own
                    // option name. Duplicates are checked only within one list, so the same
                    // address can land in both To and CC.
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(drDetails["GroupEmailAddress"].ToString()), "EmailToGroup", true);
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(drDetails["EmailAddress"].ToString()), "EmailToContact", true);
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(drDetails["AltEmailAddress"].ToString()), "EmailToAltContact", true);
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(webUser.EmailAddress), "EmailToWebUser", true);
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(drDetails["GroupEmailAddress"].ToString()), "EmailCCGroup", false);
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(drDetails["EmailAddress"].ToString()), "EmailCCContact", false);
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(drDetails["AltEmailAddress"].ToString()), "EmailCCAltContact", false);
                    addEmailToMsg(msg, EmailOptions, HttpUtility.HtmlDecode(webUser.EmailAddress), "EmailCCWebUser", false);

                    // If no option enabled any recipient, the web user becomes the sole To
                    // address.
                    if (msg.To.Count == 0 && msg.CC.Count == 0)
                    {
                        msg.To.Add(HttpUtility.HtmlDecode(webUser.EmailAddress));
                    }
                    Emailer.SendEmail(msg);
                    result = msg;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the address to To or CC only when options has exactly one row for fieldName and its
        /// FieldValue is -1; e.g. EmailCCContact with FieldValue 0, or two EmailCCContact rows,
        /// adds nothing. Empty addresses are skipped before the lookup.
        /// </summary>
        private void addEmailToMsg(MailMessage msg, DataTable options, string email, string fieldName, bool isTo)
        {
            if (!String.IsNullOrEmpty(email))
            {
                //Filter where only one
                var dvFiltered = new DataView(options, "FieldName = '" + fieldName + "'", String.Empty, DataViewRowState.CurrentRows);
                if (dvFiltered.Count == 1 && Utilities.GetInt(dvFiltered[0]["FieldValue"]) == -1)
                {
                    //If not there then add it
                    var m = new System.Net.Mail.MailAddress(email);
                    if (isTo)
                    {
                        if (!msg.To.Contains(m))
                        {
                            msg.To.Add(email);
                        }
                    }
                    else
                    {
                        if (!msg.CC.Contains(m))
                        {
                            msg.CC.Add(email);
                        }
                    }
                }
            }
        }
    }
}
