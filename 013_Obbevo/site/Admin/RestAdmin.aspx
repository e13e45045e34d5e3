<%@ Page Language="C#" Inherits="Admin_RestAdmin" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.RestAdmin %></h1>
    <table id="rest-admin" class="table">
        <tr><th><%= Resources.ScreenText.MobileAuthentication %></th><td data-bind="text: MobileAuthMethod"></td></tr>
        <tr><th><%= Resources.ScreenText.OpenIDUserInfoEndpoint %></th><td data-bind="text: OpenIDUserInfoEndpoint"></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLIdentityAttributeName %></th><td data-bind="text: SAMLIdentityAttributeName"></td></tr>
    </table>
    <h2><%= Resources.ScreenText.ErrorLogs %></h2>
    <table class="table"><tbody id="ErrorLogHolder" runat="server"></tbody></table>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.restAdminViewModel = <%= JsonViewModel %>;
        ko.applyBindings(vems.restAdminViewModel, document.getElementById("rest-admin"));
    </script>
</asp:Content>
