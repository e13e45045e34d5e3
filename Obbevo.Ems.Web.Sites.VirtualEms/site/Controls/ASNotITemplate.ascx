<%@ Control Language="C#" Inherits="ASNotITemplate" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%-- A note for a notes category; the page script reads the note through NotesBoxClientId. --%>
<fieldset class="note-entry">
    <legend><asp:Literal ID="CatLegend" runat="server" /></legend>
    <obbevo:HelpButton ID="CategoryHelp" runat="server" LookupKey="VEMSCategoryGroupsHelp" />
    <obbevo:ObbevoTextBox ID="NoteBox" runat="server" TextMode="MultiLine" CssClass="form-control" />
</fieldset>
