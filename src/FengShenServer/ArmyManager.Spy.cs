/*
 * Decides whether an army may march to its target field for its task, works out march times, and
 * runs the spy-send and recall flows that depend on them. ArmySpyDeal builds a spy army with
 * CreateSpyArmy, which times the trip with CalcArmyGoWarTimeSpend. It then runs the ordered rule
 * chain in CheckArmyGoWarTarget and charges the cost from CalcArmySpyResourceExpend. Next it
 * registers the army, queues its rows through SaveArmyInfoAsyncDeal and starts a timer; any
 * failure after charging goes through ArmySpyErrDeal, which refunds and dismisses the army.
 * ArmyCallbackDeal turns a marching army around, and GetSoldierBlearNum looks a count up in a
 * tiered config string.
 */
using System;
using System.Collections;
using System.Data;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class ArmyManager
    {
        /// <summary>
        /// Runs a fixed sequence of checks and returns the first failure it finds, so a field that
        /// matches several rules reports only the earliest one. An ErrInfo left as constructed
        /// means the march is allowed; ArmySpyDeal treats ErrCode 0 as success. When arriave is
        /// true, two groups of checks are skipped: the operate-record cooldown and the target
        /// emperor's New/Peace/Vacation checks.
        /// </summary>
        public ErrInfo CheckArmyGoWarTarget(ArmyInfo army, bool arriave)
        {
            ErrInfo info = new ErrInfo();
            // Every later rule reads the field, so a missing field must end the check here.
            MapFieldInfo field = MapManager.Instance.GetField(army.TargetPos);
            if (field == null)
            {
                info.ErrCode = 102;
                info.ErrMsg = StringConfig.Instance.GetString("55");// 指定的地形不存在.
                return info;
            }

            // The emperor stays null when no emperor is found for OwnerID, for example on an
            // unowned field, and the city is only resolved when an emperor exists. Checks further
            // down guard on both being non-null.
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
            PlayerCityInfo city = null;
            if (emperor != null)
                city = emperor.GetCity(field.CityID);

            // A non-null entry from AdvFieldManager limits the army to Spy or Rob further down,
            // unless the field is elfland or has a PointID.
            AdvFieldInfo advField = AdvFieldManager.Instance.GetAdvFieldInfo(field.MapPos);

            if (army.GeneralLeadList != null)
            {
                // Up to five generals are allowed; a sixth fails with code 103.
                if (army.GeneralLeadList.Count > 5)
                {
                    info.ErrCode = 103;
                    info.ErrMsg = StringConfig.Instance.GetString("56");// 军队超过了最大将军数.
                    return info;
                }

                // This applies only to a Dispatch from the emperor's main city onto a city field
                // the same emperor owns. In that case any leading general whose name starts with
                // "_" blocks the march.
                if (army.Task == EnumArmyTask.Dispatch && field.HasBuildCity && army.City.IsMainCity && field.OwnerID == army.City.Emperor.UserID)
                {
                    foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
                    {
                        if (leadInfo.General != null && leadInfo.General.Name.StartsWith("_"))
                        {
                            info.ErrCode = 103;
                            info.ErrMsg = StringConfig.Instance.GetString("57");// 当前处于先锋状态的武将无法到达自己的城池.
                            return info;
                        }
                    }
                }
            }

            // The cooldown applies to Rob, Spy and Occupy everywhere, and to Transit or Dispatch
            // only when the target is not the sender's own field. It is skipped when the army is
            // arriving.
            if (!arriave && (army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Spy || army.Task == EnumArmyTask.Occupy || ((army.Task == EnumArmyTask.Transit || army.Task == EnumArmyTask.Dispatch) && field.OwnerID != army.City.Emperor.UserID)))
            {//【判断有没有使用特殊道具对目标准备推进】

                // If goods 4909 is missing, the hold length stays 0 hours. The check then fails
                // only if the operate record's time lies in the future.
                int holdEnslaveRemoveTime = 0;
                GoodsInfo goods = GoodsManager.Instance.GetGoods(4909);
                if (goods != null)
                    holdEnslaveRemoveTime = HTBaseFunc.StringToInt32("0" + goods.Data2);

                // The cooldown record is looked up per emperor, with a key built from
                // "AdvanceMoveCity-" and the sending city's ID.
                OperateInfo operate = OperateManager.Instance.GetOperate(army.City.Emperor.UserID, "AdvanceMoveCity-" + army.City.CityID.ToString());

                // Example: OperateTime 10:00 with a 3-hour hold blocks the march until 13:00; at
                // 11:30 the message shows 1.5 hours remaining.
                if (operate != null && operate.OperateTime.AddHours(holdEnslaveRemoveTime) > FengShenNetwork.Instance.GetTime(0))
                {
                    info.ErrCode = 104;
                    info.ErrMsg = string.Format(StringConfig.Instance.GetString("58"), holdEnslaveRemoveTime.ToString(), FengShenNetwork.Instance.GetTimeSpendLogStr(TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds((long)(operate.OperateTime.AddHours(holdEnslaveRemoveTime) - FengShenNetwork.Instance.GetTime(0)).TotalMilliseconds)));
                    return info;
                }
            }

            #region 主城保护时间
            if (army.City != null)
            {
                // This is the sending army's own city: if its CityType is above 0 and its TakeTime
                // is under 2 hours old, it cannot send Spy, Rob or Occupy to a field with an
                // owning emperor. Example: taken at 14:00 and checked at 15:15 reports 45 minutes
                // left.
                if (army.City.CityType > 0 && army.City.TakeTime.AddHours(2) > FengShenNetwork.Instance.GetTime(0) &&(army.Task == EnumArmyTask.Spy || army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy) && emperor !=null)
                {
                    info.ErrCode = 122;
                    info.ErrMsg = string.Format(StringConfig.Instance.GetString("1100"),FengShenNetwork.Instance.GetTimeSpendLogStr(TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds((long)(army.City.TakeTime.AddHours(2) - FengShenNetwork.Instance.GetTime(0)).TotalMilliseconds)));
                    return info;
                }
            }
            #endregion

            // Elfland fields accept only Explore, and each emperor may have only one Explore army
            // per target position.
            if (field.ElflandID > 0)
            {
                // to 精灵族领地
                if (army.Task != EnumArmyTask.Explore)
                {
                    info.ErrCode = 105;
                    info.ErrMsg = StringConfig.Instance.GetString("59");// 地形不允许使用指定的行军任务.
                    return info;
                }

                ArmyInfo exploreArmy = GetArmyExploreElfland(army.TargetPos, army.City.Emperor.UserID);
                // The army's own ID is excluded, so checking an army that is already registered
                // does not count that army against itself.
                if (exploreArmy != null && exploreArmy.ArmyID != army.ArmyID)
                {
                    info.ErrCode = 110;
                    info.ErrMsg = StringConfig.Instance.GetString("60");// 该地形已经存在讨伐军.
                    return info;
                }
            }
            else
            {
                // to 中原地区
                if (army.Task == EnumArmyTask.Explore && !field.bMountain && !army.IsInBuZhouMountainManager)
                {
                    info.ErrCode = 105;
                    info.ErrMsg = StringConfig.Instance.GetString("61");// 地形不允许使用指定的行军任务.
                    return info;
                }
                // From here an else-if chain picks exactly one rule set: PointID fields first,
                // then AdvFieldManager fields, then Revolt, unowned, own and foreign fields.
                if (field.PointID > 0)
                {//得到该宝物的拥有者ID
                    if (army.Task != EnumArmyTask.Spy)
                    {
                        info.ErrCode = 105;
                        info.ErrMsg = StringConfig.Instance.GetString("2001"); // to 任命帝王地形只允许侦查
                        return info;
                    }
                }
                else
                    if (advField != null)
                    {
                        // Tasks other than Spy and Rob are rejected, and the message includes the
                        // field's AdvFieldName.
                        if (army.Task != EnumArmyTask.Spy && army.Task != EnumArmyTask.Rob)
                        {
                            info.ErrCode = 105;
                            info.ErrMsg = String.Format(StringConfig.Instance.GetString("2117"), advField.AdvFieldName); // to 这里是XX.
                            return info;
                        }
                    }
                    else
                        if (army.Task == EnumArmyTask.Revolt)
                        {
                            // Revolt may only target the field of the army's own city, and that
                            // field must hold a city.
                            if (!field.HasBuildCity || army.City.CityID != field.CityID)
                            {
                                info.ErrCode = 105;
                                info.ErrMsg = StringConfig.Instance.GetString("62");// 地形不允许使用指定的行军任务.
                                return info;
                            }

                            // Only one revolt army per emperor is allowed at the city's position;
                            // the army being checked is ignored by ID.
                            ArmyInfo revoltArmy = GetArmyRevolt(army.City.Position, army.City.Emperor.UserID);
                            if (revoltArmy != null && revoltArmy.ArmyID != army.ArmyID)
                            {
                                info.ErrCode = 111;
                                info.ErrMsg = StringConfig.Instance.GetString("63");// 该地形已经存在独立军.
                                return info;
                            }
                        }
                        else
                            if (field.OwnerID == 0)
                            {
                                // On an unowned field only Dispatch, Transit and Translate are
                                // refused; every other task falls through to the later checks.
                                if (army.Task == EnumArmyTask.Dispatch)
                                {
                                    info.ErrCode = 105;
                                    info.ErrMsg = StringConfig.Instance.GetString("64");// 无主的地形无法驻军.
                                    return info;
                                }

                                if (army.Task == EnumArmyTask.Transit)
                                {
                                    info.ErrCode = 105;
                                    info.ErrMsg = StringConfig.Instance.GetString("65");// 无主的地形无法转移.
                                    return info;
                                }

                                if (army.Task == EnumArmyTask.Translate)
                                {
                                    info.ErrCode = 105;
                                    info.ErrMsg = StringConfig.Instance.GetString("66");// 无主的地形无法转驻他城.
                                    return info;
                                }
                            }
                            else
                                if (field.OwnerID == army.City.Emperor.UserID)
                                {
                                    #region 自己的势力范围
                                    // On the sender's own territory Spy, Rob and Occupy are all
                                    // refused. Transit, Translate and Dispatch get separate city
                                    // checks below.
                                    if (army.Task == EnumArmyTask.Spy)
                                    {
                                        info.ErrCode = 105;
                                        info.ErrMsg = StringConfig.Instance.GetString("67");// 己方地形无法派遣侦察.
                                        return info;
                                    }

                                    if (army.Task == EnumArmyTask.Rob)
                                    {
                                        info.ErrCode = 105;
                                        info.ErrMsg = StringConfig.Instance.GetString("68");// 己方地形无法派遣掠夺军.
                                        return info;
                                    }

                                    if (army.Task == EnumArmyTask.Occupy)
                                    {
                                        info.ErrCode = 105;
                                        info.ErrMsg = StringConfig.Instance.GetString("69");// 己方地形无法派遣占领军.
                                        return info;
                                    }

                                    if (army.Task == EnumArmyTask.Transit)
                                    {
                                        // Transit needs a city on the target field, and that city
                                        // must differ from the army's own city.
                                        if (!field.HasBuildCity)
                                        {
                                            info.ErrCode = 105;
                                            info.ErrMsg = StringConfig.Instance.GetString("65");// 无主的地形无法转移.
                                            return info;
                                        }

                                        if (field.CityID == army.City.CityID)
                                        {
                                            info.ErrCode = 105;
                                            info.ErrMsg = StringConfig.Instance.GetString("70");// 当前城池无法转移.
                                            return info;
                                        }
                                    }
                                    else
                                        if (army.Task == EnumArmyTask.Translate)
                                        {
                                            // Translate follows the same two rules as Transit: the
                                            // target must hold a city, and it must not be the
                                            // army's own city.
                                            if (!field.HasBuildCity)
                                            {
                                                info.ErrCode = 105;
                                                info.ErrMsg = StringConfig.Instance.GetString("66");// 无主的地形无法转驻他城.
                                                return info;
                                            }

                                            if (field.CityID == army.City.CityID)
                                            {
                                                info.ErrCode = 105;
                                                info.ErrMsg = StringConfig.Instance.GetString("71");
                                                return info;
                                            }
                                        }
                                        else
                                            if (army.Task == EnumArmyTask.Dispatch)
                                            {
                                                // Dispatch is refused only when the target is the
                                                // army's own city; a Dispatch to an own field
                                                // without a city passes.
                                                if (field.HasBuildCity && field.CityID == army.City.CityID)
                                                {
                                                    info.ErrCode = 105;
                                                    info.ErrMsg = StringConfig.Instance.GetString("72");// 当前城池无法驻守.
                                                    return info;
                                                }
                                            }
                                    #endregion
                                }
                                else
                                {
                                    #region 地方地盘
                                    // Foreign-field rules run only when the owner's emperor record
                                    // was found; with a null emperor none of them apply.
                                    if (emperor != null)
                                    {
                                        // just 盟友的势力范围
                                        if (((emperor.League == army.City.Emperor.League) && (army.City.Emperor.League != ""))
                                            || Singleton<GuildTable>.Instance.IsFriend(army.City.Emperor.UserID, emperor.UserID)
                                        )
                                        {
                                            if (army.Task == EnumArmyTask.Spy || army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy)
                                            {
                                                info.ErrCode = 105;
                                                info.ErrMsg = StringConfig.Instance.GetString("73");// 盟友地形无法执行此任务.
                                                return info;
                                            }

                                            if (army.Task == EnumArmyTask.Translate)
                                            {
                                                info.ErrCode = 105;
                                                info.ErrMsg = StringConfig.Instance.GetString("74");// 盟友大地形无法转驻他城.
                                                return info;
                                            }

                                            if (army.Task == EnumArmyTask.Dispatch)
                                            {
                                                // A Dispatch into an ally's field is refused only
                                                // when a city is resolved there with CityType above
                                                // 0.
                                                if (field.HasBuildCity && city != null && city.CityType > 0)
                                                {
                                                    info.ErrCode = 105;
                                                    info.ErrMsg = StringConfig.Instance.GetString("75");// 盟友领主城不能任命武将.
                                                    return info;
                                                }
                                            }
                                            else
                                                if (army.Task == EnumArmyTask.Transit)
                                                {
                                                    // A Transit into an ally's field needs a city on
                                                    // that field.
                                                    if (!field.HasBuildCity)
                                                    {
                                                        info.ErrCode = 105;
                                                        info.ErrMsg = StringConfig.Instance.GetString("65");// 无主的地形无法转移.
                                                        return info;
                                                    }
                                                }
                                        }
                                        else
                                        {
                                            // For a non-ally target whose city has a laird, the
                                            // march is refused with string "10000" when that laird
                                            // is the sender's ally, unless the task is Dispatch.
                                            if ((city != null) && (city.LairdUserID != 0) && (army.Task != EnumArmyTask.Dispatch)
                                                && (((EmperorManager.Instance.GetEmperor(city.LairdUserID).League == army.City.Emperor.League) && (army.City.Emperor.League != ""))
                                                || Singleton<GuildTable>.Instance.IsFriend(army.City.Emperor.UserID, city.LairdUserID)))
                                            {
                                                info.ErrCode = 105;
                                                info.ErrMsg = StringConfig.Instance.GetString("10000");
                                                return info;
                                            }
                                            else
                                            {
                                                // If the sender holds an enslave bonus on this
                                                // position, Spy and Dispatch still pass; Rob,
                                                // Occupy, Translate and Transit are refused.
                                                if (army.City.Emperor.IsHoldEnslave(army.TargetPos))
                                                {// just 拥有扣押领主加成的帝王的势力范围
                                                    if (army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy)
                                                    {
                                                        info.ErrCode = 105;
                                                        info.ErrMsg = StringConfig.Instance.GetString("76");// 扣押大地形无法执行此任务.
                                                        return info;
                                                    }

                                                    if (army.Task == EnumArmyTask.Translate)
                                                    {
                                                        info.ErrCode = 105;
                                                        info.ErrMsg = StringConfig.Instance.GetString("77");// 扣押大地形无法转驻他城.
                                                        return info;
                                                    }

                                                    if (army.Task == EnumArmyTask.Transit)
                                                    {
                                                        info.ErrCode = 105;
                                                        info.ErrMsg = StringConfig.Instance.GetString("78");// 扣押大地形无法转移领地.
                                                        return info;
                                                    }
                                                }
                                                else
                                                {
                                                    // When the field's city is the LairdCityID of the
                                                    // sender's main city, every task except Spy is
                                                    // refused.
                                                    if (army.City.Emperor.MainCity.LairdCityID == field.CityID)
                                                    {// just 上司[王国]的势力范围
                                                        if (army.Task == EnumArmyTask.Translate)
                                                        {
                                                            info.ErrCode = 105;
                                                            info.ErrMsg = StringConfig.Instance.GetString("79");// 上司地形无法转驻他城.
                                                            return info;
                                                        }

                                                        if (army.Task == EnumArmyTask.Dispatch)
                                                        {
                                                            info.ErrCode = 105;
                                                            info.ErrMsg = StringConfig.Instance.GetString("80");// 上司领主城不能任命武将.
                                                            return info;
                                                        }

                                                        if (army.Task == EnumArmyTask.Transit)
                                                        {
                                                            info.ErrCode = 105;
                                                            info.ErrMsg = StringConfig.Instance.GetString("81");// 上司大地形无法转移.
                                                            return info;
                                                        }

                                                        if (army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy)
                                                        {
                                                            info.ErrCode = 105;
                                                            info.ErrMsg = StringConfig.Instance.GetString("82");// 上司大地形无法执行此任务.
                                                            return info;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // If the army's city has the field owner as its
                                                        // laird, every task is refused, including Spy.
                                                        if (army.City.LairdUserID == emperor.UserID)
                                                        {// just 贡品城的上司的势力范围
                                                            info.ErrCode = 105;
                                                            info.ErrMsg = StringConfig.Instance.GetString("83");// 贡品城上司地形无法执行此任务.
                                                            return info;
                                                        }
                                                        else
                                                        {
                                                            // On other foreign fields, Translate, Dispatch and
                                                            // Transit are refused whether or not a city stands
                                                            // there, each with its own message. Spy, Rob and
                                                            // Occupy continue to the status checks.
                                                            if (field.HasBuildCity)
                                                            {// 地盘
                                                                if (army.Task == EnumArmyTask.Translate)
                                                                {
                                                                    info.ErrCode = 105;
                                                                    info.ErrMsg = StringConfig.Instance.GetString("84");// 地方地形无法转驻他城.
                                                                    return info;
                                                                }

                                                                if (army.Task == EnumArmyTask.Dispatch)
                                                                {
                                                                    info.ErrCode = 105;
                                                                    info.ErrMsg = StringConfig.Instance.GetString("85");// 地方领主城不能任命武将.
                                                                    return info;
                                                                }

                                                                if (army.Task == EnumArmyTask.Transit)
                                                                {
                                                                    info.ErrCode = 105;
                                                                    info.ErrMsg = StringConfig.Instance.GetString("86");// 地方大地形无法转移.
                                                                    return info;
                                                                }
                                                            }
                                                            else
                                                            {// just 移民/根据地 
                                                                if (army.Task == EnumArmyTask.Translate)
                                                                {
                                                                    info.ErrCode = 105;
                                                                    info.ErrMsg = StringConfig.Instance.GetString("66");// 无主的地形无法转驻他城.
                                                                    return info;
                                                                }

                                                                if (army.Task == EnumArmyTask.Dispatch)
                                                                {
                                                                    info.ErrCode = 105;
                                                                    info.ErrMsg = StringConfig.Instance.GetString("64");// 无主的地形无法驻军.
                                                                    return info;
                                                                }

                                                                if (army.Task == EnumArmyTask.Transit)
                                                                {
                                                                    info.ErrCode = 105;
                                                                    info.ErrMsg = StringConfig.Instance.GetString("65");// 无主的地形无法转移.
                                                                    return info;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // A sender whose PlayerStatus is anything but Normal
                                            // cannot send Rob or Occupy, or Spy onto a field with
                                            // a city. Spy onto a field without a city is still
                                            // allowed.
                                            if (((army.City.Emperor.PlayerStatus != EnumPlayerStatus.Normal) || (army.City.Emperor.PlayerStatus == EnumPlayerStatus.New))
                                                && (((army.Task == EnumArmyTask.Spy) && field.HasBuildCity) || army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy))
                                            {
                                                // The message is built from a status part, then a
                                                // shared part, then a task part. Only New, Peace and
                                                // Vacation set a status part.
                                                info.ErrCode = 109;

                                                switch (army.City.Emperor.PlayerStatus)
                                                {
                                                    case EnumPlayerStatus.New:
                                                        info.ErrMsg = StringConfig.Instance.GetString("88");// 新手
                                                        break;

                                                    case EnumPlayerStatus.Peace:
                                                        info.ErrMsg = StringConfig.Instance.GetString("89");// 免战
                                                        break;

                                                    case EnumPlayerStatus.Vacation:
                                                        info.ErrMsg = StringConfig.Instance.GetString("90");// 度假
                                                        break;
                                                }

                                                info.ErrMsg += StringConfig.Instance.GetString("91");// 状态的帝王，无法派遣

                                                if (army.Task == EnumArmyTask.Spy && field.HasBuildCity)
                                                    info.ErrMsg += StringConfig.Instance.GetString("92"); // 侦查军.
                                                else
                                                    if (army.Task == EnumArmyTask.Rob)
                                                        info.ErrMsg += StringConfig.Instance.GetString("93"); // 掠夺军.
                                                    else
                                                        if (army.Task == EnumArmyTask.Occupy)
                                                            info.ErrMsg += StringConfig.Instance.GetString("94"); // 占领军.

                                                return info;
                                            }
                                        }

                                        // This check looks at the target owner's status and only
                                        // applies when the army is not arriving and the field
                                        // holds a city. New blocks any such field; Peace and
                                        // Vacation block only fields whose CityType is 0.
                                        if (!arriave && field.HasBuildCity && (army.Task == EnumArmyTask.Spy || army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy))
                                        {
                                            if (emperor.PlayerStatus == EnumPlayerStatus.New)
                                            {
                                                info.ErrCode = 108;
                                                info.ErrMsg = StringConfig.Instance.GetString("95");// 无法到达指定的地形, 原因：对手帝王为新手状态.
                                                return info;
                                            }

                                            if (emperor.PlayerStatus == EnumPlayerStatus.Peace && field.CityType == 0)
                                            {
                                                info.ErrCode = 108;
                                                info.ErrMsg = StringConfig.Instance.GetString("96");// 无法到达指定的地形, 原因：对手 免战城 为免战状态.
                                                return info;
                                            }

                                            if (emperor.PlayerStatus == EnumPlayerStatus.Vacation && field.CityType == 0)
                                            {
                                                info.ErrCode = 108;
                                                info.ErrMsg = StringConfig.Instance.GetString("97");// 无法到达指定的地形, 原因：对手帝王为度假状态.
                                                return info;
                                            }
                                        }
                                    }
                                    #endregion
                                }
            }

            // These last city-state checks apply only on ordinary fields (no elfland, no PointID)
            // where both the owner and the target city were resolved.
            if (emperor != null && city != null && field.ElflandID == 0 && field.PointID == 0)
            {
                if (army.Task == EnumArmyTask.Dispatch || army.Task == EnumArmyTask.Transit || army.Task == EnumArmyTask.Translate)
                {
                    // Dispatch, Transit and Translate need the target city's State to be 0.
                    if (city.State != 0)
                    {
                        info.ErrCode = 120;
                        info.ErrMsg = StringConfig.Instance.GetString("98");// 此城不是正常状态的城池，不能进行此任务.
                        return info;
                    }
                }

                if (army.Task == EnumArmyTask.Spy || army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy)
                {
                    // The same 2-hour window after TakeTime as the sender check above, but applied
                    // to the target city, with code 121.
                    if (city.CityType > 0 && city.TakeTime.AddHours(2) > FengShenNetwork.Instance.GetTime(0))
                    {
                        info.ErrCode = 121;
                        info.ErrMsg = string.Format(StringConfig.Instance.GetString("1066"), FengShenNetwork.Instance.GetTimeSpendLogStr(TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds((long)(city.TakeTime.AddHours(2) - FengShenNetwork.Instance.GetTime(0)).TotalMilliseconds)));
                        return info;
                    }
                }
            }

            #region 行军路线控制

            // Explore armies are not limited. Transit and all other tasks each have a separate
            // limit of 150 armies heading to one position.
            if (army.Task != EnumArmyTask.Explore)
            {
                if (army.Task == EnumArmyTask.Transit)
                {
                    int armyInArmyCount = GetArmyListTransitToField(army.TargetPos).Count;
                    // The march is refused once the transiting list for the position already holds
                    // 150 or more armies.
                    if (armyInArmyCount >= 150)
                    {
                        info.ErrCode = 122;
                        info.ErrMsg = StringConfig.Instance.GetString("2124");
                        return info;
                    }
                }
                else
                {
                    // The go-war limit is only enforced when the target city was resolved and its
                    // emperor is not an NPC.
                    if (field != null && city != null && !city.Emperor.IsNPC)
                    {
                        int armyInGoWarCount = GetArmyListGowarToField(army.TargetPos).Count;
                        if (armyInGoWarCount >= 150)
                        {
                            info.ErrCode = 123;
                            // The field is named by its city name when it holds a city, otherwise
                            // by its field type name. That name goes through ConvertXmlSpecialChar
                            // before it is formatted with the coordinates.
                            info.ErrMsg = String.Format(StringConfig.Instance.GetString("2125"), FengShenNetwork.Instance.ConvertXmlSpecialChar(field.HasBuildCity ? city.CityName : field.FieldTypeName), army.TargetPos.X, army.TargetPos.Y);
                            return info;
                        }
                    }
                }
            }

            #endregion

            return info;
        }

        /// <summary>
        /// Measures the Manhattan distance from the city to the target and divides distance ×
        /// ArmyMoveAdjustValue by speed, giving seconds; a speed of 0 gives a flat 1 second. The
        /// encampment time is then added. Example: city (10,10), target (13,14) gives distance 7;
        /// with an adjust value of 60 and speed 20 that is 21 seconds, which is 21000 ms plus the
        /// encampment.
        /// </summary>
        public TimeSpendInfo CalcArmyGoWarTimeSpend(PlayerCityInfo city, MapPosInfo targetPos, int speed, TimeSpendInfo encampmentTimeSpend)
        {
            int distance = Math.Abs(targetPos.X - city.Position.X) + Math.Abs(targetPos.Y - city.Position.Y);
            double value = 1;
            if (speed != 0)
                value = (distance) * ConfigInfo.Instance.ArmyMoveAdjustValue / speed;

            // The seconds are scaled to milliseconds and truncated to int, then the encampment
            // milliseconds are added before converting back.
            TimeSpendInfo timeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds((int)(value * 1000) + TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(encampmentTimeSpend));
            return timeSpend;
        }

        /// <summary>
        /// Works like the city overload, but takes its start from army.City.Position and its
        /// encampment from the army, then applies the SpeedUp reduction. The start is the city's
        /// position, not the army's current MapPos.
        /// </summary>
        public TimeSpendInfo CalcArmyGoWarTimeSpend(ArmyInfo army, int speed)
        {
            int distance = Math.Abs(army.TargetPos.X - army.City.Position.X) + Math.Abs(army.TargetPos.Y - army.City.Position.Y);
            double value = 1.0;
            if (speed != 0)
                value = (distance) * ConfigInfo.Instance.ArmyMoveAdjustValue / speed;

            TimeSpendInfo timeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds((int)(value * 1000) + TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.EncampmentTimeSpend));


            // SpeedUp cuts the total by the percentage read from Data1 of goods 4933. Example:
            // 60000 ms with a value of 25 becomes 60000 − 15000 = 45000 ms.
            if (army.SpeedUp)
            {
                int goodsCode = 4933;
                GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsCode);
                int speedValue = HTBaseFunc.StringToInt32("0" + goods.Data1);
                long totalTime = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(timeSpend);
                // The arithmetic is in long integers, so the percentage cut truncates toward zero.
                totalTime -= (totalTime * speedValue / 100);
                timeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(totalTime);

            }

            return timeSpend;
        }

        /// <summary>
        /// 將部隊移動狀態，Sava到Database
        /// </summary>
        /// <param name="transList"></param>
        /// <param name="army"></param>
        public void SaveArmyInfoAsyncDeal(ArrayList transList, ArmyInfo army, DbAccessItem.OnFinishAsync finishDeal, object[] finishParam, bool onFinishOnlyDealError = false)
        {
            DbAccessItem item = DbAccessItemGen.Instance.GenSaveArmyInfoItem(army, finishDeal, finishParam, onFinishOnlyDealError);
            item.ID = 0;
            transList.Add(item);
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
                {
                    item = DbAccessItemGen.Instance.GenSaveArmyGeneralInfoItem(army.ArmyID, leadInfo, finishDeal, finishParam, onFinishOnlyDealError);
                    item.ID = 1;
                    transList.Add(item);
                }
            }

            if (army.TakeResourceList != null)
            {
                // Keys and values are unboxed with (int), so each TakeResourceList entry must hold
                // boxed ints or the cast throws.
                foreach (DictionaryEntry de in army.TakeResourceList)
                {
                    item = DbAccessItemGen.Instance.GenSaveArmyResourceInfoItem(army.ArmyID, (int)de.Key, (int)de.Value, finishDeal, finishParam, onFinishOnlyDealError);
                    item.ID = 2;
                    transList.Add(item);
                }
            }
        }

        /// <summary>
        /// 撤回出征
        /// </summary>
        /// <param name="army"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        public ErrInfo ArmyCallbackDeal(ArmyInfo army, int speed)
        {
            ErrInfo info = new ErrInfo();

            DateTime now = FengShenNetwork.Instance.GetTime(0);

            // A value of -1 marks "not going up" and bypasses the cap below.
            long passTime = -1;
            if (army.Status == EnumArmyStatus.GoUpTo)
            {
                SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
                army.TaskTimerID = -1;

                passTime = (long)(now - army.TaskStartTime).TotalMilliseconds;
                // A start time in the future would give a negative elapsed time, so it is clamped
                // to 0. With 0 the return takes no time.
                if (passTime < 0)
                    passTime = 0;
            }

            army.Status = EnumArmyStatus.Return;

            army.TaskStartTime = now;
            // This is the full trip time, which includes SpeedUp and encampment, measured from the
            // city to TargetPos.
            army.TaskTimeSpend = CalcArmyGoWarTimeSpend(army, speed);

            long totalTime = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
            // Example: a 10-minute trip recalled after 4 minutes returns in 4 minutes. If 12
            // minutes have passed, the full 10 minutes is kept.
            if (passTime >= 0 && passTime < totalTime)
                army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(passTime);

            // ArriveTime is computed after the cap, so it reflects the shortened trip.
            army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo info1 in army.GeneralLeadList.Values)
                {
                    // Each general still attached to the army is set to Warpath; a null General is
                    // skipped.
                    if (info1.General != null)
                        info1.General.State = EnumGeneralStatus.Warpath;
                }
            }

            ArrayList transList = new ArrayList();
            // The save reports through OnSaveArmyCallbackFinish with the army and the recall time
            // as params; the true flag sets onFinishOnlyDealError.
            SaveArmyInfoAsyncDeal(transList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyCallbackFinish), new object[] { army, now }, true);
            DbAccessPool.MainDbAccess.Push(transList);

            // After the save is queued, a return timer is added to the owning emperor. Both the
            // owner and the emperor of the target field are then sent the army's new state.
            army.City.Emperor.AddArmyReturnTimer(army, false);
            SendArmyInformation(army.City.Emperor, army);
            // To： 目标地形的帝王
            SendArmyInformation(army.TargetPos, army);

            return info;
        }


        /// <summary>
        /// Only logs a failed save; the army's in-memory recall state is left as set.
        /// </summary>
        private void OnSaveArmyCallbackFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveArmyCallback Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.", army.ArmyID, army.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// The order is fixed: create, validate, charge, assign an ID and register, queue the save,
        /// start the timer. A failed validation returns before anything is charged or registered.
        /// Later failures refund through ArmySpyErrDeal. The out army is set even when an error is
        /// returned.
        /// </summary>
        public ErrInfo ArmySpyDeal(PlayerCityInfo city, MapPosInfo targetPos, out ArmyInfo army)
        {
            ErrInfo errInfo = new ErrInfo();
            Hashtable hashRes = new Hashtable();
            army = CreateSpyArmy(city, targetPos);

            errInfo = CheckArmyGoWarTarget(army, false);
            if (errInfo.ErrCode != 0)
                return errInfo;

            // The cost depends only on the distance from the army's start position, the city
            // position, to the target.
            int resourceExpend = CalcArmySpyResourceExpend(army.MapPos, army.TargetPos);

            // ArmyGoWarExpendResource selects the paying resource; gold is read from
            // BaseInfo.Gold, and any other resource through GetResource.
            if (ConfigInfo.Instance.ArmyGoWarExpendResource == (int)EnumNamed.Gold)
            {
                if (city.BaseInfo.Gold < resourceExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("101");// 铜钱不足，无法出征.
                    // hashRes is still empty here, so nothing is refunded, but ArmySpyErrDeal
                    // still dismisses the army.
                    ArmySpyErrDeal(city, army, hashRes);
                    return errInfo;
                }

                city.BaseInfo.Gold -= resourceExpend;
                // Each deduction is recorded under its EnumNamed key so that ArmySpyErrDeal can
                // give it back.
                hashRes.Add(EnumNamed.Gold, resourceExpend);
            }
            else
            {
                CityResourceInfo cityResource = city.BaseInfo.GetResource((EnumNamed)(ConfigInfo.Instance.ArmyGoWarExpendResource));
                if (cityResource == null)
                {
                    // When the city has no entry for the resource, the resource's name for the
                    // message is taken from ResourceInfoManager.
                    ResourceInfo resourceInfo = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), resourceInfo.ResourceName);// 所需资源没有或不足，无法出征.
                    ArmySpyErrDeal(city, army, hashRes);
                    return errInfo;
                }

                if (cityResource.Num < resourceExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), cityResource.ResourceItem.ResourceName);// 所需资源没有或不足，无法出征.
                    ArmySpyErrDeal(city, army, hashRes);
                    return errInfo;
                }

                // The charge is taken before the ID and AddArmy step, which is why the failure
                // below must refund it.
                cityResource.Num -= resourceExpend;
                hashRes.Add(cityResource.ResourceItem.NamedID, resourceExpend);
            }

            // 生成部队ID
            army.ArmyID = GenArmyID(city.Emperor.UserID);
            // The ID is assigned before AddArmy runs. An empty generated ID also counts as
            // failure, and in that case AddArmy is not called.
            if (army.ArmyID == "" || !AddArmy(army))
            {
                errInfo.ErrCode = 401;
                errInfo.ErrMsg = StringConfig.Instance.GetString("103");//"用来出征地资源未能成功添加,请再试一次...";
                ArmySpyErrDeal(city, army, hashRes);
                return errInfo;
            }

            ArrayList transList = new ArrayList();
            SaveArmyInfoAsyncDeal(transList, army, new DbAccessItem.OnFinishAsync(OnSaveArmySpyFinish), new object[] { army }, true);
            DbAccessPool.MainDbAccess.Push(transList);

            // The spy timer is added only after the save has been queued.
            city.Emperor.AddArmySpyTimer(army, false);

            return errInfo;
        }

        /// <summary>
        /// Gives back every amount recorded in hashRes, gold to BaseInfo.Gold and other resources
        /// to their city entry. It then kills the task timer if one is set (ID 0 or above) and
        /// dismisses the army.
        /// </summary>
        private void ArmySpyErrDeal(PlayerCityInfo city, ArmyInfo army, Hashtable hashRes)
        {
            foreach (DictionaryEntry de in hashRes)
            {
                EnumNamed type = (EnumNamed)de.Key;
                // Convert.ToInt32 reads the boxed amount stored by ArmySpyDeal.
                int num = Convert.ToInt32(de.Value);
                if (type == EnumNamed.Gold)
                {
                    city.BaseInfo.Gold += num;
                    continue;
                }

                // A resource recorded in hashRes was found on the city when it was charged; this
                // lookup looks it up again by the same key.
                CityResourceInfo cityResource = city.BaseInfo.GetResource(type);
                cityResource.Num += num;
            }

            if (army.TaskTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
                army.TaskTimerID = -1;
            }

            DismissCityArmy(army);
        }

        /// <summary>
        /// Logs a failed spy save with the army and city IDs; nothing is rolled back.
        /// </summary>
        private void OnSaveArmySpyFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveArmySpy Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.", army.ArmyID, army.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// Builds an unregistered spy army at the city's position, with an empty ID that
        /// ArmySpyDeal fills in later. The general and resource tables are empty, so a save writes
        /// only the army row. Travel uses ArmySpySpeed with zero encampment time.
        /// </summary>
        private ArmyInfo CreateSpyArmy(PlayerCityInfo city, MapPosInfo targetPos)
        {
            ArmyInfo army = new ArmyInfo();
            army.ArmyID = "";
            army.MapPos = city.Position;
            army.City = city;
            army.Task = EnumArmyTask.Spy;
            army.Status = EnumArmyStatus.GoUpTo;

            army.TargetPos = targetPos;
            army.TaskStartTime = FengShenNetwork.Instance.GetTime(0);

            army.EncampmentTimeSpend = new TimeSpendInfo();

            army.GeneralLeadList = new Hashtable();
            army.TakeResourceList = new Hashtable();

            int speed = ConfigInfo.Instance.ArmySpySpeed;
            army.TaskTimeSpend = CalcArmyGoWarTimeSpend(city, targetPos, speed, army.EncampmentTimeSpend);
            army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

            // Both work times are set to the fixed date 1900-01-01.
            army.WorkStartTime = Convert.ToDateTime("1900-01-01");
            army.WorkEndTime = Convert.ToDateTime("1900-01-01");
            army.FightResult = 0;

            return army;
        }

        /// <summary>
        /// Collects the Spy-task armies returned by GetArmyListBelongToField for the city's
        /// position. If that lookup returns null, the result is an empty list.
        /// </summary>
        public ArrayList GetSpyArmyList(PlayerCityInfo city)
        {
            ArrayList list = new ArrayList();
            ArrayList armyList = GetArmyListBelongToField(city.Position);
            if (armyList != null)
            {
                foreach (ArmyInfo armyInfo in armyList)
                {
                    if (armyInfo.Task == EnumArmyTask.Spy)
                        list.Add(armyInfo);
                }
            }
            return list;
        }

        /// <summary>
        /// Charges ArmySpyResourceExpend per hour of travel, with a minimum of 1. Example: 30
        /// minutes is 1800000 ms, and with an expend of 10 that gives 10 × 1800000 / 3600000 = 5.
        /// </summary>
        private int CalcArmySpyResourceExpend_old(TimeSpendInfo timeSpend)
        {
            long totalTime = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(timeSpend);
            int resourceExpend = (int)(ConfigInfo.Instance.ArmySpyResourceExpend * totalTime / 3600000);
            if (resourceExpend <= 0)
                resourceExpend = 1;

            return resourceExpend;
        }

        private int CalcArmySpyResourceExpend(MapPosInfo startPos, MapPosInfo endPos)
        {
            // value = expend × 0.1 × (1 + distance / adjust). The adjust value is made double, so
            // distance/adjust keeps its fraction. Example: expend 100, distance 20, adjust 10
            // gives 100 × 0.1 × 3 = 30.
            double value = ConfigInfo.Instance.ArmySpyResourceExpend * 0.1 * (1 + (Math.Abs(startPos.X - endPos.X) + Math.Abs(startPos.Y - endPos.Y)) / (ConfigInfo.Instance.ArmyGoWayExpendAdjust * 1.0));
            // Only non-positive values are raised to 1; a value such as 0.5 is then cast to 0.
            if (value <= 0)
                value = 1;

            return (int)value;
        }

        /// <summary>
        /// 扣兵
        /// </summary>
        /// <param name="clearNum"></param>
        /// <returns></returns>
        public string GetSoldierBlearNum(int clearNum)
        {
            int prvNum = 0, addNum = 0, num = 0;
            string str, ret = StringConfig.Instance.GetString("2088");
            if (ret == "") ret = ConfigInfo.Instance.SoldierBlearNum;
            while (true)
            {
                str = HTBaseFunc.DepartStr(ret, num);
                // An empty entry ends the table; the lookup then uses the last bound passed, which
                // is "0" when no tier was passed.
                if (str == "")
                {
                    if (clearNum < prvNum)
                        return "";
                    return HTBaseFunc.GetParmStr(ret, prvNum.ToString());
                }
                addNum = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(str, 0));
                // The lower bound is exclusive and the upper bound inclusive, so a clearNum of
                // exactly 100 falls in the tier whose bound is 100.
                if (clearNum > prvNum && clearNum <= addNum)
                    return HTBaseFunc.DepartStr(str, 1);
                if (clearNum > addNum)
                {
                    prvNum = addNum;
                    num++;
                    continue;
                }
                // Reached when clearNum is not above the previous bound, for example clearNum ≤ 0
                // on the first tier, or bounds that do not increase.
                return "";
            }
        }

    }
}
