<%@ Page Language="C#" Inherits="Admin_LdapConfiguration" %>
<script runat="server">
    // The button caption from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnInit(EventArgs e) { base.OnInit(e); SaveButton.Text = Resources.ScreenText.Save; }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.LdapConfiguration %></h1>
    <table id="ldap-configuration" class="table">
        <tr><th><%= Resources.ScreenText.LDAP %></th><td><input type="checkbox" data-bind="checked: AuthenticateWithLdap" /></td></tr>
        <tr><th><%= Resources.ScreenText.UseLDAPForTemplateAssignment %></th><td><input type="checkbox" data-bind="checked: UseLdapForAssignTemplates" /></td></tr>
        <tr><th><%= Resources.ScreenText.PathForLdapQuery %></th><td><input type="text" class="form-control" data-bind="value: LdapPath" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapUser %></th><td><input type="text" class="form-control" data-bind="value: LdapUser" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapUserPassword %></th><td><input type="password" class="form-control" autocomplete="new-password" data-bind="value: LdapUserPassword" /></td></tr>
        <tr><th><%= Resources.ScreenText.AuthenticationType %></th><td><select class="form-control" data-bind="options: AuthTypes, optionsText: 'Name', optionsValue: 'Key', value: AuthenticationMethod"></select></td></tr>
        <tr><th>Active Directory</th><td><input type="checkbox" data-bind="checked: UsingActiveDirectory" /></td></tr>
        <tr><th><%= Resources.ScreenText.NameProperty %></th><td><input type="text" class="form-control" data-bind="value: txtLdapNameProperty" /></td></tr>
        <tr><th><%= Resources.ScreenText.PhoneProperty %></th><td><input type="text" class="form-control" data-bind="value: txtLdapPhoneProperty" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapAccountUserId %></th><td><input type="text" class="form-control" data-bind="value: LdapAccount" /></td></tr>
        <tr><th><%= Resources.ScreenText.FullLdapUserId %></th><td><input type="text" class="form-control" data-bind="value: txtLdapFullUserId" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapGroupCategory %></th><td><input type="text" class="form-control" data-bind="value: LdapGroupCatetory" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapGroupName %></th><td><input type="text" class="form-control" data-bind="value: txtLdapGroupName" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapGroupMemberName %></th><td><input type="text" class="form-control" data-bind="value: txtLdapGroupMemberName" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapGroupMemberUserName %></th><td><input type="text" class="form-control" data-bind="value: txtLdapGroupMemberUserName" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapQueryForSecurityGroups %></th><td><input type="text" class="form-control" data-bind="value: LdapQueryForSecurityGroups" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapQueryToFindUsers %></th><td><input type="text" class="form-control" data-bind="value: LdapQueryToFindUsers" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapQueryToFindUsersWithSpace %></th><td><input type="text" class="form-control" data-bind="value: LdapQueryToFindUsersWithSpace" /></td></tr>
        <tr><th><%= Resources.ScreenText.DomainToAppend %></th><td><input type="text" class="form-control" data-bind="value: txtLdapDomainToAppend" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapDomainList %></th><td><input type="text" class="form-control" data-bind="value: LdapDomainList" /></td></tr>
        <tr><th><%= Resources.ScreenText.LdapWebUserFieldToUseForAuthentication %></th><td><select class="form-control" data-bind="options: FieldToUseOptions, optionsText: 'Name', optionsValue: 'Key', value: ddlWebUserFieldToUse"></select></td></tr>
        <tr><th colspan="2"><%= Resources.ScreenText.CommunicationOptions %></th></tr>
        <tr><th><%= Resources.ScreenText.UseCommunicationOptions %></th><td><input type="checkbox" data-bind="checked: UseCommunicationOptions" /></td></tr>
        <tr><th><%= Resources.ScreenText.UseSSL %></th><td><input type="checkbox" data-bind="checked: UseSSL" /></td></tr>
        <tr><th><%= Resources.ScreenText.CertificatePath %></th><td><input type="text" class="form-control" data-bind="value: CertificatePath" /></td></tr>
        <tr><th><%= Resources.ScreenText.AuthenticationType %></th><td><select class="form-control" data-bind="options: ProtocolAuthTypeOptions, optionsText: 'Name', optionsValue: 'Key', value: ProtocolAuthType"></select></td></tr>
        <tr><th><%= Resources.ScreenText.SearchRoot %></th><td><input type="text" class="form-control" data-bind="value: SearchRoot" /></td></tr>
        <tr><th><%= Resources.ScreenText.UserSearchFilter %></th><td><input type="text" class="form-control" data-bind="value: UserSearchFilter" /></td></tr>
        <tr><th><%= Resources.ScreenText.TokenGroupSearchFilter %></th><td><input type="text" class="form-control" data-bind="value: TokenGroupSearchFilter" /></td></tr>
        <tr><th><%= Resources.ScreenText.ProtocolVersion %></th><td><input type="text" class="form-control" data-bind="value: LdapProtocolVersion" /></td></tr>
        <tr><th colspan="2"><%= Resources.ScreenText.TestConfiguration %></th></tr>
        <tr><th><%= Resources.ScreenText.UserId %></th><td><input type="text" class="form-control" data-bind="value: TestUserId" /></td></tr>
        <tr><th><%= Resources.ScreenText.Password %></th><td><input type="password" class="form-control" autocomplete="new-password" data-bind="value: TestPassword" /></td></tr>
    </table>
    <input type="hidden" id="LdapConfiguration" name="LdapConfiguration" />
    <asp:Button ID="SaveButton" runat="server" CssClass="btn btn-primary" OnClick="SaveButton_Click" />
    <div id="ldap-test-results"><%= TestResults %></div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // Shows the settings; on Save the page posts them back as the model's JSON (saveScreen reads it).
        vems.ldapConfigurationViewModel = <%= JsonViewModel == "" ? "null" : JsonViewModel %>;
        (function (vm) {
            if (!vm) return;
            function keyed(names) { return $.map(names, function (name, i) { return { Key: i, Name: name }; }); }
            vm.ProtocolAuthTypeOptions = keyed(vm.ProtocolAuthTypesDS);
            vm.FieldToUseOptions = keyed(vm.FieldToUse);
            ko.applyBindings(vm, document.getElementById("ldap-configuration"));
            $("#<%= SaveButton.ClientID %>").on("click", function () { $("#LdapConfiguration").val(ko.toJSON(vm)); });
        })(vems.ldapConfigurationViewModel);
    </script>
</asp:Content>
