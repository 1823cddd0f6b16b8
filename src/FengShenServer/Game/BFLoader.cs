/*
 * Builds a BattleField, initialises it with both sides' ids and objects, and returns it as
 * IBattleField.
 */
using FengShenServer.Game;
using FengShenServer;

namespace FengShenServer.Game
{
    public static class BFLoader
    {
        public static IBattleField GetBattleField(int aid, object a, int did, object d)
        {
            IBattleField field = new BattleField();
            field.Init(aid, a, did, d);
            return field;
        }
    }
}
