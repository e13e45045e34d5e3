-- Procedures of the billing reference and PO number lookup popups (BillingReferenceLookup.aspx and
-- PONumberLookup.aspx through GroupsDatabase, 025): a group's active entries, and the active entries open to
-- the group (its own or those of no group) that start with the text searched for.
DELIMITER //

CREATE OR REPLACE PROCEDURE vems_BillingReferenceLookup_Load(IN groupID INT)
BEGIN
    SELECT b.ID AS BillingReferenceId, b.BillingReference, b.Description
    FROM tblBillingReference b WHERE b.Active = 1 AND b.GroupID = groupID ORDER BY b.BillingReference;
END//

CREATE OR REPLACE PROCEDURE vems_Common_BillingReferenceLookup(IN BillingReference VARCHAR(100), IN groupID INT)
BEGIN
    SELECT b.ID AS BillingReferenceId, b.BillingReference, b.Description
    FROM tblBillingReference b
    WHERE b.Active = 1 AND (b.GroupID IS NULL OR b.GroupID = groupID) AND b.BillingReference LIKE CONCAT(IFNULL(BillingReference, ''), '%')
    ORDER BY b.BillingReference;
END//

CREATE OR REPLACE PROCEDURE vems_PONumberLookup_Load(IN groupID INT)
BEGIN
    SELECT p.ID AS PONumberId, p.PONumber, p.Description
    FROM tblPONumber p WHERE p.Active = 1 AND p.GroupID = groupID ORDER BY p.PONumber;
END//

CREATE OR REPLACE PROCEDURE vems_Common_PONumberLookup(IN PONumber VARCHAR(100), IN groupID INT)
BEGIN
    SELECT p.ID AS PONumberId, p.PONumber, p.Description
    FROM tblPONumber p
    WHERE p.Active = 1 AND (p.GroupID IS NULL OR p.GroupID = groupID) AND p.PONumber LIKE CONCAT(IFNULL(PONumber, ''), '%')
    ORDER BY p.PONumber;
END//

DELIMITER ;
