/*
 * Load does nothing and GetLogicUnit returns null for every id.
 */
namespace FengShenServer.Game
{
    public static class ScriptCore
    {
        public static void Load()
        {
        }

        public static EffectLogic GetLogicUnit(int id)
        {
            return null;
        }
    }
}
