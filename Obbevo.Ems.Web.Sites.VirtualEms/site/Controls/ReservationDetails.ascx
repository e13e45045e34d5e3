<%@ Control Language="C#" Inherits="Controls_ReservationDetails" %>
<asp:DetailsView ID="Details" runat="server" AutoGenerateRows="false" CssClass="table">
    <Fields>
        <asp:BoundField DataField="ReservationID" HeaderText="<%$ Resources:ScreenText, ReservationId %>" />
        <asp:BoundField DataField="EventName" HeaderText="<%$ Resources:ScreenText, EventName %>" />
        <asp:BoundField DataField="FirstBooking" HeaderText="<%$ Resources:ScreenText, FirstBooking %>" DataFormatString="{0:d}" />
        <asp:BoundField DataField="LastBooking" HeaderText="<%$ Resources:ScreenText, LastBooking %>" DataFormatString="{0:d}" />
        <asp:BoundField DataField="TotalNumberOfBookings" HeaderText="<%$ Resources:ScreenText, TotalNumberBooking %>" />
        <asp:BoundField DataField="GroupName" HeaderText="<%$ Resources:ScreenText, Group %>" />
        <asp:BoundField DataField="ContactName" HeaderText="<%$ Resources:ScreenText, ContactName %>" />
        <asp:BoundField DataField="ContactPhone" HeaderText="<%$ Resources:ScreenText, Phone %>" />
        <asp:BoundField DataField="ContactFax" HeaderText="<%$ Resources:ScreenText, Fax %>" />
        <asp:BoundField DataField="ContactEmail" HeaderText="<%$ Resources:ScreenText, EmailAddress %>" />
        <asp:BoundField DataField="EventType" HeaderText="<%$ Resources:ScreenText, EventType %>" />
        <asp:BoundField DataField="EventCoordinator" HeaderText="<%$ Resources:ScreenText, EventCoordinator %>" />
        <asp:BoundField DataField="Salesperson" HeaderText="<%$ Resources:ScreenText, SalesPerson %>" />
        <asp:HyperLinkField DataNavigateUrlFields="RegistrationUrl" DataTextField="RegistrationUrl" HeaderText="<%$ Resources:ScreenText, RegistrationUrl %>" />
    </Fields>
</asp:DetailsView>
