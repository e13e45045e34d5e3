<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.GenerateCustomLink" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones), set before the page's load
    // binds the filter types (the drop-downs make their labels then); the display formats CustomBrowseEvents reads ("f": 0 the daily
    // list, any other the monthly).
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        FilterType.Prompt = Resources.ScreenText.FilterType;
        Facilities.Prompt = Obbevo.Ems.Configuration.EmsParameters.BuildingTitleSingular;
        SearchFor.Prompt = Resources.ScreenText.SearchFor;
        SearchButton.Text = Resources.ScreenText.Search;
        ItemIds.Prompt = Resources.ScreenText.Item;
        DisplayFormat.Prompt = Resources.ScreenText.DisplayFormat;
        DisplayFormat.Items.Add(new ListItem(Resources.ScreenText.DailyList, "0"));
        DisplayFormat.Items.Add(new ListItem(Resources.ScreenText.MonthlyList, "1"));
        Logo.Prompt = Resources.ScreenText.CustomLinkLogo;
        linkTitle.Prompt = Resources.ScreenText.Title;
        IgnoreDisplayOnWeb.Text = Resources.ScreenText.IgnoreDisplayOnWeb;
        RollUpToReservation.Text = Resources.ScreenText.RollUpToReservation;
        GenerateLinkButton.Text = Resources.ScreenText.GenerateLink;
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.GenerateCustomLink %></h1>
    <obbevo:DropDownWithLabel ID="FilterType" runat="server" AdditionalChangeEvents="changeFilterType()" />
    <div id="facilities-holder" style="display:none"><obbevo:DropDownWithLabel ID="Facilities" runat="server" IncludeEmptyItem="true" AdditionalChangeEvents="loadRooms()" /></div>
    <div id="group-search" style="display:none">
        <obbevo:TextBoxWithLabel ID="SearchFor" runat="server" CallOnKeypress="return suppressSubmitOnReturn(event) || groupSearch();" />
        <asp:Button ID="SearchButton" runat="server" CssClass="btn btn-default" OnClientClick="return groupSearch();" />
    </div>
    <div id="items-holder" style="display:none"><obbevo:DropDownWithLabel ID="ItemIds" runat="server" IncludeEmptyItem="true" AdditionalChangeEvents="clearLinks()" /></div>
    <obbevo:DropDownWithLabel ID="DisplayFormat" runat="server" AdditionalChangeEvents="clearLinks()" />
    <obbevo:TextBoxWithLabel ID="Logo" runat="server" CallOnKeypress="return suppressSubmitOnReturn(event);" />
    <obbevo:TextBoxWithLabel ID="linkTitle" runat="server" CallOnKeypress="return suppressSubmitOnReturn(event);" />
    <p><obbevo:ObbevoCheckBox ID="IgnoreDisplayOnWeb" runat="server" /></p>
    <p><obbevo:ObbevoCheckBox ID="RollUpToReservation" runat="server" /></p>
    <asp:Button ID="GenerateLinkButton" runat="server" CssClass="btn btn-primary" OnClientClick="return generateLink();" />
    <div id="links" style="display:none">
        <h2><%= Resources.ScreenText.Preview %></h2>
        <p><a id="preview-link" target="_blank"></a></p>
        <h2><%= Resources.ScreenText.CopyEmbed %></h2>
        <textarea id="encoded-link" class="form-control" rows="3" readonly="readonly"></textarea>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // Every call of the page's callback router sends the filter type and the "ignore display on web" box; the answers carry
        // the rendered drop-downs (itemsHtml, facilitiesHtml) or the link (previewLink) and its anchor HTML-encoded (encodedLink).
        function customLink(router, values) {
            values.router = router;
            values.filterType = document.getElementById("<%= FilterType.BoxClientId %>").value;
            values.ignoreDislayOnWeb = document.getElementById("<%= IgnoreDisplayOnWeb.ClientID %>").checked ? 1 : 0;
            values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
            var arg = JSON.stringify(values);
            <%= ClientScript.GetCallbackEventReference(this, "arg", "customLinkDone", "null") %>;
            return false;
        }
        // Buildings, rooms (a building first) and groups (a search first) have their own parts; All has no item.
        function changeFilterType() {
            var type = document.getElementById("<%= FilterType.BoxClientId %>").value;
            document.getElementById("facilities-holder").style.display = type == "2" ? "" : "none";
            document.getElementById("group-search").style.display = type == "3" ? "" : "none";
            document.getElementById("items-holder").style.display = type == "0" ? "none" : "";
            clearLinks();
            return customLink("filterTypeChanged", {});
        }
        // The "ignore display on web" box changes which items the filter type has.
        function reloadDrops() {
            return changeFilterType();
        }
        function loadRooms() {
            clearLinks();
            return customLink("loadRooms", { buildingId: document.getElementById("<%= Facilities.BoxClientId %>").value });
        }
        function groupSearch() {
            clearLinks();
            return customLink("groupSearch", { searchFor: document.getElementById("<%= SearchFor.BoxClientId %>").value });
        }
        function generateLink() {
            var item = document.getElementById("<%= ItemIds.BoxClientId %>").value;
            if (document.getElementById("<%= FilterType.BoxClientId %>").value != "0" && !item) {
                alert(ems_ItemRequired);
                return false;
            }
            return customLink("generateLink", { itemId: item, displayFormat: document.getElementById("<%= DisplayFormat.BoxClientId %>").value,
                logo: document.getElementById("<%= Logo.BoxClientId %>").value, linkTitle: document.getElementById("<%= linkTitle.BoxClientId %>").value,
                rollupToReservation: document.getElementById("<%= RollUpToReservation.ClientID %>").checked ? 1 : 0 });
        }
        function clearLinks() {
            document.getElementById("links").style.display = "none";
        }
        function suppressSubmitOnReturn(e) {
            return (e.keyCode || e.which) != 13;
        }
        function customLinkDone(result) {
            var r = eval("(" + result + ")");
            if (r.msg) {
                alert(r.msg);
                if (r.sendToPage) location.href = r.sendToPage;
                return;
            }
            if (r.itemsHtml !== undefined) document.getElementById("items-holder").innerHTML = r.itemsHtml;
            if (r.facilitiesHtml !== undefined) document.getElementById("facilities-holder").innerHTML = r.facilitiesHtml;
            if (r.previewLink) {
                var a = document.getElementById("preview-link");
                a.href = r.previewLink;
                a.textContent = r.previewLink;
                document.getElementById("encoded-link").innerHTML = r.encodedLink; // the anchor's markup, shown as text
                document.getElementById("links").style.display = "";
            }
        }
    </script>
</asp:Content>
