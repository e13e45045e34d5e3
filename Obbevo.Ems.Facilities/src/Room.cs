/*
 * Models a bookable room and the lists built around it, filled from ADO.NET rows whose column
 * names vary by constructor. Room is filled either by a constructor or by Load, which
 * RoomsCollection calls for each row of a table before sorting the list for drop-down binding.
 * Each room's display text comes from BuildDisplay: a non-empty override description wins, then
 * the code when the configured RoomDisplay is Code, and otherwise the description. Setup types are
 * read into a SetupTypesCollection, whose GetById lookup gives DefaultSetupType. RoomToolTipRow
 * only supplies a default one-row tool tip layout.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Security;

using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Personalization;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// Contains details about a room
    /// </summary>
    [Serializable()]
    public class Room : IComparable<IRoom>, IDropDownBindableItem, IToolTip, IRoom
    {
        #region Member Variables

        private RoomRequestType _recordType;
        private RoomRequestType _recordTypeForDisplay;
        private string _overrideDescription;
        private string _setupTypeDescription;
        private int _daysAvailable;
        private DataTable _imagesAndAttachments;
        private string _url;
        /// <summary>
        /// Starts empty and has no setter, so related rooms are added through the list this getter
        /// returns.
        /// </summary>
        private RoomsCollection _relatedRooms = new RoomsCollection();
        private int _capacity;
        private int _id;
        private int _seqNo;
        private string _description;
        private string _code;
        private Building _building;
        /// <summary>
        /// Stays -1 unless one of the two full-detail constructors or the FloorMapId setter assigns
        /// a value.
        /// </summary>
        private int _floorMapId = -1;
        private string _floor;
        private string _size;
        private double _setupHours;
        private double _teardownHours;
        private string _phone;
        private string _notes;
        private int _defaultSetupTypeId;
        private SetupTypesCollection _setupTypes;
        private FeaturesCollection _features;

        #endregion

        #region constructor
        /// <summary>
        /// Creates a room from a data row view
        /// </summary>
        /// <param name="roomDetails"><see cref="DataRowView"/></param>
        public Room(DataRowView roomDetails)
        {
            // The DataRowView columns are RoomId, RoomCode, RoomDescription and SeqNo; building,
            // setup types and features stay null for rooms made this way.
            if (roomDetails == null)
            {
                throw (new ArgumentNullException("roomDetails", Resources.DataRowViewCantBeNull));
            }
            _id = Utilities.GetInt(roomDetails["RoomId"]);
            _code = roomDetails["RoomCode"].ToString();
            _description = roomDetails["RoomDescription"].ToString();
            _seqNo = Utilities.GetInt(roomDetails["SeqNo"]);
        }

        #region Properties

        public virtual RoomRequestType RecordType
        {
            get
            {
                return _recordType;
            }
            set
            {
                _recordType = value;
            }
        }

        public virtual RoomRequestType RecordTypeForDisplay
        {
            get
            {
                return _recordTypeForDisplay;
            }
            set
            {
                _recordTypeForDisplay = value;
            }
        }


        #endregion

        /// <summary>
        /// Creates a room, checking that the data row is supplied
        /// </summary>
        /// <param name="room"><see cref="DataRow"/></param>
        public Room(DataRow room)
        {
            // This overload only checks its argument and reads no columns, so every field keeps
            // its default value.
            if (room == null)
            {
                throw (new ArgumentNullException("room", Resources.DataRowCantBeNull));
            }
        }

        public Room()
        {

        }

        public string BuildingDescription
        { 
            get
            {
                // Needs a building. Constructors such as the three-argument one leave _building
                // null, and this getter then throws a NullReferenceException.
                return this.Building.Description;
            }
        }

        /// <summary>
        /// Reads the RoomCode/RoomDescription row shape that RoomsCollection uses, not the
        /// Code/Description shape read by the full-detail constructors. It does not check room for
        /// null, so a null row throws from the first indexer.
        /// </summary>
        public virtual void Load(DataRow room)
        {
            _id = Utilities.GetInt(room["RoomId"]);
            _code = room["RoomCode"].ToString();
            _description = room["RoomDescription"].ToString();
            _seqNo = Utilities.GetInt(room["SeqNo"]);
            // SetupType and DaysAvailable are optional columns: when they are absent, the fields
            // keep their previous values. The building columns below are required.
            if (room.Table.Columns.Contains("SetupType"))
            {
                _setupTypeDescription = room["SetupType"].ToString();
            }

            // Each Load replaces the building with a new Building built from the row's BuildingId,
            // BuildingCode, BuildingDescription and Timezone.
            _building = new Building(Utilities.GetInt(room["BuildingId"]), room["BuildingCode"].ToString(),
                                     room["BuildingDescription"].ToString(),
                                     room["Timezone"].ToString());
            if (room.Table.Columns.Contains("DaysAvailable"))
            {
                _daysAvailable = Utilities.GetInt(room["DaysAvailable"]);
            }
        }

        public Room(int id)
        {
            _id = id;
            // Only the -1 id gets empty code, description and a placeholder building with id -1;
            // any other id leaves those fields null.
            if (id == -1)
            {
                _code = string.Empty;
                _description = string.Empty;
                _building = new Building(-1, string.Empty, string.Empty, string.Empty);
            }
        }

        public Room(int id, int buildingId, RoomRequestType requestType, string overrideDescription)
        {
            // Goes through the Id property, which writes the same _id field that the other
            // constructors set directly.
            Id = id;
            _building = new Building(buildingId, "", "", "");
            _recordType = requestType;
            _overrideDescription = overrideDescription;
            // Set even when overrideDescription is null or empty. BuildDisplay tests the string
            // itself, so an empty override still falls through to code or description.
            IsOverrideDescription = true;
        }

        /// <summary>
        /// Creates a room with the specified id, code and description
        /// </summary>
        /// <param name="id">RoomId</param>
        /// <param name="code">Room Code</param>
        /// <param name="description">Room Description</param>
        public Room(int id, string code, string description)
        {
            _id = id;
            _code = code;
            _description = description;
        }

        /// <summary>
        /// Creates a room within the specified building
        /// </summary>
        /// <param name="id">RoomId</param>
        /// <param name="code"></param>
        /// <param name="description"></param>
        /// <param name="buildingId"></param>
        /// <param name="buildingCode"></param>
        /// <param name="buildingDescription"></param>
        public Room(int id, string code, string description, int buildingId, string buildingCode, string buildingDescription
            , string timezone)
        {
            _id = id;
            _code = code;
            _description = description;
            _building = new Building(buildingId, buildingCode, buildingDescription
                                     , timezone);
        }
        public Room(int id, string code, string description, int buildingId, string buildingCode, string buildingDescription, string overrideDescription
            , string timezone)
        {
            _id = id;
            _code = code;
            _description = description;
            _building = new Building(buildingId, buildingCode, buildingDescription
                                     , timezone);
            _overrideDescription = overrideDescription;
            // The flag is forced true here in the same way, whatever text was passed.
            IsOverrideDescription = true;
        }

        #endregion

        #region properties

        public bool IsOverrideDescription { get; set; }
        public string OverrideDescription
        {
            get { return _overrideDescription; }
            set
            {
                // Only a non-empty value raises the flag, and nothing here clears it, so once it
                // is true it stays true after the override is set to null or empty.
                if (!string.IsNullOrEmpty(value))
                {
                    IsOverrideDescription = true;
                }
                _overrideDescription = value;
            }
        }

        public string SetupTypeDescription
        {
            get
            {
                return _setupTypeDescription;
            }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Constructor with setups
        /// </summary>
        /// <param name="roomDetails"></param>
        /// <param name="setupTypes"></param>
        /// <param name="features"></param>
        /// <param name="imagesAndAttachments"></param>
        public Room(DataRow roomDetails, DataTable setupTypes, DataTable features, DataTable imagesAndAttachments, int floorMapId, DataTable udfQuestions, DataTable udfAnswers)
        {
            // Only these four arguments are checked; floorMapId and the UDF tables are stored as
            // given, including null.
            if (roomDetails == null)
            {
                throw (new ArgumentNullException("roomDetails", Resources.DataRowCantBeNull));
            }
            if (features == null)
            {
                throw (new ArgumentNullException("features", Resources.DataTableCantBeNull));
            }
            if (setupTypes == null)
            {
                throw (new ArgumentNullException("setupTypes", Resources.DataTableCantBeNull));
            }
            if (imagesAndAttachments == null)
            {
                throw (new ArgumentNullException("imagesAndAttachments", Resources.DataTableCantBeNull));
            }

            _id = Utilities.GetInt(roomDetails["RoomId"]);
            // These columns are named Code and Description, unlike the RoomCode/RoomDescription
            // columns that Load expects.
            _code = roomDetails["Code"].ToString();
            _description = roomDetails["Description"].ToString();
            RoomType = roomDetails["RoomType"].ToString();
            _floor = roomDetails["Floor"].ToString();
            _size = roomDetails["Size"].ToString();
            _setupHours = Utilities.GetDouble(roomDetails["SetupHours"]);
            _teardownHours = Utilities.GetDouble(roomDetails["TeardownHours"]);
            _phone = roomDetails["Phone"].ToString();
            // Turns line feeds into HTML breaks so the notes render on a web page. Carriage
            // returns are left in place, so "a\r\nb" becomes "a\r<br />b".
            _notes = roomDetails["Notes"].ToString().Replace("\n", "<br />");
            // The table's first two columns are read by position as id and description, so their
            // order matters; see SetupTypesCollection.
            _setupTypes = new SetupTypesCollection(setupTypes);
            _defaultSetupTypeId = Utilities.GetInt(roomDetails["DefaultSetupTypeId"]);
            _features = new FeaturesCollection(features);
            _imagesAndAttachments = imagesAndAttachments;
            // Url is optional, and _url stays null when the column is absent.
            if (roomDetails.Table.Columns.Contains("Url"))
            {
                _url = roomDetails["Url"].ToString();
            }
            _floorMapId = floorMapId;
            RoomUdfs = udfQuestions;
            RoomUdfAnswers = udfAnswers;
        }
        /// <summary>
        /// Constructor with setups, check-in details and template assignments
        /// </summary>
        /// <param name="roomDetails"><see cref="DataRow"/></param>
        public Room(DataRow roomDetails, DataTable setupTypes, DataTable features, DataTable imagesAndAttachments, DataTable templateAssignments, int floorMapId, DataTable udfQuestions, DataTable udfAnswers)
        {
            // Differs from the previous overload by also reading check-in settings and storing the
            // template assignments table.
            if (roomDetails == null)
            {
                throw (new ArgumentNullException("roomDetails", Resources.DataRowCantBeNull));
            }
            if (features == null)
            {
                throw (new ArgumentNullException("features", Resources.DataTableCantBeNull));
            }
            if (setupTypes == null)
            {
                throw (new ArgumentNullException("setupTypes", Resources.DataTableCantBeNull));
            }
            if (imagesAndAttachments == null)
            {
                throw (new ArgumentNullException("imagesAndAttachments", Resources.DataTableCantBeNull));
            }

            _id = Utilities.GetInt(roomDetails["RoomId"]);
            _code = roomDetails["Code"].ToString();
            _description = roomDetails["Description"].ToString();
            RoomType = roomDetails["RoomType"].ToString();
            _floor = roomDetails["Floor"].ToString();
            _size = roomDetails["Size"].ToString();
            _setupHours = Utilities.GetDouble(roomDetails["SetupHours"]);
            _teardownHours = Utilities.GetDouble(roomDetails["TeardownHours"]);
            _phone = roomDetails["Phone"].ToString();
            _notes = roomDetails["Notes"].ToString().Replace("\n", "<br />");
            // These are direct casts, so the columns must hold a non-null bool and int; a DBNull
            // value throws InvalidCastException.
            RequiresCheckIn = (bool)roomDetails["RequiresCheckIn"];
            CheckInMinutes = (int)roomDetails["CheckInMinutes"];
            _setupTypes = new SetupTypesCollection(setupTypes);
            _defaultSetupTypeId = Utilities.GetInt(roomDetails["DefaultSetupTypeId"]);
            _features = new FeaturesCollection(features);
            _imagesAndAttachments = imagesAndAttachments;
            if (roomDetails.Table.Columns.Contains("Url"))
            {
                _url = roomDetails["Url"].ToString();
            }
            // Stored without a null check, like the UDF tables below.
            TemplateAssignments = templateAssignments;
            _floorMapId = floorMapId;
            RoomUdfs = udfQuestions;
            RoomUdfAnswers = udfAnswers;
        }

        #endregion

        #region properties

        public int DaysAvailable
        {
            get { return _daysAvailable; }
        }

        public DataTable ImagesAndAttachments
        {
            get { return _imagesAndAttachments; }
        }

        public int FloorMapId
        {
            get { return _floorMapId; }
            set { _floorMapId = value; }
        }

        public string Url
        {
            get { return _url; }
        }


        public int Capacity
        {
            get { return _capacity; }
            set { _capacity = value; }
        }

        /// <summary>
        /// Not set by any constructor or by Load here, so it stays 0 unless a caller assigns it.
        /// </summary>
        public int MinCapacity { get; set; }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int SeqNo
        {
            get { return _seqNo; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Code
        {
            get { return _code; }
        }

        public Building Building
        {
            get { return _building; }
        }

        public string OptGroup
        {
            // Needs a non-null building, like BuildingDescription; the building's Display text
            // becomes the drop-down option group.
            get { return _building.Display; }
        }

        public string DropDownDisplay
        {
            get
            {
                // Same text as Display, but this one is not virtual, so a subclass that overrides
                // Display does not change drop-down text.
                return BuildDisplay(EmsParameters.DefaultRoomDisplay);
            }
        }

        public string AcademicBookDisplay
        {
            get
            {
                // Same precedence as the other display properties, but uses the academic booking
                // display setting instead of the system default.
                return BuildDisplay(CampusPersonalizer.AcademicBookRoomDisplay);
            }
        }

        public virtual string Display
        {
            get
            {
                return BuildDisplay(EmsParameters.DefaultRoomDisplay);
            }
        }

        /// <summary>
        /// Example: with override "Main Hall", that text is returned whatever display is. With no
        /// override, display Code and code "R101", the result is "R101". If the code is empty, the
        /// description is returned instead.
        /// </summary>
        protected string BuildDisplay(RoomDisplay display)
        {
            if (!string.IsNullOrEmpty(OverrideDescription))
            {
                return OverrideDescription;
            }
            if (display == RoomDisplay.Code && !string.IsNullOrEmpty(Code))
            {
                return Code;
            }
            return Description; 
        }

        /// <summary>
        /// Only the two full-detail constructors set this; the private setter keeps it read-only to
        /// callers.
        /// </summary>
        public string RoomType { get; private set; }

        public string Floor
        {
            get { return _floor; }
        }

        public string Size
        {
            get { return _size; }
        }

        public double SetupHours
        {
            get { return _setupHours; }
            set { _setupHours = value; }
        }

        public double TeardownHours
        {
            get { return _teardownHours; }
            set { _teardownHours = value; }
        }

        public string Phone
        {
            get { return _phone; }
        }

        public string Notes
        {
            get { return _notes; }
        }

        public bool RequiresCheckIn { get; set; }

        public int CheckInMinutes { get; set; }

        public SetupType DefaultSetupType
        {
            get
            {
                // Throws NullReferenceException when SetupTypes was never loaded, which is the
                // case for every constructor except the two full-detail ones until LoadSetupTypes
                // runs. It returns null when no loaded setup type has the default id.
                return SetupTypes.GetById(_defaultSetupTypeId);
            }
        }

        public SetupTypesCollection SetupTypes
        {
            get { return _setupTypes; }
        }

        public FeaturesCollection Features
        {
            get { return _features; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Replaces any existing setup types with the rows from a table that may hold setups for
        /// many rooms, keeping only those whose RoomId equals this room's Id.
        /// </summary>
        public void LoadSetupTypes(DataTable setups)
        {
            if (setups == null)
            {
                throw (new ArgumentNullException("setups", Resources.DataTableCantBeNull));
            }
            _setupTypes = new SetupTypesCollection();

            // The id is formatted with the invariant culture so the filter expression stays
            // parseable, for example "RoomId = 42". CurrentRows leaves out deleted rows.
            DataView setupsView = new DataView(setups, "RoomId = " + Id.ToString(CultureInfo.InvariantCulture),
                                               "", DataViewRowState.CurrentRows);
            for (int index = 0; index < setupsView.Count; index++)
            {
                // Unlike SetupTypesCollection(DataTable), this reads id and description by the
                // column names SetupTypeId and SetupType rather than by position.
                SetupTypes.Add(new SetupType(Utilities.GetInt(setupsView[index]["SetupTypeId"]),
                                   setupsView[index]["SetupType"].ToString(),
                                   Utilities.GetInt(setupsView[index]["Capacity"]),
                                   Utilities.GetInt(setupsView[index]["MinCapacity"])));
            }
            // Not reached if a row conversion throws first, because the view is not disposed in a
            // finally block.
            setupsView.Dispose();
        }

        #endregion

        #region IComparable Members
        /// <summary>
        /// Sorts by description only. The comparison is ordinal, so it is case-sensitive and
        /// uppercase letters come first: "Zeta" sorts before "alpha". Rooms with equal descriptions
        /// compare as 0.
        /// </summary>
        public int CompareTo(IRoom other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other", Resources.RoomCantBeNull);
            }
            StringComparer comparer = StringComparer.Ordinal;
            return comparer.Compare(Description, other.Description);
        }

        #endregion

        #region IRoom Members

        public RoomsCollection RelatedRooms
        {
            get { return _relatedRooms; }
        }

        public DataTable TemplateAssignments { get; set; }

        public DataTable RoomUdfs { get; set; }

        public DataTable RoomUdfAnswers { get; set; }

        #endregion

        #region IToolTip Members

        public string ToolTipId
        {
            // Formatted with the invariant culture, for example "Room-42" for Id 42.
            get { return String.Format(CultureInfo.InvariantCulture, "Room-{0}", Id); }
        }

        public string ToolTipClientId
        {
            // Returns the same value as ToolTipId.
            get { return ToolTipId; }
        }

        public string ToolTipTitle
        {
            get { return Description; }
        }

        #endregion


    }
    /// <summary>
    /// A list of rooms that can be bound to a drop-down, with a flag for whether options are
    /// grouped under their building.
    /// </summary>
    [Serializable()]
    public class RoomsCollection : System.Collections.Generic.List<IRoom>, IBindableToDropDown
    {
        #region Member variables

        private bool _suppressOptGroups;

        #endregion

        #region constructors

        public RoomsCollection()
        {
        }

        /// <summary>
        /// Constructor for a list of Rooms
        /// </summary>
        /// <param name="rooms"></param>
        public RoomsCollection(DataTable rooms)
        {
            if (rooms == null)
            {
                throw (new ArgumentNullException("rooms", Resources.DataTableCantBeNull));
            }

            // Each row goes through the parameterless constructor and then Load, so the table
            // needs RoomId, RoomCode, RoomDescription, SeqNo and the four building columns.
            foreach (DataRow row in rooms.Rows)
            {
                Room item = new Room();
                item.Load(row);
                Add(item);
            }
        }

        #endregion

         /// <summary>
         /// Only stored here. RoomsDataSource sets it to the same value it used to choose the sort
         /// order.
         /// </summary>
         public bool SuppressOptGroups
        {
            get { return _suppressOptGroups; }
            set { _suppressOptGroups = value; }
        }

        #region static method for drop down support

        public static RoomsCollection RoomsDataSource(DataTable roomsTable, string sortProperty, ListSortDirection sortDirection)
        {
            // Keeps option groups by passing false for suppressOptGroups.
            return RoomsDataSource(roomsTable, false, sortProperty, sortDirection);
        }

        public static RoomsCollection RoomsDataSource(DataTable roomsTable, bool suppressOptGroups, string sortProperty, ListSortDirection sortDirection)
        {
            RoomsCollection itemsToBind = new RoomsCollection(roomsTable);
            // Utilities.SortersForDropDown turns the sort property, direction and grouping flag
            // into the comparison list that GenericComparer applies. Sorting happens before the
            // flag is stored, so both follow the same suppressOptGroups value.
            itemsToBind.Sort(new GenericComparer<IRoom>(Utilities.SortersForDropDown(sortProperty, sortDirection, suppressOptGroups)));
            itemsToBind.SuppressOptGroups = suppressOptGroups;
            return itemsToBind;
        }

        #endregion
    }

    /// <summary>
    /// Holds only static helpers; the private constructor prevents instances.
    /// </summary>
    [Serializable()]
    public sealed class RoomToolTipRow
    {
        #region constructor

        private RoomToolTipRow()
        {
        }

        #endregion

        #region static constructors
        /// <summary>
        /// Builds the default tool tip rows for a room
        /// </summary>
        /// <param name="code"></param>
        public static Collection<ToolTipRowItem> CampusDefault(string code)
        {
            // Returns a new collection on each call, holding one item built from the room code and
            // the label text "Code".
            return (new Collection<ToolTipRowItem>{ new ToolTipRowItem(code, "Code")});
        }

        #endregion
    } 

    /// <summary>
    /// Contains details about a setup type, and is designed to be imbedded into the room collection
    /// </summary>
    [Serializable()]
    public class SetupType : IComparable<SetupType>
    {
        #region Member Variables

        /// <summary>
        /// Constructors that take fewer arguments leave _capacity and _minCapacity at 0, and
        /// _description at null for the id-only constructor.
        /// </summary>
        private int _id;
        private string _description;
        private int _capacity; 
        private int _minCapacity;

        #endregion

        #region constructor
        /// <summary>
        /// Constructor for SetupType
        /// </summary>
        /// <param name="setupTypeId"></param>
        /// <param name="description"></param>
        /// <param name="capacity"></param>
        /// <param name="minCapacity"></param>
        public SetupType(int setupTypeId, string description, int capacity, int minCapacity)
        {
            _id = setupTypeId;
            _description = description;
            _capacity = capacity;
            _minCapacity = minCapacity;
        }

        /// <summary>
        /// Creates a setup type with the specified ID and description
        /// </summary>
        /// <param name="setupTypeId"></param>
        /// <param name="description"></param>
        public SetupType(int setupTypeId, string description)
        {
            _id = setupTypeId;
            _description = description;
        }

        /// <summary>
        /// Creates a setup type with the specified ID
        /// </summary>
        /// <param name="setupTypeId"></param>
        public SetupType(int setupTypeId)
        {
            _id = setupTypeId;
        }

        #endregion

        #region properties

        public int Id
        {
            get { return _id; }
        }

        public string Description
        {
            get { return _description; }
        }

        public int Capacity
        {
            get { return _capacity; }
        }

        public int MinCapacity
        {
            get { return _minCapacity; }
        }

        #endregion

        #region IComparable Members
        /// <summary>
        /// Uses the same ordinal, case-sensitive description comparison as Room.CompareTo.
        /// </summary>
        public int CompareTo(SetupType other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other", Resources.ObjectCantBeNull);
            }
            StringComparer comparer = StringComparer.Ordinal;
            return comparer.Compare(Description, other.Description);
        }

        #endregion
    }

    /// <summary>
    /// Callers of DefaultSetupType use GetById on this list to find the room's default setup.
    /// </summary>
    [Serializable()]
    public class SetupTypesCollection : System.Collections.Generic.List<SetupType>
    {
        #region constructors
        /// <summary>
        /// Constructor for a setupTypes collection (used for drop down list binding)
        /// </summary>
        /// <param name="setupTypes"></param>
        public SetupTypesCollection(DataTable setupTypes)
        {
            if (setupTypes == null)
            {
                throw (new ArgumentNullException("setupTypes", Resources.DataTableCantBeNull));
            }
            // Columns 0 and 1 are read by position as id and description, while Capacity and
            // MinCapacity are looked up by name. A table whose first two columns are in another
            // order gives wrong ids without raising an error.
            foreach (DataRow row in setupTypes.Rows)
            {
                Add(new SetupType(Utilities.GetInt(row[0]), row[1].ToString(),
                                  Utilities.GetInt(row["Capacity"]), Utilities.GetInt(row["MinCapacity"])));
            }
        }

        public SetupTypesCollection()
        {
        }

        #endregion

        /// <summary>
        /// A linear scan. With duplicate ids the first match in list order wins, and an id that is
        /// absent returns null instead of throwing.
        /// </summary>
        public SetupType GetById(int setupTypeId)
        {
            foreach (SetupType item in this)
            {
                if (item.Id == setupTypeId)
                {
                    return item;
                }
            }
            return null;
        }

    }
}
