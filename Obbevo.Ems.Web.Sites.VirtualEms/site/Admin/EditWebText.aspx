<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.EditWebText" ValidateRequest="false" %>
<%@ Register TagPrefix="dx" Namespace="DevExpress.Web.ASPxHtmlEditor" Assembly="DevExpress.Web" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); CultureLabel.Text = Resources.ScreenText.Language; SaveButton.Text = Resources.ScreenText.Save; BackToPage.Text = Resources.ScreenText.BackToPage; }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.EditWebText %></h1>
    <p><asp:Literal ID="ResDetails" runat="server" /> <asp:Literal ID="HelpTextKey" runat="server" /></p>
    <div class="form-group">
        <asp:Label ID="CultureLabel" runat="server" AssociatedControlID="CultureSettings" />
        <asp:DropDownList ID="CultureSettings" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="CultureSettings_SelectedIndexChanged" />
    </div>
    <dx:ASPxHtmlEditor ID="Editor1" runat="server" CssClass="form-control" />
    <asp:Button ID="SaveButton" runat="server" CssClass="btn btn-primary" OnClick="SaveButton_Click" />
    <asp:Button ID="BackToPage" runat="server" CssClass="btn btn-default" OnClick="BackToPage_Click" />
</asp:Content>
