/*
 * Serves the client requests that act on a player's generals, their equipment, bag equipment,
 * horses and elfland fields. Each handler first resolves the session to a player, then to one of
 * his cities and often a general in it, through GetGeneralCity, GetGeneralInCity or
 * GetCaptiveInCity. Its checks then run in order, and the first failure is kept in one ErrInfo. A
 * failure is answered with the matching Fail callback and the handler returns before changing
 * anything. On success the handler changes the in-memory objects, queues database saves through
 * PushGeneralSave (failures are logged by OnSaveGeneralJobFinish) and answers with the OK
 * callback. Random outcomes share the _rdm generator, and times come from GetTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using FengShenServer.Game;
using FengShenServer.InfoDefine;
using GeneralCallback = FengShenProtocolServer.GeneralCallback;

namespace FengShenServer
{
    /// <summary>
    /// 武将、装备与马匹的请求。Error codes of this group: 1 not logged in, 2 not the player's city,
    /// 3 no such general, 4 not allowed now, 5 not enough gold/money/goods, 6 bad argument,
    /// 7 no such equipment or goods; codes from the bag consume come back plus 10.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.GeneralRequest.IReceiveRequest
    {
        #region 公共
        /// <summary>
        /// Builds the error value every check of this group returns. Callers test only ErrCode:
        /// nonzero means a failure to report, and a fresh ErrInfo, as returned on success, counts
        /// as no error.
        /// </summary>
        private static ErrInfo GeneralErr(int code, string msg)
        {
            ErrInfo err = new ErrInfo();
            err.ErrCode = code;
            err.ErrMsg = msg;
            return err;
        }

        /// <summary>
        /// The player of the session and one of his cities.
        /// </summary>
        private ErrInfo GetGeneralCity(short sessionID, int cityID, out PlayerInfo player, out PlayerCityInfo city)
        {
            // city is assigned on every path because C# requires out parameters to be set before
            // returning, and callers then see null after a failed login check.
            city = null;
            // Both a missing player and a player without an Emperor count as not logged in (code
            // 1), because all cities are reached through the emperor.
            player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return GeneralErr(1, StringConfig.Instance.GetString("127"));
            // GetCity searches only this emperor's cities, so the id of someone else's city gives
            // null and code 2 instead of that city.
            city = player.Emperor.GetCity(cityID);
            if (city == null)
                return GeneralErr(2, "Not your city");
            // Success is a fresh ErrInfo. Callers read only its ErrCode, never its message.
            return new ErrInfo();
        }

        /// <summary>
        /// The player, his city and a recruited general of that city.
        /// </summary>
        private ErrInfo GetGeneralInCity(short sessionID, int cityID, string generalName, out PlayerInfo player, out PlayerCityInfo city, out GeneralInfo general)
        {
            // general is set to null first so it is assigned even when the city lookup fails and
            // the method returns early.
            general = null;
            // Reuses the session and city checks. On their failure, player and city keep whatever
            // GetGeneralCity left in them and the error is passed on unchanged.
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            if (err.ErrCode != 0)
                return err;
            // A null name becomes an empty string so the lookup always gets a key. Only recruited
            // generals are searched, so a hotel or captive general of that name gives code 3.
            general = city.GetRecruitedGeneral(generalName ?? "");
            if (general == null)
                return GeneralErr(3, "No such general");
            // Returns the success value from GetGeneralCity rather than building a new one.
            return err;
        }

        /// <summary>
        /// The player, his city and a captive general held in that city.
        /// </summary>
        private ErrInfo GetCaptiveInCity(short sessionID, int cityID, string generalName, out PlayerInfo player, out PlayerCityInfo city, out GeneralInfo general)
        {
            // Same shape as GetGeneralInCity, but the search covers the city's captives only.
            general = null;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            if (err.ErrCode != 0)
                return err;
            // A recruited general of the same name is not found here, so recruit and release
            // requests act only on captives.
            general = city.GetCaptivedGeneral(generalName ?? "");
            if (general == null)
                return GeneralErr(3, "No such captive");
            return err;
        }

        /// <summary>
        /// A recruited general of any city of the emperor.
        /// </summary>
        private GeneralInfo FindEmperorGeneral(EmperorInfo emperor, string generalName, out PlayerCityInfo city)
        {
            // city stays null whenever no general is found, including when the emperor has no city
            // list or the name is null.
            city = null;
            if (emperor.CityList != null && generalName != null)
                foreach (PlayerCityInfo c in emperor.CityList.Values)
                {
                    // Cities are visited in the enumeration order of CityList.Values, and the
                    // first city holding a recruited general of that name wins.
                    GeneralInfo general = c.GetRecruitedGeneral(generalName);
                    if (general != null)
                    {
                        city = c;
                        return general;
                    }
                }
            return null;
        }

        /// <summary>
        /// A general that is at home and free: not marching, fighting, captive or in the hotel.
        /// </summary>
        private static bool IsGeneralFree(GeneralInfo general)
        {
            // CityGuard counts as free, so a guard may be fired, equipped, sent to refine or set
            // as guard again. InHotel and every state not listed count as busy.
            return general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard || general.State == EnumGeneralStatus.None;
        }

        /// <summary>
        /// Takes a non-generic ICollection so dictionary Values can be passed directly. A null
        /// collection gives an empty list.
        /// </summary>
        private PtGeneralList ConvertGeneralList(ICollection generals)
        {
            PtGeneralList list = new PtGeneralList();
            // foreach casts each element to GeneralInfo, so every element of the collection must
            // be a general.
            if (generals != null)
                foreach (GeneralInfo general in generals)
                    list.Add(ConvertGeneralInfo(general));
            return list;
        }

        /// <summary>
        /// Builds the bag view by turning the piece into a general piece at position 0 and running
        /// ConvertGeneralEquipInfo. Bag pieces and worn pieces therefore get their quality,
        /// improvements, gems and suit data from one converter. The fields are then copied one by
        /// one, and only the position is left out.
        /// </summary>
        private PtBagEquipInfo ConvertGeneralBagEquip(EquipBaseInfo equip)
        {
            PtGeneralEquipInfo g = ConvertGeneralEquipInfo(ToGeneralEquip(equip, 0));
            PtBagEquipInfo pt = new PtBagEquipInfo();
            pt.EquipUniqueID = g.EquipUniqueID;
            pt.GoodsID = g.GoodsID;
            pt.EquipPart = g.EquipPart;
            pt.EquipQuality = g.EquipQuality;
            pt.EquipProfessionType = g.EquipProfessionType;
            pt.EquipNeedLevel = g.EquipNeedLevel;
            pt.ForgeLevel = g.ForgeLevel;
            pt.Endure = g.Endure;
            pt.CurrMaxEndure = g.CurrMaxEndure;
            pt.EquipEndure = g.EquipEndure;
            pt.EquipEffect = g.EquipEffect;
            pt.ImproveObj1 = g.ImproveObj1;
            pt.ImproveVal1 = g.ImproveVal1;
            pt.ImproveObj2 = g.ImproveObj2;
            pt.ImproveVal2 = g.ImproveVal2;
            pt.ImproveObj3 = g.ImproveObj3;
            pt.ImproveVal3 = g.ImproveVal3;
            pt.ImproveObj4 = g.ImproveObj4;
            pt.ImproveVal4 = g.ImproveVal4;
            pt.ImproveObj5 = g.ImproveObj5;
            pt.ImproveVal5 = g.ImproveVal5;
            pt.CurrHoleNum = g.CurrHoleNum;
            pt.HoleGem1 = g.HoleGem1;
            pt.HoleGemEffect1 = g.HoleGemEffect1;
            pt.HoleGem2 = g.HoleGem2;
            pt.HoleGemEffect2 = g.HoleGemEffect2;
            pt.HoleGem3 = g.HoleGem3;
            pt.HoleGemEffect3 = g.HoleGemEffect3;
            pt.SuitID = g.SuitID;
            pt.SuitEffect1 = g.SuitEffect1;
            pt.SuitEffect2 = g.SuitEffect2;
            pt.IsTie = g.IsTie;
            return pt;
        }

        /// <summary>
        /// Copies only the stored fields of a piece. Goods is reused when the source has it,
        /// otherwise it is looked up by GoodsID, so the new object always has its goods definition
        /// when the id is known.
        /// </summary>
        private static GeneralEquipInfo ToGeneralEquip(EquipBaseInfo src, int equipPos)
        {
            GeneralEquipInfo equip = new GeneralEquipInfo();
            equip.EquipUniqueID = src.EquipUniqueID;
            equip.GoodsID = src.GoodsID;
            // GoodsManager is consulted only when the source carries no Goods object.
            equip.Goods = src.Goods != null ? src.Goods : GoodsManager.Instance.GetGoods(src.GoodsID);
            equip.ForgeLevel = src.ForgeLevel;
            equip.Endure = src.Endure;
            equip.CurrMaxEndure = src.CurrMaxEndure;
            equip.GiftCertificateOpen = src.GiftCertificateOpen;
            equip.HoleGem1 = src.HoleGem1;
            equip.HoleGem2 = src.HoleGem2;
            equip.HoleGem3 = src.HoleGem3;
            equip.isTie = src.isTie;
            equip.EquipPos = equipPos;
            return equip;
        }

        /// <summary>
        /// The reverse of ToGeneralEquip without a position. It is used whenever a piece leaves a
        /// general: unequip, replace or fire.
        /// </summary>
        private static PlayerBagEquipInfo ToBagEquip(EquipBaseInfo src)
        {
            PlayerBagEquipInfo bag = new PlayerBagEquipInfo();
            bag.EquipUniqueID = src.EquipUniqueID;
            bag.GoodsID = src.GoodsID;
            bag.Goods = src.Goods != null ? src.Goods : GoodsManager.Instance.GetGoods(src.GoodsID);
            bag.ForgeLevel = src.ForgeLevel;
            bag.Endure = src.Endure;
            bag.CurrMaxEndure = src.CurrMaxEndure;
            bag.GiftCertificateOpen = src.GiftCertificateOpen;
            bag.HoleGem1 = src.HoleGem1;
            bag.HoleGem2 = src.HoleGem2;
            bag.HoleGem3 = src.HoleGem3;
            bag.isTie = src.isTie;
            return bag;
        }

        /// <summary>
        /// Logs a failed general save; FinishParams are the job name and the general or equipment.
        /// </summary>
        private void OnSaveGeneralJobFinish(DbAccessItem dbAccessItem)
        {
            // Only failures are logged. FinishParams[0] is the job name in every call of this
            // file. FinishParams[1], the target, is optional and logs as an empty string when
            // absent.
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("{0} Fail : Target = {1}, ErrCode = {2}, ErrMsg = {3}.", dbAccessItem.FinishParams[0],
                    dbAccessItem.FinishParams.Length > 1 ? dbAccessItem.FinishParams[1] : "", dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        private void PushGeneralSave(DbAccessItem item)
        {
            // Every save of this group goes onto the main database queue here, and its outcome
            // comes back through the finish callback given with the item.
            DbAccessPool.MainDbAccess.Push(item);
        }

        /// <summary>
        /// Saves the whole general row (level, experience, stats, GenGu, transform and favour data).
        /// </summary>
        private void SaveGeneralWhole(PlayerCityInfo city, GeneralInfo general, string job)
        {
            // Writes the full general row with the metempsychosis-state item, which the summary
            // describes as the whole row. Handlers use it after changing several fields of a
            // general at once.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralMetempsychosisStateItem(city.CityID, general.DbSaveClone(),
                OnSaveGeneralJobFinish, new object[] { job, general.Name }, true));
        }

        /// <summary>
        /// Saves the city row, which holds its gold.
        /// </summary>
        private void SaveGeneralCityGold(PlayerCityInfo city, string job)
        {
            // Saves the whole city row. Callers subtract from city.BaseInfo.Gold first so the row
            // carries the new gold, and the log target is the city id.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveCityInfoItem(city, OnSaveGeneralJobFinish, new object[] { job, city.CityID }, true));
        }

        /// <summary>
        /// Takes money from the player and saves it.
        /// </summary>
        private void ConsumeGeneralMoney(PlayerInfo player, int money, string job)
        {
            // The money is taken in memory before the save is queued. Callers check player.Money
            // against the amount first. The item gets the positive amount spent and the RepairType
            // log operation for every caller here, including stable refreshes.
            player.Money -= money;
            PushGeneralSave(DbAccessItemGen.Instance.GenModifyMoneyItem(player.UserID, money, DbAccess.MoneyLogOp.RepairType,
                OnSaveGeneralJobFinish, new object[] { job, player.UserID }, true));
        }

        /// <summary>
        /// The goods of the bag of one class whose Data1 is the given kind (forging materials and
        /// runes are told apart by Data1).
        /// </summary>
        private static PlayerBagGoodsInfo FindBagGoodsOfKind(PlayerInfo player, EnumGoodsClass goodsClass, int kind)
        {
            // Scans every goods of the class and parses Data1 as an int to compare with the kind.
            // For example, forging materials of kind 1 are normal material and kind 3 is rune 1.
            foreach (GoodsInfo goods in GoodsManager.Instance.GetClassGoodsList(goodsClass).Values)
            {
                if (HTBaseFunc.StringToInt32(goods.Data1) != kind)
                    continue;
                // The first goods of the right kind that the bag holds with Num above 0 is
                // returned, in the enumeration order of the class list. A held goods that comes
                // later is not looked at.
                PlayerBagGoodsInfo bagGoods = player.GetBagGoods(goods.GoodsID);
                if (bagGoods != null && bagGoods.Num > 0)
                    return bagGoods;
            }
            return null;
        }

        private static ErrInfo ConsumeGeneralGoods(PlayerInfo player, int goodsID, int num, string target)
        {
            // target names what the goods were spent on. On failure the bag's own code is raised
            // by 10: for example 5 becomes 15, so it stays apart from this group's codes 1 to 7.
            ErrInfo err = player.AsyncConsumeBagGoods(goodsID, num, 0, target, true);
            if (err.ErrCode != 0)
                err.ErrCode += 10;
            return err;
        }

        /// <summary>
        /// A chest-list gain into the bag: equipment one piece at a time, other goods by number.
        /// </summary>
        private ErrInfo ReceiptGeneralGain(PlayerInfo player, GoodsChestListInfo gain)
        {
            // Goods other than equipment are received as one stack of gain.Num.
            if (gain.Goods.GoodsClass != EnumGoodsClass.Equip)
                return player.AsyncReceiptBagGoods(gain.Goods.GoodsID, gain.Num, false, 2, true);
            ErrInfo err = new ErrInfo();
            PlayerBagEquipInfo bagEquip;
            // Equipment is received one piece at a time, each with its own unique id made from the
            // player, the goods id and the index i. The loop stops at the first failure and
            // returns that error, so pieces received before it stay in the bag.
            for (int i = 0; i < gain.Num && err.ErrCode == 0; i++)
                err = player.AsyncReceiptBagEquip(gain.Goods.GoodsID, NewEquipUniqueID(player, gain.Goods.GoodsID, i), false, 0, 2, out bagEquip, true);
            return err;
        }
        #endregion

        #region 酒馆与招募
        /// <summary>
        /// Fills the hotel with new generals: common ones by the hotel level, and a famous one of
        /// the city when its refresh roll is won.
        /// </summary>
        private void RefreshHotelGenerals(PlayerCityInfo city, int hotelLevel)
        {
            // The hotel's generals are copied to an ArrayList before removal, because
            // RemoveGeneral changes the collection being enumerated, which would break its
            // enumerator.
            foreach (GeneralInfo old in new ArrayList(city.InHotelGeneralList.Values))
                city.RemoveGeneral(old, false);
            // The number of common generals grows with the hotel level: level 1 gives 2 + 1 = 3,
            // level 4 gives 2 + 2 = 4, and level 5 gives 2 + 3 = 5.
            int num = 2 + (hotelLevel + 1) / 2;
            for (int i = 0; i < num; i++)
            {
                // A null from the manager ends the loop early, so the hotel may hold fewer than
                // num common generals.
                GeneralInfo general = GeneralManager.Instance.RefreshCommonGeneralInHotel(hotelLevel);
                if (general == null)
                    break;
                // Each new general is marked InHotel before being added to the city, so he is a
                // hotel general, not a recruited one.
                general.State = EnumGeneralStatus.InHotel;
                city.AddGeneral(general);
            }
            // The city rolls for its famous general itself. A null result just means no famous
            // general this time.
            GeneralInfo famous = city.RefreshFamousGeneralInHotel();
            if (famous != null)
            {
                famous.State = EnumGeneralStatus.InHotel;
                city.AddGeneral(famous);
            }
            // This stamp is what OnRequestRefreshGeneralsInHotel measures its wait from and what
            // OnRequestGetGeneralsInHotel checks before its first automatic fill.
            city.LastTimeToRefreshGeneralsInHotel = GetTime();
        }

        public void OnRequestGetGeneralsInHotel(int cityID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            if (err.ErrCode == 0)
            {
                // The hotel level is the highest level among the city's hotel buildings, and 0 or
                // less means the city has none. The hotel is filled automatically only when it is
                // empty and its last refresh is no later than the fixed floor date in the check.
                // Otherwise the current list is shown, even an empty one.
                int hotelLevel = city.GetManageBuildMaxLevel(EnumNamed.Hotel);
                if (hotelLevel <= 0)
                    err = GeneralErr(4, "No hotel");
                else if (city.InHotelGeneralList.Count == 0 && city.LastTimeToRefreshGeneralsInHotel <= Convert.ToDateTime("1900-01-01"))
                    RefreshHotelGenerals(city, hotelLevel);
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestGetGeneralsInHotelFail(err.ErrCode, err.ErrMsg, cityID));
                return;
            }
            // The list is converted after any automatic refresh, so the reply shows the new
            // generals.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestGetGeneralsInHotelOK(cityID, ConvertGeneralList(city.InHotelGeneralList.Values)));
        }

        public void OnRequestRefreshGeneralsInHotel(int cityID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            if (err.ErrCode == 0)
            {
                // Examples of the wait: hotel level 1 waits 60 minutes and level 11 waits 50. A
                // stamp exactly at the limit passes, because only a later limit refuses.
                int hotelLevel = city.GetManageBuildMaxLevel(EnumNamed.Hotel);
                // A free refresh waits 60 minutes less one per hotel level above 1.
                if (hotelLevel <= 0)
                    err = GeneralErr(4, "No hotel");
                else if (city.LastTimeToRefreshGeneralsInHotel.AddMinutes(60 - (hotelLevel - 1)) > GetTime())
                    err = GeneralErr(4, "Hotel refreshed too recently");
                else
                    RefreshHotelGenerals(city, hotelLevel);
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestRefreshGeneralsInHotelFail(err.ErrCode, err.ErrMsg, cityID));
                return;
            }
            // On success the reply always carries the refreshed list and two zero values.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestRefreshGeneralsInHotelOK(cityID, ConvertGeneralList(city.InHotelGeneralList.Values), 0, 0));
        }

        public void OnRequestRecruitInHotelGeneral(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general = null;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            if (err.ErrCode == 0)
            {
                // Only generals now in this city's hotel can be recruited, and the price is paid
                // in city gold, not in player money.
                general = city.GetInHotelGeneral(generalName ?? "");
                if (general == null)
                    err = GeneralErr(3, "No such general in the hotel");
                else if (city.BaseInfo.Gold < general.Price)
                    err = GeneralErr(5, "Not enough gold");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestRecruitInHotelGeneralFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // The price comes off the city's gold, and the general is taken out of the hotel list
            // by name before being added back to the city as Idle.
            city.BaseInfo.Gold -= general.Price;
            city.InHotelGeneralList.Remove(general.Name);
            general.State = EnumGeneralStatus.Idle;
            // Devotion starts at the configured value for hotel recruits, whatever it was in the
            // hotel.
            general.Devotion = ConfigInfo.Instance.InitDevotionForRecruitInHotelGeneral;
            // Starts his strength and energy regeneration clock at the moment of recruiting.
            general.LastSaveCurrTime = GetTime();
            city.AddGeneral(general);
            // Two saves are queued: the recruit item with the general and the city, and the city
            // row carrying the reduced gold.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveRecruitInHotelGeneralItem(city, general.DbSaveClone(), OnSaveGeneralJobFinish, new object[] { "SaveRecruitInHotelGeneral", general.Name }, true));
            SaveGeneralCityGold(city, "SaveRecruitInHotelGeneralGold");
            OperateManager.Instance.AddOperate(player.UserID, "RecruitInHotelGeneral", "RecruitInHotelGeneral", general.Name);
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestRecruitInHotelGeneralOK(cityID, ConvertGeneralInfo(general)));
        }

        public void OnRequestRecruitCaptivedGeneral(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetCaptiveInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestRecruitCaptivedGeneralFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // Recruiting a captive costs nothing. He leaves the captive list and rejoins the city
            // as Idle, with the configured devotion for captives.
            city.CaptivedGeneralList.Remove(general.Name);
            general.State = EnumGeneralStatus.Idle;
            general.Devotion = ConfigInfo.Instance.InitDevotionForRecruitCaptivedGeneral;
            city.AddGeneral(general);
            // No longer captive: the release timer is dropped.
            general.DeelRaptiveGeneralTimer();
            // One save item records both the city and the recruited general.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveRecruitCaptivedGeneralItem(city, general.DbSaveClone(), OnSaveGeneralJobFinish, new object[] { "SaveRecruitCaptivedGeneral", general.Name }, true));
            OperateManager.Instance.AddOperate(player.UserID, "RecruitCaptivedGeneral", "RecruitCaptivedGeneral", general.Name);
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestRecruitCaptivedGeneralOK(cityID, ConvertGeneralInfo(general)));
        }

        public void OnRequestFireGeneral(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode == 0)
            {
                // Names starting with an underscore are refused outright, before the busy check.
                if (general.Name.StartsWith("_"))
                    err = GeneralErr(4, "The emperor's own general cannot be fired");
                else if (!IsGeneralFree(general))
                    err = GeneralErr(4, "The general is busy");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestFireGeneralFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // His equipment goes back to the bag first, then he leaves the city.
            if (general.EquipList != null)
                foreach (GeneralEquipInfo equip in new ArrayList(general.EquipList.Values))
                {
                    // For each piece, an unequip save (no new piece, this piece as the old one) is
                    // queued first. Then the piece leaves the general and enters the bag as a bag
                    // piece. The ArrayList copy lets DelEquip change EquipList during the loop.
                    PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralEquipItem(city, general, null, equip, OnSaveGeneralJobFinish, new object[] { "SaveFireGeneralUnEquip", equip.EquipUniqueID }, true));
                    general.DelEquip(equip.EquipUniqueID);
                    player.AddBagEquip(ToBagEquip(equip));
                }
            // A guard being fired is taken off his post with a save of no new guard. Its finish
            // parameters carry null as the named guard, so a failure logs an empty name.
            if (general.IsCityGuard)
                PushGeneralSave(DbAccessItemGen.Instance.GenSaveSetCityGuardItem(city, general, null, OnSaveSetCityGuardFinish, new object[] { city, null, general }));
            // The general is removed from the city, then marked None and dropped from the tower
            // manager. The fire save comes last.
            city.RemoveGeneral(general);
            general.State = EnumGeneralStatus.None;
            FengShenTowerManager.Instance.DeleteGeneral(general.Name);
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveFireGeneralItem(city, general, OnSaveGeneralJobFinish, new object[] { "SaveFireGeneral", general.Name }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestFireGeneralOK(cityID, general.Name));
        }

        public void OnRequestReleaseCaptivedGeneral(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetCaptiveInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestReleaseCaptivedGeneralFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // A released captive's equipment is handled by RaptiveGeneralEquipToBag before his
            // state changes. His release timer is dropped so it cannot act on him later.
            general.RaptiveGeneralEquipToBag();
            general.State = EnumGeneralStatus.None;
            general.DeelRaptiveGeneralTimer();
            // The false flag matches the hotel refresh's removal. UserID and CityID are then
            // cleared, so the general no longer belongs to this player or city.
            city.RemoveGeneral(general, false);
            general.UserID = 0;
            general.CityID = 0;
            FengShenTowerManager.Instance.DeleteGeneral(general.Name);
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveReleaseCaptivedGeneralItem(city, general, OnSaveGeneralJobFinish, new object[] { "SaveReleaseCaptivedGeneral", general.Name }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestReleaseCaptivedGeneralOK(cityID, general.Name));
        }

        public void OnRequestSetCityGuard(int cityID, string cityGuardName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo newGuard = null;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            // An empty name takes the guard off his post.
            if (err.ErrCode == 0 && !string.IsNullOrEmpty(cityGuardName))
            {
                // A name is looked up only when one is given. The general must be recruited in
                // this city and free.
                newGuard = city.GetRecruitedGeneral(cityGuardName);
                if (newGuard == null)
                    err = GeneralErr(3, "No such general");
                else if (!IsGeneralFree(newGuard))
                    err = GeneralErr(4, "The general is busy");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestSetCityGuardFail(err.ErrCode, err.ErrMsg, cityID, cityGuardName));
                return;
            }
            // The old guard is read before any state changes, so he can be set back to Idle.
            GeneralInfo oldGuard = city.GetCityGuard();
            // The old guard's experience is settled up to now before he leaves the post.
            city.CalcCityGuardExp(GetTime());
            // Setting the current guard again works: he is first set to Idle as the old guard,
            // then to CityGuard as the new one, and ends on the post.
            if (oldGuard != null)
                oldGuard.State = EnumGeneralStatus.Idle;
            if (newGuard != null)
                newGuard.State = EnumGeneralStatus.CityGuard;
            // One save carries both the leaving and the new guard. The finish parameters are the
            // city, the new guard and the old guard, so the callback logs the new guard's name.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveSetCityGuardItem(city, oldGuard, newGuard, OnSaveSetCityGuardFinish, new object[] { city, newGuard, oldGuard }));
            OperateManager.Instance.AddOperate(player.UserID, "SetCityGuard", "SetCityGuard", cityGuardName ?? "");
            // The reply names the new guard, or an empty string when the post was cleared.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestSetCityGuardOK(cityID, newGuard != null ? newGuard.Name : ""));
        }

        /// <summary>
        /// Finish of a city-guard save; FinishParams are the city, the new guard and the old guard.
        /// </summary>
        public void OnSaveSetCityGuardFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the city and FinishParams[1] the guard named in the log. Callers
            // put the new guard there, which is null when a post is cleared or a guard is fired,
            // and then the name logs as empty.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo guard = (GeneralInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveSetCityGuard Fail : CityID = {0}, GeneralName = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    city.CityID, guard != null ? guard.Name : "", dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        public void OnChangeGeneralName(int cityID, string generalName, string newShowName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode == 0)
            {
                // The name is trimmed first, then must be 1 to 12 characters. For example, "  Bob
                // " becomes "Bob" and passes, while a name of spaces only becomes "" and is
                // refused.
                newShowName = (newShowName ?? "").Trim();
                if (newShowName == "" || newShowName.Length > 12)
                    err = GeneralErr(6, "Bad name");
                else if (DirtyWordsManager.Instance.CheckDirtyWord(newShowName))
                    err = GeneralErr(6, "The name holds a forbidden word");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnChangeGeneralNameFail(err.ErrCode, err.ErrMsg));
                return;
            }
            // The tower manager is told before the assignment because it needs the old ShowName,
            // which the next line overwrites.
            FengShenTowerManager.Instance.ExchangeGeneralShowName(general.Name, general.ShowName, newShowName);
            general.ShowName = newShowName;
            // The save is keyed by the internal Name, which never changes; only ShowName is
            // replaced.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralNameItem(cityID, general.Name, newShowName, OnSaveGeneralJobFinish, new object[] { "SaveGeneralName", general.Name }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnChangeGeneralNameOK(cityID, general.Name, newShowName));
        }

        public void OnRequestGetGenerals(int cityID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestGetGeneralsFail(err.ErrCode, err.ErrMsg, cityID));
                return;
            }
            // The recruited generals, then the captives, on one page.
            PtGeneralList list = ConvertGeneralList(city.GeneralList.Values);
            foreach (PtGeneralInfo captive in ConvertGeneralList(city.CaptivedGeneralList.Values))
                list.Add(captive);
            // The list is always sent as page 1 of 1.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestGetGeneralsOK(cityID, list, 1, 1));
        }
        #endregion
        #region 武将成长
        /// <summary>
        /// The skills of a general as saved: "id-level;id-level".
        /// </summary>
        private static string GeneralSkillString(GeneralInfo general)
        {
            // Builds "id-level" pairs joined by semicolons, for example "101-2;205-1", in the
            // enumeration order of the skill table. Null entries are skipped, and no skills give
            // an empty string.
            string result = "";
            if (general.CityGeneralSkillList != null)
                foreach (SkillInfo skill in general.CityGeneralSkillList.Values)
                {
                    if (skill == null) continue;
                    // The separator goes in only before the second and later pairs, so the string
                    // never starts or ends with a semicolon.
                    if (result != "") result += ";";
                    result += skill.SkillId + "-" + skill.Level;
                }
            return result;
        }

        /// <summary>
        /// Points put into the three stats since the base values (potential spent).
        /// </summary>
        private static int SpentPoints(GeneralInfo general, int interior, int force, int brains)
        {
            // Counts, for each stat, how far its base value is above the reference, and never a
            // negative amount. Example: BaseForce 40 against a reference of 30 gives 10, while
            // BaseBrains 25 against 30 gives 0.
            return Math.Max(0, general.BaseInterior - interior) + Math.Max(0, general.BaseForce - force) + Math.Max(0, general.BaseBrains - brains);
        }

        public void OnGeneralUpgrade(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode == 0)
            {
                // The top level comes from the general manager. Below it, experience must have
                // reached the UpgradeExp of the current level.
                if (general.Level >= GeneralManager.Instance.GetGeneralMaxLevel())
                    err = GeneralErr(4, "Top level reached");
                else if (general.CurrExp < general.UpgradeExp)
                    err = GeneralErr(5, "Not enough experience");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralUpgradeFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // What the upgrade took and gave is kept so that a level wash can undo it.
            general.LastLevel = general.Level;
            // UpgradeExp is read before Level is raised, so it is the cost of the level being
            // left, and a wash gives back exactly that amount. The Last stat values record the
            // stats at this moment, so a wash can tell which points were added afterwards.
            general.UpdDelExp = general.UpgradeExp;
            general.UpdAddPotential = 3;
            general.LastInterior = general.BaseInterior;
            general.LastForce = general.BaseForce;
            general.LastBrains = general.BaseBrains;
            // Example: CurrExp 1200 with UpgradeExp 1000 leaves 200 experience, level 5 becomes 6,
            // and potential rises by 3.
            general.CurrExp -= general.UpdDelExp;
            general.Level++;
            general.Potential += general.UpdAddPotential;
            string tpc = "";
            // Only at the second transform stage does each upgrade also teach a random recommended
            // skill. tpc carries its name, or stays empty, for the reply.
            if (general.TransformWorkTimes == 2)
            {
                SkillInfo skill = GeneralManager.Instance.GetRmdGeneralSkill(general);
                if (skill != null)
                {
                    general.AddGeneralSkill(skill.SkillId);
                    tpc = skill.SkillName;
                }
            }
            // The skill string is saved together with the upgrade, so a skill taught here is
            // stored in the same item.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralUpgradeItem(city, general.DbSaveClone(), GeneralSkillString(general), OnSaveGeneralJobFinish, new object[] { "SaveGeneralUpgrade", general.Name }, true));
            OperateManager.Instance.AddOperate(player.UserID, "GeneralUpgrade", "GeneralUpgrade", general.Name);
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralUpgradeOK(cityID, ConvertGeneralInfo(general), tpc));
        }

        public void OnGeneralWashPoint(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            int spent = 0;
            if (err.ErrCode == 0)
            {
                // Points are measured against the initial stat values, so every point added since
                // recruiting counts, not only those since the last upgrade.
                spent = SpentPoints(general, general.InitInterior, general.InitForce, general.InitBrains);
                if (spent <= 0)
                    err = GeneralErr(4, "No points to wash");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralWashPointFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // The stats go back to their initial values and the points become potential again.
            general.BaseInterior = Math.Min(general.BaseInterior, general.InitInterior);
            general.BaseForce = Math.Min(general.BaseForce, general.InitForce);
            general.BaseBrains = Math.Min(general.BaseBrains, general.InitBrains);
            general.Potential += spent;
            // Only the wash-point item is queued; the reply sends two zero values after the
            // general.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralWashPointItem(city, general, OnSaveGeneralJobFinish, new object[] { "SaveGeneralWashPoint", general.Name }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralWashPointOK(cityID, ConvertGeneralInfo(general), 0, 0));
        }

        /// <summary>
        /// Undoes the last upgrade: the level, the experience it took, its potential, and the
        /// points spent since.
        /// </summary>
        public void OnGeneralWashLevel(int cityID, string generalName, int TransformWork, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            double potential = 0;
            if (err.ErrCode == 0)
            {
                // Potential after the wash is worked out before the checks so the last check can
                // use it. Example: Potential 1, 2 points spent since the upgrade and 3 potential
                // given by it gives 1 + 2 - 3 = 0, which is allowed. With Potential 0 it would be
                // -1 and be refused.
                potential = general.Potential + SpentPoints(general, general.LastInterior, general.LastForce, general.LastBrains) - general.UpdAddPotential;
                // The client must name the current transform stage. LastLevel has to be exactly
                // one below the current level, so only the latest upgrade can be undone, and only
                // once, because the fields are cleared below.
                if (TransformWork != general.TransformWorkTimes)
                    err = GeneralErr(6, "Wrong transform stage");
                else if (general.LastLevel <= 0 || general.LastLevel != general.Level - 1 || general.UpdDelExp <= 0)
                    err = GeneralErr(4, "No upgrade to wash");
                else if (potential < 0)
                    err = GeneralErr(5, "Not enough potential");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralWashLevelFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // The level and the experience of the last upgrade come back, the stats drop to their
            // values at that upgrade, and the computed potential replaces the current one.
            general.Level = general.LastLevel;
            general.CurrExp += general.UpdDelExp;
            general.Potential = potential;
            general.BaseInterior = Math.Min(general.BaseInterior, general.LastInterior);
            general.BaseForce = Math.Min(general.BaseForce, general.LastForce);
            general.BaseBrains = Math.Min(general.BaseBrains, general.LastBrains);
            // Clearing these makes a second wash fail the LastLevel check until the next upgrade
            // records them again.
            general.LastLevel = 0;
            general.UpdDelExp = 0;
            general.UpdAddPotential = 0;
            // Several fields changed, so the whole general row is saved.
            SaveGeneralWhole(city, general, "SaveGeneralWashLevel");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralWashLevelOK(cityID, ConvertGeneralInfo(general), 0, 0));
        }

        /// <summary>
        /// Takes the general down to level 1 of his transform stage: the experience of every level
        /// comes back, the stats go to their initial values and the level potential is taken off.
        /// </summary>
        public void OnGeneralAdvWashLevel(int cityID, string generalName, int TransformWork, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode == 0)
            {
                if (TransformWork != general.TransformWorkTimes)
                    err = GeneralErr(6, "Wrong transform stage");
                else if (general.Level <= 1)
                    err = GeneralErr(4, "No level to wash");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralAdvWashLevelFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // The loop moves Level itself so that UpgradeExp is read with Level set to 1, 2 and so
            // on up to topLevel - 1. Example: a level 4 general gets back the UpgradeExp read at
            // levels 1, 2 and 3.
            int topLevel = general.Level;
            long exp = 0;
            for (general.Level = 1; general.Level < topLevel; general.Level++)
                exp += general.UpgradeExp;
            // Level is set to 1 explicitly because the loop leaves it at topLevel.
            general.Level = 1;
            general.CurrExp += exp;
            // Every upgrade gave 3 potential, so 3 per level above 1 is taken off, while points
            // spent since the initial stats come back, and the result never drops below 0.
            // Example: Potential 2, 7 points spent, topLevel 4 gives 2 + 7 - 9 = 0.
            general.Potential = Math.Max(0, general.Potential + SpentPoints(general, general.InitInterior, general.InitForce, general.InitBrains) - 3 * (topLevel - 1));
            general.BaseInterior = Math.Min(general.BaseInterior, general.InitInterior);
            general.BaseForce = Math.Min(general.BaseForce, general.InitForce);
            general.BaseBrains = Math.Min(general.BaseBrains, general.InitBrains);
            // The single-level wash record is cleared, since the upgrade it described no longer
            // exists.
            general.LastLevel = 0;
            general.UpdDelExp = 0;
            general.UpdAddPotential = 0;
            SaveGeneralWhole(city, general, "SaveGeneralAdvWashLevel");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralAdvWashLevelOK(cityID, ConvertGeneralInfo(general), 0, 0));
        }

        public void OnGeneralSavePoint(int cityID, string generalName, int addInterior, int addForce, int addBrains, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode == 0)
            {
                // Each amount must be zero or more and their sum above zero. The sum may not
                // exceed the potential truncated to an int, so a potential of 4.7 allows at most 4
                // points.
                if (addInterior < 0 || addForce < 0 || addBrains < 0 || addInterior + addForce + addBrains <= 0)
                    err = GeneralErr(6, "Bad points");
                else if (addInterior + addForce + addBrains > (int)general.Potential)
                    err = GeneralErr(5, "Not enough potential");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralSavePointFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // The stats rise and the potential drops by the same sum, keeping points and potential
            // balanced.
            general.BaseInterior += addInterior;
            general.BaseForce += addForce;
            general.BaseBrains += addBrains;
            general.Potential -= addInterior + addForce + addBrains;
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralSavePointItem(city, general, OnSaveGeneralJobFinish, new object[] { "SaveGeneralSavePoint", general.Name }, true));
            OperateManager.Instance.AddOperate(player.UserID, "GeneralSavePoint", "GeneralSavePoint", general.Name);
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralSavePointOK(cityID, ConvertGeneralInfo(general)));
        }

        /// <summary>
        /// A GenGu goods (Data2..Data3 change, Data4 top GenGu) raises the general's GenGu; a
        /// special general has his own top and needs his initial GenGu.
        /// </summary>
        public void OnGeneralChangeGengu(int cityID, string generalName, int cimeliaID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            // The goods is looked up before the login result is known, and is used both in the
            // checks and, after them, for the amount of change.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(cimeliaID);
            int maxGenGu = 0;
            if (err.ErrCode == 0)
            {
                // A special entry is found by the general's ShowName. When there is one, its top
                // GenGu replaces the goods' Data4 and his initial GenGu must reach its
                // NeedInitGenGu.
                SpecialGenGuGeneralInfo special = SpecialGenGuGeneralDic.Instance.GetSpecialInfo(general.ShowName);
                maxGenGu = goods != null && goods.GoodsClass == EnumGoodsClass.GenGuModify ? HTBaseFunc.StringToInt32(goods.Data4) : 0;
                if (special != null)
                    maxGenGu = special.MaxGenGu;
                if (goods == null || goods.GoodsClass != EnumGoodsClass.GenGuModify)
                    err = GeneralErr(7, "Not a GenGu goods");
                else if (special != null && general.InitGenGu < special.NeedInitGenGu)
                    err = GeneralErr(4, "GenGu too low for this general");
                else if (general.GenGu >= maxGenGu)
                    err = GeneralErr(4, "GenGu at its top");
                else
                    err = ConsumeGeneralGoods(player, cimeliaID, 1, general.Name);
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralChangeGenguFail(err.ErrCode, err.ErrMsg, cityID, generalName, cimeliaID));
                return;
            }
            // The gain is random between Data2 and Data3, both included, and never takes GenGu
            // past its top. Example: Data2 2, Data3 5, GenGu 18 and top 20 draws 2 to 5 and ends
            // at 20. If Data3 is below Data2, the gain is exactly Data2.
            int min = HTBaseFunc.StringToInt32(goods.Data2);
            int max = Math.Max(min, HTBaseFunc.StringToInt32(goods.Data3));
            general.GenGu = Math.Min(maxGenGu, general.GenGu + _rdm.Next(min, max + 1));
            SaveGeneralWhole(city, general, "SaveGeneralChangeGengu");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralChangeGenguOK(cityID, ConvertGeneralInfo(general), cimeliaID, 1));
        }

        public void OnRequestGeneralCumulateEffect(string generalName, short sessionID)
        {
            // A session without a logged-in emperor gets no reply at all.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            DateTime now = GetTime();
            PtCumulateEffectList list = new PtCumulateEffectList();
            if (player.Emperor.CumulateEffectList != null)
                foreach (PlayerCumulateEffectInfo effect in player.Emperor.CumulateEffectList.Values)
                {
                    // Only effects whose Target equals the general's name count. An effect
                    // expiring exactly now is still listed, because only an earlier ExpireTime is
                    // skipped.
                    if (effect.Target != generalName || effect.ExpireTime < now)
                        continue;
                    PtCumulateEffectInfo pt = new PtCumulateEffectInfo();
                    pt.GroupID = effect.GroupID;
                    pt.GroupName = effect.CumulateGroup != null ? effect.CumulateGroup.GroupName : "";
                    // The expiry is sent as formatted text, and Describe is always left empty.
                    pt.ExpireTime = effect.ExpireTime.ToString("yyyy-MM-dd HH:mm:ss");
                    pt.Describe = "";
                    list.Add(pt);
                }
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnSendGeneralCumulateEffect(generalName, list));
        }

        /// <summary>
        /// A medicine (GeneralUpgrade: Data1 1 restore / 2 raise, Data2 1 strength / 2 energy /
        /// 3 experience, Data3 amount, Data4 1 number / 2 percent) works on the general at once;
        /// a GeneralAdd goods becomes a timed effect on him.
        /// </summary>
        public void OnGeneralUseCimelia(int cityID, string generalName, int cimeliaID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            GoodsInfo goods = GoodsManager.Instance.GetGoods(cimeliaID);
            int consumeNum = 1;
            if (err.ErrCode == 0)
            {
                // Only GeneralUpgrade and GeneralAdd goods are accepted. The number to consume
                // comes from the goods' maintenance data, and the goods is taken before any effect
                // is applied.
                if (goods == null || (goods.GoodsClass != EnumGoodsClass.GeneralUpgrade && goods.GoodsClass != EnumGoodsClass.GeneralAdd))
                    err = GeneralErr(7, "Not a goods for generals");
                else
                {
                    consumeNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, null);
                    err = ConsumeGeneralGoods(player, cimeliaID, consumeNum, general.Name);
                }
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralUseCimeliaFail(err.ErrCode, err.ErrMsg, cityID, generalName, cimeliaID));
                return;
            }
            // GeneralUpgrade goods work on the general here. For GeneralAdd goods nothing beyond
            // the consumption happens in this handler.
            if (goods.GoodsClass == EnumGoodsClass.GeneralUpgrade)
            {
                // Data1 equal to 2 raises a base value, and any other value restores a current
                // one. Data2 of 1 is strength, 2 is energy, and any other value is experience.
                int mode = HTBaseFunc.StringToInt32(goods.Data1);
                int target = HTBaseFunc.StringToInt32(goods.Data2);
                int amount = HTBaseFunc.StringToInt32(goods.Data3);
                bool percent = HTBaseFunc.StringToInt32(goods.Data4) == 2;
                // Strength and energy are brought up to now first, so the regeneration clock restarts.
                int strength = general.CurrStrength;
                int energy = general.CurrEnergy;
                general.LastSaveCurrTime = GetTime();
                general.CurrStrength = strength;
                general.CurrEnergy = energy;
                int upgradeType;
                long newVal;
                if (target == 1)
                {
                    // A percentage is of the general's full strength. Example: Strength 200 with
                    // amount 15 gives 30. A restore from 180 is capped at 200, while a raise adds
                    // all 30 to BaseStrength.
                    int add = percent ? general.Strength * amount / 100 : amount;
                    // upgradeType tells the save item what changed: 1 restores strength, 2
                    // restores energy, 3 adds experience, 4 raises base strength and 5 raises base
                    // energy. newVal is the resulting value.
                    if (mode == 2) { general.BaseStrength += add; upgradeType = 4; newVal = general.BaseStrength; }
                    else { general.CurrStrength = Math.Min(general.Strength, strength + add); upgradeType = 1; newVal = general.CurrStrengthSave; }
                }
                else if (target == 2)
                {
                    // Energy follows the same pattern as strength, using the general's full Energy
                    // for percentages and as the cap on restores.
                    int add = percent ? general.Energy * amount / 100 : amount;
                    if (mode == 2) { general.BaseEnergy += add; upgradeType = 5; newVal = general.BaseEnergy; }
                    else { general.CurrEnergy = Math.Min(general.Energy, energy + add); upgradeType = 2; newVal = general.CurrEnergySave; }
                }
                else
                {
                    // The product is taken in long so a large UpgradeExp times the amount cannot
                    // overflow int. It is then limited to int.MaxValue before going through
                    // TopExp.
                    long add = percent ? (long)general.UpgradeExp * amount / 100 : amount;
                    general.CurrExp += general.TopExp((int)Math.Min(add, int.MaxValue));
                    upgradeType = 3;
                    newVal = general.CurrExp;
                }
                // The item records the change type and new value. For any type except experience,
                // the whole row is saved as well, under a job name marking it as the time save,
                // since LastSaveCurrTime was reset above.
                PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralUseCimeliaItem(city, general, upgradeType, newVal, OnSaveGeneralJobFinish, new object[] { "SaveGeneralUseCimelia", general.Name }, true));
                if (upgradeType != 3)
                    SaveGeneralWhole(city, general, "SaveGeneralUseCimeliaTime");
            }
            // The reply reports the consumed count for both goods classes.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralUseCimeliaOK(cityID, ConvertGeneralInfo(general), cimeliaID, consumeNum));
        }

        /// <summary>
        /// A treasure (Cimelia, Data1 = devotion gained) given to the general.
        /// </summary>
        public void OnGeneralLargess(int cityID, string generalName, int largessID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            GoodsInfo goods = GoodsManager.Instance.GetGoods(largessID);
            if (err.ErrCode == 0)
            {
                // Only Cimelia goods are accepted, and a general at devotion 100 or more is
                // refused before any goods is taken.
                if (goods == null || goods.GoodsClass != EnumGoodsClass.Cimelia)
                    err = GeneralErr(7, "Not a treasure");
                else if (general.Devotion >= 100)
                    err = GeneralErr(4, "Devotion is full");
                else
                    err = ConsumeGeneralGoods(player, largessID, 1, general.Name);
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralLargessFail(err.ErrCode, err.ErrMsg, cityID, generalName, largessID));
                return;
            }
            // Devotion rises by Data1 but never above 100. Example: devotion 95 with Data1 10 ends
            // at 100.
            general.Devotion = Math.Min(100, general.Devotion + HTBaseFunc.StringToInt32(goods.Data1));
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralLargessCimeliaItem(city, general, OnSaveGeneralJobFinish, new object[] { "SaveGeneralLargess", general.Name }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralLargessOK(cityID, ConvertGeneralInfo(general), largessID, 1, ""));
        }

        public void OnGeneralAllotSoldier(int cityID, string generalName, int leadSoldierID, int leadSoldierNum, bool autoSupplySoldier, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            // An id of 0 or less means the general will lead no soldiers, and then soldier is
            // null.
            SoldierInfo soldier = leadSoldierID > 0 ? SoldierInfoManager.Instance.GetItem(leadSoldierID) : null;
            if (err.ErrCode == 0)
            {
                CitySoldierInfo held = soldier != null ? city.GetHoldedSoldier(leadSoldierID) : null;
                // Soldiers available are those the city holds of the type plus those the general
                // already leads of the same type. Example: the city holds 100 spearmen and he
                // leads 50 spearmen, so he may take up to 150.
                int available = (held != null ? held.Num : 0)
                    + (general.LeadSoldier != null && general.LeadSoldier.SoldierID == leadSoldierID ? general.LeadSoldierNum : 0);
                // A count above 0 needs a known soldier type. The command limit divides the
                // general's Command by the type's Population, with Population treated as at least
                // 1. Example: Command 300 and Population 2 allow 150.
                if (!IsGeneralFree(general))
                    err = GeneralErr(4, "The general is busy");
                else if (leadSoldierNum < 0 || (leadSoldierNum > 0 && soldier == null))
                    err = GeneralErr(6, "Bad soldier");
                else if (leadSoldierNum > available)
                    err = GeneralErr(5, "Not enough soldiers in the city");
                else if (soldier != null && leadSoldierNum > general.Command / Math.Max(1, soldier.Population))
                    err = GeneralErr(5, "More soldiers than the general can lead");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralAllotSoldierFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // The soldiers he leads go back to the city, then he takes the new ones.
            CitySoldierInfo lastCitySoldier = null;
            // His current soldiers are returned first. When the city has no entry for that type
            // any more, a new entry is created and added, so the soldiers are not lost. This also
            // makes the lookup below find an entry when he keeps the same type and the city held
            // none of it.
            if (general.LeadSoldier != null)
            {
                lastCitySoldier = city.GetHoldedSoldier(general.LeadSoldier.SoldierID);
                if (lastCitySoldier == null)
                {
                    lastCitySoldier = new CitySoldierInfo();
                    lastCitySoldier.City = city;
                    lastCitySoldier.SoldierItem = general.LeadSoldier;
                    city.AddHoldedSoldier(lastCitySoldier);
                }
                // Example: he led 50 spearmen and the city held 100, so the city now holds 150
                // before the new count is taken.
                lastCitySoldier.Num += general.LeadSoldierNum;
            }
            CitySoldierInfo citySoldier = null;
            // A count of 0, or no soldier type, leaves him leading nothing, while the returned
            // soldiers stay in the city.
            if (soldier != null && leadSoldierNum > 0)
            {
                citySoldier = city.GetHoldedSoldier(leadSoldierID);
                citySoldier.Num -= leadSoldierNum;
                general.LeadSoldier = soldier;
                general.LeadSoldierNum = leadSoldierNum;
            }
            else
            {
                general.LeadSoldier = null;
                general.LeadSoldierNum = 0;
            }
            // The auto-supply choice is stored as 1 or 0.
            general.AutoSupplySoldier = autoSupplySoldier ? 1 : 0;
            // One save carries the general and both city entries. Either entry may be null: the
            // returned one when he led nothing, and the taken one when he now leads nothing.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralAllotSoldierItem(city, general, lastCitySoldier, citySoldier, OnSaveGeneralJobFinish, new object[] { "SaveGeneralAllotSoldier", general.Name }, true));
            OperateManager.Instance.AddOperate(player.UserID, "AllotSoldier", "AllotSoldier", general.Name);
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralAllotSoldierOK(cityID, general.Name, general.LeadSoldier != null ? general.LeadSoldier.SoldierID : 0,
                general.LeadSoldierNum, autoSupplySoldier, lastCitySoldier != null ? lastCitySoldier.SoldierItem.SoldierID : 0,
                lastCitySoldier != null ? lastCitySoldier.Num : 0, citySoldier != null ? citySoldier.Num : 0));
        }

        /// <summary>
        /// Shares the soldiers of an army in the elfland among its generals: every soldier type
        /// keeps its total, and no general leads more than his command allows.
        /// </summary>
        public void OnGeneralAllotSoldierElfland(string ArmyID, AlloSolderInfoList infoList, short sessionID)
        {
            // The army is found by id, with null treated as an empty id. The fail reply's city id
            // is 0 when the army or its city is unknown.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            ArmyInfo army = ArmyManager.Instance.GetArmy(ArmyID ?? "");
            ErrInfo err = new ErrInfo();
            int cityID = army != null && army.City != null ? army.City.CityID : 0;
            Dictionary<string, ArmyGeneralLeadInfo> leads = new Dictionary<string, ArmyGeneralLeadInfo>();
            // The army must belong to this player's emperor through its city and must have a lead
            // list.
            if (player == null || player.Emperor == null)
                err = GeneralErr(1, StringConfig.Instance.GetString("127"));
            else if (army == null || army.City == null || army.City.Emperor == null || army.City.Emperor.UserID != player.UserID || army.GeneralLeadList == null)
                err = GeneralErr(2, "Not your army");
            else if (infoList == null || infoList.Count == 0)
                err = GeneralErr(6, "Nothing to allot");
            else
            {
                // total starts as, for each soldier type, how many soldiers the army's generals
                // lead now, counted by lead.Num under the type the general leads.
                Dictionary<int, int> total = new Dictionary<int, int>();
                foreach (ArmyGeneralLeadInfo lead in army.GeneralLeadList.Values)
                {
                    // leads maps each general of the army by name, for the checks and for applying
                    // the allotment.
                    leads[lead.General.Name] = lead;
                    int id = lead.General.LeadSoldier != null ? lead.General.LeadSoldier.SoldierID : 0;
                    if (id > 0) total[id] = (total.ContainsKey(id) ? total[id] : 0) + lead.Num;
                }
                foreach (AlloSolderInfo info in infoList)
                {
                    SoldierInfo soldier = SoldierInfoManager.Instance.GetItem(info.leadSoldierID);
                    // Each entry must name a general of this army, a known soldier type and a
                    // count from 0 up to that general's command limit. The first bad entry stops
                    // the loop.
                    if (!leads.ContainsKey(info.generalName ?? "") || soldier == null || info.leadSoldierNum < 0
                        || info.leadSoldierNum > leads[info.generalName].General.Command / Math.Max(1, soldier.Population))
                    {
                        err = GeneralErr(6, "Bad allotment");
                        break;
                    }
                    int id = info.leadSoldierID;
                    // Each entry's count is taken off the total of its type, adding a negative
                    // total for a type the army does not lead yet.
                    total[id] = (total.ContainsKey(id) ? total[id] : 0) - info.leadSoldierNum;
                }
                // Generals not named keep what they lead.
                if (err.ErrCode == 0)
                    foreach (ArmyGeneralLeadInfo lead in leads.Values)
                    {
                        // A general is named when any entry carries his name. Unnamed ones keep
                        // their soldiers, so their counts are subtracted too.
                        bool named = false;
                        foreach (AlloSolderInfo info in infoList) if (info.generalName == lead.General.Name) named = true;
                        if (!named && lead.General.LeadSoldier != null)
                            total[lead.General.LeadSoldier.SoldierID] -= lead.Num;
                    }
                // Every type must come to exactly zero. Example: A leads 100 spearmen and B 50.
                // Entries A 70 and B 80 give 150 - 150 = 0 and pass, while B 90 leaves -10 and
                // fails. Moving A from spearmen to horsemen leaves spearmen at 100 and horsemen at
                // -100, and fails.
                if (err.ErrCode == 0)
                    foreach (int left in total.Values)
                        if (left != 0) err = GeneralErr(5, "The soldiers do not add up");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralAllotSoldierElflandFail(err.ErrCode, err.ErrMsg, cityID));
                return;
            }
            // Each entry is applied to the army lead (count and expected soldier type) and to the
            // general himself, and each lead gets its own save.
            ArrayList generalList = new ArrayList();
            foreach (AlloSolderInfo info in infoList)
            {
                ArmyGeneralLeadInfo lead = leads[info.generalName];
                SoldierInfo soldier = SoldierInfoManager.Instance.GetItem(info.leadSoldierID);
                lead.Num = info.leadSoldierNum;
                lead.ExpectLeadSoldier = soldier;
                lead.General.LeadSoldier = soldier;
                lead.General.LeadSoldierNum = info.leadSoldierNum;
                generalList.Add(lead.General);
                PushGeneralSave(DbAccessItemGen.Instance.GenSaveArmyGeneralInfoItem(army.ArmyID, lead, OnSaveGeneralJobFinish, new object[] { "SaveElflandArmyGeneral", lead.General.Name }, true));
            }
            // A final adjustment save passes the city, an empty first list and the changed
            // generals.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, new ArrayList(), generalList, OnSaveGeneralJobFinish, new object[] { "SaveElflandAllotSoldier", army.ArmyID }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralAllotSoldierElflandOK(army.ArmyID));
        }
        #endregion
        #region 装备
        public void OnGeneralEquip(int cityID, string generalName, int equipUniqueID, byte equipPos, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            PlayerBagEquipInfo bagEquip = null;
            if (err.ErrCode == 0)
            {
                // The piece must be in the player's bag, and the general must be free and have
                // reached its need level. Profession type 9 fits every profession. The requested
                // position must equal the piece's own part.
                bagEquip = player.GetBagEquip(equipUniqueID);
                if (bagEquip == null)
                    err = GeneralErr(7, StringConfig.Instance.GetString("418"));
                else if (!IsGeneralFree(general))
                    err = GeneralErr(4, "The general is busy");
                else if (bagEquip.EquipNeedLevel > general.Level)
                    err = GeneralErr(4, "Level too low for this equipment");
                else if (bagEquip.EquipProfessionType != 9 && bagEquip.EquipProfessionType != general.ProfessionType)
                    err = GeneralErr(4, "Wrong profession for this equipment");
                else if (equipPos != bagEquip.EquipPart)
                    err = GeneralErr(6, "Wrong position for this equipment");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralEquipFail(err.ErrCode, err.ErrMsg, cityID, generalName, equipUniqueID, equipPos));
                return;
            }
            // The piece in that position, if any, goes back to the bag in the same save.
            GeneralEquipInfo oldEquip = general.GetEquipByPos(equipPos);
            // The new general piece is built from the bag piece at the requested position before
            // the bag piece is removed.
            GeneralEquipInfo newEquip = ToGeneralEquip(bagEquip, equipPos);
            // The save is queued with the new piece and the old one (null when the slot was empty)
            // before memory changes, and the bag and general are then changed to match it.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralEquipItem(city, general, newEquip, oldEquip, OnSaveGeneralJobFinish, new object[] { "SaveGeneralEquip", equipUniqueID }, true));
            player.DelBagEquip(equipUniqueID);
            if (oldEquip != null)
            {
                // The old piece leaves the general before the new one is added, so the position is
                // free when AddEquip runs. The old piece goes back to the bag as a bag piece.
                general.DelEquip(oldEquip.EquipUniqueID);
                player.AddBagEquip(ToBagEquip(oldEquip));
            }
            general.AddEquip(newEquip);
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralEquipOK(cityID, ConvertGeneralInfo(general), ConvertGeneralEquipInfo(newEquip)));
        }

        public void OnGeneralUnEquip(int cityID, string generalName, int equipUniqueID, byte equipPos, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            GeneralEquipInfo equip = null;
            if (err.ErrCode == 0)
            {
                // The piece is found on the general by its unique id. The client's equipPos is
                // only echoed in the fail reply, while the OK reply uses the piece's own position.
                equip = general.GetEquip(equipUniqueID);
                if (equip == null)
                    err = GeneralErr(7, "No such equipment on the general");
                else if (!IsGeneralFree(general))
                    err = GeneralErr(4, "The general is busy");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralUnEquipFail(err.ErrCode, err.ErrMsg, cityID, generalName, equipUniqueID, equipPos));
                return;
            }
            // The save is queued with no new piece and this piece as the old one, the same form
            // used when firing a general.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralEquipItem(city, general, null, equip, OnSaveGeneralJobFinish, new object[] { "SaveGeneralUnEquip", equipUniqueID }, true));
            general.DelEquip(equipUniqueID);
            PlayerBagEquipInfo bagEquip = ToBagEquip(equip);
            player.AddBagEquip(bagEquip);
            // The reply carries the general, the piece in its bag form and the position it left.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralUnEquipOK(cityID, ConvertGeneralInfo(general), ConvertGeneralBagEquip(bagEquip), (byte)equip.EquipPos));
        }

        /// <summary>
        /// Saves forge level and gems of an equipment in the bag.
        /// </summary>
        private void SaveBagEquipForge(int userID, PlayerBagEquipInfo equip, string job)
        {
            // Saves the forge level and the three gems directly through a stored procedure keyed
            // by user and unique id. The forge level is passed as tinyint.
            ArrayList paramList = new ArrayList();
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipUniqueID", "int", equip.EquipUniqueID, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_forgeLevel", "tinyint", equip.ForgeLevel, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_holeGem1", "int", equip.HoleGem1, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_holeGem2", "int", equip.HoleGem2, false));
            paramList.Add(DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_holeGem3", "int", equip.HoleGem3, false));
            PushGeneralSave(new DbAccessItem("xsp_SaveBagEquipForge", paramList, OnSaveGeneralJobFinish, new object[] { job, equip.EquipUniqueID }, true));
        }

        /// <summary>
        /// Sets up to three gems in the open holes of an equipment in the bag. The success rate is
        /// EquipInlaySuccRate; rune 1 (forging material kind 3) makes it sure, rune 2 (kind 4)
        /// keeps the gems on a failure.
        /// </summary>
        public void OnBagEquipInlayGem(int equipUniqueID, int inlayGemID1, int inlayGemID2, int inlayGemID3, bool useRune1, bool useRune2, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            ErrInfo err = new ErrInfo();
            PlayerBagEquipInfo equip = null;
            PlayerBagGoodsInfo rune1 = null, rune2 = null;
            // Entry i of gems is for hole i + 1. A value of 0 or less leaves that hole untouched.
            int[] gems = new int[] { inlayGemID1, inlayGemID2, inlayGemID3 };
            if (player == null || player.Emperor == null)
                err = GeneralErr(1, StringConfig.Instance.GetString("127"));
            else if ((equip = player.GetBagEquip(equipUniqueID)) == null)
                err = GeneralErr(7, StringConfig.Instance.GetString("418"));
            else
            {
                // Hole i is open when i is below CurrHoleNum and empty when it holds 0. Example:
                // with CurrHoleNum 2, a gem for the third hole (i = 2) is refused.
                int[] holes = new int[] { equip.HoleGem1, equip.HoleGem2, equip.HoleGem3 };
                Dictionary<int, int> need = new Dictionary<int, int>();
                for (int i = 0; i < 3 && err.ErrCode == 0; i++)
                {
                    if (gems[i] <= 0) continue;
                    GoodsInfo gem = GoodsManager.Instance.GetGoods(gems[i]);
                    if (i >= equip.CurrHoleNum || holes[i] != 0)
                        err = GeneralErr(4, "The hole is closed or taken");
                    else if (gem == null || gem.GoodsClass != EnumGoodsClass.EquipGem)
                        err = GeneralErr(7, "Not a gem");
                    // need counts how many of each gem id are wanted, so the same gem in two holes
                    // needs two in the bag.
                    need[gems[i]] = (need.ContainsKey(gems[i]) ? need[gems[i]] : 0) + 1;
                }
                // Giving no gem at all is refused with code 6.
                if (err.ErrCode == 0 && need.Count == 0)
                    err = GeneralErr(6, "No gem given");
                if (err.ErrCode == 0)
                    foreach (KeyValuePair<int, int> kv in need)
                    {
                        PlayerBagGoodsInfo bagGoods = player.GetBagGoods(kv.Key);
                        if (bagGoods == null || bagGoods.Num < kv.Value)
                            err = GeneralErr(5, StringConfig.Instance.GetString("414"));
                    }
                // Runes are looked up only when requested. Rune 1 is forging material kind 3 and
                // rune 2 is kind 4, and either missing refuses the request.
                if (err.ErrCode == 0 && useRune1 && (rune1 = FindBagGoodsOfKind(player, EnumGoodsClass.ForgingMaterial, 3)) == null)
                    err = GeneralErr(5, "No rune");
                if (err.ErrCode == 0 && useRune2 && (rune2 = FindBagGoodsOfKind(player, EnumGoodsClass.ForgingMaterial, 4)) == null)
                    err = GeneralErr(5, "No rune");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnBagEquipInlayGemFail(err.ErrCode, err.ErrMsg, equipUniqueID, inlayGemID1, inlayGemID2, inlayGemID3, useRune1, useRune2));
                return;
            }
            // Rune 1 makes success certain. Otherwise a draw from 0 to 99 must be below the
            // configured rate, so a rate of 70 succeeds in 70 of 100 draws.
            bool succ = useRune1 || _rdm.Next(0, 100) < ConfigInfo.Instance.EquipInlaySuccRate;
            PtIntList consumeList = new PtIntList();
            PtIntList receiveList = new PtIntList();
            // The runes used are consumed whether or not the inlay succeeds.
            if (rune1 != null) { ConsumeGeneralGoods(player, rune1.GoodsID, 1, equipUniqueID.ToString()); consumeList.Add(rune1.GoodsID); }
            if (rune2 != null) { ConsumeGeneralGoods(player, rune2.GoodsID, 1, equipUniqueID.ToString()); consumeList.Add(rune2.GoodsID); }
            for (int i = 0; i < 3; i++)
            {
                if (gems[i] <= 0) continue;
                // Gems are consumed on success, and on failure too unless rune 2 was used. With
                // rune 2 a failure leaves the gems in the bag and out of consumeList.
                if (succ || rune2 == null)
                {
                    ConsumeGeneralGoods(player, gems[i], 1, equipUniqueID.ToString());
                    consumeList.Add(gems[i]);
                }
                // Gems are set into their holes only on success, and receiveList reports the ones
                // placed.
                if (!succ) continue;
                if (i == 0) equip.HoleGem1 = gems[i];
                else if (i == 1) equip.HoleGem2 = gems[i];
                else equip.HoleGem3 = gems[i];
                receiveList.Add(gems[i]);
            }
            // A failure changes nothing on the piece, so only a success is saved.
            if (succ)
                SaveBagEquipForge(player.UserID, equip, "SaveBagEquipInlayGem");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnBagEquipInlayGemOK(succ, ConvertGeneralBagEquip(equip), consumeList, receiveList));
        }

        public void OnRepairGeneralEquip(int cityID, string generalName, int equipUniqueID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            GeneralEquipInfo equip = null;
            if (err.ErrCode == 0)
            {
                // Repair needs a piece on the general whose Endure is below CurrMaxEndure, and
                // enough city gold for its RepairNeedGold.
                equip = general.GetEquip(equipUniqueID);
                if (equip == null)
                    err = GeneralErr(7, "No such equipment on the general");
                else if (equip.Endure >= equip.CurrMaxEndure)
                    err = GeneralErr(4, "Nothing to repair");
                else if (city.BaseInfo.Gold < equip.RepairNeedGold)
                    err = GeneralErr(5, "Not enough gold");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRepairGeneralEquipFail(err.ErrCode, err.ErrMsg, cityID, generalName, equipUniqueID));
                return;
            }
            // The gold comes off the city, and Endure is raised to CurrMaxEndure, not to the full
            // EquipEndure, which only a revamp restores.
            city.BaseInfo.Gold -= equip.RepairNeedGold;
            equip.Endure = equip.CurrMaxEndure;
            // The general's equipment endurance and the city gold are saved as two items.
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(city, general, OnSaveGeneralJobFinish, new object[] { "SaveRepairGeneralEquip", general.Name }, true));
            SaveGeneralCityGold(city, "SaveRepairGeneralEquipGold");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRepairGeneralEquipOK(cityID, general.Name, ConvertGeneralInfo(general), ConvertGeneralEquipInfo(equip)));
        }

        public void OnRepairAllGeneralEquip(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            ArrayList worn = new ArrayList();
            int gold = 0;
            if (err.ErrCode == 0)
            {
                // Collects every worn piece and sums the gold. Example: two worn pieces costing 30
                // and 20 gold need 50.
                worn = GetWornEquips(general, false, out gold);
                if (worn.Count == 0)
                    err = GeneralErr(4, "Nothing to repair");
                else if (city.BaseInfo.Gold < gold)
                    err = GeneralErr(5, "Not enough gold");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRepairAllGeneralEquipFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            // The summed gold is taken once. Each listed piece is mended and added to the reply
            // list, and one endurance save covers them all.
            city.BaseInfo.Gold -= gold;
            PtGeneralEquipList list = new PtGeneralEquipList();
            foreach (GeneralEquipInfo equip in worn)
            {
                equip.Endure = equip.CurrMaxEndure;
                list.Add(ConvertGeneralEquipInfo(equip));
            }
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(city, general, OnSaveGeneralJobFinish, new object[] { "SaveRepairAllGeneralEquip", general.Name }, true));
            SaveGeneralCityGold(city, "SaveRepairAllGeneralEquipGold");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRepairAllGeneralEquipOK(cityID, general.Name, ConvertGeneralInfo(general), list));
        }

        /// <summary>
        /// Revamping brings the worn-down top endurance of a piece back to its full value, for
        /// RevampNeedMoney of the player's money per piece.
        /// </summary>
        public void OnRevampGeneralEquip(int cityID, string generalName, int equipUniqueID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            GeneralEquipInfo equip = null;
            if (err.ErrCode == 0)
            {
                // Revamping needs a piece whose CurrMaxEndure is below EquipEndure and enough
                // player money, not city gold.
                equip = general.GetEquip(equipUniqueID);
                if (equip == null)
                    err = GeneralErr(7, "No such equipment on the general");
                else if (equip.CurrMaxEndure >= equip.EquipEndure)
                    err = GeneralErr(4, "Nothing to revamp");
                else if (player.Money < equip.RevampNeedMoney)
                    err = GeneralErr(5, "Not enough money");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRevampGeneralEquipFail(err.ErrCode, err.ErrMsg, cityID, generalName, equipUniqueID));
                return;
            }
            // The price is kept in money so the reply can report the amount spent.
            int money = equip.RevampNeedMoney;
            ConsumeGeneralMoney(player, money, "SaveRevampGeneralEquipMoney");
            // Only the top endurance is restored, and the current Endure is left as it was.
            equip.CurrMaxEndure = equip.EquipEndure;
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralEquipItem(city, general, equip, null, OnSaveGeneralJobFinish, new object[] { "SaveRevampGeneralEquip", equip.EquipUniqueID }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRevampGeneralEquipOK(cityID, general.Name, ConvertGeneralInfo(general), ConvertGeneralEquipInfo(equip), money));
        }

        /// <summary>
        /// The general's pieces worn below their top endurance (revamp: whose top endurance is
        /// worn below the full value) and what mending them all costs (gold, or money to revamp).
        /// </summary>
        private static ArrayList GetWornEquips(GeneralInfo general, bool revamp, out int cost)
        {
            // The revamp flag picks both the test and the price. Example: a piece at Endure 40,
            // CurrMaxEndure 80 and EquipEndure 100 is worn for a repair (RepairNeedGold) and also
            // for a revamp (RevampNeedMoney).
            ArrayList worn = new ArrayList();
            cost = 0;
            if (general.EquipList != null)
                foreach (GeneralEquipInfo equip in general.EquipList.Values)
                    if (revamp ? equip.CurrMaxEndure < equip.EquipEndure : equip.Endure < equip.CurrMaxEndure)
                    {
                        worn.Add(equip);
                        cost += revamp ? equip.RevampNeedMoney : equip.RepairNeedGold;
                    }
            return worn;
        }

        public void OnRevampAllGeneralEquip(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            ArrayList worn = new ArrayList();
            int money = 0;
            if (err.ErrCode == 0)
            {
                // The summed money is taken once with one money save, then each piece gets its own
                // equipment save in the loop.
                worn = GetWornEquips(general, true, out money);
                if (worn.Count == 0)
                    err = GeneralErr(4, "Nothing to revamp");
                else if (player.Money < money)
                    err = GeneralErr(5, "Not enough money");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRevampAllGeneralEquipFail(err.ErrCode, err.ErrMsg, cityID, generalName));
                return;
            }
            ConsumeGeneralMoney(player, money, "SaveRevampAllGeneralEquipMoney");
            PtGeneralEquipList list = new PtGeneralEquipList();
            foreach (GeneralEquipInfo equip in worn)
            {
                equip.CurrMaxEndure = equip.EquipEndure;
                PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralEquipItem(city, general, equip, null, OnSaveGeneralJobFinish, new object[] { "SaveRevampAllGeneralEquip", equip.EquipUniqueID }, true));
                list.Add(ConvertGeneralEquipInfo(equip));
            }
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRevampAllGeneralEquipOK(cityID, general.Name, ConvertGeneralInfo(general), list, money));
        }

        /// <summary>
        /// Forges an equipment in the bag one level up with normal (forging material kind 1, up to
        /// level 4) or advanced (kind 2) material; the rate comes from the config tables by forge
        /// level and material count. A failure from level 4 on takes a level off unless rune 1
        /// (kind 3) is used; from level 7 on it breaks the piece one time in ten unless rune 2
        /// (kind 4) is used; rune 3 (kind 5) adds 10 to the rate.
        /// </summary>
        public void OnBagEquipForging(int equipUniqueID, int normalMaterialNum, int advanceMaterialNum, bool useRune1, bool useRune2, bool useRune3, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            ErrInfo err = new ErrInfo();
            PlayerBagEquipInfo equip = null;
            PlayerBagGoodsInfo material = null;
            PlayerBagGoodsInfo[] runes = new PlayerBagGoodsInfo[3];
            bool[] useRunes = new bool[] { useRune1, useRune2, useRune3 };
            // Advanced material is chosen whenever advanceMaterialNum is above 0. Giving both
            // kinds, or a count outside 1 to 6, is refused.
            bool advance = advanceMaterialNum > 0;
            int num = advance ? advanceMaterialNum : normalMaterialNum;
            int rate = 0;
            if (player == null || player.Emperor == null)
                err = GeneralErr(1, StringConfig.Instance.GetString("127"));
            else if ((equip = player.GetBagEquip(equipUniqueID)) == null)
                err = GeneralErr(7, StringConfig.Instance.GetString("418"));
            else if ((normalMaterialNum > 0 && advanceMaterialNum > 0) || num < 1 || num > 6)
                err = GeneralErr(6, "Bad material count");
            else if (equip.ForgeLevel >= equip.MaxForgeLevel)
                err = GeneralErr(4, "Top forge level reached");
            else
            {
                // The table rows are forge levels and the columns are material counts. A forge
                // level at or beyond the table's row count is refused for that material.
                int[,] rates = advance ? ConfigInfo.Instance.EquipForgingAdvanceMaterialSuccRateArr : ConfigInfo.Instance.EquipForgingNormalMaterialSuccRateArr;
                if (equip.ForgeLevel >= rates.GetLength(0))
                    err = GeneralErr(4, "This material cannot forge so high");
                else
                {
                    // Example: ForgeLevel 2 with 3 materials reads rates[2, 2]. With only 4
                    // columns, 6 materials read the last column, rates[level, 3].
                    rate = rates[equip.ForgeLevel, Math.Min(num, rates.GetLength(1)) - 1];
                    // All materials must come from one bag stack of the right kind: kind 2 for
                    // advanced, kind 1 for normal. That stack must hold at least num.
                    material = FindBagGoodsOfKind(player, EnumGoodsClass.ForgingMaterial, advance ? 2 : 1);
                    if (material == null || material.Num < num)
                        err = GeneralErr(5, "Not enough material");
                    // Runes 1 to 3 are forging material kinds 3, 4 and 5, looked up only when
                    // asked for.
                    for (int i = 0; i < 3 && err.ErrCode == 0; i++)
                        if (useRunes[i] && (runes[i] = FindBagGoodsOfKind(player, EnumGoodsClass.ForgingMaterial, 3 + i)) == null)
                            err = GeneralErr(5, "No rune");
                }
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnBagEquipForgingFail(err.ErrCode, err.ErrMsg, equipUniqueID, normalMaterialNum, advanceMaterialNum, useRune1, useRune2, useRune3));
                return;
            }
            PtIntList consumeList = new PtIntList();
            // Material and runes are consumed before the roll, so they are spent whatever the
            // outcome.
            ConsumeGeneralGoods(player, material.GoodsID, num, equipUniqueID.ToString());
            consumeList.Add(material.GoodsID);
            foreach (PlayerBagGoodsInfo rune in runes)
                if (rune != null)
                {
                    ConsumeGeneralGoods(player, rune.GoodsID, 1, equipUniqueID.ToString());
                    consumeList.Add(rune.GoodsID);
                }
            // Rune 3 adds 10 after the table lookup. Example: a table rate of 45 becomes 55, so
            // draws 0 to 54 succeed.
            if (runes[2] != null) rate += 10;
            bool succ = _rdm.Next(0, 100) < rate;
            bool degrade = false, miss = false;
            // Failures are tested in order. Example: at ForgeLevel 8 without runes, a failure
            // breaks the piece when the draw from 0 to 9 is 0, and otherwise drops it to 7. At
            // level 5 with rune 1, a failure changes nothing.
            if (succ)
                equip.ForgeLevel++;
            else if (equip.ForgeLevel >= 7 && runes[1] == null && _rdm.Next(0, 10) == 0)
                miss = true;
            else if (equip.ForgeLevel >= 4 && runes[0] == null)
            {
                degrade = true;
                // CurrHoleNum is read after the level drops, so the holes checked are those of the
                // new level.
                equip.ForgeLevel--;
                // A hole that closes loses its gem.
                if (equip.CurrHoleNum < 3) equip.HoleGem3 = 0;
                if (equip.CurrHoleNum < 2) equip.HoleGem2 = 0;
                if (equip.CurrHoleNum < 1) equip.HoleGem1 = 0;
            }
            if (miss)
            {
                // A broken piece is written as consumed from the bag and removed from it. The
                // reply still describes the piece as it was.
                PushGeneralSave(DbAccessItemGen.Instance.GenConsumeBagEquipItem(player.UserID, equip, GetTime(), "Forging", 0, OnSaveGeneralJobFinish, new object[] { "SaveBagEquipForgingMiss", equipUniqueID }, true));
                player.DelBagEquip(equipUniqueID);
            }
            else if (succ || degrade)
                SaveBagEquipForge(player.UserID, equip, "SaveBagEquipForging");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnBagEquipForgingOK(succ, degrade, miss, ConvertGeneralBagEquip(equip), consumeList));
        }
        #endregion

        #region 炼气、投胎、转职
        /// <summary>
        /// The refine box of a general: one goods chest list per ten levels.
        /// </summary>
        private static int GeneralRefineBoxID(GeneralInfo general)
        {
            // Example: levels 1 to 10 give box 1, 11 to 20 give box 2, and level 25 gives (24 /
            // 10) + 1 = 3.
            return (general.Level - 1) / 10 + 1;
        }

        /// <summary>
        /// Refining spends all of a general's energy, which must be full, for one goods of his
        /// refine box.
        /// </summary>
        public void OnGeneralRefine(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            ArrayList box = null;
            if (err.ErrCode == 0)
            {
                // The box is chosen by the general's level. An empty or missing box, a busy
                // general, or energy that is zero or below full refuses the refine.
                box = GoodsChestListInfoManager.Instance.GetItem(GeneralRefineBoxID(general));
                if (box == null || box.Count == 0)
                    err = GeneralErr(7, "Nothing to refine at this level");
                else if (!IsGeneralFree(general))
                    err = GeneralErr(4, "The general is busy");
                else if (general.Energy <= 0 || general.CurrEnergy < general.Energy)
                    err = GeneralErr(5, "Energy is not full");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineFail(err.ErrCode, err.ErrMsg));
                return;
            }
            // One entry of the box is drawn with equal chance.
            GoodsChestListInfo gain = (GoodsChestListInfo)box[_rdm.Next(0, box.Count)];
            // The goods is received before the energy is spent, so a full bag leaves the general
            // unchanged. The bag's error code goes out raised by 10.
            err = ReceiptGeneralGain(player, gain);
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineFail(err.ErrCode + 10, err.ErrMsg));
                return;
            }
            // Strength is read before the regeneration clock restarts and written back after it,
            // so strength is kept, while energy goes to 0.
            int strength = general.CurrStrength;
            general.LastSaveCurrTime = GetTime();
            general.CurrStrength = strength;
            general.CurrEnergy = 0;
            SaveGeneralWhole(city, general, "SaveGeneralRefine");
            // The operation log entry written here is what OnGeneralRefineCheck looks for.
            OperateManager.Instance.AddOperate(player.UserID, "GeneralRefine", "GeneralRefine", general.Name);
            // The reply gives the gain as the goods name, "x" and the count.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineOK(gain.Goods.GoodsName + "x" + gain.Num, cityID, general.Name));
        }

        public void OnGeneralRefineGoodsList(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            ArrayList box = null;
            if (err.ErrCode == 0)
            {
                box = GoodsChestListInfoManager.Instance.GetItem(GeneralRefineBoxID(general));
                if (box == null || box.Count == 0)
                    err = GeneralErr(7, "Nothing to refine at this level");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineGoodsListFail(cityID, generalName, err.ErrCode));
                return;
            }
            // The ids are joined by commas in box order, and the box number is sent with them.
            string goodsIDs = "";
            foreach (GoodsChestListInfo item in box)
                goodsIDs += (goodsIDs == "" ? "" : ",") + item.Goods.GoodsID;
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineGoodsListOK(cityID, general.Name, GeneralRefineBoxID(general), goodsIDs));
        }

        /// <summary>
        /// The new-player guide asks whether one of the player's generals has refined.
        /// </summary>
        public void OnGeneralRefineCheck(string LoginName, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            // Codes: 1 is no player for the session, 2 is a login name that does not match the
            // session's player, and 4 is no refine in the operation log.
            if (player == null || player.LoginName != LoginName)
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineCheckFail(LoginName, player == null ? 1 : 2));
            else if (OperateManager.Instance.GetOperateLatestByClass(player.UserID, "GeneralRefine") == null)
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineCheckFail(LoginName, 4));
            else
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralRefineCheckOK(LoginName));
        }

        /// <summary>
        /// Rebirth in a furnace (metempsychosis config by furnace and level: Data1 success percent,
        /// Data2 GenGu gained, Data3 gold). The three ints are rune goods ids, 10 percent each. On
        /// success the general starts again at level 1 with his initial stats and more GenGu.
        /// </summary>
        public void OnGeneralMetempsychosis(int cityID, string generalName, int furnaceID, int useRune1, int useRune2, int useRune3, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            MetempsychosisCfgInfo cfg = null;
            int[] runes = new int[] { useRune1, useRune2, useRune3 };
            if (err.ErrCode == 0)
            {
                // The configuration is looked up by furnace and current level, so a furnace offers
                // rebirth only at the levels it lists.
                cfg = MetempsychosisCfgInfoManager.Instance.GetItem(furnaceID, general.Level);
                if (cfg == null)
                    err = GeneralErr(4, "No rebirth at this level in this furnace");
                else if (!IsGeneralFree(general))
                    err = GeneralErr(4, "The general is busy");
                else if (city.BaseInfo.Gold < (long)cfg.Data3)
                    err = GeneralErr(5, "Not enough gold");
                // Each rune id above 0 must be in the bag with at least one. A failed rune check
                // replaces only a success, so earlier errors stand.
                foreach (int rune in runes)
                    if (err.ErrCode == 0 && rune > 0 && (player.GetBagGoods(rune) == null || player.GetBagGoods(rune).Num <= 0))
                        err = GeneralErr(5, StringConfig.Instance.GetString("413"));
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralMetempsychosisFail(err.ErrCode, err.ErrMsg, cityID, generalName, furnaceID, useRune1, useRune2, useRune3));
                return;
            }
            PtIntList consumeList = new PtIntList();
            // Example: Data1 40 with two runes gives 60, so draws 0 to 59 out of 0 to 99 succeed.
            double rate = cfg.Data1;
            foreach (int rune in runes)
                if (rune > 0)
                {
                    ConsumeGeneralGoods(player, rune, 1, general.Name);
                    consumeList.Add(rune);
                    rate += 10;
                }
            // The runes and gold are taken and saved before the roll, so a failed rebirth still
            // costs them.
            city.BaseInfo.Gold -= (long)cfg.Data3;
            SaveGeneralCityGold(city, "SaveGeneralMetempsychosisGold");
            bool succ = _rdm.Next(0, 100) < rate;
            if (succ)
            {
                // A success resets level and experience and restores the initial stats. GenGu
                // rises by Data2 but never above 100. The rebirth count goes up by one, and
                // potential is left as it is.
                general.Level = 1;
                general.CurrExp = 0;
                general.GenGu = Math.Min(100, general.GenGu + (int)cfg.Data2);
                general.BaseInterior = general.InitInterior;
                general.BaseForce = general.InitForce;
                general.BaseBrains = general.InitBrains;
                general.LastLevel = 0;
                general.UpdDelExp = 0;
                general.UpdAddPotential = 0;
                general.MetempsychosisState++;
                SaveGeneralWhole(city, general, "SaveGeneralMetempsychosis");
            }
            // The reply is sent for both outcomes and carries the general and the consumed runes.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralMetempsychosisOK(succ, cityID, ConvertGeneralInfo(general), consumeList));
        }

        /// <summary>
        /// A general at the top level changes profession (type 0..2) and starts the next transform
        /// stage at level 1 with 30 more potential, for 100 gold per level.
        /// </summary>
        public void OnGeneralTransformWork(int cityID, string generalName, int type, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            if (err.ErrCode == 0)
            {
                // A profession type from 0 to 2 is accepted. At most two transforms are possible,
                // each only at the top level with a free general.
                if (type < 0 || type > 2)
                    err = GeneralErr(6, "Bad profession");
                else if (general.TransformWorkTimes >= 2)
                    err = GeneralErr(4, "No more transform");
                else if (general.Level < GeneralManager.Instance.GetGeneralMaxLevel())
                    err = GeneralErr(4, "Top level not reached");
                else if (!IsGeneralFree(general))
                    err = GeneralErr(4, "The general is busy");
                else if (city.BaseInfo.Gold < general.Level * 100)
                    err = GeneralErr(5, "Not enough gold");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralTransformWorkFail(err.ErrCode, cityID));
                return;
            }
            // Example: a level 60 general pays 6000 gold.
            int gold = general.Level * 100;
            city.BaseInfo.Gold -= gold;
            // The level before the transform is recorded, then the general starts his new stage at
            // level 1 with no experience.
            general.LevelBeforeTransformWork = general.Level;
            general.Level = 1;
            general.CurrExp = 0;
            general.ProfessionType = type;
            general.TransformWorkTimes++;
            // The 30 potential is added to the general's potential and also counted in the
            // transform tally.
            general.PotentialAddByTransformWork += 30;
            general.Potential += 30;
            general.LastLevel = 0;
            general.UpdDelExp = 0;
            general.UpdAddPotential = 0;
            // An empty skill table is created when none exists.
            if (general.CityGeneralSkillList == null)
                general.CityGeneralSkillList = new Hashtable();
            SaveGeneralWhole(city, general, "SaveGeneralTransformWork");
            SaveGeneralCityGold(city, "SaveGeneralTransformWorkGold");
            PtIntList consumeList = new PtIntList();
            // Unlike the other consume lists, which carry goods ids, this one carries the gold
            // amount.
            consumeList.Add(gold);
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralTransformWorkOK(cityID, ConvertGeneralInfo(general), consumeList));
        }
        #endregion
        #region 马厩与神仙地
        private PtBagEquipList ConvertStableHorses(PlayerCityInfo city)
        {
            PtBagEquipList list = new PtBagEquipList();
            // Each stable horse becomes a bag piece with no unique id and full endurance, only for
            // the reply.
            foreach (HorseInfo horse in city.HorseInStableList)
            {
                PlayerBagEquipInfo equip = new PlayerBagEquipInfo();
                equip.GoodsID = horse.GoodsId;
                equip.Goods = GoodsManager.Instance.GetGoods(horse.GoodsId);
                equip.CurrMaxEndure = equip.EquipEndure;
                equip.Endure = equip.CurrMaxEndure;
                equip.isTie = horse.isTie;
                list.Add(ConvertGeneralBagEquip(equip));
            }
            return list;
        }

        /// <summary>
        /// Shows the horses of the stable, refreshing them when the stable's wait is over; with
        /// useGoods the refresh comes at once for one unit of money.
        /// </summary>
        public void OnHorseInStable(int cityID, bool useGoods, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            int stableLevel = 0;
            if (err.ErrCode == 0)
            {
                // The stable level is the highest among the city's stables. Instant refresh needs
                // at least 1 money.
                stableLevel = city.GetManageBuildMaxLevel(EnumNamed.Stable);
                if (stableLevel <= 0)
                    err = GeneralErr(4, "No stable");
                else if (useGoods && player.Money < 1)
                    err = GeneralErr(5, "Not enough money");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnHorseInStableFail(err.ErrCode, cityID));
                return;
            }
            // The stable is refreshed when it is empty or when the horse manager allows it for
            // this level and last refresh. The money is taken only when a refresh happens with
            // useGoods, so a refused refresh only shows the current horses.
            if (city.HorseInStableList.Count == 0 || HorseManager.Instance.CheckCanReflash(stableLevel, city.LastReflashHorseStable, useGoods))
            {
                if (useGoods)
                    ConsumeGeneralMoney(player, 1, "SaveHorseInStableMoney");
                city.HorseInStableList = HorseManager.Instance.ReflashHorseInStable(stableLevel);
                city.LastReflashHorseStable = GetTime();
            }
            // The reply carries the horses and their count.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnHorseInStableOK(cityID, ConvertStableHorses(city), city.HorseInStableList.Count));
        }

        public void OnBuyHorseInStable(int cityID, int horseID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            HorseInfo horse = null;
            GoodsInfo goods = GoodsManager.Instance.GetGoods(horseID);
            if (err.ErrCode == 0)
            {
                // If several stable horses share the goods id, the last one in the list is the one
                // bought.
                foreach (HorseInfo h in city.HorseInStableList)
                    if (h.GoodsId == horseID) horse = h;
                if (horse == null || goods == null)
                    err = GeneralErr(7, "No such horse in the stable");
                else if (city.BaseInfo.Gold < goods.Price)
                    err = GeneralErr(5, "Not enough gold");
            }
            PlayerBagEquipInfo bagEquip = null;
            // The horse is received into the bag before the stable or gold change, so a bag
            // failure leaves both as they were.
            if (err.ErrCode == 0)
                err = player.AsyncReceiptBagEquip(horseID, 0, false, 0, 0, out bagEquip, true);
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnBuyHorseInStableFail(err.ErrCode, cityID));
                return;
            }
            // The horse leaves the stable, and its goods price comes off the city gold, which is
            // then saved.
            city.HorseInStableList.Remove(horse);
            city.BaseInfo.Gold -= goods.Price;
            SaveGeneralCityGold(city, "SaveBuyHorseInStableGold");
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnBuyHorseInStableOK(cityID, ConvertGeneralBagEquip(bagEquip)));
        }

        /// <summary>
        /// Gathers in an explored elfland once an hour: one goods of the chest list of the
        /// elfland's level goes to the bag, and the gathering time is saved with the exploration.
        /// </summary>
        public void OnReflashElflandField(int cityID, int elflandID, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            ErrInfo err = GetGeneralCity(sessionID, cityID, out player, out city);
            ElflandExploreInfo explore = null;
            ArrayList box = null;
            if (err.ErrCode == 0)
            {
                // The elfland must exist and be explored by this emperor. The chest list is chosen
                // by the elfland's level, and gathering is refused until an hour after the last
                // gathering time.
                ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(elflandID);
                explore = player.Emperor.GetElflandExplore(elflandID);
                box = elfland != null ? GoodsChestListInfoManager.Instance.GetItem(elfland.ElflandLevel) : null;
                if (elfland == null || explore == null)
                    err = GeneralErr(4, "Elfland not explored");
                else if (box == null || box.Count == 0)
                    err = GeneralErr(7, "Nothing to gather here");
                else if (explore.LastExploreTime.AddHours(1) > GetTime())
                    err = GeneralErr(4, "Gathered too recently");
            }
            GoodsChestListInfo gain = null;
            if (err.ErrCode == 0)
            {
                // One entry of the chest list is drawn with equal chance and received into the
                // bag.
                gain = (GoodsChestListInfo)box[_rdm.Next(0, box.Count)];
                err = ReceiptGeneralGain(player, gain);
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnReflashElflandFieldFail(err.ErrCode, cityID));
                return;
            }
            // The gathering time is stamped only after the goods was received, so a failed receipt
            // does not start the hour again.
            explore.LastExploreTime = GetTime();
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveElflandExploreInfoItem(city, explore, OnSaveGeneralJobFinish, new object[] { "SaveReflashElflandField", elflandID }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnReflashElflandFieldOK(cityID, elflandID, gain.Goods.GoodsID));
        }
        #endregion

        #region 缘分与潜力
        /// <summary>
        /// Potential a favour activation of the general needs: the first and the second have their
        /// own amounts, and there are no more after two (a favour skill counts as one).
        /// </summary>
        private static int GeneralFavorNeed(GeneralInfo general)
        {
            // Example: no skills need FirstFavorPotential, one skill needs SecondFavorPotential,
            // and two or more need 0, which OnGeneralFavor treats as not ready.
            int done = general.CityGeneralSkillList != null ? general.CityGeneralSkillList.Count : 0;
            if (done == 0) return ConfigInfo.Instance.FirstFavorPotential;
            if (done == 1) return ConfigInfo.Instance.SecondFavorPotential;
            return 0;
        }

        public void OnRequestGeneralFavorName(int cityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, cityID, generalName, out player, out city, out general);
            // A general without a favour name is refused with code 4.
            if (err.ErrCode == 0 && string.IsNullOrEmpty(general.FavorName))
                err = GeneralErr(4, "The general has no favour");
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestGeneralFavorNameFail(cityID, generalName, err.ErrCode));
                return;
            }
            // The reply sends the favour name, the potential truncated to an int and the potential
            // the next favour needs.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnRequestGeneralFavorNameOK(cityID, general.Name, general.FavorName, (int)general.Potential, GeneralFavorNeed(general)));
        }

        /// <summary>
        /// Once a day the emperor may turn a general whose favour is ready (a favour name and
        /// enough potential) into a lucky star: the potential is spent for a recommended skill.
        /// </summary>
        public void OnGeneralFavor(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            ErrInfo err = new ErrInfo();
            GeneralInfo general = null;
            SkillInfo skill = null;
            int need = 0;
            // An emperor whose NumFavor is already 1 or more is refused.
            if (player == null || player.Emperor == null)
                err = GeneralErr(1, StringConfig.Instance.GetString("127"));
            else if (player.Emperor.NumFavor >= 1)
                err = GeneralErr(4, "Favour already used today");
            else
            {
                // Every recruited general of every city is looked at, but only the first ready one
                // in city and general enumeration order is kept, with the potential he needs.
                if (player.Emperor.CityList != null)
                    foreach (PlayerCityInfo city in player.Emperor.CityList.Values)
                        foreach (GeneralInfo g in city.GeneralList.Values)
                        {
                            int n = GeneralFavorNeed(g);
                            if (general == null && !string.IsNullOrEmpty(g.FavorName) && n > 0 && g.Potential >= n)
                            {
                                general = g;
                                need = n;
                            }
                        }
                if (general == null)
                    err = GeneralErr(4, "No general is ready");
                else if ((skill = GeneralManager.Instance.GetRmdGeneralSkill(general)) == null)
                    err = GeneralErr(4, "No skill to learn");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralFavorFail(err.ErrCode, err.ErrMsg));
                return;
            }
            // The potential is spent, the skill taught and the count raised. The save receives the
            // skill string and the spent potential as a negative amount.
            general.Potential -= need;
            general.AddGeneralSkill(skill.SkillId);
            player.Emperor.NumFavor++;
            PushGeneralSave(DbAccessItemGen.Instance.GenSaveGeneralFavorItem(player.Emperor, general, GeneralSkillString(general), -need, OnSaveGeneralJobFinish, new object[] { "SaveGeneralFavor", general.Name }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralFavorOK(general.Name, ConvertGeneralInfo(general), skill.SkillName));
        }

        public void OnGeneralPotential(string generalName, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            PlayerCityInfo city = null;
            // The general is searched in all the emperor's cities, and the city where he was found
            // goes into the reply.
            GeneralInfo general = player != null && player.Emperor != null ? FindEmperorGeneral(player.Emperor, generalName, out city) : null;
            if (player == null || player.Emperor == null)
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralPotentialFail(1, StringConfig.Instance.GetString("127")));
            else if (general == null)
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralPotentialFail(3, "No such general"));
            else
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralPotentialOK(city.CityID, general.Name, ConvertGeneralInfo(general)));
        }

        /// <summary>
        /// The money a general's potential costs, one unit per ten levels, and the potential it
        /// buys (MoneyExchangePonRate tenths per unit).
        /// </summary>
        private static void GeneralMoneyExchange(GeneralInfo general, out int money, out int potential)
        {
            // Example: a level 25 general costs 25 / 10 + 1 = 3 money. With a rate of 15 that buys
            // 3 * 15 / 10 = 4 potential, since the division drops the fraction.
            money = general.Level / 10 + 1;
            potential = money * ConfigInfo.Instance.MoneyExchangePonRate / 10;
        }

        public void OnGeneralMoneyExchangePotential(int CityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, CityID, generalName, out player, out city, out general);
            int money = 0, potential = 0;
            if (err.ErrCode == 0)
            {
                GeneralMoneyExchange(general, out money, out potential);
                if (player.Money < money)
                    err = GeneralErr(5, "Not enough money");
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralMoneyExchangePotentialFail(CityID, generalName, err.ErrCode));
                return;
            }
            // The procedure takes the money and adds the potential together.
            player.Money -= money;
            // Both values change in memory, then one item records the exchange.
            general.Potential += potential;
            PushGeneralSave(DbAccessItemGen.Instance.GenDealMoneyExchangePotential(player.UserID, general.Name, money, potential, OnSaveGeneralJobFinish, new object[] { "DealMoneyExchangePotential", general.Name }, true));
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralMoneyExchangePotentialOK(CityID, general.Name, money, potential, ConvertGeneralInfo(general)));
        }

        public void OnGeneralExchangePotentialInfo(int CityID, string generalName, short sessionID)
        {
            PlayerInfo player;
            PlayerCityInfo city;
            GeneralInfo general;
            ErrInfo err = GetGeneralInCity(sessionID, CityID, generalName, out player, out city, out general);
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralExchangePotentialInfoFail(CityID, generalName, err.ErrCode));
                return;
            }
            int money, potential;
            GeneralMoneyExchange(general, out money, out potential);
            // Shows the same price and potential that an exchange would use now, without changing
            // anything.
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGeneralExchangePotentialInfoOK(CityID, general.Name, money, potential));
        }

        /// <summary>
        /// Any general of the world by name: his profession and skills.
        /// </summary>
        public void OnGetGeneralListInfo(string name, int Type, short sessionID)
        {
            // Any logged-in session may ask.
            if (PlayerManager.Instance.GetPlayer(sessionID) == null)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGetGeneralListInfoFail(name, 1));
                return;
            }
            // The general is looked up among all generals by name, not only the player's, and Type
            // is only echoed back.
            GeneralInfo general = GeneralManager.Instance.GetGeneral(name ?? "");
            if (general == null)
            {
                SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGetGeneralListInfoFail(name, 3));
                return;
            }
            PtGeneralSkillInfoList skills = new PtGeneralSkillInfoList();
            if (general.CityGeneralSkillList != null)
                foreach (SkillInfo skill in general.CityGeneralSkillList.Values)
                {
                    if (skill == null) continue;
                    PtGeneralSkillInfo pt = new PtGeneralSkillInfo();
                    pt.name = skill.SkillName;
                    pt.SkillID = skill.SkillId;
                    pt.Level = skill.Level;
                    pt.Describ = skill.Describ;
                    // Each skill's extra rate comes from the general manager by skill id.
                    pt.AddRate = GeneralManager.Instance.GetAddRateSkill(skill.SkillId);
                    skills.Add(pt);
                }
            SvSendMsg(sessionID, GeneralCallback.SendCallback.OnGetGeneralListInfoOK(general.Name, Type, general.ProfessionType, skills));
        }
        #endregion
    }
}
