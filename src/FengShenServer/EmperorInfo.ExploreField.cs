/*
 * Settles an army's field exploration when its timer fires. It first puts the army and the
 * explored field back to idle, both in memory and in the database. It then grants experience,
 * rolls an item drop, adds resources for long stays and may roll one random event, and files a
 * report for the army's emperor. ArmyExploreFieldFinish unpacks the city, a count and the army
 * from the timer payload. Each reward step appends an XML fragment to one report string, which is
 * wrapped and stored through ReportTable at the end. UpdateResource changes a city's gold or
 * resource balance and returns its own fragment, and EscapeSqlString prepares general names for
 * the final per-general update statements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using FengShenServer.Game;
using FengShenServer;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// 军队探索完成
        /// </summary>
        public void ArmyExploreFieldFinish(int times, long elapsed, long TimerID, object param)
        {
            // The timer payload must be an object array holding, in order, the city, the count and
            // the army. The count is later written as GatherHoldTime and used in the drop chance.
            // The times argument passed in by the timer is replaced by the payload's second
            // element.
            object[] temparray = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)temparray[0];
            times =  (int)temparray[1]; 
            ArmyInfo army = (ArmyInfo)temparray[2];
            // The explored map field is looked up by the army's target position. Its owner's
            // emperor is fetched here but is used only by the iType 4 events that add cumulate
            // effects, so those effects land on the field's owner rather than on the exploring
            // emperor.
            MapFieldInfo field = MapManager.Instance.GetField(army.TargetPos);
            EmperorInfo fieldOwner = EmperorManager.Instance.GetEmperor(field.OwnerID);
            // Generals who leave in the iType 4, CfgClass 9 event are collected here, so their
            // records can be saved after all events have been processed.
            ArrayList fledGenerals = new ArrayList();
            SvLogger.Debug("ArmyExploreFieldFinish Done: ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y);
            // The army and its city field go back to idle in memory before any reward is computed.
            // This means the refresh and army information sent to the player below are built from
            // the finished state.
            army.TaskTimerID = -1;
            army.Status = EnumArmyStatus.Residence;
            CityFieldInfo City_field = city.GetField(army.TargetPos);
            City_field.GatherStatus = EnumGatherStatus.Normal;

            // The field's gather status is written as 0 together with the army's work start time
            // and the payload count. The statement is only queued; it runs later, and
            // OnUpdateFieldStatesFinish receives the city and the army.
            string sql = "update cityfieldinfo set GatherStatus = 0, GatherStartTime = '{0}', GatherHoldTime = {1} where CityID = {2} and PosX = {3} and PosY = {4}";

            ArrayList arrayList = new ArrayList();
            // The start time is written as yyyy-MM-dd HH:mm:ss inside quotes; the count, city ID
            // and position are inserted as bare numbers.
            sql = string.Format(sql, army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"), times, city.CityID, army.TargetPos.X, army.TargetPos.Y);
            DbAccessItem item = new DbAccessItem(sql, OnUpdateFieldStatesFinish, new object[] { city, army }, false);
            arrayList.Add(item);
            if (arrayList.Count > 0)
                DbAccessPool.MainDbAccess.Push(arrayList);

            // A separate batch sets Status to 0 for army rows of this city aimed at the same
            // target position. Every army row that matches that city and position is updated, not
            // only this army's row.
            arrayList = new ArrayList();
            sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}"
                , army.City.CityID, army.TargetPos.X, army.TargetPos.Y);
            item = new DbAccessItem(sql, OnUpdateArmyStatesFinish, new object[] { army, army.TargetPos }, false);
            arrayList.Add(item);
            if (arrayList.Count > 0)
            {
                DbAccessPool.MainDbAccess.Push(arrayList);
            }
            // 帝王限制状态
            int LimitState = army.City.Emperor.GetLimitState(army.City.Emperor);
            // The player receives the refreshed field and the army information now, before the
            // report is built, and nothing later in this method sends them again.
            RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
            SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", army.City.Emperor.UserID, field.MapPos.X, field.MapPos.Y); 
            Singleton<ArmyManager>.Instance.SendArmyInformation(army.City.Emperor, army);

            // str collects the report body as Result fragments; it is wrapped in a
            // GatherFieldReport element only at the very end.
            string str = "";
            int MaxGenGu = 0;
            int MaxGenLeadNum = 0;
            double GeneralForce = 0;
            double GeneralInterior = 0;
            double GeneralBrains = 0;
            int ExtraAllExp = 0;
            string ExploreExpInReport = "";
            // The span is taken from the army's stored work start and end times, not from the
            // timer's elapsed argument.
            TimeSpan ts = army.WorkEndTime - army.WorkStartTime;
            // TotalHours is the whole span in hours, truncated, days included. For example, 25
            // hours gives 25. Every later rule that depends on hours (experience, the hours == 12
            // double drop, the hours >= 8 resources, the event chance) uses this truncated value.
            int hours = (int)ts.TotalHours;
            // A single pass over the army's generals grants each general experience for the stay.
            // The same pass totals the troops they lead and their Force, Interior and Brains.
            foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
            {
                int GenGu = leadInfo.General.GenGu;
                if (GenGu > MaxGenGu)
                {
                    MaxGenGu = GenGu;
                }
                // Despite its name, this is the sum of every general's troop count, and it feeds
                // the drop chance below.
                MaxGenLeadNum += leadInfo.Num;
                GeneralForce += leadInfo.General.Force;
                GeneralInterior += leadInfo.General.Interior;
                GeneralBrains += leadInfo.General.Brains;

                int genLevel = leadInfo.General.Level;
                // A negative span is only logged; the experience calculation still runs with the
                // negative hours.
                if (hours < 0)
                {
                    SvLogger.Error("ArmyExploreFieldFinish Error: time < 0: startTime = {0}; endTime = {1}.", army.WorkStartTime.ToString(), army.WorkEndTime.ToString());
                }
                // The first part is integer math: level squared times 50, divided by 20 plus half
                // the level, with both divisions truncated. That result is scaled by (0.3 + 0.1
                // per hour) times 0.2 times hours, then truncated again. Level 10 over 8 hours
                // gives 5000 / 25 = 200, then 200 * 1.1 * 0.2 * 8 = 352. Zero hours or level 0
                // give 0, and the grant is skipped.
                int tempExp = (int)(genLevel * genLevel * 50 / (20 + genLevel / 2) * (0.3 + hours * 0.1) * 0.2 * hours);
                if (tempExp != 0)
                {
                    // The raw amount passes through the general's TopExp and then the emperor's
                    // limit adjustment before it is reported and added. The report therefore shows
                    // the amount actually granted.
                    tempExp = leadInfo.General.TopExp(tempExp);

                    //帝王限制
                    tempExp = army.City.Emperor.GetLimitDealNum(LimitState, tempExp);

                    // Each per-general line is formatted from a configured string with the
                    // general's display name and the granted amount.
                    ExploreExpInReport += string.Format(StringConfig.Instance.GetString("109"), leadInfo.General.ShowName, tempExp.ToString());
                    // ExtraAllExp totals the granted experience across all generals for the
                    // report's summary line.
                    ExtraAllExp += tempExp;
                    leadInfo.General.CurrExp += tempExp;
                    leadInfo.General.CurrStrength = leadInfo.General.CurrStrength;
                    // Every change to a general also stamps LastSaveCurrTime with server time. The
                    // batch update at the end writes this stamp with millisecond precision.
                    leadInfo.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();

                    SvLogger.Debug("Explore get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.", army.ArmyID, army.City.Emperor.UserID, leadInfo.General.Name, tempExp);
                }
            }
            // The totals become averages over the number of generals; these averages raise the
            // threshold passed to the random event lookup.
            GeneralForce /= army.GeneralLeadList.Count;
            GeneralInterior /= army.GeneralLeadList.Count;
            GeneralBrains /= army.GeneralLeadList.Count;
            string string_result_2 = string.Format(StringConfig.Instance.GetString("311"), ExtraAllExp);
            // Result Value 1 holds the experience summary, followed by one line for each general
            // that gained any experience.
            str += "\n<Result Value=\"1\">" + string_result_2 + "\n" + ExploreExpInReport + "</Result>";

            ErrInfo errInfo;
            errInfo = new ErrInfo();
            // One Random from FengShenNetwork serves every roll in this method and is handed to
            // FallDown as well.
            Random _rdm = FengShenNetwork.Instance._rdm;
            int ExtFallingGetNum = 0;
            string fallingGetGoodsReport = "";
            Dictionary<int, int> dicGoodsNum = new Dictionary<int, int>();
            // The item drop roll draws a rate from 1 to 100 inclusive. fallProb is troops times
            // 0.0005, truncated, and is forced to 15 above 15 troops. As a result it is 0 for 15
            // troops or fewer and 15 otherwise.
            int rate = _rdm.Next(1, 101);
            int fallProb = (int)(MaxGenLeadNum * 0.0005);
            if (MaxGenLeadNum > 15)
                fallProb = 15;
            // The drop threshold is half the field level, plus the number of generals, plus that
            // troop bonus, plus twice the payload count, truncated. Level 6, 3 generals, 3000
            // troops and a count of 4 give 3 + 3 + 15 + 8 = 29, so rates 1 to 28 succeed, a 28
            // percent chance. The drop is rolled only when the limit state is 0.
            int fallRate = (int)(field.Level * 0.5 + army.GeneralLeadList.Count + fallProb + times * 2);
            if (fallRate > rate && LimitState == 0)
            {
                // The drop table is chosen by category 0 and the field level. When no table
                // exists, the empty goods map is still passed to SaveFallGoods.
                FieldFightGetGoodsCfgInfo cfg = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(0, (int)field.Level);
                ExtFallingGetNum = 0;
                if (cfg != null)
                {
	                // A stay of exactly 12 truncated hours rolls the drop table once or twice,
	                // because Next(1,3) returns 1 or 2; any other length rolls it once.
	                int fallingTimes = 1;
	                if(hours == 12)
	                {
		                fallingTimes = _rdm.Next(1,3);
	                }
	                for (int k = 0; k < fallingTimes; k++)
	                {
		                // Each roll's results merge into dicGoodsNum by goods ID, and counts are
		                // summed when the same ID comes up in both rolls.
		                Dictionary<int, int> fallDownGoodsNum = cfg.FallDown(_rdm, ExtFallingGetNum);
		
		                foreach(KeyValuePair<int , int> it in fallDownGoodsNum)
		                {
			                if (dicGoodsNum.ContainsKey(it.Key))
			                {
				                dicGoodsNum[it.Key] += it.Value;
			                }
			                else dicGoodsNum.Add(it.Key , it.Value);
		                }
	                }
                }

                // This drop is saved with both flags false, unlike the event drops below, which
                // pass true as the first flag. On success, an empty report falls back to the fixed
                // no-drop line; a failed save adds nothing to the report.
                errInfo = SaveFallGoods(army, field, dicGoodsNum, false , false , out fallingGetGoodsReport);
                if (errInfo.ErrCode == 0)
                {
                    if (fallingGetGoodsReport == "")
                    {
                        str += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("1061") + "</Result>";
                    }
                    else
                    {
                        str += fallingGetGoodsReport;
                    }
                }
                else
                {
                }
                // The map is replaced so that the event drops further down start from an empty set
                // and do not save these goods a second time.
                dicGoodsNum = new Dictionary<int, int>();
            }
            else
            {
                // A failed roll, or a limit state other than 0, adds the same no-drop line that a
                // successful roll with no goods produces.
                str += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("1061") + "</Result>";
            }
            // 获得资源
            if (hours >= 8 && LimitState != 2)
            {
                int ResourceNum = field.Level * hours * 500;
                string id = "";
                EnumNamed resName;
                // Forest, Lake, Country and Hungriness yield wood, food, stone and iron; every
                // other field type yields gold.
                switch (field.FieldType)
                {
                    case EnumMapFieldType.Forest:
                        resName = EnumNamed.Wood;
                        break;
                    case EnumMapFieldType.Lake:
                        resName = EnumNamed.Food;
                        break;
                    case EnumMapFieldType.Country:
                        resName = EnumNamed.Stone;
                        break;
                    case EnumMapFieldType.Hungriness:
                        resName = EnumNamed.Iron;
                        break;
                    default:
                        resName = EnumNamed.Gold;
                        break;
                }
                UpdateResource(army, resName, ResourceNum, true, out id);
                if (id != "")
                {
                    str += id;
                }
            }

            // The random event roll draws a rate from 1 to 100, which must fall below 3 plus the
            // field level plus the hours. Level 5 over 8 hours gives 16, so rates 1 to 15 trigger
            // an event, a 15 percent chance.
            rate = _rdm.Next(1, 101);
            fallProb = (int)(3 + field.Level + hours);
            if (rate < fallProb)
            {
                int fieldType = (int)field.FieldType;
                // The second threshold is 30, plus a tenth of the average Force, plus a twentieth
                // each of the average Interior and Brains, truncated. Averages of 80, 60 and 40
                // give 30 + 8 + 3 + 2 = 43. The threshold goes with a fresh roll of 1 to 1000 and
                // the field type to pick the event config.
                fallProb = (int)(30 + GeneralForce * 0.1 + GeneralInterior * 0.05 + GeneralBrains * 0.05);
                rate = _rdm.Next(1, 1001);
                FieldRandEventCfgInfo specialCfg = FieldRandEventCfgInfoManager.Instance.GetSpecialItem(rate, fieldType, fallProb);
                // The config looked up with 0 supplies the fallback amounts for the resource
                // events whenever their parity roll comes up odd.
                FieldRandEventCfgInfo defaltCfg = FieldRandEventCfgInfoManager.Instance.GetFiledItemInfo(0);

                if (specialCfg != null)
                {
                    // Every event drop passes 0 as the extra count to FallDown.
                    ExtFallingGetNum = 0;
                    // iType picks the event family. 0 changes a resource; 1, 2 and 3 drop goods
                    // from tables 0, 1 and 2; 4 changes the state of the generals or of the field
                    // owner. Any other type does nothing.
                    switch (specialCfg.iType)
                    {
                        case 0:
                            {
                                EnumNamed resName = EnumNamed.Gold;
                                int resAdd = 0;
                                // Random.Next excludes its upper bound, so the amount ranges from
                                // EffectBegin to EffectEnd minus 1 and is then multiplied by
                                // RandEventBegin. A negative multiplier makes the event a loss,
                                // which UpdateResource clamps at zero.
                                resAdd = _rdm.Next(specialCfg.EffectBegin , specialCfg.EffectEnd);
                                resAdd *= specialCfg.RandEventBegin;
                                rate = _rdm.Next(1, 1001);
                                // CfgClass picks the resource. Class 0 keeps gold. Classes 2, 3
                                // and 6 switch to wood, iron or food when a fresh 1 to 1000 roll
                                // is even; on an odd roll the resource stays gold and the amount
                                // is redrawn from the fallback config. Class 4 does the same with
                                // stone unless RandEventBegin is 0, in which case it drops goods
                                // from table 3 instead. Other classes keep gold with the first
                                // amount.
                                switch (specialCfg.CfgClass)
                                {
                                    case 0:
                                        break;
                                    case 2:
                                        if (rate % 2 == 0)
                                        {
                                            resName = EnumNamed.Wood;
                                        }
                                        else
                                        {
                                            // On an odd roll only the amount changes; resName is
                                            // still gold, as set at the start of this case.
                                            resAdd = _rdm.Next(defaltCfg.EffectBegin, defaltCfg.EffectEnd);
                                            resAdd *= defaltCfg.RandEventBegin;
                                        }
                                        break;
                                    case 3:
                                        if (rate % 2 == 0)
                                        {
                                            resName = EnumNamed.Iron;
                                        }
                                        else
                                        {
                                            resAdd = _rdm.Next(defaltCfg.EffectBegin, defaltCfg.EffectEnd);
                                            resAdd *= defaltCfg.RandEventBegin;
                                        }
                                        break;
                                    case 4:
                                        if (specialCfg.RandEventBegin == 0)
                                        {
                                            // Table 3 is requested with -1 in place of the field
                                            // level. The goods are saved straight away with the
                                            // first flag true, and the map is reset afterwards.
                                            FieldFightGetGoodsCfgInfo cfg = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(3, -1);
                                            if (cfg != null)
                                            {
                                                Dictionary<int, int> fallDownGoodsNum = cfg.FallDown(_rdm, ExtFallingGetNum);

                                                foreach (KeyValuePair<int, int> it in fallDownGoodsNum)
                                                {
                                                    if (dicGoodsNum.ContainsKey(it.Key))
                                                    {
                                                        dicGoodsNum[it.Key] += it.Value;
                                                    }
                                                    else dicGoodsNum.Add(it.Key, it.Value);
                                                }
                                            }
                                            fallingGetGoodsReport = "";
                                            errInfo = new ErrInfo();
                                            errInfo = SaveFallGoods(army, field, dicGoodsNum, true, false, out fallingGetGoodsReport);
                                            if (errInfo.ErrCode == 0)
                                            {
                                                if (fallingGetGoodsReport != "")
                                                {
                                                    str += fallingGetGoodsReport;
                                                }
                                            }
                                            else
                                            {
                                            }
                                            dicGoodsNum = new Dictionary<int, int>();
                                        }
                                        else if (rate % 2 == 0)
                                        {
                                            resName = EnumNamed.Stone;
                                        }
                                        else
                                        {
                                            resAdd = _rdm.Next(defaltCfg.EffectBegin, defaltCfg.EffectEnd);
                                            resAdd *= defaltCfg.RandEventBegin;
                                        }
                                        break;
                                    case 6:
                                        if (rate % 2 == 0)
                                        {
                                            resName = EnumNamed.Food;
                                        }
                                        else
                                        {
                                            resAdd = _rdm.Next(defaltCfg.EffectBegin, defaltCfg.EffectEnd);
                                            resAdd *= defaltCfg.RandEventBegin;
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                // 如果不是粮草骤减
                                if (specialCfg.CfgClass != 4 || specialCfg.EffectBegin != 0)
                                {
                                    string idOutput = "";
                                    // The event passes false for the long-stay flag, so the report
                                    // gains a gain or loss line in addition to the Resource item.
                                    UpdateResource(army, resName, resAdd, false, out idOutput);
                                    if (idOutput != "")
                                    {
                                        str += idOutput;
                                    }
                                }
                            }
                            break;
                        case 1:
                            {
                                // Goods events build, save and report their drop immediately and
                                // then reset the map. A failed save leaves the report unchanged.
                                FieldFightGetGoodsCfgInfo cfg = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(0, field.Level);
                                if (cfg != null)
                                {
                                    Dictionary<int, int> fallDownGoodsNum = cfg.FallDown(_rdm, ExtFallingGetNum);

                                    foreach (KeyValuePair<int, int> it in fallDownGoodsNum)
                                    {
                                        if (dicGoodsNum.ContainsKey(it.Key))
                                        {
                                            dicGoodsNum[it.Key] += it.Value;
                                        }
                                        else dicGoodsNum.Add(it.Key, it.Value);
                                    }
                                }
                                fallingGetGoodsReport = "";
                                errInfo = new ErrInfo();
                                errInfo = SaveFallGoods(army, field, dicGoodsNum, true, false, out fallingGetGoodsReport);
                                if (errInfo.ErrCode == 0)
                                {
                                    if (fallingGetGoodsReport != "")
                                    {
                                        str += fallingGetGoodsReport;
                                    }
                                }
                                else
                                {
                                }
                                dicGoodsNum = new Dictionary<int, int>();
                            }
                            break;
                        case 2:
                            {
                                // This follows the same flow as iType 1, using drop table 1.
                                FieldFightGetGoodsCfgInfo cfg = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(1, field.Level);
                                if (cfg != null)
                                {
                                    Dictionary<int, int> fallDownGoodsNum = cfg.FallDown(_rdm, ExtFallingGetNum);

                                    foreach (KeyValuePair<int, int> it in fallDownGoodsNum)
                                    {
                                        if (dicGoodsNum.ContainsKey(it.Key))
                                        {
                                            dicGoodsNum[it.Key] += it.Value;
                                        }
                                        else dicGoodsNum.Add(it.Key, it.Value);
                                    }
                                }
                                fallingGetGoodsReport = "";
                                errInfo = new ErrInfo();
                                errInfo = SaveFallGoods(army, field, dicGoodsNum, true, false, out fallingGetGoodsReport);
                                if (errInfo.ErrCode == 0)
                                {
                                    if (fallingGetGoodsReport != "")
                                    {
                                        str += fallingGetGoodsReport;
                                    }
                                }
                                else
                                {
                                }
                                dicGoodsNum = new Dictionary<int, int>();
                            }
                            break;
                        case 3:
                            {
                                // This follows the same flow as iType 1, using drop table 2.
                                FieldFightGetGoodsCfgInfo cfg = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(2, field.Level);
                                if (cfg != null)
                                {
                                    Dictionary<int, int> fallDownGoodsNum = cfg.FallDown(_rdm, ExtFallingGetNum);

                                    foreach (KeyValuePair<int, int> it in fallDownGoodsNum)
                                    {
                                        if (dicGoodsNum.ContainsKey(it.Key))
                                        {
                                            dicGoodsNum[it.Key] += it.Value;
                                        }
                                        else dicGoodsNum.Add(it.Key, it.Value);
                                    }
                                }
                                fallingGetGoodsReport = "";
                                errInfo = new ErrInfo();
                                errInfo = SaveFallGoods(army, field, dicGoodsNum, true, false, out fallingGetGoodsReport);
                                if (errInfo.ErrCode == 0)
                                {
                                    if (fallingGetGoodsReport != "")
                                    {
                                        str += fallingGetGoodsReport;
                                    }
                                }
                                else
                                {
                                }
                                dicGoodsNum = new Dictionary<int, int>();
                            }
                            break;
                        case 4:
                            {
                                // Each iType 4 class fills sReport with one Value 3 line, which is
                                // appended once after the switch. Classes that set nothing append
                                // an empty string.
                                string sReport = "";
                                string AddAttributeReport = "";
                                int reduceValue = 0;
                                GoodsInfo goodsInfo = null;
                                PlayerCumulateEffectInfo cumulateEffect = null;
                                PlayerCumulateEffectInfo oldCumulateEffect = null;
                                switch (specialCfg.CfgClass)
                                {
                                    // Class 0 acts on current strength. EffectBegin 2 restores
                                    // every general to full Strength, 1 cuts it by a random
                                    // percent of full Strength, and any other value drops it to 1.
                                    case 0://军心
                                        if (specialCfg.EffectBegin == 2)
                                        {
                                            AddAttributeReport = StringConfig.Instance.GetString("313");
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        }
                                        else if (specialCfg.EffectBegin == 1)
                                        {
                                            // The percent is drawn once, from EffectBegin (here 1)
                                            // up to EffectEnd minus 1, and applied to every
                                            // general.
                                            reduceValue = _rdm.Next(specialCfg.EffectBegin, specialCfg.EffectEnd);
                                            AddAttributeReport = string.Format(StringConfig.Instance.GetString("317"),reduceValue);
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + AddAttributeReport + "</Result>";
                                        }
                                        else
                                        {
                                            AddAttributeReport = StringConfig.Instance.GetString("319");
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + AddAttributeReport + "</Result>";
                                        }
                                        // Every general in the army receives the same outcome, and
                                        // LastSaveCurrTime is stamped so the final batch writes
                                        // the new value.
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            if(specialCfg.EffectBegin == 2)
                                            {
                                                it.General.CurrStrength = it.General.Strength;
                                                it.General.CurrStrength = it.General.CurrStrength;
                                                it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                            }
                                            else if (specialCfg.EffectBegin == 1)
                                            {
                                                // The cut is a percent of maximum Strength, with a
                                                // floor of 1. With Strength 120 and 25 percent the
                                                // cut is 30, so a current value of 40 becomes 10 and
                                                // 20 becomes 1.
                                                int subValue = it.General.Strength * reduceValue / 100;
                                                if (it.General.CurrStrength - subValue < 1)
                                                {
                                                    it.General.CurrStrength = 1;
                                                }
                                                else
                                                {
                                                    it.General.CurrStrength -= subValue;
                                                }
                                                it.General.CurrStrength = it.General.CurrStrength;
                                                it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                            }
                                            else
                                            {
                                                it.General.CurrStrength = 1;
                                                it.General.CurrStrength = it.General.CurrStrength;
                                                it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                            }
                                        }
                                        break;
                                    // Class 1 applies the same three outcomes to energy, using
                                    // Energy and CurrEnergy instead of the strength values.
                                    case 1:
                                        if (specialCfg.EffectBegin == 2)
                                        {
                                            AddAttributeReport = StringConfig.Instance.GetString("320");
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        }
                                        else if (specialCfg.EffectBegin == 1)
                                        {
                                            reduceValue = _rdm.Next(specialCfg.EffectBegin, specialCfg.EffectEnd);
                                            AddAttributeReport = string.Format(StringConfig.Instance.GetString("321"), reduceValue);
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + AddAttributeReport + "</Result>";
                                        }
                                        else
                                        {
                                            AddAttributeReport = StringConfig.Instance.GetString("322");
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + AddAttributeReport + "</Result>";
                                        }
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            if (specialCfg.EffectBegin == 2)
                                            {
                                                it.General.CurrEnergy = it.General.Energy;
                                                it.General.CurrStrength = it.General.CurrStrength;
                                                it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                            }
                                            else if (specialCfg.EffectBegin == 1)
                                            {
                                                int subValue = it.General.Energy * reduceValue / 100;
                                                if (it.General.CurrEnergy - subValue < 1)
                                                {
                                                    it.General.CurrEnergy = 1;
                                                }
                                                else
                                                {
                                                    it.General.CurrEnergy -= subValue;
                                                }
                                                it.General.CurrStrength = it.General.CurrStrength;
                                                it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                            }
                                            else
                                            {
                                                it.General.CurrEnergy = 1;
                                                it.General.CurrStrength = it.General.CurrStrength;
                                                it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                            }
                                        }
                                        break;
                                    case 2:
                                        // Classes 2 and 3 add an emperor-wide cumulate effect to
                                        // the field owner, taken from goods 4201 or 4211. Data3 of
                                        // that goods entry is parsed as the effect's length in
                                        // hours.
                                        goodsInfo = GoodsManager.Instance.GetGoods(4201);
                                        cumulateEffect = new PlayerCumulateEffectInfo();
                                        cumulateEffect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsInfo.GroupID);
                                        cumulateEffect.GroupID = goodsInfo.GroupID;
                                        cumulateEffect.Target = "";
                                        cumulateEffect.UseType = 0;
                                        // An existing effect of the same kind is extended from its
                                        // own expiry, so repeated events stack time; otherwise the
                                        // effect runs from now. double.Parse throws if Data3 is
                                        // not a number.
                                        oldCumulateEffect = fieldOwner.GetCumulateEffect((int)PlayerCumulateEffect.Sickness, "");
                                        if (oldCumulateEffect != null)
                                        {
                                            cumulateEffect.ExpireTime = oldCumulateEffect.ExpireTime.AddHours(double.Parse(goodsInfo.Data3));
                                        }
                                        else
                                        {
                                            cumulateEffect.ExpireTime = DateTime.Now.AddHours(double.Parse(goodsInfo.Data3));
                                        }
                                        // AddCumulateEffect is called on the field's owner, not on
                                        // the emperor whose army explored.
                                        fieldOwner.AddCumulateEffect(cumulateEffect);
                                        AddAttributeReport = string.Format(StringConfig.Instance.GetString("323"), goodsInfo.Data3);
                                        sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        break;
                                    case 3:
                                        goodsInfo = GoodsManager.Instance.GetGoods(4211);
                                        cumulateEffect = new PlayerCumulateEffectInfo();
                                        cumulateEffect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsInfo.GroupID);
                                        cumulateEffect.GroupID = goodsInfo.GroupID;
                                        cumulateEffect.Target = "";
                                        cumulateEffect.UseType = 0;
                                        oldCumulateEffect = fieldOwner.GetCumulateEffect((int)PlayerCumulateEffect.Fatigue, "");
                                        if (oldCumulateEffect != null)
                                        {
                                            cumulateEffect.ExpireTime = oldCumulateEffect.ExpireTime.AddHours(double.Parse(goodsInfo.Data3));
                                        }
                                        else
                                        {
                                            cumulateEffect.ExpireTime = DateTime.Now.AddHours(double.Parse(goodsInfo.Data3));
                                        }
                                        fieldOwner.AddCumulateEffect(cumulateEffect);
                                        AddAttributeReport = string.Format(StringConfig.Instance.GetString("324"), goodsInfo.Data3);
                                        sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        break;
                                    case 4:
                                        // Classes 4 to 6 add a per-general effect to the field
                                        // owner, targeted by general name with UseType 1. Each one
                                        // extends that general's existing effect of the same kind
                                        // when there is one. The report text uses Data3 from the
                                        // goods looked up in the last iteration.
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            goodsInfo = GoodsManager.Instance.GetGoods(4402);
                                            cumulateEffect = new PlayerCumulateEffectInfo();
                                            cumulateEffect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsInfo.GroupID);
                                            cumulateEffect.GroupID = goodsInfo.GroupID;
                                            cumulateEffect.Target = it.General.Name;
                                            cumulateEffect.UseType = 1;
                                            oldCumulateEffect = fieldOwner.GetCumulateEffect((int)PlayerCumulateEffect.PrestigeLooting, it.General.Name);
                                            if (oldCumulateEffect != null)
                                            {
                                                cumulateEffect.ExpireTime = oldCumulateEffect.ExpireTime.AddHours(double.Parse(goodsInfo.Data3));
                                            }
                                            else
                                            {
                                                cumulateEffect.ExpireTime = DateTime.Now.AddHours(double.Parse(goodsInfo.Data3));
                                            }
                                            fieldOwner.AddCumulateEffect(cumulateEffect);
                                        }
                                        AddAttributeReport = string.Format(StringConfig.Instance.GetString("325"), goodsInfo.Data3);
                                        sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        break;
                                    case 5:
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            goodsInfo = GoodsManager.Instance.GetGoods(4401);
                                            cumulateEffect = new PlayerCumulateEffectInfo();
                                            cumulateEffect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsInfo.GroupID);
                                            cumulateEffect.GroupID = goodsInfo.GroupID;
                                            cumulateEffect.Target = it.General.Name;
                                            cumulateEffect.UseType = 1;
                                            oldCumulateEffect = fieldOwner.GetCumulateEffect((int)PlayerCumulateEffect.Trial, it.General.Name);
                                            if (oldCumulateEffect != null)
                                            {
                                                cumulateEffect.ExpireTime = oldCumulateEffect.ExpireTime.AddHours(double.Parse(goodsInfo.Data3));
                                            }
                                            else
                                            {
                                                cumulateEffect.ExpireTime = DateTime.Now.AddHours(double.Parse(goodsInfo.Data3));
                                            }
                                            fieldOwner.AddCumulateEffect(cumulateEffect);
                                        }
                                        AddAttributeReport = string.Format(StringConfig.Instance.GetString("326"), goodsInfo.Data3);
                                        sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        break;
                                    case 6:
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            goodsInfo = GoodsManager.Instance.GetGoods(4403);
                                            cumulateEffect = new PlayerCumulateEffectInfo();
                                            cumulateEffect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsInfo.GroupID);
                                            cumulateEffect.GroupID = goodsInfo.GroupID;
                                            cumulateEffect.Target = it.General.Name;
                                            cumulateEffect.UseType = 1;
                                            oldCumulateEffect = fieldOwner.GetCumulateEffect((int)PlayerCumulateEffect.Frightening, it.General.Name);
                                            if (oldCumulateEffect != null)
                                            {
                                                cumulateEffect.ExpireTime = oldCumulateEffect.ExpireTime.AddHours(double.Parse(goodsInfo.Data3));
                                            }
                                            else
                                            {
                                                cumulateEffect.ExpireTime = DateTime.Now.AddHours(double.Parse(goodsInfo.Data3));
                                            }
                                            fieldOwner.AddCumulateEffect(cumulateEffect);
                                        }
                                        AddAttributeReport = string.Format(StringConfig.Instance.GetString("327"), goodsInfo.Data3);
                                        sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        break;
                                    case 7:
                                        // Class 7 shifts devotion by a roll from RandEventBegin to
                                        // RandEventEnd minus 1. An EffectBegin other than 1 turns
                                        // the shift into a loss and switches the report text. The
                                        // result is capped at 100 and has no lower bound here: 90
                                        // plus 15 becomes 100, and 20 minus 25 becomes -5.
                                        reduceValue = _rdm.Next(specialCfg.RandEventBegin, specialCfg.RandEventEnd);
                                        AddAttributeReport = string.Format(StringConfig.Instance.GetString("328"), reduceValue);
                                        sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        if (specialCfg.EffectBegin != 1)
                                        {
                                            int absValue = Math.Abs(reduceValue);
                                            AddAttributeReport = string.Format(StringConfig.Instance.GetString("329"), absValue);
                                            reduceValue *= -1;
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + AddAttributeReport + "</Result>";
                                        }
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            int subValue = it.General.Devotion + reduceValue;
                                            if (subValue > 100)
                                            {
                                                it.General.Devotion = 100;
                                            }
                                            else
                                            {
                                                it.General.Devotion = subValue;
                                            }
                                            
                                            
                                            it.General.CurrStrength = it.General.CurrStrength;
                                            it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                        break;
                                    case 8:
                                        // Class 8 changes current experience by a percent of
                                        // UpgradeExp, negated when EffectBegin is not 1, and
                                        // passes the change through TopExp. With UpgradeExp 5000
                                        // and 10 percent, the change is 500.
                                        reduceValue = _rdm.Next(specialCfg.RandEventBegin, specialCfg.RandEventEnd);
                                        AddAttributeReport = string.Format(StringConfig.Instance.GetString("330"), reduceValue);
                                        sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + AddAttributeReport + "</Result>";
                                        if (specialCfg.EffectBegin != 1)
                                        {
                                            int absValue = Math.Abs(reduceValue);
                                            AddAttributeReport = string.Format(StringConfig.Instance.GetString("331"), absValue);
                                            reduceValue *= -1;
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + AddAttributeReport + "</Result>";
                                        }
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            int subValue = it.General.UpgradeExp * reduceValue / 100;
                                            subValue = it.General.TopExp(subValue);
                                            it.General.CurrExp += subValue;
                                            it.General.CurrStrength = it.General.CurrStrength;
                                            it.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                        break;
                                    case 9:
                                        // Class 9 finds the general with the lowest devotion below
                                        // 30. The starting value of 100 marks "none found", and on
                                        // ties the first general met is kept. That general is
                                        // removed from the city, added to the list for saving and
                                        // set to state None.
                                        int min = 100;
                                        GeneralInfo minGeneral = new GeneralInfo();
                                        foreach (ArmyGeneralLeadInfo it in army.GeneralLeadList.Values)
                                        {
                                            if (it.General.Devotion < 30)
                                            {
                                                if (it.General.Devotion < min)
                                                {
                                                    min = it.General.Devotion;
                                                    minGeneral = it.General;
                                                }
                                            }
                                        }
                                        if (min != 100)
                                        {
                                            army.City.RemoveGeneral(minGeneral, false);
                                            fledGenerals.Add(minGeneral);
                                            army.City.RemoveGeneral(minGeneral, false);
                                            minGeneral.State = EnumGeneralStatus.None;
                                            SvLogger.Debug("GeneralFleed After Explore : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                                                army.City.Emperor.UserID, army.City.CityID, minGeneral.Name, minGeneral.ShowName); 
                                            AddAttributeReport = string.Format(StringConfig.Instance.GetString("344"), minGeneral.ShowName);
                                            sReport = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + AddAttributeReport + "</Result>";
                                        }

                                        break;
                                    case 10:
                                        break;
                                    default:
                                        break;
                                }
                                str += sReport;
                                break;
                            }
                        default:
                            break;
                    }
                }
            }

            // 武将跑了数据库操作
            if (fledGenerals.Count > 0)
            {
                // Each departed general is saved in one batch, using the fire-general item built
                // from DbSaveClone's result, with OnSaveArmyRobFightFinish as the callback.
                arrayList = new ArrayList();
                foreach (GeneralInfo generalInfo in fledGenerals)
                {
                    item = DbAccessItemGen.Instance.GenSaveFireGeneralItem(army.City, generalInfo.DbSaveClone(), OnSaveArmyRobFightFinish, new object[] { army, generalInfo }, true);
                    arrayList.Add(item);
                }
                if (arrayList.Count > 0)
                    DbAccessPool.MainDbAccess.Push(arrayList);
            }

            // 更新武将数据库
            arrayList = new ArrayList();
            // Each general in the army gets one update of experience, strength, energy, save time
            // and devotion, matched by name. The name sits inside quotes, so it is escaped with
            // EscapeSqlString. The statements are built from the in-memory values, so they have to
            // be queued after every change above or they would miss those changes.
            foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
            {
                string string_sql_gen = "update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} where Name = '{5}'";
                string_sql_gen = string.Format(string_sql_gen, leadInfo.General.CurrExp, leadInfo.General.CurrStrength, leadInfo.General.CurrEnergy, leadInfo.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), leadInfo.General.Devotion, EscapeSqlString(leadInfo.General.Name));
                DbAccessItem item_gen = new DbAccessItem(string_sql_gen, OnUpdateGeneralInfoFinish, new object[] { leadInfo }, false);
                arrayList.Add(item_gen);
            }
            if (arrayList.Count > 0)
            {
                DbAccessPool.MainDbAccess.Push(arrayList);
            }

            // The body is wrapped in GatherFieldReport and filed for the army's emperor. The field
            // position, as x,y, is passed twice, and the title joins the field type name with its
            // formatted level.
            str = "<GatherFieldReport>" + str + "\n" + "</GatherFieldReport>";
            string pos = string.Format("{0},{1}", field.MapPos.X, field.MapPos.Y);
            Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "4", StringConfig.Instance.GetString("114"), field.FieldTypeName, pos
                , field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), pos, str);
            SvLogger.Debug("SendReport : 探索完成, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.", army.City.Emperor.UserID, army.MapPos.X, army.MapPos.Y); 
        }

        /// <summary>
        /// Backslashes are escaped before quotes, so the backslash added in front of a quote is not
        /// doubled again: O'Neil becomes O\'Neil and a\b becomes a\\b. A null input returns null.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// 增加或扣除资源
        /// </summary>
        /// <param name="resName">所增加（扣除）资源类型</param>
        /// <param name="resNum">所增加（扣除)资源数量</param>
        private void UpdateResource(ArmyInfo army, EnumNamed resName, int resNum , bool longTimeGet , out string resoureReport)
        {
            // RegularityCalc runs with the current server time before either balance changes; any
            // new balance update should stay after this call.
            army.City.Emperor.RegularityCalc(army.City, FengShenNetwork.Instance.GetTime());
            string resName_str;

            // Gold is stored directly on the city's base info and is clamped at zero after the
            // change; other resources go through the city's resource list.
            if (resName == EnumNamed.Gold)
            {
                resName_str = StringConfig.Instance.GetString("154");
                army.City.BaseInfo.Gold += resNum;
                if (army.City.BaseInfo.Gold < 0)
                {
                    army.City.BaseInfo.Gold = 0;
                }
            }
            else
            {
                // The display name comes from the resource definitions. If the city has no entry
                // for this resource, the balance is left alone, but the report still lists the
                // amount.
                ResourceInfo resource = ResourceInfoManager.Instance.GetResourceInfo(resName);
                resName_str = resource.ResourceName;

                CityResourceInfo cityResource = army.City.BaseInfo.GetResource(resName);
                if (cityResource != null)
                {
                    cityResource.Num += resNum;
                    if (cityResource.Num < 0)
                    {
                        cityResource.Num = 0;
                    }
                }
            }
            string str;
            // Event changes add a Value 3 line, worded by the sign of the amount, followed by the
            // Resource item; long-stay gains add only the Resource item. The item's Name attribute
            // starts with four spaces, and Num shows the requested amount even when the balance
            // was clamped at zero.
            if (!longTimeGet)
            {
                str = StringConfig.Instance.GetString("346");
                if (resNum < 0)
                {
                    str = StringConfig.Instance.GetString("347");
                }
                str += StringConfig.Instance.GetString("316");
                string report = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("349") + str + "</Result>";
                report += string.Format("\n<Resource><Item ID=\"{0}\" Name=\"    {1}\" Num=\"{2}\"/></Resource>", ((int)resName).ToString(), resName_str, resNum);
                resoureReport = report;
            }
            else
            {
                string report = string.Format("\n<Resource><Item ID=\"{0}\" Name=\"    {1}\" Num=\"{2}\"/></Resource>", ((int)resName).ToString(), resName_str, resNum);
                resoureReport = report;                    
            }
        }
    }
}
