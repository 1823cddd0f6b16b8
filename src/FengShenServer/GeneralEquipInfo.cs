/*
 * Computes the stat bonuses a general's equipped item grants, and builds a copy of the item for
 * saving. Every bonus getter returns 0 when Goods is null or Endure is zero or below. Past that
 * check, each kind of item reads a different source: normal gear uses improvement slots raised by
 * socketed gems, magic gear uses a "type-amount" list, and trump gear uses formulas evaluated with
 * DataTable.Compute. GetGemEffectProp is the shared lookup over the three socketed gem goods.
 * GetTrumpInfo loads and caches the trump record that the consume and effect methods evaluate
 * their expressions against.
 */
using System;
using ServerUtility;
using System.Data;

namespace FengShenServer
{
    public class GeneralEquipInfo : EquipBaseInfo
    {
        public int EquipPos = 0;
        /// <summary>
        /// Copies only the members assigned below into a fresh instance; any other member keeps the
        /// value a new instance starts with. Copying _trumpInfo carries over a trump record that is
        /// already loaded, so GetTrumpInfo on the copy skips the lookup.
        /// </summary>
        public GeneralEquipInfo DbSaveClone()
        {
            GeneralEquipInfo _generalEquipInfo = new GeneralEquipInfo();
            _generalEquipInfo.EquipUniqueID = base.EquipUniqueID;
            _generalEquipInfo.GoodsID = base.GoodsID;
            _generalEquipInfo.Goods = base.Goods;
            _generalEquipInfo.ForgeLevel = base.ForgeLevel;
            _generalEquipInfo.Endure = base.Endure;
            _generalEquipInfo.CurrMaxEndure = base.CurrMaxEndure;
            _generalEquipInfo.EquipPos = this.EquipPos;
            _generalEquipInfo.GiftCertificateOpen = base.GiftCertificateOpen;
            _generalEquipInfo._trumpInfo = this._trumpInfo;
            _generalEquipInfo.HoleGem1 = base.HoleGem1;
            _generalEquipInfo.HoleGem2 = base.HoleGem2;
            _generalEquipInfo.HoleGem3 = base.HoleGem3;
            return _generalEquipInfo;
        }
        /// <summary>
        /// Checks improvement slots 1 to 5 through GetImprove, in that order. The first slot whose
        /// reported type equals addType wins, and its amount passes through
        /// GetSuitAddBasePredicable to pick up the gem percentage bonuses. If no slot matches,
        /// types 11 to 18 go to GetSuitAddRate and any other type returns 0. Example: if slot 2
        /// reports type 6 with amount 100, slot 1 is skipped and the result is 100 plus the gem
        /// percentages of 100.
        /// </summary>
        public int GetNormalEquipAdd(int addType)
        {
            if (this.Goods == null || this.Endure <= 0) return 0;
            int useLevel = 0;
            int useNum = 0;
            GetImprove(1, out useLevel, out useNum);
            if (useLevel == addType)
            {
                useNum = GetSuitAddBasePredicable(addType, useNum);
                return useNum;
            }
            GetImprove(2, out useLevel, out useNum);
            if (useLevel == addType)
            {
                useNum = GetSuitAddBasePredicable(addType, useNum);
                return useNum;
            }
            GetImprove(3, out useLevel, out useNum);
            if (useLevel == addType)
            {
                useNum = GetSuitAddBasePredicable(addType, useNum);
                return useNum;
            }
            GetImprove(4, out useLevel, out useNum);
            if (useLevel == addType)
            {
                useNum = GetSuitAddBasePredicable(addType, useNum);
                return useNum;
            }
            GetImprove(5, out useLevel, out useNum);
            if (useLevel == addType)
            {
                useNum = GetSuitAddBasePredicable(addType, useNum);
                return useNum;
            }
            // useNum still holds slot 5's amount here, but GetSuitAddRate replaces it for every
            // type from 11 to 18, so the slot amount never reaches the result.
            if (addType >= 11 && addType <= 18)
            {
                useNum = GetSuitAddRate(addType, useNum);
                return useNum;
            }
            return 0;
        }
        /// <summary>
        /// Data7 holds entries separated by ";" in the form "type-amount", and the first entry
        /// whose type matches wins. The loop stops at the first empty entry, so an empty segment in
        /// the middle cuts the scan short. This method returns 0 when Goods is null or the endurance is zero.
        /// </summary>
        public int GetMagicEquipAdd(int addType)
        {
            if (this.Goods == null || this.Endure <= 0) return 0;
            string data7 = Goods.Data7;
            int currPos = 0;
            string currAttr = "";
            // currPos == 0 forces the first pass, because currAttr starts empty and would
            // otherwise end the loop before any entry is read.
            while (currPos == 0 || currAttr != "")
            {
                currAttr = HTBaseFunc.DepartStr(data7, ";", currPos);
                if (currAttr != "")
                {
                    // Example: an entry "7-30" splits into type 7 and amount 30, so a call with
                    // addType 7 returns 30.
                    int currAddType = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(currAttr, "-", 0)); // 每一属性的类型    
                    int addNum = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(currAttr, "-", 1)); // 每一属性的类型增加的数目
                    if (currAddType == addType) return addNum;
                }
                currPos++;
            }
            return 0;
        }
        /// <summary>
        /// Adds gem-driven percentages of p_baseNum to p_baseNum. Types 6 to 9 first get one
        /// type-specific effect, then effect 253 is added for every type. Both percentages are
        /// taken from the original base, not compounded, and the int cast truncates each one.
        /// Example: base 200 with 10 from the type's effect and 5 from effect 253 gives 200 + 20 +
        /// 10 = 230. Base 15 with 10 adds only 1, because 1.5 truncates.
        /// </summary>
        private int GetSuitAddBasePredicable(int p_addType, int p_baseNum)
        {
            int resultNum = p_baseNum;
            int effectParam1 = 0;
            int effectParam2 = 0;
            // Every lookup in this method passes empty conditions, so a gem counts only if its
            // Data4 and Data5 come out of NullToStr equal to the empty string.
            switch (p_addType)
            {
                case 6:            //武力加成
                    GetGemEffectProp(251, "", "", out effectParam1, out effectParam2);
                    if (effectParam1 != 0) resultNum = resultNum + (int)(p_baseNum * effectParam1 / 100.0);
                    break;
                case 7:             //智力加成
                    GetGemEffectProp(250, "", "", out effectParam1, out effectParam2);
                    if (effectParam1 != 0) resultNum = resultNum + (int)(p_baseNum * effectParam1 / 100.0);
                    break;
                case 8:             //统率加成
                    GetGemEffectProp(252, "", "", out effectParam1, out effectParam2);
                    if (effectParam1 != 0) resultNum = resultNum + (int)(p_baseNum * effectParam1 / 100.0);
                    break;
                case 9:             //速度加成
                    GetGemEffectProp(255, "", "", out effectParam1, out effectParam2);
                    if (effectParam1 != 0) resultNum = resultNum + (int)(p_baseNum * effectParam1 / 100.0);
                    break;               
            }        

            effectParam1 = 0;
            effectParam2 = 0;
            // This runs after the switch, so types with no case above, such as 1 to 5 or 10, still
            // receive this one bonus.
            GetGemEffectProp(253, "", "", out effectParam1, out effectParam2);
            if (effectParam1 != 0) resultNum = resultNum + (int)(p_baseNum * effectParam1 / 100.0);

            return resultNum;
        }

        /// <summary>
        /// Maps each type from 11 to 18 to one gem effect ID and returns that effect's summed first
        /// parameter, discarding p_baseNum. A type outside that range returns p_baseNum unchanged.
        /// When no socketed gem carries the effect, the result is 0.
        /// </summary>
        private int GetSuitAddRate(int p_addType, int p_baseNum)
        {
            int resultNum = p_baseNum;
            int effectParam1 = 0;
            int effectParam2 = 0;
            switch (p_addType)
            {
                case 11:
                    GetGemEffectProp(265, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
                case 12:
                    GetGemEffectProp(266, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
                case 13:
                    GetGemEffectProp(260, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
                case 14:
                    GetGemEffectProp(270, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
                case 15:
                    GetGemEffectProp(261, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
                case 16:
                    GetGemEffectProp(262, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
                case 17:
                    GetGemEffectProp(263, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
                case 18:
                    GetGemEffectProp(264, "", "", out effectParam1, out effectParam2);
                    resultNum = effectParam1;
                    break;
            }

            return resultNum;
        }


        /// <summary>
        /// 获取法宝装备属性
        /// </summary>
        public int GetTrumpEquipAdd(int addType)
        {
            if (this.Goods == null || this.Endure <= 0) return 0;
            int resultNum = 0;
            try
            {
                // Each branch puts ForgeLevel in place of {ForgingLevel} and a base value from
                // Goods into that type's formula, then DataTable.Compute evaluates the arithmetic.
                // Example: the formula "{BaseAtt}+{ForgingLevel}*2" with base "10" and ForgeLevel
                // 3 becomes "10+3*2", giving 16. Types other than 4, 5, 1 and 10 match no branch
                // and stay 0.
                DataTable mydt = new DataTable();
                // 武力解析公式
                if (addType == 4)
                    resultNum = HTBaseFunc.NullToInt(mydt.Compute(Goods.Data8.Replace("{ForgingLevel}", ForgeLevel.ToString())
                                                                            .Replace("{BaseAtt}", Goods.Data7), ""));
                // 防御
                else if (addType == 5)
                    resultNum = HTBaseFunc.NullToInt(mydt.Compute(Goods.Data10.Replace("{ForgingLevel}", ForgeLevel.ToString())
                                                                            .Replace("{BaseDef}", Goods.Data9), ""));
                // 智力
                else if (addType == 1)
                    resultNum = HTBaseFunc.NullToInt(mydt.Compute(Goods.Data12.Replace("{ForgingLevel}", ForgeLevel.ToString())
                                                                            .Replace("{BaseStrength}", Goods.Data11), ""));
                // 速度
                else if (addType == 10)
                    resultNum = HTBaseFunc.NullToInt(mydt.Compute(Goods.Data14.Replace("{ForgingLevel}", ForgeLevel.ToString())
                                                                            .Replace("{BaseEnergy}", Goods.Data13), ""));
            }
            catch { }
            // Any exception, including one from calling Replace on a null formula field, is caught
            // above, so that type's result stays 0.
            return resultNum;
        }

        /// <summary>
        /// Cache filled by GetTrumpInfo. While it is null, every call for a qualifying item
        /// performs the lookup again.
        /// </summary>
        public GoodsTrumpInfo _trumpInfo = null;
        /// <summary>
        /// Loads a trump record only for goods whose Data1 is "6", using Data15 as the ID. The "0"
        /// prefix turns an empty Data15 into "0". Once a record is found it is kept for the life of
        /// this object, even if Goods is replaced later.
        /// </summary>
        public GoodsTrumpInfo GetTrumpInfo()
        {
            if (this.Goods != null && this.Goods.Data1 == "6" && this._trumpInfo == null)
            {
                int trumpMgcID = HTBaseFunc.StringToInt32("0" + this.Goods.Data15);
                _trumpInfo = GoodsTrumpInfoManager.Instance.GetItem(trumpMgcID);
            }
            return _trumpInfo;
        }
        /// <summary>
        /// Returns 0 when the item has no trump record.
        /// </summary>
        public int GetTrumpUseConsumeType()
        {
            int ConsumeType = 0;
            GoodsTrumpInfo _trumpInfo = GetTrumpInfo();
            if (_trumpInfo != null)
            {
                ConsumeType = _trumpInfo.ConsumeType;
            }
            return ConsumeType;
        }
        /// <summary>
        /// Evaluates the trump's consume expression with {ForgingLevel} and {ConsumeBaseNum} filled
        /// in; if evaluation throws, the value stays 0. When a city is given and its emperor has
        /// GeneralStrainTech, the value is then cut by that tech's percentage.
        /// </summary>
        public int GetTrumpUseConsumeVal(PlayerCityInfo city)
        {
            int ConsumeVal = 0;
            GoodsTrumpInfo _trumpInfo = GetTrumpInfo();
            if (_trumpInfo != null)
            {
                DataTable mydt = new DataTable();
                try
                {
                    ConsumeVal = HTBaseFunc.NullToInt(mydt.Compute(_trumpInfo.ConsumeExpression.Replace("{ForgingLevel}", ForgeLevel.ToString())
                                                                                   .Replace("{ConsumeBaseNum}", _trumpInfo.ConsumeBaseNum.ToString()), "")); 
                }
                catch { }
                if (city != null)
                {
                    EmperorTechnologyInfo techInfo = city.Emperor.GetTechnology(EnumNamed.GeneralStrainTech);
                    if (techInfo != null)
                    {
                        int effectVal = techInfo.GetAddNum(city, EnumNamed.None);
                        // Integer arithmetic truncates the cut. Example: 55 with a 15 percent
                        // effect loses 825 / 100 = 8, giving 47.
                        ConsumeVal = ConsumeVal - ConsumeVal * effectVal / 100;
                    }
                }
            }
            return ConsumeVal;
        }
        /// <summary>
        /// Fills {ForgingLevel}, fills {Current} with the target's current value, and fills
        /// {EffectParamBaseNum} with EffectParamBaseNum1 plus _addNum, then evaluates. For example,
        /// a base of 10 and _addNum 5 put 15 into the formula. Returns 0.0 when there is no trump
        /// record or evaluation throws.
        /// </summary>
        public double GetTrumpUseEffectParamVal1(double useObjectCurrentVal, int _addNum)
        {
            double EffectVal = 0.0;
            GoodsTrumpInfo _trumpInfo = GetTrumpInfo();
            if (_trumpInfo != null)
            {
                DataTable mydt = new DataTable();
                try
                {
                    string expression = _trumpInfo.EffectParamExpression1
                                                    .Replace("{ForgingLevel}", ForgeLevel.ToString())
                                                    .Replace("{Current}", useObjectCurrentVal.ToString())
                                                    .Replace("{EffectParamBaseNum}", (_trumpInfo.EffectParamBaseNum1 + _addNum).ToString());

                    EffectVal = HTBaseFunc.NullToDouble(mydt.Compute(expression, ""));
                }
                catch { }
            }
            return EffectVal;
        }
        /// <summary>
        /// Works like GetTrumpUseEffectParamVal1 but uses EffectParamExpression2 and
        /// EffectParamBaseNum2.
        /// </summary>
        public double GetTrumpUseEffectParamVal2(double useObjectCurrentVal, int _addNum)
        {
            double EffectVal = 0.0;
            GoodsTrumpInfo _trumpInfo = GetTrumpInfo();
            if (_trumpInfo != null)
            {
                DataTable mydt = new DataTable();
                try
                {
                    string expression = _trumpInfo.EffectParamExpression2  
                                                     .Replace("{ForgingLevel}", ForgeLevel.ToString())
                                                     .Replace("{Current}", useObjectCurrentVal.ToString())
                                                     .Replace("{EffectParamBaseNum}", (_trumpInfo.EffectParamBaseNum2 + _addNum).ToString());
                
                    EffectVal = HTBaseFunc.NullToDouble(mydt.Compute(expression, ""));
                }
                catch { }
            }
            return EffectVal;
        }

        /// <summary>
        /// Checks each of the three socketed gems twice. The first pass treats Data1 as the effect
        /// ID, paired with Data2 and Data3. The second pass treats Data6 as the effect ID, paired
        /// with Data7 and Data8. A gem counts only if its Data4 and Data5 match the two conditions.
        /// effectParam1 sums the amounts of every match, while effectParam2 is overwritten, so the
        /// last match in the order below supplies it. Example: gems 1 and 3 carrying the effect
        /// with amounts 5 and 8 give effectParam1 = 13.
        /// </summary>
        public void GetGemEffectProp(int effectID, string effectCond1,string effectCond2, out int    effectParam1, out int    effectParam2)
        {
            effectParam1 = 0;
            effectParam2 = 0;
            // The "0" prefix turns an empty field into "0" before conversion.
            if (this.HoleGemGoods1 != null && 
                HTBaseFunc.StringToInt32("0" + this.HoleGemGoods1.Data1) == effectID        &&
                HTBaseFunc.NullToStr(this.HoleGemGoods1.Data4) == effectCond1  &&
                HTBaseFunc.NullToStr(this.HoleGemGoods1.Data5) == effectCond2)
            {
                effectParam1 = effectParam1 + HTBaseFunc.StringToInt32("0" + this.HoleGemGoods1.Data2);
                effectParam2 = HTBaseFunc.StringToInt32("0" + this.HoleGemGoods1.Data3);
            }
            if (this.HoleGemGoods2 != null   && 
                HTBaseFunc.StringToInt32("0" + this.HoleGemGoods2.Data1) == effectID       &&
                HTBaseFunc.NullToStr(this.HoleGemGoods2.Data4) == effectCond1 &&
                HTBaseFunc.NullToStr(this.HoleGemGoods2.Data5) == effectCond2)
            {
                effectParam1 = effectParam1 + HTBaseFunc.StringToInt32("0" + this.HoleGemGoods2.Data2);
                effectParam2 = HTBaseFunc.StringToInt32("0" + this.HoleGemGoods2.Data3);
            }
            if (this.HoleGemGoods3 != null   && 
                HTBaseFunc.StringToInt32("0" + this.HoleGemGoods3.Data1) == effectID       &&
                HTBaseFunc.NullToStr(this.HoleGemGoods3.Data4) == effectCond1 &&
                HTBaseFunc.NullToStr(this.HoleGemGoods3.Data5) == effectCond2)
            {
                effectParam1 = effectParam1 + HTBaseFunc.StringToInt32("0" + this.HoleGemGoods3.Data2);
                effectParam2 = HTBaseFunc.StringToInt32("0" + this.HoleGemGoods3.Data3);
            }
            // Second pass over the same gems using the alternate effect fields, so one gem adds
            // twice if both of its IDs match.
            if (this.HoleGemGoods1 != null && 
                HTBaseFunc.StringToInt32("0" + this.HoleGemGoods1.Data6) == effectID            &&
                HTBaseFunc.NullToStr(this.HoleGemGoods1.Data4) == effectCond1  &&
                HTBaseFunc.NullToStr(this.HoleGemGoods1.Data5) == effectCond2)
            {
                effectParam1 = effectParam1 + HTBaseFunc.StringToInt32("0" + this.HoleGemGoods1.Data7);
                effectParam2 = HTBaseFunc.StringToInt32("0" + this.HoleGemGoods1.Data8);
            }
            if (this.HoleGemGoods2 != null   && 
                HTBaseFunc.StringToInt32("0" + this.HoleGemGoods2.Data6) == effectID       &&
                HTBaseFunc.NullToStr(this.HoleGemGoods2.Data4) == effectCond1 &&
                HTBaseFunc.NullToStr(this.HoleGemGoods2.Data5) == effectCond2)
            {
                effectParam1 = effectParam1 + HTBaseFunc.StringToInt32("0" + this.HoleGemGoods2.Data7);
                effectParam2 = HTBaseFunc.StringToInt32("0" + this.HoleGemGoods2.Data8);
            }
            if (this.HoleGemGoods3 != null   && 
                HTBaseFunc.StringToInt32("0" + this.HoleGemGoods3.Data6) == effectID       &&
                HTBaseFunc.NullToStr(this.HoleGemGoods3.Data4) == effectCond1 &&
                HTBaseFunc.NullToStr(this.HoleGemGoods3.Data5) == effectCond2)
            {
                effectParam1 = effectParam1 + HTBaseFunc.StringToInt32("0" + this.HoleGemGoods3.Data7);
                effectParam2 = HTBaseFunc.StringToInt32("0" + this.HoleGemGoods3.Data8);
            }
        }

    }
}
