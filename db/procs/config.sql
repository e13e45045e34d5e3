-- Procedures called by EmsConfigurationDb (008): settings, directory and calendar settings, time zones, images, holidays.
-- Parameters keep the names the C# binds; columns are qualified where a parameter has the same name.
DELIMITER //

-- All settings as key/value rows (read by ordinal); each row holds its value in one of Memo, Text, Number.
CREATE OR REPLACE PROCEDURE vcamp_Common_GetParameters()
BEGIN
    SELECT r.KeyValue, COALESCE(r.Memo, r.Text, r.Number) AS Value FROM tblRegistry r;
END//

CREATE OR REPLACE PROCEDURE vems_Configuration_SaveLdapParameters(useLdapAuthentication TINYINT(1), ldapPath TEXT, ldapUser VARCHAR(255), authenticationType INT,
    usingActiveDirectory TINYINT(1), nameProperty VARCHAR(255), phoneProperty VARCHAR(255), accountNameProperty VARCHAR(255), fullUserId VARCHAR(255), groupCategory VARCHAR(255),
    groupName VARCHAR(255), groupMemberName VARCHAR(255), groupMemberUserName VARCHAR(255), queryForSecurityGroups TEXT, queryForUsers TEXT, queryForUsersWithSpace TEXT,
    ldapUserPassword TEXT, DomainToAppendToUsers VARCHAR(255), DomainList TEXT, useLdapForTemplateAssignment TINYINT(1), useAdvancedCommOptions TINYINT(1), useSSL TINYINT(1),
    certPath TEXT, protocolAuthType INT, protocolSearchRoot TEXT, protocolUserSearchFilter TEXT, protocolGroupSearchFilter TEXT, protocolVersion INT, WebUserFieldToUseForGroups INT)
BEGIN
    UPDATE tblRegistry r SET r.Number = useLdapAuthentication WHERE r.KeyValue = 'LDAP_Authenticate';
    UPDATE tblRegistry r SET r.Memo = ldapPath WHERE r.KeyValue = 'LDAP_LDAPRootPath';
    UPDATE tblRegistry r SET r.Text = ldapUser WHERE r.KeyValue = 'LDAP_LDAPDomainAndUser';
    UPDATE tblRegistry r SET r.Number = authenticationType WHERE r.KeyValue = 'LDAP_AuthenticationType';
    UPDATE tblRegistry r SET r.Number = usingActiveDirectory WHERE r.KeyValue = 'LDAP_UseAD';
    UPDATE tblRegistry r SET r.Text = nameProperty WHERE r.KeyValue = 'LDAP_NameProperty';
    UPDATE tblRegistry r SET r.Text = phoneProperty WHERE r.KeyValue = 'LDAP_PhoneProperty';
    UPDATE tblRegistry r SET r.Text = accountNameProperty WHERE r.KeyValue = 'LDAP_UserId';
    UPDATE tblRegistry r SET r.Text = fullUserId WHERE r.KeyValue = 'LDAP_FullUserId';
    UPDATE tblRegistry r SET r.Text = groupCategory WHERE r.KeyValue = 'LDAP_GroupCategoryName';
    UPDATE tblRegistry r SET r.Text = groupName WHERE r.KeyValue = 'LDAP_GroupName';
    UPDATE tblRegistry r SET r.Text = groupMemberName WHERE r.KeyValue = 'LDAP_GroupMemberName';
    UPDATE tblRegistry r SET r.Text = groupMemberUserName WHERE r.KeyValue = 'LDAP_GroupMemberUserName';
    UPDATE tblRegistry r SET r.Memo = queryForSecurityGroups WHERE r.KeyValue = 'LDAP_SecurityGroupQuery';
    UPDATE tblRegistry r SET r.Memo = queryForUsers WHERE r.KeyValue = 'LDAP_UserQuery';
    UPDATE tblRegistry r SET r.Memo = queryForUsersWithSpace WHERE r.KeyValue = 'LDAP_UserQueryWithSpace';
    UPDATE tblRegistry r SET r.Memo = ldapUserPassword WHERE r.KeyValue = 'LDAP_LDAPPassword';
    UPDATE tblRegistry r SET r.Text = DomainToAppendToUsers WHERE r.KeyValue = 'LDAP_DomainToAppendToUsers';
    UPDATE tblRegistry r SET r.Memo = DomainList WHERE r.KeyValue = 'LDAP_DomainList';
    UPDATE tblRegistry r SET r.Number = useLdapForTemplateAssignment WHERE r.KeyValue = 'LDAP_UseForTemplateAssignment';
    UPDATE tblRegistry r SET r.Number = useAdvancedCommOptions WHERE r.KeyValue = 'LDAP_UseAdvancedCommOptions';
    UPDATE tblRegistry r SET r.Number = useSSL WHERE r.KeyValue = 'LDAP_UseSSL';
    UPDATE tblRegistry r SET r.Memo = certPath WHERE r.KeyValue = 'LDAP_CertificatePath';
    UPDATE tblRegistry r SET r.Number = protocolAuthType WHERE r.KeyValue = 'LDAP_ProtocolAuthType';
    UPDATE tblRegistry r SET r.Memo = protocolSearchRoot WHERE r.KeyValue = 'LDAP_ProtocolSearchRoot';
    UPDATE tblRegistry r SET r.Memo = protocolUserSearchFilter WHERE r.KeyValue = 'LDAP_ProtocolUserSearchFilter';
    UPDATE tblRegistry r SET r.Memo = protocolGroupSearchFilter WHERE r.KeyValue = 'LDAP_ProtocolGroupSearchFilter';
    UPDATE tblRegistry r SET r.Number = protocolVersion WHERE r.KeyValue = 'LDAP_ProtocolVersion';
    UPDATE tblRegistry r SET r.Number = WebUserFieldToUseForGroups WHERE r.KeyValue = 'LDAP_WebUserFieldForGroupLookup';
END//

CREATE OR REPLACE PROCEDURE vems_PamConfiguration_Save(UserName VARCHAR(255), Password TEXT, messageToAppend TEXT, detailsLink TEXT, organizersLink TEXT,
    allowAttachments TINYINT(1), MaxAttachmentSize INT, PamProvider INT)
BEGIN
    UPDATE tblRegistry r SET r.Text = UserName WHERE r.KeyValue = 'PAM_ExchangeUser';
    UPDATE tblRegistry r SET r.Memo = Password WHERE r.KeyValue = 'PAM_ExchangePassword';
    INSERT INTO tblRegistry (KeyValue, Memo) VALUES ('PAM_MsgAddedToMeetingRequest', messageToAppend) ON DUPLICATE KEY UPDATE Memo = VALUES(Memo);
    UPDATE tblRegistry r SET r.Memo = detailsLink WHERE r.KeyValue = 'PAM_TextAboveDetailsLink';
    UPDATE tblRegistry r SET r.Memo = organizersLink WHERE r.KeyValue = 'PAM_TextAboveEditLink';
    UPDATE tblRegistry r SET r.Number = allowAttachments WHERE r.KeyValue = 'PAM_AllowAttachments';
    UPDATE tblRegistry r SET r.Number = MaxAttachmentSize WHERE r.KeyValue = 'PAM_MaxAttachmentSize';
    UPDATE tblRegistry r SET r.Number = PamProvider WHERE r.KeyValue = 'PAM_CalendaringProvider';
END//

-- Number of time zones the buildings are in (the portal shows time zone choices when more than one).
CREATE OR REPLACE PROCEDURE vems_Configuration_CountOfTimezones(OUT CountOfTimezones INT)
BEGIN
    SELECT COUNT(DISTINCT b.TimeZoneID) INTO CountOfTimezones FROM tblBuilding b;
END//

CREATE OR REPLACE PROCEDURE vems_ImageViewer_GetImage(ImageId INT)
BEGIN
    SELECT i.ID AS ImageId, i.Description, i.LongDescription, i.BinaryData, i.FileExtension FROM tblImage i WHERE i.ID = ImageId;
END//

-- Holidays for the business-day controls, at most RowCount rows (BuildingId -1 = every building).
CREATE OR REPLACE PROCEDURE vems_Common_GetHolidays(RowCount INT)
BEGIN
    DECLARE n INT DEFAULT IFNULL(RowCount, 1000);
    SELECT h.ID AS Id, h.Date, h.Description, h.Notes, h.BuildingID AS BuildingId FROM tblHoliday h ORDER BY h.Date LIMIT n;
END//

DELIMITER ;
