-- Configuration tables, the procedures that load them at start-up, and their seed rows.
-- Loaded by db/setup.sh into the database `gameserver` after 00_*.sql and before 02_*.sql.
--
-- Column types follow the readers: INT for int (RowMapping needs Int32), BIGINT for long,
-- DOUBLE for double, DATETIME for DateTime, VARCHAR/TEXT for string; no TINYINT/UNSIGNED.
-- A procedure with several result sets emits every SELECT, also when a table is empty.
--
-- Ids used by the seed rows (EnumNamed in FengShenProtocolServer/PointRequest/Request.cs):
--   resources      Gold 4, Food 5, Wood 6, Stone 7, Iron 8
--   resource build FoodYield 9, WoodYield 10, StoneYield 11, IronYield 12
--   manage build   House 15 .. LeagueTemple 29 (Official 13 and Rampart 30 are the city's
--                  OfficialLevel / RampartLevel, configured by officiallevelinfo / rampartlevelinfo)
--   technology     GrowTech 31, LopTech 32, DigTech 33, SmeltTech 34, StorageTech 38,
--                  TrainingTech 39, AttackTech 40
--   RequireType    0 Properity, 1 Build, 2 Resource, 3 Technology, 4 Cimelia

-- ---------------------------------------------------------------------------------------------
-- Resources, buildings, technologies
-- ---------------------------------------------------------------------------------------------

CREATE TABLE resourceinfo (
    NamedID INT NOT NULL PRIMARY KEY,
    ResourceName VARCHAR(50) NOT NULL DEFAULT '',
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    NeedProduce INT NOT NULL DEFAULT 0,
    YieldNamedID INT NOT NULL DEFAULT 0,
    OutputAddNamedID INT NOT NULL DEFAULT 0,
    FieldAddTypes VARCHAR(50) NOT NULL DEFAULT ''
);

INSERT INTO resourceinfo (NamedID, ResourceName, NeedProduce, YieldNamedID, OutputAddNamedID, FieldAddTypes) VALUES
    (4, 'Gold', 0, 0, 0, ''),
    (5, 'Food', 1, 9, 31, '1,4'),
    (6, 'Wood', 1, 10, 32, '2'),
    (7, 'Stone', 1, 11, 33, '3'),
    (8, 'Iron', 1, 12, 34, '5');

CREATE TABLE resourcebuilditem (
    NamedID INT NOT NULL PRIMARY KEY,
    BuildName VARCHAR(50) NOT NULL DEFAULT '',
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    BuildLimit INT NOT NULL DEFAULT 1
);

CREATE TABLE resourcebuildlevel (
    NamedID INT NOT NULL,
    Level INT NOT NULL,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    NeedPopulation INT NOT NULL DEFAULT 0,
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    Output INT NOT NULL DEFAULT 0,
    UpperLimit INT NOT NULL DEFAULT 0,
    PRIMARY KEY (NamedID, Level)
);

CREATE TABLE resourcebuildrequire (
    RequireType INT NOT NULL,
    Level INT NOT NULL,
    NamedID INT NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (NamedID, Level, RequireType, RequireNamedID)
);

CREATE TABLE managebuilditem (
    NamedID INT NOT NULL PRIMARY KEY,
    BuildName VARCHAR(50) NOT NULL DEFAULT '',
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    BuildLimit INT NOT NULL DEFAULT 1
);

CREATE TABLE managebuildlevel (
    NamedID INT NOT NULL,
    Level INT NOT NULL,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    NeedPopulation INT NOT NULL DEFAULT 0,
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    SupperAmout INT NOT NULL DEFAULT 0,
    SupperNumber INT NOT NULL DEFAULT 0,
    PRIMARY KEY (NamedID, Level)
);

CREATE TABLE managebuildrequire (
    RequireType INT NOT NULL,
    Level INT NOT NULL,
    NamedID INT NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (NamedID, Level, RequireType, RequireNamedID)
);

INSERT INTO resourcebuilditem (NamedID, BuildName, BuildLimit) VALUES
    (9, 'Farm', 10), (10, 'Sawmill', 10), (11, 'Quarry', 10), (12, 'Mine', 10);

-- Levels 1..5: 10 s per level to build, output 100 per level, store 1000 per level.
INSERT INTO resourcebuildlevel (NamedID, Level, NeedPopulation, BuildSpendSecond, Output, UpperLimit)
SELECT b.NamedID, s.seq, 10 * s.seq, 10 * s.seq, 100 * s.seq, 1000 * s.seq
FROM resourcebuilditem b, seq_1_to_5 s;

-- Each level costs Wood and Stone, 50 per level.
INSERT INTO resourcebuildrequire (RequireType, Level, NamedID, RequireNamedID, RequireValue)
SELECT 2, s.seq, b.NamedID, r.NamedID, 50 * s.seq
FROM resourcebuilditem b, seq_1_to_5 s, resourceinfo r
WHERE r.NamedID IN (6, 7);

INSERT INTO managebuilditem (NamedID, BuildName) VALUES
    (15, 'House'), (16, 'Market'), (17, 'Hotel'), (18, 'Depot'), (19, 'RecruitHouse'),
    (20, 'College'), (21, 'IronHouse'), (22, 'WorkShop'), (23, 'Barrack'),
    (24, 'SkirmisherBarrack'), (25, 'Parade'), (26, 'Stable'), (27, 'Dak'),
    (28, 'SignalFire'), (29, 'LeagueTemple');

-- Levels 1..5. SupperAmout / SupperNumber are read per building: House adds SupperNumber
-- population, Depot stores SupperNumber, Barrack queues SupperAmout and trains SupperNumber %
-- faster, RecruitHouse holds SupperAmout generals, LeagueTemple holds SupperNumber armies.
INSERT INTO managebuildlevel (NamedID, Level, NeedPopulation, BuildSpendSecond, SupperAmout, SupperNumber)
SELECT b.NamedID, s.seq, 10 * s.seq, 10 * s.seq,
       CASE b.NamedID WHEN 23 THEN s.seq + 1 ELSE 2 * s.seq + 1 END,
       CASE b.NamedID WHEN 15 THEN 100 * s.seq WHEN 18 THEN 1000 * s.seq
                      WHEN 23 THEN 10 * s.seq ELSE s.seq END
FROM managebuilditem b, seq_1_to_5 s;

INSERT INTO managebuildrequire (RequireType, Level, NamedID, RequireNamedID, RequireValue)
SELECT 2, s.seq, b.NamedID, r.NamedID, 50 * s.seq
FROM managebuilditem b, seq_1_to_5 s, resourceinfo r
WHERE r.NamedID IN (6, 7);

CREATE TABLE technologyinfo (
    NamedID INT NOT NULL PRIMARY KEY,
    TechnologyName VARCHAR(50) NOT NULL DEFAULT '',
    `Describe` VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE technologylevel (
    NamedID INT NOT NULL,
    Level INT NOT NULL,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    PRIMARY KEY (NamedID, Level)
);

CREATE TABLE technologyrequire (
    RequireType INT NOT NULL,
    Level INT NOT NULL,
    NamedID INT NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (NamedID, Level, RequireType, RequireNamedID)
);

CREATE TABLE technologyleveladd (
    Level INT NOT NULL,
    NamedID INT NOT NULL,
    TargetNamedID INT NOT NULL,
    AddNum INT NOT NULL,
    PRIMARY KEY (NamedID, Level, TargetNamedID)
);

INSERT INTO technologyinfo (NamedID, TechnologyName) VALUES
    (31, 'GrowTech'), (32, 'LopTech'), (33, 'DigTech'), (34, 'SmeltTech'),
    (38, 'StorageTech'), (39, 'TrainingTech'), (40, 'AttackTech');

INSERT INTO technologylevel (NamedID, Level, BuildSpendSecond)
SELECT t.NamedID, s.seq, 10 * s.seq FROM technologyinfo t, seq_1_to_5 s;

-- Research costs Food and Iron, 100 per level; each level adds 5 %.
INSERT INTO technologyrequire (RequireType, Level, NamedID, RequireNamedID, RequireValue)
SELECT 2, s.seq, t.NamedID, r.NamedID, 100 * s.seq
FROM technologyinfo t, seq_1_to_5 s, resourceinfo r
WHERE r.NamedID IN (5, 8);

INSERT INTO technologyleveladd (Level, NamedID, TargetNamedID, AddNum)
SELECT s.seq, t.NamedID, 0, 5 * s.seq FROM technologyinfo t, seq_1_to_5 s;

-- ---------------------------------------------------------------------------------------------
-- City levels, ranks
-- ---------------------------------------------------------------------------------------------

CREATE TABLE officiallevelinfo (
    Level INT NOT NULL PRIMARY KEY,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    NeedPopulation INT NOT NULL DEFAULT 0,
    GoldUpperLimit INT NOT NULL DEFAULT 0,
    TakeFieldLimit INT NOT NULL DEFAULT 0,
    ResourceFieldLimit INT NOT NULL DEFAULT 0,
    EnslaveCityLimit INT NOT NULL DEFAULT 0,
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0
);

CREATE TABLE officiallevelrequire (
    RequireType INT NOT NULL,
    Level INT NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (Level, RequireType, RequireNamedID)
);

INSERT INTO officiallevelinfo (Level, NeedPopulation, GoldUpperLimit, TakeFieldLimit, ResourceFieldLimit,
                               EnslaveCityLimit, BuildSpendSecond)
SELECT s.seq, 10 * s.seq, 10000 * s.seq, s.seq + 2, s.seq + 2, s.seq, 10 * s.seq FROM seq_1_to_5 s;

INSERT INTO officiallevelrequire (RequireType, Level, RequireNamedID, RequireValue)
SELECT 2, s.seq, 4, 100 * s.seq FROM seq_1_to_5 s;

CREATE TABLE rampartlevelinfo (
    Level INT NOT NULL PRIMARY KEY,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    NeedPopulation INT NOT NULL DEFAULT 0,
    Endure INT NOT NULL DEFAULT 0,
    RecoveryAddRate INT NOT NULL DEFAULT 0,
    ShotDistanceAddRate INT NOT NULL DEFAULT 0,
    DefenceSpace INT NOT NULL DEFAULT 0,
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    vindicate INT NOT NULL DEFAULT 0
);

CREATE TABLE rampartlevelrequire (
    RequireType INT NOT NULL,
    Level INT NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (Level, RequireType, RequireNamedID)
);

INSERT INTO rampartlevelinfo (Level, NeedPopulation, Endure, RecoveryAddRate, DefenceSpace, BuildSpendSecond, vindicate)
SELECT s.seq, 10 * s.seq, 1000 * s.seq, 10, 100 * s.seq, 10 * s.seq, s.seq FROM seq_1_to_5 s;

INSERT INTO rampartlevelrequire (RequireType, Level, RequireNamedID, RequireValue)
SELECT 2, s.seq, 7, 100 * s.seq FROM seq_1_to_5 s;

-- Emperor ranks. emperorinfo.OfficialPos / DukePos hold these names (a new emperor starts with
-- 'Commoner' and 'Knight').
CREATE TABLE officialposinfo (
    Name VARCHAR(50) NOT NULL PRIMARY KEY,
    Grade INT NOT NULL,
    TakeCityLimit INT NOT NULL DEFAULT 1
);

CREATE TABLE officialposrequire (
    RequireType INT NOT NULL,
    OfficialPosName VARCHAR(50) NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (OfficialPosName, RequireType, RequireNamedID)
);

CREATE TABLE officialpossalary (
    OfficialPosName VARCHAR(50) NOT NULL,
    SalaryNamedID INT NOT NULL,
    PayNum INT NOT NULL,
    PRIMARY KEY (OfficialPosName, SalaryNamedID)
);

INSERT INTO officialposinfo (Name, Grade, TakeCityLimit) VALUES
    ('Commoner', 1, 1), ('Baron', 2, 2), ('Count', 3, 3);

-- Promotion needs reputation (RequireType 0, NamedID Reputation 1); the salary is gold.
INSERT INTO officialposrequire (RequireType, OfficialPosName, RequireNamedID, RequireValue) VALUES
    (0, 'Baron', 1, 100), (0, 'Count', 1, 1000);

INSERT INTO officialpossalary (OfficialPosName, SalaryNamedID, PayNum)
SELECT Name, 4, 10 * Grade FROM officialposinfo;

CREATE TABLE dukeposinfo (
    Name VARCHAR(50) NOT NULL PRIMARY KEY,
    Grade INT NOT NULL,
    TakeCityLimit INT NOT NULL DEFAULT 1
);

CREATE TABLE dukeposrequire (
    RequireType INT NOT NULL,
    DukePosName VARCHAR(50) NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (DukePosName, RequireType, RequireNamedID)
);

CREATE TABLE dukepossalary (
    DukePosName VARCHAR(50) NOT NULL,
    SalaryNamedID INT NOT NULL,
    PayNum INT NOT NULL,
    PRIMARY KEY (DukePosName, SalaryNamedID)
);

INSERT INTO dukeposinfo (Name, Grade, TakeCityLimit) VALUES
    ('Knight', 1, 1), ('Lord', 2, 2), ('Duke', 3, 3);

INSERT INTO dukeposrequire (RequireType, DukePosName, RequireNamedID, RequireValue) VALUES
    (0, 'Lord', 1, 100), (0, 'Duke', 1, 1000);

INSERT INTO dukepossalary (DukePosName, SalaryNamedID, PayNum)
SELECT Name, 4, 10 * Grade FROM dukeposinfo;

-- ---------------------------------------------------------------------------------------------
-- Soldiers, defences, restraint
-- ---------------------------------------------------------------------------------------------

CREATE TABLE soldierinfo (
    SoldierID INT NOT NULL PRIMARY KEY,
    Name VARCHAR(50) NOT NULL DEFAULT '',
    SoldierClass INT NOT NULL DEFAULT 0,
    SoldierType INT NOT NULL DEFAULT 0,
    Camp INT NOT NULL DEFAULT 0,
    notNPC INT NOT NULL DEFAULT 0,
    BuildRequireID INT NOT NULL DEFAULT 0,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    Life INT NOT NULL DEFAULT 0,
    Att INT NOT NULL DEFAULT 0,
    Def INT NOT NULL DEFAULT 0,
    Speed INT NOT NULL DEFAULT 0,
    Heft INT NOT NULL DEFAULT 0,
    Pay INT NOT NULL DEFAULT 0,
    DoctorPay INT NOT NULL DEFAULT 0,
    SuasivePay INT NOT NULL DEFAULT 0,
    GoWarExpend DOUBLE NOT NULL DEFAULT 0,
    Population INT NOT NULL DEFAULT 0,
    Experience INT NOT NULL DEFAULT 0,
    TrainSpendDay INT NOT NULL DEFAULT 0,
    TrainSpendHour INT NOT NULL DEFAULT 0,
    TrainSpendMinute INT NOT NULL DEFAULT 0,
    TrainSpendSecond INT NOT NULL DEFAULT 0
);

CREATE TABLE soldierrequire (
    RequireType INT NOT NULL,
    SoldierID INT NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (SoldierID, RequireType, RequireNamedID)
);

-- SoldierClass: 1 Sword, 3 Bow (EnumSoldierClass); SoldierType 0 Footman; trained in Barrack 23.
INSERT INTO soldierinfo (SoldierID, Name, SoldierClass, SoldierType, Camp, BuildRequireID, Life, Att, Def,
                         Speed, Heft, Pay, DoctorPay, SuasivePay, GoWarExpend, Population, Experience,
                         TrainSpendSecond) VALUES
    (1, 'Swordsman', 1, 0, 1, 23, 100, 10, 10, 10, 10, 1, 1, 1, 0.5, 1, 1, 5),
    (2, 'Archer', 3, 0, 1, 23, 80, 12, 6, 10, 8, 1, 1, 1, 0.5, 1, 1, 5);

-- Training one soldier costs 10 Food and 5 Iron.
INSERT INTO soldierrequire (RequireType, SoldierID, RequireNamedID, RequireValue) VALUES
    (2, 1, 5, 10), (2, 1, 8, 5), (2, 2, 5, 10), (2, 2, 6, 5);

CREATE TABLE restraintinfo (
    AttackerID INT NOT NULL,
    DefenderID INT NOT NULL,
    DamageRate INT NOT NULL,
    PRIMARY KEY (AttackerID, DefenderID)
);

INSERT INTO restraintinfo (AttackerID, DefenderID, DamageRate)
SELECT a.SoldierID, d.SoldierID, 100 FROM soldierinfo a, soldierinfo d;

CREATE TABLE defenceinfo (
    DefenceID INT NOT NULL PRIMARY KEY,
    Name VARCHAR(50) NOT NULL DEFAULT '',
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    Life INT NOT NULL DEFAULT 0,
    Att INT NOT NULL DEFAULT 0,
    Def INT NOT NULL DEFAULT 0,
    Shot INT NOT NULL DEFAULT 0,
    Space INT NOT NULL DEFAULT 0,
    RepairRate INT NOT NULL DEFAULT 0,
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0
);

CREATE TABLE defencerequire (
    RequireType INT NOT NULL,
    DefenceID INT NOT NULL,
    RequireNamedID INT NOT NULL,
    RequireValue INT NOT NULL,
    PRIMARY KEY (DefenceID, RequireType, RequireNamedID)
);

INSERT INTO defenceinfo (DefenceID, Name, Life, Att, Def, Shot, Space, RepairRate, BuildSpendSecond) VALUES
    (1, 'Trap', 100, 10, 10, 1, 1, 10, 5);

INSERT INTO defencerequire (RequireType, DefenceID, RequireNamedID, RequireValue) VALUES
    (2, 1, 6, 20);

-- ---------------------------------------------------------------------------------------------
-- Map fields
-- ---------------------------------------------------------------------------------------------

CREATE TABLE mapfieldlevelinfo (
    FieldType INT NOT NULL,
    Level INT NOT NULL,
    AddRate INT NOT NULL DEFAULT 0,
    GatherRate DOUBLE NOT NULL DEFAULT 0,
    ResourceNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (FieldType, Level)
);

-- Every field type (EnumMapFieldType 0..7) at levels 0..10.
INSERT INTO mapfieldlevelinfo (FieldType, Level, AddRate, GatherRate, ResourceNum)
SELECT t.seq, l.seq, 5 * l.seq, 1 + l.seq / 10, 1000 * (l.seq + 1)
FROM seq_0_to_7 t, seq_0_to_10 l;

CREATE TABLE fieldarmygenlevelinfo (
    Level INT NOT NULL PRIMARY KEY,
    BaseNum INT NOT NULL DEFAULT 0,
    MinGeneralLevel INT NOT NULL DEFAULT 0,
    MaxGeneralLevel INT NOT NULL DEFAULT 0,
    MinGeneralNum INT NOT NULL DEFAULT 0,
    MaxGeneralNum INT NOT NULL DEFAULT 0
);

INSERT INTO fieldarmygenlevelinfo (Level, BaseNum, MinGeneralLevel, MaxGeneralLevel, MinGeneralNum, MaxGeneralNum)
SELECT s.seq, 20 * (s.seq + 1), s.seq + 1, s.seq + 2, 1, 1 + s.seq DIV 4 FROM seq_0_to_10 s;

-- ---------------------------------------------------------------------------------------------
-- Goods, mall, chests, drops
-- ---------------------------------------------------------------------------------------------

CREATE TABLE cumulategroupinfo (
    GroupID INT NOT NULL PRIMARY KEY,
    GroupName VARCHAR(50) NOT NULL DEFAULT ''
);

-- Goods classes (EnumGoodsClass): 4 GeneralUpgrade, 1 InteriorSpeedUp, 9 EquipChest, 12 Equip,
-- 26 Theurgy. Equip Data1 is the part (EnumGeneralEquipPos): 3 weapon, 5 horse. Data fields per class are the ones
-- GoodsMaintenanceInfo.Init names.
CREATE TABLE goodsinfo (
    GoodsID INT NOT NULL PRIMARY KEY,
    GoodsName VARCHAR(50) NOT NULL DEFAULT '',
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    GoodsClass INT NOT NULL DEFAULT 0,
    memberPrice INT NOT NULL DEFAULT 0,
    BagClass VARCHAR(20) NOT NULL DEFAULT '',
    Price INT NOT NULL DEFAULT 0,
    GiftCertificateBuy INT NOT NULL DEFAULT 0,
    BackPrice INT NOT NULL DEFAULT 0,
    BackMinDukeGrade INT NOT NULL DEFAULT 0,
    BackMinMarketLevel INT NOT NULL DEFAULT 0,
    LimitUsePerDay INT NOT NULL DEFAULT 0,
    UseInterval INT NOT NULL DEFAULT 0,
    GroupID INT NOT NULL DEFAULT 0,
    UseType INT NOT NULL DEFAULT 0,
    UsePrompt VARCHAR(255) NOT NULL DEFAULT '',
    Data1 VARCHAR(255) NOT NULL DEFAULT '',
    Data2 VARCHAR(255) NOT NULL DEFAULT '',
    Data3 VARCHAR(255) NOT NULL DEFAULT '',
    Data4 VARCHAR(255) NOT NULL DEFAULT '',
    Data5 VARCHAR(255) NOT NULL DEFAULT '',
    Data6 VARCHAR(255) NOT NULL DEFAULT '',
    Data7 VARCHAR(255) NOT NULL DEFAULT '',
    Data8 VARCHAR(255) NOT NULL DEFAULT '',
    Data9 VARCHAR(255) NOT NULL DEFAULT '',
    Data10 VARCHAR(255) NOT NULL DEFAULT '',
    Data11 VARCHAR(255) NOT NULL DEFAULT '',
    Data12 VARCHAR(255) NOT NULL DEFAULT '',
    Data13 VARCHAR(255) NOT NULL DEFAULT '',
    Data14 VARCHAR(255) NOT NULL DEFAULT '',
    Data15 VARCHAR(255) NOT NULL DEFAULT '',
    Data16 VARCHAR(255) NOT NULL DEFAULT '',
    Data17 VARCHAR(255) NOT NULL DEFAULT '',
    Data18 VARCHAR(255) NOT NULL DEFAULT '',
    Data19 VARCHAR(255) NOT NULL DEFAULT '',
    Data20 VARCHAR(255) NOT NULL DEFAULT '',
    NeedBroad INT NOT NULL DEFAULT 0,
    CanPresent INT NOT NULL DEFAULT 0
);

INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType,
                       Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10, CanPresent) VALUES
    -- weapon: part 3, quality 1, any profession (9), endure 100, level 1, forge to 10, attribute 1 = 10
    (101, 'Sword', 12, 100, 1, 10, 0, '3', '1', '9', '100', '1', '10', '1', '10', '', '', 1),
    -- horse: part 5, quality 1, endure 100, level 1, speed +10, offered on rolls 1..999
    (102, 'Horse', 12, 100, 1, 10, 0, '5', '1', '9', '100', '1', '0', '4=10', '1;1000', '0', '0', 1),
    -- chest: base 100, list 1 on rolls 1..100
    (201, 'Chest', 9, 50, 1, 5, 1, '', '', '', '', '', '100', '1=1,100', '', '', '', 1),
    -- speed-up: building, 300 seconds
    (301, 'SpeedUp', 1, 10, 1, 1, 1, '1', '300', '1', '', '', '', '', '', '', '', 1),
    -- medicine: recover strength by 20
    (302, 'Medicine', 4, 10, 1, 1, 1, '1', '1', '20', '1', '', '', '', '', '', '', 1),
    -- march speed-up (立即出征, used by the army orders): the march time cut by 50 percent
    (4933, 'MarchSpeedUp', 0, 10, 1, 1, 2, '50', '', '', '', '', '', '', '', '', '', 1),
    -- theurgy card: effect 50, 1 hour, level 1, 5 uses a day, no cool-down
    (51, 'Theurgy', 26, 10, 1, 1, 2, '', '50', '1', '1', '0', '5', '0', '', '', '', 0);

CREATE TABLE mallgoodsinfo (
    GoodsID INT NOT NULL PRIMARY KEY,
    MallClass VARCHAR(20) NOT NULL DEFAULT '',
    DiscountPrice INT NOT NULL DEFAULT 0,
    IsAvailable INT NOT NULL DEFAULT 1,
    AvailableTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    AvailableNum INT NOT NULL DEFAULT -1,
    UserBuyLimitNumPerDay INT NOT NULL DEFAULT 0,
    AllBuyLimitNumPerDay INT NOT NULL DEFAULT 0,
    IsHotSell INT NOT NULL DEFAULT 0,
    AddOnsProp INT NOT NULL DEFAULT 0,
    IsNewGoods INT NOT NULL DEFAULT 0
);

-- No time limit (1900-01-01), unlimited stock (-1).
INSERT INTO mallgoodsinfo (GoodsID, MallClass) VALUES
    (101, '1'), (201, '1'), (301, '1'), (302, '1');

CREATE TABLE goodstrumpinfo (
    TrumpID INT NOT NULL PRIMARY KEY,
    TrumpDescribe VARCHAR(255) NOT NULL DEFAULT '',
    Pri INT NOT NULL DEFAULT 0,
    `Specific` INT NOT NULL DEFAULT 0,
    ConsumeType INT NOT NULL DEFAULT 0,
    ConsumeBaseNum INT NOT NULL DEFAULT 0,
    ConsumeExpression VARCHAR(255) NOT NULL DEFAULT '',
    ActObject1 INT NOT NULL DEFAULT 0,
    EffectParamBaseNum1 INT NOT NULL DEFAULT 0,
    EffectParamExpression1 VARCHAR(255) NOT NULL DEFAULT '',
    ActObject2 INT NOT NULL DEFAULT 0,
    EffectParamBaseNum2 INT NOT NULL DEFAULT 0,
    EffectParamExpression2 VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE goodschestlistinfo (
    ListID INT NOT NULL,
    GoodsID INT NOT NULL,
    Num INT NOT NULL,
    PRIMARY KEY (ListID, GoodsID)
);

INSERT INTO goodschestlistinfo (ListID, GoodsID, Num) VALUES (1, 101, 1);

CREATE TABLE generalchestlistinfo (
    ListID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    PRIMARY KEY (ListID, GeneralName)
);

CREATE TABLE fieldfightgetgoodscfginfo (
    CfgClass INT NOT NULL,
    FieldLevel INT NOT NULL,
    RandBaseNum INT NOT NULL DEFAULT 0,
    OpenMinNum INT NOT NULL DEFAULT 0,
    OpenMaxNum INT NOT NULL DEFAULT 0,
    RdmInfo1 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo2 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo3 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo4 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo5 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo6 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo7 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo8 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo9 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo10 VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (CfgClass, FieldLevel)
);

CREATE TABLE elflandfightgetgoodscfginfo (
    CfgClass INT NOT NULL,
    ElflandLevel INT NOT NULL,
    ElflandFloor INT NOT NULL,
    RandBaseNum INT NOT NULL DEFAULT 0,
    OpenMinNum INT NOT NULL DEFAULT 0,
    OpenMaxNum INT NOT NULL DEFAULT 0,
    RdmInfo1 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo2 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo3 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo4 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo5 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo6 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo7 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo8 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo9 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo10 VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (CfgClass, ElflandLevel, ElflandFloor)
);

CREATE TABLE fieldexploreandlookforgoodscfginfo (
    CfgClass INT NOT NULL,
    FieldLevel INT NOT NULL,
    RandBaseNum INT NOT NULL DEFAULT 0,
    OpenMinNum INT NOT NULL DEFAULT 0,
    OpenMaxNum INT NOT NULL DEFAULT 0,
    RdmInfo1 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo2 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo3 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo4 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo5 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo6 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo7 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo8 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo9 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo10 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo11 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo12 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo13 VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (CfgClass, FieldLevel)
);

CREATE TABLE fieldrandeventcfginfo (
    ID INT NOT NULL PRIMARY KEY,
    Type INT NOT NULL DEFAULT 0,
    CfgClass INT NOT NULL DEFAULT 0,
    RandBaseNum INT NOT NULL DEFAULT 0,
    CfgClassRand VARCHAR(255) NOT NULL DEFAULT '',
    RandEvent INT NOT NULL DEFAULT 0,
    Effect VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE buzhoumountainfightgetequipmentcfginfo (
    CfgClass INT NOT NULL,
    buzhouMountainFloor INT NOT NULL,
    RandBaseNum INT NOT NULL DEFAULT 0,
    OpenMinNum INT NOT NULL DEFAULT 0,
    OpenMaxNum INT NOT NULL DEFAULT 0,
    RdmInfo1 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo2 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo3 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo4 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo5 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo6 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo7 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo8 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo9 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo10 VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (CfgClass, buzhouMountainFloor)
);

CREATE TABLE buzhoumountainfightgetgoodscfginfo (
    CfgClass INT NOT NULL,
    buzhouMountainFloor INT NOT NULL,
    goodsId INT NOT NULL,
    PRIMARY KEY (CfgClass, buzhouMountainFloor, goodsId)
);

CREATE TABLE buzhoumountainfallgeneralcfginfo (
    floorId INT NOT NULL,
    generalName VARCHAR(50) NOT NULL,
    Gengu INT NOT NULL DEFAULT 0,
    Level INT NOT NULL DEFAULT 0,
    PRIMARY KEY (floorId, generalName)
);

CREATE TABLE fightgetgoodstimecfg (
    StartTime DATETIME NOT NULL,
    EndTime DATETIME NOT NULL,
    CfgClass INT NOT NULL,
    PRIMARY KEY (CfgClass, StartTime)
);

-- ---------------------------------------------------------------------------------------------
-- Generals
-- ---------------------------------------------------------------------------------------------

CREATE TABLE generalsurname (
    SurName VARCHAR(20) NOT NULL PRIMARY KEY
);

CREATE TABLE generalname (
    Name VARCHAR(20) NOT NULL PRIMARY KEY,
    Gender INT NOT NULL DEFAULT 0,
    Icon INT NOT NULL DEFAULT 0
);

INSERT INTO generalsurname (SurName) VALUES ('Li'), ('Wang'), ('Zhang'), ('Liu'), ('Chen');

INSERT INTO generalname (Name, Gender, Icon) VALUES
    ('Ming', 0, 1), ('Hua', 1, 2), ('Jun', 0, 3), ('Fang', 1, 4), ('Wei', 0, 5);

CREATE TABLE generallevelinfo (
    Level INT NOT NULL PRIMARY KEY,
    Price INT NOT NULL DEFAULT 0,
    Pay INT NOT NULL DEFAULT 0
);

INSERT INTO generallevelinfo (Level, Price, Pay) SELECT seq, 100 * seq, seq FROM seq_1_to_20;

-- Keyed by the Hotel level: a hotel of level L offers generals of level 1..2L.
CREATE TABLE generalrefreshlevellimitinfo (
    BuildLevel INT NOT NULL PRIMARY KEY,
    MinGeneralLevel INT NOT NULL DEFAULT 1,
    MaxGeneralLevel INT NOT NULL DEFAULT 1
);

INSERT INTO generalrefreshlevellimitinfo (BuildLevel, MinGeneralLevel, MaxGeneralLevel)
SELECT seq, 1, 2 * seq FROM seq_1_to_5;

CREATE TABLE citygeneralskillinfo (
    SkillId INT NOT NULL PRIMARY KEY,
    Skillname VARCHAR(50) NOT NULL DEFAULT '',
    Showhight INT NOT NULL DEFAULT 0,
    Showlow INT NOT NULL DEFAULT 0,
    Addrate INT NOT NULL DEFAULT 0,
    Describ VARCHAR(255) NOT NULL DEFAULT ''
);

INSERT INTO citygeneralskillinfo (SkillId, Skillname, Showhight, Showlow, Addrate) VALUES
    (1, 'Charge', 5, 1, 10), (2, 'Guard', 5, 1, 10), (3, 'Rally', 5, 1, 10);

CREATE TABLE famousgeneraliteminfo (
    Name VARCHAR(50) NOT NULL PRIMARY KEY,
    Gender INT NOT NULL DEFAULT 0,
    Icon INT NOT NULL DEFAULT 0,
    Church INT NOT NULL DEFAULT 0,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    ProfessionType INT NOT NULL DEFAULT 0,
    Weapon INT NOT NULL DEFAULT 0,
    CaptiveRate INT NOT NULL DEFAULT 0,
    Level INT NOT NULL DEFAULT 1,
    Price INT NOT NULL DEFAULT 0,
    GenGu INT NOT NULL DEFAULT 0,
    Strength INT NOT NULL DEFAULT 0,
    Energy INT NOT NULL DEFAULT 0,
    Interior INT NOT NULL DEFAULT 0,
    `Force` INT NOT NULL DEFAULT 0,
    Brains INT NOT NULL DEFAULT 0,
    InitInterior INT NOT NULL DEFAULT 0,
    InitForce INT NOT NULL DEFAULT 0,
    InitBrains INT NOT NULL DEFAULT 0,
    FavorName VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE specialgeneraliteminfo LIKE famousgeneraliteminfo;

CREATE TABLE onlygeneraliteminfo (
    Name VARCHAR(50) NOT NULL PRIMARY KEY,
    Gender INT NOT NULL DEFAULT 0,
    Icon INT NOT NULL DEFAULT 0,
    Church INT NOT NULL DEFAULT 0,
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    ProfessionType INT NOT NULL DEFAULT 0,
    Weapon INT NOT NULL DEFAULT 0,
    CaptiveRate INT NOT NULL DEFAULT 0,
    Level INT NOT NULL DEFAULT 1,
    Price INT NOT NULL DEFAULT 0,
    GenGu INT NOT NULL DEFAULT 0,
    Strength INT NOT NULL DEFAULT 0,
    Energy INT NOT NULL DEFAULT 0,
    Interior INT NOT NULL DEFAULT 0,
    `Force` INT NOT NULL DEFAULT 0,
    Brains INT NOT NULL DEFAULT 0,
    InitInterior INT NOT NULL DEFAULT 0,
    InitForce INT NOT NULL DEFAULT 0,
    InitBrains INT NOT NULL DEFAULT 0,
    FavorName VARCHAR(50) NOT NULL DEFAULT '',
    IsCaptive INT NOT NULL DEFAULT 0,
    Arisen INT NOT NULL DEFAULT 0,
    locality INT NOT NULL DEFAULT 0,
    localitylevel INT NOT NULL DEFAULT 0
);

CREATE TABLE specialgengugeneralinfo (
    Name VARCHAR(50) NOT NULL PRIMARY KEY,
    NeedGenGu INT NOT NULL,
    MaxGenGu INT NOT NULL
);

CREATE TABLE specialeffectgeneralinfo (
    Type INT NOT NULL,
    Flage VARCHAR(50) NOT NULL,
    EffectType INT NOT NULL,
    EffectObject INT NOT NULL,
    EffectNum INT NOT NULL,
    EffectKind INT NOT NULL,
    PRIMARY KEY (Type, Flage, EffectType)
);

CREATE TABLE hotelrefreshgeneraltimecfg (
    StartTime DATETIME NOT NULL,
    EndTime DATETIME NOT NULL,
    RandBaseNum INT NOT NULL DEFAULT 0,
    RateNum1 INT NOT NULL DEFAULT 0,
    RateNum2 INT NOT NULL DEFAULT 0,
    RdmInfo1 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo2 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo3 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo4 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo5 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo6 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo7 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo8 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo9 VARCHAR(255) NOT NULL DEFAULT '',
    RdmInfo10 VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (StartTime)
);

CREATE TABLE metempsychosisconfiginfo (
    UseType INT NOT NULL,
    GeneralLevel INT NOT NULL,
    Data1 DOUBLE NOT NULL DEFAULT 0,
    Data2 DOUBLE NOT NULL DEFAULT 0,
    Data3 DOUBLE NOT NULL DEFAULT 0,
    PRIMARY KEY (UseType, GeneralLevel)
);

-- Spells (TheurgyEnum 51..68); a spell's ID is also the id of its goods (goodsinfo 51 = CuiHui).
CREATE TABLE theurgy (
    ID INT NOT NULL PRIMARY KEY,
    name VARCHAR(50) NOT NULL DEFAULT '',
    level INT NOT NULL DEFAULT 1,
    duration INT NOT NULL DEFAULT 0,
    enegyNeed INT NOT NULL DEFAULT 0,
    data1 INT NOT NULL DEFAULT 0,
    description VARCHAR(255) NOT NULL DEFAULT ''
);

INSERT INTO theurgy (ID, name, level, duration, enegyNeed, data1) VALUES (51, 'Theurgy', 1, 1, 0, 50);

-- ---------------------------------------------------------------------------------------------
-- Guilds
-- ---------------------------------------------------------------------------------------------

-- Member roles (GuildLevel): 0 chairman, 1 vice chairman, 2 official, 3 leader, 4 member.
CREATE TABLE guildconfig (
    level INT NOT NULL PRIMARY KEY,
    population INT NOT NULL DEFAULT 0,
    reputation INT NOT NULL DEFAULT 0,
    populationlimitation INT NOT NULL DEFAULT 0,
    skilllimitation INT NOT NULL DEFAULT 0,
    maxquests INT NOT NULL DEFAULT 0,
    herolevel INT NOT NULL DEFAULT 0,
    chairman INT NOT NULL DEFAULT 1,
    vicechairman INT NOT NULL DEFAULT 0,
    official INT NOT NULL DEFAULT 0,
    leader INT NOT NULL DEFAULT 0
);

INSERT INTO guildconfig (level, population, reputation, populationlimitation, skilllimitation, maxquests,
                         herolevel, chairman, vicechairman, official, leader)
SELECT seq, 10 * (seq + 1), 1000 * seq, 10 * (seq + 1), seq + 1, seq + 1, 10 * (seq + 1), 1, 1 + seq DIV 2,
       2 + seq, 3 + seq
FROM seq_0_to_5;

-- Rights (GuildRightType, GuildOperateType): 1 AcceptInvite, 2 ChangeLevel, 3 GiveChairman,
-- 4 Revoke, 5 Quit, 6 Fire, 7 ModifyInfo, 8 Diplomatism, 9 SetPrice, 10 Research, 11 GuildMail.
CREATE TABLE guildright (
    role INT NOT NULL,
    `right` INT NOT NULL,
    PRIMARY KEY (role, `right`)
);

INSERT INTO guildright (role, `right`)
SELECT 0, seq FROM seq_1_to_11
UNION ALL SELECT 1, seq FROM seq_1_to_11 WHERE seq <> 3
UNION ALL SELECT 2, seq FROM seq_1_to_11 WHERE seq IN (1, 4, 5, 6)
UNION ALL SELECT 3, seq FROM seq_1_to_11 WHERE seq IN (1, 5)
UNION ALL SELECT 4, 5;

-- unit / priceunit (ResearchUnit, MakeUnit): 0 money, 1 gold.
CREATE TABLE guildskillconfig (
    skillid INT NOT NULL PRIMARY KEY,
    skillname VARCHAR(50) NOT NULL DEFAULT '',
    skilllevel INT NOT NULL DEFAULT 0,
    priceunit INT NOT NULL DEFAULT 0,
    price INT NOT NULL DEFAULT 0,
    unit INT NOT NULL DEFAULT 0,
    fee BIGINT NOT NULL DEFAULT 0,
    researchhours INT NOT NULL DEFAULT 0,
    makeminutes INT NOT NULL DEFAULT 0,
    description VARCHAR(255) NOT NULL DEFAULT ''
);

INSERT INTO guildskillconfig (skillid, skillname, skilllevel, priceunit, price, unit, fee, researchhours, makeminutes) VALUES
    (1, 'Drill', 0, 0, 100, 0, 100, 1, 1),
    (2, 'Supply', 1, 1, 100, 1, 100, 1, 1);

CREATE TABLE guildlevelupconfig (
    level INT NOT NULL PRIMARY KEY,
    gold BIGINT NOT NULL DEFAULT 0,
    money INT NOT NULL DEFAULT 0,
    reputation BIGINT NOT NULL DEFAULT 0,
    membercount INT NOT NULL DEFAULT 0
);

INSERT INTO guildlevelupconfig (level, gold, money, reputation, membercount)
SELECT seq, 1000 * seq, 100 * seq, 100 * (seq - 1), 10 * seq FROM seq_1_to_5;

-- Deities (EnumElohim 1..4).
CREATE TABLE guildelohimconfig (
    elohimID INT NOT NULL PRIMARY KEY,
    elohimFaction INT NOT NULL DEFAULT 0,
    elohimName VARCHAR(50) NOT NULL DEFAULT ''
);

INSERT INTO guildelohimconfig (elohimID, elohimFaction, elohimName) VALUES
    (1, 1, 'TianZun'), (2, 1, 'XianWen'), (3, 2, 'ZhuJiao'), (4, 2, 'DaoRen');

CREATE TABLE guildelohimbuffconfig (
    buffID INT NOT NULL PRIMARY KEY,
    buffReqFriendLev INT NOT NULL DEFAULT 0,
    contributeCost BIGINT NOT NULL DEFAULT 0,
    buffType INT NOT NULL DEFAULT 0,
    data_buffEffect VARCHAR(255) NOT NULL DEFAULT '',
    data_buffContinueTime VARCHAR(50) NOT NULL DEFAULT '',
    buffDesc VARCHAR(255) NOT NULL DEFAULT '',
    buffName VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE guildelohimbuffmapping (
    elohimId INT NOT NULL,
    buffID INT NOT NULL,
    PRIMARY KEY (elohimId, buffID)
);

INSERT INTO guildelohimbuffconfig (buffID, buffReqFriendLev, contributeCost, buffType, data_buffEffect,
                                   data_buffContinueTime, buffName) VALUES
    (1, 0, 10, 1, '10', '1', 'Blessing');

INSERT INTO guildelohimbuffmapping (elohimId, buffID) SELECT elohimID, 1 FROM guildelohimconfig;

-- ---------------------------------------------------------------------------------------------
-- Trade, slot machine, talk, quests, GM names
-- ---------------------------------------------------------------------------------------------

CREATE TABLE dealconfig (
    BuyFee INT NOT NULL,
    SellFee INT NOT NULL,
    FoodPriceLow INT NOT NULL,
    FoodPriceHigh INT NOT NULL,
    FoodPrice INT NOT NULL,
    WoodPriceLow INT NOT NULL,
    WoodPriceHigh INT NOT NULL,
    WoodPrice INT NOT NULL,
    StonePriceLow INT NOT NULL,
    StonePriceHigh INT NOT NULL,
    StonePrice INT NOT NULL,
    MetalPriceLow INT NOT NULL,
    MetalPriceHigh INT NOT NULL,
    MetalPrice INT NOT NULL,
    TradingSpeed INT NOT NULL
);

INSERT INTO dealconfig VALUES (5, 5, 1, 10, 5, 1, 10, 5, 1, 10, 5, 1, 10, 5, 10);

-- type 0 costs 10 city gold (at most 10 spins a day), type 1 costs 1 money.
CREATE TABLE slotmachineconfig (
    type INT NOT NULL PRIMARY KEY,
    fee INT NOT NULL DEFAULT 0,
    unit INT NOT NULL DEFAULT 0,
    `limit` INT NOT NULL DEFAULT 0
);

INSERT INTO slotmachineconfig (type, fee, unit, `limit`) VALUES (0, 10, 1, 10), (1, 1, 0, 0);

-- Every roll (1..10000) clears prob 1, so a spin always wins goods 302.
CREATE TABLE slotmachinereward (
    type INT NOT NULL DEFAULT 0,
    first INT NOT NULL DEFAULT 0,
    second INT NOT NULL DEFAULT 0,
    third INT NOT NULL DEFAULT 0,
    fouth INT NOT NULL DEFAULT 0,
    award INT NOT NULL DEFAULT 0,
    important INT NOT NULL DEFAULT 0,
    prob INT NOT NULL DEFAULT 0,
    PRIMARY KEY (type, prob, award)
);

INSERT INTO slotmachinereward (type, first, second, third, fouth, award, important, prob) VALUES
    (0, 0, 0, 0, 0, 302, 0, 1);

CREATE TABLE talk (
    id INT NOT NULL PRIMARY KEY,
    content VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE herotalk (
    name VARCHAR(50) NOT NULL,
    id INT NOT NULL,
    PRIMARY KEY (name, id)
);

CREATE TABLE heroquesttalk (
    name VARCHAR(50) NOT NULL PRIMARY KEY,
    id INT NOT NULL
);

INSERT INTO talk (id, content) VALUES (1, 'Welcome, traveller.');
INSERT INTO herotalk (name, id) VALUES ('Hermit', 1);

-- Quest types (EnumQuestType): 0 Newbie. Condition type: 0 precondition, 1 finish, 2 reward;
-- data0 = consumed, data1 = ConditionSubType (8 Money), data2.. per sub type
-- (Money: data2 amount, data3 MoneyType 0 gift certificate / 1 money).
CREATE TABLE quest (
    id INT NOT NULL PRIMARY KEY,
    title VARCHAR(100) NOT NULL DEFAULT '',
    content TEXT NOT NULL,
    brief VARCHAR(255) NOT NULL DEFAULT '',
    target VARCHAR(255) NOT NULL DEFAULT '',
    type INT NOT NULL DEFAULT 0
);

CREATE TABLE questcondition (
    questId INT NOT NULL,
    title VARCHAR(100) NOT NULL DEFAULT '',
    type INT NOT NULL DEFAULT 0,
    data0 INT NOT NULL DEFAULT 0,
    data1 INT NOT NULL DEFAULT 0,
    data2 INT NOT NULL DEFAULT 0,
    data3 INT NOT NULL DEFAULT 0,
    data4 INT NOT NULL DEFAULT 0,
    data5 INT NOT NULL DEFAULT 0,
    data6 INT NOT NULL DEFAULT 0,
    data7 INT NOT NULL DEFAULT 0,
    data8 INT NOT NULL DEFAULT 0,
    data9 INT NOT NULL DEFAULT 0,
    KEY (questId)
);

INSERT INTO quest (id, title, content, brief, target, type) VALUES
    (1, 'First steps', 'Report to the court.', 'Report to the court.', 'Report', 0);

INSERT INTO questcondition (questId, title, type, data0, data1, data2, data3) VALUES
    (1, 'Report', 1, 0, 8, 0, 0),
    (1, 'Gift', 2, 0, 8, 10, 0);

CREATE TABLE gmuser (
    loginname VARCHAR(50) NOT NULL PRIMARY KEY
);

-- ---------------------------------------------------------------------------------------------
-- Procedures
-- ---------------------------------------------------------------------------------------------

DELIMITER $$

CREATE PROCEDURE xsp_DealConfig()
BEGIN
    SELECT BuyFee, SellFee, FoodPriceLow, FoodPriceHigh, FoodPrice, WoodPriceLow, WoodPriceHigh, WoodPrice,
           StonePriceLow, StonePriceHigh, StonePrice, MetalPriceLow, MetalPriceHigh, MetalPrice, TradingSpeed
    FROM dealconfig LIMIT 1;
END$$

CREATE PROCEDURE xsp_LoadResourceInfo()
BEGIN
    SELECT NamedID, ResourceName, `Describe`, NeedProduce, YieldNamedID, OutputAddNamedID, FieldAddTypes
    FROM resourceinfo ORDER BY NamedID;
END$$

CREATE PROCEDURE xsp_LoadBuildItemInfo()
BEGIN
    SELECT NamedID, BuildName, `Describe`, BuildLimit FROM resourcebuilditem ORDER BY NamedID;
    SELECT NamedID, Level, `Describe`, NeedPopulation, BuildSpendDay, BuildSpendHour, BuildSpendMinute,
           BuildSpendSecond, Output, UpperLimit
    FROM resourcebuildlevel ORDER BY NamedID, Level;
    SELECT RequireType, Level, NamedID, RequireNamedID, RequireValue FROM resourcebuildrequire;
    SELECT NamedID, BuildName, `Describe`, BuildLimit FROM managebuilditem ORDER BY NamedID;
    SELECT NamedID, Level, `Describe`, NeedPopulation, BuildSpendDay, BuildSpendHour, BuildSpendMinute,
           BuildSpendSecond, SupperAmout, SupperNumber
    FROM managebuildlevel ORDER BY NamedID, Level;
    SELECT RequireType, Level, NamedID, RequireNamedID, RequireValue FROM managebuildrequire;
END$$

CREATE PROCEDURE xsp_LoadTechnologyInfo()
BEGIN
    SELECT NamedID, TechnologyName, `Describe` FROM technologyinfo ORDER BY NamedID;
    SELECT NamedID, Level, `Describe`, BuildSpendDay, BuildSpendHour, BuildSpendMinute, BuildSpendSecond
    FROM technologylevel ORDER BY NamedID, Level;
    SELECT RequireType, Level, NamedID, RequireNamedID, RequireValue FROM technologyrequire;
    SELECT Level, NamedID, TargetNamedID, AddNum FROM technologyleveladd;
END$$

CREATE PROCEDURE xsp_LoadOfficialLevelInfo()
BEGIN
    SELECT Level, `Describe`, NeedPopulation, GoldUpperLimit, TakeFieldLimit, ResourceFieldLimit, EnslaveCityLimit,
           BuildSpendDay, BuildSpendHour, BuildSpendMinute, BuildSpendSecond
    FROM officiallevelinfo ORDER BY Level;
    SELECT RequireType, Level, RequireNamedID, RequireValue FROM officiallevelrequire;
END$$

CREATE PROCEDURE xsp_LoadRempartLevelInfo()
BEGIN
    SELECT Level, `Describe`, NeedPopulation, Endure, RecoveryAddRate, ShotDistanceAddRate, DefenceSpace,
           BuildSpendDay, BuildSpendHour, BuildSpendMinute, BuildSpendSecond, vindicate
    FROM rampartlevelinfo ORDER BY Level;
    SELECT RequireType, Level, RequireNamedID, RequireValue FROM rampartlevelrequire;
END$$

CREATE PROCEDURE xsp_LoadOfficialPosInfo()
BEGIN
    SELECT Name, Grade, TakeCityLimit FROM officialposinfo ORDER BY Grade;
    SELECT RequireType, OfficialPosName, RequireNamedID, RequireValue FROM officialposrequire;
    SELECT OfficialPosName, SalaryNamedID, PayNum FROM officialpossalary;
END$$

CREATE PROCEDURE xsp_LoadDukePosInfo()
BEGIN
    SELECT Name, Grade, TakeCityLimit FROM dukeposinfo ORDER BY Grade;
    SELECT RequireType, DukePosName, RequireNamedID, RequireValue FROM dukeposrequire;
    SELECT DukePosName, SalaryNamedID, PayNum FROM dukepossalary;
END$$

CREATE PROCEDURE xsp_LoadSoldierInfo()
BEGIN
    SELECT SoldierID, Name, SoldierClass, SoldierType, Camp, notNPC, BuildRequireID, `Describe`, Life, Att, Def,
           Speed, Heft, Pay, DoctorPay, SuasivePay, GoWarExpend, Population, Experience, TrainSpendDay,
           TrainSpendHour, TrainSpendMinute, TrainSpendSecond
    FROM soldierinfo ORDER BY SoldierID;
    SELECT RequireType, SoldierID, RequireNamedID, RequireValue FROM soldierrequire;
END$$

CREATE PROCEDURE xsp_LoadRestraintInfo()
BEGIN
    SELECT AttackerID, DefenderID, DamageRate FROM restraintinfo;
END$$

CREATE PROCEDURE xsp_LoadDefenceInfo()
BEGIN
    SELECT DefenceID, Name, `Describe`, Life, Att, Def, Shot, Space, RepairRate, BuildSpendDay, BuildSpendHour,
           BuildSpendMinute, BuildSpendSecond
    FROM defenceinfo ORDER BY DefenceID;
    SELECT RequireType, DefenceID, RequireNamedID, RequireValue FROM defencerequire;
END$$

CREATE PROCEDURE xsp_LoadMapFieldLevelInfo()
BEGIN
    SELECT FieldType, Level, AddRate, GatherRate, ResourceNum FROM mapfieldlevelinfo ORDER BY FieldType, Level;
END$$

CREATE PROCEDURE xsp_LoadFieldArmyGenLevelInfo()
BEGIN
    SELECT Level, BaseNum, MinGeneralLevel, MaxGeneralLevel, MinGeneralNum, MaxGeneralNum
    FROM fieldarmygenlevelinfo ORDER BY Level;
END$$

CREATE PROCEDURE xsp_LoadCumulateGroupInfo()
BEGIN
    SELECT GroupID, GroupName FROM cumulategroupinfo ORDER BY GroupID;
END$$

CREATE PROCEDURE xsp_LoadGoodsInfo()
BEGIN
    SELECT GoodsID, GoodsName, `Describe`, GoodsClass, memberPrice, BagClass, Price, GiftCertificateBuy, BackPrice,
           BackMinDukeGrade, BackMinMarketLevel, LimitUsePerDay, UseInterval, GroupID, UseType, UsePrompt,
           Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10, Data11, Data12, Data13, Data14,
           Data15, Data16, Data17, Data18, Data19, Data20, NeedBroad, CanPresent
    FROM goodsinfo ORDER BY GoodsID;
END$$

CREATE PROCEDURE xsp_LoadMallGoodsInfo()
BEGIN
    SELECT GoodsID, MallClass, DiscountPrice, IsAvailable, AvailableTime, AvailableNum, UserBuyLimitNumPerDay,
           AllBuyLimitNumPerDay, IsHotSell, AddOnsProp, IsNewGoods
    FROM mallgoodsinfo ORDER BY GoodsID;
END$$

CREATE PROCEDURE xsp_LoadGoodsTrumpInfo()
BEGIN
    SELECT TrumpID, TrumpDescribe, Pri, `Specific`, ConsumeType, ConsumeBaseNum, ConsumeExpression, ActObject1,
           EffectParamBaseNum1, EffectParamExpression1, ActObject2, EffectParamBaseNum2, EffectParamExpression2
    FROM goodstrumpinfo ORDER BY TrumpID;
END$$

CREATE PROCEDURE xsp_LoadGoodsChestListInfo()
BEGIN
    SELECT ListID, GoodsID, Num FROM goodschestlistinfo ORDER BY ListID, GoodsID;
END$$

CREATE PROCEDURE xsp_LoadGeneralChestListInfo()
BEGIN
    SELECT ListID, GeneralName FROM generalchestlistinfo ORDER BY ListID, GeneralName;
END$$

CREATE PROCEDURE xsp_LoadFieldFightGetGoodsCfgInfo()
BEGIN
    SELECT CfgClass, FieldLevel, RandBaseNum, OpenMinNum, OpenMaxNum, RdmInfo1, RdmInfo2, RdmInfo3, RdmInfo4,
           RdmInfo5, RdmInfo6, RdmInfo7, RdmInfo8, RdmInfo9, RdmInfo10
    FROM fieldfightgetgoodscfginfo ORDER BY CfgClass, FieldLevel;
END$$

CREATE PROCEDURE xsp_LoadElflandFightGetGoodsCfgInfo()
BEGIN
    SELECT CfgClass, ElflandLevel, ElflandFloor, RandBaseNum, OpenMinNum, OpenMaxNum, RdmInfo1, RdmInfo2,
           RdmInfo3, RdmInfo4, RdmInfo5, RdmInfo6, RdmInfo7, RdmInfo8, RdmInfo9, RdmInfo10
    FROM elflandfightgetgoodscfginfo ORDER BY CfgClass, ElflandLevel, ElflandFloor;
END$$

CREATE PROCEDURE xspz_LoadFieldExploreAndLookForGoodsCfgInfo()
BEGIN
    SELECT CfgClass, FieldLevel, RandBaseNum, OpenMinNum, OpenMaxNum, RdmInfo1, RdmInfo2, RdmInfo3, RdmInfo4,
           RdmInfo5, RdmInfo6, RdmInfo7, RdmInfo8, RdmInfo9, RdmInfo10, RdmInfo11, RdmInfo12, RdmInfo13
    FROM fieldexploreandlookforgoodscfginfo ORDER BY CfgClass, FieldLevel;
END$$

CREATE PROCEDURE xspz_LoadFieldRandEventCfgInfo()
BEGIN
    SELECT ID, Type, CfgClass, RandBaseNum, CfgClassRand, RandEvent, Effect FROM fieldrandeventcfginfo ORDER BY ID;
END$$

CREATE PROCEDURE xsp_LoadBuZhouMoutainFightGetEquipmentCfgInfo()
BEGIN
    SELECT CfgClass, buzhouMountainFloor, RandBaseNum, OpenMinNum, OpenMaxNum, RdmInfo1, RdmInfo2, RdmInfo3,
           RdmInfo4, RdmInfo5, RdmInfo6, RdmInfo7, RdmInfo8, RdmInfo9, RdmInfo10
    FROM buzhoumountainfightgetequipmentcfginfo ORDER BY CfgClass, buzhouMountainFloor;
END$$

CREATE PROCEDURE xsp_LoadBuzhouMoutainFightGetGoodsCfgInfo()
BEGIN
    SELECT CfgClass, buzhouMountainFloor, goodsId FROM buzhoumountainfightgetgoodscfginfo;
END$$

CREATE PROCEDURE xsp_Loadbuzhoumountainfallgeneralcfginfo()
BEGIN
    SELECT floorId, generalName, Gengu, Level FROM buzhoumountainfallgeneralcfginfo ORDER BY floorId;
END$$

CREATE PROCEDURE xsp_LoadFightGetGoodsTimeCfg()
BEGIN
    SELECT StartTime, EndTime, CfgClass FROM fightgetgoodstimecfg ORDER BY StartTime;
END$$

CREATE PROCEDURE xsp_LoadGeneralName()
BEGIN
    SELECT SurName FROM generalsurname;
    SELECT Name, Gender, Icon FROM generalname;
END$$

CREATE PROCEDURE xsp_LoadGeneralLevelInfo()
BEGIN
    SELECT Level, Price, Pay FROM generallevelinfo ORDER BY Level;
END$$

CREATE PROCEDURE xsp_LoadGeneralRefreshLevelLimitInfo()
BEGIN
    SELECT BuildLevel, MinGeneralLevel, MaxGeneralLevel FROM generalrefreshlevellimitinfo ORDER BY BuildLevel;
END$$

CREATE PROCEDURE xsp_LoadFamousGeneralItemInfo()
BEGIN
    SELECT Name, Gender, Icon, Church, `Describe`, ProfessionType, Weapon, CaptiveRate, Level, Price, GenGu,
           Strength, Energy, Interior, `Force`, Brains, InitInterior, InitForce, InitBrains, FavorName
    FROM famousgeneraliteminfo;
END$$

CREATE PROCEDURE xspz_LoadSpecialGeneralItemInfo()
BEGIN
    SELECT Name, Gender, Icon, Church, `Describe`, ProfessionType, Weapon, CaptiveRate, Level, Price, GenGu,
           Strength, Energy, Interior, `Force`, Brains, InitInterior, InitForce, InitBrains, FavorName
    FROM specialgeneraliteminfo;
END$$

CREATE PROCEDURE xspz_LoadOnlyFamGeneralInfo()
BEGIN
    SELECT Name, Gender, Icon, Church, `Describe`, ProfessionType, Weapon, CaptiveRate, Level, Price, GenGu,
           Strength, Energy, Interior, `Force`, Brains, InitInterior, InitForce, InitBrains, FavorName,
           IsCaptive, Arisen, locality, localitylevel
    FROM onlygeneraliteminfo;
END$$

-- Names held by ordinary generals (EnumGeneralType.Common = 0), so new ones are not given twice.
CREATE PROCEDURE xsp_LoadUsedCommonGeneralNameList()
BEGIN
    SELECT Name FROM citygeneralinfo WHERE GeneralType = 0;
END$$

CREATE PROCEDURE xspz_LoadSpecialGenGuGeneralInfo()
BEGIN
    SELECT Name, NeedGenGu, MaxGenGu FROM specialgengugeneralinfo;
END$$

CREATE PROCEDURE xspz_LoadSpecialEffectGeneralInfo()
BEGIN
    SELECT Type, Flage, EffectType, EffectObject, EffectNum, EffectKind FROM specialeffectgeneralinfo;
END$$

CREATE PROCEDURE xsp_LoadHotelRefreshGeneralTimeCfg()
BEGIN
    SELECT StartTime, EndTime, RandBaseNum, RateNum1, RateNum2, RdmInfo1, RdmInfo2, RdmInfo3, RdmInfo4, RdmInfo5,
           RdmInfo6, RdmInfo7, RdmInfo8, RdmInfo9, RdmInfo10
    FROM hotelrefreshgeneraltimecfg ORDER BY StartTime;
END$$

CREATE PROCEDURE xspz_LoadMetempsychosisConfigInfo()
BEGIN
    SELECT UseType, GeneralLevel, Data1, Data2, Data3 FROM metempsychosisconfiginfo ORDER BY UseType, GeneralLevel;
END$$

CREATE PROCEDURE xsp_LoadGuildConfig()
BEGIN
    SELECT level, population, reputation, populationlimitation, skilllimitation, maxquests, herolevel, chairman,
           vicechairman, official, leader
    FROM guildconfig ORDER BY level;
END$$

CREATE PROCEDURE xsp_LoadGuildRight()
BEGIN
    SELECT role, `right` FROM guildright ORDER BY role, `right`;
END$$

CREATE PROCEDURE xsp_LoadQuest()
BEGIN
    SELECT id, title, content, brief, target, type FROM quest ORDER BY id;
END$$

CREATE PROCEDURE xsp_LoadQuestCondition(p_questId INT)
BEGIN
    SELECT questId, title, type, data0, data1, data2, data3, data4, data5, data6, data7, data8, data9
    FROM questcondition WHERE questId = p_questId;
END$$

DELIMITER ;
