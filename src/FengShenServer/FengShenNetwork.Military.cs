/*
 * Serves a logged-in player's military requests: map favourites, healing wounded and recalling
 * fled soldiers, defence tactics and soldier allotment, scout replacement, the league temple
 * switch, building and giving up cities and fields, vassal dealings and frozen cities. Each
 * request handler first resolves the session's player, emperor and often one of his cities through
 * GetMilitaryEmperor or GetMilitaryCity, then runs its checks into a single ErrInfo. On a nonzero
 * ErrCode it sends the matching Fail callback and returns before changing anything. Otherwise it
 * changes the in-memory emperor, city, map field or army objects, queues most saves on
 * DbAccessPool.MainDbAccess with OnSaveMilitaryFinish as the completion, and replies. Timers from
 * SortedParamTimer are killed and their ids set back to -1 whenever a city's state moves on.
 */
using System;
using System.Collections;
using System.Text;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 军事: map favourites, wounded and fled soldiers, the city's defence, new and given-up cities
    /// and fields, vassal cities and frozen cities.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.MilitaryRequest.IReceiveRequest
    {
        /// <summary>
        /// 冰封延期令: the bag goods a frozen city's deadline is put off with.
        /// </summary>
        private const int FrozenTimeExtensionGoodsID = 4960;
        /// <summary>
        /// 赎身令: the bag goods a vassal city buys its freedom with.
        /// </summary>
        private const int EnslaveRansomGoodsID = 4961;
        /// <summary>
        /// 冰封期: the days a frozen city waits before it is given up (as DealCityFrozen sets it).
        /// </summary>
        private const int FrozenCityDays = 3;
        /// <summary>
        /// A levy takes, and an alms gives, this share (percent) of the resource the giving city holds.
        /// </summary>
        private const int EnslaveDealRate = 10;
        /// <summary>
        /// Resource given to a vassal for one point of the laird's reputation.
        /// </summary>
        private const int AlmsgivingNumPerReputation = 100;

        #region 公共
        /// <summary>
        /// The emperor of the session's player, or an error (not logged in, no emperor).
        /// </summary>
        private ErrInfo GetMilitaryEmperor(short sessionID, out PlayerInfo player, out EmperorInfo emperor)
        {
            // Set first so the out parameter has a value on the error path as well; callers read
            // it only after testing ErrCode.
            emperor = null;
            // The session id is the only key. A missing player and a player without an emperor
            // both give error code 1.
            player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return new ErrInfo(1, StringConfig.Instance.GetString("127"));
            // The emperor is handed out only after both null checks passed, so callers on the
            // success path can use it without their own test.
            emperor = player.Emperor;
            // A default ErrInfo means success here: every caller compares ErrCode with 0 and goes
            // on only when it is 0.
            return new ErrInfo();
        }

        /// <summary>
        /// The session's own city cityID, or an error (not logged in, not the player's city).
        /// </summary>
        private ErrInfo GetMilitaryCity(short sessionID, int cityID, out PlayerInfo player, out PlayerCityInfo city)
        {
            // city stays null on every failure. player may already be set when only the city
            // lookup fails; OnUnFrozenCity reads it under a null check.
            city = null;
            EmperorInfo emperor;
            // A failure from the emperor lookup, code 1, is passed through unchanged.
            ErrInfo ei = GetMilitaryEmperor(sessionID, out player, out emperor);
            if (ei.ErrCode != 0)
                return ei;
            // The city is looked up on the session's own emperor, so a city id that belongs to
            // another player gives code 2, the same as an unknown id.
            city = emperor.GetCity(cityID);
            if (city == null)
                return new ErrInfo(2, StringConfig.Instance.GetString("252"));
            return new ErrInfo();
        }

        /// <summary>
        /// The resources a vassal deal can move: gold or one of the city resources.
        /// </summary>
        private static double GetMilitaryResourceNum(PlayerCityInfo city, EnumNamed namedID)
        {
            // Gold is held on the city's base info, not in the resource table, so it is read apart
            // from the other resources.
            if (namedID == EnumNamed.Gold)
                return city.BaseInfo.Gold;
            // Every other resource is one row of the base info's resource table, looked up by its
            // EnumNamed id.
            CityResourceInfo resource = city.BaseInfo.GetResource(namedID);
            // A resource the city has never had counts as 0. Levies and alms then fail with their
            // "nothing" errors, and OnBuildCity reports that resource as short.
            return resource != null ? resource.Num : 0;
        }

        /// <summary>
        /// Adds num to the city's gold or to one resource; a negative num takes it away. No lower
        /// bound is checked here, so callers test the amount first. A resource row the city lacks
        /// is created before the add, so the add always has a target.
        /// </summary>
        private static void AddMilitaryResourceNum(PlayerCityInfo city, EnumNamed namedID, int num)
        {
            if (namedID == EnumNamed.Gold)
            {
                city.BaseInfo.Gold += num;
                return;
            }
            // The row is looked up by its EnumNamed id, as in GetMilitaryResourceNum.
            CityResourceInfo resource = city.BaseInfo.GetResource(namedID);
            if (resource == null)
            {
                // A new row takes its definition from ResourceInfoManager and the work-open rate a
                // fresh emperor starts with. NewBuildCity relies on this to fill the new city's
                // empty resource table.
                resource = new CityResourceInfo();
                resource.ResourceItem = ResourceInfoManager.Instance.GetResourceInfo(namedID);
                resource.WorkOpenRate = ConfigInfo.Instance.ResourceWorkOpenRateForInitEmperor;
                city.BaseInfo.AddResource(resource);
            }
            // The add is made after the row exists, so a new row ends up holding exactly num.
            resource.Num += num;
        }

        /// <summary>
        /// Queues the save of the city's gold (the city row) or of one of its resources.
        /// </summary>
        private void SaveMilitaryResource(PlayerCityInfo city, EnumNamed namedID)
        {
            // Gold is saved with the whole city row. Any other resource is saved as its own
            // resource row, looked up again so the value after the change is written.
            DbAccessItem item;
            if (namedID == EnumNamed.Gold)
                item = DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveCityInfo", city.CityID }, true);
            else
                item = DbAccessItemGen.Instance.GenSaveCityResourceInfoItem(city.Emperor, city, city.BaseInfo.GetResource(namedID), new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveMilitaryResource", city.CityID }, true);
            // The job is only queued. The in-memory change already counts as done, and a failed
            // save is only logged by OnSaveMilitaryFinish.
            DbAccessPool.MainDbAccess.Push(item);
        }

        /// <summary>
        /// Finish of the saves of this group; FinishParams are the job's name and the id it saved.
        /// </summary>
        private void OnSaveMilitaryFinish(DbAccessItem dbAccessItem)
        {
            // Nothing is rolled back when a save fails. The log line names the job and id from
            // FinishParams, for example "SaveCityInfo" and a city id.
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("{0} Fail : ID = {1}, ErrCode = {2}, ErrMsg = {3}.", dbAccessItem.FinishParams[0], dbAccessItem.FinishParams[1], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// Kills the frozen-city timers of the city (the deadline and both warnings).
        /// </summary>
        private static void KillMilitaryFrozenTimer(PlayerCityInfo city)
        {
            // -1 means no timer. Each id is reset right after its kill, so a second call, as
            // OnFrozenTimeExtension and OnUnFrozenCity make, kills nothing twice.
            if (city.StateChangeTimerID != -1)
                SortedParamTimer.GetInstance().KillTimer(city.StateChangeTimerID);
            city.StateChangeTimerID = -1;
            if (city.StateChangeWarn1TimerID != -1)
                SortedParamTimer.GetInstance().KillTimer(city.StateChangeWarn1TimerID);
            city.StateChangeWarn1TimerID = -1;
            if (city.StateChangeWarn2TimerID != -1)
                SortedParamTimer.GetInstance().KillTimer(city.StateChangeWarn2TimerID);
            city.StateChangeWarn2TimerID = -1;
        }
        #endregion

        #region 收藏
        /// <summary>
        /// 收藏地图位置: checks stop at the first error: own city (1 or 2), then tile and text limits in
        /// CheckFavorite (3 or 4), then a favourite already at that position (5). The position is
        /// the favourite's key, so an emperor keeps one favourite per tile.
        /// </summary>
        public void OnCollectMapPos(int cityID, int posX, int posY, string collectName, string describe, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            // pos is built before the checks so the same value serves the duplicate lookup and the
            // new favourite.
            MapPosInfo pos = new MapPosInfo(posX, posY);
            if (ei.ErrCode == 0)
                ei = CheckFavorite(pos, collectName, describe);
            // player.Emperor is read only after GetMilitaryCity succeeded, when player is known to
            // be set.
            if (ei.ErrCode == 0 && player.Emperor.GetFavoriteInfo(pos) != null)
                ei = new ErrInfo(5, "This position is already in the favourites.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnCollectMapPosFail(ei.ErrCode, ei.ErrMsg, cityID, posX, posY, collectName));
                return;
            }

            // The new favourite goes into the emperor's in-memory list before its save is queued.
            FavoriteInfo favorite = new FavoriteInfo();
            favorite.MapPos = pos;
            favorite.CollectName = collectName;
            favorite.Describe = describe;
            player.Emperor.AddFavoriteInfo(favorite);
            // Saved under the user id, not the city. The third argument is false here and true in
            // OnDeleteFavorite, where the same job removes the row.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveFavoriteItem(player.UserID, favorite, false, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveFavorite", player.UserID }, true));
            // The reply is built from the stored favourite, so a null description reaches the
            // client as an empty string.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnCollectMapPosOK(cityID, ConvertFavoriteInfo(favorite)));
        }

        /// <summary>
        /// 修改收藏: keeps the position and replaces name and description. The same limits as
        /// collecting apply, and a position without a favourite gives code 6.
        /// </summary>
        public void OnModifyFavorite(int cityID, int posX, int posY, string collectName, string describe, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            MapPosInfo pos = new MapPosInfo(posX, posY);
            if (ei.ErrCode == 0)
                ei = CheckFavorite(pos, collectName, describe);
            // The favourite is looked up only when the earlier checks passed, so player is never
            // read after a failed GetMilitaryCity.
            FavoriteInfo favorite = ei.ErrCode == 0 ? player.Emperor.GetFavoriteInfo(pos) : null;
            if (ei.ErrCode == 0 && favorite == null)
                ei = new ErrInfo(6, "This position is not in the favourites.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnModifyFavoriteFail(ei.ErrCode, ei.ErrMsg, cityID, posX, posY, collectName));
                return;
            }

            // The stored object is changed in place, so the emperor's favourite list holds the new
            // text without being added to again.
            favorite.CollectName = collectName;
            favorite.Describe = describe;
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveFavoriteItem(player.UserID, favorite, false, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveFavorite", player.UserID }, true));
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnModifyFavoriteOK(cityID, ConvertFavoriteInfo(favorite)));
        }

        /// <summary>
        /// 删除收藏: no CheckFavorite here, so an existing favourite can be removed whatever its tile
        /// or text.
        /// </summary>
        public void OnDeleteFavorite(int cityID, int posX, int posY, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            MapPosInfo pos = new MapPosInfo(posX, posY);
            // As in OnModifyFavorite, the lookup runs only on a successful city check.
            FavoriteInfo favorite = ei.ErrCode == 0 ? player.Emperor.GetFavoriteInfo(pos) : null;
            if (ei.ErrCode == 0 && favorite == null)
                ei = new ErrInfo(6, "This position is not in the favourites.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnDeleteFavoriteFail(ei.ErrCode, ei.ErrMsg, cityID, posX, posY));
                return;
            }

            // Removed from memory first; the save job still gets the removed object so it knows
            // which row to delete.
            player.Emperor.DelFavoriteInfo(pos);
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveFavoriteItem(player.UserID, favorite, true, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveFavorite", player.UserID }, true));
            // The reply carries only the position, which is enough to name the deleted favourite.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnDeleteFavoriteOK(cityID, posX, posY));
        }

        /// <summary>
        /// A favourite names a tile of the map; its name (1..50 characters) and its description
        /// (up to 255) fit the emperorfavorite columns.
        /// </summary>
        private ErrInfo CheckFavorite(MapPosInfo pos, string collectName, string describe)
        {
            // MapManager.ExistField decides whether the tile is on the map. A null description is
            // allowed; a null or empty name is not. For example a 51-character name gives code 4.
            if (!MapManager.Instance.ExistField(pos))
                return new ErrInfo(3, "The position is not on the map.");
            // Lengths are counted in characters of the .NET string, not in stored bytes.
            if (string.IsNullOrEmpty(collectName) || collectName.Length > 50 || (describe != null && describe.Length > 255))
                return new ErrInfo(4, "The name must have 1 to 50 characters and the description at most 255.");
            return new ErrInfo();
        }

        /// <summary>
        /// Copies a stored favourite into the protocol type the client receives.
        /// </summary>
        private static PtFavoriteInfo ConvertFavoriteInfo(FavoriteInfo favorite)
        {
            PtFavoriteInfo pt = new PtFavoriteInfo();
            pt.PosX = favorite.MapPos.X;
            pt.PosY = favorite.MapPos.Y;
            pt.CollectName = favorite.CollectName;
            // A null description becomes an empty string for the client.
            pt.Describe = favorite.Describe ?? "";
            return pt;
        }
        #endregion

        #region 伤兵与逃兵
        /// <summary>
        /// 治疗伤兵: every wounded soldier of the city is healed back into its ranks; the city pays
        /// each soldier type's DoctorPay in gold for each one.
        /// </summary>
        public void OnTreatInjuredSoldier(int cityID, short sessionID)
        {
            // 治疗伤兵 request: GetMilitaryCity picks the city, RecoverSoldier with injured = true
            // does the checks and the change, then the save is queued and the gold paid is
            // reported.
            PlayerInfo player;
            PlayerCityInfo city;
            // treatPay and treatStr receive RecoverSoldier's outputs and stay 0 and "" on failure.
            int treatPay = 0;
            string treatStr = "";
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            if (ei.ErrCode == 0)
                ei = RecoverSoldier(city, true, out treatPay, out treatStr);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnTreatInjuredSoldierFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }
            // The same soldier list and gold are handed to the save, so the stored rows match what
            // RecoverSoldier changed in memory.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveTreatInjuredSoldierItem(city, treatStr, treatPay, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveTreatInjuredSoldier", city.CityID }, true));
            // Only the gold paid goes back in the reply; the soldier counts are not part of it.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnTreatInjuredSoldierOK(cityID, treatPay));
        }

        /// <summary>
        /// 劝回逃兵: every fled soldier of the city comes back; the city pays each soldier type's
        /// SuasivePay in gold for each one.
        /// </summary>
        public void OnSuasiveFleeSoldier(int cityID, short sessionID)
        {
            // 劝回逃兵 request: the same flow as OnTreatInjuredSoldier, with RecoverSoldier's injured
            // = false and SuasivePay instead of DoctorPay.
            PlayerInfo player;
            PlayerCityInfo city;
            int suasivePay = 0;
            string suasiveStr = "";
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            if (ei.ErrCode == 0)
                ei = RecoverSoldier(city, false, out suasivePay, out suasiveStr);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnSuasiveFleeSoldierFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }
            // The list and pay passed match what RecoverSoldier moved and took.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveSuasiveFleeSoldierItem(city, suasiveStr, suasivePay, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveSuasiveFleeSoldier", city.CityID }, true));
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnSuasiveFleeSoldierOK(cityID, suasivePay));
        }

        /// <summary>
        /// Moves the wounded (injured = true) or fled soldiers of the city back into its ranks and
        /// takes the pay from the city's gold. recoverStr lists what came back, "SoldierID=Num;..."
        /// (the procedures read it so).
        /// </summary>
        private ErrInfo RecoverSoldier(PlayerCityInfo city, bool injured, out int pay, out string recoverStr)
        {
            pay = 0;
            recoverStr = "";
            // total is a long so many soldiers times a large pay cannot overflow while it is
            // summed.
            long total = 0;
            // recoverList keeps the types to change, so the second pass does not walk the whole
            // holding again.
            ArrayList recoverList = new ArrayList();
            if (city.HoldedSoldierList != null)
            {
                // Every held soldier type is looked at; types with no wounded or fled soldiers add
                // nothing.
                foreach (CitySoldierInfo soldier in city.HoldedSoldierList.Values)
                {
                    int num = injured ? soldier.InjuredNum : soldier.FleeNum;
                    if (num <= 0)
                        continue;
                    recoverList.Add(soldier);
                    // Example: 30 wounded at DoctorPay 5 and 10 wounded at DoctorPay 8 give a
                    // total of 230 gold.
                    total += (long)num * (injured ? soldier.SoldierItem.DoctorPay : soldier.SoldierItem.SuasivePay);
                }
            }
            // Nothing to recover is an error (code 3), so a success with zero pay never reaches
            // the save.
            if (recoverList.Count == 0)
                return new ErrInfo(3, injured ? "The city has no wounded soldiers." : "The city has no fled soldiers.");
            // All or nothing: if the gold does not cover the whole total, no soldier comes back
            // and no gold is taken.
            if (city.BaseInfo.Gold < total)
                return new ErrInfo(4, StringConfig.Instance.GetString("101"));

            // State changes only in this second pass, after both checks passed; the counts read
            // again are the same as those summed.
            StringBuilder sb = new StringBuilder();
            foreach (CitySoldierInfo soldier in recoverList)
            {
                int num = injured ? soldier.InjuredNum : soldier.FleeNum;
                // The wounded or fled count joins the ready count and its own counter is cleared.
                soldier.Num += num;
                if (injured)
                    soldier.InjuredNum = 0;
                else
                    soldier.FleeNum = 0;
                if (sb.Length > 0)
                    sb.Append(';');
                // Example for two types: "3=30;7=10", with no trailing separator.
                sb.Append(soldier.SoldierItem.SoldierID).Append('=').Append(num);
            }
            // The full long total is taken from gold; pay hands the same amount to the caller as
            // an int.
            city.BaseInfo.Gold -= total;
            pay = (int)total;
            recoverStr = sb.ToString();
            return new ErrInfo();
        }
        #endregion

        #region 城防
        /// <summary>
        /// 设置防御手段顺序，并且分配城防兵力: each tactic names up to five of the city's own generals;
        /// each allotment gives a general of the city Num soldiers of SoldierID from the city's
        /// holding (the soldiers he led before go back to it), at most his Command / the soldier's
        /// population. Everything is checked before anything changes.
        /// </summary>
        public void OnSetDefenceTactics(int cityID, PtCityDefenceTacticsList defenceTacticsList, PtGeneralAllotSoldierList generalAllotSoldierList, short sessionID)
        {
            // 城防 request: GetMilitaryCity, then CheckDefenceTactics and CheckGeneralAllotSoldier,
            // each run only while ei is still 0.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            if (ei.ErrCode == 0)
                ei = CheckDefenceTactics(city, defenceTacticsList);
            if (ei.ErrCode == 0)
                ei = CheckGeneralAllotSoldier(city, generalAllotSoldierList);
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnSetDefenceTacticsFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }

            // CheckDefenceTactics allows each of Field and Rampart at most once, so this loop adds
            // at most two tactics.
            foreach (PtCityDefenceTacticsInfo pt in defenceTacticsList)
            {
                // A new tactic object is built from each client entry, not the client object
                // itself.
                CityDefenceTacticsInfo tactics = new CityDefenceTacticsInfo();
                tactics.DefenceClass = pt.DefenceClass;
                tactics.TacticsType = pt.TacticsType;
                tactics.GoWarOrder = pt.GoWarOrder;
                tactics.GoWarWithSoldier = pt.GoWarWithSoldier;
                // Empty general slots are stored as empty strings, never as null.
                tactics.General1 = pt.General1 ?? "";
                tactics.MagicUse1 = pt.MagicUse1;
                tactics.General2 = pt.General2 ?? "";
                tactics.MagicUse2 = pt.MagicUse2;
                tactics.General3 = pt.General3 ?? "";
                tactics.MagicUse3 = pt.MagicUse3;
                tactics.General4 = pt.General4 ?? "";
                tactics.MagicUse4 = pt.MagicUse4;
                tactics.General5 = pt.General5 ?? "";
                tactics.MagicUse5 = pt.MagicUse5;
                city.AddDefenceTactics(tactics);
                // One save job is queued per tactic.
                DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveDefenceTacticsItem(city, tactics, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveDefenceTactics", city.CityID }, true));
            }

            foreach (PtGeneralAllotSoldierInfo pt in generalAllotSoldierList)
            {
                // Found, because CheckGeneralAllotSoldier already looked up every general of the
                // list in this city.
                GeneralInfo general = city.GetRecruitedGeneral(pt.General);
                CitySoldierInfo lastSoldier = null;
                // First the soldiers the general leads now go back to the city's holding; a
                // holding entry for that soldier type is created if the city has none.
                if (general.LeadSoldier != null && general.LeadSoldierNum > 0)
                {
                    lastSoldier = city.GetHoldedSoldier(general.LeadSoldier.SoldierID);
                    if (lastSoldier == null)
                    {
                        lastSoldier = new CitySoldierInfo();
                        lastSoldier.City = city;
                        lastSoldier.SoldierItem = general.LeadSoldier;
                        city.AddHoldedSoldier(lastSoldier);
                    }
                    // After this add the holding can cover what the general asks for next.
                    lastSoldier.Num += general.LeadSoldierNum;
                }
                CitySoldierInfo newSoldier = null;
                // Then the new soldiers are taken from the holding. Example: holding 100, the
                // general returns 40 of the same type and asks for 120; the check saw 140 ≥ 120,
                // and the holding ends at 20.
                if (pt.Num > 0)
                {
                    // Present, because the check gave code 9 for any requested type the city does
                    // not hold.
                    newSoldier = city.GetHoldedSoldier(pt.SoldierID);
                    newSoldier.Num -= pt.Num;
                    general.LeadSoldier = newSoldier.SoldierItem;
                }
                else
                    general.LeadSoldier = null;
                // Num 0 leaves the general leading nothing, with LeadSoldier null.
                general.LeadSoldierNum = pt.Num;
                // Both holding rows touched, the returned and the taken one, go into one save job;
                // either may be null.
                DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveGeneralAllotSoldierItem(city, general, lastSoldier, newSoldier, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveGeneralAllotSoldier", city.CityID }, true));
                // An "AllotSoldier" operation is recorded for the user once per general entry.
                OperateManager.Instance.AddOperate(player.UserID, "AllotSoldier", "AllotSoldier", "");
            }

            // On success the client's own lists are echoed back.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnSetDefenceTacticsOK(cityID, defenceTacticsList, generalAllotSoldierList));
        }

        private ErrInfo CheckDefenceTactics(PlayerCityInfo city, PtCityDefenceTacticsList defenceTacticsList)
        {
            // classes records the defence classes seen, so a second entry of Field or Rampart
            // gives code 3.
            Hashtable classes = new Hashtable();
            foreach (PtCityDefenceTacticsInfo pt in defenceTacticsList)
            {
                // Only the Field and Rampart classes are known; any other value gives code 3.
                if (pt.DefenceClass != DefenceTacticsClass.Field && pt.DefenceClass != DefenceTacticsClass.Rampart)
                    return new ErrInfo(3, "Unknown defence class.");
                if (classes.Contains(pt.DefenceClass))
                    return new ErrInfo(3, "A defence class is given twice.");
                classes[pt.DefenceClass] = true;
                // The five slots go into arrays so one loop checks all of them. An empty general
                // slot is allowed; a negative magic use is refused even in an empty slot.
                string[] generals = new string[] { pt.General1, pt.General2, pt.General3, pt.General4, pt.General5 };
                int[] magicUses = new int[] { pt.MagicUse1, pt.MagicUse2, pt.MagicUse3, pt.MagicUse4, pt.MagicUse5 };
                for (int i = 0; i < generals.Length; i++)
                {
                    if (magicUses[i] < 0)
                        return new ErrInfo(4, "A magic use cannot be negative.");
                    // A named general must be a recruited general of this city, or code 5.
                    if (!string.IsNullOrEmpty(generals[i]) && city.GetRecruitedGeneral(generals[i]) == null)
                        return new ErrInfo(5, "The general " + generals[i] + " is not in this city.");
                }
            }
            // Passing means the whole list can be stored with no further test.
            return new ErrInfo();
        }

        /// <summary>
        /// Checks every allotment and sums, per soldier type, what is taken from and given back to
        /// the holding, so the apply step in OnSetDefenceTactics cannot ask for more than the city
        /// has.
        /// </summary>
        private ErrInfo CheckGeneralAllotSoldier(PlayerCityInfo city, PtGeneralAllotSoldierList generalAllotSoldierList)
        {
            Hashtable need = new Hashtable();    // SoldierID -> soldiers taken from the holding
            Hashtable back = new Hashtable();    // SoldierID -> soldiers given back to it
            // names holds the generals seen; a general listed twice would add his led soldiers to
            // back twice.
            Hashtable names = new Hashtable();
            foreach (PtGeneralAllotSoldierInfo pt in generalAllotSoldierList)
            {
                // A null name is looked up as an empty string instead of being passed on as null.
                GeneralInfo general = city.GetRecruitedGeneral(pt.General ?? "");
                if (general == null)
                    return new ErrInfo(5, "The general " + pt.General + " is not in this city.");
                if (names.Contains(pt.General))
                    return new ErrInfo(6, "A general is given twice.");
                names[pt.General] = true;
                // Only idle generals and city guards can be reallotted; any other state gives code
                // 7.
                if (general.State != EnumGeneralStatus.Idle && general.State != EnumGeneralStatus.CityGuard)
                    return new ErrInfo(7, "The general " + pt.General + " is busy.");
                if (pt.Num < 0)
                    return new ErrInfo(8, "A soldier number cannot be negative.");
                // The soldiers a general leads now count as returned even when his entry gives him
                // none, because OnSetDefenceTactics gives them back in every case.
                if (general.LeadSoldier != null && general.LeadSoldierNum > 0)
                    back[general.LeadSoldier.SoldierID] = HTBaseFunc.NullToInt(back[general.LeadSoldier.SoldierID]) + general.LeadSoldierNum;
                // An entry of 0 only releases the general's soldiers, so no holding or Command
                // check is needed.
                if (pt.Num == 0)
                    continue;
                CitySoldierInfo soldier = city.GetHoldedSoldier(pt.SoldierID);
                if (soldier == null)
                    return new ErrInfo(9, "The city holds no soldiers of this kind.");
                // Command bounds population, not head count: Num times the type's Population may
                // not exceed the general's Command. Example: Population 2 and Command 500 allow at
                // most 250 soldiers; the long product cannot overflow.
                if ((long)pt.Num * soldier.SoldierItem.Population > general.Command)
                    return new ErrInfo(10, "The general " + pt.General + " cannot lead so many soldiers.");
                need[pt.SoldierID] = HTBaseFunc.NullToInt(need[pt.SoldierID]) + pt.Num;
            }
            // Per soldier type, the holding plus everything given back must cover the total asked.
            // Example: holding 50, back 30, need 90 gives code 11, since 80 < 90.
            foreach (DictionaryEntry de in need)
            {
                // Not null: every key of need passed the holding check in the first loop.
                CitySoldierInfo soldier = city.GetHoldedSoldier((int)de.Key);
                if (soldier.Num + HTBaseFunc.NullToInt(back[de.Key]) < (int)de.Value)
                    return new ErrInfo(11, "The city does not hold so many soldiers.");
            }
            return new ErrInfo();
        }

        /// <summary>
        /// 恢复侦察列表: the scouts lost from the skirmisher barrack (counted in its OperData) are
        /// replaced; each costs SpyQueueResumeExpend gold.
        /// </summary>
        public void OnResumeSpyQueue(int cityID, short sessionID)
        {
            // 恢复侦察列表 request: GetMilitaryCity, then the barrack, the count and the gold are
            // checked in that order.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            CityManageBuildInfo barrack = ei.ErrCode == 0 ? city.GetManageBuild(EnumNamed.SkirmisherBarrack) : null;
            // OperData holds the number of lost scouts as text. Prefixing "0" turns an empty
            // OperData into "0" and keeps the value of digits, so "3" becomes "03".
            int needResumeNum = barrack != null ? HTBaseFunc.StringToInt32("0" + barrack.OperData) : 0;
            // Example: 3 missing scouts at a SpyQueueResumeExpend of 200 cost 600 gold.
            int consumeNum = needResumeNum * ConfigInfo.Instance.SpyQueueResumeExpend;
            // Checks in order: no barrack (3), nothing missing (4), not enough gold (5). Each runs
            // only while no earlier error is set.
            if (ei.ErrCode == 0 && barrack == null)
                ei = new ErrInfo(3, "The city has no skirmisher barrack.");
            else if (ei.ErrCode == 0 && needResumeNum <= 0)
                ei = new ErrInfo(4, "No scout is missing.");
            else if (ei.ErrCode == 0 && city.BaseInfo.Gold < consumeNum)
                ei = new ErrInfo(5, StringConfig.Instance.GetString("101"));
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnResumeSpyQueueFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }

            // Gold is taken only after all checks passed.
            city.BaseInfo.Gold -= consumeNum;
            // Clearing OperData empties the missing count, so an immediate second request fails
            // with code 4.
            barrack.OperData = "";
            // The gold paid is passed to the save with the city.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveResumeSpyQueueItem(city, consumeNum, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveResumeSpyQueue", city.CityID }, true));
            // The reply tells how many scouts were replaced and the gold they cost.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnResumeSpyQueueOK(cityID, needResumeNum, consumeNum));
        }

        /// <summary>
        /// 允许联盟外迁居: the league temple's OperData tells whether armies of other players may
        /// stay in the city ("0" or empty) or not ("1"); an army that arrives reads it
        /// (ArmyResidence). The city needs a league temple.
        /// </summary>
        public void OnAllowLeagueResidenceIn(int cityID, bool allowResidenceIn, short sessionID)
        {
            // Residence switch request: GetMilitaryCity, then the league temple check; the
            // temple's OperData carries the switch.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            // The temple is looked up only on a successful city check.
            CityManageBuildInfo temple = ei.ErrCode == 0 ? city.GetManageBuild(EnumNamed.LeagueTemple) : null;
            // A temple at level 0 or below counts as missing.
            if (ei.ErrCode == 0 && (temple == null || temple.Level <= 0))
                ei = new ErrInfo(3, "The city has no league temple.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnAllowLeagueResidenceInFail(ei.ErrCode, ei.ErrMsg, cityID, allowResidenceIn));
                return;
            }

            temple.OperData = allowResidenceIn ? "0" : "1";
            // Only the temple's OperData is saved, not the whole city row.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveManageBuildOperDataItem(city, temple, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveManageBuildOperData", city.CityID }, true));
            // The setting is echoed back as the client sent it.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnAllowLeagueResidenceInOK(cityID, allowResidenceIn));
        }
        #endregion

        #region 建城与放弃
        /// <summary>
        /// 建立新城: an army of the player that stays on a flat field held by its city builds a new
        /// city there. The old city pays BuildCityNeedResourceNum of each produced resource, the new
        /// one starts with BuildCityGiveResourceNum of each (and as much gold); the army's generals
        /// and their soldiers move into the new city and the army is gone. The emperor's cities in
        /// use may not pass his official position's TakeCityLimit.
        /// </summary>
        public void OnBuildCity(int fieldPosX, int fieldPosY, short sessionID)
        {
            // Build-city request: GetMilitaryEmperor, then the field, owning city and army are
            // looked up before the checks run.
            PlayerInfo player;
            EmperorInfo emperor;
            ErrInfo ei = GetMilitaryEmperor(sessionID, out player, out emperor);
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            MapFieldInfo field = MapManager.Instance.GetField(pos);
            PlayerCityInfo oldCity = null;
            ArmyInfo army = null;
            // needList is the set of produced resources. It drives both the cost check on the old
            // city and the starting stock of the new one.
            ArrayList needList = ResourceInfoManager.Instance.GetNeedProduceResourceList();
            if (ei.ErrCode == 0)
            {
                // The owning city is found by scanning each of the emperor's cities for the
                // position in its FieldList.
                if (emperor.CityList != null)
                    foreach (PlayerCityInfo c in emperor.CityList.Values)
                        if (c.FieldList != null && c.FieldList.Contains(pos))
                            oldCity = c;
                // Only an army of that city that resides exactly on this tile, has Residence
                // status and leads at least one general can found the city.
                if (oldCity != null)
                    foreach (ArmyInfo a in ArmyManager.Instance.GetArmyListResidenceInFieldByCity(oldCity))
                        if (a.TargetPos.X == pos.X && a.TargetPos.Y == pos.Y && a.Status == EnumArmyStatus.Residence && a.GeneralLeadList != null && a.GeneralLeadList.Count > 0)
                            army = a;
                // Checks stop at the first failure: tile on the map (3), free flat tile with no
                // city, elfland, point or mountain (4), held field (5), army (6), no fight (7),
                // city limit (8), resources (9). An emperor without an official position has a
                // limit of 0; with TakeCityLimit 5 and 5 cities in use, code 8 follows.
                if (field == null)
                    ei = new ErrInfo(3, "The position is not on the map.");
                else if (field.HasBuildCity || field.FieldType != EnumMapFieldType.Flat || field.ElflandID > 0 || field.PointID > 0 || field.bMountain)
                    ei = new ErrInfo(4, "No city can be built on this field.");
                else if (oldCity == null)
                    ei = new ErrInfo(5, "The field is not held by one of your cities.");
                else if (army == null)
                    ei = new ErrInfo(6, "No army of yours stays on the field.");
                else if (ArmyManager.Instance.IsExistFight(pos))
                    ei = new ErrInfo(7, "There is a fight on the field.");
                else if ((emperor.OfficialPos != null ? emperor.OfficialPos.TakeCityLimit : 0) <= emperor.GetAvailableCityCount())
                    ei = new ErrInfo(8, string.Format(StringConfig.Instance.GetString("251"), emperor.OfficialPos != null ? emperor.OfficialPos.TakeCityLimit.ToString() : "0"));
                else
                {
                    // Every produced resource must reach BuildCityNeedResourceNum; the first short
                    // one is named in the message and the loop stops.
                    foreach (ResourceInfo resource in needList)
                    {
                        if (GetMilitaryResourceNum(oldCity, resource.NamedID) < ConfigInfo.Instance.BuildCityNeedResourceNum)
                        {
                            ei = new ErrInfo(9, string.Format(StringConfig.Instance.GetString("102"), resource.ResourceName));
                            break;
                        }
                    }
                }
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnBuildCityFail(ei.ErrCode, ei.ErrMsg, fieldPosX, fieldPosY));
                return;
            }

            // From here on nothing fails: all changes are made in memory and the save jobs are
            // gathered in items to be pushed together.
            DateTime now = GetTime();
            ArrayList items = new ArrayList();
            foreach (ResourceInfo resource in needList)
            {
                // The cost is taken only after the check, so none of the old city's produced
                // resources drops below zero.
                AddMilitaryResourceNum(oldCity, resource.NamedID, -ConfigInfo.Instance.BuildCityNeedResourceNum);
                items.Add(DbAccessItemGen.Instance.GenSaveCityResourceInfoItem(emperor, oldCity, oldCity.BaseInfo.GetResource(resource.NamedID), new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveMilitaryResource", oldCity.CityID }, true));
            }

            // NewBuildCity gives the city an id and its starting values; the city is not
            // registered anywhere until AddCity below.
            PlayerCityInfo city = NewBuildCity(emperor, field, needList, now);
            // The CityFieldInfo is fetched before RemoveField so the give-up save still has the
            // field's row.
            CityFieldInfo cityField = oldCity.GetField(pos);
            oldCity.RemoveField(pos);
            emperor.AddCity(city);
            // The map tile is rewritten to show the new city: owner, city id and type, take time,
            // and the emperor's name, gender, reputation and flag.
            field.OwnerID = emperor.UserID;
            field.CityID = city.CityID;
            field.HasBuildCity = true;
            field.CityType = city.CityType;
            field.IsMainCity = false;
            field.TakeTime = now;
            field.IsNPC = emperor.IsNPC;
            field.CityName = city.CityName;
            field.CityOfficialLevel = city.BaseInfo.OfficialLevel;
            field.EmperorName = emperor.EmperorName;
            field.EmperorGender = emperor.Gender;
            field.Reputation = emperor.Reputation;
            field.FlagName = emperor.FlagName;

            // The army's generals and the soldiers they lead become the new city's.
            foreach (ArmyGeneralLeadInfo lead in army.GeneralLeadList.Values)
            {
                // Each general leaves the old city's list by name and joins the new city idle,
                // keeping the soldier type and count he led in the army; a count of 0 leaves him
                // with no soldiers.
                GeneralInfo general = lead.General;
                if (oldCity.GeneralList != null)
                    oldCity.GeneralList.Remove(general.Name);
                general.State = EnumGeneralStatus.Idle;
                general.LeadSoldier = lead.Num > 0 ? lead.ExpectLeadSoldier : null;
                general.LeadSoldierNum = lead.Num;
                city.AddGeneral(general);
            }

            // The jobs cover, in order: the new city row, each of its resource rows, the old
            // city's given-up field, the moved generals and the army's removal.
            items.Add(DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveCityInfo", city.CityID }, true));
            foreach (CityResourceInfo resource in city.BaseInfo.ResourceList.Values)
                items.Add(DbAccessItemGen.Instance.GenSaveCityResourceInfoItem(emperor, city, resource, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveMilitaryResource", city.CityID }, true));
            items.Add(DbAccessItemGen.Instance.GenSaveGiveupFieldItem(oldCity, cityField, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveGiveupField", oldCity.CityID }, true));
            items.Add(DbAccessItemGen.Instance.GenSaveBuildCityGeneralItem(oldCity, city, army.GeneralLeadList, null, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveBuildCityGeneral", city.CityID }, true));
            items.Add(DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.Idle, null, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "RemoveArmyInfo", army.ArmyID }, true));
            // The whole list, with the old city's resource saves gathered earlier, is pushed in
            // one call.
            DbAccessPool.MainDbAccess.Push(items);

            // A task timer still running for the army is killed before the army is dismissed, so
            // nothing is left pending for it.
            if (army.TaskTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
                army.TaskTimerID = -1;
            }
            // The army leaves ArmyManager; its generals now belong to the new city.
            ArmyManager.Instance.DismissCityArmy(army);
            // The new city gets its own interior timer, the one DealGiveupCity removes again
            // through DelCityInteriorTimer.
            emperor.AddInteriorTimer(city);
            OperateManager.Instance.AddOperate(emperor.UserID, "BuildCity", "BuildCity", "");

            // The reply carries the old city and army ids together with the new city and its tile;
            // the refreshed emperor and city lists follow.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnBuildCityOK(oldCity.CityID, army.ArmyID, ConvertCityInfo(city), ConvertMapFieldInfo(field, emperor)));
            RefreshEmperorAndCityListToClient(player);
        }

        /// <summary>
        /// A new ordinary city on the field, with the init emperor's morale, complaint, tax and
        /// population, and BuildCityGiveResourceNum of gold and of each produced resource.
        /// </summary>
        private PlayerCityInfo NewBuildCity(EmperorInfo emperor, MapFieldInfo field, ArrayList resourceList, DateTime now)
        {
            // Builds a city object that is not yet registered; the caller adds it to the emperor
            // and the map.
            PlayerCityInfo city = new PlayerCityInfo();
            city.Emperor = emperor;
            // The id is one past what PlayerCityInfo.GetMaxCityID returns.
            city.CityID = PlayerCityInfo.GetMaxCityID() + 1;
            // The name is the emperor's name followed by the id; for example id 1201 adds "1201"
            // to the name.
            city.CityName = emperor.EmperorName + city.CityID.ToString();
            city.Position = field.MapPos;
            city.Geography = field.Geography;
            city.CityType = EnumCityType.MyCity;
            city.IsMainCity = false;
            city.TakeTime = now;
            city.BuildTime = now;
            city.LastUpdateTime = now;
            city.LastSaveCityGuardExpTime = now;
            city.State = EnumCityState.Normal;
            // Base info, both build timers and every table are created here, so later code can add
            // to them without null checks.
            city.BaseInfo = new CityBaseInfo();
            city.BaseInfo.OfficialBuildSpend = new TimeSpendInfo();
            city.BaseInfo.RampartBuildSpend = new TimeSpendInfo();
            city.BaseInfo.RampartLevel = ConfigInfo.Instance.RampartLevelForInitEmperor;
            city.BaseInfo.Morale = ConfigInfo.Instance.MoraleForInitEmperor;
            city.BaseInfo.Complain = ConfigInfo.Instance.ComplainForInitEmperor;
            city.BaseInfo.TaxRate = ConfigInfo.Instance.TaxRateForInitEmperor;
            city.BaseInfo.Population = ConfigInfo.Instance.PopulationForInitEmperor;
            // Gold starts at the same BuildCityGiveResourceNum as each produced resource.
            city.BaseInfo.Gold = ConfigInfo.Instance.BuildCityGiveResourceNum;
            city.BaseInfo.ResourceList = new Hashtable();
            foreach (ResourceInfo resource in resourceList)
                AddMilitaryResourceNum(city, resource.NamedID, ConfigInfo.Instance.BuildCityGiveResourceNum);
            city.ResourceBuildList = new Hashtable();
            city.ManageBuildList = new Hashtable();
            city.FieldList = new Hashtable();
            return city;
        }

        /// <summary>
        /// 放弃城池: not the main city, and not while a fight goes on there or armies are out from
        /// it or stay in it.
        /// </summary>
        public void OnGiveupCity(int cityID, short sessionID)
        {
            // Give-up-city request: GetMilitaryCity, then the conditions; the work itself is in
            // DealGiveupCity.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            if (ei.ErrCode == 0)
            {
                // Order of checks: main city (3), a fight on the city's tile (4), armies belonging
                // to the tile or residing in the city (5).
                if (city.IsMainCity)
                    ei = new ErrInfo(3, "The main city cannot be given up.");
                else if (ArmyManager.Instance.IsExistFight(city.Position))
                    ei = new ErrInfo(4, StringConfig.Instance.GetString("254"));
                else if (ArmyManager.Instance.GetArmyListBelongToField(city.Position).Count > 0 || ArmyManager.Instance.GetCityResidenceArmyList(city).Count > 0)
                    ei = new ErrInfo(5, "Armies of the city are out or stay in it.");
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnGiveupCityFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }
            // dealMode 0 marks a player's own request; the session id is passed so the reply goes
            // back to it.
            DealGiveupCity(sessionID, player.Emperor, city, GetTime(), 0);
        }

        /// <summary>
        /// 放弃城池: the city leaves its emperor with its generals, its tile and its held fields become
        /// free, its vassal links end (the other side is told) and the save is queued. sessionID is
        /// the session that asked for it, or null when a timer gives the city up (dealMode 1); the
        /// emperor is told either way when he is online.
        /// </summary>
        public void DealGiveupCity(object sessionID, EmperorInfo emperor, PlayerCityInfo city, DateTime currTime, int dealMode)
        {
            // Interior and frozen timers are stopped first so none of them fires for a city that
            // no longer belongs to the emperor.
            emperor.DelCityInteriorTimer(city);
            KillMilitaryFrozenTimer(city);

            MapFieldInfo field = MapManager.Instance.GetField(city.Position);
            // The loop walks a copy of the field list. Each held tile loses owner and city, its
            // take time becomes currTime, and RemoveFieldAll then empties the list in one call.
            if (city.FieldList != null) foreach (CityFieldInfo cityField in new ArrayList(city.FieldList.Values))
            {
                cityField.MapField.OwnerID = 0;
                cityField.MapField.CityID = 0;
                cityField.MapField.TakeTime = currTime;
            }
            city.RemoveFieldAll();

            // A vassal city leaves its laird.
            if (city.LairdUserID > 0)
            {
                // The laird side is looked up through EmperorManager, not through sessions, so an
                // offline laird's city is updated too; only the message needs him online.
                EmperorInfo laird = EmperorManager.Instance.GetEmperor(city.LairdUserID);
                PlayerCityInfo lairdCity = laird != null ? laird.GetCity(city.LairdCityID) : null;
                if (lairdCity != null)
                    lairdCity.RemoveEnslaveCity(city.CityID);
                PlayerInfo lairdPlayer = PlayerManager.Instance.GetPlayer(city.LairdUserID);
                if (lairdPlayer != null)
                    SvSendMsg(lairdPlayer.SessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveCityMiss(city.LairdCityID, emperor.UserID, city.CityID));
                // The tile's laird marks and auto-free timer are cleared in ClearFieldLaird.
                if (field != null)
                    ClearFieldLaird(field);
            }
            // The vassals of a laird city are free.
            if (city.EnslaveCityList != null) foreach (CityEnslaveInfo enslave in new ArrayList(city.EnslaveCityList.Values))
            {
                // Each vassal is freed on its city (free type 1 at currTime) and on its tile,
                // where ClearFieldLaird also kills the auto-free timer.
                EmperorInfo vassal = EmperorManager.Instance.GetEmperor(enslave.UserID);
                PlayerCityInfo vassalCity = vassal != null ? vassal.GetCity(enslave.CityID) : null;
                if (vassalCity != null)
                {
                    ClearCityLaird(vassalCity, currTime);
                    MapFieldInfo vassalField = MapManager.Instance.GetField(vassalCity.Position);
                    if (vassalField != null)
                        ClearFieldLaird(vassalField);
                }
                // The vassal's emperor is told even when his city object was not found.
                PlayerInfo vassalPlayer = PlayerManager.Instance.GetPlayer(enslave.UserID);
                if (vassalPlayer != null)
                    SvSendMsg(vassalPlayer.SessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnLairdCityMiss(enslave.CityID, emperor.UserID, city.CityID));
            }
            // All vassal links of the city are dropped after the loop, not one by one inside it.
            city.RemoveEnslaveCityAll();

            // The list is copied first because RemoveGeneral is called on the same city for each
            // entry.
            if (city.GeneralList != null) foreach (GeneralInfo general in new ArrayList(city.GeneralList.Values))
                city.RemoveGeneral(general);
            // The city is dropped from the emperor only after its fields, links and generals were
            // let go.
            emperor.DelCity(city.CityID);
            // The city's own tile becomes an empty field; if the city was a vassal, its laird
            // marks were cleared above.
            if (field != null)
            {
                field.OwnerID = 0;
                field.CityID = 0;
                field.HasBuildCity = false;
                field.IsMainCity = false;
                field.CityType = 0;
                field.CityName = "";
                field.EmperorName = "";
                field.TakeTime = currTime;
            }

            // One give-up save covers the city; it is queued after the in-memory changes.
            DbAccessItem item = DbAccessItemGen.Instance.GenSaveGiveupCityItem(city, null, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveGiveupCity", city.CityID }, true);
            DbAccessPool.MainDbAccess.Push(item);

            PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
            // sessionID must be a boxed short when not null, because (short) unboxes it. A timer
            // call (null) uses the emperor's current session, or -1 when he is offline, in which
            // case no OK is sent.
            short session = sessionID != null ? (short)sessionID : (player != null ? player.SessionID : (short)-1);
            if (session >= 0 && field != null)
                SvSendMsg(session, FengShenProtocolServer.MilitaryCallback.SendCallback.OnGiveupCityOK(city.CityID, ConvertMapFieldInfo(field, emperor), dealMode));
            // The emperor and city list is refreshed whenever he is online, however the give-up
            // started.
            if (player != null)
                RefreshEmperorAndCityListToClient(player);
        }

        /// <summary>
        /// The vassal city is free of its laird (EnslaveFreeType 1: freed by the laird's side or
        /// bought free, no safe hours).
        /// </summary>
        private static void ClearCityLaird(PlayerCityInfo city, DateTime freeTime)
        {
            // Laird user, name, city, position and feud are reset, and the enslave time goes to a
            // fixed placeholder date. Free type and time record how and when the city was freed.
            city.LairdUserID = 0;
            city.LairdEmperorName = "";
            city.LairdCityID = 0;
            city.LairdCityPos = new MapPosInfo();
            city.FeudName = "";
            city.EnslaveTime = Convert.ToDateTime("1900-01-01");
            city.EnslaveFreeType = 1;
            city.EnslaveFreeTime = freeTime;
        }

        /// <summary>
        /// Clears the laird marks on a map tile and kills its auto-free timer. The id goes back to
        /// -1 so the timer is never killed twice.
        /// </summary>
        private static void ClearFieldLaird(MapFieldInfo field)
        {
            if (field.EnslaveAutoFreeTimerID != -1)
                SortedParamTimer.GetInstance().KillTimer(field.EnslaveAutoFreeTimerID);
            field.EnslaveAutoFreeTimerID = -1;
            field.LairdUserID = 0;
            field.LairdCityID = 0;
            field.FeudName = "";
            field.EnslaveTime = Convert.ToDateTime("1900-01-01");
        }

        /// <summary>
        /// 放弃城池领地: the field leaves the city; not while a fight goes on there or an army stays on it.
        /// </summary>
        public void OnGiveupField(int cityID, int fieldPosX, int fieldPosY, short sessionID)
        {
            // Give-up-field request: GetMilitaryCity, then the field must be held and quiet.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            // The held field is found by its position key in the city's FieldList, and only on a
            // successful city check.
            CityFieldInfo cityField = (ei.ErrCode == 0 && city.FieldList != null) ? (CityFieldInfo)city.FieldList[pos] : null;
            if (ei.ErrCode == 0)
            {
                // Order of checks: not held by this city (3), a fight on the tile (4), an army
                // staying on or heading to the tile (5).
                if (cityField == null)
                    ei = new ErrInfo(3, "The field is not held by this city.");
                else if (ArmyManager.Instance.IsExistFight(pos))
                    ei = new ErrInfo(4, "There is a fight on the field.");
                else if (ArmyManager.Instance.GetArmyListGotoField(pos).Count > 0)
                    ei = new ErrInfo(5, "An army stays on the field or is on its way there.");
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnGiveupFieldFail(ei.ErrCode, ei.ErrMsg, cityID, fieldPosX, fieldPosY));
                return;
            }

            // The CityFieldInfo object is kept after RemoveField because the save job still needs
            // it.
            city.RemoveField(pos);
            MapFieldInfo field = cityField.MapField;
            field.OwnerID = 0;
            field.CityID = 0;
            // Owner and city are cleared and the take time set to now; nothing else on the tile
            // changes.
            field.TakeTime = GetTime();
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveGiveupFieldItem(city, cityField, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveGiveupField", city.CityID }, true));
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnGiveupFieldOK(cityID, ConvertMapFieldInfo(field, player.Emperor), 0));
        }
        #endregion

        #region 附属城
        /// <summary>
        /// The laird's city cityID of the session's player and its vassal enslaveCityID, with the
        /// vassal's own city, and the resource named (gold or a produced resource).
        /// </summary>
        private ErrInfo GetEnslaveDeal(short sessionID, int cityID, int enslaveCityID, byte resourceID, out PlayerInfo player, out PlayerCityInfo city, out CityEnslaveInfo enslave, out PlayerCityInfo enslaveCity)
        {
            // Both outputs start as null so every failure leaves them unset.
            enslave = null;
            enslaveCity = null;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            if (ei.ErrCode != 0)
                return ei;
            // The link is read on the laird's city, and the vassal city comes from the vassal's
            // emperor, so a link whose city is gone fails with code 3.
            enslave = city.GetEnslaveCity(enslaveCityID);
            EmperorInfo vassal = enslave != null ? EmperorManager.Instance.GetEmperor(enslave.UserID) : null;
            enslaveCity = vassal != null ? vassal.GetCity(enslaveCityID) : null;
            if (enslaveCity == null)
                return new ErrInfo(3, "The city is not a vassal of this city.");
            // resourceID is a byte cast to EnumNamed; only gold or a produced resource from
            // GetNeedProduceResourceList passes.
            EnumNamed namedID = (EnumNamed)resourceID;
            if (namedID != EnumNamed.Gold && !ResourceInfoManager.Instance.GetNeedProduceResourceList().Contains(ResourceInfoManager.Instance.GetResourceInfo(namedID)))
                return new ErrInfo(4, "Unknown resource.");
            // A laird deals with each vassal (levy, alms, quest) once a server day.
            if (enslave.LastLevyTime.Date >= GetTime().Date)
                return new ErrInfo(5, "This vassal has been dealt with today.");
            // Passing here lets a levy or an alms change both cities at once with no further test.
            return new ErrInfo();
        }

        /// <summary>
        /// 征收: the laird takes EnslaveDealRate percent of one resource of the vassal city.
        /// </summary>
        public void OnEnslaveLevyUpon(int cityID, int enslaveCityID, byte resourceID, short sessionID)
        {
            // Levy request: GetEnslaveDeal does the shared checks, then the amount is worked out.
            PlayerInfo player;
            PlayerCityInfo city, enslaveCity;
            CityEnslaveInfo enslave;
            ErrInfo ei = GetEnslaveDeal(sessionID, cityID, enslaveCityID, resourceID, out player, out city, out enslave, out enslaveCity);
            EnumNamed namedID = (EnumNamed)resourceID;
            // The levy is 10 percent of the vassal's holding, cut to int: 1234 wood gives 123. Any
            // holding below 10 gives 0 and code 6.
            int levyNum = ei.ErrCode == 0 ? (int)(GetMilitaryResourceNum(enslaveCity, namedID) * EnslaveDealRate / 100) : 0;
            if (ei.ErrCode == 0 && levyNum <= 0)
                ei = new ErrInfo(6, "The vassal has nothing of this resource.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveLevyUponFail(ei.ErrCode, ei.ErrMsg, cityID, enslaveCityID, resourceID));
                return;
            }

            DateTime now = GetTime();
            // The vassal loses what the laird gains. Since the levy is a share of what the vassal
            // holds, it cannot go negative.
            AddMilitaryResourceNum(enslaveCity, namedID, -levyNum);
            AddMilitaryResourceNum(city, namedID, levyNum);
            // Stamping LastLevyTime blocks further levies, alms and quests on this vassal until
            // the server date changes; a levy at 23:00 allows the next one after midnight.
            enslave.LastLevyTime = now;
            // The levy record goes first, then both cities' resource rows; the id in FinishParams
            // is the vassal city.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEnslaveLevyUponItem(city, enslave, now, namedID, levyNum, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveEnslaveLevyUpon", enslaveCityID }, true));
            SaveMilitaryResource(enslaveCity, namedID);
            SaveMilitaryResource(city, namedID);
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveLevyUponOK(cityID, enslaveCityID, resourceID, levyNum));
        }

        /// <summary>
        /// 施舍: the laird gives the vassal city EnslaveDealRate percent of one of his resources and
        /// gains a point of reputation for every AlmsgivingNumPerReputation given.
        /// </summary>
        public void OnEnslaveAlmsgiving(int cityID, int enslaveCityID, byte resourceID, short sessionID)
        {
            // Alms request: the same checks as a levy, but the share comes from the laird's own
            // city.
            PlayerInfo player;
            PlayerCityInfo city, enslaveCity;
            CityEnslaveInfo enslave;
            ErrInfo ei = GetEnslaveDeal(sessionID, cityID, enslaveCityID, resourceID, out player, out city, out enslave, out enslaveCity);
            EnumNamed namedID = (EnumNamed)resourceID;
            // 10 percent of what the laird's city holds, cut to int; a holding below 10 gives code
            // 6.
            int almsgivingNum = ei.ErrCode == 0 ? (int)(GetMilitaryResourceNum(city, namedID) * EnslaveDealRate / 100) : 0;
            if (ei.ErrCode == 0 && almsgivingNum <= 0)
                ei = new ErrInfo(6, "The city has nothing of this resource to give.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveAlmsgivingFail(ei.ErrCode, ei.ErrMsg, cityID, enslaveCityID, resourceID));
                return;
            }

            DateTime now = GetTime();
            // Integer division: 1234 given at 100 per point earns 12 reputation, and anything
            // below 100 earns none.
            int addReputation = almsgivingNum / AlmsgivingNumPerReputation;
            AddMilitaryResourceNum(city, namedID, -almsgivingNum);
            AddMilitaryResourceNum(enslaveCity, namedID, almsgivingNum);
            // Alms use the same daily stamp as levies, so one of them per vassal per day.
            enslave.LastLevyTime = now;
            // Reputation goes to the laird's emperor, and the same count goes into the alms save
            // record.
            player.Emperor.Reputation += addReputation;
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEnslaveAlmsgivingItem(city, enslave, now, namedID, almsgivingNum, addReputation, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveEnslaveAlmsgiving", enslaveCityID }, true));
            SaveMilitaryResource(city, namedID);
            SaveMilitaryResource(enslaveCity, namedID);
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveAlmsgivingOK(cityID, enslaveCityID, resourceID, almsgivingNum, addReputation));
        }

        /// <summary>
        /// 赎身: the vassal city buys itself free with one EnslaveRansomGoodsID from the bag; the
        /// laird gets EnslaveRansomPresentGiftCertificateNum gift certificates and is told.
        /// </summary>
        public void OnEnslaveRansom(int cityID, short sessionID)
        {
            // Ransom request: GetMilitaryCity, then the vassal check, then the bag goods are
            // taken.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            // A city with no laird id is no vassal: code 3.
            if (ei.ErrCode == 0 && city.LairdUserID <= 0)
                ei = new ErrInfo(3, "The city is no vassal.");
            if (ei.ErrCode == 0)
            {
                // One ransom goods item is taken from the player's bag here, the last step before
                // the change. Its error codes are raised by 10 to keep them apart from this
                // method's own codes 1 to 3.
                ei = player.AsyncConsumeBagGoods(EnslaveRansomGoodsID, 1, 0, "City=" + cityID.ToString() + ",Oper=EnslaveRansom", true);
                if (ei.ErrCode != 0)
                    ei.ErrCode += 10;
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveRansomFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }

            DateTime now = GetTime();
            // The laird ids are copied before ClearCityLaird resets them, because the save and the
            // laird's message still need them.
            int lairdUserID = city.LairdUserID;
            int lairdCityID = city.LairdCityID;
            EmperorInfo laird = EmperorManager.Instance.GetEmperor(lairdUserID);
            PlayerCityInfo lairdCity = laird != null ? laird.GetCity(lairdCityID) : null;
            // The link is removed from the laird's city only when that emperor and city are found.
            if (lairdCity != null)
                lairdCity.RemoveEnslaveCity(cityID);
            ClearCityLaird(city, now);
            MapFieldInfo field = MapManager.Instance.GetField(city.Position);
            if (field != null)
                ClearFieldLaird(field);
            // The gift certificates go into the ransom save either way; the in-memory add below
            // happens only for an online laird.
            int present = ConfigInfo.Instance.EnslaveRansomPresentGiftCertificateNum;
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEnslaveRansomItem(lairdUserID, lairdCityID, player.UserID, cityID, now, present, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveEnslaveRansom", cityID }, true));

            // The reply names the goods and the count used.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveRansomOK(cityID, EnslaveRansomGoodsID, 1));
            PlayerInfo lairdPlayer = PlayerManager.Instance.GetPlayer(lairdUserID);
            if (lairdPlayer != null)
            {
                lairdPlayer.GiftCertificate += present;
                SvSendMsg(lairdPlayer.SessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveCityMiss(lairdCityID, player.UserID, cityID));
            }
        }

        /// <summary>
        /// 放弃义务: the laird lets the vassal city go; he is credited the reputation it delivered
        /// while held (as when the auto-free timer frees it) and the vassal is told.
        /// </summary>
        public void OnEnslaveRelease(int lairdCityID, int enslaveCityID, short sessionID)
        {
            // Release request: GetMilitaryCity, then the link is looked up on the laird's city.
            PlayerInfo player;
            PlayerCityInfo lairdCity;
            ErrInfo ei = GetMilitaryCity(sessionID, lairdCityID, out player, out lairdCity);
            // The link is looked up only on a successful city check.
            CityEnslaveInfo enslave = ei.ErrCode == 0 ? lairdCity.GetEnslaveCity(enslaveCityID) : null;
            if (ei.ErrCode == 0 && enslave == null)
                ei = new ErrInfo(3, "The city is not a vassal of this city.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveReleaseFail(ei.ErrCode, ei.ErrMsg, lairdCityID, enslaveCityID));
                return;
            }
            MapFieldInfo field;
            // DealEnslaveRelease does the whole release; the reply sends the reputation as text,
            // together with the vassal's tile.
            int addReputation = DealEnslaveRelease(lairdCity, enslave, GetTime(), out field);
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveReleaseOK(lairdCityID, enslaveCityID, addReputation.ToString(), ConvertMapFieldInfo(field, player.Emperor)));
        }

        /// <summary>
        /// 释放全部附属城: the laird lets every vassal city of his cities go, as OnEnslaveRelease does
        /// for one.
        /// </summary>
        public void OnRequestFreeSlave(short sessionID)
        {
            // Release-all request: GetMilitaryEmperor, then every laird city of the emperor is
            // gathered.
            PlayerInfo player;
            EmperorInfo emperor;
            ErrInfo ei = GetMilitaryEmperor(sessionID, out player, out emperor);
            // Laird cities are gathered first so code 3 can be given before anything changes.
            ArrayList lairdCities = new ArrayList();
            if (ei.ErrCode == 0 && emperor.CityList != null)
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                    if (city.EnslaveCityList != null && city.EnslaveCityList.Count > 0)
                        lairdCities.Add(city);
            if (ei.ErrCode == 0 && lairdCities.Count == 0)
                ei = new ErrInfo(3, "You hold no vassal city.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnFreeSlaveFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            // One time is used for every release in this request.
            DateTime now = GetTime();
            foreach (PlayerCityInfo city in lairdCities)
            {
                // Each vassal list is copied because DealEnslaveRelease removes from it.
                foreach (CityEnslaveInfo enslave in new ArrayList(city.EnslaveCityList.Values))
                {
                    MapFieldInfo field;
                    DealEnslaveRelease(city, enslave, now, out field);
                }
            }
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnFreeSlaveSucc());
            // One refresh after all releases instead of one per vassal.
            RefreshEmperorAndCityListToClient(player);
        }

        /// <summary>
        /// Frees the vassal of lairdCity (EnslaveFreeType 1), credits the laird the reputation it
        /// delivered, queues the save and tells the vassal. Returns the reputation; field is the
        /// vassal's tile.
        /// </summary>
        private int DealEnslaveRelease(PlayerCityInfo lairdCity, CityEnslaveInfo enslave, DateTime now, out MapFieldInfo field)
        {
            // The laird's emperor is taken from the laird city, not from a session.
            EmperorInfo laird = lairdCity.Emperor;
            // The reputation depends on how long the city was held (from EnslaveTime to now) and
            // on the link's OfficialLevel, as CalcAddReputation works it out.
            int addReputation = CityEnslaveInfo.CalcAddReputation(now, enslave.EnslaveTime, enslave.OfficialLevel);
            lairdCity.RemoveEnslaveCity(enslave.CityID);
            // The link is gone before the reputation is added, so the same link cannot be credited
            // twice.
            laird.Reputation += addReputation;

            EmperorInfo vassal = EmperorManager.Instance.GetEmperor(enslave.UserID);
            PlayerCityInfo vassalCity = vassal != null ? vassal.GetCity(enslave.CityID) : null;
            if (vassalCity != null)
                ClearCityLaird(vassalCity, now);
            // If the vassal city is not found, the tile is located through the position stored on
            // the link.
            field = MapManager.Instance.GetField(vassalCity != null ? vassalCity.Position : enslave.Position);
            if (field != null)
                ClearFieldLaird(field);

            // A release is saved with the same job the auto-free uses, carrying the reputation.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEnslaveAutoFreeItem(laird.UserID, lairdCity.CityID, enslave.UserID, enslave.CityID, now, addReputation,
                new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveEnslaveRelease", enslave.CityID }, true));
            PlayerInfo vassalPlayer = PlayerManager.Instance.GetPlayer(enslave.UserID);
            if (vassalPlayer != null)
                SvSendMsg(vassalPlayer.SessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveReleaseMe(lairdCity.CityID, enslave.CityID));
            return addReputation;
        }

        /// <summary>
        /// 君主请求保存领地动态消息: the laird has the vassal's main city (userID's slaveCityID) do the
        /// quest type (PlayerCityInfo.LairdQuestOperate: once a day, types 1..5, the vassal needs
        /// his own general); the result index goes to the laird, and to the vassal too when bShow.
        /// </summary>
        public void OnRequestLairdQuest(int userID, int lairdCityID, int slaveCityID, int type, bool bShow, short sessionID)
        {
            // Laird-quest request: GetMilitaryCity for the laird's city, then the vassal city and
            // the link; LairdQuestOperate does the quest.
            PlayerInfo player;
            PlayerCityInfo lairdCity;
            ErrInfo ei = GetMilitaryCity(sessionID, lairdCityID, out player, out lairdCity);
            // The vassal is found through the userID the client sent; the link must also be on the
            // laird's city, or code 3.
            EmperorInfo vassal = EmperorManager.Instance.GetEmperor(userID);
            PlayerCityInfo slaveCity = vassal != null ? vassal.GetCity(slaveCityID) : null;
            CityEnslaveInfo enslave = ei.ErrCode == 0 ? lairdCity.GetEnslaveCity(slaveCityID) : null;
            if (ei.ErrCode == 0 && (slaveCity == null || enslave == null))
                ei = new ErrInfo(3, "The city is not a vassal of this city.");
            int index = 0;
            if (ei.ErrCode == 0)
            {
                // 0 means success and fills index. Return 1 maps to 11 (done today), 11 to 21 (no
                // general of his own), and any other n to 10 + n.
                int ret = slaveCity.LairdQuestOperate(player.UserID, lairdCity, type, ref index);
                if (ret == 1)
                    ei = new ErrInfo(11, "This vassal has been dealt with today.");
                else if (ret == 11)
                    ei = new ErrInfo(21, "The vassal has no general of his own.");
                else if (ret != 0)
                    ei = new ErrInfo(10 + ret, "This quest cannot be done with this city.");
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnRequestLairdQuestFail(ei.ErrCode, ei.ErrMsg));
                return;
            }

            // The link is saved through the levy job with EnumNamed.None and amount 0, passing its
            // current LastLevyTime; then the vassal city row is saved.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEnslaveLevyUponItem(lairdCity, enslave, enslave.LastLevyTime, EnumNamed.None, 0, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveLairdQuest", slaveCityID }, true));
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityInfoItem(slaveCity, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveCityInfo", slaveCityID }, true));
            // One message is built and sent to the laird, and also to the vassal when bShow is set
            // and he is online.
            byte[] msg = FengShenProtocolServer.MilitaryCallback.SendCallback.OnShowLairdQuest(slaveCityID, type, index);
            SvSendMsg(sessionID, msg);
            PlayerInfo vassalPlayer = PlayerManager.Instance.GetPlayer(userID);
            if (bShow && vassalPlayer != null)
                SvSendMsg(vassalPlayer.SessionID, msg);
        }

        /// <summary>
        /// 君主请求显示领地动态消息: the laird shows a quest result (slaveID = the vassal city) to the
        /// vassal's emperor when bShow; the laird gets it back either way.
        /// </summary>
        public void OnRequestShowLairdQuest(bool bShow, int slaveID, int type, int index, short sessionID)
        {
            // Show-quest request: GetMilitaryEmperor, then the vassal link is searched for.
            PlayerInfo player;
            EmperorInfo emperor;
            ErrInfo ei = GetMilitaryEmperor(sessionID, out player, out emperor);
            CityEnslaveInfo enslave = null;
            // The link may sit on any of the emperor's cities. Nothing is changed; the given type
            // and index are only passed on.
            if (ei.ErrCode == 0 && emperor.CityList != null)
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                    if (city.GetEnslaveCity(slaveID) != null)
                        enslave = city.GetEnslaveCity(slaveID);
            if (ei.ErrCode == 0 && enslave == null)
                ei = new ErrInfo(3, "The city is not a vassal of yours.");
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnRequestLairdQuestFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            byte[] msg = FengShenProtocolServer.MilitaryCallback.SendCallback.OnShowLairdQuest(slaveID, type, index);
            SvSendMsg(sessionID, msg);
            PlayerInfo vassalPlayer = PlayerManager.Instance.GetPlayer(enslave.UserID);
            if (bShow && vassalPlayer != null)
                SvSendMsg(vassalPlayer.SessionID, msg);
        }
        #endregion

        #region 冰封城池
        /// <summary>
        /// 冷却时间延期申请: a frozen city's deadline moves FrozenCityDays later for one
        /// FrozenTimeExtensionGoodsID from the bag.
        /// </summary>
        public void OnFrozenTimeExtension(int cityID, short sessionID)
        {
            // Deadline-extension request: GetMilitaryCity, the frozen check, then the bag goods
            // are taken.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            // Any state other than Normal counts as frozen here.
            if (ei.ErrCode == 0 && city.State == EnumCityState.Normal)
                ei = new ErrInfo(3, "The city is not frozen.");
            if (ei.ErrCode == 0)
            {
                // Bag error codes are raised by 10, as in OnEnslaveRansom.
                ei = player.AsyncConsumeBagGoods(FrozenTimeExtensionGoodsID, 1, 0, "City=" + cityID.ToString() + ",Oper=FrozenTimeExtension", true);
                if (ei.ErrCode != 0)
                    ei.ErrCode += 10;
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnFrozenTimeExtensionFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }

            // The deadline moves from its current value, not from now: a deadline 2 days away ends
            // up 5 days away.
            city.StateChangeTime = city.StateChangeTime.AddDays(FrozenCityDays);
            // The old deadline and warning timers are killed before AddFrozenCityTimer is called
            // for the new StateChangeTime.
            KillMilitaryFrozenTimer(city);
            player.Emperor.AddFrozenCityTimer(city);
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveFrozenTimeExtension", cityID }, true));
            // The new deadline is sent as text in year-month-day hour:minute:second form.
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnFrozenTimeExtensionOK(cityID, city.StateChangeTime.ToString("yyyy-MM-dd HH:mm:ss"), FrozenTimeExtensionGoodsID, 1));
        }

        /// <summary>
        /// 提前解除冷却: the frozen city is in use again (its timers run again), if the emperor's
        /// cities in use stay within his official position's TakeCityLimit.
        /// </summary>
        public void OnUnFrozenCity(int cityID, short sessionID)
        {
            // Unfreeze request: GetMilitaryCity, then the frozen check and the city limit.
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo ei = GetMilitaryCity(sessionID, cityID, out player, out city);
            // player is null only when the session check failed; the checks below run only while
            // ei is still 0.
            EmperorInfo emperor = player != null ? player.Emperor : null;
            // A Normal city gives code 3. Otherwise the limit check works as in OnBuildCity: with
            // no official position the limit is 0 and code 4 follows.
            if (ei.ErrCode == 0 && city.State == EnumCityState.Normal)
                ei = new ErrInfo(3, "The city is not frozen.");
            else if (ei.ErrCode == 0 && (emperor.OfficialPos != null ? emperor.OfficialPos.TakeCityLimit : 0) <= emperor.GetAvailableCityCount())
                ei = new ErrInfo(4, string.Format(StringConfig.Instance.GetString("251"), emperor.OfficialPos != null ? emperor.OfficialPos.TakeCityLimit.ToString() : "0"));
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnUnFrozenCityFail(ei.ErrCode, ei.ErrMsg, cityID));
                return;
            }

            // The city is set back to Normal, then the frozen timers go and the interior timer
            // comes back, the same timer a new city gets in OnBuildCity.
            city.State = EnumCityState.Normal;
            KillMilitaryFrozenTimer(city);
            emperor.AddInteriorTimer(city);
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSaveMilitaryFinish), new object[] { "SaveUnFrozenCity", cityID }, true));
            SvSendMsg(sessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnUnFrozenCityOK(cityID));
            // The refresh sends the city's new state with the emperor's other cities.
            RefreshEmperorAndCityListToClient(player);
        }
        #endregion
    }
}
