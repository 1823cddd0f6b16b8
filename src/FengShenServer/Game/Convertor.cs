/*
 * Copies game-side objects (quests, guilds, members, reports, ranks, deals, heroes, armies, attack
 * results) into the protocol structs the server sends to clients. Each method reads its source
 * object and fills a caller-supplied target passed by ref, field by field. Several methods do more
 * than copy: they resolve user IDs to emperor names through Singleton<Misc> and EmperorManager,
 * count online members through PlayerManager, pick a faction from GuildTable, and turn numbers and
 * times into strings. The class has no fields, so the methods share no state and can be called in
 * any order.
 */
namespace FengShenServer.Game
{
    using System;
    using System.Web;
    using System.Text;
    using BattleProtocolServer;
    using MiscProtocolServer;
    using FengShenServer;

    public static class Convertor
    {
        /// <summary>
        /// Only each condition's and reward's Title is carried over, and Tag is always 0.
        /// </summary>
        public static void QuestConvertor(Quest inQ,
            ref QuestProtocolServer.Quest outQ)
        {
            outQ.QuestId = inQ.Id;
            outQ.Title = inQ.Title;
            outQ.Content = inQ.Content;
            outQ.Brief = inQ.Brief;
            outQ.Target = inQ.Target;
            outQ.Type = inQ.Type;

            // The list is always replaced, so a quest with null Conditions still yields an empty
            // list rather than null.
            outQ.Conditions = new QuestProtocolServer.ConditionList();
            if (inQ.Conditions != null)
            {
                foreach (Condition cond in inQ.Conditions)
                {
                    QuestProtocolServer.Condition outC = new QuestProtocolServer.Condition();
                    outC.Title = cond.Title;
                    outC.Tag = default(int);
                    outQ.Conditions.Add(outC);
                }
            }

            // Rewards are sent in the same ConditionList type as conditions and are built the same
            // way.
            outQ.Rewards = new QuestProtocolServer.ConditionList();
            if (inQ.Rewards != null)
            {
                foreach (Condition reward in inQ.Rewards)
                {
                    QuestProtocolServer.Condition outC = new QuestProtocolServer.Condition();
                    outC.Title = reward.Title;
                    outC.Tag = default(int);
                    outQ.Rewards.Add(outC);
                }
            }
        }

        /// <summary>
        /// Fills a guild struct from a ranking row: Rank and MemberCount are cast to int and
        /// Reputation is sent as text.
        /// </summary>
        public static void GuildRankConvertor(GuildRank inG,
            ref GuildProtocolServer.Guild outG)
        {
            outG.Id = inG.Id;
            outG.Rank = (int)inG.Rank;
            outG.Name = inG.Name;
            outG.Chairman = inG.Chairman;
            outG.Faction = inG.Faction;
            outG.Reputation = inG.Reputation.ToString();
            outG.Member = (int)inG.MemberCount;
            outG.Online = (int)inG.City;
        }
        /// <summary>
        /// Chairman and Creator are user IDs on the source side. Each is resolved to an emperor
        /// name through GetEmperor2 and stays an empty string when no emperor is found.
        /// </summary>
        public static void GuildConvertor(Guild inG,
            ref GuildProtocolServer.Guild outG)
        {
            outG.Id = inG.Id;
            outG.Name = inG.Name;
            outG.Rank = inG.Rank;
            outG.Reputation = inG.Reputation.ToString();
            outG.Faction = inG.Faction;
            EmperorInfo2 emperor = Singleton<Misc>.Instance.GetEmperor2(inG.Chairman);
            outG.Chairman = string.Empty;
            if (emperor != null)
            {
                outG.Chairman = emperor.EmperorName;
            }
            outG.Member = (int)inG.MemberCount;
            emperor = Singleton<Misc>.Instance.GetEmperor2(inG.Creator);
            outG.Creator = string.Empty;
            if (emperor != null)
            {
                outG.Creator = emperor.EmperorName;
            }
            Guild g;
            if (inG != null)
            {
                g = inG;
                outG.Brief = g.Brief;
                outG.Bulletin = g.Bulletin;
                // The guild's Level is sent in the exp field.
                outG.exp = inG.Level;
                // Online is reset and then counted: each member for whom PlayerManager returns a
                // player adds one, so a guild with 3 of 10 members loaded reports 3.
                outG.Online = 0;
                foreach (Member m in g.Members)
                {
                    if (PlayerManager.Instance.GetPlayer(m.UserId) != null)
                    {
                        outG.Online++;
                    }
                }
            }
        }
        /// <summary>
        /// RecordTime shows either how long ago an offline member logged out or the online text.
        /// Rank and the emperor fields come from Misc.
        /// </summary>
        public static void MemberConvertor(Member inM,
            ref GuildProtocolServer.GuildMember outM)
        {
            outM.UserId = inM.UserId;
            outM.Level = (GuildProtocolServer.GuildLevel)inM.Level;
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(inM.UserId);
            FengShenServer.EmperorInfo info;
            DateTime logoutTime;
            int totalHours;
            if (player == null)
            {
                info = EmperorManager.Instance.GetEmperor(inM.UserId);
                if (info != null)
                {
                    logoutTime = info.LogoutTime;
                    // The cast truncates. A logout 2.7 hours ago gives 2, which selects the
                    // more-than-an-hour text with 2 filled in. 0.4 hours gives 0 and the
                    // less-than-an-hour text. Anything over 999 hours uses a fixed string from
                    // StringConfig.
                    totalHours = (int)(DateTime.Now - logoutTime).TotalHours;
                    if (totalHours < 1)
                    {
                        outM.RecordTime = string.Format(ResourceManager.GetString("OfflineLessThanAnHour"));
                    }
                    else if (totalHours > 999)
                    {
                        outM.RecordTime = StringConfig.Instance.GetString("2116");
                    }
                    else
                    {
                        outM.RecordTime = string.Format(ResourceManager.GetString("OfflineMoreThanAnHour"), totalHours);
                    }
                }
            }
            // A player found in PlayerManager with SessionID -1 gets no RecordTime from this
            // method, because the offline branch runs only when the player is absent.
            if (player != null && player.SessionID != -1)
            {
                outM.RecordTime = ResourceManager.GetString("Online");
            }
            // With no emperor record, the emperor fields are left as they were.
            EmperorInfo2 emperor = Singleton<Misc>.Instance.GetEmperor2(inM.UserId);
            // Rank is looked up by the UserId already copied, and it is set even when no emperor
            // record exists.
            outM.Rank = (int)Singleton<Misc>.Instance.GetUserRank(outM.UserId);
            if (emperor != null)
            {
                outM.Lands = (int)emperor.CityCount;
                outM.Name = emperor.EmperorName;
                outM.Reputation = emperor.Reputation.ToString();
                outM.Title = emperor.Title;
            }
        }

        /// <summary>
        /// CreateTime and ReadTime are sent as DateTime.ToString text in the current culture, not
        /// in a fixed format.
        /// </summary>
        public static void ReportConvertor(Report inR,
            ref ReportProtocolServer.Report outR)
        {
            outR.Category = inR.Category;
            outR.Title = inR.Title;
            outR.ReportID = inR.ReportId;
            outR.Start = inR.Start;
            outR.StartPos = inR.StartPos;
            outR.Occur = inR.Occur;
            outR.OccurPos = inR.OccurPos;
            outR.CreateTime = inR.CreateTime.ToString();
            outR.ReadTime = inR.ReadTime.ToString();
        }

        /// <summary>
        /// Faction comes from the guild table when inR.Guild names a known guild, so it follows
        /// that guild's current faction. Otherwise the ranking row's own Faction is used.
        /// </summary>
        public static void RankConvertor(RankInfo inR,
            ref MiscProtocolServer.RankInfo outR)
        {
            outR.Rank = (int)inR.Rank;
            outR.UserID = inR.UserID;
            outR.Name = inR.Name;
            Guild guild;
            guild = Singleton<GuildTable>.Instance.GetGuild(inR.Guild);
            if (guild != null)
                outR.Faction = guild.Faction;
            else
                outR.Faction = inR.Faction;
            outR.Peerage = inR.Peerage;
            outR.PeerageID = inR.PeerageID;
            outR.Title = inR.Title;
            outR.Reputation = inR.Reputation.ToString();
            outR.Cities = (int)inR.Cities;
            outR.Population = (int)inR.Population;
            outR.Guild = inR.Guild;
            outR.GuildLevel = Convert.ToString(inR.GuildLevel);
            // Users with no emperor record are sent with Vip 0.
            if (EmperorManager.Instance.GetEmperor(outR.UserID) != null)
            {
                outR.Vip = EmperorManager.Instance.GetEmperor(outR.UserID).Vip();
            }
            else
            {
                outR.Vip = 0;
            }
        }

        public static void DealConvertor(DealItem inD,
            ref MiscProtocolServer.DealItem outD)
        {
            outD.DealID = inD.DealID;
            // A deal from a user with no emperor record gets an empty user name.
            FengShenServer.EmperorInfo dealer = EmperorManager.Instance.GetEmperor(inD.UserID);
            outD.User = dealer != null ? dealer.EmperorName : string.Empty;
            outD.Resource = inD.Resource;
            outD.Price = inD.Price;
            outD.Amount = inD.Amount;
            outD.DealTime = inD.DealTime.ToString();
            // RemainTime is the seconds from now until DealTime, rounded to a whole number. A
            // DealTime 90.4 seconds ahead gives "90", and one already past gives a negative value.
            outD.RemainTime = Convert.ToInt64((inD.DealTime - DateTime.Now).TotalSeconds).ToString();
            outD.TotalPrice = (int)inD.TotalPrice;
            // Status and Type are cast by number, so the source enums and the protocol enums must
            // keep the same numeric values.
            outD.Status = ((DealStatus)inD.Status);
            outD.Type = ((MiscProtocolServer.DealType)inD.Type);
            outD.Guild = inD.GuildDeal;
        }

        /// <summary>
        /// Current Strength and Energy become Health and Mana, with the base values as their
        /// maxima. Name, icon, class, level and combat stats are copied one to one.
        /// </summary>
        public static void HeroConvertor(GeneralInfo inH,
            ref HeroInfo outH)
        {
            outH.Name = inH.ShowName;
            outH.Icon = inH.Icon;
            outH.Class = inH.ProfessionType;
            outH.Gender = inH.Gender;
            outH.Level = inH.Level;
            outH.Health = inH.CurrStrength;
            outH.MaxHealth = inH.Strength;
            outH.Mana = inH.CurrEnergy;
            outH.MaxMana = inH.Energy;
            outH.Attack = inH.Att;
            outH.MagicPower = inH.MagicAtt;
            outH.Defend = inH.Def;
            outH.TransformWorkTimes = inH.TransformWorkTimes;
        }

        /// <summary>
        /// A null soldier gives an empty name and zero icon, class, attack and defend, so an empty
        /// slot still yields a fully set struct.
        /// </summary>
        public static void ArmyConvertor(SoldierInfo inA,
            ref BattleProtocolServer.ArmyInfo outA)
        {
            if (inA == null)
            {
                outA.Name = String.Empty;
                outA.Icon = 0;
                outA.Class = 0;
                outA.Attack = 0;
                outA.Defend = 0;
            }
            else
            {
                outA.Name = inA.Name;
                outA.Icon = inA.SoldierID;
                outA.Class = (int)inA.SoldierClass;
                outA.Attack = inA.Att;
                outA.Defend = inA.Def;
            }
        }

        /// <summary>
        /// The two flags are sent as 1 for true and 0 for false. Health and amount changes are
        /// copied as they are.
        /// </summary>
        public static void ResultConvertor(AttackResult inR,
            ref DuelInfo outR)
        {
            outR.Attacked = inR.Attacked ? 1 : 0;
            outR.Index = inR.Index;
            outR.ChangedHealth = inR.ChangedHealth;
            outR.RemainHealth = inR.RemainHealth;
            outR.ChangedAmount = inR.ChangedAmount;
            outR.RemainAmount = inR.RemainAmount;
            outR.Defeat = inR.Defeat ? 1 : 0;
        }

        /// <summary>
        /// Fills the ranking-info struct rather than the guild struct, sending Exp as Level and the
        /// city count as City.
        /// </summary>
        public static void GuildRankInfoConvertor(GuildRank inR,
            ref MiscProtocolServer.GuildRankInfo outG)
        {
            outG.Rank = (int)inR.Rank;
            outG.Id = inR.Id;
            outG.Name = inR.Name;
            outG.Faction = inR.Faction;
            outG.Chairman = inR.Chairman;
            outG.Reputation = inR.Reputation.ToString();
            outG.Member = (int)inR.MemberCount;
            outG.Level = (int)inR.Exp;
            outG.City = (int)inR.City;

        }

        /// <summary>
        /// Copies a hero ranking row into its protocol struct one field at a time; only the rank
        /// needs a cast to int.
        /// </summary>
        public static void HeroRankConvertor(HeroRankInfo h,
           ref MiscProtocolServer.HeroRankInfo oh)
        {
            oh.Rank = (int)h.排名;
            oh.ShowName = h.神仙名;
            oh.EmperorName = h.君主;
            oh.FavorName = h.封号;
            oh.ProfessionType = h.职业;
            oh.Level = h.等级;
            oh.Force = h.勇武;
            oh.Brains = h.道法;
            oh.Interior = h.谋略;
            oh.GenGu = h.根骨;
            oh.TransformWorkTimes = h.飞升;
        }

        /// <summary>
        /// Copies a city ranking row the same way, with the rank cast to int and every other field
        /// copied directly.
        /// </summary>
        public static void CityRankConvertor(CityRankInfo c,
           ref MiscProtocolServer.CityRankInfo oc)
        {
            oc.Rank = (int)c.排名;
            oc.Id = c.编号;
            oc.Name = c.城池名;
            oc.Level = c.等级;
            oc.Emperor = c.君主;
            oc.Guild = c.联盟;
            oc.Population = c.人口;
        }
    }
}
