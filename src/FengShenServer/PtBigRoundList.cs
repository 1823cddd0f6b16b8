/*
 * Protocol list of PtBigRound, written as an int count followed by each round.
 * ConvertPointFightStateInfo in BeachheadBattleManager fills it from the stored fight report. Read
 * creates a new list holding exactly count items.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    public class PtBigRoundList : ArrayList
    {
        #region Serialize | Deserialize
        public static void Write(InStream ins, PtBigRoundList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtBigRound v1 in v)
            {
                PtBigRound.Write(ins, v1);
            }
        }

        public static void Read(OutStream os, out PtBigRoundList v)
        {
            v = new PtBigRoundList();
            int count = os.ReadInt();
            for (int i = 0; i < count; i++)
            {
                PtBigRound v1;
                PtBigRound.Read(os, out v1);
                v.Add(v1);
            }
        }
        #endregion
    }
}
