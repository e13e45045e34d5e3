/*
 * Builds one service-order line item, either from a DataRowView row or from a resource id alone.
 * The row constructors call load, which reads a fixed set of columns directly and the others only
 * when the source table has them, turning line breaks in notes and instructions into HTML breaks.
 * The fullest constructor then attaches resource groups taken from a separate table, filtered by
 * the ResourceId that load just set and ordered by SeqNo. The resource-id constructors skip load,
 * so Id stays 0 and ResourceGroups stays null. Instances sort by SeqNo through CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obbevo.Core;
using Twm = Obbevo.Ems.Categories;

namespace Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders
{
    [Serializable]
    public class ServiceOrderDetail : IComparable<ServiceOrderDetail>
    {
        /// <summary>
        /// ResourceItems and PackageResources start as empty lists from their initializers, but
        /// ResourceGroups stays null until assigned.
        /// </summary>
        public ServiceOrderDetail() {}

        /// <summary>
        /// Loads the row only, so EditAllowed keeps its false default and ResourceGroups stays
        /// null.
        /// </summary>
        public ServiceOrderDetail(DataRowView details)
        {
            load(details);
        }

        /// <summary>
        /// Passing null tables means ResourceGroups becomes an empty list rather than null.
        /// </summary>
        public ServiceOrderDetail(DataRowView details, bool editAllowed)
            : this(details, editAllowed, null, null) { }

        public ServiceOrderDetail(DataRowView details, bool editAllowed, DataTable resourceGroups, DataTable resourceItems)
        {
            // load must run first, because the group filter below uses ResourceId and each group
            // is given this.Id, both of which load sets.
            this.load(details);
            this.EditAllowed = editAllowed;

            this.ResourceGroups = new List<Twm.ResourceGroup>();

            if (resourceGroups != null)
            {
                //-- get all of the resource groups
                DataView groupsView = new DataView(resourceGroups, "ResourceId = " + this.ResourceId, "SeqNo ASC", DataViewRowState.CurrentRows);
                // For ResourceId 17 the filter is "ResourceId = 17", so only matching current rows
                // are visited, in ascending SeqNo order. If the row had no ResourceId, the value
                // is 0 and only groups with ResourceId 0 match.
                foreach (DataRowView groupRow in groupsView)
                {
                    // resourceItems is passed through unchanged and may be null when the caller
                    // supplies only groups.
                    this.ResourceGroups.Add(new Twm.ResourceGroup(groupRow, resourceItems, this.Id));
                }
            }
        }

        public ServiceOrderDetail(int resourceId) : this(resourceId, 0, false) { }

        public ServiceOrderDetail(int resourceId, bool isVideoConference) : this(resourceId, 0, isVideoConference) { }

        public ServiceOrderDetail(int resourceId, int packageResourceId) : this (resourceId, packageResourceId, false) {}

        /// <summary>
        /// None of these constructors reads a row, so Id, SeqNo and the text fields keep their
        /// defaults and ResourceGroups is null.
        /// </summary>
        public ServiceOrderDetail(int resourceId, int packageResourceId, bool isVideoConference)
        {
            this._resourceId = resourceId;
            this.PackageResourceId = packageResourceId; 
            this.IsVideoConference = isVideoConference;
        }

        /// <summary>
        /// Set only through the constructors or by callers; load fills PackageSodId instead.
        /// </summary>
        public int PackageResourceId { get; set; }

        public bool IsVideoConference { get; set; }

        /// <summary>
        /// Example: "a\r\nb\rc" becomes "a&lt;br /&gt;b&lt;br /&gt;c".
        /// </summary>
        private string replaceLinesWithBreaks(string dataValue)
        {
            // "\r\n" and "\n\r" are replaced first so each pair becomes one break rather than two.
            return dataValue.Replace("\r\n", "<br />").Replace("\n\r", "<br />").Replace("\n", "<br />").Replace("\r", "<br />");
        }

        /// <summary>
        /// The notes and instructions columns are read without a DBNull check, so null values
        /// become empty strings.
        /// </summary>
        private void load(DataRowView details)
        {
            // These columns are read without a Columns.Contains check, so the row must carry them;
            // a missing column makes the DataRowView indexer throw.
            this._id = Utilities.GetInt(details["ServiceOrderDetailId"]);
            this._resourceDescription = details["ResourceDescription"].ToString();
            this._notes = this.replaceLinesWithBreaks(details["Notes"].ToString());
            this._specialInstructions = this.replaceLinesWithBreaks(details["SpecialInstructions"].ToString());
            // When Quantity is DBNull the field keeps its initial 0, which then allows the marker
            // check below to clear the instructions.
            if (details["Quantity"] != DBNull.Value)
            {
                this._quantity = Utilities.GetDouble(details["Quantity"]);
            }

            // The "ZeroQuantityMessage" marker text is cleared when quantity is zero so it is not
            // shown as instructions.
            if (this._quantity == 0 && this._specialInstructions == "ZeroQuantityMessage")
            {
                this._specialInstructions = string.Empty;
            }

            // Columns guarded by Contains are optional, so rows from narrower queries still load
            // and the missing values keep their field defaults.
            if (details.Row.Table.Columns.Contains("UnitPrice") && details["UnitPrice"] != DBNull.Value)
            {
                this._unitPrice = Utilities.GetDouble(details["UnitPrice"]);
            }
            this._seqNo = Utilities.GetInt(details["SeqNo"]);

            if (details.Row.Table.Columns.Contains("ResourcePrice"))
            {
                this._resourcePrice = details["ResourcePrice"].ToString();
            }
            // ResourceId is overwritten only by a non-null value, so an absent or null column
            // leaves 0.
            if (details.Row.Table.Columns.Contains("ResourceId") && details["ResourceId"] != DBNull.Value)
            {
                this._resourceId = Utilities.GetInt(details["ResourceId"]);
            }
            if (details.Row.Table.Columns.Contains("RatePlanId"))
            {
                this._ratePlanId = Utilities.GetInt(details["RatePlanId"]);
            }
            if (details.Row.Table.Columns.Contains("CompanyName"))
            {
                this._companyName = details["CompanyName"].ToString();
            }
            if (details.Row.Table.Columns.Contains("EmailAddress"))
            {
                this._email = details["EmailAddress"].ToString();
            }
            if (details.Row.Table.Columns.Contains("Phone"))
            {
                this._phone = details["Phone"].ToString();
            }
            if (details.Row.Table.Columns.Contains("ExternalAttendee"))
            {
                this._externalAttendee = Utilities.GetBool(details["ExternalAttendee"]);
            }
            if (details.Row.Table.Columns.Contains("IsRoomFeatureResource"))
            {
                this.IsRoomFeatureResource = Utilities.GetBool(details["IsRoomFeatureResource"]);
            }

            if (details.Row.Table.Columns.Contains("PackageSodId"))
            {
                this.PackageSodId = Utilities.GetInt(details["PackageSodId"]);
            }

            // Invariant-culture conversion; a DBNull in this column leaves NetPrice at zero.
            if (details.Row.Table.Columns.Contains("NetPrice") && details["NetPrice"] != DBNull.Value)
            {
                this.NetPrice = Convert.ToDecimal(details["NetPrice"], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public decimal NetPrice { get; set; }

        public int PackageSodId { get; set; }

        public List<Twm.ResourceGroup> ResourceGroups { get; set; }

        public bool IsRoomFeatureResource { get; set; }

        private bool _externalAttendee;
        public bool ExternalAttendee
        {
            get { return _externalAttendee; }
            set { _externalAttendee = value; }
        }

        /// <summary>
        /// Not read by load; only callers set this and AttendeeName.
        /// </summary>
        public bool CheckedIn { get; set; }

        public string AttendeeName { get; set; }

        private string _companyName; 
        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        private string _email;
        public string EmailAddress
        {
            get { return _email; }
            set { _email = value; }
        }

        private string _phone;
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        /// <summary>
        /// Only the four-argument constructor, or a caller, changes this from false.
        /// </summary>
        private bool _editAllowed = false;
        public bool EditAllowed
        {
            get { return _editAllowed; }
            set { _editAllowed = value; }
        }

        private int _resourceId = 0;
        public int ResourceId
        {
            get { return _resourceId; }
            set { _resourceId = value; }
        }

        private int _ratePlanId;
        public int RatePlanId
        {
            get { return _ratePlanId; }
            set { _ratePlanId = value; }
        }

        /// <summary>
        /// Kept as the column's raw text rather than parsed, unlike UnitPrice.
        /// </summary>
        private string _resourcePrice;
        public string ResourcePrice
        {
            get { return _resourcePrice; }
            set { _resourcePrice = value; }
        }

        /// <summary>
        /// Stays 0 for details built from a resource id, and that 0 is what the four-argument
        /// constructor passes on to each resource group.
        /// </summary>
        private int _id = 0;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _resourceDescription;
        public string ResourceDescription
        {
            get { return _resourceDescription; }
            set { _resourceDescription = value; }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }

        private string _specialInstructions;
        public string SpecialInstructions
        {
            get { return _specialInstructions; }
            set { _specialInstructions = value; }
        }

        /// <summary>
        /// Read unconditionally from the row, but a DBNull value is skipped.
        /// </summary>
        private double _quantity = 0;
        public double Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        private double _unitPrice = 0;
        public double UnitPrice
        {
            get { return _unitPrice; }
            set { _unitPrice = value; }
        }

        private int _seqNo = 0;
        public int SeqNo
        {
            get { return _seqNo; }
            set { _seqNo = value; }
        }

        /// <summary>
        /// Starts empty and nothing in this class adds to it; callers fill it.
        /// </summary>
        private List<int> _resourceItems = new List<int>();
        public List<int> ResourceItems
        {
            get { return _resourceItems; }
            set { _resourceItems = value; }
        }

        /// <summary>
        /// Holds nested details for a package; nothing in this class populates it.
        /// </summary>
        private List<ServiceOrderDetail> _packageResources = new List<ServiceOrderDetail>();
        public List<ServiceOrderDetail> PackageResources
        {
            get { return _packageResources; }
            set { _packageResources = value; }
        }

        /// <summary>
        /// Orders by SeqNo only; details with equal SeqNo compare as equal.
        /// </summary>
        public int CompareTo(ServiceOrderDetail other)
        {
            // A null argument throws rather than being ordered before or after other items.
            // Example: SeqNo 2 compared with SeqNo 5 gives a negative result, so the first item
            // sorts ahead. List.Sort is not stable, so items with equal SeqNo may come out in any
            // order.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return this.SeqNo.CompareTo(other.SeqNo);
        }
    }
}
