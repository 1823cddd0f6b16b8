/*
 * Holds the enemy generals offered in the tower as an untyped ArrayList and moves the whole group
 * across the streams, handing each entry to PtPVPEnemyGeneralInfo.
 */
using System.Collections;

namespace FengShenServer
{
    public class PtPVPEnemyGeneralList : ArrayList
    {
        /// <summary>
        /// An int count, then each entry in list order. Read mirrors it.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtPVPEnemyGeneralList v)
        {
            ins.WriteInt(v.Count);
            // Any element that is not a PtPVPEnemyGeneralInfo makes the foreach cast throw.
            foreach (PtPVPEnemyGeneralInfo x in v)
            {
                PtPVPEnemyGeneralInfo.Write(ins, x);
            }
        }

        public static void Read(VirtualWorld.OutStream os, out PtPVPEnemyGeneralList v)
        {
            v = new PtPVPEnemyGeneralList();
            // A zero or negative count leaves the list empty.
            for (int num = os.ReadInt(), i = 0; i < num; i++)
            {
                PtPVPEnemyGeneralInfo x;
                PtPVPEnemyGeneralInfo.Read(os, out x);
                v.Add(x);
            }
        }
    }
}
