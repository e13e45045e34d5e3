-- Procedures of the reservation summary page (ReservationSummary.aspx via ServerApi and ReservationsDatabase, 005).
DELIMITER //

-- The reservation summary: the reservation row (the rules the page reads, as the web user may use them), its bookings,
-- the holidays on their days, its comments, the cancel reasons, its attachments, its user-defined answers and the setups
-- of its rooms. The owner and the owner's delegates may view it; others get it too, the page showing it view-only.
-- Attachments are allowed, and of which file extensions, as the template's parameters, else the settings, say.
CREATE OR REPLACE PROCEDURE webapp_ReservationSummary_LoadData(ReservationId INT, WebUserId INT)
BEGIN
    DECLARE owner TINYINT(1) DEFAULT EXISTS (SELECT 1 FROM tblReservation r WHERE r.ID = ReservationId AND r.WebUserID = WebUserId);
    DECLARE firstDay, lastDay DATETIME;
    CREATE OR REPLACE TEMPORARY TABLE tmpSummary (ReservationId INT, EventName VARCHAR(255), WebUserId INT, CanView TINYINT(1), AllowReservationEdit TINYINT(1),
        WebRequestId INT, StatusTypeId INT, CanCancel TINYINT(1), WebTemplateId INT, AllowAddBooking TINYINT(1), TemplateMode INT, ItemId VARCHAR(255),
        ChangeKey VARCHAR(255), VideoConference TINYINT(1), ShowAddServices INT, ShowCancelServices INT, AllowInvitations TINYINT(1), HasConfirmation INT,
        TemplateHasCategories INT, RequireCancelReason TINYINT(1), AllowAttachments TINYINT(1), AllowedAttachmentFileExtensions VARCHAR(255));
    -- a confirmation is built from the reservation under its web template (HasConfirmation 1 when it has one); the status is the first booking's
    INSERT INTO tmpSummary
    SELECT r.ID, r.EventName, IFNULL(r.WebUserID, 0),
        owner OR EXISTS (SELECT 1 FROM sWebDelegate d WHERE d.WebUserID = r.WebUserID AND d.DelegateWebUserID = WebUserId),
        owner AND IFNULL(t.AllowReservationEdit, 1), 0,
        IFNULL((SELECT s.StatusTypeID FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID WHERE b.ReservationID = r.ID ORDER BY b.TimeEventStart LIMIT 1), 0),
        owner AND EXISTS (SELECT 1 FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID WHERE b.ReservationID = r.ID AND s.StatusTypeID <> -12),
        IFNULL(r.WebTemplateID, 0), owner, IFNULL(t.Mode, 0), r.ItemID, r.ChangeKey,
        EXISTS (SELECT 1 FROM tblBooking b WHERE b.ReservationID = r.ID AND b.VideoConference = 1),
        owner AND IFNULL(t.ServicesPossible, 0),
        owner AND EXISTS (SELECT 1 FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID WHERE b.ReservationID = r.ID),
        IFNULL(t.AllowInvitations, 0), r.WebTemplateID IS NOT NULL,
        EXISTS (SELECT 1 FROM tblWebTemplateCategory c WHERE c.TemplateID = r.WebTemplateID), IFNULL(t.RequireCancelReason, 0),
        COALESCE((SELECT p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = r.WebTemplateID AND p.ParameterName = 'VEMS_Reservations_AllowAttachments'),
            (SELECT g.Number FROM tblRegistry g WHERE g.KeyValue = 'VEMS_Reservations_AllowAttachments'), 0) <> 0,
        COALESCE((SELECT p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = r.WebTemplateID AND p.ParameterName = 'VEMS_Reservations_AttachmentExtensions'),
            (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'VEMS_Reservations_AttachmentExtensions'), '')
    FROM tblReservation r LEFT JOIN tblWebTemplate t ON t.TemplateID = r.WebTemplateID
    WHERE r.ID = ReservationId;
    SELECT * FROM tmpSummary;

    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.RoomID AS RoomId, m.BuildingID AS BuildingId, b.EventName, b.TimeEventStart AS EventStart,
        b.TimeEventEnd AS EventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.GMTStartTime AS GmtStartTime, b.GMTEndTime AS GmtEndTime,
        b.GMTStartTime + INTERVAL TIMESTAMPDIFF(SECOND, b.TimeBookingStart, b.TimeEventStart) SECOND AS EventGmtStart, z.Abbreviation AS TimeZoneAbbreviation,
        m.RoomCode, COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description) AS RoomDescription, u.BuildingCode, u.Description AS BuildingDescription,
        b.SetupTypeID AS SetupTypeId, p.Description AS SetupType, b.SetupCount, b.IsHost, b.VideoConference, s.Description AS Status, s.StatusTypeID AS StatusTypeId,
        owner AND s.StatusTypeID <> -12 AS CanEditBooking, owner AND s.StatusTypeID <> -12 AS CanCancelBooking, EXISTS (SELECT 1 FROM tblServiceOrder o WHERE o.BookingID = b.ID) AS HasServices
    FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
        LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblSetupType p ON p.ID = b.SetupTypeID
    WHERE b.ReservationID = ReservationId ORDER BY b.TimeEventStart;

    SELECT MIN(b.TimeEventStart), MAX(b.TimeEventEnd) INTO firstDay, lastDay FROM tblBooking b WHERE b.ReservationID = ReservationId;
    SELECT h.ID AS Id, h.Date, h.Description, h.BuildingID AS BuildingId FROM tblHoliday h
    WHERE h.Date >= DATE(firstDay) AND h.Date <= lastDay
        AND (h.BuildingID = -1 OR h.BuildingID IN (SELECT m.BuildingID FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID WHERE b.ReservationID = ReservationId));
    SELECT n.ID AS Id, n.Notes, y.Description AS NoteType FROM tblNote n LEFT JOIN tblNoteType y ON y.ID = n.NoteTypeID WHERE n.ParentID = ReservationId AND n.ParentTypeID = -42;
    SELECT c.ID, c.CancelReason, c.RequireNotes FROM tblCancelReason c ORDER BY c.CancelReason;
    SELECT a.ID AS Id, a.FileName AS name, a.Description, owner AS AllowWebDelete FROM tblAttachment a WHERE a.ParentID = ReservationId AND a.ParentTypeID = -42;
    SELECT d.ID AS Id, d.Prompt, d.FieldType, a.FieldValue FROM tblUDFAnswer a JOIN tblUDFDefinition d ON d.ID = a.UDFTypeID
    WHERE a.ParentID = ReservationId AND a.ParentTypeID = -42 AND d.DisplayOnWeb = 1 ORDER BY d.Sequence;
    SELECT DISTINCT t.RoomID AS RoomId, t.SetupTypeID AS SetupTypeId, p.Description, t.MinCapacity, t.Capacity
    FROM tblRoomSetup t JOIN tblSetupType p ON p.ID = t.SetupTypeID JOIN tblBooking b ON b.RoomID = t.RoomID WHERE b.ReservationID = ReservationId;
END//

DELIMITER ;
