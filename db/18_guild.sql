-- The guild group (src/FengShenServer/Game/GuildTable.cs, decoder src/GuildProtocolServer/GuildRequest):
-- the procedures its jobs reach that db/01..03 and db/1x lack. The tables are those of db/02_state.sql
-- (guild, guildmember, guildaudit, guildinvite, guildlog, guildlog2, guilddiplomatism, guildreport ...);
-- the given SQL of DbAccess.GuildUser.cs runs on them as it is. Return codes through SET @ret = <code>.

-- The guild skills of guildskillconfig (1 Drill, 2 Supply) are goods: OnGetGuildSkill shows their goods
-- class and OnMakeGuildSkill puts one in the member's bag when it is made.
INSERT IGNORE INTO goodsinfo (GoodsID, GoodsName, GoodsClass, Price, GiftCertificateBuy, BackPrice, UseType, CanPresent) VALUES
    (1, 'Drill', 0, 0, 0, 0, 0, 0),
    (2, 'Supply', 0, 0, 0, 0, 0, 0);

DELIMITER $$

-- DbAccess.GuildCreate (GuildTable.Create): the new guild, its row mapped to Guild. The creator is its
-- chairman; UserJoin adds him to the members afterwards. 1 = the name is taken.
DROP PROCEDURE IF EXISTS xsp_GuildCreate $$
CREATE PROCEDURE xsp_GuildCreate(p_userid INT, p_name VARCHAR(50), p_faction INT, guilderQQ VARCHAR(50))
BEGIN
    IF EXISTS (SELECT 1 FROM guild WHERE name = p_name) THEN
        SET @ret = 1;
    ELSE
        INSERT INTO guild (name, chairman, creator, guilderQQ, faction, elohimID, elohimLev, createTime)
        VALUES (p_name, p_userid, p_userid, IFNULL(guilderQQ, ''), p_faction, IF(p_faction = 1, 3, 1), 1, NOW());
        SELECT id, name, chairman, creator, guilderQQ, `rank`, exp, faction, elohimID, elohimFriendValue,
               elohimLev, brief, bulletin
        FROM guild WHERE id = LAST_INSERT_ID();
    END IF;
END $$

-- DbAccess.GuildAddMember (GuildTable.UserJoin): a user belongs to one guild at most.
DROP PROCEDURE IF EXISTS xsp_GuildAddMember $$
CREATE PROCEDURE xsp_GuildAddMember(p_guildid INT, p_userid INT, p_level INT)
BEGIN
    INSERT INTO guildmember (guildId, userId, level, joinTime) VALUES (p_guildid, p_userid, p_level, NOW())
    ON DUPLICATE KEY UPDATE guildId = p_guildid, level = p_level, joinTime = NOW();
END $$

-- DbAccess.GuildQuit (GuildTable.Quit, Fire).
DROP PROCEDURE IF EXISTS xsp_GuildQuit $$
CREATE PROCEDURE xsp_GuildQuit(p_guildid INT, p_userid INT)
BEGIN
    DELETE FROM guildmember WHERE guildId = p_guildid AND userId = p_userid;
END $$

-- DbAccess.GuildChangeLevel (ChangeLevel, GiveChairman, Revoke): the member's GuildLevel.
DROP PROCEDURE IF EXISTS xsp_GuildChangeLevel $$
CREATE PROCEDURE xsp_GuildChangeLevel(p_guildid INT, p_userid INT, p_level INT)
BEGIN
    UPDATE guildmember SET level = p_level WHERE guildId = p_guildid AND userId = p_userid;
END $$

-- DbAccess.GuildChangeChairman (GiveChairman).
DROP PROCEDURE IF EXISTS xsp_GuildChangeChairman $$
CREATE PROCEDURE xsp_GuildChangeChairman(p_guildid INT, p_userid INT)
BEGIN
    UPDATE guild SET chairman = p_userid WHERE id = p_guildid;
END $$

-- DbAccess.GuildModifyInfo (ModifyInfo).
DROP PROCEDURE IF EXISTS xsp_GuildModifyInfo $$
CREATE PROCEDURE xsp_GuildModifyInfo(p_guildid INT, p_name VARCHAR(50), p_brief VARCHAR(1024), p_bulletin VARCHAR(2048))
BEGIN
    UPDATE guild SET name = p_name, brief = IFNULL(p_brief, ''), bulletin = IFNULL(p_bulletin, '')
    WHERE id = p_guildid;
END $$

-- DbAccess.SaveEmperorGuild: the emperor's guild name and his EnumLeagueOfficialPos.
DROP PROCEDURE IF EXISTS xsp_SaveEmperorGuild $$
CREATE PROCEDURE xsp_SaveEmperorGuild(p_userid INT, p_guild VARCHAR(50), p_level INT)
BEGIN
    UPDATE emperorinfo SET League = IFNULL(p_guild, ''), LeagueOfficialPos = p_level WHERE UserID = p_userid;
END $$

-- Invitations (Invite, Cancel, InviteAccept, InviteReject; UserJoin and Quit clear them).
DROP PROCEDURE IF EXISTS xsp_GuildInvite $$
CREATE PROCEDURE xsp_GuildInvite(p_guildid INT, p_userid INT, p_inviteid INT)
BEGIN
    INSERT INTO guildinvite (guildId, userId, inviteId, inviteTime) VALUES (p_guildid, p_userid, p_inviteid, NOW())
    ON DUPLICATE KEY UPDATE inviteId = p_inviteid, inviteTime = NOW();
END $$

DROP PROCEDURE IF EXISTS xsp_GuildInviteRemove $$
CREATE PROCEDURE xsp_GuildInviteRemove(p_guildid INT, p_userid INT)
BEGIN
    DELETE FROM guildinvite WHERE guildId = p_guildid AND userId = p_userid;
END $$

DROP PROCEDURE IF EXISTS xsp_GuildClearInvite $$
CREATE PROCEDURE xsp_GuildClearInvite(p_userid INT)
BEGIN
    DELETE FROM guildinvite WHERE userId = p_userid;
END $$

DROP PROCEDURE IF EXISTS xsp_GuildClearGuildInvite $$
CREATE PROCEDURE xsp_GuildClearGuildInvite(p_guildid INT)
BEGIN
    DELETE FROM guildinvite WHERE guildId = p_guildid;
END $$

-- Applications (Apply, Accept, Reject, CancelAudit; UserJoin and Quit clear them).
-- xsp_GuildAuditRemove: 1 = there was no such application.
DROP PROCEDURE IF EXISTS xsp_GuildAuditApply $$
CREATE PROCEDURE xsp_GuildAuditApply(p_guildid INT, p_userid INT)
BEGIN
    INSERT INTO guildaudit (guildId, userId, createTime) VALUES (p_guildid, p_userid, NOW())
    ON DUPLICATE KEY UPDATE createTime = NOW();
END $$

DROP PROCEDURE IF EXISTS xsp_GuildAuditRemove $$
CREATE PROCEDURE xsp_GuildAuditRemove(p_guildid INT, p_userid INT)
BEGIN
    DELETE FROM guildaudit WHERE guildId = p_guildid AND userId = p_userid;
    IF ROW_COUNT() = 0 THEN
        SET @ret = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS xsp_GuildClearAudit $$
CREATE PROCEDURE xsp_GuildClearAudit(p_userid INT)
BEGIN
    DELETE FROM guildaudit WHERE userId = p_userid;
END $$

DROP PROCEDURE IF EXISTS xsp_GuildClearGuildAudit $$
CREATE PROCEDURE xsp_GuildClearGuildAudit(p_guildid INT)
BEGIN
    DELETE FROM guildaudit WHERE guildId = p_guildid;
END $$

-- Diplomacy (AddRelation, RemoveRelation): p_type = GuildDiplomatismType (0 friend, 1 neutral, 2 enemy).
DROP PROCEDURE IF EXISTS xsp_GuildAddRelation $$
CREATE PROCEDURE xsp_GuildAddRelation(p_guildid INT, p_relationid INT, p_type INT)
BEGIN
    INSERT INTO guilddiplomatism (guildId, relationId, type) VALUES (p_guildid, p_relationid, p_type)
    ON DUPLICATE KEY UPDATE type = p_type;
END $$

DROP PROCEDURE IF EXISTS xsp_GuildRemoveRelation $$
CREATE PROCEDURE xsp_GuildRemoveRelation(p_guildid INT, p_relationid INT, p_type INT)
BEGIN
    DELETE FROM guilddiplomatism WHERE guildId = p_guildid AND relationId = p_relationid AND type = p_type;
END $$

-- DbAccess.GuildAddLog (GuildTable.GuildAddLog): the guild log (read back as GuildLog name, logTime).
DROP PROCEDURE IF EXISTS xsp_GuildAddLog $$
CREATE PROCEDURE xsp_GuildAddLog(p_guildid INT, p_log VARCHAR(1024))
BEGIN
    INSERT INTO guildlog (guildId, name, logTime) VALUES (p_guildid, IFNULL(p_log, ''), NOW());
END $$

-- DbAccess.AddGuildHRLog (GuildTable.AddGuildHRLog): [0][0] = the new entry's id.
DROP PROCEDURE IF EXISTS xsp_AddGuildHRLog $$
CREATE PROCEDURE xsp_AddGuildHRLog(p_guildid INT, p_log VARCHAR(1024))
BEGIN
    INSERT INTO guildlog2 (guildid, log, logTime) VALUES (p_guildid, IFNULL(p_log, ''), NOW());
    SELECT LAST_INSERT_ID() AS id;
END $$

-- Gen.7 GenAddGuildReportItem (ReportTable.AddReport for a guild member; read by GetGuildReport and
-- ViewGuildReport): [0][0] = the new report's id.
DROP PROCEDURE IF EXISTS xsp_AddGuildReport $$
CREATE PROCEDURE xsp_AddGuildReport(p_guildid INT, p_category VARCHAR(50), p_title VARCHAR(255),
    p_start VARCHAR(100), p_startPos VARCHAR(50), p_occur VARCHAR(100), p_occurPos VARCHAR(50),
    p_content MEDIUMTEXT, p_blobContent MEDIUMBLOB, p_startuser VARCHAR(50), p_occuruser VARCHAR(50),
    p_opponentguild VARCHAR(50))
BEGIN
    INSERT INTO guildreport (guildid, category, title, start, startPos, occur, occurPos, content, blobContent,
                             createTime, startUser, occurUser, opponentGuild)
    VALUES (p_guildid, IFNULL(p_category, ''), IFNULL(p_title, ''), IFNULL(p_start, ''), IFNULL(p_startPos, ''),
            IFNULL(p_occur, ''), IFNULL(p_occurPos, ''), p_content, p_blobContent, NOW(),
            IFNULL(p_startuser, ''), IFNULL(p_occuruser, ''), IFNULL(p_opponentguild, ''));
    SELECT LAST_INSERT_ID() AS id;
END $$

-- DbAccess.UpdateGuildElohimInfo (OnExEloHimFriendData): the guild's friendship with its elohim.
DROP PROCEDURE IF EXISTS xsp_UpdateGuildElohimValue $$
CREATE PROCEDURE xsp_UpdateGuildElohimValue(p_guildid INT, p_friendValue BIGINT, p_freindLev INT)
BEGIN
    UPDATE guild SET elohimFriendValue = p_friendValue, elohimLev = p_freindLev WHERE id = p_guildid;
END $$

DELIMITER ;
