-- Procedures of the meeting invitations (RoomRequest.aspx's invitations, PamBook.ascx, PamManageBookings.aspx and
-- PamManageResAttendees.aspx via ReservationsDatabase, 005): the time zones the calendar service is sent, the calendar
-- item's ids on a reservation, and the bookings (locations) of a reservation tied to a calendar item.
-- Times: a local time of a time zone is GMT plus its MinuteBias (daylight time not kept, as in the other procedures).
DELIMITER //

-- A time zone as the calendar service takes it: its abbreviation (shown), its id (the zone's name), the minutes from its
-- standard and daylight local times to GMT (MinuteBias and DaylightMinutes count the other way) and the starts of
-- standard and daylight time kept (where none are kept, both the start of EventStart's year: standard time all year).
CREATE OR REPLACE PROCEDURE vems_Pam_TimezoneInfo(TimezoneId INT, EventStart DATETIME, IsLotus TINYINT(1))
BEGIN
    DECLARE vYear DATETIME DEFAULT CAST(MAKEDATE(YEAR(EventStart), 1) AS DATETIME);
    SELECT IFNULL(z.Abbreviation, z.TimeZone) AS TimeZoneName, z.TimeZoneName AS TimeZoneId, -z.MinuteBias AS TimezoneMinutes,
        -z.DaylightMinutes AS DaylightMinutes, IFNULL(z.TimeZoneStart, vYear) AS TimeZoneStart, IFNULL(z.DaylightStart, vYear) AS DaylightStart, z.DaylightSavings
    FROM zstblTimeZone z WHERE z.TimeZoneID = TimezoneId;
END//

-- Keeps the calendar item's ids (item id and its latest change key) on the reservation.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_AddPamIds(reservationId INT, ItemId VARCHAR(255), changeKey VARCHAR(255))
BEGIN
    UPDATE tblReservation r SET r.ItemID = ItemId, r.ChangeKey = changeKey WHERE r.ID = reservationId;
END//

-- The calendar ids of the web user's reservation, the GMT start of its first event not cancelled and its name (no row
-- when the reservation is not the user's).
CREATE OR REPLACE PROCEDURE vems_PamManageResAttendees_LoadData(ReservationId INT, WebUserId INT)
BEGIN
    SELECT r.ItemID AS ItemId, r.ChangeKey, MIN(b.GMTStartTime + INTERVAL TIMESTAMPDIFF(SECOND, b.TimeBookingStart, b.TimeEventStart) SECOND) AS GmtStart, r.EventName
    FROM tblReservation r LEFT JOIN tblBooking b ON b.ReservationID = r.ID AND b.StatusID IN (SELECT s.ID FROM tblStatus s WHERE s.StatusTypeID <> -12)
    WHERE r.ID = ReservationId AND r.WebUserID = WebUserId GROUP BY r.ID, r.ItemID, r.ChangeKey, r.EventName;
END//

-- The reservation's bookings not cancelled on the day of its booking BookingId (the locations of that meeting), as
-- Booking.Load reads them; the owner (WebUserId) may edit and cancel them.
CREATE OR REPLACE PROCEDURE vems_Pam_RelatedBookings(ReservationId INT, BookingId INT, WebUserId INT)
BEGIN
    DECLARE vNone INT DEFAULT 0;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, IFNULL(g.GroupName, '') AS GroupName, b.RoomID AS RoomId, m.RoomCode,
        m.Description AS RoomDescription, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone,
        u.TimeZoneID AS TimeZoneId, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd,
        s.StatusTypeID AS StatusTypeId, b.StatusID AS StatusId, s.Description AS Status, IFNULL(b.EventTypeID, vNone) AS EventTypeId,
        IFNULL(b.SetupTypeID, vNone) AS SetupTypeId, b.SetupCount, b.ChangeCounter, r.WebUserID <=> WebUserId AS CanEditBooking,
        r.WebUserID <=> WebUserId AS CanCancelBooking, b.IsHost, r.ItemID AS ItemId
    FROM tblBooking b JOIN tblBooking c ON c.ID = BookingId AND c.ReservationID = b.ReservationID JOIN tblReservation r ON r.ID = b.ReservationID
        JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
        LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12 AND DATE(b.TimeEventStart) = DATE(c.TimeEventStart)
    ORDER BY b.TimeEventStart, b.ID;
END//

-- The book grid of BookDay, in the time zone of the reservation's booking BookingId, for the rooms of BookingsXml
-- (<bookings><booking id=".." roomId=".."/>..>, the locations the page holds; else the reservation's rooms not
-- cancelled): its GMT window and offset, the rooms' buildings and rooms (RecordType 1 reserved, 2 requested under the
-- template), the bookings not cancelled in them that day, the buildings' hours that day, and the buildings of the
-- template's rooms with their time zones.
CREATE OR REPLACE PROCEDURE vems_Pam_BookGrid(ReservationId INT, BookingId INT, WebTemplateId INT, BookDay DATETIME, BookingsXml MEDIUMTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(IFNULL(BookingsXml, ''), 'count(//booking)'), 0);
    DECLARE vNone INT DEFAULT 0;
    DECLARE vNo TINYINT(1) DEFAULT 0;
    DECLARE vTimeZoneId INT DEFAULT (SELECT u.TimeZoneID FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID WHERE b.ID = BookingId);
    DECLARE vBias INT DEFAULT IFNULL((SELECT z.MinuteBias FROM zstblTimeZone z WHERE z.TimeZoneID = vTimeZoneId), 0);
    DECLARE vGmtStart DATETIME DEFAULT CAST(DATE(BookDay) AS DATETIME) - INTERVAL vBias MINUTE;
    DECLARE vGmtEnd DATETIME DEFAULT vGmtStart + INTERVAL 1 DAY;
    CREATE OR REPLACE TEMPORARY TABLE tmpPamRooms (RoomId INT NOT NULL PRIMARY KEY);
    WHILE i <= n DO
        INSERT IGNORE INTO tmpPamRooms VALUES (CAST(ExtractValue(BookingsXml, '//booking[$i]/@roomId') AS INT));
        SET i = i + 1;
    END WHILE;
    IF n = 0 THEN
        INSERT IGNORE INTO tmpPamRooms SELECT b.RoomID FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12;
    END IF;
    DELETE FROM tmpPamRooms WHERE RoomId <= 0;

    SELECT vGmtStart AS BookGmtStart, vGmtEnd AS BookGmtEnd, IFNULL((SELECT z.Abbreviation FROM zstblTimeZone z WHERE z.TimeZoneID = vTimeZoneId), '') AS Timezone,
        vBias AS OffsetToLocal;
    SELECT u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId, IFNULL(z.MinuteBias, vNone) AS OffsetMinutes
    FROM tblBuilding u LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE u.ID IN (SELECT m.BuildingID FROM tblRoom m JOIN tmpPamRooms x ON x.RoomId = m.ID) ORDER BY u.Description;
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, m.SetupHours, m.TeardownHours,
        IFNULL((SELECT IF(MAX(w.CanReserve), 1, 2) FROM tblRoomWebTemplate w WHERE w.RoomID = m.ID AND w.TemplateID = WebTemplateId), 1) AS RecordType,
        IFNULL((SELECT MAX(rs.Capacity) FROM tblRoomSetup rs WHERE rs.RoomID = m.ID), vNone) AS Capacity
    FROM tmpPamRooms x JOIN tblRoom m ON m.ID = x.RoomId JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    ORDER BY m.SeqNo, m.Description;
    SELECT b.RoomID AS RoomId, b.RoomID AS BookingInRoomId, b.GMTStartTime + INTERVAL TIMESTAMPDIFF(SECOND, b.TimeBookingStart, b.TimeEventStart) SECOND AS EventGmtStart,
        b.GMTEndTime - INTERVAL TIMESTAMPDIFF(SECOND, b.TimeEventEnd, b.TimeBookingEnd) SECOND AS EventGmtEnd, b.GMTStartTime AS BookingGmtStart,
        b.GMTEndTime AS BookingGmtEnd, b.ReservationID = ReservationId AS DisplayDetails, b.EventName, IFNULL(g.GroupName, '') AS GroupName, b.ID AS BookingId
    FROM tblBooking b JOIN tmpPamRooms x ON x.RoomId = b.RoomID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblReservation r ON r.ID = b.ReservationID
        LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE s.StatusTypeID <> -12 AND b.GMTStartTime < vGmtEnd AND b.GMTEndTime > vGmtStart;
    SELECT h.BuildingID AS BuildingId, CAST(DATE(BookDay) AS DATETIME) AS BuildingHoursDate, h.ClosedAllDay, TIMESTAMP(DATE(BookDay), h.OpenTime) AS OpenTime,
        TIMESTAMP(DATE(BookDay), h.CloseTime) AS CloseTime
    FROM tblBuildingHours h WHERE h.DayOfWeek = DAYOFWEEK(BookDay) - 1 AND h.BuildingID IN (SELECT m.BuildingID FROM tblRoom m JOIN tmpPamRooms x ON x.RoomId = m.ID);
    SELECT DISTINCT u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, u.TimeZoneID AS TimeZoneId, z.TimeZone, IFNULL(z.MinuteBias, vNone) AS OffsetMinutes
    FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE w.TemplateID = WebTemplateId ORDER BY u.Description;
    DROP TEMPORARY TABLE tmpPamRooms;
END//

-- The manage-bookings page of the web user's calendar-linked reservation: the reservation's ids and rules, its booking
-- BookingId, the meeting's locations (vems_Pam_RelatedBookings), the GMT starts of its bookings before and after that
-- day (the dates it may move between), no related book rows, the book grid of that day (vems_Pam_BookGrid), the cancel
-- reasons, the template (as MakeReservationProcessTemplate.Load reads it), its parameters and the event types.
CREATE OR REPLACE PROCEDURE vems_PamManageBookings_LoadData(ReservationId INT, WebUserId INT, BookingId INT, WebTemplateId INT, BookingsXml MEDIUMTEXT)
BEGIN
    DECLARE vNone INT DEFAULT 0;
    DECLARE vDay DATETIME DEFAULT (SELECT b.TimeEventStart FROM tblBooking b WHERE b.ID = BookingId);
    DECLARE vGmt DATETIME DEFAULT (SELECT b.GMTStartTime FROM tblBooking b WHERE b.ID = BookingId);
    DECLARE vCount INT DEFAULT (SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
        WHERE r.WebUserID = WebUserId AND r.WebTemplateID = WebTemplateId AND s.StatusTypeID <> -12 AND b.TimeEventStart >= CURDATE());
    SELECT r.ID AS ReservationId, r.ChangeKey, r.ItemID AS ItemId, 1 AS AllowAddBooking,
        IFNULL((SELECT g.Number FROM tblRegistry g WHERE g.KeyValue = 'MaxEventNameLength'), 255) AS EventNameMaxLength, IFNULL(t.RequireCancelReason, 0) AS RequireCancelReason
    FROM tblReservation r LEFT JOIN tblWebTemplate t ON t.TemplateID = r.WebTemplateID WHERE r.ID = ReservationId AND r.WebUserID = WebUserId;
    SELECT b.TimeEventStart, b.TimeEventEnd, b.GMTStartTime, b.EventName, IFNULL(b.EventTypeID, vNone) AS EventTypeId, u.TimeZoneID AS TimezoneId
    FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID WHERE b.ID = BookingId AND b.ReservationID = ReservationId;
    CALL vems_Pam_RelatedBookings(ReservationId, BookingId, WebUserId);
    SELECT (SELECT MAX(b.GMTStartTime) FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12
            AND DATE(b.TimeEventStart) < DATE(vDay)) AS PreviousGmtStart,
        (SELECT MIN(b.GMTStartTime) FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12
            AND DATE(b.TimeEventStart) > DATE(vDay)) AS NextGmtStart;
    SELECT vNone AS Id FROM DUAL WHERE FALSE;
    CALL vems_Pam_BookGrid(ReservationId, BookingId, WebTemplateId, vDay, BookingsXml);
    SELECT c.ID, c.CancelReason, c.RequireNotes FROM tblCancelReason c ORDER BY c.CancelReason;
    SELECT t.TemplateID AS Id, t.MenuText AS Description, t.MenuText, t.Mode, t.AllowPersonalization, t.MobileDeviceEnabled,
        IFNULL(t.RequestStatusID, vNone) AS RequestStatusId, IFNULL(t.ReserveStatusID, vNone) AS ReserveStatusId, IFNULL(t.ConflictStatusID, vNone) AS ConflictStatusId,
        IFNULL(t.CancelStatusID, vNone) AS CancelStatusId, t.AllowAddGroups, t.AllowAddContacts, t.CanSetDefaultContact, t.AllowInvitations, t.MaxBookings,
        t.UseMaxDays, t.MaxDays, IFNULL(t.MaxDate, CAST('9999-12-31' AS DATETIME)) AS MaxDate, t.UseMinDays, t.MinCutOffHours,
        IFNULL(t.MinDate, CAST('1900-01-01' AS DATETIME)) AS MinDate, t.MinUseCutoff, IFNULL(t.MinCutoffTime, CAST('1900-01-01' AS DATETIME)) AS MinCutoffTime,
        t.MinCutoffDays, IFNULL(t.EventTypeID, vNone) AS EventTypeId, t.EventName, IFNULL(t.BuildingID, vNone) AS BuildingId, t.StartTime, t.EndTime,
        IFNULL(t.TimeZoneID, vNone) AS TimeZoneId, t.VideoConference, IFNULL(t.FeatureID, vNone) AS FeatureID, IFNULL(t.HostEventTypeID, vNone) AS HostEventTypeID,
        t.NoEasyPass, t.MaxNumberMinutes, t.TermsAndConditions, IFNULL(t.DefaultSetupTypeID, vNone) AS DefaultSetupTypeId, t.NumberOfAllowedBookingsPerDay,
        t.NumberOfAllowedBookingsBeforeLastAllowedDate, vCount AS CurrentNumberOfBookingsBeforeLastDate, t.ServicesPossible
    FROM tblWebTemplate t WHERE t.TemplateID = WebTemplateId;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = WebTemplateId;
    SELECT e.ID AS EventTypeId, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 ORDER BY e.Description;
END//

-- The manage-bookings page's book grid of another day: the meeting's locations and the grid (as in its load).
CREATE OR REPLACE PROCEDURE webapp_PamManageBookings_BookData(ReservationId INT, BookingId INT, WebTemplateId INT, BookStart DATETIME, BookingsXml MEDIUMTEXT)
BEGIN
    CALL vems_Pam_RelatedBookings(ReservationId, BookingId, NULL);
    CALL vems_Pam_BookGrid(ReservationId, BookingId, WebTemplateId, BookStart, BookingsXml);
END//

-- Saves the locations of the web user's calendar-linked reservation as the manage-bookings page holds them (BookingsXml
-- <bookings><booking id roomId setupTypeId estimatedCount …/>..): the event's name and type on the reservation and its
-- bookings, and the event's times (RequestedStart/End, local to the building of its booking BookingId) on each location
-- with a room, with the room's setup and teardown around them; a location whose room changed moves to it; a new one
-- (id 0) is booked in the status of the booking BookingId. A location whose room another reservation's booked booking
-- holds then takes the template's conflict status. The bookings of CancelBookingXml (<Bookings><Data ID cancelReasonId
-- cancelNotes/>..) are cancelled. GmtStart/GmtEnd: the event's times in GMT. A reservation not the user's, or an end
-- not after the start, saves nothing (FailureReason 6, an unsuccessful update).
CREATE OR REPLACE PROCEDURE vems_PamManageBookings_Save(ReservationId INT, EventName VARCHAR(255), EventTypeId INT, RequestedStart DATETIME, RequestedEnd DATETIME,
    BookingId INT, BookingsXml MEDIUMTEXT, WebUserId INT, AuditName VARCHAR(50), WebTemplateId INT, CancelBookingXml MEDIUMTEXT,
    OUT OverallSuccess INT, OUT GmtStart DATETIME, OUT GmtEnd DATETIME, OUT FailureReason INT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(IFNULL(BookingsXml, ''), 'count(//booking)'), 0);
    DECLARE vId, vRoomId, vBias, vDone INT;
    DECLARE vSetup, vTeardown DECIMAL(5,2);
    DECLARE vStart, vEnd DATETIME;
    DECLARE vStatusId INT DEFAULT (SELECT b.StatusID FROM tblBooking b WHERE b.ID = BookingId);
    DECLARE vConflictId INT DEFAULT (SELECT t.ConflictStatusID FROM tblWebTemplate t WHERE t.TemplateID = WebTemplateId);
    DECLARE vCoreBias INT DEFAULT IFNULL((SELECT z.MinuteBias FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
        LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID WHERE b.ID = BookingId), 0);
    SET OverallSuccess = 0, FailureReason = 6, GmtStart = RequestedStart - INTERVAL vCoreBias MINUTE, GmtEnd = RequestedEnd - INTERVAL vCoreBias MINUTE;
    IF RequestedEnd > RequestedStart AND EXISTS (SELECT 1 FROM tblReservation r WHERE r.ID = ReservationId AND r.WebUserID = WebUserId) THEN
        UPDATE tblReservation r SET r.EventName = EventName, r.EventTypeID = NULLIF(EventTypeId, 0), r.ChangeCounter = r.ChangeCounter + 1, r.AuditName = AuditName
        WHERE r.ID = ReservationId;
        WHILE i <= n DO
            SET vId = CAST(ExtractValue(BookingsXml, '//booking[$i]/@id') AS INT), vRoomId = CAST(ExtractValue(BookingsXml, '//booking[$i]/@roomId') AS INT);
            IF vRoomId > 0 THEN
                SELECT m.SetupHours, m.TeardownHours, IFNULL(z.MinuteBias, 0) INTO vSetup, vTeardown, vBias
                FROM tblRoom m JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID WHERE m.ID = vRoomId;
                SET vStart = GmtStart - INTERVAL CAST(vSetup * 60 AS INT) MINUTE, vEnd = GmtEnd + INTERVAL CAST(vTeardown * 60 AS INT) MINUTE;
                IF vId > 0 THEN
                    UPDATE tblBooking b SET b.RoomID = vRoomId, b.EventName = EventName, b.EventTypeID = NULLIF(EventTypeId, 0),
                        b.TimeEventStart = GmtStart + INTERVAL vBias MINUTE, b.TimeEventEnd = GmtEnd + INTERVAL vBias MINUTE, b.TimeBookingStart = vStart + INTERVAL vBias MINUTE,
                        b.TimeBookingEnd = vEnd + INTERVAL vBias MINUTE, b.GMTStartTime = vStart, b.GMTEndTime = vEnd,
                        b.SetupTypeID = NULLIF(CAST(ExtractValue(BookingsXml, '//booking[$i]/@setupTypeId') AS INT), 0),
                        b.SetupCount = CAST(ExtractValue(BookingsXml, '//booking[$i]/@estimatedCount') AS INT), b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = AuditName
                    WHERE b.ID = vId AND b.ReservationID = ReservationId;
                ELSE
                    INSERT INTO tblBooking (ReservationID, RoomID, EventName, EventTypeID, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd,
                        GMTStartTime, GMTEndTime, SetupTypeID, SetupCount, AuditName, DateAdded)
                    VALUES (ReservationId, vRoomId, EventName, NULLIF(EventTypeId, 0), vStatusId, GmtStart + INTERVAL vBias MINUTE, GmtEnd + INTERVAL vBias MINUTE,
                        vStart + INTERVAL vBias MINUTE, vEnd + INTERVAL vBias MINUTE, vStart, vEnd, NULLIF(CAST(ExtractValue(BookingsXml, '//booking[$i]/@setupTypeId') AS INT), 0),
                        CAST(ExtractValue(BookingsXml, '//booking[$i]/@estimatedCount') AS INT), AuditName, NOW());
                    SET vId = LAST_INSERT_ID();
                END IF;
                IF IFNULL(vConflictId, 0) > 0 AND EXISTS (SELECT 1 FROM tblBooking o JOIN tblStatus s ON s.ID = o.StatusID
                    WHERE o.RoomID = vRoomId AND o.ReservationID <> ReservationId AND s.StatusTypeID = -14 AND o.GMTStartTime < vEnd AND o.GMTEndTime > vStart) THEN
                    UPDATE tblBooking b SET b.StatusID = vConflictId WHERE b.ID = vId;
                END IF;
            END IF;
            SET i = i + 1;
        END WHILE;
        SET i = 1, n = IFNULL(ExtractValue(IFNULL(CancelBookingXml, ''), 'count(//Data)'), 0);
        WHILE i <= n DO
            CALL vems_ReservationSummary_CancelOne(ReservationId, CAST(ExtractValue(CancelBookingXml, '//Data[$i]/@ID') AS INT), WebUserId,
                NULLIF(CAST(ExtractValue(CancelBookingXml, '//Data[$i]/@cancelReasonId') AS INT), 0), ExtractValue(CancelBookingXml, '//Data[$i]/@cancelNotes'), AuditName, vDone);
            SET i = i + 1;
        END WHILE;
        SET OverallSuccess = 1, FailureReason = 0;
    END IF;
END//

DELIMITER ;
