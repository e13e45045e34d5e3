<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.Reservations_Recurrence" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" TagName="MiniCalendar" Src="~/Controls/MiniCalendar.ascx" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones) and the popup's client callback.
    protected string CallbackReference;
    protected override void OnInit(EventArgs e)
    {
        // The boxes build their labels when the page first reads them (in its load), so their prompts come first.
        base.OnInit(e);
        StartTime.Prompt = Resources.ScreenText.StartTime;
        EndTime.Prompt = Resources.ScreenText.EndTime;
        StartDate.Prompt = Resources.ScreenText.StartDate;
        EndBy.Prompt = Resources.ScreenText.EndBy;
    }
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        Legend2.Text = Resources.ScreenText.Time;
        RecurrencePatter.Text = Resources.ScreenText.RecurrencePattern;
        DailyOption.Text = Resources.ScreenText.Daily;
        WeeklyOption.Text = Resources.ScreenText.Weekly;
        MonthlyOption.Text = Resources.ScreenText.Monthly;
        RandomOption.Text = Resources.ScreenText.Random;
        DailyByDay.Text = Resources.ScreenText.DailyByDay;
        DaysLabel.Text = Resources.ScreenText.Days;
        DailyByWeekday.Text = Resources.ScreenText.DailyByWeekday;
        WeeklyLabel1.Text = Resources.ScreenText.RecurEvery;
        WeeklyLabel2.Text = Resources.ScreenText.WeeksOn;
        MonthlyByDayOfMonth.Text = Resources.ScreenText.Day;
        Label1.Text = Resources.ScreenText.ofEvery;
        Label2.Text = Resources.ScreenText.Months;
        MonthlyByTypeOfDayOption.Text = Resources.ScreenText.The;
        Label3.Text = Resources.ScreenText.ofEvery;
        Label4.Text = Resources.ScreenText.Months;
        Literal1.Text = Resources.ScreenText.RangeOfRecurrence;
        EndAfterXOption.Text = Resources.ScreenText.EndAfter;
        Label5.Text = Resources.ScreenText.Occurrences;
        EndAfterDateOption.Text = Resources.ScreenText.EndBy;
        ApplyRecurrence.Text = Resources.ScreenText.ApplyRecurrence;
        RemoveRecurrence.Text = Resources.ScreenText.RemoveRecurrence;
        CallbackReference = ClientScript.GetCallbackEventReference(this, "arg", "moveCalDone", "null");
    }
</script>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <script>
        // Before the page's startup scripts, which call it: the pattern panels, the dates handed to the room request page that opened this popup, and the mini calendar's dates and months.
        Obbevo.Recurrence = {
            toggleRadio: function (index) {
                for (var i = 0; i < 4; i++) document.getElementById("recurrence-pattern-" + i).style.display = i === index ? "" : "none";
            },
            apply: function (text, dates, applied, startTime, endTime) {
                if (window.opener && window.opener.roomRequestRecurrence) window.opener.roomRequestRecurrence(text, dates, applied, startTime, endTime);
                window.close();
            }
        };
        function dateClicked(link, date, itemId) {
            var field = document.getElementById(sRadomDates), dates = field.value ? field.value.split("|") : [], at = dates.indexOf(date);
            if (at >= 0) dates.splice(at, 1); else dates.push(date);
            field.value = dates.join("|");
            document.getElementById(itemId).className = at >= 0 ? "" : "cal_selected";
            return false;
        }
        function moveCal(months) {
            var arg = JSON.stringify({ router: "moveCal", calDates: document.getElementById(sRadomDates).value, ems_calDate: document.getElementsByName("ems_calDate")[0].value,
                calMoving: months, obbevoCSRFToken: document.getElementsByName("obbevoCSRFToken")[0].value });
            <%= CallbackReference %>;
            return false;
        }
        function moveCalDone(result) {
            var r = new Function("return " + result)(); // the answer writes ">" as \>: a script literal, not JSON
            if (r.msg) { alert(r.msg); return; }
            document.getElementsByName("ems_calDate")[0].value = r.calDate;
            document.getElementById("miniCalendarHolder").innerHTML = r.calHtml;
        }
    </script>
    <h2><%= Resources.ScreenText.Recurrence %></h2>
    <input type="hidden" name="hdLastCalIndex" value="0" />
    <fieldset>
        <legend><asp:Literal ID="Legend2" runat="server" /></legend>
        <obbevo:TextBoxWithLabel ID="StartTime" runat="server" />
        <obbevo:TextBoxWithLabel ID="EndTime" runat="server" />
    </fieldset>
    <fieldset>
        <legend><asp:Literal ID="RecurrencePatter" runat="server" /></legend>
        <asp:RadioButton ID="DailyOption" runat="server" GroupName="RecurrencePattern" onclick="Obbevo.Recurrence.toggleRadio(0);" />
        <asp:RadioButton ID="WeeklyOption" runat="server" GroupName="RecurrencePattern" onclick="Obbevo.Recurrence.toggleRadio(1);" />
        <asp:RadioButton ID="MonthlyOption" runat="server" GroupName="RecurrencePattern" onclick="Obbevo.Recurrence.toggleRadio(2);" />
        <asp:RadioButton ID="RandomOption" runat="server" GroupName="RecurrencePattern" onclick="Obbevo.Recurrence.toggleRadio(3);" />
        <div id="recurrence-pattern-0">
            <asp:RadioButton ID="DailyByDay" runat="server" GroupName="DailyPattern" Checked="true" />
            <obbevo:ObbevoTextBox ID="DailyByDayDate" runat="server" Text="1" Width="40" /> <asp:Label ID="DaysLabel" runat="server" />
            <asp:RadioButton ID="DailyByWeekday" runat="server" GroupName="DailyPattern" />
        </div>
        <div id="recurrence-pattern-1">
            <asp:Label ID="WeeklyLabel1" runat="server" /> <obbevo:ObbevoTextBox ID="WeeklyNumber" runat="server" Text="1" Width="40" /> <asp:Label ID="WeeklyLabel2" runat="server" />
            <asp:CheckBoxList ID="DaysOfWeek" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow" />
        </div>
        <div id="recurrence-pattern-2">
            <asp:RadioButton ID="MonthlyByDayOfMonth" runat="server" GroupName="MonthlyPattern" Checked="true" />
            <obbevo:ObbevoTextBox ID="MonthlyDayX" runat="server" Width="40" /> <asp:Label ID="Label1" runat="server" />
            <obbevo:ObbevoTextBox ID="MonthlyDayOfMonthX" runat="server" Text="1" Width="40" /> <asp:Label ID="Label2" runat="server" /><br />
            <asp:RadioButton ID="MonthlyByTypeOfDayOption" runat="server" GroupName="MonthlyPattern" />
            <asp:DropDownList ID="MonthlyByTypeFrequency" runat="server">
                <asp:ListItem Value="1" Text="1" /><asp:ListItem Value="2" Text="2" /><asp:ListItem Value="3" Text="3" /><asp:ListItem Value="4" Text="4" /><asp:ListItem Value="-1" Text="-1" />
            </asp:DropDownList>
            <asp:DropDownList ID="MonthlyByTypeOfDay" runat="server" />
            <asp:Label ID="Label3" runat="server" /> <obbevo:ObbevoTextBox ID="MonthlyByTypeOfMonth" runat="server" Text="1" Width="40" /> <asp:Label ID="Label4" runat="server" />
        </div>
        <div id="recurrence-pattern-3">
            <div id="miniCalendarHolder"><vems:MiniCalendar ID="randomDates" runat="server" /></div>
        </div>
    </fieldset>
    <fieldset>
        <legend><asp:Literal ID="Literal1" runat="server" /></legend>
        <obbevo:DatePicker ID="StartDate" runat="server" />
        <asp:RadioButton ID="EndAfterXOption" runat="server" GroupName="EndOption" />
        <obbevo:ObbevoTextBox ID="EndAfterX" runat="server" Text="1" Width="40" /> <asp:Label ID="Label5" runat="server" />
        <asp:RadioButton ID="EndAfterDateOption" runat="server" GroupName="EndOption" Checked="true" />
        <obbevo:DatePicker ID="EndBy" runat="server" />
    </fieldset>
    <asp:Button ID="ApplyRecurrence" runat="server" CssClass="btn btn-primary" OnClick="ApplyRecurrence_Click" />
    <asp:Button ID="RemoveRecurrence" runat="server" CssClass="btn btn-default" OnClick="RemoveRecurrence_Click" />
</asp:Content>
