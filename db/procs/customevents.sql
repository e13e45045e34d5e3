-- Procedures of the public custom events page (CustomBrowseEvents.aspx via ReservationsDatabase.CustomEventsData, 005).
DELIMITER //

-- Bookings whose event starts from StartDate to EndDate, cancelled ones left out, filtered by the link's building, room,
-- group, group type, event type and status (each when above 0); unless ZeroDisplayOnWeb is 0 only statuses and rooms
-- shown on the web; with DropEventsInPast only events not yet ended. Each booking falls in a part by PartBy (1 date,
-- 2 group, 3 location): NumberOfEvents counts the part's bookings, and the part's page PageIndex of PageSize is given.
-- First a summary row (the C# drops it): all bookings found; then the bookings, columns as Booking.Load reads them.
CREATE OR REPLACE PROCEDURE vems_CustomEvents_Data(StartDate DATETIME, EndDate DATETIME, GroupTypeId INT, GroupId INT, EventTypeId INT,
    buildingId INT, RoomId INT, StatusId INT, ZeroDisplayOnWeb INT, PageSize INT, PageIndex INT, Culture VARCHAR(20),
    DropEventsInPast TINYINT(1), RollupToReservation TINYINT(1), PartBy SMALLINT)
BEGIN
    DECLARE total INT;
    CREATE OR REPLACE TEMPORARY TABLE tmpCustomEvents (BookingId INT, GroupByPart VARCHAR(600), RowNumber INT, NumberOfEvents INT);
    INSERT INTO tmpCustomEvents
    SELECT x.ID, x.Part, ROW_NUMBER() OVER (PARTITION BY x.Part ORDER BY x.TimeEventStart, x.ID), COUNT(*) OVER (PARTITION BY x.Part)
    FROM (SELECT b.ID, b.TimeEventStart, CASE PartBy WHEN 2 THEN IFNULL(g.GroupName, '') WHEN 3 THEN CONCAT(u.Description, ' - ', m.Description)
            ELSE DATE_FORMAT(b.TimeEventStart, '%Y-%m-%d') END AS Part
        FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
            JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN tblGroup g ON g.ID = r.GroupID
        WHERE b.TimeEventStart >= StartDate AND b.TimeEventStart <= EndDate AND s.StatusTypeID <> -12
            AND (IFNULL(ZeroDisplayOnWeb, 1) = 0 OR (s.DisplayOnWeb = 1 AND m.DisplayOnWeb = 1))
            AND (IFNULL(DropEventsInPast, 0) = 0 OR b.TimeEventEnd >= NOW())
            AND (IFNULL(buildingId, 0) <= 0 OR m.BuildingID = buildingId) AND (IFNULL(RoomId, 0) <= 0 OR b.RoomID = RoomId)
            AND (IFNULL(GroupId, 0) <= 0 OR r.GroupID = GroupId) AND (IFNULL(GroupTypeId, 0) <= 0 OR g.GroupTypeID = GroupTypeId)
            AND (IFNULL(EventTypeId, 0) <= 0 OR b.EventTypeID = EventTypeId) AND (IFNULL(StatusId, 0) <= 0 OR b.StatusID = StatusId)) x;
    SELECT COUNT(*) INTO total FROM tmpCustomEvents;

    SELECT CAST(NULL AS CHAR(600)) AS GroupByPart, total AS NumberOfEvents;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, IFNULL(r.GroupID, 0) AS GroupId, IFNULL(g.GroupTypeID, 0) AS GroupTypeId, s.Description AS Status,
        s.StatusTypeID AS StatusTypeId, b.StatusID AS StatusId, IFNULL(b.EventTypeID, 0) AS EventTypeId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription,
        m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId, b.SetupCount,
        b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd, IFNULL(r.WebUserID, 0) AS WebUserId,
        t.GroupByPart, t.NumberOfEvents
    FROM tmpCustomEvents t JOIN tblBooking b ON b.ID = t.BookingId JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
        JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE IFNULL(PageSize, 0) <= 0 OR t.RowNumber > IFNULL(PageIndex, 0) * PageSize AND t.RowNumber <= (IFNULL(PageIndex, 0) + 1) * PageSize
    ORDER BY b.TimeEventStart, t.GroupByPart, b.ID;
    DROP TEMPORARY TABLE tmpCustomEvents;
END//

-- The dynamic filter options of a browse page (ServerApi.GetFilterOptions, read when BrowseEventsModel is made), columns as
-- DynamicFilterOption reads them: the parent's rows of tblMasterTemplateFilter; a date starts on today, the time zone on the user's.
CREATE OR REPLACE PROCEDURE webapp_DynamicFilter_GetOptions(ParentId INT, ProcessTemplateId INT, WebUserId INT, Culture VARCHAR(20))
BEGIN
    DECLARE vZone INT DEFAULT IFNULL((SELECT u.TimeZoneID FROM sWebUser u WHERE u.WebUserID = WebUserId), -1);
    SELECT f.ParameterName AS filterName, CASE f.FilterTypeID WHEN 3 THEN DATE_FORMAT(CURDATE(), '%Y-%m-%d') WHEN 5 THEN CAST(vZone AS CHAR) ELSE '' END AS value,
        CASE f.FilterTypeID WHEN 5 THEN IFNULL(z.TimeZone, '') ELSE '' END AS displayValue, f.FilterTypeID AS filterType, f.Label AS filterLabel, f.Hide AS hide,
        f.Required AS required, '' AS linkedFilterName, NULL AS linkedFilterType, NULL AS linkedFilterInterval, CASE f.FilterTypeID WHEN 5 THEN IFNULL(z.TimeZone, '') ELSE '' END AS defaultDisplayValue
    FROM tblMasterTemplateFilter f LEFT JOIN zstblTimeZone z ON z.TimeZoneID = vZone AND f.FilterTypeID = 5
    WHERE f.ParentID = ParentId ORDER BY f.Sequence;
END//

DELIMITER ;
