/*
 * An ArrayList of bytes, sent as an int count followed by one byte per element.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    public class PtByteList : ArrayList
    {
        public PtByteList()
            : base()
        {

        }

        public static void Write(VirtualWorld.InStream ins, PtByteList v)
        {
            ins.WriteInt(v.Count);
            // Each element must be a boxed byte. Any other type, even a boxed int, makes the
            // foreach cast throw.
            foreach (byte i in v)
            {
                ins.WriteByte(i);
            }
        }

        public static void Read(VirtualWorld.OutStream os, out PtByteList v)
        {
            v = new PtByteList();
            int count = os.ReadInt();
            // A zero or negative count leaves the list empty.
            for (int i = 0; i < count; i++)
            {
                byte vt;
                vt = os.ReadByte(); v.Add(vt);
            }
        }
    }
}
