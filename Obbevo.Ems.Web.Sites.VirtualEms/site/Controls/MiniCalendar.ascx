<%@ Control Language="C#" Inherits="Controls_MiniCalendar" %>
<%-- A month of days to pick random dates from (the picked ones, yyyy-MM-dd, in randomDates, '|' between them); the arrows move the month through the popup's moveCal callback. --%>
<asp:HiddenField ID="randomDates" runat="server" />
<div class="mini-calendar">
    <a href="#" class="mini-calendar-prev" onclick="return moveCal(-1);">&lt;</a>
    <strong><asp:Literal ID="monthName" runat="server" /></strong>
    <a href="#" class="mini-calendar-next" onclick="return moveCal(1);">&gt;</a>
    <ul class="list-inline mini-calendar-days"><asp:Repeater ID="DayNamesRepeater" runat="server"><ItemTemplate><li><%# Container.DataItem %></li></ItemTemplate></asp:Repeater></ul>
    <asp:Repeater ID="CalendarRows" runat="server" OnItemDataBound="BindCalendarRows">
        <ItemTemplate>
            <ul class="list-inline mini-calendar-week">
                <asp:Repeater ID="RowDays" runat="server" OnItemDataBound="BindCalendarDates">
                    <ItemTemplate><li id="calDateLi" runat="server"><asp:LinkButton ID="calDate" runat="server" /><asp:Literal ID="calDateLiteral" runat="server" /></li></ItemTemplate>
                </asp:Repeater>
            </ul>
        </ItemTemplate>
    </asp:Repeater>
</div>
