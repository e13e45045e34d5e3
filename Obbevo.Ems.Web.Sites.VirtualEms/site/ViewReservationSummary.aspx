<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ViewReservationSummary" %>
<script runat="server">
    // The page's client callback: the confirmation e-mailed to the recipients chosen.
    protected string CallbackReference;
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "emailSummaryDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <div id="view-summary">
        <p><a id="summaryLink" data-bind="attr: { href: ReservationSummaryLink }, text: BreadcrumbText"></a></p>
        <div id="confirmation" data-bind="html: ConfirmationHtml"></div>
        <div data-bind="visible: AllowEmail">
            <h2><%= Resources.ScreenText.EmailReservationSummary %></h2>
            <div data-bind="foreach: Emails">
                <div class="checkbox"><label><input type="checkbox" class="recipient" data-bind="checkedValue: EmailAddress, checked: $root.chosen" /> <span data-bind="text: Name + ' (' + EmailAddress + ')'"></span></label></div>
            </div>
            <button type="button" id="sendEmail" class="btn btn-primary" data-bind="click: send"><%= Resources.ScreenText.Send %></button>
            <p id="emailMessage" class="alert alert-info" data-bind="visible: message, text: message"></p>
        </div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        (function () {
            var page = <%= ViewModelData ?? "null" %>;
            if (!page) return;
            page.chosen = ko.observableArray([]);
            page.message = ko.observable("");
            page.send = function () {
                if (!page.chosen().length) { page.message(page.NoToAddressMessage); return; }
                var arg = JSON.stringify({ router: "email", recipients: page.chosen().join(";"), obbevoCSRFToken: document.getElementsByName("obbevoCSRFToken")[0].value });
                <%= CallbackReference %>;
            };
            window.emailSummaryDone = function (result) {
                var r = result.charAt(0) == "{" ? eval("(" + result + ")") : { msg: result };
                page.message(r.msg);
            };
            ko.applyBindings(page, document.getElementById("view-summary"));
        })();
    </script>
</asp:Content>
