<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.EditReservation" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Import Namespace="Obbevo.Ems.Configuration" %>
<script runat="server">
    // The page's client callback: save, a group's contacts, the answers.
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "editReservationDone", "context");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSEditReservation" runat="server" LookupKey="VEMSEditReservation" />
    <div id="edit-reservation">
        <p><a id="summaryLink" data-bind="attr: { href: vm.ReservationSummaryUrl }"><%= Resources.ScreenText.ReservationSummary %></a></p>
        <h1><%= Resources.ScreenText.EditReservation %></h1>
        <p id="editMessage" data-bind="visible: message, text: message, css: success() ? 'alert alert-success' : 'alert alert-danger'"></p>
        <div class="form-group"><label for="eventName"><%= Resources.ScreenText.EventName %></label><input id="eventName" class="form-control" data-bind="value: d.EventName" /></div>
        <div class="form-group"><label for="eventType"><%= string.Format(Resources.ScreenText.EventType, EmsParameters.EventsTitleSingular) %></label>
            <select id="eventType" class="form-control" data-bind="options: rules.EventTypes, optionsText: 'Description', optionsValue: 'Id', value: d.EventTypeId"></select></div>
        <div class="form-group"><label for="group"><%= EmsParameters.GroupTitleSingular %></label>
            <select id="group" class="form-control" data-bind="options: groups, optionsText: 'GroupName', optionsValue: 'GroupId', value: d.GroupId, event: { change: groupChanged }"></select></div>
        <fieldset>
            <legend><%= EmsParameters.FirstContactTitle %></legend>
            <select id="contact" class="form-control" data-bind="options: contacts, optionsText: 'Name', optionsValue: 'Id', value: d.FirstContactId, event: { change: function () { contactChanged(contacts(), 'First', 'FirstPhoneOne', 'FirstPhoneTwo', 'FirstEmail'); } }"></select>
            <input id="contactName" class="form-control" data-bind="value: d.FirstContactName, visible: d.FirstContactId() == 0" />
            <label><span data-bind="text: d.FirstPhoneOneLabel"></span> <input id="contactPhone" class="form-control" data-bind="value: d.FirstPhoneOne" /></label>
            <label><span data-bind="text: d.FirstPhoneTwoLabel"></span> <input id="contactFax" class="form-control" data-bind="value: d.FirstPhoneTwo" /></label>
            <label><%= Resources.ScreenText.Email %> <input id="contactEmail" class="form-control" data-bind="value: d.FirstEmail" /></label>
        </fieldset>
        <fieldset>
            <legend><%= EmsParameters.AlternateContactTitle %></legend>
            <select id="altContact" class="form-control" data-bind="options: altContacts, optionsText: 'Name', optionsValue: 'Id', value: d.SecondContactId, event: { change: function () { contactChanged(altContacts(), 'Second', 'SecondContactPhoneOne', 'SecondContactPhoneTwo', 'SecondContactEmail'); } }"></select>
            <input id="altContactName" class="form-control" data-bind="value: d.SecondContactName, visible: d.SecondContactId() == 0" />
            <label><span data-bind="text: d.SecondPhoneOneLabel"></span> <input id="altContactPhone" class="form-control" data-bind="value: d.SecondContactPhoneOne" /></label>
            <label><span data-bind="text: d.SecondPhoneTwoLabel"></span> <input id="altContactFax" class="form-control" data-bind="value: d.SecondContactPhoneTwo" /></label>
            <label><%= Resources.ScreenText.Email %> <input id="altContactEmail" class="form-control" data-bind="value: d.SecondContactEmail" /></label>
        </fieldset>
        <div class="form-group" data-bind="visible: vm.ShowBillingReferences"><label for="billingReference"><%= EmsParameters.BillingReferenceTitleSingular %></label><input id="billingReference" class="form-control" data-bind="value: d.BillingReference" /></div>
        <div class="form-group" data-bind="visible: vm.ShowPONumber"><label for="poNumber"><%= EmsParameters.PONumberTitle %></label><input id="poNumber" class="form-control" data-bind="value: d.PoNumber" /></div>
        <% if (ShowComment) { %><div class="form-group"><label for="comment"><%= CommentLabel %></label><textarea id="comment" class="form-control" data-bind="value: d.Comment"></textarea></div><% } %>
        <button type="button" id="saveReservation" class="btn btn-primary" data-bind="click: save"><%= Resources.ScreenText.UpdateReservation %></button>

        <div data-bind="visible: udfs().length">
            <h2><%= Resources.ScreenText.EditUdfs %></h2>
            <div data-bind="foreach: udfs">
                <div class="form-group"><label data-bind="text: Prompt, attr: { for: 'udf' + Id }"></label>
                    <!-- ko if: FieldType == 4 --><select class="form-control" data-bind="attr: { id: 'udf' + Id }, options: Items, optionsText: 'ItemDescription', optionsValue: 'ItemDescription', value: Answer"></select><!-- /ko -->
                    <!-- ko if: FieldType != 4 --><input class="form-control" data-bind="attr: { id: 'udf' + Id }, value: Answer" /><!-- /ko -->
                </div>
            </div>
            <button type="button" id="saveAnswers" class="btn btn-default" data-bind="click: saveAnswers"><%= Resources.ScreenText.Save %></button>
        </div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        (function () {
            var vm = <%= ReservationVM ?? "null" %>;
            if (!vm) return;
            // The details come HTML-encoded (they are written into the page): shown and sent decoded.
            function decode(s) { var t = document.createElement("textarea"); t.innerHTML = s == null ? "" : s; return t.value; }
            var d = {};
            for (var k in vm.Details) d[k] = ko.observable(typeof vm.Details[k] === "string" ? decode(vm.Details[k]) : vm.Details[k]);
            function withCurrent(list, id, name) {
                if (!list.some(function (c) { return c.Id == id; })) list.push({ Id: id, Name: name });
                return list;
            }
            var page = {
                vm: vm, d: d, rules: <%= TemplateRules ?? "null" %>, groups: <%= AvailableGroups %>,
                contacts: ko.observableArray(withCurrent(<%= AvailableContacts %>, d.FirstContactId(), d.FirstContactName())),
                altContacts: ko.observableArray(withCurrent(<%= AltContacts %>, d.SecondContactId(), d.SecondContactName())),
                udfs: ko.observableArray((<%= UserDefinedFields %>).map(function (u) { u.Answer = ko.observable(u.FieldValue); return u; })),
                message: ko.observable(""), success: ko.observable(false)
            };
            // A contact chosen fills its name, phones and e-mail.
            page.contactChanged = function (list, prefix, phone, fax, email) {
                var c = list.filter(function (c) { return c.Id == d[prefix == "First" ? "FirstContactId" : "SecondContactId"](); })[0];
                if (!c || c.Id == 0) return;
                d[prefix == "First" ? "FirstContactName" : "SecondContactName"](c.Id > 0 ? c.Name : "");
                d[phone](c.PhoneOne || ""); d[fax](c.PhoneTwo || ""); d[email](c.Email || "");
            };
            page.groupChanged = function () { send({ router: "getContacts", groupId: d.GroupId() }, "contacts"); };
            page.save = function () {
                var details = ko.toJS(d);
                details.BillingReferenceShowing = vm.ShowBillingReferences;
                details.PONumberShowing = vm.ShowPONumber;
                send({ router: "save", details: JSON.stringify(details) }, "save");
            };
            page.saveAnswers = function () {
                send({ router: "updateUdfs", answers: JSON.stringify(page.udfs().map(function (u) { return { Id: u.Id, Answer: u.Answer() || "" }; })) }, "answers");
            };
            function send(values, context) {
                values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
                var arg = JSON.stringify(values);
                <%= CallbackReference %>;
            }
            window.editReservationDone = function (result, context) {
                var r = eval("(" + result + ")");
                if (r && r.success === "0") { page.success(false); page.message(r.msg); return; }
                if (context == "contacts") {
                    page.contacts(r.Contacts); page.altContacts(r.AlternateContacts);
                    var first = r.Contacts.filter(function (c) { return c.IsDefault; })[0] || r.Contacts[0];
                    d.FirstContactId(first ? first.Id : 0); page.contactChanged(r.Contacts, "First", "FirstPhoneOne", "FirstPhoneTwo", "FirstEmail");
                    d.SecondContactId(-1);
                    d.BillingReference(r.BillingRef || ""); d.PoNumber(r.PONum || "");
                } else if (context == "answers") {
                    page.udfs().forEach(function (u) { var a = r.filter(function (a) { return a.UDFTypeID == u.Id; })[0]; u.Answer(a ? a.FieldValue : ""); });
                    page.success(true); page.message("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.Saved) %>");
                } else {
                    page.success(true); page.message(r.msg);
                    setTimeout(function () { location.href = vm.ReservationSummaryUrl; }, 1500);
                }
            };
            ko.applyBindings(page, document.getElementById("edit-reservation"));
        })();
    </script>
</asp:Content>
