<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ClassicRequestForm" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="dx" Namespace="DevExpress.Web" Assembly="DevExpress.Web" %>
<%@ Import Namespace="Obbevo.Ems.Configuration" %>
<script runat="server">
    // The captcha shows where the page's data asks for it (guests).
    protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); CaptchaCtl.Visible = IsCaptchaVisible(WebUser.UserId); }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><%= Resources.PageTitles.ClassicRequestForm %></h1>
    <obbevo:WebText ID="CoreHelpText" runat="server" LookupKey="VemsClassicRequestHelp" AllowEmpty="true" />
    <div id="classic-request" class="row">
        <div class="col-md-6">
            <div class="form-group"><label for="crDate"><%= Resources.ScreenText.Date %></label><input type="date" id="crDate" class="form-control" /></div>
            <div class="form-group"><label for="crStart"><%= Resources.ScreenText.StartTime %></label><input type="time" id="crStart" class="form-control" /></div>
            <div class="form-group"><label for="crEnd"><%= Resources.ScreenText.EndTime %></label><input type="time" id="crEnd" class="form-control" /></div>
            <div class="form-group"><label for="crTimezone"><%= Resources.ScreenText.TimeZone %></label><select id="crTimezone" class="form-control"></select></div>
            <div class="form-group"><label for="crEventName"><%= Resources.ScreenText.EventName %></label><input type="text" id="crEventName" class="form-control" /></div>
            <div class="form-group"><label for="crEventType"><%= string.Format(Resources.ScreenText.EventType, EmsParameters.EventsTitleSingular) %></label><select id="crEventType" class="form-control"></select></div>
            <div class="form-group" id="crAttendanceGroup"><label for="crAttendance"><%= Resources.ScreenText.Attendance %></label><input type="number" id="crAttendance" min="0" class="form-control" /></div>
            <div class="form-group"><label for="crArea"><%= EmsParameters.AreaTitleSingular %></label><select id="crArea" class="form-control"></select></div>
            <div class="form-group"><label for="crBuilding"><%= EmsParameters.BuildingTitleSingular %></label><select id="crBuilding" class="form-control"></select></div>
            <div class="form-group"><label for="crSetupType"><%= Resources.ScreenText.SetupType %></label><select id="crSetupType" class="form-control"></select></div>
            <div id="crAvailabilityGroup">
                <button type="button" id="crCheckAvailability" class="btn btn-default"><%= Resources.ScreenText.CheckAvailability %></button>
                <p id="crAvailabilityMessage"></p>
                <div id="crRooms"></div>
            </div>
        </div>
        <div class="col-md-6">
            <div class="form-group"><label for="crGroupName"><%= Resources.ScreenText.GroupName %></label><input type="text" id="crGroupName" class="form-control" /></div>
            <div class="form-group"><label for="crContactName"><%= string.Format(Resources.ScreenText.ContactName, EmsParameters.FirstContactTitle) %></label><input type="text" id="crContactName" class="form-control" /></div>
            <div class="form-group"><label for="crPhone"><%= Resources.ScreenText.ContactPhone %></label><input type="text" id="crPhone" class="form-control" /></div>
            <div class="form-group"><label for="crFax"><%= Resources.ScreenText.ContactFax %></label><input type="text" id="crFax" class="form-control" /></div>
            <div class="form-group"><label for="crEmail"><%= Resources.ScreenText.ContactEmail %></label><input type="text" id="crEmail" class="form-control" /></div>
            <h3 id="crServicesTitle"><%= Resources.ScreenText.Services %></h3>
            <div id="crServices"></div>
            <h3 id="crQuestionsTitle"><%= Resources.ScreenText.AdditionalInformation %></h3>
            <div id="crQuestions"></div>
            <div id="crTermsGroup">
                <h3><%= Resources.ScreenText.TermsAndConditions %></h3>
                <div id="crTerms"></div>
                <label><input type="checkbox" id="crTermsAccepted" /> <%= Resources.ScreenText.AgreeToTandC %></label>
            </div>
            <div id="crCaptcha"><dx:ASPxCaptcha ID="CaptchaCtl" runat="server" CssClass="form-group" /></div>
        </div>
    </div>
    <div id="crMessage" class="alert alert-danger" style="display:none"></div>
    <button type="button" id="crSubmit" class="btn btn-primary"><%= Resources.ScreenText.Submit %></button>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.classicRequest = <%= PageData ?? "null" %>;
        vems.userDefinedFields = <%= UserDefinedFields ?? "[]" %>;
        vems.templateRules = <%= TemplateRules ?? "null" %>;
        (function (data, udfs, rules) {
            if (!data) return;
            var noPreference = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.NoPreference) %>";
            var services = JSON.parse(data.ServiceJson || "[]").AvailableCategories || [];
            function el(id) { return document.getElementById(id); }
            // The page's texts come HTML-encoded (EncodeText) or as the administrator's HTML.
            function h(s) { return s == null ? "" : s; }
            function time(minutes) { var m = parseInt(minutes, 10) || 0; return ("0" + Math.floor(m / 60)).slice(-2) + ":" + ("0" + m % 60).slice(-2); }
            function fill(id, items, value, text, selected, withNoPreference) {
                el(id).innerHTML = (withNoPreference ? "<option value=\"-1\">" + h(noPreference) + "</option>" : "") + items.map(function (i) {
                    return "<option value=\"" + h(i[value]) + "\">" + h(i[text]) + "</option>";
                }).join("");
                if (selected != null && $("#" + id + " option[value='" + selected + "']").length) el(id).value = selected;
            }
            function serverApi(method, args, done) {
                $.ajax({ url: "ServerApi.asmx/" + method, type: "POST", contentType: "application/json; charset=utf-8", dataType: "json", data: JSON.stringify(args) })
                    .done(function (r) { done(JSON.parse(r.d)); })
                    .fail(function (x) { message(x.responseText); });
            }
            function message(text) { $("#crMessage").text(text || "").toggle(!!text); }

            // The form's choices and defaults.
            el("crDate").min = data.MinDate;
            el("crStart").value = time(data.DefaultStart);
            el("crEnd").value = time(data.DefaultEnd);
            fill("crTimezone", data.TimezoneList, "TimeZoneId", "TimeZone", data.DefaultTimezone);
            el("crEventName").value = data.EventName || "";
            el("crEventName").maxLength = data.MaxEventNameLength;
            fill("crEventType", data.EventTypeList, "EventTypeId", "Description", data.DefaultEventType);
            el("crAttendance").value = data.Attendance;
            $("#crAttendanceGroup").toggle(!!data.ShowAttendance);
            fill("crArea", data.AreaList, "AreaId", "Description", null, true);
            fill("crBuilding", data.BuildingListHtml, "Id", "Description", data.DefaultFacilityId, true);
            fill("crSetupType", data.SetupTypeList, "Value", "Name", data.DefaultSetupType, true);
            $("#crAvailabilityGroup").toggle(!!data.ShowAvailability);
            $("#crTermsGroup").toggle(!!data.TermsAndConditions);
            el("crTerms").innerHTML = data.TermsAndConditions || "";
            $("#crCaptcha").toggle(!!data.CaptchaVisible);
            // With anchored times the end keeps its distance from the start.
            $("#crStart").on("change", function () {
                if (!data.AnchorTimes || !this.value) return;
                var p = this.value.split(":");
                el("crEnd").value = time(parseInt(p[0], 10) * 60 + parseInt(p[1], 10) + data.SelectIncrement);
            });
            $("#crArea").on("change", function () {
                serverApi("ClassicRequestAreaChange", { templateId: rules.Id, areaId: +this.value }, function (r) {
                    if (r.Message) return message(r.Message);
                    fill("crBuilding", r.Buildings, "Id", "Description", null, true);
                });
            });

            // Services: a quantity for each resource of the template's categories, a service type where the category has them.
            $("#crServicesTitle").toggle(services.length > 0);
            el("crServices").innerHTML = services.map(function (c) {
                var types = c.CategoryServices.length ? "<select class=\"form-control cr-service-type\" data-category=\"" + c.CategoryId + "\">" + c.CategoryServices.map(function (s) {
                    return "<option value=\"" + s.Id + "\">" + h(s.Description) + "</option>";
                }).join("") + "</select>" : "";
                return "<h4>" + h(c.CategoryDescription) + "</h4>" + types + c.CategoryGroups.map(function (g) {
                    return "<p><strong>" + h(g.GroupDescription) + "</strong></p>" + g.Resources.map(function (r) {
                        return "<div class=\"form-group\"><label>" + h(r.ResourceDescription) + " <input type=\"number\" min=\"0\" class=\"cr-quantity\" data-category=\"" + c.CategoryId
                            + "\" data-resource=\"" + r.ResourceId + "\" /></label></div>";
                    }).join("");
                }).join("");
            }).join("");

            // The template's questions, answered by their field type (1 text, 2 date, 3 number, 4 list).
            $("#crQuestionsTitle").toggle(udfs.length > 0);
            el("crQuestions").innerHTML = udfs.map(function (u, i) {
                var id = "crUdf" + i, input;
                if (u.FieldType === 4) {
                    input = "<select id=\"" + id + "\" class=\"form-control\"" + (u.AllowMultiSelect ? " multiple" : "") + ">" + (u.AllowMultiSelect ? "" : "<option></option>") + u.Items.map(function (item) {
                        return "<option>" + h(item.ItemDescription) + "</option>";
                    }).join("") + "</select>";
                } else if (u.FieldType === 1 && u.MultiLine) {
                    input = "<textarea id=\"" + id + "\" class=\"form-control\"></textarea>";
                } else {
                    input = "<input id=\"" + id + "\" class=\"form-control\" type=\"" + (u.FieldType === 2 ? "date" : u.FieldType === 3 ? "number" : "text") + "\" />";
                }
                return "<div class=\"form-group\"><label for=\"" + id + "\">" + h(u.Prompt) + (u.Required ? " *" : "") + "</label>" + input + "</div>";
            }).join("");
            udfs.forEach(function (u, i) { $("#crUdf" + i).val(u.AllowMultiSelect && u.Answer ? u.Answer.split(", ") : u.Answer); });

            function request() {
                var date = el("crDate").value, room = $("input[name=crRoom]:checked").val();
                return {
                    Dates: date ? [date] : [],
                    Start: (date || "0001-01-01") + "T" + (el("crStart").value || "00:00") + ":00",
                    End: (date || "0001-01-01") + "T" + (el("crEnd").value || "00:00") + ":00",
                    EventName: el("crEventName").value,
                    EventTypeId: +el("crEventType").value || 0,
                    BuildingId: +el("crBuilding").value,
                    RoomId: room ? +room : -1,
                    SetupTypeId: +el("crSetupType").value,
                    SetupCount: +el("crAttendance").value || 0,
                    GroupName: el("crGroupName").value,
                    ContactName: el("crContactName").value,
                    Phone: el("crPhone").value,
                    Fax: el("crFax").value,
                    EmailAddress: el("crEmail").value
                };
            }
            function serviceOrders() {
                return services.map(function (c) {
                    var details = $(".cr-quantity[data-category=" + c.CategoryId + "]").filter(function () { return +this.value > 0; }).map(function () {
                        return { ResourceId: +$(this).data("resource"), Quantity: +this.value };
                    }).get();
                    return { CategoryId: c.CategoryId, ServiceTypeId: +$(".cr-service-type[data-category=" + c.CategoryId + "]").val() || 0,
                        EstimatedCount: +el("crAttendance").value || 0, ServiceOrderDetails: details };
                }).filter(function (so) { return so.ServiceOrderDetails.length > 0; });
            }

            $("#crCheckAvailability").on("click", function () {
                message("");
                serverApi("ClassicRequestCheckAvailability", { templateId: rules.Id, request: JSON.stringify(request()), timezoneId: +el("crTimezone").value }, function (r) {
                    el("crAvailabilityMessage").textContent = r.Message || "";
                    el("crRooms").innerHTML = !data.ShowRooms || !r.Rooms ? "" : "<label><input type=\"radio\" name=\"crRoom\" value=\"-1\" checked /> " + h(noPreference) + "</label><br />"
                        + r.Rooms.map(function (room) {
                            return "<label><input type=\"radio\" name=\"crRoom\" value=\"" + room.Id + "\"" + (room.Available ? "" : " disabled") + " /> " + h(room.Display) + "</label><br />";
                        }).join("");
                });
            });
            $("#crSubmit").on("click", function () {
                message("");
                udfs.forEach(function (u, i) { var v = $("#crUdf" + i).val(); u.Answer = $.isArray(v) ? v.join(", ") : v; });
                var captcha = $("#crCaptcha input");
                serverApi("SaveClassicRequest", {
                    templateId: rules.Id, request: JSON.stringify(request()), udfs: JSON.stringify(udfs), serviceOrders: JSON.stringify(serviceOrders()),
                    termsAccepted: el("crTermsAccepted").checked, captchaName: captcha.attr("name") || "", captchaAnswer: captcha.val() || ""
                }, function (r) {
                    if (r.Message) return message(r.Message);
                    window.location = r.Url;
                });
            });
        })(vems.classicRequest, vems.userDefinedFields, vems.templateRules);
    </script>
</asp:Content>
