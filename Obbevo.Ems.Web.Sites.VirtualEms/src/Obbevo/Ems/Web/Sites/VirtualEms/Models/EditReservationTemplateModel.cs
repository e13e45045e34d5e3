/*
 * Builds the model for editing a reservation's process template. It is either empty or filled from
 * a DataSet whose named tables supply the template parameters, the add-group and add-contact
 * permissions with the template id, and the selectable event types.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class EditReservationTemplateModel : ProcessTemplateModel
    {
        /// <summary>
        /// Sets EventTypes and Parameters to empty objects so that neither is null on a newly made
        /// model.
        /// </summary>
        public EditReservationTemplateModel()
        {
            EventTypes = new List<BaseItemModel>();
            Parameters = new ProcessTemplateParameterModel();
        }

        /// <summary>
        /// Expects a TemplateParameters table, a SecurityTemplateSettings table whose row 0 is the
        /// only row read, and an EventTypes table with ID and Description columns. A missing table
        /// or an empty settings table throws, and so does a DBNull ID, because Field&lt;int&gt;
        /// cannot return null.
        /// </summary>
        public EditReservationTemplateModel(DataSet ds)
        {
            Parameters = new ProcessTemplateParameterModel(ds.Tables["TemplateParameters"]);

            AllowAddGroups = Obbevo.Core.Utilities.GetBool(ds.Tables["SecurityTemplateSettings"].Rows[0]["AllowAddGroups"]);
            AllowAddContacts = Obbevo.Core.Utilities.GetBool(ds.Tables["SecurityTemplateSettings"].Rows[0]["AllowAddContacts"]);
            ProcessTemplateId = Obbevo.Core.Utilities.GetInt(ds.Tables["SecurityTemplateSettings"].Rows[0]["ProcessTemplateId"]);

            EventTypes = ds.Tables["EventTypes"].AsEnumerable()
                .Select(f => new BaseItemModel { Id = f.Field<int>("ID"), Description = f.Field<string>("Description") })
                .ToList();
        }

        public int ProcessTemplateId { get; set; }

        public ProcessTemplateParameterModel Parameters { get; set; }

        public IEnumerable<BaseItemModel> EventTypes { get; set; }

        public bool AllowAddGroups { get; set; }

        public bool AllowAddContacts { get; set; }
    }
}
