/*
 * Handles the return from an external service provider once an order has been placed there.
 * Page_Load reads ids and a timestamp from the encrypted query string and refuses requests older
 * than a configured window. It then logs the web user on and hands every posted form field to a
 * provider, chosen by booking and category, to obtain an external order reference. With that
 * reference it either creates a new service order with one detail on the booking or updates an
 * existing detail, then redirects to AddServices.aspx. A StringBuilder gathers an HTML-encoded
 * trace of the inputs, which is written out only if a step throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obbevo.ExceptionHandling;
using Resources;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Core;
using Obbevo.Web.Core;
using Obbevo.Providers.ServiceOrders;
using Obbevo.Data;
using Obbevo.Ems.Configuration;
using System.Data;
using Utilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class ExternalServiceListener : BasePage, IExternalRequestHandler
    {
        #region page events

        protected void Page_Load(object sender, EventArgs e)
        {
            Master.SuppressHelpText();

            var sb = new StringBuilder();
            try
            {
                // The -1 and MinValue defaults remain for any key the helper does not set; an
                // isEdit of 0 selects the create path below.
                int categoryId = -1, bookingId = -1, sodId = -1, isEdit = 0;
                string webUserId;
                DateTime startTime = DateTime.MinValue;
                NameValueCollection qs = Utilities.DecryptedQueryString;
                GetItemFromQueryString(ref categoryId, "CategoryId", qs, true);
                GetItemFromQueryString(ref bookingId, "BookingId", qs, true);
                GetItemFromQueryString(ref sodId, "SodId", qs, true);
                GetItemFromQueryString(ref isEdit, "IsEdit", qs, true);
                webUserId = GetItemFromQueryString("WebUserId", qs, true);
                GetItemFromQueryString(ref startTime, "TimeStamp", qs, true);

                //make sure this request isn't more than x time old
                double timeWindow = String.IsNullOrEmpty(ConfigurationManager.AppSettings["ExternalListenerWindow"])
                    ? 15
                    : Obbevo.Core.Utilities.GetDouble(ConfigurationManager.AppSettings["ExternalListenerWindow"]);
                // The timestamp is compared against the current UTC time. With the default window
                // of 15 minutes, which applies when ExternalListenerWindow is unset or empty, a
                // request stamped 10:00 UTC passes until 10:15 UTC and is sent to the
                // RequestTimeViolation error after that.
                if (startTime.AddMinutes(timeWindow) < DateTime.Now.ToUniversalTime())
                {
                    Utilities.RedirectToExpectedError("RequestTimeViolation");
                    return;
                }

                // Trace lines are added before each risky step, so the catch shows how far
                // processing got. Text that came from the request is HTML-encoded because the
                // trace is written straight into the response.
                sb.Append("CategoryId =  " + categoryId + "<br />");
                sb.Append("BookingId =  " + bookingId + "<br />");
                sb.Append("WebUser =  " + Server.HtmlEncode(webUserId) + "<br />");
                sb.Append("RequestStarted =  " + startTime + "<br />");

                // Logs on with the web user id taken from the query string and makes WebUser the
                // current principal before anything is written; WebUser is passed to the booking
                // insert below.
                SecurityObject.Logon(webUserId, 0, string.Empty, WebUser);
                SetPrincipal(WebUser);

                var formVars = new Dictionary<string, object>();
                // Every posted field is copied so the provider can pick its order reference out of
                // the raw form values.
                foreach (string key in Request.Form.AllKeys)
                {
                    formVars.Add(key, Request.Form[key]);
                    sb.Append(Server.HtmlEncode(key) + " = " + Server.HtmlEncode(Request.Form[key]) + "<br />");
                }

                // The provider is named by the first column of the first row of the first table
                // returned for this booking and category. If no row comes back, Rows[0] throws and
                // the catch writes the trace.
                var orderId = ExternalServiceService.GetProvider(
                    ServiceOrdersDatabase.ExternalServiceListenerLoadData(bookingId, categoryId).Tables[0].Rows[0][0].ToString()
                    ).GetExternalReference(formVars);

                sb.Append("ExternalRef = " + Server.HtmlEncode(Convert.ToString(orderId)));

                // An isEdit of 0 creates a new order; any other value updates the detail
                // identified by SodId.
                if (isEdit == 0)
                {
                    //make a new so
                    var so = new ServiceOrder(categoryId);


                    // The external reference is recorded as "OrderId: " followed by the value,
                    // which is the same text the update path writes.
                    var sod = new ServiceOrderDetail(0)
                    {
                        SpecialInstructions = "OrderId: " + orderId
                    };
                    so.ServiceOrderDetails.Add(sod);

                    // The order and the booking are each wrapped in a one-item collection and
                    // serialized to XML for the single database call that attaches them; the
                    // order's own start and end times go with them.
                    BookingsCollection<Booking> booking = new BookingsCollection<Booking>();
                    booking.Add(new Booking(bookingId));

                    ServiceOrdersCollection sos = new ServiceOrdersCollection();
                    sos.Add(so);
                    ServiceOrdersDatabase.AddSoAndSodToBookings(sos.ToXml(),
                                                                booking.ToAddServicesXml(),
                                                                bookingId,
                                                                so.TimeStart,
                                                                so.TimeEnd,
                                                                null,
                                                                null,
                                                                    orderId, WebUser);
                }
                else
                {
                    //update sod
                    ServiceOrdersDatabase.UpdateExternalServiceOrderId(
                        sodId,
                        orderId,
                        "OrderId: " + orderId
                        );
                }



                // BookingId is carried forward, with the reservation and process template the order was
                // placed from, which AddServices.aspx opens.
                AddQuerystringValue("BookingId", bookingId);
                // ReservationId and ProcessTemplateId are copied as-is from the incoming decrypted
                // query string.
                AddQuerystringValue("ReservationId", qs["ReservationId"]);
                AddQuerystringValue("ProcessTemplateId", qs["ProcessTemplateId"]);

                // The response is not ended here: ending it aborts the thread, which the catch below
                // would log as a failed order.
                Utilities.RedirectUser("AddServices.aspx", QSBuilder.EncryptedString, true, false);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing provider row or an unparsable value, is logged,
                // and the trace gathered so far is written instead of redirecting.
                ExceptionPrep.LogError(ex, "ExternalCallbackListener");
                Response.Write(sb.ToString());
            }
        }
        #endregion

        #region accessors
        /// <summary>
        /// Hides the base Master property and returns it cast to BaseMasterPage; the cast throws if
        /// the page runs under a master of another type.
        /// </summary>
        new public BaseMasterPage Master
        {
            get
            {
                return (BaseMasterPage)base.Master;
            }
        }
        #endregion
    }
}
