/*
 * Once a day, lets every NPC emperor build, gain resources, rearm, level heroes and research, in
 * that order.
 */
using System;
using VirtualWorld;
using System.Collections.Generic;
using ServerUtility;

namespace FengShenServer.Game.AI
{
    class AI:Singleton<AI>
    {
        private List<EmperorInfo> npc;
        public void Init()
        {
            // Runs the first pass at once; the timer then reschedules itself for each following
            // midnight.
            Timer(0, 0, 0, null);
        }
        private void Timer(int id, long time, long value, object args)
        {
            DailyProcess();

            SortedParamTimer.GetInstance().AddTimer(Timer, DateTime.Today.AddDays(1));
        }

        public void DailyProcess()
        {
            // The NPC list is fetched once and cached, so emperors that become NPCs later are not
            // processed.
            if (npc == null)
            {
                npc = EmperorManager.Instance.GetEmperorList().FindAll(e => e.IsNPC);
            }
            foreach (EmperorInfo emperor in npc)
            {
                Building.Instance.RandomBuild(emperor.UserID);
                Building.Instance.AdjustResource(emperor.UserID);
                Force.Instance.AdjustArmy(emperor.UserID);
                Force.Instance.AdjustHero(emperor.UserID);
                Research.Instance.Upgrade(emperor.UserID);
            }
        }

    }
}
