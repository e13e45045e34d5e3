<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.PamManageBookings" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The page's client callback (RaiseCallbackEvent's router) and its data as script values.
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "pamManageDone", "context");
    }
    protected string Json(object value)
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(value);
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><a id="pmSummary" href="<%= BreadcrumbLink %>"><%= HttpUtility.HtmlEncode(BreadcrumbText) %></a></h1>
    <obbevo:HelpButton ID="VEMSMultiBookingHelp" runat="server" LookupKey="VEMSMultiBookingHelp" />
    <div id="pmMessage" class="alert alert-danger" style="display:none"></div>

    <fieldset>
        <legend><%= Resources.ScreenText.EventDetails %></legend>
        <label><%= Resources.ScreenText.EventName %> <input type="text" id="pmEventName" /></label>
        <label><%= string.Format(Resources.ScreenText.EventType, Obbevo.Ems.Configuration.EmsParameters.EventsTitleSingular) %> <select id="pmEventType"></select></label>
        <label><%= Resources.ScreenText.Date %> <input type="text" id="pmDate" placeholder="yyyy-mm-dd" /></label>
        <label><%= Resources.ScreenText.StartTime %> <input type="text" id="pmStart" placeholder="hh:mm" /></label>
        <label><%= Resources.ScreenText.EndTime %> <input type="text" id="pmEnd" placeholder="hh:mm" /></label>
    </fieldset>

    <fieldset id="pmMeeting">
        <legend><%= Resources.ScreenText.CalendaringDetails %></legend>
        <label><%= Resources.ScreenText.Subject %> <input type="text" id="pmSubject" /></label>
        <label><%= Resources.ScreenText.Message %> <textarea id="pmMessageText"></textarea></label>
        <label><input type="checkbox" id="pmSendToAll" checked="checked" /> <%= Resources.ScreenText.NotifyAttendees %></label>
        <h3><%= Resources.ScreenText.Attendees %></h3>
        <ul id="pmAttendees"></ul>
    </fieldset>

    <h2><%= Resources.ScreenText.Locations %></h2>
    <table id="pmLocations" class="table"><tbody></tbody></table>
    <label><%= Resources.ScreenText.CancelReason %> <select id="pmCancelReason"></select></label>
    <label><%= Resources.ScreenText.CancelNotes %> <input type="text" id="pmCancelNotes" /></label>
    <p><a id="pmAddLocation" href="#" onclick="return pm.addLocation();"><%= Resources.ScreenText.AddLocation %></a></p>

    <%-- The book grid of the meeting's rooms: a day's bookings in each room. --%>
    <div id="pmBook">
        <a href="#" onclick="return pm.book(-1);">&laquo;</a> <span id="pmBookDate"></span> <a href="#" onclick="return pm.book(1);">&raquo;</a>
        <table id="pmBookRooms" class="table"><tbody></tbody></table>
    </div>
    <button type="button" id="pmSave" class="btn btn-primary" onclick="pm.save();"><%= Resources.ScreenText.SaveChanges %></button>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The meeting's locations kept on the session reservation, its details and attendees from the calendar item: a location
        // is taken off (with the cancel reason), added or edited on RoomRequest (its add and modify links, with the meeting's
        // date and times), the rooms' book grid moves by day, and the save stores the locations and changes the calendar item
        // (the page's callback).
        var pm = {
            options: <%= PageOptions ?? "{}" %>,
            rules: <%= TemplateRules ?? "{}" %>,
            grid: <%= BookGridModel ?? "[]" %>,
            bookings: <%= BookGridBookings ?? "{}" %>,
            attendees: <%= Attendees ?? "[]" %>,
            conflicted: <%= ConflictedRooms ?? "[]" %>,
            reasons: <%= cancelReasonData ?? "[]" %>,
            day: moment("<%= PageStart.ToString("yyyy-MM-dd") %>", "YYYY-MM-DD"),
            cancelled: [],
            value: function (id) { return document.getElementById(id).value; },
            text: function (encoded) { var t = document.createElement("textarea"); t.innerHTML = encoded || ""; return t.value; },
            message: function (text) { var box = document.getElementById("pmMessage"); box.textContent = text || ""; box.style.display = text ? "" : "none"; },
            call: function (router, values, done) {
                values.router = router;
                values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
                var arg = JSON.stringify(values), context = done;
                <%= CallbackReference %>;
                return false;
            },
            room: function (roomId) {
                var found = null;
                pm.grid.forEach(function (b) { (b.Rooms || []).forEach(function (r) { if (r.Id == roomId) found = { room: r, building: b }; }); });
                return found;
            },
            locations: function () {
                var body = document.querySelector("#pmLocations tbody");
                body.innerHTML = "";
                (pm.options.BookingIdRoomIds || []).forEach(function (b) {
                    var where = pm.room(b.RoomId), tr = document.createElement("tr"), remove = document.createElement("button");
                    if (!where) return;
                    var off = pm.cancelled.some(function (c) { return c.RoomId == b.RoomId; });
                    tr.innerHTML = "<td></td><td></td><td></td>";
                    tr.cells[0].textContent = pm.text(where.building.Description) + " - " + pm.text(where.room.Description) + (pm.conflicted.indexOf(b.RoomId) >= 0 ? " (!)" : "");
                    tr.style.textDecoration = off ? "line-through" : "";
                    remove.type = "button"; remove.className = "btn btn-link pm-remove"; remove.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.RemoveLocation) %>";
                    remove.style.display = off || pm.options.ReadOnly ? "none" : "";
                    remove.onclick = function () { pm.remove(b.RoomId); };
                    tr.cells[1].appendChild(remove);
                    if (b.Id > 0 && !off && !pm.options.ReadOnly) {
                        var edit = document.createElement("a");
                        edit.className = "pm-edit"; edit.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.EditLocation) %>";
                        edit.href = pm.options.RoomRequestModifyUrl + "&BookingId=" + b.Id + pm.times();
                        tr.cells[2].appendChild(edit);
                    }
                    body.appendChild(tr);
                });
            },
            // The reason is asked where the template requires one, the notes where the reason does.
            remove: function (roomId) {
                var reason = pm.reasons.filter(function (r) { return r.ID == pm.value("pmCancelReason"); })[0];
                if (!reason && pm.options.RemainingReasonProcessTemplate) { pm.message("<%= HttpUtility.JavaScriptStringEncode(string.Format(Resources.Messages.IsRequiredFormat, Resources.ScreenText.CancelReason)) %>"); return; }
                if (reason && reason.RequireNotes && !pm.value("pmCancelNotes")) { pm.message("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.CancelNotesIsRequired) %>"); return; }
                pm.message("");
                pm.cancelled.push({ RoomId: roomId, ReasonId: reason ? reason.ID : 0, Notes: pm.value("pmCancelNotes") });
                pm.locations();
            },
            // The meeting's date and times as the room request page takes them (minutes from midnight), in the booking's time zone.
            times: function () {
                var minutes = function (id) { var t = moment(pm.value(id), "HH:mm"); return t.hours() * 60 + t.minutes(); };
                return "&bd=" + encodeURIComponent(pm.value("pmDate")) + "&st=" + minutes("pmStart") + "&et=" + minutes("pmEnd") + "&tzId=" + pm.value("ems_TimezoneId");
            },
            addLocation: function () {
                if (pm.options.RoomRequestAddUrl) location.href = pm.options.RoomRequestAddUrl + pm.times();
                return false;
            },
            showBook: function () {
                document.getElementById("pmBookDate").textContent = pm.day.format("LL");
                var body = document.querySelector("#pmBookRooms tbody");
                body.innerHTML = "";
                pm.grid.forEach(function (b) {
                    (b.Rooms || []).forEach(function (r) {
                        var tr = document.createElement("tr");
                        tr.innerHTML = "<td></td><td></td>";
                        tr.cells[0].textContent = pm.text(b.Description) + " - " + pm.text(r.Description);
                        tr.cells[1].textContent = (pm.bookings.Bookings || []).filter(function (k) { return k.RoomId == r.Id; })
                            .map(function (k) { return moment(k.EventStart).format("LT") + " - " + moment(k.EventEnd).format("LT") + " " + pm.text(k.DisplayText || ""); }).join("; ");
                        body.appendChild(tr);
                    });
                });
            },
            book: function (days) {
                pm.day.add(days, "days");
                pm.call("getBook", { Date: pm.day.format("YYYY-MM-DD") }, function (r) {
                    pm.grid = r.BookGridModel; pm.bookings = r.BookGridBookings; pm.showBook();
                });
                return false;
            },
            save: function () {
                pm.call("save", {
                    EventName: pm.value("pmEventName"), EventTypeId: pm.value("pmEventType"), Date: pm.value("pmDate"), StartTime: pm.value("pmStart"), EndTime: pm.value("pmEnd"),
                    TimeZoneId: pm.value("ems_TimezoneId"), PamSubject: pm.value("pmSubject"), PamMessage: pm.value("pmMessageText"),
                    SendToAll: document.getElementById("pmSendToAll").checked ? "true" : "false", Cancelled: JSON.stringify(pm.cancelled)
                }, function (r) { window.location = r.url; });
            }
        };
        function pamManageDone(result, done) {
            var r = new Function("return " + result)();
            if (r.success === "0" || r.msg) { pm.message(r.msg); return; }
            pm.message("");
            done(r);
        }
        (function () {
            document.getElementById("pmEventName").value = pm.text(<%= Json(BreadcrumbText) %>);
            var types = document.getElementById("pmEventType");
            (pm.rules.EventTypes || []).forEach(function (t) {
                var o = document.createElement("option");
                o.value = t.Id; o.textContent = pm.text(t.Description); o.selected = t.Id == <%= EventTypeId %>;
                types.appendChild(o);
            });
            document.getElementById("pmDate").value = "<%= PageStart.ToString("yyyy-MM-dd") %>";
            document.getElementById("pmStart").value = "<%= PageStart.ToString("HH:mm") %>";
            document.getElementById("pmEnd").value = "<%= PageEnd.ToString("HH:mm") %>";
            document.getElementById("pmSubject").value = <%= Json(PamSubject ?? "") %>;
            document.getElementById("pmMessageText").value = <%= Json(PamMessage ?? "") %>;
            document.getElementById("pmMeeting").style.display = typeof Ems_isPam !== "undefined" && Ems_isPam ? "" : "none";
            pm.attendees.filter(function (a) { return a.Email !== "All Attendees"; }).forEach(function (a) {
                var li = document.createElement("li");
                li.textContent = pm.text(a.DisplayName) + " <" + a.Email + "> " + a.ResponseStatus;
                document.getElementById("pmAttendees").appendChild(li);
            });
            var reasons = document.getElementById("pmCancelReason");
            [{ ID: "", CancelReason: "" }].concat(pm.reasons).forEach(function (r) {
                var o = document.createElement("option");
                o.value = r.ID; o.textContent = pm.text(r.CancelReason);
                reasons.appendChild(o);
            });
            document.getElementById("pmAddLocation").style.display = pm.options.AllowAdd && !pm.options.ReadOnly ? "" : "none";
            document.getElementById("pmSave").style.display = pm.options.ReadOnly ? "none" : "";
            pm.locations();
            pm.showBook();
        })();
    </script>
</asp:Content>
