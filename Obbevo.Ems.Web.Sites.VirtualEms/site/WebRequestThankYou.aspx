<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.WebRequestThankYou" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.WebRequestThankYou %></h1>
    <obbevo:WebText ID="ThankYouHelp" runat="server" LookupKey="VemsWebRequestThankYouHelp" />
</asp:Content>
