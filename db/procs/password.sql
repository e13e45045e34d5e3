-- Procedure called by SecurityDatabase.ChangeWebUserPassword (021): ChangePassword.aspx resets a forgotten
-- password from the e-mailed link.
DELIMITER //

-- Stores the new password (already encrypted) of the web user with the e-mail address.
CREATE OR REPLACE PROCEDURE vems_Security_ChangeWebUserPassword(IN EmailAddress VARCHAR(255), IN Password VARCHAR(255))
BEGIN
    UPDATE sWebUser w SET w.Password = Password WHERE w.EmailAddress = EmailAddress;
END//

DELIMITER ;
