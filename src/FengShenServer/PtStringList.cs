/*
 * An ArrayList of strings, sent as an int count followed by each string through the stream's own
 * string encoding.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    public class PtStringList : ArrayList
    {
        public PtStringList()
            : base()
        {

        }

        public static void Write(VirtualWorld.InStream ins, PtStringList v)
        {
            ins.WriteInt(v.Count);
            // Each element must be a string. Any other type makes the foreach cast throw.
            foreach (string i in v)
            {
                ins.WriteString(i);
            }
        }

        public static void Read(VirtualWorld.OutStream os, out PtStringList v)
        {
            v = new PtStringList();
            // A zero or negative count yields an empty list.
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                string vt;
                vt = os.ReadString(); v.Add(vt);
            }
        }
    }
}
