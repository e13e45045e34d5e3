/*
 * Shows a reconfirmation page for one booking and applies the user's choices through a callback.
 * Page_Load reads StatusId and BookingId from the encrypted query string and loads the reservation
 * data for that booking and user. It serializes a ReconfirmBookingsModel into jsonViewModel, with
 * a breadcrumb link back to the reservation summary. When the data has no ReservationDetails rows,
 * the user is sent to a no-access error. The reconfirmBookings callback wraps the selected booking
 * ids in XML, saves them under the page's status id and returns a success message.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Collections.Specialized;
using System.Text;

using Obbevo.Core;
using Obbevo.License;
using Obbevo.Web.Core;
using Obbevo.ExceptionHandling;
using Obbevo.Configuration;
using Obbevo.Security;
using Obbevo.ExceptionHandling;
using Obbevo.Web.Text;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;

using Newtonsoft.Json;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Web.Core.Utilities;

public partial class ReconfirmBookings : BasePage, ICallbackEventHandler
{
    /// <summary>
    /// Both ids default to -1 and are filled from the decrypted query string; the callback reuses
    /// _statusId as Page_Load read it.
    /// </summary>
    private int _statusId = -1;
    private int _bookingId = -1;
    protected string jsonViewModel = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        NameValueCollection qs = Utilities.DecryptedQueryString;

        GetItemFromQueryString(ref _statusId, "StatusId", qs, true);
        GetItemFromQueryString(ref _bookingId, "BookingId", qs, true);

        // Only the case where both ids are missing is rejected; if just one is missing, the load
        // continues with -1 for it.
        if(_bookingId == -1 && _statusId == -1)
        {
            Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
        }

        // When the session has timed out, the load stops here and nothing is bound.
        if (DidSessionTimeout())
        {
            return;
        }

        if (!Page.IsPostBack)
        {
            DataSet reconfirmData = ReservationsDatabase.ReconfirmBookingsLoadData(_bookingId, this.WebUser);
            
            // A missing table and an empty table both mean the user may not see this reservation,
            // and both fall through to the NoAccessToItem redirect.
            if (reconfirmData.Tables["ReservationDetails"] != null && reconfirmData.Tables["ReservationDetails"].Rows.Count > 0)
            {
                // figure out if we can display this reservation
                int templateId = Obbevo.Core.Utilities.GetInt(reconfirmData.Tables["ReservationDetails"].Rows[0]["ProcessTemplateId"]);
                int reservationId = Obbevo.Core.Utilities.GetInt(reconfirmData.Tables["ReservationDetails"].Rows[0]["ReservationId"]);

                // The help button and the master page's help both key on the reservation's process
                // template.
                VEMSReconfirmBookingsHelp.ParentId = templateId;
                Master.SetDefaultHelpParentValues("VemsReconfirmBookingsHelp", ParentTypes.WebTemplate, templateId);

                ReconfirmBookingsModel model = new ReconfirmBookingsModel(reconfirmData, templateId, _statusId, _bookingId, this.WebUser);

                // The reservation id goes through QSBuilder, so the breadcrumb link carries an
                // encrypted query string.
                QSBuilder["ReservationId"] = reconfirmData.Tables["ReservationDetails"].Rows[0]["ReservationId"].ToString();
                model.BreadcrumbLink = Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);

                // jsonViewModel stays empty on postbacks and on the no-access path.
                jsonViewModel = JsonConvert.SerializeObject(model);

                // Returning here skips the no-access redirect below.
                return;
            }

            // no access to this template
            Utilities.RedirectToExpectedError("NoAccessToItem");
          }
    }

    /// <summary>
    /// reconfirmBookings: puts the ticked bookings (bookingIds as "id|id|") in the status the
    /// reconfirmation link names.
    /// </summary>
    public override void RaiseCallbackEvent(string eventArgument)
    {
        base.RaiseCallbackEvent(eventArgument);
        if (ProcessCallback)
        {
            try
            {
                switch (_callbackParameters["router"].ToString())
                {
                    case "reconfirmBookings":
                        // For example, bookingIds "12|15|" yields <bookings><booking id="12"
                        // /><booking id="15" /></bookings>; the ids are ints, so nothing needs
                        // escaping.
                        StringBuilder bookingsXml = new StringBuilder("<bookings>");
                        foreach (int id in GetSelectedIdsFromMultiSelectGridString(_callbackParameters["bookingIds"].ToString()))
                        {
                            bookingsXml.AppendFormat("<booking id=\"{0}\" />", id);
                        }
                        // Every selected booking gets the single status id read from the query
                        // string at load.
                        ReservationsDatabase.ReconfirmBookings(_statusId, bookingsXml.Append("</bookings>").ToString(), this.WebUser);
                        StringBuilder result = JsonSB;
                        // The success text goes under the msg key, and closing the builder
                        // produces _callbackResult.
                        BuildJsonPair("msg", Resources.Messages.ReconfirmBookingsSuccessMessage, result);
                        _callbackResult = CloseJsonSB(result);
                        break;
                    // An unknown router leaves _callbackResult unchanged.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                _callbackResult = HandleCallbackError(ex, _callbackParameters);
            }
        }
    }

    public BaseMasterPage Master
    {
        get { return (BaseMasterPage)this.Page.Master; }
    }
}
