-- Point group (FengShenNetwork.Point.cs): the procedures the point-fight jobs reach, the offer log and
-- the plainest point config rows. The point tables themselves are in 02_state.sql.

-- The member the chairman handed the command of a point to (GuildPartInPointInfo.FillinManID).
ALTER TABLE guildpointpartin ADD COLUMN FillinManID INT NOT NULL DEFAULT 0;

-- What members offered their guild (OnViewGuildMemberOffer): OfferType 0 soldier, 1 general, 2 goods;
-- OfferID the soldier / goods id, OfferName the general's name.
DROP TABLE IF EXISTS guildofferlog;
CREATE TABLE guildofferlog (
    LogID INT NOT NULL AUTO_INCREMENT,
    GuildID INT NOT NULL,
    UserID INT NOT NULL,
    OfferType INT NOT NULL DEFAULT 0,
    OfferID INT NOT NULL DEFAULT 0,
    OfferName VARCHAR(50) NOT NULL DEFAULT '',
    OfferNum INT NOT NULL DEFAULT 0,
    OfferTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (LogID),
    KEY ix_guildofferlog (GuildID, OfferTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Goods bought with point-fight bonus (xsp_BuyGoodsUseBouns counts the week's and day's buys).
DROP TABLE IF EXISTS guildbounsbuylog;
CREATE TABLE guildbounsbuylog (
    LogID INT NOT NULL AUTO_INCREMENT,
    GuildID INT NOT NULL,
    UserID INT NOT NULL,
    GoodsID INT NOT NULL,
    BuyNum INT NOT NULL DEFAULT 0,
    Bouns INT NOT NULL DEFAULT 0,
    BuyTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (LogID),
    KEY ix_guildbounsbuylog (UserID, GoodsID, BuyTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Per guild level: goods kinds taken to a point, soldier kinds, assisting guilds, the owner's gold.
INSERT INTO strongpointguildcfginfo (GuildLevel, ItemTakeNum, SoldierTakeNum, AssitNum, RewardGold)
SELECT seq, 1 + seq, 1 + seq, 1 + seq DIV 2, 1000 * (seq + 1) FROM seq_0_to_5;

-- Fight awards: RewardClass = the way of taking part (0 main defence .. 3 assisting attack), OrderID = rank
-- 1..3, RewardType = goods id.
INSERT INTO strongpointrewardcfginfo (RewardClass, OrderID, RewardType, Num)
SELECT c.seq, r.seq, 302, 4 - r.seq FROM seq_0_to_3 c, seq_1_to_3 r;

-- Bonus goods: group 1, medicine for 10 bonus, 5 a week, 2 a day, no owned point needed.
INSERT INTO strongpointbounsgoodsinfo (GoodsID, GroupType, Bouns, IsAvailable, AvailableTime, AvailableNum,
    WeekLimitNum, DayLimitNum, OwnerPointNum, OwnerAreaNum)
VALUES (302, 1, 10, 1, '1900-01-01 00:00:00', 0, 5, 2, 0, 0);

-- The goods PointFightManager sends the winning chairman of a fought point (AddGoodsToWinner 6304, 6319).
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, UseType) VALUES
    (6304, 'Point Banner', 0, 0, 0),
    (6319, 'Point Chest', 0, 0, 0);

DELIMITER $$

DROP PROCEDURE IF EXISTS xsp_SaveGuildPointVote$$
CREATE PROCEDURE xsp_SaveGuildPointVote(IN p_guildID INT, IN p_pointID INT, IN p_userID INT, IN p_voteTime DATETIME)
BEGIN
    INSERT INTO guildpointvoteinfo (GuildID, PointID, UserID, VoteTime)
    VALUES (p_guildID, p_pointID, p_userID, p_voteTime)
    ON DUPLICATE KEY UPDATE PointID = p_pointID, VoteTime = p_voteTime;
END$$

DROP PROCEDURE IF EXISTS xsp_SaveGuildPointPartIn$$
CREATE PROCEDURE xsp_SaveGuildPointPartIn(IN p_guildID INT, IN p_pointID INT, IN p_partInMode INT,
    IN p_assitTargetGuildID INT, IN p_setTime DATETIME, IN p_fillinManID INT)
BEGIN
    DELETE FROM guildpointpartin WHERE GuildID = p_guildID AND PointID = p_pointID;
    INSERT INTO guildpointpartin (GuildID, PointID, PartInMode, AssitTargetGuildID, SetTime, FillinManID)
    VALUES (p_guildID, p_pointID, p_partInMode, p_assitTargetGuildID, p_setTime, p_fillinManID);
END$$

DROP PROCEDURE IF EXISTS xsp_SaveGuildGeneralOffer$$
CREATE PROCEDURE xsp_SaveGuildGeneralOffer(IN p_guildID INT, IN p_userID INT, IN p_generalName VARCHAR(50),
    IN p_offerTime DATETIME)
BEGIN
    INSERT INTO guildgeneral (GuildID, UserID, GeneralName, ForPointID, OrderID, MagicUse, LeadSoldierID,
        LeadSoldierNum, OfferTime)
    VALUES (p_guildID, p_userID, p_generalName, 0, 0, 0, 0, 0, p_offerTime)
    ON DUPLICATE KEY UPDATE OfferTime = p_offerTime;
    INSERT INTO guildofferlog (GuildID, UserID, OfferType, OfferID, OfferName, OfferNum, OfferTime)
    VALUES (p_guildID, p_userID, 1, 0, p_generalName, 1, p_offerTime);
END$$

-- Soldiers of a member's city join the guild's pool; the member earns p_bouns (BounsType 0).
DROP PROCEDURE IF EXISTS xsp_SaveGuildSoldierOffer$$
CREATE PROCEDURE xsp_SaveGuildSoldierOffer(IN p_guildID INT, IN p_userID INT, IN p_soldierID INT, IN p_num INT,
    IN p_bouns INT, IN p_offerTime DATETIME)
BEGIN
    INSERT INTO guildsoldier (GuildID, SoldierID, Num) VALUES (p_guildID, p_soldierID, p_num)
    ON DUPLICATE KEY UPDATE Num = Num + p_num;
    INSERT INTO guildofferbouns (GuildID, UserID, BounsType, BounsNum, PointID, BounsTime)
    VALUES (p_guildID, p_userID, 0, p_bouns, 0, p_offerTime)
    ON DUPLICATE KEY UPDATE BounsNum = IFNULL(BounsNum, 0) + p_bouns;
    INSERT INTO guilduserbouns (GuildID, UserID, Bouns) VALUES (p_guildID, p_userID, p_bouns)
    ON DUPLICATE KEY UPDATE Bouns = IFNULL(Bouns, 0) + p_bouns;
    INSERT INTO guildofferlog (GuildID, UserID, OfferType, OfferID, OfferName, OfferNum, OfferTime)
    VALUES (p_guildID, p_userID, 0, p_soldierID, '', p_num, p_offerTime);
END$$

-- Goods of a member's bag go to the guild's goods bag; the member earns p_bouns (BounsType 2).
DROP PROCEDURE IF EXISTS xsp_SaveGuildGoodsOffer$$
CREATE PROCEDURE xsp_SaveGuildGoodsOffer(IN p_guildID INT, IN p_userID INT, IN p_goodsID INT, IN p_num INT,
    IN p_bouns INT, IN p_offerTime DATETIME)
BEGIN
    UPDATE playerbaggoodsinfo SET Num = Num - p_num, GiftCertificateBuyNum = LEAST(GiftCertificateBuyNum, Num)
    WHERE UserID = p_userID AND GoodsID = p_goodsID;
    DELETE FROM playerbaggoodsinfo WHERE UserID = p_userID AND GoodsID = p_goodsID AND Num <= 0;
    INSERT INTO guildgoodsbag (GuildID, GoodsID, Num) VALUES (p_guildID, p_goodsID, p_num)
    ON DUPLICATE KEY UPDATE Num = Num + p_num;
    INSERT INTO guildofferbouns (GuildID, UserID, BounsType, BounsNum, PointID, BounsTime)
    VALUES (p_guildID, p_userID, 2, p_bouns, 0, p_offerTime)
    ON DUPLICATE KEY UPDATE BounsNum = IFNULL(BounsNum, 0) + p_bouns;
    INSERT INTO guilduserbouns (GuildID, UserID, Bouns) VALUES (p_guildID, p_userID, p_bouns)
    ON DUPLICATE KEY UPDATE Bouns = IFNULL(Bouns, 0) + p_bouns;
    INSERT INTO guildofferlog (GuildID, UserID, OfferType, OfferID, OfferName, OfferNum, OfferTime)
    VALUES (p_guildID, p_userID, 2, p_goodsID, '', p_num, p_offerTime);
END$$

DROP PROCEDURE IF EXISTS xsp_SaveGuildGeneralSet$$
CREATE PROCEDURE xsp_SaveGuildGeneralSet(IN p_guildID INT, IN p_userID INT, IN p_generalName VARCHAR(50),
    IN p_forPointID INT, IN p_orderID INT, IN p_magicUse INT, IN p_leadSoldierID INT, IN p_leadSoldierNum INT)
BEGIN
    UPDATE guildgeneral SET ForPointID = p_forPointID, OrderID = p_orderID, MagicUse = p_magicUse,
        LeadSoldierID = p_leadSoldierID, LeadSoldierNum = p_leadSoldierNum
    WHERE GuildID = p_guildID AND UserID = p_userID AND GeneralName = p_generalName;
END$$

DROP PROCEDURE IF EXISTS xsp_SaveGuildSoldier$$
CREATE PROCEDURE xsp_SaveGuildSoldier(IN p_guildID INT, IN p_soldierID INT, IN p_num INT)
BEGIN
    INSERT INTO guildsoldier (GuildID, SoldierID, Num) VALUES (p_guildID, p_soldierID, p_num)
    ON DUPLICATE KEY UPDATE Num = p_num;
END$$

DROP PROCEDURE IF EXISTS xsp_SaveStrongPointRewardGet$$
CREATE PROCEDURE xsp_SaveStrongPointRewardGet(IN p_pointID INT, IN p_rewardGetTime DATETIME)
BEGIN
    UPDATE strongpointinfo SET RewardGetTime = p_rewardGetTime WHERE PointID = p_pointID;
END$$

-- A page (from 1) of the guild's offer log, newest first, then the number of entries.
DROP PROCEDURE IF EXISTS xsp_LoadGuildMemberOffer$$
CREATE PROCEDURE xsp_LoadGuildMemberOffer(IN p_guildID INT, IN p_pageNum INT, IN p_rowPerPage INT)
BEGIN
    DECLARE v_skip INT DEFAULT (p_pageNum - 1) * p_rowPerPage;
    SELECT UserID, OfferType, OfferID, OfferName, OfferNum, OfferTime FROM guildofferlog
    WHERE GuildID = p_guildID ORDER BY OfferTime DESC, LogID DESC LIMIT v_skip, p_rowPerPage;
    SELECT COUNT(*) AS Total FROM guildofferlog WHERE GuildID = p_guildID;
END$$

-- The member's award for the point fight at p_pointFightTime, marked received; @ret 1 when there is none
-- left to receive.
DROP PROCEDURE IF EXISTS xsp_ReceivePointFightAward$$
CREATE PROCEDURE xsp_ReceivePointFightAward(IN p_pointID INT, IN p_guildID INT, IN p_userID INT,
    IN p_pointFightTime DATETIME)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pointfightawardinfo WHERE PointID = p_pointID AND GuildID = p_guildID
                   AND UserID = p_userID AND PointFightTime = p_pointFightTime AND Received = 0) THEN
        SET @ret = 1;
    ELSE
        SELECT PartInMode, Bouns, `Rank` FROM pointfightawardinfo WHERE PointID = p_pointID AND GuildID = p_guildID
            AND UserID = p_userID AND PointFightTime = p_pointFightTime AND Received = 0 LIMIT 1;
        UPDATE pointfightawardinfo SET Received = 1 WHERE PointID = p_pointID AND GuildID = p_guildID
            AND UserID = p_userID AND PointFightTime = p_pointFightTime;
    END IF;
END$$

-- Bonus goods: @ret 1 too little bonus, 2 the week's limit, 3 the day's limit (strongpointbounsgoodsinfo);
-- else the bonus is paid, the goods go to p_receiveUserID's bag and the buy is logged.
DROP PROCEDURE IF EXISTS xsp_BuyGoodsUseBouns$$
CREATE PROCEDURE xsp_BuyGoodsUseBouns(IN p_guildID INT, IN p_userID INT, IN p_receiveUserID INT, IN p_goodsID INT,
    IN p_buyNum INT, IN p_moneyConsume INT, IN p_buyTime DATETIME, OUT p_leftMoney INT, OUT p_buyNumWeek INT,
    OUT p_buyNumToday INT)
BEGIN
    DECLARE v_bouns INT DEFAULT 0;
    DECLARE v_weekLimit INT DEFAULT 0;
    DECLARE v_dayLimit INT DEFAULT 0;
    SELECT IFNULL(MAX(Bouns), 0) INTO v_bouns FROM guilduserbouns WHERE GuildID = p_guildID AND UserID = p_userID;
    SELECT IFNULL(MAX(WeekLimitNum), 0), IFNULL(MAX(DayLimitNum), 0) INTO v_weekLimit, v_dayLimit
    FROM strongpointbounsgoodsinfo WHERE GoodsID = p_goodsID;
    SELECT IFNULL(SUM(BuyNum), 0) INTO p_buyNumWeek FROM guildbounsbuylog
    WHERE UserID = p_userID AND GoodsID = p_goodsID AND YEARWEEK(BuyTime, 1) = YEARWEEK(p_buyTime, 1);
    SELECT IFNULL(SUM(BuyNum), 0) INTO p_buyNumToday FROM guildbounsbuylog
    WHERE UserID = p_userID AND GoodsID = p_goodsID AND DATE(BuyTime) = DATE(p_buyTime);
    SET p_leftMoney = v_bouns;
    IF v_bouns < p_moneyConsume THEN
        SET @ret = 1;
    ELSEIF v_weekLimit > 0 AND p_buyNumWeek + p_buyNum > v_weekLimit THEN
        SET @ret = 2;
    ELSEIF v_dayLimit > 0 AND p_buyNumToday + p_buyNum > v_dayLimit THEN
        SET @ret = 3;
    ELSE
        UPDATE guilduserbouns SET Bouns = Bouns - p_moneyConsume WHERE GuildID = p_guildID AND UserID = p_userID;
        INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum, ReceiptTime)
        VALUES (p_receiveUserID, p_goodsID, p_buyNum, 0, p_buyTime)
        ON DUPLICATE KEY UPDATE Num = Num + p_buyNum, ReceiptTime = p_buyTime;
        INSERT INTO guildbounsbuylog (GuildID, UserID, GoodsID, BuyNum, Bouns, BuyTime)
        VALUES (p_guildID, p_userID, p_goodsID, p_buyNum, p_moneyConsume, p_buyTime);
        SET p_leftMoney = v_bouns - p_moneyConsume;
        SET p_buyNumWeek = p_buyNumWeek + p_buyNum;
        SET p_buyNumToday = p_buyNumToday + p_buyNum;
    END IF;
END$$

-- One small round's report of a beachhead battle (SingleBeachheadBattle.DealFightInfoReport); the
-- report is either text or compressed bytes, the other one empty (LoadPointFightReprot reads both).
DROP PROCEDURE IF EXISTS xspz_SavePointFightReportRecord$$
CREATE PROCEDURE xspz_SavePointFightReportRecord(IN p_PointID INT, IN p_RoundNum INT, IN p_RoundID INT,
    IN p_SRoundID INT, IN p_Type INT, IN p_LeftMainGuild VARCHAR(50), IN p_LeftGuildName VARCHAR(50),
    IN p_LeftIsWin INT, IN p_RightMainGuild VARCHAR(50), IN p_RightGuildName VARCHAR(50),
    IN p_content MEDIUMTEXT, IN p_blobContent MEDIUMBLOB, IN p_RecordTime DATETIME)
BEGIN
    INSERT INTO pointfightinforecord (PointID, RoundNum, RoundID, SRoundID, Type, LeftMainGuild, LeftGuildName,
        LeftIsWin, RightMainGuild, RightGuildName, Reprot, ReprotStr, RecordTime)
    VALUES (p_PointID, p_RoundNum, p_RoundID, p_SRoundID, p_Type, p_LeftMainGuild, p_LeftGuildName,
        p_LeftIsWin, p_RightMainGuild, p_RightGuildName, IFNULL(p_blobContent, ''), IFNULL(p_content, ''), p_RecordTime);
END$$

DELIMITER ;
