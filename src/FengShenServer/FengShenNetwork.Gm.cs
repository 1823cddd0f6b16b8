/*
 * Handles the requests that a GM tool and a pay server send over a GM session. Every request
 * handler refuses a session that GetGmPlayer does not accept, checks its arguments, and then
 * either answers from the in-memory managers or queues a stored-procedure call whose completion
 * delegate updates memory and sends the reply. Switches, shutdown times, chat bans and pay credits
 * reach memory only after the database confirms them, while bulletin removal and old-report
 * deletion change memory first. The shutdown state (_shutdownTime, its timer id and the announced
 * flag) is shared by DealGmJobs on every update, by the GM's set and cancel requests, and by the
 * timer callback, which stops the server. A pay order runs as three chained steps: log, credit,
 * then status update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ServerUtility;
using GmProtocolServer;
using FengShenServer.Game;
using GmCallback = GmProtocolServer.GmCallback.SendCallback;

namespace FengShenServer
{
    /// <summary>
    /// The requests of the GM tool and of the pay server. Neither protocol has a sign-in of its
    /// own: the tool (and the pay server) signs in as a player with a GM account (alluser.IsGM set
    /// or the login name in gmuser, the GM list the GM chat reads), and a request from any other
    /// session is refused. The GM's login name is the issuer of his bulletins.
    /// </summary>
    public partial class FengShenNetwork : GmProtocolServer.GmRequest.IReceiveRequest
    {
        /// <summary>
        /// Error codes sent to the GM tool in the Fail replies. Database failures are passed on
        /// with the database's own ErrCode instead, so the tool can also see codes outside this
        /// list.
        /// </summary>
        private enum GmErrCode
        {
            NotGm = 1,
            InvalidTime = 2,
            EmptyContent = 3,
            NoSuchBulletin = 4,
            NoSuchEmperor = 5,
            NotOnline = 6,
            InvalidMinutes = 7,
            NoSuchArmy = 8,
            ArmyCannotReturn = 9,
            NoSuchGeneral = 10,
            GeneralNotInArmy = 11,
            InvalidGoods = 13,
            LoadFail = 14,
        }

        /// <summary>
        /// The status a pay-server reply carries: 0 = done, else why not (codes of the pay
        /// procedures: 1 = no such account, 2 = the order was taken already).
        /// </summary>
        private enum PayStatus
        {
            /// <summary>
            /// Codes this server adds for pay requests it refuses before any database call. 3 is
            /// for a non-positive amount or a missing order id. 4 is for a goods string that
            /// ParseGoods rejects, or for a missing order id with goods.
            /// </summary>
            InvalidAmount = 3,
            InvalidGoods = 4,
        }

        /// <summary>
        /// p_payType / p_Type of the pay log and the recharge.
        /// </summary>
        private enum PayType
        {
            /// <summary>
            /// Cast to int for the pay log, the status update and the recharge procedure.
            /// GmRecharge is what OnOnePlayerRecharge uses; the other three match the pay server's
            /// order kinds.
            /// </summary>
            GmRecharge = 0,
            Money = 1,
            Gift = 2,
            Goods = 3,
        }

        /// <summary>
        /// The receipt mode of goods a GM presents (xsp_ReceiptBagGoods p_buyMode).
        /// </summary>
        private const int GmPresentReceiptMode = 9;

        /// <summary>
        /// The names the GM's switches are saved under (gmsetting).
        /// </summary>
        private const string ShutdownTimeSetting = "ShutdownTime", ConsumeGoodsInWorldChatSetting = "ConsumeGoodsInWorldChat";

        /// <summary>
        /// The pending shutdown, whether GM-set or daily. MinValue means none, and that makes
        /// GetShutdownTime arm the daily one on its next call.
        /// </summary>
        private DateTime _shutdownTime = DateTime.MinValue;
        /// <summary>
        /// The SortedParamTimer id of the pending shutdown, or -1 when no timer is armed.
        /// ScheduleShutdown kills the old timer before adding a new one, so only one shutdown timer
        /// is live at a time.
        /// </summary>
        private long _shutdownTimerID = -1;
        /// <summary>
        /// True once the players have been told of the current shutdown time. ScheduleShutdown
        /// resets it, so a new time gets its own notice.
        /// </summary>
        private bool _shutdownAnnounced = false;
        /// <summary>
        /// Guards the one-time settings load: DealGmJobs runs on every update, but the load is
        /// queued only on the first call. A failed load is logged and not repeated.
        /// </summary>
        private bool _gmSettingsLoaded = false;

        /// <summary>
        /// The GM signed in on the session, or null (logged) when the session is no GM's.
        /// </summary>
        private PlayerInfo GetGmPlayer(short sessionID, string request)
        {
            // A session counts as a GM's when its player has IsGM above 0, or when the player's
            // lowercased login name is in GetGMNames. A session with no player, or any other
            // player, gets null and a warning in the log.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player != null && (player.IsGM > 0 || GetGMNames().Contains(player.LoginName.ToLower())))
                return player;
            SvLogger.Warn("{0} Refused : SessionID = {1}, the session is not signed in with a GM account.", request, sessionID);
            return null;
        }

        /// <summary>
        /// Used for the code and the message of the NotGm Fail replies. Handlers that only return
        /// on a non-GM session send nothing: the shutdown-time query, the bulletin list, the pay
        /// requests, the switch query, the report deletions and the reputation requests.
        /// </summary>
        private static ErrInfo NotGm()
        {
            return new ErrInfo((int)GmErrCode.NotGm, "Not a GM session.");
        }

        private EmperorInfo GetPlayerEmperor(string emperorName)
        {
            // A null or empty name is not looked up, and an NPC emperor comes back as null. The
            // callers therefore treat an NPC exactly like an unknown emperor.
            EmperorInfo emperor = string.IsNullOrEmpty(emperorName) ? null : EmperorManager.Instance.GetEmperor(emperorName);
            return emperor != null && !emperor.IsNPC ? emperor : null;
        }

        #region GM的设置
        /// <summary>
        /// Called by the core's Update: the GM's saved switches are taken up once after start-up,
        /// then the shutdown is watched.
        /// </summary>
        public void DealGmJobs()
        {
            if (!_gmSettingsLoaded)
            {
                _gmSettingsLoaded = true;
                // The read pool runs the load with no parameters, and OnLoadGmSettingFinish
                // applies the rows when it completes.
                DbAccessPool.ReadDbAccess.Push(new DbAccessItem("xsp_LoadGmSetting", new ArrayList(), OnLoadGmSettingFinish, null, false));
            }
            // Runs on every call, even before the settings have come back. The daily automatic
            // shutdown may therefore be armed first; a saved GM time that arrives later replaces
            // it through ScheduleShutdown.
            DealServerShutdown();
        }

        private void OnLoadGmSettingFinish(DbAccessItem dbAccessItem)
        {
            // A failed call, or one with no result table, leaves the defaults in place: the chat
            // switch as ConfigInfo holds it, and no GM shutdown.
            if (dbAccessItem.Result.ErrCode != 0 || dbAccessItem.OutDs == null || dbAccessItem.OutDs.Tables.Count == 0)
            {
                SvLogger.Error("LoadGmSetting Fail : ErrCode = {0}, ErrMsg = {1}.", dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                return;
            }
            foreach (DataRow row in dbAccessItem.OutDs.Tables[0].Rows)
            {
                // Rows are name/value pairs as SaveGmSetting writes them. Names other than the two
                // switches are ignored.
                string name = HTBaseFunc.NullToStr(row["Name"]), value = HTBaseFunc.NullToStr(row["Value"]);
                DateTime time;
                // The chat switch is on only for the exact value "1", which is what
                // OnSetConsumeGoodsInWorldChat saves. A saved shutdown time is taken only if it
                // parses and still lies ahead. An empty value (a cancelled shutdown) or a past
                // time is skipped, which leaves the daily shutdown to GetShutdownTime.
                if (name == ConsumeGoodsInWorldChatSetting)
                    ConfigInfo.Instance.ConsumeGoodsInWorldChat = value == "1";
                else if (name == ShutdownTimeSetting && DateTime.TryParse(value, out time) && time > GetTime())
                    ScheduleShutdown(time);
            }
        }

        /// <summary>
        /// Saves one switch; done gets the result.
        /// </summary>
        private void SaveGmSetting(string name, string value, DbAccessItem.OnFinishAsync done)
        {
            // Both values go as varchar stored-procedure parameters p_name and p_value. Every
            // caller changes its in-memory state inside done, and only after ErrCode 0, so memory
            // takes only a value that was saved.
            ArrayList param = new ArrayList();
            param.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_name", "varchar", name, false));
            param.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_value", "varchar", value, false));
            DbAccessPool.MainDbAccess.Push(new DbAccessItem("xsp_SaveGmSetting", param, done, null, false));
        }
        #endregion

        #region 停机维护
        /// <summary>
        /// The shutdown set by the GM, else the next daily automatic one
        /// (ConfigInfo.ServerAutoShutdownTimeStr, a time of day); MinValue when none.
        /// </summary>
        private DateTime GetShutdownTime(DateTime now)
        {
            // The daily time is armed only when no shutdown is pending, so a GM-set time takes
            // precedence. After a cancel, the next call arms the daily one again. Any call,
            // including the one from OnGetServerShutDownTime, can therefore add a timer.
            if (_shutdownTime == DateTime.MinValue && ConfigInfo.Instance.ServerAutoShutdownTimeStr != "")
            {
                TimeSpan timeOfDay;
                if (TimeSpan.TryParse(ConfigInfo.Instance.ServerAutoShutdownTimeStr, out timeOfDay))
                {
                    // The time of day is put on today's date and moved to tomorrow when it is not
                    // later than now. With a setting of 04:00: at 03:00 the shutdown is today at
                    // 04:00; at 05:00, or at exactly 04:00, it is tomorrow at 04:00.
                    DateTime next = now.Date + timeOfDay;
                    ScheduleShutdown(next > now ? next : next.AddDays(1));
                }
                else
                    SvLogger.Error("ServerAutoShutdownTimeStr is no time of day : {0}.", ConfigInfo.Instance.ServerAutoShutdownTimeStr);
            }
            return _shutdownTime;
        }

        private void ScheduleShutdown(DateTime shutdownTime)
        {
            // Any pending timer is killed first, so a new time replaces the old one and the two
            // cannot both fire.
            if (_shutdownTimerID != -1)
                SortedParamTimer.GetInstance().KillTimer(_shutdownTimerID);
            _shutdownTime = shutdownTime;
            // A new time needs a new notice, so the flag goes back to false.
            _shutdownAnnounced = false;
            _shutdownTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnShutdownTimer), shutdownTime);
            SvLogger.Info("Server shutdown scheduled : {0}.", shutdownTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        private static int LeftSeconds(DateTime time, DateTime now)
        {
            // Whole seconds left, rounded up and floored at zero; MinValue (no shutdown) gives 0.
            // Example: 90.2 s left gives 91, and a time 5 s in the past gives 0.
            return time == DateTime.MinValue ? 0 : Math.Max(0, (int)Math.Ceiling((time - now).TotalSeconds));
        }

        /// <summary>
        /// Every player online is told when the server stops.
        /// </summary>
        private void AnnounceShutdown(DateTime now)
        {
            // Marked before sending, so DealServerShutdown, which runs every update, does not send
            // the same notice again.
            _shutdownAnnounced = true;
            // The message is built once. It carries the shutdown time as text and the seconds left
            // at the moment of sending.
            byte[] msg = FengShenProtocolServer.FengShenCallback.SendCallback.OnServerShutDown(_shutdownTime.ToString("yyyy-MM-dd HH:mm:ss"), LeftSeconds(_shutdownTime, now));
            // The loop walks a copy of the online list, so it is unaffected if the underlying
            // collection changes while messages go out. Players with a negative SessionID have no
            // connection and are skipped.
            foreach (PlayerInfo online in new List<PlayerInfo>(GetOnlinePlayers()))
            {
                if (online.SessionID >= 0)
                    SvSendMsg(online.SessionID, msg);
            }
        }

        /// <summary>
        /// Arms the daily automatic shutdown and tells the players ConfigInfo.iAutoShutDownTimeCheck
        /// seconds before a shutdown they were not told of yet.
        /// </summary>
        private void DealServerShutdown()
        {
            DateTime now = GetTime();
            DateTime shutdownTime = GetShutdownTime(now);
            // Players are told once the time left has dropped to iAutoShutDownTimeCheck seconds or
            // less. Example with a check of 300: a shutdown 301 s away sends nothing. The first
            // update at 300 s or less sends the notice, and the flag stops it from repeating.
            if (shutdownTime != DateTime.MinValue && !_shutdownAnnounced && (shutdownTime - now).TotalSeconds <= ConfigInfo.Instance.iAutoShutDownTimeCheck)
                AnnounceShutdown(now);
        }

        private void OnShutdownTimer(int times, long elapsed, long timerID, object param)
        {
            // The id is cleared first: this timer has already fired, so a later ScheduleShutdown
            // or CancelShutdown must not try to kill it.
            _shutdownTimerID = -1;
            SvLogger.Info("Server shutdown : {0}.", _shutdownTime.ToString("yyyy-MM-dd HH:mm:ss"));
            StopServer();
        }

        /// <summary>
        /// The server stops through its service runner, as Ctrl+C stops it: the runner ends its
        /// loop and calls ExitInstance (DestoryInstance logs every player out).
        /// </summary>
        private void StopServer()
        {
            FengShenService.ConsoleCtrlCheck(CtrlTypes.CTRL_C_EVENT);
        }

        /// <summary>
        /// An empty time calls off the shutdown the GM set (the daily one stays).
        /// </summary>
        private void CancelShutdown(PlayerInfo gm, short sessionID)
        {
            // An empty value is saved, which OnLoadGmSettingFinish cannot parse and skips after a
            // restart. The timer and the in-memory time are cleared only after the save succeeds.
            SaveGmSetting(ShutdownTimeSetting, "", delegate(DbAccessItem item)
            {
                if (item.Result.ErrCode != 0)
                {
                    SvSendMsg(sessionID, GmCallback.OnSetServerShutDownTimeFail(item.Result.ErrCode, item.Result.ErrMsg, ""));
                    return;
                }
                if (_shutdownTimerID != -1)
                    SortedParamTimer.GetInstance().KillTimer(_shutdownTimerID);
                _shutdownTimerID = -1;
                // With the time back at MinValue, the next GetShutdownTime call arms the
                // configured daily shutdown, if there is one.
                _shutdownTime = DateTime.MinValue;
                SvLogger.Info("SetServerShutDownTime Done : GM = {0}, the shutdown is called off.", gm.LoginName);
                SvSendMsg(sessionID, GmCallback.OnSetServerShutDownTimeOK("", 0));
            });
        }

        public void OnGetServerShutDownTime(short sessionID)
        {
            if (GetGmPlayer(sessionID, "GetServerShutDownTime") == null)
                return;
            DateTime now = GetTime();
            DateTime shutdownTime = GetShutdownTime(now);
            // Goes through GetShutdownTime, so the daily time counts too. When there is no
            // shutdown, the reply is an empty string with 0 seconds.
            SvSendMsg(sessionID, GmCallback.OnGetServerShutDownTimeOK(shutdownTime == DateTime.MinValue ? "" : shutdownTime.ToString("yyyy-MM-dd HH:mm:ss"), LeftSeconds(shutdownTime, now)));
        }

        /// <summary>
        /// shutdownTime: "yyyy-MM-dd HH:mm:ss", later than now (empty: called off). It is saved,
        /// and the players are told at once.
        /// </summary>
        public void OnSetServerShutDownTime(string shutdownTime, short sessionID)
        {
            PlayerInfo gm = GetGmPlayer(sessionID, "SetServerShutDownTime");
            if (gm == null)
            {
                // Every Fail reply of this request echoes the requested text back to the tool.
                SvSendMsg(sessionID, GmCallback.OnSetServerShutDownTimeFail(NotGm().ErrCode, NotGm().ErrMsg, shutdownTime));
                return;
            }
            if (string.IsNullOrEmpty(shutdownTime))
            {
                CancelShutdown(gm, sessionID);
                return;
            }
            DateTime now = GetTime();
            DateTime time;
            // The text must parse and lie strictly after now. A past time, or the present moment,
            // is refused with InvalidTime before anything is saved.
            if (!DateTime.TryParse(shutdownTime, out time) || time <= now)
            {
                SvSendMsg(sessionID, GmCallback.OnSetServerShutDownTimeFail((int)GmErrCode.InvalidTime, "The shutdown time must be a time to come.", shutdownTime));
                return;
            }
            // The parsed time is saved in the fixed yyyy-MM-dd HH:mm:ss form, whatever form the
            // tool sent, and that form is what start-up reads back.
            SaveGmSetting(ShutdownTimeSetting, time.ToString("yyyy-MM-dd HH:mm:ss"), delegate(DbAccessItem item)
            {
                if (item.Result.ErrCode != 0)
                {
                    SvSendMsg(sessionID, GmCallback.OnSetServerShutDownTimeFail(item.Result.ErrCode, item.Result.ErrMsg, shutdownTime));
                    return;
                }
                // Scheduling resets _shutdownAnnounced and the notice goes out at once; the flag
                // is then set from the time left. Example with a check of 300: a shutdown 3600 s
                // away leaves the flag false, so DealServerShutdown repeats the notice once 300 s
                // or fewer remain. A shutdown 120 s away sets the flag true, and the notice is not
                // repeated.
                ScheduleShutdown(time);
                AnnounceShutdown(GetTime());
                // Told again (players who came since) in the last iAutoShutDownTimeCheck seconds.
                _shutdownAnnounced = LeftSeconds(time, GetTime()) <= ConfigInfo.Instance.iAutoShutDownTimeCheck;
                SvLogger.Info("SetServerShutDownTime Done : GM = {0}, ShutdownTime = {1}.", gm.LoginName, shutdownTime);
                // The OK reply carries the saved form of the time and the seconds left, recomputed
                // at reply time.
                SvSendMsg(sessionID, GmCallback.OnSetServerShutDownTimeOK(time.ToString("yyyy-MM-dd HH:mm:ss"), LeftSeconds(time, GetTime())));
            });
        }
        #endregion

        #region 公告
        /// <summary>
        /// Copies a bulletin into its protocol form. All four times go out as yyyy-MM-dd HH:mm:ss
        /// text, so an unlimited start or end shows noLimit's value.
        /// </summary>
        private static PtBulletinInfo ConvertBulletinInfo(BulletinInfo bulletin)
        {
            PtBulletinInfo pt = new PtBulletinInfo();
            pt.BulletinID = bulletin.BulletinID;
            pt.Context = bulletin.Context;
            pt.StartTime = bulletin.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
            pt.EndTime = bulletin.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            pt.SendInterval = bulletin.SendInterval;
            pt.IssueTime = bulletin.IssueTime.ToString("yyyy-MM-dd HH:mm:ss");
            pt.IssueGm = bulletin.IssueGm;
            return pt;
        }

        public void OnGetBulletinList(short sessionID)
        {
            if (GetGmPlayer(sessionID, "GetBulletinList") == null)
                return;
            PtBulletinList list = new PtBulletinList();
            // Every bulletin that BulletinManager currently holds goes out in one list, in the
            // order of its dictionary values.
            foreach (BulletinInfo bulletin in BulletinManager.Instance.GetBulletinList().Values)
                list.Add(ConvertBulletinInfo(bulletin));
            SvSendMsg(sessionID, GmCallback.OnSendBulletinList(list));
        }

        /// <summary>
        /// An empty start or end time means no limit; sendInterval is in seconds (0 = sent once,
        /// and at every login while it runs). The bulletin is saved, then sent.
        /// </summary>
        public void OnSendBulletin(string context, string startTime, string endTime, int sendInterval, short sessionID)
        {
            PlayerInfo gm = GetGmPlayer(sessionID, "SendBulletin");
            if (gm == null)
            {
                SvSendMsg(sessionID, GmCallback.OnSendBulletinFail(NotGm().ErrCode, NotGm().ErrMsg));
                return;
            }
            // noLimit stands for an absent start or end. It stays in start and end unless a time
            // is given, and the end checks below skip an end equal to it.
            DateTime noLimit = Convert.ToDateTime("1900-01-01");
            DateTime start = noLimit, end = noLimit;
            // Text made only of whitespace counts as empty.
            if (string.IsNullOrEmpty(context) || context.Trim() == "")
            {
                SvSendMsg(sessionID, GmCallback.OnSendBulletinFail((int)GmErrCode.EmptyContent, "The bulletin is empty."));
                return;
            }
            // Refused when a given time does not parse, when an end is set but is not after now or
            // is before the start, or when the interval is negative. The start itself may lie in
            // the past. Example: no start with an end one hour ahead passes; an end one hour ago
            // fails; a start later than the end fails.
            if ((!string.IsNullOrEmpty(startTime) && !DateTime.TryParse(startTime, out start))
                || (!string.IsNullOrEmpty(endTime) && !DateTime.TryParse(endTime, out end))
                || (end > noLimit && (end <= GetTime() || end < start)) || sendInterval < 0)
            {
                SvSendMsg(sessionID, GmCallback.OnSendBulletinFail((int)GmErrCode.InvalidTime, "Invalid start time, end time or interval."));
                return;
            }
            // The bulletin enters the manager before it is saved, with the GM's login name as its
            // issuer. A null result is reported with the InvalidTime code.
            BulletinInfo bulletin = BulletinManager.Instance.AddBulletin(context, gm.LoginName, start, end, sendInterval);
            if (bulletin == null)
            {
                SvSendMsg(sessionID, GmCallback.OnSendBulletinFail((int)GmErrCode.InvalidTime, "A bulletin was issued at the same moment."));
                return;
            }
            // The session and the bulletin travel in FinishParams, in that order, for
            // OnSaveBulletinFinish.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveBulletinInfoItem(bulletin, OnSaveBulletinFinish, new object[] { sessionID, bulletin }, false));
        }

        private void OnSaveBulletinFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams is unpacked in the order OnSendBulletin packed it.
            short sessionID = (short)dbAccessItem.FinishParams[0];
            BulletinInfo bulletin = (BulletinInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                // A failed save takes the bulletin back out of the manager, so an unsaved bulletin
                // does not stay in memory. No send timer has been started for it at this point.
                BulletinManager.Instance.RemoveBulletin(bulletin.BulletinID);
                SvSendMsg(sessionID, GmCallback.OnSendBulletinFail(dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg));
                return;
            }
            // Only after a successful save does BulletinManager's timer handling receive the
            // bulletin. The tool then gets the bulletin as the manager holds it.
            BulletinManager.Instance.BulletinTimerAddAndDone(0, 0, 0, bulletin);
            SvSendMsg(sessionID, GmCallback.OnSendBulletinOK(ConvertBulletinInfo(bulletin)));
        }

        public void OnRemoveBulletin(int bulletinID, short sessionID)
        {
            if (GetGmPlayer(sessionID, "RemoveBulletin") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnRemoveBulletinFail(NotGm().ErrCode, NotGm().ErrMsg, bulletinID));
                return;
            }
            BulletinInfo bulletin = BulletinManager.Instance.GetBulletin(bulletinID);
            if (bulletin == null)
            {
                SvSendMsg(sessionID, GmCallback.OnRemoveBulletinFail((int)GmErrCode.NoSuchBulletin, "No such bulletin.", bulletinID));
                return;
            }
            // The send timer is killed before the bulletin leaves the manager, so it cannot fire
            // for a bulletin that is gone; -1 means no timer.
            if (bulletin.SendTimerID != -1)
                SortedParamTimer.GetInstance().KillTimer(bulletin.SendTimerID);
            BulletinManager.Instance.RemoveBulletin(bulletinID);
            // The bulletin is already out of memory when the delete is queued. The delegate only
            // chooses between the OK and Fail replies.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenRemoveBulletinInfoItem(bulletinID, delegate(DbAccessItem item)
            {
                if (item.Result.ErrCode == 0)
                    SvSendMsg(sessionID, GmCallback.OnRemoveBulletinOK(bulletinID));
                else
                    SvSendMsg(sessionID, GmCallback.OnRemoveBulletinFail(item.Result.ErrCode, item.Result.ErrMsg, bulletinID));
            }, null, false));
        }

        /// <summary>
        /// Sent at once to every player online (and to the world channel of the chat server); it
        /// is not kept.
        /// </summary>
        public void OnSendInstantBulletin(string context, short sessionID)
        {
            if (GetGmPlayer(sessionID, "SendInstantBulletin") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnSendInstantBulletinFail(NotGm().ErrCode, NotGm().ErrMsg));
                return;
            }
            if (string.IsNullOrEmpty(context) || context.Trim() == "")
            {
                SvSendMsg(sessionID, GmCallback.OnSendInstantBulletinFail((int)GmErrCode.EmptyContent, "The bulletin is empty."));
                return;
            }
            // The text goes into a one-item list, the parameter form the chat protocol's bulletin
            // message takes. The message is built once for every receiver.
            PtStringList contextList = new PtStringList();
            contextList.Add(context);
            byte[] msg = FengShenProtocolServer.ChatCallback.SendCallback.OnSendBulletin(contextList);
            // As in AnnounceShutdown, a copy of the online list is walked and players without a
            // connection are skipped. Nothing is saved to the database or to BulletinManager.
            foreach (PlayerInfo online in new List<PlayerInfo>(GetOnlinePlayers()))
            {
                if (online.SessionID >= 0)
                    SvSendMsg(online.SessionID, msg);
            }
            SvSendMsg(sessionID, GmCallback.OnSendInstantBulletinOK());
        }
        #endregion

        #region 聊天
        /// <summary>
        /// forbidMinutes: the minutes the emperor's player may not speak (negative: for ever).
        /// Saved on the account; a player online is told at once.
        /// </summary>
        public void OnForbidChat(string emperorName, int forbidMinutes, short sessionID)
        {
            // The checks run in order and stop at the first failure: GM session, then a player
            // emperor of that name, then a non-zero minute count. Zero is refused here because
            // SaveForbidChat reads 0 as lifting the ban.
            ErrInfo ei = null;
            EmperorInfo emperor = null;
            if (GetGmPlayer(sessionID, "ForbidChat") == null)
                ei = NotGm();
            else if ((emperor = GetPlayerEmperor(emperorName)) == null)
                ei = new ErrInfo((int)GmErrCode.NoSuchEmperor, "No such emperor.");
            else if (forbidMinutes == 0)
                ei = new ErrInfo((int)GmErrCode.InvalidMinutes, "No minutes given.");
            if (ei != null)
            {
                SvSendMsg(sessionID, GmCallback.OnForbidChatFail(ei.ErrCode, ei.ErrMsg, emperorName, forbidMinutes));
                return;
            }
            SaveForbidChat(emperor, forbidMinutes, sessionID);
        }

        public void OnCancelForbidChat(string emperorName, short sessionID)
        {
            EmperorInfo emperor = null;
            if (GetGmPlayer(sessionID, "CancelForbidChat") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnCancelForbidChatFail(NotGm().ErrCode, NotGm().ErrMsg, emperorName));
                return;
            }
            if ((emperor = GetPlayerEmperor(emperorName)) == null)
            {
                SvSendMsg(sessionID, GmCallback.OnCancelForbidChatFail((int)GmErrCode.NoSuchEmperor, "No such emperor.", emperorName));
                return;
            }
            // Cancelling is the same save with 0 minutes.
            SaveForbidChat(emperor, 0, sessionID);
        }

        /// <summary>
        /// 0 minutes lifts the ban.
        /// </summary>
        private void SaveForbidChat(EmperorInfo emperor, int forbidMinutes, short sessionID)
        {
            // now is taken once, so the saved start of the ban and the start set on a loaded
            // player are the same instant.
            DateTime now = GetTime();
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveForbidChatItem(emperor.EmperorName, now, forbidMinutes, delegate(DbAccessItem item)
            {
                if (item.Result.ErrCode != 0)
                {
                    // The minute count alone decides which request is answered: 0 gets the cancel
                    // replies, any other value gets the forbid replies.
                    if (forbidMinutes == 0)
                        SvSendMsg(sessionID, GmCallback.OnCancelForbidChatFail(item.Result.ErrCode, item.Result.ErrMsg, emperor.EmperorName));
                    else
                        SvSendMsg(sessionID, GmCallback.OnForbidChatFail(item.Result.ErrCode, item.Result.ErrMsg, emperor.EmperorName, forbidMinutes));
                    return;
                }
                // The player is looked up by the emperor's UserID. A loaded player gets the new
                // start and minutes even when not connected, but only a connected player under a
                // real ban (not a lift) is told.
                PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
                if (player != null)
                {
                    player.ForbidChatStartTime = now;
                    player.ForbidChatMinutes = forbidMinutes;
                    if (forbidMinutes != 0 && player.SessionID >= 0)
                        SvSendMsg(player.SessionID, GmCallback.OnForbidedChat(forbidMinutes));
                }
                if (forbidMinutes == 0)
                    SvSendMsg(sessionID, GmCallback.OnCancelForbidChatOK(emperor.EmperorName));
                else
                    SvSendMsg(sessionID, GmCallback.OnForbidChatOK(emperor.EmperorName, forbidMinutes));
            }, null, false));
        }
        #endregion

        #region 邮件、踢下线
        /// <summary>
        /// A system letter in the name Sender to the emperor Receiver. Result 0 = sent, -1 = not
        /// (no GM, no such emperor, no title).
        /// </summary>
        public void OnGMSendMail(string Sender, string Receiver, string Title, string Content, short sessionID)
        {
            // The emperor is looked up before the GM check. A non-GM session, an unknown or NPC
            // receiver, and an empty title all get the same result, -1.
            EmperorInfo receiver = GetPlayerEmperor(Receiver);
            if (GetGmPlayer(sessionID, "GMSendMail") == null || receiver == null || string.IsNullOrEmpty(Title))
            {
                SvSendMsg(sessionID, GmCallback.GMSendMailResult(-1));
                return;
            }
            Letter letter = new Letter();
            // Without a sender name, the letter uses the configured string with key "1".
            letter.Sender = string.IsNullOrEmpty(Sender) ? StringConfig.Instance.GetString("1") : Sender;
            // A system letter with sender id 0, no fee and no attachments. A null Content becomes
            // empty text.
            letter.SenderId = 0;
            letter.Receiver = receiver.EmperorName;
            letter.ReceiverId = receiver.UserID;
            letter.Type = (int)MailProtocolServer.EnumLetterType.System;
            letter.Title = Title;
            letter.Content = Content ?? "";
            letter.Time = DateTime.Now;
            letter.SysId = 0;
            letter.Fee = 0;
            letter.Attachments = new List<Attachment>();
            // Mail.Send's true or false becomes 0 or -1 in the reply.
            bool ret = Singleton<Mail>.Instance.Send(letter);
            SvSendMsg(sessionID, GmCallback.GMSendMailResult(ret ? 0 : -1));
        }

        public void OnKickOff(string emperorName, short sessionID)
        {
            if (GetGmPlayer(sessionID, "KickOff") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnKickOffFail(NotGm().ErrCode, NotGm().ErrMsg, emperorName));
                return;
            }
            EmperorInfo emperor = GetPlayerEmperor(emperorName);
            if (emperor == null)
            {
                SvSendMsg(sessionID, GmCallback.OnKickOffFail((int)GmErrCode.NoSuchEmperor, "No such emperor.", emperorName));
                return;
            }
            PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
            // A negative SessionID means the player is loaded but not connected, so there is no
            // connection to close.
            if (player == null || player.SessionID < 0)
            {
                SvSendMsg(sessionID, GmCallback.OnKickOffFail((int)GmErrCode.NotOnline, "The player is not online.", emperorName));
                return;
            }
            // The session id is kept before PlayerLogout, so the socket closed is the one the
            // notice went to, whatever the logout does to the player object.
            short playerSessionID = player.SessionID;
            // The order matters: the notice goes out while the connection is still open, the
            // player is logged out, and only then is the socket closed.
            SvSendMsg(playerSessionID, GmCallback.OnKickedOff());
            PlayerLogout(player, "Kicked off by GM");
            _socket.Close(playerSessionID);
            SvSendMsg(sessionID, GmCallback.OnKickOffOK(emperor.EmperorName));
        }
        #endregion

        #region 充值
        /// <summary>
        /// The GM credits money and gift certificates to an account (no reply to the tool); a
        /// player online is told his new money.
        /// </summary>
        public void OnOnePlayerRecharge(string accountName, int addedMoney, int getedGiftCertificate, short sessionID)
        {
            // No reply reaches the tool on any path; refusals and results go only to the log.
            if (GetGmPlayer(sessionID, "OnePlayerRecharge") == null)
                return;
            // Both amounts must be non-negative, and at least one must be above zero. Example: 100
            // money with 0 gift passes; 0 and 0 is refused; -5 and 10 is refused.
            if (string.IsNullOrEmpty(accountName) || addedMoney < 0 || getedGiftCertificate < 0 || addedMoney + getedGiftCertificate == 0)
            {
                SvLogger.Warn("OnePlayerRecharge Fail : Account = {0}, Money = {1}, Gift = {2}, invalid amount.", accountName, addedMoney, getedGiftCertificate);
                return;
            }
            // byWeb is false for the GM's own credit, and the resulting status only reaches the
            // log.
            Recharge(accountName, addedMoney, getedGiftCertificate, PayType.GmRecharge, false, delegate(int status)
            {
                SvLogger.Info("OnePlayerRecharge : Account = {0}, Money = {1}, Gift = {2}, Status = {3}.", accountName, addedMoney, getedGiftCertificate, status);
            });
        }

        /// <summary>
        /// Credits the account (xspz_Recharge, ResultValut: 0 = done, 1 = no such account) and
        /// reloads the money of a player online; done gets the status.
        /// </summary>
        private void Recharge(string account, int money, int gift, PayType type, bool byWeb, System.Action<int> done)
        {
            // The procedure gets the server's owner name, both amounts, the type as int and byWeb.
            // A database error makes its ErrCode the status. Otherwise the status is the value of
            // the last stored-procedure parameter after the call.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.DoRecharge(ConfigInfo.Instance.OwnerName, account, money, gift, (int)type, byWeb, delegate(DbAccessItem item)
            {
                // Example: ErrCode 0 with a last parameter of 1 gives status 1 (no account) and no
                // money refresh. ErrCode 0 with 0 gives status 0 and a refresh.
                int status = item.Result.ErrCode != 0 ? item.Result.ErrCode
                    : HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)item.SpParams[item.SpParams.Count - 1]).Value);
                // The money is reloaded only after a credit that went through. done is called on
                // both paths, with the status.
                if (status == 0)
                    RefreshPlayerMoney(account);
                done(status);
            }, null, false));
        }

        private void RefreshPlayerMoney(string account)
        {
            // Only a player that PlayerManager holds under this account name is refreshed.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(account);
            if (player == null)
                return;
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenGetMoneyAndGiftCertificateItem(player.UserID, delegate(DbAccessItem item)
            {
                // A failed read or an empty result leaves the player's money as it was, and the
                // failure is only logged.
                if (item.Result.ErrCode != 0 || item.OutDs == null || item.OutDs.Tables.Count == 0 || item.OutDs.Tables[0].Rows.Count == 0)
                {
                    SvLogger.Error("GetMoney Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.", player.UserID, item.Result.ErrCode, item.Result.ErrMsg);
                    return;
                }
                // Money and gift certificates are both overwritten from the first row, then a
                // connected player is sent both totals.
                player.Money = HTBaseFunc.NullToInt(item.OutDs.Tables[0].Rows[0]["Money"]);
                player.GiftCertificate = HTBaseFunc.NullToInt(item.OutDs.Tables[0].Rows[0]["GiftCertificate"]);
                if (player.SessionID >= 0)
                    SvSendMsg(player.SessionID, FengShenProtocolServer.LoginCallback.SendCallback.OnPlayerRechargeAccept(player.Money, player.GiftCertificate));
            }, null, false));
        }

        /// <summary>
        /// The pay server's order: logged (an order taken before is refused), then the account is
        /// credited, then the log gets the status the reply carries.
        /// </summary>
        private void PayOrder(PayType type, string userFrom, string orderId, string account, int amount, System.Action<System.Action<int>> credit, System.Action<int> reply)
        {
            // Step one logs the order. A failed log call (for instance the code for an order
            // already taken) ends the order with the log's ErrCode as the reply, and the account
            // is not credited.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.SavePlayerPayLog((int)type, userFrom, orderId, account, amount, true, delegate(DbAccessItem logItem)
            {
                if (logItem.Result.ErrCode != 0)
                {
                    reply(logItem.Result.ErrCode);
                    return;
                }
                // Step two: credit performs the actual credit and calls back with its status. Only
                // then is the log entry updated.
                credit(delegate(int status)
                {
                    // Step three writes the status to this order's log entry. The reply to the pay
                    // server goes out right away without waiting for this update, and a failed
                    // update is only logged.
                    DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.UpdatePlayerPayStatus((int)type, userFrom, orderId, account, (short)status, delegate(DbAccessItem statusItem)
                    {
                        if (statusItem.Result.ErrCode != 0)
                            SvLogger.Error("UpdatePlayerPayStatus Fail : OrderID = {0}, ErrCode = {1}, ErrMsg = {2}.", orderId, statusItem.Result.ErrCode, statusItem.Result.ErrMsg);
                    }, null, true));
                    reply(status);
                });
            }, null, false));
        }

        public void OnRechargeMoney(string userFrom, string orderId, string account, int amount, int webSessionId, short sessionID)
        {
            if (GetGmPlayer(sessionID, "RechargeMoney") == null)
                return;
            // A non-positive amount or a missing order id is refused with InvalidAmount before the
            // order is logged.
            if (amount <= 0 || string.IsNullOrEmpty(orderId))
            {
                SvSendMsg(sessionID, GmCallback.OnRechargeMoneyResult(userFrom, orderId, (int)PayStatus.InvalidAmount, webSessionId));
                return;
            }
            // The amount goes to money while gift certificates stay 0, and the recharge goes out
            // with byWeb true.
            PayOrder(PayType.Money, userFrom, orderId, account, amount,
                delegate(System.Action<int> done) { Recharge(account, amount, 0, PayType.Money, true, done); },
                delegate(int status) { SvSendMsg(sessionID, GmCallback.OnRechargeMoneyResult(userFrom, orderId, status, webSessionId)); });
        }

        public void OnRechargeGift(string userFrom, string orderId, string account, int amount, int webSessionId, short sessionID)
        {
            if (GetGmPlayer(sessionID, "RechargeGift") == null)
                return;
            if (amount <= 0 || string.IsNullOrEmpty(orderId))
            {
                SvSendMsg(sessionID, GmCallback.OnRechargeGiftResult(userFrom, orderId, (int)PayStatus.InvalidAmount, webSessionId));
                return;
            }
            // As in OnRechargeMoney, except that the amount goes to gift certificates and money
            // stays 0.
            PayOrder(PayType.Gift, userFrom, orderId, account, amount,
                delegate(System.Action<int> done) { Recharge(account, 0, amount, PayType.Gift, true, done); },
                delegate(int status) { SvSendMsg(sessionID, GmCallback.OnRechargeGiftResult(userFrom, orderId, status, webSessionId)); });
        }

        /// <summary>
        /// goods: "goodsID=num;goodsID=num...", each a goods of the goods table, num above 0.
        /// </summary>
        private static List<int[]> ParseGoods(string goods)
        {
            List<int[]> list = new List<int[]>();
            // Empty pieces between semicolons are dropped, and a null string counts as empty.
            // Example: "101=2;;205=1" gives [101,2] and [205,1], provided GoodsManager knows both
            // ids.
            foreach (string part in (goods ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] idNum = part.Split('=');
                int goodsID, num;
                // One bad piece rejects the whole string: not exactly one '=', a non-number on
                // either side, a count of 0 or less, or an id unknown to GoodsManager. Example:
                // "101=0;205=1" gives null. A repeated id stays as two entries.
                if (idNum.Length != 2 || !int.TryParse(idNum[0].Trim(), out goodsID) || !int.TryParse(idNum[1].Trim(), out num)
                    || num <= 0 || GoodsManager.Instance.GetGoods(goodsID) == null)
                    return null;
                list.Add(new int[] { goodsID, num });
            }
            // An empty list becomes null, so callers get either null or at least one entry;
            // PresendGoods reads index 0 without a check.
            return list.Count > 0 ? list : null;
        }

        public void OnPresentGoods(string userFrom, string orderId, string account, string goods, int webSessionId, short sessionID)
        {
            if (GetGmPlayer(sessionID, "PresentGoods") == null)
                return;
            List<int[]> list = ParseGoods(goods);
            // Bad goods or a missing order id are refused with InvalidGoods before anything is
            // logged.
            if (list == null || string.IsNullOrEmpty(orderId))
            {
                SvSendMsg(sessionID, GmCallback.OnPresentGoodsResult(userFrom, orderId, (int)PayStatus.InvalidGoods, webSessionId));
                return;
            }
            // The pay log's amount is the total number of items: "101=2;205=1" logs 3.
            int total = 0;
            foreach (int[] idNum in list)
                total += idNum[1];
            // The goods of the order are presented one after another, starting at index 0. done
            // gets the first failing code, or 0 after the last entry.
            PayOrder(PayType.Goods, userFrom, orderId, account, total,
                delegate(System.Action<int> done) { PresendGoods(account, list, 0, done); },
                delegate(int status) { SvSendMsg(sessionID, GmCallback.OnPresentGoodsResult(userFrom, orderId, status, webSessionId)); });
        }

        /// <summary>
        /// The goods from index on go into the account's bag one after the other (xspz_PresendGoods,
        /// code 1 = no such account); a player online gets each in his bag.
        /// </summary>
        private void PresendGoods(string account, List<int[]> list, int index, System.Action<int> done)
        {
            // One database call per entry, and the next is queued only from the previous call's
            // callback. Goods therefore go in list order and a failure stops the rest; nothing
            // here takes back entries given before it.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.DoPresendGoods(account, list[index][0], list[index][1], delegate(DbAccessItem item)
            {
                PlayerInfo player = PlayerManager.Instance.GetPlayer(account);
                // A loaded player also gets the goods in his in-memory bag, passed as the goods
                // object, the count, and the fixed arguments 0 and false.
                if (player != null && item.Result.ErrCode == 0)
                    player.AfterReceiptBagGoodsSucc(new object[] { GoodsManager.Instance.GetGoods(list[index][0]), list[index][1], 0, false });
                // Example with three entries: success at index 0 and 1 and a failure at 2 calls
                // done with index 2's ErrCode. Three successes call done with 0 after index 2.
                if (item.Result.ErrCode != 0 || index + 1 == list.Count)
                    done(item.Result.ErrCode);
                else
                    PresendGoods(account, list, index + 1, done);
            }, null, false));
        }

        /// <summary>
        /// status 0: the account exists on this server (xspp_CheckAccount code 1: no such account).
        /// </summary>
        public void OnCheckAccount(string account, int webSessionId, short sessionID)
        {
            if (GetGmPlayer(sessionID, "CheckAccount") == null)
                return;
            // A null account is checked as empty text. The database's ErrCode is the status sent
            // back, along with the account as it arrived and the pay server's webSessionId.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.CheckAccount(account ?? "", delegate(DbAccessItem item)
            {
                SvSendMsg(sessionID, GmCallback.OnCheckAccoutResult(account, item.Result.ErrCode, webSessionId));
            }, null, false));
        }

        public void OnPingPayServer(short sessionID)
        {
            if (GetGmPlayer(sessionID, "PingPayServer") == null)
                return;
            // The pinging session is handed to PlayerManager.AddActivePlayer before the reply is
            // sent.
            PlayerManager.Instance.AddActivePlayer(sessionID);
            SvSendMsg(sessionID, GmCallback.OnPingPayServer());
        }
        #endregion

        #region 道具发奖
        /// <summary>
        /// The goods go into the account's bag (xsp_ReceiptBagGoodsByAccount); one reply for each
        /// goods.
        /// </summary>
        public void OnPresendGoods(string accountName, string presentGoods, short sessionID)
        {
            List<int[]> list = ParseGoods(presentGoods);
            if (GetGmPlayer(sessionID, "PresendGoods") == null || list == null)
            {
                // Parsing comes first, so bad goods are reported as InvalidGoods even to a non-GM
                // session, and a valid list from a non-GM session gets NotGm. Both failures name
                // goods 0 and count 0.
                ErrInfo ei = list == null ? new ErrInfo((int)GmErrCode.InvalidGoods, "Invalid goods.") : NotGm();
                SvSendMsg(sessionID, GmCallback.OnPresendGoodsFail(ei.ErrCode, ei.ErrMsg, accountName, 0, 0));
                return;
            }
            // One timestamp is shared by every entry of the request.
            DateTime now = GetTime();
            foreach (int[] idNum in list)
            {
                // Copied into locals inside the loop so each callback keeps its own goods and
                // count.
                int goodsID = idNum[0], num = idNum[1];
                // Each entry is its own database call with receipt mode GmPresentReceiptMode. All
                // are queued together and each sends its own OK or Fail, so one failure does not
                // stop the others.
                DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenReceiptBagGoodsItem(accountName, goodsID, num, 0, false, now, GmPresentReceiptMode, delegate(DbAccessItem item)
                {
                    if (item.Result.ErrCode != 0)
                    {
                        SvSendMsg(sessionID, GmCallback.OnPresendGoodsFail(item.Result.ErrCode, item.Result.ErrMsg, accountName, goodsID, num));
                        return;
                    }
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(accountName);
                    if (player != null)
                        player.AfterReceiptBagGoodsSucc(new object[] { GoodsManager.Instance.GetGoods(goodsID), num, 0, false });
                    SvSendMsg(sessionID, GmCallback.OnPresendGoodsOK(accountName, goodsID, num));
                }, null, false));
            }
        }

        /// <summary>
        /// As OnPresendGoods, through the present procedure (xspz_PresendGoods).
        /// </summary>
        public void OnPresendGoods2(string accountName, string presentGoods, short sessionID)
        {
            List<int[]> list = ParseGoods(presentGoods);
            if (GetGmPlayer(sessionID, "PresendGoods2") == null || list == null)
            {
                ErrInfo ei = list == null ? new ErrInfo((int)GmErrCode.InvalidGoods, "Invalid goods.") : NotGm();
                SvSendMsg(sessionID, GmCallback.OnPresendGoods2Fail(ei.ErrCode, ei.ErrMsg, accountName, 0, 0));
                return;
            }
            foreach (int[] idNum in list)
            {
                int goodsID = idNum[0], num = idNum[1];
                // Unlike OnPresentGoods, each entry becomes its own one-item PresendGoods chain.
                // The entries do not wait for each other, and one failure does not stop the rest.
                PresendGoods(accountName, new List<int[]> { idNum }, 0, delegate(int status)
                {
                    // Status 1 from the present procedure means no such account; any other
                    // non-zero status gets a general message.
                    if (status == 0)
                        SvSendMsg(sessionID, GmCallback.OnPresendGoods2OK(accountName, goodsID, num));
                    else
                        SvSendMsg(sessionID, GmCallback.OnPresendGoods2Fail(status, status == 1 ? "No such account." : "The goods were not presented.", accountName, goodsID, num));
                });
            }
        }
        #endregion

        #region 重新加载
        public void OnReloadGoods(short sessionID)
        {
            if (GetGmPlayer(sessionID, "ReloadGoods") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnReloadGoodsFail(NotGm().ErrCode, NotGm().ErrMsg));
                return;
            }
            DataTable goods = null, mallGoods = null;
            // The first delegate loads the goods table and then the mall goods table, stopping at
            // the first error. The second delegate gets that ErrInfo and reads the tables through
            // the captured locals.
            RunOnDbThen(delegate
                {
                    ErrInfo ei = DbAccess.Instance.LoadGoodsInfo(out goods);
                    return ei.ErrCode != 0 ? ei : DbAccess.Instance.LoadMallGoodsInfo(out mallGoods);
                },
                delegate(ErrInfo ei)
                {
                    // If the database load worked but GoodsManager refused a table, the result
                    // becomes LoadFail. The && stops after a refused goods table, so the mall
                    // table is then not applied.
                    if (ei.ErrCode == 0 && !(GoodsManager.Instance.InitGoodsList(goods) && GoodsManager.Instance.InitMallGoodsList(mallGoods)))
                        ei = new ErrInfo((int)GmErrCode.LoadFail, "The goods tables were refused.");
                    if (ei.ErrCode == 0)
                        SvSendMsg(sessionID, GmCallback.OnReloadGoodsOK());
                    else
                        SvSendMsg(sessionID, GmCallback.OnReloadGoodsFail(ei.ErrCode, ei.ErrMsg));
                });
        }

        public void OnReloadDirtyWords(short sessionID)
        {
            if (GetGmPlayer(sessionID, "ReloadDirtyWords") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnReloadDirtyWordsFail(NotGm().ErrCode, NotGm().ErrMsg));
                return;
            }
            // Success is read from DirtyWordsManager.Invaild after the reload; when it is set, the
            // word files could not be read.
            DirtyWordsManager.Instance.ReloadDirtyWords();
            if (DirtyWordsManager.Invaild)
                SvSendMsg(sessionID, GmCallback.OnReloadDirtyWordsFail((int)GmErrCode.LoadFail, "The dirty word files could not be read."));
            else
                SvSendMsg(sessionID, GmCallback.OnReloadDirtyWordsOK());
        }

        public void OnQueryConsumeGoodsInWorldChat(short sessionID)
        {
            if (GetGmPlayer(sessionID, "QueryConsumeGoodsInWorldChat") == null)
                return;
            // Answers from the in-memory switch, which OnLoadGmSettingFinish and
            // OnSetConsumeGoodsInWorldChat set.
            SvSendMsg(sessionID, GmCallback.OnQueryConsumeGoodsInWorldChatOK(ConfigInfo.Instance.ConsumeGoodsInWorldChat));
        }

        public void OnSetConsumeGoodsInWorldChat(bool consumeGoods, short sessionID)
        {
            if (GetGmPlayer(sessionID, "SetConsumeGoodsInWorldChat") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnSetConsumeGoodsInWorldChatFail(NotGm().ErrCode, NotGm().ErrMsg, consumeGoods));
                return;
            }
            // Saved as "1" or "0", the values OnLoadGmSettingFinish reads at start-up. The switch
            // changes in memory only after a successful save.
            SaveGmSetting(ConsumeGoodsInWorldChatSetting, consumeGoods ? "1" : "0", delegate(DbAccessItem item)
            {
                if (item.Result.ErrCode != 0)
                {
                    SvSendMsg(sessionID, GmCallback.OnSetConsumeGoodsInWorldChatFail(item.Result.ErrCode, item.Result.ErrMsg, consumeGoods));
                    return;
                }
                ConfigInfo.Instance.ConsumeGoodsInWorldChat = consumeGoods;
                SvSendMsg(sessionID, GmCallback.OnSetConsumeGoodsInWorldChatOK(consumeGoods));
            });
        }
        #endregion

        #region 战报清理
        /// <summary>
        /// The reports of the players not online for NotOnlineDays days are deleted.
        /// </summary>
        public void OnDelOfflineReports(float NotOnlineDays, short sessionID)
        {
            // A non-GM session or a negative day count is dropped without a reply.
            if (GetGmPlayer(sessionID, "DelOfflineReports") == null || NotOnlineDays < 0)
                return;
            ArrayList param = new ArrayList();
            // The cut-off is now minus the days, so fractions work: 0.5 days is 12 hours before
            // now. The procedure runs on the long-operation pool, and its result only reaches the
            // log.
            param.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_before", "datetime", GetTime().AddDays(-NotOnlineDays), false));
            DbAccessPool.LongOperationDbAccess.Push(new DbAccessItem("xsp_GmDelOfflineReports", param, delegate(DbAccessItem item)
            {
                SvLogger.Info("DelOfflineReports : Days = {0}, ErrCode = {1}, ErrMsg = {2}.", NotOnlineDays, item.Result.ErrCode, item.Result.ErrMsg);
            }, null, false));
        }

        /// <summary>
        /// The reports (and guild reports) older than OutDays days are deleted, from the database
        /// and from the reports of the players online.
        /// </summary>
        public void OnDelOutTimeReports(float OutDays, short sessionID)
        {
            if (GetGmPlayer(sessionID, "DelOutTimeReports") == null || OutDays < 0)
                return;
            DateTime before = GetTime().AddDays(-OutDays);
            // The loaded report lists are pruned at once, without waiting for the database call,
            // using the same cut-off. In memory, a report created exactly at the cut-off is
            // removed too.
            foreach (List<Report> reports in Singleton<ReportTable>.Instance.reports.Values)
                reports.RemoveAll(delegate(Report r) { return r.CreateTime <= before; });
            ArrayList param = new ArrayList();
            param.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_before", "datetime", before, false));
            DbAccessPool.LongOperationDbAccess.Push(new DbAccessItem("xsp_GmDelOutTimeReports", param, delegate(DbAccessItem item)
            {
                SvLogger.Info("DelOutTimeReports : Days = {0}, ErrCode = {1}, ErrMsg = {2}.", OutDays, item.Result.ErrCode, item.Result.ErrMsg);
            }, null, false));
        }
        #endregion

        #region 军队、将领、皇帝
        /// <summary>
        /// Every army of the emperor's cities, whatever it does.
        /// </summary>
        private List<ArmyInfo> GetEmperorArmies(EmperorInfo emperor)
        {
            List<ArmyInfo> armies = new List<ArmyInfo>();
            // An emperor without a city list has no armies.
            if (emperor.CityList == null)
                return armies;
            foreach (PlayerCityInfo city in emperor.CityList.Values)
            {
                // Four sources are merged for each city: the armies at the city's field, plus the
                // spy, transit and translate armies the manager lists for it.
                ArrayList all = new ArrayList();
                all.AddRange(ArmyManager.Instance.GetArmyListBelongToField(city.Position));
                all.AddRange(ArmyManager.Instance.GetSpyArmyList(city));
                all.AddRange(ArmyManager.Instance.GetTransitArmyList(city));
                all.AddRange(ArmyManager.Instance.GetTranslateArmyList(city));
                foreach (ArmyInfo army in all)
                {
                    // An army counts only if its own city is this city, which drops other cities'
                    // armies found at the same field. Contains keeps an army returned by several
                    // sources to a single entry.
                    if (army != null && army.City != null && army.City.CityID == city.CityID && !armies.Contains(army))
                        armies.Add(army);
                }
            }
            return armies;
        }

        public void OnGmQueryArmy(string emperorName, short sessionID)
        {
            if (GetGmPlayer(sessionID, "GmQueryArmy") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmQueryArmyFail(NotGm().ErrCode, NotGm().ErrMsg, emperorName));
                return;
            }
            EmperorInfo emperor = GetPlayerEmperor(emperorName);
            if (emperor == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmQueryArmyFail((int)GmErrCode.NoSuchEmperor, "No such emperor.", emperorName));
                return;
            }
            PtArmyList list = new PtArmyList();
            // Every army is converted and listed, whatever its task or status.
            foreach (ArmyInfo army in GetEmperorArmies(emperor))
                list.Add(ConvertArmyInfo(army));
            SvSendMsg(sessionID, GmCallback.OnGmQueryArmyOK(emperor.EmperorName, list));
        }

        private static int GetCallbackSpeed(ArmyInfo army)
        {
            // The return speed depends on the army's task. Spies use the configured spy speed, and
            // transit and translate armies ask the manager for those speeds. Every other task uses
            // the go-war speed for the army's city, target and generals.
            return army.Task == EnumArmyTask.Spy ? ConfigInfo.Instance.ArmySpySpeed
                : army.Task == EnumArmyTask.Transit ? ArmyManager.Instance.GetTransitSpeed(army.City)
                : army.Task == EnumArmyTask.Translate ? ArmyManager.Instance.GetArmyTranslateSpeed(army.City, army.TargetPos, army.GeneralLeadList)
                : ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList);
        }

        /// <summary>
        /// The army turns back to its city as its owner would call it back (on its way out or
        /// stationed); bForce also turns back an army at any other task that is not returning.
        /// </summary>
        private ErrInfo GmCallbackArmy(ArmyInfo army, bool bForce)
        {
            // The test is on Status, not Task. An army already returning or disbanded is refused
            // even with bForce. Without bForce, only GoUpTo and Residence pass.
            if (army.Status == EnumArmyStatus.Return || army.Status == EnumArmyStatus.Disband
                || (!bForce && army.Status != EnumArmyStatus.GoUpTo && army.Status != EnumArmyStatus.Residence))
                return new ErrInfo((int)GmErrCode.ArmyCannotReturn, "The army cannot be called back now.");
            // The manager carries out the turn-back at the speed for the army's task, and its
            // ErrInfo is the result.
            return ArmyManager.Instance.ArmyCallbackDeal(army, GetCallbackSpeed(army));
        }

        public void OnGmCallbackArmy(string armyID, bool bForce, short sessionID)
        {
            if (GetGmPlayer(sessionID, "GmCallbackArmy") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmCallbackArmyFail(NotGm().ErrCode, NotGm().ErrMsg, armyID));
                return;
            }
            ArmyInfo army = string.IsNullOrEmpty(armyID) ? null : ArmyManager.Instance.GetArmy(armyID);
            // An army without a city is treated as unknown, since the speed lookups and the
            // call-back use army.City.
            ErrInfo ei = army == null || army.City == null ? new ErrInfo((int)GmErrCode.NoSuchArmy, "No such army.") : GmCallbackArmy(army, bForce);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, GmCallback.OnGmCallbackArmyOK(armyID));
            else
                SvSendMsg(sessionID, GmCallback.OnGmCallbackArmyFail(ei.ErrCode, ei.ErrMsg, armyID));
        }

        /// <summary>
        /// The army the general leads is called back to its city.
        /// </summary>
        public void OnGmCallbackGeneral(string emperorName, string generalName, short sessionID)
        {
            ErrInfo ei;
            EmperorInfo emperor = null;
            ArmyInfo generalArmy = null;
            // The checks stop at the first failure: GM session, then player emperor, then a
            // general of that name among the emperor's free generals, then an army he leads.
            if (GetGmPlayer(sessionID, "GmCallbackGeneral") == null)
                ei = NotGm();
            else if ((emperor = GetPlayerEmperor(emperorName)) == null)
                ei = new ErrInfo((int)GmErrCode.NoSuchEmperor, "No such emperor.");
            else if (FindGeneral(emperor, generalName, false) == null)
                ei = new ErrInfo((int)GmErrCode.NoSuchGeneral, "No such general.");
            else
            {
                // Every army of the emperor is searched, and the general matches by Name or
                // ShowName. If he appears in more than one army, the last one found is used.
                foreach (ArmyInfo army in GetEmperorArmies(emperor))
                {
                    if (army.GeneralLeadList == null)
                        continue;
                    foreach (ArmyGeneralLeadInfo lead in army.GeneralLeadList.Values)
                    {
                        if (lead.General != null && (lead.General.Name == generalName || lead.General.ShowName == generalName))
                            generalArmy = army;
                    }
                }
                // A general who leads no army is refused. Otherwise the call-back is forced, so
                // his army turns back at any status except returning or disbanded.
                ei = generalArmy == null ? new ErrInfo((int)GmErrCode.GeneralNotInArmy, "The general is in his city.") : GmCallbackArmy(generalArmy, true);
            }
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, GmCallback.OnGmCallbackGeneralOK(emperor.EmperorName, generalName));
            else
                SvSendMsg(sessionID, GmCallback.OnGmCallbackGeneralFail(ei.ErrCode, ei.ErrMsg, emperorName, generalName));
        }

        /// <summary>
        /// The general of the emperor's cities (captive: among their captives) by name or shown name.
        /// </summary>
        private static GeneralInfo FindGeneral(EmperorInfo emperor, string generalName, bool captive)
        {
            // captive chooses which list of each city is searched: CaptivedGeneralList or
            // GeneralList.
            if (emperor.CityList == null || string.IsNullOrEmpty(generalName))
                return null;
            foreach (PlayerCityInfo city in emperor.CityList.Values)
            {
                foreach (GeneralInfo general in (captive ? city.CaptivedGeneralList : city.GeneralList).Values)
                {
                    // The first match by Name or ShowName, in city order, wins. With duplicate
                    // names, a later general cannot be reached this way.
                    if (general.Name == generalName || general.ShowName == generalName)
                        return general;
                }
            }
            return null;
        }

        public void OnGmQueryGeneral(string emperorName, short sessionID)
        {
            if (GetGmPlayer(sessionID, "GmQueryGeneral") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmQueryGeneralFail(NotGm().ErrCode, NotGm().ErrMsg, emperorName));
                return;
            }
            EmperorInfo emperor = GetPlayerEmperor(emperorName);
            if (emperor == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmQueryGeneralFail((int)GmErrCode.NoSuchEmperor, "No such emperor.", emperorName));
                return;
            }
            PtGeneralList list = new PtGeneralList();
            // Free generals, then captives, city by city, all in one list.
            foreach (PlayerCityInfo city in emperor.CityList.Values)
            {
                foreach (GeneralInfo general in city.GeneralList.Values)
                    list.Add(ConvertGeneralInfo(general));
                foreach (GeneralInfo general in city.CaptivedGeneralList.Values)
                    list.Add(ConvertGeneralInfo(general));
            }
            SvSendMsg(sessionID, GmCallback.OnGmQueryGeneralOK(emperor.EmperorName, list));
        }

        public void OnGmQueryEmperor(string emperorName, short sessionID)
        {
            if (GetGmPlayer(sessionID, "GmQueryEmperor") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmQueryEmperorFail(NotGm().ErrCode, NotGm().ErrMsg, emperorName));
                return;
            }
            EmperorInfo emperor = GetPlayerEmperor(emperorName);
            if (emperor == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmQueryEmperorFail((int)GmErrCode.NoSuchEmperor, "No such emperor.", emperorName));
                return;
            }
            PtCityList cities = new PtCityList();
            foreach (PlayerCityInfo city in emperor.CityList.Values)
                cities.Add(ConvertCityInfo(city));
            SvSendMsg(sessionID, GmCallback.OnGmQueryEmperorOK(ConvertEmperorInfo(emperor), cities));
        }

        /// <summary>
        /// A captive general held in the emperor's cities is set free at once, as when his
        /// captivity runs out (GeneralInfo.OnRaptiveGeneralOverTime).
        /// </summary>
        public void OnGmReleaseCaptiveGeneral(string emperorName, string generalName, short sessionID)
        {
            EmperorInfo emperor;
            if (GetGmPlayer(sessionID, "GmReleaseCaptiveGeneral") == null)
            {
                // The Fail replies of this request carry only a message.
                SvSendMsg(sessionID, GmCallback.OnGmReleaseCaptiveGeneralFail(NotGm().ErrMsg));
                return;
            }
            if ((emperor = GetPlayerEmperor(emperorName)) == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmReleaseCaptiveGeneralFail("No such emperor."));
                return;
            }
            GeneralInfo general = FindGeneral(emperor, generalName, true);
            // Only a general found among the captives and still in the Captive state can be
            // released.
            if (general == null || general.State != EnumGeneralStatus.Captive)
            {
                SvSendMsg(sessionID, GmCallback.OnGmReleaseCaptiveGeneralFail("No such captive general."));
                return;
            }
            // A captive with no armed timer gets one through DeelRaptiveGeneralTimer, so there is
            // a real timer id to kill and to pass on.
            if (general.RaptivedGeneralTimer == -1)
                general.DeelRaptiveGeneralTimer();
            long timerID = general.RaptivedGeneralTimer;
            // The timer is killed so it cannot fire a second release later. Its handler is then
            // called directly, as if it had fired once with no elapsed time.
            SortedParamTimer.GetInstance().KillTimer(timerID);
            general.OnRaptiveGeneralOverTime(1, 0, timerID, null);
            // Success is judged by the state afterwards: a general still Captive was not released
            // by the handler.
            if (general.State == EnumGeneralStatus.Captive)
                SvSendMsg(sessionID, GmCallback.OnGmReleaseCaptiveGeneralFail("The general could not be released."));
            else
                SvSendMsg(sessionID, GmCallback.OnGmReleaseCaptiveGeneralOK());
        }
        #endregion

        #region 任务、声望
        /// <summary>
        /// The quests are read again from the database.
        /// </summary>
        public void OnGmUpdateQuest(string GMName, short sessionID)
        {
            if (GetGmPlayer(sessionID, "GmUpdateQuest") == null)
            {
                SvSendMsg(sessionID, GmCallback.OnGmUpdateQuestFail(NotGm().ErrCode, NotGm().ErrMsg));
                return;
            }
            // GMName comes from the request. It is used only in the log line and is not checked
            // against the session's GM.
            ErrInfo ei = Singleton<QuestTable>.Instance.UpdateQuest();
            SvLogger.Info("GmUpdateQuest : GM = {0}, ErrCode = {1}, ErrMsg = {2}.", GMName, ei.ErrCode, ei.ErrMsg);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, GmCallback.OnGmUpdateQuestOK());
            else
                SvSendMsg(sessionID, GmCallback.OnGmUpdateQuestFail(ei.ErrCode, ei.ErrMsg));
        }

        /// <summary>
        /// Each emperor of the list gains AddReputation (the point fight's share, AddPercent of
        /// his guild's gain, worked out by the tool); the emperor is saved.
        /// </summary>
        public void OnGmUpdateUsersReputation(PtContentionEmperorList ContentionEmperorList, short sessionID)
        {
            if (GetGmPlayer(sessionID, "GmUpdateUsersReputation") == null)
                return;
            foreach (PtContentionEmperorInfo info in ContentionEmperorList)
            {
                // Looked up by UserID; EmperorName is used only in the warning. An unknown or NPC
                // emperor is skipped, and the rest of the list still runs.
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(info.UserID);
                if (emperor == null || emperor.IsNPC)
                {
                    SvLogger.Warn("GmUpdateUsersReputation : no emperor for UserID = {0}, EmperorName = {1}.", info.UserID, info.EmperorName);
                    continue;
                }
                // AddReputation may be negative, and the total is floored at 0. Example: 50 with
                // -80 gives 0, and 50 with 30 gives 80. The emperor is then saved.
                emperor.Reputation = Math.Max(0, emperor.Reputation + info.AddReputation);
                EmperorManager.Instance.DealSaveEmperorInfo(emperor, false);
            }
        }

        /// <summary>
        /// The lists name the users; the reply fills in their guild, its reputation (the sum of
        /// its members') and, for the second list, the guild's name (its time stays as the tool sent it).
        /// </summary>
        public void OnGetGuildReputationList(PtGuildReputationList PtGuildReputationList, PtOverTimeGuildUserList PtOverTimeGuildUserList, short sessionID)
        {
            if (GetGmPlayer(sessionID, "GetGuildReputationList") == null)
                return;
            GuildTable guilds = Singleton<GuildTable>.Instance;
            PtGuildReputationList reputations = new PtGuildReputationList();
            foreach (PtGuildReputationInfo info in PtGuildReputationList)
            {
                PtGuildReputationInfo pt = info;
                // A user in no guild gets guild id 0 and reputation 0. Otherwise the guild's
                // reputation comes from GuildTable.
                Guild guild = guilds.GetUserGuild(info.UserID);
                pt.GuildId = guild != null ? guild.Id : 0;
                pt.GuildReputation = guild != null ? guilds.GetGuildReputation(guild.Id) : 0;
                reputations.Add(pt);
            }
            PtOverTimeGuildUserList users = new PtOverTimeGuildUserList();
            foreach (PtOverTimeGuildUserInfo info in PtOverTimeGuildUserList)
            {
                PtOverTimeGuildUserInfo pt = info;
                // Only the guild id and name are filled in for this list; a user in no guild gets
                // 0 and empty text.
                Guild guild = guilds.GetUserGuild(info.UserID);
                pt.GuildId = guild != null ? guild.Id : 0;
                pt.GuildName = guild != null ? guild.Name : "";
                users.Add(pt);
            }
            // Both lists go back in one reply, each in the order it arrived.
            SvSendMsg(sessionID, GmCallback.OnGetGuildReputationList(reputations, users));
        }
        #endregion
    }
}
