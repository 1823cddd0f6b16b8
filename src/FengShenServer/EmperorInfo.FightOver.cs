/*
 * Sets up and ends army fights for an emperor. It builds a defending army for a BuZhou mountain
 * floor and links both sides into a fight, sends a finished fight to the handler for the
 * attacker's task, and handles other armies arriving at a position. It also adds up online time to
 * derive a limit state, and scales numeric amounts by that state. ArmyChallengeBuZhouMountainFloor
 * sets both armies' status and their mutual AdverseArmy references before FightManager.InitFight,
 * and ArmyFightOver clears those references before dispatching. Helpers push a refreshed map field
 * to a player's session and compute a capture rate for a general.
 */
using System;
using System.Text;

using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    //皇帝信息
    public partial class EmperorInfo
    {
        /// <summary>
        /// Assigns fields one by one from targetArmy onto targetArmy2 and returns targetArmy2. City
        /// is cleared rather than copied, and fields not listed here, such as AdverseArmy and
        /// GeneralLeadList, keep targetArmy2's own values.
        /// </summary>
        public ArmyInfo CopytargetArmy(ArmyInfo targetArmy2, ArmyInfo targetArmy)
        {
            targetArmy2.ArmyID = targetArmy.ArmyID;
            targetArmy2.ArriveTime = targetArmy.ArriveTime;
            targetArmy2.City = null;
            targetArmy2.EncampmentTimeSpend = targetArmy.EncampmentTimeSpend;
            targetArmy2.FightOrder = targetArmy.FightOrder;
            targetArmy2.FightResult = targetArmy.FightResult;
            targetArmy2.FigthType = targetArmy.FigthType;
            targetArmy2.Status = targetArmy.Status;
            targetArmy2.TakeResourceList = targetArmy.TakeResourceList;
            targetArmy2.TargetPos = targetArmy.TargetPos;
            targetArmy2.Task = targetArmy.Task;
            targetArmy2.TaskStartTime = targetArmy.TaskStartTime;
            targetArmy2.FrozenCityID = targetArmy.FrozenCityID;
            targetArmy2.GuildTeam = targetArmy.GuildTeam;
            targetArmy2.IsInBuZhouMountainManager = targetArmy.IsInBuZhouMountainManager;
            targetArmy2.LastStatus = targetArmy.LastStatus;
            targetArmy2.MapPos = targetArmy.MapPos;
            targetArmy2.SpeedUp = targetArmy.SpeedUp;
            targetArmy2.TaskTimerID = targetArmy.TaskTimerID;
            targetArmy2.WorkEndTime = targetArmy.WorkEndTime;
            targetArmy2.WorkStartTime = targetArmy.WorkStartTime;
            return targetArmy2;
        }
        //  //部周山，挑战层次
        public ErrInfo ArmyChallengeBuZhouMountainFloor(ArmyInfo army, BuZhouMountainInfo buZhouMountainInfo, BuZhouMountainFloorInfo buZhouMountainFloor, BuZhouMountainExploreInfo buZhouMountainExplore, MapPosInfo mapPos, int userId)
        {
            ErrInfo err = new ErrInfo();
            // A null result means no defending army could be built for this floor. The method then
            // returns error code 1 and leaves army unchanged.
            ArmyInfo targetArmy = buZhouMountainInfo.BuildBuZhouMountainFloorArmy(buZhouMountainFloor.floorID, mapPos,userId);
            if (targetArmy != null)
            {
                // 设置攻击方状态
                army.LastStatus = army.Status;
                // The attacker's previous status is saved in LastStatus before being overwritten
                // with Fight, and its work start is taken from its arrival time.
                army.Status = EnumArmyStatus.Fight;
                army.WorkStartTime = army.ArriveTime;

                // ArmyFightOver checks this flag to send an Explore fight to
                // ArmyChallengerFightOverBybzm instead of ArmyChallengeFightOver.
                army.IsInBuZhouMountainManager = true;
                //设置部队将领状态
                foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
                {
                    generalLead.General.State= EnumGeneralStatus.Fight;
                }
                // 设置被攻击方状态
                targetArmy.LastStatus = targetArmy.Status;
                targetArmy.Status = EnumArmyStatus.Fight;
                targetArmy.WorkStartTime = targetArmy.WorkStartTime;

                // 设置部队相互指针
                army.FigthType = 0;
                // FigthType 0 marks the attacker and 1 the defender. The two AdverseArmy
                // references stay set until ArmyFightOver clears them.
                army.AdverseArmy = targetArmy;
                targetArmy.FigthType = 1;
                targetArmy.AdverseArmy = army;

                // 给攻击方发部队信息
                ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                SvLogger.Debug("ArmyBuZhouMountainFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, MountainID = {5}, FloorID = {6}, TargetArmyID = {7}.",
                    army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y,
                    buZhouMountainInfo.mountainID,  buZhouMountainExplore.ResidenceFloor, targetArmy.ArmyID);

                // Each side goes through InitArmyBeforeFight only after its generals are set to
                // Fight. The attacker's army info is sent to its emperor before either side is
                // initialised.
                InitArmyBeforeFight(army);
                // 设置将领士兵状态
                foreach (ArmyGeneralLeadInfo generalLead in targetArmy.GeneralLeadList.Values)
                {
                    generalLead.General.State = EnumGeneralStatus.Fight;
                }
                InitArmyBeforeFight(targetArmy);
                // 战斗信息初始化
                FightManager.Instance.InitFight(army.City.Emperor.UserID, army, 0, targetArmy);
            }
            else
            {
                // Error path taken when no floor army was built; no status on army has been
                // changed at this point.
                err.ErrCode = 1;
                err.ErrMsg = StringConfig.Instance.GetString("266");
            }
            return err;
        }
        // 保存部队仙境探索结果
        private void OnSaveArmyChallengeElflandFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams must hold the army at index 0 and the explore info at index 1, in that
            // order. Only a failed database result is logged; success does nothing here.
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            ElflandExploreInfo elflandExplore = (ElflandExploreInfo)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != (int)DbErrorCode.DbError_Success)
            {
                SvLogger.Error("SaveArmyElflandExploreInfo Fail : ArmyID = {0}, CityID = {1}, ElflandPos = {2}*{3}, ElflandID = {4}, ExploreFloor = {5}, ErrCode = {6}, ErrMsg = {7}.",
                    army.ArmyID, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, elflandExplore.Elfland.ElflandID, elflandExplore.ExploredFloor,
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        ///// <summary>
        ///// 计算该皇帝是否被限制
        ///// </summary>
        ///// <param name="info"></param>
        ///// <returns>0,未限制;1,限制;2,暂停</returns>
        public int GetLimitState(EmperorInfo info)
        {
            PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer((int)info.UserID);
            // LimitState is reset to 0 first, so every early return below leaves it at 0.
            info.LimitState = 0;
            // No limit is computed when LimitTime2 is zero or negative, or when Age is 18 or more.
            if (ConfigInfo.Instance.LimitTime2 <= 0 || info.Age >= 18)
                return 0;
            DateTime nowTime = DateTime.Now;

            // A LastChangeOnlineTime of 1900-01-01 midnight is treated as never set. Counting
            // starts now with zero accumulated limit time and state 0.
            if (info.LastChangeOnlineTime == Convert.ToDateTime("1900-01-01 00:00:00"))
            {
                info.LastChangeOnlineTime = nowTime;
                info.LimiteOnLineTime = 0;
                return 0;
            }

            // OnlineTimeToday grows by the seconds since the last change when both times fall on
            // the same calendar day. Otherwise it restarts from midnight: at 01:30:15 it becomes
            // (1*60+30)*60+15 = 5415 seconds.
            if (info.LastChangeOnlineTime.Date == nowTime.Date)
            {
                TimeSpan ts = nowTime - info.LastChangeOnlineTime;
                info.OnlineTimeToday += (int)ts.TotalSeconds;
            }
            else
            {
                //如果是前一天下线,从零点累计
                info.OnlineTimeToday = (nowTime.Hour * 60 + nowTime.Minute) * 60 + nowTime.Second;
            }
            TimeSpan ts1 = nowTime - info.LastChangeOnlineTime;
            // LimiteOnLineTime is not reset here and grows by elapsed seconds times NumPlayer. For
            // example, 600 seconds with NumPlayer 2 adds 1200.
            info.LimiteOnLineTime += (int)(ts1.TotalSeconds * info.NumPlayer);
            // Moving LastChangeOnlineTime to now makes the next call count only the time after
            // this one.
            info.LastChangeOnlineTime = nowTime;
            // Below LimitTime1 gives NoLimite, LimitTime1 up to but not including LimitTime2 gives
            // LimitPay, and anything higher gives LimitPlay. The state is both stored on info and
            // returned.
            if (info.LimiteOnLineTime < ConfigInfo.Instance.LimitTime1)
            {
                info.LimitState =(int) LimitUserState.NoLimite;
                return (int)LimitUserState.NoLimite;
            }
            else if (ConfigInfo.Instance.LimitTime1 <= info.LimiteOnLineTime && info.LimiteOnLineTime < ConfigInfo.Instance.LimitTime2)
            {
                info.LimitState = (int)LimitUserState.LimitPay;
                return (int)LimitUserState.LimitPay;
            }
            else
            {
                info.LimitState = (int)LimitUserState.LimitPlay;
                return (int)LimitUserState.LimitPlay;
            }
        }

        /// <summary>
        /// 根据帝国状态取得相乘后的数字 如果状态为2 相乘后为0
        /// </summary>
        /// <param name="limitState"></param>
        /// <param name="dealNum"></param>
        /// <returns></returns>
        private long GetLimitDealNum(int limitState, long dealNum)
        {
            long tempDealNum = dealNum;
            if (limitState == (int)LimitUserState.LimitPay)
            {
                // LimitPay scales the amount by LimitParam as a percentage: dealNum 500 with
                // LimitParam 60 gives 500/100.0*60 = 300, and the cast truncates any fraction.
                // LimitPlay gives 0, and any other state returns dealNum unchanged.
                tempDealNum = (long)((dealNum / 100.0) * ConfigInfo.Instance.LimitParam);
            }
            else if (limitState == (int)LimitUserState.LimitPlay)
            {
                tempDealNum = 0;
            }
            return tempDealNum;
        }
        /// <summary>
        /// Same rules as the long overload for int amounts; the double result is cast back to int.
        /// </summary>
        private int GetLimitDealNum(int limitState, int dealNum)
        {
            int tempDealNum = dealNum;
            if (limitState == (int)LimitUserState.LimitPay)
            {
                tempDealNum = (int)((dealNum / 100.0) * ConfigInfo.Instance.LimitParam);
            }
            else if (limitState == (int)LimitUserState.LimitPlay)
            {
                tempDealNum = 0;
            }
            return tempDealNum;
        }
        /// <summary>
        /// 返回提示信息
        /// </summary>
        /// <param name="limitState"></param>
        /// <returns></returns>
        private string GetLimitReportInfo(int limitState)
        {
            // limitState is not read, so every state gets the same result.
            string tempInfo = "";
            return tempInfo;
        }
        private void OtherArmyArriave(ArmyInfo fromArmy, MapPosInfo targetPos, DateTime dtTime)
        {
            // Handles arrivals at once instead of scheduling timers.
            OtherArmyArriave(fromArmy, targetPos, dtTime, false);
        }
        private void OtherArmyArriave(ArmyInfo fromArmy, MapPosInfo targetPos, DateTime dtTime,bool addtimer)
        {
            // The loop ends when no army is left, when the caller's own army comes up, or when
            // GetNextGoWarArmy returns the same army as the previous pass.
            ArmyInfo lastArmy = null;
            while (true)
            {
                ArmyInfo targetArmy = ArmyManager.Instance.GetNextGoWarArmy(targetPos, dtTime);
                if (targetArmy == null || fromArmy != null && fromArmy.ArmyID==targetArmy.ArmyID || lastArmy != null && lastArmy.ArmyID == targetArmy.ArmyID)
                {
                    break;
                }

                // Each army goes to the arrival method for its task. The method is either called
                // now with arguments 0, 0, -1, or scheduled at dtTime with the timer ID stored on
                // the army. Armies with other tasks are skipped but still become lastArmy.
                if (targetArmy.Task == EnumArmyTask.Rob)
                {
                    if (addtimer)
                    {
                        targetArmy.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(ArmyRobArriave), dtTime, new object[] { targetArmy, dtTime });
                    }
                    else
                    {
                        this.ArmyRobArriave(0, 0, -1, new object[] { targetArmy, dtTime });
                    }
                }
                else if (targetArmy.Task == EnumArmyTask.Occupy)
                {
                    if (addtimer)
                    {
                        targetArmy.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(ArmyOccupyArriave), dtTime, new object[] { targetArmy, dtTime });
                    }
                    else
                    {
                        this.ArmyOccupyArriave(0, 0, -1, new object[] { targetArmy, dtTime });
                    }
                }
                else if (targetArmy.Task == EnumArmyTask.Revolt)
                {
                    if (addtimer)
                    {
                        targetArmy.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(ArmyRevoltArriave), dtTime, new object[] { targetArmy, dtTime });
                    }
                    else
                    {
                        this.ArmyRevoltArriave(0, 0, -1, new object[] { targetArmy, dtTime });
                    }
                }

                lastArmy = targetArmy;
 
                // With addtimer, one army is handled per call. Otherwise the loop goes on until an
                // army is in Fight status after its handler, and no further arrival is handled in
                // this call.
                if (targetArmy.Status == EnumArmyStatus.Fight||addtimer)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// 强制刷新 玩家视野内一块地图信息
        /// </summary>
        /// <param name="userID">玩家ID</param>
        /// <param name="field">被查看的地图位置</param>
        public void RefreshMapFieldToPlayer(int userID, MapFieldInfo field)
        {
            // Nothing is sent if no player is found for userID.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(userID);

            if (player != null)
            {
                RefreshMapFieldToPlayer(player,field);
            }
        }
        /// <summary>
        /// 强制刷新 玩家视野内一块地图信息
        /// </summary>
        /// <param name="player">玩家</param>
        /// <param name="field">被查看的地图位置</param>
        public void RefreshMapFieldToPlayer(PlayerInfo player, MapFieldInfo field)
        {
            // The field is converted for this player's emperor, so the message depends on who is
            // viewing. It is then sent to that player's session.
            byte[] pro = FengShenProtocolServer.MapCallback.SendCallback.OnRefreshMapField(FengShenNetwork.Instance.ConvertMapFieldInfo(field, player.Emperor));
            FengShenNetwork.Instance.SvSendMsg(player.SessionID, pro);  
        }
        private int GetCaptiveRate(GeneralInfo general, ArmyInfo srcArmy, ArmyInfo tgtArmy)
        {
            // Only generals with Devotion below 30 can be captured. The result is 0 if tgtArmy has
            // no City or an NPC emperor. It is the general's own CaptiveRate if srcArmy has no
            // City or an NPC emperor. Otherwise it is the configured RateToCaptiveUserGeneral.
            if (general.Devotion < 30)
            {
                if (tgtArmy.City==null || tgtArmy.City.Emperor.IsNPC==true)
                    return 0;
                if (srcArmy.City==null || srcArmy.City.Emperor.IsNPC==true)
                    return general.CaptiveRate;
                return ConfigInfo.Instance.RateToCaptiveUserGeneral;
            }
            return 0;
        }

  

        public void ArmyFightOver(ArmyInfo army, ArmyInfo targetArmy, string fightReport)
        {
            // Both references set when the fight began are cleared before dispatch, so the task
            // handlers receive unlinked armies.
            army.AdverseArmy = null;
            targetArmy.AdverseArmy = null;

            // Routing uses only the attacker's Task. A task outside these four ends with just the
            // references cleared.
            if (army.Task == EnumArmyTask.Rob)
                this.ArmyRobFightOver(army, targetArmy, fightReport);
            else
            if (army.Task == EnumArmyTask.Occupy)
                this.ArmyOccupyFightOver(army, targetArmy, fightReport);
            else
            if (army.Task == EnumArmyTask.Revolt)
                this.ArmyRevoltFightOver(army, targetArmy, fightReport);
            else
            if (army.Task == EnumArmyTask.Explore)
            {
                // An Explore fight goes to the BuZhou mountain handler when either side carries
                // the flag set in ArmyChallengeBuZhouMountainFloor.
                if(army.IsInBuZhouMountainManager || targetArmy.IsInBuZhouMountainManager)
                {
                    ArmyChallengerFightOverBybzm(army, targetArmy, fightReport); }
                else
                {
                    ArmyChallengeFightOver(army, targetArmy, fightReport);
                }
            }
        }
    }
}
