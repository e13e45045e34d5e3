<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms._Default" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The sign-in button's caption from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); btnLogin.Text = Resources.ScreenText.Login; }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:ApplicationLabelText ID="ApplicationTitle" runat="server" LookupKey="vemsDefaultPageTitle" AllowEmpty="true" />
    <div class="row">
        <div class="col-md-8">
            <obbevo:WebText ID="HomeHelp" runat="server" LookupKey="vemsDefaultPageMain" AllowEmpty="true" />
            <obbevo:HelpButton ID="guestHelp" runat="server" LookupKey="vemsDefaultPageGetStarted" />
            <obbevo:HelpButton ID="userHelp" runat="server" LookupKey="vemsDefaultPageUserHelp" />
            <a id="loginHelpEdit" runat="server" href="#" class="HelpTextEditLink" data-helptextkey="vemsDefaultPageMainGuest"><%= Resources.ScreenText.Edit %></a>
        </div>
        <div id="sign-in" class="col-md-4">
            <h2><%= Resources.ScreenText.Login %></h2>
            <obbevo:WebText ID="WebText1" runat="server" LookupKey="vemsSignInText" AllowEmpty="true" />
            <div class="form-group">
                <label for="<%= userID_input.ClientID %>"><%= Resources.ScreenText.UserId %></label>
                <asp:TextBox ID="userID_input" runat="server" CssClass="form-control" autocomplete="username" />
            </div>
            <div class="form-group">
                <label for="pwdhid"><%= Resources.ScreenText.Password %></label>
                <input type="password" id="pwdhid" name="pwdhid" class="form-control" autocomplete="current-password" />
            </div>
            <obbevo:DropDownWithLabel ID="DomainList" runat="server" />
            <p class="text-danger"><asp:Literal ID="litValidationMsg" runat="server" /></p>
            <asp:Button ID="btnLogin" runat="server" CssClass="btn btn-primary" OnClick="btnLogin_Click" />
            <div id="forgotPasswordContainer" runat="server"><a href="ForgotPassword.aspx"><%= Resources.ScreenText.ForgotYourPassword %></a></div>
        </div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.signInViewModel = <%= SignInViewModelJson %>;
        vems.webTemplates = <%= WebTemplates %>;
        vems.eventCountsForMonth = <%= EventCountsForMonth %>;
        vems.classicRequestLink = "<%= ClassicRequestLink %>";
        vems.loadActionMessage = "<%= LoadActionMessage %>";
        vems.floorMapHash = "<%= FloorMapHash %>";
        vems.floorMapWebServiceUrl = "<%= FloormapWebserviceUrl %>";
        vems.autoRefreshBookings = <%= AutoRefreshBookings ? "true" : "false" %>;
        vems.autoRefreshInterval = <%= AutoRefreshInterval %>;
        vems.sessionTimedOut = <%= Timeout ? "true" : "false" %>;
        vems.showPendingAccountError = <%= ShowPendingAcctError ? "true" : "false" %>;
        vems.confirmType = "<%= HttpUtility.JavaScriptStringEncode(ConfMsgType) %>";
        vems.confirmEmail = "<%= HttpUtility.JavaScriptStringEncode(ConfEmail) %>";
    </script>
</asp:Content>
