-- The GM tool's and the pay server's requests (FengShenNetwork.Gm.cs). Loaded after db/01..03;
-- reuses alluser, emperorinfo, gmuser, bulletininfo, report, guildreport, onlineuser,
-- onlineuserhistory, playerbaggoodsinfo and goodsinfo, and the procedures xsp_ReceiptBagGoodsByAccount
-- (db/15_mall.sql) and xsp_SaveReleaseCaptivedGeneral (db/12_general.sql).

-- The pay server's orders (xspp_SavePlayerPayLog / xspp_UpdatePlayerPayStatus); an order is
-- taken once (pay type, source, order id).
DROP TABLE IF EXISTS playerpaylog;
CREATE TABLE playerpaylog (
    ID INT NOT NULL AUTO_INCREMENT,
    PayType INT NOT NULL,
    UserFrom VARCHAR(100) NOT NULL DEFAULT '',
    OrderID VARCHAR(100) NOT NULL,
    Account VARCHAR(50) NOT NULL,
    Amount INT NOT NULL DEFAULT 0,
    Status INT NOT NULL DEFAULT -1,                       -- -1 = taken, not yet credited; else the reply's status
    CreateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdateTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (ID),
    UNIQUE KEY ux_playerpaylog_order (PayType, UserFrom, OrderID),
    KEY ix_playerpaylog_account (Account)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Every credit to an account (xspz_Recharge).
DROP TABLE IF EXISTS rechargelog;
CREATE TABLE rechargelog (
    ID INT NOT NULL AUTO_INCREMENT,
    ServerName VARCHAR(50) NOT NULL DEFAULT '',
    LoginName VARCHAR(50) NOT NULL,
    Money INT NOT NULL DEFAULT 0,
    Gift INT NOT NULL DEFAULT 0,
    Type INT NOT NULL DEFAULT 0,
    Times DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    ByWeb INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID),
    KEY ix_rechargelog_login (LoginName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The GM's switches that outlive a restart (FengShenNetwork.DealGmJobs loads them): ShutdownTime
-- ('yyyy-MM-dd HH:mm:ss'), ConsumeGoodsInWorldChat ('1' / '0').
DROP TABLE IF EXISTS gmsetting;
CREATE TABLE gmsetting (
    Name VARCHAR(50) NOT NULL,
    Value VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DELIMITER $$

DROP PROCEDURE IF EXISTS xsp_LoadGmSetting $$
CREATE PROCEDURE xsp_LoadGmSetting()
BEGIN
    SELECT Name, Value FROM gmsetting;
END $$

DROP PROCEDURE IF EXISTS xsp_SaveGmSetting $$
CREATE PROCEDURE xsp_SaveGmSetting(p_name VARCHAR(50), p_value VARCHAR(255))
BEGIN
    INSERT INTO gmsetting (Name, Value) VALUES (p_name, IFNULL(p_value, ''))
    ON DUPLICATE KEY UPDATE Value = VALUES(Value);
END $$

-- Gen.5 GenSaveBulletinInfoItem: a bulletin the GM issued.
DROP PROCEDURE IF EXISTS xsp_SaveBulletinInfo $$
CREATE PROCEDURE xsp_SaveBulletinInfo(p_BulletinID INT, p_Context VARCHAR(1024), p_StartTime DATETIME, p_EndTime DATETIME,
    p_SendInterval INT, p_IssueTime DATETIME, p_IssueGm VARCHAR(50))
BEGIN
    INSERT INTO bulletininfo (BulletinID, IssueTime, IssueGm, Context, StartTime, EndTime, SendInterval)
    VALUES (p_BulletinID, p_IssueTime, p_IssueGm, p_Context, p_StartTime, p_EndTime, p_SendInterval)
    ON DUPLICATE KEY UPDATE IssueTime = VALUES(IssueTime), IssueGm = VALUES(IssueGm), Context = VALUES(Context),
        StartTime = VALUES(StartTime), EndTime = VALUES(EndTime), SendInterval = VALUES(SendInterval);
END $$

-- Gen.5 GenRemoveBulletinInfoItem.
DROP PROCEDURE IF EXISTS xsp_RemoveBulletinInfo $$
CREATE PROCEDURE xsp_RemoveBulletinInfo(p_BulletinID INT)
BEGIN
    DELETE FROM bulletininfo WHERE BulletinID = p_BulletinID;
END $$

-- Gen.5 GenSaveForbidChatItem: the chat ban of the emperor's account (0 minutes lifts it, a
-- negative count is for ever). Code 1: no such emperor.
DROP PROCEDURE IF EXISTS xsp_SaveForbidChat $$
CREATE PROCEDURE xsp_SaveForbidChat(p_emperorName VARCHAR(50), p_startTime DATETIME, p_forbidMinutes INT)
BEGIN
    DECLARE v_userID INT DEFAULT NULL;
    SELECT UserID INTO v_userID FROM emperorinfo WHERE EmperorName = p_emperorName AND IsNPC = 0 LIMIT 1;
    IF v_userID IS NULL THEN
        SET @ret = 1;
    ELSE
        UPDATE alluser SET ForbidChatStartTime = p_startTime, ForbidChatMinutes = p_forbidMinutes WHERE UserID = v_userID;
    END IF;
END $$

-- Gen.8 DoRecharge: money and gift certificates credited to the account. ResultValut: 0 = done,
-- 1 = no such account, 3 = a negative amount.
DROP PROCEDURE IF EXISTS xspz_Recharge $$
CREATE PROCEDURE xspz_Recharge(p_SeverName VARCHAR(50), p_LoginName VARCHAR(50), p_Money INT, p_Gift INT, p_Type INT,
    p_Times DATETIME, p_ByWeb INT, OUT ResultValut INT)
BEGIN
    IF p_Money < 0 OR p_Gift < 0 THEN
        SET ResultValut = 3;
    ELSEIF NOT EXISTS (SELECT 1 FROM alluser WHERE LoginName = p_LoginName) THEN
        SET ResultValut = 1;
    ELSE
        UPDATE alluser SET Money = Money + p_Money, GiftCertificate = GiftCertificate + p_Gift WHERE LoginName = p_LoginName;
        INSERT INTO rechargelog (ServerName, LoginName, Money, Gift, Type, Times, ByWeb)
        VALUES (IFNULL(p_SeverName, ''), p_LoginName, p_Money, p_Gift, p_Type, p_Times, p_ByWeb);
        SET ResultValut = 0;
    END IF;
END $$

-- Gen.2 GenGetMoneyAndGiftCertificateItem: the account's money as saved.
DROP PROCEDURE IF EXISTS xsp_GetMoney $$
CREATE PROCEDURE xsp_GetMoney(p_userid INT)
BEGIN
    SELECT Money, GiftCertificate FROM alluser WHERE UserID = p_userid;
END $$

-- Gen.8 DoPresendGoods: p_num of the goods into the account's bag (p_bygift: bought with gift
-- certificates). Code 1: no such account, 2: no such goods.
DROP PROCEDURE IF EXISTS xspz_PresendGoods $$
CREATE PROCEDURE xspz_PresendGoods(p_loginname VARCHAR(50), p_goodsid INT, p_num INT, p_bygift INT)
BEGIN
    DECLARE v_userID INT DEFAULT NULL;
    SELECT UserID INTO v_userID FROM alluser WHERE LoginName = p_loginname;
    IF v_userID IS NULL THEN
        SET @ret = 1;
    ELSEIF p_num <= 0 OR NOT EXISTS (SELECT 1 FROM goodsinfo WHERE GoodsID = p_goodsid) THEN
        SET @ret = 2;
    ELSE
        INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum)
        VALUES (v_userID, p_goodsid, p_num, IF(p_bygift = 1, p_num, 0))
        ON DUPLICATE KEY UPDATE Num = Num + VALUES(Num), GiftCertificateBuyNum = GiftCertificateBuyNum + VALUES(GiftCertificateBuyNum);
    END IF;
END $$

-- Gen.8 SavePlayerPayLog: the order is taken. p_checkOrder 0 = refuse an order taken before
-- (code 2); code 1: no such account.
DROP PROCEDURE IF EXISTS xspp_SavePlayerPayLog $$
CREATE PROCEDURE xspp_SavePlayerPayLog(p_payType INT, p_userFrom VARCHAR(100), p_orderId VARCHAR(100), p_account VARCHAR(50),
    p_amount INT, p_checkOrder BIT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM alluser WHERE LoginName = p_account) THEN
        SET @ret = 1;
    ELSEIF p_checkOrder = 0 AND EXISTS (SELECT 1 FROM playerpaylog WHERE PayType = p_payType AND UserFrom = IFNULL(p_userFrom, '') AND OrderID = p_orderId) THEN
        SET @ret = 2;
    ELSE
        INSERT INTO playerpaylog (PayType, UserFrom, OrderID, Account, Amount)
        VALUES (p_payType, IFNULL(p_userFrom, ''), p_orderId, p_account, p_amount)
        ON DUPLICATE KEY UPDATE Account = VALUES(Account), Amount = VALUES(Amount), Status = -1;
    END IF;
END $$

-- Gen.8 UpdatePlayerPayStatus: the status the order's reply carried.
DROP PROCEDURE IF EXISTS xspp_UpdatePlayerPayStatus $$
CREATE PROCEDURE xspp_UpdatePlayerPayStatus(p_payType INT, p_userFrom VARCHAR(100), p_orderId VARCHAR(100), p_account VARCHAR(50),
    p_status INT)
BEGIN
    UPDATE playerpaylog SET Status = p_status, UpdateTime = NOW()
    WHERE PayType = p_payType AND UserFrom = IFNULL(p_userFrom, '') AND OrderID = p_orderId AND Account = p_account;
END $$

-- Gen.8 CheckAccount: code 0 = the account exists on this server, 1 = not.
DROP PROCEDURE IF EXISTS xspp_CheckAccount $$
CREATE PROCEDURE xspp_CheckAccount(p_account VARCHAR(50))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM alluser WHERE LoginName = p_account) THEN
        SET @ret = 1;
    END IF;
END $$

-- GM OnDelOfflineReports: the reports of the players offline since before p_before (and not
-- online now).
DROP PROCEDURE IF EXISTS xsp_GmDelOfflineReports $$
CREATE PROCEDURE xsp_GmDelOfflineReports(p_before DATETIME)
BEGIN
    DELETE r FROM report AS r
    JOIN (SELECT UserID, MAX(LogoutTime) AS LastLogout FROM onlineuserhistory GROUP BY UserID) AS h ON h.UserID = r.userId
    WHERE h.LastLogout < p_before AND NOT EXISTS (SELECT 1 FROM onlineuser AS o WHERE o.UserID = r.userId);
END $$

-- GM OnDelOutTimeReports: the reports and guild reports made before p_before.
DROP PROCEDURE IF EXISTS xsp_GmDelOutTimeReports $$
CREATE PROCEDURE xsp_GmDelOutTimeReports(p_before DATETIME)
BEGIN
    DELETE FROM report WHERE createTime <= p_before;
    DELETE FROM guildreport WHERE createTime <= p_before;
END $$

DELIMITER ;
