/*
 * Holds the live state of one player city and derives its economy, limits and timings from that
 * state. Public fields and Hashtables carry the city's buildings, occupied fields, vassal cities,
 * troops, queues and generals. The tables are keyed by building position, map position, city ID,
 * soldier ID, defence ID or general name. Add, Remove and Get helpers guard these tables against
 * duplicate keys, and most of them recreate a table that was set to null. The training and
 * defence-build queue methods remove a finished or cancelled entry, adjust the matching counters,
 * and return the next entry whose timer ID is still -1 so the caller can start it. The computed
 * members combine BaseInfo, configuration, technologies, the city guard general and guild strong
 * points into outputs, storage limits and build durations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 玩家城信息
    /// </summary>
    public class PlayerCityInfo
    {
        // 引用
        /// <summary>
        /// 玩家
        /// </summary>
        public EmperorInfo Emperor = null;
        // 基本资料
        /// <summary>
        /// 城池ID
        /// </summary>
        public int CityID = 0;
        /// <summary>
        /// 城池名称
        /// </summary>
        public string CityName = "";
        /// <summary>
        /// 城位置
        /// </summary>
        public MapPosInfo Position;
        /// <summary>
        /// 城地理环境
        /// </summary>
        public string Geography = "";
        /// <summary>
        /// 类型   0普通城  1主城
        /// </summary>
        public int CityType = 0;
        /// <summary>
        /// 是否主城
        /// </summary>
        public bool IsMainCity = false;
        /// <summary>
        /// 占领时间
        /// </summary>
        public DateTime TakeTime = DateTime.Now;
        /// <summary>
        /// 建造时间
        /// </summary>
        public DateTime BuildTime = DateTime.Now;
        /// <summary>
        /// 上次保存资料更新时间
        /// </summary>
        public DateTime LastUpdateTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 上次保存城防卫将经验时间
        /// </summary>
        public DateTime LastSaveCityGuardExpTime = Convert.ToDateTime("1900-01-01");
        // 状态
        /// <summary>
        /// 城状态   0正常  1保护
        /// </summary>
        public int State = 0;
        /// <summary>
        /// 城状态改变时间
        /// </summary>
        public DateTime StateChangeTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 城状变化定时时间ID
        /// </summary>
        public long StateChangeTimerID = -1;
        /// <summary>
        /// 城状变化预警定时ID
        /// </summary>
        public long StateChangeWarn1TimerID = -1;
        /// <summary>
        /// Second warning timer for the state change. Like the other timer IDs in this class, it
        /// starts at -1, the value the queue methods here treat as "no timer started".
        /// </summary>
        public long StateChangeWarn2TimerID = -1;
        /// <summary>
        /// 士兵损耗定时ID
        /// </summary>
        public long SoldierLossTimerID = -1;
        /// <summary>
        /// 上次士兵损耗时间
        /// </summary>
        public DateTime LastSoldierLossTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 将领损耗定时ID
        /// </summary>
        public long GeneralLossTimerID = -1;
        /// <summary>
        /// 上次将领损耗时间
        /// </summary>
        public DateTime LastGeneralLossTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 城墙耐久度下降定时ID
        /// </summary>
        public long RampartEnduranceDownTimerID = -1;
        /// <summary>
        /// 城墙耐久改变时间
        /// </summary>
        public DateTime EnduranceChangeTime = Convert.ToDateTime("1900-01-01");
        // 统治
        /// <summary>
        /// SLG统治者用户ID  小于1为无统治者
        /// </summary>
        public int LairdUserID = 0;
        /// <summary>
        /// SLG统治者用户名称
        /// </summary>
        public string LairdEmperorName = "";
        /// <summary>
        /// SLG统治者统治城池ID
        /// </summary>
        public int LairdCityID = 0;
        /// <summary>
        /// SLG统治者统治城池坐标
        /// </summary>
        public MapPosInfo LairdCityPos;
        // 封地
        /// <summary>
        /// 封地名称
        /// </summary>
        public string FeudName = "";
        /// <summary>
        /// 统治开始时间
        /// </summary>
        public DateTime EnslaveTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 统治自由方式   0拥有者   1铁令   
        /// </summary>
        public int EnslaveFreeType = 0;
        /// <summary>
        /// 统治自由时间
        /// </summary>
        public DateTime EnslaveFreeTime = Convert.ToDateTime("1900-01-01");
        // 缓存
        /// <summary>
        /// 当前研究项目数
        /// </summary>
        public int CurrTechnologyResearchNum = 0;
        /// <summary>
        /// 当前征召人数
        /// </summary>
        public Hashtable CurrRecruitNumList = new Hashtable();      // Key=兵营位置   Value=当前征召人数
        /// <summary>
        /// 当前待征召人数
        /// </summary>
        public Hashtable CurrRecruitWaitNumList = new Hashtable();  // Key=兵营位置   Value=当前任召人数
        /// <summary>
        /// 当前防守物建造数
        /// </summary>
        public int CurrDefenceBuildNum = 0;
        /// <summary>
        /// 当前待建防守物数
        /// </summary>
        public int CurrDefenceBuildWaitNum = 0;
        /// <summary>
        /// 当前升级数
        /// </summary>
		public int CurrBuildUpgradeNum = 0;
        /// <summary>
        /// 基础信息
        /// </summary>
        public CityBaseInfo BaseInfo = null;
        // 建筑
        /// <summary>
        /// 资源建筑列表
        /// </summary>
        public Hashtable ResourceBuildList = new Hashtable();       // Key=建筑位置   Value=资源建筑信息
        /// <summary>
        /// 管理建筑列表
        /// </summary>
        public Hashtable ManageBuildList = new Hashtable();         // Key=建筑位置   Value=管理建筑信息
        /// <summary>
        /// 城独占地列表
        /// </summary>
        public Hashtable FieldList = new Hashtable();               // Key=地块位置   Value=城独占地信息
        // 臣属
        /// <summary>
        /// 被统治城列表
        /// </summary>
        public Hashtable EnslaveCityList = new Hashtable();         // Key=城池ID   Value=被统治城市各自朝代中的信息
        // 仓储
        /// <summary>
        /// 库藏量列表
        /// </summary>
        public Hashtable DepotSaveRateList = new Hashtable();       // Key=资源命名ID   Value=仓储保留比
        // 部队
        /// <summary>
        /// 持有士兵列表
        /// </summary>
        public Hashtable HoldedSoldierList = new Hashtable();       // Key=士兵ID   Value=持有士兵信息
        /// <summary>
        /// 士兵训练列表
        /// </summary>
        public Hashtable SoldierTrainingList = new Hashtable();     // Key=兵营位置   Value=ArrayList:兵营士兵训练信息
        // 城防
        /// <summary>
        /// 持有城防物列表
        /// </summary>
        public Hashtable HoldedDefenceList = new Hashtable();       // Key=城防ID   Value=持有城防物信息
        /// <summary>
        /// 城防物建造列表
        /// </summary>
        public ArrayList DefenceBuildingList = new ArrayList();     // ArrayList:城防物建造列表
        // 将领
        /// <summary>
        /// 将领列表
        /// </summary>
        public Hashtable GeneralList = new Hashtable();             // Key=将领名称   Value=将领信息
        /// <summary>
        /// 酒店将领列表
        /// </summary>
        public Hashtable InHotelGeneralList = new Hashtable();      // Key=将领名称   Value=将领信息
        /// <summary>
        /// 上次刷新酒店将领时间
        /// </summary>
        public DateTime LastTimeToRefreshGeneralsInHotel = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 被俘将领列表
        /// </summary>
        public Hashtable CaptivedGeneralList = new Hashtable();     // Key=将领名称   Value=将领信息
        /// <summary>
        /// 著名将领列表
        /// </summary>
        public Hashtable FamousCityGeneralList = new Hashtable();   // Key=著名将领名称   Value=著名将领信息
        // 内政
        /// <summary>
        /// 防御战术列表
        /// </summary>
        public Hashtable DefenceTacticsList = new Hashtable();      // Key=防御兵种   Value=防御战术信息
        // 其他
        /// <summary>
        /// 上次被抢掠时间
        /// </summary>
        public DateTime LastRobbedTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 城24小时内受侵次数
        /// </summary>
        public int RobbedCountToday = 0;
        /// <summary>
        /// 城墙耐久度
        /// </summary>
        public int Endurance = 0;
        /// <summary>
        /// 被抢掠列表  Key=UserID Value={上次被抢掠时间,被抢掠次数}
        /// </summary>
        private Hashtable _robbedList = new Hashtable();
        /// <summary>
        /// 上次刷新马厩时间
        /// </summary>
        public DateTime LastReflashHorseStable = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 马厩马的ID
        /// </summary>
        public ArrayList HorseInStableList = new ArrayList();

        /// <summary>
        /// 统治奖励金币
        /// </summary>
        private int iSlaveGold = 0;

        /// <summary>
        /// 改变城池所属玩家名称
        /// </summary>
        /// <param name="newName">新名称</param>
        public void ChangeEmperorName(string newName)
        {
            // Writes the new owner name to the map tile under the city, to every occupied field
            // tile, and to the vassal records on both sides of an overlord link. No field of this
            // object stores the owner name, so nothing on the city itself changes. GetField's
            // result is used without a check, so Position must resolve to an existing tile.
            MapFieldInfo mapField = MapManager.Instance.GetField(Position);
            mapField.EmperorName = newName;
            // 修改已侵地名称
            if (FieldList != null)
            {
                // Each CityFieldInfo reaches its map tile through MapField, so this loop updates
                // the owner name that each occupied tile carries.
                foreach (CityFieldInfo cityField in FieldList.Values)
                {
                    cityField.MapField.EmperorName = newName;
                }
            }

            // A LairdUserID above 0 marks this city as ruled by another player. The overlord's
            // city is found by LairdCityID on that emperor. If either lookup returns null, the
            // overlord side is skipped without error.
            if (LairdUserID > 0)
            {
                EmperorInfo lairdEmperor = EmperorManager.Instance.GetEmperor(LairdUserID);
                if (lairdEmperor != null)
                {
                    PlayerCityInfo lairdCity = lairdEmperor.GetCity(LairdCityID);
                    if (lairdCity != null)
                    {
                        // 改变本城在統治者那裡的玩家名
                        if (lairdCity.EnslaveCityList != null)
                        {
                            // The match is on UserID only, not CityID. Every entry in the
                            // overlord's list that belongs to this player gets the new name,
                            // whichever of the player's cities it describes.
                            foreach (object enslaveCityObj in lairdCity.EnslaveCityList.Values)
                            {
                                CityEnslaveInfo enslaveCity = (CityEnslaveInfo)enslaveCityObj;
                                // Emperor is dereferenced here, so a city with an overlord must
                                // have its Emperor set.
                                if (enslaveCity.UserID == this.Emperor.UserID)
                                {
                                    enslaveCity.EmperorName = newName;
                                }
                            }
                        }
                    }
                }
            }

            // 改变被统治城在本城的玩家名
            if (this.EnslaveCityList != null)
            {
                // The reverse direction. For each city this one rules, the vassal's live
                // PlayerCityInfo is looked up and its LairdEmperorName is updated. Vassals whose
                // emperor or city can no longer be found keep the old name.
                foreach (object enslaveCityObj in EnslaveCityList.Values)
                {
                    CityEnslaveInfo enslaveCity = (CityEnslaveInfo)enslaveCityObj;
                    EmperorInfo enslaveEmperor = EmperorManager.Instance.GetEmperor(enslaveCity.UserID);
                    if (enslaveEmperor != null)
                    {
                        PlayerCityInfo enslaveCityInfo = enslaveEmperor.GetCity(enslaveCity.CityID);
                        if (enslaveCityInfo != null)
                        {
                            enslaveCityInfo.LairdEmperorName = newName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 改变城池名称
        /// </summary>
        /// <param name="newName">新名称</param>
        public void ChangeCityName(string newName) 
        {
            // Sets the name on this object first. It then copies the name to the city's map tile,
            // to each occupied field tile, and to this city's entry in its overlord's vassal list.
            // Cities ruled by this one are not touched by this method.
            this.CityName = newName;
            // The result of GetField is dereferenced directly, so Position must point at an
            // existing map tile.
            MapFieldInfo mapField = MapManager.Instance.GetField(Position);
            mapField.CityName = newName;
            // 修改已侵地名称
            if (this.FieldList != null)
            {
                foreach (CityFieldInfo cityField in this.FieldList.Values)
                {
                    cityField.MapField.CityName = newName;
                }
            }

            // 改变被统治在县城里的城名
            if (this.LairdUserID > 0)
            {
                EmperorInfo lairdEmperor = EmperorManager.Instance.GetEmperor(LairdUserID);
                if (lairdEmperor != null)
                {
                    PlayerCityInfo lairdCity = lairdEmperor.GetCity(LairdCityID);
                    if (lairdCity != null)
                    {
                        // 改变本城在統治者那裡的城池名
                        if (lairdCity.EnslaveCityList != null)
                        {
                            // Here both UserID and CityID must match. Only this city's entry is
                            // renamed, even when the overlord rules several cities of the same
                            // player.
                            foreach (CityEnslaveInfo enslaveCity in lairdCity.EnslaveCityList.Values)
                            {
                                if (enslaveCity.UserID == this.Emperor.UserID && enslaveCity.CityID == this.CityID)
                                {
                                    enslaveCity.CityName = newName;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 改变城池坐标
        /// </summary>
        /// <param name="newPos">新坐标</param>
        public void ChangeCityPos(MapPosInfo newPos) 
        {
            // Only Position and the overlord's vassal record change. The map tiles and the
            // occupied fields are not moved or rewritten here.
            this.Position = newPos;
            
            // 原被統治城改變坐標
            if (this.LairdUserID > 0)
            {
                EmperorInfo lairdEmperor = EmperorManager.Instance.GetEmperor(LairdUserID);
                if (lairdEmperor != null)
                {
                    PlayerCityInfo lairdCity = lairdEmperor.GetCity(LairdCityID);
                    if (lairdCity != null)
                    {
                        // 改變本城在統治者那裡的城座標
                        if (lairdCity.EnslaveCityList != null)
                        {
                            foreach (CityEnslaveInfo enslaveCity in lairdCity.EnslaveCityList.Values)
                            {
                                // The same double match as in ChangeCityName, so only the record
                                // for this exact city gets the new coordinates.
                                if (enslaveCity.UserID == this.Emperor.UserID && enslaveCity.CityID == this.CityID)
                                {
                                    enslaveCity.Position = newPos;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 改变属国所封地名
        /// </summary>
        /// <param name="cityID">属国城ID</param>
        /// <param name="newName">封地名</param>
        public void ChangeCityFeudName(int cityID,string newName)
        {
            // Scans the vassal records for the given city ID. The new name is written on the
            // record held here and, if the vassal's emperor and city are still found, on that
            // city's own FeudName as well. An unknown cityID changes nothing.
            if (this.EnslaveCityList != null)
            {
                foreach (CityEnslaveInfo enslaveCity in EnslaveCityList.Values)
                {
                    if (enslaveCity.CityID == cityID)
                    {
                        enslaveCity.FeudName = newName;
                        EmperorInfo enslaveEmperor = EmperorManager.Instance.GetEmperor(enslaveCity.UserID);
                        if (enslaveEmperor != null)
                        {
                            PlayerCityInfo enslaveCityInfo = enslaveEmperor.GetCity(enslaveCity.CityID);
                            if (enslaveCityInfo != null)
                            {
                                enslaveCityInfo.FeudName = newName;
                            }
                        }
                        // EnslaveCityList is keyed by CityID, so at most one entry can match and
                        // the scan can stop at the first hit.
                        break;
                    }
                }
            }
        }


        #region 资源建筑信息
        /// <summary>
        /// 资源建筑       正常返回true。
        /// 建造位置重复   返回false
        /// </summary>
        public bool AddResourceBuild(CityResourceBuildInfo build)
        {
            // A null build returns false, the same as a duplicate position, so the result alone
            // cannot tell the two cases apart. The table is recreated if it had been set to null,
            // so later lookups keep working.
            if (build != null)
            {
                if (this.ResourceBuildList == null) this.ResourceBuildList = new Hashtable();
                // Keyed by build.Position, the building slot. An occupied slot is refused rather
                // than overwritten, because Hashtable.Add would throw on a duplicate key.
                if (this.ResourceBuildList.Contains(build.Position))
                {
                    return false;
                }
                else
                {
                    this.ResourceBuildList.Add(build.Position, build);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 资源建筑       正常返回true。
        /// 建造位置不存在 返回false。
        /// </summary>
        public bool RemoveResourceBuild(int pos)
        {
            // Returns false both when the table is null and when no building sits at pos. The
            // Contains check is only needed for the return value, since Hashtable.Remove ignores a
            // missing key.
            if (this.ResourceBuildList == null)
            {
                return false;
            }
            else
            {
                if (this.ResourceBuildList.Contains(pos))
                {
                    this.ResourceBuildList.Remove(pos);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 资源建筑
        /// 获取
        /// </summary>
        public CityResourceBuildInfo GetResourceBuild(int pos,EnumNamed eNamedID)
        {
            // The Hashtable indexer returns null for a missing key, so a missing slot, an unopened
            // slot and a wrong type all give null. A slot counts as opened when Level > 0 or its
            // BuildStatus is anything but Normal. For example, level 0 with status Normal is
            // hidden, while level 0 during construction is returned.
            if (this.ResourceBuildList != null)
            {
                CityResourceBuildInfo build = (CityResourceBuildInfo)this.ResourceBuildList[pos];
                // 建筑级别小于1且未在建造状态的为未开启状态
                if (build != null 
                    && (build.Level > 0 || build.BuildStatus != EnumBuildStatus.Normal))
                {
                    // EnumNamed.None works as a wildcard that accepts any building type. Otherwise
                    // the building's NamedID must equal eNamedID.
                    if (build.BuildItem.NamedID == eNamedID || eNamedID == EnumNamed.None)
                    { 
                        return build;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        public CityResourceBuildInfo GetResourceBuild(int pos)
        {
            // Passes EnumNamed.None, so any opened building at pos is returned whatever its type.
            return this.GetResourceBuild(pos, EnumNamed.None);
        }

        /// <summary>
        /// 资源建筑获取数目
        /// </summary>
        /// <param name="eNamedID">建筑类型</param>
        public int GetResourceBuildNum(EnumNamed eNamedID)
        {
            // Counts opened buildings of one type using the same rule as GetResourceBuild, so a
            // level-0 building under construction is counted. For buildings at {level 0 building,
            // level 2, level 0 Normal}, this returns 2, while GetResourceBuildAvailableNum returns
            // 1.
            if (this.ResourceBuildList != null)
            {
                int num = 0;
                foreach (CityResourceBuildInfo build in this.ResourceBuildList.Values)
                {
                    // 建筑级别小于1且未在建造状态的为未开启状态
                    if (build.BuildItem.NamedID == eNamedID
                        && (build.Level > 0 || build.BuildStatus != EnumBuildStatus.Normal))
                    {
                        num++;
                    }
                }
                return num;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 资源建筑获取可用的数目（已经建成1级以上的）
        /// </summary>
        /// <param name="eNamedID">建筑类型</param>
        public int GetResourceBuildAvailableNum(EnumNamed eNamedID)
        {
            // Only finished levels count here. A building still at level 0 is left out even while
            // it is being built.
            if (this.ResourceBuildList != null)
            {
                int num = 0;
                foreach (CityResourceBuildInfo build in this.ResourceBuildList.Values)
                {
                    if (build.BuildItem.NamedID == eNamedID
                        && build.Level > 0)
                    {
                        num++;
                    }
                }
                return num;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 资源建筑获取最大级别
        /// </summary>
        /// <param name="eNamedID">建筑类型</param>
        public int GetResourceBuildMaxLevel(EnumNamed eNamedID)
        {
            // Starts at 0, so a city with no building of this type, or only level-0 ones, reports
            // 0. Build status is ignored.
            if (this.ResourceBuildList != null)
            {
                int maxLevel = 0;
                foreach (CityResourceBuildInfo build in this.ResourceBuildList.Values)
                {
                    if (build.BuildItem.NamedID == eNamedID
                        && build.Level > maxLevel)
                    {
                        maxLevel = build.Level;
                    }
                }
                return maxLevel;
            }
            else
            {
                return 0;
            }
        }
        #endregion


        #region 管理建筑信息
        /// <summary>
        /// 管理建筑       正常返回true。
        /// 建造位置重复   返回false
        /// </summary>
        public bool AddManageBuild(CityManageBuildInfo build)
        {
            // Same rules as AddResourceBuild, applied to ManageBuildList. Null input and an
            // occupied position both return false, and a null table is recreated first.
            if (build != null)
            {
                if (this.ManageBuildList == null) this.ManageBuildList = new Hashtable();
                if (this.ManageBuildList.Contains(build.Position))
                {
                    return false;
                }
                else
                {
                    this.ManageBuildList.Add(build.Position, build);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 移除管理建筑       正常返回true。
        /// 建造位置不存在 返回false。
        /// </summary>
        public bool RemoveManageBuild(int pos)
        {
            // Returns false for a null table and for an empty position alike.
            if (this.ManageBuildList == null)
            {
                return false;
            }
            else
            {
                if (this.ManageBuildList.Contains(pos))
                {
                    this.ManageBuildList.Remove(pos);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// 管理建筑
        /// 获取
        /// </summary>
        public CityManageBuildInfo GetManageBuild(int pos,EnumNamed eNamedID)
        {
            // Same opened-slot rule as GetResourceBuild: level above 0, or any BuildStatus other
            // than Normal. A type mismatch returns null unless eNamedID is None.
            if (this.ManageBuildList != null)
            {
                CityManageBuildInfo build = (CityManageBuildInfo)this.ManageBuildList[pos];
                // 建筑级别小于1且未在建造状态的为未开启状态
                if (build != null 
                    && (build.Level > 0 || build.BuildStatus != EnumBuildStatus.Normal))
                {
                    if (build.BuildItem.NamedID == eNamedID || eNamedID == EnumNamed.None)
                    { 
                        return build;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        public CityManageBuildInfo GetManageBuild(int pos)
        {
            // Type-agnostic form: any opened management building at pos is returned.
            return this.GetManageBuild(pos, EnumNamed.None);
        }


        /// <summary>
        /// 管理建筑
        /// 获取（指定类型，只要其中1个建筑即可）
        /// </summary>
        public CityManageBuildInfo GetManageBuild(EnumNamed eNamedID)
        {
            // Returns the first opened building of the type in Hashtable enumeration order. That
            // order is not defined, so when several such buildings exist, any one of them may come
            // back.
            if (this.ManageBuildList != null)
            {
                foreach (CityManageBuildInfo build in this.ManageBuildList.Values)
                {
                    // 建筑级别小于1且未在建造状态的为未开启状态
                    if (build != null && build.BuildItem.NamedID == eNamedID
                        && (build.Level > 0 || build.BuildStatus != EnumBuildStatus.Normal))
                    { 
                        return build;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 管理建筑获取数目
        /// </summary>
        /// <param name="eNamedID">建筑类型</param>
        public int GetManageBuildNum(EnumNamed eNamedID)
        {
            // Counts buildings under construction at level 0 as well as built ones. The Available
            // variant below counts only levels above 0.
            if (this.ManageBuildList != null)
            {
                int num = 0;
                foreach (CityManageBuildInfo build in this.ManageBuildList.Values)
                {
                    // 建筑级别小于1且未在建造状态的为未开启状态
                    if (build.BuildItem.NamedID == eNamedID
                        && (build.Level > 0 || build.BuildStatus != EnumBuildStatus.Normal))
                    {
                        num++;
                    }
                }
                return num;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 管理建筑获取可用的数目（已经建成1级以上的）
        /// </summary>
        /// <param name="eNamedID">建筑类型</param>
        public int GetManageBuildAvailableNum(EnumNamed eNamedID)
        {
            // Counts only buildings that have reached at least level 1, whatever their build
            // status.
            if (this.ManageBuildList != null)
            {
                int num = 0;
                foreach (CityManageBuildInfo build in this.ManageBuildList.Values)
                {
                    if (build.BuildItem.NamedID == eNamedID
                        && build.Level > 0)
                    {
                        num++;
                    }
                }
                return num;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 管理建筑获取最大级别
        /// </summary>
        /// <param name="eNamedID">建筑类型</param>
        public int GetManageBuildMaxLevel(EnumNamed eNamedID)
        {
            // Returns 0 for a missing type or a null table. Build status plays no part.
            if (this.ManageBuildList != null)
            {
                int maxLevel = 0;
                foreach (CityManageBuildInfo build in this.ManageBuildList.Values)
                {
                    if (build.BuildItem.NamedID == eNamedID
                        && build.Level > maxLevel)
                    {
                        maxLevel = build.Level;
                    }
                }
                return maxLevel;
            }
            else
            {
                return 0;
            }
        }
        #endregion


        #region 城独占地信息
        /// <summary>
        /// 城独占地       正常返回true。
        /// 占领位置重复   返回false
        /// </summary>
        public bool AddField(CityFieldInfo field)
        {
            // Fields are keyed by their map tile's MapPos, so RemoveField and GetField must be
            // given a MapPosInfo that compares equal and hashes the same. A duplicate tile is
            // refused.
            if (field != null)
            {
                if (this.FieldList == null) this.FieldList = new Hashtable();
                if (this.FieldList.Contains(field.MapField.MapPos))
                {
                    return false;
                }
                else
                {
                    this.FieldList.Add(field.MapField.MapPos, field);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 城独占地       正常返回true。
        /// 占领位置不存在 返回false。
        /// </summary>
        public bool RemoveField(MapPosInfo pos)
        {
            // Returns false when the table is null or the tile is not occupied by this city.
            if (this.FieldList == null)
            {
                return false;
            }
            else
            {
                if (this.FieldList.Contains(pos))
                {
                    this.FieldList.Remove(pos);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 城独占地       全部移除
        /// </summary>
        public void RemoveFieldAll()
        {
            // Replaces the table with a new, empty one instead of clearing it, so any other holder
            // of the old Hashtable still sees the old entries. A null table stays null.
            if (this.FieldList != null) this.FieldList = new Hashtable();
        }


        /// <summary>
        /// 城独占地       获取
        /// </summary>
        public CityFieldInfo GetField(MapPosInfo pos)
        {
            // There is no null check on FieldList here. A missing key gives null through the
            // Hashtable indexer.
            return (CityFieldInfo)this.FieldList[pos];
        }
        #endregion


        #region 被统治城信息
        /// <summary>
        /// 被统治城         正常返回true。
        /// 被统治城ID重复   返回false
        /// </summary>
        public bool AddEnslaveCity(CityEnslaveInfo enslaveCity)
        {
            // Keyed by the vassal city's CityID. A second record with the same CityID is refused,
            // whatever its UserID.
            if (enslaveCity != null)
            {
                if (EnslaveCityList == null) EnslaveCityList = new Hashtable();
                if (EnslaveCityList.Contains(enslaveCity.CityID))
                {
                    return false;
                }
                else
                {
                    EnslaveCityList.Add(enslaveCity.CityID, enslaveCity);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 被统治城     正常返回true。
        /// 被统治城ID不存在 返回false。
        /// </summary>
        public bool RemoveEnslaveCity(int enslaveCityID)
        {
            // Removing an absent vassal returns false and leaves the table untouched.
            if (EnslaveCityList == null)
            {
                return false;
            }
            else
            {
                if (EnslaveCityList.Contains(enslaveCityID))
                {
                    EnslaveCityList.Remove(enslaveCityID);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 城被统治信息       全部移除
        /// </summary>
        public void RemoveEnslaveCityAll()
        {
            // Same replacement approach as RemoveFieldAll: a new table is assigned, and a null
            // table is left null.
            if (EnslaveCityList != null) EnslaveCityList = new Hashtable();
        }

        /// <summary>
        /// 被统治城
        /// 获取
        /// </summary>
        public CityEnslaveInfo GetEnslaveCity(int enslaveCityID)
        {
            // Returns null both for a null table and for a city that is not a vassal of this one.
            if (this.EnslaveCityList != null)
            {
                if (this.EnslaveCityList.Contains(enslaveCityID))
                {
                    return (CityEnslaveInfo)this.EnslaveCityList[enslaveCityID];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion


        #region 持有士兵信息
        /// <summary>
        /// 持有士兵              正常返回true。
        /// 持有士兵ID持有士兵重复 返回false
        /// </summary>
        public bool AddHoldedSoldier(CitySoldierInfo soldier)
        {
            // Keyed by SoldierItem.SoldierID, so there is one holder per soldier type.
            // CompleteSoldierTrain adds new soldiers to that holder's Num instead of adding
            // another entry.
            if (soldier != null)
            {
                if (HoldedSoldierList == null) HoldedSoldierList = new Hashtable();
                if (HoldedSoldierList.Contains(soldier.SoldierItem.SoldierID))
                {
                    return false;
                }
                else
                {
                    HoldedSoldierList.Add(soldier.SoldierItem.SoldierID, soldier);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 兵营兵种持有士兵       正常返回true。
        /// 兵营兵种持有士兵不存在 返回false。
        /// </summary>
        public bool RemoveHoldedSoldier(int soldierID)
        {
            // Drops the whole holder for the soldier type, regardless of its Num.
            if (HoldedSoldierList == null)
            {
                return false;
            }
            else
            {
                if (HoldedSoldierList.Contains(soldierID))
                {
                    HoldedSoldierList.Remove(soldierID);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 持有士兵
        /// 获取
        /// </summary>
        public CitySoldierInfo GetHoldedSoldier(int soldierID)
        {
            // Returns null when the city holds no soldiers of this type.
            if (HoldedSoldierList != null)
            {
                if (HoldedSoldierList.Contains(soldierID))
                {
                    return (CitySoldierInfo)HoldedSoldierList[soldierID];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion


        #region 士兵训练信息
        /// <summary>
        /// 士兵训练              正常返回true。
        /// 兵营兵种征召ID士兵重复 返回false
        /// </summary>
        public bool AddSoldierTrain(CitySoldierTrainInfo soldierTrain)
        {
            // Each barracks position maps to an ArrayList queue, created on the first entry for
            // that barracks. Entries keep insertion order. The complete and cancel methods rely on
            // this order when they pick the next entry whose TrainTimerID is -1.
            if (soldierTrain != null)
            {
                if (this.SoldierTrainingList == null) this.SoldierTrainingList = new Hashtable();
                ArrayList list = (ArrayList)this.SoldierTrainingList[soldierTrain.Barracks.Position];
                if (list == null)
                {
                    list = new ArrayList();
                    this.SoldierTrainingList.Add(soldierTrain.Barracks.Position, list);
                }

                // A RecruitID already in this barracks queue is refused. Queues of other barracks
                // are not checked.
                for (int i = 0; i < list.Count; i++)
                {
                    CitySoldierTrainInfo train = (CitySoldierTrainInfo)list[i];
                    if (soldierTrain.RecruitID == train.RecruitID)
                    {
                        return false;
                    }
                }
                list.Add(soldierTrain);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 兵营兵种征召士兵       正常返回true。  为空这返回false
        /// 兵营兵种征召士兵不存在 返回false。 
        /// </summary>
        public bool RemoveSoldierTrain(CityManageBuildInfo barracks, string recruitID)
        {
            // Returns true whenever the barracks queue exists, even if no entry had the given
            // recruitID. A queue emptied by the removal is dropped from the table. The CurrRecruit
            // counters are not adjusted here, unlike in CancelSoldierTrain. barracks must not be
            // null.
            if (this.SoldierTrainingList == null)
            {
                return false;
            }
            else if (this.SoldierTrainingList.Contains(barracks.Position))
            {
                ArrayList list = (ArrayList)this.SoldierTrainingList[barracks.Position];
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        CitySoldierTrainInfo train = (CitySoldierTrainInfo)list[i];
                        if (train.RecruitID == recruitID)
                        {

                            list.RemoveAt(i);
                            break;
                        }
                    }
                    if (list.Count <= 0) this.SoldierTrainingList.Remove(barracks.Position);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else 
            {
                return false;
            }
        }

        /// <summary>
        /// 校场兵种征召士兵
        /// 获取
        /// </summary>

        public CitySoldierTrainInfo GetSoldierTrain(CityManageBuildInfo barracks, string recruitID)
        {
            // Looks only inside the queue of the given barracks. A recruitID from another barracks
            // is not found.
            if (SoldierTrainingList != null)
            {
                if (SoldierTrainingList.Contains(barracks.Position))
                {
                    ArrayList list = (ArrayList)SoldierTrainingList[barracks.Position];
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            CitySoldierTrainInfo train = (CitySoldierTrainInfo)list[i];
                            if (train.RecruitID == recruitID)
                            {
                                return train;
                            }
                        }
                        return null;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 是否存在正在训练的士兵
        /// </summary>
        /// <returns></returns>
        public bool ExistTrainingSoldier(int barrackPos)
        {
            // The nested ifs act as a short-circuit AND. A position with no queue returns false,
            // and so does a queue that exists but is empty.
            if (SoldierTrainingList != null)
                if (SoldierTrainingList.Contains(barrackPos))
                    if (((ArrayList)SoldierTrainingList[barrackPos]).Count > 0)
                        return true;
            return false;
        }

        /// <summary>
        /// 完成兵种征召士兵
        /// </summary>
        /// <returns>正常返回true.轮询下一个排队不正常时返回false.主要用于轮询下一个排队时,是否是正常流程</returns>

        public bool CompleteSoldierTrain(CityManageBuildInfo barracks, string recruitID, out CitySoldierTrainInfo nextSoldierTrain)
        {
            // Moves a finished entry's soldiers into HoldedSoldierList and reports the next
            // waiting entry through nextSoldierTrain. The out value is null when the queue became
            // empty, when no remaining entry has TrainTimerID -1, and on every false return. An
            // unknown recruitID still returns true, and the remaining queue is scanned.
            nextSoldierTrain = null;
            if (SoldierTrainingList == null)
            {
                return false;
            }
            else if (SoldierTrainingList.Contains(barracks.Position))
            {
                ArrayList list = (ArrayList)SoldierTrainingList[barracks.Position];
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        CitySoldierTrainInfo train = (CitySoldierTrainInfo)list[i];
                        if (train.RecruitID == recruitID)
                        {
                            //列表未生成则提示排队未准备好
                            if (train.TrainTimerID == -1 && train.TrainStartTime <= Convert.ToDateTime("1900-01-01")) return false;

                            // The guard just above blocks an entry that has no timer and no start
                            // time after 1900-01-01. Such an entry stays queued and the call
                            // returns false. Any other match is removed here before its soldiers
                            // are credited.
                            list.RemoveAt(i);
                            // If the city holds no soldiers of this type yet, a holder with Num 0
                            // is created and registered first, so the increment below lands on the
                            // stored entry. With no holder and RecruitNum 50, Num becomes 50. An
                            // existing Num of 120 becomes 170.
                            CitySoldierInfo holded = GetHoldedSoldier(train.SoldierItem.SoldierID);
                            if (holded == null)
                            {
                                holded = new CitySoldierInfo();
                                holded.City = train.City;
                                holded.SoldierItem = train.SoldierItem;
                                holded.Num = 0;
                                AddHoldedSoldier(holded);
                            }
                            holded.Num += train.RecruitNum;
                            // Decrements the running-recruit count for the barracks;
                            // CurrRecruitNumDel keeps it from going below 0. The waiting count is
                            // left unchanged.
                            CurrRecruitNumDel(train.Barracks.Position);
                            break;
                        }
                    }
                    // An emptied queue is removed from the table, and true is returned with no
                    // next entry.
                    if (list.Count <= 0)
                    {
                        SoldierTrainingList.Remove(barracks.Position);
                        return true;
                    }
                    else
                    {
                        // Picks the first remaining entry, in queue order, whose TrainTimerID is
                        // still -1. Entries that already hold a timer are skipped.
                        for (int i = 0; i < list.Count; i++)
                        {
                            CitySoldierTrainInfo train = (CitySoldierTrainInfo)list[i];
                            if (train.TrainTimerID == -1)
                            {
                                nextSoldierTrain = train;
                                break;
                            }
                        }
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 兵种征召士兵取消
        /// </summary>
        public bool CancelSoldierTrain(CityManageBuildInfo barracks, string recruitID, out CitySoldierTrainInfo nextSoldierTrain)
        {
            // Removes the entry and decrements one of two counters for its barracks: the waiting
            // counter if its timer was never set (-1), otherwise the running counter. A next entry
            // is searched for only when the cancelled entry had a timer. Cancelling a waiting
            // entry leaves nextSoldierTrain null.
            nextSoldierTrain = null;
            if (SoldierTrainingList == null)
            {
                return false;
            }
            else if (SoldierTrainingList.Contains(barracks.Position))
            {
                ArrayList list = (ArrayList)SoldierTrainingList[barracks.Position];
                if (list != null)
                {
                    // train is declared outside the loop. After a search with no match it holds
                    // the last entry examined rather than null, and the timer check below then
                    // reads that entry.
                    CitySoldierTrainInfo train = null;
                    for (int i = 0; i < list.Count; i++)
                    {
                        train = (CitySoldierTrainInfo)list[i];
                        if (train.RecruitID == recruitID)
                        {
                            list.RemoveAt(i);
                            // The timer state at the moment of cancelling decides which counter
                            // drops. For example, cancelling the second of two entries while only
                            // the first is running lowers CurrRecruitWaitNum.
                            if (train.TrainTimerID == -1) CurrRecruitWaitNumDel(train.Barracks.Position);
                            else CurrRecruitNumDel(train.Barracks.Position);
                            break;
                        }
                    }
                    if (list.Count <= 0)
                    {
                        SoldierTrainingList.Remove(barracks.Position);
                        return true;
                    }
                    else if (train != null && train.TrainTimerID != -1)
                    {
                        // Reached when the examined entry had a running timer. The first remaining
                        // entry still at -1 is offered as the one to start next.
                        for (int i = 0; i < list.Count; i++)
                        {
                            train = (CitySoldierTrainInfo)list[i];
                            if (train.TrainTimerID == -1)
                            {
                                nextSoldierTrain = train;
                                break;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        // The remaining queue is left as is and no successor is named.
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 生成士兵征召ID
        /// </summary>
        public string GenSoldierRecruitID(int barrackPos)
        {
            // Builds UserID_CityID_barrackPos_ followed by the server time in yyyyMMddHHmmssfff
            // form. For user 7, city 3 and barracks 12, this is 7_3_12_ plus the 17-digit time.
            // Two calls in the same millisecond for the same barracks produce the same ID, and
            // AddSoldierTrain refuses the second.
            return Emperor.UserID.ToString() + "_" + CityID.ToString() + "_" + barrackPos.ToString() + "_" + FengShenNetwork.Instance.GetTime().ToString("yyyyMMddHHmmssfff");
        }
        #endregion


        #region 持有城防信息
        /// <summary>
        /// 持有城防              正常返回true。
        /// 持有城防ID持有城防重复 返回false
        /// </summary>
        public bool AddHoldedDefence(CityDefenceInfo defence)
        {
            // Keyed by DefenceItem.DefenceID, one holder per defence type. CompleteDefenceBuild
            // adds to that holder's Num.
            if (defence != null)
            {
                if (this.HoldedDefenceList == null) this.HoldedDefenceList = new Hashtable();
                if (this.HoldedDefenceList.Contains(defence.DefenceItem.DefenceID))
                {
                    return false;
                }
                else
                {
                    this.HoldedDefenceList.Add(defence.DefenceItem.DefenceID, defence);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 持有城防       正常返回true。
        /// 持有城防不存在 返回false。
        /// </summary>
        public bool RemoveHoldedDefence(int defenceID)
        {
            // Removing a defence type not held returns false.
            if (this.HoldedDefenceList == null)
            {
                return false;
            }
            else
            {
                if (this.HoldedDefenceList.Contains(defenceID))
                {
                    this.HoldedDefenceList.Remove(defenceID);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 持有城防
        /// 获取
        /// </summary>
        public CityDefenceInfo GetHoldedDefence(int defenceID)
        {
            // Returns null for a null table or a defence type the city does not hold.
            if (this.HoldedDefenceList != null)
            {
                if (this.HoldedDefenceList.Contains(defenceID))
                {
                    return (CityDefenceInfo)this.HoldedDefenceList[defenceID];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion


        #region 持有城防建造信息
        /// <summary>
        /// 持有城防              正常返回true。
        /// 持有城防ID持有城防重复 返回false
        /// </summary>
        public bool AddDefenceBuild(CityDefenceBuildInfo defenceBuild)
        {
            // All defence builds share one city-wide ArrayList queue rather than one per building.
            // Entries are matched by their BuildID string, and a duplicate BuildID is refused.
            if (defenceBuild != null)
            {
                if (this.DefenceBuildingList == null) this.DefenceBuildingList = new ArrayList();
                for (int i = 0; i < this.DefenceBuildingList.Count; i++)
                {
                    CityDefenceBuildInfo build = (CityDefenceBuildInfo)this.DefenceBuildingList[i];
                    if (defenceBuild.BuildID == build.BuildID)
                    {
                        return false;
                    }
                }
                this.DefenceBuildingList.Add(defenceBuild);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 持有城防卸载       正常返回true。
        /// 持有城防卸载不存在 返回false。
        /// </summary>
        public bool RemoveDefenceBuild(string buildID)
        {
            // Returns true whenever the list exists, whether or not an entry with buildID was
            // found. The CurrDefenceBuild counters are not changed here.
            if (this.DefenceBuildingList == null)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < this.DefenceBuildingList.Count; i++)
                {
                    CityDefenceBuildInfo build = (CityDefenceBuildInfo)this.DefenceBuildingList[i];
                    if (build.BuildID == buildID)
                    {
                        this.DefenceBuildingList.RemoveAt(i);
                        break;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 持有城防卸载
        /// 获取
        /// </summary>
        public CityDefenceBuildInfo GetDefenceBuild(string buildID)
        {
            // Linear search by BuildID; returns null when nothing matches.
            if (this.DefenceBuildingList != null)
            {
                for (int i = 0; i < this.DefenceBuildingList.Count; i++)
                {
                    CityDefenceBuildInfo build = (CityDefenceBuildInfo)this.DefenceBuildingList[i];
                    if (build.BuildID == buildID)
                    {
                        return build;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 完成城防建造
        /// </summary>
        /// <returns>正常返回true.轮询下一个排队不正常时返回false.主要用于轮询下一个排队时,是否是正常流程</returns>
        public bool CompleteDefenceBuild(string buildID, out CityDefenceBuildInfo nextDefenceBuild)
        {
            // Works like CompleteSoldierTrain, but on the single defence queue. It credits
            // BuildNum to the holder of that DefenceID, decrements CurrDefenceBuildNum, and
            // proposes the first entry whose BuildTimerID is -1. The list itself is never removed,
            // only emptied. An unknown buildID still returns true.
            nextDefenceBuild = null;
            if (this.DefenceBuildingList == null)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < this.DefenceBuildingList.Count; i++)
                {
                    CityDefenceBuildInfo build = (CityDefenceBuildInfo)this.DefenceBuildingList[i];
                    if (build.BuildID == buildID)
                    {
                        //列表未生成则提示排队未准备好
                        if (build.BuildTimerID == -1 && build.BuildStartTime <= Convert.ToDateTime("1900-01-01")) return false;

                        // Entries with no timer and no start time later than 1900-01-01 are
                        // refused just above. Any other match is removed and credited; for
                        // example, a holder Num of 5 plus BuildNum 3 gives 8.
                        DefenceBuildingList.RemoveAt(i);
                        CityDefenceInfo holded = this.GetHoldedDefence(build.DefenceItem.DefenceID);
                        if (holded == null)
                        {
                            holded = new CityDefenceInfo();
                            holded.City = build.City;
                            holded.DefenceItem = build.DefenceItem;
                            holded.Num = 0;
                            this.AddHoldedDefence(holded);
                        }
                        holded.Num += build.BuildNum;
                        // The counter is decremented directly, with no floor at 0, unlike the
                        // recruit counters.
                        this.CurrDefenceBuildNum--;
                        break;
                    }
                }
                // With nothing left in the queue, true is returned and nextDefenceBuild stays
                // null.
                if (DefenceBuildingList.Count <= 0)
                {
                    return true;
                }
                else
                {
                    for (int i = 0; i < this.DefenceBuildingList.Count; i++)
                    {
                        CityDefenceBuildInfo build = (CityDefenceBuildInfo)DefenceBuildingList[i];
                        if (build.BuildTimerID == -1)
                        {
                            nextDefenceBuild = build;
                            break;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// 取消城防建造
        /// </summary>
        public bool CancelDefenceBuild(string buildID, out CityDefenceBuildInfo nextDefenceBuild)
        {
            // Follows the same pattern as CancelSoldierTrain. CurrDefenceBuildWaitNum drops when
            // BuildTimerID is -1, CurrDefenceBuildNum drops otherwise, and a successor is searched
            // for only after cancelling an entry that had a timer.
            nextDefenceBuild = null;
            if (DefenceBuildingList == null)
            {
                return false;
            }
            else
            {
                // build keeps the last examined entry when no BuildID matches, so the successor
                // search can still run if that entry had a timer.
                CityDefenceBuildInfo build = null;
                for (int i = 0; i < DefenceBuildingList.Count; i++)
                {
                    build = (CityDefenceBuildInfo)DefenceBuildingList[i];
                    if (build.BuildID == buildID)
                    {
                        DefenceBuildingList.RemoveAt(i);
                        if (build.BuildTimerID == -1) CurrDefenceBuildWaitNum--;
                        else CurrDefenceBuildNum--;
                        break;
                    }
                }
                if (DefenceBuildingList.Count <= 0)
                {
                    return true;
                }
                else if (build != null && build.BuildTimerID != -1)
                {
                    for (int i = 0; i < DefenceBuildingList.Count; i++)
                    {
                        build = (CityDefenceBuildInfo)DefenceBuildingList[i];
                        if (build.BuildTimerID == -1)
                        {
                            nextDefenceBuild = build;
                            break;
                        }
                    }
                    return true;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// 生成城防建造ID
        /// </summary>
        public string GenDefenceBuildID()
        {
            // Same pattern as the recruit ID, without a building position: UserID_CityID_ plus a
            // millisecond time. Two defence builds generated in the same millisecond get equal
            // IDs, and AddDefenceBuild refuses the second.
            return Emperor.UserID.ToString() + "_" + CityID.ToString() + "_" + FengShenNetwork.Instance.GetTime().ToString("yyyyMMddHHmmssfff");
        }
        #endregion


        #region 当前征召人数
        /// <summary>
        /// 兵营兵种征召士兵当前征召人数
        /// </summary>
        /// <param name="barrackPos">兵营位置</param>
        public int CurrRecruitNum(int barrackPos)
        {
            // Maps a barracks position to a boxed int. A position never touched reads as 0.
            // CurrRecruitNumList is used without a null check, so it must not be null.
            if (CurrRecruitNumList.Contains(barrackPos)) return (int)CurrRecruitNumList[barrackPos];
            else return 0;
        }

        /// <summary>
        /// 兵营兵种征召士兵当前征召数量+1
        /// </summary>
        /// <param name="barrackPos">兵营位置</param>
        public int CurrRecruitNumAdd(int barrackPos)
        {
            // Returns the new count. The first increment for a position stores 1.
            if (CurrRecruitNumList.Contains(barrackPos))
            {
                int result = (int)CurrRecruitNumList[barrackPos] + 1;
                CurrRecruitNumList[barrackPos] = result;
                return result;
            }
            else
            {
                CurrRecruitNumList[barrackPos] = 1;
                return 1;
            }
        }

        /// <summary>
        /// 兵营兵种征召士兵整天征召数量-1
        /// </summary>
        /// <param name="barrackPos">兵营位置</param>
        public int CurrRecruitNumDel(int barrackPos)
        {
            // Never stores a value below 0 and never creates a key. A missing position returns 0
            // and stays missing; for example, 1 becomes 0, and 0 stays 0.
            if (CurrRecruitNumList.Contains(barrackPos))
            {
                int result = (int)CurrRecruitNumList[barrackPos] - 1;
                if (result < 0) result = 0;
                CurrRecruitNumList[barrackPos] = result;
                return result;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// 兵营兵种等待征召士兵当前等待征召人数
        /// </summary>
        /// <param name="barrackPos">兵营位置</param>
        public int CurrRecruitWaitNum(int barrackPos)
        {
            // Same lookup as CurrRecruitNum, on the waiting-recruit table.
            if (CurrRecruitWaitNumList.Contains(barrackPos)) return (int)CurrRecruitWaitNumList[barrackPos];
            else return 0;
        }

        /// <summary>
        /// 兵营兵种等待征召士兵当前等待征召数量+1
        /// </summary>
        /// <param name="barrackPos">兵营位置</param>
        public int CurrRecruitWaitNumAdd(int barrackPos)
        {
            // Returns the new waiting count. The first increment for a position stores 1.
            if (CurrRecruitWaitNumList.Contains(barrackPos))
            {
                int result = (int)CurrRecruitWaitNumList[barrackPos] + 1;
                CurrRecruitWaitNumList[barrackPos] = result;
                return result;
            }
            else
            {
                CurrRecruitWaitNumList[barrackPos] = 1;
                return 1;
            }
        }

        /// <summary>
        /// 兵营兵种征召士兵整天征召数量-1
        /// </summary>
        /// <param name="barrackPos">兵营位置</param>
        public int CurrRecruitWaitNumDel(int barrackPos)
        {
            // Clamped at 0. A position with no entry returns 0 without adding a key.
            if (CurrRecruitWaitNumList.Contains(barrackPos))
            {
                int result = (int)CurrRecruitWaitNumList[barrackPos] - 1;
                if (result < 0) result = 0;
                CurrRecruitWaitNumList[barrackPos] = result;
                return result;
            }
            else
            {
                return 0;
            }
        }
        #endregion


        #region 将领信息
        /// <summary>
        /// 将领       正常返回true。
        /// 将领重复   返回false
        /// </summary>
        public bool AddGeneral(GeneralInfo general)
        {
            // Files the general into exactly one of three name-keyed tables, chosen by State:
            // InHotel, Captive, or any other state into GeneralList. Every branch registers it
            // with GeneralManager and stamps map position, owner UserID (0 when Emperor is null)
            // and CityID. Assigning through the indexer overwrites a general with the same name,
            // so this returns true for any non-null general.
            if (general != null)
            {
                if (general.State == EnumGeneralStatus.InHotel)
                {
                    if (this.InHotelGeneralList == null) this.InHotelGeneralList = new Hashtable();
                    GeneralManager.Instance.AddGeneral(general);
                    // The indexer assignment replaces an earlier general of the same name instead
                    // of failing the way Hashtable.Add would.
                    this.InHotelGeneralList[general.Name] = general;
                    general.MapPos = this.Position;
                    general.UserID = this.Emperor != null ? this.Emperor.UserID : 0;
                    general.CityID = this.CityID;
                    return true;
                }else  if (general.State == EnumGeneralStatus.Captive)
                {
                    if (this.CaptivedGeneralList == null) this.CaptivedGeneralList = new Hashtable();
                    GeneralManager.Instance.AddGeneral(general);
                    this.CaptivedGeneralList[general.Name] = general;
                    general.MapPos = this.Position;
                    general.UserID = this.Emperor != null ? this.Emperor.UserID : 0;
                    general.CityID = this.CityID;
                    return true;
                }
                else
                {
                    if (this.GeneralList == null) this.GeneralList = new Hashtable();
                    GeneralManager.Instance.AddGeneral(general);
                    this.GeneralList[general.Name] = general;
                    general.MapPos = this.Position;
                    general.UserID = this.Emperor != null ? this.Emperor.UserID : 0;
                    general.CityID = this.CityID;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 移除将领（从将领管理、已招募、酒店、被俘列表中全部移除）
        /// </summary>
        /// <param name="general"></param>
        /// <returns></returns>
        public bool RemoveGeneral(GeneralInfo general, bool nameSaved = true)
        {
            // Removes the general from GeneralManager first, passing nameSaved through, then by
            // name from all three tables, so it is gone whichever state it was in.
            // Hashtable.Remove ignores absent names, and the method returns true every time.
            // general must not be null.
            GeneralManager.Instance.RemoveGeneral(general, nameSaved);
            if (this.GeneralList != null) this.GeneralList.Remove(general.Name);
            if (this.InHotelGeneralList != null) this.InHotelGeneralList.Remove(general.Name);
            if (this.CaptivedGeneralList != null) this.CaptivedGeneralList.Remove(general.Name);
            return true;
        }

        /// <summary>
        /// 酒店将领
        /// 获取
        /// </summary>
        public GeneralInfo GetInHotelGeneral(string name)
        {
            // Name lookup limited to generals in the hotel; recruited and captive ones are not
            // found here.
            if (this.InHotelGeneralList != null && this.InHotelGeneralList.Contains(name))
            {
                return (GeneralInfo)this.InHotelGeneralList[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 被俘将领
        /// 获取
        /// </summary>
        public GeneralInfo GetCaptivedGeneral(string name)
        {
            // Name lookup limited to captive generals.
            if (this.CaptivedGeneralList != null && this.CaptivedGeneralList.Contains(name))
            {
                return (GeneralInfo)this.CaptivedGeneralList[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 已招募将领
        /// 获取
        /// </summary>
        public GeneralInfo GetRecruitedGeneral(string name)
        {
            // Name lookup limited to recruited generals in GeneralList.
            if (this.GeneralList != null && this.GeneralList.Contains(name))
            {
                return (GeneralInfo)this.GeneralList[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 皇帝将领
        /// </summary>
        public GeneralInfo GetEmperorGeneral()
        {
            // A general whose name starts with "_" is taken as the emperor's general. The first
            // one found in Hashtable order is returned, or null if there is none.
            if (this.GeneralList != null)
            {
                foreach (GeneralInfo general in this.GeneralList.Values)
                {
                    if (general.Name.StartsWith("_"))
                    {
                        return general;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 城主将领
        /// </summary>
        public GeneralInfo GetCityGuard()
        {
            // Returns the first general in GeneralList with IsCityGuard set. Only recruited
            // generals are searched, so hotel and captive generals cannot be the guard. Many of
            // the output and time calculations below depend on this result.
            if (this.GeneralList != null)
            {
                foreach (GeneralInfo general in this.GeneralList.Values)
                {
                    if (general.IsCityGuard)
                    {
                        return general;
                    }
                }
            }
            return null;
        }
        #endregion


        #region 内政信息
        /// <summary>
        /// 金库仓储比              正常返回true。
        /// 金库仓储比资源类型重复   返回false
        /// </summary>
        public bool AddDepotSaveRateInfo(DepotSaveRateInfo saveRateInfo)
        {
            // Keyed by ResourceNamedID. A second rate for the same resource is refused, so a rate
            // already present cannot be replaced through this method.
            if (saveRateInfo != null)
            {
                if (this.DepotSaveRateList == null) this.DepotSaveRateList = new Hashtable();
                if (this.DepotSaveRateList.Contains(saveRateInfo.ResourceNamedID))
                {
                    return false;
                }
                else
                {
                    this.DepotSaveRateList.Add(saveRateInfo.ResourceNamedID, saveRateInfo);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 金库仓储比
        /// 获取
        /// </summary>
        public DepotSaveRateInfo GetDepotSaveRateInfo(EnumNamed resourceNamedID)
        {
            // Returns null when no rate has been set for the resource. GetResourceDepotSaved then
            // protects nothing for it.
            if (this.DepotSaveRateList != null)
            {
                if (this.DepotSaveRateList.Contains(resourceNamedID))
                {
                    return (DepotSaveRateInfo)this.DepotSaveRateList[resourceNamedID];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 防御战术              正常返回true。
        /// 防御战术防御兵种重复   返回false
        /// </summary>
        public bool AddDefenceTactics(CityDefenceTacticsInfo tactics)
        {
            // Unlike most Add methods in this class, the indexer replaces an existing tactic for
            // the same DefenceClass. The result is false only for null input.
            if (tactics != null)
            {
                if (this.DefenceTacticsList == null) this.DefenceTacticsList = new Hashtable();
                this.DefenceTacticsList[tactics.DefenceClass] = tactics;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 防御战术       正常返回true。
        /// 防御战术防御兵种不存在 返回false。
        /// </summary>
        public bool RemoveDefenceTactics(int defenceClass)
        {
            // Returns false when no tactic is set for that defence class.
            if (this.DefenceTacticsList == null)
            {
                return false;
            }
            else
            {
                if (this.DefenceTacticsList.Contains(defenceClass))
                {
                    this.DefenceTacticsList.Remove(defenceClass);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 防御战术
        /// 获取
        /// </summary>
        public CityDefenceTacticsInfo GetDefenceTactics(int defenceClass)
        {
            // Returns null for an unset defence class.
            if (this.DefenceTacticsList != null)
            {
                if (this.DefenceTacticsList.Contains(defenceClass))
                {
                    return (CityDefenceTacticsInfo)this.DefenceTacticsList[defenceClass];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion


        #region 著名将领信息
        /// <summary>
        /// 著名将领       正常返回true。
        /// 著名将领重复   返回false
        /// </summary>
        public bool AddFamousCityGeneral(FamousCityGeneralInfo item)
        {

            // Replaces any existing entry with the same GeneralName; returns false only for null.
            if (item != null)
            {
                if (this.FamousCityGeneralList == null) this.FamousCityGeneralList = new Hashtable();
                this.FamousCityGeneralList[item.GeneralName] = item;
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion


        /// <summary>
        /// 城统治祝寿
        /// </summary>
        /// <param name="lairdID">统治者ID</param>
        /// <param name="lairdCity">统治者城</param>
        /// <param name="type">
        /// 1 节省粮食
        /// 2 殷勤侍候
        /// 3 提前庆寿
        /// 4 美酒糕点
        /// 5 厨艺切磋
        /// </param>
        /// <param name="index">返回1 2 3 中的随机数</param>
        /// <returns>
        /// 返回0 成功
        /// 返回1 今日不能操作
        /// 返回2 玩家没有这个功能
        /// </returns>
        public int LairdQuestOperate(int lairdID, PlayerCityInfo lairdCity, int type,ref int index)
        {
            // Runs only for a main city whose overlord is lairdID and whose overlord city holds a
            // vassal record for this city; any other call returns 2. Other return values: 0 when
            // done, 1 when already done today, 11 when there is no emperor general, and 2 for an
            // unknown type. LastLevyTime is written only after the effect has been applied and the
            // mail step has run.
            if (this.IsMainCity
                && lairdID == this.LairdUserID
                && this.Emperor != null
                && lairdCity != null)
            {
                CityEnslaveInfo enslaveCity = lairdCity.GetEnslaveCity(this.CityID);
                if (enslaveCity != null)
                {
                    // Compares dates only. A second attempt at any time on the same server day
                    // returns 1; the next day it is allowed again.
                    if (enslaveCity.LastLevyTime.Date >= FengShenNetwork.Instance.GetTime().Date)
                    {
                        // 今天已经执行过祝寿
                        return 1;
                    }

                    // Returns 11, a value the summary above does not list, when
                    // Emperor.GetEmperorGeneral() finds nothing.
                    if (null == this.Emperor.GetEmperorGeneral())
                    {
                        return 11;//需要建议主城武将
                    }
                    // Random.Next excludes its upper bound, so index is 1, 2 or 3. It is set
                    // through ref before the type is checked, so it changes even when an unknown
                    // type later returns 2.
                    index = FengShenNetwork.Instance._rdm.Next(1, 4);
                    
                    switch (type)
                    {
                        // Types 1 and 3 cut CurrStrength by 1 to 5 percent of Strength using
                        // integer division, with a floor of 1. For example, Strength 250 and a
                        // roll of 4 remove 250*4/100 = 10. Type 2 adds an amount computed the same
                        // way, with no upper cap.
                        case 1:
                            // 节省粮食
                            int nNumJie = FengShenNetwork.Instance._rdm.Next(1, 6);
                            Emperor.GetEmperorGeneral().CurrStrength -= Emperor.GetEmperorGeneral().Strength * nNumJie / 100;
                            if (Emperor.GetEmperorGeneral().CurrStrength < 1)
                            {
                                Emperor.GetEmperorGeneral().CurrStrength = 1;
                            }
   
                            Emperor.GetEmperorGeneral().CurrEnergy = Emperor.GetEmperorGeneral().CurrEnergy;
                            // Stamps the general's LastSaveCurrTime with the server time after
                            // CurrStrength changes.
                            Emperor.GetEmperorGeneral().LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                            break;
                        case 2:
                            // 殷勤侍候
                            int nNumYin = FengShenNetwork.Instance._rdm.Next(1, 6);
                            Emperor.GetEmperorGeneral().CurrStrength += Emperor.GetEmperorGeneral().Strength * nNumYin / 100;
                            Emperor.GetEmperorGeneral().CurrEnergy = Emperor.GetEmperorGeneral().CurrEnergy;
                            Emperor.GetEmperorGeneral().LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                            break;
                        case 3:
                            // 提前庆寿
                            int nNumTi = FengShenNetwork.Instance._rdm.Next(1, 6);
                            Emperor.GetEmperorGeneral().CurrStrength -= Emperor.GetEmperorGeneral().Strength * nNumTi / 100;
                            if (Emperor.GetEmperorGeneral().CurrStrength < 1)
                            {
                                Emperor.GetEmperorGeneral().CurrStrength = 1;
                            }
                            Emperor.GetEmperorGeneral().CurrEnergy = Emperor.GetEmperorGeneral().CurrEnergy;
                            Emperor.GetEmperorGeneral().LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                            break;
                        // Types 4 and 5 toss a coin with Next(1, 3). On 1, an attack (type 4) or
                        // defence (type 5) buff of -5 to -15 is added. Otherwise a buff of +5 to
                        // +10 is added, since the upper bounds of Next are exclusive.
                        case 4:
                            int nNumMeiJiu = FengShenNetwork.Instance._rdm.Next(1, 3);
                            int nValueMeiJiu;
                            if (nNumMeiJiu == 1)
                            {
                                nValueMeiJiu = FengShenNetwork.Instance._rdm.Next(5, 16);
                                Emperor.GetEmperorGeneral().AddBuff(EnumBuffType.Att, -1 * nValueMeiJiu);
                            }
                            else
                            {
                                nValueMeiJiu = FengShenNetwork.Instance._rdm.Next(5, 11);
                                Emperor.GetEmperorGeneral().AddBuff(EnumBuffType.Att, nValueMeiJiu);
                            }
                            break;
                        case 5:
                            int nNumJieCuo = FengShenNetwork.Instance._rdm.Next(1, 3);
                            int nValueJieCuo;
                            if (nNumJieCuo == 1)
                            {                                
                                nValueJieCuo = FengShenNetwork.Instance._rdm.Next(5, 16);
                                Emperor.GetEmperorGeneral().AddBuff(EnumBuffType.Def, -1 * nValueJieCuo);
                            }
                            else
                            {                                
                                nValueJieCuo = FengShenNetwork.Instance._rdm.Next(5, 11);
                                Emperor.GetEmperorGeneral().AddBuff(EnumBuffType.Def, nValueJieCuo);
                            }
                            break;
                        // An unknown type returns 2 before the mail and before LastLevyTime is
                        // written, so the day's attempt is not used up.
                        default:
                            return 2;
                    }
                    // 发送邮件
                    SendLairdQuestOperateMail(lairdID, type, index);
                    // 记录操作
                    enslaveCity.LastLevyTime = FengShenNetwork.Instance.GetTime();
                    return 0;
                }
            }
            return 2;
        }
        /// <summary>
        /// 城统治祝寿的邮件
        /// </summary>
        /// <param name="lairdID">统治者ID</param>
        /// <param name="type">
        /// 1 节省粮食
        /// 2 殷勤侍候
        /// 3 提前庆寿
        /// 4 美酒糕点
        /// 5 厨艺切磋
        /// </param>
        /// <param name="index">返回1 2 3 中的随机数</param>
        public void SendLairdQuestOperateMail(int lairdID, int type, int index)
        {
            // Both names start as fallback strings from StringConfig. They are replaced by live
            // names only when the overlord is found through PlayerManager with an Emperor and this
            // emperor has a MainCity. Otherwise the method returns without sending anything, and
            // the Complain and Morale changes below do not happen either.
            string lairdName = StringConfig.Instance.GetString("375"); // 统治者名称
            string emperorName = StringConfig.Instance.GetString("376");// 酸者名称
            // emID stays -1 only on the early-return path, so a sent letter always carries the
            // vassal emperor's UserID as receiver.
            int emID = -1;
            if (PlayerManager.Instance.GetPlayer(lairdID) != null
                && PlayerManager.Instance.GetPlayer(lairdID).Emperor != null
                && this.Emperor != null
                && this.Emperor.MainCity != null)
            {
                lairdName = PlayerManager.Instance.GetPlayer(lairdID).Emperor.EmperorName;
                emperorName = this.Emperor.EmperorName;
                emID = this.Emperor.UserID;
            }
            else
            {
                return;
            }

            string title = StringConfig.Instance.GetString("377"); // 邮件标题
            string content = StringConfig.Instance.GetString("378");  // 邮件正文
            FengShenServer.Game.Letter letter = new FengShenServer.Game.Letter();
            // The letter goes to this city's emperor, the vassal, not to the overlord. It uses
            // sender ID 0 with a configured sender name, and zero type, status, fee and system ID.
            letter.SenderId = 0;
            letter.Sender = StringConfig.Instance.GetString("134");
            letter.ReceiverId = emID;
            letter.Receiver = emperorName;
            letter.Type = 0;
            letter.Time = FengShenNetwork.Instance.GetTime();
            letter.Status = 0;
            letter.Fee = 0;
            letter.SysId = 0;
            SvLogger.Debug("SendLairdQuestOperateMail: lairdID = {0}, type = {1}, index = {2}.  letter reciever = {3}, {4}",
                lairdID, type, index, letter.Receiver, letter.ReceiverId);
            switch (type)
            {
                // Types 1, 3, 4 and 5 raise Complain by 10 and lower Morale by 10, clamped to 100
                // and 0; for example, Complain 95 and Morale 5 become 100 and 0. Type 2 does the
                // opposite with the same clamps. All of this applies to the emperor's MainCity
                // BaseInfo.
                case 1:
                    // 节省粮食
                    Emperor.MainCity.BaseInfo.Complain = Emperor.MainCity.BaseInfo.Complain + 10;
                    Emperor.MainCity.BaseInfo.Morale = Emperor.MainCity.BaseInfo.Morale - 10;
                    if (Emperor.MainCity.BaseInfo.Complain > 100)
                    {
                        Emperor.MainCity.BaseInfo.Complain = 100;
                    }
                    if (Emperor.MainCity.BaseInfo.Morale < 0)
                    {
                        Emperor.MainCity.BaseInfo.Morale = 0;
                    } 
                    title = StringConfig.Instance.GetString("379");
                    // index picks one of three text templates. Any other index returns without
                    // sending, but only after Complain and Morale have already changed.
                    switch (index)
                    {
                        case 1:
                            content = string.Format(StringConfig.Instance.GetString("380"), lairdName, emperorName);
                            break;
                        case 2:
                            content = string.Format(StringConfig.Instance.GetString("381"), lairdName, emperorName, emperorName);
                            break;
                        case 3:
                            content = string.Format(StringConfig.Instance.GetString("382"), lairdName, emperorName);
                            break;
                        default:
                            return;
                    }
                    break;
                case 2:
                    // 殷勤侍候
                    Emperor.MainCity.BaseInfo.Complain = Emperor.MainCity.BaseInfo.Complain - 10;
                    // Type 2 moves both values the other way: Morale is capped at 100 and Complain
                    // floored at 0.
                    Emperor.MainCity.BaseInfo.Morale = Emperor.MainCity.BaseInfo.Morale + 10;
                    if (Emperor.MainCity.BaseInfo.Morale > 100)
                    {
                        Emperor.MainCity.BaseInfo.Morale = 100;
                    }
                    if (Emperor.MainCity.BaseInfo.Complain < 0)
                    {
                        Emperor.MainCity.BaseInfo.Complain = 0;
                    } 
                    title = StringConfig.Instance.GetString("383");
                    switch (index)
                    {
                        case 1:
                            content = string.Format(StringConfig.Instance.GetString("384"), emperorName, lairdName, lairdName);
                            break;
                        case 2:
                            content = string.Format(StringConfig.Instance.GetString("385"), emperorName, lairdName);
                            break;
                        case 3:
                            content = string.Format(StringConfig.Instance.GetString("386"), emperorName, lairdName, lairdName);
                            break;
                        default:
                            return;
                    }
                    break;
                case 3:
                    // 提前庆寿
                    Emperor.MainCity.BaseInfo.Complain = Emperor.MainCity.BaseInfo.Complain + 10;
                    Emperor.MainCity.BaseInfo.Morale = Emperor.MainCity.BaseInfo.Morale - 10;
                    if (Emperor.MainCity.BaseInfo.Complain > 100)
                    {
                        Emperor.MainCity.BaseInfo.Complain = 100;
                    }
                    if (Emperor.MainCity.BaseInfo.Morale < 0)
                    {
                        Emperor.MainCity.BaseInfo.Morale = 0;
                    }
                    title = StringConfig.Instance.GetString("387");
                    switch (index)
                    {
                        case 1:
                            content = string.Format(StringConfig.Instance.GetString("388"), lairdName, emperorName, emperorName);
                            break;
                        case 2:
                            content = string.Format(StringConfig.Instance.GetString("389"), lairdName, emperorName);
                            break;
                        case 3:
                            content = string.Format(StringConfig.Instance.GetString("390"), lairdName, emperorName, emperorName);
                            break;
                        default:
                            return;
                    }
                    break;
                case 4:
                    // 美酒糕点
                    Emperor.MainCity.BaseInfo.Complain = Emperor.MainCity.BaseInfo.Complain + 10;
                    Emperor.MainCity.BaseInfo.Morale = Emperor.MainCity.BaseInfo.Morale - 10;
                    if (Emperor.MainCity.BaseInfo.Complain > 100)
                    {
                        Emperor.MainCity.BaseInfo.Complain = 100;
                    }
                    if (Emperor.MainCity.BaseInfo.Morale < 0)
                    {
                        Emperor.MainCity.BaseInfo.Morale = 0;
                    }
                    title = StringConfig.Instance.GetString("8006");
                    switch (index)
                    {
                        case 1:
                            content = string.Format(StringConfig.Instance.GetString("8000"), lairdName, emperorName);
                            break;
                        case 2:
                            content = string.Format(StringConfig.Instance.GetString("8001"), lairdName, emperorName, emperorName);
                            break;
                        case 3:
                            content = string.Format(StringConfig.Instance.GetString("8002"), emperorName, lairdName, lairdName);
                            break;
                        default:
                            return;
                    }
                    break;
                case 5:
                    // 厨艺切磋
                    Emperor.MainCity.BaseInfo.Complain = Emperor.MainCity.BaseInfo.Complain + 10;
                    Emperor.MainCity.BaseInfo.Morale = Emperor.MainCity.BaseInfo.Morale - 10;
                    if (Emperor.MainCity.BaseInfo.Complain > 100)
                    {
                        Emperor.MainCity.BaseInfo.Complain = 100;
                    }
                    if (Emperor.MainCity.BaseInfo.Morale < 0)
                    {
                        Emperor.MainCity.BaseInfo.Morale = 0;
                    }
                    title = StringConfig.Instance.GetString("8007");
                    switch (index)
                    {
                        case 1:
                            content = string.Format(StringConfig.Instance.GetString("8003"), lairdName, emperorName);
                            break;
                        case 2:
                            content = string.Format(StringConfig.Instance.GetString("8004"), lairdName, emperorName, emperorName);
                            break;
                        case 3:
                            content = string.Format(StringConfig.Instance.GetString("8005"), emperorName, lairdName, lairdName);
                            break;
                        default:
                            return;
                    }
                    break;
                default:
                    return;
            }

            // The title template gets the vassal emperor's name and the type title. The body gets
            // the overlord name, the type title, the chosen text, the main city's name, and its
            // Complain truncated to int after the change above.
            letter.Title = string.Format(StringConfig.Instance.GetString("391"), emperorName, title);
            letter.Content = string.Format(StringConfig.Instance.GetString("392"), lairdName, title, content, this.Emperor.MainCity.CityName, (int)this.Emperor.MainCity.BaseInfo.Complain);
            Singleton<Mail>.Instance.Send(letter);
            SvLogger.Debug("SendLairdQuestOperateMail 2: lairdID = {0}, type = {1}, index = {2}.  letter reciever = {3}, {4}",
                lairdID, type, index, letter.Receiver, letter.ReceiverId);
        }

        #region 计算
        #region 基础信息
        /// <summary>
        /// 民心变化趋势
        /// </summary>
        public EnumChangeTrend MoraleChangeTrend
        {
            get
            {
                // Compares TargetMorale with the current Morale to report the direction of change.
                // With no BaseInfo the trend is Stably.
                if (BaseInfo != null)
                {
                    int morale = TargetMorale;
                    if (morale > BaseInfo.Morale) return EnumChangeTrend.Up;
                    else if (morale == BaseInfo.Morale) return EnumChangeTrend.Stably;
                    else return EnumChangeTrend.Down;
                }
                else
                {
                    return EnumChangeTrend.Stably;
                }
            }
        }

        /// <summary>
        /// 民心目标值
        /// 如果民心已经到目标值则停止变动
        /// </summary>
        public int TargetMorale
        {
            get
            {
                // Target is 100 minus Complain (truncated to int) minus TaxRate, floored at 0.
                // Complain 20.7 with TaxRate 30 gives 50; Complain 80 with TaxRate 30 gives 0.
                if (BaseInfo != null)
                {
                    return Math.Max(100 - (int)BaseInfo.Complain - BaseInfo.TaxRate, 0);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 人口变化趋势
        /// </summary>
        public EnumChangeTrend PopulationChangeTrend
        {
            get
            {
                // Same comparison as MoraleChangeTrend, made against TargetPopulation.
                if (BaseInfo != null)
                {
                    long population = TargetPopulation;
                    if (population > BaseInfo.Population) return EnumChangeTrend.Up;
                    else if (population == BaseInfo.Population) return EnumChangeTrend.Stably;
                    else return EnumChangeTrend.Down;
                }
                else
                {
                    return EnumChangeTrend.Stably;
                }
            }
        }

        /// <summary>
        /// 人口目标值
        /// 如果人口已经到目标值则停止变动
        /// </summary>
        public long TargetPopulation
        {
            get
            {
                // Scales the population ceiling by Morale percent, then removes the percentage
                // that theurgy effect 52 returns for this city. Integer arithmetic truncates at
                // each step. For example, a limit of 10000 at Morale 60 gives 6000, and an effect
                // of 10 then leaves 5400.
                if (BaseInfo != null)
                {
                    long population = PopulationUpperLimit;
                    population = population * (int)BaseInfo.Morale / 100;
                    population -= (population * TheurgyManager.Instance.GetTheurgyEffect(52, this.CityID)) / 100;
                    return population;
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion


        #region 人口信息
        /// <summary>
        /// 人口上限
        /// </summary>
        public int PopulationUpperLimit
        {
            get
            {
                // Starts from the configured natural limit and adds SupperNumber from the current
                // level info of every House in ManageBuildList, whatever its build status. A House
                // whose level has no level info adds nothing.
                int upperLimit = (int)ConfigInfo.Instance.PopulationNatureUpperLimit;
                if (this.ManageBuildList != null)
                {
                    foreach (CityManageBuildInfo build in this.ManageBuildList.Values)
                    {
                        if (build.BuildItem.NamedID == EnumNamed.House)
                        {
                            ManageBuildLevelInfo level = (ManageBuildLevelInfo)build.BuildItem.GetLevelInfo(build.Level);
                            if (level != null)
                            {
                                upperLimit += level.SupperNumber;
                            }
                        }
                    }
                }
                return upperLimit;
            }
        }
        #endregion

        #region 金钱信息
        /// <summary>
        /// 金钱产量
        /// </summary>
        public int GoldOutput
        {
            get
            {
                // Base income is Population times TaxRate percent; 5000 at 20 gives 1000. Alchemy
                // technology and the emperor's cumulative gold production effect each add their
                // percent of that base, not of the running total. New players get the whole sum
                // scaled by NewBuffTaxSpeedRate percent and skip the guild bonus. Everyone else
                // gets 2 percent of base per strong point their guild owns.
                if (BaseInfo != null)
                {
                    double baseNum = BaseInfo.Population * BaseInfo.TaxRate / 100d;
                    double num = baseNum;
                    int addNum = 0;
                    EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.AlchemyTech);
                    if (technology != null) addNum = technology.GetAddNum(this, EnumNamed.Gold);
                    num += baseNum * (double)addNum / 100d;
                    addNum = Emperor.GetCumulateEffect_ProduceAdd(EnumNamed.Gold);
                    num += baseNum * (double)addNum / 100d;
                    //新手福利：金钱产量按配置的比率加成
                    if (Emperor.PlayerStatus == EnumPlayerStatus.New)
                    {
                        // For example, a sum of 1300 with a rate of 150 gives 1950.
                        return (int)(num * (ConfigInfo.Instance.NewBuffTaxSpeedRate / 100d));
                    }
                    else
                    {
                        // A base of 1000 and a guild holding 3 strong points add 1000*6/100 = 60.
                        // Without a guild, GetGuildID returns -1, and that value is passed to the
                        // strong point lookup unchanged.
                        num += baseNum * (StrongPointManager.Instance.GetGuildOwnerPointList(this.GetGuildID()).Count * 2) / 100d;  
                        return (int)num;
                    }
                    
                }
                else
                {
                    return 0;
                }
            }
        }
        #region 统治产出
        // 1.我属国， 我就是统治者，则： 赋税收益*10%
        // 2.不是我属国，则为0
        /// <summary>
        /// 统治金钱产量
        /// </summary>
        public int SlaveGold
        {
            get
            {
                // A city with an overlord yields 10 percent of its GoldOutput, truncated; 1955
                // gives 195. The value is also written to iSlaveGold on every read.
                if (LairdUserID > 0)
                {
                    //属国
                    iSlaveGold = (int)(GoldOutput * 0.1);
                }
                else
                {
                    //不属国
                    iSlaveGold = 0;
                }
                return iSlaveGold;
            }
        }

        /// <summary>
        /// 下属所有城池给皇帝金钱
        /// </summary>
        public int LairdGold
        {
            get
            {
                // Sums SlaveGold over each vassal's live city, found through EmperorManager.
                // Vassals whose emperor or city cannot be found contribute 0. Each read recomputes
                // every vassal's GoldOutput.
                int sum = 0;
                if (EnslaveCityList != null && EnslaveCityList.Count > 0)
                {
                    foreach (CityEnslaveInfo enslaveCity in EnslaveCityList.Values)
                    {
                        EmperorInfo enslaveEmperor = EmperorManager.Instance.GetEmperor(enslaveCity.UserID);
                        PlayerCityInfo enslaveCityInfo = enslaveEmperor != null ? enslaveEmperor.GetCity(enslaveCity.CityID) : null;
                        if (enslaveCityInfo != null) sum += enslaveCityInfo.SlaveGold;
                    }
                }
                return sum;
            }
        }
        #endregion

        /// <summary>
        /// 金钱库存上限
        /// </summary>
        public int GoldUpperLimit
        {
            get
            {
                // Adds the official level's gold limit to the configured natural limit, then
                // raises the total by the storage technology percent. The technology bonus applies
                // only when an official level record exists. For example, 10000 + 40000 at 25
                // percent gives 62500. The sum is computed as long and cast to int on return.
                long upperLimit = ConfigInfo.Instance.GoldNatureUpperLimit;
                if (BaseInfo != null)
                {
                    OfficialLevelInfo official = OfficialLevelInfoManager.Instance.GetItem(BaseInfo.OfficialLevel);
                    if (official != null)
                    {
                        upperLimit += official.GoldUpperLimit;
                        EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.StorageTech);
                        if (technology != null) upperLimit += upperLimit * technology.GetAddNum(this, EnumNamed.None) / 100;
                    }
                }
                return (int)upperLimit;
            }
        }

        /// <summary>
        /// 将领薪金
        /// </summary>
        public int GeneralSalary
        {
            get
            {
                // Sums Pay over recruited generals only; hotel and captive generals add nothing
                // here.
                int salary = 0;
                if (this.GeneralList != null)
                {
                    foreach (GeneralInfo general in this.GeneralList.Values)
                    {
                        salary += general.Pay;
                    }
                }
                return salary;
            }
        }
        #endregion

        #region 闲置人口
        /// <summary>
        /// 建筑需要人口
        /// </summary>
        public int BuildNeedPopulation
        {
            get
            {
                // Adds the NeedPopulation of every management building's current level, plus the
                // official level and rampart level requirements from BaseInfo. Resource buildings
                // are not counted here; they are covered by the work population methods.
                int populatin = 0;
                if (ManageBuildList != null)
                {
                    BuildLevelInfoBase levelItem;
                    foreach (CityManageBuildInfo build in ManageBuildList.Values)
                    {
                        levelItem = build.BuildItem.GetLevelInfo(build.Level);
                        if (levelItem != null)
                        {
                            populatin += levelItem.NeedPopulation;
                        }
                    }
                }
                if (BaseInfo != null)
                {
                    OfficialLevelInfo officialLevelItem = OfficialLevelInfoManager.Instance.GetItem(BaseInfo.OfficialLevel);
                    if (officialLevelItem != null)
                    {
                        populatin += officialLevelItem.NeedPopulation;
                    }
                    RampartLevelInfo rampartLevelItem = RampartLevelInfoManager.Instance.GetItem(BaseInfo.RampartLevel);
                    if (rampartLevelItem != null)
                    {
                        populatin += rampartLevelItem.NeedPopulation;
                    }
                }
                return populatin;
            }
        }

        /// <summary>
        /// 资源工作到最大需求人口（不计算比率之前的最大人口）
        /// </summary>
        public int GetResourceWorkMaxPopulation(ResourceInfo resourceItem)
        {
            // Returns the full staffing of all resource buildings that yield this resource at
            // their current levels, before the open rate is applied. A resource with NeedProduce
            // false needs no workers and returns 0.
            if (BaseInfo == null)
            {
                return 0;
            }
            else
            {
                if (resourceItem == null)
                {
                    return 0;
                }
                else
                {
                    if (resourceItem.NeedProduce)
                    {
                        if (this.ResourceBuildList != null)
                        {
                            int num = 0;
                            foreach (CityResourceBuildInfo build in this.ResourceBuildList.Values)
                            {
                                if (build.BuildItem.NamedID == resourceItem.YieldNamedID)
                                {
                                    ResourceBuildLevelInfo level = (ResourceBuildLevelInfo)build.BuildItem.GetLevelInfo(build.Level);
                                    if (level != null) num += level.NeedPopulation;
                                }
                            }
                            return num;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// 资源工作到最大需求人口（不计算比率之前的最大人口）
        /// </summary>
        public int GetResourceWorkMaxPopulation(EnumNamed resourceNamedID)
        {
            // Resolves the resource definition by name. A name the manager does not know gives
            // null, and therefore 0.
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return this.GetResourceWorkMaxPopulation(resourceItem);
        }

        /// <summary>
        /// 资源工作到当前人口需求
        /// </summary>
        public int GetResourceWorkNeedPopulation(ResourceInfo resourceItem)
        {
            // Scales the maximum by the resource's WorkOpenRate percent and rounds with
            // Convert.ToInt32, which rounds halves to even. For example, 300 at 45 percent gives
            // 135, and 301 at 50 percent gives 150.5, rounded to 150. Without BaseInfo or a
            // resource record the full maximum is used.
            int num = this.GetResourceWorkMaxPopulation(resourceItem);
            int result = num;
            if (this.BaseInfo != null)
            {
                CityResourceInfo resource = this.BaseInfo.GetResource(resourceItem.NamedID);
                // resourceItem.NamedID is read here, so when BaseInfo is set the resource
                // definition must not be null.
                if (resource != null) result = Convert.ToInt32(result * ((double)resource.WorkOpenRate / 100));
            }
            return result;
        }

        /// <summary>
        /// 资源工作到当前人口需求
        /// </summary>
        public int GetResourceWorkNeedPopulation(EnumNamed resourceNamedID)
        {
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return this.GetResourceWorkNeedPopulation(resourceItem);
        }

        /// <summary>
        /// 当前资源工作人口需求
        /// </summary>
        public int WorkNeedPopulation
        {
            get
            {
                // Sums the current need over every resource that ResourceInfoManager lists as
                // needing production. A null list gives 0.
                ArrayList resourceNeedProduceList = ResourceInfoManager.Instance.GetNeedProduceResourceList();
                if (resourceNeedProduceList == null)
                {
                    return 0;
                }
                else
                {
                    int num = 0;
                    foreach (ResourceInfo resourceItem in resourceNeedProduceList)
                    {
                        num += this.GetResourceWorkNeedPopulation(resourceItem);
                    }
                    return num;
                }
            }
        }

        /// <summary>
        /// 闲置人口
        /// </summary>
        public int IdlePopulation
        {
            get
            {
                // Population minus the workers and the building staff. The result can be negative:
                // 5000 people with a work need of 3200 and a building need of 2100 give -300.
                if (BaseInfo != null)
                    return (int)BaseInfo.Population - WorkNeedPopulation - BuildNeedPopulation;
                else
                    return (int)0;
            }
        }
        #endregion

        #region 资源产量
        /// <summary>
        /// 资源产量能力值
        /// </summary>
        private int GetResourceProduceAbility(ResourceInfo resourceItem)
        {
            // Sums the Output of the current level of every resource building whose type is the
            // resource's YieldNamedID. This is raw capacity, before open rate, staffing or
            // bonuses.
            if (ResourceBuildList != null)
            {
                if (resourceItem != null)
                {
                    int output = 0;
                    foreach (CityResourceBuildInfo build in ResourceBuildList.Values)
                    {
                        if (build.BuildItem.NamedID == resourceItem.YieldNamedID)
                        {
                            ResourceBuildLevelInfo level = (ResourceBuildLevelInfo)build.BuildItem.GetLevelInfo(build.Level);
                            if (level != null) output += level.Output;
                        }
                    }
                    return output;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 资源产量能力值
        /// </summary>
        private int GetResourceProduceAbility(EnumNamed resourceNamedID)
        {
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return GetResourceProduceAbility(resourceItem);
        }

        /// <summary>
        /// 资源产量开启比率
        /// </summary>
        private int GetResourceProduceOpenRate(EnumNamed resourceNamedID)
        {
            // Reads the resource's WorkOpenRate from BaseInfo. It is 0 with no BaseInfo or no
            // record, which makes GetResourceBaseOutput 0 as well.
            if (this.BaseInfo != null)
            {
                CityResourceInfo resource = this.BaseInfo.GetResource(resourceNamedID);
                if (resource != null) return resource.WorkOpenRate;
            }
            return 0;
        }

        /// <summary>
        /// 资源产量科技加成比率
        /// </summary>
        private int GetResourceProduceTechAddRate(ResourceInfo resourceItem)
        {
            // Looks up the technology named by the resource's OutputAddNamedID and asks it for its
            // percent for this city and resource. With no such technology the rate is 0.
            if (resourceItem != null)
            {
                EmperorTechnologyInfo technology = Emperor.GetTechnology(resourceItem.OutputAddNamedID);
                if (technology != null) return technology.GetAddNum(this, resourceItem.NamedID);
            }
            return 0;
        }

        /// <summary>
        /// 资源产量科技加成比率
        /// </summary>
        private int GetResourceProduceTechAddRate(EnumNamed resourceNamedID)
        {
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return GetResourceProduceTechAddRate(resourceItem);
        }

        /// <summary>
        /// 粮食资源目前只有军队消耗
        /// </summary>
        private int GetResourceArmyConsume(ResourceInfo resourceItem)
        {
            // Only Food has an upkeep; other resources return 0. Three sources are summed: held
            // soldiers at Pay each plus injured ones at Pay times InjuredSoldierPayRate, soldiers
            // led by recruited generals, and soldiers in the armies ArmyManager lists for this
            // city. For example, 100 soldiers at Pay 2 with 10 injured at rate 0.5 cost 200 + 10 =
            // 210.
            if (resourceItem != null)
            {
                if (resourceItem.NamedID == EnumNamed.Food)
                {
                    double consume = 0;
                    if (HoldedSoldierList != null)
                    {
                        foreach (CitySoldierInfo holded in HoldedSoldierList.Values)
                        {
                            consume += holded.SoldierItem.Pay * holded.Num;
                            consume += holded.SoldierItem.Pay * holded.InjuredNum * ConfigInfo.Instance.InjuredSoldierPayRate;
                        }
                    }
                    if (GeneralList != null)
                    {
                        foreach (GeneralInfo general in GeneralList.Values)
                        {
                            if (general.LeadSoldier != null && general.LeadSoldierNum > 0)
                            {
                                consume += general.LeadSoldier.Pay * general.LeadSoldierNum;
                            }
                        }
                    }
                    // Armies listed by ArmyManager for this city are charged at each lead entry's
                    // ExpectLeadSoldier Pay times Num.
                    ArrayList list = ArmyManager.Instance.GetTranslateArmyList(this);
                    if (list != null && list.Count > 0)
                    {
                        foreach (ArmyInfo army in list)
                        {
                            foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
                            {
                                if (leadInfo.ExpectLeadSoldier != null)
                                {
                                    consume += leadInfo.ExpectLeadSoldier.Pay * leadInfo.Num;
                                }
                            }
                        }
                    }
                    return (int)consume;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// 城防物的维持费
        /// </summary>
        /// <param name="level">城防物等级</param>
        /// <returns></returns>
        private int GetRampartVindicate(int level)
        {
            // Upkeep of the current rampart level. NPC emperors, a missing emperor and a level
            // without a record all pay 0.
            RampartLevelInfo item = RampartLevelInfoManager.Instance.GetItem(level);
            if ( item != null && Emperor != null && !Emperor.IsNPC)
            {
                return  item.Vindicate;
            }
            else
            {
                return 0 ;
            }
        }

        /// <summary>
        /// 粮食资源目前只有军队消耗
        /// </summary>
        private int GetResourceArmyConsume(EnumNamed resourceNamedID)
        {
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return GetResourceArmyConsume(resourceItem);
        }

        /// <summary>
        /// 资源产量城防卫将加成比率
        /// </summary>
        private double GetResourceProduceCityGuardAddRate() 
        {
            // Half of the guard's Interior plus the percent part returned by gem suit effect 310;
            // the flat part is not used. For example, Interior 80 and per 5 give 45. With no guard
            // the rate is 0.
            GeneralInfo general = GetCityGuard();
            if (general != null)
            {
                double interior = general.Interior * 0.5;
                int per = 0;
                int flat = 0;
                general.GetGemSuitEffectAdd(310, "", "", out per, out flat);
                return interior + per;
            }
            return 0;
        }

        /// <summary>
        /// 资源产量城独占地加成比率
        /// </summary>
        private int GetResourceProduceFieldAddRate(ResourceInfo resourceItem)
        {
            // For each occupied field, tests FieldAddTypes.Contains with the field type written as
            // a decimal string. For each hit it adds AddRate from the level table for that field
            // type and level. Fields with no matching level record add nothing.
            if (resourceItem != null)
            {
                int num = 0;
                if (FieldList != null)
                {
                    foreach (CityFieldInfo cityField in FieldList.Values)
                    {
                        if (resourceItem.FieldAddTypes.Contains(((int)cityField.MapField.FieldType).ToString()))
                        {
                            MapFieldLevelInfo level = MapFieldLevelInfoManager.Instance.GetItem(cityField.MapField.FieldType, cityField.MapField.Level);
                            if (level != null)
                            {
                                num += level.AddRate;
                            }
                        }
                    }
                }
                return num;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 资源产量城独占地加成比率
        /// </summary>
        private int GetResourceProduceFieldAddRate(EnumNamed resourceNamedID)
        {
            // A name the manager does not know resolves to null and returns 0.
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return GetResourceProduceFieldAddRate(resourceItem);
        }

        /// <summary>
        /// 取得战盟ＩＤ
        /// </summary>
        /// <returns></returns>
        private int GetGuildID()
        {
            // Returns the ID of the guild named by Emperor.League. Returns -1 when there is no
            // emperor, the league is empty, or no such guild exists.
            if (Emperor != null && Emperor.League != "")
            {
                Guild guild = Singleton<GuildTable>.Instance.GetGuild(Emperor.League);
                if (guild != null)
                {
                    return guild.Id;
                }
            }
            return -1;
        }


        /// <summary>
        /// 获取当前地块信息
        /// </summary>
        /// <returns></returns>
        private MapFieldInfo GetMapFieldInfo()
        {
            // Position must resolve to a map tile, because callers read Area from the result
            // directly.
            return MapManager.Instance.GetField(this.Position);
        }

        /// <summary>
        /// 获取同地区的战力据点数量
        /// </summary>
        /// <returns></returns>
        public int GetStrongPointCnt()
        {
            // Counts the strong points the city's guild owns in the same area as the city's map
            // tile. The manager returns them grouped by area, and this method reads the group for
            // this tile's area. The build-time methods use this count for a 15 percent cut at 2 or
            // more, and the research and training methods use it at exactly 3.
            Dictionary<string, Dictionary<int, StrongPointInfo>> dicGuildOwnerPointArea = new Dictionary<string, Dictionary<int, StrongPointInfo>>();
            dicGuildOwnerPointArea = StrongPointManager.Instance.GetGuildOwnerPointListByArea(GetGuildID());
            if (dicGuildOwnerPointArea.ContainsKey(GetMapFieldInfo().Area))
            {
                return dicGuildOwnerPointArea[GetMapFieldInfo().Area].Count;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// 资源产量至宝加成比率
        /// </summary>
        private int GetResourceProduceCimeliaAddRate(EnumNamed resourceNamedID)
        {
            // The emperor's cumulative production effect for the resource, minus theurgy effect 51
            // for this city, plus 2 per strong point the guild owns anywhere. The two branches
            // differ only in that last term, which is 0 when the guild owns none. For example, 10
            // - 4 + 3*2 = 12.
            int strongPointCnt = 0;
            strongPointCnt = StrongPointManager.Instance.GetGuildOwnerPointList(GetGuildID()).Count;
            if (strongPointCnt == 0) 
            { 
                return Emperor.GetCumulateEffect_ProduceAdd(resourceNamedID) -
                    TheurgyManager.Instance.GetTheurgyEffect(51, this.CityID); 
            }
            else
            {
                return Emperor.GetCumulateEffect_ProduceAdd(resourceNamedID) -
                    TheurgyManager.Instance.GetTheurgyEffect(51, this.CityID) + (strongPointCnt * 2); 
            }
        }

        /// <summary>
        /// 资源产量信息
        /// </summary>
        public ResourceProduceInfo GetResourceProduceInfo()
        {
            // Collects the figures describing this city's resource production into one
            // ResourceProduceInfo. The multiplier x starts at 1 and is scaled by
            // NewBuffResourceSpeedRate percent for new players. It then grows by a tenth when the
            // guard has TransformWorkTimes 2 and ProfessionType 2; a rate of 150 gives 1.5, then
            // 1.65. Only the four ProduceAbility figures are multiplied by x.
            ResourceProduceInfo produceInfo = new ResourceProduceInfo();
            float x = 1;
            if (Emperor.PlayerStatus == EnumPlayerStatus.New)
            {
                x *= (float)(ConfigInfo.Instance.NewBuffResourceSpeedRate / 100d);
            }
            GeneralInfo general = GetCityGuard();
            if (general != null && general.TransformWorkTimes == 2 && general.ProfessionType == 2)
            {
                x += (x / 10);
            }
            //Food
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Food);
            // ResourceInfoManager must know Food, Wood, Stone and Iron, because NamedID is read
            // from each lookup.
            produceInfo.FoodProduceAbility = (int)(GetResourceProduceAbility(resourceItem) * x);
            produceInfo.FoodOpenRate = GetResourceProduceOpenRate(resourceItem.NamedID);
            produceInfo.FoodMaxPopulation = this.GetResourceWorkMaxPopulation(resourceItem);
            //Wood
            resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Wood);
            produceInfo.WoodProduceAbility = (int)(GetResourceProduceAbility(resourceItem) * x);
            produceInfo.WoodOpenRate = GetResourceProduceOpenRate(resourceItem.NamedID);
            produceInfo.WoodMaxPopulation = this.GetResourceWorkMaxPopulation(resourceItem);
            //Stone
            resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Stone);
            produceInfo.StoneProduceAbility = (int)(GetResourceProduceAbility(resourceItem)*x);
            produceInfo.StoneOpenRate = GetResourceProduceOpenRate(resourceItem.NamedID);
            produceInfo.StoneMaxPopulation = this.GetResourceWorkMaxPopulation(resourceItem);
            //Iron
            resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Iron);
            produceInfo.IronProduceAbility = (int)(GetResourceProduceAbility(resourceItem)*x);
            produceInfo.IronOpenRate = GetResourceProduceOpenRate(resourceItem.NamedID);
            produceInfo.IronMaxPopulation = this.GetResourceWorkMaxPopulation(resourceItem);

            // Subtracts the four NeedPopulation values exposed by produceInfo and
            // BuildNeedPopulation from Population.
            if (BaseInfo != null)
                produceInfo.IdlePopulation = (int)BaseInfo.Population - produceInfo.FoodNeedPopulation - produceInfo.WoodNeedPopulation - produceInfo.StoneNeedPopulation - produceInfo.IronNeedPopulation - BuildNeedPopulation;
            else
                produceInfo.IdlePopulation = 0;
            produceInfo.GeneralAddRate = GetResourceProduceCityGuardAddRate(); //城防卫将加成比率

            // The second pass fills the modifiers for each resource: the configured natural gain,
            // technology percent, army upkeep as a negative amount, field bonus percent, and the
            // cumulative bonus from GetResourceProduceCimeliaAddRate.
            resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Food);
            produceInfo.FoodNatureAdd = ConfigInfo.Instance.ResourceNatureAdd;
            produceInfo.FoodTechAddRate = GetResourceProduceTechAddRate(resourceItem);
            produceInfo.FoodArmyAdd = -GetResourceArmyConsume(resourceItem);
            produceInfo.FoodFieldAddRate = GetResourceProduceFieldAddRate(resourceItem);
            produceInfo.FoodCimeliaAddRate = GetResourceProduceCimeliaAddRate(resourceItem.NamedID);

            resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Wood);
            produceInfo.WoodNatureAdd = ConfigInfo.Instance.ResourceNatureAdd;
            produceInfo.WoodTechAddRate = GetResourceProduceTechAddRate(resourceItem);
            produceInfo.WoodArmyAdd = -GetResourceArmyConsume(resourceItem);
            produceInfo.WoodFieldAddRate = GetResourceProduceFieldAddRate(resourceItem);
            produceInfo.WoodCimeliaAddRate = GetResourceProduceCimeliaAddRate(resourceItem.NamedID);

            resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Stone);
            produceInfo.StoneNatureAdd = ConfigInfo.Instance.ResourceNatureAdd;
            produceInfo.StoneTechAddRate = GetResourceProduceTechAddRate(resourceItem);
            produceInfo.StoneArmyAdd = -GetResourceArmyConsume(resourceItem);
            // StoneArmyAdd receives the negated upkeep of the current RampartLevel. BaseInfo must
            // be set at this point.
            produceInfo.StoneArmyAdd = -GetRampartVindicate(this.BaseInfo.RampartLevel);
            produceInfo.StoneFieldAddRate = GetResourceProduceFieldAddRate(resourceItem);
            produceInfo.StoneCimeliaAddRate = GetResourceProduceCimeliaAddRate(resourceItem.NamedID);

            resourceItem = ResourceInfoManager.Instance.GetResourceInfo(EnumNamed.Iron);
            produceInfo.IronNatureAdd = ConfigInfo.Instance.ResourceNatureAdd;
            produceInfo.IronTechAddRate = GetResourceProduceTechAddRate(resourceItem);
            produceInfo.IronArmyAdd = -GetResourceArmyConsume(resourceItem);
            produceInfo.IronFieldAddRate = GetResourceProduceFieldAddRate(resourceItem);
            produceInfo.IronCimeliaAddRate = GetResourceProduceCimeliaAddRate(resourceItem.NamedID);

            return produceInfo;
        }

        /// <summary>
        /// 资源基础产量
        /// </summary>
        public int GetResourceBaseOutput(EnumNamed resourceNamedID)
        {
            // Output is capacity times the open rate percent times a staffing factor capped at 1.
            // The factor (work need + idle) / work need equals (Population - BuildNeedPopulation)
            // / WorkNeedPopulation. For example, capacity 1000, open rate 80, Population 4000,
            // work need 3000 and building need 1500 give a factor of 2500/3000 and an output of
            // 800 * 0.833 = 666.
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            int output = this.GetResourceProduceAbility(resourceItem);
            int openRate = this.GetResourceProduceOpenRate(resourceNamedID);

            int workNeedPopulation = WorkNeedPopulation;
            int workIdlePopulation = 0;
            if (BaseInfo != null)
                workIdlePopulation = (int)BaseInfo.Population - workNeedPopulation - BuildNeedPopulation;
            int workAllPopulation = workNeedPopulation + workIdlePopulation;
            double workOutputRate = ((double)workAllPopulation / (double)workNeedPopulation);
            if (workOutputRate > 1) workOutputRate = 1;

            // The integer division by 100 happens before the staffing factor, so the open-rate
            // step truncates first.
            return (int)(output * openRate / 100 * workOutputRate);
        }
        #endregion

        #region 资源储存
        /// <summary>
        /// 资源库存上限
        /// </summary>
        public int GetResourceUpperLimit(ResourceInfo resourceItem)
        {
            // Natural limit plus UpperLimit of each matching resource building's level, then the
            // storage technology percent applied to the whole sum. For example, 5000 + 20000 at 20
            // percent gives 30000. The technology bonus is skipped when ResourceBuildList or
            // resourceItem is null.
            long upperLimit = ConfigInfo.Instance.ResourceNatureUpperLimit;
            if (ResourceBuildList != null)
            {
                if (resourceItem != null)
                {
                    foreach (CityResourceBuildInfo build in ResourceBuildList.Values)
                    {
                        if (build.BuildItem.NamedID == resourceItem.YieldNamedID)
                        {
                            ResourceBuildLevelInfo level = (ResourceBuildLevelInfo)build.BuildItem.GetLevelInfo(build.Level);
                            if (level != null) upperLimit += level.UpperLimit;
                        }
                    }
                    EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.StorageTech);
                    if (technology != null) upperLimit += upperLimit * technology.GetAddNum(this, EnumNamed.None) / 100L;
                }
            }
            return (int)upperLimit;
        }

        /// <summary>
        /// 资源库存上限
        /// </summary>
        public int GetResourceUpperLimit(EnumNamed resourceNamedID)
        {
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return this.GetResourceUpperLimit(resourceItem);
        }
        #endregion

        #region 金库仓储
        /// <summary>
        /// 金库单间仓储量
        /// </summary>
        public int GetDepotOneSpace(CityManageBuildInfo depot)
        {
            // Only Depot buildings count. Capacity is the level's SupperNumber, raised first by
            // the storage technology percent and then by the sum of two VIP effect values. Each
            // step applies to the already-raised figure with integer division; for example, 1000
            // with tech 20 gives 1200, and VIP 10 then gives 1320.
            if (depot != null && depot.BuildItem.NamedID == EnumNamed.Depot)
            {
                int space = 0;
                ManageBuildLevelInfo depotLevel = (ManageBuildLevelInfo)depot.BuildItem.GetLevelInfo(depot.Level);
                if (depotLevel != null) space += depotLevel.SupperNumber;
                EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.StorageTech);
                if (technology != null) space += space * technology.GetAddNum(this, EnumNamed.None) / 100;
                int num = 0;
                if (Emperor != null)
                {
                    num = Emperor.GetCumulateEffect_VipAdd(1, 7);
                    num += Emperor.GetCumulateEffect_VipAdd(3, 7);
                }
                space += space * num / 100;
                return space;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 金库单间仓储量
        /// </summary>
        public int GetDepotOneSpace(int pos)
        {
            if (ManageBuildList != null)
            {
                // An empty position gives null, which the other overload turns into 0.
                CityManageBuildInfo depot = (CityManageBuildInfo)ManageBuildList[pos];
                return this.GetDepotOneSpace(depot);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 金库全部仓储量
        /// </summary>
        public int DepotTotalSpace
        {
            get
            {
                // Adds the single-depot space of every Depot in ManageBuildList.
                if (this.ManageBuildList != null)
                {
                    int space = 0;
                    foreach (CityManageBuildInfo build in this.ManageBuildList.Values)
                    {
                        if (build.BuildItem.NamedID == EnumNamed.Depot)
                        {
                            space += this.GetDepotOneSpace(build);
                        }
                    }
                    return space;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 资源库藏量
        /// </summary>
        public int GetResourceDepotSaved(ResourceInfo resourceItem)
        {
            // The protected amount is total depot space times the resource's SaveRate percent,
            // capped by the amount of that resource actually held. For example, space 4000 at 25
            // percent gives 1000, but only 600 if 600 are in stock. No rate record or no depot
            // space gives 0.
            if (resourceItem == null)
            {
                return 0;
            }
            else
            {
                DepotSaveRateInfo rateInfo = this.GetDepotSaveRateInfo(resourceItem.NamedID);
                int total = this.DepotTotalSpace;
                if (rateInfo == null ||
                    total == 0)
                {
                    return 0;
                }
                else
                {
                    int space = total * rateInfo.SaveRate / 100;
                    int num = 0;
                    if (BaseInfo != null)
                    {
                        CityResourceInfo resource = BaseInfo.GetResource(resourceItem.NamedID);
                        if (resource != null) num = (int)resource.Num;
                    }
                    if (space > num) space = num;
                    return space;
                }
            }
        }

        /// <summary>
        /// 资源库藏量
        /// </summary>
        public int GetResourceDepotSaved(EnumNamed resourceNamedID)
        {
            ResourceInfo resourceItem = ResourceInfoManager.Instance.GetResourceInfo(resourceNamedID);
            return this.GetResourceDepotSaved(resourceItem);
        }
        #endregion

        #region 建造配置
        /// <summary>
        /// 城建设花费时间
        /// </summary>
        public TimeSpendInfo GetOfficialBuildTimeSpend(int level, int doubleNum)
        {
            // Converts the level's duration to milliseconds (the variable is named seconds but
            // holds milliseconds) and applies these steps in order. It divides by 1 plus the
            // fortification tech percent plus the guard bonus, then by doubleNum, then by
            // BuildSpeedRate. New players get the NewBuffBuildSpeedRate percent, two or more area
            // strong points give a 15 percent cut, and the result is floored at 1000 ms.
            OfficialLevelInfo item = OfficialLevelInfoManager.Instance.GetItem(level);
            if (item != null)
            {
                TimeSpendInfo spend = item.BuildSpend;

                long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
                double add1 = 0;
                EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.FortificationTech);
                if (technology != null) add1 = (double)technology.GetAddNum(this, EnumNamed.None) / 100d;
                // 卫将
                double add2 = 0;
                // The guard bonus is Interior * 0.5 percent plus the percent part of gem suit
                // effect 311. Interior 60 with per 4 gives 0.34. With 20 percent tech the divisor
                // is 1.54, so 100000 ms becomes 64935.
                GeneralInfo generalItem = GetCityGuard();
                if (generalItem != null)
                {
                    add2 = generalItem.Interior * 0.5 / 100;
                    int per = 0;
                    int flat = 0;
                    generalItem.GetGemSuitEffectAdd(311, "", "", out per, out flat);
                    add2 += per / 100d;
                }
                if ((1d + add1 + add2) != 0) seconds = (int)((double)seconds / (1d + add1 + add2));
                // A doubleNum of 0 skips this step; a doubleNum of 2 halves the time.
                if (doubleNum != 0) seconds = seconds / doubleNum;
                seconds = (int)(seconds / ConfigInfo.Instance.BuildSpeedRate);

                //新手福利：建设时间按配置的比率缩短
                if (Emperor.PlayerStatus == EnumPlayerStatus.New)
                {
                    seconds = (int)(seconds / (ConfigInfo.Instance.NewBuffBuildSpeedRate / 100d));
                }

                // For example, 64935 ms becomes 55194 after the 15 percent cut.
                if (this.GetStrongPointCnt() >= 2)
                {
                    seconds = (long)(seconds - seconds * 0.15);
                }                
                
                // Once a level record exists, the result is never shorter than one second.
                if (seconds < 1000) seconds = 1000;

                spend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
                return spend;
            }
            else
            {
                // A level without a record returns an empty TimeSpendInfo instead of the
                // one-second floor.
                return new TimeSpendInfo();
            }
        }

        /// <summary>
        /// 城建设取消花费时间
        /// </summary>
        /// <param name="level">建造到级数</param>
        public TimeSpendInfo GetOfficialBackoutTimeSpend(int level)
        {
            // Cancelling takes half the time of building the same level at doubleNum 1, with the
            // same one-second floor; 55194 ms becomes 27597.
            TimeSpendInfo spend = this.GetOfficialBuildTimeSpend(level, 1);
            long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
            bool isLoginUserMode = false;

            seconds /= 2;
            if (seconds < 1000) seconds = 1000;
            return TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
        }

        /// <summary>
        /// 城墙建设花费时间
        /// </summary>
        public TimeSpendInfo GetRampartBuildTimeSpend(int level, int doubleNum)
        {
            // Same steps and modifiers as GetOfficialBuildTimeSpend, with the base duration taken
            // from the rampart level table.
            RampartLevelInfo item = RampartLevelInfoManager.Instance.GetItem(level);
            if (item != null)
            {
                TimeSpendInfo spend = item.BuildSpend;

                long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
                double add1 = 0;
                EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.FortificationTech);
                if (technology != null) add1 = (double)technology.GetAddNum(this, EnumNamed.None) / 100d;
                // 卫将
                double add2 = 0;
                GeneralInfo generalItem = GetCityGuard();
                if (generalItem != null)
                {
                    add2 = generalItem.Interior * 0.5 / 100;
                    int per = 0;
                    int flat = 0;
                    generalItem.GetGemSuitEffectAdd(311, "", "", out per, out flat);
                    add2 += per / 100d;
                }
                if ((1d + add1 + add2) != 0) seconds = (int)((double)seconds / (1d + add1 + add2));
                if (doubleNum != 0) seconds = seconds / doubleNum;
                seconds = (int)(seconds / ConfigInfo.Instance.BuildSpeedRate);

                //新手福利：建设时间按配置的比率缩短
                if (Emperor.PlayerStatus == EnumPlayerStatus.New)
                {
                    seconds = (int)(seconds / (ConfigInfo.Instance.NewBuffBuildSpeedRate / 100d));
                }
                if (this.GetStrongPointCnt() >= 2)
                {
                    seconds = (long)(seconds - seconds * 0.15);
                }                
                if (seconds < 1000) seconds = 1000;

                spend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
                return spend;
            }
            else
            {
                return new TimeSpendInfo();
            }
        }

        /// <summary>
        /// 城墙建设取消花费时间
        /// </summary>
        /// <param name="level">建造到级数</param>
        public TimeSpendInfo GetRampartBackoutTimeSpend(int level)
        {
            // Half of the rampart build time at doubleNum 1, never under 1000 ms.
            TimeSpendInfo spend = this.GetRampartBuildTimeSpend(level,1);
            long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
            bool isLoginUserMode = false;

            seconds /= 2;
            if (seconds < 1000) seconds = 1000;
            return TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
        }

        /// <summary>
        /// 内政建筑建设花费时间
        /// </summary>
        public TimeSpendInfo GetGeneralBuildTimeSpend(BuildItemInfo buildItem, int level, int doubleNum)
        {
            // Same steps for any building item's level. buildItem must not be null; a missing
            // level gives an empty TimeSpendInfo.
            BuildLevelInfoBase levelItem = buildItem.GetLevelInfo(level);
            if (levelItem != null)
            {
                TimeSpendInfo spend = levelItem.BuildSpend;

                long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
                double add1 = 0;
                EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.FortificationTech);
                if (technology != null) add1 = (double)technology.GetAddNum(this, EnumNamed.None) / 100d;
                // 卫将
                double add2 = 0;
                GeneralInfo generalItem = GetCityGuard();
                if (generalItem != null)
                {
                    add2 = generalItem.Interior * 0.5 / 100;
                    int per = 0;
                    int flat = 0;
                    generalItem.GetGemSuitEffectAdd(311, "", "", out per, out flat);
                    add2 += per / 100d;
                }
                if ((1d + add1 + add2) != 0) seconds = (int)((double)seconds / (1d + add1 + add2));
                if (doubleNum != 0) seconds = seconds / doubleNum;
                seconds = (int)(seconds / ConfigInfo.Instance.BuildSpeedRate);

                //新手福利：建设时间按配置的比率缩短
                if (Emperor.PlayerStatus == EnumPlayerStatus.New)
                {
                    seconds = (int)(seconds / (ConfigInfo.Instance.NewBuffBuildSpeedRate / 100d));
                }
                if (this.GetStrongPointCnt() >= 2)
                {
                    seconds = (long)(seconds - seconds * 0.15);
                }

                if (seconds < 1000) seconds = 1000;
                
                spend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
                return spend;
            }
            else
            {
                return new TimeSpendInfo();
            }
        }

        /// <summary>
        /// 内政建筑建设取消花费时间
        /// </summary>
        /// <param name="level">建造到级数</param>
        public TimeSpendInfo GetGeneralBackoutTimeSpend(BuildItemInfo buildItem, int level)
        {
            // Half of the building's build time at doubleNum 1, floored at 1000 ms.
            TimeSpendInfo spend = this.GetGeneralBuildTimeSpend(buildItem, level, 1);
            long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
            bool isLoginUserMode = false;

            seconds /= 2;
            if (seconds < 1000) seconds = 1000;
            return TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
        }
        #endregion

        #region 研究配置
        /// <summary>
        /// 科研建设花费时间
        /// </summary>
        public TimeSpendInfo GetTechnologyResearchTimeSpend(TechnologyInfo techItem, int level, int doubleNum)
        {
            // Research uses the guard's Brains in place of Interior and has no technology or
            // new-player factor. The strong point cut applies only when exactly three strong
            // points lie in the city's area. Brains 80 gives a divisor of 1.4, so 70000 ms becomes
            // 50000 before the speed rate.
            TechnologyLevelInfo levelItem = techItem.GetLevelInfo(level);
            if (levelItem != null)
            {
                TimeSpendInfo spend = levelItem.BuildSpend;

                long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
                double add1 = 0;
                // 军师
                GeneralInfo generalItem = GetCityGuard();
                if (generalItem != null)
                {
                    add1 = generalItem.Brains * 0.5 / 100;
                }
                if ((1d + add1) != 0) seconds = (int)((double)seconds / (1d + add1));
                if (doubleNum != 0) seconds = seconds / doubleNum;
                seconds = (int)(seconds / ConfigInfo.Instance.BuildSpeedRate);
                if (this.GetStrongPointCnt() == 3)
                {
                    seconds = (long)(seconds - seconds * 0.15);
                }                
                if (seconds < 1000) seconds = 1000;

                spend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
                return spend;
            }
            else
            {
                return new TimeSpendInfo();
            }
        }

        /// <summary>
        /// 研究取消返回比率
        /// </summary>
        /// <param name="startTime">章程开始时间</param>
        /// <param name="spendTs">升级Spend(可调用TechnologyInfo.GetLevelInfo(upLevel).BuildSpend获得)</param>
        /// <param name="calcTime">计算时间</param>
        /// <returns>返回值 0-1 1表示全额返回 0.3333表示32.33%返回</returns>
        public double GetCancelBackRate_old(DateTime startTime, TimeSpendInfo spendTs, DateTime calcTime)
        {
            // The refund falls linearly from 1 at the start to 1/3 at the end of the spend: rate =
            // 1 - elapsed/total * 2/3. For example, 30 of 90 minutes elapsed gives 1 - 1/3 * 2/3 =
            // 0.778. Zero or negative elapsed time refunds in full, while elapsed time past the
            // total, or a zero-length spend, gives 1/3.
            long spMillisecons = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spendTs);
            if (spMillisecons > 0)
            {
                //取与开始时间差
                int passMs = (int)(calcTime - startTime).TotalMilliseconds;
                if (passMs > 0)
                {
                    if (passMs < spMillisecons)
                    {
                        // 升级比率
                        return 1 - passMs * 1.0 / spMillisecons  * (1.0-1.0/3.0);
                    }
                    else
                    {
                        return 1.0 / 3.0;
                    }
                }
                else
                {
                    //0则全返
                    return 1.0;
                }

            }
            else
            {
                return 1.0 / 3.0;
            }
        }

        public double GetCancelBackRate()
        {
            // A fixed one-third refund, whatever the elapsed time.
            return 1.0 / 3.0;
        }

        /// <summary>
        /// 科研排队名额
        /// </summary>
        public int GetResearchSequenceNum()
        {
            // The research slot count comes from configuration alone; no city state changes it.
            int num = ConfigInfo.Instance.ResearchSequenceDefaultNum;
            return num;
        }
        #endregion

        #region 兵营配置
        /// <summary>
        /// 兵营征召排队名额
        /// </summary>
        public int GetRecruitSequenceNum(CityManageBuildInfo barrack)
        {
            // Each barracks trains one batch at a time, whatever its level.
            return 1;
        }

        /// <summary>
        /// 兵营等待征召排队名额(超级教练场)
        /// </summary>
        public int GetRecruitWaitSequenceNum(CityManageBuildInfo barrack)
        {
            // Waiting slots are the barracks level's SupperAmout minus the one running slot, never
            // below 0. SupperAmout 4 gives 3 waiting slots; a missing level record gives 0.
            ManageBuildLevelInfo level = (ManageBuildLevelInfo)barrack.BuildItem.GetLevelInfo(barrack.Level);
            if (level != null)
            {
                int num = level.SupperAmout;
                return Math.Max(num - 1, 0);
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region 城防物配置

        /// <summary>
        /// 城防物建造排队名额
        /// </summary>
        public int GetDefenceBuildSequenceNum()
        {
            // Running slots for defence builds come only from configuration.
            int num = ConfigInfo.Instance.DefenceBuildSequenceDefaultNum;
            return num;
        }

        /// <summary>
        /// 城防物建造等待名额
        /// </summary>
        public int GetDefenceBuildWaitSequenceNum()
        {
            // Waiting slots for defence builds come only from configuration.
            int num = ConfigInfo.Instance.DefenceBuildWaitSequenceDefaultNum;
            return num;
        }

        /// <summary>
        /// 城防物建造花费时间
        /// </summary>
        public TimeSpendInfo GetDefenceBuildTimeSpend(DefenceInfo defenceItem, int doubleNum)
        {
            // Uses the fortification tech and half the guard's Interior as percent, with no gem,
            // new-player or strong point terms. It floors at 0 instead of 1000 ms.
            TimeSpendInfo spend = defenceItem.BuildSpend;

            long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
            double add1 = 0;
            EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.FortificationTech);
            if (technology != null) add1 = (double)technology.GetAddNum(this, EnumNamed.None) / 100d;
            // 卫将
            double add2 = 0;
            GeneralInfo generalItem = GetCityGuard();
            if (generalItem != null) add2 = generalItem.Interior * 0.5 / 100;
            if ((1d + add1 + add2) != 0) seconds = (long)((double)seconds / (1d + add1 + add2));
            if (doubleNum != 0) seconds = seconds / doubleNum;
            seconds = (long)(seconds / ConfigInfo.Instance.BuildSpeedRate);

            if (seconds < 0) seconds = 0;

            spend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
            return spend;
        }
        #endregion
        #region 兵种训练配置
        /// <summary>
        /// 兵种训练花费时间
        /// </summary>
        public TimeSpendInfo GetSoldierTrainTimeSpend(SoldierInfo soldierItem, int doubleNum,CityManageBuildInfo barrack)
        {
            // Starts from the soldier's train time. An emperor at league level 5 or higher first
            // loses 20 percent of it times GetEmperorLeagueBuffRate. The time is then divided by 1
            // plus the barracks SupperNumber percent, the training tech percent, and half the
            // guard's Force as percent, then by doubleNum and BuildSpeedRate.
            TimeSpendInfo spend = soldierItem.TrainSpend;

            long seconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend);
            if (this.Emperor != null && this.Emperor.GetLeaguelevel() >= 5)
            {
                seconds = seconds - (long)(seconds * 0.2 * Emperor.GetEmperorLeagueBuffRate());
            }
            double add1 = 0;
            if (barrack != null)
            {
                ManageBuildLevelInfo barrackLevel = (ManageBuildLevelInfo)barrack.BuildItem.GetLevelInfo(barrack.Level);
                if (barrackLevel != null) add1 = barrackLevel.SupperNumber / 100d;
            }
            double add2 = 0;
            EmperorTechnologyInfo technology = Emperor.GetTechnology(EnumNamed.TrainingTech);
            if (technology != null) add2 = (double)technology.GetAddNum(this, EnumNamed.None) / 100d;
            // 卫将
            double add3 = 0;
            GeneralInfo generalItem = GetCityGuard();
            if (generalItem != null) add3 = generalItem.Force * 0.5 / 100;

            // For example, 60000 ms with SupperNumber 20, tech 10 and Force 40 gives a divisor of
            // 1.5, so the time becomes 40000 ms.
            if ((1d + add1 + add2 + add3) != 0) seconds = (long)((double)seconds / (1d + add1 + add2 + add3));
            if (doubleNum != 0) seconds = seconds / doubleNum;
            seconds = (long)(seconds / ConfigInfo.Instance.BuildSpeedRate);
            // When the city's area holds exactly three guild strong points, the cut grows with the
            // guild's total count: 5 percent per started group of three. A total of 3 gives 5
            // percent, and 4 to 6 give 10 percent.
            if (this.GetStrongPointCnt() == 3)
            {
                int strongPointCnt = StrongPointManager.Instance.GetGuildOwnerPointList(this.GetGuildID()).Count;
                seconds = (long)(seconds - (seconds * ((strongPointCnt - 1) / 3 + 1) * 0.05));
            }
            // An official position of grade 15 or higher removes a further 25 percent.
            if (Emperor != null && Emperor.OfficialPos != null && Emperor.OfficialPos.Grade >= 15)
            {
                seconds = seconds - (long)(seconds * 0.25);
            }

            //将限制提到0
            if (seconds < 0) seconds = 0;

            spend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(seconds);
            return spend;
        }
        #endregion

        #region 城墙信息
        /// <summary>
        /// 城池耐久度
        /// </summary>
        public int GetRampartSpace()
        {
            //查找城墙等级
            RampartLevelInfo item = RampartLevelInfoManager.Instance.GetItem(BaseInfo.RampartLevel);
            // Capacity is the rampart level's DefenceSpace, raised by the sum of two VIP effect
            // values in percent and lowered by the rampart theurgy reduction in percent. Both
            // percentages apply to the base value. For example, 1000 with VIP 20 and theurgy 10
            // gives 1000 + 200 - 100 = 1100. BaseInfo must be set.
            if (item != null)
            {
                int upperLimit = 0;
                if (Emperor != null)
                {
                    upperLimit = Emperor.GetCumulateEffect_VipAdd(1, 8);
                    upperLimit += Emperor.GetCumulateEffect_VipAdd(3, 6);
                }
                //神迹 城墙耐久减少影响
                int theurgy = 0;
                if (Emperor != null)
                {
                    theurgy = TheurgyManager.Instance.GetRampartTheurgyReduce(Emperor.UserID);
                }
                return item.DefenceSpace + item.DefenceSpace * upperLimit / 100 - theurgy * item.DefenceSpace / 100;
            }
            else return 0;
        }

        /// <summary>
        /// 已占用城池耐久度
        /// </summary>
        public int GetUsedRampartSpace()
        {
            // Used space is Space times count for every held defence plus every defence still
            // queued, so queued builds already take up room.
            if (this.DefenceBuildingList != null)
            {
                int num = 0;
                foreach (CityDefenceInfo holded in this.HoldedDefenceList.Values)
                {
                    num += holded.DefenceItem.Space * holded.Num;
                }
                foreach (CityDefenceBuildInfo build in this.DefenceBuildingList)
                {
                    num += build.DefenceItem.Space * build.BuildNum;
                }
                return num;
            }
            else
            {
                return 0;
            }
        }
        #endregion
        /// <summary>
        /// 获得城墙耐久度及其他计算
        /// </summary>
        /// <returns></returns>
        public int GetRampartEndure()
        {
            return this.Endurance;
        }

        /// <summary>
        /// 通过神迹对城墙耐久度逐日处理
        /// </summary>
        /// <returns></returns>
        public int AddTheurgyToWall()
        {
            // Returns Endurance reduced by the percent from theurgy effect 55 for this city; for
            // example, 800 at 5 percent gives 760. The result is only returned, and Endurance is
            // not written.
            if (this.Endurance != 0)
            {
                return this.Endurance - (this.Endurance * TheurgyManager.Instance.GetTheurgyEffect(55, this.CityID)) / 100;
            }
            else
            {
                return 0;
            }
        }

        #region 建设排队名额
        /// <summary>
        /// 建设排队名额
        /// </summary>
        public int GetBuildSequenceNum()
        {
            // Adds the emperor's cumulative build-sequence effect to the configured default. Any
            // effect above 3 is raised to 5, so the result jumps from default+3 to default+5 and
            // default+4 never occurs. For example, a default of 2 and an effect of 4 give 7.
            int num = ConfigInfo.Instance.BuildSequenceDefaultNum;
            int oper = Emperor.GetCumulateEffect_BuildSequence();
            if (oper > 3)
            {
                oper = 5;
            }
            num += oper;
            return num;
        }
        #endregion

        #region 已使用的人口
        /// <summary>
        /// 出征或在城内带兵的将领使用的人口
        /// </summary>
        /// <returns></returns>
        public int GetUsedSoldierPopulation()
        {
            // Population used by soldiers that recruited generals lead: LeadSoldierNum times the
            // soldier type's Population. Held soldiers not assigned to a general are not counted
            // here.
            int n = 0;
            if (GeneralList != null)
            {
                foreach (GeneralInfo general in GeneralList.Values)
                { 
                    n += general.LeadSoldierNum * (general.LeadSoldier != null ? general.LeadSoldier.Population : 0);
                }
            }
            return n;
        }
        #endregion

        #region 城池ID
        // 获取最大CityID
        private static int _maxCityID = 0;
        /// <summary>
        /// 设置最大CityID
        /// </summary>
        public static void SetMaxCityID(int cityID)
        {
            // Static and shared by all cities. Keeps the largest ID seen and ignores smaller ones,
            // so the stored value only grows.
            if (_maxCityID < cityID) _maxCityID = cityID;
        }

        /// <summary>
        /// 获取最大CityID
        /// </summary>
        public static int GetMaxCityID()
        {
            return _maxCityID;
        }
        #endregion

        #region  防卫战专属的部分
        #region 卫将经验
        /// <summary>
        /// 计算卫将经验
        /// </summary>
        /// <param name="dtCalcTime"></param>
        /// <returns></returns>
        public int CalcCityGuardExp(DateTime dtCalcTime)
        {
            // Accrues guard experience for the time since the later of LastSaveCityGuardExpTime
            // and the player's LoginTime, so time before the current login is never counted. The
            // player must be found in PlayerManager; otherwise 0 is returned and the save time
            // does not move.
            GeneralInfo general = this.GetCityGuard();
            if (general != null)
            {
                DateTime lastSaveTime = this.LastSaveCityGuardExpTime;
                if (Emperor != null)
                {
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(Emperor.UserID);
                    if (player != null)
                    {
                        if (lastSaveTime < player.LoginTime) lastSaveTime = player.LoginTime;
                        if (dtCalcTime > lastSaveTime)
                        {

                            TimeSpan ts = dtCalcTime - lastSaveTime;
                            // The save time moves to dtCalcTime before the level cap is checked,
                            // so a capped guard still uses up the interval.
                            this.LastSaveCityGuardExpTime = dtCalcTime;

                            // The hourly rate is Level squared * 200 / (20 + Level / 2), with
                            // Level halved by integer division. Level 40 gives 1600*200/40 = 8000
                            // per hour, so 30 minutes yield 4000.
                            double currentExp = Math.Pow(general.Level, 2) * 200.0d / (20 + general.Level / 2) / 60d / 60d * ts.TotalSeconds;
                            int newExp = (int)currentExp;
                            //到达等级上限的卫将不再增加经验
                            if (general.Level == 100 && general.Name != "_" + player.LoginName || general.Level == 120 && general.TransformWorkTimes == 2) newExp = 0;
                            // The check above zeroes the gain at level 100, unless the guard is
                            // the emperor's own general named "_" plus the login name. It also
                            // zeroes the gain at level 120 for a guard with TransformWorkTimes 2.
                            general.CurrExp += newExp;

                            return newExp;
                        }
                    }
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// 建造完成给予卫将经验
        /// </summary>
        /// <param name="buildLevel">目标等级</param>
        /// <returns></returns>
        public int GetCityGuardBuildFindishExp(int buildLevel)
        {
            // Only guards below level 100 get experience. A target of 10 gives 21 squared times 4
            // = 1764. A level 25 guard receives all of it; a level 15 guard loses (21-15)/10 = 60
            // percent and gets 705. The loss is capped at 70 percent, and new-player scaling is
            // applied before it.
            GeneralInfo general = this.GetCityGuard();
            if (general != null && general.Level < 100)
            {
                //公式为 (（2*目标等级+1）*（2*目标等级+1））* 4
                double newExp = Math.Pow(buildLevel * 2 + 1, 2.0d) * 4.0d;
                //新手福利：经验获取量按配置的比率加成
                if (Emperor.PlayerStatus == EnumPlayerStatus.New)
                {
                    newExp = newExp * (ConfigInfo.Instance.NewBuffExperienceSpeedRate / 100d);
                }
                if (buildLevel * 2 + 1 <= general.Level)
                {
                    return (int)newExp;
                }
                else
                {
                    //高于卫将等级则按差值递减，最多减少70%
                    double point = Math.Min((buildLevel * 2 + 1 - general.Level) / 10.0d, 0.7);
                    return (int)(newExp * (1.0d - point));
                }
            }
            else return 0;
        }
        #endregion

        #region 城受侵次数

        /// <summary>
        /// 城受侵记录
        /// </summary>
        public void RecRobbed(DateTime dtRobbedTime)
        {
            // Uses a 24-hour window anchored at its first raid. A raid more than 24 hours after
            // LastRobbedTime starts a new window with count 1; later raids inside the window only
            // increment the count. Raids at hours 0, 10 and 30 give counts 1, 2, then 1, with the
            // anchor moved to hour 30.
            if (this.LastRobbedTime.AddHours(24) < dtRobbedTime)
            {
                this.RobbedCountToday = 1;
                this.LastRobbedTime = dtRobbedTime;
            }
            else
            {
                this.RobbedCountToday++;
            }
        }

        /// <summary>
        /// 城受侵其次
        /// </summary>
        public int GetRobbedCountToday(DateTime dtRobbedTime)
        {
            // Reports 0 once the window has expired, without resetting the stored count.
            if (this.LastRobbedTime.AddHours(24) < dtRobbedTime)
            {
                return 0;
            }
            else { return this.RobbedCountToday; }
        }
        #endregion

        #region 玩家城受侵次数纪录
        //Key=UserID Value={上次被抢掠时间,被抢掠次数}

        /// <summary>
        /// 玩家城受侵记录
        /// </summary>
        public void RecRobbed(int userID, DateTime dtRobbedTime)
        {
            // Same window logic, kept per attacking UserID as a two-element object array of window
            // start and count. A new array is stored each time instead of editing the old one.
            object[] robbedTime = (object[])_robbedList[userID];
            if (robbedTime == null)
            {
                robbedTime = new object[2] { dtRobbedTime, 1 };
            }
            else
            {
                DateTime dt = Convert.ToDateTime(robbedTime[0]);
                int num = (int)robbedTime[1];
                if (dt.AddHours(24) < dtRobbedTime)
                {
                    num = 1;
                    dt = dtRobbedTime;
                }
                else
                {
                    num ++;
                }
                robbedTime = new object[2] { dt, num };
            }
            _robbedList[userID] = robbedTime;
        }

        /// <summary>
        /// 玩家城受侵其次
        /// </summary>
        public int GetRobbedCountToday(int userID, DateTime dtRobbedTime)
        {
            // An unknown attacker or an expired window gives 0.
            object[] robbedTime = (object[])_robbedList[userID];
            if (robbedTime == null) return 0;
            DateTime dt = Convert.ToDateTime(robbedTime[0]);
            int num = (int)robbedTime[1];
            if (dt.AddHours(24) < dtRobbedTime)
            {
                return 0;
            }
            else
            {
                return num;
            }
        }
        #endregion

        #region 建立防卫军
        /// <summary>
        /// 建立防卫军部队
        /// </summary>
        /// <returns></returns>
        public ArmyInfo BuildFamousCityArmy()
        {
            // Builds an idle, resident army at this city from the famous general definitions. This
            // method places the army nowhere, but each lead general is added to GeneralManager.
            // Returns null when no general ends up leading soldiers.
            if (this.FamousCityGeneralList != null)
            {
                ArmyInfo army = new ArmyInfo();
                army.ArmyID = "";
                army.MapPos = this.Position;
                army.City = this;
                army.Task = EnumArmyTask.Idle;
                army.Status = EnumArmyStatus.Residence;
                army.TargetPos = this.Position;
                army.TaskStartTime = FengShenNetwork.Instance.GetTime();
                army.EncampmentTimeSpend = new TimeSpendInfo();
                army.GeneralLeadList = new Hashtable();  // Key=GeneralName,UserID_CityID  Value={GeneralInfo,ExpectLeadSoldier,LossNum,InjuredNum,InjuredRate}
                ArrayList genList = new ArrayList();

                foreach (DictionaryEntry de in this.FamousCityGeneralList)
                {
                    // Each entry's key is the famous general's name. The generated general's name
                    // is suffixed with the city's X_Y position.
                    FamousCityGeneralInfo famousCityGeneral = (FamousCityGeneralInfo)de.Value;
                    FamousGeneralItemInfo famousGeneralItemInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(de.Key.ToString());
                    if (famousGeneralItemInfo != null)
                    {
                        GeneralInfo general = GeneralManager.Instance.GenFamousGeneralInfo(famousGeneralItemInfo);

                        general.Name = general.Name + "_" + this.Position.X.ToString() + "_" + this.Position.Y.ToString();
                        general.MapPos = this.Position;
                        general.State = EnumGeneralStatus.Idle;
                        // When the configured LeadSoldierNum is 0 or less, the count is Command
                        // divided by the soldier's Population using integer division; Command 900
                        // with Population 2 gives 450. Generals with no soldier type or a zero
                        // count are dropped.
                        general.LeadSoldier = SoldierInfoManager.Instance.GetItem(famousCityGeneral.LeadSoldierID);
                        // 带兵符合要求
                        if (general.LeadSoldier != null)
                        {
                            // 设置带兵数
                            if (famousCityGeneral.LeadSoldierNum <= 0)
                            {
                                // 按武力计算带兵数
                                general.LeadSoldierNum = general.Command / general.LeadSoldier.Population;
                            }
                            else
                            {
                                general.LeadSoldierNum = famousCityGeneral.LeadSoldierNum;
                            }
                        }
                        else
                        {
                            general.LeadSoldierNum = 0;
                        }
                        if (general.LeadSoldier != null && general.LeadSoldierNum > 0) genList.Add(general);
                    }
                }
                //根据将领等级进行排序   驻扎军队按等级由小到大排列
                ArrayList sortGenList = new ArrayList();
                // An insertion sort by Level, ascending. Each general goes before the first one
                // with a higher level, so generals of equal level keep their arrival order.
                foreach (object genObj in genList)
                {
                    GeneralInfo general = (GeneralInfo)genObj;
                    int num = 0;
                    for (; num < sortGenList.Count; num++)
                    {
                        if (general.Level < ((GeneralInfo)sortGenList[num]).Level) break;
                    }
                    if (num < sortGenList.Count)
                        sortGenList.Insert(num, general);
                    else
                        sortGenList.Add(general);
                }
                //站入将领武将进入部队
                int i = 0;
                foreach (object genObj in sortGenList)
                {
                    GeneralInfo general = (GeneralInfo)genObj;
                    ArmyGeneralLeadInfo leadInfo = new ArmyGeneralLeadInfo();
                    leadInfo.OrderID = i;
                    i++;
                    // The army holds a DbSaveClone copy rather than the generated general. OrderID
                    // follows the sorted order, starting at 0.
                    leadInfo.General = general.DbSaveClone();
                    leadInfo.ExpectLeadSoldier = general.LeadSoldier;
                    leadInfo.InjuredNum = 0;
                    leadInfo.InjuredRate = 0;
                    leadInfo.KillList = new Hashtable();  // Key=killSoldierItemID,killNum
                    leadInfo.LossNum = 0;
                    leadInfo.MagicUse = 0;
                    leadInfo.Num = general.LeadSoldierNum;
                    // The suffix is the hash of the position and the task start time string. It is
                    // the same for every general in this army, so their names differ only by
                    // ShowName. A positive hash is joined with "+"; a negative one already begins
                    // with "-".
                    int guid = (this.Position.X.ToString() + "_" + this.Position.Y.ToString() + "_" + army.TaskStartTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                    if (guid > 0)
                        leadInfo.General.Name = leadInfo.General.ShowName + "+" + guid.ToString();
                    else
                        leadInfo.General.Name = leadInfo.General.ShowName + guid.ToString();
                    // Only generals that GeneralManager.AddGeneral accepts join the lead list.
                    if (GeneralManager.Instance.AddGeneral(leadInfo.General))
                        army.GeneralLeadList.Add(leadInfo.General.Name, leadInfo);
                }
                army.TakeResourceList = new Hashtable(); // Key=ResourceNamedID   Value=资源数
                army.TaskTimeSpend = new TimeSpendInfo();
                army.ArriveTime = army.TaskStartTime;
                army.WorkStartTime = army.TaskStartTime;
                army.WorkEndTime = Convert.ToDateTime("1900-01-01");
                army.FightResult = 0; // 未知
                // Returns null when no lead entry was added, so no empty army is returned.
                return army.GeneralLeadList.Count > 0 ? army : null;
            }
            else return null;
        }

        /// <summary>
        /// 刷新酒店中的著名将领
        /// </summary>
        /// <returns></returns>
        public GeneralInfo RefreshFamousGeneralInHotel()
        {
            if (this.FamousCityGeneralList != null)
            {
                // One roll from 1 to 1000 is shared by every entry. An entry qualifies when the
                // roll exceeds 1000 minus its RefreshRate, so RefreshRate is out of 1000; a rate
                // of 50 qualifies on rolls 951 to 1000. Because the roll is shared, whenever a
                // lower-rate entry qualifies, every higher-rate entry does too.
                int i = FengShenNetwork.Instance._rdm.Next(1, 1001);
                ArrayList genList = new ArrayList();

                foreach (DictionaryEntry de in this.FamousCityGeneralList)
                {
                    FamousCityGeneralInfo famousCityGeneral = (FamousCityGeneralInfo)de.Value;
                    if (i > 1000 - famousCityGeneral.RefreshRate)
                    {
                        FamousGeneralItemInfo famousGeneralItemInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(famousCityGeneral.GeneralName);
                        if (famousGeneralItemInfo != null)
                        {
                            GeneralInfo general = GeneralManager.Instance.GenFamousGeneralInfo(famousGeneralItemInfo);
                            // Generals this emperor already holds, as reported by
                            // CheckEmperorHoldGeneral, are left out of the draw.
                            if (general != null && !GeneralManager.Instance.CheckEmperorHoldGeneral(this.Emperor, general))
                            {
                                genList.Add(general);
                            }
                        }
                    }
                }
                if (genList.Count > 0)
                {
                    // One general is picked uniformly from those that qualified. A new GeneralInfo
                    // is returned and nothing is stored on the city.
                    i = FengShenNetwork.Instance._rdm.Next(0, genList.Count);
                    return (GeneralInfo)genList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 获取城著名武将的描述
        /// </summary>
        /// <returns></returns>
        public string GetFamousCityDescribe()
        {
            // Lists the famous generals whose GenGu exceeds 30, separated by a full-width comma,
            // and wraps the list in config template 393. Returns an empty string when none
            // qualify.
            string gens = "";
            if (this.FamousCityGeneralList != null)
            {
                foreach (DictionaryEntry de in this.FamousCityGeneralList)
                {
                    FamousCityGeneralInfo famousCityGeneral = (FamousCityGeneralInfo)de.Value;
                    FamousGeneralItemInfo famousGeneralItem = GeneralManager.Instance.GetFamousGeneralItemInfo(famousCityGeneral.GeneralName);
                    if (famousGeneralItem != null)
                    {
                        if (famousGeneralItem.GenGu > 30)
                        {
                            if (gens != "") gens += "，";
                            gens += famousCityGeneral.GeneralName;
                        }
                    }
                }
            }
            if (gens != "") gens = string.Format(StringConfig.Instance.GetString("393"), gens);
            return gens;
        }
        #endregion
        #endregion
        #endregion
    }
}
