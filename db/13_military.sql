-- Military: the procedures the MilitaryRequest jobs reach (FengShenNetwork.Military.cs through
-- DbAccessItemGen.General / .Army / .FightSave / City) and the auto-free of vassal cities (MapManager): map favourites,
-- wounded and fled soldiers, defence tactics and allotted soldiers, the scout barrack and league
-- temple flags, new and given-up cities and fields, vassal cities.
-- Conventions as in db/02_state.sql (parameters in the C# ArrayList order, SET @ret = <code>).
-- Gold paid by a job is taken from cityinfo.Gold relative to the saved value, so the amount the city
-- produced since its LastUpdateTime stays its own.

-- The bag goods two jobs consume (FengShenNetwork.Military.cs FrozenTimeExtensionGoodsID,
-- EnslaveRansomGoodsID), sold in the mall.
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType, CanPresent) VALUES
    -- 冰封延期令: a frozen city's deadline moves three days later
    (4960, 'FrozenExtension', 0, 30, 1, 3, 2, 1),
    -- 赎身令: a vassal city buys itself free
    (4961, 'Ransom', 0, 100, 1, 10, 2, 1);

INSERT INTO mallgoodsinfo (GoodsID, MallClass) VALUES
    (4960, '2'),
    (4961, '2');

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Favourites (DbAccessItemGen.GenSaveFavoriteItem)
-- ---------------------------------------------------------------------------------------------

-- p_removeit 1 deletes the favourite, 0 adds or rewrites it.
DROP PROCEDURE IF EXISTS xsp_SaveEmperorFavorite $$
CREATE PROCEDURE xsp_SaveEmperorFavorite(p_userID INT, p_posX INT, p_posY INT, p_collectName VARCHAR(50),
    p_describe VARCHAR(255), p_removeit INT)
BEGIN
    IF p_removeit = 1 THEN
        DELETE FROM emperorfavorite WHERE UserID = p_userID AND PosX = p_posX AND PosY = p_posY;
    ELSE
        INSERT INTO emperorfavorite (UserID, PosX, PosY, CollectName, `Describe`)
        VALUES (p_userID, p_posX, p_posY, IFNULL(p_collectName, ''), IFNULL(p_describe, ''))
        ON DUPLICATE KEY UPDATE CollectName = VALUES(CollectName), `Describe` = VALUES(`Describe`);
    END IF;
END $$

-- ---------------------------------------------------------------------------------------------
-- Wounded and fled soldiers (DbAccessItemGen.FightSave): p_treatStr / p_suasiveStr "SoldierID=Num;..." are
-- the soldiers that came back into the ranks; the city paid p_treatPay / p_suasivePay gold.
-- ---------------------------------------------------------------------------------------------

DROP PROCEDURE IF EXISTS xsp_SaveTreatInjuredSoldier $$
CREATE PROCEDURE xsp_SaveTreatInjuredSoldier(p_cityID INT, p_treatStr VARCHAR(4000), p_treatPay INT)
BEGIN
    DECLARE v_rest VARCHAR(4000) DEFAULT IFNULL(p_treatStr, '');
    DECLARE v_item VARCHAR(100);
    DECLARE v_num INT;
    WHILE v_rest <> '' DO
        SET v_item = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        IF v_item <> '' THEN
            SET v_num = CAST(SUBSTRING_INDEX(v_item, '=', -1) AS SIGNED);
            UPDATE citysoldierinfo SET Num = Num + v_num, InjuredNum = GREATEST(InjuredNum - v_num, 0)
            WHERE CityID = p_cityID AND SoldierID = CAST(SUBSTRING_INDEX(v_item, '=', 1) AS SIGNED);
        END IF;
    END WHILE;
    UPDATE cityinfo SET Gold = Gold - p_treatPay WHERE CityID = p_cityID;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveSuasiveFleeSoldier $$
CREATE PROCEDURE xsp_SaveSuasiveFleeSoldier(p_cityID INT, p_suasiveStr VARCHAR(4000), p_suasivePay INT)
BEGIN
    DECLARE v_rest VARCHAR(4000) DEFAULT IFNULL(p_suasiveStr, '');
    DECLARE v_item VARCHAR(100);
    DECLARE v_num INT;
    WHILE v_rest <> '' DO
        SET v_item = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        IF v_item <> '' THEN
            SET v_num = CAST(SUBSTRING_INDEX(v_item, '=', -1) AS SIGNED);
            UPDATE citysoldierinfo SET Num = Num + v_num, FleeNum = GREATEST(FleeNum - v_num, 0)
            WHERE CityID = p_cityID AND SoldierID = CAST(SUBSTRING_INDEX(v_item, '=', 1) AS SIGNED);
        END IF;
    END WHILE;
    UPDATE cityinfo SET Gold = Gold - p_suasivePay WHERE CityID = p_cityID;
END $$

-- ---------------------------------------------------------------------------------------------
-- Defence (DbAccessItemGen.GenSaveDefenceTacticsItem; the allotted soldiers are saved by
-- xsp_SaveGeneralAllotSoldier of db/12_general.sql)
-- ---------------------------------------------------------------------------------------------

-- One tactic per defence class of a city.
DROP PROCEDURE IF EXISTS xsp_SaveDefenceTactics $$
CREATE PROCEDURE xsp_SaveDefenceTactics(p_cityID INT, p_DefenceClass INT, p_TacticsType INT, p_GoWarOrder INT,
    p_GoWarWithSoldier INT, p_General1 VARCHAR(50), p_MagicUse1 INT, p_General2 VARCHAR(50), p_MagicUse2 INT,
    p_General3 VARCHAR(50), p_MagicUse3 INT, p_General4 VARCHAR(50), p_MagicUse4 INT, p_General5 VARCHAR(50),
    p_MagicUse5 INT)
BEGIN
    REPLACE INTO citydefencetacticsinfo (CityID, DefenceClass, TacticsType, GoWarOrder, GoWarWithSoldier,
        General1, MagicUse1, General2, MagicUse2, General3, MagicUse3, General4, MagicUse4, General5, MagicUse5)
    VALUES (p_cityID, p_DefenceClass, p_TacticsType, p_GoWarOrder, p_GoWarWithSoldier,
        IFNULL(p_General1, ''), p_MagicUse1, IFNULL(p_General2, ''), p_MagicUse2, IFNULL(p_General3, ''), p_MagicUse3,
        IFNULL(p_General4, ''), p_MagicUse4, IFNULL(p_General5, ''), p_MagicUse5);
END $$

-- ---------------------------------------------------------------------------------------------
-- Manage-build flags (DbAccessItemGen.GenSaveResumeSpyQueueItem, DbAccessItemGen.GenSaveManageBuildOperDataItem)
-- ---------------------------------------------------------------------------------------------

-- The scout barrack's lost-scout count (OperData) is cleared for p_consumeNum gold.
DROP PROCEDURE IF EXISTS xsp_SaveResumeSpyQueue $$
CREATE PROCEDURE xsp_SaveResumeSpyQueue(p_cityID INT, p_spyBarrackNamedID INT, p_consumeNum INT)
BEGIN
    UPDATE citymanagebuildinfo SET OperData = '' WHERE CityID = p_cityID AND NamedID = p_spyBarrackNamedID;
    UPDATE cityinfo SET Gold = Gold - p_consumeNum WHERE CityID = p_cityID;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveManageBuildOperData $$
CREATE PROCEDURE xsp_SaveManageBuildOperData(p_cityID INT, p_namedID INT, p_position INT, p_operdata VARCHAR(1024))
BEGIN
    UPDATE citymanagebuildinfo SET OperData = IFNULL(p_operdata, '')
    WHERE CityID = p_cityID AND NamedID = p_namedID AND Position = p_position;
END $$

-- ---------------------------------------------------------------------------------------------
-- New and given-up cities and fields (DbAccessItemGen.Army)
-- ---------------------------------------------------------------------------------------------

-- p_generalStr "Name;Name;...": the generals of the army that built the city move into it with the
-- soldiers they lead in the army (run before the army's rows are removed). p_cityGuardName, when
-- given, is the new city's guard.
DROP PROCEDURE IF EXISTS xsp_SaveBuildCityGeneral $$
CREATE PROCEDURE xsp_SaveBuildCityGeneral(p_oldCityID INT, p_newCityID INT, p_generalStr VARCHAR(4000),
    p_cityGuardName VARCHAR(50))
BEGIN
    DECLARE v_rest VARCHAR(4000) DEFAULT IFNULL(p_generalStr, '');
    DECLARE v_name VARCHAR(50);
    WHILE v_rest <> '' DO
        SET v_name = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        IF v_name <> '' THEN
            UPDATE citygeneralinfo g
            SET g.CityID = p_newCityID, g.State = 4,
                g.LeadSoldierNum = IFNULL((SELECT a.Num FROM armygeneralinfo a WHERE a.General = v_name LIMIT 1), g.LeadSoldierNum)
            WHERE g.Name = v_name AND g.CityID = p_oldCityID;
        END IF;
    END WHILE;
    IF IFNULL(p_cityGuardName, '') <> '' THEN
        UPDATE citygeneralinfo SET State = 5 WHERE Name = p_cityGuardName AND CityID = p_newCityID;
    END IF;
END $$

-- The city leaves its emperor. Its vassal links end (its vassals are free, EnslaveFreeType 1). Given
-- to p_newEmperorID (> 0) it keeps all it has; given up (0) it is gone with all its rows, generals
-- included, and its tile and fields are free (db/03_map.sql's mapdata5 reads ownership from here).
DROP PROCEDURE IF EXISTS xsp_SaveGiveupCity $$
CREATE PROCEDURE xsp_SaveGiveupCity(p_cityID INT, p_newEmperorID INT)
BEGIN
    UPDATE cityinfo AS c INNER JOIN cityenslaveinfo AS e ON e.CityID = c.CityID
    SET c.EnslaveFreeType = 1, c.EnslaveFreeTime = NOW()
    WHERE e.LairdCityID = p_cityID;
    DELETE FROM cityenslaveinfo WHERE CityID = p_cityID OR LairdCityID = p_cityID;
    IF p_newEmperorID > 0 THEN
        UPDATE cityinfo SET UserID = p_newEmperorID WHERE CityID = p_cityID;
    ELSE
        DELETE FROM citygeneralequipinfo WHERE GeneralName IN (SELECT Name FROM citygeneralinfo WHERE CityID = p_cityID);
        DELETE FROM citygeneralinfo WHERE CityID = p_cityID;
        DELETE FROM cityresourceinfo WHERE CityID = p_cityID;
        DELETE FROM cityresourcebuildinfo WHERE CityID = p_cityID;
        DELETE FROM citymanagebuildinfo WHERE CityID = p_cityID;
        DELETE FROM cityfieldinfo WHERE CityID = p_cityID;
        DELETE FROM citysoldierinfo WHERE CityID = p_cityID;
        DELETE FROM citysoldiertraininfo WHERE CityID = p_cityID;
        DELETE FROM citydefenceinfo WHERE CityID = p_cityID;
        DELETE FROM citydefencebuildinfo WHERE CityID = p_cityID;
        DELETE FROM citydepotsaverate WHERE CityID = p_cityID;
        DELETE FROM citydefencetacticsinfo WHERE CityID = p_cityID;
        DELETE FROM cityinfo WHERE CityID = p_cityID;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveGiveupField $$
CREATE PROCEDURE xsp_SaveGiveupField(p_cityID INT, p_fieldPosX INT, p_fieldPosY INT)
BEGIN
    DELETE FROM cityfieldinfo WHERE CityID = p_cityID AND PosX = p_fieldPosX AND PosY = p_fieldPosY;
END $$

-- ---------------------------------------------------------------------------------------------
-- Vassal cities (cityenslaveinfo: the vassal UserID / CityID and its laird LairdUserID / LairdCityID)
-- ---------------------------------------------------------------------------------------------

-- A levy (or a laird quest) is the laird's deal with the vassal for the day (LastLevyTime).
DROP PROCEDURE IF EXISTS xsp_SaveEnslaveLevyUpon $$
CREATE PROCEDURE xsp_SaveEnslaveLevyUpon(p_lairdUserID INT, p_lairdCityID INT, p_enslaveUserID INT,
    p_enslaveCityID INT, p_levyTime DATETIME)
BEGIN
    UPDATE cityenslaveinfo SET LastLevyTime = p_levyTime
    WHERE CityID = p_enslaveCityID AND LairdCityID = p_lairdCityID;
END $$

-- Alms are the laird's deal with the vassal for the day too, and earn him p_addReputation.
DROP PROCEDURE IF EXISTS xsp_SaveEnslaveAlmsgiving $$
CREATE PROCEDURE xsp_SaveEnslaveAlmsgiving(p_lairdUserID INT, p_lairdCityID INT, p_enslaveUserID INT,
    p_enslaveCityID INT, p_almsgivingTime DATETIME, p_addReputation INT)
BEGIN
    UPDATE cityenslaveinfo SET LastLevyTime = p_almsgivingTime
    WHERE CityID = p_enslaveCityID AND LairdCityID = p_lairdCityID;
    UPDATE emperorinfo SET Reputation = Reputation + p_addReputation WHERE UserID = p_lairdUserID;
END $$

-- The vassal is freed by its laird or by the auto-free timer (MapManager): EnslaveFreeType 1 at
-- p_freeTime; the laird is credited the reputation it delivered while held.
DROP PROCEDURE IF EXISTS xsp_SaveEnslaveAutoFree $$
CREATE PROCEDURE xsp_SaveEnslaveAutoFree(p_lairdUserID INT, p_lairdCityID INT, p_enslaveUserID INT,
    p_enslaveCityID INT, p_freeTime DATETIME, p_addReputation INT)
BEGIN
    DELETE FROM cityenslaveinfo WHERE CityID = p_enslaveCityID AND LairdCityID = p_lairdCityID;
    UPDATE cityinfo SET EnslaveFreeType = 1, EnslaveFreeTime = p_freeTime WHERE CityID = p_enslaveCityID;
    UPDATE emperorinfo SET Reputation = Reputation + p_addReputation WHERE UserID = p_lairdUserID;
END $$

-- The vassal buys itself free (EnslaveFreeType 1 at p_ransomTime); the laird's account gets
-- p_presentGiftCertificate gift certificates.
DROP PROCEDURE IF EXISTS xsp_SaveEnslaveRansom $$
CREATE PROCEDURE xsp_SaveEnslaveRansom(p_lairdUserID INT, p_lairdCityID INT, p_enslaveUserID INT,
    p_enslaveCityID INT, p_ransomTime DATETIME, p_presentGiftCertificate INT)
BEGIN
    DELETE FROM cityenslaveinfo WHERE CityID = p_enslaveCityID AND LairdCityID = p_lairdCityID;
    UPDATE cityinfo SET EnslaveFreeType = 1, EnslaveFreeTime = p_ransomTime WHERE CityID = p_enslaveCityID;
    UPDATE alluser SET GiftCertificate = GiftCertificate + p_presentGiftCertificate WHERE UserID = p_lairdUserID;
END $$

DELIMITER ;
