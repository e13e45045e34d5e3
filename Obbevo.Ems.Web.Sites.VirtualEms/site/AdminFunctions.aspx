<%@ Page Language="C#" Inherits="AdminFunctions" %>
<script runat="server">
    // Button captions from the string resources (Mono's resource expressions cannot reach the precompiled ones); the handlers change some later.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        ClearCache.Text = Resources.ScreenText.ClearCache;
        EnableHelpText.Text = Resources.ScreenText.EnableHelpText;
        DisableCustomJavascript.Text = Resources.ScreenText.DisableCustomJs;
        readLicense.Text = Resources.ScreenText.ReadLicense;
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.AdminFunctions %></h1>
    <asp:HiddenField ID="HasLDAP" runat="server" />
    <asp:HiddenField ID="HasPAM" runat="server" />
    <p id="ldap-links" style="display:none"><a href="Admin_LdapConfiguration.aspx"><%= Resources.PageTitles.LdapConfiguration %></a> | <a href="Admin/RestAdmin.aspx"><%= Resources.PageTitles.RestAdmin %></a></p>
    <asp:HiddenField ID="IsLicensePostBack" runat="server" />
    <p><%= Resources.ScreenText.VirtualEmsVersion %> <asp:Literal ID="VirtualEmsVersion" runat="server" /><asp:Literal ID="NumericVersionNumber" runat="server" /></p>
    <table class="table">
        <tr><th><%= Resources.ScreenText.ConnectionSuccessful %></th><td><asp:Label ID="ConnectionSuccess" runat="server" /></td></tr>
        <tr><th><span id="DbConnectionStringLabel" runat="server"><%= Resources.ScreenText.ConnectionString %></span></th><td><asp:Label ID="DbConnectionString" runat="server" /></td></tr>
    </table>
    <p><asp:Button ID="ClearCache" runat="server" CssClass="btn btn-default" OnClick="ClearCache_Click" /> <asp:Label ID="ClearCacheHelp" runat="server"><%= Resources.ScreenText.ClearCacheHelp %></asp:Label></p>
    <p><asp:Button ID="EnableHelpText" runat="server" CssClass="btn btn-default" OnClick="EnableHelpText_Click" /> <asp:Label ID="EnableHelpTextEditModeHelp" runat="server"><%= Resources.ScreenText.EnableHelpTextEditModeHelp %></asp:Label></p>
    <p><asp:Button ID="EnableDetailedError" runat="server" CssClass="btn btn-default" OnClick="EnableDetailedError_Click" /> <asp:Label ID="EnableDetailedErrorHelp" runat="server"><%= Resources.ScreenText.EnableDetailedErrorHelp %></asp:Label></p>
    <p><asp:Button ID="DisableCustomJavascript" runat="server" CssClass="btn btn-default" OnClick="DisableCustomJs_Click" /> <asp:Label ID="DisableCustomJsHelp" runat="server"><%= Resources.ScreenText.DisableCustomJavascriptHelp %></asp:Label></p>
    <h2><%= Resources.ScreenText.ErrorLogs %></h2>
    <table class="table"><tbody id="ErrorLogHolder" runat="server"></tbody></table>
    <h2><%= Resources.ScreenText.LicenseInformation %></h2>
    <p><asp:Label ID="LicenseMessage" runat="server" Visible="false" /></p>
    <table class="table">
        <tr><th><%= Resources.ScreenText.ApplicationVersion %></th><td><asp:Label ID="AppVersion" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.LicensedFor %></th><td><asp:Label ID="ProductCodes" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.ExpirationDate %></th><td><asp:Label ID="ExpirationDate" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.AllowedWebUsers %></th><td><asp:Label ID="AllowedNumberOfUsers" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.CurrentActiveUsers %></th><td><asp:Label ID="ActualUsers" runat="server" /></td></tr>
    </table>
    <asp:Button ID="readLicense" runat="server" CssClass="btn btn-primary" OnClick="readLicense_Click" />
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The directory and REST settings pages are offered with the authentication licence (HasLDAP).
        if (document.getElementById("<%= HasLDAP.ClientID %>").value) document.getElementById("ldap-links").style.display = "";
    </script>
</asp:Content>
