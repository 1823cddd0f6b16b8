/*
 * Raises building levels and stocks resources for an NPC city. RandomBuild walks a fixed sequence
 * of building kinds and collects each kind's buildings from the main city through the two lookup
 * helpers. It raises by one the level of those below 20. The first three management kinds are
 * always tried and the rest only on a random roll, while two counters limit how many upgrades
 * happen. AdjustResource grants a day's production with a bonus and resets morale and complaints,
 * working directly on the live city objects.
 */
using System;
using System.Collections.Generic;

namespace FengShenServer.Game.AI
{
    public class Building:Singleton<Building>
    {
        /// <summary>
        /// Collects every management building whose item has the given named id, in the enumeration
        /// order of ManageBuildList. Each value is cast with as and dereferenced at once, so it
        /// must be a CityManageBuildInfo. An empty array results when none match.
        /// </summary>
        private CityManageBuildInfo[] GetManageBuildInfo(PlayerCityInfo city, EnumNamed name)
        {
            List<CityManageBuildInfo> Bis = new List<CityManageBuildInfo>();
            foreach (System.Collections.DictionaryEntry entry in city.ManageBuildList)
            {
                CityManageBuildInfo info = entry.Value as CityManageBuildInfo;
                if (info.BuildItem.NamedID == name)
                    Bis.Add(info);
            }
            return Bis.ToArray();
        }

        /// <summary>
        /// Same filter as GetManageBuildInfo, but over ResourceBuildList and its
        /// CityResourceBuildInfo values.
        /// </summary>
        private CityResourceBuildInfo[] GetResourceBuildInfo(PlayerCityInfo city, EnumNamed name)
        {
            List<CityResourceBuildInfo> Bis = new List<CityResourceBuildInfo>();
            foreach (System.Collections.DictionaryEntry entry in city.ResourceBuildList)
            {
                CityResourceBuildInfo info = entry.Value as CityResourceBuildInfo;
                if (info.BuildItem.NamedID == name)
                    Bis.Add(info);
            }
            return Bis.ToArray();
        }

        /// <summary>
        /// 每日建筑
        /// </summary>
        /// <param name="userid"></param>
        public void RandomBuild(int userid)
        {
            // Rolls below use Next(1, 100), which yields 1 to 99, so a test of <= 20 passes 20
            // times in 99 and a test of <= 5 passes 5 times in 99.
            Random rand = new Random();
             // The emperor is looked up by id on each call, and its MainCity is the only city this
             // method changes.
             EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);
            // i counts upgrades across groups and j counts them within one group; j > 3 breaks
            // after four upgrades, so one group raises at most four buildings.
            int i = 0;
            int j = 0;

              CityManageBuildInfo[] Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Rampart);  
            // i is still 0 here, so the ramparts are always tried. The i < 5 test is made only
            // before a group, so a group entered at i = 4 can still add four upgrades and leave i
            // at 8, after which every later management group is skipped.
            if (i < 5)
            {
                j = 0;
                foreach (CityManageBuildInfo  info in Buildinfos)
                {
                    if (j > 3)
                        break;
                    // Buildings already at level 20 or above are skipped and do not count toward
                    // j, so the loop keeps looking for up to four buildings it can upgrade.
                    if (info.Level < 20)
                    {
                        // Every upgrade advances both counters together, so it counts toward the
                        // group cap and the shared budget alike.
                        info.Level++; i++; j++;
                    }
                }
            }
              // Ramparts can add at most four upgrades, so i is at most 4 here and the official
              // buildings are always tried too.
              Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Official); 
            if (i < 5)
            {
                j = 0;
                foreach (CityManageBuildInfo info in Buildinfos)
                {
                    if (j > 3)
                        break;
                    if (info.Level < 20)
                    {
                        info.Level++; i++; j++;
                    }
                }
            }
              // Houses run only while fewer than five upgrades have been made; for example, four
              // ramparts plus one official building give i = 5 and skip them.
              Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.House);
            if (i < 5)
            {
                j = 0;
                foreach (CityManageBuildInfo info in Buildinfos)
                {
                    if (j > 3)
                        break;
                    if (info.Level < 20)
                    {
                        info.Level++; i++; j++;
                    }
                }
            }
            // From here each kind needs its own roll to pass before it is even looked up. Barracks
            // and colleges pass 20 in 99; skirmisher barracks, recruit houses, parades and league
            // temples pass 5 in 99; every other kind passes 10 in 99.
            if (rand.Next(1, 100) <= 20)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Barrack);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            // A failed roll skips the kind without touching i, so later kinds keep the same
            // remaining budget.
            if (rand.Next(1, 100) <= 20)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.College);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            // The roll is made whether or not i has already reached 5, so a passed roll can still
            // lead to no upgrade.
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.SignalFire);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 5)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.SkirmisherBarrack);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Hotel);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 5)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.RecruitHouse);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Market);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Depot);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Stable);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Dak);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.IronHouse);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 10)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.WorkShop);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 5)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.Parade);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 5)
            {
                Buildinfos = GetManageBuildInfo(emperor.MainCity, EnumNamed.LeagueTemple);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityManageBuildInfo info in Buildinfos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            // Resource buildings start a separate count. i restarts at 0 while j still caps each
            // kind at four, and because i < 5 is tested before each kind, at most eight resource
            // upgrades can happen, for example four food plus four wood.
            i = 0;
            // Food buildings are fetched before their roll, while the other three kinds are
            // fetched only when their roll passes; each of the four rolls passes 25 in 99.
            CityResourceBuildInfo[] infos = GetResourceBuildInfo(emperor.MainCity, EnumNamed.FoodYield);
            if (rand.Next(1, 100) <= 25)
            {
                if (i < 5)
                {
                    j = 0;
                    foreach (CityResourceBuildInfo info in infos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 25)
            {
                infos = GetResourceBuildInfo(emperor.MainCity, EnumNamed.WoodYield);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityResourceBuildInfo info in infos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 25)
            {
                infos = GetResourceBuildInfo(emperor.MainCity, EnumNamed.IronYield);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityResourceBuildInfo info in infos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
            if (rand.Next(1, 100) <= 25)
            {
                infos = GetResourceBuildInfo(emperor.MainCity, EnumNamed.StoneYield);
                if (i < 5)
                {
                    j = 0;
                    foreach (CityResourceBuildInfo info in infos)
                    {
                        if (j > 3)
                            break;
                        if (info.Level < 20)
                        {
                            info.Level++; i++; j++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 资源调整
        /// </summary>
        /// <param name="userid"></param>
        public  void AdjustResource(int userid)
        {
            // Adds 1.2 times the city's gold output and 1.2 times each of the four resource
            // outputs to the stock, so a food output of 500 adds 600. The four resource entries
            // are looked up in ResourceList by named id and cast with as, so each must be present
            // as a CityResourceInfo.
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);
            emperor.MainCity.BaseInfo.Gold += emperor.MainCity.GoldOutput*1.2;
            (emperor.MainCity.BaseInfo.ResourceList[EnumNamed.Food] as CityResourceInfo).Num += emperor.MainCity.GetResourceProduceInfo().FoodTotalOutput*1.2;
            (emperor.MainCity.BaseInfo.ResourceList[EnumNamed.Wood] as CityResourceInfo).Num += emperor.MainCity.GetResourceProduceInfo().WoodTotalOutput*1.2;
            (emperor.MainCity.BaseInfo.ResourceList[EnumNamed.Iron] as CityResourceInfo).Num += emperor.MainCity.GetResourceProduceInfo().IronTotalOutput*1.2;
            (emperor.MainCity.BaseInfo.ResourceList[EnumNamed.Stone] as CityResourceInfo).Num += emperor.MainCity.GetResourceProduceInfo().StoneTotalOutput*1.2 ;
            // Morale becomes 100 minus the tax rate, so a tax rate of 30 gives 70, and complaints
            // are cleared outright.
            emperor.MainCity.BaseInfo.Morale = 100 - emperor.MainCity.BaseInfo.TaxRate;
            emperor.MainCity.BaseInfo.Complain = 0;
            
        }
    }
}
