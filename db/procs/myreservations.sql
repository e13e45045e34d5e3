-- Procedures of My Reservations (BrowseReservations.aspx) for the signed-in web user (ReservationsDatabase, 005;
-- FacilitiesDatabase, 010). Bookings with a cancel status (StatusTypeID -12) are left out unless said otherwise;
-- event times are in the room's zone, UserStart/UserEnd in the web user's zone (its minute bias).
DELIMITER //

-- The web user's reservations (those the user made), one row each as ReservationSummary reads it: first start and
-- last end of its bookings, their count, rooms and statuses.
CREATE OR REPLACE PROCEDURE webapp_MyEvents_GetReservations(IN WebUserId INT)
BEGIN
    DECLARE vBias INT DEFAULT 0;
    SELECT IFNULL(MAX(z.MinuteBias), 0) INTO vBias FROM sWebUser w
        JOIN zstblTimeZone z ON z.TimeZoneID = IFNULL(w.TimeZoneID, (SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'ServerTimeZone')) WHERE w.WebUserID = WebUserId;
    SELECT r.ID AS Id, r.EventName AS Name, r.GroupID AS GroupId, g.GroupName, MIN(b.StatusID) AS StatusId,
        GROUP_CONCAT(DISTINCT s.Description ORDER BY s.Description SEPARATOR ', ') AS Status, GROUP_CONCAT(DISTINCT m.Description ORDER BY m.Description SEPARATOR ', ') AS Location,
        MIN(b.RoomID) AS RoomId, MIN(m.BuildingID) AS BuildingId, MIN(b.TimeEventStart) AS Start, MAX(b.TimeEventEnd) AS `End`,
        MIN(b.GMTStartTime) + INTERVAL vBias MINUTE AS UserStart, MAX(b.GMTEndTime) + INTERVAL vBias MINUTE AS UserEnd,
        COUNT(*) AS BookingCount, COUNT(DISTINCT b.RoomID) AS RoomCount, MAX(b.SetupCount) AS Attendees, 1 AS WebUserIsOwner
    FROM tblReservation r JOIN tblBooking b ON b.ReservationID = r.ID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE r.WebUserID = WebUserId AND s.StatusTypeID <> -12
    GROUP BY r.ID, r.EventName, r.GroupID, g.GroupName;
END//

-- The quick search: the web user's reservations (as webapp_MyEvents_GetReservations gives them) whose id is
-- ReservationId or whose event name contains EventName (NULL: none). Product is not used.
CREATE OR REPLACE PROCEDURE vems_BrowseReservations_QuickSearch(IN ReservationId INT, IN EventName VARCHAR(255), IN Product INT, IN WebUserId INT)
BEGIN
    DECLARE vBias INT DEFAULT 0;
    SELECT IFNULL(MAX(z.MinuteBias), 0) INTO vBias FROM sWebUser w
        JOIN zstblTimeZone z ON z.TimeZoneID = IFNULL(w.TimeZoneID, (SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'ServerTimeZone')) WHERE w.WebUserID = WebUserId;
    SELECT r.ID AS Id, r.EventName AS Name, r.GroupID AS GroupId, g.GroupName, MIN(b.StatusID) AS StatusId,
        GROUP_CONCAT(DISTINCT s.Description ORDER BY s.Description SEPARATOR ', ') AS Status, GROUP_CONCAT(DISTINCT m.Description ORDER BY m.Description SEPARATOR ', ') AS Location,
        MIN(b.RoomID) AS RoomId, MIN(m.BuildingID) AS BuildingId, MIN(b.TimeEventStart) AS Start, MAX(b.TimeEventEnd) AS `End`,
        MIN(b.GMTStartTime) + INTERVAL vBias MINUTE AS UserStart, MAX(b.GMTEndTime) + INTERVAL vBias MINUTE AS UserEnd,
        COUNT(*) AS BookingCount, COUNT(DISTINCT b.RoomID) AS RoomCount, MAX(b.SetupCount) AS Attendees, 1 AS WebUserIsOwner
    FROM tblReservation r JOIN tblBooking b ON b.ReservationID = r.ID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE r.WebUserID = WebUserId AND s.StatusTypeID <> -12 AND (r.ID = ReservationId OR r.EventName LIKE CONCAT('%', EventName, '%'))
    GROUP BY r.ID, r.EventName, r.GroupID, g.GroupName
    ORDER BY MIN(b.TimeEventStart);
END//

-- The web user's bookings whose event starts on the day of `Date` (NULL: all of them), as BookingSummary reads them.
CREATE OR REPLACE PROCEDURE webapp_MyEvents_GetBookings(IN `Date` DATETIME, IN WebUserId INT)
BEGIN
    DECLARE vBias INT DEFAULT 0;
    SELECT IFNULL(MAX(z.MinuteBias), 0) INTO vBias FROM sWebUser w
        JOIN zstblTimeZone z ON z.TimeZoneID = IFNULL(w.TimeZoneID, (SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'ServerTimeZone')) WHERE w.WebUserID = WebUserId;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName AS Name, r.GroupID AS GroupId, g.GroupName, b.SetupCount AS Attendees, b.StatusID AS StatusId,
        s.Description AS Status, m.Description AS Location, b.RoomID AS RoomId, m.BuildingID AS BuildingId, b.TimeEventStart AS Start, b.TimeEventEnd AS `End`,
        b.GMTStartTime + INTERVAL vBias MINUTE AS UserStart, b.GMTEndTime + INTERVAL vBias MINUTE AS UserEnd, z.Abbreviation AS TimeZoneAbbr, b.CheckedIn, 1 AS WebUserIsOwner
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE r.WebUserID = WebUserId AND s.StatusTypeID <> -12
        AND (`Date` IS NULL OR (b.TimeEventStart >= DATE(`Date`) AND b.TimeEventStart < DATE(`Date`) + INTERVAL 1 DAY));
END//

-- The calendar: the web user's bookings whose event starts from StartDate to before EndDate, leaving out those of
-- status type CancelledStatusTypeId (0: none left out), with the columns Booking.Load reads; then the holidays of
-- those days (S:HOLIDAY). TimeZoneId is not used.
CREATE OR REPLACE PROCEDURE vems_BrowseReservations_GetWeeklyCalendarData(IN WebUserId INT, IN StartDate DATETIME, IN EndDate DATETIME, IN TimeZoneId INT, IN CancelledStatusTypeId INT)
BEGIN
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, r.GroupID AS GroupId, s.Description AS Status, s.StatusTypeID AS StatusTypeId,
        b.StatusID AS StatusId, b.EventTypeID AS EventTypeId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.BuildingID AS BuildingId,
        u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId, b.SetupCount,
        b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd, r.WebUserID AS WebUserId
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE r.WebUserID = WebUserId AND s.StatusTypeID <> CancelledStatusTypeId AND b.TimeEventStart >= StartDate AND b.TimeEventStart < EndDate
    ORDER BY b.TimeEventStart;
    SELECT h.ID AS Id, h.Date, h.Description, h.Notes, h.BuildingID AS BuildingId FROM tblHoliday h WHERE h.Date >= DATE(StartDate) AND h.Date < EndDate ORDER BY h.Date;
END//

-- Locations (Type -1: buildings) that have rooms in the process template, or with ProcessTemplateId -1 in the
-- templates of TemplateXml.
CREATE OR REPLACE PROCEDURE webapp_Common_GetLocationsForFilter(IN ProcessTemplateId INT, IN Culture VARCHAR(20), IN WebUserId INT, IN TemplateXml MEDIUMTEXT)
BEGIN
    DECLARE vIds TEXT DEFAULT IF(ProcessTemplateId = -1, REPLACE(ExtractValue(TemplateXml, '//webTemplate/@id'), ' ', ','), ProcessTemplateId);
    DECLARE vType INT DEFAULT -1;
    SELECT DISTINCT b.ID AS Id, b.Description, vType AS Type FROM tblBuilding b JOIN tblRoom r ON r.BuildingID = b.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID
    WHERE FIND_IN_SET(rt.TemplateID, vIds) ORDER BY b.Description;
END//

DELIMITER ;
