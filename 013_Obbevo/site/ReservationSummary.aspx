<%@ Page Language="C#" Inherits="Reservations_ReservationSummary" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSReservationSummaryQMark" runat="server" LookupKey="VEMSReservationSummaryQMark" />
    <% if (showCheckinSuccess == 1) { %><p class="alert alert-success"><%= Resources.Messages.CheckinSuccessful %></p><% } %>
    <% if (showCheckinUnavailable == 1) { %><p class="alert alert-warning"><%= Resources.Messages.CheckinUnsuccessful %></p><% } %>
    <div id="reservation-summary">
        <h1 data-bind="text: ReservationData[0].EventName"></h1>
        <ul class="list-inline" data-bind="foreach: ViewOnly ? [] : ReservationActions.concat(ReservationViewActions)">
            <li><a data-bind="text: Description, attr: { href: Link || '#' }"></a></li>
        </ul>
        <table class="table">
            <tbody data-bind="foreach: BookingData">
                <tr><td data-bind="text: moment(EventStart).format('L')"></td><td data-bind="text: moment(EventStart).format('LT') + ' - ' + moment(EventEnd).format('LT')"></td>
                    <td data-bind="text: Location"></td><td data-bind="text: Status"></td></tr>
            </tbody>
        </table>
        <obbevo:HelpButton ID="VEMSCategoryAvailabilityHelp" runat="server" LookupKey="VEMSCategoryAvailabilityHelp" />
    </div>
    <%-- The link to cancel bookings that the model carries (CancelBookingsLink, empty where the user may not cancel). --%>
    <p><a id="cancel-bookings-link" style="display:none"><%= Resources.ScreenText.CancelBookings %></a></p>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.reservationSummaryViewModel = <%= ViewModelData ?? "null" %>;
        if (vems.reservationSummaryViewModel) { ko.applyBindings(vems.reservationSummaryViewModel, document.getElementById("reservation-summary")); }
    </script>
    <script>
        (function (model, link) {
            if (model && model.CancelBookingsLink) { link.href = model.CancelBookingsLink; link.style.display = ""; }
        })(vems.reservationSummaryViewModel, document.getElementById("cancel-bookings-link"));
    </script>
</asp:Content>
