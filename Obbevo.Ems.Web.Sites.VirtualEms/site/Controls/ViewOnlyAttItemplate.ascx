<%@ Control Language="C#" Inherits="ViewOnlyAttItemplate" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%-- An attendee order of a booking that may no longer be changed (the item of a repeater of ServiceOrder). --%>
<div class="service-order view-only" data-so="<%# Eval("Id") %>">
    <h4><asp:Literal ID="CategoryLabel" runat="server" Text='<%# Eval("Category") %>' /></h4>
    <vems:AttCatGrid ID="sodsGrid" runat="server" CssClass="table attendees" DataSource='<%# Eval("ServiceOrderDetails") %>' />
</div>
