-- Procedures called by SecurityDatabase (021): what the guest (security template -1) may see and do.
DELIMITER //

-- Roles, menu (S:MENU: MenuId 'mnu'+MenuID, or 'tpl'+TemplateID for a process template's item; ParentId 'mnu'+ParentID),
-- process templates and the guest template's time zone.
CREATE OR REPLACE PROCEDURE webapp_Security_SetForUnauthenticated()
BEGIN
    SELECT r.RoleName FROM sSecurityTemplateRole r WHERE r.TemplateID = -1;
    SELECT m.MenuText, IF(m.TemplateID = 0, CONCAT('mnu', m.MenuID), CONCAT('tpl', m.TemplateID)) AS MenuId, CONCAT('mnu', m.ParentID) AS ParentId,
        m.NewWindow, m.Link, m.Sequence, m.AuthenticatedOnly, m.TemplateID AS TemplateId, IFNULL(t.Mode, 0) AS TemplateMode, m.MobileDeviceEnabled, m.WebApp, m.IconClass
    FROM sWebMenu m LEFT JOIN tblWebTemplate t ON t.TemplateID = m.TemplateID
    WHERE m.TemplateID = 0 OR m.TemplateID IN (SELECT p.ProcessTemplateID FROM sSecurityTemplateProcessTemplate p WHERE p.SecurityTemplateID = -1);
    SELECT t.TemplateID AS Id, t.AllowPersonalization, t.MobileDeviceEnabled
    FROM sSecurityTemplateProcessTemplate p JOIN tblWebTemplate t ON t.TemplateID = p.ProcessTemplateID WHERE p.SecurityTemplateID = -1;
    SELECT t.TimeZoneID FROM tblWebTemplate t WHERE t.TemplateID = -1 AND t.TimeZoneID IS NOT NULL;
END//

DELIMITER ;
