<%@ Control Language="C#" Inherits="ViewOnlyNotITemplate" %>
<%-- A notes order of a booking that may no longer be changed (the item of a repeater of ServiceOrder). --%>
<div class="service-order view-only" data-so="<%# Eval("Id") %>">
    <h4><asp:Literal ID="CategoryLabel" runat="server" Text='<%# Eval("Category") %>' /></h4>
    <asp:Repeater ID="serviceOrderDetails" runat="server" DataSource='<%# Eval("ServiceOrderDetails") %>'>
        <ItemTemplate><p class="note"><%# Eval("SpecialInstructions") %></p></ItemTemplate>
    </asp:Repeater>
</div>
