-- PVP tower: the fight record table, the write procedures of the tower jobs (FengShenNetwork.PVP.cs and
-- the logic it calls: FengShenTowerManager, PVPManager, PVPEquipManager), and the plainest tower data
-- (a random skill, a sealed book, a tower equipment and the shop that sells them). The tower tables
-- and xspz_LoadPVPInfo are in db/02_state.sql. Return codes through SET @ret = <code> (0 = success).

-- Fights of the tower (PVPManager.FightInit -> DbAccessItemGen.GenSavePVPFightRecord).
DROP TABLE IF EXISTS pvpfightrecord;
CREATE TABLE pvpfightrecord (
    RecordID INT NOT NULL,
    AttName VARCHAR(50) NOT NULL DEFAULT '',
    DefName VARCHAR(50) NOT NULL DEFAULT '',
    IsWin INT NOT NULL DEFAULT 0,                          -- 1 the attacker won, -1 the defender
    FightTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    FightProcess TEXT NULL,
    BlobFightProcess BLOB NULL,
    PRIMARY KEY (RecordID),
    KEY ix_pvpfightrecord_att (AttName),
    KEY ix_pvpfightrecord_def (DefName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Tower data: random skill 11 (PVPGeneralInfo.AcctiveSkillPassivelyWhenAttack looks it up: a second
-- hit at full strength on rolls 0..99), sealed book skill 201 (+10% attack), equipment skill 101
-- (physical damage at 150%, trigger scale 10).
INSERT INTO pvpskill (id, kind, name, des, mana, ispercent1, effectobject1, fromself1, effectfromobject1,
                      effectbasenum1, effectnum1, probability) VALUES
    (11, 0, 'DoubleHit', '', 0, 1, 11, 0, 0, 0, 100, '0,100'),
    (101, 1, 'TowerStrike', '', 10, 1, 26, 0, 0, 150, 100, '10,0'),
    (201, 2, 'SealedAttack', '', 0, 1, 20, 0, 0, 0, 10, '0,0');

-- A sealed book (Data15 = its sealed book skill) and a tower equipment (part 6, endure 100,
-- Data15 = its equipment skill).
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType,
                       Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data15, CanPresent) VALUES
    (1701, 'SealedBook', 8, 0, 0, 0, 0, '', '', '', '', '', '', '', '', '201', 0),
    (1702, 'TowerSword', 12, 0, 0, 0, 0, '6', '1', '9', '100', '1', '0', '1', '10', '101', 0);

INSERT INTO pvptowershop (GoodsID, Credit) VALUES
    (1701, 40),
    (1702, 60);

DELIMITER $$

-- FengShenTowerManager.AddGeneral / AddPVPGeneral (GenSavePVPGeneralInfo): a general joins the tower
-- (or its tower record is written again).
DROP PROCEDURE IF EXISTS xspz_AddPVPGeneralInfo $$
CREATE PROCEDURE xspz_AddPVPGeneralInfo(p_Name VARCHAR(50), p_Credit BIGINT, p_Fighttimes INT, p_Wintimes INT,
    p_SkillList VARCHAR(255))
BEGIN
    INSERT INTO pvpgeneralinfo (name, credit, fighttimes, wintimes, SkillList)
    VALUES (p_Name, IFNULL(p_Credit, 0), IFNULL(p_Fighttimes, 0), IFNULL(p_Wintimes, 0), IFNULL(p_SkillList, ''))
    ON DUPLICATE KEY UPDATE credit = VALUES(credit), fighttimes = VALUES(fighttimes), wintimes = VALUES(wintimes),
        SkillList = VALUES(SkillList);
END $$

-- FengShenTowerManager.DeleteGeneral (GenDeletePVPGeneralInfo): the general leaves the tower.
DROP PROCEDURE IF EXISTS xspz_DeletePVPGeneralInfo $$
CREATE PROCEDURE xspz_DeletePVPGeneralInfo(p_Name VARCHAR(50))
BEGIN
    DELETE FROM pvpgeneralinfo WHERE name = p_Name;
END $$

-- PVPManager.StartFight (GenUpdatePVPGeneralFightInfo): the emperor's PVP credit and the general's tower
-- record after a fight.
DROP PROCEDURE IF EXISTS xspz_UpdatePVPGeneralFightInfo $$
CREATE PROCEDURE xspz_UpdatePVPGeneralFightInfo(p_UserID INT, p_PVPCredit BIGINT, p_generalname VARCHAR(50),
    p_credit BIGINT, p_fighttimes INT, p_wintimes INT)
BEGIN
    UPDATE emperorinfo SET PVPCredit = p_PVPCredit WHERE UserID = p_UserID;
    UPDATE pvpgeneralinfo SET credit = p_credit, fighttimes = p_fighttimes, wintimes = p_wintimes
    WHERE name = p_generalname;
END $$

-- FengShenTowerManager.LearnSealedBook (GenUpdatePVPGeneralSkill): the general's sealed books "id;id".
DROP PROCEDURE IF EXISTS xspz_UpdatePVPGeneralSkill $$
CREATE PROCEDURE xspz_UpdatePVPGeneralSkill(p_name VARCHAR(50), p_skilllist VARCHAR(255))
BEGIN
    UPDATE pvpgeneralinfo SET SkillList = IFNULL(p_skilllist, '') WHERE name = p_name;
END $$

-- FengShenTowerManager.AddGeneralPVPEffect (GenUpdatePVPGeneralEffect): the general's tower effect and
-- its end; p_Money is what the player pays for it (1 = not enough money, nothing changes).
DROP PROCEDURE IF EXISTS xspz_UpdatePVPGeneralEffect $$
CREATE PROCEDURE xspz_UpdatePVPGeneralEffect(p_userid INT, p_Money INT, p_name VARCHAR(50), p_HoldEffectID INT,
    p_HoldEffectEndTime DATETIME)
proc: BEGIN
    IF p_Money > 0 THEN
        UPDATE alluser SET Money = Money - p_Money WHERE UserID = p_userid AND Money >= p_Money;
        IF ROW_COUNT() = 0 THEN
            SET @ret = 1;
            LEAVE proc;
        END IF;
    END IF;
    UPDATE pvpgeneralinfo SET HoldEffectID = p_HoldEffectID, HoldEffectEndTime = p_HoldEffectEndTime
    WHERE name = p_name;
END $$

-- OnRequestResetFightTimes (GenReflashFightTime): the player pays p_money to fight again today
-- (1 = not enough money).
DROP PROCEDURE IF EXISTS xspz_ReflashFightTimes $$
CREATE PROCEDURE xspz_ReflashFightTimes(p_userid INT, p_money INT)
BEGIN
    UPDATE alluser SET Money = Money - p_money WHERE UserID = p_userid AND Money >= p_money;
    IF ROW_COUNT() = 0 THEN
        SET @ret = 1;
    END IF;
END $$

-- OnRequestPVPBuyGoods (GenPVPBusinessDeal): the emperor's PVP credit after the purchase, and what he
-- bought: p_Type 0 = p_Num goods into the bag, 1 = one equipment p_EquipUniqueID into the bag.
DROP PROCEDURE IF EXISTS xspz_PVPBusinessDeal $$
CREATE PROCEDURE xspz_PVPBusinessDeal(p_UserID INT, p_Type INT, p_PVPCredit BIGINT, p_GoodsID INT, p_Num INT,
    p_EquipUniqueID INT, p_ForgeLevel INT, p_Endure INT, p_CurrMaxEndure INT, p_HoleGem1 INT, p_HoleGem2 INT,
    p_HoleGem3 INT, p_isTie INT)
BEGIN
    UPDATE emperorinfo SET PVPCredit = p_PVPCredit WHERE UserID = p_UserID;
    IF p_Type = 0 THEN
        INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num) VALUES (p_UserID, p_GoodsID, p_Num)
        ON DUPLICATE KEY UPDATE Num = Num + VALUES(Num);
    ELSE
        INSERT INTO playerbagequipinfo (EquipUniqueID, UserID, GoodsID, ForgeLevel, Endure, CurrMaxEndure,
            HoleGem1, HoleGem2, HoleGem3, isTie)
        VALUES (p_EquipUniqueID, p_UserID, p_GoodsID, p_ForgeLevel, p_Endure, p_CurrMaxEndure,
            p_HoleGem1, p_HoleGem2, p_HoleGem3, p_isTie);
    END IF;
END $$

-- PVPEquipManager.AddPVPGeneralEquip (GenSavePVPGeneralEquipItem): a bag equipment goes onto the tower
-- general.
DROP PROCEDURE IF EXISTS xspz_SavePVPGeneralEquip $$
CREATE PROCEDURE xspz_SavePVPGeneralEquip(p_userid INT, p_generalName VARCHAR(50), p_equipPos INT,
    p_newEquipUniqueID INT, p_newEquipGoodsID INT, p_newEquipForgeLevel INT, p_newEquipEndure INT,
    p_newEquipCurrMaxEndure INT, p_newEquipGiftCertificateOpen INT, p_newHoleGem1 INT, p_newHoleGem2 INT,
    p_newHoleGem3 INT, p_isTie INT)
BEGIN
    INSERT INTO pvpgeneralequipinfo (EquipUniqueID, GeneralName, EquipPos, GoodsID, ForgeLevel, Endure,
        CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie)
    VALUES (p_newEquipUniqueID, p_generalName, p_equipPos, p_newEquipGoodsID, p_newEquipForgeLevel,
        p_newEquipEndure, p_newEquipCurrMaxEndure, p_newEquipGiftCertificateOpen, p_newHoleGem1, p_newHoleGem2,
        p_newHoleGem3, p_isTie)
    ON DUPLICATE KEY UPDATE GeneralName = VALUES(GeneralName), EquipPos = VALUES(EquipPos);
    DELETE FROM playerbagequipinfo WHERE EquipUniqueID = p_newEquipUniqueID AND UserID = p_userid;
END $$

-- PVPEquipManager.RemovePVPGeneralEquip (GenSavePVPBagEquipItem): the tower general's equipment goes back
-- into its owner's bag (1 = the general does not wear it).
DROP PROCEDURE IF EXISTS xspz_SavePVPBagEquip $$
CREATE PROCEDURE xspz_SavePVPBagEquip(p_userid INT, p_equipUniqueID INT, p_equipPos INT, p_generalName VARCHAR(50))
proc: BEGIN
    IF NOT EXISTS (SELECT 1 FROM pvpgeneralequipinfo
                   WHERE EquipUniqueID = p_equipUniqueID AND GeneralName = p_generalName AND EquipPos = p_equipPos) THEN
        SET @ret = 1;
        LEAVE proc;
    END IF;
    INSERT INTO playerbagequipinfo (EquipUniqueID, UserID, GoodsID, ForgeLevel, Endure, CurrMaxEndure,
        GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie)
    SELECT EquipUniqueID, p_userid, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen,
        HoleGem1, HoleGem2, HoleGem3, isTie
    FROM pvpgeneralequipinfo WHERE EquipUniqueID = p_equipUniqueID
    ON DUPLICATE KEY UPDATE UserID = VALUES(UserID);
    DELETE FROM pvpgeneralequipinfo WHERE EquipUniqueID = p_equipUniqueID;
END $$

-- PVPManager.FightInit (GenSavePVPFightRecord): one fight of the tower.
DROP PROCEDURE IF EXISTS xspz_SavePVPFightRecord $$
CREATE PROCEDURE xspz_SavePVPFightRecord(p_RecordID INT, p_AttName VARCHAR(50), p_DefName VARCHAR(50), p_IsWin INT,
    p_FightTime DATETIME, p_FightProcess TEXT, p_BlobFightProcess BLOB)
BEGIN
    INSERT INTO pvpfightrecord (RecordID, AttName, DefName, IsWin, FightTime, FightProcess, BlobFightProcess)
    VALUES (p_RecordID, p_AttName, p_DefName, p_IsWin, p_FightTime, p_FightProcess, p_BlobFightProcess)
    ON DUPLICATE KEY UPDATE AttName = VALUES(AttName), DefName = VALUES(DefName), IsWin = VALUES(IsWin),
        FightTime = VALUES(FightTime), FightProcess = VALUES(FightProcess), BlobFightProcess = VALUES(BlobFightProcess);
END $$

DELIMITER ;
