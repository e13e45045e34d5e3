<%@ Page Language="C#" Inherits="PortalAuth" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <p><a id="portalContinue" href="Default.aspx"><%= Resources.ScreenText.Continue %></a></p>
</asp:Content>
