using System;
using System.Web.UI.WebControls;
using Obbevo.Ems.Configuration;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    /// <summary>
    /// Grid of the attendees of an attendee category (the category's service order details): name,
    /// company, email, phone, visitor and notes, headed with the site's attendee labels. Notes
    /// arrive with their line breaks already turned into markup.
    /// </summary>
    public class AttCatGrid : ObbevoGridView
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Columns declared in the markup are kept; without any the grid makes its own.
            if (Columns.Count == 0)
            {
                AutoGenerateColumns = false;
                GridColumns.Add(this, "ResourceDescription", EmsParameters.AttendeeNameLabel, null, null);
                GridColumns.Add(this, "CompanyName", EmsParameters.AttendeeCompanyLabel, null, null);
                GridColumns.Add(this, "EmailAddress", EmsParameters.AttendeeEmailLabel, null, null);
                GridColumns.Add(this, "Phone", EmsParameters.AttendeePhoneLabel, null, null);
                Columns.Add(new CheckBoxField { DataField = "ExternalAttendee", HeaderText = EmsParameters.AttendeeVisitorLabel, ReadOnly = true });
                GridColumns.Add(this, "Notes", EmsParameters.AttendeeNotesLabel, null, null).HtmlEncode = false;
            }
        }
    }
}
