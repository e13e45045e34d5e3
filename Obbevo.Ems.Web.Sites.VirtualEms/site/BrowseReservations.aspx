<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.Reservations_BrowseReservations" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The page's client callback (its views and the quick search go through RaiseCallbackEvent).
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "myReservationsDone", "router");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.BrowseReservations %></h1>
    <obbevo:HelpButton ID="VEMSBrowseReservationsHelp" runat="server" LookupKey="VEMSBrowseReservationsHelp" />
    <p><label for="quick-search-text"><%= Resources.ScreenText.QuickSearch %></label>
        <input type="text" id="quick-search-text" placeholder="<%= Resources.ScreenText.ReservationId %> / <%= Resources.ScreenText.EventName %>" />
        <button type="button" class="btn btn-default" onclick="quickSearch()"><%= Resources.ScreenText.Search %></button></p>
    <table class="table"><tbody id="quick-search-results"></tbody></table>
    <p id="quick-search-none" class="alert alert-info" style="display:none"><%= Resources.Messages.NothingWasFoundForSearchString %></p>
    <h2><%= Resources.ScreenText.Current %></h2>
    <table class="table"><tbody id="current-reservations"></tbody></table>
    <p id="current-pager"></p>
    <h2><%= Resources.ScreenText.Historical %></h2>
    <table class="table"><tbody id="past-reservations"></tbody></table>
    <p id="past-pager"></p>
    <h2><%= Resources.ScreenText.Bookings %></h2>
    <p><button type="button" class="btn btn-default" onclick="moveDay(-1)"><%= Resources.ScreenText.PreviousDay %></button>
        <strong id="booking-date"></strong>
        <button type="button" class="btn btn-default" onclick="moveDay(1)"><%= Resources.ScreenText.NextDay %></button></p>
    <table class="table"><tbody id="daily-bookings"></tbody></table>
    <h2><%= Resources.ScreenText.Calendar %></h2>
    <p><button type="button" class="btn btn-default" onclick="moveMonth(-1)"><%= Resources.ScreenText.Previous %></button>
        <strong id="calendar-month"></strong>
        <button type="button" class="btn btn-default" onclick="moveMonth(1)"><%= Resources.ScreenText.Next %></button></p>
    <table class="table table-bordered"><tbody id="calendar"></tbody></table>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The model (jsonViewModel) shown as lists; paging, another day, the calendar's month and the quick search go
        // through the page's callback, which answers with the refilled model, the month's bookings or the reservations found.
        var myEvents = <%= string.IsNullOrEmpty(jsonViewModel) ? "null" : jsonViewModel %>, calendarMonth = moment().startOf("month");
        var noReservations = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.NoReservationsToShow) %>",
            noBookings = "<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.NoBookingsForDate) %>";
        function myReservations(router, values) {
            values.router = router;
            values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
            var arg = JSON.stringify(values);
            <%= CallbackReference %>;
        }
        function myReservationsDone(result, router) {
            var r = eval("(" + result + ")");
            if (r.success === "0") { alert(r.msg); return; }
            if (router == "calendar") showCalendar(eval("(" + r.events + ")"), eval("(" + r.holidays + ")"));
            else if (router == "quickSearch") showFound(r);
            else { myEvents = r; showModel(); }
        }
        function when(start, end) {
            return moment(start).format("L LT") + " - " + (moment(end).isSame(start, "day") ? moment(end).format("LT") : moment(end).format("L LT"));
        }
        function rows(body, list, cells, empty) {
            body = $(body).empty();
            list.forEach(function (item) { $("<tr>").append(cells(item).map(function (c) { return $("<td>").append(c); })).appendTo(body); });
            if (!list.length) $("<tr>").append($("<td>").text(empty)).appendTo(body);
        }
        function reservationCells(r) {
            return [$("<a>").attr("href", r.editLink).text(r.name), when(r.start, r.end), r.location, r.status, r.bookingCount + " <%= Resources.ScreenText.Bookings %>"];
        }
        function pager(holder, list, name) {
            holder = $(holder).empty();
            if (list.pageCount < 2) return;
            var turn = function (by) { return function () { myEvents[name].pageIndex += by; myReservations("reservations", { model: JSON.stringify(myEvents) }); }; };
            if (list.pageIndex > 0) $("<button type='button' class='btn btn-default'>").text("<%= Resources.ScreenText.Previous %>").click(turn(-1)).appendTo(holder);
            holder.append(" " + (list.pageIndex + 1) + " / " + list.pageCount + " ");
            if (list.pageIndex < list.pageCount - 1) $("<button type='button' class='btn btn-default'>").text("<%= Resources.ScreenText.Next %>").click(turn(1)).appendTo(holder);
        }
        function showModel() {
            rows("#current-reservations", myEvents.currentReservations.eventList, reservationCells, noReservations);
            rows("#past-reservations", myEvents.pastReservations.eventList, reservationCells, noReservations);
            pager("#current-pager", myEvents.currentReservations, "currentReservations");
            pager("#past-pager", myEvents.pastReservations, "pastReservations");
            $("#booking-date").text(moment(myEvents.bookingListDate).format("LL"));
            rows("#daily-bookings", myEvents.dailyBookings.eventList, function (b) {
                return [when(b.start, b.end), b.name, $("<a>").attr("href", b.locationLink).text(b.location), b.status];
            }, noBookings);
        }
        function moveDay(days) {
            myEvents.bookingListDate = moment(myEvents.bookingListDate).add(days, "days").format("YYYY-MM-DDTHH:mm:ss");
            myReservations("bookings", { model: JSON.stringify(myEvents) });
        }
        function moveMonth(months) {
            calendarMonth = calendarMonth.clone().add(months, "months");
            myReservations("calendar", { start: calendarMonth.format("YYYY-MM-DD"), end: calendarMonth.clone().add(1, "months").format("YYYY-MM-DD"), showCancelled: myEvents.showCancelledEvents });
        }
        function showCalendar(events, holidays) {
            var body = $("#calendar").empty(), day = calendarMonth.clone().startOf("week"), week;
            $("#calendar-month").text(calendarMonth.format("MMMM YYYY"));
            while (day.isBefore(calendarMonth.clone().add(1, "months"))) {
                if (day.day() == moment().startOf("week").day()) week = $("<tr>").appendTo(body);
                var cell = $("<td>").append($("<div>").text(day.month() == calendarMonth.month() ? day.date() : "")).appendTo(week);
                if (holidays.some(function (h) { return h.year == day.year() && h.month == day.month() + 1 && h.day == day.date(); })) cell.addClass("warning");
                events.forEach(function (e) {
                    var start = moment.utc(+e.start).add(+e.timezoneOffset, "minutes");
                    if (start.format("YYYY-MM-DD") == day.format("YYYY-MM-DD"))
                        cell.append($("<div>").append($("<a>").attr("href", "ReservationSummary.aspx?" + e.qs).text(start.format("LT") + " " + e.title)));
                });
                day.add(1, "days");
            }
        }
        function showFound(found) {
            rows("#quick-search-results", found, reservationCells, "");
            $("#quick-search-results").toggle(found.length > 0);
            $("#quick-search-none").toggle(found.length == 0);
        }
        function quickSearch() {
            myReservations("quickSearch", { searchText: $("#quick-search-text").val() });
        }
        if (myEvents) {
            showModel();
            moveMonth(0);
        }
    </script>
</asp:Content>
