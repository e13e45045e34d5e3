-- Procedures of cancelling and reconfirming bookings (CancelBookings.aspx via ServerApi.PopulateCancelBookingsList,
-- ReconfirmBookings.aspx, and the e-mail links' landing in Default.aspx / Login.aspx, through ReservationsDatabase, 005).
-- Bookings lists arrive as <bookings><booking id=".."/>..</bookings>.
DELIMITER //

-- The cancel-bookings page: the reservation (event name, template, whether the template requires a cancel reason),
-- given only to its owner (else no rows: no access); its bookings not cancelled (the one BookingId when above 0),
-- columns as Booking.Load reads them; the cancel reasons.
CREATE OR REPLACE PROCEDURE webapp_CancelBookings_LoadData(ReservationId INT, BookingId INT, WebUserId INT)
BEGIN
    SELECT r.ID AS ReservationId, r.EventName, IFNULL(r.WebTemplateID, 0) AS WebTemplateId, IFNULL(t.RequireCancelReason, 0) AS RequireCancelReason
    FROM tblReservation r LEFT JOIN tblWebTemplate t ON t.TemplateID = r.WebTemplateID
    WHERE r.ID = ReservationId AND r.WebUserID = WebUserId;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, IFNULL(r.GroupID, 0) AS GroupId, s.Description AS Status,
        s.StatusTypeID AS StatusTypeId, b.StatusID AS StatusId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription, b.TempRoomDescription,
        m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId,
        p.Description AS SetupType, b.SetupCount, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStart,
        b.GMTEndTime AS GmtEnd, r.WebUserID AS WebUserId, b.VideoConference, b.IsHost, 1 AS CanCancelBooking
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
        LEFT JOIN tblSetupType p ON p.ID = b.SetupTypeID
    WHERE b.ReservationID = ReservationId AND r.WebUserID = WebUserId AND s.StatusTypeID <> -12 AND (IFNULL(BookingId, 0) <= 0 OR b.ID = BookingId)
    ORDER BY b.TimeEventStart, b.ID;
    SELECT c.ID, c.CancelReason, c.RequireNotes FROM tblCancelReason c ORDER BY c.CancelReason;
END//

-- Cancels the listed bookings of the reservation: the reservation template's cancel status (else the first cancelled
-- status), the reason (none when not above 0) and notes, under the audit name.
CREATE OR REPLACE PROCEDURE vems_Common_CancelBookings(ReservationId INT, AuditName VARCHAR(50), BookingsXml MEDIUMTEXT, CancelReason INT, CancelNotes TEXT)
BEGIN
    DECLARE cancelStatus INT;
    SELECT COALESCE(t.CancelStatusID, (SELECT s.ID FROM tblStatus s WHERE s.StatusTypeID = -12 ORDER BY s.ID LIMIT 1)) INTO cancelStatus
    FROM tblReservation r LEFT JOIN tblWebTemplate t ON t.TemplateID = r.WebTemplateID WHERE r.ID = ReservationId;
    UPDATE tblBooking b SET b.StatusID = cancelStatus, b.CancelReasonID = IF(CancelReason > 0, CancelReason, NULL), b.CancelNotes = CancelNotes,
        b.AuditName = AuditName, b.ChangeCounter = b.ChangeCounter + 1
    WHERE b.ReservationID = ReservationId AND FIND_IN_SET(b.ID, REPLACE(ExtractValue(BookingsXml, '//booking/@id'), ' ', ',')) > 0;
END//

-- The reconfirm page: the booking's reservation (template and id), given only to its owner (else no rows: no access);
-- the bookings of that reservation in the booking's status (the booking among them), to reconfirm.
CREATE OR REPLACE PROCEDURE vems_ReconfirmBookings_LoadData(BookingId INT, WebUserId INT)
BEGIN
    SELECT IFNULL(r.WebTemplateID, 0) AS ProcessTemplateId, r.ID AS ReservationId
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID WHERE b.ID = BookingId AND r.WebUserID = WebUserId;
    SELECT o.ID AS BookingId, o.EventName, o.TimeEventStart, o.TimeEventEnd, s.Description AS Status,
        CONCAT(u.Description, ' - ', COALESCE(NULLIF(o.TempRoomDescription, ''), m.Description)) AS Location, o.RoomID AS RoomId, m.BuildingID AS BuildingId,
        z.Abbreviation AS TimeZone
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblBooking o ON o.ReservationID = b.ReservationID AND (o.ID = b.ID OR o.StatusID = b.StatusID)
        JOIN tblStatus s ON s.ID = o.StatusID JOIN tblRoom m ON m.ID = o.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE b.ID = BookingId AND r.WebUserID = WebUserId
    ORDER BY o.TimeEventStart, o.ID;
END//

-- Reconfirms the listed bookings: puts them in the status the reconfirmation link names, under the audit name.
CREATE OR REPLACE PROCEDURE vems_ReconfirmBookings_Save(statusId INT, AuditName VARCHAR(50), BookingsXml MEDIUMTEXT)
BEGIN
    UPDATE tblBooking b SET b.StatusID = statusId, b.AuditName = AuditName, b.ChangeCounter = b.ChangeCounter + 1
    WHERE FIND_IN_SET(b.ID, REPLACE(ExtractValue(BookingsXml, '//booking/@id'), ' ', ',')) > 0;
END//

-- Whether the web user owns the reservation (a reservation link from an e-mail leads its owner to the summary).
CREATE OR REPLACE PROCEDURE vems_Login_DoesWebUserOwnReservation(ReservationId INT, WebUserId INT, OUT IsWebUsers TINYINT(1))
BEGIN
    SET IsWebUsers = EXISTS (SELECT 1 FROM tblReservation r WHERE r.ID = ReservationId AND r.WebUserID = WebUserId);
END//

DELIMITER ;
