-- Procedures called by EmsTextDatabase (011): web and help texts, their translations, data translations.
-- A text is one row per lookup key, parent and translation; tblCulture names the culture of each translation (0 = en-us).
DELIMITER //

-- The item in translation TranslationId, or when that is 0 in the culture named by Culture (else translation 0).
CREATE OR REPLACE PROCEDURE vems_Get_WebTextItem(lookupKey VARCHAR(100), parentId INT, parentType INT, Culture VARCHAR(20), TranslationId INT)
BEGIN
    DECLARE t INT DEFAULT IFNULL(NULLIF(TranslationId, 0), IFNULL((SELECT c.ID FROM tblCulture c WHERE c.Culture = Culture LIMIT 1), 0));
    SELECT w.ParentTypeID AS ParentTypeId, w.ParentID AS ParentId, w.LookupKey, w.Description, w.Text, w.TranslationID AS TranslationId, c.Culture
    FROM tblWebText w JOIN tblCulture c ON c.ID = w.TranslationID
    WHERE w.LookupKey = lookupKey AND w.ParentID = parentId AND w.ParentTypeID = parentType AND w.TranslationID = t;
END//

-- The item for the editor (on postback in the chosen translation, else in the culture Culture) and the translations to choose from.
CREATE OR REPLACE PROCEDURE vems_EditWebText_LoadData(lookupKey VARCHAR(100), parentId INT, parentType INT, Culture VARCHAR(20), TranslationId INT, IsPostBack TINYINT(1))
BEGIN
    DECLARE t INT DEFAULT IF(IsPostBack, IFNULL(TranslationId, 0), IFNULL((SELECT c.ID FROM tblCulture c WHERE c.Culture = Culture LIMIT 1), 0));
    SELECT w.Text, w.Description, w.TranslationID AS TranslationId FROM tblWebText w
    WHERE w.LookupKey = lookupKey AND w.ParentID = parentId AND w.ParentTypeID = parentType AND w.TranslationID = t;
    SELECT c.ID AS Id, c.Description FROM tblCulture c ORDER BY c.Description;
END//

-- Saves the text of one translation; a new translation takes the description of the key's other rows.
CREATE OR REPLACE PROCEDURE vems_EditWebText_Save(lookupKey VARCHAR(100), parentId INT, parentType INT, TranslationId INT, AuditName VARCHAR(50), Text MEDIUMTEXT)
BEGIN
    DECLARE d VARCHAR(255) DEFAULT (SELECT w.Description FROM tblWebText w WHERE w.LookupKey = lookupKey AND w.ParentID = parentId AND w.ParentTypeID = parentType ORDER BY w.TranslationID LIMIT 1);
    INSERT INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text, AuditName)
    VALUES (lookupKey, parentType, parentId, IFNULL(TranslationId, 0), IFNULL(d, lookupKey), Text, AuditName)
    ON DUPLICATE KEY UPDATE Text = VALUES(Text), AuditName = VALUES(AuditName);
END//

CREATE OR REPLACE PROCEDURE vems_Get_AllWebTextItems()
BEGIN
    SELECT w.ParentTypeID AS ParentTypeId, w.ParentID AS ParentId, w.LookupKey, w.Description, w.Text, w.TranslationID AS TranslationId, c.Culture
    FROM tblWebText w JOIN tblCulture c ON c.ID = w.TranslationID
    ORDER BY w.LookupKey, w.TranslationID;
END//

-- Data translations read by ordinal: text, its translation, culture.
CREATE OR REPLACE PROCEDURE vems_Translations_GetAll()
BEGIN
    SELECT t.OriginalText, t.TranslatedText, t.Culture FROM tblTranslation t;
END//

-- Saves the text of translation 0.
CREATE OR REPLACE PROCEDURE vems_Save_WebTextItem(lookupKey VARCHAR(100), parentId INT, parentType INT, text MEDIUMTEXT)
BEGIN
    INSERT INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text)
    VALUES (lookupKey, parentType, parentId, 0, lookupKey, text)
    ON DUPLICATE KEY UPDATE Text = VALUES(Text);
END//

DELIMITER ;
