/*
 * Equips a list of generals with soldiers for a field army at a given level. Each general draws a
 * random soldier type from a shared pool, and the army level limits which types are kept. Bow and
 * Vehicle counts carry across the whole list, so the order of generals affects which ones get
 * those types. The troop count comes from BaseNum, or from each general's Command when BaseNum is
 * not positive.
 */
namespace FengShenServer
{
    using System;
    using System.Collections;

    public class FieldArmyGenLevelInfo
    {
        public int BaseNum = 0;
        public int Level = 0;
        public int MaxGeneralLevel = 0;
        public int MaxGeneralNum = 0;
        public int MinGeneralLevel = 0;
        public int MinGeneralNum = 0;

public bool GenSoldier(ArrayList generalList)
{
    // A null or empty list returns false. Any other list returns true, even if no soldier pool was
    // found and no general was changed.
    if ((generalList == null) || (generalList.Count == 0))
    {
        return false;
    }
    Random random = FengShenNetwork.Instance._rdm;
    int num = this.BaseNum;
    int num2 = 0;
    int num3 = 0;
    foreach (GeneralInfo info in generalList)
    {
        int soldierClass = 0;
        if (info.LeadSoldierNum == -1)
        {
            soldierClass = 4;
        }
        ArrayList soldierList = SoldierInfoManager.Instance.GetSoldierList(soldierClass);
        if ((soldierList != null) && (soldierList.Count > 0))
        {
            int index = random.Next(0, soldierList.Count);
            SoldierInfo info2 = (SoldierInfo) soldierList[index];
            bool flag = false;
            // Below level 1, only Spear is kept. Below 3, Bow and Vehicle are rejected. Below 5,
            // Vehicle is rejected. Below 7, at most one Bow and one Vehicle are allowed. From
            // level 7 up, at most two Bows are allowed.
            if ((this.Level < 1) && (info2.SoldierClass != EnumSoldierClass.Spear))
            {
                flag = true;
            }
            else if ((this.Level < 3) && ((info2.SoldierClass == EnumSoldierClass.Bow) || (info2.SoldierClass == EnumSoldierClass.Vehicle)))
            {
                flag = true;
            }
            else if ((this.Level < 5) && (info2.SoldierClass == EnumSoldierClass.Vehicle))
            {
                flag = true;
            }
            else if ((this.Level < 7) && (((info2.SoldierClass == EnumSoldierClass.Bow) && (num2 > 0)) || ((info2.SoldierClass == EnumSoldierClass.Vehicle) && (num3 > 0))))
            {
                flag = true;
            }
            else if ((info2.SoldierClass == EnumSoldierClass.Bow) && (num2 > 1))
            {
                flag = true;
            }
            if (flag)
            {
                // A rejected pick becomes the first Spear in the pool. If the pool has no Spear,
                // the rejected pick stays.
                foreach (SoldierInfo info3 in soldierList)
                {
                    if (info3.SoldierClass == EnumSoldierClass.Spear)
                    {
                        info2 = info3;
                        break;
                    }
                }
            }
            if (info2.SoldierClass == EnumSoldierClass.Bow)
            {
                num2++;
            }
            else if (info2.SoldierClass == EnumSoldierClass.Vehicle)
            {
                num3++;
            }
            int num6 = 0;
            // For example, BaseNum 0, Command 300 and Population 2 give 150. BaseNum 100 with
            // Population 3 gives 33.
            if (num <= 0)
            {
                num6 = info.Command / info2.Population;
            }
            else
            {
                num6 = num / info2.Population;
            }
            info.LeadSoldier = info2;
            info.LeadSoldierNum = Math.Max(num6, 1);
        }
    }
    return true;
}
    }
}
