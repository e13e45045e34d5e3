-- Procedure called by About.aspx and AdminFunctions.aspx (013): the database version row.
DELIMITER //

CREATE OR REPLACE PROCEDURE vems_SystemCheck_GetServerVersion()
BEGIN
    SELECT v.ClientVersion, v.ClientSQLInterface, v.VirtualSQLInterface, v.RoomWizardSQLInterface, v.KioskSQLInterface, v.MasterCalendarSQLInterface,
        v.PatchNumber, v.ServerVersion, v.ServerMinorVersion
    FROM tblVersion v;
END//

DELIMITER ;
