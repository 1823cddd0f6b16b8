/*
 * Carries out the guild database operations of the game server. Each public method builds a list
 * of named parameters, runs one stored procedure (or, in one case, a raw insert) through the
 * shared _htdbf helper, and turns the result into a mapped object, a list, an id or a success
 * flag. Every method holds the lock on this DbAccess instance for its whole body, so these calls
 * from different threads reach _htdbf one at a time. No exception leaves these methods: a nonzero
 * procedure result or a thrown exception is logged and becomes null, 0 or false, so callers must
 * check what comes back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class DbAccess
    {
        #region Guild
        /// <summary>
        /// Loads one guild's summary by id through xsp_LoadGuildLite and maps the first returned
        /// row to a GuildLite. It returns null when the procedure reports a nonzero result, returns
        /// no rows, or throws, so null does not tell the caller which case happened. Rows after the
        /// first are ignored.
        /// </summary>
        public GuildLite LoadGuildLite(int guildid)
        {
            // Holding the instance lock for the whole call means this method cannot overlap with
            // any other method here that locks the same DbAccess object, including use of _htdbf's
            // last-error state.
            lock (this)
            {
                try
                {
                    // The helper takes both the parameter list and the result table by ref, so
                    // both are created here before the call even though the table is filled by the
                    // procedure.
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    // Binds guildid under the name p_guildid with the type string "int"; the same
                    // name and type pattern is repeated by the other id-based loads below.
                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    int n = _htdbf.ExecStoredProcedure("xsp_LoadGuildLite", ref array, ref dataTable, string.Empty);
                    // Any nonzero return code counts as failure. The helper's last error text is
                    // logged before returning null, and this is the only path that reports why the
                    // load failed.
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildLite Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }
                    // Guards against both a null table and an empty result. Either case means "no
                    // such guild" and yields null without logging.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // Only row 0 is mapped; DataMapping.RowMapping fills a new GuildLite from
                        // that row's columns.
                        GuildLite ret = DataMapping.RowMapping<GuildLite>(dataTable.Rows[0]);

                        // The table is disposed only after the row has been mapped into ret.
                        dataTable.Dispose();

                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, from the helper or from mapping, is logged as Fatal and
                    // swallowed; control then leaves the lock and reaches the final return null.
                    SvLogger.Fatal(e, "LoadGuildLite Exception");
                }
                finally
                {
                }
            }
            // Reached only after an exception was caught, so callers see the same null as for a
            // missing guild.
            return null;
        }

        /// <summary>
        /// Same lookup as the id overload, but keyed by guild name through xsp_LoadGuildLiteByName;
        /// the name is bound as a "string" parameter named p_guildname. Null results follow the
        /// same rules: failure, no row, or exception.
        /// </summary>
        public GuildLite LoadGuildLite(string name)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildname", "string", name, false);
                    array.Add(storedProcedureParam);

                    // A nonzero result is logged under the by-name procedure's own name, so the
                    // two overloads can be told apart in the error log.
                    int n = _htdbf.ExecStoredProcedure("xsp_LoadGuildLiteByName", ref array, ref dataTable, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildLiteByName Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }
                    // A missing or empty table returns null without a log entry, same as for an
                    // unknown id.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        GuildLite ret = DataMapping.RowMapping<GuildLite>(dataTable.Rows[0]);

                        dataTable.Dispose();

                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // The log text is shared with the id overload, so a Fatal entry here does not
                    // say which overload threw.
                    SvLogger.Fatal(e, "LoadGuildLite Exception");
                }
                finally
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every log row of one guild from xsp_LoadGuildLog, mapped to GuildLog in the
        /// order the procedure returns them. For example, three rows give a list of three entries.
        /// No rows give null rather than an empty list, so callers must null-check before
        /// iterating.
        /// </summary>
        public List<GuildLog> LoadGuildLog(int guildid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    // Only a zero return code is treated as success; anything else logs the
                    // helper's last error and returns null.
                    int n = _htdbf.ExecStoredProcedure("xsp_LoadGuildLog", ref array, ref dataTable, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildLog Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }
                    // The null-or-empty check is what turns "no log entries" into null instead of
                    // an empty list.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        List<GuildLog> ret = new List<GuildLog>();

                        // Each row is mapped on its own; an exception from any one row abandons
                        // the whole list through the catch below.
                        foreach (DataRow row in dataTable.Rows)
                        {
                            ret.Add(DataMapping.RowMapping<GuildLog>(row));
                        }

                        dataTable.Dispose();

                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged as Fatal and swallowed, and the method then falls
                    // through to return null.
                    SvLogger.Fatal(e, "LoadGuildLog Exception");
                }
                finally
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the guild's pending audit entries from xsp_LoadGuildAudit as AuditItem objects,
        /// one per row in procedure order. It returns null on a nonzero result, no rows, or an
        /// exception. The same guild id pattern as LoadGuildLog is used.
        /// </summary>
        public List<AuditItem> LoadGuildAudit(int guildid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    // The procedure fills dataTable through the ref argument; n is only its status
                    // code, not a row count.
                    int n = _htdbf.ExecStoredProcedure("xsp_LoadGuildAudit", ref array, ref dataTable, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildAudit Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }
                    // Zero audit rows produce null, not an empty list.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        List<AuditItem> ret = new List<AuditItem>();

                        // Rows are appended in the table's order, so the list keeps the
                        // procedure's ordering.
                        foreach (DataRow row in dataTable.Rows)
                        {
                            ret.Add(DataMapping.RowMapping<AuditItem>(row));
                        }

                        dataTable.Dispose();

                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // An exception here leaves no partial list for the caller; the method returns
                    // null after logging.
                    SvLogger.Fatal(e, "LoadGuildAudit Exception");
                }
                finally
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the invites stored for one guild from xsp_LoadGuildInvite, mapped to InviteItem.
        /// The null rules match the other list loads: nonzero result, no rows, or an exception all
        /// give null.
        /// </summary>
        public List<InviteItem> LoadGuildInvite(int guildid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    // Executed with the single p_guildid parameter built above.
                    int n = _htdbf.ExecStoredProcedure("xsp_LoadGuildInvite", ref array, ref dataTable, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildInvite Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }
                    // An empty result means the guild has no stored invites and yields null.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        List<InviteItem> ret = new List<InviteItem>();

                        foreach (DataRow row in dataTable.Rows)
                        {
                            // Each invite row becomes one InviteItem in table order.
                            ret.Add(DataMapping.RowMapping<InviteItem>(row));
                        }

                        dataTable.Dispose();

                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // Logged as Fatal and swallowed; the final return null follows.
                    SvLogger.Fatal(e, "LoadGuildInvite Exception");
                }
                finally
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up invites from the user side: xsp_LoadGuildUserInvite is keyed by p_userid
        /// instead of a guild id and returns InviteItem rows. It has the same null-for-nothing
        /// contract as LoadGuildInvite.
        /// </summary>
        public List<InviteItem> LoadGuildUserInvite(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // Any nonzero status is handled as failure and logged with the helper's last
                    // error before returning null.
                    int n = _htdbf.ExecStoredProcedure("xsp_LoadGuildUserInvite", ref array, ref dataTable, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildInvite Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }
                    // No rows means the user has no stored invites, and the caller gets null.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        List<InviteItem> ret = new List<InviteItem>();

                        foreach (DataRow row in dataTable.Rows)
                        {
                            // Rows map to the same InviteItem type as the guild-side lookup.
                            ret.Add(DataMapping.RowMapping<InviteItem>(row));
                        }

                        dataTable.Dispose();

                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions end in a Fatal log and a null result.
                    SvLogger.Fatal(e, "LoadGuildInvite Exception");
                }
                finally
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Records an invite linking guildid, userid and inviteid through xsp_GuildInvite and
        /// returns whether it succeeded. False covers three cases: the special -9999 result, any
        /// other nonzero result, and an exception.
        /// </summary>
        public bool GuildInvite(int guildid, int userid, int inviteid)
        {
            lock (this)
            {
                try
                {
                    // Write procedures use the overload without a result table, so only the status
                    // code comes back.
                    ArrayList array = new ArrayList();

                    // The three parameters are added to the list in guild, user, invite order.
                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_inviteid", "int", inviteid, false);
                    array.Add(storedProcedureParam);

                    int n = _htdbf.ExecStoredProcedure("xsp_GuildInvite", ref array, string.Empty);
                    if (n != 0)
                    {
                        // A result of -9999 returns false at once, with no error log and no
                        // exception, unlike every other nonzero code.
                        if (n == -9999) return false;
                        SvLogger.Error("xsp_GuildInvite Fail:{0}", _htdbf.GetLastError());
                        // This throw is caught by the method's own catch below. An ordinary
                        // failure therefore logs twice, Error then Fatal, and still returns false.
                        throw new System.Exception("xsp_GuildInvite Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Turns both the thrown failure and any helper exception into a false result.
                    SvLogger.Fatal(e, "GuildInvite Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Runs xsp_GuildClearAudit for one user id and returns true only when the procedure
        /// returns 0. Any other code or exception is logged and returned as false.
        /// </summary>
        public bool GuildClearAudit(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // Only the status code is checked here; no rows are read back.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildClearAudit", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildClearAudit Fail:{0}", _htdbf.GetLastError());
                        // The exception is caught by this method's catch, so the caller never sees
                        // it, only false.
                        throw new System.Exception("xsp_GuildClearAudit Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // This is where the thrown failure and any helper exception are logged as
                    // Fatal before false is returned.
                    SvLogger.Fatal(e, "GuildClearAudit Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Runs xsp_GuildClearInvite for one user id. It uses the same success-only-on-zero rule
        /// and the same log-then-throw-then-catch pattern as GuildClearAudit.
        /// </summary>
        public bool GuildClearInvite(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // A nonzero code is logged with the helper's last error and then rethrown
                    // locally so the catch produces false.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildClearInvite", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildClearInvite Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildClearInvite Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Every failure path ends here with a Fatal log and a false result.
                    SvLogger.Fatal(e, "GuildClearInvite Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Guild-keyed counterpart of GuildClearAudit: runs xsp_GuildClearGuildAudit with p_guildid
        /// and returns true only on a zero result.
        /// </summary>
        public bool GuildClearGuildAudit(int guildid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    // Only the procedure's status code decides success.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildClearGuildAudit", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildClearGuildAudit Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildClearGuildAudit Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Catches the local throw as well as helper exceptions and reports false.
                    SvLogger.Fatal(e, "GuildClearGuildAudit Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Guild-keyed counterpart of GuildClearInvite: runs xsp_GuildClearGuildInvite with
        /// p_guildid and returns true only on a zero result.
        /// </summary>
        public bool GuildClearGuildInvite(int guildid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    // Any nonzero code leads to an Error log, a local throw, and finally false.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildClearGuildInvite", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildClearGuildInvite Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildClearGuildInvite Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Both the forced failure and unexpected exceptions are logged as Fatal here.
                    SvLogger.Fatal(e, "GuildClearGuildInvite Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Runs xsp_GuildInviteRemove for a guild and user pair and returns true only when the
        /// procedure returns 0. No nonzero code is treated as a quiet false here, so every failure
        /// is logged twice.
        /// </summary>
        public bool GuildInviteRemove(int guildid, int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // The guild and user parameters were added in that order before this call.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildInviteRemove", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildInviteRemove Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildInviteRemove Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // All failures are converted to false after a Fatal log.
                    SvLogger.Fatal(e, "GuildInviteRemove Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Adds a user to a guild with the given level through xsp_GuildAddMember and reports
        /// success as a bool. Any nonzero result or exception is logged and returned as false.
        /// </summary>
        public bool GuildAddMember(int guildid, int userid, int level)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // The level value is passed straight through as an int; no range check is made
                    // before the call.
                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_level", "int", level, false);
                    array.Add(storedProcedureParam);

                    // Success depends only on the procedure returning 0.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildAddMember", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildAddMember Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildAddMember Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // The local throw and any helper exception both end here and return false.
                    SvLogger.Fatal(e, "GuildAddMember Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Inserts one row into contentionactivityguild with the user id, guild id, guild name and
        /// the current local time. It uses a built SQL statement through ExecuteNoQuery instead of
        /// a stored procedure, and returns false if the helper's result is nonzero or anything
        /// throws.
        /// </summary>
        public bool ContentionGuildAddLog(int userid, int guildid, string guildName)
        {
            lock (this)
            {
                try
                {
                    // The list is built in the same way as the other methods but is not passed to
                    // ExecuteNoQuery.
                    ArrayList array = new ArrayList();

                    // A null name becomes an empty string. Each backslash is then doubled, and
                    // each single quote becomes two quotes, so the name stays inside its quoted
                    // literal. For example, O'Neil becomes O''Neil.
                    string safeGuildName = (guildName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");

                    // Every value, including the ids, is written as a quoted text literal.
                    // CreateTime comes from DateTime.Now in its default culture-dependent text
                    // form.
                    int n = this._htdbf.ExecuteNoQuery("insert into contentionactivityguild(UserId,GuildId,GuildName,CreateTime) values('" + userid + "','" + guildid + "','" + safeGuildName + "','" + System.DateTime.Now + "')", string.Empty);

                    // As with the procedure calls, only a zero result from the helper counts as
                    // success here.
                    if (n != 0)
                    {
                        SvLogger.Error("ContentionGuildAddLog Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("ContentionGuildAddLog Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Every failure, including the thrown one above, is logged as Fatal and
                    // returned as false.
                    SvLogger.Fatal(e, "ContentionGuildAddLog Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Resolves a guild name to its id through xsp_GetGuildId by reading the first column of
        /// the first row. It returns 0 on a nonzero result, on no rows, and on any exception, so 0
        /// is the "not found or failed" value. For example, a first cell holding 42 returns 42.
        /// </summary>
        public int GuildGetIdFromName(string p)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildname", "string", p, false);
                    array.Add(storedProcedureParam);

                    // The name is bound as a "string" parameter named p_guildname, the same as in
                    // the by-name LoadGuildLite.
                    int n = _htdbf.ExecStoredProcedure("xsp_GetGuildId", ref array, ref dataTable, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GetGuildId Fail:{0}", _htdbf.GetLastError());
                        return 0;
                    }
                    // A null or empty table means no guild has that name, and the method returns 0
                    // without logging.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // Convert.ToInt32 accepts any numeric cell type. A DBNull cell throws
                        // InvalidCastException, which the catch below turns into 0.
                        int ret = Convert.ToInt32(dataTable.Rows[0][0]);

                        dataTable.Dispose();

                        return ret;
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (Exception e)
                {
                    // After the Fatal log, control falls through to the final return 0.
                    SvLogger.Fatal(e, "LoadGuildInvite Exception");
                }
                finally
                {
                }
            }
            return 0;
        }

        /// <summary>
        /// Files a user's request to join a guild through xsp_GuildAuditApply. The signature takes
        /// userid first, but the parameters are added guild first, matching the other guild-user
        /// procedures. It returns false on the special -9999 result, on other failures, or on an
        /// exception.
        /// </summary>
        public bool GuildAuditApply(int userid, int guildid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // Only the status code is returned; nothing is read back.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildAuditApply", ref array, string.Empty);
                    if (n != 0)
                    {
                        // As in GuildInvite, -9999 gives a quiet false with no log and no
                        // exception.
                        if (n == -9999) return false;
                        SvLogger.Error("xsp_GuildAuditApply Fail:{0}", _htdbf.GetLastError());
                        // Other nonzero codes are logged, then thrown and caught locally, so they
                        // also end as false.
                        throw new System.Exception("xsp_GuildAuditApply Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GuildAuditApply Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Removes a user's pending join request for a guild through xsp_GuildAuditRemove and
        /// returns true only on a zero result.
        /// </summary>
        public bool GuildAuditRemove(int guildid, int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    int n = _htdbf.ExecStoredProcedure("xsp_GuildAuditRemove", ref array, string.Empty);
                    if (n != 0)
                    {
                        // Here the quiet code is 1, not -9999: a result of 1 returns false without
                        // logging or throwing, while any other nonzero code is logged twice.
                        if (n == 1) return false;
                        SvLogger.Error("xsp_GuildAuditRemove Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildAuditRemove Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Catches both the local throw and helper exceptions, logs them as Fatal, and
                    // returns false.
                    SvLogger.Fatal(e, "GuildAuditRemove Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Creates a guild for userid with the given name, faction and guilderQQ value through
        /// xsp_GuildCreate, then maps the first returned row to a Guild. It returns null on the
        /// special -9999 result, on any other failure, when no row comes back, or when an exception
        /// occurs.
        /// </summary>
        public Guild GuildCreate(int userid, string name, int faction, string guilderQQ)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_name", "string", name, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_faction", "int", faction, false);
                    array.Add(storedProcedureParam);

                    // This parameter's name is passed as guilderQQ, without the p_ prefix the
                    // others use, and must match the procedure's parameter as written.
                    storedProcedureParam = _htdbf.GenStoredProcedureParam("guilderQQ", "string", guilderQQ, false);
                    array.Add(storedProcedureParam);

                    // This write procedure uses the overload with a result table, because the new
                    // guild's row is read back from it.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildCreate", ref array, ref dataTable, string.Empty);
                    if (n != 0)
                    {
                        // -9999 returns null quietly, the same shape of result as an empty table.
                        if (n == -9999) return null;
                        SvLogger.Error("xsp_GuildCreate Fail:{0}", _htdbf.GetLastError());
                        // Other nonzero codes are logged and thrown, and the catch below returns
                        // null for them.
                        throw new System.Exception("xsp_GuildCreate Fail");
                    }

                    // A zero status with no rows still yields null, so a null result does not
                    // prove the guild was not created.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // Only the first row is mapped into the returned Guild.
                        Guild ret = DataMapping.RowMapping<Guild>(dataTable.Rows[0]);
                        dataTable.Dispose();
                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // Unlike the load methods, the catch returns null directly instead of falling
                    // through.
                    SvLogger.Fatal(e, "GuildCreate Exception");
                    return null;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Sets a member's level in a guild through xsp_GuildChangeLevel and returns true only on a
        /// zero result. Any other code or exception is logged and returned as false.
        /// </summary>
        public bool GuildChangeLevel(int guildid, int userid, int level)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_level", "int", level, false);
                    array.Add(storedProcedureParam);

                    // The guild, user and level parameters were added in that order above.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildChangeLevel", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildChangeLevel Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildChangeLevel Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Both the local throw and helper exceptions end here with false.
                    SvLogger.Fatal(e, "GuildChangeLevel Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Runs xsp_GuildChangeChairman for a guild and user id pair and returns true only when the
        /// procedure returns 0.
        /// </summary>
        public bool GuildChangeChairman(int guildid, int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // No result table is requested; only the status code matters.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildChangeChairman", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildChangeChairman Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildChangeChairman Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Failures are logged as Fatal and returned as false; nothing is thrown to the
                    // caller.
                    SvLogger.Fatal(e, "GuildChangeChairman Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Runs xsp_GuildQuit for a guild and user pair and returns true only on a zero result.
        /// Every failure is logged twice and returned as false.
        /// </summary>
        public bool GuildQuit(int guildid, int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    array.Add(storedProcedureParam);

                    // The guild parameter is added first, then the user parameter, as in the other
                    // pair-keyed procedures.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildQuit", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildQuit Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildQuit Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // The Fatal log here also covers the exception thrown by this method for a
                    // nonzero result.
                    SvLogger.Fatal(e, "GuildQuit Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Writes a guild's name, brief and bulletin in one xsp_GuildModifyInfo call, keyed by
        /// guildid. It returns true only when the procedure returns 0.
        /// </summary>
        public bool GuildModifyInfo(int guildid, string name, string brief, string bulletin)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    // The three text values are each bound as "string" parameters, in name, brief,
                    // bulletin order; no length or null checks are made here.
                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_name", "string", name, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_brief", "string", brief, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_bulletin", "string", bulletin, false);
                    array.Add(storedProcedureParam);

                    // Success depends only on the procedure's status code.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildModifyInfo", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildModifyInfo Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildModifyInfo Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Any failure or exception is logged and returned as false.
                    SvLogger.Fatal(e, "GuildModifyInfo Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Adds a link of type dtype from guildid to relationid through xsp_GuildAddRelation. dtype
        /// is bound under the name p_type. It returns true only on a zero result.
        /// </summary>
        public bool GuildAddRelation(int guildid, int relationid, int dtype)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_relationid", "int", relationid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_type", "int", dtype, false);
                    array.Add(storedProcedureParam);

                    // All three int parameters are passed in guild, relation, type order.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildAddRelation", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildAddRelation Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildAddRelation Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // The local throw for a nonzero result and any helper exception both end here
                    // with false.
                    SvLogger.Fatal(e, "GuildAddRelation Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Removes a link through xsp_GuildRemoveRelation using the same three parameters as
        /// GuildAddRelation. It returns true only on a zero result.
        /// </summary>
        public bool GuildRemoveRelation(int guildid, int relationid, int dtype)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_relationid", "int", relationid, false);
                    array.Add(storedProcedureParam);

                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_type", "int", dtype, false);
                    array.Add(storedProcedureParam);

                    // A nonzero result is logged with the helper's last error and then thrown
                    // locally.
                    int n = _htdbf.ExecStoredProcedure("xsp_GuildRemoveRelation", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_GuildRemoveRelation Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_GuildRemoveRelation Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Converts every failure into a Fatal log entry and a false result.
                    SvLogger.Fatal(e, "GuildRemoveRelation Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Stores a guild's friend value and friend level through xsp_UpdateGuildElohimValue. It
        /// returns true only when the procedure returns 0, and false after logging on any other
        /// result or exception.
        /// </summary>
        public bool UpdateGuildElohimInfo(int guildid, long lFriendValue, int iFriendLev)
        {
            lock (this)
            {
                try
                {
                    ArrayList array = new ArrayList();

                    HTDBBaseFunc.StoredProcedureParam storedProcedureParam = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    array.Add(storedProcedureParam);

                    // The value is bound with the type string "bigint" rather than "int", matching
                    // its long parameter type.
                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_friendValue", "bigint", lFriendValue, false);
                    array.Add(storedProcedureParam);

                    // The level parameter's name is spelled p_freindLev and is passed to the
                    // procedure exactly as written.
                    storedProcedureParam = _htdbf.GenStoredProcedureParam("p_freindLev", "int", iFriendLev, false);
                    array.Add(storedProcedureParam);

                    // Success depends only on the procedure's status code.
                    int n = _htdbf.ExecStoredProcedure("xsp_UpdateGuildElohimValue", ref array, string.Empty);
                    if (n != 0)
                    {
                        SvLogger.Error("xsp_UpdateGuildElohimValue Fail:{0}", _htdbf.GetLastError());
                        throw new System.Exception("xsp_UpdateGuildElohimValue Fail");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // The Fatal log entry carries the procedure name rather than the method name,
                    // unlike the other catches in this file.
                    SvLogger.Fatal(e, "xsp_UpdateGuildElohimValue Exception");
                    return false;
                }
                finally
                {
                }
            }
        }

        #endregion
    }
}
