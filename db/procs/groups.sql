-- Procedures of group check-in (GroupCheckin.aspx via GroupsDatabase, 025). The group of a web user is the
-- group whose ExternalReference is the user's; its check-in of a day is the tblGroupCheckIn row of that day
-- (building and booking checked into), checked in while that booking's CheckedIn is set, checked out after.
DELIMITER //

-- The user's group with its check-in state of the day (IsCheckedIn: -1 never, 0 checked in, 1 checked out;
-- CanCheckIn: the user's security template holds the check-in role), then the group's bookings of the day
-- (columns as Booking.Load reads them, DRS_CheckedIn the booking's check-in), not cancelled.
CREATE OR REPLACE PROCEDURE vems_GroupCheckin_LoadData(IN WebUserId INT, IN Today DATETIME)
BEGIN
    DECLARE vGroupId, vBuildingId, vIsCheckedIn INT DEFAULT 0;
    DECLARE vCanCheckIn TINYINT(1) DEFAULT 0;
    SELECT MIN(g.ID) INTO vGroupId FROM tblGroup g JOIN sWebUser w ON w.ExternalReference = g.ExternalReference
    WHERE w.WebUserID = WebUserId AND w.ExternalReference <> '' AND g.Active = 1;
    SET vCanCheckIn = EXISTS (SELECT 1 FROM sWebUser w JOIN sSecurityTemplateRole r ON r.TemplateID = w.TemplateID
        WHERE w.WebUserID = WebUserId AND r.RoleName = 'allowcheckin');
    SELECT IFNULL(MAX(c.BuildingID), 0), IFNULL(MAX(IF(b.CheckedIn = 1, 0, 1)), -1) INTO vBuildingId, vIsCheckedIn
    FROM tblGroupCheckIn c LEFT JOIN tblBooking b ON b.ID = c.BookingID WHERE c.GroupID = vGroupId AND c.CheckInDate = DATE(Today);

    SELECT g.ID AS GroupId, g.GroupName, vBuildingId AS CheckedIntoBuildingId, vCanCheckIn AS CanCheckIn, vIsCheckedIn AS IsCheckedIn,
        IFNULL(u.Description, '') AS BuildingDescription
    FROM tblGroup g LEFT JOIN tblBuilding u ON u.ID = vBuildingId WHERE g.ID = vGroupId;
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, r.GroupID AS GroupId, s.Description AS Status, s.StatusTypeID AS StatusTypeId,
        b.StatusID AS StatusId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.BuildingID AS BuildingId, u.BuildingCode,
        u.Description AS BuildingDescription, z.Abbreviation AS Timezone, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.CheckedIn AS DRS_CheckedIn
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblGroup g ON g.ID = r.GroupID JOIN tblStatus s ON s.ID = b.StatusID
        JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE r.GroupID = vGroupId AND b.TimeEventStart >= DATE(Today) AND b.TimeEventStart < DATE(Today) + INTERVAL 1 DAY AND s.StatusTypeID <> -12
    ORDER BY b.TimeEventStart;
END//

-- Checks the group in at the building of the booking, or, when it is checked in that day, out of the booking
-- it checked into; gives the booking (as Booking.Load reads it).
CREATE OR REPLACE PROCEDURE vems_LocateGroup_ToggleCheckin(IN GroupId INT, IN BuildingId INT, IN BookingId INT, IN TodayForUser DATETIME,
    IN WebUserId INT, IN AuditName VARCHAR(50))
BEGIN
    DECLARE vBookingId INT DEFAULT NULL;
    DECLARE vCheckedIn TINYINT(1) DEFAULT 0;
    SELECT MAX(c.BookingID), IFNULL(MAX(b.CheckedIn), 0) INTO vBookingId, vCheckedIn FROM tblGroupCheckIn c LEFT JOIN tblBooking b ON b.ID = c.BookingID
    WHERE c.GroupID = GroupId AND c.CheckInDate = DATE(TodayForUser);
    IF vCheckedIn = 1 THEN
        UPDATE tblBooking b SET b.CheckedIn = 0 WHERE b.ID = vBookingId;
        UPDATE tblGroupCheckIn c SET c.AuditName = AuditName WHERE c.GroupID = GroupId AND c.CheckInDate = DATE(TodayForUser);
    ELSE
        REPLACE INTO tblGroupCheckIn (GroupID, CheckInDate, BuildingID, BookingID, AuditName) VALUES (GroupId, DATE(TodayForUser), BuildingId, BookingId, AuditName);
        UPDATE tblBooking b SET b.CheckedIn = 1 WHERE b.ID = BookingId;
    END IF;

    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, r.GroupID AS GroupId, s.Description AS Status, s.StatusTypeID AS StatusTypeId,
        b.StatusID AS StatusId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.BuildingID AS BuildingId, u.BuildingCode,
        u.Description AS BuildingDescription, z.Abbreviation AS Timezone, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.CheckedIn AS DRS_CheckedIn
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID LEFT JOIN tblGroup g ON g.ID = r.GroupID JOIN tblStatus s ON s.ID = b.StatusID
        JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE b.ID = BookingId;
END//

DELIMITER ;
