/*
 * Holds one general's persistent record and works out its live combat and civic figures on demand.
 * Stored base values such as strength, energy, interior, force, brains, level and transfer count
 * are combined on every read with several bonuses: equipment in EquipList, gem suit effects, mount
 * stats, skills in CityGeneralSkillList, buffs, and the owning emperor's league, technology and
 * totem effects. Current strength and energy regenerate lazily from the time elapsed since
 * LastSaveCurrTime rather than through a running tick. DbSaveClone builds the copy handed to the
 * database queue. A timer path releases a captive general seven days after capture, files a report
 * and queues the release save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using ServerUtility;
using FengShenServer.InfoDefine;

namespace FengShenServer
{
    /// <summary>
    /// 武将生涯记录
    /// </summary>
    public class GeneralInfo
    {
        /// <summary>
        /// Capture rate: GeneralType 0 uses the single configured RateToCaptiveGeneral. Any other
        /// type looks up its own rate by ShowName and yields 0 when no famous-general entry exists
        /// for that name.
        /// </summary>
        public int CaptiveRate
        {
            get
            {
                //名将
                if (this.GeneralType == 0)
                {
                    return ConfigInfo.Instance.RateToCaptiveGeneral;
                }
                else//名士
                {
                    FamousGeneralItemInfo FamousInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(this.ShowName);
                    if (FamousInfo != null)
                    {
                        return FamousInfo.CaptiveRate;
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// 武将忠诚度，降低时记录调用堆栈
        /// </summary>
        public int Devotion
        {
            get
            {
                return this._Devotion;
            }
            set
            {
                // Only a decrease is logged, together with the full stack trace, so the code path
                // that lowered devotion can be found. Equal or higher values are stored without
                // logging.
                int oldDevotion = this._Devotion;
                int newDevotion = value;
                this._Devotion = newDevotion;
                if (newDevotion < oldDevotion)
                {
                    SvLogger.Debug("DevotionDuce StackTrace : Num = {0}, {1}, {2}", oldDevotion, newDevotion, Environment.StackTrace);
                }
            }
        }

        /// <summary>
        /// 武将所在城市
        /// </summary>
        public PlayerCityInfo City
        {
            get
            {
                // Resolves the city through the owning emperor on every read. A UserID or CityID
                // of 0 or less, or an unknown emperor, gives null, so once the release timer
                // clears both IDs this returns null.
                if (this.UserID > 0)
                {
                    EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                    if (emperor != null && this.CityID > 0)
                    {
                        return emperor.GetCity(this.CityID);
                    }
                }
                return null;
            }
        }

        #region 经验上限

        /// <summary>
        /// 不同等级的武将不同经验值的上限取值
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public int TopExp(int exp)
        {
            //满级后不在增加
            if (this.Level == 120)
            {
                // At level 120 all gained experience is discarded.
                exp = 0;
            }

            // At level 100, experience is kept only for a general whose Name starts with "_" and
            // that has transferred exactly twice; every other general stops gaining here. Levels
            // other than 100 and 120 pass exp through unchanged, so TopExp(500) at level 99
            // returns 500.
            if (this.Level == 100)
            {
                //后台判断是否是名将，并且第二次转职后到100级的武将大于等于120级以后不再增加经验
                if (this.Name.Substring(0, 1) != "_" || this.TransformWorkTimes != 2)
                {
                    exp = 0;
                }
            }

            return exp;
        }

        #endregion

        /// <summary>
        /// DbSave用克隆函数
        /// </summary>
        /// <returns></returns>
        public GeneralInfo DbSaveClone()
        {
            // Builds a detached record for the database writer. Scalar fields are copied and each
            // equipment item is replaced by its own DbSaveClone, keyed by EquipUniqueID. The timer
            // ID, buff array, ActivePVPEffect, GeneralSkill and IsMoney stay at their defaults on
            // the clone.
            GeneralInfo result = new GeneralInfo();
            result.UserID = this.UserID;
            result.CityID = this.CityID;
            result.MapPos = this.MapPos;
            result.Name = this.Name;
            result.ShowName = this.ShowName;
            result.GeneralType = this.GeneralType;
            result.ProfessionType = this.ProfessionType;
            result.Gender = this.Gender;
            result.Icon = this.Icon;
            result.Describe = this.Describe;
            result.Church = this.Church;
            result.Weapon = this.Weapon;
            result.Level = this.Level;
            result.Price = this.Price;
            result.GenGu = this.GenGu; //增加遗弃武将的根骨存储
            result.CurrExp = this.CurrExp;
            // The raw stored strength and energy are copied, not the CurrStrength/CurrEnergy
            // getters, so regeneration since LastSaveCurrTime is not folded in. Because
            // LastSaveCurrTime is copied too, the clone regenerates the same way when read.
            result.CurrStrength = this._CurrStrength;
            result.BaseStrength = this.BaseStrength;
            result.CurrEnergy = this._CurrEnergy;
            result.BaseEnergy = this.BaseEnergy;
            result.LastSaveCurrTime = this.LastSaveCurrTime;
            // Devotion goes through its setter. Starting from 0 on the new object, only a negative
            // value would trigger the stack-trace log.
            result.Devotion = this.Devotion;
            result.Potential = this.Potential;
            // The Interior, Force and Brains setters write BaseInterior, BaseForce and BaseBrains,
            // so the clone receives base values, not the derived totals.
            result.Interior = this.BaseInterior;
            result.Force = this.BaseForce;
            result.Brains = this.BaseBrains;
            result.InitInterior = this.InitInterior;
            result.InitForce = this.InitForce;
            result.InitBrains = this.InitBrains;
            // A null EquipList stays null on the clone rather than becoming an empty table.
            if (this.EquipList == null)
            {
                result.EquipList = null;
            }
            else
            {
                result.EquipList = new Hashtable();
                foreach (GeneralEquipInfo equip in this.EquipList.Values)
                {
                    result.EquipList.Add(equip.EquipUniqueID, equip.DbSaveClone());
                }
            }
            result.IsCityGuard = this.IsCityGuard;
            // The State setter recomputes IsCityGuard and overrides the value copied on the
            // previous line, unless the state is Fight.
            result.State = this.State;
            result.LeadSoldier = this.LeadSoldier;
            result.LeadSoldierNum = this.LeadSoldierNum;
            result.AutoSupplySoldier = this.AutoSupplySoldier;
            result.LastLevel = this.LastLevel;//增加等级升级函数
            result.UpdAddPotential = this.UpdAddPotential;
            result.UpdDelExp = this.UpdDelExp;
            result.LastInterior = this.LastInterior;
            result.LastForce = this.LastForce;
            result.LastBrains = this.LastBrains;
            result.MetempsychosisState = this.MetempsychosisState;
            result.InitGenGu = this.InitGenGu;//初始根骨
            result.FavorName = this.FavorName;//增加宝物转职
            result.TransformWorkTimes = this.TransformWorkTimes;
            result.ReinforceSoldierID = this.ReinforceSoldierID;
            result.ReinforceScale = this.ReinforceScale;
            result.RaptiveTime = this.RaptiveTime;
            result.LevelBeforeTransformWork = this.LevelBeforeTransformWork; //增加转职对应的等级
            result.PotentialAddByTransformWork = this.PotentialAddByTransformWork;
            result.FinalSkill = this.FinalSkill; //无双技能相位弧度 2011-4-21
            // The skill table is assigned by reference, so the clone and this general share one
            // Hashtable instance.
            result.CityGeneralSkillList = this.CityGeneralSkillList;//增加技能存储 2011-5-25
            result.MoneyTransformWork = this.MoneyTransformWork;
            result.AddPoint = this.AddPoint;//存档增加的经验 2012-1-4
            return result;
        }

        /// <summary>
        /// 装备武器
        /// </summary>
        /// <param name="equip"></param>
        /// <returns></returns>
        public bool AddEquip(GeneralEquipInfo equip)
        {
            // Creates the table on first use. An item whose EquipUniqueID is already present is
            // rejected with false, and the existing entry is kept.
            if (this.EquipList == null)
            {
                this.EquipList = new Hashtable();
            }
            if (this.EquipList.Contains(equip.EquipUniqueID))
            {
                return false;
            }
            this.EquipList.Add(equip.EquipUniqueID, equip);
            return true;
        }

        /// <summary>
        /// 卸下武器
        /// </summary>
        /// <param name="equipUniqueID"></param>
        /// <returns></returns>
        public bool DelEquip(int equipUniqueID)
        {
            // Returns true only when an item with that ID was present and has been removed; a
            // missing table or ID gives false.
            if (this.EquipList == null)
            {
                return false;
            }
            if (this.EquipList.Contains(equipUniqueID))
            {
                this.EquipList.Remove(equipUniqueID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据唯一码查找装备
        /// </summary>
        /// <param name="equipUniqueID"></param>
        /// <returns></returns>
        public GeneralEquipInfo GetEquip(int equipUniqueID)
        {
            if (this.EquipList == null)
            {
                return null;
            }
            // The Hashtable indexer yields null for a missing key, and the as cast yields null for
            // a value that is not equipment, so callers get null rather than an exception.
            return this.EquipList[equipUniqueID] as GeneralEquipInfo;
        }

        /// <summary>
        /// 根据装备位置查找装备
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public GeneralEquipInfo GetEquipByPos(int pos)
        {
            if (this.EquipList == null)
            {
                return null;
            }
            // Returns the first item whose EquipPos matches. Hashtable order is unspecified, so
            // with two items on one position either may come back.
            foreach (GeneralEquipInfo equip in this.EquipList.Values)
            {
                if (equip.EquipPos == pos)
                {
                    return equip;
                }
            }
            return null;
        }



        /// <summary>
        /// 各种关键字buff 加成
        /// </summary>
        public bool AddBuff(EnumBuffType _eBuffType, int _iBuffValue)
        {
            // Buffs live in a four-slot array indexed by the enum's integer value, so only values
            // 0 to 3 fit. A second call for the same type replaces the earlier value instead of
            // adding to it.
            if (_hBuff == null)
            {
                _hBuff = new int[4];
            }
            _hBuff[Convert.ToInt32(_eBuffType)] = _iBuffValue;
            return true;
        }
        /// <summary>
        /// 通过关键字获取int加成
        /// </summary>
        public int GetBuffValueByKey(EnumBuffType _eKey)
        {
            // Only buff slots 1 and 2 can be read here; any other key, or having no buffs yet,
            // reads as 0. The Att slot is read directly by the Att property instead.
            if (_hBuff != null && (1 == Convert.ToInt32(_eKey) || 2 == Convert.ToInt32(_eKey)))
            {
                return _hBuff[Convert.ToInt32(_eKey)];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 增加武将技能
        /// </summary>
        public void AddGeneralSkill(int _iSkillID)
        {
            SkillInfo skill = new SkillInfo();
            skill = GeneralManager.Instance.GetSkillInfo(_iSkillID);

            if (this.CityGeneralSkillList == null)
            {
                this.CityGeneralSkillList = new Hashtable();

                // A newly learned skill keeps whatever Level the SkillInfo fetched from
                // GeneralManager carries.
                this.CityGeneralSkillList.Add(_iSkillID, skill);
            }
            else
            {
                if (this.CityGeneralSkillList.Contains(_iSkillID) == false)//不含此技能的添加
                {
                    this.CityGeneralSkillList.Add(_iSkillID, skill);
                }
                else
                {
                    // Learning a skill already held raises it one level. A held level of 2 is
                    // written as 3 onto the freshly fetched SkillInfo, which then replaces the old
                    // entry.
                    skill.Level = ((SkillInfo)this.CityGeneralSkillList[_iSkillID]).Level + 1;
                    this.CityGeneralSkillList[_iSkillID] = skill;
                }
            }
        }

        /// <summary>
        /// 删除武将技能
        /// </summary>
        /// <param name="_iSkillID"></param>
        public void DelGeneralSkill(int _iSkillID)
        {
            if (this.CityGeneralSkillList != null)
            {
                if (this.CityGeneralSkillList.Contains(_iSkillID))
                {
                    // Only a held skill with a positive level is lowered: level 2 becomes 1 and
                    // stays, while level 1 becomes 0 and the entry is removed. In both cases
                    // FinalSkill is reset to 0. A missing skill, or one already at level 0,
                    // changes nothing.
                    if (((SkillInfo)this.CityGeneralSkillList[_iSkillID]).Level > 0)
                    {
                        SkillInfo skill = new SkillInfo();
                        skill = GeneralManager.Instance.GetSkillInfo(_iSkillID);
                        skill.Level = ((SkillInfo)this.CityGeneralSkillList[_iSkillID]).Level - 1;
                        this.CityGeneralSkillList[_iSkillID] = skill;

                        if (((SkillInfo)this.CityGeneralSkillList[_iSkillID]).Level == 0)
                        {
                            this.CityGeneralSkillList.Remove(_iSkillID);
                        }
                        //删除单个技能 相位也归0
                        this.FinalSkill = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Clears learned skills but keeps every skill whose SkillId is 200 or more, rebuilding the
        /// table from those. FinalSkill is reset only when the table held at least one skill; a
        /// null or empty table is left untouched.
        /// </summary>
        public void DelAllGeneralSkill()
        {
            if ((this.CityGeneralSkillList != null) && (this.CityGeneralSkillList.Count != 0))
            {
                //保留新转职技能
                Hashtable List = new Hashtable();
                foreach (SkillInfo skillInfo in this.CityGeneralSkillList.Values)
                {
                    if (skillInfo.SkillId >= 200)//新转职技能
                    {
                        List.Add(skillInfo.SkillId, skillInfo);
                    }                    
                }
                // Clear empties the old table object before the kept skills replace it. Anything
                // else holding that same table, such as a clone made by DbSaveClone, sees it
                // emptied as well.
                this.CityGeneralSkillList.Clear();
                this.CityGeneralSkillList = List;
                this.FinalSkill = 0; //相位复原	2011-4-21
            }
        }

        /// <summary>
        /// 查询军主会等级
        /// </summary>
        /// <returns></returns>
        private int GetEmperorLeaguelevel()
        {
            // Returns -1 when the owner is not found. The league checks in CurrStrength (level 1
            // or more) and CurrEnergy (level 2 or more) therefore fail for a general with no
            // owner.
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
            if (emperor != null)
            {
                return emperor.GetLeaguelevel();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 查询军主会预期走势倍率
        /// </summary>
        /// <returns></returns>
        private double GetEmperorLeagueBuffRate()
        {
            // Returns 0 without an owner, which zeroes the league bonus term in both regeneration
            // formulas.
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
            if (emperor != null)
            {
                return emperor.GetEmperorLeagueBuffRate();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 通用装备效果计算
        /// </summary>
        /// <param name="addType"></param>
        /// <returns></returns>
        public int GetEquipAdd(int addType)
        {
            // Sums one add type over all equipment. Items whose Goods.Data1 is "5" or "6" use the
            // trump calculation; every other item uses the normal one. Add type numbers are shared
            // with the property that consumes them: for example 1 for Strength, 3 for Command, 4
            // for Att and 10 for Energy.
            int result = 0;
            if (this.EquipList != null)
            {
                foreach (GeneralEquipInfo equip in this.EquipList.Values)
                {
                    //通用装备
                    if (equip.Goods.Data1 != "6" && equip.Goods.Data1 != "5")
                    {
                        result += equip.GetNormalEquipAdd(addType);
                    }
                    //法宝
                    else
                    {
                        result += equip.GetTrumpEquipAdd(addType);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 魔法法宝的加成
        /// </summary>
        /// <param name="addType"></param>
        /// <returns></returns>
        public int GetMageicEquipAdd(int addType)
        {
            // Only items with Goods.Data1 "6" contribute. The result is used as a percentage on
            // Interior (type 1), Force (type 2) and Brains (type 3).
            int result = 0;
            if (this.EquipList != null)
            {
                foreach (GeneralEquipInfo equip in this.EquipList.Values)
                {
                    //魔法法宝
                    if (equip.Goods.Data1 == "6")
                    {
                        result += equip.GetMagicEquipAdd(addType);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 实时兵力
        /// </summary>
        public int CurrStrength
        {
            get
            {
                //计算实时兵力
                int result = this._CurrStrength;
                // A LastSaveCurrTime at or before 1900-01-01 marks a value that was never saved,
                // so the general is reported at full strength.
                if (this.LastSaveCurrTime <= Convert.ToDateTime("1900-01-01"))
                {
                    result = this.Strength;
                }
                //PVP激活状态，兵力不增加
                else if (!this.ActivePVPEffect)
                {
                    //计算应当补充的兵力
                    int minutes = (int)(FengShenNetwork.Instance.GetTime(0) - this.LastSaveCurrTime).TotalMinutes;
                    // Strength regenerates at 1% of the maximum per 10 minutes, pro rata. For
                    // example, 125 minutes at Strength 2000 gives (125/10)*(2000*0.01) = 250. A
                    // clock behind LastSaveCurrTime gives a negative increase, which is clamped to
                    // 0 below.
                    int inc = (int)(((double)minutes / 10) * (this.Strength * 0.01));
                    if (inc < 0)
                    {
                        inc = 0;
                    }
                    //计算加成
                    if ((this.GetEmperorLeaguelevel() >= 1))
                    {
                        // From league level 1, half the increase scaled by the league rate is
                        // added. With an increase of 250 and rate 0.4, this adds
                        // (int)(250*0.5*0.4) = 50, giving 300.
                        inc += (int)(inc * 0.5 * this.GetEmperorLeagueBuffRate());
                    }
                    result += inc;
                }
                // The result never exceeds the maximum, which is recomputed from Strength on every
                // read. While ActivePVPEffect is set no regeneration is added, but the cap still
                // applies.
                if (result > this.Strength)
                {
                    return this.Strength;
                }
                return result;
            }
            set
            {
                // The getter adds regeneration measured from LastSaveCurrTime. A value stored here
                // without moving that time will have the earlier elapsed minutes added on the next
                // read.
                this._CurrStrength = value;
            }
        }

        /// <summary>
        /// 只获取数据库存储的 实时兵力
        /// </summary>
        public int CurrStrengthSave
        {
            get
            {
                // Raw stored value, without regeneration or the cap.
                return this._CurrStrength;
            }
        }

        /// <summary>
        /// 兵力
        /// </summary>
        public int Strength
        {
            get
            {
                //计算基础值
                int result = this.BaseStrength + 5 * this.Force + 2 * this.Brains + this.StrengthTransformWorkAdd;
                // Skill 109 adds a per-mille share of the base sum: a base of 1600 with the skill
                // returning 50 adds 1600*50/1000 = 80. The emperor's "S" effect is then computed
                // on base plus skill and is skipped while the general is for sale. Equipment add
                // type 1 is added last, outside every percentage.
                int SkillLevelValue = result * this.AddRateSkill(109) / 1000;//增加了转职技能 2011-8-9    
                //军主会效果
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null && this.State != EnumGeneralStatus.Sale)
                {
                    SkillLevelValue += emperor.GetCumulateEffect_AllGeneralAdd("S", result + SkillLevelValue);
                }
                //装备效果
                return result + this.GetEquipAdd(1) + SkillLevelValue;
            }
            set
            {
                // The setter writes BaseStrength, so reading Strength right after setting it
                // returns the derived total, not the value written.
                this.BaseStrength = value;
            }
        }

        /// <summary>
        /// 兵力转职加成(这里基数计算有问题，原设计就是这样的，统一。)
        /// </summary>
        public int StrengthTransformWorkAdd
        {
            get
            {
                // Zero until the first transfer. Afterwards it is a share of BaseStrength by
                // profession: 1/20 for types 0 and 1 and 1/10 for type 2, so BaseStrength 1000
                // gives 50 or 100. Any other profession type keeps the whole BaseStrength, since
                // the switch has no default.
                int result = 0;
                if (this.TransformWorkTimes != 0)
                {
                    result = this.BaseStrength;
                    switch (this.ProfessionType)
                    {
                        case 0://猛将
                            result = result / 20;
                            break;
                        case 1://智将
                            result = result / 20;
                            break;
                        case 2://辅将
                            result = result / 10;
                            break;
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// 实时精力
        /// </summary>
        public int CurrEnergy
        {
            get
            {
                int result = this._CurrEnergy;
                //计算实时精力
                if (this.LastSaveCurrTime <= Convert.ToDateTime("1900-01-01"))
                {
                    result = this.Energy;
                }
                //PVP激活状态，精力不增加
                else if (!this.ActivePVPEffect)
                {
                    //计算应当补充的精力
                    int minutes = (int)(FengShenNetwork.Instance.GetTime(0) - this.LastSaveCurrTime).TotalMinutes;
                    // Energy regenerates one point per two whole minutes, independent of the
                    // maximum, so 125 minutes gives 62. The league bonus uses the same
                    // half-times-rate formula as strength but needs league level 2 rather than 1.
                    int inc = minutes / 2;
                    if (inc < 0)
                    {
                        inc = 0;
                    }
                    //计算加成
                    if ((this.GetEmperorLeaguelevel() >= 2))
                    {
                        inc += (int)(inc * 0.5 * this.GetEmperorLeagueBuffRate());
                    }
                    result += inc;
                }
                // Uses the same never-saved rule and cap as CurrStrength: the result is limited to
                // the Energy recomputed now.
                if (result > this.Energy)
                    return this.Energy;
                else
                    return result;
            }
            set
            {
                // Like the CurrStrength setter, this stores the raw value only; regeneration on
                // the next read still counts from LastSaveCurrTime.
                this._CurrEnergy = value;
            }
        }

        /// <summary>
        /// 获取保存的实时精力
        /// </summary>
        public int CurrEnergySave
        {
            get
            {
                return this._CurrEnergy;
            }
        }

        /// <summary>
        /// 精力
        /// </summary>
        public int Energy
        {
            get
            {
                //计算基础值
                int result = this.BaseEnergy + 6 * this.Interior + 2 * this.Brains + this.EnergyTransformWorkAdd;
                // The base sum is BaseEnergy + 6*Interior + 2*Brains + the transfer add. Skill 110
                // adds a per-mille share of it, and the emperor's "E" effect applies to base plus
                // skill unless the general is for sale. Equipment add type 10 comes last.
                int SkillLevelValue = result * this.AddRateSkill(110) / 1000;//增加了转职技能 2011-8-9
                //军主会效果
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null && this.State != EnumGeneralStatus.Sale)
                {
                    SkillLevelValue += emperor.GetCumulateEffect_AllGeneralAdd("E", result + SkillLevelValue);
                }
                //装备效果
                return result + this.GetEquipAdd(10) + SkillLevelValue;
            }
            set
            {
                // The setter writes BaseEnergy, not a total.
                this.BaseEnergy = value;
            }
        }

        /// <summary>
        /// 精力转职加成(这里基数计算有问题，原设计就是这样的，统一。)
        /// </summary>
        public int EnergyTransformWorkAdd
        {
            get
            {
                int result = 0;
                if (this.TransformWorkTimes != 0)
                {
                    // Mirrors the strength version with the shares swapped: type 0 gets 1/10 and
                    // types 1 and 2 get 1/20 of BaseEnergy. Any other type keeps all of it.
                    result = this.BaseEnergy;
                    switch (this.ProfessionType)
                    {
                        case 0://猛将
                            result = result / 10;
                            break;
                        case 1://智将
                            result = result / 20;
                            break;
                        case 2://辅将
                            result = result / 20;
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 实时兵力更新时间
        /// </summary>
        public DateTime LastSaveCurrTime
        {
            get
            {
                return this._LastSaveCurrTime;
            }
            set
            {
                // This one timestamp is the baseline for both strength and energy regeneration, so
                // changing it restarts both.
                this._LastSaveCurrTime = value;
            }
        }

        /// <summary>
        /// 统帅
        /// </summary>
        public int Command
        {
            get
            {
                // Starts at 95 per level, so level 50 gives 4750. The transfer bonus is added,
                // plus a flat 7600 once the general has transferred exactly twice.
                int result = this.Level * 95;
                //转职奖励
                result += this.CommandTransformWorkAdd;
                //兵团强化
                if (this.TransformWorkTimes == 2)
                    result += 7600;
                // The lead-soldier technology is a percentage of everything so far. It applies
                // only when the owner exists, the general is not for sale and its city is found.
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null && this.State != EnumGeneralStatus.Sale)
                {
                    //兵团政策之强兵计划：将领统帅能力加成
                    PlayerCityInfo playerCity = emperor.GetCity(this.CityID);
                    if (playerCity != null)
                    {
                        EmperorTechnologyInfo policy = playerCity.Emperor.GetTechnology(EnumNamed.LeadSoldierTech);
                        if (policy != null)
                        {
                            int per = policy.GetAddNum(playerCity, EnumNamed.None);
                            result += (result * per / 100);
                        }
                    }
                }
                //加上智力的20倍（非公式里面的）
                result += this.Brains * 20;
                //技能效果
                result += result * this.AddRateSkill(106) / 1000; //2011-4-22
                //军主会加成 统帅
                if (emperor != null && this.State != EnumGeneralStatus.Sale)
                {
                    // Before this point, 20 per Brains point and the per-mille share from skill
                    // 106 have been added. The three league effects all read this snapshot, so
                    // they do not compound on each other. Skill 201 is then applied per mille to
                    // the total including them.
                    int tmpResult = result;
                    result += emperor.GetCumulateEffect_GeneralAdd(4, this.Name, tmpResult);
                    result += (int)emperor.GetCumulateEffect_BattleField(24, tmpResult);
                    result += emperor.GetCumulateEffect_AllGeneralAdd("C", tmpResult);
                }
                result += result * this.AddRateSkill(201) / 1000; //2011-4-22

                //【策划需求】增加图腾对于武将的额外加成
                if (emperor != null && emperor.ElohimBuffList != null && this.State != EnumGeneralStatus.Sale)
                {
                    if (emperor.ElohimBuffList.Count > 0)
                    {
                        #region 效果1：图腾等级为 人驱动领 玄驱动地 地驱动星 星驱动法 法驱动道，武将状态为“可用”。
                        // Only the totem buff stored under key 3 is used, and the loop stops once
                        // it has been found.
                        foreach (int k in emperor.ElohimBuffList.Keys)
                        {
                            if (k == 3)
                            {
                                FengShenServer.Game.GuildElohimBuff Elohim = (FengShenServer.Game.GuildElohimBuff)emperor.ElohimBuffList[k];

                                DateTime nowtime = DateTime.Now;
                                DateTime limittime = DateTime.Now.AddHours(double.Parse(Elohim.BuffContinueTime));
                                if (nowtime < limittime)
                                {
                                    // BuffEffectValue is a whole percentage of the command
                                    // computed so far, applied with integer division.
                                    int value = Convert.ToInt32(((FengShenServer.Game.GuildElohimBuff)emperor.ElohimBuffList[k]).BuffEffectValue);
                                    result += result * value / 100;
                                }

                                break;
                            }
                        }
                        #endregion
                    }
                }
                // Equipment add type 3 is added flat. The mount's command stat is a percentage of
                // the result before equipment, so a result of 10000 with a mount value of 5 adds
                // 500.
                return result + this.GetEquipAdd(3) + this.CommandHorseAdd * result / 100;
            }
        }

        /// <summary>
        /// 坐骑装备带来的统帅加成
        /// </summary>
        public int CommandHorseAdd
        {
            get
            {
                // Uses the first equipped item with EquipPart 5 and returns that mount's command
                // stat. Only one such item counts, and the result is 0 when there is none.
                if (this.EquipList != null)
                {
                    foreach (GeneralEquipInfo equip in this.EquipList.Values)
                    {
                        if (equip.EquipPart == 5)
                        {
                            HorseInfo HorseInfo = HorseManager.Instance.GetHorseInfo(equip.Goods.GoodsID);
                            return HorseInfo.GeneralCommand;
                        }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// 统帅转职加成
        /// </summary>
        public int CommandTransformWorkAdd
        {
            get
            {
                int result = 0;
                if (this.TransformWorkTimes != 0)
                {
                    // Worked example: LevelBeforeTransformWork 80, Level 30, profession type 0.
                    // pre = (80-20)*95 = 5700; (5700 + 2850)/20 = 427; adding pre back gives 6127.
                    // The full pre part is always added on top of the profession share, and any
                    // type other than 0 to 2 keeps the whole sum.
                    int pre = (this.LevelBeforeTransformWork - 20) * 95;
                    result = pre + this.Level * 95;
                    switch (this.ProfessionType)
                    {
                        case 0://猛将
                            result = result / 20;
                            break;
                        case 1://智将
                            result = result / 20;
                            break;
                        case 2://辅将
                            result = result / 10;
                            break;
                    }
                    result += pre;
                }
                return result;
            }
        }


        /// <summary>
        /// 速度
        /// </summary>
        public int Speed
        {
            get
            {
                //计算装备效果
                int result = 0;
                // Only equipment add type 9 counts toward speed. The first parameter of gem effect
                // 307 is a percentage of it, so 200 with 15 gives 230.
                result += this.GetEquipAdd(9);

                #region 宝石套装计算
                int gemCond1;
                int gemCond2;

                //带有速度加成的套装
                GetGemSuitEffectAdd(307, "", "", out gemCond1, out gemCond2);
                result += (int)((double)result * gemCond1 / 100);
                #endregion

                return result;
            }
        }

        /// <summary>
        /// 攻武
        /// </summary>
        public int Att
        {
            get
            {
                //计算默认攻武，用作统计
                this.BaseAtt = 5 * this.Force + this.Brains + this.GetEquipAdd(4);
                //攻武百分比加成
                double percentAtt = this.BaseAtt * this.RateAtt * 0.01;
                // BaseAtt is 5*Force + Brains + equipment add type 4, and it is stored as a side
                // effect for AttEquipAdd. RateAtt adds a percentage rounded by Convert.ToInt32:
                // Force 100, Brains 50 and equipment 30 give 580, and RateAtt 10 brings that to
                // 638.
                int result = this.BaseAtt + Convert.ToInt32(percentAtt);

                // The buff array is created here as well, so reading Att allocates it if needed.
                if (_hBuff == null)
                {
                    _hBuff = new int[4];
                }
                // A nonzero Att buff is a further percentage applied with integer division: 20 on
                // 638 adds 127, giving 765.
                if (_hBuff[Convert.ToInt32(EnumBuffType.Att)] != 0)
                {
                    int _iValue = _hBuff[Convert.ToInt32(EnumBuffType.Att)];
                    return result + result * _iValue / 100;
                }
                else
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// 攻武百分比
        /// </summary>
        public int RateAtt
        {
            get
            {
                //计算装备效果
                int result = 0;
                // Each Rate* property is a single equipment add type: 11 attack, 12 magic attack,
                // 13 defense, 14 life steal, 15 repeat attack, 16 counter, 17 dodge and 18 magic
                // defense.
                result = this.GetEquipAdd(11);
                return result;
            }
        }

        /// <summary>
        /// 法术百分比
        /// </summary>
        public int RateMagicAtt
        {
            get
            {
                //计算装备效果
                int result = 0;
                result = this.GetEquipAdd(12);
                return result;
            }
        }

        /// <summary>
        /// 防御指数
        /// </summary>
        public int RateDef
        {
            get
            {
                //计算装备效果
                int result = 0;
                result = this.GetEquipAdd(13);
                return result;
            }
        }

        /// <summary>
        /// 吸血指数
        /// </summary>
        public int RateSuckBlood
        {
            get
            {
                //计算装备效果
                int result = 0;
                result = this.GetEquipAdd(14);
                return result;
            }
        }

        /// <summary>
        /// 连击指数
        /// </summary>
        public int RateAttAgain
        {
            get
            {
                //计算装备效果
                int result = 0;
                result = this.GetEquipAdd(15);
                return result;
            }
        }

        /// <summary>
        /// 返击指数
        /// </summary>
        public int RateBeatBack
        {
            get
            {
                //计算装备效果
                int result = 0;
                result = this.GetEquipAdd(16);
                return result;
            }
        }
        /// <summary>
        /// 躲闪
        /// </summary>
        public int RateBlench
        {
            get
            {
                //计算装备效果
                int result = 0;
                result = this.GetEquipAdd(17);
                return result;
            }
        }


        /// <summary>
        /// 法防
        /// </summary>
        public int RateMagicDef
        {
            get
            {
                //计算装备效果
                int result = 0;
                result = this.GetEquipAdd(18);
                return result;
            }
        }

        /// <summary>
        /// 通过技能id 获取技能增加属性百分比 
        /// </summary>
        public int AddRateSkill(int _iSkillID)
        {
            int _irateskill = 0;
            // Skill bonuses apply only after the second transfer. Below that, or when the skill is
            // not held, the result is 0.
            if (this.TransformWorkTimes > 1)
            {
                SkillInfo _skill = new SkillInfo();
                if (this.CityGeneralSkillList != null && this.CityGeneralSkillList.Contains(_iSkillID))
                {
                    _skill.SkillId = _iSkillID;
                    _skill.Level = ((SkillInfo)this.CityGeneralSkillList[_iSkillID]).Level;

                    // The return value is rate per level times held level, in per mille. A rate of
                    // 30 at level 2 gives 60; callers divide by 1000, so that is a 6% bonus.
                    _irateskill = GeneralManager.Instance.GetAddRateSkill(_iSkillID);

                    return _irateskill * _skill.Level;
                }
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// 攻武装备加成部分
        /// </summary>
        public int AttEquipAdd
        {
            get
            {
                // The percentage part reuses BaseAtt as stored by the last Att read. It is 0 until
                // Att has been read once, and otherwise reflects the totals at that read.
                int result = 5 * ForceEquipAdd + BrainsEquipAdd + this.GetEquipAdd(4);
                double percentAtt = BaseAtt * this.RateAtt * 0.01;
                return result + Convert.ToInt32(percentAtt);
            }
        }
        /// <summary>
        /// 法术
        /// </summary>
        public int MagicAtt
        {
            get
            {
                //计算默认法术，用作统计
                this.BaseMagicAtt = this.Force + this.Interior * 4 + this.Brains * 2 + this.GetEquipAdd(2);
                //法术百分比加成
                double percentMagicAtt = this.BaseMagicAtt * this.RateMagicAtt * 0.01;
                // Computes Force + 4*Interior + 2*Brains + equipment add type 2, stores it in
                // BaseMagicAtt, then adds RateMagicAtt as a rounded percentage. No buff slot
                // applies here.
                int result = this.BaseMagicAtt + Convert.ToInt32(percentMagicAtt);
                return result;
            }
        }

        /// <summary>
        /// 法术装备加成部分
        /// </summary>
        public int MagicAttEquipAdd
        {
            get
            {
                // Applies the same weights as MagicAtt, but only to the equipment and gem portions
                // of each attribute.
                return ForceEquipAdd + InteriorEquipAdd * 4 + BrainsEquipAdd * 2 + this.GetEquipAdd(2);
            }
        }

        /// <summary>
        /// 防御
        /// </summary>
        public int Def
        {
            get
            {
                //计算默认防御，用作统计
                this.BaseDef = 2 * this.Force + this.Brains;
                // The base is 2*Force + Brains. The defense technology percentage is applied
                // whenever the owner and city exist; unlike the attribute properties, State is not
                // checked here.
                int result = this.BaseDef;
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null)
                {
                    PlayerCityInfo playerCity = emperor.GetCity(this.CityID);
                    if (playerCity != null)
                    {
                        //【策划需求】增加兵力城之“无双武将”：武将防御值增加
                        EmperorTechnologyInfo policy = playerCity.Emperor.GetTechnology(EnumNamed.GeneralHabitusTech);
                        if (policy != null)
                        {
                            int per = policy.GetAddNum(playerCity, EnumNamed.None);
                            result += (result * per / 100);
                        }
                    }
                }

                // Equipment add type 5 is added before RateDef, so the percentage covers equipment
                // too: 250 + 20 with RateDef 10 gives 297.
                result += this.GetEquipAdd(5);
                //防御百分比加成
                double percentDef = result * this.RateDef * 0.01;
                result += Convert.ToInt32(percentDef);
                return result;
            }
        }
        /// <summary>
        /// 防御装备加成部分
        /// </summary>
        public int DefEquipAdd
        {
            get
            {
                // Applies the same technology percentage to the equipment-derived part of 2*Force
                // + Brains, then adds equipment add type 5. RateDef is not included.
                int result = 2 * this.ForceEquipAdd + this.BrainsEquipAdd;
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null)
                {
                    PlayerCityInfo playerCity = emperor.GetCity(this.CityID);
                    if (playerCity != null)
                    {
                        //【策划需求】增加兵力城之“无双武将”：武将防御值增加
                        EmperorTechnologyInfo policy = playerCity.Emperor.GetTechnology(EnumNamed.GeneralHabitusTech);
                        if (policy != null)
                        {
                            int per = policy.GetAddNum(playerCity, EnumNamed.None);
                            result += (result * per / 100);
                        }
                    }
                }
                result += this.GetEquipAdd(5);
                return result;
            }
        }

        /// <summary>
        /// 法防
        /// </summary>
        public int MagicDef
        {
            get
            {
                int result = 2 * this.Force + this.Brains;
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null)
                {
                    PlayerCityInfo playerCity = emperor.GetCity(this.CityID);
                    if (playerCity != null)
                    {
                        //【策划需求】增加兵力城之“无双武将”：武将防御值增加
                        EmperorTechnologyInfo policy = playerCity.Emperor.GetTechnology(EnumNamed.GeneralHabitusTech);
                        if (policy != null)
                        {
                            int per = policy.GetAddNum(playerCity, EnumNamed.None);
                            result += (result * per / 100);
                        }
                    }
                }
                // A quarter of the boosted physical base, plus full equipment add type 5, plus
                // half of Interior, truncated: 250*0.25 + 20 + 80*0.5 = 122.5 becomes 122.
                // RateMagicDef 10 then adds 12, giving 134.
                result = (int)(result * 0.25 + this.GetEquipAdd(5) * 1.0 + this.Interior * 0.5);
                //防御百分比加成
                double percentDef = result * this.RateMagicDef * 0.01;
                result += Convert.ToInt32(percentDef);
                return result;
            }
        }

        /// <summary>
        /// 内政
        /// </summary>
        public int Interior
        {
            get
            {
                //计算基础值
                int result = this.BaseInterior;
                int fengShenTowerPrestigeEffect;
                // With ActivePVPEffect set, the tower percentage for this Name is added, computed
                // on the base value only.
                if (this.ActivePVPEffect)
                {
                    fengShenTowerPrestigeEffect = FengShenTowerManager.Instance.GetPVPEffectRate(this.Name);
                    result += BaseInterior * fengShenTowerPrestigeEffect / 100;
                }
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null && this.State != EnumGeneralStatus.Sale)
                {
                    // Both league effects read the same snapshot, so neither compounds on the
                    // other.
                    int tmpResult = result;
                    result += emperor.GetCumulateEffect_GeneralAdd(1, this.Name, tmpResult);
                    result += (int)emperor.GetCumulateEffect_BattleField(21, tmpResult);
                }
                //计算装备效果
                int a = result + this.InteriorEquipAdd + this.InteriorTransformWorkAdd;
                //被动加成魔法装备便在属性的基础上增加
                int addNum = this.GetMageicEquipAdd(1);
                // The magic-equipment percentage covers the base, league, equipment and transfer
                // parts together: 1000 with 10 becomes 1100.
                if (addNum > 0)
                    a += a * addNum / 100;
                {
                    //军主会附加百分比
                    if (emperor != null && this.State != EnumGeneralStatus.Sale)
                    {
                        // The surrounding braces belong to no if, so this league "I" percentage
                        // runs whether or not addNum is positive. It applies to the value after
                        // the magic-equipment step.
                        a += emperor.GetCumulateEffect_AllGeneralAdd("I", a);
                    }
                }
                return a;
            }
            set
            {
                // The setter writes BaseInterior; every bonus is reapplied on the next read.
                this.BaseInterior = value;
            }
        }
        

        /// <summary>
        /// 内政装备加成部分
        /// </summary>
        public int InteriorEquipAdd
        {
            get
            {
                #region 添加宝石套装计算
                int result = 0;
                int gemCond1;
                int gemCond2;

                //初始化带有天帝套装的宝石
                GetGemSuitEffectAdd(303, "", "", out gemCond1, out gemCond2);
                // Only the first output of the gem call is used. Effects 303 and 304 each walk all
                // equipment, and equipment add type 6 and the mount's interior stat are added
                // flat.
                result += gemCond1;

                //初始化带有神帝套装的宝石
                GetGemSuitEffectAdd(304, "", "", out gemCond1, out gemCond2);
                result += gemCond1;
                #endregion

                return result + this.GetEquipAdd(6) + this.InteriorHorseAdd;
            }
        }

        /// <summary>
        /// 内政坐骑装备带来的加成
        /// </summary>
        public int InteriorHorseAdd
        {
            get
            {
                // Same first-mount rule as CommandHorseAdd, returning the interior stat.
                if (this.EquipList != null)
                {
                    foreach (GeneralEquipInfo equip in this.EquipList.Values)
                    {
                        if (equip.EquipPart == 5)
                        {
                            HorseInfo HorseInfo = HorseManager.Instance.GetHorseInfo(equip.Goods.GoodsID);
                            return HorseInfo.interiorAdd;
                        }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// 内政转职加成
        /// </summary>
        public int InteriorTransformWorkAdd
        {
            get
            {
                int result = 0;
                if (this.TransformWorkTimes != 0)
                {
                    // Only profession type 2 gains interior: BaseInterior/5 after two transfers
                    // and /10 after one, so 300 gives 60 or 30. Types 0 and 1 get 0, and any other
                    // type keeps the whole base.
                    result = this.BaseInterior;
                    switch (this.ProfessionType)
                    {
                        case 0://猛将
                            result = 0;
                            break;
                        case 1://智将
                            result = 0;
                            break;
                        case 2://辅将
                            result = this.TransformWorkTimes == 2 ? result / 5 : result / 10; //第二次转职比初次转职多加一倍
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 武力
        /// </summary>
        public int Force
        {
            get
            {
                //计算基础值
                int result = this.BaseForce;
                int fengShenTowerPrestigeEffect;
                // Same pipeline as Interior, using league general type 2, battlefield effect 22,
                // magic-equipment type 2 and league key "F".
                if (this.ActivePVPEffect)
                {
                    fengShenTowerPrestigeEffect = FengShenTowerManager.Instance.GetPVPEffectRate(this.Name);
                    result += BaseForce * fengShenTowerPrestigeEffect / 100;
                }
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null && this.State != EnumGeneralStatus.Sale)
                {
                    int tmpResult = result;
                    result += emperor.GetCumulateEffect_GeneralAdd(2, this.Name, tmpResult);
                    result += (int)emperor.GetCumulateEffect_BattleField(22, tmpResult);
                }
                //计算装备效果
                int a = result + this.ForceEquipAdd + this.ForceTransformWorkAdd;
                //被动加成魔法装备便在属性的基础上增加
                int addNum = this.GetMageicEquipAdd(2);
                if (addNum > 0)
                    a += a * addNum / 100;
                {
                    //军主会附加百分比
                    if (emperor != null && this.State != EnumGeneralStatus.Sale)
                    {
                        // As in Interior, this block runs whether or not addNum is positive.
                        a += emperor.GetCumulateEffect_AllGeneralAdd("F", a);
                    }
                }
                return a;
            }
            set
            {
                this.BaseForce = value;
            }
        }

        /// <summary>
        /// 武力装备加成部分
        /// </summary>
        public int ForceEquipAdd
        {
            get
            {
                #region 添加宝石套装计算
                int result = 0;
                int gemCond1;
                int gemCond2;

                //初始化带有地帝套装的宝石
                GetGemSuitEffectAdd(301, "", "", out gemCond1, out gemCond2);
                // Gem effects 301 and 304, plus equipment add type 7 and the mount's force stat.
                // Effect 304 is also counted by InteriorEquipAdd and BrainsEquipAdd.
                result += gemCond1;

                //初始化带有神帝套装的宝石
                GetGemSuitEffectAdd(304, "", "", out gemCond1, out gemCond2);
                result += gemCond1;
                #endregion



                return result + this.GetEquipAdd(7) + this.ForceHorseAdd;
            }
        }

        /// <summary>
        /// 武力坐骑装备带来的加成
        /// </summary>
        public int ForceHorseAdd
        {
            get
            {
                // Same first-mount rule as CommandHorseAdd, returning the force stat.
                if (this.EquipList != null)
                {
                    foreach (GeneralEquipInfo equip in this.EquipList.Values)
                    {
                        if (equip.EquipPart == 5)
                        {
                            HorseInfo HorseInfo = HorseManager.Instance.GetHorseInfo(equip.Goods.GoodsID);
                            return HorseInfo.forceAdd;
                        }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// 武力转职加成
        /// </summary>
        public int ForceTransformWorkAdd
        {
            get
            {
                int result = 0;
                if (this.TransformWorkTimes != 0)
                {
                    // Only profession type 0 gains force, with the same 1/5 after two transfers
                    // and 1/10 after one. Any type outside 0 to 2 keeps the whole BaseForce.
                    result = this.BaseForce;
                    switch (this.ProfessionType)
                    {
                        case 0://猛将
                            result = this.TransformWorkTimes == 2 ? result / 5 : result / 10;//第二次转职比初次转职多加一倍
                            break;
                        case 1://智将
                            result = 0;
                            break;
                        case 2://辅将
                            result = 0;
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 智力
        /// </summary>
        public int Brains
        {
            get
            {
                //计算基础值
                int result = this.BaseBrains;
                int fengShenTowerPrestigeEffect;
                // Same pipeline as Interior, using league general type 3, battlefield effect 23,
                // magic-equipment type 3 and league key "B".
                if (this.ActivePVPEffect)
                {
                    fengShenTowerPrestigeEffect = FengShenTowerManager.Instance.GetPVPEffectRate(this.Name);
                    result += BaseBrains * fengShenTowerPrestigeEffect / 100;
                }
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(this.UserID);
                if (emperor != null && this.State != EnumGeneralStatus.Sale)
                {
                    int tmpResult = result;
                    result += emperor.GetCumulateEffect_GeneralAdd(3, this.Name, tmpResult);
                    result += (int)emperor.GetCumulateEffect_BattleField(23, tmpResult);
                }
                //计算装备效果
                int a = result + this.BrainsEquipAdd + this.BrainsTransformWorkAdd;

                //被动加成魔法装备便在属性的基础上增加
                int addNum = this.GetMageicEquipAdd(3);
                if (addNum > 0)
                    a += a * addNum / 100;
                {
                    //军主会附加百分比
                    if (emperor != null && this.State != EnumGeneralStatus.Sale)
                    {
                        // Runs regardless of addNum, as in Interior.
                        a += emperor.GetCumulateEffect_AllGeneralAdd("B", a);
                    }
                }
                return a;
            }
            set
            {
                this.BaseBrains = value;
            }
        }

        /// <summary>
        /// 智力转职加成
        /// </summary>
        public int BrainsTransformWorkAdd
        {
            get
            {
                int result = 0;
                if (this.TransformWorkTimes != 0)
                {
                    // Only profession type 1 gains brains, at 1/5 after two transfers and 1/10
                    // after one.
                    result = this.BaseBrains;
                    switch (this.ProfessionType)
                    {
                        case 0://猛将
                            result = 0;
                            break;
                        case 1://智将
                            result = this.TransformWorkTimes == 2 ? result / 5 : result / 10;//第二次转职比初次转职多加一倍
                            break;
                        case 2://辅将
                            result = 0;
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 智力装备加成部分
        /// </summary>
        public int BrainsEquipAdd
        {
            get
            {
                #region 添加宝石套装计算
                int result = 0;
                int gemCond1;
                int gemCond2;

                //初始化带有天帝套装的宝石
                GetGemSuitEffectAdd(302, "", "", out gemCond1, out gemCond2);
                // Gem effects 302 and 304, plus equipment add type 8 and the mount's brains stat.
                result += gemCond1;

                //初始化带有神帝套装的宝石
                GetGemSuitEffectAdd(304, "", "", out gemCond1, out gemCond2);
                result += gemCond1;
                #endregion

                return result + this.GetEquipAdd(8) + this.BrainsHorseAdd;
            }
        }

        /// <summary>
        /// 智力坐骑装备带来的加成
        /// </summary>
        public int BrainsHorseAdd
        {
            get
            {
                // Same first-mount rule as CommandHorseAdd, returning the brains stat.
                if (this.EquipList != null)
                {
                    foreach (GeneralEquipInfo equip in this.EquipList.Values)
                    {
                        if (equip.EquipPart == 5)
                        {
                            HorseInfo HorseInfo = HorseManager.Instance.GetHorseInfo(equip.Goods.GoodsID);
                            return HorseInfo.brainsAdd;
                        }
                    }
                }
                return 0;
            }
        }



        /// <summary>
        /// 升级所需经验，按所在的转职阶段计算
        /// </summary>
        public int UpgradeExp
        {
            get
            {
                // 没有转职的武将
                if (this.TransformWorkTimes == 0)
                {
                    // Untransferred: level squared times 100, multiplied from level 60 onward by 1
                    // + 0.1 per level above 59. Level 59 needs 348100; level 70 needs
                    // 70*70*100*2.1 = 1029000.
                    double rate = 1;
                    if (this.Level >= 60)
                        rate = 1 + (this.Level - 59) * 0.1;

                    return (int)(this.Level * this.Level * 100 * rate);
                }
                // 转职1次的武将
                else if (this.TransformWorkTimes == 1)
                {
                    // Transferred once: level cubed times 100, so level 50 needs 12500000.
                    return this.Level * this.Level * this.Level * 100;
                }
                // 转职2次的武将
                else
                {
                    // Any other transfer count uses double the cube rate, and six times that above
                    // level 100. Level 120 needs 120^3*1200 = 2073600000, close to the int
                    // maximum.
                    if (this.Level > 100)
                        return this.Level * this.Level * this.Level * 100 * 6 * 2;//转职2次武将100-120级升级所需的经验
                    else
                        return this.Level * this.Level * this.Level * 100 * 2;
                }
            }
        }

        /// <summary>
        /// 武将状态
        /// </summary>
        public EnumGeneralStatus State
        {
            get
            {
                return this._State;
            }
            set
            {
                // IsCityGuard follows the state. CityGuard sets it, Fight leaves it as it was so a
                // guard keeps the flag while fighting, and every other state clears it.
                if (value == EnumGeneralStatus.CityGuard)
                {
                    this.IsCityGuard = true;
                }
                else if (value != EnumGeneralStatus.Fight)
                {
                    this.IsCityGuard = false;
                }
                this._State = value;
            }
        }

        /// <summary>
        /// 武将等级工资
        /// </summary>
        public int Pay
        {
            get
            {
                // Names starting with "_" are paid nothing. Otherwise pay comes from the level
                // table, doubled for GeneralType 1, and is 0 when the level has no entry.
                if (this.Name.StartsWith("_"))
                { //临时武将
                    return 0;
                }
                GeneralLevelInfo genli = GeneralManager.Instance.GetGeneralLevelInfo(this.Level);
                if (genli != null)
                {
                    if (this.GeneralType == 1)
                    {//名士月薪是名将的两倍
                        return genli.Pay * 2;
                    }
                    else//名将
                        return genli.Pay;
                }
                else
                    return 0;

            }
        }


        /// <summary>
        /// 计算宝石套装数
        /// </summary>
        public void GetGemSuitEffectAdd(int effectID, string effectCond1, string effectCond2, out int effectParam1, out int effectParam2)
        {
            // Both outputs start at 0 and stay 0 without equipment. The first output accumulates,
            // while the second is last-wins rather than a sum.
            effectParam1 = 0;
            effectParam2 = 0;

            if (this.EquipList != null)
            {
                //初始化带有太古(帅才)套装的宝石
                Dictionary<int, int> holeGemList = new Dictionary<int, int>();
                // First pass: for each ordinary item (Goods.Data1 not "5" or "6"), Data17 names
                // the item's own gem goods. That gem is counted under its ID when its tier-one
                // triple (Data1, Data4, Data5) or tier-two triple (Data6, Data9, Data10) matches
                // the requested effect ID and both conditions.
                foreach (GeneralEquipInfo equip in this.EquipList.Values)
                {
                    //普通装备
                    if (equip.Goods.Data1 != "6" && equip.Goods.Data1 != "5")
                    {
                        int gemOwnGoodsID = 0;
                        try
                        {
                            // Prefixing "0" turns a null or empty Data17 into "0". Any exception
                            // from the conversion is swallowed, and the ID then stays 0.
                            gemOwnGoodsID = ServerUtility.HTBaseFunc.StringToInt32("0" + equip.Goods.Data17);
                        }
                        catch
                        {

                        }
                        GoodsInfo gemGoodsInfo = GoodsManager.Instance.GetGoods(gemOwnGoodsID);
                        if (gemGoodsInfo != null)
                        {
                            bool isHolding = false;
                            //一级宝石
                            if (ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data1) == effectID
                                                && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data4) == effectCond1
                                                && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data5) == effectCond2)
                                isHolding = true;
                            //二级宝石
                            else if (ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data6) == effectID
                                               && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data9) == effectCond1
                                               && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data10) == effectCond2)
                                isHolding = true;
                            //拥有相同类型效果的宝石
                            if (isHolding)
                            {
                                //如果套装累加
                                if (holeGemList.ContainsKey(gemOwnGoodsID))
                                    holeGemList[gemOwnGoodsID] = holeGemList[gemOwnGoodsID] + 1;
                                else
                                    holeGemList[gemOwnGoodsID] = 1;
                            }
                        }
                    }

                    //镶嵌宝石加成
                    int k;
                    int v;
                    // Every item, ordinary or trump, also contributes its socketed gem effect and
                    // its built-in effect. The socket's second value always overwrites the second
                    // output; the built-in one overwrites it only when nonzero.
                    equip.GetGemEffectProp(effectID, effectCond1, effectCond2, out k, out v);
                    effectParam1 += k;
                    effectParam2 = v;

                    //装备自带宝石属性加成
                    k = 0;
                    v = 0;
                    equip.GetEquipEffectProp(effectID, effectCond1, effectCond2, out k, out v);
                    effectParam1 += k;
                    if (v != 0)
                        effectParam2 = v;
                }

                //带有太古属性的宝石计算
                foreach (KeyValuePair<int, int> p in holeGemList)
                {
                    //道具是否是宝石
                    int gemOwnGoodsID = p.Key;
                    // Second pass, awarding suit bonuses by count. With 2 or more items sharing a
                    // gem ID, a matching tier one adds Data2 to the first output and sets the
                    // second from Data3. With 4 or more, a matching tier two adds Data7 and sets
                    // Data8. Three matching items give the tier-one bonus once and no tier-two
                    // bonus.
                    GoodsInfo gemGoodsInfo = GoodsManager.Instance.GetGoods(gemOwnGoodsID);
                    if (gemGoodsInfo != null)
                    {
                        //重叠数
                        int v = p.Value;

                        //套装进行加成，仅加成主属性
                        if (v >= 2)
                        {
                            //一级宝石
                            if (ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data1) == effectID
                                && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data4) == effectCond1
                                && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data5) == effectCond2)
                            {
                                effectParam1 += ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data2);
                                effectParam2 = ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data3);
                            }
                        }
                        if (v >= 4)
                        {
                            //二级宝石
                            if (ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data6) == effectID
                                      && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data9) == effectCond1
                                      && ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data10) == effectCond2)
                            {
                                effectParam1 += ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data7);
                                effectParam2 = ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data8);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 计算宝石套装效果 用于显示的加成层次
        /// </summary>
        public List<EquipEffectInfo> GetGemSuitEffectList()
        {
            // Lists effects for display rather than summing one effect. Every built-in, socketed
            // and suit effect becomes an EquipEffectInfo, whatever its effect ID.
            List<EquipEffectInfo> result = new List<EquipEffectInfo>();
            if (this.EquipList != null)
            {
                //带有太古(帅才)套装的宝石
                Dictionary<int, int> gemList = new Dictionary<int, int>();
                foreach (GeneralEquipInfo equip in this.EquipList.Values)
                {
                    //普通装备
                    if (equip.Goods.Data1 != "6")
                    {
                        int gemOwnGoodsID = 0;
                        try
                        {
                            gemOwnGoodsID = ServerUtility.HTBaseFunc.StringToInt32("0" + equip.Goods.Data17);
                        }
                        catch
                        {

                        }

                        // Unlike GetGemSuitEffectAdd, only Data1 "6" items are skipped here, and
                        // any positive gem ID is counted without checking its effect, so "5" items
                        // take part in display suit counts.
                        if (gemOwnGoodsID > 0)
                        {
                            //拥有相同类型效果的宝石
                            if (gemList.ContainsKey(gemOwnGoodsID))
                                gemList[gemOwnGoodsID] = gemList[gemOwnGoodsID] + 1;
                            else
                                gemList[gemOwnGoodsID] = 1;
                        }
                    }

                    //装备自带宝石属性加成
                    string effectType;
                    string effectValue;
                    // A non-empty Data19 is split around "=" into effect type (part 0) and value
                    // (part 1), listed with empty conditions and a second value of 0.
                    if (equip.Goods.Data19 != "")
                    {
                        effectType = ServerUtility.HTBaseFunc.DepartStr(equip.Goods.Data19, "=", 0);
                        effectValue = ServerUtility.HTBaseFunc.DepartStr(equip.Goods.Data19, "=", 1);
                        EquipEffectInfo tmpEffect = new EquipEffectInfo(ServerUtility.HTBaseFunc.StringToInt32("0" + effectType), "", "", ServerUtility.HTBaseFunc.StringToInt32("0" + effectValue), 0);
                        result.Add(tmpEffect);
                    }

                    //镶嵌的宝石
                    if (equip.HoleGemGoods1 != null && ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods1.Data1) > 0)//一孔属性
                    {
                        // Each of the three sockets is listed only when its gem's Data1 effect ID
                        // is positive, using conditions from Data4/Data5 and values from
                        // Data2/Data3.
                        EquipEffectInfo tmpEffect = new EquipEffectInfo(ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods1.Data1), ServerUtility.HTBaseFunc.NullToStr(equip.HoleGemGoods1.Data4), ServerUtility.HTBaseFunc.NullToStr(equip.HoleGemGoods1.Data5),
                            ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods1.Data2), ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods1.Data3));
                        result.Add(tmpEffect);
                    }
                    if (equip.HoleGemGoods2 != null && ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods2.Data1) > 0)
                    {
                        EquipEffectInfo tmpEffect = new EquipEffectInfo(ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods2.Data1), ServerUtility.HTBaseFunc.NullToStr(equip.HoleGemGoods2.Data4), ServerUtility.HTBaseFunc.NullToStr(equip.HoleGemGoods2.Data5),
                            ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods2.Data2), ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods2.Data3));
                        result.Add(tmpEffect);
                    }
                    if (equip.HoleGemGoods3 != null && ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods3.Data1) > 0)
                    {
                        EquipEffectInfo tmpEffect = new EquipEffectInfo(ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods3.Data1), ServerUtility.HTBaseFunc.NullToStr(equip.HoleGemGoods3.Data4), ServerUtility.HTBaseFunc.NullToStr(equip.HoleGemGoods3.Data5),
                           ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods3.Data2), ServerUtility.HTBaseFunc.StringToInt32("0" + equip.HoleGemGoods3.Data3));
                        result.Add(tmpEffect);
                    }
                }

                //带有属性的宝石计算
                foreach (KeyValuePair<int, int> p in gemList)
                {
                    //道具是否是宝石
                    int gemOwnGoodsID = p.Key;
                    GoodsInfo gemGoodsInfo = GoodsManager.Instance.GetGoods(gemOwnGoodsID);
                    if (gemGoodsInfo != null)
                    {
                        //重叠数
                        int v = p.Value;

                        //套装进行加成，仅加成主属性
                        if (v >= 2)
                        {
                            //一级宝石
                            if (ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data1) > 0)
                            {
                                // Suit entries use the same thresholds of 2 and 4 as
                                // GetGemSuitEffectAdd, with each tier listed when its effect ID is
                                // positive. There is one entry per tier per shared gem ID, not one
                                // per item.
                                EquipEffectInfo tmpEffect = new EquipEffectInfo(ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data1), ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data4), ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data5),
                                ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data2), ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data3));
                                result.Add(tmpEffect);
                            }
                        }
                        if (v >= 4)
                        {
                            //二级宝石
                            if (ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data6) > 0)
                            {
                                EquipEffectInfo tmpEffect = new EquipEffectInfo(ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data6), ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data9), ServerUtility.HTBaseFunc.NullToStr(gemGoodsInfo.Data10),
                                    ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data7), ServerUtility.HTBaseFunc.StringToInt32("0" + gemGoodsInfo.Data8));
                                result.Add(tmpEffect);
                            }
                        }
                    }
                }
            }
            return result;
        }

        #region 捉将计时器
        /// <summary>
        /// 捉将计时器，时间到释放捉将
        /// </summary>
        public void DeelRaptiveGeneralTimer()
        {
            SvLogger.Debug("DeelRaptiveGeneralTimer Start : UserID = {0}, CityID = {1}, Name = {2}, GeneralName = {3}, RaptiveTime = {4}.",
                this.City.Emperor.UserID, this.CityID, this.Name, this.ShowName, this.RaptiveTime);

            // Starts the release countdown only for a captive general with no timer yet (-1). A
            // captive general that already has a timer is left unchanged, so repeated calls do not
            // stack timers.
            if (this._State == EnumGeneralStatus.Captive&& this.RaptivedGeneralTimer == -1)
            {

                // The default 1900-01-01 capture time means the capture is being timed for the
                // first time, so the countdown starts now. A stored time keeps its original
                // deadline.
                if (this.RaptiveTime == Convert.ToDateTime("1900-01-01 00:00:00"))// 判断释放捉将时间如果为初始值则获得当前时间
                {
                    this.RaptiveTime = DateTime.Now;
                }

                // Release is due seven days after RaptiveTime. The returned timer ID is kept so
                // the timer can be killed later.
                DateTime endTime = Convert.ToDateTime(this.RaptiveTime.AddDays(7));//设定结束时间



                this.RaptivedGeneralTimer = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnRaptiveGeneralOverTime), endTime);


                SvLogger.Debug("DeelRaptiveGeneralTimer Done : UserID = {0}, CityID = {1}, Name = {2}, GeneralName = {3}, RaptiveTime = {4}.",
                 this.City.Emperor.UserID, this.CityID, this.Name, this.ShowName, this.RaptiveTime);
            }
            else if (this._State != EnumGeneralStatus.Captive)
            {
                // Any non-captive state cancels the timer and restores both defaults, -1 and
                // 1900-01-01.
                SortedParamTimer.GetInstance().KillTimer(this.RaptivedGeneralTimer);
                this.RaptivedGeneralTimer = -1;
                this.RaptiveTime = Convert.ToDateTime("1900-01-01 00:00:00"); //设置新的捉将时间为初始值

                SvLogger.Debug("DeelRaptiveGeneralTimer Fail : _State != EnumGeneralStatus.Captive; UserID = {0}, CityID = {1}, Name = {2}, GneralName = {3}.",
                    this.City.Emperor.UserID, this.CityID, this.Name, this.ShowName);

            }

        }

        /// <summary>
        /// 处理释放捉将计时结束
        /// </summary>
        /// <param name="times"></param>
        /// <param name="elapsed"></param>
        /// <param name="TimerID"></param>
        /// <param name="param"></param>
        public void OnRaptiveGeneralOverTime(int times, long elapsed, long TimerID, object param)
        {
            if (this.City != null && this.City.Emperor != null)
            {

                // Acts only if the general is still captive and the timer ID has not been cleared
                // in the meantime. Otherwise it logs, and only the final timer cleanup runs.
                if (this._State == EnumGeneralStatus.Captive && this.RaptivedGeneralTimer != -1)
                {
                    string _sIntoXml = "";
                    // The owner's regular calculation is run up to the current time before the
                    // general is removed from the city.
                    this.City.Emperor.RegularityCalc(this.City, System.DateTime.Now);
                    // The city is captured now because City resolves through UserID and CityID,
                    // which are cleared below; after that, this.City returns null.
                    PlayerCityInfo TurgetPlayerCityInfo = this.City;
                    if (this.City.RemoveGeneral(this, false))
                    {
                        // The report XML names the holding city as both source and target,
                        // followed by configured string 10002 formatted with ShowName. It is filed
                        // to the city owner as report type "4" under title string 137.
                        _sIntoXml = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>";
                        _sIntoXml = string.Format(_sIntoXml,
                            TurgetPlayerCityInfo.CityName, TurgetPlayerCityInfo.Position.X, TurgetPlayerCityInfo.Position.Y,
                            TurgetPlayerCityInfo.CityName, TurgetPlayerCityInfo.Position.X, TurgetPlayerCityInfo.Position.Y);


                        _sIntoXml += "\n<Message>" + string.Format(StringConfig.Instance.GetString("10002"), this.ShowName) + "</Message>";
                        _sIntoXml = "<DisasterReport>" + _sIntoXml + "</DisasterReport>";

                        FengShenServer.Game.Singleton<FengShenServer.Game.ReportTable>.Instance.AddReport(TurgetPlayerCityInfo.Emperor.UserID, "4", StringConfig.Instance.GetString("137"),
                        TurgetPlayerCityInfo.CityName, TurgetPlayerCityInfo.Position.X + "," + TurgetPlayerCityInfo.Position.Y, "", "", _sIntoXml);

                        // Setting State to None also clears IsCityGuard through the setter. With
                        // UserID and CityID at 0, the general belongs to no one.
                        this.State = EnumGeneralStatus.None;
                        this.UserID = 0;
                        this.CityID = 0;
                        this.MapPos = default(MapPosInfo);

                        //因为将领被释放所以要删除将领身上记录的天梯声望值
                        FengShenServer.InfoDefine.FengShenTowerManager.Instance.DeleteGeneral(this.Name);

                        //保存释放的捉将
                        DbAccessItem dbai = DbAccessItemGen.Instance.GenSaveReleaseCaptivedGeneralItem(TurgetPlayerCityInfo, this.DbSaveClone(), OnRaptiveGeneralOverTimeFinsh, new object[] { TurgetPlayerCityInfo, this }, true);

                        // The clone is taken after the reset, so the saved record already carries
                        // UserID 0, CityID 0 and state None. The finish callback only logs
                        // failures.
                        DbAccessPool.MainDbAccess.Push(dbai);

                        SvLogger.Debug("OnRaptiveGeneralOverTime Done : UserID = {0}, cityID = {1}, GeneralName = {2}, Name = {3}, GenGUu = {4}, TransformWorkTimes = {5}.",
                     this.UserID, this.CityID, this.ShowName, this.Name, this.GenGu, this.TransformWorkTimes);

                        // If ShowName matches a unique famous general, its in-memory IsCaptive and
                        // IsRefresh are cleared, but the SQL update writes only IsCaptive. Single
                        // quotes in the name are doubled for the SQL literal.
                        OnlyFamousGenaralInfo oFamInfo = GeneralManager.Instance.GetOnlyGeneralItem(this.ShowName);//如果红字已被释放则修改IsCaptive字段

                        if (oFamInfo != null)
                        {
                            oFamInfo.IsCaptive = 0;
                            oFamInfo.IsRefresh = 0;
                            string strOFamSQL = string.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", oFamInfo.IsCaptive, oFamInfo.FamGeneral.Name.Replace("'", "''"));
                            DbAccessItem dbaiOFam = new DbAccessItem(strOFamSQL, delegate(DbAccessItem ldbi)
                            {
                                if (ldbi.Result.ErrCode != 0)
                                {
                                    SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.", ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                                }
                            }, null, true);
                            DbAccessPool.MainDbAccess.Push(dbaiOFam);

                            SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", oFamInfo.FamGeneral.Name);

                        }




                    }
                    else
                    {
                        string _sErrMsg = "RemoveGeneral fail";

                        SvLogger.Debug("OnRaptiveGeneralOverTime Fail : UserID = {0}, CityID = {1}, GeneralName = {2}, ErrCode = 5, ErrMsg = {3}.",
                      this.UserID, this.CityID, this.ShowName, _sErrMsg);

                    }
                }
                else
                {
                    string _sErrMsg = "_State != EnumGeneralStatus.Captive || CaptivedGeneralTimer != -1";

                    SvLogger.Debug("OnRaptiveGeneralOverTime Fail : UserID = {0}, CityID = {1}, GeneralName = {2}, ErrCode = 5, ErrMsg = {3}.",
                    this.UserID, this.CityID, this.ShowName, _sErrMsg);

                }

            }
            // Runs whether or not the release happened, so every firing ends with the timer killed
            // and the ID reset to -1.
            if (this.RaptivedGeneralTimer != -1)
            {
                SortedParamTimer.GetInstance().KillTimer(this.RaptivedGeneralTimer);
                this.RaptivedGeneralTimer = -1;//修改捉将计时器为初始值 
            }

        }

        /// <summary>
        /// Completion handler for the release save. FinishParams holds the city and this general,
        /// in that order, and only a nonzero ErrCode is reported.
        /// </summary>
        private void OnRaptiveGeneralOverTimeFinsh(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo PV = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo gv = (GeneralInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("GenSaveReleaseCaptivedGeneralItem Fail : UserID = {0}, CityID = {1}, GeneralName = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    gv.UserID, PV.CityID, gv.Name, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }

        }
        /// <summary>
        /// 将领身上的装备卸载到仓库中
        /// </summary>
        public void RaptiveGeneralEquipToBag()
        {
            // Does nothing when there is no city or no equipment.
            if (this.City == null || this.EquipList == null) return;
            // Iterates over a copy of the values because DelEquip removes entries from the
            // Hashtable inside the loop, which would invalidate a live enumerator.
            foreach (GeneralEquipInfo equip in new ArrayList(this.EquipList.Values))
            {
                //保存卸下的武器(防止崩溃，先保存数据库)
                if (equip.isTie)
                {
                    // Only items with isTie set are moved. The database save is queued before the
                    // item is removed in memory.
                    DbAccessItem dbai = DbAccessItemGen.Instance.GenSaveGeneralEquipItem(this.City, this, null, equip,
                        OnSaveGeneralUnEquipFinish, new object[] { this.City, this, equip.EquipPos, equip }, true);
                    DbAccessPool.MainDbAccess.Push(dbai);
                    //卸下装备
                    this.DelEquip(equip.EquipUniqueID);
                    //放入仓库
                    PlayerBagEquipInfo pbequip = new PlayerBagEquipInfo();
                    // The bag item copies identity, forge level, durability, socket data and gift
                    // openings from the equipment. It is added only if PlayerManager finds the
                    // owner's player.
                    pbequip.GoodsID = equip.GoodsID;
                    pbequip.Goods = equip.Goods;
                    pbequip.EquipUniqueID = equip.EquipUniqueID;
                    pbequip.ForgeLevel = equip.ForgeLevel;
                    pbequip.CurrMaxEndure = equip.CurrMaxEndure;
                    pbequip.Endure = equip.Endure;
                    pbequip.GiftCertificateOpen = equip.GiftCertificateOpen;//赠送宝石孔开启次数
                    pbequip.HoleGem1 = equip.HoleGem1;//宝石镶孔
                    pbequip.HoleGem2 = equip.HoleGem2;
                    pbequip.HoleGem3 = equip.HoleGem3;
                    pbequip.isTie = equip.isTie;//饰品条件标示
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(this.City.Emperor.UserID);
                    if (player != null)
                        player.AddBagEquip(pbequip);
                }
            }
        }

        /// <summary>
        /// FinishParams order is set by RaptiveGeneralEquipToBag: city, general, equipment
        /// position, equipment. The values are used only to log a failed save.
        /// </summary>
        private void OnSaveGeneralUnEquipFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[1];
            int equipPos = (int)dbAccessItem.FinishParams[2];
            GeneralEquipInfo oldGeneralEquip = (GeneralEquipInfo)dbAccessItem.FinishParams[3];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveGeneralUnEquip Fail : CityID = {0}, GeneralName = {1}, equipPos = {2}, oldGeneralEquip = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    city.CityID, general.Name, equipPos, oldGeneralEquip.EquipUniqueID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        #endregion


        /// <summary>
        /// 武将地图位置
        /// </summary>
        public MapPosInfo MapPos;
        /// <summary>
        /// 武将名字
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 武将表面名字
        /// </summary>
        public string ShowName = "";
        /// <summary>
        /// 武将类型---1：名士  0：名将
        /// </summary>
        public int GeneralType = 0;
        /// <summary>
        /// 武将初始转职类型
        /// </summary>
        public int ProfessionType = 0;
        /// <summary>
        /// 性别
        /// </summary>
        public int Gender = 0;
        /// <summary>
        /// 武将大头像
        /// </summary>
        public int Icon = 0;
        /// <summary>
        /// 武将简介
        /// </summary>
        public string Describe = "";
        /// <summary>
        /// 武将正营  GeneralType为0时候，Church表示阵营
        /// </summary>
        public int Church = 0;
        /// <summary>
        /// 武将武器
        /// </summary>
        public int Weapon = 0;
        /// <summary>
        /// 武将等级
        /// </summary>
        public int Level = 0;
        /// <summary>
        /// 初始品质 在衍生录中存放的是ConfigInfo.Instance.ShowGeneralImage的索引，即IconImg
        /// </summary>
        public int Price = 0;
        /// <summary>
        /// 根骨
        /// </summary>
        public int GenGu = 0;
        /// <summary>
        /// 初始根骨
        /// </summary>
        public int InitGenGu = 0;
        /// <summary>
        /// 武将经验
        /// </summary>
        public long CurrExp = 0;
        /// <summary>
        /// 武将兵力
        /// </summary>
        int _CurrStrength = 0;
        /// <summary>
        /// 武将兵力上限
        /// </summary>
        public int BaseStrength = 0;
        /// <summary>
        /// 武将精力
        /// </summary>
        int _CurrEnergy = 0;
        /// <summary>
        /// 武将精力上限
        /// </summary>
        public int BaseEnergy = 0;
        /// <summary>
        /// 以日期为单位，记录最后保存当前兵力的时间
        /// </summary>
        DateTime _LastSaveCurrTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 武将忠诚度
        /// </summary>
        int _Devotion = 0;
        /// <summary>
        /// 武将潜力
        /// </summary>
        public double Potential = 0;
        /// <summary>
        /// 武将内政基础值
        /// </summary>
        public int BaseInterior = 0;
        /// <summary>
        /// 武将武力基础值
        /// </summary>
        public int BaseForce = 0;
        /// <summary>
        /// 武将智力基础值
        /// </summary>
        public int BaseBrains = 0;
        /// <summary>
        /// 初始化内政数值
        /// </summary>
        public int InitInterior = 0;
        /// <summary>
        /// 初始化武将武力数值
        /// </summary>
        public int InitForce = 0;
        /// <summary>
        /// 初始化武将智力数值
        /// </summary>
        public int InitBrains = 0;
        /// <summary>
        /// 武将佩戴的装备集
        /// 武将的运算效果集
        /// </summary>
        public Hashtable EquipList = null;
        /// <summary>
        /// 是否是城门将
        /// </summary>
        public bool IsCityGuard = false;
        /// <summary>
        /// 武将状态
        /// </summary>
        EnumGeneralStatus _State = EnumGeneralStatus.None;
        /// <summary>
        /// Owner ID. 0 means no owner, and City, the league lookups and every emperor-based bonus
        /// resolve through it.
        /// </summary>
        public int UserID = 0;
        /// <summary>
        /// Identifies the city within the owner's holdings; City returns null when this is 0 or
        /// less.
        /// </summary>
        public int CityID = 0;
        /// <summary>
        /// 天梯PVP效果，用于请求crosspvpservers.config的武将信息时，表示当前战报的npc武将是否激活天梯效果
        /// </summary>
        public bool ActivePVPEffect = false;
        /// <summary>
        /// 领导兵种数据
        /// </summary>
        public SoldierInfo LeadSoldier = null;
        /// <summary>
        /// 领导兵人数
        /// </summary>
        public int LeadSoldierNum = 0;
        /// <summary>
        /// 自动补充兵数量
        /// </summary>
        public int AutoSupplySoldier = 0;
        /// <summary>
        /// 前一次升级后武将的等级
        /// </summary>
        public int LastLevel = 0;
        /// <summary>
        /// 升级增加的潜力
        /// </summary>
        public double UpdAddPotential = 0;
        /// <summary>
        /// 升级扣除的经验
        /// </summary>
        public int UpdDelExp = 0;
        /// <summary>
        /// 升级扣除的政
        /// </summary>
        public int LastInterior = 0;
        /// <summary>
        /// 升级扣除的武力
        /// </summary>
        public int LastForce = 0;
        /// <summary>
        /// 升级扣除的智
        /// </summary>
        public int LastBrains = 0;
        /// <summary>
        /// 武将转生状态。如果是转生武将，则tempinfo表的MetempsychosisState不为0。
        /// 1:转生武将
        /// 2：丹药转生
        /// 0：为非转生武将
        /// </summary>
        public int MetempsychosisState = 0;
        /// <summary>
        /// 武将置换的好感名字
        /// </summary>
        public string FavorName = "";
        /// <summary>
        /// 武将转职次数，只有在转职后才改变
        /// </summary>
        public int TransformWorkTimes = 0;
        /// <summary>
        /// 增城的兵种id
        /// </summary>
        public int ReinforceSoldierID = 0;
        /// <summary>
        /// 增城的兵力规模
        /// </summary>
        public int ReinforceScale = 0;
        /// <summary>
        /// 转职前的级别 2010-7-24
        /// </summary>
        public int LevelBeforeTransformWork = 0;
        /// <summary>
        /// 1次转职得到的潜力值 2010-7-30 2次转职也会改 PotentialTranformWork放在两次转职后减少的潜力
        /// </summary>
        public int PotentialAddByTransformWork = 0;
        /// <summary>
        /// 武将捉将计时器，默认值为-1。超时后释放掉捉将。
        /// </summary>
        public long RaptivedGeneralTimer = -1;
        /// <summary>
        /// 武将被捉时间，默认值为1900-01-01 00:00:00。
        /// </summary>
        public DateTime RaptiveTime = Convert.ToDateTime("1900-01-01 00:00:00");
        /// <summary>
        /// Buff percentages indexed by EnumBuffType. The array is null until AddBuff or Att creates
        /// it.
        /// </summary>
        private int[] _hBuff = null;
        /// <summary>
        /// Holds the last values computed by Att, MagicAtt and Def respectively. AttEquipAdd reads
        /// BaseAtt, so its value depends on when Att was last read.
        /// </summary>
        private int BaseAtt = 0;
        private int BaseMagicAtt = 0;
        private int BaseDef = 0;

        /// <summary>
        /// 武将技能 2010-7-20
        /// </summary>
        public Hashtable CityGeneralSkillList = new Hashtable();                   //武将技能id 武将技能类型  相应数
        /// <summary>
        /// Reset to 0 whenever a single skill is lowered or all skills are cleared.
        /// </summary>
        public int FinalSkill = 0;                                                 //无双技能相位因子
        public SkillInfo GeneralSkill = null;
        /// <summary>
        /// Carried into the database copy by DbSaveClone; no other member here reads it.
        /// </summary>
        public int MoneyTransformWork = 0;
        /// <summary>
        /// 当前金钱可转职资格，0：无；1：有
        /// </summary>
        public int IsMoney = 0;

        /// <summary>
        /// 存档时额外增加的经验 2012-1-4
        /// </summary>
        public int AddPoint = 0;

    }
}
