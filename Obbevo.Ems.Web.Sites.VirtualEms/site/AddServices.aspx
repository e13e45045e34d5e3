<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.AddServices" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSCategoryGroupsHelp" runat="server" LookupKey="VEMSCategoryGroupsHelp" />
    <div id="add-services">
        <p><a data-bind="attr: { href: breadcrumbLink }, text: eventName"></a></p>
        <h1><%= Resources.ScreenText.AddServices %></h1>
        <div id="add-services-messages" class="alert alert-danger" data-bind="visible: messages().length"><ul data-bind="foreach: messages"><li data-bind="text: $data"></li></ul></div>
        <div data-bind="visible: pageMode() != 2">
            <h2><%= Resources.ScreenText.SelectServices %></h2>
            <div data-bind="foreach: categories">
                <fieldset class="category" data-bind="attr: { id: 'category-' + c.CategoryId }">
                    <legend data-bind="text: c.CategoryDescription"></legend>
                    <div class="form-inline" data-bind="if: c.AvailableService">
                        <label><%= Resources.ScreenText.ServiceType %> <select class="service-type" data-bind="options: c.CategoryServices, optionsText: 'Description', optionsValue: 'Id', value: serviceType"></select></label>
                        <label><%= Resources.ScreenText.ServiceStart %> <input type="time" class="service-start" data-bind="value: start" /></label>
                        <label><%= Resources.ScreenText.ServiceEnd %> <input type="time" class="service-end" data-bind="value: end" /></label>
                        <label><%= Resources.ScreenText.NumberOfAttendees %> <input type="number" class="estimated-count" data-bind="value: count" /></label>
                    </div>
                    <div data-bind="foreach: c.CategoryGroups">
                        <h4 data-bind="text: GroupDescription"></h4>
                        <table class="table resources">
                            <tbody data-bind="foreach: Resources">
                                <tr data-bind="attr: { 'data-resource': ResourceId }">
                                    <td><a href="#" data-bind="text: ResourceDescription, click: $root.resourceDetails"></a>
                                        <small data-bind="visible: MinQuantity > 1, text: '<%= Resources.ScreenText.MinimumQty %> ' + MinQuantity"></small></td>
                                    <td data-bind="visible: $parents[1].c.ShowPricing, text: ResourcePrice"></td>
                                    <td><label><%= Resources.ScreenText.Quantity %> <input type="number" class="quantity" data-bind="value: quantity" /></label></td>
                                    <td><label><%= Resources.ScreenText.SpecialInstructions %> <input type="text" class="instructions" data-bind="value: instructions" /></label></td>
                                    <td data-bind="foreach: ResourceGroups"><span data-bind="text: Description"></span>:
                                        <!-- ko foreach: ResourceGroupItems --><label><input type="checkbox" class="resource-item" data-bind="checkedValue: ResourceItemId, checked: $parents[1].items" /> <span data-bind="text: Description"></span></label><!-- /ko --></td>
                                </tr>
                            </tbody>
                        </table>
                    </div>
                    <div data-bind="if: c.ResourceCategoryTypeCode == 'NOT'"><label><%= Resources.ScreenText.Notes %> <textarea class="note form-control" data-bind="value: note"></textarea></label></div>
                    <div class="attendees" data-bind="if: c.ResourceCategoryTypeCode == 'ATT'">
                        <ul data-bind="foreach: attendees"><li data-bind="text: AttendeeName + ' ' + (CompanyName || '') + ' ' + (EmailAddress || '')"></li></ul>
                        <div class="form-inline" data-bind="with: attendee">
                            <input type="text" class="attendee-name" placeholder="<%= Obbevo.Ems.Configuration.EmsParameters.AttendeeNameLabel %>" data-bind="value: AttendeeName" />
                            <input type="text" class="attendee-company" placeholder="<%= Obbevo.Ems.Configuration.EmsParameters.AttendeeCompanyLabel %>" data-bind="value: CompanyName" />
                            <input type="text" class="attendee-email" placeholder="<%= Obbevo.Ems.Configuration.EmsParameters.AttendeeEmailLabel %>" data-bind="value: EmailAddress" />
                            <input type="text" class="attendee-phone" placeholder="<%= Obbevo.Ems.Configuration.EmsParameters.AttendeePhoneLabel %>" data-bind="value: Phone" />
                            <input type="text" class="attendee-notes" placeholder="<%= Obbevo.Ems.Configuration.EmsParameters.AttendeeNotesLabel %>" data-bind="value: Notes" />
                            <label><input type="checkbox" class="attendee-visitor" data-bind="checked: ExternalAttendee" /> <%= Obbevo.Ems.Configuration.EmsParameters.AttendeeVisitorLabel %></label>
                        </div>
                        <button type="button" class="btn btn-default add-attendee" data-bind="click: addAttendee"><%= Resources.ScreenText.AddCategoryAttendee %></button>
                    </div>
                    <div data-bind="foreach: questions">
                        <label class="question"><span data-bind="text: q.Prompt"></span> <input type="text" data-bind="value: answer" /></label>
                    </div>
                    <p data-bind="if: c.ShowPricing"><button type="button" class="btn btn-link price" data-bind="click: $root.price"><%= Resources.ScreenText.ServicesSubtotal %></button> <span class="price-value" data-bind="text: price"></span></p>
                </fieldset>
            </div>
            <h2><%= Resources.ScreenText.Bookings %></h2>
            <table class="table" id="add-services-bookings">
                <tbody data-bind="foreach: bookingList">
                    <tr><td><input type="checkbox" class="booking" data-bind="checkedValue: Id, checked: $root.selectedBookingIds" /></td>
                        <td data-bind="text: moment(EventStart).format('L LT') + ' - ' + moment(EventEnd).format('LT')"></td>
                        <td data-bind="text: Location"></td><td data-bind="text: Status"></td>
                        <td><a href="#" class="booking-services" data-bind="click: $root.showBooking"><%= Resources.ScreenText.ExistingServices %></a></td></tr>
                </tbody>
            </table>
            <div class="form-inline">
                <label><%= Resources.ScreenText.BillingReference %> <input type="text" id="billing-reference" data-bind="value: billingReference" /></label>
                <label><%= Resources.ScreenText.PONumber %> <input type="text" id="po-number" data-bind="value: poNumber" /></label>
            </div>
            <button type="button" id="save-services" class="btn btn-primary" data-bind="click: save"><%= Resources.ScreenText.AddServices %></button>
        </div>
        <div id="add-services-results" data-bind="visible: pageMode() == 2">
            <table class="table"><tbody data-bind="foreach: bookingList">
                <tr data-bind="visible: Changed"><td data-bind="text: moment(EventStart).format('L LT')"></td><td data-bind="text: Location"></td><td class="result" data-bind="text: Results"></td>
                    <td><a href="#" class="booking-services" data-bind="click: $root.showBooking"><%= Resources.ScreenText.ExistingServices %></a></td></tr>
            </tbody></table>
            <a data-bind="attr: { href: breadcrumbLink }, text: eventName"></a>
        </div>
        <div id="booking-services" data-bind="with: booking">
            <h2><%= Resources.ScreenText.ExistingServices %> <a class="edit-services" data-bind="attr: { href: editServicesUrl }"><%= Resources.ScreenText.ManageServices %></a></h2>
            <div data-bind="foreach: serviceOrders">
                <div class="service-order" data-bind="attr: { 'data-so': Id }">
                    <h4 data-bind="text: Category + (ServiceType ? ' (' + ServiceType + ')' : '')"></h4>
                    <a href="#" class="questions" data-bind="visible: HasUdfs, click: $root.questions"><%= Resources.ScreenText.ViewServices %></a>
                    <ul data-bind="foreach: ServiceOrderDetails">
                        <li><span class="line" data-bind="text: ResourceDescription + (Quantity ? ' x ' + Quantity : '') + ' ' + (SpecialInstructions || '') + ' ' + (CompanyName || '') + ' ' + (EmailAddress || '')"></span>
                            <a href="#" class="edit-attendee" data-bind="visible: $parent.CategoryTypeCode == 1 && $parent.EditAllowed, click: $root.editAttendee"><%= Resources.ScreenText.Edit %></a>
                            <a href="#" class="change-order" data-bind="visible: $parent.ExternalService && $parent.EditAllowed, click: $root.changeOrder"><%= Resources.ScreenText.Edit %></a></li>
                    </ul>
                    <a href="#" class="copy-attendees" data-bind="visible: CategoryTypeCode == 1 && EditAllowed, click: $root.attendeeBookings"><%= Resources.ScreenText.ApplyToAdditionalBookings %></a>
                </div>
            </div>
            <div data-bind="foreach: availableCategories"><button type="button" class="btn btn-default external-order" data-bind="visible: ExternalService && !PastCutOff, text: CategoryDescription, click: $root.order"></button></div>
            <div id="attendee-edit" class="form-inline" data-bind="with: $root.editing">
                <input type="text" class="attendee-name" data-bind="value: AttendeeName" /> <input type="text" class="attendee-company" data-bind="value: CompanyName" />
                <input type="text" class="attendee-email" data-bind="value: EmailAddress" /> <input type="text" class="attendee-phone" data-bind="value: Phone" />
                <input type="text" class="attendee-notes" data-bind="value: Notes" /> <input type="checkbox" class="attendee-visitor" data-bind="checked: ExternalAttendee" />
                <button type="button" class="btn btn-default save-attendee" data-bind="click: $root.saveAttendee"><%= Resources.ScreenText.SaveAttendees %></button>
            </div>
            <div id="attendee-bookings" data-bind="with: $root.copying">
                <!-- ko foreach: bookings --><label><input type="checkbox" class="copy-booking" data-bind="checkedValue: BookingId, checked: $parent.chosen" /> <span data-bind="text: moment(TimeEventStart).format('L LT') + ' ' + Location"></span></label><!-- /ko -->
                <button type="button" class="btn btn-default copy" data-bind="click: $root.copyAttendees"><%= Resources.ScreenText.ApplyToAdditionalBookings %></button>
            </div>
            <dl id="service-questions" data-bind="foreach: $root.answers"><dt data-bind="text: Prompt"></dt><dd data-bind="text: FieldValue"></dd></dl>
        </div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The page model (AddServicesModel): the services chosen are sent as its service orders, one per category, to
        // ServerApi.AddServicesSave; a booking's services are shown and changed through the other ServerApi methods.
        (function (m) {
            if (!m.services) return;
            function api(method, data, done) {
                $.ajax({ url: "ServerApi.asmx/" + method, type: "POST", contentType: "application/json; charset=utf-8", data: JSON.stringify(data), dataType: "json" })
                    .done(function (r) { var a = JSON.parse(r.d); vm.messages(a.messages || []); done(a); })
                    .fail(function (x) { vm.messages([x.statusText]); });
            }
            function time(t) { return t ? moment(t).format("HH:mm") : ""; }
            function at(t) { return moment(m.defaultStartTime).format("YYYY-MM-DD") + "T" + t + ":00"; }
            function attendee() { return { AttendeeName: "", CompanyName: "", EmailAddress: "", Phone: "", Notes: "", ExternalAttendee: false }; }
            var vm = {
                eventName: m.eventName, breadcrumbLink: m.breadcrumbLink, pageMode: ko.observable(m.pageMode), messages: ko.observableArray(),
                bookingList: ko.observableArray(m.bookingList), selectedBookingIds: ko.observableArray(m.bookingList.map(function (b) { return b.Id; })),
                billingReference: ko.observable(m.billingReference), poNumber: ko.observable(m.poNumber),
                booking: ko.observable(null), editing: ko.observable(null), copying: ko.observable(null), answers: ko.observableArray(),
                categories: m.services.AvailableCategories.map(function (c) {
                    c.CategoryGroups.forEach(function (g) { g.Resources.forEach(function (r) { r.quantity = ko.observable(""); r.instructions = ko.observable(""); r.items = ko.observableArray(); }); });
                    var k = {
                        c: c, serviceType: ko.observable(c.DefaultServeTypeId), start: ko.observable(time(m.defaultStartTime)), end: ko.observable(time(m.defaultEndTime)),
                        count: ko.observable(c.ServiceEstimatedCount), note: ko.observable(""), attendees: ko.observableArray(), attendee: ko.observable(attendee()), price: ko.observable(""),
                        questions: c.UserDefinedFields.map(function (q) { return { q: q, answer: ko.observable(q.Answer || "") }; })
                    };
                    k.addAttendee = function () { var a = ko.toJS(k.attendee()); if (a.AttendeeName) { k.attendees.push(a); k.attendee(attendee()); } };
                    return k;
                })
            };
            // The category's service order: its lines (resources with an amount, its note, its attendees), times, type, count, answers.
            function serviceOrder(k) {
                var c = k.c, so = { CategoryId: c.CategoryId, CategoryTypeCode: c.ResourceCategoryTypeCode, ServiceTypeId: +k.serviceType() || 0, EstimatedCount: +k.count() || 0,
                    ServiceOrderDetails: [], Udfs: k.questions.filter(function (u) { return u.answer(); }).map(function (u) { return { Id: u.q.Id, Answer: u.answer() }; }) };
                if (c.AvailableService) { so.TimeStart = at(k.start()); so.TimeEnd = at(k.end()); }
                if (c.ResourceCategoryTypeCode == "NOT" && k.note()) so.ServiceOrderDetails.push({ ResourceId: 0, Quantity: 0, SpecialInstructions: k.note() });
                if (c.ResourceCategoryTypeCode == "ATT") so.ServiceOrderDetails = k.attendees();
                c.CategoryGroups.forEach(function (g) { g.Resources.forEach(function (r) {
                    if (r.quantity() !== "") so.ServiceOrderDetails.push({ ResourceId: r.ResourceId, Quantity: +r.quantity(), SpecialInstructions: r.instructions(), ResourceItems: r.items() });
                }); });
                return so;
            }
            vm.save = function () {
                var sos = vm.categories.map(serviceOrder).filter(function (so) { return so.ServiceOrderDetails.length; });
                var model = $.extend({}, m, { serviceOrders: sos, selectedBookingIds: vm.selectedBookingIds(), billingReference: vm.billingReference(), poNumber: vm.poNumber() });
                api("AddServicesSave", { model: JSON.stringify(model) }, function (r) {
                    if (r.bookingList) { vm.bookingList(r.bookingList); vm.pageMode(r.pageMode); }
                });
            };
            vm.price = function (k) { api("ServicesPrice", { serviceOrder: JSON.stringify(serviceOrder(k)), processTemplateId: m.processTemplateId }, function (r) { k.price(r.price); }); };
            vm.resourceDetails = function (r) {
                window.open("ResourceDetails.aspx?ResourceId=" + r.ResourceId + "&ShowPricing=" + (vm.categories.some(function (k) { return k.c.CategoryId == r.CategoryId && k.c.ShowPricing; }) ? 1 : 0), "resourceDetails", "width=600,height=500");
            };
            function showBooking(r) { vm.booking(r); vm.editing(null); vm.copying(null); }
            vm.showBooking = function (b) { api("AddServicesBookingServices", { bookingId: b.Id }, showBooking); };
            // A line's stored row (EditSodData: its change counter, attendee fields, order id).
            function line(sod, done) { api("EditServicesSodData", { sodId: sod.Id }, function (r) { done(r.sod[0]); }); }
            vm.editAttendee = function (sod) { line(sod, vm.editing); };
            vm.saveAttendee = function (a) {
                api("AddServicesUpdateAttendee", { bookingId: vm.booking().bookingId, sodId: a.ServiceOrderDetailId, changeCounter: a.ChangeCounter, name: a.AttendeeName, email: a.EmailAddress,
                    company: a.CompanyName, phone: a.Phone, notes: a.Notes, visitor: a.ExternalAttendee }, showBooking);
            };
            vm.attendeeBookings = function (so) {
                api("AddServicesAttendeeBookings", { categoryId: so.CategoryId, bookingId: vm.booking().bookingId }, function (r) { vm.copying({ categoryId: so.CategoryId, bookings: r, chosen: ko.observableArray() }); });
            };
            vm.copyAttendees = function (c) { api("AddServicesCopyAttendees", { categoryId: c.categoryId, bookingId: vm.booking().bookingId, bookingIds: c.chosen() }, showBooking); };
            vm.questions = function (so) { api("ServiceQuestions", { serviceOrderId: so.Id }, function (r) { vm.answers(r.answers); }); };
            // An outside ordering service: a new order posts its form there; an order placed is changed at the address it gives.
            function external(categoryId, sodId, orderId) {
                api("ExternalServiceOrder", { reservationId: m.reservationId, processTemplateId: m.processTemplateId, bookingId: vm.booking().bookingId, categoryId: categoryId, sodId: sodId, orderId: orderId }, function (r) {
                    if (r.url) { window.location = r.url; return; }
                    if (!r.action) return;
                    var form = $("<form method='post'></form>").attr("action", r.action).html(r.fields).appendTo(document.body);
                    form[0].submit();
                });
            }
            vm.order = function (c) { external(c.CategoryId, 0, null); };
            vm.changeOrder = function (sod) { line(sod, function (d) { external(d.CategoryId, d.ServiceOrderDetailId, d.ExternalReference); }); };
            ko.applyBindings(vm, document.getElementById("add-services"));
        })(<%= jsonViewModel %>);
    </script>
</asp:Content>
