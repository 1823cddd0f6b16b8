/*
 * Keeps one in-memory GuildPointInfo record per guild, keyed by guild ID, covering the guild's
 * strong point votes, soldiers, participation, assist settings, offered generals, goods, bonuses
 * and fight history. Init fills these records from nine DataSet tables in a fixed order, and the
 * records are created on demand by GetGuildPointInfo. The query methods scan every record to build
 * the attacker and defender lists for a point. The removal methods change the records and queue
 * the SQL they return on the main database pool without waiting. The general-bonus table depends
 * on the user-bonus table having been loaded first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    public class GuildPointManager
    {
        /// <summary>
        /// Eagerly created single instance. Every caller reaches the same _guildPointList through
        /// Instance, so records created by any lookup are visible to all later queries.
        /// </summary>
        private static GuildPointManager _instance = new GuildPointManager();
        public static GuildPointManager Instance
        {
            get { return GuildPointManager._instance; }
        }
        
        /// <summary>
        /// Returns false only for a null DataSet, and returns true otherwise, even when assist rows
        /// are rejected. The set must hold tables 0 to 8 in the order read below, with the named
        /// columns. A missing table or column throws an exception rather than giving false. Each
        /// row is routed to its guild by GuildID through the get-or-create lookup, so a guild that
        /// appears only in a later table still gets a record.
        /// </summary>
        public bool Init(DataSet ds)
        {
            if (ds == null)
            {
                SvLogger.Error("GuildPointManager Init Fail : Cannot init map with empty dataset.");
                return false;
            }

            // Table 0 holds the vote rows: guild, point, voting user and time.
            DataTable dt = ds.Tables[0];

            //GuildPointVoteInfo实例化
            System.Console.Write("{0} [1]DEBUG  - LoadGuildPointVoteInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),0,dt.Rows.Count);
            // Progress is redrawn in place on the console. For 3 rows it shows 0/3, 1/3 and 2/3
            // inside the loop, because i is zero-based. The write after the loop then shows 3/3.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Moving the cursor back to column 0 makes each write overwrite the previous
                // counter instead of appending to it.
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildPointVoteInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                GuildPointVoteInfo info = new GuildPointVoteInfo();

                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.PointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                info.UserID = HTBaseFunc.NullToInt(dt.Rows[i]["UserID"]);
                info.VoteTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["VoteTime"]);

                // Creates the guild's record if this is the first row seen for that GuildID.
                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                gpInfo.AddGuildPointVoteInfo(info);
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildPointVoteInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            // Blanks the progress line with spaces and returns to column 0, so the next section's
            // counter starts on a clean line.
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //GuildSoldierInfo实例化
            dt = ds.Tables[1];
            // Table 1 holds soldier rows: soldier type and count per guild.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildSoldier...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildSoldier...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                GuildSoldierInfo info = new GuildSoldierInfo();

                // Each row is added to its guild as it is read. How duplicate SoldierIDs are
                // handled is left to AddGuildSoldierInfo.
                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.SoldierID = HTBaseFunc.NullToInt(dt.Rows[i]["SoldierID"]);
                info.Num = HTBaseFunc.NullToInt(dt.Rows[i]["Num"]);

                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                gpInfo.AddGuildSoldierInfo(info);
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildSoldier...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //GuildPointPartIn实例化
            dt = ds.Tables[2];
            // Table 2 holds participation rows: which point a guild joins, in what mode, which
            // guild it assists, and who filled it in.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildPointPartIn...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildPointPartIn...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                GuildPartInPointInfo info = new GuildPartInPointInfo();

                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.PointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                // The integer column is cast straight to the enum. C# accepts values that match no
                // named member without error, so such rows load with a mode that none of the mode
                // checks below will match.
                info.PartInMode = (EnumPointPartInRelation)HTBaseFunc.NullToInt(dt.Rows[i]["PartInMode"]);
                info.AssitTargetGuildID = HTBaseFunc.NullToInt(dt.Rows[i]["AssitTargetGuildID"]);
                info.SetTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["SetTime"]);
                info.FillinManID = HTBaseFunc.NullToInt(dt.Rows[i]["FillinManID"]);

                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                gpInfo.AddGuildPartInPointInfo(info);
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildPointPartIn...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //GuildAssitSetInfo实例化
            dt = ds.Tables[3];
            // Table 3 holds assist settings: which guild assists this guild on a point, and under
            // which relation.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildAssitSet...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildAssitSet...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                GuildAssitSetInfo info = new GuildAssitSetInfo();

                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.PointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                info.AssitGuildID = HTBaseFunc.NullToInt(dt.Rows[i]["AssitGuildID"]);
                info.Relation = (EnumPointPartInRelation)HTBaseFunc.NullToInt(dt.Rows[i]["Relation"]);
                info.SetTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["SetTime"]);

                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                // A rejected assist row is only logged. Loading continues with the next row, and
                // Init still returns true.
                if (!gpInfo.AddGuildAssitSetInfo(info))
                {
                    SvLogger.Error("GuildPointManager Init Fail : GuildAssitSet define error, GuildID = {0}, PointID = {1}, Relation = {2}, AssitGuildID = {3}, SetTime = {4}.",
                                    info.GuildID, info.PointID, info.Relation, info.AssitGuildID, info.SetTime.ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildAssitSet...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //GuildGeneralInfo实例化
            dt = ds.Tables[4];
            // Table 4 holds offered generals: owner, target point, order, soldiers led and offer
            // time.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                GuildGeneralInfo info = new GuildGeneralInfo();

                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.UserID = HTBaseFunc.NullToInt(dt.Rows[i]["UserID"]);
                info.GeneralName = HTBaseFunc.NullToStr(dt.Rows[i]["GeneralName"]);
                info.ForPointID = HTBaseFunc.NullToInt(dt.Rows[i]["ForPointID"]);
                info.OrderID = HTBaseFunc.NullToInt(dt.Rows[i]["OrderID"]);
                info.MagicUse = HTBaseFunc.NullToInt(dt.Rows[i]["MagicUse"]);
                info.LeadSoldierID = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierID"]);
                info.LeadSoldierNum = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierNum"]);
                info.OfferTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["OfferTime"]);

                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                gpInfo.AddGuildGeneralInfo(info);
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //GuildGoodsTakeForPointInfo实例化
            dt = ds.Tables[5];
            // Table 5 holds goods taken by a guild for a point, with amounts.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildGoodsTake...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildGoodsTake...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                GuildGoodsTakeForPointInfo info = new GuildGoodsTakeForPointInfo();

                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.PointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                info.GoodsID = HTBaseFunc.NullToInt(dt.Rows[i]["GoodsID"]);
                info.Num = HTBaseFunc.NullToInt(dt.Rows[i]["Num"]);

                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                gpInfo.AddGuildGoodsTakeInfo(info);
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildGoodsTake...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //GuildUserBounsInfo实例化
            dt = ds.Tables[6];
            // Table 6 holds per-user bonus totals. These records must exist before table 7 is
            // read, because general bonuses are attached to them.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildUserBouns...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildUserBouns...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                GuildUserBounsInfo info = new GuildUserBounsInfo();

                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.UserID = HTBaseFunc.NullToInt(dt.Rows[i]["UserID"]);
                info.Bouns = HTBaseFunc.NullToInt(dt.Rows[i]["Bouns"]);
                info.LastSoldierBouns = HTBaseFunc.NullToInt(dt.Rows[i]["LastSoldierBouns"]);
                info.SoldierBouns = HTBaseFunc.NullToInt(dt.Rows[i]["SoldierBouns"]);
                info.LastGoodsBouns = HTBaseFunc.NullToInt(dt.Rows[i]["LastGoodsBouns"]);
                info.GoodsBouns = HTBaseFunc.NullToInt(dt.Rows[i]["GoodsBouns"]);

                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                gpInfo.AddGuildUserBouns(info);
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildUserBouns...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //GuildUserGeneralBouns实例化
            dt = ds.Tables[7];
            // Table 7 holds per-point general bonuses. It is not stored as its own type; each row
            // becomes an entry in the user's GeneralBouns dictionary.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildUserGeneralBouns...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildUserGeneralBouns...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                int guildid = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                int userid = HTBaseFunc.NullToInt(dt.Rows[i]["UserID"]);
                int bounsnum = HTBaseFunc.NullToInt(dt.Rows[i]["BounsNum"]);
                int pointid = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);

                // Unlike the other sections, a row whose user has no bonus record from table 6 is
                // dropped silently. The guild record is still created by the lookup.
                GuildPointInfo gpInfo = GetGuildPointInfo(guildid);
                GuildUserBounsInfo gubInfo = gpInfo.GetGuildUserBouns(userid);
                if (gubInfo != null)
                {
                    // When the same user and point appear twice, the later row wins. For example,
                    // rows (point 3, 10) then (point 3, 25) leave GeneralBouns[3] = 25.
                    if (gubInfo.GeneralBouns.ContainsKey(pointid))
                        gubInfo.GeneralBouns[pointid] = bounsnum;
                    else
                        gubInfo.GeneralBouns.Add(pointid, bounsnum);
                }
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildUserGeneralBouns...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;
            //PointFightHistoryInfo实例化
            dt = ds.Tables[8];
            // Table 8 holds past fight results per guild and point.
            System.Console.Write("{0} [1]DEBUG  - LoadGuildPointFightHistory...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadGuildPointFightHistory...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                PointFightHistoryInfo info = new PointFightHistoryInfo();

                info.GuildID = HTBaseFunc.NullToInt(dt.Rows[i]["GuildID"]);
                info.PointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                info.PartInMode = (EnumPointPartInRelation)HTBaseFunc.NullToInt(dt.Rows[i]["PartInMode"]);
                info.PointFightTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["PointFightTime"]);
                // Any non-zero value counts as a win, so 1 and 2 both give true and only 0 gives
                // false.
                info.IsWinner = (HTBaseFunc.NullToInt(dt.Rows[i]["IsWinner"]) == 0 ? false : true);

                GuildPointInfo gpInfo = GetGuildPointInfo(info.GuildID);
                gpInfo.AddPointFightHistoryInfo(info);
            }
            System.Console.CursorLeft = 0;
            System.Console.Write("{0} [1]DEBUG  - LoadGuildPointFightHistory...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
            System.Console.CursorLeft = 0;
            System.Console.Write("                                                                               ");
            System.Console.CursorLeft = 0;

            return true;
        }

        /// <summary>
        /// Guild ID to record map shared by every method below. Entries are added by
        /// GetGuildPointInfo(int) and never removed in this class.
        /// </summary>
        private Dictionary<int, GuildPointInfo> _guildPointList = new Dictionary<int, GuildPointInfo>();
        
        /// <summary>
        /// Get-or-create lookup. It never returns null: an unknown ID gets a new empty record
        /// stored under that ID. Any caller that looks up an ID therefore grows the map, including
        /// the query methods below.
        /// </summary>
        public GuildPointInfo GetGuildPointInfo(int guildID)
        {
            GuildPointInfo info = null;
            if (_guildPointList.ContainsKey(guildID))
            {
                info = _guildPointList[guildID];
            }
            else
            {
                info = new GuildPointInfo();
                info.GuildID = guildID;
                _guildPointList.Add(guildID, info);
            }
            return info;
        }
        /// <summary>
        /// Returns null only when the guild table has no guild of that name. Otherwise it returns
        /// the existing record or creates a new one for the guild's Id.
        /// </summary>
        public GuildPointInfo GetGuildPointInfo(string guildName)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(guildName);
            if (g != null)
            {
                return GetGuildPointInfo(g.Id);
            }
            return null;
        }

        /// <summary>
        /// Returns participation records rather than guild records. Each guild whose Guild is
        /// non-null and that has an entry for this point contributes it, unless its mode is
        /// MainDefence. Records whose Guild is null are skipped in every scan here.
        /// </summary>
        public List<GuildPartInPointInfo> GetPartInPointListWithoutMainDef(StrongPointInfo point)
        {
            List<GuildPartInPointInfo> StPointList = new List<GuildPartInPointInfo>();
            foreach(GuildPointInfo info in _guildPointList.Values)
            {
                if (info.Guild != null)
                {
                    GuildPartInPointInfo gPoint = info.GetGuildPartInPointInfo(point);
                    if (gPoint != null && gPoint.PartInMode != EnumPointPartInRelation.MainDefence)
                        StPointList.Add(gPoint);
                }
            }
            return StPointList;
        }
        /// <summary>
        /// Collects the guilds registered as main attackers of the point, in the map's enumeration
        /// order.
        /// </summary>
        public List<GuildPointInfo> GetPartInPointMainAttackList(StrongPointInfo point)
        {
            List<GuildPointInfo> guildList = new List<GuildPointInfo>();
            foreach (GuildPointInfo info in _guildPointList.Values)
            {
                if (info.Guild != null)
                {
                    GuildPartInPointInfo gPoint = info.GetGuildPartInPointInfo(point);
                    if (gPoint != null && gPoint.PartInMode == EnumPointPartInRelation.MainAttack)
                        guildList.Add(info);
                }
            }
            return guildList;
        }

        /// <summary>
        /// Collects the guilds whose entry for this point names guildID as its assist target, in
        /// either the assist-attack or the assist-defence mode. Other modes aimed at the same guild
        /// are not included.
        /// </summary>
        public List<GuildPointInfo> GetPartInPointAssitList(int guildID, StrongPointInfo point)
        {
            List<GuildPointInfo> guildList = new List<GuildPointInfo>();
            foreach (GuildPointInfo info in _guildPointList.Values)
            {
                if (info.Guild != null)
                {
                    GuildPartInPointInfo gPoint = info.GetGuildPartInPointInfo(point);
                    if (gPoint != null && gPoint.AssitTargetGuildID == guildID && (gPoint.PartInMode == EnumPointPartInRelation.AssitAttack || gPoint.PartInMode == EnumPointPartInRelation.AssitDefence))
                        guildList.Add(info);
                }
            }
            return guildList;
        }

        /// <summary>
        /// Builds one group per main attacker, with the attacker first and then the guilds in its
        /// AssitSet. For example, guild 5 attacking with assists 7 and 9 gives [5, 7, 9]. One group
        /// is returned per main attacker.
        /// </summary>
        public List<List<GuildPointInfo>> GetPointFightAttackList(StrongPointInfo point)
        {
            List<List<GuildPointInfo>> returnList = new List<List<GuildPointInfo>>();
            // Iterates over a copy of the values. GetGuildPointInfo inside the loop can add
            // records for assist IDs not yet in the map, and adding to a Dictionary while
            // enumerating it throws InvalidOperationException.
            foreach (GuildPointInfo info in new List<GuildPointInfo>(_guildPointList.Values))
            {
                if (info.Guild != null)
                {
                    GuildPartInPointInfo gPoint = info.GetGuildPartInPointInfo(point);
                    if (gPoint != null && gPoint.PartInMode == EnumPointPartInRelation.MainAttack)
                    {
                        List<GuildPointInfo> guildList = new List<GuildPointInfo>();
                        guildList.Add(info);
                        foreach (GuildAssitSetInfo setInfo in gPoint.AssitSet)
                        {
                            // The lookup never returns null. The Guild check is what drops assist
                            // IDs with no matching guild.
                            GuildPointInfo assitInfo = GetGuildPointInfo(setInfo.AssitGuildID);
                            if (assitInfo != null && assitInfo.Guild != null)
                                guildList.Add(assitInfo);
                        }
                        returnList.Add(guildList);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// The defender side is decided by point.OwnerGuildID alone. The owner's record is fetched
        /// or created, and used only if its entry for this point is MainDefence. The owner is then
        /// listed first, followed by its assists. Any other mode returns an empty list.
        /// </summary>
        public List<GuildPointInfo> GetPointFightDefenceList(StrongPointInfo point)
        {
            List<GuildPointInfo> returnList = new List<GuildPointInfo>();

            // Because this lookup creates a record, querying a point whose owner has no record
            // adds one.
            GuildPointInfo info = GetGuildPointInfo(point.OwnerGuildID);
            if (info != null && info.Guild != null)
            {
                GuildPartInPointInfo gPoint = info.GetGuildPartInPointInfo(point);
                if (gPoint != null && gPoint.PartInMode == EnumPointPartInRelation.MainDefence)
                {
                    returnList.Add(info);
                    foreach (GuildAssitSetInfo setInfo in gPoint.AssitSet)
                    {
                        GuildPointInfo assitInfo = GetGuildPointInfo(setInfo.AssitGuildID);
                        if (assitInfo != null && assitInfo.Guild != null)
                            returnList.Add(assitInfo);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Rebuilds the full defender list and every attacker group, then returns true at the first
        /// record with this GuildID. Defenders are checked before attackers. Building the lists can
        /// create records as a side effect.
        /// </summary>
        public bool IsGuildJoinPointFight(int guildID, StrongPointInfo point)
        {
            GuildPointInfo info = null;
            foreach (GuildPointInfo tmp in GetPointFightDefenceList(point))
            {
                info = tmp;
                if (info.GuildID == guildID)
                    return true;
            }
            foreach (List<GuildPointInfo> list in GetPointFightAttackList(point))
            {
                foreach (GuildPointInfo tmp in list)
                {
                    info = tmp;
                    if (info.GuildID == guildID)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the guild has at least one participation entry for any point, whatever its
        /// mode. A null guild gives false.
        /// </summary>
        public bool IsGuildPartInPointFight(Game.Guild g)
        {
            if (g != null)
            {
                GuildPointInfo info = Instance.GetGuildPointInfo(g.Id);
                if (info != null)
                {
                    if (info.GetGuildPartInPointList().Count > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the ID through the guild table. An unknown ID gives a null guild and so false.
        /// </summary>
        public bool IsGuildPartInPointFight(int guildID)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(guildID);
            return IsGuildPartInPointFight(g);
        }

        public bool IsGuildPartInPointFight(string guildName)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(guildName);
            return IsGuildPartInPointFight(g);
        }

        /// <summary>
        /// True if any of the guild's participation entries is MainDefence, on any point.
        /// </summary>
        public bool IsGuildDefencePoint(Game.Guild g)
        {
            if (g != null)
            {
                GuildPointInfo info = Instance.GetGuildPointInfo(g.Id);
                if (info != null)
                {
                    Dictionary<int, GuildPartInPointInfo> list = info.GetGuildPartInPointList();
                    foreach (GuildPartInPointInfo gpInfo in list.Values)
                    {
                        if (gpInfo.PartInMode == EnumPointPartInRelation.MainDefence)
                            return true;
                    }
                }
            }
            return false;
        }

        public bool IsGuildDefencePoint(int guildID)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(guildID);
            return IsGuildDefencePoint(g);
        }

        public bool IsGuildDefencePoint(string guildName)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(guildName);
            return IsGuildDefencePoint(g);
        }

        /// <summary>
        /// A guild that is main defender of any point is refused with false, and nothing is
        /// removed. In every other case it returns true, including for a null guild or when nothing
        /// was removed. The SQL from each successful removal is concatenated into one batch. That
        /// batch is pushed once without waiting, and failures are reported only through the
        /// callback's log.
        /// </summary>
        public bool RemoveGuildAllPartInPoint(Game.Guild g)
        {
            if (IsGuildDefencePoint(g))
                return false;
            GuildPointInfo info = g != null ? GetGuildPointInfo(g.Id) : null;
            if (info != null)
            {
                string sql = "";
                DbAccessItem.OnFinishAsync onFinish = null;
                // The callback captures sql by reference. It runs after the batch is fully built,
                // so a logged failure shows the whole concatenated statement.
                onFinish = delegate(DbAccessItem dbi2)
                {
                    if (dbi2.Result.ErrCode != 0)
                    {
                        SvLogger.Error("SaveRemoveGuildAllPartInPoint Fail : GuildID = {0}, GuildName = {1}, Sql = {2}.",
                                        g.Id, g.Name, sql);
                    }
                };
                Dictionary<int, GuildPartInPointInfo> list = info.GetGuildPartInPointList();
                foreach (GuildPartInPointInfo gpInfo in list.Values)
                {
                    string strSql;
                    if (info.RemoveGuildPartInPointInfo(gpInfo.Point, out strSql))
                        sql += strSql;
                }
                // An empty batch means no entry was removed, and no database item is queued.
                if (sql != "")
                {
                    DbAccessItem dbi = new DbAccessItem(sql, onFinish);
                    DbAccessPool.MainDbAccess.Push(dbi);//not wait
                }
            }
            return true;
        }

        public bool RemoveGuildAllPartInPoint(int guildID)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(guildID);
            return RemoveGuildAllPartInPoint(g);
        }

        public bool RemoveGuildAllPartInPoint(string guildName)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(guildName);
            return RemoveGuildAllPartInPoint(g);
        }

        /// <summary>
        /// The guild comes from the emperor's League value. A user counts as offering a general
        /// when the dictionary returned for their UserID is non-null and has at least one entry.
        /// </summary>
        public bool IsUserOfferGeneral(EmperorInfo emperor)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(emperor.League);
            if (g != null)
            {
                GuildPointInfo info = GetGuildPointInfo(g.Id);
                if (info != null)
                {
                    Dictionary<string, GuildGeneralInfo> generalList = info.GetUserOfferGeneralInfo(emperor.UserID);
                    if (generalList != null && generalList.Count > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The dictionary keys are general names and are compared with ordinal, case-sensitive
        /// string equality.
        /// </summary>
        public bool IsUserOfferGeneral(EmperorInfo emperor, string generalName)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(emperor.League);
            if (g != null)
            {
                GuildPointInfo info = GetGuildPointInfo(g.Id);
                if (info != null)
                {
                    Dictionary<string, GuildGeneralInfo> generalList = info.GetUserOfferGeneralInfo(emperor.UserID);
                    if (generalList != null && generalList.Count > 0)
                    {
                        foreach (KeyValuePair<string, GuildGeneralInfo> pair in generalList)
                        {
                            if (pair.Key == generalName)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same match as the overload above, but the offered general must also have ForPointID
        /// greater than zero. A matching name with ForPointID 0 gives false.
        /// </summary>
        public bool IsUserOfferGeneralSeled(EmperorInfo emperor, string generalName)
        {
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(emperor.League);
            if (g != null)
            {
                GuildPointInfo info = GetGuildPointInfo(g.Id);
                if (info != null)
                {
                    Dictionary<string, GuildGeneralInfo> generalList = info.GetUserOfferGeneralInfo(emperor.UserID);
                    if (generalList != null && generalList.Count > 0)
                    {
                        foreach (KeyValuePair<string, GuildGeneralInfo> pair in generalList)
                        {
                            if (pair.Key == generalName && pair.Value.ForPointID > 0)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The answer depends only on the current point fight time settings, not on the emperor
        /// passed in.
        /// </summary>
        public bool CanRemoveUserOfferGeneral(EmperorInfo emperor)
        {
            PointFightTimeInfo info = PointFightManager.Instance.GetPointFightTime();
            return info.CanSetGeneralCfgForStrongPointFight();
        }

        /// <summary>
        /// Returns false only when the time window forbids changes. Otherwise it returns true, even
        /// for a null guild or when no SQL was produced. The guild is passed in rather than
        /// resolved from emperor.League, and "" is given as the general name. The SQL comes back
        /// through the out parameter and is queued without waiting.
        /// </summary>
        public bool RemoveUserOfferGeneral(EmperorInfo emperor, Game.Guild g)
        {
            if (!CanRemoveUserOfferGeneral(emperor))
                return false;
            if (g != null)
            {
                GuildPointInfo info = GetGuildPointInfo(g.Id);
                if (info != null)
                {
                    string sql = "";
                    DbAccessItem.OnFinishAsync onFinish = null;
                    // The closure reads sql when the database call finishes, after the out
                    // parameter has filled it in.
                    onFinish = delegate(DbAccessItem dbi2)
                    {
                        if (dbi2.Result.ErrCode != 0)
                        {
                            SvLogger.Error("SaveRemoveUserOfferGeneral Fail : UserID = {0}, EmperorName = {1}, GeneralName = , GuildID = {2}, GuildName = {3}, Sql = {4}.",
                                            emperor.UserID, emperor.EmperorName, g.Id, g.Name, sql);
                        }
                    };
                    info.RemoveGuildGeneralInfo(emperor.UserID, "", out sql);
                    if (sql != "")
                    {
                        DbAccessItem dbi = new DbAccessItem(sql, onFinish);
                        DbAccessPool.MainDbAccess.Push(dbi);//not wait
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same flow as the overload above, but the guild is resolved from the emperor's League and
        /// the removal targets the named general. An unknown guild still returns true.
        /// </summary>
        public bool RemoveUserOfferGeneral(EmperorInfo emperor, string generalName)
        {
            if (!CanRemoveUserOfferGeneral(emperor))
                return false;
            Game.Guild g = Game.Singleton<Game.GuildTable>.Instance.GetGuild(emperor.League);
            if (g != null)
            {
                GuildPointInfo info = GetGuildPointInfo(g.Id);
                if (info != null)
                {
                    string sql = "";
                    DbAccessItem.OnFinishAsync onFinish = null;
                    onFinish = delegate(DbAccessItem dbi2)
                    {
                        if (dbi2.Result.ErrCode != 0)
                        {
                            SvLogger.Error("SaveRemoveUserOfferGeneral Fail : UserID = {0}, EmperorName = {1}, GeneralName = {2}, GuildID = {3}, GuildName = {4}, Sql = {5}.",
                                            emperor.UserID, emperor.EmperorName, generalName, g.Id, g.Name, sql);
                        }
                    };
                    info.RemoveGuildGeneralInfo(emperor.UserID, generalName, out sql);
                    if (sql != "")
                    {
                        DbAccessItem dbi = new DbAccessItem(sql, onFinish);
                        DbAccessPool.MainDbAccess.Push(dbi);//not wait
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Giving away the chairman is allowed only while no strong point fight is in progress.
        /// </summary>
        public bool CanGiveChairman()
        {
            PointFightTimeInfo info = PointFightManager.Instance.GetPointFightTime();
            return !info.InStrongPointFighting();
        }

        /// <summary>
        /// Applies the per-guild clear to every record in the map, including records created only
        /// by lookups.
        /// </summary>
        public void ClearUserGeneralBouns()
        {
            foreach (GuildPointInfo info in _guildPointList.Values)
            {
                info.ClearGuildUserGeneralBouns();
            }
        }

        public void ClearPointFightHistory()
        {
            foreach (GuildPointInfo info in _guildPointList.Values)
            {
                info.ClearGuildPointFightHistory();
            }
        }

        /// <summary>
        /// Resets every user's soldier bonus in every guild record.
        /// </summary>
        public void ResetUserSoldierBouns()
        {
            foreach (GuildPointInfo info in _guildPointList.Values)
            {
                info.ResetGuildUserSoldierBouns();
            }
        }

        /// <summary>
        /// For one point, each guild record drops its expired data and returns SQL. One database
        /// item is queued per record, whether or not that guild had anything for the point.
        /// </summary>
        public void RemovePointExpireInfo(StrongPointInfo point)
        {
            DbAccessItem dbo;
            DbAccessItem.OnFinishAsync onFinish;
            foreach (GuildPointInfo info in _guildPointList.Values)
            {
                // sql is declared inside the loop, so each callback logs the statement for its own
                // guild.
                string sql = "";
                onFinish = null;
                onFinish = delegate(DbAccessItem dbi2)
                {
                    if (dbi2.Result.ErrCode != 0)
                    {
                        SvLogger.Error("SaveRemovePointExpireInfo Fail : PointID = {0}, GuildID = {1}, ErrCode = {2}, ErrMsg = {3}, Sql = {4}.",
                                        point.PointID, info.GuildID, dbi2.Result.ErrCode, dbi2.Result.ErrMsg, sql);
                    }
                };
                info.RemovePointExpireInfo(point, out sql);
                dbo = new DbAccessItem(sql, onFinish);
                DbAccessPool.MainDbAccess.Push(dbo);
                // Written right after queuing, so "Succ" means the item was queued. The actual
                // outcome is logged later by the callback, and only on failure.
                SvLogger.Debug("RemovePointExpireInfo Succ : PointID = {0},GuildID = {1}", point.PointID, info.GuildID);
            }
        }
    }
}
