<%@ Control Language="C#" Inherits="Controls_CancelReasonsDiag" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<script runat="server">
    // Captions from the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        CancelReason.Prompt = Resources.ScreenText.CancelReason;
        CancelNotes.Prompt = Resources.ScreenText.CancelNotes;
    }
</script>
<div id="cancel-reason-dialog">
    <obbevo:DropDownWithLabel ID="CancelReason" runat="server" IncludeEmptyItem="true" />
    <obbevo:TextBoxWithLabel ID="CancelNotes" runat="server" TextMode="MultiLine" />
    <p id="cancel-reason-message" class="text-danger"></p>
    <a id="cancel-reason-back" href="#" onclick="location.href = emsCancelLink; return false;"><%= Resources.ScreenText.ReservationSummary %></a>
</div>
