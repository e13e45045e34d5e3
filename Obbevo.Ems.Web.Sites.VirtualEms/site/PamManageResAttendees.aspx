<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.PamManageResAttendees" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" TagName="PamBook" Src="~/Controls/PamBook.ascx" %>
<script runat="server">
    // The page's client callback (RaiseCallbackEvent's router).
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "pamAttendeesDone", "context");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h1><a id="paSummary"></a></h1>
    <obbevo:HelpButton ID="VEMSManageAttendeesHelp" runat="server" LookupKey="VEMSManageAttendeesHelp" />
    <div id="paMessage" class="alert alert-danger" style="display:none"></div>
    <div id="paSaved" class="alert alert-success" style="display:none"></div>
    <h2><%= Resources.ScreenText.ExistingAttendees %></h2>
    <table id="paAttendees" class="table"><tbody></tbody></table>
    <label><%= Resources.ScreenText.FindAttendee %> <input type="text" id="paSearch" /></label>
    <button type="button" id="paFind" class="btn btn-default" onclick="pa.find();"><%= Resources.ScreenText.Search %></button>
    <table id="paFound" class="table"><tbody></tbody></table>
    <vems:PamBook ID="AttendeeBook" runat="server" IsManageAttendees="true" />
    <button type="button" id="paSave" class="btn btn-primary" onclick="pa.save();"><%= Resources.ScreenText.SaveAttendees %></button>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The meeting's attendees as the calendar item has them, with their responses (the owner's flagged): one is taken off or
        // found on the calendar service and added (a distribution list opened into its members from the attendee book), their
        // free/busy shown in the attendee book, and the save sends them to the calendar item (the page's callback).
        var pa = {
            options: <%= PageOptions ?? "{}" %>,
            attendees: <%= Attendees ?? "[]" %>,
            days: 0,
            hours: 0,
            text: function (encoded) { var t = document.createElement("textarea"); t.innerHTML = encoded || ""; return t.value; },
            message: function (text) { var box = document.getElementById("paMessage"); box.textContent = text || ""; box.style.display = text ? "" : "none"; },
            call: function (router, values, done) {
                values.router = router;
                values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
                var arg = JSON.stringify(values), context = done;
                <%= CallbackReference %>;
                return false;
            },
            list: function () {
                var body = document.querySelector("#paAttendees tbody");
                body.innerHTML = "";
                pa.attendees.filter(function (a) { return a.Email !== "All Attendees"; }).forEach(function (a) {
                    var tr = document.createElement("tr"), remove = document.createElement("button");
                    tr.innerHTML = "<td></td><td></td><td></td><td></td>";
                    tr.cells[0].textContent = pa.text(a.DisplayName) + (a.IsOwner ? " *" : "");
                    tr.cells[1].textContent = a.Email;
                    tr.cells[2].textContent = pa.options.PamProvider ? a.ResponseStatus : "";
                    remove.type = "button"; remove.className = "btn btn-link pa-remove"; remove.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.RemoveAttendee) %>";
                    remove.onclick = function () { removeAttendee(a.AttendeeGuid); };
                    if (!a.IsOwner) tr.cells[3].appendChild(remove);
                    body.appendChild(tr);
                });
            },
            // After a change, the book once its callback has finished.
            changed: function (r) { pa.attendees = r.attendees; pa.list(); setTimeout(pa.show, 0); },
            find: function () {
                pa.call("findAttendee", { SearchText: document.getElementById("paSearch").value }, function (r) {
                    var body = document.querySelector("#paFound tbody");
                    body.innerHTML = "";
                    r.attendees.forEach(function (a) {
                        var tr = document.createElement("tr"), add = document.createElement("button");
                        tr.innerHTML = "<td></td><td></td><td></td><td></td>";
                        tr.cells[0].textContent = pa.text(a.Name); tr.cells[1].textContent = a.Email; tr.cells[2].textContent = pa.text(a.JobTitle);
                        add.type = "button"; add.className = "btn btn-default pa-add"; add.textContent = "<%= HttpUtility.JavaScriptStringEncode(Resources.ScreenText.Add) %>";
                        add.onclick = function () { pa.call("addAttendee", { Email: a.Email }, pa.changed); };
                        tr.cells[3].appendChild(add);
                        body.appendChild(tr);
                    });
                });
            },
            show: function () {
                pa.call("getPamBook", { Days: pa.days, Hours: pa.hours }, function (r) {
                    document.getElementById("pamBookHeader").innerHTML = r.pamHeaderHtml || "";
                    document.getElementById("pamBookContent").innerHTML = r.pamBookHtml || "";
                    document.getElementById(sAttendeeBookDateLabelId).textContent = r.pamDisplayDate || "";
                });
            },
            save: function () {
                pa.call("save", {}, function (r) {
                    var box = document.getElementById("paSaved");
                    box.textContent = r.saved; box.style.display = "";
                });
            }
        };
        // The attendee book's links and moves (by day, or by the hours it shows).
        function removeAttendee(guid) { pa.call("removeAttendee", { toRemove: guid }, pa.changed); return false; }
        function explodeGroup(guid) { pa.call("explodeGroup", { groupToExplode: guid }, pa.changed); return false; }
        function movePamBook(hours) { if (Math.abs(hours) >= 24) pa.days += hours / 24; else pa.hours += hours; pa.show(); return false; }
        function pamAttendeesDone(result, done) {
            var r = new Function("return " + result)();
            if (r.success === "0" || r.msg) { pa.message(r.msg); return; }
            pa.message("");
            done(r);
        }
        (function () {
            var summary = document.getElementById("paSummary");
            summary.textContent = pa.text(pa.options.Reservation.EventName);
            summary.href = pa.options.Reservation.BreadCrumbLink;
            pa.list();
            pa.show();
        })();
    </script>
</asp:Content>
