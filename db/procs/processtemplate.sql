-- Procedure of a process template's rules (SecurityDatabase.GetProcessTemplateData, 021), which the reservation summary
-- (ServerApi.LoadReservationSummaryData) reads for a reservation made with a template.
DELIMITER //

-- The template (its row, Id its template id; no count of bookings before its last date, which
-- MakeReservationProcessTemplate.Load reads), its parameters (name, value), the web user's options for it (name, value),
-- the buildings of the rooms it may book, then the lists its filters offer as (id, description): time zones, floors,
-- room types, features, setup types, areas, event types shown on the web.
CREATE OR REPLACE PROCEDURE vems_Common_ProcessTemplateLoadData(WebUserId INT, ProcessTemplateId INT, Culture VARCHAR(20), TemplateXml MEDIUMTEXT)
BEGIN
    SELECT t.TemplateID AS Id, t.*, 0 AS CurrentNumberOfBookingsBeforeLastDate FROM tblWebTemplate t WHERE t.TemplateID = ProcessTemplateId;
    SELECT p.ParameterName, p.ParameterValue FROM tblWebTemplateParameter p WHERE p.TemplateID = ProcessTemplateId;
    SELECT o.OptionName, o.OptionValue FROM sWebUserOption o WHERE o.WebUserID = WebUserId AND o.TemplateID = ProcessTemplateId;
    SELECT DISTINCT u.ID AS BuildingId, u.BuildingCode, u.Description AS BuildingDescription, u.TimeZoneID AS TimeZoneId
    FROM tblRoomWebTemplate w JOIN tblRoom m ON m.ID = w.RoomID JOIN tblBuilding u ON u.ID = m.BuildingID WHERE w.TemplateID = ProcessTemplateId
    ORDER BY u.Description;
    SELECT z.TimeZoneID, z.TimeZone FROM zstblTimeZone z ORDER BY z.TimeZone;
    SELECT f.ID, f.Description FROM tblFloor f ORDER BY f.Description;
    SELECT y.ID, y.Description FROM tblRoomType y ORDER BY y.Description;
    SELECT f.ID, f.Description FROM tblFeature f ORDER BY f.Description;
    SELECT s.ID, s.Description FROM tblSetupType s ORDER BY s.Description;
    SELECT a.ID, a.Description FROM tblArea a ORDER BY a.Description;
    SELECT e.ID, e.Description FROM tblEventType e WHERE e.DisplayOnWeb = 1 ORDER BY e.Description;
END//

DELIMITER ;
