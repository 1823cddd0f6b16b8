/*
 * Defines the upgrade query wire types: an item holding a target ID, a target level and a one-byte
 * DoubleNum, a list of such items, and a list of result items. Both lists serialize as an int
 * count followed by each element's own Write. Read builds a new list by reading that many
 * elements, so writer and reader must agree on the element layout.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public struct PtUpgradeQueryItem
    {
        public int NamedID;
        public int TargetLevel;
        /// <summary>
        /// DoubleNum is a single byte, so it can only carry values from 0 to 255.
        /// </summary>
        public byte DoubleNum;

        public static void Write(InStream ins, PtUpgradeQueryItem v)
        {
            ins.WriteInt(v.NamedID);
            ins.WriteInt(v.TargetLevel);
            ins.WriteByte(v.DoubleNum);
        }

        public static void Read(OutStream os, out PtUpgradeQueryItem v)
        {
            v = new PtUpgradeQueryItem();
            v.NamedID = os.ReadInt();
            v.TargetLevel = os.ReadInt();
            v.DoubleNum = os.ReadByte();
        }
    }
    public class PtUpgradeQueryList : ArrayList
    {
        public static void Write(InStream ins, PtUpgradeQueryList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtUpgradeQueryItem fri in v)
            {
                PtUpgradeQueryItem.Write(ins, fri);
            }
        }

        public static void Read(OutStream os, out PtUpgradeQueryList v)
        {
            v = new PtUpgradeQueryList();
            for (int num = os.ReadInt(), i = 0; i < num; i++)
            {
                PtUpgradeQueryItem temp;
                PtUpgradeQueryItem.Read(os, out temp);
                v.Add(temp);
            }
        }
    }

    /// <summary>
    /// Elements must be PtUpgradeQueryResultItem values. Any other item type makes the foreach cast
    /// throw InvalidCastException during Write.
    /// </summary>
    public class PtUpgradeQueryResultList : ArrayList
    {
        public static void Write(InStream ins, PtUpgradeQueryResultList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtUpgradeQueryResultItem fri in v)
            {
                PtUpgradeQueryResultItem.Write(ins, fri);
            }
        }

        public static void Read(OutStream os, out PtUpgradeQueryResultList v)
        {
            v = new PtUpgradeQueryResultList();
            for (int num = os.ReadInt(), i = 0; i < num; i++)
            {
                PtUpgradeQueryResultItem temp;
                PtUpgradeQueryResultItem.Read(os, out temp);
                v.Add(temp);
            }
        }
    }
}
