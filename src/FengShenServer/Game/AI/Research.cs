using System;

namespace FengShenServer.Game.AI
{
    public class Research:Singleton<Research>
    {
        public void Upgrade(int userid)
        {
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);
            Random rand = new Random();
            // The upper bound of Next is exclusive, so Stratagem itself is never chosen. Only
            // values between the two in enum order are chosen.
            EnumNamed techType = (EnumNamed)rand.Next((int)EnumNamed.HiGunneryTech, (int)EnumNamed.Stratagem);
            // An emperor holds only the technologies he has (never the reserved ones), so a pick
            // may find none.
            EmperorTechnologyInfo technology = emperor.GetTechnology(techType);
            if (technology != null)
                technology.Level++;
        }
        
    }
}
