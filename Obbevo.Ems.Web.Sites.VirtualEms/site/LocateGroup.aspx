<%@ Page Language="C#" Inherits="LocateGroup" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSLocateGroupHelp" runat="server" LookupKey="vemslocateGroupHelp" />
    <div id="locate-group">
        <input type="text" id="locate-search" data-bind="textInput: SearchString, event: { keydown: function (m, e) { return e.keyCode !== 13 || search(); } }" />
        <button type="button" id="locate-button" class="btn btn-default" data-bind="click: search"><%= Resources.ScreenText.Search %></button>
        <div id="locate-results" data-bind="visible: searched">
            <h2 data-bind="text: groups().length ? '<%= Resources.ScreenText.GroupsMatchingYourSearch %>' : '<%= Resources.ScreenText.NoMatchingGroups %>'"></h2>
            <div data-bind="foreach: groups">
                <h3 data-bind="text: GroupName"></h3>
                <p data-bind="text: IsCheckedIn == -1 ? '<%= Resources.ScreenText.GroupHasntCheckedIn %>' : IsCheckedIn == 0 ? '<%= Resources.ScreenText.CheckedIn %>' : '<%= Resources.ScreenText.CheckedOut %>'"></p>
                <table class="table">
                    <tbody data-bind="foreach: Bookings">
                        <tr><td data-bind="text: EventTime"></td><td><a data-bind="text: EventName, attr: { href: EventLink }"></a></td><td data-bind="text: Location"></td></tr>
                    </tbody>
                </table>
            </div>
        </div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.locateGroupModel = <%= LocateModelJson %>;
        // The search goes through the page's callback router ("locateGroup"), which answers the groups found as JSON.
        vems.locateGroupModel.groups = ko.observableArray([]);
        vems.locateGroupModel.searched = ko.observable(false);
        vems.locateGroupModel.SearchString = ko.observable(vems.locateGroupModel.SearchString);
        vems.locateGroupModel.search = function () {
            var arg = JSON.stringify({ router: "locateGroup", srchstring: vems.locateGroupModel.SearchString(), obbevoCSRFToken: document.getElementById("obbevoCSRFToken").value });
            <%= ClientScript.GetCallbackEventReference(this, "arg", "vems.locateGroupModel.show", "null") %>;
            return false;
        };
        vems.locateGroupModel.show = function (result) {
            var r = JSON.parse(result);
            if (r.msg) { alert(r.msg); return; }
            vems.locateGroupModel.groups(r);
            vems.locateGroupModel.searched(true);
        };
        ko.applyBindings(vems.locateGroupModel, document.getElementById("locate-group"));
        if (vems.locateGroupModel.SearchString()) vems.locateGroupModel.search();
    </script>
</asp:Content>
