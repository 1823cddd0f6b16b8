/*
 * Guild, friend-list, mail, report, skill and config records for the game server are written and
 * read here through the shared _htdbf database helper. Every public method takes lock(this) around
 * its work, so calls on one DbAccess instance run one at a time. Each one also wraps its work in a
 * try/catch that logs through SvLogger.Fatal and swallows the error: writers then return nothing,
 * readers return null, and the two stored-procedure adders return 0. Ad hoc SQL is built as text,
 * with string arguments first passed through EscapeSqlLiteral. Loaders fill a DataTable and turn
 * each row into a Game type with DataMapping.RowMapping. The mail and report loaders first delete
 * rows older than a fixed number of days, measured by the database's now(), and then read what
 * remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    public partial class DbAccess
    {
        /// <summary>
        /// Prepares a string to sit inside a single-quoted SQL literal. It doubles each backslash
        /// and each single quote, so O'Neil becomes O''Neil and a\b becomes a\\b. The surrounding
        /// quotes are left to the caller's format string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // A null passes through as null. string.Format renders a null argument as an empty
            // string, so the SQL receives ''.
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Inserts a guild report through the xsp_AddGuildReport stored procedure and returns the
        /// integer in the first cell of its result table. A return of 0 means failure: a nonzero
        /// status from the procedure, an empty result table, or any other exception all end in the
        /// catch below.
        /// </summary>
        public int AddGuildReport(int guildid, string category, string title, string start, string startPos, string occur, string occurPos, string content, byte[] blobContent, string startUser, string occurUser, string opponentGuild)
        {
            lock (this)
            {
                try
                {
                    // Parameters are added in the order the procedure declares them. Each one is
                    // named, typed by a string tag ("int", "string", "blob"), and passed with
                    // false as its last flag.
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam value = this._htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_category", "string", category, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_title", "string", title, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_start", "string", start, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_startPos", "string", startPos, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_occur", "string", occur, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_occurPos", "string", occurPos, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_content", "string", content, false);
                    arrayList.Add(value);
                    // The binary report body goes in as a blob, next to the text form in
                    // p_content.
                    value = this._htdbf.GenStoredProcedureParam("p_blobContent", "blob", blobContent, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_startuser", "string", startUser, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_occuruser", "string", occurUser, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_opponentguild", "string", opponentGuild, false);
                    arrayList.Add(value);

                    // A nonzero status means the procedure failed. The throw sends control to the
                    // catch, which logs a second time and returns the 0 sentinel.
                    int num = this._htdbf.ExecStoredProcedure("xsp_AddGuildReport", ref arrayList, ref dataTable, string.Empty);
                    if (num != 0)
                    {
                        SvLogger.Error("xsp_AddGuildReport Fail:{0}", this._htdbf.GetLastError());
                        throw new Exception("xsp_AddGuildReport Fail");
                    }
                    // Reading Rows[0] throws if the procedure returned no rows, which also ends as
                    // 0. The table is disposed only on this success path.
                    int result = Convert.ToInt32(dataTable.Rows[0][0]);
                    dataTable.Dispose();
                    return result;
                }
                catch (Exception exception)
                {
                    SvLogger.Fatal(exception, "AddGuildReport Exception");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Overwrites OfficialPos in emperorinfo for one user. The title is escaped, because it is
        /// the only text that goes between quotes.
        /// </summary>
        public void SaveEmperorTitle(int userid, string title)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update emperorinfo set OfficialPos='{1}' where UserID={0}", userid, EscapeSqlLiteral(title)), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "SaveEmperorTitle Exception");
                }
            }
        }

        /// <summary>
        /// Deletes one entry from guildlog2 by its id. That is the same table whose new ids
        /// AddGuildHRLog returns.
        /// </summary>
        public void RemoveGuildHRLog(int id)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("delete from guildlog2 where id={0}", id), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "RemoveGuildReport Exception");
                }
            }
        }

        /// <summary>
        /// Reads every row of guildlevelupconfig. Null comes back on a failed query, on an empty
        /// table and on an exception alike, so callers cannot tell an empty table from a failed
        /// query by the result alone.
        /// </summary>
        public List<Game.GuildLevelUpConfig> LoadGuildLevelUpConfig()
        {
            List<Game.GuildLevelUpConfig> result;
            lock (this)
            {
                try
                {
                    DataTable dataTable = new DataTable();
                    // OpenDataTable reports failure through its bool. The error text is then
                    // fetched separately with GetLastError.
                    bool flag = this._htdbf.OpenDataTable(ref dataTable, "select * from guildlevelupconfig", string.Empty);
                    if (!flag)
                    {
                        SvLogger.Error("LoadGuildLevelUpConfig Fail:{0}", this._htdbf.GetLastError());
                        result = null;
                    }
                    else
                    {
                        if (dataTable != null && dataTable.Rows.Count > 0)
                        {
                            List<Game.GuildLevelUpConfig> list = new List<Game.GuildLevelUpConfig>();
                            foreach (DataRow row in dataTable.Rows)
                            {
                                list.Add(DataMapping.RowMapping<Game.GuildLevelUpConfig>(row));
                            }
                            result = list;
                        }
                        else
                        {
                            result = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadGuildLevelUpConfig Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Appends a text entry to a guild's log through xsp_AddGuildHRLog and returns the first
        /// cell of the result, presumably the new row's id. It uses the same status check and the
        /// same 0-on-failure rule as AddGuildReport.
        /// </summary>
        public int AddGuildHRLog(int guildid, string log)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam value = this._htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    arrayList.Add(value);
                    value = this._htdbf.GenStoredProcedureParam("p_log", "string", log, false);
                    arrayList.Add(value);

                    int num = this._htdbf.ExecStoredProcedure("xsp_AddGuildHRLog", ref arrayList, ref dataTable, string.Empty);
                    if (num != 0)
                    {
                        SvLogger.Error("xsp_AddGuildHRLog Fail:{0}", this._htdbf.GetLastError());
                        throw new Exception("xsp_AddGuildHRLog Fail");
                    }
                    int result = Convert.ToInt32(dataTable.Rows[0][0]);
                    dataTable.Dispose();
                    return result;
                }
                catch (Exception exception)
                {
                    SvLogger.Fatal(exception, "AddGuildHRLog Exception");
                    return 0;
                }
            }
        }

        public void UpdateDealTime(int dealid, DateTime time)
        {
            lock (this)
            {
                try
                {
                    // The time goes into SQL as yyyy-MM-dd HH:mm:ss, the form the database reads
                    // whatever the server's culture.
                    this._htdbf.ExecuteNoQuery(string.Format("update deal set dealTime='{1}' where dealID={0}", dealid, time.ToString("yyyy-MM-dd HH:mm:ss")), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateDealTime Exception");
                }
            }
        }

        /// <summary>
        /// Stores the level argument in the guild's exp column. No other column is touched.
        /// </summary>
        public void UpdateGuildLevel(int guildid, int level)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update guild set exp={1} where id={0}", guildid, level), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateGuildLevel Exception");
                }
            }
        }

        /// <summary>
        /// Upserts the guild's asset row. When no row exists for guildid, one is inserted; when the
        /// key already exists, gold and money are overwritten with the given totals, not added to.
        /// For example, calling with gold 500 on a row holding 300 leaves 500.
        /// </summary>
        public void UpdateGuildAsset(int guildid, long gold, int money)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert into guildasset (guildid, gold, money) values({0}, {1}, {2}) on duplicate key update gold={1}, money={2}", guildid, gold, money), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateGuildAsset Exception");
                }
            }
        }

        /// <summary>
        /// Does the same overwrite as UpdateGuildAsset, and also stamps profittime with the
        /// database's now() on both the insert and the update path. Gold is an int here, where
        /// UpdateGuildAsset takes a long.
        /// </summary>
        public void UpdateGuildAssetForProfit(int guildid, int gold, int money)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert into guildasset (guildid, gold, money, profittime) values({0}, {1}, {2}, now()) on duplicate key update gold={1}, money={2}, profittime=now()", guildid, gold, money), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateGuildAssetForProfit Exception");
                }
            }
        }

        /// <summary>
        /// Appends one contribution record per call. Nothing is deduplicated, so repeated calls add
        /// repeated rows. Only category is quoted and escaped; the numbers go in as they are.
        /// </summary>
        public void AddGuildContributeHistory(int guildid, int userid, string category, long cost)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert guildcontributorhistory (guildid, userid, category, cost) values ({0}, {1}, '{2}', {3})", new object[]
                    {
                        guildid,
                        userid,
                        EscapeSqlLiteral(category),
                        cost
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "AddContributeHistory Exception");
                }
            }
        }

        /// <summary>
        /// Appends one manifest line for a member. The values follow the column list in order, with
        /// the escaped category as the only quoted value.
        /// </summary>
        public void AddGuildManifest(int guildid, int userid, int type, string category, int unit, long amount)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert guildmanifest (guildid, userid, type, category, unit, amount) values ({0}, {1}, {2}, '{3}', {4}, {5})", new object[]
                    {
                        guildid,
                        userid,
                        type,
                        EscapeSqlLiteral(category),
                        unit,
                        amount
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "AddGuildManifest Exception");
                }
            }
        }

        /// <summary>
        /// Upserts a member's running contribution row keyed by guild and user. On a duplicate key,
        /// cost, gold and money are replaced with the totals passed in.
        /// </summary>
        public void UpdateGuildMemberContribute(int guildid, int userid, long cost, long gold, int money)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert into guildcontributor (guildid, userid, cost, gold, money) values({0}, {1}, {2}, {3}, {4}) on duplicate key update cost={2}, gold={3}, money={4}", new object[]
                    {
                        guildid,
                        userid,
                        cost,
                        gold,
                        money
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateGuildMemberContribute Exception");
                }
            }
        }

        /// <summary>
        /// Removes a member's contribution totals, contribution history and manifest lines for one
        /// guild. The deletes run one after another in a single try. If one throws, the later ones
        /// are skipped, and any delete that already ran stays done.
        /// </summary>
        public void ClearMember(int guildid, int userid)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("delete from guildcontributor where guildid={0} and userid={1}", guildid, userid), string.Empty);
                    this._htdbf.ExecuteNoQuery(string.Format("delete from guildcontributorhistory where guildid={0} and userid={1}", guildid, userid), string.Empty);
                    this._htdbf.ExecuteNoQuery(string.Format("delete from guildmanifest where guildid={0} and userid={1}", guildid, userid), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "ClearMember Exception");
                }
            }
        }

        /// <summary>
        /// Loads one user's friend and blacklist rows. The bool from OpenDataTable is not checked,
        /// so a failed query that leaves the table empty yields an empty list rather than null.
        /// </summary>
        public List<Game.UserItem> LoadUserItem(int userid)
        {
            List<Game.UserItem> result;
            lock (this)
            {
                try
                {
                    DataTable dataTable = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, "select * from useritem where userid=" + userid, string.Empty);
                    List<Game.UserItem> list = new List<Game.UserItem>();
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add(DataMapping.RowMapping<Game.UserItem>(row));
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadUserItem Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a friend entry: a useritem row with type 0.
        /// </summary>
        public void AddUserFriend(int userid, int uid)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert into useritem (userid, uid, type) values ({0}, {1}, 0)", userid, uid), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "AddUserFriend Exception");
                }
            }
        }

        /// <summary>
        /// Adds a blacklist entry: a useritem row with type 1, in the same table as friends.
        /// </summary>
        public void AddUserBlack(int userid, int uid)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert into useritem (userid, uid, type) values ({0}, {1}, 1)", userid, uid), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "AddUserBlack Exception");
                }
            }
        }

        /// <summary>
        /// Removes the pair's row whatever its type, so this one call undoes both AddUserFriend and
        /// AddUserBlack.
        /// </summary>
        public void RemoveUserItem(int userid, int uid)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("delete from useritem where userid={0} and uid={1}", userid, uid), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "RemoveUserFriend Exception");
                }
            }
        }

        /// <summary>
        /// Returns the distinct ids of users whose logoutTime in onlineuserhistory falls within the
        /// last three days of the database clock.
        /// </summary>
        public List<int> GetActiveUser()
        {
            List<int> result;
            lock (this)
            {
                try
                {
                    DataTable dataTable = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, "select distinct UserID from onlineuserhistory where logoutTime >= now() - interval 3 day;", string.Empty);
                    List<int> list = new List<int>();
                    if (dataTable != null && dataTable.Rows != null)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            // The unboxing cast needs the column to arrive as a 32-bit int. Any
                            // other type throws, and the method then returns null.
                            list.Add((int)row[0]);
                        }
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetActiveUser Excetpion");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads every questuserdata row. Unlike most loaders here, it returns null when
        /// OpenDataTable reports failure, and an empty list when the query succeeds with no rows.
        /// </summary>
        public List<Game.UserQuest> GetUserQuests()
        {
            List<Game.UserQuest> result;
            lock (this)
            {
                try
                {
                    List<Game.UserQuest> list = new List<Game.UserQuest>();
                    DataTable dataTable = new DataTable();
                    if (this._htdbf.OpenDataTable(ref dataTable, "select * from questuserdata", string.Empty))
                    {
                        if (dataTable != null && dataTable.Rows != null)
                        {
                            foreach (DataRow row in dataTable.Rows)
                            {
                                list.Add(DataMapping.RowMapping<Game.UserQuest>(row));
                            }
                        }
                        dataTable.Dispose();
                        result = list;
                    }
                    else
                    {
                        SvLogger.Error("GetUserQuests Excetpion : {0}", this._htdbf.GetLastError());
                        result = null;
                    }
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserQuests Excetpion");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the in-memory mailbox. Mail that is at least seven days old and does not have
        /// status 2 is purged first. The remaining mail is then loaded newest first, and each
        /// letter is given the attachment whose Id matches its own.
        /// </summary>
        public List<Game.Letter> GetUserMail()
        {
            List<Game.Letter> result;
            lock (this)
            {
                try
                {
                    List<Game.Letter> list = new List<Game.Letter>();
                    // Attachments go first, because the subquery finds them through the mail
                    // table. Deleting mail first would leave nothing for the subquery to match.
                    this._htdbf.ExecuteNoQuery("delete from mailattachments where id in (select id from mail where create_ts <= now() - interval 7 day and status<>2);", string.Empty);
                    this._htdbf.ExecuteNoQuery("delete from mail where create_ts <= now() - interval 7 day and status<>2;", string.Empty);
                    DataTable dataTable = new DataTable();
                    DataTable dataTable2 = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, "select * from mail where status<>2 order by create_ts desc;", string.Empty);
                    this._htdbf.OpenDataTable(ref dataTable2, "select * from mailattachments", string.Empty);
                    // Attachments are keyed by Id, the same id the mail row carries. A duplicate
                    // Id makes Add throw, and the whole load then returns null.
                    Dictionary<int, Game.Attachment> dictionary = new Dictionary<int, Game.Attachment>();
                    if (dataTable2 != null)
                    {
                        foreach (DataRow dataRow in dataTable2.Rows)
                        {
                            Game.Attachment value = DataMapping.RowMapping<Game.Attachment>(dataRow);
                            dictionary.Add(value.Id, value);
                        }
                        dataTable2.Dispose();
                    }
                    foreach (DataRow dataRow2 in dataTable.Rows)
                    {
                        Game.Letter letter = DataMapping.RowMapping<Game.Letter>(dataRow2);
                        // Every letter gets a non-null Attachments list. It holds one attachment
                        // at most, because the dictionary keeps one per Id.
                        letter.Attachments = new List<Game.Attachment>();
                        if (dictionary.ContainsKey(letter.Id))
                        {
                            letter.Attachments.Add(dictionary[letter.Id]);
                        }
                        list.Add(letter);
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserMail Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Purges outbox rows older than seven days, then loads the rest newest first. Rows with
        /// senderid 0 or below are left in the table but not returned.
        /// </summary>
        public List<Game.PartialLetter> GetUserSendMail()
        {
            List<Game.PartialLetter> result;
            lock (this)
            {
                try
                {
                    List<Game.PartialLetter> list = new List<Game.PartialLetter>();
                    this._htdbf.ExecuteNoQuery("delete from mailsenderbox where create_ts <= now() - interval 7 day;", string.Empty);
                    DataTable dataTable = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, "select * from mailsenderbox where senderid>0 order by create_ts desc;", string.Empty);
                    foreach (DataRow row in dataTable.Rows)
                    {
                        Game.PartialLetter item = DataMapping.RowMapping<Game.PartialLetter>(row);
                        list.Add(item);
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserSendMail Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes reports older than three days, then loads all remaining reports newest first in
        /// a single query.
        /// </summary>
        public List<Game.Report> GetUserReports()
        {
            List<Game.Report> result;
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery("delete from report where createTime <= now() - interval 3 day;", string.Empty);
                    DataTable dataTable = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, "select * from report order by createTime desc;", string.Empty);
                    List<Game.Report> list = new List<Game.Report>();
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add(DataMapping.RowMapping<Game.Report>(row));
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserReports Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads every report in pages of up to 100000 rows, without the age purge that
        /// GetUserReports runs.
        /// </summary>
        public List<Game.Report> GetUserReportsForActiveUserLoad()
        {
            List<Game.Report> result;
            lock (this)
            {
                try
                {
                    List<Game.Report> list = new List<Game.Report>();
                    // Takes the row count first. The loop stops once that many rows have been
                    // mapped, so rows added during the load beyond this count are not awaited; it
                    // also stops at an empty page, when rows were deleted after the count.
                    object obj = this._htdbf.ExecuteScalar("select count(1) from report;", "");
                    int num = HTBaseFunc.NullToInt(obj);
                    int i = 0;
                    while (i < num)
                    {
                        DataTable dataTable = new DataTable();
                        // The page starts at offset i, the number of rows mapped so far. Ordering
                        // by createTime and then reportid keeps pages from overlapping when times
                        // tie. With 250000 rows, the offsets are 0, 100000 and 200000; the last
                        // page returns 50000 rows, i reaches 250000, and the loop ends.
                        if (!this._htdbf.OpenDataTable(ref dataTable, "select * from report order by createTime desc, reportid desc limit " + i.ToString() + ", 100000;", string.Empty))
                            throw new Exception(this._htdbf.GetLastError());
                        if (dataTable.Rows.Count == 0)
                            break;
                        foreach (DataRow row in dataTable.Rows)
                        {
                            list.Add(DataMapping.RowMapping<Game.Report>(row));
                            i++;
                        }
                        dataTable.Dispose();
                    }
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserReports Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads every useritem row for all users. It follows the same rules as the per-user
        /// overload: the query's bool is unchecked, and only an exception gives null.
        /// </summary>
        public List<Game.UserItem> LoadUserItem()
        {
            List<Game.UserItem> result;
            lock (this)
            {
                try
                {
                    List<Game.UserItem> list = new List<Game.UserItem>();
                    DataTable dataTable = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, "select * from useritem", string.Empty);
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add(DataMapping.RowMapping<Game.UserItem>(row));
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadUserItem Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the guild's faction. The format arguments run faction, then guildid, to match {0}
        /// and {1} in the text.
        /// </summary>
        public void UpdateFaction(int guildid, int faction)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update guild set faction={0} where id={1}", faction, guildid), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateFaction Exception");
                }
            }
        }

        /// <summary>
        /// Deletes every diplomacy row in which the guild appears, whether as guildId or as
        /// relationId, so relations in both directions go.
        /// </summary>
        public void GuildClearDiplomatism(int guildid)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("delete from guilddiplomatism where guildId={0} or relationId={0}", guildid), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GuildClearDiplomatism Exception");
                }
            }
        }

        /// <summary>
        /// Changes the price of one existing guild skill. No row is created if the guild does not
        /// yet have that skill.
        /// </summary>
        public void GuildSetSkillPrice(int guildid, int skillid, long price)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update guildskill set price={2} where guildid={0} and skillid={1}", guildid, skillid, price), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GuildSetSkillPrice Exception");
                }
            }
        }

        /// <summary>
        /// Writes the guild's elohim id, level and friend value in one update. The placeholders in
        /// the SQL are out of order, but each still maps to its argument by index.
        /// </summary>
        public void UpdateGuildElohim(int guildid, int elohimID, int elohimLev, long elohimFriendValue)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update guild set elohimID={1}, elohimFriendValue={3}, elohimLev={2} where id={0}", new object[]
                    {
                        guildid,
                        elohimID,
                        elohimLev,
                        elohimFriendValue
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateGuildElohim Exception");
                }
            }
        }

        /// <summary>
        /// The insert names no columns. The five values must therefore match guildskill's column
        /// order: guild, skill, price, status, time.
        /// </summary>
        public void AddGuildSkill(int guildid, int skillid, long price, int status, DateTime time)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert into guildskill values({0},{1},{2},{3},'{4}')", new object[]
                    {
                        guildid,
                        skillid,
                        price,
                        status,
                        time
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "AddGuildSkill Exception");
                }
            }
        }

        /// <summary>
        /// Updates the status and finish time of a skill the guild already has. The time is quoted
        /// because it is text in the SQL.
        /// </summary>
        public void UpdateGuildSkill(int guildid, int skillid, int status, DateTime time)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update guildskill set status={2}, finishtime='{3}' where guildid={0} and skillid={1}", new object[]
                    {
                        guildid,
                        skillid,
                        status,
                        time
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GuildAddSkill Exception");
                }
            }
        }

        /// <summary>
        /// Loads the member-skill rows for one guild. The query's bool is unchecked, so only an
        /// exception yields null.
        /// </summary>
        public List<Game.MemberSkill> GetGuildMemberSkill(int guildid)
        {
            List<Game.MemberSkill> result;
            lock (this)
            {
                try
                {
                    DataTable dataTable = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, string.Format("select * from guildmemberskill where guildid={0}", guildid), string.Empty);
                    List<Game.MemberSkill> list = new List<Game.MemberSkill>();
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add(DataMapping.RowMapping<Game.MemberSkill>(row));
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetGuildMemberSkill Exception");
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// The argument array is guildid, skillid, memberid, status, time. Index 2 is therefore
        /// memberid, matching memberid={2} in the text.
        /// </summary>
        public void UpdateMemberSkill(int guildid, int memberid, int skillid, int status, DateTime time)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update guildmemberskill set status={3}, finish='{4}' where guildid={0} and skillid={1} and memberid={2}", new object[]
                    {
                        guildid,
                        skillid,
                        memberid,
                        status,
                        time
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateMemberSkill Exception");
                }
            }
        }

        /// <summary>
        /// Deletes every skill row for the member, across all guilds, because no guildid filter is
        /// applied.
        /// </summary>
        public void DeleteMemberSkill(int memberid)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("delete from guildmemberskill where memberid={0}", memberid), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdateMemberSkill Exception");
                }
            }
        }

        /// <summary>
        /// Upserts a member skill. The insert supplies all five values positionally, each quoted.
        /// When the key already exists, only finish and status are rewritten. Time and status are
        /// passed a second time to fill {5} and {6}.
        /// </summary>
        public void AddMemberSkill(int guildid, int memberid, int skillid, int status, DateTime time)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("insert into guildmemberskill values('{0}','{1}','{2}','{3}','{4}') on duplicate key update finish='{5}',status={6}", new object[]
                    {
                        guildid,
                        memberid,
                        skillid,
                        time,
                        status,
                        time,
                        status
                    }), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "AddMemberSkill Exception");
                }
            }
        }

        /// <summary>
        /// Writes the player's buzhoushanXiuLianType to the matching alluser row. Only this one
        /// field is read from the player.
        /// </summary>
        public void UpdatePlayerBzmType(PlayerInfo player)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update alluser set alluser.buzhoushanXiuLianType ={0} where alluser.UserID ={1}", player.buzhoushanXiuLianType, player.UserID), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdatePlayerBzmType Exception");
                }
            }
        }

        /// <summary>
        /// Writes the player's bzmIntoCout to the matching alluser row.
        /// </summary>
        public void UpdatePlayerBzmCout(PlayerInfo player)
        {
            lock (this)
            {
                try
                {
                    this._htdbf.ExecuteNoQuery(string.Format("update alluser set alluser.bzmIntoCout ={0} where alluser.UserID ={1}", player.bzmIntoCout, player.UserID), string.Empty);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "UpdatePlayerBzmCout Exception");
                }
            }
        }

        /// <summary>
        /// Deletes an army's rows from armyinfo, armygeneralinfo and armytakeresource. The three
        /// deletes are sent as one semicolon-separated batch, and the same escaped id is used in
        /// each.
        /// </summary>
        public void DelPlayerBzmInfo(string ArmyID)
        {
            lock (this)
            {
                try
                {
                    string armyId = EscapeSqlLiteral(ArmyID);
                    string query = "delete from armyinfo where armyinfo.ArmyID ='" + armyId + "';delete from armygeneralinfo where armygeneralinfo.ArmyID ='" + armyId + "';delete from armytakeresource where armytakeresource.ArmyID ='" + armyId + "'";
                    this._htdbf.ExecuteNoQuery(query, "");
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "DelPlayerBzmInfo Exception");
                }
            }
        }

        /// <summary>
        /// Loads every slotmachineconfig row. string.Format is given no arguments, so the query
        /// text is unchanged.
        /// </summary>
        public List<Game.SlotMachine.Config> LoadSlotMachineConfig()
        {
            List<Game.SlotMachine.Config> result;
            lock (this)
            {
                try
                {
                    DataTable dataTable = new DataTable();
                    this._htdbf.OpenDataTable(ref dataTable, string.Format("select * from slotmachineconfig"), string.Empty);
                    List<Game.SlotMachine.Config> list = new List<Game.SlotMachine.Config>();
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add(DataMapping.RowMapping<Game.SlotMachine.Config>(row));
                    }
                    dataTable.Dispose();
                    result = list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadSlotMachineConfig Exception");
                    result = null;
                }
            }

            return result;
        }
    }
}
