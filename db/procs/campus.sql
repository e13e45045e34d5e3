-- Procedures of the campus (academic) side: sign-in and domain terms (CampusSecurity through SecurityDatabase, 002)
-- and the facilities it reads (FacilitiesDatabase, 007). Campus users are sUser rows; a user's roles are the
-- CampusRoles numbers kept as role names of the user's security template; tblDomainRoom says which rooms a
-- domain schedules.
DELIMITER //

-- The user whose internal name (CampusIdentity.LogonName) is the login (ids the user lacks as 0: no domain takes the
-- term's), the options of the user's default domain term, the user's roles and personalization options (S:KV).
CREATE OR REPLACE PROCEDURE vcamp_Security_ValidateUser(IN Username VARCHAR(100))
BEGIN
    SELECT u.Password, u.UserID, u.UserName, u.UserNameInternal, u.EmailAddress, IFNULL(u.TemplateID, 0) AS TemplateID, u.Phone, u.Fax, u.Notes,
        IFNULL(u.TimeZoneID, 0) AS TimeZoneId, IFNULL(u.DomainID, 0) AS DomainID, IFNULL(u.AcademicUnitID, 0) AS AcademicUnitID, u.UserType, u.AcademicType
    FROM sUser u WHERE u.UserNameInternal = Username;
    SELECT t.Published, t.ID AS DefaultDomainTermId, t.Description AS TermDescription, t.AvailableToUnits, t.Active AS TermActive, t.AllowEdit,
        t.SetPreferences, t.TermID, t.DomainID AS DomainId
    FROM sUser u JOIN tblDomainTerm t ON t.ID = u.DefaultDomainTermID WHERE u.UserNameInternal = Username;
    SELECT r.RoleName FROM sUser u JOIN sSecurityTemplateRole r ON r.TemplateID = u.TemplateID WHERE u.UserNameInternal = Username;
    SELECT o.OptionName, o.OptionValue FROM sUser u JOIN sUserOption o ON o.UserID = u.UserID WHERE u.UserNameInternal = Username;
END//

CREATE OR REPLACE PROCEDURE vcamp_Security_UpdatePassword(IN UserID INT, IN Password VARCHAR(255))
BEGIN
    UPDATE sUser u SET u.Password = Password WHERE u.UserID = UserID;
END//

CREATE OR REPLACE PROCEDURE vcamp_Security_UpdateDefaultDomainTerm(IN UserID INT, IN DomainTermID INT)
BEGIN
    UPDATE sUser u SET u.DefaultDomainTermID = DomainTermID WHERE u.UserID = UserID;
END//

CREATE OR REPLACE PROCEDURE vcamp_Security_DomainTermOptions(IN DomainTermId INT)
BEGIN
    SELECT t.Published, t.AllowEdit, t.SetPreferences, t.ID AS DefaultDomainTermId, t.TermID, t.DomainID FROM tblDomainTerm t WHERE t.ID = DomainTermId;
END//

-- Location details in the order FacilitiesDatabase reads them: building (S:BLD detail), its images, the room (a blank
-- row without one), its setup types (id, description, capacities), features (id, description), images, floor map,
-- room udfs and their answers. Images and udfs: parent types -45 (building) and -43 (room).
CREATE OR REPLACE PROCEDURE vcamp_Get_LocationDetails(IN BuildingId INT, IN RoomId INT)
BEGIN
    DECLARE vBuildingId INT DEFAULT IF(BuildingId > 0, BuildingId, (SELECT r.BuildingID FROM tblRoom r WHERE r.ID = RoomId));
    DECLARE vNone INT DEFAULT 0;
    DECLARE vNo TINYINT(1) DEFAULT 0;
    SELECT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription, b.Notes, a.Description AS OptGroup, b.Url, IFNULL(b.Latitude, 0) AS Latitude,
        IFNULL(b.Longitude, 0) AS Longitude, z.TimeZone AS timezone, b.TimeZoneID AS TimezoneId, z.Abbreviation AS TZAbbreviation
    FROM tblBuilding b LEFT JOIN tblArea a ON a.ID = b.AreaID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID WHERE b.ID = vBuildingId;
    SELECT i.ID AS Id, i.Description, i.LongDescription, i.IsImage, i.BinaryData FROM tblImage i WHERE i.ParentID = vBuildingId AND i.ParentTypeID = -45;
    IF RoomId > 0 THEN
        SELECT r.ID AS RoomId, r.RoomCode AS Code, r.Description, t.Description AS RoomType, f.Description AS Floor, r.Size, r.SetupHours, r.TeardownHours,
            r.Phone, r.Notes, IFNULL(r.DefaultSetupTypeID, 0) AS DefaultSetupTypeId, r.Url
        FROM tblRoom r LEFT JOIN tblRoomType t ON t.ID = r.RoomTypeID LEFT JOIN tblFloor f ON f.ID = r.FloorID WHERE r.ID = RoomId;
    ELSE
        SELECT vNone AS RoomId, '' AS Code, '' AS Description, '' AS RoomType, '' AS Floor, '' AS Size, vNone AS SetupHours, vNone AS TeardownHours,
            '' AS Phone, '' AS Notes, vNone AS DefaultSetupTypeId, '' AS Url;
    END IF;
    SELECT s.ID AS SetupTypeId, s.Description, rs.Capacity, rs.MinCapacity
    FROM tblRoomSetup rs JOIN tblSetupType s ON s.ID = rs.SetupTypeID WHERE rs.RoomID = RoomId ORDER BY s.Description;
    SELECT f.ID AS FeatureId, f.Description FROM tblRoomFeature rf JOIN tblFeature f ON f.ID = rf.FeatureID WHERE rf.RoomID = RoomId ORDER BY f.Description;
    SELECT i.ID AS Id, i.Description, i.LongDescription, i.IsImage, i.BinaryData FROM tblImage i WHERE i.ParentID = RoomId AND i.ParentTypeID = -43;
    SELECT f.ImageID AS FloorMapId FROM tblRoom r JOIN tblFloor f ON f.ID = r.FloorID WHERE r.ID = RoomId AND f.ImageID IS NOT NULL;
    SELECT u.ID, IFNULL(u.ParentUDFTypeID, 0) AS ParentUDF, u.Prompt FROM tblUDFDefinition u JOIN tblUDFAnswer a ON a.UDFTypeID = u.ID AND a.ParentID = RoomId AND a.ParentTypeID = -43
    WHERE u.ParentTypeID = -43 ORDER BY u.Sequence;
    SELECT a.UDFTypeID, a.FieldValue FROM tblUDFAnswer a WHERE a.ParentID = RoomId AND a.ParentTypeID = -43;
END//

-- Filters of the academic scheduler for the user's domain: the buildings (S:BLD) and rooms (S:ROOM) the domain
-- schedules, and the domain's terms (Selected: the user's term).
CREATE OR REPLACE PROCEDURE vcamp_Get_AcademicBookFilters(IN DomainId INT, IN TermId INT)
BEGIN
    SELECT DISTINCT b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription, z.TimeZone AS timezone, b.TimeZoneID AS TimezoneId
    FROM tblDomainRoom d JOIN tblRoom r ON r.ID = d.RoomID JOIN tblBuilding b ON b.ID = r.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID
    WHERE d.DomainID = DomainId ORDER BY b.Description;
    CALL vcamp_Get_DomainRoomsForBulidng(-1, DomainId);
    SELECT t.ID AS DomainTermId, t.TermID, t.Description, t.TermID = TermId AS Selected FROM tblDomainTerm t WHERE t.DomainID = DomainId AND t.Active = 1 ORDER BY t.Description;
END//

-- The academic schedule from StartDate to EndDate: the room, or (RoomId -1) the rooms of the building that the
-- domain term's domain schedules, and their bookings.
CREATE OR REPLACE PROCEDURE vcamp_Get_AcademicBookData(IN RoomId INT, IN StartDate DATETIME, IN EndDate DATETIME, IN BuildingId INT, IN DomainTermId INT)
BEGIN
    DECLARE vDomainId INT DEFAULT (SELECT t.DomainID FROM tblDomainTerm t WHERE t.ID = DomainTermId);
    SELECT r.ID AS RoomId, r.RoomCode, r.Description AS RoomDescription, r.SeqNo, b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription, z.TimeZone AS Timezone
    FROM tblRoom r JOIN tblBuilding b ON b.ID = r.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID
    WHERE (RoomId > 0 AND r.ID = RoomId) OR (RoomId <= 0 AND r.BuildingID = BuildingId AND r.ID IN (SELECT d.RoomID FROM tblDomainRoom d WHERE d.DomainID = vDomainId))
    ORDER BY r.SeqNo, r.Description;
    SELECT k.ID AS BookingId, k.ReservationID AS ReservationId, k.RoomID AS RoomId, k.EventName, k.TimeEventStart, k.TimeEventEnd, k.TimeBookingStart, k.TimeBookingEnd,
        k.StatusID AS StatusId, s.StatusTypeID AS StatusTypeId
    FROM tblBooking k JOIN tblStatus s ON s.ID = k.StatusID JOIN tblRoom r ON r.ID = k.RoomID
    WHERE k.TimeEventStart < EndDate AND k.TimeEventEnd > StartDate
        AND ((RoomId > 0 AND r.ID = RoomId) OR (RoomId <= 0 AND r.BuildingID = BuildingId AND r.ID IN (SELECT d.RoomID FROM tblDomainRoom d WHERE d.DomainID = vDomainId)))
    ORDER BY k.TimeEventStart;
END//

CREATE OR REPLACE PROCEDURE vems30_Lookups_Image(IN ImageId INT)
BEGIN
    SELECT i.ID AS ImageId, i.Description, i.LongDescription, i.BinaryData, i.FileExtension FROM tblImage i WHERE i.ID = ImageId;
END//

-- Holidays (S:HOLIDAY) on the day of forDate.
CREATE OR REPLACE PROCEDURE vcamp_Common_GetHolidaysForDate(IN forDate DATETIME)
BEGIN
    SELECT h.ID AS Id, h.Date, h.Description, h.Notes, h.BuildingID AS BuildingId FROM tblHoliday h WHERE h.Date >= DATE(forDate) AND h.Date < DATE(forDate) + INTERVAL 1 DAY;
END//

-- Rooms (S:ROOM) the domain schedules, of the building (BuildingId -1: of every building).
CREATE OR REPLACE PROCEDURE vcamp_Get_DomainRoomsForBulidng(IN BuildingId INT, IN DomainId INT)
BEGIN
    SELECT r.ID AS RoomId, r.RoomCode, r.Description AS RoomDescription, r.SeqNo, b.ID AS BuildingId, b.BuildingCode, b.Description AS BuildingDescription, z.TimeZone AS Timezone
    FROM tblDomainRoom d JOIN tblRoom r ON r.ID = d.RoomID JOIN tblBuilding b ON b.ID = r.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = b.TimeZoneID
    WHERE d.DomainID = DomainId AND (BuildingId <= 0 OR r.BuildingID = BuildingId) ORDER BY r.SeqNo, r.Description;
END//

DELIMITER ;
