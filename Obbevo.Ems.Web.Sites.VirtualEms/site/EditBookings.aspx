<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.EditBookings" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The page's client callback: the bookings changed with the tools.
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "bookingToolsDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSEditBookingsHelp" runat="server" LookupKey="VemsEditBookingsHelp" />
    <div id="booking-tools">
        <p><a id="summaryLink" data-bind="attr: { href: m.breadcrumbLink }, text: m.eventName"></a></p>
        <h1><%= Resources.ScreenText.BookingTools %></h1>
        <p id="toolsMessage" class="alert alert-danger" data-bind="visible: message, text: message"></p>
        <table class="table">
            <thead><tr><th></th><th><%= Resources.ScreenText.Date %></th><th><%= Resources.ScreenText.Time %></th><th><%= Resources.ScreenText.Location %></th>
                <th><%= Resources.ScreenText.Status %></th><th><%= Resources.ScreenText.Results %></th></tr></thead>
            <tbody data-bind="foreach: bookings">
                <tr><td><input type="checkbox" class="booking-select" data-bind="checkedValue: Id, checked: $root.selected, attr: { id: 'booking' + Id }" /></td>
                    <td data-bind="text: moment(EventStart).format('L')"></td><td data-bind="text: moment(EventStart).format('LT') + ' - ' + moment(EventEnd).format('LT') + ' ' + (TimeZone || '')"></td>
                    <td data-bind="text: Location"></td><td data-bind="text: Status"></td><td class="booking-result" data-bind="text: Results"></td></tr>
            </tbody>
        </table>
        <div class="form-group">
            <select id="dateMode" class="form-control" data-bind="options: m.dateOptions, optionsText: 'Value', optionsValue: 'Key', value: dateMode"></select>
            <input id="numberOfDays" type="number" min="1" class="form-control" data-bind="value: days, visible: dateMode() == 1 || dateMode() == 2" />
            <input id="specificDate" type="date" class="form-control" data-bind="value: date, visible: dateMode() == 3" />
        </div>
        <div class="form-group">
            <select id="timeMode" class="form-control" data-bind="options: m.timeOptions, optionsText: 'Value', optionsValue: 'Key', value: timeMode"></select>
            <span data-bind="visible: timeMode() > 0 && timeMode() < 5">
                <input id="numberOfHoursOrMinutes" type="number" min="1" class="form-control" data-bind="value: amount" />
                <select id="hoursOrMinutes" class="form-control" data-bind="options: m.hourMinuteOptions, optionsText: 'Value', optionsValue: 'Key', value: hoursOrMinutes"></select>
            </span>
            <span data-bind="visible: timeMode() == 5">
                <label><%= Resources.ScreenText.StartTime %> <input id="specificStartTime" type="time" class="form-control" data-bind="value: start" /></label>
                <label><%= Resources.ScreenText.EndTime %> <input id="specificEndTime" type="time" class="form-control" data-bind="value: end" /></label>
                <label><%= Resources.ScreenText.TimeZone %> <select id="timeZone" class="form-control" data-bind="options: m.timeZones, optionsText: 'TimeZone', optionsValue: 'TimeZoneID', optionsCaption: '', value: timeZoneId"></select></label>
            </span>
        </div>
        <button type="button" id="updateBookings" class="btn btn-primary" data-bind="click: update"><%= Resources.ScreenText.UpdateBookings %></button>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        (function () {
            var m = <%= string.IsNullOrEmpty(jsonViewModel) ? "null" : jsonViewModel %>;
            if (!m) return;
            var page = {
                m: m, bookings: ko.observableArray(m.bookingList), selected: ko.observableArray([]), message: ko.observable(""),
                dateMode: ko.observable(m.dateChangeMode), days: ko.observable(m.numberOfDays), date: ko.observable(""),
                timeMode: ko.observable(m.timeChangeMode), amount: ko.observable(m.numberOfHoursOrMinutes), hoursOrMinutes: ko.observable(m.hoursOrMinutes),
                start: ko.observable(""), end: ko.observable(""), timeZoneId: ko.observable(m.timeZoneId)
            };
            page.update = function () {
                var dateMode = +page.dateMode(), timeMode = +page.timeMode();
                if (!page.selected().length) return;
                if ((dateMode == 1 || dateMode == 2) && !(page.days() >= 1)) { page.message("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.EditBookingsDateNoDays) %>"); return; }
                if (timeMode == 5 && !(page.start() && page.end() && page.end() > page.start())) { page.message("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.EditBookingsTimeSpecificEnd) %>"); return; }
                page.message("");
                m.selectedBookingIds = page.selected(); m.dateChangeMode = dateMode; m.timeChangeMode = timeMode;
                m.numberOfDays = +page.days(); m.numberOfHoursOrMinutes = +page.amount(); m.hoursOrMinutes = +page.hoursOrMinutes(); m.timeZoneId = +page.timeZoneId() || 0;
                if (page.date()) m.specificDate = page.date() + "T00:00:00";
                m.specificStartTime = page.start() ? "2000-01-01T" + page.start() + ":00" : null;
                m.specificEndTime = page.end() ? "2000-01-01T" + page.end() + ":00" : null;
                var arg = JSON.stringify({ router: "updateBookings", model: JSON.stringify(m), obbevoCSRFToken: document.getElementsByName("obbevoCSRFToken")[0].value });
                <%= CallbackReference %>;
            };
            window.bookingToolsDone = function (result) {
                var r = eval("(" + result + ")");
                if (r.success === "0") { page.message(r.msg); return; }
                page.bookings(r.bookingList);
                page.selected([]);
            };
            ko.applyBindings(page, document.getElementById("booking-tools"));
        })();
    </script>
</asp:Content>
