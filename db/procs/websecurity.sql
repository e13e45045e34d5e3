-- Procedures of SecurityDatabase (021) that no page of the portal calls: the password of an e-mail address, the
-- e-mail templates, and the database side of the payment-card tokens. A token request is an sTokenHolder row
-- (UniqueKey) of a web user; a completed request stores the card's token on the billing reference (tblBillingReference)
-- of the user's group.
DELIMITER //

-- The stored (encrypted) password of the web user with the e-mail address; NULL when there is none.
CREATE OR REPLACE PROCEDURE vems_Login_GetPasswordFromEmail(IN Email VARCHAR(255), OUT Password VARCHAR(255))
BEGIN
    SELECT MIN(w.Password) INTO Password FROM sWebUser w WHERE w.EmailAddress = Email AND w.WebUserID > 0 AND w.ToBeDeleted = 0;
END//

-- The e-mail texts among the web texts (lookup keys ending in Email), translation 0.
CREATE OR REPLACE PROCEDURE webapp_Common_GetEmailTemplates()
BEGIN
    SELECT t.LookupKey, t.Description, t.Text FROM tblWebText t
    WHERE t.LookupKey LIKE '%Email' AND t.ParentTypeID = 0 AND t.ParentID = 0 AND t.TranslationID = 0 ORDER BY t.LookupKey;
END//

CREATE OR REPLACE PROCEDURE vems_Tokenizer_InsertHolder(IN WebUserId INT, IN UniqueKey VARCHAR(100), IN Notes TEXT, IN AuditName VARCHAR(50))
BEGIN
    INSERT INTO sTokenHolder (UniqueKey, WebUserID, Notes, AuditName, DateAdded) VALUES (UniqueKey, WebUserId, Notes, AuditName, NOW());
END//

-- The card stored on a group's billing reference, and the token settings.
CREATE OR REPLACE PROCEDURE vems_Tokenizer_GetUpdateInfo(IN BillingReference VARCHAR(100), IN GroupId INT)
BEGIN
    SELECT b.BillingReference, b.Description, b.Token, b.CardType, b.LastFour, b.ExpirationDate, b.Active, b.Notes
    FROM tblBillingReference b WHERE b.BillingReference = BillingReference AND b.GroupID = GroupId;
    CALL vems_Tokenizer_GetSettings();
END//

CREATE OR REPLACE PROCEDURE vems_Tokenizer_UpdateCard(IN BillingReference VARCHAR(100), IN GroupId INT, IN AuditName VARCHAR(50), IN ExpirationDate DATETIME,
    IN Active TINYINT(1), IN UpdatedDesc VARCHAR(255))
BEGIN
    UPDATE tblBillingReference b SET b.ExpirationDate = ExpirationDate, b.Active = Active, b.Description = UpdatedDesc, b.AuditName = AuditName
    WHERE b.BillingReference = BillingReference AND b.GroupID = GroupId;
END//

-- A request is valid while its holder row waits for its token.
CREATE OR REPLACE PROCEDURE vems_Tokenizer_ApprovalCheck(IN UniqueKey VARCHAR(100), OUT Result TINYINT(1))
BEGIN
    SET Result = EXISTS (SELECT 1 FROM sTokenHolder h WHERE h.UniqueKey = UniqueKey AND h.Completed = 0);
END//

-- Settings (key/value) of the token requests.
CREATE OR REPLACE PROCEDURE vems_Tokenizer_GetSettings()
BEGIN
    SELECT r.KeyValue, COALESCE(r.Memo, r.Text, r.Number) AS Value FROM tblRegistry r WHERE r.KeyValue LIKE '%Token%';
END//

-- Stores the token of a valid request on the billing reference of the requesting user's group (adding the reference
-- when the group has none of that name) and completes the request: Result 1; an unknown or completed request: 0.
CREATE OR REPLACE PROCEDURE vems_Tokenizer_CompleteRequest(IN UniqueKey VARCHAR(100), IN BillingReference VARCHAR(100), IN Token VARCHAR(255), IN CardType VARCHAR(50),
    IN CardExpDate DATETIME, IN LastFour VARCHAR(4), IN Notes TEXT, OUT Result INT)
BEGIN
    DECLARE vGroupId INT;
    DECLARE vAuditName VARCHAR(50);
    SET Result = 0;
    IF EXISTS (SELECT 1 FROM sTokenHolder h WHERE h.UniqueKey = UniqueKey AND h.Completed = 0) THEN
        SELECT w.GroupID, h.AuditName INTO vGroupId, vAuditName FROM sTokenHolder h LEFT JOIN sWebUser w ON w.WebUserID = h.WebUserID WHERE h.UniqueKey = UniqueKey;
        UPDATE tblBillingReference b SET b.Token = Token, b.CardType = CardType, b.ExpirationDate = CardExpDate, b.LastFour = LastFour, b.Notes = Notes, b.AuditName = vAuditName
        WHERE b.BillingReference = BillingReference AND b.GroupID <=> vGroupId;
        IF ROW_COUNT() = 0 THEN
            INSERT INTO tblBillingReference (GroupID, BillingReference, Token, CardType, ExpirationDate, LastFour, Notes, AuditName)
            VALUES (vGroupId, BillingReference, Token, CardType, CardExpDate, LastFour, Notes, vAuditName);
        END IF;
        UPDATE sTokenHolder h SET h.Completed = 1 WHERE h.UniqueKey = UniqueKey;
        SET Result = 1;
    END IF;
END//

DELIMITER ;
