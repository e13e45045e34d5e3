-- Procedures of the request form (ClassicRequestForm.aspx, its ServerApi web methods; ReservationsDatabase and
-- FacilitiesDatabase). A request is kept in tblWebRequest with its dates, its answers to the template's questions
-- (tblUDFAnswer, parent type -49) and its service orders, in status 'Web Request' (status type -13).
DELIMITER //

-- An attribute's text as ExtractValue gives it, its entities decoded.
CREATE OR REPLACE FUNCTION fnWebRequestXmlText(s TEXT) RETURNS TEXT DETERMINISTIC
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(s, '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&')//

-- The form's data for a template: the template row, its parameters, the user's options for it, the buildings
-- (areas as option groups) and rooms it may request, the time zones, setups of its rooms, event types, the template's
-- request questions and their items, the categories it offers with their groups, resources, service types, pick
-- lists and packages, the resources its rooms exclude and the areas of its buildings.
CREATE OR REPLACE PROCEDURE vems_ClassicRequestForm_LoadData(WebUserId INT, ProcessTemplateId INT, Culture VARCHAR(20), BuildingId INT)
BEGIN
    SELECT t.TemplateID AS Id, t.MenuText, t.Mode, t.AllowPersonalization, t.MobileDeviceEnabled, IFNULL(t.RequestStatusID, 0) AS RequestStatusId,
        IFNULL(t.ReserveStatusID, 0) AS ReserveStatusId, IFNULL(t.ConflictStatusID, 0) AS ConflictStatusId, IFNULL(t.CancelStatusID, 0) AS CancelStatusId,
        q.Description AS RequestStatus, v.Description AS ReserveStatus, t.AllowAddGroups, t.AllowAddContacts, t.CanSetDefaultContact, t.AllowInvitations,
        t.MaxBookings, t.UseMaxDays, t.MaxDays, IFNULL(t.MaxDate, TIMESTAMP('1900-01-01')) AS MaxDate, t.UseMinDays, t.MinCutOffHours,
        IFNULL(t.MinDate, TIMESTAMP('1900-01-01')) AS MinDate, t.MinUseCutoff, IFNULL(t.MinCutoffTime, TIMESTAMP('1900-01-01')) AS MinCutoffTime, t.MinCutoffDays,
        IFNULL(t.EventTypeID, 0) AS EventTypeId, t.EventName, IFNULL(t.BuildingID, -1) AS BuildingId, t.StartTime, t.EndTime,
        IFNULL(t.TimeZoneID, -1) AS TimeZoneId, t.VideoConference, IFNULL(t.FeatureID, 0) AS FeatureID, IFNULL(t.HostEventTypeID, 0) AS HostEventTypeID,
        t.NoEasyPass, t.MaxNumberMinutes, t.TermsAndConditions, IFNULL(t.DefaultSetupTypeID, 0) AS DefaultSetupTypeId, t.ServicesPossible
    FROM tblWebTemplate t LEFT JOIN tblStatus q ON q.ID = t.RequestStatusID LEFT JOIN tblStatus v ON v.ID = t.ReserveStatusID
    WHERE t.TemplateID = ProcessTemplateId;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = ProcessTemplateId;
    SELECT o.OptionName, o.OptionValue FROM sWebUserOption o WHERE o.WebUserID = WebUserId AND o.TemplateID = ProcessTemplateId;

    CREATE OR REPLACE TEMPORARY TABLE tmpRequestRooms AS
    SELECT m.ID AS RoomId, m.RoomCode, m.Description, m.SeqNo, m.BuildingID AS BuildingId FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID
    WHERE w.TemplateID = ProcessTemplateId AND m.DisplayOnWeb = 1 AND u.DisplayOnWeb = 1;
    SELECT u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, IFNULL(a.Description, '') AS OptGroup, u.TimeZoneID AS TimeZoneId,
        z.TimeZone AS Timezone
    FROM tblBuilding u LEFT JOIN tblArea a ON a.ID = u.AreaID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE u.ID IN (SELECT r.BuildingId FROM tmpRequestRooms r) ORDER BY u.Description;
    SELECT r.RoomId, r.RoomCode, r.Description, r.BuildingId FROM tmpRequestRooms r ORDER BY r.SeqNo, r.Description;
    SELECT z.TimeZoneID AS TimeZoneId, z.TimeZone FROM zstblTimeZone z WHERE z.TimeZoneID > 0 ORDER BY z.TimeZone;
    SELECT s.ID AS SetupTypeId, s.Description AS SetupName FROM tblSetupType s
    WHERE s.ID IN (SELECT p.SetupTypeID FROM tblRoomSetup p JOIN tmpRequestRooms r ON r.RoomId = p.RoomID) ORDER BY s.Description;
    SELECT e.ID AS EventTypeId, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 ORDER BY e.Description;

    SELECT d.ID AS Id, d.Prompt, d.FieldType, d.DefaultValue, d.Required, d.Multiline, d.AllowMultiSelect, d.Sequence, IFNULL(d.CategoryID, 0) AS CategoryId,
        d.ParentTypeID AS ParentTypeId, IFNULL(d.ParentUDFTypeID, 0) AS ParentUDFTypeID, IFNULL(d.ParentUDFItemID, 0) AS ParentUDFItemID
    FROM tblWebTemplateUDF w JOIN tblUDFDefinition d ON d.ID = w.UDFTypeID
    WHERE w.TemplateID = ProcessTemplateId AND d.ParentTypeID = -49 AND d.DisplayOnWeb = 1 ORDER BY d.Sequence;
    SELECT i.UDFTypeID AS UdfTypeId, i.ID, i.ItemDescription FROM tblUDFItem i JOIN tblWebTemplateUDF w ON w.UDFTypeID = i.UDFTypeID
    WHERE w.TemplateID = ProcessTemplateId ORDER BY i.Sequence, i.ItemDescription;

    SELECT c.ID AS CategoryId, c.Description AS CategoryDescription, c.ResourceCategoryTypeCode, IFNULL(c.DefaultServeTypeID, 0) AS DefaultServeTypeId,
        c.ExpandGroupings, c.BillingReferenceRequired, c.PONumberRequired, c.WebSequence, c.UseCutoff, c.CutoffTime, c.CutoffDays, c.CutoffHours,
        c.TermsAndConditions, c.MinAmount, c.ShowPricing, c.EmailRequired, c.PhoneRequired, c.CompanyNameRequired, c.QuickModeQuantityFlag,
        c.AllowServiceOnlyRequest, c.ExpressCheckout, c.AllowWeekendAdd
    FROM tblWebTemplateCategory w JOIN tblCategory c ON c.ID = w.CategoryID WHERE w.TemplateID = ProcessTemplateId ORDER BY c.WebSequence, c.Description;
    -- the default group (category 0) holds a category's resources that have no group
    SELECT g.CategoryID AS CategoryId, g.ID AS CategoryGroupId, g.Description AS GroupDescription, g.WebSequence FROM tblCategoryGroup g
        JOIN tblWebTemplateCategory w ON w.CategoryID = g.CategoryID
    WHERE w.TemplateID = ProcessTemplateId
    UNION ALL SELECT 0, 0, '', 0 ORDER BY WebSequence, GroupDescription;
    SELECT r.ID AS ResourceId, r.CategoryID AS CategoryId, IFNULL(r.CategoryGroupID, 0) AS CategoryGroupId, r.Description AS ResourceDescription,
        r.Quantity AS QuantityAvailable, r.MaintainInventory, r.Notes, r.Price AS ResourcePrice, r.WebSequence, r.DefaultQuantity, r.MinQuantity, r.Serves,
        r.Alert, r.WebHideSpecialInstructions, r.QuickModeQuantityFlag, IF(r.IsPackage, r.ID, 0) AS PackageId, r.BillingReferenceRequired, r.PONumberRequired
    FROM tblResource r JOIN tblWebTemplateCategory w ON w.CategoryID = r.CategoryID WHERE w.TemplateID = ProcessTemplateId ORDER BY r.WebSequence, r.Description;
    SELECT s.CategoryID AS CategoryId, s.ServiceTypeID AS CategoryServiceId, t.Description AS ServiceTypeDescription FROM tblCategoryService s
        JOIN tblServiceType t ON t.ID = s.ServiceTypeID JOIN tblWebTemplateCategory w ON w.CategoryID = s.CategoryID
    WHERE w.TemplateID = ProcessTemplateId ORDER BY t.Description;
    SELECT g.ID AS ResourceGroupId, g.ResourceID AS ResourceId, g.Description, g.MaxPick, g.MinPick, g.SeqNo FROM tblResourceGroup g
        JOIN tblResource r ON r.ID = g.ResourceID JOIN tblWebTemplateCategory w ON w.CategoryID = r.CategoryID
    WHERE w.TemplateID = ProcessTemplateId ORDER BY g.SeqNo;
    SELECT i.ResourceGroupID AS ResourceGroupId, i.ID AS ResourceItemId, g.ResourceID, i.Description, i.Notes, g.MaxPick, g.MinPick, i.SeqNo FROM tblResourceItem i
        JOIN tblResourceGroup g ON g.ID = i.ResourceGroupID JOIN tblResource r ON r.ID = g.ResourceID JOIN tblWebTemplateCategory w ON w.CategoryID = r.CategoryID
    WHERE w.TemplateID = ProcessTemplateId ORDER BY i.SeqNo;
    SELECT p.PackageID AS PackageResourceId, p.ResourceID, r.Description AS ResourceDescription, p.Quantity, r.MaintainInventory, r.Quantity AS QuantityAvailable,
        r.Alert
    FROM tblPackageResource p JOIN tblResource r ON r.ID = p.ResourceID JOIN tblResource k ON k.ID = p.PackageID
        JOIN tblWebTemplateCategory w ON w.CategoryID = k.CategoryID
    WHERE w.TemplateID = ProcessTemplateId;
    SELECT x.RoomID AS RoomId, x.ResourceID AS ResourceId FROM tblRoomResourceExclusion x WHERE x.RoomID IN (SELECT r.RoomId FROM tmpRequestRooms r);
    SELECT a.ID AS AreaId, a.Description FROM tblArea a
    WHERE a.ID IN (SELECT u.AreaID FROM tblBuilding u JOIN tmpRequestRooms r ON r.BuildingId = u.ID) ORDER BY a.Description;
END//

-- The buildings of an area (all areas for an id of 0 or less) that have rooms the template may request, and those
-- rooms. (FacilitiesDatabase adds its Culture parameter only after the call, so the procedure has none.)
CREATE OR REPLACE PROCEDURE vems_ClassicRequest_ChangeAreaCallback(areaId INT, webTemplateId INT, WebUserId INT)
BEGIN
    CREATE OR REPLACE TEMPORARY TABLE tmpAreaRooms AS
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        IFNULL(a.Description, '') AS OptGroup, u.TimeZoneID AS TimeZoneId, z.TimeZone AS Timezone
    FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN tblArea a ON a.ID = u.AreaID
        LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE w.TemplateID = webTemplateId AND m.DisplayOnWeb = 1 AND u.DisplayOnWeb = 1 AND (IFNULL(areaId, 0) <= 0 OR u.AreaID = areaId);
    SELECT DISTINCT r.BuildingId, r.BuildingCode, r.BuildingDescription, r.OptGroup, r.TimeZoneId, r.Timezone FROM tmpAreaRooms r ORDER BY r.BuildingDescription;
    SELECT r.RoomId, r.RoomCode, r.RoomDescription, r.SeqNo, r.BuildingId, r.BuildingCode, r.BuildingDescription, r.Timezone FROM tmpAreaRooms r
    ORDER BY r.BuildingDescription, r.SeqNo, r.RoomDescription;
END//

-- The rooms the template may request (in buildingId when above 0, with the setup when above 0; at most RowCount),
-- and the conflicts: each room and requested date (DateList: <Dates><Date requestedDate="yyyy-MM-dd"/>..</Dates>) on
-- which a booking that is not cancelled overlaps the requested times, the times being in time zone timeZoneId.
CREATE OR REPLACE PROCEDURE vems_ClassicRequestForm_CheckAvailability(buildingId INT, facilityIdsXml TEXT, templateId INT, EventStartTime DATETIME,
    EventEndTime DATETIME, timeZoneId INT, SetupTypeId INT, DateList TEXT, RowCount INT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(DateList, 'count(/Dates/Date)'), 0);
    DECLARE bias INT DEFAULT IFNULL((SELECT z.MinuteBias FROM zstblTimeZone z WHERE z.TimeZoneID = timeZoneId), 0);
    CREATE OR REPLACE TEMPORARY TABLE tmpRequestDates (RequestDate DATE NOT NULL);
    WHILE i <= n DO
        INSERT INTO tmpRequestDates VALUES (ExtractValue(DateList, '/Dates/Date[$i]/@requestedDate'));
        SET i = i + 1;
    END WHILE;
    CREATE OR REPLACE TEMPORARY TABLE tmpAvailability AS
    SELECT m.ID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.SeqNo, u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        z.TimeZone AS Timezone, s.Description AS SetupType, 2 AS RecordType, IFNULL(p.Capacity, 0) AS Capacity, IFNULL(p.MinCapacity, 0) AS MinCapacity,
        m.Price, IFNULL(m.RoomTypeID, 0) AS RoomType
    FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
        LEFT JOIN tblRoomSetup p ON p.RoomID = m.ID AND p.SetupTypeID = SetupTypeId LEFT JOIN tblSetupType s ON s.ID = p.SetupTypeID
    WHERE w.TemplateID = templateId AND m.DisplayOnWeb = 1 AND u.DisplayOnWeb = 1 AND (IFNULL(buildingId, 0) <= 0 OR u.ID = buildingId)
        AND (IFNULL(SetupTypeId, 0) <= 0 OR p.RoomID IS NOT NULL)
    ORDER BY u.Description, m.SeqNo, m.Description LIMIT RowCount;
    SELECT * FROM tmpAvailability;
    SELECT DISTINCT a.RoomId, d.RequestDate AS Date, 0 AS UnavailableReasonFlag FROM tmpAvailability a JOIN tmpRequestDates d
        JOIN tblBooking b ON b.RoomID = a.RoomId JOIN tblStatus s ON s.ID = b.StatusID
    WHERE s.StatusTypeID <> -12 AND b.GMTStartTime < TIMESTAMP(d.RequestDate, TIME(EventEndTime)) - INTERVAL bias MINUTE
        AND b.GMTEndTime > TIMESTAMP(d.RequestDate, TIME(EventStartTime)) - INTERVAL bias MINUTE;
END//

-- Stores a request: its row (status 'Web Request'), its dates (DatesXml as for the availability check), its answers
-- (UdfsXml: <udfs><udf udfId=".." answer=".."/>..</udfs>, empty answers left out) and its service orders
-- (ServiceOrderXml: <sos><so categoryId serviceTypeId estimatedCount timeStart timeEnd><sods><sod resourceId quantity
-- specialInstructions/>..</sods></so>..</sos>, 1900-01-01 standing for no time); gives the new request's id.
CREATE OR REPLACE PROCEDURE vems_ClassicRequestForm_SaveRequest(EventName VARCHAR(255), EventTypeId INT, GroupName VARCHAR(255), Contact VARCHAR(255),
    Phone VARCHAR(50), Fax VARCHAR(50), EmailAddress VARCHAR(255), WebUserId INT, AuditName VARCHAR(50), StartTime DATETIME, EndTime DATETIME, RoomId INT,
    BuildingId INT, SetupTypeId INT, SetupCount INT, UdfsXml MEDIUMTEXT, DatesXml MEDIUMTEXT, ServiceOrderXml MEDIUMTEXT, OUT WebRequestId INT)
BEGIN
    DECLARE i, j, n, k, orderId INT DEFAULT 0;
    DECLARE answer TEXT;
    DECLARE timeStart, timeEnd DATETIME;
    INSERT INTO tblWebRequest (DateRequested, StartTime, EndTime, EventName, EventTypeID, GroupName, ContactName, ContactPhone, ContactFax, ContactEmail,
        RoomID, BuildingID, SetupTypeID, SetupCount, StatusID, WebUserID, AuditName)
    VALUES (NOW(), StartTime, EndTime, EventName, EventTypeId, GroupName, Contact, Phone, Fax, EmailAddress, RoomId, BuildingId, SetupTypeId,
        IFNULL(SetupCount, 0), (SELECT s.ID FROM tblStatus s WHERE s.StatusTypeID = -13 ORDER BY s.ID LIMIT 1), WebUserId, AuditName);
    SET WebRequestId = LAST_INSERT_ID();

    SET i = 1, n = IFNULL(ExtractValue(DatesXml, 'count(/Dates/Date)'), 0);
    WHILE i <= n DO
        INSERT IGNORE INTO tblWebRequestDate (WebRequestID, RequestDate) VALUES (WebRequestId, ExtractValue(DatesXml, '/Dates/Date[$i]/@requestedDate'));
        SET i = i + 1;
    END WHILE;

    SET i = 1, n = IFNULL(ExtractValue(UdfsXml, 'count(/udfs/udf)'), 0);
    WHILE i <= n DO
        SET answer = fnWebRequestXmlText(ExtractValue(UdfsXml, '/udfs/udf[$i]/@answer'));
        IF answer <> '' THEN
            INSERT INTO tblUDFAnswer (ParentID, ParentTypeID, UDFTypeID, FieldValue) VALUES (WebRequestId, -49, ExtractValue(UdfsXml, '/udfs/udf[$i]/@udfId'), answer);
        END IF;
        SET i = i + 1;
    END WHILE;

    SET i = 1, n = IFNULL(ExtractValue(ServiceOrderXml, 'count(/sos/so)'), 0);
    WHILE i <= n DO
        SET timeStart = NULLIF(ExtractValue(ServiceOrderXml, '/sos/so[$i]/@timeStart'), '1900-01-01 00:00:00'),
            timeEnd = NULLIF(ExtractValue(ServiceOrderXml, '/sos/so[$i]/@timeEnd'), '1900-01-01 00:00:00');
        INSERT INTO tblWebRequestServiceOrder (WebRequestID, CategoryID, ServiceTypeID, EstimatedCount, TimeStart, TimeEnd)
        VALUES (WebRequestId, ExtractValue(ServiceOrderXml, '/sos/so[$i]/@categoryId'), NULLIF(ExtractValue(ServiceOrderXml, '/sos/so[$i]/@serviceTypeId'), '0'),
            ExtractValue(ServiceOrderXml, '/sos/so[$i]/@estimatedCount'), timeStart, timeEnd);
        SET orderId = LAST_INSERT_ID(), j = 1, k = IFNULL(ExtractValue(ServiceOrderXml, 'count(/sos/so[$i]/sods/sod)'), 0);
        WHILE j <= k DO
            INSERT INTO tblWebRequestServiceOrderDetail (ServiceOrderID, ResourceID, Quantity, SpecialInstructions)
            VALUES (orderId, ExtractValue(ServiceOrderXml, '/sos/so[$i]/sods/sod[$j]/@resourceId'), ExtractValue(ServiceOrderXml, '/sos/so[$i]/sods/sod[$j]/@quantity'),
                NULLIF(fnWebRequestXmlText(ExtractValue(ServiceOrderXml, '/sos/so[$i]/sods/sod[$j]/@specialInstructions')), ''));
            SET j = j + 1;
        END WHILE;
        SET i = i + 1;
    END WHILE;
END//

DELIMITER ;
