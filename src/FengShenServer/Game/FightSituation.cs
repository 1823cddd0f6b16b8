/*
 * Abstract base for fight results; its protected constructor limits creation to subclasses.
 */
namespace FengShenServer.Game
{
    // 战斗结果基类
    public abstract class FightSituation
    {
        protected FightSituation()
        {

        }

    }
}
