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

DELIMITER ;
