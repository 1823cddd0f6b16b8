-- Armies: the procedures the army orders reach (ArmyManager / EmperorInfo through DbAccessItemGen.Army / .FightSave):
-- an army and its carried resources, the generals a march moves, the results of occupy / revolt /
-- fights. (The army general rows, soldier adjustment, equipment wear, elfland exploration and money
-- procedures are in db/12_general.sql.)
-- Conventions as in db/02_state.sql (parameters in the C# ArrayList order, SET @ret = <code>).
-- Lists packed into one string (DbAccessItemGen.FightSave) are parsed here: items split by ';', the key
-- before '=', the values after it split by ','.

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Army rows (ArmyManager.SaveArmyInfoAsyncDeal: the army, then each general, then each resource)
-- ---------------------------------------------------------------------------------------------

-- Time spends come in milliseconds. A saved army replaces its earlier row; its generals and
-- resources are written again after it, so the old child rows are cleared here.
DROP PROCEDURE IF EXISTS xsp_SaveArmyInfo $$
CREATE PROCEDURE xsp_SaveArmyInfo(p_armyID VARCHAR(64), p_cityID INT, p_sourcePosX INT, p_sourcePosY INT,
    p_task INT, p_status INT, p_targetPosX INT, p_targetPosY INT, p_taskStartTime DATETIME,
    p_encampmentTimeSpend BIGINT, p_taskTimeSpend BIGINT, p_alarmed INT, p_arriveTime DATETIME,
    p_workStartTime DATETIME, p_workEndTime DATETIME, p_fightResult INT, p_frozenCityID INT,
    p_IsInBuZhouMountainManager INT)
BEGIN
    DELETE FROM armygeneralinfo WHERE ArmyID = p_armyID;
    DELETE FROM armytakeresource WHERE ArmyID = p_armyID;
    REPLACE INTO armyinfo (ArmyID, CityID, BasePosX, BasePosY, Task, `Status`, TargetPosX, TargetPosY,
        TaskStartTime, EncampmentTimeSpend, TaskTimeSpend, Alarmed, ArriveTime, WorkStartTime, WorkEndTime,
        FightResult, FrozenCityID, IsInBuZhouMountainManager)
    VALUES (p_armyID, p_cityID, p_sourcePosX, p_sourcePosY, p_task, p_status, p_targetPosX, p_targetPosY,
        p_taskStartTime, p_encampmentTimeSpend, p_taskTimeSpend, p_alarmed, p_arriveTime, p_workStartTime,
        p_workEndTime, p_fightResult, p_frozenCityID, p_IsInBuZhouMountainManager);
END $$

DROP PROCEDURE IF EXISTS xsp_SaveArmyResourceInfo $$
CREATE PROCEDURE xsp_SaveArmyResourceInfo(p_armyID VARCHAR(64), p_resourceID INT, p_num INT)
BEGIN
    REPLACE INTO armytakeresource (ArmyID, ResourceID, Num) VALUES (p_armyID, p_resourceID, p_num);
END $$

-- An army that ends: its generals get p_generalState, then the army and its child rows go.
DROP PROCEDURE IF EXISTS xsp_RemoveArmyInfo $$
CREATE PROCEDURE xsp_RemoveArmyInfo(p_armyID VARCHAR(64), p_generalState INT)
BEGIN
    UPDATE citygeneralinfo SET State = p_generalState
    WHERE Name IN (SELECT General FROM armygeneralinfo WHERE ArmyID = p_armyID);
    DELETE FROM armygeneralinfo WHERE ArmyID = p_armyID;
    DELETE FROM armytakeresource WHERE ArmyID = p_armyID;
    DELETE FROM armyinfo WHERE ArmyID = p_armyID;
END $$

-- ---------------------------------------------------------------------------------------------
-- Soldiers and generals moved by a march
-- ---------------------------------------------------------------------------------------------

-- p_generalDispatchStr "Name=targetCityID;..": generals that stay in another of the player's cities.
DROP PROCEDURE IF EXISTS xsp_SaveArmyGeneralDispatchIn $$
CREATE PROCEDURE xsp_SaveArmyGeneralDispatchIn(p_cityID INT, p_generalDispatchStr VARCHAR(4000))
BEGIN
    DECLARE v_rest VARCHAR(4000);
    DECLARE v_item VARCHAR(400);
    SET v_rest = IFNULL(p_generalDispatchStr, '');
    WHILE v_rest <> '' DO
        SET v_item = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        UPDATE citygeneralinfo SET CityID = CAST(SUBSTRING(v_item, LOCATE('=', v_item) + 1) AS SIGNED)
        WHERE Name = SUBSTRING_INDEX(v_item, '=', 1) AND CityID = p_cityID;
    END WHILE;
END $$

-- p_generalStr "Name=CurrExp,Devotion,CurrStrength,CurrEnergy,yyyy-MM-dd HH:mm:ss.fff;..".
DROP PROCEDURE IF EXISTS xsp_SaveArmyGeneralExpAndDevotion $$
CREATE PROCEDURE xsp_SaveArmyGeneralExpAndDevotion(p_cityID INT, p_generalStr VARCHAR(4000), p_lastSaveExpTime DATETIME)
BEGIN
    DECLARE v_rest VARCHAR(4000);
    DECLARE v_item VARCHAR(400);
    DECLARE v_vals VARCHAR(300);
    SET v_rest = IFNULL(p_generalStr, '');
    WHILE v_rest <> '' DO
        SET v_item = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        SET v_vals = SUBSTRING(v_item, LOCATE('=', v_item) + 1);
        UPDATE citygeneralinfo SET CurrExp = CAST(SUBSTRING_INDEX(v_vals, ',', 1) AS SIGNED),
            Devotion = CAST(SUBSTRING_INDEX(SUBSTRING_INDEX(v_vals, ',', 2), ',', -1) AS SIGNED),
            CurrStrength = CAST(SUBSTRING_INDEX(SUBSTRING_INDEX(v_vals, ',', 3), ',', -1) AS SIGNED),
            CurrEnergy = CAST(SUBSTRING_INDEX(SUBSTRING_INDEX(v_vals, ',', 4), ',', -1) AS SIGNED),
            LastSaveCurrTime = CAST(SUBSTRING_INDEX(v_vals, ',', -1) AS DATETIME)
        WHERE Name = SUBSTRING_INDEX(v_item, '=', 1) AND CityID = p_cityID;
    END WHILE;
END $$

-- A general captured in a fight moves to the winner's city p_newCityID with the values given; he
-- leads no soldiers there.
DROP PROCEDURE IF EXISTS xsp_SaveArmyGeneralCaptived $$
CREATE PROCEDURE xsp_SaveArmyGeneralCaptived(p_cityID INT, p_newCityID INT, p_generalName VARCHAR(50),
    p_ShowName VARCHAR(50), p_Gender INT, p_Icon INT, p_Church INT, p_GeneralType INT, p_professionType INT,
    p_Level INT, p_Pay INT, p_genGu INT, p_CurrExp BIGINT, p_CurrStrength INT, p_Strength INT,
    p_CurrEnergy INT, p_Energy INT, p_LastSaveCurrTime DATETIME, p_Devotion INT, p_Potential DOUBLE,
    p_Interior INT, p_Force INT, p_Brains INT, p_InitInterior INT, p_InitForce INT, p_InitBrains INT,
    p_State INT, p_RaptiveTime DATETIME)
BEGIN
    INSERT INTO citygeneralinfo (CityID, Name, ShowName, Gender, Icon, Church, GeneralType, ProfessionType,
        Level, Pay, GenGu, CurrExp, CurrStrength, Strength, CurrEnergy, Energy, LastSaveCurrTime, Devotion,
        Potential, Interior, `Force`, Brains, InitInterior, InitForce, InitBrains, State, RaptiveTime,
        LeadSoldierID, LeadSoldierNum)
    VALUES (p_newCityID, p_generalName, p_ShowName, p_Gender, p_Icon, p_Church, p_GeneralType, p_professionType,
        p_Level, p_Pay, p_genGu, p_CurrExp, p_CurrStrength, p_Strength, p_CurrEnergy, p_Energy, p_LastSaveCurrTime,
        p_Devotion, p_Potential, p_Interior, p_Force, p_Brains, p_InitInterior, p_InitForce, p_InitBrains,
        p_State, p_RaptiveTime, 0, 0)
    ON DUPLICATE KEY UPDATE CityID = p_newCityID, ShowName = p_ShowName, Gender = p_Gender, Icon = p_Icon,
        Church = p_Church, GeneralType = p_GeneralType, ProfessionType = p_professionType, Level = p_Level,
        Pay = p_Pay, GenGu = p_genGu, CurrExp = p_CurrExp, CurrStrength = p_CurrStrength, Strength = p_Strength,
        CurrEnergy = p_CurrEnergy, Energy = p_Energy, LastSaveCurrTime = p_LastSaveCurrTime, Devotion = p_Devotion,
        Potential = p_Potential, Interior = p_Interior, `Force` = p_Force, Brains = p_Brains,
        InitInterior = p_InitInterior, InitForce = p_InitForce, InitBrains = p_InitBrains, State = p_State,
        RaptiveTime = p_RaptiveTime, LeadSoldierID = 0, LeadSoldierNum = 0;
END $$

-- ---------------------------------------------------------------------------------------------
-- Results of occupy and revolt
-- ---------------------------------------------------------------------------------------------

-- p_saveType (EnumOccupySucc): 1 the field at p_posX/p_posY becomes a field of city p_cityID;
-- 2 the city there passes to user p_userID; 3 the main city there becomes a vassal of city p_cityID.
DROP PROCEDURE IF EXISTS xsp_SaveArmyOccupySucc $$
CREATE PROCEDURE xsp_SaveArmyOccupySucc(p_saveType INT, p_userID INT, p_cityID INT, p_posX INT, p_posY INT,
    p_occupyTime DATETIME, p_fieldLevel INT)
BEGIN
    DECLARE v_targetCityID INT DEFAULT 0;
    DECLARE v_targetUserID INT DEFAULT 0;
    IF p_saveType = 1 THEN
        DELETE FROM cityfieldinfo WHERE PosX = p_posX AND PosY = p_posY;
        INSERT INTO cityfieldinfo (CityID, PosX, PosY, TakeTime, GatherStatus, GatherStartTime, GatherHoldTime)
        VALUES (p_cityID, p_posX, p_posY, p_occupyTime, 0, p_occupyTime, 0);
    ELSE
        SELECT CityID, UserID INTO v_targetCityID, v_targetUserID FROM cityinfo
        WHERE PosX = p_posX AND PosY = p_posY LIMIT 1;
        IF p_saveType = 2 THEN
            UPDATE cityinfo SET UserID = p_userID, IsMainCity = 0, TakeTime = p_occupyTime
            WHERE CityID = v_targetCityID;
            DELETE FROM cityenslaveinfo WHERE CityID = v_targetCityID;
        ELSEIF p_saveType = 3 THEN
            REPLACE INTO cityenslaveinfo (UserID, CityID, FeudName, EnslaveTime, LastLevyTime, LairdUserID, LairdCityID)
            VALUES (v_targetUserID, v_targetCityID, '', p_occupyTime, p_occupyTime, p_userID, p_cityID);
        END IF;
    END IF;
END $$

-- A vassal city p_cityID threw off its laird p_lairdCityID.
DROP PROCEDURE IF EXISTS xsp_SaveArmyRevoltSucc $$
CREATE PROCEDURE xsp_SaveArmyRevoltSucc(p_cityID INT, p_lairdCityID INT, p_revoltTime DATETIME)
BEGIN
    DELETE FROM cityenslaveinfo WHERE CityID = p_cityID AND LairdCityID = p_lairdCityID;
    UPDATE cityinfo SET EnslaveFreeType = 2, EnslaveFreeTime = p_revoltTime WHERE CityID = p_cityID;
END $$

DELIMITER ;
