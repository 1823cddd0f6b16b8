/*
 * Turns the server's game objects into the Pt wire records that the callbacks send, and supplies
 * the text helpers used when reports and messages are built. Each converter builds a new record,
 * copies the source values into it, narrows small numbers to bytes, and formats dates as
 * "yyyy-MM-dd HH:mm:ss". Nested lists are always given a list object, which may be empty.
 * ConvertCityInfo builds on ConvertCityRefreshInfo, ConvertCityEnslaveInfo and ConvertGeneralInfo,
 * and ConvertGeneralInfo in turn uses ConvertGeneralEquipInfo for each equipment piece. Every
 * "time left" figure comes from GetTimeSpendLeft, measured against a single GetTime() reading
 * taken once per top-level call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// Conversions from the game objects to the wire records the callbacks send, and the text
    /// helpers used when reports and messages are built.
    /// </summary>
    public partial class FengShenNetwork
    {
        #region 通用转换
        /// <summary>
        /// Escapes the five XML special characters, so a player-chosen name can sit inside a report
        /// element's text or a double-quoted attribute value. Null gives an empty string.
        /// </summary>
        public string ConvertXmlSpecialChar(string text)
        {
            // A null name gives an empty string rather than a null, so callers can concatenate the
            // result into report XML without a check.
            if (text == null) return string.Empty;
            StringBuilder sb = new StringBuilder(text.Length);
            // Each character is replaced on its own, so text that is already escaped is escaped
            // again rather than left alone: "a&amp;b" becomes "a&amp;amp;b", and "<b>" becomes
            // "&lt;b&gt;".
            foreach (char c in text)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&apos;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A duration as text, e.g. "1天2小时3分钟4秒". Leading zero parts are left out, and a
        /// duration under one second (or negative) reads "0秒".
        /// </summary>
        public string GetTimeSpendLogStr(TimeSpendInfo timeSpend)
        {
            StringBuilder sb = new StringBuilder();
            // Days are written only when positive, and a zero or negative day count leaves the
            // builder empty at this point.
            if (timeSpend.Day > 0) sb.Append(timeSpend.Day).Append("天");
            // Once anything has been written, every smaller unit follows even when it is zero.
            // Day=1, Hour=0, Minute=0, Second=5 reads "1天0小时0分钟5秒", while Day=0, Hour=0, Minute=7,
            // Second=5 reads only "7分钟5秒".
            if (sb.Length > 0 || timeSpend.Hour > 0) sb.Append(Math.Max(timeSpend.Hour, 0)).Append("小时");
            if (sb.Length > 0 || timeSpend.Minute > 0) sb.Append(Math.Max(timeSpend.Minute, 0)).Append("分钟");
            // Seconds are always written, and a negative value is clamped to 0 so the text never
            // shows a minus sign.
            sb.Append(Math.Max(timeSpend.Second, 0)).Append("秒");
            return sb.ToString();
        }

        /// <summary>
        /// The four parts of a duration, each narrowed to a byte as the wire record holds them.
        /// </summary>
        private PtTimeSpend ConvertTimeSpend(TimeSpendInfo timeSpend)
        {
            PtTimeSpend pt = new PtTimeSpend();
            // Each part is cast to byte unchecked, so only its low 8 bits travel. For example, a
            // Day of 300 would arrive as 44.
            pt.Day = (byte)timeSpend.Day;
            pt.Hour = (byte)timeSpend.Hour;
            pt.Minute = (byte)timeSpend.Minute;
            pt.Second = (byte)timeSpend.Second;
            return pt;
        }

        /// <summary>
        /// Milliseconds left of a timed job. A job not started yet (start time still at the
        /// 1900-01-01 default) has its whole duration left; a finished one has 0.
        /// </summary>
        private int GetTimeSpendLeft(DateTime startTime, TimeSpendInfo timeSpend, DateTime now)
        {
            if (startTime.Year <= 1900)
                return (int)TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(timeSpend);
            // The target time comes from the duration added onto the start time. For a 30-minute
            // job started 10 minutes ago, left is 1,200,000 ms.
            double left = (timeSpend.CalcTargetTime(startTime) - now).TotalMilliseconds;
            if (left <= 0) return 0;
            // The result is capped at int.MaxValue, which is roughly 24.8 days in milliseconds.
            // The cast is therefore safe from overflow even for long durations.
            return (int)Math.Min(left, int.MaxValue);
        }
        #endregion

        #region 物品与装备
        public PtBagGoodsInfo ConvertBagGoodsInfo(PlayerBagGoodsInfo goods)
        {
            PtBagGoodsInfo pt = new PtBagGoodsInfo();
            // Without its goods definition the record still goes out, with an empty BagClass
            // instead of a null.
            pt.BagClass = goods.Goods != null ? goods.Goods.BagClass : "";
            pt.GoodsID = goods.GoodsID;
            pt.Num = goods.Num;
            return pt;
        }

        /// <summary>
        /// The five improve pairs come from GetImprove (forge bonus included); the effect texts
        /// are the description columns of the goods, its socketed gems and its suit.
        /// </summary>
        public PtGeneralEquipInfo ConvertGeneralEquipInfo(GeneralEquipInfo equip)
        {
            PtGeneralEquipInfo pt = new PtGeneralEquipInfo();
            pt.EquipUniqueID = equip.EquipUniqueID;
            pt.GoodsID = equip.GoodsID;
            pt.EquipPart = (byte)equip.EquipPart;
            pt.EquipPos = (byte)equip.EquipPos;
            pt.EquipQuality = (byte)equip.EquipQuality;
            pt.EquipProfessionType = (byte)equip.EquipProfessionType;
            pt.EquipNeedLevel = (byte)equip.EquipNeedLevel;
            pt.ForgeLevel = (byte)equip.ForgeLevel;
            pt.Endure = equip.Endure;
            pt.CurrMaxEndure = equip.CurrMaxEndure;
            pt.EquipEndure = equip.EquipEndure;
            // Data20 of the goods row is used as the equipment's own effect text. When the
            // definition is missing the text is empty.
            pt.EquipEffect = equip.Goods != null ? equip.Goods.Data20 : "";
            // GetImprove writes each slot's improve object and value straight into the record's
            // fields through its out parameters, one call per slot from 1 to 5.
            equip.GetImprove(1, out pt.ImproveObj1, out pt.ImproveVal1);
            equip.GetImprove(2, out pt.ImproveObj2, out pt.ImproveVal2);
            equip.GetImprove(3, out pt.ImproveObj3, out pt.ImproveVal3);
            equip.GetImprove(4, out pt.ImproveObj4, out pt.ImproveVal4);
            equip.GetImprove(5, out pt.ImproveObj5, out pt.ImproveVal5);
            pt.CurrHoleNum = (byte)equip.CurrHoleNum;
            pt.HoleGem1 = equip.HoleGem1;
            // The effect text of a gem comes from that gem's goods row. An empty socket or an
            // unknown gem gives an empty string.
            pt.HoleGemEffect1 = equip.HoleGemGoods1 != null ? equip.HoleGemGoods1.Data20 : "";
            pt.HoleGem2 = equip.HoleGem2;
            pt.HoleGemEffect2 = equip.HoleGemGoods2 != null ? equip.HoleGemGoods2.Data20 : "";
            pt.HoleGem3 = equip.HoleGem3;
            pt.HoleGemEffect3 = equip.HoleGemGoods3 != null ? equip.HoleGemGoods3.Data20 : "";
            // Data19 and Data20 of the suit's goods row give the two suit effect texts. SuitID is
            // 0 when the equipment belongs to no suit.
            GoodsInfo suit = equip.EquipSuit;
            pt.SuitID = suit != null ? suit.GoodsID : 0;
            pt.SuitEffect1 = suit != null ? suit.Data19 : "";
            pt.SuitEffect2 = suit != null ? suit.Data20 : "";
            pt.IsTie = equip.isTie;
            return pt;
        }
        #endregion

        #region 武将
        /// <summary>
        /// One general with its current stats and equipment. The pending GenGu upgrade of the
        /// general, if any, gives isExchange, its cost and its potential gain.
        /// </summary>
        private PtGeneralInfo ConvertGeneralInfo(GeneralInfo general)
        {
            PtGeneralInfo pt = new PtGeneralInfo();
            pt.Name = general.Name;
            pt.ShowName = general.ShowName;
            pt.GeneralType = (byte)general.GeneralType;
            pt.ProfessionType = (byte)general.ProfessionType;
            pt.Gender = (byte)general.Gender;
            pt.Icon = general.Icon;
            pt.Describe = general.Describe;
            pt.Level = general.Level;
            pt.Price = general.Price;
            pt.Pay = general.Pay;
            pt.GenGu = general.GenGu;
            // CurrExp is sent as text, unlike UpgradeExp, which the record holds as a number.
            pt.CurrExp = general.CurrExp.ToString();
            pt.UpgradeExp = general.UpgradeExp;
            pt.CurrStrength = general.CurrStrength;
            pt.Strength = general.Strength;
            pt.CurrEnergy = general.CurrEnergy;
            pt.Energy = general.Energy;
            pt.Devotion = general.Devotion;
            pt.Potential = (int)general.Potential;
            pt.Command = general.Command;
            pt.Speed = general.Speed;
            pt.Att = general.Att;
            pt.AttEquipAdd = general.AttEquipAdd;
            pt.MagicAtt = general.MagicAtt;
            pt.MagicAttEquipAdd = general.MagicAttEquipAdd;
            pt.Def = general.Def;
            pt.DefEquipAdd = general.DefEquipAdd;
            pt.InitInterior = general.InitInterior;
            pt.Interior = general.Interior;
            pt.BaseInterior = general.BaseInterior;
            pt.InteriorEquipAdd = general.InteriorEquipAdd;
            pt.InitForce = general.InitForce;
            pt.Force = general.Force;
            pt.BaseForce = general.BaseForce;
            pt.ForceEquipAdd = general.ForceEquipAdd;
            pt.InitBrains = general.InitBrains;
            pt.Brains = general.Brains;
            pt.BaseBrains = general.BaseBrains;
            pt.BrainsEquipAdd = general.BrainsEquipAdd;
            pt.LeadSoldierID = general.LeadSoldier != null ? general.LeadSoldier.SoldierID : 0;
            pt.LeadSoldierNum = general.LeadSoldierNum;
            // The stored flag is an integer. Only the value 1 counts as true, so 2 or -1 are sent
            // as false.
            pt.AutoSupplySoldier = general.AutoSupplySoldier == 1;
            pt.MetempsychosisState = general.MetempsychosisState;
            pt.State = general.State;
            pt.TransformWorkTimes = general.TransformWorkTimes;
            pt.LevelBeforeTransfromWork = general.LevelBeforeTransformWork;
            pt.FavorName = general.FavorName;
            pt.ReinforceSoldierID = general.ReinforceSoldierID;
            pt.ReinforceScale = general.ReinforceScale;
            // The captive time is formatted whatever its value, so a general who was never
            // captured still sends whatever default date RaptiveTime holds.
            pt.CaptiveTime = general.RaptiveTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The GenGu upgrade entry is looked up by general name. When there is none, isExchange
            // is false and both the cost and the gain are 0.
            GeneralGenGuAddInfo genGuAdd = GeneralGenGuAddManage.Instance.GetGenGuAddInfo(general.Name);
            pt.isExchange = genGuAdd != null;
            pt.money = genGuAdd != null ? genGuAdd._money : 0;
            pt.addPotential = genGuAdd != null ? (int)genGuAdd._addPotential : 0;
            pt.EquipList = new PtGeneralEquipList();
            // A general with no equipment collection still gets an empty EquipList. Each piece
            // inside goes through ConvertGeneralEquipInfo.
            if (general.EquipList != null)
            {
                foreach (GeneralEquipInfo equip in general.EquipList.Values)
                    pt.EquipList.Add(ConvertGeneralEquipInfo(equip));
            }
            pt.FinalSkill = general.FinalSkill;
            return pt;
        }
        #endregion

        #region 城池
        /// <summary>
        /// The running figures of a city: morale, gold per hour (output, salaries as consume, the
        /// vassal gold received as LairdTax and the tribute paid as SlaveGold) and the resources.
        /// </summary>
        public PtCityRefreshInfo ConvertCityRefreshInfo(PlayerCityInfo city)
        {
            PtCityRefreshInfo pt = new PtCityRefreshInfo();
            pt.CityID = city.CityID;
            pt.Morale = (byte)city.BaseInfo.Morale;
            pt.MoraleChangeTrend = city.MoraleChangeTrend;
            pt.Complain = (byte)city.BaseInfo.Complain;
            pt.TaxRate = (byte)city.BaseInfo.TaxRate;
            // City gold is narrowed to int for the wire, because the base info holds it as a wider
            // type.
            pt.Gold = (int)city.BaseInfo.Gold;
            pt.GoldUpperLimit = city.GoldUpperLimit;
            pt.GoldOutput = city.GoldOutput;
            pt.GoldConsume = city.GeneralSalary;
            pt.ServerTime = GetTime().ToString("yyyy-MM-dd HH:mm:ss");
            pt.LairdTax = city.LairdGold;
            pt.SlaveGold = city.SlaveGold;

            // 资源
            ResourceProduceInfo produce = city.GetResourceProduceInfo();
            // The produce figures are computed once, before the block, and that one snapshot feeds
            // all four resources below. Food, wood, stone and iron are therefore consistent with
            // each other.
            PtCityResourceInfo res = new PtCityResourceInfo();
            CityResourceInfo food = city.BaseInfo.GetResource(EnumNamed.Food);
            // A resource that is missing from the city's base info is reported as 0 held. Its
            // upper limit and produce figures are still filled in.
            res.FoodNum = food != null ? (int)food.Num : 0;
            res.FoodUpperLimit = city.GetResourceUpperLimit(EnumNamed.Food);
            res.FoodProduceAbility = produce.FoodProduceAbility;
            res.FoodMaxPopulation = produce.FoodMaxPopulation;
            res.FoodNeedPopulation = produce.FoodNeedPopulation;
            // Each open rate is sent as a byte. Like the other byte fields, it keeps only the low
            // 8 bits of the value.
            res.FoodOpenRate = (byte)produce.FoodOpenRate;
            res.FoodBaseOutput = produce.FoodBaseOutput;
            res.FoodNatureAdd = produce.FoodNatureAdd;
            res.FoodTechAdd = produce.FoodTechAdd;
            res.FoodArmyAdd = produce.FoodArmyAdd;
            res.FoodGeneralAdd = produce.FoodGeneralAdd;
            res.FoodFieldAdd = produce.FoodFieldAdd;
            res.FoodCimeliaAdd = produce.FoodCimeliaAdd;
            res.FoodTotalOutput = produce.FoodTotalOutput;
            CityResourceInfo wood = city.BaseInfo.GetResource(EnumNamed.Wood);
            res.WoodNum = wood != null ? (int)wood.Num : 0;
            res.WoodUpperLimit = city.GetResourceUpperLimit(EnumNamed.Wood);
            res.WoodProduceAbility = produce.WoodProduceAbility;
            res.WoodMaxPopulation = produce.WoodMaxPopulation;
            res.WoodNeedPopulation = produce.WoodNeedPopulation;
            res.WoodOpenRate = (byte)produce.WoodOpenRate;
            res.WoodBaseOutput = produce.WoodBaseOutput;
            res.WoodNatureAdd = produce.WoodNatureAdd;
            res.WoodTechAdd = produce.WoodTechAdd;
            res.WoodArmyAdd = produce.WoodArmyAdd;
            res.WoodGeneralAdd = produce.WoodGeneralAdd;
            res.WoodFieldAdd = produce.WoodFieldAdd;
            res.WoodCimeliaAdd = produce.WoodCimeliaAdd;
            res.WoodTotalOutput = produce.WoodTotalOutput;
            CityResourceInfo stone = city.BaseInfo.GetResource(EnumNamed.Stone);
            res.StoneNum = stone != null ? (int)stone.Num : 0;
            res.StoneUpperLimit = city.GetResourceUpperLimit(EnumNamed.Stone);
            res.StoneProduceAbility = produce.StoneProduceAbility;
            res.StoneMaxPopulation = produce.StoneMaxPopulation;
            res.StoneNeedPopulation = produce.StoneNeedPopulation;
            res.StoneOpenRate = (byte)produce.StoneOpenRate;
            res.StoneBaseOutput = produce.StoneBaseOutput;
            res.StoneNatureAdd = produce.StoneNatureAdd;
            res.StoneTechAdd = produce.StoneTechAdd;
            res.StoneArmyAdd = produce.StoneArmyAdd;
            res.StoneGeneralAdd = produce.StoneGeneralAdd;
            res.StoneFieldAdd = produce.StoneFieldAdd;
            res.StoneCimeliaAdd = produce.StoneCimeliaAdd;
            res.StoneTotalOutput = produce.StoneTotalOutput;
            CityResourceInfo iron = city.BaseInfo.GetResource(EnumNamed.Iron);
            res.IronNum = iron != null ? (int)iron.Num : 0;
            res.IronUpperLimit = city.GetResourceUpperLimit(EnumNamed.Iron);
            res.IronProduceAbility = produce.IronProduceAbility;
            res.IronMaxPopulation = produce.IronMaxPopulation;
            res.IronNeedPopulation = produce.IronNeedPopulation;
            res.IronOpenRate = (byte)produce.IronOpenRate;
            res.IronBaseOutput = produce.IronBaseOutput;
            res.IronNatureAdd = produce.IronNatureAdd;
            res.IronTechAdd = produce.IronTechAdd;
            res.IronArmyAdd = produce.IronArmyAdd;
            res.IronGeneralAdd = produce.IronGeneralAdd;
            res.IronFieldAdd = produce.IronFieldAdd;
            res.IronCimeliaAdd = produce.IronCimeliaAdd;
            res.IronTotalOutput = produce.IronTotalOutput;
            res.Population = (int)city.BaseInfo.Population;
            res.PopulationUpperLimit = city.PopulationUpperLimit;
            res.MaxPopulation = produce.MaxPopulation;
            res.NeedPopulation = produce.NeedPopulation;
            // BuildPopulation comes from the city itself, not from the produce snapshot, while the
            // other population splits come from the snapshot.
            res.BuildPopulation = city.BuildNeedPopulation;
            res.AvailablePopulation = produce.AvailablePopulation;
            res.IdlePopulation = produce.IdlePopulation;
            res.PopulationChangeTrend = city.PopulationChangeTrend;
            res.ProduceEfficiency = produce.ProduceEfficiency;
            res.DepotTotalSpace = city.DepotTotalSpace;
            pt.CityResource = res;
            return pt;
        }

        /// <summary>
        /// The whole city: base and build state, resources (as in ConvertCityRefreshInfo), every
        /// building, field, vassal, technology, soldier and defence list, its generals and its
        /// captives.
        /// </summary>
        public PtCityInfo ConvertCityInfo(PlayerCityInfo city)
        {
            // One time reading serves every time-left value in this city. Building, research,
            // training and defence timers are all measured at the same instant.
            DateTime now = GetTime();
            // The refresh record is built first so its morale, gold and resource figures can be
            // copied into the full record. The full view and the refresh view then agree.
            PtCityRefreshInfo refresh = ConvertCityRefreshInfo(city);
            PtCityInfo pt = new PtCityInfo();
            // A city with no emperor is sent with UserID 0.
            pt.UserID = city.Emperor != null ? city.Emperor.UserID : 0;
            pt.CityID = city.CityID;
            pt.CityName = city.CityName;
            pt.PosX = city.Position.X;
            pt.PosY = city.Position.Y;
            pt.CityType = (byte)city.CityType;
            pt.IsMainCity = city.IsMainCity;
            pt.Geography = city.Geography;
            pt.LairdUserID = city.LairdUserID;
            pt.LairdEmperorName = city.LairdEmperorName;
            pt.LairdCityID = city.LairdCityID;
            pt.LairdCityPosX = city.LairdCityPos.X;
            pt.LairdCityPosY = city.LairdCityPos.Y;
            pt.FeudName = city.FeudName;
            CityBaseInfo baseInfo = city.BaseInfo;
            pt.OfficialLevel = (byte)baseInfo.OfficialLevel;
            pt.OfficialBuildStatus = baseInfo.OfficialBuildStatus;
            pt.OfficialBuildStartTime = baseInfo.OfficialBuildStartTime.ToString("yyyy-MM-dd HH:mm:ss");
            pt.OfficialBuildSpend = ConvertTimeSpend(baseInfo.OfficialBuildSpend);
            // The time left for the official building follows GetTimeSpendLeft. If not started, it
            // is the whole spend; once past the end, it is 0.
            pt.OfficialBuildSpendLeft = GetTimeSpendLeft(baseInfo.OfficialBuildStartTime, baseInfo.OfficialBuildSpend, now);
            pt.RampartLevel = (byte)baseInfo.RampartLevel;
            pt.RampartBuildStatus = baseInfo.RampartBuildStatus;
            pt.RampartBuildStartTime = baseInfo.RampartBuildStartTime.ToString("yyyy-MM-dd HH:mm:ss");
            pt.RampartBuildSpend = ConvertTimeSpend(baseInfo.RampartBuildSpend);
            pt.RampartBuildSpendLeft = GetTimeSpendLeft(baseInfo.RampartBuildStartTime, baseInfo.RampartBuildSpend, now);
            pt.Morale = refresh.Morale;
            pt.MoraleChangeTrend = refresh.MoraleChangeTrend;
            pt.Complain = refresh.Complain;
            pt.TaxRate = refresh.TaxRate;
            pt.Gold = refresh.Gold;
            pt.GoldUpperLimit = refresh.GoldUpperLimit;
            pt.GoldOutput = refresh.GoldOutput;
            pt.GoldConsume = refresh.GoldConsume;
            pt.CityResource = refresh.CityResource;

            // Each building list is rebuilt from the city's collection. Their order follows the
            // enumeration order of the collection's Values.
            pt.CityResourceBuildList = new PtCityResourceBuildList();
            foreach (CityResourceBuildInfo build in city.ResourceBuildList.Values)
            {
                PtCityResourceBuildInfo b = new PtCityResourceBuildInfo();
                // A building without its definition is sent with EnumNamed.None as its named ID.
                b.BuildNamedID = build.BuildItem != null ? build.BuildItem.NamedID : EnumNamed.None;
                b.Position = (byte)build.Position;
                b.Level = (byte)build.Level;
                b.BuildStatus = build.BuildStatus;
                b.BuildStartTime = build.BuildStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                b.BuildSpend = ConvertTimeSpend(build.BuildSpend);
                b.BuildSpendLeft = GetTimeSpendLeft(build.BuildStartTime, build.BuildSpend, now);
                pt.CityResourceBuildList.Add(b);
            }

            pt.CityManageBuildList = new PtCityManageBuildList();
            foreach (CityManageBuildInfo build in city.ManageBuildList.Values)
            {
                PtCityManageBuildInfo b = new PtCityManageBuildInfo();
                b.BuildNamedID = build.BuildItem != null ? build.BuildItem.NamedID : EnumNamed.None;
                b.Position = (byte)build.Position;
                b.Level = (byte)build.Level;
                b.OperData = build.OperData;
                b.BuildStatus = build.BuildStatus;
                b.BuildStartTime = build.BuildStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                b.BuildSpend = ConvertTimeSpend(build.BuildSpend);
                b.BuildSpendLeft = GetTimeSpendLeft(build.BuildStartTime, build.BuildSpend, now);
                pt.CityManageBuildList.Add(b);
            }

            // 城独占地: the bonus resource is the first produced resource whose field types
            // include the field's type (as robbing a field picks it), the rate that of its level.
            pt.CityFieldList = new PtCityFieldList();
            // The list of produced resources is fetched once and reused for every field of the
            // city. A null list leaves every field's bonus resource at None.
            ArrayList produceList = ResourceInfoManager.Instance.GetNeedProduceResourceList();
            foreach (CityFieldInfo cityField in city.FieldList.Values)
            {
                MapFieldInfo mapField = cityField.MapField;
                PtCityFieldInfo f = new PtCityFieldInfo();
                f.PosX = mapField.MapPos.X;
                f.PosY = mapField.MapPos.Y;
                f.FieldType = mapField.FieldType;
                f.Level = (byte)mapField.Level;
                f.AddResourceID = EnumNamed.None;
                if (produceList != null)
                {
                    foreach (ResourceInfo resource in produceList)
                    {
                        // The loop stops at the first produced resource whose FieldAddTypes
                        // contains the field type's integer text. Earlier entries in the list
                        // therefore take precedence when a type matches more than one resource.
                        if (resource.FieldAddTypes.Contains(((int)mapField.FieldType).ToString()))
                        {
                            f.AddResourceID = resource.NamedID;
                            break;
                        }
                    }
                }
                MapFieldLevelInfo fieldLevel = MapFieldLevelInfoManager.Instance.GetItem(mapField.FieldType, mapField.Level);
                // With no level entry for this field type and level, the bonus rate is 0.
                f.AddRate = (byte)(fieldLevel != null ? fieldLevel.AddRate : 0);
                // Speciality and the residence counts are always sent as empty or zero from here.
                f.Speciality = "";
                f.ResidenceArmyNum = 0;
                f.ResidenceGeneralNum = 0;
                f.GatherStatus = cityField.GatherStatus;
                f.GatherStartTime = cityField.GatherStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                pt.CityFieldList.Add(f);
            }

            pt.CityEnslaveList = new PtCityEnslaveList();
            foreach (CityEnslaveInfo enslave in city.EnslaveCityList.Values)
                pt.CityEnslaveList.Add(ConvertCityEnslaveInfo(enslave));

            pt.CityTechnologyList = new PtCityTechnologyList();
            // Technologies belong to the emperor, not the city, so the same list appears for each
            // of his cities. Only AvailableLevel is computed against this particular city.
            if (city.Emperor != null && city.Emperor.TechnologyList != null)
            {
                foreach (EmperorTechnologyInfo tech in city.Emperor.TechnologyList.Values)
                {
                    PtCityTechnologyInfo t = new PtCityTechnologyInfo();
                    t.TechnologyNamedID = tech.TechnologyItem != null ? tech.TechnologyItem.NamedID : EnumNamed.None;
                    t.Level = (byte)tech.Level;
                    t.AvailableLevel = (byte)tech.GetAvailableLevel(city);
                    t.ResearchStatus = tech.ResearchStatus;
                    t.ResearchStartTime = tech.ResearchStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                    t.ResearchSpend = ConvertTimeSpend(tech.ResearchSpend);
                    t.ResearchSpendLeft = GetTimeSpendLeft(tech.ResearchStartTime, tech.ResearchSpend, now);
                    t.ResearchCityID = tech.ResearchCityID;
                    pt.CityTechnologyList.Add(t);
                }
            }

            pt.CitySoldierList = new PtCitySoldierList();
            foreach (CitySoldierInfo soldier in city.HoldedSoldierList.Values)
            {
                PtCitySoldierInfo s = new PtCitySoldierInfo();
                s.SoldierID = soldier.SoldierItem != null ? soldier.SoldierItem.SoldierID : 0;
                s.Num = soldier.Num;
                s.InjuredNum = soldier.InjuredNum;
                s.FleeNum = soldier.FleeNum;
                pt.CitySoldierList.Add(s);
            }

            // SoldierTrainingList: key = barrack position, value = that barrack's queue.
            pt.CitySoldierTrainList = new PtCitySoldierTrainList();
            // The outer loop walks the barracks, and the inner loop walks each barrack's queue.
            // The flattened list keeps the position of each entry in BarrackPos.
            foreach (ArrayList trainList in city.SoldierTrainingList.Values)
            {
                foreach (CitySoldierTrainInfo train in trainList)
                {
                    PtCitySoldierTrainInfo s = new PtCitySoldierTrainInfo();
                    s.RecruitID = train.RecruitID;
                    // A training entry without a barracks reference is sent with position 0.
                    s.BarrackPos = (byte)(train.Barracks != null ? train.Barracks.Position : 0);
                    s.SoldierID = train.SoldierItem != null ? train.SoldierItem.SoldierID : 0;
                    s.RecruitNum = train.RecruitNum;
                    s.RecruitTime = train.RecruitTime.ToString("yyyy-MM-dd HH:mm:ss");
                    s.TrainStartTime = train.TrainStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                    s.TrainSpend = ConvertTimeSpend(train.TrainSpend);
                    s.TrainSpendLeft = GetTimeSpendLeft(train.TrainStartTime, train.TrainSpend, now);
                    pt.CitySoldierTrainList.Add(s);
                }
            }

            pt.CityDefenceList = new PtCityDefenceList();
            foreach (CityDefenceInfo defence in city.HoldedDefenceList.Values)
            {
                PtCityDefenceInfo d = new PtCityDefenceInfo();
                d.DefenceID = defence.DefenceItem != null ? defence.DefenceItem.DefenceID : 0;
                d.Num = defence.Num;
                pt.CityDefenceList.Add(d);
            }

            pt.CityDefenceBuildList = new PtCityDefenceBuildList();
            foreach (CityDefenceBuildInfo defenceBuild in city.DefenceBuildingList)
            {
                PtCityDefenceBuildInfo d = new PtCityDefenceBuildInfo();
                d.BuildID = defenceBuild.BuildID;
                d.DefenceID = defenceBuild.DefenceItem != null ? defenceBuild.DefenceItem.DefenceID : 0;
                d.BuildNum = defenceBuild.BuildNum;
                d.LayoutTime = defenceBuild.LayoutTime.ToString("yyyy-MM-dd HH:mm:ss");
                d.BuildStartTime = defenceBuild.BuildStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                d.BuildSpend = ConvertTimeSpend(defenceBuild.BuildSpend);
                d.BuildSpendLeft = GetTimeSpendLeft(defenceBuild.BuildStartTime, defenceBuild.BuildSpend, now);
                pt.CityDefenceBuildList.Add(d);
            }

            // 武将: the city's own generals, then its captives.
            pt.CityGeneralList = new PtGeneralList();
            foreach (GeneralInfo general in city.GeneralList.Values)
                pt.CityGeneralList.Add(ConvertGeneralInfo(general));
            // Captives are appended after the city's own generals in the same list. Nothing in the
            // record is set here to separate the two groups.
            foreach (GeneralInfo general in city.CaptivedGeneralList.Values)
                pt.CityGeneralList.Add(ConvertGeneralInfo(general));

            pt.DepotSaveRateList = new PtDepotSaveRateList();
            foreach (DepotSaveRateInfo saveRate in city.DepotSaveRateList.Values)
            {
                PtDepotSaveRateInfo d = new PtDepotSaveRateInfo();
                d.ResourceNamedID = saveRate.ResourceNamedID;
                d.SaveRate = (byte)saveRate.SaveRate;
                pt.DepotSaveRateList.Add(d);
            }

            pt.CityDefenceTacticsList = new PtCityDefenceTacticsList();
            foreach (CityDefenceTacticsInfo tactics in city.DefenceTacticsList.Values)
            {
                PtCityDefenceTacticsInfo d = new PtCityDefenceTacticsInfo();
                d.DefenceClass = (byte)tactics.DefenceClass;
                d.TacticsType = (byte)tactics.TacticsType;
                d.GoWarOrder = (byte)tactics.GoWarOrder;
                d.GoWarWithSoldier = tactics.GoWarWithSoldier;
                d.General1 = tactics.General1;
                d.MagicUse1 = tactics.MagicUse1;
                d.General2 = tactics.General2;
                d.MagicUse2 = tactics.MagicUse2;
                d.General3 = tactics.General3;
                d.MagicUse3 = tactics.MagicUse3;
                d.General4 = tactics.General4;
                d.MagicUse4 = tactics.MagicUse4;
                d.General5 = tactics.General5;
                d.MagicUse5 = tactics.MagicUse5;
                pt.CityDefenceTacticsList.Add(d);
            }

            pt.State = (byte)city.State;
            pt.StateChangeTime = city.StateChangeTime.ToString("yyyy-MM-dd HH:mm:ss");
            // These are copied from the refresh record so that they match the gold figures sent
            // above.
            pt.LairdTax = refresh.LairdTax;
            pt.SlaveGold = refresh.SlaveGold;
            pt.Endurance = city.Endurance;
            return pt;
        }

        /// <summary>
        /// A vassal city as its overlord sees it. EnslaveSeconds and AddReputation are worked out
        /// at the server's current time.
        /// </summary>
        public PtCityEnslaveInfo ConvertCityEnslaveInfo(CityEnslaveInfo enslave)
        {
            // The current time is read once, so EnslaveSeconds and AddReputation are worked out at
            // the same instant.
            DateTime now = GetTime();
            PtCityEnslaveInfo pt = new PtCityEnslaveInfo();
            pt.UserID = enslave.UserID;
            pt.EmperorName = enslave.EmperorName;
            pt.Gender = (byte)enslave.Gender;
            pt.Icon = enslave.Icon;
            pt.Reputation = enslave.Reputation.ToString();
            pt.CityID = enslave.CityID;
            pt.CityName = enslave.CityName;
            MapPosInfo pos = enslave.Position;
            pt.PosX = pos.X;
            pt.PosY = pos.Y;
            int officialLevel = enslave.OfficialLevel;
            pt.OfficialLevel = (byte)officialLevel;
            pt.Population = enslave.Population;
            pt.FeudName = enslave.FeudName;
            pt.EnslaveTime = enslave.EnslaveTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The seconds are counted since enslavement, for example 5400 for a city enslaved 90
            // minutes ago. A future EnslaveTime is clamped to 0.
            pt.EnslaveSeconds = (int)Math.Max(0, (now - enslave.EnslaveTime).TotalSeconds);
            // The reputation gain depends on how long the city has been held and on its official
            // level, which is read once above and reused here.
            pt.AddReputation = CityEnslaveInfo.CalcAddReputation(now, enslave.EnslaveTime, officialLevel);
            return pt;
        }
        #endregion

        #region 军队
        /// <summary>
        /// An army in full. The target is named as the reports name it: the city on the field,
        /// else the stronghold, elfland or elite field there, else the terrain. The generals are
        /// listed in attack order.
        /// </summary>
        public PtArmyInfo ConvertArmyInfo(ArmyInfo army)
        {
            // This one time reading serves TaskTimeSpendLeft below.
            DateTime now = GetTime();
            PtArmyInfo pt = new PtArmyInfo();
            // An army with no city is sent with an empty emperor name and an empty league.
            pt.EmperorName = army.City != null ? army.City.Emperor.EmperorName : "";
            pt.League = army.City != null ? army.City.Emperor.League : "";
            pt.ArmyID = army.ArmyID;
            pt.Task = army.Task;
            pt.Status = army.Status;
            pt.IsInBzm = army.IsInBuZhouMountainManager;
            pt.BelongName = army.City != null ? army.City.CityName : "";
            // Without a home city, the army's own map position stands in as its belonging
            // position.
            pt.BelongPosX = army.City != null ? army.City.Position.X : army.MapPos.X;
            pt.BelongPosY = army.City != null ? army.City.Position.Y : army.MapPos.Y;

            string targetName = "";
            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);
            if (targetField != null)
            {
                PlayerCityInfo targetCity = null;
                // The city on the target field is found through the field's owner, so a field
                // whose owner is unknown never yields a city name.
                EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
                if (targetEmperor != null)
                    targetCity = targetEmperor.GetCity(targetField.CityID);
                AdvFieldInfo advField = AdvFieldManager.Instance.GetAdvFieldInfo(army.TargetPos);
                // Names are taken in a fixed order: a built city, then a stronghold, then an
                // elfland, then an elite field, and finally the terrain name. A field that is both
                // a stronghold and an elite field shows the stronghold name.
                if (targetField.HasBuildCity && targetCity != null)
                    targetName = targetCity.CityName;
                else if (targetField.PointID > 0)
                    targetName = targetField.PointName;
                else if (targetField.ElflandID > 0)
                    targetName = targetField.ElflandName;
                else if (advField != null)
                    targetName = advField.AdvFieldName;
                else
                    targetName = targetField.FieldTypeName;
            }
            pt.TargetName = targetName;
            pt.TargetPosX = army.TargetPos.X;
            pt.TargetPosY = army.TargetPos.Y;
            pt.EncampmentTimeSpend = ConvertTimeSpend(army.EncampmentTimeSpend);

            pt.ResourceTakeList = new PtArmyResourceTakeList();
            if (army.TakeResourceList != null)
            {
                // Each entry of the resource table becomes one take record.
                foreach (DictionaryEntry de in army.TakeResourceList)
                {
                    PtArmyResourceTakeInfo r = new PtArmyResourceTakeInfo();
                    // The key is unboxed as EnumNamed, so the table's keys must be stored as that
                    // enum. Convert.ToInt32 accepts any numeric value type for the amount.
                    r.ResourceNamedID = (EnumNamed)de.Key;
                    r.TakeNum = Convert.ToInt32(de.Value);
                    pt.ResourceTakeList.Add(r);
                }
            }

            pt.GeneralLeadList = new PtArmyGeneralLeadList();
            if (army.GeneralLeadList != null)
            {
                // The leads are copied into a list because the order of the dictionary's Values is
                // not defined. Sorting the copy fixes the order sent to the client.
                List<ArmyGeneralLeadInfo> leads = new List<ArmyGeneralLeadInfo>();
                foreach (ArmyGeneralLeadInfo lead in army.GeneralLeadList.Values)
                    leads.Add(lead);
                // The sort is ascending by OrderID. With order IDs 3, 1 and 2, the list goes out
                // in the order 1, 2, 3.
                leads.Sort((a, b) => a.OrderID.CompareTo(b.OrderID));
                foreach (ArmyGeneralLeadInfo lead in leads)
                {
                    PtArmyGeneralLeadInfo g = new PtArmyGeneralLeadInfo();
                    GeneralInfo general = lead.General ?? new GeneralInfo();    // a Translate army moves soldiers without generals
                    g.GeneralName = general.Name;
                    g.GeneralShowName = general.ShowName;
                    g.GeneralLevel = general.Level;
                    g.ProfessionType = (byte)general.ProfessionType;
                    g.MagicUse = lead.MagicUse;
                    // The soldier the lead is expected to lead takes precedence. Otherwise the
                    // general's own lead soldier is used, and 0 is sent when neither exists.
                    SoldierInfo soldier = lead.ExpectLeadSoldier != null ? lead.ExpectLeadSoldier : general.LeadSoldier;
                    g.SoldierID = soldier != null ? soldier.SoldierID : 0;
                    g.TakeNum = lead.Num;
                    // The blear count is derived from the number of soldiers the lead takes, by
                    // the army manager's rule.
                    g.BlearNum = ArmyManager.Instance.GetSoldierBlearNum(lead.Num);
                    g.State = general.State;
                    g.TransWorkTimes = general.TransformWorkTimes;
                    pt.GeneralLeadList.Add(g);
                }
            }

            pt.TaskStartTime = army.TaskStartTime.ToString("yyyy-MM-dd HH:mm:ss");
            pt.TaskTimeSpend = ConvertTimeSpend(army.TaskTimeSpend);
            // The time left for the task is measured from TaskStartTime. It follows
            // GetTimeSpendLeft, including the whole-duration case for a start date in 1900 or
            // earlier.
            pt.TaskTimeSpendLeft = GetTimeSpendLeft(army.TaskStartTime, army.TaskTimeSpend, now);
            pt.ArriveTime = army.ArriveTime.ToString("yyyy-MM-dd HH:mm:ss");
            pt.WorkStartTime = army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The work duration is end minus start. It is clamped to 0 when the end lies before
            // the start, so the spend record never carries negative parts.
            long workMilliseconds = (long)(army.WorkEndTime - army.WorkStartTime).TotalMilliseconds;
            pt.WorkTimeSpend = ConvertTimeSpend(TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(Math.Max(workMilliseconds, 0)));
            pt.FightResult = army.FightResult;
            pt.FightOrder = (byte)army.FightOrder;
            pt.FightType = (byte)army.FigthType;
            return pt;
        }
        #endregion

        #region 地图
        /// <summary>
        /// A map field as the given emperor sees it. Relation: a city is his own, his vassal
        /// (EnslavedCity), his overlord (LairdCity), allied (same league or friendly guild),
        /// hostile (enemy guild) or neutral; an elfland is explored or not by him; a stronghold is
        /// his guild's, a friendly or enemy guild's, or normal; any other field is empty, his own,
        /// allied or neutral.
        /// </summary>
        public PtMapFieldInfo ConvertMapFieldInfo(MapFieldInfo field, EmperorInfo emperor)
        {
            // The owner is resolved from the field's OwnerID. The owner's city is found only when
            // that emperor exists.
            EmperorInfo owner = EmperorManager.Instance.GetEmperor(field.OwnerID);
            PlayerCityInfo ownerCity = owner != null ? owner.GetCity(field.CityID) : null;
            GuildTable guildTable = Singleton<GuildTable>.Instance;

            PtMapFieldInfo pt = new PtMapFieldInfo();
            pt.PosX = field.MapPos.X;
            pt.PosY = field.MapPos.Y;
            pt.Area = field.Area;
            pt.FieldType = field.FieldType;
            pt.Level = (byte)field.Level;
            pt.Geography = field.Geography;
            pt.AddResourceID = EnumNamed.None;
            // The bonus resource and rate follow the same first-match rule as the fields in
            // ConvertCityInfo.
            ArrayList produceList = ResourceInfoManager.Instance.GetNeedProduceResourceList();
            if (produceList != null)
            {
                foreach (ResourceInfo resource in produceList)
                {
                    if (resource.FieldAddTypes.Contains(((int)field.FieldType).ToString()))
                    {
                        pt.AddResourceID = resource.NamedID;
                        break;
                    }
                }
            }
            MapFieldLevelInfo fieldLevel = MapFieldLevelInfoManager.Instance.GetItem(field.FieldType, field.Level);
            pt.AddRate = (byte)(fieldLevel != null ? fieldLevel.AddRate : 0);
            // A gather state is read only for a non-city field that belongs to an owner's city.
            // Every other field reports Normal.
            CityFieldInfo cityField = (!field.HasBuildCity && ownerCity != null) ? ownerCity.GetField(field.MapPos) : null;
            pt.GatherState = cityField != null ? cityField.GatherStatus : EnumGatherStatus.Normal;
            pt.IsNPC = field.IsNPC;
            pt.HasBuildCity = field.HasBuildCity;
            pt.CityType = (byte)field.CityType;
            pt.IsMainCity = field.IsMainCity;
            pt.CityName = field.CityName;
            pt.EmperorName = field.EmperorName;
            pt.FlagName = field.FlagName;
            // The owner's current reputation is preferred over the copy stored on the field.
            pt.Reputation = (owner != null ? owner.Reputation : field.Reputation).ToString();
            pt.League = field.League;
            // Camp 0 is sent when the field has no known owner.
            pt.Camp = (byte)(owner != null ? owner.Camp : 0);
            pt.FeudName = field.FeudName;
            pt.PeaceStatus = field.PeaceStatus;

            EnumFieldRelation relation;
            // The two are allied when they share a non-empty league or their guilds are friends.
            // The empty-string check stops two league-less emperors from counting as allied.
            bool allied = owner != null && emperor != null &&
                ((owner.League != "" && owner.League == emperor.League) || guildTable.IsFriend(emperor.UserID, owner.UserID));
            if (field.HasBuildCity)
            {
                bool isLaird = false;
                // The viewer is this city's vassal if any of his own cities names this field's
                // owner and city as its overlord.
                if (emperor != null && emperor.CityList != null)
                {
                    foreach (PlayerCityInfo myCity in emperor.CityList.Values)
                    {
                        if (myCity.LairdUserID == field.OwnerID && myCity.LairdCityID == field.CityID)
                        {
                            isLaird = true;
                            break;
                        }
                    }
                }
                // The checks run in a fixed order. Own city first, then vassal, overlord, allied,
                // hostile, and neutral last, so an allied overlord still shows as LairdCity.
                if (emperor != null && field.OwnerID == emperor.UserID)
                    relation = EnumFieldRelation.MySelfCity;
                else if (emperor != null && ownerCity != null && ownerCity.LairdUserID == emperor.UserID)
                    relation = EnumFieldRelation.EnslavedCity;
                else if (isLaird)
                    relation = EnumFieldRelation.LairdCity;
                else if (allied)
                    relation = EnumFieldRelation.AlliedCity;
                else if (owner != null && emperor != null && guildTable.IsEnemy(emperor.UserID, owner.UserID))
                    relation = EnumFieldRelation.HostileCity;
                else
                    relation = EnumFieldRelation.NeutralCity;
            }
            else if (field.ElflandID > 0)
            {
                // An elfland counts as explored when the viewer has an explore record for it. A
                // null viewer always sees it as unexplored.
                relation = (emperor != null && emperor.GetElflandExplore(field.ElflandID) != null)
                    ? EnumFieldRelation.ExploringElfland : EnumFieldRelation.UnExploreElfland;
            }
            else if (field.PointID > 0)
            {
                StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(field.PointID);
                Guild myGuild = emperor != null ? guildTable.GetUserGuild(emperor.UserID) : null;
                // An unknown stronghold, one with no owning guild, or a viewer with no guild all
                // give NormalPoint.
                if (point == null || point.OwnerGuildID <= 0 || myGuild == null)
                    relation = EnumFieldRelation.NormalPoint;
                else if (myGuild.Id == point.OwnerGuildID)
                    relation = EnumFieldRelation.SelfPoint;
                else if (myGuild.Friends != null && myGuild.Friends.Exists(g => g.Id == point.OwnerGuildID))
                    relation = EnumFieldRelation.FrientPoint;
                else if (myGuild.Enemies != null && myGuild.Enemies.Exists(g => g.Id == point.OwnerGuildID))
                    relation = EnumFieldRelation.HostilePoint;
                else
                    relation = EnumFieldRelation.NormalPoint;
            }
            else if (field.OwnerID <= 0)
                relation = EnumFieldRelation.EmptyField;
            else if (emperor != null && field.OwnerID == emperor.UserID)
                relation = EnumFieldRelation.MySelfField;
            else if (allied)
                relation = EnumFieldRelation.AlliedField;
            else
                relation = EnumFieldRelation.NeutralField;
            // A field that is none of city, elfland or stronghold is EmptyField when it has no
            // owner. Otherwise it is the viewer's own field, an allied field, or neutral, without
            // the hostile case that applies to cities.
            pt.Relation = relation;

            // Wasteland and StateChangeTime carry the owning city's state only for a built city.
            // Other fields send 0 and the 1900-01-01 date.
            pt.Wasteland = (byte)(field.HasBuildCity && ownerCity != null ? ownerCity.State : 0);
            pt.StateChangeTime = (field.HasBuildCity && ownerCity != null ? ownerCity.StateChangeTime : Convert.ToDateTime("1900-01-01")).ToString("yyyy-MM-dd HH:mm:ss");
            pt.CityDescribe = field.HasBuildCity && ownerCity != null ? ownerCity.GetFamousCityDescribe() : "";
            pt.vipType = field.vipType;
            pt.ElflandID = field.ElflandID;
            pt.ElflandName = field.ElflandName;
            pt.ElflandMainPosX = field.ElflandMainPosX;
            pt.ElflandMainPosY = field.ElflandMainPosY;
            pt.ElflandType = field.ElflandType;
            pt.ElflandFloorNum = (byte)field.ElflandFloorNum;
            pt.ElflandDescribe = field.ElflandDescribe;
            pt.PointID = field.PointID;
            pt.PointName = field.PointName;
            pt.PointMainPosX = field.PointMainPosX;
            pt.PointMainPosY = field.PointMainPosY;
            pt.PointIcon = field.PointIcon;
            pt.PointDescribe = field.PointDescribe;

            // 据点: its item and owning guild.
            pt.PointItemName = "";
            pt.OwnerGuild = "";
            pt.OwnerGuildLeader = "";
            // The stronghold's item and owner details are filled in only when the stronghold is
            // known. Otherwise PointItemID and the guild's number fields keep their defaults.
            if (field.PointID > 0)
            {
                StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(field.PointID);
                if (point != null)
                {
                    pt.PointItemID = point.PointItemID;
                    GoodsInfo pointItem = point.PointItem;
                    pt.PointItemName = pointItem != null ? pointItem.GoodsName : "";
                    // An OwnerGuildID of 0 or below means no owner, and the OwnerGuild reference
                    // is then not read.
                    Guild ownerGuild = point.OwnerGuildID > 0 ? point.OwnerGuild : null;
                    if (ownerGuild != null)
                    {
                        pt.OwnerGuild = ownerGuild.Name;
                        pt.OwnerGuildID = ownerGuild.Id;
                        pt.OwnerGuildLevel = (byte)ownerGuild.Level;
                        EmperorInfo leader = EmperorManager.Instance.GetEmperor(ownerGuild.Chairman);
                        pt.OwnerGuildLeader = leader != null ? leader.EmperorName : "";
                        // Guild factions 0 and 1 are camps 1 and 2, as EmperorInfo.Camp maps them.
                        pt.OwnerGuildCamp = (byte)(ownerGuild.Faction == 0 ? 1 : (ownerGuild.Faction == 1 ? 2 : 0));
                        pt.OwnerGuildMemberCount = (int)ownerGuild.MemberCount;
                    }
                }
            }

            // 精英野怪 at this position.
            AdvFieldInfo advField = AdvFieldManager.Instance.GetAdvFieldInfo(field.MapPos);
            // The text fields start empty, so a field without an elite monster sends empty strings
            // rather than nulls.
            pt.AdvFieldName = "";
            pt.AdvFieldDescribe = "";
            if (advField != null)
            {
                pt.AdvFieldID = advField.AdvFieldID;
                pt.AdvFieldName = advField.AdvFieldName;
                pt.AdvFieldIcon = advField.AdvFieldIcon;
                pt.AdvFieldDescribe = advField.AdvFieldDescribe;
                pt.AdvFieldPopulation = advField.CurrTotalPopulation;
            }
            return pt;
        }
        #endregion

        #region 不周山与名山洞府
        public PtMountainInfo ConvertBuZhouMountainInfo(BuZhouMountainInfo mountain)
        {
            PtMountainInfo pt = new PtMountainInfo();
            pt.mountainID = mountain.mountainID;
            pt.floorCnt = mountain.floorCnt;
            pt.mountainDescribe = mountain.describe;
            return pt;
        }

        /// <summary>
        /// A floor as seen by a player who has cleared floors up to exploredFloor: a fight floor
        /// already cleared (FloorID not above exploredFloor) is no longer a fight for him. The
        /// floor's holding generals are always listed.
        /// </summary>
        public PtBuZhouMountainFloorInfo ConvertBuZhouMountainFloorInfo(BuZhouMountainFloorInfo floor, int exploredFloor)
        {
            PtBuZhouMountainFloorInfo pt = new PtBuZhouMountainFloorInfo();
            pt.GeneralList = new PtGeneralList();
            if (floor == null)
            {
                pt.FloorName = "";
                pt.FloorDescribe = "";
                return pt;
            }
            // The floor ID is narrowed to a byte for the wire.
            pt.FloorID = (byte)floor.floorID;
            pt.FloorName = floor.floorName;
            pt.FloorDescribe = floor.floorDescribe;
            // A floor is a fight only when it is marked as one and lies above the cleared floor.
            // With exploredFloor 3, floor 3 is no longer a fight, while a fight floor 4 still is.
            pt.IsFight = floor.isFight == 1 && floor.floorID > exploredFloor;
            foreach (GeneralInfo general in floor.holdedGeneralList.Values)
                pt.GeneralList.Add(ConvertGeneralInfo(general));
            return pt;
        }

        public PtElflandInfo ConvertElflandInfo(ElflandInfo elfland)
        {
            PtElflandInfo pt = new PtElflandInfo();
            pt.ElflandID = elfland.ElflandID;
            pt.ElflandName = elfland.ElflandName;
            pt.MainPosX = elfland.MapPos.X;
            pt.MainPosY = elfland.MapPos.Y;
            pt.ElflandType = elfland.ElflandType;
            pt.ElflandLevel = (byte)elfland.ElflandLevel;
            pt.ElflandDescribe = elfland.ElflandDescribe;
            pt.FloorNum = (byte)elfland.FloorNum;
            return pt;
        }

        /// <summary>
        /// Same rule as ConvertBuZhouMountainFloorInfo: exploredFloor is the highest floor the
        /// player has cleared.
        /// </summary>
        public PtElflandFloorInfo ConvertElflandFloorInfo(ElflandFloorInfo floor, int exploredFloor)
        {
            PtElflandFloorInfo pt = new PtElflandFloorInfo();
            pt.GeneralList = new PtGeneralList();
            if (floor == null)
            {
                pt.FloorName = "";
                pt.FloorDescribe = "";
                return pt;
            }
            // A null floor returns early above, with empty texts and an empty general list, and
            // FloorID and IsFight left at their defaults.
            pt.FloorID = (byte)floor.FloorID;
            pt.FloorName = floor.FloorName;
            pt.FloorDescribe = floor.FloorDescribe;
            // This is the same test as for mountain floors: with exploredFloor 2, a fight floor 2
            // is cleared, and fight floor 3 is still a fight.
            pt.IsFight = floor.IsFight == 1 && floor.FloorID > exploredFloor;
            foreach (GeneralInfo general in floor.HoldedGeneralList.Values)
                pt.GeneralList.Add(ConvertGeneralInfo(general));
            return pt;
        }
        #endregion

        #region 君主
        /// <summary>
        /// The emperor's profile. FengShenPoint is the tower (PVP) credit, SpareTimes the whole or
        /// started days of peace left, and Transform the state set by an active "制造假象" effect
        /// (goods 4907, Data1), 0 without one.
        /// </summary>
        public PtEmperorInfo ConvertEmperorInfo(EmperorInfo emperor)
        {
            // One time reading serves the status time left, SpareTimes and the expiry test of the
            // cumulative effects.
            DateTime now = GetTime();
            PtEmperorInfo pt = new PtEmperorInfo();
            pt.UserID = emperor.UserID;
            pt.IsNPC = emperor.IsNPC;
            pt.EmperorName = emperor.EmperorName;
            pt.Gender = (byte)emperor.Gender;
            pt.Icon = emperor.Icon;
            pt.FlagName = emperor.FlagName;
            pt.Camp = (byte)emperor.Camp;
            pt.Reputation = emperor.Reputation.ToString();
            pt.Repute = emperor.Repute;
            pt.OfficialPos = emperor.OfficialPos != null ? emperor.OfficialPos.Name : "";
            DukePosInfo dukePos = emperor.DukePos;
            pt.DukePos = dukePos != null ? dukePos.Name : "";
            pt.League = emperor.League;
            pt.LeagueOfficialPos = emperor.LeagueOfficialPos;
            pt.LeagueProffer = emperor.LeagueProffer;
            pt.PointBouns = emperor.PointBouns.ToString();
            pt.PlayerStatus = emperor.PlayerStatus;
            pt.PlayerStatusEndTime = emperor.PlayerStatusEndTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The seconds left in the current player status are negative once the status end time
            // has passed.
            double statusLeft = (emperor.PlayerStatusEndTime - now).TotalSeconds;
            // A status that has ended reports 0. Otherwise the seconds are capped at int.MaxValue
            // before the cast.
            pt.PlayerStatusTimeLeft = statusLeft > 0 ? (int)Math.Min(statusLeft, int.MaxValue) : 0;
            pt.PeaceStatus = emperor.PeaceStatus;
            pt.FavoriteList = new PtFavoriteList();
            if (emperor.FavoriteInfoList != null)
            {
                foreach (FavoriteInfo favorite in emperor.FavoriteInfoList.Values)
                {
                    PtFavoriteInfo f = new PtFavoriteInfo();
                    f.PosX = favorite.MapPos.X;
                    f.PosY = favorite.MapPos.Y;
                    f.CollectName = favorite.CollectName;
                    f.Describe = favorite.Describe;
                    pt.FavoriteList.Add(f);
                }
            }
            pt.FengShenPoint = emperor.PVPCredit.ToString();
            // Peace days are rounded up. 90,000 seconds (1.04 days) gives 2, and exactly 86,400
            // seconds gives 1.
            pt.SpareTimes = (emperor.PlayerStatus == EnumPlayerStatus.Peace && statusLeft > 0) ? (int)Math.Ceiling(statusLeft / 86400.0) : 0;
            pt.NewInduct = (byte)emperor.NewInduct;
            pt.InductStep = emperor.InductStep;
            int transform = 0;
            if (emperor.CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in emperor.CumulateEffectList.Values)
                {
                    // Expired effects are skipped, including one expiring at exactly this instant.
                    if (cumulate.ExpireTime <= now) continue;
                    // Each effect names a goods group, and the group's goods are searched for the
                    // transform goods.
                    Hashtable goodsList = GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                    if (goodsList == null) continue;
                    foreach (GoodsInfo goods in goodsList.Values)
                    {
                        if (goods.GoodsID == 4907)
                        {
                            // Prefixing "0" makes an empty or null Data1 parse as 0, while "5"
                            // becomes "05" and parses as 5.
                            transform = HTBaseFunc.StringToInt32("0" + goods.Data1);
                            // The break leaves only the inner goods loop, so later active effects
                            // are still checked. The last matching group in enumeration order sets
                            // the value.
                            break;
                        }
                    }
                }
            }
            pt.Transform = transform;
            pt.OnlineTimeToday = emperor.OnlineTimeToday;
            pt.NumPlayer = emperor.NumPlayer;
            pt.NumFavor = emperor.NumFavor;
            return pt;
        }
        #endregion
    }
}
