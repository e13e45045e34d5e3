/*
 * Holds what a reservation edit view needs: bookings, template data, groups, contacts,
 * user-defined fields and billing details. The DataSet constructor fills the template model and
 * the billing and comment label strings from named tables. The private helpers turn user-defined
 * field rows and their item rows into models, matching items to a field by its ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Facilities;
using AutoMapper;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using System.Data;
using Obbevo.Ems.Categories;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.WebText;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Web;
using Newtonsoft.Json;
using Obbevo.Ems.Web.Sites.VirtualEms.Controllers;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class EditReservationModel
    {
        public EditReservationModel()
        {
        }
        /// <summary>
        /// Expects a BillingInfo table with at least one row and reads only the first. A DBNull
        /// cell becomes an empty string through ToString. The CommentLabel table may be empty,
        /// which yields string.Empty.
        /// </summary>
        public EditReservationModel(DataSet ds)
        {
            this.ProcessTemplateData = new EditReservationTemplateModel(ds);
            this.BillingReference = ds.Tables["BillingInfo"].Rows[0]["BillingReference"].ToString();
            this.PONumber = ds.Tables["BillingInfo"].Rows[0]["PONumber"].ToString();
            this.CommentLabel = ds.Tables["CommentLabel"].Rows.Count == 0 ? string.Empty : ds.Tables["CommentLabel"].Rows[0]["CommentLabel"].ToString();
        }

        public int ReservationId { get; set; }
        public IList<ReservationSummaryBookingModel> Bookings { get; set; }
        public string ReservationSummaryUrl { get; set; }
        public EditReservationTemplateModel ProcessTemplateData { get; set; }
        public IEnumerable<GroupDisplayModel> Groups { get; set; }
        public IEnumerable<ContactDisplayModel> Contacts { get; set; }
        public List<UserDefinedField> UserDefinedFields { get; set; }
        public string BillingReference { get; set; }
        public string PONumber { get; set; }
        public string CommentLabel { get; set; }
        public bool ShowBillingReferences { get; set; }
        public bool ShowPONumber { get; set; }
        public bool PromptForBillingReference { get; set; }
        public int ChangeCounter { get; set; }
        public ReservationDetailsModel Details { get; set; }

        /// <summary>
        /// Field&lt;T&gt; throws when a non-nullable column such as ID or Multiline holds DBNull,
        /// so the row must carry a value in every column read here. Required is stored as an
        /// integer, and any non-zero value means true. Children starts empty for callers to fill.
        /// </summary>
        private UserDefinedFieldModel BuildUdf(DataRow udfData, DataTable itemsTable)
        {
            return new UserDefinedFieldModel
            {
                ID = udfData.Field<int>("ID"),
                Prompt = udfData.Field<string>("Prompt"),
                FieldType = udfData.Field<short>("FieldType"),
                DefaultValue = udfData.Field<string>("DefaultValue"),
                Required = udfData.Field<int>("Required") != 0,
                Multiline = udfData.Field<bool>("Multiline"),
                AllowMultiSelect = udfData.Field<bool>("AllowMultiSelect"),
                ParentUDFTypeID = udfData.Field<int>("ParentUDFTypeID"),
                ParentUDFItemID = udfData.Field<int>("ParentUDFItemID"),
                Items = BuildUdfItemList(udfData.Field<int>("ID"), itemsTable),
                Children = new List<UserDefinedFieldModel>()
            };
        }
        private IEnumerable<UserDefinedFieldItemModel> BuildUdfItemList(int parentId, DataTable itemsTable)
        {
            var enumItemsTable = itemsTable.AsEnumerable();
            // Items whose UDFTypeID equals parentId are projected lazily, so the item table is
            // scanned again each time the result is enumerated. When nothing matches, an empty
            // list is returned instead.
            return enumItemsTable.Any((e) => { return e.Field<int>("UDFTypeId") == parentId; }) ? enumItemsTable.Where(e => e.Field<int>("UDFTypeID") == parentId).Select(e => new UserDefinedFieldItemModel
            {
                ID = e.Field<int>("ID"),
                ItemDescription = e.Field<string>("ItemDescription"),
                UDFTypeId = e.Field<int>("UDFTypeId"),
            }) : new List<UserDefinedFieldItemModel>();
        }
    }
}
