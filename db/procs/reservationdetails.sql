-- Procedures of the reservation details page (ReservationDetails.aspx via ReservationsDatabase.GetReservationDetailsData, 005).
DELIMITER //

-- A reservation's details: the header as the details control (Controls/ReservationDetails.ascx) shows it, given only when
-- the reservation has a booking that passes the filters (else no rows: no access); its bookings whose event starts on
-- StartDate's day or later, cancelled ones left out, columns as Booking.Load reads them; the holidays on their dates
-- (of their buildings or all buildings); the reservation's notes. With EnforceDisplayOnWeb only statuses and rooms
-- shown on the web; the filters (building, group type, group, event type, room, status) apply when above 0.
CREATE OR REPLACE PROCEDURE vems_ReservationDetails_LoadData(ReservationId INT, StartDate DATETIME, EnforceDisplayOnWeb INT, BuildingId INT,
    GroupTypeId INT, GroupId INT, EventTypeId INT, RoomId INT, StatusId INT)
BEGIN
    DECLARE total INT;
    DECLARE firstBooking, lastBooking DATETIME;
    CREATE OR REPLACE TEMPORARY TABLE tmpResDetails (BookingId INT, TimeEventStart DATETIME, BuildingId INT);
    INSERT INTO tmpResDetails
    SELECT b.ID, b.TimeEventStart, m.BuildingID
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12
        AND (IFNULL(EnforceDisplayOnWeb, 0) = 0 OR (s.DisplayOnWeb = 1 AND m.DisplayOnWeb = 1))
        AND (IFNULL(BuildingId, 0) <= 0 OR m.BuildingID = BuildingId) AND (IFNULL(GroupTypeId, 0) <= 0 OR g.GroupTypeID = GroupTypeId)
        AND (IFNULL(GroupId, 0) <= 0 OR r.GroupID = GroupId) AND (IFNULL(EventTypeId, 0) <= 0 OR b.EventTypeID = EventTypeId)
        AND (IFNULL(RoomId, 0) <= 0 OR b.RoomID = RoomId) AND (IFNULL(StatusId, 0) <= 0 OR b.StatusID = StatusId);
    SELECT COUNT(*), MIN(TimeEventStart), MAX(TimeEventStart) INTO total, firstBooking, lastBooking FROM tmpResDetails;

    SELECT r.ID AS ReservationID, r.EventName, firstBooking AS FirstBooking, lastBooking AS LastBooking, total AS TotalNumberOfBookings, g.GroupName,
        COALESCE(c.Contact, r.TempContact) AS ContactName, COALESCE(NULLIF(r.Phone, ''), c.Phone) AS ContactPhone, COALESCE(NULLIF(r.Fax, ''), c.Fax) AS ContactFax,
        COALESCE(NULLIF(r.EmailAddress, ''), c.EmailAddress) AS ContactEmail, e.Description AS EventType, CAST(NULL AS CHAR(255)) AS EventCoordinator,
        CAST(NULL AS CHAR(255)) AS Salesperson, CAST(NULL AS CHAR(255)) AS RegistrationUrl, 0 AS HideGroup
    FROM tblReservation r LEFT JOIN tblGroup g ON g.ID = r.GroupID LEFT JOIN tblContact c ON c.ID = r.ContactID LEFT JOIN tblEventType e ON e.ID = r.EventTypeID
    WHERE r.ID = ReservationId AND total > 0;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, IFNULL(r.GroupID, 0) AS GroupId, IFNULL(g.GroupTypeID, 0) AS GroupTypeId, s.Description AS Status,
        s.StatusTypeID AS StatusTypeId, b.StatusID AS StatusId, IFNULL(b.EventTypeID, 0) AS EventTypeId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription,
        m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId, b.SetupCount,
        b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd, IFNULL(r.WebUserID, 0) AS WebUserId
    FROM tmpResDetails t JOIN tblBooking b ON b.ID = t.BookingId JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
        JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE t.TimeEventStart >= DATE(StartDate)
    ORDER BY b.TimeEventStart, b.ID;
    SELECT DISTINCT h.ID AS Id, h.Date, h.Description, h.Notes, h.BuildingID AS BuildingId
    FROM tblHoliday h JOIN tmpResDetails t ON DATE(h.Date) = DATE(t.TimeEventStart) AND (h.BuildingID = -1 OR h.BuildingID = t.BuildingId)
    WHERE t.TimeEventStart >= DATE(StartDate);
    SELECT n.Notes FROM tblNote n WHERE n.ParentID = ReservationId AND n.ParentTypeID = -42 AND total > 0 ORDER BY n.ID;
    DROP TEMPORARY TABLE tmpResDetails;
END//

DELIMITER ;
