<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.CategoryAvailability" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <h2><%= Resources.ScreenText.CategoryAvailability %></h2>
    <asp:Label ID="NoResultsLabel" runat="server" />
    <asp:Repeater ID="CategoriesRepeater" runat="server" OnItemDataBound="CategoriesRepeater_ItemDataBound">
        <ItemTemplate>
            <div class="category" data-category="<%# Eval("Id") %>">
                <h4><%# Eval("Description") %></h4>
                <p class="cutoff"><asp:Literal ID="TimeRestriction" runat="server" /></p>
                <asp:LinkButton ID="AvailableToBuildings" runat="server" CssClass="available-to-buildings" Text="<%# GetAvailableToBuildingsText() %>" />
                <ul id="buildings-<%# Eval("Id") %>" class="buildings" style="display:none">
                    <asp:Repeater ID="BuildingsRepeater" runat="server"><ItemTemplate><li><%# Eval("Description") %></li></ItemTemplate></asp:Repeater>
                </ul>
            </div>
        </ItemTemplate>
    </asp:Repeater>
    <button type="button" class="btn btn-default" onclick="window.close();"><%= Resources.ScreenText.Close %></button>
</asp:Content>
<asp:Content ContentPlaceHolderID="bottomJSHolder" runat="server">
    <script>
        // A category's "available to buildings" link shows or hides its buildings.
        function showBuildings(categoryId) {
            $("#buildings-" + categoryId).toggle();
            return false;
        }
    </script>
</asp:Content>
