/*
 * Keeps three in-memory lists per player id: friends, blacklist, and a notify list of the ids to
 * message when that player goes online or offline. Lists are loaded on login through LoadUserList
 * or LoadFriendList, changed by the Add and Remove methods, and dropped by DisposeUserList. Each
 * change is applied in memory at once, and the matching database write is queued on
 * DbAccessPool.SecdDbAccess. The getters return null, the checks false, and the edit methods a
 * nonzero code when a player's lists are not loaded, so a player must be loaded before their lists
 * are edited.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FengShenServer;
using MiscProtocolServer.MiscCallback;
using ServerUtility;

namespace FengShenServer.Game {
    public class FriendTable : Singleton<FriendTable> {
        /// <summary>
        /// AddFriend rejects when either side already holds this many friends, AddBlack when the
        /// blacklist does.
        /// </summary>
        private const int MAX = 50;
        /// <summary>
        /// key==> playerid
        /// </summary>
        private Dictionary<int, List<int>> friendList;
        private Dictionary<int, List<int>> blackList;
        /// <summary>
        /// notifyList[x] holds the players to message when x's status changes; AddFriendForce and
        /// SubscribeNotifyList add a player to each friend's entry.
        /// </summary>
        private Dictionary<int, List<int>> notifyList;

        public FriendTable() {
            this.friendList = new Dictionary<int, List<int>>();
            this.blackList = new Dictionary<int, List<int>>();
            this.notifyList = new Dictionary<int, List<int>>();
        }

        #region 查询方法

        /// <summary>
        /// 加载好友包
        /// </summary>
        public void LoadFriendList(int userid, List<UserItem> uilist) {
            // Missing lists are created first so the Clear and Add calls below never hit a missing
            // key; an existing notify list is kept and only appended to.
            if (!this.friendList.ContainsKey(userid)) {
                this.friendList[userid] = new List<int>();
            }
            if (!this.blackList.ContainsKey(userid)) {
                this.blackList[userid] = new List<int>();
            }
            if (!this.notifyList.ContainsKey(userid)) {
                this.notifyList[userid] = new List<int>();
            }
            // A null item list leaves existing lists untouched; otherwise both are rebuilt, with
            // Type 0 items as friends and every other Type as blacklisted.
            if (uilist != null) {
                this.friendList[userid].Clear();
                this.blackList[userid].Clear();
                uilist.ForEach(delegate(UserItem ui) {
                    if (ui.Type == 0) {
                        this.friendList[userid].Add(ui.UId);
                        // Friends are also appended to this player's own notify list, so they are
                        // candidates for this player's status notices.
                        this.notifyList[userid].Add(ui.UId);
                    }
                    else {
                        this.blackList[userid].Add(ui.UId);
                    }
                });
                this.SubscribeNotifyList(userid);
            }
        }
        /// <summary>
        /// 加载好友包
        /// </summary>
        public void LoadFriendList(int userid) {
            // Reads the database directly instead of queuing the read as LoadUserList does.
            List<UserItem> uilist = DbAccess.Instance.LoadUserItem(userid);
            this.LoadFriendList(userid, uilist);
        }

        /// <summary>
        /// 根据socket对所有好友发送通知
        /// </summary>
        /// <param name="status">ONLINE OFFLINE</param>
        public void NotifyFriends(int userid, NotifyStatus status) {
            EmperorInfo ei = EmperorManager.Instance.GetEmperor(userid);
            // Nothing is sent without an emperor record, since the notice text needs the emperor
            // name.
            if (ei == null) return;
            List<int> uids = this.GetUserNotifyList(userid);
            if (uids != null) {
                string str = string.Format(ResourceManager.GetString("UserNotify"), ei.EmperorName, status == NotifyStatus.Online ? ResourceManager.GetString("UserOnline") : ResourceManager.GetString("UserOffline"));
                // RemoveAll edits the stored notify list itself, so unknown players and those with
                // a negative SessionID are dropped from it for good, not just skipped this time.
                uids.RemoveAll(delegate(int uid) {
                    PlayerInfo pi = PlayerManager.Instance.GetPlayer(uid);
                    return (pi == null || pi.SessionID < 0);
                });
                uids.ForEach(delegate(int uid) {
                    // Only mutual friends get the notice; an id on the notify list that is missing
                    // from either side's friend list is skipped.
                    if (Singleton<FriendTable>.Instance.IsFriend(userid, uid) && Singleton<FriendTable>.Instance.IsFriend(uid, userid)) {
                        PlayerInfo pi = PlayerManager.Instance.GetPlayer(uid);
                        FengShenNetwork.Instance.SvSendMsg(pi.SessionID, SendCallback.Notify(str));
                    }
                });
            }
        }


        /// <summary>
        /// 将用户加入其好友的通知列表（在他们上下线时通知他们的好友）
        /// </summary>
        public void SubscribeNotifyList(int userid) {
            // For each friend uid, adds userid to uid's notify list so userid hears about uid's
            // status. A friend with no notify list is skipped, and the Contains check prevents
            // duplicates.
            List<int> userlist = this.GetUserFriendList(userid);
            if (userlist != null) {
                userlist.ForEach(delegate(int uid) {
                    List<int> ids = this.GetUserNotifyList(uid);
                    if (ids != null && !ids.Contains(userid)) {
                        ids.Add(userid);
                    }
                });
            }
        }
        #endregion

        #region 用户管理api

        public void LoadUserList(int userid) {
            LoadUserList(userid, true);
        }
        /// <summary>
        /// 加载用户好友及黑名单列表
        /// </summary>
        public void LoadUserList(int userid, bool notify) {
            // If either list is missing, empty ones are created now and the stored items are read
            // on the SecdDbAccess queue; the result is applied through an AsyncQueue job.
            if (!this.friendList.ContainsKey(userid) || !this.blackList.ContainsKey(userid)) {
                if (!this.friendList.ContainsKey(userid)) {
                    this.friendList[userid] = new List<int>();
                }
                if (!this.blackList.ContainsKey(userid)) {
                    this.blackList[userid] = new List<int>();
                }
                Action ac = new Action(delegate {
                    List<UserItem> uilist = DbAccess.Instance.LoadUserItem(userid);
                    AsyncQueue.Instance.AddJob(delegate(object o) {
                        // The lists are checked again because DisposeUserList may have removed
                        // them while the read was pending; if so, the loaded items are discarded.
                        if (uilist != null && this.friendList.ContainsKey(userid) && this.blackList.ContainsKey(userid)) {
                            this.friendList[userid].Clear();
                            this.blackList[userid].Clear();
                            uilist.ForEach(delegate(UserItem ui) {
                                if (ui.Type == 0) {
                                    this.friendList[userid].Add(ui.UId);
                                }
                                else {
                                    this.blackList[userid].Add(ui.UId);
                                }
                            });
                            this.SubscribeNotifyList(userid);
                            if (notify) {
                                this.SendBlackList(userid);
                            }
                        }
                    }, null);
                });
                DbAccessPool.SecdDbAccess.Push(ac);
            }
            else {
                this.SubscribeNotifyList(userid);
                if (notify) {
                    this.SendBlackList(userid);
                }
            }
            // This runs before the deferred load fills the friend list, so on that path the mutual
            // check in NotifyFriends sees this player's friend list as it is now.
            if (notify) {
                this.NotifyFriends(userid, NotifyStatus.Online);
            }
        }
        private void SendBlackList(int userid) {
            PlayerInfo pi = PlayerManager.Instance.GetPlayer(userid);
            // Sends nothing to an unknown player or one with a negative SessionID.
            if (pi == null || pi.SessionID < 0) return;
            List<int> bklist = this.GetUserBlackList(userid);
            MiscProtocolServer.FItems items = new MiscProtocolServer.FItems();
            foreach (int uid in bklist) {
                MiscProtocolServer.FItem fi = new MiscProtocolServer.FItem();
                fi.Id = uid;
                EmperorInfo ei = EmperorManager.Instance.GetEmperor(uid);
                // Nick stays unset for ids with no emperor record; the id is still sent.
                if (ei != null) {
                    fi.Nick = ei.EmperorName;
                }
                items.Add(fi);
            }
            FengShenNetwork.Instance.SvSendMsg(pi.SessionID, SendCallback.AllBlackList(items));
        }
        /// <summary>
        /// notifyList is kept, so friends who subscribe to this player stay subscribed after
        /// logout; the offline notice is sent before the lists are removed.
        /// </summary>
        public void DisposeUserList(int userid) {
            this.NotifyFriends(userid, NotifyStatus.Offline);
            if (this.friendList.ContainsKey(userid)) {
                this.friendList.Remove(userid);
            }
            if (this.blackList.ContainsKey(userid)) {
                this.blackList.Remove(userid);
            }
        }

        /// <summary>
        /// 获取用户好友列表如果没有返回null
        /// </summary>
        public List<int> GetUserFriendList(int userid) {
            try {
                // A missing key makes the indexer throw KeyNotFoundException, which becomes null
                // here and in the two getters below.
                return this.friendList[userid];
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// 获取用户的黑名单列表如果没有返回null
        /// </summary>
        public List<int> GetUserBlackList(int userid) {
            try {
                return this.blackList[userid];
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// 获取用户需要通知其上下线的玩家列表如果没有返回null
        /// </summary>
        public List<int> GetUserNotifyList(int userid) {
            try {
                return this.notifyList[userid];
            }
            catch {
                return null;
            }
        }
        #endregion

        #region 修改好友黑名单列表的api

        /// <summary>
        /// 增加好友
        /// </summary>
        public int AddFriend(int userid, int uid) {
            // Return codes: 4 self-add, -1 either player not loaded, 3 either side at MAX, 1
            // blacklisted in either direction, 2 uid already in userid's list, 0 added.
            if (userid == uid) return 4;
            List<int> ulist = this.GetUserFriendList(userid);
            List<int> nlist = this.GetUserFriendList(uid);
            if (ulist == null || nlist == null) {
                return -1;
            }
            if (ulist.Count >= MAX || nlist.Count >= MAX) {
                return 3;
            }
            List<int> bklist1 = this.GetUserBlackList(userid);
            List<int> bklist2 = this.GetUserBlackList(uid);
            if ((bklist1 != null && bklist1.Contains(uid)) || (bklist2 != null && bklist2.Contains(userid))) {
                return 1;
            }

            // The reverse link is added when missing, so the friendship ends up mutual. If uid
            // already lists userid, only userid's side is added and 0 is returned; if both already
            // list each other, nothing changes and 2 is returned.
            if (!nlist.Contains(userid)) {
                this.AddFriendForce(uid, userid);
            }
            if (!ulist.Contains(uid)) {
                this.AddFriendForce(userid, uid);
                return 0;
            }
            else {
                return 2;
            }

        }
        /// <summary>
        /// Expects userid's friend list to be loaded, which AddFriend checks first. Creates uid's
        /// notify list if needed, messages uid when uid's SessionID is non-negative, and queues the
        /// database insert.
        /// </summary>
        private void AddFriendForce(int userid, int uid) {
            List<int> ulist = this.GetUserFriendList(userid);
            ulist.Add(uid);
            List<int> notifies = this.GetUserNotifyList(uid);
            if (notifies == null) {
                this.notifyList[uid] = new List<int>();
                notifies = this.GetUserNotifyList(uid);
            }
            if (!notifies.Contains(userid)) {
                notifies.Add(userid);
            }
            PlayerInfo fi = PlayerManager.Instance.GetPlayer(uid);
            if (fi != null && fi.SessionID >= 0) {
                FengShenServer.FengShenNetwork.Instance.SvSendMsg(fi.SessionID, MiscProtocolServer.MiscCallback.SendCallback.Notify(string.Format(ResourceManager.GetString("AddFriend"), FengShenServer.EmperorManager.Instance.GetEmperor(userid).EmperorName)));
            }
            Action ac = new Action(delegate {
                DbAccess.Instance.AddUserFriend(userid, uid);
            });
            DbAccessPool.SecdDbAccess.Push(ac);
        }
        /// <summary>
        /// 增加黑名单
        /// </summary>
        public int AddBlack(int userid, int uid) {
            // Return codes: 4 self, -1 blacklist not loaded, 3 at MAX, 1 uid is userid's friend, 2
            // already blacklisted, 0 added.
            if(userid == uid) return 4;
            List<int> ulist = this.GetUserBlackList(userid);
            if (ulist == null) {
                return -1;
            }
            if (ulist.Count >= MAX) {
                return 3;
            }
            List<int> nlist = this.GetUserFriendList(userid);
            // Only userid's own friend list is checked; uid may still list userid as a friend.
            if (nlist != null && nlist.Contains(uid)) {
                return 1;
            }
            if (!ulist.Contains(uid)) {
                ulist.Add(uid);

                Action ac = new Action(delegate {
                    DbAccess.Instance.AddUserBlack(userid, uid);
                });
                DbAccessPool.SecdDbAccess.Push(ac);

                return 0;
            }
            else {
                return 2;
            }
        }
        /// <summary>
        /// 删除好友
        /// </summary>
        public int RemoveFriend(int userid, int uid) {
            // Removes only userid's side and userid's entry in uid's notify list; uid's friend
            // list keeps userid. Returns 1 when uid is not listed or the list is not loaded.
            List<int> ulist = this.GetUserFriendList(userid);
            if (ulist != null && ulist.Contains(uid)) {
                ulist.Remove(uid);
                List<int> notifies = this.GetUserNotifyList(uid);
                if (notifies != null && notifies.Contains(userid)) {
                    notifies.Remove(userid);
                }
                Action ac = new Action(delegate {
                    DbAccess.Instance.RemoveUserItem(userid, uid);
                });
                DbAccessPool.SecdDbAccess.Push(ac);
                return 0;
            }
            else {
                return 1;
            }
        }
        /// <summary>
        /// 删除黑名单
        /// </summary>
        public int RemoveBlack(int userid, int uid) {
            List<int> ulist = this.GetUserBlackList(userid);
            if (ulist != null && ulist.Contains(uid)) {
                ulist.Remove(uid);

                Action ac = new Action(delegate {
                    // Uses the same database call as RemoveFriend, with no item type passed.
                    DbAccess.Instance.RemoveUserItem(userid, uid);
                });
                DbAccessPool.SecdDbAccess.Push(ac);

                return 0;
            }
            return 1;
        }
        #endregion

        #region 其他API

        /// <summary>
        /// 判断对方在不在自己黑名单上
        /// </summary>
        public bool IsBlack(int userid, int uid) {
            List<int> ulist = this.GetUserBlackList(userid);
            if (ulist == null) {
                return false;
            }
            return ulist.Contains(uid);

        }
        /// <summary>
        /// 判断对方在不在自己的好友列表上
        /// </summary>
        public bool IsFriend(int userid, int uid) {
            List<int> ulist = this.GetUserFriendList(userid);
            if (ulist == null) {
                return false;
            }
            return ulist.Contains(uid);

        }
        /// <summary>
        /// 判断self在不在"nick"的黑名单上
        /// </summary>
        public bool IsBlack(string nick, PlayerInfo self) {
            // Returns false when no emperor has this nick; otherwise checks for self's id on that
            // emperor's blacklist.
            EmperorInfo fei = EmperorManager.Instance.GetEmperor(nick);
            if (fei == null) return false;
            return this.IsBlack(fei.UserID, self.UserID);
        }
        #endregion

    }
}
