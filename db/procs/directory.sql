-- Procedures of the directory (LDAP) sign-in called by SecurityDatabase (021).
DELIMITER //

-- Whether the directory groups a sign-in found (UsersDSGroupsXml: userDSgroup elements, groupName attribute) hold the
-- group; the name goes to the XPath as a variable (ExtractValue takes constant paths only).
CREATE OR REPLACE FUNCTION dsGroupsXmlHasGroup(UsersDSGroupsXml TEXT, GroupName VARCHAR(255)) RETURNS TINYINT(1) DETERMINISTIC
BEGIN
    SET @dsGroupName = GroupName;
    RETURN ExtractValue(UsersDSGroupsXml, 'count(//userDSgroup[@groupName=$@dsGroupName])') > 0;
END//

-- The directory groups mapped to a security template (sLdapGroupTemplate), by name: the groups a directory
-- sign-in looks the user up in.
CREATE OR REPLACE PROCEDURE vems_Security_GetLdapGroupsAssignedToTemplate()
BEGIN
    SELECT DISTINCT g.GroupName FROM sLdapGroupTemplate g ORDER BY g.GroupName;
END//

-- A directory user the portal does not know yet (VEMS_AutoCreateUsers): a web user with what the directory gave,
-- validated by the directory, in the security state new web users get (VEMS_User_SecurityStatus); its security
-- template comes with webapp_Security_TryToActivateWebUser.
CREATE OR REPLACE PROCEDURE webapp_Security_AddWebUserOnly(IN NetworkId VARCHAR(255), IN Name VARCHAR(100), IN phone VARCHAR(50), IN fax VARCHAR(50),
    IN email VARCHAR(255), IN ExternalReference VARCHAR(255), OUT WebUserId INT)
BEGIN
    INSERT INTO sWebUser (UserName, EmailAddress, Phone, Fax, NetworkID, ExternalReference, SecurityStatus, Validated, DateAdded)
    VALUES (Name, email, phone, fax, NetworkId, ExternalReference,
        IFNULL((SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'VEMS_User_SecurityStatus'), 0), 1, NOW());
    SET WebUserId = LAST_INSERT_ID();
END//

-- The directory's name, phone, fax, e-mail address and network id on the web user (LDAP_UdpateUserFromDS).
CREATE OR REPLACE PROCEDURE vems_Security_UpdateWebUserFromDirectoryServices(IN NetworkId VARCHAR(255), IN Name VARCHAR(100), IN phone VARCHAR(50),
    IN fax VARCHAR(50), IN email VARCHAR(255), IN WebUserId INT)
BEGIN
    UPDATE sWebUser w SET w.UserName = Name, w.Phone = phone, w.Fax = fax, w.EmailAddress = email, w.NetworkID = NetworkId
    WHERE w.WebUserID = WebUserId;
END//

-- A web user without a security template gets one: that of the first of the user's directory groups mapped in
-- sLdapGroupTemplate, else the one new web users get (VEMS_User_WebTemplate); then the sets a sign-in reads
-- (webapp_Security_UserSignInData), the count 1. With no template to give, the count 0 alone.
CREATE OR REPLACE PROCEDURE webapp_Security_TryToActivateWebUser(IN UserId VARCHAR(255), IN WebUserId INT, IN UsersDSGroupsXml TEXT)
BEGIN
    DECLARE vWebUserId INT DEFAULT WebUserId;
    DECLARE vTemplateId INT DEFAULT NULL;
    SELECT w.TemplateID INTO vTemplateId FROM sWebUser w WHERE w.WebUserID = vWebUserId;
    IF vTemplateId IS NULL THEN
        SELECT MIN(g.TemplateID) INTO vTemplateId FROM sLdapGroupTemplate g WHERE dsGroupsXmlHasGroup(UsersDSGroupsXml, g.GroupName);
    END IF;
    IF vTemplateId IS NULL THEN
        SELECT r.Number INTO vTemplateId FROM tblRegistry r WHERE r.KeyValue = 'VEMS_User_WebTemplate';
    END IF;
    IF vTemplateId IS NULL OR NOT EXISTS (SELECT 1 FROM sWebUser w WHERE w.WebUserID = vWebUserId) THEN
        SELECT 0 AS CountOfUsers;
    ELSE
        UPDATE sWebUser w SET w.TemplateID = vTemplateId WHERE w.WebUserID = vWebUserId;
        CALL webapp_Security_UserSignInData(1, vWebUserId, UsersDSGroupsXml);
    END IF;
END//

DELIMITER ;
