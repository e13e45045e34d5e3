/*
 * Builds user-defined field objects (a prompt, a type, an answer and optional list items) from
 * DataTable rows, and gives a collection that loads, filters and looks them up and writes their
 * answers to XML. The DataRow constructor reads one field row and takes from a separate items
 * table only the rows whose UdfTypeId matches its Id. DependentUDF reads a DataRowView with a
 * different column set that includes the stored field value and parent links.
 * LoadCollectionFromTables builds one field per row, and ToXml writes each field's Id and Answer
 * under a udfs root. CompareTo orders fields by Sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Globalization;
using System.Xml;

using Obbevo.Core;


namespace Obbevo.Ems.UserDefinedFields
{
    public enum UserDefinedFieldType { Undefined = 0, Text = 1, Date = 2, Numeric = 3, List = 4 }

    /// <summary>
    /// The values are negative numbers taken from the ParentTypeId column, and a cast to this enum
    /// does not check its argument, so any other integer still becomes a ParentType.
    /// </summary>
    public enum UserDefinedFieldParentType { Reservation = -42, WebRequest = -49, ServiceOrder = -46, WebUser = -62, Group = -40, GroupReservation = -63 }
    
    [Serializable()]
    public class UserDefinedField : IComparable<UserDefinedField>
    {
        /// <summary>
        /// Only the DataRow constructor creates this list. Fields built by the parameterless or id
        /// constructor, including DependentUDF, keep Items null until the setter assigns it.
        /// </summary>
        private List<UserDefinedFieldItem> _items = null;

        public UserDefinedField() { }

        /// <summary>
        /// udq must not be null. items may be null or empty, and the field then gets an empty Items
        /// list.
        /// </summary>
        public UserDefinedField(DataRow udq, DataTable items)
        {
            if (udq == null) { throw new ArgumentNullException("udq"); }

            this.Id = Utilities.GetInt(udq["Id"]);
            this.Prompt = udq["Prompt"].ToString();
            this.FieldType = (UserDefinedFieldType)Utilities.GetInt(udq["FieldType"]);
            this.DefaultAnswer = udq["DefaultValue"].ToString();
            this.Required = Utilities.GetBool(udq["Required"]);
            this.MultiLine = Utilities.GetBool(udq["Multiline"]);
            this.AllowMultiSelect = Utilities.GetBool(udq["AllowMultiSelect"]);
            this.Sequence = Utilities.GetInt(udq["Sequence"]);
            // FieldValue is not assigned in this constructor, so a non-required field starts with
            // DefaultAnswer as its answer and a required field starts empty. For example, with
            // DefaultValue "5", a non-required field answers "5" and a required one answers "".
            this.Answer = this.Required ? string.Empty : (string.IsNullOrEmpty(this.FieldValue) ? this.DefaultAnswer : this.FieldValue);
            this.WebControlId = string.Empty;
            this.CategoryId = Utilities.GetInt(udq["CategoryId"]);
            this._items = new List<UserDefinedFieldItem>();
            if (items != null && items.Rows.Count > 0)
            {
                foreach (DataRow r in items.Rows)
                {
                    // The unboxing cast needs this column to hold a non-null Int32, and it throws
                    // on any other value. Every field scans the whole items table.
                    if ((int)r["UdfTypeId"] == this.Id)
                    {
                        this._items.Add(new UserDefinedFieldItem
                        {
                            ID = Utilities.GetInt(r["ID"]),
                            ItemDescription = r["ItemDescription"].ToString(),
                            UDFTypeId = Utilities.GetInt(r["UDFTypeId"])
                        });
                    }
                }
            }
            this.ParentType = (UserDefinedFieldParentType)Utilities.GetInt(udq["ParentTypeId"]);
            // These two columns are optional in the row's table. When a column is absent, the
            // value defaults to 0.
            if (udq.Table.Columns.Contains("ParentUDFTypeID"))
                this.ParentUDFTypeID = Utilities.GetInt(udq["ParentUDFTypeID"]);
            else
                this.ParentUDFTypeID = 0;
            if (udq.Table.Columns.Contains("ParentUDFItemID"))
                this.ParentUDFItemID = Utilities.GetInt(udq["ParentUDFItemID"]);
            else
                this.ParentUDFItemID = 0;
        }

        public UserDefinedField(int udfId)
        {
            this.Id = udfId;
        }

        public int Id { get; set; }
        public UserDefinedFieldType FieldType { get; set; }
        public string Description { get; set; }
        public string FieldValue { get; set; }
        public bool MultiLine { get; set; }
        public bool EmptyNumericField { get; set; }
        public bool AllowMultiSelect { get; set; }
        public string ListDescription { get; set; }
        public bool Required { get; set; }
        public string Prompt { get; set; }   
        public string Answer { get; set; }
        public string DefaultAnswer { get; set; }
        public int CategoryId { get; set; }
        public int Sequence { get; set; }
        public int EMSID { get; set; }
        public int ParentId { get; set; }
        public UserDefinedFieldParentType ParentType { get; set; }
        public string WebControlId { get; set; }
        public int ParentUDFTypeID { get; set; }
        public int ParentUDFItemID { get; set; }
        public List<UserDefinedFieldItem> Items 
        { 
            get 
            {
                return this._items;
            }
            set 
            {
                this._items = value;
            } 
        }
        
        #region IComparable<UserDefinedField> Members

        /// <summary>
        /// Sorts ascending by Sequence. Equal sequences compare as 0, and List.Sort is unstable, so
        /// their relative order is not fixed. A null argument throws instead of sorting first or
        /// last.
        /// </summary>
        public int CompareTo(UserDefinedField other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            return this.Sequence.CompareTo(other.Sequence);           
        }

        #endregion
    }

    [Serializable()]
    public class DependentUDF : UserDefinedField
    {
        /// <summary>
        /// Unlike the base DataRow constructor, this one reads FieldValue and the parent link
        /// columns directly. It leaves Items null and does not set CategoryId.
        /// </summary>
        public DependentUDF(DataRowView row)
        {
            if (row == null) { throw new ArgumentNullException("DependentUDF row"); }
            this.Id = Utilities.GetInt(row["ID"]);
            this.Description = row["Description"].ToString();
            this.FieldValue = row["FieldValue"].ToString();
            this.FieldType = (UserDefinedFieldType)Utilities.GetInt(row["FieldType"]);
            this.MultiLine = Utilities.GetBool(row["Multiline"]);
            this.AllowMultiSelect = Utilities.GetBool(row["AllowMultiSelect"]);
            this.DefaultAnswer = row["DefaultValue"].ToString();
            // An empty Prompt falls back to Description. For example, Prompt "" with Description
            // "Room" gives the Prompt "Room".
            this.Prompt = string.IsNullOrEmpty(row["Prompt"].ToString()) ? row["Description"].ToString() : row["Prompt"].ToString();
            this.Required = Utilities.GetBool(row["RequiredType"]);
            // The stored value wins over the default whether or not the field is required, which
            // differs from the base constructor.
            this.Answer = string.IsNullOrEmpty(this.FieldValue) ? this.DefaultAnswer : this.FieldValue;
            this.WebControlId = string.Empty;
            this.ParentType = (UserDefinedFieldParentType)Utilities.GetInt(row["ParentTypeId"]);
            this.ParentUDFTypeID = Utilities.GetInt(row["ParentUDFTypeID"]);
            this.ParentUDFItemID = Utilities.GetInt(row["ParentUDFItemID"]);
            this.DisplayOnWeb = Utilities.GetBool(row["DisplayOnWeb"]); 
            // EMSID comes from UdfID, while Id comes from the ID column.
            this.EMSID = Utilities.GetInt(row["UdfID"]);
            this.Sequence = Utilities.GetInt(row["Sequence"]);
        }

        public bool DisplayOnWeb { get; set; }
    }

    [Serializable()]
    public class UserDefinedFieldItem
    {

        public int ID { get; set; }
        public string ItemDescription { get; set; }
        public int UDFTypeId { get; set; }
        /// <summary>
        /// The text a drop-down bound to a list of items shows (ObbevoDropDownList binds Id and DropDownDisplay).
        /// </summary>
        public string DropDownDisplay { get { return ItemDescription; } }
    }

    [Serializable()]
    public class UserDefinedFieldsCollection : List<UserDefinedField>
    {
        public UserDefinedFieldsCollection()
        {
            
        }
        
        /// <summary>
        /// Adds one field per row without clearing the list first, so calling this twice on the
        /// same collection duplicates every field.
        /// </summary>
        public void LoadCollectionFromTables(DataTable userDefinedFields, DataTable userDefinedFieldItems)
        {
            if (userDefinedFields == null) { throw new ArgumentNullException("userDefinedFields", "DataTable cannot be null"); }
            foreach (DataRow r in userDefinedFields.Rows)
            {
                this.Add(new UserDefinedField(r, userDefinedFieldItems));
            }
        }

        public bool ContainsRequired()
        {
            foreach (UserDefinedField udf in this)
            {
                if (udf.Required) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Returns the first field with a matching Id, or null when there is none.
        /// </summary>
        public UserDefinedField GetById(int udfId)
        {
            foreach (UserDefinedField udf in this)
            {
                if (udf.Id == udfId) { return udf; }
            }
            return null;
        }

        /// <summary>
        /// The new collection holds the same field objects, so changing a field through it changes
        /// the field in this collection too.
        /// </summary>
        public UserDefinedFieldsCollection GetByCategory(int categoryId)
        {
            UserDefinedFieldsCollection udfs = new UserDefinedFieldsCollection();
            foreach(UserDefinedField udf in this)
            {
                if (udf.CategoryId == categoryId) { udfs.Add(udf); }
            }
            return udfs;
        }

        public string ToXml()
        {
            return this.ToXml(true);
        }

        /// <summary>
        /// Writes one udf element per field, in list order. The builder is read only after
        /// CleanUpWriter has run on the writer.
        /// </summary>
        public string ToXml(bool includeHeader)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlHelper.GetWriter(sb, "udfs", includeHeader);

            foreach(UserDefinedField udf in this) 
            {
                writer.WriteStartElement("udf");
                // The invariant culture keeps the id as plain digits whatever the current culture
                // is.
                writer.WriteAttributeString("udfId", udf.Id.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("answer", udf.Answer);
                writer.WriteEndElement();
            }

            XmlHelper.CleanUpWriter(writer);
            return sb.ToString();
        }
    }
}
