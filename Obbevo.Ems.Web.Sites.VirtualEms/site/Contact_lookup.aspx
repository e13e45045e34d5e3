<%@ Page Language="C#" Inherits="ContactLookup" %>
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
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "contactLookupDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h2><%= Resources.ScreenText.CurrentContacts %></h2>
    <div id="currentContactsHolder">
        <obbevo:ObbevoGridView ID="CurrentContacts" runat="server" AutoGenerateColumns="false" SuppressOnclick="true" CssClass="table" OnRowDataBound="CurrentContacts_RowDataBound">
            <Columns>
                <asp:TemplateField><ItemTemplate><asp:ImageButton ID="setDefault" runat="server" AlternateText='<%# Resources.ScreenText.MakeDefault %>' OnClientClick='<%# "return contactLookup(\"setDefaultContact\", {contactId: " + Eval("ContactId") + "});" %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Contact %></HeaderTemplate><ItemTemplate><%# Eval("ContactName") %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.IsDefault %></HeaderTemplate><ItemTemplate><%# GetYesNo(Eval("IsDefault")) %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Active %></HeaderTemplate><ItemTemplate><input type="checkbox" <%# GetOneOrZero(Eval("Active")) == "1" ? "checked" : "" %> onclick='return contactLookup("toggleActive", {contactId: <%# Eval("ContactId") %>, isActive: this.checked ? 1 : 0});' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </obbevo:ObbevoGridView>
    </div>
    <obbevo:TextBoxWithLabel ID="searchText" runat="server" EmsDataId="groupNameContains" />
    <asp:ImageButton ID="searchForGroup" runat="server" OnClientClick="return searchGroups();" />
    <div id="availableGroupsHolder">
        <obbevo:ObbevoGridView ID="AvailableGroups" runat="server" AutoGenerateColumns="false" SuppressOnclick="true" CssClass="table">
            <Columns>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.GroupName %></HeaderTemplate><ItemTemplate><a href="#" onclick='return contactLookup("addContact", {groupId: <%# Eval("GroupId") %>});'><%# Eval("GroupName") %></a></ItemTemplate></asp:TemplateField>
            </Columns>
        </obbevo:ObbevoGridView>
    </div>
    <asp:Button ID="closeBtn" runat="server" CssClass="btn btn-default" OnClientClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        function contactLookup(router, values) {
            values.router = router;
            values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
            var arg = JSON.stringify(values);
            <%= CallbackReference %>;
            return false;
        }
        function searchGroups() {
            var values = {};
            values["<%= searchText.EmsDataId %>"] = document.getElementById("<%= searchText.BoxClientId %>").value;
            return contactLookup("getGroupsContaining", values);
        }
        function contactLookupDone(result) {
            var r = eval("(" + result + ")");
            if (r.contactsOnGroupsHtml) document.getElementById("currentContactsHolder").innerHTML = r.contactsOnGroupsHtml;
            if (r.availableGroupsHtml) document.getElementById("availableGroupsHolder").innerHTML = r.availableGroupsHtml;
            if (r.msg) alert(r.msg);
        }
    </script>
</asp:Content>
