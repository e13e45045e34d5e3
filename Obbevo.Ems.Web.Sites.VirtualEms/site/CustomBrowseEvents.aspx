<%@ Page Language="C#" Inherits="CustomBrowseEvents" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSCustomEventsTop" runat="server" LookupKey="VemsCustomEventsTop" />
    <div id="custom-events">
        <img data-bind="visible: data.HeaderUrl, attr: { src: data.HeaderUrl }" alt="" />
        <table class="table">
            <tbody data-bind="foreach: events">
                <tr><td data-bind="text: Date"></td><td data-bind="text: EventTime"></td><td><a data-bind="text: EventName, attr: { href: EventLink }"></a></td><td data-bind="text: Location"></td></tr>
            </tbody>
        </table>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.browseEventsViewModel = <%= browseEventsViewModel %>;
        vems.browseEventsDataModel = <%= browseEventsDataModel %>;
        ko.applyBindings({ data: vems.browseEventsDataModel, events: vems.browseEventsViewModel.DailyBookingResults.concat(vems.browseEventsViewModel.MonthlyBookingResults) },
            document.getElementById("custom-events"));
    </script>
</asp:Content>
