<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.Error" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title><%= Resources.ScreenText.Error %></title>
</head>
<body>
    <form id="VirtualEmsForm" runat="server">
        <asp:Image ID="HeaderImage" runat="server" Visible="false" />
        <h1><asp:Label ID="ErrorMessage" runat="server"><%= Resources.ScreenText.Error %></asp:Label></h1>
        <p><asp:Label ID="DetailsLabel" runat="server" /> <asp:Label ID="ErrorDetails" runat="server" /></p>
        <p><a href="Default.aspx"><%= Resources.ScreenText.Home %></a></p>
    </form>
</body>
</html>
