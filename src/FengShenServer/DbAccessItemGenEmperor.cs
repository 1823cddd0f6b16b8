/*
 * Builds the DbAccessItem that saves an emperor's state through xsp_SaveEmperorInfo_New, using the
 * same pattern as the other generator methods of this class: a fresh ArrayList of parameters made
 * by DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam, wrapped with the callback, its
 * arguments and the error-only flag. It sends 19 parameters: the same first 17 as the
 * new-character save, then the tutorial flag and step. It sends none of the gift, PVP credit,
 * hortation or favor values, and the item is only built and returned, not run.
 */
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
    //EmperorInfo
    /// <summary>
    /// 数据库异步访问方法生成器，此类的方法专为生成 DbAccessItem
    /// </summary>
    public partial class DbAccessItemGen
    {
        //保存用户信息(EmperorInfo),数据打包存盘
        /// <summary>
        /// 产生数据库:保存皇帝信息的异步方法访问
        /// </summary>
        /// <param name="emperor">产生皇帝信息</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenSaveEmperorInfoItem(EmperorInfo emperor, 
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, 
            bool onFinishOnlyDealError)
        {
            // emperor is dereferenced immediately, so a null emperor throws NullReferenceException
            // before any item is built.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userid",
                "int", emperor.UserID,false);
            p.Add(param);
            // IsNPC becomes 1 for an NPC emperor and 0 otherwise, which is what the bit parameter
            // receives.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_isNPC",
                "bit",emperor.IsNPC ? 1 : 0,false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_emperorName",
                "varchar", emperor.EmperorName, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_gender",
                "bit", emperor.Gender, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_icon",
                "int", emperor.Icon, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_flagName",
                "varchar", emperor.FlagName, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_reputation",
                "bigint", emperor.Reputation, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_camp",
                "tinyint", emperor.Camp, false);
            p.Add(param);
            // A missing official post or duke post is sent as an empty string instead of null.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialPos",
                "varchar", emperor.OfficialPos != null ? emperor.OfficialPos.Name : "",false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_dukePos",
                "varchar", emperor.BaseDukePos != null ? emperor.BaseDukePos.Name : "", false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_league",
                "varchar", emperor.League, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_leagueOfficialPos",
                "tinyint", (int)emperor.LeagueOfficialPos, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_leagueProffer",
                "int", emperor.LeagueProffer, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_pointBouns",
                "bigint", emperor.PointBouns, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_playerStatus",
                "tinyint", (int)emperor.PlayerStatus, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_playerStatusEndTime",
                "datetime", emperor.PlayerStatusEndTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_peaceStatus",
                "tinyint", (int)emperor.PeaceStatus, false);
            p.Add(param);
            // The tutorial flag and step close the list directly after PeaceStatus, whereas the
            // new-character save places the gift amounts and PVP credit between them.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_NewInduct",
                "bit", emperor.NewInduct, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_InductStep",
                "varchar", emperor.InductStep, false);
            p.Add(param);
           
            

            DbAccessItem dbi = new DbAccessItem("xsp_SaveEmperorInfo_New",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
    }
}
