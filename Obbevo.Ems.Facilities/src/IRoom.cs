/*
 * Declares the contract a room exposes, covering identity, display text, capacity, building,
 * related rooms and request status, along with the status enum; every member is read-only except
 * OverrideDescription.
 */
namespace Obbevo.Ems.Facilities
{
    public interface IRoom
    {
        int Id { get; }
        string Code { get; }
        string Description { get; }
        int SeqNo { get; }
        string Display { get; }
        string SetupTypeDescription { get; }
        string OptGroup { get; }
        RoomRequestType RecordType { get; }
        RoomRequestType RecordTypeForDisplay { get; }
        Building Building { get; }
        string BuildingDescription { get; }
        RoomsCollection RelatedRooms { get; }
        int Capacity { get; }
        int MinCapacity { get; }
        int DaysAvailable { get; }
        /// <summary>
        /// This is the only member that implementers must make writable through the interface.
        /// </summary>
        string OverrideDescription { get; set; }
        bool IsOverrideDescription { get; }
    }

    /// <summary>
    /// The numeric values are fixed explicitly, and their order differs from the declaration order.
    /// </summary>
    public enum RoomRequestType
    {
        /// <summary>
        /// An int outside 1 to 4 can still be cast to RoomRequestType without error.
        /// </summary>
        Request = 2, 
        Reserve = 1,
        Unavailable = 3,
        Conflict = 4
    }
}
