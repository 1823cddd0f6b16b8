/*
 * Holds plain data types for hotel refresh settings, famous generals, exploration state and
 * general skills, plus the horse stable logic. The list types serialize as an int count followed
 * by each item's fields in declaration order, and Read rebuilds the same shape from an OutStream.
 * HorseManager is reached through one static instance. Its Init copies every equip goods whose
 * Data1 converts to the horse type into a table keyed by horse name. ReflashHorseInStable and
 * GetHorseInfo then read only that table, so they see only horses loaded by the time Init ran.
 */
using System;
using System.Collections;
using VirtualWorld;
using FengShenServer;
using ServerUtility;

namespace FengShenServer
{
    public class HotelRefreshGeneralTimeCfgInfo
    {
        public DateTime StartTime = new DateTime();
        public DateTime EndTime = new DateTime();
        public int RandBaseNum = 0;
        public int RateNum1 = 0;
        public int RateNum2 = 0;
        public string RdmInfo1 = "";
        public string RdmInfo2 = "";
        public string RdmInfo3 = "";
        public string RdmInfo4 = "";
        public string RdmInfo5 = "";
        public string RdmInfo6 = "";
        public string RdmInfo7 = "";
        public string RdmInfo8 = "";
        public string RdmInfo9 = "";
        public string RdmInfo10 = "";
    }

    public class FamousGeneralItemInfo
    {
        public string Name = "";
        public int Gender = 0;
        public int Icon = 0;
        public int Church = 0;
        public string Describe = "";
        public int ProfessionType = 0;
        public int Weapon = 0;
        public int CaptiveRate = 0;
        public int Level = 0;
        public int Price = 0;
        public int GenGu = 0;
        public int Strength = 0;
        public int Energy = 0;
        public int Interior = 0;
        public int Force = 0;
        public int Brains = 0;
        public int InitInterior = 0;
        public int InitForce = 0;
        public int InitBrains = 0;
        public string FavorName = "";     
    }

    public class OnlyFamousGenaralInfo
    {
        public FamousGeneralItemInfo FamGeneral = new FamousGeneralItemInfo();
        public Int16 IsCaptive = 0;
        public Int16 Arisen = 0;
        public Int16 locality = 0; 
        public Int16 localitylevel = 0; 
        public Int16 IsRefresh = 0; 
    }

    public class MetempsychosisCfgInfo
    {
        public int UseType;
        public int GeneralLevel;
        public double Data1;
        public double Data2;
        public double Data3;
    }

    public class AlloSolderInfoList:ArrayList
    {  
        /// <summary>
        /// The count is written first so Read knows how many items follow. An empty list writes
        /// just a zero count.
        /// </summary>
        public static void Write(InStream ins, AlloSolderInfoList v)
        {
            ins.WriteInt(v.Count);
            foreach(AlloSolderInfo item in v)
            {
                AlloSolderInfo.Write(ins, item);
            }
        }
        
        /// <summary>
        /// Reads the count and then exactly that many items. A zero or negative count yields an
        /// empty list because the loop never runs.
        /// </summary>
        public static void Read(OutStream os, out AlloSolderInfoList v)
        {
            v = new AlloSolderInfoList();
            for (int num = os.ReadInt(), i = 0; i<num; i++ )
            {
                AlloSolderInfo temp;
                AlloSolderInfo.Read(os, out temp);
                v.Add(temp);
            }
            
        }
    }

    /// <summary>
    /// Wire order is generalName, leadSoldierID, leadSoldierNum. AlloSolderInfoList writes each of
    /// its items with this layout.
    /// </summary>
    public struct AlloSolderInfo
    {
        public string generalName;
        public int leadSoldierID;
        public int leadSoldierNum;

        public static void Write(InStream ins, AlloSolderInfo v)
        {
            ins.WriteString(v.generalName);
            ins.WriteInt(v.leadSoldierID);
            ins.WriteInt(v.leadSoldierNum);
        }

        public static void Read(OutStream os, out AlloSolderInfo v)
        {
            v = new AlloSolderInfo();
            v.generalName = os.ReadString();
            v.leadSoldierID = os.ReadInt();
            v.leadSoldierNum = os.ReadInt();
        }
    }

    public class SpecialGenGuGeneralInfo
    {
        public string Name;
        public int NeedInitGenGu;
        public int MaxGenGu;
    }

    public class HorseManager
    {

        public HorseManager()
        { 

        }
        /// <summary>
        /// Created eagerly when the type loads. The public constructor still allows separate
        /// instances, and each of those has its own empty table.
        /// </summary>
        private static HorseManager _instance=new HorseManager();
        public static HorseManager Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// Maps horse name to HorseInfo. When two goods share a name, the later one overwrites the
        /// earlier one during Init.
        /// </summary>
        private Hashtable _horseList = new Hashtable();

        public void Init()
        {
            // The table is never cleared, so calling Init again overwrites or adds entries but
            // never removes horses that are no longer present.
            if (_horseList == null)
                _horseList = new Hashtable();
            Hashtable hs = GoodsManager.Instance.GetClassGoodsList(EnumGoodsClass.Equip);
            foreach (GoodsInfo g in hs.Values)
            {
                // Data1 holds the equip type as text. Any goods whose Data1 converts to a value
                // other than the horse type is skipped.
                int type = HTBaseFunc.StringToInt32(g.Data1);

                if (type == (int)EnumEquipType.ET_HORSE)
                {
                    HorseInfo hi = new HorseInfo();
                    hi.InitInfo(g);
                    _horseList[hi.horseName] = hi;
                }
            }
        }

        /// <summary>
        /// Using goods bypasses the cooldown entirely. Otherwise the wait is 60 minus (level - 1)
        /// minutes, counted from lastFlashTime against the local DateTime.Now. For example, level 1
        /// waits 60 minutes and level 30 waits 31.
        /// </summary>
        public bool CheckCanReflash(int horseStableLevel, DateTime lastFlashTime, bool useGoods)
        {
            if (useGoods)
                return true;

            int minute = 60 - (horseStableLevel-1);

            DateTime refrestTime = lastFlashTime.AddMinutes(minute);
            if (refrestTime <= DateTime.Now)
            {
                return true;
            }
            else
                return false;
        }



        public ArrayList ReflashHorseInStable(int horseStabelLevel)
        {
            int stableGoodsNum = 0;
            // Level bands map to slot counts: 1–5 gives 1, 6–11 gives 2, 12–17 gives 3, 18–23
            // gives 4, 24–29 gives 5, and exactly 30 gives 6. Any level below 1 or above 30 leaves
            // zero slots, so an empty list is returned.
            if (1 <= horseStabelLevel && horseStabelLevel < 6)
            {
                stableGoodsNum = 1;
            }
            else if (6 <= horseStabelLevel && horseStabelLevel < 12)
            {
                stableGoodsNum = 2;
            }
            else if (12 <= horseStabelLevel && horseStabelLevel < 18)
            {
                stableGoodsNum = 3;
            }
            else if (18 <= horseStabelLevel && horseStabelLevel < 24)
            {
                stableGoodsNum = 4;
            }
            else if (24 <= horseStabelLevel && horseStabelLevel < 30)
            {
                stableGoodsNum = 5;
            }
            else if (horseStabelLevel == 30)
            {
                stableGoodsNum = 6;
            }

            // Draws from the shared Random on FengShenNetwork rather than creating a local one.
            Random rdm = FengShenNetwork.Instance._rdm;
            ArrayList ar = new ArrayList();
            for (int i = 0; i < stableGoodsNum; i++)
            {
                // Next(1, 1000) excludes its upper bound, so r is 1 to 999. Each horse owns the
                // half-open band [getMinRmd, getMaxRmd).
                int r = rdm.Next(1, 1000);
                // Hashtable iteration order is unspecified, so if bands overlap, whichever horse
                // is found first wins. If no band holds r, nothing is added and i is not rolled
                // back, so the result has fewer entries than slots.
                foreach (HorseInfo hi in _horseList.Values)
                {
                    if (hi.getMinRmd <= r && r < hi.getMaxRmd)
                    {
                        // A horse with quality above 1 is kept only when Next(0, 10) returns 0, a
                        // one-in-ten chance. Otherwise i-- makes the loop redraw this slot, so a
                        // rejection does not reduce the count.
                        if (hi.horseQuality > 1)
                        {
                            int twentyHundredOne = rdm.Next(0, 10);
                            if (twentyHundredOne != 0)
                            {
                                i--;
                                break;
                            }

                        }

                        // The same HorseInfo can be added in more than one slot.
                        ar.Add(hi);
                        break;
                    }
                }
            }

            return ar;
        }

        /// <summary>
        /// Looks the horse up by its goods name. The Hashtable indexer returns null when that name
        /// is missing, so the method then returns null.
        /// </summary>
        public HorseInfo GetHorseInfo(int horseID)
        {
            GoodsInfo g = GoodsManager.Instance.GetGoods(horseID);
            return (HorseInfo)_horseList[g.GoodsName];
        }
    }
    
    public class ElflandExploreInfo
    {
        public ElflandInfo Elfland = null;
        public int ExploredFloor = 0;
        public int ResidenceFloor = 0;
        public DateTime LastExploreTime = Convert.ToDateTime("1900-01-01");
    }

    
    public class PtGeneralSkillInfoList : ArrayList
    {
        /// <summary>
        /// Writes the count and then each skill with PtGeneralSkillInfo.Write. Any element of
        /// another type makes the foreach cast throw InvalidCastException.
        /// </summary>
        public static void Write(InStream ins, PtGeneralSkillInfoList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtGeneralSkillInfo s in v)
            {
                PtGeneralSkillInfo.Write(ins, s);
            }
        }

        public static void Read(OutStream os, out PtGeneralSkillInfoList v)
        {
            v = new PtGeneralSkillInfoList();
            for (int num = os.ReadInt(), i = 0; i < num; i++)
            {
                PtGeneralSkillInfo s;
                PtGeneralSkillInfo.Read(os, out s);
                v.Add(s);
            }
        }
    }

    /// <summary>
    /// Wire order is name, SkillID, Level, Describ, AddRate. Read must consume the fields in
    /// exactly this order.
    /// </summary>
    public struct PtGeneralSkillInfo
    {
        public string name;
        public int SkillID;
        public int Level;
        public string Describ;
        public int AddRate;

        public static void Write(InStream ins, PtGeneralSkillInfo v)
        {
            ins.WriteString(v.name);
            ins.WriteInt(v.SkillID);
            ins.WriteInt(v.Level);
            ins.WriteString(v.Describ);
            ins.WriteInt(v.AddRate);
        }

        public static void Read(OutStream os, out PtGeneralSkillInfo v)
        {
            v = new PtGeneralSkillInfo();
            v.name = os.ReadString();
            v.SkillID = os.ReadInt();
            v.Level = os.ReadInt();
            v.Describ = os.ReadString();
            v.AddRate = os.ReadInt();
        }
    }


    public class BuZhouMountainExploreInfo
    {
        public BuZhouMountainInfo buZhouMountainInfo = null;
        public int ExploredFloor = 0;
        public int ResidenceFloor = 0;
        public DateTime LastExploreTime = Convert.ToDateTime("1900-01-01");
        public int leaveExploreCnt = 0;
    }

    public class RevertGeneralInfo
    {
        public int ElflandID = 0;
        public int FloorID = 0;
        public bool IsRevert = false;
        public GeneralInfo _general = new GeneralInfo();
        public GeneralInfo _revertgeneral = new GeneralInfo();
    }

    public class ElflandFloorGeneralInfo
    {
        public string GeneralName = "";
        public int LeadSoldierID = 0;
        public int LeadSoldierNum = 0;
    }
   

}
