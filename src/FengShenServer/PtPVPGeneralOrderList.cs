/*
 * Carries a counted group of PtPVPGeneralOrderInfo entries across the streams as an untyped
 * ArrayList, handing each entry to that struct's own Write and Read.
 */
using System.Collections;

namespace FengShenServer
{
    public class PtPVPGeneralOrderList : ArrayList
    {
        /// <summary>
        /// An int count, then each entry in list order. Read mirrors it.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtPVPGeneralOrderList v)
        {
            ins.WriteInt(v.Count);
            // Every element must be a PtPVPGeneralOrderInfo, or the foreach cast throws.
            foreach (PtPVPGeneralOrderInfo x in v)
            {
                PtPVPGeneralOrderInfo.Write(ins, x);
            }
        }

        public static void Read(VirtualWorld.OutStream os, out PtPVPGeneralOrderList v)
        {
            v = new PtPVPGeneralOrderList();
            // A zero or negative count leaves the list empty.
            for (int num = os.ReadInt(), i = 0; i < num; i++)
            {
                PtPVPGeneralOrderInfo x;
                PtPVPGeneralOrderInfo.Read(os, out x);
                v.Add(x);
            }
        }
    }
}
