<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.CancelBookings" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" TagName="CancelReasonsDiag" Src="~/Controls/CancelReasonsDiag.ascx" %>
<script runat="server">
    // The cancel-reason dialog gets the reservation, its template's rule and the cancel reasons before it loads; the
    // page's client callback sends the cancel.
    protected string CallbackReference;
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!IsPostBack && !string.IsNullOrEmpty(jsonViewModel))
        {
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Obbevo.Ems.Web.Sites.VirtualEms.Models.CancelBookingsModel>(jsonViewModel);
            CancelReasonsDiag.ReservationId = model.ReservationId;
            CancelReasonsDiag.RequireCancelReason = model.RequireCancelReason ? 1 : 0;
            CancelReasonsDiag.DataSource = Obbevo.Ems.Web.Sites.VirtualEms.Reservations.ReservationsDatabase.GetCancelReasons().Tables["CancelReasons"];
        }
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "cancelBookingsDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSCancelBookingsHelp" runat="server" LookupKey="VemsCancelBookingsHelp" />
    <div id="cancel-bookings">
        <p><a data-bind="attr: { href: breadcrumbLink }"><%= Resources.ScreenText.ReservationSummary %></a></p>
        <h1><%= Resources.ScreenText.CancelBookings %>: <span data-bind="text: eventName"></span></h1>
        <p data-bind="visible: bookingList.length == 0"><%= Resources.ScreenText.CancelBookingsNoBookings %></p>
        <table class="table" data-bind="visible: bookingList.length > 0">
            <thead><tr><th><input type="checkbox" id="select-all-bookings" data-bind="checked: allSelected" /></th><th><%= Resources.ScreenText.Date %></th>
                <th><%= Resources.ScreenText.Time %></th><th><%= Resources.ScreenText.Location %></th><th><%= Resources.ScreenText.Status %></th></tr></thead>
            <tbody data-bind="foreach: bookingList">
                <tr><td><input type="checkbox" name="cancelBooking" data-bind="checkedValue: Id, checked: $root.selected, enable: AllowCancel" /></td>
                    <td data-bind="text: moment(EventStart).format('L')"></td><td data-bind="text: moment(EventStart).format('LT') + ' - ' + moment(EventEnd).format('LT')"></td>
                    <td data-bind="text: Location"></td><td data-bind="text: Status"></td></tr>
            </tbody>
        </table>
    </div>
    <vems:CancelReasonsDiag ID="CancelReasonsDiag" runat="server" />
    <p id="cancel-bookings-message" class="text-danger"></p>
    <button type="button" id="cancel-bookings-button" class="btn btn-danger" onclick="return cancelBookings();"><%= Resources.ScreenText.btnCancelBookings %></button>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.cancelBookingsModel = <%= string.IsNullOrEmpty(jsonViewModel) ? "null" : jsonViewModel %>;
        (function (model) {
            if (!model) return;
            model.selected = ko.observableArray(model.selectedBookingIds);
            var cancellable = model.bookingList.filter(function (b) { return b.AllowCancel; }).map(function (b) { return b.Id; });
            model.allSelected = ko.pureComputed({
                read: function () { return cancellable.length > 0 && model.selected().length === cancellable.length; },
                write: function (all) { model.selected(all ? cancellable.slice() : []); }
            });
            ko.applyBindings(model, document.getElementById("cancel-bookings"));
        })(vems.cancelBookingsModel);

        // Cancels the ticked bookings with the dialog's reason and notes, then returns to the reservation summary.
        function cancelBookings() {
            var model = vems.cancelBookingsModel, message = document.getElementById("cancel-bookings-message");
            message.textContent = "";
            if (model.selected().length === 0) { message.textContent = ems_NoItemSelected; return false; }
            if (!Obbevo.CancelReasons.validate()) return false;
            var arg = JSON.stringify({
                router: "cancelBookings", reservationId: model.reservationId, bookingIds: model.selected().join("|") + "|",
                cancelReason: Obbevo.CancelReasons.reason() || -1, cancelNotes: Obbevo.CancelReasons.notes(),
                obbevoCSRFToken: document.getElementsByName("obbevoCSRFToken")[0].value
            });
            <%= CallbackReference %>;
            return false;
        }
        function cancelBookingsDone(result) {
            var r = eval("(" + result + ")");
            if (r.success == "1") location.href = vems.cancelBookingsModel.breadcrumbLink;
            else document.getElementById("cancel-bookings-message").textContent = r.msg;
        }
    </script>
</asp:Content>
