<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ChangePassword" %>
<script runat="server">
    // The button's caption from the string resources (as on Default.aspx).
    protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); resetPasswordBtn.Text = Resources.ScreenText.ResetPassword; }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%: PageHeader %></h1>
    <div class="form-group">
        <label for="<%= passwordInput.ClientID %>"><%= Resources.ScreenText.NewPassword %></label>
        <input type="password" id="passwordInput" runat="server" class="form-control" autocomplete="new-password" />
    </div>
    <div class="form-group">
        <label for="<%= passwordVerify.ClientID %>"><%= Resources.ScreenText.VerifyNewPassword %></label>
        <input type="password" id="passwordVerify" runat="server" class="form-control" autocomplete="new-password" />
    </div>
    <asp:Button ID="resetPasswordBtn" runat="server" CssClass="btn btn-primary" OnClick="resetPasswordBtn_Click" />
</asp:Content>
