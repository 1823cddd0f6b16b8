/*
 * Per-level technology data. It has the requirement lists from LevelRequireBase plus a table of
 * bonuses keyed by target ID, which is created on the first add and read through GetLevelAdd.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    public class TechnologyLevelInfo : LevelRequireBase
    {
        public TimeSpendInfo BuildSpend;             // 升级所耗费的时间
        public Hashtable LevelAddList = null;

        public bool AddLevelAdd(int iTargetNamedID, int addNum)       
        {
            TechnologyLevelAddInfo al = new TechnologyLevelAddInfo();
            al.TargetNamedID = iTargetNamedID;
            al.AddNum = addNum;
            if (LevelAddList == null)
            {
                LevelAddList = new Hashtable();
            }
            // Hashtable.Add throws ArgumentException if the same target ID is added twice for one
            // level.
            LevelAddList.Add(al.TargetNamedID, al);
            return true;
        }

        public bool AddLevelAdd(TechnologyLevelAddInfo addInfo)
        {
            if (LevelAddList == null)
            {
                LevelAddList = new Hashtable();
            }
            
            LevelAddList.Add(addInfo.TargetNamedID, addInfo);
            return true;
        }

        public string Describe = "";

        public TechnologyLevelAddInfo GetLevelAdd(int targetNamedID)
        {
            // Returns null both when no bonus was ever added and when this target has no entry.
            if (LevelAddList != null && LevelAddList.Contains(targetNamedID))
            {
                return (TechnologyLevelAddInfo)LevelAddList[targetNamedID];
            }
            else
                return null;
        }

    }

}
