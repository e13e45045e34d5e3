-- Procedures of the booking details popup (BookingDetails.aspx and its Controls_BookingDetails panel).
DELIMITER //

-- The tooltip fields (FieldName) a security template shows.
CREATE OR REPLACE PROCEDURE vems_Common_ToolTipFields(SecurityTemplateId INT)
BEGIN
    SELECT f.FieldName FROM sSecurityTemplateToolTipField f WHERE f.TemplateID = SecurityTemplateId;
END//

-- The booking (as webapp_Common_GetBookingDetails; empty = no access); the other bookings of its reservation (with
-- EnforceDisplayOnWeb only statuses shown on the web; the filters apply when above 0); the booking's notes; the
-- holidays on the days of those bookings.
CREATE OR REPLACE PROCEDURE vems_BookingDetails_LoadData(BookingId INT, EnforceDisplayOnWeb INT, BuildingId INT, GroupTypeId INT, GroupId INT,
    EventTypeId INT, RoomId INT, StatusId INT)
BEGIN
    CALL webapp_Common_GetBookingDetails(BookingId, EnforceDisplayOnWeb, EnforceDisplayOnWeb);
    CREATE OR REPLACE TEMPORARY TABLE tmpRelated AS
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, IFNULL(r.GroupID, 0) AS GroupId, IFNULL(g.GroupTypeID, 0) AS GroupTypeId,
        s.Description AS Status, s.StatusTypeID AS StatusTypeId, b.StatusID AS StatusId, IFNULL(b.EventTypeID, 0) AS EventTypeId, b.RoomID AS RoomId, m.RoomCode,
        COALESCE(NULLIF(b.TempRoomDescription, ''), m.Description) AS RoomDescription, m.BuildingID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription,
        z.Abbreviation AS Timezone, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd
    FROM tblBooking o JOIN tblBooking b ON b.ReservationID = o.ReservationID AND b.ID <> o.ID JOIN tblReservation r ON r.ID = b.ReservationID
        JOIN tblStatus s ON s.ID = b.StatusID JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID
        LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID LEFT JOIN tblGroup g ON g.ID = r.GroupID
    WHERE o.ID = BookingId AND (IFNULL(EnforceDisplayOnWeb, 0) = 0 OR s.DisplayOnWeb = 1)
        AND (IFNULL(BuildingId, 0) <= 0 OR m.BuildingID = BuildingId) AND (IFNULL(GroupTypeId, 0) <= 0 OR g.GroupTypeID = GroupTypeId)
        AND (IFNULL(GroupId, 0) <= 0 OR r.GroupID = GroupId) AND (IFNULL(EventTypeId, 0) <= 0 OR b.EventTypeID = EventTypeId)
        AND (IFNULL(RoomId, 0) <= 0 OR b.RoomID = RoomId) AND (IFNULL(StatusId, 0) <= 0 OR b.StatusID = StatusId);
    SELECT * FROM tmpRelated;
    SELECT n.Notes FROM tblNote n WHERE n.ParentID = BookingId AND n.ParentTypeID = -44;
    SELECT h.ID AS Id, h.Date, h.Description, h.Notes, h.BuildingID AS BuildingId FROM tblHoliday h
    WHERE EXISTS (SELECT 1 FROM tmpRelated t WHERE DATE(t.TimeEventStart) = DATE(h.Date) AND h.BuildingID IN (-1, t.BuildingId));
    DROP TEMPORARY TABLE tmpRelated;
END//

DELIMITER ;
