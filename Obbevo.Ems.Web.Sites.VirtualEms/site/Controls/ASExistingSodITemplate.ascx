<%@ Control Language="C#" Inherits="ASExistingSodITemplate" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%-- A service order of a booking that may be changed (the item of a repeater of ServiceOrder): the page script's editSo, cancelSo, addItem, editSod, cancelSod and questions act on it. --%>
<div class="service-order" data-so="<%# Eval("Id") %>">
    <h4><asp:Literal ID="CategoryLabel" runat="server" Text='<%# Eval("Category") %>' /></h4>
    <p runat="server" visible='<%# (DateTime)Eval("TimeStart") > DateTime.MinValue %>'><asp:Literal ID="TimeStart" runat="server" Text='<%# Eval("TimeStart", "{0:t}") %>' /><asp:Literal ID="Dash" runat="server" Text=" - " /><asp:Literal ID="TimeEnd" runat="server" Text='<%# Eval("TimeEnd", "{0:t}") %>' />
        <asp:Literal ID="ServiceType" runat="server" Text='<%# Eval("ServiceType") %>' /> <asp:Literal ID="ForLabel" runat="server" Text='<%# Resources.ScreenText.NumberOfAttendees %>' />
        <asp:Literal ID="EstimatedCount" runat="server" Text='<%# Eval("EstimatedCount") %>' /></p>
    <asp:ImageButton ID="EditSoImage" runat="server" CssClass="edit-so" AlternateText='<%# Resources.ScreenText.EditAltTag %>' OnClientClick='<%# "return editSo(" + Eval("Id") + ");" %>' />
    <asp:ImageButton ID="CancelSoImage" runat="server" CssClass="cancel-so" AlternateText='<%# Resources.ScreenText.CancelSoAltTag %>' OnClientClick='<%# "return cancelSo(" + Eval("Id") + ");" %>' />
    <asp:ImageButton ID="AddNewItem" runat="server" CssClass="add-item" AlternateText='<%# Resources.ScreenText.AddServicesAltTag %>' OnClientClick='<%# "return addItem(" + Eval("Id") + ");" %>' />
    <asp:HyperLink ID="AdditionalInfo" runat="server" CssClass="questions" NavigateUrl="#" Visible='<%# Eval("HasUdfs") %>' Text='<%# Resources.ScreenText.AdditionalInfo %>' onclick='<%# "return questions(" + Eval("Id") + ");" %>' />
    <vems:ExistingServicesGrid ID="sodsGrid" runat="server" AutoGenerateColumns="false" CssClass="table lines" DataSource='<%# Eval("ServiceOrderDetails") %>'>
        <Columns>
            <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Item %></HeaderTemplate><ItemTemplate><%# Eval("ResourceDescription") %></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.Quantity %></HeaderTemplate><ItemTemplate><span class="quantity"><%# Eval("Quantity") %></span></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><HeaderTemplate><%= Resources.ScreenText.SpecialInstructions %></HeaderTemplate><ItemTemplate><%# GetNSI(Eval("Quantity"), Eval("SpecialInstructions")) ?? Eval("SpecialInstructions") %></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><a href="#" class="edit-sod" onclick="return editSod(<%# Eval("Id") %>);"><%# Resources.ScreenText.Edit %></a>
                <a href="#" class="cancel-sod" onclick="return cancelSod(<%# Eval("Id") %>);"><%# Resources.ScreenText.CancleSodAltTag %></a></ItemTemplate></asp:TemplateField>
        </Columns>
    </vems:ExistingServicesGrid>
    <asp:Repeater ID="rp" runat="server" DataSource='<%# Eval("ServiceOrderDetails") %>' OnItemDataBound="rp_ItemDataBound">
        <ItemTemplate><div class="items"><asp:LinkButton ID="rprItemLink" runat="server" Text='<%# Eval("ResourceDescription") %>' /><asp:Label ID="rprItemLabel" runat="server" Text='<%# Eval("ResourceDescription") %>' />
            <asp:Repeater ID="rprItems" runat="server" OnItemDataBound="rg_ItemDataBound"><ItemTemplate> <%# Eval("Description") %>:
                <asp:Repeater ID="ri" runat="server"><ItemTemplate><%# (bool)Eval("IsSelected") ? "<span class=\"item\">" + Eval("Description") + "</span> " : "" %></ItemTemplate></asp:Repeater></ItemTemplate></asp:Repeater></div></ItemTemplate>
    </asp:Repeater>
</div>
