/*
 * Count-prefixed list of PtGeneralEquipInfo on the wire: Write sends the count then each entry,
 * and Read builds a new list with that many entries.
 */
using System;

namespace FengShenServer
{
    public class PtGeneralEquipList : System.Collections.ArrayList
    {
        public static void Write(VirtualWorld.InStream ins, FengShenServer.PtGeneralEquipList v)
        {
            ins.WriteInt(v.Count);
            // foreach casts every element, so an element that is not a PtGeneralEquipInfo throws
            // InvalidCastException.
            foreach (FengShenServer.PtGeneralEquipInfo d in v) { FengShenServer.PtGeneralEquipInfo.Write(ins, d); }
        }
        public static void Read(VirtualWorld.OutStream os, out FengShenServer.PtGeneralEquipList v)
        {
            v = new PtGeneralEquipList();
            int c = os.ReadInt();
            for (int i = 0; i < c; i++)
            {
                FengShenServer.PtGeneralEquipInfo d;
                FengShenServer.PtGeneralEquipInfo.Read(os, out d);
                v.Add(d);
            }
        }
    }

}
