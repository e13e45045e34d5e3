-- Procedures called by SecurityDatabase (021): what the guest (security template -1) may see and do,
-- and the sign-in of a web user.
DELIMITER //

-- Roles, menu (S:MENU: MenuId 'mnu'+MenuID, or 'tpl'+TemplateID for a process template's item; ParentId 'mnu'+ParentID),
-- process templates and the guest template's time zone.
CREATE OR REPLACE PROCEDURE webapp_Security_SetForUnauthenticated()
BEGIN
    SELECT r.RoleName FROM sSecurityTemplateRole r WHERE r.TemplateID = -1;
    CALL webapp_Configuration_GetMenuItems(-1, -1, NULL);
    SELECT t.TemplateID AS Id, t.AllowPersonalization, t.MobileDeviceEnabled
    FROM sSecurityTemplateProcessTemplate p JOIN tblWebTemplate t ON t.TemplateID = p.ProcessTemplateID WHERE p.SecurityTemplateID = -1;
    SELECT t.TimeZoneID FROM tblWebTemplate t WHERE t.TemplateID = -1 AND t.TimeZoneID IS NOT NULL;
END//

-- Sign-in: the web users whose e-mail address, external reference or network id (setting VEMS_User_LoginFields:
-- 0 all, 1, 2, 3 one of them) is the login; then, for the one found, what webapp_Security_UserSignInData gives.
CREATE OR REPLACE PROCEDURE webapp_Security_ValidateUser(IN UserId VARCHAR(255), IN OriginalUserId INT, IN UsersDSGroupsXml TEXT)
BEGIN
    DECLARE vCount, vWebUserId, vFields INT DEFAULT 0;
    SELECT IFNULL(MAX(r.Number), 0) INTO vFields FROM tblRegistry r WHERE r.KeyValue = 'VEMS_User_LoginFields';
    SELECT COUNT(*), MIN(w.WebUserID) INTO vCount, vWebUserId FROM sWebUser w
    WHERE w.WebUserID > 0 AND w.ToBeDeleted = 0 AND ((vFields IN (0, 1) AND w.EmailAddress = UserId)
        OR (vFields IN (0, 2) AND w.ExternalReference = UserId) OR (vFields IN (0, 3) AND w.NetworkID = UserId));
    IF vCount <> 1 THEN
        SET vWebUserId = 0;
    END IF;
    CALL webapp_Security_UserSignInData(vCount, vWebUserId, UsersDSGroupsXml);
END//

-- The sets a sign-in reads (CountOfUsers, User, Roles, Delegates, Menu, ProcessTemplates): the count of users found,
-- the user row, the roles of the user's security template, the users the user may act for (the user first), menu
-- and process templates.
CREATE OR REPLACE PROCEDURE webapp_Security_UserSignInData(IN UserCount INT, IN WebUserId INT, IN UsersDSGroupsXml TEXT)
BEGIN
    DECLARE vTemplateId INT DEFAULT 0;
    DECLARE vWebUserId INT DEFAULT WebUserId;
    SELECT w.TemplateID INTO vTemplateId FROM sWebUser w WHERE w.WebUserID = vWebUserId;
    SELECT UserCount AS CountOfUsers;
    SELECT w.WebUserID AS UserId, w.Password, w.UserName, w.EmailAddress, w.Phone, w.Fax, w.SecurityStatus AS SecurityState, w.Validated,
        w.TemplateID AS TemplateId, w.CustomPAMPath, z.TimeZoneID AS TimeZoneId, z.TimeZone, z.MinuteBias AS BiasToGmt, w.ExternalReference,
        w.NetworkID AS NetworkId, w.EmailOptOut, w.TwoFactorState
    FROM sWebUser w LEFT JOIN zstblTimeZone z ON z.TimeZoneID = IFNULL(w.TimeZoneID, (SELECT r.Number FROM tblRegistry r WHERE r.KeyValue = 'ServerTimeZone'))
    WHERE w.WebUserID = vWebUserId;
    SELECT r.RoleName FROM sSecurityTemplateRole r WHERE r.TemplateID = vTemplateId;
    SELECT w.WebUserID AS WebUserId, w.UserName FROM sWebUser w WHERE w.WebUserID = vWebUserId
    UNION ALL
    SELECT w.WebUserID, w.UserName FROM sWebDelegate d JOIN sWebUser w ON w.WebUserID = d.WebUserID WHERE d.DelegateWebUserID = vWebUserId;
    CALL webapp_Configuration_GetMenuItems(vTemplateId, vWebUserId, UsersDSGroupsXml);
    CALL vems_Common_GetProcessTemplatesForUser(vWebUserId, UsersDSGroupsXml);
END//

-- Menu (S:MENU) of a security template: the menu rows, then an item for each process template but the guest one of the
-- security template and of the security templates that the user's directory groups (UsersDSGroupsXml: userDSgroup
-- elements, groupName attribute) are mapped to in sLdapGroupTemplate, linking to the request page under Create a
-- Reservation (mnu-37).
CREATE OR REPLACE PROCEDURE webapp_Configuration_GetMenuItems(IN WebTemplateId INT, IN WebUserId INT, IN UsersDSGroupsXml TEXT)
BEGIN
    SELECT m.MenuText, CONCAT('mnu', m.MenuID) AS MenuId, CONCAT('mnu', m.ParentID) AS ParentId,
        m.NewWindow, m.Link, m.Sequence, m.AuthenticatedOnly, m.TemplateID AS TemplateId, 0 AS TemplateMode, m.MobileDeviceEnabled, m.WebApp, m.IconClass
    FROM sWebMenu m WHERE m.TemplateID = 0
    UNION ALL
    SELECT t.MenuText, CONCAT('tpl', t.TemplateID), 'mnu-37', 0, 'RoomRequest.aspx', 0, 0, t.TemplateID, t.Mode, t.MobileDeviceEnabled, 1, NULL
    FROM tblWebTemplate t
    WHERE t.TemplateID > 0 AND t.TemplateID IN (SELECT p.ProcessTemplateID FROM sSecurityTemplateProcessTemplate p
        WHERE p.SecurityTemplateID = WebTemplateId
            OR p.SecurityTemplateID IN (SELECT g.TemplateID FROM sLdapGroupTemplate g WHERE dsGroupsXmlHasGroup(UsersDSGroupsXml, g.GroupName)));
END//

-- Process templates (S:PT) of the user's security template (directory groups as for the menu).
CREATE OR REPLACE PROCEDURE vems_Common_GetProcessTemplatesForUser(IN WebUserId INT, IN UsersDSGroupsXml TEXT)
BEGIN
    SELECT t.TemplateID AS Id, t.AllowPersonalization, t.MobileDeviceEnabled FROM tblWebTemplate t
    WHERE t.TemplateID IN (SELECT p.ProcessTemplateID FROM sSecurityTemplateProcessTemplate p
        WHERE p.SecurityTemplateID = (SELECT w.TemplateID FROM sWebUser w WHERE w.WebUserID = WebUserId)
            OR p.SecurityTemplateID IN (SELECT g.TemplateID FROM sLdapGroupTemplate g WHERE dsGroupsXmlHasGroup(UsersDSGroupsXml, g.GroupName)));
END//

-- The required web-user questions (ParentTypeID -62) the user has not answered.
CREATE OR REPLACE PROCEDURE webapp_UDFs_UnansweredWebUserUDFs(IN WebUserId INT)
BEGIN
    SELECT u.ID, u.Prompt FROM tblUDFDefinition u
    WHERE u.ParentTypeID = -62 AND u.Required > 0 AND u.DisplayOnWeb = 1 AND NOT EXISTS (SELECT 1 FROM tblUDFAnswer a
        WHERE a.ParentID = WebUserId AND a.ParentTypeID = -62 AND a.UDFTypeID = u.ID AND IFNULL(a.FieldValue, '') <> '');
END//

-- Stores a password encrypted again (the other of the two methods).
CREATE OR REPLACE PROCEDURE vems_Security_UpdateWebUserPassword(IN WebUserID INT, IN Password VARCHAR(255))
BEGIN
    UPDATE sWebUser w SET w.Password = Password WHERE w.WebUserID = WebUserID;
END//

DELIMITER ;
