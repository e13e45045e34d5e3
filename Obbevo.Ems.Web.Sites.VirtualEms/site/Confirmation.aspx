<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.Confirmation" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Heading %></h1>
    <% if (EmailSent) { %><p><%= Resources.Messages.AConfirmationHasBeenSentTo %> <%: EmailAddress %></p><% } %>
</asp:Content>
