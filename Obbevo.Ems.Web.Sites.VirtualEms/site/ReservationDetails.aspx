<%@ Page Language="C#" Inherits="ReservationDetails" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%@ Register TagPrefix="vems" TagName="ReservationDetails" Src="~/Controls/ReservationDetails.ascx" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <vems:ReservationDetails ID="CoreBookingDetails" runat="server" />
    <asp:Repeater ID="bookingNotes" runat="server"><ItemTemplate><p><%# Eval("Notes") %></p></ItemTemplate></asp:Repeater>
    <p><asp:Image ID="addResIcs" runat="server" AlternateText="<%$ Resources:ScreenText, AddToMyCalendar %>" />
        <asp:LinkButton ID="DownloadIcs" runat="server" OnClick="DownloadIcs_Click" Text="<%$ Resources:ScreenText, DownloadAllDatesAsICS %>" /></p>
    <div id="AddThisHolder" runat="server"></div>
    <div id="selected-date">
        <h2><%= Resources.ScreenText.SelectedDate %></h2>
        <vems:BrowseEventsGrid ID="SelectedDatesGrid" runat="server" CssClass="table" OnRowCommand="SelectedDatesGrid_RowCommand" />
    </div>
    <h2><%= Resources.ScreenText.Bookings %></h2>
    <vems:BrowseEventsGrid ID="AllBookingsGrid" runat="server" CssClass="table" />
    <script>
        // Without a date asked for, the page opens on all bookings.
        function loadTab() { document.getElementById("selected-date").style.display = "none"; }
    </script>
</asp:Content>
