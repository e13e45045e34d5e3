<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ExpectedError" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.ExpectedError %></h1>
    <obbevo:WebText ID="ErrorText" runat="server" SuppressLookup="true" CssClass="alert alert-warning"><%= ErrorMessage %></obbevo:WebText>
</asp:Content>
