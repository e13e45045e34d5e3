<%@ Page Language="C#" Inherits="About" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.About %></h1>
    <p><%= Resources.ScreenText.VirtualEmsVersion %> <asp:Literal ID="VirtualEmsVersion" runat="server" /><asp:Label ID="OverallVersion" runat="server" /></p>
    <table class="table">
        <tr><th><%= Resources.ScreenText.ConnectionSuccessful %></th><td><asp:Label ID="ConnectionSuccess" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.ServerVersion %></th><td><asp:Label ID="ServerVersion" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.SqlPatchNumber %></th><td><asp:Label ID="SQLPatchNumber" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.WebAppInterfaceVersion %></th><td><asp:Label ID="VirtualSQLInterfaceLabel" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.ClientVersion %></th><td><asp:Label ID="ClientVersionLabel" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.ClientSqlInterfaceVersion %></th><td><asp:Label ID="ClientSQLInterfaceLabel" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.RoomWizardSqlInterfaceVersion %></th><td><asp:Label ID="RoomWizardSQLInterfaceLabel" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.KioskSqlInterfaceVersion %></th><td><asp:Label ID="KioskSQLInterfaceLabel" runat="server" /></td></tr>
        <tr><th><%= Resources.ScreenText.MasterCalendarSqlInterfaceVersion %></th><td><asp:Label ID="MasterCalendarSQLInterfaceLabel" runat="server" /></td></tr>
    </table>
</asp:Content>
