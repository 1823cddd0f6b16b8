/*
 * Holds one fight's ID with its attacking and defending armies.
 */
namespace FengShenServer
{
    public class FightInfo
    {
        public int FightID = 0;
        public ArmyInfo AttackArmy = null;
        public ArmyInfo DefenceArmy = null;
    }
}
