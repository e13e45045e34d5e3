<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ResourceDetails" %>
<%@ Register TagPrefix="vems" TagName="ResourceDetails" Src="~/Controls/ResourceDetails.ascx" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h2><%= Resources.PageTitles.ResourceDetails %></h2>
    <vems:ResourceDetails ID="ResourceDetail" runat="server" />
    <button type="button" class="btn btn-default" onclick="window.close();"><%= Resources.ScreenText.Close %></button>
</asp:Content>
