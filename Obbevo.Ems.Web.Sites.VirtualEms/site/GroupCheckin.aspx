<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.GroupCheckin" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<asp:Content ContentPlaceHolderID="pc" runat="server">
    <asp:Literal ID="dailylist" runat="server" />
    <p id="groupStatus" runat="server"></p>
    <div id="bookings"><vems:LocateGroupBookinsGrid ID="BookingsGrid" runat="server" CssClass="table" /></div>
    <script>
        // The grid's check-in links call toggleCheckin; the callback answers the grid and the status anew.
        Obbevo.LG = {
            toggleCheckin: function (groupId, buildingId, bookingId) {
                var arg = JSON.stringify({ router: "toggleCheckin", groupId: groupId, buildingId: buildingId, bookingId: bookingId, obbevoCSRFToken: document.getElementById("obbevoCSRFToken").value });
                <%= ClientScript.GetCallbackEventReference(this, "arg", "Obbevo.LG.show", "null") %>;
                return false;
            },
            show: function (result) {
                var r = new Function("return " + result)(); // the answer writes ">" as \>: a script literal, not JSON
                if (r.msg) { alert(r.msg); return; }
                document.getElementById("bookings").innerHTML = r.bookingsHtml;
                document.getElementById("<%= groupStatus.ClientID %>").innerHTML = r.checkinHtml;
            }
        };
    </script>
</asp:Content>
