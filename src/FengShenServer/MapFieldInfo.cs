/*
 * Holds the state of one map cell: its terrain, position, owner, city details, and enclave and
 * stronghold attributes. Setting OwnerID on a flat cell that MapManager knows about updates
 * MapManager's per-area index of unowned flat cells. The setters for city name, official level,
 * emperor name and gender rerun AreaInfo.CalcAreaInfo with this cell whenever AreaInfo is
 * attached. League and PeaceStatus are looked up live from EmperorManager by OwnerID, and the
 * terrain name is fetched from StringConfig.
 */
using System;
using System.Data;
using System.Collections;

namespace FengShenServer
{
	#region 地图格子信息
	/// <summary>
	/// 区域信息
	/// </summary>
	public class MapFieldInfo
	{
        /// <summary>
        /// 区域计算信息
        /// </summary>
        public FieldAreaInfo AreaInfo = null;

        /// <summary>
        /// VIP道具加成
        /// </summary>
        public int vipType = 0;

        /// <summary>
        /// 坐标
        /// </summary>
		public MapPosInfo MapPos;

        /// <summary>
        /// 所属区域
        /// </summary>
        public string Area;

        /// <summary>
        /// 地貌类型
        /// </summary>
        public EnumMapFieldType FieldType = EnumMapFieldType.Flat;

        /// <summary>
        /// 地貌类型名称
        /// </summary>
        public string FieldTypeName
        {
            // Flat terrain is the only case that also looks at HasBuildCity, choosing between two
            // different strings for cells with and without a built city.
            get
            {
                switch (FieldType)
                {
                    case EnumMapFieldType.Flat:
                        if (HasBuildCity == true) { return StringConfig.Instance.GetString("401"); }
                        else { return StringConfig.Instance.GetString("402"); }
                    case EnumMapFieldType.Forest:
                        return StringConfig.Instance.GetString("403");
                    case EnumMapFieldType.Grassland:
                        return StringConfig.Instance.GetString("404");
                    case EnumMapFieldType.Hungriness:
                        return StringConfig.Instance.GetString("405");
                    case EnumMapFieldType.Lake:
                        return StringConfig.Instance.GetString("406");
                    case EnumMapFieldType.Country:
                        return StringConfig.Instance.GetString("407");
                    case EnumMapFieldType.Bog:
                        return StringConfig.Instance.GetString("408");
                    case EnumMapFieldType.WonderLand:
                        return StringConfig.Instance.GetString("409");
                }
                // Reached for any FieldType value that has no case above, which gives an empty
                // name.
                return "";
            }
        }

        /// <summary>
        /// 等级
        /// </summary>
        public int Level = 0;

        /// <summary>
        /// 地理位置
        /// </summary>
        public string Geography = "";

		/// <summary>
		/// 开发时间
		/// </summary>
		public DateTime OpenTime = Convert.ToDateTime("1900-01-01");

        /// <summary>
        /// 等级将要切换的时间
        /// </summary>
        public DateTime LevelDealTime = Convert.ToDateTime("1900-01-01");

        /// <summary>
        /// 最近一次抢劫的时间
        /// </summary>
        public DateTime LastRobTime = Convert.ToDateTime("1900-01-01");

        /// <summary>
        /// 占领者对应的皇帝ID
        /// </summary>
        private int _OwnerID = 0;
        public int OwnerID
        {
            get { return _OwnerID; }
            set
            {
                // The backing field is written before the index check, so the new owner is stored
                // even when the cell is not flat, is unknown to MapManager, or has an empty Area.
                _OwnerID = value;

                // The check reads FieldType, MapPos and Area as they are at the moment of
                // assignment, so these must be set before OwnerID or the free-cell index is not
                // touched.
                if ((this.FieldType == EnumMapFieldType.Flat)
                    && (MapManager.Instance.ExistField(this.MapPos) == true)
                    && (this.Area != ""))
                {
                    // Each area maps to a SortedList keyed by an "X,Y" string whose value is the
                    // cell's MapPos. For example, the cell at (12,7) uses the key "12,7".
                    SortedList tmpSortedList = (SortedList)MapManager.Instance._emptyFlatFieldList[this.Area];
                    // Only a positive owner counts as occupied. Zero or a negative ID puts the
                    // cell back into the free list.
                    if (_OwnerID > 0)
                    {
                        if (tmpSortedList != null)
                        {
                            tmpSortedList.Remove(this.MapPos.X.ToString() + "," + this.MapPos.Y.ToString());
                            // An area's entry is removed once its last free cell is taken, so a
                            // missing entry means the area has no free flat cells. The else branch
                            // recreates the entry when needed.
                            if (tmpSortedList.Count == 0) MapManager.Instance._emptyFlatFieldList.Remove(this.Area);
                        }
                    }
                    else
                    {
                        if (tmpSortedList == null)
                        {
                            tmpSortedList = new SortedList();
                            MapManager.Instance._emptyFlatFieldList[this.Area] = tmpSortedList;
                        }
                        // Assigning through the indexer instead of calling Add means that clearing
                        // the owner of an already-free cell twice replaces the entry rather than
                        // throwing on a duplicate key.
                        tmpSortedList[this.MapPos.X.ToString() + "," + this.MapPos.Y.ToString()] = this.MapPos;
                    }
                }
            }
        }

        /// <summary>
        /// 城堡ID
        /// </summary>
        public int CityID = 0;

        /// <summary>
        /// 是否已建城
        /// </summary>
        public bool HasBuildCity = false;

        /// <summary>
        /// 城池类型
        /// </summary>
        public int CityType = 0;

        /// <summary>
        /// 城池名称
        /// </summary>
		private string _cityName = "";
        public string CityName
        {
            get { return _cityName; }
            set
            {
                _cityName = value;
                // The recalculation runs after the backing field is updated, so CalcAreaInfo sees
                // the new name. With no AreaInfo attached, only the field changes.
                if (this.AreaInfo != null) this.AreaInfo.CalcAreaInfo(this);
            }
        }

        /// <summary>
        /// 城池官阶
        /// </summary>
        private int _cityOfficialLevel = 0;
        public int CityOfficialLevel
        {
            get { return _cityOfficialLevel; }
            set
            {
                _cityOfficialLevel = value;
                // Same pattern as CityName: the new level is stored first, then the area summary
                // is recalculated from this cell.
                if (this.AreaInfo != null) this.AreaInfo.CalcAreaInfo(this);
            }
        }

        /// <summary>
		/// 占领者
		/// </summary>
		private string _emperorName = "";
        public string EmperorName
        {
            get { return _emperorName; }
            set
            {
                _emperorName = value;
                // Stores the name, then refreshes the area summary the same way the other city
                // setters do.
                if (this.AreaInfo != null) this.AreaInfo.CalcAreaInfo(this);
            }
        }

        /// <summary>
        /// 皇帝性别
        /// </summary>
        private int _emperorGender = 0;
        public int EmperorGender
        {
            get { return _emperorGender; }
            set
            {
                _emperorGender = value;
                // Stores the gender, then refreshes the area summary.
                if (this.AreaInfo != null) this.AreaInfo.CalcAreaInfo(this);
            }
        }
        
        /// <summary>
        /// 资源旗帜
        /// </summary>
        public string FlagName = "";
        
        /// <summary>
		/// 城市声望
		/// </summary>
		public long Reputation = 0;

        /// <summary>
        /// 联盟信息
        /// </summary>
        private string _League = "";
        public string League
        {
            get
            {
                // When an emperor exists for OwnerID, the getter overwrites the cached _League
                // with that emperor's league. A value given to the setter therefore survives only
                // while no emperor matches the owner.
                EmperorInfo tmpEmperorInfo = EmperorManager.Instance.GetEmperor(OwnerID);
                if(tmpEmperorInfo != null) _League = tmpEmperorInfo.League;
                return _League;
            }

            // Only sets the cached value. The next read replaces it whenever EmperorManager
            // returns an emperor for OwnerID.
            set { _League = value; }
        }

        /// <summary>
        /// 国家占领时间
        /// </summary>
        public DateTime TakeTime = DateTime.Now;
        
        /// <summary>
        /// 是否是NPC国家
        /// </summary>
        public bool IsNPC = false;

        /// <summary>
        /// 皇帝交战状态
        /// </summary>
        public EnumPeaceStatus PeaceStatus
        {
            get
            {
                // A cell whose owner is not found by EmperorManager, including an owner of 0,
                // reports Peace.
                EmperorInfo tmpEmperorInfo = EmperorManager.Instance.GetEmperor(OwnerID);
                if (tmpEmperorInfo != null) return tmpEmperorInfo.PeaceStatus;
                else return EnumPeaceStatus.Peace;
            }
        }

        /// <summary>
        /// 领地
        /// </summary>
        public int LairdUserID = 0;
        /// <summary>
        /// Paired with LairdUserID under the same summary.
        /// </summary>
        public int LairdCityID = 0;

        /// <summary>
        /// 领地名称
        /// </summary>
        public string FeudName = "";

        /// <summary>
        /// 敌对玩家解放时间
        /// </summary>
        public DateTime EnslaveTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// Starts at -1 rather than 0. Other code reads this field together with EnslaveTime.
        /// </summary>
        public long EnslaveAutoFreeTimerID = -1;

        /// <summary>
        /// 是否是第一个城市
        /// </summary>
        public bool IsMainCity = false;

        // 飞地属性

        /// <summary>
        /// 飞地ID
        /// </summary>
        public int ElflandID = 0;

        /// <summary>
        /// 飞地名字
        /// </summary>
        public string ElflandName = "";

        /// <summary>
        /// 飞地主要位置
        /// </summary>
        public int ElflandMainPosX = 0;
        /// <summary>
        /// Y half of the enclave's main position, paired with ElflandMainPosX.
        /// </summary>
        public int ElflandMainPosY = 0;

        /// <summary>
        /// 飞地类型
        /// </summary>
        public string ElflandType = "";

        /// <summary>
        /// 飞地等级
        /// </summary>
        public int ElflandLevel = 0;

        /// <summary>
        /// 飞地层数
        /// </summary>
        public int ElflandFloorNum = 0;

        /// <summary>
        /// 飞地描述
        /// </summary>
        public string ElflandDescribe = "";

        // 据点属性

        /// <summary>
        /// 据点ID
        /// </summary>
        public int PointID = 0;

        /// <summary>
        /// 据点名字
        /// </summary>
        public string PointName = "";

        /// <summary>
        /// 据点主要位置
        /// </summary>
        public int PointMainPosX = 0;
        /// <summary>
        /// Y half of the stronghold's main position, paired with PointMainPosX.
        /// </summary>
        public int PointMainPosY = 0;

        /// <summary>
        /// 据点小图标
        /// </summary>
        public int PointIcon = 0;

        /// <summary>
        /// 据点描述
        /// </summary>
        public string PointDescribe = "";

        /// <summary>
        /// 是否是一座山脉
        /// </summary>
        public bool bMountain = false;
	}
	#endregion
}
