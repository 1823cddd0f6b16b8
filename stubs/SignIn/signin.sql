-- Stand-in for another server's sign-in service: the web account database (Proc_Account_Check,
-- Proc_Account_Check_New) and the card database (Proc_card) that the game server's Web and Card
-- database queues call (src/Config/GameServer.exe.xml points both at `gameserver_signin`).
-- It keeps web accounts and cards in two tables and checks what it is given; accounts are made
-- on the web site of that service, here by the rows below.
-- Loaded by db/setup.sh after the game database (it creates its own database and grants it to the
-- user `gameserver`); the parameters are the MySQL ones of DbAccessItemGen.GenWebUserLoginItem,
-- GenWebUserLoginItemOld and DbAccessItemGen.GenSaveWebExchangeNewCardItem, in their order.
-- Out parameters: ConfigInfo.IsOccurCardID = 0 (the default) passes the card id between the nick
-- name and the recommender.

CREATE DATABASE IF NOT EXISTS gameserver_signin CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
GRANT ALL PRIVILEGES ON gameserver_signin.* TO 'gameserver'@'localhost';
GRANT ALL PRIVILEGES ON gameserver_signin.* TO 'gameserver'@'127.0.0.1';
USE gameserver_signin;

CREATE TABLE IF NOT EXISTS webaccount (
    AccountName VARCHAR(50) NOT NULL,
    AccountPwd VARCHAR(64) NOT NULL,
    NickName VARCHAR(30) NOT NULL DEFAULT '',
    CardID VARCHAR(20) NOT NULL DEFAULT '',
    Recommender VARCHAR(30) NOT NULL DEFAULT '',
    LastServerName VARCHAR(50) NOT NULL DEFAULT '',
    LastRancode VARCHAR(64) NOT NULL DEFAULT '',
    LastLoginTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (AccountName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A card gives a box (goods chest) and a coupon; it can be used once.
CREATE TABLE IF NOT EXISTS card (
    CardID VARCHAR(50) NOT NULL,
    Box INT NOT NULL DEFAULT 0,
    CouponsID INT NOT NULL DEFAULT 0,
    AccountName VARCHAR(50) NOT NULL DEFAULT '',
    IpAddress VARCHAR(50) NOT NULL DEFAULT '',
    ActivTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (CardID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT IGNORE INTO webaccount (AccountName, AccountPwd, NickName, CardID, Recommender) VALUES
    ('webplayer1', 'e10adc3949ba59abbe56e057f20f883e', 'Web Player 1', '', ''),
    ('webplayer2', 'e10adc3949ba59abbe56e057f20f883e', 'Web Player 2', '', 'webplayer1');

INSERT IGNORE INTO card (CardID, Box, CouponsID) VALUES
    ('CARD-0001', 1, 1), ('CARD-0002', 1, 1), ('CARD-0003', 1, 2);

DELIMITER $$

-- RetValue: 0 = the account and password are right, 1 = no such account, 2 = wrong password.
DROP PROCEDURE IF EXISTS Proc_Account_Check_New $$
CREATE PROCEDURE Proc_Account_Check_New(p_Accountname VARCHAR(50), p_AccountPwd VARCHAR(64), p_ServerName VARCHAR(50),
    p_Rancode VARCHAR(64), OUT p_RetPassword VARCHAR(64), OUT p_NickName VARCHAR(30), OUT p_CardID VARCHAR(20),
    OUT p_Recommender VARCHAR(30), OUT p_RetValue INT)
BEGIN
    DECLARE v_pwd VARCHAR(64) DEFAULT NULL;
    SET p_RetPassword = '', p_NickName = '', p_CardID = '', p_Recommender = '';
    SELECT AccountPwd INTO v_pwd FROM webaccount WHERE AccountName = p_Accountname;
    IF v_pwd IS NULL THEN
        SET p_RetValue = 1;
    ELSEIF v_pwd <> IFNULL(p_AccountPwd, '') THEN
        SET p_RetValue = 2;
    ELSE
        SELECT AccountPwd, NickName, CardID, Recommender INTO p_RetPassword, p_NickName, p_CardID, p_Recommender
        FROM webaccount WHERE AccountName = p_Accountname;
        UPDATE webaccount SET LastServerName = IFNULL(p_ServerName, ''), LastRancode = IFNULL(p_Rancode, ''),
            LastLoginTime = NOW()
        WHERE AccountName = p_Accountname;
        SET p_RetValue = 0;
    END IF;
END $$

-- The older check, without the random code and the password back.
DROP PROCEDURE IF EXISTS Proc_Account_Check $$
CREATE PROCEDURE Proc_Account_Check(p_Accountname VARCHAR(50), p_AccountPwd VARCHAR(64), p_ServerName VARCHAR(50),
    OUT p_NickName VARCHAR(30), OUT p_CardID VARCHAR(20), OUT p_Recommender VARCHAR(30), OUT p_RetValue INT)
BEGIN
    DECLARE v_pwd VARCHAR(64);
    CALL Proc_Account_Check_New(p_Accountname, p_AccountPwd, p_ServerName, '', v_pwd, p_NickName, p_CardID,
        p_Recommender, p_RetValue);
END $$

-- A card used by an account: RetValue 0 = done (RetBox, RetCouponsID = what it gives), 1 = no such
-- card, 2 = the card was used already.
DROP PROCEDURE IF EXISTS Proc_card $$
CREATE PROCEDURE Proc_card(p_AccountName VARCHAR(50), p_CardID VARCHAR(50), p_IpAddress VARCHAR(50),
    p_ActivTime DATETIME, OUT p_RetValue INT, OUT p_RetBox INT, OUT p_RetCouponsID INT)
BEGIN
    DECLARE v_account VARCHAR(50) DEFAULT NULL;
    SET p_RetBox = 0, p_RetCouponsID = 0;
    SELECT AccountName INTO v_account FROM card WHERE CardID = p_CardID;
    IF v_account IS NULL THEN
        SET p_RetValue = 1;
    ELSEIF v_account <> '' THEN
        SET p_RetValue = 2;
    ELSE
        UPDATE card SET AccountName = p_AccountName, IpAddress = IFNULL(p_IpAddress, ''), ActivTime = p_ActivTime
        WHERE CardID = p_CardID AND AccountName = '';
        SELECT Box, CouponsID INTO p_RetBox, p_RetCouponsID FROM card WHERE CardID = p_CardID;
        SET p_RetValue = 0;
    END IF;
END $$

DELIMITER ;
