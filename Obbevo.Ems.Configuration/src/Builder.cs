/*
 * Turns a chosen location format plus a room's and a building's code and description into one
 * display string. Single parts are returned as given, paired parts are joined through the shared
 * EmsParameters.LocationStringFormat pattern, and an unmatched format yields an empty string.
 */
namespace Obbevo.Ems.Configuration
{
    public class Builder
    {
        #region public static string BuildLocationFromParameter
        public static string BuildLocationFromParameter(LocationFormats displayAs, string roomCode, string roomDescription, string buildingCode, string buildingDescription)
        {
            switch (displayAs)
            {
                case LocationFormats.None:
                    return string.Empty;
                case LocationFormats.BuildingCode:
                    return buildingCode;
                case LocationFormats.BuildingDescription:
                    return buildingDescription;
                case LocationFormats.BuildingCodeRoomCode:
                    // The building value goes in as the first format argument and the room value
                    // second in all four paired cases, so the pattern's placeholders decide the
                    // order and separator.
                    return string.Format(EmsParameters.LocationStringFormat, buildingCode, roomCode);
                case LocationFormats.BuildingCodeRoomDescription:
                    return string.Format(EmsParameters.LocationStringFormat, buildingCode, roomDescription);
                case LocationFormats.BuildingDescriptionRoomCode:
                    return string.Format(EmsParameters.LocationStringFormat, buildingDescription, roomCode);
                case LocationFormats.BuildingDescriptionRoomDescription:
                    return string.Format(EmsParameters.LocationStringFormat, buildingDescription, roomDescription);
                case LocationFormats.RoomCode:
                    return roomCode;
                case LocationFormats.RoomDescription:
                    return roomDescription;
                // Catches integers cast to LocationFormats that have no named member, such as 9.
                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
