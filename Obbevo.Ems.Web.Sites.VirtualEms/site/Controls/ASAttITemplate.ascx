<%@ Control Language="C#" Inherits="ASAttITemplate" %>
<%@ Register TagPrefix="obbevo" Namespace="Obbevo.Web.Controls" Assembly="Obbevo.Web.Controls" %>
<%@ Register TagPrefix="vems" Namespace="Obbevo.Ems.Web.Sites.VirtualEms.Controls" Assembly="Obbevo.Ems.Web.Sites.VirtualEms.Controls" %>
<%-- An attendee for an attendee category (name, company, e-mail, phone, notes, visitor, in that order for the page script) and
     the page script's applyToOtherBookings. --%>
<script runat="server">
    // Captions from the site's attendee labels and the string resources (Mono's resource expressions cannot reach the precompiled ones).
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        AttendeeName.Prompt = Obbevo.Ems.Configuration.EmsParameters.AttendeeNameLabel;
        CompanyName.Prompt = Obbevo.Ems.Configuration.EmsParameters.AttendeeCompanyLabel;
        Email.Prompt = Obbevo.Ems.Configuration.EmsParameters.AttendeeEmailLabel;
        Phone.Prompt = Obbevo.Ems.Configuration.EmsParameters.AttendeePhoneLabel;
        Notes.Prompt = Obbevo.Ems.Configuration.EmsParameters.AttendeeNotesLabel;
        IsVisitor.Text = Obbevo.Ems.Configuration.EmsParameters.AttendeeVisitorLabel;
        ApplyToOtherBookings.Text = Resources.ScreenText.ApplyToAdditionalBookings;
    }
</script>
<fieldset class="attendee-entry">
    <legend><asp:Literal ID="CatLegend" runat="server" /></legend>
    <vems:AttCatGrid ID="ExistingAttendees" runat="server" CssClass="table" />
    <obbevo:TextBoxWithLabel ID="AttendeeName" runat="server" EmsDataId="attendeeName" />
    <obbevo:TextBoxWithLabel ID="CompanyName" runat="server" EmsDataId="companyName" />
    <obbevo:TextBoxWithLabel ID="Email" runat="server" EmsDataId="email" />
    <obbevo:TextBoxWithLabel ID="Phone" runat="server" EmsDataId="phone" />
    <obbevo:TextBoxWithLabel ID="Notes" runat="server" EmsDataId="notes" />
    <obbevo:ObbevoCheckBox ID="IsVisitor" runat="server" />
    <asp:Button ID="ApplyToOtherBookings" runat="server" CssClass="btn btn-default apply-to-other-bookings" UseSubmitBehavior="false" OnClientClick="return applyToOtherBookings();" />
</fieldset>
