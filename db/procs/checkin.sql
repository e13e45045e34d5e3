-- Procedure of checking in to a booking from a check-in link (Default.aspx, Login.aspx via ReservationsDatabase, 005).
DELIMITER //

-- Checks the booking in (within the reservation when ReservationId is above 0; the callers pass SelectionType 1, the
-- one booking) under the audit name; gives the booking's id and check-in, which the callers ignore.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_BookingCheckin(ReservationId INT, SelectionType INT, AuditName VARCHAR(50), BookingId INT, WebUserId INT)
BEGIN
    UPDATE tblBooking b SET b.CheckedIn = 1, b.AuditName = AuditName WHERE b.ID = BookingId AND (IFNULL(ReservationId, 0) <= 0 OR b.ReservationID = ReservationId);
    SELECT b.ID AS BookingId, b.CheckedIn FROM tblBooking b WHERE b.ID = BookingId;
END//

DELIMITER ;
