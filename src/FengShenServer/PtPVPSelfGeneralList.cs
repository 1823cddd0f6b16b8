/*
 * Serializes a list of PtPVPGeneralInfo as an int count followed by each item through
 * PtPVPGeneralInfo.Write. Read reverses this: it creates a new list and reads exactly the counted
 * items, so a zero or negative count yields an empty list.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    public class PtPVPSelfGeneralList : ArrayList
    {
        public static void Write(VirtualWorld.InStream ins, PtPVPSelfGeneralList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtPVPGeneralInfo g in v)
            {
                PtPVPGeneralInfo.Write(ins, g);
            }
        }

        public static void Read(VirtualWorld.OutStream os, out PtPVPSelfGeneralList v)
        {
            v = new PtPVPSelfGeneralList();
            for (int num = os.ReadInt(), i = 0; i < num; i++)
            {
                PtPVPGeneralInfo g;
                PtPVPGeneralInfo.Read(os, out g);
                v.Add(g);
            }
        }
    }
}
