/*
 * A bag entry list sent as an int count followed by that many PtBagGoodsInfo records; Read
 * rebuilds the list in the same order.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public class PtBagGoodsList : ArrayList
    {
        public static void Write(InStream ins, PtBagGoodsList v)
        {
            ins.WriteInt(v.Count);
            // Each element is cast to PtBagGoodsInfo, so an item of any other type in the list
            // throws during Write.
            foreach (PtBagGoodsInfo st in v)
            {
                PtBagGoodsInfo.Write(ins, st);
            }
        }

        public static void Read(OutStream os, out PtBagGoodsList v)
        {
            v = new PtBagGoodsList();
            int iCount = os.ReadInt();
            // A count of zero or less leaves the list empty; each struct that is read is boxed
            // into the ArrayList.
            for (int i = 0; i < iCount; ++i)
            {
                PtBagGoodsInfo st;
                PtBagGoodsInfo.Read(os, out st);
                v.Add(st);
            }
        }
    }    
}
