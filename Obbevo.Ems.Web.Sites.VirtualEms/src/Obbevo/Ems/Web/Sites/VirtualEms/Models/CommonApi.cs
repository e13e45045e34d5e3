namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Enumerates the names of the dynamic filters in code.
    /// </summary>
    /// <remarks>These names will be compared to the ParameterName field of a MasterTemplateFilter rows to locate all the data we need
    /// for the filter logic.</remarks>
    public enum DynamicFilterNames
    {
        StartDate = 0,
        EndDate,
        StartTime,
        EndTime,
        Locations,
        BuildingId,
        Floors,
        Features,
        RoomTypes,
        SetupTypes,
        Capacity,
        EventTypes,
        GroupTypes,
        Room,
        EventName,
        GroupName,
        TimeZone,
        RoomId,
        RollupEventsToReservation,
        ResultType
    }

    /// <summary>
    /// Enumerates pseudo 'Types of Filters'. 
    /// </summary>
    public enum DynamicFilterParents
    {
        Locations = 0,
        Events,
        Room
    }

    /// <summary>
    /// The types of controls that we use in the UI. Keep this table in synch with the Code.DynamicFilterType table to be safe.
    /// </summary>
    public enum DynamicFilterTypes
    {
        text = 1,
        number = 2,
        date = 3,
        time = 4,
        singleSelect = 5,
        multiSelect = 6,
        advancedMultiSelect = 7,
        locationMultiSelect = 8
    }
}
