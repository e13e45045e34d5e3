<%@ Control Language="C#" Inherits="Controls_BookingDetails" %>
<%-- The rows in the order the code indexes them; a booking holds no contact, coordinator, salesperson or booking count, so those rows stay empty. --%>
<asp:DetailsView ID="Details" runat="server" AutoGenerateRows="false" GridLines="None">
    <Fields>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.ReservationId %></HeaderTemplate><ItemTemplate><%# Eval("ReservationId") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.BookingId %></HeaderTemplate><ItemTemplate><%# Eval("Id") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.EventName %></HeaderTemplate><ItemTemplate><%# Eval("EventName") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.EventType %></HeaderTemplate><ItemTemplate><%# Eval("EventType") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Date %></HeaderTemplate><ItemTemplate><%# Eval("Date", "{0:d}") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Location %></HeaderTemplate><ItemTemplate><%# Eval("ToolTipLocationDisplay") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.ReservedTime %></HeaderTemplate><ItemTemplate><%# Eval("ReservedTime") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.EventTime %></HeaderTemplate><ItemTemplate><%# Eval("EventTime") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Setup %></HeaderTemplate><ItemTemplate><%# Eval("SetupDisplay") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Status %></HeaderTemplate><ItemTemplate><%# Eval("Status") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Group %></HeaderTemplate><ItemTemplate><%# Eval("GroupName") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.ContactName %></HeaderTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.ContactPhone %></HeaderTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.ContactFax %></HeaderTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.ContactEmail %></HeaderTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.EventCoordinator %></HeaderTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.SalesPerson %></HeaderTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.FirstBooking %></HeaderTemplate><ItemTemplate><%# Eval("FirstBooking", "{0:d}") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.LastBooking %></HeaderTemplate><ItemTemplate><%# Eval("LastBooking", "{0:d}") %></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.TotalNumberBooking %></HeaderTemplate></asp:TemplateField>
        <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.RegistrationUrl %></HeaderTemplate><ItemTemplate><%# Eval("RegistrationUrl") %></ItemTemplate></asp:TemplateField>
    </Fields>
</asp:DetailsView>
