<%@ Page Language="C#" Inherits="BillingReferenceLookup" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        searchText.Prompt = Resources.ScreenText.BillingReferenceStartsWith;
        searchForGroup.AlternateText = Resources.ScreenText.Search;
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h2><%= Resources.ScreenText.GroupsBillingReferences %></h2>
    <obbevo:ObbevoGridView ID="GroupsBillingReferences" runat="server" AutoGenerateColumns="false" SuppressOnclick="true" CssClass="table">
        <Columns>
            <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.BillingReference %></HeaderTemplate><ItemTemplate><%# Eval("BillingReference") %></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Description %></HeaderTemplate><ItemTemplate><%# Eval("Description") %></ItemTemplate></asp:TemplateField>
        </Columns>
    </obbevo:ObbevoGridView>
    <obbevo:TextBoxWithLabel ID="searchText" runat="server" EmsDataId="billingReference" />
    <asp:ImageButton ID="searchForGroup" runat="server" OnClientClick="return lookup();" />
    <div id="available">
        <obbevo:ObbevoGridView ID="AvailableBillingRefs" runat="server" AutoGenerateColumns="false" SuppressOnclick="true" CssClass="table">
            <Columns>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.BillingReference %></HeaderTemplate><ItemTemplate><%# Eval("BillingReference") %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Description %></HeaderTemplate><ItemTemplate><%# Eval("Description") %></ItemTemplate></asp:TemplateField>
            </Columns>
        </obbevo:ObbevoGridView>
    </div>
    <script>
        // The search posts the text under the box's EmsDataId; the answer carries the matching rows as grid HTML.
        function lookup() {
            var values = { router: "lookupBillingReference", obbevoCSRFToken: document.getElementById("obbevoCSRFToken").value };
            values["<%= searchText.EmsDataId %>"] = document.getElementById("<%= searchText.BoxClientId %>").value;
            var arg = JSON.stringify(values);
            <%= ClientScript.GetCallbackEventReference(this, "arg", "lookupDone", "null") %>;
            return false;
        }
        function lookupDone(result) {
            var r = new Function("return " + result)(); // the answer writes ">" as \>: a script literal, not JSON
            if (r.msg) { alert(r.msg); return; }
            document.getElementById("available").innerHTML = r.availableHtml;
        }
    </script>
</asp:Content>
