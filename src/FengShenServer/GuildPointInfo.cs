/*
 * Holds one guild's in-memory state for the stronghold contest: votes per point, a soldier pool,
 * generals offered by members and the points they are assigned to, participation per point with
 * assisting guilds and goods taken, member bonuses, and fight history. Methods that withdraw or
 * replace state change memory at once and return SQL statements, joined with semicolons, through
 * an out parameter for the caller to run. Soldiers led by withdrawn generals and goods taken for a
 * point go back to the guild's pool or goods bag. The sorted general list is a cache rebuilt
 * whenever a dirty flag is set, and GetGuildSeledGeneralList relies on its grouping by point.
 * Assist relationships are kept in step across guilds by reaching other instances through
 * GuildPointManager.
 */
using System;
using System.Collections.Generic;


using FengShenServer.Game;


namespace FengShenServer
{
    /// <summary>
    /// 公会的据点信息
    /// </summary>
    public class GuildPointInfo
    {
        /// <summary>
        /// Key of the owning guild; every lookup and every generated SQL statement that filters by
        /// this guild uses this value.
        /// </summary>
        public int GuildID = 0;
        /// <summary>
        /// Resolved from GuildTable on each access instead of being cached, so it can be null if
        /// the table has no guild with this ID.
        /// </summary>
        public Guild Guild
        {
            get
            {
                return Singleton<GuildTable>.Instance.GetGuild(GuildID);
            }
        }

        /// <summary>
        /// Votes keyed by PointID, then by UserID, so each user holds at most one vote per point.
        /// </summary>
        private Dictionary<int, Dictionary<int, GuildPointVoteInfo>> _guildPointVoteList = new Dictionary<int, Dictionary<int, GuildPointVoteInfo>>();
        /// <summary>
        /// Creates the inner per-point map on first use; a later vote by the same user for the same
        /// point replaces the earlier one instead of adding a second.
        /// </summary>
        public void AddGuildPointVoteInfo(GuildPointVoteInfo vote)
        {
            Dictionary<int, GuildPointVoteInfo> userVoteMap = null;
            if (_guildPointVoteList.ContainsKey(vote.PointID))
                userVoteMap = _guildPointVoteList[vote.PointID];
            else
            {
                userVoteMap = new Dictionary<int, GuildPointVoteInfo>();
                _guildPointVoteList.Add(vote.PointID, userVoteMap);
            }
            if (userVoteMap.ContainsKey(vote.UserID))
                userVoteMap[vote.UserID] = vote;
            else
                userVoteMap.Add(vote.UserID, vote);
        }
        /// <summary>
        /// True only when the emperor's League resolves to a guild in GuildTable and this object's
        /// vote map for the point holds an entry under the emperor's UserID; the resolved guild is
        /// only tested for null, not compared with GuildID.
        /// </summary>
        public bool ExistGuildPointVote(EmperorInfo emperor, StrongPointInfo point)
        {
            if (emperor.League == "")
                return false;
            Guild guild = Singleton<GuildTable>.Instance.GetGuild(emperor.League);
            if (guild == null)
                return false;
            if (_guildPointVoteList.ContainsKey(point.PointID))
            {
                Dictionary<int, GuildPointVoteInfo> guildVoteDic = _guildPointVoteList[point.PointID];
                if (guildVoteDic != null)
                {
                    if (guildVoteDic.ContainsKey(emperor.UserID))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Counts distinct voters for the point, since the inner map is keyed by UserID; a point
        /// with no votes yields 0.
        /// </summary>
        public int GetGuildPointVoteNum(int pointID)
        {
            int num = 0;
            if (_guildPointVoteList.ContainsKey(pointID))
            {
                Dictionary<int, GuildPointVoteInfo> guildVoteDic = _guildPointVoteList[pointID];
                if (guildVoteDic != null)
                    num = guildVoteDic.Count;
            }
            return num;
        }

        /// <summary>
        /// Soldier pool keyed by SoldierID; Num is the number available, and soldiers led by
        /// generals are taken out of it and added back when those generals are released.
        /// </summary>
        private Dictionary<int,GuildSoldierInfo> _guildSoldierList = new Dictionary<int,GuildSoldierInfo>();
        /// <summary>
        /// Replaces any existing entry with the same SoldierID rather than summing counts.
        /// </summary>
        public void AddGuildSoldierInfo(GuildSoldierInfo soldier)
        {
            if(_guildSoldierList.ContainsKey(soldier.SoldierID))
                _guildSoldierList[soldier.SoldierID] = soldier;
            else
                _guildSoldierList.Add(soldier.SoldierID, soldier);
        }
        /// <summary>
        /// Returns the live dictionary, so callers that change entries or add soldiers change this
        /// guild's pool directly; the removal methods below rely on this.
        /// </summary>
        public Dictionary<int, GuildSoldierInfo> GetGuildSoldierList()
        {
            return _guildSoldierList;
        }

        /// <summary>
        /// Offered generals keyed by the offering member's UserID, then by GeneralName.
        /// </summary>
        private Dictionary<int, Dictionary<string, GuildGeneralInfo>> _guildGeneralList = new Dictionary<int, Dictionary<string, GuildGeneralInfo>>();
        /// <summary>
        /// Flattened, sorted cache of the offered generals; rebuilt by GetGuildGeneralSortList and
        /// edited in place by RemoveGuildGeneralInfo.
        /// </summary>
        private List<GuildGeneralInfo> _guildGeneralSortList = new List<GuildGeneralInfo>();
        /// <summary>
        /// Dirty flag for the sorted cache; any change to the offered generals sets it so the next
        /// GetGuildGeneralSortList call rebuilds.
        /// </summary>
        private bool _guildGeneralListChanged = false;
        public void SetGuildGeneralListChanged(bool changed)
        {
            _guildGeneralListChanged = changed;
        }
        private bool GetGuildGeneralListChanged()
        {
            return _guildGeneralListChanged;
        }
        /// <summary>
        /// Adds or replaces a general under its owner and name, then marks the sorted cache dirty
        /// so the new entry appears on the next read.
        /// </summary>
        public void AddGuildGeneralInfo(GuildGeneralInfo general)
        {
            Dictionary<string, GuildGeneralInfo> userGeneralMap = null;
            if (_guildGeneralList.ContainsKey(general.UserID))
                userGeneralMap = _guildGeneralList[general.UserID];
            else
            {
                userGeneralMap = new Dictionary<string, GuildGeneralInfo>();
                _guildGeneralList.Add(general.UserID, userGeneralMap);
            }
            if (userGeneralMap.ContainsKey(general.GeneralName))
                userGeneralMap[general.GeneralName] = general;
            else
                userGeneralMap.Add(general.GeneralName, general);
            SetGuildGeneralListChanged(true);
        }
        /// <summary>
        /// Withdraws either all of a member's offered generals (when generalName is empty) or one
        /// named general, returning each removed general's led soldiers to the pool. Soldiers are
        /// returned only for generals found in the sorted list, since that list is what is scanned;
        /// the SQL upserts the new pool total and deletes the guildgeneral rows.
        /// </summary>
        public void RemoveGuildGeneralInfo(int userID, string generalName, out string sql)
        {
            sql = "";
            Dictionary<int, GuildSoldierInfo> soldierList = GetGuildSoldierList();
            GuildSoldierInfo stakeSoldier;
            if (generalName == "")
            {
                // Rebuilding or validating the cache before the member's map is removed keeps the
                // member's generals in the list, so the loop below can find them and return their
                // soldiers.
                GetGuildGeneralSortList();
                _guildGeneralList.Remove(userID);
                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for (int i = _guildGeneralSortList.Count - 1; i >= 0; i--)
                {
                    GuildGeneralInfo gen = _guildGeneralSortList[i];
                    if (gen.UserID == userID)
                    {
                        // A general leading nothing has no soldiers to return, so the pool and SQL
                        // are left alone for it.
                        if (gen.LeadSoldierID > 0 && gen.LeadSoldierNum > 0)
                        {
                            if (soldierList.ContainsKey(gen.LeadSoldierID))
                            {
                                stakeSoldier = soldierList[gen.LeadSoldierID];
                                stakeSoldier.Num += gen.LeadSoldierNum;
                            }
                            else
                            {
                                stakeSoldier = new GuildSoldierInfo();
                                stakeSoldier.GuildID = gen.GuildID;
                                stakeSoldier.SoldierID = gen.LeadSoldierID;
                                stakeSoldier.Num = gen.LeadSoldierNum;
                                soldierList.Add(gen.LeadSoldierID, stakeSoldier);
                            }
                            // Upserts the pool's new total rather than an increment, so the stored
                            // Num matches memory; e.g. pool 200 plus 50 led soldiers writes
                            // Num=250.
                            sql += string.Format("insert into guildsoldier(GuildID, SoldierID, Num) select {0}, {1}, {2} on duplicate key update Num={2};",
                                stakeSoldier.GuildID, stakeSoldier.SoldierID, stakeSoldier.Num);
                        }
                        _guildGeneralSortList.RemoveAt(i);
                    }
                }
                sql += string.Format("delete from guildgeneral where UserID={0};",
                    userID);
                // Set after the in-place edits so the next read rebuilds the list from the
                // now-reduced map.
                SetGuildGeneralListChanged(true);
            }
            else
            {
                Dictionary<string, GuildGeneralInfo> userGeneralMap = null;
                if (_guildGeneralList.ContainsKey(userID))
                    userGeneralMap = _guildGeneralList[userID];
                if (userGeneralMap != null)
                {
                    // Same order as above: the cache is prepared before the named general leaves
                    // the map so it is still present in the list.
                    GetGuildGeneralSortList();
                    userGeneralMap.Remove(generalName);
                    for (int i = _guildGeneralSortList.Count - 1; i >= 0; i--)
                    {
                        GuildGeneralInfo gen = _guildGeneralSortList[i];
                        if (gen.UserID == userID && gen.GeneralName == generalName)
                        {
                            if (gen.LeadSoldierID > 0 && gen.LeadSoldierNum > 0)
                            {
                                if (soldierList.ContainsKey(gen.LeadSoldierID))
                                {
                                    stakeSoldier = soldierList[gen.LeadSoldierID];
                                    stakeSoldier.Num += gen.LeadSoldierNum;
                                }
                                else
                                {
                                    stakeSoldier = new GuildSoldierInfo();
                                    stakeSoldier.GuildID = gen.GuildID;
                                    stakeSoldier.SoldierID = gen.LeadSoldierID;
                                    stakeSoldier.Num = gen.LeadSoldierNum;
                                    soldierList.Add(gen.LeadSoldierID, stakeSoldier);
                                }
                                sql += string.Format("insert into guildsoldier(GuildID, SoldierID, Num) select {0}, {1}, {2} on duplicate key update Num={2};",
                                    stakeSoldier.GuildID, stakeSoldier.SoldierID, stakeSoldier.Num);
                            }
                            _guildGeneralSortList.RemoveAt(i);
                            // A name is unique inside one member's map, so at most one list entry
                            // matches and the scan can stop.
                            break;
                        }
                    }
                    // The general's name is passed through EscapeSqlString before being quoted
                    // into the statement.
                    sql += string.Format("delete from guildgeneral where UserID={0} and GeneralName='{1}';",
                       userID, EscapeSqlString(generalName));
                    SetGuildGeneralListChanged(true);
                }
            }
        }
        /// <summary>
        /// Stores the caller's dictionary itself as the member's map, so later changes the caller
        /// makes to it are seen here; the sorted cache is marked dirty.
        /// </summary>
        public void ReplaceUserOfferGeneralList(int userID, Dictionary<string, GuildGeneralInfo> generalList)
        {
            if (_guildGeneralList.ContainsKey(userID))
                _guildGeneralList[userID] = generalList;
            else
                _guildGeneralList.Add(userID, generalList);
            SetGuildGeneralListChanged(true);
        }
        /// <summary>
        /// Finds the general's current owner through GeneralManager and looks only in that member's
        /// offer map; returns null if the general is unknown or not offered by its current owner.
        /// </summary>
        public GuildGeneralInfo GetOfferGeneralInfo(string generalName)
        {
            GuildGeneralInfo gen = null;
            GeneralInfo general = GeneralManager.Instance.GetGeneral(generalName);
            if (general != null)
            {
                Dictionary<string, GuildGeneralInfo> userGeneralMap = GetUserOfferGeneralInfo(general.UserID);
                if (userGeneralMap.ContainsKey(generalName))
                    gen = userGeneralMap[generalName];
            }
            return gen;
        }
        /// <summary>
        /// When the member has offered nothing, a new empty dictionary is returned that is not
        /// stored, so adding to it does not register offers.
        /// </summary>
        public Dictionary<string, GuildGeneralInfo> GetUserOfferGeneralInfo(int userID)
        {
            if (_guildGeneralList.ContainsKey(userID))
                return _guildGeneralList[userID];
            else
                return new Dictionary<string, GuildGeneralInfo>();
        }
        /// <summary>
        /// Returns generals ordered by ForPointID descending, then OrderID ascending, then level,
        /// command and force descending. Example: A (point 5, order 2), B (point 5, order 1) and C
        /// (point 0) come out as B, A, C, so generals assigned to the same point are always
        /// contiguous.
        /// </summary>
        public List<GuildGeneralInfo> GetGuildGeneralSortList()
        {
            List<GuildGeneralInfo> sortList = null;
            // An empty cache also triggers a rebuild, so a guild whose offers all filter out
            // rebuilds on every call.
            if (_guildGeneralSortList.Count == 0 || GetGuildGeneralListChanged())
            {
                sortList = new List<GuildGeneralInfo>();
                foreach (KeyValuePair<int, Dictionary<string, GuildGeneralInfo>> kv1 in _guildGeneralList)
                {
                    foreach (KeyValuePair<string, GuildGeneralInfo> kv2 in kv1.Value)
                    {
                        // Keeps only offers whose general still exists and still belongs to the
                        // offering member; offers for generals that changed hands are dropped from
                        // the list while staying in the map.
                        if (kv2.Value.General != null && kv2.Value.General.UserID == kv2.Value.UserID)
                            sortList.Add(kv2.Value);
                    }
                }
                // Every entry added above has a non-null General, so the null branches in the
                // comparer only matter for that guard.
                sortList.Sort(delegate(GuildGeneralInfo g1, GuildGeneralInfo g2)
                {
                    int ret = 0;
                    if (g2.General != null && g1.General != null)
                    {
                        ret = g2.ForPointID.CompareTo(g1.ForPointID);
                        if (ret == 0)
                        {
                            ret = g1.OrderID.CompareTo(g2.OrderID);
                            if (ret == 0)
                            {
                                ret = g2.General.Level.CompareTo(g1.General.Level);
                                if (ret == 0)
                                {
                                    ret = g2.General.Command.CompareTo(g1.General.Command);
                                    if (ret == 0)
                                    {
                                        ret = g2.General.Force.CompareTo(g1.General.Force);
                                    }
                                }
                            }
                        }
                    }
                    else if (g2.General != null)
                        ret = 1;
                    return ret;
                });
                // The rebuilt list replaces the cache and the flag is cleared, which is what stops
                // the recursion below.
                _guildGeneralSortList = sortList;
                SetGuildGeneralListChanged(false);
            }
            else
            {
                // Cached entries can go stale without the map changing, when a general disappears
                // or changes owner; finding one forces a rebuild.
                foreach (GuildGeneralInfo gen in _guildGeneralSortList)
                {
                    if (gen.General == null || gen.General.UserID != gen.UserID)
                    {
                        SetGuildGeneralListChanged(true);
                        break;
                    }
                }
                // The recursive call sees the flag set and takes the rebuild branch, so it
                // recurses at most once.
                if (GetGuildGeneralListChanged())
                    sortList = GetGuildGeneralSortList();
                else
                    sortList = _guildGeneralSortList;
            }
            return sortList;
        }

        /// <summary>
        /// Participation records keyed by PointID; each holds the mode, assist target, assisting
        /// guilds and goods taken for that point.
        /// </summary>
        private Dictionary<int, GuildPartInPointInfo> _guildPartInPointList = new Dictionary<int, GuildPartInPointInfo>();
        /// <summary>
        /// Replaces any existing record for the same point.
        /// </summary>
        public void AddGuildPartInPointInfo(GuildPartInPointInfo partin)
        {
            if (_guildPartInPointList.ContainsKey(partin.PointID))
                _guildPartInPointList[partin.PointID] = partin;
            else
                _guildPartInPointList.Add(partin.PointID, partin);
        }
        /// <summary>
        /// Cancels this guild's participation in a point and releases everything tied to it.
        /// Returns false, with no changes and empty SQL, only when the record is MainDefence;
        /// returns true also when there is no record.
        /// </summary>
        public bool RemoveGuildPartInPointInfo(StrongPointInfo point, out string sql)
        {
            sql = "";
            if (_guildPartInPointList.ContainsKey(point.PointID))
            {
                GuildPartInPointInfo partin = _guildPartInPointList[point.PointID];
                if (partin.PartInMode == EnumPointPartInRelation.MainDefence)
                    return false;
                // The record is removed before the assist cleanup, so when an assisting guild's
                // removal below calls back into RemoveGuildAssit on this guild, it finds no record
                // here unless this guild owns the point.
                _guildPartInPointList.Remove(point.PointID);
                sql += string.Format("delete from guildpointpartin where GuildID={0} and PointID={1} and PartInMode={2};",
                    partin.GuildID, partin.PointID, (int)partin.PartInMode);

                // An attacker's cancellation also withdraws every guild assisting its attack: the
                // assist rows are deleted and each matching assisting guild's own participation is
                // removed recursively.
                if (partin.PartInMode == EnumPointPartInRelation.MainAttack)
                {
                    foreach (GuildAssitSetInfo assit in partin.AssitSet)
                    {
                        sql += string.Format("delete from guildassitset where GuildID={0} and PointID={1};",
                            assit.GuildID, assit.PointID);
                    }
                    List<GuildPointInfo> pointInfoList = GuildPointManager.Instance.GetPartInPointAssitList(GuildID, point);
                    foreach (GuildPointInfo pointInfo in pointInfoList)
                    {
                        GuildPartInPointInfo partTarget = pointInfo.GetGuildPartInPointInfo(point);
                        // Only guilds whose record is AssitAttack aimed at this guild are
                        // withdrawn, so unrelated participants returned by the manager are left
                        // alone.
                        if (partTarget != null && partTarget.PartInMode == EnumPointPartInRelation.AssitAttack && partTarget.AssitTargetGuildID == GuildID)
                        {
                            string tempSql;
                            // Added SQL comes only from removals that succeeded; a MainDefence
                            // record in that guild would return false and contribute nothing.
                            if (pointInfo.RemoveGuildPartInPointInfo(point, out tempSql))
                                sql += tempSql;
                        }
                    }
                }
                else
                {
                    // For an assisting record, this guild is taken out of its target guild's
                    // assist set for the point.
                    GuildPointInfo pointInfo = GuildPointManager.Instance.GetGuildPointInfo(partin.AssitTargetGuildID);
                    if (pointInfo != null)
                    {
                        string tempSql;
                        pointInfo.RemoveGuildAssit(point, partin.GuildID, out tempSql);
                        sql += tempSql;
                    }
                }

                // Generals assigned to the point are released: their led soldiers go back to the
                // pool and their assignment fields are reset to zero in memory and in SQL.
                List<GuildGeneralInfo> generalList = GetGuildSeledGeneralList(point.PointID);
                Dictionary<int, GuildSoldierInfo> soldierList = GetGuildSoldierList();
                GuildSoldierInfo soldier;
                foreach (GuildGeneralInfo gen in generalList)
                {
                    if (gen.LeadSoldierID > 0 && gen.LeadSoldierNum > 0)
                    {
                        if (soldierList.ContainsKey(gen.LeadSoldierID))
                        {
                            soldier = soldierList[gen.LeadSoldierID];
                            soldier.Num += gen.LeadSoldierNum;
                        }
                        else
                        {
                            soldier = new GuildSoldierInfo();
                            soldier.GuildID = gen.GuildID;
                            soldier.SoldierID = gen.LeadSoldierID;
                            soldier.Num = gen.LeadSoldierNum;
                            soldierList.Add(gen.LeadSoldierID, soldier);
                        }
                        sql += string.Format("insert into guildsoldier(GuildID, SoldierID, Num) select {0}, {1}, {2} on duplicate key update Num={2};",
                            soldier.GuildID, soldier.SoldierID, soldier.Num);
                    }
                    gen.ForPointID = 0;
                    gen.OrderID = 0;
                    gen.MagicUse = 0;
                    gen.LeadSoldierID = 0;
                    gen.LeadSoldierNum = 0;
                    sql += string.Format("update guildgeneral set ForPointID={3}, OrderID={4}, MagicUse={5}, LeadSoldierID={6}, LeadSoldierNum={7} where GuildID={0} and UserID={1} and GeneralName='{2}';",
                        gen.GuildID, gen.UserID, EscapeSqlString(gen.GeneralName), gen.ForPointID, gen.OrderID, gen.MagicUse, gen.LeadSoldierID, gen.LeadSoldierNum);
                }

                // Goods taken for the point go back to the guild's bag, and the bag row is
                // upserted with the new total; stakes with Num 0 are skipped.
                if (Guild != null)
                {
                    GuildGoods guildGoods;
                    foreach (GuildGoodsTakeForPointInfo stake in partin.GoodsTake.Values)
                    {
                        if (stake.Num > 0)
                        {
                            guildGoods = Guild.AddGuildGoods(stake.GoodsID, stake.Num);
                            sql += string.Format("insert into GuildGoodsBag(GuildID, GoodsID, Num) select {0}, {1}, {2} on duplicate key update Num={2};",
                                    guildGoods.GuildId, guildGoods.GoodsID, guildGoods.Num);
                            sql += string.Format("delete from guildgoodstake where GuildID={0} and PointID={1};",
                            partin.GuildID, partin.PointID);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// A guild that owns the point but has no record gets a MainDefence record created and
        /// stored on first request, so the owner always has one; other guilds without a record get
        /// null.
        /// </summary>
        public GuildPartInPointInfo GetGuildPartInPointInfo(StrongPointInfo point)
        {
            GuildPartInPointInfo partin = null;
            if (_guildPartInPointList.ContainsKey(point.PointID))
                partin = _guildPartInPointList[point.PointID];
            else if (point.OwnerGuildID == GuildID)
            {
                partin = new GuildPartInPointInfo();
                partin.GuildID = GuildID;
                partin.PointID = point.PointID;
                partin.PartInMode = EnumPointPartInRelation.MainDefence;
                partin.AssitTargetGuildID = 0;
                partin.SetTime = FengShenNetwork.Instance.GetTime(0);
                _guildPartInPointList.Add(partin.PointID, partin);
            }
            return partin;
        }
        public Dictionary<int, GuildPartInPointInfo> GetGuildPartInPointList()
        {
            return _guildPartInPointList;
        }
        /// <summary>
        /// Returns an empty string when the mode is allowed, otherwise the configured message for
        /// the first rule that fails.
        /// </summary>
        public string CanPartInPoint(StrongPointInfo point, EnumPointPartInRelation partInMode, Guild targetGuild)
        {
            if (partInMode == EnumPointPartInRelation.MainDefence)
            {
                // Only the owner may defend as main defender.
                if (point.OwnerGuildID != GuildID)
                    return StringConfig.Instance.GetString("2085");
            }
            else
            {
                // Every other mode is refused to the owner.
                if (point.OwnerGuildID == GuildID)
                    return StringConfig.Instance.GetString("2080");
                if (partInMode == EnumPointPartInRelation.MainAttack)
                {
                    // Attacking an owned point needs this guild to exist and its chairman not to
                    // be a friend of the owner's chairman; an unowned point passes these checks.
                    if (point.OwnerGuild != null)
                    {
                        if (Guild == null)
                            return StringConfig.Instance.GetString("2081");
                        if (Singleton<GuildTable>.Instance.IsFriend(Guild.Chairman, point.OwnerGuild.Chairman))
                            return StringConfig.Instance.GetString("2082");
                    }
                }
                else if (partInMode == EnumPointPartInRelation.AssitDefence || partInMode == EnumPointPartInRelation.AssitAttack)
                {
                    // Assisting needs a target guild whose chairman is a friend of this guild's
                    // chairman.
                    if (targetGuild == null)
                        return StringConfig.Instance.GetString("2083");
                    if (!Singleton<GuildTable>.Instance.IsFriend(Guild.Chairman, targetGuild.Chairman))
                        return StringConfig.Instance.GetString("2084");
                }
            }
            return "";
        }
        /// <summary>
        /// Records an assisting guild only if this guild has a record for the point and the
        /// assisting guild's own record names this guild as its target; no SQL is produced.
        /// </summary>
        public bool AddGuildAssitSetInfo(GuildAssitSetInfo assit)
        {
            GuildPartInPointInfo partIn = GetGuildPartInPointInfo(assit.Point);
            if (partIn != null)
            {
                GuildPointInfo assitGuildPointList = GuildPointManager.Instance.GetGuildPointInfo(assit.AssitGuildID);
                GuildPartInPointInfo partInTarget = assitGuildPointList.GetGuildPartInPointInfo(assit.Point);
                // The assisting guild's instance is fetched through the manager and used without a
                // null check.
                if (partInTarget == null || partInTarget.AssitTargetGuildID != assit.GuildID)
                    return false;
                partIn.AssitSet.Add(assit);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Removes the first assist entry from the given guild and emits a delete for it; the
        /// delete is emitted whenever this guild has a record for the point, whether or not an
        /// entry matched.
        /// </summary>
        public void RemoveGuildAssit(StrongPointInfo point, int assitGuildID, out string sql)
        {
            sql = "";
            GuildPartInPointInfo partIn = GetGuildPartInPointInfo(point);
            if (partIn != null)
            {
                List<GuildAssitSetInfo> assitList = partIn.AssitSet;
                for (int i = 0; i < assitList.Count; i++)
                {
                    GuildAssitSetInfo assit = assitList[i];
                    if (assit.AssitGuildID == assitGuildID)
                    {
                        assitList.RemoveAt(i);
                        break;
                    }
                }
                partIn.AssitSet = assitList;

                sql += string.Format("delete from guildassitset where GuildID={0} and PointID={1} and AssitGuildID={2};",
                        GuildID, point.PointID, assitGuildID);
            }
        }
        /// <summary>
        /// Replaces the whole assist set for the point with the given list, deleting all stored
        /// rows first and inserting one row per new entry with SetTime in yyyy-MM-dd HH:mm:ss form;
        /// returns false with empty SQL when there is no record.
        /// </summary>
        public bool SetGuildAssit(StrongPointInfo point, List<GuildAssitSetInfo> newAssitList, out string sql)
        {
            sql = "";
            GuildPartInPointInfo partIn = GetGuildPartInPointInfo(point);
            if (partIn != null)
            {
                partIn.AssitSet = newAssitList;
                sql += string.Format("delete from guildassitset where GuildID={0} and PointID={1};",
                    GuildID, point.PointID);
                foreach (GuildAssitSetInfo assit in partIn.AssitSet)
                {
                    sql += string.Format("insert into guildassitset(GuildID, PointID, AssitGuildID, Relation, SetTime) select {0}, {1}, {2}, {3}, '{4}';",
                        assit.GuildID, assit.PointID, assit.AssitGuildID, (int)assit.Relation, assit.SetTime.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Adds a goods-take entry keyed by GoodsID without touching the guild bag; Dictionary.Add
        /// throws if the same GoodsID is already recorded for the point.
        /// </summary>
        public bool AddGuildGoodsTakeInfo(GuildGoodsTakeForPointInfo goodstake)
        {
            GuildPartInPointInfo partIn = GetGuildPartInPointInfo(goodstake.Point);
            if (partIn != null)
            {
                partIn.GoodsTake.Add(goodstake.GoodsID, goodstake);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Replaces the goods taken for a point. Old quantities are first returned to the bag, then
        /// each new quantity is subtracted. Example: bag 6 after an earlier take of 4, new take 7:
        /// returning gives 10, subtracting gives 3, and both totals are written.
        /// </summary>
        public bool SetGuildGoodsTake(StrongPointInfo point, Dictionary<int, GuildGoodsTakeForPointInfo> newGoodsTake, out string sql)
        {
            sql = "";
            PlayerInfo guildChairman = PlayerManager.Instance.GetPlayer(Guild.Chairman);
            GuildPartInPointInfo partIn = GetGuildPartInPointInfo(point);
            if (partIn != null)
            {
                GuildGoodsTakeForPointInfo goodsTake;
                GuildGoods guildGoods;
                // Returning the old stakes first means the subtraction below works from the full
                // stock instead of the already-reduced one.
                foreach (GuildGoodsTakeForPointInfo stake in partIn.GoodsTake.Values)
                {
                    goodsTake = stake;
                    if (goodsTake.Num > 0)
                    {
                        guildGoods = Guild.AddGuildGoods(goodsTake.GoodsID, goodsTake.Num);
                        sql += string.Format("insert into GuildGoodsBag(GuildID, GoodsID, Num) select {0}, {1}, {2} on duplicate key update Num={2};",
                            guildGoods.GuildId, guildGoods.GoodsID, guildGoods.Num);
                    }
                }
                partIn.GoodsTake = newGoodsTake;
                sql += string.Format("delete from guildgoodstake where GuildID={0} and PointID={1};",
                    GuildID, point.PointID);
                foreach (GuildGoodsTakeForPointInfo stake in partIn.GoodsTake.Values)
                {
                    goodsTake = stake;
                    // The bag entry is fetched and reduced without checking that it exists or that
                    // enough stock remains.
                    guildGoods = Guild.GetGuildGoods(goodsTake.GoodsID);
                    guildGoods.Num -= goodsTake.Num;
                    sql += string.Format("update GuildGoodsBag set Num={0} where GuildID={1} and GoodsID={2};",
                        guildGoods.Num, guildGoods.GuildId, guildGoods.GoodsID);
                    sql += string.Format("insert into guildgoodstake(GuildID, PointID, GoodsID, Num) select {0}, {1}, {2}, {3};",
                        goodsTake.GuildID, goodsTake.PointID, goodsTake.GoodsID, goodsTake.Num);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Bonus records keyed by UserID.
        /// </summary>
        private Dictionary<int, GuildUserBounsInfo> _guildUserBounsList = new Dictionary<int, GuildUserBounsInfo>();
        public void AddGuildUserBouns(GuildUserBounsInfo bouns)
        {
            if (_guildUserBounsList.ContainsKey(bouns.UserID))
                _guildUserBounsList[bouns.UserID] = bouns;
            else
                _guildUserBounsList.Add(bouns.UserID, bouns);
        }
        /// <summary>
        /// Drops the member's bonus record from memory and deletes the member's rows from both
        /// bonus tables.
        /// </summary>
        public void RemoveGuildUserBouns(int userID, out string sql)
        {
            sql = "";
            _guildUserBounsList.Remove(userID);
            sql += string.Format("delete from guildofferbouns where GuildID={0} and UserID={1};", GuildID, userID);
            sql += string.Format("delete from guilduserbouns where GuildID={0} and UserID={1};", GuildID, userID);
        }
        /// <summary>
        /// For a member of this guild without a record, a zeroed record is created and stored;
        /// non-members, or any user when the guild cannot be resolved, get null.
        /// </summary>
        public GuildUserBounsInfo GetGuildUserBouns(int userID)
        {
            GuildUserBounsInfo bouns = null;
            if (_guildUserBounsList.ContainsKey(userID))
                bouns = _guildUserBounsList[userID];
            else if (Guild != null)
            {
                Member mem = Singleton<GuildTable>.Instance.GetMember(userID);
                // Membership is checked by comparing the member's GuildId with this guild's ID.
                if (mem != null && mem.GuildId == GuildID)
                {
                    bouns = new GuildUserBounsInfo();
                    bouns.GuildID = GuildID;
                    bouns.UserID = userID;
                    bouns.Bouns = 0;
                    bouns.LastSoldierBouns = 0;
                    bouns.SoldierBouns = 0;
                    bouns.GeneralBouns = new Dictionary<int, int>();
                    AddGuildUserBouns(bouns);
                }
            }
            return bouns;
        }

        /// <summary>
        /// Fight history keyed by PointID, one entry per point; adding another for the same point
        /// replaces it.
        /// </summary>
        private Dictionary<int, PointFightHistoryInfo> _guildPointFightHistoryList = new Dictionary<int, PointFightHistoryInfo>();
        public void AddPointFightHistoryInfo(PointFightHistoryInfo his)
        {
            if(_guildPointFightHistoryList.ContainsKey(his.PointID))
                _guildPointFightHistoryList[his.PointID] = his;
            else
                _guildPointFightHistoryList.Add(his.PointID, his);
        }
        public PointFightHistoryInfo GetPointFightHistoryInfo(int pointID)
        {
            if (_guildPointFightHistoryList.ContainsKey(pointID))
                return _guildPointFightHistoryList[pointID];
            return null;
        }

        /// <summary>
        /// Returns the UserID in charge of this guild's side of a point: the fill-in member if one
        /// is set, otherwise the chairman of the record's guild, otherwise 0. Unlike
        /// GetGuildPartInPointInfo, a missing record is not created and gives 0.
        /// </summary>
        public int GetGuildControlCenter(int pointID)
        {
            if (!_guildPartInPointList.ContainsKey(pointID))
                return 0;
            GuildPartInPointInfo partin = _guildPartInPointList[pointID];
            if (partin.FillinMan != null)
                return partin.FillinMan.UserID;
            else if (partin.Guild != null)
                return partin.Guild.Chairman;
            else
                return 0;
        }

        /// <summary>
        /// Returns the generals assigned to a point in sorted order. Because the sorted list groups
        /// equal ForPointID values together, the scan stops at the first non-matching entry after a
        /// match.
        /// </summary>
        public List<GuildGeneralInfo> GetGuildSeledGeneralList(int pointID)
        {
            List<GuildGeneralInfo> sorted = GetGuildGeneralSortList();
            List<GuildGeneralInfo> generalList = new List<GuildGeneralInfo>();
            if (sorted != null)
            {
                bool isExist = false;
                for(int i=0;i<sorted.Count;i++)
                {
                    GuildGeneralInfo gen = sorted[i];
                    if(gen.ForPointID == pointID)
                    {
                        generalList.Add(gen);
                        isExist = true;
                    }
                    else if(isExist)
                    {
                        break;
                    }
                }
            }
            return generalList;
        }
        public List<GuildGeneralInfo> GetGuildSeledGeneralList(StrongPointInfo point)
        {
            return GetGuildSeledGeneralList(point.PointID);
        }
        /// <summary>
        /// Goes through GetGuildPartInPointInfo, so an owner with no record gets one created;
        /// returns the live goods map, or null for a non-participant.
        /// </summary>
        public Dictionary<int, GuildGoodsTakeForPointInfo> GetGuildTakedGoodsList(StrongPointInfo point)
        {
            GuildPartInPointInfo partin = GetGuildPartInPointInfo(point);
            if (partin != null)
                return partin.GoodsTake;
            else
                return null;
        }

        /// <summary>
        /// Each member's general bonus map is replaced with a new empty one instead of being
        /// cleared in place.
        /// </summary>
        public void ClearGuildUserGeneralBouns()
        {
            foreach (GuildUserBounsInfo userBouns in _guildUserBounsList.Values)
            {
                userBouns.GeneralBouns = new Dictionary<int, int>();
            }
        }
        public void ClearGuildPointFightHistory()
        {
            _guildPointFightHistoryList.Clear();
        }
        /// <summary>
        /// Moves each member's current soldier bonus into LastSoldierBouns and zeroes the current
        /// value; e.g. 30 becomes Last 30, current 0.
        /// </summary>
        public void ResetGuildUserSoldierBouns()
        {
            foreach (GuildUserBounsInfo userBouns in _guildUserBounsList.Values)
            {
                userBouns.LastSoldierBouns = userBouns.SoldierBouns;
                userBouns.SoldierBouns = 0;
            }
        }

        /// <summary>
        /// Clears everything this guild holds for an expired point: votes, general assignments (for
        /// non-owners), soldiers added during fights, assist entries, taken goods, and the
        /// participation record. Soldier counts change in memory here and reach SQL through the
        /// single pool loop further down.
        /// </summary>
        public void RemovePointExpireInfo(StrongPointInfo point, out string sql)
        {
            sql = "";
            int pointID = point.PointID;
            _guildPointVoteList.Remove(pointID);
            sql += string.Format("delete from guildpointvoteinfo where GuildID={0} and PointID={1};",
                GuildID, pointID);

            Dictionary<int, GuildSoldierInfo> soldierList = GetGuildSoldierList();
            // The owner keeps its generals on the point; only other guilds release them.
            if (point.OwnerGuildID != GuildID)
            {
                bool changed = false;
                GuildSoldierInfo stakeSoldier;
                foreach (KeyValuePair<int, Dictionary<string, GuildGeneralInfo>> kv1 in _guildGeneralList)
                {
                    foreach (KeyValuePair<string, GuildGeneralInfo> kv2 in kv1.Value)
                    {
                        // Scans the raw map instead of the sorted cache, so generals missing from
                        // the cache are released too.
                        if (kv2.Value.ForPointID == pointID)
                        {
                            if (kv2.Value.LeadSoldierID > 0 && kv2.Value.LeadSoldierNum > 0)
                            {
                                if (soldierList.ContainsKey(kv2.Value.LeadSoldierID))
                                {
                                    stakeSoldier = soldierList[kv2.Value.LeadSoldierID];
                                    stakeSoldier.Num += kv2.Value.LeadSoldierNum;
                                }
                                else
                                {
                                    stakeSoldier = new GuildSoldierInfo();
                                    stakeSoldier.GuildID = kv2.Value.GuildID;
                                    stakeSoldier.SoldierID = kv2.Value.LeadSoldierID;
                                    stakeSoldier.Num = kv2.Value.LeadSoldierNum;
                                    soldierList.Add(stakeSoldier.SoldierID, stakeSoldier);
                                }
                            }
                            kv2.Value.ForPointID = 0;
                            kv2.Value.OrderID = 0;
                            kv2.Value.MagicUse = 0;
                            kv2.Value.LeadSoldierID = 0;
                            kv2.Value.LeadSoldierNum = 0;
                            changed = true;
                        }
                    }
                }
                // The flag is set only if some general was released, so an unchanged cache is not
                // rebuilt.
                if (changed)
                    SetGuildGeneralListChanged(true);

                // One bulk statement resets every stored general of this guild assigned to the
                // point.
                sql += string.Format("update guildgeneral set ForPointID=0, OrderID=0, MagicUse=0, LeadSoldierID=0, LeadSoldierNum=0 where GuildID={0} and ForPointID={1};",
                    GuildID, pointID);
            }

            // 把被挑战添加的士兵流还回去
            Dictionary<int, Dictionary<int, Dictionary<int, int>>> soldierPointAddList = PointFightManager.Instance.GetGuildSoldierAddRecInfo();
            // Sums this guild's recorded additions per soldier ID across all outer entries; e.g.
            // two entries adding 100 and 50 of soldier 3 give 150.
            Dictionary<int, int> soldierAddList = new Dictionary<int, int>();
            foreach (KeyValuePair<int, Dictionary<int, Dictionary<int, int>>> kv1 in soldierPointAddList)
            {
                Dictionary<int, int> guildSoldierAddMap = null;
                if (kv1.Value.ContainsKey(GuildID))
                    guildSoldierAddMap = kv1.Value[GuildID];
                if (guildSoldierAddMap != null)
                {
                    foreach (KeyValuePair<int,int> solAdd in guildSoldierAddMap)
                    {
                        if (soldierAddList.ContainsKey(solAdd.Key))
                            soldierAddList[solAdd.Key] += solAdd.Value;
                        else
                            soldierAddList.Add(solAdd.Key, solAdd.Value);
                    }
                }
            }
            GuildSoldierInfo soldier;
            int addNum;
            // Every soldier type in the pool is upserted, not only those with additions, which is
            // what also writes the counts returned by the general release above; additions for
            // soldier IDs absent from the pool are not applied.
            foreach(GuildSoldierInfo soldierTemp in soldierList.Values)
            {
                soldier = soldierTemp;
                addNum = 0;
                if (soldierAddList.ContainsKey(soldier.SoldierID))
                    addNum = soldierAddList[soldier.SoldierID];
                // The added troops go back into the in-memory pool, and the stored Num is written
                // from that total.
                soldier.Num += addNum;
                sql += string.Format("insert into guildsoldier(GuildID, SoldierID, Num) select {0}, {1}, {2} on duplicate key update Num={2};",
                    soldier.GuildID, soldier.SoldierID, soldier.Num);
            }
            
            GuildPartInPointInfo partin = null;
            if (_guildPartInPointList.ContainsKey(pointID))
            {
                partin = _guildPartInPointList[pointID];
                // Deletes are issued per assist entry before the in-memory set is emptied.
                foreach (GuildAssitSetInfo assit in partin.AssitSet)
                {
                    sql += string.Format("delete from guildassitset where GuildID={0} and PointID={1};",
                        assit.GuildID, assit.PointID);
                }
                for (int i = partin.AssitSet.Count - 1; i >= 0; i--)
                {
                    partin.AssitSet.RemoveAt(i);
                }
                // Unlike RemoveGuildPartInPointInfo, every stake is returned here, including those
                // with Num 0.
                if (Guild != null)
                {
                    GuildGoods guildGoods;
                    foreach (GuildGoodsTakeForPointInfo stake in partin.GoodsTake.Values)
                    {
                        guildGoods = Guild.AddGuildGoods(stake.GoodsID, stake.Num);
                        sql += string.Format("insert into GuildGoodsBag(GuildID, GoodsID, Num) select {0}, {1}, {2} on duplicate key update Num={2};",
                                guildGoods.GuildId, guildGoods.GoodsID, guildGoods.Num);
                        sql += string.Format("delete from guildgoodstake where GuildID={0} and PointID={1};",
                        stake.GuildID, stake.PointID);
                    }
                }
                // The record is dropped last, after its assist set and goods have been read.
                _guildPartInPointList.Remove(pointID);
                sql += string.Format("delete from guildpointpartin where GuildID={0} and PointID={1};",
                    GuildID, pointID);
            }
        }

        /// <summary>
        /// Doubles backslashes and then single quotes for use inside a single-quoted SQL literal;
        /// null is returned as null. Example: O'Neil\x becomes O''Neil\\x.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
