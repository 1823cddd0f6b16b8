-- Misc group: resource deals of the market (Merchant). The rankings (xsp_GetAllRank, xsp_GuildSort,
-- xsp_HeroSortBy*, xsp_CitySortBy*), the deal loads (xsp_GetAllDeal, xsp_DealInfo) and the friend
-- table (useritem) are in db/02_state.sql.

DELIMITER $$

-- DbAccess.SaveDeal: a new offer (type 1) or the buyer's side of a deal (type 0); [0][0] = its id.
DROP PROCEDURE IF EXISTS xsp_DealSave $$
CREATE PROCEDURE xsp_DealSave(p_userid INT, p_cityid INT, p_resource INT, p_amount INT, p_price INT,
    p_dealtime DATETIME, p_maxdealseconds INT, p_status INT, p_guilddeal INT, p_type INT, p_relativeID INT)
BEGIN
    INSERT INTO deal (userID, cityID, resource, amount, price, dealTime, maxDealSeconds, status, guildDeal, type, relativeID)
    VALUES (p_userid, p_cityid, p_resource, p_amount, p_price, LEAST(p_dealtime, '9999-12-31 23:59:59'), p_maxdealseconds,
            p_status, p_guilddeal, p_type, p_relativeID);
    SELECT LAST_INSERT_ID() AS dealID;
END $$

-- DbAccess.ModifyDeal: an offer taken by a buyer (status 1, the buyer's deal as relative).
DROP PROCEDURE IF EXISTS xsp_DealModify $$
CREATE PROCEDURE xsp_DealModify(p_dealid INT, p_dealtime DATETIME, p_status INT, p_relativeID INT)
BEGIN
    UPDATE deal SET dealTime = p_dealtime, status = p_status, relativeID = p_relativeID WHERE dealID = p_dealid;
END $$

-- DbAccess.RemoveDeal: a cancelled offer, or both sides of a finished deal.
DROP PROCEDURE IF EXISTS xsp_DealRemove $$
CREATE PROCEDURE xsp_DealRemove(p_dealid INT)
BEGIN
    DELETE FROM deal WHERE dealID = p_dealid;
END $$

DELIMITER ;

-- The compass that speeds a resource deal up tenfold (Merchant.Accelerate, goods 4027; one is used).
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType, CanPresent)
VALUES (4027, 'Compass', 0, 10, 1, 1, 0, 1);
