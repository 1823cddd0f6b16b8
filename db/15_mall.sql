-- Mall, bag, moving a city, spells and the bourse (FengShenNetwork.Mall.cs): the procedures that
-- PlayerInfo (bag goods and equipment), the mall purchase, TheurgyManager and BourseManager push.
-- Return codes through @ret (0 = success), as the C# callers read them.

-- ---------------------------------------------------------------------------------------------
-- Tables
-- ---------------------------------------------------------------------------------------------

-- When a stack of goods came into the bag last (goodsinfo.UseInterval: hours before it may be used).
ALTER TABLE playerbaggoodsinfo ADD COLUMN ReceiptTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00';

-- An effect bound to a general (GeneralAdd) or a spell on one city is kept per target, as the
-- emperor's and TheurgyManager's lists key them ("GroupID_Target").
ALTER TABLE playercumulateeffectinfo DROP PRIMARY KEY, ADD PRIMARY KEY (UserID, GroupID, Target);
ALTER TABLE playertheurgyeffectinfo DROP PRIMARY KEY, ADD PRIMARY KEY (UserID, GroupID, Target);

-- Mall purchases (xsp_BuyGoods / xsp_BuyGoods2): the day limits of mallgoodsinfo count them.
DROP TABLE IF EXISTS playerbuygoodslog;
CREATE TABLE playerbuygoodslog (
    ID INT NOT NULL AUTO_INCREMENT,
    UserID INT NOT NULL,
    ReceiveUserID INT NOT NULL,
    GoodsID INT NOT NULL,
    BuyNum INT NOT NULL,
    UseGiftCertificate INT NOT NULL DEFAULT 0,
    MoneyConsume INT NOT NULL DEFAULT 0,
    BuyTime DATETIME NOT NULL,
    PRIMARY KEY (ID),
    KEY ix_playerbuygoodslog_goods (GoodsID, BuyTime),
    KEY ix_playerbuygoodslog_user (UserID, GoodsID, BuyTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Bourse sales (xspz_BusinessDeal).
DROP TABLE IF EXISTS boursedeallog;
CREATE TABLE boursedeallog (
    ID INT NOT NULL AUTO_INCREMENT,
    BourseID INT NOT NULL,
    Type INT NOT NULL,
    GoodsID INT NOT NULL,
    GeneralName VARCHAR(50) NOT NULL DEFAULT '',
    Name VARCHAR(50) NOT NULL DEFAULT '',
    Bargainor INT NOT NULL,
    Purchaser INT NOT NULL,
    Num INT NOT NULL,
    Money INT NOT NULL,
    Tax INT NOT NULL,
    SaleTime DATETIME NOT NULL,
    PRIMARY KEY (ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Seed: the goods of moving a city and of finding a city (class Other, used by their own
-- requests), on sale in the mall as a hot, a new and a discounted goods, and an effect goods.
-- ---------------------------------------------------------------------------------------------

INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType, Data1, Data2, CanPresent) VALUES
    -- 安置流民: a random free flat tile
    (4908, 'MoveCity', 0, 50, 1, 5, 2, '0', '', 1),
    -- 指定安置流民: a chosen tile; hostile marches from the city are locked for Data2 hours
    (4909, 'AdvanceMoveCity', 0, 100, 1, 10, 2, '1', '24', 1),
    -- 寻城水晶: where the cities of an emperor stand
    (4951, 'CityPos', 0, 20, 1, 2, 2, '', '', 1);

-- An effect goods used from the bag: food production +10 % for 24 hours (ProduceAdd, group 60).
INSERT INTO cumulategroupinfo (GroupID, GroupName) VALUES (60, 'FoodAdd');
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, GroupID, UseType, Data1, Data2, Data3, CanPresent) VALUES
    (4980, 'FoodAdd', 2, 30, 1, 3, 60, 1, '5', '10', '24', 1);

INSERT INTO mallgoodsinfo (GoodsID, MallClass, DiscountPrice, IsHotSell, IsNewGoods) VALUES
    (4980, '3', 0, 0, 0),
    (4908, '2', 0, 1, 0),
    (4909, '2', 0, 0, 1),
    (4951, '2', 15, 0, 0);

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Bag
-- ---------------------------------------------------------------------------------------------

-- PlayerInfo.AsyncConsumeBagGoods (DbAccessItemGen.GenConsumeBagGoodsItem). Codes: 1 no such goods,
-- 2 not that many, 5 UseInterval hours not gone since it came into the bag, 6 the key goods (p_keyID)
-- missing. Mode 0 (use) starts the effect of a goods with a group; mode 3 (direct sale) pays BackPrice
-- each into the city named by p_useTarget. p_giftCertificateBuyed: some of the stack was bought with
-- gift certificates.
DROP PROCEDURE IF EXISTS xsp_ConsumeBagGoods $$
CREATE PROCEDURE xsp_ConsumeBagGoods(p_userID INT, p_goodsID INT, p_groupID INT, p_num INT, p_keyID INT,
    p_consumeTime DATETIME, p_useTarget VARCHAR(255), p_effectTimeLong INT, p_expireTime DATETIME, p_useMode INT,
    OUT p_giftCertificateBuyed INT)
BEGIN
    DECLARE v_num INT DEFAULT NULL;
    DECLARE v_gift INT DEFAULT 0;
    DECLARE v_receipt DATETIME DEFAULT '1900-01-01 00:00:00';
    DECLARE v_interval INT DEFAULT 0;
    DECLARE v_backPrice INT DEFAULT 0;
    DECLARE v_class INT DEFAULT 0;
    SET p_giftCertificateBuyed = 0;
    SELECT Num, GiftCertificateBuyNum, ReceiptTime INTO v_num, v_gift, v_receipt
    FROM playerbaggoodsinfo WHERE UserID = p_userID AND GoodsID = p_goodsID FOR UPDATE;
    SELECT UseInterval, BackPrice, GoodsClass INTO v_interval, v_backPrice, v_class FROM goodsinfo WHERE GoodsID = p_goodsID;
    IF v_num IS NULL OR v_num <= 0 THEN
        SET @ret = 1;
    ELSEIF p_num <= 0 OR v_num < p_num THEN
        SET @ret = 2;
    ELSEIF p_useMode = 0 AND v_interval > 0 AND v_receipt + INTERVAL v_interval HOUR > p_consumeTime THEN
        SET @ret = 5;
    ELSEIF p_keyID > 0 AND NOT EXISTS (SELECT 1 FROM playerbaggoodsinfo WHERE UserID = p_userID AND GoodsID = p_keyID AND Num >= p_num) THEN
        SET @ret = 6;
    ELSE
        IF v_gift > 0 THEN
            SET p_giftCertificateBuyed = 1;
        END IF;
        UPDATE playerbaggoodsinfo SET Num = Num - p_num, GiftCertificateBuyNum = GREATEST(GiftCertificateBuyNum - p_num, 0)
        WHERE UserID = p_userID AND (GoodsID = p_goodsID OR GoodsID = p_keyID);
        DELETE FROM playerbaggoodsinfo WHERE UserID = p_userID AND Num <= 0;
        IF p_useMode = 0 AND p_groupID > 0 THEN
            INSERT INTO playercumulateeffectinfo (UserID, GroupID, ExpireTime, UseType, Target)
            VALUES (p_userID, p_groupID, p_expireTime, IF(v_class = 5, 1, 0), IF(v_class = 5, p_useTarget, ''))
            ON DUPLICATE KEY UPDATE ExpireTime = GREATEST(ExpireTime, VALUES(ExpireTime));
        END IF;
        IF p_useMode = 3 THEN
            UPDATE cityinfo SET Gold = Gold + v_backPrice * p_num WHERE CityID = CAST(p_useTarget AS SIGNED) AND UserID = p_userID;
        END IF;
    END IF;
END $$

-- PlayerInfo.AsyncConsumeBagEquip. Code 1: no such equipment in the bag. Mode 3 (direct sale) pays
-- its BackPrice into the city named by p_useTarget.
DROP PROCEDURE IF EXISTS xsp_ConsumeBagEquip $$
CREATE PROCEDURE xsp_ConsumeBagEquip(p_userID INT, p_equipUniqueID INT, p_consumeTime DATETIME, p_useTarget VARCHAR(255), p_useMode INT)
BEGIN
    DECLARE v_goodsID INT DEFAULT NULL;
    SELECT GoodsID INTO v_goodsID FROM playerbagequipinfo WHERE EquipUniqueID = p_equipUniqueID AND UserID = p_userID FOR UPDATE;
    IF v_goodsID IS NULL THEN
        SET @ret = 1;
    ELSE
        DELETE FROM playerbagequipinfo WHERE EquipUniqueID = p_equipUniqueID AND UserID = p_userID;
        IF p_useMode = 3 THEN
            UPDATE cityinfo SET Gold = Gold + IFNULL((SELECT BackPrice FROM goodsinfo WHERE GoodsID = v_goodsID), 0)
            WHERE CityID = CAST(p_useTarget AS SIGNED) AND UserID = p_userID;
        END IF;
    END IF;
END $$

-- PlayerInfo.AsyncReceiptBagGoods: p_num of the goods (and as many of the key goods p_keyID) into
-- the bag. Code 1: no such goods.
DROP PROCEDURE IF EXISTS xsp_ReceiptBagGoods $$
CREATE PROCEDURE xsp_ReceiptBagGoods(p_userID INT, p_goodsID INT, p_num INT, p_keyID INT, p_giftCertificateBuyed INT,
    p_receiptTime DATETIME, p_buyMode INT)
BEGIN
    IF p_num <= 0 OR NOT EXISTS (SELECT 1 FROM goodsinfo WHERE GoodsID = p_goodsID) THEN
        SET @ret = 1;
    ELSE
        INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum, ReceiptTime)
        VALUES (p_userID, p_goodsID, p_num, IF(p_giftCertificateBuyed = 1, p_num, 0), p_receiptTime)
        ON DUPLICATE KEY UPDATE Num = Num + VALUES(Num), GiftCertificateBuyNum = GiftCertificateBuyNum + VALUES(GiftCertificateBuyNum),
            ReceiptTime = VALUES(ReceiptTime);
        IF p_keyID > 0 THEN
            INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum, ReceiptTime)
            VALUES (p_userID, p_keyID, p_num, 0, p_receiptTime)
            ON DUPLICATE KEY UPDATE Num = Num + VALUES(Num), ReceiptTime = VALUES(ReceiptTime);
        END IF;
    END IF;
END $$

-- The same by login name (DbAccess.ReceiptMoreBagGoods(account, ...)). Code 2: no such account.
DROP PROCEDURE IF EXISTS xsp_ReceiptBagGoodsByAccount $$
CREATE PROCEDURE xsp_ReceiptBagGoodsByAccount(p_account VARCHAR(50), p_goodsID INT, p_num INT, p_keyID INT,
    p_giftCertificateBuyed INT, p_receiptTime DATETIME, p_buyMode INT)
BEGIN
    DECLARE v_userID INT DEFAULT NULL;
    SELECT UserID INTO v_userID FROM alluser WHERE LoginName = p_account;
    IF v_userID IS NULL THEN
        SET @ret = 2;
    ELSE
        CALL xsp_ReceiptBagGoods(v_userID, p_goodsID, p_num, p_keyID, p_giftCertificateBuyed, p_receiptTime, p_buyMode);
    END IF;
END $$

-- PlayerInfo.AsyncReceiptBagEquip: one equipment into the bag (an equipment that comes back, e.g.
-- from a general, keeps its unique id). Code 1: no such goods.
DROP PROCEDURE IF EXISTS xsp_ReceiptBagEquip $$
CREATE PROCEDURE xsp_ReceiptBagEquip(p_userID INT, p_equipUniqueID INT, p_goodsID INT, p_forgeLevel INT, p_endure INT,
    p_currMaxEndure INT, p_giftCertificateOpen INT, p_receiptTime DATETIME, p_buyMode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM goodsinfo WHERE GoodsID = p_goodsID) THEN
        SET @ret = 1;
    ELSE
        INSERT INTO playerbagequipinfo (EquipUniqueID, UserID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen)
        VALUES (p_equipUniqueID, p_userID, p_goodsID, p_forgeLevel, p_endure, p_currMaxEndure, p_giftCertificateOpen)
        ON DUPLICATE KEY UPDATE UserID = VALUES(UserID), GoodsID = VALUES(GoodsID), ForgeLevel = VALUES(ForgeLevel),
            Endure = VALUES(Endure), CurrMaxEndure = VALUES(CurrMaxEndure), GiftCertificateOpen = VALUES(GiftCertificateOpen);
    END IF;
END $$

-- ---------------------------------------------------------------------------------------------
-- Mall
-- ---------------------------------------------------------------------------------------------

-- A mall purchase paid by p_userID for p_receiveUserID (FengShenNetwork.OnBugGoods: the buyer;
-- Misc.BuyGoods through xsp_BuyGoods2: a present). Codes (Misc.BuyGoods maps them): 1 no such goods,
-- 2 not on sale, 3 sold out, 4 too few left, 5 money short, 6 the buyer's day limit, 7 everybody's day
-- limit, 71 gift certificates short, 8 not for gift certificates. Takes the money (or gift
-- certificates), counts the stock down, and puts the goods into the receiver's bag (a package as
-- Data2 of the goods Data1 each; equipment is received by the caller, one row a piece).
-- p_leftMoney: the payer's balance of the currency paid with.
DROP PROCEDURE IF EXISTS xsp_BuyGoods $$
CREATE PROCEDURE xsp_BuyGoods(p_userID INT, p_receiveUserID INT, p_goodsID INT, p_buyNum INT, p_useGiftCertificate INT,
    p_moneyConsume INT, p_buyTime DATETIME, OUT p_leftMoney INT)
BEGIN
    DECLARE v_class INT DEFAULT NULL;
    DECLARE v_giftBuy INT DEFAULT 0;
    DECLARE v_data1 VARCHAR(255) DEFAULT '';
    DECLARE v_data2 VARCHAR(255) DEFAULT '';
    DECLARE v_mallID INT DEFAULT NULL;
    DECLARE v_available INT DEFAULT 0;
    DECLARE v_availableTime DATETIME DEFAULT '1900-01-01 00:00:00';
    DECLARE v_availableNum INT DEFAULT 0;
    DECLARE v_userLimit INT DEFAULT 0;
    DECLARE v_allLimit INT DEFAULT 0;
    DECLARE v_money INT DEFAULT 0;
    DECLARE v_gift INT DEFAULT 0;
    DECLARE v_code INT DEFAULT 0;
    DECLARE v_bagGoodsID INT;
    DECLARE v_bagNum INT;
    SET p_leftMoney = 0;
    SELECT GoodsClass, GiftCertificateBuy, Data1, Data2 INTO v_class, v_giftBuy, v_data1, v_data2 FROM goodsinfo WHERE GoodsID = p_goodsID;
    SELECT GoodsID, IsAvailable, AvailableTime, AvailableNum, UserBuyLimitNumPerDay, AllBuyLimitNumPerDay
    INTO v_mallID, v_available, v_availableTime, v_availableNum, v_userLimit, v_allLimit
    FROM mallgoodsinfo WHERE GoodsID = p_goodsID FOR UPDATE;
    SELECT Money, GiftCertificate INTO v_money, v_gift FROM alluser WHERE UserID = p_userID FOR UPDATE;

    IF v_class IS NULL THEN
        SET v_code = 1;
    ELSEIF v_mallID IS NULL OR v_available <> 1 OR (v_availableTime > '1900-01-01 00:00:00' AND v_availableTime < p_buyTime) THEN
        SET v_code = 2;
    ELSEIF v_availableNum = 0 THEN
        SET v_code = 3;
    ELSEIF v_availableNum > 0 AND v_availableNum < p_buyNum THEN
        SET v_code = 4;
    ELSEIF p_useGiftCertificate = 1 AND v_giftBuy <> 1 THEN
        SET v_code = 8;
    ELSEIF p_useGiftCertificate = 1 AND v_gift < p_moneyConsume THEN
        SET v_code = 71;
    ELSEIF p_useGiftCertificate <> 1 AND v_money < p_moneyConsume THEN
        SET v_code = 5;
    ELSEIF v_userLimit > 0 AND v_userLimit < p_buyNum + (SELECT IFNULL(SUM(BuyNum), 0) FROM playerbuygoodslog
            WHERE UserID = p_userID AND GoodsID = p_goodsID AND BuyTime >= DATE(p_buyTime)) THEN
        SET v_code = 6;
    ELSEIF v_allLimit > 0 AND v_allLimit < p_buyNum + (SELECT IFNULL(SUM(BuyNum), 0) FROM playerbuygoodslog
            WHERE GoodsID = p_goodsID AND BuyTime >= DATE(p_buyTime)) THEN
        SET v_code = 7;
    END IF;

    IF v_code <> 0 THEN
        SET @ret = v_code;
    ELSE
        IF p_useGiftCertificate = 1 THEN
            UPDATE alluser SET GiftCertificate = GiftCertificate - p_moneyConsume WHERE UserID = p_userID;
            SET p_leftMoney = v_gift - p_moneyConsume;
        ELSE
            UPDATE alluser SET Money = Money - p_moneyConsume WHERE UserID = p_userID;
            SET p_leftMoney = v_money - p_moneyConsume;
        END IF;
        IF v_availableNum > 0 THEN
            UPDATE mallgoodsinfo SET AvailableNum = AvailableNum - p_buyNum WHERE GoodsID = p_goodsID;
        END IF;
        INSERT INTO playerbuygoodslog (UserID, ReceiveUserID, GoodsID, BuyNum, UseGiftCertificate, MoneyConsume, BuyTime)
        VALUES (p_userID, p_receiveUserID, p_goodsID, p_buyNum, p_useGiftCertificate, p_moneyConsume, p_buyTime);
        IF v_class <> 12 THEN
            IF v_class = 7 THEN
                SET v_bagGoodsID = CAST(v_data1 AS SIGNED);
                SET v_bagNum = p_buyNum * CAST(v_data2 AS SIGNED);
            ELSE
                SET v_bagGoodsID = p_goodsID;
                SET v_bagNum = p_buyNum;
            END IF;
            INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum, ReceiptTime)
            VALUES (p_receiveUserID, v_bagGoodsID, v_bagNum, IF(p_useGiftCertificate = 1, v_bagNum, 0), p_buyTime)
            ON DUPLICATE KEY UPDATE Num = Num + VALUES(Num), GiftCertificateBuyNum = GiftCertificateBuyNum + VALUES(GiftCertificateBuyNum),
                ReceiptTime = VALUES(ReceiptTime);
        END IF;
    END IF;
END $$

-- Misc.BuyGoods (DbAccess.BuyGoodsItem): a purchase given to p_userID2.
DROP PROCEDURE IF EXISTS xsp_BuyGoods2 $$
CREATE PROCEDURE xsp_BuyGoods2(p_userID INT, p_userID2 INT, p_goodsID INT, p_buyNum INT, p_useGiftCertificate INT,
    p_moneyConsume INT, p_buyTime DATETIME, OUT p_leftMoney INT)
BEGIN
    CALL xsp_BuyGoods(p_userID, p_userID2, p_goodsID, p_buyNum, p_useGiftCertificate, p_moneyConsume, p_buyTime, p_leftMoney);
END $$

-- ---------------------------------------------------------------------------------------------
-- Moving a city, spells
-- ---------------------------------------------------------------------------------------------

-- FengShenNetwork.OnMoveCity / OnAdvanceMoveCity: the city's new tile (the map's MapData5 reads it).
DROP PROCEDURE IF EXISTS xsp_SaveMoveCity $$
CREATE PROCEDURE xsp_SaveMoveCity(p_cityID INT, p_newPosX INT, p_newPosY INT)
BEGIN
    UPDATE cityinfo SET PosX = p_newPosX, PosY = p_newPosY WHERE CityID = p_cityID;
    IF ROW_COUNT() = 0 AND NOT EXISTS (SELECT 1 FROM cityinfo WHERE CityID = p_cityID) THEN
        SET @ret = 1;
    END IF;
END $$

-- TheurgyManager (DbAccess.UpdatePlayerCummulateEffectInfo): a spell effect, loaded again by
-- TheurgyManager.InitTheurgyEffect; p_target is "cityID$value[$casterCityID]". UseType is the one of
-- the spell's goods.
DROP PROCEDURE IF EXISTS xsp_UpdateCummulateEffect $$
CREATE PROCEDURE xsp_UpdateCummulateEffect(p_userID INT, p_groupID INT, p_expireTime DATETIME, p_target VARCHAR(255))
BEGIN
    INSERT INTO playertheurgyeffectinfo (UserID, GroupID, ExpireTime, UseType, Target)
    VALUES (p_userID, p_groupID, p_expireTime,
        IFNULL((SELECT UseType FROM goodsinfo WHERE GroupID = p_groupID AND GroupID > 0 ORDER BY GoodsID LIMIT 1), 0), p_target)
    ON DUPLICATE KEY UPDATE ExpireTime = GREATEST(ExpireTime, VALUES(ExpireTime));
END $$

-- TheurgyManager (DbAccess.UpdateOptTheurgyRecord): today's casts of a spell on a city, loaded again
-- by TheurgyManager.InitTheurgyOptRecord.
DROP PROCEDURE IF EXISTS xsp_updateplayertheurgyoperate $$
CREATE PROCEDURE xsp_updateplayertheurgyoperate(p_userID INT, p_optClass VARCHAR(100), p_optID VARCHAR(100), p_optTime DATETIME, p_data INT)
BEGIN
    INSERT INTO playertheurgyoperate (UserID, OperateID, OperateClass, OperateTime, UseCnt)
    VALUES (p_userID, p_optID, p_optClass, p_optTime, p_data)
    ON DUPLICATE KEY UPDATE OperateTime = VALUES(OperateTime), UseCnt = VALUES(UseCnt);
END $$

-- ---------------------------------------------------------------------------------------------
-- Bourse (Type: 1 goods, 2 equipment - p_GoodsID is its unique id, 3 general)
-- ---------------------------------------------------------------------------------------------

-- BourseManager.AddMerchandise: the goods leave the bag (the equipment, too; a general stays in his
-- city with State 9 = Sale). Codes: 1 the seller has no such goods / equipment / general, 2 the
-- bourse id is taken.
DROP PROCEDURE IF EXISTS xspz_AddMerchandise $$
CREATE PROCEDURE xspz_AddMerchandise(p_BourseID INT, p_Type INT, p_GoodsID INT, p_GeneralName VARCHAR(50), p_Name VARCHAR(50),
    p_Bargainor INT, p_GuildBuy INT, p_Num INT, p_Money INT, p_Tax INT, p_ShowTime DATETIME, p_WaitTime INT)
BEGIN
    DECLARE v_gift INT DEFAULT NULL;
    DECLARE v_code INT DEFAULT 0;
    IF EXISTS (SELECT 1 FROM boursemerchandise WHERE BourseID = p_BourseID) THEN
        SET v_code = 2;
    ELSEIF p_Type = 1 THEN
        SELECT GiftCertificateBuyNum INTO v_gift FROM playerbaggoodsinfo
        WHERE UserID = p_Bargainor AND GoodsID = p_GoodsID AND Num >= p_Num AND p_Num > 0 FOR UPDATE;
        IF v_gift IS NULL THEN
            SET v_code = 1;
        ELSE
            UPDATE playerbaggoodsinfo SET Num = Num - p_Num, GiftCertificateBuyNum = GREATEST(GiftCertificateBuyNum - p_Num, 0)
            WHERE UserID = p_Bargainor AND GoodsID = p_GoodsID;
            DELETE FROM playerbaggoodsinfo WHERE UserID = p_Bargainor AND Num <= 0;
            INSERT INTO boursegoods (BourseID, GoodsID, Num, GiftCertificateBuyNum) VALUES (p_BourseID, p_GoodsID, p_Num, LEAST(v_gift, p_Num));
        END IF;
    ELSEIF p_Type = 2 THEN
        IF NOT EXISTS (SELECT 1 FROM playerbagequipinfo WHERE EquipUniqueID = p_GoodsID AND UserID = p_Bargainor) THEN
            SET v_code = 1;
        ELSE
            INSERT INTO bourseequip (BourseID, EquipUniqueID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie)
            SELECT p_BourseID, EquipUniqueID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie
            FROM playerbagequipinfo WHERE EquipUniqueID = p_GoodsID;
            DELETE FROM playerbagequipinfo WHERE EquipUniqueID = p_GoodsID;
        END IF;
    ELSEIF p_Type = 3 THEN
        UPDATE citygeneralinfo SET State = 9
        WHERE Name = p_GeneralName AND CityID IN (SELECT CityID FROM cityinfo WHERE UserID = p_Bargainor);
        IF ROW_COUNT() = 0 THEN
            SET v_code = 1;
        END IF;
    ELSE
        SET v_code = 1;
    END IF;

    IF v_code <> 0 THEN
        SET @ret = v_code;
    ELSE
        INSERT INTO boursemerchandise (BourseID, Type, GoodsID, GeneralName, Name, Bargainor, GuildBuy, Num, Money, Tax, ShowTime, WaitTime)
        VALUES (p_BourseID, p_Type, p_GoodsID, IFNULL(p_GeneralName, ''), IFNULL(p_Name, ''), p_Bargainor, p_GuildBuy, p_Num, p_Money, p_Tax, p_ShowTime, p_WaitTime);
    END IF;
END $$

-- BourseManager.CancelMerchandise (the seller, or the listing's time ran out): the goods / equipment
-- go back into the seller's bag, a general is idle again (State 4). Code 1: no such listing.
DROP PROCEDURE IF EXISTS xspz_CancelMerchandise $$
CREATE PROCEDURE xspz_CancelMerchandise(p_BourseID INT, p_Type INT, p_GoodsID INT, p_GeneralName VARCHAR(50), p_Name VARCHAR(50),
    p_Bargainor INT, p_GuildBuy INT, p_Num INT, p_Money INT, p_ShowTime DATETIME, p_WaitTime INT)
BEGIN
    DECLARE v_bargainor INT DEFAULT NULL;
    DECLARE v_type INT DEFAULT 0;
    SELECT Bargainor, Type INTO v_bargainor, v_type FROM boursemerchandise WHERE BourseID = p_BourseID FOR UPDATE;
    IF v_bargainor IS NULL THEN
        SET @ret = 1;
    ELSE
        IF v_type = 1 THEN
            INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum, ReceiptTime)
            SELECT v_bargainor, GoodsID, Num, GiftCertificateBuyNum, NOW() FROM boursegoods WHERE BourseID = p_BourseID
            ON DUPLICATE KEY UPDATE Num = playerbaggoodsinfo.Num + VALUES(Num),
                GiftCertificateBuyNum = playerbaggoodsinfo.GiftCertificateBuyNum + VALUES(GiftCertificateBuyNum);
        ELSEIF v_type = 2 THEN
            INSERT INTO playerbagequipinfo (EquipUniqueID, UserID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie)
            SELECT EquipUniqueID, v_bargainor, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie
            FROM bourseequip WHERE BourseID = p_BourseID
            ON DUPLICATE KEY UPDATE UserID = VALUES(UserID);
        ELSEIF v_type = 3 THEN
            UPDATE citygeneralinfo SET State = 4 WHERE Name = p_GeneralName AND State = 9;
        END IF;
        DELETE FROM boursegoods WHERE BourseID = p_BourseID;
        DELETE FROM bourseequip WHERE BourseID = p_BourseID;
        DELETE FROM boursemerchandise WHERE BourseID = p_BourseID;
    END IF;
END $$

-- BourseManager.BusinessDeal: the purchaser pays p_Money, the seller gets p_Money - p_Tax; the
-- goods / equipment go into the purchaser's bag, a general into his city p_CityID. Code 1
-- (EnumPtDBRetCode.ErrBourseDeleteTrack): the listing is gone, the purchaser's money is short, or the
-- city is not his.
DROP PROCEDURE IF EXISTS xspz_BusinessDeal $$
CREATE PROCEDURE xspz_BusinessDeal(p_BourseID INT, p_Type INT, p_GoodsID INT, p_GeneralName VARCHAR(50), p_Name VARCHAR(50),
    p_Bargainor INT, p_GuildBuy INT, p_Num INT, p_Money INT, p_ShowTime DATETIME, p_WaitTime INT, p_Purchaser INT,
    p_Tax INT, p_SaleTime DATETIME, p_CityID INT)
BEGIN
    DECLARE v_type INT DEFAULT NULL;
    DECLARE v_money INT DEFAULT 0;
    SELECT Type INTO v_type FROM boursemerchandise WHERE BourseID = p_BourseID FOR UPDATE;
    SELECT Money INTO v_money FROM alluser WHERE UserID = p_Purchaser FOR UPDATE;
    IF v_type IS NULL OR v_money < p_Money
        OR (v_type = 3 AND NOT EXISTS (SELECT 1 FROM cityinfo WHERE CityID = p_CityID AND UserID = p_Purchaser)) THEN
        SET @ret = 1;
    ELSE
        UPDATE alluser SET Money = Money - p_Money WHERE UserID = p_Purchaser;
        UPDATE alluser SET Money = Money + p_Money - p_Tax WHERE UserID = p_Bargainor;
        IF v_type = 1 THEN
            INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum, ReceiptTime)
            SELECT p_Purchaser, GoodsID, Num, GiftCertificateBuyNum, p_SaleTime FROM boursegoods WHERE BourseID = p_BourseID
            ON DUPLICATE KEY UPDATE Num = playerbaggoodsinfo.Num + VALUES(Num),
                GiftCertificateBuyNum = playerbaggoodsinfo.GiftCertificateBuyNum + VALUES(GiftCertificateBuyNum),
                ReceiptTime = VALUES(ReceiptTime);
        ELSEIF v_type = 2 THEN
            INSERT INTO playerbagequipinfo (EquipUniqueID, UserID, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie)
            SELECT EquipUniqueID, p_Purchaser, GoodsID, ForgeLevel, Endure, CurrMaxEndure, GiftCertificateOpen, HoleGem1, HoleGem2, HoleGem3, isTie
            FROM bourseequip WHERE BourseID = p_BourseID
            ON DUPLICATE KEY UPDATE UserID = VALUES(UserID);
        ELSEIF v_type = 3 THEN
            UPDATE citygeneralinfo SET CityID = p_CityID, State = 4 WHERE Name = p_GeneralName;
        END IF;
        INSERT INTO boursedeallog (BourseID, Type, GoodsID, GeneralName, Name, Bargainor, Purchaser, Num, Money, Tax, SaleTime)
        VALUES (p_BourseID, v_type, p_GoodsID, IFNULL(p_GeneralName, ''), IFNULL(p_Name, ''), p_Bargainor, p_Purchaser, p_Num, p_Money, p_Tax, p_SaleTime);
        DELETE FROM boursegoods WHERE BourseID = p_BourseID;
        DELETE FROM bourseequip WHERE BourseID = p_BourseID;
        DELETE FROM boursemerchandise WHERE BourseID = p_BourseID;
    END IF;
END $$

DELIMITER ;
