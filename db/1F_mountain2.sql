-- The BuZhou mountain at start-up: what an army that stays on the mountain had climbed before the restart.
--
-- The player's copy of the mountain and his explore state live in memory only; the army row
-- (IsInBuZhouMountainManager) and the floor fights of bzmoperate (db/1E_mountain.sql) are saved. The floor
-- fights of this climb are those since the army set out (armyinfo.TaskStartTime: the march, then the
-- arrival once a fight saved the army): ExploredFloor = the highest floor won (FightResult 1 =
-- AttackerGain), ResidenceFloor = the floor of the last fight (the army stays on a floor it won), 1 = none.
-- FengShenNetwork.InitBuZhouMountainExplore reads the rows.

DELIMITER $$

DROP PROCEDURE IF EXISTS xsp_LoadBuZhouMountainExplore $$
CREATE PROCEDURE xsp_LoadBuZhouMountainExplore()
BEGIN
    SELECT a.ArmyID,
           IFNULL(MAX(CASE WHEN o.FightResult = 1 THEN o.ExploredFloor END), 0) AS ExploredFloor,
           IFNULL((SELECT l.ExploredFloor FROM bzmoperate l
                   WHERE l.UserID = c.UserID AND l.OperateTime >= a.TaskStartTime
                   ORDER BY l.ID DESC LIMIT 1), 1) AS ResidenceFloor
    FROM armyinfo a
    JOIN cityinfo c ON c.CityID = a.CityID
    LEFT JOIN bzmoperate o ON o.UserID = c.UserID AND o.OperateTime >= a.TaskStartTime
    WHERE a.IsInBuZhouMountainManager = 1
    GROUP BY a.ArmyID, c.UserID, a.TaskStartTime;
END $$

DELIMITER ;
