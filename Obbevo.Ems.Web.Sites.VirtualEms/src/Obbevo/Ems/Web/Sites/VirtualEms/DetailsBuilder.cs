namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Resources;
    using System.Text;
    using System.Web;
    using Obbevo.Core;
    using Obbevo.Ems.Configuration;

    /// <summary>
    /// Writes a reservation confirmation as HTML from the confirmation data (vems_Common_GetConfirmation,
    /// vems_ViewReservationSummary_LoadData): ResDetails row 0 holds the reservation; Fields lists
    /// the reservation fields shown {FieldName, Label}; Transactions the booking lines {Date,
    /// TimeEventStart, TimeEventEnd, Location, Status, Price}; Items the template's messages
    /// {Symbol, MessageHTML}; Department and ConfirmationTitle (optional) head the page. Values come
    /// encoded from the data layer and are written as they are.
    /// </summary>
    public static class DetailsBuilder
    {
        /// <summary>
        /// The Summary format leaves out the reservation fields; showPricing adds the price column;
        /// forPrint leaves out the link to the reservation.
        /// </summary>
        public static string BuildConfirmation(DataSet ds, ResourceManager labels, string reservationLink, bool showPricing, bool forPrint, ConfirmationWebTemplateFormats format)
        {
            DataRow details = ds.Tables["ResDetails"].Rows[0];
            var html = new StringBuilder("<div class=\"confirmation\">");
            DataTable title = ds.Tables["ConfirmationTitle"];
            html.AppendFormat("<h2>{0}</h2>", title != null && title.Rows.Count > 0 ? title.Rows[0][0] : labels.GetString("Confirmation"));
            DataTable department = ds.Tables["Department"];
            if (department != null && department.Rows.Count > 0)
                html.AppendFormat("<div class=\"department\">{0}</div>", department.Rows[0][0]);

            if (format != ConfirmationWebTemplateFormats.Summary && ds.Tables["Fields"] != null)
            {
                html.Append("<table class=\"details\">");
                foreach (DataRow field in ds.Tables["Fields"].Rows)
                {
                    string name = field["FieldName"].ToString();
                    if (details.Table.Columns.Contains(name))
                        html.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>", field["Label"], details[name]);
                }
                html.Append("</table>");
            }

            html.AppendFormat("<table class=\"bookings\"><tr><th>{0}</th><th>{1}</th><th>{2}</th><th>{3}</th>",
                labels.GetString("Date"), labels.GetString("Time"), labels.GetString("Location"), labels.GetString("Status"));
            if (showPricing)
                html.AppendFormat("<th>{0}</th>", labels.GetString("Price"));
            html.Append("</tr>");
            foreach (DataRow booking in ds.Tables["Transactions"].Rows)
            {
                html.AppendFormat(CultureInfo.CurrentCulture, "<tr><td>{0:d}</td><td>{1:t} - {2:t}</td><td>{3}</td><td>{4}</td>",
                    booking["Date"].GetDate(), booking["TimeEventStart"].GetDate(), booking["TimeEventEnd"].GetDate(), booking["Location"], booking["Status"]);
                if (showPricing)
                    html.AppendFormat(CultureInfo.CurrentCulture, "<td>{0:C}</td>", booking["Price"] == DBNull.Value ? 0m : Convert.ToDecimal(booking["Price"], CultureInfo.InvariantCulture));
                html.Append("</tr>");
            }
            html.Append("</table>");

            foreach (DataRow item in ds.Tables["Items"].Rows)
                html.AppendFormat("<p class=\"message\">{0} {1}</p>", item["Symbol"], item["MessageHTML"]);

            if (!forPrint && !string.IsNullOrEmpty(reservationLink))
                html.AppendFormat("<p><a href=\"{0}\">{1}</a></p>", HttpUtility.HtmlAttributeEncode(reservationLink), labels.GetString("ReservationSummary"));
            return html.Append("</div>").ToString();
        }
    }
}
