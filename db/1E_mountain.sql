-- The BuZhou mountain: the mountain, its floors and their guards, and the record of the floor fights.
--
-- A player's army reaches the mountain from his own city (OnRequestBuZhouMountain sends it with
-- ArmyManager.ArmyExploreDeal(city, city.Position, ..., true), which marks it IsInBuZhouMountainManager):
-- the mountain has no tile of its own, each player climbs his own copy of it, its guards raised
-- around his city (BuZhouMountainInfo.InitByCity). The mountain tile of db/03_map.sql (20,21) is
-- scenery: an army may explore it, no floors are climbed there.
--
-- buzhoumountaininfo holds one row per floor of a mountain: BuZhouMountainManager keeps the mountain
-- (FloorCnt, Describe) by MountainID and the floor's bonuses and four trumps by FloorID
-- (GetBuZhouMoutainInfoAdd(floorID), read by BuildBuZhouMountainFloorArmy for every floor fight), so
-- the key is (MountainID, FloorID), not MountainID alone.

ALTER TABLE buzhoumountaininfo DROP PRIMARY KEY, ADD PRIMARY KEY (MountainID, FloorID);

-- Mountain 1 (the one the fight code settles: EmperorInfo.MountainReport/MountainFight use mountain 1), two floors.
-- Bonuses are percentages applied as whole factors (value / 100): 100 keeps a guard's own values.
INSERT INTO buzhoumountaininfo (MountainID, FloorCnt, FloorID, `Describe`, AddDaoFa, AddMouLiu, Addyongwu,
                                AddInterior, AddCurrStrength, fbTrumpId_1, fbTrumpId_2, fbTrumpId_3, fbTrumpId_4) VALUES
    (1, 2, 1, 'BuZhou', 100, 100, 100, 100, 100, 601, 602, 603, 604),
    (1, 2, 2, 'BuZhou', 100, 100, 100, 100, 100, 601, 602, 603, 604);

-- Both floors are fought; a guard leads the soldiers its row gives.
INSERT INTO buzhoumountainfloorinfo (MountainID, FloorID, FloorName, FloorDescribe, IsFight, GeneralMinLevel,
                                     GeneralMaxLevel, GeneralLeadPopulation, GeneralMinNum, GeneralMaxNum) VALUES
    (1, 1, 'Foot', 'The foot of the mountain', 1, 1, 1, 0, 1, 1),
    (1, 2, 'Peak', 'The peak of the mountain', 1, 1, 1, 0, 1, 1);

-- The guards are famous generals (InitByCity raises them by name) leading soldiers of type 1.
INSERT INTO buzhoumountaingeneralinfo (MountainID, FloorID, GeneralName, LeadSoldierID, LeadSoldierNum) VALUES
    (1, 1, 'MountainGuard', 1, 10),
    (1, 2, 'MountainWarden', 1, 20);

INSERT INTO famousgeneraliteminfo (Name, Gender, Icon, Level, GenGu, Strength, Energy, Interior, `Force`, Brains,
                                   InitInterior, InitForce, InitBrains) VALUES
    ('MountainGuard', 0, 1, 1, 10, 100, 100, 10, 10, 10, 10, 10, 10),
    ('MountainWarden', 0, 1, 1, 10, 100, 100, 10, 10, 10, 10, 10, 10);

-- The four trump slots every mountain guard carries (equip positions 10..13). Data1 6 = trump; Data15
-- is the trump effect ID, 0 = none.
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType,
                       Data1, Data2, Data3, Data4, Data5, Data15, CanPresent) VALUES
    (601, 'MountainTrump1', 12, 0, 0, 0, 0, '6', '1', '9', '100', '1', '0', 0),
    (602, 'MountainTrump2', 12, 0, 0, 0, 0, '6', '1', '9', '100', '1', '0', 0),
    (603, 'MountainTrump3', 12, 0, 0, 0, 0, '6', '1', '9', '100', '1', '0', 0),
    (604, 'MountainTrump4', 12, 0, 0, 0, 0, '6', '1', '9', '100', '1', '0', 0);

-- What a won floor fight drops (CfgClass 0 = any day): a medicine on each floor.
INSERT INTO buzhoumountainfightgetgoodscfginfo (CfgClass, buzhouMountainFloor, goodsId) VALUES
    (0, 1, 302),
    (0, 2, 302);

-- One floor fight of a player (EmperorInfo.MountainReport FightBuZhouMoutaionReport, EmperorInfo.MountainFight
-- ArmyChallengerFightOverBybzm): the floor, the attacker's result and when.
DROP TABLE IF EXISTS bzmoperate;
CREATE TABLE bzmoperate (
    ID INT NOT NULL AUTO_INCREMENT,
    UserID INT NOT NULL,
    ExploredFloor INT NOT NULL,
    FightResult INT NOT NULL,
    OperateTime DATETIME NOT NULL,
    PRIMARY KEY (ID),
    KEY (UserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DELIMITER $$

DROP PROCEDURE IF EXISTS xspz_SaveBzmOperate $$
CREATE PROCEDURE xspz_SaveBzmOperate(p_userid INT, p_ExploredFloor INT, p_FightResult VARCHAR(20), p_dtNow DATETIME)
BEGIN
    INSERT INTO bzmoperate (UserID, ExploredFloor, FightResult, OperateTime)
    VALUES (p_userid, p_ExploredFloor, p_FightResult, p_dtNow);
END $$

DELIMITER ;
