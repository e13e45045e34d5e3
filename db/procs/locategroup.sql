-- Procedures of locate group (LocateGroup.aspx via GroupsDatabase, 025): the groups matching a name with their
-- bookings and check-in of the day, and a group's bookings of the day.
DELIMITER //

-- Active groups whose name holds the text, with the count of their bookings of the day (not cancelled) and
-- their check-in state of the day (IsCheckedIn as vems_GroupCheckin_LoadData gives it: -1 never, 0 in, 1 out).
CREATE OR REPLACE PROCEDURE vems_LocateGroup_GetGroups(IN GroupName VARCHAR(255), IN WebUserId INT, IN Today DATETIME)
BEGIN
    CREATE OR REPLACE TEMPORARY TABLE tmpLocateGroup (GroupId INT, GroupName VARCHAR(255), CountOfBookingsToday INT, IsCheckedIn INT);
    INSERT INTO tmpLocateGroup SELECT g.ID, g.GroupName,
        (SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblStatus s ON s.ID = b.StatusID
            WHERE r.GroupID = g.ID AND b.TimeEventStart >= DATE(Today) AND b.TimeEventStart < DATE(Today) + INTERVAL 1 DAY AND s.StatusTypeID <> -12),
        IFNULL((SELECT IF(b.CheckedIn = 1, 0, 1) FROM tblGroupCheckIn c LEFT JOIN tblBooking b ON b.ID = c.BookingID
            WHERE c.GroupID = g.ID AND c.CheckInDate = DATE(Today)), -1)
    FROM tblGroup g WHERE g.Active = 1 AND g.GroupName LIKE CONCAT('%', GroupName, '%');
    SELECT * FROM tmpLocateGroup t ORDER BY t.GroupName;
    DROP TEMPORARY TABLE tmpLocateGroup;
END//

-- The group's bookings of the day (columns as Booking.Load reads them, DRS_CheckedIn the booking's check-in),
-- not cancelled.
CREATE OR REPLACE PROCEDURE vems_LocateGroup_GetBookingsForGroup(IN GroupId INT, IN WebUserId INT, IN Today DATETIME)
BEGIN
    SELECT b.ID AS Id, b.ReservationID AS ReservationId, b.EventName, g.GroupName, r.GroupID AS GroupId, s.Description AS Status, s.StatusTypeID AS StatusTypeId,
        b.StatusID AS StatusId, b.RoomID AS RoomId, m.RoomCode, m.Description AS RoomDescription, m.BuildingID AS BuildingId, u.BuildingCode,
        u.Description AS BuildingDescription, z.Abbreviation AS Timezone, b.TimeEventStart, b.TimeEventEnd, b.TimeBookingStart, b.TimeBookingEnd, b.CheckedIn AS DRS_CheckedIn
    FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID JOIN tblGroup g ON g.ID = r.GroupID JOIN tblStatus s ON s.ID = b.StatusID
        JOIN tblRoom m ON m.ID = b.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID LEFT JOIN zstblTimeZone z ON z.TimeZoneID = u.TimeZoneID
    WHERE r.GroupID = GroupId AND b.TimeEventStart >= DATE(Today) AND b.TimeEventStart < DATE(Today) + INTERVAL 1 DAY AND s.StatusTypeID <> -12
    ORDER BY b.TimeEventStart;
END//

DELIMITER ;
