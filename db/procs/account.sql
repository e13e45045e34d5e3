-- Procedures called by SecurityDatabase (021) for the account page (AccountManagement.aspx and its ServerApi
-- methods): the account, its delegates, personalization and favourite rooms; the two-factor key (TwoFactor.aspx).
-- The favourite-rooms search's locations come from webapp_Common_GetLocationsForFilter (myreservations.sql).
-- Web user questions have ParentTypeID -62; a process template's rooms are those of tblRoomWebTemplate.
DELIMITER //

-- The account page: the user's row, the users the user delegates to, the time zones (the server's as default),
-- the web user questions (S:UDFQ) with their list items, and the billing references of the user's groups. The
-- numbers the page reads with GetInt come as 0 (or the default time zone) where they are NULL.
CREATE OR REPLACE PROCEDURE vems_AccountManagement_LoadData(IN WebUserId INT)
BEGIN
    DECLARE vDefault INT;
    SELECT r.Number INTO vDefault FROM tblRegistry r WHERE r.KeyValue = 'ServerTimeZone';
    SELECT w.EmailAddress, w.UserName, IFNULL(w.GroupID, 0) AS GroupId, w.ChangeCounter, w.Fax, w.EmailOptOut, w.Phone, w.Note, IFNULL(w.TimeZoneID, vDefault) AS TimeZoneId,
        w.WebUserID AS WebUserDatabaseId
    FROM sWebUser w WHERE w.WebUserID = WebUserId AND WebUserId > 0;
    SELECT w.WebUserID AS WebUserId, w.UserName, w.EmailAddress, w.Phone
    FROM sWebDelegate d JOIN sWebUser w ON w.WebUserID = d.DelegateWebUserID WHERE d.WebUserID = WebUserId ORDER BY w.UserName;
    SELECT z.TimeZoneID, z.TimeZone, IFNULL(z.Abbreviation, '') AS TimeZoneAbbreviation, z.MinuteBias, vDefault AS DefaultTimeZoneId
    FROM zstblTimeZone z WHERE z.TimeZoneID > 0 ORDER BY z.TimeZone;
    SELECT u.ID AS Id, u.Prompt, u.FieldType, u.DefaultValue, u.Required, u.Multiline, u.AllowMultiSelect, u.Sequence, IFNULL(u.CategoryID, 0) AS CategoryId,
        u.ParentTypeID AS ParentTypeId, IFNULL(u.ParentUDFTypeID, 0) AS ParentUDFTypeID, IFNULL(u.ParentUDFItemID, 0) AS ParentUDFItemID
    FROM tblUDFDefinition u WHERE u.ParentTypeID = -62 AND u.DisplayOnWeb = 1 ORDER BY u.Sequence;
    SELECT i.UDFTypeID, i.ID, i.ItemDescription FROM tblUDFItem i JOIN tblUDFDefinition u ON u.ID = i.UDFTypeID
    WHERE u.ParentTypeID = -62 ORDER BY i.Sequence;
    SELECT b.GroupID AS GroupId, b.BillingReference, b.Description FROM sWebUserGroup g JOIN tblBillingReference b ON b.GroupID = g.GroupID AND b.Active = 1
    WHERE g.WebUserID = WebUserId;
END//

-- Saves the account page. WebUserId > 0 updates that user when ChangeCounter is still the stored one, else the
-- user is new: security state and security template from settings VEMS_User_SecurityStatus and
-- VEMS_User_WebTemplate, not validated. A NULL password keeps the stored one. The answers come as
-- <udfs><udf udfId=".." answer=".."/>..</udfs>. WebUserId comes back as the user's id, -1 when another user has
-- the e-mail address, -2 when someone saved the user in between.
CREATE OR REPLACE PROCEDURE webapp_AccountManagement_SavePage(INOUT WebUserId INT, IN emailAddress VARCHAR(255), IN displayName VARCHAR(100),
    IN phone VARCHAR(50), IN fax VARCHAR(50), IN TimezoneId INT, IN password VARCHAR(255), IN notes TEXT, IN udfXml MEDIUMTEXT,
    IN auditName VARCHAR(50), IN ChangeCounter INT, IN EmailOptOut TINYINT(1))
save: BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(udfXml, 'count(/udfs/udf)'), 0);
    IF EXISTS (SELECT 1 FROM sWebUser w WHERE w.EmailAddress = emailAddress AND w.WebUserID > 0 AND w.WebUserID <> IFNULL(WebUserId, 0) AND w.ToBeDeleted = 0) THEN
        SET WebUserId = -1;
        LEAVE save;
    END IF;
    IF WebUserId > 0 THEN
        UPDATE sWebUser w SET w.EmailAddress = emailAddress, w.UserName = displayName, w.Phone = phone, w.Fax = fax, w.TimeZoneID = TimezoneId,
            w.Password = IFNULL(password, w.Password), w.Note = notes, w.EmailOptOut = IFNULL(EmailOptOut, 0), w.AuditName = auditName,
            w.ChangeCounter = w.ChangeCounter + 1
        WHERE w.WebUserID = WebUserId AND w.ChangeCounter = ChangeCounter;
        IF ROW_COUNT() = 0 THEN
            SET WebUserId = -2;
            LEAVE save;
        END IF;
    ELSE
        INSERT INTO sWebUser (UserName, EmailAddress, Password, Phone, Fax, Note, SecurityStatus, Validated, TemplateID, TimeZoneID, EmailOptOut, AuditName, DateAdded)
        VALUES (displayName, emailAddress, password, phone, fax, notes,
            IFNULL((SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'VEMS_User_SecurityStatus'), 1), 0,
            (SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'VEMS_User_WebTemplate'), TimezoneId, IFNULL(EmailOptOut, 0), auditName, NOW());
        SET WebUserId = LAST_INSERT_ID();
    END IF;
    WHILE i <= n DO
        INSERT INTO tblUDFAnswer (ParentID, ParentTypeID, UDFTypeID, FieldValue)
        VALUES (WebUserId, -62, ExtractValue(udfXml, '/udfs/udf[$i]/@udfId'),
            REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(udfXml, '/udfs/udf[$i]/@answer'), '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&'))
        ON DUPLICATE KEY UPDATE FieldValue = VALUES(FieldValue);
        SET i = i + 1;
    END WHILE;
END//

-- Active web users, other than the user and the user's delegates, whose name or e-mail address contains SearchFor.
CREATE OR REPLACE PROCEDURE webapp_AccountManagement_SearchForDelegates(IN WebUserId INT, IN SearchFor VARCHAR(255))
BEGIN
    SELECT w.WebUserID AS WebUserId, w.UserName, w.EmailAddress, w.Phone FROM sWebUser w
    WHERE w.WebUserID > 0 AND w.WebUserID <> WebUserId AND w.ToBeDeleted = 0 AND w.SecurityStatus = 0
        AND (w.UserName LIKE CONCAT('%', SearchFor, '%') OR w.EmailAddress LIKE CONCAT('%', SearchFor, '%'))
        AND NOT EXISTS (SELECT 1 FROM sWebDelegate d WHERE d.WebUserID = WebUserId AND d.DelegateWebUserID = w.WebUserID)
    ORDER BY w.UserName;
END//

-- actionToTake 'Remove' takes DelegateId off the user's delegates; any other adds it.
CREATE OR REPLACE PROCEDURE vems_AccountManagement_AddRemoveDelegate(IN WebUserId INT, IN DelegateId INT, IN actionToTake VARCHAR(20))
BEGIN
    IF actionToTake = 'Remove' THEN
        DELETE FROM sWebDelegate WHERE sWebDelegate.WebUserID = WebUserId AND sWebDelegate.DelegateWebUserID = DelegateId;
    ELSE
        INSERT IGNORE INTO sWebDelegate (WebUserID, DelegateWebUserID) VALUES (WebUserId, DelegateId);
    END IF;
END//

-- Favourite rooms: the templates of TemplateXml (<webTemplates><webTemplate id=".."/>..</webTemplates>) that allow
-- personalization, the user's views, the rooms in them, and the buildings, floors and room types of the
-- templates' rooms.
CREATE OR REPLACE PROCEDURE webapp_Security_UserPersonalizationLoadData(IN TemplateXml MEDIUMTEXT, IN TemplateId INT, IN WebUserId INT)
BEGIN
    DECLARE vIds TEXT DEFAULT REPLACE(ExtractValue(TemplateXml, '//webTemplate/@id'), ' ', ',');
    SELECT t.TemplateID AS Id, t.MenuText AS Description FROM tblWebTemplate t WHERE FIND_IN_SET(t.TemplateID, vIds) AND t.AllowPersonalization = 1;
    SELECT v.ID AS Id, v.Description FROM sWebUserView v WHERE v.WebUserID = WebUserId ORDER BY v.ID;
    SELECT vr.ViewID AS ViewId, r.ID AS Id, r.RoomCode AS Code, r.Description, r.BuildingID AS BuildingId
    FROM sWebUserView v JOIN sWebUserViewRoom vr ON vr.ViewID = v.ID JOIN tblRoom r ON r.ID = vr.RoomID WHERE v.WebUserID = WebUserId ORDER BY r.Description;
    SELECT DISTINCT b.ID AS Id, b.Description FROM tblBuilding b JOIN tblRoom r ON r.BuildingID = b.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID
    WHERE FIND_IN_SET(rt.TemplateID, vIds) ORDER BY b.Description;
    SELECT DISTINCT f.ID AS Id, f.Description FROM tblFloor f JOIN tblRoom r ON r.FloorID = f.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID
    WHERE FIND_IN_SET(rt.TemplateID, vIds) ORDER BY f.Description;
    SELECT DISTINCT y.ID AS Id, y.Description FROM tblRoomType y JOIN tblRoom r ON r.RoomTypeID = y.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID
    WHERE FIND_IN_SET(rt.TemplateID, vIds) ORDER BY y.Description;
END//

-- A process template's defaults and the user's options for it (key/value rows), with the lists they are chosen from:
-- the template's buildings (with their time zones), time zones, floors, room types, setup types, event types, areas.
CREATE OR REPLACE PROCEDURE vems_UserPersonalization_GetDataForTemplate(IN ProcessTemplateId INT, IN WebUserId INT, IN Culture VARCHAR(20))
BEGIN
    SELECT t.TemplateID AS Id, t.MenuText, t.BuildingID AS Location, t.TimeZoneID AS Timezone, t.EventTypeID AS EventType, t.EventName,
        t.DefaultSetupTypeID AS SetupType
    FROM tblWebTemplate t WHERE t.TemplateID = ProcessTemplateId;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = ProcessTemplateId;
    SELECT o.OptionName, o.OptionValue FROM sWebUserOption o WHERE o.WebUserID = WebUserId AND o.TemplateID = ProcessTemplateId;
    SELECT DISTINCT b.ID AS BuildingId, b.Description AS BuildingDescription, b.TimeZoneID AS TimeZoneId
    FROM tblBuilding b JOIN tblRoom r ON r.BuildingID = b.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID AND rt.TemplateID = ProcessTemplateId
    ORDER BY b.Description;
    SELECT z.TimeZoneID AS TimeZoneId, z.TimeZone FROM zstblTimeZone z WHERE z.TimeZoneID > 0 ORDER BY z.TimeZone;
    SELECT DISTINCT f.ID AS FloorId, f.Description AS FloorName
    FROM tblFloor f JOIN tblRoom r ON r.FloorID = f.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID AND rt.TemplateID = ProcessTemplateId ORDER BY f.Description;
    SELECT DISTINCT y.ID AS RoomTypeId, y.Description AS RoomType
    FROM tblRoomType y JOIN tblRoom r ON r.RoomTypeID = y.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID AND rt.TemplateID = ProcessTemplateId ORDER BY y.Description;
    SELECT DISTINCT s.ID AS SetupTypeId, s.Description AS SetupName
    FROM tblSetupType s JOIN tblRoomSetup rs ON rs.SetupTypeID = s.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = rs.RoomID AND rt.TemplateID = ProcessTemplateId
    ORDER BY s.Description;
    SELECT e.ID AS EventTypeId, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 ORDER BY e.Description;
    SELECT DISTINCT a.ID AS AreaId, a.Description
    FROM tblArea a JOIN tblBuilding b ON b.AreaID = a.ID JOIN tblRoom r ON r.BuildingID = b.ID JOIN tblRoomWebTemplate rt ON rt.RoomID = r.ID AND rt.TemplateID = ProcessTemplateId
    ORDER BY a.Description;
END//

-- Rooms of a building (floor and room type -1 for any) that are not yet in the view (ViewId, or ForViewId).
CREATE OR REPLACE PROCEDURE webapp_UserPersonalization_GetRoomsForFilter(IN ViewId INT, IN ForViewId INT, IN WebUserId INT, IN BuildingId INT,
    IN roomTypeId INT, IN floorId INT, IN Culture VARCHAR(20))
BEGIN
    SELECT r.ID AS Id, r.RoomCode AS Code, r.Description, r.BuildingID AS BuildingId FROM tblRoom r
    WHERE r.BuildingID = BuildingId AND (IFNULL(floorId, -1) = -1 OR r.FloorID = floorId) AND (IFNULL(roomTypeId, -1) = -1 OR r.RoomTypeID = roomTypeId)
        AND NOT EXISTS (SELECT 1 FROM sWebUserViewRoom vr WHERE vr.ViewID = IFNULL(ViewId, ForViewId) AND vr.RoomID = r.ID)
    ORDER BY r.Description;
END//

-- Names the user's view ViewId, or makes a new view when ViewId is 0 or less; gives the view's id.
CREATE OR REPLACE PROCEDURE vems_UserPersonalization_SaveViewDescription(IN ViewId INT, IN Description VARCHAR(255), IN WebUserId INT, IN auditName VARCHAR(50))
BEGIN
    DECLARE vId INT DEFAULT ViewId;
    IF vId > 0 THEN
        UPDATE sWebUserView v SET v.Description = Description, v.AuditName = auditName WHERE v.ID = vId AND v.WebUserID = WebUserId;
    ELSE
        INSERT INTO sWebUserView (WebUserID, Description, AuditName) VALUES (WebUserId, Description, auditName);
        SET vId = LAST_INSERT_ID();
    END IF;
    SELECT vId AS ViewId;
END//

-- Adding or removing a room of the user's view ViewId gives the rooms then in the view.
CREATE OR REPLACE PROCEDURE vems_UserPersonalization_AddRoomToView(IN ViewId INT, IN roomId INT, IN WebUserId INT)
BEGIN
    INSERT IGNORE INTO sWebUserViewRoom (ViewID, RoomID) SELECT v.ID, roomId FROM sWebUserView v WHERE v.ID = ViewId AND v.WebUserID = WebUserId;
    SELECT r.ID AS Id, r.RoomCode AS Code, r.Description, r.BuildingID AS BuildingId
    FROM sWebUserView v JOIN sWebUserViewRoom vr ON vr.ViewID = v.ID JOIN tblRoom r ON r.ID = vr.RoomID
    WHERE v.ID = ViewId AND v.WebUserID = WebUserId ORDER BY r.Description;
END//

CREATE OR REPLACE PROCEDURE vems_UserPersonalization_RemoveRoomFromView(IN ViewId INT, IN roomId INT, IN WebUserId INT)
BEGIN
    DELETE vr FROM sWebUserViewRoom vr JOIN sWebUserView v ON v.ID = vr.ViewID WHERE vr.ViewID = ViewId AND vr.RoomID = roomId AND v.WebUserID = WebUserId;
    SELECT r.ID AS Id, r.RoomCode AS Code, r.Description, r.BuildingID AS BuildingId
    FROM sWebUserView v JOIN sWebUserViewRoom vr ON vr.ViewID = v.ID JOIN tblRoom r ON r.ID = vr.RoomID
    WHERE v.ID = ViewId AND v.WebUserID = WebUserId ORDER BY r.Description;
END//

-- Saves the user's options for a process template, given as <userOptions><userOption key=".." value=".."/>..</userOptions>;
-- UpdateAll first drops the template's options the XML does not name.
CREATE OR REPLACE PROCEDURE webapp_UserPersonalization_SavePreferences(IN WebUserId INT, IN ProcessTemplateID INT, IN UserOptionXml MEDIUMTEXT, IN UpdateAll TINYINT(1))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(UserOptionXml, 'count(//userOption)'), 0);
    IF UpdateAll = 1 THEN
        DELETE FROM sWebUserOption WHERE sWebUserOption.WebUserID = WebUserId AND sWebUserOption.TemplateID = ProcessTemplateID;
    END IF;
    WHILE i <= n DO
        INSERT INTO sWebUserOption (WebUserID, TemplateID, OptionName, OptionValue)
        VALUES (WebUserId, ProcessTemplateID,
            REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(UserOptionXml, '//userOption[$i]/@key'), '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&'),
            REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(UserOptionXml, '//userOption[$i]/@value'), '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&'))
        ON DUPLICATE KEY UPDATE OptionValue = VALUES(OptionValue);
        SET i = i + 1;
    END WHILE;
END//

-- The user's two-factor secret and its state.
CREATE OR REPLACE PROCEDURE API_Mobile_Security_GetTwoFactorKey(IN WebUserId INT)
BEGIN
    SELECT w.TwoFactorKey, w.TwoFactorState FROM sWebUser w WHERE w.WebUserID = WebUserId;
END//

DELIMITER ;
