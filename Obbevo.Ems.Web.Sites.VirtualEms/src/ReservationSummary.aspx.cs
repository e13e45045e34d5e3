/*
 * Renders a reservation's summary page and serves its in-page callbacks. Page_Load checks the
 * licence, then reads message flags from the decrypted query string. On first load it gets a
 * summary model from ServerApi and decides which edit, cancel and add links apply. It also
 * attaches two lists of action buttons and serializes the model to JSON in ViewModelData. Later,
 * RaiseCallbackEvent picks an operation by the "router" parameter and runs it against the
 * reservation in the query string. It returns the result as JSON in _callbackResult. QSBuilder is
 * shared: Page_Load gives it ReservationId and ProcessTemplateId, and the action builders later
 * add rr=1 before encrypting it into links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Data;

using Resources;

using Obbevo.Web.Controls;

using Obbevo.Core;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Configuration;

using Newtonsoft.Json;

using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Core.Utilities;

/// <summary>
/// NOTE: When updating the reservation summary request page, please check if the reservation summaries of the
/// forms need to be updated as well.
/// </summary>
public partial class Reservations_ReservationSummary : BasePage, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Protected, so the page markup can read them. They start at -1 and are overwritten from the
    /// query string on every load.
    /// </summary>
    protected int showCheckinSuccess = -1;
    protected int showCheckinUnavailable = -1;

    /// <summary>
    /// 0 for anyone whose UserId is 0 or less; otherwise the template's SetupTypeValidation
    /// setting.
    /// </summary>
    public int SetupTypeValidation { get; set; }
    /// <summary>
    /// Set only on first load, after every model change, so it stays null on postbacks.
    /// </summary>
    public string ViewModelData { get; set; }
    public bool ShowBookingAddedMessage { get; set; }
    public bool ShowBookingEditedMessage { get; set; }
    public bool ShowAttendeesUpdateMessage { get; set; }
    public bool ShowServicesCancelledMessage { get; set; }
    /// <summary>
    /// Set only when the query value is above 0. For example, ServicesCancelled=3 gives true and 3,
    /// while 0 or a negative value leaves false and 0.
    /// </summary>
    public int CancelledServicesCount { get; set; }
    public bool ShowServicesAddedMessage { get; set; }
    public int AddedServicesCount { get; set; }
    public string GetAvailableToBuildingsText { get; set; }
    public bool HideSetupEditOnGrid { get; set; }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Returns at once when the session has timed out, before any licence or query handling.
        if (DidSessionTimeout()) { return; }
        // Either licence is enough. With neither, the user goes to the NoLicense error.
        if (License.HasReserveLicense || License.HasRequestLicense)
        {

            NameValueCollection qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
            int reservationId = 0;
            GetItemFromQueryString(ref reservationId, "ReservationId", qs);
            int showAddedMessage = 0;
            int showUpdatedMessage = 0;
            GetItemFromQueryString(ref showAddedMessage, "BookingAdded", qs, false);
            GetItemFromQueryString(ref showUpdatedMessage, "BookingEdited", qs, false);
            // Only a value of exactly 1 shows these messages.
            ShowBookingAddedMessage = (showAddedMessage == 1);
            ShowBookingEditedMessage = (showUpdatedMessage == 1);

            int attsUpdated = 0;
            GetItemFromQueryString(ref attsUpdated, "AttendeesUpdated", qs, false);
            ShowAttendeesUpdateMessage = (attsUpdated == 1);

            int cancelledServices = 0;
            GetItemFromQueryString(ref cancelledServices, "ServicesCancelled", qs, false);
            if (cancelledServices > 0)
            {
                ShowServicesCancelledMessage = true;
                CancelledServicesCount = cancelledServices;
            }

            int addedServices = 0;
            GetItemFromQueryString(ref addedServices, "ServicesAdded", qs, false);
            if (addedServices > 0)
            {
                ShowServicesAddedMessage = true;
                AddedServicesCount = addedServices;
            }
            GetItemFromQueryString(ref showCheckinSuccess, "ShowCheckInSuccess", qs, false);
            GetItemFromQueryString(ref showCheckinUnavailable, "ShowCheckInUnavailable", qs, false);

            if (!Page.IsPostBack)
            {
                var summaryModel = ServerApi.LoadReservationSummaryData(
                    reservationId, WebUser);

                // When loading a reservation created by another user, or cross user requests, it is assumed that the current user is a 'Viewer'
                if (!summaryModel.WebUserIsOwner && !summaryModel.CanView)
                {
                    summaryModel.ViewOnly = true;
                }

                // Master data is the first row in the resulting data set.
                DataRow reservationRow = summaryModel.ReservationData.Rows[0];

                // Build the query string that goes to the more info button on the custom fields (lime
                // colored custom fields have no help, yellow colored fields need a parent id link
                // back to the template or request.
                QSBuilder["ReservationId"] = reservationId.ToString();
                // Both keys go into every link built below, including the action links.
                QSBuilder["ProcessTemplateId"] = summaryModel.templateRules.Id.ToString();
                // Show the correct links for available actions on the given reservation
                string editReservationLink = Utilities.GetBool(reservationRow["AllowReservationEdit"])
                    && Utilities.GetInt(reservationRow["WebRequestId"]) <= 0 &&
                    Utilities.GetInt(reservationRow["StatusTypeId"]) != (int)StatusType.Wait ? Obbevo.Web.Core.Utilities.BuildVirtualPath("EditReservation.aspx?" + QSBuilder.EncryptedString) : string.Empty;
                // An empty string stands for a hidden link. Edit needs edit allowed, no
                // WebRequestId above 0 and a status other than Wait. Cancel needs CanCancel, a
                // WebTemplateId above 0 and at least one booking.
                string cancelBookingsLink = Utilities.GetBool(reservationRow["CanCancel"]) && Utilities.GetInt(reservationRow["WebTemplateId"]) > 0 && summaryModel.BookingData.Count > 0 ? Obbevo.Web.Core.Utilities.BuildVirtualPath("CancelBookings.aspx?" + QSBuilder.EncryptedString) : string.Empty;
                // Adding a booking needs all of: AllowAddBooking, a template mode other than
                // service-only, WebRequestId exactly 0, a WebTemplateId above 0 and at least one
                // booking.
                string addBookingLink = Utilities.GetBool(reservationRow["AllowAddBooking"]) && (Utilities.GetInt(reservationRow["TemplateMode"]) != (int) ProcessTemplateModes.ServiceOnly) && Utilities.GetInt(reservationRow["WebRequestId"]) == 0 && Utilities.GetInt(reservationRow["WebTemplateId"]) > 0 && summaryModel.BookingData.Count > 0 ? Obbevo.Web.Core.Utilities.BuildVirtualPath("RoomRequest.aspx?" + QSBuilder.EncryptedString) : string.Empty;
                // Depends only on CanCancel, unlike the cancel link above.
                string multiEditBookingLink = Utilities.GetBool(reservationRow["CanCancel"]) ? Obbevo.Web.Core.Utilities.BuildVirtualPath("EditBookings.aspx?" + QSBuilder.EncryptedString) : string.Empty;
                
                // A null column reads as DBNull, whose ToString is empty. So a reservation counts
                // as calendar-linked only when ItemId or ChangeKey holds text.
                var hasGuidCalendarItemReservationOnly = !string.IsNullOrEmpty(reservationRow["ItemId"].ToString()) || !string.IsNullOrEmpty(reservationRow["ChangeKey"].ToString());
                var videoConference = Utilities.GetBool(reservationRow["VideoConference"]);

                // Skip showing booking options based on criteria (pam resres can't view booking details)
                if (hasGuidCalendarItemReservationOnly)
                {
                    cancelBookingsLink = string.Empty;
                    addBookingLink = string.Empty;
                    multiEditBookingLink = string.Empty;
                }

                // Rooms cannot be added for virtual conference bookings.
                if (videoConference)
                {
                    multiEditBookingLink = string.Empty;
                    addBookingLink = string.Empty;
                }

                // Neither rule above clears the edit link, so it survives for calendar-linked and
                // video reservations.
                summaryModel.CancelBookingsLink = cancelBookingsLink;
                summaryModel.AddBookingLink = addBookingLink;
                summaryModel.MultiEditBookingLink = multiEditBookingLink;
                summaryModel.EditReservationLink = editReservationLink;
                // Same TemplateMode test that suppresses the add-booking link.
                summaryModel.ServiceOnly = Utilities.GetInt(reservationRow["TemplateMode"]) == (int) ProcessTemplateModes.ServiceOnly;

                GetAvailableToBuildingsText = summaryModel.GetAvailableToBuildingsText;
                // Setup editing is hidden when there is no template (id 0 or less) or the user is
                // not the owner.
                HideSetupEditOnGrid = summaryModel.templateRules.Id <= 0 || !summaryModel.WebUserIsOwner;

                VEMSReservationSummaryQMark.ParentId = summaryModel.templateRules.Id;
                VEMSCategoryAvailabilityHelp.ParentId = summaryModel.templateRules.Id;

                SetupTypeValidation = (WebUser.UserId > 0) ? summaryModel.templateRules.Parameters.SetupTypeValidation : 0;
                
                Master.SetDefaultHelpParentValues("VEMSReservationSummaryQMark",
                    ParentTypes.WebTemplate,
                       summaryModel.templateRules.Id);

                // Apply Json converter
                summaryModel.ReservationActions = BuildReservationActions(summaryModel.ReservationData, summaryModel.BookingData.Count, reservationId, WebUser.UserId);
                // Both builders run after the links above. So rr=1 reaches only the action links,
                // and the view builder may overwrite GetAvailableToBuildingsText copied earlier.
                summaryModel.ReservationViewActions = BuildReservationViewActions(summaryModel.ReservationData, summaryModel.BookingData.Count, reservationId, WebUser.UserId, summaryModel.templateRules);

                // Serialized last, so the JSON carries the links, flags and both action lists.
                ViewModelData = JsonConvert.SerializeObject(summaryModel);
            }
        }
        else
        {
            Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoLicense");
        }
    }

    /// <summary>
    /// Builds the change-type actions from the first reservation row. Candidates are added only for
    /// the current user and only when there is at least one booking. The list is then pruned by
    /// calendar link, web request and template. For example, a reservation with no ItemId or
    /// ChangeKey never keeps Manage attendees, because the else branch below removes it.
    /// </summary>
    private IList<ReservationSummaryActionModel> BuildReservationActions(DataTable reservationDetails, int bookingCount, int reservationId, int webUserId)
    {
        var reservationRow = reservationDetails.Rows[0];

        var actions = new List<ReservationSummaryActionModel>();

        if (webUserId == WebUser.UserId)
        {
            // Sets rr=1 on the shared builder, so every link built after this point carries it.
            QSBuilder["rr"] = "1";
            if (bookingCount > 0)
            {
                actions.Add(new ReservationSummaryActionModel
                {
                    Description = ScreenText.ManageAttendees,
                    Link = Obbevo.Web.Core.Utilities.BuildVirtualPath("PamManageResAttendees.aspx?" + QSBuilder.EncryptedString)
                });

                // Checks the column first, so a data set without ShowAddServices simply gives no
                // Add services action.
                if (reservationRow.Table.Columns.Contains("ShowAddServices") && Utilities.GetInt(reservationRow["ShowAddServices"]) > 0)
                {
                    actions.Add(new ReservationSummaryActionModel
                    {
                        Description = ScreenText.AddServices,
                        Link = Obbevo.Web.Core.Utilities.BuildVirtualPath("AddServices.aspx?" + QSBuilder.EncryptedString)
                    });
                }

                if (Utilities.GetInt(reservationRow["ShowCancelServices"]) > 0)
                {
                    actions.Add(new ReservationSummaryActionModel
                    {
                        Description = ScreenText.CancelServices,
                        Link = Obbevo.Web.Core.Utilities.BuildVirtualPath("CancelServices.aspx?" + QSBuilder.EncryptedString)
                    });
                }

                var videoConference = Utilities.GetBool(reservationRow["VideoConference"]);
                // Video-conference reservations get no Booking tools, even when edit is allowed.
                if (!videoConference && Utilities.GetBool(reservationRow["AllowReservationEdit"]))
                {
                    actions.Add(new ReservationSummaryActionModel
                    {
                        Description = ScreenText.BookingTools,
                        Link = Obbevo.Web.Core.Utilities.BuildVirtualPath("EditBookings.aspx?" + QSBuilder.EncryptedString)
                    });
                }

                if (Utilities.GetBool(reservationRow["CanCancel"]))
                {
                    // Sets only a description and an icon, with no Link or ClickAction.
                    actions.Add(new ReservationSummaryActionModel
                    {
                        Description = ScreenText.CancelReservation,
                        Icon = "fa fa-times"
                    });
                }
            }

            var hasGuidCalendarItemReservationOnly = !string.IsNullOrEmpty(reservationRow["ItemId"].ToString()) || !string.IsNullOrEmpty(reservationRow["ChangeKey"].ToString());
            if (hasGuidCalendarItemReservationOnly)
            {
                // For calendar-linked reservations, Manage attendees stays only when
                // PamAllowCriticalBookingChanges is on and AllowInvitations is true. Booking tools
                // is dropped whenever invitations are allowed.
                if (!EmsParameters.PamAllowCriticalBookingChanges || !Utilities.GetBool(reservationRow["AllowInvitations"]))
                {
                    // Each description is added at most once above, so when Any finds a match,
                    // Single finds exactly one.
                    if (actions.Any(r => r.Description == ScreenText.ManageAttendees))
                    {
                        actions.Remove(actions.Single(r => r.Description == ScreenText.ManageAttendees));
                    }
                }
                if (Utilities.GetBool(reservationRow["AllowInvitations"]))
                {
                    if (actions.Any(r => r.Description == ScreenText.BookingTools))
                    {
                        actions.Remove(actions.Single(r => r.Description == ScreenText.BookingTools));
                    }
                }
            }
            else
            {
                if (actions.Any(r => r.Description == ScreenText.ManageAttendees))
            {
                    actions.Remove(actions.Single(r => r.Description == ScreenText.ManageAttendees));
                }
            }

            // Reservations that came from a web request lose Cancel services.
            if (Utilities.GetInt(reservationRow["WebRequestId"]) > 0)
            {
                if (actions.Any(r => r.Description == ScreenText.CategoryAvailability))
                {
                    actions.Remove(actions.Single(r => r.Description == ScreenText.CategoryAvailability));
                }

                if (actions.Any(r => r.Description == ScreenText.CancelServices))
                {
                    actions.Remove(actions.Single(r => r.Description == ScreenText.CancelServices));
                }
            }

            // Reservations with no web template (id 0) lose Cancel services too.
            if (Utilities.GetInt(reservationRow["WebTemplateId"]) == 0)
            {
                if (actions.Any(r => r.Description == ScreenText.CancelServices))
            {
                    actions.Remove(actions.Single(r => r.Description == ScreenText.CancelServices));
                }
            }
        }

        return actions;
    }

    /// <summary>
    /// Builds the read-only actions: view summary, category availability, send invitation and
    /// calendar download. Each is offered for the current user only when there is at least one
    /// booking, then pruned by web request and site settings.
    /// </summary>
    private IList<ReservationSummaryActionModel> BuildReservationViewActions(DataTable reservationDetails, int bookingCount, int reservationId, int webUserId, RoomRequestProcessTemplateModel templateRules)
    {
        var reservationRow = reservationDetails.Rows[0];
        var actions = new List<ReservationSummaryActionModel>();

        if (webUserId == WebUser.UserId)
        {
            QSBuilder["rr"] = "1";
            if (bookingCount > 0)
            {
                // Offered only when HasConfirmation is above 0.
                if (Utilities.GetInt(reservationRow["HasConfirmation"]) > 0)
            {
                actions.Add(new ReservationSummaryActionModel
                {
                        Description = ScreenText.ViewReservationSummary,
                        Link = Obbevo.Web.Core.Utilities.BuildVirtualPath("ViewReservationSummary.aspx?" + QSBuilder.EncryptedString)
                    });
                }

                // Needs the template setting, the column present and a value of exactly 1. It also
                // sets the buildings text with the plural building title.
                if (templateRules.Parameters.ShowServiceAvailability && reservationRow.Table.Columns.Contains("TemplateHasCategories") && Utilities.GetInt(reservationRow["TemplateHasCategories"]) == 1)
                {
                    GetAvailableToBuildingsText = Utilities.SafeStringFormat(ScreenText.AvailableToBuildings, EmsParameters.BuildingTitlePlural);

                    actions.Add(new ReservationSummaryActionModel
                    {
                        Description = ScreenText.CategoryAvailability,
                        ClickAction = "showServiceAvailability()"
                    });
                    }
                // Needs both the site setting and email parameters. Clicking runs showIcsModal()
                // instead of following a link.
                if (EmsParameters.ShowSendInvitaionOnReservationSummary && Emailer.HaveEmailParameters)
                {
                    actions.Add(new ReservationSummaryActionModel
                    {
                        Description = ScreenText.SendInvitation,
                        ClickAction = "showIcsModal()"
                    });
                }
                if (EmsParameters.ShowAddToPersonalCalendarOnVirtual)
                {
                    // The reservation id goes into the click script. For example, id 42 gives
                    // vems.GetICSDownload(0, 42, null).
                    actions.Add(new ReservationSummaryActionModel
                {
                        Description = ScreenText.DownloadIcs,
                        Icon = "fa fa-download",
                        ClickAction = "vems.GetICSDownload(0, "+reservationId+", null)"
                    });
                }
            }

            // Web-request reservations lose the category availability action added above.
            if (Utilities.GetInt(reservationRow["WebRequestId"]) > 0)
            {
                if (actions.Any(r => r.Description == ScreenText.CategoryAvailability))
                {
                    actions.Remove(actions.Single(r => r.Description == ScreenText.CategoryAvailability));
            }
            }
            // Don't show download ics links when
            // Do Not Show Download ICS Links On Virtual is checked
            if (!EmsParameters.ShowAddToPersonalCalendarOnVirtual)
            {
                if (actions.Any(r => r.Description == ScreenText.DownloadIcs))
                {
                    actions.Remove(actions.Single(r => r.Description == ScreenText.DownloadIcs));
                }
            }
            // The add condition above, reversed. It removes the invitation when either requirement
            // is missing.
            if (!EmsParameters.ShowSendInvitaionOnReservationSummary || !Emailer.HaveEmailParameters)
            {
                if (actions.Any(r => r.Description == ScreenText.SendInvitation))
                {
                    actions.Remove(actions.Single(r => r.Description == ScreenText.SendInvitation));
                }
            }
        }

        return actions;
    }

    /// <summary>
    /// The reservation's attachments where the summary offers them (its template allows them and the user sees more than
    /// a view): addAttachment stores the file given (fileName, file in base64, description) when its extension is one the
    /// template allows (any when it names none), deleteAttachment removes one; each answers with the attachments, every one
    /// with its download link.
    /// </summary>
    private object attachmentsCallback(int reservationId, string router)
    {
        // Reloads the model on every call, so the permission check uses current data rather than
        // what the page showed.
        var model = ServerApi.LoadReservationSummaryData(reservationId, WebUser);
        // Refused unless attachments are allowed and the user is the owner or can view.
        if (!model.AllowAttachments || (!model.WebUserIsOwner && !model.CanView))
        {
            return new { success = "0", msg = Messages.GenericCallbackErrorMsg };
        }
        DataSet attachments;
        if (router == "deleteAttachment")
        {
            // The returned data set is read below for its Attachments table, just like the add
            // path.
            attachments = ReservationsDatabase.DeleteAttachment(Utilities.GetInt(_callbackParameters["attachmentId"]), reservationId, (int)ParentTypes.Reservation);
        }
        else
        {
            // Keeps only the last path segment of the sent name. For example, "folder/plan.pdf"
            // becomes "plan.pdf".
            string fileName = System.IO.Path.GetFileName(Convert.ToString(_callbackParameters["fileName"]));
            // Splits on comma, semicolon or space, drops leading dots and lowercases. For example,
            // ".PDF; docx" gives pdf and docx, so "Plan.Pdf" matches.
            string[] allowed = (model.AllowedAttachmentFileExtensions ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.TrimStart('.').ToLowerInvariant()).ToArray();
            // An empty list lets any file through. With a non-empty list, a name with no extension
            // compares as "" and is refused.
            if (allowed.Length > 0 && !allowed.Contains(System.IO.Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant()))
            {
                return new { success = "0", msg = Messages.FileTypeNotAllowed };
            }
            // Invalid base64 throws FormatException here, which reaches RaiseCallbackEvent's error
            // handler.
            ReservationsDatabase.AddAttachment(reservationId, (int)ParentTypes.Reservation, fileName, Convert.FromBase64String(Convert.ToString(_callbackParameters["file"])),
                Convert.ToString(_callbackParameters["description"]), WebUser);
            attachments = ReservationsDatabase.GetAttachments(reservationId, (int)ParentTypes.Reservation);
        }
        // Turns each row of the Attachments table into an AttachmentFile, then gives each one a
        // link built from its Id.
        var files = AutoMapper.Mapper.DynamicMap<IDataReader, List<AttachmentFile>>(attachments.Tables["Attachments"].CreateDataReader());
        files.ForEach(f => f.Link = Obbevo.Ems.Web.Sites.VirtualEms.Helpers.UrlHelpers.BuildAttachmentLink(f.Id));
        // A success answer carries only the list and has no success field. Failures return success
        // "0".
        return new { attachments = files };
    }

    /// <summary>
    /// The send invitation action: the reservation's calendar (IcsCreator's text of GetIcsData) mailed through the Emailer as a
    /// text/calendar attachment to the recipients given ("recipients": addresses separated by ";" or ","); answers the
    /// problem sending when it fails.
    /// </summary>
    private object sendInvitation(int reservationId)
    {
        try
        {
            DataSet ics = ReservationsDatabase.GetIcsData(reservationId, 0, 0, -1, -1, -1, -1, -1, -1);
            // The event name from the first row of the first table, HTML-decoded, serves as both
            // subject and body.
            string eventName = System.Web.HttpUtility.HtmlDecode(ics.Tables[0].Rows[0]["EventName"].ToString());
            var msg = new System.Net.Mail.MailMessage
            {
                From = new System.Net.Mail.MailAddress(EmsParameters.EmailOfSenderForEmail, EmsParameters.NameOfSenderForEmail),
                Subject = eventName,
                Body = eventName
            };
            // Separators may be mixed, empty entries are dropped and each entry is trimmed. For
            // example, a trailing ";" adds no blank recipient.
            foreach (string recipient in Convert.ToString(_callbackParameters["recipients"]).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A malformed address throws here. The catch below logs it, and the caller gets
                // the problem message.
                msg.To.Add(recipient.Trim());
            }
            msg.Attachments.Add(System.Net.Mail.Attachment.CreateAttachmentFromString(IcsCreator.CreateIcsString(ics, false),
                "EmsReservationId" + reservationId + ".ics", System.Text.Encoding.UTF8, "text/calendar"));
            // A false result falls through to the same problem answer as an exception.
            if (Emailer.SendEmail(msg))
            {
                return new { msg = Messages.EmailSent };
            }
        }
        catch (Exception ex)
        {
            // Logged and swallowed, so the caller only sees the generic failure message.
            Obbevo.ExceptionHandling.ExceptionPrep.LogError(ex, "ReservationSummary");
        }
        return new { success = "0", msg = Messages.ProblemSendingInvitation };
    }

	public BaseMasterPage Master
	{
		get { return (BaseMasterPage)base.Master; }
	}

    /// <summary>
    /// The summary's own booking actions, on the reservation of the query string (the page passes selectionType 1, the
    /// one booking): cancelBooking (bookingIds, comma separated), cancelOccurrence, endNow, getLocationsForHostChange,
    /// changeHost, updateODLocation, getSetupsForBooking and updateSetup. Each gives back the procedure's tables as JSON.
    /// The attachments' routes and sendInvitation answer their own objects.
    /// </summary>
    public override void RaiseCallbackEvent(string eventArgument)
    {
        // The base call runs before ProcessCallback and _callbackParameters are read here.
        base.RaiseCallbackEvent(eventArgument);
        if (ProcessCallback)
        {
            try
            {
                int reservationId = 0;
                // Comes from the page's query string, not the callback parameters, so every route
                // acts on the reservation the page shows.
                GetItemFromQueryString(ref reservationId, "ReservationId", Obbevo.Web.Core.Utilities.DecryptedQueryString);
                // -1 when absent. selectionType has no such guard and is read unconditionally.
                int bookingId = _callbackParameters.ContainsKey("bookingId") ? Utilities.GetInt(_callbackParameters["bookingId"]) : -1;
                int selectionType = Utilities.GetInt(_callbackParameters["selectionType"]);
                int cancelReason = _callbackParameters.ContainsKey("cancelReason") ? Utilities.GetInt(_callbackParameters["cancelReason"], -1) : -1;
                string cancelNotes = _callbackParameters.ContainsKey("cancelNotes") ? Convert.ToString(_callbackParameters["cancelNotes"]) : null;
                // An unmatched router leaves this null, which serializes to the JSON text null.
                object result = null;
                switch (_callbackParameters["router"].ToString())
                {
                    case "cancelBooking":
                        var bookings = new System.Text.StringBuilder();
                        var writer = XmlHelper.GetWriter(bookings, "bookings", false);
                        // Each comma-separated id becomes one booking element under the bookings
                        // root. For example, "5,9" yields ids 5 and 9, written with invariant
                        // culture.
                        foreach (string id in _callbackParameters["bookingIds"].ToString().Split(','))
                        {
                            writer.WriteStartElement("booking");
                            writer.WriteAttributeString("id", Utilities.GetInt(id).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteEndElement();
                        }
                        // Runs before bookings.ToString(), so the procedure gets the XML only
                        // after the writer is finished.
                        XmlHelper.CleanUpWriter(writer);
                        result = ReservationsDatabase.ReservationSummaryCancelBooking(reservationId, bookings.ToString(), selectionType, cancelReason, cancelNotes, WebUser);
                        break;
                    case "cancelOccurrence":
                        result = ReservationsDatabase.ReservationSummaryCancelOccurrence(reservationId, bookingId, selectionType, cancelReason, cancelNotes);
                        break;
                    case "endNow":
                        result = ReservationsDatabase.ReservationSummaryEndNow(reservationId, bookingId, selectionType);
                        break;
                    case "getLocationsForHostChange":
                        result = ReservationsDatabase.ReservationSummaryGetLocationsForHostChange(reservationId, bookingId);
                        break;
                    case "changeHost":
                        result = ReservationsDatabase.ReservationSummaryChangeHost(reservationId, bookingId, selectionType, WebUser);
                        break;
                    case "updateODLocation":
                        result = ReservationsDatabase.ReservationSummaryUpdateODLocation(reservationId, bookingId, selectionType, Convert.ToString(_callbackParameters["odLocation"]));
                        break;
                    case "getSetupsForBooking":
                        result = ReservationsDatabase.ReservationSummaryGetSetupsForBooking(bookingId);
                        break;
                    case "updateSetup":
                        result = ReservationsDatabase.UpdateSetupTypeAndCount(bookingId, Utilities.GetInt(_callbackParameters["setupTypeId"]), Utilities.GetInt(_callbackParameters["setupCount"]), reservationId, selectionType, WebUser);
                        break;
                    case "addAttachment":
                    case "deleteAttachment":
                        // Passes the router on, so one method can serve both the add and delete
                        // routes.
                        result = attachmentsCallback(reservationId, _callbackParameters["router"].ToString());
                        break;
                    case "sendInvitation":
                        result = sendInvitation(reservationId);
                        break;
                }
                // Each route's return value is serialized as is, whether it is a data set or an
                // answer object.
                _callbackResult = JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                // Any exception from any route, including the base64 and mail errors above,
                // becomes the base handler's answer.
                _callbackResult = HandleCallbackError(ex, _callbackParameters);
            }
        }
    }
}
