<%@ Page Language="C#" Inherits="BrowseEvents" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSBrowseEventsHelp" runat="server" LookupKey="VemsBrowseEventsHelp" />
    <div id="browse-events">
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
        ko.applyBindings({ events: vems.browseEventsViewModel.DailyBookingResults.concat(vems.browseEventsViewModel.MonthlyBookingResults) },
            document.getElementById("browse-events"));
    </script>
</asp:Content>
