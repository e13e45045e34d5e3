<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms._Default" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // The sign-in button's and the domain list's captions from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnInit(EventArgs e) { base.OnInit(e); DomainList.Prompt = Resources.ScreenText.DomainList; }
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        btnLogin.Text = Resources.ScreenText.Login;
        // The guest home text's edit link opens the web text edit page for its key.
        loginHelpEdit.HRef = Obbevo.Web.Core.Utilities.PathToEditWebText(loginHelpEdit.Attributes["data-helptextkey"], 0, Obbevo.Web.Text.ParentTypes.None);
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <obbevo:ApplicationLabelText ID="ApplicationTitle" runat="server" LookupKey="vemsDefaultPageTitle" AllowEmpty="true" />
    <div class="row">
        <div class="col-md-8">
            <obbevo:WebText ID="HomeHelp" runat="server" LookupKey="vemsDefaultPageMain" AllowEmpty="true" />
            <obbevo:HelpButton ID="guestHelp" runat="server" LookupKey="vemsDefaultPageGetStarted" />
            <obbevo:HelpButton ID="userHelp" runat="server" LookupKey="vemsDefaultPageUserHelp" />
            <a id="loginHelpEdit" runat="server" class="HelpTextEditLink" data-helptextkey="vemsDefaultPageMainGuest"><%= Resources.ScreenText.Edit %></a>
        </div>
        <div id="sign-in" class="col-md-4">
            <h2><%= Resources.ScreenText.Login %></h2>
            <obbevo:WebText ID="WebText1" runat="server" LookupKey="vemsSignInText" AllowEmpty="true" />
            <div class="form-group">
                <label for="<%= userID_input.ClientID %>"><%= Resources.ScreenText.UserId %></label>
                <asp:TextBox ID="userID_input" runat="server" CssClass="form-control" autocomplete="username" />
            </div>
            <div class="form-group">
                <label for="pwdhid"><%= Resources.ScreenText.Password %></label>
                <input type="password" id="pwdhid" name="pwdhid" class="form-control" autocomplete="current-password" />
            </div>
            <obbevo:DropDownWithLabel ID="DomainList" runat="server" />
            <p class="text-danger"><asp:Literal ID="litValidationMsg" runat="server" /></p>
            <asp:Button ID="btnLogin" runat="server" CssClass="btn btn-primary" OnClick="btnLogin_Click" />
            <div id="forgotPasswordContainer" runat="server"><a href="ForgotPassword.aspx"><%= Resources.ScreenText.ForgotYourPassword %></a></div>
        </div>
    </div>
    <p id="action-message" class="alert alert-success" style="display:none"></p>
    <div id="dashboard" class="row" style="display:none">
        <div class="col-md-8">
            <h2><%= Resources.ScreenText.MyBookings %></h2>
            <p><button type="button" class="btn btn-default" onclick="moveDay(-1)"><%= Resources.ScreenText.PreviousDay %></button>
                <strong id="bookings-date"></strong>
                <button type="button" class="btn btn-default" onclick="moveDay(1)"><%= Resources.ScreenText.NextDay %></button></p>
            <table class="table"><tbody id="day-bookings"></tbody></table>
            <p id="no-bookings" style="display:none"><%= Resources.Messages.NoBookingsForDate %></p>
            <h3><button type="button" class="btn btn-default" onclick="moveMonth(-1)"><%= Resources.ScreenText.Previous %></button>
                <span id="month-name"></span>
                <button type="button" class="btn btn-default" onclick="moveMonth(1)"><%= Resources.ScreenText.Next %></button></h3>
            <ul id="booked-dates"></ul>
        </div>
        <div class="col-md-4">
            <h2><%= Resources.ScreenText.MyReservationTemplates %></h2>
            <ul id="web-templates"></ul>
        </div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        vems.signInViewModel = <%= SignInViewModelJson %>;
        vems.webTemplates = <%= WebTemplates %>;
        vems.eventCountsForMonth = <%= EventCountsForMonth %>;
        vems.classicRequestLink = "<%= ClassicRequestLink %>";
        vems.loadActionMessage = "<%= LoadActionMessage %>";
        vems.floorMapHash = "<%= FloorMapHash %>";
        vems.floorMapWebServiceUrl = "<%= FloormapWebserviceUrl %>";
        vems.autoRefreshBookings = <%= AutoRefreshBookings ? "true" : "false" %>;
        vems.autoRefreshInterval = <%= AutoRefreshInterval %>;
        vems.sessionTimedOut = <%= Timeout ? "true" : "false" %>;
        vems.showPendingAccountError = <%= ShowPendingAcctError ? "true" : "false" %>;
        vems.confirmType = "<%= HttpUtility.JavaScriptStringEncode(ConfMsgType) %>";
        vems.confirmEmail = "<%= HttpUtility.JavaScriptStringEncode(ConfEmail) %>";

        // The sign-in form for a guest (hidden once signed in); the signed-in user's bookings of a day, booked dates of a month and template links,
        // another day or month read through the page's ServerApi methods.
        var home = { day: moment().startOf("day"), month: moment().startOf("month") };
        function serverApi(method, date, done) {
            $.ajax({ type: "POST", url: "ServerApi.asmx/" + method, contentType: "application/json; charset=utf-8", dataType: "json",
                data: JSON.stringify({ date: date.format("YYYY-MM-DD") }) }).done(function (r) { done(JSON.parse(r.d)); });
        }
        function showDay(data) {
            var list = $("#day-bookings").empty();
            $("#bookings-date").text(home.day.format("LL"));
            (data.EventData || []).forEach(function (day) {
                day.Events.forEach(function (b) {
                    $("<tr>").append($("<td>").text(moment(b.EventStart).format("LT") + " - " + moment(b.EventEnd).format("LT")),
                        $("<td>").append($("<a>").attr("href", b.ReservationSummaryUrl).text(b.EventName)),
                        $("<td>").text(b.Location), $("<td>").text(b.Status)).appendTo(list);
                });
            });
            $("#no-bookings").toggle(list.children().length == 0);
        }
        function showMonth() {
            var list = $("#booked-dates").empty();
            $("#month-name").text(home.month.format("MMMM YYYY"));
            Obbevo.eventsForMonth.forEach(function (d) {
                var date = moment(d.BookedDate), counts = vems.eventCountsForMonth.EventCounts.filter(function (c) { return moment(c.Date).isSame(date, "day"); })
                    .map(function (c) { return [vems.eventCountsForMonth.ReservedLabel, vems.eventCountsForMonth.RequestedLabel, vems.eventCountsForMonth.ConflictingLabel,
                        vems.eventCountsForMonth.CancelledLabel][c.ReserveType] + ": " + c.BookingCount; });
                $("<li>").append($("<a href='#'>").text(date.format("LL")).click(function () { home.day = date; serverApi("MyRequestData", date, showDay); return false; }),
                    " " + counts.join(", ")).appendTo(list);
            });
        }
        function moveDay(days) {
            home.day = home.day.clone().add(days, "days");
            serverApi("MyRequestData", home.day, showDay);
        }
        function moveMonth(months) {
            home.month = home.month.clone().add(months, "months");
            serverApi("BookedDatesForMonth", home.month, function (dates) {
                Obbevo.eventsForMonth = dates;
                serverApi("EventCountsForMonth", home.month, function (counts) { vems.eventCountsForMonth = counts; showMonth(); });
            });
        }
        if (vems.isAuthd) {
            $("#sign-in").hide();
            $("#dashboard").show();
            showDay(vems.todaysEventsForUser);
            showMonth();
            vems.webTemplates.forEach(function (t) { $("<li>").append($("<a>").attr("href", t.NavigateUrl).text(t.Text)).appendTo("#web-templates"); });
            if (vems.autoRefreshBookings) setInterval(function () { serverApi("MyRequestData", home.day, showDay); }, vems.autoRefreshInterval);
        }
        if (vems.loadActionMessage) $("#action-message").text(vems.loadActionMessage).show();
        if (vems.confirmType) $("#action-message").text("<%= HttpUtility.JavaScriptStringEncode(Resources.Messages.AConfirmationHasBeenSentTo) %> " + vems.confirmEmail).show();
    </script>
</asp:Content>
