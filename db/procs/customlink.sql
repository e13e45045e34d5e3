-- Procedures of the custom link generator (GenerateCustomLink.aspx through FacilitiesDatabase, 010, and GroupsDatabase,
-- 025): the items of the filter picked, bound to its drop-downs (first column the value, second the text). ZeroDisplayOnWeb
-- 1 gives only what is shown on the web (DisplayOnWeb, where the table has it), 0 everything.
DELIMITER //

CREATE OR REPLACE PROCEDURE vems_CustomLinkGenerator_Buildings(IN ZeroDisplayOnWeb INT)
BEGIN
    SELECT b.ID AS Id, b.Description
    FROM tblBuilding b WHERE IFNULL(ZeroDisplayOnWeb, 1) = 0 OR b.DisplayOnWeb = 1 ORDER BY b.Description;
END//

CREATE OR REPLACE PROCEDURE vems_CustomLinkGenerator_GetRooms(IN buildingId INT, IN ZeroDisplayOnWeb INT)
BEGIN
    SELECT r.ID AS Id, r.Description
    FROM tblRoom r WHERE r.BuildingID = buildingId AND (IFNULL(ZeroDisplayOnWeb, 1) = 0 OR r.DisplayOnWeb = 1) ORDER BY r.Description;
END//

-- filterType as the page's FilterTypes: 4 event types, 5 statuses, 6 group types (which have no DisplayOnWeb).
CREATE OR REPLACE PROCEDURE vems_CustomLinkGenerator_GetItems(IN ZeroDisplayOnWeb INT, IN filterType INT)
BEGIN
    SELECT x.Id, x.Description FROM (
        SELECT e.ID AS Id, e.Description FROM tblEventType e WHERE filterType = 4 AND (IFNULL(ZeroDisplayOnWeb, 1) = 0 OR e.DisplayOnWeb = 1)
        UNION ALL SELECT s.ID, s.Description FROM tblStatus s WHERE filterType = 5 AND (IFNULL(ZeroDisplayOnWeb, 1) = 0 OR s.DisplayOnWeb = 1)
        UNION ALL SELECT t.ID, t.Description FROM tblGroupType t WHERE filterType = 6) x
    ORDER BY x.Description;
END//

-- Active groups whose name holds the text searched for.
CREATE OR REPLACE PROCEDURE vems_CustomLinkGenerator_GetGroups(IN SearchFor VARCHAR(255))
BEGIN
    SELECT g.ID AS Id, g.GroupName AS Description
    FROM tblGroup g WHERE g.Active = 1 AND g.GroupName LIKE CONCAT('%', IFNULL(SearchFor, ''), '%') ORDER BY g.GroupName;
END//

DELIMITER ;
