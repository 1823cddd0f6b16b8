/*
 * Protocol list of PtKeyValueInfo pairs, serialized as an int count followed by each pair. Because
 * it is a plain list, duplicate keys are kept as separate entries. Write unboxes every element as
 * PtKeyValueInfo.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public class PtKeyValueList : ArrayList
    {
        #region Serialize | Deserialize
        public static void Write(InStream ins, PtKeyValueList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtKeyValueInfo v1 in v)
            {
                PtKeyValueInfo.Write(ins, v1);
            }
        }

        public static void Read(OutStream os, out PtKeyValueList v)
        {
            v = new PtKeyValueList();
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                PtKeyValueInfo v1;
                PtKeyValueInfo.Read(os, out v1);
                v.Add(v1);
            }
        }
        #endregion
    }
}
