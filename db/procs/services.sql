-- Procedures of the service pages (AddServices, EditServices, CancelServices, EditServiceOnlyBooking, CategoryAvailability,
-- ResourceDetails, ExternalServiceListener), called by ServiceOrdersDatabase (018) and ReservationsDatabase (005).
-- A service order (tblServiceOrder) belongs to a booking and a category; its lines (tblServiceOrderDetail) name a resource,
-- an attendee (attendee categories, ATT) or a note (note categories, NOT; resource 0), or an order placed with an outside
-- ordering service (resource 0, its order id in ExternalReference). The categories of a reservation are those of its web
-- template (tblWebTemplateCategory) offered at the building of a booking (tblCategoryBuilding; a category without building
-- rows is offered everywhere). The web user who made the reservation may add, change and cancel its services.
-- XML arguments are the C# ToXml shapes (ServiceOrdersCollection, ServiceOrderDetailsCollection, BookingsCollection).
DELIMITER //

-- An XML attribute's text with its entities decoded.
CREATE OR REPLACE FUNCTION services_XmlText(s TEXT) RETURNS TEXT DETERMINISTIC
BEGIN
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(s, '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
END//

-- 1 when the category's cutoff for a service starting at pStart has passed: with UseCutoff, CutoffTime on the day
-- CutoffDays before; else CutoffHours before the start.
CREATE OR REPLACE FUNCTION services_PastCutoff(pCategoryId INT, pStart DATETIME) RETURNS TINYINT UNSIGNED READS SQL DATA
BEGIN
    RETURN IFNULL((SELECT IF(c.UseCutoff, DATE(pStart) - INTERVAL c.CutoffDays DAY + INTERVAL TIME_TO_SEC(IFNULL(c.CutoffTime, '1900-01-01')) SECOND,
        pStart - INTERVAL c.CutoffHours HOUR) < NOW() FROM tblCategory c WHERE c.ID = pCategoryId), 1);
END//

CREATE OR REPLACE FUNCTION services_AtBuilding(pCategoryId INT, pBuildingId INT) RETURNS TINYINT(1) READS SQL DATA
BEGIN
    RETURN NOT EXISTS (SELECT 1 FROM tblCategoryBuilding x WHERE x.CategoryID = pCategoryId)
        OR EXISTS (SELECT 1 FROM tblCategoryBuilding x WHERE x.CategoryID = pCategoryId AND x.BuildingID = pBuildingId);
END//

-- 1 when the web user made the booking's reservation and the booking is not cancelled.
CREATE OR REPLACE FUNCTION services_OwnsBooking(pBookingId INT, pWebUserId INT) RETURNS TINYINT(1) READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
        WHERE b.ID = pBookingId AND r.WebUserID = pWebUserId AND s.StatusTypeID <> -12);
END//

-- The categories offered to a booking (AvailableCategories), with their cutoff state and whether an outside service takes the order.
CREATE OR REPLACE PROCEDURE services_AvailableCategories(pBookingId INT)
BEGIN
    SELECT c.ID AS CategoryId, services_PastCutoff(c.ID, b.TimeEventStart) AS PastCutOff, c.Description AS CategoryDescription,
        c.ResourceCategoryTypeCode, c.ExternalService
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblWebTemplateCategory t ON t.TemplateID = r.WebTemplateID JOIN tblCategory c ON c.ID = t.CategoryID
    WHERE b.ID = pBookingId AND services_AtBuilding(c.ID, m.BuildingID)
    ORDER BY c.WebSequence, c.Description;
END//

-- The booking's service orders as ServiceOrdersCollection reads them: ServiceOrders, ServiceOrderDetails, ResourceGroups and
-- the items picked on each line (ResourceItems). The owner may edit an order until its category's cutoff.
CREATE OR REPLACE PROCEDURE services_ServiceOrders(pBookingId INT, pWebUserId INT)
BEGIN
    DECLARE owner TINYINT(1) DEFAULT services_OwnsBooking(pBookingId, pWebUserId);
    SELECT o.ID AS ServiceOrderId, c.Description AS Category, IFNULL(t.Description, '') AS ServiceType, IFNULL(o.ServiceTypeID, 0) AS ServiceTypeId,
        o.TimeStart, o.TimeEnd, o.EstimatedCount, c.ResourceCategoryTypeCode,
        EXISTS (SELECT 1 FROM tblUDFAnswer a WHERE a.ParentID = o.ID AND a.ParentTypeID = -46) AS HasUdfs,
        owner AND services_PastCutoff(c.ID, b.TimeEventStart) = 0 AS CanEdit, o.CategoryID AS CategoryId, c.ShowPricing, c.ExternalService,
        0 AS RoomResourceId, c.MinAmount, o.ChangeCounter, o.BookingID AS BookingId
    FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID JOIN tblCategory c ON c.ID = o.CategoryID LEFT JOIN tblServiceType t ON t.ID = o.ServiceTypeID
    WHERE o.BookingID = pBookingId AND o.Cancelled = 0
    ORDER BY c.WebSequence, c.Description, o.ID;
    SELECT d.ServiceOrderID AS ServiceOrderId, d.SeqNo, d.ID AS ServiceOrderDetailId,
        IF(c.ResourceCategoryTypeCode = 'ATT', IFNULL(d.AttendeeName, ''), IFNULL(x.Description, '')) AS ResourceDescription,
        IFNULL(d.Notes, '') AS Notes, IFNULL(d.SpecialInstructions, '') AS SpecialInstructions, d.Quantity, d.UnitPrice, CAST(d.UnitPrice AS CHAR) AS ResourcePrice,
        d.ResourceID AS ResourceId, IFNULL(d.RatePlanID, 0) AS RatePlanId, d.AttendeeName, d.CompanyName, d.EmailAddress, d.Phone, d.ExternalAttendee,
        0 AS IsRoomFeatureResource, IFNULL(d.PackageSodID, 0) AS PackageSodId, d.UnitPrice * d.Quantity AS NetPrice, d.ExternalReference, d.ChangeCounter
    FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID JOIN tblCategory c ON c.ID = o.CategoryID
        LEFT JOIN tblResource x ON x.ID = d.ResourceID
    WHERE o.BookingID = pBookingId AND o.Cancelled = 0 AND d.Cancelled = 0
    ORDER BY d.ServiceOrderID, d.SeqNo;
    SELECT g.ResourceID AS ResourceId, g.SeqNo, g.ID AS Id, g.Description, g.MinPick, g.MaxPick
    FROM tblResourceGroup g
    WHERE g.ResourceID IN (SELECT d.ResourceID FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID
        WHERE o.BookingID = pBookingId AND o.Cancelled = 0 AND d.Cancelled = 0);
    SELECT i.ResourceGroupID AS ResourceGroupId, x.ServiceOrderDetailID AS ServiceOrderDetailId, i.SeqNo, i.ID AS Id, i.Description, i.Notes
    FROM tblServiceOrderDetailItem x JOIN tblResourceItem i ON i.ID = x.ResourceItemID JOIN tblServiceOrderDetail d ON d.ID = x.ServiceOrderDetailID
        JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID
    WHERE o.BookingID = pBookingId AND o.Cancelled = 0 AND d.Cancelled = 0;
END//

-- A category's content for ordering (the S:CAT set): the category (unavailable when its cutoff for pStart has passed), its
-- groups (CategoryId 0: the default group of ungrouped resources), resources, service types, service questions and their
-- items, resource groups and items, package contents, the attendees of the category on pBookingId and the attendee fields
-- it requires.
CREATE OR REPLACE PROCEDURE services_CategorySets(pCategoryId INT, pStart DATETIME, pBookingId INT)
BEGIN
    SELECT c.ID AS CategoryId, c.Description AS CategoryDescription, c.ResourceCategoryTypeCode, IFNULL(c.DefaultServeTypeID, 0) AS DefaultServeTypeId,
        c.ExpandGroupings, c.BillingReferenceRequired, c.PONumberRequired, c.WebSequence, c.UseCutoff, c.CutoffTime, c.CutoffDays, c.CutoffHours,
        c.TermsAndConditions, c.MinAmount, c.ShowPricing, c.EmailRequired, c.PhoneRequired, c.CompanyNameRequired,
        c.UseCutoff = 0 AND services_PastCutoff(c.ID, pStart) = 1 AS UnavailableDueToCutoffHours,
        c.UseCutoff = 1 AND services_PastCutoff(c.ID, pStart) = 1 AS UnavailableDueToCutoffTime,
        c.QuickModeQuantityFlag, c.AllowServiceOnlyRequest, c.ExpressCheckout, c.AllowWeekendAdd
    FROM tblCategory c WHERE c.ID = pCategoryId;
    SELECT 0 AS CategoryId, 0 AS CategoryGroupId, '' AS GroupDescription, 0 AS WebSequence
    UNION ALL
    SELECT g.CategoryID, g.ID, g.Description, g.WebSequence FROM tblCategoryGroup g WHERE g.CategoryID = pCategoryId;
    SELECT r.ID AS ResourceId, r.CategoryID AS CategoryId, IFNULL(r.CategoryGroupID, 0) AS CategoryGroupId, r.Description AS ResourceDescription,
        r.Quantity AS QuantityAvailable, r.MaintainInventory, r.Notes, CAST(r.Price AS CHAR) AS ResourcePrice, r.WebSequence, r.DefaultQuantity,
        r.MinQuantity, r.Serves, r.Alert, r.WebHideSpecialInstructions, r.QuickModeQuantityFlag, IF(r.IsPackage, r.ID, 0) AS PackageId,
        r.BillingReferenceRequired, r.PONumberRequired, c.ResourceCategoryTypeCode
    FROM tblResource r JOIN tblCategory c ON c.ID = r.CategoryID
    WHERE r.CategoryID = pCategoryId ORDER BY r.WebSequence, r.Description;
    SELECT x.CategoryID AS CategoryId, x.ServiceTypeID AS CategoryServiceId, t.Description AS ServiceTypeDescription
    FROM tblCategoryService x JOIN tblServiceType t ON t.ID = x.ServiceTypeID WHERE x.CategoryID = pCategoryId ORDER BY t.Description;
    SELECT d.ID AS Id, IFNULL(d.Prompt, d.Description) AS Prompt, d.FieldType, IFNULL(d.DefaultValue, '') AS DefaultValue, d.Required, d.Multiline,
        d.AllowMultiSelect, d.Sequence, d.CategoryID AS CategoryId, d.ParentTypeID AS ParentTypeId, IFNULL(d.ParentUDFTypeID, 0) AS ParentUDFTypeID,
        IFNULL(d.ParentUDFItemID, 0) AS ParentUDFItemID
    FROM tblUDFDefinition d WHERE d.CategoryID = pCategoryId AND d.ParentTypeID = -46 AND d.DisplayOnWeb = 1 ORDER BY d.Sequence;
    SELECT i.UDFTypeID AS UdfTypeId, i.ID, i.ItemDescription
    FROM tblUDFItem i JOIN tblUDFDefinition d ON d.ID = i.UDFTypeID WHERE d.CategoryID = pCategoryId AND d.ParentTypeID = -46 ORDER BY i.Sequence;
    SELECT g.ID AS ResourceGroupId, g.ID AS Id, g.ResourceID AS ResourceId, g.Description, g.MinPick, g.MaxPick, g.SeqNo
    FROM tblResourceGroup g JOIN tblResource r ON r.ID = g.ResourceID WHERE r.CategoryID = pCategoryId ORDER BY g.SeqNo;
    SELECT i.ID AS ResourceItemId, i.ID AS Id, i.ResourceGroupID AS ResourceGroupId, g.ResourceID AS ResourceID, i.Description, i.Notes, i.SeqNo
    FROM tblResourceItem i JOIN tblResourceGroup g ON g.ID = i.ResourceGroupID JOIN tblResource r ON r.ID = g.ResourceID
    WHERE r.CategoryID = pCategoryId ORDER BY i.SeqNo;
    SELECT p.PackageID AS PackageResourceId, p.ResourceID, r.Description AS ResourceDescription, p.Quantity, r.MaintainInventory,
        r.Quantity AS QuantityAvailable, r.Alert, p.ID AS Sequence
    FROM tblPackageResource p JOIN tblResource r ON r.ID = p.ResourceID JOIN tblResource k ON k.ID = p.PackageID WHERE k.CategoryID = pCategoryId;
    SELECT d.ID AS ServiceOrderDetailId, d.AttendeeName, d.CompanyName, d.EmailAddress, d.Phone, d.Notes, d.ExternalAttendee
    FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID
    WHERE o.BookingID = pBookingId AND o.CategoryID = pCategoryId AND o.Cancelled = 0 AND d.Cancelled = 0;
    SELECT c.CompanyNameRequired, c.EmailRequired, c.PhoneRequired FROM tblCategory c WHERE c.ID = pCategoryId;
END//

-- The lines of ServiceOrdersXml's service order pSo (XPath pPath, e.g. //so[1]/sods/sod) added to service order pSoId of
-- booking pBookingId: a resource excluded from the booking's room is left out and counted in pRoomExclusions; an amount
-- above what an inventory resource has left at the booking's time is cut down to it and counted in pInventoryViolations.
CREATE OR REPLACE PROCEDURE services_InsertSods(pXml MEDIUMTEXT, pPath VARCHAR(100), pSoId INT, pBookingId INT, pExternalReference VARCHAR(255),
    pAuditName VARCHAR(50), INOUT pInventoryViolations INT, INOUT pRoomExclusions INT)
BEGIN
    DECLARE j INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(pXml, CONCAT('count(', pPath, ')')), 0);
    DECLARE k, m, res, sod INT;
    DECLARE amount, left_ DECIMAL(12,2);
    DECLARE node VARCHAR(120);
    WHILE j <= n DO
        SET node = CONCAT(pPath, '[', j, ']');
        SET res = IFNULL(NULLIF(ExtractValue(pXml, CONCAT(node, '/@resourceId')), ''), 0);
        SET amount = IFNULL(NULLIF(ExtractValue(pXml, CONCAT(node, '/@quantity')), ''), 0);
        IF EXISTS (SELECT 1 FROM tblBooking b JOIN tblRoomResourceExclusion e ON e.RoomID = b.RoomID WHERE b.ID = pBookingId AND e.ResourceID = res) THEN
            SET pRoomExclusions = pRoomExclusions + 1;
        ELSE
            SELECT GREATEST(r.Quantity - IFNULL((SELECT SUM(d.Quantity) FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID
                    JOIN tblBooking b2 ON b2.ID = o.BookingID JOIN tblStatus s ON s.ID = b2.StatusID
                    WHERE d.ResourceID = r.ID AND d.Cancelled = 0 AND o.Cancelled = 0 AND s.StatusTypeID <> -12
                        AND b2.GMTStartTime < b.GMTEndTime AND b2.GMTEndTime > b.GMTStartTime), 0), 0)
            INTO left_ FROM tblResource r JOIN tblBooking b ON b.ID = pBookingId WHERE r.ID = res AND r.MaintainInventory = 1;
            IF left_ IS NOT NULL AND amount > left_ THEN
                SET amount = left_, pInventoryViolations = pInventoryViolations + 1;
            END IF;
            SET left_ = NULL;
            INSERT INTO tblServiceOrderDetail (ServiceOrderID, ResourceID, Quantity, SpecialInstructions, SeqNo, UnitPrice, ExternalReference, AuditName)
            SELECT pSoId, res, amount, services_XmlText(ExtractValue(pXml, CONCAT(node, '/@specialInstructions'))),
                IFNULL((SELECT MAX(d.SeqNo) FROM tblServiceOrderDetail d WHERE d.ServiceOrderID = pSoId), 0) + 100,
                IFNULL((SELECT r.Price FROM tblResource r WHERE r.ID = res), 0), pExternalReference, pAuditName;
            SET sod = LAST_INSERT_ID(), k = 1, m = IFNULL(ExtractValue(pXml, CONCAT('count(', node, '/ris/ri)')), 0);
            WHILE k <= m DO
                INSERT IGNORE INTO tblServiceOrderDetailItem (ServiceOrderDetailID, ResourceItemID)
                VALUES (sod, ExtractValue(pXml, CONCAT(node, '/ris/ri[', k, ']/@id')));
                SET k = k + 1;
            END WHILE;
        END IF;
        SET j = j + 1;
    END WHILE;
END//

-- Add services: the categories offered to the reservation's bookings, the reservation (only for the web user who made it),
-- its bookings that are not cancelled, its template's parameters, and which resources each booking may have (those of its
-- categories not excluded from its room).
CREATE OR REPLACE PROCEDURE webapp_AddServices_LoadData(ReservationId INT, WebUserId INT)
BEGIN
    DECLARE owner TINYINT(1) DEFAULT EXISTS (SELECT 1 FROM tblReservation r WHERE r.ID = ReservationId AND r.WebUserID = WebUserId);
    CREATE OR REPLACE TEMPORARY TABLE tmpServiceBookings AS
    SELECT b.ID, b.RoomID, m.BuildingID, b.TimeEventStart, r.WebTemplateID
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
    WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12 AND owner;
    SELECT c.ID AS CategoryId
    FROM tmpServiceBookings b JOIN tblWebTemplateCategory t ON t.TemplateID = b.WebTemplateID JOIN tblCategory c ON c.ID = t.CategoryID
    WHERE services_AtBuilding(c.ID, b.BuildingID)
    GROUP BY c.ID ORDER BY MIN(c.WebSequence), MIN(c.Description);
    SELECT r.EventName, IFNULL(r.BillingReference, '') AS BillingReference, IFNULL(r.PONumber, '') AS PONumber
    FROM tblReservation r WHERE r.ID = ReservationId AND owner;
    SELECT b.ID AS BookingId, b.EventName, b.TimeEventStart, b.TimeEventEnd, s.Description AS Status,
        CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location, b.RoomID AS RoomId, m.BuildingID AS BuildingId,
        IFNULL(z.Abbreviation, '') AS TimeZone, IFNULL(e.Description, '') AS EventType
    FROM tmpServiceBookings t JOIN tblBooking b ON b.ID = t.ID JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblEventType e ON e.ID = b.EventTypeID
    ORDER BY b.TimeEventStart;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p JOIN tblReservation r ON r.WebTemplateID = p.TemplateID WHERE r.ID = ReservationId;
    SELECT b.ID AS BookingId, x.ID AS ResourceId
    FROM tmpServiceBookings b JOIN tblWebTemplateCategory t ON t.TemplateID = b.WebTemplateID JOIN tblResource x ON x.CategoryID = t.CategoryID
    WHERE services_AtBuilding(x.CategoryID, b.BuildingID)
        AND NOT EXISTS (SELECT 1 FROM tblRoomResourceExclusion e WHERE e.RoomID = b.RoomID AND e.ResourceID = x.ID);
END//

-- A category for the reservation's bookings (cutoff by its first booking that is not cancelled).
CREATE OR REPLACE PROCEDURE webapp_AddServices_GetCategoryForAdd(CategoryId INT, ReservationId INT)
BEGIN
    CALL services_CategorySets(CategoryId, (SELECT MIN(b.TimeEventStart) FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID
        WHERE b.ReservationID = ReservationId AND s.StatusTypeID <> -12), NULL);
END//

-- A category for one booking.
CREATE OR REPLACE PROCEDURE vems_AddServices_GetCategoryForAdd(CategoryId INT, BookingId INT)
BEGIN
    CALL services_CategorySets(CategoryId, (SELECT b.TimeEventStart FROM tblBooking b WHERE b.ID = BookingId), BookingId);
END//

-- The price of <resources><resource id quantity/></resources>: each resource's price times its amount.
CREATE OR REPLACE PROCEDURE vems_ComputePriceOfResources(ResourceXml MEDIUMTEXT, ProcessTemplateId INT, RatePlanId INT, TimeBookingStart DATETIME,
    TimeBookingEnd DATETIME, TimeEventStart DATETIME, TimeEventEnd DATETIME, SOTimeStart DATETIME, SOTimeEnd DATETIME)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(ResourceXml, 'count(//resource)'), 0);
    DECLARE total DECIMAL(12,2) DEFAULT 0;
    WHILE i <= n DO
        SET total = total + IFNULL((SELECT r.Price FROM tblResource r WHERE r.ID = ExtractValue(ResourceXml, '//resource[$i]/@id')), 0)
            * IFNULL(NULLIF(ExtractValue(ResourceXml, '//resource[$i]/@quantity'), ''), 0);
        SET i = i + 1;
    END WHILE;
    SELECT total;
END//

-- Adds the service orders of ServiceOrdersXml, each with its lines, item picks and question answers, to every booking of
-- BookingXml the web user may change. An order's times keep its time of day on each booking's day (1900-01-01: none given,
-- then ServiceStartTime/ServiceEndTime when given). Returns the counts of orders and lines added, the reservation's other
-- bookings, then BookingId's categories, service orders and booking row.
CREATE OR REPLACE PROCEDURE vems_AddServices_AddSoAndSods(ServiceOrdersXml MEDIUMTEXT, BookingXml MEDIUMTEXT, AuditName VARCHAR(50), BookingId INT,
    WebUserId INT, OUT InventoryViolationCount INT, OUT RoomExclusionViolation INT, ServiceStartTime DATETIME, ServiceEndTime DATETIME,
    BillingReference VARCHAR(100), PoNumber VARCHAR(100), ExternalReference VARCHAR(255))
BEGIN
    DECLARE bi, bn, i, n, k, m, booking, so, sos, sods INT DEFAULT 0;
    DECLARE tStart, tEnd VARCHAR(30);
    DECLARE startAt, endAt DATETIME;
    SET InventoryViolationCount = 0, RoomExclusionViolation = 0, bi = 1;
    SET bn = IFNULL(ExtractValue(BookingXml, 'count(//booking)'), 0), n = IFNULL(ExtractValue(ServiceOrdersXml, 'count(//so)'), 0);
    SELECT COUNT(*) INTO sods FROM tblServiceOrderDetail;
    WHILE bi <= bn DO
        SET booking = ExtractValue(BookingXml, '//booking[$bi]/@id');
        IF services_OwnsBooking(booking, WebUserId) THEN
            SET i = 1;
            WHILE i <= n DO
                SET tStart = ExtractValue(ServiceOrdersXml, '//so[$i]/@timeStart'), tEnd = ExtractValue(ServiceOrdersXml, '//so[$i]/@timeEnd');
                SET startAt = IF(tStart LIKE '1900-01-01%' OR tStart = '', ServiceStartTime, tStart);
                SET endAt = IF(tEnd LIKE '1900-01-01%' OR tEnd = '', ServiceEndTime, tEnd);
                INSERT INTO tblServiceOrder (BookingID, CategoryID, ServiceTypeID, TimeStart, TimeEnd, EstimatedCount, BillingReference, PONumber, AuditName)
                SELECT b.ID, ExtractValue(ServiceOrdersXml, '//so[$i]/@categoryId'), NULLIF(ExtractValue(ServiceOrdersXml, '//so[$i]/@serviceTypeId'), '0'),
                    TIMESTAMP(DATE(b.TimeEventStart), TIME(startAt)), TIMESTAMP(DATE(b.TimeEventStart), TIME(endAt)),
                    IFNULL(NULLIF(ExtractValue(ServiceOrdersXml, '//so[$i]/@estimatedCount'), ''), 0), NULLIF(BillingReference, ''), NULLIF(PoNumber, ''), AuditName
                FROM tblBooking b WHERE b.ID = booking;
                SET so = LAST_INSERT_ID(), sos = sos + 1;
                CALL services_InsertSods(ServiceOrdersXml, CONCAT('//so[', i, ']/sods/sod'), so, booking, ExternalReference, AuditName,
                    InventoryViolationCount, RoomExclusionViolation);
                SET k = 1, m = IFNULL(ExtractValue(ServiceOrdersXml, 'count(//so[$i]/udfs/udf)'), 0);
                WHILE k <= m DO
                    INSERT INTO tblUDFAnswer (ParentID, ParentTypeID, UDFTypeID, FieldValue)
                    VALUES (so, -46, ExtractValue(ServiceOrdersXml, '//so[$i]/udfs/udf[$k]/@udfId'),
                        services_XmlText(ExtractValue(ServiceOrdersXml, '//so[$i]/udfs/udf[$k]/@answer')))
                    ON DUPLICATE KEY UPDATE FieldValue = VALUES(FieldValue);
                    SET k = k + 1;
                END WHILE;
                SET i = i + 1;
            END WHILE;
        END IF;
        SET bi = bi + 1;
    END WHILE;
    SELECT sos AS nextCounterSo;
    SELECT (SELECT COUNT(*) FROM tblServiceOrderDetail) - sods AS nextCounterSod;
    SELECT o.ID AS BookingId, o.EventName, o.TimeEventStart, o.TimeEventEnd
    FROM tblBooking b JOIN tblBooking o ON o.ReservationID = b.ReservationID AND o.ID <> b.ID WHERE b.ID = BookingId ORDER BY o.TimeEventStart;
    CALL services_AvailableCategories(BookingId);
    CALL services_ServiceOrders(BookingId, WebUserId);
    SELECT b.ID AS BookingId, b.ReservationID AS ReservationId, b.EventName, b.TimeEventStart, b.TimeEventEnd FROM tblBooking b WHERE b.ID = BookingId;
END//

-- Adds the lines of SodsXml (<sods><sod .../></sods>) to service order SoId of the web user's booking; with
-- GetAdditionalServicesOrders returns the lines added, the booking's other orders of that category, and the booking's
-- categories and orders.
CREATE OR REPLACE PROCEDURE vems_AddServices_AddSodsToExistingSo(SoId INT, SodsXml MEDIUMTEXT, AuditName VARCHAR(50), BookingId INT, WebUserId INT,
    GetAdditionalServicesOrders TINYINT(1), OUT InventoryViolationCount INT, OUT RoomExclusionViolation INT)
BEGIN
    DECLARE sods INT DEFAULT (SELECT COUNT(*) FROM tblServiceOrderDetail);
    SET InventoryViolationCount = 0, RoomExclusionViolation = 0;
    IF services_OwnsBooking(BookingId, WebUserId) AND EXISTS (SELECT 1 FROM tblServiceOrder o WHERE o.ID = SoId AND o.BookingID = BookingId AND o.Cancelled = 0) THEN
        CALL services_InsertSods(SodsXml, '//sods/sod', SoId, BookingId, NULL, AuditName, InventoryViolationCount, RoomExclusionViolation);
        UPDATE tblServiceOrder o SET o.ChangeCounter = o.ChangeCounter + 1, o.AuditName = AuditName WHERE o.ID = SoId;
    END IF;
    IF GetAdditionalServicesOrders THEN
        SELECT (SELECT COUNT(*) FROM tblServiceOrderDetail) - sods AS nextCounter;
        SELECT o.ID AS ServiceOrderId FROM tblServiceOrder o JOIN tblServiceOrder s ON s.ID = SoId
        WHERE o.BookingID = BookingId AND o.CategoryID = s.CategoryID AND o.ID <> SoId AND o.Cancelled = 0;
        CALL services_AvailableCategories(BookingId);
        CALL services_ServiceOrders(BookingId, WebUserId);
    END IF;
END//

-- The booking's categories and service orders.
CREATE OR REPLACE PROCEDURE vems_AddServices_GetCategoriesAndServicesForBooking(BookingId INT, WebUserId INT)
BEGIN
    CALL services_AvailableCategories(BookingId);
    CALL services_ServiceOrders(BookingId, WebUserId);
END//

-- Cancels a line (SodId) or a whole service order (SoId) of the web user's booking; returns the booking's categories and orders.
CREATE OR REPLACE PROCEDURE vems_AddServices_CancelServiceOrderDetail(SodId INT, AuditName VARCHAR(50), BookingId INT, WebUserId INT)
BEGIN
    UPDATE tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID
    SET d.Cancelled = 1, d.AuditName = AuditName
    WHERE d.ID = SodId AND o.BookingID = BookingId AND services_OwnsBooking(BookingId, WebUserId);
    CALL vems_AddServices_GetCategoriesAndServicesForBooking(BookingId, WebUserId);
END//

CREATE OR REPLACE PROCEDURE vems_AddServices_CancelServiceOrder(SoId INT, AuditName VARCHAR(50), BookingId INT, WebUserId INT)
BEGIN
    UPDATE tblServiceOrder o LEFT JOIN tblServiceOrderDetail d ON d.ServiceOrderID = o.ID
    SET o.Cancelled = 1, o.AuditName = AuditName, d.Cancelled = 1
    WHERE o.ID = SoId AND o.BookingID = BookingId AND services_OwnsBooking(BookingId, WebUserId);
    CALL vems_AddServices_GetCategoriesAndServicesForBooking(BookingId, WebUserId);
END//

-- A service order for its edit form (SoDetails) and its category's service types.
CREATE OR REPLACE PROCEDURE vems_AddServices_EditSoData(SoId INT)
BEGIN
    SELECT o.ID AS ServiceOrderId, o.BookingID AS BookingId, o.CategoryID AS CategoryId, c.Description AS Category, IFNULL(o.ServiceTypeID, 0) AS ServiceTypeId,
        o.TimeStart, o.TimeEnd, o.EstimatedCount, o.ChangeCounter, c.ResourceCategoryTypeCode
    FROM tblServiceOrder o JOIN tblCategory c ON c.ID = o.CategoryID WHERE o.ID = SoId;
    SELECT x.ServiceTypeID AS CategoryServiceId, t.Description AS ServiceTypeDescription
    FROM tblServiceOrder o JOIN tblCategoryService x ON x.CategoryID = o.CategoryID JOIN tblServiceType t ON t.ID = x.ServiceTypeID
    WHERE o.ID = SoId ORDER BY t.Description;
END//

-- A line for its edit form (SodDetails, with its resource's rules), its resource's images, the attendee fields its category
-- requires, its resource groups and all their items (ServiceOrderDetailId: this line's when picked, else 0).
CREATE OR REPLACE PROCEDURE vems_AddServices_EditSodData(SodId INT)
BEGIN
    SELECT d.ID AS ServiceOrderDetailId, d.ServiceOrderID AS ServiceOrderId, o.BookingID AS BookingId, d.ResourceID AS ResourceId,
        IF(c.ResourceCategoryTypeCode = 'ATT', IFNULL(d.AttendeeName, ''), IFNULL(r.Description, '')) AS ResourceDescription, d.Quantity,
        IFNULL(d.SpecialInstructions, '') AS SpecialInstructions, IFNULL(d.Notes, '') AS Notes, d.ChangeCounter, c.ResourceCategoryTypeCode AS CategoryCode,
        IFNULL(r.MinQuantity, 0) AS MinQuantity, IFNULL(r.MaintainInventory, 0) AS MaintainInventory, IFNULL(r.Quantity, 0) AS QuantityAvailable,
        d.AttendeeName, d.CompanyName, d.EmailAddress, d.Phone, d.ExternalAttendee, d.ExternalReference, o.CategoryID AS CategoryId
    FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID JOIN tblCategory c ON c.ID = o.CategoryID
        LEFT JOIN tblResource r ON r.ID = d.ResourceID
    WHERE d.ID = SodId;
    SELECT i.ID AS Id, i.Description, i.LongDescription, i.IsImage, i.BinaryData, 1 AS FromImageTable
    FROM tblServiceOrderDetail d JOIN tblResource r ON r.ID = d.ResourceID JOIN tblImage i ON i.ID = r.ImageID WHERE d.ID = SodId;
    SELECT c.CompanyNameRequired, c.EmailRequired, c.PhoneRequired
    FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID JOIN tblCategory c ON c.ID = o.CategoryID WHERE d.ID = SodId;
    SELECT g.ResourceID AS ResourceId, g.SeqNo, g.ID AS Id, g.Description, g.MinPick, g.MaxPick
    FROM tblServiceOrderDetail d JOIN tblResourceGroup g ON g.ResourceID = d.ResourceID WHERE d.ID = SodId ORDER BY g.SeqNo;
    SELECT i.ResourceGroupID AS ResourceGroupId, IF(x.ServiceOrderDetailID IS NULL, 0, d.ID) AS ServiceOrderDetailId, i.SeqNo, i.ID AS Id, i.Description, i.Notes
    FROM tblServiceOrderDetail d JOIN tblResourceGroup g ON g.ResourceID = d.ResourceID JOIN tblResourceItem i ON i.ResourceGroupID = g.ID
        LEFT JOIN tblServiceOrderDetailItem x ON x.ServiceOrderDetailID = d.ID AND x.ResourceItemID = i.ID
    WHERE d.ID = SodId ORDER BY i.SeqNo;
END//

-- Changes a service order's service type, times (their time of day on the booking's day) and count when ChangeCounter is
-- the stored one (Success 1, else 0); returns the booking's categories and orders.
CREATE OR REPLACE PROCEDURE vems_AddServices_UpdateSO(ServiceOrderId INT, ServiceId INT, TimeStart DATETIME, TimeEnd DATETIME, estimatedCount INT,
    ChangeCounter INT, BookingId INT, AuditName VARCHAR(50), WebUserId INT, OUT InventoryViolationCount INT, OUT Success INT)
BEGIN
    SET InventoryViolationCount = 0;
    UPDATE tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID
    SET o.ServiceTypeID = NULLIF(ServiceId, 0), o.TimeStart = TIMESTAMP(DATE(b.TimeEventStart), TIME(TimeStart)),
        o.TimeEnd = TIMESTAMP(DATE(b.TimeEventStart), TIME(TimeEnd)), o.EstimatedCount = estimatedCount, o.ChangeCounter = o.ChangeCounter + 1, o.AuditName = AuditName
    WHERE o.ID = ServiceOrderId AND o.BookingID = BookingId AND o.ChangeCounter = ChangeCounter AND o.Cancelled = 0
        AND services_OwnsBooking(BookingId, WebUserId) AND services_PastCutoff(o.CategoryID, b.TimeEventStart) = 0;
    SET Success = ROW_COUNT();
    CALL vems_AddServices_GetCategoriesAndServicesForBooking(BookingId, WebUserId);
END//

-- Changes a line's amount, instructions and item picks (SodItemsXml: <ris><ri id=".."/></ris>) when ChangeCounter is the
-- stored one (Success 1, else 0); an amount above what an inventory resource has left is cut down to it.
CREATE OR REPLACE PROCEDURE vems_AddServices_UpdateSod(ServiceOrderDetailId INT, Quantity DOUBLE, SpecialInstructions TEXT, AuditName VARCHAR(50),
    ChangeCounter INT, BookingId INT, WebUserId INT, CategoryCode VARCHAR(3), SodItemsXml MEDIUMTEXT, OUT InventoryViolationCount INT,
    OUT RoomExclusionViolation INT, OUT Success INT)
BEGIN
    DECLARE k INT DEFAULT 1;
    DECLARE m INT DEFAULT IFNULL(ExtractValue(SodItemsXml, 'count(//ri)'), 0);
    DECLARE amount, left_ DECIMAL(12,2);
    SET InventoryViolationCount = 0, RoomExclusionViolation = 0, amount = Quantity;
    SELECT GREATEST(r.Quantity - IFNULL((SELECT SUM(x.Quantity) FROM tblServiceOrderDetail x JOIN tblServiceOrder o ON o.ID = x.ServiceOrderID
            JOIN tblBooking b2 ON b2.ID = o.BookingID JOIN tblStatus s ON s.ID = b2.StatusID
            WHERE x.ResourceID = r.ID AND x.ID <> d.ID AND x.Cancelled = 0 AND o.Cancelled = 0 AND s.StatusTypeID <> -12
                AND b2.GMTStartTime < b.GMTEndTime AND b2.GMTEndTime > b.GMTStartTime), 0), 0)
    INTO left_ FROM tblServiceOrderDetail d JOIN tblResource r ON r.ID = d.ResourceID JOIN tblBooking b ON b.ID = BookingId
    WHERE d.ID = ServiceOrderDetailId AND r.MaintainInventory = 1;
    IF left_ IS NOT NULL AND amount > left_ THEN
        SET amount = left_, InventoryViolationCount = 1;
    END IF;
    UPDATE tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID JOIN tblBooking b ON b.ID = o.BookingID
    SET d.Quantity = amount, d.SpecialInstructions = SpecialInstructions, d.ChangeCounter = d.ChangeCounter + 1, d.AuditName = AuditName
    WHERE d.ID = ServiceOrderDetailId AND o.BookingID = BookingId AND d.ChangeCounter = ChangeCounter AND d.Cancelled = 0
        AND services_OwnsBooking(BookingId, WebUserId) AND services_PastCutoff(o.CategoryID, b.TimeEventStart) = 0;
    SET Success = ROW_COUNT();
    IF Success = 1 AND SodItemsXml IS NOT NULL THEN
        DELETE x FROM tblServiceOrderDetailItem x WHERE x.ServiceOrderDetailID = ServiceOrderDetailId;
        WHILE k <= m DO
            INSERT IGNORE INTO tblServiceOrderDetailItem (ServiceOrderDetailID, ResourceItemID) VALUES (ServiceOrderDetailId, ExtractValue(SodItemsXml, '//ri[$k]/@id'));
            SET k = k + 1;
        END WHILE;
    END IF;
    CALL vems_AddServices_GetCategoriesAndServicesForBooking(BookingId, WebUserId);
END//

-- Attendees: adds one to the category's order on the booking (made when the booking has none) and returns the order's
-- attendees; changes one (when changeCounter is the stored one); lists the reservation's other bookings offering the
-- category; copies the booking's attendees of the category to the bookings of BookingsXml.
CREATE OR REPLACE PROCEDURE vems_AddServices_AddAttendee(BookingId INT, CategoryId INT, WebUserId INT, AuditName VARCHAR(50), AttendeeName VARCHAR(255),
    Email VARCHAR(255), CompanyName VARCHAR(255), Phone VARCHAR(50), Notes TEXT, ExternalAttendee TINYINT(1))
BEGIN
    DECLARE so INT;
    IF services_OwnsBooking(BookingId, WebUserId) THEN
        SELECT o.ID INTO so FROM tblServiceOrder o WHERE o.BookingID = BookingId AND o.CategoryID = CategoryId AND o.Cancelled = 0 ORDER BY o.ID LIMIT 1;
        IF so IS NULL THEN
            INSERT INTO tblServiceOrder (BookingID, CategoryID, AuditName) VALUES (BookingId, CategoryId, AuditName);
            SET so = LAST_INSERT_ID();
        END IF;
        INSERT INTO tblServiceOrderDetail (ServiceOrderID, ResourceID, Quantity, SeqNo, AttendeeName, EmailAddress, CompanyName, Phone, Notes, ExternalAttendee, AuditName)
        SELECT so, 0, 1, IFNULL(MAX(d.SeqNo), 0) + 100, AttendeeName, Email, CompanyName, Phone, Notes, IFNULL(ExternalAttendee, 0), AuditName
        FROM tblServiceOrderDetail d WHERE d.ServiceOrderID = so;
    END IF;
    SELECT d.ID AS ServiceOrderDetailId, d.ServiceOrderID AS ServiceOrderId, d.AttendeeName AS ResourceDescription, d.AttendeeName, d.CompanyName,
        d.EmailAddress, d.Phone, d.Notes, d.ExternalAttendee, d.ChangeCounter
    FROM tblServiceOrderDetail d WHERE d.ServiceOrderID = so AND d.Cancelled = 0 ORDER BY d.SeqNo;
END//

CREATE OR REPLACE PROCEDURE vems_AddServices_UpdateAttendee(BookingId INT, WebUserId INT, AuditName VARCHAR(50), AttendeeName VARCHAR(255), Email VARCHAR(255),
    CompanyName VARCHAR(255), Phone VARCHAR(50), Notes TEXT, ExternalAttendee TINYINT(1), sodId INT, changeCounter INT)
BEGIN
    UPDATE tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID
    SET d.AttendeeName = AttendeeName, d.EmailAddress = Email, d.CompanyName = CompanyName, d.Phone = Phone, d.Notes = Notes,
        d.ExternalAttendee = IFNULL(ExternalAttendee, 0), d.ChangeCounter = d.ChangeCounter + 1, d.AuditName = AuditName
    WHERE d.ID = sodId AND o.BookingID = BookingId AND d.ChangeCounter = changeCounter AND services_OwnsBooking(BookingId, WebUserId);
    CALL vems_AddServices_GetCategoriesAndServicesForBooking(BookingId, WebUserId);
END//

CREATE OR REPLACE PROCEDURE vems_AddServices_GetAdditionalBookingsForAttendees(CategoryId INT, BookingId INT, WebUserId INT)
BEGIN
    CALL vems_AddServices_GetCategoriesAndServicesForBooking(BookingId, WebUserId);
    SELECT o.ID AS BookingId, o.EventName, o.TimeEventStart, o.TimeEventEnd, CONCAT(u.Description, ' - ', m.Description) AS Location
    FROM tblBooking b JOIN tblBooking o ON o.ReservationID = b.ReservationID AND o.ID <> b.ID JOIN tblReservation r ON r.ID = o.ReservationID
        JOIN tblRoom m ON m.ID = o.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
        JOIN tblWebTemplateCategory t ON t.TemplateID = r.WebTemplateID AND t.CategoryID = CategoryId
    WHERE b.ID = BookingId AND services_OwnsBooking(o.ID, WebUserId) AND services_AtBuilding(CategoryId, m.BuildingID)
    ORDER BY o.TimeEventStart;
END//

CREATE OR REPLACE PROCEDURE vems_AddServices_AddAttendeesToAdditionalBookings(CategoryId INT, BookingId INT, WebUserId INT, AuditName VARCHAR(50), BookingsXml MEDIUMTEXT)
BEGIN
    DECLARE bi INT DEFAULT 1;
    DECLARE bn INT DEFAULT IFNULL(ExtractValue(BookingsXml, 'count(//booking)'), 0);
    DECLARE booking, so INT;
    WHILE bi <= bn DO
        SET booking = ExtractValue(BookingsXml, '//booking[$bi]/@id'), so = NULL;
        IF booking <> BookingId AND services_OwnsBooking(booking, WebUserId) AND services_OwnsBooking(BookingId, WebUserId) THEN
            SELECT o.ID INTO so FROM tblServiceOrder o WHERE o.BookingID = booking AND o.CategoryID = CategoryId AND o.Cancelled = 0 ORDER BY o.ID LIMIT 1;
            IF so IS NULL THEN
                INSERT INTO tblServiceOrder (BookingID, CategoryID, AuditName) VALUES (booking, CategoryId, AuditName);
                SET so = LAST_INSERT_ID();
            END IF;
            INSERT INTO tblServiceOrderDetail (ServiceOrderID, ResourceID, Quantity, SeqNo, AttendeeName, EmailAddress, CompanyName, Phone, Notes, ExternalAttendee, AuditName)
            SELECT so, 0, 1, d.SeqNo, d.AttendeeName, d.EmailAddress, d.CompanyName, d.Phone, d.Notes, d.ExternalAttendee, AuditName
            FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID
            WHERE o.BookingID = BookingId AND o.CategoryID = CategoryId AND o.Cancelled = 0 AND d.Cancelled = 0
                AND NOT EXISTS (SELECT 1 FROM tblServiceOrderDetail e WHERE e.ServiceOrderID = so AND e.Cancelled = 0 AND e.AttendeeName <=> d.AttendeeName
                    AND e.EmailAddress <=> d.EmailAddress);
        END IF;
        SET bi = bi + 1;
    END WHILE;
    CALL services_AvailableCategories(BookingId);
    CALL services_ServiceOrders(BookingId, WebUserId);
END//

-- Service questions: with ServiceOrderId those of the order's category and the order's answers, and whether the web user may
-- still change the order; else the reservation's questions (its template's, ParentTypeID -42) and its answers.
CREATE OR REPLACE PROCEDURE vems_UserDefinedFields_GetForViewing(ReservationId INT, WebUserId INT, ServiceOrderId INT)
BEGIN
    IF IFNULL(ServiceOrderId, -1) > 0 THEN
        SELECT d.ID AS Id, IFNULL(d.Prompt, d.Description) AS Prompt, d.FieldType, IFNULL(d.DefaultValue, '') AS DefaultValue, d.Required, d.Multiline,
            d.AllowMultiSelect, d.Sequence, d.CategoryID AS CategoryId, d.ParentTypeID AS ParentTypeId
        FROM tblServiceOrder o JOIN tblUDFDefinition d ON d.CategoryID = o.CategoryID AND d.ParentTypeID = -46 WHERE o.ID = ServiceOrderId ORDER BY d.Sequence;
        SELECT a.UDFTypeID, a.FieldValue, IFNULL(d.Prompt, d.Description) AS Prompt
        FROM tblUDFAnswer a JOIN tblUDFDefinition d ON d.ID = a.UDFTypeID WHERE a.ParentID = ServiceOrderId AND a.ParentTypeID = -46 ORDER BY d.Sequence;
        SELECT services_OwnsBooking(o.BookingID, WebUserId) AND services_PastCutoff(o.CategoryID, b.TimeEventStart) = 0 AS AllowServiceOrderEdit
        FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID WHERE o.ID = ServiceOrderId;
    ELSE
        SELECT d.ID AS Id, IFNULL(d.Prompt, d.Description) AS Prompt, d.FieldType, IFNULL(d.DefaultValue, '') AS DefaultValue, d.Required, d.Multiline,
            d.AllowMultiSelect, d.Sequence, d.CategoryID AS CategoryId, d.ParentTypeID AS ParentTypeId
        FROM tblReservation r JOIN tblWebTemplateUDF t ON t.TemplateID = r.WebTemplateID JOIN tblUDFDefinition d ON d.ID = t.UDFTypeID AND d.ParentTypeID = -42
        WHERE r.ID = ReservationId ORDER BY d.Sequence;
        SELECT a.UDFTypeID, a.FieldValue FROM tblUDFAnswer a WHERE a.ParentID = ReservationId AND a.ParentTypeID = -42;
    END IF;
END//

-- Edit services: the categories offered to the booking (PastCutOff), the booking (only for the web user who made its
-- reservation), its service orders, their question answers, its template's parameters and the resources it may have.
CREATE OR REPLACE PROCEDURE webapp_EditServices_LoadData(BookingId INT, WebUserId INT)
BEGIN
    CALL services_AvailableCategories(BookingId);
    SELECT b.SetupCount, IFNULL(r.WebTemplateID, 0) AS WebTemplateId, b.TimeEventStart, b.TimeEventEnd, b.ReservationID AS ReservationId, r.EventName,
        IFNULL(r.BillingReference, '') AS BillingReference, IFNULL(r.PONumber, '') AS PONumber
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID WHERE b.ID = BookingId AND r.WebUserID = WebUserId;
    CALL services_ServiceOrders(BookingId, WebUserId);
    SELECT a.ParentID AS ServiceOrderID, a.FieldValue, a.UDFTypeID
    FROM tblUDFAnswer a JOIN tblServiceOrder o ON o.ID = a.ParentID WHERE a.ParentTypeID = -46 AND o.BookingID = BookingId AND o.Cancelled = 0;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p JOIN tblReservation r ON r.WebTemplateID = p.TemplateID
        JOIN tblBooking b ON b.ReservationID = r.ID WHERE b.ID = BookingId;
    SELECT b.ID AS BookingId, x.ID AS ResourceId
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblWebTemplateCategory t ON t.TemplateID = r.WebTemplateID JOIN tblResource x ON x.CategoryID = t.CategoryID
    WHERE b.ID = BookingId AND services_AtBuilding(x.CategoryID, m.BuildingID)
        AND NOT EXISTS (SELECT 1 FROM tblRoomResourceExclusion e WHERE e.RoomID = b.RoomID AND e.ResourceID = x.ID);
END//

-- Cancel services: the reservation (only for the web user who made it) and the categories of its service orders; a
-- category's orders with their bookings; cancels the orders of ServiceOrderXml (<sos><so id=".."/></sos>) and returns
-- the orders cancelled, then the categories left.
CREATE OR REPLACE PROCEDURE webapp_CancelServices_LoadData(ReservationId INT, WebUserId INT)
BEGIN
    SELECT r.EventName FROM tblReservation r WHERE r.ID = ReservationId AND r.WebUserID = WebUserId;
    SELECT c.ID AS CategoryId, c.Description AS CategoryDescription
    FROM tblCategory c WHERE EXISTS (SELECT 1 FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID JOIN tblReservation r ON r.ID = b.ReservationID
        WHERE o.CategoryID = c.ID AND o.Cancelled = 0 AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId)
    ORDER BY c.WebSequence, c.Description;
END//

CREATE OR REPLACE PROCEDURE webapp_CancelServices_GetServiceOrders(ReservationId INT, CategoryId INT, WebUserId INT)
BEGIN
    SELECT o.ID AS ServiceOrderId, b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, b.TimeEventStart AS EventStart, b.TimeEventEnd AS EventEnd,
        CONCAT(u.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location, IFNULL(z.Abbreviation, '') AS TimeZone,
        IFNULL(e.Description, '') AS EventType, IFNULL(o.TimeStart, b.TimeEventStart) AS ServiceStartTime, IFNULL(o.TimeEnd, b.TimeEventEnd) AS ServiceEndTime
    FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblEventType e ON e.ID = b.EventTypeID
    WHERE b.ReservationID = ReservationId AND o.CategoryID = CategoryId AND o.Cancelled = 0 AND r.WebUserID = WebUserId
    ORDER BY b.TimeEventStart;
END//

CREATE OR REPLACE PROCEDURE webapp_CancelServices_CancelSos(ServiceOrderXml MEDIUMTEXT, AuditName VARCHAR(50), ReservationId INT, WebUserId INT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(ServiceOrderXml, 'count(//so)'), 0);
    CREATE OR REPLACE TEMPORARY TABLE tmpCancelledSos (ServiceOrderId INT);
    WHILE i <= n DO
        INSERT INTO tmpCancelledSos SELECT o.ID FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID JOIN tblReservation r ON r.ID = b.ReservationID
        WHERE o.ID = ExtractValue(ServiceOrderXml, '//so[$i]/@id') AND b.ReservationID = ReservationId AND r.WebUserID = WebUserId AND o.Cancelled = 0;
        SET i = i + 1;
    END WHILE;
    UPDATE tblServiceOrder o JOIN tmpCancelledSos t ON t.ServiceOrderId = o.ID SET o.Cancelled = 1, o.AuditName = AuditName;
    UPDATE tblServiceOrderDetail d JOIN tmpCancelledSos t ON t.ServiceOrderId = d.ServiceOrderID SET d.Cancelled = 1, d.AuditName = AuditName;
    SELECT t.ServiceOrderId FROM tmpCancelledSos t;
    SELECT c.ID AS CategoryId, c.Description AS CategoryDescription, (SELECT COUNT(*) FROM tmpCancelledSos) AS CancelledCount
    FROM tblCategory c WHERE EXISTS (SELECT 1 FROM tblServiceOrder o JOIN tblBooking b ON b.ID = o.BookingID
        WHERE o.CategoryID = c.ID AND o.Cancelled = 0 AND b.ReservationID = ReservationId)
    ORDER BY c.WebSequence, c.Description;
END//

-- Category availability: the template's categories with their cutoff rules and the buildings offering each (a category
-- without building rows: every building of the reservation, or of the template's rooms).
CREATE OR REPLACE PROCEDURE vems_CategoryAvailability_LoadData(WebTemplateId INT, ReservationId INT)
BEGIN
    SELECT c.ID AS Id, c.Description, c.ResourceCategoryTypeCode, c.UseCutoff, c.CutoffTime, c.CutoffDays, c.CutoffHours
    FROM tblWebTemplateCategory t JOIN tblCategory c ON c.ID = t.CategoryID
    WHERE t.TemplateID = IF(IFNULL(ReservationId, -1) > 0, (SELECT r.WebTemplateID FROM tblReservation r WHERE r.ID = ReservationId), WebTemplateId)
    ORDER BY c.WebSequence, c.Description;
    SELECT DISTINCT c.ID AS CategoryId, u.ID AS BuildingId, u.BuildingCode, u.Description, u.Description AS BuildingDescription
    FROM tblWebTemplateCategory t JOIN tblCategory c ON c.ID = t.CategoryID
        JOIN tblBuilding u ON EXISTS (SELECT 1 FROM tblCategoryBuilding x WHERE x.CategoryID = c.ID AND x.BuildingID = u.ID)
            OR (NOT EXISTS (SELECT 1 FROM tblCategoryBuilding x WHERE x.CategoryID = c.ID)
                AND u.ID IN (SELECT m.BuildingID FROM tblRoom m LEFT JOIN tblRoomWebTemplate w ON w.RoomID = m.ID LEFT JOIN tblBooking b ON b.RoomID = m.ID
                    WHERE IF(IFNULL(ReservationId, -1) > 0, b.ReservationID = ReservationId, w.TemplateID = t.TemplateID)))
    WHERE t.TemplateID = IF(IFNULL(ReservationId, -1) > 0, (SELECT r.WebTemplateID FROM tblReservation r WHERE r.ID = ReservationId), WebTemplateId)
    ORDER BY u.Description;
END//

-- A resource's details (price, amount, serves, minimum), the contents of a package, its groups and items, its image.
CREATE OR REPLACE PROCEDURE webapp_Common_ResourceDetails(ResourceId INT, RatePlanId INT)
BEGIN
    SELECT r.ID AS ResourceId, r.Description, c.Description AS Category, r.Price, r.Quantity, r.Serves, r.MinQuantity, r.MaintainInventory, r.Notes, r.Alert
    FROM tblResource r JOIN tblCategory c ON c.ID = r.CategoryID WHERE r.ID = ResourceId;
    SELECT p.ResourceID, x.Description AS ResourceDescription, p.Quantity FROM tblPackageResource p JOIN tblResource x ON x.ID = p.ResourceID WHERE p.PackageID = ResourceId;
    SELECT g.ResourceID AS ResourceId, g.SeqNo, g.ID AS Id, g.Description, g.MinPick, g.MaxPick FROM tblResourceGroup g WHERE g.ResourceID = ResourceId ORDER BY g.SeqNo;
    SELECT i.ResourceGroupID AS ResourceGroupId, i.SeqNo, i.ID AS Id, i.Description, i.Notes
    FROM tblResourceItem i JOIN tblResourceGroup g ON g.ID = i.ResourceGroupID WHERE g.ResourceID = ResourceId ORDER BY i.SeqNo;
    SELECT i.ID AS Id, i.Description, i.LongDescription, i.IsImage, i.BinaryData, 1 AS FromImageTable
    FROM tblResource r JOIN tblImage i ON i.ID = r.ImageID WHERE r.ID = ResourceId;
END//

-- The outside ordering service: what its order form is sent (the key of the web user who made the reservation and the
-- booking's event), the name of the provider that takes a category's orders for the web user's booking, and an order id
-- recorded on a line.
CREATE OR REPLACE PROCEDURE vems_AddServices_ExternalCategoryData(BookingId INT, CategoryId INT)
BEGIN
    SELECT u.EmailAddress AS UserKey, u.UserName, b.ID AS BookingId, b.EventName, DATE_FORMAT(b.TimeEventStart, '%Y-%m-%d') AS EventDate,
        DATE_FORMAT(b.TimeEventStart, '%H:%i') AS StartTime, DATE_FORMAT(b.TimeEventEnd, '%H:%i') AS EndTime, b.SetupCount AS Attendance,
        CONCAT(g.Description, ' - ', COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description)) AS Location, c.Description AS CategoryDescription
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN sWebUser u ON u.WebUserID = r.WebUserID JOIN tblRoom m ON m.ID = b.RoomID
        JOIN tblBuilding g ON g.ID = m.BuildingID JOIN tblCategory c ON c.ID = CategoryId
    WHERE b.ID = BookingId;
END//

CREATE OR REPLACE PROCEDURE vems_ExternalServiceListener_LoadData(BookingId INT, CategoryId INT, WebUserId INT)
BEGIN
    SELECT c.ExternalServiceProvider FROM tblCategory c
    WHERE c.ID = CategoryId AND c.ExternalService = 1 AND c.ExternalServiceProvider IS NOT NULL AND services_OwnsBooking(BookingId, WebUserId);
END//

CREATE OR REPLACE PROCEDURE vems_ExternalServiceListener_Update(SodId INT, ExternalReference VARCHAR(255), Notes TEXT, AuditName VARCHAR(50))
BEGIN
    UPDATE tblServiceOrderDetail d SET d.ExternalReference = ExternalReference, d.SpecialInstructions = Notes, d.ChangeCounter = d.ChangeCounter + 1,
        d.AuditName = AuditName
    WHERE d.ID = SodId;
END//

-- Service-only booking edit: the booking (only for the web user who made its reservation), the event types, its service
-- orders; saves a booking's name, type, attendance, room, times and setup when ChangeCounter is the stored one (the event
-- times local to the room's building, its reserved and GMT times taking the room's setup and teardown around them;
-- EditViolation 6: changed since it was read; where the template validates the setup (its rule 1 or 2, else the
-- setting's): 10 the room lacks the setup, 3 attendance above its capacity, 7 below its minimum).
CREATE OR REPLACE PROCEDURE vems_EditServiceOnlyBooking_LoadData(ReservationId INT, BookingId INT, WebUserId INT)
BEGIN
    IF EXISTS (SELECT 1 FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID WHERE b.ID = BookingId AND b.ReservationID = ReservationId
        AND r.WebUserID = WebUserId) THEN
        SELECT b.ChangeCounter, b.RoomID AS RoomId, b.SetupCount, IFNULL(b.SetupTypeID, 0) AS SetupTypeId, b.EventName, IFNULL(b.EventTypeID, 0) AS EventTypeId,
            b.TimeEventStart, b.TimeEventEnd, COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description) AS TempRoomDescription
        FROM tblBooking b JOIN tblRoom m ON m.ID = b.RoomID WHERE b.ID = BookingId;
        SELECT e.ID, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 ORDER BY e.Description;
        CALL services_ServiceOrders(BookingId, WebUserId);
    END IF;
END//

CREATE OR REPLACE PROCEDURE vems_EditBooking_Save(BookingId INT, EventName VARCHAR(255), EventTypeId INT, Attendance INT, RoomId INT, EventStart DATETIME,
    EventEnd DATETIME, SetupTypeId INT, ChangeCounter INT, TempRoomDescription VARCHAR(255), AuditName VARCHAR(50), OUT Success TINYINT(1), OUT EditViolation INT)
BEGIN
    DECLARE vRule, vMin, vMax, vBias, vSetup, vTeardown INT;
    SELECT COALESCE(MAX(CAST(p.ParameterValue AS INT)), (SELECT g.Number FROM tblRegistry g WHERE g.KeyValue = 'VEMS_Reservations_SetupValidationRule'), 0) INTO vRule
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID
        LEFT JOIN tblWebTemplateParameter p ON p.TemplateID = r.WebTemplateID AND p.ParameterName = 'VEMS_Reservations_SetupValidationRule'
    WHERE b.ID = BookingId;
    SELECT MIN(s.MinCapacity), MAX(s.Capacity) INTO vMin, vMax FROM tblRoomSetup s WHERE s.RoomID = RoomId AND s.SetupTypeID = SetupTypeId;
    SELECT CAST(m.SetupHours * 60 AS INT), CAST(m.TeardownHours * 60 AS INT), IFNULL(z.MinuteBias, 0) INTO vSetup, vTeardown, vBias
    FROM tblRoom m JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID WHERE m.ID = RoomId;
    SET Success = 0;
    SET EditViolation = CASE WHEN NOT EXISTS (SELECT 1 FROM tblBooking b WHERE b.ID = BookingId AND b.ChangeCounter = ChangeCounter) THEN 6
        WHEN IFNULL(SetupTypeId, 0) <= 0 OR vRule NOT IN (1, 2) THEN 0 WHEN vMax IS NULL THEN 10 WHEN Attendance > vMax THEN 3 WHEN Attendance < vMin THEN 7 ELSE 0 END;
    IF EditViolation = 0 THEN
        UPDATE tblBooking b
        SET b.TimeBookingStart = EventStart - INTERVAL vSetup MINUTE, b.TimeBookingEnd = EventEnd + INTERVAL vTeardown MINUTE,
            b.GMTStartTime = EventStart - INTERVAL vSetup MINUTE - INTERVAL vBias MINUTE, b.GMTEndTime = EventEnd + INTERVAL vTeardown MINUTE - INTERVAL vBias MINUTE,
            b.EventName = EventName, b.EventTypeID = NULLIF(EventTypeId, 0), b.SetupCount = Attendance, b.RoomID = RoomId, b.TimeEventStart = EventStart,
            b.TimeEventEnd = EventEnd, b.SetupTypeID = NULLIF(SetupTypeId, 0), b.TempRoomDescription = IFNULL(NULLIF(TempRoomDescription, ''), b.TempRoomDescription),
            b.ChangeCounter = b.ChangeCounter + 1, b.AuditName = AuditName
        WHERE b.ID = BookingId AND b.ChangeCounter = ChangeCounter;
        SET Success = ROW_COUNT() = 1;
        SET EditViolation = IF(Success, 0, 6);
    END IF;
END//

DELIMITER ;
