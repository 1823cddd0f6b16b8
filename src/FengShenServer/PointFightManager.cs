/*
 * Runs the strong-point fight round: keeps the last and next round start and end times in memory
 * and in the strongpointfighttime table, starts a battle for each unsettled point at round start,
 * settles each point as it ends, and closes the round to schedule the next one. InitPointFightTime
 * loads and corrects the times at startup. AllPointFightStart clears the previous round's records
 * once per round, then either settles a point with no attackers at once through OnePointFightOver
 * or hands its battle to BeachheadBattleManager. OnePointFightOver records history, bonuses and
 * top-three awards, changes ownership and rewards the winning chairman; when no point is left
 * unsettled it calls AfterAllPointFightOver, which a timer armed at round start also calls at the
 * end time. A point counts as settled for the round once its LastFightTime is at or after
 * NextStartTime.
 */
namespace FengShenServer
{
    using FengShenProtocolServer;
    using FengShenServer.Game;
    using ServerUtility;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
using PointCallback = FengShenProtocolServer.PointCallback;

    public class PointFightManager
    {
        /// <summary>
        /// Holds the last and next round windows. NextStartTime is the boundary that marks a point
        /// settled for the current round, and AfterAllPointFightOver moves it forward.
        /// </summary>
        private PointFightTimeInfo _pointFightTime = new PointFightTimeInfo();
        /// <summary>
        /// ID of the timer armed in AllPointFightStart to close the round at NextEndTime. -1 means
        /// no timer is pending; AfterAllPointFightOver resets it to -1 after killing the timer, so
        /// a round closed early is not closed a second time.
        /// </summary>
        private long _allPointFightOverTimerID = -1L;
        /// <summary>
        /// Maps point ID to guild ID to soldier type ID to the net soldiers added between battle
        /// rounds. RecGuildSoldierAddForRoundStart builds it, and the point's entry is dropped when
        /// the point settles.
        /// </summary>
        private Dictionary<int, Dictionary<int, Dictionary<int, int>>> _guildPointFightSoldierAdjustList = new Dictionary<int, Dictionary<int, Dictionary<int, int>>>();
        /// <summary>
        /// Maps point ID to guild ID to general name to a "soldierID=count" snapshot taken when a
        /// battle round ends. RecGuildSoldierAddForRoundStart subtracts these counts at the next
        /// round's start.
        /// </summary>
        private Dictionary<int, Dictionary<int, Dictionary<string, string>>> _guildPointFightLastGeneralLeadList = new Dictionary<int, Dictionary<int, Dictionary<string, string>>>();
        /// <summary>
        /// Created by the static initializer, so the single instance exists before Instance is
        /// first read.
        /// </summary>
        private static PointFightManager _instance = new PointFightManager();

        /// <summary>
        /// Gives a user two goods and mails a notice that names both with their quantities. An
        /// online player receives them through AsyncReceiptBagGoods. For an offline user, two
        /// upserts add the quantities onto any existing rows in playerbaggoodsinfo, so repeated
        /// awards add up instead of failing on the key. The mail is sent in both cases and reads
        /// the user's emperor name, so userId must have an emperor record.
        /// </summary>
        private void AddGoodsToWinner(int userId, int goodsId, int Num, int goodsId2, int Num2)
        {
            string sql;
            // Always 0. It is written as GiftCertificateBuyNum only for newly inserted rows,
            // because the duplicate-key branch updates Num alone.
            int num = 0;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(userId);
            if (player != null)
            {
                player.AsyncReceiptBagGoods(goodsId, Num, false, 3, true);
                player.AsyncReceiptBagGoods(goodsId2, Num2, false, 3, true);
            }
            else
            {
                object[] objArray1;
                sql = string.Format("insert into playerbaggoodsinfo(UserID, GoodsID, Num,GiftCertificateBuyNum)select '{0}','{1}','{2}', '{3}'" + "on duplicate key update Num = Num+{2};", new object[] { userId, goodsId, Num, num });
                objArray1 = new object[] { userId, goodsId2, Num2, num };
                sql = sql + string.Format("insert into playerbaggoodsinfo(UserID, GoodsID, Num,GiftCertificateBuyNum)select '{0}','{1}','{2}', '{3}'" + "on duplicate key update Num = Num+{2};", objArray1);
                // Queued to run asynchronously. The callback only logs a failure, so the mail
                // below is sent whether or not the write succeeds.
                DbAccessPool.MainDbAccess.Push(new DbAccessItem(sql, ldbi => {
                    if (ldbi.Result.ErrCode != 0)
                    {
                        SvLogger.Error("AddGoodsToWinner Fail : ErrCode = {0}, ErrMsg = {1}.", new object[] { ldbi.Result.ErrCode, ldbi.Result.ErrMsg });
                    }
                }, null, true));
            }
            // System mail from sender ID 0 with a configured sender name. Both body lines use the
            // same configured per-item format, filled with a goods name and its count.
            Letter message = new Letter();
            message.SenderId = 0;
            message.Sender = StringConfig.Instance.GetString("134");
            message.ReceiverId = userId;
            message.Receiver = EmperorManager.Instance.GetEmperor(userId).EmperorName;
            message.Type = 2;
            message.Time = FengShenNetwork.Instance.GetTime(0);
            message.Status = 0;
            message.Fee = 0;
            message.SysId = 0;
            message.Title = StringConfig.Instance.GetString("12005");
            string str2 = StringConfig.Instance.GetString("12003");
            object[] args = new object[] { GoodsManager.Instance.GetGoods(goodsId).GoodsName, Num };
            str2 = str2 + string.Format(StringConfig.Instance.GetString("12004"), args);
            args = new object[] { GoodsManager.Instance.GetGoods(goodsId2).GoodsName, Num2 };
            message.Content = str2 + string.Format(StringConfig.Instance.GetString("12004"), args);
            Singleton<Mail>.Instance.Send(message);
        }

        /// <summary>
        /// Closes the round. It cancels the end-time timer if one is still pending, resets users'
        /// soldier bonuses, copies the Next times into Last and computes the following round, whose
        /// end is its start plus PointFightEndTims hours. For example, a next start at 20:00 with
        /// PointFightEndTims of 2 gives a next end of 22:00. The table is emptied and rewritten in
        /// one batch so that it holds just the one row InitPointFightTime reads back.
        /// </summary>
        private void AfterAllPointFightOver()
        {
            string sql = "";
            // This method runs either from the timer itself or from OnePointFightOver before the
            // end time. In the second case the timer must be killed here, or it would later fire
            // and move the freshly scheduled round forward a second time.
            if (this._allPointFightOverTimerID >= 0L)
            {
                SortedParamTimer.GetInstance().KillTimer(this._allPointFightOverTimerID);
                this._allPointFightOverTimerID = -1L;
            }
            GuildPointManager.Instance.ResetUserSoldierBouns();
            // Last has to copy Next before Next is overwritten with the following round.
            this._pointFightTime.LastStartTime = this._pointFightTime.NextStartTime;
            this._pointFightTime.LastEndTime = this._pointFightTime.NextEndTime;
            this._pointFightTime.NextStartTime = this._pointFightTime.GetNextPointFightStartTime();
            this._pointFightTime.NextEndTime = this._pointFightTime.NextStartTime.AddHours((double) ConfigInfo.Instance.PointFightEndTims);
            string str2 = sql;
            string[] textArray1 = new string[] { this._pointFightTime.LastStartTime.ToString("yyyy-MM-dd HH:mm:ss"), this._pointFightTime.LastEndTime.ToString("yyyy-MM-dd HH:mm:ss"), this._pointFightTime.NextStartTime.ToString("yyyy-MM-dd HH:mm:ss"), this._pointFightTime.NextEndTime.ToString("yyyy-MM-dd HH:mm:ss") };
            sql = str2 + string.Format("delete from strongpointfighttime;insert into strongpointfighttime(LastStartTime, LastEndTime, NextStartTime, NextEndTime) select '{0}', '{1}', '{2}', '{3}';", textArray1);
            if (sql != "")
            {
                DbAccessPool.MainDbAccess.Push(new DbAccessItem(sql, ldbi => {
                    if (ldbi.Result.ErrCode != 0)
                    {
                        SvLogger.Error("AfterAllPointFightOver Fail : ErrCode = {0}, ErrMsg = {1}.", new object[] { ldbi.Result.ErrCode, ldbi.Result.ErrMsg });
                    }
                }, null, true));
            }
            string[] textArray2 = new string[] { this._pointFightTime.NextStartTime.ToString("yyyy-MM-dd HH:mm:ss"), this._pointFightTime.NextEndTime.ToString("yyyy-MM-dd HH:mm:ss") };
            SvLogger.Debug(string.Format("AllPointFightOver : NextStartTime = {0}, NextEndTime = {1}.", textArray2), new object[0]);
        }

        /// <summary>
        /// Called at round start. The first loop checks whether any point already has a fight at or
        /// after NextStartTime. Such a point means this round's settling has already begun, so the
        /// previous round's records are cleared only once. The second loop handles each point still
        /// unsettled: a point with no attack groups stays with its owner without a battle and is
        /// settled at once with hasFight false. Any other point's battle goes to
        /// BeachheadBattleManager with both sides' lists.
        /// </summary>
        public void AllPointFightStart()
        {
            SvLogger.Debug("AllPointFightStart : StartTime = {0}, EndTime = {1}.", new object[] { this._pointFightTime.NextStartTime.ToString("yyyy-MM-dd HH:mm:ss"), this._pointFightTime.NextEndTime.ToString("yyyy-MM-dd HH:mm:ss") });
            bool alreadyStarted = false;
            ArrayList pointList = StrongPointManager.Instance.GetStrongPointList(false);
            foreach (StrongPointInfo info in pointList)
            {
                if (info.LastFightTime >= this._pointFightTime.NextStartTime)
                {
                    alreadyStarted = true;
                    break;
                }
            }
            if (!alreadyStarted)
            {
                this.BeforeAllPointFightStart();
            }
            bool hasPendingFight = false;
            // Copied before the loop because a settlement inside it can call
            // AfterAllPointFightOver, which moves NextStartTime on to the following round.
            // Comparing against this copy keeps both the loop and the timer check on the current
            // round.
            DateTime startTime = this._pointFightTime.NextStartTime;
            foreach (StrongPointInfo info2 in pointList)
            {
                if (info2.LastFightTime < startTime)
                {
                    hasPendingFight = true;
                    // Each inner list is one attacking group. OnePointFightOver treats the first
                    // guild of a group as its main guild.
                    List<List<GuildPointInfo>> attackList = GuildPointManager.Instance.GetPointFightAttackList(info2);
                    List<GuildPointInfo> defenceList = GuildPointManager.Instance.GetPointFightDefenceList(info2);
                    if (attackList.Count == 0)
                    {
                        // The owner keeps the point without a battle. Because hasFight is false,
                        // this gives no history, bonuses or goods.
                        this.OnePointFightOver(info2.PointID, info2.OwnerGuildID, false);
                    }
                    else
                    {
                        BeachheadBattleManager.Instance.StartOneBeachheadBattle(info2, attackList, defenceList);
                    }
                }
            }
            // If every point was already settled, the round is closed right away. Otherwise a
            // timer closes it at the scheduled end time, whether or not every battle has finished;
            // none when the points settled above (no attackers, no defender) already closed it.
            if (!hasPendingFight)
            {
                this.AfterAllPointFightOver();
            }
            else if (this._pointFightTime.NextStartTime == startTime)
            {
                // The callback ignores its arguments and only closes the round. Its ID is stored
                // so that an earlier close can kill the timer.
                this._allPointFightOverTimerID = SortedParamTimer.GetInstance().AddTimer((times, elapsed, timerID, param) => {
                    this.AfterAllPointFightOver();
                }, this._pointFightTime.NextEndTime);
            }
        }

        /// <summary>
        /// Clears the previous round's data before the first battle of a new round: users' general
        /// bonuses, fight history, the pointfightinforecord table and the beachhead situation. The
        /// in-memory clears happen at once, while the table delete is queued asynchronously and a
        /// failure is logged together with its SQL text.
        /// </summary>
        private void BeforeAllPointFightStart()
        {
            string sql = "";
            GuildPointManager.Instance.ClearUserGeneralBouns();
            GuildPointManager.Instance.ClearPointFightHistory();
            sql = sql + "delete from pointfightinforecord;";
            BeachheadBattleManager.Instance.ClearSituation();
            if (sql != "")
            {
                DbAccessPool.MainDbAccess.Push(new DbAccessItem(sql, ldbi => {
                    if (ldbi.Result.ErrCode != 0)
                    {
                        SvLogger.Error("BeforeAllPointFightStart Fail : ErrCode = {0}, ErrMsg = {1}, SQL = {2}.", new object[] { ldbi.Result.ErrCode, ldbi.Result.ErrMsg, sql });
                    }
                }, null, true));
            }
        }

        /// <summary>
        /// Drops both soldier records for a point once it settles, so the next round's first battle
        /// starts with no snapshot to subtract.
        /// </summary>
        private void ClearGuildSoldierAddAndLeftRec(int pointID)
        {
            this._guildPointFightSoldierAdjustList.Remove(pointID);
            this._guildPointFightLastGeneralLeadList.Remove(pointID);
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Callers see later changes, and any change they
        /// make alters this manager's records.
        /// </summary>
        public Dictionary<int, Dictionary<int, Dictionary<int, int>>> GetGuildSoldierAddRecInfo()
        {
            return this._guildPointFightSoldierAdjustList;
        }

        /// <summary>
        /// Returns the shared object, so any change made through it changes the schedule this
        /// manager uses.
        /// </summary>
        public PointFightTimeInfo GetPointFightTime()
        {
            return this._pointFightTime;
        }

        /// <summary>
        /// Loads the schedule at startup from the first row of dt and ignores any other rows, then
        /// corrects it against the current time. If the stored round ended while the server was
        /// down, that round becomes Last. Next then becomes the most recent computed round if it
        /// has not ended yet, or else the round after it. Last is then raised to the most recent
        /// computed round whenever that round ends later. Returns false only for a null table; an
        /// empty table leaves the existing time values in place before the correction.
        /// </summary>
        public bool InitPointFightTime(DataTable dt)
        {
            if (dt == null)
            {
                SvLogger.Error("PointFightTime Init Fail : Cannot init map with empty datatable.", new object[0]);
                return false;
            }
            if (dt.Rows.Count > 0)
            {
                this._pointFightTime.LastStartTime = HTBaseFunc.NullToDateTime(dt.Rows[0]["LastStartTime"]);
                this._pointFightTime.LastEndTime = HTBaseFunc.NullToDateTime(dt.Rows[0]["LastEndTime"]);
                this._pointFightTime.NextStartTime = HTBaseFunc.NullToDateTime(dt.Rows[0]["NextStartTime"]);
                this._pointFightTime.NextEndTime = HTBaseFunc.NullToDateTime(dt.Rows[0]["NextEndTime"]);
            }
            // time3 is the current time. time4 and time5 are the start and end of the round that
            // GetLastPointFightStartTime gives, with the end set to the start plus
            // PointFightEndTims hours.
            DateTime time3 = FengShenNetwork.Instance.GetTime(0);
            DateTime time4 = this._pointFightTime.GetLastPointFightStartTime();
            DateTime time5 = time4.AddHours((double) ConfigInfo.Instance.PointFightEndTims);
            if (this._pointFightTime.NextEndTime < time3)
            {
                this._pointFightTime.LastStartTime = this._pointFightTime.NextStartTime;
                this._pointFightTime.LastEndTime = this._pointFightTime.NextEndTime;
                // Example with PointFightEndTims of 2: the stored NextEndTime is yesterday 22:00,
                // the computed round is today 20:00 to 22:00, and it is now 21:00 today. That
                // round has not ended, so Next becomes today 20:00 to 22:00. The check below then
                // also sets Last to that round, because 22:00 today is later than 22:00 yesterday.
                if (time5 < time3)
                {
                    this._pointFightTime.NextStartTime = this._pointFightTime.GetNextPointFightStartTime();
                    this._pointFightTime.NextEndTime = this._pointFightTime.NextStartTime.AddHours((double) ConfigInfo.Instance.PointFightEndTims);
                }
                else
                {
                    this._pointFightTime.NextStartTime = time4;
                    this._pointFightTime.NextEndTime = time5;
                }
            }
            // This check also runs when the stored Next has not passed, so after it LastEndTime is
            // at least time5.
            if (time5 > this._pointFightTime.LastEndTime)
            {
                this._pointFightTime.LastStartTime = time4;
                this._pointFightTime.LastEndTime = time5;
            }
            return true;
        }

        /// <summary>
        /// Settles one point for the round. With hasFight, every guild on both sides gets a history
        /// row, and each selected general earns its user 500 bonus if its side won or 100 if it
        /// lost. The winning side's top three users per guild are then written as awards. After
        /// that, ownership passes to winMainGuildID, both chairmen are told of a change of owner,
        /// and the winning chairman gets goods. All SQL goes into one batch that is queued once.
        /// </summary>
        public void OnePointFightOver(int pointID, int winMainGuildID, bool hasFight)
        {
            SvLogger.Debug("OnePointFightOver : PointID = {0}, WinMainGuildID = {1}, HasFight = {2}.", new object[] { pointID, winMainGuildID, hasFight });
            StrongPointInfo strongPoint = StrongPointManager.Instance.GetStrongPointInfo(pointID);
            // An unknown point ID is ignored with nothing recorded, so this call cannot close the
            // round.
            if (strongPoint == null) return;
            string sql = "";
            DateTime time = FengShenNetwork.Instance.GetTime(0);
            if (hasFight)
            {
                List<List<GuildPointInfo>> attackList = GuildPointManager.Instance.GetPointFightAttackList(strongPoint);
                List<GuildPointInfo> defenceList = GuildPointManager.Instance.GetPointFightDefenceList(strongPoint);
                Dictionary<int, Dictionary<int, int>> winnerBounsList = new Dictionary<int, Dictionary<int, int>>();
                List<GuildPointInfo> winnerList = null;
                // OwnerGuildID is only reassigned further down, so here it is still the owner
                // before the fight. If the owner won, the defence list is the winning list;
                // otherwise the loop below picks the attack group whose main guild won.
                if (strongPoint.OwnerGuildID == winMainGuildID)
                {
                    winnerList = defenceList;
                }
                foreach (GuildPointInfo info in defenceList)
                {
                    PointFightHistoryInfo history = new PointFightHistoryInfo();
                    history.PointID = pointID;
                    history.GuildID = info.GuildID;
                    // The owner guild is the main defender and every other defending guild is an
                    // ally. All defenders share the same IsWinner value.
                    history.PartInMode = (info.GuildID == strongPoint.OwnerGuildID) ? EnumPointPartInRelation.DefenceMain : EnumPointPartInRelation.DefenceAlly;
                    history.PointFightTime = this._pointFightTime.NextStartTime;
                    history.IsWinner = strongPoint.OwnerGuildID == winMainGuildID;
                    info.AddPointFightHistoryInfo(history);
                    // An upsert, so an existing row with the same key is overwritten with this
                    // round's mode, time and result instead of failing.
                    sql = sql + string.Format("insert into PointFightHistoryInfo(PointID, GuildID, PartInMode, PointFightTime, IsWinner) select {0}, {1}, {2}, '{3}', {4} on duplicate key update PartInMode={2}, PointFightTime='{3}', IsWinner={4};", new object[] { history.PointID, history.GuildID, (int) history.PartInMode, history.PointFightTime.ToString("yyyy-MM-dd HH:mm:ss"), history.IsWinner ? 1 : 0 });
                }
                foreach (List<GuildPointInfo> attackGroup in attackList)
                {
                    if (attackGroup[0].GuildID == winMainGuildID)
                    {
                        winnerList = attackGroup;
                    }
                    foreach (GuildPointInfo info in attackGroup)
                    {
                        PointFightHistoryInfo history = new PointFightHistoryInfo();
                        history.PointID = pointID;
                        history.GuildID = info.GuildID;
                        // The first guild of a group is its main attacker. Only the group led by
                        // winMainGuildID is marked as winner, so every other attack group also
                        // loses.
                        history.PartInMode = (info.GuildID == attackGroup[0].GuildID) ? EnumPointPartInRelation.AttackMain : EnumPointPartInRelation.AttackAlly;
                        history.PointFightTime = this._pointFightTime.NextStartTime;
                        history.IsWinner = attackGroup[0].GuildID == winMainGuildID;
                        info.AddPointFightHistoryInfo(history);
                        sql = sql + string.Format("insert into PointFightHistoryInfo(PointID, GuildID, PartInMode, PointFightTime, IsWinner) select {0}, {1}, {2}, '{3}', {4} on duplicate key update PartInMode={2}, PointFightTime='{3}', IsWinner={4};", new object[] { history.PointID, history.GuildID, (int) history.PartInMode, history.PointFightTime.ToString("yyyy-MM-dd HH:mm:ss"), history.IsWinner ? 1 : 0 });
                    }
                }
                // The rate for defenders: 500 when the owner kept the point, otherwise 100. It is
                // reassigned for each attack group below.
                int bouns = (strongPoint.OwnerGuildID == winMainGuildID) ? 500 : 100;
                Hashtable userBounsTable = new Hashtable();
                foreach (GuildPointInfo info in defenceList)
                {
                    // Each guild's rows carry only its own members' bonuses.
                    userBounsTable.Clear();
                    foreach (GuildGeneralInfo general in info.GetGuildSeledGeneralList(strongPoint))
                    {
                        GuildUserBounsInfo userBouns = info.GetGuildUserBouns(general.UserID);
                        if (userBouns != null)
                        {
                            if (userBouns.GeneralBouns.ContainsKey(pointID))
                            {
                                userBouns.GeneralBouns[pointID] += bouns;
                            }
                            else
                            {
                                userBouns.GeneralBouns.Add(pointID, bouns);
                            }
                            userBouns.Bouns += bouns;
                            // Sums the bonus per user, because one user can field several
                            // generals. For example, a user with three generals on a losing side
                            // gets a single row of 300.
                            userBounsTable[userBouns.UserID] = HTBaseFunc.NullToInt(userBounsTable[userBouns.UserID]) + bouns;
                            if (strongPoint.OwnerGuildID == winMainGuildID)
                            {
                                Dictionary<int, int> guildBouns = null;
                                if (winnerBounsList.ContainsKey(info.GuildID))
                                {
                                    guildBouns = winnerBounsList[info.GuildID];
                                }
                                else
                                {
                                    guildBouns = new Dictionary<int, int>();
                                    winnerBounsList.Add(info.GuildID, guildBouns);
                                }
                                if (guildBouns.ContainsKey(general.UserID))
                                {
                                    guildBouns[general.UserID] += bouns;
                                }
                                else
                                {
                                    // A winning user's first general seeds the award score with
                                    // that user's SoldierBouns, and later generals add only the
                                    // fight bonus. For example, SoldierBouns of 40 and two
                                    // generals give 40 + 500 + 500 = 1040.
                                    guildBouns.Add(general.UserID, userBouns.SoldierBouns + bouns);
                                }
                            }
                        }
                    }
                    foreach (DictionaryEntry entry in userBounsTable)
                    {
                        // The BounsType 1 row and the guild user total are both upserts that add
                        // this fight's bonus onto any existing value, with ifnull treating a null
                        // column as 0.
                        sql = sql + string.Format("insert into guildofferbouns(GuildID, UserID, BounsType, BounsNum, PointID, BounsTime) select {0}, {1}, {2}, {3}, {4}, '{5}' on duplicate key update BounsNum=ifnull(BounsNum,0)+{3};", new object[] { info.GuildID, (int) entry.Key, 1, (int) entry.Value, pointID, time.ToString("yyyy-MM-dd HH:mm:ss") });
                        sql = sql + string.Format("insert into guilduserbouns(GuildID, UserID, Bouns) select {0}, {1}, {2} on duplicate key update Bouns=ifnull(Bouns,0)+{2};", info.GuildID, (int) entry.Key, (int) entry.Value);
                    }
                }
                foreach (List<GuildPointInfo> attackGroup in attackList)
                {
                    bouns = (attackGroup[0].GuildID == winMainGuildID) ? 500 : 100;
                    // Recreated for each attack group and also cleared for each guild below, so
                    // each guild's rows again carry only its own members' bonuses.
                    userBounsTable = new Hashtable();
                    foreach (GuildPointInfo info in attackGroup)
                    {
                        userBounsTable.Clear();
                        foreach (GuildGeneralInfo general in info.GetGuildSeledGeneralList(strongPoint))
                        {
                            GuildUserBounsInfo userBouns = info.GetGuildUserBouns(general.UserID);
                            if (userBouns != null)
                            {
                                if (userBouns.GeneralBouns.ContainsKey(pointID))
                                {
                                    userBouns.GeneralBouns[pointID] += bouns;
                                }
                                else
                                {
                                    userBouns.GeneralBouns.Add(pointID, bouns);
                                }
                                userBouns.Bouns += bouns;
                                userBounsTable[userBouns.UserID] = HTBaseFunc.NullToInt(userBounsTable[userBouns.UserID]) + bouns;
                                if (attackGroup[0].GuildID == winMainGuildID)
                                {
                                    Dictionary<int, int> guildBouns = null;
                                    if (winnerBounsList.ContainsKey(info.GuildID))
                                    {
                                        guildBouns = winnerBounsList[info.GuildID];
                                    }
                                    else
                                    {
                                        guildBouns = new Dictionary<int, int>();
                                        winnerBounsList.Add(info.GuildID, guildBouns);
                                    }
                                    if (guildBouns.ContainsKey(general.UserID))
                                    {
                                        guildBouns[general.UserID] += bouns;
                                    }
                                    else
                                    {
                                        guildBouns.Add(general.UserID, userBouns.SoldierBouns + bouns);
                                    }
                                }
                            }
                        }
                        foreach (DictionaryEntry entry in userBounsTable)
                        {
                            sql = sql + string.Format("insert into guildofferbouns(GuildID, UserID, BounsType, BounsNum, PointID, BounsTime) select {0}, {1}, {2}, {3}, {4}, '{5}' on duplicate key update BounsNum=ifnull(BounsNum,0)+{3};", new object[] { info.GuildID, (int) entry.Key, 1, (int) entry.Value, pointID, time.ToString("yyyy-MM-dd HH:mm:ss") });
                            sql = sql + string.Format("insert into guilduserbouns(GuildID, UserID, Bouns) select {0}, {1}, {2} on duplicate key update Bouns=ifnull(Bouns,0)+{2};", info.GuildID, (int) entry.Key, (int) entry.Value);
                        }
                    }
                }
                // Builds, for each guild on the winning side, a list of its top three users by
                // award score from winnerBounsList. A winning guild with no entry there still gets
                // an empty list and so no award rows.
                Dictionary<int, List<PointFightAwardInfo>> awardList = new Dictionary<int, List<PointFightAwardInfo>>();
                foreach (GuildPointInfo info in winnerList)
                {
                    List<PointFightAwardInfo> guildAwardList = new List<PointFightAwardInfo>();
                    awardList.Add(info.GuildID, guildAwardList);
                    Dictionary<int, int> guildBouns = null;
                    if (winnerBounsList.ContainsKey(info.GuildID))
                    {
                        guildBouns = winnerBounsList[info.GuildID];
                    }
                    if (guildBouns != null)
                    {
                        foreach (KeyValuePair<int, int> pair in guildBouns)
                        {
                            PointFightAwardInfo award = new PointFightAwardInfo();
                            award.PointID = pointID;
                            award.GuildID = info.GuildID;
                            // winnerList[0] is the winning side's main guild. If it matches the
                            // pre-fight owner, the defence side won and defence modes are used;
                            // otherwise attack modes are used.
                            if (winnerList[0].GuildID == strongPoint.OwnerGuildID)
                            {
                                award.PartInMode = (info.GuildID == winnerList[0].GuildID) ? EnumPointPartInRelation.DefenceMain : EnumPointPartInRelation.DefenceAlly;
                            }
                            else
                            {
                                award.PartInMode = (info.GuildID == winnerList[0].GuildID) ? EnumPointPartInRelation.AttackMain : EnumPointPartInRelation.AttackAlly;
                            }
                            award.PointFightTime = this._pointFightTime.NextStartTime;
                            award.UserID = pair.Key;
                            award.Bouns = pair.Value;
                            award.Rank = 0;
                            award.Received = false;
                            if (guildAwardList.Count == 0)
                            {
                                guildAwardList.Add(award);
                            }
                            else
                            {
                                // An insertion sort in descending order: the award goes before the
                                // first entry with a strictly lower score, so earlier entries stay
                                // ahead on ties. For example, with [900, 600, 600] a new 700 goes
                                // in at index 1 and the list is trimmed to [900, 700, 600]. A new
                                // 600 finds no lower entry, is appended at index 3 and then
                                // trimmed away.
                                int index = guildAwardList.Count;
                                for (int i = 0; i < guildAwardList.Count; i++)
                                {
                                    if (guildAwardList[i].Bouns < award.Bouns)
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                                guildAwardList.Insert(index, award);
                                if (guildAwardList.Count > 3)
                                {
                                    guildAwardList.RemoveRange(3, guildAwardList.Count - 3);
                                }
                            }
                        }
                    }
                }
                foreach (KeyValuePair<int, List<PointFightAwardInfo>> pair in awardList)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        // Rank is the 1-based position in the sorted list. Received is always
                        // written as 0, and an existing award row is overwritten.
                        sql = sql + string.Format("insert into PointFightAwardInfo(PointID, GuildID, PartInMode, PointFightTime, UserID, Bouns, Rank, Received) select {0}, {1}, {2}, '{3}', {4}, {5}, {6}, {7} on duplicate key update Bouns={5}, Rank={6}, Received={7};", new object[] { pointID, pair.Key, (int) pair.Value[i].PartInMode, pair.Value[i].PointFightTime.ToString("yyyy-MM-dd HH:mm:ss"), pair.Value[i].UserID, pair.Value[i].Bouns, i + 1, 0 });
                    }
                }
            }
            // Captured before OwnerGuildID changes on the next lines, so the notification below
            // can still reach the previous owner's chairman. flag marks an actual change of owner.
            Guild owner = strongPoint.OwnerGuild;
            bool flag = strongPoint.OwnerGuildID != winMainGuildID;
            strongPoint.OwnerGuildID = winMainGuildID;
            if (hasFight)
            {
                // TakeTime moves only when a battle took place. LastFightTime always moves, and
                // that marks the point settled as long as the current time is at or after
                // NextStartTime.
                strongPoint.TakeTime = time;
            }
            strongPoint.LastFightTime = time;
            if (flag)
            {
                int ownWeeks = 0;
                // An OwnerChangeTime at or before 1900-01-01 counts as never set and leaves
                // ownWeeks at 0. Otherwise the whole weeks of the ending ownership are counted and
                // truncated: 20 days gives 20 / 7 = 2.86, so 2. MaxOwnWeeks keeps the longest such
                // span.
                if (strongPoint.OwnerChangeTime > Convert.ToDateTime("1900-01-01"))
                {
                    ownWeeks = (int) ((time - strongPoint.OwnerChangeTime).TotalDays / 7.0);
                }
                if (ownWeeks > strongPoint.MaxOwnWeeks)
                {
                    strongPoint.MaxOwnWeeks = ownWeeks;
                }
                strongPoint.OwnerChangeTime = time;
            }
            // Written whether or not the owner changed, so TakeTime and OwnerChangeTime are saved
            // again with their current values.
            sql = sql + string.Format("update strongpointinfo set OwnerGuildID={0}, TakeTime='{1}', LastFightTime='{2}', OwnerChangeTime='{3}', MaxOwnWeeks={4} where PointID={5};", new object[] { winMainGuildID, strongPoint.TakeTime.ToString("yyyy-MM-dd HH:mm:ss"), strongPoint.LastFightTime.ToString("yyyy-MM-dd HH:mm:ss"), strongPoint.OwnerChangeTime.ToString("yyyy-MM-dd HH:mm:ss"), strongPoint.MaxOwnWeeks, pointID });
            MapFieldInfo info2 = MapManager.Instance.GetField(strongPoint.MapPos);
            if (flag)
            {
                // The chairmen of both the previous and the new owner are told, if they are online
                // and not NPCs, and their map view of the point's field is refreshed. A null
                // previous owner is sent as guild ID 0.
                if (owner != null)
                {
                    EmperorInfo emperor = EmperorManager.Instance.GetEmperor(owner.Chairman);
                    if ((emperor != null) && !emperor.IsNPC)
                    {
                        PlayerInfo player = PlayerManager.Instance.GetPlayer(owner.Chairman);
                        if (player != null)
                        {
                            FengShenNetwork.Instance.SvSendMsg(player.SessionID, PointCallback.SendCallback.NotifyPointOwnerChanged(owner.Id, winMainGuildID));
                            emperor.RefreshMapFieldToPlayer(player, info2);
                        }
                    }
                }
                if (strongPoint.OwnerGuild != null)
                {
                    EmperorInfo info3 = EmperorManager.Instance.GetEmperor(strongPoint.OwnerGuild.Chairman);
                    if ((info3 != null) && !info3.IsNPC)
                    {
                        PlayerInfo info4 = PlayerManager.Instance.GetPlayer(strongPoint.OwnerGuild.Chairman);
                        if (info4 != null)
                        {
                            FengShenNetwork.Instance.SvSendMsg(info4.SessionID, PointCallback.SendCallback.NotifyPointOwnerChanged(owner != null ? owner.Id : 0, winMainGuildID));
                            info3.RefreshMapFieldToPlayer(info4, info2);
                        }
                    }
                }
            }
            // Goods go to the new owner's chairman only after a real fight, whether the point
            // changed hands or the owner held it, and never when that chairman's emperor is an
            // NPC. The goods IDs and counts are fixed here.
            if (hasFight && (strongPoint.OwnerGuild != null))
            {
                int chairman = Singleton<GuildTable>.Instance.GetGuild(strongPoint.OwnerGuildID).Chairman;
                if (!EmperorManager.Instance.GetEmperor(chairman).IsNPC)
                {
                    this.AddGoodsToWinner(chairman, 6304, 1, 6319, 1);
                }
            }
            if (sql != "")
            {
                DbAccessItem dbi = new DbAccessItem(sql, ldbi => {
                    if (ldbi.Result.ErrCode != 0)
                    {
                        SvLogger.Error("SaveOnePointFightOver Fail : PointID = {0}, WinGuildID = {1}, HasFight = {2}, ErrCode = {3}, ErrMsg = {4}.", new object[] { pointID, winMainGuildID, hasFight, ldbi.Result.ErrCode, ldbi.Result.ErrMsg });
                    }
                }, null, true);
                DbAccessPool.MainDbAccess.Push(dbi);
            }
            // The point's soldier records and expiry info are dropped once the write is queued,
            // whether or not the write succeeds.
            this.ClearGuildSoldierAddAndLeftRec(pointID);
            GuildPointManager.Instance.RemovePointExpireInfo(strongPoint);
            // flag2 is set when any point has not been settled since NextStartTime.
            bool flag2 = false;
            ArrayList pointList = StrongPointManager.Instance.GetStrongPointList(false);
            foreach (StrongPointInfo info5 in pointList)
            {
                if (info5.LastFightTime < this._pointFightTime.NextStartTime)
                {
                    flag2 = true;
                    break;
                }
            }
            // The round is closed here only when every point is settled and the end time has not
            // passed. Otherwise closing is left to the timer armed in AllPointFightStart.
            if (!flag2 && (time <= this._pointFightTime.NextEndTime))
            {
                this.AfterAllPointFightOver();
            }
        }

        /// <summary>
        /// Called with the two guilds of a battle round at a point. For each guild's selected
        /// generals, it subtracts the soldiers each general had when the previous round ended,
        /// taken from the RecGuildSoldierLeftForRoundOver snapshot, and adds what the general leads
        /// now. Results build up per soldier ID in _guildPointFightSoldierAdjustList. A guild with
        /// no snapshot yet for this point gets an empty entry, so its first round counts nothing.
        /// An unknown point is ignored.
        /// </summary>
        public void RecGuildSoldierAddForRoundStart(int pointID, int guildID1, int guildID2)
        {
            StrongPointInfo strongPointInfo = StrongPointManager.Instance.GetStrongPointInfo(pointID);
            if (strongPointInfo == null) return;
            Dictionary<int, Dictionary<int, int>> dictionary;
            if (this._guildPointFightSoldierAdjustList.ContainsKey(pointID))
            {
                dictionary = this._guildPointFightSoldierAdjustList[pointID];
            }
            else
            {
                dictionary = new Dictionary<int, Dictionary<int, int>>();
                this._guildPointFightSoldierAdjustList.Add(pointID, dictionary);
            }
            Dictionary<int, Dictionary<string, string>> dictionary2 = null;
            if (this._guildPointFightLastGeneralLeadList.ContainsKey(pointID))
            {
                dictionary2 = this._guildPointFightLastGeneralLeadList[pointID];
            }
            GuildPointInfo guildPointInfo = GuildPointManager.Instance.GetGuildPointInfo(guildID1);
            Dictionary<int, int> dictionary3;
            if (dictionary.ContainsKey(guildID1))
            {
                dictionary3 = dictionary[guildID1];
            }
            else
            {
                dictionary3 = new Dictionary<int, int>();
                dictionary.Add(guildID1, dictionary3);
            }
            // Example: with a snapshot of "5=120" and the general now leading 200 of soldier 5, ID
            // 5 gets +80. If the general now leads 150 of soldier 7 instead, ID 5 gets -120 and ID
            // 7 gets +150.
            List<GuildGeneralInfo> list = guildPointInfo.GetGuildSeledGeneralList(pointID);
            Dictionary<string, string> dictionary4 = null;
            if ((dictionary2 != null) && dictionary2.ContainsKey(guildID1))
            {
                dictionary4 = dictionary2[guildID1];
            }
            if ((dictionary4 != null) && (list != null))
            {
                foreach (GuildGeneralInfo general in list)
                {
                    // A general missing from the snapshot is treated as having led nothing, so its
                    // whole current count is added.
                    string str = "0=0";
                    if (dictionary4.ContainsKey(general.GeneralName))
                    {
                        str = dictionary4[general.GeneralName];
                    }
                    int num = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(str, "=", 0));
                    int num2 = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(str, "=", 1));
                    // Soldier ID 0 stands for no soldiers, so it is skipped both when subtracting
                    // and when adding.
                    if (num > 0)
                    {
                        if (dictionary3.ContainsKey(num))
                        {
                            dictionary3[num] -= num2;
                        }
                        else
                        {
                            dictionary3.Add(num, -num2);
                        }
                    }
                    if (general.LeadSoldierID > 0)
                    {
                        if (dictionary3.ContainsKey(general.LeadSoldierID))
                        {
                            dictionary3[general.LeadSoldierID] += general.LeadSoldierNum;
                        }
                        else
                        {
                            dictionary3.Add(general.LeadSoldierID, general.LeadSoldierNum);
                        }
                    }
                }
            }
            // Repeats the same steps for the second guild, building up into that guild's own
            // entry.
            GuildPointInfo info3 = GuildPointManager.Instance.GetGuildPointInfo(guildID2);
            Dictionary<int, int> dictionary7 = null;
            if (dictionary.ContainsKey(guildID2))
            {
                dictionary7 = dictionary[guildID2];
            }
            else
            {
                dictionary7 = new Dictionary<int, int>();
                dictionary.Add(guildID2, dictionary7);
            }
            List<GuildGeneralInfo> list2 = info3.GetGuildSeledGeneralList(pointID);
            Dictionary<string, string> dictionary8 = null;
            if ((dictionary2 != null) && dictionary2.ContainsKey(guildID2))
            {
                dictionary8 = dictionary2[guildID2];
            }
            if ((dictionary8 != null) && (list2 != null))
            {
                foreach (GuildGeneralInfo general in list2)
                {
                    string str = "0=0";
                    if (dictionary8.ContainsKey(general.GeneralName))
                    {
                        str = dictionary8[general.GeneralName];
                    }
                    int num = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(str, "=", 0));
                    int num2 = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(str, "=", 1));
                    if (num > 0)
                    {
                        if (dictionary7.ContainsKey(num))
                        {
                            dictionary7[num] -= num2;
                        }
                        else
                        {
                            dictionary7.Add(num, -num2);
                        }
                    }
                    if (general.LeadSoldierID > 0)
                    {
                        if (dictionary7.ContainsKey(general.LeadSoldierID))
                        {
                            dictionary7[general.LeadSoldierID] += general.LeadSoldierNum;
                        }
                        else
                        {
                            dictionary7.Add(general.LeadSoldierID, general.LeadSoldierNum);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For both guilds of a battle round that just ended, stores each selected general's
        /// soldier ID and count as "ID=count", keyed by general name. Each call replaces that
        /// guild's previous snapshot for the point. The next call to
        /// RecGuildSoldierAddForRoundStart subtracts these values.
        /// </summary>
        public void RecGuildSoldierLeftForRoundOver(int pointID, int guildID1, int guildID2)
        {
            StrongPointInfo strongPointInfo = StrongPointManager.Instance.GetStrongPointInfo(pointID);
            if (strongPointInfo == null) return;
            Dictionary<int, Dictionary<string, string>> dictionary;
            if (this._guildPointFightLastGeneralLeadList.ContainsKey(pointID))
            {
                dictionary = this._guildPointFightLastGeneralLeadList[pointID];
            }
            else
            {
                dictionary = new Dictionary<int, Dictionary<string, string>>();
                this._guildPointFightLastGeneralLeadList.Add(pointID, dictionary);
            }
            GuildPointInfo guildPointInfo = GuildPointManager.Instance.GetGuildPointInfo(guildID1);
            Dictionary<string, string> strs = new Dictionary<string, string>();
            if (dictionary.ContainsKey(guildID1))
            {
                dictionary[guildID1] = strs;
            }
            else
            {
                dictionary.Add(guildID1, strs);
            }
            List<GuildGeneralInfo> list = guildPointInfo.GetGuildSeledGeneralList(pointID);
            // Dictionary.Add throws on a repeated key, so general names must be unique within a
            // guild's selected list.
            foreach (GuildGeneralInfo guildGeneralInfo in list)
            {
                string str = string.Format("{0}={1}", guildGeneralInfo.LeadSoldierID, guildGeneralInfo.LeadSoldierNum);
                strs.Add(guildGeneralInfo.GeneralName, str);
            }
            // Takes the same snapshot for the second guild. If guildID2 equals guildID1, this
            // replaces the first guild's snapshot with a new one.
            GuildPointInfo info3 = GuildPointManager.Instance.GetGuildPointInfo(guildID2);
            Dictionary<string, string> strs2 = new Dictionary<string, string>();
            if (dictionary.ContainsKey(guildID2))
            {
                dictionary[guildID2] = strs2;
            }
            else
            {
                dictionary.Add(guildID2, strs2);
            }
            List<GuildGeneralInfo> list2 = info3.GetGuildSeledGeneralList(pointID);
            foreach (GuildGeneralInfo info4 in list2)
            {
                string str2 = string.Format("{0}={1}", info4.LeadSoldierID, info4.LeadSoldierNum);
                strs2.Add(info4.GeneralName, str2);
            }
        }

        public static PointFightManager Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
