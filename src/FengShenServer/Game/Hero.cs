/*
 * A Fighter whose new-round hook only calls the base version. Its forcing, attack, damage and
 * defeat overrides are empty, so nothing happens there.
 */
namespace FengShenServer.Game
{
    public class Hero : Fighter
    {
        public Hero(BattleTeam team)
            : base(team)
        {
        }

        public override void OnNewRound(Fighter opponent)
        {
            base.OnNewRound(opponent);
        }

        public override void OnForcing(Fighter opponent)
        {
        }

        public override void OnAttack(Fighter opponent)
        {
        }

        public override void OnDamage(Fighter opponent)
        {
        }

        public override void OnDefeat(Fighter opponent)
        {
        }
    }
}
