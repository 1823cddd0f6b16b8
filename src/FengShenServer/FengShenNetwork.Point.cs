/*
 * Handles the strong-point fight requests from clients: the influence map, member votes, sign-ups
 * and withdrawals, member offers of generals, soldiers and goods, placing generals and goods on a
 * point, assisting guilds, rewards, bonus purchases and beachhead battle views. Most handlers
 * resolve the session's player, guild and point through the two GetPointGuild overloads, then
 * chain further checks into one ErrInfo so that the first failure wins. On failure the handler
 * sends a Fail callback with that code and message; on success it changes the in-memory state held
 * by the guild, GuildPointInfo and StrongPointInfo objects, queues database writes, and sends an
 * OK callback. Writes go through PushPointProc or PushPointSql, whose shared finish handler
 * OnSavePointFinish only logs errors. Reads that need database results (the offer log, fight
 * awards, bonus purchases) answer from a finish callback, which gets the session and request
 * values back through FinishParams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ServerUtility;
using VirtualWorld;
using FengShenServer.Game;
using PointCallback = FengShenProtocolServer.PointCallback.SendCallback;

namespace FengShenServer
{
    /// <summary>
    /// 据点战: the strong points, the guilds' votes, sign-ups, offers, generals, assists and
    /// rewards, and the beachhead battles of the weekly point fight.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.PointRequest.IReceiveRequest
    {
        /// <summary>
        /// Offered generals shown on one page of the guild's general list.
        /// </summary>
        private const int GuildGeneralPageSize = 8;
        /// <summary>
        /// Entries of the soldier ranking of a point (16个排名).
        /// </summary>
        private const int PointSoldierRankNum = 16;

        #region 公共
        /// <summary>
        /// The session's player and the guild he belongs to, or an error (not logged in, no guild).
        /// </summary>
        private ErrInfo GetPointGuild(short sessionID, out PlayerInfo player, out Guild guild, out GuildPointInfo gpInfo)
        {
            // The out values are cleared first so that every return path leaves them assigned, as
            // C# requires for out parameters. On an early failure the caller therefore sees null
            // guild and gpInfo.
            guild = null;
            gpInfo = null;
            // A session with no player, or a player whose Emperor is not loaded, gets the same
            // error 1.
            player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return new ErrInfo(1, StringConfig.Instance.GetString("127"));
            guild = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
            if (guild == null)
                return new ErrInfo(2, "You are not in a guild.");
            // Point state is looked up by guild ID. Success is returned as an argument-less
            // ErrInfo, which callers treat as success by its ErrCode being 0.
            gpInfo = GuildPointManager.Instance.GetGuildPointInfo(guild.Id);
            return new ErrInfo();
        }

        /// <summary>
        /// As GetPointGuild, and the point must exist; chairman asks that the player leads the guild.
        /// </summary>
        private ErrInfo GetPointGuild(short sessionID, int pointID, bool chairman, out PlayerInfo player, out Guild guild, out GuildPointInfo gpInfo, out StrongPointInfo point)
        {
            // point is cleared before anything can fail, so callers may test it for null even
            // after an error. OnGuildChairmanSetPoint depends on this when it picks its mode.
            point = null;
            ErrInfo ei = GetPointGuild(sessionID, out player, out guild, out gpInfo);
            if (ei.ErrCode != 0)
                return ei;
            // The chairman check comes before the point lookup, so a non-chairman gets error 3
            // even when the point ID does not exist.
            if (chairman && guild.Chairman != player.UserID)
                return new ErrInfo(3, "Only the guild chairman may do this.");
            point = StrongPointManager.Instance.GetStrongPointInfo(pointID);
            if (point == null)
                return new ErrInfo(4, "The strong point does not exist.");
            return new ErrInfo();
        }

        /// <summary>
        /// Queues one of this group's procedures; fields are name, type and value, in the
        /// procedure's order.
        /// </summary>
        private void PushPointProc(string procName, object id, params object[] fields)
        {
            // fields is read as flat triples of name, type and value. For example,
            // ("p_guildID","int",5,"p_pointID","int",3) gives two parameters. The test i + 2 <
            // Length drops an incomplete trailing group: with 7 items, i takes 0 and 3, stops at
            // 6, and the seventh item is ignored.
            ArrayList paramList = new ArrayList();
            for (int i = 0; i + 2 < fields.Length; i += 3)
                paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam((string)fields[i], (string)fields[i + 1], fields[i + 2], false));
            // procName and id are kept in FinishParams so that OnSavePointFinish can name the
            // failed job and record in its log line.
            DbAccessPool.MainDbAccess.Push(new DbAccessItem(procName, paramList, new DbAccessItem.OnFinishAsync(OnSavePointFinish), new object[] { procName, id }, true));
        }

        /// <summary>
        /// Queues SQL the point logic built (GuildPointInfo returns it for the changes it makes).
        /// </summary>
        private void PushPointSql(string job, object id, string sql)
        {
            // Null or empty SQL queues nothing, so callers can pass on whatever the point logic
            // gave back through its out parameter without checking it themselves.
            if (!string.IsNullOrEmpty(sql))
                DbAccessPool.MainDbAccess.Push(new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnSavePointFinish), new object[] { job, id }, true));
        }

        /// <summary>
        /// Shared completion handler for fire-and-forget writes. It only logs when ErrCode is
        /// non-zero, using FinishParams[0] as the job name and [1] as the ID. The in-memory change
        /// made before the push stays as it is.
        /// </summary>
        private void OnSavePointFinish(DbAccessItem dbAccessItem)
        {
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("{0} Fail : ID = {1}, ErrCode = {2}, ErrMsg = {3}.", dbAccessItem.FinishParams[0], dbAccessItem.FinishParams[1], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// A user with no loaded emperor yields an empty name rather than null, so protocol string
        /// fields are never null.
        /// </summary>
        private static string GetPointEmperorName(int userID)
        {
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userID);
            return emperor != null ? emperor.EmperorName : "";
        }

        /// <summary>
        /// The area is that of the map field at the point's main position; a position with no field
        /// gives an empty string.
        /// </summary>
        private static string GetPointArea(StrongPointInfo point)
        {
            MapFieldInfo field = MapManager.Instance.GetField(point.MapPos);
            return field != null ? field.Area : "";
        }

        /// <summary>
        /// How the point's owner stands to the guild: none, the guild itself, a friend, or another.
        /// </summary>
        private static EnumFieldRelation GetPointRelation(StrongPointInfo point, Guild guild)
        {
            // The checks run in this order. A point with no owner is NormalPoint even when the
            // player has no guild. An owned point is hostile to a guildless player. The same guild
            // ID gives SelfPoint, and a guild in the player's guild's friend list gives
            // FrientPoint; any other owner is hostile.
            Guild owner = point.OwnerGuild;
            if (owner == null)
                return EnumFieldRelation.NormalPoint;
            if (guild == null)
                return EnumFieldRelation.HostilePoint;
            if (owner.Id == guild.Id)
                return EnumFieldRelation.SelfPoint;
            // Friends may be null. Friendship is matched by guild ID, not by object identity.
            if (guild.Friends != null && guild.Friends.Exists(g => g.Id == owner.Id))
                return EnumFieldRelation.FrientPoint;
            return EnumFieldRelation.HostilePoint;
        }

        /// <summary>
        /// relateVal is filled by the caller: 0 for an owned point, the member vote count for a
        /// voted point. The main attackers go out as key/value pairs of guild ID (as a string) and
        /// guild name.
        /// </summary>
        private PtGuildRelatePointInfo ConvertGuildRelatePointInfo(StrongPointInfo point, Guild guild, int relateVal)
        {
            PtGuildRelatePointInfo pt = new PtGuildRelatePointInfo();
            pt.PointID = point.PointID;
            pt.PointName = point.PointName;
            pt.MainPosX = point.MapPos.X;
            pt.MainPosY = point.MapPos.Y;
            pt.MapArea = GetPointArea(point);
            pt.PointIcon = point.PointIcon;
            pt.PointDescribe = point.PointDescribe;
            pt.PointItemID = point.PointItemID;
            pt.PointItemName = point.PointItem != null ? point.PointItem.GoodsName : "";
            pt.OwnerGuildID = point.OwnerGuildID;
            pt.OwnerGuildName = point.OwnerGuild != null ? point.OwnerGuild.Name : "";
            pt.OwnerGuildRelation = GetPointRelation(point, guild);
            pt.RelateVal = relateVal;
            pt.MainAttackList = new PtKeyValueList();
            foreach (GuildPointInfo attacker in GuildPointManager.Instance.GetPartInPointMainAttackList(point))
            {
                PtKeyValueInfo kv = new PtKeyValueInfo();
                kv.Key = attacker.GuildID.ToString();
                kv.Value = attacker.Guild.Name;
                pt.MainAttackList.Add(kv);
            }
            return pt;
        }

        /// <summary>
        /// Converts the guild's whole soldier pool, not a per-point share. Every entry carries the
        /// guild's name, or an empty name when Guild is null.
        /// </summary>
        private static PtGuildSoldierList ConvertGuildSoldierList(GuildPointInfo gpInfo)
        {
            PtGuildSoldierList list = new PtGuildSoldierList();
            Guild guild = gpInfo.Guild;
            foreach (GuildSoldierInfo soldier in gpInfo.GetGuildSoldierList().Values)
            {
                PtGuildSoldierInfo pt = new PtGuildSoldierInfo();
                pt.GuildID = soldier.GuildID;
                pt.GuildName = guild != null ? guild.Name : "";
                pt.SoldierID = soldier.SoldierID;
                pt.Num = soldier.Num;
                list.Add(pt);
            }
            return list;
        }

        /// <summary>
        /// Entries whose General is null are skipped, so the output can be shorter than the input.
        /// Counts sent next to this list (GuildGeneralCount, the page total) come from the
        /// unfiltered list.
        /// </summary>
        private PtGuildGeneralList ConvertGuildGeneralList(List<GuildGeneralInfo> generals)
        {
            PtGuildGeneralList list = new PtGuildGeneralList();
            foreach (GuildGeneralInfo gen in generals)
            {
                if (gen.General == null)
                    continue;
                PtGuildGeneralInfo pt = new PtGuildGeneralInfo();
                pt.UserID = gen.UserID;
                pt.EmperorName = GetPointEmperorName(gen.UserID);
                pt.General = ConvertGeneralInfo(gen.General);
                pt.ForPointID = gen.ForPointID;
                pt.OrderID = gen.OrderID;
                pt.MagicUse = gen.MagicUse;
                pt.LeadSoldierID = gen.LeadSoldierID;
                pt.LeadSoldierNum = gen.LeadSoldierNum;
                list.Add(pt);
            }
            return list;
        }

        /// <summary>
        /// A null dictionary gives an empty list instead of failing.
        /// </summary>
        private static PtGuildGoodsTakeList ConvertGuildGoodsTakeList(Dictionary<int, GuildGoodsTakeForPointInfo> goodsTake)
        {
            PtGuildGoodsTakeList list = new PtGuildGoodsTakeList();
            if (goodsTake != null)
            {
                foreach (GuildGoodsTakeForPointInfo take in goodsTake.Values)
                {
                    PtGuildGoodsTakeInfo pt = new PtGuildGoodsTakeInfo();
                    pt.GoodsID = take.GoodsID;
                    pt.Num = take.Num;
                    list.Add(pt);
                }
            }
            return list;
        }

        /// <summary>
        /// seled marks whether this guild is in the chairman's chosen assist set. The owned-point
        /// count is recomputed from StrongPointManager on every call.
        /// </summary>
        private static PtGuildAssitSetInfo ConvertGuildAssitSetInfo(Guild assit, bool seled)
        {
            PtGuildAssitSetInfo pt = new PtGuildAssitSetInfo();
            pt.AssitGuildID = assit.Id;
            pt.AssitGuildName = assit.Name;
            pt.AssitGuildCamp = (byte)assit.Faction;
            pt.AssitGuildReputation = assit.Reputation.ToString();
            pt.AssitGuildLevel = (byte)assit.Level;
            pt.AssitGuildOwnerPointNum = StrongPointManager.Instance.GetGuildOwnerPointList(assit.Id).Count;
            pt.IsSeled = seled;
            return pt;
        }

        /// <summary>
        /// Every guild in partin.AssitSet is sent as selected. Generals are those placed on this
        /// point, goods are those taken to it, and a missing fill-in man becomes ID 0 with an empty
        /// name.
        /// </summary>
        private PtGuildPartInPointInfo ConvertGuildPartInPointInfo(GuildPointInfo gpInfo, GuildPartInPointInfo partin)
        {
            PtGuildPartInPointInfo pt = new PtGuildPartInPointInfo();
            pt.PointID = partin.PointID;
            pt.PartInMode = partin.PartInMode;
            pt.AssitList = new PtGuildAssitSetList();
            foreach (GuildAssitSetInfo assit in partin.AssitSet)
                pt.AssitList.Add(ConvertGuildAssitSetInfo(assit.AssitGuild, true));
            pt.GeneralList = ConvertGuildGeneralList(gpInfo.GetGuildSeledGeneralList(partin.PointID));
            pt.GoodsTakeList = ConvertGuildGoodsTakeList(partin.GoodsTake);
            EmperorInfo fillinMan = partin.FillinMan;
            pt.FillinManID = fillinMan != null ? fillinMan.UserID : 0;
            pt.FillinManName = fillinMan != null ? fillinMan.EmperorName : "";
            return pt;
        }

        /// <summary>
        /// The guild's whole point state (its goods, owned / voted / joined points, the soldier
        /// pool and the first page of offered generals), written as bytes.
        /// </summary>
        private PtByteList ConvertGuildPointInfoBytes(Guild guild, GuildPointInfo gpInfo)
        {
            PtGuildPointInfo pt = new PtGuildPointInfo();
            pt.GuildID = guild.Id;
            pt.GuildName = guild.Name;
            pt.GuildCamp = (byte)guild.Faction;
            pt.GuildReputation = guild.Reputation.ToString();
            pt.GuildLevel = (byte)guild.Level;
            pt.AvailableGoodsList = new PtGuildGoodsTakeList();
            // Goods still in the guild's bag; goods already taken to points are sent per point in
            // the part-in list.
            foreach (GuildGoods goods in guild.GoodsBag.Values)
            {
                PtGuildGoodsTakeInfo take = new PtGuildGoodsTakeInfo();
                take.GoodsID = goods.GoodsID;
                take.Num = goods.Num;
                pt.AvailableGoodsList.Add(take);
            }
            pt.GuildOwnerPointList = new PtGuildRelatePointList();
            pt.GuildVotePointList = new PtGuildRelatePointList();
            // One pass over all points fills two lists. A point the guild owns and also voted for
            // appears in both, once with relateVal 0 and once with its vote count.
            foreach (StrongPointInfo point in StrongPointManager.Instance.GetStrongPointList(false))
            {
                if (point.OwnerGuildID == guild.Id)
                    pt.GuildOwnerPointList.Add(ConvertGuildRelatePointInfo(point, guild, 0));
                int votes = gpInfo.GetGuildPointVoteNum(point.PointID);
                // Points without votes from this guild are left out of the vote list.
                if (votes > 0)
                    pt.GuildVotePointList.Add(ConvertGuildRelatePointInfo(point, guild, votes));
            }
            pt.GuildPartInPointList = new PtGuildPartInPointList();
            foreach (GuildPartInPointInfo partin in gpInfo.GetGuildPartInPointList().Values)
                pt.GuildPartInPointList.Add(ConvertGuildPartInPointInfo(gpInfo, partin));
            pt.GuildSoldierList = ConvertGuildSoldierList(gpInfo);
            // Only the first page goes out. With 5 offered generals GetRange(0, 5) sends 5; with
            // 20 it sends 8. GuildGeneralCount carries the full count so the client can ask for
            // further pages through OnGetGuildGeneralPage.
            List<GuildGeneralInfo> sorted = gpInfo.GetGuildGeneralSortList();
            pt.GuildGeneralList = ConvertGuildGeneralList(sorted.GetRange(0, Math.Min(GuildGeneralPageSize, sorted.Count)));
            pt.GuildGeneralCount = sorted.Count;
            // The next fight start uses the same yyyy-MM-dd HH:mm:ss format as the other times
            // sent by this file.
            pt.PointFightStartTime = PointFightManager.Instance.GetPointFightTime().NextStartTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The structure is serialized into an InStream and copied byte by byte into a
            // PtByteList, so the OK callbacks carry it as an opaque byte list.
            InStream ins = new InStream();
            PtGuildPointInfo.Write(ins, pt);
            PtByteList bytes = new PtByteList();
            foreach (byte b in ins.GetByteStream())
                bytes.Add(b);
            return bytes;
        }
        #endregion

        #region 据点与势力
        /// <summary>
        /// Requests from unknown sessions are dropped without a reply. The reply holds the next
        /// fight start and the server's current time from GetTime, both in the same format.
        /// </summary>
        public void OnGetPointFightStartTime(short sessionID)
        {
            if (PlayerManager.Instance.GetPlayer(sessionID) == null)
                return;
            SvSendMsg(sessionID, PointCallback.OnSendPointFightStartTime(
                PointFightManager.Instance.GetPointFightTime().NextStartTime.ToString("yyyy-MM-dd HH:mm:ss"), GetTime().ToString("yyyy-MM-dd HH:mm:ss")));
        }

        /// <summary>
        /// Every strong point with its owner guild and how that guild stands to the player's guild.
        /// </summary>
        public void OnGetInfluenceMap(short sessionID)
        {
            // No player means no reply. The player's guild may be null, which GetPointRelation
            // treats as hostile toward every owned point.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;
            Guild guild = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
            PtStrongPointList list = new PtStrongPointList();
            foreach (StrongPointInfo point in StrongPointManager.Instance.GetStrongPointList(false))
            {
                PtStrongPointInfo pt = new PtStrongPointInfo();
                pt.PointID = point.PointID;
                pt.PointName = point.PointName;
                pt.MainPosX = point.MapPos.X;
                pt.MainPosY = point.MapPos.Y;
                pt.MapArea = GetPointArea(point);
                pt.PointIcon = point.PointIcon;
                pt.PointDescribe = point.PointDescribe;
                pt.PointItemID = point.PointItemID;
                pt.PointItemName = point.PointItem != null ? point.PointItem.GoodsName : "";
                // Every owner field falls back to an empty string or zero when the point has no
                // owner, so unowned points still serialize.
                Guild owner = point.OwnerGuild;
                pt.OwnerGuildID = point.OwnerGuildID;
                pt.OwnerGuild = owner != null ? owner.Name : "";
                pt.OwnerGuildLevel = owner != null ? (byte)owner.Level : (byte)0;
                // The leader shown is the emperor name of the owner guild's chairman.
                pt.OwnerGuildLeader = owner != null ? GetPointEmperorName(owner.Chairman) : "";
                pt.OwnerGuildCamp = owner != null ? (byte)owner.Faction : (byte)0;
                pt.OwnerGuildMemberCount = owner != null ? (int)owner.MemberCount : 0;
                pt.OwnerGuildRelation = GetPointRelation(point, guild);
                list.Add(pt);
            }
            SvSendMsg(sessionID, PointCallback.OnSendInfluenceMap(list));
        }

        /// <summary>
        /// A member votes for the point his guild should fight for; one vote per member until the
        /// fight, while sign-up is open.
        /// </summary>
        public void OnGuildMemberVotePoint(int pointID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            // Any member may vote, so the chairman flag is false.
            ErrInfo ei = GetPointGuild(sessionID, pointID, false, out player, out guild, out gpInfo, out point);
            // Votes share the sign-up window.
            if (ei.ErrCode == 0 && !PointFightManager.Instance.GetPointFightTime().CanSignupForStrongPointFight())
                ei = new ErrInfo(5, "Sign-up for the point fight is closed.");
            if (ei.ErrCode == 0)
            {
                // The duplicate test walks every point and asks whether this emperor voted for it.
                // A vote for any point blocks a new one, so each member holds at most one vote
                // across all points.
                foreach (StrongPointInfo voted in StrongPointManager.Instance.GetStrongPointList(false))
                {
                    if (gpInfo.ExistGuildPointVote(player.Emperor, voted))
                    {
                        ei = new ErrInfo(6, "You have already voted.");
                        break;
                    }
                }
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildMemberVotePointFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }

            // The vote is added to memory before it is saved, so it counts at once even though the
            // save is asynchronous.
            GuildPointVoteInfo vote = new GuildPointVoteInfo();
            vote.GuildID = guild.Id;
            vote.PointID = pointID;
            vote.UserID = player.UserID;
            vote.VoteTime = GetTime();
            gpInfo.AddGuildPointVoteInfo(vote);
            // The user ID is the logging key should the save fail.
            PushPointProc("xsp_SaveGuildPointVote", player.UserID, "p_guildID", "int", vote.GuildID, "p_pointID", "int", vote.PointID, "p_userID", "int", vote.UserID, "p_voteTime", "datetime", vote.VoteTime);
            SvSendMsg(sessionID, PointCallback.OnGuildMemberVotePointOK(pointID));
        }

        public void OnViewGuildPointInfo(short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            ErrInfo ei = GetPointGuild(sessionID, out player, out guild, out gpInfo);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnViewGuildPointInfoFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            // The false flag is passed through to the client unchanged; the state itself comes
            // from ConvertGuildPointInfoBytes.
            SvSendMsg(sessionID, PointCallback.OnViewGuildPointInfoOK(false, ConvertGuildPointInfoBytes(guild, gpInfo)));
        }

        /// <summary>
        /// The soldier pools of the guilds fighting for the point, largest first (16 at most).
        /// </summary>
        public void OnViewGuildPointSoldier(int pointID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, false, out player, out guild, out gpInfo, out point);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnViewGuildPointSoldierFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }
            List<PtGuildSoldierInfo> rank = new List<PtGuildSoldierInfo>();
            // The defender list comes first; the attackers come grouped and are flattened into the
            // same list.
            List<GuildPointInfo> guilds = new List<GuildPointInfo>(GuildPointManager.Instance.GetPointFightDefenceList(point));
            foreach (List<GuildPointInfo> group in GuildPointManager.Instance.GetPointFightAttackList(point))
                guilds.AddRange(group);
            // Each guild adds one entry per soldier type from its whole pool, so one guild can
            // hold several ranking rows.
            foreach (GuildPointInfo info in guilds)
                foreach (PtGuildSoldierInfo pt in ConvertGuildSoldierList(info))
                    rank.Add(pt);
            // b is compared with a, so the sort is descending by Num: 5, 20 and 12 become 20, 12,
            // 5. List.Sort is not stable, so rows with equal Num have no fixed order.
            rank.Sort(delegate(PtGuildSoldierInfo a, PtGuildSoldierInfo b) { return b.Num.CompareTo(a.Num); });
            PtGuildSoldierList list = new PtGuildSoldierList();
            // At most PointSoldierRankNum rows are sent; with fewer rows all of them go.
            for (int i = 0; i < rank.Count && i < PointSoldierRankNum; i++)
                list.Add(rank[i]);
            SvSendMsg(sessionID, PointCallback.OnViewGuildPointSoldierOK(pointID, list));
        }

        /// <summary>
        /// The guilds taking part in the point's fight: the owner defending, the main attackers and
        /// the assisting guilds with the guild they assist.
        /// </summary>
        public void OnViewPointGuildSetList(int pointID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, false, out player, out guild, out gpInfo, out point);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnViewPointGuildSetListFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }
            List<GuildPartInPointInfo> partins = new List<GuildPartInPointInfo>();
            // The owner's defence entry is added first so it heads the list. If the owner has not
            // signed up for its own point, the entry is null and skipped.
            if (point.OwnerGuild != null)
            {
                GuildPartInPointInfo def = GuildPointManager.Instance.GetGuildPointInfo(point.OwnerGuildID).GetGuildPartInPointInfo(point);
                if (def != null)
                    partins.Add(def);
            }
            // The remaining part-ins from GuildPointManager are appended after the owner's.
            partins.AddRange(GuildPointManager.Instance.GetPartInPointListWithoutMainDef(point));
            PtPointPartInGuildList list = new PtPointPartInGuildList();
            foreach (GuildPartInPointInfo partin in partins)
            {
                // Part-ins whose guild no longer resolves are left out.
                if (partin.Guild == null)
                    continue;
                // For an assisting guild, the main guild is the guild it assists; for a main
                // attacker or defender, it is itself. For example, guild 7 assisting attacker 3 is
                // sent as GuildID 7 with MainGuildID 3.
                bool assit = partin.PartInMode == EnumPointPartInRelation.AssitAttack || partin.PartInMode == EnumPointPartInRelation.AssitDefence;
                Guild main = assit ? partin.AssitTargetGuild : partin.Guild;
                PtPointPartInGuildInfo pt = new PtPointPartInGuildInfo();
                pt.GuildID = partin.GuildID;
                pt.GuildName = partin.Guild.Name;
                pt.PartInMode = partin.PartInMode;
                pt.MainGuildID = main != null ? main.Id : 0;
                pt.MainGuildName = main != null ? main.Name : "";
                pt.PartInTime = partin.SetTime.ToString("yyyy-MM-dd HH:mm:ss");
                list.Add(pt);
            }
            SvSendMsg(sessionID, PointCallback.OnViewPointGuildSetListOK(pointID, list));
        }
        #endregion

        #region 报名
        /// <summary>
        /// The chairman picks the point his guild fights for: the owner defends it, any other guild
        /// attacks it.
        /// </summary>
        public void OnGuildChairmanSetPoint(int pointID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, true, out player, out guild, out gpInfo, out point);
            // This runs before ei is checked. When point is null the && stops before gpInfo is
            // read, and a non-null point means GetPointGuild succeeded and gpInfo is set. The
            // owner defends; any other guild attacks.
            EnumPointPartInRelation mode = point != null && point.OwnerGuildID == gpInfo.GuildID ? EnumPointPartInRelation.MainDefence : EnumPointPartInRelation.MainAttack;
            if (ei.ErrCode == 0)
                ei = CheckPointPartIn(gpInfo, point, mode, null);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildChairmanSetPointFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }
            // A main sign-up has no assist target, so 0 is stored.
            AddPointPartIn(gpInfo, point, mode, 0);
            // The full guild point state is resent so the client can redraw everything after the
            // sign-up.
            SvSendMsg(sessionID, PointCallback.OnGuildChairmanSetPointOK(pointID, false, ConvertGuildPointInfoBytes(guild, gpInfo)));
        }

        /// <summary>
        /// The chairman signs his guild up for the point: defending it (owner), attacking it, or
        /// assisting a guild that defends or attacks it.
        /// </summary>
        public void OnGuildPointPartIn(int pointID, byte partinMode, int assitTargetGuildID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            // The client's byte is cast before it is validated. The cast itself cannot fail; the
            // range check follows.
            EnumPointPartInRelation mode = (EnumPointPartInRelation)partinMode;
            ErrInfo ei = GetPointGuild(sessionID, pointID, true, out player, out guild, out gpInfo, out point);
            Guild target = null;
            // Any value above AssitAttack's is refused, so the accepted modes are the enum values
            // up to AssitAttack.
            if (ei.ErrCode == 0 && partinMode > (byte)EnumPointPartInRelation.AssitAttack)
                ei = new ErrInfo(7, "Unknown way to take part.");
            if (ei.ErrCode == 0 && (mode == EnumPointPartInRelation.AssitAttack || mode == EnumPointPartInRelation.AssitDefence))
            {
                target = Singleton<GuildTable>.Instance.GetGuild(assitTargetGuildID);
                // The target's own part-in for this point, or null when the target does not exist
                // or has not signed up there.
                GuildPartInPointInfo targetPartIn = target != null ? GuildPointManager.Instance.GetGuildPointInfo(target.Id).GetGuildPartInPointInfo(point) : null;
                // An assisting attacker must help a main attacker, and an assisting defender a
                // main defender.
                EnumPointPartInRelation targetMode = mode == EnumPointPartInRelation.AssitAttack ? EnumPointPartInRelation.MainAttack : EnumPointPartInRelation.MainDefence;
                // The check runs only for an existing target other than the player's own guild.
                // When no guild has the ID, target stays null and CheckPointPartIn judges the null
                // target.
                if (target != null && target.Id != guild.Id && (targetPartIn == null || targetPartIn.PartInMode != targetMode))
                    ei = new ErrInfo(8, "The guild to assist does not fight for this point that way.");
            }
            if (ei.ErrCode == 0)
                ei = CheckPointPartIn(gpInfo, point, mode, target);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildPointPartInFail(ei.ErrCode, ei.ErrMsg, pointID, partinMode, assitTargetGuildID));
                return;
            }
            // The target ID is stored only for assist modes; the main modes store 0.
            GuildPartInPointInfo partin = AddPointPartIn(gpInfo, point, mode, target != null ? target.Id : 0);
            // The reply holds the new part-in, the generals placed on the point, the guild's
            // soldier pool and the point's item ID.
            SvSendMsg(sessionID, PointCallback.OnGuildPointPartInOK(ConvertGuildPartInPointInfo(gpInfo, partin),
                ConvertGuildGeneralList(gpInfo.GetGuildSeledGeneralList(pointID)), ConvertGuildSoldierList(gpInfo), point.PointItemID, 0));
        }

        /// <summary>
        /// Sign-up must be open, the guild not yet in the point's fight, and the point logic's own
        /// rules met (only the owner defends, friends do not attack each other, assists are friends).
        /// </summary>
        private ErrInfo CheckPointPartIn(GuildPointInfo gpInfo, StrongPointInfo point, EnumPointPartInRelation mode, Guild target)
        {
            // Checked in order: the sign-up window, then the point logic's rules, then a second
            // sign-up for the same point. The first failure is returned.
            if (!PointFightManager.Instance.GetPointFightTime().CanSignupForStrongPointFight())
                return new ErrInfo(5, "Sign-up for the point fight is closed.");
            // CanPartInPoint returns an empty string when allowed; any other text becomes the
            // message of error 9.
            string msg = gpInfo.CanPartInPoint(point, mode, target);
            if (msg != "")
                return new ErrInfo(9, msg);
            // The guild's part-ins are keyed by point ID, so one guild has at most one way of
            // taking part per point.
            if (gpInfo.GetGuildPartInPointList().ContainsKey(point.PointID))
                return new ErrInfo(6, "Your guild already takes part in this point's fight.");
            return new ErrInfo();
        }

        private GuildPartInPointInfo AddPointPartIn(GuildPointInfo gpInfo, StrongPointInfo point, EnumPointPartInRelation mode, int assitTargetGuildID)
        {
            // The part-in is built and added to memory, then saved. SetTime is the time shown as
            // PartInTime in OnViewPointGuildSetList.
            GuildPartInPointInfo partin = new GuildPartInPointInfo();
            partin.GuildID = gpInfo.GuildID;
            partin.PointID = point.PointID;
            partin.PartInMode = mode;
            partin.AssitTargetGuildID = assitTargetGuildID;
            partin.SetTime = GetTime();
            gpInfo.AddGuildPartInPointInfo(partin);
            SavePointPartIn(partin);
            return partin;
        }

        /// <summary>
        /// The save carries every field, so it serves both a new sign-up and a later change of
        /// FillinManID.
        /// </summary>
        private void SavePointPartIn(GuildPartInPointInfo partin)
        {
            PushPointProc("xsp_SaveGuildPointPartIn", partin.GuildID, "p_guildID", "int", partin.GuildID, "p_pointID", "int", partin.PointID,
                "p_partInMode", "int", (int)partin.PartInMode, "p_assitTargetGuildID", "int", partin.AssitTargetGuildID,
                "p_setTime", "datetime", partin.SetTime, "p_fillinManID", "int", partin.FillinManID);
        }

        /// <summary>
        /// The chairman withdraws his guild from the point (the owner cannot); its generals, goods
        /// and soldiers there go back to the guild.
        /// </summary>
        public void OnGuildPointPartInRemove(int pointID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, true, out player, out guild, out gpInfo, out point);
            if (ei.ErrCode == 0 && !gpInfo.GetGuildPartInPointList().ContainsKey(pointID))
                ei = new ErrInfo(10, "Your guild does not take part in this point's fight.");
            if (ei.ErrCode == 0 && !PointFightManager.Instance.GetPointFightTime().CanSignupForStrongPointFight())
                ei = new ErrInfo(5, "Sign-up for the point fight is closed.");
            // sql needs a value because the && below can skip the call that would set it.
            string sql = "";
            // The removal runs inside the last check, so nothing is removed when an earlier check
            // fails. A false return means the guild is the point's owner; a true return leaves the
            // removal done in memory, with its database changes in sql.
            if (ei.ErrCode == 0 && !gpInfo.RemoveGuildPartInPointInfo(point, out sql))
                ei = new ErrInfo(11, "The owner of the point cannot withdraw from its defence.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildPointPartInRemoveFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }
            // The SQL returned by the removal is persisted under the guild's ID.
            PushPointSql("GuildPointPartInRemove", guild.Id, sql);
            // The updated soldier pool goes back because the generals, goods and soldiers used at
            // the point return to the guild.
            SvSendMsg(sessionID, PointCallback.OnGuildPointPartInRemoveOK(pointID, ConvertGuildSoldierList(gpInfo)));
        }
        #endregion

        #region 出征
        /// <summary>
        /// A page (from 1) of the generals the members offered to the guild, in fighting order.
        /// </summary>
        public void OnGetGuildGeneralPage(int pageID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            ErrInfo ei = GetPointGuild(sessionID, out player, out guild, out gpInfo);
            if (ei.ErrCode == 0 && pageID < 1)
                ei = new ErrInfo(3, "Pages are counted from 1.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGetGuildGeneralPageFail(ei.ErrCode, ei.ErrMsg, pageID));
                return;
            }
            List<GuildGeneralInfo> sorted = gpInfo.GetGuildGeneralSortList();
            // The start is clamped to the count, so pages past the end come back empty instead of
            // throwing. With 20 generals, page 3 starts at 16 and takes min(8, 4) = 4; page 4
            // starts at min(24, 20) = 20 and takes 0.
            int start = Math.Min((pageID - 1) * GuildGeneralPageSize, sorted.Count);
            SvSendMsg(sessionID, PointCallback.OnGetGuildGeneralPageOK(pageID,
                ConvertGuildGeneralList(sorted.GetRange(start, Math.Min(GuildGeneralPageSize, sorted.Count - start))), sorted.Count));
        }

        /// <summary>
        /// The names of the generals a member of the player's guild offered.
        /// </summary>
        public void OnGetOfferGeneralList(int userID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            ErrInfo ei = GetPointGuild(sessionID, out player, out guild, out gpInfo);
            // The member is looked up only after the player and guild are known; a member of
            // another guild counts as not found.
            Member member = ei.ErrCode == 0 ? Singleton<GuildTable>.Instance.GetMember(userID) : null;
            if (ei.ErrCode == 0 && (member == null || member.GuildId != guild.Id))
                ei = new ErrInfo(3, "The player is not a member of your guild.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGetOfferGeneralListFail(ei.ErrCode, ei.ErrMsg, userID));
                return;
            }
            PtStringList names = new PtStringList();
            // The user's offered generals are keyed by general name, so the names are the keys.
            foreach (string name in gpInfo.GetUserOfferGeneralInfo(userID).Keys)
                names.Add(name);
            SvSendMsg(sessionID, PointCallback.OnGetOfferGeneralListOK(userID, names));
        }

        /// <summary>
        /// A member offers the guild generals of his city, soldiers from its holding and goods from
        /// his bag. Soldiers earn GuildOfferSoldierBounsRate bonus each, goods their price; all is
        /// checked before anything moves.
        /// </summary>
        public void OnGuildMemberOffer(int cityID, PtStringList offerGeneralList, PtGuildSoldierList offerSoldierList, PtGuildGoodsTakeList offerGoodsList, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            ErrInfo ei = GetPointGuild(sessionID, out player, out guild, out gpInfo);
            // The city must belong to the player's own emperor.
            PlayerCityInfo city = ei.ErrCode == 0 ? player.Emperor.GetCity(cityID) : null;
            if (ei.ErrCode == 0 && city == null)
                ei = new ErrInfo(3, StringConfig.Instance.GetString("252"));
            // All three lists are read for Count, so the client must send each one, even when it
            // is empty.
            if (ei.ErrCode == 0 && offerGeneralList.Count + offerSoldierList.Count + offerGoodsList.Count == 0)
                ei = new ErrInfo(4, "Nothing is offered.");
            // Only offering generals depends on the fight schedule; soldiers and goods may be
            // offered at any time.
            if (ei.ErrCode == 0 && offerGeneralList.Count > 0 && !PointFightManager.Instance.GetPointFightTime().CanSetGeneralCfgForStrongPointFight())
                ei = new ErrInfo(5, "Generals cannot be offered during the point fight.");
            // The player's earlier offers, keyed by general name, are used to refuse a general
            // offered twice.
            Dictionary<string, GuildGeneralInfo> offered = ei.ErrCode == 0 ? gpInfo.GetUserOfferGeneralInfo(player.UserID) : null;
            // Each check loop starts by breaking on an earlier error, so only the first failure is
            // reported and the later lists are not examined.
            foreach (string name in offerGeneralList)
            {
                if (ei.ErrCode != 0)
                    break;
                GeneralInfo general = (GeneralInfo)city.GeneralList[name];
                if (general == null)
                    ei = new ErrInfo(6, "The general is not in this city.");
                else if (offered.ContainsKey(name))
                    ei = new ErrInfo(7, "The general is already offered.");
            }
            // Offers of the same soldier type are summed before each check. With 40 and then 70 of
            // type 3 in a city holding 100, the first entry passes at 40 and the second fails at
            // 110.
            Dictionary<int, int> soldiers = new Dictionary<int, int>();
            foreach (PtGuildSoldierInfo offer in offerSoldierList)
            {
                if (ei.ErrCode != 0)
                    break;
                soldiers[offer.SoldierID] = (soldiers.ContainsKey(offer.SoldierID) ? soldiers[offer.SoldierID] : 0) + offer.Num;
                CitySoldierInfo held = (CitySoldierInfo)city.HoldedSoldierList[offer.SoldierID];
                // A zero or negative count is refused, as is a soldier type the city does not
                // hold.
                if (offer.Num <= 0 || held == null || held.Num < soldiers[offer.SoldierID])
                    ei = new ErrInfo(8, "The city does not hold these soldiers.");
            }
            Dictionary<int, int> goods = new Dictionary<int, int>();
            foreach (PtGuildGoodsTakeInfo offer in offerGoodsList)
            {
                if (ei.ErrCode != 0)
                    break;
                // Goods are summed per goods ID in the same way and checked against the player's
                // bag.
                goods[offer.GoodsID] = (goods.ContainsKey(offer.GoodsID) ? goods[offer.GoodsID] : 0) + offer.Num;
                PlayerBagGoodsInfo bag = player.GetBagGoods(offer.GoodsID);
                if (offer.Num <= 0 || bag == null || bag.Num < goods[offer.GoodsID])
                    ei = new ErrInfo(9, StringConfig.Instance.GetString("414"));
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildMemberOfferFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }

            // Nothing changes until every check has passed. One timestamp is shared by all records
            // of this offer.
            DateTime now = GetTime();
            // The bonus record may be null; bonuses are then still computed, saved with the offer
            // records and sent, but added to no total.
            GuildUserBounsInfo userBouns = gpInfo.GetGuildUserBouns(player.UserID);
            foreach (string name in offerGeneralList)
            {
                GuildGeneralInfo gen = new GuildGeneralInfo();
                gen.GuildID = guild.Id;
                gen.UserID = player.UserID;
                gen.GeneralName = name;
                gen.OfferTime = now;
                gpInfo.AddGuildGeneralInfo(gen);
                PushPointProc("xsp_SaveGuildGeneralOffer", player.UserID, "p_guildID", "int", guild.Id, "p_userID", "int", player.UserID, "p_generalName", "varchar", name, "p_offerTime", "datetime", now);
            }
            int soldierBouns = 0;
            foreach (KeyValuePair<int, int> offer in soldiers)
            {
                // The city's holding is reduced by the summed count, and a soldier-dismiss save
                // for that city is queued.
                CitySoldierInfo held = (CitySoldierInfo)city.HoldedSoldierList[offer.Key];
                held.Num -= offer.Value;
                DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveSoldierDismissItem(city, offer.Key, offer.Value, new DbAccessItem.OnFinishAsync(OnSavePointFinish), new object[] { "GuildMemberOffer", city.CityID }, true));
                GuildSoldierInfo pool;
                // A soldier type the guild has never pooled gets a new pool entry before the count
                // is added.
                if (!gpInfo.GetGuildSoldierList().TryGetValue(offer.Key, out pool))
                {
                    pool = new GuildSoldierInfo();
                    pool.GuildID = guild.Id;
                    pool.SoldierID = offer.Key;
                    gpInfo.AddGuildSoldierInfo(pool);
                }
                pool.Num += offer.Value;
                // The bonus is computed once per soldier type and cast to int. For example, 150
                // soldiers at a rate of 0.5 earn 75; any fraction is dropped.
                int bouns = (int)(offer.Value * ConfigInfo.Instance.GuildOfferSoldierBounsRate);
                soldierBouns += bouns;
                PushPointProc("xsp_SaveGuildSoldierOffer", player.UserID, "p_guildID", "int", guild.Id, "p_userID", "int", player.UserID, "p_soldierID", "int", offer.Key,
                    "p_num", "int", offer.Value, "p_bouns", "int", bouns, "p_offerTime", "datetime", now);
            }
            int goodsBouns = 0;
            foreach (KeyValuePair<int, int> offer in goods)
            {
                GoodsInfo info = GoodsManager.Instance.GetGoods(offer.Key);
                // Goods earn price × count; goods unknown to GoodsManager earn 0 but still move
                // from the bag to the guild.
                int bouns = info != null ? info.Price * offer.Value : 0;
                goodsBouns += bouns;
                player.DelBagGoods(offer.Key, offer.Value, false);
                guild.AddGuildGoods(offer.Key, offer.Value);
                PushPointProc("xsp_SaveGuildGoodsOffer", player.UserID, "p_guildID", "int", guild.Id, "p_userID", "int", player.UserID, "p_goodsID", "int", offer.Key,
                    "p_num", "int", offer.Value, "p_bouns", "int", bouns, "p_offerTime", "datetime", now);
            }
            // The running total Bouns grows by both parts, and each part is also tracked on its
            // own.
            if (userBouns != null)
            {
                userBouns.SoldierBouns += soldierBouns;
                userBouns.GoodsBouns += goodsBouns;
                userBouns.Bouns += soldierBouns + goodsBouns;
            }
            SvSendMsg(sessionID, PointCallback.OnGuildMemberOfferOK(cityID, soldierBouns, goodsBouns));
        }

        /// <summary>
        /// A page (from 1) of the offers the guild's members made, newest first, read from the
        /// offer log.
        /// </summary>
        public void OnViewGuildMemberOffer(int pagenum, int rowperpage, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            ErrInfo ei = GetPointGuild(sessionID, out player, out guild, out gpInfo);
            if (ei.ErrCode == 0 && (pagenum < 1 || rowperpage < 1))
                ei = new ErrInfo(3, "Pages are counted from 1 and hold at least one row.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnViewGuildMemberOfferFail(ei.ErrCode, ei.ErrMsg, pagenum, rowperpage));
                return;
            }
            // The offer log is read from the database, so the reply is sent later by
            // OnLoadGuildMemberOfferFinish. The session, page and row count travel in
            // FinishParams.
            ArrayList paramList = new ArrayList();
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_guildID", "int", guild.Id, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pageNum", "int", pagenum, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_rowPerPage", "int", rowperpage, false));
            DbAccessPool.MainDbAccess.Push(new DbAccessItem("xsp_LoadGuildMemberOffer", paramList, new DbAccessItem.OnFinishAsync(OnLoadGuildMemberOfferFinish), new object[] { sessionID, pagenum, rowperpage }, false));
        }

        private void OnLoadGuildMemberOfferFinish(DbAccessItem dbAccessItem)
        {
            short sessionID = (short)dbAccessItem.FinishParams[0];
            int pagenum = (int)dbAccessItem.FinishParams[1];
            int rowperpage = (int)dbAccessItem.FinishParams[2];
            // The procedure is expected to return two tables, the page of rows and the total
            // count. Anything less is treated as a failure.
            if (dbAccessItem.Result.ErrCode != 0 || dbAccessItem.OutDs == null || dbAccessItem.OutDs.Tables.Count < 2)
            {
                // When the database reported no error but the data is missing, -9999 is sent as
                // the code.
                SvSendMsg(sessionID, PointCallback.OnViewGuildMemberOfferFail(dbAccessItem.Result.ErrCode != 0 ? dbAccessItem.Result.ErrCode : -9999, dbAccessItem.Result.ErrMsg, pagenum, rowperpage));
                return;
            }
            PtGuildMemberOfferList list = new PtGuildMemberOfferList();
            foreach (DataRow row in dbAccessItem.OutDs.Tables[0].Rows)
            {
                PtGuildMemberOfferInfo pt = new PtGuildMemberOfferInfo();
                pt.UserId = HTBaseFunc.NullToInt(row["UserID"]);
                pt.EmperorName = GetPointEmperorName(pt.UserId);
                // Level is the member's current guild level, or 0 if the user has since left the
                // guild.
                Member member = Singleton<GuildTable>.Instance.GetMember(pt.UserId);
                pt.Level = member != null ? member.Level : 0;
                pt.OfferType = (byte)HTBaseFunc.NullToInt(row["OfferType"]);
                pt.OfferID = HTBaseFunc.NullToInt(row["OfferID"]);
                pt.OfferName = HTBaseFunc.NullToStr(row["OfferName"]);
                pt.OfferNum = HTBaseFunc.NullToInt(row["OfferNum"]);
                pt.OfferTime = HTBaseFunc.NullToDateTime(row["OfferTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                list.Add(pt);
            }
            // The total is the first cell of the second table, and pages are rounded up. For
            // example, 17 rows at 5 per page give (17 + 4) / 5 = 4 pages, and 0 rows give 0 pages.
            int total = HTBaseFunc.NullToInt(dbAccessItem.OutDs.Tables[1].Rows[0][0]);
            SvSendMsg(sessionID, PointCallback.OnViewGuildMemberOfferOK(pagenum, rowperpage, (total + rowperpage - 1) / rowperpage, list));
        }
        #endregion

        #region 据点战配置
        /// <summary>
        /// A page (from 1) of the guild's members, for the chairman to pick who commands the point.
        /// </summary>
        public void OnGetGuildMembersForPointFight(int pointID, int page, int size, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            // Any member may list members (chairman flag false), but the guild must have signed up
            // for the point.
            ErrInfo ei = GetPointGuild(sessionID, pointID, false, out player, out guild, out gpInfo, out point);
            if (ei.ErrCode == 0 && gpInfo.GetGuildPartInPointInfo(point) == null)
                ei = new ErrInfo(10, "Your guild does not take part in this point's fight.");
            if (ei.ErrCode == 0 && (page < 1 || size < 1))
                ei = new ErrInfo(5, "Pages are counted from 1 and hold at least one row.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGetGuildMembersForPointFightFail(ei.ErrCode, ei.ErrMsg, pointID, page, size));
                return;
            }
            // A null member list is treated as empty, which yields an empty page and a page count
            // of 0.
            List<Member> members = Singleton<GuildTable>.Instance.GetMemberListByGuildID(guild.Id) ?? new List<Member>();
            PtGuildMemberList list = new PtGuildMemberList();
            // Page 2 with size 10 covers indexes 10 to 19, stopping early at the end of the list.
            for (int i = (page - 1) * size; i < members.Count && i < page * size; i++)
            {
                Member member = members[i];
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(member.UserId);
                PtGuildMember pt = new PtGuildMember();
                pt.UserId = member.UserId;
                pt.Name = emperor != null ? emperor.EmperorName : "";
                pt.Level = (byte)member.Level;
                // Rank is the member's position in the whole list plus one, so ranks continue
                // across pages.
                pt.Rank = i + 1;
                pt.Title = member.UserId == guild.Chairman ? "Chairman" : "";
                pt.Reputation = emperor != null ? emperor.Reputation.ToString() : "0";
                pt.Lands = emperor != null && emperor.CityList != null ? emperor.CityList.Count : 0;
                // RecordTime is the current server time, the same for every row.
                pt.RecordTime = GetTime().ToString("yyyy-MM-dd HH:mm:ss");
                list.Add(pt);
            }
            // The page count rounds up. The guild's current control center for the point goes
            // along with the page.
            SvSendMsg(sessionID, PointCallback.OnGetGuildMembersForPointFightOK(pointID, page, (members.Count + size - 1) / size, list, gpInfo.GetGuildControlCenter(pointID)));
        }

        /// <summary>
        /// The chairman hands the command of the guild's fight for the point to a member.
        /// </summary>
        public void OnSetPointFightController(int pointID, int userID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, true, out player, out guild, out gpInfo, out point);
            GuildPartInPointInfo partin = ei.ErrCode == 0 ? gpInfo.GetGuildPartInPointInfo(point) : null;
            if (ei.ErrCode == 0 && partin == null)
                ei = new ErrInfo(10, "Your guild does not take part in this point's fight.");
            Member member = ei.ErrCode == 0 ? Singleton<GuildTable>.Instance.GetMember(userID) : null;
            if (ei.ErrCode == 0 && (member == null || member.GuildId != guild.Id))
                ei = new ErrInfo(6, "The player is not a member of your guild.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnSetPointFightControllerFail(ei.ErrCode, ei.ErrMsg, pointID, userID));
                return;
            }
            // The chosen member is stored as the part-in's fill-in man, and the whole part-in is
            // saved again.
            partin.FillinManID = userID;
            SavePointPartIn(partin);
            SvSendMsg(sessionID, PointCallback.OnSetPointFightControllerOK(pointID, gpInfo.GetGuildControlCenter(pointID)));
        }

        /// <summary>
        /// The chairman picks which of the guilds that signed up to assist him fight on his side
        /// (at most the AssitNum of his guild level), while the strategy may still be set.
        /// </summary>
        public void OnGuildAssitSet(int pointID, PtIntList assitList, bool isAttack, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, true, out player, out guild, out gpInfo, out point);
            GuildPartInPointInfo partin = ei.ErrCode == 0 ? gpInfo.GetGuildPartInPointInfo(point) : null;
            // isAttack chooses the pair of modes: the chairman must be the main party in that
            // direction, and his assists must be signed up in the matching assist mode.
            EnumPointPartInRelation mainMode = isAttack ? EnumPointPartInRelation.MainAttack : EnumPointPartInRelation.MainDefence;
            EnumPointPartInRelation assitMode = isAttack ? EnumPointPartInRelation.AssitAttack : EnumPointPartInRelation.AssitDefence;
            if (ei.ErrCode == 0 && (partin == null || partin.PartInMode != mainMode))
                ei = new ErrInfo(10, isAttack ? "Your guild does not attack this point." : "Your guild does not defend this point.");
            if (ei.ErrCode == 0 && !PointFightManager.Instance.GetPointFightTime().CanSetStrategyCfgForStrongPointFight())
                ei = new ErrInfo(5, "The point fight's strategy can no longer be set.");
            StrongPointGuildCfgInfo cfg = StrongPointManager.Instance.GetStrongPointGuildCfgInfo(guild.Level);
            // A guild level without a config allows 0 assists, so only an empty list can pass. An
            // empty list clears the selection.
            if (ei.ErrCode == 0 && assitList.Count > (cfg != null ? cfg.AssitNum : 0))
                ei = new ErrInfo(11, "Your guild may not take so many assisting guilds.");
            // The candidates are the guilds signed up to assist this guild at this point; on an
            // error the list is left empty.
            List<GuildPointInfo> candidates = ei.ErrCode == 0 ? GuildPointManager.Instance.GetPartInPointAssitList(guild.Id, point) : new List<GuildPointInfo>();
            List<GuildAssitSetInfo> newList = new List<GuildAssitSetInfo>();
            foreach (int assitID in assitList)
            {
                if (ei.ErrCode != 0)
                    break;
                // Each ID must be a candidate in the matching assist mode and must not repeat. [4,
                // 4] fails on the second 4 with error 12.
                GuildPointInfo assit = candidates.Find(c => c.GuildID == assitID);
                if (assit == null || assit.GetGuildPartInPointInfo(point).PartInMode != assitMode || newList.Exists(a => a.AssitGuildID == assitID))
                {
                    ei = new ErrInfo(12, "The guild has not signed up to assist you.");
                    break;
                }
                GuildAssitSetInfo set = new GuildAssitSetInfo();
                set.GuildID = guild.Id;
                set.PointID = pointID;
                set.AssitGuildID = assitID;
                set.Relation = assitMode;
                set.SetTime = GetTime();
                newList.Add(set);
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildAssitSetFail(ei.ErrCode, ei.ErrMsg, pointID, assitList, isAttack));
                return;
            }
            string sql;
            // SetGuildAssit gets the complete new selection, and its SQL is persisted under the
            // guild's ID.
            gpInfo.SetGuildAssit(point, newList, out sql);
            PushPointSql("GuildAssitSet", guild.Id, sql);
            PtGuildAssitSetList list = new PtGuildAssitSetList();
            // The reply lists every candidate in the matching assist mode and marks the chosen
            // ones, not only the selection.
            foreach (GuildPointInfo candidate in candidates)
                if (candidate.GetGuildPartInPointInfo(point).PartInMode == assitMode)
                    list.Add(ConvertGuildAssitSetInfo(candidate.Guild, newList.Exists(a => a.AssitGuildID == candidate.GuildID)));
            SvSendMsg(sessionID, PointCallback.OnGuildAssitSetOK(pointID, list, isAttack));
        }

        /// <summary>
        /// The chairman places offered generals on the point (order, magic, soldiers from the guild's
        /// pool) and the guild goods they take along; the previous placing is undone first.
        /// </summary>
        public void OnGuildGeneralSet(int pointID, PtGuildGeneralSetList generalSetList, PtGuildGoodsTakeList goodsTakeSetList, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, true, out player, out guild, out gpInfo, out point);
            if (ei.ErrCode == 0 && gpInfo.GetGuildPartInPointInfo(point) == null)
                ei = new ErrInfo(10, "Your guild does not take part in this point's fight.");
            if (ei.ErrCode == 0 && !PointFightManager.Instance.GetPointFightTime().CanSetGeneralCfgForStrongPointFight())
                ei = new ErrInfo(5, "Generals cannot be placed during the point fight.");
            // A GeneralMaxNum of zero or less sets no limit on generals here.
            if (ei.ErrCode == 0 && point.GeneralMaxNum > 0 && generalSetList.Count > point.GeneralMaxNum)
                ei = new ErrInfo(6, "Too many generals for this point.");
            StrongPointGuildCfgInfo cfg = StrongPointManager.Instance.GetStrongPointGuildCfgInfo(guild.Level);
            // ItemTakeNum limits the number of goods entries the chairman may take, not their
            // total quantity.
            if (ei.ErrCode == 0 && goodsTakeSetList.Count > (cfg != null ? cfg.ItemTakeNum : 0))
                ei = new ErrInfo(7, "Your guild may not take so many kinds of goods.");

            List<GuildGeneralInfo> current = ei.ErrCode == 0 ? gpInfo.GetGuildSeledGeneralList(pointID) : new List<GuildGeneralInfo>();
            // The soldier pool is simulated as if the old placing were undone: the guild's pool
            // plus the soldiers the currently placed generals lead. If type 2 has 50 in the pool
            // and a placed general leads 30 of it, 80 are available.
            Dictionary<int, int> pool = new Dictionary<int, int>();
            // On an earlier error this loops over an empty collection, so the simulation does no
            // work.
            foreach (GuildSoldierInfo soldier in ei.ErrCode == 0 ? gpInfo.GetGuildSoldierList().Values : new Dictionary<int, GuildSoldierInfo>().Values)
                pool[soldier.SoldierID] = soldier.Num;
            foreach (GuildGeneralInfo gen in current)
                if (gen.LeadSoldierID > 0 && gen.LeadSoldierNum > 0)
                    pool[gen.LeadSoldierID] = (pool.ContainsKey(gen.LeadSoldierID) ? pool[gen.LeadSoldierID] : 0) + gen.LeadSoldierNum;
            List<GuildGeneralInfo> placed = new List<GuildGeneralInfo>();
            // Each placing must name an offered general that is not already in this request and
            // not placed on another point. It must also have soldiers available and enough command
            // for them.
            foreach (PtGuildGeneralSetInfo set in generalSetList)
            {
                if (ei.ErrCode != 0)
                    break;
                GuildGeneralInfo gen = gpInfo.GetOfferGeneralInfo(set.GeneralName);
                if (gen == null || placed.Contains(gen))
                    ei = new ErrInfo(8, "The general is not offered to your guild.");
                else if (gen.ForPointID > 0 && gen.ForPointID != pointID)
                    ei = new ErrInfo(9, "The general is placed on another point.");
                else if (set.TakeNum < 0 || (set.TakeNum > 0 && (!pool.ContainsKey(set.SoldierID) || pool[set.SoldierID] < set.TakeNum)))
                    ei = new ErrInfo(11, "The guild does not have these soldiers.");
                else if (set.TakeNum > 0 && gen.General.Command < set.TakeNum * SoldierInfoManager.Instance.GetItem(set.SoldierID).Population)
                    ei = new ErrInfo(12, "The general cannot lead so many soldiers.");
                if (ei.ErrCode == 0)
                {
                    // Taken soldiers are subtracted as each general passes. With 80 available, a
                    // second general asking for 50 after a first took 50 fails with error 11.
                    if (set.TakeNum > 0)
                        pool[set.SoldierID] -= set.TakeNum;
                    placed.Add(gen);
                }
            }
            Dictionary<int, GuildGoodsTakeForPointInfo> takes = new Dictionary<int, GuildGoodsTakeForPointInfo>();
            Dictionary<int, GuildGoodsTakeForPointInfo> oldTakes = ei.ErrCode == 0 ? gpInfo.GetGuildTakedGoodsList(point) : null;
            foreach (PtGuildGoodsTakeInfo take in goodsTakeSetList)
            {
                if (ei.ErrCode != 0)
                    break;
                GuildGoods bag = guild.GetGuildGoods(take.GoodsID);
                // Available goods are the guild's bag count plus what this point already takes,
                // because the old take goes back. A repeated goods ID in the request is refused.
                int have = (bag != null ? bag.Num : 0) + (oldTakes.ContainsKey(take.GoodsID) ? oldTakes[take.GoodsID].Num : 0);
                if (take.Num <= 0 || takes.ContainsKey(take.GoodsID) || have < take.Num)
                {
                    ei = new ErrInfo(13, "The guild does not have these goods.");
                    break;
                }
                GuildGoodsTakeForPointInfo info = new GuildGoodsTakeForPointInfo();
                info.GuildID = guild.Id;
                info.PointID = pointID;
                info.GoodsID = take.GoodsID;
                info.Num = take.Num;
                takes.Add(take.GoodsID, info);
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildGeneralSetFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }

            // Every general placed on this point is reset first. Those not placed again are saved
            // now; the placed ones are saved once below with their new values.
            foreach (GuildGeneralInfo gen in current)
            {
                gen.ForPointID = 0;
                gen.OrderID = 0;
                gen.MagicUse = 0;
                gen.LeadSoldierID = 0;
                gen.LeadSoldierNum = 0;
                if (!placed.Contains(gen))
                    SaveGuildGeneralSet(gen);
            }
            // placed[i] matches generalSetList[i] because a general is added to placed only when
            // its placing passes, and any failure returned before this point.
            for (int i = 0; i < placed.Count; i++)
            {
                PtGuildGeneralSetInfo set = (PtGuildGeneralSetInfo)generalSetList[i];
                GuildGeneralInfo gen = placed[i];
                gen.ForPointID = pointID;
                gen.OrderID = set.OrderID;
                gen.MagicUse = set.MagicUse;
                // With no soldiers taken, the soldier ID is stored as 0 rather than the client's
                // value.
                gen.LeadSoldierID = set.TakeNum > 0 ? set.SoldierID : 0;
                gen.LeadSoldierNum = set.TakeNum;
                SaveGuildGeneralSet(gen);
            }
            // Every soldier type in the simulated pool is written back with its remaining count,
            // including types that came only from returned generals; a pool entry is created when
            // it is missing. Each type is saved.
            foreach (KeyValuePair<int, int> soldier in pool)
            {
                GuildSoldierInfo info;
                if (!gpInfo.GetGuildSoldierList().TryGetValue(soldier.Key, out info))
                {
                    info = new GuildSoldierInfo();
                    info.GuildID = guild.Id;
                    info.SoldierID = soldier.Key;
                    gpInfo.AddGuildSoldierInfo(info);
                }
                info.Num = soldier.Value;
                PushPointProc("xsp_SaveGuildSoldier", guild.Id, "p_guildID", "int", guild.Id, "p_soldierID", "int", soldier.Key, "p_num", "int", soldier.Value);
            }
            gpInfo.SetGuildGeneralListChanged(true);
            // Goods taken but absent from the guild bag get an entry with count 0 before the take
            // is set.
            foreach (GuildGoodsTakeForPointInfo take in takes.Values)
                if (guild.GetGuildGoods(take.GoodsID) == null)
                    guild.AddGuildGoods(take.GoodsID, 0);
            string sql;
            // SetGuildGoodsTake applies the new takes for the point, and its SQL is persisted
            // under the guild's ID.
            gpInfo.SetGuildGoodsTake(point, takes, out sql);
            PushPointSql("GuildGeneralSet", guild.Id, sql);
            SvSendMsg(sessionID, PointCallback.OnGuildGeneralSetOK(pointID, ConvertGuildGeneralList(gpInfo.GetGuildSeledGeneralList(pointID)),
                ConvertGuildGoodsTakeList(gpInfo.GetGuildTakedGoodsList(point)), ConvertGuildSoldierList(gpInfo)));
        }

        /// <summary>
        /// Saves the placing fields of one offered general, keyed by guild, user and general name.
        /// Reset generals are saved with zeros.
        /// </summary>
        private void SaveGuildGeneralSet(GuildGeneralInfo gen)
        {
            PushPointProc("xsp_SaveGuildGeneralSet", gen.GuildID, "p_guildID", "int", gen.GuildID, "p_userID", "int", gen.UserID, "p_generalName", "varchar", gen.GeneralName,
                "p_forPointID", "int", gen.ForPointID, "p_orderID", "int", gen.OrderID, "p_magicUse", "int", gen.MagicUse,
                "p_leadSoldierID", "int", gen.LeadSoldierID, "p_leadSoldierNum", "int", gen.LeadSoldierNum);
        }
        #endregion

        #region 奖励
        /// <summary>
        /// The chairman of the point's owner collects the point's gold (the RewardGold of his guild
        /// level) into his current city, once after each point fight.
        /// </summary>
        public void OnGuildReceivePointReward(int pointID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            ErrInfo ei = GetPointGuild(sessionID, pointID, true, out player, out guild, out gpInfo, out point);
            if (ei.ErrCode == 0 && point.OwnerGuildID != guild.Id)
                ei = new ErrInfo(5, "Your guild does not own this point.");
            // Once per fight: a reward taken at or after the last fight's start is refused. One
            // taken before it, or never taken, passes.
            if (ei.ErrCode == 0 && point.RewardGetTime >= PointFightManager.Instance.GetPointFightTime().LastStartTime)
                ei = new ErrInfo(6, "The reward of this point was already received.");
            StrongPointGuildCfgInfo cfg = StrongPointManager.Instance.GetStrongPointGuildCfgInfo(guild.Level);
            // A missing config or a RewardGold of zero or less means no reward.
            if (ei.ErrCode == 0 && (cfg == null || cfg.RewardGold <= 0))
                ei = new ErrInfo(7, "There is no reward for your guild's level.");
            // The gold goes to the emperor's current city, which must exist.
            PlayerCityInfo city = ei.ErrCode == 0 ? player.Emperor.CurrentCity : null;
            if (ei.ErrCode == 0 && city == null)
                ei = new ErrInfo(8, StringConfig.Instance.GetString("252"));
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnGuildReceivePointRewardFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }
            // The time is stamped before the gold is added, and both the stamp and the city are
            // then saved.
            point.RewardGetTime = GetTime();
            city.BaseInfo.Gold += cfg.RewardGold;
            PushPointProc("xsp_SaveStrongPointRewardGet", pointID, "p_pointID", "int", pointID, "p_rewardGetTime", "datetime", point.RewardGetTime);
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSavePointFinish), new object[] { "GuildReceivePointReward", city.CityID }, true));
            SvSendMsg(sessionID, PointCallback.OnGuildReceivePointRewardOK(pointID, cfg.RewardGold));
        }

        /// <summary>
        /// A winner of the point fight collects his award (his rank among his guild's top three):
        /// the goods of the reward config for his way of taking part and rank.
        /// </summary>
        public void OnReceivePointFightAward(int pointID, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            StrongPointInfo point;
            // Any member may ask, but the guild's history for the point must mark it as winner.
            ErrInfo ei = GetPointGuild(sessionID, pointID, false, out player, out guild, out gpInfo, out point);
            PointFightHistoryInfo history = ei.ErrCode == 0 ? gpInfo.GetPointFightHistoryInfo(pointID) : null;
            if (ei.ErrCode == 0 && (history == null || !history.IsWinner))
                ei = new ErrInfo(5, "Your guild did not win this point's fight.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnReceivePointFightAwardFail(ei.ErrCode, ei.ErrMsg, pointID));
                return;
            }
            // The database decides whether this user may receive the award and returns his way of
            // taking part, bonus and rank. The reply comes from OnReceivePointFightAwardFinish.
            ArrayList paramList = new ArrayList();
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pointID", "int", pointID, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_guildID", "int", guild.Id, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", player.UserID, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pointFightTime", "datetime", history.PointFightTime, false));
            DbAccessPool.MainDbAccess.Push(new DbAccessItem("xsp_ReceivePointFightAward", paramList, new DbAccessItem.OnFinishAsync(OnReceivePointFightAwardFinish), new object[] { sessionID, pointID, player.UserID }, false));
        }

        private void OnReceivePointFightAwardFinish(DbAccessItem dbAccessItem)
        {
            short sessionID = (short)dbAccessItem.FinishParams[0];
            int pointID = (int)dbAccessItem.FinishParams[1];
            // The player is found again by user ID rather than by session, and the award fails if
            // he is no longer online.
            PlayerInfo player = PlayerManager.Instance.GetPlayer((int)dbAccessItem.FinishParams[2]);
            DataTable dt = dbAccessItem.OutDs != null && dbAccessItem.OutDs.Tables.Count > 0 ? dbAccessItem.OutDs.Tables[0] : null;
            if (dbAccessItem.Result.ErrCode != 0 || dt == null || dt.Rows.Count == 0 || player == null)
            {
                // Database error 1 gets the no-award text, and any other error keeps the database
                // message. No error with no rows sends code 6.
                SvSendMsg(sessionID, PointCallback.OnReceivePointFightAwardFail(dbAccessItem.Result.ErrCode != 0 ? dbAccessItem.Result.ErrCode : 6,
                    dbAccessItem.Result.ErrCode == 1 ? "You have no award to receive for this point." : dbAccessItem.Result.ErrMsg, pointID));
                return;
            }
            int partInMode = HTBaseFunc.NullToInt(dt.Rows[0]["PartInMode"]);
            int bouns = HTBaseFunc.NullToInt(dt.Rows[0]["Bouns"]);
            int rank = HTBaseFunc.NullToInt(dt.Rows[0]["Rank"]);
            PtKeyValueList awards = new PtKeyValueList();
            // The reward list depends on the way of taking part and the rank. Goods the player
            // cannot receive are skipped and left out of the reply, while the rest are still
            // given.
            List<StrongPointRewardCfgInfo> rewards = StrongPointManager.Instance.GetStrongPointRewardCfgList(partInMode, rank);
            if (rewards != null)
            {
                foreach (StrongPointRewardCfgInfo reward in rewards)
                {
                    if (player.AsyncReceiptBagGoods(reward.RewardType, reward.Num, false, 3, true).ErrCode != 0)
                        continue;
                    PtKeyValueInfo kv = new PtKeyValueInfo();
                    kv.Key = reward.RewardType.ToString();
                    kv.Value = reward.Num.ToString();
                    awards.Add(kv);
                }
            }
            StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(pointID);
            SvSendMsg(sessionID, PointCallback.OnReceivePointFightAwardOK(pointID, point != null ? point.PointName : "", (byte)partInMode, bouns, rank, awards));
        }

        /// <summary>
        /// The goods of a group that members buy with their point-fight bonus, and the player's
        /// bonus.
        /// </summary>
        public void OnRequestBounsGoods(int groupType, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;
            PtMallGoodsList goodsList = new PtMallGoodsList();
            foreach (StrongPointBounsGoodsInfo goods in StrongPointManager.Instance.GetStrongPointBounsGoodsList().Values)
            {
                // Only available goods of the requested group with a known goods record are
                // offered.
                if (goods.GroupType != groupType || !goods.IsAvailable || goods.Goods == null)
                    continue;
                PtMallGoodsInfo pt = new PtMallGoodsInfo();
                pt.MallClass = groupType.ToString();
                pt.GoodsID = goods.GoodsID;
                // All three price fields carry the bonus cost, so the client shows no discount.
                pt.CurrPrice = goods.Bouns;
                pt.memberPrice = goods.Bouns;
                pt.OriginalPrice = goods.Bouns;
                // The limits are joined as week, day, owned points, owned areas, separated by
                // commas.
                pt.ExtraInfo = string.Format("{0},{1},{2},{3}", goods.WeekLimitNum, goods.DayLimitNum, goods.OwnerPointNum, goods.OwnerAreaNum);
                goodsList.Add(pt);
            }
            Guild guild = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
            // A player without a guild, or without a bonus record, is shown a bonus of 0.
            GuildUserBounsInfo userBouns = guild != null ? GuildPointManager.Instance.GetGuildPointInfo(guild.Id).GetGuildUserBouns(player.UserID) : null;
            PtGuildUserBounsInfo bouns = new PtGuildUserBounsInfo();
            bouns.GeneralBouns = new PtGuildGeneralBounsList();
            bouns.Bouns = userBouns != null ? userBouns.Bouns.ToString() : "0";
            if (userBouns != null)
            {
                bouns.LastSoldierBouns = userBouns.LastSoldierBouns;
                bouns.SoldierBouns = userBouns.SoldierBouns;
                bouns.LastGoodsBouns = userBouns.LastGoodsBouns;
                bouns.GoodsBouns = userBouns.GoodsBouns;
                // General bonuses are keyed by point ID; points that no longer resolve are
                // skipped.
                foreach (KeyValuePair<int, int> kv in userBouns.GeneralBouns)
                {
                    StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(kv.Key);
                    if (point == null)
                        continue;
                    PtGuildGeneralBounsInfo pt = new PtGuildGeneralBounsInfo();
                    pt.PointID = point.PointID;
                    pt.PointName = point.PointName;
                    pt.MainPosX = point.MapPos.X;
                    pt.MainPosY = point.MapPos.Y;
                    pt.MapArea = GetPointArea(point);
                    pt.PointIcon = point.PointIcon;
                    pt.PointDescribe = point.PointDescribe;
                    pt.GeneralBouns = kv.Value;
                    bouns.GeneralBouns.Add(pt);
                }
            }
            SvSendMsg(sessionID, PointCallback.OnSendBounsGoods(groupType, goodsList, bouns));
        }

        /// <summary>
        /// A member buys bonus goods with his bonus; his guild must own enough points, the week's and
        /// day's limits are kept by the database.
        /// </summary>
        public void OnBugGoodsUseBouns(int goodsID, int buyNum, short sessionID)
        {
            PlayerInfo player;
            Guild guild;
            GuildPointInfo gpInfo;
            ErrInfo ei = GetPointGuild(sessionID, out player, out guild, out gpInfo);
            // The goods are looked up even when GetPointGuild failed; the checks below run only
            // after success.
            StrongPointBounsGoodsInfo goods = StrongPointManager.Instance.GetStrongPointBounsGoodsInfo(goodsID);
            GuildUserBounsInfo userBouns = ei.ErrCode == 0 ? gpInfo.GetGuildUserBouns(player.UserID) : null;
            if (ei.ErrCode == 0 && (goods == null || !goods.IsAvailable || goods.Goods == null))
                ei = new ErrInfo(3, "These goods cannot be bought with bonus.");
            if (ei.ErrCode == 0 && buyNum <= 0)
                ei = new ErrInfo(4, "The number to buy must be positive.");
            // The guild must own at least OwnerPointNum points at purchase time.
            if (ei.ErrCode == 0 && StrongPointManager.Instance.GetGuildOwnerPointList(guild.Id).Count < goods.OwnerPointNum)
                ei = new ErrInfo(5, "Your guild does not own enough points for these goods.");
            // The cost is widened to long before the multiplication, so a large price × count such
            // as 2,000,000 × 2,000 compares correctly instead of wrapping around in int.
            if (ei.ErrCode == 0 && (userBouns == null || userBouns.Bouns < (long)goods.Bouns * buyNum))
                ei = new ErrInfo(6, "You do not have enough bonus.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, PointCallback.OnBugGoodsUseBounsFail(ei.ErrCode, ei.ErrMsg, goodsID, buyNum));
                return;
            }
            // The database repeats the bonus check and applies the week and day limits. The reply
            // comes from OnBuyGoodsUseBounsFinish, with the purchase values kept in FinishParams.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenBuyGoodsUseBounsItem(guild.Id, player.UserID, goodsID, buyNum, goods.Bouns * buyNum, GetTime(),
                new DbAccessItem.OnFinishAsync(OnBuyGoodsUseBounsFinish), new object[] { sessionID, player.UserID, guild.Id, goodsID, buyNum }, false));
        }

        private void OnBuyGoodsUseBounsFinish(DbAccessItem dbAccessItem)
        {
            short sessionID = (short)dbAccessItem.FinishParams[0];
            int userID = (int)dbAccessItem.FinishParams[1];
            int guildID = (int)dbAccessItem.FinishParams[2];
            int goodsID = (int)dbAccessItem.FinishParams[3];
            int buyNum = (int)dbAccessItem.FinishParams[4];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                // Database codes 1, 2 and 3 map to the bonus, weekly and daily refusals; any other
                // code passes on the database message.
                string msg = dbAccessItem.Result.ErrCode == 1 ? "You do not have enough bonus." : dbAccessItem.Result.ErrCode == 2 ? "The week's limit of these goods is reached." : dbAccessItem.Result.ErrCode == 3 ? "The day's limit of these goods is reached." : dbAccessItem.Result.ErrMsg;
                SvSendMsg(sessionID, PointCallback.OnBugGoodsUseBounsFail(dbAccessItem.Result.ErrCode, msg, goodsID, buyNum));
                return;
            }
            // The remaining bonus and this week's bought count are output parameters read by
            // position, 7 and 8. They depend on the parameter order GenBuyGoodsUseBounsItem
            // builds.
            int leftBouns = HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)dbAccessItem.SpParams[7]).Value);
            int buyNumWeek = HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)dbAccessItem.SpParams[8]).Value);
            // The in-memory bonus is overwritten with the database's value before the online
            // check, so it is updated even if the player has logged off.
            GuildUserBounsInfo userBouns = GuildPointManager.Instance.GetGuildPointInfo(guildID).GetGuildUserBouns(userID);
            if (userBouns != null)
                userBouns.Bouns = leftBouns;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(userID);
            if (player == null)
                return;
            // A new bag entry is added, then the bag entry is read again so the reply shows the
            // player's full count of these goods.
            PlayerBagGoodsInfo bag = new PlayerBagGoodsInfo();
            bag.GoodsID = goodsID;
            bag.Goods = GoodsManager.Instance.GetGoods(goodsID);
            bag.Num = buyNum;
            player.AddBagGoods(bag);
            bag = player.GetBagGoods(goodsID);
            StrongPointBounsGoodsInfo goods = StrongPointManager.Instance.GetStrongPointBounsGoodsInfo(goodsID);
            // The remaining weekly count is the limit minus this week's purchases, for example 5 −
            // 3 = 2. Goods without a weekly limit report 0.
            int weekLimit = goods != null ? goods.WeekLimitNum : 0;
            SvSendMsg(sessionID, PointCallback.OnBugGoodsUseBounsOK(goodsID, buyNum, ConvertBagGoodsInfo(bag), leftBouns.ToString(), weekLimit, weekLimit > 0 ? weekLimit - buyNumWeek : 0));
        }
        #endregion

        #region 战场
        public void OnViewPointFightBattle(int pointID, short sessionID)
        {
            if (PlayerManager.Instance.GetPlayer(sessionID) == null)
                return;
            PtBigRoundList rounds = BeachheadBattleManager.Instance.ConvertPointFightStateInfo(pointID);
            if (rounds == null)
            {
                // Code 1 means the point does not exist; code 2 means it exists but has no fight
                // state to show.
                SvSendMsg(sessionID, PointCallback.OnViewPointFightBattleFail(StrongPointManager.Instance.GetStrongPointInfo(pointID) == null ? 1 : 2, pointID));
                return;
            }
            SvSendMsg(sessionID, PointCallback.OnViewPointFightBattleOK(pointID, rounds));
        }

        /// <summary>
        /// The report of one small round; found = 4, else the level the lookup stopped at (0 point,
        /// 1 big round, 2 round, 3 small round).
        /// </summary>
        public void OnViewPointFightReport(int pointID, int roundNum, int roundID, int sRoundID, short sessionID)
        {
            if (PlayerManager.Instance.GetPlayer(sessionID) == null)
                return;
            string report;
            byte[] blobReport;
            int found = BeachheadBattleManager.Instance.GetPointFightReprot(pointID, roundNum, roundID, sRoundID, out report, out blobReport);
            if (found != 4)
            {
                // The fail code is the stopping level plus one, so stopping at the round level (2)
                // sends code 3.
                SvSendMsg(sessionID, PointCallback.OnViewPointFightReportFail(found + 1, pointID, roundNum, roundID, sRoundID));
                return;
            }
            // A non-empty binary report is sent in preference to the text report.
            if (blobReport != null && blobReport.Length > 0)
            {
                PtByteList bytes = new PtByteList();
                foreach (byte b in blobReport)
                    bytes.Add(b);
                SvSendMsg(sessionID, PointCallback.OnViewPointFightBlobReportOK(pointID, roundNum, roundID, sRoundID, bytes));
            }
            else
                SvSendMsg(sessionID, PointCallback.OnViewPointFightReportOK(pointID, roundNum, roundID, sRoundID, report));
        }

        /// <summary>
        /// A fighting guild's commander sends his orders and soldier allotments for the beachhead
        /// battle of the point.
        /// </summary>
        public void OnBeachheadBattleReady(int pointID, GuildOrderList guildOrders, PtBattleAlloSoldierInfoList alloSoldierInfos, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;
            StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(pointID);
            Guild guild = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
            // A missing point or guild, a time outside the fight, or a guild not in this point's
            // fight all give the same error 1.
            if (point == null || guild == null || !PointFightManager.Instance.GetPointFightTime().InStrongPointFighting() || !GuildPointManager.Instance.IsGuildJoinPointFight(guild.Id, point))
            {
                SvSendMsg(sessionID, PointCallback.OnRequestBattleFail(1, "Your guild is not in a battle for this point."));
                return;
            }
            // No reply is sent here; the orders are handed to BeachheadBattleManager along with
            // the user ID of the sender.
            BeachheadBattleManager.Instance.BeachheadBattleReady(pointID, guildOrders, alloSoldierInfos, player.UserID);
        }

        public void OnPlayerRequestBattleInfo(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;
            // Only a false result sends a reply here; on true, nothing more is sent by this
            // handler.
            if (!BeachheadBattleManager.Instance.PlayerRequestBattleInfo(player.UserID))
                SvSendMsg(sessionID, PointCallback.OnRequestBattleFail(1, "You are not in a beachhead battle."));
        }
        #endregion
    }
}
