-- Procedure called by LicenseDb (004): the stored licence text of a licence record (NULL when none is stored).
DELIMITER //

CREATE OR REPLACE PROCEDURE vems_License_GetData(VersionId INT)
BEGIN
    SELECT l.License FROM tblLicense l WHERE l.VersionID = VersionId;
END//

DELIMITER ;
