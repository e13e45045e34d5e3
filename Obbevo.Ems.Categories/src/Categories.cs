/*
 * Builds an in-memory catalogue of categories, category groups, resources, resource groups and
 * items, and service types from ADO.NET rows. CategoryCollection.Load creates one Category per
 * row, and each Category reads only its own scalar columns. LoadItems then fills that category's
 * groups, service types and user-defined fields from a DataSet. Each group pulls its own resources
 * out of that DataSet's Resources table through a filtered DataView. ResourceGroup works the same
 * way: it picks its items out of a table by group id and service order detail id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Obbevo.Core;
using Obbevo.Ems.UserDefinedFields;

namespace Obbevo.Ems.Categories
{
  public class Category 
  {
    /// <summary>
    /// Guards LoadItems so a repeated call does not append the same groups and service types again.
    /// It is set only after every table has been read.
    /// </summary>
    public Boolean ItemsLoaded { get; private set; }
    /// <summary>
    /// The collections are created up front, so the properties that expose them are never null,
    /// even before LoadItems runs.
    /// </summary>
    private ServiceTypeCollection _serviceTypes = new ServiceTypeCollection();
    private CategoryGroupsCollection _categoryGroups = new CategoryGroupsCollection();
    private UserDefinedFieldsCollection _udfs = new UserDefinedFieldsCollection();

    public Category(DataRow row) 
    {
      Load(row);
    }

    public void Load(DataRow row) 
    {
      this.Id = Core.Utilities.GetInt(row["Id"]);
      this.Description = row["Description"].ToString(); 
      // Parsing ignores case, so "cat" and "Cat" both give CAT. A text that names no member of the
      // enum makes Enum.Parse throw an ArgumentException.
      this.TypeCode = (CategoryResourceTypeCode)Enum.Parse(typeof(CategoryResourceTypeCode), row["ResourceCategoryTypeCode"].ToString(), true);
      this.DefaultServeTypeId = Core.Utilities.GetInt(row["DefaultServeTypeId"]);
      this.ExpandGroupings = Core.Utilities.GetBool(row["ExpandGroupings"]);
      this.RequireBillingReference = Core.Utilities.GetBool(row["BillingReferenceRequired"]);
      this.RequirePONumber = Core.Utilities.GetBool(row["PONumberRequired"]);
      this.WebSequence = Core.Utilities.GetInt(row["WebSequence"]);
      
    }

    /// <summary>
    /// Expects a DataSet holding tables named CategoryGroups, ServiceTypes, Udfs and UdfItems, plus
    /// a Resources table read by CategoryGroup.Load. A missing table comes back from the Tables
    /// indexer as null, and the code then throws when it uses it.
    /// </summary>
    public void LoadItems(DataSet itemDetails) 
    {
      if (!this.ItemsLoaded) 
      {
        foreach (DataRow categoryGroupRow in itemDetails.Tables["CategoryGroups"].Rows) 
        {
          CategoryGroup categoryGroup = new CategoryGroup();
          // Passes the whole DataSet so the group can select its own resources. Passing
          // ExpandGroupings makes every group start expanded or collapsed according to this
          // category's setting.
          categoryGroup.Load(categoryGroupRow, itemDetails, this.ExpandGroupings);
          this.CategoryGroups.Add(categoryGroup);
        }

        foreach (DataRow serviceTypeRow in itemDetails.Tables["ServiceTypes"].Rows) 
        {
          // Only the CategoryServiceId and ServiceTypeDescription columns are read for each
          // service type.
          ServiceType serviceType = new ServiceType(Core.Utilities.GetInt(serviceTypeRow["CategoryServiceId"]),serviceTypeRow["ServiceTypeDescription"].ToString());
          this.ServiceTypes.Add(serviceType);
        }                

        this.Udfs.LoadCollectionFromTables(itemDetails.Tables["Udfs"], itemDetails.Tables["UdfItems"]);
        this.ItemsLoaded = true;
      }    
    }

    public ServiceTypeCollection ServiceTypes 
    {
      get { return this._serviceTypes; }  
    }

    public CategoryGroupsCollection CategoryGroups 
    {
      get { return this._categoryGroups; }
    }

    public UserDefinedFieldsCollection Udfs 
    {
      get { return this._udfs; }
    }

    public Int32 Id { get; private set; }
    public Int32 DefaultServeTypeId { get; private set; }
    public String Description { get; private set; }
    public CategoryResourceTypeCode TypeCode { get; private set; }
    public Boolean RequireBillingReference { get; private set; }
    public Boolean RequirePONumber { get; private set; }
    public Boolean ExpandGroupings { get; private set; }
    public Int32 WebSequence { get; private set; }


    /// <summary>
    /// Builds a new comparer on each read. It receives the sorters WebSequence then Description,
    /// both ascending.
    /// </summary>
    public GenericComparer<CategoryGroup> CategoryGroupsComparer
    {
      get { return new GenericComparer<CategoryGroup>(this.propertySorters); }
    }

    public GenericComparer<Resource> ResourceComparer
    {
      get { return new GenericComparer<Resource>(this.propertySorters); }
    }

    /// <summary>
    /// Builds a fresh collection on every read, so no caller can alter the sort order that another
    /// caller gets.
    /// </summary>
    private Collection<PropertySorter> propertySorters 
    {
      get
      {
        Collection<PropertySorter> theSorters = new Collection<PropertySorter>()
         { 
           new PropertySorter("WebSequence", ListSortDirection.Ascending),
           new PropertySorter("Description", ListSortDirection.Ascending)
         };

        return theSorters;
      }
    }

  }

  public class CategoryCollection : List<Category>
  {
    /// <summary>
    /// Appends rows without clearing first, so loading the same table twice gives duplicate
    /// categories. Items are not loaded here; LoadItems must be called on each category separately.
    /// </summary>
    public void Load(DataTable categories) 
    {
      foreach (DataRow dr in categories.Rows) 
      {
        this.Add(new Category(dr));
      }
    }
  }

  public class CategoryGroup : IComparable<CategoryGroup>
  {
    private ResourceCollection _resources = new ResourceCollection();
 
    public void Load(DataRow categoryGroupDetails, DataSet itemDetails, Boolean categoryExpandGroupings)
    {
      this.Id = Core.Utilities.GetInt(categoryGroupDetails["CategoryGroupId"]);
      this.Description = categoryGroupDetails["GroupDescription"].ToString();
      this.WebSequence = Core.Utilities.GetInt(categoryGroupDetails["WebSequence"]);
      // IsExpanded is the only property here with a public setter. The category supplies its
      // starting value, and it can be changed after loading.
      this.IsExpanded = categoryExpandGroupings;

      DataTable rt = itemDetails.Tables["Resources"];
      // With Id 5 the filter is "CategoryGroupId = 5", which selects only this group's resources.
      // The empty sort string leaves the rows in table order, and CurrentRows skips deleted rows.
      foreach (DataRowView dr in new DataView(rt, "CategoryGroupId = " + this.Id, "", DataViewRowState.CurrentRows))
      {
        this.Resources.Add(new Resource(dr));
      }
    }

    public Int32 Id { get; private set; }
    public String Description { get; private set; }
    public Int32 WebSequence { get; private set; }
    public Boolean IsExpanded { get; set; }
    public ResourceCollection Resources 
    {
      get { return this._resources; }
    }
    /// <summary>
    /// Orders by WebSequence alone, so two groups with the same WebSequence compare as equal. A
    /// null argument throws instead of sorting first.
    /// </summary>
    public int CompareTo(CategoryGroup other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }
      return this.WebSequence.CompareTo(other.WebSequence);
    }

    private Collection<PropertySorter> propertySorters
    {
      get
      {
        Collection<PropertySorter> theSorters = new Collection<PropertySorter>()
         { 
           new PropertySorter("WebSequence", ListSortDirection.Ascending),
           new PropertySorter("Description", ListSortDirection.Ascending)
         };

        return theSorters;
      }
    }
    public GenericComparer<Resource> ResourceComparer
    {
      get { return new GenericComparer<Resource>(this.propertySorters); }
    }

  }

  public class CategoryGroupsCollection : List<CategoryGroup>
  {
  
  }

  public class Resource : IComparable<Resource>
  {
    public Resource(DataRowView row) 
    {
      Load(row);
    }

    public void Load(DataRowView row) 
    {
      this.Id = Core.Utilities.GetInt(row["ResourceId"]);
      this.CategoryId = Core.Utilities.GetInt(row["CategoryId"]);
      this.CategoryGroupId = Core.Utilities.GetInt(row["CategoryGroupId"]);
      this.Description = row["ResourceDescription"].ToString();
      this.QuantityAvailable = Core.Utilities.GetInt(row["QuantityAvailable"]);
      this.MaintainInventory = Core.Utilities.GetBool(row["MaintainInventory"]);
      this.Notes = row["Notes"].ToString();
      // The price is kept as the text read from the row, with no numeric parsing.
      this.Price = row["ResourcePrice"].ToString();
      this.WebSequence = Core.Utilities.GetInt(row["WebSequence"]);
      this.DefaultQuantity = Core.Utilities.GetInt(row["DefaultQuantity"]);
    }
    public Int32 Id { get; private set; }
    public Int32 CategoryId { get; private set; }
    public Int32 CategoryGroupId { get; private set; }
    public String Description { get; private set; }
    public Int32 QuantityAvailable { get; private set; }
    public Boolean MaintainInventory { get; private set; }
    public String Notes { get; private set; }
    public String Price { get; private set; }
    public Int32 WebSequence { get; private set; } 
    public Int32 DefaultQuantity { get; private set; }
    public int CompareTo(Resource other)
    {
      // Like CategoryGroup, this compares on WebSequence only and throws on null.
      if (other == null) { throw new ArgumentNullException("other"); }
      return this.WebSequence.CompareTo(other.WebSequence);
    }

  }

  public class ResourceCollection : List<Resource>
  {
  }

  public class ResourceGroup : IComparable<ResourceGroup>
  {
    public ResourceGroup() { }
    public ResourceGroup(DataRowView details, DataTable items,int serviceOrderDetailId)
    {
      this.Id = Core.Utilities.GetInt(details["Id"]);
      this.Description = details["Description"].ToString();
      this.SeqNo = Core.Utilities.GetInt(details["seqNo"]);
      // MinPick and maxPick are optional columns. When a column is absent, the property keeps its
      // default of 0.
      if(details.Row.Table.Columns.Contains("MinPick")) this.MinPick = Core.Utilities.GetInt(details["minPick"]);
      if(details.Row.Table.Columns.Contains("maxPick")) this.MaxPick = Core.Utilities.GetInt(details["maxPick"]);

      // With a null items table, the group is built with an empty ResourceItems list.
      if (items != null)
      {
        // InvariantCulture keeps the digits in the filter text the same whatever the thread
        // culture is.
        String filter = "ResourceGroupId = " + this.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // For Id 7 and detail 12, the filter becomes "ResourceGroupId = 7 AND
        // (ServiceOrderDetailId = 12 OR ServiceOrderDetailId = 0)". That takes the items tied to
        // this detail plus the rows with detail 0, sorted by SeqNo.
        filter += " AND (ServiceOrderDetailId = " + serviceOrderDetailId.ToString(System.Globalization.CultureInfo.InvariantCulture) + " OR ServiceOrderDetailId = 0)";
        foreach (DataRowView dr in new DataView(items, filter, "SeqNo ASC", DataViewRowState.CurrentRows))
        {
          this.ResourceItems.Add(new ResourceItem(dr));
        }
      }
    }
    #region Properties/Fields
    public Int32 Id { get; set; }
    public Int32 MinPick { get; set; }
    public Int32 MaxPick { get; set; }
    public String Description { get; set; }
    public Int32 SeqNo { get; set; }
    private List<ResourceItem> _resourceItems = new List<ResourceItem>();
    /// <summary>
    /// The setter replaces the whole list, so any reference a caller held to the old list no longer
    /// reflects the group.
    /// </summary>
    public List<ResourceItem> ResourceItems { get { return _resourceItems; } set { _resourceItems = value; } }
    #endregion
    #region IComparable<ResourceGroup> Members
    public int CompareTo(ResourceGroup other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }
      return this.SeqNo.CompareTo(other.SeqNo);
    }
    #endregion

  }
  public class ResourceItem : IComparable<ResourceItem>
  {
    public ResourceItem()
    {
    }

    public ResourceItem(DataRowView details)
    {
      this.Id = Core.Utilities.GetInt(details["Id"]);
      this.Description = details["description"].ToString();
      this.SeqNo = Core.Utilities.GetInt(details["seqNo"]);
      this.ResourceGroupId = Core.Utilities.GetInt(details["resourceGroupId"]);
      // Notes stays null when the column is absent, not an empty string.
      if (details.Row.Table.Columns.Contains("Notes")) this.Notes = details["Notes"].ToString();
      // A row tied to a service order detail (id above 0) counts as selected. A row with detail 0,
      // which is the shared row the ResourceGroup filter also admits, stays unselected. Without
      // the column, IsSelected stays false.
      if (details.Row.Table.Columns.Contains("ServiceOrderDetailId")) this.IsSelected = Core.Utilities.GetInt(details["ServiceOrderDetailId"]) > 0;

    }
    #region Properties/Fields
    public Int32 Id { get; set; }
    public String Description { get; set; }
    public Int32 SeqNo { get; set; }
    public Int32 ResourceGroupId { get; set; }
    public String Notes { get; set; }
    public Boolean IsSelected { get; set; }
    #endregion
    #region IComparable<ResourceItem> Members
    /// <summary>
    /// Items sort by SeqNo alone, which matches the SeqNo ASC order ResourceGroup uses when it
    /// loads them.
    /// </summary>
    public Int32 CompareTo(ResourceItem other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }
      return this.SeqNo.CompareTo(other.SeqNo);
    }
    #endregion

  }

  public class ServiceType 
  {
    public ServiceType(Int32 id, String description) 
    {
      this.Id = id;
      this.Description = description;
    }

    public Int32 Id { get; private set; }
    public String Description { get; private set; }
  }
  
  public class ServiceTypeCollection : List<ServiceType> 
  {

  }
  /// <summary>
  /// Category.Load fills TypeCode by matching the ResourceCategoryTypeCode text against these
  /// member names, ignoring case.
  /// </summary>
  public enum CategoryResourceTypeCode { CAT, RSO, RES, NOT }
}
