using System;
using System.Data;
using Obbevo.Core;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities
{
  /// <summary>
  /// Represents a facility
  /// </summary>
  [Serializable]
  public class Room : Ems.Facilities.Room
  {
    private string _price;
    private Ems.Facilities.SetupType _setupType;

    #region Constructors

    /// <summary>
    /// Creates a new instance of the <see cref="Room"/> class
    /// </summary>
    public Room() : base()
    {
    }

    /// <summary>
    /// Creates a new instance of the <see cref="Room"/> class for the specified id
    /// </summary>
    public Room(int roomId) : base(roomId)
    {
    }

    /// <summary>
    /// Creates a new instance of the <see cref="Room"/> class
    /// </summary>
    public Room(DataTable relatedRooms, int roomId, bool unavailable, int roomType)
    {
      // Every row, including the one matching roomId, becomes a separate related room; this
      // instance also loads the matching row itself.
      foreach (DataRow row in relatedRooms.Rows)
      {
        Room room = new Room();
        room.Load(row);

        if (Utilities.GetInt(row["RoomId"]) == roomId)
        {
          this.Load(row);

          // RecordType is read again after Load so it comes from the row's RecordType column, not
          // from whatever Load sets.
          this.RecordType = (Ems.Facilities.RoomRequestType)Utilities.GetInt(row["RecordType"]);
          // The unavailable flag overrides both the stored and the displayed request type;
          // otherwise display mirrors the row.
          if (unavailable)
          {
            this.RecordTypeForDisplay = Obbevo.Ems.Facilities.RoomRequestType.Unavailable;
            this.RecordType = Obbevo.Ems.Facilities.RoomRequestType.Unavailable;
          }
          else
          {
            this.RecordTypeForDisplay = this.RecordType;
          }
        }  
        
        this.RelatedRooms.Add(room);
      }
      // Room type 3 blanks the description through the override; the three-argument constructor
      // passes -1, so it never triggers there.
      if (roomType == 3)
      {
        this.OverrideDescription = string.Empty;
        this.IsOverrideDescription = true;
      }
    }

    public Room(DataTable relatedRooms, int roomId, bool unavailable)
      : this(relatedRooms, roomId, unavailable, -1)
    {
    }
    #endregion

    #region Public Methods
    public override void Load(DataRow room)
    {
      base.Load(room);

      // Each column is optional, so rows from different queries can share this loader; a missing
      // column leaves the property unchanged.
      if (room.Table.Columns.Contains("Capacity"))
      {
        this.Capacity = Utilities.GetInt(room["Capacity"]);
      }

      if (room.Table.Columns.Contains("MinCapacity"))
      {
        this.MinCapacity = Utilities.GetInt(room["MinCapacity"]);
      }

      if (room.Table.Columns.Contains("Price"))
      {
        // Price is kept as the row's raw text, unparsed, so formatting follows the source value.
        this._price = room["Price"].ToString();
      }

      if (room.Table.Columns.Contains("RoomType"))
      {
        this.RoomTypeId = Utilities.GetInt(room["RoomType"]);
      }
    }

    /// <summary>
    /// Gets the alert message for this room
    /// </summary>
    /// <returns>An alert message or <see cref="String.Empty"/> if no messages exist</returns>
    public string GetAlert()
    {

      // An id of zero or less means no room was chosen; the lookup needs a real id.
      if (this.Id <= 0)
      {
        throw new Exception("You must specify a room before getting the alert");
      }

      DataSet ds = FacilitiesDatabase.GetRoomDetails(this.Id);

      // The alert is returned only when exactly one table with exactly one row comes back;
      // anything else yields an empty string.
      if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
      {
        return ds.Tables[0].Rows[0]["Alert"].ToString();
      }
      else
      {
        return string.Empty;
      }
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the Room Type Id
    /// </summary>
    public int RoomTypeId { get; private set; }

    /// <summary>
    /// Gets the Room Price
    /// </summary>
    public string Price
    {
      get { return this._price; }
    }

    public string CapacityDisplay
    {
      get
      {
        // -1 means unknown capacity and shows as "NA". A minimum of -1 or 0 shows only the
        // maximum; otherwise a range, e.g. min 10, capacity 40 gives "10-40", and min 10 with
        // unknown capacity gives "10-NA".
        if (EmsParameters.ShowMinCapacity)
        {
          if (this.MinCapacity == -1)
          {
            return this.Capacity != -1 ? this.Capacity.ToString() : "NA";
          }

          if (this.MinCapacity == 0)
          {
            return this.Capacity != -1 ? this.Capacity.ToString() : "NA";
          }

          return string.Format("{0}-{1}", this.MinCapacity, this.Capacity == -1 ? "NA" : this.Capacity.ToString());
        }

        return this.Capacity != -1 ? this.Capacity.ToString() : "NA";
      }
    }

    public int BuildingId
    {
      get { return this.Building.Id; }
    }

    public Obbevo.Ems.Facilities.SetupType SetupType
    {
      get { return this._setupType; }
      set { this._setupType = value; }
    }

    #endregion
  }

  /// <summary>
  /// A modified version of the RoomsCollection
  /// </summary>
  [Serializable]
  public class RoomsCollection<T> : Ems.Facilities.RoomsCollection where T : Room, new()
  {
    #region Public Methods

    /// <summary>
    /// Loads a collection of classes that is a subset of the original collection
    /// </summary>
    /// <param name="rooms">The collection of rooms from the database</param>
    public void LoadCollectionFromTable(DataTable rooms)
    {
      if (rooms == null)
      {
        throw new ArgumentNullException("rooms", Resources.DataTableCantBeNull);
      }

      // Rows are appended; existing items are not cleared, so loading twice duplicates rooms.
      foreach (DataRow row in rooms.Rows)
      {
        T room = new T();
        room.Load(row);
        this.Add(room);
      }
    }

    /// <summary>
    /// Gets a list of rooms from a specified building
    /// </summary>
    /// <param name="buildingId">The building to look for rooms in</param>
    public RoomsCollection<T> GetByBuilding(int buildingId)
    {
      // The new collection holds the same room objects, not copies.
      RoomsCollection<T> returnValue = new RoomsCollection<T>();
      foreach (T room in this)
      {
        if (room.Building.Id == buildingId)
        {
          returnValue.Add(room);
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Determines if the collection contains the specified room Id
    /// </summary>
    /// <param name="roomId">The room Id to look for</param>
    /// <returns>True if the collection contains the room Id, otherwise False</returns>
    public bool ContainsRoomId(int roomId)
    {
      foreach (T room in this)
      {
        if (room.Id == roomId)
        {
          return true;
        }
      }
    
      return false;
    }
    #endregion
  }
}
