/*
 * An ArrayList of GuildMember, sent as an int count followed by each member through GuildMember's
 * own Write and Read.
 */
using System;
using System.Collections;

namespace GuildProtocolServer
{
    public class GuildMemberList : ArrayList
    {
        public GuildMemberList()
            : base()
        {

        }

        public static void Write(VirtualWorld.InStream ins, GuildMemberList v)
        {
            ins.WriteInt(v.Count);
            // Every element must be a GuildMember, or the foreach cast throws.
            foreach (GuildMember item in v)
            {
                GuildMember.Write(ins, item);
            }
        }

        public static void Read(VirtualWorld.OutStream os, out GuildMemberList v)
        {
            v = new GuildMemberList();
            // A zero or negative count yields an empty list.
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                GuildMember vt; GuildMember.Read(os, out vt);
                v.Add(vt);
            }
        }
    }
}
