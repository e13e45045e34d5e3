/*
 * Streams a stored file attachment back to the browser as a download. ProcessRequest reads the
 * connection name, stored procedure, cookie name, attachment id and image-table flag from the
 * decrypted query string, then gets the current user id from the forms authentication cookie named
 * there. HttpHandlersDatabase.GetAttachment runs the procedure and returns an open reader, which
 * ProcessRequest reads, writes out and closes in its finally block. Failures are logged and turned
 * into a redirect to an error page.
 */
#region Using Statements

using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using Obbevo.Security;
using Obbevo.ExceptionHandling;
using Obbevo.Web.Core;

#endregion

namespace Obbevo.Web.HttpHandlers {
    /// <summary>
    /// Retrieves and returns the requested file attachment from the attachment database.
    /// </summary>
    public class AttachmentHandler: IHttpHandler, IReadOnlySessionState {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context) {
            if(context == null) {
                throw new ArgumentNullException("context",Resources.ContextIsNull);
            }
            NameValueCollection parameters = Utilities.DecryptedQueryString;
            string connName = BasePage.GetItemFromQueryString("ConnectionName", parameters, false);
            string sprocName = BasePage.GetItemFromQueryString("StoredProcName", parameters, false);
            string cookieName = BasePage.GetItemFromQueryString("authCookieName", parameters, false);
            // -1 is the sentinel that the check below treats as no attachment requested.
            int AttachmentId = -1;
            int FromImageTable = 0;
            BasePage.GetItemFromQueryString(ref AttachmentId, "AttachmentId", parameters, false);
            BasePage.GetItemFromQueryString(ref FromImageTable, "FromImageTable", parameters, false);
            // Any missing required value ends the request with an empty response and no error.
            if(string.IsNullOrEmpty(connName) || string.IsNullOrEmpty(sprocName) || AttachmentId == -1 || string.IsNullOrEmpty(cookieName)) {
                return;
            }

            // decrypt the cookie and get the user Id
            int currentUserId = -1;
            // With no cookie, an empty value or a null ticket, the user id stays -1 and is still
            // passed to the stored procedure.
            HttpCookie cookie = context.Request.Cookies[cookieName];
            if(cookie != null && cookie.Value != null && cookie.Value.Length > 0) {
                FormsAuthenticationTicket authTicket = FormsAuthentication.Decrypt(cookie.Value);
                if(authTicket != null) {
                    CookieData securityUser = WebHelpers.Deserialize(authTicket.UserData);
                    currentUserId = securityUser.CurrentUserId;
                }
            }

            IDataReader reader = null;
            try {
                // attempt to get the attachment
                reader = HttpHandlersDatabase.GetAttachment(connName, sprocName, AttachmentId, currentUserId, FromImageTable);
                // Only the first row is used, and no row means an empty response. StoredFile must
                // hold a byte array, or the cast throws into the catch below.
                if(reader.Read()) {
                    using(System.IO.MemoryStream ms = new System.IO.MemoryStream((byte[])reader["StoredFile"])) {
                        byte[] buffer = ms.ToArray();
                        ms.Close();
                        // The force-download type and attachment disposition ask the browser to
                        // save the file under its stored FileName rather than display it.
                        HttpContext.Current.Response.ContentType = "application/force-download";
                        HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment; filename=\"" + reader["FileName"].ToString() + "\"");
                        HttpContext.Current.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    }
                }
            } catch(Exception ex) {
                // handle logging and error out
                ExceptionPrep.LogError(ex, "Process Request in attachment handler");
                Utilities.RedirectToExpectedError("ErrorLoadingAttachment");
            } finally {
                // The reader is closed on every path, including after the redirect, because
                // GetAttachment leaves ownership of it to the caller.
                if(reader != null) {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// The handler keeps no per-request fields, so ASP.NET may reuse one instance across
        /// requests.
        /// </summary>
        public bool IsReusable {
            get {
                return true;
            }
        }

        #endregion
    }
    internal class HttpHandlersDatabase {
        private HttpHandlersDatabase() { }

        /// <summary>
        /// Returns the open reader, which the caller must close. A fromImageTable of 1 becomes
        /// true; 0 or any other value becomes false.
        /// </summary>
        internal static IDataReader GetAttachment(string connectionName, string storedProcedure, int attachmentId, int userId, int fromImageTable) {
            Data.Database dbase = Data.DatabaseFactory.CreateDatabase(connectionName);
            System.Data.Common.DbCommand command = dbase.GetStoredProcCommand(storedProcedure);
            dbase.AddInParameter(command, "attachmentId", DbType.Int32, attachmentId);
            dbase.AddInParameter(command, "userId", DbType.Int32, userId);
            dbase.AddInParameter(command, "FromImageTable", DbType.Boolean, (fromImageTable == 1));
            return dbase.ExecuteReader(command);
        }
    }
}
