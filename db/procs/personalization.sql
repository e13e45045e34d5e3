-- Procedures called by EmsPersonalizationDb and PersonalizationUtility (web 009, campus 001): user options and saved filters.
-- Web user options not tied to one process template have TemplateID 0; campus user options are in sUserOption.
DELIMITER //

-- Options of a web user as key/value rows (read by ordinal).
CREATE OR REPLACE PROCEDURE vems_Common_GetPersonalizationOptions(UserId INT)
BEGIN
    SELECT o.OptionName, o.OptionValue FROM sWebUserOption o WHERE o.WebUserID = UserId AND o.TemplateID = 0;
END//

CREATE OR REPLACE PROCEDURE vems_PersonalizationOptions_Save(OptionName VARCHAR(100), OptionValue TEXT, UserId INT)
BEGIN
    INSERT INTO sWebUserOption (WebUserID, TemplateID, OptionName, OptionValue) VALUES (UserId, 0, OptionName, OptionValue)
    ON DUPLICATE KEY UPDATE OptionValue = VALUES(OptionValue);
END//

-- Saves options given as <userOptions><userOption key=".." value=".."/>..</userOptions> and, when a new
-- password is given, changes the password if oldPassword matches the stored one (both arrive encrypted).
-- Campus (001) and web (009) PersonalizationUtility both call it: the user is the campus user (sUser) whose
-- internal name is the audit name (CampusIdentity.AuditName), else the web user.
CREATE OR REPLACE PROCEDURE vcamp_Save_UserOptions(OptionsXml MEDIUMTEXT, oldPassword VARCHAR(255), newPassword VARCHAR(255), UserId INT, AuditName VARCHAR(50),
    OUT PasswordUpdateSuccessful TINYINT(1))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT IFNULL(ExtractValue(OptionsXml, 'count(//userOption)'), 0);
    DECLARE vCampus TINYINT(1) DEFAULT EXISTS (SELECT 1 FROM sUser u WHERE u.UserID = UserId AND u.UserNameInternal = AuditName);
    DECLARE vKey VARCHAR(100);
    DECLARE vValue TEXT;
    WHILE i <= n DO
        SET vKey = REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(OptionsXml, '//userOption[$i]/@key'), '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
        SET vValue = REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(OptionsXml, '//userOption[$i]/@value'), '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
        IF vCampus THEN
            INSERT INTO sUserOption (UserID, OptionName, OptionValue) VALUES (UserId, vKey, vValue) ON DUPLICATE KEY UPDATE OptionValue = VALUES(OptionValue);
        ELSE
            INSERT INTO sWebUserOption (WebUserID, TemplateID, OptionName, OptionValue) VALUES (UserId, 0, vKey, vValue) ON DUPLICATE KEY UPDATE OptionValue = VALUES(OptionValue);
        END IF;
        SET i = i + 1;
    END WHILE;
    SET PasswordUpdateSuccessful = 1;
    IF IFNULL(newPassword, '') <> '' AND vCampus THEN
        SET PasswordUpdateSuccessful = EXISTS (SELECT 1 FROM sUser u WHERE u.UserID = UserId AND u.Password <=> oldPassword);
        UPDATE sUser u SET u.Password = newPassword WHERE u.UserID = UserId AND PasswordUpdateSuccessful = 1;
    ELSEIF IFNULL(newPassword, '') <> '' THEN
        SET PasswordUpdateSuccessful = EXISTS (SELECT 1 FROM sWebUser u WHERE u.WebUserID = UserId AND u.Password <=> oldPassword);
        UPDATE sWebUser u SET u.Password = newPassword, u.AuditName = AuditName WHERE u.WebUserID = UserId AND PasswordUpdateSuccessful = 1;
    END IF;
END//

-- Campus user options as key/value rows (read by ordinal).
CREATE OR REPLACE PROCEDURE vcamp_Common_GetPersonalizationOptions(UserId INT)
BEGIN
    SELECT o.OptionName, o.OptionValue FROM sUserOption o WHERE o.UserID = UserId;
END//

CREATE OR REPLACE PROCEDURE vcamp_Save_UserOption(OptionName VARCHAR(100), OptionValue TEXT, UserId INT)
BEGIN
    INSERT INTO sUserOption (UserID, OptionName, OptionValue) VALUES (UserId, OptionName, OptionValue)
    ON DUPLICATE KEY UPDATE OptionValue = VALUES(OptionValue);
END//

-- Saved dynamic filters (FilterValues is JSON) of a web user; ParentId tells which page they belong to.
CREATE OR REPLACE PROCEDURE webapp_Dynamicfilter_Add(FilterName VARCHAR(255), ParentId INT, FilterValues MEDIUMTEXT, WebUserId INT, SaveTime DATETIME, OUT Success TINYINT(1))
BEGIN
    INSERT INTO sWebUserFilter (WebUserID, ParentID, FilterName, FilterValues, SaveTime) VALUES (WebUserId, ParentId, FilterName, FilterValues, SaveTime);
    SET Success = ROW_COUNT() = 1;
END//

CREATE OR REPLACE PROCEDURE webapp_Dynamicfilters_Get(WebUserId INT, ParentId INT)
BEGIN
    SELECT f.ID AS Id, f.FilterName, f.ParentID AS ParentId, f.FilterValues, f.SaveTime FROM sWebUserFilter f
    WHERE f.WebUserID = WebUserId AND f.ParentID = ParentId ORDER BY f.FilterName;
END//

CREATE OR REPLACE PROCEDURE webapp_Dynamicfilter_Get(WebUserId INT, Id INT)
BEGIN
    SELECT f.ID AS Id, f.FilterName, f.ParentID AS ParentId, f.FilterValues, f.SaveTime FROM sWebUserFilter f WHERE f.ID = Id AND f.WebUserID = WebUserId;
END//

CREATE OR REPLACE PROCEDURE webapp_Dynamicfilter_Delete(Id INT, WebUserId INT, OUT Success TINYINT(1))
BEGIN
    DELETE f FROM sWebUserFilter f WHERE f.ID = Id AND f.WebUserID = WebUserId;
    SET Success = ROW_COUNT() > 0;
END//

CREATE OR REPLACE PROCEDURE webapp_Dynamicfilter_Update(Id INT, WebUserId INT, FilterName VARCHAR(255), FilterValues MEDIUMTEXT, OUT Success TINYINT(1))
BEGIN
    UPDATE sWebUserFilter f SET f.FilterName = FilterName, f.FilterValues = FilterValues WHERE f.ID = Id AND f.WebUserID = WebUserId;
    SET Success = EXISTS (SELECT 1 FROM sWebUserFilter f WHERE f.ID = Id AND f.WebUserID = WebUserId);
END//

DELIMITER ;
