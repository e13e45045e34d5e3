-- Procedures of changing a reservation (ReservationsDatabase, 005; GroupsDatabase, 025): edit its details and answers
-- (EditReservation.aspx), the booking tools (EditBookings.aspx), the reservation summary's own booking actions
-- (ReservationSummary.aspx's callbacks) and the confirmation view (ViewReservationSummary.aspx).
-- Only the reservation's web user (r.WebUserID) changes it. Booking times: TimeBooking* and GMT* hold the booked time
-- (with setup and teardown), TimeEvent* the event; the local time less the GMT time is the building's offset.
-- SelectionType: the pages pass 1, the one booking named.
DELIMITER //

-- The reservation as the edit page reads it (no rows when the web user is not its owner), its event types, the user's
-- groups, the group's contacts, the group's billing reference and PO number, whether a service asks for a billing
-- reference, the template's parameters and settings, the label and the reservation comment of the comment type
-- (the template's VEMS_ReservationComment, else the setting). AllowEditUdf: the template has custom fields.
CREATE OR REPLACE PROCEDURE vems_EditReservation_LoadData(ReservationId INT, WebUserId INT)
BEGIN
    DECLARE templateId INT DEFAULT (SELECT IFNULL(r.WebTemplateID, 0) FROM tblReservation r WHERE r.ID = ReservationId);
    DECLARE groupId INT DEFAULT (SELECT IFNULL(r.GroupID, 0) FROM tblReservation r WHERE r.ID = ReservationId);
    DECLARE commentType INT DEFAULT IFNULL((SELECT p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = templateId AND p.ParameterName = 'VEMS_ReservationComment'),
        (SELECT g.Number FROM tblRegistry g WHERE g.KeyValue = 'VEMS_ReservationComment'));
    SELECT IFNULL(r.CourseID, 0) AS CourseId, r.ChangeCounter, r.EventName, IFNULL(r.GroupID, 0) AS GroupId, r.BillingReference, r.PONumber AS PoNumber,
        IFNULL(r.EventTypeID, 0) AS EventTypeId, IFNULL(r.ContactID, 0) AS ContactId, COALESCE(c.Contact, r.TempContact) AS TempContact, r.Phone, r.Fax, r.EmailAddress,
        (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'DefaultPhone1Label') AS PhoneLabel, (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'DefaultPhone2Label') AS FaxLabel,
        IFNULL(r.AltContactID, -1) AS AltContactId, COALESCE(a.Contact, r.AltTempContact) AS AltTempContact, r.AltPhone, r.AltFax, r.AltEmailAddress, IFNULL(r.TimeZoneID, 0) AS TimezoneId,
        EXISTS (SELECT 1 FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID JOIN tblCategory y ON y.ID = o.CategoryID
            WHERE b.ReservationID = r.ID AND o.Cancelled = 0 AND y.BillingReferenceRequired = 1) AS ServiceRequiresBillingReference,
        EXISTS (SELECT 1 FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID JOIN tblCategory y ON y.ID = o.CategoryID
            WHERE b.ReservationID = r.ID AND o.Cancelled = 0 AND y.PONumberRequired = 1) AS ServiceRequiresPONumber,
        EXISTS (SELECT 1 FROM tblWebTemplateUDF u WHERE u.TemplateID = r.WebTemplateID) AS AllowEditUdf
    FROM tblReservation r LEFT JOIN tblContact c ON c.ID = r.ContactID LEFT JOIN tblContact a ON a.ID = r.AltContactID
    WHERE r.ID = ReservationId AND r.WebUserID = WebUserId;
    SELECT e.ID, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 ORDER BY e.Description;
    SELECT g.ID AS GroupId, g.GroupName FROM sWebUserGroup u JOIN tblGroup g ON g.ID = u.GroupID
    WHERE u.WebUserID = WebUserId AND u.ProcessTemplateID = templateId AND g.Active = 1 ORDER BY g.GroupName;
    SELECT c.ID AS ContactId, c.Contact FROM tblContact c WHERE c.GroupID = groupId AND c.Active = 1 ORDER BY c.Contact;
    SELECT g.BillingReference, g.PONumber FROM (SELECT 1) x LEFT JOIN tblGroup g ON g.ID = groupId;
    SELECT EXISTS (SELECT 1 FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID JOIN tblCategory y ON y.ID = o.CategoryID
        WHERE b.ReservationID = ReservationId AND o.Cancelled = 0 AND y.BillingReferenceRequired = 1) AS RequireBillingRef;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = templateId;
    SELECT templateId AS ProcessTemplateId, IFNULL(t.AllowAddGroups, 0) AS AllowAddGroups, IFNULL(t.AllowAddContacts, 0) AS AllowAddContacts
    FROM (SELECT 1) x LEFT JOIN tblWebTemplate t ON t.TemplateID = templateId;
    SELECT y.Description AS CommentLabel FROM tblNoteType y WHERE y.ID = commentType;
    SELECT n.ID, n.Notes FROM tblNote n WHERE n.ParentID = ReservationId AND n.ParentTypeID = -42 AND n.NoteTypeID = commentType;
END//

-- Saves the reservation's details when ChangeCounter is still the row's (UpdateSuccessful 1, else 0): event name and
-- type (its bookings' too), group, contact (ContactName when ContactId is 0), the alternate contact when UpdateAltContact,
-- the billing reference and PO number when asked, and the comment (the note CommentId, else a new one of CommentTypeId).
CREATE OR REPLACE PROCEDURE vems_EditReservation_Save(ReservationId INT, EventName VARCHAR(255), EventTypeId INT, GroupId INT, BillingReference VARCHAR(100),
    PONumber VARCHAR(100), ContactId INT, ContactName VARCHAR(255), Phone VARCHAR(50), Fax VARCHAR(50), Email VARCHAR(255), UpdateAltContact TINYINT(1),
    AltContactId INT, AltName VARCHAR(255), AltPhone VARCHAR(50), AltFax VARCHAR(50), AltEmail VARCHAR(255), WebUserId INT, AuditName VARCHAR(50),
    ChangeCounter INT, DefaultPhoneLabel VARCHAR(50), DefaultFaxLabel VARCHAR(50), CommentId INT, CommentTypeId INT, Comment TEXT,
    UpdateBillingRef TINYINT(1), UpdatePONum TINYINT(1), OUT UpdateSuccessful INT)
BEGIN
    UPDATE tblReservation r SET r.EventName = EventName, r.EventTypeID = EventTypeId, r.GroupID = GroupId, r.ContactID = ContactId, r.TempContact = ContactName,
        r.Phone = Phone, r.Fax = Fax, r.EmailAddress = Email,
        r.AltContactID = IF(UpdateAltContact, AltContactId, r.AltContactID), r.AltTempContact = IF(UpdateAltContact, AltName, r.AltTempContact),
        r.AltPhone = IF(UpdateAltContact, AltPhone, r.AltPhone), r.AltFax = IF(UpdateAltContact, AltFax, r.AltFax), r.AltEmailAddress = IF(UpdateAltContact, AltEmail, r.AltEmailAddress),
        r.BillingReference = IF(UpdateBillingRef, BillingReference, r.BillingReference), r.PONumber = IF(UpdatePONum, PONumber, r.PONumber),
        r.ChangeCounter = r.ChangeCounter + 1, r.AuditName = AuditName
    WHERE r.ID = ReservationId AND r.WebUserID = WebUserId AND r.ChangeCounter = ChangeCounter;
    SET UpdateSuccessful = ROW_COUNT() > 0;
    IF UpdateSuccessful = 1 THEN
        UPDATE tblBooking b SET b.EventName = EventName, b.EventTypeID = EventTypeId, b.AuditName = AuditName WHERE b.ReservationID = ReservationId;
        IF IFNULL(CommentId, -1) > 0 THEN
            UPDATE tblNote n SET n.Notes = Comment, n.AuditName = AuditName WHERE n.ID = CommentId AND n.ParentID = ReservationId AND n.ParentTypeID = -42;
        ELSEIF IFNULL(CommentTypeId, 0) > 0 AND IFNULL(Comment, '') <> '' THEN
            INSERT INTO tblNote (ParentID, ParentTypeID, NoteTypeID, Notes, AuditName) VALUES (ReservationId, -42, CommentTypeId, Comment, AuditName);
        END IF;
    END IF;
END//

-- A condition as TINYINT(1), the column type the pages read as a bool.
CREATE OR REPLACE FUNCTION changereservation_Bool(Value INT) RETURNS TINYINT(1) DETERMINISTIC
    RETURN IFNULL(Value, 0) <> 0//

-- The reservation's bookings for its summary and edit pages (the columns Booking.Load and the edit page read; the room
-- request page reads CanEditBooking as a bool). LookupRules and SelectionType are given by one caller and change nothing here.
CREATE OR REPLACE PROCEDURE webapp_ReservationSummary_GetBookings(ReservationId INT, WebUserId INT, LookupRules TINYINT(1), SelectionType INT)
BEGIN
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.RoomID AS RoomId, m.BuildingID AS BuildingId, b.EventName, b.TimeBookingStart, b.TimeBookingEnd,
        b.TimeEventStart, b.TimeEventEnd, b.GMTStartTime, b.GMTEndTime, IFNULL(z.Abbreviation, '') AS TimeZoneAbbreviation, m.RoomCode,
        COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description) AS RoomDescription, 1 AS CanViewRoom, b.SetupCount, b.VideoConference, b.IsHost,
        b.StatusID AS StatusId, s.StatusTypeID AS StatusTypeId, r.ItemID AS ItemId, changereservation_Bool(r.WebUserID = WebUserId AND s.StatusTypeID <> -12) AS CanEditBooking,
        0 AS PromptForBillingReference
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE b.ReservationID = ReservationId ORDER BY b.TimeEventStart;
END//

-- A group's active contacts (the phone labels from the settings) and its billing reference and PO number.
CREATE OR REPLACE PROCEDURE vems_Common_GetContactsForGroup(GroupId INT, ProcessTemplateId INT)
BEGIN
    SELECT c.ID AS ContactId, c.Contact, c.Phone, (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'DefaultPhone1Label') AS PhoneLabel, c.Fax,
        (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'DefaultPhone2Label') AS FaxLabel, c.EmailAddress, c.IsDefault, c.Active
    FROM tblContact c WHERE c.GroupID = GroupId AND c.Active = 1 ORDER BY c.Contact;
    SELECT g.BillingReference, g.PONumber FROM tblGroup g WHERE g.ID = GroupId;
END//

-- The custom-field questions of a parent type shown on the web (a reservation's: those of its web template), their
-- list items and the parent's answers.
CREATE OR REPLACE PROCEDURE vems_UdfEditor_LoadData(ParentId INT, ParentTypeId INT)
BEGIN
    CREATE OR REPLACE TEMPORARY TABLE tmpUdfEditor (ID INT);
    INSERT INTO tmpUdfEditor
    SELECT d.ID FROM tblUDFDefinition d
    WHERE d.ParentTypeID = ParentTypeId AND d.DisplayOnWeb = 1
        AND (ParentTypeId <> -42 OR EXISTS (SELECT 1 FROM tblReservation r JOIN tblWebTemplateUDF u ON u.TemplateID = r.WebTemplateID WHERE r.ID = ParentId AND u.UDFTypeID = d.ID));
    SELECT d.ID AS Id, d.Description, d.Prompt, d.FieldType, d.DefaultValue, d.Required, d.Multiline, d.AllowMultiSelect, d.Sequence, IFNULL(d.CategoryID, 0) AS CategoryId,
        d.ParentTypeID AS ParentTypeId, IFNULL(d.ParentUDFTypeID, 0) AS ParentUDFTypeID, IFNULL(d.ParentUDFItemID, 0) AS ParentUDFItemID
    FROM tblUDFDefinition d JOIN tmpUdfEditor t ON t.ID = d.ID ORDER BY d.Sequence, d.Prompt;
    SELECT i.UDFTypeID AS UdfTypeId, i.ID, i.ItemDescription FROM tblUDFItem i JOIN tmpUdfEditor t ON t.ID = i.UDFTypeID ORDER BY i.Sequence, i.ItemDescription;
    SELECT a.UDFTypeID, a.FieldValue FROM tblUDFAnswer a JOIN tmpUdfEditor t ON t.ID = a.UDFTypeID WHERE a.ParentID = ParentId AND a.ParentTypeID = ParentTypeId;
    DROP TEMPORARY TABLE tmpUdfEditor;
END//

-- Stores the parent's answers given as <udfs><udf udfId="…" answer="…"/></udfs>; an empty answer removes it.
CREATE OR REPLACE PROCEDURE vems_UdfEditor_Save(ParentId INT, ParentTypeId INT, udfXml TEXT, AuditName VARCHAR(50))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(udfXml, 'count(//udf)'), 0);
    DECLARE answer TEXT;
    WHILE i <= n DO
        SET answer = REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(udfXml, '//udf[$i]/@answer'), '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
        IF answer = '' THEN
            DELETE FROM tblUDFAnswer WHERE tblUDFAnswer.ParentID = ParentId AND tblUDFAnswer.ParentTypeID = ParentTypeId AND tblUDFAnswer.UDFTypeID = ExtractValue(udfXml, '//udf[$i]/@udfId');
        ELSE
            INSERT INTO tblUDFAnswer (ParentID, ParentTypeID, UDFTypeID, FieldValue) VALUES (ParentId, ParentTypeId, ExtractValue(udfXml, '//udf[$i]/@udfId'), answer)
            ON DUPLICATE KEY UPDATE FieldValue = VALUES(FieldValue);
        END IF;
        SET i = i + 1;
    END WHILE;
END//

-- Whether a billing reference (a PO number) is an active one of the booking's group or of no group (RecordExists).
CREATE OR REPLACE PROCEDURE vems_AddServices_BillingReferenceValid(BillingReference VARCHAR(100), BookingID INT)
BEGIN
    SELECT EXISTS (SELECT 1 FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblBillingReference f ON f.BillingReference = BillingReference
        WHERE b.ID = BookingID AND f.Active = 1 AND (f.GroupID IS NULL OR f.GroupID = r.GroupID)) AS RecordExists;
END//

CREATE OR REPLACE PROCEDURE vems_AddServices_PONumberValid(PONumber VARCHAR(100), BookingID INT)
BEGIN
    SELECT EXISTS (SELECT 1 FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblPONumber p ON p.PONumber = PONumber
        WHERE b.ID = BookingID AND p.Active = 1 AND (p.GroupID IS NULL OR p.GroupID = r.GroupID)) AS RecordExists;
END//

-- The booking tools: the reservation's event name (no row when the web user is not its owner), its bookings not
-- cancelled (as BookingToolsBooking reads them) and the time zones.
CREATE OR REPLACE PROCEDURE webapp_EditBookings_LoadData(ReservationId INT, WebUserId INT)
BEGIN
    SELECT r.EventName FROM tblReservation r WHERE r.ID = ReservationId AND r.WebUserID = WebUserId;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.RoomID AS RoomId, b.EventName, b.TimeEventStart AS EventStart, b.TimeEventEnd AS EventEnd,
        b.TimeBookingStart, b.TimeBookingEnd, CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location,
        u.Description AS Building, m.Description AS Room, s.Description AS Status, b.StatusID AS StatusId, z.Abbreviation AS TimeZone
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE b.ReservationID = ReservationId AND r.WebUserID = WebUserId AND s.StatusTypeID <> -12 ORDER BY b.TimeEventStart;
    SELECT z.TimeZoneID, z.TimeZone, z.Abbreviation AS TimeZoneAbbreviation, z.MinuteBias FROM zstblTimeZone z ORDER BY z.MinuteBias, z.TimeZone;
END//

-- Moves the bookings of BookingXml (<bookings><booking id="…"/></bookings>) of the reservation: the date
-- (ChangeDateMode 1 NumberOfDays earlier, 2 later, 3 to SpecificDate) and the time (ChangeTimeMode 1 the booking
-- NumberOfMinutes earlier, 2 later, 3 its end earlier, 4 its end later, 5 to the times of day of TimeEventStart and
-- TimeEventEnd in TimeZoneID); setup and teardown move along. A booking whose new time is not valid or meets another
-- booking of its room keeps its time. Gives the bookings with what happened (Results, Changed).
CREATE OR REPLACE PROCEDURE webapp_EditBookings_Save(ReservationId INT, BookingXml TEXT, ChangeDateMode INT, ChangeTimeMode INT, NumberOfDays INT,
    SpecificDate DATETIME, NumberOfMinutes INT, TimeEventStart DATETIME, TimeEventEnd DATETIME, TimeZoneID INT, `User` VARCHAR(50))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(BookingXml, 'count(//booking)'), 0);
    DECLARE id, days, roomId, bias INT;
    DECLARE oldStart, oldEnd, newStart, newEnd, gmtStart, gmtEnd, newDay DATETIME;
    CREATE OR REPLACE TEMPORARY TABLE tmpEditBookings (BookingId INT, Results VARCHAR(255), Changed TINYINT(1));
    WHILE i <= n DO
        SET id = ExtractValue(BookingXml, '//booking[$i]/@id');
        SET oldStart = NULL;
        SELECT b.TimeEventStart, b.TimeEventEnd, b.RoomID, IFNULL(z.MinuteBias, 0) INTO oldStart, oldEnd, roomId, bias
        FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
            LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
        WHERE b.ID = id AND b.ReservationID = ReservationId AND s.StatusTypeID <> -12;
        IF oldStart IS NOT NULL THEN
            SET days = CASE ChangeDateMode WHEN 1 THEN -NumberOfDays WHEN 2 THEN NumberOfDays WHEN 3 THEN DATEDIFF(SpecificDate, oldStart) ELSE 0 END;
            SET newStart = oldStart + INTERVAL days DAY, newEnd = oldEnd + INTERVAL days DAY;
            CASE ChangeTimeMode
                WHEN 1 THEN SET newStart = newStart - INTERVAL NumberOfMinutes MINUTE, newEnd = newEnd - INTERVAL NumberOfMinutes MINUTE;
                WHEN 2 THEN SET newStart = newStart + INTERVAL NumberOfMinutes MINUTE, newEnd = newEnd + INTERVAL NumberOfMinutes MINUTE;
                WHEN 3 THEN SET newEnd = newEnd - INTERVAL NumberOfMinutes MINUTE;
                WHEN 4 THEN SET newEnd = newEnd + INTERVAL NumberOfMinutes MINUTE;
                WHEN 5 THEN
                    SET newDay = DATE(newStart) + INTERVAL (bias - IFNULL((SELECT z.MinuteBias FROM zstblTimeZone z WHERE z.TimeZoneID = TimeZoneID), bias)) MINUTE;
                    SET newStart = newDay + INTERVAL TIME_TO_SEC(TIME(TimeEventStart)) SECOND, newEnd = newDay + INTERVAL TIME_TO_SEC(TIME(TimeEventEnd)) SECOND;
                ELSE BEGIN END;
            END CASE;
            SELECT b.GMTStartTime + INTERVAL TIMESTAMPDIFF(MINUTE, oldStart, newStart) MINUTE, b.GMTEndTime + INTERVAL TIMESTAMPDIFF(MINUTE, oldEnd, newEnd) MINUTE
            INTO gmtStart, gmtEnd FROM tblBooking b WHERE b.ID = id;
            IF newEnd <= newStart THEN
                INSERT INTO tmpEditBookings VALUES (id, 'The new time is not valid', 0);
            ELSEIF EXISTS (SELECT 1 FROM tblBooking o JOIN tblStatus s ON s.ID = o.StatusID
                    WHERE o.RoomID = roomId AND o.ID <> id AND s.StatusTypeID <> -12 AND o.GMTStartTime < gmtEnd AND o.GMTEndTime > gmtStart) THEN
                INSERT INTO tmpEditBookings VALUES (id, 'The room is booked at the new time', 0);
            ELSE
                UPDATE tblBooking b SET b.TimeBookingStart = b.TimeBookingStart + INTERVAL TIMESTAMPDIFF(MINUTE, oldStart, newStart) MINUTE,
                    b.TimeBookingEnd = b.TimeBookingEnd + INTERVAL TIMESTAMPDIFF(MINUTE, oldEnd, newEnd) MINUTE, b.TimeEventStart = newStart, b.TimeEventEnd = newEnd,
                    b.GMTStartTime = gmtStart, b.GMTEndTime = gmtEnd, b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = `User`
                WHERE b.ID = id;
                INSERT INTO tmpEditBookings VALUES (id, 'Changed', 1);
            END IF;
        END IF;
        SET i = i + 1;
    END WHILE;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.RoomID AS RoomId, b.EventName, b.TimeEventStart AS EventStart, b.TimeEventEnd AS EventEnd,
        b.TimeBookingStart, b.TimeBookingEnd, CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location,
        u.Description AS Building, m.Description AS Room, s.Description AS Status, b.StatusID AS StatusId, z.Abbreviation AS TimeZone, t.Results, t.Changed
    FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
        LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tmpEditBookings t ON t.BookingId = b.ID
    WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12 ORDER BY b.TimeEventStart;
    DROP TEMPORARY TABLE tmpEditBookings;
END//

-- The bookings of a reservation as the summary's actions give them back.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_Bookings(ReservationId INT)
BEGIN
    SELECT b.ID AS Id, b.TimeEventStart, b.TimeEventEnd, b.GMTStartTime, b.GMTEndTime, b.StatusID AS StatusId, s.StatusTypeID AS StatusTypeId, s.Description AS Status,
        b.IsHost, b.TempRoomDescription, b.SetupTypeID AS SetupTypeId, b.SetupCount
    FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID WHERE b.ReservationID = ReservationId ORDER BY b.TimeEventStart;
END//

-- Cancels the owner's booking not cancelled yet, into the template's cancel status (else the first cancelled one),
-- with the reason and notes (Cancelled: 1 when it was).
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_CancelOne(ReservationId INT, BookingId INT, WebUserId INT, CancelReason INT, CancelNotes TEXT,
    AuditName VARCHAR(50), OUT Cancelled INT)
BEGIN
    UPDATE tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID LEFT JOIN tblWebTemplate t ON t.TemplateID = r.WebTemplateID
    SET b.StatusID = COALESCE(t.CancelStatusID, (SELECT MIN(c.ID) FROM tblStatus c WHERE c.StatusTypeID = -12)), b.CancelReasonID = NULLIF(CancelReason, -1),
        b.CancelNotes = CancelNotes, b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = AuditName
    WHERE b.ID = BookingId AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId AND s.StatusTypeID <> -12;
    SET Cancelled = ROW_COUNT() > 0;
END//

-- Cancels the bookings given (<bookings><booking id="…"/></bookings>) as above; gives the reservation's bookings.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_CancelBooking(ReservationId INT, AuditName VARCHAR(50), BookingsXml TEXT, LookupRules TINYINT(1),
    SelectionType INT, WebUserId INT, CancelReason INT, CancelNotes TEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(BookingsXml, 'count(//booking)'), 0);
    DECLARE done INT;
    WHILE i <= n DO
        CALL vems_ReservationSummary_CancelOne(ReservationId, ExtractValue(BookingsXml, '//booking[$i]/@id'), WebUserId, CancelReason, CancelNotes, AuditName, done);
        SET i = i + 1;
    END WHILE;
    CALL vems_ReservationSummary_Bookings(ReservationId);
END//

-- Cancels one occurrence (the booking BookingId) as above; gives Success (1 when it was cancelled) and the bookings.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_CancelOccurence(ReservationId INT, AuditName VARCHAR(50), BookingId INT, LookupRules TINYINT(1),
    SelectionType INT, WebUserId INT, CancelReason INT, CancelNotes TEXT)
BEGIN
    DECLARE success INT;
    CALL vems_ReservationSummary_CancelOne(ReservationId, BookingId, WebUserId, CancelReason, CancelNotes, AuditName, success);
    SELECT success AS Success;
    CALL vems_ReservationSummary_Bookings(ReservationId);
END//

-- Ends the owner's booking now when it is under way (not a video conference one, its event ending with the booking);
-- gives the bookings.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_EndNow(BookingId INT, ReservationId INT, SelectionType INT, AuditName VARCHAR(50), WebUserId INT)
BEGIN
    DECLARE nowGmt DATETIME DEFAULT UTC_TIMESTAMP() - INTERVAL SECOND(UTC_TIMESTAMP()) SECOND;
    UPDATE tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
    SET b.TimeEventEnd = nowGmt + INTERVAL TIMESTAMPDIFF(MINUTE, b.GMTStartTime, b.TimeBookingStart) MINUTE,
        b.TimeBookingEnd = nowGmt + INTERVAL TIMESTAMPDIFF(MINUTE, b.GMTStartTime, b.TimeBookingStart) MINUTE,
        b.GMTEndTime = nowGmt, b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = AuditName
    WHERE b.ID = BookingId AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId AND s.StatusTypeID <> -12 AND b.VideoConference = 0
        AND b.TimeEventEnd = b.TimeBookingEnd AND b.GMTStartTime <= nowGmt AND b.GMTEndTime > nowGmt;
    CALL vems_ReservationSummary_Bookings(ReservationId);
END//

-- Names the owner's booking's location (TempRoomDescription); gives the bookings.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_UpdateODLocation(BookingId INT, ReservationId INT, SelectionType INT, AuditName VARCHAR(50), WebUserId INT,
    TempRoomDescription VARCHAR(255))
BEGIN
    UPDATE tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID
    SET b.TempRoomDescription = TempRoomDescription, b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = AuditName
    WHERE b.ID = BookingId AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId;
    CALL vems_ReservationSummary_Bookings(ReservationId);
END//

-- Makes the owner's video conference booking NewHostId the host of its occurrence (the bookings starting with it);
-- gives the bookings.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_ChangeHost(ReservationId INT, NewHostId INT, SelectionType INT, AuditName VARCHAR(50), WebUserId INT)
BEGIN
    UPDATE tblBooking b JOIN tblBooking h ON h.ReservationID = b.ReservationID AND h.GMTStartTime = b.GMTStartTime JOIN tblReservation r ON r.ID = b.ReservationID
    SET b.IsHost = b.ID = NewHostId, b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = AuditName
    WHERE h.ID = NewHostId AND h.VideoConference = 1 AND b.VideoConference = 1 AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId;
    CALL vems_ReservationSummary_Bookings(ReservationId);
END//

-- The video conference bookings of the booking's occurrence that can become its host (Id, Location) and its host.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_GetLocationsForHostChange(BookingId INT, ReservationId INT, WebUserId INT)
BEGIN
    SELECT b.ID AS Id, CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location, b.IsHost
    FROM tblBooking b JOIN tblBooking o ON o.ReservationID = b.ReservationID AND o.GMTStartTime = b.GMTStartTime JOIN tblReservation r ON r.ID = b.ReservationID
        JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
    WHERE o.ID = BookingId AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId AND b.VideoConference = 1 AND b.IsHost = 0 AND s.StatusTypeID <> -12
    ORDER BY Location;
    SELECT b.ID AS Id, CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location
    FROM tblBooking b JOIN tblBooking o ON o.ReservationID = b.ReservationID AND o.GMTStartTime = b.GMTStartTime JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID
    WHERE o.ID = BookingId AND b.IsHost = 1;
END//

-- The setups of the booking's room (Id, Description, MinCapacity, Capacity) and the booking's setup.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_GetSetupsForBooking(BookingId INT)
BEGIN
    SELECT p.ID AS Id, p.Description, t.MinCapacity, t.Capacity
    FROM tblBooking b JOIN tblRoomSetup t ON t.RoomID = b.RoomID JOIN tblSetupType p ON p.ID = t.SetupTypeID WHERE b.ID = BookingId ORDER BY p.Description;
    SELECT b.ID AS Id, IFNULL(b.SetupTypeID, 0) AS SetupTypeId, b.SetupCount FROM tblBooking b WHERE b.ID = BookingId;
END//

-- Sets the owner's booking's setup type (kept when 0) and count; gives the bookings.
CREATE OR REPLACE PROCEDURE vems_ReservationSummary_UpdateSetup(BookingId INT, SetupTypeId INT, SetupCount INT, AuditName VARCHAR(50), SelectionType INT,
    ReservationId INT, WebUserId INT)
BEGIN
    UPDATE tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID
    SET b.SetupTypeID = IF(IFNULL(SetupTypeId, 0) > 0, SetupTypeId, b.SetupTypeID), b.SetupCount = SetupCount, b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = AuditName
    WHERE b.ID = BookingId AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId;
    CALL vems_ReservationSummary_Bookings(ReservationId);
END//

-- The confirmation of a reservation as DetailsBuilder writes it: its messages (none stored), the reservation, the
-- department (none), its bookings, the reservation fields shown with their labels, the longest room name, the title
-- (none: the page's own) and the recipients it may go to with the sender (no rows when the web user is neither its
-- owner nor a delegate of the owner).
CREATE OR REPLACE PROCEDURE vems_ViewReservationSummary_LoadData(ReservationId INT, WebTemplateId INT, WebTemplateFormat INT, WebUserId INT)
BEGIN
    DECLARE canSee TINYINT(1) DEFAULT EXISTS (SELECT 1 FROM tblReservation r WHERE r.ID = ReservationId
        AND (r.WebUserID = WebUserId OR EXISTS (SELECT 1 FROM sWebDelegate d WHERE d.WebUserID = r.WebUserID AND d.DelegateWebUserID = WebUserId)));
    SELECT CAST(NULL AS CHAR(10)) AS Symbol, CAST(NULL AS CHAR(255)) AS MessageHTML FROM DUAL WHERE FALSE;
    SELECT r.ID AS ReservationId, r.EventName, e.Description AS EventType, g.GroupName, COALESCE(c.Contact, r.TempContact) AS ContactName,
        r.Phone, r.EmailAddress, g.EmailAddress AS GroupEmailAddress, COALESCE(a.Contact, r.AltTempContact) AS AltContactName, r.AltEmailAddress,
        r.BillingReference, r.PONumber
    FROM tblReservation r LEFT JOIN tblEventType e ON e.ID = r.EventTypeID LEFT JOIN tblGroup g ON g.ID = r.GroupID
        LEFT JOIN tblContact c ON c.ID = r.ContactID LEFT JOIN tblContact a ON a.ID = r.AltContactID
    WHERE r.ID = ReservationId AND canSee;
    SELECT CAST(NULL AS CHAR(255)) AS Department FROM DUAL WHERE FALSE;
    SELECT DATE(b.TimeEventStart) AS `Date`, b.TimeEventStart, b.TimeEventEnd, CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location,
        s.Description AS Status, CAST(NULL AS DECIMAL(12,2)) AS Price
    FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
    WHERE b.ReservationID = ReservationId AND canSee ORDER BY b.TimeEventStart;
    SELECT f.FieldName, f.Label FROM (
        SELECT 1 AS Seq, 'EventName' AS FieldName, CONCAT((SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'VEMS_EventTitleSingular'), ' Name') AS Label
        UNION ALL SELECT 2, 'EventType', CONCAT((SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'VEMS_EventTitleSingular'), ' Type')
        UNION ALL SELECT 3, 'GroupName', (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'GroupTitleSingular')
        UNION ALL SELECT 4, 'ContactName', (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'FirstContactTitle')
        UNION ALL SELECT 5, 'Phone', (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'DefaultPhone1Label')
        UNION ALL SELECT 6, 'AltContactName', (SELECT g.Text FROM tblRegistry g WHERE g.KeyValue = 'SecondContactTitle')) f ORDER BY f.Seq;
    SELECT IFNULL(MAX(CHAR_LENGTH(m.Description)), 0) AS MaxRoomLength FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID WHERE b.ReservationID = ReservationId;
    SELECT CAST(NULL AS CHAR(255)) AS ConfirmationTitle FROM DUAL WHERE FALSE;
    SELECT g.EmailAddress AS GroupEmail, g.GroupName, COALESCE(NULLIF(r.EmailAddress, ''), c.EmailAddress) AS ContactEmail, COALESCE(c.Contact, r.TempContact) AS PrimaryContact,
        COALESCE(NULLIF(r.AltEmailAddress, ''), a.EmailAddress) AS AltContactEmail, COALESCE(a.Contact, r.AltTempContact) AS AltContact,
        (SELECT x.Text FROM tblRegistry x WHERE x.KeyValue = 'VEMS_EmailSender') AS NameOfSender, (SELECT x.Text FROM tblRegistry x WHERE x.KeyValue = 'VEMS_EmailSenderAddress') AS EmailOfSender
    FROM tblReservation r LEFT JOIN tblGroup g ON g.ID = r.GroupID LEFT JOIN tblContact c ON c.ID = r.ContactID LEFT JOIN tblContact a ON a.ID = r.AltContactID
    WHERE r.ID = ReservationId AND canSee;
END//

DELIMITER ;
