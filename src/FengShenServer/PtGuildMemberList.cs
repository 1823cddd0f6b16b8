/*
 * An ArrayList of PtGuildMember, sent as an int count followed by each member through
 * PtGuildMember's own Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    public class PtGuildMemberList : ArrayList
    {
        public PtGuildMemberList()
            : base()
        {

        }

        public static void Write(VirtualWorld.InStream ins, PtGuildMemberList v)
        {
            ins.WriteInt(v.Count);
            // Each element must be a PtGuildMember. Any other type makes the foreach cast throw.
            foreach (PtGuildMember item in v)
            {
                PtGuildMember.Write(ins, item);
            }
        }

        public static void Read(VirtualWorld.OutStream os, out PtGuildMemberList v)
        {
            v = new PtGuildMemberList();
            // Read trusts this count. A zero or negative value gives an empty list, and a larger
            // one reads that many members.
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                PtGuildMember vt; PtGuildMember.Read(os, out vt);
                v.Add(vt);
            }
        }
    }
}
