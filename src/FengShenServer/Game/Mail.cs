/*
 * Keeps in-memory inbox and sent-box caches for each user and serves the client's mail requests
 * against them. Every change is also written to the database through queued jobs. A user's box
 * counts as loaded only once LoadMail or LoadSendMail has stored a list under the user id, and
 * most handlers test ContainsKey first. GetLetters is the shared read path: it queues a
 * system-letter fetch, sorts the inbox newest first and deletes entries beyond about 50. Sending
 * and system-letter delivery change the caches only in AsyncQueue jobs that run after a save
 * succeeds, while reads, deletes and pickups change the cache first and then queue the database
 * work.
 */
using System;
using System.Data;
using System.Collections.Generic;
using ServerUtility;
using MailProtocolServer;
using MailCallback = MailProtocolServer.MailCallback;

namespace FengShenServer.Game
{
    /// <summary>
    /// Singleton mail service that also implements the protocol's request receiver. The On...
    /// handlers are called with the client's session id and resolve it to a PlayerInfo before
    /// touching any box; when no player is found they return without a reply.
    /// </summary>
    public class Mail : Singleton<Mail>, MailProtocolServer.MailRequest.IReceiveRequest
    {
        /// <summary>
        /// Passed around as the int type argument of GetLetters, Delete, OnReadMail and OnOpenBox.
        /// 0 selects the inbox and 1 the sent box; any other value matches neither branch in those
        /// methods.
        /// </summary>
        public enum MailBoxType
        {
            ReceiveBox = 0,     //收信箱(和数据库不相同)
            SendBox = 1         //发信箱(和数据库不相同)
        }

        /// <summary>
        /// Inbox cache keyed by user id; a key's presence is what marks the box as loaded. Notify,
        /// Send, the size check in OnSendMail and system-letter delivery all skip users without an
        /// entry.
        /// </summary>
        private Dictionary<int, List<Letter>> mailbox;
        /// <summary>
        /// Sent-box cache keyed by user id, holding PartialLetter summaries. When such a letter is
        /// read, its content is selected from the database rather than taken from here.
        /// </summary>
        private Dictionary<int, List<PartialLetter>> sendbox;
        /// <summary>
        /// Keys of the form userid_systemletterid, for example 1001_7. A key is added before a
        /// system letter's save is queued and removed by the job that caches the letter, so
        /// overlapping fetches do not queue the same letter twice.
        /// </summary>
        private HashSet<string> sysletterSaving = new HashSet<string>();     //保存中的系统邮件(用户id_系统邮件id)

        public Mail()
        {
            mailbox = new Dictionary<int, List<Letter>>();
            sendbox = new Dictionary<int, List<PartialLetter>>();
        }

        /// <summary>
        /// Installs a preloaded inbox list and replaces any existing entry. A null list becomes an
        /// empty one, so the user still counts as loaded.
        /// </summary>
        public void LoadMail(int userid, List<Letter> l)
        {
            if(l != null)
                mailbox[userid] = l;
            else
                mailbox[userid] = new List<Letter>();
        }

        /// <summary>
        /// Reads the inbox through DbAccess and stores it directly instead of going through the
        /// async pool. A null result is stored as an empty list, the same way as the overload
        /// above.
        /// </summary>
        public void LoadMail(int userid)
        {
            List<Letter> l = DbAccess.Instance.LoadMail(userid);
            if(l != null)
                mailbox[userid] = l;
            else
                mailbox[userid] = new List<Letter>();
        }

        /// <summary>
        /// Sent-box counterpart of LoadMail(int, List): replaces the entry and turns null into an
        /// empty list.
        /// </summary>
        public void LoadSendMail(int userid, List<PartialLetter> pl)
        {
            if(pl != null)
                sendbox[userid] = pl;
            else
                sendbox[userid] = new List<PartialLetter>();
        }

        /// <summary>
        /// Sent-box counterpart of the direct DbAccess load above.
        /// </summary>
        public void LoadSendMail(int userid)
        {
            List<PartialLetter> pl = DbAccess.Instance.LoadSendMail(userid);
            if(pl != null)
                sendbox[userid] = pl;
            else
                sendbox[userid] = new List<PartialLetter>();
        }

        /// <summary>
        /// 加载用户邮件信息
        /// </summary>
        /// <param name="player">用户信息</param>
        public void LoadMail(PlayerInfo player)
        {
            //数据未载入才载入
            if (!mailbox.ContainsKey(player.UserID))
            {
                // Box not cached yet: push a read job. OnLoadMailFinish gets the player back from
                // FinishParams[0] and fills both the cache and the load state.
                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenLoadMailItem(player.UserID, OnLoadMailFinish, new object[] { player });
                DbAccessPool.ReadDbAccess.Push(dbAccessItem);
            }
            else
            {
                // Already cached, so the load is reported as done at once and the unread count is
                // pushed, matching what the callback does after a fresh load.
                player.MailLoaded = (int)GamePlayer.MailLoadedState.Load_Success;
                Notify(player.UserID);
            }
        }

        private void OnLoadMailFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo user = (PlayerInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode == 0)
            {
                // Success is recorded before the data set is checked. If no table came back, the
                // method returns without creating a mailbox entry, so the box still counts as
                // unloaded and a later LoadMail queries again.
                user.MailLoaded = (int)GamePlayer.MailLoadedState.Load_Success;
                SvLogger.Debug("Mail Loaded : UserID = {0}, LoginName = {1}.", user.UserID, user.LoginName);
                DataSet set = dbAccessItem.OutDs;
                if (set == null || set.Tables.Count <= 0)
                    return;
                List<Letter> l = new List<Letter>();
                // Table 0 holds one row per letter. Table 1, when present, holds attachment rows
                // linked to a letter through their id column. Every letter scans every attachment
                // row, so 10 letters and 30 attachment rows take 300 comparisons.
                foreach (DataRow r in set.Tables[0].Rows)
                {
                    Letter letter = DataMapping.RowMapping<Letter>(r);
                    // Every letter gets a non-null attachment list, even when there is no
                    // attachment table, so later code can enumerate it without a null check.
                    letter.Attachments = new List<Attachment>();
                    if (set.Tables.Count > 1 && set.Tables[1].Rows.Count > 0)
                    {
                        foreach (DataRow r2 in set.Tables[1].Rows)
                        {
                            // Convert.ToInt32 reads the link column whatever numeric type the
                            // database returns for it.
                            if (Convert.ToInt32(r2["id"]) == letter.Id)
                            {
                                Attachment att = DataMapping.RowMapping<Attachment>(r2);
                                letter.Attachments.Add(att);
                            }
                        }
                    }
                    l.Add(letter);
                }

                if (l != null)
                {
                    // Replaces any existing list, then pushes the unread count if the player is
                    // online.
                    mailbox[user.UserID] = l;
                    Notify(user.UserID);
                }
                else
                    mailbox[user.UserID] = new List<Letter>();
                SvLogger.Debug("Mail Loaded Done : UserID = {0}, LoginName = {1}.", user.UserID, user.LoginName);
            }
            else
            {
                // On a database error no cache entry is written, so mailbox.ContainsKey stays
                // false for this user.
                user.MailLoaded = (int)GamePlayer.MailLoadedState.Load_Failed;
                SvLogger.Error("LoadMail Fail : UserID = {0}, LoginName = {1}, ErrCode = {2}, ErrMsg = {3}.", user.UserID, user.LoginName, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 加载用户发件箱邮件信息
        /// </summary>
        /// <param name="player">用户信息</param>
        public void LoadSendMail(PlayerInfo player)
        {
            //数据未载入才载入
            if (!sendbox.ContainsKey(player.UserID))
            {
                // Same pattern as the inbox load, but with no Notify call, because the sent box
                // has no unread count.
                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenLoadSendMailItem(player.UserID, OnLoadSendMailFinish, new object[] { player });
                DbAccessPool.ReadDbAccess.Push(dbAccessItem);
            }
            else
            {
                player.SendMailLoaded = (int)GamePlayer.MailLoadedState.Load_Success;
            }
        }

        private void OnLoadSendMailFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo user = (PlayerInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode == 0)
            {
                // As with the inbox, success is recorded before the result set is checked, and a
                // missing table leaves no cache entry.
                user.SendMailLoaded = (int)GamePlayer.MailLoadedState.Load_Success;
                SvLogger.Debug("SendMail Loaded : UserID = {0}, LoginName = {1}.", user.UserID, user.LoginName);

                DataSet set = dbAccessItem.OutDs;
                if (set == null || set.Tables.Count <= 0)
                    return;
                List<PartialLetter> l = new List<PartialLetter>();
                // Each row of table 0 maps to one PartialLetter. No attachment table is read for
                // the sent box.
                foreach (DataRow r in set.Tables[0].Rows)
                {
                    PartialLetter letter = DataMapping.RowMapping<PartialLetter>(r);
                    l.Add(letter);
                }

                if (l != null)
                {
                    sendbox[user.UserID] = l;
                }
                else
                    sendbox[user.UserID] = new List<PartialLetter>();
                SvLogger.Debug("SendMail Loaded Done : UserID = {0}, LoginName = {1}.", user.UserID, user.LoginName);
            }
            else
            {
                user.SendMailLoaded = (int)GamePlayer.MailLoadedState.Load_Failed;
                SvLogger.Error("LoadSendMail Fail : UserID = {0}, LoginName = {1}, ErrCode = {2}, ErrMsg = {3}.", user.UserID, user.LoginName, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Drops both cached boxes for a user. Clear runs before Remove, so any code still holding
        /// the old list sees it empty. A later load then fetches fresh data.
        /// </summary>
        public void DisposeUserMail(int userid)
        {
            if(mailbox.ContainsKey(userid))
            {
                mailbox[userid].Clear();
                mailbox.Remove(userid);
            }

            if (sendbox.ContainsKey(userid))
            {
                sendbox[userid].Clear();
                sendbox.Remove(userid);
            }
        }

        /// <summary>
        /// 新邮件提醒
        /// </summary>
        /// <param name="userid">用户id</param>
        public void Notify(int userid)
        {
            // Nothing is sent when no player is found for this id.
            PlayerInfo user = PlayerManager.Instance.GetPlayer(userid);
            if (user == null)
                return;
            int count = 0;
            if (mailbox.ContainsKey(userid))
            {
                // Going through GetLetters also queues a system-letter fetch and trims the inbox
                // past 50 entries. Only unread letters among the newest 50 are counted.
                List<Letter> l = GetLetters(userid, 0);
                if (l == null)
                    return;
                count = l.FindAll(delegate(Letter l1) { return l1.Status == (int)EnumLetterStatus.UnRead; }).Count;
            }
            if(count > 0)
            {
                // No message goes out when the count is zero.
                FengShenNetwork.Instance.SvSendMsg(user.SessionID, MailCallback.SendCallback.MailNotify(count));
            }
        }

        /// <summary>
        /// 发送多个邮件
        /// </summary>
        /// <param name="letters">邮件列表</param>
        /// <param name="isGuild">是否是公会邮件</param>
        /// <returns>true:发送成功,false:发送失败</returns>
        public bool Send(Letter[] letters, bool isGuild)
        {
            // Letters are sent one by one and only the last call's result is kept. An empty array
            // returns false, and a last letter with ReceiverId 0 returns false even when earlier
            // letters were queued.
            bool success = false;
            foreach (Letter letter in letters)
            {
                success = Send(letter, isGuild);
            }
            return success;
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="letter">邮件</param>
        /// <returns>true:发送成功,false:发送失败</returns>
        public bool Send(Letter letter)
        {
            // Personal-mail shortcut: isGuild is false, so a copy also goes to the sender's sent
            // box when that box is loaded.
            return Send(letter, false);
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="letter">邮件</param>
        /// <param name="isGuild">是否是公会邮件</param>
        /// <returns>true:发送成功,false:发送失败</returns>
        public bool Send(Letter letter, bool isGuild)
        {
            //收信人无效不做任何操作
            if (letter.ReceiverId == 0)
                return false;

            //敏感字过滤
            if (!DirtyWordsManager.Invaild && letter.Type != (int)EnumLetterType.System)
            {
                // Content and title are filtered in place on the caller's letter object.
                // System-type letters skip the filter.
                letter.Content = DirtyWordsManager.Instance.FilterDirtyWord(letter.Content);
                letter.Title = DirtyWordsManager.Instance.FilterDirtyWord(letter.Title);
            }

            // Status is forced to unread whatever the caller set.
            letter.Status = (int)EnumLetterStatus.UnRead;
            // The save runs later on the second database queue. Send returns true once the action
            // is pushed, so the caller is not told whether SaveMail succeeds.
            Action action = delegate()
            {
                //保存邮件
                bool ret = DbAccess.Instance.SaveMail(letter, !isGuild);
                //通知收信人
                if (ret)
                {
                    // Cache updates happen in an AsyncQueue job, and only after SaveMail returns
                    // true, so a failed save leaves both boxes untouched.
                    AsyncQueue.Instance.AddJob(delegate(object content)
                    {
                        if (mailbox.ContainsKey(letter.ReceiverId))
                        {
                            // Only a loaded inbox gets the letter. A receiver whose inbox is not
                            // cached sees it when the inbox is next loaded from the database.
                            mailbox[letter.ReceiverId].Add(letter);
                            Notify(letter.ReceiverId);
                        }
                        if (!isGuild)
                        {
                            //添加发件箱
                            if (sendbox.ContainsKey(letter.SenderId))
                            {
                                //存储邮件和发件箱不需要一样
                                sendbox[letter.SenderId].Add((PartialLetter)letter);
                            }
                        }
                    }
                    , null);
                }
            };
            DbAccessPool.SecdDbAccess.Push(action);
            return true;
        }

        /// <summary>
        /// Reports whether the user's cached inbox holds a letter whose SysId equals the given
        /// system letter id. For a user with no inbox entry the indexer throws, and the catch turns
        /// that into false.
        /// </summary>
        private bool HasSystemMail(int userid, int letterid)
        {
            try
            {
                List<Letter> lt = mailbox[userid];
                return lt.Exists(delegate(Letter l) { return l.SysId == letterid; });
            }
            catch
            {

            }
            return false;
        }

        public void GetSystemLetter(int userid)
        {
            // Loads all system letters. The user id travels in FinishParams[0] so the callback
            // knows whose inbox to fill.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenLoadSystemMailItem(OnGetSystemLetterFinish, new object[] { userid });
            DbAccessPool.SecdDbAccess.Push(dbAccessItem);
        }

        private void OnGetSystemLetterFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode == 0)
            {
                DataSet set = dbAccessItem.OutDs;
                // Nothing is delivered when the user's inbox is not cached, since the letters
                // would have nowhere to go and HasSystemMail could not check for duplicates.
                if (set == null || set.Tables.Count <= 0 || !mailbox.ContainsKey(userid))
                    return;
                List<SystemLetter> l = new List<SystemLetter>();
                foreach (DataRow r in set.Tables[0].Rows)
                {
                    l.Add(DataMapping.RowMapping<SystemLetter>(r));
                }

                foreach (SystemLetter letter in l)
                {
                    // SysId on a stored letter records which system letter it came from. That is
                    // what stops one system letter being delivered twice to the same mailbox. The
                    // check only sees letters already added to the cache, though; a letter still being
                    // saved is held in sysletterSaving, so a second fetch does not queue it again.
                    if (!HasSystemMail(userid, letter.ID))
                    {
                        // A letter is delivered only inside its window, inclusive at both ends,
                        // compared against local server time.
                        if ((letter.StartTime <= DateTime.Now) && (DateTime.Now <= letter.EndTime))
                        {
                            // Builds an inbox copy of the system letter: sender id 0 with the GM
                            // name, no fee, no attachments, and SysId pointing back at the source
                            // letter.
                            Letter L = new Letter();
                            L.SenderId = 0;
                            L.Sender = letter.GMName;
                            L.ReceiverId = userid;
                            L.Receiver = " ";
                            // A user without an emperor record is skipped for this letter, and a
                            // later fetch tries it again.
                            if (EmperorManager.Instance.GetEmperor(userid) != null)
                            {
                                L.Receiver = EmperorManager.Instance.GetEmperor(userid).EmperorName;
                            }
                            else
                            {
                                continue;
                            }
                            L.Title = letter.Title;
                            L.Content = letter.Contents;
                            L.Type = (int)EnumLetterType.System;
                            L.Status = (int)EnumLetterStatus.UnRead;
                            L.Time = DateTime.Now;
                            L.Fee = 0;
                            L.Attachments = new List<Attachment>();
                            L.SysId = letter.ID;
                            // HashSet.Add returns false when the key is already present, meaning
                            // an earlier fetch already queued this save, so the letter is skipped
                            // here.
                            if (!sysletterSaving.Add(userid + "_" + letter.ID))
                                continue;
                            Action action = delegate()
                            {
                                //保存邮件
                                bool ret = DbAccess.Instance.SaveMail(L, false);
                                //通知收信人
                                if (ret)
                                {
                                    AsyncQueue.Instance.AddJob(delegate(object content)
                                    {
                                        if (mailbox.ContainsKey(L.ReceiverId))
                                        {
                                            // Content is blanked before caching. OnReadMail
                                            // fetches the text from the database instead.
                                            L.Content = "";
                                            mailbox[L.ReceiverId].Add(L);
                                        }
                                        // The saving key is removed only in this job, which runs
                                        // only when SaveMail returned true. After a failed save
                                        // the key stays, and this system letter is not queued
                                        // again for the user while it remains.
                                        sysletterSaving.Remove(L.ReceiverId + "_" + L.SysId);
                                    }
                                    , null);
                                }
                            };
                            DbAccessPool.SecdDbAccess.Push(action);
                        }
                    }
                }
            }
            else
            {
                SvLogger.Error("LoadSysMail Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.", userid, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }


        /// <summary>
        /// 读邮件箱
        /// </summary>
        /// <param name="userid">用户id</param>
        /// <param name="type">读取的邮件箱（收信箱/发信箱）</param>
        /// <returns>邮件列表</returns>
        public List<Letter> GetLetters(int userid, int type)
        {
            // Ids past the limit are gathered first and deleted after the loops. Delete removes
            // entries from the very list being walked, and a removal inside the foreach over the
            // sent box would throw.
            List<int> list = new List<int>();       //存储超过50条的邮件，用于删除
            List<Letter> letters = null;
            if (type == (int)MailBoxType.ReceiveBox)
            {
                // Queues a system-letter fetch on every inbox read. Letters delivered by that
                // fetch arrive in later jobs, not in this call's result.
                GetSystemLetter(userid);
                if (!mailbox.ContainsKey(userid))
                    return null;
                List<Letter> l = mailbox[userid];
                if (l == null)
                    return null;
                // Sorts the cached list itself newest first, so index 50 onward are the oldest
                // letters. With 57 letters, the 7 oldest ids go into list.
                l.Sort(delegate(Letter l1, Letter l2) { return l2.Time.CompareTo(l1.Time); });
                //去除50条以外的邮件
                for (int i = 50; i < l.Count; i++)
                {
                    list.Add(l[i].Id);
                }
                // Only the first 50 entries of the cached list, sorted newest first above, are
                // returned. The ids past index 50 are collected in list so they can be deleted
                // below.
                letters = l.GetRange(0, Math.Min(50, l.Count));
            }
            else if (type == (int)MailBoxType.SendBox)
            {
                List<Letter> list2 = new List<Letter>();
                if (!sendbox.ContainsKey(userid))
                    return null;
                List<PartialLetter> l = sendbox[userid];
                if (l == null)
                    return null;
                foreach(PartialLetter pl in l)
                {
                    // The sent box is not sorted before this cut, and the test is Count > 50. The
                    // first 51 entries in cache order are kept and each later id is queued for
                    // deletion, so 60 entries lose 9.
                    if (list2.Count > 50)
                    {
                        list.Add(pl.Id);
                    }
                    else
                        list2.Add(new Letter(pl));
                }
                letters = list2;
            }

            foreach (int id in list)
            {
                // Every queued id is deleted from the box it was read from. Delete removes the
                // entry from whichever in-memory list matches the type and then queues the
                // database delete.
                Delete(userid, id, type);
            }

            // A type other than 0 or 1 reaches this point with letters still null.
            if (letters == null)
                return null;
            //按时间排序
            letters.Sort(delegate(Letter l1, Letter l2) { return l2.Time.CompareTo(l1.Time); });
            return letters;
        }

        /// <summary>
        /// 读邮件
        /// </summary>
        /// <param name="userid">用户id</param>
        /// <param name="letterid">邮件id</param>
        /// <param name="type">读取的邮件箱（收信箱/发信箱）</param>
        /// <returns>邮件</returns>
        public Letter Read(int userid, int letterid, MailBoxType type)
        {
            // Reading goes through GetLetters, so it also triggers the system-letter fetch and the
            // trim. For the inbox, the returned list holds the same Letter objects as the cache,
            // so a status change made by a caller sticks. Sent-box results are new Letter objects.
            List<Letter> letters = this.GetLetters(userid, (int)type);
            if (letters == null)
                return null;

            // Returns null when the id is not among the letters kept by GetLetters.
            int pos = letters.FindIndex(delegate(Letter l) { return l.Id == letterid; });
            if (pos < 0)
                return null;

            return letters[pos];
        }

        /// <summary>
        /// 删除邮件
        /// </summary>
        /// <param name="userid">用户id</param>
        /// <param name="letterids">多个邮件id</param>
        public void Delete(int userid, int[] letterids, int type)
        {
            // Per-id results are ignored, so unknown ids are simply skipped.
            foreach (int id in letterids)
            {
                Delete(userid, id, type);
            }
        }

        /// <summary>
        /// 删除邮件
        /// </summary>
        /// <param name="userid">用户id</param>
        /// <param name="letterid">邮件id</param>
        /// <returns>true:删除成功，false:删除失败</returns>
        public bool Delete(int userid, int letterid, int type)
        {
            // Memory is updated first and the database delete is queued afterwards with its final
            // flag set to true. If the box is not loaded or the id is missing, nothing is queued
            // and false is returned.
            if (type == (int)MailBoxType.ReceiveBox)
            {
                List<Letter> l;
                mailbox.TryGetValue(userid, out l);
                if (l == null)
                    return false;
                int idx = l.FindIndex(delegate(Letter letter) { return (letter.Id == letterid); });
                if (idx < 0)
                    return false;
                l.RemoveAt(idx);
                // FinishParams carry the user id and letter id, which OnDeleteMailFinish uses only
                // for its error log.
                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenDeleteMailItem(letterid, OnDeleteMailFinish, new object[] { userid, letterid }, true);
                DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                return true;
            }
            else if (type == (int)MailBoxType.SendBox)
            {
                List<PartialLetter> l;
                sendbox.TryGetValue(userid, out l);
                if (l == null)
                    return false;
                int idx = l.FindIndex(delegate(PartialLetter letter) { return (letter.Id == letterid); });
                if (idx < 0)
                    return false;
                l.RemoveAt(idx);
                // Uses the sent-box delete item, separate from the inbox one above, and does not
                // touch any inbox cache.
                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenDeleteSendMailItem(letterid, OnDeleteSendMailFinish, new object[] { userid, letterid }, true);
                DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                return true;
            }
            return false;
        }

        #region 保存邮件数据
        /// <summary>
        /// Delete callbacks only log failures; the in-memory removal already done in Delete is not
        /// rolled back.
        /// </summary>
        private void OnDeleteMailFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            int letterid = (int)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveDeleteMail Fail : UserID = {0}, MailID = {1}, ErrCode = {2}, ErrMsg = {3}.", userid, letterid, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        private void OnDeleteSendMailFinish(DbAccessItem dbAccessItem)
        {
            int userid = (int)dbAccessItem.FinishParams[0];
            int letterid = (int)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveDeleteSendMail Fail : UserID = {0}, MailID = {1}, ErrCode = {2}, ErrMsg = {3}.", userid, letterid, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        #endregion

        #region 系统邮件
        /// <summary>
        /// 向收信人发送系统邮件
        /// </summary>
        /// <param name="sender">系统</param>
        /// <param name="receiver">收信人</param>
        /// <param name="title">邮件标题</param>
        /// <param name="content">邮件内容</param>
        public void SendMail(EmperorInfo sender, EmperorInfo receiver, string title, string content)
        {
            // Builds a Normal-type letter between two emperors with no fee or attachments and
            // hands it to Send(letter). The dirty-word filter runs, and the sender's sent box gets
            // a copy when it is loaded.
            Letter letter = new Letter();
            letter.Sender = sender.EmperorName;
            letter.SenderId = sender.UserID;
            letter.Receiver = receiver.EmperorName;
            letter.ReceiverId = receiver.UserID;
            letter.Status = (int)EnumLetterStatus.UnRead;
            letter.Type = (int)EnumLetterType.Normal;
            letter.Title = title;
            letter.Content = content;
            letter.Time = DateTime.Now;
            letter.SysId = 0;
            letter.Fee = 0;
            letter.Attachments = new List<Attachment>();
            Send(letter);
        }
        #endregion

        /// <summary>
        /// 用户打开邮箱
        /// </summary>
        public void OnOpenBox(int Page, int Size, int Type, short sessionID)
        {
            PlayerInfo user = PlayerManager.Instance.GetPlayer(sessionID);
            if (user == null)
                return;
            SvLogger.Debug("OnOpenBox Start : UserID = {0}, LoginName = {1}, Page = {2}, Size = {3}, Type = {4}.", user.UserID, user.LoginName, Page, Size, Type);
            MailBox box = new MailBox();
            // When communication is switched off in config, an empty box with page and total 0 is
            // sent and no letters are read.
            if (ConfigInfo.Instance.ForbidCommunicate != 0)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.MailList(Type, 0, 0, box));
                SvLogger.Debug("OnOpenBox Fail : UserID = {0}, LoginName = {1}, Page = {2}, Size = {3}, Type = {4}, Reason = {5}.", user.UserID, user.LoginName, Page, Size, Type, "ForbidCommunicate");
                return;
            }
            int iPage = Page;
            int iType = Type;
            // The short session id is widened here and cast to ushort for the final send. Under
            // the default unchecked conversion, a negative short keeps the same 16 bits.
            int iSessionId = sessionID;
            int iTotal = 0;

            // For type 0 this is a copy of the newest 50 cached letters, and for type 1 it is a
            // new list. The RemoveAll below therefore never changes the cache.
            List<Letter> letters = GetLetters(user.UserID, Type);
            if (letters != null)
            {
                letters.RemoveAll(delegate(Letter l) { return l.Id == 0; });           //由于有删除邮件操作,可能存在空格Id为0,这里去除

                // A Size below 1 is raised to 1 so the page arithmetic never divides by zero.
                Size = Size <= 0 ? 1 : Size;

                if (letters == null || letters.Count == 0)
                {
                    FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.MailList(iType, 0, 0, box));
                    SvLogger.Debug("OnOpenBox Fail : UserID = {0}, LoginName = {1}, Page = {2}, Size = {3}, Type = {4}, Reason = {5}.", user.UserID, user.LoginName, Page, Size, Type, "List is empty");
                    return;
                }

                // Page count by ceiling division: 23 letters with Size 10 give 22 / 10 + 1 = 3
                // pages.
                iTotal = (letters.Count - 1) / Size + 1;
                if (iPage <= 0)
                    iPage = 1;
                int start = (iPage - 1) * Size;
                int end = start + Size - 1;
                // A page that runs past the end is clamped to the last page. With 23 letters and
                // Size 10, Page 3 or Page 5 both give end 22 and start 23 - 3 = 20. With 20
                // letters, Page 3 gives end 19 and start 20 - 10 = 10.
                if (end >= letters.Count)
                {
                    end = letters.Count - 1;
                    start = letters.Count - (letters.Count % Size == 0 ? Size : letters.Count % Size);
                }

                for (int i = start; i <= end; i++)
                {
                    Letter l = letters[i];
                    MailProtocolServer.Mail mailitem = new MailProtocolServer.Mail();
                    mailitem.MailId = l.Id;
                    // For the sent box the Sender fields carry the receiver, so the client shows
                    // the other party in both views.
                    if (iType == 1)
                    {
                        mailitem.Sender = l.Receiver;
                        mailitem.SenderId = l.ReceiverId;
                    }
                    else if (iType == 0)
                    {
                        mailitem.Sender = l.Sender;
                        mailitem.SenderId = l.SenderId;
                    }
                    mailitem.Title = l.Title;
                    // The time is sent as text in the server's current culture format.
                    mailitem.Time = l.Time.ToString();
                    mailitem.Type = (EnumLetterType)l.Type;
                    mailitem.Status = (EnumLetterStatus)l.Status;
                    mailitem.Fee = l.Fee;
                    // HasAtt only flags that attachments exist; their details go out when the
                    // letter is read.
                    mailitem.HasAtt = l.Attachments != null && l.Attachments.Count > 0;
                    box.Add(mailitem);
                }
            }
            // The reply echoes the requested Page, not the clamped iPage, together with the total
            // page count. For a type other than 0 or 1 the box is empty and the total is 0.
            FengShenNetwork.Instance.SvSendMsg((ushort)iSessionId, MailProtocolServer.MailCallback.SendCallback.MailList(iType, Page, iTotal, box));
            SvLogger.Debug("OnOpenBox Done : UserID = {0}, LoginName = {1}, Page = {2}, Size = {3}, Type = {4}, Number = {5}.", user.UserID, user.LoginName, Page, Size, Type, box.Count);
            // The operation log is written only on this path, not when communication is forbidden
            // or the list is empty.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(user.UserID, (int)UserOperDefines.Mail, "OpenBox", DateTime.Now);
        }

        /// <summary>
        /// 获取未读邮件
        /// </summary>
        /// <param name="sessionID"></param>
        public void OnGetRereadMail(short sessionID)
        {
            // Counts unread letters across the whole cached inbox, not just the newest 50, after
            // queuing a system-letter fetch, and sends the count to the session.
            PlayerInfo user = PlayerManager.Instance.GetPlayer(sessionID);
            if (user == null)
                return;
            SvLogger.Debug("OnGetRereadMail Start : UserID = {0}, LoginName = {1}", user.UserID, user.LoginName);
            List<int> list = new List<int>();       //存储超过50条的邮件，用于删除
            List<Letter> letters = new List<Letter>(); ;
            int Type = 0;  //只有收件箱，没有判断发件箱的条件，
            if (Type == (int)MailBoxType.ReceiveBox)
            {
                GetSystemLetter(user.UserID);
                // An inbox that is not loaded ends the request with no reply.
                if (!mailbox.ContainsKey(user.UserID))
                    return;
                List<Letter> l = mailbox[user.UserID];
                if (l == null)
                {
                    SvLogger.Debug("OnGetRereadMail fail : UserID = {0}, LoginName = {1},mailist.count = {2}.", user.UserID, user.LoginName, "0");
                    FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MailCallback.SendCallback.RereadMailResult(0));
                    return;
                }
                for (int i = 0; i < l.Count; i++)
                {
                    if (l[i].Status == (int)EnumLetterStatus.UnRead)
                    {
                        letters.Add(l[i]);
                    }
                }
            }
            if (letters == null)
            {
                SvLogger.Debug("OnGetRereadMail fail : UserID = {0}, LoginName = {1},outlist.count = {2}.", user.UserID, user.LoginName, "0");
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MailProtocolServer.MailCallback.SendCallback.RereadMailResult(0));
            }
            else
            {
                SvLogger.Debug("OnGetRereadMail Succ : UserID = {0}, LoginName = {1},outlist.cout = {2}.", user.UserID, user.LoginName, letters.Count);
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MailProtocolServer.MailCallback.SendCallback.RereadMailResult(letters.Count));
            }
            return;
        }

        /// <summary>
        /// 用户读邮件
        /// </summary>
        /// <param name="MailId">邮件id</param>
        public void OnReadMail(int MailId, int Type, short sessionID)
        {
            PlayerInfo user = PlayerManager.Instance.GetPlayer(sessionID);
            if (user == null)
                return;

            SvLogger.Debug("OnReadMail Start : UserID = {0}, LoginName = {1}, MailId = {2}, Type = {3}.", user.UserID, user.LoginName, MailId, Type);
            // The operation log is written before any check, so failed reads are logged too.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(user.UserID, (int)UserOperDefines.Mail, "ReadMail", DateTime.Now);
            int userid = user.UserID;
            string failType = "";

            // Failure codes logged below: the first digit is the box (1 inbox, 2 sent box, 3
            // unknown type), and the second digit is 1 for a box not loaded and 2 for an id not in
            // it. A failed read sends no reply to the client.
            if (Type == (int)MailBoxType.ReceiveBox)
            {
                if (mailbox.ContainsKey(userid))
                {
                    List<Letter> l = mailbox[userid];
                    Letter letter = null;
                    foreach (Letter l2 in l)
                    {
                        if (l2.Id == MailId)
                        {
                            letter = l2;
                            break;
                        }
                    }
                    if (letter != null)
                    {
                        // The status becomes Read in memory at once. The queued statement both
                        // saves it and selects the content, which the cache may lack, since system
                        // letters are cached with empty content.
                        letter.Status = (int)EnumLetterStatus.Read;
                        string sql = string.Format("update mail set status={0} where id={1};", letter.Status, MailId);
                        sql += string.Format("select content from mail where id={0};", MailId);
                        // FinishParams hold the user, mail id, box type and cached letter, read
                        // back by position in OnReadMailFinish.
                        DbAccessItem dbAccessItem = new DbAccessItem(sql, OnReadMailFinish, new object[] { user, MailId, Type, letter }, exclusive: true);
                        DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                        return;
                    }
                    else
                        failType = "12";
                }
                else
                    failType = "11";
            }
            else if (Type == (int)MailBoxType.SendBox)
            {
                if (sendbox.ContainsKey(userid))
                {
                    List<PartialLetter> l = sendbox[userid];
                    PartialLetter letter = null;
                    foreach (PartialLetter l2 in l)
                    {
                        if (l2.Id == MailId)
                        {
                            letter = l2;
                            break;
                        }
                    }
                    if (letter != null)
                    {
                        // Sent-box letters have no status to change, so only their content is
                        // selected, from the sent-box table.
                        string sql = string.Format("select content from mailsenderbox where id={0};", MailId);
                        DbAccessItem dbAccessItem = new DbAccessItem(sql, OnReadMailFinish, new object[] { user, MailId, Type, letter }, exclusive: true);
                        DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                        return;
                    }
                    else
                        failType = "22";
                }
                else
                    failType = "21";
            }
            else
                failType = "31";
            SvLogger.Debug("OnReadMail Fail : UserID = {0}, LoginName = {1}, MailId = {2}, Type = {3}, FailType = {4}.", user.UserID, user.LoginName, MailId, Type, failType);
        }

        private void OnReadMailFinish(DbAccessItem dbAccessItem)
        {
            // Runs when the queued read statement finishes. On a database error it logs and sends
            // nothing to the client.
            PlayerInfo user = (PlayerInfo)dbAccessItem.FinishParams[0];
            int mailid = (int)dbAccessItem.FinishParams[1];
            int type = (int)dbAccessItem.FinishParams[2];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("OnReadMail Fail : UserID = {0}, LoginName = {1}, MailId = {2}, Type = {3}, ErrCode = {4}, ErrMsg = {5}.", user.UserID, user.LoginName, mailid, type, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                return;
            }
            string content = "";
            // Content comes from the first cell of the first table and stays empty when no row
            // came back.
            if (dbAccessItem.OutDs != null && dbAccessItem.OutDs.Tables.Count > 0 && dbAccessItem.OutDs.Tables[0].Rows.Count > 0)
                content = ServerUtility.HTBaseFunc.NullToStr(dbAccessItem.OutDs.Tables[0].Rows[0][0]);
            MailProtocolServer.Letter letter = new MailProtocolServer.Letter();
            letter.Att = new MailProtocolServer.Attachments();
            Letter type0letter;
            if (type == (int)MailBoxType.ReceiveBox)
            {
                // FinishParams[3] holds a Letter for the inbox and a PartialLetter for the sent
                // box, so the cast has to follow the type.
                type0letter = (Letter)dbAccessItem.FinishParams[3];
                if (type0letter != null)
                {
                    letter.MailId = type0letter.Id;
                    letter.SenderId = type0letter.SenderId;
                    letter.Sender = type0letter.Sender;
                    letter.Status = (MailProtocolServer.EnumLetterStatus)type0letter.Status;//已读
                    letter.Time = type0letter.Time.ToString();
                    letter.Title = type0letter.Title;
                    letter.Type = (MailProtocolServer.EnumLetterType)type0letter.Type;
                    letter.Content = content;
                    letter.Fee = type0letter.Fee;
                    if (type0letter.Attachments != null)
                    {
                        foreach (Attachment att in type0letter.Attachments)
                        {
                            // Attachments whose id is unknown to GoodsManager are left out of the
                            // reply. Name and description come from the goods record.
                            GoodsInfo goods = GoodsManager.Instance.GetGoods(att.ItemId);
                            if (goods == null)
                                continue;
                            MailProtocolServer.Attachment att_out = new MailProtocolServer.Attachment();
                            att_out.ItemId = att.ItemId;
                            att_out.ItemCount = att.Count;
                            att_out.ItemName = goods.GoodsName;
                            att_out.ItemDesc = goods.Describe;
                            letter.Att.Add(att_out);
                        }
                    }
                }
            }
            else if (type == (int)MailBoxType.SendBox)
            {
                PartialLetter partialletter = (PartialLetter)dbAccessItem.FinishParams[3];
                if (partialletter != null)
                {
                    letter.MailId = partialletter.Id;
                    letter.SenderId = partialletter.SenderId;
                    letter.Sender = partialletter.Sender;
                    // Sent letters are always shown as read, normal type and fee 0, regardless of
                    // the stored entry.
                    letter.Status = MailProtocolServer.EnumLetterStatus.Read;
                    letter.Time = partialletter.Time.ToString();
                    letter.Title = partialletter.Title;
                    letter.Type = MailProtocolServer.EnumLetterType.Normal;
                    letter.Content = content;
                    letter.Fee = 0;
                }
            }

            // The reply goes to the SessionID of the PlayerInfo captured when the request was
            // made.
            FengShenNetwork.Instance.SvSendMsg(user.SessionID, MailProtocolServer.MailCallback.SendCallback.MailContent(type, letter));
            SvLogger.Debug("OnReadMail Done : UserID = {0}, LoginName = {1}, MailId = {2}, Type = {3}.", user.UserID, user.LoginName, mailid, type);
        }

        /// <summary>
        /// Reads through Read, so content comes from the cached letter, which is empty for cached
        /// system letters. A letter that is not found still gets a reply with an empty letter
        /// object.
        /// </summary>
        public void OnReadMail_old(int MailId, int Type, short sessionID)
        {
            PlayerInfo user = PlayerManager.Instance.GetPlayer(sessionID);
            if (user == null)
                return;

            int userid = user.UserID;
            Letter l;
            if (Type == (int)MailBoxType.ReceiveBox)
            {
                l = this.Read(userid, MailId, MailBoxType.ReceiveBox);
                if (l != null)
                {
                    l.Status = (int)MailProtocolServer.EnumLetterStatus.Read;
                    // Saves only the new status; OnSaveMailStatusFinish just logs failures.
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveMailStatusItem(MailId, l.Status, OnSaveMailStatusFinish, new object[] { MailId, l.Status }, true);
                    DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                }
            }
            else
            {
                l = this.Read(userid, MailId, MailBoxType.SendBox);
            }

            MailProtocolServer.Letter MLetter = new MailProtocolServer.Letter();
            MLetter.Att = new MailProtocolServer.Attachments();
            if (l != null)
            {
                MLetter.MailId = l.Id;
                MLetter.SenderId = l.SenderId;
                MLetter.Sender = l.Sender;
                MLetter.Status = (MailProtocolServer.EnumLetterStatus)l.Status;
                MLetter.Time = l.Time.ToString();
                MLetter.Title = l.Title;
                MLetter.Type = (MailProtocolServer.EnumLetterType)l.Type;
                MLetter.Content = l.Content;
                MLetter.Fee = l.Fee;
                if (l.Attachments != null)
                {
                    foreach (Attachment att in l.Attachments)
                    {
                        GoodsInfo goods = GoodsManager.Instance.GetGoods(att.ItemId);
                        if (goods == null)
                            continue;
                        MailProtocolServer.Attachment att_out = new MailProtocolServer.Attachment();
                        att_out.ItemId = att.ItemId;
                        att_out.ItemCount = att.Count;
                        att_out.ItemName = goods.GoodsName;
                        att_out.ItemDesc = goods.Describe;
                        MLetter.Att.Add(att_out);
                    }
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MailProtocolServer.MailCallback.SendCallback.MailContent(Type, MLetter));
        }
        private void OnSaveMailStatusFinish(DbAccessItem dbAccessItem)
        {
            int mailid = (int)dbAccessItem.FinishParams[0];
            EnumLetterStatus status = (EnumLetterStatus)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveMailStatus Fail : MailID = {0}, Status = {1}, ErrCode = {2}, ErrMsg = {3}.", mailid, status, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 用户删除邮件
        /// </summary>
        /// <param name="MailIds">邮件id列表</param>
        public void OnDeleteMail(MailIDList MailIds, int Type, short sessionID)
        {
            // Replies 0 whatever Delete returned for each id, so unknown ids or a box not loaded
            // still look like success to the client.
            PlayerInfo user = PlayerManager.Instance.GetPlayer(sessionID);
            if (user == null)
                return;
            SvLogger.Debug("OnDeleteMail Start : UserID = {0}, LoginName = {1}, DeleteNum = {2}, Type = {3}.", user.UserID, user.LoginName, MailIds.Count, Type);
            Singleton<StatDataAccess>.Instance.SaveOperationLog(user.UserID, (int)UserOperDefines.Mail, "DeleteMail", DateTime.Now);
            // The id list is copied into an int array so the array overload of Delete can walk it.
            int[] d = (int[])MailIds.ToArray(typeof(int));
            Delete(user.UserID, d, Type);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MailProtocolServer.MailCallback.SendCallback.DeleteMailResult(0));
            SvLogger.Debug("OnDeleteMail Done : UserID = {0}, LoginName = {1}, DeleteNum = {2}, Type = {3}.", user.UserID, user.LoginName, MailIds.Count, Type);
        }

        /// <summary>
        /// 用户发送邮件
        /// </summary>
        /// <param name="Receiver">收信人姓名</param>
        /// <param name="Title">邮件标题</param>
        /// <param name="Content">邮件内容</param>
        /// <param name="Fee">邮件费用</param>
        /// <param name="sessionID">session id</param>
        public void OnSendMail(string Receiver, string Title, string Content, EnumLetterType Type, int Fee, MailProtocolServer.UploadAttachments Att, bool UseGuild, short sessionID)
        {
            // Validates the request, builds one letter per receiver and passes them to Send. Reply
            // codes: -1 for a bad type, empty title, blacklist hit, unknown or NPC receiver, or a
            // false Send result; 2 for missing guild permission; 1 when the guild cost cannot be
            // paid; 3 when the receiver's inbox is full; 0 on success.
            PlayerInfo user = PlayerManager.Instance.GetPlayer(sessionID);
            if (user == null)
                return;
            //禁止设置成系统邮件，系统邮件由GM后台发出
            if (user.IsGM < 2 && Type == EnumLetterType.System)
            {
                // Players with IsGM below 2 may not send the System type, which would otherwise
                // skip the dirty-word filter in Send.
                FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult(-1));
                SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, -1, "EnumLetterType is vilid");
                return;
            }
            SvLogger.Debug("OnSendMail Start : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, Content = {7}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, Content);
            // The operation log is written after the type check but before every other check.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(user.UserID, (int)UserOperDefines.Mail, "SendMail", DateTime.Now);
            //验证数据有效性
            if (string.IsNullOrEmpty(Title))
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult(-1));
                SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, -1, "Title Cannot be empty");
                return;
            }
            else if (Singleton<FriendTable>.Instance.IsBlack(Receiver, user))
            {
                // IsBlack is called with the receiver name and the sender; a true result refuses
                // the mail.
                FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult(-1));
                SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, -1, "IsBlack");
                return;
            }
            List<Letter> list = new List<Letter>();

            //conclusion：根据收信人的个数生成出邮件
            //1、公会邮件：收信人个数=公会人数
            //2、个人邮件：收信人个数=1
            //3、GM邮件：规则同2（个人邮件）
            if (UseGuild)
            {
                //Check是否有权限
                if (!Singleton<GuildTable>.Instance.Check(user.UserID, (int)GuildOperateType.GuildMail))
                {
                    FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult(2));
                    SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, 2, "Check Fail");
                    return;
                }

                // Recipients come from the sender's guild member list. A null list ends the
                // request with a log line and no reply.
                List<Member> l = Singleton<GuildTable>.Instance.GetMemberList(user.UserID);

                if (l == null)
                {
                    SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, -1, "MemberList is null");
                    return;
                }

                //扣除公会邮件成本
                ErrInfo errRet = new ErrInfo();
                // The guild mail cost is taken from the sender's bag before any letter is built.
                // The amount comes from GetGoodsConsumeNum for goods cmid with argument 2.
                int cmid = 4914;
                GoodsInfo goods = GoodsManager.Instance.GetGoods(cmid);
                int ConsumeNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, (object)2);
                errRet = user.AsyncConsumeBagGoods(cmid, ConsumeNum, 0, "", true);
                if (errRet.ErrCode != 0)
                {
                    // errRet is adjusted here, but the client receives only code 1.
                    errRet.ErrCode += 10;
                    errRet.ErrMsg = String.Format(ResourceManager.GetString("ConsumeFail"), goods.GoodsName, errRet.ErrMsg);
                    FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult(1));
                    SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, CimeliaID = {7}, ConsumeNum = {8}, ErrCode = {9}, ErrMsg = {10}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, cmid, ConsumeNum, 1, "MemberList is null");
                    return;
                }

                // Members without an emperor record are skipped. The guild path has no inbox-size
                // check, and the sender gets a letter too if listed as a member.
                foreach (Member m in l)
                {
                    Letter letter = new Letter();
                    letter.ReceiverId = m.UserId;
                    EmperorInfo emp1 = EmperorManager.Instance.GetEmperor(letter.ReceiverId);
                    if (emp1 != null)
                    {
                        letter.Receiver = emp1.EmperorName;
                    }
                    else
                    {
                        continue;
                    }
                    list.Add(letter);
                }
            }
            else
            {
                Letter letter = new Letter();
                EmperorInfo emp = EmperorManager.Instance.GetEmperor(Receiver);
                // The receiver is looked up by name and must not be an NPC.
                if (emp != null && !emp.IsNPC)
                {
                    letter.ReceiverId = emp.UserID;
                }
                else
                {
                    FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult(-1));
                    SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, -1, "Receiver is null or npc");
                    return;
                }
                // The stored receiver name is the name the sender typed.
                letter.Receiver = Receiver;
                list.Add(letter);

                // The 100-letter cap is checked only when the receiver's inbox is cached, so a
                // cached inbox with 100 letters refuses with code 3, while an uncached inbox
                // accepts the letter.
                if (mailbox.ContainsKey(emp.UserID))
                {
                    int count = mailbox[emp.UserID].Count;
                    if (count >= 100)
                    {
                        FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult(3));
                        SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, 3, "Receiver's box is limited");
                        return;
                    }
                }
            }

            // Shared fields are filled after the receiver list is built, so every letter carries
            // the same title, content, type, fee and timestamp.
            foreach (Letter letter in list)
            {
                letter.Sender = user.Emperor.EmperorName;
                letter.SenderId = user.UserID;
                letter.Title = Title;
                letter.Content = Content;
                letter.Type = (int)Type;
                letter.Status = (int)EnumLetterStatus.UnRead;
                letter.Fee = Fee;
                letter.Time = DateTime.Now;
                letter.Attachments = new List<Attachment>();
                letter.SysId = 0;
            }

            // Send returns the result for the last letter only, so an empty guild list yields
            // false and reply -1. The reply goes out before any save has finished.
            bool ret = Send(list.ToArray(), UseGuild);
            FengShenNetwork.Instance.SvSendMsg(sessionID, MailProtocolServer.MailCallback.SendCallback.SendMailResult((ret == true) ? 0 : -1));

            if (ret)
            {
                SvLogger.Debug("OnSendMail Done : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild);
            }
            else SvLogger.Debug("OnSendMail Fail : UserID = {0}, LoginName = {1}, Receiver = {2}, Title = {3}, Type = {4}, Fee = {5}, UseGuild = {6}, ErrCode = {7}, ErrMsg = {8}.", user.UserID, user.LoginName, Receiver, Title, Type, Fee, UseGuild, ret, "Ret is false");
        }

        /// <summary>
        /// 用户提取附件
        /// </summary>
        /// <param name="MailId">邮件id</param>
        public void OnPick(int MailId, short sessionID)
        {
            // Takes attachments from an inbox letter found through Read, which also runs the
            // GetLetters side effects, so letters beyond the newest 50 cannot be picked.
            PlayerInfo user = PlayerManager.Instance.GetPlayer(sessionID);
            if (user == null)
                return;
            int userid = user.UserID;
            Letter l = this.Read(userid, MailId, MailBoxType.ReceiveBox);

            if (l != null)
            {
                // The status is set to Picked only in memory. No status save is queued here. The
                // attachments are cleared from memory and deleted from the database even when
                // the receipt fails for an item, so any item that could not be placed in the bag is
                // lost.
                l.Status = (int)EnumLetterStatus.Picked;

                //通知玩家得到附件
                if (l.Attachments != null)
                {
                    foreach (Attachment att in l.Attachments)
                    {
                        // Each item goes into the bag on its own. On success the client is told
                        // about the new item; on failure only a log line is written.
                        if (user.AsyncReceiptBagGoods(att.ItemId, att.Count, false, 5, false).ErrCode != 0)
                        {
                            SvLogger.Info("You can't get the attach to yourself, UserId = " + user.UserID.ToString());
                            continue;
                        }
                        SvLogger.Info("OnPick  Succ by id " + att.ItemId + ", UserId = " + user.UserID.ToString());
                        BagItem item = new BagItem();
                        item.ItemId = att.ItemId;
                        item.ItemCount = att.Count;
                        FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, Goods.GoodsCallback.SendCallback.AddItem(item));
                    }
                    l.Attachments.Clear();
                    // The database attachment delete is queued whenever the letter's list is
                    // non-null, even if that list was already empty.
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenDeleteMailAttachmentsItem(MailId, OnDeleteMailAttachmentsFinish, new object[] { MailId }, true);
                    DbAccessPool.SecdDbAccess.Push(dbAccessItem);
                }
            }
            // Replies 0 when the letter was found, even if no attachment could be received, and -1
            // otherwise.
            FengShenNetwork.Instance.SvSendMsg(sessionID, MailCallback.SendCallback.PickResult(l != null ? 0 : -1));
        }

        private void OnDeleteMailAttachmentsFinish(DbAccessItem dbAccessItem)
        {
            // The only parameter is the mail id, used solely for the error log.
            int mailid = (int)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveDeleteMailAttachments Fail : MailID = {0}, ErrCode = {1}, ErrMsg = {2}.", mailid, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
    }
}
