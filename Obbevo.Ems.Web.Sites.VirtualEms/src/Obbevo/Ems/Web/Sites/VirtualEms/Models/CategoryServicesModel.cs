/*
 * Describes a services ordering screen as a tree. A top model splits categories into available and
 * unavailable lists, each category holds groups, and each group holds resources. A resource can
 * carry pick groups with their items, package items, images and nested package resources.
 * Constructors fill most nested lists with empty ones, so the tree can be walked with few null
 * checks. Child records repeat their parents' ids, such as CategoryId and CategoryGroupId on a
 * resource.
 */
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.UserDefinedFields;
using Resources;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class CategoryServicesModel
    {
        public CategoryServicesModel()
        {
            AvailableCategories = new List<CategoryModel>();
            UnavailableCategories = new List<CategoryModel>();
            // Starts as an empty parameter set, so its flags read false and DefaultAttendance
            // reads 0 until they are filled.
            CategoryParameters = new CategoryParametersModel();
        }

        public string ResourceHelpText { get; set; }
        public List<CategoryModel> AvailableCategories { get; set; }
        public List<CategoryModel> UnavailableCategories { get; set; }
        public CategoryParametersModel CategoryParameters { get; set; }
    }

    /// <summary>
    /// Held once on CategoryServicesModel rather than on each CategoryModel.
    /// </summary>
    public class CategoryParametersModel
    {
        public bool AddServicesRestrictSOTimeToEvent { get; set; }
        public bool SetEstimatedCountFromAttendance { get; set; }
        public bool SetServiceTimesFromBooking { get; set; }
        public int DefaultAttendance { get; set; }
        public BillingAndPOValidation BillingReferenceValidation { get; set; }
        public BillingAndPOValidation PoNumberValidation { get; set; }
    }

    public class CategoryModel
    {
        /// <summary>
        /// All five collections start empty, and CutoffTime, ServiceStartTime and ServiceEndTime
        /// start at DateTime.MinValue until they are set.
        /// </summary>
        public CategoryModel()
        {
            CategoryGroups = new List<CategoryGroupModel>();
            CategoryServices = new List<CategoryService>();
            UserDefinedFields = new List<UserDefinedField>();
            UdfAnswers = new List<ServiceUdfAnswer>();
            Attendees = new List<string>();
        }

        public int CategoryId { get; set; }
        public int InstanceCount { get; set; }
        public string CategoryDescription { get; set; }
        public string ResourceCategoryTypeCode { get; set; }
        public int DefaultServeTypeId { get; set; }
        public bool ExpandGroupings { get; set; }
        public int QuickModeQuantityFlag { get; set; }        
        public bool AllowServiceOnlyRequest { get; set; }
        public bool UseCutoff { get; set; }
        public DateTime CutoffTime { get; set; }
        public int CutoffDays { get; set; }
        public int CutoffHours { get; set; }
        public bool AvailableService { get; set; }
        public bool AvailableResource { get; set; }
        public bool ExpressCheckout { get; set; }
        public bool BillingReferenceRequired { get; set; }        
        public bool PONumberRequired { get; set; }        
        public int WebSequence { get; set; }
        public string TermsAndConditions { get; set; }        
        public bool TermsAndConditionsChecked { get; set; }
        public bool AllowWeekendAdd { get; set; }
        public decimal MinAmount { get; set; }
        public bool ShowPricing { get; set; }
        public bool EmailRequired { get; set; }
        public bool PhoneRequired { get; set; }
        public bool CompanyNameRequired { get; set; }
        /// <summary>
        /// These flags and UnavailableMessage are separate fields. Nothing here ties them to
        /// AvailableService, AvailableResource or the cutoff values, so the code that builds the
        /// model must keep them consistent.
        /// </summary>
        public bool UnavailableDueToCutoffInPast { get; set; }
        public bool UnavailableDueToCutoffDays { get; set; }
        public bool UnavailableDueToCutoffTime { get; set; }
        public bool UnavailableDueToCutoffHours { get; set; }
        public bool UnavailableRoomExclusion { get; set; }
        public string UnavailableMessage { get; set; }
        public int ServiceChosenServiceType { get; set; }
        public DateTime ServiceStartTime { get; set; }        
        public DateTime ServiceEndTime { get; set; }
        public int ServiceEstimatedCount { get; set; }
        public List<string> Attendees { get; set; }
        public string WrittenNotes { get; set; }

        /// <summary>
        /// Reads through to WrittenNotes and has no setter, so it always equals the current
        /// WrittenNotes and changes whenever that property is reassigned.
        /// </summary>
        public string OriginalWrittenNotes
        {
          get { return WrittenNotes; }
        }

        public List<CategoryService> CategoryServices { get; set; }
        public List<UserDefinedField> UserDefinedFields { get; set; }
        public List<ServiceUdfAnswer> UdfAnswers { get; set; }
        public List<CategoryGroupModel> CategoryGroups { get; set; }
        public bool ShowHelpText { get; set; }
    }

    public class CategoryService
    {
        public String Description { get; set; }
        public int Id { get; set; }
    }

    public class CategoryGroupModel
    {
        public CategoryGroupModel()
        {
            Resources = new List<ResourceModel>();
        }

        public int CategoryId { get; set; }
        public int CategoryGroupId { get; set; }
        public string GroupDescription { get; set; }
        public List<ResourceModel> Resources { get; set; }
    }

    public class ResourceModel
    {
        /// <summary>
        /// ResourceGroups and ResourcePackageItems start empty, but Images and PackageResources are
        /// left null and need a null check before use.
        /// </summary>
        public ResourceModel()
        {
            ResourceGroups = new List<ResourceGroupModel>();
            ResourcePackageItems = new List<ResourcePackageItemModel>();
        }

        public int ResourceId { get; set; }
        public int CategoryId { get; set; }
        public int CategoryGroupId { get; set; }
        public CategoryTypeCodes CategoryTypeCode { get; set; }
        public string ResourceDescription { get; set; }
        public bool IsResourceGroup { get; set; }
        public List<ResourceGroupModel> ResourceGroups { get; set; }
        public bool IsPackage { get; set; }
        public List<ResourcePackageItemModel> ResourcePackageItems { get; set; }
        public Double QuantityAvailable { get; set; }
        public Boolean MaintainInventory { get; set; }
        public String Notes { get; set; }
        public string ResourcePrice { get; set; }
        public bool BillingReferenceRequired { get; set; }
        public string ResourceCategoryTypeCode { get; set; }
        public bool PONumberRequired { get; set; }
        public int WebSequence { get; set; }
        public int QuickModeQuantityFlag { get; set; }
        public double MinQuantity { get; set; }
        public double Serves { get; set; }
        public double DefaultQuantity { get; set; }
        public string Alert { get; set; }
        public bool AlertDisplayOnWeb { get; set; }
        public bool WebHideSpecialInstructions { get; set; }
        public bool Excluded { get; set; }
        public int PackageId { get; set; }
        public List<ResourceImageModel> Images { get; set; }
        /// <summary>
        /// Holds further ResourceModel entries, so resources can nest inside resources to any
        /// depth.
        /// </summary>
        public List<ResourceModel> PackageResources { get; set; }
        public int PackageResourceId { get; set; }
    }

    /// <summary>
    /// A pick group on a resource. MinPick and MaxPick are plain ints, and nothing here checks that
    /// MinPick does not exceed MaxPick.
    /// </summary>
    public class ResourceGroupModel
    {
        public ResourceGroupModel()
        {
            ResourceGroupItems = new List<ResourceGroupItemModel>();
        }

        public int ResourceGroupId { get; set; }
        public int ResourceId { get; set; }
        public string Description { get; set; }
        public int MaxPick { get; set; }
        public int MinPick { get; set; }
        public int SeqNo { get; set; }
        public List<ResourceGroupItemModel> ResourceGroupItems { get; set; }
    }

    /// <summary>
    /// One choice inside a pick group. It repeats the group's ResourceGroupId and has its own pick
    /// bounds.
    /// </summary>
    public class ResourceGroupItemModel
    {
        public int ResourceGroupId { get; set; }
        public int ResourceItemId { get; set; }
        public int ResourceID { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public int MaxPick { get; set; }
        public int MinPick { get; set; }
        public int SeqNo { get; set; }
    }

    /// <summary>
    /// One component of a package. Quantity is a double, so a package can hold fractional amounts,
    /// while QuantityAvailable holds only whole numbers.
    /// </summary>
    public class ResourcePackageItemModel
    {
        public int PackageResourceID { get; set; }
        public int ResourceID { get; set; }
        public string ResourceDescription { get; set; }
        public double Quantity { get; set; }
        public bool MaintainInventory { get; set; }
        public int QuantityAvailable { get; set; }
        public string Alert { get; set; }
    }

    public class ResourceImageModel
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string LongDescription { get; set; }
        /// <summary>
        /// The whole image is held in memory as bytes, next to its descriptions.
        /// </summary>
        public byte[] BinaryData { get; set; }
    }

    /// <summary>
    /// One answer to a user-defined field, keyed by service order id and UDF type id. The value is
    /// a string whatever the field type.
    /// </summary>
    public class ServiceUdfAnswer
    {
        public int ServiceOrderId { get; set; }
        public string FieldValue { get; set; }
        public int UdfTypeId { get; set; }
    }

    /// <summary>
    /// SendTo and CC are single strings, so several addresses must be packed into one value.
    /// </summary>
    public class EmailModel
    {
        public string FromEmail { get; set; }
        public string FromName { get; set; }
        public string SendTo { get; set; }
        public string CC { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
    }
}
