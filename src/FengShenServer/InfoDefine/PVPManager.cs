/*
 * Resolves one tower PVP duel between two generals and records the outcome. FightInit applies a
 * stored tactic to both sides and runs StartFight. It then returns both generals to the free state
 * and hands the result to the tower manager and to a queued database save. StartFight simulates up
 * to ten cooldown-ordered bouts, appending every action to a semicolon-separated report string,
 * then settles credits, queues stat updates, notifies online players and wears down the left
 * (attacking) general's equipment. The damage helpers and the freeze roll all draw from the one
 * Random held by FengShenNetwork, and every database job goes through DbAccessPool.MainDbAccess
 * with a callback that only logs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FengShenProtocolServer;
using PVPRequestBack = FengShenProtocolServer.PVPRequestBack;

namespace FengShenServer.InfoDefine
{
    /// <summary>
    /// Holds no fields besides the singleton, so every method works only on the generals, managers
    /// and database queue passed to it or reached through other singletons.
    /// </summary>
    class PVPManager
    {
        /// <summary>
        /// Created eagerly by the static initializer, so Instance is never null and every caller
        /// shares this one object.
        /// </summary>
        private static PVPManager _instance = new PVPManager();
        public static PVPManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Splits a five-table DataSet among the PVP sub-managers; true means every table was
        /// present and handed over, false that one of them was null.
        /// </summary>
        public bool Init(DataSet ds)
        {
            // Tables are taken by position, so the DataSet must list them in this order.
            // DataTableCollection's integer indexer throws for a missing position, so a set with
            // fewer than five tables fails here rather than returning false.
            DataTable t_TowerTable = ds.Tables[0];
            DataTable t_EquipTable = ds.Tables[1];
            DataTable t_ShopTable = ds.Tables[2];
            DataTable t_SkillTable = ds.Tables[3];
            DataTable t_PropSkillTable = ds.Tables[4];
            if (t_TowerTable == null || t_EquipTable == null || t_ShopTable == null || t_SkillTable == null || t_PropSkillTable == null)
                return false;

            // Each manager gets only its own table, and the calls run in this order rather than
            // table order; their own return values are not checked, so Init returns true even if
            // one of them rejects its table.
            FengShenTowerManager.Instance.Init(t_TowerTable);
            PVPSkillManager.Instance.Init(t_SkillTable);
            PVPEquipManager.Instance.Init(t_EquipTable);
            TowerShopManager.Instance.Init(t_ShopTable);
            PVPProperSkillManager.Instance.Init(t_PropSkillTable);
            return true;
        }

        public PVPGeneralInfo GetGeneralPVPInfo(string name)
        {
            PVPGeneralInfo t_General = new PVPGeneralInfo();
            return t_General;
        }


        //战斗初始化
        public void FightInit(int p_TacticID, PVPGeneralInfo p_LeftPVPGeneral, PVPGeneralInfo p_RightPVPGeneral, int p_Type, bool p_UseMoney)
        {
            // Declared outside the try so both the normal path and the catch share it; it is
            // replaced by StartFight's result before being used.
            PVPFightInfo t_FightInfo;
            try
            {
                t_FightInfo = new PVPFightInfo();
                // Preset to -1 so this placeholder object carries the same id value that
                // StartFight's reply logic checks for.
                t_FightInfo.RecordID = -1;
                TacticInfo t_Info = TacticManager.Instance.GetOneTactic(p_TacticID);
                // When the tactic ID is unknown, both generals fight with whatever TacticList they
                // already hold, and nothing is deleted.
                if (t_Info == null)
                {
                }
                else
                {
                    // The left side takes the tactic's attacking list and the right side its
                    // defending list; the stored tactic is then deleted, so each tactic ID is used
                    // for one fight only.
                    p_LeftPVPGeneral.InTowerInfo.TacticList = t_Info.AttTactic;
                    p_LeftPVPGeneral.InTowerInfo.State = PVPGeneralState.FIGHTING;
                    p_RightPVPGeneral.InTowerInfo.TacticList = t_Info.DefTactic;
                    p_LeftPVPGeneral.InTowerInfo.State = PVPGeneralState.FIGHTING;
                    TacticManager.Instance.DeleteOneTactic(p_TacticID);
                }

                //开始战斗
                t_FightInfo = StartFight(p_LeftPVPGeneral, p_RightPVPGeneral, p_UseMoney);
                // Whatever the result, both generals are set back to FREE and their first ten
                // tactic slots reset to -1, so the next fight starts without this fight's tactic.
                p_LeftPVPGeneral.InTowerInfo.State = PVPGeneralState.FREE;
                ClearGeneralTactic(p_LeftPVPGeneral);
                p_RightPVPGeneral.InTowerInfo.State = PVPGeneralState.FREE;
                ClearGeneralTactic(p_RightPVPGeneral);

                //第一步：添加战斗记录
                FengShenTowerManager.Instance.AddHadFightInfo(p_LeftPVPGeneral.BaseInfo.UserID, p_LeftPVPGeneral.BaseInfo.Name, t_FightInfo);
                // Both sides get the same PVPFightInfo object: the left general's history records
                // it as a fight made, the right general's as a fight received.
                FengShenTowerManager.Instance.AddHadBeFightInfo(p_RightPVPGeneral.BaseInfo.UserID, p_RightPVPGeneral.BaseInfo.Name, t_FightInfo);
                // StartFight sets Result to 1 only when the left general wins; only then is the
                // beaten general taken out of the left general's can-fight list for this p_Type.
                if (t_FightInfo.Result == 1)
                {
                    FengShenTowerManager.Instance.RemoveGeneralInCanFightList(p_LeftPVPGeneral.BaseInfo.Name, p_RightPVPGeneral.BaseInfo.Name, p_Type);
                }

                //第二部，将战斗记录保存到数据库
                DbAccessItem t_DAI = DbAccessItemGen.Instance.GenSavePVPFightRecord(t_FightInfo.RecordID, p_LeftPVPGeneral.BaseInfo.Name,
                    t_FightInfo.EName, t_FightInfo.Result, t_FightInfo.FightTime, t_FightInfo.FightProcess, null, OnSavePVPFightRecordFinish, new object[2] { p_LeftPVPGeneral.BaseInfo.Name, t_FightInfo}, true);
                // The save runs asynchronously; the object array here must keep the order
                // [attacker name, fight info] because OnSavePVPFightRecordFinish reads
                // FinishParams by index.
                DbAccessPool.MainDbAccess.Push(t_DAI);

                // Returns before the catch, so the cleanup in the catch only runs when an
                // exception interrupts the steps above.
                return;
            }
            catch (System.Exception ex)
            {
                // Any exception in tactic setup, the fight or the bookkeeping lands here; both
                // generals are freed and cleared as on the normal path, but no fight record is
                // added or saved and the error is only logged at Debug level.
                p_LeftPVPGeneral.InTowerInfo.State = PVPGeneralState.FREE;
                ClearGeneralTactic(p_LeftPVPGeneral);
                p_RightPVPGeneral.InTowerInfo.State = PVPGeneralState.FREE;
                ClearGeneralTactic(p_RightPVPGeneral);
                SvLogger.Debug("FightInit Exception: ErrMsg={0}.", ex.Message);
                return;
            }
        }

        //数据库回调，保存战斗记录返回
        private void OnSavePVPFightRecordFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the attacker name and FinishParams[1] the PVPFightInfo, as packed
            // by FightInit; a nonzero ErrCode is logged as an error, success at Debug level, and
            // nothing is retried.
            string t_GeneralName = dbAccessItem.FinishParams[0].ToString();
            PVPFightInfo t_PVPFightInfo = (PVPFightInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SavePVPFightRecord Error : AttName={0}, DefName={1}, Result={2}, FightTime={3}, RecordID={4}.",
                    t_GeneralName, t_PVPFightInfo.EName, t_PVPFightInfo.Result, t_PVPFightInfo.FightTime, t_PVPFightInfo.RecordID);
            }
            else
            {
                SvLogger.Debug("SavePVPFightRecord Done : AttName={0}, DefName={1}, Result={2}, FightTime={3}, RecordID={4}.",
                    t_GeneralName, t_PVPFightInfo.EName, t_PVPFightInfo.Result, t_PVPFightInfo.FightTime, t_PVPFightInfo.RecordID);
            }
        }

        //清空战将阵法
        public void ClearGeneralTactic(PVPGeneralInfo p_General)
        {
            // Overwrites exactly the first ten slots with -1; a TacticList shorter than ten
            // entries makes the indexer throw, which inside FightInit's cleanup would escape the
            // method.
            for (int i = 0; i < 10; i++)
                p_General.InTowerInfo.TacticList[i] = -1;
        }

        //对战逻辑
        public PVPFightInfo StartFight(PVPGeneralInfo p_LeftGeneral, PVPGeneralInfo p_RightGeneral, bool p_UseMoney)
        {
            // The object that is filled in at the end and returned; during the bouts only
            // t_FightMsg and the two generals' state change.
            PVPFightInfo t_FightInfo = new PVPFightInfo();

            // The report is a sequence of records each ending in ';': header records in angle
            // brackets (names, stats, and at the end the result), and one bracketed ten-field
            // record per action in between.
            string t_FightMsg = "";

            //刚开始将战将阵中位置设为第一个
            p_LeftGeneral.InTowerInfo.TacticIndex = 0;
            p_RightGeneral.InTowerInfo.TacticIndex = 0;

            //取得战将基础信息
            GeneralInfo t_LeftGeneralInfo = p_LeftGeneral.BaseInfo;
            GeneralInfo t_RightGeneralInfo = p_RightGeneral.BaseInfo;

            //写战斗过程和战斗结果日志
            p_LeftGeneral.BaseInfo.LastSaveCurrTime = DateTime.Now;
            p_RightGeneral.BaseInfo.LastSaveCurrTime = DateTime.Now;

            //战报——左 右双方武将名
            t_FightMsg += string.Format("<{0}>;", t_LeftGeneralInfo.ShowName);
            t_FightMsg += string.Format("<{0}>;", t_RightGeneralInfo.ShowName);
            //战报——左 右双方基础信息
            t_FightMsg += string.Format("<{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}>;",
                t_LeftGeneralInfo.Name, t_LeftGeneralInfo.Icon, t_LeftGeneralInfo.Gender, t_LeftGeneralInfo.ProfessionType, t_LeftGeneralInfo.Level, t_LeftGeneralInfo.Strength, t_LeftGeneralInfo.Energy,
                p_LeftGeneral.PhysicsAtt, p_LeftGeneral.MagicAtt, p_LeftGeneral.PhysicsRecovery, p_LeftGeneral.MagicRecovery, p_LeftGeneral.TotalCDTime, p_LeftGeneral.BaseInfo.TransformWorkTimes);
            // The second stats record has the same thirteen fields in the same order as the left
            // general's, so a reader can parse both with one layout.
            t_FightMsg += string.Format("<{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}>;",
                t_RightGeneralInfo.Name, t_RightGeneralInfo.Icon, t_RightGeneralInfo.Gender, t_RightGeneralInfo.ProfessionType, t_RightGeneralInfo.Level, t_RightGeneralInfo.Strength, t_RightGeneralInfo.Energy,
                p_RightGeneral.PhysicsAtt, p_RightGeneral.MagicAtt, p_RightGeneral.PhysicsRecovery, p_RightGeneral.MagicRecovery, p_RightGeneral.TotalCDTime, p_RightGeneral.BaseInfo.TransformWorkTimes);
            //本次战斗中，最快行动武将（上一回合结束，cd最短的一个）
            PVPGeneralInfo t_FirstGeneral;
            //本次战斗中，非最快行动武将（上一回合结束，cd较长的一个）
            PVPGeneralInfo t_SecondGeneral;
            // Assigned here only to satisfy definite assignment; every bout reassigns both before
            // use, and after the loop they hold whoever acted first and second in the last bout.
            t_FirstGeneral = null;
            t_SecondGeneral = null;

            // Every fight starts both sides at full strength and energy, whatever they had before,
            // and the bout loop below ends as soon as either CurrStrength equals 0.
            p_LeftGeneral.BaseInfo.CurrStrength = p_LeftGeneral.BaseInfo.Strength;
            p_LeftGeneral.BaseInfo.CurrEnergy = p_LeftGeneral.BaseInfo.Energy;
            p_RightGeneral.BaseInfo.CurrStrength = p_RightGeneral.BaseInfo.Strength;
            p_RightGeneral.BaseInfo.CurrEnergy = p_RightGeneral.BaseInfo.Energy;
            //强制最多战斗10回合
            int t_Bouts = 0;
            //pk开始（当有一方出现hp为0，pk结束）
            while (t_LeftGeneralInfo.CurrStrength != 0 && t_RightGeneralInfo.CurrStrength != 0)
            {
                //本次战斗cd减少时间
                int t_SubCDTime = 0;

                //比较两方战将，谁最快速度最快，谁减速后为前一个战将
                if (p_RightGeneral.CurrCDTime == p_LeftGeneral.CurrCDTime)
                {
                    // On a cooldown tie the general with more Brains acts first; equal Brains lets
                    // the left general act.
                    if (p_RightGeneral.BaseInfo.Brains > p_LeftGeneral.BaseInfo.Brains)
                    {
                        t_SubCDTime = p_RightGeneral.CurrCDTime;
                        p_RightGeneral.CurrCDTime = p_RightGeneral.TotalCDTime;
                        p_LeftGeneral.CurrCDTime -= t_SubCDTime;
                        t_FirstGeneral = p_RightGeneral;
                        t_SecondGeneral = p_LeftGeneral;
                    }
                    else
                    {
                        t_SubCDTime = p_LeftGeneral.CurrCDTime;
                        p_LeftGeneral.CurrCDTime = p_LeftGeneral.TotalCDTime;
                        p_RightGeneral.CurrCDTime -= t_SubCDTime;
                        t_FirstGeneral = p_LeftGeneral;
                        t_SecondGeneral = p_RightGeneral;
                    }
                }
                else if (p_RightGeneral.CurrCDTime < p_LeftGeneral.CurrCDTime)
                {
                    // The general with the smaller remaining cooldown acts: its cooldown is reset
                    // to TotalCDTime and the other's is reduced by the elapsed time. Example: left
                    // at 30, right at 20, so right acts, t_SubCDTime is 20, right goes back to its
                    // total and left drops to 10.
                    t_SubCDTime = p_RightGeneral.CurrCDTime;
                    p_RightGeneral.CurrCDTime = p_RightGeneral.TotalCDTime;
                    p_LeftGeneral.CurrCDTime -= t_SubCDTime;
                    t_FirstGeneral = p_RightGeneral;
                    t_SecondGeneral = p_LeftGeneral;
                }
                else
                {
                    t_SubCDTime = p_LeftGeneral.CurrCDTime;
                    p_LeftGeneral.CurrCDTime = p_LeftGeneral.TotalCDTime;
                    p_RightGeneral.CurrCDTime -= t_SubCDTime;
                    t_FirstGeneral = p_LeftGeneral;
                    t_SecondGeneral = p_RightGeneral;
                }
                // Damage for both directions is rolled at the start of every bout, even if this
                // bout's action never uses it; each call draws from the shared Random and writes a
                // Debug log line.
                int t_FPhysicsAtt = t_FirstGeneral.PhysicsAtt;
                int t_FPhysicsRec = t_FirstGeneral.PhysicsRecovery;
                int t_FMagicAttDemageNum = MagicDemageNum(t_FirstGeneral, t_SecondGeneral);

                int t_FMagicRec = t_FirstGeneral.MagicRecovery;
                int t_FPhysicsAttDemageNum = PhysicsAttDemageNum(t_FirstGeneral, t_SecondGeneral);

                int t_FInterior = t_FirstGeneral.BaseInfo.Interior;
                int t_FBrains = t_FirstGeneral.BaseInfo.Brains;
                int t_FForce = t_FirstGeneral.BaseInfo.Force;

                // The second general's rolls are used when it answers through its own passive
                // skills later in the bout.
                int t_SMagicAttDemageNum = MagicDemageNum(t_SecondGeneral, t_FirstGeneral);
                int t_SPhysicsAttDemageNum = PhysicsAttDemageNum(t_SecondGeneral, t_FirstGeneral);

                //沉默对方消息技能
                bool isSilence = false;
                int t_AddCritical = 0; //技能额外暴击率
                // Consumes one-shot effects on the actor: each silence or extra-critical entry is
                // removed once read, and i is stepped back because Remove shifts the next item
                // into the current index. Effect2 is only examined when Effect1's object is 0.
                for (int i = 0; i < t_FirstGeneral.MagicEffectList.Count; i++)
                {
                    PVPSkillInfo temp = (PVPSkillInfo)t_FirstGeneral.MagicEffectList[i];
                    int t_Type = temp.Effect1.EffectObject;
                    switch (t_Type)
                    {
                        case (int)PVPSkillObject.GENERAL_MAGIC_SILENCE: //沉默
                            isSilence = true;
                            t_FirstGeneral.MagicEffectList.Remove(temp);
                            i--;
                            break;
                        case (int)PVPSkillObject.FIGHTING_ADD_CRITICAL_PERCENT: //额外增加战斗中攻击时的暴击率
                            t_AddCritical += temp.Effect1.EffectNum;
                            t_FirstGeneral.MagicEffectList.Remove(temp);
                            i--;
                            break;
                        default:
                            break;
                    }
                    if (t_Type == 0) //效果1不作用,判断是否效果2生效
                    {
                        t_Type = temp.Effect2.EffectObject;
                        switch (t_Type)
                        {
                            case (int)PVPSkillObject.GENERAL_MAGIC_SILENCE: //沉默
                                isSilence = true;
                                t_FirstGeneral.MagicEffectList.Remove(temp);
                                i--;
                                break;
                            case (int)PVPSkillObject.FIGHTING_ADD_CRITICAL_PERCENT: //额外增加战斗中攻击时的暴击率
                                t_AddCritical += temp.Effect2.EffectNum;
                                t_FirstGeneral.MagicEffectList.Remove(temp);
                                i--;
                                break;
                            default:
                                break;
                        }
                    }
                }

                #region 战报相关变量重置
                // Per-bout report variables; the t_F and t_S snapshots hold strength and energy
                // from before this bout's action, so the report can show before and after values
                // side by side.
                double t_FDemageNum = 0;
                int t_SDemageNum = 0;
                int t_FMagicDemageNum = 0;
                int t_FPhysicsDemageNum = 0;
                bool p_IsCanRelive = false;
                int t_FCurrStrength = t_FirstGeneral.BaseInfo.CurrStrength;
                int t_FCurrEnergy = t_FirstGeneral.BaseInfo.CurrEnergy;
                int t_SCurrStrength = t_SecondGeneral.BaseInfo.CurrStrength;
                int t_SCurrEnergy = t_SecondGeneral.BaseInfo.CurrEnergy;
                int t_DStrength = 0;
                int t_DEnergy = 0;
                int t_FRate = t_FirstGeneral.BaseInfo.RateSuckBlood;
                int t_SRate = t_SecondGeneral.BaseInfo.RateSuckBlood;
                int t_FCurrMgAtt = t_FirstGeneral.BaseInfo.RateMagicAtt;
                int t_SCurrMgAtt = t_SecondGeneral.BaseInfo.RateMagicAtt;
                int t_ResultStrength = 0;
                int t_ResultEnergy = 0;
                int t_RoundTimes = 0;
                int t_RoundRate = 0;
                string p_str_RoundPos = "";
                string p_str_RoundStatus = "";
                string p_str_RoundEffect = "";
                #endregion

                bool IsDieFlag = false; //判断是否死亡,搜索下面同名变量名作用，是用于抗消第一次死亡后的下的的第二次死亡判断

                // A silenced actor skips every attack and skill this bout and only a single report
                // record is written (the else branch below); its cooldown was still reset above.
                if (isSilence == false)
                {
                    //主动技
                    bool t_IsNotSkill = true;
                    //主动技中如果有物理或者法术
                    PVPSkillInfo t_ActSkill = t_FirstGeneral.AcctiveSkillPassivelyWhenAttack();
                    // The equipment skill branch runs only when an equipment skill fires and no
                    // active skill did; with an active skill, control goes to the plain strike
                    // path further down, which then strikes twice.
                    PVPSkillInfo t_EquipSkill = t_FirstGeneral.AcctiveEquipSkill();
                    if (t_EquipSkill != null && t_ActSkill == null)
                    {
                        int t_Obj = t_EquipSkill.Effect1.EffectObject;
                        // Shared with the damage helpers, so the order of draws in a bout affects
                        // every later roll.
                        Random t_Random = FengShenNetwork.Instance._rdm;
                        double t_Perc = 0;
                        // Percent effects are scaled down by 100, so EffectNum 150 gives a
                        // multiplier of 1.5; the defender's RateMagicAtt is then added as a
                        // percentage, so 20 raises 1.5 to 1.7.
                        if (t_EquipSkill.Effect1.IsPercent)
                            t_Perc = (double)t_EquipSkill.Effect1.EffectNum / 100;//装备伤害
                        else
                            t_Perc = (double)t_EquipSkill.Effect1.EffectNum;
                        if (t_SCurrMgAtt > 0) t_Perc += (double)t_SCurrMgAtt / 100; //怒火燎原效果

                        // The mana discount is in thousandths: Mana 100 with a rate of 200 costs
                        // 100 - 100*200/1000 = 80. A wizard at TransformWorkTimes 2 pays another
                        // half of the base Mana less, so 80 - 50 = 30.
                        int t_RateReduceMana = t_FirstGeneral.BaseInfo.AddRateSkill(102);
                        int t_MP = t_EquipSkill.Mana;
                        t_MP -= t_EquipSkill.Mana * t_RateReduceMana / 1000;

                        if (t_FirstGeneral.BaseInfo.TransformWorkTimes == 2 && t_FirstGeneral.BaseInfo.ProfessionType == (int)GeneralProfession.GENERAL_PROFESSION_WIZARD)
                            t_MP -= t_EquipSkill.Mana / 2;

                        switch (t_Obj)
                        {
                            case (int)PVPSkillObject.DEMAGE_PHYSICS: //物理伤害
                                // The physics case is priced from PhysicsAtt rather than t_MP:
                                // PhysicsAtt 200, multiplier 1.5 and rate 200 cost 300 - 60 = 240
                                // energy. Its damage is scaled by EffectBaseNum percent and then
                                // raised by the actor's own RateMagicAtt percent.
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= (int)(t_FPhysicsAtt * t_Perc - (t_FPhysicsAtt * t_Perc * t_RateReduceMana / 1000)))
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= (int)(t_FPhysicsAtt * t_Perc - (t_FPhysicsAtt * t_Perc * t_RateReduceMana / 1000));
                                    t_FDemageNum += t_FPhysicsAttDemageNum * t_EquipSkill.Effect1.EffectBaseNum / 100d;
                                    if (t_FCurrMgAtt > 0)
                                        t_FDemageNum = t_FDemageNum + (t_FDemageNum * t_FCurrMgAtt) / 100;
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            case (int)PVPSkillObject.DEMAGE_MAGIC: //魔法伤害
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP)
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                    t_FMagicDemageNum += (int)(t_FMagicAttDemageNum * t_Perc);
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            // Every case requires enough CurrEnergy before acting; without it
                            // nothing is deducted and t_IsNotSkill stays true. This case also
                            // copies its damage into t_DEnergy, the energy the actor may regain
                            // after the defender's response.
                            case (int)PVPSkillObject.DEMAGE_MAGIC_COST_MANA://魔法伤害消耗精力
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP)
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                    t_FPhysicsDemageNum += (int)(t_FMagicAttDemageNum * t_Perc);
                                    t_DEnergy = t_FPhysicsDemageNum;
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            // The damage here is also stored in t_DStrength, the strength the
                            // actor may regain once the defender's passive result is known.
                            case (int)PVPSkillObject.DEMAGE_MAGIC_COST_SPRITE://魔法伤害消耗精神
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP)
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                    t_FMagicDemageNum += (int)(t_FMagicAttDemageNum * t_Perc);
                                    t_DStrength = t_FMagicDemageNum;
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            case (int)PVPSkillObject.FREEZE_COST_COOLDOWN://冰封术
                                // Next(0, 100) yields 0 to 99; the freeze lands if the roll is
                                // below MagicAtt/100 (integer division, so MagicAtt 2500 gives 25)
                                // or below the multiplier, and only then is energy spent and the
                                // skill put on the defender.
                                int t_RandNum = t_Random.Next(0, 100);
                                if (t_RandNum < t_FirstGeneral.MagicAtt / 100 || t_RandNum < t_Perc)
                                {
                                    if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP)
                                    {
                                        t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                        t_SecondGeneral.AddMagicEffect(t_EquipSkill);
                                        t_IsNotSkill = false; //表示技能全部获得
                                    }
                                }
                                break;
                            case (int)PVPSkillObject.MAGIC_TO_PHYSICS_COST_MANA://法术变物理
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP)
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                    t_FMagicDemageNum += (int)(t_FMagicAttDemageNum * t_Perc);
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            case (int)PVPSkillObject.PHYSICS_TO_MAGIC_COST_MANA://物理变法术
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP)
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                    t_FMagicDemageNum += (int)(t_FPhysicsAttDemageNum * t_Perc);
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            case (int)PVPSkillObject.ADD_SELF_EFFECT_COST_MANA://给自身加效果
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP)
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                    t_FirstGeneral.AddMagicEffect(t_EquipSkill);
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            case (int)PVPSkillObject.DECREATE_STRENGTH_COST_MANA://消耗精力恢复体力
                                // Only used when the actor is below full strength; it restores a
                                // fifth of maximum strength, capped at the maximum, so Strength
                                // 1000 at 700 current rises to 900.
                                if (t_FirstGeneral.BaseInfo.CurrEnergy >= t_MP && t_FirstGeneral.BaseInfo.CurrStrength != t_FirstGeneral.BaseInfo.Strength)
                                {
                                    t_FirstGeneral.BaseInfo.CurrEnergy -= t_MP;
                                    t_FirstGeneral.BaseInfo.CurrStrength += t_FirstGeneral.BaseInfo.Strength / 5;
                                    if (t_FirstGeneral.BaseInfo.CurrStrength > t_FirstGeneral.BaseInfo.Strength)
                                        t_FirstGeneral.BaseInfo.CurrStrength = t_FirstGeneral.BaseInfo.Strength;
                                    t_IsNotSkill = false; //表示技能全部获得
                                }
                                break;
                            default:
                                break;
                        }

                        // Effect2 is applied on top of Effect1 with its own multiplier but without
                        // Effect1's energy-sufficiency checks; only the freeze case here can mark
                        // the skill as used.
                        t_Obj = t_EquipSkill.Effect2.EffectObject;
                        double t_Perc2 = 0;
                        if (t_EquipSkill.Effect2.IsPercent)
                            t_Perc2 = (double)t_EquipSkill.Effect2.EffectNum / 100;//装备伤害
                        else
                            t_Perc2 = (double)t_EquipSkill.Effect2.EffectNum;
                        if (t_SCurrMgAtt > 0)
                            t_Perc2 += (double)t_SCurrMgAtt / 100; //怒火燎原效果
                        switch (t_Obj)
                        {
                            case (int)PVPSkillObject.DEMAGE_PHYSICS: //物理伤害
                                t_FirstGeneral.BaseInfo.CurrEnergy -= (int)(t_FPhysicsAtt * t_Perc2);
                                t_FDemageNum += t_FPhysicsAttDemageNum * t_Perc2;
                                break;
                            case (int)PVPSkillObject.DEMAGE_MAGIC: //魔法伤害
                                t_FMagicDemageNum += (int)(t_FMagicAttDemageNum * t_Perc2);
                                break;
                            case (int)PVPSkillObject.DEMAGE_MAGIC_COST_MANA://魔法伤害消耗精力
                                t_FPhysicsDemageNum += (int)(t_FMagicAttDemageNum * t_Perc2);
                                t_DEnergy += t_FPhysicsDemageNum;
                                break;
                            case (int)PVPSkillObject.DEMAGE_MAGIC_COST_SPRITE://魔法伤害消耗精神
                                t_FMagicDemageNum += (int)(t_FMagicAttDemageNum * t_Perc2);
                                t_DStrength += t_FMagicDemageNum;
                                break;
                            case (int)PVPSkillObject.FREEZE_COST_COOLDOWN://冰封术
                                int t_RandNum = t_Random.Next(0, 100);
                                if (t_RandNum < t_FirstGeneral.MagicAtt / 100 || t_RandNum < t_Perc2)
                                {
                                    t_SecondGeneral.AddMagicEffect(t_EquipSkill);
                                    t_IsNotSkill = false;
                                }
                                break;
                            case (int)PVPSkillObject.MAGIC_TO_PHYSICS_COST_MANA://法术变物理
                                t_FMagicDemageNum += (int)(t_FMagicAttDemageNum * t_Perc2);
                                break;
                            case (int)PVPSkillObject.PHYSICS_TO_MAGIC_COST_MANA://物理变法术
                                t_FMagicDemageNum += (int)(t_FPhysicsAttDemageNum * t_Perc2);
                                break;
                            case (int)PVPSkillObject.ADD_SELF_EFFECT_COST_MANA://给自身加效果
                                t_FirstGeneral.AddMagicEffect(t_EquipSkill);
                                break;
                            case (int)PVPSkillObject.DECREATE_STRENGTH_COST_MANA://恢复体力
                                if (t_FirstGeneral.BaseInfo.CurrStrength != t_FirstGeneral.BaseInfo.Strength)
                                {
                                    t_FirstGeneral.BaseInfo.CurrStrength += t_FirstGeneral.BaseInfo.Strength / 5;
                                    if (t_FirstGeneral.BaseInfo.CurrStrength > t_FirstGeneral.BaseInfo.Strength)
                                        t_FirstGeneral.BaseInfo.CurrStrength = t_FirstGeneral.BaseInfo.Strength;
                                }
                                break;
                            default:
                                break;
                        }
                        // If neither Effect1 nor an Effect2 freeze took hold, the equipment skill
                        // is cleared, which sends control to the plain strike path below; any
                        // Effect2 damage summed above is then not used, while its direct energy,
                        // strength and effect changes stay.
                        if (t_IsNotSkill == true)
                        {
                            t_EquipSkill = null;
                        }
                        else
                        {
                            #region 战格中逻辑（被动）
                            // The defender's passive response receives all damage dealt this
                            // action and returns the counter skill it triggered, or null, plus out
                            // values: strength and energy results, round count and rate for the
                            // follow-up exchange, and whether the defender died.
                            PVPSkillInfo p_OtherPassEquipSkill = t_SecondGeneral.PassivelyEffect(t_SPhysicsAttDemageNum, t_FDemageNum,
                                t_SDemageNum, 100, t_FMagicDemageNum, t_FPhysicsDemageNum, t_FirstGeneral.InTowerInfo.Level, 0,
                                out t_ResultStrength, out t_ResultEnergy, out t_RoundTimes, out t_RoundRate, out IsDieFlag);

                            // Drain is granted unless the defender's counter skill resists life
                            // steal: t_DStrength and t_DEnergy are first capped at the amounts the
                            // defender reported, then added to the actor and clamped to its
                            // maxima.
                            if (p_OtherPassEquipSkill == null
                                || p_OtherPassEquipSkill.Effect1.EffectObject != (int)PVPSkillObject.GENERAL_RESIST_SUCKBLOOD)
                            {
                                if (t_DStrength > t_ResultStrength)
                                    t_DStrength = t_ResultStrength;
                                t_FirstGeneral.BaseInfo.CurrStrength += t_DStrength;
                                if (t_FirstGeneral.BaseInfo.CurrStrength > t_FirstGeneral.BaseInfo.Strength)
                                    t_FirstGeneral.BaseInfo.CurrStrength = t_FirstGeneral.BaseInfo.Strength;
                                if (t_DEnergy > t_ResultEnergy)
                                    t_DEnergy = t_ResultEnergy;
                                t_FirstGeneral.BaseInfo.CurrEnergy += t_DEnergy;
                                if (t_FirstGeneral.BaseInfo.CurrEnergy > t_FirstGeneral.BaseInfo.Energy)
                                    t_FirstGeneral.BaseInfo.CurrEnergy = t_FirstGeneral.BaseInfo.Energy;
                            }

                            #region 战报相关
                            // Each action record has ten fields: cooldown used, both current
                            // cooldowns, actor name, skill and side, a damage value, actor status,
                            // target status, the counter skill ID or -1, and the equipment goods
                            // ID.
                            p_str_RoundPos = string.Format("{0}={1}", t_EquipSkill.SkillID, t_EquipSkill.Effect1.FromSelf ? 0 : 1);
                            p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", t_FCurrStrength, t_FirstGeneral.BaseInfo.CurrStrength, t_FCurrEnergy, t_FirstGeneral.BaseInfo.CurrEnergy);
                            p_str_RoundEffect = string.Format("0={0}={1}:1={2}={3}", t_SCurrStrength, t_SecondGeneral.BaseInfo.CurrStrength, t_SCurrEnergy, t_SecondGeneral.BaseInfo.CurrEnergy);
                            t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                    t_SubCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.CurrCDTime, t_FirstGeneral.BaseInfo.Name, p_str_RoundPos, 0, p_str_RoundStatus, p_str_RoundEffect, p_OtherPassEquipSkill == null || IsDieFlag ? -1 : p_OtherPassEquipSkill.SkillID, t_EquipSkill.EquipGoodsID);
                            #endregion

                            // On the defender's death, CanRelive decides whether the fight goes
                            // on; without a revive this break leaves the bout loop itself and the
                            // fight ends.
                            if (IsDieFlag)
                            {
                                //当第二武将死亡时，看该武将是否可通过技能抗复活（如灵魂助理）
                                p_IsCanRelive = t_SecondGeneral.CanRelive();
                                if (!p_IsCanRelive)
                                    break;
                                IsDieFlag = false;
                                //将灵魂助理技能加入到战报
                                p_str_RoundPos = "16=0";
                                p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", 0, t_SecondGeneral.BaseInfo.CurrStrength, 0, t_SecondGeneral.BaseInfo.CurrEnergy);
                                p_str_RoundEffect = string.Format("0={0}={0}:1={1}={1}", t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                                t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                        0, t_SecondGeneral.CurrCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.BaseInfo.Name, p_str_RoundPos, 0, p_str_RoundStatus, p_str_RoundEffect, -1, 0);
                            }
                            else
                            {
                                // Follow-up exchange: while the last response returned a skill, no
                                // revive has happened and rounds remain, the actor answers and
                                // then the defender answers, each with life steal and death
                                // checks. t_CirNumFirst caps this at ten passes.
                                int t_CirNumFirst = 0;//死循环检查
                                while (p_OtherPassEquipSkill != null && !p_IsCanRelive && t_RoundTimes != 0)
                                {
                                    t_FCurrStrength = t_FirstGeneral.BaseInfo.CurrStrength;
                                    t_FCurrEnergy = t_FirstGeneral.BaseInfo.CurrEnergy;
                                    int t_Type1 = p_OtherPassEquipSkill.Effect1.EffectObject;
                                    bool t_FromSelf = p_OtherPassEquipSkill.Effect1.FromSelf;
                                    p_OtherPassEquipSkill = t_FirstGeneral.PassivelyEffect(t_FPhysicsAttDemageNum, 0, t_RoundTimes, t_RoundRate, 0, 0, t_SecondGeneral.InTowerInfo.Level, t_SecondGeneral.BaseInfo.MagicAtt,
                                        out t_ResultStrength, out t_ResultEnergy, out t_RoundTimes, out t_RoundRate, out IsDieFlag);

                                    p_str_RoundPos = string.Format("{0}={1}", -1, 1);
                                    if (t_SRate > 0)
                                    {
                                        if (p_OtherPassEquipSkill != null)
                                        {
                                            if (p_OtherPassEquipSkill.Effect1.EffectObject != (int)PVPSkillObject.GENERAL_RESIST_SUCKBLOOD)
                                            {
                                                // Life steal for the second general: it heals
                                                // t_SRate percent of the strength the first just
                                                // lost, capped at its maximum. SRate 20 and a loss
                                                // of 150 heal 30; nothing is healed when the
                                                // returned skill resists life steal.
                                                int t_Hurt = t_SRate * (t_FCurrStrength - t_FirstGeneral.BaseInfo.CurrStrength) / 100;
                                                if (t_SecondGeneral.BaseInfo.Strength > t_Hurt + t_SecondGeneral.BaseInfo.CurrStrength)
                                                    t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.CurrStrength + t_Hurt;
                                                else
                                                    t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.Strength;
                                            }
                                        }
                                        else
                                        {
                                            int t_Hurt1 = t_SRate * (t_FCurrStrength - t_FirstGeneral.BaseInfo.CurrStrength) / 100;
                                            if (t_SecondGeneral.BaseInfo.Strength > t_Hurt1 + t_SecondGeneral.BaseInfo.CurrStrength)
                                                t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.CurrStrength + t_Hurt1;
                                            else
                                                t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.Strength;
                                        }
                                    }
                                    p_str_RoundStatus = string.Format("0={0}={0}:1={1}={1}", t_SecondGeneral.BaseInfo.CurrStrength, t_SecondGeneral.BaseInfo.CurrEnergy);
                                    p_str_RoundEffect = string.Format("0={0}={1}:1={2}={3}", t_FCurrStrength, t_FirstGeneral.BaseInfo.CurrStrength, t_FCurrEnergy, t_FirstGeneral.BaseInfo.CurrEnergy);
                                    t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                            0, t_SecondGeneral.CurrCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.BaseInfo.Name, p_str_RoundPos, 0, p_str_RoundStatus, p_str_RoundEffect, p_OtherPassEquipSkill == null || IsDieFlag ? -1 : p_OtherPassEquipSkill.SkillID, 0);
                                    if (IsDieFlag)
                                    {
                                        //当第一武将死亡时，看该武将是否可通过技能抗复活（如灵魂助理）
                                        p_IsCanRelive = t_FirstGeneral.CanRelive();
                                        // A break here leaves only the exchange loop; the
                                        // IsDieFlag check after the loop then ends the whole
                                        // fight.
                                        if (!p_IsCanRelive)
                                            break;
                                        IsDieFlag = false;
                                        //将灵魂助理技能加入到战报
                                        p_str_RoundPos = "16=0";
                                        p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", 0, t_FirstGeneral.BaseInfo.CurrStrength, 0, t_FirstGeneral.BaseInfo.CurrEnergy);
                                        p_str_RoundEffect = string.Format("0={0}={0}:1={1}={1}", t_SecondGeneral.BaseInfo.CurrStrength, t_SecondGeneral.BaseInfo.CurrEnergy);
                                        t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                                0, t_FirstGeneral.CurrCDTime, t_SecondGeneral.CurrCDTime, t_FirstGeneral.BaseInfo.Name, p_str_RoundPos, 0, p_str_RoundStatus, p_str_RoundEffect, -1, 0);
                                    }
                                    else
                                    {
                                        // The exchange also stops once a revive has occurred, even
                                        // if rounds remain.
                                        if (p_OtherPassEquipSkill == null || p_IsCanRelive || t_RoundTimes == 0)
                                        {
                                            break;
                                        }

                                        t_SCurrStrength = t_SecondGeneral.BaseInfo.CurrStrength;
                                        t_SCurrEnergy = t_SecondGeneral.BaseInfo.CurrEnergy;
                                        int DemageType5 = p_OtherPassEquipSkill.Effect1.EffectObject;
                                        bool FromSelf5 = p_OtherPassEquipSkill.Effect1.FromSelf;
                                        p_OtherPassEquipSkill = t_SecondGeneral.PassivelyEffect(t_SPhysicsAttDemageNum, 0, t_RoundTimes, t_RoundRate, 0, 0, t_FirstGeneral.InTowerInfo.Level, t_FirstGeneral.BaseInfo.MagicAtt,
                                            out t_ResultStrength, out t_ResultEnergy, out t_RoundTimes, out t_RoundRate, out IsDieFlag);
                                        p_str_RoundStatus = string.Format("0={0}={0}:1={1}={1}", t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                                        p_str_RoundEffect = string.Format("0={0}={1}:1={2}={3}", t_SCurrStrength, t_SecondGeneral.BaseInfo.CurrStrength, t_SCurrEnergy, t_SecondGeneral.BaseInfo.CurrEnergy);
                                        t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                                0, t_FirstGeneral.CurrCDTime, t_SecondGeneral.CurrCDTime, t_FirstGeneral.BaseInfo.Name, p_str_RoundPos, 0, p_str_RoundStatus, p_str_RoundEffect, p_OtherPassEquipSkill == null || IsDieFlag ? -1 : p_OtherPassEquipSkill.SkillID, 0);
                                        if (IsDieFlag)
                                        {
                                            p_IsCanRelive = t_SecondGeneral.CanRelive();
                                            if (!p_IsCanRelive)
                                                break;
                                            IsDieFlag = false;
                                            p_str_RoundPos = "16=0";
                                            p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", 0, t_SecondGeneral.BaseInfo.CurrStrength, 0, t_SecondGeneral.BaseInfo.CurrEnergy);
                                            p_str_RoundEffect = string.Format("0={0}={0}:1={1}={1}", t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                                            t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                                    0, t_SecondGeneral.CurrCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.BaseInfo.Name, p_str_RoundPos, 0, p_str_RoundStatus, p_str_RoundEffect, -1, 0);
                                        }
                                    }
                                    // Ten passes is a hard cap, so two generals whose passives
                                    // keep answering each other cannot keep the bout running
                                    // indefinitely.
                                    t_CirNumFirst++;
                                    if (t_CirNumFirst == 10)
                                    {
                                        break;
                                    }
                                }
                                // Still set only when a death was not reversed, so the bout loop
                                // is left and the fight ends.
                                if (IsDieFlag)
                                {
                                    break;
                                }
                            }
                            #endregion
                        }
                    }

                    //当装备技是物理或魔法时，不走下面逻辑而执行下面。
                    if (!IsDieFlag && (t_EquipSkill == null || t_ActSkill != null))
                    {
                        //如果没有主动技，执行普通物理套路
                        int t_AttDemageNum = t_FPhysicsAttDemageNum;
                        // Two strikes when an active skill fired, one otherwise; with an active
                        // skill the rate passed to the defender's passive becomes its
                        // Effect1.EffectNum instead of 100.
                        int t_RoundTimes_First = 1;
                        if (t_ActSkill != null)
                        {
                            t_RoundTimes_First = 2;
                        }
                        for (int t_TimesIndex = 0; t_TimesIndex < t_RoundTimes_First; t_TimesIndex++)
                        {
                            //被动技
                            t_SCurrStrength = t_SecondGeneral.BaseInfo.CurrStrength;
                            t_SCurrEnergy = t_SecondGeneral.BaseInfo.CurrEnergy;
                            PVPSkillInfo t_PVPPassSkillInfo = t_SecondGeneral.PassivelyEffect(t_SPhysicsAttDemageNum, 0, t_AttDemageNum, t_RoundTimes_First == 2 ? t_ActSkill.Effect1.EffectNum : 100,
                                0, 0, t_FirstGeneral.InTowerInfo.Level, t_FirstGeneral.BaseInfo.MagicAtt, out t_ResultStrength, out t_ResultEnergy, out t_RoundTimes, out t_RoundRate, out IsDieFlag);

                            string t_TskillDesc = "-1=1";
                            if (t_ActSkill != null)
                                t_TskillDesc = string.Format("{0}=1", t_ActSkill.SkillID);

                            //判断是否为物理伤害之后的第二次
                            if (t_TimesIndex == 1)
                            {
                                // The second strike reports no elapsed cooldown, since the time
                                // was already counted by the first record of this bout.
                                t_SubCDTime = 0;
                                t_TskillDesc = "-3=1";
                            }

                            // The actor's own life steal: it heals t_FRate percent of the strength
                            // the defender just lost, capped at maximum and skipped when the
                            // defender's returned skill resists life steal.
                            if (t_FRate > 0)
                            {
                                if (t_PVPPassSkillInfo != null)
                                {
                                    if (t_PVPPassSkillInfo.Effect1.EffectObject != (int)PVPSkillObject.GENERAL_RESIST_SUCKBLOOD)
                                    {
                                        int t_Hurt1 = t_FRate * (t_SCurrStrength - t_SecondGeneral.BaseInfo.CurrStrength) / 100;
                                        if (t_FirstGeneral.BaseInfo.Strength > t_Hurt1 + t_FirstGeneral.BaseInfo.CurrStrength)
                                            t_FirstGeneral.BaseInfo.CurrStrength = t_FirstGeneral.BaseInfo.CurrStrength + t_Hurt1;
                                        else
                                            t_FirstGeneral.BaseInfo.CurrStrength = t_FirstGeneral.BaseInfo.Strength;
                                    }
                                }
                                else
                                {
                                    int t_Hurt1 = t_FRate * (t_SCurrStrength - t_SecondGeneral.BaseInfo.CurrStrength) / 100;
                                    if (t_FirstGeneral.BaseInfo.Strength > t_Hurt1 + t_FirstGeneral.BaseInfo.CurrStrength)
                                        t_FirstGeneral.BaseInfo.CurrStrength = t_FirstGeneral.BaseInfo.CurrStrength + t_Hurt1;
                                    else
                                        t_FirstGeneral.BaseInfo.CurrStrength = t_FirstGeneral.BaseInfo.Strength;
                                }
                            }
                            p_str_RoundStatus = string.Format("0={0}={0}:1={1}={1}", t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                            p_str_RoundEffect = string.Format("0={0}={1}:1={2}={2}", t_SCurrStrength, t_SecondGeneral.BaseInfo.CurrStrength, t_SecondGeneral.BaseInfo.CurrEnergy);
                            t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                    t_SubCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.CurrCDTime, t_FirstGeneral.BaseInfo.Name, t_TskillDesc, t_AttDemageNum, p_str_RoundStatus, p_str_RoundEffect, t_PVPPassSkillInfo == null || IsDieFlag ? -1 : t_PVPPassSkillInfo.SkillID, 0);

                            // A break here leaves only the strike loop, not the bout loop; the
                            // bout counter still advances and the bout loop then re-tests both
                            // strengths.
                            if (IsDieFlag)
                            {
                                //当第二武将死亡时，看该武将是否可通过技能抗复活（如灵魂助理）
                                p_IsCanRelive = t_SecondGeneral.CanRelive();
                                if (!p_IsCanRelive)
                                    break;
                                IsDieFlag = false;
                                //将灵魂助理技能加入到战报
                                t_TskillDesc = "16=0";//技能ID
                                p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", 0, t_SecondGeneral.BaseInfo.CurrStrength, 0, t_SecondGeneral.BaseInfo.CurrEnergy);
                                p_str_RoundEffect = string.Format("0={0}={0}:1={1}={1}", t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                                t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                        0, t_SecondGeneral.CurrCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.BaseInfo.Name, t_TskillDesc, 0, p_str_RoundStatus, p_str_RoundEffect, -1, 0);
                            }
                            else
                            {
                                // Same bounded exchange of passive answers as in the equipment
                                // path, with the rounds reported in the damage field.
                                int t_CirNumFirst = 0;//死循环检查
                                while (t_PVPPassSkillInfo != null && !p_IsCanRelive && t_RoundTimes != 0)
                                {
                                    t_FCurrStrength = t_FirstGeneral.BaseInfo.CurrStrength;
                                    t_FCurrEnergy = t_FirstGeneral.BaseInfo.CurrEnergy;
                                    //获得B的被动后，将A的hp数值给B
                                    t_PVPPassSkillInfo = t_FirstGeneral.PassivelyEffect(t_FPhysicsAttDemageNum, 0, t_RoundTimes, t_RoundRate, 0, 0, t_SecondGeneral.InTowerInfo.Level, t_SecondGeneral.BaseInfo.MagicAtt,
                                        out t_ResultStrength, out t_ResultEnergy, out t_RoundTimes, out t_RoundRate, out IsDieFlag);
                                    t_TskillDesc = "-1=1";
                                    if (t_SRate > 0)
                                    {
                                        if (t_PVPPassSkillInfo != null)
                                        {
                                            if (t_PVPPassSkillInfo.Effect1.EffectObject != (int)PVPSkillObject.GENERAL_RESIST_SUCKBLOOD)
                                            {
                                                int t_Hurt = t_SRate * (t_FCurrStrength - t_FirstGeneral.BaseInfo.CurrStrength) / 100;
                                                if (t_SecondGeneral.BaseInfo.Strength > t_Hurt + t_SecondGeneral.BaseInfo.CurrStrength)
                                                    t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.CurrStrength + t_Hurt;
                                                else
                                                    t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.Strength;
                                            }
                                        }
                                        else
                                        {
                                            int t_Hurt = t_SRate * (t_FCurrStrength - t_FirstGeneral.BaseInfo.CurrStrength) / 100;
                                            if (t_SecondGeneral.BaseInfo.Strength > t_Hurt + t_SecondGeneral.BaseInfo.CurrStrength)
                                                t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.CurrStrength + t_Hurt;
                                            else
                                                t_SecondGeneral.BaseInfo.CurrStrength = t_SecondGeneral.BaseInfo.Strength;
                                        }
                                    }
                                    p_str_RoundStatus = string.Format("0={0}={0}:1={1}={1}", t_SecondGeneral.BaseInfo.CurrStrength, t_SecondGeneral.BaseInfo.CurrEnergy);
                                    p_str_RoundEffect = string.Format("0={0}={1}:1={2}={2}", t_FCurrStrength, t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                                    t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                            0, t_SecondGeneral.CurrCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.BaseInfo.Name, t_TskillDesc, t_RoundTimes, p_str_RoundStatus, p_str_RoundEffect, t_PVPPassSkillInfo == null || IsDieFlag ? -1 : t_PVPPassSkillInfo.SkillID, 0);

                                    if (IsDieFlag)
                                    {
                                        //当第一武将死亡时，看该武将是否可通过技能抗复活（如灵魂助理）
                                        p_IsCanRelive = t_FirstGeneral.CanRelive();
                                        if (!p_IsCanRelive)
                                            break;
                                        IsDieFlag = false;
                                        //将灵魂助理技能加入到战报
                                        t_TskillDesc = "16=0";//技能ID
                                        p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", 0, t_FirstGeneral.BaseInfo.CurrStrength, 0, t_FirstGeneral.BaseInfo.CurrEnergy);
                                        p_str_RoundEffect = string.Format("0={0}={0}:1={1}={1}", t_SecondGeneral.BaseInfo.CurrStrength, t_SecondGeneral.BaseInfo.CurrEnergy);
                                        t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                                0, t_FirstGeneral.CurrCDTime, t_SecondGeneral.CurrCDTime, t_FirstGeneral.BaseInfo.Name, t_TskillDesc, 0, p_str_RoundStatus, p_str_RoundEffect, -1, 0);
                                    }
                                    else
                                    {
                                        if (t_PVPPassSkillInfo == null || p_IsCanRelive || t_RoundTimes == 0)
                                        {
                                            break;
                                        }

                                        t_SCurrStrength = t_SecondGeneral.BaseInfo.CurrStrength;
                                        t_SCurrEnergy = t_SecondGeneral.BaseInfo.CurrEnergy;
                                        t_PVPPassSkillInfo = t_SecondGeneral.PassivelyEffect(t_SPhysicsAttDemageNum, 0, t_RoundTimes, t_RoundRate, 0, 0, t_FirstGeneral.InTowerInfo.Level, t_FirstGeneral.BaseInfo.MagicAtt,
                                            out t_ResultStrength, out t_ResultEnergy, out t_RoundTimes, out t_RoundRate, out IsDieFlag);
                                        p_str_RoundStatus = string.Format("0={0}={0}:1={1}={1}", t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                                        p_str_RoundEffect = string.Format("0={0}={1}:1={2}={2}", t_SCurrStrength, t_SecondGeneral.BaseInfo.CurrStrength, t_SecondGeneral.BaseInfo.CurrEnergy);

                                        t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                                0, t_FirstGeneral.CurrCDTime, t_SecondGeneral.CurrCDTime, t_FirstGeneral.BaseInfo.Name, t_TskillDesc, t_RoundTimes, p_str_RoundStatus, p_str_RoundEffect, t_PVPPassSkillInfo == null || IsDieFlag ? -1 : t_PVPPassSkillInfo.SkillID, 0);
                                        if (IsDieFlag)
                                        {
                                            p_IsCanRelive = t_SecondGeneral.CanRelive();
                                            if (!p_IsCanRelive)
                                                break;
                                            IsDieFlag = false;
                                            t_TskillDesc = "16=0";//技能ID
                                            p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", 0, t_SecondGeneral.BaseInfo.CurrStrength, 0, t_SecondGeneral.BaseInfo.CurrEnergy);
                                            p_str_RoundEffect = string.Format("0={0}={0}:1={1}={1}", t_FirstGeneral.BaseInfo.CurrStrength, t_FirstGeneral.BaseInfo.CurrEnergy);
                                            t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                                                 0, t_SecondGeneral.CurrCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.BaseInfo.Name, t_TskillDesc, 0, p_str_RoundStatus, p_str_RoundEffect, -1, 0);
                                        }
                                    }
                                    t_CirNumFirst++;
                                    if (t_CirNumFirst == 10)
                                    {
                                        break;
                                    }
                                }
                                // An unreversed death ends the strike loop; a second strike never
                                // follows a kill.
                                if (IsDieFlag)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The silenced actor's record shows zero elapsed status changes and -1 for a
                    // counter skill.
                    string t_TskillDesc = "-2=0";//技能ID
                    p_str_RoundStatus = string.Format("0={0}={1}:1={2}={3}", 0, t_FirstGeneral.BaseInfo.CurrStrength, 0, t_FirstGeneral.BaseInfo.CurrEnergy);
                    p_str_RoundEffect = string.Format("0={0}={0}:1={1}={1}", t_SecondGeneral.BaseInfo.CurrStrength, t_SecondGeneral.BaseInfo.CurrEnergy);

                    t_FightMsg += string.Format("[{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}];",
                            t_SubCDTime, t_FirstGeneral.CurrCDTime, t_SecondGeneral.CurrCDTime, t_FirstGeneral.BaseInfo.Name, t_TskillDesc, 0, p_str_RoundStatus, p_str_RoundEffect, -1, 0);
                }

                // Ten bouts at most; if both generals still have strength, the winner is decided
                // below by remaining strength.
                t_Bouts++;
                if (t_Bouts == 10)
                {
                    break;
                }
            }
            int t_LeftGeneralCredit = 0;
            int t_RigtGeneralCredit = 0;
            int t_LeftEmperorCredit = 0;
            int t_RightEmperorCredit = 0;

            PVPGeneralInfo p_Win; //胜利武将
            PVPGeneralInfo p_Failed; //失败武将

            // The right general wins only with strictly more remaining strength, so a tie goes to
            // the left. Example: left 0, right 50 gives a right win.
            p_Win = p_LeftGeneral.BaseInfo.CurrStrength < p_RightGeneral.BaseInfo.CurrStrength ? p_RightGeneral : p_LeftGeneral;
            p_Failed = p_LeftGeneral.BaseInfo.CurrStrength < p_RightGeneral.BaseInfo.CurrStrength ? p_LeftGeneral : p_RightGeneral;

            int currGeneralWinBouns = p_Win.GetGeneralWinCredit(p_Failed); //战胜武将可获得积分

            // From here the Left credit variables always belong to the winner and the Right ones
            // to the loser. When the right general wins, the winner gains nothing and the left
            // loser gets emperor credit plus a general-credit penalty equal to the winner's bonus:
            // a bonus of 30 costs the left general 30.
            if (p_Win.BaseInfo.Name != p_LeftGeneral.BaseInfo.Name)
            {
                t_LeftEmperorCredit = 0;
                t_LeftGeneralCredit = 0;
                //默认消耗帝星挑战值为100【注意】
                if (p_UseMoney)
                    t_RightEmperorCredit = 100;
                else
                    t_RightEmperorCredit = p_LeftGeneral.GetEmperorCredit(p_RightGeneral);

                // The only negative credit change in a fight; it is later clamped so the general's
                // credit never goes below 0.
                t_RigtGeneralCredit = currGeneralWinBouns * -1;
            }
            else
            {
                //默认消耗帝星挑战值为500【注意】
                if (p_UseMoney)
                    t_LeftEmperorCredit = 500;
                else
                    t_LeftEmperorCredit = p_LeftGeneral.GetEmperorCredit(p_RightGeneral); //战胜武将中帝星赛绩
                t_LeftGeneralCredit = currGeneralWinBouns;

                t_RightEmperorCredit = 0;
                t_RigtGeneralCredit = 0;
            }

            //沉迷限制处理
            EmperorInfo t_EmperorInfo;
            // The winner's emperor limit state scales only the winner-slot credits;
            // GetPVPLimitDealNum leaves zero and negative values unchanged.
            t_EmperorInfo = EmperorManager.Instance.GetEmperor(p_Win.BaseInfo.UserID);
            if (t_EmperorInfo != null)
            {
                int t_LimitState = t_EmperorInfo.GetLimitState(t_EmperorInfo);
                if (t_LimitState != (int)EmperorLimitState.EMPEROR_LIMIT_NULL)
                {
                    t_LeftEmperorCredit = GetPVPLimitDealNum(t_LimitState, t_LeftEmperorCredit);
                    t_LeftGeneralCredit = GetPVPLimitDealNum(t_LimitState, t_LeftGeneralCredit);
                }
                t_EmperorInfo.PVPCredit += t_LeftEmperorCredit;
            }
            // The winner's counters always advance by one win and one fight, whichever side it
            // was.
            p_Win.InTowerInfo.WinTimes += 1;
            p_Win.InTowerInfo.FightTimes += 1;
            p_Win.InTowerInfo.Credit += t_LeftGeneralCredit;
            if (p_Win.InTowerInfo.Credit < 0)
                p_Win.InTowerInfo.Credit = 0;

            // The loser's limit state is applied to the loser-slot credits, so a penalty stays
            // unchanged under any limit state.
            t_EmperorInfo = EmperorManager.Instance.GetEmperor(p_Failed.BaseInfo.UserID);
            if (t_EmperorInfo != null)
            {
                int t_LimitState = t_EmperorInfo.GetLimitState(t_EmperorInfo);
                if (t_LimitState != (int)EmperorLimitState.EMPEROR_LIMIT_NULL)
                {
                    t_RightEmperorCredit = GetPVPLimitDealNum(t_LimitState, t_RightEmperorCredit);
                    t_RigtGeneralCredit = GetPVPLimitDealNum(t_LimitState, t_RigtGeneralCredit);
                }
                t_EmperorInfo.PVPCredit += t_RightEmperorCredit;
            }
            p_Failed.InTowerInfo.FightTimes += 1;
            p_Failed.InTowerInfo.Credit += t_RigtGeneralCredit;
            if (p_Failed.InTowerInfo.Credit < 0)
                p_Failed.InTowerInfo.Credit = 0;

            //战报相关
            t_FightMsg += string.Format("<{0}>;", p_Win.BaseInfo.ShowName);
            t_FightMsg += string.Format("<{0}>;", p_Failed.BaseInfo.ShowName);
            // Result record: winner name, its general and emperor credit changes and win-time
            // scale, the same for the loser, then each side's emperor name or an empty string when
            // the emperor is not found.
            t_FightMsg += string.Format("<{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}>;",
                p_Win.BaseInfo.Name, t_LeftGeneralCredit, t_LeftEmperorCredit, p_Win.GetWinTimeScale(),
                p_Failed.BaseInfo.Name, t_RigtGeneralCredit, t_RightEmperorCredit, p_Failed.GetWinTimeScale(),
                EmperorManager.Instance.GetEmperor(p_Win.BaseInfo.UserID) == null ? "" : EmperorManager.Instance.GetEmperor(p_Win.BaseInfo.UserID).EmperorName,
                EmperorManager.Instance.GetEmperor(p_Failed.BaseInfo.UserID) == null ? "" : EmperorManager.Instance.GetEmperor(p_Failed.BaseInfo.UserID).EmperorName);
            //写入战报类
            //公共点的处理
            t_FirstGeneral.InTowerInfo.isFighting = false;
            t_SecondGeneral.InTowerInfo.isFighting = false;

            t_FightInfo.AttackerUserID = p_LeftGeneral.BaseInfo.UserID;
            t_FightInfo.SName = p_LeftGeneral.BaseInfo.Name;
            t_FightInfo.SSName = p_LeftGeneral.BaseInfo.ShowName;
            t_FightInfo.SUserID = p_LeftGeneral.BaseInfo.UserID;
            // Each side's bonus fields take the winner-slot credits if that side won and the
            // loser-slot credits otherwise.
            t_FightInfo.SEBounsAdd = p_LeftGeneral.BaseInfo.Name == p_Win.BaseInfo.Name ? t_LeftEmperorCredit : t_RightEmperorCredit;
            t_FightInfo.SGBounsAdd = p_LeftGeneral.BaseInfo.Name == p_Win.BaseInfo.Name ? t_LeftGeneralCredit : t_RigtGeneralCredit;

            t_FightInfo.EName = p_RightGeneral.BaseInfo.Name;
            t_FightInfo.ESName = p_RightGeneral.BaseInfo.ShowName;
            t_FightInfo.EUserID = p_RightGeneral.BaseInfo.UserID;
            t_FightInfo.EEBounsAdd = p_RightGeneral.BaseInfo.Name == p_Win.BaseInfo.Name ? t_LeftEmperorCredit : t_RightEmperorCredit;
            t_FightInfo.EGBounsAdd = p_RightGeneral.BaseInfo.Name == p_Win.BaseInfo.Name ? t_LeftGeneralCredit : t_RigtGeneralCredit;

            t_FightInfo.Result = p_LeftGeneral.BaseInfo.Name == p_Win.BaseInfo.Name ? 1 : -1;//负号代表右边赢
            t_FightInfo.FightTime = DateTime.Now;

            t_FightInfo.FightProcess = t_FightMsg;
            // This ID is a string hash, so it can collide. The result sent and the record
            // FightInit saves both carry it.
            t_FightInfo.RecordID = string.Format(t_FightInfo.SName + "-" + t_FightInfo.EName + t_FightInfo.FightTime).GetHashCode();

            // Skill IDs are joined with ';' and no trailing separator, so [3, 7, 12] becomes
            // "3;7;12" and a null or empty list gives "".
            string t_SkillList = "";
            if (t_FirstGeneral.InTowerInfo.SkillList != null)
            {
                for (int j = 0; j < t_FirstGeneral.InTowerInfo.SkillList.Count; j++)
                {
                    if (t_SkillList == "") t_SkillList += t_FirstGeneral.InTowerInfo.SkillList[j].ToString();
                    else t_SkillList += ";" + t_FirstGeneral.InTowerInfo.SkillList[j].ToString();
                }
            }
            //保存数据库连接（第一个武将）
            t_EmperorInfo = EmperorManager.Instance.GetEmperor(t_FirstGeneral.BaseInfo.UserID);
            // Without an emperor record for this general the method returns null at once, skipping
            // both stat updates, the notifications and equipment wear.
            if (t_EmperorInfo == null)
                return null;
            int t_UserID = t_EmperorInfo.UserID;
            long t_EmperorCredit = t_EmperorInfo.PVPCredit;
            string t_GeneralName = t_FirstGeneral.BaseInfo.Name;
            long t_GeneralCredit = t_FirstGeneral.InTowerInfo.Credit;
            int t_FightTimes = t_FirstGeneral.InTowerInfo.FightTimes;
            int t_WinTimes = t_FirstGeneral.InTowerInfo.WinTimes;
            string t_SList = t_SkillList;
            DbAccessItem.OnFinishAsync onFinish = OnUpdatePVPGeneralInfoFinish;
            // Queues the first general's emperor credit, general credit, fight and win counts and
            // skill list; the general and the skill string go in as FinishParams for the logging
            // callback.
            DbAccessItem t_DbAccessItem = DbAccessItemGen.Instance.GenUpdatePVPGeneralFightInfo(t_UserID, t_EmperorCredit,
                t_GeneralName, t_GeneralCredit, t_FightTimes, t_WinTimes, t_SList, onFinish, new object[2] { t_FirstGeneral, t_SkillList }, true);
            DbAccessPool.MainDbAccess.Push(t_DbAccessItem);

            t_SkillList = "";
            if (t_SecondGeneral.InTowerInfo.SkillList != null)
            {
                for (int j = 0; j < t_SecondGeneral.InTowerInfo.SkillList.Count; j++)
                {
                    if (t_SkillList == "") t_SkillList += t_SecondGeneral.InTowerInfo.SkillList[j].ToString();
                    else t_SkillList += ";" + t_SecondGeneral.InTowerInfo.SkillList[j].ToString();
                }
            }
            //保存数据库连接（第二个武将）
            t_EmperorInfo = EmperorManager.Instance.GetEmperor(t_SecondGeneral.BaseInfo.UserID);
            // If only the second general's emperor is missing, the first update has already been
            // queued but nothing after it runs.
            if (t_EmperorInfo == null)
                return null;
            t_UserID = t_EmperorInfo.UserID;
            t_EmperorCredit = t_EmperorInfo.PVPCredit;
            t_GeneralName = t_SecondGeneral.BaseInfo.Name;
            t_GeneralCredit = t_SecondGeneral.InTowerInfo.Credit;
            t_FightTimes = t_SecondGeneral.InTowerInfo.FightTimes;
            t_WinTimes = t_SecondGeneral.InTowerInfo.WinTimes;
            t_SList = t_SkillList;
            DbAccessItem.OnFinishAsync onFinish2 = OnUpdatePVPGeneralInfoFinish;
            t_DbAccessItem = DbAccessItemGen.Instance.GenUpdatePVPGeneralFightInfo(t_UserID, t_EmperorCredit,
                t_GeneralName, t_GeneralCredit, t_FightTimes, t_WinTimes, t_SList, onFinish2, new object[2] { t_SecondGeneral, t_SkillList }, true);
            DbAccessPool.MainDbAccess.Push(t_DbAccessItem);

            // The tower ranking is refreshed under the left general's name, told whether the left
            // general won.
            if (p_LeftGeneral.BaseInfo.Name == p_Win.BaseInfo.Name)
                FengShenTowerManager.Instance.ReflashGeneralBounsOrder(p_LeftGeneral.BaseInfo.Name, true);
            else
                FengShenTowerManager.Instance.ReflashGeneralBounsOrder(p_LeftGeneral.BaseInfo.Name, false);

            // Converted once and shared by both replies.
            PtPVPFightResultInfo t_ResultInfo = FengShenTowerManager.Instance.ConvertPVPFightResultInfo(t_FightInfo);
            //发消息给对战双方告知结果，如果在线且在竞技场界面中
            short t_SessionID = 0;
            // Only players with a live PlayerInfo get a reply; offline players learn the result
            // from the saved record.
            bool t_IsOnline = PlayerIsOnLine(p_LeftGeneral.BaseInfo.UserID, out t_SessionID);
            if (t_IsOnline)
            {
                // A RecordID of -1 sends the failure reply; otherwise the OK reply carries the
                // converted result and the sender's remaining PVP count.
                if (t_FightInfo.RecordID == -1)
                    FengShenNetwork.Instance.SvSendMsg(t_SessionID, PVPRequestBack.SendCallback.OnRequsetFightWithFail(p_LeftGeneral.BaseInfo.CityID,
                        p_LeftGeneral.BaseInfo.Name, p_RightGeneral.BaseInfo.Name, false, 4, -1, -1));
                else
                    FengShenNetwork.Instance.SvSendMsg(t_SessionID, PVPRequestBack.SendCallback.OnRequsetFightWithOK(p_LeftGeneral.BaseInfo.CityID,
                        p_LeftGeneral.BaseInfo.Name, p_RightGeneral.BaseInfo.Name, false, t_ResultInfo, GetHadPoint(p_LeftGeneral.BaseInfo.UserID)));
            }
            // Reset before the second lookup so a failed lookup cannot leave the left player's
            // session in place.
            t_SessionID = 0;
            t_IsOnline = PlayerIsOnLine(p_RightGeneral.BaseInfo.UserID, out t_SessionID);
            if (t_IsOnline)
            {
                if (t_FightInfo.RecordID == -1)
                    FengShenNetwork.Instance.SvSendMsg(t_SessionID, PVPRequestBack.SendCallback.OnRequsetFightWithFail(p_RightGeneral.BaseInfo.CityID,
                        p_RightGeneral.BaseInfo.Name, p_LeftGeneral.BaseInfo.Name, false, 4, -1, -1));
                else
                    FengShenNetwork.Instance.SvSendMsg(t_SessionID, PVPRequestBack.SendCallback.OnRequsetFightWithOK(p_RightGeneral.BaseInfo.CityID,
                        p_RightGeneral.BaseInfo.Name, p_LeftGeneral.BaseInfo.Name, false, t_ResultInfo, GetHadPoint(p_RightGeneral.BaseInfo.UserID)));
            }

            //扣除耐久度逻辑
            GeneralInfo t_Info2 = GeneralManager.Instance.GetGeneral(p_LeftGeneral.BaseInfo.Name);
            // Equipment wear applies only to the left general: each equipped item at a position
            // below EQUIP_NULL with at least 1 endurance loses 1, and when NoSave is off the new
            // value is written back by its own queued update.
            if (t_Info2 != null)
            {
                if (t_Info2.EquipList != null)
                {
                    foreach (GeneralEquipInfo t_Info in t_Info2.EquipList.Values)
                    {
                        if (t_Info.EquipPos >= (int)EquipPosition.EQUIP_NULL)
                            continue;
                        if (t_Info.Endure < 1)
                            continue;
                        t_Info.Endure--;
                        if (!ConfigInfo.Instance.NoSave)
                        {
                            //--save db
                            string sql = "update citygeneralequipinfo set Endure=" + t_Info.Endure.ToString()
                            + ", CurrMaxEndure=" + t_Info.CurrMaxEndure.ToString()
                            + " where GeneralName=" + ServerUtility.HTBaseFunc.Expr(t_Info2.Name) + " and EquipUniqueID=" + t_Info.EquipUniqueID.ToString();
                            DbAccessItem.OnFinishAsync onSaveFinish = OnSaveRevampGeneralEquipFinish;
                            // The equipment object rides along as FinishParams[0] so the callback
                            // can name the item if the update fails.
                            DbAccessItem dbAccessItem = new DbAccessItem(sql, onSaveFinish, new object[1] { t_Info }, true);
                            DbAccessPool.MainDbAccess.Push(dbAccessItem);
                        }
                    }
                }
            }

            return t_FightInfo;
        }

        private void OnSaveRevampGeneralEquipFinish(DbAccessItem dbAccessItem)
        {
            // Only failures are logged; the in-memory endurance has already been lowered whether
            // or not the update succeeds.
            GeneralEquipInfo t_EquipInfo = (GeneralEquipInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveRevampGeneralEquip Fail : EquipUniqueID = {0}, EquipName = {1}, EquipEndure={2}.",
                    t_EquipInfo.EquipUniqueID, t_EquipInfo.Goods.GoodsName, t_EquipInfo.Endure);
            }
        }

        private void OnUpdatePVPGeneralInfoFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the PVPGeneralInfo and [1] the joined skill list; both outcomes
            // are logged at Debug level, and the logged values are read at callback time, so they
            // may differ from what was queued.
            PVPGeneralInfo t_pvpGeneralInfo = (PVPGeneralInfo)dbAccessItem.FinishParams[0];
            string t_SkillList = dbAccessItem.FinishParams[1].ToString();
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Debug("OnUpdatePVPGeneralInfoFinish Error: GeneralName={0}, Credit={1}, FightTimes={2}, WinTimes={3}, SkillList={4}",
                    t_pvpGeneralInfo.BaseInfo.Name, t_pvpGeneralInfo.InTowerInfo.Credit, t_pvpGeneralInfo.InTowerInfo.FightTimes,
                    t_pvpGeneralInfo.InTowerInfo.WinTimes, t_SkillList);
            }
            else
            {
                SvLogger.Debug("OnUpdatePVPGeneralInfoFinish Done: GeneralName={0}, Credit={1}, FightTimes={2}, WinTimes={3}, SkillList={4}",
                    t_pvpGeneralInfo.BaseInfo.Name, t_pvpGeneralInfo.InTowerInfo.Credit, t_pvpGeneralInfo.InTowerInfo.FightTimes,
                    t_pvpGeneralInfo.InTowerInfo.WinTimes, t_SkillList);
            }
        }

        /// <summary>
        /// Rolls num1 in 1..10 and num2 in 1..20, since Next excludes its upper bound. Example:
        /// MagicAtt 500 vs MagicRecovery 200 gives 100 after division; levels 60 vs 50 give a gap
        /// of 10; num1 5 and num2 10 add 60, making 160; Interior 300 multiplies by 1.10 for 176.
        /// </summary>
        public int MagicDemageNum(PVPGeneralInfo p_Att, PVPGeneralInfo p_Def)
        {
            Random t_Rdm = FengShenNetwork.Instance._rdm;
            int num1 = t_Rdm.Next(1, 11);
            int num2 = t_Rdm.Next(1, 21);
            int r = p_Att.MagicAtt - p_Def.MagicRecovery;
            if (r < 0)
                r = 0;
            r = r / 3;

            // A transformed general counts as 100 levels higher; a level gap of zero or less is
            // replaced by 1, so the random part always adds something.
            int a = p_Att.BaseInfo.TransformWorkTimes > 0 ? 100 + p_Att.BaseInfo.Level : p_Att.BaseInfo.Level;
            int d = p_Def.BaseInfo.TransformWorkTimes > 0 ? 100 + p_Def.BaseInfo.Level : p_Def.BaseInfo.Level;
            int t_LvC = a - d >0 ? a - d : 1; //由于 p_Def.BaseInfo.Level会大与等于p_Att.BaseInfo.Level，故修正为LvC为负数的情况

            // Interior raises damage by one percent per 30 points, in whole steps, and the product
            // is truncated to an int.
            r = (int)((r + (t_LvC * num1 + num2)) * ((100 + p_Att.BaseInfo.Interior / 30) * 0.01));
            if (r < 0)
                r = 0;
            SvLogger.Debug("MagicDemage LOG: a.MagicAtt={0}, b.MagicDef={1}, a.Level={2}, b.Level={3}, Num1={4}, Num2={5}, a.Interior={6}, Demage={7}; a.ShowName={8}, b.ShowName={9}.",
                p_Att.MagicAtt, p_Def.MagicRecovery, a, d, num1, num2, p_Att.BaseInfo.Interior, r, p_Att.BaseInfo.ShowName, p_Def.BaseInfo.ShowName);
            return r;
        }

        /// <summary>
        /// Rolls num1 in 1..8 and num2 in 1..50. Example: PhysicsAtt 400, MagicAtt 200, both
        /// recoveries 150 give (200 + 50 - 100) / 2 = 75; equal levels give a gap of 1, so num1 4
        /// and num2 20 make 99.
        /// </summary>
        public int PhysicsAttDemageNum(PVPGeneralInfo p_Att, PVPGeneralInfo p_Def)
        {
            Random t_Rdm = FengShenNetwork.Instance._rdm;
            int num1 = t_Rdm.Next(1, 9);
            int num2 = t_Rdm.Next(1, 51);

            int r = 0;
            int t_r = (p_Att.PhysicsAtt / 2 + p_Att.MagicAtt / 4 - (p_Def.PhysicsRecovery + p_Def.MagicRecovery) / 3)/2;

            int a = p_Att.BaseInfo.TransformWorkTimes > 0 ? 100 + p_Att.BaseInfo.Level : p_Att.BaseInfo.Level;
            int d = p_Def.BaseInfo.TransformWorkTimes > 0 ? 100 + p_Def.BaseInfo.Level : p_Def.BaseInfo.Level;
            int t_LvC = a - d>0 ? a - d : 1; //由于 p_Def.BaseInfo.Level会大与等于p_Att.BaseInfo.Level，故修正为LvC为负数的情况

            // When defence outweighs attack only the level and random part remains, so the result
            // is never below 2.
            if(t_r > 0)
                r = t_r + t_LvC * num1 + num2;
            else
                r = t_LvC * num1 + num2;

            SvLogger.Debug("PhysicsDemage LOG: a.Att={0}, a.MagicAtt={1}, d.Def={2}, d.MagicDef={3}, t_r={4}, a.Level={5}, d.Level={6}, Num1={7}, Num2={8}, PhysicsAtt={9}; a.ShowName={10}, d.ShowName={11}.",
                p_Att.PhysicsAtt, p_Att.MagicAtt, p_Def.PhysicsRecovery, p_Def.MagicRecovery, t_r, a, d, num1, num2, r, p_Att.BaseInfo.ShowName, p_Def.BaseInfo.ShowName);
            return r;
        }

        /// <summary>
        /// Online means PlayerManager holds a record for the user; the session ID is 0 whenever
        /// false is returned.
        /// </summary>
        public bool PlayerIsOnLine(int p_userID, out short sessionID)
        {
            PlayerInfo t_PlayerInfo = PlayerManager.Instance.GetPlayer(p_userID);
            if (t_PlayerInfo == null)
            {
                sessionID = 0;
                return false;
            }
            else
            {
                sessionID = t_PlayerInfo.SessionID;
                return true;
            }
        }

        //返回玩家可剩余PVP次数
        public int GetHadPoint(int p_UserID)
        {
            // Offline players get 0; otherwise the remaining count is 10 minus the emperor's
            // PVPFightTimes, with no clamp at zero.
            PlayerInfo t_Player = PlayerManager.Instance.GetPlayer(p_UserID);
            if (t_Player == null)
                return 0;
            return 10 - t_Player.Emperor.PVPFightTimes;
        }

        /*
         * 返回限制后应获得数=被沉迷状态的玩家收益*收益系数
         * limitState：为0，玩家进度正常；为1，按系数减少收益；为2，收益为0。
         * dealNum：需求处理数目
         * */
        private int GetPVPLimitDealNum(int limitState, int dealNum)
        {
            // Only positive amounts are scaled: under the warn state 200 with LimitParam 50
            // becomes 100, under the kill state it becomes 0, and under any other state or for
            // zero and negative amounts the value is returned unchanged.
            int t_DealNum = dealNum;
            if (t_DealNum > 0)//处理获得数目
            {
                if (limitState == (int)EmperorLimitState.EMPEROR_LIMIT_WARN)
                    t_DealNum = (int)(((double)dealNum / 100) * ConfigInfo.Instance.LimitParam);
                else if (limitState == (int)EmperorLimitState.EMPEROR_LIMIT_KILL)
                    t_DealNum = 0;
            }
            return t_DealNum;
        }
    }
}
