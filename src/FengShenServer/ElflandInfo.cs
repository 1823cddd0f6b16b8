/*
 * Holds the configuration of Elfland dungeons and BuZhou mountains as floors keyed by floor ID,
 * turns a floor's held generals into a ready NPC army, and defines the Pt structs that carry
 * related data over the wire. For BuZhou floors, InitByCity must first fill each floor's
 * holdedGeneralList, either from configured famous generals or from randomly refreshed common
 * generals. BuildBuZhouMountainFloorArmy then orders those generals by level and gives each a
 * per-call unique name. It also applies stat percentages and four treasure slots taken from
 * BuZhouMountainManager, and registers each general with GeneralManager. The Elfland builder does
 * the same from the floor's HoldedGeneralList, without bonuses or equipment, and both builders
 * return null unless at least one general joins the army. Each Pt type's Read consumes the fields
 * its Write produced in the same order, and the list types put an int count before their items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    /// <summary>
    /// 名山洞府信息
    /// </summary>
    public class ElflandInfo
    {
        /// <summary>
        /// 名山洞府ID
        /// </summary>
        public int ElflandID = 0;
        /// <summary>
        /// 名山洞府主城坐标信息
        /// </summary>
        public MapPosInfo MapPos = new MapPosInfo();
        /// <summary>
        /// 名山洞府名称
        /// </summary>
        public string ElflandName = "";
        /// <summary>
        /// 名山洞府分类
        /// </summary>
        public string ElflandType = "";
        /// <summary>
        /// 名山洞府等级
        /// </summary>
        public int ElflandLevel = 0;
        /// <summary>
        /// 名山洞府总层数
        /// </summary>
        public int FloorNum = 0;
        /// <summary>
        /// 名山洞府描述
        /// </summary>
        public string ElflandDescribe = "";

        /// <summary>
        /// 名山洞府楼层信息
        /// </summary>
        public Dictionary<int, ElflandFloorInfo> FloorList = new Dictionary<int, ElflandFloorInfo>();

        /// <summary>
        /// 增加名山洞府楼层
        /// </summary>
        /// <param name="floor"></param>
        /// <returns></returns>
        public bool AddFloor(ElflandFloorInfo floor)
        {
            // Floor IDs are unique keys. A floor whose ID is already present is ignored and false
            // is returned, so the first floor stored under that ID stays in place.
            if (FloorList.ContainsKey(floor.FloorID))
                return false;

            FloorList.Add(floor.FloorID, floor);
            return true;
        }

        /// <summary>
        /// 获取名山洞府楼层信息
        /// </summary>
        /// <param name="floorID"></param>
        /// <returns></returns>
        public ElflandFloorInfo GetFloor(int floorID)
        {
            // Returns null for an unknown floor ID instead of throwing. BuildElflandFloorArmy
            // relies on this to return null for a missing floor.
            if (FloorList.ContainsKey(floorID))
                return FloorList[floorID];
            return null;
        }

        /// <summary>
        /// 建立楼层部队
        /// </summary>
        /// <param name="floorID"></param>
        /// <returns></returns>
        public ArmyInfo BuildElflandFloorArmy(int floorID)
        {
            ElflandFloorInfo floorInfo = GetFloor(floorID);
            // Only a floor whose IsFight is exactly 1 produces an army. A missing floor, 0, or any
            // other value falls through to the null return at the end.
            if (floorInfo != null && floorInfo.IsFight == 1)
            {
                // The army has an empty ID, no owning city and the Idle task. It sits at the
                // dungeon's main-city position, which is used as both its position and its target.
                ArmyInfo armyInfo = new ArmyInfo();
                armyInfo.ArmyID = "";
                armyInfo.MapPos = MapPos;
                armyInfo.City = null;
                armyInfo.Task = EnumArmyTask.Idle;
                armyInfo.Status = EnumArmyStatus.Residence;
                armyInfo.TargetPos = MapPos;
                // TaskStartTime is read once and reused for every general's name hash and for
                // ArriveTime and WorkStartTime, so all of them carry the same instant.
                armyInfo.TaskStartTime = FengShenNetwork.Instance.GetTime(0);
                armyInfo.EncampmentTimeSpend = new TimeSpendInfo();
                armyInfo.GeneralLeadList = new Hashtable();
                // A null or empty held list skips general creation. GeneralLeadList then stays
                // empty and the method returns null.
                if (floorInfo.HoldedGeneralList != null && floorInfo.HoldedGeneralList.Count > 0)
                {
                    //按武将等级从高到低排序
                    ArrayList holdedGeneralList = new ArrayList();
                    // This is an insertion sort: each general goes in before the first entry with
                    // a strictly higher Level. The list therefore ends up ascending by Level, and
                    // equal levels keep the order the dictionary yields them. For levels 30, 10,
                    // 30 the result is 10, 30, 30, with the first 30 still ahead of the second.
                    foreach (GeneralInfo general in floorInfo.HoldedGeneralList.Values)
                    {
                        GeneralInfo holdedGeneral = general;
                        int idx = 0;
                        for (; idx < holdedGeneralList.Count; ++idx)
                        {
                            GeneralInfo temp = (GeneralInfo)holdedGeneralList[idx];
                            if (holdedGeneral.Level < temp.Level)
                            {
                                break;
                            }
                        }
                        // When no higher-level entry was found, the loop leaves idx equal to
                        // Count, so the general is appended at the end.
                        if (idx >= holdedGeneralList.Count)
                            holdedGeneralList.Add(holdedGeneral);
                        else
                            holdedGeneralList.Insert(idx, holdedGeneral);
                    }
                    // OrderID follows the sorted order from 0, so the lowest-level general gets 0.
                    // The same number also goes into the name hash below, which keeps the hash
                    // input different for each general.
                    int orderID = 0;
                    foreach (GeneralInfo generalInfo in holdedGeneralList)
                    {
                        GeneralInfo general = generalInfo;
                        ArmyGeneralLeadInfo agli = new ArmyGeneralLeadInfo();
                        agli.OrderID = orderID++;
                        // The rename and the GeneralManager registration below work on the object
                        // DbSaveClone returns. ExpectLeadSoldier and Num are read from the floor's
                        // own general.
                        agli.General = general.DbSaveClone();
                        agli.ExpectLeadSoldier = general.LeadSoldier;
                        agli.InjuredNum = 0;
                        agli.InjuredRate = 0;
                        agli.KillList = new Hashtable();
                        agli.LossNum = 0;
                        agli.MagicUse = 0;
                        agli.Num = general.LeadSoldierNum;

                        // The suffix hashes the map position, the task start time and the
                        // general's OrderID, so generals sharing a ShowName in one call still get
                        // different names. A positive hash gets a "+" so the sign is always
                        // visible: ShowName "A" with hash 123 becomes "A+123", and with hash -45
                        // it becomes "A-45".
                        int uniqueID = (MapPos.X.ToString() + "_" + MapPos.Y.ToString() + "_" + armyInfo.TaskStartTime.ToString("yyyyMMddHHmmssfff") + "_" + agli.OrderID.ToString()).GetHashCode();
                        // A hash of exactly 0 takes the else branch, so ShowName "A" becomes "A0"
                        // with no sign character.
                        if (uniqueID > 0)
                            agli.General.Name = agli.General.ShowName + "+" + uniqueID.ToString();
                        else
                            agli.General.Name = agli.General.ShowName + uniqueID.ToString();
                        // A general that GeneralManager.AddGeneral refuses is left out of the
                        // army. Accepted generals are stored in the army's Hashtable under their
                        // new name.
                        if (GeneralManager.Instance.AddGeneral(agli.General))
                            armyInfo.GeneralLeadList.Add(agli.General.Name, agli);
                    }
                }
                // These fields are set whether or not any general was added. An army with no
                // generals is still discarded by the count check below.
                armyInfo.TakeResourceList = new Hashtable();
                armyInfo.TaskTimeSpend = new TimeSpendInfo();
                armyInfo.ArriveTime = armyInfo.TaskStartTime;
                armyInfo.WorkStartTime = armyInfo.TaskStartTime;
                // WorkEndTime gets a fixed date parsed from text rather than one computed from the
                // task. ArriveTime and WorkStartTime above both equal the start instant.
                armyInfo.WorkEndTime = Convert.ToDateTime("1900-01-01");
                armyInfo.FightResult = 0;

                // The army is returned only when at least one general was both registered and
                // added; otherwise the caller gets null.
                if (armyInfo.GeneralLeadList.Count > 0)
                    return armyInfo;
            }

            return null;
        }
    }

    /// <summary>
    /// 名山洞府-跟士兵类型相关
    /// </summary>
    public struct PtArmyResourceTakeInfo
    {
        /// <summary>
        /// ResourceNamedID is encoded by the shared METHOD.EnumNamed helpers, and TakeNum follows
        /// as a plain int. Read expects exactly that order.
        /// </summary>
        public EnumNamed ResourceNamedID;
        public int TakeNum;
        /// <summary>
        /// Both methods are static and take the value as a parameter. InStream is the target of
        /// writes here and OutStream the source of reads.
        /// </summary>
        static public void Write(InStream ins, PtArmyResourceTakeInfo v)
        {
            METHOD.EnumNamed_Write(ins, v.ResourceNamedID);
            ins.WriteInt(v.TakeNum);
        }

        static public void Read(OutStream os, out PtArmyResourceTakeInfo v)
        {
            v = new PtArmyResourceTakeInfo();
            METHOD.EnumNamed_Read(os, out v.ResourceNamedID);
            v.TakeNum = os.ReadInt();
        }
    }

    /// <summary>
    /// An ArrayList whose items are boxed PtArmyResourceTakeInfo values. Its wire form is an int
    /// count followed by each item's own encoding.
    /// </summary>
    public class PtArmyResourceTakeList : ArrayList
    {
        static public void Write(InStream ins, PtArmyResourceTakeList v)
        {
            ins.WriteInt(v.Count);
            // foreach casts each element to PtArmyResourceTakeInfo, so any other kind of item in
            // the list throws InvalidCastException while writing.
            foreach (PtArmyResourceTakeInfo o in v)
            {
                PtArmyResourceTakeInfo.Write(ins, o);
            }
        }

        static public void Read(OutStream os, out PtArmyResourceTakeList v)
        {
            v = new PtArmyResourceTakeList();
            // A count of zero or less runs the loop no times and yields an empty list. Any other
            // count reads exactly that many items, each boxed into the ArrayList.
            int cnt = os.ReadInt();
            for (int i = 0; i < cnt; ++i)
            {
                PtArmyResourceTakeInfo value;
                PtArmyResourceTakeInfo.Read(os, out value);
                v.Add(value);
            }
        }
    }

    /// <summary>
    /// 名山洞府武将Lead相关
    /// </summary>
    public class PtArmyGeneralLeadList : ArrayList
    {
        /// <summary>
        /// Uses the same count-then-items format as PtArmyResourceTakeList, with
        /// PtArmyGeneralLeadInfo encoding each item. Any element that is not a
        /// PtArmyGeneralLeadInfo throws InvalidCastException during Write.
        /// </summary>
        static public void Write(InStream ins, PtArmyGeneralLeadList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtArmyGeneralLeadInfo o in v)
            {
                PtArmyGeneralLeadInfo.Write(ins, o);
            }
        }

        static public void Read(OutStream os, out PtArmyGeneralLeadList v)
        {
            v = new PtArmyGeneralLeadList();
            // A count of zero or less leaves the returned list empty.
            int cnt = os.ReadInt();
            for (int i = 0; i < cnt; ++i)
            {
                PtArmyGeneralLeadInfo value;
                PtArmyGeneralLeadInfo.Read(os, out value);
                v.Add(value);
            }
        }
    }

    /// <summary>
    /// The wire form of an Elfland summary. The main-city position travels as two separate ints,
    /// while level and floor count are single bytes, so only values from 0 to 255 fit in those two.
    /// </summary>
    public struct PtElflandInfo
    {
        public int ElflandID;
        public string ElflandName;
        public int MainPosX;
        public int MainPosY;
        public string ElflandType;
        public byte ElflandLevel;
        public string ElflandDescribe;
        public byte FloorNum;

        /// <summary>
        /// The field order here defines the wire layout: ID, name, X, Y, type, level byte,
        /// description, floor-count byte.
        /// </summary>
        static public void Write(InStream ins, PtElflandInfo v)
        {
            ins.WriteInt(v.ElflandID);
            ins.WriteString(v.ElflandName);
            ins.WriteInt(v.MainPosX);
            ins.WriteInt(v.MainPosY);
            ins.WriteString(v.ElflandType);
            ins.WriteByte(v.ElflandLevel);
            ins.WriteString(v.ElflandDescribe);
            ins.WriteByte(v.FloorNum);
        }

        /// <summary>
        /// Reads in exactly the Write order. Any change in one method shifts every later field for
        /// the other side.
        /// </summary>
        static public void Read(OutStream os, out PtElflandInfo v)
        {
            v = new PtElflandInfo();
            v.ElflandID = os.ReadInt();
            v.ElflandName = os.ReadString();
            v.MainPosX = os.ReadInt();
            v.MainPosY = os.ReadInt();
            v.ElflandType = os.ReadString();
            v.ElflandLevel = os.ReadByte();
            v.ElflandDescribe = os.ReadString();
            v.FloorNum = os.ReadByte();
        }
    }

    /// <summary>
    /// Carries a BuZhou mountain's ID, floor count and description, written and read in that order.
    /// Its floor count is a full int, unlike the byte floor count in PtElflandInfo.
    /// </summary>
    public struct PtMountainInfo
    {
        public int mountainID;
        public int floorCnt;
        public string mountainDescribe;
        static public void Write(InStream ins, PtMountainInfo v)
        {
            ins.WriteInt(v.mountainID);
            ins.WriteInt(v.floorCnt);
            ins.WriteString(v.mountainDescribe);
        }

        static public void Read(OutStream os, out PtMountainInfo v)
        {
            v = new PtMountainInfo();
            v.mountainID = os.ReadInt();
            v.floorCnt = os.ReadInt();
            v.mountainDescribe = os.ReadString();
        }
    }

    /// <summary>
    /// 武周山-武周山信息
    /// </summary>
    [Serializable()]//序列化类
    public class BuZhouMountainInfo
    {
        /// <summary>
        /// 武周山id
        /// </summary>
        public int mountainID = 0;
        /// <summary>
        /// 武周山关卡数
        /// </summary>
        public int floorCnt = 0;
        /// <summary>
        /// 武周山描述
        /// </summary>
        public string describe = "";
        /// <summary>
        /// 武周山当前关卡
        /// </summary>
        public int buZhouMountainFloor = 0;
        /// <summary>
        /// 当前关卡Id
        /// </summary>
        public int FloorID = 0;
        /// <summary>
        /// 增加勇武比率
        /// </summary>
        public int addyongwu = 0;
        /// <summary>
        /// 增加谋略比率
        /// </summary>
        public int addmouliu = 0;
        /// <summary>
        /// 增加道法比率
        /// </summary>
        public int adddaofa = 0;
        /// <summary>
        /// 增加精力比率
        /// </summary>
        public int addInterior = 0;
        /// <summary>
        /// 增加当前体力比率
        /// </summary>
        public int addCurrStrength = 0;
        /// <summary>
        /// 法宝1的ID
        /// </summary>
        public int fabao1id = 0;
        /// <summary>
        /// 法宝2的ID
        /// </summary>
        public int fabao2id = 0;
        /// <summary>
        /// 法宝3的ID
        /// </summary>
        public int fabao3id = 0;
        /// <summary>
        /// 法宝4的ID
        /// </summary>
        public int fabao4id = 0;
        /// <summary>
        /// 加成集合
        /// </summary>
        public Dictionary<int, BuZhouMountainInfo> _addInfoList = new Dictionary<int, BuZhouMountainInfo>();

        /// <summary>
        /// 武周山武周山楼层信息
        /// </summary>
        public Dictionary<int, BuZhouMountainFloorInfo> floorList = new Dictionary<int, BuZhouMountainFloorInfo>();

        /// <summary>
        /// 增加武周山楼层
        /// </summary>
        /// <param name="floor"></param>
        /// <returns></returns>
        public bool AddFloor(BuZhouMountainFloorInfo floor)
        {
            // Works like the Elfland AddFloor: a floor ID already present keeps the stored floor
            // and returns false.
            if (floorList.ContainsKey(floor.floorID))
                return false;

            floorList.Add(floor.floorID, floor);
            return true;

        }

        /// <summary>
        /// 获取武周山楼层信息
        /// </summary>
        /// <param name="floorID"></param>
        /// <returns></returns>
        public BuZhouMountainFloorInfo GetFloor(int floorID)
        {
            // Returns null for an unknown ID, and BuildBuZhouMountainFloorArmy treats that as no
            // army.
            if (floorList.ContainsKey(floorID))
                return floorList[floorID];
            return null;
        }

        /// <summary>
        /// 跟据主城位置建立所有楼层部队信息
        /// 管理员第一次查看武周山中的部队调用此函数
        /// 一旦部队生成则保存不再变更
        /// </summary>
        /// <param name="mainCityPos"></param>
        public void InitByCity(MapPosInfo mainCityPos)
        {
            // Fills each floor's holdedGeneralList in two passes: configured famous generals
            // first, then, only for a floor that is still empty, a random number of refreshed
            // common generals. New generals are appended to whatever the list already holds, so a
            // floor that was already filled gets no random fallback. Every added general is placed
            // at mainCityPos with Yield status.
            System.DateTime currTime = FengShenNetwork.Instance.GetTime(0);
            // All random draws come from the shared FengShenNetwork generator.
            Random random = FengShenNetwork.Instance._rdm;
            foreach (BuZhouMountainFloorInfo floorInfo in floorList.Values)
            {
                // A floor with no configured generals goes straight to the random fallback below.
                if (floorInfo.floorGeneralList.Count > 0)
                {
                    foreach (KeyValuePair<string, BuZhouMountainFloorGeneralInfo> floorGeneral in floorInfo.floorGeneralList)
                    {
                        // floorGeneralList is keyed by the famous-general key. A key with no
                        // matching famous-general entry is logged and adds nothing to the floor.
                        FamousGeneralItemInfo famousGeneralItemInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(floorGeneral.Key);
                        if (famousGeneralItemInfo != null)
                        {
                            GeneralInfo generalInfo = GeneralManager.Instance.GenFamousGeneralInfo(famousGeneralItemInfo);
                            //武将名称=武将名称_主城坐标X_Y
                            generalInfo.Name += "_" + mainCityPos.X.ToString() + "_" + mainCityPos.Y.ToString();
                            generalInfo.MapPos = mainCityPos;
                            generalInfo.State = EnumGeneralStatus.Yield;//以名将方式建立的部队无所属城池武将处于游离状态
                            // Soldier count rule: a configured leadSoldierNum above 0 wins.
                            // Otherwise the count is Command divided by the soldier's Population
                            // with integer division, so Command 250 with Population 3 gives 83. An
                            // unknown soldier ID leaves LeadSoldier null and the count at 0.
                            generalInfo.LeadSoldier = SoldierInfoManager.Instance.GetItem(floorGeneral.Value.leadSoldierID);
                            if (generalInfo.LeadSoldier != null)
                            {
                                if (floorGeneral.Value.leadSoldierNum > 0)
                                    generalInfo.LeadSoldierNum = floorGeneral.Value.leadSoldierNum;
                                else
                                    generalInfo.LeadSoldierNum = generalInfo.Command / generalInfo.LeadSoldier.Population;
                            }
                            else
                            {
                                generalInfo.LeadSoldierNum = 0;
                            }

                            //直接根据武将列表建立部队信息
                            if (floorInfo.isFight == 1 && generalInfo.LeadSoldier != null && generalInfo.LeadSoldierNum > 0 || floorInfo.isFight == 0)
                                floorInfo.holdedGeneralList.Add(generalInfo.Name, generalInfo);
                        }
                        else
                        {
                            SvLogger.Error("----famousGeneralItem: floorGeneral.key={0}", floorGeneral.Key);
                        }
                    }
                }

                //如果由名将创建的部队为空则随机刷新武将
                if (floorInfo.holdedGeneralList.Count == 0)
                {
                    // The fallback count is drawn inclusively between adjusted bounds. A max of 0
                    // or less becomes 5, a min of 0 or less becomes 1, and a min above the max is
                    // clamped to the max. So min 0 with max 0 draws 1 to 5, and min 7 with max 3
                    // always gives 3.
                    int mingNum = floorInfo.generalMinNum;
                    int maxNum = floorInfo.generalMaxNum;
                    if (maxNum <= 0) maxNum = 5;
                    if (mingNum <= 0) mingNum = 1;
                    else if (mingNum > maxNum) mingNum = maxNum;
                    // Random.Next excludes its upper bound, which is why maxNum + 1 is passed.
                    int refreshGeneralNum = random.Next(mingNum, maxNum + 1);
                    for (int k = 0; k < refreshGeneralNum; ++k)
                    {
                        // Levels are bounded by the floor's min and max level settings. A null
                        // result skips that slot, so fewer generals than were drawn may be added.
                        GeneralInfo generalInfo = GeneralManager.Instance.RefreshCommonGeneral(floorInfo.generalMinLevel, floorInfo.generalMaxLevel);
                        if (generalInfo != null)
                        {
                            generalInfo.MapPos = mainCityPos;
                            generalInfo.State = EnumGeneralStatus.Yield;//以名将方式建立的部队无所属城池武将处于游离状态
                            // Soldiers are cleared first, so a general on a non-fighting floor
                            // carries none.
                            generalInfo.LeadSoldier = null;
                            generalInfo.LeadSoldierNum = 0;

                            //随机刷新武将空手带兵
                            if (floorInfo.isFight == 1)
                            {
                                // The soldier pool is whatever SoldierInfoManager returns for type
                                // ID 0. A null or empty pool leaves the general without soldiers,
                                // which keeps it out of a fighting floor's list.
                                int soldierTypeID = 0;
                                ArrayList soldierList = SoldierInfoManager.Instance.GetSoldierList(soldierTypeID);
                                if (soldierList != null && soldierList.Count > 0)
                                {
                                    // Picks one soldier uniformly: Next(0, Count) yields an index
                                    // from 0 to Count - 1.
                                    int idx = random.Next(0, soldierList.Count);
                                    SoldierInfo soldier = (SoldierInfo)soldierList[idx];
                                    //带兵数相当于最大统帅力(不足1兵则理解为0)
                                    int num = 0;
                                    // A positive generalLeadPopulation replaces the general's
                                    // Command as the budget. Integer division rounds down, and
                                    // Math.Max then raises 0 to 1, so a budget of 2 against
                                    // Population 3 still gives one soldier. A budget of 100
                                    // against Population 3 gives 33.
                                    if (floorInfo.generalLeadPopulation <= 0)
                                        num = generalInfo.Command / soldier.Population;
                                    else
                                        num = floorInfo.generalLeadPopulation / soldier.Population;

                                    generalInfo.LeadSoldier = soldier;
                                    generalInfo.LeadSoldierNum = Math.Max(num, 1);
                                }
                            }

                            //直接根据武将列表建立部队信息
                            if (floorInfo.isFight == 1 && generalInfo.LeadSoldier != null && generalInfo.LeadSoldierNum > 0 || floorInfo.isFight == 0)
                            {
                                // Random refreshes can repeat a name. On a clash the name gets "_"
                                // plus the loop index, so a second "Gen" drawn at k = 2 becomes
                                // "Gen_2".
                                if (floorInfo.holdedGeneralList.ContainsKey(generalInfo.Name))
                                    generalInfo.Name += "_" + k.ToString();
                                floorInfo.holdedGeneralList.Add(generalInfo.Name, generalInfo);
                            }
                        }
                    }//for k
                }//if
            }
        }
        /// <summary>
        /// 深度拷贝，负责在武周山作战
        /// </summary>
        /// <returns></returns>
        public BuZhouMountainInfo DeepClone()
        {
            // Copies the whole object graph through a BinaryFormatter round trip in memory. The
            // clone's floor dictionaries and generals are therefore separate objects that can
            // change without touching this instance. Every object reachable from the fields must
            // be serializable, or Serialize throws SerializationException.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            binFormatter.Serialize(stream, this);
            // The stream must be rewound after writing; otherwise Deserialize would start reading
            // at the end and find nothing.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return (BuZhouMountainInfo)binFormatter.Deserialize(stream);
        }
        /// <summary>
        /// 建立楼层部队
        /// </summary>
        /// <param name="floorID"></param>
        /// <returns></returns>
        public ArmyInfo BuildBuZhouMountainFloorArmy(int floorID, MapPosInfo mapPos,int userId)
        {
            // Builds an exploring army at mapPos from the floor's holdedGeneralList, much like
            // BuildElflandFloorArmy but with stat bonuses and four treasure slots for each
            // general. Returns null when the floor is missing, its isFight is not 1, or no general
            // ends up in the army.
            BuZhouMountainFloorInfo floorInfo = GetFloor(floorID);
            // Stat percentages and treasure IDs come from the manager's record for this floor ID,
            // not from this instance's own add and fabao fields. That record is read for every
            // general, so it must exist whenever the floor has generals.
            BuZhouMountainInfo buZhouMountainInfo = BuZhouMountainManager.Instance.GetBuZhouMoutainInfoAdd(floorID);
            if (floorInfo != null && floorInfo.isFight == 1)
            {
                ArmyInfo armyInfo = new ArmyInfo();
                // The army ID joins X and Y with no separator and then appends the current local
                // time in its default string form.
                armyInfo.ArmyID = mapPos.X.ToString() + mapPos.Y.ToString() + System.DateTime.Now.ToString();
                //增加部队标记
                armyInfo.MapPos = mapPos;
                armyInfo.City = null;
                armyInfo.IsInBuZhouMountainManager = true;
                armyInfo.Task = EnumArmyTask.Explore;
                armyInfo.Status = EnumArmyStatus.Residence;
                armyInfo.TargetPos = mapPos;
                // Read once and reused for the name hashes, ArriveTime and WorkStartTime.
                armyInfo.TaskStartTime = FengShenNetwork.Instance.GetTime(0);
                /**
                 * "到过的玩家不能再过去了，需要把的部队标记一下，
                 * 在武周山参战自己产出武将创建的部队不允许召回器召回"
                 */
                armyInfo.IsInBuZhouMountainManager = true;

                armyInfo.EncampmentTimeSpend = new TimeSpendInfo();
                armyInfo.GeneralLeadList = new Hashtable();

                if (floorInfo.holdedGeneralList != null && floorInfo.holdedGeneralList.Count > 0)
                {
                    //按武将等级从高到低排序
                    ArrayList holdedGeneralList = new ArrayList();
                    // Same insertion sort as the Elfland builder: the list ends up ascending by
                    // Level, with equal levels in dictionary order.
                    foreach (GeneralInfo general in floorInfo.holdedGeneralList.Values)
                    {
                        GeneralInfo holdedGeneral = general;
                        int idx = 0;
                        for (; idx < holdedGeneralList.Count; ++idx)
                        {
                            GeneralInfo temp = (GeneralInfo)holdedGeneralList[idx];
                            if (holdedGeneral.Level < temp.Level)
                            {
                                break;
                            }
                        }
                        if (idx >= holdedGeneralList.Count)
                            holdedGeneralList.Add(holdedGeneral);
                        else
                            holdedGeneralList.Insert(idx, holdedGeneral);
                    }

                    // OrderID starts at 0 for the lowest-level general and feeds the name hash.
                    int orderID = 0;
                    foreach (GeneralInfo generalInfo in holdedGeneralList)
                    {
                        GeneralInfo general = generalInfo;
                        ArmyGeneralLeadInfo agli = new ArmyGeneralLeadInfo();
                        agli.OrderID = orderID++;
                        //加成保存
                        agli.General = general.DbSaveClone();
                        // These are int fields, each scaled by its value as a percentage. A
                        // value of 150 gives one and a half times, and 50 gives half.
                        agli.General.Interior = agli.General.Interior * buZhouMountainInfo.adddaofa / 100;
                        // As written, adddaofa scales Interior, addyongwu Force, addmouliu Brains,
                        // addCurrStrength BaseStrength and addInterior BaseEnergy. Integer
                        // division rounds down, so Force 77 at 150 gives 115, and a stored 0 sets
                        // that stat to 0.
                        agli.General.Force = agli.General.Force * buZhouMountainInfo.addyongwu / 100;
                        agli.General.Brains = agli.General.Brains * buZhouMountainInfo.addmouliu / 100;
                        agli.General.BaseStrength = agli.General.BaseStrength * buZhouMountainInfo.addCurrStrength / 100;
                        agli.General.BaseEnergy = agli.General.BaseEnergy * buZhouMountainInfo.addInterior / 100;
                        // ExpectLeadSoldier and Num come from the floor's general, not from the
                        // scaled copy.
                        agli.ExpectLeadSoldier = general.LeadSoldier;
                        agli.InjuredNum = 0;
                        agli.InjuredRate = 0;
                        agli.KillList = new Hashtable();
                        agli.LossNum = 0;
                        agli.MagicUse = 0;
                        agli.Num = general.LeadSoldierNum;


                        // The suffix hashes the map position, the task start time and the
                        // general's OrderID, so generals sharing a ShowName in one call still get
                        // different names; the collision branch below handles a hash clash.
                        int uniqueID = (mapPos.X.ToString() + "_" + mapPos.Y.ToString() + "_" + armyInfo.TaskStartTime.ToString("yyyyMMddHHmmssfff") + "_" + agli.OrderID.ToString()).GetHashCode();
                        // A hash of exactly 0 takes the else branch, so the name gets no sign
                        // character.
                        if (uniqueID > 0)
                            agli.General.Name = agli.General.ShowName + "+" + uniqueID.ToString();
                        else
                            agli.General.Name = agli.General.ShowName + uniqueID.ToString();


                        //新增部队中武将的装备列表(解决玩家没有装备成功产生出战武将时战力无法提升的问题)
                        //判断装备列表不存在则建立列表再插入否则直接插入
                        if (agli.General.EquipList == null)
                        {
                            // The equip table is created only when missing. Existing entries stay,
                            // and the four treasure slots are added beside them.
                            agli.General.EquipList = new Hashtable();
                        }
                        //构造武将的装备列表
                        //武周山打怪副本中未开启助战武将只有四个法宝槽位(加之共五个最多五个装备)
                        for (int i = 1; i <= 4; ++i)
                        {
                            //填充武将装备
                            GeneralEquipInfo geneinfo = new GeneralEquipInfo();
                            // Every slot gets the same fresh defaults: no gems, forge level 0,
                            // endurance 10 of 10, GiftCertificateOpen false and isTie true. Only
                            // the position, goods and trump info differ by slot.
                            geneinfo.HoleGem1 = 0;
                            geneinfo.HoleGem2 = 0;
                            geneinfo.HoleGem3 = 0;
                            geneinfo.ForgeLevel = 0;
                            geneinfo.Endure = 10;
                            geneinfo.CurrMaxEndure = 10;
                            geneinfo.GiftCertificateOpen = false;
                            geneinfo.isTie = true;

                            // Slots 1 to 4 map in order to EquipPos 10 to 13 and to fabao1id
                            // through fabao4id.
                            if (i == 1)
                            {
                                geneinfo.EquipPos = 10;//物品类型(关系到出手顺序)
                                geneinfo.GoodsID = buZhouMountainInfo.fabao1id;
                                GoodsInfo _goodsinfo = GoodsManager.Instance.GetGoods(geneinfo.GoodsID);
                                // The equip key hashes userId, the goods ID and the current time
                                // to the millisecond, so slots holding different goods get
                                // different keys within one call. The goods' Data15 value is
                                // converted to an int to look up the trump info.
                                geneinfo.EquipUniqueID = (userId.ToString() + "-" + _goodsinfo.GoodsID.ToString() + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                geneinfo.Goods = _goodsinfo;
                                GoodsTrumpInfo win = GoodsTrumpInfoManager.Instance.GetItem(System.Convert.ToInt32(_goodsinfo.Data15));
                                geneinfo._trumpInfo = win;

                            }

                            if (i == 2)
                            {
                                geneinfo.GoodsID = buZhouMountainInfo.fabao2id;
                                geneinfo.EquipPos = 11;//物品类型(关系到出手顺序)

                                GoodsInfo _goodsinfo = GoodsManager.Instance.GetGoods(geneinfo.GoodsID);
                                geneinfo.EquipUniqueID = (userId.ToString() + "-" + _goodsinfo.GoodsID.ToString() + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                geneinfo.Goods = _goodsinfo;
                                GoodsTrumpInfo twin = GoodsTrumpInfoManager.Instance.GetItem(System.Convert.ToInt32(_goodsinfo.Data15));
                                geneinfo._trumpInfo = twin;
                            }

                            if (i == 3)
                            {
                                geneinfo.EquipPos = 12;//物品类型(关系到出手顺序)
                                geneinfo.GoodsID = buZhouMountainInfo.fabao3id;
                                GoodsInfo _goodsinfo = GoodsManager.Instance.GetGoods(geneinfo.GoodsID);
                                geneinfo.EquipUniqueID = (userId.ToString() + "-" + _goodsinfo.GoodsID.ToString() + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                geneinfo.Goods = _goodsinfo;
                                GoodsTrumpInfo bur = GoodsTrumpInfoManager.Instance.GetItem(System.Convert.ToInt32(_goodsinfo.Data15));
                                geneinfo._trumpInfo = bur;

                            }

                            if (i == 4)
                            {
                                geneinfo.EquipPos = 13;//物品类型(关系到出手顺序)
                                geneinfo.GoodsID = buZhouMountainInfo.fabao4id;
                                GoodsInfo _goodsinfo = GoodsManager.Instance.GetGoods(geneinfo.GoodsID);
                                geneinfo.EquipUniqueID = (userId.ToString() + "-" + _goodsinfo.GoodsID.ToString() + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                geneinfo.Goods = _goodsinfo;
                                GoodsTrumpInfo aer = GoodsTrumpInfoManager.Instance.GetItem(System.Convert.ToInt32(_goodsinfo.Data15));
                                geneinfo._trumpInfo = aer;

                            }



                            // EquipList is keyed by EquipUniqueID, and Hashtable.Add throws if
                            // that key is already present.
                            agli.General.EquipList.Add(geneinfo.EquipUniqueID, geneinfo);
                        }


                        //更新武将信息表
                        if (GeneralManager.Instance.AddGeneral(agli.General))
                        {
                            //更新武周山部队信息
                            //判断部队的列表为真
                            if (!armyInfo.GeneralLeadList.Contains(agli.General.Name))
                                armyInfo.GeneralLeadList.Add(agli.General.Name, agli);
                            else   //部队的列表为假
                            {
                                //生成随机数
                                Random rand = new Random();
                                // On a name clash the name gets a random number from 1 to 98
                                // appended, because Next excludes 99; for example "A+123" with 45
                                // becomes "A+12345". If the new name also clashes, the general
                                // stays registered with GeneralManager but is only logged and does
                                // not join the army.
                                int num = rand.Next(1, 99);

                                //把随机数重新赋值给名称
                                agli.General.Name += num.ToString();
                                if (!armyInfo.GeneralLeadList.Contains(agli.General.Name))
                                    //二次更新列表存储
                                    armyInfo.GeneralLeadList.Add(agli.General.Name, agli);
                                else
                                {
                                    int xx = 0;
                                    SvLogger.Debug("Hava {0} general not into fight", xx++);
                                    SvLogger.Error("GneralName = {0}.", general.Name);
                                }
                            }
                        }

                        //构造武将装备
                        //先从列表获取杜鹃武将列表
                        foreach (ArmyGeneralLeadInfo Ageli in armyInfo.GeneralLeadList.Values)
                        {
                            PlayerBagEquipInfo pbe = new PlayerBagEquipInfo();

                            //武将ID为构造武将装备的唯一ID 

                            pbe.EquipUniqueID = uniqueID;
                            //进行初始化
                            pbe.HoleGem1 = 0;
                            pbe.HoleGem2 = 0;
                            pbe.HoleGem3 = 0;
                            pbe.ForgeLevel = 0;
                            pbe.Endure = 10;
                            pbe.CurrMaxEndure = 10;
                            pbe.GiftCertificateOpen = false;
                            pbe.isTie = true;


                        }
                    }//for
                }//if

                // These fields are set even when no general joined; the count check below then
                // discards the army.
                armyInfo.TakeResourceList = new Hashtable();
                armyInfo.TaskTimeSpend = new TimeSpendInfo();
                armyInfo.ArriveTime = armyInfo.TaskStartTime;
                armyInfo.WorkStartTime = armyInfo.TaskStartTime;
                armyInfo.WorkEndTime = Convert.ToDateTime("1900-01-01");
                armyInfo.FightResult = 0;

                if (armyInfo.GeneralLeadList.Count > 0)
                    return armyInfo;
            }

            return null;
        }
    }

    /// <summary>
    /// The wire form of a floor: a byte ID, name, description, a bool fight flag, and a nested
    /// general list written last. Floor IDs above 255 do not fit the byte field.
    /// </summary>
    public struct PtElflandFloorInfo
    {
        public byte FloorID;
        public string FloorName;
        public string FloorDescribe;
        public bool IsFight;
        public PtGeneralList GeneralList;

        static public void Write(InStream ins, PtElflandFloorInfo v)
        {
            ins.WriteByte(v.FloorID);
            ins.WriteString(v.FloorName);
            ins.WriteString(v.FloorDescribe);
            ins.WriteBool(v.IsFight);
            PtGeneralList.Write(ins, v.GeneralList);
        }

        /// <summary>
        /// Reads the same order Write produced, with the nested list read last through
        /// PtGuildGeneralList's counterpart, PtGeneralList.Read.
        /// </summary>
        static public void Read(OutStream os, out PtElflandFloorInfo v)
        {
            v = new PtElflandFloorInfo();
            v.FloorID = os.ReadByte();
            v.FloorName = os.ReadString();
            v.FloorDescribe = os.ReadString();
            v.IsFight = os.ReadBool();
            PtGeneralList.Read(os, out v.GeneralList);
        }
    }

    /// <summary>
    /// 名山洞府楼层信息
    /// </summary>
    public class ElflandFloorInfo
    {
        /// <summary>
        /// 楼层ID
        /// </summary>
        public int FloorID = 0;

        /// <summary>
        /// 楼层名称
        /// </summary>
        public string FloorName = "";

        /// <summary>
        /// 楼层描述
        /// </summary>
        public string FloorDescribe = "";

        /// <summary>
        /// 是否可以战斗(1.可以0.不可以)
        /// </summary>
        public int IsFight = 0;

        /// <summary>
        /// 楼层武将生成最小等级
        /// </summary>
        public int GeneralMinLevel = 0;

        /// <summary>
        /// 楼层武将生成最大等级
        /// </summary>
        public int GeneralMaxLevel = 0;

        /// <summary>
        /// 楼层武将最大统帅力
        /// </summary>
        public int GeneralLeadPopulation = 0;

        /// <summary>
        /// 楼层武将生成最少个数
        /// </summary>
        public int GeneralMinNum = 0;

        /// <summary>
        /// 楼层武将生成最多个数
        /// </summary>
        public int GeneralMaxNum = 0;

        /// <summary>
        /// 名山洞府武将信息
        /// </summary>
        public Dictionary<string, ElflandFloorGeneralInfo> FloorGeneralList = new Dictionary<string, ElflandFloorGeneralInfo>();

        /// <summary>
        /// 名山洞府楼层的部队
        /// </summary>
        public Dictionary<string, GeneralInfo> HoldedGeneralList = new Dictionary<string, GeneralInfo>();

        /// <summary>
        /// 增加名山洞府楼层武将
        /// </summary>
        /// <param name="floorGeneral"></param>
        /// <returns></returns>
        public bool AddFloorGeneral(ElflandFloorGeneralInfo floorGeneral)
        {
            // General names are the keys. A repeated name is ignored and false is returned,
            // keeping the first entry.
            if (FloorGeneralList.ContainsKey(floorGeneral.GeneralName))
                return false;

            FloorGeneralList.Add(floorGeneral.GeneralName, floorGeneral);
            return true;
        }

        /// <summary>
        /// 增加名山洞府楼层部队集合
        /// </summary>
        /// <param name="general"></param>
        /// <returns></returns>
        public bool AddHoldedGeneral(GeneralInfo general)
        {
            // HoldedGeneralList is keyed by general Name and is the list BuildElflandFloorArmy
            // reads. A general whose name is already present is rejected with false.
            if (HoldedGeneralList.ContainsKey(general.Name))
                return false;

            HoldedGeneralList.Add(general.Name, general);
            return true;
        }
    }

    /// <summary>
    /// Same layout and field order as PtElflandFloorInfo, so the two produce identical bytes for
    /// identical values.
    /// </summary>
    public struct PtBuZhouMountainFloorInfo
    {
        public byte FloorID;
        public string FloorName;
        public string FloorDescribe;
        public bool IsFight;
        public PtGeneralList GeneralList;

        static public void Write(InStream ins, PtBuZhouMountainFloorInfo v)
        {
            ins.WriteByte(v.FloorID);
            ins.WriteString(v.FloorName);
            ins.WriteString(v.FloorDescribe);
            ins.WriteBool(v.IsFight);
            PtGeneralList.Write(ins, v.GeneralList);
        }

        static public void Read(OutStream os, out PtBuZhouMountainFloorInfo v)
        {
            v = new PtBuZhouMountainFloorInfo();
            v.FloorID = os.ReadByte();
            v.FloorName = os.ReadString();
            v.FloorDescribe = os.ReadString();
            v.IsFight = os.ReadBool();
            PtGeneralList.Read(os, out v.GeneralList);
        }
    }

    /// <summary>
    /// 武周山-武周山楼层信息
    /// </summary>
    [Serializable()]//序列化类
    public class BuZhouMountainFloorInfo
    {
        /// <summary>
        /// 楼层ID
        /// </summary>
        public int floorID = 0;

        /// <summary>
        /// 楼层名称
        /// </summary>
        public string floorName = "";

        /// <summary>
        /// 楼层描述
        /// </summary>
        public string floorDescribe = "";

        /// <summary>
        /// 是否可以战斗(1.可以0.不可以)
        /// </summary>
        public int isFight = 0;

        /// <summary>
        /// 楼层武将生成最小等级
        /// </summary>
        public int generalMinLevel = 0;

        /// <summary>
        /// 楼层武将生成最大等级
        /// </summary>
        public int generalMaxLevel = 0;

        /// <summary>
        /// 楼层武将最大统帅力
        /// </summary>
        public int generalLeadPopulation = 0;

        /// <summary>
        /// 楼层武将生成最少个数
        /// </summary>
        public int generalMinNum = 0;

        /// <summary>
        /// 楼层武将生成最多个数
        /// </summary>
        public int generalMaxNum = 0;

        public string generalName = "";
        public int GeneralSorlderId = 0;
        public int GemeraSorlderNum = 0;

        /// <summary>
        /// 武周山武周山楼层武将信息
        /// </summary>
        public Dictionary<string, BuZhouMountainFloorGeneralInfo> floorGeneralList = new Dictionary<string, BuZhouMountainFloorGeneralInfo>();

        /// <summary>
        /// 武周山-武周山-楼层部队集合
        /// </summary>
        public Dictionary<string, GeneralInfo> holdedGeneralList = new Dictionary<string, GeneralInfo>();

        /// <summary>
        /// 增加武周山楼层武将
        /// </summary>
        /// <param name="floorGeneral"></param>
        /// <returns></returns>
        public bool AddFloorGeneral(BuZhouMountainFloorGeneralInfo floorGeneral)
        {
            // floorGeneralList keys are the values InitByCity passes to GetFamousGeneralItemInfo.
            // A repeated key returns false and keeps the first entry.
            if (floorGeneralList.ContainsKey(floorGeneral.generalName))
                return false;

            floorGeneralList.Add(floorGeneral.generalName, floorGeneral);
            return true;
        }
    }

    /// <summary>
    /// A guild point carries fourteen values. Ints and strings go out in declaration order, the
    /// relation enum goes through the METHOD.EnumFieldRelation helpers, and MainAttackList comes
    /// last via PtKeyValueList.
    /// </summary>
    public struct PtGuildRelatePointInfo
    {
        public int PointID;
        public string PointName;
        public int MainPosX;
        public int MainPosY;
        public string MapArea;
        public int PointIcon;
        public string PointDescribe;
        public int PointItemID;
        public string PointItemName;
        public int OwnerGuildID;
        public string OwnerGuildName;
        public EnumFieldRelation OwnerGuildRelation;
        public int RelateVal;
        public PtKeyValueList MainAttackList;

        static public void Write(InStream ins, PtGuildRelatePointInfo v)
        {
            ins.WriteInt(v.PointID);
            ins.WriteString(v.PointName);
            ins.WriteInt(v.MainPosX);
            ins.WriteInt(v.MainPosY);
            ins.WriteString(v.MapArea);
            ins.WriteInt(v.PointIcon);
            ins.WriteString(v.PointDescribe);
            ins.WriteInt(v.PointItemID);
            ins.WriteString(v.PointItemName);
            ins.WriteInt(v.OwnerGuildID);
            ins.WriteString(v.OwnerGuildName);
            METHOD.EnumFieldRelation_Write(ins, v.OwnerGuildRelation);
            ins.WriteInt(v.RelateVal);
            PtKeyValueList.Write(ins, v.MainAttackList);
        }

        /// <summary>
        /// Must mirror Write exactly. Adding or moving a field in only one of the two methods
        /// misreads everything after it.
        /// </summary>
        static public void Read(OutStream os, out PtGuildRelatePointInfo v)
        {
            v = new PtGuildRelatePointInfo();
            v.PointID = os.ReadInt();
            v.PointName = os.ReadString();
            v.MainPosX = os.ReadInt();
            v.MainPosY = os.ReadInt();
            v.MapArea = os.ReadString();
            v.PointIcon = os.ReadInt();
            v.PointDescribe = os.ReadString();
            v.PointItemID = os.ReadInt();
            v.PointItemName = os.ReadString();
            v.OwnerGuildID = os.ReadInt();
            v.OwnerGuildName = os.ReadString();
            METHOD.EnumFieldRelation_Read(os, out v.OwnerGuildRelation);
            v.RelateVal = os.ReadInt();
            PtKeyValueList.Read(os, out v.MainAttackList);
        }
    }

    /// <summary>
    /// Shares its first seven fields, in the same order, with PtGuildRelatePointInfo. It then ends
    /// with the int GeneralBouns instead of the item, ownership and attack data.
    /// </summary>
    public struct PtGuildGeneralBounsInfo
    {
        public int PointID;
        public string PointName;
        public int MainPosX;
        public int MainPosY;
        public string MapArea;
        public int PointIcon;
        public string PointDescribe;
        public int GeneralBouns;

        static public void Write(InStream ins, PtGuildGeneralBounsInfo v)
        {
            ins.WriteInt(v.PointID);
            ins.WriteString(v.PointName);
            ins.WriteInt(v.MainPosX);
            ins.WriteInt(v.MainPosY);
            ins.WriteString(v.MapArea);
            ins.WriteInt(v.PointIcon);
            ins.WriteString(v.PointDescribe);
            ins.WriteInt(v.GeneralBouns);
        }

        static public void Read(OutStream os, out PtGuildGeneralBounsInfo v)
        {
            v = new PtGuildGeneralBounsInfo();
            v.PointID = os.ReadInt();
            v.PointName = os.ReadString();
            v.MainPosX = os.ReadInt();
            v.MainPosY = os.ReadInt();
            v.MapArea = os.ReadString();
            v.PointIcon = os.ReadInt();
            v.PointDescribe = os.ReadString();
            v.GeneralBouns = os.ReadInt();
        }
    }

    /// <summary>
    /// A count-prefixed list of PtGuildGeneralBounsInfo. Write casts each item, so any other kind
    /// of element throws InvalidCastException.
    /// </summary>
    public class PtGuildGeneralBounsList : ArrayList
    {
        static public void Write(InStream ins, PtGuildGeneralBounsList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtGuildGeneralBounsInfo o in v)
            {
                PtGuildGeneralBounsInfo.Write(ins, o);
            }
        }

        static public void Read(OutStream os, out PtGuildGeneralBounsList v)
        {
            v = new PtGuildGeneralBounsList();
            // A count of zero or less yields an empty list. Any other count reads exactly that
            // many items.
            int cnt = os.ReadInt();
            for (int i = 0; i < cnt; ++i)
            {
                PtGuildGeneralBounsInfo value;
                PtGuildGeneralBounsInfo.Read(os, out value);
                v.Add(value);
            }
        }
    }
}
