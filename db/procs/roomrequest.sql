-- Procedures of the room request wizard (RoomRequest.aspx, Recurrence.aspx, Book.ascx via ReservationsDatabase, 005;
-- FacilitiesDatabase, 010; SecurityDatabase, 021; GroupsDatabase, 025) and of the confirmation e-mail.
-- A process template's rooms are its tblRoomWebTemplate rows (CanReserve: reserved, else requested: RecordType 1 or 2).
-- Times: a local time of a time zone is GMT plus its MinuteBias; a booking keeps GMT and its building's local times, its
-- reserved (booking) times taking the room's setup and teardown hours around the event times.
DELIMITER //

-- The ids of an id list given as XML (<x><y id=".."/>..</x>, the ids ExtractValue gives space-separated) into tmpRRIds;
-- an empty list or one holding -1 stands for all (tmpRRIds then holds -1).
CREATE OR REPLACE PROCEDURE vems_RoomRequest_ReadIds(IdsXml MEDIUMTEXT, Path VARCHAR(50))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(IdsXml, CONCAT('count(', Path, ')')), 0);
    CREATE OR REPLACE TEMPORARY TABLE tmpRRIds (Id INT NOT NULL);
    WHILE i <= n DO
        INSERT INTO tmpRRIds VALUES (CAST(NULLIF(ExtractValue(IdsXml, CONCAT(Path, '[', i, ']/@id')), '') AS INT));
        SET i = i + 1;
    END WHILE;
    DELETE FROM tmpRRIds WHERE Id IS NULL;
    SELECT COUNT(*), IFNULL(SUM(x.Id = -1), 0) INTO n, i FROM tmpRRIds x;
    IF n = 0 OR i > 0 THEN
        DELETE FROM tmpRRIds;
        INSERT INTO tmpRRIds VALUES (-1);
    END IF;
END//

-- The requested dates (<Dates><Date requestedDate="yyyy-MM-dd"/>..</Dates>) into tmpRRDates.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_ReadDates(DateXml MEDIUMTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(DateXml, 'count(//Date)'), 0);
    CREATE OR REPLACE TEMPORARY TABLE tmpRRDates (RequestedDate DATE NOT NULL PRIMARY KEY);
    WHILE i <= n DO
        INSERT IGNORE INTO tmpRRDates VALUES (CAST(ExtractValue(DateXml, CONCAT('//Date[', i, ']/@requestedDate')) AS DATE));
        SET i = i + 1;
    END WHILE;
END//

-- For each requested date and room in tmpRRRooms (RoomId, BuildingId): the event, reserved and GMT times of a booking at
-- EventStart-EventEnd (times of day in time zone TimeZoneId) and why the room can't be had then (UnavailableReason, the
-- AvailabiltyConflictReason values; NULL = available): 5 in the past, 4 within the template's cut-off hours, 3 before
-- its cut-off days, 8 the building closed that day, 6/7 before its opening or after its closing, 0 a booking holds the
-- room, 11 the user's bookings that day reach the template's number per day; BookingId (a booking being edited) counts for neither.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_Availability(ProcessTemplateId INT, EventStart DATETIME, EventEnd DATETIME, TimeZoneId INT, WebUserId INT, BookingId INT)
BEGIN
    DECLARE vBias INT DEFAULT IFNULL((SELECT z.MinuteBias FROM zstblTimeZone z WHERE z.TimeZoneID = TimeZoneId), 0);
    DECLARE vUseMinDays, vUseCutoff TINYINT(1) DEFAULT 0;
    DECLARE vCutoffHours, vCutoffDays, vPerDay INT DEFAULT 0;
    DECLARE vCutoffTime DATETIME;
    SELECT t.UseMinDays, t.MinUseCutoff, t.MinCutOffHours, t.MinCutoffDays, t.MinCutoffTime, t.NumberOfAllowedBookingsPerDay
    INTO vUseMinDays, vUseCutoff, vCutoffHours, vCutoffDays, vCutoffTime, vPerDay FROM tblWebTemplate t WHERE t.TemplateID = ProcessTemplateId;
    CREATE OR REPLACE TEMPORARY TABLE tmpRRAvailable (RoomId INT NOT NULL, RequestedDate DATE NOT NULL, TimeEventStart DATETIME, TimeEventEnd DATETIME,
        TimeBookingStart DATETIME, TimeBookingEnd DATETIME, GmtStart DATETIME, GmtEnd DATETIME, UnavailableReason INT NULL, PRIMARY KEY (RoomId, RequestedDate));
    INSERT INTO tmpRRAvailable
    SELECT x.RoomId, x.RequestedDate, x.EventGmtStart + INTERVAL x.BuildingBias MINUTE, x.EventGmtEnd + INTERVAL x.BuildingBias MINUTE,
        x.EventGmtStart + INTERVAL x.BuildingBias MINUTE - INTERVAL x.SetupMinutes MINUTE, x.EventGmtEnd + INTERVAL x.BuildingBias MINUTE + INTERVAL x.TeardownMinutes MINUTE,
        x.EventGmtStart - INTERVAL x.SetupMinutes MINUTE, x.EventGmtEnd + INTERVAL x.TeardownMinutes MINUTE, NULL
    FROM (SELECT r.RoomId, d.RequestedDate, IFNULL(z.MinuteBias, 0) AS BuildingBias, CAST(m.SetupHours * 60 AS INT) AS SetupMinutes, CAST(m.TeardownHours * 60 AS INT) AS TeardownMinutes,
            TIMESTAMP(d.RequestedDate, TIME(EventStart)) - INTERVAL vBias MINUTE AS EventGmtStart,
            TIMESTAMP(d.RequestedDate, TIME(EventEnd)) + INTERVAL IF(TIME(EventEnd) <= TIME(EventStart), 1, 0) DAY - INTERVAL vBias MINUTE AS EventGmtEnd
        FROM tmpRRRooms r JOIN tmpRRDates d JOIN tblRoom m ON m.ID = r.RoomId JOIN tblBuilding u ON u.ID = m.BuildingID
            LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID) x;

    UPDATE tmpRRAvailable a SET a.UnavailableReason = 5 WHERE a.GmtStart + INTERVAL TIMESTAMPDIFF(MINUTE, a.TimeBookingStart, a.TimeEventStart) MINUTE < UTC_TIMESTAMP();
    UPDATE tmpRRAvailable a SET a.UnavailableReason = 4 WHERE a.UnavailableReason IS NULL AND vUseMinDays = 1 AND vUseCutoff = 0
        AND a.GmtStart + INTERVAL TIMESTAMPDIFF(MINUTE, a.TimeBookingStart, a.TimeEventStart) MINUTE < UTC_TIMESTAMP() + INTERVAL vCutoffHours HOUR;
    UPDATE tmpRRAvailable a SET a.UnavailableReason = 3 WHERE a.UnavailableReason IS NULL AND vUseMinDays = 1 AND vUseCutoff = 1
        AND a.RequestedDate < DATE(UTC_TIMESTAMP() + INTERVAL vBias MINUTE) + INTERVAL vCutoffDays + IF(TIME(UTC_TIMESTAMP() + INTERVAL vBias MINUTE) > TIME(vCutoffTime), 1, 0) DAY;
    UPDATE tmpRRAvailable a JOIN tblRoom m ON m.ID = a.RoomId
        JOIN tblBuildingHours h ON h.BuildingID = m.BuildingID AND h.DayOfWeek = DAYOFWEEK(a.TimeEventStart) - 1
    SET a.UnavailableReason = CASE WHEN h.ClosedAllDay = 1 THEN 8 WHEN TIME(a.TimeEventStart) < h.OpenTime THEN 6 WHEN TIME(a.TimeEventEnd) > h.CloseTime THEN 7 END
    WHERE a.UnavailableReason IS NULL AND (h.ClosedAllDay = 1 OR TIME(a.TimeEventStart) < h.OpenTime OR TIME(a.TimeEventEnd) > h.CloseTime);
    UPDATE tmpRRAvailable a JOIN tblRoom m ON m.ID = a.RoomId SET a.UnavailableReason = 8
    WHERE a.UnavailableReason IS NULL AND EXISTS (SELECT 1 FROM tblHoliday h WHERE DATE(h.Date) = a.RequestedDate AND h.BuildingID IN (-1, m.BuildingID));
    UPDATE tmpRRAvailable a SET a.UnavailableReason = 0
    WHERE a.UnavailableReason IS NULL AND EXISTS (SELECT 1 FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID
        WHERE b.RoomID = a.RoomId AND s.StatusTypeID = -14 AND b.GMTStartTime < a.GmtEnd AND b.GMTEndTime > a.GmtStart AND b.ID <> BookingId);
    UPDATE tmpRRAvailable a SET a.UnavailableReason = 11
    WHERE a.UnavailableReason IS NULL AND vPerDay > 0 AND vPerDay <= (SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID
        JOIN tblStatus s ON s.ID = b.StatusID WHERE r.WebUserID = WebUserId AND r.WebTemplateID = ProcessTemplateId AND s.StatusTypeID <> -12 AND DATE(b.TimeEventStart) = a.RequestedDate
        AND b.ID <> BookingId);
END//

-- A process template for the room request page as the web user may use it (none unless TemplateXml, the user's templates,
-- holds it): the template as MakeReservationProcessTemplate.Load reads it (S:TEMPLATE; an id not set is 0, a date limit not
-- set no limit; CurrentNumberOfBookingsBeforeLastDate the user's bookings under it from today), its parameters and the
-- user's options for it (key, value), the buildings of its rooms (OptType 2 under a service-only template: its rooms
-- carry the service-only bookings), time zones, floors and room types of those buildings
-- (-1 '(all)' first), features, setup types, areas, and the event types shown on the web.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_TemplateData(WebUserId INT, ProcessTemplateId INT, Culture VARCHAR(20), TemplateXml MEDIUMTEXT)
BEGIN
    DECLARE vAll INT DEFAULT -1;
    DECLARE vNone INT DEFAULT 0;
    DECLARE vAllowed TINYINT(1) DEFAULT FIND_IN_SET(ProcessTemplateId, REPLACE(ExtractValue(IFNULL(TemplateXml, ''), '//webTemplate/@id'), ' ', ',')) > 0;
    DECLARE vCount INT DEFAULT (SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
        WHERE r.WebUserID = WebUserId AND r.WebTemplateID = ProcessTemplateId AND s.StatusTypeID <> -12 AND b.TimeEventStart >= CURDATE());
    SELECT t.TemplateID AS Id, t.MenuText AS Description, t.MenuText, t.Mode, t.AllowPersonalization, t.MobileDeviceEnabled,
        IFNULL(t.RequestStatusID, vNone) AS RequestStatusId, IFNULL(t.ReserveStatusID, vNone) AS ReserveStatusId, IFNULL(t.ConflictStatusID, vNone) AS ConflictStatusId,
        IFNULL(t.CancelStatusID, vNone) AS CancelStatusId, q.Description AS RequestStatus, v.Description AS ReserveStatus, t.AllowAddGroups, t.AllowAddContacts,
        t.CanSetDefaultContact, t.AllowInvitations, t.MaxBookings, t.UseMaxDays, t.MaxDays, IFNULL(t.MaxDate, CAST('9999-12-31' AS DATETIME)) AS MaxDate,
        t.UseMinDays, t.MinCutOffHours, IFNULL(t.MinDate, CAST('1900-01-01' AS DATETIME)) AS MinDate, t.MinUseCutoff,
        IFNULL(t.MinCutoffTime, CAST('1900-01-01' AS DATETIME)) AS MinCutoffTime, t.MinCutoffDays, IFNULL(t.EventTypeID, vNone) AS EventTypeId, t.EventName,
        IFNULL(t.BuildingID, vNone) AS BuildingId, t.StartTime, t.EndTime, IFNULL(t.TimeZoneID, vNone) AS TimeZoneId, t.VideoConference,
        IFNULL(t.FeatureID, vNone) AS FeatureID, IFNULL(t.HostEventTypeID, vNone) AS HostEventTypeID, t.NoEasyPass, t.MaxNumberMinutes, t.TermsAndConditions,
        IFNULL(t.DefaultSetupTypeID, vNone) AS DefaultSetupTypeId, t.NumberOfAllowedBookingsPerDay, t.NumberOfAllowedBookingsBeforeLastAllowedDate,
        vCount AS CurrentNumberOfBookingsBeforeLastDate, t.ServicesPossible
    FROM tblWebTemplate t LEFT JOIN tblStatus q ON q.ID = t.RequestStatusID LEFT JOIN tblStatus v ON v.ID = t.ReserveStatusID
    WHERE t.TemplateID = ProcessTemplateId AND vAllowed;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = ProcessTemplateId;
    SELECT o.OptionName, o.OptionValue FROM sWebUserOption o WHERE o.WebUserID = WebUserId AND o.TemplateID = ProcessTemplateId;

    CREATE OR REPLACE TEMPORARY TABLE tmpRRBuildings (BuildingId INT NOT NULL PRIMARY KEY);
    INSERT INTO tmpRRBuildings SELECT DISTINCT m.BuildingID FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID
    WHERE w.TemplateID = ProcessTemplateId AND m.DisplayOnWeb = 1 AND vAllowed;
    SELECT u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, u.TimeZoneID AS TimeZoneId, z.TimeZone, a.Description AS OptGroup,
        (SELECT IF(t.Mode = 3, 2, 0) FROM tblWebTemplate t WHERE t.TemplateID = ProcessTemplateId) AS OptType
    FROM tmpRRBuildings x JOIN tblBuilding u ON u.ID = x.BuildingId LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblArea a ON a.ID = u.AreaID
    ORDER BY u.Description;
    SELECT z.TimeZoneID AS TimeZoneId, z.TimeZone, z.Abbreviation AS TimeZoneAbbreviation FROM zstblTimeZone z ORDER BY z.TimeZone;
    SELECT vAll AS FloorId, '(all)' AS FloorName FROM DUAL WHERE vAllowed
    UNION ALL (SELECT f.ID, f.Description FROM tblFloor f WHERE f.BuildingID IN (SELECT x.BuildingId FROM tmpRRBuildings x) ORDER BY f.Description);
    SELECT vAll AS RoomTypeId, '(all)' AS RoomType FROM DUAL WHERE vAllowed
    UNION ALL (SELECT DISTINCT y.ID, y.Description FROM tblRoomType y JOIN tblRoom m ON m.RoomTypeID = y.ID JOIN tblRoomWebTemplate w ON w.RoomID = m.ID
        WHERE w.TemplateID = ProcessTemplateId AND vAllowed ORDER BY y.Description);
    SELECT DISTINCT f.ID AS FeatureId, f.Description AS FeatureName FROM tblFeature f JOIN tblRoomFeature rf ON rf.FeatureID = f.ID
        JOIN tblRoomWebTemplate w ON w.RoomID = rf.RoomID WHERE w.TemplateID = ProcessTemplateId AND vAllowed ORDER BY f.Description;
    SELECT DISTINCT s.ID AS SetupTypeId, s.Description AS SetupName FROM tblSetupType s JOIN tblRoomSetup rs ON rs.SetupTypeID = s.ID
        JOIN tblRoomWebTemplate w ON w.RoomID = rs.RoomID WHERE w.TemplateID = ProcessTemplateId AND vAllowed ORDER BY s.Description;
    SELECT DISTINCT a.ID AS AreaId, a.Description FROM tblArea a JOIN tblBuilding u ON u.AreaID = a.ID JOIN tmpRRBuildings x ON x.BuildingId = u.ID ORDER BY a.Description;
    SELECT e.ID AS EventTypeId, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 AND vAllowed ORDER BY e.Description;
    DROP TEMPORARY TABLE tmpRRBuildings;
END//

-- The room request page: the process template (vems_RoomRequest_TemplateData), the groups the user can book for
-- under it, the contacts of the reservation's group, its billing reference and PO number (a row always), the comment
-- label (the note type of the template's VEMS_ReservationComment, else the setting's), the reservation questions of the
-- template (ParentTypeID -42, top-level ones) with their list items (an empty item 0, no answer, first), no service availability, the user's bookings
-- under the template, the reservation's id and name, its bookings (only the one being edited when BookingId is given),
-- and no book grid.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_LoadData(WebUserId INT, ProcessTemplateId INT, Culture VARCHAR(20), ReservationId INT, BookingId INT,
    TemplateXml MEDIUMTEXT, PageMode INT)
BEGIN
    DECLARE vNone INT DEFAULT 0;
    DECLARE vCount INT DEFAULT (SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID
        WHERE r.WebUserID = WebUserId AND r.WebTemplateID = ProcessTemplateId);
    DECLARE vCommentType INT DEFAULT IFNULL((SELECT CAST(p.ParameterValue AS INT) FROM tblWebTemplateParameter p
        WHERE p.TemplateID = ProcessTemplateId AND p.ParameterName = 'VEMS_ReservationComment'), (SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'VEMS_ReservationComment'));
    CALL vems_RoomRequest_TemplateData(WebUserId, ProcessTemplateId, Culture, TemplateXml);
    CALL webapp_Common_GetGroupsWebUserCanBookFor(WebUserId, 0, ProcessTemplateId);
    SELECT c.ID AS ContactId, c.Contact, c.Phone, l1.Text AS PhoneLabel, c.Fax, l2.Text AS FaxLabel, c.EmailAddress, c.IsDefault, c.Active
    FROM tblReservation r JOIN tblContact c ON c.GroupID = r.GroupID LEFT JOIN tblRegistry l1 ON l1.KeyValue = 'DefaultPhone1Label'
        LEFT JOIN tblRegistry l2 ON l2.KeyValue = 'DefaultPhone2Label'
    WHERE r.ID = ReservationId AND c.Active = 1 ORDER BY c.Contact;
    SELECT IFNULL(MAX(r.BillingReference), '') AS BillingReference, IFNULL(MAX(r.PONumber), '') AS PONumber FROM tblReservation r WHERE r.ID = ReservationId;
    SELECT n.Description AS CommentLabel FROM tblNoteType n WHERE n.ID = vCommentType;
    SELECT d.ID AS Id, d.Prompt, d.FieldType, d.DefaultValue, d.Required, d.Multiline, d.AllowMultiSelect, d.Sequence, IFNULL(d.CategoryID, vNone) AS CategoryId,
        d.ParentTypeID AS ParentTypeId, IFNULL(d.ParentUDFTypeID, vNone) AS ParentUDFTypeID, IFNULL(d.ParentUDFItemID, vNone) AS ParentUDFItemID
    FROM tblUDFDefinition d JOIN tblWebTemplateUDF w ON w.UDFTypeID = d.ID
    WHERE w.TemplateID = ProcessTemplateId AND d.ParentTypeID = -42 AND d.DisplayOnWeb = 1 AND IFNULL(d.ParentUDFTypeID, 0) = 0
    ORDER BY d.Sequence, d.Prompt;
    SELECT x.UdfTypeId, x.ID, x.ItemDescription FROM (
        SELECT d.ID AS UdfTypeId, vNone AS ID, '' AS ItemDescription, vNone AS Sequence FROM tblUDFDefinition d JOIN tblWebTemplateUDF w ON w.UDFTypeID = d.ID
        WHERE w.TemplateID = ProcessTemplateId AND d.FieldType = 4
        UNION ALL
        SELECT i.UDFTypeID, i.ID, i.ItemDescription, i.Sequence FROM tblUDFItem i JOIN tblWebTemplateUDF w ON w.UDFTypeID = i.UDFTypeID WHERE w.TemplateID = ProcessTemplateId) x
    ORDER BY x.UdfTypeId, x.Sequence, x.ItemDescription;
    SELECT vNone AS CategoryId FROM DUAL WHERE FALSE;
    SELECT vNone AS CategoryId, vNone AS BuildingId FROM DUAL WHERE FALSE;
    SELECT vCount AS CountOfBookings;
    SELECT r.ID AS ReservationID, r.EventName FROM tblReservation r WHERE r.ID = ReservationId;
    SELECT b.ID, b.ReservationID, b.EventName, IFNULL(b.EventTypeID, vNone) AS EventTypeID, b.RoomID, m.BuildingID, m.RoomCode, m.Description AS RoomDescription,
        u.BuildingCode, u.Description AS BuildingDescription, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, u.TimeZoneID AS TimeZoneId,
        IFNULL(r.GroupID, vNone) AS GroupID, IFNULL(g.GroupName, '') AS GroupName, b.SetupCount, IFNULL(b.SetupTypeID, vNone) AS SetupTypeID,
        IFNULL(r.BillingReference, '') AS BillingReference, IFNULL(r.PONumber, '') AS PONumber, IFNULL(rs.MinCapacity, vNone) AS MinCapacity, IFNULL(rs.Capacity, vNone) AS Capacity,
        s.StatusTypeID AS StatusTypeId, b.ChangeCounter, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
        LEFT JOIN tblGroup g ON g.ID = r.GroupID LEFT JOIN tblRoomSetup rs ON rs.RoomID = b.RoomID AND rs.SetupTypeID = b.SetupTypeID
    WHERE b.ReservationID = ReservationId AND r.WebUserID = WebUserId AND (BookingId <= 0 OR b.ID = BookingId);
    SELECT UTC_TIMESTAMP() AS BookGmtStart, UTC_TIMESTAMP() AS BookGmtEnd, '' AS Timezone, vNone AS OffsetToLocal FROM DUAL WHERE FALSE;
    SELECT vNone AS BuildingId, '' AS BuildingCode, '' AS BuildingDescription, vNone AS OffsetMinutes FROM DUAL WHERE FALSE;
    SELECT vNone AS RoomId, '' AS RoomCode, '' AS RoomDescription FROM DUAL WHERE FALSE;
    SELECT vNone AS RoomId, vNone AS BookingId FROM DUAL WHERE FALSE;
    SELECT vNone AS BuildingId, UTC_TIMESTAMP() AS BuildingHoursDate FROM DUAL WHERE FALSE;
END//

-- The template's rooms of the chosen facilities (FacilityIdsXml <facilities><facility id=".."/>..; else buildingId or
-- roomId when above 0; -1 all) matching the room types, floors and features, and, when FilterType validates the setup
-- (1 or 2), holding the setup type; attendance within their capacity (the setup's, else the largest), at most RowCount
-- rooms (S:ROOM + RecordType, Capacity, MinCapacity, Price, RoomType); then, per room and requested date the room can't
-- be had, why (vems_RoomRequest_Availability).
CREATE OR REPLACE PROCEDURE webapp_RoomRequest_GetListData(buildingId INT, roomId INT, roomTypesXml MEDIUMTEXT, floorsXml MEDIUMTEXT, setupTypesXml MEDIUMTEXT,
    templateId INT, EventStartTime DATETIME, EventEndTime DATETIME, timeZoneId INT, FilterType INT, attendance INT, featureXml MEDIUMTEXT, DateList MEDIUMTEXT,
    `RowCount` INT, IsPam TINYINT(1), facilityIdsXml MEDIUMTEXT, bookingId INT, IsVCEdit TINYINT(1), GetDiagrams TINYINT(1), WebUserId INT)
BEGIN
    DECLARE vSetupTypeId, vNone INT DEFAULT 0;
    CALL vems_RoomRequest_ReadIds(IF(IFNULL(facilityIdsXml, '') = '' AND buildingId > 0, CONCAT('<f><facility id="', buildingId, '"/></f>'), facilityIdsXml), '//facility');
    CREATE OR REPLACE TEMPORARY TABLE tmpRRFacilities AS SELECT Id FROM tmpRRIds;
    CALL vems_RoomRequest_ReadIds(roomTypesXml, '//roomtype');
    CREATE OR REPLACE TEMPORARY TABLE tmpRRRoomTypes AS SELECT Id FROM tmpRRIds;
    CALL vems_RoomRequest_ReadIds(floorsXml, '//floor');
    CREATE OR REPLACE TEMPORARY TABLE tmpRRFloors AS SELECT Id FROM tmpRRIds;
    CALL vems_RoomRequest_ReadIds(setupTypesXml, '//setuptype');
    SELECT IFNULL(MAX(x.Id), 0) INTO vSetupTypeId FROM tmpRRIds x WHERE x.Id > 0;
    CALL vems_RoomRequest_ReadIds(REPLACE(IFNULL(featureXml, ''), 'FeatureID=', 'id='), '//Data');
    CALL vems_RoomRequest_ReadDates(DateList);

    CREATE OR REPLACE TEMPORARY TABLE tmpRRRooms (RoomId INT NOT NULL PRIMARY KEY, RecordType INT NOT NULL, Capacity INT NOT NULL, MinCapacity INT NOT NULL);
    INSERT INTO tmpRRRooms
    SELECT m.ID, IF(w.CanReserve, 1, 2), IFNULL(MAX(rs.Capacity), 0), IFNULL(MIN(rs.MinCapacity), 0)
    FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID LEFT JOIN tblRoomSetup rs ON rs.RoomID = m.ID AND (vSetupTypeId = 0 OR rs.SetupTypeID = vSetupTypeId)
    WHERE w.TemplateID = templateId AND m.DisplayOnWeb = 1 AND (roomId <= 0 OR m.ID = roomId)
        AND EXISTS (SELECT 1 FROM tmpRRFacilities f WHERE f.Id IN (-1, m.BuildingID))
        AND EXISTS (SELECT 1 FROM tmpRRRoomTypes y WHERE y.Id IN (-1, m.RoomTypeID))
        AND EXISTS (SELECT 1 FROM tmpRRFloors f WHERE f.Id IN (-1, m.FloorID))
        AND NOT EXISTS (SELECT 1 FROM tmpRRIds x WHERE x.Id > 0 AND NOT EXISTS (SELECT 1 FROM tblRoomFeature rf WHERE rf.RoomID = m.ID AND rf.FeatureID = x.Id))
    GROUP BY m.ID, w.CanReserve
    HAVING (FilterType NOT IN (1, 2) OR vSetupTypeId = 0 OR COUNT(rs.RoomID) > 0) AND (IFNULL(attendance, 0) <= 0 OR IFNULL(MAX(rs.Capacity), 0) >= attendance);

    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, x.RecordType, x.Capacity, x.MinCapacity, m.Price, IFNULL(m.RoomTypeID, vNone) AS RoomType
    FROM tmpRRRooms x JOIN tblRoom m ON m.ID = x.RoomId JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    ORDER BY u.Description, m.SeqNo, m.Description LIMIT `RowCount`;
    CALL vems_RoomRequest_Availability(templateId, EventStartTime, EventEndTime, timeZoneId, WebUserId, IFNULL(bookingId, -1));
    SELECT a.RoomId, CAST(a.RequestedDate AS DATETIME) AS `Date`, a.UnavailableReason AS UnavailableReasonFlag FROM tmpRRAvailable a
    WHERE a.UnavailableReason IS NOT NULL ORDER BY a.RoomId, a.RequestedDate;
END//

-- A room picked for the requested dates: the room (and no related rooms) as S:ROOM with RecordType and capacity, per
-- date its booking times and why it can't be had (vems_RoomRequest_Availability), no services, the user's bookings
-- under the template on those dates, and the holidays on them.
CREATE OR REPLACE PROCEDURE webapp_RoomRequest_GetRelatedRoomsAndAvailability(RoomId INT, ProcessTemplateId INT, DateXml MEDIUMTEXT, EventStart DATETIME,
    EventEnd DATETIME, TimeZoneId INT, SetupTypeId INT, WebUserId INT)
BEGIN
    DECLARE vNone INT DEFAULT 0;
    CALL vems_RoomRequest_ReadDates(DateXml);
    CREATE OR REPLACE TEMPORARY TABLE tmpRRRooms (RoomId INT NOT NULL PRIMARY KEY);
    INSERT INTO tmpRRRooms SELECT w.RoomID FROM tblRoomWebTemplate w WHERE w.RoomID = RoomId AND w.TemplateID = ProcessTemplateId;
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, IF(w.CanReserve, 1, 2) AS RecordType, IFNULL(MAX(rs.Capacity), vNone) AS Capacity, IFNULL(MIN(rs.MinCapacity), vNone) AS MinCapacity
    FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
        LEFT JOIN tblRoomSetup rs ON rs.RoomID = m.ID AND (SetupTypeId <= 0 OR rs.SetupTypeID = SetupTypeId)
    WHERE w.RoomID = RoomId AND w.TemplateID = ProcessTemplateId
    GROUP BY m.ID, m.RoomCode, m.Description, m.SeqNo, m.BuildingID, u.BuildingCode, u.Description, z.Abbreviation, w.CanReserve;
    CALL vems_RoomRequest_Availability(ProcessTemplateId, EventStart, EventEnd, TimeZoneId, WebUserId, -1);
    SELECT CAST(a.RequestedDate AS DATETIME) AS RequestedDate, a.UnavailableReason IS NULL AS Available, IFNULL(a.UnavailableReason, -1) AS UnavailableReason,
        a.TimeEventStart, a.TimeEventEnd, a.TimeBookingStart, a.TimeBookingEnd, a.GmtStart, a.GmtEnd, m.Alert
    FROM tmpRRAvailable a JOIN tblRoom m ON m.ID = a.RoomId ORDER BY a.RequestedDate;
    SELECT vNone AS ServiceOrderId FROM DUAL WHERE FALSE;
    SELECT CAST(d.RequestedDate AS DATETIME) AS `Date`, CAST((SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
        WHERE r.WebUserID = WebUserId AND r.WebTemplateID = ProcessTemplateId AND s.StatusTypeID <> -12 AND DATE(b.TimeEventStart) = d.RequestedDate) AS INT) AS NumberOfBookings
    FROM tmpRRDates d ORDER BY d.RequestedDate;
    SELECT h.ID AS Id, h.Date, h.Description, h.Notes, h.BuildingID AS BuildingId FROM tblHoliday h
    WHERE DATE(h.Date) IN (SELECT d.RequestedDate FROM tmpRRDates d) AND h.BuildingID IN (-1, (SELECT m.BuildingID FROM tblRoom m WHERE m.ID = RoomId));
END//

-- The bookings (not cancelled) that hold the room at the requested times: event, reserved times, group and contact e-mail.
CREATE OR REPLACE PROCEDURE webapp_RoomRequest_GetRoomRecurrenceConflicts(RoomId INT, ProcessTemplateId INT, DateXml MEDIUMTEXT, EventStart DATETIME,
    EventEnd DATETIME, TimeZoneId INT, WebUserId INT)
BEGIN
    CALL vems_RoomRequest_ReadDates(DateXml);
    CREATE OR REPLACE TEMPORARY TABLE tmpRRRooms (RoomId INT NOT NULL PRIMARY KEY);
    INSERT INTO tmpRRRooms VALUES (RoomId);
    CALL vems_RoomRequest_Availability(ProcessTemplateId, EventStart, EventEnd, TimeZoneId, WebUserId, -1);
    SELECT b.EventName, b.TimeBookingStart, b.TimeBookingEnd, g.GroupName, IFNULL(r.EmailAddress, '') AS EmailAddress
    FROM tmpRRAvailable a JOIN tblBooking b ON b.RoomID = a.RoomId AND b.GMTStartTime < a.GmtEnd AND b.GMTEndTime > a.GmtStart
        JOIN tblStatus s ON s.ID = b.StatusID AND s.StatusTypeID = -14 JOIN tblReservation r ON r.ID = b.ReservationID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    ORDER BY b.TimeBookingStart;
END//

-- The web user's bookings (not cancelled) on ForDate under the template, BookingId (being edited) left out.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_GetNumberOfBookingsOnDate(ProcessTemplateId INT, WebUserId INT, ForDate DATETIME, BookingId INT, OUT NumberOfBookingsOnDate INT)
BEGIN
    SELECT COUNT(*) INTO NumberOfBookingsOnDate FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
    WHERE r.WebUserID = WebUserId AND r.WebTemplateID = ProcessTemplateId AND s.StatusTypeID <> -12 AND DATE(b.TimeEventStart) = DATE(ForDate) AND b.ID <> IFNULL(BookingId, -1);
END//

-- The rooms and setups of a facility list (<facilities><facility id=".."/>..; -1 all) for the template: floors and room
-- types (-1 '(all)' first), features (FeatureId, FeatureName) and setup types (0 '' first).
CREATE OR REPLACE PROCEDURE vems_Common_GetFiltersForFacility(FacilityIdsXml MEDIUMTEXT, ProcessTemplateId INT, Culture VARCHAR(20), WebUserId INT, TemplateXml MEDIUMTEXT)
BEGIN
    DECLARE vAll INT DEFAULT -1;
    DECLARE vNone INT DEFAULT 0;
    CALL vems_RoomRequest_ReadIds(FacilityIdsXml, '//facility');
    CREATE OR REPLACE TEMPORARY TABLE tmpRRFilterRooms (RoomId INT NOT NULL PRIMARY KEY);
    INSERT INTO tmpRRFilterRooms SELECT m.ID FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID
    WHERE w.TemplateID = ProcessTemplateId AND m.DisplayOnWeb = 1 AND EXISTS (SELECT 1 FROM tmpRRIds x WHERE x.Id IN (-1, m.BuildingID));
    SELECT vAll AS FloorId, '(all)' AS FloorName
    UNION ALL (SELECT DISTINCT f.ID, f.Description FROM tblFloor f JOIN tblRoom m ON m.FloorID = f.ID JOIN tmpRRFilterRooms x ON x.RoomId = m.ID ORDER BY f.Description);
    SELECT vAll AS RoomTypeId, '(all)' AS RoomType
    UNION ALL (SELECT DISTINCT y.ID, y.Description FROM tblRoomType y JOIN tblRoom m ON m.RoomTypeID = y.ID JOIN tmpRRFilterRooms x ON x.RoomId = m.ID ORDER BY y.Description);
    SELECT DISTINCT f.ID AS FeatureId, f.Description AS FeatureName FROM tblFeature f JOIN tblRoomFeature rf ON rf.FeatureID = f.ID
        JOIN tmpRRFilterRooms x ON x.RoomId = rf.RoomID ORDER BY f.Description;
    SELECT vNone AS SetupTypeId, '' AS SetupName
    UNION ALL (SELECT DISTINCT s.ID, s.Description FROM tblSetupType s JOIN tblRoomSetup rs ON rs.SetupTypeID = s.ID JOIN tmpRRFilterRooms x ON x.RoomId = rs.RoomID ORDER BY s.Description);
    DROP TEMPORARY TABLE tmpRRFilterRooms;
END//

-- The book grid of a day (bookStart-bookEnd, local to timeZoneId): its GMT window and offset, the buildings and the
-- template's (templateXml) rooms matching the filters as vems_RoomRequest_GetListData reads them (at most RowCount,
-- sorted by SortBy), the bookings (not cancelled) in those rooms then, each building's hours that day, no resources.
CREATE OR REPLACE PROCEDURE vems_Common_GetBookData(buildingId INT, roomTypeId INT, setupTypeId INT, bookStart DATETIME, bookEnd DATETIME, timeZoneId INT,
    featureXml MEDIUMTEXT, floorId INT, attendance INT, roomId INT, templateXml MEDIUMTEXT, FilterType INT, `RowCount` INT, SortBy VARCHAR(50),
    FacilityIdsXml MEDIUMTEXT, IsVideoConference TINYINT(1))
BEGIN
    DECLARE vBias INT DEFAULT IFNULL((SELECT z.MinuteBias FROM zstblTimeZone z WHERE z.TimeZoneID = timeZoneId), 0);
    DECLARE vGmtStart DATETIME DEFAULT bookStart - INTERVAL vBias MINUTE;
    DECLARE vGmtEnd DATETIME DEFAULT bookEnd - INTERVAL vBias MINUTE;
    DECLARE vNone INT DEFAULT 0;
    DECLARE vNo TINYINT(1) DEFAULT 0;
    CALL vems_RoomRequest_ReadIds(templateXml, '//webTemplate');
    CREATE OR REPLACE TEMPORARY TABLE tmpRRTemplates AS SELECT Id FROM tmpRRIds;
    CALL vems_RoomRequest_ReadIds(IF(IFNULL(FacilityIdsXml, '') = '' AND buildingId > 0, CONCAT('<f><facility id="', buildingId, '"/></f>'), FacilityIdsXml), '//facility');
    CREATE OR REPLACE TEMPORARY TABLE tmpRRFacilities AS SELECT Id FROM tmpRRIds;
    CALL vems_RoomRequest_ReadIds(REPLACE(IFNULL(featureXml, ''), 'FeatureID=', 'id='), '//Data');

    CREATE OR REPLACE TEMPORARY TABLE tmpRRBookRooms (RoomId INT NOT NULL PRIMARY KEY, RecordType INT NOT NULL);
    INSERT INTO tmpRRBookRooms
    SELECT m.ID, IF(MAX(w.CanReserve), 1, 2) FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID LEFT JOIN tblRoomSetup rs ON rs.RoomID = m.ID
        AND (IFNULL(setupTypeId, 0) <= 0 OR rs.SetupTypeID = setupTypeId)
    WHERE w.TemplateID IN (SELECT t.Id FROM tmpRRTemplates t) AND m.DisplayOnWeb = 1 AND (IFNULL(roomId, 0) <= 0 OR m.ID = roomId)
        AND (IFNULL(roomTypeId, -1) <= 0 OR m.RoomTypeID = roomTypeId) AND (IFNULL(floorId, -1) <= 0 OR m.FloorID = floorId)
        AND EXISTS (SELECT 1 FROM tmpRRFacilities f WHERE f.Id IN (-1, m.BuildingID))
        AND NOT EXISTS (SELECT 1 FROM tmpRRIds x WHERE x.Id > 0 AND NOT EXISTS (SELECT 1 FROM tblRoomFeature rf WHERE rf.RoomID = m.ID AND rf.FeatureID = x.Id))
    GROUP BY m.ID
    HAVING (FilterType NOT IN (1, 2) OR IFNULL(setupTypeId, 0) <= 0 OR COUNT(rs.RoomID) > 0) AND (IFNULL(attendance, 0) <= 0 OR IFNULL(MAX(rs.Capacity), 0) >= attendance)
    ORDER BY MIN(IF(SortBy = 'Description', 0, m.SeqNo)), MIN(m.Description) LIMIT `RowCount`;

    SELECT vGmtStart AS BookGmtStart, vGmtEnd AS BookGmtEnd, IFNULL((SELECT z.Abbreviation FROM zstblTimeZone z WHERE z.TimeZoneID = timeZoneId), '') AS Timezone,
        vBias AS OffsetToLocal;
    SELECT u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.TimeZone AS Timezone, u.TimeZoneID AS TimezoneId, IFNULL(z.MinuteBias, vNone) AS OffsetMinutes
    FROM tblBuilding u LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE u.ID IN (SELECT m.BuildingID FROM tblRoom m JOIN tmpRRBookRooms x ON x.RoomId = m.ID) ORDER BY u.Description;
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, m.SetupHours, m.TeardownHours, x.RecordType, IFNULL((SELECT MAX(rs.Capacity) FROM tblRoomSetup rs WHERE rs.RoomID = m.ID), vNone) AS Capacity
    FROM tmpRRBookRooms x JOIN tblRoom m ON m.ID = x.RoomId JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID;
    SELECT b.RoomID AS RoomId, b.RoomID AS BookingInRoomId, b.GMTStartTime + INTERVAL TIMESTAMPDIFF(SECOND, b.TimeBookingStart, b.TimeEventStart) SECOND AS EventGmtStart,
        b.GMTEndTime - INTERVAL TIMESTAMPDIFF(SECOND, b.TimeEventEnd, b.TimeBookingEnd) SECOND AS EventGmtEnd, b.GMTStartTime AS BookingGmtStart,
        b.GMTEndTime AS BookingGmtEnd, vNo AS DisplayDetails, b.EventName, IFNULL(g.GroupName, '') AS GroupName, b.ID AS BookingId
    FROM tblBooking b JOIN tmpRRBookRooms x ON x.RoomId = b.RoomID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblReservation r ON r.ID = b.ReservationID
        LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE s.StatusTypeID <> -12 AND b.GMTStartTime < vGmtEnd AND b.GMTEndTime > vGmtStart;
    SELECT h.BuildingID AS BuildingId, CAST(DATE(bookStart) AS DATETIME) AS BuildingHoursDate, h.ClosedAllDay, TIMESTAMP(DATE(bookStart), h.OpenTime) AS OpenTime,
        TIMESTAMP(DATE(bookStart), h.CloseTime) AS CloseTime
    FROM tblBuildingHours h WHERE h.DayOfWeek = DAYOFWEEK(bookStart) - 1 AND h.BuildingID IN (SELECT m.BuildingID FROM tblRoom m JOIN tmpRRBookRooms x ON x.RoomId = m.ID);
    SELECT vNone AS RoomId, vNone AS ResourceId, vNone AS QuantityAvailable FROM DUAL WHERE FALSE;
    SELECT vNone AS ResourceId, vNone AS QuantityInUse, bookStart AS StartTime, bookEnd AS EndTime FROM DUAL WHERE FALSE;
END//

-- The bookings of a reservation (<bookings><booking rId start end stId etId sc od isHost sId/>..; start/end the reserved
-- GMT times) under its event name: the building's local time with the room's setup and teardown around the event, the
-- conflict status when a booking in a booked status already holds the room then (none with ConflictStatusId 0), else
-- the booking's own status or the reserve status; the location text od, else TempRoomDescription.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_InsertBookings(ReservationId INT, EventName VARCHAR(255), BookingsXml MEDIUMTEXT, ConflictStatusId INT,
    ReserveStatusId INT, TempRoomDescription VARCHAR(255), AuditName VARCHAR(50))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(BookingsXml, 'count(//booking)'), 0);
    DECLARE vRoomId, vStatusId, vBias INT;
    DECLARE vStart, vEnd DATETIME;
    DECLARE vSetup, vTeardown DECIMAL(5,2);
    WHILE i <= n DO
        SET vRoomId = CAST(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@rId')) AS INT),
            vStart = CAST(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@start')) AS DATETIME),
            vEnd = CAST(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@end')) AS DATETIME),
            vStatusId = CAST(NULLIF(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@sId')), '') AS INT);
        SELECT m.SetupHours, m.TeardownHours, IFNULL(z.MinuteBias, 0) INTO vSetup, vTeardown, vBias
        FROM tblRoom m JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID WHERE m.ID = vRoomId;
        IF IFNULL(ConflictStatusId, 0) > 0 AND EXISTS (SELECT 1 FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID
            WHERE b.RoomID = vRoomId AND s.StatusTypeID = -14 AND b.GMTStartTime < vEnd AND b.GMTEndTime > vStart) THEN
            SET vStatusId = ConflictStatusId;
        END IF;
        INSERT INTO tblBooking (ReservationID, RoomID, EventName, EventTypeID, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd,
            GMTStartTime, GMTEndTime, SetupTypeID, SetupCount, TempRoomDescription, IsHost, AuditName, DateAdded)
        VALUES (ReservationId, vRoomId, EventName, NULLIF(CAST(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@etId')) AS INT), 0), IFNULL(vStatusId, ReserveStatusId),
            vStart + INTERVAL vBias MINUTE + INTERVAL CAST(vSetup * 60 AS INT) MINUTE, vEnd + INTERVAL vBias MINUTE - INTERVAL CAST(vTeardown * 60 AS INT) MINUTE,
            vStart + INTERVAL vBias MINUTE, vEnd + INTERVAL vBias MINUTE, vStart, vEnd,
            NULLIF(CAST(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@stId')) AS INT), 0), CAST(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@sc')) AS INT),
            COALESCE(NULLIF(ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@od')), ''), NULLIF(TempRoomDescription, '')),
            ExtractValue(BookingsXml, CONCAT('//booking[', i, ']/@isHost')) = '1', AuditName, NOW());
        SET i = i + 1;
    END WHILE;
END//

-- Saves a room request: the reservation, its comment (a note of CommentTypeId), its answers (<udfs><udf udfId answer/>..)
-- and its bookings (<bookings><booking rId start end stId etId sc od isHost sId/>..; start/end the reserved GMT times),
-- in the building's local time with the room's setup and teardown around the event, in the template's conflict status
-- when a booking in a booked status already holds the room then (not under a service-only template: services don't hold
-- the room), its room description the booking's (od), else
-- TempRoomDescription (a service-only request's location). Services are not saved here.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_SaveReservation(EventName VARCHAR(255), EventTypeId INT, Comment MEDIUMTEXT, CommentTypeId INT, TimeZoneId INT,
    GroupId INT, BillingReference VARCHAR(100), PONumber VARCHAR(100), ContactId INT, TempContact VARCHAR(255), Phone VARCHAR(50), Fax VARCHAR(50),
    EmailAddress VARCHAR(255), AltContactId INT, AltTempContact VARCHAR(255), AltPhone VARCHAR(50), AltFax VARCHAR(50), AltEmailAddress VARCHAR(255),
    WebUserId INT, AuditName VARCHAR(50), ProcessTemplateId INT, UdfsXml MEDIUMTEXT, BookingsXml MEDIUMTEXT, ServiceOrdersXml MEDIUMTEXT,
    SodAttendeesXml MEDIUMTEXT, ConflictStatusId INT, RequestStatusId INT, ReserveStatusId INT, DefaultPhoneLabel VARCHAR(50), DefaultFaxLabel VARCHAR(50),
    ReservationSourceId INT, AllBookingsAtSameTime TINYINT(1), OUT ServiceOrderViolation TINYINT(1), OUT ReservationId INT, OUT ReportSetupId INT,
    TempRoomDescription VARCHAR(255))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(UdfsXml, 'count(//udf)'), 0);
    DECLARE vAnswer TEXT;
    INSERT INTO tblReservation (EventName, EventTypeID, GroupID, ContactID, TempContact, Phone, Fax, EmailAddress, AltContactID, AltTempContact, AltPhone, AltFax,
        AltEmailAddress, BillingReference, PONumber, WebUserID, WebTemplateID, TimeZoneID, ReservationSourceID, AuditName, DateAdded)
    VALUES (EventName, EventTypeId, GroupId, NULLIF(ContactId, -1), TempContact, Phone, Fax, EmailAddress, NULLIF(NULLIF(AltContactId, -1), 0), AltTempContact, AltPhone,
        AltFax, AltEmailAddress, BillingReference, PONumber, WebUserId, ProcessTemplateId, TimeZoneId, ReservationSourceId, AuditName, NOW());
    SET ReservationId = LAST_INSERT_ID();
    IF IFNULL(Comment, '') <> '' THEN
        INSERT INTO tblNote (ParentID, ParentTypeID, NoteTypeID, Notes, AuditName) VALUES (ReservationId, -42, NULLIF(CommentTypeId, 0), Comment, AuditName);
    END IF;
    WHILE i <= n DO
        SET vAnswer = REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(UdfsXml, CONCAT('//udf[', i, ']/@answer')), '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
        IF vAnswer <> '' THEN
            INSERT INTO tblUDFAnswer (ParentID, ParentTypeID, UDFTypeID, FieldValue) VALUES (ReservationId, -42, CAST(ExtractValue(UdfsXml, CONCAT('//udf[', i, ']/@udfId')) AS INT), vAnswer);
        END IF;
        SET i = i + 1;
    END WHILE;
    CALL vems_RoomRequest_InsertBookings(ReservationId, EventName, BookingsXml,
        IF(EXISTS (SELECT 1 FROM tblWebTemplate t WHERE t.TemplateID = ProcessTemplateId AND t.Mode = 3), 0, ConflictStatusId), ReserveStatusId,
        TempRoomDescription, AuditName);
    SET ServiceOrderViolation = 0, ReportSetupId = -1;
END//

-- The confirmation of a reservation: one item (the reservation's comments as its message), the reservation row (with
-- the e-mail addresses of its group, contact and alternate contact), no department, its bookings (date, event times,
-- location, status, room price), the fields shown and their labels, the longest room name, and the template's e-mail
-- options (its EmailTo.../EmailCC... parameters, -1 = send).
CREATE OR REPLACE PROCEDURE vems_Common_GetConfirmation(ReservationId INT, WebTemplateId INT, WebTemplateFormat INT, ReportSetupId INT)
BEGIN
    SELECT '' AS Symbol, IFNULL((SELECT GROUP_CONCAT(n.Notes SEPARATOR '<br />') FROM tblNote n WHERE n.ParentID = r.ID AND n.ParentTypeID = -42), '') AS MessageHTML
    FROM tblReservation r WHERE r.ID = ReservationId;
    SELECT r.ID AS ReservationId, r.EventName, e.Description AS EventType, g.GroupName, COALESCE(c.Contact, r.TempContact, '') AS ContactName,
        IFNULL(g.EmailAddress, '') AS GroupEmailAddress, COALESCE(NULLIF(r.EmailAddress, ''), c.EmailAddress, '') AS EmailAddress,
        COALESCE(NULLIF(r.AltEmailAddress, ''), a.EmailAddress, '') AS AltEmailAddress, w.UserName AS WebUser
    FROM tblReservation r LEFT JOIN tblEventType e ON e.ID = r.EventTypeID LEFT JOIN tblGroup g ON g.ID = r.GroupID LEFT JOIN tblContact c ON c.ID = r.ContactID
        LEFT JOIN tblContact a ON a.ID = r.AltContactID LEFT JOIN sWebUser w ON w.WebUserID = r.WebUserID
    WHERE r.ID = ReservationId;
    SELECT '' AS Department FROM DUAL WHERE FALSE;
    SELECT CAST(DATE(b.TimeEventStart) AS DATETIME) AS `Date`, b.TimeEventStart, b.TimeEventEnd,
        CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location, s.Description AS Status, m.Price
    FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID JOIN tblStatus s ON s.ID = b.StatusID
    WHERE b.ReservationID = ReservationId ORDER BY b.TimeEventStart;
    SELECT f.FieldName, f.Label FROM (SELECT 1 AS Seq, 'ReservationId' AS FieldName, 'Reservation Id' AS Label UNION ALL SELECT 2, 'EventName', 'Event Name'
        UNION ALL SELECT 3, 'EventType', 'Event Type' UNION ALL SELECT 4, 'GroupName', 'Group' UNION ALL SELECT 5, 'ContactName', 'Contact') f ORDER BY f.Seq;
    SELECT IFNULL(MAX(CHAR_LENGTH(m.Description)), 0) AS MaxRoomLength FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID WHERE b.ReservationID = ReservationId;
    SELECT p.ParameterName AS FieldName, p.ParameterValue AS FieldValue FROM tblWebTemplateParameter p
    WHERE p.TemplateID = WebTemplateId AND (p.ParameterName LIKE 'EmailTo%' OR p.ParameterName LIKE 'EmailCC%');
END//

-- The questions that depend on the chosen list items (UDFItemsList: <items><item id=".."/>..): ID and UdfID the question,
-- FieldValue its answer for the parent (ParentID, ParentTypeID), RequiredType its Required.
CREATE OR REPLACE PROCEDURE ems_CFG_Edit_DependentUDFs(ParentID INT, ParentTypeID INT, UDFItemsList MEDIUMTEXT)
BEGIN
    CALL vems_RoomRequest_ReadIds(UDFItemsList, '//item');
    SELECT d.ID, d.ID AS UdfID, d.Description, IFNULL(a.FieldValue, '') AS FieldValue, d.FieldType, d.Multiline, d.AllowMultiSelect, IFNULL(d.DefaultValue, '') AS DefaultValue,
        d.Prompt, d.Required AS RequiredType, d.ParentTypeID AS ParentTypeId, d.ParentUDFTypeID, d.ParentUDFItemID, d.DisplayOnWeb, d.Sequence
    FROM tblUDFDefinition d JOIN tmpRRIds x ON x.Id = d.ParentUDFItemID
        LEFT JOIN tblUDFAnswer a ON a.UDFTypeID = d.ID AND a.ParentID = ParentID AND a.ParentTypeID = ParentTypeID
    WHERE d.ParentTypeID = ParentTypeID;
END//

-- The list items of a question (EditType 0: all of them).
CREATE OR REPLACE PROCEDURE ems_CFG_UDFDefinition_Edit_Items(EditType INT, UDFTypeID INT)
BEGIN
    SELECT i.ID, i.ItemDescription AS Description, i.Sequence FROM tblUDFItem i WHERE i.UDFTypeID = UDFTypeID;
END//

DELIMITER ;
