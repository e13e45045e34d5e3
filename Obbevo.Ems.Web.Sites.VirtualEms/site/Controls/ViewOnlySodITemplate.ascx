<%@ Control Language="C#" Inherits="ViewOnlySodITemplate" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%-- A service order of a booking that may no longer be changed (the item of a repeater of ServiceOrder). --%>
<div class="service-order view-only" data-so="<%# Eval("Id") %>">
    <h4><asp:Literal ID="CategoryLabel" runat="server" Text='<%# Eval("Category") %>' /></h4>
    <p runat="server" visible='<%# (DateTime)Eval("TimeStart") > DateTime.MinValue %>'><asp:Literal ID="TimeStart" runat="server" Text='<%# Eval("TimeStart", "{0:t}") %>' /><asp:Literal ID="Dash" runat="server" Text=" - " /><asp:Literal ID="TimeEnd" runat="server" Text='<%# Eval("TimeEnd", "{0:t}") %>' />
        <asp:Literal ID="ServiceType" runat="server" Text='<%# Eval("ServiceType") %>' /> <asp:Literal ID="ForLabel" runat="server" Text='<%# Resources.ScreenText.NumberOfAttendees %>' />
        <asp:Literal ID="EstimatedCount" runat="server" Text='<%# Eval("EstimatedCount") %>' /></p>
    <asp:HyperLink ID="AdditionalInfo" runat="server" CssClass="questions" NavigateUrl="#" Visible='<%# Eval("HasUdfs") %>' Text='<%# Resources.ScreenText.AdditionalInfo %>' onclick='<%# "return questions(" + Eval("Id") + ");" %>' />
    <vems:ExistingServicesGrid ID="sodsGrid" runat="server" CssClass="table lines" DataSource='<%# Eval("ServiceOrderDetails") %>' />
    <asp:Repeater ID="rp" runat="server" DataSource='<%# Eval("ServiceOrderDetails") %>'>
        <ItemTemplate><asp:Repeater ID="rg" runat="server" DataSource='<%# Eval("ResourceGroups") %>' OnItemDataBound="rg_ItemDataBound"><ItemTemplate><div class="items"><%# Eval("Description") %>:
            <asp:Repeater ID="ri" runat="server"><ItemTemplate><span class="item"><%# Eval("Description") %></span> </ItemTemplate></asp:Repeater></div></ItemTemplate></asp:Repeater></ItemTemplate>
    </asp:Repeater>
</div>
