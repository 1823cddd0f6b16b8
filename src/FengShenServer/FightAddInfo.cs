/*
 * Four integer fields, all starting at zero, and no behaviour.
 */
namespace FengShenServer
{
    public class FightAddInfo
    {
        public int AddType = 0;
        public int AddRate = 0;
        public int StartRound = 0;
        public int ContinueRound = 0;
    }
}
