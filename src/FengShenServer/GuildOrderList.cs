/*
 * Untyped list of GuildOrder values with a wire format of an int count followed by each order,
 * written by GuildOrder. Read expects the same layout and returns a new list. The write loop casts
 * every element to GuildOrder, so an element of any other type throws.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public class GuildOrderList : ArrayList
    {
        #region Serialize | Deserialize
        public static void Write(InStream ins, GuildOrderList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildOrder v1 in v)
            {
                GuildOrder.Write(ins, v1);
            }
        }

        public static void Read(OutStream os, out GuildOrderList v)
        {
            v = new GuildOrderList();
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                GuildOrder v1;
                GuildOrder.Read(os, out v1);
                v.Add(v1);
            }
        }
        #endregion
    }
}
