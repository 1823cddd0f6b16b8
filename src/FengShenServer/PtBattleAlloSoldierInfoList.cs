/*
 * List of PtBattleAlloSoldierInfo with its wire form: an int count, then each item.
 * BeachheadBattleManager converts each entry with AllocateInfo.Convert before allocating soldiers.
 * Write casts every element, so items of another type throw.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public class PtBattleAlloSoldierInfoList : ArrayList
    {
        #region Serialize | Deserialize
        public static void Write(InStream ins, PtBattleAlloSoldierInfoList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtBattleAlloSoldierInfo v1 in v)
            {
                PtBattleAlloSoldierInfo.Write(ins, v1);
            }
        }

        public static void Read(OutStream os, out PtBattleAlloSoldierInfoList v)
        {
            v = new PtBattleAlloSoldierInfoList();
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                PtBattleAlloSoldierInfo v1;
                PtBattleAlloSoldierInfo.Read(os, out v1);
                v.Add(v1);
            }
        }
        #endregion
    }
}
