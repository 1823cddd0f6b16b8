using System;
using System.Collections;
using ServerUtility;
using VirtualWorld;
using FengShenServer.Game;
using FengShenServer.Stat;
using LoginCallback = FengShenProtocolServer.LoginCallback.SendCallback;

namespace FengShenServer
{
    /// <summary>
    /// The login stage: account names, registration, login (with the per-user loads and the
    /// squeeze-out of an older session of the same account), logout, the first emperor and his
    /// first city, entering a city, the guide (induct) flags and the anti-addiction (PLC) report;
    /// and the map data around a position.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.LoginRequest.IReceiveRequest, FengShenProtocolServer.MapRequest.IReceiveRequest
    {
        /// <summary>
        /// The codes of the login-stage Fail replies. The procedures' own codes (login: 1 = no such
        /// account, 2 = wrong password; register: 1 = name exists; init emperor: 1 = name taken,
        /// 2 = emperor exists) pass through unchanged.
        /// </summary>
        private enum LoginErrCode
        {
            NoSuchAccount = 1,
            WrongPassword = 2,
            InvalidName = 10,
            InvalidPassword = 11,
            AlreadyLoggedIn = 12,
            ServerFull = 13,
            NotLoggedIn = 14,
            EmperorExists = 15,
            EmperorNameTaken = 16,
            NoFreeField = 17,
            NoEmperor = 18,
            NotYourCity = 19,
            InvalidCityName = 20,
            UnknownArea = 21,
            SignInFail = 22,
        }

        /// <summary>
        /// The longest login, emperor, city and flag name the tables keep (VARCHAR(50)).
        /// </summary>
        private const int MaxNameLength = 50;

        #region 帐号
        /// <summary>
        /// result: 0 = the name is free, 1 = taken (xsp_VerifyLoginName), 2 = not a valid name.
        /// </summary>
        public void OnVerifyLoginName(string loginName, short sessionID)
        {
            if (!ValidName(loginName))
            {
                SvSendMsg(sessionID, LoginCallback.OnVerifyLoginName(loginName, 2));
                return;
            }
            RunOnDbThen(delegate { return DbAccess.Instance.VerifyLoginName(loginName); },
                delegate(ErrInfo ei) { SvSendMsg(sessionID, LoginCallback.OnVerifyLoginName(loginName, ei.ErrCode)); });
        }

        public void OnPlayerRegister(PtMainRegisterInfo mainInfo, PtAttendRegisterInfo attendInfo, short sessionID)
        {
            string loginName = mainInfo.LoginName;
            if (!ValidName(loginName) || DirtyWordsManager.Instance.CheckDirtyWord(loginName))
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerRegisterFail((int)LoginErrCode.InvalidName, "Invalid login name.", loginName));
                return;
            }
            if (string.IsNullOrEmpty(mainInfo.Password) || mainInfo.Password.Length > 64)
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerRegisterFail((int)LoginErrCode.InvalidPassword, "Invalid password.", loginName));
                return;
            }
            RunOnDbThen(delegate
                {
                    return DbAccess.Instance.PlayerRegister(loginName, mainInfo.Password, attendInfo.Gender, attendInfo.Age,
                        attendInfo.Birthday ?? "", attendInfo.Constellation ?? "", attendInfo.BloodType ?? "",
                        attendInfo.BirthCity ?? "", attendInfo.BideCity ?? "");
                },
                delegate(ErrInfo ei)
                {
                    if (ei.ErrCode == 0)
                    {
                        Singleton<GameStat>.Instance.NewCharStat(loginName, mainInfo.Password);
                        Singleton<GameStat>.Instance.TotalCharStat(loginName, mainInfo.Password);
                        SvSendMsg(sessionID, LoginCallback.OnPlayerRegisterOK(loginName));
                    }
                    else
                        SvSendMsg(sessionID, LoginCallback.OnPlayerRegisterFail(ei.ErrCode, ei.ErrMsg, loginName));
                });
        }

        private static bool ValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Trim() == name && name.Length <= MaxNameLength;
        }

        /// <summary>
        /// Runs a synchronous DbAccess call on the read queue's worker and hands its result to
        /// done on the main loop.
        /// </summary>
        private void RunOnDbThen(System.Func<ErrInfo> work, System.Action<ErrInfo> done)
        {
            DbAccessPool.ReadDbAccess.Push(new FengShenServer.Game.Action(delegate
            {
                ErrInfo ei = work();
                AsyncQueue.Instance.AddJob(delegate(object o) { done(ei); }, null);
            }));
        }
        #endregion

        #region 登录
        /// <summary>
        /// The password is checked against the account of the game database
        /// (xsp_userLoginNewVerify; on a merged server xsp_userLoginNewVerifyMergerServer).
        /// </summary>
        public void OnPlayerLogin(string loginName, string password, short sessionID)
        {
            ErrInfo ei = CheckLoginRequest(loginName, sessionID);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerLoginFail(ei.ErrCode, ei.ErrMsg, loginName));
                return;
            }
            string ip = _socket != null ? (_socket.GetRemoteAddress(sessionID) ?? "") : "";
            object[] finishParam = new object[] { sessionID, loginName, ip, "", "" };
            DbAccessItem item;
            if (ConfigInfo.Instance.MergeServering == 1)
                item = DbAccessItemGen.Instance.GenPlayerLoginItem_verify_New(sessionID, loginName, password ?? "", ip, 0, OnPlayerLoginFinish, finishParam, false);
            else
                item = DbAccessItemGen.Instance.GenPlayerLoginItem_verifyNew(sessionID, loginName, password ?? "", ip, 0, "", OnPlayerLoginFinish, finishParam, false);
            DbAccessPool.MainDbAccess.Push(item);
        }

        /// <summary>
        /// The union (partner site) sign-in: loginName is the sign-in string the partner gives the
        /// client, "from=<partner tag>&key=<url-encoded cipher>" (as UnionDeal.Encrpytion makes
        /// it). UnionDeal opens the cipher with the partner's key from the union key file
        /// (Config/UnionKey.ini) into the account name, password, time and card id; a string older
        /// than ConfigInfo.iWebKeyValidTime minutes is refused. The web account service
        /// (Proc_Account_Check_New on the Web database) checks the account, then the game account
        /// follows the web one (xsp_UserLoginSystemAfterWebOK) and the login goes on as a normal
        /// one. The client then gets the sign-in key for the partner's pages.
        /// </summary>
        public void OnPlayerLoginTry(string loginName, short sessionID)
        {
            string tag = HTBaseFunc.GetParmStr(loginName ?? "", "&", "=", "from");
            string key = HTBaseFunc.GetParmStr(loginName ?? "", "&", "=", "key");
            string webUserID = "", name = "", password = "", cardID = "";
            DateTime loginTime = DateTime.MinValue;
            UnionDeal.Instance.SetIniFile(UnionKeyFile);
            bool fetched;
            try
            {
                // An unknown tag (no key), a key shorter than the string or a cipher that is not
                // base64 makes the decoding throw.
                fetched = tag != "" && key != "" && UnionDeal.Instance.Fetch(key, tag, out webUserID, out name, out password, out cardID, out loginTime);
            }
            catch (Exception)
            {
                fetched = false;
            }
            if (!fetched || name == "")
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerLoginFail((int)LoginErrCode.SignInFail, "Invalid sign-in string.", loginName ?? ""));
                return;
            }
            ErrInfo ei = CheckLoginRequest(name, sessionID);
            if (ei.ErrCode == 0 && Math.Abs((DateTime.UtcNow - loginTime).TotalMinutes) > ConfigInfo.Instance.iWebKeyValidTime)
                ei = new ErrInfo((int)LoginErrCode.SignInFail, "The sign-in string has expired.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerLoginFail(ei.ErrCode, ei.ErrMsg, name));
                return;
            }
            string randomKey = Guid.NewGuid().ToString("N");
            DbAccessPool.WebDbAccess.Push(DbAccessItemGen.Instance.GenWebUserLoginItem(name, password, ConfigInfo.Instance.OwnerName, randomKey,
                OnWebUserLoginFinish, new object[] { sessionID, name, webUserID, cardID, tag }, false));
        }

        /// <summary>
        /// The union key file, a stand-in for the partners' key list (section [List], partner tag =
        /// key).
        /// </summary>
        private const string UnionKeyFile = "Config/UnionKey.ini";

        /// <summary>
        /// The web account check's outputs, by position: RetPassword, NickName, [CardID | Age],
        /// Recommender, RetValue (0 = the account and password are right).
        /// </summary>
        private void OnWebUserLoginFinish(DbAccessItem dbAccessItem)
        {
            short sessionID = (short)dbAccessItem.FinishParams[0];
            string name = (string)dbAccessItem.FinishParams[1];
            ArrayList outs = dbAccessItem.SpParams;
            int retValue = dbAccessItem.Result.ErrCode != 0 ? dbAccessItem.Result.ErrCode
                : HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)outs[outs.Count - 1]).Value);
            if (retValue != 0)
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerLoginFail((int)LoginErrCode.SignInFail, "The web account check failed (" + retValue + ").", name));
                return;
            }
            string password = HTBaseFunc.NullToStr(((HTDBBaseFunc.StoredProcedureParam)outs[4]).Value).Trim();
            string recommender = HTBaseFunc.NullToStr(((HTDBBaseFunc.StoredProcedureParam)outs[outs.Count - 2]).Value).Trim();
            string cardID = (string)dbAccessItem.FinishParams[3];
            int age = 0;
            if (outs.Count == 9 && ConfigInfo.Instance.IsOccurCardID == 0 && HTBaseFunc.NullToStr(((HTDBBaseFunc.StoredProcedureParam)outs[6]).Value).Trim() != "")
                cardID = HTBaseFunc.NullToStr(((HTDBBaseFunc.StoredProcedureParam)outs[6]).Value).Trim();
            else if (outs.Count == 9 && ConfigInfo.Instance.IsOccurCardID == 2)
                age = HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)outs[6]).Value);
            string ip = _socket != null ? (_socket.GetRemoteAddress(sessionID) ?? "") : "";
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenPlayerLoginAfterWebOKItem(name, password, ip, recommender, age, cardID,
                OnPlayerLoginFinish, new object[] { sessionID, name, ip, (string)dbAccessItem.FinishParams[2], (string)dbAccessItem.FinishParams[4] }, false));
        }

        private ErrInfo CheckLoginRequest(string loginName, short sessionID)
        {
            if (!ValidName(loginName))
                return new ErrInfo((int)LoginErrCode.InvalidName, "Invalid login name.");
            if (PlayerManager.Instance.GetPlayer(sessionID) != null)
                return new ErrInfo((int)LoginErrCode.AlreadyLoggedIn, "This connection is logged in already.");
            if (PlayerManager.Instance.GetOnlineCount() >= ConfigInfo.Instance.MaxOnlineCount && PlayerManager.Instance.GetPlayer(loginName) == null)
                return new ErrInfo((int)LoginErrCode.ServerFull, "The server is full.");
            return new ErrInfo();
        }

        /// <summary>
        /// FinishParams: session, login name, address, web user id, union partner tag ("" for a
        /// game account login). The login procedures answer with the account row.
        /// </summary>
        private void OnPlayerLoginFinish(DbAccessItem dbAccessItem)
        {
            short sessionID = (short)dbAccessItem.FinishParams[0];
            string loginName = (string)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                ErrInfo ei = dbAccessItem.Result;
                if (ei.ErrCode == (int)LoginErrCode.NoSuchAccount)
                    ei.ErrMsg = "No such account.";
                else if (ei.ErrCode == (int)LoginErrCode.WrongPassword)
                    ei.ErrMsg = "Wrong password.";
                SvLogger.Info("PlayerLogin Fail : SessionID = {0}, LoginName = {1}, ErrCode = {2}, ErrMsg = {3}.", sessionID, loginName, ei.ErrCode, ei.ErrMsg);
                SvSendMsg(sessionID, LoginCallback.OnPlayerLoginFail(ei.ErrCode, ei.ErrMsg, loginName));
                return;
            }
            if (dbAccessItem.OutDs == null || dbAccessItem.OutDs.Tables.Count == 0 || dbAccessItem.OutDs.Tables[0].Rows.Count == 0)
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerLoginFail((int)LoginErrCode.NoSuchAccount, "No such account.", loginName));
                return;
            }
            PlayerInfo player = EmperorManager.Instance.ReadPlayerInfoForMergeServer(dbAccessItem.OutDs.Tables[0]);
            player.LoginIP = (string)dbAccessItem.FinishParams[2];
            player.WebUserID = (string)dbAccessItem.FinishParams[3];
            LoginPlayer(player, sessionID);
            string tag = (string)dbAccessItem.FinishParams[4];
            if (tag != "" && PlayerManager.Instance.GetPlayer(sessionID) == player)
                SvSendMsg(sessionID, LoginCallback.OnSendKeyToClient(UnionDeal.Instance.Encrpytion(tag, player.LoginName)));
        }

        /// <summary>
        /// The account is signed in: an older session of it is squeezed out, the player goes
        /// online, the client gets its account, and the player's data is loaded (guild, mail,
        /// friends, quests, reports, operations, bag goods and equipment); then either the emperor
        /// with his cities or the request to set up the first emperor.
        /// </summary>
        private void LoginPlayer(PlayerInfo player, short sessionID)
        {
            if (_socket == null || _socket.GetRemoteAddress(sessionID) == null)
            {
                // The client left while the account was checked: the session row is closed again.
                player.LoginTime = GetTime();
                DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenPlayerLogoutItem(sessionID, player, GetTime(), "", "Left before login finished", OnPlayerLogoutFinish, new object[] { player.UserID }, true));
                return;
            }
            if (PlayerManager.Instance.GetPlayer(sessionID) != null)
            {
                SvSendMsg(sessionID, LoginCallback.OnPlayerLoginFail((int)LoginErrCode.AlreadyLoggedIn, "This connection is logged in already.", player.LoginName));
                return;
            }
            PlayerInfo old = PlayerManager.Instance.GetPlayer(player.UserID);
            if (old != null)
            {
                short oldSessionID = old.SessionID;
                SvSendMsg(oldSessionID, LoginCallback.OnPlayerSqueezedOut());
                PlayerLogout(old, "Squeezed out");
                _socket.Close(oldSessionID);
            }

            player.LoginTime = GetTime();
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(player.UserID);
            if (emperor != null && !emperor.IsNPC)
            {
                player.Emperor = emperor;
                emperor.Age = player.Age;
                player.AddLoginTimerHortation();
            }
            PlayerManager.Instance.OnLogin(player, sessionID);
            SvLogger.Info("PlayerLogin Succ : SessionID = {0}, UserID = {1}, LoginName = {2}.", sessionID, player.UserID, player.LoginName);

            SvSendMsg(sessionID, LoginCallback.OnPlayerLoginOK(ConvertPlayerInfo(player), _chatServerAddress, _chatServerPort,
                GetTime().ToString("yyyy-MM-dd HH:mm:ss"), player.Emperor != null ? player.Emperor.Vip() : 0));

            Singleton<GuildTable>.Instance.LoadUserGuild(player);
            Singleton<Mail>.Instance.LoadMail(player);
            Singleton<Mail>.Instance.LoadSendMail(player);
            Singleton<FriendTable>.Instance.LoadUserList(player.UserID);
            Singleton<QuestTable>.Instance.LoadUserQuests(player);
            Singleton<ReportTable>.Instance.LoadUserReports(player);
            OperateManager.Instance.LoadOperate(player.UserID);
            player.LoadBagGoods();
            player.LoadBagEquip();
            BulletinManager.Instance.SendLoginBulletin(player);

            if (player.Emperor == null)
                SvSendMsg(sessionID, LoginCallback.NeedInitEmperor(0, "", 0, 0, 0, "", GetAreaList()));
            else
            {
                SendPLCMessageIn(player);
                RefreshEmperorAndCityListToClient(player);
            }
        }

        private PtPlayerInfo ConvertPlayerInfo(PlayerInfo player)
        {
            PtPlayerInfo pt = new PtPlayerInfo();
            pt.UserID = player.UserID;
            pt.LoginName = player.LoginName;
            pt.Gender = player.Gender;
            pt.Money = player.Money;
            pt.GiftCertificate = player.GiftCertificate;
            pt.Age = player.Age;
            pt.Birthday = player.Birthday;
            pt.Constellation = player.Constellation;
            pt.BloodType = player.BloodType;
            pt.BirthCity = player.BirthCity;
            pt.BideCity = player.BideCity;
            pt.OnlineTime = (int)player.OnlineTime;
            pt.WebUserID = player.WebUserID;
            pt.IsGM = player.IsGM;
            return pt;
        }

        /// <summary>
        /// The areas of the map with their emperors and cities, from which a new player picks the
        /// area of his first city.
        /// </summary>
        private PtAreaList GetAreaList()
        {
            PtAreaList list = new PtAreaList();
            foreach (FieldAreaInfo area in MapManager.Instance.GetAreaList())
            {
                PtAreaInfo pt = new PtAreaInfo();
                pt.Area = area.Area;
                pt.MaleEmperorCount = area.MaleEmperorList.Count;
                pt.FemaleEmperorCount = area.FemaleEmperorList.Count;
                pt.FlatCount = area.FlatList.Count;
                pt.CityCount = area.CityList.Count;
                pt.FamousCityCount = area.FamousCityList.Count;
                list.Add(pt);
            }
            return list;
        }
        #endregion

        #region 登出
        public void OnPlayerLogout(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player != null)
                PlayerLogout(player, "Logout");
        }

        /// <summary>
        /// Shared by the logout request, a lost connection and the squeeze-out: the player goes
        /// offline, his unsaved operations, the session (with the city guards' experience) and
        /// his emperor are saved, and his loaded data is released. The emperor stays loaded, as
        /// every emperor is from start-up on (EmperorManager.InitForLaunchAll): the world (map,
        /// armies, ranks) keeps using him while he is offline.
        /// </summary>
        public void PlayerLogout(PlayerInfo player, string remark)
        {
            short sessionID = player.SessionID;
            int userID = player.UserID;
            DateTime now = GetTime();
            if (!PlayerManager.Instance.OnLogout(userID, true))
                return;

            OperateInfo[] operates = OperateManager.Instance.CopyOperateList(userID);
            if (operates != null)
            {
                ArrayList items = new ArrayList();
                foreach (OperateInfo operate in operates)
                {
                    if (!operate.Saved)
                        items.Add(DbAccessItemGen.Instance.GenSavePlayerOperateItem(player, operate, OnSavePlayerOperateFinish, new object[] { operate }, true));
                }
                if (items.Count > 0)
                    DbAccessPool.MainDbAccess.Push(items);
            }

            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenPlayerLogoutItem(sessionID, player, now,
                GetCityGuardExpStr(player.Emperor), remark, OnPlayerLogoutFinish, new object[] { userID }, true));
            if (player.Emperor != null)
            {
                SendPLCMessageOut(player, sessionID);
                EmperorManager.Instance.DealSaveEmperorInfo(player.Emperor, false);
            }

            Singleton<GuildTable>.Instance.DisposeUserGuild(userID);
            Singleton<Mail>.Instance.DisposeUserMail(userID);
            Singleton<FriendTable>.Instance.DisposeUserList(userID);
            Singleton<QuestTable>.Instance.DisposeUserQuests(userID);
            Singleton<ReportTable>.Instance.DisposeUserReports(userID);
            OperateManager.Instance.DisposeUserOperate(userID);
            SvLogger.Info("PlayerLogout : UserID = {0}, LoginName = {1}, Remark = {2}.", userID, player.LoginName, remark);
        }

        /// <summary>
        /// "GeneralName=CurrExp;..." of the guards of the emperor's cities (xsp_UserLogoutSystem).
        /// </summary>
        private static string GetCityGuardExpStr(EmperorInfo emperor)
        {
            string str = "";
            if (emperor == null || emperor.CityList == null)
                return str;
            foreach (PlayerCityInfo city in emperor.CityList.Values)
            {
                GeneralInfo guard = city.GetCityGuard();
                if (guard == null)
                    continue;
                if (str != "")
                    str += ";";
                str += guard.Name + "=" + guard.CurrExp;
            }
            return str;
        }

        private void OnSavePlayerOperateFinish(DbAccessItem dbAccessItem)
        {
            OperateInfo operate = (OperateInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode == 0)
                operate.Saved = true;
            else
                SvLogger.Error("SavePlayerOperate Fail : UserID = {0}, OperateID = {1}, ErrCode = {2}, ErrMsg = {3}.", operate.UserID, operate.OperateID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        private void OnPlayerLogoutFinish(DbAccessItem dbAccessItem)
        {
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("PlayerLogout Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.", dbAccessItem.FinishParams[0], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }
        #endregion

        #region 初始化帝王
        /// <summary>
        /// The player's emperor and his first (main) city on a free flat field of the chosen area
        /// (any area when none is named), with the emperor himself as the city's guard general
        /// (ConfigInfo.InitSelfAsGeneralData by profession). The emperor is saved first; the city,
        /// its resources and the general follow once the name is confirmed free.
        /// </summary>
        public void OnInitEmperor(string emperorName, byte gender, int icon, byte camp, string flagName, string area, string cityName, byte professionType, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            ErrInfo ei = CheckInitEmperor(player, emperorName, flagName, area, cityName);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, LoginCallback.OnInitEmperorFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            MapFieldInfo field = MapManager.Instance.GetEmptyFlatFieldRandom(area ?? "");
            if (field == null)
            {
                SvSendMsg(sessionID, LoginCallback.OnInitEmperorFail((int)LoginErrCode.NoFreeField, "There is no free field for a city."));
                return;
            }

            DateTime now = GetTime();
            EmperorInfo emperor = NewEmperor(player, emperorName, gender, icon, flagName, now);
            PlayerCityInfo city = NewCity(emperor, cityName, field, now);
            GeneralInfo general = NewEmperorGeneral(emperor, city, professionType, now);
            EmperorManager.Instance.AddEmperor(emperor);
            emperor.AddCity(city);
            city.AddGeneral(general);
            PlaceCity(emperor, city, field);
            player.Emperor = emperor;
            player.AddLoginTimerHortation();
            emperor.AddInteriorTimerAfterInit();

            int presentMoney = 0;
            int presentGiftCertificate = 0;
            if (now >= ConfigInfo.Instance.InitEmperorPresentStartTime && now <= ConfigInfo.Instance.InitEmperorPresentEndTime)
            {
                presentMoney = ConfigInfo.Instance.InitEmperorPresentMoney;
                presentGiftCertificate = ConfigInfo.Instance.InitEmperorPresentGiftCertificate;
            }
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveInitEmperorItem(emperor, presentMoney, presentGiftCertificate,
                OnSaveInitEmperorFinish, new object[] { player, emperor, city, general, presentMoney, presentGiftCertificate }, false));
        }

        private ErrInfo CheckInitEmperor(PlayerInfo player, string emperorName, string flagName, string area, string cityName)
        {
            if (player == null)
                return new ErrInfo((int)LoginErrCode.NotLoggedIn, "Not logged in.");
            if (player.Emperor != null || EmperorManager.Instance.GetEmperor(player.UserID) != null)
                return new ErrInfo((int)LoginErrCode.EmperorExists, "The player has an emperor already.");
            if (!ValidName(emperorName) || DirtyWordsManager.Instance.CheckDirtyWord(emperorName))
                return new ErrInfo((int)LoginErrCode.InvalidName, "Invalid emperor name.");
            if (EmperorManager.Instance.GetEmperor(emperorName) != null)
                return new ErrInfo((int)LoginErrCode.EmperorNameTaken, "The emperor name is taken.");
            if ((flagName ?? "").Length > MaxNameLength || DirtyWordsManager.Instance.CheckDirtyWord(flagName ?? ""))
                return new ErrInfo((int)LoginErrCode.InvalidName, "Invalid flag name.");
            if (!ValidName(cityName) || DirtyWordsManager.Instance.CheckDirtyWord(cityName))
                return new ErrInfo((int)LoginErrCode.InvalidCityName, "Invalid city name.");
            if (!string.IsNullOrEmpty(area) && MapManager.Instance.GetArea(area) == null)
                return new ErrInfo((int)LoginErrCode.UnknownArea, "Unknown area.");
            return new ErrInfo();
        }

        private EmperorInfo NewEmperor(PlayerInfo player, string emperorName, byte gender, int icon, string flagName, DateTime now)
        {
            EmperorInfo emperor = new EmperorInfo();
            emperor.UserID = player.UserID;
            emperor.IsNPC = false;
            emperor.IsGm = player.IsGM != 0;
            emperor.EmperorName = emperorName;
            emperor.Gender = gender;
            emperor.Icon = icon;
            emperor.FlagName = flagName ?? "";
            emperor.Reputation = 0;
            emperor.OfficialPos = OfficialPosInfoManager.Instance.GetItem(0) ?? OfficialPosInfoManager.Instance.GetItem(1);
            emperor.League = "";
            emperor.PlayerStatus = EnumPlayerStatus.New;
            emperor.PlayerStatusEndTime = now.AddDays(ConfigInfo.Instance.PlayerNewStatusContinuanceDays);
            emperor.NewInduct = 1;
            emperor.InductStep = "";
            emperor.Age = player.Age;
            emperor.CityList = new Hashtable();
            emperor.TechnologyList = new Hashtable();
            emperor.CumulateEffectList = new Hashtable();
            emperor.ElohimBuffList = new Hashtable();
            emperor.LoadTime = now;
            emperor.UpdateTime = now;
            emperor.UpdateComplete = true;
            return emperor;
        }

        /// <summary>
        /// A new main city with the ConfigInfo.*ForInitEmperor values: every produced resource,
        /// gold, population, morale and tax, the first official level, and the default field and
        /// rampart defence tactics (as the start-up load gives every city).
        /// </summary>
        private PlayerCityInfo NewCity(EmperorInfo emperor, string cityName, MapFieldInfo field, DateTime now)
        {
            ConfigInfo cfg = ConfigInfo.Instance;
            PlayerCityInfo city = new PlayerCityInfo();
            city.Emperor = emperor;
            city.CityID = PlayerCityInfo.GetMaxCityID() + 1;
            city.CityName = cityName;
            city.Position = field.MapPos;
            city.Geography = field.Geography;
            city.CityType = (int)EnumCityFamousType.NotFamous;
            city.IsMainCity = true;
            city.TakeTime = now;
            city.BuildTime = now;
            city.LastUpdateTime = now;
            city.LastSaveCityGuardExpTime = now;
            city.State = (int)EnumCityState.Normal;

            city.BaseInfo = new CityBaseInfo();
            city.BaseInfo.OfficialLevel = 1;
            city.BaseInfo.OfficialBuildSpend = new TimeSpendInfo();
            city.BaseInfo.RampartLevel = cfg.RampartLevelForInitEmperor;
            city.BaseInfo.RampartBuildSpend = new TimeSpendInfo();
            city.BaseInfo.Morale = cfg.MoraleForInitEmperor;
            city.BaseInfo.Complain = cfg.ComplainForInitEmperor;
            city.BaseInfo.TaxRate = cfg.TaxRateForInitEmperor;
            city.BaseInfo.Population = cfg.PopulationForInitEmperor;
            city.BaseInfo.Gold = cfg.GoldForInitEmperor;
            city.BaseInfo.ResourceList = new Hashtable();
            ArrayList produceList = ResourceInfoManager.Instance.GetNeedProduceResourceList();
            if (produceList != null)
            {
                foreach (ResourceInfo resource in produceList)
                {
                    CityResourceInfo cityResource = new CityResourceInfo();
                    cityResource.ResourceItem = resource;
                    cityResource.Num = cfg.ResourceNumForInitEmperor;
                    cityResource.WorkOpenRate = cfg.ResourceWorkOpenRateForInitEmperor;
                    city.BaseInfo.AddResource(cityResource);
                }
            }
            city.ResourceBuildList = new Hashtable();
            city.ManageBuildList = new Hashtable();
            city.FieldList = new Hashtable();

            foreach (int defenceClass in new int[] { DefenceTacticsClass.Field, DefenceTacticsClass.Rampart })
            {
                CityDefenceTacticsInfo tactics = new CityDefenceTacticsInfo();
                tactics.DefenceClass = defenceClass;
                tactics.GoWarWithSoldier = true;
                tactics.General1 = "";
                tactics.General2 = "";
                tactics.General3 = "";
                tactics.General4 = "";
                tactics.General5 = "";
                city.AddDefenceTactics(tactics);
            }
            return city;
        }

        /// <summary>
        /// The emperor as a general ("_" + emperor name, as PlayerCityInfo.GetEmperorGeneral finds
        /// him), guard of his first city, with the values of his profession in
        /// ConfigInfo.InitSelfAsGeneralData ("profession=GenGu-35,Strength-50,...;...").
        /// </summary>
        private GeneralInfo NewEmperorGeneral(EmperorInfo emperor, PlayerCityInfo city, byte professionType, DateTime now)
        {
            string data = HTBaseFunc.GetParmStr(ConfigInfo.Instance.InitSelfAsGeneralData, ";", "=", professionType.ToString());
            if (data == "")
                data = HTBaseFunc.GetParmStr(ConfigInfo.Instance.InitSelfAsGeneralData, ";", "=", "0");
            GeneralInfo general = new GeneralInfo();
            general.Name = "_" + emperor.EmperorName;
            general.ShowName = emperor.EmperorName;
            general.UserID = emperor.UserID;
            general.CityID = city.CityID;
            general.MapPos = city.Position;
            general.GeneralType = (int)EnumGeneralType.Normal;
            general.ProfessionType = professionType;
            general.Gender = emperor.Gender;
            general.Icon = emperor.Icon;
            general.Level = 1;
            general.LastLevel = 1;
            GeneralLevelInfo levelInfo = GeneralManager.Instance.GetGeneralLevelInfo(1);
            if (levelInfo != null)
                general.Price = levelInfo.Price;
            general.GenGu = SelfAsGeneralValue(data, "GenGu");
            general.InitGenGu = general.GenGu;
            general.BaseStrength = SelfAsGeneralValue(data, "Strength");
            general.BaseEnergy = SelfAsGeneralValue(data, "Energy");
            general.InitInterior = SelfAsGeneralValue(data, "Interior");
            general.InitForce = SelfAsGeneralValue(data, "Force");
            general.InitBrains = SelfAsGeneralValue(data, "Brains");
            general.BaseInterior = general.InitInterior;
            general.BaseForce = general.InitForce;
            general.BaseBrains = general.InitBrains;
            general.LastInterior = general.InitInterior;
            general.LastForce = general.InitForce;
            general.LastBrains = general.InitBrains;
            general.CurrStrength = general.BaseStrength;
            general.CurrEnergy = general.BaseEnergy;
            general.LastSaveCurrTime = now;
            general.Devotion = 100;
            general.Describe = "";
            general.State = EnumGeneralStatus.CityGuard;
            return general;
        }

        private static int SelfAsGeneralValue(string data, string key)
        {
            return HTBaseFunc.StringToInt32("0" + HTBaseFunc.GetParmStr(data, ",", "-", key));
        }

        /// <summary>
        /// The map field takes the city (as a city moved onto a free field does in
        /// EmperorManager.ReadPlayerCityInfoForMergeServer); armies staying on it go home.
        /// </summary>
        private static void PlaceCity(EmperorInfo emperor, PlayerCityInfo city, MapFieldInfo field)
        {
            field.OwnerID = emperor.UserID;
            field.CityID = city.CityID;
            field.HasBuildCity = true;
            field.CityType = city.CityType;
            field.IsMainCity = city.IsMainCity;
            field.TakeTime = city.TakeTime;
            field.IsNPC = false;
            field.CityName = city.CityName;
            field.CityOfficialLevel = city.BaseInfo.OfficialLevel;
            field.EmperorName = emperor.EmperorName;
            field.EmperorGender = emperor.Gender;
            field.Reputation = emperor.Reputation;
            field.FlagName = emperor.FlagName;
            field.League = emperor.League;
            field.LairdUserID = 0;
            field.LairdCityID = 0;
            field.FeudName = "";
            ArmyManager.Instance.DismissFieldArmy(field);
        }

        /// <summary>
        /// On success the city, its resources and the emperor's general are saved and the client
        /// gets the emperor with his city list; on failure (name taken meanwhile, emperor exists)
        /// everything set up for him is taken back.
        /// </summary>
        private void OnSaveInitEmperorFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            EmperorInfo emperor = (EmperorInfo)dbAccessItem.FinishParams[1];
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[2];
            GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[3];
            int presentMoney = (int)dbAccessItem.FinishParams[4];
            int presentGiftCertificate = (int)dbAccessItem.FinishParams[5];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                ErrInfo ei = dbAccessItem.Result;
                if (ei.ErrCode == 1)
                    ei = new ErrInfo((int)LoginErrCode.EmperorNameTaken, "The emperor name is taken.");
                else if (ei.ErrCode == 2)
                    ei = new ErrInfo((int)LoginErrCode.EmperorExists, "The player has an emperor already.");
                SvLogger.Error("SaveInitEmperor Fail : UserID = {0}, EmperorName = {1}, ErrCode = {2}, ErrMsg = {3}.", emperor.UserID, emperor.EmperorName, ei.ErrCode, ei.ErrMsg);
                UndoInitEmperor(player, emperor, city);
                if (player.SessionID >= 0)
                    SvSendMsg(player.SessionID, LoginCallback.OnInitEmperorFail(ei.ErrCode, ei.ErrMsg));
                return;
            }

            ArrayList items = new ArrayList();
            items.Add(DbAccessItemGen.Instance.GenSaveCityInfoItem(city, OnSaveInitCityFinish, new object[] { city }, true));
            foreach (CityResourceInfo resource in city.BaseInfo.ResourceList.Values)
                items.Add(DbAccessItemGen.Instance.GenSaveCityResourceInfoItem(emperor, city, resource, OnSaveInitCityFinish, new object[] { city }, true));
            items.Add(DbAccessItemGen.Instance.GenSaveRecruitInHotelGeneralItem(city, general, OnSaveInitCityFinish, new object[] { city }, true));
            DbAccessPool.MainDbAccess.Push(items);

            player.Money += presentMoney;
            player.GiftCertificate += presentGiftCertificate;
            ConfigInfo cfg = ConfigInfo.Instance;
            SendInitEmperorLetter(emperor, cfg.InitEmperorLetterTitle, cfg.InitEmperorLetterContext);
            SendInitEmperorLetter(emperor, cfg.InitEmperorProtectLetterTitle, cfg.InitEmperorProtectLetterContext);
            SendInitEmperorLetter(emperor, cfg.InitEmperorServiceLetterTitle, cfg.InitEmperorServiceLetterContext);
            SvLogger.Info("InitEmperor Succ : UserID = {0}, EmperorName = {1}, CityID = {2}, Pos = {3}*{4}.", emperor.UserID, emperor.EmperorName, city.CityID, city.Position.X, city.Position.Y);
            if (player.SessionID < 0)
                return;
            SvSendMsg(player.SessionID, LoginCallback.OnInitEmperorOK(presentMoney, presentGiftCertificate, emperor.Vip()));
            SendPLCMessageIn(player);
            RefreshEmperorAndCityListToClient(player);
        }

        /// <summary>
        /// The welcome, new-player protection and service letters, as system letters (as the
        /// letter on leaving the new-player status is sent), each when configured.
        /// </summary>
        private void SendInitEmperorLetter(EmperorInfo emperor, string title, string content)
        {
            if (title == "" && content == "")
                return;
            Letter letter = new Letter();
            letter.SenderId = 0;
            letter.Sender = StringConfig.Instance.GetString("134");
            letter.ReceiverId = emperor.UserID;
            letter.Receiver = emperor.EmperorName;
            letter.Type = 2;
            letter.Time = GetTime();
            letter.Status = 0;
            letter.Fee = 0;
            letter.SysId = 0;
            letter.Title = title;
            letter.Content = content;
            Singleton<Mail>.Instance.Send(letter);
        }

        private void OnSaveInitCityFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveInitCity Fail : CityID = {0}, ErrCode = {1}, ErrMsg = {2}.", city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        private static void UndoInitEmperor(PlayerInfo player, EmperorInfo emperor, PlayerCityInfo city)
        {
            EmperorManager.Instance.DelEmperor(emperor);
            MapFieldInfo field = MapManager.Instance.GetField(city.Position);
            if (field != null && field.CityID == city.CityID)
            {
                field.CityID = 0;
                field.HasBuildCity = false;
                field.IsMainCity = false;
                field.CityName = "";
                field.CityOfficialLevel = 0;
                field.EmperorName = "";
                field.FlagName = "";
                field.Reputation = 0;
                field.OwnerID = 0;
            }
            if (player.Emperor == emperor)
            {
                player.Emperor = null;
                player.HortationList.Clear();
            }
        }
        #endregion

        #region 城池
        public void OnEnterCity(int cityID, short sessionID)
        {
            PlayerCityInfo city;
            ErrInfo ei = GetPlayerCity(sessionID, cityID, out city);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, LoginCallback.OnEnterCityFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }
            city.Emperor.CurrentCity = city;
            SvSendMsg(sessionID, LoginCallback.OnEnterCityOK(ConvertCityInfo(city)));
        }

        /// <summary>
        /// The emperor's technologies as they stand for this city (the available level depends on
        /// the city's college); a city not the player's gets no reply.
        /// </summary>
        public void OnRequestCityTechnology(int cityID, short sessionID)
        {
            PlayerCityInfo city;
            ErrInfo ei = GetPlayerCity(sessionID, cityID, out city);
            if (ei.ErrCode != 0)
            {
                SvLogger.Warn("RequestCityTechnology Fail : SessionID = {0}, CityID = {1}, ErrMsg = {2}.", sessionID, cityID, ei.ErrMsg);
                return;
            }
            SvSendMsg(sessionID, LoginCallback.OnSendCityTechnology(cityID, ConvertCityInfo(city).CityTechnologyList));
        }

        private ErrInfo GetPlayerCity(short sessionID, int cityID, out PlayerCityInfo city)
        {
            city = null;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return new ErrInfo((int)LoginErrCode.NotLoggedIn, "Not logged in.");
            if (player.Emperor == null)
                return new ErrInfo((int)LoginErrCode.NoEmperor, "The player has no emperor.");
            city = player.Emperor.GetCity(cityID);
            if (city == null)
                return new ErrInfo((int)LoginErrCode.NotYourCity, "Not the player's city.");
            return new ErrInfo();
        }
        #endregion

        #region 向导
        /// <summary>
        /// The player skips the guide: it stays off from now on. The name must be the player's
        /// emperor.
        /// </summary>
        public void OnDisableInduct(string emperorName, short sessionID)
        {
            EmperorInfo emperor = GetOwnEmperor(sessionID, emperorName);
            if (emperor == null)
                return;
            emperor.NewInduct = 0;
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEmperorDisInductItem(emperor.UserID, emperor.EmperorName, OnSaveInductFinish, new object[] { emperor.UserID }, true));
        }

        /// <summary>
        /// The guide step the player reached, so that the guide goes on from there after he logs
        /// in again.
        /// </summary>
        public void OnReportInductStep(string emperorName, string Step, short sessionID)
        {
            EmperorInfo emperor = GetOwnEmperor(sessionID, emperorName);
            if (emperor == null || Step == null || Step.Length > 255)
                return;
            emperor.InductStep = Step;
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEmperorInductItem(emperor.UserID, Step, OnSaveInductFinish, new object[] { emperor.UserID }, true));
        }

        private EmperorInfo GetOwnEmperor(short sessionID, string emperorName)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null || player.Emperor.EmperorName != emperorName)
            {
                SvLogger.Warn("Induct Fail : SessionID = {0}, EmperorName = {1}, not the player's emperor.", sessionID, emperorName);
                return null;
            }
            return player.Emperor;
        }

        private void OnSaveInductFinish(DbAccessItem dbAccessItem)
        {
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveInduct Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.", dbAccessItem.FinishParams[0], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }
        #endregion

        #region 防沉迷 (PLC)
        /// <summary>
        /// With the anti-addiction limit on (ConfigInfo.LimitTime2 > 0), an under-age player's
        /// client is told when he comes online (login name and card id) and when he leaves, and
        /// reports back his online time from the anti-addiction platform (OnCallbackPLCResult).
        /// </summary>
        private bool PLCLimited(PlayerInfo player)
        {
            return ConfigInfo.Instance.LimitTime2 > 0 && player.Emperor != null && player.Emperor.Age < 18;
        }

        private void SendPLCMessageIn(PlayerInfo player)
        {
            if (!PLCLimited(player))
                return;
            player.Emperor._PLCMessage = 1;
            SvSendMsg(player.SessionID, LoginCallback.OnPLCMessageIn(player.LoginName, player.CardID));
        }

        private void SendPLCMessageOut(PlayerInfo player, short sessionID)
        {
            if (player.Emperor._PLCMessage == 0)
                return;
            player.Emperor._PLCMessage = 0;
            SvSendMsg(sessionID, LoginCallback.OnPLCMessageOut(player.LoginName));
        }

        /// <summary>
        /// The player's anti-addiction online time (seconds) and the paying-player switch
        /// (NumPlayer) as the platform counts them; the limit state is worked out again from them
        /// and, when he is limited, the client is told the time and the switch.
        /// </summary>
        public void OnCallbackPLCResult(string LoginNanme, int OnLineTime, int NumPlayer, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null || string.Compare(player.LoginName, LoginNanme, true) != 0 || OnLineTime < 0)
            {
                SvLogger.Warn("CallbackPLCResult Fail : SessionID = {0}, LoginName = {1}.", sessionID, LoginNanme);
                return;
            }
            EmperorInfo emperor = player.Emperor;
            emperor.LimiteOnLineTime = OnLineTime;
            emperor.NumPlayer = NumPlayer;
            if (emperor.LastChangeOnlineTime == Convert.ToDateTime("1900-01-01 00:00:00"))
                emperor.LastChangeOnlineTime = DateTime.Now;
            int state = emperor.GetLimitState(emperor);
            if (state != (int)LimitUserState.NoLimite)
                SvSendMsg(sessionID, LoginCallback.OnPlayerLimitMessage(emperor.LimiteOnLineTime, emperor.NumPlayer));
        }
        #endregion

        #region 地图
        /// <summary>
        /// The map block whose lower left corner is (PosX, PosY): up to ConfigInfo.MapDealNumPerTimes
        /// fields, a square side of its whole square root, as the requesting emperor sees them.
        /// </summary>
        public void OnRequestMapData(int PosX, int PosY, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;
            int side = Math.Max(1, (int)Math.Sqrt(Math.Max(1, ConfigInfo.Instance.MapDealNumPerTimes)));
            PtMapFieldList list = new PtMapFieldList();
            for (int x = PosX; x < PosX + side; x++)
            {
                for (int y = PosY; y < PosY + side; y++)
                {
                    MapPosInfo pos = new MapPosInfo();
                    pos.X = x;
                    pos.Y = y;
                    MapFieldInfo field = MapManager.Instance.GetField(pos);
                    if (field != null)
                        list.Add(ConvertMapFieldInfo(field, player.Emperor));
                }
            }
            SvSendMsg(sessionID, FengShenProtocolServer.MapCallback.SendCallback.OnRequestMapDataDone(PosX, PosY, list));
        }
        #endregion

        /// <summary>
        /// Sends the emperor and the list of his cities; the current city is the one he entered last.
        /// </summary>
        public void RefreshEmperorAndCityListToClient(PlayerInfo player)
        {
            EmperorInfo emperor = player.Emperor;
            if (emperor == null)
                return;
            PtCityList cityList = new PtCityList();
            if (emperor.CityList != null)
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                    cityList.Add(ConvertCityInfo(city));
            InStream ins = new InStream();
            PtCityList.Write(ins, cityList);
            PtByteList bytes = new PtByteList();
            foreach (byte b in ins.GetByteStream())
                bytes.Add(b);
            PlayerCityInfo current = emperor.CurrentCity;
            SvSendMsg(player.SessionID, LoginCallback.RefreshEmperorAndCityList(
                ConvertEmperorInfo(emperor), false, bytes, current != null ? current.CityID : 0));
        }

        /// <summary>
        /// Logs that the server runs, with the number of players online.
        /// </summary>
        public void CoreSendRunning()
        {
            SvLogger.Info("Core Running : Online = {0}, Active = {1}.", PlayerManager.Instance.GetOnlineCount(), PlayerManager.Instance.GetActiveCount());
        }
    }
}
