/*
 * Serializes guild reputation records and timed guild user records to and from a binary stream.
 * Each struct writes its fields in a fixed order and reads them back in that same order. Each list
 * class writes an int count followed by that many records, and reads the count back to know how
 * many records to decode. Write methods take an InStream and Read methods an OutStream, so data
 * written by one type's Write is decoded by that type's Read.
 */
using System;
using VirtualWorld;

namespace FengShenServer
{
    public class PtGuildReputationList : System.Collections.ArrayList
    {
        public static void Write(InStream ins, PtGuildReputationList v)
        {
            // The count prefix is the only framing for the list, so an empty list writes just 0
            // and Read then returns an empty list.
            ins.WriteInt(v.Count);
            // The foreach casts each untyped ArrayList element, so an element of any other type
            // throws InvalidCastException partway through the write.
            foreach (PtGuildReputationInfo i in v) { PtGuildReputationInfo.Write(ins, i); }
        }

        public static void Read(OutStream os, out PtGuildReputationList v)
        {
            v = new PtGuildReputationList();
            // For example, a count of 2 makes the loop decode two records, each reading its own
            // fields in turn from the stream.
            int length = (int)os.ReadInt();
            for (int i = 0; i < length; ++i)
            {
                PtGuildReputationInfo ptGuildReputationInfo;
                PtGuildReputationInfo.Read(os, out ptGuildReputationInfo);
                v.Add(ptGuildReputationInfo);
            }
        }
    }

    public class PtOverTimeGuildUserList : System.Collections.ArrayList
    {
        public static void Write(InStream ins, PtOverTimeGuildUserList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtOverTimeGuildUserInfo i in v) { PtOverTimeGuildUserInfo.Write(ins, i); }
        }

        public static void Read(OutStream os, out PtOverTimeGuildUserList v)
        {
            v = new PtOverTimeGuildUserList();
            int length = (int)os.ReadInt();
            for (int i = 0; i < length; ++i)
            {
                PtOverTimeGuildUserInfo ptGuildCivilContributionInfo;
                PtOverTimeGuildUserInfo.Read(os, out ptGuildCivilContributionInfo);
                v.Add(ptGuildCivilContributionInfo);
            }
        }
    }

    public struct PtGuildReputationInfo
    {
        public int UserID;
        public string LoginName;
        public long GuildReputation;
        public int GuildId; 

        public static void Write(InStream ins, PtGuildReputationInfo v)
        {
            // Read below must consume fields in exactly this order, because swapping any two would
            // misalign every field after them.
            ins.WriteInt(v.UserID);
            ins.WriteString(v.LoginName);
            ins.WriteLong(v.GuildReputation);
            ins.WriteInt(v.GuildId);
        }
        public static void Read(OutStream os, out PtGuildReputationInfo v)
        {
            v = new PtGuildReputationInfo();
            v.UserID = os.ReadInt();
            v.LoginName = os.ReadString();
            v.GuildReputation = os.ReadLong();
            v.GuildId = os.ReadInt();
        }
    }

    public struct PtOverTimeGuildUserInfo
    {
        public int UserID;
        public int GuildId;
        public string GuildName;
        public string CreateTime; 

        public static void Write(InStream ins, PtOverTimeGuildUserInfo v)
        {
            // Two ints and then two strings are written here, and Read matches them field for
            // field in the same order.
            ins.WriteInt(v.UserID);
            ins.WriteInt(v.GuildId);
            ins.WriteString(v.GuildName);
            ins.WriteString(v.CreateTime);
        }
        public static void Read(OutStream os, out PtOverTimeGuildUserInfo v)
        {
            v = new PtOverTimeGuildUserInfo();
            v.UserID = os.ReadInt();
            v.GuildId = os.ReadInt();
            v.GuildName = os.ReadString();
            v.CreateTime = os.ReadString();
        }
    }
}
