-- Procedures of the room request page's other modes (RoomRequest.aspx via ReservationsDatabase, 005): bookings added to a
-- saved reservation, a service-only request's dates; the attachments of a reservation (ReservationSummary.aspx's
-- callbacks) and their download (AttachmentHandler.axd, 006, which the caller names vems_Common_GetAttachment).
-- Attachments of a reservation: tblAttachment rows of ParentTypeID -42.
DELIMITER //

-- Adds bookings to a saved reservation as vems_RoomRequest_SaveReservation saves them (vems_RoomRequest_InsertBookings):
-- under the reservation's event name, with its template's conflict and reserve statuses. Services are not saved here.
CREATE OR REPLACE PROCEDURE vems_RoomRequest_AddBookings(ReservationId INT, AuditName VARCHAR(50), WebTemplateId INT, BookingsXml MEDIUMTEXT,
    ServiceOrdersXml MEDIUMTEXT)
BEGIN
    CALL vems_RoomRequest_InsertBookings(ReservationId, (SELECT r.EventName FROM tblReservation r WHERE r.ID = ReservationId), BookingsXml,
        (SELECT t.ConflictStatusID FROM tblWebTemplate t WHERE t.TemplateID = WebTemplateId),
        (SELECT t.ReserveStatusID FROM tblWebTemplate t WHERE t.TemplateID = WebTemplateId), NULL, AuditName);
END//

-- A service-only request in a building on the requested dates (<Dates><Date requestedDate="yyyy-MM-dd"/>..) at the
-- event times (times of day, local to the building): the template's room there that carries the bookings (S:ROOM with
-- RecordType; none when the template has no room in the building), and per date its booking times and why it can't be
-- had (vems_RoomRequest_Availability; -1 = it can; a booking holding the room doesn't count, services don't hold it).
CREATE OR REPLACE PROCEDURE vems_RoomRequest_ValidateServiceOnly(BuildingId INT, WebTemplateId INT, DatesXml MEDIUMTEXT, EventStartTime DATETIME,
    EventEndTime DATETIME)
BEGIN
    DECLARE vRoomId INT DEFAULT (SELECT MIN(w.RoomID) FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID WHERE w.TemplateID = WebTemplateId AND m.BuildingID = BuildingId);
    DECLARE vTimeZoneId INT DEFAULT (SELECT u.TimeZoneID FROM tblBuilding u WHERE u.ID = BuildingId);
    CALL vems_RoomRequest_ReadDates(DatesXml);
    CREATE OR REPLACE TEMPORARY TABLE tmpRRRooms (RoomId INT NOT NULL PRIMARY KEY);
    INSERT INTO tmpRRRooms SELECT vRoomId FROM DUAL WHERE vRoomId IS NOT NULL;
    CALL vems_RoomRequest_Availability(WebTemplateId, EventStartTime, EventEndTime, vTimeZoneId, -1, -1);
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, u.TimeZoneID AS TimeZoneId, IF(w.CanReserve, 1, 2) AS RecordType
    FROM tblRoom m JOIN tblRoomWebTemplate w ON w.RoomID = m.ID AND w.TemplateID = WebTemplateId JOIN tblBuilding u ON u.ID = m.BuildingID
        LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE m.ID = vRoomId;
    SELECT CAST(a.RequestedDate AS DATETIME) AS RequestedDate, IF(IFNULL(a.UnavailableReason, 0) = 0, -1, a.UnavailableReason) AS UnavailableReason,
        a.TimeEventStart, a.TimeEventEnd, a.TimeBookingStart, a.TimeBookingEnd, a.GmtStart, a.GmtEnd
    FROM tmpRRAvailable a ORDER BY a.RequestedDate;
END//

-- A reservation's (or another parent's) attachments, as the summary lists them; the web may remove them.
CREATE OR REPLACE PROCEDURE vems_Attachments_Get(ParentId INT, ParentTypeId INT)
BEGIN
    SELECT a.ID AS Id, a.FileName AS name, a.Description, TRUE AS AllowWebDelete FROM tblAttachment a
    WHERE a.ParentID = ParentId AND a.ParentTypeID = ParentTypeId ORDER BY a.ID;
END//

CREATE OR REPLACE PROCEDURE vems_Attachment_Save(ParentTypeId INT, parentId INT, FileName VARCHAR(255), File LONGBLOB, AuditName VARCHAR(50), Description VARCHAR(255))
BEGIN
    INSERT INTO tblAttachment (ParentID, ParentTypeID, FileName, StoredFile, Description, AuditName, DateAdded)
    VALUES (parentId, ParentTypeId, FileName, File, Description, AuditName, NOW());
END//

-- Removes an attachment of the parent and gives the parent's attachments left.
CREATE OR REPLACE PROCEDURE vems_Attachment_Delete(Id INT, ParentId INT, ParentTypeId INT)
BEGIN
    DELETE a FROM tblAttachment a WHERE a.ID = Id AND a.ParentID = ParentId AND a.ParentTypeID = ParentTypeId;
    CALL vems_Attachments_Get(ParentId, ParentTypeId);
END//

-- A stored file for the download: an attachment (tblAttachment), or, FromImageTable, a file of the image table (its
-- description and extension the file's name). userId is the user of the handler's sign-in cookie, which this site does not
-- write (its sign-in lives in the session): it comes as -1, and the file is the one the encrypted link names.
CREATE OR REPLACE PROCEDURE vems_Common_GetAttachment(attachmentId INT, userId INT, FromImageTable TINYINT(1))
BEGIN
    IF FromImageTable THEN
        SELECT i.BinaryData AS StoredFile, CONCAT(i.Description, IF(IFNULL(i.FileExtension, '') = '', '', CONCAT('.', TRIM(LEADING '.' FROM i.FileExtension)))) AS FileName
        FROM tblImage i WHERE i.ID = attachmentId;
    ELSE
        SELECT a.StoredFile, a.FileName FROM tblAttachment a WHERE a.ID = attachmentId;
    END IF;
END//

DELIMITER ;
