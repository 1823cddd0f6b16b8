/*
 * Represents one side of a beachhead battle as an ordered queue of guild teams, one per guild
 * passed in, with the first guild's team marked as the main team. The constructor builds the
 * teams. For each guild it picks a leading user: the point's control-center holder if non-zero,
 * otherwise the guild chairman. It then asks each non-NPC leader's guild for battle info, or goes
 * straight to Ready when the NPC flag is set. SetGuildOrder may reorder the queue and number it
 * through SortGuildTeam. CurrentTeam and LastTeam scan that order by team state, and ResetState
 * returns all teams to Wait for another round.
 */
using System.Collections.Generic;
using FengShenServer.Game;
using System;
namespace FengShenServer
{
    public class BigGuild
    {       
        private BeachheadBattle battle;			            // 自己参加的战役
        public BeachheadBattle Battle { get { return battle; } }
        private SingleBeachheadBattle singleBattle = null;       // 与自己对战的战场
        public SingleBeachheadBattle SingleBattle
        {
            get { return singleBattle; }
            set { singleBattle = value; }
        }
        public List<GuildTeam> guildTeams = new List<GuildTeam>();	// 待派出帮派战队
        /// <summary>
        /// Linear scan returning the first team flagged as main; the constructor flags only the
        /// team built from the first guild in the list.
        /// </summary>
        public GuildTeam MainTeam       // 战役主帮战队
        {
            get
            {
                for (int i = 0; i < guildTeams.Count; i++)
                {
                    if (guildTeams[i].MainTeam)
                        return guildTeams[i];
                }
                return null;
            }
        }
        public Game.Guild MainGuild     // 战役主帮
        {
            get
            {
                for (int i = 0; i < guildTeams.Count; i++)
                {
                    if (guildTeams[i].MainTeam)
                        return guildTeams[i].GuildInfo;
                }
                return null;
            }
        }
        public bool bAttack = true;                             // 是否进攻方
        public State BigGuildState = State.None;                // 战队状态
        /// <summary>
        /// Stays true until SortGuildTeam has numbered the teams at least once, so SetGuildOrder
        /// still numbers the default order when its requested order is rejected.
        /// </summary>
        public bool InitOrder = true;
        public int TeamIndex = -1;                              // 战队在帮战队列座位号（开火前）
        public bool isNPC = false;                              // 帮主是否为NPC
        public int winTimes = 0;

        public List<AllocateInfo> alloInfo;

        public BigGuild(BeachheadBattle b,bool attack, List<GuildPointInfo> guildList)
        {
            bAttack = attack;
            BigGuildState = State.Wait;
            battle = b;
            // Team order follows guildList order, so index 0 becomes the main team.
            for (int i = 0; i < guildList.Count; i++)
            {
                // 检测玩家占据在矿点上
                int Chairman = guildList[i].Guild.Chairman;
                int Controller = guildList[i].GetGuildControlCenter(b.Point.PointID);
                // A non-zero control-center user replaces the chairman as the team's leader for
                // this point, and that user's emperor decides the NPC flag.
                if (Controller != 0)
                {
                    Chairman = Controller;
                    SvLogger.Debug("PointFightHadChangeController : guildID = {0}, guildName = {1}, Chairman = {2}, Controller = {3}.", guildList[i].Guild.Id, guildList[i].Guild.Name, guildList[i].Guild.Chairman, Controller);
                }
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(Chairman);
                if (emperor != null)
                {
                    // Overwritten on each guild whose emperor is found, so the flag ends up
                    // reflecting the last such guild in the list.
                    isNPC = emperor.IsNPC;
                    if (isNPC) SvLogger.Debug("BigGuild Woring : Emperor is NPC！！！: emperorID={0}, guildID={1}, guildName={2}.", emperor.UserID, guildList[i].Guild.Id, guildList[i].Guild.Name);
                }

                GuildTeam tmpGT = new GuildTeam(this, guildList[i].GuildID, (0 == i),
                    guildList[i].GetGuildSeledGeneralList(battle.Point.PointID),
                    guildList[i].GetGuildSoldierList(), Chairman);
                SvLogger.Debug("CreateGuildTeam : PointID = {0}, GuildID = {1}, GuildName = {4}, man = {2}, Chairman = {3}.", battle.Point.PointID, guildList[i].GuildID, Chairman, guildList[i].Guild.Chairman, guildList[i].Guild.Name);
                guildTeams.Add(tmpGT);
            }
            if (guildList.Count != guildTeams.Count) SvLogger.Debug("BigGuild ERROR : guildList.Count != guildTeams.Count. guildList.Count = {0}, guildTeams.Count = {1}.", guildList.Count, guildTeams.Count);

            // 通知出战帮派信息（NPC不通知）
            if (!isNPC)
            {
                // Repeats the same leader resolution as above, so each notification goes to the
                // same user the team was built with.
                for (int i = 0; i < guildList.Count; i++)
                {
                    int Chairman = guildList[i].Guild.Chairman;
                    int Controller = guildList[i].GetGuildControlCenter(b.Point.PointID);
                    if (Controller != 0) Chairman = Controller;
                    EmperorInfo emperor13 = EmperorManager.Instance.GetEmperor(Chairman);
                    if (emperor13 != null) RequestBattleInfo(emperor13.UserID);
                }
            }
            else BigGuildState = State.Ready;

        }

        /// <summary>
        /// Writes each team's list index into OrderID and clears InitOrder; it does not reorder the
        /// list itself.
        /// </summary>
        public void SortGuildTeam()        //排序函数
        {
            for (int i = 0; i < guildTeams.Count; i++)
            {
                guildTeams[i].OrderID = i;
            }
            InitOrder = false;
        }

        /// <summary>
        /// First team still Fighting, Wait or Ready in queue order; teams in any other state are
        /// skipped, and null is returned once none remain.
        /// </summary>
        public GuildTeam CurrentTeam
        {
            get
            {
                for (int i = 0; i < guildTeams.Count; i++)
                {
                    if (State.Fighting == guildTeams[i].GuildState || State.Wait == guildTeams[i].GuildState || State.Ready == guildTeams[i].GuildState)
                    {
                        return guildTeams[i];
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the first team whose state is none of Fighting, Wait or Ready (for example
        /// Defeated), scanning from the front, or null if every team is still active.
        /// </summary>
        public GuildTeam LastTeam       // 最后一支帮派战队
        {
            get
            {
                for (int i = 0; i < guildTeams.Count; i++)
                {
                    if (State.Fighting != guildTeams[i].GuildState && State.Wait != guildTeams[i].GuildState && State.Ready != guildTeams[i].GuildState)
                    {
                        return guildTeams[i];
                    }
                }
                return null;
            }
        }
        public bool IsDefeated()
        {
            // TrueForAll on an empty list returns true, so a side with no teams counts as
            // defeated.
            return guildTeams.TrueForAll(gt => gt.GuildState == State.Defeated);
        }

        public void ResetState()
        {
            // Clears the team index and the opposing battlefield so the next matchup starts with
            // no leftover pairing.
            BigGuildState = State.Wait;
            foreach (GuildTeam gt in guildTeams)
            {
                gt.GuildState = State.Wait;
            }
            TeamIndex = -1;
            singleBattle = null;
        }

        // 排序出战帮派
        public void SetGuildOrder(GuildOrderList guildOrders)
        {
            // The order is ignored unless it has exactly one entry per team.
            if (null != guildOrders && guildOrders.Count == guildTeams.Count)
            {
                GuildTeam[] tmpGuildTeams = new GuildTeam[guildOrders.Count];

                foreach (GuildOrder order in guildOrders)
                {
                    // Out-of-range OrderIDs and unknown GuildIDs leave their slot empty; a
                    // repeated OrderID keeps the last team written to it.
                    if (order.OrderID >= 0 && order.OrderID < guildOrders.Count)
                    {
                        GuildTeam gt = GetGuildTeam(order.GuildID);
                        if (null != gt)
                        {
                            tmpGuildTeams[order.OrderID] = gt;
                        }
                    }
                }
                List<GuildTeam> guildCheckList = new List<GuildTeam>();

                // Compacts the filled slots in order, so any empty slot makes the count below fall
                // short of guildTeams.Count.
                for (int i = 0; i < guildOrders.Count; i++)
                {
                    if (null != tmpGuildTeams[i])
                    {
                        guildCheckList.Add(tmpGuildTeams[i]);
                    }
                }

                // 现有战队排序时必须等于对战表中战队数量，并且第一个没有频死战队
                if (guildCheckList.Count == guildTeams.Count)
                {
                    bool bReplace = true;
                    int iIndex = -1;
                    // The new order is accepted only if its first team is not Defeated; later
                    // Defeated teams are allowed. For example, with teams A (Defeated), B and C,
                    // the order A,B,C returns early, while B,A,C is applied.
                    for (int i = 0; i < guildCheckList.Count; i++)
                    {
                        // 非频死战队
                        GuildTeam gt = guildCheckList[i];
                        if (State.Defeated != gt.GuildState)
                        {
                            if (-1 == iIndex)
                            {
                                iIndex = i;
                            }
                        }
                        // 频死战队
                        else
                        {
                            if (-1 == iIndex)
                            {
                                bReplace = false;
                                // This early return also skips the InitOrder numbering below, so a
                                // first-round order led by a Defeated team leaves OrderIDs unset.
                                return;
                            }
                        }
                    }

                    if (bReplace)
                    {
                        guildTeams = guildCheckList;
                        SortGuildTeam();
                    }
                }

                // Example: with three teams and OrderIDs 0,1,1, slot 2 stays empty and the check
                // list holds 2 teams, so nothing is replaced. If no order was ever applied, the
                // existing list is numbered here instead.
                if (InitOrder)
                {
                    SortGuildTeam();
                }
            }
        }

        public GuildTeam GetGuildTeam(int guildID)
        {
            for (int i = 0; i < guildTeams.Count; i++)
            {
                if (guildTeams[i].GuildID == guildID)
                {
                    return guildTeams[i];
                }
            }
            return null;
        }


        #region 请求帮派信息

        public bool RequestBattleInfo(int userID)
        {
            // 取得请求者所在的帮派
            Game.Guild guild = Singleton<GuildTable>.Instance.GetUserGuild(userID);
            if (null == guild) return false;

            //出战帮关于本战役所有的行军信息

            for (int i = 0; i < guildTeams.Count; i++)
            {
                GuildTeam tmpGT = guildTeams[i];
                int man = tmpGT.GuildInfo != null ? tmpGT.GuildInfo.Chairman : 0;
                // A non-zero fillinMan takes the chairman's place as the team's leading user for
                // this check.
                if (tmpGT.fillinMan != 0) man = tmpGT.fillinMan;


                //触发请求方是出战帮的帮主
                if (tmpGT.GuildInfo != null && man == userID)
                {
                    tmpGT.BroadcastBattleInfoToPlayer();//广播战队出战信息
                    // The battle icon is sent only while this team is the one currently fighting
                    // its opposing battlefield; the GuildID > 0 check comes before the CurrentTeam
                    // lookup.
                    if (tmpGT.BigGuild.SingleBattle != null && tmpGT.BigGuild.SingleBattle.IsFighting && tmpGT.GuildID > 0 && tmpGT.GuildID == tmpGT.BigGuild.CurrentTeam.GuildID)
                    {
                        tmpGT.BigGuild.SingleBattle.SendBattleIcon(userID);
                    }

                    return true;
                }
                else if (guild.Id == tmpGT.GuildID)
                {
                    tmpGT.BroadcastBattleInfoToPlayer();//广播战队出战信息
                    return true;
                }
            }
            return false;
        }
        #endregion

    }
}
