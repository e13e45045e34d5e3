<%@ Page Language="C#" Inherits="ReconfirmBookings" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The page's client callback sends the reconfirmation.
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "reconfirmBookingsDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSReconfirmBookingsHelp" runat="server" LookupKey="VemsReconfirmBookingsHelp" />
    <div id="reconfirm-bookings">
        <p><a data-bind="attr: { href: breadcrumbLink }"><%= Resources.ScreenText.ReservationSummary %></a></p>
        <h1><%= Resources.ScreenText.ReconfirmBookings %>: <span data-bind="text: eventName"></span></h1>
        <p><%= Resources.Messages.ReconfirmBookingsInstructionsMessage %></p>
        <p data-bind="visible: bookings.length == 0"><%= Resources.ScreenText.ReconfirmBookingsNoData %></p>
        <table class="table" data-bind="visible: bookings.length > 0">
            <thead><tr><th></th><th><%= Resources.ScreenText.Date %></th><th><%= Resources.ScreenText.Time %></th>
                <th><%= Resources.ScreenText.Location %></th><th><%= Resources.ScreenText.Status %></th></tr></thead>
            <tbody data-bind="foreach: bookings">
                <tr><td><input type="checkbox" name="reconfirmBooking" data-bind="checkedValue: Id, checked: $root.selected" /></td>
                    <td data-bind="text: moment(EventStart).format('L')"></td><td data-bind="text: moment(EventStart).format('LT') + ' - ' + moment(EventEnd).format('LT') + ' ' + (TimezoneAbbreviation || '')"></td>
                    <td><a data-bind="text: Location, attr: { href: LocationLink }"></a></td><td data-bind="text: Status"></td></tr>
            </tbody>
        </table>
    </div>
    <p id="reconfirm-bookings-message" class="text-info"></p>
    <button type="button" id="reconfirm-bookings-button" class="btn btn-primary" onclick="return reconfirmBookings();"><%= Resources.ScreenText.ReconfirmBookings %></button>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.reconfirmBookingsModel = <%= string.IsNullOrEmpty(jsonViewModel) ? "null" : jsonViewModel %>;
        if (vems.reconfirmBookingsModel) {
            vems.reconfirmBookingsModel.selected = ko.observableArray(vems.reconfirmBookingsModel.selectedBookingIds);
            ko.applyBindings(vems.reconfirmBookingsModel, document.getElementById("reconfirm-bookings"));
        }

        // Reconfirms the ticked bookings (the linked one ticked to begin with).
        function reconfirmBookings() {
            var model = vems.reconfirmBookingsModel, message = document.getElementById("reconfirm-bookings-message");
            if (model.selected().length === 0) { message.textContent = ems_NoItemSelected; return false; }
            var arg = JSON.stringify({
                router: "reconfirmBookings", bookingIds: model.selected().join("|") + "|",
                obbevoCSRFToken: document.getElementsByName("obbevoCSRFToken")[0].value
            });
            <%= CallbackReference %>;
            return false;
        }
        function reconfirmBookingsDone(result) {
            var r = eval("(" + result + ")");
            document.getElementById("reconfirm-bookings-message").textContent = r.msg;
        }
    </script>
</asp:Content>
