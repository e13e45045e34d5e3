-- Procedures of the group lookup popup (GroupLookup.aspx through GroupsDatabase, 025): the groups a web user can
-- book for under a process template (sWebUserGroup), groups the user may add, adding and removing one.
DELIMITER //

-- The user's active groups for the process template, as the lookup's grid and the Group model read them (ContactId:
-- the group's default contact; phone labels from the settings). IncludeEmpty: the C# always passes false.
CREATE OR REPLACE PROCEDURE webapp_Common_GetGroupsWebUserCanBookFor(IN WebUserId INT, IN IncludeEmpty TINYINT(1), IN ProcessTemplateId INT)
BEGIN
    SELECT g.ID AS GroupId, g.GroupName, t.Description AS GroupType, g.City AS GroupCity, g.Phone AS GroupPhone,
        (SELECT r.Text FROM tblRegistry r WHERE r.KeyValue = 'DefaultPhone1Label') AS GroupPhoneLabel, g.EmailAddress AS GroupEmail, g.Fax AS GroupFax,
        (SELECT r.Text FROM tblRegistry r WHERE r.KeyValue = 'DefaultPhone2Label') AS GroupFaxLabel, g.BillingReference, g.PONumber, g.ContactsRequired,
        (SELECT MIN(c.ID) FROM tblContact c WHERE c.GroupID = g.ID AND c.IsDefault = 1 AND c.Active = 1) AS ContactId
    FROM sWebUserGroup u JOIN tblGroup g ON g.ID = u.GroupID LEFT JOIN tblGroupType t ON t.ID = g.GroupTypeID
    WHERE u.WebUserID = WebUserId AND u.ProcessTemplateID = ProcessTemplateId AND g.Active = 1
    ORDER BY g.GroupName;
END//

-- The first 100 active groups whose name contains searchText that the user has not added yet.
CREATE OR REPLACE PROCEDURE vems_GroupLookup_GetAvailableGroups(IN searchText VARCHAR(255), IN WebUserId INT)
BEGIN
    SELECT g.ID AS GroupId, g.GroupName, g.City AS GroupCity
    FROM tblGroup g
    WHERE g.Active = 1 AND g.GroupName LIKE CONCAT('%', IFNULL(searchText, ''), '%')
        AND NOT EXISTS (SELECT 1 FROM sWebUserGroup u WHERE u.WebUserID = WebUserId AND u.GroupID = g.ID)
    ORDER BY g.GroupName LIMIT 100;
END//

-- Lets the user book for the group under the process template; gives back the user's groups.
CREATE OR REPLACE PROCEDURE vems_GroupLookup_AddGroupToUser(IN GroupId INT, IN WebUserId INT, IN ProcessTemplateId INT)
BEGIN
    INSERT IGNORE INTO sWebUserGroup (WebUserID, GroupID, ProcessTemplateID) VALUES (WebUserId, GroupId, ProcessTemplateId);
    CALL webapp_Common_GetGroupsWebUserCanBookFor(WebUserId, 0, ProcessTemplateId);
END//

-- Takes the group off the user's groups for the process template; gives back the user's groups.
CREATE OR REPLACE PROCEDURE vems_GroupLookup_RemoveGroupFromUser(IN GroupId INT, IN WebUserId INT, IN ProcessTemplateId INT)
BEGIN
    DELETE u FROM sWebUserGroup u WHERE u.WebUserID = WebUserId AND u.GroupID = GroupId AND u.ProcessTemplateID = ProcessTemplateId;
    CALL webapp_Common_GetGroupsWebUserCanBookFor(WebUserId, 0, ProcessTemplateId);
END//

DELIMITER ;
