/*
 * Holds data-carrying models for the location detail page and related screens; almost all are
 * plain property bags with no logic. LocationDetailsModel gathers room and building data and is
 * the only type here with computed members: its two URL properties add a scheme to stored values
 * when read, and TabItems derives the page's tab list from RoomCode, Features and HasFloorMap.
 * Several models share Description through BaseGridModel or BaseItemModel, and UdfsModel nests
 * itself through Children. The view models that hold lists create empty ones in their
 * constructors, so those collections start non-null.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Resources;
using Obbevo.Web.Text;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class BaseGridModel
    {
        public string Description { get; set; }
    }
    public class BaseItemModel
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }
    public class BaseKeyValueModel
    {
        /// <summary>
        /// The only constructor, so every pair is built with both key and value.
        /// </summary>
        public BaseKeyValueModel(string key, string value)
        {
            // There is no null check, so either argument may be null, and the public setters let
            // both values change after construction.
            Key = key;
            Value = value;
        }
        public string Key { get; set; }
        public string Value { get; set; }

    }
    public class ImageModel
    {
        public int ImageID { get; set; }
        public string Description { get; set; }
        public string BinaryData { get; set; }
        public string LongDescription { get; set; }
        public string FileExtension { get; set; }
    }
    /// <summary>
    /// Id and Description come from BaseItemModel; AdditionalData is typed object, so any value can
    /// be attached and readers must cast it themselves.
    /// </summary>
    public class filterModel:BaseItemModel
    {
        /// <summary>
        /// Type is nullable, so a filter may have no type.
        /// </summary>
        public int? Type { get; set; }
        public object AdditionalData { get; set; }
    }
    /// <summary>
    /// Nothing here ties MinCapacity to MaxCapacity; each is set on its own and both default to 0.
    /// </summary>
    public class SetupTypeModel : BaseGridModel
    {
        public int MinCapacity { get; set; }
        public int MaxCapacity { get; set; }
    }

    /// <summary>
    /// Reserve and Request are independent flags, so a template may allow either, both or neither.
    /// </summary>
    public class LocationDetailTemplateModel : BaseGridModel
    {
        public int TemplateId { get; set; }
        public bool Reserve { get; set; }
        public bool Request { get; set; }
        public string NavigateUrl { get; set; }
    }
   
    /// <summary>
    /// Children nests user-defined field values the same way the field definitions nest.
    /// </summary>
    public class UdfsModel : BaseGridModel
    {
        public int UdfId { get; set; }
        public string Value { get; set; }
        public bool IsDate { get; set; }
        /// <summary>
        /// Children is not initialised and defaults to null, so code walking the tree must treat
        /// null as a leaf as well as an empty list.
        /// </summary>
        public IList<UdfsModel> Children { get; set; }
        
    }
    public class DelegateModel
    {
        public DelegateModel() { }
        public int WebUserId { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public string Phone { get; set; }
    }

    public class DelegatesViewModel
    {
        /// <summary>
        /// Both lists start empty, so a view can enumerate them without a null check; the setters
        /// can still replace them, null included.
        /// </summary>
        public DelegatesViewModel()
        {
            Delegates = new List<DelegateModel>();
            DelegatesSearchResults = new List<DelegateModel>();
        }
        public List<DelegateModel> Delegates { get; set; }
        public List<DelegateModel> DelegatesSearchResults { get; set; }
    }
    public class GroupLocateViewModel
    {
        public GroupLocateViewModel()
        {
            // Groups starts as an empty list for the same reason, while Caption and EmptyDataText
            // stay null until set.
            Groups = new List<Group>();
        }

        public List<Group> Groups { get; set; }

        public string Caption { get; set; }
        public string EmptyDataText { get; set; }
    }

    public class Group
    {
        public Group() { }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public int CountOfBookingsToday { get; set; }
        public bool IsCheckedIn { get; set; }
        public string GroupType { get; set; }
        public string GroupCity { get; set; }
        public string GroupPhone { get; set; }
        public string GroupPhoneLabel { get; set; }
        public string GroupEmail { get; set; }
        public string GroupFax { get; set; }
        public string GroupFaxLabel { get; set; }
        public string BillingReference { get; set; }
        public string PONumber { get; set; }
        public bool ContactsRequired { get; set; }
        public int ContactId { get; set; }
      
    }

    public class JsonResponse
    {
        /// <summary>
        /// Success, SuccessMessage and ErrorMessage are set separately; nothing here derives one
        /// message from the flag.
        /// </summary>
        public bool Success { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// JsonData carries an already serialised JSON string, not an object.
        /// </summary>
        public string JsonData { get; set; }
    }
    /// <summary>
    /// Room and building details for the location page. The URL properties normalise what is
    /// stored.
    /// </summary>
    public class LocationDetailsModel
    {
        /// <summary>
        /// The backing fields keep the URL exactly as assigned; the scheme is added only on read,
        /// so the stored value is never changed.
        /// </summary>
        private string _buildingUrl;
        private string _roomUrl;

        public string BuildingCode { get; set; }
        public string BuildingDescription { get; set; }
        public string BuildingNotes { get; set; }
        public string BuildingLocationLink { get; set; }
        public TimeZoneModel BuildingTimeZoneInfo { get; set; }
        /// <summary>
        /// BuildingImages and the other collections on this model are not initialised and read as
        /// null until assigned.
        /// </summary>
        public IEnumerable<ImageModel> BuildingImages { get; set; }
        public string BuildingUrl
        {
            get
            {
                // A null or empty stored URL comes back as an empty string, never null.
                if (string.IsNullOrEmpty(_buildingUrl))
                {
                    return string.Empty;
                }
                return !_buildingUrl.StartsWith("http") ? string.Format("http://{0}", _buildingUrl) : _buildingUrl;
            }
            set { _buildingUrl = value; }
        }

        public string RoomCode { get; set; }
        public string RoomDescription { get; set; }
        public string RoomUrl
        {
            get
            {
                // This is the same normalisation as BuildingUrl, applied to the room's own backing
                // field.
                if (string.IsNullOrEmpty(_roomUrl))
                {
                    return string.Empty;
                }
                return !_roomUrl.StartsWith("http") ? string.Format("http://{0}", _roomUrl) : _roomUrl;
            }
            set { _roomUrl = value; }
        }
       
        public string RoomType { get; set; }
        public int RoomId { get; set; }
        public string Floor { get; set; }
        public string Size { get; set; }
        public string Phone { get; set; }
        public double SetupHours { get; set; }
        public double TeardownHours { get; set; }
        public string Notes { get; set; }
        public bool RequiresCheckIn { get; set; }
        public int CheckInMinutes { get; set; }
        public bool HasFloorMap { get; set; }
        public int FloorMapId { get; set; }
        public string FloorMapHash { get; set; }
        public string FloorMapWebserviceUrl { get; set; }
        public string LocationDetailsUrl { get; set; }

        public IEnumerable<SetupTypeModel> SetupTypes { get; set; }
        public IEnumerable<BaseGridModel> Features { get; set; }
        public IEnumerable<LocationDetailTemplateModel> Templates { get; set; }
        public IList<UdfsModel> RoomUdfs { get; set; }
        public IList<UdfsModel> BuildingUdfs { get; set; }
        public IEnumerable<ImageModel> RoomImages { get; set; }
        public IList<BaseKeyValueModel> RoomDetailsCollection { get; set; }

        /// <summary>
        /// A new list is built on every read. Order matters: Setup Types is always first and
        /// Availability always last.
        /// </summary>
        public IEnumerable<string> TabItems
        {
            get
            {
                // With no room code this is a building view, which has no tabs.
                if (string.IsNullOrEmpty(RoomCode))
                {
                    return new List<string>();
                }
                // The SetupTypes text is added whenever a room code exists, and Availability is
                // added at the end, so a room view always has at least two tabs. For example, with
                // Features null and HasFloorMap false the list is SetupTypes, Availability; with
                // features present and a floor map it has four entries.
                var tabList = new List<string> { ScreenText.SetupTypes };
                // Features is shown only when the list is non-null and has at least one entry.
                if (Features != null && Features.Any()) { tabList.Add(ScreenText.Features); }
                // HasFloorMap alone decides whether the floor-map tab appears; FloorMapId and
                // FloorMapHash are not checked here.
                if (HasFloorMap) { tabList.Add(ScreenText.FloorMap); }
                tabList.Add(ScreenText.Availability);
                return tabList;
            }
        }

        public int AvailabilityStartHour { get; set; }
    }
}
