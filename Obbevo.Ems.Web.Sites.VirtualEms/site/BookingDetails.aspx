<%@ Page Language="C#" Inherits="BookingDetails" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%@ Register TagPrefix="vems" TagName="BookingDetails" Src="~/Controls/BookingDetails.ascx" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.ScreenText.BookingDetails %></h1>
    <vems:BookingDetails ID="CoreBookingDetails" runat="server" />
    <p>
        <asp:Image ID="bookingIcs" runat="server" /><asp:LinkButton ID="downloadBookingIcs" runat="server" OnClick="downloadBookingIcs_Click"><%= Resources.ScreenText.AddToMyCalendar %></asp:LinkButton>
        <asp:Image ID="addResIcs" runat="server" /><asp:LinkButton ID="DownloadIcs" runat="server" OnClick="DownloadIcs_Click"><%= Resources.ScreenText.AddThisReservationToMyCalendar %></asp:LinkButton>
    </p>
    <div id="AddThisHolder" runat="server"><asp:HyperLink ID="AddThisLink" runat="server" CssClass="addthis_button" /></div>
    <asp:Repeater ID="bookingNotes" runat="server"><ItemTemplate><p><%# Eval("Notes") %></p></ItemTemplate></asp:Repeater>
    <h2><%= Resources.ScreenText.RelatedBookingsCaption %></h2>
    <vems:BrowseEventsGrid ID="RelatedBookingsGrid" runat="server" />
</asp:Content>
