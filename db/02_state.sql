-- Player and world state: the tables the server loads at start-up and writes while it runs, the
-- procedures of the start-up loads, of registration / login / logout / init emperor, and of the
-- per-user loads at login. Loaded after db/01_*.sql (config) and before db/03_map.sql (its
-- mapdata5 view reads cityinfo and cityfieldinfo).
--
-- Conventions (db/ and the HTDBBaseFunc stand-in share them):
--   * A procedure reports its own code with SET @ret = <code>; 0 = success.
--   * Parameters are declared in the order the C# ArrayList passes them (the helper calls positionally).
--   * int -> INT (signed), long -> BIGINT, double -> DOUBLE, DateTime -> DATETIME, string -> VARCHAR/TEXT,
--     byte[] -> BLOB: DataMapping.RowMapping sets properties without conversion, so result columns keep
--     these exact types. "No time" is 1900-01-01 00:00:00.
--   * Positional `insert ... values` / `insert ... select *` in the given SQL freeze the column order of
--     guildskill, guildmemberskill and cityinfo = famouscityinfo_unite.
--   * Child tables of cityinfo have no UserID column: the start-up readers select B.UserID, A.* from
--     <child> as A, cityinfo as B ... order by CityID.
--   * db/01_config.sql holds the definitions the world reads (incl. quest / questcondition, talk,
--     herotalk, heroquesttalk, gmuser, onlygeneraliteminfo, officialposinfo, dukeposinfo); this file
--     only reads them.

-- ---------------------------------------------------------------------------------------------
-- Accounts and sessions
-- ---------------------------------------------------------------------------------------------

-- One row per account (xsp_PlayerRegister, xsp_UserLoginSystem*). Columns as read by
-- EmperorManager.ReadPlayerInfoForMergeServer and the login procedures' result.
DROP TABLE IF EXISTS alluser;
CREATE TABLE alluser (
    UserID INT NOT NULL AUTO_INCREMENT,
    LoginName VARCHAR(50) NOT NULL,
    Password VARCHAR(64) NOT NULL DEFAULT '',
    Money INT NOT NULL DEFAULT 0,
    GiftCertificate INT NOT NULL DEFAULT 0,
    Gender INT NOT NULL DEFAULT 0,
    Age INT NOT NULL DEFAULT 0,
    Birthday VARCHAR(20) NOT NULL DEFAULT '',
    Constellation VARCHAR(20) NOT NULL DEFAULT '',
    BloodType VARCHAR(10) NOT NULL DEFAULT '',
    BirthCity VARCHAR(50) NOT NULL DEFAULT '',
    BideCity VARCHAR(50) NOT NULL DEFAULT '',
    OnlineTime BIGINT NOT NULL DEFAULT 0,                 -- seconds online in total
    IsGM INT NOT NULL DEFAULT 0,
    ForbidChatStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    ForbidChatMinutes INT NOT NULL DEFAULT 0,
    Recommender VARCHAR(50) NOT NULL DEFAULT '',
    bzmIntoCout INT NOT NULL DEFAULT 0,
    buzhoushanXiuLianType INT NOT NULL DEFAULT 0,
    CardID VARCHAR(32) NOT NULL DEFAULT '',
    PRIMARY KEY (UserID),
    UNIQUE KEY uk_alluser_loginname (LoginName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The users logged in now (xsp_UserLoginSystem* insert, xsp_UserLogoutSystem moves the row to the
-- history). DbAccess.LoadActiveUserForQuest reads userid, logintime.
DROP TABLE IF EXISTS onlineuser;
CREATE TABLE onlineuser (
    UserID INT NOT NULL,
    LoginTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LoginIP VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (UserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- One row per finished session; EmperorManager reads max(LogoutTime) per UserID at start-up.
DROP TABLE IF EXISTS onlineuserhistory;
CREATE TABLE onlineuserhistory (
    ID INT NOT NULL AUTO_INCREMENT,
    UserID INT NOT NULL,
    LoginTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LogoutTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LoginIP VARCHAR(50) NOT NULL DEFAULT '',
    OnlineTime INT NOT NULL DEFAULT 0,                    -- seconds of this session
    Remark VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (ID),
    KEY ix_onlineuserhistory_user (UserID, LogoutTime),
    KEY ix_onlineuserhistory_login (LoginTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Emperors and what hangs off an emperor
-- ---------------------------------------------------------------------------------------------

-- select * from EmperorInfo order by UserID (EmperorManager.ReadEmperorInfoFromAll). NPC emperors
-- (IsNPC = 1) have no alluser row.
DROP TABLE IF EXISTS emperorinfo;
CREATE TABLE emperorinfo (
    UserID INT NOT NULL,
    IsNPC INT NOT NULL DEFAULT 0,
    IsGm INT NOT NULL DEFAULT 0,
    EmperorName VARCHAR(50) NOT NULL DEFAULT '',
    Gender INT NOT NULL DEFAULT 0,
    Icon INT NOT NULL DEFAULT 0,
    FlagName VARCHAR(50) NOT NULL DEFAULT '',
    Reputation BIGINT NOT NULL DEFAULT 0,
    Camp INT NOT NULL DEFAULT 0,
    OfficialPos VARCHAR(50) NOT NULL DEFAULT '',          -- an official position name (config)
    DukePos VARCHAR(50) NOT NULL DEFAULT '',              -- a duke position name (config)
    League VARCHAR(50) NOT NULL DEFAULT '',               -- guild name
    LeagueOfficialPos INT NOT NULL DEFAULT 0,
    LeagueProffer INT NOT NULL DEFAULT 0,
    PointBouns BIGINT NOT NULL DEFAULT 0,
    PlayerStatus INT NOT NULL DEFAULT 0,
    PlayerStatusEndTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PeaceStatus INT NOT NULL DEFAULT 0,
    PVPCredit BIGINT NOT NULL DEFAULT 0,
    NewInduct INT NOT NULL DEFAULT 0,
    InductStep VARCHAR(255) NOT NULL DEFAULT '',
    Hortation VARCHAR(1024) NOT NULL DEFAULT '',
    NumFavor INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID),
    KEY ix_emperorinfo_name (EmperorName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS emperortechnologyinfo;
CREATE TABLE emperortechnologyinfo (
    UserID INT NOT NULL,
    NamedID INT NOT NULL,
    Level INT NOT NULL DEFAULT 0,
    ResearchStatus INT NOT NULL DEFAULT 0,
    ResearchStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    ResearchSpendDay INT NOT NULL DEFAULT 0,
    ResearchSpendHour INT NOT NULL DEFAULT 0,
    ResearchSpendMinute INT NOT NULL DEFAULT 0,
    ResearchSpendSecond INT NOT NULL DEFAULT 0,
    ResearchCityID INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID, NamedID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS playerelflandexplore;
CREATE TABLE playerelflandexplore (
    UserID INT NOT NULL,
    ElflandID INT NOT NULL,
    ExploredFloor INT NOT NULL DEFAULT 0,
    ResidenceFloor INT NOT NULL DEFAULT 0,
    LastExploreTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (UserID, ElflandID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS emperorfavorite;
CREATE TABLE emperorfavorite (
    UserID INT NOT NULL,
    PosX INT NOT NULL,
    PosY INT NOT NULL,
    CollectName VARCHAR(50) NOT NULL DEFAULT '',
    `Describe` VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (UserID, PosX, PosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Goods effects that stack per group (xsp_UpdateCummulateEffect, xsp_LoadPlayerCumulateEffectInfo).
DROP TABLE IF EXISTS playercumulateeffectinfo;
CREATE TABLE playercumulateeffectinfo (
    UserID INT NOT NULL,
    GroupID INT NOT NULL,
    ExpireTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    UseType INT NOT NULL DEFAULT 0,
    Target VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (UserID, GroupID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Theurgy effects and operation records (TheurgyManager.InitTheurgyEffect / InitTheurgyOptRecord).
DROP TABLE IF EXISTS playertheurgyeffectinfo;
CREATE TABLE playertheurgyeffectinfo (
    UserID INT NOT NULL,
    GroupID INT NOT NULL,
    ExpireTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    UseType INT NOT NULL DEFAULT 0,
    Target VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (UserID, GroupID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS playertheurgyoperate;
CREATE TABLE playertheurgyoperate (
    UserID INT NOT NULL,
    OperateID VARCHAR(100) NOT NULL,
    OperateClass VARCHAR(100) NOT NULL,
    OperateTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    UseCnt INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID, OperateClass, OperateID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Operation records keyed like OperateManager's table (UserID, OperateID): xsp_SavePlayerOperate,
-- xsp_LoadPlayerOperate.
DROP TABLE IF EXISTS playeroperate;
CREATE TABLE playeroperate (
    UserID INT NOT NULL,
    OperateID VARCHAR(100) NOT NULL,
    OperateClass VARCHAR(100) NOT NULL DEFAULT '',
    OperateTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    Data VARCHAR(1024) NOT NULL DEFAULT '',
    PRIMARY KEY (UserID, OperateID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Bag (xsp_LoadPlayerBagGoodsInfo / xsp_LoadPlayerBagEquipInfo; PointFightManager inserts goods with
-- "on duplicate key update", so (UserID, GoodsID) is unique).
DROP TABLE IF EXISTS playerbaggoodsinfo;
CREATE TABLE playerbaggoodsinfo (
    UserID INT NOT NULL,
    GoodsID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    GiftCertificateBuyNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID, GoodsID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS playerbagequipinfo;
CREATE TABLE playerbagequipinfo (
    EquipUniqueID INT NOT NULL,
    UserID INT NOT NULL,
    GoodsID INT NOT NULL DEFAULT 0,
    ForgeLevel INT NOT NULL DEFAULT 0,
    Endure INT NOT NULL DEFAULT 0,
    CurrMaxEndure INT NOT NULL DEFAULT 0,
    GiftCertificateOpen INT NOT NULL DEFAULT 0,
    HoleGem1 INT NOT NULL DEFAULT 0,
    HoleGem2 INT NOT NULL DEFAULT 0,
    HoleGem3 INT NOT NULL DEFAULT 0,
    isTie INT NOT NULL DEFAULT 0,
    PRIMARY KEY (EquipUniqueID),
    KEY ix_playerbagequipinfo_user (UserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Friends / blacklist (FriendTable: select * from useritem ...; type 0 friend, 1 blacklist).
DROP TABLE IF EXISTS useritem;
CREATE TABLE useritem (
    userid INT NOT NULL,
    uid INT NOT NULL,
    type INT NOT NULL DEFAULT 0,
    PRIMARY KEY (userid, uid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Quest progress (select * from questuserdata ...; RowMapping UserQuest).
DROP TABLE IF EXISTS questuserdata;
CREATE TABLE questuserdata (
    userId INT NOT NULL,
    questId INT NOT NULL,
    status INT NOT NULL DEFAULT 0,
    acceptTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    lastFinishTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    finishCount INT NOT NULL DEFAULT 0,
    lastFailTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    failCount INT NOT NULL DEFAULT 0,
    PRIMARY KEY (userId, questId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Cities and their children (keyed by CityID; no UserID column in the children)
-- ---------------------------------------------------------------------------------------------

-- select * from CityInfo order by UserID; xsp_SaveCityInfo; famouscityinfo_unite has the same columns
-- in the same order ("insert into cityinfo select * from famouscityinfo_unite").
DROP TABLE IF EXISTS cityinfo;
CREATE TABLE cityinfo (
    CityID INT NOT NULL,
    UserID INT NOT NULL,
    CityName VARCHAR(50) NOT NULL DEFAULT '',
    PosX INT NOT NULL DEFAULT 0,
    PosY INT NOT NULL DEFAULT 0,
    CityType INT NOT NULL DEFAULT 0,
    IsMainCity INT NOT NULL DEFAULT 0,
    TakeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    BuildTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LastUpdateTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LastSaveCityGuardExpTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    Status INT NOT NULL DEFAULT 1,                        -- xsp_SaveCityInfo p_status
    State INT NOT NULL DEFAULT 0,
    StateChangeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    EnslaveFreeType INT NOT NULL DEFAULT 0,
    EnslaveFreeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    OfficialLevel INT NOT NULL DEFAULT 0,
    OfficialBuildStatus INT NOT NULL DEFAULT 0,
    OfficialBuildStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    OfficialBuildSpendDay INT NOT NULL DEFAULT 0,
    OfficialBuildSpendHour INT NOT NULL DEFAULT 0,
    OfficialBuildSpendMinute INT NOT NULL DEFAULT 0,
    OfficialBuildSpendSecond INT NOT NULL DEFAULT 0,
    RampartLevel INT NOT NULL DEFAULT 0,
    RampartBuildStatus INT NOT NULL DEFAULT 0,
    RampartBuildStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    RampartBuildSpendDay INT NOT NULL DEFAULT 0,
    RampartBuildSpendHour INT NOT NULL DEFAULT 0,
    RampartBuildSpendMinute INT NOT NULL DEFAULT 0,
    RampartBuildSpendSecond INT NOT NULL DEFAULT 0,
    Morale INT NOT NULL DEFAULT 0,
    Complain INT NOT NULL DEFAULT 0,
    TaxRate INT NOT NULL DEFAULT 0,
    Population INT NOT NULL DEFAULT 0,
    Gold INT NOT NULL DEFAULT 0,
    FeteNum INT NOT NULL DEFAULT 0,
    LastRobbedTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    RobbedCountToday INT NOT NULL DEFAULT 0,
    Endurance INT NOT NULL DEFAULT 0,
    EnduranceChangeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (CityID),
    KEY ix_cityinfo_user (UserID),
    KEY ix_cityinfo_pos (PosX, PosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS cityresourceinfo;
CREATE TABLE cityresourceinfo (
    CityID INT NOT NULL,
    NamedID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    WorkOpenRate INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, NamedID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS cityresourcebuildinfo;
CREATE TABLE cityresourcebuildinfo (
    CityID INT NOT NULL,
    Position INT NOT NULL,
    NamedID INT NOT NULL,
    Level INT NOT NULL DEFAULT 0,
    BuildStatus INT NOT NULL DEFAULT 0,
    BuildStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, NamedID, Position)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS citymanagebuildinfo;
CREATE TABLE citymanagebuildinfo (
    CityID INT NOT NULL,
    Position INT NOT NULL,
    NamedID INT NOT NULL,
    Level INT NOT NULL DEFAULT 0,
    OperData VARCHAR(1024) NOT NULL DEFAULT '',
    BuildStatus INT NOT NULL DEFAULT 0,
    BuildStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, NamedID, Position)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Fields a city holds (03_map's mapdata5 view reads PosX, PosY, CityID, TakeTime).
DROP TABLE IF EXISTS cityfieldinfo;
CREATE TABLE cityfieldinfo (
    CityID INT NOT NULL,
    PosX INT NOT NULL,
    PosY INT NOT NULL,
    TakeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    GatherStatus INT NOT NULL DEFAULT 0,
    GatherStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    GatherHoldTime INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, PosX, PosY),
    KEY ix_cityfieldinfo_pos (PosX, PosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Enslaved city (UserID, CityID) and its laird (select * from cityenslaveinfo order by LairdUserID, LairdCityID).
DROP TABLE IF EXISTS cityenslaveinfo;
CREATE TABLE cityenslaveinfo (
    UserID INT NOT NULL,
    CityID INT NOT NULL,
    FeudName VARCHAR(50) NOT NULL DEFAULT '',
    EnslaveTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LastLevyTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LairdUserID INT NOT NULL DEFAULT 0,
    LairdCityID INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID),
    KEY ix_cityenslaveinfo_laird (LairdUserID, LairdCityID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS citysoldierinfo;
CREATE TABLE citysoldierinfo (
    CityID INT NOT NULL,
    SoldierID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    InjuredNum INT NOT NULL DEFAULT 0,
    FleeNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, SoldierID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS citysoldiertraininfo;
CREATE TABLE citysoldiertraininfo (
    RecruitID VARCHAR(64) NOT NULL,
    CityID INT NOT NULL,
    BarracksPos INT NOT NULL DEFAULT 0,
    SoldierID INT NOT NULL DEFAULT 0,
    RecruitNum INT NOT NULL DEFAULT 0,
    RecruitTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    TrainStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    TrainSpendDay INT NOT NULL DEFAULT 0,
    TrainSpendHour INT NOT NULL DEFAULT 0,
    TrainSpendMinute INT NOT NULL DEFAULT 0,
    TrainSpendSecond INT NOT NULL DEFAULT 0,
    Accelerated INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RecruitID),
    KEY ix_citysoldiertraininfo_city (CityID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS citydefenceinfo;
CREATE TABLE citydefenceinfo (
    CityID INT NOT NULL,
    DefenceID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, DefenceID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS citydefencebuildinfo;
CREATE TABLE citydefencebuildinfo (
    BuildID VARCHAR(64) NOT NULL,
    CityID INT NOT NULL,
    DefenceID INT NOT NULL DEFAULT 0,
    BuildNum INT NOT NULL DEFAULT 0,
    LayoutTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    BuildStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    Accelerated INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BuildID),
    KEY ix_citydefencebuildinfo_city (CityID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Generals. Name is the global key (the given SQL updates "where Name = 'x'"); the rank procedures
-- map Level, Force, Brains, Interior, GenGu, ProfessionType, TransformWorkTimes onto int properties.
DROP TABLE IF EXISTS citygeneralinfo;
CREATE TABLE citygeneralinfo (
    CityID INT NOT NULL,
    Name VARCHAR(50) NOT NULL,
    ShowName VARCHAR(50) NOT NULL DEFAULT '',
    State INT NOT NULL DEFAULT 0,                         -- EnumGeneralStatus
    Church INT NOT NULL DEFAULT 0,
    GeneralType INT NOT NULL DEFAULT 0,
    ProfessionType INT NOT NULL DEFAULT 0,
    Icon INT NOT NULL DEFAULT 0,
    Gender INT NOT NULL DEFAULT 0,
    Level INT NOT NULL DEFAULT 0,
    Pay INT NOT NULL DEFAULT 0,
    GenGu INT NOT NULL DEFAULT 0,
    CurrExp BIGINT NOT NULL DEFAULT 0,
    Strength INT NOT NULL DEFAULT 0,
    CurrStrength INT NOT NULL DEFAULT 0,
    LastSaveCurrTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    Energy INT NOT NULL DEFAULT 0,
    CurrEnergy INT NOT NULL DEFAULT 0,
    Devotion INT NOT NULL DEFAULT 0,
    Potential DOUBLE NOT NULL DEFAULT 0,
    InitInterior INT NOT NULL DEFAULT 0,
    InitForce INT NOT NULL DEFAULT 0,
    InitBrains INT NOT NULL DEFAULT 0,
    Interior INT NOT NULL DEFAULT 0,
    `Force` INT NOT NULL DEFAULT 0,
    Brains INT NOT NULL DEFAULT 0,
    LeadSoldierID INT NOT NULL DEFAULT 0,
    LeadSoldierNum INT NOT NULL DEFAULT 0,
    AutoSupplySoldier INT NOT NULL DEFAULT 0,
    LastLevel INT NOT NULL DEFAULT 0,
    UpdAddPotential DOUBLE NOT NULL DEFAULT 0,
    UpdDelExp INT NOT NULL DEFAULT 0,
    LastInterior INT NOT NULL DEFAULT 0,
    LastForce INT NOT NULL DEFAULT 0,
    LastBrains INT NOT NULL DEFAULT 0,
    MetempsychosisState INT NOT NULL DEFAULT 0,
    InitGenGu INT NOT NULL DEFAULT 0,
    FavorName VARCHAR(50) NOT NULL DEFAULT '',
    TransformWorkTimes INT NOT NULL DEFAULT 0,
    ReinforceSoldierID INT NOT NULL DEFAULT 0,
    ReinforceScale INT NOT NULL DEFAULT 0,
    RaptiveTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LevelBeforeTransformWork INT NOT NULL DEFAULT 0,
    PotentialAddByTransformWork INT NOT NULL DEFAULT 0,
    MoneyTransformWork INT NOT NULL DEFAULT 0,
    AddPoint INT NOT NULL DEFAULT 0,
    SkillList VARCHAR(255) NOT NULL DEFAULT '',
    FinalSkill INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Name),
    KEY ix_citygeneralinfo_city (CityID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Equipment worn by a general (select * from citygeneralequipinfo order by GeneralName).
DROP TABLE IF EXISTS citygeneralequipinfo;
CREATE TABLE citygeneralequipinfo (
    EquipUniqueID INT NOT NULL,
    GoodsID INT NOT NULL DEFAULT 0,
    ForgeLevel INT NOT NULL DEFAULT 0,
    Endure INT NOT NULL DEFAULT 0,
    CurrMaxEndure INT NOT NULL DEFAULT 0,
    EquipPos INT NOT NULL DEFAULT 0,
    HoleGem1 INT NOT NULL DEFAULT 0,
    HoleGem2 INT NOT NULL DEFAULT 0,
    HoleGem3 INT NOT NULL DEFAULT 0,
    isTie INT NOT NULL DEFAULT 0,
    GeneralName VARCHAR(50) NOT NULL DEFAULT '',
    GiftCertificateOpen INT NOT NULL DEFAULT 0,
    PRIMARY KEY (EquipUniqueID),
    KEY ix_citygeneralequipinfo_general (GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS citydepotsaverate;
CREATE TABLE citydepotsaverate (
    CityID INT NOT NULL,
    ResourceNamedID INT NOT NULL,
    SaveRate INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, ResourceNamedID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS citydefencetacticsinfo;
CREATE TABLE citydefencetacticsinfo (
    CityID INT NOT NULL,
    DefenceClass INT NOT NULL,
    TacticsType INT NOT NULL DEFAULT 0,
    GoWarOrder INT NOT NULL DEFAULT 0,
    GoWarWithSoldier INT NOT NULL DEFAULT 0,
    General1 VARCHAR(50) NOT NULL DEFAULT '',
    MagicUse1 INT NOT NULL DEFAULT 0,
    General2 VARCHAR(50) NOT NULL DEFAULT '',
    MagicUse2 INT NOT NULL DEFAULT 0,
    General3 VARCHAR(50) NOT NULL DEFAULT '',
    MagicUse3 INT NOT NULL DEFAULT 0,
    General4 VARCHAR(50) NOT NULL DEFAULT '',
    MagicUse4 INT NOT NULL DEFAULT 0,
    General5 VARCHAR(50) NOT NULL DEFAULT '',
    MagicUse5 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CityID, DefenceClass)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Garrison generals of the famous cities, matched to cityinfo by (PosX, PosY): no CityID / UserID here.
DROP TABLE IF EXISTS famouscitygeneralinfo;
CREATE TABLE famouscitygeneralinfo (
    PosX INT NOT NULL,
    PosY INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    LeadSoldierID INT NOT NULL DEFAULT 0,
    LeadSoldierNum INT NOT NULL DEFAULT 0,
    RefreshRate INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PosX, PosY, GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Saved copies of famous cities (EmperorInfo.BackFamousCity restores them). famouscityinfo_unite has
-- exactly the columns of cityinfo, in the same order.
DROP TABLE IF EXISTS famouscityinfo_unite;
CREATE TABLE famouscityinfo_unite LIKE cityinfo;
ALTER TABLE famouscityinfo_unite DROP PRIMARY KEY, ADD PRIMARY KEY (UserID, CityID);

DROP TABLE IF EXISTS famouscityresourceinfo_unite;
CREATE TABLE famouscityresourceinfo_unite (
    UserID INT NOT NULL,
    CityID INT NOT NULL,
    NamedID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    WorkOpenRate INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID, CityID, NamedID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS famouscityresourcebuildinfo_unite;
CREATE TABLE famouscityresourcebuildinfo_unite (
    UserID INT NOT NULL,
    CityID INT NOT NULL,
    Position INT NOT NULL,
    NamedID INT NOT NULL,
    Level INT NOT NULL DEFAULT 0,
    BuildStatus INT NOT NULL DEFAULT 0,
    BuildStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID, CityID, NamedID, Position)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS famouscitymanagebuildinfo_unite;
CREATE TABLE famouscitymanagebuildinfo_unite (
    UserID INT NOT NULL,
    CityID INT NOT NULL,
    Position INT NOT NULL,
    NamedID INT NOT NULL,
    Level INT NOT NULL DEFAULT 0,
    OperData VARCHAR(1024) NOT NULL DEFAULT '',
    BuildStatus INT NOT NULL DEFAULT 0,
    BuildStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    BuildSpendDay INT NOT NULL DEFAULT 0,
    BuildSpendHour INT NOT NULL DEFAULT 0,
    BuildSpendMinute INT NOT NULL DEFAULT 0,
    BuildSpendSecond INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID, CityID, NamedID, Position)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Gengu raising in progress (GeneralGenGuAddManage: insert ... (name, Level, GenGu, Money, AddPotential,
-- RecordTime); int.Parse on the numbers, so they are NOT NULL).
DROP TABLE IF EXISTS generalgenguaddinfo;
CREATE TABLE generalgenguaddinfo (
    name VARCHAR(50) NOT NULL,
    Level INT NOT NULL DEFAULT 0,
    GenGu INT NOT NULL DEFAULT 0,
    Money INT NOT NULL DEFAULT 0,
    AddPotential INT NOT NULL DEFAULT 0,
    RecordTime VARCHAR(32) NOT NULL DEFAULT '',
    PRIMARY KEY (name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Armies (xsp_LoadArmyInfo; the given SQL updates armyinfo by CityID, TargetPosX, TargetPosY)
-- ---------------------------------------------------------------------------------------------

DROP TABLE IF EXISTS armyinfo;
CREATE TABLE armyinfo (
    ArmyID VARCHAR(64) NOT NULL,
    CityID INT NOT NULL DEFAULT 0,
    BasePosX INT NOT NULL DEFAULT 0,
    BasePosY INT NOT NULL DEFAULT 0,
    Task INT NOT NULL DEFAULT 0,
    `Status` INT NOT NULL DEFAULT 0,
    TargetPosX INT NOT NULL DEFAULT 0,
    TargetPosY INT NOT NULL DEFAULT 0,
    TaskStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    EncampmentTimeSpend INT NOT NULL DEFAULT 0,           -- milliseconds
    TaskTimeSpend INT NOT NULL DEFAULT 0,                 -- milliseconds
    Alarmed INT NOT NULL DEFAULT 0,
    ArriveTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    WorkStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    WorkEndTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    FightResult INT NOT NULL DEFAULT 0,
    FrozenCityID INT NOT NULL DEFAULT 0,
    IsInBuZhouMountainManager INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ArmyID),
    KEY ix_armyinfo_target (CityID, TargetPosX, TargetPosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- General is a general's Name, or a soldier type id for Translate armies.
DROP TABLE IF EXISTS armygeneralinfo;
CREATE TABLE armygeneralinfo (
    ArmyID VARCHAR(64) NOT NULL,
    OrderID INT NOT NULL DEFAULT 0,
    General VARCHAR(50) NOT NULL,
    MagicUse INT NOT NULL DEFAULT 0,
    Num INT NOT NULL DEFAULT 0,
    LossNum INT NOT NULL DEFAULT 0,
    InjuredRate INT NOT NULL DEFAULT 0,
    InjuredNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ArmyID, General),
    KEY ix_armygeneralinfo_general (General)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS armytakeresource;
CREATE TABLE armytakeresource (
    ArmyID VARCHAR(64) NOT NULL,
    ResourceID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ArmyID, ResourceID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Guilds (xsp_LoadAllGuild, xsp_LoadGuild; the given SQL in DbAccess)
-- ---------------------------------------------------------------------------------------------

-- Guild = GuildLite (id .. elohimLev) + brief, bulletin.
DROP TABLE IF EXISTS guild;
CREATE TABLE guild (
    id INT NOT NULL AUTO_INCREMENT,
    name VARCHAR(50) COLLATE utf8mb4_bin NOT NULL,       -- compared as GuildTable.Create does: case-sensitive
    chairman INT NOT NULL DEFAULT 0,
    creator INT NOT NULL DEFAULT 0,
    guilderQQ VARCHAR(50) NOT NULL DEFAULT '',
    `rank` INT NOT NULL DEFAULT 0,
    exp INT NOT NULL DEFAULT 0,                           -- the guild level (GuildLite.Level)
    faction INT NOT NULL DEFAULT 0,
    elohimID INT NOT NULL DEFAULT 0,
    elohimFriendValue BIGINT NOT NULL DEFAULT 0,
    elohimLev INT NOT NULL DEFAULT 0,
    brief VARCHAR(1024) NOT NULL DEFAULT '',
    bulletin VARCHAR(2048) NOT NULL DEFAULT '',
    createTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id),
    UNIQUE KEY uk_guild_name (name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A user belongs to one guild at most. level: GuildLevel (0 chairman .. 4 member).
DROP TABLE IF EXISTS guildmember;
CREATE TABLE guildmember (
    guildId INT NOT NULL,
    userId INT NOT NULL,
    level INT NOT NULL DEFAULT 4,
    joinTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (userId),
    KEY ix_guildmember_guild (guildId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Applications to join (AuditItem) and invitations (InviteItem).
DROP TABLE IF EXISTS guildaudit;
CREATE TABLE guildaudit (
    guildId INT NOT NULL,
    userId INT NOT NULL,
    createTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (guildId, userId),
    KEY ix_guildaudit_user (userId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildinvite;
CREATE TABLE guildinvite (
    guildId INT NOT NULL,
    userId INT NOT NULL,
    inviteId INT NOT NULL DEFAULT 0,                      -- the inviting member
    inviteTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (guildId, userId),
    KEY ix_guildinvite_user (userId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Guild log (GuildLog: name = the log text, logTime) and HR log (guildlog2: GuildHRLog id, log, logTime).
DROP TABLE IF EXISTS guildlog;
CREATE TABLE guildlog (
    id INT NOT NULL AUTO_INCREMENT,
    guildId INT NOT NULL,
    name VARCHAR(1024) NOT NULL DEFAULT '',
    logTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id),
    KEY ix_guildlog_guild (guildId, logTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildlog2;
CREATE TABLE guildlog2 (
    id INT NOT NULL AUTO_INCREMENT,
    guildid INT NOT NULL,
    log VARCHAR(1024) NOT NULL DEFAULT '',
    logTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id),
    KEY ix_guildlog2_guild (guildid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- type: GuildDiplomatismType (0 friend, 1 neutral, 2 enemy).
DROP TABLE IF EXISTS guilddiplomatism;
CREATE TABLE guilddiplomatism (
    guildId INT NOT NULL,
    relationId INT NOT NULL,
    type INT NOT NULL DEFAULT 0,
    PRIMARY KEY (guildId, relationId),
    KEY ix_guilddiplomatism_relation (relationId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildreport;
CREATE TABLE guildreport (
    id INT NOT NULL AUTO_INCREMENT,
    guildid INT NOT NULL,
    category VARCHAR(50) NOT NULL DEFAULT '',
    title VARCHAR(255) NOT NULL DEFAULT '',
    start VARCHAR(100) NOT NULL DEFAULT '',
    startPos VARCHAR(50) NOT NULL DEFAULT '',
    occur VARCHAR(100) NOT NULL DEFAULT '',
    occurPos VARCHAR(50) NOT NULL DEFAULT '',
    content MEDIUMTEXT NULL,
    blobContent MEDIUMBLOB NULL,
    createTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    startUser VARCHAR(50) NOT NULL DEFAULT '',
    occurUser VARCHAR(50) NOT NULL DEFAULT '',
    opponentGuild VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (id),
    KEY ix_guildreport_guild (guildid, createTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildasset;
CREATE TABLE guildasset (
    guildid INT NOT NULL,
    gold BIGINT NOT NULL DEFAULT 0,
    money INT NOT NULL DEFAULT 0,
    profittime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (guildid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildcontributor;
CREATE TABLE guildcontributor (
    guildid INT NOT NULL,
    userid INT NOT NULL,
    cost BIGINT NOT NULL DEFAULT 0,
    gold BIGINT NOT NULL DEFAULT 0,
    money INT NOT NULL DEFAULT 0,
    PRIMARY KEY (guildid, userid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildcontributorhistory;
CREATE TABLE guildcontributorhistory (
    id INT NOT NULL AUTO_INCREMENT,
    guildid INT NOT NULL,
    userid INT NOT NULL,
    category VARCHAR(100) NOT NULL DEFAULT '',
    cost BIGINT NOT NULL DEFAULT 0,
    create_ts DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id),
    KEY ix_guildcontributorhistory_guild (guildid, userid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- type: GuildManifestType (0 Incoming, 1 Payout).
DROP TABLE IF EXISTS guildmanifest;
CREATE TABLE guildmanifest (
    id INT NOT NULL AUTO_INCREMENT,
    guildid INT NOT NULL,
    userid INT NOT NULL,
    type INT NOT NULL DEFAULT 0,
    category VARCHAR(100) NOT NULL DEFAULT '',
    unit INT NOT NULL DEFAULT 0,
    amount BIGINT NOT NULL DEFAULT 0,
    create_ts DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id),
    KEY ix_guildmanifest_guild (guildid, type)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Exactly these five columns in this order: "insert into guildskill values(guildid,skillid,price,status,'finishtime')".
DROP TABLE IF EXISTS guildskill;
CREATE TABLE guildskill (
    guildid INT NOT NULL,
    skillid INT NOT NULL,
    price BIGINT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,                        -- SkillStatus: 0 Prepare, 1 Research, 2 Finish
    finishtime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (guildid, skillid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Exactly these five columns in this order: "insert into guildmemberskill values(guildid, memberid,
-- skillid, finish, status) on duplicate key update ...".
DROP TABLE IF EXISTS guildmemberskill;
CREATE TABLE guildmemberskill (
    guildid INT NOT NULL,
    memberid INT NOT NULL,
    skillid INT NOT NULL,
    finish DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    status INT NOT NULL DEFAULT 0,
    UNIQUE KEY uk_guildmemberskill (guildid, memberid, skillid),
    KEY ix_guildmemberskill_member (memberid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildgoodsbag;
CREATE TABLE guildgoodsbag (
    GuildID INT NOT NULL,
    GoodsID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuildID, GoodsID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- DbAccess.ContentionGuildAddLog: insert into contentionactivityguild(UserId,GuildId,GuildName,CreateTime).
DROP TABLE IF EXISTS contentionactivityguild;
CREATE TABLE contentionactivityguild (
    id INT NOT NULL AUTO_INCREMENT,
    UserId INT NOT NULL DEFAULT 0,
    GuildId INT NOT NULL DEFAULT 0,
    GuildName VARCHAR(50) NOT NULL DEFAULT '',
    CreateTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Strong points and the point fight (DbAccess.LoadStrongPoint / LoadGuildPoint / LoadPointFightTime /
-- LoadPointFightInfo read these with select *; the given SQL writes them)
-- ---------------------------------------------------------------------------------------------

DROP TABLE IF EXISTS strongpointinfo;
CREATE TABLE strongpointinfo (
    PointID INT NOT NULL,
    PosX INT NOT NULL DEFAULT 0,
    PosY INT NOT NULL DEFAULT 0,
    PointName VARCHAR(50) NOT NULL DEFAULT '',
    PointIcon INT NOT NULL DEFAULT 0,
    PointDescribe VARCHAR(1024) NOT NULL DEFAULT '',
    RampartLevel INT NOT NULL DEFAULT 0,
    SignalFireLevel INT NOT NULL DEFAULT 0,
    PointItemID INT NOT NULL DEFAULT 0,
    GeneralMinLevel INT NOT NULL DEFAULT 0,
    GeneralMaxLevel INT NOT NULL DEFAULT 0,
    GeneralLeadPopulation INT NOT NULL DEFAULT 0,
    GeneralMinNum INT NOT NULL DEFAULT 0,
    GeneralMaxNum INT NOT NULL DEFAULT 0,
    OwnerGuildID INT NOT NULL DEFAULT 0,
    TakeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LastFightTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    RewardGetTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    OwnerChangeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    MaxOwnWeeks INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PointID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointgeneralinfo;
CREATE TABLE strongpointgeneralinfo (
    PointID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    LeadSoldierID INT NOT NULL DEFAULT 0,
    LeadSoldierNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PointID, GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointguildcfginfo;
CREATE TABLE strongpointguildcfginfo (
    GuildLevel INT NOT NULL,
    ItemTakeNum INT NOT NULL DEFAULT 0,
    SoldierTakeNum INT NOT NULL DEFAULT 0,
    AssitNum INT NOT NULL DEFAULT 0,
    RewardGold INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuildLevel)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointrewardcfginfo;
CREATE TABLE strongpointrewardcfginfo (
    RewardClass INT NOT NULL,
    OrderID INT NOT NULL,
    RewardType INT NOT NULL DEFAULT 0,
    Num INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RewardClass, OrderID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointguildaddcfginfo;
CREATE TABLE strongpointguildaddcfginfo (
    PointNum INT NOT NULL,
    ExpAdd INT NOT NULL DEFAULT 0,
    FallAdd INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PointNum)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointbounsgoodsinfo;
CREATE TABLE strongpointbounsgoodsinfo (
    GoodsID INT NOT NULL,
    GroupType INT NOT NULL DEFAULT 0,
    Bouns INT NOT NULL DEFAULT 0,
    IsAvailable INT NOT NULL DEFAULT 0,
    AvailableTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    AvailableNum INT NOT NULL DEFAULT 0,
    WeekLimitNum INT NOT NULL DEFAULT 0,
    DayLimitNum INT NOT NULL DEFAULT 0,
    OwnerPointNum INT NOT NULL DEFAULT 0,
    OwnerAreaNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GoodsID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointopenareacfg;
CREATE TABLE strongpointopenareacfg (
    Area VARCHAR(32) NOT NULL,
    AreaOpenWeeks INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Area)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointopencfg;
CREATE TABLE strongpointopencfg (
    PointID INT NOT NULL,
    OwnOpenWeeks INT NOT NULL DEFAULT 0,
    DependPointID INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PointID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS strongpointareageneralcfg;
CREATE TABLE strongpointareageneralcfg (
    Area VARCHAR(32) NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    OpenRate INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Area, GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- One row: PointFightManager rewrites it with "delete ...; insert ... select".
DROP TABLE IF EXISTS strongpointfighttime;
CREATE TABLE strongpointfighttime (
    LastStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    LastEndTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    NextStartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    NextEndTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00'
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Fight reports of the point fight rounds (xspz_SavePointFightReportRecord; Reprot is cast to byte[]).
DROP TABLE IF EXISTS pointfightinforecord;
CREATE TABLE pointfightinforecord (
    PointID INT NOT NULL,
    RoundNum INT NOT NULL,
    RoundID INT NOT NULL,
    SRoundID INT NOT NULL,
    Type INT NOT NULL DEFAULT 0,
    LeftMainGuild VARCHAR(50) NOT NULL DEFAULT '',
    LeftGuildName VARCHAR(50) NOT NULL DEFAULT '',
    LeftIsWin INT NOT NULL DEFAULT 0,
    RightMainGuild VARCHAR(50) NOT NULL DEFAULT '',
    RightGuildName VARCHAR(50) NOT NULL DEFAULT '',
    Reprot MEDIUMBLOB NOT NULL,
    ReprotStr MEDIUMTEXT NOT NULL,
    RecordTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    KEY ix_pointfightinforecord (PointID, RoundNum, RoundID, SRoundID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS pointfighthistoryinfo;
CREATE TABLE pointfighthistoryinfo (
    PointID INT NOT NULL,
    GuildID INT NOT NULL,
    PartInMode INT NOT NULL DEFAULT 0,
    PointFightTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    IsWinner INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PointID, GuildID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS pointfightawardinfo;
CREATE TABLE pointfightawardinfo (
    PointID INT NOT NULL,
    GuildID INT NOT NULL,
    PartInMode INT NOT NULL DEFAULT 0,
    PointFightTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    UserID INT NOT NULL,
    Bouns INT NOT NULL DEFAULT 0,
    `Rank` INT NOT NULL DEFAULT 0,
    Received INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PointID, GuildID, UserID, PartInMode, PointFightTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildpointvoteinfo;
CREATE TABLE guildpointvoteinfo (
    GuildID INT NOT NULL,
    PointID INT NOT NULL,
    UserID INT NOT NULL,
    VoteTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (GuildID, UserID),
    KEY ix_guildpointvoteinfo_point (GuildID, PointID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildsoldier;
CREATE TABLE guildsoldier (
    GuildID INT NOT NULL,
    SoldierID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuildID, SoldierID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildpointpartin;
CREATE TABLE guildpointpartin (
    GuildID INT NOT NULL,
    PointID INT NOT NULL,
    PartInMode INT NOT NULL DEFAULT 0,
    AssitTargetGuildID INT NOT NULL DEFAULT 0,
    SetTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (GuildID, PointID, PartInMode)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildassitset;
CREATE TABLE guildassitset (
    GuildID INT NOT NULL,
    PointID INT NOT NULL,
    AssitGuildID INT NOT NULL,
    Relation INT NOT NULL DEFAULT 0,
    SetTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (GuildID, PointID, AssitGuildID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildgeneral;
CREATE TABLE guildgeneral (
    GuildID INT NOT NULL,
    UserID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    ForPointID INT NOT NULL DEFAULT 0,
    OrderID INT NOT NULL DEFAULT 0,
    MagicUse INT NOT NULL DEFAULT 0,
    LeadSoldierID INT NOT NULL DEFAULT 0,
    LeadSoldierNum INT NOT NULL DEFAULT 0,
    OfferTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (GuildID, UserID, GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guildgoodstake;
CREATE TABLE guildgoodstake (
    GuildID INT NOT NULL,
    PointID INT NOT NULL,
    GoodsID INT NOT NULL,
    Num INT NOT NULL DEFAULT 0,
    KEY ix_guildgoodstake (GuildID, PointID, GoodsID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS guilduserbouns;
CREATE TABLE guilduserbouns (
    GuildID INT NOT NULL,
    UserID INT NOT NULL,
    Bouns INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuildID, UserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- BounsType 0 soldier, 1 fight, 2 goods; accumulated per fight time ("on duplicate key update
-- BounsNum=ifnull(BounsNum,0)+n").
DROP TABLE IF EXISTS guildofferbouns;
CREATE TABLE guildofferbouns (
    GuildID INT NOT NULL,
    UserID INT NOT NULL,
    BounsType INT NOT NULL,
    BounsNum INT NOT NULL DEFAULT 0,
    PointID INT NOT NULL DEFAULT 0,
    BounsTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (GuildID, UserID, BounsType, PointID, BounsTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- World objects: elflands, adventure fields, Buzhou mountain
-- ---------------------------------------------------------------------------------------------

DROP TABLE IF EXISTS elflandinfo;
CREATE TABLE elflandinfo (
    ElflandID INT NOT NULL,
    PosX INT NOT NULL DEFAULT 0,
    PosY INT NOT NULL DEFAULT 0,
    ElflandName VARCHAR(50) NOT NULL DEFAULT '',
    ElflandType VARCHAR(50) NOT NULL DEFAULT '',
    ElflandLevel INT NOT NULL DEFAULT 0,
    FloorNum INT NOT NULL DEFAULT 0,
    ElflandDescribe VARCHAR(1024) NOT NULL DEFAULT '',
    PRIMARY KEY (ElflandID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS elflandfloorinfo;
CREATE TABLE elflandfloorinfo (
    ElflandID INT NOT NULL,
    FloorID INT NOT NULL,
    FloorName VARCHAR(50) NOT NULL DEFAULT '',
    FloorDescribe VARCHAR(1024) NOT NULL DEFAULT '',
    IsFight INT NOT NULL DEFAULT 0,
    GeneralMinLevel INT NOT NULL DEFAULT 0,
    GeneralMaxLevel INT NOT NULL DEFAULT 0,
    GeneralLeadPopulation INT NOT NULL DEFAULT 0,
    GeneralMinNum INT NOT NULL DEFAULT 0,
    GeneralMaxNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ElflandID, FloorID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS elflandgeneralinfo;
CREATE TABLE elflandgeneralinfo (
    ElflandID INT NOT NULL,
    FloorID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    LeadSoldierID INT NOT NULL DEFAULT 0,
    LeadSoldierNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ElflandID, FloorID, GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LastRefreshTime and LeftSoldierNum are state (AdvFieldManager updates them with the given SQL).
DROP TABLE IF EXISTS advfieldinfo;
CREATE TABLE advfieldinfo (
    AdvFieldID INT NOT NULL,
    PosX INT NOT NULL DEFAULT 0,
    PosY INT NOT NULL DEFAULT 0,
    AdvFieldName VARCHAR(50) NOT NULL DEFAULT '',
    AdvFieldIcon INT NOT NULL DEFAULT 0,
    AdvFieldDescribe VARCHAR(1024) NOT NULL DEFAULT '',
    Area VARCHAR(32) NOT NULL DEFAULT '',
    Geography VARCHAR(64) NOT NULL DEFAULT '',
    FallCfgClass INT NOT NULL DEFAULT 0,
    ExpAdd INT NOT NULL DEFAULT 0,
    SignalFireLevel INT NOT NULL DEFAULT 0,
    AttSoldierMinRate INT NOT NULL DEFAULT 0,
    LastRefreshTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (AdvFieldID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS advfieldgeneralinfo;
CREATE TABLE advfieldgeneralinfo (
    AdvFieldID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    LeadSoldierID INT NOT NULL DEFAULT 0,
    LeadSoldierNum INT NOT NULL DEFAULT 0,
    LeftSoldierNum INT NOT NULL DEFAULT -1,
    EquipID1 INT NOT NULL DEFAULT 0,
    ForgeLevel1 INT NOT NULL DEFAULT 0,
    EquipID2 INT NOT NULL DEFAULT 0,
    ForgeLevel2 INT NOT NULL DEFAULT 0,
    EquipID3 INT NOT NULL DEFAULT 0,
    ForgeLevel3 INT NOT NULL DEFAULT 0,
    EquipID4 INT NOT NULL DEFAULT 0,
    ForgeLevel4 INT NOT NULL DEFAULT 0,
    EquipID5 INT NOT NULL DEFAULT 0,
    ForgeLevel5 INT NOT NULL DEFAULT 0,
    Magic1 INT NOT NULL DEFAULT 0,
    Magic2 INT NOT NULL DEFAULT 0,
    Magic3 INT NOT NULL DEFAULT 0,
    Magic4 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (AdvFieldID, GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS buzhoumountaininfo;
CREATE TABLE buzhoumountaininfo (
    MountainID INT NOT NULL,
    FloorCnt INT NOT NULL DEFAULT 0,
    FloorID INT NOT NULL DEFAULT 0,
    `Describe` VARCHAR(1024) NOT NULL DEFAULT '',
    AddDaoFa INT NOT NULL DEFAULT 0,
    AddMouLiu INT NOT NULL DEFAULT 0,
    Addyongwu INT NOT NULL DEFAULT 0,
    AddInterior INT NOT NULL DEFAULT 0,
    AddCurrStrength INT NOT NULL DEFAULT 0,
    fbTrumpId_1 INT NOT NULL DEFAULT 0,
    fbTrumpId_2 INT NOT NULL DEFAULT 0,
    fbTrumpId_3 INT NOT NULL DEFAULT 0,
    fbTrumpId_4 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MountainID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS buzhoumountainfloorinfo;
CREATE TABLE buzhoumountainfloorinfo (
    MountainID INT NOT NULL,
    FloorID INT NOT NULL,
    FloorName VARCHAR(50) NOT NULL DEFAULT '',
    FloorDescribe VARCHAR(1024) NOT NULL DEFAULT '',
    IsFight INT NOT NULL DEFAULT 0,
    GeneralMinLevel INT NOT NULL DEFAULT 0,
    GeneralMaxLevel INT NOT NULL DEFAULT 0,
    GeneralLeadPopulation INT NOT NULL DEFAULT 0,
    GeneralMinNum INT NOT NULL DEFAULT 0,
    GeneralMaxNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MountainID, FloorID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS buzhoumountaingeneralinfo;
CREATE TABLE buzhoumountaingeneralinfo (
    MountainID INT NOT NULL,
    FloorID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    LeadSoldierID INT NOT NULL DEFAULT 0,
    LeadSoldierNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MountainID, FloorID, GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Mail, reports
-- ---------------------------------------------------------------------------------------------

-- Letter / PartialLetter. status: EnumLetterStatus; type: EnumLetterType (2 System); sysId: the
-- systemmail row a system letter came from.
DROP TABLE IF EXISTS mail;
CREATE TABLE mail (
    id INT NOT NULL AUTO_INCREMENT,
    senderId INT NOT NULL DEFAULT 0,
    receiverId INT NOT NULL DEFAULT 0,
    sender VARCHAR(50) NOT NULL DEFAULT '',
    receiver VARCHAR(50) NOT NULL DEFAULT '',
    title VARCHAR(255) NOT NULL DEFAULT '',
    content TEXT NOT NULL,
    status INT NOT NULL DEFAULT 0,
    type INT NOT NULL DEFAULT 0,
    fee INT NOT NULL DEFAULT 0,
    sysId INT NOT NULL DEFAULT 0,
    create_ts DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id),
    KEY ix_mail_receiver (receiverId, create_ts)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- id = the mail id.
DROP TABLE IF EXISTS mailattachments;
CREATE TABLE mailattachments (
    id INT NOT NULL,
    itemId INT NOT NULL,
    itemCount INT NOT NULL DEFAULT 0,
    KEY ix_mailattachments_mail (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The sender's copy (same id as the mail row).
DROP TABLE IF EXISTS mailsenderbox;
CREATE TABLE mailsenderbox (
    id INT NOT NULL,
    senderId INT NOT NULL DEFAULT 0,
    receiverId INT NOT NULL DEFAULT 0,
    sender VARCHAR(50) NOT NULL DEFAULT '',
    receiver VARCHAR(50) NOT NULL DEFAULT '',
    title VARCHAR(255) NOT NULL DEFAULT '',
    content TEXT NOT NULL,
    create_ts DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id),
    KEY ix_mailsenderbox_sender (senderId, create_ts)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Letters from the staff, delivered to every player between StartTime and EndTime (SystemLetter).
DROP TABLE IF EXISTS systemmail;
CREATE TABLE systemmail (
    ID INT NOT NULL AUTO_INCREMENT,
    Receiver VARCHAR(50) NOT NULL DEFAULT '',
    Title VARCHAR(255) NOT NULL DEFAULT '',
    Contents TEXT NOT NULL,
    StartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    EndTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    SendTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    GMName VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Report (RowMapping: reportId .. readTime; content / blobContent are read by plain SQL).
DROP TABLE IF EXISTS report;
CREATE TABLE report (
    reportId INT NOT NULL AUTO_INCREMENT,
    userId INT NOT NULL,
    category VARCHAR(50) NOT NULL DEFAULT '',
    title VARCHAR(255) NOT NULL DEFAULT '',
    start VARCHAR(100) NOT NULL DEFAULT '',
    startPos VARCHAR(50) NOT NULL DEFAULT '',
    occur VARCHAR(100) NOT NULL DEFAULT '',
    occurPos VARCHAR(50) NOT NULL DEFAULT '',
    content MEDIUMTEXT NULL,
    blobContent MEDIUMBLOB NULL,
    createTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    readTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (reportId),
    KEY ix_report_user (userId, createTime),
    KEY ix_report_time (createTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Trade: resource deals (DealItem), the item exchange (bourse)
-- ---------------------------------------------------------------------------------------------

DROP TABLE IF EXISTS deal;
CREATE TABLE deal (
    dealID INT NOT NULL AUTO_INCREMENT,
    userID INT NOT NULL DEFAULT 0,
    cityID INT NOT NULL DEFAULT 0,
    resource INT NOT NULL DEFAULT 0,
    amount INT NOT NULL DEFAULT 0,
    price INT NOT NULL DEFAULT 0,
    dealTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    maxDealSeconds INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,
    guildDeal INT NOT NULL DEFAULT 0,
    type INT NOT NULL DEFAULT 0,
    relativeID INT NOT NULL DEFAULT 0,
    PRIMARY KEY (dealID),
    KEY ix_deal_user (userID, cityID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS deallog;
CREATE TABLE deallog (
    id INT NOT NULL AUTO_INCREMENT,
    buyid INT NOT NULL DEFAULT 0,
    buycity INT NOT NULL DEFAULT 0,
    sellid INT NOT NULL DEFAULT 0,
    sellcity INT NOT NULL DEFAULT 0,
    resource INT NOT NULL DEFAULT 0,
    amount INT NOT NULL DEFAULT 0,
    fee INT NOT NULL DEFAULT 0,
    logTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Merchandise on sale (BourseManager: Type is EnumPtBourseType; a general on sale stays in
-- citygeneralinfo under GeneralName). ShowTime is parsed back with DateTime.Parse.
DROP TABLE IF EXISTS boursemerchandise;
CREATE TABLE boursemerchandise (
    BourseID INT NOT NULL,
    Type INT NOT NULL DEFAULT 0,
    GoodsID INT NOT NULL DEFAULT 0,
    GeneralName VARCHAR(50) NOT NULL DEFAULT '',
    Name VARCHAR(50) NOT NULL DEFAULT '',
    Bargainor INT NOT NULL DEFAULT 0,
    GuildBuy INT NOT NULL DEFAULT 0,
    Num INT NOT NULL DEFAULT 0,
    Money INT NOT NULL DEFAULT 0,
    Tax INT NOT NULL DEFAULT 0,
    ShowTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    WaitTime INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BourseID),
    KEY ix_boursemerchandise_bargainor (Bargainor)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS bourseequip;
CREATE TABLE bourseequip (
    BourseID INT NOT NULL,
    EquipUniqueID INT NOT NULL DEFAULT 0,
    GoodsID INT NOT NULL DEFAULT 0,
    ForgeLevel INT NOT NULL DEFAULT 0,
    Endure INT NOT NULL DEFAULT 0,
    CurrMaxEndure INT NOT NULL DEFAULT 0,
    GiftCertificateOpen INT NOT NULL DEFAULT 0,
    HoleGem1 INT NOT NULL DEFAULT 0,
    HoleGem2 INT NOT NULL DEFAULT 0,
    HoleGem3 INT NOT NULL DEFAULT 0,
    isTie INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BourseID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS boursegoods;
CREATE TABLE boursegoods (
    BourseID INT NOT NULL,
    GoodsID INT NOT NULL DEFAULT 0,
    Num INT NOT NULL DEFAULT 0,
    GiftCertificateBuyNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BourseID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- PVP tower (xspz_LoadPVPInfo tables 0-4)
-- ---------------------------------------------------------------------------------------------

-- Generals in the tower (FengShenTowerManager; "delete from pvpgeneralinfo where name='x'").
DROP TABLE IF EXISTS pvpgeneralinfo;
CREATE TABLE pvpgeneralinfo (
    name VARCHAR(50) NOT NULL,
    credit BIGINT NOT NULL DEFAULT 0,
    fighttimes INT NOT NULL DEFAULT 0,
    wintimes INT NOT NULL DEFAULT 0,
    SkillList VARCHAR(255) NOT NULL DEFAULT '',           -- "id;id;..."
    HoldEffectID INT NOT NULL DEFAULT 0,
    HoldEffectEndTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Equipment worn by tower generals (PVPEquipManager).
DROP TABLE IF EXISTS pvpgeneralequipinfo;
CREATE TABLE pvpgeneralequipinfo (
    EquipUniqueID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL,
    EquipPos INT NOT NULL DEFAULT 0,
    GoodsID INT NOT NULL DEFAULT 0,
    ForgeLevel INT NOT NULL DEFAULT 0,
    Endure INT NOT NULL DEFAULT 0,
    CurrMaxEndure INT NOT NULL DEFAULT 0,
    GiftCertificateOpen INT NOT NULL DEFAULT 0,
    HoleGem1 INT NOT NULL DEFAULT 0,
    HoleGem2 INT NOT NULL DEFAULT 0,
    HoleGem3 INT NOT NULL DEFAULT 0,
    isTie INT NOT NULL DEFAULT 0,
    PRIMARY KEY (EquipUniqueID),
    KEY ix_pvpgeneralequipinfo_general (GeneralName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Goods sold for PVP credit (TowerShopManager).
DROP TABLE IF EXISTS pvptowershop;
CREATE TABLE pvptowershop (
    GoodsID INT NOT NULL,
    Credit INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GoodsID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- PVP skills (PVPSkillManager; int.Parse on the numbers).
DROP TABLE IF EXISTS pvpskill;
CREATE TABLE pvpskill (
    id INT NOT NULL,
    kind INT NOT NULL DEFAULT 0,
    name VARCHAR(50) NOT NULL DEFAULT '',
    des VARCHAR(1024) NOT NULL DEFAULT '',
    mana INT NOT NULL DEFAULT 0,
    ispercent1 INT NOT NULL DEFAULT 0,
    effectobject1 INT NOT NULL DEFAULT 0,
    fromself1 INT NOT NULL DEFAULT 0,
    effectfromobject1 INT NOT NULL DEFAULT 0,
    effectbasenum1 INT NOT NULL DEFAULT 0,
    effectnum1 INT NOT NULL DEFAULT 0,
    ispercent2 INT NOT NULL DEFAULT 0,
    effectobject2 INT NOT NULL DEFAULT 0,
    fromself2 INT NOT NULL DEFAULT 0,
    effectfromobject2 INT NOT NULL DEFAULT 0,
    effectbasenum2 INT NOT NULL DEFAULT 0,
    effectnum2 INT NOT NULL DEFAULT 0,
    probability VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A general's own skill by its ShowName (PVPProperSkillManager).
DROP TABLE IF EXISTS pvpproperskill;
CREATE TABLE pvpproperskill (
    ShowName VARCHAR(50) NOT NULL,
    SkillID INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ShowName, SkillID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Bulletins
-- ---------------------------------------------------------------------------------------------

-- Scheduled bulletins (BulletinManager; xsp_SaveBulletinInfo passes the BulletinID).
DROP TABLE IF EXISTS bulletininfo;
CREATE TABLE bulletininfo (
    BulletinID INT NOT NULL,
    IssueTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    IssueGm VARCHAR(50) NOT NULL DEFAULT '',
    Context VARCHAR(1024) NOT NULL DEFAULT '',
    StartTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    EndTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    SendInterval INT NOT NULL DEFAULT 0,                  -- seconds between two sends
    PRIMARY KEY (BulletinID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Statistics (StatDataAccess; same database)
-- ---------------------------------------------------------------------------------------------

DROP TABLE IF EXISTS loginlog;
CREATE TABLE loginlog (
    id INT NOT NULL AUTO_INCREMENT,
    amount INT NOT NULL DEFAULT 0,
    logtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    flag VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS newcharlog;
CREATE TABLE newcharlog LIKE loginlog;

DROP TABLE IF EXISTS totalcharlog;
CREATE TABLE totalcharlog LIKE loginlog;

DROP TABLE IF EXISTS battlelog;
CREATE TABLE battlelog (
    userid INT NOT NULL,
    lootfields_win INT NOT NULL DEFAULT 0,
    lootfields_draw INT NOT NULL DEFAULT 0,
    lootfields_lose INT NOT NULL DEFAULT 0,
    lootcities_win INT NOT NULL DEFAULT 0,
    lootcities_draw INT NOT NULL DEFAULT 0,
    lootcities_lose INT NOT NULL DEFAULT 0,
    conquerfields_win INT NOT NULL DEFAULT 0,
    conquerfields_draw INT NOT NULL DEFAULT 0,
    conquerfields_lose INT NOT NULL DEFAULT 0,
    conquercities_win INT NOT NULL DEFAULT 0,
    conquercities_draw INT NOT NULL DEFAULT 0,
    conquercities_lose INT NOT NULL DEFAULT 0,
    PRIMARY KEY (userid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS fightrecord;
CREATE TABLE fightrecord (
    id INT NOT NULL AUTO_INCREMENT,
    UserID INT NOT NULL DEFAULT 0,
    FightType INT NOT NULL DEFAULT 0,
    Level INT NOT NULL DEFAULT 0,
    BeKillNum INT NOT NULL DEFAULT 0,
    Result INT NOT NULL DEFAULT 0,
    GoodsList VARCHAR(1024) NOT NULL DEFAULT '',
    RecordTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    KillNum INT NOT NULL DEFAULT 0,
    PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS operationlog;
CREATE TABLE operationlog (
    id INT NOT NULL AUTO_INCREMENT,
    OperationType INT NOT NULL DEFAULT 0,                 -- EnumFunction
    OperationTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    OperationName VARCHAR(100) NOT NULL DEFAULT '',
    userid INT NOT NULL DEFAULT 0,
    PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Seed: only the world objects the map (db/03_map.sql) places: elfland 1 on its main tile (10,31)
-- and strong point 1 on its main tile (30,11), without owners. No players, guilds or armies.
-- ---------------------------------------------------------------------------------------------

INSERT INTO elflandinfo (ElflandID, PosX, PosY, ElflandName, ElflandType, ElflandLevel, FloorNum, ElflandDescribe)
VALUES (1, 10, 31, 'Elfland 1', 'Cave', 1, 1, '');
INSERT INTO elflandfloorinfo (ElflandID, FloorID, FloorName, FloorDescribe, IsFight, GeneralMinLevel,
    GeneralMaxLevel, GeneralLeadPopulation, GeneralMinNum, GeneralMaxNum)
VALUES (1, 1, 'Floor 1', '', 0, 1, 1, 0, 0, 0);

INSERT INTO strongpointinfo (PointID, PosX, PosY, PointName, PointIcon, PointDescribe, RampartLevel, SignalFireLevel,
    PointItemID, GeneralMinLevel, GeneralMaxLevel, GeneralLeadPopulation, GeneralMinNum, GeneralMaxNum)
VALUES (1, 30, 11, 'Strong Point 1', 0, '', 1, 1, 0, 1, 10, 100, 1, 5);

-- =============================================================================================
-- Procedures
-- =============================================================================================

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Start-up loads of the world objects, armies, guilds, trade, PVP, quests, bulletins
-- ---------------------------------------------------------------------------------------------

-- DbAccess.LoadElfland -> ElflandManager.Init: T0 elflands, T1 floors, T2 floor generals.
DROP PROCEDURE IF EXISTS xsp_LoadElflandInfo $$
CREATE PROCEDURE xsp_LoadElflandInfo()
BEGIN
    SELECT ElflandID, PosX, PosY, ElflandName, ElflandType, ElflandLevel, FloorNum, ElflandDescribe
    FROM elflandinfo ORDER BY ElflandID;
    SELECT ElflandID, FloorID, FloorName, FloorDescribe, IsFight, GeneralMinLevel, GeneralMaxLevel,
           GeneralLeadPopulation, GeneralMinNum, GeneralMaxNum
    FROM elflandfloorinfo ORDER BY ElflandID, FloorID;
    SELECT ElflandID, FloorID, GeneralName, LeadSoldierID, LeadSoldierNum
    FROM elflandgeneralinfo ORDER BY ElflandID, FloorID, GeneralName;
END $$

-- DbAccess.LoadAdvField -> AdvFieldManager.Init: T0 fields, T1 their generals.
DROP PROCEDURE IF EXISTS xsp_LoadAdvFieldInfo $$
CREATE PROCEDURE xsp_LoadAdvFieldInfo()
BEGIN
    SELECT AdvFieldID, PosX, PosY, AdvFieldName, AdvFieldIcon, AdvFieldDescribe, Area, Geography,
           FallCfgClass, ExpAdd, SignalFireLevel, AttSoldierMinRate, LastRefreshTime
    FROM advfieldinfo ORDER BY AdvFieldID;
    SELECT AdvFieldID, GeneralName, LeadSoldierID, LeadSoldierNum, LeftSoldierNum,
           EquipID1, ForgeLevel1, EquipID2, ForgeLevel2, EquipID3, ForgeLevel3, EquipID4, ForgeLevel4,
           EquipID5, ForgeLevel5, Magic1, Magic2, Magic3, Magic4
    FROM advfieldgeneralinfo ORDER BY AdvFieldID, GeneralName;
END $$

-- DbAccess.LoadBuZhouMountain -> BuZhouMountainManager.Init: T0 mountains, T1 floors, T2 floor generals.
DROP PROCEDURE IF EXISTS xsp_LoadBuZhouMountain $$
CREATE PROCEDURE xsp_LoadBuZhouMountain()
BEGIN
    SELECT MountainID, FloorCnt, FloorID, `Describe`, AddDaoFa, AddMouLiu, Addyongwu, AddInterior,
           AddCurrStrength, fbTrumpId_1, fbTrumpId_2, fbTrumpId_3, fbTrumpId_4
    FROM buzhoumountaininfo ORDER BY MountainID;
    SELECT MountainID, FloorID, FloorName, FloorDescribe, IsFight, GeneralMinLevel, GeneralMaxLevel,
           GeneralLeadPopulation, GeneralMinNum, GeneralMaxNum
    FROM buzhoumountainfloorinfo ORDER BY MountainID, FloorID;
    SELECT MountainID, FloorID, GeneralName, LeadSoldierID, LeadSoldierNum
    FROM buzhoumountaingeneralinfo ORDER BY MountainID, FloorID, GeneralName;
END $$

-- DbAccess.LoadArmyInfo -> ArmyManager.Init: T0 armies, T1 their generals (filtered by ArmyID),
-- T2 the resources they carry.
DROP PROCEDURE IF EXISTS xsp_LoadArmyInfo $$
CREATE PROCEDURE xsp_LoadArmyInfo()
BEGIN
    SELECT ArmyID, CityID, BasePosX, BasePosY, Task, `Status`, TargetPosX, TargetPosY, TaskStartTime,
           EncampmentTimeSpend, TaskTimeSpend, Alarmed, ArriveTime, WorkStartTime, WorkEndTime,
           FightResult, FrozenCityID, IsInBuZhouMountainManager
    FROM armyinfo ORDER BY CityID, ArmyID;
    SELECT ArmyID, OrderID, General, MagicUse, Num, LossNum, InjuredRate, InjuredNum
    FROM armygeneralinfo ORDER BY ArmyID, OrderID;
    SELECT ArmyID, ResourceID, Num
    FROM armytakeresource ORDER BY ArmyID, ResourceID;
END $$

-- DbAccess.LoadAllGuild: one row per guild, mapped to Guild (only id is kept).
DROP PROCEDURE IF EXISTS xsp_LoadAllGuild $$
CREATE PROCEDURE xsp_LoadAllGuild()
BEGIN
    SELECT id, name, chairman, creator, guilderQQ, `rank`, exp, faction, elohimID, elohimFriendValue,
           elohimLev, brief, bulletin
    FROM guild ORDER BY id;
END $$

-- DbAccess.LoadGuild: 17 result sets read by position (DbAccess_Mail.LoadGuild).
--   0 guild  1 friends  2 neutrals  3 enemies (GuildLite)  4 members (Member + GuildContributor)
--   5 log  6 applications  7 invitations  8 reports  9 asset  10 HR log  11 income  12 payout
--   13 contributor history  14 skills  15 member skills (not read)  16 goods
DROP PROCEDURE IF EXISTS xsp_LoadGuild $$
CREATE PROCEDURE xsp_LoadGuild(p_guildid INT)
BEGIN
    SELECT id, name, chairman, creator, guilderQQ, `rank`, exp, faction, elohimID, elohimFriendValue,
           elohimLev, brief, bulletin
    FROM guild WHERE id = p_guildid;

    SELECT g.id, g.name, g.chairman, g.creator, g.guilderQQ, g.`rank`, g.exp, g.faction, g.elohimID,
           g.elohimFriendValue, g.elohimLev
    FROM guilddiplomatism AS d INNER JOIN guild AS g ON g.id = d.relationId
    WHERE d.guildId = p_guildid AND d.type = 0 ORDER BY g.id;
    SELECT g.id, g.name, g.chairman, g.creator, g.guilderQQ, g.`rank`, g.exp, g.faction, g.elohimID,
           g.elohimFriendValue, g.elohimLev
    FROM guilddiplomatism AS d INNER JOIN guild AS g ON g.id = d.relationId
    WHERE d.guildId = p_guildid AND d.type = 1 ORDER BY g.id;
    SELECT g.id, g.name, g.chairman, g.creator, g.guilderQQ, g.`rank`, g.exp, g.faction, g.elohimID,
           g.elohimFriendValue, g.elohimLev
    FROM guilddiplomatism AS d INNER JOIN guild AS g ON g.id = d.relationId
    WHERE d.guildId = p_guildid AND d.type = 2 ORDER BY g.id;

    SELECT m.guildId, m.userId, m.level, c.cost, c.gold, c.money
    FROM guildmember AS m
    LEFT JOIN guildcontributor AS c ON c.guildid = m.guildId AND c.userid = m.userId
    WHERE m.guildId = p_guildid ORDER BY m.level, m.joinTime;

    SELECT name, logTime FROM guildlog WHERE guildId = p_guildid ORDER BY logTime DESC, id DESC;

    SELECT userId, createTime FROM guildaudit WHERE guildId = p_guildid ORDER BY createTime;

    SELECT guildId, userId, inviteId, inviteTime FROM guildinvite WHERE guildId = p_guildid ORDER BY inviteTime;

    SELECT id, guildid, category, title, start, startPos, occur, occurPos, createTime, startUser,
           occurUser, opponentGuild
    FROM guildreport WHERE guildid = p_guildid ORDER BY createTime DESC, id DESC;

    SELECT gold, money, profittime FROM guildasset WHERE guildid = p_guildid;

    SELECT id, log, logTime FROM guildlog2 WHERE guildid = p_guildid ORDER BY id DESC;

    SELECT userid, category, unit, amount, create_ts
    FROM guildmanifest WHERE guildid = p_guildid AND type = 0 ORDER BY create_ts DESC, id DESC;
    SELECT userid, category, unit, amount, create_ts
    FROM guildmanifest WHERE guildid = p_guildid AND type = 1 ORDER BY create_ts DESC, id DESC;

    SELECT userid, category, cost, create_ts
    FROM guildcontributorhistory WHERE guildid = p_guildid ORDER BY create_ts DESC, id DESC;

    SELECT guildid, skillid, price, status, finishtime FROM guildskill WHERE guildid = p_guildid ORDER BY skillid;

    SELECT guildid, memberid, skillid, finish, status FROM guildmemberskill WHERE guildid = p_guildid;

    SELECT GuildID AS guildid, GoodsID AS goodsid, Num AS num FROM guildgoodsbag WHERE GuildID = p_guildid ORDER BY GoodsID;
END $$

-- DbAccess.LoadBourseInfo -> BourseManager.Init: T0 merchandise, T1 equipment on sale, T2 goods on sale.
DROP PROCEDURE IF EXISTS xspz_LoadBourseInfo $$
CREATE PROCEDURE xspz_LoadBourseInfo()
BEGIN
    SELECT BourseID, Type, GoodsID, GeneralName, Name, Bargainor, GuildBuy, Num, Money, Tax, ShowTime, WaitTime
    FROM boursemerchandise ORDER BY BourseID;
    SELECT BourseID, EquipUniqueID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen,
           HoleGem1, HoleGem2, HoleGem3, isTie
    FROM bourseequip ORDER BY BourseID;
    SELECT BourseID, GoodsID, Num, GiftCertificateBuyNum FROM boursegoods ORDER BY BourseID;
END $$

-- DbAccess.LoadPVPWholeInfo -> PVPManager.Init: T0 tower generals, T1 their equipment, T2 tower shop,
-- T3 skills, T4 generals' own skills.
DROP PROCEDURE IF EXISTS xspz_LoadPVPInfo $$
CREATE PROCEDURE xspz_LoadPVPInfo()
BEGIN
    SELECT name, credit, fighttimes, wintimes, SkillList, HoldEffectID, HoldEffectEndTime
    FROM pvpgeneralinfo ORDER BY credit DESC, name;
    SELECT EquipUniqueID, GeneralName, EquipPos, GoodsID, ForgeLevel, Endure, CurrMaxEndure,
           GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie
    FROM pvpgeneralequipinfo ORDER BY GeneralName, EquipPos;
    SELECT GoodsID, Credit FROM pvptowershop ORDER BY GoodsID;
    SELECT id, kind, name, des, mana, ispercent1, effectobject1, fromself1, effectfromobject1,
           effectbasenum1, effectnum1, ispercent2, effectobject2, fromself2, effectfromobject2,
           effectbasenum2, effectnum2, probability
    FROM pvpskill ORDER BY id;
    SELECT ShowName, SkillID FROM pvpproperskill ORDER BY ShowName, SkillID;
END $$

-- BulletinManager.Init: the bulletins that have not ended at p_now.
DROP PROCEDURE IF EXISTS xsp_LoadBulletinInfo $$
CREATE PROCEDURE xsp_LoadBulletinInfo(p_now DATETIME)
BEGIN
    SELECT BulletinID, IssueTime, IssueGm, Context, StartTime, EndTime, SendInterval
    FROM bulletininfo WHERE EndTime >= p_now ORDER BY StartTime, BulletinID;
END $$

-- Merchant.LoadMerchant: all resource deals, then the relative deal of each dealing one.
DROP PROCEDURE IF EXISTS xsp_GetAllDeal $$
CREATE PROCEDURE xsp_GetAllDeal()
BEGIN
    SELECT dealID, userID, cityID, resource, amount, price, dealTime, maxDealSeconds, status,
           guildDeal, type, relativeID
    FROM deal ORDER BY dealID;
END $$

DROP PROCEDURE IF EXISTS xsp_DealInfo $$
CREATE PROCEDURE xsp_DealInfo(p_dealid INT)
BEGIN
    SELECT dealID, userID, cityID, resource, amount, price, dealTime, maxDealSeconds, status,
           guildDeal, type, relativeID
    FROM deal WHERE dealID = p_dealid;
END $$

-- DbAccess.LoadMaxCityID: [0][0] = the largest CityID in use (0 when there is no city), the base for
-- new city ids (PlayerCityInfo.SetMaxCityID).
DROP PROCEDURE IF EXISTS xsp_GetMaxCityID $$
CREATE PROCEDURE xsp_GetMaxCityID()
BEGIN
    SELECT IFNULL(MAX(CityID), 0) AS MaxCityID FROM cityinfo;
END $$

-- DbAccess.OtherClean (start-up, after DelNoCityEmperor / DelDuplicateEquip / DelErrStateArmy):
-- closes the sessions the last run left open, and removes rows that belong to no emperor / general /
-- city any more and the effects that have expired.
DROP PROCEDURE IF EXISTS xsp_OtherClean $$
CREATE PROCEDURE xsp_OtherClean()
BEGIN
    INSERT INTO onlineuserhistory (UserID, LoginTime, LogoutTime, LoginIP, OnlineTime, Remark)
    SELECT UserID, LoginTime, NOW(), LoginIP, GREATEST(TIMESTAMPDIFF(SECOND, LoginTime, NOW()), 0), 'server restart'
    FROM onlineuser;
    DELETE FROM onlineuser;

    DELETE FROM emperortechnologyinfo WHERE NOT EXISTS (SELECT 1 FROM emperorinfo AS e WHERE e.UserID = emperortechnologyinfo.UserID);
    DELETE FROM playerelflandexplore WHERE NOT EXISTS (SELECT 1 FROM emperorinfo AS e WHERE e.UserID = playerelflandexplore.UserID);
    DELETE FROM emperorfavorite WHERE NOT EXISTS (SELECT 1 FROM emperorinfo AS e WHERE e.UserID = emperorfavorite.UserID);
    DELETE FROM playercumulateeffectinfo WHERE ExpireTime < NOW();
    DELETE FROM playertheurgyeffectinfo WHERE ExpireTime < NOW();

    DELETE FROM cityresourceinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = cityresourceinfo.CityID);
    DELETE FROM cityresourcebuildinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = cityresourcebuildinfo.CityID);
    DELETE FROM citymanagebuildinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = citymanagebuildinfo.CityID);
    DELETE FROM cityfieldinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = cityfieldinfo.CityID);
    DELETE FROM citysoldierinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = citysoldierinfo.CityID);
    DELETE FROM citysoldiertraininfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = citysoldiertraininfo.CityID);
    DELETE FROM citydefenceinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = citydefenceinfo.CityID);
    DELETE FROM citydefencebuildinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = citydefencebuildinfo.CityID);
    DELETE FROM citydepotsaverate WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = citydepotsaverate.CityID);
    DELETE FROM citydefencetacticsinfo WHERE NOT EXISTS (SELECT 1 FROM cityinfo AS c WHERE c.CityID = citydefencetacticsinfo.CityID);
    DELETE FROM citygeneralequipinfo WHERE NOT EXISTS (SELECT 1 FROM citygeneralinfo AS g WHERE g.Name = citygeneralequipinfo.GeneralName);
END $$

-- Async loads of one emperor's technologies / stacking effects (DbAccessItemGen.Army).
DROP PROCEDURE IF EXISTS xsp_LoadEmperorTechnology $$
CREATE PROCEDURE xsp_LoadEmperorTechnology(p_userid INT)
BEGIN
    SELECT UserID, NamedID, Level, ResearchStatus, ResearchStartTime, ResearchSpendDay, ResearchSpendHour,
           ResearchSpendMinute, ResearchSpendSecond, ResearchCityID
    FROM emperortechnologyinfo WHERE UserID = p_userid ORDER BY NamedID;
END $$

DROP PROCEDURE IF EXISTS xsp_LoadPlayerCumulateEffectInfo $$
CREATE PROCEDURE xsp_LoadPlayerCumulateEffectInfo(p_userid INT, p_now DATETIME)
BEGIN
    SELECT UserID, GroupID, ExpireTime, UseType, Target
    FROM playercumulateeffectinfo WHERE UserID = p_userid AND ExpireTime > p_now ORDER BY GroupID;
END $$

-- ---------------------------------------------------------------------------------------------
-- Rankings (Misc.LoadAllRank -> OnLoadAllRankFinish; the tags 1..9 it switches on are noted).
-- Row numbers are CAST to SIGNED (long properties); SUM gives DECIMAL (decimal properties).
-- Only player emperors (IsNPC = 0) are ranked.
-- ---------------------------------------------------------------------------------------------

-- Tag 1 -> RankInfo: ordered like Misc.LoadAllRank sorts (official grade, reputation, name).
-- Rank / RankID: the duke position and its grade; Title: the official position.
DROP PROCEDURE IF EXISTS xsp_GetAllRank $$
CREATE PROCEDURE xsp_GetAllRank()
BEGIN
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY IFNULL(o.Grade, 0) DESC, e.Reputation DESC, e.EmperorName) AS SIGNED) AS RowNum,
           e.UserID,
           e.EmperorName AS Name,
           e.Camp AS Faction,
           e.DukePos AS `Rank`,
           IFNULL(d.Grade, 0) AS RankID,
           e.OfficialPos AS Title,
           e.Reputation,
           (SELECT COUNT(*) FROM cityinfo AS c WHERE c.UserID = e.UserID) AS Cities,
           (SELECT SUM(c.Population) FROM cityinfo AS c WHERE c.UserID = e.UserID) AS Population,
           IFNULL(g.name, '') AS Guild,
           IFNULL(m.level, 0) AS GuildLevel
    FROM emperorinfo AS e
    LEFT JOIN officialposinfo AS o ON o.Name = e.OfficialPos
    LEFT JOIN dukeposinfo AS d ON d.Name = e.DukePos
    LEFT JOIN guildmember AS m ON m.userId = e.UserID
    LEFT JOIN guild AS g ON g.id = m.guildId
    WHERE e.IsNPC = 0
    ORDER BY RowNum;
END $$

-- Tag 2 -> GuildRank (also DbAccess.LoadGuildRank): reputation = the members' reputation summed,
-- city = the members' cities, chairman = the chairman's emperor name.
DROP PROCEDURE IF EXISTS xsp_GuildSort $$
CREATE PROCEDURE xsp_GuildSort()
BEGIN
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY IFNULL(t.reputation, 0) DESC, t.exp DESC, t.id) AS SIGNED) AS `rank`,
           t.id, t.name, t.faction, t.chairman, t.reputation, t.memberCount, t.exp, t.city
    FROM (
        SELECT g.id, g.name, g.faction,
               IFNULL(ce.EmperorName, '') AS chairman,
               (SELECT SUM(e.Reputation) FROM guildmember AS m INNER JOIN emperorinfo AS e ON e.UserID = m.userId
                WHERE m.guildId = g.id) AS reputation,
               (SELECT COUNT(*) FROM guildmember AS m WHERE m.guildId = g.id) AS memberCount,
               CAST(g.exp AS SIGNED) AS exp,
               (SELECT COUNT(*) FROM guildmember AS m INNER JOIN cityinfo AS c ON c.UserID = m.userId
                WHERE m.guildId = g.id) AS city
        FROM guild AS g
        LEFT JOIN emperorinfo AS ce ON ce.UserID = g.chairman
    ) AS t
    ORDER BY `rank`;
END $$

-- Tags 3..7 -> HeroRankInfo: the players' generals (not captives of another city, not in a hotel),
-- by level, force, brains, interior and gengu. p_order picks the order (shared by the five procedures).
DROP PROCEDURE IF EXISTS xsp_HeroSort $$
CREATE PROCEDURE xsp_HeroSort(p_order INT)
BEGIN
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY
               CASE p_order WHEN 1 THEN g.Level WHEN 2 THEN g.`Force` WHEN 3 THEN g.Brains
                            WHEN 4 THEN g.Interior ELSE g.GenGu END DESC,
               g.Level DESC, g.CurrExp DESC, g.Name) AS SIGNED) AS `Rank`,
           g.ShowName, e.EmperorName, g.FavorName, g.ProfessionType, g.Level, g.`Force`, g.Brains,
           g.Interior, g.GenGu, g.TransformWorkTimes
    FROM citygeneralinfo AS g
    INNER JOIN cityinfo AS c ON c.CityID = g.CityID
    INNER JOIN emperorinfo AS e ON e.UserID = c.UserID
    WHERE e.IsNPC = 0 AND g.State NOT IN (2, 3)
    ORDER BY `Rank`;
END $$

DROP PROCEDURE IF EXISTS xsp_HeroSortByLevel $$
CREATE PROCEDURE xsp_HeroSortByLevel()
BEGIN
    CALL xsp_HeroSort(1);
END $$

DROP PROCEDURE IF EXISTS xsp_HeroSortByForce $$
CREATE PROCEDURE xsp_HeroSortByForce()
BEGIN
    CALL xsp_HeroSort(2);
END $$

DROP PROCEDURE IF EXISTS xsp_HeroSortByBrains $$
CREATE PROCEDURE xsp_HeroSortByBrains()
BEGIN
    CALL xsp_HeroSort(3);
END $$

DROP PROCEDURE IF EXISTS xsp_HeroSortByInterior $$
CREATE PROCEDURE xsp_HeroSortByInterior()
BEGIN
    CALL xsp_HeroSort(4);
END $$

DROP PROCEDURE IF EXISTS xsp_HeroSortByGenGu $$
CREATE PROCEDURE xsp_HeroSortByGenGu()
BEGIN
    CALL xsp_HeroSort(5);
END $$

-- Tags 8 / 9 -> CityRankInfo: the players' cities by official level / by population; name = guild.
DROP PROCEDURE IF EXISTS xsp_CitySort $$
CREATE PROCEDURE xsp_CitySort(p_byPopulation INT)
BEGIN
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY
               IF(p_byPopulation = 1, c.Population, c.OfficialLevel) DESC,
               IF(p_byPopulation = 1, c.OfficialLevel, c.Population) DESC, c.CityID) AS SIGNED) AS `Rank`,
           c.CityID, c.CityName, c.OfficialLevel, e.EmperorName, IFNULL(g.name, '') AS name, c.Population
    FROM cityinfo AS c
    INNER JOIN emperorinfo AS e ON e.UserID = c.UserID
    LEFT JOIN guildmember AS m ON m.userId = c.UserID
    LEFT JOIN guild AS g ON g.id = m.guildId
    WHERE e.IsNPC = 0
    ORDER BY `Rank`;
END $$

DROP PROCEDURE IF EXISTS xsp_CitySortByLevel $$
CREATE PROCEDURE xsp_CitySortByLevel()
BEGIN
    CALL xsp_CitySort(0);
END $$

DROP PROCEDURE IF EXISTS xsp_CitySortByPopulation $$
CREATE PROCEDURE xsp_CitySortByPopulation()
BEGIN
    CALL xsp_CitySort(1);
END $$

-- ---------------------------------------------------------------------------------------------
-- Registration and login
-- Login result (all xsp_UserLoginSystem* / xsp_userLoginNewVerify*): one result set, the alluser row
-- (UserID, LoginName, Password, Money, GiftCertificate, Gender, Age, Birthday, Constellation, BloodType,
-- BirthCity, BideCity, OnlineTime, IsGM, ForbidChatStartTime, ForbidChatMinutes, Recommender,
-- bzmIntoCout, buzhoushanXiuLianType, CardID), as EmperorManager.ReadPlayerInfoForMergeServer reads it.
-- The emperor is found in EmperorManager by UserID (none yet: the client must init one).
-- Codes: 1 = no such account (where the procedure does not register it), 2 = wrong password.
-- ---------------------------------------------------------------------------------------------

-- DbAccess.VerifyLoginName: 1 = the login name is taken.
DROP PROCEDURE IF EXISTS xsp_VerifyLoginName $$
CREATE PROCEDURE xsp_VerifyLoginName(p_LoginName VARCHAR(50))
BEGIN
    IF EXISTS (SELECT 1 FROM alluser WHERE LoginName = p_LoginName) THEN
        SET @ret = 1;
    END IF;
END $$

-- DbAccess.PlayerRegister: 1 = the login name exists (StringConfig "2").
DROP PROCEDURE IF EXISTS xsp_PlayerRegister $$
CREATE PROCEDURE xsp_PlayerRegister(p_LoginName VARCHAR(50), p_Password VARCHAR(64), p_Gender INT, p_Age INT,
    p_Birthday VARCHAR(20), p_Constellation VARCHAR(20), p_BloodType VARCHAR(10), p_BirthCity VARCHAR(50),
    p_BideCity VARCHAR(50))
BEGIN
    IF EXISTS (SELECT 1 FROM alluser WHERE LoginName = p_LoginName) THEN
        SET @ret = 1;
    ELSE
        INSERT INTO alluser (LoginName, Password, Gender, Age, Birthday, Constellation, BloodType, BirthCity, BideCity)
        VALUES (p_LoginName, p_Password, IFNULL(p_Gender, 0), IFNULL(p_Age, 0), IFNULL(p_Birthday, ''),
                IFNULL(p_Constellation, ''), IFNULL(p_BloodType, ''), IFNULL(p_BirthCity, ''), IFNULL(p_BideCity, ''));
    END IF;
END $$

-- The end of every successful login: the age / card id the sign-in gave (when it gave one), the
-- session row, and the result set.
DROP PROCEDURE IF EXISTS xsp_UserLoginFinish $$
CREATE PROCEDURE xsp_UserLoginFinish(p_userID INT, p_loginIP VARCHAR(50), p_age INT, p_cardID VARCHAR(32))
BEGIN
    UPDATE alluser
    SET Age = IF(IFNULL(p_age, 0) > 0, p_age, Age),
        CardID = IF(IFNULL(p_cardID, '') <> '', p_cardID, CardID)
    WHERE UserID = p_userID;

    INSERT INTO onlineuser (UserID, LoginTime, LoginIP) VALUES (p_userID, NOW(), IFNULL(p_loginIP, ''))
    ON DUPLICATE KEY UPDATE LoginTime = VALUES(LoginTime), LoginIP = VALUES(LoginIP);

    SELECT UserID, LoginName, Password, Money, GiftCertificate, Gender, Age, Birthday, Constellation, BloodType,
           BirthCity, BideCity, OnlineTime, IsGM, ForbidChatStartTime, ForbidChatMinutes, Recommender,
           bzmIntoCout, buzhoushanXiuLianType, CardID
    FROM alluser WHERE UserID = p_userID;
END $$

-- The password check shared by the login procedures: v_userID = 0 and @ret 1 / 2 when it fails.
-- p_autoReg = 1 registers an unknown login name with this password.
DROP PROCEDURE IF EXISTS xsp_UserLoginCheck $$
CREATE PROCEDURE xsp_UserLoginCheck(p_user VARCHAR(50), p_pass VARCHAR(64), p_autoReg INT, OUT p_userID INT)
BEGIN
    DECLARE v_password VARCHAR(64) DEFAULT NULL;
    SET p_userID = IFNULL((SELECT UserID FROM alluser WHERE LoginName = p_user), 0);
    SET v_password = (SELECT Password FROM alluser WHERE UserID = p_userID);
    IF p_userID = 0 THEN
        IF p_autoReg = 1 AND IFNULL(p_user, '') <> '' THEN
            INSERT INTO alluser (LoginName, Password) VALUES (p_user, IFNULL(p_pass, ''));
            SET p_userID = LAST_INSERT_ID();
        ELSE
            SET @ret = 1;
        END IF;
    ELSEIF v_password <> IFNULL(p_pass, '') THEN
        SET p_userID = 0;
        SET @ret = 2;
    END IF;
END $$

-- DbAccessItemGen.GenPlayerLoginItem: login; an unknown login name is registered.
DROP PROCEDURE IF EXISTS xsp_UserLoginSystem $$
CREATE PROCEDURE xsp_UserLoginSystem(p_user VARCHAR(50), p_pass VARCHAR(64), p_loginIP VARCHAR(50), p_age INT,
    p_cardID VARCHAR(32))
BEGIN
    DECLARE v_userID INT DEFAULT 0;
    CALL xsp_UserLoginCheck(p_user, p_pass, 1, v_userID);
    IF v_userID > 0 THEN
        CALL xsp_UserLoginFinish(v_userID, p_loginIP, p_age, p_cardID);
    END IF;
END $$

-- DbAccessItemGen.GenPlayerLoginItem_new: as xsp_UserLoginSystem, but p_notAutoReg = 1 refuses an
-- unknown login name (1) instead of registering it (ConfigInfo.NotAutoRegPlayer).
DROP PROCEDURE IF EXISTS xsp_UserLoginSystem_new $$
CREATE PROCEDURE xsp_UserLoginSystem_new(p_user VARCHAR(50), p_pass VARCHAR(64), p_loginIP VARCHAR(50),
    p_notAutoReg INT, p_age INT, p_cardID VARCHAR(32))
BEGIN
    DECLARE v_userID INT DEFAULT 0;
    CALL xsp_UserLoginCheck(p_user, p_pass, IF(IFNULL(p_notAutoReg, 0) = 1, 0, 1), v_userID);
    IF v_userID > 0 THEN
        CALL xsp_UserLoginFinish(v_userID, p_loginIP, p_age, p_cardID);
    END IF;
END $$

-- DbAccessItemGen.GenPlayerLoginItem_verifyNew: login of an existing account only.
DROP PROCEDURE IF EXISTS xsp_userLoginNewVerify $$
CREATE PROCEDURE xsp_userLoginNewVerify(p_user VARCHAR(50), p_pass VARCHAR(64), p_loginIP VARCHAR(50), p_age INT,
    p_cardid VARCHAR(32))
BEGIN
    DECLARE v_userID INT DEFAULT 0;
    CALL xsp_UserLoginCheck(p_user, p_pass, 0, v_userID);
    IF v_userID > 0 THEN
        CALL xsp_UserLoginFinish(v_userID, p_loginIP, p_age, p_cardid);
    END IF;
END $$

-- DbAccessItemGen.GenPlayerLoginItem_verify_New (merged servers): as xsp_userLoginNewVerify, no card id.
DROP PROCEDURE IF EXISTS xsp_userLoginNewVerifyMergerServer $$
CREATE PROCEDURE xsp_userLoginNewVerifyMergerServer(p_user VARCHAR(50), p_pass VARCHAR(64), p_loginIP VARCHAR(50),
    p_age INT)
BEGIN
    DECLARE v_userID INT DEFAULT 0;
    CALL xsp_UserLoginCheck(p_user, p_pass, 0, v_userID);
    IF v_userID > 0 THEN
        CALL xsp_UserLoginFinish(v_userID, p_loginIP, p_age, '');
    END IF;
END $$

-- DbAccessItemGen.GenPlayerLoginAfterWebOKItem: the web sign-in has checked the password already; the
-- account is created when unknown (with the recommender and the present money / gift certificate),
-- and its password follows the web one.
DROP PROCEDURE IF EXISTS xsp_UserLoginSystemAfterWebOK $$
CREATE PROCEDURE xsp_UserLoginSystemAfterWebOK(p_user VARCHAR(50), p_pass VARCHAR(64), p_loginIP VARCHAR(50),
    p_recommender VARCHAR(50), p_newUserPresentMoney INT, p_newUserPresentGiftCertificate INT, p_age INT,
    p_cardid VARCHAR(32))
BEGIN
    DECLARE v_userID INT DEFAULT 0;
    SET v_userID = IFNULL((SELECT UserID FROM alluser WHERE LoginName = p_user), 0);
    IF v_userID = 0 THEN
        INSERT INTO alluser (LoginName, Password, Recommender, Money, GiftCertificate)
        VALUES (p_user, IFNULL(p_pass, ''), IFNULL(p_recommender, ''), IFNULL(p_newUserPresentMoney, 0),
                IFNULL(p_newUserPresentGiftCertificate, 0));
        SET v_userID = LAST_INSERT_ID();
    ELSE
        UPDATE alluser SET Password = IFNULL(p_pass, Password) WHERE UserID = v_userID;
    END IF;
    CALL xsp_UserLoginFinish(v_userID, p_loginIP, p_age, p_cardid);
END $$

-- DbAccessItemGen.GenGetPlayerPwd: the stored password, age and card id of a login name (1 = unknown).
-- Declared with the four parameters of the local call; GenGetPlayerPwdWeb's two-parameter form
-- belongs to the web sign-in server.
DROP PROCEDURE IF EXISTS xsp_getPlayerPwd $$
CREATE PROCEDURE xsp_getPlayerPwd(p_user VARCHAR(50), OUT Pwd VARCHAR(64), OUT iAge INT, OUT vCardID VARCHAR(32))
BEGIN
    SET Pwd = '', iAge = 0, vCardID = '';
    IF EXISTS (SELECT 1 FROM alluser WHERE LoginName = p_user) THEN
        SELECT Password, Age, CardID INTO Pwd, iAge, vCardID FROM alluser WHERE LoginName = p_user;
    ELSE
        SET @ret = 1;
    END IF;
END $$

-- DbAccessItemGen.GenGetPlayerPwdFromUnit: the stored password of a login name (1 = unknown).
DROP PROCEDURE IF EXISTS xsp_getPlayerPwdFromUnit $$
CREATE PROCEDURE xsp_getPlayerPwdFromUnit(p_user VARCHAR(50), OUT Pwd VARCHAR(64))
BEGIN
    SET Pwd = '';
    IF EXISTS (SELECT 1 FROM alluser WHERE LoginName = p_user) THEN
        SELECT Password INTO Pwd FROM alluser WHERE LoginName = p_user;
    ELSE
        SET @ret = 1;
    END IF;
END $$

-- DbAccessItemGenCity.GenPlayerLogoutItem. The session (started p_onlineTime seconds before
-- p_lastSaveExpTime) goes to the history and the online time to the account. p_cityGuardExpStr holds
-- the city guards' experience, "GeneralName=CurrExp;GeneralName=CurrExp;...": each guard's CurrExp is
-- saved, and its city's LastSaveCityGuardExpTime becomes p_lastSaveExpTime.
DROP PROCEDURE IF EXISTS xsp_UserLogoutSystem $$
CREATE PROCEDURE xsp_UserLogoutSystem(p_userID INT, p_onlineTime INT, p_cityGuardExpStr VARCHAR(4000),
    p_lastSaveExpTime DATETIME, p_remark VARCHAR(255))
BEGIN
    DECLARE v_loginTime DATETIME;
    DECLARE v_loginIP VARCHAR(50) DEFAULT '';
    DECLARE v_rest VARCHAR(4000);
    DECLARE v_item VARCHAR(4000);
    DECLARE v_name VARCHAR(50);
    DECLARE v_pos INT;

    SET p_onlineTime = GREATEST(IFNULL(p_onlineTime, 0), 0);
    SET v_loginTime = p_lastSaveExpTime - INTERVAL p_onlineTime SECOND;
    SET v_loginIP = IFNULL((SELECT LoginIP FROM onlineuser WHERE UserID = p_userID), '');

    INSERT INTO onlineuserhistory (UserID, LoginTime, LogoutTime, LoginIP, OnlineTime, Remark)
    VALUES (p_userID, v_loginTime, p_lastSaveExpTime, v_loginIP, p_onlineTime, IFNULL(p_remark, ''));
    -- A newer session of the same user (a login that squeezed this one out) stays online.
    DELETE FROM onlineuser WHERE UserID = p_userID AND LoginTime <= v_loginTime;
    UPDATE alluser SET OnlineTime = OnlineTime + p_onlineTime WHERE UserID = p_userID;

    SET v_rest = IFNULL(p_cityGuardExpStr, '');
    WHILE v_rest <> '' DO
        SET v_pos = LOCATE(';', v_rest);
        IF v_pos > 0 THEN
            SET v_item = LEFT(v_rest, v_pos - 1);
            SET v_rest = SUBSTRING(v_rest, v_pos + 1);
        ELSE
            SET v_item = v_rest;
            SET v_rest = '';
        END IF;
        SET v_pos = LOCATE('=', v_item);
        IF v_pos > 1 THEN
            SET v_name = LEFT(v_item, v_pos - 1);
            UPDATE citygeneralinfo SET CurrExp = CAST(SUBSTRING(v_item, v_pos + 1) AS SIGNED) WHERE Name = v_name;
            UPDATE cityinfo AS c INNER JOIN citygeneralinfo AS g ON g.CityID = c.CityID
            SET c.LastSaveCityGuardExpTime = p_lastSaveExpTime
            WHERE g.Name = v_name;
        END IF;
    END WHILE;
END $$

-- ---------------------------------------------------------------------------------------------
-- Emperor and city saves (init emperor, EmperorManager.DealSaveEmperorInfo, DbAccess.SaveEmperorInfo)
-- ---------------------------------------------------------------------------------------------

-- DbAccessItemGenCity.GenSaveInitEmperorItem: the new player's emperor; the account gets the present
-- money / gift certificate and passes its GM flag on. 1 = another emperor has this name,
-- 2 = the user has an emperor already.
DROP PROCEDURE IF EXISTS xsp_SaveInitEmperorInfo_New $$
CREATE PROCEDURE xsp_SaveInitEmperorInfo_New(p_userid INT, p_isNPC INT, p_emperorName VARCHAR(50), p_gender INT,
    p_icon INT, p_flagName VARCHAR(50), p_reputation BIGINT, p_camp INT, p_officialPos VARCHAR(50),
    p_dukePos VARCHAR(50), p_league VARCHAR(50), p_leagueOfficialPos INT, p_leagueProffer INT,
    p_pointBouns BIGINT, p_playerStatus INT, p_playerStatusEndTime DATETIME, p_peaceStatus INT,
    p_presentMoney INT, p_presentGiftCertificate INT, p_PVPCredit BIGINT, p_NewInduct INT,
    p_InductStep VARCHAR(255), p_Hortation VARCHAR(1024), p_numfavor INT)
BEGIN
    IF EXISTS (SELECT 1 FROM emperorinfo WHERE UserID = p_userid) THEN
        SET @ret = 2;
    ELSEIF EXISTS (SELECT 1 FROM emperorinfo WHERE EmperorName = p_emperorName) THEN
        SET @ret = 1;
    ELSE
        INSERT INTO emperorinfo (UserID, IsNPC, IsGm, EmperorName, Gender, Icon, FlagName, Reputation, Camp,
            OfficialPos, DukePos, League, LeagueOfficialPos, LeagueProffer, PointBouns, PlayerStatus,
            PlayerStatusEndTime, PeaceStatus, PVPCredit, NewInduct, InductStep, Hortation, NumFavor)
        VALUES (p_userid, IFNULL(p_isNPC, 0), IFNULL((SELECT IsGM FROM alluser WHERE UserID = p_userid), 0),
            p_emperorName, IFNULL(p_gender, 0), IFNULL(p_icon, 0), IFNULL(p_flagName, ''), IFNULL(p_reputation, 0),
            IFNULL(p_camp, 0), IFNULL(p_officialPos, ''), IFNULL(p_dukePos, ''), IFNULL(p_league, ''),
            IFNULL(p_leagueOfficialPos, 0), IFNULL(p_leagueProffer, 0), IFNULL(p_pointBouns, 0),
            IFNULL(p_playerStatus, 0), IFNULL(p_playerStatusEndTime, '1900-01-01'), IFNULL(p_peaceStatus, 0),
            IFNULL(p_PVPCredit, 0), IFNULL(p_NewInduct, 0), IFNULL(p_InductStep, ''), IFNULL(p_Hortation, ''),
            IFNULL(p_numfavor, 0));
        UPDATE alluser
        SET Money = Money + IFNULL(p_presentMoney, 0),
            GiftCertificate = GiftCertificate + IFNULL(p_presentGiftCertificate, 0)
        WHERE UserID = p_userid;
    END IF;
END $$

-- DbAccess.SaveEmperorInfo / DbAccessItemGenEmperor.GenSaveEmperorInfoItem: the emperor's profile
-- (inserted when missing, e.g. an NPC emperor saved the first time). PVPCredit, Hortation, NumFavor and
-- IsGm are kept.
DROP PROCEDURE IF EXISTS xsp_SaveEmperorInfo_New $$
CREATE PROCEDURE xsp_SaveEmperorInfo_New(p_userid INT, p_isNPC INT, p_emperorName VARCHAR(50), p_gender INT,
    p_icon INT, p_flagName VARCHAR(50), p_reputation BIGINT, p_camp INT, p_officialPos VARCHAR(50),
    p_dukePos VARCHAR(50), p_league VARCHAR(50), p_leagueOfficialPos INT, p_leagueProffer INT,
    p_pointBouns BIGINT, p_playerStatus INT, p_playerStatusEndTime DATETIME, p_peaceStatus INT,
    p_NewInduct INT, p_InductStep VARCHAR(255))
BEGIN
    INSERT INTO emperorinfo (UserID, IsNPC, EmperorName, Gender, Icon, FlagName, Reputation, Camp, OfficialPos,
        DukePos, League, LeagueOfficialPos, LeagueProffer, PointBouns, PlayerStatus, PlayerStatusEndTime,
        PeaceStatus, NewInduct, InductStep)
    VALUES (p_userid, IFNULL(p_isNPC, 0), IFNULL(p_emperorName, ''), IFNULL(p_gender, 0), IFNULL(p_icon, 0),
        IFNULL(p_flagName, ''), IFNULL(p_reputation, 0), IFNULL(p_camp, 0), IFNULL(p_officialPos, ''),
        IFNULL(p_dukePos, ''), IFNULL(p_league, ''), IFNULL(p_leagueOfficialPos, 0), IFNULL(p_leagueProffer, 0),
        IFNULL(p_pointBouns, 0), IFNULL(p_playerStatus, 0), IFNULL(p_playerStatusEndTime, '1900-01-01'),
        IFNULL(p_peaceStatus, 0), IFNULL(p_NewInduct, 0), IFNULL(p_InductStep, ''))
    ON DUPLICATE KEY UPDATE
        IsNPC = VALUES(IsNPC), EmperorName = VALUES(EmperorName), Gender = VALUES(Gender), Icon = VALUES(Icon),
        FlagName = VALUES(FlagName), Reputation = VALUES(Reputation), Camp = VALUES(Camp),
        OfficialPos = VALUES(OfficialPos), DukePos = VALUES(DukePos), League = VALUES(League),
        LeagueOfficialPos = VALUES(LeagueOfficialPos), LeagueProffer = VALUES(LeagueProffer),
        PointBouns = VALUES(PointBouns), PlayerStatus = VALUES(PlayerStatus),
        PlayerStatusEndTime = VALUES(PlayerStatusEndTime), PeaceStatus = VALUES(PeaceStatus),
        NewInduct = VALUES(NewInduct), InductStep = VALUES(InductStep);
END $$

-- DbAccess.SaveCityInfo / DbAccessItemGenCity.GenSaveCityInfoItem: the whole city row (a new city is
-- inserted with the id the server gave it).
DROP PROCEDURE IF EXISTS xsp_SaveCityInfo $$
CREATE PROCEDURE xsp_SaveCityInfo(p_cityID INT, p_userID INT, p_cityName VARCHAR(50), p_posX INT, p_posY INT,
    p_cityType INT, p_isMainCity INT, p_takeTime DATETIME, p_buildTime DATETIME, p_lastUpdateTime DATETIME,
    p_status INT, p_officialLevel INT, p_officialBuildStatus INT, p_officialBuildStartTime DATETIME,
    p_officialBuildSpendDay INT, p_officialBuildSpendHour INT, p_officialBuildSpendMinute INT,
    p_officialBuildSpendSecond INT, p_rampartLevel INT, p_rampartBuildStatus INT, p_rampartBuildStartTime DATETIME,
    p_rampartBuildSpendDay INT, p_rampartBuildSpendHour INT, p_rampartBuildSpendMinute INT,
    p_rampartBuildSpendSecond INT, p_morale INT, p_complain INT, p_taxRate INT, p_population INT, p_gold INT,
    p_feteNum INT, p_lastRobbedTime DATETIME, p_robbedCountToday INT, p_state INT, p_stateChangeTime DATETIME,
    p_enslaveFreeType INT, p_enslaveFreeTime DATETIME, p_Endurance INT, p_EnduranceChangeTime DATETIME)
BEGIN
    INSERT INTO cityinfo (CityID, UserID, CityName, PosX, PosY, CityType, IsMainCity, TakeTime, BuildTime,
        LastUpdateTime, Status, State, StateChangeTime, EnslaveFreeType, EnslaveFreeTime, OfficialLevel,
        OfficialBuildStatus, OfficialBuildStartTime, OfficialBuildSpendDay, OfficialBuildSpendHour,
        OfficialBuildSpendMinute, OfficialBuildSpendSecond, RampartLevel, RampartBuildStatus,
        RampartBuildStartTime, RampartBuildSpendDay, RampartBuildSpendHour, RampartBuildSpendMinute,
        RampartBuildSpendSecond, Morale, Complain, TaxRate, Population, Gold, FeteNum, LastRobbedTime,
        RobbedCountToday, Endurance, EnduranceChangeTime)
    VALUES (p_cityID, p_userID, IFNULL(p_cityName, ''), p_posX, p_posY, p_cityType, p_isMainCity, p_takeTime,
        p_buildTime, p_lastUpdateTime, p_status, p_state, p_stateChangeTime, p_enslaveFreeType, p_enslaveFreeTime,
        p_officialLevel, p_officialBuildStatus, p_officialBuildStartTime, p_officialBuildSpendDay,
        p_officialBuildSpendHour, p_officialBuildSpendMinute, p_officialBuildSpendSecond, p_rampartLevel,
        p_rampartBuildStatus, p_rampartBuildStartTime, p_rampartBuildSpendDay, p_rampartBuildSpendHour,
        p_rampartBuildSpendMinute, p_rampartBuildSpendSecond, p_morale, p_complain, p_taxRate, p_population,
        p_gold, p_feteNum, p_lastRobbedTime, p_robbedCountToday, p_Endurance, p_EnduranceChangeTime)
    ON DUPLICATE KEY UPDATE
        UserID = VALUES(UserID), CityName = VALUES(CityName), PosX = VALUES(PosX), PosY = VALUES(PosY),
        CityType = VALUES(CityType), IsMainCity = VALUES(IsMainCity), TakeTime = VALUES(TakeTime),
        BuildTime = VALUES(BuildTime), LastUpdateTime = VALUES(LastUpdateTime), Status = VALUES(Status),
        State = VALUES(State), StateChangeTime = VALUES(StateChangeTime), EnslaveFreeType = VALUES(EnslaveFreeType),
        EnslaveFreeTime = VALUES(EnslaveFreeTime), OfficialLevel = VALUES(OfficialLevel),
        OfficialBuildStatus = VALUES(OfficialBuildStatus), OfficialBuildStartTime = VALUES(OfficialBuildStartTime),
        OfficialBuildSpendDay = VALUES(OfficialBuildSpendDay), OfficialBuildSpendHour = VALUES(OfficialBuildSpendHour),
        OfficialBuildSpendMinute = VALUES(OfficialBuildSpendMinute),
        OfficialBuildSpendSecond = VALUES(OfficialBuildSpendSecond), RampartLevel = VALUES(RampartLevel),
        RampartBuildStatus = VALUES(RampartBuildStatus), RampartBuildStartTime = VALUES(RampartBuildStartTime),
        RampartBuildSpendDay = VALUES(RampartBuildSpendDay), RampartBuildSpendHour = VALUES(RampartBuildSpendHour),
        RampartBuildSpendMinute = VALUES(RampartBuildSpendMinute),
        RampartBuildSpendSecond = VALUES(RampartBuildSpendSecond), Morale = VALUES(Morale),
        Complain = VALUES(Complain), TaxRate = VALUES(TaxRate), Population = VALUES(Population), Gold = VALUES(Gold),
        FeteNum = VALUES(FeteNum), LastRobbedTime = VALUES(LastRobbedTime), RobbedCountToday = VALUES(RobbedCountToday),
        Endurance = VALUES(Endurance), EnduranceChangeTime = VALUES(EnduranceChangeTime);
END $$

-- DbAccess.SaveCityResourceInfo / GenSaveCityResourceInfoItem: one resource of a city.
DROP PROCEDURE IF EXISTS xsp_SaveCityResourceInfo $$
CREATE PROCEDURE xsp_SaveCityResourceInfo(p_cityID INT, p_namedID INT, p_num BIGINT, p_workOpenRate INT)
BEGIN
    INSERT INTO cityresourceinfo (CityID, NamedID, Num, WorkOpenRate)
    VALUES (p_cityID, p_namedID, p_num, p_workOpenRate)
    ON DUPLICATE KEY UPDATE Num = VALUES(Num), WorkOpenRate = VALUES(WorkOpenRate);
END $$

-- DbAccessItemGen.GenSaveRecruitInHotelGeneralItem: a general joins the city (the init emperor's own
-- general too). The general's name is its key, so a general already saved is moved and reset.
DROP PROCEDURE IF EXISTS xsp_SaveRecruitInHotelGeneral $$
CREATE PROCEDURE xsp_SaveRecruitInHotelGeneral(p_cityID INT, p_Name VARCHAR(50), p_ShowName VARCHAR(50),
    p_Gender INT, p_Icon INT, p_Church INT, p_GeneralType INT, p_professionType INT, p_Level INT, p_Pay INT,
    p_genGu INT, p_CurrExp BIGINT, p_CurrStrength INT, p_Strength INT, p_CurrEnergy INT, p_Energy INT,
    p_LastSaveCurrTime DATETIME, p_Devotion INT, p_Potential DOUBLE, p_Interior INT, p_Force INT, p_Brains INT,
    p_InitInterior INT, p_InitForce INT, p_InitBrains INT, p_State INT)
BEGIN
    DELETE FROM citygeneralinfo WHERE Name = p_Name;
    INSERT INTO citygeneralinfo (CityID, Name, ShowName, State, Church, GeneralType, ProfessionType, Icon, Gender,
        Level, Pay, GenGu, CurrExp, Strength, CurrStrength, LastSaveCurrTime, Energy, CurrEnergy, Devotion,
        Potential, InitInterior, InitForce, InitBrains, Interior, `Force`, Brains, LastLevel, LastInterior,
        LastForce, LastBrains, InitGenGu)
    VALUES (p_cityID, p_Name, IFNULL(p_ShowName, p_Name), p_State, p_Church, p_GeneralType, p_professionType, p_Icon,
        p_Gender, p_Level, p_Pay, p_genGu, p_CurrExp, p_Strength, p_CurrStrength, p_LastSaveCurrTime, p_Energy,
        p_CurrEnergy, p_Devotion, p_Potential, p_InitInterior, p_InitForce, p_InitBrains, p_Interior, p_Force,
        p_Brains, p_Level, p_Interior, p_Force, p_Brains, p_genGu);
END $$

-- ---------------------------------------------------------------------------------------------
-- Per-user loads at login and the writes they can start
-- ---------------------------------------------------------------------------------------------

-- PlayerInfo.LoadBagGoods -> ReadPlayerBagGoodsInfo.
DROP PROCEDURE IF EXISTS xsp_LoadPlayerBagGoodsInfo $$
CREATE PROCEDURE xsp_LoadPlayerBagGoodsInfo(p_userid INT)
BEGIN
    SELECT GoodsID, Num, GiftCertificateBuyNum
    FROM playerbaggoodsinfo WHERE UserID = p_userid AND Num > 0 ORDER BY GoodsID;
END $$

-- PlayerInfo.LoadBagEquip -> ReadPlayerBagEquipInfo.
DROP PROCEDURE IF EXISTS xsp_LoadPlayerBagEquipInfo $$
CREATE PROCEDURE xsp_LoadPlayerBagEquipInfo(p_userid INT)
BEGIN
    SELECT EquipUniqueID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2,
           HoleGem3, isTie
    FROM playerbagequipinfo WHERE UserID = p_userid ORDER BY EquipUniqueID;
END $$

-- OperateManager.LoadOperate -> OnLoadPlayerOperateFinish.
DROP PROCEDURE IF EXISTS xsp_LoadPlayerOperate $$
CREATE PROCEDURE xsp_LoadPlayerOperate(p_userid INT)
BEGIN
    SELECT UserID, OperateID, OperateClass, OperateTime, Data
    FROM playeroperate WHERE UserID = p_userid ORDER BY OperateTime;
END $$

-- DbAccess.SavePlayerOperate / GenSavePlayerOperateItem: one record (OperateManager keys them by
-- user and OperateID).
DROP PROCEDURE IF EXISTS xsp_SavePlayerOperate $$
CREATE PROCEDURE xsp_SavePlayerOperate(p_userID INT, p_operateID VARCHAR(100), p_operateClass VARCHAR(100),
    p_operateTime DATETIME, p_data VARCHAR(1024))
BEGIN
    INSERT INTO playeroperate (UserID, OperateID, OperateClass, OperateTime, Data)
    VALUES (p_userID, IFNULL(p_operateID, ''), IFNULL(p_operateClass, ''), p_operateTime, IFNULL(p_data, ''))
    ON DUPLICATE KEY UPDATE OperateClass = VALUES(OperateClass), OperateTime = VALUES(OperateTime), Data = VALUES(Data);
END $$

-- QuestTable.LoadUserQuests -> UserQuest.
DROP PROCEDURE IF EXISTS xsp_LoadUserQuest $$
CREATE PROCEDURE xsp_LoadUserQuest(p_userId INT)
BEGIN
    SELECT userId, questId, status, acceptTime, lastFinishTime, finishCount, lastFailTime, failCount
    FROM questuserdata WHERE userId = p_userId ORDER BY questId;
END $$

-- ReportTable.LoadUserReports (sync form) -> Report, newest first; xsp_RemoveReport drops the ones
-- over the limit.
DROP PROCEDURE IF EXISTS xsp_GetUserReports $$
CREATE PROCEDURE xsp_GetUserReports(p_userid INT)
BEGIN
    SELECT reportId, userId, category, title, start, startPos, occur, occurPos, createTime, readTime
    FROM report WHERE userId = p_userid ORDER BY createTime DESC, reportId DESC;
END $$

DROP PROCEDURE IF EXISTS xsp_RemoveReport $$
CREATE PROCEDURE xsp_RemoveReport(p_reportid INT)
BEGIN
    DELETE FROM report WHERE reportId = p_reportid;
END $$

-- Mail.LoadMail -> T0 Letter (newest first; the content is read when the letter is opened),
-- T1 Attachment (id = the mail id).
DROP PROCEDURE IF EXISTS xsp_LoadMail $$
CREATE PROCEDURE xsp_LoadMail(p_userid INT)
BEGIN
    SELECT id, senderId, receiverId, sender, receiver, title, create_ts, status, type, fee, sysId
    FROM mail WHERE receiverId = p_userid ORDER BY create_ts DESC, id DESC;
    SELECT a.id, a.itemId, a.itemCount
    FROM mailattachments AS a INNER JOIN mail AS m ON m.id = a.id
    WHERE m.receiverId = p_userid ORDER BY a.id;
END $$

-- Mail.LoadSendMail -> PartialLetter.
DROP PROCEDURE IF EXISTS xsp_LoadSendMail $$
CREATE PROCEDURE xsp_LoadSendMail(p_userid INT)
BEGIN
    SELECT id, senderId, receiverId, sender, receiver, title, create_ts
    FROM mailsenderbox WHERE senderId = p_userid ORDER BY create_ts DESC, id DESC;
END $$

-- Mail.GetSystemLetter (every read of the inbox, so at login too) -> SystemLetter: the letters not
-- ended yet; Mail checks the time window and what the user already has.
DROP PROCEDURE IF EXISTS xsp_LoadSysMail $$
CREATE PROCEDURE xsp_LoadSysMail()
BEGIN
    SELECT ID, Receiver, Title, Contents, StartTime, EndTime, SendTime, GMName
    FROM systemmail WHERE EndTime >= NOW() ORDER BY ID;
END $$

-- DbAccess.SaveMail (system letters delivered at login, letters of the game): [0][0] = the new mail
-- id. p_guild = 1 keeps a copy in the sender's box.
DROP PROCEDURE IF EXISTS xsp_SaveMail $$
CREATE PROCEDURE xsp_SaveMail(p_senderid INT, p_sender VARCHAR(50), p_receiverid INT, p_receiver VARCHAR(50),
    p_title VARCHAR(255), p_content TEXT, p_status INT, p_type INT, p_fee INT, p_sysid INT, p_guild INT)
BEGIN
    DECLARE v_id INT;
    INSERT INTO mail (senderId, receiverId, sender, receiver, title, content, status, type, fee, sysId, create_ts)
    VALUES (p_senderid, p_receiverid, IFNULL(p_sender, ''), IFNULL(p_receiver, ''), IFNULL(p_title, ''),
            IFNULL(p_content, ''), p_status, p_type, p_fee, p_sysid, NOW());
    SET v_id = LAST_INSERT_ID();
    IF p_guild = 1 THEN
        INSERT INTO mailsenderbox (id, senderId, receiverId, sender, receiver, title, content, create_ts)
        SELECT id, senderId, receiverId, sender, receiver, title, content, create_ts FROM mail WHERE id = v_id;
    END IF;
    SELECT v_id AS id;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveMailAttachments $$
CREATE PROCEDURE xsp_SaveMailAttachments(p_mailid INT, p_itemid INT, p_itemcount INT)
BEGIN
    INSERT INTO mailattachments (id, itemId, itemCount) VALUES (p_mailid, p_itemid, p_itemcount);
END $$

-- Mail.GetLetters drops the letters past the 50 newest of each box.
DROP PROCEDURE IF EXISTS xsp_DeleteMail $$
CREATE PROCEDURE xsp_DeleteMail(p_id INT)
BEGIN
    DELETE FROM mailattachments WHERE id = p_id;
    DELETE FROM mail WHERE id = p_id;
END $$

DROP PROCEDURE IF EXISTS xsp_DeleteSendMail $$
CREATE PROCEDURE xsp_DeleteSendMail(p_id INT)
BEGIN
    DELETE FROM mailsenderbox WHERE id = p_id;
END $$

DELIMITER ;
