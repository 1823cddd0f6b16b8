using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 世界地图管理器
    /// Holds every map tile by position, the areas, and the free flat tiles of each area (the tiles
    /// new cities are built on).
    /// </summary>
    public class MapManager
    {
        private static MapManager _instance = new MapManager();
        public static MapManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// xsp_LoadMap0 is read this many columns (PosX values) at a time.
        /// </summary>
        private const int LoadMapColumnNum = 50;

        private Dictionary<MapPosInfo, MapFieldInfo> _fieldList = new Dictionary<MapPosInfo, MapFieldInfo>();
        private Dictionary<string, FieldAreaInfo> _areaList = new Dictionary<string, FieldAreaInfo>();

        /// <summary>
        /// 空闲平原: area -> SortedList of "X,Y" -> MapPosInfo. MapFieldInfo.OwnerID keeps it up to
        /// date; an area without a free flat tile has no entry.
        /// </summary>
        public Hashtable _emptyFlatFieldList = new Hashtable();

        /// <summary>
        /// 加载地图. Reads the areas (mapdata1), the tiles of their X range (mapdata0), the elfland,
        /// strong-point and mountain tiles (mapdata2..4) and who stands on each tile (MapData5).
        /// ElflandManager and StrongPointManager must be loaded first; AdvFieldManager and the
        /// saved cities (EmperorManager) are loaded after, since they look tiles up here.
        /// </summary>
        public ErrInfo Init()
        {
            DataTable dt;

            // 区域
            ErrInfo ei = DbAccess.Instance.LoadMap1(out dt);
            if (ei.ErrCode != 0)
            {
                SvLogger.Error("MapManager Init Fail : LoadMap1, ErrCode = {0}, ErrMsg = {1}.", ei.ErrCode, ei.ErrMsg);
                return ei;
            }
            int minX = int.MaxValue;
            int maxX = int.MinValue;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                FieldAreaInfo area = new FieldAreaInfo();
                area.Area = HTBaseFunc.NullToStr(dt.Rows[i]["Area"]);
                area.MinX = HTBaseFunc.NullToInt(dt.Rows[i]["MinX"]);
                area.MaxX = HTBaseFunc.NullToInt(dt.Rows[i]["MaxX"]);
                area.MinY = HTBaseFunc.NullToInt(dt.Rows[i]["MinY"]);
                area.MaxY = HTBaseFunc.NullToInt(dt.Rows[i]["MaxY"]);
                if (_areaList.ContainsKey(area.Area))
                {
                    SvLogger.Error("MapManager Init Fail : Area define error, Area = {0}.", area.Area);
                    continue;
                }
                _areaList.Add(area.Area, area);
                minX = Math.Min(minX, area.MinX);
                maxX = Math.Max(maxX, area.MaxX);
            }
            if (_areaList.Count == 0)
            {
                ei = new ErrInfo(1, "MapManager Init Fail : the map has no area.");
                SvLogger.Error(ei.ErrMsg);
                return ei;
            }

            // 地图格子, by ranges of X
            for (int startPosX = minX; startPosX <= maxX; startPosX += LoadMapColumnNum)
            {
                int endPosX = Math.Min(startPosX + LoadMapColumnNum - 1, maxX);
                ei = DbAccess.Instance.LoadMap0(startPosX, endPosX, out dt);
                if (ei.ErrCode != 0)
                {
                    SvLogger.Error("MapManager Init Fail : LoadMap0, StartPosX = {0}, EndPosX = {1}, ErrCode = {2}, ErrMsg = {3}.", startPosX, endPosX, ei.ErrCode, ei.ErrMsg);
                    return ei;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    MapFieldInfo field = new MapFieldInfo();
                    field.MapPos = new MapPosInfo(HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]), HTBaseFunc.NullToInt(dt.Rows[i]["PosY"]));
                    field.Area = HTBaseFunc.NullToStr(dt.Rows[i]["Area"]);
                    field.AreaInfo = GetArea(field.Area);
                    field.FieldType = (EnumMapFieldType)HTBaseFunc.NullToInt(dt.Rows[i]["FieldType"]);
                    field.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
                    field.Geography = HTBaseFunc.NullToStr(dt.Rows[i]["Geography"]);
                    if (field.AreaInfo == null)
                        SvLogger.Error("MapManager Init Fail : Field area not defined, PosX = {0}, PosY = {1}, Area = {2}.", field.MapPos.X, field.MapPos.Y, field.Area);
                    _fieldList[field.MapPos] = field;
                }
            }

            // 飞地格子
            ei = DbAccess.Instance.LoadMap2(out dt);
            if (ei.ErrCode != 0)
            {
                SvLogger.Error("MapManager Init Fail : LoadMap2, ErrCode = {0}, ErrMsg = {1}.", ei.ErrCode, ei.ErrMsg);
                return ei;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                MapFieldInfo field = GetField(new MapPosInfo(HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]), HTBaseFunc.NullToInt(dt.Rows[i]["PosY"])));
                int elflandID = HTBaseFunc.NullToInt(dt.Rows[i]["ElflandID"]);
                ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(elflandID);
                if (field == null || elfland == null)
                {
                    SvLogger.Error("MapManager Init Fail : Elfland field define error, PosX = {0}, PosY = {1}, ElflandID = {2}.", dt.Rows[i]["PosX"], dt.Rows[i]["PosY"], elflandID);
                    continue;
                }
                field.ElflandID = elfland.ElflandID;
                field.ElflandName = elfland.ElflandName;
                field.ElflandMainPosX = elfland.MapPos.X;
                field.ElflandMainPosY = elfland.MapPos.Y;
                field.ElflandType = elfland.ElflandType;
                field.ElflandLevel = elfland.ElflandLevel;
                field.ElflandFloorNum = elfland.FloorNum;
                field.ElflandDescribe = elfland.ElflandDescribe;
            }

            // 据点格子
            ei = DbAccess.Instance.LoadMap3(out dt);
            if (ei.ErrCode != 0)
            {
                SvLogger.Error("MapManager Init Fail : LoadMap3, ErrCode = {0}, ErrMsg = {1}.", ei.ErrCode, ei.ErrMsg);
                return ei;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                MapFieldInfo field = GetField(new MapPosInfo(HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]), HTBaseFunc.NullToInt(dt.Rows[i]["PosY"])));
                int pointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(pointID);
                if (field == null || point == null)
                {
                    SvLogger.Error("MapManager Init Fail : StrongPoint field define error, PosX = {0}, PosY = {1}, PointID = {2}.", dt.Rows[i]["PosX"], dt.Rows[i]["PosY"], pointID);
                    continue;
                }
                field.PointID = point.PointID;
                field.PointName = point.PointName;
                field.PointMainPosX = point.MapPos.X;
                field.PointMainPosY = point.MapPos.Y;
                field.PointIcon = point.PointIcon;
                field.PointDescribe = point.PointDescribe;
            }

            // 山脉格子
            ei = DbAccess.Instance.LoadMap4(out dt);
            if (ei.ErrCode != 0)
            {
                SvLogger.Error("MapManager Init Fail : LoadMap4, ErrCode = {0}, ErrMsg = {1}.", ei.ErrCode, ei.ErrMsg);
                return ei;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                MapFieldInfo field = GetField(new MapPosInfo(HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]), HTBaseFunc.NullToInt(dt.Rows[i]["PosY"])));
                if (field == null)
                {
                    SvLogger.Error("MapManager Init Fail : Mountain field define error, PosX = {0}, PosY = {1}.", dt.Rows[i]["PosX"], dt.Rows[i]["PosY"]);
                    continue;
                }
                field.bMountain = true;
            }

            // 城池与占领地: the city's emperor owns the tile. Names, officials and vassal links are
            // filled in later by EmperorManager when it loads the cities.
            ei = DbAccess.Instance.LoadMap5(out dt);
            if (ei.ErrCode != 0)
            {
                SvLogger.Error("MapManager Init Fail : LoadMap5, ErrCode = {0}, ErrMsg = {1}.", ei.ErrCode, ei.ErrMsg);
                return ei;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                MapFieldInfo field = GetField(new MapPosInfo(HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]), HTBaseFunc.NullToInt(dt.Rows[i]["PosY"])));
                if (field == null)
                {
                    SvLogger.Error("MapManager Init Fail : Owned field is not on the map, PosX = {0}, PosY = {1}, CityID = {2}.", dt.Rows[i]["PosX"], dt.Rows[i]["PosY"], dt.Rows[i]["CityID"]);
                    continue;
                }
                field.OwnerID = HTBaseFunc.NullToInt(dt.Rows[i]["OwnerID"]);
                field.CityID = HTBaseFunc.NullToInt(dt.Rows[i]["CityID"]);
                field.HasBuildCity = HTBaseFunc.NullToInt(dt.Rows[i]["HasBuildCity"]) == 1;
                field.CityType = HTBaseFunc.NullToInt(dt.Rows[i]["CityType"]);
                field.IsMainCity = HTBaseFunc.NullToInt(dt.Rows[i]["IsMainCity"]) == 1;
                field.TakeTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["TakeTime"]);
            }

            foreach (MapFieldInfo field in _fieldList.Values)
            {
                // Assigning the owner again files a free flat tile of an area into
                // _emptyFlatFieldList; the OwnerID setter keeps that index.
                field.OwnerID = field.OwnerID;
                if (field.AreaInfo != null)
                    field.AreaInfo.CalcAreaInfo(field);
            }

            SvLogger.Info("MapManager Init : Areas = {0}, Fields = {1}, EmptyFlatAreas = {2}.", _areaList.Count, _fieldList.Count, _emptyFlatFieldList.Count);
            return ei;
        }

        /// <summary>
        /// Returns null for a position off the map.
        /// </summary>
        public MapFieldInfo GetField(MapPosInfo pos)
        {
            MapFieldInfo field;
            if (_fieldList.TryGetValue(pos, out field))
                return field;
            return null;
        }

        public bool ExistField(MapPosInfo pos)
        {
            return _fieldList.ContainsKey(pos);
        }

        /// <summary>
        /// Puts a tile on the map (AdvFieldManager adds the tiles of its fields that the map lacks).
        /// </summary>
        public void AddField(MapFieldInfo field)
        {
            _fieldList[field.MapPos] = field;
            field.OwnerID = field.OwnerID;
            if (field.AreaInfo != null)
                field.AreaInfo.CalcAreaInfo(field);
        }

        /// <summary>
        /// Returns null for an unknown area.
        /// </summary>
        public FieldAreaInfo GetArea(string area)
        {
            FieldAreaInfo areaInfo;
            if (area != null && _areaList.TryGetValue(area, out areaInfo))
                return areaInfo;
            return null;
        }

        /// <summary>
        /// All areas, for the area list sent to the client (PtAreaList).
        /// </summary>
        public List<FieldAreaInfo> GetAreaList()
        {
            return new List<FieldAreaInfo>(_areaList.Values);
        }

        /// <summary>
        /// 随机挑选一块空闲平原. An empty area name picks among the free flat tiles of all areas.
        /// Returns null when there is none. The tile stays free until the caller sets its owner.
        /// </summary>
        public MapFieldInfo GetEmptyFlatFieldRandom(string area)
        {
            Random rdm = FengShenNetwork.Instance._rdm;
            if (!string.IsNullOrEmpty(area))
            {
                SortedList areaList = (SortedList)_emptyFlatFieldList[area];
                if (areaList == null || areaList.Count == 0)
                    return null;
                return GetField((MapPosInfo)areaList.GetByIndex(rdm.Next(areaList.Count)));
            }

            int total = 0;
            foreach (SortedList areaList in _emptyFlatFieldList.Values)
                total += areaList.Count;
            if (total == 0)
                return null;

            int index = rdm.Next(total);
            foreach (SortedList areaList in _emptyFlatFieldList.Values)
            {
                if (index < areaList.Count)
                    return GetField((MapPosInfo)areaList.GetByIndex(index));
                index -= areaList.Count;
            }
            return null;
        }

        /// <summary>
        /// 附属城自动解放定时器: frees the vassal city on this tile EnslaveAutoFreeHours after its
        /// EnslaveTime. A tile enslaved again gets a new timer; a revolt kills the timer itself.
        /// </summary>
        public void AddEnslaveAutoFreeTimer(MapFieldInfo field)
        {
            if (field.EnslaveAutoFreeTimerID != -1)
                SortedParamTimer.GetInstance().KillTimer(field.EnslaveAutoFreeTimerID);
            field.EnslaveAutoFreeTimerID = SortedParamTimer.GetInstance().AddTimer(
                new SortedParamTimer.ParamTimerCallback(OnEnslaveAutoFreeTimer),
                field.EnslaveTime.AddHours(ConfigInfo.Instance.EnslaveAutoFreeHours), field);
        }

        /// <summary>
        /// Called at start-up once the cities and their vassal links are loaded (EmperorManager),
        /// so the vassals enslaved before a restart are still freed on time (at once if overdue).
        /// </summary>
        public void InitEnslaveAutoFreeTimer()
        {
            foreach (MapFieldInfo field in _fieldList.Values)
            {
                if (field.LairdUserID > 0)
                    AddEnslaveAutoFreeTimer(field);
            }
        }

        private void OnEnslaveAutoFreeTimer(int times, long elapsed, long timerID, object param)
        {
            MapFieldInfo field = (MapFieldInfo)param;
            // A timer that was replaced or killed is no longer the tile's timer.
            if (field.EnslaveAutoFreeTimerID != timerID)
                return;
            field.EnslaveAutoFreeTimerID = -1;

            EmperorInfo enslaveEmperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
            PlayerCityInfo enslaveCity = (enslaveEmperor != null) ? enslaveEmperor.GetCity(field.CityID) : null;
            if (enslaveCity == null || enslaveCity.LairdUserID <= 0)
            {
                SvLogger.Debug("EnslaveAutoFree : no vassal city on PosX = {0}, PosY = {1}.", field.MapPos.X, field.MapPos.Y);
                return;
            }

            int lairdUserID = enslaveCity.LairdUserID;
            int lairdCityID = enslaveCity.LairdCityID;
            DateTime now = FengShenNetwork.Instance.GetTime();

            // The laird is credited the reputation the vassal delivered while it was held.
            int addReputation = 0;
            EmperorInfo lairdEmperor = EmperorManager.Instance.GetEmperor(lairdUserID);
            PlayerCityInfo lairdCity = (lairdEmperor != null) ? lairdEmperor.GetCity(lairdCityID) : null;
            if (lairdCity != null)
            {
                CityEnslaveInfo enslaveInfo = lairdCity.GetEnslaveCity(enslaveCity.CityID);
                if (enslaveInfo != null)
                    addReputation = CityEnslaveInfo.CalcAddReputation(now, enslaveInfo.EnslaveTime, enslaveInfo.OfficialLevel);
                lairdCity.RemoveEnslaveCity(enslaveCity.CityID);
                lairdEmperor.Reputation += addReputation;
            }

            // EnslaveFreeType 1 = freed by the laird's side (release or this timer); unlike the
            // revolts (2, 3) it gives the city no safe hours against a new conquest.
            enslaveCity.LairdUserID = 0;
            enslaveCity.LairdEmperorName = "";
            enslaveCity.LairdCityID = 0;
            enslaveCity.LairdCityPos = new MapPosInfo();
            enslaveCity.FeudName = "";
            enslaveCity.EnslaveTime = Convert.ToDateTime("1900-01-01");
            enslaveCity.EnslaveFreeType = 1;
            enslaveCity.EnslaveFreeTime = now;

            field.LairdUserID = 0;
            field.LairdCityID = 0;
            field.FeudName = "";
            field.EnslaveTime = Convert.ToDateTime("1900-01-01");

            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveEnslaveAutoFreeItem(lairdUserID, lairdCityID,
                enslaveEmperor.UserID, enslaveCity.CityID, now, addReputation,
                new DbAccessItem.OnFinishAsync(OnSaveEnslaveAutoFreeFinish), new object[] { lairdUserID, lairdCityID, enslaveCity.CityID }, true));

            PlayerInfo lairdPlayer = PlayerManager.Instance.GetPlayer(lairdUserID);
            if (lairdPlayer != null && lairdEmperor != null)
            {
                FengShenNetwork.Instance.SvSendMsg(lairdPlayer.SessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveAutoRelease(
                    lairdCityID, enslaveCity.CityID, addReputation.ToString(), FengShenNetwork.Instance.ConvertMapFieldInfo(field, lairdEmperor)));
            }
            PlayerInfo enslavePlayer = PlayerManager.Instance.GetPlayer(enslaveEmperor.UserID);
            if (enslavePlayer != null)
            {
                FengShenNetwork.Instance.SvSendMsg(enslavePlayer.SessionID, FengShenProtocolServer.MilitaryCallback.SendCallback.OnEnslaveReleaseMe(
                    lairdCityID, enslaveCity.CityID));
            }
        }

        private void OnSaveEnslaveAutoFreeFinish(DbAccessItem dbAccessItem)
        {
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveEnslaveAutoFree Fail : LairdUserID = {0}, LairdCityID = {1}, EnslaveCityID = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    dbAccessItem.FinishParams[0], dbAccessItem.FinishParams[1], dbAccessItem.FinishParams[2],
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
    }
}
