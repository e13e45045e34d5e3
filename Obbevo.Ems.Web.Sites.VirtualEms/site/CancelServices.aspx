<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.CancelServices" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The page's client callback (its router in RaiseCallbackEvent).
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "cancelServicesDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:HelpButton ID="VEMSCancelServicesHelp" runat="server" LookupKey="VEMSCancelServicesHelp" />
    <div id="cancel-services">
        <p><a id="breadcrumb"></a></p>
        <h1><%= Resources.ScreenText.CancelServices %></h1>
        <div id="cancel-services-messages" class="alert alert-danger" style="display:none"></div>
        <label><%= Resources.ScreenText.CancelServicesCategoryLabel %> <select id="service-category"></select></label>
        <table class="table" id="service-orders"><tbody></tbody></table>
        <p id="no-service-orders" style="display:none"><%= Resources.ScreenText.CancelServicesEmptyData %></p>
        <button type="button" id="cancel-selected" class="btn btn-danger"><%= Resources.ScreenText.CancelServices %></button>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // The page model (CancelServicesModel): the user picks a category, then the service orders of it to cancel.
        var cancelServicesModel = <%= string.IsNullOrEmpty(jsonViewModel) ? "null" : jsonViewModel %>;
        function cancelServices(router, values) {
            values.router = router;
            values.obbevoCSRFToken = document.getElementsByName("obbevoCSRFToken")[0].value;
            var arg = JSON.stringify(values);
            <%= CallbackReference %>;
        }
        function cancelServicesDone(result) {
            var r = new Function("return " + result)(); // the answer writes ">" as \>: a script literal, not JSON
            if (r.url) { window.location = r.url; return; }
            if (r.msg) { $("#cancel-services-messages").text(r.msg).show(); return; }
            var body = $("#service-orders tbody").empty();
            r.bookingList.forEach(function (b) {
                body.append($("<tr/>").append($("<td/>").append($("<input type='checkbox' class='service-order'/>").val(b.ServiceOrderId)),
                    $("<td/>").text(moment(b.EventStart).format("L")), $("<td/>").text(moment(b.ServiceStartTime).format("LT") + " - " + moment(b.ServiceEndTime).format("LT")),
                    $("<td/>").text(b.Location), $("<td/>").text(b.EventName)));
            });
            $("#no-service-orders").toggle(!r.bookingList.length);
        }
        if (cancelServicesModel) {
            $("#breadcrumb").attr("href", cancelServicesModel.breadcrumbLink).text(cancelServicesModel.eventName);
            var select = $("#service-category").append($("<option/>").val(-1));
            cancelServicesModel.serviceCategories.forEach(function (c) { select.append($("<option/>").val(c.Key).text(c.Value)); });
            select.on("change", function () { if (+this.value > 0) cancelServices("getServiceOrders", { categoryId: +this.value }); });
            $("#cancel-selected").on("click", function () {
                var ids = $("#service-orders .service-order:checked").map(function () { return this.value; }).get();
                if (!ids.length) { $("#cancel-services-messages").text("<%= Resources.Messages.NoServiceOrdersSelected %>").show(); return; }
                cancelServices("cancelServiceOrders", { serviceOrderIds: ids.join(",") });
            });
        }
    </script>
</asp:Content>
