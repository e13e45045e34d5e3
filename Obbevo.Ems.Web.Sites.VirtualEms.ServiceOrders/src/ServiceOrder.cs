/*
 * Holds one service order: its category, service type, time window, estimated count, flags, detail
 * lines and user-defined field answers. It can be created empty, from a category id, or from a
 * data row, and optional columns in that row are read only when the table has them. TopLevelSods,
 * RunningTotal and ToResourcesXml are all computed from ServiceOrderDetails when they are read.
 * UdfsToXml turns the Udfs answers into an XML fragment, which ServiceOrdersCollection embeds in
 * its order XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Obbevo.Core;
using Twm = Obbevo.Ems.Categories;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders
{
    [Serializable]
    public class ServiceOrder
    {
        public ServiceOrder() { }

        /// <summary>
        /// ServiceOrderId, Category, ServiceType, TimeStart, TimeEnd, EstimatedCount and
        /// ResourceCategoryTypeCode are read without a column check, so the row's table must
        /// contain them. Every later column is guarded by Columns.Contains, and a missing one
        /// leaves its field at its default of false or 0.
        /// </summary>
        public ServiceOrder(DataRow details)
        {
            if (details == null)
            {
                throw new ArgumentNullException("details", "The details row cannont be null");
            }
            _id = Utilities.GetInt(details["ServiceOrderId"]);
            _category = details["Category"].ToString();
            _serviceType = details["ServiceType"].ToString();
            if (details.Table.Columns.Contains("ServiceTypeId"))
            {
                // This is a direct unboxing cast rather than a Utilities call, so the column value
                // must be a non-null int.
                _serviceTypeId = (int)details["ServiceTypeId"];
            }
            // A null time leaves the field at DateTime.MinValue. ServiceOrdersCollection.ToXml
            // treats that value as an order with no time.
            if (details["TimeStart"] != DBNull.Value)
            {
                _timeStart = Utilities.GetDate(details["TimeStart"]);
            }
            if (details["TimeEnd"] != DBNull.Value)
            {
                _timeEnd = Utilities.GetDate(details["TimeEnd"]);
            }
            _estimatedCount = Utilities.GetInt(details["EstimatedCount"]);
            // Enum.Parse accepts a member name or a numeric string, and throws if the text matches
            // neither.
            _categoryTypeCode = (CategoryTypeCodes)Enum.Parse(typeof(CategoryTypeCodes), details["ResourceCategoryTypeCode"].ToString());
            if (details.Table.Columns.Contains("HasUdfs"))
            {
                _hasUdfs = Utilities.GetBool(details["HasUdfs"]);
            }
            if (details.Table.Columns.Contains("CanEdit"))
            {
                // Any nonzero value allows editing.
                _editAllowed = (Utilities.GetInt(details["CanEdit"]) != 0);
            }
            if (details.Table.Columns.Contains("CategoryId"))
            {
                _categoryId = Utilities.GetInt(details["CategoryId"]);
            }
            if (details.Table.Columns.Contains("ShowPricing"))
            {
                // Only a positive value turns pricing on, so 0 and negative values both leave it
                // off.
                _showPricing = Utilities.GetInt(details["ShowPricing"]) > 0;
            }

            if (details.Table.Columns.Contains("ExternalService"))
            {
                _externalService = Utilities.GetBool(details["ExternalService"]);
            }

            if (details.Table.Columns.Contains("RoomResourceId"))
            {
                this.RoomResourceId = Utilities.GetInt(details["RoomResourceId"]);
            }

            if (details.Table.Columns.Contains("MinAmount"))
            {
                // Conversion uses the invariant culture, so a text value such as "1.5" is read the
                // same way on any server locale.
                this.MinAmount = Convert.ToDecimal(details["MinAmount"], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public decimal MinAmount
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed on every read by adding the NetPrice of top-level details only. For example,
        /// a top-level detail of 10, its package child of 2 and another top-level detail of 5 give
        /// 15.
        /// </summary>
        public decimal RunningTotal
        {
            get
            {
                decimal total = 0;
                foreach (ServiceOrderDetail topLevelSod in this.TopLevelSods)
                {
                    total += topLevelSod.NetPrice;
                }
                return total;
            }
        }

        /// <summary>
        /// Only the data row constructor sets this.
        /// </summary>
        public int RoomResourceId { get; private set; }

        private bool _externalService;
        public bool ExternalService
        {
            get { return _externalService; }
            set { _externalService = value; }
        }

        private bool _showPricing;
        public bool ShowPricing
        {
            get { return _showPricing; }
            set { _showPricing = value; }
        }

        private bool _editAllowed = false;
        public bool EditAllowed
        {
            get { return _editAllowed; }
            set { _editAllowed = value; }
        }

        private bool _hasUdfs = false;
        public bool HasUdfs
        {
            get { return _hasUdfs; }
            set { _hasUdfs = value; }
        }

        public bool IsVideoConference { get; set; }

        /// <summary>
        /// Chains to the two-argument constructor with the video conference flag off.
        /// </summary>
        public ServiceOrder(int categoryId) : this(categoryId, false) {}

        public ServiceOrder(int categoryId, bool isVideoConfernce)
        {
            this._categoryId = categoryId;
            this.IsVideoConference = isVideoConfernce;
        }

        private int _id = 0;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public bool RequireServiceTimes { get; set; }

        private string _category = null;
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        private string _serviceType;
        public string ServiceType
        {
            get { return _serviceType; }
            set { _serviceType = value; }
        }

        private DateTime _timeStart = DateTime.MinValue;
        public DateTime TimeStart
        {
            get { return _timeStart; }
            set { _timeStart = value; }
        }

        private DateTime _timeEnd = DateTime.MinValue;
        public DateTime TimeEnd
        {
            get { return _timeEnd; }
            set { _timeEnd = value; }
        }

        private int _estimatedCount = 0;
        public int EstimatedCount
        {
            get { return _estimatedCount; }
            set { _estimatedCount = value; }
        }

        private int _categoryId = 0;
        public int CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        private int _serviceTypeId;
        public int ServiceTypeId
        {
            get { return _serviceTypeId; }
            set { _serviceTypeId = value; }
        }

        public int InstanceCount { get; set; }

        private CategoryTypeCodes _categoryTypeCode;
        public CategoryTypeCodes CategoryTypeCode
        {
            get { return _categoryTypeCode; }
            set { _categoryTypeCode = value; }
        }

        public bool BillingReferenceRequired { get; set; }

        public bool PONumberRequired { get; set; }

        /// <summary>
        /// Starts as an empty list, so TopLevelSods, RunningTotal and ToResourcesXml work before
        /// anything is loaded.
        /// </summary>
        private List<ServiceOrderDetail> _serviceOrderDetails = new List<ServiceOrderDetail>();
        public List<ServiceOrderDetail> ServiceOrderDetails
        {
            get { return _serviceOrderDetails; }
            set { _serviceOrderDetails = value; }
        }

        /// <summary>
        /// Builds a new collection on every read, so adding to the result does not change
        /// ServiceOrderDetails. Assigning a value to this property has no effect.
        /// </summary>
        public ServiceOrderDetailsCollection TopLevelSods
        {
            get
            {
                ServiceOrderDetailsCollection topSods = new ServiceOrderDetailsCollection();
                foreach (ServiceOrderDetail sod in this.ServiceOrderDetails)
                {
                    // A PackageSodId of 0 marks a detail that does not belong to a package.
                    if (sod.PackageSodId == 0)
                    {
                        topSods.Add(sod);
                    }
                }

                return topSods;
            }
            set {}
        }

        /// <summary>
        /// Rooms and Lodging orders produce two spans: the category, then the start and end in
        /// short time format followed by the service type. Every other category type returns the
        /// bare category text without a span.
        /// </summary>
        public string ReservationSummaryCategoryDisplay
        {
            get
            {
                StringBuilder str = new StringBuilder();
                switch (CategoryTypeCode)
                {
                    case CategoryTypeCodes.Lodging:
                    case CategoryTypeCodes.Rooms:
                        str.AppendFormat("<span>{0}</span>", Category);
                        str.AppendFormat("<span>{0:t} - {1:t} {2}</span>", TimeStart, TimeEnd, ServiceType);
                        break;
                    default:
                        str.AppendFormat("{0}", Category);
                        break;
                }
                return str.ToString();
            }
        }

        private List<UserDefinedField> _udfs = new List<UserDefinedField>();
        public List<UserDefinedField> Udfs
        {
            get { return _udfs; }
            set { _udfs = value; }
        }

        /// <summary>
        /// Writes one resource element for every detail, package children included, with the id and
        /// quantity formatted in the invariant culture.
        /// </summary>
        public string ToResourcesXml()
        {
            StringBuilder xmlStr = new StringBuilder();
            System.Xml.XmlTextWriter writer = XmlHelper.GetWriter(xmlStr, "resources");
            foreach (ServiceOrderDetail sod in this.ServiceOrderDetails)
            {
                writer.WriteStartElement("resource");
                writer.WriteAttributeString("id", sod.ResourceId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("quantity", sod.Quantity.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            XmlHelper.CleanUpWriter(writer);

            return xmlStr.ToString();
        }

        /// <summary>
        /// Passes true for includeHeader.
        /// </summary>
        public string UdfsToXml()
        {
            return this.UdfsToXml(true);
        }

        /// <summary>
        /// ServiceOrdersCollection.ToXml calls this with includeHeader false, because it inserts
        /// the result as raw text inside an so element.
        /// </summary>
        public string UdfsToXml(bool includeHeader)
        {
            StringBuilder xmlStr = new StringBuilder();
            System.Xml.XmlWriter writer = XmlHelper.GetWriter(xmlStr, "udfs", includeHeader);
            foreach (UserDefinedField udf in this.Udfs)
            {
                writer.WriteStartElement("udf");
                writer.WriteAttributeString("udfId", udf.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("answer", udf.Answer);
                writer.WriteEndElement();
            }
            XmlHelper.CleanUpWriter(writer);

            return xmlStr.ToString();
        }
    }
}
