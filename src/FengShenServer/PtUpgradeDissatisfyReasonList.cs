/*
 * Protocol list of PtUpgradeDissatisfyReasonItem, sent as an int count followed by each item, and
 * nested inside PtUpgradeQueryResultItem. Read builds a new list holding exactly count items, read
 * in order.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public class PtUpgradeDissatisfyReasonList : ArrayList
    {
        #region Serialize | Deserialize
        public static void Write(InStream ins, PtUpgradeDissatisfyReasonList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtUpgradeDissatisfyReasonItem v1 in v)
            {
                PtUpgradeDissatisfyReasonItem.Write(ins, v1);
            }
        }

        public static void Read(OutStream os, out PtUpgradeDissatisfyReasonList v)
        {
            v = new PtUpgradeDissatisfyReasonList();
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                PtUpgradeDissatisfyReasonItem v1;
                PtUpgradeDissatisfyReasonItem.Read(os, out v1);
                v.Add(v1);
            }
        }
        #endregion
    }
}
