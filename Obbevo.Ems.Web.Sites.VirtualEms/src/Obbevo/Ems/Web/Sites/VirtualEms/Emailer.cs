/*
 * Sends mail over SMTP using server, account, SSL and port settings from EmsParameters, and
 * reports the outcome as a bool instead of throwing. The string overloads build a MailMessage and
 * pass it to SendEmail(MailMessage), which sets up a new SmtpClient for each call. Both layers
 * catch exceptions, log them through ExceptionPrep and return false, and false is also returned
 * without sending when no mail server is set.
 */
using System;
using System.Collections.Specialized;
using System.Net.Mail;
using System.Net;
using System.Text;
using Obbevo.ExceptionHandling;
using Obbevo.Ems.Configuration;
using Resources;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
	public class Emailer
	{
		public Emailer() { }
		/// <summary>Return true if this function can attempt to send an email.</summary>
		public static bool HaveEmailParameters {
			get { return !String.IsNullOrEmpty(EmsParameters.MailServer); }
		}

		/// <summary>
		/// Returns true only when Send completes without throwing.
		/// </summary>
		public static bool SendEmail(MailMessage message) {
			if (HaveEmailParameters) {
				try {
					String sUsername = EmsParameters.AccountForEmail, sPassword = EmsParameters.PasswordForEmail;
					var smtp = new SmtpClient(EmsParameters.MailServer);
					// Mono's SmtpClient ignores the delivery method and pickup folder of system.net/mailSettings/smtp: set them from it.
					var config = (System.Net.Configuration.SmtpSection)System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp");
					if (config != null && config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory) {
						smtp.DeliveryMethod = config.DeliveryMethod;
						smtp.PickupDirectoryLocation = config.SpecifiedPickupDirectory.PickupDirectoryLocation;
					}
					// Credentials are set only when both account and password are non-empty;
					// otherwise the client keeps its defaults.
					if (!String.IsNullOrEmpty(sUsername) && !String.IsNullOrEmpty(sPassword)) {
						smtp.UseDefaultCredentials = false;
						smtp.Credentials = new NetworkCredential(sUsername, sPassword);
					}

					if (EmsParameters.SmtpUseSsl) {
						smtp.EnableSsl = true;
					}

					// The port is assigned only for values other than 25, leaving the port
					// SmtpClient already has.
					if (EmsParameters.SMTPServerPort != 25) {
						smtp.Port = EmsParameters.SMTPServerPort;
					}

					smtp.Send(message);
					return true;
				} catch (Exception ex) {
					// The log records the server and account name but not the password.
					var nvc = new NameValueCollection();
					nvc.Add("Mailserver", EmsParameters.MailServer);
					nvc.Add("AuthenticatingAccount", EmsParameters.AccountForEmail);
					ExceptionPrep.LogError(ex, "Emailer", "Error thrown attempting to send the email.", nvc);
					return false;
				}
			} else {
				return false;
			}
		}

		public static bool SendEmail(string to, string fromName, string fromEmail, string bodyOfMessage, bool isBodyHtml, string cc) {
			return SendEmail(to, fromName, fromEmail, bodyOfMessage, isBodyHtml, cc, String.Empty);
		}

		/// <summary>
		/// Builds a message with one To address and an optional CC; an invalid address throws
		/// inside the try and yields false. An HTML body is wrapped in html and body tags and sent
		/// as two UTF-8 alternate views: a plain-text notice and the HTML, with Body left unset.
		/// The six-argument overload passes an empty subject.
		/// </summary>
		public static bool SendEmail(string to, string fromName, string fromEmail, string bodyOfMessage, bool isBodyHtml, string cc, string subject) {
			try {
				var message = new MailMessage(new MailAddress(fromEmail, fromName), new MailAddress(to));

				if (!String.IsNullOrEmpty(cc))
					message.CC.Add(cc);

				message.IsBodyHtml = isBodyHtml;
				if (isBodyHtml) {
					bodyOfMessage = @"<html><body>" + bodyOfMessage + @"</body></html>";
					message.BodyEncoding = message.SubjectEncoding = Encoding.UTF8;
					message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Messages.ConfirmationOnlyAvailableAsHTML, Encoding.UTF8, "text/plain"));
					message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(bodyOfMessage, Encoding.UTF8, "text/HTML"));
				} else {
					message.Body = bodyOfMessage;
				}

				message.Subject = subject;
				return SendEmail(message);
			} catch (Exception ex) {
				ExceptionPrep.LogError(ex, "SendEmail");
				return false;
			}
		}
	}
}
