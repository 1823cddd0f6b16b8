/*
 * Holds quest definitions loaded from the database, keyed by quest id, and the quest records of
 * each loaded user, keyed by user id. From these it decides which quests a player may take, which
 * are complete and what completing one grants. Listing runs OnGetQuests or OnGetFinishQuests
 * through GetAvailiableQuests or IsAcceptable into ConditionCheck with prev set, and that check
 * can move records into Accept. Completion runs OnCompleteQuest through FinishQuest and IsFinished
 * into ConditionCheck on finish conditions, then hands out rewards and offers follow-ups through
 * GetNextQuests. ConditionCheck reads emperor, city, guild, bag, money and recorded-operation
 * state from other managers, and any consumption it queues runs only after every condition passes.
 * A user's records must be in userquests, through the LoadUserQuests overloads, before listing or
 * finishing works for that user, while the online-time reward handlers at the end use only the
 * player's HortationList.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading;
using FengShenProtocolServer;
using FengShenProtocolServer.BuildCallback;
using FengShenServer;
using QuestProtocolServer;
using QuestProtocolServer.QuestCallback;
using System;
using BuildCallback = FengShenProtocolServer.BuildCallback;
using QuestCallback = QuestProtocolServer.QuestCallback;

namespace FengShenServer.Game
{
    using _D = System.Collections.Generic.Dictionary<int, Quest>;
    using _DU = System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<UserQuest>>;

    /// <summary>
    /// The single shared instance comes from the Singleton&lt;QuestTable&gt; base. The class also
    /// implements the quest protocol's IReceiveRequest interface. The public On methods near the
    /// end take a session id, look the player up through PlayerManager and reply through
    /// FengShenNetwork.SvSendMsg.
    /// </summary>
    public sealed class QuestTable : Singleton<QuestTable>, QuestProtocolServer.QuestRequest.IReceiveRequest
    {
        /// <summary>
        /// Quest definitions by id. Init fills this map and UpdateQuest clears and refills it.
        /// Every user shares the same Quest objects, and UpdateRepeatQuest writes recomputed dates
        /// into their precondition Condition objects, so all players see one repeat window per
        /// quest.
        /// </summary>
        private _D quests;  // key: questid
        /// <summary>
        /// Loaded quest records per user. A present key means the user's records are loaded, even
        /// when the list is empty. An absent key makes IndexOfQuest return -1 and the listing
        /// methods return null. Records are appended when a quest first becomes acceptable, and
        /// they leave only when the whole list is replaced or removed.
        /// </summary>
        private _DU userquests; // key: userid

        /// <summary>
        /// Time of the last UpdateRepeatQuest run. Until the first run it holds DateTime's default
        /// value, whose date is earlier than any real date, so the first OnGetQuests call
        /// recomputes the repeat windows if Init did not.
        /// </summary>
        private DateTime _LastUpdatTime;

        /// <summary>
        /// Only empty maps are created here. Definitions arrive through Init or UpdateQuest, and
        /// user records through the LoadUserQuests overloads or AddUserQuest.
        /// </summary>
        public QuestTable()
        {
            quests = new _D();
            userquests = new _DU();
        }

        public void Init()
        {
            // A null result leaves the table as it was and returns before UpdateRepeatQuest, so
            // _LastUpdatTime keeps its default and the first quest listing recomputes the windows.
            List<Quest> q = DbAccess.Instance.LoadQuest();

            if (q == null)
                return;

            foreach (Quest elem in q)
            {
                // Assigning through the indexer means a later definition with the same id replaces
                // an earlier one instead of throwing, as Dictionary.Add would. Init adds to
                // whatever the map already holds and does not clear it first.
                quests[elem.Id] = elem;
            }

            // This runs only after every definition is in the map, so the repeat preconditions of
            // all quests start from the same current date.
            UpdateRepeatQuest();
        }

        /// <summary>
        /// This creates the user's list the first time it is needed. The dictionary holds null for
        /// a moment and is then filled.
        /// </summary>
        public void AddUserQuest(int userid, UserQuest uq)
        {
            // No check is made for an existing record with the same quest id, so two calls for one
            // quest leave two records. IndexOfQuest uses FindIndex, so only the first of them is
            // ever found.
            List<UserQuest> l = null;

            if (userquests.ContainsKey(userid))
                l = userquests[userid];
            else
                userquests.Add(userid, l);

            if (l == null)
            {
                l = new List<UserQuest>();
                userquests[userid] = l;
            }

            l.Add(uq);
        }

        /// <summary>
        /// Records loaded from the database start clean, so they are only saved again after they
        /// change.
        /// </summary>
        public void LoadUserQuests(int userid, List<UserQuest> uq)
        {
                // The list passed in becomes the user's list itself, and it replaces any records
                // already in memory for the user, including ones still marked dirty. A null list
                // still registers the user with an empty list, and that counts as loaded for every
                // ContainsKey check in this class.
                if (uq != null)
                {
                    uq.ForEach(u => u.IsDirty = false);
                    userquests[userid] = uq;
                }
                else
                {
                    userquests[userid] = new List<UserQuest>();
                }
        }

        public void LoadUserQuests(int userid)
        {
            // The database is read directly on the calling thread, unlike the PlayerInfo overload,
            // which queues the load. QuestLoaded on the player is not touched here.
            List<UserQuest> uq = DbAccess.Instance.LoadUserQuest(userid);
                LoadUserQuests(userid, uq);
        }

        /// <summary>
        /// Loading runs asynchronously on the secondary database queue. QuestLoaded is set in the
        /// callback. If the user's quests are already in memory, it is marked loaded at once.
        /// </summary>
        public void LoadUserQuests(PlayerInfo player)
        {
                // Records already in memory are kept as they are. No second load is queued, so
                // changes made in memory since the first load are not overwritten.
                if(!userquests.ContainsKey(player.UserID))
                {
                    // The player travels in the item's finish parameters and comes back as
                    // FinishParams[0] in OnLoadUserQuestsFinish, which sets QuestLoaded on that
                    // same object.
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenLoadUserQuestItem(
                        player.UserID, this.OnLoadUserQuestsFinish, new object[] { player }, false);
                    // Loads go on the secondary queue, the same queue that later saves user quest
                    // records. Until the callback runs, QuestLoaded keeps whatever value it had,
                    // so OnGetQuests answers with an empty list unless it was already 1.
                    DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                }
                else {
                    
                    player.QuestLoaded = 1;
                }
        }

        /// <summary>
        /// Removing the key makes the user count as not loaded, so the next
        /// LoadUserQuests(PlayerInfo) call queues a fresh database read. Records still marked dirty
        /// are dropped without being saved, and QuestLoaded on the player is left unchanged.
        /// </summary>
        public void ClearUserQuests(PlayerInfo player)
        {
            if (userquests.ContainsKey(player.UserID)) 
                userquests.Remove(player.UserID);
        }

        /// <summary>
        /// Finish callback for the load queued by LoadUserQuests(PlayerInfo). ErrCode 0 sets
        /// QuestLoaded to 1 before any row is mapped. Any other code sets it to -1 and leaves
        /// userquests untouched.
        /// </summary>
        private void OnLoadUserQuestsFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player =(PlayerInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode == 0)
            {
                player.QuestLoaded = 1;
   
                SvLogger.Debug("UserQuest Loaded : UserID = {0}, LoginName = {1}.", player.UserID, player.LoginName);

                DataSet ds = dbAccessItem.OutDs;
                // With no table the user stays marked as loaded but gets no list, so later lookups
                // for this user fail.
                if (ds == null || ds.Tables.Count <= 0)
                {
                    SvLogger.Info("Quest data of user {0} was not found.", player.UserID);
                    return;
                }

                // Each row of the first table becomes one UserQuest through
                // DataMapping.RowMapping, and further tables in the data set are ignored. An empty
                // first table gives an empty list, which still registers the user as loaded.
                List<UserQuest> list = new List<UserQuest>();
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    list.Add(DataMapping.RowMapping<UserQuest>(row));
                }

                list.ForEach(u => u.IsDirty = false);

                // If a list was put in place while the load was running, it is kept and the rows
                // just read are dropped.
                if (!userquests.ContainsKey(player.UserID) ||
                    userquests[player.UserID] == null)
                {
                    userquests[player.UserID] = list;
                }

                SvLogger.Debug("UserQuest Loaded Done : UserID = {0}, LoginName = {1}.", player.UserID, player.LoginName);
            }
            else
            {
                // After a failed load the user is still absent from userquests. Listing and
                // finishing stay unavailable until a later LoadUserQuests call succeeds, and the
                // PlayerInfo overload will queue one because the key is missing.
                player.QuestLoaded = -1;

                SvLogger.Error("LoadUserQuests Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.",
                    player.UserID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }

        }

        /// <summary>
        /// Same effect as ClearUserQuests, but keyed by user id. An unknown id is ignored.
        /// </summary>
        public void DisposeUserQuests(int userid)
        {
            if (userquests.ContainsKey(userid))
            {
                userquests.Remove(userid);
            }
        }

        /// <summary>
        /// This recomputes the start month and day of every repeating time precondition and writes
        /// them back into the condition data. OnGetQuests calls it again once the calendar date
        /// moves past the last run.
        /// </summary>
        public void UpdateRepeatQuest()
        {
            // One timestamp serves every quest, so all windows in this run are built against the
            // same moment.
            DateTime current = DateTime.Now;

            // This is recorded before the loop, so OnGetQuests does not trigger another run on the
            // same calendar day even if this one takes a while.
            _LastUpdatTime = current;

            SvLogger.Debug("execute UpdateRepeatQuest()");

            // Only preconditions are examined. Time conditions among finish conditions or rewards
            // keep their stored data.
            foreach (Quest q in quests.Values)
            {
                foreach (Condition c in q.Preconditions)
                {
                    if (c.SubType == ConditionSubType.Time)
                    {
                        ConditionTime ct = new ConditionTime(c);

                        // Fixed, Timer and Period time conditions are left alone, and only Repeat
                        // conditions get a new start.
                        if (ct.TimeType == TimeType.Repeat)
                        {
                            int m = ct.Month == 0 ? current.Month : ct.Month;
                            int d = ct.Day == 0 ? current.Day : ct.Day;
                            int t = ct.Time == 0 ? 1 : ct.Time;
                            // This builds the same window as the Repeat check in ConditionCheck:
                            // configured month and day, with 0 meaning today's, lasting Time
                            // hours, with 0 counting as 1.
                            DateTime l = new DateTime(current.Year, m, d, ct.Hour, ct.Minute, 0);
                            DateTime u = l.AddHours(t);

                            // This shift is the same New Year wrap done in ConditionCheck. It
                            // moves both ends back a year when the window spans now from last
                            // year.
                            if (current < l && current.AddYears(1) <= u)
                            {
                                l = l.AddYears(-1);
                                u = u.AddYears(-1);
                            }

                            // With interval 0, or while the window has not yet ended, Data4 and
                            // Data5 keep whatever they held before this run.
                            int interval = ct.interval;
                            // Once the window has passed and an interval is set, the window moves
                            // ahead in steps of Time plus interval hours. It stops at the first
                            // window that ends at or after now. Example: Time 2, interval 22,
                            // window 08:00 to 10:00 on day 1, now day 3 at 09:00. The first step
                            // gives day 2 08:00 to 10:00, and the loop then gives day 3 08:00 to
                            // 10:00. Month and day 3 go into Data4 and Data5.
                            if (current > u && interval > 0)
                            {
                                l = u.AddHours(interval);
                                u = u.AddHours(t + interval);
                                while (current > u)
                                {
                                    l = l.AddHours(t + interval);
                                    u = u.AddHours(t + interval);
                                }
                                // Only the month and day of the new start are stored. Its year and
                                // time of day are not written back into the condition.
                                c.Data4 = l.Month;
                                c.Data5 = l.Day;
                            }

                            // Debug logging for one quest id only. It changes no state.
                            if (q.Id == 71061)
                            {
                                SvLogger.Debug("update quest(id = {0}) c.Data4 = {1}, c.Data5 = {2}", 71061, c.Data4, c.Data5);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns -1 both when the user's quests are not loaded and when the quest is absent.
        /// Callers treat the two cases the same.
        /// </summary>
        private int IndexOfQuest(int userid, int questid)
        {
            {
                // Each call for a user who is not loaded writes an error log before returning -1,
                // so callers that reach this for such a user leave one log line per lookup.
                if (!userquests.ContainsKey(userid))
                {
                    SvLogger.Error("user {0} was not found in userquests.", userid);
                    return -1;
                }
                
                // A linear search of the user's list. With duplicate records for one quest id, the
                // first one wins.
                return userquests[userid].FindIndex(q => q.QuestId == questid);
            }
        }

        /// <summary>
        /// Evaluates one list of conditions for a user and quest. prev is true for the quest's
        /// preconditions, from IsAcceptable, and false for finish conditions, from IsFinished, and
        /// it enables the time cases that switch the record into Accept. A non-null hints list
        /// turns on report mode: every condition is evaluated, one entry is appended per evaluated
        /// condition, and nothing is consumed. Outside report mode it returns true only if every
        /// condition passes and, with prev and an existing record, that record is in Accept or
        /// block was set.
        /// </summary>
        private bool ConditionCheck(int userid, Quest q, List<Condition> conditions, bool prev, List<VaryParameters<bool, double>> hints)
        {
            // ok changes only in hint mode. In normal mode the loop returns false directly on the
            // first failing condition.
            bool ok = true;

            // uq stays null when the user has no record for this quest yet, which is the usual
            // case for a quest being offered for the first time. The Fixed, Timer and Period cases
            // then pass without touching anything, while Repeat still checks its window.
            int qindex = IndexOfQuest(userid, q.Id);
            UserQuest uq = null;
            if (!(qindex < 0))
                uq = userquests[userid][qindex];

            // Set when a time condition has itself moved the quest into Accept while preconditions
            // are checked. The closing check then lets the quest through even if it was not in
            // Accept before this call.
            bool block = false;

            // The emperor and its CurrentCity are read once before the loop. Most city-based cases
            // below check pcity, the emperor's current city. The named-city cases walk every city,
            // and the laird status case reads the main city.
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);
            // Consumptions are queued here, not applied in place. Resources, goods, guild funds
            // and money are only taken after every condition has passed, so a quest that fails
            // halfway never costs the player anything.
            List<Action> modvals = new List<Action>();

            PlayerCityInfo pcity = emperor.CurrentCity;


            // A single now is shared by every window check in this call, so all of them judge the
            // same moment. The DateTime.Now calls inside the cases stamp accept and fail times
            // separately.
            DateTime now = DateTime.Now;

            // This finds the fixed-time precondition, if any. The Lord and Battle checks below use
            // it to accept an operation only when it was recorded inside the current daily window.
            Condition[] cond = GetQuestConditions(q.Id, ConditionType.Award, ConditionSubType.Time);
            Condition conAwardFixed = null;

            if (cond != null && cond.Length > 0)
            {
                // Array.Find returns the first Fixed time precondition, so if a quest defines
                // several, only that one shapes the windows. A quest with none leaves
                // conAwardFixed null, and the operation checks then accept any recorded time.
                conAwardFixed = Array.Find(cond, condition =>
                {
                    ConditionTime conTime = new ConditionTime(condition);
                    return conTime.TimeType == TimeType.Fixed;
                });
            }

            // value holds the number reported to the client for this condition in hint mode, such
            // as the current amount, level or count. It stays 0 for checks with nothing to
            // measure.
            foreach (Condition condition in conditions)
            {
                double value = 0;
                bool pass = false;

                Action modify_gold = null;
                Action modify_gift = null;
                Action modify_hard_money = null;
                switch (condition.SubType)
                {
                    case ConditionSubType.None:
                        {
                            pass = true;
                            break;
                        }
                    // This passes only when the user has a record for PrevQuest and that record is
                    // in Finish. A previous quest that is accepted, failed or never listed blocks
                    // this one.
                    case ConditionSubType.Quest:
                        {
                            ConditionQuest cq = new ConditionQuest(condition);

                            pass = true;
                            int prevIndex = IndexOfQuest(userid, cq.PrevQuest);
                            if (prevIndex < 0)
                            {
                                pass = false;
                            }
                            else
                            {
                                UserQuest prevUq = userquests[userid][prevIndex];
                                if (prevUq.Status != QuestStatus.Finish)
                                {
                                    pass = false;
                                }
                            }
                         
                            break;
                        }
                    // Amount compares the current stock. Increment compares the base output, or
                    // the population limit for population. When both are set both are checked, and
                    // for non-population resources the Increment result decides, because its
                    // failure sets pass back to false. Example: food 100 against Amount 500 fails,
                    // but a food base output of 40 against Increment 30 then sets pass to true.
                    case ConditionSubType.Resource:
                        {
                           
                            ConditionResource cr = new ConditionResource(condition);

                            if (emperor.CityList == null)
                            {
                                pass = false;
                            }
                            else
                            {

                                CityBaseInfo cbInfo = pcity.BaseInfo;

                                EnumNamed resourceType = EnumNamed.None;
                                // Types without a mapping keep EnumNamed.None. Gold and population
                                // do not use the mapped value for the Amount check, because they
                                // are read straight from BaseInfo fields.
                                switch (cr.ResourceType)
                                {
                                    case ResourceType.Gold:
                                        resourceType = EnumNamed.Gold;
                                        break;
                                    case ResourceType.Food:
                                        resourceType = EnumNamed.Food;
                                        break;
                                    case ResourceType.Wood:
                                        resourceType = EnumNamed.Wood;
                                        break;
                                    case ResourceType.Stone:
                                        resourceType = EnumNamed.Stone;
                                        break;
                                    case ResourceType.Metal:
                                        resourceType = EnumNamed.Iron;
                                        break;
                                    case ResourceType.Population:
                                        resourceType = EnumNamed.Population;
                                        break;
                                }

                                // Amount 0 skips the stock check entirely, so a condition with
                                // both Amount and Increment at 0 leaves pass false and fails.
                                if (cr.Amount != 0)
                                {
                                    if (cr.ResourceType == ResourceType.Gold)
                                    {
                                        value = cbInfo.Gold;
                                        if (cbInfo.Gold >= cr.Amount)
                                        {
                                            pass = true;
                                            if (condition.Consumable)
                                            {
                                                // The deduction is only queued here. It lowers
                                                // BaseInfo.Gold of the city read before the loop,
                                                // and only after every condition has passed outside
                                                // hint mode.
                                                modvals.Add(modify_gold = () => { pcity.BaseInfo.Gold -= cr.Amount; });
                                            }
                                        }
                                    }
                                    else if (cr.ResourceType == ResourceType.Population)
                                    {
                                        value = cbInfo.Population;
                                        if (cbInfo.Population >= cr.Amount)
                                        {
                                            pass = true;
                                        }
                                    }
                                    else
                                    {
                                        Action modify_resource = null;
                                        CityResourceInfo cri = cbInfo.GetResource(resourceType);
                                        if (cri == null)
                                        {
                                            pass = false;
                                            // This break leaves the whole Resource case, not only
                                            // this branch. A missing resource entry therefore also
                                            // skips the Increment check, and the condition fails.
                                            break;
                                        }

                                        value = cri.Num;
                                        if (cri.Num >= cr.Amount)
                                        {
                                            pass = true;
                                            if (condition.Consumable)
                                            {
                                                modvals.Add(modify_resource = () => { cri.Num -= cr.Amount; });
                                            }

                                        }
                                    }
                                }

                                if (cr.Increment != 0)
                                {
                                    if (cr.ResourceType == ResourceType.Population)
                                    {
                                        value = pcity.PopulationUpperLimit;
                                        if (pcity.PopulationUpperLimit >= cr.Increment)
                                        {
                                            pass = true;
                                        }
                                    }
                                    else
                                    {
                                        value = pcity.GetResourceBaseOutput(resourceType);
                                        if (pcity.GetResourceBaseOutput(resourceType) >= cr.Increment)
                                        {
                                            pass = true;
                                        }
                                        else
                                        {
                                            pass = false;
                                        }
                                    }
                                }
                            }

                            break;
                        }
                    // Building ids 13 and 30 are compared against levels stored on BaseInfo and
                    // are not searched in the building lists. Every other id is looked up among
                    // the resource buildings first, then among the manage buildings, and it passes
                    // when any matching building reaches the required level.
                    case ConditionSubType.Building:
                        {
                            ConditionBuilding cb = new ConditionBuilding(condition);

                            if (emperor.CityList == null)
                            {
                                pass = false;
                            }
                            else if (cb.Id == 13)
                            {
                                // This passes at or above the required level. value reports the
                                // current level even when it is too low, so the client can show
                                // the gap.
                                value = pcity.BaseInfo.OfficialLevel;
                                if (pcity.BaseInfo.OfficialLevel >= cb.Level)
                                {
                                    pass = true;
                                }
                                else
                                {

                                }
                                   
                            }
                            else if (cb.Id == 30)
                            {
                                value = pcity.BaseInfo.RampartLevel;
                                if (pcity.BaseInfo.RampartLevel >= cb.Level)
                                {
                                    pass = true;
                                }
                                else
                                {

                                }
                            }
                            else {
                                // The highest matching level is kept for hints. If a matching
                                // resource building exists but is too low, the case ends here and
                                // the manage-building list is not searched.
                                if (pcity.ResourceBuildList != null)
                                {
                                    value = 0;
                                    foreach (CityResourceBuildInfo bi in pcity.ResourceBuildList.Values)
                                    {
                                        if ((int)bi.BuildItem.NamedID == cb.Id)
                                        {
                                            if (value < bi.Level) value = bi.Level;

                                            if (bi.Level >= cb.Level)
                                            {
                                                pass = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (value > 0) {
                                        break;
                                    }
                                }

                                if (pass) {
                                    break;
                                }

                                // Reached only when no resource building matched the id, so value
                                // is still 0, or when the resource list was null. value is reset
                                // so the hint shows the best manage-building level instead.
                                if (pcity.ManageBuildList != null)
                                {
                                    value = 0;
                                    foreach (CityManageBuildInfo bi in pcity.ManageBuildList.Values)
                                    {
                                        if ((int)bi.BuildItem.NamedID == cb.Id)
                                        {
                                            if (value < bi.Level) value = bi.Level;
                                            if (bi.Level >= cb.Level)
                                            {
                                                pass = true;
                                                break;
                                            }
                                        }
                                    }
                                
                                }
                            }

                            break;
                        }
                    // Rank needs an exact grade match, not a minimum. A required rank of 3 fails
                    // for grade 2 and grade 4 alike.
                    case ConditionSubType.Rank:
                        {
                            ConditionRank cr = new ConditionRank(condition);
                            value = emperor.OfficialPos.Grade;
                            if (emperor.OfficialPos.Grade == cr.Rank)
                            {
                                pass = true;
                            }
                            break;
                        }
                    // Item and NPC treasures are checked here. Hero always leaves pass false, so a
                    // Hero treasure condition never passes.
                    case ConditionSubType.Treasure:
                        {
                            ConditionTreasure ct = new ConditionTreasure(condition);
                            switch (ct.TreasureType)
                            {
                                case TreasureType.Item:
                                    {
                                        // The player object is fetched again by user id, and the
                                        // consumption lambda below captures it.
                                        PlayerInfo p = PlayerManager.Instance.GetPlayer(userid);

                                        if (p.BagGoodsList == null)
                                        {
                                            pass = false;
                                            break;
                                        }
                                        // Only the first bag stack with the goods id is judged. If
                                        // it holds too few, later stacks of the same id are still
                                        // checked.
                                        foreach (PlayerBagGoodsInfo good in p.BagGoodsList.Values)
                                        {
                                            if (good.GoodsID == ct.Id)
                                            {
                                                value = good.Num;
                                                if (good.Num >= ct.Amount)
                                                {
                                                    pass = true;
                                                    if (condition.Consumable)
                                                    {
                                                        // The queued consumption removes ct.Amount of the
                                                        // matched goods id through AsyncConsumeBagGoods when
                                                        // the consumptions run, not at check time.
                                                        modvals.Add(() => p.AsyncConsumeBagGoods(good.GoodsID, ct.Amount,
                                                            (int)EnumCreateItemType.CoseType, string.Empty, true));
                                                    }
                                                    // The loop stops at the first stack that covers the
                                                    // whole amount. Stacks are not summed, so two stacks
                                                    // of 3 do not meet an Amount of 5, and value reports
                                                    // the last stack examined.
                                                    break;
                                                }
                                            }
                                        }

                                        break;
                                    }
                                // Without a city list this returns false from the whole method at
                                // once, even in hint mode. No hint entries are then added for this
                                // or any later condition, and no queued consumption runs.
                                case TreasureType.NPC:
                                    {
                                        if (emperor.CityList == null)
                                        {
                                            return false;
                                        }

                                        // A null general list ends the case with pass false. This
                                        // also applies when the condition asks for soldiers rather
                                        // than a general.
                                        if (pcity.GeneralList == null)
                                        {
                                            break;
                                        }

                                        // NPC level 0 means soldiers held in the current city,
                                        // counted by amount. A nonzero level means a general
                                        // matched by id, checked by level.
                                        if (ct.Level == 0)
                                        {
                                            // 士兵
                                            if (pcity.HoldedSoldierList == null)
                                            {
                                                break;
                                            }

                                            int num = 0;
                                            // Soldiers are looked up by ct.Id among those held in
                                            // the current city only. Soldiers held elsewhere do
                                            // not count.
                                            CitySoldierInfo csInfo = pcity.GetHoldedSoldier(ct.Id);
                                            if (csInfo == null)
                                            {
                                                break;
                                            }

                                            value = csInfo.Num;
                                            num = csInfo.Num;

                                            if (num >= ct.Amount)
                                            {
                                                pass = true;
                                            }
                                            else
                                            {

                                            }
                                        }
                                        else
                                        {
                                            // 武将
                                            foreach (GeneralInfo gi in pcity.GeneralList.Values)
                                            {
                                                // A general matches when its UserID field equals
                                                // ct.Id. value reports the level of the last
                                                // matching general examined.
                                                if (gi.UserID == ct.Id)
                                                {
                                                    value = gi.Level;
                                                    if (gi.Level >= ct.Level)
                                                    {
                                                        pass = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        break;
                                    }
                                case TreasureType.Hero:
                                    {
                                        break;
                                    }
                            }

                            break;
                        }
                    // State conditions read guild, city and recorded-operation state. GuildCost
                    // and GuildCoin can also queue a consumption, and they test
                    // ConditionState.Consumable rather than condition.Consumable.
                    case ConditionSubType.State:
                        {
                            ConditionState cs = new ConditionState(condition);

                            // 国家或公会修改
                            Action modvalGuildCost = null;
                            Action modvalGuildCoin = null;

                            switch (cs.StateType)
                            {
                                case StateType.Faction:
                                    {
                                        // A user without a guild fails the faction check whatever
                                        // State holds.
                                        Guild guild = GuildTable.Instance.GetUserGuild(userid);
                                        if (guild != null)
                                        {
                                            value = guild.Faction;
                                            if (cs.State == guild.Faction)
                                            {
                                                pass = true;
                                            }
                                        }
                                        break;
                                    }
                                // Only membership is compared. State 0 passes for a user without a
                                // guild, and any other value, including -1 or a specific number,
                                // passes for a user in any guild.
                                case StateType.Guild:
                                    {
                                        // 公会情况1（-1：查找任意公会级别；0：没有公会；n：指定公会任务）
                                        if (GuildTable.Instance.HasGuild(userid) == (cs.State == 0 ? false : true))
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                // Cities are counted through the player object found by user id.
                                // The condition passes when the available city count is at least
                                // State.
                                case StateType.City:
                                    {
                                        // 君王城数量情况
                                        value = PlayerManager.Instance.GetPlayer(userid).Emperor.GetAvailableCityCount();
                                        if (value >= cs.State)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case StateType.GuildChairman:
                                    {
                                        // 公会会长情况（-1：查找任意公会级别；0：没有公会；n：指定公会任务）
                                        Member mem = GuildTable.Instance.GetMember(userid);
                                        // Non-members fail outright, so State 0 needs a guild
                                        // member who is not the chairman. A member at
                                        // Level.GUILDHUIZHANG passes only when State is nonzero,
                                        // and any other member passes only when State is 0.
                                        if (mem != null)
                                        {
                                            value = mem.Level;
                                            // 是公会会长的话
                                            if (((mem.Level == Level.GUILDHUIZHANG) ? true : false) == (cs.State == 0 ? false : true))
                                            {
                                                pass = true;
                                            }
                                        }
                                        break;
                                    }
                                // GuildLevel needs a guild and exact equality with State. State 0
                                // therefore does not match a user without a guild.
                                case StateType.GuildLevel:
                                    {
                                        // 公会等级(-1：查找任意公会等级；0：没有公会；n：指定公会等级)
                                        Guild guild = GuildTable.Instance.GetUserGuild(userid);
                                        if (guild != null)
                                        {
                                            value = guild.Level;
                                            if (guild.Level == cs.State)
                                            {
                                                pass = true;
                                            }
                                        }
                                        break;
                                    }
	                            case StateType.NamedCity:
		                            {
		                                // This reads the emperor's whole city list, not only the
		                                // current city, and fetches the emperor again rather than
		                                // using the one read above.
		                                foreach (PlayerCityInfo pc in EmperorManager.Instance.GetEmperor(userid).CityList.Values)
                                        {
                                            // cs.State 0 passes if any city has a CityType of 0 or
                                            // less. Any other value passes if any city has a
                                            // CityType above 0.
                                            if ((pc.CityType > 0 ? true : false) == (cs.State == 0 ? false : true))
                                            {
                                                pass = true;
                                                break;
                                            }
                                        }
                                        break;
		                            }
                                case StateType.NamedCityFaction:
                                    {
                                        foreach (PlayerCityInfo pc in EmperorManager.Instance.GetEmperor(userid).CityList.Values)
                                        {
                                            // This passes when any of the emperor's cities has a
                                            // positive CityType equal to State, so a State of 0 or
                                            // below never passes.
                                            if (pc.CityType > 0 && pc.CityType == cs.State)
                                            {
                                                pass = true;
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                case StateType.GuildCost:
                                    {
                                        // 公会贡献情况
                                        Member mem = GuildTable.Instance.GetMember(userid);
                                        // value reports the member's contribution, and the
                                        // condition passes when that contribution is at least
                                        // State.
                                        if (mem != null)
                                        {
                                            value = mem.Contributor.Cost;
                                            if (mem.Contributor.Cost >= cs.State)
                                            {
                                                pass = true;
                                                if (cs.Consumable)
                                                {
                                                    // Guild contribution and guild gold are lowered in
                                                    // memory when the consumption runs. The new totals
                                                    // are then queued for saving on the secondary
                                                    // database queue.
                                                    modvals.Add(modvalGuildCost = () => {
                                                        // The deduction happens only when the queued
                                                        // consumptions run, after every condition has passed
                                                        // outside hint mode.
                                                        mem.Contributor.Cost -= cs.State;
                                                        Action act = () => DbAccess.Instance.UpdateGuildMemberContribute(mem.GuildId,
                                                            mem.UserId,mem.Contributor.Cost, mem.Contributor.Gold, mem.Contributor.Money);
                                                        // The outer lambda runs at consumption time and only
                                                        // queues the inner save action. The inner action
                                                        // reads Cost, Gold and Money when the secondary
                                                        // queue executes it.
                                                        DbAccessPool.SecdDbAccess.Push(act);
                                                    });
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case StateType.GuildCoin:
                                    {
                                        // 公会资金情况
                                        Guild guild = GuildTable.Instance.GetUserGuild(userid);
                                        if (guild != null)
                                        {
                                            value = guild.Asset.Gold;
                                            if (guild.Asset.Gold >= cs.State)
                                            {
                                                pass = true;
                                                if (cs.Consumable)
                                                {
                                                    modvals.Add(modvalGuildCoin = () =>
                                                    {
                                                        // Guild gold is lowered on the shared Guild object,
                                                        // so the deduction affects every member. The save of
                                                        // gold and money is queued like the contribution
                                                        // save above.
                                                        guild.Asset.Gold -= cs.State;
                                                        Action act = () => DbAccess.Instance.UpdateGuildAsset(guild.Id, guild.Asset.Gold, guild.Asset.Money);
                                                        DbAccessPool.SecdDbAccess.Push(act);
                                                    });
                                                }
                                            }
                                        }
                                        break;
                                    }
                                // This passes when OperateManager holds an operation named Talk-
                                // followed by State. GetTalkableList collects these same State
                                // values from the finish conditions of accepted quests.
                                case StateType.Talk:
                                    {
                                        // 问答情况
                                        if (OperateManager.Instance.GetOperate(userid, string.Format("Talk-{0}", cs.State)) != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case StateType.Status:
                                    {
                                        switch (cs.State)
                                        {
                                            // State 0 passes when any of the emperor's cities has
                                            // a non-empty EnslaveCityList. State 1 passes when the
                                            // main city's LairdUserID is nonzero. Any other State
                                            // leaves pass false.
                                            case 0:
                                                {
                                                    // 俘虏遣返
                                                    foreach (PlayerCityInfo pc in emperor.CityList.Values)
                                                    {
                                                        if (pc.EnslaveCityList.Count > 0)
                                                        {
                                                            pass = true;
                                                            break;
                                                        }
                                                    }

                                                    break;
                                                }
                                            case 1:
                                                {
                                                    // 领主
                                                    if (emperor.MainCity.LairdUserID != 0)
                                                        pass = true;
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                            }

                            break;
                        }
                    case ConditionSubType.Time:
                        {
                            pass = true;

                            // pass starts true, so a time type not handled below, or a case that
                            // finds nothing to reject, lets the condition through.
                            ConditionTime ct = new ConditionTime(condition);
                            switch (ct.TimeType)
                            {
                                case TimeType.Fixed:
                                    {
                                        // Without a record a Fixed condition passes and leaves
                                        // block unset, so a quest being offered for the first time
                                        // is not held back by its daily window.
                                        if (uq != null)
                                        {
                                            int m = ct.Month == 0 ? uq.AcceptTime.Month : ct.Month;
                                            int d = ct.Day == 0 ? uq.AcceptTime.Day : ct.Day;
                                            // Fixed window. It is a 24-hour span tied to the
                                            // configured hour and minute on the accept date. If
                                            // the quest was accepted before that time, the window
                                            // ends at it. Otherwise it starts at it. Example: Hour
                                            // 5, accepted 03:00 gives yesterday 05:00 to today
                                            // 05:00.
                                            DateTime l = new DateTime(uq.AcceptTime.Year, m, d, ct.Hour, ct.Minute, 0);
                                            DateTime u;
                                            if (uq.AcceptTime < l) 
                                            {
                                              u = l;
                                              l = l.AddDays(-1);
                                            }
                                            else
                                            {
                                              u = l.AddDays(1);
                                            }
                                            // Inside the current daily window a quest that is not
                                            // in Accept cannot be taken again. Outside the window,
                                            // when checking preconditions, the quest is put back
                                            // into Accept and the block flag is set.
                                            if (now >= l && now <= u && uq.Status != QuestStatus.Accept)
                                            {
                                                pass = false;
                                                if (q.Id == 71061)
                                                {
                                                    SvLogger.Debug("TimeType.Fixed: cancel quest(id = {0}) ", 71061);
                                                }
                                            }
                                            else
                                            {
                                                if (prev)
                                                {
                                                    if (! (uq.Status == QuestStatus.Accept))
                                                    {
                                                        uq.AcceptTime = DateTime.Now;
                                                        uq.Status = QuestStatus.Accept;
                                                    }
                                                    block = true;
                                                }
                                            }
                                        }
                                        break;
                                    }

                                case TimeType.Timer:
                                    {
                                        // A Timer acts only on an accepted record. With no record,
                                        // or any other status, the condition passes.
                                        if (uq != null && uq.Status == QuestStatus.Accept)
                                        {
                                            // Timer. Once an accepted quest has run longer than
                                            // Time minutes it fails. Its fail time and fail count
                                            // are recorded, and the condition fails.
                                            if ((DateTime.Now - uq.AcceptTime).TotalMinutes > ct.Time)
                                            {
                                                // These changes are made on the record in memory and
                                                // stay even when the call was only collecting hints
                                                // for the client. Once the record has left Accept,
                                                // IsFinished rejects the quest.
                                                uq.Status = QuestStatus.Fail;
                                                uq.LastFailTime = DateTime.Now;
                                                uq.FailCount++;
                                                pass = false;
                                            }
                                            else
                                            {

                                            }

                                        }
                                        else
                                        {

                                        }

                                        break;
                                    }

                                case TimeType.Period:
                                    {
                                        if (uq != null)
                                        {
                                            // Period cooldown. It counts from the later of the
                                            // last fail and the last finish. While fewer than Time
                                            // minutes have passed, a quest not in Accept cannot be
                                            // taken again.
                                            DateTime lastTime = uq.LastFailTime > uq.LastFinishTime ?
                                                uq.LastFailTime : uq.LastFinishTime;

                                            // Example: Time 60, the last finish 30 minutes ago and
                                            // status Finish makes this fail. At 90 minutes it
                                            // passes and, when preconditions are checked, moves
                                            // the record back into Accept. A record still in
                                            // Accept is never held back by the cooldown.
                                            if ((DateTime.Now - lastTime).TotalMinutes < ct.Time &&
                                                uq.Status != QuestStatus.Accept)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            if (prev)
                                            {
                                                if (! (uq.Status == QuestStatus.Accept))
                                                {
                                                    uq.AcceptTime = DateTime.Now;
                                                    uq.Status = QuestStatus.Accept;
                                                    // On re-accept LastFinishTime becomes MaxValue. The
                                                    // later of the two times is then MaxValue, so the
                                                    // next cooldown check sees a negative elapsed time
                                                    // until the quest is finished again.
                                                    uq.LastFinishTime = DateTime.MaxValue;
                                                }
                                                block = true;
                                            }
                                        }

                                        break;
                                    }

                                case TimeType.Repeat:
                                    {
                                        int m = ct.Month == 0 ? now.Month : ct.Month;
                                        int d = ct.Day == 0 ? now.Day : ct.Day;
                                        int t = ct.Time == 0 ? 1 : ct.Time;
                                        // Repeat window. It starts at the configured month, day,
                                        // hour and minute of this year, and a month or day of 0
                                        // means today's. It lasts Time hours, and 0 counts as 1.
                                        // Example: Month 0, Day 0, Hour 20, Time 2 gives today
                                        // 20:00 to 22:00.
                                        DateTime l = new DateTime(now.Year, m, d, ct.Hour, ct.Minute, 0);
                                        DateTime u = l.AddHours(t);

                                        // A window that starts later this year but runs at least a
                                        // year past now is moved back one year, so a window
                                        // crossing New Year still covers now. Example: Dec 31
                                        // 22:00 with Time 48, checked on Jan 1 at 10:00. Now is
                                        // before Dec 31 22:00 of this year, and Jan 1 of next year
                                        // at 10:00 is before that window's end of Jan 2 22:00 next
                                        // year. Both windows move back a year, to last Dec 31
                                        // 22:00 through this Jan 2 22:00.
                                        if (now < l && now.AddYears(1) <= u)
                                        {
                                            l = l.AddYears(-1);
                                            u = u.AddYears(-1);
                                        }

                                        // Outside the window the quest cannot be taken. Inside it,
                                        // when checking preconditions, an existing user quest is
                                        // put into Accept with now as its accept time.
                                        if (now < l || now > u)
                                        {
                                                 pass = false;
                                                 if (q.Id == 71061)
                                                 {
                                                     SvLogger.Debug("TimeType.Repeat: cancel quest(id = {0}) ", 71061);
                                                 }
                                        }
                                        else
                                        {
                                            // Inside the window with no record, the condition
                                            // passes but block stays unset. The record the listing
                                            // methods create afterwards is then judged by its own
                                            // status.
                                            if (prev && uq != null)
                                            {
                                                if (!(uq.Status == QuestStatus.Accept))
                                                {
                                                    uq.AcceptTime = DateTime.Now;
                                                    uq.Status = QuestStatus.Accept;
                                                }
                                                block = true;
                                            }
                                        }
                                        break;
                                    }
                            }

                            break;
                        }
                    // Level conditions leave pass false, so a quest that has one never passes this
                    // check.
                    case ConditionSubType.Level:
                        {
                            break;
                        }
                    // This passes when an emperor technology whose NamedID equals the condition's
                    // Id has at least the required level. A missing technology list ends the case
                    // through the break below, with pass false.
                    case ConditionSubType.Skill:
                        {
                            ConditionSkill cs = new ConditionSkill(condition);

                            if (emperor.CityList == null)
                            {
                                pass = false;
                            }
                            else
                            {

                                if (pcity.Emperor.TechnologyList == null)
                                {
                                    break;
                                }

                                foreach (EmperorTechnologyInfo ti in pcity.Emperor.TechnologyList.Values)
                                {
                                    if ((int)ti.TechnologyItem.NamedID == cs.Id)
                                    {
                                        value = ti.Level;
                                        if (ti.Level >= cs.Level)
                                        {
                                            pass = true;
                                            break;
                                        }
                                    }
                                }
                            
                            }

                            break;
                        }
                    // Most actions pass when OperateManager holds a recorded operation for the
                    // user under a fixed name or under a name built from the condition. A few also
                    // compare the current city's settings.
                    case ConditionSubType.Action:
                        {
                            ConditionAction ca = new ConditionAction(condition);

                            switch (ca.ActionType)
                            {
                                // AllWorks also needs every resource of the current city to have
                                // WorkOpenRate equal to ca.Value. An empty resource list counts as
                                // a match once the ModifyOpenRate operation exists.
                                case ActionType.AllWorks:
                                    {
                                        // 统一工作情况
                                        if (OperateManager.Instance.GetOperate(userid, "ModifyOpenRate") != null)
                                        {
                                            if (emperor.CityList == null)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            bool succ = true;
                                            foreach (CityResourceInfo ri in pcity.BaseInfo.ResourceList.Values)
                                            {
                                                if (ri.WorkOpenRate != ca.Value)
                                                {
                                                    succ = false;
                                                    break;
                                                }
                                            }

                                            if (succ)
                                            {
                                                pass = true;
                                            }
                                            else
                                            {

                                            }
                                        }
                                        else
                                        {
                                        }

                                        break;
                                    }
                                case ActionType.Appoint:
                                    {
                                        // 任命
                                        if (OperateManager.Instance.GetOperate(userid, "SetCityGuard") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                // Born, Fete, Pray and Relieve share one name pattern: Appease-
                                // followed by the current city id and a suffix of 3, 2, 1 or 0.
                                // Only an operation recorded for the city that is current now
                                // counts.
                                case ActionType.Born:
                                    {
                                        //诞育麒麟
                                        if (OperateManager.Instance.GetOperate(userid, string.Format("Appease-{0}-3", 
                                            emperor.CurrentCity.CityID.ToString())) != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                // BuyWithNPC, BuyWithPlayer, Heal, SellWithNPC, SellWithPlayer and
                                // Speed carry no check, so pass stays false and such a condition
                                // never passes.
                                case ActionType.BuyWithNPC:
                                    {
                                        // 向国家购买
                                        break;
                                    }
                                case ActionType.BuyWithPlayer:
                                    {
                                        // 向玩家购买
                                        break;
                                    }
                                case ActionType.Fete:
                                    {
                                        // 祭祀
                                        if (OperateManager.Instance.GetOperate(userid, string.Format("Appease-{0}-2",
                                            emperor.CurrentCity.CityID.ToString())) != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                case ActionType.Heal:
                                    {
                                        // 治疗
                                        break;
                                    }
                                case ActionType.Pray:
                                    {
                                        // 祈求丰收
                                        if (OperateManager.Instance.GetOperate(userid, string.Format("Appease-{0}-1",
                                            emperor.CurrentCity.CityID.ToString())) != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.Relieve:
                                    {
                                        // 消除灾害
                                        if (OperateManager.Instance.GetOperate(userid, string.Format("Appease-{0}-0",
                                            emperor.CurrentCity.CityID.ToString())) != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.SellWithNPC:
                                    {
                                        // 向国家出售
                                        break;
                                    }
                                case ActionType.SellWithPlayer:
                                    {
                                        // 向玩家出售
                                        break;
                                    }
                                case ActionType.Shopping:
                                    {
                                        // 购物
                                        if (OperateManager.Instance.GetOperate(userid, "BuyGoods") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                // Tax needs both the ModifyTaxRate operation and a current-city
                                // TaxRate equal to ca.Value at check time, so a rate that was
                                // changed and then changed back still passes.
                                case ActionType.Tax:
                                    {
                                        // 税收
                                        if (OperateManager.Instance.GetOperate(userid, "ModifyTaxRate") != null)
                                        {
                                            if (emperor.CityList == null)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            if (pcity.BaseInfo.TaxRate == ca.Value)
                                            {
                                                pass = true;
                                            }
                                            else
                                            {

                                            }
                                        }
                                        else
                                        {
                                        }
                                        break;
                                    }
                                case ActionType.UseItem:
                                    {
                                        // 使用物品
                                        int itemid = ca.Value;
                                        // ca.Value is the goods id here, so the operation name is
                                        // UseGoods- followed by that id, and using other goods
                                        // does not count.
                                        if (OperateManager.Instance.GetOperate(userid, string.Concat("UseGoods-",itemid.ToString())) != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.Yell:
                                    {
                                        // 世界喊话
                                        if (OperateManager.Instance.GetOperate(userid, "ChatInWorld") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                // ChangeName asks for the latest operation by class through
                                // GetOperateLatestByClass. The other actions use GetOperate with
                                // an exact name.
                                case ActionType.ChangeName:
                                    {
                                        // 改名字
                                        if (OperateManager.Instance.GetOperateLatestByClass(userid, "ChangeCityName") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.ChangeFlag:
                                    {
                                        // 更改军旗
                                        if (OperateManager.Instance.GetOperate(userid, "ChangeFlagName") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                case ActionType.Speed:
                                    {
                                        // 加速器
                                        break;
                                    }
                                case ActionType.RecruitInHotelGeneral:
                                    {
                                        //从群贤楼招募武将
                                        if (OperateManager.Instance.GetOperate(userid, "RecruitInHotelGeneral") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.RecruitCaptivedGeneral:
                                    {
                                        // 招降武将
                                        if (OperateManager.Instance.GetOperate(userid, "RecruitCaptivedGeneral") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.ChangeEmperorName:
                                    {
                                        // 君王改名
                                        if (OperateManager.Instance.GetOperate(userid, "ChangeEmperorName") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.GroupArmy:
                                    {
                                        // 五路大军行动
                                        if (OperateManager.Instance.GetOperate(userid, "AllotSoldier") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.GeneralUpgrade:
                                    {
                                        // 武将升阶
                                        if (OperateManager.Instance.GetOperate(userid, "GeneralUpgrade") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.GeneralSavePoint:
                                    {
                                        // 武将增加属性点
                                        if (OperateManager.Instance.GetOperate(userid, "GeneralSavePoint") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                // PlunderCity-0 is required here, while PlunderNamedCity below
                                // accepts PlunderCity-1, -2 or -3. One recorded operation
                                // therefore satisfies at most one of the two actions.
                                case ActionType.PlunderCity:
                                    {
                                        // 掠夺任意城池
                                        if (OperateManager.Instance.GetOperate(userid, "PlunderCity-0") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.ConquerCity:
                                    {
                                        // 攻占任意城池
                                        if (OperateManager.Instance.GetOperate(userid, "ConquerCity-0") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.SpyCity:
                                    {
                                        // 刺探任意城池
                                        if (OperateManager.Instance.GetOperate(userid, "SpyCity-0") != null)
                                        {
                                            pass = true;
                                        }
                                        break;
                                    }
                                case ActionType.BuildCity:
                                    {
                                        // 重建任意城池
                                        if (OperateManager.Instance.GetOperate(userid, "BuildCity") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                case ActionType.Explorer:
                                    {
                                        // 探索
                                        if (OperateManager.Instance.GetOperate(userid, "Explorer") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                case ActionType.Talk:
                                    {
                                        // 问答
                                        if (OperateManager.Instance.GetOperate(userid, "Talk") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                case ActionType.Recoil:
                                    {
                                        // 四方邪揉
                                        if (OperateManager.Instance.GetOperate(userid, "Recoil") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                // Any one of the three numbered SpyCity operations is enough.
                                case ActionType.SpyNamedCity:
                                    {
                                        // 刺探指定城池
                                        if (OperateManager.Instance.GetOperate(userid, "SpyCity-1") != null ||
                                            OperateManager.Instance.GetOperate(userid, "SpyCity-2") != null || 
                                            OperateManager.Instance.GetOperate(userid, "SpyCity-3") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                case ActionType.PlunderNamedCity:
                                    {
                                        // 掠夺指定城池
                                        if (OperateManager.Instance.GetOperate(userid, "PlunderCity-1") != null ||
                                            OperateManager.Instance.GetOperate(userid, "PlunderCity-2") != null || 
                                            OperateManager.Instance.GetOperate(userid, "PlunderCity-3") != null)
                                        {
                                            pass = true;
                                        }

                                        break;
                                    }
                                // This name uses an underscore, LairdQuest_ followed by ca.Value,
                                // unlike the hyphenated names elsewhere.
                                case ActionType.Lord:
                                    {
                                        // 前往领主城池
                                        OperateInfo o = OperateManager.Instance.GetOperate(userid, string.Format("LairdQuest_{0}", ca.Value));
                                        if (o != null)
                                        {
                                            // Example: fixed hour 5 with now at 03:00 gives the
                                            // window from yesterday 05:00 to today 05:00. An
                                            // operation recorded yesterday at 23:00 passes, and
                                            // one from two days ago fails.
                                            if (conAwardFixed != null) {
                                                ConditionTime ctOpen = new ConditionTime(conAwardFixed);
                                                // The daily window is built the same way as the
                                                // Fixed one, but around the current date. The
                                                // recorded operation must fall between the two ends,
                                                // both included. Without a fixed precondition any
                                                // matching operation counts.
                                                int m = ctOpen.Month == 0 ? now.Month : ctOpen.Month;
                                                int d = ctOpen.Day == 0 ? now.Day : ctOpen.Day;
                                                DateTime l = new DateTime(now.Year, m, d, ctOpen.Hour, ctOpen.Minute, 0);
                                                DateTime u;
                                                if (now < l)
                                                {
                                                    u = l;
                                                    l = l.AddDays(-1);
                                                }
                                                else
                                                {
                                                    u = l.AddDays(1);
                                                }

                                                if (o.OperateTime >= l && o.OperateTime <= u) 
                                                    pass = true;
                                            }
                                            else {
                                                pass = true;
                                            }
                                        }

                                        break;
                                    }
   
                            }

                            break;
                        }
                    case ConditionSubType.Battle:
                        {
                            // WinCounter and LoseCounter leave pass false. The other battle types
                            // need an operation named with the condition's Count, such as
                            // PlunderField-3 for a Count of 3, and only that exact name counts.
                            ConditionBattle cb = new ConditionBattle(condition);
                            switch (cb.BattleType)
                            {
                                case BattleStatType.WinCounter:
                                    {
                                        // 累计攻打胜利任务
                                        break;
                                    }

                                case BattleStatType.LoseCounter:
                                    {
                                        // 累计攻打战败任务
                                        break;
                                    }

                                case BattleStatType.PlunderField:
                                    {
                                        // 累计掠夺任务
                                        OperateInfo o = OperateManager.Instance.GetOperate(userid, string.Format
                                            ("PlunderField-{0}", cb.Count));

                                        if (o != null)
                                        {
                                            if (conAwardFixed != null)
                                            {
                                                ConditionTime ctOpen = new ConditionTime(conAwardFixed);
                                                int m = ctOpen.Month == 0 ? now.Month : ctOpen.Month;
                                                int d = ctOpen.Day == 0 ? now.Day : ctOpen.Day;
                                                DateTime l = new DateTime(now.Year, m, d, ctOpen.Hour, ctOpen.Minute, 0);
                                                DateTime u;
                                                if (now < l)
                                                {
                                                    u = l;
                                                    l = l.AddDays(-1);
                                                }
                                                else
                                                {
                                                    u = l.AddDays(1);
                                                }

                                                if (o.OperateTime >= l && o.OperateTime <= u)
                                                    pass = true;
                                            }
                                            else
                                            {
                                                pass = true;
                                            }
                                        }

                                        break;
                                    }

                                case BattleStatType.ConquerField:
                                    {
                                        // 累计攻占任务
                                        OperateInfo o = OperateManager.Instance.GetOperate(userid, string.Format
                                            ("ConquerField-{0}", cb.Count));
                                        if (o != null)
                                        {
                                            if (conAwardFixed != null)
                                            {
                                                ConditionTime ctOpen = new ConditionTime(conAwardFixed);
                                                int m = ctOpen.Month == 0 ? now.Month : ctOpen.Month;
                                                int d = ctOpen.Day == 0 ? now.Day : ctOpen.Day;
                                                DateTime l = new DateTime(now.Year, m, d, ctOpen.Hour, ctOpen.Minute, 0);
                                                DateTime u;
                                                if (now < l)
                                                {
                                                    u = l;
                                                    l = l.AddDays(-1);
                                                }
                                                else
                                                {
                                                    u = l.AddDays(1);
                                                }

                                                if (o.OperateTime >= l && o.OperateTime <= u)
                                                    pass = true;
                                            }
                                            else
                                            {
                                                pass = true;
                                            }
                                        }
                                        break;
                                    }
                                case BattleStatType.SpyField:
                                    {
                                        // 累计刺探任务
                                        OperateInfo o = OperateManager.Instance.GetOperate(userid, string.Format
                                            ("SpyField-{0}", cb.Count));
                                        if (o != null)
                                        {
                                            if (conAwardFixed != null)
                                            {
                                                ConditionTime ctOpen = new ConditionTime(conAwardFixed);
                                                int m = ctOpen.Month == 0 ? now.Month : ctOpen.Month;
                                                int d = ctOpen.Day == 0 ? now.Day : ctOpen.Day;
                                                DateTime l = new DateTime(now.Year, m, d, ctOpen.Hour, ctOpen.Minute, 0);
                                                DateTime u;
                                                if (now < l)
                                                {
                                                    u = l;
                                                    l = l.AddDays(-1);
                                                }
                                                else
                                                {
                                                    u = l.AddDays(1);
                                                }

                                                if (o.OperateTime >= l && o.OperateTime <= u)
                                                    pass = true;
                                            }
                                            else
                                            {
                                                pass = true;
                                            }
                                        }
                                        break;
                                    }
                                case BattleStatType.Elfland:
                                    {
                                        // 累计幻境挑战
                                        OperateInfo o = OperateManager.Instance.GetOperate(userid, string.Format
                                            ("ElflandChallenge-{0}", cb.Count));
                                        if (o != null)
                                        {
                                            if (conAwardFixed != null)
                                            {
                                                ConditionTime ctOpen = new ConditionTime(conAwardFixed);
                                                int m = ctOpen.Month == 0 ? now.Month : ctOpen.Month;
                                                int d = ctOpen.Day == 0 ? now.Day : ctOpen.Day;
                                                DateTime l = new DateTime(now.Year, m, d, ctOpen.Hour, ctOpen.Minute, 0);
                                                DateTime u;
                                                if (now < l)
                                                {
                                                    u = l;
                                                    l = l.AddDays(-1);
                                                }
                                                else
                                                {
                                                    u = l.AddDays(1);
                                                }

                                                if (o.OperateTime >= l && o.OperateTime <= u)
                                                    pass = true;
                                            }
                                            else
                                            {
                                                pass = true;
                                            }
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    // Money conditions compare the player's GiftCertificate or Money with Amount.
                    // They can queue a deduction that also sends a write to the main database
                    // queue.
                    case ConditionSubType.Money:
                        {
                            ConditionMoney cm = new ConditionMoney(condition);
                            switch (cm.MoneyType)
                            {
                                case MoneyType.Gift:
                                    {
                                        // 聚宝盆
                                        value = PlayerManager.Instance.GetPlayer(userid).GiftCertificate;
                                        if (value >= cm.Amount)
                                        {
                                            pass = true;
                                            if (condition.Consumable)
                                            {
                                                // The gift debit is queued to the main database with
                                                // a negative amount, and the in-memory total is
                                                // lowered straight away.
                                                modvals.Add(modify_gift = () =>
                                                {
                                                    // The debit is sent as a negative amount to the gift
                                                    // item. OnAddGiftInConditionCheckFinish only logs
                                                    // failures.
                                                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenAddGiftItem(userid, -cm.Amount,
                                                        DbAccess.MoneyLogOp.QuestType, this.OnAddGiftInConditionCheckFinish, new object[] { userid, cm }, true);
                                                    DbAccessPool.MainDbAccess.Push(dbAccessItem);

                                                    // The player is fetched again when the deduction
                                                    // runs, rather than captured at check time.
                                                    PlayerManager.Instance.GetPlayer(userid).GiftCertificate -= cm.Amount;
                                                });
                                            }
                                        }
                                        break;
                                    }
                                case MoneyType.Money:
                                    {
                                        // 金钱
                                        value = PlayerManager.Instance.GetPlayer(userid).Money;
                                        if (value >= cm.Amount)
                                        {
                                            pass = true;
                                            if (condition.Consumable)
                                            {
                                                modvals.Add(modify_hard_money = () =>
                                                {
                                                    // The money write is queued with cm.Amount as given.
                                                    // The log operation type travels in the finish
                                                    // parameters so the failure log can show it.
                                                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenModifyMoneyItem(userid, cm.Amount,
                                                   DbAccess.MoneyLogOp.QuestType, this.OnModifyMoneyInConditionCheckFinish, new object[] { userid, cm, DbAccess.MoneyLogOp.QuestType }, true);
                                                    DbAccessPool.MainDbAccess.Push(dbAccessItem);

                                                    PlayerManager.Instance.GetPlayer(userid).Money -= cm.Amount;
                                                });
                                            }
                                        }
                                        break;
                                    }
                            }

                            break;
                        }
                    case ConditionSubType.Reputation:
                        {
                            ConditionReputation cr = new ConditionReputation(condition);
                            // Reputation needs at least the given amount. It is read from the
                            // emperor of the player found by user id.
                            value = PlayerManager.Instance.GetPlayer(userid).Emperor.Reputation;
                            if (value >= cr.Reputation)
                            {
                                pass = true;
                            }
                            break;
                        }
                    case ConditionSubType.Technology:
                        {
                            ConditionTechnology ct = new ConditionTechnology(condition);
                            // The condition's Id is cast to EnumNamed to find the technology. The
                            // level compared is the one GetAvailableLevel gives for the current
                            // city.
                            EmperorTechnologyInfo eti = PlayerManager.Instance.GetPlayer(userid).Emperor.GetTechnology((EnumNamed)ct.Id);
                            if (eti != null)
                            {
                                int pti = eti.GetAvailableLevel(PlayerManager.Instance.GetPlayer(userid).Emperor.CurrentCity);
                                value = pti;
                                if (pti >= ct.Level)
                                {
                                    pass = true;
                                }
                            }
                            break;
                        }
                    case ConditionSubType.EmperorEffect:
                        {
                            ConditionEmperorEffect ct = new ConditionEmperorEffect(condition);
                            PlayerCumulateEffectInfo pcu = PlayerManager.Instance.GetPlayer(userid).Emperor.GetCumulateEffect(ct.EffectId, "");
                            // This passes when the emperor has the effect and its ExpireTime lies
                            // after the network time. The empty second argument is passed to
                            // GetCumulateEffect as it is.
                            if (pcu != null&& pcu.ExpireTime >FengShenNetwork.Instance.GetTime())
                            {
                                pass = true;
                            }
                            else
                            {
                                pass = false;
                            }
                            break;
                        }
                    // Unknown subtypes fail.
                    default:
                        {
                            pass = false;
                            break;
                        }
                }

                // In hint mode every condition is evaluated and reported. The result is the AND of
                // all of them. In normal mode the first failure returns false at once, so later
                // conditions are never evaluated.
                if (hints != null)
                {
                    // Once a condition fails ok stays false, but the loop goes on, so hints gets
                    // one entry per condition in list order. The exception is the NPC case that
                    // returns early.
                    if (ok) ok = pass;
                    VaryParameters<bool, double> vp = new VaryParameters<bool, double>();
                    vp.A1 = pass;
                    vp.A2 = value;
                    hints.Add(vp);
                }
                else
                {
                    if (!pass)
                    {
                        return false;
                    }
                }
            }

            // In hint mode a failure surfaces only here, after every condition has been evaluated,
            // and nothing queued is applied.
            if (!ok)
                return false;

            // When preconditions are checked, a quest the player already has must still be in
            // Accept. The exception is a time condition in this call that set the block flag. A
            // quest the player does not have yet (uq null) is not held back here.
            if (prev && !block && uq != null)
            {
                if (!(uq.Status == QuestStatus.Accept))
                {
                    ok = false;
                    return false;
                }
            }

            // Queued consumptions run only outside hint mode. So building the quest list for the
            // client never charges the player.
            if (hints == null)
            {
                // Consumptions run in condition order. Each one changes memory or queues its own
                // work, and none is undone if a later one has a problem.
                foreach (Action modval in modvals)
                {
                    modval();
                }
            }

            return true;
        }

        /// <summary>
        /// 获取城池中的掠夺品
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public int[] GetLootableList(int userid)
        {
            // 获取用户任务
            if (!userquests.ContainsKey(userid))
                return null;
            
            List<UserQuest> lst;
            // Only records in Accept are considered, so finished or failed quests contribute
            // nothing.
            lst = userquests[userid].FindAll(uq => uq.Status == QuestStatus.Accept);

            if (lst == null)
                return null;

            List<int> lootable_list = new List<int>();

            foreach (UserQuest uq in lst)
            {
                // Finish conditions of subtype Treasure are read from the definition. A quest id
                // that is no longer in quests gives null and is skipped.
                Condition[] cond = GetQuestConditions(uq.QuestId, ConditionType.Finish, ConditionSubType.Treasure);

                if (cond == null)
                    continue;

                foreach (Condition c in cond)
                {
                    ConditionTreasure ct = new ConditionTreasure(c);
                    if (ct.TreasureType == TreasureType.Item)
                    {
                        GoodsInfo gi = GoodsManager.Instance.GetGoods(ct.Id);
                        if (gi != null)
                        {
                            // Only goods whose class is Loot are collected. An id appears once per
                            // matching condition, so two accepted quests that need the same loot
                            // list it twice.
                            if (gi.GoodsClass == EnumGoodsClass.Loot)
                            {
                                lootable_list.Add(gi.GoodsID);
                            }
                        }
                    }
                }
            }

            // An empty array, not null, comes back when the user is loaded but nothing matches.
            return lootable_list.ToArray();
        }

        /// <summary>
        /// 获取可谈论ID
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public int[] GetTalkableList(int userid)
        {
            // 获取用户任务
            if (!userquests.ContainsKey(userid))
                return null;

            List<UserQuest> lst;
            lst = userquests[userid].FindAll(uq => uq.Status == QuestStatus.Accept);

            if (lst == null)
                return null;

            List<int> talkable_list = new List<int>();

            foreach (UserQuest uq in lst)
            {
                // Talk states come from the finish conditions of accepted quests, and duplicates
                // are kept as in GetLootableList.
                Condition[] cond = GetQuestConditions(uq.QuestId, ConditionType.Finish, ConditionSubType.State);

                if (cond == null)
                    continue;

                foreach (Condition c in cond)
                {
                    ConditionState cs = new ConditionState(c);
                    if (cs.StateType == StateType.Talk)
                    {
                        talkable_list.Add(cs.State);
                    }
                }
            }

            return talkable_list.ToArray();
        }

        /// <summary>
        /// 获取任务条件
        /// </summary>
        /// <param name="questId">任务ＩＤ</param>
        /// <param name="type">筛选类型, 0：全部</param>
        /// <param name="subType">筛选子类型，0：全部</param>
        /// <returns></returns>
        private Condition[] GetQuestConditions(int questId, ConditionType type, ConditionSubType subType)
        {
            // Award selects the preconditions, Finish the finish conditions and Reward the
            // rewards. An unknown quest id gives null, and so does a list with no match for the
            // subtype.
            if (!quests.ContainsKey(questId)) return null;

            Quest q = quests[questId];

            List<Condition> conds = null;

            switch (type)
            {
                case ConditionType.Award:
                    conds = q.Preconditions;
                    break;
                case ConditionType.Finish:
                    conds = q.Conditions;
                    break;
                case ConditionType.Reward:
                    conds = q.Rewards;
                    break;
            }

            // Filtering is on the exact subtype. Every call in this class asks for one specific
            // subtype.
            List<Condition> lst = conds.FindAll(c => c.SubType == subType);

            return lst != null && lst.Count > 0 ? lst.ToArray() : null;
        }

        /// <summary>
        /// The database result arrives after the in-memory gift total was already lowered. A
        /// failure is only logged, and memory is not rolled back.
        /// </summary>
        private void OnAddGiftInConditionCheckFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams hold the user id and the condition that were attached when the
            // deduction was queued.
            int userid = (int)dbAccessItem.FinishParams[0];
            ConditionMoney cm = (ConditionMoney)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveAddGiftInConditionCheck Fail : UserID = {0}, ChangeNum = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    userid, cm.Amount, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Same pattern as the gift callback: only failures are logged, and in-memory money was
        /// already changed when the write was queued.
        /// </summary>
        private void OnModifyMoneyInConditionCheckFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            ConditionMoney cm = (ConditionMoney)dbAccessItem.FinishParams[1];
            int modifyType = (int)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveModifyMoneyInConditionCheck Fail : UserID = {0}, ChangeNum = {1}, ModifyType = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    userid, cm.Amount, modifyType, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// A quest with no preconditions is always acceptable. Otherwise the check runs with
        /// prev=true, so time conditions may switch the player's quest into Accept as a side
        /// effect.
        /// </summary>
        private bool IsAcceptable(int userid, Quest q)
        {
            if (q.Preconditions == null || q.Preconditions.Count <= 0)
                return true;

            return ConditionCheck(userid, q, q.Preconditions, true, null);
        }

        /// <summary>
        /// A quest counts as finished only if the player holds it in Accept and every finish
        /// condition passes. A quest with no finish conditions is finished as soon as it is
        /// accepted.
        /// </summary>
        public bool IsFinished(int userid, Quest q, List<VaryParameters<bool, double>> hints)
        {

            int qindex = IndexOfQuest(userid, q.Id);
            UserQuest uq = null;
            if(!(qindex < 0))
                uq = userquests[userid][qindex];

            if (uq != null)
            {
                if (uq.Status != QuestStatus.Accept)
                    return false;
            }
            else
            {
                return false;
            }

            if (q.Conditions == null || q.Conditions.Count <= 0)
                return true;

            // Finish conditions run with prev false, so no time case switches the record into
            // Accept here. The hints list, when given, is filled for the client.
            return ConditionCheck(userid, q, q.Conditions, false, hints);
        }

        /// <summary>
        /// This returns the quests of one type that are in Accept after precondition checks.
        /// Acceptable quests the player had no record of get a new record. Every dirty record is
        /// then queued for saving and marked clean. It returns null if the player's quests are not
        /// loaded.
        /// </summary>
        public List<int> GetAvailiableQuests(int userid, EnumQuestType type)
        {

            {
                if (!userquests.ContainsKey(userid))
                {
                    return null;
                }

                List<int> qlist = new List<int>();
                int index;
                UserQuest uq;

                // Every definition of the requested type is checked through IsAcceptable, and that
                // check may switch an existing record into Accept as a side effect.
                foreach (Quest q in quests.Values)
                {
                    if (q.Type != type)
                        continue;

                    if (IsAcceptable(userid, q))
                    {
                        index = IndexOfQuest(userid, q.Id);
                        if (!(index < 0))
                        {
                            uq = userquests[userid][index];
                        }
                        else
                        {
                            // A record is created for each acceptable quest the user has none for,
                            // even when it does not end up listed. The user's list only grows
                            // here.
                            uq = new UserQuest(q.Id);
                            userquests[userid].Add(uq);
                        }

                        // Only quests that are in Accept after the check are returned. Their
                        // accept time is reset to now on every listing.
                        if (uq.Status == QuestStatus.Accept)
                        {
                            // Because of this restamp, a Timer finish condition counts its minutes
                            // from the latest listing.
                            uq.AcceptTime = DateTime.Now;
                            qlist.Add(q.Id);
                        }
                    }
                }

                DbAccessItem dbAccessItem;

                // All of the user's records are scanned, including those of other quest types and
                // those changed earlier by FinishQuest or ConditionCheck.
                foreach (UserQuest u in userquests[userid])
                {
                    uq = u;
                    if (uq.IsDirty)
                    {
                        // The flag is cleared before the save completes. The callback only logs a
                        // failed save, so the record is not queued again unless IsDirty is set
                        // again.
                        uq.IsDirty = false;
                        dbAccessItem = DbAccessItemGen.Instance.GenSaveUserQuestItem(
                            userid, uq, this.OnSaveUserQuestInGetAvailableQuestsFinish, new object[] { userid, uq }, true);
                        DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                    }
                }

                return qlist;
            }
        }

        private void OnSaveUserQuestInGetAvailableQuestsFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            UserQuest uq = (UserQuest)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveUserQuestInGetAvailableQuests Fail : UserID = {0}, QuestID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    userid, uq.QuestId, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        private void OnSaveUserQuestInFinishQuestFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            UserQuest uq = (UserQuest)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveUserQuestInFinishQuest Fail : UserID = {0}, QuestID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    userid, uq.QuestId, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 任务完成送奖品
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="questid"></param>
        /// <returns></returns>
        public bool FinishQuest(int userid, int questid, short sessionID)
        {
            // Order matters here. The finish check runs first, so the player's quest must still be
            // in Accept. The finished status and count are saved before any reward is granted.
            if (!quests.ContainsKey(questid)) return false;
            // An unknown quest id returns false before the player is looked up.
            Quest q = quests[questid];

            if (!IsFinished(userid, q, null))
                return false;

            // The emperor is read before the record is touched. Rewards that need a city use its
            // CurrentCity, except Faith, which uses MainCity.
            EmperorInfo ei = PlayerManager.Instance.GetPlayer(userid).Emperor;

            int index = IndexOfQuest(userid, questid);

            if (index < 0)
            {
                SvLogger.Error("The quest {0} of user {1} was not found", questid, userid);
                return false;
            }

            UserQuest uq = userquests[userid][index];
            // Once Status is Finish, IsFinished rejects the quest, so a repeated completion
            // request fails until a time condition moves the record back into Accept.
            // LastFinishTime is what a Period cooldown counts from.
            uq.LastFinishTime = DateTime.Now;
            uq.Status = QuestStatus.Finish;
            uq.FinishCount += 1;
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveUserQuestItem(userid, uq, this.OnSaveUserQuestInFinishQuestFinish, new object[] { userid, uq }, true);
            DbAccessPool.SecdDbAccess.Push(dbAccessItem);
            // The save is already queued with this record, so the flag is cleared to keep the
            // listing methods from saving it again.
            uq.IsDirty = false;

            // 发送任务奖励
            RewardList rewardlist = new RewardList();
            rewardlist.Clear();
            if (q.Rewards != null)
            {
                // Resource and soldier rewards go to the emperor's current city. With no current
                // city they are skipped, but the quest stays finished.
                PlayerCityInfo city = ei.CurrentCity;

                foreach (Condition c in q.Rewards)
                {
                    // A fresh Reward is made for each condition. Only cases that set it up add it
                    // to the list, so some skipped rewards are not reported.
                    Reward reward = new Reward();

                    switch (c.SubType)
                    {
                        case ConditionSubType.Resource:
                            {
                                ConditionResource cr = new ConditionResource(c);

                                if (city == null)
                                {
                                    break;
                                }

                                CityBaseInfo cbInfo = city.BaseInfo;

                                EnumNamed resourceType = EnumNamed.None;
                                // The same resource mapping as in ConditionCheck, and here it also
                                // sets the reward type reported to the client.
                                switch (cr.ResourceType)
                                {
                                    case ResourceType.Gold:
                                        resourceType = EnumNamed.Gold;
                                        reward.Type = EnumRewardType.Gold;
                                        break;
                                    case ResourceType.Food:
                                        resourceType = EnumNamed.Food;
                                        reward.Type = EnumRewardType.Food;
                                        break;
                                    case ResourceType.Wood:
                                        resourceType = EnumNamed.Wood;
                                        reward.Type = EnumRewardType.Wood;
                                        break;
                                    case ResourceType.Stone:
                                        resourceType = EnumNamed.Stone;
                                        reward.Type = EnumRewardType.Stone;
                                        break;
                                    case ResourceType.Metal:
                                        resourceType = EnumNamed.Iron;
                                        reward.Type = EnumRewardType.Metal;
                                        break;
                                    case ResourceType.Population:
                                        resourceType = EnumNamed.Population;
                                        reward.Type = EnumRewardType.Population;
                                        break;
                                }

                                // An Amount of 0 grants nothing and adds no entry. Otherwise Value
                                // is the amount followed by a colon, for example 500: for 500
                                // gold.
                                if (cr.Amount != 0)
                                {
                                    if (cr.ResourceType == ResourceType.Gold)
                                    {
                                        // Gold goes to BaseInfo.Gold and population to
                                        // BaseInfo.Population directly, with no upper limit
                                        // applied here.
                                        city.BaseInfo.Gold += cr.Amount;
                                    }
                                    else if (cr.ResourceType == ResourceType.Population)
                                    {
                                        cbInfo.Population += cr.Amount;
                                    }
                                    else
                                    {
                                        // A resource the city has no entry for is skipped, yet the
                                        // reward is still added to the list below.
                                        CityResourceInfo cri = cbInfo.GetResource(resourceType);
                                        if (cri != null)
                                            cri.Num += cr.Amount;
                                    }

                                    reward.Value = Convert.ToString(cr.Amount) + ":";
                                    rewardlist.Add(reward);
                                }

                                break;
                            }
                        case ConditionSubType.Treasure:
                            {
                                ConditionTreasure ct = new ConditionTreasure(c);
                                switch (ct.TreasureType)
                                {
                                    case TreasureType.Item:
                                        {
                                            // The entry is added to the reward list without
                                            // looking at the result of AsyncReceiptBagGoods.
                                            PlayerManager.Instance.GetPlayer(userid).AsyncReceiptBagGoods(
                                                ct.Id, ct.Amount, false, 1, true);

                                            reward.Type = EnumRewardType.Item;
                                            // Item entries join the goods id and the amount with a
                                            // colon. An id of 12 and an amount of 2 give 12:2.
                                            reward.Value = Convert.ToString(ct.Id) + ":" + Convert.ToString(ct.Amount);
                                            rewardlist.Add(reward);
                                        }
                                        break;
                                    case TreasureType.NPC:
                                        {
                                            // Only soldiers, with level 0, are granted. An NPC
                                            // reward with a nonzero level grants and reports
                                            // nothing.
                                            if (ct.Level == 0)
                                            {
                                                // 士兵
                                                if (city == null)
                                                {
                                                    break;
                                                }

                                                // An unknown soldier id skips the reward without
                                                // reporting it.
                                                SoldierInfo si = SoldierInfoManager.Instance.GetItem(ct.Id);
                                                if (si == null)
                                                {
                                                    break;
                                                }

                                                CitySoldierInfo csInfo = new CitySoldierInfo();
                                                csInfo.City = city;
                                                csInfo.Num = ct.Amount;
                                                csInfo.SoldierItem = si;
                                                // If the city already holds this soldier type,
                                                // AddHoldedSoldier returns false and the amount is
                                                // added to the existing entry instead.
                                                if (!city.AddHoldedSoldier(csInfo))
                                                {
                                                    // HoldedSoldierList is indexed by SoldierID, and the
                                                    // existing entry gets the amount added. The new
                                                    // CitySoldierInfo built above is then no longer
                                                    // used.
                                                    csInfo = city.HoldedSoldierList[si.SoldierID] as CitySoldierInfo;
                                                    csInfo.Num += ct.Amount;
                                                }

                                                reward.Type = EnumRewardType.NPC;
                                                reward.Value = Convert.ToString(ct.Id) + ":" + Convert.ToString(ct.Amount);
                                                rewardlist.Add(reward);

                                                // The database write carries only the added amount,
                                                // ct.Amount, not the city's new total.
                                                DbAccessItem dbAccessItemfsq = DbAccessItemGen.Instance.GenSaveSoldierForQuestItem(
                                                    city.CityID, si.SoldierID, ct.Amount, this.OnSaveSoldierForQuestFinish, new object[] { userid, city.CityID, si.SoldierID, ct.Amount }, true);
                                                DbAccessPool.MainDbAccess.Push(dbAccessItemfsq);

                                                // The client gets refreshed emperor and city data
                                                // right away, before the reward list itself is sent.
                                                ei.RefreshEmperorAndCityInfoAfterFightToClient(PlayerManager.Instance.GetPlayer(userid), city);
                                            }

                                            break;
                                        }
                                    // Hero rewards grant nothing.
                                    case TreasureType.Hero:
                                        {
                                            break;
                                        }
                                }

                                break;
                            }
                        case ConditionSubType.Money:
                            {
                                ConditionMoney cm = new ConditionMoney(c);
                                switch (cm.MoneyType)
                                {
                                    case MoneyType.Gift:
                                        {
                                            // 聚宝盆
                                            DbAccessItem dbAccessItem2 = DbAccessItemGen.Instance.GenAddGiftItem(userid, cm.Amount,
                                                DbAccess.MoneyLogOp.QuestType, this.OnAddGiftInFinishQuestFinish, new object[] { userid, cm }, true);
                                            // The gift write goes to the main queue with the
                                            // positive amount, and memory is raised at once
                                            // without waiting for the write.
                                            DbAccessPool.MainDbAccess.Push(dbAccessItem2);

                                            PlayerManager.Instance.GetPlayer(userid).GiftCertificate += cm.Amount;

                                            reward.Type = EnumRewardType.Gift;
                                            reward.Value = Convert.ToString(cm.Amount) + ":";
                                            rewardlist.Add(reward);
                                            break;
                                        }
                                    case MoneyType.Money:
                                        {
                                            // 金钱
                                            DbAccessItem dbAccessItemmo = DbAccessItemGen.Instance.GenModifyMoneyItem(userid, -cm.Amount,
                                                DbAccess.MoneyLogOp.QuestType, this.OnModifyMoneyInFinishQuestFinish, new object[] { userid, cm, DbAccess.MoneyLogOp.QuestType }, true);
                                            
                                            DbAccessPool.MainDbAccess.Push(dbAccessItemmo);

                                            // Memory rises by cm.Amount at once. The callback of
                                            // the queued write only logs failures.
                                            PlayerManager.Instance.GetPlayer(userid).Money += cm.Amount;

                                            reward.Type = EnumRewardType.Money;
                                            reward.Value = Convert.ToString(cm.Amount) + ":";
                                            rewardlist.Add(reward);
                                            break;
                                        }
                                }

                                break;
                            }
                        // Building and Skill rewards grant nothing and are not reported.
                        case ConditionSubType.Building:
                            {
                                break;
                            }
                        case ConditionSubType.State:
                            {
                                // State rewards change guild or city state and add no entry to the
                                // reward list.
                                ConditionState cs = new ConditionState(c);

                                // 公会贡献更新
                                Action modvalGuildCost = null;

                                switch (cs.StateType)
                                {
                                    case StateType.Faction:
                                        {
                                            // 公会国家改变
                                            Guild guild = GuildTable.Instance.GetUserGuild(userid);
                                            // Faction changes the whole guild's faction through
                                            // GuildTable, so every member is affected. A user
                                            // without a guild gets nothing.
                                            if (guild != null)
                                                GuildTable.Instance.ChangeFaction(guild.Id, cs.State);
                                            break;
                                        }
                                    case StateType.GuildCost:
                                        {
                                            // 公会贡献
                                            Member mem = GuildTable.Instance.GetMember(userid);
                                            if (mem != null)
                                            {
                                                // Contribution rises in memory before the save is
                                                // queued. A user outside any guild gets nothing.
                                                mem.Contributor.Cost += cs.State;
                                                // The saving delegate reads the member's totals when
                                                // it runs, so it saves whatever the contribution is
                                                // at that time.
                                                if (modvalGuildCost == null)
                                                    modvalGuildCost = () => DbAccess.Instance.UpdateGuildMemberContribute(mem.GuildId,
                                                              mem.UserId, mem.Contributor.Cost, mem.Contributor.Gold, mem.Contributor.Money);
                                                DbAccessPool.SecdDbAccess.Push(modvalGuildCost);

                                            }
                                            break;
                                        }
                                    // Faith raises morale and lowers complaint in the main city,
                                    // not the current city. Other State types grant nothing.
                                    case StateType.Faith:
                                        {
                                            // 民心增加
                                            CityBaseInfo cbInfo = ei.MainCity.BaseInfo;
                                            // Morale is capped at 100 and complaint cannot fall
                                            // below 0. Example: morale 95, complaint 3, State 10
                                            // gives 100 and 0.
                                            cbInfo.Morale = Math.Min(100.0, cbInfo.Morale + cs.State);
                                            cbInfo.Complain = Math.Max(0, cbInfo.Complain - cs.State);
                                            break;
                                        }
                                }

                                break;
                            }
                        case ConditionSubType.Reputation:
                            {
                                ConditionReputation cr = new ConditionReputation(c);
                                // Reputation is added to the in-memory emperor only, and no
                                // database write is queued for it here.
                                PlayerManager.Instance.GetPlayer(userid).Emperor.Reputation += cr.Reputation;
                                reward.Type = EnumRewardType.Reputation;
                                reward.Value = Convert.ToString(cr.Reputation) + ":";
                                rewardlist.Add(reward);
                                break;
                            }
                        case ConditionSubType.Rank:
                            {
                                ConditionRank cr = new ConditionRank(c);
                                PlayerInfo player = PlayerManager.Instance.GetPlayer(userid);
                                // The rank reward replaces the official position outright, so it
                                // can lower a rank as well as raise it. The position's name is
                                // then saved to the database.
                                player.Emperor.OfficialPos = OfficialPosInfoManager.Instance.GetItem(cr.Rank);
                                DbAccessItem dbAccessItem3 = DbAccessItemGen.Instance.GenSaveEmperorTitleItem(
                                    userid, player.Emperor.OfficialPos.Name, this.OnSaveEmperorTitleFinish, new object[] { userid, player.Emperor.OfficialPos.Name }, true);
                                DbAccessPool.MainDbAccess.Push(dbAccessItem3);
                                reward.Type = EnumRewardType.Rank;
                                reward.Value = Convert.ToString(cr.Rank) + ":";
                                rewardlist.Add(reward);
                                break;
                            }
                        case ConditionSubType.Skill:
                            {
                                break;
                            }
                    }
                }
                // The reward list goes to the client only when the quest defines rewards. A quest
                // with none still counts as finished.
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.RspRewardList(rewardlist));
            }

            // True means the quest is marked finished and its rewards were attempted. Skipped
            // rewards do not change the result.
            return true;
        }

        /// <summary>
        /// 测试函数
        /// </summary>
        /// <returns></returns>
        public ErrInfo UpdateQuest()
        {
            // Reloads all definitions. On failure the current definitions stay in place and
            // ErrCode 1 comes back. On success the map is cleared and refilled, and the returned
            // ErrInfo is the one built here.
            ErrInfo res = new ErrInfo();

            List<Quest> qlist = DbAccess.Instance.LoadQuest();

            if (qlist == null)
            {
                res.ErrCode = 1;
                res.ErrMsg = "LoadQuest Error!";
                return res;
            }

            // Repeat windows are not recomputed after a reload. OnGetQuests does that only once
            // the date has moved past the last run, so reloaded repeat conditions keep their
            // stored data until then.
            quests.Clear();
            foreach (Quest q in qlist)
            {
                quests[q.Id] = q;
            }

            return res;
        }

        /// <summary>
        /// Callback for the gift reward in FinishQuest. Memory was raised before the write, and a
        /// failure is only logged.
        /// </summary>
        private void OnAddGiftInFinishQuestFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            ConditionMoney cm = (ConditionMoney)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveAddGiftInFinishQuest Fail : UserID = {0}, ChangeNum = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    userid, cm.Amount, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Callback for the money reward in FinishQuest. As with the gift, memory is not changed
        /// back on failure.
        /// </summary>
        private void OnModifyMoneyInFinishQuestFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            ConditionMoney cm = (ConditionMoney)dbAccessItem.FinishParams[1];
            int modifyType = (int)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveModifyMoneyInFinishQuest Fail : UserID = {0}, ChangeNum = {1}, ModifyType = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    userid, cm.Amount, modifyType, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Callback for the soldier reward save. The city already holds the soldiers in memory when
        /// a failure is logged.
        /// </summary>
        private void OnSaveSoldierForQuestFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            int cityid = (int)dbAccessItem.FinishParams[1];
            int soldierid = (int)dbAccessItem.FinishParams[2];
            int num = (int)dbAccessItem.FinishParams[3];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveSoldierForQuest Fail : UserID = {0}, CityID = {1}, SoldierID = {2}, Amount = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    userid, cityid, soldierid, num, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Callback for the title save. The in-memory official position stays as set even when the
        /// write fails.
        /// </summary>
        private void OnSaveEmperorTitleFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            string officialPos = dbAccessItem.FinishParams[1].ToString();
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveEmperorTitle Fail : UserID = {0}, OfficialPos = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    userid, officialPos, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// This works like GetAvailiableQuests, but only for quests that have a Quest precondition
        /// naming questid. Used after a finish to offer follow-up quests.
        /// </summary>
        public List<int> GetNextQuests(int userid, int questid)
        {
            {
                if (!userquests.ContainsKey(userid))
                {
                    return null;
                }

                List<int> qlist = new List<int>();
                List<Condition> lst;
                int index;
                UserQuest uq;

                // Unlike GetAvailiableQuests, quests of every type are considered, but only those
                // with a Quest precondition naming questid.
                foreach (Quest q in quests.Values)
                {
                    if (q.Preconditions == null)
                        continue;

                    // A quest with several Quest preconditions qualifies when any one of them
                    // names questid. IsAcceptable below then checks all of them, so every
                    // predecessor must be finished.
                    lst = q.Preconditions.FindAll(c => c.SubType == ConditionSubType.Quest);

                    if (lst.Exists(c =>
                    {
                        ConditionQuest cq = new ConditionQuest(c);
                        return cq.PrevQuest == questid;
                    }) == false)
                        continue;

                    if (IsAcceptable(userid, q))
                    {
                        index = IndexOfQuest(userid, q.Id);
                        if (!(index < 0))
                        {
                            uq = userquests[userid][index];
                        }
                        else
                        {
                            uq = new UserQuest(q.Id);
                            userquests[userid].Add(uq);
                        }

                        if (uq.Status == QuestStatus.Accept)
                        {
                            uq.AcceptTime = DateTime.Now;
                            qlist.Add(q.Id);
                        }
                    }
                }

                DbAccessItem dbAccessItem;

                // The same dirty-record save as in GetAvailiableQuests, reported through its own
                // callback.
                foreach (UserQuest u in userquests[userid])
                {
                    uq = u;
                    if (uq.IsDirty)
                    {
                        uq.IsDirty = false;
                              dbAccessItem = DbAccessItemGen.Instance.GenSaveUserQuestItem(userid, uq, this.OnSaveUserQuestInGetNextQuestsFinish, new object[] { userid, uq }, true);
                              DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                    }
                }

                // An empty list comes back when nothing follows, and OnCompleteQuest still sends
                // it to the client.
                return qlist;
            }
        }

        private void OnSaveUserQuestInGetNextQuestsFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            UserQuest uq = (UserQuest)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveUserQuestInGetNextQuests Fail : UserID = {0}, QuestID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    userid, uq.QuestId, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Hints come back in the same order as the quest's finish conditions. Each protocol
        /// condition at the same index gets Tag 1 for pass, 0 for fail, and the measured value cut
        /// to an int.
        /// </summary>
        private void ConvertQuestList(int userid, List<int> list, QuestList qlist)
        {
            foreach (int id in list)
            {
                // Ids come from the listing methods, which return only keys of quests, so the
                // indexer finds each one.
                Quest q = quests[id];
                QuestProtocolServer.Quest wq = new QuestProtocolServer.Quest();
                Convertor.QuestConvertor(q, ref wq);
                wq.Completion = false;

                List<VaryParameters<bool, double>> hints = new List<VaryParameters<bool, double>>();
                // IsFinished fills hints only when the user holds the quest in Accept and it has
                // finish conditions. Otherwise hints stay empty and the protocol conditions keep
                // their converted values. An NPC condition that stops the check early leaves fewer
                // entries.
                if (IsFinished(userid, q, hints))
                {
                    wq.Completion = true;
                }

                for (int i = 0; i < hints.Count && i < wq.Conditions.Count; i++)
                {
                    QuestProtocolServer.Condition cond = (QuestProtocolServer.Condition)wq.Conditions[i];
                    cond.Tag = hints[i].A1 ? 1 : 0;
                    // The double is cast to int, which drops any fraction, so 12.7 becomes 12.
                    cond.Remain = (int)hints[i].A2;
                    wq.Conditions[i] = cond;
                }

                qlist.Add(wq);
            }
        }

        public void OnGetQuests(QuestProtocolServer.EnumQuestType Type, short sessionID)
        {
            // Only the calendar date matters, so the first listing of any type after midnight
            // triggers the recompute for every user.
            DateTime now = DateTime.Now;
            // Repeat windows are recomputed on the first quest listing of a new calendar day.
            if (_LastUpdatTime.Date < now.Date)
            {
                SvLogger.Debug("lastUpdateTime({0}-{1}-{2})", _LastUpdatTime.Date.Year,_LastUpdatTime.Date.Month, _LastUpdatTime.Date.Day);
                UpdateRepeatQuest();
            }

            // Unknown sessions get no reply at all.
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            SvLogger.Debug("OnGetQuests Start : UserID = {0}, LoginName = {1}, Type = {2}.",
                p.UserID, p.LoginName, Type);

            QuestList qlist = new QuestList();
            // QuestLoaded is 1 only after the asynchronous load succeeded. While loading, or after
            // it failed with -1, the client gets an empty list.
            if (p.QuestLoaded != 1)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.GetQuestsResult(qlist));

                SvLogger.Debug("OnGetQuests Fail : UserID = {0}, LoginName = {1}, Type = {2}, Reason = {3}.",
                 p.UserID, p.LoginName, Type, "Quest has not loaded");

                return;
            }

            // Null here means the user's records are not in userquests even though QuestLoaded is
            // 1, for example after ClearUserQuests. The client then gets an empty list.
            List<int> list = GetAvailiableQuests(p.UserID, Type);

            if (list == null)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.GetQuestsResult(qlist));

                SvLogger.Debug("OnGetQuests Fail : UserID = {0}, LoginName = {1}, Type = {2}, Reason = {3}.",
                    p.UserID, p.LoginName, Type, "List is null");

                return;
            }

            ConvertQuestList(p.UserID, list, qlist);

            FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.GetQuestsResult(qlist));

            SvLogger.Debug("OnGetQuests Done : UserID = {0}, LoginName = {1}, Type = {2}.",
                p.UserID, p.LoginName, Type);

            // The operation log entry is written only after a successful listing, because the
            // earlier returns skip it.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, 31, "GetQuests", DateTime.Now);
        }


        public void OnGetFinishQuests(int Page, int Size,
                                             short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            SvLogger.Debug("OnGetFinishQuests Start: UserID = {0}, LoginName = {1}.",
                p.UserID, p.LoginName);

            // Candidate ids are picked by title or by id range, not by a quest type.
            List<int> newquest = new List<int>();

            QuestList qlist = new QuestList();
            QuestList qlistPg = new QuestList();

            int page = Page;

            int TotalPage = 0;

            // A user who is not loaded gets page 0 of 0 with an empty list.
            if (!userquests.ContainsKey(p.UserID))
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.GetQuestsList(0, 0, qlist));
                return;
            }

            // Listing runs the precondition checks, so records may be created or switched to
            // Accept here too. Only accepted quests picked by title or by id range become
            // candidates.
            foreach (Quest q in quests.Values)
            {
                // Every definition is checked regardless of type, with the same record side
                // effects as GetAvailiableQuests. Dirty records are not saved here.
                if (IsAcceptable(p.UserID, q))
                {
                    int index = IndexOfQuest(p.UserID, q.Id);
                    UserQuest uq;
                    if (!(index < 0))
                    {
                        uq = userquests[p.UserID][index];
                    }
                    else
                    {
                        uq = new UserQuest(q.Id);
                        userquests[p.UserID].Add(uq);
                    }

                    if (uq.Status == QuestStatus.Accept)
                    {
                        uq.AcceptTime = DateTime.Now;
                        // The three tests are independent, so a quest matching the title and also
                        // a range is added once for each.
                        if (q.Title == "高官厚禄")
                        { 
                            newquest.Add(q.Id);
                        }
                        if (q.Id >= 96000 && q.Id <= 97000)
                        {
                            newquest.Add(q.Id);
                        }
                        if (q.Id >= 50049 && q.Id <= 50051)
                        {
                            newquest.Add(q.Id);
                        }
                    }
                }
            }

            if (newquest == null)
            {
                SvLogger.Debug("OnGetFinishQuests Done: UserID = {0}, LoginName = {1}, newquest.Count = {2}.",
               p.UserID, p.LoginName, newquest.Count);

                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.GetQuestsList(0, 0, qlist));
                return;

            }
            // Only candidates whose finish conditions all pass now are kept. Hints are collected
            // but not copied into the protocol conditions here.
            foreach (int id in newquest)
            {
                Quest q = quests[id];
                QuestProtocolServer.Quest wq = new QuestProtocolServer.Quest();
                Convertor.QuestConvertor(q, ref wq);
                wq.Completion = false;

                List<VaryParameters<bool, double>> hints = new List<VaryParameters<bool, double>>();
                if (IsFinished(p.UserID, q, hints))
                {
                    wq.Completion = true;
                    qlist.Add(wq);
                }

            }

            if (qlist == null || qlist.Count == 0)
            {
                SvLogger.Debug("OnGetFinishQuests Done: UserID = {0}, LoginName = {1}, qlist.Count = {2}.",
               p.UserID, p.LoginName, "List is empty");
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.GetQuestsList(0, 0, qlist));
                return;
            }

            if (Size <= 0)
                Size = qlist.Count;

            // Paging example with 7 finished quests and Size 3: TotalPage is 3. Page 3, or any
            // page above 3, gives start 6, and end is clamped from 8 to 6. Size 0 or less puts
            // everything on one page, and page 0 or less means page 1.
            TotalPage = ((qlist.Count - 1) / Size) + 1;

            if (page <= 0)
                page = 1;

            // The page is clamped to TotalPage before the start is computed, but the page sent
            // back is the requested one after the <= 0 adjustment. Example: 4 quests, Size 3 and
            // page 9 give TotalPage 2 and return only the item at index 3, reported as page 9 of
            // 2.
            int startIndex = (Math.Min(page, TotalPage) - 1) * Size;
            int endIndex = startIndex + Size - 1;
            if (endIndex >= qlist.Count)
            {
                endIndex = qlist.Count - 1;
                // When the page runs past the end, the start moves to the first item of the last,
                // partial page. A count of 6 with Size 3 gives 3.
                startIndex = qlist.Count - (qlist.Count % Size == 0 ? Size : qlist.Count % Size);
            }

            for (int i = startIndex; i <= endIndex; i++)
            {
                qlistPg.Add(qlist[i]);
            }

            SvLogger.Debug("OnGetFinishQuests Finish: UserID = {0}, LoginName = {1}, qlist.Count = {2}.",
                p.UserID, p.LoginName, qlistPg.Count);

            FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.GetQuestsList(page, TotalPage, qlistPg));
        }



        public void OnCompleteQuest(int QuestId, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            SvLogger.Debug("OnCompleteQuest Start : UserID = {0}, LoginName = {1}, QuestId = {2}.",
                p.UserID, p.LoginName, QuestId);

            // The play-time limit applies only when LimitTime2 is nonzero. Once it is reached,
            // completion answers -2 and grants nothing.
            if (ConfigInfo.Instance.LimitTime2 != 0 && p.Emperor != null)
            {
                // GetLimitState is asked about the player's own emperor, and any nonzero result
                // counts as over the limit.
                int limitState = p.Emperor.GetLimitState(p.Emperor);
                if (limitState != 0)
                {
                    SvLogger.Debug("Quest {0} was finished user {1}, but play time over today.", QuestId, p.UserID);
                    FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.CompleteQuestResult(-2, QuestId));
                    SvLogger.Debug("OnCompleteQuest Fail : UserID = {0}, LoginName = {1}, QuestId = {2}, ErrCode = {3}, ErrMsg = {4}.",
                     p.UserID, p.LoginName, QuestId, -2, "防沉迷");
                    return;
                }
            }

            // When the quest has rewards, FinishQuest sends the reward list itself, so that list
            // reaches the client before the result code 0.
            if (FinishQuest(p.UserID, QuestId, sessionID))
            {
                SvLogger.Info("Quest {0} was finished by user {1}.", QuestId, p.UserID);
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.CompleteQuestResult(0, QuestId));
                // Current-city resources are refreshed for the client, because resource and
                // soldier rewards land in that city.
                FengShenNetwork.Instance.SvSendMsg(sessionID, BuildCallback.SendCallback.OnRefreshResource(
                    FengShenNetwork.Instance.ConvertCityRefreshInfo(p.Emperor.CurrentCity)));

                SvLogger.Debug("OnCompleteQuest Done : UserID = {0}, LoginName = {1}, QuestId = {2}.",
                        p.UserID, p.LoginName, QuestId);

                // Emperor info is refreshed after rewards that may have changed rank, reputation
                // or money.
                Singleton<Misc>.Instance.RefreshEmperorInfo(p);
                // Follow-up quests are sent after the completion reply. The result is null only
                // when the user's records are not loaded.
                List<int> register = GetNextQuests(p.UserID, QuestId);
                if (register != null)
                {
                    QuestList qlist = new QuestList();
                    ConvertQuestList(p.UserID, register, qlist);
                    FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.NewQuests(qlist));
                }
            }
            else
            {
                // A failure covers an unknown quest id, a record not in Accept and finish
                // conditions that do not pass. The client gets -1 for each of them.
                SvLogger.Info("Quest {0} was finished failed by user {1}.", QuestId, p.UserID);
                FengShenNetwork.Instance.SvSendMsg(sessionID, 
                    QuestCallback.SendCallback.CompleteQuestResult(-1, QuestId));

                SvLogger.Debug("OnCompleteQuest Fail : UserID = {0}, LoginName = {1}, QuestId = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    p.UserID, p.LoginName, QuestId, -1, "FinishFail");
            }

            // The operation log is written after both success and failure, but not after the
            // play-time refusal above, which returns early.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, 31, "CompleteQuest-" + QuestId, DateTime.Now);
        }


        public void OnCompleteHortation(int HortationID, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);

            // With no player the reply carries state 0 and the configured text for key 819, and
            // the session id is logged in place of a user id.
            if (p == null)
            {
                SvLogger.Info("OnGetHortation Fail by user {0}.", sessionID);
                string sb = string.Format(StringConfig.Instance.GetString("819"));
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                    CompleteHortationResult(0, sb));
                return;
            }

            // The same play-time limit as OnCompleteQuest. A refusal answers state 0 with its own
            // configured text.
            if (ConfigInfo.Instance.LimitTime2 != 0 && p.Emperor != null)
            {
                int limitState = p.Emperor.GetLimitState(p.Emperor);
                if (limitState != 0)
                {
                    SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);
                    string sb = string.Format(StringConfig.Instance.GetString("13016"));
                    FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                        CompleteHortationResult(0, sb));
                    return;
                }
            }

            // ComHortation states: 0 not taken, 1 taken and not done, 2 reward received, 3
            // expired, 4 ready to collect. Only 4 grants anything. States 1, 2 and 3 are echoed
            // back to the client.
            if (p.HortationList.Contains(HortationID))
            {
                // HortationList is keyed by tier id. An id that is not in the list gets no reply,
                // and neither does a tier in state 0.
                LoginTimerHortation hortation = (LoginTimerHortation)p.HortationList[HortationID];

                //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励
                if (hortation.ComHortation == 1)
                {
                    SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);

                    string sb = "";
                    FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                        CompleteHortationResult(hortation.ComHortation, sb));
                }
                else if (hortation.ComHortation == 2)
                {
                    SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);

                    string sb = "";
                    FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                        CompleteHortationResult(hortation.ComHortation, sb));
                }
                else if (hortation.ComHortation == 3)
                {
                    SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);

                    string sb = "";
                    FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                        CompleteHortationResult(hortation.ComHortation, sb));
                }
                else if (hortation.ComHortation == 4)
                {
                    //检查当前的VIP等级 检查官品

                    int HortationLowID = 0;
                    // The low reward depends on the tier: vip 0 gets one goods id, any other vip
                    // level gets another.
                    int vip = p.Emperor.Vip();
                    // Tier ids 1 to 5 pick the low goods. Any other id keeps 0, so the goods
                    // lookup below fails and the claim is refused.
                    switch (hortation.HortationID)
                    {
                        case 1:
                            if (vip == 0)
                                HortationLowID = 8756;//银元宝（小*5）
                            else
                                HortationLowID = 8751;//绑定元宝（小*5）
                            break;
                        case 2:
                            if (vip == 0)
                                HortationLowID = 8757;//银元宝（小*30）
                            else
                                HortationLowID = 8752;//绑定元宝（小*30）
                            break;
                        case 3:
                            if (vip == 0)
                                HortationLowID = 8758;//银元宝（中*5）
                            else
                                HortationLowID = 8753;//绑定元宝（中*5）
                            break;
                        case 4:
                            if (vip == 0)
                                HortationLowID = 8759;//银元宝（中*10）
                            else
                                HortationLowID = 8754;//绑定元宝（中*10）
                            break;
                        case 5:
                            if (vip == 0)
                                HortationLowID = 8760;//银元宝（中*20）
                            else
                                HortationLowID = 8755;//绑定元宝（中*20）
                            break;
                        default:
                            break;
                    }

                    int HortationHighID = 0;
                    // The high reward depends on the official level band: 0–2, 3–5, 6–10, 11–15 or
                    // 16–19. Outside those bands the id stays 0, the goods lookup fails and the
                    // claim is refused.
                    int emperorHortation = p.Emperor.OfficialPos.Level;
                    if (0 <= emperorHortation && emperorHortation <= 2)
                        HortationHighID = 8761;
                    if (3 <= emperorHortation && emperorHortation <= 5)
                        HortationHighID = 8762;
                    if (6 <= emperorHortation && emperorHortation <= 10)
                        HortationHighID = 8763;
                    if (11 <= emperorHortation && emperorHortation <= 15)
                        HortationHighID = 8764;
                    if (16 <= emperorHortation && emperorHortation <= 19)
                        HortationHighID = 8765;

                    // Both goods must exist before anything is granted. A missing one answers with
                    // the current state and the configured text for key 843.
                    GoodsInfo goodslow = GoodsManager.Instance.GetGoods(HortationLowID);
                    GoodsInfo goodshigh = GoodsManager.Instance.GetGoods(HortationHighID);
                    if (goodslow == null || goodshigh == null)
                    {
                        SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);

                        string sb = string.Format(StringConfig.Instance.GetString("843"));
                        FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                            CompleteHortationResult(hortation.ComHortation, sb));
                        return;
                    }

                    // The low item is granted before the high one. If the second grant fails, the
                    // first is taken back and the state stays 4.
                    ErrInfo err = p.AsyncReceiptBagGoods(HortationLowID, 1, false, 1, true);
                    if (err.ErrCode != 0)
                    {
                        SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);
                        FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                         CompleteHortationResult(hortation.ComHortation, err.ErrMsg));
                        return;
                    }

                    err = p.AsyncReceiptBagGoods(HortationHighID, 1, false, 1, true);
                    if (err.ErrCode != 0)
                    {
                        // The low item is taken back before the reply. The state stays 4, so the
                        // client may claim again.
                        p.AsyncConsumeBagGoods(HortationLowID, 1, (int)EnumCreateItemType.CoseType, string.Empty, true);
                        SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);
                        FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                            CompleteHortationResult(hortation.ComHortation, err.ErrMsg));
                        return;
                    }

                    // Only a fully granted claim moves the tier to 2, and both this method and
                    // OnGetHortation treat 2 as received.
                    hortation.ComHortation = 2;
                    SvLogger.Info("OnGetHortation Succ: by user {0} , Goods1 ={1} ,Goods2 = {2}.", p.UserID, HortationLowID, HortationHighID);

                    string sbcomplete = string.Format(StringConfig.Instance.GetString("12013"), goodslow.GoodsName, goodshigh.GoodsName);
                    FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                        CompleteHortationResult(hortation.ComHortation, sbcomplete));

                    //保存未领励快
                    string hortationMes = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // The saved string is a timestamp followed by one entry per tier 1 to 5: 2 for
                    // a received tier and 1 for any other state. With only tier 2 received, the
                    // suffix is ;1;2;1;1;1.
                    for (int i = 1; i < 6; i++)
                    {
                        // Tiers 1 to 5 must all be in HortationList here, because each is read and
                        // cast without a check.
                        LoginTimerHortation slotHortation = (LoginTimerHortation)p.HortationList[i];
                        if (slotHortation.ComHortation == 2)
                        {

                            hortationMes += ";" + slotHortation.ComHortation;
                        }
                        else
                        {

                            hortationMes += ";" + 1;
                        }
                    }
                    // The statement text is built directly from the timestamp string and the
                    // emperor's user id and runs on the main queue. Its callback only logs
                    // failures.
                    string setHortation = string.Format("update emperorinfo set emperorinfo.Hortation = '{0}' where emperorinfo.userID = {1}", hortationMes, p.Emperor.UserID);
                    DbAccessItem dbAccessItem = new DbAccessItem(setHortation,
                        (data) =>
                        {
                            if (data.Result.ErrCode != 0)
                            {
                                SvLogger.Error("UpdateHortationMessage Fail : ErrCode = {0}, ErrMsg = {1}.",
                                  data.Result.ErrCode, data.Result.ErrMsg);
                            }
                        }, null, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);
                    SvLogger.Debug("UpdateHortationMessage Done :LoginName = {0}.",
                   p.LoginName);

                }
                else
                {

                }

            }


        }


        public void OnGetHortation(short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            QuestProtocolServer.OnLineHortation onlinehortation = new QuestProtocolServer.OnLineHortation();
            QuestProtocolServer.OnLineHortationList onlinehortationlist = new OnLineHortationList();
            
            // An unknown session gets a failure reply carrying 0 and 0.
            if (p == null)
            {
                SvLogger.Info("OnGetHortation Fail by user {0}.", sessionID);

                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                    GetGetHortationFail(0, 0));
                return;
            }

            //计算在线过了多长时间
            DateTime NowDate = DateTime.Now;
            // Example: a login at 23:00 yesterday and now 00:30 give 1800 seconds, counted from
            // midnight. A login at 10:00 today and now 10:30 also give 1800 seconds, counted from
            // login.
            int addontime = 0;
            // Online seconds. If the login was on another day of the month, they count from
            // midnight today. Otherwise they count from login.
            if (NowDate.Day != p.LoginTime.Day)
            {
                TimeSpan span = new TimeSpan(NowDate.Ticks);
                span = span.Subtract(new TimeSpan(NowDate.Date.Ticks));
                addontime = Convert.ToInt32(span.TotalSeconds);
            }
            else
            {
                TimeSpan span = new TimeSpan(NowDate.Ticks);
                span = span.Subtract(new TimeSpan(p.LoginTime.Ticks));
                addontime = Convert.ToInt32(span.TotalSeconds);
            }
            //是不在线多
            int FastSpeed = ConfigInfo.Instance.HortatiOnLineSpeed;
            // Tier thresholds are 300, 1800, 3600, 7200 and 10800 seconds, each divided by
            // HortatiOnLineSpeed with integer division. Example: speed 2 gives 150 seconds for
            // tier 1. Only the highest tier reached is made collectable in a call, and received
            // tiers are left alone.
            if (addontime > 10800 / FastSpeed)
            {
                // Every entry is scanned, but only the one with tier id 5 changes. A tier already
                // received keeps state 2.
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 5)
                        if (hortation.ComHortation != 2)
                            //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励  1
                            hortation.ComHortation = 4;

                }
            }
            else if (addontime > 7200 / FastSpeed)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 4)
                        if (hortation.ComHortation != 2)
                        //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励  1
                        hortation.ComHortation = 4;
                }
            }
            else if (addontime > 3600 / FastSpeed)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 3)
                        if (hortation.ComHortation != 2)
                        //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励  1
                        hortation.ComHortation = 4;
                }
            }
            else if (addontime > 1800 / FastSpeed)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 2)
                        if (hortation.ComHortation != 2)
                        //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励  1
                        hortation.ComHortation = 4;
                }
            }
            else if (addontime > 300 / FastSpeed)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 1)
                        if (hortation.ComHortation != 2)
                        hortation.ComHortation = 4;
                }
            }
            //是不是超时
            if (addontime > 10800 / FastSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                // This branch and the ones after it move the highest tier whose threshold plus
                // HortatiTimeOverdue has passed from 4 to 3, and they run after the collectable
                // pass. Example: speed 1, overdue 600 and 2500 seconds online first make tier 2
                // collectable and then expire it, since 2500 is above 1800 + 600.
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 5)
                        if (hortation.ComHortation != 2)
                            //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励
                            if (hortation.ComHortation == 4)
                            {
                                hortation.ComHortation = 3;
                            }

                }
            }
            else if (addontime > 7200 / FastSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 4)
                        if (hortation.ComHortation != 2)
                            //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励
                            if (hortation.ComHortation == 4)
                            {
                                hortation.ComHortation = 3;
                            }
                }
            }
            else if (addontime > 3600 / FastSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 3)
                        if (hortation.ComHortation != 2)
                            //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励
                            if (hortation.ComHortation == 4)
                            {
                                hortation.ComHortation = 3;
                            }
                }
            }
            else if (addontime > 1800 / FastSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 2)
                        if (hortation.ComHortation != 2)
                            //0:未接受 1：已接受未完成 2已接受完成 3：超时 4：可以奖励
                            if (hortation.ComHortation == 4)
                            {
                                hortation.ComHortation = 3;
                            }
                }
            }
            else if (addontime > 300 / FastSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object o in p.HortationList.Values)
                {
                    LoginTimerHortation hortation = (LoginTimerHortation)o;
                    if (hortation.HortationID == 1)
                        if (hortation.ComHortation != 2)
                            if (hortation.ComHortation == 4)
                            {
                                hortation.ComHortation = 3;
                            }
                }
            }
            // Every tier, whatever its state, gets a text built from configured string 12010 or
            // 12011, the low goods name for the player's vip tier and the high goods name for the
            // official level band.
            foreach (object o in p.HortationList.Values)
            {
                LoginTimerHortation hortation = (LoginTimerHortation)o;
                onlinehortation.Hortation = hortation.HortationID;
                // Vip and the high goods id are recomputed for each tier, although they do not
                // change between entries.
                int vip = p.Emperor.Vip();
                int HortationHighID = 0;
                int emperorHortation = p.Emperor.OfficialPos.Level;
                if (0 <= emperorHortation && emperorHortation <= 2)
                    HortationHighID = 8761;
                if (3 <= emperorHortation && emperorHortation <= 5)
                    HortationHighID = 8762;
                if (6 <= emperorHortation && emperorHortation <= 10)
                    HortationHighID = 8763;
                if (11 <= emperorHortation && emperorHortation <= 15)
                    HortationHighID = 8764;
                if (16 <= emperorHortation && emperorHortation <= 19)
                    HortationHighID = 8765;
                // The number passed first to each text differs by tier and serves only as a format
                // argument here.
                switch (hortation.HortationID)
                {
                    case 1:
                        if (vip == 0)
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12010"), 5, GoodsManager.Instance.GetGoods(8756).GoodsName, GoodsManager.Instance.GetGoods(HortationHighID).GoodsName);//银元宝（小*5）
                        else
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12010"), 5, GoodsManager.Instance.GetGoods(8751).GoodsName, GoodsManager.Instance.GetGoods(HortationHighID).GoodsName);//绑定元宝（小*5）
                        break;
                    case 2:
                        if (vip == 0)
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12010"),
                                                                          30,
                                                                          GoodsManager.Instance.GetGoods(8757).
                                                                              GoodsName,
                                                                          GoodsManager.Instance.GetGoods(HortationHighID).
                                                                              GoodsName);//银元宝（小*30）
                        else
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12010"),
                                                                              30,
                                                                              GoodsManager.Instance.GetGoods(8752).GoodsName,
                                                                              GoodsManager.Instance.GetGoods(HortationHighID).
                                                                                  GoodsName);//绑定元宝（小*30）
                        break;
                    case 3:
                        if (vip == 0)
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12011"),
                                                                              1,
                                                                              GoodsManager.Instance.GetGoods(8758).GoodsName,
                                                                              GoodsManager.Instance.GetGoods(HortationHighID).
                                                                                  GoodsName);//银元宝（中*5）
                        else
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12011"),
                                                                              1,
                                                                              GoodsManager.Instance.GetGoods(8753).GoodsName,
                                                                              GoodsManager.Instance.GetGoods(HortationHighID).
                                                                                  GoodsName);//绑定元宝（中*5）
                        break;
                    case 4:
                        if (vip == 0)
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12011"),
                                                                              2,
                                                                              GoodsManager.Instance.GetGoods(8759).GoodsName,
                                                                              GoodsManager.Instance.GetGoods(HortationHighID).
                                                                                  GoodsName);//银元宝（中*10）
                        else
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12011"),
                                                                              2,
                                                                              GoodsManager.Instance.GetGoods(8754).GoodsName,
                                                                              GoodsManager.Instance.GetGoods(HortationHighID).
                                                                                  GoodsName);//绑定元宝（中*10）
                        break;
                    case 5:
                        if (vip == 0)
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12011"),
                                                                              3,
                                                                              GoodsManager.Instance.GetGoods(8760).GoodsName,
                                                                              GoodsManager.Instance.GetGoods(HortationHighID).
                                                                                  GoodsName);//银元宝（中*20）
                        else
                            onlinehortation.HortationText = string.Format(StringConfig.Instance.GetString("12011"),
                                                                              3,
                                                                              GoodsManager.Instance.GetGoods(8755).GoodsName,
                                                                              GoodsManager.Instance.GetGoods(HortationHighID).
                                                                                  GoodsName);//绑定元宝（中*20）
                        break;
                    default:
                        break;
                }

                // State and NeedTime are copied from the tier into the shared object before the
                // list add.
                onlinehortation.ComHortation = hortation.ComHortation;
                onlinehortation.NeedTime = hortation.NeedTime;
                // One protocol object is reused, so every entry added here refers to the same
                // instance.
                if (!onlinehortationlist.Contains(hortation.HortationID))
                   onlinehortationlist.Add(onlinehortation);
            }

            // An empty list answers with a failure carrying 1 and the user id. Otherwise the list
            // goes out together with the counted online seconds.
            if (onlinehortationlist.Count == 0)
            {

                SvLogger.Info("OnGetHortation Fail by user {0}.", p.UserID);

                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                    GetGetHortationFail(1, p.UserID));

            }
            else
                FengShenNetwork.Instance.SvSendMsg(sessionID, QuestCallback.SendCallback.
                    GetHortationResult(onlinehortationlist, addontime));


        }
    }
}
