/*
 * Resets an NPC city's generals each day. AdjustArmy gives each general one of four soldier types
 * at random and fills the troop count to his command. AdjustHero grants experience, applies
 * level-ups and spends the resulting potential on base stats.
 */
using System;

namespace FengShenServer.Game.AI
{
    public class Force:Singleton<Force>
    {
        public void AdjustArmy(int userid)
        {
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);

            Random rand = new Random();
            foreach (GeneralInfo generalInfo in emperor.MainCity.GeneralList.Values)
            {
                // rate runs from 1 to 99: 1 to 25 picks 1000, 26 to 50 picks 1001, 51 to 75 picks
                // 1002, and the 24 values from 76 to 99 pick 1003.
                int rate = rand.Next(1, 100);
                if (rate <= 25)
                {
                    generalInfo.LeadSoldier = SoldierInfoManager.Instance.GetItem(1000);
                }
                else if (rate <= 50)
                {
                    generalInfo.LeadSoldier = SoldierInfoManager.Instance.GetItem(1001);
                }
                else if (rate <= 75)
                {
                    generalInfo.LeadSoldier = SoldierInfoManager.Instance.GetItem(1002);
                }
                else
                {
                    generalInfo.LeadSoldier = SoldierInfoManager.Instance.GetItem(1003);
                }
                generalInfo.LeadSoldierNum = generalInfo.Command;
            }
        }

        public void AdjustHero(int userid)
        {
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);

            Random rand = new Random();
            foreach (GeneralInfo generalInfo in emperor.MainCity.GeneralList.Values)
            {
                // Experience gained is level squared times 150 plus 20000, so a level 10 general
                // gets 15000 + 20000 = 35000.
                generalInfo.CurrExp += generalInfo.Level * generalInfo.Level * 150 + 20000;
                // Several levels can be gained at once; each one subtracts UpgradeExp from the
                // carried experience and adds 3 potential.
                while (generalInfo.CurrExp >= generalInfo.UpgradeExp)
                {
                    generalInfo.CurrExp = generalInfo.CurrExp - generalInfo.UpgradeExp;
                    generalInfo.Level++;
                    generalInfo.Potential += 3;
                }
                if (generalInfo.IsCityGuard)
                {
                    generalInfo.BaseInterior += (int)generalInfo.Potential;
                }
                else
                {
                    // Integer division splits potential into thirds, and the remainder is lost
                    // when Potential is zeroed below; for example, 7 gives 2 to each stat and
                    // drops 1.
                    generalInfo.BaseForce += (int)generalInfo.Potential / 3;
                    generalInfo.BaseInterior += (int)generalInfo.Potential / 3;
                    generalInfo.BaseBrains += (int)generalInfo.Potential / 3;
                }
                generalInfo.Potential = 0;
            }
        }
    }
}
