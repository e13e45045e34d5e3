-- Procedures of the home page for a signed-in web user (ServerApi via ReservationsDatabase, 005).
DELIMITER //

-- The web user's bookings (reservations the user made) whose event starts on Date, cancelled ones left out;
-- columns as Booking.Load reads them.
CREATE OR REPLACE PROCEDURE webapp_Common_GetUserBookingsByDate(IN WebUserId INT, IN `Date` DATE)
BEGIN
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, r.GroupID AS GroupId, s.Description AS Status, s.StatusTypeID AS StatusTypeId,
        b.StatusID AS StatusId, b.EventTypeID AS EventTypeId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.BuildingID AS BuildingId,
        u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId, b.SetupCount,
        b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart, b.GMTEndTime AS GmtEnd, r.WebUserID AS WebUserId
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE r.WebUserID = WebUserId AND s.StatusTypeID <> -12 AND b.TimeEventStart >= `Date` AND b.TimeEventStart < `Date` + INTERVAL 1 DAY
    ORDER BY b.TimeEventStart;
END//

-- The days of Date's month on which the web user has a booking that is not cancelled.
CREATE OR REPLACE PROCEDURE webapp_Common_GetUserBookedDatesForMonth(IN WebUserId INT, IN `Date` DATE)
BEGIN
    DECLARE m DATE DEFAULT `Date` - INTERVAL DAYOFMONTH(`Date`) - 1 DAY;
    SELECT DISTINCT DATE(b.TimeEventStart) AS BookedDate
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
    WHERE r.WebUserID = WebUserId AND s.StatusTypeID <> -12 AND b.TimeEventStart >= m AND b.TimeEventStart < m + INTERVAL 1 MONTH
    ORDER BY 1;
END//

DELIMITER ;
