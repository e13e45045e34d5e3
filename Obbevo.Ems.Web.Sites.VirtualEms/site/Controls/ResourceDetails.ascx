<%@ Control Language="C#" Inherits="Controls_ResourceDetails" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%-- A resource's details; the code hides the rows of Price, Quantity, Serves and MinQuantity (by their DataField) where they do not apply. --%>
<asp:DetailsView ID="Details" runat="server" AutoGenerateRows="false" GridLines="None" CssClass="table">
    <Fields>
        <asp:BoundField DataField="Description" />
        <asp:BoundField DataField="Category" />
        <asp:BoundField DataField="Price" DataFormatString="{0:N2}" />
        <asp:BoundField DataField="Quantity" />
        <asp:BoundField DataField="Serves" />
        <asp:BoundField DataField="MinQuantity" />
        <asp:BoundField DataField="Notes" />
    </Fields>
</asp:DetailsView>
<obbevo:ThumbnailViewer ID="RoomImages" runat="server" />
<script runat="server">
    // Row captions from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        string[] captions = { Resources.ScreenText.Description, Resources.ScreenText.CategoryLabel, Resources.ScreenText.Price, Resources.ScreenText.Quantity,
            Resources.ScreenText.Serves, Resources.ScreenText.MinimumQty, Resources.ScreenText.ResourceNotes };
        for (int i = 0; i < captions.Length; i++)
            Details.Fields[i].HeaderText = captions[i];
        // Its files other than images download through AttachmentHandler.axd, read by the attachment procedure.
        RoomImages.StoredProcedureName = Obbevo.Ems.Web.Sites.VirtualEms.Constants.Other.AttachmentStoredProcedure;
        RoomImages.AuthorizationCookieName = new Obbevo.Ems.Web.Sites.VirtualEms.Security.VirtualSecurity().AuthCookieName;
    }
</script>
