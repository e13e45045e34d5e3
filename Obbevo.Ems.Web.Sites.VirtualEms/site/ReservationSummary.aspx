<%@ Page Language="C#" Inherits="Reservations_ReservationSummary" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The callback of the summary's own booking actions (RaiseCallbackEvent's router).
    protected string BookingActionsCallback;
    // The callback of the reservation's attachments (the same router).
    protected string AttachmentsCallback;
    // The callback of the send invitation action, and the download action's link: the reservation's calendar from ICSDownload.aspx.
    protected string InvitationCallback;
    protected string IcsDownloadLink;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        BookingActionsCallback = ClientScript.GetCallbackEventReference(this, "arg", "bookingActionDone", "context");
        AttachmentsCallback = ClientScript.GetCallbackEventReference(this, "arg", "attachmentsDone", "context");
        InvitationCallback = ClientScript.GetCallbackEventReference(this, "arg", "invitationDone", "null");
        var ics = new Obbevo.Web.Core.SecureQueryString();
        ics["BookingId"] = "0";
        ics["ReservationId"] = QSBuilder["ReservationId"];
        IcsDownloadLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("ICSDownload.aspx?" + ics.EncryptedString);
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSReservationSummaryQMark" runat="server" LookupKey="VEMSReservationSummaryQMark" />
    <% if (showCheckinSuccess == 1) { %><p class="alert alert-success"><%= Resources.Messages.CheckinSuccessful %></p><% } %>
    <% if (showCheckinUnavailable == 1) { %><p class="alert alert-warning"><%= Resources.Messages.CheckinUnsuccessful %></p><% } %>
    <%-- What the room request page did, as its link back says. --%>
    <% if (ShowBookingAddedMessage) { %><p id="booking-added" class="alert alert-success"><%= Resources.Messages.AddBookingSuccess %></p><% } %>
    <% if (ShowBookingEditedMessage) { %><p id="booking-edited" class="alert alert-success"><%= Resources.Messages.EditBookingSuccess %></p><% } %>
    <div id="reservation-summary">
        <h1 data-bind="text: ReservationData[0].EventName"></h1>
        <ul class="list-inline" data-bind="foreach: ViewOnly ? [] : ReservationActions.concat(ReservationViewActions)">
            <li><a data-bind="text: Description, attr: { href: Link || '#', onclick: ClickAction ? ClickAction + '; return false;' : null }"></a></li>
        </ul>
        <table class="table">
            <tbody data-bind="foreach: BookingData">
                <tr><td data-bind="text: moment(EventStart).format('L')"></td><td data-bind="text: moment(EventStart).format('LT') + ' - ' + moment(EventEnd).format('LT')"></td>
                    <td data-bind="text: Location"></td><td data-bind="text: Status"></td></tr>
            </tbody>
        </table>
        <obbevo:HelpButton ID="VEMSCategoryAvailabilityHelp" runat="server" LookupKey="VEMSCategoryAvailabilityHelp" />
        <%-- Services: each booking's services, a service-only booking's edit page, the category availability popup (showServiceAvailability, the view action's ClickAction). --%>
        <ul id="booking-services" class="list-unstyled" data-bind="foreach: ViewOnly ? [] : BookingData">
            <li data-bind="visible: HasServices || $root.ServiceOnly"><span data-bind="text: moment(EventStart).format('L LT')"></span>
                <a class="edit-services" data-bind="visible: HasServices, attr: { href: EditServicesUrl }"><%= Resources.ScreenText.ManageServices %></a>
                <a class="edit-service-only" data-bind="visible: $root.ServiceOnly, attr: { href: EditUrl }"><%= Resources.ScreenText.Edit %></a></li>
        </ul>
        <a id="category-availability" href="#" data-bind="visible: ReservationViewActions.some(function (a) { return a.ClickAction == 'showServiceAvailability()'; })"
            onclick="return showServiceAvailability();"><%= Resources.ScreenText.CategoryAvailability %></a>
    </div>
    <%-- The send invitation action's box (showIcsModal): the reservation's calendar mailed to the addresses given. --%>
    <div id="ics-modal" class="form-inline" style="display:none">
        <label><%= Resources.ScreenText.SendIcsTo %> <input type="text" id="icsRecipients" class="form-control" /></label>
        <button type="button" id="icsSend" class="btn btn-default" onclick="sendInvitation()"><%= Resources.ScreenText.SendInvitation %></button>
        <p id="icsMessage" style="display:none"></p>
    </div>
    <%-- The link to cancel bookings that the model carries (CancelBookingsLink, empty where the user may not cancel). --%>
    <p><a id="cancel-bookings-link" style="display:none"><%= Resources.ScreenText.CancelBookings %></a></p>
    <%-- The summary's own booking actions, as each booking of the model allows them: cancel the bookings ticked or one
         occurrence (with the reason and notes), end now, change the host, the on-demand location, the setup. --%>
    <div id="booking-actions" data-bind="visible: !ViewOnly">
        <p data-bind="visible: EditReservationLink"><a id="editReservation" data-bind="attr: { href: EditReservationLink }"><%= Resources.ScreenText.EditReservation %></a></p>
        <div class="form-inline">
            <label><%= Resources.ScreenText.CancelReason %> <select id="cancelReason" class="form-control" data-bind="options: CancelReasons, optionsText: 'CancelReason', optionsValue: 'ID', optionsCaption: '', value: reason"></select></label>
            <label><%= Resources.ScreenText.CancelNotes %> <input id="cancelNotes" class="form-control" data-bind="value: notes" /></label>
        </div>
        <table class="table">
            <tbody data-bind="foreach: BookingData">
                <tr data-bind="attr: { id: 'actions' + Id }">
                    <td><input type="checkbox" class="cancel-select" data-bind="visible: CanCancelBooking, checkedValue: Id, checked: $root.selected" /></td>
                    <td data-bind="text: moment(EventStart).format('L LT') + ' ' + RoomDescription + (SetupType ? ' (' + SetupType + ' ' + SetupCount + ')' : '')"></td>
                    <td><a href="#" class="cancel-occurrence" data-bind="visible: CanCancelBooking, click: $root.cancelOccurrence"><%= Resources.ScreenText.CancelOccurrence %></a>
                        <a href="#" class="end-now" data-bind="visible: $root.canEndNow($data), click: $root.endNow"><%= Resources.ScreenText.EndNow %></a>
                        <a href="#" class="change-host" data-bind="visible: CanEditBooking && VideoConference && IsHost, click: $root.getHosts"><%= Resources.ScreenText.ChangeHost %></a>
                        <a href="#" class="od-location" data-bind="visible: CanEditBooking && VideoConference && !IsHost, click: $root.editLocation"><%= Resources.ScreenText.Location %></a>
                        <a href="#" class="edit-setup" data-bind="visible: CanEditBooking && !$root.hideSetup, click: $root.getSetups"><%= Resources.ScreenText.SetupInformation %></a></td>
                </tr>
            </tbody>
        </table>
        <button type="button" id="cancelSelected" class="btn btn-default" data-bind="visible: selected().length, click: cancelSelected"><%= Resources.ScreenText.CancelBooking %></button>
        <div id="hostChange" data-bind="if: hosts().length">
            <select id="newHost" class="form-control" data-bind="options: hosts, optionsText: 'Location', optionsValue: 'Id', value: newHost"></select>
            <button type="button" id="saveHost" class="btn btn-default" data-bind="click: changeHost"><%= Resources.ScreenText.ChangeHost %></button>
        </div>
        <div id="odLocation" data-bind="if: locationBooking">
            <input id="odLocationText" class="form-control" data-bind="value: odLocation" />
            <button type="button" id="saveLocation" class="btn btn-default" data-bind="click: saveLocation"><%= Resources.ScreenText.Save %></button>
        </div>
        <div id="setupEdit" data-bind="if: setupBooking">
            <select id="setupType" class="form-control" data-bind="visible: showSetupType, options: setups, optionsText: 'Description', optionsValue: 'Id', optionsCaption: '', value: setupTypeId"></select>
            <input id="setupCount" type="number" min="0" class="form-control" data-bind="value: setupCount" />
            <button type="button" id="saveSetup" class="btn btn-default" data-bind="click: saveSetup"><%= Resources.ScreenText.Save %></button>
        </div>
        <p id="actionMessage" class="alert alert-danger" data-bind="visible: message, text: message"></p>
    </div>
    <%-- The links the model carries to add a booking to the reservation and to edit each booking on RoomRequest.aspx (a
         service-only booking's edit is offered with its services above). --%>
    <div id="booking-changes">
        <p><a id="add-booking-link" style="display:none"><%= Resources.ScreenText.AddBooking %></a></p>
        <ul id="booking-edit-links" class="list-unstyled"></ul>
    </div>
    <%-- The reservation's attachments where its template allows them: each downloads through AttachmentHandler.axd; a file
         is added, or one removed, through the page's callback. --%>
    <div id="attachments" style="display:none">
        <h2><%= Resources.ScreenText.ReservationAttachments %></h2>
        <ul id="attachment-list" class="list-unstyled"></ul>
        <p id="no-attachments"><%= Resources.ScreenText.NoAttachments %></p>
        <label><%= Resources.ScreenText.SelectYourFile %> <input type="file" id="attachmentFile" /></label>
        <label><%= Resources.ScreenText.Description %> <input type="text" id="attachmentDescription" class="form-control" /></label>
        <button type="button" id="attachmentUpload" class="btn btn-default"><%= Resources.ScreenText.Upload %></button>
        <p id="attachmentMessage" style="display:none"></p>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.reservationSummaryViewModel = <%= ViewModelData ?? "null" %>;
        if (vems.reservationSummaryViewModel) { ko.applyBindings(vems.reservationSummaryViewModel, document.getElementById("reservation-summary")); }
        function showServiceAvailability() {
            var m = vems.reservationSummaryViewModel;
            window.open("CategoryAvailability.aspx?ProcessTemplateId=" + m.TemplateId + "&ReservationId=" + m.ReservationData[0].ReservationId, "categoryAvailability", "width=600,height=500");
            return false;
        }
        // The view actions' clicks: the reservation's calendar downloaded; the invitation's box, and its sending.
        vems.GetICSDownload = function () { location.href = "<%= IcsDownloadLink %>"; };
        function showIcsModal() { document.getElementById("ics-modal").style.display = ""; document.getElementById("icsRecipients").focus(); }
        function sendInvitation() {
            var arg = JSON.stringify({ router: "sendInvitation", selectionType: 1, recipients: document.getElementById("icsRecipients").value,
                obbevoCSRFToken: document.getElementsByName("obbevoCSRFToken")[0].value });
            <%= InvitationCallback %>;
        }
        function invitationDone(result) {
            var r = eval("(" + result + ")"), message = document.getElementById("icsMessage");
            message.textContent = r.msg; message.className = "alert " + (r.success === "0" ? "alert-danger" : "alert-success"); message.style.display = "";
        }
    </script>
    <script>
        (function (model, link) {
            if (model && model.CancelBookingsLink) { link.href = model.CancelBookingsLink; link.style.display = ""; }
        })(vems.reservationSummaryViewModel, document.getElementById("cancel-bookings-link"));
    </script>
    <script>
        // The summary's own booking actions: each posts the page's callback (selectionType 1, the one booking) and
        // reloads the summary when it went through.
        (function (model) {
            if (!model) return;
            var p = {
                ViewOnly: model.ViewOnly, EditReservationLink: model.EditReservationLink, BookingData: model.BookingData, CancelReasons: model.CancelReasons || [],
                hideSetup: <%= HideSetupEditOnGrid ? "true" : "false" %>, showSetupType: <%= SetupTypeValidation == 2 || SetupTypeValidation == 3 ? "true" : "false" %>,
                reason: ko.observable(), notes: ko.observable(""), selected: ko.observableArray([]), message: ko.observable(""),
                hosts: ko.observableArray([]), newHost: ko.observable(), locationBooking: ko.observable(null), odLocation: ko.observable(""),
                setupBooking: ko.observable(null), setups: ko.observableArray([]), setupTypeId: ko.observable(), setupCount: ko.observable("")
            };
            function send(router, values) {
                values.router = router; values.selectionType = 1;
                values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
                var arg = JSON.stringify(values), context = router;
                <%= BookingActionsCallback %>;
            }
            // The reason is asked where the reservation requires one, the notes where the reason does.
            function cancelValues(values) {
                var reason = p.CancelReasons.filter(function (r) { return r.ID == p.reason(); })[0];
                if (!reason && model.ReservationData[0].RequireCancelReason) { p.message("<%= HttpUtility.JavaScriptStringEncode(string.Format(Resources.Messages.IsRequiredFormat, Resources.ScreenText.CancelReason)) %>"); return null; }
                if (reason && reason.RequireNotes && !p.notes()) { p.message("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.CancelNotesIsRequired) %>"); return null; }
                values.cancelReason = reason ? reason.ID : -1; values.cancelNotes = p.notes();
                return values;
            }
            p.canEndNow = function (b) {
                var now = moment.utc();
                return b.CanEditBooking && !b.VideoConference && moment.utc(b.GmtStartTime) <= now && now < moment.utc(b.GmtEndTime);
            };
            // The reservation's "cancel reservation" action (it has no link) cancels all its bookings that may be.
            document.getElementById("reservation-summary").addEventListener("click", function (e) {
                if (e.target.tagName != "A" || e.target.textContent != "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.CancelReservation) %>") return;
                e.preventDefault();
                if (!confirm("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.CancelReservationConfirmMessage) %>")) return;
                p.selected(p.BookingData.filter(function (b) { return b.CanCancelBooking; }).map(function (b) { return b.Id; }));
                p.cancelSelected();
            });
            p.cancelSelected = function () { var v = cancelValues({ bookingIds: p.selected().join(",") }); if (v) send("cancelBooking", v); };
            p.cancelOccurrence = function (b) { var v = cancelValues({ bookingId: b.Id }); if (v) send("cancelOccurrence", v); };
            p.endNow = function (b) { if (confirm("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.EndNowConfirm) %>")) send("endNow", { bookingId: b.Id }); };
            p.getHosts = function (b) { send("getLocationsForHostChange", { bookingId: b.Id }); };
            p.changeHost = function () { send("changeHost", { bookingId: p.newHost() }); };
            p.editLocation = function (b) { p.odLocation(b.RoomDescription); p.locationBooking(b); };
            p.saveLocation = function () { send("updateODLocation", { bookingId: p.locationBooking().Id, odLocation: p.odLocation() }); };
            p.getSetups = function (b) { p.setupBooking(null); send("getSetupsForBooking", { bookingId: b.Id }); };
            p.saveSetup = function () {
                if (p.setupCount() === "" || p.setupCount() == null) { p.message("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.SetupCountMustBeSpecified) %>"); return; }
                if (<%= SetupTypeValidation == 2 ? "true" : "false" %> && !p.setupTypeId()) { p.message("<%= HttpUtility.JavaScriptStringEncode(string.Format(Resources.Messages.IsRequiredFormat, Resources.ScreenText.SetupType)) %>"); return; }
                send("updateSetup", { bookingId: p.setupBooking().Id, setupTypeId: p.setupTypeId() || 0, setupCount: p.setupCount() });
            };
            window.bookingActionDone = function (result, router) {
                var r = eval("(" + result + ")");
                if (r && r.success === "0") { p.message(r.msg); return; }
                if (router == "getLocationsForHostChange") { p.hosts(r.Bookings); return; }
                if (router == "getSetupsForBooking") {
                    p.setups(r.Setups); p.setupTypeId(r.BookingDetails[0].SetupTypeId || undefined); p.setupCount(r.BookingDetails[0].SetupCount);
                    p.setupBooking(r.BookingDetails[0]); return;
                }
                location.reload();
            };
            ko.applyBindings(p, document.getElementById("booking-actions"));
        })(vems.reservationSummaryViewModel);
    </script>
    <script>
        (function (model) {
            if (!model || model.ViewOnly) return;
            var add = document.getElementById("add-booking-link");
            if (model.AddBookingLink) { add.href = model.AddBookingLink; add.style.display = ""; }
            if (model.ServiceOnly) return;
            model.BookingData.filter(function (b) { return b.CanEditBooking && b.EditUrl; }).forEach(function (b) {
                var li = document.createElement("li"), edit = document.createElement("a");
                li.textContent = moment(b.EventStart).format("L LT") + " " + b.RoomDescription + " ";
                edit.className = "edit-booking"; edit.href = b.EditUrl; edit.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.EditBooking) %>";
                li.appendChild(edit);
                document.getElementById("booking-edit-links").appendChild(li);
            });
        })(vems.reservationSummaryViewModel);
    </script>
    <script>
        // The attachments: the model's list, then the list each callback answers; a file is read in the browser and sent in base64.
        (function (model) {
            if (!model || !model.AllowAttachments || model.ViewOnly) return;
            var message = document.getElementById("attachmentMessage");
            document.getElementById("attachments").style.display = "";
            function say(text, ok) {
                message.textContent = text; message.className = "alert " + (ok ? "alert-success" : "alert-danger"); message.style.display = text ? "" : "none";
            }
            function send(router, values, done) {
                values.router = router; values.selectionType = 1;
                values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
                var arg = JSON.stringify(values), context = done;
                <%= AttachmentsCallback %>;
            }
            function list(files) {
                var ul = document.getElementById("attachment-list");
                ul.innerHTML = "";
                document.getElementById("no-attachments").style.display = files.length ? "none" : "";
                files.forEach(function (f) {
                    var li = document.createElement("li"), link = document.createElement("a");
                    link.className = "attachment-link"; link.href = f.Link; link.textContent = f.name;
                    li.appendChild(link);
                    li.appendChild(document.createTextNode(f.Description ? " " + f.Description + " " : " "));
                    if (f.AllowWebDelete) {
                        var remove = document.createElement("a");
                        remove.className = "attachment-remove"; remove.href = "#"; remove.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.RemoveAttachment) %>";
                        remove.onclick = function () { send("deleteAttachment", { attachmentId: f.Id }, "<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.AttachmentRemoved) %>"); return false; };
                        li.appendChild(remove);
                    }
                    ul.appendChild(li);
                });
            }
            window.attachmentsDone = function (result, done) {
                var r = eval("(" + result + ")");
                if (r.success === "0") { say(r.msg, false); return; }
                list(r.attachments);
                say(done, true);
            };
            document.getElementById("attachmentUpload").onclick = function () {
                var file = document.getElementById("attachmentFile").files[0], reader = new FileReader();
                if (!file) return;
                reader.onload = function () {
                    send("addAttachment", { fileName: file.name, file: reader.result.split(",")[1], description: document.getElementById("attachmentDescription").value },
                        "<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.AttachmentAdded) %>");
                };
                reader.readAsDataURL(file);
            };
            list(model.Attachments || []);
        })(vems.reservationSummaryViewModel);
    </script>
</asp:Content>
