/*
 * Protocol list of PtGuildGeneralSetInfo structs, sent as an int count followed by each item. Read
 * returns a new list. Write unboxes every element, so an element of any other type throws.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public class PtGuildGeneralSetList : ArrayList
    {
        #region Serialize | Deserialize
        public static void Write(InStream ins, PtGuildGeneralSetList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtGuildGeneralSetInfo v1 in v)
            {
                PtGuildGeneralSetInfo.Write(ins, v1);
            }
        }

        public static void Read(OutStream os, out PtGuildGeneralSetList v)
        {
            v = new PtGuildGeneralSetList();
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                PtGuildGeneralSetInfo v1;
                PtGuildGeneralSetInfo.Read(os, out v1);
                v.Add(v1);
            }
        }
        #endregion
    }
}
