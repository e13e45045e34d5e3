<%@ Control Language="C#" Inherits="ASExistingNotITemplate" %>
<%-- A notes order of a booking that may be changed (the item of a repeater of ServiceOrder): each note with the page script's editSod and cancelSod. --%>
<div class="service-order" data-so="<%# Eval("Id") %>">
    <h4><asp:Literal ID="CategoryLabel" runat="server" Text='<%# Eval("Category") %>' /></h4>
    <asp:ImageButton ID="CancelSoImage" runat="server" CssClass="cancel-so" AlternateText='<%# Resources.ScreenText.CancelSoAltTag %>' OnClientClick='<%# "return cancelSo(" + Eval("Id") + ");" %>' />
    <asp:ImageButton ID="AddNewItem" runat="server" CssClass="add-item" AlternateText='<%# Resources.ScreenText.AddServicesAltTag %>' OnClientClick='<%# "return addItem(" + Eval("Id") + ");" %>' />
    <asp:Repeater ID="serviceOrderDetails" runat="server" DataSource='<%# Eval("ServiceOrderDetails") %>' OnItemDataBound="serviceOrderDetails_ItemDataBound">
        <ItemTemplate><p class="note"><%# Eval("SpecialInstructions") %>
            <asp:ImageButton ID="EditImage" runat="server" CssClass="edit-sod" AlternateText='<%# Resources.ScreenText.EditAltTag %>' />
            <asp:ImageButton ID="CancelImage" runat="server" CssClass="cancel-sod" AlternateText='<%# Resources.ScreenText.CancleSodAltTag %>' /></p></ItemTemplate>
    </asp:Repeater>
</div>
