/*
 * Tracks one guild's entry in a strongpoint battle on one side (a BigGuild), holding its generals,
 * a per-type soldier pool and the ArmyInfo that fights. The constructor sorts the submitted
 * generals by OrderID and keeps only those GeneralManager lists under the same user. It clones
 * those generals into generals and adds the soldiers each brought into the shared soldier pool.
 * InitArmy then builds the army and hands soldiers back out through AllocateSoldier and
 * ChangeArmySoldier, which move counts between the pool and each ArmyGeneralLeadInfo.Num.
 * GetGuildTeamInfo turns this state into a BeachheadInfo snapshot for the client,
 * BroadcastBattleInfoToPlayer sends it, and LastFightFailCheck decides whether the guild is out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ServerUtility;
using System.Data;
using FengShenServer.Game;

namespace FengShenServer
{
    //每个显示在主界面的帮会的帮会信息
    public class GuildTeam
    {
        #region 属性

        /// <summary>
        /// The side this team fights for; InitArmy and GetGuildTeamInfo read its Battle.Point and
        /// SingleBattle.
        /// </summary>
        public BigGuild BigGuild { get { return bigGuild; } }

        public int GuildID { get { return guildID; } }
        /// <summary>
        /// Looked up from GuildTable on every access rather than cached, so it can return null;
        /// some callers here check for that and some do not.
        /// </summary>
        public Guild GuildInfo { get { return Singleton<GuildTable>.Instance.GetGuild(guildID); } }

        /// <summary>
        /// Fixed at construction and reported to the client as MainGuild.
        /// </summary>
        public bool MainTeam { get { return bMainTeam; } }

        public ArmyInfo Army { get { return army; } }
        private BigGuild bigGuild = null;
        private int guildID = -1;
        private bool bMainTeam = false;
        private ArmyInfo army = null;
        #endregion

        #region 变量
        /// <summary>
        /// Reported to the client as OrderId; this class never assigns it, so it stays -1 unless
        /// code outside the class sets it.
        /// </summary>
        public int OrderID = -1;
        /// <summary>
        /// The constructor sets this to Wait, and reporting treats Defeated as eliminated.
        /// </summary>
        public State GuildState = State.None;
        /// <summary>
        /// Copied as-is into BeachheadInfo.IsReady.
        /// </summary>
        public bool IsReady = false;

        /// <summary>
        /// 武将库存基础属性信息
        /// </summary>
        public Dictionary<string, GeneralInfo> generals = new Dictionary<string, GeneralInfo>();

        /// <summary>
        /// 士兵库存ID――数量
        /// </summary>
        public Dictionary<int, GuildSoldierInfo> soldier = null;

        /// <summary>
        /// 帮会的出征武将顺序
        /// </summary>
        public List<GuildGeneralInfo> GGenerals = null;

        /// <summary>
        /// 如果不为0则为代报名的玩家ID
        /// </summary>
        public int fillinMan = 0;

        #endregion
        /// <summary>
        /// g and s must be non-null because the loops below use them. g is sorted in place and kept
        /// as GGenerals, and s is kept as the soldier pool and receives every accepted general's
        /// soldiers, so the caller's list and dictionary are changed. A general whose
        /// GeneralManager record is missing or owned by another user is skipped: neither the
        /// general nor its soldiers are added.
        /// </summary>
        public GuildTeam(BigGuild bg, int id, bool main, List<GuildGeneralInfo> g, Dictionary<int, GuildSoldierInfo> s, int fillin)
        {
            // 出征武将需重新排序，为了与客服端一致，也便于显示

            string logStr = "";
            // The detailed header is used only when the whole chain down to Point and both
            // collections exist; otherwise a fixed text is logged.
            if (bg != null && bg.Battle != null && bg.Battle.Point != null && g != null && s != null) logStr = string.Format("<GuildTeam : PointID = {0}, PointName = {1}, GeneralCount = {2}, SoldierCount = {3}, fillin = {4}.>\n", bg.Battle.Point.PointID, bg.Battle.Point.PointName, g.Count, s.Count, fillin);
            else logStr = "<GuildTeam : bg == null || bg.Battle == null || bg.Battle.Point == null || g == null && s == null>\n";

            this.bigGuild = bg;
            this.guildID = id;
            this.bMainTeam = main;
            this.GuildState = State.Wait;
            fillinMan = fillin;

            // An in-place exchange sort into ascending OrderID. For example, [3,1,2] becomes
            // [1,3,2] at i=0, then [1,2,3] at i=1.
            for (int i = 0; i < g.Count; i++)
            {
                GuildGeneralInfo gi1 = g[i];
                for (int j = i + 1; j < g.Count; j++)
                {
                    GuildGeneralInfo gi2 = g[j];
                    if (gi1.OrderID > gi2.OrderID)
                    {
                        g[i] = gi2;
                        g[j] = gi1;
                        gi1 = gi2;
                    }
                }
            }
            // The sorted order is what RefreshOrderID and CopyGeneralLeadSoldierInfoToGuildGeneral
            // later walk.
            this.GGenerals = g;
            // This is the same dictionary object as s, so pool changes made here are seen by
            // whoever passed it in.
            this.soldier = s;

            List<AllocateInfo> alloInfo = new List<AllocateInfo>();

            for (int i = 0; i < g.Count; i++)
            {
                GuildGeneralInfo gi = g[i];
                // The general must exist under this name and belong to the submitting user;
                // otherwise the entry is ignored.
                GeneralInfo generl = GeneralManager.Instance.GetGeneral(gi.General.Name);
                if (generl != null && generl.UserID == gi.UserID)
                {
                    // The clone starts leading nothing, and only a successful allocation in
                    // AllocateSoldier gives it a soldier type and count again.
                    GeneralInfo temp = gi.General.DbSaveClone();
                    temp.LeadSoldier = null;
                    temp.LeadSoldierNum = 0;
                    // Dictionary.Add throws if two accepted entries share a general name.
                    generals.Add(gi.General.Name, temp);
                    #region 加入士兵到帮会
                    // Soldiers are pooled by type. For example, two generals each bringing 100 of
                    // type 5 add 200 to soldier[5] on top of whatever s already held.
                    if (soldier.ContainsKey(gi.LeadSoldierID))
                    {
                        GuildSoldierInfo soldierInfo = soldier[gi.LeadSoldierID];
                        soldierInfo.Num += gi.LeadSoldierNum;
                    }
                    else
                    {
                        GuildSoldierInfo soldierInfo = new GuildSoldierInfo();
                        soldierInfo.GuildID = id;
                        soldierInfo.SoldierID = gi.LeadSoldierID;
                        soldierInfo.Num = gi.LeadSoldierNum;
                        soldier.Add(gi.LeadSoldierID, soldierInfo);
                    }
                    #endregion
                    logStr += string.Format("  <General : Name={0}, LeadSoldierID={1}, LeadSoldierNum={2}, MagicUse={3}./>\n", gi.General.Name, gi.LeadSoldierID, gi.LeadSoldierNum, gi.MagicUse);
                    // Records the requested split so AllocateSoldier can draw it back out of the
                    // pool.
                    alloInfo.Add(new AllocateInfo(gi.General.Name, gi.LeadSoldierID, gi.LeadSoldierNum, gi.MagicUse));
                }
            }

            // Only logs; construction continues even with an empty pool or no generals.
            if (this.soldier.Count==0 || 0 == this.generals.Count)
            {
                SvLogger.Debug("BeachheadErr: soldier.Count or generals.Count error");
            }

            // Must run after the pool is filled, because allocation draws from soldier.
            InitArmy(alloInfo);
            if (army != null && army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo gli in army.GeneralLeadList.Values)
                {
                    logStr += string.Format("  <ArmyGeneralLader : Name={0}, LeadSoldierID={1}, LeadSoldierNum={2}./>\n", gli.General.Name, gli.General.LeadSoldier.SoldierID, gli.General.LeadSoldierNum);
                }
            }
            else
            {
                logStr += "  <ArmyGeneralLader : army == null || army.GeneralLeadList == null>\n";
            }

            logStr += "</GuildTeam>";
            SvLogger.Debug(string.Format("CreateGuildTeam : \n{0}", logStr));
        }

        /// <summary>
        /// NPC sides take the strongpoint's prebuilt army and ignore alloInfo; player sides get a
        /// new army filled by AllocateSoldier. After that, generals left with zero soldiers are
        /// dropped. If none remain, AutoAllocateSoldier is tried, and finally order numbers are
        /// assigned. bigGuild.Battle.Point must be non-null.
        /// </summary>
        private void InitArmy(List<AllocateInfo> alloInfo)
        {
            // For NPC sides this object is replaced by BuildPointArmy below.
            this.army = new ArmyInfo();

            DateTime ti = FengShenNetwork.Instance.GetTime(0);
            // The timestamp goes down to milliseconds so army IDs built at different times differ.
            string ts = ti.ToString("yyyyMMddHHmmssfff");
            if (bigGuild.isNPC)
            {
                StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(bigGuild.Battle.Point.PointID);
                this.army = point.BuildPointArmy();
                this.army.GuildTeam = this;
            }
            else
            {
                // The point ID and guild ID are joined with no separator before the underscore.
                // For example, point 12 and guild 345 give "12345_" followed by the 17-digit
                // timestamp.
                this.army.ArmyID = bigGuild.Battle.Point.PointID.ToString() + this.guildID.ToString() + "_" + ts;
                this.army.MapPos = bigGuild.Battle.Point.MapPos;
                this.army.City = null;
                this.army.GuildTeam = this;
                this.army.Task = EnumArmyTask.BeachhendBattle;
                this.army.Status = EnumArmyStatus.Residence;
                this.army.TargetPos = bigGuild.Battle.Point.MapPos;
                this.army.TaskStartTime = FengShenNetwork.Instance.GetTime(0);
                this.army.EncampmentTimeSpend = new TimeSpendInfo();
                // GeneralLeadList is keyed by general name, and AllocateSoldier and the other
                // lookups rely on that.
                this.army.GeneralLeadList = new Hashtable();
                this.army.TakeResourceList = new Hashtable();
                this.army.TaskTimeSpend = new TimeSpendInfo();
                this.army.ArriveTime = this.army.TaskStartTime;
                this.army.WorkStartTime = this.army.TaskStartTime;
                this.army.WorkEndTime = Convert.ToDateTime("1900-01-01");
                this.army.FightResult = EnumFightResult_Common.FRC_Unknown;

                AllocateSoldier(alloInfo);
            }

            // Drops generals whose allocation failed or was zero.
            CheckArmyGeneral();

            // Falls back to automatic allocation only when no general ended up with soldiers.
            if (this.army.GeneralLeadList != null && 0 == this.army.GeneralLeadList.Count)
            {
                AutoAllocateSoldier();
            }

            // Runs last so that numbering covers only the final set of generals.
            RefreshOrderID();
        }

        /// <summary>
        /// Moves num soldiers of soldierType from the pool to the general and returns its previous
        /// soldiers if it switches type; a false result changes nothing. Same type, pool 50,
        /// general holding 30, request 60: diff = 50 + 30 - 60 = 20, so the pool becomes 20 and the
        /// general 60, while a request of 100 gives -20 and fails. General.LeadSoldier is left for
        /// the caller to update.
        /// </summary>
        private bool ChangeArmySoldier(ArmyGeneralLeadInfo armyGeneral, SoldierInfo soldierType, int num)
        {
            #region 检查配置的兵种数量是否超过总量
            // A type with no pool entry counts as zero available.
            int soldierCount = 0;
            if (soldier.ContainsKey(soldierType.SoldierID))
                soldierCount = soldier[soldierType.SoldierID].Num;
            #endregion
            if (armyGeneral.ExpectLeadSoldier != null && soldierType.SoldierID == armyGeneral.ExpectLeadSoldier.SoldierID)
            {
                // The general's current soldiers count as available because keeping the same type
                // only adjusts the amount.
                int diff = soldierCount + armyGeneral.Num - num;      // 本次分配后的同类型剩余士兵总数
                if (diff < 0) // 当前类型兵种已用完
                {
                    return false;
                }

                #region 设置分配后的兵种总数
                if (soldier.ContainsKey(soldierType.SoldierID))
                    soldier[soldierType.SoldierID].Num = diff;
                else
                {
                    GuildSoldierInfo _soldierInfo = new GuildSoldierInfo();
                    _soldierInfo.GuildID = this.GuildID;
                    _soldierInfo.SoldierID = soldierType.SoldierID;
                    _soldierInfo.Num = diff;
                    soldier.Add(soldierType.SoldierID, _soldierInfo);
                }
                #endregion

                armyGeneral.Num = num;
            }
            else
            {
                // Switching type: the full num must come from the new type's pool.
                int diff = soldierCount - num;      // 本次分配后的同类型剩余士兵总数
                if (diff < 0) // 当前类型兵种已用完
                {
                    return false;
                }

                #region 设置分配后的兵种总数
                if (soldier.ContainsKey(soldierType.SoldierID))
                    soldier[soldierType.SoldierID].Num = diff;
                else
                {
                    GuildSoldierInfo _soldierInfo = new GuildSoldierInfo();
                    _soldierInfo.GuildID = guildID;
                    _soldierInfo.SoldierID = soldierType.SoldierID;
                    _soldierInfo.Num = diff;
                    soldier.Add(soldierType.SoldierID, _soldierInfo);
                }
                #endregion

                #region 恢复之前配置的兵种数量
                // A null ExpectLeadSoldier means the general held nothing, so nothing is returned
                // to the pool.
                if (armyGeneral.ExpectLeadSoldier != null)		//修改过兵,还兵
                {
                    GuildSoldierInfo actualSoldierInfo;
                    if (soldier.ContainsKey(armyGeneral.ExpectLeadSoldier.SoldierID))
                    {
                        actualSoldierInfo = soldier[armyGeneral.ExpectLeadSoldier.SoldierID];
                    }
                    else
                    {
                        actualSoldierInfo = new GuildSoldierInfo();
                        actualSoldierInfo.GuildID = guildID;
                        actualSoldierInfo.SoldierID = armyGeneral.ExpectLeadSoldier.SoldierID;
                        actualSoldierInfo.Num = 0;
                        soldier.Add(actualSoldierInfo.SoldierID, actualSoldierInfo);
                    }
                    // For example, a general holding 30 of type A that switches to 25 of type B
                    // with pool B at 40 leaves B at 15 and adds 30 back to A.
                    actualSoldierInfo.Num += armyGeneral.Num;
                }
                #endregion
                // ExpectLeadSoldier and Num now always describe what the general holds after a
                // successful change.
                armyGeneral.ExpectLeadSoldier = soldierType;
                armyGeneral.Num = num;

            }
            return true;
        }

        /// <summary>
        /// Names are collected first and removed afterwards, because a Hashtable cannot be changed
        /// while its Values are being enumerated. When army is set, GeneralLeadList must be
        /// non-null.
        /// </summary>
        public void CheckArmyGeneral()
        {
            if (this.army != null)
            {
                List<string> removeId = new List<string>();
                foreach (ArmyGeneralLeadInfo gl in this.army.GeneralLeadList.Values)
                {
                    if (0 == gl.Num)
                    {
                        removeId.Add(gl.General.Name);
                    }
                }
                foreach (string name in removeId)
                {
                    this.army.GeneralLeadList.Remove(name);
                }
            }
        }

        /// <summary>
        /// First every general's held soldiers go back to the pool and Num is reset to 0, then each
        /// AllocateInfo is applied in list order. Entries that fail CheckAllocateInfo are skipped.
        /// A general whose ChangeArmySoldier fails keeps Num 0, and CheckArmyGeneral removes it
        /// when run afterwards, as InitArmy does.
        /// </summary>
        public void AllocateSoldier(List<AllocateInfo> alloList)	//分配兵种
        {
            if (this.army != null && this.army.GeneralLeadList != null)
            {
                foreach (object armyObj in this.army.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo armyGeneral = (ArmyGeneralLeadInfo)armyObj;
                    int genNum = armyGeneral.Num;
                    if (genNum != 0)
                    {
                        armyGeneral.Num = 0;
                        // Any general with a nonzero Num is expected to have ExpectLeadSoldier
                        // set.
                        if (soldier.ContainsKey(armyGeneral.ExpectLeadSoldier.SoldierID))
                        {
                            soldier[armyGeneral.ExpectLeadSoldier.SoldierID].Num += genNum;
                        }
                        else
                        {
                            GuildSoldierInfo _soldierInfo = new GuildSoldierInfo();
                            _soldierInfo.GuildID = GuildID;
                            _soldierInfo.SoldierID = armyGeneral.ExpectLeadSoldier.SoldierID;
                            _soldierInfo.Num = genNum;
                            soldier.Add(armyGeneral.ExpectLeadSoldier.SoldierID, _soldierInfo);
                        }
                    }
                }
            }
            foreach (AllocateInfo ai in alloList)
            {
                if (army != null)
                {
                    if (CheckAllocateInfo(ai))
                    {
                        if (this.army.GeneralLeadList.ContainsKey(ai.Name))
                        {
                            // An existing entry keeps its magic and loss data; its soldiers were
                            // already returned above.
                            ArmyGeneralLeadInfo armyGeneral = (ArmyGeneralLeadInfo)this.army.GeneralLeadList[ai.Name];

                        }
                        else
                            #region 武将
                        {
                            ArmyGeneralLeadInfo armyGeneral = new ArmyGeneralLeadInfo();
                            this.army.GeneralLeadList.Add(ai.Name, armyGeneral);

                            // The army entry shares the GeneralInfo object held in generals, so
                            // later LeadSoldier changes show up in GetGuildTeamInfo's per-general
                            // data.
                            armyGeneral.General = generals[ai.Name];
                            armyGeneral.InjuredNum = 0;
                            armyGeneral.InjuredRate = 0;
                            armyGeneral.KillList = new Hashtable();
                            armyGeneral.LossNum = 0;
                            armyGeneral.MagicUse = ai.MagicIndex;

                            armyGeneral.ExpectLeadSoldier = null;
                            armyGeneral.Num = 0;
                            armyGeneral.General.LeadSoldier = null;
                            armyGeneral.General.LeadSoldierNum = 0;
                        }
                        #endregion

                        // Only on success are type and count copied onto the GeneralInfo; on
                        // failure it keeps the null/0 set when the entry was created or reset.
                        if (ChangeArmySoldier(this.army.GeneralLeadList[ai.Name] as ArmyGeneralLeadInfo, ai.SoldierItem, ai.Num))
                        {
                            (this.army.GeneralLeadList[ai.Name] as ArmyGeneralLeadInfo).General.LeadSoldier =
                                (this.army.GeneralLeadList[ai.Name] as ArmyGeneralLeadInfo).ExpectLeadSoldier;
                            (this.army.GeneralLeadList[ai.Name] as ArmyGeneralLeadInfo).General.LeadSoldierNum =
                                (this.army.GeneralLeadList[ai.Name] as ArmyGeneralLeadInfo).Num;
                        }
                    }
                }
                else
                {
                    // Without an army nothing can be allocated, so the remaining entries are not
                    // processed.
                    return;
                }
            }
        }


        /// <summary>
        /// 检查预备分配的有没有变化
        /// </summary>
        /// <returns>true : 有变化</returns>
        public bool CheckAllocateSoldierList(List<AllocateInfo> alloList)
        {
            // Returns true at the first entry whose type or count differs from the army, or that
            // asks for soldiers for a general not in the army. The first entry that fails
            // CheckAllocateInfo ends the scan with false, even if later entries would differ.
            foreach (AllocateInfo ai in alloList)
            {
                if (CheckAllocateInfo(ai))
                {
                    if (army.GeneralLeadList.ContainsKey(ai.Name))
                    {
                        ArmyGeneralLeadInfo armyGeneral = (ArmyGeneralLeadInfo)this.army.GeneralLeadList[ai.Name];
                        if (armyGeneral.ExpectLeadSoldier.SoldierID != ai.SoldierID
                            || armyGeneral.Num != ai.Num)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (ai.Num != 0)
                            return true;
                    }
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// 刷新将领出兵排序
        /// </summary>
        public void RefreshOrderID()
        {
            // Numbers the army's generals in GGenerals order and skips those not in the army, so
            // the numbers stay contiguous. For example, GGenerals [A,B,C] with only A and C in the
            // army gives A=0 and C=1.
            if (army != null && army.GeneralLeadList != null)
            {
                int count = 0;
                for (int i = 0; i < GGenerals.Count; i++)
                {
                    foreach (ArmyGeneralLeadInfo gener in army.GeneralLeadList.Values)
                    {
                        if (GGenerals[i].General.Name == gener.General.Name)
                        {
                            gener.OrderID = count;
                            count++;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 单条出兵指令格式检测
        /// 能否出兵的依据：
        /// 武将是否存在；当前选择的兵种数量是否满足；兵种是否存在;出兵数量是否大于零
        /// </summary>
        private bool CheckAllocateInfo(AllocateInfo ai)
        {
            // Capacity is Command * (10 + guild level) / Population in integer math. For example,
            // Command 50, level 2 and population 3 give 600/3 = 200, so Num up to 200 passes. Num
            // 0 passes too. Pool stock is not checked here; ChangeArmySoldier does that. The name
            // must exist in generals and GuildInfo must be non-null.
            if (ai.SoldierItem != null)
            {
                return generals[ai.Name] != null &&
                        ai.Num >= 0 &&
                        (generals[ai.Name].Command * (10 + this.GuildInfo.Level) / ai.SoldierItem.Population >= ai.Num);
            }
            return false;
        }


        /// <summary>
        /// 检查此帮会是否可以参加据点战
        /// </summary>
        public bool IsArmyAvailable()
        {
            // True when the army has at least one general entry.
            if (this.army != null && army.GeneralLeadList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取据点出战信息
        /// </summary>
        public BeachheadInfo GetGuildTeamInfo()
        {
            // Builds the client view from this team's side: the point, the reporting player, the
            // opposing teams, the goods taken, the battle counters and timer, and each team on
            // this side with its generals, magics and remaining pool.
            BeachheadInfo gti = new BeachheadInfo();

            gti.BeachheadID = this.BigGuild.Battle.Point.PointID;
            gti.PointName = this.BigGuild.Battle.Point.PointName;
            gti.PointPosX = this.BigGuild.Battle.Point.MapPos.X;
            gti.PointPosY = this.BigGuild.Battle.Point.MapPos.Y;
            // A nonzero fill-in player replaces the chairman; BroadcastBattleInfoToPlayer picks
            // its recipient the same way. GuildInfo must be non-null here.
            int man = GuildInfo.Chairman;
            if (fillinMan != 0)
                man = fillinMan;
            SvLogger.Debug("BeachheadInfo EmperorID 1: PointID = {0}, guildID = {4}, Chairman = {1}, man = {2}, guildName = {3}.",
                BigGuild.Battle.Point.PointID, GuildInfo.Chairman, man, GuildInfo.Name, GuildInfo.Id);
            gti.EmperorId = man;

            gti.EnemyGuildInfos = new EnemyGuildInfoList();
            gti.IsReady = this.IsReady;
            gti.IsOut = false; //出局判断

            gti.MyGuildWinTimes = this.BigGuild.winTimes;
            gti.TotalTimes = 0;    //当前总的战斗次数
            gti.CurrTimes = 0;     //当前已战斗的次数
            gti.FightType = 1; //第几场战役
            if (this.bigGuild.BigGuildState == State.Defeated)
            {
                gti.IsOut = true;
            }
            BigGuild oppBigGuild = null;
            if (this.BigGuild.SingleBattle != null)
            {
                // The opponent is whichever of the two slots this side's TeamIndex does not point
                // at: index 0 gives slot 1, any other index gives slot 0.
                oppBigGuild = this.BigGuild.TeamIndex == 0 ? this.BigGuild.SingleBattle.BigGuildsTeam[1] : this.BigGuild.SingleBattle.BigGuildsTeam[0];
                gti.EnemyGuildWinTimes = oppBigGuild.winTimes;
                foreach (GuildTeam curEnemyGuildTeam in oppBigGuild.guildTeams)
                {
                    EnemyGuildInfo egi = new EnemyGuildInfo();
                    egi.GuildName = curEnemyGuildTeam.GuildInfo == null ? "" : curEnemyGuildTeam.GuildInfo.Name;
                    egi.IsDefeated = State.Defeated == curEnemyGuildTeam.GuildState;
                    egi.MainGuild = curEnemyGuildTeam.MainTeam;
                    egi.OrderId = curEnemyGuildTeam.OrderID;
                    // -2 is reported when the enemy team's guild record cannot be found.
                    egi.EnemyGuildID = curEnemyGuildTeam.GuildInfo == null ? -2 : curEnemyGuildTeam.GuildInfo.Id;

                    gti.EnemyGuildInfos.Add(egi);
                }
            }
            if (oppBigGuild != null && oppBigGuild.MainTeam != null && oppBigGuild.MainTeam.GuildInfo != null)
            {
                gti.EnemyGuildName = oppBigGuild.MainTeam.GuildInfo.Name;
            }
            else
            {
                gti.EnemyGuildName = "";
            }
            gti.Goods = new PtBattleGoodList();
            // Goods are looked up only for a real guild ID; the default -1 skips this.
            if (guildID >= 0)
            {
                GuildPointInfo guildPoint = GuildPointManager.Instance.GetGuildPointInfo(guildID);
                Dictionary<int, GuildGoodsTakeForPointInfo> ggti = new Dictionary<int, GuildGoodsTakeForPointInfo>();
                if (guildPoint != null)
                {
                    ggti = guildPoint.GetGuildTakedGoodsList(bigGuild.Battle.Point);
                }
                if (ggti != null)
                {
                    foreach (GuildGoodsTakeForPointInfo goodInfo in ggti.Values)
                    {
                        PtBattleGood good = new PtBattleGood();
                        good.Id = goodInfo.GoodsID;
                        good.Name = goodInfo.Goods.GoodsName;
                        good.Amount = goodInfo.Num;
                        gti.Goods.Add(good);
                    }
                }
            }
            gti.GuildLevel = GuildInfo == null ? -1 : GuildInfo.Level; // 军团等级
            gti.IsFighting = this.BigGuild.SingleBattle != null && this.BigGuild.SingleBattle.IsFighting;// 是否已开战
            gti.IsWait = null == this.BigGuild.SingleBattle;// 是否等待中

            if (this.BigGuild.SingleBattle != null)
            {
                gti.TotalTimes = this.BigGuild.SingleBattle.totalTimes;    //当前总的战斗次数
                gti.CurrTimes = this.BigGuild.SingleBattle.curTimes;     //当前已战斗的次数
                // The timer value is divided by 1000, so 45500 gives 45. A negative timer ID
                // reports 0.
                gti.LeftTime = (this.BigGuild.SingleBattle.PrepareBattleTimerID >= 0 ?
                (int)(SortedParamTimer.GetInstance().GetTimerTime(this.BigGuild.SingleBattle.PrepareBattleTimerID) / 1000) : 0);  //完成据点布置剩余时间
            }
            gti.MyGuildInfos = new PtBattleGuildInfoList();
            gti.MyGuildWinTimes = this.BigGuild.winTimes;
            if (this.bigGuild.Battle != null)
                gti.FightType = this.bigGuild.Battle.fightType;
            // Lists every team on this side, including this one.
            foreach (GuildTeam curGuildTeam in this.BigGuild.guildTeams)
            {
                PtBattleGuildInfo man_gti = new PtBattleGuildInfo();
                int no_fill_man = curGuildTeam.GuildInfo == null ? 0 : curGuildTeam.GuildInfo.Chairman;
                if (curGuildTeam.fillinMan != 0)
                    no_fill_man = curGuildTeam.fillinMan;
                if (curGuildTeam.GuildInfo != null)
                SvLogger.Debug("BeachheadInfo EmperorID 2: PointID = {0}, guildID = {4}, Chairman = {1}, man = {2}, guildName = {3}.",
                this.BigGuild.Battle.Point.PointID, curGuildTeam.GuildInfo.Chairman, no_fill_man, curGuildTeam.GuildInfo.Name, curGuildTeam.GuildInfo.Id);
                man_gti.ChairManId = no_fill_man;
                man_gti.generals = new PtBattleGeneralInfoList();
                // Generals come from each team's generals dictionary; the magic in use comes from
                // the matching army entry, or is 0 if the general is not in the army.
                foreach (GeneralInfo curGeneral in curGuildTeam.generals.Values)
                {
                    PtBattleMyGeneralInfo gl = new PtBattleMyGeneralInfo();
                    if (curGuildTeam.army.GeneralLeadList.ContainsKey(curGeneral.Name))
                    {
                        ArmyGeneralLeadInfo aggl = (ArmyGeneralLeadInfo)curGuildTeam.army.GeneralLeadList[curGeneral.Name];
                        gl.CurrentMagic = aggl.MagicUse;
                    }
                    else
                    {
                        gl.CurrentMagic = 0;
                    }
                    gl.GeneralLevel = curGeneral.Level;
                    gl.GeneralName = curGeneral.Name;
                    gl.GeneralShowName = curGeneral.ShowName;
                    gl.Magics = new MagicInfoList();
                    MagicInfo normalAttack = new MagicInfo();
                    // The magic list always starts with an entry of Id 0 named by config key
                    // "4011", followed by the general's own magics.
                    normalAttack.Id = 0;
                    normalAttack.MagicName = StringConfig.Instance.GetString("4011");
                    gl.Magics.Add(normalAttack);
                    Dictionary<int, string> magics = BeachheadBattleManager.Instance.GetGeneralMagics(curGeneral);
                    foreach (KeyValuePair<int, string> m in magics)
                    {
                        MagicInfo mi = new MagicInfo();
                        mi.Id = m.Key;
                        mi.MagicName = m.Value;
                        gl.Magics.Add(mi);
                    }
                    // The same Command * (10 + level) product as CheckAllocateInfo, before
                    // dividing by population; level counts as 0 when GuildInfo is missing.
                    gl.MaxPopulation = curGeneral.Command * (10 + (curGuildTeam.GuildInfo == null ? 0 : curGuildTeam.GuildInfo.Level));
                    gl.SoldierID = curGeneral.LeadSoldier == null ? -1 : curGeneral.LeadSoldier.SoldierID;
                    // Generals leading no soldier type are left out of the list, although their
                    // magic list was already built.
                    if (gl.SoldierID == -1)
                        continue;
                    gl.SoldierNum = curGeneral.LeadSoldierNum;

                    man_gti.generals.Add(gl);
                }
                man_gti.GuildId = curGuildTeam.GuildID;
                man_gti.GuildName = curGuildTeam.GuildInfo == null ? "" : curGuildTeam.GuildInfo.Name;
                // This reports the side's role rather than the guild's level: 0 when the side
                // attacks, 1 otherwise.
                if (this.bigGuild.bAttack)
                    man_gti.GuildLevel = 0;
                else
                    man_gti.GuildLevel = 1;
                man_gti.IsDefeated = curGuildTeam.GuildState == State.Defeated;
                man_gti.MainGuild = curGuildTeam.MainTeam;
                man_gti.OrderId = curGuildTeam.OrderID;

                man_gti.Soldiers = new PtBattleSoldierInfoList();
                if (curGuildTeam.soldier != null)
                {
                    // Reports what is left in the pool after allocation, per soldier type.
                    foreach (GuildSoldierInfo curSoldier in curGuildTeam.soldier.Values)
                    {
                        PtBattleMySoldierInfo si = new PtBattleMySoldierInfo();
                        si.Id = curSoldier.SoldierID;
                        si.RemainAmount = curSoldier.Num;
                        man_gti.Soldiers.Add(si);
                    }
                }

                gti.MyGuildInfos.Add(man_gti);
            }
            gti.MyGuildName = GuildInfo == null ? "" : GuildInfo.Name;
            if (this.BigGuild.SingleBattle != null)
            {
                // CurrFightGuild0 is always this side's entry and CurrFightGuild1 the opponent's,
                // using the same TeamIndex swap as the opponent lookup.
                gti.CurrFightGuild0 = this.BigGuild.TeamIndex == 0 ? this.BigGuild.SingleBattle.CurrLastGuildID[0] : this.BigGuild.SingleBattle.CurrLastGuildID[1];
                gti.CurrFightGuild1 = this.BigGuild.TeamIndex == 0 ? this.BigGuild.SingleBattle.CurrLastGuildID[1] : this.BigGuild.SingleBattle.CurrLastGuildID[0];
            }
            else
            {
                gti.CurrFightGuild0 = -1;
                gti.CurrFightGuild1 = -1;
            }


            gti.PointId = this.BigGuild.Battle.Point.PointID;

            return gti;
        }
        /// <summary>
        /// 自动分配兵力
        /// </summary>
        public void AutoAllocateSoldier()
        {
            // Runs only when the army has no generals. Each general in generals gets the first
            // soldier type with stock left, up to its capacity, and the loop stops once every type
            // is empty. For example, pool 300 of a type with population 2 and Command 20 at level
            // 0 give 20*10/2 = 100, leaving 200 in the pool.
            if (army != null && 0 == army.GeneralLeadList.Count)
            {
                bool isFind = false;
                foreach (KeyValuePair<int, GuildSoldierInfo> curSoldier in this.soldier)
                {
                    if (curSoldier.Value.Num > 0)
                    {
                        isFind = true;
                        break;
                    }
                }

                if (this.bigGuild == null || this.bigGuild.Battle == null || this.bigGuild.Battle.Point == null)
                    return;

                // Allocation stops here when the manager refuses for goods ID 4821, the same ID
                // LastFightFailCheck looks up.
                if (!BeachheadBattleManager.Instance.CheckCanAllocateSoldier(this.guildID, this.bigGuild.Battle.Point, 4821))
                    return;


                if (isFind)
                {
                    GeneralInfo gi = null;
                    ArmyGeneralLeadInfo gli = null;
                    int index = 0;
                    foreach (KeyValuePair<string, GeneralInfo> val in this.generals)
                    {
                        gi = val.Value;
                        if (gi == null)
                            continue;
                        gli = new ArmyGeneralLeadInfo();
                        gli.OrderID = index;
                        gli.General = gi;
                        gli.InjuredNum = 0;
                        gli.InjuredRate = 0;
                        gli.KillList = new Hashtable();
                        gli.LossNum = 0;
                        gli.MagicUse = 0;

                        bool isNoWorry = false;
                        foreach (KeyValuePair<int, GuildSoldierInfo> curSoldier in this.soldier)
                        {
                            if (curSoldier.Value.Num > 0)
                            {
                                isNoWorry = true;
                                gli.ExpectLeadSoldier = curSoldier.Value.SoldierItem;
                                gli.Num = Math.Min(curSoldier.Value.Num, gli.General.Command * (10 + this.GuildInfo.Level) / gli.ExpectLeadSoldier.Population);
                                gli.General.LeadSoldier = gli.ExpectLeadSoldier;
                                gli.General.LeadSoldierNum = gli.Num;
                                this.army.GeneralLeadList.Add(gli.General.Name, gli);
                                // Min above keeps Num within the stock, and the clamp keeps the
                                // pool from going negative.
                                curSoldier.Value.Num -= gli.Num;
                                if (curSoldier.Value.Num < 0)
                                    curSoldier.Value.Num = 0;
                                break;
                            }
                        }
                        // Once no type has stock left, the remaining generals are not added.
                        if (isNoWorry == false)
                        {
                            break;
                        }

                        // Only added generals advance index, so their OrderIDs are contiguous;
                        // InitArmy then renumbers them in GGenerals order.
                        index++;
                    }
                }
            }
        }
        /// <summary>
        /// 广播帮会的战役信息
        /// </summary>
        public void BroadcastBattleInfoToPlayer()
        {
            // Sends only to the fill-in player, or else the chairman, and only if PlayerManager
            // returns that player; nothing is sent when GuildInfo is missing.
            if (GuildInfo != null)
            {
                int man = GuildInfo.Chairman;
                if (fillinMan != 0)
                    man = fillinMan;
                PlayerInfo player = PlayerManager.Instance.GetPlayer(man);
                if (player != null)
                {
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, FengShenProtocolServer.PointCallback.SendCallback.OnSendBeachHeadInfo(this.GetGuildTeamInfo()));
                    SvLogger.Debug("BeachheadInfo: BroadcastBattleInfo Succ, Player = {0}.", player.LoginName);
                }
            }
        }

        /// <summary>
        /// 将guildteam的兵种赋值给guildGeneralInfo(客户端需要）
        /// param: atStart true : 打印分配兵种时的值, false : 打印战斗结束时的值
        /// </summary>
        public void CopyGeneralLeadSoldierInfoToGuildGeneral(bool atStart)
        {
            // Writes each army general's soldier type and count back onto the GGenerals entry with
            // the same name, and logs them with a start or end tag. Every army general must have a
            // non-null LeadSoldier.
            if (army == null || army.GeneralLeadList == null || GGenerals == null) return;
            string str = "";
            foreach (ArmyGeneralLeadInfo gl in army.GeneralLeadList.Values)
            {
                string genName = gl.General.Name;
                int soldierID = gl.General.LeadSoldier.SoldierID;
                int soldierNum = gl.General.LeadSoldierNum;
                int i = 0;
                for (; i < GGenerals.Count; i++)
                {
                    GuildGeneralInfo ggi = GGenerals[i];
                    if (ggi.General.Name == gl.General.Name)
                    {
                        GGenerals[i].LeadSoldierID = gl.General.LeadSoldier.SoldierID;
                        GGenerals[i].LeadSoldierNum = gl.Num;
                        if (atStart)
                        {
                            str += String.Format(
"\n<StartGGeneralSoldierInfo> name = {0}, showName = {1}, soldierID = {2}, soldierNum = {3}</StartGGeneralSoldierInfo>",
                                gl.General.Name, gl.General.ShowName, gl.General.LeadSoldier.SoldierID, gl.General.LeadSoldierNum);
                        }
                        else
                        {
                            str += String.Format(
"\n<EndGGeneralSoldierInfo> name = {0}, showName = {1}, soldierID = {2}, soldierNum = {3}</EndGGeneralSoldierInfo>",
                                gl.General.Name, gl.General.ShowName, gl.General.LeadSoldier.SoldierID, gl.General.LeadSoldierNum);
                        }
                        break;
                    }
                }

                // The loop ran to the end without a match, so the name is not in GGenerals; this
                // is only logged.
                if (i == GGenerals.Count)
                {
                    SvLogger.Debug("ArmyGneralLeadInfo Error : generalName = {0}, ShowName = {1}, soldierID = {2}, soldierNum = {3}.",
                        gl.General.Name, gl.General.ShowName, gl.General.LeadSoldier.SoldierID, gl.General.LeadSoldierNum);
                }
            }
            SvLogger.Debug(str);
        }

        /// <summary>
        /// 检测攻城战没有士兵，大城市是否出局
        /// </summary>
        /// <returns>
        /// true : 表示盟主,出局.
        /// false: 表示非盟主,还有机会.
        /// </returns>
        public bool LastFightFailCheck()
        {
            // Returns true (out) in every case except one: all lookups succeed, the guild has
            // taken goods 4821 with Num above 0, and some soldier type in the pool has a nonzero
            // count. Any failed lookup counts as out.
            GuildPointInfo gpi = GuildPointManager.Instance.GetGuildPointInfo(guildID);
            if (gpi == null) return true;

            if (bigGuild == null || bigGuild.SingleBattle == null
                || bigGuild.SingleBattle.Battle == null
                || bigGuild.SingleBattle.Battle.Point == null)
                return true;

            StrongPointInfo sp = StrongPointManager.Instance.GetStrongPointInfo(bigGuild.SingleBattle.Battle.Point.PointID);
            if (sp == null) return true;

            Dictionary<int, GuildGoodsTakeForPointInfo> ggti = gpi.GetGuildTakedGoodsList(sp);
            if (ggti.ContainsKey(4821)) // 士兵物资
            {
                GuildGoodsTakeForPointInfo good = ggti[4821];
                if (good.Num > 0)
                {
                    if (soldier == null) return true;

                    foreach (GuildSoldierInfo soldierInfo in soldier.Values)
                    {
                        // One nonzero count in any soldier type is enough to keep the guild in.
                        if (soldierInfo.Num != 0)
                            return false;
                    }

                    return true;
                }
                else return true;
            }
            else return true;
        }

    }
}
