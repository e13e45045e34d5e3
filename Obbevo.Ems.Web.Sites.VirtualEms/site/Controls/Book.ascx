<%@ Control Language="C#" Inherits="Controls_Book" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" TagName="BookingDetails" Src="~/Controls/BookingDetails.ascx" %>
<%-- The hour-by-room grid of a day: its navigation (the hosting page's movePamBook moves it), the header of hours and the rooms with their bookings (filled by the page's callback: headerHtml, bookHtml). --%>
<div id="resBookDateNav" runat="server" class="book-nav">
    <div id="arrowwrappers" runat="server">
        <asp:LinkButton ID="movePreviousDay" runat="server">&laquo;</asp:LinkButton>
        <asp:LinkButton ID="movePrevious" runat="server">&lsaquo;</asp:LinkButton>
        <obbevo:LocalizableLabel ID="OnDateLabel" runat="server" />
        <asp:LinkButton ID="moveNext" runat="server">&rsaquo;</asp:LinkButton>
        <asp:LinkButton ID="moveNextDay" runat="server">&raquo;</asp:LinkButton>
    </div>
    <div id="hoursHolder" runat="server">
        <asp:Label ID="HoursLabel" runat="server" /> <asp:Label ID="HoursPipe" runat="server">|</asp:Label>
        <asp:LinkButton ID="FilterImage" runat="server" /> <asp:LinkButton ID="filterButton" runat="server" />
    </div>
</div>
<div id="DateHolders" runat="server" class="book-grid">
    <p><asp:Literal ID="loadmsg" runat="server" /></p>
    <div id="bookHeader"><asp:PlaceHolder ID="BookHeaderContainer" runat="server" /></div>
    <div id="bookContent"><asp:PlaceHolder ID="BookContent" runat="server" /></div>
</div>
<div style="display:none"><vems:BookingDetails ID="BookingTip" runat="server" /></div>
