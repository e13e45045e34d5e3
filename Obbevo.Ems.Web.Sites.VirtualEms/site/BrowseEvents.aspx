<%@ Page Language="C#" Inherits="BrowseEvents" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%@ Register TagPrefix="vems" TagName="Tabs" Src="~/Controls/Tabs.ascx" %>
<%@ Import Namespace="Obbevo.Ems.Configuration" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones), on callbacks too.
    protected override void OnLoad(EventArgs e)
    {
        BrowseTabs.TabLabels = new[] { Resources.ScreenText.DailyList, Resources.ScreenText.WeeklyList, Resources.ScreenText.MonthlyList, Resources.ScreenText.WeeklyCalendar, Resources.ScreenText.MonthlyCalendar };
        BrowseTabs.ClientScriptToCall = "function (tab) { Obbevo.BrowseCommon.tabChanged(tab); }";
        TodayButton.Text = Resources.ScreenText.Today;
        ThisWeekButton.Text = Resources.ScreenText.Weekly;
        ThisMonthButton.Text = Resources.ScreenText.Monthly;
        GroupByDate.Text = Resources.ScreenText.Date;
        GroupByGroup.Text = EmsParameters.GroupTitleSingular;
        GroupByLocation.Text = Resources.ScreenText.Location;
        string[] headers = { Resources.ScreenText.Date, Resources.ScreenText.StartTime, Resources.ScreenText.EndTime, EmsParameters.EventsTitleSingular, Resources.ScreenText.Location, EmsParameters.GroupTitleSingular };
        for (int i = 0; i < headers.Length; i++)
            ListViewGrid.Columns[i].HeaderText = headers[i];
        ListViewGrid.Columns[2].Visible = EmsParameters.BrowseShowEndTime;
        ListViewGrid.Columns[4].Visible = EmsParameters.BrowseEventsShowLocation;
        ListViewGrid.Columns[5].Visible = EmsParameters.BrowseEventsShowGroupName;
        base.OnLoad(e);
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSBrowseEventsHelp" runat="server" LookupKey="VemsBrowseEventsHelp" />
    <vems:Tabs ID="BrowseTabs" runat="server" />
    <p class="form-inline">
        <asp:LinkButton ID="TodayButton" runat="server" CssClass="btn btn-default" />
        <asp:LinkButton ID="ThisWeekButton" runat="server" CssClass="btn btn-default" />
        <asp:LinkButton ID="ThisMonthButton" runat="server" CssClass="btn btn-default" />
        <button type="button" id="events-previous" class="btn btn-default" onclick="Obbevo.BrowseCommon.move(-1);"><%= Resources.ScreenText.Previous %></button>
        <input type="date" id="events-date" class="form-control" onchange="Obbevo.BrowseCommon.loadSpecificByDate(this.value, Obbevo.BrowseCommon.tab);" />
        <button type="button" id="events-next" class="btn btn-default" onclick="Obbevo.BrowseCommon.move(1);"><%= Resources.ScreenText.Next %></button>
        <strong id="events-on-date"></strong>
    </p>
    <p><%= Resources.ScreenText.GroupBy %>:
        <asp:RadioButton ID="GroupByDate" runat="server" GroupName="GroupBy" Checked="true" />
        <obbevo:ObbevoRadioButton ID="GroupByGroup" runat="server" GroupName="GroupBy" />
        <obbevo:ObbevoRadioButton ID="GroupByLocation" runat="server" GroupName="GroupBy" /></p>
    <div id="events-filters" class="well form-inline">
        <h4><%= Resources.ScreenText.Filters %></h4>
        <span data-bind="visible: areas().length">
            <select id="events-area" class="form-control" data-bind="options: areas, optionsText: 'Description', optionsValue: 'AreaId', optionsCaption: '<%= Resources.ScreenText.AllAreas %>', value: area"></select>
        </span>
        <!-- ko foreach: options -->
        <div class="form-group" data-bind="attr: { id: 'events-filter-' + filterName }, visible: shown">
            <label data-bind="text: filterLabel"></label>
            <!-- ko if: filterType == 1 --><input type="text" class="form-control" data-bind="value: current" /><!-- /ko -->
            <!-- ko if: filterType == 6 || filterType == 8 --><select multiple="multiple" class="form-control" data-bind="options: $root.items(filterName), optionsText: 'text', optionsValue: 'id', selectedOptions: current"></select><!-- /ko -->
        </div>
        <!-- /ko -->
        <button type="button" id="events-apply" class="btn btn-primary" data-bind="click: apply"><%= Resources.ScreenText.ApplyFilter %></button>
        <div id="events-saved">
            <label><%= Resources.ScreenText.SavedFilters %></label>
            <select id="events-saved-list" class="form-control" data-bind="options: saved, optionsText: 'Name', optionsValue: 'Id', optionsCaption: '', value: savedId"></select>
            <button type="button" id="events-load-filter" class="btn btn-default" data-bind="click: loadSaved, enable: savedId"><%= Resources.ScreenText.LoadFilter %></button>
            <button type="button" id="events-update-filter" class="btn btn-default" data-bind="click: updateSaved, enable: savedId"><%= Resources.ScreenText.Save %></button>
            <button type="button" id="events-delete-filter" class="btn btn-default" data-bind="click: deleteSaved, enable: savedId"><%= Resources.ScreenText.DeleteFilter %></button>
            <input type="text" id="events-filter-name" class="form-control" placeholder="<%= Resources.ScreenText.FilterName %>" data-bind="value: name" />
            <button type="button" id="events-save-filter" class="btn btn-default" data-bind="click: save"><%= Resources.ScreenText.SaveFilter %></button>
        </div>
    </div>
    <div id="events-result">
        <asp:MultiView ID="BrowseEventsMultiView" runat="server">
            <asp:View runat="server">
                <vems:BrowseEventsGrid ID="ListViewGrid" runat="server" CssClass="table" AutoGenerateColumns="false" SuppressOnclick="true" DataKeyNames="Id,Date,GroupName,LocationDisplay">
                    <Columns>
                        <asp:TemplateField SortExpression="Date"><ItemTemplate><%# GetDateWithDay(Eval("Date")) %></ItemTemplate></asp:TemplateField>
                        <asp:BoundField DataField="TimeEventStart" SortExpression="TimeEventStart" DataFormatString="{0:t}" />
                        <asp:BoundField DataField="TimeEventEnd" SortExpression="TimeEventEnd" DataFormatString="{0:t}" />
                        <asp:TemplateField SortExpression="EventName"><ItemTemplate><a class="event" href='<%# GetNavigateUrlForEventLink(Eval("Id"), Eval("Date"), Eval("ReservationId")) %>'><%# Eval("EventName") %></a></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField SortExpression="LocationDisplay"><ItemTemplate><%# GetLocationHeader(Eval("LocationDisplay"), Eval("BuildingCode"), Eval("RoomDescription")) %></ItemTemplate></asp:TemplateField>
                        <asp:BoundField DataField="GroupName" SortExpression="GroupName" />
                    </Columns>
                </vems:BrowseEventsGrid>
            </asp:View>
            <asp:View runat="server">
                <asp:PlaceHolder ID="CalendarHolder" runat="server">
                    <table class="table table-bordered events-calendar">
                        <tr><th><asp:Label ID="Column0" runat="server" /></th><th><asp:Label ID="Column1" runat="server" /></th><th><asp:Label ID="Column2" runat="server" /></th>
                            <th><asp:Label ID="Column3" runat="server" /></th><th><asp:Label ID="Column4" runat="server" /></th><th><asp:Label ID="Column5" runat="server" /></th>
                            <th><asp:Label ID="Column6" runat="server" /></th></tr>
                        <asp:Repeater ID="ber" runat="server" OnItemDataBound="BindCalendarRows"><ItemTemplate><tr>
                            <asp:Repeater ID="bec" runat="server" OnItemDataBound="BindCalendarCells"><ItemTemplate>
                                <asp:TableCell ID="cc" runat="server">
                                    <asp:HyperLink ID="cd" runat="server" NavigateUrl="#" />
                                    <asp:Repeater ID="hr" runat="server"><ItemTemplate><div class="gridHolidays"><%# Eval("Description") %></div></ItemTemplate></asp:Repeater>
                                    <asp:Repeater ID="er" runat="server"><ItemTemplate><div><%# Eval("BrowseEventsCalendarTimeDisplay") %>
                                        <a class="event" href='<%# GetNavigateUrlForEventLink(Eval("Id"), Eval("Date"), Eval("ReservationId")) %>'><%# Eval("EventName") %></a></div></ItemTemplate></asp:Repeater>
                                    <asp:HyperLink ID="MoreEvents" runat="server" NavigateUrl="#" />
                                </asp:TableCell>
                            </ItemTemplate></asp:Repeater>
                        </tr></ItemTemplate></asp:Repeater>
                    </table>
                </asp:PlaceHolder>
            </asp:View>
        </asp:MultiView>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.browseEventsViewModel = <%= browseEventsViewModel %>;
        vems.filterModel = <%= Newtonsoft.Json.JsonConvert.SerializeObject(FilterModel) %>;
        // The bookings come through the page's callback router ("loadTab", with the tab, date, grouping, sort, page and
        // filters), answered as the rendered list or calendar; the saved filters through the script service ServerApi.
        Obbevo.Get = function (id) { return document.getElementById(id); };
        Obbevo.setEmsData = function () { };
        Obbevo.makeCallback = function () { Obbevo.BrowseCommon.load(0, 0); };
        Obbevo.BrowseCommon = (function (model, filterModel) {
            var m = { tab: <%= tabIndex %>, date: model.ListDate, areas: ko.observableArray(), area: ko.observable(), lists: ko.observable({}),
                saved: ko.observableArray(), savedId: ko.observable(), name: ko.observable(), options: filterModel.RequiredFilters.concat(filterModel.OptionalFilters) };
            m.options.forEach(function (o) {
                o.current = o.filterType == 6 || o.filterType == 8 ? ko.observableArray([]) : ko.observable("");
                o.shown = (o.filterName != "GroupTypes" || model.BrowseEventsShowGroupTypeDropDown) && (o.filterName != "RoomTypes" || model.BrowseEventsShowRoomTypeDropDown);
            });
            m.items = function (name) { return m.lists()[name] || []; };
            function field(name) { var f = document.getElementsByName(name)[0]; return f ? f.value : undefined; }
            m.call = function (values, done) {
                values.obbevoCSRFToken = document.getElementById("obbevoCSRFToken").value;
                var arg = JSON.stringify(values), ctx = done;
                <%= ClientScript.GetCallbackEventReference(this, "arg", "Obbevo.BrowseCommon.answer", "ctx", true) %>;
            };
            m.answer = function (result, done) {
                var r = new Function("return " + result)(); // the page writes ">" as \>: a script literal, not JSON
                if (r && r.msg) { alert(r.msg); return; }
                setTimeout(function () { done(r); }, 0); // after WebForm's handler is through: a callback started inside it runs that handler again
            };
            m.filters = function () {
                return m.options.map(function (o) {
                    var v = o.current(); return { filterName: o.filterName, filterType: o.filterType, value: Array.isArray(v) ? v.join(",") : (v || "") };
                }).filter(function (f) { return f.value !== ""; });
            };
            m.load = function (move, movePage) {
                var values = { router: "loadTab", <%= onTabCallbackKey %>: m.tab, date: m.date, move: move, movePage: movePage, ems_onPage: field("ems_onPage"),
                    ems_numberOfPages: field("ems_numberOfPages"), filters: JSON.stringify(m.filters()) };
                ["<%= ListViewGrid.SortColumnEmsDataId %>", "<%= ListViewGrid.SortDirectionEmsDataId %>", "<%= ListViewGrid.GroupByEmsDataId %>"].forEach(function (n) { values[n] = field(n); });
                m.call(values, function (r) {
                    document.getElementById("events-result").innerHTML = r.resultHtml;
                    document.getElementById("events-on-date").textContent = r.dateForDisplay;
                    document.getElementsByName("ems_onPage")[0].value = r.onPage;
                    m.date = r.dateForFilter;
                });
            };
            m.move = function (by) { m.load(by, 0); };
            m.movePage = function (by) { m.load(0, by); return false; };
            m.tabChanged = function (tab) { m.tab = tab; document.getElementsByName("ems_onPage")[0].value = 0; m.load(0, 0); };
            m.loadSpecificByDate = function (date, tab) { m.date = date; if (tab != m.tab) BrowseTabs.select(tab, true); m.tabChanged(tab); return false; };
            m.apply = function () { document.getElementsByName("ems_onPage")[0].value = 0; m.load(0, 0); };
            function pairs(rows, id, text) { return (rows || []).map(function (r) { return { id: String(r[id]), text: r[text] }; }); }
            m.area.subscribe(function (area) {
                m.call({ router: "changeArea", areaId: area || -1 }, function (rows) {
                    var lists = m.lists(); lists.Locations = pairs(rows, "BuildingId", "BuildingDescription"); m.lists(lists);
                });
            });
            function api(method, data, done) {
                $.ajax({ type: "POST", url: "ServerApi.asmx/" + method, contentType: "application/json; charset=utf-8", dataType: "json", data: JSON.stringify(data) })
                    .done(function (r) { done(r.d); });
            }
            m.loadSavedList = function () { api("GetSavedFilters", { parentId: 1 }, function (list) { m.saved(JSON.parse(list)); }); };
            m.save = function () { api("AddDynamicFilter", { filterName: m.name(), parentId: 1, filterValues: JSON.stringify(m.filters()) }, m.loadSavedList); };
            m.updateSaved = function () {
                var filter = m.saved().filter(function (f) { return f.Id == m.savedId(); })[0];
                api("UpdateFilter", { id: m.savedId(), filterName: m.name() || filter.Name, filterValues: JSON.stringify(m.filters()) }, m.loadSavedList);
            };
            m.deleteSaved = function () { api("DeleteSavedFilter", { id: m.savedId() }, m.loadSavedList); };
            m.loadSaved = function () {
                api("GetSavedFilter", { id: m.savedId() }, function (json) {
                    var filter = JSON.parse(json);
                    m.name(filter.Name);
                    m.options.forEach(function (o) {
                        var set = filter.Filters.filter(function (f) { return f.filterName == o.filterName; })[0], value = set ? set.value : "";
                        o.current(o.filterType == 6 || o.filterType == 8 ? (value ? value.split(",") : []) : value);
                    });
                    m.apply();
                });
            };
            return m;
        })(vems.browseEventsViewModel, vems.filterModel);
        ko.applyBindings(Obbevo.BrowseCommon, document.getElementById("events-filters"));
        Obbevo.BrowseCommon.call({ router: "loadFilters" }, function (lists) {
            Obbevo.BrowseCommon.areas(lists.Areas || []);
            Obbevo.BrowseCommon.lists({ Locations: (lists.Locations || []).map(function (r) { return { id: String(r.BuildingId), text: r.BuildingDescription }; }),
                EventTypes: (lists.EventTypes || []).map(function (r) { return { id: String(r.EventTypeId), text: r.Description }; }),
                GroupTypes: (lists.GroupTypes || []).map(function (r) { return { id: String(r.GroupTypeId), text: r.Description }; }),
                RoomTypes: (lists.RoomTypes || []).map(function (r) { return { id: String(r.RoomTypeId), text: r.RoomType }; }) });
            Obbevo.BrowseCommon.load(0, 0);
        });
        Obbevo.BrowseCommon.loadSavedList();
    </script>
    <style>.nav-tabs a.selected { font-weight: bold; } .events-calendar td { width: 14%; vertical-align: top; } .todayCell { background: #fcf8e3; } .notCurrentMonthCell { color: #999; }</style>
</asp:Content>
