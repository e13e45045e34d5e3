<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.AccountManagement" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="dx" Namespace="DevExpress.Web" Assembly="DevExpress.Web" %>
<script runat="server">
    // The captcha where the page asks for one (IsCaptchaVisible), with its message from the string resources.
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CaptchaCtl.Visible = IsCaptchaVisible(WebUser.UserId);
        CaptchaCtl.ValidationSettings.ErrorText = Resources.Messages.EnterValidCode;
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1 id="amTitle"></h1>
    <obbevo:HelpButton ID="OnPageHelpGuest" runat="server" />
    <obbevo:HelpButton ID="OnPageHelpAuth" runat="server" />
    <asp:HiddenField ID="ChangeCounter" runat="server" />
    <div id="amMessage" class="alert alert-info" style="display:none"></div>
    <ul class="nav nav-tabs" id="amTabs">
        <li data-tab="amAccount"><a href="#"><%= Resources.ScreenText.AccountDetails %></a></li>
        <li data-tab="amDelegates"><a href="#"><%= Resources.ScreenText.Delegates %></a></li>
        <li data-tab="amPersonalization"><a href="#"><%= Resources.ScreenText.Personalization %></a></li>
        <li data-tab="amFavorites"><a href="#"><%= Resources.ScreenText.MyFavoriteRooms %></a></li>
    </ul>
    <div id="amAccount" class="am-tab">
        <p id="amInstructions"></p>
        <div class="form-group"><label for="amEmail"><%= Resources.ScreenText.EmailAddress %></label><input type="email" id="amEmail" class="form-control" autocomplete="email" /></div>
        <div class="form-group"><label for="amName"><%= Resources.ScreenText.DisplayName %></label><input type="text" id="amName" class="form-control" /></div>
        <div class="form-group"><label for="amPhone"><%= Resources.ScreenText.Phone %></label><input type="text" id="amPhone" class="form-control" /></div>
        <div class="form-group"><label for="amFax"><%= Resources.ScreenText.Fax %></label><input type="text" id="amFax" class="form-control" /></div>
        <div class="form-group"><label for="amTimeZone"><%= Resources.ScreenText.TimeZone %></label><select id="amTimeZone" class="form-control"></select></div>
        <div id="amPasswords">
            <div class="form-group"><label for="amPassword"><%= Resources.ScreenText.Password %></label><input type="password" id="amPassword" class="form-control" autocomplete="new-password" /></div>
            <div class="form-group"><label for="amConfirm"><%= Resources.ScreenText.ConfirmPassword %></label><input type="password" id="amConfirm" class="form-control" autocomplete="new-password" /></div>
        </div>
        <div class="form-group"><label for="amNote"><%= Resources.ScreenText.Notes %></label><textarea id="amNote" class="form-control"></textarea></div>
        <div class="checkbox" id="amOptOutHolder"><label><input type="checkbox" id="amOptOut" /> <%= Resources.ScreenText.OptOutOfEmail %></label></div>
        <div id="amUdfs"></div>
        <div id="amCaptcha"><dx:ASPxCaptcha ID="CaptchaCtl" runat="server" CssClass="form-group" /></div>
        <button type="button" id="amSave" class="btn btn-primary"></button>
    </div>
    <div id="amDelegates" class="am-tab">
        <h3><%= Resources.ScreenText.Delegates %></h3>
        <table class="table" id="amDelegateList"></table>
        <div class="form-group"><label for="amDelegateSearch"><%= Resources.ScreenText.SearchFor %></label><input type="text" id="amDelegateSearch" class="form-control" /></div>
        <button type="button" id="amDelegateSearchBtn" class="btn btn-default"><%= Resources.ScreenText.Search %></button>
        <table class="table" id="amDelegateResults"></table>
    </div>
    <div id="amPersonalization" class="am-tab">
        <div class="form-group"><label for="amTemplate"><%= Resources.ScreenText.ProccessToPersonalize %></label><select id="amTemplate" class="form-control"></select></div>
        <div id="amTemplateOptions"></div>
        <button type="button" id="amTemplateSave" class="btn btn-primary"><%= Resources.ScreenText.Save %></button>
    </div>
    <div id="amFavorites" class="am-tab">
        <table class="table" id="amFavoriteList"></table>
        <div class="form-group"><label for="amFavoriteLocation"><%= Resources.ScreenText.Location %></label><select id="amFavoriteLocation" class="form-control"></select></div>
        <button type="button" id="amFavoriteSearch" class="btn btn-default"><%= Resources.ScreenText.Search %></button>
        <table class="table" id="amFavoriteResults"></table>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.accountManagementModel = <%= jsonViewModel == "" ? "null" : jsonViewModel %>;
        (function (model) {
            if (!model) return;
            var user = model.userInfoViewModel, favorites = { ViewId: 0, Rooms: [] };
            function el(id) { return document.getElementById(id); }
            function api(method, data, done) {
                $.ajax({ url: "ServerApi.asmx/" + method, type: "POST", contentType: "application/json; charset=utf-8", dataType: "json", data: JSON.stringify(data || {}) })
                    .done(function (r) { done(JSON.parse(r.d)); });
            }
            function say(text) { el("amMessage").textContent = text || ""; el("amMessage").style.display = text ? "" : "none"; }
            function options(select, pairs, selected) {
                select.innerHTML = "";
                pairs.forEach(function (p) {
                    var o = document.createElement("option");
                    o.value = p.Key; o.textContent = p.Value; o.selected = String(p.Key) === String(selected);
                    select.appendChild(o);
                });
            }
            // Rows of a table: each item's text and, when given, one button doing the action.
            function rows(table, items, text, action, caption) {
                table.innerHTML = "";
                items.forEach(function (item) {
                    var tr = table.insertRow(), button = document.createElement("button");
                    tr.insertCell().textContent = text(item);
                    button.type = "button"; button.className = "btn btn-link"; button.textContent = caption;
                    button.onclick = function () { action(item); };
                    tr.insertCell().appendChild(button);
                });
            }

            // Tabs: account details, delegates, personalization and favourite rooms as the model offers them.
            var shown = { amAccount: model.ShowAccountDetailsTab, amDelegates: model.ShowDelegatesTab,
                amPersonalization: !model.IsCreate && model.personalizationViewModel.Templates.length > 0, amFavorites: !model.IsCreate };
            function openTab(name) {
                $(".am-tab").hide(); $("#" + name).show();
                $("#amTabs li").removeClass("active").filter("[data-tab=" + name + "]").addClass("active");
                if (name === "amFavorites") api("GetFavoriteRooms", {}, showFavorites);
            }
            $("#amTabs li").each(function () {
                var name = $(this).data("tab");
                $(this).toggle(!!shown[name]).find("a").click(function () { openTab(name); return false; });
            });
            openTab(["amAccount", "amDelegates", "amPersonalization", "amFavorites"].filter(function (t) { return shown[t]; })[0] || "amAccount");

            // Account details.
            el("amTitle").textContent = model.IsCreate ? model.CreateVsRequestText : "<%= HttpUtility.JavaScriptStringEncode(Resources.PageTitles.AccountManagement) %>";
            el("amInstructions").textContent = model.IsCreate ? model.AccountInstructionsText : "";
            el("amSave").textContent = model.IsCreate ? model.CreateVsRequestText : "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.Save) %>";
            el("amEmail").value = user.EmailAddress || ""; el("amEmail").disabled = !model.EnableEmailAddress;
            el("amName").value = user.UserName || ""; el("amName").disabled = !model.EnableDisplayName;
            el("amPhone").value = user.Phone || ""; el("amPhone").disabled = !model.EnablePhone; el("amPhone").required = user.PhoneIsRequired;
            el("amFax").value = user.Fax || ""; el("amFax").disabled = !model.EnableFax;
            el("amNote").value = user.Note || "";
            el("amOptOut").checked = user.EmailOptOut; el("amOptOutHolder").style.display = model.EnableOptOutOfEmail ? "" : "none";
            el("amPasswords").style.display = model.EnablePassword ? "" : "none";
            el("amPassword").required = user.PasswordIsRequired; el("amConfirm").required = user.ConfirmPasswordIsRequired;
            options(el("amTimeZone"), model.TimeZones.map(function (z) { return { Key: z.TimeZoneID, Value: z.TimeZone }; }),
                user.TimeZoneId || (model.TimeZones[0] || {}).DefaultTimeZoneId);
            user.UserDefinedFields.forEach(function (udf) {
                var div = document.createElement("div"), label = document.createElement("label"), input;
                if (udf.Items.length > 0) {
                    input = document.createElement("select");
                    options(input, [{ Key: "", Value: "" }].concat(udf.Items.map(function (i) { return { Key: i.ItemDescription, Value: i.ItemDescription }; })), udf.Answer);
                } else {
                    input = document.createElement(udf.MultiLine ? "textarea" : "input");
                    input.value = udf.Answer || "";
                }
                div.className = "form-group"; input.className = "form-control"; input.id = "amUdf" + udf.Id; input.required = udf.Required;
                label.htmlFor = input.id; label.textContent = udf.Prompt;
                div.appendChild(label); div.appendChild(input); el("amUdfs").appendChild(div);
            });
            el("amSave").onclick = function () {
                var captcha = $("#amCaptcha input")[0];
                user.EmailAddress = el("amEmail").value; user.UserName = el("amName").value; user.Phone = el("amPhone").value; user.Fax = el("amFax").value;
                user.Note = el("amNote").value; user.EmailOptOut = el("amOptOut").checked; user.TimeZoneId = parseInt(el("amTimeZone").value, 10);
                user.Password = el("amPassword").value; user.ConfirmPassword = el("amConfirm").value;
                user.UserDefinedFields.forEach(function (udf) { udf.Answer = el("amUdf" + udf.Id).value; });
                api("SaveAccount", { user: { EmailAddress: user.EmailAddress, UserName: user.UserName, Phone: user.Phone, Fax: user.Fax, Note: user.Note,
                        EmailOptOut: user.EmailOptOut, TimeZoneId: user.TimeZoneId, Password: user.Password, ConfirmPassword: user.ConfirmPassword,
                        ChangeCounter: user.ChangeCounter, UserDefinedFields: user.UserDefinedFields.map(function (u) { return { Id: u.Id, Answer: u.Answer }; }) },
                    captchaName: captcha ? captcha.name : null, captchaAnswer: captcha ? captcha.value : null }, function (r) {
                    if (r.RedirectUrl) { window.location = r.RedirectUrl; return; }
                    user.ChangeCounter = r.ChangeCounter;
                    el("amPassword").value = el("amConfirm").value = "";
                    say(r.Message);
                });
            };

            // Delegates.
            var removeText = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.ClickToRemove) %>", addText = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.Add) %>";
            function delegateText(d) { return d.UserName + " (" + d.EmailAddress + ")"; }
            function showDelegates(list) {
                rows(el("amDelegateList"), list, delegateText, function (d) { api("AddRemoveDelegate", { actionToTake: "Remove", delegateId: d.WebUserId }, showDelegates); }, removeText);
                el("amDelegateResults").innerHTML = "";
            }
            showDelegates(model.delegatesViewModel.Delegates);
            el("amDelegateSearchBtn").onclick = function () {
                api("SearchForDelegates", { searchFor: el("amDelegateSearch").value }, function (found) {
                    say(found.length ? "" : "<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.DelegateSearchNoMatch) %>");
                    rows(el("amDelegateResults"), found, delegateText, function (d) { api("AddRemoveDelegate", { actionToTake: "Add", delegateId: d.WebUserId }, showDelegates); }, addText);
                });
            };

            // Personalization: the defaults of a process template the user may personalize.
            var optionLists = { Location: "LocationOptions", Timezone: "TimeZoneOptions", Floor: "FloorOptions", RoomType: "RoomTypeOptions",
                SetupType: "SetupTypeOptions", EventType: "EventTypeOptions" };
            var optionCaptions = <%= Newtonsoft.Json.JsonConvert.SerializeObject(new { Location = Resources.ScreenText.Location, Timezone = Resources.ScreenText.TimeZone,
                Floor = Resources.ScreenText.Floor, RoomType = Resources.ScreenText.RoomType, SetupType = Resources.ScreenText.SetupType,
                EventType = string.Format(Resources.ScreenText.EventType, Obbevo.Ems.Configuration.EmsParameters.EventsTitleSingular) }) %>;
            options(el("amTemplate"), model.personalizationViewModel.Templates.map(function (t) { return { Key: t.Id, Value: t.Text }; }));
            function loadTemplate() {
                if (!el("amTemplate").value) return;
                api("GetTemplateDefaults", { templateId: parseInt(el("amTemplate").value, 10) }, function (set) {
                    var holder = el("amTemplateOptions");
                    holder.innerHTML = "";
                    Object.keys(optionLists).forEach(function (key) {
                        var div = document.createElement("div"), label = document.createElement("label"), select = document.createElement("select");
                        div.className = "form-group"; select.className = "form-control"; select.id = "amOption" + key; select.setAttribute("data-key", key);
                        label.htmlFor = select.id; label.textContent = optionCaptions[key];
                        options(select, [{ Key: "", Value: "" }].concat(set[optionLists[key]]), key in set.UserOptions ? set.UserOptions[key] : set.TemplateDefaults[key]);
                        div.appendChild(label); div.appendChild(select); holder.appendChild(div);
                    });
                });
            }
            el("amTemplate").onchange = loadTemplate;
            loadTemplate();
            el("amTemplateSave").onclick = function () {
                var userOptions = {};
                $("#amTemplateOptions select").each(function () { userOptions[this.getAttribute("data-key")] = this.value; });
                api("SaveTemplateDefaults", { templateId: parseInt(el("amTemplate").value, 10), userOptions: userOptions }, say);
            };

            // Favourite rooms: search a location's rooms and add them; remove them from the list.
            options(el("amFavoriteLocation"), model.favoriteRoomsViewModel.Locations);
            function roomText(r) { return r.Description + " (" + r.Code + ")"; }
            function showFavorites(result) {
                favorites = result;
                rows(el("amFavoriteList"), result.Rooms, roomText, function (r) { api("RemoveFavoriteRoom", { viewId: favorites.ViewId, roomId: r.Id }, showFavorites); }, removeText);
                el("amFavoriteResults").innerHTML = "";
            }
            el("amFavoriteSearch").onclick = function () {
                api("SearchFavoriteRooms", { viewId: favorites.ViewId, buildingId: parseInt(el("amFavoriteLocation").value, 10) }, function (found) {
                    say(found.length ? "" : "<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.FavoriteRoomSearchNoMatch) %>");
                    rows(el("amFavoriteResults"), found, roomText, function (r) { api("AddFavoriteRoom", { viewId: favorites.ViewId, roomId: r.Id }, showFavorites); }, addText);
                });
            };
        })(vems.accountManagementModel);
    </script>
</asp:Content>
