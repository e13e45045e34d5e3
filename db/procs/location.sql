-- Procedures of the location details popup (LocationDetails.aspx through FacilitiesDatabase.GetLocationDetails, 010).
DELIMITER //

-- A building, or a room and its building (BuildingId from the room when only RoomId is given), shown on the web, in the
-- twelve result sets the page names. No building row when it or the room is not shown (the page refuses that). Without
-- a room RoomDetails holds one blank row, as the C# reads its first row either way. Images, udfs and answers: parent
-- types -45 (building) and -43 (room); only answered udfs.
CREATE OR REPLACE PROCEDURE webapp_LocationDetails_LoadData(IN BuildingId INT, IN RoomId INT, IN WebUserId INT, IN WebTemplateId INT)
BEGIN
    DECLARE vBuildingId INT DEFAULT IF(BuildingId > 0, BuildingId, (SELECT r.BuildingID FROM tblRoom r WHERE r.ID = RoomId));
    DECLARE vNone INT DEFAULT 0;
    DECLARE vNo TINYINT(1) DEFAULT 0;
    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription, b.Notes, a.Description AS OptGroup, b.Url, IFNULL(b.Latitude, 0) AS Latitude, IFNULL(b.Longitude, 0) AS Longitude,
        z.TimeZone AS timezone, b.TimeZoneID AS TimezoneId, z.Abbreviation AS TZAbbreviation
    FROM tblBuilding b LEFT JOIN tblArea a ON a.ID = b.AreaID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID
    WHERE b.ID = vBuildingId AND b.DisplayOnWeb = 1
        AND (RoomId <= 0 OR EXISTS (SELECT 1 FROM tblRoom r WHERE r.ID = RoomId AND r.BuildingID = b.ID AND r.DisplayOnWeb = 1));
    SELECT i.ID AS Id, i.Description, i.LongDescription, i.IsImage, i.BinaryData FROM tblImage i WHERE i.ParentID = vBuildingId AND i.ParentTypeID = -45;
    IF RoomId > 0 THEN
        SELECT r.ID AS RoomId, r.RoomCode AS Code, r.Description, t.Description AS RoomType, f.Description AS Floor, r.Size, r.SetupHours, r.TeardownHours,
            r.Phone, r.Notes, r.RequiresCheckIn, r.CheckInMinutes, IFNULL(r.DefaultSetupTypeID, 0) AS DefaultSetupTypeId, r.Url
        FROM tblRoom r LEFT JOIN tblRoomType t ON t.ID = r.RoomTypeID LEFT JOIN tblFloor f ON f.ID = r.FloorID WHERE r.ID = RoomId;
    ELSE
        SELECT vNone AS RoomId, '' AS Code, '' AS Description, '' AS RoomType, '' AS Floor, '' AS Size, vNone AS SetupHours, vNone AS TeardownHours,
            '' AS Phone, '' AS Notes, vNo AS RequiresCheckIn, vNone AS CheckInMinutes, vNone AS DefaultSetupTypeId, '' AS Url;
    END IF;
    SELECT s.ID AS SetupTypeId, s.Description, rs.Capacity, rs.MinCapacity
    FROM tblRoomSetup rs JOIN tblSetupType s ON s.ID = rs.SetupTypeID WHERE rs.RoomID = RoomId ORDER BY s.Description;
    SELECT f.ID AS FeatureId, f.Description FROM tblRoomFeature rf JOIN tblFeature f ON f.ID = rf.FeatureID WHERE rf.RoomID = RoomId ORDER BY f.Description;
    SELECT i.ID AS Id, i.Description, i.LongDescription, i.IsImage, i.BinaryData FROM tblImage i WHERE i.ParentID = RoomId AND i.ParentTypeID = -43;
    -- the user's process templates that can book the room
    SELECT t.TemplateID AS TemplateId, t.MenuText AS Description, w.CanReserve AS Reserve, NOT w.CanReserve AS Request
    FROM tblRoomWebTemplate w JOIN tblWebTemplate t ON t.TemplateID = w.TemplateID
    WHERE w.RoomID = RoomId AND t.TemplateID IN (SELECT p.ProcessTemplateID FROM sSecurityTemplateProcessTemplate p WHERE p.SecurityTemplateID = WebTemplateId);
    -- no floor maps are held here
    SELECT vNone AS FloorMapId FROM DUAL WHERE FALSE;
    SELECT u.ID, IFNULL(u.ParentUDFTypeID, 0) AS ParentUDF, u.Prompt FROM tblUDFDefinition u JOIN tblUDFAnswer a ON a.UDFTypeID = u.ID AND a.ParentID = RoomId AND a.ParentTypeID = -43
    WHERE u.ParentTypeID = -43 AND u.DisplayOnWeb = 1 ORDER BY u.Sequence;
    SELECT a.UDFTypeID, a.FieldValue FROM tblUDFAnswer a WHERE a.ParentID = RoomId AND a.ParentTypeID = -43;
    SELECT u.ID, IFNULL(u.ParentUDFTypeID, 0) AS ParentUDF, u.Prompt FROM tblUDFDefinition u JOIN tblUDFAnswer a ON a.UDFTypeID = u.ID AND a.ParentID = vBuildingId AND a.ParentTypeID = -45
    WHERE u.ParentTypeID = -45 AND u.DisplayOnWeb = 1 ORDER BY u.Sequence;
    SELECT a.UDFTypeID, a.FieldValue FROM tblUDFAnswer a WHERE a.ParentID = vBuildingId AND a.ParentTypeID = -45;
END//

DELIMITER ;
