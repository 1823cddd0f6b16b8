/*
 * Loads mountain, floor and floor-general definitions from the first three tables of one DataSet
 * into two dictionaries, and serves lookups by mountain id or by floor id. Init reads Tables[0]
 * first because floor rows in Tables[1] attach only to mountains already registered by id, and
 * general rows in Tables[2] attach only to floors already attached. Each mountain row is split
 * into two objects: one keyed by mountain id that receives floors, and one keyed by the row's
 * FloorID that carries the bonus and fabao fields. Progress is written to the console by rewriting
 * the same line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    public class BuZhouMountainManager
    {
        private static BuZhouMountainManager _instance = new BuZhouMountainManager();
        public static BuZhouMountainManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Keyed by mountainID. Holds the object that floors and generals are attached to during
        /// Init, and that GetBuZhouMountainInfo and GetBuZhouMountainInfoClone return.
        /// </summary>
        private Dictionary<int, BuZhouMountainInfo> _mountainListById = new Dictionary<int, BuZhouMountainInfo>();

        /// <summary>
        /// 部州山添加接口
        /// </summary>
        private Dictionary<int, BuZhouMountainInfo> _mountainListByFloorId = new Dictionary<int, BuZhouMountainInfo>();

        public bool Init(DataSet ds)
        {
            if (ds != null)
            {
                // 初始化副本
                DataTable table = ds.Tables[0];
                // CursorLeft is set to 0 before each write, so every progress line overwrites the
                // previous one. After each loop the line is blanked with spaces so the next log
                // output starts at column 0.
                Console.Write("{0} [1]DEBUG  - LoadBuZhouMountain...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, table.Rows.Count);
                for (int i = 0; i < table.Rows.Count; ++i)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadBuZhouMountain...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, table.Rows.Count);
                    BuZhouMountainInfo item = new BuZhouMountainInfo();
                    item.mountainID = HTBaseFunc.NullToInt(table.Rows[i]["MountainID"]);
                    item.floorCnt = HTBaseFunc.NullToInt(table.Rows[i]["FloorCnt"]);
                    item.FloorID = HTBaseFunc.NullToInt(table.Rows[i]["FloorID"]);
                    item.describe = HTBaseFunc.NullToStr(table.Rows[i]["Describe"]);
                    item.adddaofa = HTBaseFunc.NullToInt(table.Rows[i]["AddDaoFa"]);
                    item.addmouliu = HTBaseFunc.NullToInt(table.Rows[i]["AddMouLiu"]);
                    item.addyongwu = HTBaseFunc.NullToInt(table.Rows[i]["Addyongwu"]);
                    item.addInterior = HTBaseFunc.NullToInt(table.Rows[i]["AddInterior"]);
                    item.addCurrStrength = HTBaseFunc.NullToInt(table.Rows[i]["AddCurrStrength"]);

                    item.fabao1id = HTBaseFunc.NullToInt(table.Rows[i]["fbTrumpId_1"]);
                    item.fabao2id = HTBaseFunc.NullToInt(table.Rows[i]["fbTrumpId_2"]);
                    item.fabao3id = HTBaseFunc.NullToInt(table.Rows[i]["fbTrumpId_3"]);
                    item.fabao4id = HTBaseFunc.NullToInt(table.Rows[i]["fbTrumpId_4"]);
                    // A later row with the same MountainID, or the same FloorID, replaces the
                    // earlier entry in the matching dictionary.
                    if (!AddBuZhouMountainInfo(item))
                    {
                        SvLogger.Error("BuZhouMountainManager Init Fail : BuZhouMountainInfo define error, ID = {0}.", item.mountainID);
                    }
                }
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadBuZhouMountain...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), table.Rows.Count, table.Rows.Count);
                System.Console.CursorLeft = 0;
                System.Console.Write("                                                                               ");
                System.Console.CursorLeft = 0;

                // 初始化副本场景
                table = ds.Tables[1];
                int i1, ID;
                Console.Write("{0} [1]DEBUG  - LoadBuZhouMountainFloor...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, table.Rows.Count);
                for (int i = 0; i < table.Rows.Count; ++i)
                {
                    System.Console.CursorLeft = 0;
                    System.Console.Write("{0} [1]DEBUG  - LoadBuZhouMountainFloor...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, table.Rows.Count);
                    ID = HTBaseFunc.NullToInt(table.Rows[i]["MountainID"]);
                    // Floor rows whose MountainID was not registered from Tables[0] are skipped
                    // without any log entry.
                    BuZhouMountainInfo map = GetBuZhouMountainInfo(ID);
                    if (map != null)
                    {
                        BuZhouMountainFloorInfo floor = new BuZhouMountainFloorInfo();
                        floor.floorID = HTBaseFunc.NullToInt(table.Rows[i]["FloorID"]);
                        floor.floorName = HTBaseFunc.NullToStr(table.Rows[i]["FloorName"]);
                        floor.floorDescribe = HTBaseFunc.NullToStr(table.Rows[i]["FloorDescribe"]);
                        floor.isFight = HTBaseFunc.NullToInt(table.Rows[i]["IsFight"]);
                        floor.generalMinLevel = HTBaseFunc.NullToInt(table.Rows[i]["GeneralMinLevel"]);
                        floor.generalMaxLevel = HTBaseFunc.NullToInt(table.Rows[i]["GeneralMaxLevel"]);
                        floor.generalLeadPopulation = HTBaseFunc.NullToInt(table.Rows[i]["GeneralLeadPopulation"]);
                        floor.generalMinNum = HTBaseFunc.NullToInt(table.Rows[i]["GeneralMinNum"]);
                        floor.generalMaxNum = HTBaseFunc.NullToInt(table.Rows[i]["GeneralMaxNum"]);

                        // Whether a repeated floor is rejected is decided by
                        // BuZhouMountainInfo.AddFloor. A false result is only logged, and loading
                        // continues with the next row.
                        if (!map.AddFloor(floor))
                        {
                            SvLogger.Error("BuZhouMountainManager Init Fail : BuZhouMountainFloorInfo  define error, ID = {0}, FloorID = {1}.", map.mountainID, floor.floorID);
                        }
                    }
                }
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadElflandFloor...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), table.Rows.Count, table.Rows.Count);
                System.Console.CursorLeft = 0;
                System.Console.Write("                                                                               ");
                System.Console.CursorLeft = 0;

                // 初始化副本场景武将

                table = ds.Tables[2];
                Console.Write("{0} [1]DEBUG  - LoadBuZhouMountainFloorGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, table.Rows.Count);
                for (int i = 0; i < table.Rows.Count; ++i)
                {
                    System.Console.CursorLeft = 0;
                    System.Console.Write("{0} [1]DEBUG  - LoadBuZhouMountainFloorGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, table.Rows.Count);
                    ID = HTBaseFunc.NullToInt(table.Rows[i]["MountainID"]);
                    BuZhouMountainInfo map = GetBuZhouMountainInfo(ID);

                    if (map != null)
                    {
                        i1 = HTBaseFunc.NullToInt(table.Rows[i]["FloorID"]);

                        // A general row needs both its mountain and its floor to exist, otherwise
                        // it is dropped silently. This is why floor rows must be loaded before
                        // general rows.
                        BuZhouMountainFloorInfo floor = map.GetFloor(i1);
                        if (floor != null)
                        {
                            BuZhouMountainFloorGeneralInfo floorGeneral = new BuZhouMountainFloorGeneralInfo();
                            floorGeneral.generalName = HTBaseFunc.NullToStr(table.Rows[i]["GeneralName"]);
                            floorGeneral.leadSoldierID = HTBaseFunc.NullToInt(table.Rows[i]["LeadSoldierID"]);
                            floorGeneral.leadSoldierNum = HTBaseFunc.NullToInt(table.Rows[i]["LeadSoldierNum"]);

                            if (!floor.AddFloorGeneral(floorGeneral))
                            {
                                SvLogger.Error("BuZhouMountainManager Init Fail : BuZhouMountain floor general define error, ID = {0}, FloorID = {1}, General = {2}.", map.mountainID, floor.floorID, floorGeneral.generalName);
                            }
                        }
                    }
                }
                System.Console.CursorLeft = 0;
                System.Console.Write("{0} [1]DEBUG  - LoadBuZhouMountainFloorGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), table.Rows.Count, table.Rows.Count);
                System.Console.CursorLeft = 0;
                System.Console.Write("                                                                               ");
                System.Console.CursorLeft = 0;
            }
            else
            {
                // A null dataset is the only case in which Init returns false. Bad rows are logged
                // without failing the load, while a dataset with fewer than three tables throws.
                SvLogger.Error("BuZhouMountainManager Init Fail : Cannot init map with empty dataset.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 部州山添加函数
        /// </summary>
        /// <param name="buZhouMountainInfo"></param>
        /// <returns></returns>
        public bool AddBuZhouMountainInfo(BuZhouMountainInfo buZhouMountainInfo)
        {
            // Two fresh objects are built instead of storing the argument. The by-id copy gets
            // floorCnt, mountainID and describe; the by-floor copy gets the fabao ids, the bonuses
            // and FloorID. For example, a row with MountainID 3 and FloorID 12 fills
            // _mountainListById[3] and _mountainListByFloorId[12].
            BuZhouMountainInfo CfgList = new BuZhouMountainInfo();
            BuZhouMountainInfo Cfglist = new BuZhouMountainInfo();
            CfgList.floorCnt = buZhouMountainInfo.floorCnt;
            CfgList.mountainID = buZhouMountainInfo.mountainID;
            CfgList.describe = buZhouMountainInfo.describe;
            // Indexer assignment overwrites an existing entry, so for a repeated id the last row
            // wins.
            _mountainListById[CfgList.mountainID] = CfgList;

            Cfglist.fabao1id = buZhouMountainInfo.fabao1id;
            Cfglist.fabao2id = buZhouMountainInfo.fabao2id;
            Cfglist.fabao3id = buZhouMountainInfo.fabao3id;
            Cfglist.fabao4id = buZhouMountainInfo.fabao4id;
            Cfglist.addCurrStrength = buZhouMountainInfo.addCurrStrength;
            Cfglist.adddaofa = buZhouMountainInfo.adddaofa;
            Cfglist.addInterior = buZhouMountainInfo.addInterior;
            Cfglist.addyongwu = buZhouMountainInfo.addyongwu;
            Cfglist.addmouliu = buZhouMountainInfo.addmouliu;
            Cfglist.FloorID = buZhouMountainInfo.FloorID;
            _mountainListByFloorId[Cfglist.FloorID] = Cfglist;

            return true;
        }
        /// <summary>
        /// 从 FloorID  获取对应BuZhouMountainInfo
        /// </summary>
        /// <param name="floorID"></param>
        /// <returns></returns>
        public BuZhouMountainInfo GetBuZhouMoutainInfoAdd(int floorID)
        {
            // Returns null when the floor id was never registered. Otherwise it returns the stored
            // object itself, so any change to it is seen by all later callers.
            if (_mountainListByFloorId.ContainsKey(floorID))
            {
                return _mountainListByFloorId[floorID];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the shared stored instance, the one floors were attached to, or null. Callers
        /// that change the result should use GetBuZhouMountainInfoClone instead.
        /// </summary>
        public BuZhouMountainInfo GetBuZhouMountainInfo(int mountainID)
        {
            if (_mountainListById.ContainsKey(mountainID))
                return _mountainListById[mountainID];
            else
                return null;
        }

        /// <summary>
        /// Same lookup, but returns DeepClone of the stored object so that per-use changes stay out
        /// of the configuration. How deep the copy goes is defined by BuZhouMountainInfo.DeepClone.
        /// </summary>
        public BuZhouMountainInfo GetBuZhouMountainInfoClone(int mountainID)
        {
            if (_mountainListById.ContainsKey(mountainID))
                return _mountainListById[mountainID].DeepClone();
            else
                return null;
        }
    }
}
