-- Procedures of the .ics download (ICSDownload.aspx via IcsHelper and ReservationsDatabase, 005).
DELIMITER //

-- One booking, columns as Booking.Load reads them; with EnforceDisplayOnWeb only a status shown on the web,
-- with EnforceRoomDisplayOnWeb only a room shown on the web.
CREATE OR REPLACE PROCEDURE webapp_Common_GetBookingDetails(BookingId INT, EnforceDisplayOnWeb TINYINT(1), EnforceRoomDisplayOnWeb TINYINT(1))
BEGIN
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, IFNULL(r.GroupID, 0) AS GroupId, IFNULL(g.GroupTypeID, 0) AS GroupTypeId, s.Description AS Status,
        s.StatusTypeID AS StatusTypeId, b.StatusID AS StatusId, IFNULL(b.EventTypeID, 0) AS EventTypeId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription,
        m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId, b.SetupCount,
        b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd, IFNULL(r.WebUserID, 0) AS WebUserId,
        IFNULL(r.WebTemplateID, 0) AS WebTemplateId
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE b.ID = BookingId AND (IFNULL(EnforceDisplayOnWeb, 0) = 0 OR s.DisplayOnWeb = 1) AND (IFNULL(EnforceRoomDisplayOnWeb, 0) = 0 OR m.DisplayOnWeb = 1);
END//

-- Calendar data of a reservation as IcsCreator reads it: the reservation; its bookings (the one BookingId when above 0,
-- else all not cancelled) with event times in GMT; the recurrence pattern (none is stored: no rows); the organizer (the
-- reservation's contact, when it has an e-mail address); the attendees (attendee services of those bookings); IcsStatus
-- (1 = tentative when every booking is in a wait status). The filters (building, group type, group, event type, room,
-- status) apply when above 0.
CREATE OR REPLACE PROCEDURE vems_Common_GetIcsData(ReservationId INT, BookingId INT, EnforceDisplayOnWeb INT, BuildingId INT, GroupTypeId INT, GroupId INT,
    EventTypeId INT, RoomId INT, StatusId INT)
BEGIN
    DECLARE icsStatus INT;
    CREATE OR REPLACE TEMPORARY TABLE tmpIcsBooking (BookingId INT, EventName VARCHAR(255), Location VARCHAR(600), EventGmtStart DATETIME, EventGmtEnd DATETIME, StatusTypeId INT);
    INSERT INTO tmpIcsBooking
    SELECT b.ID, b.EventName, CONCAT(COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description), ' - ', u.Description),
        b.GMTStartTime + INTERVAL TIMESTAMPDIFF(SECOND, b.TimeBookingStart, b.TimeEventStart) SECOND,
        b.GMTEndTime + INTERVAL TIMESTAMPDIFF(SECOND, b.TimeBookingEnd, b.TimeEventEnd) SECOND, s.StatusTypeID
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE b.ReservationID = ReservationId AND IF(BookingId > 0, b.ID = BookingId, s.StatusTypeID <> -12)
        AND (IFNULL(EnforceDisplayOnWeb, 0) = 0 OR s.DisplayOnWeb = 1)
        AND (IFNULL(BuildingId, 0) <= 0 OR m.BuildingID = BuildingId) AND (IFNULL(GroupTypeId, 0) <= 0 OR g.GroupTypeID = GroupTypeId)
        AND (IFNULL(GroupId, 0) <= 0 OR r.GroupID = GroupId) AND (IFNULL(EventTypeId, 0) <= 0 OR b.EventTypeID = EventTypeId)
        AND (IFNULL(RoomId, 0) <= 0 OR b.RoomID = RoomId) AND (IFNULL(StatusId, 0) <= 0 OR b.StatusID = StatusId);
    SET icsStatus = IF(EXISTS (SELECT 1 FROM tmpIcsBooking) AND NOT EXISTS (SELECT 1 FROM tmpIcsBooking t WHERE t.StatusTypeId <> -13), 1, 0);

    SELECT r.ID AS ReservationId, r.EventName FROM tblReservation r WHERE r.ID = ReservationId;
    SELECT t.BookingId, t.EventName, t.Location, t.EventGmtStart, t.EventGmtEnd FROM tmpIcsBooking t ORDER BY t.EventGmtStart;
    SELECT CAST(NULL AS CHAR(7)) AS Frequency, 0 AS `Interval`, CAST(NULL AS DATETIME) AS Until, CAST(NULL AS CHAR(30)) AS ByDay FROM DUAL WHERE FALSE;
    SELECT COALESCE(c.Contact, r.TempContact) AS Name, COALESCE(NULLIF(r.EmailAddress, ''), c.EmailAddress) AS EmailAddress
    FROM tblReservation r LEFT JOIN tblContact c ON c.ID = r.ContactID
    WHERE r.ID = ReservationId AND COALESCE(NULLIF(r.EmailAddress, ''), c.EmailAddress) <> '';
    SELECT DISTINCT d.AttendeeName AS Name, d.EmailAddress
    FROM tmpIcsBooking t JOIN tblServiceOrder o ON o.BookingID = t.BookingId AND o.Cancelled = 0 JOIN tblServiceOrderDetail d ON d.ServiceOrderID = o.ID AND d.Cancelled = 0
    WHERE IFNULL(d.EmailAddress, '') <> '';
    SELECT icsStatus AS IcsStatus;
    DROP TEMPORARY TABLE tmpIcsBooking;
END//

DELIMITER ;
