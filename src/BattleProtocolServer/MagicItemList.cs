//this is auto-generated file don't modify it!
using System;
using System.Collections;
using System.Collections.Generic;
using VirtualWorld;
using FengShenServer;
namespace BattleProtocolServer
{
    /// <summary>
    /// ArrayList of boxed MagicItem values; Write casts each element back to MagicItem, so an
    /// element of any other type throws InvalidCastException.
    /// </summary>
    public class MagicItemList : ArrayList
    {

        static public void Write(InStream ins, MagicItemList v)
        {
            // The count goes first so Read knows how many items follow.
            ins.WriteInt(v.Count);	//count
            System.Collections.IEnumerator iter = v.GetEnumerator();
            while (iter.MoveNext())
            {
                //Result  MagicItem
                MagicItem.Write(ins, (MagicItem)iter.Current);                
            }
        }

        static public void Read(OutStream os, out MagicItemList v)
            {
            v = new MagicItemList();
            int count = os.ReadInt();
            // A count of zero or less yields an empty list.
            for (int iter = 0; iter < count; iter++)
                {
                MagicItem Result;
                MagicItem.Read(os, out Result);
                v.Add(Result);
                }
        }
    }
}
