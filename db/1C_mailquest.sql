-- Mail, report and quest jobs (Mail, ReportTable, QuestTable and the fights that write reports).
-- Loaded after db/01..03; reuses mail, mailattachments, report, questuserdata and citysoldierinfo.

-- The online-time rewards (QuestTable.OnGetHortation / OnCompleteHortation): the low reward of each of
-- the 5 slots (8756..8760 for vip 0, 8751..8755 otherwise) and the high reward by official level
-- band (8761..8765); class 8 = Cimelia.
INSERT INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType, CanPresent) VALUES
    (8751, 'BoundIngotS5', 8, 0, 0, 0, 0, 0), (8752, 'BoundIngotS30', 8, 0, 0, 0, 0, 0),
    (8753, 'BoundIngotM5', 8, 0, 0, 0, 0, 0), (8754, 'BoundIngotM10', 8, 0, 0, 0, 0, 0),
    (8755, 'BoundIngotM20', 8, 0, 0, 0, 0, 0), (8756, 'SilverIngotS5', 8, 0, 0, 0, 0, 0),
    (8757, 'SilverIngotS30', 8, 0, 0, 0, 0, 0), (8758, 'SilverIngotM5', 8, 0, 0, 0, 0, 0),
    (8759, 'SilverIngotM10', 8, 0, 0, 0, 0, 0), (8760, 'SilverIngotM20', 8, 0, 0, 0, 0, 0),
    (8761, 'OnlineChest1', 8, 0, 0, 0, 0, 0), (8762, 'OnlineChest2', 8, 0, 0, 0, 0, 0),
    (8763, 'OnlineChest3', 8, 0, 0, 0, 0, 0), (8764, 'OnlineChest4', 8, 0, 0, 0, 0, 0),
    (8765, 'OnlineChest5', 8, 0, 0, 0, 0, 0);

DELIMITER $$

-- Mail.OnReadMail_old (DbAccessItemGen.GenSaveMailStatusItem): the letter's EnumLetterStatus.
DROP PROCEDURE IF EXISTS xsp_SaveMailStatus $$
CREATE PROCEDURE xsp_SaveMailStatus(p_id INT, p_status INT)
BEGIN
    UPDATE mail SET status = p_status WHERE id = p_id;
END $$

-- Mail.OnPick: the attachments are in the bag now; the letter keeps the Picked status.
DROP PROCEDURE IF EXISTS xsp_DeleteMailAttachments $$
CREATE PROCEDURE xsp_DeleteMailAttachments(p_id INT)
BEGIN
    DELETE FROM mailattachments WHERE id = p_id;
    UPDATE mail SET status = 1 WHERE id = p_id;
END $$

-- ReportTable.AddReport (the fights, spies, gathers ... of the armies): [0][0] = the new report id.
DROP PROCEDURE IF EXISTS xsp_AddReport $$
CREATE PROCEDURE xsp_AddReport(p_userid INT, p_category VARCHAR(50), p_title VARCHAR(255), p_start VARCHAR(100),
    p_startPos VARCHAR(50), p_occur VARCHAR(100), p_occurPos VARCHAR(50), p_content MEDIUMTEXT, p_blobContent MEDIUMBLOB)
BEGIN
    INSERT INTO report (userId, category, title, start, startPos, occur, occurPos, content, blobContent, createTime)
    VALUES (p_userid, IFNULL(p_category, ''), IFNULL(p_title, ''), IFNULL(p_start, ''), IFNULL(p_startPos, ''),
            IFNULL(p_occur, ''), IFNULL(p_occurPos, ''), p_content, p_blobContent, NOW());
    SELECT LAST_INSERT_ID() AS reportId;
END $$

-- ReportTable.OnReadReport (GenGetReportItem, finished by OnSaveReadReportFinish): the user's report
-- is read now; returns it (Report).
DROP PROCEDURE IF EXISTS xsp_GetReportByUser $$
CREATE PROCEDURE xsp_GetReportByUser(p_userid INT, p_reportid INT)
BEGIN
    UPDATE report SET readTime = NOW() WHERE reportId = p_reportid AND userId = p_userid;
    SELECT reportId, userId, category, title, start, startPos, occur, occurPos, createTime, readTime
    FROM report WHERE reportId = p_reportid AND userId = p_userid;
END $$

-- QuestTable (accept, finish, fail of a quest): one UserQuest row.
DROP PROCEDURE IF EXISTS xsp_SaveUserQuest $$
CREATE PROCEDURE xsp_SaveUserQuest(p_userId INT, p_questId INT, p_status INT, p_acceptTime DATETIME,
    p_lastFinishTime DATETIME, p_finishCount INT, p_lastFailTime DATETIME, p_failCount INT)
BEGIN
    INSERT INTO questuserdata (userId, questId, status, acceptTime, lastFinishTime, finishCount, lastFailTime, failCount)
    VALUES (p_userId, p_questId, p_status, p_acceptTime, p_lastFinishTime, p_finishCount, p_lastFailTime, p_failCount)
    ON DUPLICATE KEY UPDATE status = VALUES(status), acceptTime = VALUES(acceptTime),
        lastFinishTime = VALUES(lastFinishTime), finishCount = VALUES(finishCount),
        lastFailTime = VALUES(lastFailTime), failCount = VALUES(failCount);
END $$

-- QuestTable.FinishQuest, an NPC (soldier) reward: the soldiers join the city's held soldiers.
DROP PROCEDURE IF EXISTS xsp_SaveSoldierForQuest $$
CREATE PROCEDURE xsp_SaveSoldierForQuest(p_cityID INT, p_soldierID SMALLINT, p_recruitNum INT)
BEGIN
    INSERT INTO citysoldierinfo (CityID, SoldierID, Num) VALUES (p_cityID, p_soldierID, p_recruitNum)
    ON DUPLICATE KEY UPDATE Num = Num + VALUES(Num);
END $$

-- QuestTable (a gift-certificate reward, or a condition that consumes them; DbAccessItemGen.GenAddGiftItem)
-- and DbAccess.AddGift: p_gift (negative to take) joins alluser.GiftCertificate; p_type is the
-- MoneyLogOp. Code 1: fewer gift certificates than would be taken.
DROP PROCEDURE IF EXISTS xsp_AddGift $$
CREATE PROCEDURE xsp_AddGift(p_userid INT, p_gift INT, p_type INT)
BEGIN
    IF (SELECT GiftCertificate FROM alluser WHERE UserID = p_userid) + p_gift < 0 THEN
        SET @ret = 1;
    ELSE
        UPDATE alluser SET GiftCertificate = GiftCertificate + p_gift WHERE UserID = p_userid;
    END IF;
END $$

DELIMITER ;
