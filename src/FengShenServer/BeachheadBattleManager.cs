/*
 * Keeps the live beachhead (先锋战) battles and a per-point archive of fight results in a single
 * process-wide instance. StartOneBeachheadBattle creates a battle together with a fresh, empty
 * round-report dictionary. That dictionary is stored in Situation under the point ID and also
 * handed to the battle, so whatever the battle records is what ConvertPointFightStateInfo and
 * GetPointFightReprot later read. LoadPointFightReprot rebuilds Situation from database rows, and
 * BeachheadBattleEnd drops a battle from the live list. Player requests are routed by scanning
 * that list, and soldier allocation spends guild goods counts and queues an asynchronous database
 * update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using VirtualWorld;
using ServerUtility;

namespace FengShenServer
{
    public class BeachheadBattleManager
    {
        /// <summary>
        /// Live battles; BeachheadBattleEnd removes entries. Info requests go to every battle in
        /// the list, while ready requests stop at the first battle that matches both the user and
        /// the point.
        /// </summary>
        private List<BeachheadBattle> battleList = new List<BeachheadBattle>();
        /// <summary>
        /// Created eagerly when the class is first used; every caller shares this one manager and
        /// its state.
        /// </summary>
        private static BeachheadBattleManager _instance = new BeachheadBattleManager();
        public static BeachheadBattleManager Instance { get { return _instance; } }
        /// <summary>
        /// Maps point ID to round number to BigRound; each BigRound maps round ID to RoundInfo,
        /// which maps small round ID to SmallRound. For a point started by StartOneBeachheadBattle,
        /// the inner dictionary is the same object the BeachheadBattle writes into.
        /// </summary>
        private Dictionary<int, Dictionary<int, BigRound>> Situation = new Dictionary<int, Dictionary<int, BigRound>>();

        #region 请求职位信息（先锋战）
        /// <summary>
        /// Asks every live battle to handle the request without stopping at the first success.
        /// Returns true if at least one battle accepted it, and false when there are no battles.
        /// </summary>
        public bool PlayerRequestBattleInfo(int userID)
        {
            bool ret = false;

            foreach (BeachheadBattle battle in battleList)
            {
                if (battle.RequestBattleInfo(userID))
                {
                    ret = true;
                }
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Collects the general's equipment at positions 10 and above as a map of goods ID to goods
        /// name. When two such slots hold the same goods ID, only the first one seen is kept. A
        /// null general or a null equip list yields an empty dictionary.
        /// </summary>
        public Dictionary<int, string> GetGeneralMagics(GeneralInfo general)
        {
            Dictionary<int, string> ret = new Dictionary<int, string>();

            if (general != null)
            {
                if (general.EquipList != null)
                {
                    foreach (DictionaryEntry entry in general.EquipList)
                    {
                        GeneralEquipInfo equip = (GeneralEquipInfo)entry.Value;
                        if (equip.EquipPos >= 10 && !ret.ContainsKey(equip.GoodsID))
                            ret.Add(equip.GoodsID, equip.Goods.GoodsName);
                    }
                }
            }

            return ret;
        }

        #region 玩家准备就绪（先锋战）
        /// <summary>
        /// 玩家准备就绪
        /// </summary>
        public void BeachheadBattleReady(int pointID, GuildOrderList guildOrders, PtBattleAlloSoldierInfoList alloSoldierInfos, int userID)
        {
            GuildTeam guildTeam = null;

            // Uses the first battle in which the user has a guild team, that team's big guild has
            // a SingleBattle, and the point ID matches; later battles are not examined. If no
            // battle matches, only a debug log is written.
            foreach (BeachheadBattle battle in battleList)
            {
                guildTeam = battle.GetGuildTeam(userID);

                if (guildTeam != null && guildTeam.BigGuild.SingleBattle != null && battle.Point.PointID == pointID)
                {
                    // Only the main team may replace the guild orders, and only while its big
                    // guild is in the Fighting state. An empty order list leaves the existing
                    // orders untouched.
                    if (guildTeam.MainTeam && guildTeam.BigGuild.BigGuildState == State.Fighting && guildOrders.Count > 0)
                    {
                        guildTeam.BigGuild.SetGuildOrder(guildOrders);
                    }

                    // Soldier allocation is optional: with an empty list the player is still
                    // marked ready below.
                    if (alloSoldierInfos.Count > 0)
                    {
                        List<AllocateInfo> allocInfos = new List<AllocateInfo>();
                        foreach (PtBattleAlloSoldierInfo info in alloSoldierInfos)
                        {
                            allocInfos.Add(AllocateInfo.Convert(info));
                        }

                        // The whole allocation list must pass the team's own check, and then one
                        // unit of goods 4821 must be charged from the guild's stock at this point.
                        // If either step fails, nothing is allocated, but the player is still
                        // marked ready.
                        if (guildTeam.CheckAllocateSoldierList(allocInfos))
                        {
                            // 检查能否拿出更多类型部队
                            if (CheckCanAllocateSoldier(guildTeam.GuildID, battle.Point, 4821))
                            {
                                guildTeam.AllocateSoldier(allocInfos);
                                guildTeam.CheckArmyGeneral();
                            }
                        }
                    }

                    // Runs for the matched team whether or not its orders or soldiers changed.
                    guildTeam.BigGuild.SingleBattle.PlayerReady(guildTeam);

                    // Returns after the first match, so the debug log below is reached only when
                    // no battle matched.
                    return;
                }
            }

            SvLogger.Debug("BeachheadErr: BeachheadBattleReady error");
        }

        /// <summary>
        /// 检查能否拿出更多类型部队
        /// </summary>
        /// <param name="guildID"></param>
        /// <param name="pointInfo"></param>
        /// <param name="goodsID"></param>
        public bool CheckCanAllocateSoldier(int guildID, StrongPointInfo pointInfo, int goodsID)
        {
            // Decrements the guild's in-memory count for this goods at this point before checking
            // it. For example, Num 1 becomes 0, the check passes, and a database update to 0 is
            // queued. Num 0 becomes -1, is reset to 0, and false is returned with no database
            // write. A goods ID not taken to this point returns false with nothing changed.
            GuildPointInfo info = GuildPointManager.Instance.GetGuildPointInfo(guildID);
            Dictionary<int, GuildGoodsTakeForPointInfo> goodsList = info.GetGuildTakedGoodsList(pointInfo);

            if (goodsList.ContainsKey(goodsID))
            {
                GuildGoodsTakeForPointInfo point = goodsList[goodsID];
                point.Num--;

                if (point.Num >= 0)
                {
                    ArrayList alDbAccessItem = new ArrayList();
                    string sql = string.Format("update guildgoodstake set Num={0} where PointID={1} and GuildID={2} and GoodsID={3};",
                                                point.Num, point.PointID, point.GuildID, point.GoodsID);
                    // The update runs later through DbAccessPool, and the point object is passed
                    // along so the callback can log it. True is returned before the write
                    // finishes, and the callback only logs a failure without restoring the count.
                    DbAccessItem dbAccessItem = new DbAccessItem(sql, OnUpdateGuildGoodsTakeFinish, new object[] { point }, false);
                    alDbAccessItem.Add(dbAccessItem);

                    if (alDbAccessItem.Count > 0)
                    {
                        DbAccessPool.MainDbAccess.Push(alDbAccessItem);
                    }

                    return true;
                }
                else
                {
                    point.Num = 0;
                    return false;
                }
            }

            return false;
        }

        private void OnUpdateGuildGoodsTakeFinish(DbAccessItem dbAccessItem)
        {
            // Logs only when the error code is nonzero. point.Num is read at callback time from
            // the shared object, so it may already reflect later decrements.
            GuildGoodsTakeForPointInfo point = (GuildGoodsTakeForPointInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("OnUpdateGuildGoodsTakeFinish Fail : pointID = {0}, guildID = {1}, goodsID = {2}, num = {3}, errCode = {4}, errMsg = {5}.",
                                point.PointID, point.GuildID, point.GoodsID, point.Num, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        #endregion

        #region 结束先锋战场
        public void BeachheadBattleEnd(BeachheadBattle battle)
        {
            // Removes only the live battle; its report stays in Situation, so its results can
            // still be queried.
            battleList.Remove(battle);
        }
        #endregion

        #region 军队赎回
        private void OnUpdateGuildSoldierFinish(DbAccessItem dbAccessItem)
        {
        }
        #endregion

        #region 开始一个先锋战
        public void StartOneBeachheadBattle(StrongPointInfo point, List<List<GuildPointInfo>> attackList, List<GuildPointInfo> defence)
        {
            SvLogger.Debug("StartOneBeachheadBattle Begin : PointID = {0}, PointName = {1}, AttackListCount = {2}, DefenceCount = {3}.",
                            point.PointID, point.PointName, attackList.Count, defence.Count);

            // Replaces any earlier report for this point, so starting a new fight here discards
            // the previous rounds, including rounds loaded from the database.
            if (Situation.ContainsKey(point.PointID)) Situation.Remove(point.PointID);
            Dictionary<int, BigRound> battleReport = new Dictionary<int, BigRound>();
            Situation.Add(point.PointID, battleReport);
            // The battle receives the same dictionary that is stored in Situation, so what it
            // records becomes visible to the report methods without any copying.
            BeachheadBattle aBattle = new BeachheadBattle(point, battleReport, attackList, defence);
            battleList.Add(aBattle);
            SvLogger.Debug("StartOneBeachheadBattle Done.");
        }
        #endregion

        #region 战局推演
        /// <summary>
        /// Converts the point's nested report into protocol lists, producing one PtBigRound per big
        /// round with its rounds and small rounds, in dictionary enumeration order. Returns null
        /// for an unknown point, and an empty list for a point whose battle has recorded nothing
        /// yet.
        /// </summary>
        public PtBigRoundList ConvertPointFightStateInfo(int pointID)
        {
            if (!Situation.ContainsKey(pointID))
            {
                return null;
            }

            Dictionary<int, BigRound> dicBigRounds = Situation[pointID];
            PtBigRoundList ptBigRoundList = new PtBigRoundList();

            foreach (BigRound bigRound in dicBigRounds.Values)
            {
                PtBigRound ptBigRound = new PtBigRound();
                ptBigRound.RoundNum = bigRound.RoundNum;
                ptBigRound.Type = bigRound.Type;
                ptBigRound.RoundInfoList = new PtRoundInfoList();
                PtRoundInfoList ptRoundInfoList = new PtRoundInfoList();

                foreach (RoundInfo roundInfo in bigRound.Rounds.Values)
                {
                    PtRoundInfo ptRoundInfo = new PtRoundInfo();
                    ptRoundInfo.LeftGuildName = roundInfo.LeftMainGuild;
                    ptRoundInfo.RightMainGuild = roundInfo.RightMainGuild;
                    ptRoundInfo.RoundID = roundInfo.RoundID;
                    PtSmallRoundList ptSmallRoundList = new PtSmallRoundList();

                    foreach (SmallRound smallRound in roundInfo.SmallRounds.Values)
                    {
                        PtSmallRound ptSmallRound = new PtSmallRound();
                        ptSmallRound.IsFighting = smallRound.IsFighting;
                        ptSmallRound.LeftGuildName = smallRound.LeftGuildName;
                        ptSmallRound.LeftMain = smallRound.LeftMain;
                        ptSmallRound.LeftWin = smallRound.LeftWin;
                        ptSmallRound.RightGuildName = smallRound.RightGuildName;
                        ptSmallRound.RightMain = smallRound.RightMain;
                        ptSmallRound.RightWin = smallRound.RightWin;
                        ptSmallRound.SRoundID = smallRound.SRoundID;

                        ptSmallRoundList.Add(ptSmallRound);
                    }

                    ptRoundInfo.SmallRoundList = ptSmallRoundList;
                    ptRoundInfoList.Add(ptRoundInfo);
                }

                ptBigRound.RoundInfoList = ptRoundInfoList;

                ptBigRoundList.Add(ptBigRound);
            }

            return ptBigRoundList;
        }

        /// <summary>
        /// Walks point, round number, round and small round in turn and returns how far it got: 0
        /// for an unknown point, 1 for an unknown round number, 2 for a missing round, 3 for a
        /// missing small round, and 4 when found with both outputs set. For example, a known point
        /// and round number with an unknown round ID returns 2, leaving report empty and blobreport
        /// null.
        /// </summary>
        public int GetPointFightReprot(int pointID, int roundNum, int roundID, int sRoundID, out string report, out byte[] blobreport)
        {
            report = "";
            blobreport = null;

            if (!Situation.ContainsKey(pointID))
            {
                return 0;
            }

            Dictionary<int, BigRound> dicBigRounds = Situation[pointID];

            if (!dicBigRounds.ContainsKey(roundNum))
            {
                return 1;
            }

            BigRound bigRound = dicBigRounds[roundNum];
            Dictionary<int, RoundInfo> dicRoundInfos = bigRound.Rounds;

            if (dicRoundInfos == null || !dicRoundInfos.ContainsKey(roundID))
            {
                return 2;
            }

            RoundInfo roundInfo = dicRoundInfos[roundID];
            Dictionary<int, SmallRound> dicSmallRounds = roundInfo.SmallRounds;

            if (dicSmallRounds == null || !dicSmallRounds.ContainsKey(sRoundID))
            {
                return 3;
            }

            SmallRound smallRound = dicSmallRounds[sRoundID];
            report = smallRound.Report;
            blobreport = smallRound.BlobReport;

            return 4;
        }

        /// <summary>
        /// Rebuilds Situation from one row per small round and returns true whenever it does not
        /// throw. The old contents are cleared only when the table has rows, so a null or empty
        /// table keeps them. Int32.Parse runs on each column's text, so an empty or non-numeric
        /// cell throws partway through and leaves Situation partly rebuilt. The Reprot column must
        /// hold a byte array.
        /// </summary>
        public bool LoadPointFightReprot(DataTable dt)
        {
            if (dt != null && dt.Rows.Count > 0)
            {
                Situation.Clear();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int pointID = Int32.Parse(dt.Rows[i]["PointID"].ToString());
                    int roundNum = Int32.Parse(dt.Rows[i]["RoundNum"].ToString());
                    int roundID = Int32.Parse(dt.Rows[i]["RoundID"].ToString());
                    int sRoundID = Int32.Parse(dt.Rows[i]["SRoundID"].ToString());
                    int type = Int32.Parse(dt.Rows[i]["Type"].ToString());
                    string leftMainGuild = dt.Rows[i]["LeftMainGuild"].ToString();
                    string leftGuildName = dt.Rows[i]["LeftGuildName"].ToString();
                    int leftIsWin = Int32.Parse(dt.Rows[i]["LeftIsWin"].ToString());
                    string rightMainGuild = dt.Rows[i]["RightMainGuild"].ToString();
                    string rightGuildName = dt.Rows[i]["RightGuildName"].ToString();
                    byte[] reprot = (byte[])dt.Rows[i]["Reprot"];
                    string reprotStr = dt.Rows[i]["ReprotStr"].ToString();

                    SmallRound smallRound = new SmallRound();
                    smallRound.IsFighting = false;
                    smallRound.LeftGuildName = leftGuildName;
                    // A side counts as main when its guild name equals that side's main guild
                    // name. Exactly one side wins, because RightWin is set to the negation of
                    // LeftWin; any LeftIsWin value other than 1 means the right side won.
                    smallRound.LeftMain = leftGuildName == leftMainGuild ? true : false;
                    smallRound.LeftWin = leftIsWin == 1 ? true : false;
                    smallRound.Report = reprotStr;
                    smallRound.BlobReport = reprot;
                    smallRound.RightGuildName = rightGuildName;
                    smallRound.RightMain = rightGuildName == rightMainGuild ? true : false;
                    smallRound.RightWin = !smallRound.LeftWin;
                    smallRound.SRoundID = sRoundID;

                    // This first pass only makes sure the point, round number and round containers
                    // exist. It also removes any small round with the same ID, so the later row
                    // wins. A BigRound's Type and a round's main guild names come from the first
                    // row that creates them; later rows do not change them.
                    if (Situation.ContainsKey(pointID))
                    {
                        Dictionary<int, BigRound> dicBigRounds = Situation[pointID];

                        if (dicBigRounds.ContainsKey(roundNum))
                        {
                            BigRound bigRound = dicBigRounds[roundNum];

                            if (bigRound.Rounds.ContainsKey(roundID))
                            {
                                RoundInfo roundInfo = bigRound.Rounds[roundID];

                                if (roundInfo.SmallRounds.ContainsKey(sRoundID))
                                {
                                    roundInfo.SmallRounds.Remove(sRoundID);
                                }
                            }
                            else
                            {
                                RoundInfo roundInfo = new RoundInfo();
                                roundInfo.LeftMainGuild = leftMainGuild;
                                roundInfo.RightMainGuild = rightMainGuild;
                                roundInfo.RoundID = roundID;
                                roundInfo.SmallRounds = new Dictionary<int, SmallRound>();

                                bigRound.Rounds.Add(roundID, roundInfo);
                            }
                        }
                        else
                        {
                            BigRound bigRound = new BigRound();
                            bigRound.RoundNum = roundNum;
                            bigRound.Type = type;
                            bigRound.Rounds = new Dictionary<int, RoundInfo>();

                            RoundInfo roundInfo = new RoundInfo();
                            roundInfo.LeftMainGuild = leftMainGuild;
                            roundInfo.RightMainGuild = rightMainGuild;
                            roundInfo.RoundID = roundID;
                            roundInfo.SmallRounds = new Dictionary<int, SmallRound>();

                            bigRound.Rounds.Add(roundID, roundInfo);

                            dicBigRounds.Add(roundNum, bigRound);
                        }
                    }
                    else
                    {
                        Dictionary<int, BigRound> dicBigRounds = new Dictionary<int, BigRound>();

                        BigRound bigRound = new BigRound();
                        bigRound.RoundNum = roundNum;
                        bigRound.Type = type;
                        bigRound.Rounds = new Dictionary<int, RoundInfo>();

                        RoundInfo roundInfo = new RoundInfo();
                        roundInfo.LeftMainGuild = leftMainGuild;
                        roundInfo.RightMainGuild = rightMainGuild;
                        roundInfo.RoundID = roundID;
                        roundInfo.SmallRounds = new Dictionary<int, SmallRound>();

                        bigRound.Rounds.Add(roundID, roundInfo);

                        dicBigRounds.Add(roundNum, bigRound);

                        Situation.Add(pointID, dicBigRounds);
                    }

                    // The second pass adds the small round. Its containers always exist by now,
                    // because the first pass either found them or created them.
                    if (Situation.ContainsKey(pointID))
                    {
                        Dictionary<int, BigRound> dicBigRounds = Situation[pointID];

                        if (dicBigRounds.ContainsKey(roundNum))
                        {
                            BigRound bigRound = dicBigRounds[roundNum];

                            if (bigRound.Rounds.ContainsKey(roundID))
                            {
                                RoundInfo roundInfo = bigRound.Rounds[roundID];

                                if (!roundInfo.SmallRounds.ContainsKey(sRoundID))
                                    roundInfo.SmallRounds.Add(sRoundID, smallRound);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 清除类数据
        /// </summary>
        public void ClearSituation()
        {
            // Drops every report. Live battles still hold their own dictionaries, but those are no
            // longer reachable through the report methods.
            Situation.Clear();
        }
        #endregion
    }
}
