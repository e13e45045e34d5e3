<%@ Page Language="C#" Inherits="LocateGroup" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSLocateGroupHelp" runat="server" LookupKey="vemslocateGroupHelp" />
    <div id="locate-group">
        <input type="text" id="locate-search" data-bind="value: SearchString" />
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.locateGroupModel = <%= LocateModelJson %>;
        ko.applyBindings(vems.locateGroupModel, document.getElementById("locate-group"));
    </script>
</asp:Content>
