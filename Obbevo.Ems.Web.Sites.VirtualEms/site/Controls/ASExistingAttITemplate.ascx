<%@ Control Language="C#" Inherits="ASExistingAttITemplate" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%-- An attendee order of a booking that may be changed (the item of a repeater of ServiceOrder): its attendees, with the page script's addItem and cancelSo. --%>
<div class="service-order" data-so="<%# Eval("Id") %>">
    <h4><asp:Literal ID="CategoryLabel" runat="server" Text='<%# Eval("Category") %>' /></h4>
    <asp:ImageButton ID="CancelSoImage" runat="server" CssClass="cancel-so" AlternateText='<%# Resources.ScreenText.CancelSoAltTag %>' OnClientClick='<%# "return cancelSo(" + Eval("Id") + ");" %>' />
    <asp:ImageButton ID="AddNewItem" runat="server" CssClass="add-item" AlternateText='<%# Resources.ScreenText.AddCategoryAttendee %>' OnClientClick='<%# "return addItem(" + Eval("Id") + ");" %>' />
    <vems:AttCatGrid ID="sodsGrid" runat="server" CssClass="table attendees" DataSource='<%# Eval("ServiceOrderDetails") %>' />
</div>
