-- Procedures of browse for space (BrowseForSpace.aspx via ReservationsDatabase.GetBookRooms, 005, and FacilitiesDatabase, 010)
-- and browse events (BrowseEvents.aspx via ReservationsDatabase, 005). Id lists arrive as XML (<x><y id=".."/></x>);
-- a list that holds only -1 (what the C# sends for no choice) filters nothing.
DELIMITER //

-- 1 when the ids of the XML list hold Id, or the list is empty or only -1 (so with Id -2: 1 when the list filters nothing).
CREATE OR REPLACE FUNCTION vems_IdInXml(Xml MEDIUMTEXT, Id INT) RETURNS TINYINT(1) DETERMINISTIC
BEGIN
    DECLARE ids MEDIUMTEXT DEFAULT TRIM(IFNULL(ExtractValue(Xml, '//@id'), ''));
    RETURN ids IN ('', '-1') OR FIND_IN_SET(Id, REPLACE(ids, ' ', ',')) > 0;
END//

-- The rooms shown on the web that one of the user's templates (templateXml) books, in the buildings, room types and
-- floors asked for, holding every feature asked for and a setup of the types asked for that seats the attendance;
-- at most RowCount rooms, sorted by SortBy (RoomDescription or SeqNo). Then their buildings (OffsetMinutes: the
-- building's time zone from the one asked for), the buildings' hours on the day of bookStart, and every building
-- shown on the web with such rooms. RecordType: 1 a template reserves the room, 2 it can only be requested.
CREATE OR REPLACE PROCEDURE webapp_Common_GetBookRooms(RoomTypesXml MEDIUMTEXT, SetupTypesXml MEDIUMTEXT, bookStart DATETIME, bookEnd DATETIME, timeZoneId INT,
    featureXml MEDIUMTEXT, FloorsXML MEDIUMTEXT, attendance INT, roomId INT, templateXml MEDIUMTEXT, FilterType INT, `RowCount` INT, SortBy VARCHAR(50),
    FacilityIdsXml MEDIUMTEXT, WebUserId INT, IsVideoConference INT)
BEGIN
    DECLARE vTemplates MEDIUMTEXT DEFAULT REPLACE(TRIM(IFNULL(ExtractValue(templateXml, '//@id'), '')), ' ', ',');
    DECLARE vFeatures INT DEFAULT IF(vems_IdInXml(featureXml, -2), 0, ExtractValue(featureXml, 'count(//@id)'));
    DECLARE vSetups TINYINT(1) DEFAULT NOT vems_IdInXml(SetupTypesXml, -2) OR IFNULL(attendance, 0) > 0;
    DECLARE vRows INT DEFAULT IF(`RowCount` > 0, `RowCount`, 100000);
    DECLARE vBias INT DEFAULT IFNULL((SELECT z.MinuteBias FROM zstblTimeZone z WHERE z.TimeZoneID = timeZoneId), 0);
    -- an INT column, as the C# reads OffsetMinutes as int (a difference would come as BIGINT)
    CREATE OR REPLACE TEMPORARY TABLE tmpBookOffsets (TimeZoneId INT, OffsetMinutes INT);
    INSERT INTO tmpBookOffsets SELECT z.TimeZoneID, z.MinuteBias - vBias FROM zstblTimeZone z;
    CREATE OR REPLACE TEMPORARY TABLE tmpBookRooms (RoomId INT, RecordType INT, Seq INT AUTO_INCREMENT PRIMARY KEY);
    INSERT INTO tmpBookRooms (RoomId, RecordType)
    SELECT m.ID, IF(MAX(w.CanReserve) = 1, 1, 2)
    FROM tblRoom m JOIN tblBuilding b ON b.ID = m.BuildingID JOIN tblRoomWebTemplate w ON w.RoomID = m.ID AND FIND_IN_SET(w.TemplateID, vTemplates)
    WHERE m.DisplayOnWeb = 1 AND b.DisplayOnWeb = 1 AND (IFNULL(roomId, -1) <= 0 OR m.ID = roomId) AND vems_IdInXml(FacilityIdsXml, m.BuildingID)
        AND vems_IdInXml(RoomTypesXml, IFNULL(m.RoomTypeID, 0)) AND vems_IdInXml(FloorsXML, IFNULL(m.FloorID, 0))
        AND (SELECT COUNT(*) FROM tblRoomFeature f WHERE f.RoomID = m.ID AND vems_IdInXml(featureXml, f.FeatureID)) >= vFeatures
        AND (NOT vSetups OR EXISTS (SELECT 1 FROM tblRoomSetup s WHERE s.RoomID = m.ID AND vems_IdInXml(SetupTypesXml, s.SetupTypeID) AND s.Capacity >= IFNULL(attendance, 0)))
    GROUP BY m.ID, m.Description, m.SeqNo
    ORDER BY IF(SortBy = 'SeqNo', m.SeqNo, 0), m.Description
    LIMIT vRows;

    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription, b.TimeZoneID AS TimeZoneId, z.TimeZone AS Timezone, o.OffsetMinutes
    FROM tblBuilding b JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID JOIN tmpBookOffsets o ON o.TimeZoneId = b.TimeZoneID
    WHERE b.ID IN (SELECT m.BuildingID FROM tmpBookRooms t JOIN tblRoom m ON m.ID = t.RoomId) ORDER BY b.Description;
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, m.BuildingID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, m.SetupHours, m.TeardownHours, t.RecordType
    FROM tmpBookRooms t JOIN tblRoom m ON m.ID = t.RoomId JOIN tblBuilding b ON b.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID
    ORDER BY t.Seq;
    SELECT h.BuildingID AS BuildingId, CAST(DATE(bookStart) AS DATETIME) AS BuildingHoursDate, h.ClosedAllDay,
        TIMESTAMP(DATE(bookStart), IFNULL(h.OpenTime, '00:00')) AS OpenTime, TIMESTAMP(DATE(bookStart), IFNULL(h.CloseTime, '23:59')) AS CloseTime
    FROM tblBuildingHours h WHERE h.DayOfWeek = DAYOFWEEK(bookStart) AND h.BuildingID IN (SELECT m.BuildingID FROM tmpBookRooms t JOIN tblRoom m ON m.ID = t.RoomId);
    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription, b.TimeZoneID AS TimeZoneId, z.TimeZone, o.OffsetMinutes
    FROM tblBuilding b JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID JOIN tmpBookOffsets o ON o.TimeZoneId = b.TimeZoneID
    WHERE b.DisplayOnWeb = 1 AND EXISTS (SELECT 1 FROM tblRoom m JOIN tblRoomWebTemplate w ON w.RoomID = m.ID AND FIND_IN_SET(w.TemplateID, vTemplates)
        WHERE m.BuildingID = b.ID AND m.DisplayOnWeb = 1)
    ORDER BY b.Description;
    DROP TEMPORARY TABLE tmpBookRooms;
    DROP TEMPORARY TABLE tmpBookOffsets;
END//

-- Browse for space's lists: the rooms shown on the web (in the building, of the room type and with a setup of the setup type
-- asked for, each when above 0), the buildings, room types, the areas (only under setting Vems_MakeAreaItsOwnFilter) and
-- the setup types.
CREATE OR REPLACE PROCEDURE vems_BrowseFacilities_LoadData(WebTemplateXml MEDIUMTEXT, buildingId INT, roomTypeId INT, IsCallback TINYINT(1), setupTypeId INT, WebUserId INT)
BEGIN
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, m.BuildingID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, IFNULL(m.DefaultSetupTypeID, 0) AS DefaultSetupTypeId, IFNULL(m.DefaultSetupTypeID, 0) AS SetupTypeId,
        IFNULL((SELECT MIN(s.MinCapacity) FROM tblRoomSetup s WHERE s.RoomID = m.ID), 0) AS MinCapacity,
        IFNULL((SELECT MAX(s.Capacity) FROM tblRoomSetup s WHERE s.RoomID = m.ID), 0) AS Capacity, m.Price, IFNULL(m.RoomTypeID, 0) AS RoomType
    FROM tblRoom m JOIN tblBuilding b ON b.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID
    WHERE m.DisplayOnWeb = 1 AND b.DisplayOnWeb = 1 AND (IFNULL(buildingId, -1) <= 0 OR m.BuildingID = buildingId) AND (IFNULL(roomTypeId, -1) <= 0 OR m.RoomTypeID = roomTypeId)
        AND (IFNULL(setupTypeId, -1) <= 0 OR EXISTS (SELECT 1 FROM tblRoomSetup s WHERE s.RoomID = m.ID AND s.SetupTypeID = setupTypeId))
    ORDER BY b.Description, m.Description;
    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription FROM tblBuilding b WHERE b.DisplayOnWeb = 1 ORDER BY b.Description;
    SELECT t.ID AS RoomTypeId, t.Description AS RoomType FROM tblRoomType t ORDER BY t.Description;
    IF IFNULL((SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'Vems_MakeAreaItsOwnFilter'), 0) = 1 THEN
        SELECT a.ID AS AreaId, a.Description FROM tblArea a ORDER BY a.Description;
    END IF;
    SELECT s.ID AS SetupTypeId, s.Description FROM tblSetupType s ORDER BY s.Description;
END//

-- The filter lists of an area (all areas when areaId is not above 0): its buildings shown on the web, their floors, the room
-- types and features of their rooms, and the setup types.
CREATE OR REPLACE PROCEDURE vems_Common_ChangeAreaCallback(areaId INT, WebTemplateXml MEDIUMTEXT, Culture VARCHAR(20), WebUserId INT, ProcessTemplateId INT)
BEGIN
    CREATE OR REPLACE TEMPORARY TABLE tmpAreaBuildings (BuildingId INT PRIMARY KEY);
    INSERT INTO tmpAreaBuildings SELECT b.ID FROM tblBuilding b WHERE b.DisplayOnWeb = 1 AND (IFNULL(areaId, -1) <= 0 OR b.AreaID = areaId);
    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription FROM tblBuilding b JOIN tmpAreaBuildings t ON t.BuildingId = b.ID ORDER BY b.Description;
    SELECT f.ID AS FloorId, f.Description AS FloorName FROM tblFloor f JOIN tmpAreaBuildings t ON t.BuildingId = f.BuildingID ORDER BY f.Description;
    SELECT t.ID AS RoomTypeId, t.Description AS RoomType FROM tblRoomType t
    WHERE EXISTS (SELECT 1 FROM tblRoom m JOIN tmpAreaBuildings a ON a.BuildingId = m.BuildingID WHERE m.RoomTypeID = t.ID AND m.DisplayOnWeb = 1) ORDER BY t.Description;
    SELECT f.ID AS FeatureId, f.Description AS FeatureName FROM tblFeature f
    WHERE EXISTS (SELECT 1 FROM tblRoomFeature rf JOIN tblRoom m ON m.ID = rf.RoomID JOIN tmpAreaBuildings a ON a.BuildingId = m.BuildingID WHERE rf.FeatureID = f.ID AND m.DisplayOnWeb = 1)
    ORDER BY f.Description;
    SELECT s.ID AS SetupTypeId, s.Description AS SetupName FROM tblSetupType s ORDER BY s.Description;
    DROP TEMPORARY TABLE tmpAreaBuildings;
END//

-- A room's tip: the room with its building, type and floor, then its setups and its features.
CREATE OR REPLACE PROCEDURE vems_BrowseFacilities_RoomTipCallback(WebTemplateXml MEDIUMTEXT, roomId INT)
BEGIN
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, b.Description AS BuildingDescription, t.Description AS RoomType, f.Description AS Floor, m.Size, m.Notes
    FROM tblRoom m JOIN tblBuilding b ON b.ID = m.BuildingID LEFT JOIN tblRoomType t ON t.ID = m.RoomTypeID LEFT JOIN tblFloor f ON f.ID = m.FloorID WHERE m.ID = roomId;
    SELECT s.Description AS SetupName, rs.MinCapacity, rs.Capacity FROM tblRoomSetup rs JOIN tblSetupType s ON s.ID = rs.SetupTypeID WHERE rs.RoomID = roomId ORDER BY s.Description;
    SELECT f.Description AS FeatureName FROM tblRoomFeature rf JOIN tblFeature f ON f.ID = rf.FeatureID WHERE rf.RoomID = roomId ORDER BY f.Description;
END//

-- The process templates of the user's security template that book the room (Reserve: booked at once, else requested).
CREATE OR REPLACE PROCEDURE webapp_common_getRoomTemplates(roomId INT, webUserId INT)
BEGIN
    SELECT t.TemplateID AS TemplateId, t.MenuText AS Description, w.CanReserve AS Reserve
    FROM tblRoomWebTemplate w JOIN tblWebTemplate t ON t.TemplateID = w.TemplateID
        JOIN sSecurityTemplateProcessTemplate p ON p.ProcessTemplateID = t.TemplateID JOIN sWebUser u ON u.TemplateID = p.SecurityTemplateID
    WHERE w.RoomID = roomId AND u.WebUserID = webUserId
    ORDER BY t.MenuText;
END//

-- Browse events' lists: the buildings, event types and group types shown on the web, the room types, the rooms shown on the
-- web and the areas.
CREATE OR REPLACE PROCEDURE vems_BrowseEvents_LoadData(StartDate DATETIME, EndDate DATETIME, GroupTypeId INT, EventTypeId INT, buildingId INT, RoomId INT, RoomTypeId INT,
    GroupName VARCHAR(255), EventName VARCHAR(255), PageSize INT, PageIndex INT, Culture VARCHAR(20), DropEventsInPast TINYINT(1), RollupToReservation TINYINT(1), WebUserId INT)
BEGIN
    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription FROM tblBuilding b WHERE b.DisplayOnWeb = 1 ORDER BY b.Description;
    SELECT e.ID AS EventTypeId, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 ORDER BY e.Description;
    SELECT t.ID AS GroupTypeId, t.Description FROM tblGroupType t ORDER BY t.Description;
    SELECT t.ID AS RoomTypeId, t.Description AS RoomType FROM tblRoomType t ORDER BY t.Description;
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.BuildingID AS BuildingId FROM tblRoom m WHERE m.DisplayOnWeb = 1 ORDER BY m.Description;
    SELECT a.ID AS AreaId, a.Description FROM tblArea a ORDER BY a.Description;
END//

-- The buildings of an area shown on the web.
CREATE OR REPLACE PROCEDURE vems_BrowseEvents_GetFacilitiesForArea(AreaId INT, Culture VARCHAR(20), WebUserId INT)
BEGIN
    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription FROM tblBuilding b WHERE b.DisplayOnWeb = 1 AND b.AreaID = AreaId ORDER BY b.Description;
END//

-- The bookings the three browse events procedures below give (not called by the C#): events starting from StartDate to
-- EndDate, not cancelled, of statuses and rooms shown on the web, filtered by ids (each when above 0), by XML id lists, by
-- names holding the texts given, and with DropEventsInPast only events not yet ended; with Rollup the first booking of each
-- reservation in a part. Each falls in a part by PartBy (1 date, 2 group, 3 building code and room); NumberOfEvents counts
-- the part's, and its page PageIndex of PageSize is given. First the parts: with SummaryRow one row of all found (which the
-- C# drops before it adds the parts itself), else one row a part; then the bookings, columns as Booking.Load reads them.
CREATE OR REPLACE PROCEDURE vems_BrowseEvents_Bookings(StartDate DATETIME, EndDate DATETIME, PartBy INT, GroupTypeId INT, EventTypeId INT, BuildingId INT, RoomId INT,
    RoomTypeId INT, GroupName VARCHAR(255), EventName VARCHAR(255), RoomName VARCHAR(255), GroupTypeXml MEDIUMTEXT, EventTypeXml MEDIUMTEXT, RoomTypesXml MEDIUMTEXT,
    FacilityIdsXml MEDIUMTEXT, DropEventsInPast TINYINT(1), Rollup TINYINT(1), PageSize INT, PageIndex INT, SummaryRow TINYINT(1))
BEGIN
    DECLARE total INT;
    CREATE OR REPLACE TEMPORARY TABLE tmpBrowseEvents (BookingId INT, GroupByPart VARCHAR(600), RowNumber INT, NumberOfEvents INT);
    INSERT INTO tmpBrowseEvents
    SELECT x.ID, x.Part, ROW_NUMBER() OVER (PARTITION BY x.Part ORDER BY x.TimeEventStart, x.ID), COUNT(*) OVER (PARTITION BY x.Part)
    FROM (SELECT b.ID, b.TimeEventStart, CASE PartBy WHEN 2 THEN IFNULL(g.GroupName, '') WHEN 3 THEN CONCAT(u.BuildingCode, ' ', m.Description)
            ELSE DATE_FORMAT(b.TimeEventStart, '%Y-%m-%d') END AS Part,
            ROW_NUMBER() OVER (PARTITION BY b.ReservationID, CASE PartBy WHEN 2 THEN IFNULL(g.GroupName, '') WHEN 3 THEN CONCAT(u.BuildingCode, ' ', m.Description)
                ELSE DATE_FORMAT(b.TimeEventStart, '%Y-%m-%d') END ORDER BY b.TimeEventStart, b.ID) AS InReservation
        FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
            JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN tblGroup g ON g.ID = r.GroupID
        WHERE b.TimeEventStart >= StartDate AND b.TimeEventStart <= EndDate AND s.StatusTypeID <> -12 AND s.DisplayOnWeb = 1 AND m.DisplayOnWeb = 1
            AND (IFNULL(DropEventsInPast, 0) = 0 OR b.TimeEventEnd >= NOW())
            AND (IFNULL(BuildingId, 0) <= 0 OR m.BuildingID = BuildingId) AND (IFNULL(RoomId, 0) <= 0 OR b.RoomID = RoomId)
            AND (IFNULL(RoomTypeId, 0) <= 0 OR m.RoomTypeID = RoomTypeId) AND (IFNULL(GroupTypeId, 0) <= 0 OR g.GroupTypeID = GroupTypeId)
            AND (IFNULL(EventTypeId, 0) <= 0 OR b.EventTypeID = EventTypeId)
            AND (IFNULL(GroupName, '') = '' OR g.GroupName LIKE CONCAT('%', GroupName, '%')) AND (IFNULL(EventName, '') = '' OR b.EventName LIKE CONCAT('%', EventName, '%'))
            AND (IFNULL(RoomName, '') = '' OR m.Description LIKE CONCAT('%', RoomName, '%') OR m.RoomCode LIKE CONCAT('%', RoomName, '%'))
            AND vems_IdInXml(GroupTypeXml, IFNULL(g.GroupTypeID, 0)) AND vems_IdInXml(EventTypeXml, IFNULL(b.EventTypeID, 0))
            AND vems_IdInXml(RoomTypesXml, IFNULL(m.RoomTypeID, 0)) AND vems_IdInXml(FacilityIdsXml, m.BuildingID)) x
    WHERE IFNULL(Rollup, 0) = 0 OR x.InReservation = 1;
    SELECT COUNT(*) INTO total FROM tmpBrowseEvents;

    IF SummaryRow THEN
        SELECT CAST(NULL AS CHAR(600)) AS GroupByPart, total AS NumberOfEvents;
    ELSE
        SELECT DISTINCT t.GroupByPart, t.NumberOfEvents FROM tmpBrowseEvents t ORDER BY t.GroupByPart;
    END IF;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, IFNULL(r.GroupID, 0) AS GroupId, IFNULL(g.GroupTypeID, 0) AS GroupTypeId, s.Description AS Status,
        s.StatusTypeID AS StatusTypeId, b.StatusID AS StatusId, IFNULL(b.EventTypeID, 0) AS EventTypeId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription,
        IFNULL(m.RoomTypeID, 0) AS RoomTypeId, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId,
        b.SetupCount, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd, IFNULL(r.WebUserID, 0) AS WebUserId,
        t.GroupByPart, t.NumberOfEvents
    FROM tmpBrowseEvents t JOIN tblBooking b ON b.ID = t.BookingId JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
        JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE IFNULL(PageSize, 0) <= 0 OR t.RowNumber > IFNULL(PageIndex, 0) * PageSize AND t.RowNumber <= (IFNULL(PageIndex, 0) + 1) * PageSize
    ORDER BY b.TimeEventStart, t.GroupByPart, b.ID;
    DROP TEMPORARY TABLE tmpBrowseEvents;
END//

-- Browse events' bookings by ids and names, each booking (ReservationsDatabase.GetBrowseEventsPostBackData).
CREATE OR REPLACE PROCEDURE vems_BrowseEvents_SimpleGetBookings(PartBy SMALLINT, GroupName VARCHAR(255), EventName VARCHAR(255), DropEventsInPast TINYINT(1), StartDate DATETIME,
    EndDate DATETIME, GroupTypeId INT, EventTypeId INT, buildingId INT, RoomId INT, RoomTypeId INT, PageSize INT, PageIndex INT)
BEGIN
    CALL vems_BrowseEvents_Bookings(StartDate, EndDate, PartBy, GroupTypeId, EventTypeId, buildingId, RoomId, RoomTypeId, GroupName, EventName, NULL, NULL, NULL, NULL, NULL,
        DropEventsInPast, 0, PageSize, PageIndex, 1);
END//

-- The same, rolled up to reservations when RollupToReservation is set (ReservationsDatabase.GetBrowseEventsPostBackData).
CREATE OR REPLACE PROCEDURE vems_BrowseEvents_GetBookings(RollupToReservation TINYINT(1), PartBy SMALLINT, GroupName VARCHAR(255), EventName VARCHAR(255), DropEventsInPast TINYINT(1),
    StartDate DATETIME, EndDate DATETIME, GroupTypeId INT, EventTypeId INT, buildingId INT, RoomId INT, RoomTypeId INT, PageSize INT, PageIndex INT)
BEGIN
    CALL vems_BrowseEvents_Bookings(StartDate, EndDate, PartBy, GroupTypeId, EventTypeId, buildingId, RoomId, RoomTypeId, GroupName, EventName, NULL, NULL, NULL, NULL, NULL,
        DropEventsInPast, RollupToReservation, PageSize, PageIndex, 1);
END//

-- Browse events' bookings by the dynamic filters: XML id lists of group types, event types, room types and buildings, and
-- names (ReservationsDatabase.GetBrowseEventsWithFilters, which reads the parts as given).
CREATE OR REPLACE PROCEDURE webapp_BrowseEvents_SimpleGetBookings(GroupName VARCHAR(255), EventName VARCHAR(255), RoomName VARCHAR(255), DropEventsInPast TINYINT(1),
    StartDate DATETIME, EndDate DATETIME, GroupTypeXml MEDIUMTEXT, EventTypeXml MEDIUMTEXT, RoomTypesXml MEDIUMTEXT, PageSize INT, PageIndex INT, PartBy INT, FacilityIdsXml MEDIUMTEXT)
BEGIN
    CALL vems_BrowseEvents_Bookings(StartDate, EndDate, PartBy, NULL, NULL, NULL, NULL, NULL, GroupName, EventName, RoomName, GroupTypeXml, EventTypeXml, RoomTypesXml, FacilityIdsXml,
        DropEventsInPast, 0, PageSize, PageIndex, 0);
END//

DELIMITER ;
