using System;
using System.Data;
using Obbevo.Core;
using System.Globalization;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// Represents a building in a campus.
    /// </summary>
    [Serializable]
    public class Building: IComparable<Building>, IDropDownBindableItem, IToolTip
    {
        /// <summary>
        /// Null unless the four-argument constructor ran; the other constructors leave it unset.
        /// </summary>
        private DataTable _imagesAndAttachments;
        private string _url;

        private int _id;
        private string _description;
        private string _code;

        private double _latitude;
        private double _longitude;

        private string _timezone;
        /// <summary>
        /// -99 marks "no timezone id loaded"; it stays -99 when the row has no TimezoneId column or
        /// the favorite constructor is used.
        /// </summary>
        private int _timezoneId = -99;
        private string _tzAbbreviation;
        private string _optGroup;
        private string _notes;

        private RoomsCollection _rooms = new RoomsCollection();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Building()
        { }

        /// <summary>
        /// Constructor that accepts facilities details.
        /// </summary>
        /// <param name="buildingDetails">The raw <see cref="DataRow"/>/</param>
        public Building(DataRow buildingDetails)
        {
            if (buildingDetails == null)
            {
                throw new ArgumentException(Resources.BuildingNullRowError, "buildingDetails");
            }

            Load(buildingDetails);
        }
        
        /// <summary>
        /// Only BuildingId, BuildingCode and BuildingDescription are required columns; a missing
        /// one throws from the indexer. Optional columns are checked by name first, so a narrower
        /// result set still loads.
        /// </summary>
        public virtual void Load(DataRow buildingDetails)
        {            
            _id = Utilities.GetInt(buildingDetails["BuildingId"]);
            _code = buildingDetails["BuildingCode"].ToString();
            _description = buildingDetails["BuildingDescription"].ToString();

            // A column that is present but DBNull yields an empty string here, not null; a column
            // that is absent leaves the field null.
            if (buildingDetails.Table.Columns.Contains("Notes"))
            {
                _notes = buildingDetails["Notes"].ToString();
            }

            if (buildingDetails.Table.Columns.Contains("OptGroup"))
            {
                _optGroup = buildingDetails["OptGroup"].ToString();
            }
            if(buildingDetails.Table.Columns.Contains("timezone"))
            {
                _timezone = buildingDetails["timezone"].ToString();
            }

            if (buildingDetails.Table.Columns.Contains("TimezoneId"))
            {
                _timezoneId = Utilities.GetInt(buildingDetails["TimezoneId"]);
            }
        }


        /// <summary>
        /// Constructor that accepts facilities detail and images.
        /// </summary>
        /// <param name="buildingDetails">The raw <see cref="DataRow"/>/</param>
        /// <param name="imagesAndAttachments">The <see cref="DataTable"/> of images and attachments.</param>
        /// <param name="udfQuestions">The DataTable of udf questions for this building</param>
        /// <param name="udfAnswers">The DataTable of answers to udf questions</param>
        public Building(DataRow buildingDetails, DataTable imagesAndAttachments, DataTable udfQuestions, DataTable udfAnswers)
        {
                // Unlike the other constructor, this one does not call Load, so a change to the
                // column mapping must be made in both places.
                if (buildingDetails == null)
                {
                    throw new ArgumentException(Resources.BuildingNullRowError, "buildingDetails");
                }

                // The parameter name passed here does not match the argument name, so the
                // exception reports "buildingItems".
                if (imagesAndAttachments == null)
                {
                    throw new ArgumentNullException("buildingItems", Resources.DataTableCantBeNull);
                }

                _id = Utilities.GetInt(buildingDetails["BuildingId"]);
                _code = buildingDetails["BuildingCode"].ToString();
                _description = buildingDetails["BuildingDescription"].ToString();

                if (buildingDetails.Table.Columns.Contains("Notes"))
                {
                    _notes = buildingDetails["Notes"].ToString();
                }

                if (buildingDetails.Table.Columns.Contains("OptGroup"))
                {
                    _optGroup = buildingDetails["OptGroup"].ToString();
                }

                // Url, Latitude, Longitude and TZAbbreviation are read only by this constructor;
                // buildings built from a single row keep the defaults (null, 0.0, 0.0, null).
                if (buildingDetails.Table.Columns.Contains("Url"))
                {
                    _url = buildingDetails["Url"].ToString();
                }

                if (buildingDetails.Table.Columns.Contains("Latitude"))
                {
                    _latitude = Utilities.GetDouble(buildingDetails["Latitude"]);
                }

                if (buildingDetails.Table.Columns.Contains("Longitude"))
                {
                    _longitude = Utilities.GetDouble(buildingDetails["Longitude"]);
                }

                if (buildingDetails.Table.Columns.Contains("timezone"))
                {
                    _timezone = buildingDetails["timezone"].ToString();
                }

                if (buildingDetails.Table.Columns.Contains("TimezoneId"))
                {
                    _timezoneId = Utilities.GetInt(buildingDetails["TimezoneId"]);
                }

                if (buildingDetails.Table.Columns.Contains("TZAbbreviation"))
                {
                    _tzAbbreviation = buildingDetails["TZAbbreviation"].ToString();
                }


                _imagesAndAttachments = imagesAndAttachments;

                // The UDF tables are not null-checked and may be stored as null, for example when
                // the DataSet has no table of that name.
                BuildingUdfs = udfQuestions;
                BuildingUdfAnswers = udfAnswers;
        }

        /// <summary>
        /// Constructor for loading a building saved as a favorite
        /// </summary>
        /// <param name="id">The building id.</param>
        /// <param name="code">The building code.</param>
        /// <param name="description">The building description.</param>
        /// <param name="timezone">The building timezone.</param>
        public Building(Int32 id, String code, String description, String timezone)
        {
            _id = id;
            _code = code;
            _description = description;
            _timezone = timezone;
        }
        
        /// <summary>
        /// Gets the images and attachments for the building.
        /// </summary>
        public DataTable ImagesAndAttachments
        {
            get { return _imagesAndAttachments; }
        }

        /// <summary>
        /// Gets the url to the facility.
        /// </summary>
        public String Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Gets the id of the building.
        /// </summary>
        public Int32 Id
        {
            get { return _id; }
        }


        /// <summary>
        /// Gets the description of the building.
        /// </summary>
		public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets the code of the building.
        /// </summary>
		public string Code
        {
            get { return _code; }
        }

        /// <summary>
        /// Gets the location latitude of the building.
        /// </summary>
        public Double Latitude
        {
            get { return _latitude; }
        }

        /// <summary>
        /// Gets the location longitude of the building.
        /// </summary>
        public Double Longitude
        {
            get { return _longitude; }
        }

        /// <summary>
        /// Gets the timezone the building is located in.
        /// </summary>
        public String Timezone
        {
            get { return _timezone; }
        }

        /// <summary>
        /// Gets the ID of the building's timezone 
        /// </summary>
        public int TimezoneId
        {
            get { return _timezoneId; }
        }

        public string TZAbbreviation
        {
            get { return _tzAbbreviation; }
        }

        /// <summary>
        /// Gets the optgroup.
        /// </summary>
        public string OptGroup
        {
            get
            {
                // Normalizes null to an empty string, so callers grouping drop-down items never
                // see null.
                if (!String.IsNullOrEmpty(_optGroup))
                {
                    return _optGroup;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Gets the display string for a building, uses EMS default.
        /// </summary>
        public virtual string Display 
        {
            get { return BuildDisplay(EmsParameters.DefaultBuildingDisplay); } 
        }

        /// <summary>
        /// Gets the display string for a building, uses the DropDown Display param.
        /// </summary>
        public string DropDownDisplay
        {
            get { return BuildDisplay(EmsParameters.DropDownBuildingDisplay); }  
        }

        /// <summary>
        /// Gets a value indicating how the building should be displayed over an Academic Book or Schedule of Events filter.
        /// </summary>
        public string AcademicBookDisplay
        {
            get { return BuildDisplay(Personalization.CampusPersonalizer.AcademicBookBuildingDisplay); }  
        }

        /// <summary>
        /// Returns a string representation of the building for display, using the given display type.
        /// </summary>
        public string BuildDisplay(BuildingDisplay display)
        {
           // The Description is returned when the setting is Description, and the Code otherwise;
           // a building with an empty Code always falls back to Description.
           if (display != BuildingDisplay.Description && !String.IsNullOrEmpty(Code))
            {
                return Code;
            }
            else
           {
               return Description;
           }
        }
        
        /// <summary>
        /// Gets any notes associated with the building.
        /// </summary>
        public string Notes
        {
            get { return _notes; }
        }

        /// <summary>
        /// Gets the rooms within the building.
        /// </summary>
        public RoomsCollection Rooms
        {
            get { return _rooms; }
        }

        /// <summary>
        /// Adds rooms whose BuildingId matches this building; calling it twice adds the same rooms
        /// again, since Rooms is never cleared.
        /// </summary>
        public void LoadRooms(DataTable rooms)
        {
            if (rooms == null)
            {
                throw new ArgumentNullException("rooms", Resources.DataTableCantBeNull);
            }
            // The filter is built with the invariant culture so the id has no group separators,
            // e.g. 1234 gives "BuildingId = 1234".
            DataView tempRooms = new DataView(rooms, "BuildingId = " + Id.ToString(CultureInfo.InvariantCulture), "", DataViewRowState.CurrentRows);
            for (int i = 0; i < tempRooms.Count; i++)
            {
                Rooms.Add(new Room(tempRooms[i]));
            }
            tempRooms.Dispose();
        }

        /// <summary>
        /// Loads the rooms for the building and optimizes their setup and image lookups.
        /// </summary>
        /// <param name="rooms">The <see cref="DataTable"/> of rooms.</param>
        /// <param name="setupTypes">The <see cref="DataTable"/> of custom setup types.</param>
        public void LoadRooms(DataTable rooms, DataTable setupTypes)
        {
            if (rooms == null)
            {
                throw new ArgumentNullException("rooms", Resources.DataTableCantBeNull);
            }
            if (setupTypes == null)
            {
                throw new ArgumentNullException("setupTypes", Resources.DataTableCantBeNull);
            }

            // Same filter as the single-table overload; each room also gets its setup types loaded
            // before it is added.
            DataView tempRooms = new DataView(rooms, "BuildingId = " + Id.ToString(CultureInfo.InvariantCulture), "", DataViewRowState.CurrentRows);

            for (int i = 0; i < tempRooms.Count; i++)
            {
                Room tempRoom = new Room(tempRooms[i]);
                tempRoom.LoadSetupTypes(setupTypes);
                Rooms.Add(tempRoom);
            }
            tempRooms.Dispose();
        }
        /// <summary>
        /// Compares two facilities and puts them in alphabetical order.
        /// </summary>
        /// <param name="other"></param>
        public int CompareTo(Building other)
        {
            if (other == null)
            {
                throw new ArgumentException(Resources.BuildingCantBeNull, "other");
            }

            
                // Ordinal comparison is case-sensitive and culture-blind, so "annex" sorts after
                // "Zoology".
                return StringComparer.Ordinal.Compare(Description, other.Description);

        }

        /// <summary>
        /// Gets the udf questions that are defined for this building.
        /// </summary>
        public DataTable BuildingUdfs { get; set;}

        /// <summary>
        /// Gets the answers to the udf questions defined for this building.
        /// </summary>
        public DataTable BuildingUdfAnswers { get; set; }




        #region IToolTip Members

        public string ToolTipId
        {
            // Prefixes the id so building tooltips get distinct client ids, e.g. id 7 gives
            // "Building-7".
            get { return string.Format(CultureInfo.InvariantCulture, "Building-{0}", this.Id); }
        }

        public string ToolTipClientId
        {
            get { return ToolTipId; }
        }

        public string ToolTipTitle
        {
            get { return this.Description; }
        }

        #endregion
    }
}
