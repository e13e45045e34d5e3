<%@ Page Language="C#" Inherits="Admin_LdapConfiguration" %>
<script runat="server">
    // The button caption from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnInit(EventArgs e) { base.OnInit(e); SaveButton.Text = Resources.ScreenText.Save; }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.LdapConfiguration %></h1>
    <table id="ldap-configuration" class="table">
        <tr><th><%= Resources.ScreenText.PathForLdapQuery %></th><td><input type="text" class="form-control" data-bind="value: LdapPath" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapUser %></th><td><input type="text" class="form-control" data-bind="value: LdapUser" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapQueryToFindUsers %></th><td><input type="text" class="form-control" data-bind="value: LdapQueryToFindUsers" /></td></tr>
    </table>
    <asp:Button ID="SaveButton" runat="server" CssClass="btn btn-primary" OnClick="SaveButton_Click" />
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.ldapConfigurationViewModel = <%= JsonViewModel == "" ? "null" : JsonViewModel %>;
        if (vems.ldapConfigurationViewModel) ko.applyBindings(vems.ldapConfigurationViewModel, document.getElementById("ldap-configuration"));
    </script>
</asp:Content>
