-- Buildings, research, soldiers and defences (BuildRequest group): the procedures the EmperorInfo
-- deals and their timer finishes call through DbAccessItemGen.BuildDeals / .Recruit. Loaded after db/01..03.
-- Parameters in the order the C# ArrayList passes them; the rows are the ones the start-up loads
-- read (cityinfo Official* / Rampart*, cityresourcebuildinfo, citymanagebuildinfo,
-- emperortechnologyinfo, citysoldiertraininfo, citysoldierinfo, citydefencebuildinfo,
-- citydefenceinfo). A spend is kept as day / hour / minute / second, "no time" is 1900-01-01.

-- The demolition item EmperorInfo's *BuildBackoutDeal consume for a direct take-down (goods 4918),
-- and the speed-ups of research and of recruiting (class 1 InteriorSpeedUp, Data1 = the work:
-- 2 research, 3 recruit; Data2 / Data3 = 300 seconds, 50 percent), beside 301 of building.
INSERT IGNORE INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType,
    Data1, Data2, Data3, CanPresent) VALUES
    (4918, 'Demolish', 0, 10, 1, 1, 1, '', '', '', 1),
    (303, 'ResearchSpeedUp', 1, 10, 1, 1, 1, '2', '300', '1', 1),
    (304, 'RecruitSpeedUp', 1, 10, 1, 1, 1, '3', '50', '2', 1);

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Official building and rampart (cityinfo)
-- ---------------------------------------------------------------------------------------------

-- Start / finish of an official upgrade or take-down; the city guard's experience with it.
DROP PROCEDURE IF EXISTS xsp_SaveOfficialBuildUpgradeDeal $$
CREATE PROCEDURE xsp_SaveOfficialBuildUpgradeDeal(p_cityID INT, p_level INT, p_buildStatus INT,
    p_buildStartTime DATETIME, p_buildSpendDay INT, p_buildSpendHour INT, p_buildSpendMinute INT,
    p_buildSpendSecond INT, p_cityGuardName VARCHAR(50), p_currExp BIGINT, p_lastSaveExpTime DATETIME)
BEGIN
    UPDATE cityinfo SET OfficialLevel = p_level, OfficialBuildStatus = p_buildStatus,
        OfficialBuildStartTime = p_buildStartTime, OfficialBuildSpendDay = p_buildSpendDay,
        OfficialBuildSpendHour = p_buildSpendHour, OfficialBuildSpendMinute = p_buildSpendMinute,
        OfficialBuildSpendSecond = p_buildSpendSecond, LastSaveCityGuardExpTime = p_lastSaveExpTime
    WHERE CityID = p_cityID;
    IF IFNULL(p_cityGuardName, '') <> '' THEN
        UPDATE citygeneralinfo SET CurrExp = p_currExp WHERE Name = p_cityGuardName;
    END IF;
END $$

-- Cancel of an official upgrade or take-down: the level stays, the work stops.
DROP PROCEDURE IF EXISTS xsp_SaveCancelOfficialBuildUpgradeDeal $$
CREATE PROCEDURE xsp_SaveCancelOfficialBuildUpgradeDeal(p_cityID INT)
BEGIN
    UPDATE cityinfo SET OfficialBuildStatus = 0 WHERE CityID = p_cityID;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveOfficialBuildAccelerateDeal $$
CREATE PROCEDURE xsp_SaveOfficialBuildAccelerateDeal(p_cityID INT, p_buildSpendDay INT, p_buildSpendHour INT,
    p_buildSpendMinute INT, p_buildSpendSecond INT)
BEGIN
    UPDATE cityinfo SET OfficialBuildSpendDay = p_buildSpendDay, OfficialBuildSpendHour = p_buildSpendHour,
        OfficialBuildSpendMinute = p_buildSpendMinute, OfficialBuildSpendSecond = p_buildSpendSecond
    WHERE CityID = p_cityID;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveRampartBuildUpgradeDeal $$
CREATE PROCEDURE xsp_SaveRampartBuildUpgradeDeal(p_cityID INT, p_level INT, p_buildStatus INT,
    p_buildStartTime DATETIME, p_buildSpendDay INT, p_buildSpendHour INT, p_buildSpendMinute INT,
    p_buildSpendSecond INT, p_cityGuardName VARCHAR(50), p_currExp BIGINT, p_lastSaveExpTime DATETIME)
BEGIN
    UPDATE cityinfo SET RampartLevel = p_level, RampartBuildStatus = p_buildStatus,
        RampartBuildStartTime = p_buildStartTime, RampartBuildSpendDay = p_buildSpendDay,
        RampartBuildSpendHour = p_buildSpendHour, RampartBuildSpendMinute = p_buildSpendMinute,
        RampartBuildSpendSecond = p_buildSpendSecond, LastSaveCityGuardExpTime = p_lastSaveExpTime
    WHERE CityID = p_cityID;
    IF IFNULL(p_cityGuardName, '') <> '' THEN
        UPDATE citygeneralinfo SET CurrExp = p_currExp WHERE Name = p_cityGuardName;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveCancelRampartBuildUpgradeDeal $$
CREATE PROCEDURE xsp_SaveCancelRampartBuildUpgradeDeal(p_cityID INT)
BEGIN
    UPDATE cityinfo SET RampartBuildStatus = 0 WHERE CityID = p_cityID;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveRampartBuildAccelerateDeal $$
CREATE PROCEDURE xsp_SaveRampartBuildAccelerateDeal(p_cityID INT, p_buildSpendDay INT, p_buildSpendHour INT,
    p_buildSpendMinute INT, p_buildSpendSecond INT)
BEGIN
    UPDATE cityinfo SET RampartBuildSpendDay = p_buildSpendDay, RampartBuildSpendHour = p_buildSpendHour,
        RampartBuildSpendMinute = p_buildSpendMinute, RampartBuildSpendSecond = p_buildSpendSecond
    WHERE CityID = p_cityID;
END $$

-- ---------------------------------------------------------------------------------------------
-- Resource buildings (p_isresourcebuild 1, cityresourcebuildinfo) and manage buildings
-- (citymanagebuildinfo), keyed by city, named id and position
-- ---------------------------------------------------------------------------------------------

-- Start (a new building is inserted at level 0) or finish of an upgrade, with the guard's experience.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralBuildUpgradeDeal $$
CREATE PROCEDURE xsp_SaveGeneralBuildUpgradeDeal(p_cityID INT, p_isresourcebuild INT, p_namedID INT,
    p_position INT, p_level INT, p_buildStatus INT, p_buildStartTime DATETIME, p_buildSpendDay INT,
    p_buildSpendHour INT, p_buildSpendMinute INT, p_buildSpendSecond INT, p_cityGuardName VARCHAR(50),
    p_currExp BIGINT, p_lastSaveExpTime DATETIME)
BEGIN
    IF p_isresourcebuild = 1 THEN
        INSERT INTO cityresourcebuildinfo (CityID, Position, NamedID, Level, BuildStatus, BuildStartTime,
            BuildSpendDay, BuildSpendHour, BuildSpendMinute, BuildSpendSecond)
        VALUES (p_cityID, p_position, p_namedID, p_level, p_buildStatus, p_buildStartTime, p_buildSpendDay,
            p_buildSpendHour, p_buildSpendMinute, p_buildSpendSecond)
        ON DUPLICATE KEY UPDATE Level = VALUES(Level), BuildStatus = VALUES(BuildStatus),
            BuildStartTime = VALUES(BuildStartTime), BuildSpendDay = VALUES(BuildSpendDay),
            BuildSpendHour = VALUES(BuildSpendHour), BuildSpendMinute = VALUES(BuildSpendMinute),
            BuildSpendSecond = VALUES(BuildSpendSecond);
    ELSE
        INSERT INTO citymanagebuildinfo (CityID, Position, NamedID, Level, BuildStatus, BuildStartTime,
            BuildSpendDay, BuildSpendHour, BuildSpendMinute, BuildSpendSecond)
        VALUES (p_cityID, p_position, p_namedID, p_level, p_buildStatus, p_buildStartTime, p_buildSpendDay,
            p_buildSpendHour, p_buildSpendMinute, p_buildSpendSecond)
        ON DUPLICATE KEY UPDATE Level = VALUES(Level), BuildStatus = VALUES(BuildStatus),
            BuildStartTime = VALUES(BuildStartTime), BuildSpendDay = VALUES(BuildSpendDay),
            BuildSpendHour = VALUES(BuildSpendHour), BuildSpendMinute = VALUES(BuildSpendMinute),
            BuildSpendSecond = VALUES(BuildSpendSecond);
    END IF;
    UPDATE cityinfo SET LastSaveCityGuardExpTime = p_lastSaveExpTime WHERE CityID = p_cityID;
    IF IFNULL(p_cityGuardName, '') <> '' THEN
        UPDATE citygeneralinfo SET CurrExp = p_currExp WHERE Name = p_cityGuardName;
    END IF;
END $$

-- Cancel of an upgrade or of a take-down (p_level = the level the building keeps): a building that
-- was still being built (level 0) goes away, any other one is back to normal.
DROP PROCEDURE IF EXISTS xsp_SaveCancelGeneralBuildUpgradeDeal $$
CREATE PROCEDURE xsp_SaveCancelGeneralBuildUpgradeDeal(p_cityID INT, p_isresourcebuild INT, p_namedID INT,
    p_position INT, p_level INT)
BEGIN
    IF p_isresourcebuild = 1 THEN
        IF p_level = 0 THEN
            DELETE FROM cityresourcebuildinfo WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        ELSE
            UPDATE cityresourcebuildinfo SET BuildStatus = 0
            WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        END IF;
    ELSE
        IF p_level = 0 THEN
            DELETE FROM citymanagebuildinfo WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        ELSE
            UPDATE citymanagebuildinfo SET BuildStatus = 0
            WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        END IF;
    END IF;
END $$

-- Start or finish of a take-down: a building down to level 0 and at rest is gone.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralBuildBackoutDeal $$
CREATE PROCEDURE xsp_SaveGeneralBuildBackoutDeal(p_cityID INT, p_isresourcebuild INT, p_namedID INT,
    p_position INT, p_level INT, p_buildStatus INT, p_buildStartTime DATETIME, p_buildSpendDay INT,
    p_buildSpendHour INT, p_buildSpendMinute INT, p_buildSpendSecond INT)
BEGIN
    IF p_isresourcebuild = 1 THEN
        IF p_level = 0 AND p_buildStatus = 0 THEN
            DELETE FROM cityresourcebuildinfo WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        ELSE
            UPDATE cityresourcebuildinfo SET Level = p_level, BuildStatus = p_buildStatus,
                BuildStartTime = p_buildStartTime, BuildSpendDay = p_buildSpendDay, BuildSpendHour = p_buildSpendHour,
                BuildSpendMinute = p_buildSpendMinute, BuildSpendSecond = p_buildSpendSecond
            WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        END IF;
    ELSE
        IF p_level = 0 AND p_buildStatus = 0 THEN
            DELETE FROM citymanagebuildinfo WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        ELSE
            UPDATE citymanagebuildinfo SET Level = p_level, BuildStatus = p_buildStatus,
                BuildStartTime = p_buildStartTime, BuildSpendDay = p_buildSpendDay, BuildSpendHour = p_buildSpendHour,
                BuildSpendMinute = p_buildSpendMinute, BuildSpendSecond = p_buildSpendSecond
            WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
        END IF;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveGeneralBuildAccelerateDeal $$
CREATE PROCEDURE xsp_SaveGeneralBuildAccelerateDeal(p_cityID INT, p_isresourcebuild INT, p_namedID INT,
    p_position INT, p_buildSpendDay INT, p_buildSpendHour INT, p_buildSpendMinute INT, p_buildSpendSecond INT)
BEGIN
    IF p_isresourcebuild = 1 THEN
        UPDATE cityresourcebuildinfo SET BuildSpendDay = p_buildSpendDay, BuildSpendHour = p_buildSpendHour,
            BuildSpendMinute = p_buildSpendMinute, BuildSpendSecond = p_buildSpendSecond
        WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
    ELSE
        UPDATE citymanagebuildinfo SET BuildSpendDay = p_buildSpendDay, BuildSpendHour = p_buildSpendHour,
            BuildSpendMinute = p_buildSpendMinute, BuildSpendSecond = p_buildSpendSecond
        WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
    END IF;
END $$

-- ---------------------------------------------------------------------------------------------
-- Research (emperortechnologyinfo, one row per emperor and technology)
-- ---------------------------------------------------------------------------------------------

-- Start (a new technology is inserted at level 0) or finish of a research.
DROP PROCEDURE IF EXISTS xsp_SaveTechnologyResearchDeal $$
CREATE PROCEDURE xsp_SaveTechnologyResearchDeal(p_userID INT, p_namedID INT, p_level INT, p_researchStatus INT,
    p_researchStartTime DATETIME, p_researchSpendDay INT, p_researchSpendHour INT, p_researchSpendMinute INT,
    p_researchSpendSecond INT, p_researchCityID INT)
BEGIN
    INSERT INTO emperortechnologyinfo (UserID, NamedID, Level, ResearchStatus, ResearchStartTime, ResearchSpendDay,
        ResearchSpendHour, ResearchSpendMinute, ResearchSpendSecond, ResearchCityID)
    VALUES (p_userID, p_namedID, p_level, p_researchStatus, p_researchStartTime, p_researchSpendDay,
        p_researchSpendHour, p_researchSpendMinute, p_researchSpendSecond, p_researchCityID)
    ON DUPLICATE KEY UPDATE Level = VALUES(Level), ResearchStatus = VALUES(ResearchStatus),
        ResearchStartTime = VALUES(ResearchStartTime), ResearchSpendDay = VALUES(ResearchSpendDay),
        ResearchSpendHour = VALUES(ResearchSpendHour), ResearchSpendMinute = VALUES(ResearchSpendMinute),
        ResearchSpendSecond = VALUES(ResearchSpendSecond), ResearchCityID = VALUES(ResearchCityID);
END $$

-- Cancel (p_level = the level kept): a technology never learnt goes away.
DROP PROCEDURE IF EXISTS xsp_SaveCancelTechnologyResearchDeal $$
CREATE PROCEDURE xsp_SaveCancelTechnologyResearchDeal(p_userID INT, p_namedID INT, p_level INT)
BEGIN
    IF p_level = 0 THEN
        DELETE FROM emperortechnologyinfo WHERE UserID = p_userID AND NamedID = p_namedID;
    ELSE
        UPDATE emperortechnologyinfo SET Level = p_level, ResearchStatus = 0, ResearchCityID = 0
        WHERE UserID = p_userID AND NamedID = p_namedID;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveTechnologyResearchAccelerateDeal $$
CREATE PROCEDURE xsp_SaveTechnologyResearchAccelerateDeal(p_userID INT, p_namedID INT, p_researchSpendDay INT,
    p_researchSpendHour INT, p_researchSpendMinute INT, p_researchSpendSecond INT)
BEGIN
    UPDATE emperortechnologyinfo SET ResearchSpendDay = p_researchSpendDay, ResearchSpendHour = p_researchSpendHour,
        ResearchSpendMinute = p_researchSpendMinute, ResearchSpendSecond = p_researchSpendSecond
    WHERE UserID = p_userID AND NamedID = p_namedID;
END $$

-- ---------------------------------------------------------------------------------------------
-- Soldiers: recruit orders (citysoldiertraininfo, keyed by RecruitID) and held soldiers
-- (citysoldierinfo)
-- ---------------------------------------------------------------------------------------------

DROP PROCEDURE IF EXISTS xsp_SaveSoliderRecruitDeal $$
CREATE PROCEDURE xsp_SaveSoliderRecruitDeal(p_recruitID VARCHAR(64), p_cityID INT, p_barracksPos INT,
    p_soldierID INT, p_recruitNum INT, p_recruitTime DATETIME, p_trainStartTime DATETIME, p_trainSpendDay INT,
    p_trainSpendHour INT, p_trainSpendMinute INT, p_trainSpendSecond INT)
BEGIN
    INSERT INTO citysoldiertraininfo (RecruitID, CityID, BarracksPos, SoldierID, RecruitNum, RecruitTime,
        TrainStartTime, TrainSpendDay, TrainSpendHour, TrainSpendMinute, TrainSpendSecond, Accelerated)
    VALUES (p_recruitID, p_cityID, p_barracksPos, p_soldierID, p_recruitNum, p_recruitTime, p_trainStartTime,
        p_trainSpendDay, p_trainSpendHour, p_trainSpendMinute, p_trainSpendSecond, 0);
END $$

-- Cancel of an order; the next order of the barrack (if any) starts at p_nextTrainStartTime.
DROP PROCEDURE IF EXISTS xsp_SaveCancelSoliderRecruitDeal $$
CREATE PROCEDURE xsp_SaveCancelSoliderRecruitDeal(p_recruitID VARCHAR(64), p_nextRecruitID VARCHAR(64),
    p_nextTrainStartTime DATETIME)
BEGIN
    DELETE FROM citysoldiertraininfo WHERE RecruitID = p_recruitID;
    IF IFNULL(p_nextRecruitID, '') <> '' THEN
        UPDATE citysoldiertraininfo SET TrainStartTime = p_nextTrainStartTime WHERE RecruitID = p_nextRecruitID;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveRecruitSoliderAccelerateDeal $$
CREATE PROCEDURE xsp_SaveRecruitSoliderAccelerateDeal(p_recruitID VARCHAR(64), p_trainSpendDay INT,
    p_trainSpendHour INT, p_trainSpendMinute INT, p_trainSpendSecond INT)
BEGIN
    UPDATE citysoldiertraininfo SET TrainSpendDay = p_trainSpendDay, TrainSpendHour = p_trainSpendHour,
        TrainSpendMinute = p_trainSpendMinute, TrainSpendSecond = p_trainSpendSecond, Accelerated = 1
    WHERE RecruitID = p_recruitID;
END $$

-- An order is trained: its soldiers join the city's, the order goes, the next one starts.
DROP PROCEDURE IF EXISTS xsp_SaveOnSoldierTrainFinish $$
CREATE PROCEDURE xsp_SaveOnSoldierTrainFinish(p_recruitID VARCHAR(64), p_nextRecruitID VARCHAR(64),
    p_trainStartTime DATETIME, p_trainSpendDay INT, p_trainSpendHour INT, p_trainSpendMinute INT,
    p_trainSpendSecond INT)
BEGIN
    INSERT INTO citysoldierinfo (CityID, SoldierID, Num)
    SELECT CityID, SoldierID, RecruitNum FROM citysoldiertraininfo WHERE RecruitID = p_recruitID
    ON DUPLICATE KEY UPDATE Num = citysoldierinfo.Num + VALUES(Num);
    DELETE FROM citysoldiertraininfo WHERE RecruitID = p_recruitID;
    IF IFNULL(p_nextRecruitID, '') <> '' THEN
        UPDATE citysoldiertraininfo SET TrainStartTime = p_trainStartTime, TrainSpendDay = p_trainSpendDay,
            TrainSpendHour = p_trainSpendHour, TrainSpendMinute = p_trainSpendMinute,
            TrainSpendSecond = p_trainSpendSecond
        WHERE RecruitID = p_nextRecruitID;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveSoldierDismiss $$
CREATE PROCEDURE xsp_SaveSoldierDismiss(p_cityID INT, p_soldierID INT, p_dismissNum INT)
BEGIN
    UPDATE citysoldierinfo SET Num = Num - p_dismissNum WHERE CityID = p_cityID AND SoldierID = p_soldierID;
    DELETE FROM citysoldierinfo WHERE CityID = p_cityID AND SoldierID = p_soldierID AND Num = 0 AND InjuredNum = 0
        AND FleeNum = 0;
END $$

-- ---------------------------------------------------------------------------------------------
-- Defences: build orders (citydefencebuildinfo, keyed by BuildID) and held defences (citydefenceinfo)
-- ---------------------------------------------------------------------------------------------

DROP PROCEDURE IF EXISTS xsp_SaveDefenceBuildDeal $$
CREATE PROCEDURE xsp_SaveDefenceBuildDeal(p_buildID VARCHAR(64), p_cityID INT, p_defenceID INT, p_buildNum INT,
    p_layoutTime DATETIME, p_buildStartTime DATETIME, p_buildSpendDay INT, p_buildSpendHour INT,
    p_buildSpendMinute INT, p_buildSpendSecond INT)
BEGIN
    INSERT INTO citydefencebuildinfo (BuildID, CityID, DefenceID, BuildNum, LayoutTime, BuildStartTime,
        BuildSpendDay, BuildSpendHour, BuildSpendMinute, BuildSpendSecond, Accelerated)
    VALUES (p_buildID, p_cityID, p_defenceID, p_buildNum, p_layoutTime, p_buildStartTime, p_buildSpendDay,
        p_buildSpendHour, p_buildSpendMinute, p_buildSpendSecond, 0);
END $$

DROP PROCEDURE IF EXISTS xsp_SaveCancelDefenceBuildDeal $$
CREATE PROCEDURE xsp_SaveCancelDefenceBuildDeal(p_buildID VARCHAR(64), p_nextBuildID VARCHAR(64),
    p_nextBuildStartTime DATETIME)
BEGIN
    DELETE FROM citydefencebuildinfo WHERE BuildID = p_buildID;
    IF IFNULL(p_nextBuildID, '') <> '' THEN
        UPDATE citydefencebuildinfo SET BuildStartTime = p_nextBuildStartTime WHERE BuildID = p_nextBuildID;
    END IF;
END $$

-- An order is built: its defences join the city's, the order goes, the next one starts.
DROP PROCEDURE IF EXISTS xsp_SaveOnDefenceBuildFinish $$
CREATE PROCEDURE xsp_SaveOnDefenceBuildFinish(p_buildID VARCHAR(64), p_nextBuildID VARCHAR(64),
    p_buildStartTime DATETIME, p_buildSpendDay INT, p_buildSpendHour INT, p_buildSpendMinute INT,
    p_buildSpendSecond INT)
BEGIN
    INSERT INTO citydefenceinfo (CityID, DefenceID, Num)
    SELECT CityID, DefenceID, BuildNum FROM citydefencebuildinfo WHERE BuildID = p_buildID
    ON DUPLICATE KEY UPDATE Num = citydefenceinfo.Num + VALUES(Num);
    DELETE FROM citydefencebuildinfo WHERE BuildID = p_buildID;
    IF IFNULL(p_nextBuildID, '') <> '' THEN
        UPDATE citydefencebuildinfo SET BuildStartTime = p_buildStartTime, BuildSpendDay = p_buildSpendDay,
            BuildSpendHour = p_buildSpendHour, BuildSpendMinute = p_buildSpendMinute,
            BuildSpendSecond = p_buildSpendSecond
        WHERE BuildID = p_nextBuildID;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveDefenceBackout $$
CREATE PROCEDURE xsp_SaveDefenceBackout(p_cityID INT, p_defenceID INT, p_backoutNum INT)
BEGIN
    UPDATE citydefenceinfo SET Num = Num - p_backoutNum WHERE CityID = p_cityID AND DefenceID = p_defenceID;
    DELETE FROM citydefenceinfo WHERE CityID = p_cityID AND DefenceID = p_defenceID AND Num = 0;
END $$

DELIMITER ;
