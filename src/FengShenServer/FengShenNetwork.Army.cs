/*
 * Handles the client's army requests. Each handler finds the player and city behind the session
 * and turns the client's general, soldier and resource lists into the Hashtables that
 * ArmyManager's deal methods take. It then runs the deal and answers with an OK message carrying
 * the army, or a Fail message echoing the request. An occupy that would exceed the player's city
 * limit runs in two steps: the order is parked in _occupyCacheList until OnSelFrozenCityForOccupy
 * names a city to freeze. Elfland and BuZhou mountain exploring keep their floor state on the
 * emperor. The gather handlers work on single fields or run the same deal over every field the
 * player holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FengShenServer.Game;
using FengShenProtocolServer.ArmyCallback;

namespace FengShenServer
{
    public partial class FengShenNetwork : FengShenProtocolServer.ArmyRequest.IReceiveRequest
    {
        /// <summary>
        /// Occupy orders that wait for the player to pick a city to freeze (key = cacheID).
        /// </summary>
        private Dictionary<int, object[]> _occupyCacheList = new Dictionary<int, object[]>();
        /// <summary>
        /// Counter behind the cache IDs. It is pre-incremented under the same lock as
        /// _occupyCacheList, so the first ID handed out is 1 and no two parked orders share an ID.
        /// </summary>
        private int _occupyCacheID = 0;

        /// <summary>
        /// 遣返军队: sends an army that stays at targetPos back home; the emperor of the city that
        /// stands there, if any and not the army's own, is told as well.
        /// </summary>
        public void RepatriateArmy(PlayerCityInfo city, MapPosInfo targetPos, ArmyInfo army)
        {
            // Stays null when the target has no city or the city there is the army's own, so the
            // repatriate deal is then told of no host.
            PlayerCityInfo hostCity = null;
            MapFieldInfo field = MapManager.Instance.GetField(targetPos);
            if (field != null && field.HasBuildCity)
            {
                // The field only carries the owner's user ID and city ID, so the host city is
                // found through the owner's emperor.
                EmperorInfo host = EmperorManager.Instance.GetEmperor(field.OwnerID);
                if (host != null && host != city.Emperor)
                    hostCity = host.GetCity(field.CityID);
            }
            // No session is involved here, so a failure cannot be answered and is only logged.
            ErrInfo ei = ArmyManager.Instance.ArmyRepatriateDeal(hostCity, army);
            if (ei.ErrCode != 0)
                SvLogger.Error("RepatriateArmy Fail : ArmyID = {0}, ErrCode = {1}, ErrMsg = {2}.", army.ArmyID, ei.ErrCode, ei.ErrMsg);
        }

        #region 军队请求的公用处理
        /// <summary>
        /// Null when the session has no player. Handlers treat that as "no one to answer" and
        /// return without a reply.
        /// </summary>
        private EmperorInfo GetSessionEmperor(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return null;
            return player.Emperor;
        }

        /// <summary>
        /// The player's own city, or null with err set (the city is not his or he has no emperor).
        /// </summary>
        private PlayerCityInfo GetSessionCity(short sessionID, int cityID, out ErrInfo err)
        {
            // err starts as a success value and is only overwritten when the city lookup fails, so
            // callers can read err.ErrCode whether or not the city was found.
            err = new ErrInfo();
            // Delegates to the two-argument overload. This overload adds the error code 100 and
            // its message to a null result.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            if (city == null)
            {
                err.ErrCode = 100;
                err.ErrMsg = StringConfig.Instance.GetString("252"); // 该城池不存在。
            }
            return city;
        }

        /// <summary>
        /// Builds an ErrInfo whose message comes from the string table by key, so every Fail reply
        /// carries display text rather than a bare code.
        /// </summary>
        private ErrInfo NewErr(int errCode, string key)
        {
            ErrInfo err = new ErrInfo();
            err.ErrCode = errCode;
            err.ErrMsg = StringConfig.Instance.GetString(key);
            return err;
        }

        /// <summary>
        /// Copies the client's encampment time, field by field, into the server type the deal
        /// methods take.
        /// </summary>
        private TimeSpendInfo ConvertTimeSpend(PtTimeSpend ts)
        {
            return new TimeSpendInfo(ts.Day, ts.Hour, ts.Minute, ts.Second);
        }

        /// <summary>
        /// The generals a client sends, as the deal methods take them (key = general name). A
        /// general the city has not recruited, one that is not at home (idle or guarding the
        /// city) or an unknown soldier type fails with 101.
        /// </summary>
        private Hashtable ConvertGeneralLeadList(PlayerCityInfo city, PtArmyGeneralLeadList ptList, out ErrInfo err)
        {
            // err stays a success value on the normal path. The method signals failure by
            // returning null, which is what the callers test.
            err = new ErrInfo();
            Hashtable leadList = new Hashtable();
            // No list from the client gives an empty table, not an error. Rob, occupy, revolt and
            // explore reject an empty table themselves, while dispatch passes it on to its deal.
            if (ptList == null) return leadList;
            // OrderID numbers the generals 0, 1, 2 ... in the order the client sent them.
            int orderID = 0;
            foreach (PtArmyGeneralLeadInfo pt in ptList)
            {
                ArmyGeneralLeadInfo lead = new ArmyGeneralLeadInfo();
                lead.OrderID = orderID++;
                // Only generals this city has recruited resolve; a name from another city or an
                // unknown name gives null and fails the whole list.
                lead.General = city.GetRecruitedGeneral(pt.GeneralName);
                lead.ExpectLeadSoldier = SoldierInfoManager.Instance.GetItem(pt.SoldierID);
                lead.MagicUse = pt.MagicUse;
                lead.Num = pt.TakeNum;
                // Num may be 0 (a general without soldiers) but not negative. A name that appears
                // twice is rejected, because the table is keyed by general name.
                if (lead.General == null || lead.ExpectLeadSoldier == null || lead.Num < 0 || leadList.Contains(pt.GeneralName)
                    || (lead.General.State != EnumGeneralStatus.Idle && lead.General.State != EnumGeneralStatus.CityGuard))
                {
                    err = NewErr(101, "1072"); // 非法操作！
                    // One bad entry voids the whole order: null, not a partial list, goes back to
                    // the caller.
                    return null;
                }
                leadList.Add(pt.GeneralName, lead);
            }
            return leadList;
        }

        /// <summary>
        /// Soldiers moved by a translate order carry no general: key = soldier type ID, as
        /// ArmyManager.Init reads them back.
        /// </summary>
        private Hashtable ConvertSoldierLeadList(PtArmyGeneralLeadList ptList, out ErrInfo err)
        {
            // Same contract as the general list: null means failure and err holds the 101.
            err = new ErrInfo();
            Hashtable leadList = new Hashtable();
            if (ptList == null) return leadList;
            int orderID = 0;
            foreach (PtArmyGeneralLeadInfo pt in ptList)
            {
                ArmyGeneralLeadInfo lead = new ArmyGeneralLeadInfo();
                lead.OrderID = orderID++;
                // No General is set on these entries, unlike the general list.
                lead.ExpectLeadSoldier = SoldierInfoManager.Instance.GetItem(pt.SoldierID);
                lead.Num = pt.TakeNum;
                // Here Num must be above 0, and a soldier type may appear only once, because the
                // key is the soldier ID turned into a string.
                if (lead.ExpectLeadSoldier == null || lead.Num <= 0 || leadList.Contains(pt.SoldierID.ToString()))
                {
                    err = NewErr(101, "1072");
                    return null;
                }
                leadList.Add(pt.SoldierID.ToString(), lead);
            }
            return leadList;
        }

        /// <summary>
        /// Entries with TakeNum 0 are dropped, and repeated resource IDs are added together into
        /// one entry. This list never fails, so it has no err.
        /// </summary>
        private Hashtable ConvertResourceTakeList(PtArmyResourceTakeList ptList)
        {
            Hashtable resourceList = new Hashtable();
            if (ptList == null) return resourceList;
            foreach (PtArmyResourceTakeInfo pt in ptList)
            {
                if (pt.TakeNum == 0) continue;
                // The Hashtable indexer gives null for an ID not yet seen, and NullToInt turns
                // that into the starting value before the amount is added.
                resourceList[pt.ResourceNamedID] = ServerUtility.HTBaseFunc.NullToInt(resourceList[pt.ResourceNamedID]) + pt.TakeNum;
            }
            return resourceList;
        }

        /// <summary>
        /// The march speed-up item the deal consumed (goods 4933), for the OK replies.
        /// </summary>
        private void GetSpeedUpCimelia(ArmyInfo army, out int cimeliaID, out int cimeliaConsumeNum)
        {
            // Both values stay 0 when the army did not speed up, is null (a failed deal) or the
            // goods is not configured, so OK replies can always pass them.
            cimeliaID = 0;
            cimeliaConsumeNum = 0;
            if (army == null || !army.SpeedUp) return;
            GoodsInfo goods = GoodsManager.Instance.GetGoods(4933);
            if (goods == null) return;
            cimeliaID = goods.GoodsID;
            // The count is computed for one use of the goods, not read from the army.
            cimeliaConsumeNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, 1);
        }

        /// <summary>
        /// The player's army with this ID, or null.
        /// </summary>
        private ArmyInfo GetOwnArmy(EmperorInfo emperor, string armyID)
        {
            // A null emperor or an empty ID gives null without a lookup.
            if (emperor == null || string.IsNullOrEmpty(armyID)) return null;
            ArmyInfo army = ArmyManager.Instance.GetArmy(armyID);
            // Ownership is decided by comparing user IDs through army → city → emperor. An army
            // with any missing link counts as not the player's.
            if (army == null || army.City == null || army.City.Emperor == null || army.City.Emperor.UserID != emperor.UserID) return null;
            return army;
        }

        /// <summary>
        /// The player's army that stays on his field at pos, or null.
        /// </summary>
        private ArmyInfo GetFieldArmy(PlayerCityInfo city, MapPosInfo pos)
        {
            // Returns the first army at pos that belongs to this exact city, so an army of another
            // of the player's cities on the same field is not found.
            foreach (ArmyInfo army in ArmyManager.Instance.GetFieldResidenceArmyList(pos))
            {
                if (army.City != null && army.City.CityID == city.CityID)
                    return army;
            }
            return null;
        }
        #endregion

        #region 军队列表、主城
        /// <summary>
        /// Hands every fight the player's armies are in over to the automatic course: his side
        /// loses control and the battle goes on by its timers.
        /// </summary>
        public void OnAutoFight(short sessionID)
        {
            // A session without a player, or a player without cities, does nothing and gets no
            // reply.
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null || emperor.CityList == null) return;
            FightManager fightManager = Singleton<FightManager>.Instance;
            foreach (PlayerCityInfo city in emperor.CityList.Values)
            {
                // Only armies listed under this city's own position are looked at.
                foreach (ArmyInfo army in ArmyManager.Instance.GetArmyListBelongToField(city.Position))
                {
                    // Only fighting armies of this city that have an opponent set are handed over;
                    // everything else is skipped.
                    if (army.Status != EnumArmyStatus.Fight || army.City == null || army.City.CityID != city.CityID || army.AdverseArmy == null) continue;
                    // The field is named after the attacker; the army may be either side.
                    fightManager.OnLeaveBattleField(fightManager.GetFieldName(army.ArmyID, army.AdverseArmy.ArmyID), sessionID);
                    fightManager.OnLeaveBattleField(fightManager.GetFieldName(army.AdverseArmy.ArmyID, army.ArmyID), sessionID);
                }
            }
        }

        /// <summary>
        /// Answers with city ID 0 when the emperor has no main city.
        /// </summary>
        public void OnGetMainCityID(short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            PlayerCityInfo mainCity = emperor.MainCity;
            SvSendMsg(sessionID, SendCallback.OnSendMainCityID(mainCity != null ? mainCity.CityID : 0));
        }

        /// <summary>
        /// armyType is the task (EnumArmyTask) of the armies asked for; 0 (Idle) asks for every
        /// army of the player's cities.
        /// </summary>
        public void OnGetArmyList(byte armyType, short sessionID)
        {
            // With no player on the session there is no reply; an emperor without cities gets an
            // empty list.
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            PtArmyList ptList = new PtArmyList();
            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    ArrayList armyList;
                    // The task picks which list to read. Idle and every task not named below fall
                    // back to all armies listed under the city's position.
                    switch ((EnumArmyTask)armyType)
                    {
                        case EnumArmyTask.Spy:
                            armyList = ArmyManager.Instance.GetSpyArmyList(city);
                            break;
                        case EnumArmyTask.Transit:
                            armyList = ArmyManager.Instance.GetTransitArmyList(city);
                            break;
                        case EnumArmyTask.Translate:
                            armyList = ArmyManager.Instance.GetTranslateArmyList(city);
                            break;
                        default:
                            armyList = ArmyManager.Instance.GetArmyListBelongToField(city.Position);
                            break;
                    }
                    foreach (ArmyInfo army in armyList)
                    {
                        // Each source list is filtered again: the army must belong to this city
                        // and, unless every army was asked for, have the asked task.
                        if (army.City == null || army.City.CityID != city.CityID) continue;
                        if (armyType != 0 && army.Task != (EnumArmyTask)armyType) continue;
                        ptList.Add(ConvertArmyInfo(army));
                    }
                }
            }
            SvSendMsg(sessionID, SendCallback.OnSendArmyList(armyType, ptList));
        }

        public void OnCallbackArmy(string armyID, short sessionID)
        {
            // Only an army of the session's own player can be called back; GetOwnArmy returns null
            // for anyone else's.
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            ArmyInfo army = GetOwnArmy(emperor, armyID);
            // A missing army fails with 101. Any status other than marching out (GoUpTo) or
            // staying (Residence) fails with 102.
            ErrInfo err;
            if (army == null)
                err = NewErr(101, "121"); // 找不到合适的部隊
            else if (army.Status != EnumArmyStatus.GoUpTo && army.Status != EnumArmyStatus.Residence)
                err = NewErr(102, "1072");
            else
            {
                // The return speed depends on the task: spies use the configured spy speed,
                // transit and translate armies use their own speeds, and all others use the war
                // speed for their lead list.
                int speed = army.Task == EnumArmyTask.Spy ? ConfigInfo.Instance.ArmySpySpeed
                    : army.Task == EnumArmyTask.Transit ? ArmyManager.Instance.GetTransitSpeed(army.City)
                    : army.Task == EnumArmyTask.Translate ? ArmyManager.Instance.GetArmyTranslateSpeed(army.City, army.TargetPos, army.GeneralLeadList)
                    : ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList);
                err = ArmyManager.Instance.ArmyCallbackDeal(army, speed);
            }
            // On success army is non-null, since only the deal branch can leave a zero code. On
            // failure the reply echoes the asked armyID, because army may be null.
            if (err.ErrCode == 0)
            {
                SvSendMsg(sessionID, SendCallback.OnCallbackArmyOK(army.City.CityID, ConvertArmyInfo(army)));
                // An army called back from an elfland also updates the elfland view.
                if (army.Task == EnumArmyTask.Explore)
                    SvSendMsg(sessionID, SendCallback.OnCallbackGetFairyLandArmyInfoSuccess(army.City.CityID, ConvertArmyInfo(army)));
            }
            else
                SvSendMsg(sessionID, SendCallback.OnCallbackArmyFail(err.ErrCode, err.ErrMsg, armyID));
        }
        #endregion

        #region 侦察、运输、调动、出征
        public void OnRequestSpy(int cityID, int targetPosX, int targetPosY, short sessionID)
        {
            // The rest of the handlers share one pattern. No player on the session means no reply
            // at all. A player whose city is not found still gets a Fail reply carrying the 100
            // from GetSessionCity, because err keeps that value when the deal is skipped.
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            // army stays null on failure; it is only read when err is a success.
            ArmyInfo army = null;
            if (city != null)
                err = ArmyManager.Instance.ArmySpyDeal(city, new MapPosInfo(targetPosX, targetPosY), out army);
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestSpyOK(cityID, ConvertArmyInfo(army)));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestSpyFail(err.ErrCode, err.ErrMsg, cityID, targetPosX, targetPosY));
        }

        public void OnRequestTransit(int cityID, int targetPosX, int targetPosY, PtArmyResourceTakeList ptResourceTakeList, PtTimeSpend encampmentTimeSpend, short sessionID)
        {
            // Transit takes resources and an encampment time but no generals.
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            if (city != null)
                err = ArmyManager.Instance.ArmyTransitDeal(city, new MapPosInfo(targetPosX, targetPosY), ConvertResourceTakeList(ptResourceTakeList), ConvertTimeSpend(encampmentTimeSpend), out army);
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestTransitOK(cityID, ConvertArmyInfo(army)));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestTransitFail(err.ErrCode, err.ErrMsg, cityID, targetPosX, targetPosY));
        }

        public void OnRequestTranslate(int cityID, int targetPosX, int targetPosY, PtArmyGeneralLeadList ptGeneralLeadList, PtArmyResourceTakeList ptResourceTakeList, PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID)
        {
            // A translate moves soldiers without generals, so its lead list is keyed by soldier
            // type rather than general name.
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            // leadList null covers both a missing city and a rejected list; either way err already
            // holds the failure and the deal is skipped.
            Hashtable leadList = null;
            if (city != null)
                leadList = ConvertSoldierLeadList(ptGeneralLeadList, out err);
            if (leadList != null)
                err = ArmyManager.Instance.ArmyTranslateDeal(city, new MapPosInfo(targetPosX, targetPosY), leadList, ConvertResourceTakeList(ptResourceTakeList), ConvertTimeSpend(encampmentTimeSpend), speedUp, out army);
            // The shared reply adds the speed-up goods to the OK message.
            SendArmyMoveReply(sessionID, cityID, targetPosX, targetPosY, err, army, SendCallback.OnRequestTranslateOK, SendCallback.OnRequestTranslateFail);
        }

        public void OnRequestDispatch(int cityID, int targetPosX, int targetPosY, PtArmyGeneralLeadList ptGeneralLeadList, PtArmyResourceTakeList ptResourceTakeList, PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID)
        {
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            Hashtable leadList = null;
            // Unlike rob, occupy and revolt, an empty general list is not rejected here; it goes
            // to ArmyDispatchDeal as is.
            if (city != null)
                leadList = ConvertGeneralLeadList(city, ptGeneralLeadList, out err);
            if (leadList != null)
                err = ArmyManager.Instance.ArmyDispatchDeal(city, new MapPosInfo(targetPosX, targetPosY), leadList, ConvertResourceTakeList(ptResourceTakeList), ConvertTimeSpend(encampmentTimeSpend), speedUp, out army);
            SendArmyMoveReply(sessionID, cityID, targetPosX, targetPosY, err, army, SendCallback.OnRequestDispatchOK, SendCallback.OnRequestDispatchFail);
        }
        #endregion

        #region 掠夺、攻占、兴师、班师
        /// <summary>
        /// The reply to an army sent out (translate, dispatch, rob, occupy, revolt): OK with the
        /// army and the speed-up goods it used, otherwise Fail with the error.
        /// </summary>
        private void SendArmyMoveReply(short sessionID, int cityID, int targetPosX, int targetPosY, ErrInfo err, ArmyInfo army, System.Func<int, PtArmyInfo, int, int, byte[]> ok, System.Func<int, string, int, int, int, byte[]> fail)
        {
            // The ok and fail delegates are the protocol's builders for the order in hand. ok
            // takes city, army, goods ID and goods count; fail takes code, message, city and
            // target position.
            if (err.ErrCode == 0)
            {
                int cimeliaID, cimeliaConsumeNum;
                // Read after the deal so the goods reflect the army as the deal left it.
                GetSpeedUpCimelia(army, out cimeliaID, out cimeliaConsumeNum);
                SvSendMsg(sessionID, ok(cityID, ConvertArmyInfo(army), cimeliaID, cimeliaConsumeNum));
            }
            else
                SvSendMsg(sessionID, fail(err.ErrCode, err.ErrMsg, cityID, targetPosX, targetPosY));
        }

        public void OnRequestRob(int cityID, int targetPosX, int targetPosY, PtArmyGeneralLeadList ptGeneralLeadList, PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID)
        {
            ErrInfo err;
            // Rob, occupy, revolt and the explores all require at least one general. An empty list
            // fails with 101 before any deal runs.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            Hashtable leadList = null;
            if (city != null)
                leadList = ConvertGeneralLeadList(city, ptGeneralLeadList, out err);
            // The order of checks matters: null means conversion already failed and err is kept;
            // an empty list gets its own 101; only a non-empty list reaches the deal.
            if (leadList != null && leadList.Count == 0)
                err = NewErr(101, "1072");
            else if (leadList != null)
                err = ArmyManager.Instance.ArmyRobDeal(city, new MapPosInfo(targetPosX, targetPosY), leadList, ConvertTimeSpend(encampmentTimeSpend), speedUp, out army);
            SendArmyMoveReply(sessionID, cityID, targetPosX, targetPosY, err, army, SendCallback.OnRequestRobOK, SendCallback.OnRequestRobFail);
        }

        /// <summary>
        /// An occupy of a city by a player who holds as many cities as his office allows first
        /// asks him which of his cities to freeze (OnNeedSelFrozenCityForOccupy); the order waits
        /// under a cache ID for OnSelFrozenCityForOccupy.
        /// </summary>
        public void OnRequestOccupy(int cityID, int targetPosX, int targetPosY, PtArmyGeneralLeadList ptGeneralLeadList, PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID)
        {
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            Hashtable leadList = null;
            if (city != null)
                leadList = ConvertGeneralLeadList(city, ptGeneralLeadList, out err);
            if (leadList != null && leadList.Count == 0)
                err = NewErr(101, "1072");
            else if (leadList != null)
            {
                // Only a target field with a city owned by someone else can take a city from
                // another player, so only that case runs into the city limit.
                MapFieldInfo field = MapManager.Instance.GetField(new MapPosInfo(targetPosX, targetPosY));
                EmperorInfo emperor = city.Emperor;
                // With no official position the limit counts as 0, so 0 <= available count holds
                // and the player is always asked to freeze a city.
                int takeCityLimit = emperor.OfficialPos != null ? emperor.OfficialPos.TakeCityLimit : 0;
                // Example: a limit of 3 with 3 available cities triggers the freeze question; with
                // 2 the occupy goes ahead at once.
                if (field != null && field.HasBuildCity && field.OwnerID != emperor.UserID && takeCityLimit <= emperor.GetAvailableCityCount())
                {
                    PtIntList canFrozenCityList = new PtIntList();
                    foreach (PlayerCityInfo myCity in emperor.CityList.Values)
                    {
                        // Only ordinary, non-main cities in state 0 are offered for freezing.
                        if (!myCity.IsMainCity && myCity.CityType == EnumCityType.MyCity && myCity.State == 0)
                            canFrozenCityList.Add(myCity.CityID);
                    }
                    // With no city that could be frozen, the order is not parked; it falls through
                    // to the deal with frozen city 0, and ArmyOccupyDeal decides.
                    if (canFrozenCityList.Count > 0)
                    {
                        int cacheID;
                        // The ID is taken and the order stored in one locked step, so the ID the
                        // client receives always points at this order.
                        lock (_occupyCacheList)
                        {
                            cacheID = ++_occupyCacheID;
                            // The slot order is a contract with OnSelFrozenCityForOccupy, which
                            // casts by index: 0 user ID, 1 city ID, 2 and 3 target X and Y, 4 lead
                            // list, 5 TimeSpendInfo (already converted), 6 speed-up flag.
                            _occupyCacheList[cacheID] = new object[] { emperor.UserID, cityID, targetPosX, targetPosY, leadList, ConvertTimeSpend(encampmentTimeSpend), speedUp };
                        }
                        // The client answers with OnSelFrozenCityForOccupy, giving this cacheID
                        // and the chosen city.
                        SvSendMsg(sessionID, SendCallback.OnNeedSelFrozenCityForOccupy(cacheID, canFrozenCityList));
                        return;
                    }
                }
                // 0 as the frozen city means no city is frozen by this occupy.
                DealOccupy(city, targetPosX, targetPosY, leadList, ConvertTimeSpend(encampmentTimeSpend), speedUp, 0, sessionID);
                return;
            }
            // Reached only when the city was missing or the lead list failed or was empty; err
            // holds that failure.
            SvSendMsg(sessionID, SendCallback.OnRequestOccupyFail(err.ErrCode, err.ErrMsg, cityID, targetPosX, targetPosY));
        }

        public void OnSelFrozenCityForOccupy(int cacheID, int frozenCityID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            object[] order = null;
            lock (_occupyCacheList)
            {
                // An order is handed out only to the player who placed it, and removed as it is
                // taken, so each cache ID can be used once. A wrong ID or another player's ID
                // finds nothing.
                if (_occupyCacheList.TryGetValue(cacheID, out order) && (int)order[0] == emperor.UserID)
                    _occupyCacheList.Remove(cacheID);
                else
                    order = null;
            }
            // Without an order there is no city or position to echo, so the Fail reply carries
            // zeros.
            if (order == null)
            {
                ErrInfo err = NewErr(101, "1072");
                SvSendMsg(sessionID, SendCallback.OnRequestOccupyFail(err.ErrCode, err.ErrMsg, 0, 0, 0));
                return;
            }
            int cityID = (int)order[1], targetPosX = (int)order[2], targetPosY = (int)order[3];
            // Both cities are looked up again through the emperor, because the player may have
            // lost one since the order was parked.
            PlayerCityInfo city = emperor.GetCity(cityID);
            PlayerCityInfo frozenCity = emperor.GetCity(frozenCityID);
            ErrInfo checkErr = null;
            // The frozen city must be the player's own, not his main city, of the ordinary type
            // and not the city the army leaves from; the last three fail with 103 and message 253.
            if (city == null)
                checkErr = NewErr(100, "252");
            else if (frozenCity == null)
                checkErr = NewErr(103, "252");
            else if (frozenCity.IsMainCity || frozenCity.CityType != EnumCityType.MyCity || frozenCity.CityID == cityID)
                checkErr = NewErr(103, "253"); // 不能冻结主城和己城。
            if (checkErr != null)
            {
                SvSendMsg(sessionID, SendCallback.OnRequestOccupyFail(checkErr.ErrCode, checkErr.ErrMsg, cityID, targetPosX, targetPosY));
                return;
            }
            // The parked values go back to their types in the same slot order they were stored in.
            DealOccupy(city, targetPosX, targetPosY, (Hashtable)order[4], (TimeSpendInfo)order[5], (bool)order[6], frozenCityID, sessionID);
        }

        private void DealOccupy(PlayerCityInfo city, int targetPosX, int targetPosY, Hashtable leadList, TimeSpendInfo encampmentTimeSpend, bool speedUp, int frozenCityID, short sessionID)
        {
            ArmyInfo army;
            // The deal receives the frozen city, 0 when none; the same reply path as a direct
            // occupy follows.
            ErrInfo err = ArmyManager.Instance.ArmyOccupyDeal(city, new MapPosInfo(targetPosX, targetPosY), leadList, encampmentTimeSpend, speedUp, frozenCityID, out army);
            SendArmyMoveReply(sessionID, city.CityID, targetPosX, targetPosY, err, army, SendCallback.OnRequestOccupyOK, SendCallback.OnRequestOccupyFail);
        }

        public void OnRequestRevolt(int cityID, int targetPosX, int targetPosY, PtArmyGeneralLeadList ptGeneralLeadList, PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID)
        {
            ErrInfo err;
            // Revolt follows the rob pattern: the city must be the player's, the list non-empty,
            // then the deal.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            Hashtable leadList = null;
            if (city != null)
                leadList = ConvertGeneralLeadList(city, ptGeneralLeadList, out err);
            if (leadList != null && leadList.Count == 0)
                err = NewErr(101, "1072");
            else if (leadList != null)
                err = ArmyManager.Instance.ArmyRevoltDeal(city, new MapPosInfo(targetPosX, targetPosY), leadList, ConvertTimeSpend(encampmentTimeSpend), speedUp, out army);
            SendArmyMoveReply(sessionID, cityID, targetPosX, targetPosY, err, army, SendCallback.OnRequestRevoltOK, SendCallback.OnRequestRevoltFail);
        }

        /// <summary>
        /// 班师: an army of another player that stays in one of this player's cities (or a field
        /// of it) at the residence position is sent home.
        /// </summary>
        public void OnRequestRepatriate(int cityID, int residencePosX, int residencePosY, string armyID, short sessionID)
        {
            ErrInfo err;
            // Here city is the host: the player sends home another player's army that stays with
            // him.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            if (city != null)
            {
                MapPosInfo residencePos = new MapPosInfo(residencePosX, residencePosY);
                army = ArmyManager.Instance.GetArmy(armyID);
                // The residence position must be the city itself or one of its fields.
                bool hostPos = (city.Position.X == residencePosX && city.Position.Y == residencePosY) || city.GetField(residencePos) != null;
                // The army must exist, belong to another emperor, be staying (Residence) and stay
                // exactly at the given position; otherwise 101. A valid army at a position the
                // city does not hold gives 102.
                if (army == null || army.City == null || army.City.Emperor == city.Emperor || army.Status != EnumArmyStatus.Residence
                    || army.TargetPos.X != residencePosX || army.TargetPos.Y != residencePosY)
                    err = NewErr(101, "121");
                else if (!hostPos)
                    err = NewErr(102, "1072");
                else
                    err = ArmyManager.Instance.ArmyRepatriateDeal(city, army);
            }
            // army may be a found-but-rejected army or null, so it is only converted on success.
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestRepatriateOK(cityID, ConvertArmyInfo(army)));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestRepatriateFail(err.ErrCode, err.ErrMsg, cityID, residencePosX, residencePosY, armyID));
        }
        #endregion

        #region 幻境、不周山
        public void OnRequestExploreElfland(int cityID, int elflandID, PtArmyGeneralLeadList ptGeneralLeadList, PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID)
        {
            ErrInfo err;
            // DealExploreElfland returns three states: an army with a success err, null with a
            // failure err, or null with null err when the session has no player.
            ArmyInfo army = DealExploreElfland(sessionID, cityID, ElflandManager.Instance.GetElflandInfo(elflandID), ptGeneralLeadList, encampmentTimeSpend, speedUp, out err);
            // No player: no reply, as in the other handlers.
            if (army == null && err == null) return;
            if (err.ErrCode == 0)
            {
                int cimeliaID, cimeliaConsumeNum;
                GetSpeedUpCimelia(army, out cimeliaID, out cimeliaConsumeNum);
                SvSendMsg(sessionID, SendCallback.OnRequestExploreElflandOK(cityID, elflandID, ConvertArmyInfo(army), cimeliaID, cimeliaConsumeNum));
            }
            else
                SvSendMsg(sessionID, SendCallback.OnRequestExploreElflandFail(err.ErrCode, err.ErrMsg, cityID, elflandID));
        }

        public void OnRequestExploreElflandByPos(int cityID, int elflandPosX, int elflandPosY, PtArmyGeneralLeadList ptGeneralLeadList, PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID)
        {
            ErrInfo err;
            // The elfland is looked up by map position instead of ID. The rest matches
            // OnRequestExploreElfland except for the Fail message, which echoes the position.
            ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(new MapPosInfo(elflandPosX, elflandPosY));
            ArmyInfo army = DealExploreElfland(sessionID, cityID, elfland, ptGeneralLeadList, encampmentTimeSpend, speedUp, out err);
            if (army == null && err == null) return;
            if (err.ErrCode == 0)
            {
                int cimeliaID, cimeliaConsumeNum;
                GetSpeedUpCimelia(army, out cimeliaID, out cimeliaConsumeNum);
                // elfland is not null here: a null elfland makes DealExploreElfland fail with 102,
                // so only an existing elfland reaches this success branch.
                SvSendMsg(sessionID, SendCallback.OnRequestExploreElflandOK(cityID, elfland.ElflandID, ConvertArmyInfo(army), cimeliaID, cimeliaConsumeNum));
            }
            else
                SvSendMsg(sessionID, SendCallback.OnRequestExploreElflandByPosFail(err.ErrCode, err.ErrMsg, cityID, elflandPosX, elflandPosY));
        }

        /// <summary>
        /// Sends an explore army to an elfland; null army and null err: no player on the session.
        /// </summary>
        private ArmyInfo DealExploreElfland(short sessionID, int cityID, ElflandInfo elfland, PtArmyGeneralLeadList ptGeneralLeadList, PtTimeSpend encampmentTimeSpend, bool speedUp, out ErrInfo err)
        {
            // A missing city with a live player keeps the 100 from GetSessionCity; only a missing
            // player turns err into null.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null)
            {
                if (GetSessionEmperor(sessionID) == null) err = null;
                return null;
            }
            if (elfland == null)
            {
                // Checked after the city so that a missing city still reports 100 first.
                err = NewErr(102, "55"); // 指定的地形不存在.
                return null;
            }
            // A failed conversion returns null with err already set by the conversion.
            Hashtable leadList = ConvertGeneralLeadList(city, ptGeneralLeadList, out err);
            if (leadList == null) return null;
            if (leadList.Count == 0)
            {
                err = NewErr(101, "1072");
                return null;
            }
            ArmyInfo army;
            err = ArmyManager.Instance.ArmyExploreDeal(city, elfland, leadList, ConvertTimeSpend(encampmentTimeSpend), speedUp, out army);
            // The operate log entry is added only after a successful deal.
            if (err.ErrCode == 0)
                OperateManager.Instance.AddOperate(city.Emperor.UserID, "Explorer", "Explorer", "");
            return army;
        }

        /// <summary>
        /// 不周山: the army explores the mountain from its own city (the mountain has no map
        /// position); the mountain and the player's explore state are held by the emperor.
        /// </summary>
        public void OnRequestBuZhouMountain(int cityID, int mountainID, PtArmyGeneralLeadList ptGeneralLeadList, PtTimeSpend encampmentTimeSpend, bool speedUp, int type, short sessionID)
        {
            ErrInfo err;
            // mountainID names the mountain template; the player's own copy is made by
            // HoldBuZhouMountain after a successful deal.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            BuZhouMountainInfo mountain = BuZhouMountainManager.Instance.GetBuZhouMountainInfo(mountainID);
            if (city != null)
            {
                Hashtable leadList = null;
                // Error order: 102 for an unknown mountain, 103 when the player already holds a
                // copy and has an army exploring it, otherwise the lead list is converted.
                if (mountain == null)
                    err = NewErr(102, "55");
                else if (city.Emperor.GetHoldBuZhouMountainInfo(mountainID) != null && ArmyManager.Instance.GetArmyExploreBuZhouMountain(city.Emperor, mountainID, city) != null)
                    err = NewErr(103, "1072");
                else
                    leadList = ConvertGeneralLeadList(city, ptGeneralLeadList, out err);
                if (leadList != null && leadList.Count == 0)
                    err = NewErr(101, "1072");
                else if (leadList != null)
                {
                    // The army explores from the city's own position; the trailing true is passed
                    // to the deal for this mountain explore.
                    err = ArmyManager.Instance.ArmyExploreDeal(city, city.Position, leadList, ConvertTimeSpend(encampmentTimeSpend), speedUp, out army, true);
                    if (err.ErrCode == 0)
                    {
                        // A new explore starts with 0 floors explored and the army staying on
                        // floor 1. An existing explore state is kept as it is.
                        HoldBuZhouMountain(city, mountain, 0, 1);
                        // type: what the floor fights yield (0 goods, 1 captured generals, 2 equipment).
                        PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
                        // The chosen type is stored on the player and saved at once, so later
                        // floor fights read it.
                        player.buzhoushanXiuLianType = type;
                        DbAccess.Instance.UpdatePlayerBzmType(player);
                        OperateManager.Instance.AddOperate(city.Emperor.UserID, "Explorer", "Explorer", "");
                    }
                }
            }
            // On success the explore state exists, because HoldBuZhouMountain creates it when
            // missing, so the remaining explore count can be read for the reply.
            if (err.ErrCode == 0)
            {
                int cimeliaID, cimeliaConsumeNum;
                GetSpeedUpCimelia(army, out cimeliaID, out cimeliaConsumeNum);
                SvSendMsg(sessionID, SendCallback.OnRequestBuZhouMountainOK(cityID, mountainID, ConvertArmyInfo(army), cimeliaID, cimeliaConsumeNum,
                    city.Emperor.GetBuZhouMountainExplore(mountainID).leaveExploreCnt));
            }
            else
                SvSendMsg(sessionID, SendCallback.OnRequestBuZhouMountainFail(err.ErrCode, err.ErrMsg, cityID, mountainID));
        }

        /// <summary>
        /// The player's own copy of the mountain, its floor guards raised once around his city, and his
        /// explore state on it (a new one starts on the given floors).
        /// </summary>
        private void HoldBuZhouMountain(PlayerCityInfo city, BuZhouMountainInfo mountain, int exploredFloor, int residenceFloor)
        {
            // Each player gets a clone, not the shared template, because InitByCity places its
            // floor guards around that player's city.
            BuZhouMountainInfo held = BuZhouMountainManager.Instance.GetBuZhouMountainInfoClone(mountain.mountainID);
            held.InitByCity(city.Position);
            // The held copy is added on every call, even when an explore state already exists.
            city.Emperor.AddHoldBuZhouMountainInfo(held);
            // Only a missing explore state is created; an existing one keeps its floors and
            // remaining count.
            if (city.Emperor.GetBuZhouMountainExplore(mountain.mountainID) == null)
            {
                BuZhouMountainExploreInfo explore = new BuZhouMountainExploreInfo();
                // The explore state points at the template passed in, not at the held clone.
                explore.buZhouMountainInfo = mountain;
                explore.ExploredFloor = exploredFloor;
                explore.ResidenceFloor = residenceFloor;
                // The explore count starts at the mountain's floor count; each remaining explore
                // is read from here by the count and challenge handlers.
                explore.leaveExploreCnt = mountain.floorCnt;
                city.Emperor.AddBuZhouMountainExplore(explore);
            }
        }

        /// <summary>
        /// Start-up (LoadAll, after the armies): an army that stays on the mountain gets back its
        /// player's copy of the mountain and the floors its climb reached (db/1F_mountain2.sql). The
        /// army row names no mountain: it is mountain 1, the one the floor fights settle (EmperorInfo.MountainFight).
        /// </summary>
        private bool InitBuZhouMountainExplore(System.Data.DataTable dt)
        {
            // A missing mountain 1 makes the whole load do nothing for every row.
            BuZhouMountainInfo mountain = BuZhouMountainManager.Instance.GetBuZhouMountainInfo(1);
            foreach (System.Data.DataRow row in dt.Rows)
            {
                ArmyInfo army = ArmyManager.Instance.GetArmy(ServerUtility.HTBaseFunc.NullToStr(row["ArmyID"]));
                // Only armies still on the explore task that are marching, staying or fighting get
                // their mountain back. Finished or returning armies are skipped.
                if (mountain != null && army != null && army.Task == EnumArmyTask.Explore && (army.Status == EnumArmyStatus.GoUpTo
                    || army.Status == EnumArmyStatus.Residence || army.Status == EnumArmyStatus.Fight))
                    HoldBuZhouMountain(army.City, mountain, ServerUtility.HTBaseFunc.NullToInt(row["ExploredFloor"]),
                        ServerUtility.HTBaseFunc.NullToInt(row["ResidenceFloor"]));
            }
            // Always reports success; unmatched rows are just skipped.
            return true;
        }

        public void OnRequestVisitElfland(int elflandID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            VisitElfland(emperor, ElflandManager.Instance.GetElflandInfo(elflandID), elflandID, sessionID);
        }

        public void OnRequestVisitElflandByMainPos(int posX, int posY, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(new MapPosInfo(posX, posY));
            // An unknown position gives elfland null, so VisitElfland replies 102 and reports
            // elfland ID 0.
            VisitElfland(emperor, elfland, elfland != null ? elfland.ElflandID : 0, sessionID);
        }

        private void VisitElfland(EmperorInfo emperor, ElflandInfo elfland, int elflandID, short sessionID)
        {
            // The explore state and the army are only looked up for a known elfland; both stay
            // null otherwise.
            ElflandExploreInfo explore = elfland != null ? emperor.GetElflandExplore(elfland.ElflandID) : null;
            ArmyInfo army = elfland != null ? ArmyManager.Instance.GetArmyExploreElfland(elfland.MapPos, emperor.UserID) : null;
            if (elfland == null)
            {
                ErrInfo err = NewErr(102, "55");
                SvSendMsg(sessionID, SendCallback.OnRequestVisitElflandFail(err.ErrCode, err.ErrMsg, elflandID));
            }
            else if (explore == null || army == null)
            {
                ErrInfo err = NewErr(103, "121");
                SvSendMsg(sessionID, SendCallback.OnRequestVisitElflandFail(err.ErrCode, err.ErrMsg, elflandID));
            }
            else
                SvSendMsg(sessionID, SendCallback.OnRequestVisitElflandOK(army.ArmyID, ConvertElflandInfo(elfland),
                    ConvertElflandFloorInfo(elfland.GetFloor(explore.ResidenceFloor), explore.ExploredFloor), 0));
        }

        public void OnRequestVisitBuZhouMountain(int mountainID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            // Uses the player's held copy, not the template, since its floor guards are the ones
            // placed around his city.
            BuZhouMountainInfo mountain = emperor.GetHoldBuZhouMountainInfo(mountainID);
            BuZhouMountainExploreInfo explore = emperor.GetBuZhouMountainExplore(mountainID);
            // The army is looked up relative to the emperor's current city, so it is found only
            // from the city that sent it.
            PlayerCityInfo city = emperor.CurrentCity;
            ArmyInfo army = (mountain != null && city != null) ? ArmyManager.Instance.GetArmyExploreBuZhouMountain(emperor, mountainID, city) : null;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (mountain == null || explore == null || army == null)
            {
                // 102 when the player holds no copy of the mountain, 103 when the copy exists but
                // the explore state or the army is missing.
                ErrInfo err = mountain == null ? NewErr(102, "55") : NewErr(103, "121");
                SvSendMsg(sessionID, SendCallback.OnRequestVisitBuZhouMountainFail(err.ErrCode, err.ErrMsg, mountainID,
                    explore != null ? explore.leaveExploreCnt : 0, player.bzmIntoCout));
            }
            else
                SvSendMsg(sessionID, SendCallback.OnRequestVisitBuZhouMountainOK(army.ArmyID, ConvertBuZhouMountainInfo(mountain),
                    ConvertBuZhouMountainFloorInfo(mountain.GetFloor(explore.ResidenceFloor), explore.ExploredFloor), explore.leaveExploreCnt, 0));
        }

        /// <summary>
        /// The explores left on the mountain and the money one more costs.
        /// </summary>
        public void OnRequestVisitBuZhouMountainCount(int mountainID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            BuZhouMountainInfo mountain = BuZhouMountainManager.Instance.GetBuZhouMountainInfo(mountainID);
            if (mountain == null)
            {
                ErrInfo err = NewErr(102, "55");
                SvSendMsg(sessionID, SendCallback.OnRequestBuZhouMountainCountFail(err.ErrCode, err.ErrMsg, mountainID));
                return;
            }
            BuZhouMountainExploreInfo explore = emperor.GetBuZhouMountainExplore(mountainID);
            // Without an explore state the player would start with the full floor count, so that
            // number is shown.
            int count = explore != null ? explore.leaveExploreCnt : mountain.floorCnt;
            SvSendMsg(sessionID, SendCallback.OnRequestBuZhouMountainCountOK(count, ConfigInfo.Instance.buZhouMountainUseMoney));
        }

        /// <summary>
        /// Moves the exploring army to another floor: any floor up to the one above the highest
        /// explored floor.
        /// </summary>
        public void OnRequestGotoElflandFloor(int elflandID, byte targetFloorID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(elflandID);
            ElflandExploreInfo explore = elfland != null ? emperor.GetElflandExplore(elflandID) : null;
            ArmyInfo army = elfland != null ? ArmyManager.Instance.GetArmyExploreElfland(elfland.MapPos, emperor.UserID) : null;
            // targetFloorID comes from the client as given; the checks below decide whether it is
            // reachable.
            ElflandFloorInfo floor = elfland != null ? elfland.GetFloor(targetFloorID) : null;
            ErrInfo err = null;
            if (elfland == null)
                err = NewErr(102, "55");
            else if (explore == null || army == null || army.Status != EnumArmyStatus.Residence)
                err = NewErr(103, "121");
            else if (floor == null || targetFloorID < 1 || targetFloorID > explore.ExploredFloor + 1)
                err = NewErr(104, "1072");
            if (err != null)
            {
                SvSendMsg(sessionID, SendCallback.OnRequestGotoElflandFloorFail(err.ErrCode, err.ErrMsg, elflandID, targetFloorID));
                return;
            }
            // The in-memory state changes first and the reply goes out before the save finishes.
            explore.ResidenceFloor = targetFloorID;
            // The army rides along as FinishParams[0] so the completion callback can name it. The
            // callback runs when the main loop drains DbAccessPool's finished queue.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveElflandExploreInfoItem(army.City, explore, new DbAccessItem.OnFinishAsync(OnSaveElflandExploreFinish), new object[] { army }, true));
            SvSendMsg(sessionID, SendCallback.OnRequestGotoElflandFloorOK(army.ArmyID, ConvertElflandFloorInfo(floor, explore.ExploredFloor)));
        }

        private void OnSaveElflandExploreFinish(DbAccessItem dbAccessItem)
        {
            // A failed save is only logged; the client already has its OK and the in-memory floor
            // is not rolled back.
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveElflandExplore Fail : ArmyID = {0}, ErrCode = {1}, ErrMsg = {2}.", army.ArmyID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        public void OnRequestGotoBuZhouMountainFloor(int mountainID, byte targetFloorID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            BuZhouMountainInfo mountain = emperor.GetHoldBuZhouMountainInfo(mountainID);
            BuZhouMountainExploreInfo explore = emperor.GetBuZhouMountainExplore(mountainID);
            // Like the visit, the army is searched from the emperor's current city.
            ArmyInfo army = (mountain != null && emperor.CurrentCity != null) ? ArmyManager.Instance.GetArmyExploreBuZhouMountain(emperor, mountainID, emperor.CurrentCity) : null;
            BuZhouMountainFloorInfo floor = mountain != null ? mountain.GetFloor(targetFloorID) : null;
            ErrInfo err = null;
            if (mountain == null)
                err = NewErr(102, "55");
            else if (explore == null || army == null || army.Status != EnumArmyStatus.Residence)
                err = NewErr(103, "121");
            else if (floor == null || targetFloorID < 1 || targetFloorID > explore.ExploredFloor + 1)
                err = NewErr(104, "1072");
            if (err != null)
            {
                SvSendMsg(sessionID, SendCallback.OnRequestGotoBuZhouMountainFloorFail(err.ErrCode, err.ErrMsg, mountainID, targetFloorID));
                return;
            }
            // Only the in-memory explore state changes here; no database item is pushed for this
            // floor move.
            explore.ResidenceFloor = targetFloorID;
            SvSendMsg(sessionID, SendCallback.OnRequestGotoBuZhouMountainFloorOK(army.ArmyID, ConvertBuZhouMountainFloorInfo(floor, explore.ExploredFloor)));
        }

        public void OnRequestChallengeElflandFloor(int elflandID, byte floorID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            ChallengeElflandFloor(emperor, ElflandManager.Instance.GetElflandInfo(elflandID), elflandID, floorID, sessionID);
        }

        public void OnRequestChallengeElflandByMainPos(int posX, int posY, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(new MapPosInfo(posX, posY));
            ElflandExploreInfo explore = elfland != null ? emperor.GetElflandExplore(elfland.ElflandID) : null;
            // The army's own residence floor is used, so the floor check in ChallengeElflandFloor
            // passes whenever an explore exists. Without one 0 is passed and the explore check
            // fails first with 103.
            ChallengeElflandFloor(emperor, elfland, elfland != null ? elfland.ElflandID : 0, (byte)(explore != null ? explore.ResidenceFloor : 0), sessionID);
        }

        /// <summary>
        /// The army that stays on a floor challenges that floor: a fight with its guards, or the
        /// floor counts as cleared at once when it has none.
        /// </summary>
        private void ChallengeElflandFloor(EmperorInfo emperor, ElflandInfo elfland, int elflandID, byte floorID, short sessionID)
        {
            // A challenge needs a staying army; a marching or fighting army fails with 103.
            ElflandExploreInfo explore = elfland != null ? emperor.GetElflandExplore(elfland.ElflandID) : null;
            ArmyInfo army = elfland != null ? ArmyManager.Instance.GetArmyExploreElfland(elfland.MapPos, emperor.UserID) : null;
            ElflandFloorInfo floor = elfland != null ? elfland.GetFloor(floorID) : null;
            ErrInfo err = null;
            if (elfland == null)
                err = NewErr(102, "55");
            else if (explore == null || army == null || army.Status != EnumArmyStatus.Residence)
                err = NewErr(103, "121");
            else if (floor == null || floorID != explore.ResidenceFloor)
                err = NewErr(104, "1072");
            else
            {
                // ErrCode 1 from the emperor means success without a fight, so it is turned into 0
                // and both outcomes get the OK reply.
                err = emperor.ArmyChallengeElflandFloor(army, elfland, floor, explore);
                // 1: the floor had no guards and is cleared without a fight.
                if (err.ErrCode == 1) err.ErrCode = 0;
            }
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestChallengeElflandFloorOK(elflandID, floorID, army.ArmyID));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestChallengeElflandFloorFail(err.ErrCode, err.ErrMsg, elflandID, floorID));
        }

        public void OnRequestChallengeBuZhouMountainFloor(int mountainID, byte floorID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            BuZhouMountainInfo mountain = emperor.GetHoldBuZhouMountainInfo(mountainID);
            BuZhouMountainExploreInfo explore = emperor.GetBuZhouMountainExplore(mountainID);
            PlayerCityInfo city = emperor.CurrentCity;
            // The army is searched from the emperor's current city, as in the other mountain
            // handlers.
            ArmyInfo army = (mountain != null && city != null) ? ArmyManager.Instance.GetArmyExploreBuZhouMountain(emperor, mountainID, city) : null;
            BuZhouMountainFloorInfo floor = mountain != null ? mountain.GetFloor(floorID) : null;
            ErrInfo err;
            if (mountain == null)
                err = NewErr(102, "55");
            else if (explore == null || army == null || army.Status != EnumArmyStatus.Residence)
                err = NewErr(103, "121");
            else if (floor == null || floorID != explore.ResidenceFloor || explore.leaveExploreCnt <= 0)
                err = NewErr(104, "1072");
            else
            {
                // The city position and user ID go along so the fight is set up around the city
                // the player's copy was placed at.
                err = emperor.ArmyChallengeBuZhouMountainFloor(army, mountain, floor, explore, city.Position, emperor.UserID);
                // As for the elfland, ErrCode 1 is a floor cleared without a fight and counts as
                // success.
                if (err.ErrCode == 1) err.ErrCode = 0;
            }
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestChallengeBuZhouMountainFloorOK(mountainID, floorID, army.ArmyID));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestChallengeBuZhouMountainFloorFail(err.ErrCode, err.ErrMsg, mountainID, floorID));
        }

        /// <summary>
        /// Calls the exploring army back from the elfland; the explored floors are kept.
        /// </summary>
        public void OnElflandEvacuateArmy(int elflandID, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(elflandID);
            // Only a staying army can be evacuated; one marching or fighting fails with 103.
            ArmyInfo army = elfland != null ? ArmyManager.Instance.GetArmyExploreElfland(elfland.MapPos, emperor.UserID) : null;
            ErrInfo err;
            if (elfland == null)
                err = NewErr(102, "55");
            else if (army == null || army.Status != EnumArmyStatus.Residence)
                err = NewErr(103, "121");
            else
                err = ArmyManager.Instance.ArmyCallbackDeal(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnElflandEvacuateArmyOK(elflandID, army.City.CityID, ConvertArmyInfo(army)));
            else
                SvSendMsg(sessionID, SendCallback.OnElflandEvacuateArmyFail(err.ErrCode, err.ErrMsg, elflandID));
        }

        public void OnBuZhouMountainEvacuateArmy(int cityID, int mountainID, short sessionID)
        {
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            ArmyInfo army = null;
            if (city != null)
            {
                // The army is looked up for the city named in the request, not the emperor's
                // current city.
                army = ArmyManager.Instance.GetArmyExploreBuZhouMountain(city.Emperor, mountainID, city);
                if (army == null || army.Status != EnumArmyStatus.Residence)
                    err = NewErr(103, "121");
                else
                {
                    err = ArmyManager.Instance.ArmyCallbackDeal(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                    // The mountain state is dropped only after the callback succeeds. Both the
                    // explore state and the held copy go, so the next explore starts over at floor
                    // 1 with the full count.
                    if (err.ErrCode == 0)
                    {
                        city.Emperor.DelBuZhouMountainExplore(mountainID);
                        city.Emperor.DelHoldBuZhouMountainInfo();
                    }
                }
            }
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnBuZhouMountainEvacuateArmyFailOK(mountainID, cityID, ConvertArmyInfo(army)));
            else
                SvSendMsg(sessionID, SendCallback.OnBuZhouMountainEvacuateArmyFail(err.ErrCode, err.ErrMsg, mountainID));
        }
        #endregion

        #region 领地采集（搜索、探索、修炼）
        public void OnRequestLookFor(int cityID, int fieldPosX, int fieldPosY, int holdTime, short sessionID)
        {
            ErrInfo err;
            // Search (look for) needs no lead list; the deal works from the army already staying
            // on the field.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            // holdTime is passed through unchecked; the deal decides what is allowed.
            if (city != null)
                err = ArmyManager.Instance.ArmyLookForFieldDeal(city, pos, holdTime);
            // The reply looks up the army on the field after the deal, so it shows the army's new
            // state.
            SendFieldGatherReply(sessionID, cityID, fieldPosX, fieldPosY, city, pos, err, SendCallback.OnRequestLookForOK, SendCallback.OnRequestLookForFaild);
        }

        public void OnRequestAnnulLookFor(int cityID, int fieldPosX, int fieldPosY, short sessionID)
        {
            // A search can only be called off while the army on the field is in the LookForField
            // status.
            AnnulFieldGather(cityID, fieldPosX, fieldPosY, sessionID, EnumArmyStatus.LookForField, ArmyManager.Instance.ArmyAnnulLookForFieldDeal, SendCallback.OnRequestAnnulLookForOK, SendCallback.OnRequestAnnulLookForFaild);
        }

        public void OnRequestExploreField(int cityID, int fieldPosX, int fieldPosY, int holdTime, short sessionID)
        {
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            if (city != null)
                err = ArmyManager.Instance.ArmyExploreFieldDeal(city, pos, holdTime);
            SendFieldGatherReply(sessionID, cityID, fieldPosX, fieldPosY, city, pos, err, SendCallback.OnRequestExploreFieldOK, SendCallback.OnRequestExploreFieldFaild);
        }

        public void OnRequestAnnulExploreField(int cityID, int fieldPosX, int fieldPosY, short sessionID)
        {
            // Calling off an explore needs the ExploreField status.
            AnnulFieldGather(cityID, fieldPosX, fieldPosY, sessionID, EnumArmyStatus.ExploreField, ArmyManager.Instance.ArmyAnnulExploreFieldDeal, SendCallback.OnRequestAnnulExploreFieldOK, SendCallback.OnRequestAnnulExploreFieldFaild);
        }

        /// <summary>
        /// money != 0 asks for the paid cultivation (元宝修炼): the player pays money per hour.
        /// </summary>
        public void OnRequestCultivate(int cityID, int fieldPosX, int fieldPosY, int holdTime, int money, short sessionID)
        {
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            if (city != null)
            {
                // money 0 is the free cultivation, handled by the deal alone; every other value
                // takes the paid path with its own checks.
                if (money == 0)
                    err = ArmyManager.Instance.ArmyCultivateDeal(city, pos, holdTime);
                else
                {
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
                    // Paid cultivation checks, in order: hold time 1 to 24 (else 101), an army of
                    // this city on the field (else 102), and enough money (else 103).
                    if (holdTime <= 0 || holdTime > 24)
                        err = NewErr(101, "1072");
                    else if (GetFieldArmy(city, pos) == null)
                        err = NewErr(102, "121");
                    else if (player.Money < money)
                        err = NewErr(103, "101");
                    else
                    {
                        // The trailing true selects the paid cultivation in the deal.
                        err = ArmyManager.Instance.ArmyCultivateDeal(city, pos, holdTime, true);
                        // Money is taken only after the deal succeeds, so a failed deal costs
                        // nothing.
                        if (err.ErrCode == 0)
                        {
                            // The user ID is copied into a local so the queued action does not
                            // reach back into the player object when it runs later.
                            int userID = player.UserID;
                            player.Money -= money;
                            // The change is applied in memory at once and written to the database
                            // later by the main channel's worker.
                            FengShenServer.Game.Action dba = delegate { DbAccess.Instance.ModifyMoney(userID, money, DbAccess.MoneyLogOp.SysType); };
                            DbAccessPool.MainDbAccess.Push(dba);
                        }
                    }
                }
            }
            SendFieldGatherReply(sessionID, cityID, fieldPosX, fieldPosY, city, pos, err, SendCallback.OnRequestCultivateOK, SendCallback.OnRequestCultivateFaild);
        }

        public void OnRequestAnnulCultivate(int cityID, int fieldPosX, int fieldPosY, short sessionID)
        {
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            // The army is only searched when the city exists; otherwise err keeps the 100 from
            // GetSessionCity.
            ArmyInfo army = city != null ? GetFieldArmy(city, pos) : null;
            // Free and paid cultivation each have their own annul deal, chosen by the army's
            // status. An army in any other status fails with 102.
            if (city != null && (army == null || (army.Status != EnumArmyStatus.CultivateField && army.Status != EnumArmyStatus.PayMoneyCultivateField)))
                err = NewErr(102, "121");
            else if (city != null && army.Status == EnumArmyStatus.PayMoneyCultivateField)
                err = ArmyManager.Instance.ArmyAnnulCultivateDealPayUser(city, army, pos);
            else if (city != null)
                err = ArmyManager.Instance.ArmyAnnulCultivateDeal(city, army, pos);
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestAnnulCultivateOK(cityID, ConvertArmyInfo(army)));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestAnnulCultivateFaild(err.ErrCode, err.ErrMsg, cityID, fieldPosX, fieldPosY));
        }

        /// <summary>
        /// The reply to a gather order (search, explore, cultivate): OK with the army now on the
        /// field, otherwise Fail with the error (102 when the army is not there).
        /// </summary>
        private void SendFieldGatherReply(short sessionID, int cityID, int fieldPosX, int fieldPosY, PlayerCityInfo city, MapPosInfo pos, ErrInfo err, System.Func<int, PtArmyInfo, byte[]> ok, System.Func<int, string, int, int, int, byte[]> fail)
        {
            // The army is looked up only after a successful deal; a failed deal skips the lookup.
            ArmyInfo army = err.ErrCode == 0 ? GetFieldArmy(city, pos) : null;
            if (army != null)
                SvSendMsg(sessionID, ok(cityID, ConvertArmyInfo(army)));
            else
            {
                // A deal that reports success but leaves no army of this city on the field is
                // answered as a failure with 102.
                if (err.ErrCode == 0) err = NewErr(102, "121");
                SvSendMsg(sessionID, fail(err.ErrCode, err.ErrMsg, cityID, fieldPosX, fieldPosY));
            }
        }

        /// <summary>
        /// Calls off a gather (search, explore): the army on the field must be in the given status.
        /// </summary>
        private void AnnulFieldGather(int cityID, int fieldPosX, int fieldPosY, short sessionID, EnumArmyStatus status, System.Func<PlayerCityInfo, ArmyInfo, MapPosInfo, ErrInfo> deal, System.Func<int, PtArmyInfo, byte[]> ok, System.Func<int, string, int, int, int, byte[]> fail)
        {
            // Search and explore differ only in the status, the deal and the messages passed in;
            // free and paid cultivation have their own handler because they need two deals.
            ErrInfo err;
            PlayerCityInfo city = GetSessionCity(sessionID, cityID, out err);
            if (city == null && GetSessionEmperor(sessionID) == null) return;
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            ArmyInfo army = city != null ? GetFieldArmy(city, pos) : null;
            // The army staying on the field must be in exactly the given status, or the call fails
            // with 102.
            if (city != null && (army == null || army.Status != status))
                err = NewErr(102, "121");
            else if (city != null)
                err = deal(city, army, pos);
            // On success army is the one that was checked above and handed to the deal.
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, ok(cityID, ConvertArmyInfo(army)));
            else
                SvSendMsg(sessionID, fail(err.ErrCode, err.ErrMsg, cityID, fieldPosX, fieldPosY));
        }

        public void OnRequestAnnulAllGather(short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            // A player with no cities fails with 100. Otherwise each city's gathers are called off
            // and the reply is always OK.
            if (emperor.CityList == null || emperor.CityList.Count == 0)
            {
                ErrInfo err = NewErr(100, "252");
                SvSendMsg(sessionID, SendCallback.OnRequestAnnulAllGatherFaild(err.ErrCode, err.ErrMsg));
                return;
            }
            foreach (PlayerCityInfo city in emperor.CityList.Values)
                emperor.AnnulAllGather(city);
            SvSendMsg(sessionID, SendCallback.OnRequestAnnulAllGatherOK());
        }

        /// <summary>
        /// Calls back every army of the player that stays on a field of his cities.
        /// </summary>
        public void OnRequestAllArmyBack(short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            // The result starts as 102 and becomes success as soon as one callback works. Failed
            // callbacks are not reported. Example: three staying armies, one called back, two
            // refused: OK.
            ErrInfo err = NewErr(102, "121");
            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    // Only armies staying in the fields of the player's cities are listed, and of
                    // those only status Residence is called back.
                    foreach (ArmyInfo army in ArmyManager.Instance.GetArmyListResidenceInFieldByCity(city))
                    {
                        if (army.Status != EnumArmyStatus.Residence) continue;
                        // Each army goes home at the war speed of its own lead list.
                        ErrInfo e = ArmyManager.Instance.ArmyCallbackDeal(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                        if (e.ErrCode == 0) err = e;
                    }
                }
            }
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestAllArmyBackOK());
            else
                SvSendMsg(sessionID, SendCallback.OnRequestAllArmyBackFaild(err.ErrCode, err.ErrMsg));
        }

        /// <summary>
        /// Matches the three-argument search, explore and free cultivate deals, so AllFieldGather
        /// can run any of them.
        /// </summary>
        private delegate ErrInfo FieldGatherDeal(PlayerCityInfo city, MapPosInfo fieldPos, int holdTime);

        /// <summary>
        /// Runs a gather order on every field of the player's cities where an army of his stays
        /// idle; err is the last failure when no field could start.
        /// </summary>
        private ErrInfo AllFieldGather(EmperorInfo emperor, int holdTime, FieldGatherDeal deal)
        {
            // Starts as 102 so that a player with no suitable field at all gets "army not found".
            ErrInfo err = NewErr(102, "121");
            if (emperor.CityList == null) return err;
            bool done = false;
            foreach (PlayerCityInfo city in emperor.CityList.Values)
            {
                // Walks a copy of the field list so the loop is unaffected if a deal changes the
                // city's fields.
                foreach (CityFieldInfo field in new ArrayList(city.FieldList.Values))
                {
                    MapPosInfo pos = field.MapField.MapPos;
                    ArmyInfo army = GetFieldArmy(city, pos);
                    // A field is used only when an army of this city stays there idle and the
                    // field is not already gathering.
                    if (army == null || army.Status != EnumArmyStatus.Residence || field.GatherStatus != EnumGatherStatus.Normal) continue;
                    ErrInfo e = deal(city, pos, holdTime);
                    // One success anywhere makes the result OK. Example: three fields, one starts
                    // and two fail: success. All fail: the error of the last failing field.
                    if (e.ErrCode == 0) done = true;
                    else err = e;
                }
            }
            return done ? new ErrInfo() : err;
        }

        public void OnRequestAllExploreField(int holdTime, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            // Runs the explore deal on every suitable field with the same hold time.
            ErrInfo err = AllFieldGather(emperor, holdTime, ArmyManager.Instance.ArmyExploreFieldDeal);
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestAllExploreFieldOK());
            else
                SvSendMsg(sessionID, SendCallback.OnRequestAllExploreFieldFaild(err.ErrCode, err.ErrMsg));
        }

        public void OnRequestAllLookFor(int holdTime, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            // Same as the batch explore, with the search deal.
            ErrInfo err = AllFieldGather(emperor, holdTime, ArmyManager.Instance.ArmyLookForFieldDeal);
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestAllLookForOK());
            else
                SvSendMsg(sessionID, SendCallback.OnRequestAllLookForFaild(err.ErrCode, err.ErrMsg));
        }

        public void OnRequestAllCultivate(int holdTime, short sessionID)
        {
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            if (emperor == null) return;
            // The batch uses the free cultivation deal only; the paid one is never run here.
            ErrInfo err = AllFieldGather(emperor, holdTime, ArmyManager.Instance.ArmyCultivateDeal);
            if (err.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestAllCultivateOK());
            else
                SvSendMsg(sessionID, SendCallback.OnRequestAllCultivateFaild(err.ErrCode, err.ErrMsg));
        }
        #endregion
    }
}
