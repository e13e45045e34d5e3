<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.EditServices" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" TagName="NoteEntry" Src="~/Controls/ASNotITemplate.ascx" %>
<%@ Register TagPrefix="vems" TagName="AttendeeEntry" Src="~/Controls/ASAttITemplate.ascx" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSCategoryGroupsHelp" runat="server" LookupKey="VEMSCategoryGroupsHelp" />
    <div id="edit-services">
        <p><a id="return-link"></a></p>
        <h1><%= Resources.ScreenText.ManageServices %></h1>
        <div id="edit-services-messages" class="alert alert-danger" style="display:none"></div>
        <asp:Repeater ID="ServiceOrdersRepeater" runat="server" OnItemCreated="ServiceOrdersRepeater_ItemCreated">
            <ItemTemplate><asp:PlaceHolder ID="so" runat="server" /></ItemTemplate>
        </asp:Repeater>
        <div id="so-form" class="form-inline" style="display:none">
            <label><%= Resources.ScreenText.ServiceType %> <select id="so-service-type"></select></label>
            <label><%= Resources.ScreenText.ServiceStart %> <input type="time" id="so-start" /></label>
            <label><%= Resources.ScreenText.ServiceEnd %> <input type="time" id="so-end" /></label>
            <label><%= Resources.ScreenText.NumberOfAttendees %> <input type="number" id="so-count" /></label>
            <button type="button" id="so-save" class="btn btn-primary"><%= Resources.ScreenText.Save %></button>
        </div>
        <div id="sod-form" class="form-inline" style="display:none">
            <strong id="sod-resource"></strong>
            <label><%= Resources.ScreenText.Quantity %> <input type="number" id="sod-quantity" /></label>
            <label><%= Resources.ScreenText.SpecialInstructions %> <input type="text" id="sod-instructions" /></label>
            <span id="sod-items"></span>
            <button type="button" id="sod-save" class="btn btn-primary"><%= Resources.ScreenText.Save %></button>
        </div>
        <div id="add-form" style="display:none">
            <table class="table" id="add-resources"></table>
            <div id="add-note"><vems:NoteEntry ID="NoteEntry" runat="server" /></div>
            <div id="add-attendee"><vems:AttendeeEntry ID="AttendeeEntry" runat="server" /></div>
            <div id="attendee-bookings" style="display:none"><span id="attendee-booking-list"></span>
                <button type="button" id="copy-attendees" class="btn btn-default"><%= Resources.ScreenText.ApplyToAdditionalBookings %></button></div>
            <button type="button" id="add-save" class="btn btn-primary"><%= Resources.ScreenText.Save %></button>
        </div>
        <dl id="service-questions"></dl>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The booking's service orders are shown by their templates, whose buttons call these functions; each change goes
        // to a ServerApi method and the page is read again.
        var pageData = <%= PageData %>;
        function api(method, data, done) {
            $.ajax({ url: "ServerApi.asmx/" + method, type: "POST", contentType: "application/json; charset=utf-8", data: JSON.stringify(data), dataType: "json" })
                .done(function (r) {
                    var a = JSON.parse(r.d), box = $("#edit-services-messages");
                    box.text((a.messages || []).join(" ")).toggle(!!(a.messages && a.messages.length));
                    if (done) done(a);
                })
                .fail(function (x) { $("#edit-services-messages").text(x.statusText).show(); });
        }
        function reload(a) { if (!a.messages || !a.messages.length) window.location.reload(); }
        function serviceOrder(id) { return pageData.serviceOrders.filter(function (so) { return so.Id == id; })[0]; }
        function category(so) { return pageData.categoryServicesModel.AvailableCategories.filter(function (c) { return c.CategoryId == so.CategoryId; })[0]; }
        function time(t) { return t ? moment(t).format("HH:mm") : ""; }
        function editSo(id) {
            api("EditServicesSoData", { soId: id }, function (r) {
                var so = r.so[0], select = $("#so-service-type").empty();
                r.serviceTypes.forEach(function (t) { select.append($("<option/>").val(t.CategoryServiceId).text(t.ServiceTypeDescription)); });
                select.val(so.ServiceTypeId); $("#so-start").val(time(so.TimeStart)); $("#so-end").val(time(so.TimeEnd)); $("#so-count").val(so.EstimatedCount);
                $("#so-form").show().find("#so-save").off("click").on("click", function () {
                    api("EditServicesUpdateSo", { bookingId: pageData.bookingId, soId: id, serviceTypeId: +select.val() || 0, timeStart: $("#so-start").val(), timeEnd: $("#so-end").val(),
                        estimatedCount: +$("#so-count").val() || 0, changeCounter: so.ChangeCounter }, reload);
                });
            });
            return false;
        }
        function editSod(id) {
            api("EditServicesSodData", { sodId: id }, function (r) {
                var sod = r.sod[0], items = $("#sod-items").empty();
                $("#sod-resource").text(sod.ResourceDescription); $("#sod-quantity").val(sod.Quantity); $("#sod-instructions").val(sod.SpecialInstructions);
                r.resourceItems.forEach(function (i) { items.append($("<label/>").text(" " + i.Description).prepend($("<input type='checkbox'/>").val(i.Id).prop("checked", i.ServiceOrderDetailId > 0))); });
                $("#sod-form").show().find("#sod-save").off("click").on("click", function () {
                    api("EditServicesUpdateSod", { bookingId: pageData.bookingId, sodId: id, quantity: +$("#sod-quantity").val(), specialInstructions: $("#sod-instructions").val(),
                        changeCounter: sod.ChangeCounter, resourceItemIds: items.find(":checked").map(function () { return +this.value; }).get() }, reload);
                });
            });
            return false;
        }
        function cancelSo(id) { if (confirm("<%= Resources.Messages.AddServicesConfirmCancel %>")) api("EditServicesCancelSo", { bookingId: pageData.bookingId, soId: id }, reload); return false; }
        function cancelSod(id) { if (confirm("<%= Resources.Messages.AddServicesConfirmCancel %>")) api("EditServicesCancelSod", { bookingId: pageData.bookingId, sodId: id }, reload); return false; }
        // New lines for a service order: its category's resources with an amount, a note, or an attendee.
        function addItem(id) {
            var so = serviceOrder(id), c = category(so) || { CategoryGroups: [] }, table = $("#add-resources").empty();
            c.CategoryGroups.forEach(function (g) { g.Resources.forEach(function (r) {
                table.append($("<tr/>").append($("<td/>").text(r.ResourceDescription), $("<td/>").append($("<input type='number' class='add-quantity'/>").attr("data-resource", r.ResourceId))));
            }); });
            $("#add-note").toggle(so.CategoryTypeCode == 2); $("#add-attendee").toggle(so.CategoryTypeCode == 1);
            $("#add-form legend").text(so.Category); adding = so;
            $("#add-form").show().find("#add-save").off("click").on("click", function () {
                if (so.CategoryTypeCode == 1) {
                    var a = $("#add-attendee input[type=text]").map(function () { return this.value; }).get();
                    api("AddServicesAddAttendee", { bookingId: pageData.bookingId, categoryId: so.CategoryId, name: a[0], company: a[1], email: a[2], phone: a[3], notes: a[4],
                        visitor: $("#add-attendee input[type=checkbox]").prop("checked") }, reload);
                    return;
                }
                var sods = so.CategoryTypeCode == 2 ? [{ ResourceId: 0, Quantity: 0, SpecialInstructions: $("#<%= NoteEntry.NotesBoxClientId %>").val() }]
                    : table.find(".add-quantity").filter(function () { return this.value !== ""; }).map(function () { return { ResourceId: +$(this).attr("data-resource"), Quantity: +this.value }; }).get();
                api("EditServicesAddItems", { bookingId: pageData.bookingId, soId: id, sods: JSON.stringify(sods), category: JSON.stringify(c) }, reload);
            });
            return false;
        }
        // The attendees of the category being added to, copied to the reservation's other bookings chosen.
        var adding = null;
        function applyToOtherBookings() {
            api("AddServicesAttendeeBookings", { categoryId: adding.CategoryId, bookingId: pageData.bookingId }, function (r) {
                var list = $("#attendee-booking-list").empty();
                r.forEach(function (b) { list.append($("<label/>").text(" " + moment(b.TimeEventStart).format("L LT") + " " + b.Location).prepend($("<input type='checkbox'/>").val(b.BookingId))); });
                $("#attendee-bookings").show();
            });
            return false;
        }
        $("#copy-attendees").on("click", function () {
            api("AddServicesCopyAttendees", { categoryId: adding.CategoryId, bookingId: pageData.bookingId,
                bookingIds: $("#attendee-booking-list :checked").map(function () { return +this.value; }).get() }, reload);
        });
        function suppressSubmitOnReturn(e) { return (e.keyCode || e.which) != 13; }
        function questions(id) {
            api("ServiceQuestions", { serviceOrderId: id }, function (r) {
                var dl = $("#service-questions").empty();
                r.answers.forEach(function (a) { dl.append($("<dt/>").text(a.Prompt), $("<dd/>").text(a.FieldValue)); });
            });
            return false;
        }
        if (pageData.returnUrl) $("#return-link").attr("href", pageData.returnUrl).text(pageData.reservationName);
    </script>
</asp:Content>
