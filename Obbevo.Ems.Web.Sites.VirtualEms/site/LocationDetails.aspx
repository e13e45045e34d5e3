<%@ Page Language="C#" Inherits="LocationDetails" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSLocationDetailsHelp" runat="server" LookupKey="VemsLocationDetailsHelp" />
    <div id="location-details">
        <h2><span data-bind="text: BuildingDescription"></span> (<span data-bind="text: BuildingCode"></span>)</h2>
        <p data-bind="text: BuildingNotes"></p>
        <div data-bind="if: RoomCode">
            <h3><span data-bind="text: RoomDescription"></span> (<span data-bind="text: RoomCode"></span>)</h3>
            <p><span data-bind="text: RoomType"></span> <span data-bind="text: Floor"></span> <span data-bind="text: Size"></span></p>
            <p data-bind="html: Notes"></p>
            <table class="table">
                <tbody data-bind="foreach: SetupTypes">
                    <tr><td data-bind="text: Description"></td><td data-bind="text: MinCapacity + ' - ' + MaxCapacity"></td></tr>
                </tbody>
            </table>
            <ul data-bind="foreach: Features"><li data-bind="text: Description"></li></ul>
        </div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.locationDetailsModel = <%= Model %>;
        ko.applyBindings(vems.locationDetailsModel, document.getElementById("location-details"));
    </script>
</asp:Content>
