/*
 * Turns game-state objects for technology research, soldier recruiting, defence building and
 * generals into stored-procedure calls for the main database. Every method follows one pattern: it
 * reads values from its arguments, wraps each in a named and typed parameter from
 * DbAccessPool.MainDbAccess.DbComponent, appends them in order to an ArrayList, and packs that
 * list with a procedure name and the caller's onFinish, finishParam and onFinishOnlyDealError into
 * a new DbAccessItem. The methods share no state with each other and can be called in any order.
 * When an optional "next" queue entry is null, the cancel and finish methods send an empty string
 * and 1900-01-01 in its place.
 */
using System.Collections;
using ServerUtility;
using static ServerUtility.HTDBBaseFunc;

namespace FengShenServer
{
    public partial class DbAccessItemGen
    {
        #region 主要

        #region 皇帝相关

        /// <summary>
        /// Builds the item for xsp_SaveCancelTechnologyResearchDeal from three values: the
        /// emperor's UserID, the technology's NamedID and the technology's Level. The callback, its
        /// parameters and the error-only flag go to the DbAccessItem unchanged. After constructing
        /// the item, the method makes no further call; it simply returns the item.
        /// </summary>
        public DbAccessItem GenSaveCancelTechnologyResearchDealItem(EmperorInfo emperor, EmperorTechnologyInfo tech, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The parameters are added in a fixed order and each has a fixed name and declared
            // type. Those names, order and types are all the item carries about the procedure's
            // signature, so any change here has to stay in step with the stored procedure.
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", emperor.UserID, false);
            paramList.Add(param);
            // NamedID is cast to int before it is wrapped, while the declared database type is
            // smallint.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_namedID", "smallint", (int)tech.TechnologyItem.NamedID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_level", "tinyint", tech.Level, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveCancelTechnologyResearchDeal", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveTechnologyResearchAccelerateDeal. It identifies the research
        /// by UserID and NamedID and then sends the research time that remains after acceleration,
        /// split into four parts.
        /// </summary>
        public DbAccessItem GenSaveTechnologyResearchAccelerateDealItem(EmperorInfo emperor, EmperorTechnologyInfo tech, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", emperor.UserID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_namedID", "smallint", (int)tech.TechnologyItem.NamedID, false);
            paramList.Add(param);
            // ResearchSpend is sent as four separate tinyint fields rather than one total. For
            // example, a spend holding 1 day, 2 hours, 30 minutes and 5 seconds goes out as 1, 2,
            // 30 and 5 in the order day, hour, minute, second.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_researchSpendDay", "tinyint", tech.ResearchSpend.Day, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_researchSpendHour", "tinyint", tech.ResearchSpend.Hour, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_researchSpendMinute", "tinyint", tech.ResearchSpend.Minute, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_researchSpendSecond", "tinyint", tech.ResearchSpend.Second, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveTechnologyResearchAccelerateDeal", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        #endregion

        #region 士兵训练相关

        /// <summary>
        /// Builds the item for xsp_SaveSoliderRecruitDeal, which records one recruit order in a
        /// city's barracks queue. The order is keyed by its RecruitID string, and the item carries
        /// the city, barracks position, soldier type, count, two timestamps and the training spend.
        /// </summary>
        public DbAccessItem GenSaveSoliderRecruitDealItem(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recruitID", "string", soldierTrain.RecruitID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            // The barracks is identified by its Position within the city, not by its own id, so
            // the pair of city ID and position is what locates it.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_barracksPos", "tinyint", soldierTrain.Barracks.Position, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_soldierID", "smallint", soldierTrain.SoldierItem.SoldierID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recruitNum", "int", soldierTrain.RecruitNum, false);
            paramList.Add(param);
            // RecruitTime and TrainStartTime are two separate datetimes, so a queued order can be
            // recorded at one time and start training at a later one.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recruitTime", "datetime", soldierTrain.RecruitTime, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainStartTime", "datetime", soldierTrain.TrainStartTime, false);
            paramList.Add(param);
            // TrainSpend is sent as day, hour, minute and second components, in the same
            // four-field split used for research.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendDay", "tinyint", soldierTrain.TrainSpend.Day, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendHour", "tinyint", soldierTrain.TrainSpend.Hour, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendMinute", "tinyint", soldierTrain.TrainSpend.Minute, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendSecond", "tinyint", soldierTrain.TrainSpend.Second, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveSoliderRecruitDeal", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveCancelSoliderRecruitDeal. It names the cancelled order and,
        /// when there is one, the order that follows it in the queue together with that order's new
        /// start time.
        /// </summary>
        public DbAccessItem GenSaveCancelSoliderRecruitDealItem(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, CitySoldierTrainInfo nextSoldierTrain, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recruitID", "string", soldierTrain.RecruitID, false);
            paramList.Add(param);
            // A null nextSoldierTrain becomes an empty RecruitID, so the parameter is always
            // present even when the cancelled order was the last one in the queue.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextRecruitID", "string", nextSoldierTrain != null ? nextSoldierTrain.RecruitID : "", false);
            paramList.Add(param);
            // When there is no next order, 1900-01-01 stands in for the start time so the datetime
            // parameter is still sent. Convert.ToDateTime parses this string again on every call.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextTrainStartTime", "datetime", nextSoldierTrain != null ? nextSoldierTrain.TrainStartTime : System.Convert.ToDateTime("1900-01-01"), false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveCancelSoliderRecruitDeal", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveOnSoldierTrainFinish. It sends the finished order's
        /// RecruitID plus six fields describing the next order in the queue. Both branches below
        /// add the same six parameter names in the same order, so the list always holds seven
        /// entries.
        /// </summary>
        public DbAccessItem GenSaveOnSoldierTrainFinishItem(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, CitySoldierTrainInfo nextSoldierTrain, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recruitID", "string", soldierTrain.RecruitID, false);
            paramList.Add(param);
            // With a next order present, its RecruitID, TrainStartTime and TrainSpend components
            // are sent. These let the next order take over as the one being trained.
            if (nextSoldierTrain != null)
            {
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextRecruitID", "string", nextSoldierTrain.RecruitID, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainStartTime", "datetime", nextSoldierTrain.TrainStartTime, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendDay", "tinyint", nextSoldierTrain.TrainSpend.Day, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendHour", "tinyint", nextSoldierTrain.TrainSpend.Hour, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendMinute", "tinyint", nextSoldierTrain.TrainSpend.Minute, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendSecond", "tinyint", nextSoldierTrain.TrainSpend.Second, false);
                paramList.Add(param);
            }
            else
            {
                // With no next order, the six fields are filled with neutral values: an empty ID,
                // 1900-01-01 and four zeros. The procedure therefore receives the same shape of
                // call whether or not the queue is empty.
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextRecruitID", "string", "", false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainStartTime", "datetime", System.Convert.ToDateTime("1900-01-01"), false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendDay", "tinyint", 0, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendHour", "tinyint", 0, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendMinute", "tinyint", 0, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendSecond", "tinyint", 0, false);
                paramList.Add(param);
            }

            DbAccessItem item = new DbAccessItem("xsp_SaveOnSoldierTrainFinish", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveRecruitSoliderAccelerateDeal. Only the RecruitID and the
        /// four TrainSpend components are sent, because the order is located by its ID alone.
        /// </summary>
        public DbAccessItem GenSaveRecruitSoliderAccelerateDealItem(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recruitID", "string", soldierTrain.RecruitID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendDay", "tinyint", soldierTrain.TrainSpend.Day, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendHour", "tinyint", soldierTrain.TrainSpend.Hour, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendMinute", "tinyint", soldierTrain.TrainSpend.Minute, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_trainSpendSecond", "tinyint", soldierTrain.TrainSpend.Second, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveRecruitSoliderAccelerateDeal", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveSoldierDismiss from a city ID, a soldier type and a count.
        /// Unlike the recruit methods, it takes the raw soldierID and dismissNum integers instead
        /// of a CitySoldierTrainInfo.
        /// </summary>
        public DbAccessItem GenSaveSoldierDismissItem(PlayerCityInfo city, int soldierID, int dismissNum, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_soldierID", "smallint", soldierID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_dismissNum", "int", dismissNum, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveSoldierDismiss", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        #endregion

        #region 防御建设相关

        /// <summary>
        /// Builds the item for xsp_SaveDefenceBuildDeal, the defence counterpart of
        /// GenSaveSoliderRecruitDealItem. It sends the BuildID, city ID, DefenceID, BuildNum,
        /// LayoutTime, BuildStartTime and the four BuildSpend components.
        /// </summary>
        public DbAccessItem GenSaveDefenceBuildDealItem(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildID", "string", defenceBuild.BuildID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_defenceID", "smallint", defenceBuild.DefenceItem.DefenceID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildNum", "int", defenceBuild.BuildNum, false);
            paramList.Add(param);
            // LayoutTime plays the same part here that RecruitTime plays for soldiers. It is a
            // separate datetime from BuildStartTime, so the time an order is placed and the time
            // it starts building can differ.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_layoutTime", "datetime", defenceBuild.LayoutTime, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildStartTime", "datetime", defenceBuild.BuildStartTime, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendDay", "tinyint", defenceBuild.BuildSpend.Day, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendHour", "tinyint", defenceBuild.BuildSpend.Hour, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendMinute", "tinyint", defenceBuild.BuildSpend.Minute, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendSecond", "tinyint", defenceBuild.BuildSpend.Second, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveDefenceBuildDeal", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveCancelDefenceBuildDeal, mirroring the soldier cancel method.
        /// The item holds the cancelled BuildID, the next BuildID or "", and the next start time or
        /// 1900-01-01.
        /// </summary>
        public DbAccessItem GenSaveCancelDefenceBuildDealItem(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild, CityDefenceBuildInfo nextDefenceBuild, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildID", "string", defenceBuild.BuildID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextBuildID", "string", nextDefenceBuild != null ? nextDefenceBuild.BuildID : "", false);
            paramList.Add(param);
            // With a null nextDefenceBuild, both next-item parameters are still sent. They carry
            // an empty ID and the 1900-01-01 sentinel date.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextBuildStartTime", "datetime", nextDefenceBuild != null ? nextDefenceBuild.BuildStartTime : System.Convert.ToDateTime("1900-01-01"), false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveCancelDefenceBuildDeal", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveOnDefenceBuildFinish. Each branch adds six parameters after
        /// p_buildID, giving seven in total. The names are p_buildStartTime and p_buildSpend*,
        /// without a "next" prefix, even though the values come from nextDefenceBuild.
        /// </summary>
        public DbAccessItem GenSaveOnDefenceBuildFinishItem(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild, CityDefenceBuildInfo nextDefenceBuild, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildID", "string", defenceBuild.BuildID, false);
            paramList.Add(param);
            if (nextDefenceBuild != null)
            {
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextBuildID", "string", nextDefenceBuild.BuildID, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildStartTime", "datetime", nextDefenceBuild.BuildStartTime, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendDay", "tinyint", nextDefenceBuild.BuildSpend.Day, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendHour", "tinyint", nextDefenceBuild.BuildSpend.Hour, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendMinute", "tinyint", nextDefenceBuild.BuildSpend.Minute, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendSecond", "tinyint", nextDefenceBuild.BuildSpend.Second, false);
                paramList.Add(param);
            }
            else
            {
                // With no next build, the same parameter names get an empty ID, 1900-01-01 and
                // zero for each of the four spend components.
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_nextBuildID", "string", "", false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildStartTime", "datetime", System.Convert.ToDateTime("1900-01-01"), false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendDay", "tinyint", 0, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendHour", "tinyint", 0, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendMinute", "tinyint", 0, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buildSpendSecond", "tinyint", 0, false);
                paramList.Add(param);
            }

            DbAccessItem item = new DbAccessItem("xsp_SaveOnDefenceBuildFinish", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveDefenceBackout from a city ID, a defence type and a count.
        /// Like the soldier dismiss method, it takes raw integers rather than a
        /// CityDefenceBuildInfo.
        /// </summary>
        public DbAccessItem GenSaveDefenceBackoutItem(PlayerCityInfo city, int defenceID, int backoutNum, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_defenceID", "smallint", defenceID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_backoutNum", "int", backoutNum, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveDefenceBackout", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        #endregion

        #region 武将相关

        /// <summary>
        /// Builds the item for xsp_SaveRecruitInHotelGeneral, sending a full snapshot of the
        /// general with 25 fields after the city ID. The general is identified by Name. Its
        /// identity, type and level come first, followed by pay and growth, experience, current and
        /// base strength and energy, devotion and potential, base and initial attribute values, and
        /// finally State.
        /// </summary>
        public DbAccessItem GenSaveRecruitInHotelGeneralItem(PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", general.Name, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ShowName", "varchar", general.ShowName, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Gender", "tinyint", general.Gender, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Icon", "int", general.Icon, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Church", "tinyint", general.Church, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GeneralType", "tinyint", general.GeneralType, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_professionType", "tinyint", general.ProfessionType, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Level", "tinyint", general.Level, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Pay", "int", general.Pay, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_genGu", "int", general.GenGu, false);
            paramList.Add(param);
            // When ConfigInfo.Instance.NoSave is set, experience is written as 0 instead of
            // CurrExp. The 0L literal keeps both branches of the conditional as long, which
            // matches the bigint declaration.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CurrExp", "bigint", ConfigInfo.Instance.NoSave ? 0L : general.CurrExp, false);
            paramList.Add(param);
            // The current value is read from CurrStrengthSave and sent beside BaseStrength, and
            // energy follows the same pattern below. LastSaveCurrTime is sent with these values to
            // record when they were taken.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CurrStrength", "smallint", general.CurrStrengthSave, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Strength", "smallint", general.BaseStrength, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CurrEnergy", "smallint", general.CurrEnergySave, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Energy", "smallint", general.BaseEnergy, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LastSaveCurrTime", "datetime", general.LastSaveCurrTime, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Devotion", "tinyint", general.Devotion, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Potential", "smallint", general.Potential, false);
            paramList.Add(param);
            // Base attributes are sent first and initial attributes after them, as separate
            // parameters, so the procedure receives both the current base values and the starting
            // values.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Interior", "smallint", general.BaseInterior, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Force", "smallint", general.BaseForce, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Brains", "smallint", general.BaseBrains, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_InitInterior", "smallint", general.InitInterior, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_InitForce", "smallint", general.InitForce, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_InitBrains", "smallint", general.InitBrains, false);
            paramList.Add(param);
            // State is cast to int before it is wrapped as tinyint.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_State", "tinyint", (int)general.State, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveRecruitInHotelGeneral", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveRecruitCaptivedGeneral. Only the city, the general's Name,
        /// its State and its Devotion are sent, unlike the full snapshot used for hotel recruits,
        /// so the rest of the general's record is left to what the database already holds.
        /// </summary>
        public DbAccessItem GenSaveRecruitCaptivedGeneralItem(PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", general.Name, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_State", "tinyint", general.State, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Devotion", "tinyint", general.Devotion, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveRecruitCaptivedGeneral", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveFireGeneral from the city ID and the general's Name.
        /// onFinishOnlyDealError defaults to false here, so callers may leave it out.
        /// </summary>
        public DbAccessItem GenSaveFireGeneralItem(PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", general.Name, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveFireGeneral", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveReleaseCaptivedGeneral. It sends the same two parameters as
        /// the fire method, city ID and Name, but targets a different procedure.
        /// </summary>
        public DbAccessItem GenSaveReleaseCaptivedGeneralItem(PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", general.Name, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveReleaseCaptivedGeneral", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveSetCityGuard, which swaps a city's guard general. Either the
        /// old or the new guard may be null, and a null guard is sent as an empty name.
        /// onFinishOnlyDealError defaults to false.
        /// </summary>
        public DbAccessItem GenSaveSetCityGuardItem(PlayerCityInfo city, GeneralInfo oldCityGuard, GeneralInfo newCityGuard, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_oldCityGuardName", "varchar", (oldCityGuard != null ? oldCityGuard.Name : ""), false);
            paramList.Add(param);
            // The old guard's experience is sent only when that guard exists and NoSave is off;
            // otherwise 0 is sent. For example, a null old guard gives a name of "" and an
            // experience of 0, whatever NoSave is set to.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_oldCityGuardExp", "int", (oldCityGuard != null && !ConfigInfo.Instance.NoSave ? oldCityGuard.CurrExp : 0L), false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newCityGuardName", "varchar", (newCityGuard != null ? newCityGuard.Name : ""), false);
            paramList.Add(param);
            // The timestamp sent with the swap is read from the city's LastSaveCityGuardExpTime,
            // not from either general.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastSaveExpTime", "datetime", city.LastSaveCityGuardExpTime, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveSetCityGuard", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveGeneralName. Unlike the other general methods, it takes a
        /// plain cityID and two strings instead of PlayerCityInfo and GeneralInfo. The general
        /// argument is passed through as-is in p_general, and the new name goes in
        /// p_newGeneralName.
        /// </summary>
        public DbAccessItem GenSaveGeneralNameItem(int cityID, string general, string newGeneralName, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", cityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_general", "varchar", general, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newGeneralName", "varchar", newGeneralName, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralName", paramList, onFinish, finishParam, onFinishOnlyDealError);

            return item;
        }

        #endregion

        #endregion
    }
}
