-- Procedures called by ReservationsDatabase (005).
DELIMITER //

-- RequireNotes as a number: the cancel-reason dialog writes it into its script as it is.
CREATE OR REPLACE PROCEDURE vems_CancelReasons()
BEGIN
    SELECT c.ID, c.CancelReason, c.RequireNotes + 0 AS RequireNotes FROM tblCancelReason c ORDER BY c.CancelReason;
END//

-- The web user's bookings in the month of Date, counted per day and reserve type
-- (0 reserved, 1 requested (wait status), 2 in the template's conflict status, 3 cancelled); counts as INT.
CREATE OR REPLACE PROCEDURE webapp_Common_GetEventCountsByDate(WebUserId INT, `Date` DATE)
BEGIN
    DECLARE m DATE DEFAULT `Date` - INTERVAL DAYOFMONTH(`Date`) - 1 DAY;
    CREATE OR REPLACE TEMPORARY TABLE tmpEventCount (`Date` DATETIME, ReserveType INT, BookingCount INT);
    INSERT INTO tmpEventCount
    SELECT DATE(b.TimeEventStart), CASE WHEN s.StatusTypeID = -12 THEN 3 WHEN b.StatusID = t.ConflictStatusID THEN 2 WHEN s.StatusTypeID = -13 THEN 1 ELSE 0 END, COUNT(*)
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID LEFT JOIN tblWebTemplate t ON t.TemplateID = r.WebTemplateID
    WHERE r.WebUserID = WebUserId AND b.TimeEventStart >= m AND b.TimeEventStart < m + INTERVAL 1 MONTH
    GROUP BY 1, 2;
    SELECT e.`Date`, e.ReserveType, e.BookingCount FROM tmpEventCount e ORDER BY e.`Date`, e.ReserveType;
    DROP TEMPORARY TABLE tmpEventCount;
END//

DELIMITER ;
