/*
 * Gathers what a room request needs from one DataSet: process template settings, an existing
 * reservation and its bookings when present, a booking count, selectable groups and contacts,
 * billing defaults, a comment label and reservation user-defined fields. The DataSet constructor
 * maps each named table into display models. Some tables are optional and checked with Contains,
 * while the others are read unconditionally and must exist. BuildUdf and BuildUdfItemList turn a
 * user-defined field definition row and its item rows into a model with an item list.
 */
using Obbevo.Ems.UserDefinedFields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class RoomRequestBaseModel
    {
        /// <summary>
        /// Only UserDefinedFields starts as an empty list; every other reference property stays
        /// null.
        /// </summary>
        public RoomRequestBaseModel()
        {
            UserDefinedFields = new List<UserDefinedField>();
        }

        public RoomRequestBaseModel(DataSet ds)
        {
            // Template settings are parsed by RoomRequestProcessTemplateModel from the same
            // DataSet.
            ProcessTemplateData = new RoomRequestProcessTemplateModel(ds);

            // ReservationDetails is optional. When the table is absent the property stays null,
            // and when it is present only its first row is used, with FirstOrDefault giving null
            // for an empty table.
            if (ds.Tables.Contains("ReservationDetails"))
            {
                ReservationDetails = ds.Tables["ReservationDetails"].AsEnumerable()
                    .Select(r => new ReservationBaseModel
                    {
                        ReservationId = r.Field<int>("ReservationID"),
                        EventName = r.Field<string>("EventName")
                    }).FirstOrDefault();
            }

            if (ds.Tables.Contains("BookingDetails"))
            {
                // There is no ToList here, so Bookings is a deferred query: rows are converted
                // each time it is enumerated. A DBNull in any int or DateTime column throws
                // InvalidCastException at that point, not during construction. An absent table
                // leaves Bookings null rather than empty.
                Bookings = ds.Tables["BookingDetails"].AsEnumerable()
                .Select(g => new RoomRequestBookingModel
                {
                    Id = g.Field<int>("ID"),
                    ReservationId = g.Field<int>("ReservationID"),
                    EventName = g.Field<string>("EventName"),
                    EventTypeId = g.Field<int>("EventTypeID"),
                    RoomId = g.Field<int>("RoomID"),
                    BuildingId = g.Field<int>("BuildingID"),
                    RoomCode = g.Field<string>("RoomCode"),
                    RoomDescription = g.Field<string>("RoomDescription"),
                    BuildingCode = g.Field<string>("BuildingCode"),
                    BuildingDescription = g.Field<string>("BuildingDescription"),
                    EventStart = g.Field<DateTime>("TimeEventStart"),
                    EventEnd = g.Field<DateTime>("TimeEventEnd"),
                    TimeBookingStart = g.Field<DateTime>("TimeBookingStart"),
                    TimeBookingEnd = g.Field<DateTime>("TimeBookingEnd"),
                    TimeZoneId = g.Field<int>("TimeZoneId"),
                    GroupId = g.Field<int>("GroupID"),
                    GroupName = g.Field<string>("GroupName"),
                    SetupCount = g.Field<int>("SetupCount"),
                    SetupTypeId = g.Field<int>("SetupTypeID"),
                    BillingReference = g.Field<string>("BillingReference"),
                    PONumber = g.Field<string>("PONumber"),
                    MinCapacity = g.Field<int>("MinCapacity"),
                    Capacity = g.Field<int>("Capacity")
                });
            }

            // Only cell [0][0] is read, and it is unboxed straight to int. An empty table throws,
            // and so does a long or DBNull value. An absent table leaves CountOfBookings at 0.
            if (ds.Tables.Contains("CountOfBookings"))
            {
                CountOfBookings = (int)ds.Tables["CountOfBookings"].Rows[0][0];
            }

            // Groups, Contacts, BillingInfo and CommentLabel get no Contains check, so each must
            // be present or construction throws.
            Groups = ds.Tables["Groups"].AsEnumerable()
                .Select(g => new GroupDisplayModel
                {
                    Id = g.Field<int>("GroupId"),
                    Name = g.Field<string>("GroupName"),
                    BillingReference = g.Field<string>("BillingReference"),
                    PONumber = g.Field<string>("PONumber"),
                    City = g.Field<string>("GroupCity"),
                    GroupType = g.Field<string>("GroupType"),
                }).ToList();

            // Column names differ from property names here: Phone and Fax fill PhoneOne and
            // PhoneTwo, and PhoneLabel and FaxLabel fill their labels. IsDefault must be a
            // non-null bool.
            Contacts = ds.Tables["Contacts"].AsEnumerable()
                .Select(g => new ContactDisplayModel
                {
                    Id = g.Field<int>("ContactId"),
                    Name = g.Field<string>("Contact"),
                    PhoneOne = g.Field<string>("Phone"),
                    PhoneTwo = g.Field<string>("Fax"),
                    Email = g.Field<string>("EmailAddress"),
                    IsDefault = g.Field<bool>("IsDefault"),
                    PhoneOneLabel = g.Field<string>("PhoneLabel"),
                    PhoneTwoLabel = g.Field<string>("FaxLabel"),
                }).ToList();

            // BillingInfo must have at least one row. ToString turns a DBNull cell into an empty
            // string, not null.
            BillingReference = ds.Tables["BillingInfo"].Rows[0]["BillingReference"].ToString();
            PONumber = ds.Tables["BillingInfo"].Rows[0]["PONumber"].ToString();

            // Unlike BillingInfo, an empty CommentLabel table is allowed and gives an empty label.
            CommentLabel = ds.Tables["CommentLabel"].Rows.Count == 0 ?
                string.Empty : ds.Tables["CommentLabel"].Rows[0]["CommentLabel"].ToString();

            // Definitions and their items are loaded from two tables. The collection itself is
            // then stored, since UserDefinedFieldsCollection is assignable to
            // List<UserDefinedField>.
            var collection = new UserDefinedFieldsCollection();
            collection.LoadCollectionFromTables(ds.Tables["ReservationUdfs"], ds.Tables["ReservationUdfItems"]);

            UserDefinedFields = collection;
        }

        public ReservationBaseModel ReservationDetails { get; set; }

        public RoomRequestProcessTemplateModel ProcessTemplateData { get; set; }

        public IEnumerable<RoomRequestBookingModel> Bookings { get; set; }

        public IEnumerable<BookingModel> BookingDetails { get; set; }

        public IEnumerable<GroupDisplayModel> Groups { get; set; }

        public IEnumerable<ContactDisplayModel> Contacts { get; set; }

        public List<UserDefinedField> UserDefinedFields { get; set; }

        public string BillingReference { get; set; }

        public string PONumber { get; set; }

        public string CommentLabel { get; set; }

        public int CountOfBookings { get; set; }

        /// <summary>
        /// Maps one definition row to a model. Required comes from an int column and is true for
        /// any non-zero value, so 2 gives true and 0 gives false. FieldType is read as short, and
        /// Children starts empty. Items are the rows of itemsTable whose type id equals this row's
        /// ID.
        /// </summary>
        private UserDefinedFieldModel BuildUdf(DataRow udfData, DataTable itemsTable)
        {
            return new UserDefinedFieldModel
            {
                ID = udfData.Field<int>("ID"),
                Prompt = udfData.Field<string>("Prompt"),
                FieldType = udfData.Field<short>("FieldType"),
                DefaultValue = udfData.Field<string>("DefaultValue"),
                Required = (udfData.Field<int>("Required") == 0 ? false : true),
                Multiline = udfData.Field<bool>("Multiline"),
                AllowMultiSelect = udfData.Field<bool>("AllowMultiSelect"),
                ParentUDFTypeID = udfData.Field<int>("ParentUDFTypeID"),
                ParentUDFItemID = udfData.Field<int>("ParentUDFItemID"),
                Items = BuildUdfItemList(udfData.Field<int>("ID"), itemsTable),
                Children = new List<UserDefinedFieldModel>()
            };
        }

        /// <summary>
        /// Returns the matching items as a deferred query, or a new empty list when none match.
        /// </summary>
        private IEnumerable<UserDefinedFieldItemModel> BuildUdfItemList(int parentId, DataTable itemsTable)
        {
            var items = itemsTable.AsEnumerable();

            // Any scans the table once, and the returned query scans it again on every
            // enumeration. Because the result is not materialized, later changes to itemsTable
            // show up in it.
            if (items.Any(e => e.Field<int>("UDFTypeId") == parentId))
            {
                return items.Where(e => e.Field<int>("UDFTypeID") == parentId)
                    .Select(e => new UserDefinedFieldItemModel
                    {
                        ID = e.Field<int>("ID"),
                        ItemDescription = e.Field<string>("ItemDescription"),
                        UDFTypeId = e.Field<int>("UDFTypeId")
                    });
            }

            return new List<UserDefinedFieldItemModel>();
        }
    }
}
