-- Procedures of the contact lookup popup (Contact_lookup.aspx through GroupsDatabase, 025): a group's
-- contacts, groups that can become its contacts, adding one, the default contact and the active flag.
DELIMITER //

-- The contacts of a group, as the lookup's grid and its callbacks read them.
CREATE OR REPLACE PROCEDURE webapp_ContactLookup_LoadData(IN GroupId INT)
BEGIN
    SELECT c.ID AS ContactId, c.Contact AS ContactName, c.Phone, c.EmailAddress, c.IsDefault, c.Active
    FROM tblContact c WHERE c.GroupID = GroupId ORDER BY c.Contact;
END//

-- Active groups whose name contains GroupName, leaving out the group itself and the groups already its contacts.
CREATE OR REPLACE PROCEDURE vems_ContactLookup_GetGroupsContainingText(IN GroupId INT, IN GroupName VARCHAR(255))
BEGIN
    SELECT g.ID AS GroupId, g.GroupName, g.City AS GroupCity, g.Phone, g.EmailAddress
    FROM tblGroup g
    WHERE g.Active = 1 AND g.ID <> GroupId AND g.GroupName LIKE CONCAT('%', IFNULL(GroupName, ''), '%')
        AND NOT EXISTS (SELECT 1 FROM tblContact c WHERE c.GroupID = GroupId AND c.ContactGroupID = g.ID)
    ORDER BY g.GroupName;
END//

-- Makes group GroupToMakeContactId (its name, phone, fax and e-mail) a contact of group MakeForGroupId, or
-- makes that contact active again. Results: the group made a contact; the contact (ContactId, ContactName);
-- the contacts of MakeForGroupId.
CREATE OR REPLACE PROCEDURE vems_ContactLookup_AddContactToGroup(IN GroupToMakeContactId INT, IN MakeForGroupId INT, IN WebUserName VARCHAR(50))
BEGIN
    DECLARE newId INT DEFAULT (SELECT MAX(c.ID) FROM tblContact c WHERE c.GroupID = MakeForGroupId AND c.ContactGroupID = GroupToMakeContactId);
    IF newId IS NULL THEN
        INSERT INTO tblContact (GroupID, ContactGroupID, Contact, Phone, Fax, EmailAddress, AuditName)
            SELECT MakeForGroupId, g.ID, g.GroupName, g.Phone, g.Fax, g.EmailAddress, WebUserName FROM tblGroup g WHERE g.ID = GroupToMakeContactId;
        SET newId = LAST_INSERT_ID();
    ELSE
        UPDATE tblContact c SET c.Active = 1, c.AuditName = WebUserName WHERE c.ID = newId;
    END IF;
    SELECT g.ID AS GroupId, g.GroupName FROM tblGroup g WHERE g.ID = GroupToMakeContactId;
    SELECT c.ID AS ContactId, c.Contact AS ContactName FROM tblContact c WHERE c.ID = newId;
    CALL webapp_ContactLookup_LoadData(MakeForGroupId);
END//

-- Makes ContactId the group's one default contact; gives back the group's contacts.
CREATE OR REPLACE PROCEDURE vems_ContactLookup_MakeContactDefault(IN ContactId INT, IN GroupId INT, IN AuditName VARCHAR(50))
BEGIN
    UPDATE tblContact c SET c.IsDefault = (c.ID = ContactId), c.AuditName = AuditName WHERE c.GroupID = GroupId AND (c.IsDefault = 1 OR c.ID = ContactId);
    CALL webapp_ContactLookup_LoadData(GroupId);
END//

-- Sets the contact's active flag to IsActive; gives back the group's contacts.
CREATE OR REPLACE PROCEDURE vems_ContactLookup_ToggleActive(IN ContactId INT, IN IsActive TINYINT(1), IN GroupId INT, IN AuditName VARCHAR(50))
BEGIN
    UPDATE tblContact c SET c.Active = IsActive, c.AuditName = AuditName WHERE c.ID = ContactId AND c.GroupID = GroupId;
    CALL webapp_ContactLookup_LoadData(GroupId);
END//

DELIMITER ;
