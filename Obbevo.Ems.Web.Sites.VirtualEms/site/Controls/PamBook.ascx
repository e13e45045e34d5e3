<%@ Control Language="C#" Inherits="Controls_PamBook" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%-- The attendees' free/busy from the calendar service: its navigation (the hosting page's movePamBook moves it), the header of hours and a row per attendee with the link that takes the attendee off or opens a distribution list (filled by the page's callback: pamHeaderHtml, pamBookHtml). --%>
<div id="pamBookHolder" runat="server" class="pam-book">
    <div id="PamDateHolders" runat="server" class="book-nav">
        <asp:ImageButton ID="movePreviousDay" runat="server" AlternateText="&laquo;" OnClientClick="return movePamBook(-24);" />
        <asp:ImageButton ID="movePrevious" runat="server" AlternateText="&lsaquo;" />
        <obbevo:LocalizableLabel ID="OnDateLabel" runat="server" />
        <asp:ImageButton ID="moveNext" runat="server" AlternateText="&rsaquo;" />
        <asp:ImageButton ID="moveNextDay" runat="server" AlternateText="&raquo;" OnClientClick="return movePamBook(24);" />
        <span id="hoursHolder" runat="server"><asp:Literal ID="HoursLabel" runat="server" /></span>
    </div>
    <div id="pamBookHeader"><asp:PlaceHolder ID="BookHeaderContainer" runat="server" /></div>
    <div id="pamBookContent"><asp:PlaceHolder ID="BookContent" runat="server" /></div>
</div>
<div id="pamErrorHolder" runat="server" visible="false" class="alert alert-warning"><asp:Label ID="pamErrorMessage" runat="server" /></div>
