/*
 * Reads and writes player mail, system mail, quests and guilds through stored procedures, and maps
 * the result rows onto game objects with DataMapping.RowMapping. Each method builds an ArrayList
 * of parameters with _htdbf.GenStoredProcedureParam, runs one named procedure through
 * _htdbf.ExecStoredProcedure, and treats a nonzero return as failure, logging
 * _htdbf.GetLastError(). Every method holds lock(this) for its whole body, so calls on one
 * instance run one at a time and never interleave on the shared _htdbf. No exception leaves these
 * methods: loaders answer failure with null or 0, and writers throw inside their own try so that
 * their catch logs it and returns false. Results with several tables, for mail and guilds, are
 * read by table position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using FengShenServer.Game;
using ServerUtility;

namespace FengShenServer
{
    public partial class DbAccess
    {
        /// <summary>
        /// Returns the integer in the first cell of the first row that xsp_LoadUnreadMail gives for
        /// this user, with p_status fixed at 0. A failed call, an empty result and an exception all
        /// give 0, so a caller cannot tell a failure apart from a real result of 0.
        /// </summary>
        public int LoadUnreadMail(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arrayList.Add(parameter);
                    // The status filter is fixed at 0 here, and callers have no way to pass
                    // another status.
                    parameter = _htdbf.GenStoredProcedureParam("p_status", "int", 0, false);
                    arrayList.Add(parameter);

                    // ExecStoredProcedure gives 0 on success. Any other value is logged with the
                    // last error and answered with 0 rather than an exception.
                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadUnreadMail", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadUnreadMail Fail:{0}", _htdbf.GetLastError());
                        return 0;
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return 0;

                    dataTable.Dispose();
                    return Convert.ToInt32(dataTable.Rows[0][0]);
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadMail Exception");
                    return 0;
                }
            }
        }


        /// <summary>
        /// Builds the user's letters from two positional result tables of xsp_LoadMail. Table 0
        /// holds one row per letter, and table 1, when present, holds attachment rows that belong
        /// to a letter through their id column. Procedure failure, a result with no tables or an
        /// exception gives null, while a table 0 with no rows gives an empty list.
        /// </summary>
        public List<Letter> LoadMail(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataSet dataSet = new DataSet();
                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arrayList.Add(parameter);

                    // The DataSet overload is used so that letters and attachments come back from
                    // one call as separate tables.
                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadMail", ref arrayList, ref dataSet, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadMail Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }

                    if (dataSet == null || dataSet.Tables.Count <= 0)
                        return null;

                    List<Letter> letters = new List<Letter>();

                    foreach (DataRow letterData in dataSet.Tables[0].Rows)
                    {
                        Letter l = DataMapping.RowMapping<Letter>(letterData);
                        // Every letter gets a list, which stays empty when no attachment row
                        // matches, so callers can walk Attachments without a null check.
                        l.Attachments = new List<Attachment>();
                        // For each letter every attachment row is scanned and the rows whose id
                        // equals the letter's Id are kept. With 3 letters and 10 attachment rows
                        // that is 30 comparisons, and a row whose id matches no letter is never
                        // used.
                        if (dataSet.Tables.Count > 1 && dataSet.Tables[1].Rows.Count > 0)
                        {
                            foreach (DataRow attachmentData in dataSet.Tables[1].Rows)
                            {
                                if (Convert.ToInt32(attachmentData["id"]) == l.Id)
                                {
                                    Attachment a = DataMapping.RowMapping<Attachment>(attachmentData);
                                    l.Attachments.Add(a);
                                }
                            }
                        }
                        letters.Add(l);
                    }
                    dataSet.Dispose();
                    return letters;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadMail Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps each row of xsp_LoadSendMail to a PartialLetter. Unlike LoadMail, an empty result
        /// gives null rather than an empty list, so null here covers both no rows and a failure.
        /// </summary>
        public List<PartialLetter> LoadSendMail(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadSendMail", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadSendMail Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return null;

                    List<PartialLetter> letters = new List<PartialLetter>();

                    foreach (DataRow letterData in dataTable.Rows)
                    {
                        PartialLetter l = DataMapping.RowMapping<PartialLetter>(letterData);
                        letters.Add(l);
                    }
                    dataTable.Dispose();
                    return letters;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadSendMail Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks up sent mail by user and mail id and maps only the first returned row, so any
        /// extra rows are ignored. No row, a failure or an exception all give null.
        /// </summary>
        public PartialLetter GetSendMail(int userid, int mailid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_mailid", "int", mailid, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_GetSendMail", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_GetSendMail Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return null;

                    var letter = DataMapping.RowMapping<PartialLetter>(dataTable.Rows[0]);
                    dataTable.Dispose();
                    return letter;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetSendMail Exception");
                    return null;
                }
            }
        }




        /// <summary>
        /// Inserts the letter with xsp_SaveMail, takes the new id from the first cell of the first
        /// result row, writes it into l.Id and then saves each attachment under that id. The letter
        /// must be saved first because every attachment call needs the id it returns. An empty
        /// result returns false before any attachment is saved.
        /// </summary>
        public bool SaveMail(Letter l, bool needSendbox)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_senderid", "int", l.SenderId, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_sender", "string", l.Sender, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_receiverid", "int", l.ReceiverId, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_receiver", "string", l.Receiver, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_title", "string", l.Title, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_content", "string", l.Content, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_status", "int", l.Status, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_type", "int", l.Type, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_fee", "int", l.Fee, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_sysid", "int", l.SysId, false);
                    arrayList.Add(parameter);

                    // p_guild is 1 only when SenderId is nonzero and needSendbox is true. For
                    // example, SenderId 0 with needSendbox true gives 0, SenderId 42 with true
                    // gives 1, and SenderId 42 with false gives 0.
                    parameter = _htdbf.GenStoredProcedureParam("p_guild", "int", l.SenderId == 0 ? 0 : needSendbox ? 1 : 0, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_SaveMail", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_SaveMail Fail:{0}", _htdbf.GetLastError());
                        // The thrown exception is caught by this method's own catch, logged as
                        // Fatal and turned into a false return, so it never reaches the caller.
                        throw new Exception("xsp_SaveMail Fail");
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return false;

                    // The caller's Letter object is changed here. After this line l.Id holds the
                    // stored id even when a later attachment save makes the method return false.
                    l.Id = Convert.ToInt32(dataTable.Rows[0][0]);

                    // A null Attachments list and an empty one both save the letter alone and
                    // return true.
                    if (l.Attachments != null)
                        foreach (Attachment a in l.Attachments)
                        {
                            // The ArrayList that carried the letter's parameters is reused, so it
                            // is cleared before each attachment's three parameters are added.
                            // Without the clear, earlier parameters would be sent along again.
                            arrayList.Clear();
                            parameter = _htdbf.GenStoredProcedureParam("p_mailid", "int", l.Id, false);
                            arrayList.Add(parameter);

                            parameter = _htdbf.GenStoredProcedureParam("p_itemid", "int", a.ItemId, false);
                            arrayList.Add(parameter);

                            parameter = _htdbf.GenStoredProcedureParam("p_itemcount", "int", a.Count, false);
                            arrayList.Add(parameter);

                            retval = _htdbf.ExecStoredProcedure("xsp_SaveMailAttachments", ref arrayList, string.Empty);
                            // An attachment that fails to save stops the loop and the method
                            // returns false. The letter and any attachments saved before it stay
                            // stored.
                            if (retval != 0)
                            {
                                SvLogger.Error("xsp_SaveMailAttachments Fail:{0}", _htdbf.GetLastError());
                                throw new Exception("xsp_SaveMailAttachments Fail");
                            }
                        }


                    dataTable.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "SaveMail Exception");
                    return false;
                }
            }
        }


        /// <summary>
        /// Passes the mail id as p_id to xsp_DeleteMail and reads no result. Success therefore
        /// rests only on the procedure returning 0, and any other outcome is logged and returns
        /// false.
        /// </summary>
        public bool DeleteMail(int mailId)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_id", "int", mailId, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_DeleteMail", ref arrayList, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_DeleteMail Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_DeleteMail Fail");
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "DeleteMail Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Works like DeleteMail but calls xsp_DeleteSendMail, again with the id as p_id. It
        /// returns true whenever the procedure returns 0.
        /// </summary>
        public bool DeleteSendMail(int mailId)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_id", "int", mailId, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_DeleteSendMail", ref arrayList, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_DeleteSendMail Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_DeleteSendMail Fail");
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "DeleteSendMail Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Passes the mail id as p_id to xsp_DeleteMailAttachments, the same parameter name the
        /// delete calls above use. It returns true whenever the procedure returns 0.
        /// </summary>
        public bool DeleteMailAttachments(int mailId)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_id", "int", mailId, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_DeleteMailAttachments", ref arrayList, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_DeleteMailAttachments Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_DeleteMailAttachments Fail");
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "DeleteMailAttachments Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Passes mail id and status to xsp_SaveMailStatus. The result table is fetched but never
        /// read, so success depends only on the procedure's return value.
        /// </summary>
        public bool SaveMailStatus(int mailId, int status)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_id", "int", mailId, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_status", "int", status, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_SaveMailStatus", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_SaveMailStatus Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_SaveMailStatus Fail");
                    }
                    dataTable.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "SaveMailStatus Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads every SystemLetter row from xsp_LoadSysMail, which takes no parameters. An empty
        /// result and any failure both give null, since the failure thrown here is caught and
        /// logged below.
        /// </summary>
        public List<SystemLetter> LoadSystemMail()
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();
                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadSysMail", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadSysMail Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_LoadSysMail Fail");
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return null;

                    List<SystemLetter> l = new List<SystemLetter>();
                    foreach (DataRow letterData in dataTable.Rows)
                    {
                        l.Add(DataMapping.RowMapping<SystemLetter>(letterData));
                    }
                    dataTable.Dispose();
                    return l;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadSystemMail Exception");
                    return null;
                }
            }
        }


        /// <summary>
        /// Reports whether the first cell that xsp_GetUserSysMail returns for this user and sysId
        /// is above zero. A value of 1 gives true and 0 gives false, and an empty result or any
        /// failure also gives false.
        /// </summary>
        public bool HasSystemMail(int userId, int sysId)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_userid", "int", userId, false);
                    arrayList.Add(parameter);

                    parameter = _htdbf.GenStoredProcedureParam("p_sysid", "int", sysId, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_GetUserSysMail", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_GetUserSysMail Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetUserSysMail Fail");
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return false;

                    int count = Convert.ToInt32(dataTable.Rows[0][0]);
                    dataTable.Dispose();
                    return count > 0;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "HasSystemMail Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads every quest row from xsp_LoadQuest, then for each quest runs
        /// xsp_LoadQuestCondition with its Id and sorts the returned condition rows into three
        /// lists by type. That is one extra database call per quest while the lock is held, so 50
        /// quests mean 51 procedure calls.
        /// </summary>
        public List<Quest> LoadQuest()
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadQuest", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadQuest Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return null;

                    List<Quest> quests = new List<Quest>();
                    foreach (DataRow questdata in dataTable.Rows)
                    {
                        HTDBBaseFunc.StoredProcedureParam parameter;
                        Quest q = DataMapping.RowMapping<Quest>(questdata);
                        // The same ArrayList serves every quest's condition call, and clearing it
                        // drops the previous quest's p_questId before the new one is added.
                        arrayList.Clear();
                        parameter = _htdbf.GenStoredProcedureParam("p_questId", "int", q.Id, false);
                        arrayList.Add(parameter);
                        DataTable conditonData = new DataTable();
                        retval = _htdbf.ExecStoredProcedure("xsp_LoadQuestCondition", ref arrayList, ref conditonData, string.Empty);
                        // A failed condition query is only logged. The quest is still added to the
                        // result, and this method does not set its condition lists.
                        if (retval != 0)
                        {
                            SvLogger.Error("xsp_LoadQuestCondition Fail:{0}", _htdbf.GetLastError());
                        }

                        else if (conditonData != null && conditonData.Rows.Count > 0)
                        {
                            // The three lists are created only when condition rows exist, so a
                            // quest with no condition rows keeps whatever RowMapping gave those
                            // properties.
                            q.Preconditions = new List<Condition>();
                            q.Conditions = new List<Condition>();
                            q.Rewards = new List<Condition>();

                            foreach (DataRow condition in conditonData.Rows)
                            {
                                Condition cc = DataMapping.RowMapping<Condition>(condition);
                                // ConditionType.Award rows go to Preconditions, Finish rows go to
                                // Conditions and Reward rows go to Rewards. A row of any other
                                // type is mapped and then dropped.
                                switch (cc.Type)
                                {
                                    case ConditionType.Award:
                                        q.Preconditions.Add(cc);
                                        break;

                                    case ConditionType.Finish:
                                        q.Conditions.Add(cc);
                                        break;

                                    case ConditionType.Reward:
                                        q.Rewards.Add(cc);
                                        break;
                                }
                            }
                        }
                        quests.Add(q);
                    }

                    dataTable.Dispose();
                    return quests;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadQuest Exception");
                    return null;
                }
            }
        }


        /// <summary>
        /// Maps every row from xsp_LoadUserQuest to a UserQuest. Unlike most loaders here, a table
        /// with no rows gives an empty list rather than null, so null means only a failure, a null
        /// table or an exception.
        /// </summary>
        public List<UserQuest> LoadUserQuest(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_userId", "int", userid, false);
                    arrayList.Add(parameter);

                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadUserQuest", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadUserQuest Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }

                    if (dataTable == null)
                        return null;

                    List<UserQuest> quests = new List<UserQuest>();
                    foreach (DataRow questData in dataTable.Rows)
                    {
                        quests.Add(DataMapping.RowMapping<UserQuest>(questData));
                    }
                    dataTable.Dispose();
                    return quests;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadUserQuest Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Calls xsp_SaveUserQuest once per quest, each time with the same userid. An empty list
        /// makes no call and returns true, and a null list throws inside the try and returns false.
        /// A failure stops the loop and returns false, and quests saved before it are not rolled
        /// back here.
        /// </summary>
        public bool SaveUserQuest(int userid, List<UserQuest> quests)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();

                    foreach (UserQuest q in quests)
                    {
                        HTDBBaseFunc.StoredProcedureParam parameter;

                        // Clearing per quest means each call carries only this quest's eight
                        // parameters.
                        arrayList.Clear();
                        parameter = _htdbf.GenStoredProcedureParam("p_userId", "int", userid, false);
                        arrayList.Add(parameter);

                        parameter = _htdbf.GenStoredProcedureParam("p_questId", "int", q.QuestId, false);
                        arrayList.Add(parameter);

                        parameter = _htdbf.GenStoredProcedureParam("p_status", "int", q.Status, false);
                        arrayList.Add(parameter);

                        parameter = _htdbf.GenStoredProcedureParam("p_acceptTime", "datetime", q.AcceptTime, false);
                        arrayList.Add(parameter);

                        parameter = _htdbf.GenStoredProcedureParam("p_lastFinishTime", "datetime", q.LastFinishTime, false);
                        arrayList.Add(parameter);

                        parameter = _htdbf.GenStoredProcedureParam("p_finishCount", "int", q.FinishCount, false);
                        arrayList.Add(parameter);

                        parameter = _htdbf.GenStoredProcedureParam("p_lastFailTime", "datetime", q.LastFailTime, false);
                        arrayList.Add(parameter);

                        parameter = _htdbf.GenStoredProcedureParam("p_failCount", "int", q.FailCount, false);
                        arrayList.Add(parameter);

                        int retval = _htdbf.ExecStoredProcedure("xsp_SaveUserQuest", ref arrayList, string.Empty);
                        if (retval != 0)
                        {
                            SvLogger.Error("xsp_SaveUserQuest Fail:{0}", _htdbf.GetLastError());
                            throw new Exception("xsp_SaveUserQuest Fail");

                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "SaveUserQuest Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns only the Id of each row from xsp_LoadAllGuild, mapping each row to a full Guild
        /// just to read that Id. No rows, a failure or an exception give null.
        /// </summary>
        public List<int> LoadAllGuild()
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();
                    DataTable dataTable = new DataTable();

                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadAllGuild", ref arrayList, ref dataTable, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadAllGuild Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }

                    if (dataTable == null || dataTable.Rows.Count <= 0)
                        return null;

                    List<int> guilds = new List<int>();
                    foreach (DataRow guildData in dataTable.Rows)
                    {
                        Guild g = DataMapping.RowMapping<Guild>(guildData);
                        guilds.Add(g.Id);
                    }
                    dataTable.Dispose();
                    return guilds;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadAllGuild Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds one Guild from the positional tables of xsp_LoadGuild. Table 0 is the guild row,
        /// and later tables fill its relations, each read only when the DataSet has that many
        /// tables and the table has rows. Most collections are first set to an empty list, so a
        /// missing table leaves them empty rather than null. A failed call, a missing or empty
        /// table 0, or a first row that maps to Id 0 gives null.
        /// </summary>
        public Guild LoadGuild(int guildid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arrayList = new ArrayList();

                    DataSet dataSet = new DataSet();
                    HTDBBaseFunc.StoredProcedureParam parameter;
                    parameter = _htdbf.GenStoredProcedureParam("p_guildid", "int", guildid, false);
                    arrayList.Add(parameter);

                    // The DataSet overload returns all of the guild's tables from one call, so the
                    // table order is what ties each table to its property.
                    int retval = _htdbf.ExecStoredProcedure("xsp_LoadGuild", ref arrayList, ref dataSet, string.Empty);
                    if (retval != 0)
                    {
                        SvLogger.Error("xsp_LoadGuild Fail:{0}", _htdbf.GetLastError());
                        return null;
                    }

                    if (dataSet == null || dataSet.Tables.Count <= 0)
                        return null;

                    if (!(dataSet.Tables[0].Rows.Count > 0))
                        return null;

                    Guild guild = DataMapping.RowMapping<Guild>(dataSet.Tables[0].Rows[0]);
                    // A mapped Id of 0 counts as no guild, so such a row gives null instead of a
                    // partly built Guild.
                    if (guild.Id == 0)
                        return null;

                    guild.Friends = new List<GuildLite>();
                    if (dataSet.Tables.Count > 1 && dataSet.Tables[1].Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in dataSet.Tables[1].Rows)
                        {
                            GuildLite userfriend = DataMapping.RowMapping<GuildLite>(dataRow);
                            // Rows that map to an Id of 0 or below are skipped, and the neutral
                            // and enemy tables use the same filter.
                            if (userfriend.Id > 0)
                            {
                                guild.Friends.Add(userfriend);

                            }
                        }
                    }

                    guild.Neutrals = new List<GuildLite>();
                    // Table 2 fills Neutrals and table 3 fills Enemies in the same way that table
                    // 1 fills Friends.
                    if (dataSet.Tables.Count > 2 && dataSet.Tables[2].Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in dataSet.Tables[2].Rows)
                        {
                            GuildLite userfriend = DataMapping.RowMapping<GuildLite>(dataRow);
                            if (userfriend.Id > 0)
                            {
                                guild.Neutrals.Add(userfriend);

                            }
                        }
                    }

                    guild.Enemies = new List<GuildLite>();
                    if (dataSet.Tables.Count > 3 && dataSet.Tables[3].Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in dataSet.Tables[3].Rows)
                        {
                            GuildLite userfriend = DataMapping.RowMapping<GuildLite>(dataRow);
                            if (userfriend.Id > 0)
                            {
                                guild.Enemies.Add(userfriend);

                            }
                        }
                    }

                    guild.Members = new List<Member>();
                    if (dataSet.Tables.Count > 4 && dataSet.Tables[4].Rows.Count > 0)
                    {
                        foreach (DataRow memberData in dataSet.Tables[4].Rows)
                        {
                            // Each member row is mapped twice, once as the Member and once as its
                            // GuildContributor, so both objects read their columns from the same
                            // row.
                            Member user = DataMapping.RowMapping<Member>(memberData);
                            user.Contributor = DataMapping.RowMapping<GuildContributor>(memberData);
                            // Every member gets an empty history list here so the later history
                            // step can add to it.
                            user.ContributorHistory = new List<GuildContributorHistory>();
                            guild.Members.Add(user);

                        }
                    }

                    guild.Log = new List<GuildLog>();
                    if (dataSet.Tables.Count > 5 && dataSet.Tables[5].Rows.Count > 0)
                    {
                        int c = 0;
                        foreach (DataRow logData in dataSet.Tables[5].Rows)
                        {
                            // Only the first 5000 log rows are kept. c is 0 to 4999 while rows are
                            // added, and at the 5001st row c is 5000, so the test fails and the
                            // loop stops.
                            if (!(c++ < 5000)) break;
                            guild.Log.Add(DataMapping.RowMapping<GuildLog>(logData));
                        }
                    }

                    guild.Audits = new List<AuditItem>();
                    if (dataSet.Tables.Count > 6 && dataSet.Tables[6].Rows.Count > 0)
                    {
                        foreach (DataRow auditData in dataSet.Tables[6].Rows)
                        {
                            guild.Audits.Add(DataMapping.RowMapping<AuditItem>(auditData));
                        }
                    }

                    guild.Invites = new List<InviteItem>();
                    if (dataSet.Tables.Count > 7 && dataSet.Tables[7].Rows.Count > 0)
                    {
                        foreach (DataRow inviteData in dataSet.Tables[7].Rows)
                        {
                            guild.Invites.Add(DataMapping.RowMapping<InviteItem>(inviteData));
                        }
                    }

                    guild.Reports = new List<GuildReport>();
                    if (dataSet.Tables.Count > 8 && dataSet.Tables[8].Rows.Count > 0)
                    {
                        foreach (DataRow reportData in dataSet.Tables[8].Rows)
                        {
                            guild.Reports.Add(DataMapping.RowMapping<GuildReport>(reportData));
                        }
                    }

                    // Asset defaults to a new GuildAsset. When table 9 has rows, only its first
                    // row is used.
                    guild.Asset = new GuildAsset();
                    if (dataSet.Tables.Count > 9 && dataSet.Tables[9].Rows.Count > 0)
                    {
                        guild.Asset = DataMapping.RowMapping<GuildAsset>(dataSet.Tables[9].Rows[0]);
                    }

                    // Table 10 fills HRLog with one entry per row and applies no filter.
                    guild.HRLog = new List<GuildHRLog>();
                    if (dataSet.Tables.Count > 10 && dataSet.Tables[10].Rows.Count > 0)
                    {
                        foreach (DataRow memberData in dataSet.Tables[10].Rows)
                        {
                            guild.HRLog.Add(DataMapping.RowMapping<GuildHRLog>(memberData));

                        }
                    }

                    // Tables 11 and 12 both map to GuildManifest, so the only thing that decides
                    // whether a row lands in IncomeManifest or PayoutManifest is the table it came
                    // in.
                    guild.IncomeManifest = new List<GuildManifest>();
                    if (dataSet.Tables.Count > 11 && dataSet.Tables[11].Rows.Count > 0)
                    {
                        foreach (DataRow memberData in dataSet.Tables[11].Rows)
                        {
                            guild.IncomeManifest.Add(DataMapping.RowMapping<GuildManifest>(memberData));

                        }
                    }

                    guild.PayoutManifest = new List<GuildManifest>();
                    if (dataSet.Tables.Count > 12 && dataSet.Tables[12].Rows.Count > 0)
                    {
                        foreach (DataRow memberData in dataSet.Tables[12].Rows)
                        {
                            guild.PayoutManifest.Add(DataMapping.RowMapping<GuildManifest>(memberData));

                        }
                    }

                    if (dataSet.Tables.Count > 13 && dataSet.Tables[13].Rows.Count > 0)
                    {
                        foreach (DataRow memberData in dataSet.Tables[13].Rows)
                        {
                            GuildContributorHistory history = DataMapping.RowMapping<GuildContributorHistory>(memberData);
                            // History rows are attached by matching UserId to a member's UserId. This
                            // step must run after the members table has been read, and rows whose
                            // user is not among the members are dropped.
                            Member member = guild.Members.Find(m=>m.UserId==history.UserId);
                            if (member != null)
                            {
                                member.ContributorHistory.Add(history);
                            }
                        }
                    }

                    // Table 14 fills Skills with one GuildSkill per row.
                    guild.Skills = new List<GuildSkill>();
                    if (dataSet.Tables.Count > 14 && dataSet.Tables[14].Rows.Count > 0)
                    {
                        foreach (DataRow memberData in dataSet.Tables[14].Rows)
                        {
                            guild.Skills.Add(DataMapping.RowMapping<GuildSkill>(memberData));
                        }
                    }
                    //goods

                    if (dataSet.Tables.Count > 16 && dataSet.Tables[16].Rows.Count > 0)
                    {
                        // Each goods row from table 16 is mapped to GuildGoods and added to
                        // GoodsBag under its GoodsID. A row that maps to null is skipped.
                        foreach (DataRow goodsRow in dataSet.Tables[16].Rows)
                        {
                            GuildGoods gg=DataMapping.RowMapping<GuildGoods>(goodsRow);
                            if (gg != null) guild.GoodsBag.Add(gg.GoodsID, gg);
                        }
                    }
                    
                    dataSet.Dispose();
                    return guild;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadGuild Exception");
                    return null;
                }
            }
        }
    }
}
