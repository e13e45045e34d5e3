<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.GroupLookup" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones) and the page's client callback.
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        searchText.Prompt = Resources.ScreenText.GroupNameContains;
        searchForGroup.AlternateText = Resources.ScreenText.Search;
        closeBtn.Text = Resources.ScreenText.Close;
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "groupLookupDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:WebText ID="GroupLookupTopHelp" runat="server" LookupKey="VemsGroupLookupTopHelp" AllowEmpty="true" />
    <h2><%= Resources.ScreenText.GroupsYouCanBookFor %></h2>
    <div id="groupsOnUserHolder">
        <obbevo:ObbevoGridView ID="GroupsAlreadyHaveAccessTo" runat="server" AutoGenerateColumns="false" SuppressOnclick="true" CssClass="table">
            <Columns>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.GroupName %></HeaderTemplate><ItemTemplate><%# Eval("GroupName") %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><ItemTemplate><a href="#" onclick='return groupLookup("removeGroup", {groupId: <%# Eval("GroupId") %>});'><%= Resources.ScreenText.ClickToRemove %></a></ItemTemplate></asp:TemplateField>
            </Columns>
        </obbevo:ObbevoGridView>
    </div>
    <obbevo:TextBoxWithLabel ID="searchText" runat="server" EmsDataId="groupNameContains" />
    <asp:ImageButton ID="searchForGroup" runat="server" OnClientClick="return searchGroups();" />
    <div id="availableGroupsHolder">
        <obbevo:ObbevoGridView ID="AvailableGroups" runat="server" AutoGenerateColumns="false" SuppressOnclick="true" CssClass="table">
            <Columns>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.GroupName %></HeaderTemplate><ItemTemplate><a href="#" onclick='return groupLookup("addGroup", {groupId: <%# Eval("GroupId") %>});'><%# Eval("GroupName") %></a></ItemTemplate></asp:TemplateField>
            </Columns>
        </obbevo:ObbevoGridView>
    </div>
    <asp:Button ID="closeBtn" runat="server" CssClass="btn btn-default" OnClientClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        function groupLookup(router, values) {
            values.router = router;
            values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
            var arg = JSON.stringify(values);
            <%= CallbackReference %>;
            return false;
        }
        function searchGroups() {
            var values = {};
            values["<%= searchText.EmsDataId %>"] = document.getElementById("<%= searchText.BoxClientId %>").value;
            return groupLookup("getGroupsContaining", values);
        }
        function groupLookupDone(result) {
            var r = eval("(" + result + ")");
            if (r.groupsOnUserHtml) document.getElementById("groupsOnUserHolder").innerHTML = r.groupsOnUserHtml;
            if (r.availableGroupsHtml) document.getElementById("availableGroupsHolder").innerHTML = r.availableGroupsHtml;
            if (r.msg) alert(r.msg);
        }
    </script>
</asp:Content>
