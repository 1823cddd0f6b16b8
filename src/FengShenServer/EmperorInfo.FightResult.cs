/*
 * Handles what follows an army fight for an emperor. It computes experience for killed soldiers
 * and generals, writes a fight record for each side to the stats store, and pushes refreshed
 * emperor and city data to an online player. It also schedules the timer that ends a field
 * exploration. RecordFightResultInfo always builds the attacker's record, and builds a defender's
 * record only when a target emperor exists; both count losses through CountedSoldier.
 * AddArmyExploreFieldTimer either registers ArmyExploreFieldFinish on the sorted timer and queues
 * two database updates, or calls that finish handler at once.
 */
using System;
using System.Collections;

using FengShenProtocolServer;

using FengShenServer.Game;
using ServerUtility;
using ArmyCallback = FengShenProtocolServer.ArmyCallback;


namespace FengShenServer {
    public partial class EmperorInfo {

        /// <summary>
        /// The soldier a general's losses are counted by: his lead soldier, or for a general
        /// without one a placeholder of population 1, so each of its losses counts as one.
        /// </summary>
        private static SoldierInfo CountedSoldier(GeneralInfo general) {
            SoldierInfo soldier = general.LeadSoldier;
            // A new placeholder is built on each call, so no two generals without a lead soldier
            // share one object.
            if(soldier == null) {
                soldier = new SoldierInfo();
                soldier.SoldierID = 1001;
                soldier.Population = 1;
            }
            return soldier;
        }

        private void OnSaveArmyChallengeFightFinish(DbAccessItem dbAccessItem) {
            // FinishParams is read by position: index 0 is the army that fought and index 1 is its
            // target, the order the queued item must supply.
            ArmyInfo lastArmy = (ArmyInfo)dbAccessItem.FinishParams[0];
            ArmyInfo targetArmy = (ArmyInfo)dbAccessItem.FinishParams[1];
            
			// A failed save is only logged; nothing is retried or rolled back here.
			if(dbAccessItem.Result.ErrCode != 0) {
                SvLogger.Error("SaveArmyChallengeFight Fail : ArmyID = {0}, CityID = {1}, FuncID = {2}, TargetField = {3}*{4}, ErrCode = {5}, ErrMsg = {6}.", lastArmy.ArmyID, lastArmy.City.CityID, dbAccessItem.ID, lastArmy.TargetPos.X, lastArmy.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        private void RefreshEmperorAndCityInfoAfterFightToClient(EmperorInfo emperor, PlayerCityInfo city) {
            if(emperor == null)
                return;

            // The player is looked up by the emperor's user id; an emperor with no player found
            // gets no message.
            PlayerInfo attack = PlayerManager.Instance.GetPlayer(emperor.UserID);
            if(attack != null)
                RefreshEmperorAndCityInfoAfterFightToClient(attack, city);
        }

        public void RefreshEmperorAndCityInfoAfterFightToClient(PlayerInfo player, PlayerCityInfo city) {
            if(player == null || city == null)
                return;

            // The emperor data sent is the city's own emperor, and both it and the city go out
            // together in a single message to the player's session.
            PtEmperorInfo emperorInfo = FengShenNetwork.Instance.ConvertEmperorInfo(city.Emperor);
            PtCityInfo cityInfo = FengShenNetwork.Instance.ConvertCityInfo(city);
            FengShenNetwork.Instance.SvSendMsg(player.SessionID, ArmyCallback.SendCallback.RefreshEmperorAndCityInfoAfterFight(emperorInfo, cityInfo));
        }

        /// <summary>
        /// The base experience depends on the kind of target. NPC kills use integer math,
        /// experience * killNum * 10 / 4 (2.5x, truncated); other kills use 3.75x, truncated. For
        /// example, experience 3 with 5 kills gives 150 / 4 = 37 for an NPC and (int)56.25 = 56
        /// otherwise.
        /// </summary>
        public long CalcKillSoldierExp(SoldierInfo soldier, int killNum, bool isNPC, bool isMultipleExp, double multiple, EmperorInfo emp) {
            SvLogger.Debug("CalcKillSoldierExp Record Begin: soldierName = {0}, soldierExperience = {1}, killNum = {2}, isNPC = {3}, isMultipleExp = {4}, multiple = {5}.", soldier.Name, soldier.Experience, killNum, isNPC, isMultipleExp, multiple);

            int exp = 0;
            if(isNPC) {
                exp = soldier.Experience * killNum * 10 / 4;
            } else {
                exp = (int)(soldier.Experience * killNum * 3.75);
            }
            SvLogger.Debug("CalcKillSoldierExp Record Step1: soldierName = {0}, Exp = {1}.", soldier.Name, exp);

            // When the passed emperor has a nonzero LimitState, GetLimitDealNum's value for the
            // base exp is returned at once, skipping the multiple and every bonus below.
            if(emp != null && emp.LimitState != 0) {
                int limitState = emp.LimitState;
                return emp.GetLimitDealNum(limitState, exp);
            }

            if(isMultipleExp) {
                // The multiple is applied before the bonuses, so each later percentage compounds
                // on the multiplied value.
                exp = (int)(exp * multiple);
            }
            SvLogger.Debug("CalcKillSoldierExp Record Step2: soldierName = {0}, Exp = {1}.", soldier.Name, exp);

            int vipAddRate = 0;
            // Each rate is a whole percent added with integer division, one after another, so they
            // compound. For example, 100 with rates 10 then 20 becomes 110, then 132. vipAddRate
            // is overwritten each time, so the final log shows only the PVP rate.
            vipAddRate = GetCumulateEffect_VipAdd((int)eFuncVipType.BattleEXP, 1);
            exp += exp * vipAddRate / 100;

            vipAddRate = GetCumulateEffect_VipAdd((int)eFuncVipType.BattleEXPAll, 1);
            exp += exp * vipAddRate / 100;

            vipAddRate = this.GetCumulateEffect_PVPAdd((int)eFuncVipType.BattleEXP);
            exp += exp * vipAddRate / 100;

            // A league rank of Knight or higher adds 10% times the league buff rate, truncated to
            // int.
            if(this.GetLeaguelevel() >= (int)eLeagueJobList.Knight) {
                exp += (int)(exp * 0.1 * this.GetEmperorLeagueBuffRate());
            }


            // This bonus uses the guild of the passed emperor, not of this one. It adds 10% per
            // strong point that guild owns; 3 points on 200 exp add 60.
            if(emp != null) {
                Guild emperorGuild = GuildTable.Instance.GetGuild(emp.League);
                if(emperorGuild != null) {
                    int citypointNum = StrongPointManager.Instance.GetGuildOwnerPointList(emperorGuild.Id).Count;
                    exp += (int)(exp * citypointNum * 0.1);
                }
            }


            // Only the ExpBuff entry counts. The loop breaks on the first matching key whether or
            // not the buff has expired, and an expired buff adds nothing. BuffEffectValue is taken
            // as a whole percent.
            if(ElohimBuffList.Count > 0) {
                foreach(int key in ElohimBuffList.Keys) {
                    if(key == (int)FriendlyDegreeCategory.ExpBuff) {
                        GuildElohimBuff buff = (GuildElohimBuff)ElohimBuffList[key];
                        DateTime now = DateTime.Now;
                        DateTime endTime = buff.ExpireTime;
                        if(now < endTime) {
                            int value = Convert.ToInt32(((GuildElohimBuff)ElohimBuffList[key]).BuffEffectValue);
                            exp += exp * value / 100;
                        }
                        break;
                    }
                }
            }


            SvLogger.Debug("CalcKillSoldierExp Record End: soldierName = {0}, vipAddRate = {1}, Exp = {2}.", soldier.Name, vipAddRate, exp);

            return exp;
        }

        /// <summary>
        /// 计算击杀武将后获得的经验
        /// </summary>
        private int CalcKillGeneralExp(int killGeneralLevel) {
            // Grows with the square of the level: level 5 gives 250 and level 10 gives 1000.
            return killGeneralLevel * killGeneralLevel * 10;
        }

        #region 记录战斗信息

        /// <summary>
        /// The attacker's record type and level come from one of three cases. With a target
        /// emperor, the type is Emperor and the level is a reason picked by fightFor. With
        /// bAdvField, the type is AdvField with the Rob reason, and kills are counted from the
        /// target army's losses. Otherwise the type is ElflandArmy with the explore residence floor
        /// at the target position, or Field with the map field's level.
        /// </summary>
        private void RecordFightResultInfo(ArmyInfo army, ArmyInfo targetArmy, EmperorInfo targetEmperor, eFightFor fightFor, ArrayList falldownGoodsList, bool bAdvField) {
            EmperorInfo attack = army.City.Emperor;
            if(attack == null)
                return;

            FightRecordInfo armyFightRecord = null;
            FightRecordInfo targetArmyFightRecord = null;
            bool bTarget = false;

            if(army != null && attack != null) {
                armyFightRecord = new FightRecordInfo();
                armyFightRecord.userID = attack.UserID;
                int fightType = 0;
                int level = 0;
                if(targetEmperor != null) {
                    bTarget = true;
                    fightType = (int)eFREmperorType.Emperor;
                    switch(fightFor) {
                        case eFightFor.Rob:
                            level = (int)eFRReasonType.Rob;
                            break;
                        case eFightFor.Occupy:
                            level = (int)eFRReasonType.Occupy;
                            break;
                        case eFightFor.Revolt:
                            level = (int)eFRReasonType.Revolt;
                            break;
                        case eFightFor.Point:
                            level = (int)eFRReasonType.Point;
                            break;
                        default:
                            // An unhandled fightFor is stored as level -1 and logged, and the
                            // record is still saved.
                            level = -1;
                            SvLogger.Debug("RecordFightResultInfo Error : UserID = {0}, fightFor = -1.", armyFightRecord.userID);
                            break;
                    }
                }
                else if(bAdvField) {
                    fightType = (int)eFREmperorType.AdvField;
                    level = (int)eFRReasonType.Rob;

                    // Only this case fills KillNum. It weights each loss by population, so 40
                    // losses at population 2 add 80, while killsList records 40 as
                    // "soldierID=40;".
                    foreach(ArmyGeneralLeadInfo generalLead in targetArmy.GeneralLeadList.Values) {
                        if(generalLead.General != null) {
                            SoldierInfo soldier = CountedSoldier(generalLead.General);

                            armyFightRecord.KillNum += (generalLead.LossNum * soldier.Population);
                            armyFightRecord.killsList += string.Format("{0}={1};", soldier.SoldierID, generalLead.LossNum);
                        }
                    }
                }
                else {
                    ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(army.TargetPos);
                    if(elfland != null) {
                        ElflandExploreInfo elflandExplore = army.City.Emperor.GetElflandExplore(elfland.ElflandID);
                        fightType = (int)eFREmperorType.ElflandArmy;
                        level = elflandExplore.ResidenceFloor;
                    }
                    else {
                        MapFieldInfo mapField = MapManager.Instance.GetField(army.TargetPos);
                        fightType = (int)eFREmperorType.Field;
                        level = mapField.Level;
                    }
                }
                armyFightRecord.fightType = fightType;
                armyFightRecord.level = level;
                armyFightRecord.beKillNum = 0;
                // beKillNum is this army's own losses, weighted the same way. Its pairs are
                // appended to killsList, after the target's pairs in the AdvField case.
                foreach(ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values) {
                    if(generalLead.General != null) {
                        SoldierInfo soldier = CountedSoldier(generalLead.General);
                        armyFightRecord.beKillNum += (generalLead.LossNum * soldier.Population);
                        armyFightRecord.killsList += string.Format("{0}={1};", soldier.SoldierID, generalLead.LossNum);
                    }
                }
                armyFightRecord.result = army.FightResult;

                armyFightRecord.GoodsList = "";
                // Dropped goods are written as "goodsID=num;" pairs; with no drops the list stays
                // an empty string.
                if(falldownGoodsList != null && falldownGoodsList.Count > 0) {
                    PlayerBagGoodsInfo bagGoods = null;
                    for(int i = 0; i < falldownGoodsList.Count; i++) {
                        bagGoods = (PlayerBagGoodsInfo)falldownGoodsList[i];
                        armyFightRecord.GoodsList += string.Format("{0}={1};", bagGoods.GoodsID, bagGoods.Num);
                    }
                }
                armyFightRecord.recordTime = DateTime.Now;
                StatDataAccess.Instance.UpdateFightRecord(armyFightRecord);
            }

            // A defender record is written only when a target emperor was present and a target
            // army is given. Its reasons are the Be* counterparts, except Point, which uses the
            // same reason for both sides.
            if(bTarget && targetArmy != null && targetEmperor != null) {
                targetArmyFightRecord = new FightRecordInfo();
                targetArmyFightRecord.userID = targetEmperor.UserID;
                int fightType = (int)eFREmperorType.Emperor;
                int level = 0;
                switch(fightFor) {
                    case eFightFor.Rob:
                        level = (int)eFRReasonType.BeRob;
                        break;
                    case eFightFor.Occupy:
                        level = (int)eFRReasonType.BeOccupy;
                        break;
                    case eFightFor.Revolt:
                        level = (int)eFRReasonType.BeRevolt;
                        break;
                    case eFightFor.Point:
                        level = (int)eFRReasonType.Point;
                        break;
                    default:
                        level = -1;
                        SvLogger.Debug("RecordFightResultInfo Error : UserID = {0}, fightFor = -1.", armyFightRecord.userID);
                        break;
                }
                targetArmyFightRecord.fightType = fightType;
                targetArmyFightRecord.level = level;
                targetArmyFightRecord.beKillNum = 0;
                foreach(ArmyGeneralLeadInfo generalLead in targetArmy.GeneralLeadList.Values) {
                    if(generalLead.General != null) {
                        SoldierInfo soldier = CountedSoldier(generalLead.General);
                        targetArmyFightRecord.beKillNum += (generalLead.LossNum * soldier.Population);
                        targetArmyFightRecord.killsList += string.Format("{0}={1};", soldier.SoldierID, generalLead.LossNum);
                    }
                }
                targetArmyFightRecord.result = targetArmy.FightResult;

                // The defender's record never lists goods.
                targetArmyFightRecord.GoodsList = "";
                targetArmyFightRecord.recordTime = DateTime.Now;
                StatDataAccess.Instance.UpdateFightRecord(targetArmyFightRecord);
            }

        }


        #endregion

        /// <summary>
        /// Returns the timer id when a timer is scheduled and -1 in all other cases. These include
        /// a missing field, a field not owned by one of the emperor's cities, a wrong army status,
        /// a failed timer registration and the immediate-finish path.
        /// </summary>
        public long AddArmyExploreFieldTimer(ArmyInfo army, bool canImmediateFinish) {
            SvLogger.Debug("AddArmyExploreFieldTimer Start.");

            MapFieldInfo mapField = MapManager.Instance.GetField(army.TargetPos);
            if(mapField == null)
            {
                SvLogger.Error("AddArmyExploreFieldTimer Error: mapFieldInfo == null: UserID = {0}, targetPosX = {1}, targetPosY = {2}.",
                                army.City.Emperor.UserID, army.TargetPos.X, army.TargetPos.Y);
                return -1;
            }

			// The field's CityID must name one of this army's emperor's cities; otherwise nothing
			// is scheduled.
			PlayerCityInfo mapFieldCity = army.City.Emperor.GetCity(mapField.CityID);
            if (mapFieldCity != null)
            {
                TimeSpan span = army.WorkEndTime - army.WorkStartTime;
                // TotalHours is the whole span in hours, truncated. A span of 2h30m gives 2, and
                // one of 26h gives 26.
                int gatherTime = (int)span.TotalHours;

                if (army.Status == EnumArmyStatus.ExploreField)
                {
                    // A timer is scheduled when the work end time is still ahead of the server
                    // clock, or when immediate finish is not allowed, even if that time has
                    // passed. Otherwise the finish handler runs now.
                    if (army.WorkEndTime > FengShenNetwork.Instance.GetTime(0) || !canImmediateFinish)
                    {
                        // The parameter array order (field city, whole gather hours, army) is the
                        // same one the immediate path below builds, since both feed the same
                        // handler.
                        army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(ArmyExploreFieldFinish, army.WorkEndTime, new object[] { mapFieldCity, gatherTime, army });
                        // The client refresh and both database writes happen only after the timer
                        // was registered; a -1 id is returned without them.
                        if (army.TaskTimerID != -1) {
                            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);

                            RefreshMapFieldToPlayer(army.City.Emperor.UserID, mapField);
                            SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.",army.City.Emperor.UserID, army.TargetPos.X, army.TargetPos.Y);

                            ArrayList dbAccessList = new ArrayList();
                            // The field row is found by owning city and target position and stores
                            // the start time and the whole-hour hold time. The timestamp format is
                            // yyyy-MM-dd HH:mm:ss.
                            string sql = string.Format("update cityfieldinfo set GatherStatus = 2, GatherStartTime = '{0}', GatherHoldTime = {1} where CityID = {2} and PosX = {3} and PosY = {4}",
                                army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"), gatherTime, mapFieldCity.CityID, army.TargetPos.X, army.TargetPos.Y);
                            DbAccessItem dbItemOneForMapField = new DbAccessItem(sql, OnUpdateFieldStatesFinish, new object[] { mapFieldCity, army });
                            dbAccessList.Add(dbItemOneForMapField);
                            // One item was just added, so this push always happens.
                            if (dbAccessList.Count > 0)
                                DbAccessPool.MainDbAccess.Push(dbAccessList);

                            dbAccessList = new ArrayList();
                            // The army row is updated in its own list with its own completion
                            // callback, found by the army's city and target position.
                            sql = string.Format("update armyinfo set `Status` = 6, WorkStartTime = '{3}', WorkEndTime = '{4}' where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}", army.City.CityID, army.TargetPos.X, army.TargetPos.Y, army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"), army.WorkEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                            DbAccessItem dbItemOne = new DbAccessItem(sql, OnUpdateArmyStatesFinish, new object[] { army, army.TargetPos });
                            dbAccessList.Add(dbItemOne);
                            if (dbAccessList.Count > 0) {
                                DbAccessPool.MainDbAccess.Push(dbAccessList);
                            }
                        }
                        return army.TaskTimerID;
                    }
                    else{
                        // The zero and -1 values stand in for a timer's arguments. This path sends
                        // no client notice and writes no rows here, and the method then returns
                        // -1.
                        ArmyExploreFieldFinish(0, 0, -1, new object[] { mapFieldCity, gatherTime, army });
                    }
                }
                else {

                    // A status other than ExploreField is only logged at debug level; no timer or
                    // write follows.
                    SvLogger.Debug("AddArmyExploreFieldTimer Error: army.Status != EnumArmyStatus.ExploreField: UserID = {0}; ArmyCityID = {1}; FieldCityID = {2}; FieldPosX = {3}; FieldPosY = {4}.",
                                           army.City.Emperor.UserID, army.City.CityID, mapField.CityID, army.TargetPos.X, army.TargetPos.Y);
                    
                }
            }
            else
                SvLogger.Debug("AddArmyExploreFieldTimer Error: the field not belong to city: UserID = {0}; ArmyCityID = {1}; FieldCityID = {2}; FieldCityID = {3}; FieldCityID = {4}.",
                                           army.City.Emperor.UserID, army.City.CityID, mapField.CityID, army.TargetPos.X, army.TargetPos.Y);

            return -1;
        }
    }
}
