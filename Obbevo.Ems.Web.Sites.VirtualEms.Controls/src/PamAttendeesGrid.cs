/*
 * Adds column filtering and an add-attendee action to a grid of attendees. On postback, OnLoad
 * hides every bound column whose data field is not in the pipe-separated
 * EmsParameters.PamAttendeeColumnNames list, though Email and DisplayName are exempt. For each
 * data row, OnRowDataBound wires the row's AddAttendee image button to the client addAttendee
 * function. It passes the row's email, its distribution-list flag as 1 or 0, and its display name,
 * with both strings JavaScript-encoded. The current principal is read once and cached for later
 * access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Security;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    public class PamAttendeesGrid : ObbevoGridView
    {
        private ObbevoPrincipal _currentUser;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Filtering happens only on postback, so the first render shows the columns exactly as
            // they are declared.
            if (Page.IsPostBack == true)
            {
                // The list match uses List.Contains, which is exact and case-sensitive, while
                // Email and DisplayName are matched without regard to case. For example, a setting
                // of "Phone|Title" keeps the Phone and Title bound columns plus Email and
                // DisplayName. Columns that are not BoundField, such as template columns, are
                // never hidden here.
                var columnsToShow = new List<string>(EmsParameters.PamAttendeeColumnNames.Split('|'));

                foreach (DataControlField column in this.Columns)
                {
                    BoundField field = column as BoundField;
                    if (field != null && !columnsToShow.Contains(field.DataField) &&
                        StringComparer.InvariantCultureIgnoreCase.Compare(field.DataField, "Email") != 0 &&
                        StringComparer.InvariantCultureIgnoreCase.Compare(field.DataField, "DisplayName") != 0)
                    {
                        column.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Hides only the first BoundField whose DataField matches exactly, with case-sensitive
        /// ordinal equality, then stops. If nothing matches, it does nothing.
        /// </summary>
        private void hideColumnByDatafield(string dataField)
        {
            for (int x = 0; x < this.Columns.Count; x++)
            {
                BoundField gridViewField = this.Columns[x] as BoundField;
                if (gridViewField != null && gridViewField.DataField == dataField) 
                {
                    this.Columns[x].Visible = false;
                    break;
                }
            }
        }

        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);

            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    DataRowView row = e.Row.DataItem as DataRowView;

                    // Rows whose template has no AddAttendee image button get no client script.
                    if (e.Row.FindControl("AddAttendee") as ImageButton != null)
                    {
                        ImageButton addAttendeeButton = e.Row.FindControl("AddAttendee") as ImageButton;
                        addAttendeeButton.OnClientClick = string.Format("return addAttendee(\"{0}\", {1}, \"{2}\");", escapeQuotes(row["Email"].ToString()), Obbevo.Core.Utilities.GetBool(row["IsDistributionList"]) ? 1 : 0, escapeQuotes(row["DisplayName"].ToString()));
                    }
                    break;

            }
        }

        /// <summary>
        /// Encodes for use inside a JavaScript string literal, escaping quotes, backslashes and
        /// control characters, but it does not add the surrounding quotes. Callers supply those in
        /// the format string.
        /// </summary>
        private string escapeQuotes(string toEscape)
        {
            return HttpUtility.JavaScriptStringEncode(toEscape);
        }

        /// <summary>
        /// Caches Thread.CurrentPrincipal only when it is an ObbevoPrincipal. Otherwise it returns
        /// null and reads the principal again on the next access.
        /// </summary>
        private ObbevoPrincipal currentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = System.Threading.Thread.CurrentPrincipal as ObbevoPrincipal;
                }
                return _currentUser;
            }
        }
    }
}
