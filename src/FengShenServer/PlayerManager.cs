/*
 * Keeps the process-wide registry of online players. Each PlayerInfo is indexed by session ID, by
 * user ID and by lower-cased login name, and a separate table maps active sessions to a time.
 * OnLogin fills these tables and OnLogout empties them; OnLogout also queues the emperor for
 * offline sorting and stores a reward summary string. Lookups, counts and the tally by login-name
 * suffix read the session table, while two periodic passes walk every online player to keep
 * online-reward entries in step with the emperor's VIP level. PtCityFieldInfo is a city field
 * record with matching write and read routines.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using FengShenServer.Game;
using FengShenServer.Stat;
using FengShenProtocolServer;
using FengShenProtocolServer.LoginCallback;
using FengShenProtocolServer.GeneralCallback;
using QuestProtocolServer.QuestCallback;

namespace FengShenServer
{
    public class PlayerManager
    {
        #region 单件实例
        // 可以用这方式创建单例的前提是： happens-before. 含意是：该语句执行前发生的事情，对任何线程都是可见的
        // 那么在这里 _instance 对象，对各个线程来说都是可见的
        static PlayerManager _instance = new PlayerManager();
        public static PlayerManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// OnLogin and OnLogout keep these three lookup tables in step, so any new path that adds
        /// or removes a player must update all three.
        /// </summary>
        Hashtable _playerBySidList = new Hashtable();
        Hashtable _playerByUserIDList = new Hashtable();
        Hashtable _playerByLoginNameList = new Hashtable();
        //活跃的player会话ID列表(sessionid,tickcount)
        Hashtable _playerActiveList = new Hashtable();

        /// <summary>
        /// Only read in OnLogin, where an online count present as a key here suppresses the
        /// CoreSendRunning call.
        /// </summary>
        Dictionary<int, int> _runningSendList = new Dictionary<int, int>();


        long _PlayerDeelTimer = -1;

        /// <summary>
        /// Only incremented, once per OnLogin call, and never lowered by OnLogout.
        /// </summary>
        long _totalLoginedNum = 0;

        /// <summary>
        /// The session ID is set before indexing so that lookups by session return this same
        /// object. The Hashtable indexer replaces any existing entry under the same key, so a
        /// repeat login overwrites the entry rather than adding a second one.
        /// </summary>
        public void OnLogin(PlayerInfo player, short sessionID)
        {
            Singleton<GameStat>.Instance.LoginStat(player.LoginName, player.Password);
            player.SessionID = sessionID;

            _playerBySidList[sessionID] = player;
            _playerByUserIDList[player.UserID] = player;
            // Keys are lower-cased here, in GetPlayer(string) and in OnLogout, which makes name
            // lookups case-insensitive.
            _playerByLoginNameList[player.LoginName.ToLower()] = player;
            AddActivePlayer(sessionID);
            FengShenNetwork.Instance.OnChatLogin(player);

            player.LastTimlySaveTime = FengShenNetwork.Instance.GetTime();

            //记录玩家登陆
            _totalLoginedNum++;

            //如果玩家上线，要将自己从下线列表删除，否则排序会冲突
            if (player.Emperor != null)
                EmperorManager.Instance.DelDownPlayerSort(player.Emperor);

            // The count is taken after the new player is added. For example, the 20th concurrent
            // player gives 20 % 10 == 0, and CoreSendRunning is called unless 20 is a key in
            // _runningSendList.
            if (_playerBySidList.Count % 10 == 0)
            {
                if (!_runningSendList.ContainsKey(_playerBySidList.Count))
                    FengShenNetwork.Instance.CoreSendRunning();
            }
        }
        /// <summary>
        /// Returns false and changes nothing when the user ID is not online. Otherwise it removes
        /// the player from every table, detaches chat and, when an emperor exists, records the
        /// logout time and queues the emperor for offline sorting.
        /// </summary>
        public bool OnLogout(int userID, bool needSaveEmperor)
        {
            if (_playerByUserIDList.Contains(userID))
            {
                PlayerInfo player = GetPlayer(userID);
                Singleton<GameStat>.Instance.LogoutStat(player.LoginName, player.Password);

                _playerByUserIDList.Remove(userID);
                _playerByLoginNameList.Remove(player.LoginName.ToLower());
                // These removals must run before SessionID is reset to -1 below, since both of
                // them key on the current session.
                _playerBySidList.Remove(player.SessionID);
                DelNoActivePlayer(player.SessionID);
                player.SessionID = -1;
                FengShenNetwork.Instance.OnChatLogout(userID);

                //记录玩家下线
                if ( player.Emperor != null )
                {
                    player.Emperor.LogoutTime = FengShenNetwork.Instance.GetTime();
                    EmperorManager.Instance.AddDownPlayerSort(player.Emperor);
                }

                if (player.Emperor != null)
                {
                    player.Emperor.LogoutTime = FengShenNetwork.Instance.GetTime();
                    EmperorManager.Instance.AddDownPlayerSort(player.Emperor);
                    // Builds a local-clock timestamp followed by one value for each hortation
                    // entry keyed 1 to 5: 2 if that entry's ComHortation is 2, otherwise 1. For
                    // example, entries 2 and 4 marked 2 give the timestamp followed by ;1;2;1;2;1.
                    string CmdList = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                  
                    for (int i = 1; i < 6; i++)
                    {
                        LoginTimerHortation hortation = (LoginTimerHortation)player.HortationList[i];
                        if (hortation.ComHortation != 2)
                            CmdList = CmdList + ";" + 1;
                        else
                            CmdList = CmdList + ";" + hortation.ComHortation;
                    }

                    player.Emperor.HortationMessage = CmdList;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Records or refreshes the session's time from the network clock. This table is separate
        /// from the online tables, so DelNoActivePlayer can leave a session online but not active.
        /// </summary>
        public void AddActivePlayer(short sessionID)
        {
            _playerActiveList[sessionID] = FengShenNetwork.Instance.GetTime();
        }

        public void DelNoActivePlayer(short sessionID)
        {
            _playerActiveList.Remove(sessionID);
        }

        public PlayerInfo GetPlayer(int userID)
        {
            if (_playerByUserIDList.Contains(userID))
                return (PlayerInfo)_playerByUserIDList[userID];
            return null;
        }
        /// <summary>
        /// Lower-cases the argument to match the keys stored by OnLogin.
        /// </summary>
        public PlayerInfo GetPlayer(string loginname)
        {
            if (_playerByLoginNameList.Contains(loginname.ToLower()))
                return (PlayerInfo)_playerByLoginNameList[loginname.ToLower()];
            return null;
        }

        public PlayerInfo GetPlayer(short sessionID)
        {
            if (_playerBySidList.Contains(sessionID))
                return (PlayerInfo)_playerBySidList[sessionID];
            return null;
        }

        /// <summary>
        /// Returns the live session table itself, not a copy, so callers see later logins and
        /// logouts and must not change it without also updating the other tables.
        /// </summary>
        public Hashtable GetPlayerList()
        {
            return _playerBySidList;
        }
        public int GetOnlineCount()
        {
            return _playerBySidList.Count;
        }

        /// <summary>
        /// Counts online players by the Password field when the login name contains "@" followed by
        /// that value after its first character. Other players are counted under a fixed key. The
        /// output looks like "a=3,Calvilia=5".
        /// </summary>
        public string GetUnionOnlineCount()
        {
            // Each online player adds one to exactly one key, so the counts sum to GetOnlineCount.
            // Pairs appear in the dictionary's enumeration order.
            Dictionary<string, int> dicUnionCount = new Dictionary<string, int>();
            foreach (DictionaryEntry pe in _playerBySidList)
            {
                PlayerInfo player = (PlayerInfo)pe.Value;
                if (player.LoginName.IndexOf("@" + player.Password) > 0)
                {
                    if (dicUnionCount.ContainsKey(player.Password))
                        dicUnionCount[player.Password]+= 1 ;
                    else
                        dicUnionCount.Add(player.Password, 1);
                }
                else
                {
                    if (dicUnionCount.ContainsKey("Calvilia"))
                        dicUnionCount["Calvilia"] += 1;
                    else
                        dicUnionCount.Add("Calvilia", 1);
                }
            }

            string retString = "";
            foreach (KeyValuePair<string, int> one in dicUnionCount)
            {
                // Commas go only between pairs, so with no players online the result is an empty
                // string.
                if (retString != "")
                    retString += ",";
                retString += one.Key + "=" + one.Value.ToString();
            }
            return retString;
        }

        public long GetTotalLoginedNum()
        {
            return _totalLoginedNum;
        }

        public int GetActiveCount()
        {
            return _playerActiveList.Count;
        }

        public List<PlayerInfo> GetActiveList()
        {
            List<PlayerInfo> ret = new List<PlayerInfo>();

            // Sessions in the active table that have no matching online player are skipped rather
            // than returned as null.
            foreach (short sid in _playerActiveList.Keys)
            {
                PlayerInfo player = GetPlayer(sid);
                if (player != null)
                    ret.Add(player);
            }

            return ret;
        }

        //定时判断玩家的在线时间
        public void ModifyHortatiOnLine()
        {
            if (_playerBySidList.Count == 0)
                return;

            DateTime da = DateTime.Now;
          
            foreach (PlayerInfo _player in _playerBySidList.Values)
            {
                // IsChang is evaluated for every online player, but its result is acted on only
                // when the player has an emperor.
                int i = _player.IsChang(da);
                if (_player.Emperor != null)
                {
                    int vip = _player.Emperor.Vip();
                    // The flag limits the VIP-sync call to OnGetHortation to once per player,
                    // however many entries hold a stale VIP; every stale entry is still set to the
                    // current level.
                    bool IsUdVip = true;
                    foreach (LoginTimerHortation es1 in _player.HortationList.Values)
                    {
                        //贺礼VIP等级
                        if (es1.Vip != vip)
                        {
                            if (IsUdVip)
                            {
                                //在线奖励随VIP的变化而升级且发送消息到客户端
                                Singleton<QuestTable>.Instance.OnGetHortation(_player.SessionID);
                                IsUdVip = false;
                            }
                            es1.Vip = vip;
                        }
                    }
                    // This check is independent of the VIP sync, so a player can get two
                    // OnGetHortation calls in a single pass.
                    if (i == 1)
                    { 
                        //判断最新一晷已到消息
                        byte[]  sendMess = QuestProtocolServer.QuestCallback.SendCallback.UpdateHortationClue();
                        FengShenNetwork.Instance.SvSendMsg(_player.SessionID, sendMess);
                        Singleton<QuestTable>.Instance.OnGetHortation(_player.SessionID);
                    }
                    //判断玩家在线时间每晷长度已变化 
                    if (i == 2)
                    {
                        //在线时间每晷 长度已发生变化
                        
                        Singleton<QuestTable>.Instance.OnGetHortation(_player.SessionID);
                    }
                }
            }
        }

        //刷新玩家在线时间和在线时间每晷长度 （玩家VIP等级变化时执行 刷新）
        public void RefurbishHortation()
        {
            // Unlike ModifyHortatiOnLine, this pass resets the online position counters and sets
            // ComHortation to 1 on every hortation entry before syncing VIP levels.
            if (_playerBySidList.Count == 0)
                return;

            DateTime da = DateTime.Now;

            foreach (PlayerInfo _player in _playerBySidList.Values)
            {
                int i = _player.IsChang(da);
                if (_player.Emperor != null)
                {
                    int vip = _player.Emperor.Vip();
                    bool IsUdVip = true;
                    _player.NowOnLinePos = 0;
                    _player.TimeOverduePos = 0;
                    int OnTimeLine = ConfigInfo.Instance.HortatiOnLineSpeed;
                   

                    foreach (LoginTimerHortation es1 in _player.HortationList.Values)
                    {
                        es1.ComHortation = 1;
                        //贺礼VIP等级
                        if (es1.Vip != vip)
                        {
                            if (IsUdVip)
                            {
                                //在线奖励随VIP的变化而升级且发送消息到客户端
                             
                                Singleton<QuestTable>.Instance.OnGetHortation(_player.SessionID);
                              
                                IsUdVip = false;
                            }
                            es1.Vip = vip;
                         
                        }
                    }

                    //在线奖励随VIP的变化而升级且发送消息到客户端
                    Singleton<QuestTable>.Instance.OnGetHortation(_player.SessionID);
              
                    // After the unconditional reward refresh above, the emperor and city list is
                    // resent so the client sees the reset state.
                    FengShenNetwork.Instance.RefreshEmperorAndCityListToClient(_player);
                }
            }
        }



        #endregion
    }

    /// <summary>
    /// Write fixes the wire layout, and Read consumes the same eleven fields in the same order.
    /// Adding or reordering a field therefore needs the same change in both routines and in
    /// SendCallback's city message.
    /// </summary>
    public struct PtCityFieldInfo
    {
        public int PosX;
        public int PosY;
        public EnumMapFieldType FieldType;
        public byte Level;

        public EnumNamed AddResourceID;
        public byte AddRate;
        public String Speciality;

        public byte ResidenceArmyNum;

        public byte ResidenceGeneralNum;

        public EnumGatherStatus GatherStatus;
        public String GatherStartTime;

        // 序列化
        public static void Write(VirtualWorld.InStream ins,
                                        PtCityFieldInfo v)
        {
            // _X, _Y 纵横坐标
            ins.WriteInt(v.PosX);
            ins.WriteInt(v.PosY);

            // _FieldType 地形类型
            METHOD.EnumMapFieldType_Write(ins, v.FieldType);

            // _Level 等级
            ins.WriteByte(v.Level);

            // _AddResourceID 加成奖励资源ID
            METHOD.EnumNamed_Write(ins, v.AddResourceID);

            // _AddRate 加成比例
            ins.WriteByte(v.AddRate);

            // _Speciality 特产
            ins.WriteString(v.Speciality);

            // _ResidenceArmyNum 停扎普兵上限
            ins.WriteByte(v.ResidenceArmyNum);

            // _ResidenceGeneralNum 停扎武将上限
            ins.WriteByte(v.ResidenceGeneralNum);

            // _GatherStatus 采集状态
            METHOD.EnumGatherStatus_Write(ins, v.GatherStatus);

            // _GatherStartTime 采集开始时间
            ins.WriteString(v.GatherStartTime);
        }

        // 反序列化
        public static void Read(VirtualWorld.OutStream os,
                                       out PtCityFieldInfo v)
        {
            // Starts from a default value so the out parameter is assigned before its fields are
            // filled.
            v = new PtCityFieldInfo();

            v.PosX = os.ReadInt();
            v.PosY = os.ReadInt();
            METHOD.EnumMapFieldType_Read(os, out v.FieldType);
            v.Level = os.ReadByte();
            METHOD.EnumNamed_Read(os, out v.AddResourceID);
            v.AddRate = os.ReadByte();
            v.Speciality = os.ReadString();
            v.ResidenceArmyNum = os.ReadByte();
            v.ResidenceGeneralNum = os.ReadByte();
            METHOD.EnumGatherStatus_Read(os, out v.GatherStatus);
            v.GatherStartTime = os.ReadString();
        }
    };
}
