<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.BrowseForSpace" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSBrowseForSpaceHelp" runat="server" LookupKey="VemsBrowseForSpaceHelp" />
    <div id="browse-space">
        <div id="space-filters" class="form-inline">
            <div data-bind="visible: areas().length">
                <label for="space-area"><%= Resources.ScreenText.Areas %></label>
                <select id="space-area" class="form-control" data-bind="options: areas, optionsText: 'Description', optionsValue: 'AreaId', optionsCaption: '<%= Resources.ScreenText.AllAreas %>', value: area"></select>
            </div>
            <!-- ko foreach: options -->
            <div class="form-group" data-bind="attr: { id: 'space-filter-' + filterName }">
                <label data-bind="text: filterLabel"></label>
                <!-- ko if: filterType == 3 --><input type="date" class="form-control" data-bind="value: current" /><!-- /ko -->
                <!-- ko if: filterType == 2 || filterType == 1 --><input type="text" class="form-control" data-bind="value: current" /><!-- /ko -->
                <!-- ko if: filterType == 5 --><select class="form-control" data-bind="options: $root.items(filterName), optionsText: 'text', optionsValue: 'id', value: current"></select><!-- /ko -->
                <!-- ko if: filterType == 6 || filterType == 8 --><select multiple="multiple" class="form-control" data-bind="options: $root.items(filterName), optionsText: 'text', optionsValue: 'id', selectedOptions: current"></select><!-- /ko -->
            </div>
            <!-- /ko -->
            <button type="button" id="space-search" class="btn btn-primary" data-bind="click: loadGrid"><%= Resources.ScreenText.Search %></button>
        </div>
        <p>
            <button type="button" id="space-previous" class="btn btn-default" data-bind="click: function () { moveDay(-1); }"><%= Resources.ScreenText.PreviousDay %></button>
            <strong id="space-day" data-bind="text: day"></strong>
            <button type="button" id="space-next" class="btn btn-default" data-bind="click: function () { moveDay(1); }"><%= Resources.ScreenText.NextDay %></button>
        </p>
        <div id="space-tip" class="well" data-bind="with: tip">
            <!-- ko foreach: Table --><h3 data-bind="text: BuildingDescription + ' - ' + RoomDescription"></h3><p data-bind="text: [RoomType, Floor].join(' ')"></p><!-- /ko -->
            <ul><!-- ko foreach: Table1 --><li data-bind="text: SetupName + ': ' + MinCapacity + ' - ' + Capacity"></li><!-- /ko -->
                <!-- ko foreach: Table2 --><li data-bind="text: FeatureName"></li><!-- /ko --></ul>
        </div>
        <div id="space-book" data-bind="visible: links().length">
            <!-- ko foreach: links --><a class="btn btn-default" data-bind="text: Description, attr: { href: Url }"></a> <!-- /ko -->
        </div>
        <p id="space-empty" data-bind="visible: grid() && !grid().Buildings.length"><%= Resources.ScreenText.NoMatchingRooms %></p>
        <table id="space-grid" class="table table-bordered table-condensed" data-bind="with: grid">
            <thead><tr><th></th><!-- ko foreach: $root.hours --><th data-bind="text: $data"></th><!-- /ko --></tr></thead>
            <tbody data-bind="foreach: Buildings">
                <tr><th data-bind="attr: { colspan: $root.hours.length + 1 }, text: Description"></th></tr>
                <!-- ko foreach: Rooms -->
                <tr data-bind="attr: { 'data-room': Id }">
                    <td><a href="#" class="room" data-bind="text: Description, click: $root.showTip"></a></td>
                    <!-- ko foreach: $root.hours -->
                    <td data-bind="attr: { 'data-hour': $data, title: $parent.Description + ' ' + $data + ':00' }, css: { active: $root.isOpen($parents[1], $data), slot: $parents[2].CanBook },
                        click: function () { $root.pick($parent, $data, $parents[2].CanBook); }"></td>
                    <!-- /ko -->
                </tr>
                <!-- /ko -->
            </tbody>
        </table>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.eventGridModel = <%= EventGridJSON %>;
        vems.filterModel = <%= FilterJSON %>;
        vems.timeZones = <%= TimeZoneJSON %>;
        // The page's own callback router serves the grid, the filter lists, the room tip and the room request links.
        vems.space = (function (filterModel) {
            var m = { grid: ko.observable(vems.eventGridModel), tip: ko.observable(), links: ko.observableArray(), areas: ko.observableArray(), area: ko.observable(),
                lists: ko.observable({}), hours: [], options: filterModel.RequiredFilters.concat(filterModel.OptionalFilters) };
            for (var h = 0; h < 24; h++) m.hours.push(h);
            m.options.forEach(function (o) {
                var set = filterModel.Filters.filter(function (f) { return f.filterName == o.filterName; })[0], value = set ? set.value : o.value;
                if (o.filterType == 3 && value) value = value.substring(0, 10); // the server's "yyyy-MM-dd HH:mm:ss", as a date box takes it
                o.current = o.filterType == 6 || o.filterType == 8 ? ko.observableArray(value ? value.split(",") : []) : ko.observable(value);
            });
            m.option = function (name) { return m.options.filter(function (o) { return o.filterName == name; })[0]; };
            m.day = ko.computed(function () { var d = m.option("StartDate"); return d ? d.current() : ""; });
            m.items = function (name) { return name == "TimeZone" ? pairs(vems.timeZones, "TimeZoneID", "TimeZone") : (m.lists()[name] || []); };
            m.call = function (values, done) {
                values.obbevoCSRFToken = document.getElementById("obbevoCSRFToken").value;
                var arg = JSON.stringify(values), ctx = done;
                <%= ClientScript.GetCallbackEventReference(this, "arg", "vems.space.answer", "ctx", true) %>;
            };
            m.answer = function (result, done) {
                var r = new Function("return " + result)(); // an error answer writes ">" as \>: a script literal, not JSON
                if (r && r.msg) { alert(r.msg); return; }
                setTimeout(function () { done(r); }, 0); // after WebForm's handler is through: a callback started inside it runs that handler again
            };
            function pairs(rows, id, text) { return (rows || []).map(function (r) { return { id: String(r[id]), text: r[text] }; }); }
            m.changeArea = function () {
                m.call({ router: "changeArea", areaId: m.area() || -1 }, function (ds) {
                    m.lists({ Locations: pairs(ds.Buildings, "BuildingId", "BuildingDescription"), RoomTypes: pairs(ds.RoomTypes, "RoomTypeId", "RoomType"),
                        SetupTypes: pairs(ds.SetupTypes, "SetupTypeId", "SetupName"), Features: pairs(ds.Features, "FeatureId", "FeatureName"),
                        Floors: pairs(ds.Floors, "FloorId", "FloorName") });
                });
            };
            m.area.subscribe(m.changeArea);
            m.loadGrid = function () {
                var filters = m.options.map(function (o) {
                    var v = o.current(); return { filterName: o.filterName, filterType: o.filterType, value: Array.isArray(v) ? v.join(",") : (v || "") };
                }).filter(function (f) { return f.value !== ""; });
                m.links([]);
                m.call({ router: "loadGrid", filters: JSON.stringify(filters) }, m.grid);
            };
            m.moveDay = function (days) {
                var d = new Date(m.day() + "T00:00:00Z");
                d.setUTCDate(d.getUTCDate() + days);
                m.option("StartDate").current(d.toISOString().substring(0, 10));
                m.loadGrid();
            };
            m.isOpen = function (building, hour) {
                return (building.BuildingHours || []).some(function (h) {
                    return !h.ClosedAllDay && hour >= new Date(h.OpenTime).getHours() && hour < new Date(h.CloseTime).getHours();
                });
            };
            m.showTip = function (room) { m.call({ router: "roomTip", roomId: room.Id }, m.tip); };
            m.pick = function (room, hour, canBook) {
                if (!canBook) return;
                function at(h) { return m.day() + "T" + (h < 10 ? "0" : "") + h + ":00:00"; }
                m.call({ router: "book", roomId: room.Id, start: at(hour), end: hour < 23 ? at(hour + 1) : m.day() + "T23:59:00", timezoneId: m.option("TimeZone").current() }, function (links) {
                    if (links.length == 1) window.location.href = links[0].Url; else m.links(links);
                });
            };
            return m;
        })(vems.filterModel);
        ko.applyBindings(vems.space, document.getElementById("browse-space"));
        vems.space.call({ router: "loadFilters" }, function (ds) { vems.space.areas(ds.Areas || []); vems.space.changeArea(); });
    </script>
    <style>#space-grid td.active { background: #dff0d8; } #space-grid td.slot { cursor: pointer; } #space-grid td { min-width: 1.5em; }</style>
</asp:Content>
