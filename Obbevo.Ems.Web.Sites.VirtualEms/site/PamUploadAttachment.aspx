<%@ Page Language="C#" Inherits="PamUploadAttachment" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        AddAttach.Text = Resources.ScreenText.AttachFile;
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <script>
        // The attachment kept on the session reservation: its name goes to the page that opened the popup.
        function setAttachment(name) {
            if (window.opener && window.opener.setAttachment) window.opener.setAttachment(name);
            window.close();
        }
    </script>
    <h2><%= Resources.ScreenText.AttachFile %></h2>
    <asp:FileUpload ID="fileToAttach" runat="server" />
    <asp:Button ID="AddAttach" runat="server" CssClass="btn btn-primary" OnClick="AddAttach_Click" />
</asp:Content>
