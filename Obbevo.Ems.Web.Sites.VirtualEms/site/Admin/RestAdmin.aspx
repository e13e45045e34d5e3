<%@ Page Language="C#" Inherits="Admin_RestAdmin" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.RestAdmin %></h1>
    <table id="rest-admin" class="table">
        <tr><th><%= Resources.ScreenText.MobileAuthentication %></th><td><select class="form-control" data-bind="options: ['webuser', 'ldap', 'ntlm', 'saml', 'openId', 'header'], value: MobileAuthMethod"></select></td></tr>
        <tr><th><%= Resources.ScreenText.RequireDomain %></th><td><input type="checkbox" data-bind="checked: NTLMRequireDomain" /></td></tr>
        <tr><th><%= Resources.ScreenText.DomainName %></th><td><input type="text" class="form-control" data-bind="value: NTLMDomainValue" /></td></tr>
        <tr><th><%= Resources.ScreenText.HeaderVariable %></th><td><input type="text" class="form-control" data-bind="value: MobileAuthHeaderVariable" /></td></tr>
        <tr><th><%= Resources.ScreenText.UsePersistentAuthentication %></th><td><input type="checkbox" data-bind="checked: MobileAuthIsPersistent" /></td></tr>
        <tr><th><%= Resources.ScreenText.PersistentAuthentication %></th><td><input type="number" class="form-control" data-bind="value: MobileAuthPersistMinutes" /></td></tr>
        <tr><th><%= Resources.ScreenText.RequireTwoFactor %></th><td><input type="checkbox" data-bind="checked: MobileRequireTwoFactor" /></td></tr>
        <tr><th><%= Resources.ScreenText.OpenIDUserInfoEndpoint %></th><td><input type="text" class="form-control" data-bind="value: OpenIDUserInfoEndpoint" /></td></tr>
        <tr><th><%= Resources.ScreenText.OpenIDUserInfoRequestMethod %></th><td><input type="number" class="form-control" data-bind="value: OpenIDUserInfoRequestMethod" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLHttpFormPostAttribute %></th><td><input type="text" class="form-control" data-bind="value: SAMLHttpFormPostAttribute" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLIdentityAttributeName %></th><td><input type="text" class="form-control" data-bind="value: SAMLIdentityAttributeName" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLIdentityField %></th><td><input type="number" class="form-control" data-bind="value: SAMLIdentityField" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLIdpIssuer %></th><td><input type="text" class="form-control" data-bind="value: SAMLIdpIssuer" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLSPIssuer %></th><td><input type="text" class="form-control" data-bind="value: SAMLSPIssuer" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLIdpRedirectURL %></th><td><input type="text" class="form-control" data-bind="value: SAMLIdpRedirectURL" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLSPCallbackURL %></th><td><input type="text" class="form-control" data-bind="value: SAMLSPCallbackURL" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLIdpCertPublicPath %></th><td><input type="text" class="form-control" data-bind="value: SAMLIdpCertPublicPath" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLSPCertPrivatePath %></th><td><input type="text" class="form-control" data-bind="value: SAMLSPCertPrivatePath" /></td></tr>
        <tr><th><%= Resources.ScreenText.SAMLSPCertPublicPath %></th><td><input type="text" class="form-control" data-bind="value: SAMLSPCertPublicPath" /></td></tr>
    </table>
    <button type="button" id="rest-admin-save" class="btn btn-primary"><%= Resources.ScreenText.Save %></button>
    <span id="rest-admin-message"></span>
    <h2><%= Resources.ScreenText.ErrorLogs %></h2>
    <table class="table"><tbody id="ErrorLogHolder" runat="server"></tbody></table>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // Shows the settings; Save sends them to the script service's SaveRestAdmin and shows its message.
        vems.restAdminViewModel = <%= JsonViewModel %>;
        ko.applyBindings(vems.restAdminViewModel, document.getElementById("rest-admin"));
        $("#rest-admin-save").on("click", function () {
            $.ajax({ url: "../ServerApi.asmx/SaveRestAdmin", type: "POST", contentType: "application/json; charset=utf-8", dataType: "json",
                data: JSON.stringify({ settings: ko.toJSON(vems.restAdminViewModel) }) })
                .done(function (r) { $("#rest-admin-message").text(JSON.parse(r.d).Message); })
                .fail(function (x) { $("#rest-admin-message").text(x.responseText); });
        });
    </script>
</asp:Content>
