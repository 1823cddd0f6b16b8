/*
 * Keeps the server's general data in one eagerly created instance reached through Instance. The
 * Init methods fill lookup tables once from DataTables and a DataSet: skills, surname and
 * given-name parts, level prices, tavern level limits, and famous, special and campaign templates.
 * The same instance holds live rosters of famous and common generals keyed by name. The Init calls
 * have to run before the refresh methods, because name generation needs non-empty name lists and
 * common refreshes need level rows. RefreshCommonGeneral builds common generals from a generated
 * free name and random stats, while GenFamousGeneralInfo copies famous, special and campaign
 * generals from templates. Generals enter the rosters through AddGeneral, and RemoveGeneral either
 * takes them out or, for a non-captive locality-0 campaign entry, only clears its IsRefresh flag
 * so RefreshOnlyGeneral can draw it again.
 */
using System;
using System.Collections;
using System.Data;
using ServerUtility;

#region 武将管理类

namespace FengShenServer
{
    /// <summary>
    /// 武将管理类
    /// </summary>
    public class GeneralManager
    {
        #region 静态对象

        /// <summary>
        /// 静态对象
        /// </summary>
        private static GeneralManager _instance = new GeneralManager();

        /// <summary>
        /// 静态对象只读接口
        /// </summary>
        public static GeneralManager Instance
        {
            // Returns the one instance built by the static field initializer, so every caller
            // shares the same tables and rosters.
            get
            {
                return _instance;
            }
        }
        #endregion

        #region 初始化武将技能

        /// <summary>
        /// 初始化武将技能
        /// </summary>
        /// <param name="dt">武将技能名称数据表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitSkill(DataTable dt)
        {
            // A null table is the only failure here; an empty table returns true with no skills
            // loaded, and GetSkillInfo then returns null for every id.
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    CityGeneralSkillInfo skill = new CityGeneralSkillInfo();
                    skill.SkillName = HTBaseFunc.NullToStr(dt.Rows[i]["Skillname"]);
                    skill.SkillId = HTBaseFunc.NullToInt(dt.Rows[i]["SkillId"]);
                    skill.ShowHight = HTBaseFunc.NullToInt(dt.Rows[i]["Showhight"]);
                    skill.ShowLow = HTBaseFunc.NullToInt(dt.Rows[i]["Showlow"]);
                    skill.AddRate = HTBaseFunc.NullToInt(dt.Rows[i]["Addrate"]);
                    skill.Describ = HTBaseFunc.NullToStr(dt.Rows[i]["Describ"]);
                    // Keyed by SkillId. Hashtable.Add throws ArgumentException on a second row
                    // with the same id, so a duplicate raises instead of returning false as the
                    // other loaders do, and the rows before it stay loaded.
                    _cityGeneralSkillList.Add(skill.SkillId, skill);
                }
                return true;
            }
            else
            {
                SvLogger.Error("GeneralManager Init Fail : Cannot Init GeneralSkill with empty dataset.");
                return false;
            }
        }

        /// <summary>
        /// 获得技能信息
        /// </summary>
        /// <param name="_iSkillID">技能编号</param>
        /// <returns>返回技能信息</returns>
        public SkillInfo GetSkillInfo(int _iSkillID)
        {
            // Builds a new SkillInfo on each call, with the level fixed at 1; AddRate and the
            // ShowLow/ShowHight bounds are not copied into it.
            if (_cityGeneralSkillList.Contains(_iSkillID))
            {
                SkillInfo skillInfo = new SkillInfo();
                CityGeneralSkillInfo a = (CityGeneralSkillInfo)_cityGeneralSkillList[_iSkillID];
                skillInfo.Describ = a.Describ;
                skillInfo.Level = 1;
                skillInfo.SkillId = a.SkillId;
                skillInfo.SkillName = a.SkillName;
                return skillInfo;
            }
            return null;
        }

        /// <summary>
        /// 获得推荐技能
        /// </summary>
        /// <returns>返回推荐技能</returns>
        public SkillInfo GetRmdGeneralSkill(GeneralInfo general)
        {
            // Collects candidate skill ids in n1, then returns one of them at random as a new
            // level-1 SkillInfo, or null when no skill qualifies.
            ArrayList n1 = new ArrayList();
            SkillInfo k1 = new SkillInfo();
            // A general with no skill list is offered any skill with an id below 200 whose ShowLow
            // its level meets or exceeds; e.g. ShowLow 10 accepts a level-10 general in this
            // branch.
            if (general.CityGeneralSkillList == null)
            {
                foreach (int i in _cityGeneralSkillList.Keys)
                {
                    if ((general.Level >= (((CityGeneralSkillInfo)_cityGeneralSkillList[i]).ShowLow)) && (i < 200))
                    {
                        n1.Add(i);
                    }
                }
            }
            else
            {
                foreach (int i in _cityGeneralSkillList.Keys)
                {
                    if (general.CityGeneralSkillList.Contains(i))
                    {
                        // An owned skill stays a candidate while its owned level is below
                        // ShowHight; the general's list is read as keyed by skill id with
                        // SkillInfo values. i / 200 == 0 keeps ids from -199 to 199, e.g. 150 /
                        // 200 is 0 but 250 / 200 is 1.
                        if ((((SkillInfo)general.CityGeneralSkillList[i]).Level < ((CityGeneralSkillInfo)_cityGeneralSkillList[i]).ShowHight) && (i / 200 == 0))
                            n1.Add(i);
                    }
                    else
                    {
                        // An unowned skill needs the general's level strictly above ShowLow, so
                        // with ShowLow 10 a level-10 general qualifies in the no-list branch above
                        // but not here.
                        if ((general.Level > (((CityGeneralSkillInfo)_cityGeneralSkillList[i]).ShowLow)) && (i / 200 == 0))
                            n1.Add(i);
                    }
                }
            }

            if (n1.Count != 0)
            {
                // A new Random is created on each call instead of using the shared generator
                // fields; Next(0, Count) gives a uniform index into n1.
                Random k2 = new Random();
                int shuipingx = k2.Next(0, n1.Count);
                int m1 = (int)n1[shuipingx];
                CityGeneralSkillInfo w1 = (CityGeneralSkillInfo)_cityGeneralSkillList[m1];

                k1.SkillId = m1;
                k1.Level = 1;
                k1.SkillName = w1.SkillName;
                k1.Describ = w1.Describ;
                return k1;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获得技能加成比率
        /// </summary>
        /// <param name="_SkillID">技能编号</param>
        /// <returns>技能加成比率</returns>
        public int GetAddRateSkill(int _SkillID)
        {
            // Unknown skill ids give 0, so callers can apply the rate without first checking that
            // the skill exists.
            if (_cityGeneralSkillList.Contains(_SkillID))
            {
                return ((CityGeneralSkillInfo)_cityGeneralSkillList[_SkillID]).AddRate;
            }
            else
            {
                return 0;
            }
        }

        #endregion

        #region 初始化武将姓名相关

        /// <summary>
        /// 初始化武将姓名相关
        /// </summary>
        /// <param name="ds">GeneralName全部数据表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitGeneralName(DataSet ds)
        {
            // Expects at least two tables, surnames in the first and given names in the second.
            // Items are appended, not replaced, so a second call adds duplicates to both lists.
            if (ds != null)
            {
                //初始化姓氏
                DataTable dt = ds.Tables[0];
                // AssembleGeneralName needs both lists non-empty, so each table has to supply at
                // least one row.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    String surname = HTBaseFunc.NullToStr(dt.Rows[i]["SurName"]);
                    _surnameList.Add(surname);
                }

                //初始化游戏名字
                DataTable dt2 = ds.Tables[1];
                // Each given name carries its own Gender and Icon, which the generated general
                // inherits; surnames carry neither.
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    NameInfo nameItem = new NameInfo();
                    nameItem.Name = HTBaseFunc.NullToStr(dt2.Rows[i]["Name"]);
                    nameItem.Gender = HTBaseFunc.NullToInt(dt2.Rows[i]["Gender"]);
                    nameItem.Icon = HTBaseFunc.NullToInt(dt2.Rows[i]["Icon"]);
                    _nameList.Add(nameItem);
                }
                return true;
            }
            else
            {
                SvLogger.Error("GeneralManager Init Fail : Cannot Init GeneralName with empty dataset.");
                return false;
            }
        }

        #endregion

        #region 初始化一般武将相关

        /// <summary>
        /// 初始化武将等级信息
        /// </summary>
        /// <param name="dt">GeneralLevelInfo数据表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitGeneralLevelInfo(DataTable dt)
        {
            // Returns false only for a null table; an empty table succeeds but leaves
            // RefreshCommonGeneral unable to price any level.
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    GeneralLevelInfo levelItem = new GeneralLevelInfo();
                    levelItem.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
                    levelItem.Price = HTBaseFunc.NullToInt(dt.Rows[i]["Price"]);
                    levelItem.Pay = HTBaseFunc.NullToInt(dt.Rows[i]["Pay"]);
                    // A repeated Level stops loading and returns false, and the rows read before
                    // it stay in the table.
                    if (_generalLevelList.Contains(levelItem.Level))
                        return false;
                    _generalLevelList.Add(levelItem.Level, levelItem);
                }
                return true;
            }
            else
            {
                SvLogger.Error("GeneralManager Init Fail : Cannot Init GeneralLevelInfo with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// 获得一般武将等级信息
        /// </summary>
        /// <param name="level">武将等级</param>
        /// <returns>等级信息</returns>
        public GeneralLevelInfo GetGeneralLevelInfo(int level)
        {
            // Hashtable's indexer returns null for a missing key, so a level with no row comes
            // back as null rather than throwing.
            return (GeneralLevelInfo)_generalLevelList[level];
        }

        /// <summary>
        /// 初始化酒馆刷新等级限制信息
        /// </summary>
        /// <param name="dt">GeneralRefreshLevelLimitInfo数据表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitGeneralRefreshLevelLimitInfo(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    GeneralRefreshLevelLimitInfo levelLimitItem = new GeneralRefreshLevelLimitInfo();
                    levelLimitItem.BuildLevel = HTBaseFunc.NullToInt(dt.Rows[i]["BuildLevel"]);
                    levelLimitItem.MinGeneralLevel = HTBaseFunc.NullToInt(dt.Rows[i]["MinGeneralLevel"]);
                    levelLimitItem.MaxGeneralLevel = HTBaseFunc.NullToInt(dt.Rows[i]["MaxGeneralLevel"]);
                    // Keyed by tavern building level; a repeated BuildLevel returns false and
                    // keeps the earlier rows.
                    if (_refreshLevelLimitList.Contains(levelLimitItem.BuildLevel))
                        return false;
                    _refreshLevelLimitList.Add(levelLimitItem.BuildLevel, levelLimitItem);
                }
                return true;
            }
            else
            {
                SvLogger.Error("GeneralManager Init Fail : Cannot Init GeneralRefreshLevelLimitInfo with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// 获得酒馆刷新等级限制信息
        /// </summary>
        /// <param name="level">武将等级</param>
        /// <returns>武将刷新等级限制信息</returns>
        public GeneralRefreshLevelLimitInfo GetGeneralRefreshLevelLimitInfo(int level)
        {
            // The argument is looked up as a BuildLevel key, the same way
            // RefreshCommonGeneralInHotel reads this table; a missing level gives null.
            return (GeneralRefreshLevelLimitInfo)_refreshLevelLimitList[level];
        }

        /// <summary>
        /// 初始化名将基础信息
        /// </summary>
        /// <param name="dt">FamousGeneralItemInfo数据表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitFamousGeneralItemInfo(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    FamousGeneralItemInfo famousGeneralItem = new FamousGeneralItemInfo();
                    famousGeneralItem.Name = HTBaseFunc.NullToStr(dt.Rows[i]["Name"]);
                    famousGeneralItem.Gender = HTBaseFunc.NullToInt(dt.Rows[i]["Gender"]);
                    famousGeneralItem.Icon = HTBaseFunc.NullToInt(dt.Rows[i]["Icon"]);
                    famousGeneralItem.Church = HTBaseFunc.NullToInt(dt.Rows[i]["Church"]);
                    famousGeneralItem.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]);
                    famousGeneralItem.ProfessionType = HTBaseFunc.NullToInt(dt.Rows[i]["ProfessionType"]);
                    famousGeneralItem.Weapon = HTBaseFunc.NullToInt(dt.Rows[i]["Weapon"]);
                    famousGeneralItem.CaptiveRate = HTBaseFunc.NullToInt(dt.Rows[i]["CaptiveRate"]);
                    famousGeneralItem.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
                    famousGeneralItem.Price = HTBaseFunc.NullToInt(dt.Rows[i]["Price"]);
                    famousGeneralItem.GenGu = HTBaseFunc.NullToInt(dt.Rows[i]["GenGu"]);
                    famousGeneralItem.Strength = HTBaseFunc.NullToInt(dt.Rows[i]["Strength"]);
                    famousGeneralItem.Energy = HTBaseFunc.NullToInt(dt.Rows[i]["Energy"]);
                    famousGeneralItem.Interior = HTBaseFunc.NullToInt(dt.Rows[i]["Interior"]);
                    famousGeneralItem.Force = HTBaseFunc.NullToInt(dt.Rows[i]["Force"]);
                    famousGeneralItem.Brains = HTBaseFunc.NullToInt(dt.Rows[i]["Brains"]);
                    famousGeneralItem.InitInterior = HTBaseFunc.NullToInt(dt.Rows[i]["InitInterior"]);
                    famousGeneralItem.InitForce = HTBaseFunc.NullToInt(dt.Rows[i]["InitForce"]);
                    famousGeneralItem.InitBrains = HTBaseFunc.NullToInt(dt.Rows[i]["InitBrains"]);
                    famousGeneralItem.FavorName = HTBaseFunc.NullToStr(dt.Rows[i]["FavorName"]);
                    // Keyed by Name. AssembleGeneralName checks this table too, so no generated
                    // common name can equal a famous template's name.
                    if (_famousGeneralItemList.Contains(famousGeneralItem.Name))
                        return false;
                    _famousGeneralItemList.Add(famousGeneralItem.Name, famousGeneralItem);
                }

                return true;
            }
            else
            {
                SvLogger.Error("GeneralManager Init Fail : Cannot Init GeneralRefreshLevelLimitInfo with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// 获得扩展名将基础信息
        /// </summary>
        /// <param name="name">武将姓名</param>
        /// <returns>扩展名将基础信息</returns>
        public FamousGeneralItemInfo GetFamousGeneralItemInfo(String name)
        {
            // A null name is screened first because Hashtable.Contains throws on a null key;
            // unknown names give null.
            if (name != null && _famousGeneralItemList.Contains(name))
                return (FamousGeneralItemInfo)_famousGeneralItemList[name];
            return null;
        }

        /// <summary>
        /// 初始化特殊武将基础信息
        /// </summary>
        /// <param name="dt">SpecialGeneralItemInfo数据表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitSpecialGeneralItemInfo(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Special generals use the same FamousGeneralItemInfo type and columns but go
                    // to their own table, which only RefreshSpecialGeneral and
                    // GetSpecialGeneralItemInfo read.
                    FamousGeneralItemInfo specialGeneralItem = new FamousGeneralItemInfo();
                    specialGeneralItem.Name = HTBaseFunc.NullToStr(dt.Rows[i]["Name"]);
                    specialGeneralItem.Gender = HTBaseFunc.NullToInt(dt.Rows[i]["Gender"]);
                    specialGeneralItem.Icon = HTBaseFunc.NullToInt(dt.Rows[i]["Icon"]);
                    specialGeneralItem.Church = HTBaseFunc.NullToInt(dt.Rows[i]["Church"]);
                    specialGeneralItem.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]);
                    specialGeneralItem.ProfessionType = HTBaseFunc.NullToInt(dt.Rows[i]["ProfessionType"]);
                    specialGeneralItem.Weapon = HTBaseFunc.NullToInt(dt.Rows[i]["Weapon"]);
                    specialGeneralItem.CaptiveRate = HTBaseFunc.NullToInt(dt.Rows[i]["CaptiveRate"]);
                    specialGeneralItem.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
                    specialGeneralItem.Price = HTBaseFunc.NullToInt(dt.Rows[i]["Price"]);
                    specialGeneralItem.GenGu = HTBaseFunc.NullToInt(dt.Rows[i]["GenGu"]);
                    specialGeneralItem.Strength = HTBaseFunc.NullToInt(dt.Rows[i]["Strength"]);
                    specialGeneralItem.Energy = HTBaseFunc.NullToInt(dt.Rows[i]["Energy"]);
                    specialGeneralItem.Interior = HTBaseFunc.NullToInt(dt.Rows[i]["Interior"]);
                    specialGeneralItem.Force = HTBaseFunc.NullToInt(dt.Rows[i]["Force"]);
                    specialGeneralItem.Brains = HTBaseFunc.NullToInt(dt.Rows[i]["Brains"]);
                    specialGeneralItem.InitInterior = HTBaseFunc.NullToInt(dt.Rows[i]["InitInterior"]);
                    specialGeneralItem.InitForce = HTBaseFunc.NullToInt(dt.Rows[i]["InitForce"]);
                    specialGeneralItem.InitBrains = HTBaseFunc.NullToInt(dt.Rows[i]["InitBrains"]);
                    specialGeneralItem.FavorName = HTBaseFunc.NullToStr(dt.Rows[i]["FavorName"]);
                    // A repeated name stops loading with false, and the entries added before it
                    // remain.
                    if (_specialGeneralItemList.Contains(specialGeneralItem.Name))
                        return false;
                    _specialGeneralItemList.Add(specialGeneralItem.Name, specialGeneralItem);
                }
                return true;
            }
            else
            {
                SvLogger.Error("GeneralManager Init Fail : Cannot Init SpecialGeneralnfo with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// 获得特殊武将基础信息
        /// </summary>
        /// <param name="name">武将姓名</param>
        /// <returns>特殊武将基础信息</returns>
        public FamousGeneralItemInfo GetSpecialGeneralItemInfo(String name)
        {
            if (name != null && _specialGeneralItemList.Contains(name))
                return (FamousGeneralItemInfo)_specialGeneralItemList[name];
            return null;
        }

        /// <summary>
        /// 初始化一般武将所用的名将名字列表
        /// </summary>
        /// <param name="dt">UsedCommonGeneralNameList列表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitUsedCommonGeneralNameList(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    String name = HTBaseFunc.NullToStr(dt.Rows[i]["Name"]);
                    // Values are always 1 and only the keys matter. Assigning through the indexer
                    // lets a repeated name pass without error, unlike the Add-based loaders.
                    _usedCommonGeneralNameList[name] = 1;
                }

                return true;
            }
            else
            {
                SvLogger.Error("UsedCommonGeneralNameList Init Fail : Cannot Init with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// 初始化只能一般武将
        /// </summary>
        /// <param name="general">武将信息</param>
        /// <returns>成功-true，失败-false</returns>
        public bool AddGeneral(GeneralInfo general)
        {
            // The type decides the roster: a common general goes to _commonGeneralList and also
            // reserves its name in the used-name set, and every other type goes to
            // _famousGeneralList.
            if (general.GeneralType == (int)EnumGeneralType.Common)
            {
                // The indexer replaces any general already stored under the same name instead of
                // failing, so this method returns true in every case.
                _commonGeneralList[general.Name] = general;
                _usedCommonGeneralNameList[general.Name] = 1;
                return true;
            }
            else
            {
                _famousGeneralList[general.Name] = general;
                return true;
            }
        }

        /// <summary>
        /// 移除武将
        /// </summary>
        /// <param name="general">武将信息</param>
        /// <param name="nameSaved">名字是否可再用</param>
        /// <returns></returns>
        public bool RemoveGeneral(GeneralInfo general, bool nameSaved)
        {
            //获Item信息
            OnlyFamousGenaralInfo only = Instance.GetOnlyGeneralItem(general.ShowName);
            // A campaign entry that is found by ShowName, has an IsCaptive other than 1 and has
            // locality 0 (the value RefreshOnlyGeneral(MapFieldInfo) draws from) is only released
            // for a new draw. In that case the general stays in its roster and its position and
            // owner fields are left unchanged.
            if (only != null && only.IsCaptive != 1 && only.locality == 0)
            {
                // Clearing IsRefresh makes the entry a candidate again, because RefreshOnlyGeneral
                // skips entries whose IsRefresh is not 0.
                only.IsRefresh = 0;
                Instance.SetOnlyGeneralItem(only);
                return true;
            }
            else if (general.GeneralType == (int)EnumGeneralType.Common)
            {
                // With nameSaved true the name stays in the used set and AssembleGeneralName will
                // not produce it again; false frees it for reuse.
                if (!nameSaved)
                    _usedCommonGeneralNameList.Remove(general.Name);
                // The general object is reset to unowned before it leaves the roster, so any other
                // holder of the reference sees UserID 0, CityID 0 and a new MapPosInfo.
                general.MapPos = new MapPosInfo();
                general.UserID = 0;
                general.CityID = 0;
                _commonGeneralList.Remove(general.Name);
                return true;
            }
            else
            {
                // Non-common generals have no used-name entry to clear, so only ownership and the
                // roster entry are reset.
                general.MapPos = new MapPosInfo();
                general.UserID = 0;
                general.CityID = 0;
                _famousGeneralList.Remove(general.Name);
                return true;
            }
        }

        /// <summary>
        /// 获得武将
        /// </summary>
        /// <param name="generalName">武将名字</param>
        /// <returns>武将信息</returns>
        public GeneralInfo GetGeneral(String generalName)
        {
            // The famous roster is searched first, so a name present in both rosters returns the
            // famous general.
            if (_famousGeneralList.Contains(generalName))
                return (GeneralInfo)_famousGeneralList[generalName];
            else if (_commonGeneralList.Contains(generalName))
                return (GeneralInfo)_commonGeneralList[generalName];
            else
                return null;
        }

        /// <summary>
        /// 获得武将最级级别
        /// </summary>
        /// <returns>武将最级级别</returns>
        public int GetGeneralMaxLevel()
        {
            // Takes the largest key in the level table; an empty table yields 0.
            int maxLevel = 0;
            foreach (int level in _generalLevelList.Keys)
            {
                if (level > maxLevel)
                    maxLevel = level;
            }
            return maxLevel;
        }

        /// <summary>
        /// 初始化特有武将(名将和武将)
        /// </summary>
        /// <param name="dt">OnlyFamousGenaralInfo数据表</param>
        /// <returns>成功-true，失败-false</returns>
        public bool InitOnlyFamousGeneralInfo(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A campaign entry carries a full template in FamGeneral plus the IsCaptive,
                    // Arisen, locality and localitylevel flags that RefreshOnlyGeneral filters on;
                    // IsRefresh is not read from the table.
                    OnlyFamousGenaralInfo famousGeneralItem = new OnlyFamousGenaralInfo();
                    famousGeneralItem.FamGeneral.Name = HTBaseFunc.NullToStr(dt.Rows[i]["Name"]);
                    famousGeneralItem.FamGeneral.Gender = HTBaseFunc.NullToInt(dt.Rows[i]["Gender"]);
                    famousGeneralItem.FamGeneral.Icon = HTBaseFunc.NullToInt(dt.Rows[i]["Icon"]);
                    famousGeneralItem.FamGeneral.Church = HTBaseFunc.NullToInt(dt.Rows[i]["Church"]);
                    famousGeneralItem.FamGeneral.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]);
                    famousGeneralItem.FamGeneral.ProfessionType = HTBaseFunc.NullToInt(dt.Rows[i]["ProfessionType"]);
                    famousGeneralItem.FamGeneral.Weapon = HTBaseFunc.NullToInt(dt.Rows[i]["Weapon"]);
                    famousGeneralItem.FamGeneral.CaptiveRate = HTBaseFunc.NullToInt(dt.Rows[i]["CaptiveRate"]);
                    famousGeneralItem.FamGeneral.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
                    famousGeneralItem.FamGeneral.Price = HTBaseFunc.NullToInt(dt.Rows[i]["Price"]);
                    famousGeneralItem.FamGeneral.GenGu = HTBaseFunc.NullToInt(dt.Rows[i]["GenGu"]);
                    famousGeneralItem.FamGeneral.Strength = HTBaseFunc.NullToInt(dt.Rows[i]["Strength"]);
                    famousGeneralItem.FamGeneral.Energy = HTBaseFunc.NullToInt(dt.Rows[i]["Energy"]);
                    famousGeneralItem.FamGeneral.Interior = HTBaseFunc.NullToInt(dt.Rows[i]["Interior"]);
                    famousGeneralItem.FamGeneral.Force = HTBaseFunc.NullToInt(dt.Rows[i]["Force"]);
                    famousGeneralItem.FamGeneral.Brains = HTBaseFunc.NullToInt(dt.Rows[i]["Brains"]);
                    famousGeneralItem.FamGeneral.InitInterior = HTBaseFunc.NullToInt(dt.Rows[i]["InitInterior"]);
                    famousGeneralItem.FamGeneral.InitForce = HTBaseFunc.NullToInt(dt.Rows[i]["InitForce"]);
                    famousGeneralItem.FamGeneral.InitBrains = HTBaseFunc.NullToInt(dt.Rows[i]["InitBrains"]);
                    famousGeneralItem.FamGeneral.FavorName = HTBaseFunc.NullToStr(dt.Rows[i]["FavorName"]);
                    famousGeneralItem.IsCaptive = (Int16)HTBaseFunc.NullToInt(dt.Rows[i]["IsCaptive"]);
                    famousGeneralItem.Arisen = (Int16)HTBaseFunc.NullToInt(dt.Rows[i]["Arisen"]);
                    famousGeneralItem.locality = (Int16)HTBaseFunc.NullToInt(dt.Rows[i]["locality"]);
                    famousGeneralItem.localitylevel = (Int16)HTBaseFunc.NullToInt(dt.Rows[i]["localitylevel"]);
                    // A repeated template name logs at debug level and returns false, and the
                    // entries loaded before it stay.
                    if (_onlyFamousGeneralItemList.Contains(famousGeneralItem.FamGeneral.Name))
                    {
                        SvLogger.Debug("InitOnlyGeneralInfo Fail :  Name = {1}.", famousGeneralItem.FamGeneral.Name);
                        return false;
                    }
                    _onlyFamousGeneralItemList.Add(famousGeneralItem.FamGeneral.Name, famousGeneralItem);
                }
                return true;
            }
            else
            {
                SvLogger.Error("GeneralManager Init Fail : Cannot Init SpecialGeneralnfo with empty datatable.");
                return false;
            }
        }
        #endregion

        #region 刷新武将相关

        // 用于AssembleGeneralName的种子
        private int _assembleNameSeed = 0;

        // 用于存放武将姓氏的容器
        private ArrayList _surnameList = new ArrayList();

        // 用于存放武将名字的容器
        private ArrayList _nameList = new ArrayList();

        // 用于存放武将等级信息的容器
        private Hashtable _generalLevelList = new Hashtable();

        // 用于存放武将刷新等级限制信息的容器
        private Hashtable _refreshLevelLimitList = new Hashtable();

        // 用于存放名将基础信息的容器
        private Hashtable _famousGeneralItemList = new Hashtable();

        // 用于存放特殊武将基础信息的容器
        private Hashtable _specialGeneralItemList = new Hashtable();

        // 用于存放一般武将所用的名将名字信息的容器
        private Hashtable _usedCommonGeneralNameList = new Hashtable();

        // 用于存放战役武将基础信息的容器
        private Hashtable _onlyFamousGeneralItemList = new Hashtable();

        // 用于存放名将的容器
        private Hashtable _famousGeneralList = new Hashtable();

        // 用于存放普通武将的容器
        private Hashtable _commonGeneralList = new Hashtable();

        //武将技能列表
        private Hashtable _cityGeneralSkillList = new Hashtable();

        // 一般武将刷新的伪随机
        private Random refreshCommonGeneralRdm = FengShenNetwork.Instance._rdm;

        // 名将刷新的伪随机
        private Random refreshFamousGeneralRdm = FengShenNetwork.Instance._rdm;

        // 特殊武将刷新的伪随机
        private Random refreshSpecialGeneralRdm = FengShenNetwork.Instance._rdm;

        #endregion
        
        #region 刷新一般武将

        // 组装武将姓名
        private NameInfo AssembleGeneralName()
        {
            // Draws from the shared network generator. The chosen name is not recorded here, so it
            // stays free until AddGeneral marks it, and two calls before that can produce the same
            // name.
            Random rdm = FengShenNetwork.Instance._rdm;
            if (_assembleNameSeed < Int32.MaxValue) _assembleNameSeed++; else _assembleNameSeed = 0;
            int reTryTimes = 0;
            int indexSurname;
            int indexName;
            NameInfo nameItem;
            NameInfo newName = new NameInfo();
            // Up to three random surname-plus-name pairs are tried. After the third collision the
            // loop falls back to a full scan, and any success breaks out and returns newName.
            while (true)
            {
                // Next(0, 0) returns 0, and indexing an empty ArrayList at 0 throws, which is why
                // both name lists must be loaded first.
                indexSurname = rdm.Next(0, _surnameList.Count);
                indexName = rdm.Next(0, _nameList.Count);
                ++reTryTimes;
                nameItem = (NameInfo)_nameList[indexName];
                newName.Name = _surnameList[indexSurname] + nameItem.Name;
                newName.Gender = nameItem.Gender;
                newName.Icon = nameItem.Icon;
                // A name counts as taken if it belongs to a live famous general, to any used
                // common name (live or loaded by InitUsedCommonGeneralNameList), or to a famous
                // template.
                if (_famousGeneralList.Contains(newName.Name) ||
                    _usedCommonGeneralNameList.Contains(newName.Name) ||
                    _famousGeneralItemList.Contains(newName.Name))
                {
                    // reTryTimes runs 1, 2, 3: the first two collisions draw again, and the third
                    // drops to the exhaustive scan.
                    if (reTryTimes < 3)
                    {
                        continue;
                    }
                    // Pairs every surname with every given name in list order and returns the
                    // first free one; with 100 surnames and 200 names that is up to 20,000 checks.
                    for (int i = 0; i < _surnameList.Count; i++)
                    {
                        for (int k = 0; k < _nameList.Count; k++)
                        {
                            nameItem = (NameInfo)_nameList[k];
                            newName.Name = _surnameList[i] + nameItem.Name;
                            newName.Gender = nameItem.Gender;
                            newName.Icon = nameItem.Icon;
                            if (!_famousGeneralList.Contains(newName.Name) &&
                                !_usedCommonGeneralNameList.Contains(newName.Name) &&
                                !_famousGeneralItemList.Contains(newName.Name))
                                return newName;
                        }
                    }
                    // Every combination is taken, so null is returned, and RefreshCommonGeneral
                    // passes this on as a failed refresh.
                    newName = null;
                }
                break;
            }
            return newName;
        }

        /// <summary>
        /// 酒馆内刷新一般武将
        /// </summary>
        /// <param name="buildLevel">酒馆等级</param>
        /// <returns></returns>
        public GeneralInfo RefreshCommonGeneralInHotel(int buildLevel)
        {
            int minGeneralLevel = 0;
            int maxGeneralLevel = 0;
            // The building level selects the row with the min and max general level; a tavern
            // level with no row ends the refresh with null.
            GeneralRefreshLevelLimitInfo refreshLevelLimitInfo = (GeneralRefreshLevelLimitInfo)_refreshLevelLimitList[buildLevel];
            if (refreshLevelLimitInfo == null)
                return null;
            minGeneralLevel = refreshLevelLimitInfo.MinGeneralLevel;
            maxGeneralLevel = refreshLevelLimitInfo.MaxGeneralLevel;
            // Clamps the range to at least 1..1; e.g. a row with Min 0 and Max 0 becomes 1 to 1,
            // and Min 5 with Max 3 becomes 5 to 5.
            if (minGeneralLevel <= 0)
                minGeneralLevel = 1;
            if (maxGeneralLevel < minGeneralLevel)
                maxGeneralLevel = minGeneralLevel;
            // Uses the two-argument overload, so GenGu draws fall in the default 10..30 range.
            GeneralInfo newGen = RefreshCommonGeneral(minGeneralLevel, maxGeneralLevel);
            // A level of 100 or more is logged as abnormal together with the stack trace, but the
            // general is still returned.
            if (newGen != null && newGen.Level >= 100)
                SvLogger.Warn("RefreshCommonGeneralInHotel Abnormity : HotelLevel = {0}, MinGeneralLevel = {1}, MaxGeneralLevel = {2}, GenLevel = {3},\n {4}.",
                    buildLevel, minGeneralLevel, maxGeneralLevel, newGen.Level, Environment.StackTrace);
            return newGen;
        }

        /// <summary>
        /// 任意刷新一名武将（统帅力根据等级而定）
        /// </summary>
        /// <param name="minLevel">刷新出来的武将等级限制</param>
        /// <param name="maxLevel">刷新出来的武将等级限制</param>
        /// <returns>成功-一般武将信息，失败-null</returns>
        public GeneralInfo RefreshCommonGeneral(int minLevel, int maxLevel, int minGenGu, int maxGenGu)
        {
            NameInfo nameInfo = AssembleGeneralName();
            if (nameInfo == null) return null;
            // Random.Next excludes its upper bound, so the increment makes maxGenGu inclusive;
            // with the defaults 10 and 30, each draw lies in 10..30.
            maxGenGu++;
            GeneralInfo newCommonGeneral = new GeneralInfo();
            newCommonGeneral.Name = nameInfo.Name;
            newCommonGeneral.ShowName = newCommonGeneral.Name;
            newCommonGeneral.Church = 0;
            newCommonGeneral.GeneralType = (int)EnumGeneralType.Common;
            newCommonGeneral.Gender = nameInfo.Gender;
            newCommonGeneral.Icon = nameInfo.Icon;
            newCommonGeneral.Describe = "";
            // ProfessionType is drawn as 0, 1 or 2, and each value selects one case of the stat
            // switch below.
            newCommonGeneral.ProfessionType = refreshCommonGeneralRdm.Next(0, 3); //武将-职业；s
            // maxLevel + 1 makes the level range inclusive. The drawn level must have a row in the
            // level table, or the method returns null further down.
            newCommonGeneral.Level = refreshCommonGeneralRdm.Next(minLevel, maxLevel + 1);
            newCommonGeneral.CurrExp = 0;
            // GenGu is the integer mean of two draws, which leans toward the middle of the range;
            // e.g. draws of 12 and 27 give 39 / 2 = 19.
            newCommonGeneral.GenGu = (refreshCommonGeneralRdm.Next(minGenGu, maxGenGu)
                + refreshCommonGeneralRdm.Next(minGenGu, maxGenGu)) / 2; //武将-天赋天赋;
            newCommonGeneral.Devotion = 0;
            newCommonGeneral.Potential = 0;
            int initInterior = 0;
            int initForce = 0;
            int initBrains = 0;
            // 武将-三维（内政，武力，智力）;
            switch (newCommonGeneral.ProfessionType)
            {
                // The profession's main stat is drawn from 15..19 and the other two from 10..14,
                // upper bounds excluded: profession 0 favours Force, 1 favours Brains and 2
                // favours Interior.
                case 0:
                    initInterior = refreshCommonGeneralRdm.Next(10, 15);
                    initForce = refreshCommonGeneralRdm.Next(15, 20);
                    initBrains = refreshCommonGeneralRdm.Next(10, 15);
                    break;
                case 1:
                    initInterior = refreshCommonGeneralRdm.Next(10, 15);
                    initForce = refreshCommonGeneralRdm.Next(10, 15);
                    initBrains = refreshCommonGeneralRdm.Next(15, 20);
                    break;
                case 2:
                    initInterior = refreshCommonGeneralRdm.Next(15, 20);
                    initForce = refreshCommonGeneralRdm.Next(10, 15);
                    initBrains = refreshCommonGeneralRdm.Next(10, 15);
                    break;
            }
            // The Init values keep the base stats before the level bonus is added, while Interior,
            // Force and Brains receive the totals.
            newCommonGeneral.InitInterior = initInterior;
            newCommonGeneral.InitForce = initForce;
            newCommonGeneral.InitBrains = initBrains;
            // Each stat gains (GenGu + 10) * Level, divided by 40 for the profession's main stat
            // and by 80 otherwise. Multiplying first means a single truncation: GenGu 20 at Level
            // 10 gives 300 / 40 = 7 for the main stat and 300 / 80 = 3 for the others.
            if (newCommonGeneral.ProfessionType == 1)
            {
                initInterior += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 80;
            }
            else if (newCommonGeneral.ProfessionType == 2)
            {
                initInterior += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 40;
            }
            else
            {
                initInterior += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 80;
            }
            newCommonGeneral.Interior = initInterior;
            // Force takes the /40 rate only in the else branch, i.e. for profession 0, the same
            // profession whose base Force is drawn higher.
            if (newCommonGeneral.ProfessionType == 1)
            {
                initForce += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 80;
            }
            else if (newCommonGeneral.ProfessionType == 2)
            {
                initForce += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 80;
            }
            else
            {
                initForce += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 40;
            }
            newCommonGeneral.Force = initForce;
            // Brains takes the /40 rate only for profession 1, matching its higher base Brains
            // range.
            if (newCommonGeneral.ProfessionType == 1)
            {
                initBrains += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 40;
            }
            else if (newCommonGeneral.ProfessionType == 2)
            {
                initBrains += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 80;
            }
            else
            {
                initBrains += (newCommonGeneral.GenGu + 10) * newCommonGeneral.Level / 80;
            }
            newCommonGeneral.Brains = initBrains;
            // Common generals start with a fixed Strength of 50 and Energy of 0, and the current
            // values are filled to match.
            newCommonGeneral.Strength = 50;  // 武将-体力;
            newCommonGeneral.CurrStrength = newCommonGeneral.Strength;
            newCommonGeneral.Energy = 0;     // 武将-精力;
            newCommonGeneral.CurrEnergy = newCommonGeneral.Energy;
            // Price comes from the level table. A drawn level with no row drops the general and
            // returns null, so the table has to cover every level that callers' ranges can reach.
            GeneralLevelInfo generalLevel = (GeneralLevelInfo)_generalLevelList[newCommonGeneral.Level];
            if (generalLevel == null)
                return null;
            newCommonGeneral.Price = generalLevel.Price;
            newCommonGeneral.MapPos = new MapPosInfo();
            newCommonGeneral.UserID = 0;
            newCommonGeneral.CityID = 0;
            newCommonGeneral.State = EnumGeneralStatus.None;
            newCommonGeneral.LeadSoldier = null; //武将-带兵类型，当前没带兵则为null
            newCommonGeneral.LeadSoldierNum = 0; //武将-带兵数，当前没带兵则为0;
            newCommonGeneral.AutoSupplySoldier = 0; //武将-自动补兵设置（0-无，1-征兵，2-募兵）;
            newCommonGeneral.EquipList = new Hashtable();//武将拿到的装备
            // The general comes back unowned and unregistered; until it is passed to AddGeneral,
            // GetGeneral cannot find it and its name is not reserved.
            return newCommonGeneral;
            
        }
        /// <summary>
        /// Overload using the default GenGu bounds 10 and 30, both included once the full version
        /// increments the upper bound.
        /// </summary>
        public GeneralInfo RefreshCommonGeneral(int minLevel, int maxLevel)
        {
            return RefreshCommonGeneral(minLevel, maxLevel, 10, 30);
        }
        #endregion

        #region 刷新名将

        /// <summary>
        /// 随机刷新名将
        /// </summary>
        /// <param name="levelLimit">刷新出来的名将等级限制</param>
        /// <returns></returns>
        public GeneralInfo RefreshFamousGeneral(int levelLimit)
        {
            if (_famousGeneralItemList.Count > 0)
            {
                // rIdx picks a starting position in Hashtable enumeration order, which does not
                // follow the table's row order.
                int rIdx = refreshFamousGeneralRdm.Next(0, _famousGeneralItemList.Count);
                int idx = 0;
                foreach (DictionaryEntry d in _famousGeneralItemList)
                {
                    ++idx;
                    // idx is raised before the test, so the entry at 0-based position p has idx p
                    // + 1 and this pass covers positions rIdx - 1 onward; e.g. with 5 entries and
                    // rIdx 3 it tests positions 2, 3 and 4.
                    if (idx >= rIdx)
                    {
                        GeneralInfo newFamousGen = GenFamousGeneralInfo((FamousGeneralItemInfo)d.Value);
                        // A levelLimit of 0 accepts the first entry tested. Any other limit needs
                        // a nonzero CaptiveRate on the built general and a Level at or below the
                        // limit.
                        if ((newFamousGen.CaptiveRate != 0 && newFamousGen.Level <= levelLimit) || levelLimit == 0)
                            return newFamousGen;
                    }
                }
                // The second pass wraps around to the earlier positions (idx 1 to rIdx - 1,
                // positions 0 and 1 in the example), so each entry is tested once; with rIdx 0 the
                // first pass has already covered them all.
                idx = 0;
                foreach (DictionaryEntry d in _famousGeneralItemList)
                {
                    ++idx;
                    if (idx < rIdx)
                    {
                        GeneralInfo newFamousGen = GenFamousGeneralInfo((FamousGeneralItemInfo)d.Value);
                        if ((newFamousGen.CaptiveRate != 0 && newFamousGen.Level <= levelLimit) || levelLimit == 0)
                            return newFamousGen;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获得名将信息
        /// </summary>
        /// <param name="famousGeneralItem">名将基础信息</param>
        /// <returns>名将信息</returns>
        public GeneralInfo GenFamousGeneralInfo(FamousGeneralItemInfo famousGeneralItem)
        {
            // Builds a new, unowned GeneralInfo of Famous type from a template, used for famous,
            // special and campaign generals alike. Level, price and all stats are copied from the
            // template rather than computed.
            GeneralInfo newFamousGen = new GeneralInfo();
            newFamousGen.Name = famousGeneralItem.Name;
            newFamousGen.ShowName = famousGeneralItem.Name;
            newFamousGen.Church = famousGeneralItem.Church;
            newFamousGen.GeneralType = (int)EnumGeneralType.Famous;
            newFamousGen.ProfessionType = famousGeneralItem.ProfessionType;
            newFamousGen.Gender = famousGeneralItem.Gender;
            newFamousGen.Icon = famousGeneralItem.Icon;
            newFamousGen.Describe = famousGeneralItem.Describe;
            GeneralLevelInfo generalLevel = (GeneralLevelInfo)_generalLevelList[famousGeneralItem.Level];
            newFamousGen.Level = famousGeneralItem.Level;
            // Price is the template's own value, not the one in the level table.
            newFamousGen.Price = famousGeneralItem.Price;
            newFamousGen.GenGu = famousGeneralItem.GenGu;
            newFamousGen.InitInterior = famousGeneralItem.InitInterior;
            newFamousGen.InitForce = famousGeneralItem.InitForce;
            newFamousGen.InitBrains = famousGeneralItem.InitBrains;
            newFamousGen.Interior = famousGeneralItem.Interior;
            newFamousGen.Force = famousGeneralItem.Force;
            newFamousGen.Brains = famousGeneralItem.Brains;
            newFamousGen.CurrExp = 0;
            newFamousGen.Strength = famousGeneralItem.Strength;
            newFamousGen.CurrStrength = newFamousGen.Strength;
            newFamousGen.Energy = famousGeneralItem.Energy;
            newFamousGen.CurrEnergy = newFamousGen.Energy;
            newFamousGen.Devotion = 0;
            newFamousGen.Potential = 0;
            newFamousGen.State = EnumGeneralStatus.None;
            newFamousGen.MapPos = new MapPosInfo();
            newFamousGen.UserID = 0;
            newFamousGen.CityID = 0;
            newFamousGen.LeadSoldier = null; //武将-带兵类型，当前没带兵则为null
            newFamousGen.LeadSoldierNum = 0; //武将-带兵数，当前没带兵则为0;
            newFamousGen.AutoSupplySoldier = 0; //武将-自动补兵设置（0-无，1-征兵，2-募兵）;
            // A weapon id above 0 adds one equipped item only when the goods exist, are of class
            // Equip, have Data3 equal to the profession or to 9, and have a Data5 no higher than
            // the general's level; otherwise no weapon is added and no error is raised.
            if (famousGeneralItem.Weapon > 0)
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(famousGeneralItem.Weapon);
                if (goods != null && goods.GoodsClass == EnumGoodsClass.Equip &&
                    (HTBaseFunc.StringToInt32(goods.Data3) == newFamousGen.ProfessionType || HTBaseFunc.StringToInt32(goods.Data3) == 9) &&
                    HTBaseFunc.StringToInt32(goods.Data5) <= newFamousGen.Level)
                {
                    GeneralEquipInfo equip = new GeneralEquipInfo();
                    // The id is the string hash code of the name, goods id and a millisecond
                    // timestamp, so the same name and weapon within one millisecond give the same
                    // id.
                    equip.EquipUniqueID = (newFamousGen.Name + "-" + goods.GoodsID.ToString()
                        + "-" + FengShenNetwork.Instance.GetTime(0).ToString("yyyyMMddHHmmssfff")).GetHashCode();
                    equip.GoodsID = goods.GoodsID;
                    equip.Goods = goods;
                    // Forge level comes from Data6, and both maximum and current endurance come
                    // from Data4, so the weapon starts at full endurance.
                    equip.ForgeLevel = HTBaseFunc.StringToInt32(goods.Data6);
                    equip.CurrMaxEndure = HTBaseFunc.StringToInt32(goods.Data4);
                    equip.Endure = equip.CurrMaxEndure;
                    equip.EquipPos = (int)EnumGeneralEquipPos.Weapon;
                    // EquipList is created here only if it is still null; a general without a
                    // qualifying weapon keeps whatever EquipList GeneralInfo starts with.
                    if (newFamousGen.EquipList == null)
                        newFamousGen.EquipList = new Hashtable();
                    newFamousGen.EquipList.Add(equip.EquipUniqueID, equip);
                }
            }
            return newFamousGen;
        }
        #endregion

        #region 刷新特殊武将
        /// <summary>
        ///BOSS刷新
        /// </summary>
        /// <param name="levelLimit">刷新出来的武将等级限制</param>
        /// <returns></returns>
        public GeneralInfo RefreshSpecialGeneral(int levelLimit)
        {
            if (_specialGeneralItemList.Count > 0)
            {
                // Picks a random starting position for a wrap-around scan over the special
                // templates.
                int rIdx = refreshSpecialGeneralRdm.Next(0, _specialGeneralItemList.Count);
                int idx = 0;
                foreach (DictionaryEntry d in _specialGeneralItemList)
                {
                    // Here idx is raised after the test, so the first pass covers positions rIdx
                    // onward and the second pass covers the positions before it, a plain rotation
                    // that starts one position later than in RefreshFamousGeneral.
                    if (idx >= rIdx)
                    {
                        GeneralInfo newSpecialGen = GenFamousGeneralInfo((FamousGeneralItemInfo)d.Value);
                        // A levelLimit of -1 or 0 accepts the first entry tested, and other limits
                        // need a Level at or below the limit; no CaptiveRate test applies to
                        // special generals.
                        if (levelLimit == -1)
                        {
                            // Each special general returned is marked with LeadSoldierNum -1.
                            newSpecialGen.LeadSoldierNum = -1;
                            return newSpecialGen;
                        }
                        if (newSpecialGen.Level <= levelLimit || levelLimit == 0)
                        {
                            newSpecialGen.LeadSoldierNum = -1;
                            return newSpecialGen;
                        }
                    }
                    ++idx;
                }
                idx = 0;
                foreach (DictionaryEntry d in _specialGeneralItemList)
                {
                    if (idx < rIdx)
                    {
                        GeneralInfo newFamousGen = GenFamousGeneralInfo((FamousGeneralItemInfo)d.Value);
                        if (levelLimit == -1)
                        {
                            newFamousGen.LeadSoldierNum = -1;
                            return newFamousGen;
                        }
                        if (newFamousGen.Level <= levelLimit || levelLimit == 0)
                        {
                            newFamousGen.LeadSoldierNum = -1;
                            return newFamousGen;
                        }
                    }
                    ++idx;
                }
            }
            return null;
        }
                #endregion

        #region 刷新战役武将

        /// <summary>
        /// 检查皇帝是否拥有游历武将
        /// </summary>
        /// <param name="emperor">皇帝信息</param>
        /// <param name="general">游历武将信息</param>
        /// <returns></returns>
        public bool CheckEmperorHoldGeneral(EmperorInfo emperor, GeneralInfo general)
        {
            // Only Famous-type generals are checked; for any other type the method returns false
            // without looking at the cities.
            if (general.GeneralType == (int)EnumGeneralType.Famous)
            {
                if (emperor.CityList != null)
                {
                    GeneralInfo oneGeneralInfo;
                    // Each city's tavern, serving and captive lists are scanned in turn, skipping
                    // any list that is null; the first general with the same ShowName and
                    // GeneralType 1 returns true.
                    foreach (PlayerCityInfo city in emperor.CityList.Values)
                    {
                        if(city.InHotelGeneralList != null)
                        {
                            foreach (object g in city.InHotelGeneralList.Values)
                            {
                                oneGeneralInfo = (GeneralInfo)g;
                                if (oneGeneralInfo.ShowName == general.ShowName && oneGeneralInfo.GeneralType == 1)
                                {
                                    return true;
                                }
                            }
                        }
                        if (city.GeneralList != null)
                        {
                            foreach (object h in city.GeneralList.Values)
                            {
                                oneGeneralInfo = (GeneralInfo)h;
                                if(oneGeneralInfo.ShowName == general.ShowName && oneGeneralInfo.GeneralType == 1)
                                {
                                    return true;
                                }
                            }
                        }
                        if (city.CaptivedGeneralList != null)
                        {
                            foreach (object y in city.CaptivedGeneralList.Values)
                            {
                                oneGeneralInfo = (GeneralInfo)y;
                                if(oneGeneralInfo.ShowName == general.ShowName && oneGeneralInfo.GeneralType == 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Also reached when the emperor has no city list, or when no city holds a match.
            return false;
        }
        /// <summary>
        /// 随机刷新游历武将
        /// </summary>
        /// <returns></returns>
        public GeneralInfo RefreshOnlyGeneral(ElflandFloorInfo elf)
        {
            if (_onlyFamousGeneralItemList.Count > 0)
            {
                // The roll is 0..1000 inclusive, and an entry is eligible only if its Arisen is at
                // least the roll; e.g. Arisen 300 passes on rolls 0 to 300, 301 of 1001 outcomes,
                // while Arisen 0 passes only on a roll of 0.
                int rIdx = FengShenNetwork.Instance._rdm.Next(0, 1000 + 1);
                Hashtable rdmGet = new Hashtable();
                foreach (DictionaryEntry d in _onlyFamousGeneralItemList)
                {
                    OnlyFamousGenaralInfo OnlyGeneral = (OnlyFamousGenaralInfo)d.Value;

                    // One roll is shared by all entries in this call. An entry must also have
                    // IsRefresh 0, locality 1, IsCaptive 0 and a localitylevel no higher than the
                    // floor id.
                    if (OnlyGeneral.Arisen >= rIdx && OnlyGeneral.IsRefresh == 0 && elf.FloorID >= OnlyGeneral.localitylevel && OnlyGeneral.locality ==1)
                    {
                        if (!rdmGet.Contains(OnlyGeneral.FamGeneral.Name) && OnlyGeneral.IsCaptive == 0)
                            rdmGet.Add(OnlyGeneral.FamGeneral.Name, OnlyGeneral);
                    }
                }
                if (rdmGet.Count > 0)
                {
                    // A second draw picks uniformly among the eligible entries, rotating from rIdx
                    // in the same way as RefreshSpecialGeneral.
                    rIdx = refreshSpecialGeneralRdm.Next(0, rdmGet.Count);
                    int idx = 0;
                    foreach (DictionaryEntry g in rdmGet)
                    {
                        if (idx >= rIdx)
                        {
                            OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)g.Value;
                            GeneralInfo newFamousGen = GenFamousGeneralInfo(onlyGetGeneral.FamGeneral);
                            // Setting IsRefresh on the stored entry keeps this general out of
                            // later draws. RemoveGeneral does not release locality-1 entries, so
                            // only SetOnlyGeneralItem clears it again.
                            onlyGetGeneral.IsRefresh = 1;
                            return newFamousGen;
                        }
                        ++idx;
                    }
                    idx = 0;
                    foreach (DictionaryEntry g in rdmGet)
                    {
                        if (idx < rIdx)
                        {
                            OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)g.Value;
                            GeneralInfo newFamousGen = GenFamousGeneralInfo(onlyGetGeneral.FamGeneral);
                            onlyGetGeneral.IsRefresh = 1;
                            return newFamousGen;
                        }
                        ++idx;
                    }
                }
            }
            return null;
        }
        public GeneralInfo RefreshOnlyGeneral(MapFieldInfo field)
        {
            if (_onlyFamousGeneralItemList.Count > 0)
            {
                // Works the same as the floor overload, but entries need locality 0 and a
                // localitylevel no higher than the field level, and both draws use
                // refreshSpecialGeneralRdm.
                int rIdx = refreshSpecialGeneralRdm.Next(0, 1000 + 1);
                Hashtable rdmGet = new Hashtable();
                foreach (DictionaryEntry d in _onlyFamousGeneralItemList)
                {
                    OnlyFamousGenaralInfo OnlyGeneral = (OnlyFamousGenaralInfo)d.Value;

                    if (OnlyGeneral.Arisen >= rIdx && OnlyGeneral.IsRefresh == 0 && field.Level >= OnlyGeneral.localitylevel && OnlyGeneral.locality == 0)
                    {
                        if (!rdmGet.Contains(OnlyGeneral.FamGeneral.Name) && OnlyGeneral.IsCaptive == 0)
                            rdmGet.Add(OnlyGeneral.FamGeneral.Name, OnlyGeneral);
                    }
                }
                if (rdmGet.Count > 0)
                {
                    rIdx = refreshSpecialGeneralRdm.Next(0, rdmGet.Count);
                    int idx = 0;
                    foreach (DictionaryEntry g in rdmGet)
                    {
                        if (idx >= rIdx)
                        {
                            OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)g.Value;
                            GeneralInfo newFamousGen = GenFamousGeneralInfo(onlyGetGeneral.FamGeneral);
                            // RemoveGeneral clears this mark again for non-captive locality-0
                            // entries, and SetOnlyGeneralItem can clear it for any entry.
                            onlyGetGeneral.IsRefresh = 1;
                            return newFamousGen;
                        }
                        ++idx;
                    }
                    idx = 0;
                    foreach (DictionaryEntry g in rdmGet)
                    {
                        if (idx < rIdx)
                        {
                            OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)g.Value;
                            GeneralInfo newFamousGen = GenFamousGeneralInfo(onlyGetGeneral.FamGeneral);
                            onlyGetGeneral.IsRefresh = 1;
                            return newFamousGen;
                        }
                        ++idx;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 获得战役基础信息
        /// </summary>
        /// <param name="name">武将姓名</param>
        /// <returns>战役武将基础信息</returns>
        public OnlyFamousGenaralInfo GetOnlyGeneralItem(String name)
        {
            // A missing name gives null; a null name throws, because Hashtable.Contains rejects
            // null keys.
            if (_onlyFamousGeneralItemList.Contains(name))
            {
                OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)_onlyFamousGeneralItemList[name];
                return onlyGetGeneral;
            }
            return null;
        }

        /// <summary>
        /// 重设战役抽取
        /// </summary>
        /// <param name="info"></param>
        public void SetOnlyGeneralItem(OnlyFamousGenaralInfo info)
        {
            // Matches by FamGeneral.Name and copies only IsRefresh and IsCaptive onto the stored
            // entry; the other fields of info are ignored, and an unknown name changes nothing.
            String name = info.FamGeneral.Name;
            if (_onlyFamousGeneralItemList.Contains(name))
            {
                OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)_onlyFamousGeneralItemList[name];
                onlyGetGeneral.IsRefresh = info.IsRefresh;
                onlyGetGeneral.IsCaptive = info.IsCaptive;
            }
        }

        /// <summary>
        /// 战役武将封储检测
        /// </summary>
        /// <param name="name"></param>
        public int CheckOnlyGeneralInfo(string name)
        {
            // Result codes: 0 when the entry exists with IsCaptive 0, 1 when it exists with any
            // other IsCaptive value, and 2 when no entry has that name.
            if (_onlyFamousGeneralItemList.Contains(name))
            {
                OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)_onlyFamousGeneralItemList[name];
                if (onlyGetGeneral.IsCaptive == 0)
                    return onlyGetGeneral.IsCaptive;
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// 获得第一个战役武将的名字
        /// </summary>
        /// <returns></returns>
        public string NewOnlyGeneralInfo()
        {
            // Returns the name of whichever entry Hashtable enumeration yields first, which is not
            // tied to load order, or null when no campaign entries are loaded.
            foreach (DictionaryEntry d in _onlyFamousGeneralItemList)
            {
                OnlyFamousGenaralInfo onlyGetGeneral = (OnlyFamousGenaralInfo)d.Value;
                return onlyGetGeneral.FamGeneral.Name;
            }
            return null;
        }
        #endregion
    }
}

#endregion
