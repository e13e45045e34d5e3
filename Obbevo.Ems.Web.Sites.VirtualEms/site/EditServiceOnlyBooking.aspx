<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.EditServiceOnlyBooking" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The page's client callback (its router in RaiseCallbackEvent) and the link to the booking's services.
    protected string CallbackReference, EditServicesUrl;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "editBookingDone", "null");
        EditServicesUrl = Obbevo.Ems.Web.Sites.VirtualEms.Helpers.UrlHelpers.BuildEditServicesLink(Obbevo.Core.Utilities.GetInt(Obbevo.Web.Core.Utilities.DecryptedQueryString["BookingId"]));
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSEditServiceOnlyBooking" runat="server" LookupKey="VEMSEditServiceOnlyBooking" />
    <div id="edit-booking">
        <p><a id="summary-link"></a></p>
        <h1 id="booking-title"></h1>
        <div id="edit-booking-messages" class="alert alert-danger" style="display:none"></div>
        <div class="form-horizontal">
            <label><%= Resources.ScreenText.EventName %> <input type="text" id="event-name" class="form-control" /></label>
            <label><%= string.Format(Resources.ScreenText.EventType, Obbevo.Ems.Configuration.EmsParameters.EventsTitleSingular) %> <select id="event-type" class="form-control"></select></label>
            <label><%= Resources.ScreenText.Attendance %> <input type="number" id="setup-count" class="form-control" /></label>
            <label><%= Resources.ScreenText.Date %> <input type="date" id="event-date" class="form-control" /></label>
            <label><%= Resources.ScreenText.StartTime %> <input type="time" id="event-start" class="form-control" /></label>
            <label><%= Resources.ScreenText.EndTime %> <input type="time" id="event-end" class="form-control" /></label>
            <p><%= Resources.ScreenText.Location %>: <span id="room"></span></p>
        </div>
        <h2><%= Resources.ScreenText.Services %> <a id="edit-services" href="<%= EditServicesUrl %>"><%= Resources.ScreenText.ManageServices %></a></h2>
        <ul id="services"></ul>
        <button type="button" id="save-booking" class="btn btn-primary"><%= Resources.ScreenText.Save %></button>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The page data (PageData): the booking's event, times and services; Save sends the changes to the page's callback.
        var pageData = <%= PageData %>;
        function editBookingDone(result) {
            var r = new Function("return " + result)(); // the answer writes ">" as \>: a script literal, not JSON
            if (r.url) window.location = r.url;
            else $("#edit-booking-messages").text(r.msg).show();
        }
        if (pageData.EventTypes) {
            $("#summary-link").attr("href", pageData.SummaryUrl).text(pageData.Title);
            $("#booking-title").text(pageData.Title);
            $("#event-name").val(pageData.EventName);
            pageData.EventTypes.forEach(function (t) { $("#event-type").append($("<option/>").val(t.Id).text(t.Description)); });
            $("#event-type").val(pageData.EventTypeId);
            $("#setup-count").val(pageData.SetupCount);
            $("#event-date").val(moment(pageData.EventStart).format("YYYY-MM-DD"));
            $("#event-start").val(moment(pageData.EventStart).format("HH:mm"));
            $("#event-end").val(moment(pageData.EventEnd).format("HH:mm"));
            $("#room").text(pageData.RoomDescription);
            pageData.ServiceOrders.forEach(function (so) {
                so.ServiceOrderDetails.forEach(function (d) { $("#services").append($("<li/>").text(so.Category + ": " + d.ResourceDescription + (d.Quantity ? " x " + d.Quantity : "") + " " + d.SpecialInstructions)); });
            });
            $("#save-booking").on("click", function () {
                var day = $("#event-date").val(), values = {
                    router: "save", obbevoCSRFToken: document.getElementsByName("obbevoCSRFToken")[0].value, eventName: $("#event-name").val(), eventTypeId: +$("#event-type").val(),
                    setupCount: +$("#setup-count").val(), eventStart: day + " " + $("#event-start").val(), eventEnd: day + " " + $("#event-end").val()
                };
                var arg = JSON.stringify(values);
                <%= CallbackReference %>;
            });
        }
    </script>
</asp:Content>
