<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.Reservations_RoomRequest" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" TagName="Book" Src="~/Controls/Book.ascx" %>
<%@ Register TagPrefix="vems" TagName="UserDefinedQuestions" Src="~/Controls/UserDefinedQuestions.ascx" %>
<%@ Register TagPrefix="vems" TagName="PamBook" Src="~/Controls/PamBook.ascx" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones) and the page's client callback.
    // The filters' captions are set before the callbacks that render them.
    protected string CallbackReference;
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        AreasFilter.Prompt = Resources.ScreenText.Areas;
        FloorsFilter.Prompt = Resources.ScreenText.Floor;
        RoomTypesFilter.Prompt = Resources.ScreenText.RoomType;
        SetupTypesFilter.Prompt = Resources.ScreenText.SetupType;
        FeaturesLabel.Text = Resources.ScreenText.Features;
    }
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "roomRequestDone", "context");
    }
    protected string Json(object value)
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(value);
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= string.IsNullOrEmpty(BreadcrumbText) ? Resources.ScreenText.CreateReservation : HttpUtility.HtmlEncode(BreadcrumbText) %></h1>
    <obbevo:HelpButton ID="VEMSAddBookingHelp" runat="server" LookupKey="VEMSAddBookingHelp" />
    <obbevo:HelpButton ID="VEMSEditBookingHelp" runat="server" LookupKey="VEMSEditBookingHelp" />
    <div id="rrMessage" class="alert alert-danger" style="display:none"></div>

    <fieldset id="rrWhen">
        <legend><%= Resources.ScreenText.DateAndTime %></legend>
        <label><%= Resources.ScreenText.Date %> <input type="text" id="rrDate" placeholder="yyyy-mm-dd" /></label>
        <label><%= Resources.ScreenText.StartTime %> <input type="text" id="rrStart" placeholder="hh:mm" /></label>
        <label><%= Resources.ScreenText.EndTime %> <input type="text" id="rrEnd" placeholder="hh:mm" /></label>
        <label><%= Resources.ScreenText.TimeZone %> <select id="rrTimeZone"></select></label>
        <a href="#" id="rrRecurrenceLink" onclick="return rr.openRecurrence();"><%= Resources.ScreenText.Recurrence %></a>
        <obbevo:HelpButton ID="VEMSReservationRecurrenceHelp" runat="server" LookupKey="VEMSReservationRecurrenceHelp" />
        <span id="rrRecurrenceText"></span>
    </fieldset>

    <fieldset id="rrWhere">
        <legend><%= Resources.ScreenText.RoomSearch %></legend>
        <label><%= Resources.ScreenText.Building %> <select id="rrFacility" onchange="rr.loadFilters();"></select></label>
        <div id="rrAreasHolder"><obbevo:DropDownWithLabel ID="AreasFilter" runat="server" Visible="false" /></div>
        <div id="rrFloorsHolder"><obbevo:DropDownWithLabel ID="FloorsFilter" runat="server" /></div>
        <div id="rrRoomTypesHolder"><obbevo:DropDownWithLabel ID="RoomTypesFilter" runat="server" /></div>
        <div id="rrSetupTypesHolder"><obbevo:DropDownWithLabel ID="SetupTypesFilter" runat="server" /></div>
        <asp:Label ID="FeaturesLabel" runat="server" />
        <div id="rrFeaturesHolder"><obbevo:ObbevoCheckBoxList ID="FeaturesFilter" runat="server" RepeatLayout="Flow" HtmlEncode="true" /></div>
        <label id="rrAttendanceLabel"><%= Resources.ScreenText.Attendance %> <input type="text" id="rrAttendance" size="5" /></label>
        <button type="button" id="rrSearch" class="btn btn-primary" onclick="rr.search();"><%= Resources.ScreenText.Search %></button>
        <button type="button" id="rrShowGrid" class="btn btn-default" onclick="rr.showBook(0);"><%= Resources.ScreenText.Grid %></button>
    </fieldset>
    <table id="rrRooms" class="table"><tbody></tbody></table>
    <div id="rrBook" style="display:none"><vems:Book ID="BookGrid" runat="server" /></div>
    <%-- A service-only request: where the services go (a building of the template, a location there) and the categories offered. --%>
    <fieldset id="rrServiceOnly" style="display:none">
        <legend><%= Resources.ScreenText.Services %></legend>
        <label><%= Resources.ScreenText.Building %> <select id="rrServiceBuilding"></select></label>
        <label><%= Resources.ScreenText.Location %> <input type="text" id="rrServiceLocation" /></label>
        <label><%= Resources.ScreenText.Attendance %> <input type="text" id="rrServiceAttendance" size="5" /></label>
        <button type="button" id="rrServiceAdd" class="btn btn-default" onclick="rr.addServiceOnly();"><%= Resources.ScreenText.Add %></button>
        <h3><%= Resources.ScreenText.CategoryAvailability %></h3>
        <ul id="rrCategories"></ul>
    </fieldset>

    <h2><%= Resources.ScreenText.SelectedRooms %></h2>
    <table id="rrCart" class="table"><tbody></tbody></table>

    <%-- Invitations, on templates that allow them (Reservations_RoomRequest.Pam.cs): the attendees found on the calendar
         service, a distribution list opened into its members, their free/busy; the meeting's message, how it shows the
         time, its reminder and attachment. A meeting's location (IsPamAdd, IsPamEdit) goes back to PamManageBookings. --%>
    <fieldset id="rrInvitations" style="display:none">
        <legend><%= Resources.ScreenText.Attendees %></legend>
        <% if (!string.IsNullOrEmpty(PAMServiceError)) { %><div class="alert alert-warning"><%= HttpUtility.HtmlEncode(PAMServiceError) %></div><% } %>
        <label><%= Resources.ScreenText.FindAttendee %> <input type="text" id="rrAttendeeSearch" /></label>
        <button type="button" id="rrFindAttendee" class="btn btn-default" onclick="rr.pam.find();"><%= Resources.ScreenText.Search %></button>
        <table id="rrAttendeesFound" class="table"><tbody></tbody></table>
        <vems:PamBook ID="AttendeeBook" runat="server" />
        <div id="rrPamDetails">
            <label><%= Resources.ScreenText.Message %> <textarea id="rrPamMessage"></textarea></label>
            <label><%= Resources.ScreenText.ShowTimeAs %> <select id="rrPamShowTimeAs"><option value="FREE"><%= Resources.ScreenText.Free %></option>
                <option value="TENTATIVE"><%= Resources.ScreenText.Tentative %></option><option value="BUSY"><%= Resources.ScreenText.Busy %></option>
                <option value="OOF"><%= Resources.ScreenText.OutOfOffice %></option></select></label>
            <label><%= Resources.ScreenText.Reminder %> <select id="rrPamReminder"><option value="-1"><%= Resources.ScreenText.None %></option>
                <option value="0"><%= Resources.ScreenText.ZeroMinutes %></option><option value="5"><%= Resources.ScreenText.FiveMinutes %></option>
                <option value="10"><%= Resources.ScreenText.TenMinutes %></option><option value="15"><%= Resources.ScreenText.FifteenMinutes %></option>
                <option value="30"><%= Resources.ScreenText.ThirtyMinutes %></option></select></label>
            <% if (AllowPAMAttachments) { %><a href="#" id="rrAttach" onclick="return rr.popup('PamUploadAttachment.aspx?tid=' + rr.templateId);"><%= Resources.ScreenText.AttachFile %></a>
            <span id="rrAttachment"></span><% } %>
        </div>
    </fieldset>
    <% if (IsPamLocation) { %><p><a id="rrPamDone" class="btn btn-primary" href="<%= BreadcrumbBookingUpdatedLink %>"><%= Resources.ScreenText.Done %></a></p><% } %>

    <fieldset id="rrDetails">
        <legend><%= Resources.ScreenText.EventDetails %></legend>
        <obbevo:HelpButton ID="VEMSResDetailsEventHelp" runat="server" LookupKey="VEMSResDetailsEventHelp" />
        <label><%= Resources.ScreenText.EventName %> <input type="text" id="rrEventName" /></label>
        <label><%= string.Format(Resources.ScreenText.EventType, Obbevo.Ems.Configuration.EmsParameters.EventsTitleSingular) %> <select id="rrEventType"></select></label>
        <obbevo:HelpButton ID="VEMSResDetailsGroupHelp" runat="server" LookupKey="VEMSResDetailsGroupHelp" />
        <label><%= Resources.ScreenText.Group %> <select id="rrGroup" onchange="rr.loadContacts();"></select></label>
        <a href="#" onclick="return rr.popup('GroupLookup.aspx?ProcessTemplateId=' + rr.templateId, rr.reloadGroups);"><%= Resources.ScreenText.GroupsYouCanBookFor %></a>
        <obbevo:HelpButton ID="VEMSManageUserGroupsHelp" runat="server" LookupKey="VEMSManageUserGroupsHelp" />
        <label><%= Resources.ScreenText.Contact %> <select id="rrContact"></select></label>
        <a href="#" onclick="return rr.popup('Contact_lookup.aspx?gId=' + rr.value('rrGroup') + '&ProcessTemplateId=' + rr.templateId, rr.loadContacts);"><%= Resources.ScreenText.CurrentContacts %></a>
        <obbevo:HelpButton ID="VEMSFindContacts" runat="server" LookupKey="VEMSFindContacts" />
        <label><%= Resources.ScreenText.AltContact %> <select id="rrAltContact"></select></label>
        <obbevo:HelpButton ID="VemsResDetailsPayHelp" runat="server" LookupKey="VemsResDetailsPayHelp" />
        <label><%= Resources.ScreenText.BillingReference %> <input type="text" id="rrBillingReference" /></label>
        <a href="#" onclick="return rr.popup('BillingReferenceLookup.aspx?gId=' + rr.value('rrGroup'));"><%= Resources.ScreenText.Lookup %></a>
        <label><%= Resources.ScreenText.PONumber %> <input type="text" id="rrPONumber" /></label>
        <a href="#" onclick="return rr.popup('PONumberLookup.aspx?gId=' + rr.value('rrGroup'));"><%= Resources.ScreenText.Lookup %></a>
        <% if (ShowComment) { %><label><%= HttpUtility.HtmlEncode(CommentLabel) %> <textarea id="rrComment"></textarea></label><% } %>
        <obbevo:HelpButton ID="VEMSResDetailsTicklerHelp" runat="server" LookupKey="VEMSResDetailsTicklerHelp" />
        <vems:UserDefinedQuestions ID="ReservationQuestions" runat="server" />
        <div id="rrDependentQuestions"></div>
        <div id="rrTerms" style="display:none">
            <h3><%= Resources.ScreenText.TermsAndConditions %></h3>
            <div id="rrTermsText"></div>
            <label><input type="checkbox" id="rrTermsAccepted" /> <%= Resources.ScreenText.IHaveReadAndAgreeToThe %> <%= Resources.ScreenText.TermsAndConditions %></label>
        </div>
        <obbevo:HelpButton ID="VEMSResCheckoutMessageHelp" runat="server" LookupKey="VEMSResCheckoutMessageHelp" />
        <obbevo:HelpButton ID="VEMSReservationSummaryHelp" runat="server" LookupKey="VEMSReservationSummaryHelp" />
        <button type="button" id="rrSave" class="btn btn-primary" onclick="rr.save();"><%= Resources.ScreenText.CreateReservation %></button>
    </fieldset>

    <%-- Adding bookings to a saved reservation and editing one of its bookings: the booking edited, the way back, the save. --%>
    <div id="rrSavedReservation" style="display:none">
        <p id="rrEditing"></p>
        <button type="button" id="rrAddBookings" class="btn btn-primary" onclick="rr.addBookings();"><%= Resources.ScreenText.AddBooking %></button>
        <button type="button" id="rrUpdateBooking" class="btn btn-primary" onclick="rr.updateBooking();"><%= Resources.ScreenText.UpdateBooking %></button>
        <a id="rrBackToSummary" href="<%= BreadcrumbLink %>"><%= Resources.ScreenText.BackToSummary %></a>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // Invitations (Reservations_RoomRequest.Pam.cs): on a template that allows them the attendees are looked up on the calendar
        // service and added to the session reservation, their free/busy shown in the attendee book (its links take one off or open a
        // distribution list); the save sends the meeting's message, how it shows the time and its reminder. Adding or changing a
        // meeting's location keeps it on the session reservation and goes back to PamManageBookings (Done).
        // The attendee book's links, and PamUploadAttachment.aspx naming the file it kept.
        function removeAttendee(guid) { rr.call("removeAttendee", rr.when({ toRemove: guid }), rr.pam.later); return false; }
        function explodeGroup(guid) { rr.call("explodeGroup", rr.when({ groupToExplode: guid }), rr.pam.later); return false; }
        function setAttachment(name) { document.getElementById("rrAttachment").textContent = name; }
        // Once the page's script has made rr.
        document.addEventListener("DOMContentLoaded", function () {
            rr.pam = {
                on: !!(rr.rules && rr.rules.AllowInvitations) && <%= PageMode == Obbevo.Ems.Web.Sites.VirtualEms.Models.PageMode.AddPamLocation ? "false" : "true" %>,
                // The attendee book's day (the requested date until it is moved) and its hours from the book's start time.
                day: "",
                hours: 0,
                find: function () {
                    rr.call("findAttendee", rr.when({ SearchText: rr.value("rrAttendeeSearch") }), function (r) {
                        var body = document.querySelector("#rrAttendeesFound tbody");
                        body.innerHTML = "";
                        r.attendees.forEach(function (a) {
                            var tr = document.createElement("tr"), add = document.createElement("button");
                            tr.innerHTML = "<td></td><td></td><td></td><td></td>";
                            tr.cells[0].textContent = rr.text(a.Name); tr.cells[1].textContent = a.Email; tr.cells[2].textContent = rr.text(a.JobTitle);
                            add.type = "button"; add.className = "btn btn-default rr-add-attendee"; add.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.Add) %>";
                            add.onclick = function () { rr.call("addAttendee", rr.when({ Email: a.Email }), rr.pam.later); };
                            tr.cells[3].appendChild(add);
                            body.appendChild(tr);
                        });
                    });
                },
                show: function () {
                    if (!rr.pam.day) return;
                    var values = rr.when({ Hours: rr.pam.hours });
                    values.Date = rr.pam.day;
                    rr.call("getPamBook", values, function (r) {
                        document.getElementById("pamBookHeader").innerHTML = r.pamHeaderHtml || "";
                        document.getElementById("pamBookContent").innerHTML = r.pamBookHtml || "";
                        document.getElementById(sAttendeeBookDateLabelId).textContent = r.pamDisplayDate || "";
                    });
                },
                // After a change, once its callback has finished.
                later: function () { setTimeout(rr.pam.show, 0); }
            };
            // The attendee book moves with the book grid (movePamBook) by the hours asked; a new date starts it again.
            var rrMoveBooks = movePamBook;
            movePamBook = function (hours) {
                rr.pam.hours += hours;
                rrMoveBooks(hours);
                if (rr.pam.on) rr.pam.show();
                return false;
            };
            // The save sends the meeting's details.
            var rrCall = rr.call;
            rr.call = function (router, values, done) {
                if (router === "save") {
                    values.PamMessage = rr.value("rrPamMessage"); values.PamShowTimeAs = rr.value("rrPamShowTimeAs"); values.PamReminder = rr.value("rrPamReminder");
                }
                return rrCall(router, values, done);
            };
            if (rr.pam.on) {
                document.getElementById("rrInvitations").style.display = "";
                document.getElementById("rrPamShowTimeAs").value = rr.defaults.PamShowTimeAs;
                document.getElementById("rrPamReminder").value = rr.defaults.PamReminder;
                rr.pam.day = rr.value("rrDate");
                document.getElementById("rrDate").addEventListener("change", function () { rr.pam.day = rr.value("rrDate"); rr.pam.hours = 0; rr.pam.show(); });
                rr.pam.show();
            }
            <% if (IsPamLocation) { %>
            document.getElementById("rrDetails").style.display = "none";
            document.getElementById("rrPamDetails").style.display = "none";
            <% } %>
        });
    </script>
    <script>
        // The page's data (template rules, defaults, groups, contacts, questions) shown in its fields; each action goes to
        // the page's callback router and its answer is shown: filters, rooms, the book grid, the selected rooms, the save.
        var rr = {
            templateId: <%= TemplateId %>,
            rules: <%= TemplateRules ?? "null" %>,
            defaults: <%= Json(Defaults) %>,
            groups: <%= AvailableGroups ?? "[]" %>,
            contacts: <%= AvailableContacts ?? "[]" %>,
            udfs: <%= UDFs ?? "[]" %>,
            udfBoxes: "<%= HttpUtility.JavaScriptStringEncode(UdfBoxes) %>",
            showAttendance: <%= ShowAttendance ? "true" : "false" %>,
            value: function (id) { var e = document.getElementById(id); return e ? e.value : ""; },
            // The page's data arrives HTML-encoded: shown as text once decoded.
            text: function (encoded) { var t = document.createElement("textarea"); t.innerHTML = encoded || ""; return t.value; },
            options: function (select, items, value, text, selected) {
                select.innerHTML = "";
                (items || []).forEach(function (item) {
                    var o = document.createElement("option");
                    o.value = item[value]; o.textContent = rr.text(item[text]);
                    if (String(item[value]) === String(selected)) o.selected = true;
                    select.appendChild(o);
                });
            },
            message: function (text, conflicts) {
                var box = document.getElementById("rrMessage");
                box.textContent = text || "";
                (conflicts || []).forEach(function (c) {
                    var p = document.createElement("div");
                    p.textContent = moment(c.TimeBookingStart).format("L LT") + " - " + moment(c.TimeBookingEnd).format("LT") + ": " + rr.text(c.EventName) + (c.GroupName ? " (" + rr.text(c.GroupName) + ")" : "");
                    box.appendChild(p);
                });
                box.style.display = text ? "" : "none";
            },
            call: function (router, values, done) {
                values.router = router;
                values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
                var arg = JSON.stringify(values), context = done;
                <%= CallbackReference %>;
                return false;
            },
            when: function (values) {
                values.Date = rr.value("rrDate"); values.StartTime = rr.value("rrStart"); values.EndTime = rr.value("rrEnd");
                values.TimeZoneId = rr.value("rrTimeZone");
                return values;
            },
            filters: function (values) {
                var select = function (id) { var s = document.querySelector("#" + id + " select"); return s ? s.value : ""; };
                values.FacilityId = rr.value("rrFacility"); values.FloorId = select("rrFloorsHolder"); values.RoomTypeId = select("rrRoomTypesHolder");
                values.SetupTypeId = select("rrSetupTypesHolder"); values.Attendance = rr.value("rrAttendance");
                values.Features = Array.prototype.map.call(document.querySelectorAll("#rrFeaturesHolder input:checked"), function (c) { return c.value; }).join(",");
                return rr.when(values);
            },
            loadFilters: function (then) {
                rr.call("getFiltersForFacility", { FacilityId: rr.value("rrFacility") }, function (r) {
                    document.getElementById("rrFloorsHolder").innerHTML = r.floorsHtml || "";
                    document.getElementById("rrRoomTypesHolder").innerHTML = r.roomTypesHtml || "";
                    document.getElementById("rrSetupTypesHolder").innerHTML = r.setupTypesHtml || "";
                    document.getElementById("rrFeaturesHolder").innerHTML = r.featuresHtml || "";
                    if (then) setTimeout(then, 0);
                });
            },
            search: function () {
                rr.call("getRooms", rr.filters({}), function (r) {
                    var body = document.querySelector("#rrRooms tbody");
                    body.innerHTML = "";
                    document.getElementById("rrBook").style.display = "none";
                    if (!r.rooms.length) body.innerHTML = "<tr><td><%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.NoMatchingRooms) %></td></tr>";
                    r.rooms.forEach(function (room) {
                        var tr = document.createElement("tr"), add = document.createElement("button");
                        tr.innerHTML = "<td></td><td></td><td></td><td></td><td></td>";
                        tr.cells[0].textContent = rr.text(room.Display); tr.cells[1].textContent = rr.text(room.Building); tr.cells[2].textContent = room.Capacity;
                        tr.cells[3].textContent = room.Conflicts.map(function (c) { return moment(c.Date).format("L") + ": " + c.Message; }).join("; ");
                        add.type = "button"; add.className = "btn btn-default rr-add"; add.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.AddRoom) %>";
                        add.setAttribute("data-room", room.Id);
                        add.onclick = function () { rr.addRoom(room.Id); };
                        tr.cells[4].appendChild(add);
                        body.appendChild(tr);
                    });
                });
            },
            showBook: function (days) {
                if (days) {
                    var date = moment(rr.value("rrDate"), "YYYY-MM-DD").add(days, "days");
                    document.getElementById("rrDate").value = date.format("YYYY-MM-DD");
                }
                rr.call("getBook", rr.filters({}), function (r) {
                    document.getElementById("bookHeader").innerHTML = r.headerHtml || "";
                    document.getElementById("bookContent").innerHTML = r.bookHtml || "";
                    if (typeof sOnDateLabelId !== "undefined") document.getElementById(sOnDateLabelId).textContent = r.displayDate || "";
                    document.getElementById("rrBook").style.display = "";
                });
            },
            addRoom: function (roomId) {
                rr.call("addRoom", rr.filters({ RoomId: roomId }), rr.showCart);
            },
            showCart: function (r) {
                rr.message("");
                var body = document.querySelector("#rrCart tbody");
                body.innerHTML = "";
                r.cart.forEach(function (b) {
                    var tr = document.createElement("tr"), remove = document.createElement("button");
                    tr.innerHTML = "<td></td><td></td><td></td><td></td>";
                    tr.cells[0].textContent = rr.text(b.Location); tr.cells[1].textContent = moment(b.Start).format("L"); tr.cells[2].textContent = moment(b.Start).format("LT") + " - " + moment(b.End).format("LT");
                    remove.type = "button"; remove.className = "btn btn-link"; remove.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.RemoveLocation) %>";
                    remove.onclick = function () { rr.call("removeRoom", { RoomId: b.RoomId }, rr.showCart); };
                    tr.cells[3].appendChild(remove);
                    body.appendChild(tr);
                });
            },
            openRecurrence: function () {
                window.open("Recurrence.aspx?ProcessTemplateId=" + rr.templateId + "&sd=" + encodeURIComponent(rr.value("rrDate")) + "&st=" + encodeURIComponent(rr.value("rrStart"))
                    + "&et=" + encodeURIComponent(rr.value("rrEnd")), "recurrence", "width=760,height=760,scrollbars=yes");
                return false;
            },
            popup: function (url, closed) {
                var w = window.open(url, "lookup", "width=700,height=600,scrollbars=yes");
                if (closed) var timer = setInterval(function () { if (w.closed) { clearInterval(timer); closed(); } }, 500);
                return false;
            },
            reloadGroups: function () {
                window.location.reload();
            },
            loadContacts: function () {
                rr.call("getContacts", { GroupId: rr.value("rrGroup") }, function (r) {
                    rr.contacts = r.Contacts;
                    var def = r.Contacts.filter(function (c) { return c.IsDefault; })[0];
                    rr.options(document.getElementById("rrContact"), r.Contacts, "Id", "Name", def ? def.Id : -1);
                    rr.options(document.getElementById("rrAltContact"), r.AlternateContacts, "Id", "Name", -1);
                    document.getElementById("rrBillingReference").value = r.BillingRef || "";
                    document.getElementById("rrPONumber").value = r.PONum || "";
                });
            },
            answers: function () {
                var answers = {};
                rr.udfBoxes.split("||").forEach(function (box) {
                    var parts = box.split("|"), input = parts.length > 2 ? document.getElementById(parts[2]) : null;
                    if (input) answers[parts[1]] = input.value;
                });
                Array.prototype.forEach.call(document.querySelectorAll("#rrDependentQuestions [data-udf]"), function (input) { answers[input.getAttribute("data-udf")] = input.value; });
                return JSON.stringify(answers);
            },
            dependants: function (udfId, itemId) {
                rr.call("getUdfDependencies", { UdfId: udfId, ItemIds: itemId }, function (r) {
                    var holder = document.getElementById("rrDependentQuestions");
                    Array.prototype.forEach.call(holder.querySelectorAll("[data-parent='" + udfId + "']"), function (e) { holder.removeChild(e); });
                    r.udfs.forEach(function (udf) {
                        var label = document.createElement("label"), input = document.createElement(udf.FieldType === 4 ? "select" : "input");
                        label.setAttribute("data-parent", udfId);
                        label.textContent = rr.text(udf.Prompt) + (udf.Required ? " *" : "") + " ";
                        if (udf.FieldType === 4) rr.options(input, udf.Items, "ID", "ItemDescription", udf.Answer);
                        else input.value = udf.Answer || "";
                        input.setAttribute("data-udf", udf.Id);
                        label.appendChild(input);
                        holder.appendChild(label);
                    });
                });
            },
            save: function () {
                var contact = (rr.contacts || []).filter(function (c) { return String(c.Id) === rr.value("rrContact"); })[0] || {};
                var values = rr.when({
                    EventName: rr.value("rrEventName"), EventTypeId: rr.value("rrEventType"), GroupId: rr.value("rrGroup"), ContactId: rr.value("rrContact") || -1,
                    Phone: contact.PhoneOne || "", EmailAddress: contact.Email || "", AltContactId: rr.value("rrAltContact") || -1,
                    BillingReference: rr.value("rrBillingReference"), PONumber: rr.value("rrPONumber"), Comment: rr.value("rrComment"), Udfs: rr.answers(),
                    TermsAccepted: document.getElementById("rrTermsAccepted").checked ? "true" : "false"
                });
                rr.call("save", values, function (r) { window.location = r.url; });
            }
        };
        // The recurrence popup hands its dates back here (the session reservation keeps them); its times become the page's.
        function roomRequestRecurrence(text, dates, applied, startTime, endTime) {
            document.getElementById("rrRecurrenceText").textContent = applied ? text : "";
            if (/^\d{1,2}:\d{2}$/.test(startTime)) document.getElementById("rrStart").value = startTime;
            if (/^\d{1,2}:\d{2}$/.test(endTime)) document.getElementById("rrEnd").value = endTime;
        }
        // The book grid's day arrows and its add buttons.
        function movePamBook(hours) { rr.showBook(hours / 24); return false; }
        function addRoomFromBook(e, roomId) { rr.addRoom(roomId); return false; }
        function roomRequestDone(result, done) {
            var r = new Function("return " + result)(); // the rendered controls write ">" as \>: a script literal, not JSON
            if (r.success === "0" || r.msg) { rr.message(r.msg, r.conflicts); return; }
            rr.message("");
            done(r);
        }
        (function () {
            var minutes = function (m) { m = parseInt(m, 10); return m > 0 ? moment().startOf("day").add(m, "minutes").format("HH:mm") : ""; };
            var rules = rr.rules || {};
            document.getElementById("rrDate").value = rr.defaults.Date ? moment(JSON.parse(rr.defaults.Date)).format("YYYY-MM-DD") : moment().format("YYYY-MM-DD");
            document.getElementById("rrStart").value = minutes(rr.defaults.StartTime);
            document.getElementById("rrEnd").value = minutes(rr.defaults.EndTime);
            rr.options(document.getElementById("rrTimeZone"), rules.Timezones, "Id", "Description", rr.defaults.Timezone);
            rr.options(document.getElementById("rrFacility"), [{ Id: -1, Description: "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.DropDownAll) %>" }].concat(rules.Facilities || []),
                "Id", "Description", rr.defaults.Facility);
            document.getElementById("rrAttendance").value = rr.defaults.Attendance || "";
            document.getElementById("rrAttendanceLabel").style.display = rr.showAttendance ? "" : "none";
            document.getElementById("rrEventName").value = rr.defaults.EventName || "";
            rr.options(document.getElementById("rrEventType"), rules.EventTypes, "Id", "Description", rr.defaults.EventType);
            rr.options(document.getElementById("rrGroup"), rr.groups, "GroupId", "GroupName", rr.groups.length === 1 ? rr.groups[0].GroupId : "");
            rr.options(document.getElementById("rrContact"), rr.contacts, "Id", "Name", (rr.contacts.filter(function (c) { return c.IsDefault; })[0] || {}).Id);
            rr.options(document.getElementById("rrAltContact"), [{ Id: -1, Name: "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.None) %>" }], "Id", "Name", -1);
            if (rules.TermsAndConditions) {
                document.getElementById("rrTermsText").innerHTML = rules.TermsAndConditions;
                document.getElementById("rrTerms").style.display = "";
            }
            // A list question's answer may bring the questions that depend on it.
            rr.udfs.filter(function (u) { return u.FieldType === 4; }).forEach(function (u) {
                rr.udfBoxes.split("||").forEach(function (box) {
                    var parts = box.split("|"), select = parts[1] == u.Id ? document.getElementById(parts[2]) : null;
                    if (select) select.addEventListener("change", function () { rr.dependants(u.Id, select.value); });
                });
            });
            // A room picked with its times elsewhere (Browse for Space: roomid, start, end) is added once the filters are in.
            if (rr.templateId > 0) rr.loadFilters(rr.defaults.RoomId > 0 ? function () { rr.addRoom(rr.defaults.RoomId); } : null);
        })();
    </script>
    <script>
        // The page's other modes. Adding bookings to a saved reservation: rooms are added as for a new request, then sent to
        // it. Editing a booking: the booking's date, times and attendance to start with; a room of the search (or the
        // booking's own) is sent with the date, times, attendance and setup. A service-only request: the building, the
        // location and the attendance give its bookings, saved with the event details as a new request is.
        (function (mode, editing, categories) {
            var show = function (id, shown) { document.getElementById(id).style.display = shown ? "" : "none"; };
            var value = function (id, v) { document.getElementById(id).value = v; };
            var toSummary = function (r) { window.location = r.url; };
            if (mode === <%= (int)Obbevo.Ems.Web.Sites.VirtualEms.Models.PageMode.AddBooking %> || editing) {
                show("rrDetails", false);
                show("rrSavedReservation", true);
                show(editing ? "rrAddBookings" : "rrUpdateBooking", false);
            }
            rr.addBookings = function () { rr.call("addBookings", {}, toSummary); };
            if (editing) {
                var start = moment(editing.EventStart), end = moment(editing.EventEnd);
                value("rrDate", start.format("YYYY-MM-DD"));
                value("rrStart", start.format("HH:mm"));
                value("rrEnd", end.format("HH:mm"));
                value("rrTimeZone", editing.TimeZoneId);
                value("rrAttendance", editing.SetupCount);
                show("rrRecurrenceLink", false);
                document.getElementById("rrEditing").textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.EditBooking) %>: " + rr.text(editing.RoomDescription) + ", "
                    + start.format("L LT") + " - " + end.format("LT");
                rr.editBooking = function (roomId) {
                    var values = rr.filters({ RoomId: roomId });
                    values.SetupTypeId = values.SetupTypeId > 0 ? values.SetupTypeId : editing.SetupTypeId;
                    rr.call("editBooking", values, toSummary);
                };
                rr.addRoom = rr.editBooking;
                rr.updateBooking = function () { rr.editBooking(editing.RoomId); };
            }
            if (mode === <%= (int)Obbevo.Ems.Web.Sites.VirtualEms.Models.PageMode.ServiceOnlyRequest %>) {
                ["rrWhere", "rrRooms", "rrBook"].forEach(function (id) { show(id, false); });
                show("rrServiceOnly", true);
                rr.options(document.getElementById("rrServiceBuilding"), [{ Id: -1, Description: "" }].concat((rr.rules || {}).Facilities || []), "Id", "Description", -1);
                categories.forEach(function (c) {
                    var li = document.createElement("li");
                    li.textContent = rr.text(c.Description) + " (" + rr.text(c.TimeRestriction) + "). <%= HttpUtility.JavaScriptStringEncode(GetAvailableToBuildingsText()) %>: "
                        + c.CategoryBuildings.map(function (b) { return rr.text(b.BuildingDescription); }).join(", ");
                    document.getElementById("rrCategories").appendChild(li);
                });
                rr.addServiceOnly = function () {
                    rr.call("validateServiceOnly", rr.when({ FacilityId: rr.value("rrServiceBuilding"), TempRoomDescription: rr.value("rrServiceLocation"),
                        Attendance: rr.value("rrServiceAttendance") }), rr.showCart);
                };
            }
        })(<%= (int)PageMode %>, <%= PageMode == Obbevo.Ems.Web.Sites.VirtualEms.Models.PageMode.EditBooking ? "roomRequestEditData" : "null" %>, <%= CategoryAvailabilityData %>);

    </script>
</asp:Content>
