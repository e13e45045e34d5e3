<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ForgotPassword" %>
<%@ Register TagPrefix="dx" Namespace="DevExpress.Web" Assembly="DevExpress.Web" %>
<script runat="server">
    // The button's caption from the string resources (as on Default.aspx).
    protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); btnContinue.Text = Resources.ScreenText.Continue; }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.ScreenText.PasswordAssistance %></h1>
    <div class="form-group">
        <label for="<%= inputEmail.ClientID %>"><%= Resources.ScreenText.EmailAddress %></label>
        <input type="text" id="inputEmail" runat="server" class="form-control" autocomplete="email" />
    </div>
    <dx:ASPxCaptcha ID="CaptchaCtl" runat="server" CssClass="form-group" />
    <asp:Button ID="btnContinue" runat="server" CssClass="btn btn-primary" OnClick="btnContinue_Click" />
</asp:Content>
