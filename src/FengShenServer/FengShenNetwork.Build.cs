/*
 * Serves the client's requests for city jobs: building upgrade, cancel, take-down and speed-up;
 * technology research; soldier recruiting and dismissal; defence building and take-down; and
 * rampart repair, plus the query requests that price jobs in advance. Each job handler looks up
 * the city through the session, then a private helper runs its checks in a fixed order: city
 * state, parameters, building or order state, queue space, a RegularityCalc call, then the
 * requirement checks. Only after all of these does the helper call the EmperorInfo deal. The
 * handler turns the returned ErrInfo into an OK reply built from fields the deal has set, or a
 * Fail reply carrying the code and message. Query handlers run CheckUpgradeRequire once per item
 * and always send one Done reply. Rampart repair is the one job that changes the city here and
 * pushes its own database saves.
 */
using System;
using System.Collections;
using FengShenProtocolServer.BuildCallback;

namespace FengShenServer
{
    /// <summary>
    /// Buildings, research, soldiers and defences of a city (BuildRequest). Each job finds the
    /// player's own city, makes the checks the game logic leaves to its caller (state, queue,
    /// requirements, counts), runs the EmperorInfo deal, which saves and starts the timer whose
    /// finish sends the *Done reply, and answers OK or Fail.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.BuildRequest.IReceiveRequest
    {
        // Codes of the checks made here; the deals answer with their own (1, 2, 11.., 101).
        private const int BuildErrCity = 201;          // not the player's city, or the city is not in normal state
        private const int BuildErrState = 202;         // the building / research / order is not in a state that allows the job
        private const int BuildErrQueue = 203;         // the queue is full
        private const int BuildErrRequire = 204;       // a requirement (resource, building, technology, item, population, space) is not met
        private const int BuildErrParam = 205;         // unknown id, position or number
        private const int BuildErrMaxLevel = 101;      // no next level
        // The goods a direct demolition consumes (EmperorInfo's *BuildBackoutDeal).
        private const int DirectBackoutGoodsID = 4918;

        #region 查找
        /// <summary>
        /// The city cityID of the session's emperor, or null.
        /// </summary>
        private PlayerCityInfo GetSessionCity(short sessionID, int cityID)
        {
            // Ownership is enforced here: a city that is not among the session emperor's cities,
            // or a session with no emperor, gives null, and each handler treats null as "not the
            // player's city".
            EmperorInfo emperor = GetSessionEmperor(sessionID);
            return emperor != null ? emperor.GetCity(cityID) : null;
        }

        /// <summary>
        /// The resource or manage building standing at pos, or null.
        /// </summary>
        private CityBuildInfoBase GetCityBuildAt(PlayerCityInfo city, int pos)
        {
            // The resource list is looked up first, so when both lists hold something at pos, the
            // resource building is returned and the manage building is never seen.
            CityBuildInfoBase build = null;
            if (city.ResourceBuildList != null)
                build = (CityBuildInfoBase)city.ResourceBuildList[pos];
            if (build == null && city.ManageBuildList != null)
                build = (CityBuildInfoBase)city.ManageBuildList[pos];
            return build;
        }

        /// <summary>
        /// The resource or manage building buildNamedID at buildPos, or the error of the request.
        /// </summary>
        private ErrInfo GetCityBuild(PlayerCityInfo city, int buildNamedID, byte buildPos, out CityBuildInfoBase build)
        {
            // A building at the position that has a different named ID is reported the same way as
            // an empty position, so the client cannot tell the two cases apart.
            build = GetCityBuildAt(city, buildPos);
            if (build == null || (int)build.BuildItem.NamedID != buildNamedID)
                return new ErrInfo(BuildErrParam, "no building " + buildNamedID + " at position " + buildPos);
            return new ErrInfo();
        }

        private ErrInfo CheckCityNormal(PlayerCityInfo city)
        {
            // The null check comes before the state check because every caller passes the raw
            // GetSessionCity result straight in.
            if (city == null)
                return new ErrInfo(BuildErrCity, "not the player's city");
            if (city.State != EnumCityState.Normal)
                return new ErrInfo(BuildErrCity, "the city is not in normal state");
            return new ErrInfo();
        }

        private ErrInfo CheckBuildQueue(PlayerCityInfo city)
        {
            // Example: with 2 jobs running and GetBuildSequenceNum() returning 2, 2 >= 2 and the
            // request is refused. The same count covers upgrades and queued take-downs, because
            // BackoutBuild also calls this check.
            if (city.CurrBuildUpgradeNum >= city.GetBuildSequenceNum())
                return new ErrInfo(BuildErrQueue, "the build queue is full");
            return new ErrInfo();
        }

        private static bool IsBuildRunning(EnumBuildStatus status)
        {
            // BackOuting is deliberately not counted as running, so a take-down can only be
            // cancelled through CancelBackoutBuild and never through CancelBuildUpgrade.
            return status == EnumBuildStatus.Building || status == EnumBuildStatus.Upgrading;
        }
        #endregion

        #region 条件检查
        /// <summary>
        /// One answer of a query: every requirement of requireLevel against the city, with the
        /// time the job takes. Result 0 = all met, 1 = some not met, 2 = no such level / item.
        /// </summary>
        private PtUpgradeQueryResultItem CheckUpgradeRequire(PlayerCityInfo city, PtUpgradeQueryItem query, LevelRequireBase requireLevel, TimeSpendInfo spend)
        {
            // The answer echoes the query's NamedID, TargetLevel and DoubleNum, so the client can
            // match each result to the item it asked about.
            PtUpgradeQueryResultItem item = new PtUpgradeQueryResultItem();
            item.NamedID = query.NamedID;
            item.TargetLevel = query.TargetLevel;
            item.DoubleNum = query.DoubleNum;
            item.DissatisfyReasonList = new PtUpgradeDissatisfyReasonList();
            // An unknown level or a DoubleNum below 1 gives Result 2 before any time is converted
            // or any check runs, so the reason list stays empty and TimeSpend keeps its default.
            if (requireLevel == null || query.DoubleNum < 1)
            {
                item.Result = 2;
                return item;
            }
            item.TimeSpend = ConvertTimeSpend(spend);
            EmperorInfo emperor = city.Emperor;
            // Each of the five checks receives the same item by ref, so each can add its reasons
            // to DissatisfyReasonList and set Result. Resource and item checks also take
            // DoubleNum, which scales what those two checks require.
            emperor.CheckProperityRequire(city, requireLevel, ref item);
            emperor.CheckBuildRequire(city, requireLevel, ref item);
            emperor.CheckResourceRequire(city, requireLevel, query.DoubleNum, ref item);
            emperor.CheckTechnologyRequire(city, requireLevel, ref item);
            emperor.CheckCimeliaRequire(city, requireLevel, query.DoubleNum, ref item);
            return item;
        }

        /// <summary>
        /// The requirements of a job (targetLevel = the level to reach, or the count for soldiers
        /// and defences), as an error naming the first one not met.
        /// </summary>
        private ErrInfo CheckRequire(PlayerCityInfo city, int namedID, int targetLevel, byte doubleNum, LevelRequireBase requireLevel)
        {
            // Wraps a single job in a query item so the request path reuses the same checks as the
            // query path. For soldiers and defences TargetLevel carries the count, not a level.
            PtUpgradeQueryItem query = new PtUpgradeQueryItem();
            query.NamedID = namedID;
            query.TargetLevel = targetLevel;
            query.DoubleNum = doubleNum;
            // An empty TimeSpendInfo is passed because only the Result and the reasons are read
            // here. The time of the job is worked out later by the deal.
            PtUpgradeQueryResultItem item = CheckUpgradeRequire(city, query, requireLevel, new TimeSpendInfo());
            if (item.Result == 0)
                return new ErrInfo();
            // Reports only the first reason with a non-zero Reason. The generic message below
            // covers a Result other than 0 that has no such reason in its list.
            foreach (PtUpgradeDissatisfyReasonItem reason in item.DissatisfyReasonList)
            {
                if (reason.Reason != 0)
                    return new ErrInfo(BuildErrRequire, string.Format("{0} {1} needs {2}, has {3}", reason.RequireType, reason.NamedID, reason.RequireNum, reason.CurrentNum));
            }
            return new ErrInfo(BuildErrRequire, "requirement not met");
        }

        /// <summary>
        /// The info of a level of a building (pos 1 or Official: the official building, pos 0 or
        /// Rampart: the rampart, else the resource / manage building namedID) and the time it takes.
        /// </summary>
        private LevelRequireBase GetBuildLevelInfo(PlayerCityInfo city, int namedID, int pos, int level, int doubleNum, out TimeSpendInfo spend)
        {
            // spend is assigned first so that the out value is defined even when the method
            // returns null for an unknown building.
            spend = new TimeSpendInfo();
            // The query path passes pos -1, so there only the named ID picks the official or
            // rampart branch. The request path passes the real position, so either the position or
            // the named ID selects it.
            if (pos == ConfigInfo.OfficialBuildPos || namedID == (int)EnumNamed.Official)
            {
                spend = city.GetOfficialBuildTimeSpend(level, doubleNum);
                return OfficialLevelInfoManager.Instance.GetItem(level);
            }
            if (pos == ConfigInfo.RampartBuildPos || namedID == (int)EnumNamed.Rampart)
            {
                spend = city.GetRampartBuildTimeSpend(level, doubleNum);
                return RampartLevelInfoManager.Instance.GetItem(level);
            }
            // As in GetCityBuildAt, resource buildings are tried before manage buildings, and a
            // named ID found in neither gives null, which callers turn into Result 2 or error 101.
            BuildItemInfo buildItem = BuildItemInfoManager.Instance.GetResourceBuild(namedID);
            if (buildItem == null)
                buildItem = BuildItemInfoManager.Instance.GetManageBuild(namedID);
            if (buildItem == null)
                return null;
            spend = city.GetGeneralBuildTimeSpend(buildItem, level, doubleNum);
            return buildItem.GetLevelInfo(level);
        }

        private static TimeSpendInfo MultiplySpend(TimeSpendInfo spend, int num)
        {
            // Scales the time of one unit by a count. Example: a 30 000 ms unit time with num 4
            // gives 120 000 ms.
            long milliseconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(spend) * num;
            // The floor of 1000 ms means a zero count, or a zero unit time, is still reported as
            // one second rather than nothing.
            return TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(Math.Max(milliseconds, 1000));
        }
        #endregion

        #region 资源
        public void OnRequestRefreshResource(int cityID, short sessionID)
        {
            // An unknown or foreign city gets no reply at all, unlike the query handlers, which
            // answer with result 1.
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            if (city == null)
                return;
            // RegularityCalc is brought up to GetTime() before the refresh is converted, so the
            // client receives the city's values as of this moment.
            city.Emperor.RegularityCalc(city, GetTime());
            SvSendMsg(sessionID, SendCallback.OnRefreshResource(ConvertCityRefreshInfo(city)));
        }
        #endregion

        #region 建筑
        public void OnBuildUpgradeQuery(int cityID, PtUpgradeQueryList upgradeQueryList, short sessionID)
        {
            PtUpgradeQueryResultList resultList = new PtUpgradeQueryResultList();
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            // A missing city is answered with result 1 and an empty list, so the client still
            // receives exactly one Done reply.
            if (city == null)
            {
                SvSendMsg(sessionID, SendCallback.OnBuildUpgradeQueryDone(cityID, 1, resultList));
                return;
            }
            // Called once before the loop, so every item in the list is checked against the same
            // moment.
            city.Emperor.RegularityCalc(city, GetTime());
            foreach (PtUpgradeQueryItem query in upgradeQueryList)
            {
                TimeSpendInfo spend;
                // Passing -1 as the position makes GetBuildLevelInfo choose official, rampart or
                // general info from NamedID alone.
                LevelRequireBase requireLevel = GetBuildLevelInfo(city, query.NamedID, -1, query.TargetLevel, query.DoubleNum, out spend);
                resultList.Add(CheckUpgradeRequire(city, query, requireLevel, spend));
            }
            SvSendMsg(sessionID, SendCallback.OnBuildUpgradeQueryDone(cityID, 0, resultList));
        }

        public void OnRequestBuildUpgrade(int cityID, int buildNamedID, byte buildPos, byte doubleNum, short sessionID)
        {
            int targetLevel;
            TimeSpendInfo spend;
            // A null city from GetSessionCity is passed on unchanged, and BuildUpgrade rejects it
            // through CheckCityNormal.
            ErrInfo ei = BuildUpgrade(GetSessionCity(sessionID, cityID), buildNamedID, buildPos, doubleNum, out targetLevel, out spend);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestBuildUpgradeOK(cityID, buildNamedID, buildPos, (byte)targetLevel, ConvertTimeSpend(spend)));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestBuildUpgradeFail(ei.ErrCode, ei.ErrMsg, cityID, buildNamedID, buildPos, doubleNum));
        }

        private ErrInfo BuildUpgrade(PlayerCityInfo city, int buildNamedID, byte buildPos, byte doubleNum, out int targetLevel, out TimeSpendInfo spend)
        {
            targetLevel = 0;
            spend = new TimeSpendInfo();
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode != 0)
                return ei;
            // doubleNum is checked before any lookup. It multiplies the costs in
            // CheckResourceRequire and CheckCimeliaRequire and is passed on to the deals and the
            // time calculations.
            if (doubleNum < 1)
                return new ErrInfo(BuildErrParam, "doubleNum must be at least 1");

            EmperorInfo emperor = city.Emperor;
            CityBuildInfoBase build = null;
            EnumBuildStatus status;
            // The official building and the rampart keep their status and level in BaseInfo rather
            // than in the building lists, and they are matched by position only. buildNamedID is
            // not compared for these two positions.
            if (buildPos == ConfigInfo.OfficialBuildPos)
            {
                status = city.BaseInfo.OfficialBuildStatus;
                targetLevel = city.BaseInfo.OfficialLevel + 1;
            }
            else if (buildPos == ConfigInfo.RampartBuildPos)
            {
                status = city.BaseInfo.RampartBuildStatus;
                targetLevel = city.BaseInfo.RampartLevel + 1;
            }
            else
            {
                // Positions at or above PosNumInCity are refused here, before GetCityBuildAt
                // indexes the building lists with the position.
                if (buildPos >= ConfigInfo.PosNumInCity)
                    return new ErrInfo(BuildErrParam, "no position " + buildPos + " in a city");
                // An empty position means a new building. An occupied position must hold the
                // requested building, which is checked in the else-if branch below.
                build = GetCityBuildAt(city, buildPos);
                if (build == null)
                {
                    // A new building: its kind comes from the named ID.
                    BuildItemInfo buildItem = BuildItemInfoManager.Instance.GetResourceBuild(buildNamedID);
                    // The kind of the new object follows the list the named ID is found in:
                    // resource buildings first, then manage buildings.
                    if (buildItem != null)
                        build = new CityResourceBuildInfo();
                    else
                    {
                        buildItem = BuildItemInfoManager.Instance.GetManageBuild(buildNamedID);
                        if (buildItem == null)
                            return new ErrInfo(BuildErrParam, "unknown building " + buildNamedID);
                        build = new CityManageBuildInfo();
                    }
                    // Position and BuildItem must be set before the limit check and before
                    // GetBuildLevelInfo, which reads the item. The new object is not added to the
                    // city here; it is handed to GeneralBuildUpgradeDeal.
                    build.Position = buildPos;
                    build.BuildItem = buildItem;
                    // Counts the city's existing buildings of this named ID in the matching list.
                    // Example: with BuildLimit 3 and 3 already built, 3 >= 3 and a fourth is
                    // refused.
                    if ((build is CityResourceBuildInfo ? city.GetResourceBuildNum(buildItem.NamedID) : city.GetManageBuildNum(buildItem.NamedID)) >= buildItem.BuildLimit)
                        return new ErrInfo(BuildErrRequire, "the city holds " + buildItem.BuildLimit + " of building " + buildNamedID);
                }
                else if ((int)build.BuildItem.NamedID != buildNamedID)
                    return new ErrInfo(BuildErrParam, "position " + buildPos + " holds another building");
                // For a new building, Level is whatever the freshly created object starts with,
                // and the target level is one above it.
                status = build.BuildStatus;
                targetLevel = build.Level + 1;
            }
            // Any status other than Normal refuses the upgrade, including a building that is being
            // taken down.
            if (status != EnumBuildStatus.Normal)
                return new ErrInfo(BuildErrState, "the building is busy");
            // The queue is checked only after the state check, so a busy building reports 202
            // rather than 203 even when the queue is also full.
            ei = CheckBuildQueue(city);
            if (ei.ErrCode != 0)
                return ei;

            // RegularityCalc runs after the cheap state and queue checks and before the
            // requirement checks, so those checks read the city as of GetTime().
            emperor.RegularityCalc(city, GetTime());
            TimeSpendInfo levelSpend;
            // GetBuildLevelInfo returns null when the target level has no info, for example one
            // past the highest level, and that is reported as error 101.
            LevelRequireBase requireLevel = GetBuildLevelInfo(city, buildNamedID, buildPos, targetLevel, doubleNum, out levelSpend);
            if (requireLevel == null)
                return new ErrInfo(BuildErrMaxLevel, "no level " + targetLevel);
            // CheckRequire only reads the city. Any resources are taken by the deal that follows.
            ei = CheckRequire(city, buildNamedID, targetLevel, doubleNum, requireLevel);
            if (ei.ErrCode != 0)
                return ei;

            // The reply's time is read back after the deal, from the field the deal left on
            // BaseInfo or on the building. It is read even when the deal returns an error.
            if (buildPos == ConfigInfo.OfficialBuildPos)
            {
                ei = emperor.OfficialBuildUpgradeDeal(city, doubleNum);
                spend = city.BaseInfo.OfficialBuildSpend;
            }
            else if (buildPos == ConfigInfo.RampartBuildPos)
            {
                ei = emperor.RampartBuildUpgradeDeal(city, doubleNum);
                spend = city.BaseInfo.RampartBuildSpend;
            }
            else
            {
                ei = emperor.GeneralBuildUpgradeDeal(city, build, doubleNum);
                spend = build.BuildSpend;
            }
            return ei;
        }

        public void OnRequestCancelBuildUpgrade(int cityID, int buildNamedID, byte buildPos, short sessionID)
        {
            int level;
            ErrInfo ei = CancelBuildUpgrade(GetSessionCity(sessionID, cityID), buildNamedID, buildPos, out level);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestCancelBuildUpgradeOK(cityID, buildNamedID, buildPos, (byte)level));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestCancelBuildUpgradeFail(ei.ErrCode, ei.ErrMsg, cityID, buildNamedID, buildPos));
        }

        private ErrInfo CancelBuildUpgrade(PlayerCityInfo city, int buildNamedID, byte buildPos, out int level)
        {
            level = 0;
            // Cancelling checks only that the city belongs to the player, not that it is in normal
            // state, so a running job can be cancelled in any city state.
            if (city == null)
                return new ErrInfo(BuildErrCity, "not the player's city");
            ErrInfo ei;
            if (buildPos == ConfigInfo.OfficialBuildPos)
            {
                // Only Building or Upgrading can be cancelled here; BackOuting goes through
                // CancelBackoutBuild.
                if (!IsBuildRunning(city.BaseInfo.OfficialBuildStatus))
                    return new ErrInfo(BuildErrState, "the building is not being built");
                ei = city.Emperor.CancelOfficialBuildUpgradeDeal(city);
                // The level is read after the cancel deal, so the reply carries the level the
                // building is left at.
                level = city.BaseInfo.OfficialLevel;
            }
            else if (buildPos == ConfigInfo.RampartBuildPos)
            {
                if (!IsBuildRunning(city.BaseInfo.RampartBuildStatus))
                    return new ErrInfo(BuildErrState, "the building is not being built");
                ei = city.Emperor.CancelRampartBuildUpgradeDeal(city);
                level = city.BaseInfo.RampartLevel;
            }
            else
            {
                CityBuildInfoBase build;
                ei = GetCityBuild(city, buildNamedID, buildPos, out build);
                if (ei.ErrCode != 0)
                    return ei;
                if (!IsBuildRunning(build.BuildStatus))
                    return new ErrInfo(BuildErrState, "the building is not being built");
                ei = city.Emperor.CancelGeneralBuildUpgradeDeal(city, build);
                level = build.Level;
            }
            return ei;
        }

        public void OnRequestBackoutBuild(int cityID, int buildNamedID, byte buildPos, bool directBackout, short sessionID)
        {
            int targetLevel;
            TimeSpendInfo spend;
            ErrInfo ei = BackoutBuild(GetSessionCity(sessionID, cityID), buildNamedID, buildPos, directBackout, out targetLevel, out spend);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestBackoutBuildOK(cityID, buildNamedID, buildPos, directBackout, (byte)targetLevel, ConvertTimeSpend(spend)));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestBackoutBuildFail(ei.ErrCode, ei.ErrMsg, cityID, buildNamedID, buildPos, directBackout));
        }

        private ErrInfo BackoutBuild(PlayerCityInfo city, int buildNamedID, byte buildPos, bool directBackout, out int targetLevel, out TimeSpendInfo spend)
        {
            targetLevel = 0;
            spend = new TimeSpendInfo();
            // Unlike cancelling, a take-down needs the city in normal state.
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode != 0)
                return ei;
            CityBuildInfoBase build = null;
            EnumBuildStatus status;
            int level;
            if (buildPos == ConfigInfo.OfficialBuildPos)
            {
                status = city.BaseInfo.OfficialBuildStatus;
                level = city.BaseInfo.OfficialLevel;
            }
            else if (buildPos == ConfigInfo.RampartBuildPos)
            {
                status = city.BaseInfo.RampartBuildStatus;
                level = city.BaseInfo.RampartLevel;
            }
            else
            {
                ei = GetCityBuild(city, buildNamedID, buildPos, out build);
                if (ei.ErrCode != 0)
                    return ei;
                status = build.BuildStatus;
                level = build.Level;
            }
            // A building must be idle and at least level 1 to be taken down, so a level-0 building
            // is refused before any deal runs.
            if (status != EnumBuildStatus.Normal || level < 1)
                return new ErrInfo(BuildErrState, "the building cannot be taken down now");
            // A direct take-down skips the queue check. It only requires that the demolition goods
            // exist in GoodsManager; whether the player holds them is left to the deal.
            if (directBackout)
            {
                // The deals take down a building at once for one demolition item.
                if (GoodsManager.Instance.GetGoods(DirectBackoutGoodsID) == null)
                    return new ErrInfo(BuildErrParam, "unknown goods " + DirectBackoutGoodsID);
            }
            else
            {
                // A queued take-down uses the same build queue as upgrades.
                ei = CheckBuildQueue(city);
                if (ei.ErrCode != 0)
                    return ei;
            }

            // As in BuildUpgrade, the level and time are read back after the deal.
            if (buildPos == ConfigInfo.OfficialBuildPos)
            {
                ei = city.Emperor.OfficialBuildBackoutDeal(city, directBackout);
                level = city.BaseInfo.OfficialLevel;
                spend = city.BaseInfo.OfficialBuildSpend;
            }
            else if (buildPos == ConfigInfo.RampartBuildPos)
            {
                ei = city.Emperor.RampartBuildBackoutDeal(city, directBackout);
                level = city.BaseInfo.RampartLevel;
                spend = city.BaseInfo.RampartBuildSpend;
            }
            else
            {
                ei = city.Emperor.GeneralBuildBackoutDeal(city, build, directBackout);
                level = build.Level;
                spend = build.BuildSpend;
            }
            // A direct take-down reports the level the deal left and an empty time. Example: a
            // level-5 building taken down directly reports whatever level the deal set.
            if (directBackout)
            {
                // For a queued take-down, level - 1 is the level the job is heading for. Example:
                // level 5 is reported with target level 4 and the deal's time.
                targetLevel = level;
                spend = new TimeSpendInfo();
            }
            else
                targetLevel = level - 1;
            return ei;
        }

        public void OnRequestCancelBackoutBuild(int cityID, int buildNamedID, byte buildPos, short sessionID)
        {
            int level;
            ErrInfo ei = CancelBackoutBuild(GetSessionCity(sessionID, cityID), buildNamedID, buildPos, out level);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestCancelBackoutBuildOK(cityID, buildNamedID, buildPos, (byte)level));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestCancelBackoutBuildFail(ei.ErrCode, ei.ErrMsg, cityID, buildNamedID, buildPos));
        }

        private ErrInfo CancelBackoutBuild(PlayerCityInfo city, int buildNamedID, byte buildPos, out int level)
        {
            level = 0;
            // Like cancelling an upgrade, this needs only the player's city, not normal state.
            if (city == null)
                return new ErrInfo(BuildErrCity, "not the player's city");
            ErrInfo ei;
            if (buildPos == ConfigInfo.OfficialBuildPos)
            {
                // Only a take-down in progress (BackOuting) can be cancelled here.
                if (city.BaseInfo.OfficialBuildStatus != EnumBuildStatus.BackOuting)
                    return new ErrInfo(BuildErrState, "the building is not being taken down");
                ei = city.Emperor.CancelOfficialBuildBackoutDeal(city);
                level = city.BaseInfo.OfficialLevel;
            }
            else if (buildPos == ConfigInfo.RampartBuildPos)
            {
                if (city.BaseInfo.RampartBuildStatus != EnumBuildStatus.BackOuting)
                    return new ErrInfo(BuildErrState, "the building is not being taken down");
                ei = city.Emperor.CancelRampartBuildBackoutDeal(city);
                level = city.BaseInfo.RampartLevel;
            }
            else
            {
                CityBuildInfoBase build;
                ei = GetCityBuild(city, buildNamedID, buildPos, out build);
                if (ei.ErrCode != 0)
                    return ei;
                if (build.BuildStatus != EnumBuildStatus.BackOuting)
                    return new ErrInfo(BuildErrState, "the building is not being taken down");
                ei = city.Emperor.CancelGeneralBuildBackoutDeal(city, build);
                level = build.Level;
            }
            return ei;
        }

        public void OnRequestBuildAccelerate(int cityID, int buildNamedID, byte buildPos, int cimeliaID, short sessionID)
        {
            int prolongTime;
            TimeSpendInfo spend;
            ErrInfo ei = BuildAccelerate(GetSessionCity(sessionID, cityID), buildNamedID, buildPos, cimeliaID, out spend, out prolongTime);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestBuildAccelerateOK(cityID, buildNamedID, buildPos, cimeliaID, ConvertTimeSpend(spend), prolongTime));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestBuildAccelerateFail(ei.ErrCode, ei.ErrMsg, cityID, buildNamedID, buildPos, cimeliaID));
        }

        private ErrInfo BuildAccelerate(PlayerCityInfo city, int buildNamedID, byte buildPos, int cimeliaID, out TimeSpendInfo spend, out int prolongTime)
        {
            spend = new TimeSpendInfo();
            prolongTime = 0;
            // Speeding up needs only the player's city; its state is not checked.
            if (city == null)
                return new ErrInfo(BuildErrCity, "not the player's city");
            // The goods ID must be known to GoodsManager before any deal runs; whether the player
            // holds the goods is left to the deal.
            if (GoodsManager.Instance.GetGoods(cimeliaID) == null)
                return new ErrInfo(BuildErrParam, "unknown goods " + cimeliaID);
            ErrInfo ei;
            if (buildPos == ConfigInfo.OfficialBuildPos)
            {
                // Any status other than Normal is accepted, so building, upgrading and take-down
                // jobs can all be sped up.
                if (city.BaseInfo.OfficialBuildStatus == EnumBuildStatus.Normal)
                    return new ErrInfo(BuildErrState, "the building has no work running");
                ei = city.Emperor.OfficialBuildAccelerateDeal(city, cimeliaID, out prolongTime);
                spend = city.BaseInfo.OfficialBuildSpend;
            }
            else if (buildPos == ConfigInfo.RampartBuildPos)
            {
                if (city.BaseInfo.RampartBuildStatus == EnumBuildStatus.Normal)
                    return new ErrInfo(BuildErrState, "the building has no work running");
                ei = city.Emperor.RampartBuildAccelerateDeal(city, cimeliaID, out prolongTime);
                spend = city.BaseInfo.RampartBuildSpend;
            }
            else
            {
                CityBuildInfoBase build;
                ei = GetCityBuild(city, buildNamedID, buildPos, out build);
                if (ei.ErrCode != 0)
                    return ei;
                if (build.BuildStatus == EnumBuildStatus.Normal)
                    return new ErrInfo(BuildErrState, "the building has no work running");
                ei = city.Emperor.GeneralBuildAccelerateDeal(city, build, cimeliaID, out prolongTime);
                spend = build.BuildSpend;
            }
            return ei;
        }
        #endregion

        #region 科技
        public void OnTechnologyResearchQuery(int cityID, PtUpgradeQueryList upgradeQueryList, short sessionID)
        {
            PtUpgradeQueryResultList resultList = new PtUpgradeQueryResultList();
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            if (city == null)
            {
                SvSendMsg(sessionID, SendCallback.OnTechnologyResearchQueryDone(cityID, 1, resultList));
                return;
            }
            city.Emperor.RegularityCalc(city, GetTime());
            foreach (PtUpgradeQueryItem query in upgradeQueryList)
            {
                TechnologyInfo tech = TechnologyInfoManager.Instance.GetTechnology(query.NamedID);
                LevelRequireBase requireLevel = null;
                TimeSpendInfo spend = new TimeSpendInfo();
                if (tech != null && query.DoubleNum > 0)
                {
                    requireLevel = tech.GetLevelInfo(query.TargetLevel);
                    spend = city.GetTechnologyResearchTimeSpend(tech, query.TargetLevel, query.DoubleNum);
                }
                resultList.Add(CheckUpgradeRequire(city, query, requireLevel, spend));
            }
            SvSendMsg(sessionID, SendCallback.OnTechnologyResearchQueryDone(cityID, 0, resultList));
        }

        public void OnRequestTechnologyResearch(int cityID, int techNamedID, byte doubleNum, short sessionID)
        {
            int targetLevel;
            TimeSpendInfo spend;
            ErrInfo ei = TechnologyResearch(GetSessionCity(sessionID, cityID), techNamedID, doubleNum, out targetLevel, out spend);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestTechnologyResearchOK(cityID, techNamedID, (byte)targetLevel, ConvertTimeSpend(spend)));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestTechnologyResearchFail(ei.ErrCode, ei.ErrMsg, cityID, techNamedID, doubleNum));
        }

        private ErrInfo TechnologyResearch(PlayerCityInfo city, int techNamedID, byte doubleNum, out int targetLevel, out TimeSpendInfo spend)
        {
            targetLevel = 0;
            spend = new TimeSpendInfo();
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode != 0)
                return ei;
            // The technology ID is checked before doubleNum, so an unknown technology reports that
            // error even when doubleNum is also invalid.
            TechnologyInfo techItem = TechnologyInfoManager.Instance.GetTechnology(techNamedID);
            if (techItem == null)
                return new ErrInfo(BuildErrParam, "unknown technology " + techNamedID);
            if (doubleNum < 1)
                return new ErrInfo(BuildErrParam, "doubleNum must be at least 1");
            EmperorInfo emperor = city.Emperor;
            // Technologies are looked up on the emperor, not the city. A technology not yet held
            // gets a new record here, which is handed to TechnologyResearchDeal together with its
            // TechnologyItem.
            EmperorTechnologyInfo cityTech = emperor.GetTechnology((EnumNamed)techNamedID);
            if (cityTech == null)
            {
                cityTech = new EmperorTechnologyInfo();
                cityTech.TechnologyItem = techItem;
            }
            // Any research status other than Normal refuses the request, whichever city that
            // research was started in.
            if (cityTech.ResearchStatus != EnumResearchStatus.Normal)
                return new ErrInfo(BuildErrState, "the technology is being researched");
            // The research queue is counted per city. Example: with CurrTechnologyResearchNum 1
            // and GetResearchSequenceNum() 1, the request is refused.
            if (city.CurrTechnologyResearchNum >= city.GetResearchSequenceNum())
                return new ErrInfo(BuildErrQueue, "the research queue is full");
            // For a new record the level is whatever a fresh EmperorTechnologyInfo starts with,
            // and the target is one above it.
            targetLevel = cityTech.Level + 1;
            TechnologyLevelInfo levelInfo = techItem.GetLevelInfo(targetLevel);
            if (levelInfo == null)
                return new ErrInfo(BuildErrMaxLevel, "no level " + targetLevel);
            // Runs after the cheap checks and before the requirement checks, as in BuildUpgrade.
            emperor.RegularityCalc(city, GetTime());
            ei = CheckRequire(city, techNamedID, targetLevel, doubleNum, levelInfo);
            if (ei.ErrCode != 0)
                return ei;
            // The reply's time is read from the record after the deal has run.
            ei = emperor.TechnologyResearchDeal(city, cityTech, doubleNum);
            spend = cityTech.ResearchSpend;
            return ei;
        }

        /// <summary>
        /// The technology techNamedID being researched in city, or the error of the request.
        /// </summary>
        private ErrInfo GetResearchingTech(PlayerCityInfo city, int techNamedID, out EmperorTechnologyInfo cityTech)
        {
            cityTech = null;
            if (city == null)
                return new ErrInfo(BuildErrCity, "not the player's city");
            cityTech = city.Emperor.GetTechnology((EnumNamed)techNamedID);
            // Because technologies belong to the emperor, research started in another of the
            // emperor's cities is rejected here; ResearchCityID must equal this city's ID.
            if (cityTech == null || cityTech.ResearchStatus != EnumResearchStatus.Researching || cityTech.ResearchCityID != city.CityID)
                return new ErrInfo(BuildErrState, "the technology is not being researched in this city");
            return new ErrInfo();
        }

        public void OnRequestCancelTechnologyResearch(int cityID, int techNamedID, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            EmperorTechnologyInfo cityTech;
            ErrInfo ei = GetResearchingTech(city, techNamedID, out cityTech);
            if (ei.ErrCode == 0)
                ei = city.Emperor.CancelTechnologyResearchDeal(city, cityTech, true);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestCancelTechnologyResearchOK(cityID, techNamedID, (byte)cityTech.Level));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestCancelTechnologyResearchFail(ei.ErrCode, ei.ErrMsg, cityID, techNamedID));
        }

        public void OnRequestTechnologyResearchAccelerate(int cityID, int techNamedID, int cimeliaID, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            EmperorTechnologyInfo cityTech;
            int prolongTime = 0;
            ErrInfo ei = GetResearchingTech(city, techNamedID, out cityTech);
            // The goods check runs only when the research lookup succeeded, so the first error
            // found is the one reported.
            if (ei.ErrCode == 0 && GoodsManager.Instance.GetGoods(cimeliaID) == null)
                ei = new ErrInfo(BuildErrParam, "unknown goods " + cimeliaID);
            if (ei.ErrCode == 0)
                ei = city.Emperor.TechnologyResearchAccelerateDeal(city, cityTech, cimeliaID, out prolongTime);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestTechnologyResearchAccelerateOK(cityID, techNamedID, cimeliaID, ConvertTimeSpend(cityTech.ResearchSpend), prolongTime));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestTechnologyResearchAccelerateFail(ei.ErrCode, ei.ErrMsg, cityID, techNamedID, cimeliaID));
        }
        #endregion

        #region 士兵
        public void OnSoliderRecruitQuery(int cityID, byte barrackPosPos, PtUpgradeQueryList upgradeQueryList, short sessionID)
        {
            PtUpgradeQueryResultList resultList = new PtUpgradeQueryResultList();
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            // Resolves the barrack by position; a missing city or an empty barrack position gets
            // result 1 and an empty list.
            CityManageBuildInfo barrack = city != null ? city.GetManageBuild(barrackPosPos) : null;
            if (barrack == null)
            {
                SvSendMsg(sessionID, SendCallback.OnSoliderRecruitQueryDone(cityID, barrackPosPos, 1, resultList));
                return;
            }
            city.Emperor.RegularityCalc(city, GetTime());
            foreach (PtUpgradeQueryItem query in upgradeQueryList)
            {
                SoldierInfo soldier = SoldierInfoManager.Instance.GetItem(query.NamedID);
                TimeSpendInfo spend = new TimeSpendInfo();
                // A soldier that cannot be trained in this kind of barrack is treated as unknown,
                // so its item gets Result 2.
                if (soldier != null && (int)barrack.BuildItem.NamedID != soldier.BuildRequireID)
                    soldier = null;
                // The time for a single soldier is multiplied by the count in TargetLevel.
                // Example: 20 000 ms per soldier for 10 soldiers gives 200 000 ms.
                if (soldier != null && query.DoubleNum > 0)
                    spend = MultiplySpend(city.GetSoldierTrainTimeSpend(soldier, query.DoubleNum, barrack), query.TargetLevel);
                // The SoldierInfo is itself passed as the requirement info, with the count in
                // TargetLevel; a count of 0 or less passes null and gives Result 2.
                resultList.Add(CheckUpgradeRequire(city, query, query.TargetLevel > 0 ? soldier : null, spend));
            }
            SvSendMsg(sessionID, SendCallback.OnSoliderRecruitQueryDone(cityID, barrackPosPos, 0, resultList));
        }

        public void OnRequestRecruitSolider(int cityID, byte barrackPos, int soldierID, int recruitNum, byte doubleNum, short sessionID)
        {
            CitySoldierTrainInfo soldierTrain;
            ErrInfo ei = RecruitSolider(GetSessionCity(sessionID, cityID), barrackPos, soldierID, recruitNum, doubleNum, out soldierTrain);
            // The last flag is true when the order's start time is still at or below the fixed
            // floor date, meaning the deal gave the order no start time.
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestRecruitSoliderOK(cityID, barrackPos, soldierID, recruitNum, soldierTrain.RecruitID,
                    ConvertTimeSpend(soldierTrain.TrainSpend), soldierTrain.TrainStartTime <= Convert.ToDateTime("1900-01-01")));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestRecruitSoliderFail(ei.ErrCode, ei.ErrMsg, cityID, barrackPos, soldierID, recruitNum, doubleNum));
        }

        private ErrInfo RecruitSolider(PlayerCityInfo city, byte barrackPos, int soldierID, int recruitNum, byte doubleNum, out CitySoldierTrainInfo soldierTrain)
        {
            soldierTrain = null;
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode != 0)
                return ei;
            SoldierInfo soldier = SoldierInfoManager.Instance.GetItem(soldierID);
            if (soldier == null)
                return new ErrInfo(BuildErrParam, "unknown soldier " + soldierID);
            // Both counts must be at least 1. A zero count would otherwise pass the population and
            // requirement checks at no cost.
            if (recruitNum < 1 || doubleNum < 1)
                return new ErrInfo(BuildErrParam, "recruitNum and doubleNum must be at least 1");
            CityManageBuildInfo barrack = city.GetManageBuild(barrackPos);
            // The barrack must be built (level at least 1) and must be the building kind the
            // soldier requires.
            if (barrack == null || barrack.Level < 1 || (int)barrack.BuildItem.NamedID != soldier.BuildRequireID)
                return new ErrInfo(BuildErrParam, "no barrack for soldier " + soldierID + " at position " + barrackPos);
            int recruitSequenceNum = city.GetRecruitSequenceNum(barrack);
            int recruitWaitSequenceNum = city.GetRecruitWaitSequenceNum(barrack);
            // The request is refused only when both the running queue and the waiting queue are
            // full; otherwise the deal decides which one the order joins, using the two sizes
            // passed to it.
            if (city.CurrRecruitNum(barrackPos) >= recruitSequenceNum && city.CurrRecruitWaitNum(barrackPos) >= recruitWaitSequenceNum)
                return new ErrInfo(BuildErrQueue, "the recruit queue is full");
            city.Emperor.RegularityCalc(city, GetTime());
            // Example: 50 soldiers of population 2 need 100 idle population. This is checked here,
            // after RegularityCalc, and before the other requirement checks.
            int needPopulation = recruitNum * soldier.Population;
            if (city.IdlePopulation < needPopulation)
                return new ErrInfo(BuildErrRequire, string.Format("Population needs {0}, has {1}", needPopulation, city.IdlePopulation));
            // recruitNum is passed as the target level, so requirements are checked for the whole
            // count.
            ei = CheckRequire(city, soldierID, recruitNum, doubleNum, soldier);
            if (ei.ErrCode != 0)
                return ei;

            // The new order carries the city, barrack, soldier and count. The deal fills in its
            // recruit ID, time and start, which the OK reply reads.
            soldierTrain = new CitySoldierTrainInfo();
            soldierTrain.City = city;
            soldierTrain.Barracks = barrack;
            soldierTrain.SoldierItem = soldier;
            soldierTrain.RecruitNum = recruitNum;
            return city.Emperor.SoliderRecruitDeal(city, barrack, soldierTrain, recruitSequenceNum, recruitWaitSequenceNum, doubleNum);
        }

        /// <summary>
        /// The recruit order recruitID of the barrack at barrackPos, or the error of the request.
        /// </summary>
        private ErrInfo GetSoldierTrain(PlayerCityInfo city, byte barrackPos, string recruitID, out CitySoldierTrainInfo soldierTrain)
        {
            soldierTrain = null;
            if (city == null)
                return new ErrInfo(BuildErrCity, "not the player's city");
            // An empty barrack position leaves soldierTrain null and gives the same error as an
            // unknown recruit ID.
            CityManageBuildInfo barrack = city.GetManageBuild(barrackPos);
            if (barrack != null)
                soldierTrain = city.GetSoldierTrain(barrack, recruitID);
            if (soldierTrain == null)
                return new ErrInfo(BuildErrParam, "no recruit order " + recruitID + " at position " + barrackPos);
            return new ErrInfo();
        }

        public void OnRequestCancelRecruitSolider(int cityID, byte barrackPos, string recruitID, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            CitySoldierTrainInfo soldierTrain;
            // Starts as an empty string so the OK reply always has a value, and the cancel deal
            // supplies the real next ID.
            string nextRecruitID = "";
            ErrInfo ei = GetSoldierTrain(city, barrackPos, recruitID, out soldierTrain);
            // Runs only after GetSoldierTrain found the order, so city is not null here.
            if (ei.ErrCode == 0)
                ei = city.Emperor.CancelSoliderRecruitDeal(city, soldierTrain, out nextRecruitID);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestCancelSoldierTrainOK(cityID, barrackPos, recruitID, nextRecruitID));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestCancelSoldierTrainFail(ei.ErrCode, ei.ErrMsg, cityID, barrackPos, recruitID));
        }

        public void OnRequestRecruitSoliderAccelerate(int cityID, byte barrackPos, string recruitID, int cimeliaID, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            CitySoldierTrainInfo soldierTrain;
            int prolongTime = 0;
            ErrInfo ei = GetSoldierTrain(city, barrackPos, recruitID, out soldierTrain);
            if (ei.ErrCode == 0 && GoodsManager.Instance.GetGoods(cimeliaID) == null)
                ei = new ErrInfo(BuildErrParam, "unknown goods " + cimeliaID);
            if (ei.ErrCode == 0)
                ei = city.Emperor.RecruitSoliderAccelerateDeal(city, soldierTrain, cimeliaID, out prolongTime);
            // The reply's time is read from the order after the deal.
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestRecruitSoliderAccelerateOK(cityID, barrackPos, recruitID, cimeliaID, ConvertTimeSpend(soldierTrain.TrainSpend), prolongTime));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestRecruitSoliderAccelerateFail(ei.ErrCode, ei.ErrMsg, cityID, barrackPos, recruitID, cimeliaID));
        }

        public void OnRequestDismissSolider(int cityID, int soldierID, int dismissNum, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            CitySoldierInfo citySoldier = null;
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode == 0)
            {
                citySoldier = city.GetHoldedSoldier(soldierID);
                // The count must be between 1 and the number the city holds. Example: holding 30,
                // dismissing 31 or 0 is refused.
                if (citySoldier == null || dismissNum < 1 || dismissNum > citySoldier.Num)
                    ei = new ErrInfo(BuildErrParam, "the city does not hold " + dismissNum + " of soldier " + soldierID);
            }
            if (ei.ErrCode == 0)
            {
                // The city is brought up to GetTime() only once the request has passed its checks.
                city.Emperor.RegularityCalc(city, GetTime());
                ei = city.Emperor.SoldierDismissDeal(city, citySoldier, dismissNum);
            }
            // The OK reply sends citySoldier.Num as read after the deal, the count left in the
            // city.
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestDismissSoliderOK(cityID, soldierID, dismissNum, citySoldier.Num));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestDismissSoliderFail(ei.ErrCode, ei.ErrMsg, cityID, soldierID, dismissNum));
        }
        #endregion

        #region 城防
        public void OnDefenceBuildQuery(int cityID, PtUpgradeQueryList upgradeQueryList, short sessionID)
        {
            PtUpgradeQueryResultList resultList = new PtUpgradeQueryResultList();
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            if (city == null)
            {
                SvSendMsg(sessionID, SendCallback.OnDefenceBuildQueryDone(cityID, 1, resultList));
                return;
            }
            city.Emperor.RegularityCalc(city, GetTime());
            foreach (PtUpgradeQueryItem query in upgradeQueryList)
            {
                DefenceInfo defence = DefenceInfoManager.Instance.GetItem(query.NamedID);
                TimeSpendInfo spend = new TimeSpendInfo();
                // As with soldiers, the time for one unit is multiplied by the count in
                // TargetLevel, with a floor of one second.
                if (defence != null && query.DoubleNum > 0)
                    spend = MultiplySpend(city.GetDefenceBuildTimeSpend(defence, query.DoubleNum), query.TargetLevel);
                // The DefenceInfo is the requirement info, with the count in TargetLevel.
                PtUpgradeQueryResultItem item = CheckUpgradeRequire(city, query, query.TargetLevel > 0 ? defence : null, spend);
                // Result 0 is only possible when defence was passed in, so defence is set whenever
                // Space is read. Example: 40 used + 5 × 3 = 55 against space 50 turns the result
                // into 1, and no reason is added for it.
                if (item.Result == 0 && city.GetUsedRampartSpace() + defence.Space * query.TargetLevel > city.GetRampartSpace())
                    item.Result = 1;
                resultList.Add(item);
            }
            SvSendMsg(sessionID, SendCallback.OnDefenceBuildQueryDone(cityID, 0, resultList));
        }

        public void OnRequestBuildDefence(int cityID, int defenceID, int buildNum, byte doubleNum, short sessionID)
        {
            CityDefenceBuildInfo defenceBuild;
            ErrInfo ei = BuildDefence(GetSessionCity(sessionID, cityID), defenceID, buildNum, doubleNum, out defenceBuild);
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestBuildDefenceOK(cityID, defenceID, buildNum, defenceBuild.BuildID,
                    ConvertTimeSpend(defenceBuild.BuildSpend), defenceBuild.BuildStartTime <= Convert.ToDateTime("1900-01-01")));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestBuildDefenceFail(ei.ErrCode, ei.ErrMsg, cityID, defenceID, buildNum, doubleNum));
        }

        private ErrInfo BuildDefence(PlayerCityInfo city, int defenceID, int buildNum, byte doubleNum, out CityDefenceBuildInfo defenceBuild)
        {
            defenceBuild = null;
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode != 0)
                return ei;
            DefenceInfo defence = DefenceInfoManager.Instance.GetItem(defenceID);
            if (defence == null)
                return new ErrInfo(BuildErrParam, "unknown defence " + defenceID);
            if (buildNum < 1 || doubleNum < 1)
                return new ErrInfo(BuildErrParam, "buildNum and doubleNum must be at least 1");
            // The queue is refused only when both the running and the waiting defence queues are
            // full, as with recruiting.
            int sequenceNum = city.GetDefenceBuildSequenceNum();
            int waitSequenceNum = city.GetDefenceBuildWaitSequenceNum();
            if (city.CurrDefenceBuildNum >= sequenceNum && city.CurrDefenceBuildWaitNum >= waitSequenceNum)
                return new ErrInfo(BuildErrQueue, "the defence queue is full");
            // Example: 40 space used plus 3 defences of space 5 needs 55; with rampart space 50
            // the request fails.
            int needSpace = city.GetUsedRampartSpace() + defence.Space * buildNum;
            if (needSpace > city.GetRampartSpace())
                return new ErrInfo(BuildErrRequire, string.Format("rampart space needs {0}, has {1}", needSpace, city.GetRampartSpace()));
            // Unlike the other build jobs, the space check here runs before RegularityCalc.
            city.Emperor.RegularityCalc(city, GetTime());
            ei = CheckRequire(city, defenceID, buildNum, doubleNum, defence);
            if (ei.ErrCode != 0)
                return ei;

            // The deal receives the new order and both queue sizes, and it sets the BuildID, time
            // and start time that the OK reply reads.
            defenceBuild = new CityDefenceBuildInfo();
            defenceBuild.City = city;
            defenceBuild.DefenceItem = defence;
            defenceBuild.BuildNum = buildNum;
            return city.Emperor.DefenceBuildDeal(city, defenceBuild, sequenceNum, waitSequenceNum, doubleNum);
        }

        public void OnRequestCancelBuildDefence(int cityID, string buildID, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            string nextBuildID = "";
            ErrInfo ei;
            if (city == null)
                ei = new ErrInfo(BuildErrCity, "not the player's city");
            else
            {
                // Cancelling needs only the player's city, and the order is found by its build ID
                // alone.
                CityDefenceBuildInfo defenceBuild = city.GetDefenceBuild(buildID);
                if (defenceBuild == null)
                    ei = new ErrInfo(BuildErrParam, "no defence build " + buildID);
                else
                    ei = city.Emperor.CancelDefenceBuildDeal(city, defenceBuild, out nextBuildID);
            }
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestCancelBuildDefenceOK(cityID, buildID, nextBuildID));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestCancelBuildDefenceFail(ei.ErrCode, ei.ErrMsg, cityID, buildID));
        }

        public void OnRequestBackoutDefence(int cityID, int defenceID, int backoutNum, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            CityDefenceInfo cityDefence = null;
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode == 0)
            {
                cityDefence = city.GetHoldedDefence(defenceID);
                // The count must be between 1 and the number the city holds, as with dismissing
                // soldiers.
                if (cityDefence == null || backoutNum < 1 || backoutNum > cityDefence.Num)
                    ei = new ErrInfo(BuildErrParam, "the city does not hold " + backoutNum + " of defence " + defenceID);
            }
            if (ei.ErrCode == 0)
            {
                city.Emperor.RegularityCalc(city, GetTime());
                ei = city.Emperor.DefenceBackoutDeal(city, cityDefence, backoutNum);
            }
            // The OK reply sends cityDefence.Num as read after the deal.
            if (ei.ErrCode == 0)
                SvSendMsg(sessionID, SendCallback.OnRequestBackoutDefenceOK(cityID, defenceID, backoutNum, cityDefence.Num));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestBackoutDefenceFail(ei.ErrCode, ei.ErrMsg, cityID, defenceID, backoutNum));
        }

        /// <summary>
        /// 修复城墙: brings the rampart's endurance up to the Endure of its level; every point
        /// repaired costs the level's Vindicate in stone (the rampart's upkeep resource, whose
        /// lack lets the endurance decay). The city and its stone are saved.
        /// </summary>
        public void OnRequestRepairRampart(int cityID, short sessionID)
        {
            PlayerCityInfo city = GetSessionCity(sessionID, cityID);
            int repairPoint;
            string errMsg = RepairRampart(city, out repairPoint);
            // An empty message means success. This path reports only messages; it has no error
            // codes.
            if (errMsg == "")
                SvSendMsg(sessionID, SendCallback.OnRequestRepairRampartOK(cityID, repairPoint));
            else
                SvSendMsg(sessionID, SendCallback.OnRequestRepairRampartFail(cityID, errMsg));
        }

        private string RepairRampart(PlayerCityInfo city, out int repairPoint)
        {
            repairPoint = 0;
            ErrInfo ei = CheckCityNormal(city);
            if (ei.ErrCode != 0)
                return ei.ErrMsg;
            // The level info of the current rampart level gives both the full endurance (Endure)
            // and the stone per point (Vindicate).
            RampartLevelInfo rampartLevel = RampartLevelInfoManager.Instance.GetItem(city.BaseInfo.RampartLevel);
            if (rampartLevel == null)
                return "the city has no rampart";
            // Example: Endure 1000 and current endurance 940 give 60 points to repair.
            repairPoint = rampartLevel.Endure - city.GetRampartEndure();
            // An endurance already at or above Endure needs no repair, and the reply reports 0
            // points.
            if (repairPoint <= 0)
            {
                repairPoint = 0;
                return "the rampart needs no repair";
            }
            // RegularityCalc runs before the stone is read, so the cost is checked against the
            // stone held as of GetTime().
            city.Emperor.RegularityCalc(city, GetTime());
            CityResourceInfo stone = city.BaseInfo.GetResource(EnumNamed.Stone);
            // The multiplication is done in long. Example: 60 points at Vindicate 2 cost 120
            // stone.
            long cost = (long)repairPoint * rampartLevel.Vindicate;
            // A zero cost needs no stone at all. Otherwise a city without a stone record, or with
            // too little stone, is refused before anything changes.
            if (cost > 0 && (stone == null || stone.Num < cost))
                return string.Format("Stone needs {0}, has {1}", cost, stone != null ? (long)stone.Num : 0);
            // The stone is taken first, then endurance is raised by exactly the missing points,
            // and its change time is set to now.
            if (stone != null)
                stone.Num -= cost;
            city.Endurance += repairPoint;
            city.EnduranceChangeTime = GetTime();

            // The city save and the stone save are pushed together as one batch, both with
            // OnSaveRepairRampartFinish as their callback.
            ArrayList items = new ArrayList();
            items.Add(DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSaveRepairRampartFinish), new object[] { city }, true));
            if (stone != null)
                items.Add(DbAccessItemGen.Instance.GenSaveCityResourceInfoItem(city.Emperor, city, stone, new DbAccessItem.OnFinishAsync(OnSaveRepairRampartFinish), new object[] { city }, true));
            DbAccessPool.MainDbAccess.Push(items);
            // The OK reply is sent as soon as the saves are queued. A save that fails later is
            // only logged and does not change the reply.
            return "";
        }

        private void OnSaveRepairRampartFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams holds the city passed when the item was created. Each of the two save
            // items reaches this method on its own.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveRepairRampart Fail : CityID = {0}, ErrCode = {1}, ErrMsg = {2}.", city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }
        #endregion
    }
}
