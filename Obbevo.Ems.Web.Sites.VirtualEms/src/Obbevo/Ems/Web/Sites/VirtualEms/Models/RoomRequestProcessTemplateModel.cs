using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// A process template's rules with its parameters, the user's saved options and the lists its
    /// room search offers. Built from a template load result: the template row (TemplateDetails,
    /// or RulesTemplate in the manage-bookings data), the parameters (Parameters or
    /// TemplateParameters), UserOptions and the lists; a table the result lacks leaves its part
    /// empty.
    /// </summary>
    public class RoomRequestProcessTemplateModel : ProcessTemplateModel
    {
        public RoomRequestProcessTemplateModel(DataSet ds)
        {
            DataTable template = ds.Tables["TemplateDetails"] ?? ds.Tables["RulesTemplate"];
            if (template != null && template.Rows.Count > 0)
            {
                loadTemplate(template.Rows[0]);
            }

            DataTable parameters = ds.Tables["Parameters"] ?? ds.Tables["TemplateParameters"];
            Parameters = parameters == null ? new ProcessTemplateParameterModel() : new ProcessTemplateParameterModel(parameters);

            UserOptions = new Dictionary<string, string>();
            if (ds.Tables["UserOptions"] != null)
            {
                foreach (DataRow row in ds.Tables["UserOptions"].Rows)
                {
                    UserOptions[row[0].ToString()] = row[1].ToString();
                }
            }

            Facilities = new List<FacilityModel>();
            if (ds.Tables["Facilities"] != null)
            {
                foreach (DataRow row in ds.Tables["Facilities"].Rows)
                {
                    Facilities.Add(new FacilityModel
                    {
                        Id = Obbevo.Core.Utilities.GetInt(row["BuildingId"]),
                        Code = Convert.ToString(value(row, "BuildingCode")),
                        Description = Convert.ToString(row["BuildingDescription"]),
                        TimeZoneId = Obbevo.Core.Utilities.GetInt(value(row, "TimeZoneId"), 0),
                        OptGroup = Convert.ToString(value(row, "OptGroup")),
                        OptType = Obbevo.Core.Utilities.GetInt(value(row, "OptType"), 0)
                    });
                }
            }

            Timezones = items(ds.Tables["Timezones"]);
            EventTypes = items(ds.Tables["EventTypes"]);
            Floors = items(ds.Tables["Floors"]);
            RoomTypes = items(ds.Tables["RoomTypes"]);
            Features = items(ds.Tables["Features"]);
            SetupTypes = items(ds.Tables["SetupTypes"]);
        }

        public ProcessTemplateParameterModel Parameters { get; set; }

        /// <summary>
        /// The user's saved choices for this template, by option name (e.g. "Location", "ResultsAs").
        /// </summary>
        public IDictionary<string, string> UserOptions { get; set; }

        /// <summary>
        /// OptType 2 marks a facility that only carries charges (used by service-only requests).
        /// </summary>
        public List<FacilityModel> Facilities { get; set; }

        /// <summary>
        /// The filter lists are drop-down rows: value in the first column, text in the second; a
        /// single row with Id -1 stands for "all".
        /// </summary>
        public List<BaseItemModel> Timezones { get; set; }
        public List<BaseItemModel> EventTypes { get; set; }
        public List<BaseItemModel> Floors { get; set; }
        public List<BaseItemModel> RoomTypes { get; set; }
        public List<BaseItemModel> Features { get; set; }
        public List<BaseItemModel> SetupTypes { get; set; }

        /// <summary>
        /// Each column of the template row sets the property of its name (case ignored); a column
        /// with no such property, or a null value, is skipped.
        /// </summary>
        private void loadTemplate(DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                PropertyInfo property = typeof(ProcessTemplateModel).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                object data = row[column];
                if (property == null || !property.CanWrite || data == DBNull.Value)
                {
                    continue;
                }
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(this, type.IsInstanceOfType(data) ? data : Convert.ChangeType(data, type, CultureInfo.InvariantCulture), null);
            }
        }

        private static object value(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column] : null;
        }

        private static List<BaseItemModel> items(DataTable table)
        {
            var list = new List<BaseItemModel>();
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    list.Add(new BaseItemModel { Id = Obbevo.Core.Utilities.GetInt(row[0]), Description = Convert.ToString(row[1]) });
                }
            }
            return list;
        }
    }
}
