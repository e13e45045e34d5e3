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

DELIMITER ;
