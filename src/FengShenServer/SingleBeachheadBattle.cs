/*
 * Runs one head-to-head match of a beachhead battle between two BigGuild sides: index 0 is the
 * left side (the Attacker block in reports) and index 1 is the right side (the Defencer block). A
 * match is a series of small rounds. PrepareBattle opens a SmallRound record and starts a
 * 60-second timer. The round then goes ahead when PlayerReady sees both current teams Ready, or
 * when the timer fires BattleTimeArriave; either path checks the armies and calls StartBattle, or
 * calls EndBattle directly with a result code. EndBattle settles the winner, and BeLeftWin writes
 * the report through DealFightInfoReport and then either prepares the next small round or hands
 * the finished match back to battle.EndSingleBattle.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    #region SingleBeachheadBattle
    /// <summary>
    /// Shared state across the round cycle is smallRoundinfo, battleID, isFighting and
    /// prepareBattleTimerID. Each one is set by one step and read by the next, so the order
    /// PrepareBattle → StartBattle → EndBattle → BeLeftWin matters.
    /// </summary>
    public class SingleBeachheadBattle
    {
        /// <summary>
        /// Owning battle, which supplies the point (ID, name, map position), BigRounds with
        /// roundNum, the aGuilds and dGuild lists and EndSingleBattle.
        /// </summary>
        private BeachheadBattle battle;
        /// <summary>
        /// Index 0 is the left side and index 1 the right side everywhere in this class; the
        /// constructor writes the same index into each BigGuild's TeamIndex.
        /// </summary>
        public  BigGuild[]      BigGuildsTeam = new BigGuild[2];
        /// <summary>
        /// -1 means no preparation timer is pending; BroadcastPrepareToPlayer sends the countdown
        /// only while this is above 0.
        /// </summary>
        private long            prepareBattleTimerID = -1;
        /// <summary>
        /// Field name returned by FightManager while a fight runs, and empty otherwise;
        /// SendBattleIcon does nothing while it is empty.
        /// </summary>
        private string          battleID = "";
        private bool            isFighting = false;
        /// <summary>
        /// Guild IDs of the two teams in the most recently started fight, set in StartBattle; both
        /// are -1 until then.
        /// </summary>
        public  int[]           CurrLastGuildID = new int[2] {-1, -1};
        // 战报标识
        private RoundInfo roundinfo = null;
        /// <summary>
        /// Record of the current small round. PrepareBattle replaces it each round, and later steps
        /// keep rewriting its names, flags and report.
        /// </summary>
        private SmallRound smallRoundinfo = null;
        /// <summary>
        /// Starts at -1 and is incremented before use, so the first small round gets ID 0 and later
        /// ones 1, 2, ….
        /// </summary>
        public int sRoundID = -1;
        // 战斗次数控制
        public int totalTimes = 20;
        /// <summary>
        /// Counts how many times a whole side has been defeated during a last fight; BeLeftWin
        /// compares it with totalTimes and with the fixed value 20.
        /// </summary>
        public int curTimes = 0;
        /// <summary>
        /// Set from the constructor; it enables the repeated-fight rules in BeLeftWin.
        /// </summary>
        public bool bLastFight = false;

        /// <summary>
        /// Read-only access to the owning battle.
        /// </summary>
        public BeachheadBattle Battle
        {
            get
            {
                return this.battle;
            }
        }

        /// <summary>
        /// Exposes the pending preparation timer ID; it is -1 when no timer is set.
        /// </summary>
        public long PrepareBattleTimerID
        {
            get
            {
                return this.prepareBattleTimerID;
            }
        }

        /// <summary>
        /// True only between StartBattle and EndBattle.
        /// </summary>
        public bool IsFighting
        {
            get
            {
                return this.isFighting;
            }
        }

        /// <summary>
        /// Links both sides to this match and marks them Fighting, copies the main guild names into
        /// the round record, and starts the first preparation at once. Both sides must have a
        /// MainGuild, because its Name is read without a check. roundInfo must be stored before
        /// PrepareBattle runs, because PrepareBattle adds the first SmallRound to it.
        /// </summary>
        public SingleBeachheadBattle(BigGuild bGuild0, BigGuild bGuild1, BeachheadBattle battle, RoundInfo roundInfo, bool lastFight)
        {
            this.battle = battle;
            this.BigGuildsTeam[0] = bGuild0;
            this.BigGuildsTeam[1] = bGuild1;
            this.BigGuildsTeam[0].TeamIndex = 0;
            this.BigGuildsTeam[1].TeamIndex = 1;
            this.BigGuildsTeam[0].SingleBattle = this;
            this.BigGuildsTeam[1].SingleBattle = this;
            this.BigGuildsTeam[0].BigGuildState = State.Fighting;
            this.BigGuildsTeam[1].BigGuildState = State.Fighting;
            this.CurrLastGuildID[0] = -1;
            this.CurrLastGuildID[1] = -1;
            this.isFighting = false;
            
            // 战报标识
            this.roundinfo = roundInfo;
            // Left and right main guild names are fixed for the whole match and are later copied
            // into every saved report record.
            this.roundinfo.LeftMainGuild = BigGuildsTeam[0].MainGuild.Name;
            this.roundinfo.RightMainGuild = BigGuildsTeam[1].MainGuild.Name;
            // 战斗次数控制
            this.bLastFight = lastFight;
            // A last fight allows up to 20 whole-side defeats before the match is settled, while
            // any other fight is settled on the first one.
            if (bLastFight)
                this.totalTimes = 20;
            else
                this.totalTimes = 1;
            this.curTimes = 0;
            // The 60-second preparation timer therefore starts as soon as the object is built.
            this.PrepareBattle();
        }

        //开战前准备（60秒）
        private void PrepareBattle()
        {
            // The timer fires once, after 60 × 1000 ms, into BattleTimeArriave. It is created
            // first so that the BroadcastPrepareToPlayer calls below see an ID above 0 and can
            // report the remaining time.
            this.prepareBattleTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(this.BattleTimeArriave), 60 * 1000, 1);

            foreach (BigGuild bigGuild in this.BigGuildsTeam)
            {
                // Teams whose GuildID is -2 are marked Ready at once, so the both-Ready check in
                // PlayerReady does not wait on them.
                if (-2 == bigGuild.CurrentTeam.GuildID)
                {
                    bigGuild.CurrentTeam.GuildState = State.Ready;
                }
            }

            // Both current teams are checked and their order IDs refreshed before the countdown is
            // broadcast, so players see the current line-up.
            this.BigGuildsTeam[0].CurrentTeam.CheckArmyGeneral();
            this.BigGuildsTeam[0].CurrentTeam.RefreshOrderID();
            this.BigGuildsTeam[1].CurrentTeam.CheckArmyGeneral();
            this.BigGuildsTeam[1].CurrentTeam.RefreshOrderID();

            // Only a team still in Wait state with guild info gets the countdown; a team set Ready
            // above gets nothing.
            BroadcastPrepareToPlayer(this.BigGuildsTeam[0].CurrentTeam);
            BroadcastPrepareToPlayer(this.BigGuildsTeam[1].CurrentTeam);
            
            // A fresh SmallRound per preparation; a side without GuildInfo is shown under the
            // fixed "野军" label.
            this.smallRoundinfo = new SmallRound();
            this.smallRoundinfo.IsFighting = true;
            if (this.BigGuildsTeam[0].CurrentTeam.GuildInfo != null)
            {
                smallRoundinfo.LeftGuildName = this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Name;
            }
            else
            {
                smallRoundinfo.LeftGuildName = "野军";
            }
            smallRoundinfo.LeftMain = this.BigGuildsTeam[0].CurrentTeam.MainTeam;
            // 右
            if (this.BigGuildsTeam[1].CurrentTeam.GuildInfo != null)
            {
                smallRoundinfo.RightGuildName = this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Name;
            }
            else
            {
                smallRoundinfo.RightGuildName = "野军";
            }
            smallRoundinfo.RightMain = this.BigGuildsTeam[1].CurrentTeam.MainTeam;
            // 战报标识
            sRoundID++;
            smallRoundinfo.SRoundID = sRoundID;
            this.roundinfo.SmallRounds.Add(this.smallRoundinfo.SRoundID, this.smallRoundinfo);
        }

        /// <summary>
        /// Called when a team reports ready. gt is counted only if its GuildID matches one of the
        /// two current teams. Once both current teams are Ready, the timer is cancelled and the
        /// round is either started or ended at once, using the same army checks as
        /// BattleTimeArriave.
        /// </summary>
        public void PlayerReady(GuildTeam gt)
        {
            if (gt != null)
            {
                if (gt.GuildID == this.BigGuildsTeam[0].CurrentTeam.GuildID || gt.GuildID == this.BigGuildsTeam[1].CurrentTeam.GuildID)
                {
                    //单个帮派准备
                    gt.GuildState = State.Ready;
                    gt.IsReady = true;

                    // The names are refreshed from the current teams, so the record follows any
                    // change of CurrentTeam since PrepareBattle.
                    this.smallRoundinfo.LeftGuildName = this.BigGuildsTeam[0].CurrentTeam.GuildInfo != null ? this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Name : "野军";
                    this.smallRoundinfo.LeftMain = this.BigGuildsTeam[0].CurrentTeam.MainTeam;
                    this.smallRoundinfo.RightGuildName = this.BigGuildsTeam[1].CurrentTeam.GuildInfo != null ? this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Name : "野军";
                    this.smallRoundinfo.RightMain = this.BigGuildsTeam[1].CurrentTeam.MainTeam;
                    
                    gt.BroadcastBattleInfoToPlayer();
                }
                // An NPC right side becomes ready on any call with a non-null gt, even when gt
                // belongs to neither current team.
                if (this.BigGuildsTeam[1].isNPC)
                {
                    //单个帮派准备
                    this.BigGuildsTeam[1].CurrentTeam.GuildState = State.Ready;
                    this.BigGuildsTeam[1].CurrentTeam.IsReady = true;

                    this.BigGuildsTeam[1].CurrentTeam.BroadcastBattleInfoToPlayer();
                }
                // Both sides must be Ready; otherwise nothing more happens and the preparation
                // timer keeps running.
                if (this.BigGuildsTeam[0].CurrentTeam.GuildState == State.Ready && this.BigGuildsTeam[1].CurrentTeam.GuildState == State.Ready)
                {
                    // The timer is killed so that BattleTimeArriave cannot run the start-or-end
                    // step a second time for this round.
                    SortedParamTimer.GetInstance().KillTimer(this.PrepareBattleTimerID);
                    this.prepareBattleTimerID = -1;
                    foreach (BigGuild bigGuild in this.BigGuildsTeam)
                    {
                        bigGuild.CurrentTeam.CheckArmyGeneral();

                        // Soldiers are auto-allocated only for a team that has an Army which is
                        // not yet available; a team with no Army is left as it is.
                        if (!bigGuild.CurrentTeam.IsArmyAvailable() && bigGuild.CurrentTeam.Army != null)
                        {
                            bigGuild.CurrentTeam.AutoAllocateSoldier();
                        }
                    }
                    
                    // The result codes passed to EndBattle are 3 when neither army is usable
                    // (settled by population), 2 when only the left army is unusable (right wins)
                    // and 1 when only the right is unusable (left wins).
                    if (!this.BigGuildsTeam[0].CurrentTeam.IsArmyAvailable() && !this.BigGuildsTeam[1].CurrentTeam.IsArmyAvailable())
                    {
                        this.EndBattle(3, "");
                    }
                    else if (!this.BigGuildsTeam[0].CurrentTeam.IsArmyAvailable())
                    {
                        this.EndBattle(2, "");
                    }
                    else if (!this.BigGuildsTeam[1].CurrentTeam.IsArmyAvailable())
                    {
                        this.EndBattle(1, "");
                    }
                    else
                    {
                        this.StartBattle();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the actual fight between the two current armies through FightManager, records the
        /// field name in battleID, marks both teams Fighting and notifies each side's league and
        /// commanding player. Both current teams need GuildInfo and Army here, because their
        /// members are read without a check.
        /// </summary>
        private void StartBattle()
        {
            if (this.BigGuildsTeam[0].CurrentTeam != null && this.BigGuildsTeam[1].CurrentTeam != null)
            {
                // The commanding user is the guild chairman unless fillinMan is nonzero. For
                // example, chairman 1001 with fillinMan 0 gives 1001, while fillinMan 2002 gives
                // 2002. The same rule is repeated in EndBattle, DealFightInfoReport and
                // BroadcastPrepareToPlayer.
                int nLeftUserID = this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Chairman;
                if (BigGuildsTeam[0].CurrentTeam.fillinMan != 0)
                    nLeftUserID = BigGuildsTeam[0].CurrentTeam.fillinMan;
                int nRightUserID = this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Chairman;
                if (BigGuildsTeam[1].CurrentTeam.fillinMan != 0)
                    nRightUserID = BigGuildsTeam[1].CurrentTeam.fillinMan;

                SvLogger.Debug("StartBattle : LeftChairMan = {0}, LeftLeadGeneralCount = {1}, RightChairMan = {2}, RightLeadGeneralCount = {3}.",
                    nLeftUserID, this.BigGuildsTeam[0].CurrentTeam.Army == null ? 0 : this.BigGuildsTeam[0].CurrentTeam.Army.GeneralLeadList == null ? 0 : this.BigGuildsTeam[0].CurrentTeam.Army.GeneralLeadList.Count,
                    nRightUserID, this.BigGuildsTeam[1].CurrentTeam.Army == null ? 0 : this.BigGuildsTeam[1].CurrentTeam.Army.GeneralLeadList == null ? 0 : this.BigGuildsTeam[1].CurrentTeam.Army.GeneralLeadList.Count);

                // Called with true at the start of each fight, and with false in EndBattle after
                // the fight.
                this.BigGuildsTeam[0].CurrentTeam.CopyGeneralLeadSoldierInfoToGuildGeneral(true);
                this.BigGuildsTeam[1].CurrentTeam.CopyGeneralLeadSoldierInfoToGuildGeneral(true);
                // 策划要求：每轮战斗开始增加帮派己方部队数量
                PointFightManager.Instance.RecGuildSoldierAddForRoundStart(this.battle.Point.PointID, this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Id, this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Id);
                // Order IDs are refreshed after the soldier data is copied and just before the
                // armies are handed to FightManager.
                this.BigGuildsTeam[0].CurrentTeam.RefreshOrderID();
                this.BigGuildsTeam[1].CurrentTeam.RefreshOrderID();
                //战场战斗开始
                Singleton<FightManager>.Instance.InitFight(nLeftUserID, this.BigGuildsTeam[0].CurrentTeam.Army, nRightUserID, this.BigGuildsTeam[1].CurrentTeam.Army);
                this.battleID = Singleton<FightManager>.Instance.GetFieldName(this.BigGuildsTeam[0].CurrentTeam.Army.ArmyID, this.BigGuildsTeam[1].CurrentTeam.Army.ArmyID);

                // Fighting state lets EndBattle and BeLeftWin later move the teams on to Wait or
                // Defeated.
                this.BigGuildsTeam[0].CurrentTeam.GuildState = State.Fighting;
                this.BigGuildsTeam[1].CurrentTeam.GuildState = State.Fighting;

                this.smallRoundinfo.IsFighting = true;
                this.smallRoundinfo.LeftGuildName = this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Name;
                this.smallRoundinfo.LeftMain = this.BigGuildsTeam[0].CurrentTeam.MainTeam;
                this.smallRoundinfo.RightGuildName = this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Name;
                this.smallRoundinfo.RightMain = this.BigGuildsTeam[1].CurrentTeam.MainTeam;
                
                // Each side's league is told about the fight using the opponent's guild name in
                // string "4017".
                string info = string.Format(StringConfig.Instance.GetString("4017"), this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Name);
                BroadcastLeague(nLeftUserID, info);
                info = string.Format(StringConfig.Instance.GetString("4017"), this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Name);
                BroadcastLeague(nRightUserID, info);

                // CurrLastGuildID records the two guilds that actually started this fight.
                this.isFighting = true;
                this.CurrLastGuildID[0] = this.BigGuildsTeam[0].CurrentTeam.GuildID;
                this.CurrLastGuildID[1] = this.BigGuildsTeam[1].CurrentTeam.GuildID;

                this.BroadcastBattleInfo();

                //给左用户发送战斗图标
                if (this.BigGuildsTeam[0].CurrentTeam.GuildInfo != null)
                    this.SendBattleIcon(nLeftUserID);

                //给右用户发送战斗图标
                if (this.BigGuildsTeam[1].CurrentTeam.GuildInfo != null)
                    this.SendBattleIcon(nRightUserID);
            }
            else
            {
                // The start is skipped and only logged when either side has no current team.
                SvLogger.Debug("BeachheadErr: StartBattle error");
            }

            // Runs on both branches, so players receive the state even when the start was skipped.
            this.BroadcastBattleInfo();
        }

        /// <summary>
        /// Preparation-timer callback, and its parameters are not used. The fight goes ahead
        /// without waiting for readiness: sides flagged InitOrder first sort their teams, then the
        /// same army check as PlayerReady decides between StartBattle and EndBattle.
        /// </summary>
        private void BattleTimeArriave(int times, long elapsed, long TimerID, object param)
        {
            // The timer was set for a single firing; clearing the ID stops
            // BroadcastPrepareToPlayer from reading a finished timer.
            SortedParamTimer.GetInstance().KillTimer(this.PrepareBattleTimerID);
            this.prepareBattleTimerID = -1;
            if (this.BigGuildsTeam[0].InitOrder)
            {
                // Sorting can change which team is current, so it runs before the armies are
                // checked.
                BigGuildsTeam[0].SortGuildTeam();
            }
            if (this.BigGuildsTeam[1].InitOrder)
            {
                BigGuildsTeam[1].SortGuildTeam();
            }
            foreach (BigGuild bigGuild in this.BigGuildsTeam)
            {
                bigGuild.CurrentTeam.CheckArmyGeneral();
                
                if (!bigGuild.CurrentTeam.IsArmyAvailable() && bigGuild.CurrentTeam.Army != null)
                {
                    bigGuild.CurrentTeam.AutoAllocateSoldier();
                }
            }

            // The record is refreshed after sorting so it names the teams that will actually
            // fight.
            this.smallRoundinfo.LeftGuildName = this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Name;
            this.smallRoundinfo.LeftMain = this.BigGuildsTeam[0].CurrentTeam.MainTeam;
            this.smallRoundinfo.RightGuildName = this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Name;
            this.smallRoundinfo.RightMain = this.BigGuildsTeam[1].CurrentTeam.MainTeam;

            if (!this.BigGuildsTeam[0].CurrentTeam.IsArmyAvailable() && !this.BigGuildsTeam[1].CurrentTeam.IsArmyAvailable())
            {
                this.EndBattle(3, "");
            }
            else if (!this.BigGuildsTeam[0].CurrentTeam.IsArmyAvailable())
            {
                this.EndBattle(2, "");
            }
            else if (!this.BigGuildsTeam[1].CurrentTeam.IsArmyAvailable())
            {
                this.EndBattle(1, "");
            }
            else
                this.StartBattle();
        }

        /// <summary>
        /// Closes a fight or a skipped round. It removes the battle icon, clears readiness, copies
        /// the soldier data back and records soldiers that left, then settles the winner from
        /// aFightResult: 1 left wins, 2 right wins, 3 decided by remaining population. Any other
        /// code is only logged and BeLeftWin is not called, so no next round is prepared.
        /// </summary>
        public void EndBattle(int aFightResult, string FightReport)
        {
            int leftChairMan = this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Chairman;
            if (BigGuildsTeam[0].CurrentTeam.fillinMan != 0)
                leftChairMan = BigGuildsTeam[0].CurrentTeam.fillinMan;
            int rightChairMan = this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Chairman;
            if (BigGuildsTeam[1].CurrentTeam.fillinMan != 0)
                rightChairMan = BigGuildsTeam[1].CurrentTeam.fillinMan;
            PlayerInfo player1 = PlayerManager.Instance.GetPlayer(leftChairMan);
            PlayerInfo player2 = PlayerManager.Instance.GetPlayer(rightChairMan);

            if (player1 != null)
            {
                // The icon is cancelled with the current battleID, which is why battleID is
                // cleared only further down.
                FengShenNetwork.Instance.SvSendMsg(player1.SessionID, FengShenProtocolServer.PointCallback.SendCallback.OnCancelBattleIcon(this.battle.Point.PointID, this.battleID));
                SvLogger.Debug("BeachheadInfo: OnCancelBattleIcon Succ, Player = {0}.", player1.LoginName);
            }
            if (player2 != null)
            {
                FengShenNetwork.Instance.SvSendMsg(player2.SessionID, FengShenProtocolServer.PointCallback.SendCallback.OnCancelBattleIcon(this.battle.Point.PointID, this.battleID));
                SvLogger.Debug("BeachheadInfo: OnCancelBattleIcon Succ, Player = {0}.", player2.LoginName);
            }

            // IsReady is cleared so each new round needs a fresh ready report.
            if (this.BigGuildsTeam[0].CurrentTeam != null)
                this.BigGuildsTeam[0].CurrentTeam.IsReady = false;
            if (this.BigGuildsTeam[1].CurrentTeam != null)
                this.BigGuildsTeam[1].CurrentTeam.IsReady = false;

            // This is the end-of-fight half of the call made with true in StartBattle.
            this.BigGuildsTeam[0].CurrentTeam.CopyGeneralLeadSoldierInfoToGuildGeneral(false);
            this.BigGuildsTeam[1].CurrentTeam.CopyGeneralLeadSoldierInfoToGuildGeneral(false);
            // 策划要求：每轮战斗结束之后才算帮派己方部队离开的数量
            PointFightManager.Instance.RecGuildSoldierLeftForRoundOver(this.battle.Point.PointID, this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Id, this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Id);
			// Clearing battleID makes SendBattleIcon do nothing until the next StartBattle.
			this.battleID = "";
            this.isFighting = false;

            
            // The round record stops showing a fight before the result is written.
            smallRoundinfo.IsFighting = false;
            //更新将领带兵损失数
            foreach (BigGuild bcGuild in this.BigGuildsTeam)
            {
                if (bcGuild.CurrentTeam.Army != null)
                {
                    // Each general's LeadSoldierNum takes the Num left after the fight, so the
                    // population count below and later rounds use the post-fight numbers.
                    foreach (ArmyGeneralLeadInfo agInfo in bcGuild.CurrentTeam.Army.GeneralLeadList.Values)
                    {
                        agInfo.General.LeadSoldierNum = agInfo.Num;
                    }
                }
            }
            
            // Codes 1 and 2 pass straight to BeLeftWin with the given report text.
            if (1 == aFightResult)
            {
                this.BeLeftWin(true, FightReport);
            }
            else if (2 == aFightResult)
            {
                this.BeLeftWin(false, FightReport);
            }
            else if (3 == aFightResult)
            {
                // Population is the sum of LeadSoldier.Population × LeadSoldierNum over generals
                // that have a soldier type, plus SoldierItem.Population × Num over loose soldiers.
                // For example, a general leading 100 soldiers of population 2 plus 50 soldiers of
                // population 1 gives 250, which beats 240. Grade is the sum of the levels of
                // generals that lead soldiers.
                int leftPopulation = 0;
                int rightPopulation = 0;
                int leftGeneralGrade = 0;
                int rightGeneralGrade = 0;

                // If an exception occurs it is logged and the comparison below uses whatever
                // totals were summed up to that point.
                try
                {
                    //司令部
                    if (this.BigGuildsTeam[0].CurrentTeam.generals != null)
                    {
                        foreach (GeneralInfo generalInfo in this.BigGuildsTeam[0].CurrentTeam.generals.Values)
                        {
                            if (generalInfo.LeadSoldier != null)
                            {
                                leftPopulation += generalInfo.LeadSoldier.Population * generalInfo.LeadSoldierNum;
                                leftGeneralGrade += generalInfo.Level;
                            }
                        }
                    }
                    //小兵
                    if (this.BigGuildsTeam[0].CurrentTeam.soldier != null)
                    {
                        foreach (GuildSoldierInfo guildSoldierInfo in this.BigGuildsTeam[0].CurrentTeam.soldier.Values)
                        {
                            if (guildSoldierInfo.SoldierItem != null)
                            {
                                leftPopulation += guildSoldierInfo.SoldierItem.Population * guildSoldierInfo.Num;
                            }
                        }
                    }
                    //司令部
                    if (this.BigGuildsTeam[1].CurrentTeam.generals != null)
                    {
                        foreach (GeneralInfo generalInfo in this.BigGuildsTeam[1].CurrentTeam.generals.Values)
                        {
                            if (generalInfo.LeadSoldier != null)
                            {
                                rightPopulation += generalInfo.LeadSoldier.Population * generalInfo.LeadSoldierNum;
                                rightGeneralGrade += generalInfo.Level;
                            }
                        }
                    }
                    //小兵
                    if (this.BigGuildsTeam[1].CurrentTeam.soldier != null)
                    {
                        foreach (GuildSoldierInfo guildSoldierInfo in this.BigGuildsTeam[1].CurrentTeam.soldier.Values)
                        {
                            if (guildSoldierInfo.SoldierItem != null)
                            {
                                rightPopulation += guildSoldierInfo.SoldierItem.Population * guildSoldierInfo.Num;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
					SvLogger.Error("EndBattle exception: Msg={0}.", e.Message);
                }

                // More population wins. On equal population the higher total grade wins, and equal
                // grade goes to the right side.
                if (leftPopulation > rightPopulation)
                {
                    this.BeLeftWin(true, FightReport);
                }
                else if (leftPopulation == rightPopulation)
                {
                    if (leftGeneralGrade > rightGeneralGrade)
                        this.BeLeftWin(true, FightReport);
                    else
                        this.BeLeftWin(false, FightReport);
                }
                else
                {
                    this.BeLeftWin(false, FightReport);
                }
            }
            else
            {
                SvLogger.Debug("BeachheadErr: EndBattle error");
            }            
        }

        /// <summary>
        /// Writes the result of one small round and moves the match on. It sets the win flags and
        /// names, saves the report, and marks the winning current team Wait and the losing one
        /// Defeated. When the losing BigGuild as a whole is defeated, the match either continues
        /// under the last-fight rules or ends; otherwise the next small round is prepared.
        /// </summary>
        private void BeLeftWin(bool isLeftWin, string FightReport)
        {
            BigGuild     winTeam = null;
            BigGuild     loseTeam = null;
            
            // LeftWin and RightWin are always set as opposites.
            if (isLeftWin)
            {
                smallRoundinfo.LeftWin = true;
                smallRoundinfo.RightWin = false;
                winTeam = BigGuildsTeam[0];
                loseTeam = BigGuildsTeam[1];
            }
            else
            {
                smallRoundinfo.LeftWin = false;
                smallRoundinfo.RightWin = true;
                winTeam = BigGuildsTeam[1];
                loseTeam = BigGuildsTeam[0];
            }
            // Names are refreshed before DealFightInfoReport copies them into the database record.
            smallRoundinfo.LeftGuildName = this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Name;
            smallRoundinfo.LeftMain = this.BigGuildsTeam[0].CurrentTeam.MainTeam;
            smallRoundinfo.RightGuildName = this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Name;
            smallRoundinfo.RightMain = this.BigGuildsTeam[1].CurrentTeam.MainTeam;
            // 处理战报战斗信息
            DealFightInfoReport(FightReport, isLeftWin);

            // The winner waits for its next opponent and only the losing team is knocked out.
            winTeam.CurrentTeam.GuildState = State.Wait;
            loseTeam.CurrentTeam.GuildState = State.Defeated;
            
            // Only when the losing side has no team left to send does the match reach a decision
            // point.
            if (loseTeam.IsDefeated())
            {
                // 战斗次数控制
                bool bLoseGuildDown = true;
                // In a last fight each whole-side defeat adds a win to the winner and increments
                // curTimes. While curTimes is below totalTimes, every losing team for which
                // LastFightFailCheck returns false goes back to Wait. If any came back, the
                // winner's teams are reset too: non-Defeated ones always, and Defeated ones only
                // when LastFightFailCheck returns true.
                if (bLastFight)
                {
                    winTeam.winTimes++;
                    curTimes++;
                    if (curTimes < totalTimes)
                    {
                        if (loseTeam.guildTeams != null && loseTeam.guildTeams.Count > 0)
                        {
                            for (int i = 0; i < loseTeam.guildTeams.Count; i++)
                            {
                                GuildTeam gTeam = loseTeam.guildTeams[i];
                                if (!gTeam.LastFightFailCheck())
                                {
                                    bLoseGuildDown = false;
                                    gTeam.GuildState = State.Wait;
                                }
                            }
                            // The winner's teams are reset only when at least one losing team came
                            // back, so the match can go on with new pairings.
                            if (!bLoseGuildDown)
                            {
                                for (int i = 0; i < winTeam.guildTeams.Count; i++)
                                {
                                    GuildTeam gTeam = winTeam.guildTeams[i];
                                    if (gTeam.GuildState == State.Defeated)
                                    {
                                        if (gTeam.LastFightFailCheck())
                                            gTeam.GuildState = State.Wait;
                                    }
                                    else
                                    {
                                        gTeam.GuildState = State.Wait;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when no losing team came back, or when the fight was not a last fight.
                if (bLoseGuildDown)
                {
                    // 战斗次数控制
                    if (curTimes == 20)
                    {
                        if (winTeam.winTimes < loseTeam.winTimes)
                        {
                            // 反转
                            BigGuild tempTeam = winTeam;
                            winTeam = loseTeam;
                            loseTeam = tempTeam;
                        }
                    }
                    // The losing BigGuild is marked Defeated and the winner is reset for whatever
                    // the battle does next.
                    loseTeam.BigGuildState = State.Defeated;
                    winTeam.ResetState();

                    //剩余集结帮派
                    List<BigGuild> waitBigGuilds = battle.aGuilds.FindAll(delegate(BigGuild bGuild)
                    {
                        return State.Wait == bGuild.BigGuildState;
                    }
                    );
                    string broadcastMsg = "";
                    
                    EmperorInfo emperor1 = null;
                    // Emperor names come from each side's main guild chairman; a missing main
                    // guild or emperor gives an empty name.
                    if (winTeam.MainGuild != null)
                        emperor1 = EmperorManager.Instance.GetEmperor(((BigGuild)winTeam).MainGuild.Chairman);
                    EmperorInfo emperor2 = null;
                    if (loseTeam.MainGuild != null)
                        emperor2 = EmperorManager.Instance.GetEmperor(((BigGuild)loseTeam).MainGuild.Chairman);
                    string emperorName1 = (emperor1 == null ? "" : ((EmperorInfo)emperor1).EmperorName);
                    string emperorName2 = (emperor2 == null ? "" : ((EmperorInfo)emperor2).EmperorName);
                    // A negative chat session ID means no announcement is sent; the match still
                    // ends.
                    short chatSessionID = FengShenNetwork.Instance.GetChatServerSessionID();

                    //最终获胜方根据剩余数发送提示
                    if (chatSessionID >= 0)
                    {
                        // When the battle's dGuild is already defeated, an announcement (string
                        // "4012") is made only if exactly one waiting BigGuild remains and the
                        // winner has a main guild.
                        if (battle.dGuild.BigGuildState == State.Defeated)
                        {
                            //如果主进攻驻军已击败，则判断下集结方是不是已经出线
                            if (waitBigGuilds.Count == 1 && winTeam.MainGuild != null)
                            {
                                broadcastMsg = string.Format(StringConfig.Instance.GetString("4012"), winTeam.MainGuild.Name, this.battle.Point.PointName, emperorName1);
                            }
                        }
                        else
                        {
                            //最终获胜方为防守方
                            if (waitBigGuilds.Count == 0)
                            {
                                if (emperor1 != null)
                                {
                                    if (emperor1.IsNPC)
                                        broadcastMsg = string.Format(StringConfig.Instance.GetString("4014"), winTeam.MainGuild.Name, this.battle.Point.PointName);
                                    else
                                        broadcastMsg = string.Format(StringConfig.Instance.GetString("4013"), winTeam.MainGuild.Name, this.battle.Point.PointName, emperorName1);
                                }
                            }
                            else if (waitBigGuilds.Count == 1)
                            {
                                if (emperor1 != null)
                                    broadcastMsg = string.Format(StringConfig.Instance.GetString("4016"), winTeam.MainGuild.Name, this.battle.Point.PointName);
                            }
                            else
                            {
                                if (emperor1 != null && emperor2 != null)
                                    broadcastMsg = string.Format(StringConfig.Instance.GetString("4015"), this.battle.Point.PointName, winTeam.MainGuild.Name, loseTeam.MainGuild.Name, winTeam.MainGuild.Name);
                            }
                        }

                        // A message is sent to the chat server only when one of the cases above
                        // set it.
                        if (broadcastMsg != "")
                        {
                            FengShenNetwork.Instance.SvSendMsg(chatSessionID, ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + broadcastMsg));
                        }
                    }
                    
                    // Players get the final state before the battle is told that this match is
                    // over.
                    BroadcastBattleInfo();
                    // Returning the match to the battle is the last step; nothing after it uses
                    // this instance.
                    this.battle.EndSingleBattle(this);
                }
                else
                {
                    // Some losing teams came back under the last-fight rules, so another small
                    // round is prepared with the new current teams.
                    this.BroadcastBattleInfo();
                    this.PrepareBattle();
                }
            }
            else
            {
                
                // The losing side still has teams, so the next one meets the winner in a new small
                // round.
                this.BroadcastBattleInfo();
                this.PrepareBattle();
            }
        }
        
        /// <summary>
        /// 保存战报
        /// </summary>
        /// <param name="fightReprot"></param>
        private void DealFightInfoReport(string fightReprot, bool leftWinner)
        {
            //战报标识
            BigRound bigRound = this.battle.BigRounds[this.battle.roundNum];
            // Builds the XML battle report for this small round, awards experience to the generals
            // of both armies, stores the report in smallRoundinfo (compressed when configured) and
            // queues a database save. The city names and the amount of exp added per general go
            // into the report.
            string sourceCity = "";
            string targetCity = "";

            //获得掌舵人信息
            int leftUserID = this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Chairman;
            if (BigGuildsTeam[0].CurrentTeam.fillinMan != 0)
                leftUserID = BigGuildsTeam[0].CurrentTeam.fillinMan;
            int rightUserID = this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Chairman;
            if (BigGuildsTeam[1].CurrentTeam.fillinMan != 0)
                rightUserID = BigGuildsTeam[1].CurrentTeam.fillinMan;

            EmperorInfo leftEI = EmperorManager.Instance.GetEmperor(leftUserID);
            EmperorInfo rightEI = EmperorManager.Instance.GetEmperor(rightUserID);


            // For an NPC side, or one whose emperor is not found, the point's name is used as the
            // city name.
            if (leftEI != null && !leftEI.IsNPC)
            {
                sourceCity = leftEI.MainCity.CityName;
            }
            else
            {
                sourceCity = this.battle.Point.PointName;
            }

            if (rightEI != null && !rightEI.IsNPC)
            {
                targetCity = rightEI.MainCity.CityName;
            }
            else
            {
                targetCity = this.battle.Point.PointName;
            }
            
            // A single timestamp is used for the Intro element and the database record, so the two
            // match.
            System.DateTime rcordTime = System.DateTime.Now;
            // FightType falls back to 1 when there is no BigRound for the current roundNum.
            string report = string.Format("\n<Intro LeftGuild=\"{0}\" RightGuild=\"{1}\" PointName=\"{2}\" PointPos=\"{3},{4}\" FightType=\"{5}\" SourceCity=\"{6}\" TargetName=\"{7}\" RecordTime=\"{8}\"/>",
                                this.BigGuildsTeam[0].CurrentTeam.GuildInfo.Name, this.BigGuildsTeam[1].CurrentTeam.GuildInfo.Name,
                                this.battle.Point.PointName, this.battle.Point.MapPos.X, this.battle.Point.MapPos.Y,
                                (null == bigRound ? 1 : bigRound.Type),
                                sourceCity, targetCity,
                                rcordTime.ToString());
            
            // Each general's CurrExp is recorded by name before experience is awarded; ExpAdd in
            // the report is the difference. Hashtable.Add rejects a duplicate key, so general
            // names within one army have to be distinct.
            Hashtable leftLeadMap = new Hashtable();
            if (this.BigGuildsTeam[0].CurrentTeam.Army != null)
            {
                foreach (ArmyGeneralLeadInfo leadInfo in this.BigGuildsTeam[0].CurrentTeam.Army.GeneralLeadList.Values)
                {
                    leftLeadMap.Add(leadInfo.General.Name, leadInfo.General.CurrExp);
                }
            }

            Hashtable rightLeadMap = new Hashtable();
            if (this.BigGuildsTeam[1].CurrentTeam.Army != null)
            {
                foreach (ArmyGeneralLeadInfo leadInfo in this.BigGuildsTeam[1].CurrentTeam.Army.GeneralLeadList.Values)
                {
                    rightLeadMap.Add(leadInfo.General.Name, leadInfo.General.CurrExp);
                }
            }

            ArmyInfo leftArmy = this.BigGuildsTeam[0].CurrentTeam.Army;
            ArmyInfo rightArmy = this.BigGuildsTeam[1].CurrentTeam.Army;

            // lGLevel is the sum of squared general levels, and lSoldierExp is the experience
            // earned from all soldiers the army killed.
            int lGLevel = 0;
            long lSoldierExp = 0;
            bool reprort = true;
            if (leftArmy != null)
            {
                foreach (ArmyGeneralLeadInfo leadInfo in leftArmy.GeneralLeadList.Values)
                {
                    if (leadInfo.General != null)
                        lGLevel += leadInfo.General.Level * leadInfo.General.Level;

                    foreach (DictionaryEntry deEach in leadInfo.KillList)
                    {
                        int sID = (int)deEach.Key;
                        int num = (int)deEach.Value;

                        SoldierInfo soldierInfo = SoldierInfoManager.Instance.GetItem(sID);
                        if (soldierInfo != null)
                        {
                            // Each kill entry maps a soldier ID to a count. For example,
                            // Experience 40 with 10 killed gives 40 × 10 × 3.75 / 10 = 150.
                            lSoldierExp += (long)((double)(soldierInfo.Experience * num * 3.75) / 10d);
                        }
                    }
                }
                foreach (ArmyGeneralLeadInfo leadInfo in leftArmy.GeneralLeadList.Values)
                {
                    if (leadInfo.General != null)
                    {
                        // The pool is split in proportion to level squared. For example, with
                        // levels 2 and 4, lGLevel is 4 + 16 = 20, and a pool of 150 gives 150 × 16
                        // / 20 = 120 to the level-4 general and 150 × 4 / 20 = 30 to the level-2
                        // one. The share passes through TopExp before it is added.
                        int exp1 = (int)(lSoldierExp * leadInfo.General.Level * leadInfo.General.Level / lGLevel);
                        exp1 = leadInfo.General.TopExp(exp1);
                        leadInfo.General.CurrExp = leadInfo.General.CurrExp + exp1;

                        // The general registered in GeneralManager under the same name also gets
                        // the amount through UpdatePointGeneralExp, which writes it to the
                        // database.
                        GeneralInfo generalInfo2 = GeneralManager.Instance.GetGeneral(leadInfo.General.Name);
                        if (generalInfo2 != null)
                        {
                            UpdatePointGeneralExp(generalInfo2, exp1);
                        }
                    }
                }
                // The full fight report is embedded only when both armies exist and each has at
                // least one general; otherwise reprort stays false.
                if (leftArmy.GeneralLeadList.Count == 0)
                    reprort = false;
            }
            else
                reprort = false;
            // The right army follows the same experience rules as the left.
            int rGLevel = 0;
            long rSoldierExp = 0;
            if (rightArmy != null)
            {
                foreach (ArmyGeneralLeadInfo leadInfo in rightArmy.GeneralLeadList.Values)
                {
                    if (leadInfo.General != null)
                        rGLevel += leadInfo.General.Level * leadInfo.General.Level;

                    foreach (DictionaryEntry deEach in leadInfo.KillList)
                    {
                        int sID = (int)deEach.Key;
                        int num = (int)deEach.Value;

                        SoldierInfo soldierInfo = SoldierInfoManager.Instance.GetItem(sID);
                        if (soldierInfo != null)
                        {
                            rSoldierExp += (long)((double)(soldierInfo.Experience * num * 3.75) / 10d);
                        }
                    }
                }
                foreach (ArmyGeneralLeadInfo leadInfo in rightArmy.GeneralLeadList.Values)
                {
                    if (leadInfo.General != null)
                    {
                        int exp1 = (int)(rSoldierExp * leadInfo.General.Level * leadInfo.General.Level / rGLevel);
                        exp1 = leadInfo.General.TopExp(exp1);
                        leadInfo.General.CurrExp = leadInfo.General.CurrExp + exp1;

                        GeneralInfo generalInfo2 = GeneralManager.Instance.GetGeneral(leadInfo.General.Name);
                        if (generalInfo2 != null)
                        {
                            UpdatePointGeneralExp(generalInfo2, exp1);
                        }
                    }
                }

                if (rightArmy.GeneralLeadList.Count == 0)
                    reprort = false;
            }
            else
                reprort = false;

            // reportA holds the Attacker block for the left army and reportB the Defencer block
            // for the right army; result collects the Item elements for one side at a time.
            string reportA = "";
            string result = "";
            
            
			//修改战报导出格式
            //左边数据
            if (leftArmy != null)
            {
				foreach (ArmyGeneralLeadInfo leadInfo in leftArmy.GeneralLeadList.Values)
				{
					// Finds the before-award snapshot for this general by name and stops at the
					// first match.
					foreach (string dic in leftLeadMap.Keys)
					{
						if (dic == leadInfo.General.Name)
						{
						    // LeadNum is the starting count, Num + LossNum, and LeftNum is what
						    // remains. For example, Num 70 with LossNum 30 gives LeadNum 100 and
						    // LeftNum 70. ShowName is passed through ConvertXmlSpecialChar before
						    // being put into the attribute.
						    result += string.Format(
								"\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
								leadInfo.General.Name,
                                FengShenNetwork.Instance.ConvertXmlSpecialChar(leadInfo.General.ShowName),
								leadInfo.ExpectLeadSoldier != null ? leadInfo.ExpectLeadSoldier.SoldierID : 0,
								leadInfo.ExpectLeadSoldier != null ? leadInfo.ExpectLeadSoldier.Name : "",
								leadInfo.Num + leadInfo.LossNum, leadInfo.LossNum, leadInfo.InjuredRate, leadInfo.InjuredNum,
								leadInfo.Num,
								(leadInfo.General.CurrExp - Convert.ToInt64(leftLeadMap[dic])),
								leadInfo.General.Level,
								leadInfo.General.Icon,
                                leadInfo.OrderID,
                                leadInfo.General.Gender);
						    break;
						}
					}
				}
				// The side's Items are wrapped in one General element, even when there are none.
				result = "\n<General>" + result + "\n</General>";

				// ReputationAdd is always written as 0. Without an emperor, the name is empty and
				// Icon and Gender are 0.
				reportA = string.Format(
					"\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
					leftArmy.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(leftEI == null ? "" : leftEI.EmperorName),
					0, (leftEI == null ? 0 : leftEI.Icon), (leftEI == null ? 0 : leftEI.Gender));
				reportA = reportA + result + "\n</Attacker>";
                if (leftArmy.GeneralLeadList.Count == 0)
                    reprort = false;
            }
			else
				reprort = false;

            string reportB = "";
			// result is reset so the right side's Items start empty.
			result = "";
			//右边数据
			if (rightArmy != null)
			{
				foreach (ArmyGeneralLeadInfo leadInfo in rightArmy.GeneralLeadList.Values)
				{
					foreach (string dic in rightLeadMap.Keys)
					{
					    if (dic == leadInfo.General.Name)
						{
						    result += string.Format(
								"\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
								leadInfo.General.Name, 
                                FengShenNetwork.Instance.ConvertXmlSpecialChar(leadInfo.General.ShowName),
								leadInfo.ExpectLeadSoldier != null ? leadInfo.ExpectLeadSoldier.SoldierID : 0,
								leadInfo.ExpectLeadSoldier != null ? leadInfo.ExpectLeadSoldier.Name : "",
								leadInfo.Num + leadInfo.LossNum, leadInfo.LossNum, leadInfo.InjuredRate, leadInfo.InjuredNum,
								leadInfo.Num,
								leadInfo.General.CurrExp - Convert.ToInt64(rightLeadMap[dic]),
								leadInfo.General.Level,
								leadInfo.General.Icon,
                                leadInfo.OrderID,
                                leadInfo.General.Gender);
						    break;
						}
					}
				}
				result = "\n<General>" + result + "\n</General>";

				reportB = string.Format(
					"\n<Defencer Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
					rightArmy.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(rightEI == null ? "" : rightEI.EmperorName),
					0, (rightEI == null ? 0 : rightEI.Icon), (rightEI == null ? 0 : rightEI.Gender));
				reportB = reportB + result + "\n</Defencer>";
                if (rightArmy.GeneralLeadList.Count == 0)
                    reprort = false;
			}
            else
                reprort = false;
			
            // With both armies present, the supplied fight text is embedded as FightReport.
            // Otherwise a Result element with value 1 is added instead.
            if (reprort)
                report += "\n<FightReport>\n" + fightReprot + "\n</FightReport>";
            else
            {
				// Text is generated only when no fight text was passed in; a non-empty one goes
				// into Result unchanged.
				if (fightReprot == "")
				{
					//没有野军 守方
					if (leftArmy == null && rightArmy == null)
					{
						// With neither army present, string "4019" is formatted with the right
						// current guild's name.
						fightReprot = StringConfig.Instance.GetString("4019");
						string lastGuildName = BigGuildsTeam[1].CurrentTeam.GuildInfo.Name;
						fightReprot = string.Format(fightReprot, lastGuildName);
					}
					else
					{
						// String "4020" takes a winner and a loser name. With one army present,
						// that side is named the winner. With both present, leftWinner decides.
						fightReprot = StringConfig.Instance.GetString("4020");
						string winName = "";
						string loseName = "";
						if (leftArmy != null)
						{
							winName = leftArmy.GuildTeam.GuildInfo.Name;
							loseName = BigGuildsTeam[1].CurrentTeam.GuildInfo.Name;
							string log = string.Format("army != NULL and Not Fight : WinName = {0}, LoseName = {1}.", winName, loseName);
							SvLogger.Debug(log);
						}
						else if (rightArmy != null)
						{
							loseName = BigGuildsTeam[0].CurrentTeam.GuildInfo.Name;
							winName = rightArmy.GuildTeam.GuildInfo.Name;
							string log = string.Format("targetArmy != NULL and Not Fight : WinName = {0}, LoseName = {1}.", winName, loseName);
							SvLogger.Debug(log);
						}
						if (leftArmy != null && rightArmy != null)
						{
							string log = "";
							if (!leftWinner)
							{
								winName = rightArmy.GuildTeam.GuildInfo.Name;
								loseName = leftArmy.GuildTeam.GuildInfo.Name;
								log = string.Format("army.GuildTeam.GuildState == State.Defeated and Not Fight : WinName = {0}, LoseName = {1}.", winName, loseName);
								SvLogger.Debug(log);
							}
							else
							{
								winName = leftArmy.GuildTeam.GuildInfo.Name;
								loseName = rightArmy.GuildTeam.GuildInfo.Name;
								log = string.Format("targetArmy.GuildTeam.GuildState == State.Defeated and Not Fight : WinName = {0}, LoseName = {1}.", winName, loseName);
								SvLogger.Debug(log);
							}
							log = string.Format("army != null && targetArmy != nul and Not Fight : WinName = {0}, LoseName = {1}.", winName, loseName);
							SvLogger.Debug(log);
						}
						fightReprot = string.Format(fightReprot, winName, loseName);
					}
				}
				report = report + "\n<Result Value=\"1\">" + fightReprot + "\n</Result>";
			}
            // The final order is Intro, then FightReport or Result, then Attacker, then Defencer,
            // all inside PointReport.
            report = "<PointReport>" + report + reportA + reportB + "\n</PointReport>";

            //进行XML压缩
            byte[] content = null;
            // Compression is tried only when ReportCompress is on; if it fails, the plain text is
            // kept. Exactly one of Report and BlobReport ends up set.
            if (ConfigInfo.Instance.ReportCompress && report != "")
            {
                if (!HTBaseFunc.CompressStr(report, ref content))
                    content = null;
            }
            if (content != null)
            {
                this.smallRoundinfo.BlobReport = content;
                this.smallRoundinfo.Report = "";
            }
            else
            {
                this.smallRoundinfo.Report = report;
                this.smallRoundinfo.BlobReport = null;
            }

            ArrayList arrayList = new ArrayList();
            // The same BigRound is looked up again to supply the round type stored with the
            // record.
            BigRound br = this.battle.BigRounds[this.battle.roundNum];
            
            // The record ties the report to point, round number, round ID and small-round ID, with
            // the left win flag and both sides' names.
            DBPointReportRecordInfo reportRecordInfo = new DBPointReportRecordInfo();
            reportRecordInfo.PointID = this.battle.Point.PointID;
            reportRecordInfo.RoundNum = this.battle.roundNum;
            reportRecordInfo.RoundID = this.roundinfo.RoundID;
            reportRecordInfo.SRoundID = this.smallRoundinfo.SRoundID;
            reportRecordInfo.Type = br.Type;
            reportRecordInfo.LeftMainGuild = roundinfo.LeftMainGuild;
            reportRecordInfo.LeftGuildName = smallRoundinfo.LeftGuildName;
            reportRecordInfo.LeftIsWin   = smallRoundinfo.LeftWin ? 1 : 0;
            reportRecordInfo.RightMainGuild = roundinfo.RightMainGuild;
            reportRecordInfo.RightGuildName = smallRoundinfo.RightGuildName;
            reportRecordInfo.Reprot = this.smallRoundinfo.Report;
            reportRecordInfo.contentBytes = this.smallRoundinfo.BlobReport;
            reportRecordInfo.RecordTime = rcordTime;
            // The save is queued on the secondary database pool and reports back through
            // OnAddPointFightInfoRecordFinish.
            DbAccessItem dbAccessReport = DbAccessItemGen.Instance.GenSavePointFightReport(reportRecordInfo, new DbAccessItem.OnFinishAsync(OnAddPointFightInfoRecordFinish), new object[] { reportRecordInfo }, true);
            DbAccessPool.SecdDbAccess.Push(dbAccessReport);
        }

        /// <summary>
        /// Completion callback for the report save; it only logs the record's key fields and the
        /// error when ErrCode is nonzero.
        /// </summary>
        private void OnAddPointFightInfoRecordFinish(DbAccessItem dbAccessItem)
        {
            DBPointReportRecordInfo info = (DBPointReportRecordInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("OnAddPointFightInfoRecordFinish Fail : PointID = {0}, RoundNum = {1}, RoundID = {2}, SRoundID = {3}, Reprot = {4}, errCode = {5}, errMsg = {6}.",
                    info.PointID, info.RoundNum, info.RoundID, info.SRoundID, info.Reprot, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 发送用户请求战斗图标
        /// </summary>
        /// <param name="userID"></param>
        public void SendBattleIcon(int userID)
        {
            // Sends the icon only while a fight is running, which is when battleID is non-empty.
            if (this.battleID != "")
            {
                PlayerInfo pi = PlayerManager.Instance.GetPlayer(userID);
                if (pi != null)
                {
                    FengShenNetwork.Instance.SvSendMsg(pi.SessionID, FengShenProtocolServer.PointCallback.SendCallback.OnSendBattleIcon(this.battle.Point.PointID, this.battleID));
                    SvLogger.Debug("BeachheadInfo: SendBattleIcon Succ, Player = {0}.", pi.LoginName);
                }
            }
        }

        /// <summary>
        /// Adds addExp to the general that GeneralManager holds under generalInfo's name, then
        /// queues an UPDATE of citygeneralinfo with the new CurrExp on the main database pool. If
        /// no general is found by that name, nothing is changed.
        /// </summary>
        private void UpdatePointGeneralExp(GeneralInfo generalInfo, int addExp)
        {
            ArrayList arrayListNotify = new ArrayList();

            GeneralInfo generalInfo2 = GeneralManager.Instance.GetGeneral(generalInfo.Name);
            if (generalInfo2 != null)
            {                
                generalInfo2.CurrExp = generalInfo2.CurrExp + addExp;

                arrayListNotify = new ArrayList();
                DateTime rcordTime = DateTime.Now;
                BigRound br = this.battle.BigRounds[this.battle.roundNum];

                // A null name becomes empty; backslashes and single quotes are doubled before the
                // name goes into the quoted literal.
                string safeName = generalInfo2.Name == null ? "" : generalInfo2.Name.Replace("\\", "\\\\").Replace("'", "''");
                string cmdText = string.Format("update citygeneralinfo set CurrExp = {0} where Name = '{1}';", generalInfo2.CurrExp, safeName);
                DbAccessItem dbUpdate = new DbAccessItem(cmdText, new DbAccessItem.OnFinishAsync(OnUpdatePointGneralExpFinish), new object[] { generalInfo2 }, false);
                arrayListNotify.Add(dbUpdate);

                // The list always holds the one update built above at this point.
                if (arrayListNotify.Count > 0)
                {
                    DbAccessPool.MainDbAccess.Push(arrayListNotify);
                }
            }
        }

        /// <summary>
        /// Completion callback for the exp update; it takes no action on the result.
        /// </summary>
        private void OnUpdatePointGneralExpFinish(DbAccessItem dbAccessItem)
        {            
        }

        // 广播战斗信息
        private void BroadcastBattleInfo()
        {
            // Every team of both sides is notified, not only the two currently fighting.
            foreach (BigGuild bigGuild in this.BigGuildsTeam)
            {
                foreach (GuildTeam gt in bigGuild.guildTeams)
                {
                    gt.BroadcastBattleInfoToPlayer();
                }
            }
        }

        private void BroadcastPrepareToPlayer(GuildTeam gt)
        {
            // Only a waiting team with guild info is told, and only while the preparation timer is
            // active (ID above 0).
            if (gt != null && gt.GuildState == State.Wait && gt.GuildInfo != null && prepareBattleTimerID > 0)
            {
                int userID = gt.GuildInfo.Chairman;
                if (gt.fillinMan != 0)
                    userID = gt.fillinMan;
                PlayerInfo pi = PlayerManager.Instance.GetPlayer(userID);
                if (pi != null)
                {
                    // GetTimerTime's millisecond value is divided by 1000 and truncated. For
                    // example, 45500 is sent as 45.
                    int remainTime = (int)(SortedParamTimer.GetInstance().GetTimerTime(prepareBattleTimerID) / 1000);
                    FengShenNetwork.Instance.SvSendMsg(pi.SessionID, FengShenProtocolServer.PointCallback.SendCallback.OnSendPrepareForBattle(remainTime));
                    SvLogger.Debug("BeachheadInfo: BroadcastPrepare Succ, Player = {0}.", pi.LoginName);
                }
            }
        }

        /// <summary>
        /// Sends context as a league chat line to each user returned by GuildTable.GetOnlineUser
        /// for userID who is found in PlayerManager.
        /// </summary>
        private void BroadcastLeague(int userID, string context)
        {
            List<int> userIDs = Singleton<GuildTable>.Instance.GetOnlineUser(userID);
            int broadcastCount = 0;
            if (userIDs != null)
            {
                foreach (int cUserID in userIDs)
                {
                    PlayerInfo pi = PlayerManager.Instance.GetPlayer(cUserID);
                    if (pi != null)
                    {
                        FengShenNetwork.Instance.SvSendMsg(pi.SessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnOneChatInLeague(StringConfig.Instance.GetString("1"), context));
                        broadcastCount++;
                    }
                }
            }
        }
    }
    #endregion
}
