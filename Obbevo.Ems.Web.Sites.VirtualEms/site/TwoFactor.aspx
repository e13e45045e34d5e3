<%@ Page Language="C#" Inherits="TwoFactor" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.TwoFactorAuthentication %></h1>
    <% if (string.IsNullOrEmpty(TwoFactorKey)) { %>
    <p><%= Resources.Messages.TwoFactorNoKey %></p>
    <% } else { %>
    <p><%= Resources.ScreenText.TwoFactorStep1 %>: <code id="twoFactorKey"><%: TwoFactorKey %></code></p>
    <% if (!string.IsNullOrEmpty(QRCodeUrl)) { %>
    <p><%= Resources.ScreenText.TwoFactorStep2 %>: <a id="twoFactorUrl" href="<%: QRCodeUrl %>"><%: QRCodeUrl %></a></p>
    <% } %>
    <% } %>
</asp:Content>
