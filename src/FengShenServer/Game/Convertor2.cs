/*
 * Copies the matching fields of a CastResult into a CastInfo for the wire; UsedMana and RemainMana
 * are not carried over.
 */
using BattleProtocolServer;

namespace FengShenServer.Game
{
    public static class Convertor2
    {
        static public void CastConvertor(CastResult inC, ref CastInfo outC)
        {
            outC.MagicId = inC.MagicId;
            outC.Target1 = inC.Target1;
            outC.Target2 = inC.Target2;
            outC.Effect1 = inC.Effect1;
            outC.Effect2 = inC.Effect2;
            outC.Value1 = inC.Value1;
            outC.Value2 = inC.Value2;
            outC.Precedence = inC.Precedence;
        }

    }

  
}
