<%@ Control Language="C#" Inherits="Controls_Tabs" %>
<ul id="tabList" runat="server" class="nav nav-tabs"></ul>
<script>
    // The tab strip's client side: a click selects the tab, keeps its index in the strip's hidden field and calls the
    // page's function with it (ClientScriptToCall).
    if (!window.TabPanel) {
        window.TabPanel = function (listId, fieldName, selected, onSelect) { this.tabs = []; this.fieldName = fieldName; this.selected = selected; this.onSelect = onSelect; };
        TabPanel.prototype.add = function (tab) {
            var panel = this, index = this.tabs.length;
            this.tabs.push(tab);
            document.getElementById(tab.tabId).onclick = function () { panel.select(index); return false; };
        };
        TabPanel.prototype.select = function (index, quiet) {
            this.selected = index;
            document.getElementsByName(this.fieldName)[0].value = index;
            this.tabs.forEach(function (tab, i) {
                document.getElementById(tab.tabId).className = i == index ? "selected" : "";
                var content = document.getElementById(tab.panelId);
                if (content) content.style.display = i == index ? "" : "none";
            });
            if (this.onSelect && !quiet) this.onSelect(index);
        };
        window.Tab = function (tabId, panelId, liId) { this.tabId = tabId; this.panelId = panelId; this.liId = liId; };
        Obbevo.widgets = { all: [], add: function (widget) { this.all.push(widget); }, init: function () { } };
    }
</script>
