-- Generals, their equipment and horses (FengShenNetwork.General.cs): the procedures the general jobs
-- reach that db/01..03 lack, and the config rows these jobs need. Parameters in the order the C#
-- passes them; a procedure reports its own failure with SET @ret = <code>.
-- Procedures shared with other groups (the bag, money, army and elfland saves) are written with
-- DROP ... IF EXISTS so that one copy stays whichever file loads last.

-- ---------------------------------------------------------------------------------------------
-- Config rows the general jobs use
-- ---------------------------------------------------------------------------------------------
-- 1101 GenGu goods (GenGuModify 27: change 1..3, top 40); 1102 treasure (Cimelia 8: devotion +10);
-- 1103 experience medicine (GeneralUpgrade 4: raise experience by 500); 1104 gem (EquipGem 19);
-- 1111..1115 forging material kinds 1 normal, 2 advanced, 3..5 runes 1..3 (ForgingMaterial 21).
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType,
                       Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10, CanPresent) VALUES
    (1101, 'GenGuPill', 27, 10, 1, 1, 0, '', '1', '3', '40', '', '', '', '', '', '', 1),
    (1102, 'Treasure', 8, 10, 1, 1, 0, '10', '', '', '', '', '', '', '', '', '', 1),
    (1103, 'ExpMedicine', 4, 10, 1, 1, 0, '2', '3', '500', '1', '', '', '', '', '', '', 1),
    (1104, 'Gem', 19, 10, 1, 1, 0, '1', '5', '0', '', '', '', '', '', '', '', 1),
    (1111, 'ForgeStone', 21, 10, 1, 1, 0, '1', '', '', '', '', '', '', '', '', '', 1),
    (1112, 'FineForgeStone', 21, 10, 1, 1, 0, '2', '', '', '', '', '', '', '', '', '', 1),
    (1113, 'KeepRune', 21, 10, 1, 1, 0, '3', '', '', '', '', '', '', '', '', '', 1),
    (1114, 'SafeRune', 21, 10, 1, 1, 0, '4', '', '', '', '', '', '', '', '', '', 1),
    (1115, 'LuckRune', 21, 10, 1, 1, 0, '5', '', '', '', '', '', '', '', '', '', 1);

-- Rebirth furnaces 1 and 2 for generals of level 10..20: percent, GenGu gained, gold.
INSERT INTO metempsychosisconfiginfo (UseType, GeneralLevel, Data1, Data2, Data3)
SELECT 1, seq, 50, 2, 1000 FROM seq_10_to_20
UNION ALL SELECT 2, seq, 80, 4, 5000 FROM seq_10_to_20;

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Generals
-- ---------------------------------------------------------------------------------------------

-- Gen.3 GenSaveRecruitCaptivedGeneralItem: the captive joins the city.
DROP PROCEDURE IF EXISTS xsp_SaveRecruitCaptivedGeneral $$
CREATE PROCEDURE xsp_SaveRecruitCaptivedGeneral(p_cityID INT, p_Name VARCHAR(50), p_State INT, p_Devotion INT)
BEGIN
    UPDATE citygeneralinfo SET State = p_State, Devotion = p_Devotion, RaptiveTime = '1900-01-01 00:00:00'
    WHERE Name = p_Name AND CityID = p_cityID;
    IF ROW_COUNT() = 0 AND NOT EXISTS (SELECT 1 FROM citygeneralinfo WHERE Name = p_Name AND CityID = p_cityID) THEN
        SET @ret = 1;
    END IF;
END $$

-- Gen.3 GenSaveFireGeneralItem: the general and whatever he still wears leave the game.
DROP PROCEDURE IF EXISTS xsp_SaveFireGeneral $$
CREATE PROCEDURE xsp_SaveFireGeneral(p_cityID INT, p_Name VARCHAR(50))
BEGIN
    DELETE FROM citygeneralequipinfo WHERE GeneralName = p_Name;
    DELETE FROM citygeneralinfo WHERE Name = p_Name AND CityID = p_cityID;
END $$

-- Gen.3 GenSaveReleaseCaptivedGeneralItem: the captive goes free.
DROP PROCEDURE IF EXISTS xsp_SaveReleaseCaptivedGeneral $$
CREATE PROCEDURE xsp_SaveReleaseCaptivedGeneral(p_cityID INT, p_Name VARCHAR(50))
BEGIN
    DELETE FROM citygeneralequipinfo WHERE GeneralName = p_Name;
    DELETE FROM citygeneralinfo WHERE Name = p_Name AND CityID = p_cityID;
END $$

-- Gen.3 GenSaveSetCityGuardItem: the old guard (with his settled experience) goes back to idle (4),
-- the new one becomes guard (5); either name may be empty.
DROP PROCEDURE IF EXISTS xsp_SaveSetCityGuard $$
CREATE PROCEDURE xsp_SaveSetCityGuard(p_cityID INT, p_oldCityGuardName VARCHAR(50), p_oldCityGuardExp BIGINT,
    p_newCityGuardName VARCHAR(50), p_lastSaveExpTime DATETIME)
BEGIN
    IF IFNULL(p_oldCityGuardName, '') <> '' THEN
        UPDATE citygeneralinfo SET State = 4, CurrExp = IF(p_oldCityGuardExp > 0, p_oldCityGuardExp, CurrExp)
        WHERE Name = p_oldCityGuardName AND CityID = p_cityID;
    END IF;
    IF IFNULL(p_newCityGuardName, '') <> '' THEN
        UPDATE citygeneralinfo SET State = 4 WHERE CityID = p_cityID AND State = 5 AND Name <> p_newCityGuardName;
        UPDATE citygeneralinfo SET State = 5 WHERE Name = p_newCityGuardName AND CityID = p_cityID;
    END IF;
    UPDATE cityinfo SET LastSaveCityGuardExpTime = p_lastSaveExpTime WHERE CityID = p_cityID;
END $$

-- Gen.3 GenSaveGeneralNameItem: the shown name of a general (his Name stays the key).
DROP PROCEDURE IF EXISTS xsp_SaveGeneralName $$
CREATE PROCEDURE xsp_SaveGeneralName(p_cityID INT, p_general VARCHAR(50), p_newGeneralName VARCHAR(50))
BEGIN
    UPDATE citygeneralinfo SET ShowName = p_newGeneralName WHERE Name = p_general AND CityID = p_cityID;
END $$

-- Gen.4 GenSaveGeneralUpgradeItem.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralUpgrade $$
CREATE PROCEDURE xsp_SaveGeneralUpgrade(p_cityID INT, p_generalName VARCHAR(50), p_level INT, p_currExp BIGINT,
    p_potential DOUBLE, p_lastSaveExpTime DATETIME, p_lastLevel INT, p_updDelExp INT, p_updAddPotential DOUBLE,
    p_lastInterior INT, p_lastForce INT, p_lastBrains INT, p_strskill VARCHAR(255), p_finalskil INT)
BEGIN
    UPDATE citygeneralinfo SET Level = p_level, CurrExp = p_currExp, Potential = p_potential, LastLevel = p_lastLevel,
        UpdDelExp = p_updDelExp, UpdAddPotential = p_updAddPotential, LastInterior = p_lastInterior,
        LastForce = p_lastForce, LastBrains = p_lastBrains, SkillList = IFNULL(p_strskill, ''), FinalSkill = p_finalskil
    WHERE Name = p_generalName AND CityID = p_cityID;
    UPDATE cityinfo SET LastSaveCityGuardExpTime = p_lastSaveExpTime WHERE CityID = p_cityID;
END $$

-- Gen.4 GenSaveGeneralWashPointItem / GenSaveGeneralSavePointItem: potential and the three stats.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralWashPoint $$
CREATE PROCEDURE xsp_SaveGeneralWashPoint(p_cityID INT, p_generalName VARCHAR(50), p_potential DOUBLE,
    p_interior INT, p_force INT, p_brains INT)
BEGIN
    UPDATE citygeneralinfo SET Potential = p_potential, Interior = p_interior, `Force` = p_force, Brains = p_brains
    WHERE Name = p_generalName AND CityID = p_cityID;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveGeneralSavePoint $$
CREATE PROCEDURE xsp_SaveGeneralSavePoint(p_cityID INT, p_generalName VARCHAR(50), p_potential DOUBLE,
    p_interior INT, p_force INT, p_brains INT)
BEGIN
    UPDATE citygeneralinfo SET Potential = p_potential, Interior = p_interior, `Force` = p_force, Brains = p_brains
    WHERE Name = p_generalName AND CityID = p_cityID;
END $$

-- Gen.4 GenSaveGeneralUseCimeliaItem: p_upgradeType 1 current strength, 2 current energy, 3 experience,
-- 4 top strength, 5 top energy.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralUseCimelia $$
CREATE PROCEDURE xsp_SaveGeneralUseCimelia(p_cityID INT, p_generalName VARCHAR(50), p_upgradeType INT,
    p_newVal BIGINT, p_lastSaveExpTime DATETIME)
BEGIN
    UPDATE citygeneralinfo SET
        CurrStrength = IF(p_upgradeType = 1, p_newVal, CurrStrength),
        CurrEnergy = IF(p_upgradeType = 2, p_newVal, CurrEnergy),
        CurrExp = IF(p_upgradeType = 3, p_newVal, CurrExp),
        Strength = IF(p_upgradeType = 4, p_newVal, Strength),
        Energy = IF(p_upgradeType = 5, p_newVal, Energy)
    WHERE Name = p_generalName AND CityID = p_cityID;
    IF p_upgradeType NOT BETWEEN 1 AND 5 THEN
        SET @ret = 1;
    END IF;
END $$

-- Gen.4 GenSaveGeneralLargessCimeliaItem.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralLargessCimelia $$
CREATE PROCEDURE xsp_SaveGeneralLargessCimelia(p_cityID INT, p_generalName VARCHAR(50), p_devotion INT)
BEGIN
    UPDATE citygeneralinfo SET Devotion = p_devotion WHERE Name = p_generalName AND CityID = p_cityID;
END $$

-- Gen.4 GenSaveGeneralAllotSoldierItem: the general's soldiers and the city's stock of the old and
-- the new soldier type.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralAllotSoldier $$
CREATE PROCEDURE xsp_SaveGeneralAllotSoldier(p_cityID INT, p_generalName VARCHAR(50), p_leadSoldierID INT,
    p_leadSoldierNum INT, p_autoSupplySoldier INT, p_lastLeadSoldierID INT, p_lastLeadSoldierCurrNum INT,
    p_newLeadSoldierCurrNum INT)
BEGIN
    UPDATE citygeneralinfo SET LeadSoldierID = p_leadSoldierID, LeadSoldierNum = p_leadSoldierNum,
        AutoSupplySoldier = p_autoSupplySoldier
    WHERE Name = p_generalName AND CityID = p_cityID;
    IF p_lastLeadSoldierID > 0 THEN
        INSERT INTO citysoldierinfo (CityID, SoldierID, Num) VALUES (p_cityID, p_lastLeadSoldierID, p_lastLeadSoldierCurrNum)
        ON DUPLICATE KEY UPDATE Num = VALUES(Num);
    END IF;
    IF p_leadSoldierID > 0 AND p_leadSoldierID <> p_lastLeadSoldierID THEN
        INSERT INTO citysoldierinfo (CityID, SoldierID, Num) VALUES (p_cityID, p_leadSoldierID, p_newLeadSoldierCurrNum)
        ON DUPLICATE KEY UPDATE Num = VALUES(Num);
    END IF;
END $$

-- Gen.4 GenSaveGeneralEquipItem: equip, swap, unequip, or rewrite the piece worn (new = the piece
-- already on him). The old piece goes back to the bag; the new one leaves the bag.
DROP PROCEDURE IF EXISTS xsp_SaveGeneralEquip $$
CREATE PROCEDURE xsp_SaveGeneralEquip(p_userID INT, p_cityID INT, p_generalName VARCHAR(50), p_equipPos INT,
    p_newEquipUniqueID INT, p_newEquipGoodsID INT, p_newEquipForgeLevel INT, p_newEquipEndure INT,
    p_newEquipCurrMaxEndure INT, p_newEquipGiftCertificateOpen INT, p_newHoleGem1 INT, p_newHoleGem2 INT,
    p_newHoleGem3 INT, p_oldEquipUniqueID INT, p_isTie INT)
BEGIN
    IF p_oldEquipUniqueID <> 0 AND p_oldEquipUniqueID <> p_newEquipUniqueID THEN
        INSERT INTO playerbagequipinfo (EquipUniqueID, UserID, GoodsID, ForgeLevel, Endure, CurrMaxEndure,
            GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie)
        SELECT EquipUniqueID, p_userID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen,
            HoleGem1, HoleGem2, HoleGem3, isTie
        FROM citygeneralequipinfo WHERE EquipUniqueID = p_oldEquipUniqueID
        ON DUPLICATE KEY UPDATE UserID = VALUES(UserID), GoodsID = VALUES(GoodsID), ForgeLevel = VALUES(ForgeLevel),
            Endure = VALUES(Endure), CurrMaxEndure = VALUES(CurrMaxEndure), HoleGem1 = VALUES(HoleGem1),
            HoleGem2 = VALUES(HoleGem2), HoleGem3 = VALUES(HoleGem3), isTie = VALUES(isTie);
        DELETE FROM citygeneralequipinfo WHERE EquipUniqueID = p_oldEquipUniqueID;
    END IF;
    IF p_newEquipUniqueID <> 0 THEN
        DELETE FROM playerbagequipinfo WHERE EquipUniqueID = p_newEquipUniqueID;
        INSERT INTO citygeneralequipinfo (EquipUniqueID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, EquipPos,
            HoleGem1, HoleGem2, HoleGem3, isTie, GeneralName, GiftCertificateOpen)
        VALUES (p_newEquipUniqueID, p_newEquipGoodsID, p_newEquipForgeLevel, p_newEquipEndure, p_newEquipCurrMaxEndure,
            p_equipPos, p_newHoleGem1, p_newHoleGem2, p_newHoleGem3, p_isTie, p_generalName, p_newEquipGiftCertificateOpen)
        ON DUPLICATE KEY UPDATE GoodsID = VALUES(GoodsID), ForgeLevel = VALUES(ForgeLevel), Endure = VALUES(Endure),
            CurrMaxEndure = VALUES(CurrMaxEndure), EquipPos = VALUES(EquipPos), HoleGem1 = VALUES(HoleGem1),
            HoleGem2 = VALUES(HoleGem2), HoleGem3 = VALUES(HoleGem3), isTie = VALUES(isTie),
            GeneralName = VALUES(GeneralName), GiftCertificateOpen = VALUES(GiftCertificateOpen);
    END IF;
END $$

-- Gen.4 GenSaveGeneralMetempsychosisStateItem: the whole general row (rebirth, level washes, GenGu,
-- transform, refine).
DROP PROCEDURE IF EXISTS xspz_SaveGeneralMetempsychosisState $$
CREATE PROCEDURE xspz_SaveGeneralMetempsychosisState(p_Name VARCHAR(50), p_CityID INT, p_Level INT, p_Pay INT,
    p_GenGu INT, p_CurrExp BIGINT, p_CurrStrength INT, p_Strength INT, p_CurrEnergy INT, p_Energy INT,
    p_LastSaveCurrTime DATETIME, p_Potential INT, p_Interior INT, p_Force INT, p_Brains INT, p_InitInterior INT,
    p_InitForce INT, p_InitBrains INT, p_LastLevel INT, p_UpdAddPotential INT, p_UpdDelExp INT, p_LastInterior INT,
    p_LastForce INT, p_LastBrains INT, p_MetempsychosisState INT, p_InitGenGu INT, p_FavorName VARCHAR(50),
    p_TransformWorkTimes INT, p_ReinforceSoldierID INT, p_ReinforceScale INT, p_LevelBeforeTransformWork INT,
    p_PotentialAddByTransformWork INT, p_MoneyTransformWork INT, p_AddPoint INT, p_ProfessionType INT)
BEGIN
    UPDATE citygeneralinfo SET Level = p_Level, Pay = p_Pay, GenGu = p_GenGu, CurrExp = p_CurrExp,
        CurrStrength = p_CurrStrength, Strength = p_Strength, CurrEnergy = p_CurrEnergy, Energy = p_Energy,
        LastSaveCurrTime = p_LastSaveCurrTime, Potential = p_Potential, Interior = p_Interior, `Force` = p_Force,
        Brains = p_Brains, InitInterior = p_InitInterior, InitForce = p_InitForce, InitBrains = p_InitBrains,
        LastLevel = p_LastLevel, UpdAddPotential = p_UpdAddPotential, UpdDelExp = p_UpdDelExp,
        LastInterior = p_LastInterior, LastForce = p_LastForce, LastBrains = p_LastBrains,
        MetempsychosisState = p_MetempsychosisState, InitGenGu = p_InitGenGu, FavorName = IFNULL(p_FavorName, ''),
        TransformWorkTimes = p_TransformWorkTimes, ReinforceSoldierID = p_ReinforceSoldierID,
        ReinforceScale = p_ReinforceScale, LevelBeforeTransformWork = p_LevelBeforeTransformWork,
        PotentialAddByTransformWork = p_PotentialAddByTransformWork, MoneyTransformWork = p_MoneyTransformWork,
        AddPoint = p_AddPoint, ProfessionType = p_ProfessionType
    WHERE Name = p_Name AND CityID = p_CityID;
END $$

-- Gen.4 GenSaveGeneralFavorItem: the emperor's favour count of the day and the general's skills and
-- potential.
DROP PROCEDURE IF EXISTS xspz_SaveGeneralFavor $$
CREATE PROCEDURE xspz_SaveGeneralFavor(p_userID INT, p_numfavor INT, p_name VARCHAR(50), p_skill VARCHAR(255),
    p_potential INT, p_addpotential INT)
BEGIN
    UPDATE emperorinfo SET NumFavor = p_numfavor WHERE UserID = p_userID;
    UPDATE citygeneralinfo SET SkillList = IFNULL(p_skill, ''), Potential = p_potential WHERE Name = p_name;
END $$

-- Gen.6 GenDealMoneyExchangePotential: the player's money buys potential for a general.
DROP PROCEDURE IF EXISTS xspz_moneyexchangepotential $$
CREATE PROCEDURE xspz_moneyexchangepotential(p_userID INT, p_generalName VARCHAR(50), p_money INT, p_potential INT)
BEGIN
    IF (SELECT Money FROM alluser WHERE UserID = p_userID) < p_money THEN
        SET @ret = 1;
    ELSE
        UPDATE alluser SET Money = Money - p_money WHERE UserID = p_userID;
        UPDATE citygeneralinfo SET Potential = Potential + p_potential WHERE Name = p_generalName;
    END IF;
END $$

-- Forge level and gems of an equipment in the bag (FengShenNetwork.General SaveBagEquipForge).
DROP PROCEDURE IF EXISTS xsp_SaveBagEquipForge $$
CREATE PROCEDURE xsp_SaveBagEquipForge(p_userID INT, p_equipUniqueID INT, p_forgeLevel INT, p_holeGem1 INT,
    p_holeGem2 INT, p_holeGem3 INT)
BEGIN
    UPDATE playerbagequipinfo SET ForgeLevel = p_forgeLevel, HoleGem1 = p_holeGem1, HoleGem2 = p_holeGem2,
        HoleGem3 = p_holeGem3
    WHERE EquipUniqueID = p_equipUniqueID AND UserID = p_userID;
    IF ROW_COUNT() = 0 AND NOT EXISTS (SELECT 1 FROM playerbagequipinfo WHERE EquipUniqueID = p_equipUniqueID AND UserID = p_userID) THEN
        SET @ret = 1;
    END IF;
END $$

-- ---------------------------------------------------------------------------------------------
-- Shared with other groups
-- ---------------------------------------------------------------------------------------------

-- Gen.6 GenSaveArmyGeneralEquipEndureItem: p_equipEndureStr "EquipUniqueID=Endure;..".
DROP PROCEDURE IF EXISTS xsp_SaveArmyGeneralEquipEndure $$
CREATE PROCEDURE xsp_SaveArmyGeneralEquipEndure(p_cityID INT, p_generalName VARCHAR(50), p_equipEndureStr VARCHAR(4000))
BEGIN
    DECLARE v_rest VARCHAR(4000) DEFAULT IFNULL(p_equipEndureStr, '');
    DECLARE v_item VARCHAR(100);
    WHILE v_rest <> '' DO
        SET v_item = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        UPDATE citygeneralequipinfo SET Endure = CAST(SUBSTRING_INDEX(v_item, '=', -1) AS SIGNED)
        WHERE EquipUniqueID = CAST(SUBSTRING_INDEX(v_item, '=', 1) AS SIGNED) AND GeneralName = p_generalName;
    END WHILE;
END $$

-- Gen.5 GenSaveArmyGeneralInfoItem: one general of an army.
DROP PROCEDURE IF EXISTS xsp_SaveArmyGeneralInfo $$
CREATE PROCEDURE xsp_SaveArmyGeneralInfo(p_armyID VARCHAR(64), p_orderID INT, p_generalName VARCHAR(50), p_state INT,
    p_magicUse INT, p_num INT, p_lossNum INT, p_injuredRate INT, p_injuredNum INT)
BEGIN
    INSERT INTO armygeneralinfo (ArmyID, OrderID, General, MagicUse, Num, LossNum, InjuredRate, InjuredNum)
    VALUES (p_armyID, p_orderID, p_generalName, p_magicUse, p_num, p_lossNum, p_injuredRate, p_injuredNum)
    ON DUPLICATE KEY UPDATE OrderID = VALUES(OrderID), MagicUse = VALUES(MagicUse), Num = VALUES(Num),
        LossNum = VALUES(LossNum), InjuredRate = VALUES(InjuredRate), InjuredNum = VALUES(InjuredNum);
    UPDATE citygeneralinfo SET State = p_state WHERE Name = p_generalName;
END $$

-- Gen.6 GenSaveArmySoldierAdjustItem: p_adjustSoldierStr "SoldierID=Num,InjuredNum,FleeNum;..",
-- p_adjustGeneralStr "Name=LeadSoldierID,LeadSoldierNum;..".
DROP PROCEDURE IF EXISTS xsp_SaveArmySoldierAdjust $$
CREATE PROCEDURE xsp_SaveArmySoldierAdjust(p_cityID INT, p_adjustSoldierStr VARCHAR(4000), p_adjustGeneralStr VARCHAR(4000))
BEGIN
    DECLARE v_rest VARCHAR(4000) DEFAULT IFNULL(p_adjustSoldierStr, '');
    DECLARE v_item VARCHAR(200);
    DECLARE v_vals VARCHAR(200);
    WHILE v_rest <> '' DO
        SET v_item = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        SET v_vals = SUBSTRING_INDEX(v_item, '=', -1);
        INSERT INTO citysoldierinfo (CityID, SoldierID, Num, InjuredNum, FleeNum)
        VALUES (p_cityID, CAST(SUBSTRING_INDEX(v_item, '=', 1) AS SIGNED), CAST(SUBSTRING_INDEX(v_vals, ',', 1) AS SIGNED),
            CAST(SUBSTRING_INDEX(SUBSTRING_INDEX(v_vals, ',', 2), ',', -1) AS SIGNED), CAST(SUBSTRING_INDEX(v_vals, ',', -1) AS SIGNED))
        ON DUPLICATE KEY UPDATE Num = VALUES(Num), InjuredNum = VALUES(InjuredNum), FleeNum = VALUES(FleeNum);
    END WHILE;
    SET v_rest = IFNULL(p_adjustGeneralStr, '');
    WHILE v_rest <> '' DO
        SET v_item = SUBSTRING_INDEX(v_rest, ';', 1);
        SET v_rest = IF(LOCATE(';', v_rest) > 0, SUBSTRING(v_rest, LOCATE(';', v_rest) + 1), '');
        SET v_vals = SUBSTRING_INDEX(v_item, '=', -1);
        UPDATE citygeneralinfo SET LeadSoldierID = CAST(SUBSTRING_INDEX(v_vals, ',', 1) AS SIGNED),
            LeadSoldierNum = CAST(SUBSTRING_INDEX(v_vals, ',', -1) AS SIGNED)
        WHERE Name = SUBSTRING_INDEX(v_item, '=', 1);
    END WHILE;
END $$

-- Gen.6 GenSaveElflandExploreInfoItem.
DROP PROCEDURE IF EXISTS xsp_SaveElflandExploreInfo $$
CREATE PROCEDURE xsp_SaveElflandExploreInfo(p_userID INT, p_elflandID INT, p_exploredFloor INT, p_residenceFloor INT,
    p_lastExploreTime DATETIME)
BEGIN
    INSERT INTO playerelflandexplore (UserID, ElflandID, ExploredFloor, ResidenceFloor, LastExploreTime)
    VALUES (p_userID, p_elflandID, p_exploredFloor, p_residenceFloor, p_lastExploreTime)
    ON DUPLICATE KEY UPDATE ExploredFloor = VALUES(ExploredFloor), ResidenceFloor = VALUES(ResidenceFloor),
        LastExploreTime = VALUES(LastExploreTime);
END $$

-- Gen.6 GenModifyMoneyItem: p_money is taken from the player's money; 1 = not enough.
DROP PROCEDURE IF EXISTS xsp_ModifyMoney $$
CREATE PROCEDURE xsp_ModifyMoney(p_userid INT, p_money INT, p_type INT)
BEGIN
    IF (SELECT Money FROM alluser WHERE UserID = p_userid) < p_money THEN
        SET @ret = 1;
    ELSE
        UPDATE alluser SET Money = Money - p_money WHERE UserID = p_userid;
    END IF;
END $$

DELIMITER ;
