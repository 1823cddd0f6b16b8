/*
 * A Condition built from another one, exposing Data2 as a read-only Level.
 */
namespace FengShenServer.Game
{
    public class ConditionLevel : Condition
    {
        public ConditionLevel(Condition c)
            : base(c)
        {
        }

        public int Level
        {
            get { return Data2; }
        }
    }
}
