-- City and emperor operations (FengShenNetwork.Oper.cs) and the goods world chat uses up
-- (FengShenNetwork.Chat.cs). Loaded after db/01..03; reuses emperorinfo, alluser, cityinfo,
-- citygeneralinfo, citydepotsaverate, cityenslaveinfo and playerbaggoodsinfo.

-- The horn a world chat uses up while ConfigInfo.ConsumeGoodsInWorldChat is set
-- (FengShenNetwork.WorldChatGoodsID; class 8 = Cimelia).
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType, CanPresent) VALUES
    (9001, 'WorldChatHorn', 8, 10, 1, 1, 0, 1);

-- The cards exchanged in this game (xsp_SaveExchangeNewCard).
DROP TABLE IF EXISTS exchangenewcard;
CREATE TABLE exchangenewcard (
    CardNo VARCHAR(32) NOT NULL,
    UserID INT NOT NULL,
    ExchangeTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    PresentGoodsChestID INT NOT NULL DEFAULT 0,
    PresentGiftCertificate INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CardNo),
    KEY ix_exchangenewcard_user (UserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DELIMITER $$

-- DbAccessItemGenCity.GenSaveEmperorNameItem: the emperor's name, and the shown name of his own
-- general (none: '').
DROP PROCEDURE IF EXISTS xsp_SaveEmperorName $$
CREATE PROCEDURE xsp_SaveEmperorName(p_userID INT, p_emperorName VARCHAR(50), p_emperorGeneralName VARCHAR(50))
BEGIN
    UPDATE emperorinfo SET EmperorName = p_emperorName WHERE UserID = p_userID;
    IF ROW_COUNT() = 0 AND NOT EXISTS (SELECT 1 FROM emperorinfo WHERE UserID = p_userID) THEN
        SET @ret = 1;
    ELSEIF p_emperorGeneralName <> '' THEN
        UPDATE citygeneralinfo SET ShowName = p_emperorName WHERE Name = p_emperorGeneralName;
    END IF;
END $$

-- DbAccessItemGenCity.GenSaveFlagNameItem.
DROP PROCEDURE IF EXISTS xsp_SaveFlagName $$
CREATE PROCEDURE xsp_SaveFlagName(p_userID INT, p_flagName VARCHAR(50))
BEGIN
    UPDATE emperorinfo SET FlagName = p_flagName WHERE UserID = p_userID;
END $$

-- DbAccessItemGenCity.GenSavePlayerStatusItem: the status and its end; p_consumeMoney is paid from
-- the account (code 1 when it lacks the money) and p_leftMoney returns what is left.
DROP PROCEDURE IF EXISTS xsp_SavePlayerStatus $$
CREATE PROCEDURE xsp_SavePlayerStatus(p_userID INT, p_playerStatus INT, p_num INT, p_playerStatusEndTime DATETIME,
    p_consumeMoney INT, OUT p_leftMoney INT)
BEGIN
    SELECT Money INTO p_leftMoney FROM alluser WHERE UserID = p_userID;
    IF p_leftMoney IS NULL OR p_leftMoney < p_consumeMoney THEN
        SET @ret = 1;
    ELSE
        UPDATE alluser SET Money = Money - p_consumeMoney WHERE UserID = p_userID;
        SET p_leftMoney = p_leftMoney - p_consumeMoney;
        UPDATE emperorinfo SET PlayerStatus = p_playerStatus, PlayerStatusEndTime = p_playerStatusEndTime
        WHERE UserID = p_userID;
    END IF;
END $$

-- DbAccessItemGen.GenSaveCityNameItem.
DROP PROCEDURE IF EXISTS xsp_SaveCityName $$
CREATE PROCEDURE xsp_SaveCityName(p_cityID INT, p_cityName VARCHAR(50))
BEGIN
    UPDATE cityinfo SET CityName = p_cityName WHERE CityID = p_cityID;
END $$

-- DbAccessItemGen.GenSaveCityDepotSaveRateItem: one row for each resource (EnumNamed Food 5,
-- Wood 6, Stone 7, Iron 8).
DROP PROCEDURE IF EXISTS xsp_SaveCityDepotSaveRate $$
CREATE PROCEDURE xsp_SaveCityDepotSaveRate(p_cityID INT, p_foodSaveRate INT, p_woodSaveRate INT,
    p_stoneSaveRate INT, p_ironSaveRate INT)
BEGIN
    INSERT INTO citydepotsaverate (CityID, ResourceNamedID, SaveRate)
    VALUES (p_cityID, 5, p_foodSaveRate), (p_cityID, 6, p_woodSaveRate), (p_cityID, 7, p_stoneSaveRate),
        (p_cityID, 8, p_ironSaveRate)
    ON DUPLICATE KEY UPDATE SaveRate = VALUES(SaveRate);
END $$

-- DbAccessItemGen.GenSaveFeudNameItem: the feud name of a vassal city of the laird's city.
DROP PROCEDURE IF EXISTS xsp_SaveFeudName $$
CREATE PROCEDURE xsp_SaveFeudName(p_cityID INT, p_enslavedCityID INT, p_newFeudName VARCHAR(50))
BEGIN
    UPDATE cityenslaveinfo SET FeudName = p_newFeudName WHERE CityID = p_enslavedCityID AND LairdCityID = p_cityID;
END $$

-- DbAccessItemGen.GenSaveExchangeNewCardItem: records the exchange and gives the player the goods
-- chest (one, into the bag) and the gift certificates.
DROP PROCEDURE IF EXISTS xsp_SaveExchangeNewCard $$
CREATE PROCEDURE xsp_SaveExchangeNewCard(p_userID INT, p_cardNo VARCHAR(32), p_exchangeTime DATETIME,
    p_presentGoodsChestID INT, p_presentGiftCertificate INT)
BEGIN
    IF EXISTS (SELECT 1 FROM exchangenewcard WHERE CardNo = p_cardNo) THEN
        SET @ret = 1;
    ELSE
        INSERT INTO exchangenewcard (CardNo, UserID, ExchangeTime, PresentGoodsChestID, PresentGiftCertificate)
        VALUES (p_cardNo, p_userID, p_exchangeTime, p_presentGoodsChestID, p_presentGiftCertificate);
        IF p_presentGoodsChestID > 0 THEN
            INSERT INTO playerbaggoodsinfo (UserID, GoodsID, Num, GiftCertificateBuyNum)
            VALUES (p_userID, p_presentGoodsChestID, 1, 0)
            ON DUPLICATE KEY UPDATE Num = Num + 1;
        END IF;
        UPDATE alluser SET GiftCertificate = GiftCertificate + p_presentGiftCertificate WHERE UserID = p_userID;
    END IF;
END $$

DELIMITER ;
