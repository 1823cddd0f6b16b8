/*
 * Handles a connected player's requests for running the realm. These cover renaming the emperor,
 * flag, cities and vassal feuds, switching to peace or vacation and back, setting a city's open,
 * tax and depot save rates, appeasing and levying, exchanging a new-player card and reporting the
 * play-time limit. Each handler finds the player by session and returns silently when there is no
 * player or emperor. It validates into an ErrInfo and sends the Fail callback on the first error;
 * otherwise it changes the in-memory state, queues a database save and sends the OK callback.
 * Cooldowns are OperateManager records keyed by user and operate id, and the status change and
 * card exchange answer from database completion callbacks that carry their state in FinishParams.
 */
using System;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 内政操作: names, the player status, and the running of a city (open rates, tax, appeasing
    /// the people, levies, the depot), the vassal's feud name, card exchange and the client
    /// button limit.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.OperRequest.IReceiveRequest
    {
        /// <summary>
        /// Morale and complaint move by this much for each step of an appeasement, and morale
        /// drops by it for a levy.
        /// </summary>
        public const int AppeaseMoraleStep = 5;
        /// <summary>
        /// Gold each step of an appeasement gives out, for every 100 people of the city.
        /// </summary>
        public const int AppeaseGoldPerHundredPopulation = 10;
        /// <summary>
        /// Upper bound for the appeaseOper multiple accepted by OnAppeasePeople; with 1 as the
        /// lower bound, a request may scale the gold cost and the morale step by 1 to 10.
        /// </summary>
        public const int AppeaseMaxMultiple = 10;
        /// <summary>
        /// Longest name, counted in string.Length characters, that CheckNewName lets through for
        /// emperor, flag, city and feud names alike.
        /// </summary>
        public const int NameMaxLength = 50;

        #region 公共检查
        /// <summary>
        /// Builds the error sent back in a Fail callback; every check below returns null for
        /// success and one of these for the first failure it meets, so the code number tells the
        /// client which rule failed.
        /// </summary>
        private static ErrInfo OperFail(int errCode, string errMsg)
        {
            ErrInfo ei = new ErrInfo();
            ei.ErrCode = errCode;
            ei.ErrMsg = errMsg;
            return ei;
        }

        /// <summary>
        /// The city of the player's emperor with that id, or null.
        /// </summary>
        private static PlayerCityInfo GetOperCity(PlayerInfo player, int cityID)
        {
            if (player.Emperor == null)
                return null;
            return player.Emperor.GetCity(cityID);
        }

        /// <summary>
        /// A new name: not empty, not too long, without dirty words. Returns null when it may be
        /// used.
        /// </summary>
        private static ErrInfo CheckNewName(string newName)
        {
            // A name of only white space counts as empty (11); the length test runs on the
            // untrimmed string, so leading and trailing blanks count toward NameMaxLength.
            if (string.IsNullOrEmpty(newName) || newName.Trim() == "")
                return OperFail(11, "The name is empty.");
            if (newName.Length > NameMaxLength)
                return OperFail(12, "The name is too long.");
            if (DirtyWordsManager.Instance.CheckDirtyWord(newName))
                return OperFail(13, "The name holds a forbidden word.");
            return null;
        }

        /// <summary>
        /// Error 21, with its text taken from StringConfig, sent whenever the city id is not among
        /// the requesting emperor's cities.
        /// </summary>
        private static ErrInfo NotYourCity()
        {
            return OperFail(21, StringConfig.Instance.GetString("252"));
        }

        /// <summary>
        /// The city row and its resources, which RegularityCalc brought up to now together.
        /// </summary>
        private void SaveOperCity(PlayerInfo player, PlayerCityInfo city, string oper)
        {
            // Saves on MainDbAccess complete later; the oper tag and user id ride in FinishParams
            // so OnSaveOperFinish can name the operation in its log. The memory change is already
            // made and the client is already answered, so a failed save is only logged.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityInfoItem(city,
                new DbAccessItem.OnFinishAsync(OnSaveOperFinish), new object[] { oper, player.UserID }, true));
            // One save item per city resource follows the city row, since RegularityCalc may have
            // changed every stock, not only the one the operation touched.
            if (city.BaseInfo.ResourceList != null)
                foreach (CityResourceInfo resource in city.BaseInfo.ResourceList.Values)
                    DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityResourceInfoItem(player.Emperor, city, resource,
                        new DbAccessItem.OnFinishAsync(OnSaveOperFinish), new object[] { oper, player.UserID }, true));
        }

        private void OnSaveOperFinish(DbAccessItem dbAccessItem)
        {
            // Only a non-zero ErrCode is acted on, by writing an error line; success needs nothing
            // more.
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveOper Fail : {0}, UserID = {1}, ErrCode = {2}, ErrMsg = {3}.", dbAccessItem.FinishParams[0], dbAccessItem.FinishParams[1], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }
        #endregion

        #region 名称
        public void OnChangeEmperorName(string newEmperorName, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            EmperorInfo emperor = player.Emperor;
            // Uniqueness is checked only after the name passes the common checks, so an empty or
            // too long name reports 11 or 12 rather than 14.
            ErrInfo ei = CheckNewName(newEmperorName);
            if (ei == null && EmperorManager.Instance.GetEmperor(newEmperorName) != null)
                ei = OperFail(14, "The name is in use.");
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeEmperorNameFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            // The emperor's general is looked up only when there is a main city; without one, the
            // name index and the save are still updated but no general's shown name.
            GeneralInfo emperorGeneral = emperor.MainCity != null ? emperor.GetEmperorGeneral() : null;
            // The manager gets the old and the new name, so later GetEmperor lookups by the new
            // name find this emperor and the uniqueness check above sees it.
            EmperorManager.Instance.ChangeEmperorName(emperor.EmperorName, newEmperorName);
            if (emperorGeneral != null)
                emperorGeneral.ShowName = newEmperorName;
            // The general goes into the save item too, so its shown name can be stored together
            // with the emperor name.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEmperorNameItem(emperor.UserID, newEmperorName, emperorGeneral,
                new DbAccessItem.OnFinishAsync(OnSaveOperFinish), new object[] { "EmperorName", emperor.UserID }, true));
            OperateManager.Instance.AddOperate(emperor.UserID, "ChangeEmperorName", "ChangeEmperorName", newEmperorName);
            // When SyncChatLink returns true, the player joins the chat server again after the
            // rename, before the OK reply is sent.
            if (SyncChatLink())
                JoinChatServer(player);
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeEmperorNameOK(newEmperorName, 0, 0));
        }

        /// <summary>
        /// The flag name is shown on every map field the emperor holds.
        /// </summary>
        public void OnChangeFlagName(string newFlagName, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            EmperorInfo emperor = player.Emperor;
            ErrInfo ei = CheckNewName(newFlagName);
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeFlagNameFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            // The flag name is set on the emperor, then copied to the map field at each city's
            // position and to the map field of every field each city holds.
            emperor.FlagName = newFlagName;
            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    MapFieldInfo field = MapManager.Instance.GetField(city.Position);
                    if (field != null)
                        field.FlagName = newFlagName;
                    if (city.FieldList != null)
                        foreach (CityFieldInfo cityField in city.FieldList.Values)
                            cityField.MapField.FlagName = newFlagName;
                }
            }
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveFlagNameItem(emperor.UserID, newFlagName,
                new DbAccessItem.OnFinishAsync(OnSaveOperFinish), new object[] { "FlagName", emperor.UserID }, true));
            OperateManager.Instance.AddOperate(emperor.UserID, "ChangeFlagName", "ChangeFlagName", newFlagName);
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeFlagNameOK(newFlagName, 0, 0));
        }

        public void OnChangeCityName(int cityID, string newCityName, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            // A missing city is reported before the name is checked, so a foreign city id with a
            // bad name yields 21, not 11 to 13.
            ErrInfo ei = city == null ? NotYourCity() : CheckNewName(newCityName);
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeCityNameFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            city.ChangeCityName(newCityName);
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityNameItem(cityID, newCityName,
                new DbAccessItem.OnFinishAsync(OnSaveOperFinish), new object[] { "CityName", player.UserID }, true));
            // The operate id carries the city id, so each city keeps its own rename record.
            OperateManager.Instance.AddOperate(player.UserID, "ChangeCityName-" + cityID.ToString(), "ChangeCityName", newCityName);
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeCityNameOK(cityID, newCityName));
        }

        /// <summary>
        /// The feud name of a vassal city is given by its laird's city.
        /// </summary>
        public void OnChangeFeudName(int cityID, int enslavedCityID, string newFeudName, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            ErrInfo ei = city == null ? NotYourCity() : CheckNewName(newFeudName);
            // city is non-null here whenever ei is null, since a missing city already set ei; the
            // vassal must belong to the named city, not merely to the emperor.
            if (ei == null && city.GetEnslaveCity(enslavedCityID) == null)
                ei = OperFail(22, "The city is not a vassal of this city.");
            if (ei != null)
            {
                // The failure echoes both ids and the asked name so the client can match the reply
                // to its request.
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeFeudNameFail(ei.ErrCode, ei.ErrMsg, cityID, enslavedCityID, newFeudName));
                return;
            }
            // Unlike the other renames, no OperateManager record is written for a feud name.
            city.ChangeCityFeudName(enslavedCityID, newFeudName);
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveFeudNameItem(cityID, enslavedCityID, newFeudName,
                new DbAccessItem.OnFinishAsync(OnSaveOperFinish), new object[] { "FeudName", player.UserID }, true));
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangeFeudNameOK(cityID, enslavedCityID, newFeudName));
        }
        #endregion

        #region 君主状态
        /// <summary>
        /// Peace (num periods of PlayerPeaceStatusContinuanceHours, not sooner than
        /// ChangePlayerPeaceStatusInterval hours after the last peace ended) and vacation (num
        /// days) are taken from the normal status; asking for the normal status ends the status
        /// at once (the new player's protection too).
        /// </summary>
        public void OnChangePlayerStatus(byte newPlayerStatus, int num, string password, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // Status and duration are checked before the password is fetched, so an invalid
            // request costs no database round trip.
            ErrInfo ei = CheckPlayerStatusChange(player.Emperor, (EnumPlayerStatus)newPlayerStatus, num);
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangePlayerStatusFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            // The password lookup is asynchronous; the status byte, duration and given password
            // (null turned into an empty string) travel in FinishParams to
            // OnChangePlayerStatusPasswordFinish.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenGetPlayerPwd(sessionID, player.LoginName,
                new DbAccessItem.OnFinishAsync(OnChangePlayerStatusPasswordFinish), new object[] { player, newPlayerStatus, num, password ?? "" }, false));
        }

        private ErrInfo CheckPlayerStatusChange(EmperorInfo emperor, EnumPlayerStatus status, int num)
        {
            // Returning to normal needs no duration and no waiting time; it fails only when the
            // emperor is normal already.
            if (status == EnumPlayerStatus.Normal)
            {
                if (emperor.PlayerStatus == EnumPlayerStatus.Normal)
                    return OperFail(32, "The status is normal already.");
                return null;
            }
            if (status != EnumPlayerStatus.Peace && status != EnumPlayerStatus.Vacation)
                return OperFail(33, "The status cannot be chosen.");
            // num counts periods for peace and days for vacation; zero or a negative value is
            // refused with 34.
            if (num <= 0)
                return OperFail(34, "The duration is not valid.");
            if (emperor.PlayerStatus != EnumPlayerStatus.Normal)
                return OperFail(35, "The status can only be changed from the normal status.");
            if (status == EnumPlayerStatus.Peace)
            {
                // Peace is refused while the last "EndPeaceStatus" record is younger than
                // ChangePlayerPeaceStatusInterval hours; with no record there is no wait. Example:
                // ended at 08:00 with an interval of 12, a request at 18:00 fails and one at 20:00
                // passes.
                OperateInfo lastPeace = OperateManager.Instance.GetOperate(emperor.UserID, "EndPeaceStatus");
                if (lastPeace != null && lastPeace.OperateTime.AddHours(ConfigInfo.Instance.ChangePlayerPeaceStatusInterval) > GetTime())
                    return OperFail(36, "The peace status was ended too short a time ago.");
            }
            return null;
        }

        /// <summary>
        /// The account password (xsp_getPlayerPwd) confirms the change.
        /// </summary>
        private void OnChangePlayerStatusPasswordFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            // The status was boxed as the byte the client sent, so it is unboxed as byte first and
            // only then cast to the enum.
            EnumPlayerStatus status = (EnumPlayerStatus)(byte)dbAccessItem.FinishParams[1];
            int num = (int)dbAccessItem.FinishParams[2];
            string password = (string)dbAccessItem.FinishParams[3];
            // The player may have left while the lookup ran; a negative SessionID means no live
            // session, and nothing is changed or sent.
            if (player.SessionID < 0 || player.Emperor == null)
                return;
            EmperorInfo emperor = player.Emperor;
            ErrInfo ei = null;
            // A database error is reported as a wrong password (31) as well; the stored value in
            // SpParams[1] is trimmed, the given password is compared as it came. After a match the
            // request is checked again, because the status may have changed while the lookup was
            // pending.
            if (dbAccessItem.Result.ErrCode != 0 || HTBaseFunc.NullToStr(((HTDBBaseFunc.StoredProcedureParam)dbAccessItem.SpParams[1]).Value).Trim() != password)
                ei = OperFail(31, "The password is wrong.");
            else
                ei = CheckPlayerStatusChange(emperor, status, num);
            if (ei != null)
            {
                SvSendMsg(player.SessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangePlayerStatusFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            DateTime now = GetTime();
            if (status == EnumPlayerStatus.Normal)
            {
                // PlayerStatusEndDone answers the player and saves the status.
                if (emperor.PlayerStatusEndTimerID >= 0)
                    SortedParamTimer.GetInstance().KillTimer(emperor.PlayerStatusEndTimerID);
                // The pending end timer was killed just before, so it cannot fire after this
                // manual end; the end time becomes now and PlayerStatusEndDone completes the
                // switch back, including the new player's protection.
                emperor.PlayerStatusEndTime = now;
                emperor.PlayerStatusEndDone(0, 0, -1, null);
                return;
            }
            // Production up to now is settled under the old status before the new status takes
            // effect.
            emperor.RegularityCalc(now);
            emperor.PlayerStatus = status;
            // Example: with PlayerPeaceStatusContinuanceHours at 24 and num 3, peace ends 72 hours
            // from now; vacation with num 3 ends 3 days from now.
            emperor.PlayerStatusEndTime = status == EnumPlayerStatus.Peace ? now.AddHours(ConfigInfo.Instance.PlayerPeaceStatusContinuanceHours * num) : now.AddDays(num);
            emperor.AddPlayerStatusEndTimer();
            // The record id is "StartPeaceStatus" or "StartVacationStatus", with the start time in
            // milliseconds precision as its value.
            OperateManager.Instance.AddOperate(emperor.UserID, "Start" + status.ToString() + "Status", "ChangePlayerStatus", now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The reply waits for this save: OnSavePlayerStatusFinish sends OK or Fail, so the
            // client hears nothing until the database answers.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSavePlayerStatusItem(emperor.UserID, status, num, emperor.PlayerStatusEndTime, 0,
                new DbAccessItem.OnFinishAsync(OnSavePlayerStatusFinish), new object[] { player, status, num, emperor.PlayerStatusEndTime }, false));
        }

        /// <summary>
        /// The reply carries the money left that the procedure returns.
        /// </summary>
        private void OnSavePlayerStatusFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            // Here the status was boxed as EnumPlayerStatus, so it unboxes straight to the enum;
            // the end time is the one set before the save.
            EnumPlayerStatus status = (EnumPlayerStatus)dbAccessItem.FinishParams[1];
            int num = (int)dbAccessItem.FinishParams[2];
            DateTime endTime = (DateTime)dbAccessItem.FinishParams[3];
            // On failure the status, end time and timer already set in memory stay as they are;
            // the error is logged and forwarded to a live session.
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SavePlayerStatus Fail : UserID = {0}, Status = {1}, ErrCode = {2}, ErrMsg = {3}.", player.UserID, status, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                if (player.SessionID >= 0)
                    SvSendMsg(player.SessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangePlayerStatusFail(dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg));
                return;
            }
            // The money returned in SpParams[5] replaces the in-memory value and goes into the OK
            // reply with the status, duration and end time.
            player.Money = HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)dbAccessItem.SpParams[5]).Value);
            if (player.SessionID >= 0)
                SvSendMsg(player.SessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangePlayerStatusOK(
                    (byte)status, num, endTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), player.Money, -1, 0));
        }
        #endregion

        #region 城池内政
        /// <summary>
        /// The share (0..100) of the workers each resource may employ.
        /// </summary>
        public void OnModifyOpenRate(int cityID, int foodOpenRate, int woodOpenRate, int stoneOpenRate, int ironOpenRate, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            // The two arrays are paired by index: rates[i] is the open rate for resources[i], in
            // food, wood, stone, iron order.
            int[] rates = new int[] { foodOpenRate, woodOpenRate, stoneOpenRate, ironOpenRate };
            EnumNamed[] resources = new EnumNamed[] { EnumNamed.Food, EnumNamed.Wood, EnumNamed.Stone, EnumNamed.Iron };
            ErrInfo ei = city == null ? NotYourCity() : null;
            // The loop stops at the first failing rate; when the city is missing ei is set before
            // the loop, so city is never read.
            for (int i = 0; ei == null && i < rates.Length; i++)
            {
                if (rates[i] < 0 || rates[i] > 100)
                    ei = OperFail(41, "An open rate is out of 0..100.");
                else if (city.BaseInfo.GetResource(resources[i]) == null)
                    ei = OperFail(42, "The city lacks a resource.");
            }
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnModifyOpenRateFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            // What was produced until now counts at the old rates.
            player.Emperor.RegularityCalc(city, GetTime());
            // GetResource cannot return null here, because the first loop checked each of these
            // four resources before any rate was written.
            for (int i = 0; i < rates.Length; i++)
                city.BaseInfo.GetResource(resources[i]).WorkOpenRate = rates[i];
            SaveOperCity(player, city, "OpenRate");
            // The record value joins the four rates in food, wood, stone, iron order, for example
            // "50,100,0,25".
            OperateManager.Instance.AddOperate(player.UserID, "ModifyOpenRate", "ModifyOpenRate", string.Join(",", rates));
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnModifyOpenRateOK(cityID, foodOpenRate, woodOpenRate, stoneOpenRate, ironOpenRate));
        }

        public void OnModifyTaxRate(int cityID, int taxRate, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            // The city check comes first, then the 0..100 range; 101 or -1 gives 43.
            ErrInfo ei = city == null ? NotYourCity() : (taxRate < 0 || taxRate > 100 ? OperFail(43, "The tax rate is out of 0..100.") : null);
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnModifyTaxRateFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            // Output and tax up to now count at the old tax rate before the new rate is stored.
            player.Emperor.RegularityCalc(city, GetTime());
            city.BaseInfo.TaxRate = taxRate;
            SaveOperCity(player, city, "TaxRate");
            OperateManager.Instance.AddOperate(player.UserID, "ModifyTaxRate", "ModifyTaxRate", taxRate.ToString());
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnModifyTaxRateOK(cityID, taxRate));
        }

        /// <summary>
        /// An operation on a city that may be repeated only after an interval (minutes since the
        /// last one, an OperateManager record): the wait left, or null when it may be done.
        /// </summary>
        private static ErrInfo CheckCityInterval(int userID, string operateID, int intervalMinutes, DateTime now)
        {
            OperateInfo last = OperateManager.Instance.GetOperate(userID, operateID);
            // Example: the last one at 10:00, a 30-minute interval and now 10:12:30 leave 17.5
            // minutes, reported rounded up as "Wait 18 more minutes." Code 44 serves appease and
            // levy alike.
            if (last != null && last.OperateTime.AddMinutes(intervalMinutes) > now)
                return OperFail(44, string.Format("Wait {0} more minutes.", Math.Ceiling((last.OperateTime.AddMinutes(intervalMinutes) - now).TotalMinutes)));
            return null;
        }

        /// <summary>
        /// 安民: the city gives out gold (AppeaseGoldPerHundredPopulation for every 100 people,
        /// times appeaseOper) and morale rises, complaint falls by AppeaseMoraleStep times
        /// appeaseOper; once every AppeasePeopleInterval minutes for a city.
        /// </summary>
        public void OnAppeasePeople(int cityID, byte appeaseOper, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            DateTime now = GetTime();
            // The cooldown record is kept per city, so appeasing one city does not block another
            // city of the same emperor.
            string operateID = "AppeasePeople-" + cityID.ToString();
            ErrInfo ei = city == null ? NotYourCity() : null;
            // appeaseOper is a byte, so 0 and 11..255 are refused with 45.
            if (ei == null && (appeaseOper < 1 || appeaseOper > AppeaseMaxMultiple))
                ei = OperFail(45, "The appeasement is not valid.");
            if (ei == null)
                ei = CheckCityInterval(player.UserID, operateID, ConfigInfo.Instance.AppeasePeopleInterval, now);
            int gold = 0;
            if (ei == null)
            {
                // RegularityCalc runs before the gold test so gold produced up to now can pay for
                // the appeasement.
                player.Emperor.RegularityCalc(city, now);
                // Population is cut to whole hundreds, with one hundred at the least. Example:
                // 2350 people and appeaseOper 3 cost 23 × 10 × 3 = 690 gold; a city of 50 people
                // pays 1 × 10 × 3 = 30.
                gold = Math.Max(1, (int)city.BaseInfo.Population / 100) * AppeaseGoldPerHundredPopulation * appeaseOper;
                if (city.BaseInfo.Gold < gold)
                    ei = OperFail(46, "Not enough gold.");
            }
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnAppeasePeopleFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            city.BaseInfo.Gold -= gold;
            // Example: morale 92, complaint 10 and appeaseOper 3 give morale min(100, 107) = 100
            // and complaint max(0, -5) = 0.
            city.BaseInfo.Morale = Math.Min(100d, city.BaseInfo.Morale + AppeaseMoraleStep * appeaseOper);
            city.BaseInfo.Complain = Math.Max(0d, city.BaseInfo.Complain - AppeaseMoraleStep * appeaseOper);
            SaveOperCity(player, city, "AppeasePeople");
            // This record starts the cooldown that CheckCityInterval reads at the next appeasement
            // of this city.
            OperateManager.Instance.AddOperate(player.UserID, operateID, "AppeasePeople", appeaseOper.ToString());
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnAppeasePeopleOK(cityID, appeaseOper));
        }

        /// <summary>
        /// 征收: an extra hour of the city's gold tax or of a resource's base output, up to the
        /// store's limit, for AppeaseMoraleStep morale; once every LevyResourceInterval minutes
        /// for a city.
        /// </summary>
        public void OnLevyResource(int cityID, int resourceID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            DateTime now = GetTime();
            // EnumNamed.Gold selects the tax levy and needs no resource entry; any other value
            // must name a resource the city holds, else 47.
            EnumNamed named = (EnumNamed)resourceID;
            string operateID = "LevyResource-" + cityID.ToString();
            ErrInfo ei = city == null ? NotYourCity() : null;
            CityResourceInfo resource = null;
            if (ei == null && named != EnumNamed.Gold)
            {
                resource = city.BaseInfo.GetResource(named);
                if (resource == null)
                    ei = OperFail(47, "The resource cannot be levied.");
            }
            if (ei == null)
                ei = CheckCityInterval(player.UserID, operateID, ConfigInfo.Instance.LevyResourceInterval, now);
            // Morale must be at least AppeaseMoraleStep, the amount the levy takes; the test reads
            // morale as it stands before the RegularityCalc below.
            if (ei == null && city.BaseInfo.Morale < AppeaseMoraleStep)
                ei = OperFail(48, "The morale is too low.");
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnLevyResourceFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            player.Emperor.RegularityCalc(city, now);
            int currNum;
            if (resource == null)
            {
                // Gold levy: population × tax rate / 100, so 5000 people at tax 20 add 1000 gold;
                // gold has no store limit here.
                city.BaseInfo.Gold += city.BaseInfo.Population * city.BaseInfo.TaxRate / 100d;
                currNum = (int)city.BaseInfo.Gold;
            }
            else
            {
                // One base output is added, capped at the store limit but never below the current
                // stock: 900 held, output 200 and limit 1000 give 1000; 1200 already held over a
                // 1000 limit stays 1200.
                resource.Num = Math.Min(resource.Num + city.GetResourceBaseOutput(named), Math.Max(resource.Num, city.GetResourceUpperLimit(named)));
                currNum = (int)resource.Num;
            }
            city.BaseInfo.Morale -= AppeaseMoraleStep;
            SaveOperCity(player, city, "LevyResource");
            OperateManager.Instance.AddOperate(player.UserID, operateID, "LevyResource", resourceID.ToString());
            // The reply carries the morale after the levy and the new stock of gold or the
            // resource, both truncated to int.
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnLevyResourceOK(cityID, resourceID, (int)city.BaseInfo.Morale, currNum));
        }

        /// <summary>
        /// The share (0..100, at most 100 together) of the depot space kept for each resource;
        /// the depot at that position must stand in the city.
        /// </summary>
        public void OnModifyDepotSaveRate(int cityID, byte depotPosition, int foodSaveRate, int woodSaveRate, int stoneSaveRate, int ironSaveRate, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            int[] rates = new int[] { foodSaveRate, woodSaveRate, stoneSaveRate, ironSaveRate };
            EnumNamed[] resources = new EnumNamed[] { EnumNamed.Food, EnumNamed.Wood, EnumNamed.Stone, EnumNamed.Iron };
            ErrInfo ei = city == null ? NotYourCity() : null;
            // depotPosition is used only for this check and in the reply; the save rates are kept
            // per city and resource, not per depot.
            if (ei == null && city.GetManageBuild(depotPosition, EnumNamed.Depot) == null)
                ei = OperFail(51, "There is no depot at that position.");
            int total = 0;
            // Every rate is added into total even after an error, but the total check runs only
            // when no earlier error was found. Example: 40+30+20+20 = 110 gives 53; 30+30+20+20 =
            // 100 passes.
            foreach (int rate in rates)
            {
                if (ei == null && (rate < 0 || rate > 100))
                    ei = OperFail(52, "A save rate is out of 0..100.");
                total += rate;
            }
            if (ei == null && total > 100)
                ei = OperFail(53, "The save rates exceed 100 together.");
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnModifyDepotSaveRateFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            for (int i = 0; i < rates.Length; i++)
            {
                // A resource without a save-rate entry gets a new one; an existing entry is
                // overwritten in place.
                DepotSaveRateInfo rateInfo = city.GetDepotSaveRateInfo(resources[i]);
                if (rateInfo == null)
                    city.AddDepotSaveRateInfo(new DepotSaveRateInfo(resources[i], rates[i]));
                else
                    rateInfo.SaveRate = rates[i];
            }
            // Unlike the other city operations, there is no RegularityCalc and no OperateManager
            // record here; only the four rates are saved.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityDepotSaveRateItem(cityID, foodSaveRate, woodSaveRate, stoneSaveRate, ironSaveRate,
                new DbAccessItem.OnFinishAsync(OnSaveOperFinish), new object[] { "DepotSaveRate", player.UserID }, true));
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnModifyDepotSaveRateOK(cityID, depotPosition, foodSaveRate, woodSaveRate, stoneSaveRate, ironSaveRate));
        }

        public void OnGetDepotSpace(int cityID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = GetOperCity(player, cityID);
            if (city == null)
            {
                ErrInfo ei = NotYourCity();
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnGetDepotSpaceFail(cityID, ei.ErrCode, ei.ErrMsg));
                return;
            }
            // Reports the city's DepotTotalSpace as it stands; nothing is changed or saved.
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnGetDepotSpaceOK(cityID, city.DepotTotalSpace));
        }
        #endregion

        #region 兑换新手卡
        /// <summary>
        /// The card database (Proc_card) checks the card and marks it used, giving the goods
        /// chest and the gift certificates it holds; the game database then records the exchange
        /// and gives them to the player (xsp_SaveExchangeNewCard).
        /// </summary>
        public void OnExchangeNewCard(string cardNo, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // A blank card number is refused with 61 before any database is asked; the reply
            // echoes the number, with null sent as empty.
            if (string.IsNullOrEmpty(cardNo) || cardNo.Trim() == "")
            {
                SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.OnExchangeNewCardFail(61, "The card number is empty.", cardNo ?? ""));
                return;
            }
            // The first step goes to the card database on CardDbAccess with the trimmed number,
            // login name, IP and time; FinishParams keep the number as the player sent it.
            DbAccessPool.CardDbAccess.Push(DbAccessItemGen.Instance.GenSaveWebExchangeNewCardItem(player.LoginName, cardNo.Trim(), player.LoginIP, GetTime(),
                new DbAccessItem.OnFinishAsync(OnWebExchangeNewCardFinish), new object[] { player, cardNo }, false));
        }

        private void OnWebExchangeNewCardFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            string cardNo = (string)dbAccessItem.FinishParams[1];
            // A failure is either a database error or, when the call itself succeeded, a non-zero
            // result in SpParams[4]; either value goes to the client as the Fail code.
            int retValue = dbAccessItem.Result.ErrCode;
            if (retValue == 0)
                retValue = HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)dbAccessItem.SpParams[4]).Value);
            if (retValue != 0)
            {
                if (player.SessionID >= 0)
                    SvSendMsg(player.SessionID, FengShenProtocolServer.OperCallback.SendCallback.OnExchangeNewCardFail(retValue,
                        dbAccessItem.Result.ErrCode != 0 ? dbAccessItem.Result.ErrMsg : "The card cannot be exchanged.", cardNo));
                return;
            }
            int goodsChestID = HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)dbAccessItem.SpParams[5]).Value);
            int giftCertificate = HTBaseFunc.NullToInt(((HTDBBaseFunc.StoredProcedureParam)dbAccessItem.SpParams[6]).Value);
            // A chest id unknown to GoodsManager becomes 0, so the gift certificates are still
            // given but no goods.
            if (goodsChestID > 0 && GoodsManager.Instance.GetGoods(goodsChestID) == null)
                goodsChestID = 0;
            // The second step records the exchange on the main database; the reward reaches the
            // player in memory only after this save succeeds.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveExchangeNewCardItem(player.UserID, cardNo, GetTime(), goodsChestID, giftCertificate,
                new DbAccessItem.OnFinishAsync(OnSaveExchangeNewCardFinish), new object[] { player, cardNo, goodsChestID, giftCertificate }, false));
        }

        private void OnSaveExchangeNewCardFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            string cardNo = (string)dbAccessItem.FinishParams[1];
            int goodsChestID = (int)dbAccessItem.FinishParams[2];
            int giftCertificate = (int)dbAccessItem.FinishParams[3];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveExchangeNewCard Fail : UserID = {0}, CardNo = {1}, ErrCode = {2}, ErrMsg = {3}.", player.UserID, cardNo, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                if (player.SessionID >= 0)
                    SvSendMsg(player.SessionID, FengShenProtocolServer.OperCallback.SendCallback.OnExchangeNewCardFail(dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg, cardNo));
                return;
            }
            // The list stays empty when no chest is given, and the client then gets only the new
            // certificate total.
            PtBagGoodsList bagGoodsList = new PtBagGoodsList();
            if (goodsChestID > 0)
            {
                PlayerBagGoodsInfo goods = new PlayerBagGoodsInfo();
                goods.GoodsID = goodsChestID;
                goods.Goods = GoodsManager.Instance.GetGoods(goodsChestID);
                goods.Num = 1;
                player.AddBagGoods(goods);
                // The reply carries the bag entry for that goods id as held after adding, not the
                // object that was just built.
                bagGoodsList.Add(ConvertBagGoodsInfo(player.GetBagGoods(goodsChestID)));
            }
            // The certificates are added in memory and the client receives the resulting total.
            player.GiftCertificate += giftCertificate;
            if (player.SessionID >= 0)
                SvSendMsg(player.SessionID, FengShenProtocolServer.OperCallback.SendCallback.OnExchangeNewCardOK(cardNo, bagGoodsList, player.GiftCertificate));
        }
        #endregion

        #region 客户端按钮限制
        /// <summary>
        /// The play-time limit state of the emperor (0 none, 1 rewards cut, 2 play limited) and
        /// the time counted toward it, for the client to limit its buttons.
        /// </summary>
        public void OnLimitClientButton(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            EmperorInfo emperor = player.Emperor;
            // GetLimitState is handed the emperor it is called on.
            int limitState = emperor.GetLimitState(emperor);
            // LimiteOnLineTime is cast to long before multiplying by 1000, so a large value cannot
            // overflow int; 7200 becomes 7,200,000 milliseconds before GetTimeSpendLogStr formats
            // it.
            SvSendMsg(sessionID, FengShenProtocolServer.OperCallback.SendCallback.LimitClientButtonResult(limitState,
                GetTimeSpendLogStr(TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds((long)emperor.LimiteOnLineTime * 1000))));
        }
        #endregion
    }
}
