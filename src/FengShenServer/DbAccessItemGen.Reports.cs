/*
 * Builds DbAccessItem objects, each describing one database call, but runs none of them. Most
 * builders fill an ordered ArrayList with parameters made by DbComponent.GenStoredProcedureParam
 * and pair it with a stored procedure name. Three builders instead produce a literal SQL
 * statement. Every builder passes the completion callback, its argument array and the boolean flag
 * to the DbAccessItem constructor unchanged, and returns the item for the caller to schedule.
 * Parameters come from either SecdDbAccess (quests, reports, point fights) or MainDbAccess
 * (soldiers, bourse trades, PVP), and no state is shared between calls.
 */
#define __FULL__NAME_IN_CURRENT_NAMESPACE__

namespace FengShenServer
{
    using System;
    using static ServerUtility.HTDBBaseFunc;
    using System.Collections;
    
    public partial class DbAccessItemGen
    {
        /// <summary>
        /// Maps one UserQuest onto the eight inputs of xsp_SaveUserQuest: the user id, then the
        /// quest id, status and the accept/finish/fail timestamps and counters read from uq. uq is
        /// only read, never changed. A null uq throws NullReferenceException as soon as uq.QuestId
        /// is read, before any item exists. The item is only built here; nothing reaches the
        /// database until the caller hands it on.
        /// </summary>
        public DbAccessItem GenSaveUserQuestItem(int userid, FengShenServer.Game.UserQuest uq, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();
            storedParamList.Clear();

            // Parameter objects for this method come from the SecdDbAccess component, so a change
            // to that component's type mapping affects how these values are described. Every
            // GenStoredProcedureParam call in this class passes false as its last argument.
            StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_userId", "int", userid, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_questId", "int", uq.QuestId, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_status", "int", uq.Status, false);
            storedParamList.Add(param);

            // The three time fields are labelled "datetime" and the two counters "int". The list
            // keeps the order in which items are added, which is user, quest, status, accept time,
            // last finish time, finish count, last fail time and fail count.
            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_acceptTime", "datetime", uq.AcceptTime, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_lastFinishTime", "datetime", uq.LastFinishTime, false); 
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_finishCount", "int", uq.FinishCount, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_lastFailTime", "datetime", uq.LastFailTime, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_failCount", "int", uq.FailCount, false);
            storedParamList.Add(param);

            // The procedure name and the filled list are stored together with the caller's
            // callback, finishParam and flag, which are forwarded exactly as received.
            DbAccessItem dbAccessItem = new DbAccessItem("xsp_SaveUserQuest", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Builds three parameters for xsp_SaveSoldierForQuest: city id, soldier id and recruit
        /// count. Unlike the quest builder above, it takes them from the MainDbAccess component.
        /// The three ints go in as given, with no range or zero check here.
        /// </summary>
        public DbAccessItem GenSaveSoldierForQuestItem(int city, int soldier, int num, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_soldierID", "smallint", soldier, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recruitNum", "int", num, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_SaveSoldierForQuest", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Produces a literal UPDATE statement, not a stored procedure call, that sets OfficialPos
        /// in emperorinfo for one UserID. In the format string, {0} is the user id and {1} is the
        /// processed title.
        /// </summary>
        public DbAccessItem GenSaveEmperorTitleItem(int userid, string title, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // A null title becomes an empty string, so OfficialPos is set to ''. Each backslash is
            // doubled and each single quote is doubled before insertion. For example, the title
            // a'b\c becomes a''b\\c, giving: update emperorinfo set OfficialPos='a''b\\c' where
            // UserID=42 when userid is 42.
            DbAccessItem item = new DbAccessItem(string.Format("update emperorinfo set OfficialPos='{1}' where UserID={0}", userid, (title ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''")),
                                                                        onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// Builds a literal SELECT over the report table for one user. Rows come back newest
        /// createTime first, and rows with the same createTime are ordered by higher reportid
        /// first. For userid 42 the text is: select * from report where userId=42 order by
        /// createTime desc, reportid desc;. Because the id is an int, only digits and an optional
        /// minus sign can appear in it.
        /// </summary>
        public DbAccessItem GenGetUserReportsItem(int userid, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            DbAccessItem item = new DbAccessItem("select * from report where userId=" + userid.ToString() + " order by createTime desc, reportid desc;",
                                                                        onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// Builds the nine inputs of xsp_AddReport: user id, then category, title, start, startPos,
        /// occur, occurPos and content as "string" parameters, then blobContent as a "blob". The
        /// report text is therefore sent twice, once as a string and once as raw bytes. None of the
        /// strings or the byte array is checked for null or replaced here.
        /// </summary>
        public DbAccessItem GenAddReportItem(int userid, string category, string title, string start, string startPos, string occur, string occurPos, string content, byte[] blobContent, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", userid, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_category", "string", category, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_title", "string", title, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_start", "string", start, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_startPos", "string", startPos, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_occur", "string", occur, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_occurPos", "string", occurPos, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_content", "string", content, false);
            storedParamList.Add(param);

            // The byte array goes last, after every string field, and uses the "blob" label that
            // the other binary fields in this class also use.
            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_blobContent", "blob", blobContent, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_AddReport", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Produces a literal DELETE on guildreport by row id. For id 7 the text is delete from
        /// guildreport where id=7. It removes at most the rows whose id matches, and the statement
        /// is built the same way for zero or negative ids.
        /// </summary>
        public DbAccessItem GenRemoveGuildReportItem(int id, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            DbAccessItem item = new DbAccessItem(string.Format("delete from guildreport where id={0}", id),
                                                                        onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// Builds twelve parameters for xsp_AddGuildReport. The first nine follow the same layout
        /// as GenAddReportItem, except that the guild id takes the place of the user id. Three more
        /// name strings follow at the end. All values come from the arguments and are not checked
        /// here.
        /// </summary>
        public DbAccessItem GenAddGuildReportItem(int guildid, string category, string title, string start, string startPos, string occur, string occurPos, string content, byte[] blobContent
            , string startUser, string occurUser, string opponentGuild, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_guildid", "int", guildid, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_category", "string", category, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_title", "string", title, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_start", "string", start, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_startPos", "string", startPos, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_occur", "string", occur, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_occurPos", "string", occurPos, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_content", "string", content, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_blobContent", "blob", blobContent, false);
            storedParamList.Add(param);

            // The starting user, occurring user and opposing guild names are appended after the
            // blob. They therefore sit in positions ten to twelve, after the layout shared with
            // personal reports.
            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_startuser", "string", startUser, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_occuruser", "string", occurUser, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_opponentguild", "string", opponentGuild, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_AddGuildReport", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Removes a personal report through the xsp_RemoveReport procedure with a single report id
        /// parameter. This differs from GenRemoveGuildReportItem, which deletes a guild report with
        /// literal SQL text.
        /// </summary>
        public DbAccessItem GenRemoveReportItem(int reportID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_reportid", "int", reportID, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_RemoveReport", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Sends the user id first and the report id second to xsp_GetReportByUser. Swapping the
        /// two adds would pass each value under the other's name, because both are ints and nothing
        /// else tells them apart.
        /// </summary>
        public DbAccessItem GenGetReportItem(int userID, int reportID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", userID, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_reportid", "int", reportID, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_GetReportByUser", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Passes page and size to xsp_SortPage under names without the p_ prefix used elsewhere in
        /// this class. Both ints are forwarded as given; zero or negative values are not rejected
        /// here.
        /// </summary>
        public DbAccessItem GenGetAllRankItem_old(int page, int size, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("page", "int", page, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("size", "int", size, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_SortPage", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Passes an empty ArrayList rather than null, so xsp_GetAllRank is described with no
        /// inputs. The rank builders that follow use the same pattern.
        /// </summary>
        public DbAccessItem GenGetAllRankItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();
            
            DbAccessItem dbAccessItem = new DbAccessItem("xsp_GetAllRank", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// Loads guild rankings through xsp_GuildSort with an empty parameter list. The only thing
        /// that varies is the procedure name.
        /// </summary>
        public DbAccessItem GenLoadGuildRankItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_GuildSort", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// This and the next four hero builders differ only in the procedure they name: level,
        /// force, brains, interior and GenGu. Each gets its own empty list and the forwarded
        /// callback settings.
        /// </summary>
        public DbAccessItem GenGetHeroRankListByLevelItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_HeroSortByLevel", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        public DbAccessItem GenGetHeroRankListByForceItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_HeroSortByForce", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        public DbAccessItem GenGetHeroRankListByBrainsItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_HeroSortByBrains", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        public DbAccessItem GenGetHeroRankListByInteriorItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_HeroSortByInterior", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        public DbAccessItem GenGetHeroRankListByGenGuItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_HeroSortByGenGu", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        /// <summary>
        /// The two city rank builders follow the same no-parameter pattern, one sorting by level
        /// and one by population.
        /// </summary>
        public DbAccessItem GenGetCityRankListByLevelItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_CitySortByLevel", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }
        public DbAccessItem GenGetCityRankListByPopulationItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            DbAccessItem dbAccessItem = new DbAccessItem("xsp_CitySortByPopulation", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }

        /// <summary>
        /// Copies thirteen fields of one DBPointReportRecordInfo into
        /// xspz_SavePointFightReportRecord: point id, round number, round id, SRoundID, type, the
        /// left and right guild fields with the left win flag, the report text and bytes, and the
        /// record time. DBInfo is read only. A null DBInfo throws NullReferenceException on the
        /// first field read.
        /// </summary>
        public DbAccessItem GenSavePointFightReport(DBPointReportRecordInfo DBInfo, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_PointID", "int", DBInfo.PointID, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_RoundNum", "int", DBInfo.RoundNum, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_RoundID", "int", DBInfo.RoundID, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_SRoundID", "int", DBInfo.SRoundID, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_Type", "int", DBInfo.Type, false);
            storedParamList.Add(param);

            // The guild id and name fields are labelled "varchar", while the report text later
            // uses the "string" label.
            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_LeftMainGuild", "varchar", DBInfo.LeftMainGuild, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_LeftGuildName", "varchar", DBInfo.LeftGuildName, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_LeftIsWin", "int", DBInfo.LeftIsWin, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_RightMainGuild", "varchar", DBInfo.RightMainGuild, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_RightGuildName", "varchar", DBInfo.RightGuildName, false);
            storedParamList.Add(param);

            // The text column is filled from the field spelled Reprot, and the next parameter
            // carries contentBytes as the blob. As in the other report builders, the text and
            // binary forms travel side by side.
            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_content", "string", DBInfo.Reprot, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_blobContent", "blob", DBInfo.contentBytes, false);
            storedParamList.Add(param);

            param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_RecordTime", "datetime", DBInfo.RecordTime, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xspz_SavePointFightReportRecord", storedParamList, onFinish, finishParam, onFinishOnlyDealError);
            return dbAccessItem;
        }

        /// <summary>
        /// Describes listing one Merchandise on the bourse through xspz_AddMerchandise with twelve
        /// parameters from the MainDbAccess component. They are bourse id, type, goods id, general
        /// name, name, bargainor, guild-buy, num, money, tax, show time and wait time. In this
        /// builder the tax comes straight after the money. The last argument is named onFinishDeal
        /// but is forwarded to DbAccessItem like the flag in the other builders.
        /// </summary>
        public DbAccessItem GenAddMerchandise(FengShenServer.Bourse.Merchandise the_Mer, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_BourseID", "int", the_Mer.bourseID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Type", "int", the_Mer.type, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GoodsID", "int", the_Mer.goodsID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GeneralName", "varchar", the_Mer.generalName, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", the_Mer.name, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Bargainor", "int", the_Mer.bargainor, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GuildBuy", "int", the_Mer.guildBuy, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Num", "int", the_Mer.num, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Money", "int", the_Mer.money, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Tax", "int", the_Mer.tax, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ShowTime", "datetime", the_Mer.showTime, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_WaitTime", "int", the_Mer.waitTime, false);
            storedParamList.Add(param);

            DbAccessItem item = new DbAccessItem("xspz_AddMerchandise", storedParamList, onFinish, finishParam, onFinishDeal);
            return item;
        }
        /// <summary>
        /// Describes a completed bourse sale with fifteen parameters. Most come from
        /// the_BourseLog.merchandiseInfo. The purchaser and sale time come from the log itself, and
        /// the city id comes from the separate the_CityID argument. A null log or a null
        /// merchandiseInfo throws NullReferenceException at the first field read.
        /// </summary>
        public DbAccessItem GenBusinessDeal(FengShenServer.Bourse.BourseLog the_BourseLog,int the_CityID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_BourseID", "int", the_BourseLog.merchandiseInfo.bourseID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Type", "int", the_BourseLog.merchandiseInfo.type, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GoodsID", "int", the_BourseLog.merchandiseInfo.goodsID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GeneralName", "varchar", the_BourseLog.merchandiseInfo.generalName, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", the_BourseLog.merchandiseInfo.name, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Bargainor", "int", the_BourseLog.merchandiseInfo.bargainor, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GuildBuy", "int", the_BourseLog.merchandiseInfo.guildBuy, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Num", "int", the_BourseLog.merchandiseInfo.num, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Money", "int", the_BourseLog.merchandiseInfo.money, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ShowTime", "datetime", the_BourseLog.merchandiseInfo.showTime, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_WaitTime", "int", the_BourseLog.merchandiseInfo.waitTime, false);
            storedParamList.Add(param);

            // The purchaser and tax follow the wait time, so the tax sits later here than in
            // GenAddMerchandise. The two builders do not share one parameter order, so an edit to
            // one list does not carry over to the other.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Purchaser", "int", the_BourseLog.purchaser, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Tax", "int", the_BourseLog.merchandiseInfo.tax, false);
            storedParamList.Add(param);

            // The sale time is taken from the log and the city id from the argument, after all the
            // merchandise fields. They are the last two entries.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_SaleTime", "datetime", the_BourseLog.saleTime, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CityID", "int", the_CityID, false);
            storedParamList.Add(param);

            DbAccessItem item = new DbAccessItem("xspz_BusinessDeal", storedParamList, onFinish, finishParam, onFinishDeal);
            return item;
        }
        /// <summary>
        /// Describes withdrawing a listing through xspz_CancelMerchandise with eleven parameters.
        /// These are the same fields as GenAddMerchandise in the same order, but without the tax.
        /// </summary>
        public DbAccessItem GenCancelMerchandise(FengShenServer.Bourse.Merchandise the_Mer, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_BourseID", "int", the_Mer.bourseID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Type", "int", the_Mer.type, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GoodsID", "int", the_Mer.goodsID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GeneralName", "varchar", the_Mer.generalName, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", the_Mer.name, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Bargainor", "int", the_Mer.bargainor, false);
            storedParamList.Add(param);

            // guildBuy is a bool here, and the conditional turns it into 1 for true and 0 for
            // false to fit the "int" label. A guild-purchasable listing is sent as 1.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GuildBuy", "int", (the_Mer.guildBuy?1:0), false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Num", "int", the_Mer.num, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Money", "int", the_Mer.money, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ShowTime", "datetime", the_Mer.showTime, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_WaitTime", "int", the_Mer.waitTime, false);
            storedParamList.Add(param);

            DbAccessItem item = new DbAccessItem("xspz_CancelMerchandise", storedParamList, onFinish, finishParam, onFinishDeal);
            return item;
        }
        /// <summary>
        /// Builds thirteen parameters for xspz_PVPBusinessDeal, all taken directly from the scalar
        /// arguments. They are user, type, PVP credit, goods id and count, equipment unique id,
        /// forge level, current and maximum endurance, three gem slots and the tie flag. No value
        /// is checked or derived here.
        /// </summary>
        public DbAccessItem GenPVPBusinessDeal(int p_UserID, int p_Type, long p_PVPCredit
            , int p_GoodsID, int p_Num, int p_EquipUniqueID, int p_ForgeLevel, int p_Endure, int p_CurrMaxEndure, int p_HoleGem1, int p_HoleGem2, int p_HoleGem3
            , int p_isTie, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_UserID", "int", p_UserID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Type", "int", p_Type, false);
            storedParamList.Add(param);

            // The credit is a 64-bit long labelled "bigint", so values above the int range, such
            // as 5000000000, pass without narrowing in this method.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_PVPCredit", "bigint", p_PVPCredit, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GoodsID", "int", p_GoodsID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Num", "int", p_Num, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_EquipUniqueID", "int", p_EquipUniqueID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ForgeLevel", "int", p_ForgeLevel, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Endure", "int", p_Endure, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CurrMaxEndure", "int", p_CurrMaxEndure, false);
            storedParamList.Add(param);

            // The three gem slots are separate int parameters in slot order one, two, three.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_HoleGem1", "int", p_HoleGem1, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_HoleGem2", "int", p_HoleGem2, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_HoleGem3", "int", p_HoleGem3, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_isTie", "int", p_isTie, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xspz_PVPBusinessDeal", storedParamList, onFinish, finishParam, onFinishDeal);
            return dbAccessItem;
        }

        /// <summary>
        /// Builds seven parameters for xspz_SavePVPFightRecord: record id, attacker and defender
        /// names, win flag, fight time, and the fight process both as text and as a byte array. All
        /// come from the arguments and are forwarded through the MainDbAccess component.
        /// </summary>
        public DbAccessItem GenSavePVPFightRecord(int p_RecordID, string p_AttName, string p_DefName, int p_IsWin, System.DateTime p_FightTime
            , string p_FightProcess, byte[] p_BlobFightProcess, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParamList = new ArrayList();

            StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_RecordID", "int", p_RecordID, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_AttName", "varchar", p_AttName, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_DefName", "varchar", p_DefName, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_IsWin", "int", p_IsWin, false);
            storedParamList.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_FightTime", "datetime", p_FightTime, false);
            storedParamList.Add(param);

            // Here the process text is labelled "text", while the report builders label their
            // content "string". Both labels are handed to the same GenStoredProcedureParam method.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_FightProcess", "text", p_FightProcess, false);
            storedParamList.Add(param);

            // The byte form of the fight process goes last, as the blob parameter, after its text
            // form.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_BlobFightProcess", "blob", p_BlobFightProcess, false);
            storedParamList.Add(param);

            DbAccessItem dbAccessItem = new DbAccessItem("xspz_SavePVPFightRecord", storedParamList, onFinish, finishParam, onFinishDeal);
            return dbAccessItem;
        }
        
    }
}
