/*
 * Keeps each user's battle reports in memory, keyed by user ID, and answers client requests to
 * page, read, delete and clear them. Every database change goes through queued DbAccessItem jobs,
 * and their finish callbacks update memory afterwards: a new report enters the cache only once its
 * insert returns an ID. A report is also queued for the attacker's guild when he has one. Listing
 * by category prunes old and over-cap reports from memory. After an added report, a
 * memory-pressure check may drop the cached lists of users who are no longer online and lower the
 * cap. A read report's body is fetched on demand and later dropped by a timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using ReportProtocolServer;
using FengShenServer;
using System.Diagnostics;
using ServerUtility;

namespace FengShenServer.Game
{
    /// <summary>
    /// The On* handlers take a session ID, resolve the player through PlayerManager, and return
    /// without replying when no player is found.
    /// </summary>
    public class ReportTable : Singleton<ReportTable>, ReportProtocolServer.ReportRequest.IReceiveRequest
    {
        /// <summary>
        /// A missing key means the user's reports are not loaded, while an empty list means they
        /// are loaded and there are none; LoadUserReports(PlayerInfo) relies on this difference.
        /// Lists are not kept in order on insert and are sorted newest first only when read.
        /// </summary>
        public Dictionary<int, List<Report>> reports = new Dictionary<int, List<Report>>();
        /// <summary>
        /// Cap applied when a user's list is loaded: rows past the first 1000, in the order
        /// received, are deleted from the database.
        /// </summary>
        private int LOADREPORTMAX = 1000;
        /// <summary>
        /// Per-category cap used by GetRportList. It starts at NormalReportMax and is reset or
        /// lowered by the memory check in SaveAddReportFinish, and it keeps its value between
        /// checks.
        /// </summary>
        private int REPORTMAX = ConfigInfo.Instance.NormalReportMax;

        /// <summary>
        /// Cap on a guild's in-memory report list, enforced in AddReport just before a new guild
        /// report is queued.
        /// </summary>
        private int GUILDREPORTMAX = 200;
        /// <summary>
        /// Page size used by both paging handlers.
        /// </summary>
        private const int SIZE = 10;
        /// <summary>
        /// Age in days at or beyond which personal reports are pruned from memory and guild reports
        /// are deleted.
        /// </summary>
        private const int DURATIONDAYS = 3;
        /// <summary>
        /// Starting far in the past lets the first SaveAddReportFinish run the memory check at
        /// once.
        /// </summary>
        private DateTime LastDuceReportTime = Convert.ToDateTime("1900-01-01"); //上次做Report清理的时间

        public void Init()
        {
        }

        /// <summary>
        /// Sorts the user's cached list newest first in place, then copies out the reports whose
        /// ReadTime is earlier than CreateTime. A new report gets ReadTime MinValue and stays
        /// unread until ViewReportEnd stamps it. Returns an empty list for an unloaded user or
        /// after a logged exception.
        /// </summary>
        private List<Report> GetUnreadReportList(int userid)
        {
            List<Report> l = new List<Report>();
            try
            {
                if (reports.ContainsKey(userid))
                {
                    // The sort reorders the shared cached list itself, so later index-based paging
                    // sees newest-first order.
                    reports[userid].Sort(delegate(Report r1, Report r2)
                    {
                        return r2.CreateTime.CompareTo(r1.CreateTime);
                    });
                    
                    foreach (Report r in reports[userid])
                    {
                        if (r.ReadTime < r.CreateTime)
                        {
                            l.Add(r);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SvLogger.Fatal(e, e.Message);
            }
            return l;
        }


        /// <summary>
        /// Returns up to REPORTMAX of the newest reports in the category. As a side effect it
        /// removes from memory, but not from the database, every report at least DURATIONDAYS old
        /// and every report beyond REPORTMAX in any category. Example: with REPORTMAX 50 and 60
        /// fresh reports of the category, the 50 newest are returned and the 10 oldest are removed.
        /// </summary>
        private List<Report> GetRportList(int userid, string category)
        {
            List<Report> l = new List<Report>();
            try
            {
                if (reports.ContainsKey(userid))
                {
                    reports[userid].Sort(delegate(Report r1, Report r2)
                    {
                        return r2.CreateTime.CompareTo(r1.CreateTime);
                    });
                    List<int> removeIds = new List<int>();
                    Dictionary<string, int> CategoryCounts = new Dictionary<string, int>();
                    foreach (Report r in reports[userid])
                    {
                        // Age is measured from the current time, so a report exactly three days
                        // old is already removed.
                        if ((DateTime.Now - r.CreateTime).TotalDays >= DURATIONDAYS)
                        {
                            removeIds.Add(r.ReportId);
                        }
                        else if (r.Category == category)
                        {
                            // Because the list is sorted newest first, every report of this
                            // category reached after the cap is older than all those kept.
                            if (l.Count >= REPORTMAX)
                            {
                                removeIds.Add(r.ReportId);
                                continue;
                            }
                            l.Add(r);
                        }
                        else
                        {
                            // Other categories get their own running count; the same cap drops
                            // their oldest entries even though they are not returned.
                            int curCount = 0;
                            if (CategoryCounts.ContainsKey(r.Category)) curCount = CategoryCounts[r.Category];
                            if (curCount >= REPORTMAX) removeIds.Add(r.ReportId);
                            else CategoryCounts[r.Category] = curCount + 1;
                        }
                    }
                    // IDs are removed after the loop because changing the list while foreach walks
                    // it would throw.
                    foreach (int id in removeIds)
                    {
                        RemoveReports(userid, id);
                    }
                }
            }
            catch (Exception e)
            {
                SvLogger.Fatal(e, e.Message);
            }
            return l;
        }

        /// <summary>
        /// Removes the first cached report with this ID from the user's list, and does nothing when
        /// the user is not cached or the ID is absent. The database is untouched, so callers queue
        /// their own deletion when needed.
        /// </summary>
        private void RemoveReports(int userid, int id)
        {
            try
            {
                if (reports.ContainsKey(userid))
                {
                    int start = -1;
                    for (int i = 0; i < reports[userid].Count; i++)
                    {
                        if (reports[userid][i].ReportId == id)
                        {
                            start = i;
                            break;
                        }
                    }
                    if (start < 0)
                    {
                        return;
                    }
                    reports[userid].RemoveAt(start);
                }
            }
            catch (Exception e)
            {
                SvLogger.Fatal(e, e.Message);
            }
        }

        /// <summary>
        /// 断线清除数据
        /// </summary>
        /// <param name="userid">USERID</param>
        public void DisposeUserReports(int userid)
        {
            
            // After the key is gone, LoadUserReports(PlayerInfo) finds no entry and queues a fresh
            // read from the database.
            if (reports.ContainsKey(userid))
            {
                reports[userid].Clear();
                reports.Remove(userid);
            }
            
        }

        /// <summary>
        /// 登陆时加载玩家数据
        /// </summary>
        /// <param name="userid">USERID</param>
        public void LoadUserReports(int userid, List<Report> list)
        {
            // Keeps the first LOADREPORTMAX entries in input order and deletes the rest from the
            // database through direct DbAccess calls. Example: 1005 rows keep 1000 and delete 5
            // IDs. A null list marks the user as loaded with no reports. Any existing cache entry
            // is replaced.
            if (list != null)
            {
                List<Report> nlist = new List<Report>();

                List<int> removeIds = new List<int>();
                foreach (Report rp in list)
                {
                    if (nlist.Count < LOADREPORTMAX)
                    {
                        nlist.Add(rp);
                    }
                    else
                    {
                        removeIds.Add(rp.ReportId);
                    }
                }

                foreach (int id in removeIds)
                {
                    FengShenServer.DbAccess.Instance.RemoveReport(id);
                }
                reports[userid] = nlist;
            }
            else
            {
                reports[userid] = new List<Report>();
            }
        }

        /// <summary>
        /// Same trimming as the overload above, but it fetches the list itself through a direct
        /// DbAccess.GetUserReports call.
        /// </summary>
        public void LoadUserReports(int userid)
        {
            List<Report> list = FengShenServer.DbAccess.Instance.GetUserReports(userid);
            if (list != null)
            {
                List<Report> nlist = new List<Report>();

                List<int> removeIds = new List<int>();
                foreach (Report rp in list)
                {
                    if (nlist.Count < LOADREPORTMAX)
                    {
                        nlist.Add(rp);
                    }
                    else
                    {
                        removeIds.Add(rp.ReportId);
                    }
                }

                foreach (int id in removeIds)
                {
                    FengShenServer.DbAccess.Instance.RemoveReport(id);
                }
                reports[userid] = nlist;
            }
            else
            {
                reports[userid] = new List<Report>();
            }
        }

        /// <summary>
        /// Asynchronous loading: a read job is queued only when the user has no cache entry.
        /// Otherwise ReportLoaded is set to 1 at once, because the cache already holds the list.
        /// </summary>
        public void LoadUserReports(PlayerInfo player)
        {
            if (!reports.ContainsKey(player.UserID))
            {
                DbAccessItem dbi = DbAccessItemGen.Instance.GenGetUserReportsItem(player.UserID, OnLoadUserReportsFinish, new object[] { player }, false);
                DbAccessPool.ReadDbAccess.Push(dbi);
            }
            else
                player.ReportLoaded = 1;
        }

        /// <summary>
        /// Success sets ReportLoaded to 1 before the rows are parsed. Each row of the first table
        /// is mapped to a Report and trimmed to LOADREPORTMAX, and the surplus is deleted through
        /// queued jobs rather than direct calls. Failure sets ReportLoaded to -1 and creates no
        /// cache entry.
        /// </summary>
        private void OnLoadUserReportsFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode == 0)
            {
                player.ReportLoaded = 1;

                SvLogger.Debug("Report Loaded : UserID = {0}, LoginName = {1}.",
                    player.UserID, player.LoginName);

                DataSet outDs = dbAccessItem.OutDs;
                // Returning here leaves ReportLoaded at 1 without a cache entry, so a later
                // LoadUserReports(PlayerInfo) queues the read again.
                if (outDs == null || outDs.Tables.Count <= 0) return;
                List<Report> list = new List<Report>();
                foreach (DataRow dr in outDs.Tables[0].Rows)
                {
                    list.Add(DataMapping.RowMapping<Report>(dr));
                }
                
                if (list != null)
                {
                    List<Report> nlist = new List<Report>();

                    List<int> removeIds = new List<int>();
                    foreach (Report rp in list)
                    {
                        if (nlist.Count < LOADREPORTMAX)
                        {
                            nlist.Add(rp);
                        }
                        else
                        {
                            removeIds.Add(rp.ReportId);
                        }
                    }

                    foreach (int id in removeIds)
                    {
                        DbAccessItem dbItem = DbAccessItemGen.Instance.GenRemoveReportItem(id, null, null, true);
                        DbAccessPool.SecdDbAccess.Push(dbItem);
                    }
                    // Overwrites any entry added while the read was pending, including reports
                    // appended by SaveAddReportFinish in the meantime.
                    reports[player.UserID] = nlist;
                }
                
                SvLogger.Debug("Report Loaded Done : UserID = {0}, LoginName = {1}.",
                    player.UserID, player.LoginName);
            }
            else
            {
                player.ReportLoaded = -1;

                SvLogger.Error("GetUserReports Fail : UserID = {0}, LoginName = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    player.UserID, player.LoginName, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Looks up both sides' guilds and emperors and compresses the content when configured. If
        /// the attacker has a guild and is not attacking himself, it prunes that guild's list and
        /// queues a guild copy. In every case it then queues the personal report through the byte[]
        /// overload.
        /// </summary>
        public void AddReport(int userid, string category, string title, string start, string startPos,
            string occur, string occurPos, string content, int opponentUserId)
        {
            Guild userGuild = GuildTable.Instance.GetUserGuild(userid);
            Guild opponentGuild = GuildTable.Instance.GetUserGuild(opponentUserId);
            EmperorInfo startUser = EmperorManager.Instance.GetEmperor(userid);
            EmperorInfo occurUser = EmperorManager.Instance.GetEmperor(opponentUserId);
            
            byte[] blobContent = null;
            // On compression failure blobContent becomes null, so the plain text is stored
            // instead. When the blob exists, the text is passed as an empty string, so only one
            // form reaches the database.
            if (ConfigInfo.Instance.ReportCompress && content != "")
            {
                if (!ServerUtility.HTBaseFunc.CompressStr(content, ref blobContent)) blobContent = null;
            }
            if (userGuild != null && userid != opponentUserId)
            //玩家有帮派，且不是自己攻打自己时存入帮派信息
            {
                //邦会信息超过三天后直接删除
                List<GuildReport> removeReports = userGuild.Reports.FindAll(delegate(GuildReport gr)
                {
                    return (DateTime.Now - gr.CreateTime).TotalDays >= DURATIONDAYS;
                });
                userGuild.Reports.RemoveAll(delegate(GuildReport gr)
                {
                    return (DateTime.Now - gr.CreateTime).TotalDays >= DURATIONDAYS;
                });
                foreach (GuildReport gr in removeReports)
                {
                    DbAccessItem dbItem = DbAccessItemGen.Instance.GenRemoveGuildReportItem(gr.ReportId,
                        SaveRemoveGuildReportFinish, new object[] { userid, gr.ReportId }, true);
                    DbAccessPool.SecdDbAccess.Push(dbItem);
                }

                //已存满200时删除最后的数据
                if (userGuild.Reports.Count >= GUILDREPORTMAX)
                {
                    // Example: with 205 entries, GetRange(199, 6) takes indexes 199 to 204 and
                    // leaves 199, and the pending insert brings the list back to 200. The tail
                    // holds the older entries because new ones are inserted at index 0.
                    List<GuildReport> removeReportsMax = userGuild.Reports.GetRange(GUILDREPORTMAX - 1, userGuild.Reports.Count - GUILDREPORTMAX + 1);
                    userGuild.Reports.RemoveRange(GUILDREPORTMAX - 1, removeReportsMax.Count);
                    foreach (GuildReport gr in removeReportsMax)
                    {
                        DbAccessItem dbItem = DbAccessItemGen.Instance.GenRemoveGuildReportItem(gr.ReportId,
                            SaveRemoveGuildReportFinish, new object[] { userid, gr.ReportId }, true);
                        DbAccessPool.SecdDbAccess.Push(dbItem);
                    }
                }

                //添加新邦会信息
                string opponentGuildName = string.Empty;
                if (opponentGuild != null) opponentGuildName = opponentGuild.Name;
                // The insert arguments are repeated in FinishParams, in the same order, so
                // SaveAddGuildReportFinish can rebuild the in-memory GuildReport once the new ID
                // is known.
                DbAccessItem dbi = DbAccessItemGen.Instance.GenAddGuildReportItem(userGuild.Id,
                    category, title, start, startPos, occur, occurPos, blobContent == null ? content : "", blobContent,
                    startUser.EmperorName, occurUser.EmperorName, opponentGuildName,
                    SaveAddGuildReportFinish, //回调事件
                    new object[] { userGuild, category, title, start, startPos, occur, occurPos, blobContent == null ? content : "", blobContent,
                    startUser.EmperorName, occurUser.EmperorName, opponentGuildName },
                    false
                    );
                DbAccessPool.SecdDbAccess.Push(dbi);
            }
            // Passing blobContent keeps the other overload from compressing again, since it
            // compresses only when given null bytes.
            AddReport(userid, category, title, start, startPos, occur, occurPos, content, blobContent);
        }

        /// <summary>
        /// Only logs a failure; the report was already removed from memory before the job was
        /// queued, and nothing is restored.
        /// </summary>
        private void SaveRemoveGuildReportFinish(DbAccessItem dbAccessItem)
        {
            int userId = (int)dbAccessItem.FinishParams[0];
            int reportId = (int)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveRemoveGuildReport Fail : UserID = {0}, ReportID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    userId, reportId, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Unpacks the twelve parameters in the order AddReport packed them. On success the first
        /// cell of the first table is read as the new report's ID, and only a positive ID adds the
        /// report to the front of guild.Reports. An empty result set leaves memory unchanged.
        /// </summary>
        private void SaveAddGuildReportFinish(DbAccessItem dbAccessItem)
        {
            Guild guild = (Guild)dbAccessItem.FinishParams[0];
            string category = dbAccessItem.FinishParams[1].ToString();
            string title = dbAccessItem.FinishParams[2].ToString();
            string start = dbAccessItem.FinishParams[3].ToString();
            string startPos = dbAccessItem.FinishParams[4].ToString();
            string occur = dbAccessItem.FinishParams[5].ToString();
            string occurPos = dbAccessItem.FinishParams[6].ToString();
            string content = dbAccessItem.FinishParams[7].ToString();
            byte[] blobContent = (byte[])dbAccessItem.FinishParams[8];
            string startUser = dbAccessItem.FinishParams[9].ToString();
            string occurUser = dbAccessItem.FinishParams[10].ToString();
            string opponentGuild = dbAccessItem.FinishParams[11].ToString();

            if (dbAccessItem.Result.ErrCode == 0)
            {
                DataSet outDs = dbAccessItem.OutDs;
                if (outDs == null || outDs.Tables.Count <= 0) return;
                DataTable newTable = outDs.Tables[0];
                if (newTable == null || newTable.Rows.Count <= 0 || newTable.Columns.Count <= 0) return;
                
                int newId = ServerUtility.HTBaseFunc.NullToInt(newTable.Rows[0][0]);
                if (newId > 0)
                {
                    GuildReport report = new GuildReport();
                    report.ReportId = newId;
                    report.GuildId = guild.Id;
                    report.Category = category;
                    report.Title = title;
                    report.Start = start;
                    report.StartPos = startPos;
                    report.Occur = occur;
                    report.OccurPos = occurPos;
                    // The memory copy carries no body: the text or blob stays only in the
                    // database.
                    report.Content = "";
                    report.BlobContent = null;
                    // CreateTime is the callback's time rather than the time of the battle, and
                    // the age pruning in AddReport measures from it.
                    report.CreateTime = System.DateTime.Now;
                    report.StartUser = startUser;
                    report.OccurUser = occurUser;
                    report.OpponentGuild = opponentGuild;
                    guild.Reports.Insert(0, report);
                }
            }
            else
            {
                SvLogger.Error("SaveAddGuildReport Fail : GuildID = {0}, Title = {1}, Start = {2}, Occur = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    guild.Id, title, start, occur, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #region 添加玩家战报
        /// <summary>
        /// Compresses only when the caller supplied no bytes, then queues the insert with its
        /// arguments repeated for SaveAddReportFinish. Nothing enters memory until that callback
        /// returns the new ID.
        /// </summary>
        public void AddReport(int userid, string category, string title, string start, string startPos, string occur, string occurPos, string content, byte[] contentBytes)
        {
            if (contentBytes == null && ConfigInfo.Instance.ReportCompress && content != "")
            {
                if (!ServerUtility.HTBaseFunc.CompressStr(content, ref contentBytes)) contentBytes = null;
            }
            DbAccessItem dbi = DbAccessItemGen.Instance.GenAddReportItem(userid,
                category, title, start, startPos, occur, occurPos, contentBytes == null ? content : "", contentBytes,
                SaveAddReportFinish, //回调事件
                new object[] { userid, category, title, start, startPos, occur, occurPos, contentBytes == null ? content : "", contentBytes }, true);
            DbAccessPool.SecdDbAccess.Push(dbi);
        }

        public void AddReport(int userid, string category, string title, string start, string startPos, string occur, string occurPos, string content)
        {
            // Null bytes leave the compression decision to the overload above.
            AddReport(userid, category, title, start, startPos, occur, occurPos, content, null);
        }

        public void ClearReport()
        {

        }

        private void SaveAddReportFinish(DbAccessItem dbAccessItem)
        {
            // On success this builds the cached report and notifies an online owner. Then, unless
            // a return below skips it, it runs the memory-pressure cleanup at most once per
            // ClearDownReportSeconds.
            int userid = (int)dbAccessItem.FinishParams[0];
            string category = dbAccessItem.FinishParams[1].ToString();
            string title = dbAccessItem.FinishParams[2].ToString();
            string start = dbAccessItem.FinishParams[3].ToString();
            string startPos = dbAccessItem.FinishParams[4].ToString();
            string occur = dbAccessItem.FinishParams[5].ToString();
            string occurPos = dbAccessItem.FinishParams[6].ToString();
            string content = dbAccessItem.FinishParams[7].ToString();
            byte[] blobContent = (byte[])dbAccessItem.FinishParams[8];

            if (dbAccessItem.Result.ErrCode == 0)
            {
                DataSet outDs = dbAccessItem.OutDs;
                if (outDs == null || outDs.Tables.Count <= 0) return;
                DataTable newTable = outDs.Tables[0];
                if (newTable == null || newTable.Rows.Count <= 0 || newTable.Columns.Count <= 0) return;

                // A non-positive ID drops the report from memory, but the cleanup below still
                // runs.
                int newId = ServerUtility.HTBaseFunc.NullToInt(newTable.Rows[0][0]);
                if (newId > 0)
                {
                    Report tmpReport = new Report();
                    tmpReport.ReportId = newId;
                    tmpReport.UserId = userid;
                    tmpReport.Category = category;
                    tmpReport.Title = title;
                    tmpReport.Start = start;
                    tmpReport.StartPos = startPos;
                    tmpReport.Occur = occur;
                    tmpReport.OccurPos = occurPos;
                    tmpReport.Content = "";
                    // The body is left empty, and OnReadReport fetches it from the database on
                    // first read.
                    tmpReport.BlobContent = null;//与数据库同步
                    // MinValue is earlier than any CreateTime, so GetUnreadReportList treats the
                    // report as unread.
                    tmpReport.ReadTime = DateTime.MinValue;
                    tmpReport.CreateTime = System.DateTime.Now;

                    PlayerInfo player = PlayerManager.Instance.GetPlayer(userid);
                    // For an offline user with no cache entry nothing is stored, and the report is
                    // picked up by the next database load. An offline user who is still cached
                    // gets the report appended but no notification. Both returns skip the cleanup
                    // below.
                    if (!reports.ContainsKey(userid))
                    {
                        if (player == null) return;
                        reports[userid] = new List<Report>();
                    }
                    reports[userid].Add(tmpReport);
                    if (player == null) return;
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, ReportProtocolServer.ReportCallback.SendCallback.NewReports());
                }
            }
            else
            {
                SvLogger.Error("SaveAddReport Fail : UserID = {0}, Title = {1}, Start = {2}, Occur = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    userid, title, start, occur, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }

            #region 清理战报
            //每清理一次战报后，间隔ConfigInfo.Instance.ClearDownReportSeconds么才能清理一次
            if (LastDuceReportTime.AddSeconds(ConfigInfo.Instance.ClearDownReportSeconds) < System.DateTime.Now)
            {
                // Start time used only to report how long the cleanup took.
                DateTime beginTime = System.DateTime.Now;                     //清理战报开始时间
                // Records which tier ran, from 1 to 4; 0 means the working set was under 1228.8
                // MB, and then nothing is cleaned or logged.
                int b_Clean = 0;
                int CleanNum = 0;
                // Working set in whole megabytes. The tiers start at 1228.8, 1280, 1331.2 and
                // 1382.4 MB; for example, 1300 MB falls in tier 2.
                int usedMem = (int)(Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024);

                #region 先踢以及清理战报
                // The bands do not overlap, so at most one tier runs, even though this first if
                // stands apart from the else-if chain.
                if (usedMem >= 1024 * 1.2 && usedMem < 1024 * 1.25)
                {
                    b_Clean = 1;
                    // Only users on the down list whom PlayerManager no longer finds are dropped,
                    // and only when they are still cached.
                    SortedList<string, int> ctemp = EmperorManager.Instance.GetDownPlayerList();    //获取踢掉的玩家列表
                    // tNum is a report budget: each dropped list subtracts its count, and the loop
                    // stops once the budget reaches zero. Example: a budget of 100 with lists of
                    // 60 and 70 drops both, cleans 130 reports and leaves tNum at -30.
                    int tNum = ConfigInfo.Instance.ClearDownReportNum1;
                    foreach (KeyValuePair<string, int> kv in ctemp)
                    {
                        PlayerInfo p = PlayerManager.Instance.GetPlayer(kv.Value);
                        if (p == null && reports.ContainsKey(kv.Value))
                        {
                            CleanNum = CleanNum + reports[kv.Value].Count;
                            tNum = tNum - reports[kv.Value].Count;
                            reports.Remove(kv.Value);
                            if (tNum <= 0)//如果已执行则退出清理战报
                                break;
                        }
                    }
                }

                if (usedMem >= 1024 * 1.25 && usedMem < 1024 * 1.3)
                {
                    b_Clean = 2;
                    SortedList<string, int> ctemp = EmperorManager.Instance.GetDownPlayerList();    //获取踢掉的玩家列表
                    // Same pass as tier 1, with the larger tier-2 budget.
                    int tNum = ConfigInfo.Instance.ClearDownReportNum2;
                    foreach (KeyValuePair<string, int> kv in ctemp)
                    {
                        PlayerInfo p = PlayerManager.Instance.GetPlayer(kv.Value);
                        if (p == null && reports.ContainsKey(kv.Value))
                        {
                            CleanNum = CleanNum + reports[kv.Value].Count;
                            tNum = tNum - reports[kv.Value].Count;
                            reports.Remove(kv.Value);
                            if (tNum <= 0)//如果已执行则退出清理战报
                                break;
                        }
                    }
                }
                else if (usedMem >= 1024 * 1.3 && usedMem < 1024 * 1.35)
                {
                    b_Clean = 3;
                    SortedList<string, int> ctemp = EmperorManager.Instance.GetDownPlayerList();    //获取踢掉的玩家列表
                    // Same pass with the tier-3 budget.
                    int tNum = ConfigInfo.Instance.ClearDownReportNum3;
                    foreach (KeyValuePair<string, int> kv in ctemp)
                    {
                        PlayerInfo p = PlayerManager.Instance.GetPlayer(kv.Value);
                        if (p == null && reports.ContainsKey(kv.Value))
                        {
                            CleanNum = CleanNum + reports[kv.Value].Count;
                            tNum = tNum - reports[kv.Value].Count;
                            reports.Remove(kv.Value);
                            if (tNum <= 0)//如果已执行则退出清理战报
                                break;
                        }
                    }
                }
                else if (usedMem > 1024 * 1.35)
                {
                    // The top tier has no budget and drops every cached list of an offline user on
                    // the down list.
                    b_Clean = 4;
                    SortedList<string, int> ctemp = EmperorManager.Instance.GetDownPlayerList();    //获取踢掉的玩家列表
                    foreach (KeyValuePair<string, int> kv in ctemp)
                    {
                        PlayerInfo p = PlayerManager.Instance.GetPlayer(kv.Value);
                        if (p == null && reports.ContainsKey(kv.Value))
                        {
                            CleanNum = CleanNum + reports[kv.Value].Count;
                            reports.Remove(kv.Value);
                        }
                    }
                }
                #endregion

                // Timing, the cap change and the warning happen only when some tier ran; otherwise
                // REPORTMAX keeps its last value.
                if (b_Clean > 0)
                {
                    #region 本次清理完成后总清理时间
                    System.DateTime endTime = System.DateTime.Now;
                    int t = (int)(endTime - beginTime).TotalMilliseconds;
                    #endregion

                    #region 当清理的战报数为0时，降低最大保存战报数
                    // Whenever a tier runs, REPORTMAX first goes back to NormalReportMax. It is
                    // lowered only when nothing could be freed: above 1382.4 MB to MinReportMax,
                    // and above 1280 MB to MiddleReportMax. Tier 1 with nothing freed stays at the
                    // normal cap.
                    int lastMax = REPORTMAX;
                    REPORTMAX = ConfigInfo.Instance.NormalReportMax;
                    if (CleanNum == 0)
                    {
                        if (usedMem > 1024 * 1.35)
                            REPORTMAX = ConfigInfo.Instance.MinReportMax;
                        else if (usedMem > 1024 * 1.25)
                            REPORTMAX = ConfigInfo.Instance.MiddleReportMax;
                    }
                    #endregion

                    SvLogger.Warn("DuceReport : Memory = {0}, BClean = {1}, CleanNum = {2}, Interval = {3}, LastReportMax = {4}, NewReportMax = {5}.",
                    (int)usedMem, b_Clean, CleanNum, t, lastMax, REPORTMAX);
                }

                // Set whenever the interval has passed, even when no tier ran, so memory is
                // sampled at most once per interval.
                LastDuceReportTime = System.DateTime.Now;
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Empties each list but keeps every key, so these users still count as loaded and
        /// LoadUserReports(PlayerInfo) does not reload them.
        /// </summary>
        public void ClearAllReports()
        {
            foreach (List<Report> rs in reports.Values)
            {
                rs.Clear();
            }
        }


        /// <summary>
        /// Replies with one page of unread reports. An empty result sends zero pages, page 0 and an
        /// empty list, and skips the operation log.
        /// </summary>
        public void OnGetUnreadReports(int Page, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null) return;
            VaryParameters<int, int, ReportList> backs = new VaryParameters<int, int, ReportList>();
            List<Report> l = GetUnreadReportList(p.UserID);
            ReportList rl = new ReportList();
            backs.A1 = 0;
            backs.A2 = 0;
            backs.A3 = rl;
            if (l == null || l.Count <= 0)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID,
                    ReportProtocolServer.ReportCallback.SendCallback.ReportsPage(backs.A1, backs.A2, backs.A3));
            }
            else
            {
                // A page past the end returns the last page instead. Example: with 23 unread and
                // Page 5, start 40 and end 49 become end 22 and start 23 - 3 = 20, so items 20 to
                // 22 are sent. A2 still echoes the requested page, 5.
                if (Page <= 0) Page = 1;
                int start = (Page - 1) * SIZE;
                int end = start + SIZE - 1;
                if (end >= l.Count)
                {
                    end = l.Count - 1;
                    start = l.Count - (l.Count % SIZE == 0 ? SIZE : (l.Count % SIZE));
                }
                //以下记录反向.
                for (int i = start; i <= end; i++)
                {
                    Report r = l[i];
                    if (r != null)
                    {
                        ReportProtocolServer.Report report;
                        report = new ReportProtocolServer.Report();
                        Convertor.ReportConvertor(r, ref report);
                        rl.Add(report);
                    }
                }
                // Total pages, rounded up: 23 reports give (22 / 10) + 1 = 3.
                backs.A1 = (l.Count - 1) / SIZE + 1;
                backs.A2 = Page;
                backs.A3 = rl;
                if (backs != null)
                    FengShenNetwork.Instance.SvSendMsg(sessionID,
                        ReportProtocolServer.ReportCallback.SendCallback.ReportsPage(backs.A1, backs.A2, backs.A3));

                //统计操作
                Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (int)ACTIONLOG.BATTLEREPORT,
                    "GetUnReadReports", System.DateTime.Now);
            }
        }

        /// <summary>
        /// Pages the category list exactly as OnGetUnreadReports does. Because it goes through
        /// GetRportList, each request also prunes old and over-cap reports from memory. Example: 20
        /// reports and Page 3 give start 20 and end 29, clamped to items 10 to 19.
        /// </summary>
        public void OnGetReports(string Category, int Page, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            SvLogger.Debug("OnGetReports Start : UserID = {0}, LoginName = {1}, Category = {2}, Page = {3}.",
                player.UserID, player.LoginName, Category, Page);
            VaryParameters<int, int, ReportList> backs = new VaryParameters<int, int, ReportList>();
            List<Report> l = GetRportList(player.UserID,Category);
            ReportList rl = new ReportList();
            backs.A1 = 0;
            backs.A2 = 0;
            backs.A3 = rl;
            if (l == null || l.Count <= 0)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID,
                    ReportProtocolServer.ReportCallback.SendCallback.ReportsPage(backs.A1, backs.A2, backs.A3));
                SvLogger.Debug("OnGetReports Fail : UserID = {0}, LoginName = {1}, Category = {2}, Page = {3}, Reason = {4}.",
                    player.UserID, player.LoginName, Category, Page, "List is empty");
            }
            else
            {
                if (Page <= 0) Page = 1;
                int start = (Page - 1) * SIZE;
                int end = start + SIZE - 1;
                if (end >= l.Count)
                {
                    end = l.Count - 1;
                    start = l.Count - (l.Count % SIZE == 0 ? SIZE : (l.Count % SIZE));
                }
                //以下记录反向.
                for (int i = start; i <= end; i++)
                {
                    Report r = l[i];
                    if (r != null)
                    {
                        ReportProtocolServer.Report report;
                        report = new ReportProtocolServer.Report();
                        Convertor.ReportConvertor(r, ref report);
                        rl.Add(report);
                    }
                }
                backs.A1 = (l.Count - 1) / SIZE + 1;
                backs.A2 = Page;
                backs.A3 = rl;
                if (backs != null)
                    FengShenNetwork.Instance.SvSendMsg(sessionID,
                        ReportProtocolServer.ReportCallback.SendCallback.ReportsPage(backs.A1, backs.A2, backs.A3));
                SvLogger.Debug("OnGetReports Done : UserID = {0}, LoginName = {1}, Category = {2}, Page = {3}, R = {4}.",
                player.UserID, player.LoginName, Category, Page, backs == null ? "NULL" : backs.A3.Count.ToString());

                //统计操作
                Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)ACTIONLOG.BATTLEREPORT,
                    "GetReports", System.DateTime.Now);
            }
        }

        /// <summary>
        /// Replies 0 whatever the request held. Every requested ID is removed from memory, but
        /// database deletions are queued only for IDs found in this user's cached list at the time
        /// they are checked.
        /// </summary>
        public void OnRemoveReports(ReportIDList Reports,short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            // ownReports is the same list object that RemoveReports changes, so a repeated ID in
            // one request is found the first time and missed the second.
            List<Report> ownReports = reports.ContainsKey(player.UserID) ? reports[player.UserID] : null;
            List<int> removeIds = new List<int>();
            for (int j = 0; j < Reports.Count; j++)
            {
                int reportId = (int)Reports[j];
                if (ownReports != null && ownReports.Exists(delegate(Report r) { return r.ReportId == reportId; }))
                {
                    removeIds.Add(reportId);
                }
                RemoveReports(player.UserID, reportId);
            }
            for (int i = 0; i < removeIds.Count; i++)
            {
                DbAccessItem dbi = DbAccessItemGen.Instance.GenRemoveReportItem(removeIds[i], null, null, true);
                DbAccessPool.SecdDbAccess.Push(dbi);
            }
            FengShenNetwork.Instance.SvSendMsg(sessionID,
                    ReportProtocolServer.ReportCallback.SendCallback.RemoveReportsResult(0));

            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)ACTIONLOG.BATTLEREPORT,
                "RemoveReports", System.DateTime.Now);
        }

        /// <summary>
        /// Sends nothing when the user is not cached or the ID is not in the list. When the memory
        /// copy has no body, a database read is queued and the reply follows in
        /// ReadReportFromDbFinish. Otherwise the reply is sent at once.
        /// </summary>
        public void OnReadReport(int ReportID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            if (!reports.ContainsKey(player.UserID)) return;
            Report report = null;
            foreach (Report r in reports[player.UserID])
            {
                if (r.ReportId == ReportID)
                {
                    report = r;
                    break;
                }
            }
            if (report != null)
            {
                //标记为已读
                if (HTBaseFunc.NullToStr(report.Content) == "" && (report.BlobContent == null || report.BlobContent.Length == 0))
                {
                    string sql = string.Format("select content, blobContent from report where reportId={0};", ReportID);
                    DbAccessItem dbi = new DbAccessItem(sql, ReadReportFromDbFinish,
                        new object[] { player, report }, true);
                    DbAccessPool.ReadDbAccess.Push(dbi);
                }
                else
                    ViewReportEnd(player, report);
            }
            else
            {
                //not found
            }
        }
        /// <summary>
        /// Fills Content and BlobContent on the same Report object that OnReadReport found, with
        /// DBNull becoming null. On an error or an empty result it still calls ViewReportEnd, so
        /// the client receives whatever body the report holds, possibly empty.
        /// </summary>
        private void ReadReportFromDbFinish(DbAccessItem dbi)
        {
            PlayerInfo player = (PlayerInfo)dbi.FinishParams[0];
            Report report = (Report)dbi.FinishParams[1];
            if (dbi.Result.ErrCode == 0)
            {
                if (dbi.OutDs != null && dbi.OutDs.Tables.Count > 0 && dbi.OutDs.Tables[0].Rows.Count > 0)
                {
                    report.Content = HTBaseFunc.NullToStr(dbi.OutDs.Tables[0].Rows[0]["content"]);
                    object blobContent = dbi.OutDs.Tables[0].Rows[0]["blobContent"];
                    if (blobContent == null || blobContent is System.DBNull) report.BlobContent = null;
                    else report.BlobContent = (byte[])blobContent;
                }
            }
            ViewReportEnd(player, report);
        }

        /// <summary>
        /// Stamping ReadTime removes the report from the unread list. When ClientDecompressReport
        /// is set, the plain text is sent if present, and otherwise the raw blob bytes are sent,
        /// empty when there is no blob. Otherwise the server decompresses and falls back to Content
        /// on failure.
        /// </summary>
        private void ViewReportEnd(PlayerInfo player, Report rp)
        {
            rp.ReadTime = System.DateTime.Now;
            if (ConfigInfo.Instance.ClientDecompressReport)
            {
                if (ServerUtility.HTBaseFunc.NullToStr(rp.Content) != "")
                    FengShenNetwork.Instance.SvSendMsg((ushort)player.SessionID,
                        ReportProtocolServer.ReportCallback.SendCallback.ReportContent(rp.ReportId, rp.Content));
                else
                {
                    PtReportBytes tpPtBytes = new PtReportBytes();
                    if (rp.BlobContent != null) tpPtBytes.AddRange(rp.BlobContent);
                    FengShenNetwork.Instance.SvSendMsg((ushort)player.SessionID,
                        ReportProtocolServer.ReportCallback.SendCallback.ReportBlobContent(rp.ReportId, tpPtBytes));
                }
            }
            else
            {
                string content = null;
                if (ServerUtility.HTBaseFunc.NullToStr(rp.Content) != "")
                    content = rp.Content;
                else if (rp.BlobContent != null)
                {
                    if (!ServerUtility.HTBaseFunc.DecompressStr(rp.BlobContent, ref content))
                        content = rp.Content;
                }
                else
                    content = ServerUtility.HTBaseFunc.NullToStr(rp.Content);
                FengShenNetwork.Instance.SvSendMsg((ushort)player.SessionID,
                    ReportProtocolServer.ReportCallback.SendCallback.ReportContent(rp.ReportId, content));
            }
            //只取详细信息的战报的计时，到期后就删除Report的Content和BlobContent，并在终止后把词这个定时器移除
            if (rp.AutoCleanContentTimerID >= 0)
            {
                // Any running timer is killed first, so at most one is pending per report and each
                // read restarts it.
                ServerUtility.SortedParamTimer.GetInstance().KillTimer(rp.AutoCleanContentTimerID);
                rp.AutoCleanContentTimerID = -1;
            }
            // The timer is scheduled only when there is a body to drop.
            if (ServerUtility.HTBaseFunc.NullToStr(rp.Content) != "" || (rp.BlobContent != null && rp.BlobContent.Length > 0))
            {
                rp.AutoCleanContentTimerID = ServerUtility.SortedParamTimer.GetInstance().AddTimer(AutoCleanContextTimerDeal, 600000, 1, new object[] { player.UserID, rp.ReportId });
            }

            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)ACTIONLOG.BATTLEREPORT,
                "OnReadReports", System.DateTime.Now);

            // Queued after the reply has been sent; its callback only logs failures, so ReadTime
            // stays set in memory even if the job fails.
            DbAccessItem dbi = DbAccessItemGen.Instance.GenGetReportItem(player.UserID, rp.ReportId, 
                OnSaveReadReportFinish, new object[] { player, rp }, true);
            DbAccessPool.SecdDbAccess.Push(dbi);
        }
        //是否自动清理ReportContent相关信息的时间到了
        private void AutoCleanContextTimerDeal(int times, long elapsed, long TimerID, object param)
        {
            // The timer carries IDs rather than the Report itself, so a user who was disposed or
            // whose list was reloaded is skipped. Clearing the body makes the next OnReadReport
            // fetch it from the database again.
            object[] os = (object[])param;
            int UserID = Convert.ToInt32(os[0]);
            int ReportID = Convert.ToInt32(os[1]);
            if (!reports.ContainsKey(UserID)) return;
            Report report = null;
            foreach (Report r in reports[UserID])
            {
                if (r.ReportId == ReportID)
                {
                    report = r;
                    break;
                }
            }
            if (report == null) return;
            report.AutoCleanContentTimerID = -1;
            report.Content = "";
            report.BlobContent = null;
        }

        /// <summary>
        /// Reads the body only from memory, with no database fetch and no cleanup timer. The user
        /// must already have a cache entry, because reports[player.UserID] is indexed directly.
        /// </summary>
        public void OnReadReport_old(int ReportID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Report report = null;
            foreach (Report r in reports[player.UserID])
            {
                if (r.ReportId == ReportID)
                {
                    report = r;
                    break;
                }
            }
            if (report != null)
            {
                //标记为已读
                report.ReadTime = DateTime.Now;
                if (ConfigInfo.Instance.ClientDecompressReport)
                {
                    if (ServerUtility.HTBaseFunc.NullToStr(report.Content) != "")
                        FengShenNetwork.Instance.SvSendMsg((ushort)sessionID,
                            ReportProtocolServer.ReportCallback.SendCallback.ReportContent(report.ReportId, report.Content));
                    else
                    {
                        PtReportBytes tpPtBytes = new PtReportBytes();
                        if (report.BlobContent != null) tpPtBytes.AddRange(report.BlobContent);
                        FengShenNetwork.Instance.SvSendMsg((ushort)sessionID,
                            ReportProtocolServer.ReportCallback.SendCallback.ReportBlobContent(report.ReportId, tpPtBytes));
                    }
                }
                else
                {
                    string content = null;
                    if (ServerUtility.HTBaseFunc.NullToStr(report.Content) != "")
                        content = report.Content;
                    else if (report.BlobContent != null)
                    {
                        if (!ServerUtility.HTBaseFunc.DecompressStr(report.BlobContent, ref content))
                            content = report.Content;
                    }
                    else
                        content = ServerUtility.HTBaseFunc.NullToStr(report.Content);
                    FengShenNetwork.Instance.SvSendMsg((ushort)sessionID,
                        ReportProtocolServer.ReportCallback.SendCallback.ReportContent(report.ReportId, content));
                }
                
                Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)ACTIONLOG.BATTLEREPORT,
                    "OnReadReports", System.DateTime.Now);

                DbAccessItem dbi = DbAccessItemGen.Instance.GenGetReportItem(player.UserID, ReportID,
                    OnSaveReadReportFinish, new object[] { player, report }, true);
                DbAccessPool.SecdDbAccess.Push(dbi);
            }
        }

        /// <summary>
        /// Only logs failures; the in-memory ReadTime set earlier is kept.
        /// </summary>
        private void OnSaveReadReportFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            Report report = (Report)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveReadReport Fail : UserID = {0}, ReportID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    player.UserID, report.ReportId, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Logs the operation before anything else, then asks GetRportList for the category, which
        /// also prunes old and over-cap reports from memory only. Just the returned reports, at
        /// most REPORTMAX, are removed from memory and queued for database deletion. The reply is
        /// always 0.
        /// </summary>
        public void OnClear(string Category,short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)ACTIONLOG.BATTLEREPORT,
                "Clear", System.DateTime.Now);
            List<Report> l = GetRportList(player.UserID, Category);
            if (l != null)
            {
                foreach (Report r in l)
                {
                    RemoveReports(player.UserID, r.ReportId);
                    DbAccessItem dbi = DbAccessItemGen.Instance.GenRemoveReportItem(r.ReportId, null, null, true);
                    DbAccessPool.SecdDbAccess.Push(dbi);
                }
            }
            FengShenNetwork.Instance.SvSendMsg(sessionID,
                    ReportProtocolServer.ReportCallback.SendCallback.ClearResult(0));
        }
    }
}
