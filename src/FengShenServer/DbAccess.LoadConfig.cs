/*
 * Loads configuration and per-player tables from the database into ADO.NET tables for the server.
 * Each method returns an ErrInfo and hands the rows out through an out DataTable or DataSet. Most
 * methods call a named stored procedure with an empty parameter list through
 * _htdbf.ExecStoredProcedure and turn a nonzero return code into the ErrInfo. The rest run a fixed
 * SELECT through _htdbf.OpenDataTable and turn a false result into ErrCode -9999. Every method
 * locks the DbAccess instance for the whole database call, so these loads run one at a time
 * against the shared _htdbf object, and none of them depends on another having run first.
 */
using System.Linq;
using System.Data;
using System.Collections;

namespace FengShenServer
{
    public partial class DbAccess
    {
        /// <summary>
        /// Returns the rows of xsp_LoadRestraintInfo in dt. The returned ErrInfo is the only
        /// success signal, and its ErrCode and ErrMsg are set only when the call fails, so check
        /// them before trusting the contents of dt.
        /// </summary>
        public ErrInfo LoadRestraintInfo(out DataTable dt)
        {
            // Created before the lock so it exists on every path. On success it is returned
            // exactly as constructed, with no field set by this method.
            ErrInfo ei = new ErrInfo();
            // Every method in this file locks this same DbAccess instance, so two threads cannot
            // drive _htdbf at the same time through these loads. Any other code that locks the
            // instance waits here too.
            lock (this)
            {
                // The procedure is called with an empty parameter list. The list is passed by ref,
                // so the callee may change it, but nothing here reads it afterward.
                ArrayList al = new ArrayList();
                // The out parameter gets a fresh table before the call. This satisfies definite
                // assignment for out on every path and gives the callee an object to fill. Because
                // it is passed by ref, the callee may also replace it.
                dt = new DataTable();
                // A return of 0 is treated as success, and any other value is stored as an error.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadRestraintInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    // ErrCode keeps the raw return value in both branches, so callers can compare
                    // it directly with what the procedure returned.
                    ei.ErrCode = zrt;
                    // For an ordinary nonzero code such as 5, the message is built as "ErrCode=5".
                    // For -9999, the message is taken from _htdbf.GetLastError instead of being
                    // built from the number.
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            // Returned after the lock block ends, so the caller handles any error without holding
            // the lock.
            return ei;
        }

        /// <summary>
        /// Follows the same steps as LoadRestraintInfo but fills a DataSet, so the caller reads the
        /// results from ds.Tables rather than from a single table.
        /// </summary>
        public ErrInfo LoadDefenceInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                ds = new DataSet();
                // Uses the ExecStoredProcedure form that takes a DataSet by ref. The error mapping
                // that follows is identical to the DataTable form.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadDefenceInfo", ref al, ref ds, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Follows the same load-and-map steps as LoadRestraintInfo for
        /// xsp_LoadFieldArmyGenLevelInfo. Only the procedure name differs.
        /// </summary>
        public ErrInfo LoadFieldArmyGenLevelInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure(
                    "xsp_LoadFieldArmyGenLevelInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    // As in every stored-procedure method here, only -9999 triggers the
                    // GetLastError lookup. Any other nonzero value yields a message that just
                    // repeats the number.
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Returns a DataSet, like LoadDefenceInfo, filled by xsp_LoadGeneralName.
        /// </summary>
        public ErrInfo LoadGeneralName(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                ds = new DataSet();
                int zrt = _htdbf.ExecStoredProcedure(
                    "xsp_LoadGeneralName", ref al, ref ds, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Loads the rows of xsp_LoadGeneralLevelInfo into a single table.
        /// </summary>
        public ErrInfo LoadGeneralLevelInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure(
                    "xsp_LoadGeneralLevelInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Loads the rows of xsp_LoadGeneralRefreshLevelLimitInfo into a single table, reporting
        /// failure the same way as the other stored-procedure loads.
        /// </summary>
        public ErrInfo LoadGeneralRefreshLevelLimitInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure(
                    "xsp_LoadGeneralRefreshLevelLimitInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Loads the rows of xsp_LoadFamousGeneralItemInfo into a single table.
        /// </summary>
        public ErrInfo LoadFamousGeneralItemInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadFamousGeneralItemInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadSpecialGneralItemInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Calls xspz_LoadSpecialGeneralItemInfo. Its text does not match the method name
                // letter for letter, so search for this string, not the method name, when tracing
                // into the database.
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadSpecialGeneralItemInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadOnlyFamousGeneralInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Calls xspz_LoadOnlyFamGeneralInfo, whose name is shorter than the method name,
                // so trace it by this string.
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadOnlyFamGeneralInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Loads the rows of xspz_LoadSpecialGenGuGeneralInfo into a single table.
        /// </summary>
        public ErrInfo LoadSpecialGenGuGeneralInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadSpecialGenGuGeneralInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadSpecialEffectGneralInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Calls xspz_LoadSpecialEffectGeneralInfo. As with LoadSpecialGneralItemInfo, the
                // procedure string and the method name are spelled differently.
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadSpecialEffectGeneralInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Loads the rows of xsp_LoadUsedCommonGeneralNameList. On failure dt is still a non-null
        /// table but may hold no rows, so callers must rely on ErrCode rather than on an empty
        /// table.
        /// </summary>
        public ErrInfo LoadUsedCommonGeneralNameList(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadUsedCommonGeneralNameList", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;

        }

        /// <summary>
        /// Loads the rows of xsp_LoadCumulateGroupInfo into a single table.
        /// </summary>
        public ErrInfo LoadCumulateGroupInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadCumulateGroupInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;

        }

        /// <summary>
        /// Loads the rows of xsp_LoadGoodsInfo. LoadMallGoodsInfo, LoadGoodsTrumpInfo and
        /// LoadGoodsChestListInfo below follow the same steps, each with its own procedure.
        /// </summary>
        public ErrInfo LoadGoodsInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadGoodsInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadMallGoodsInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Each goods load uses its own ArrayList and table, so a failure in one leaves the
                // others' results untouched.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadMallGoodsInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadGoodsTrumpInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadGoodsTrumpInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadGoodsChestListInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // An error here is reported only through the returned ErrInfo. Nothing is thrown
                // or logged in this method.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadGoodsChestListInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Loads the rows of xsp_LoadFieldFightGetGoodsCfgInfo into a single table.
        /// </summary>
        public ErrInfo LoadFieldFightGetGoodsCfgInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadFieldFightGetGoodsCfgInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadFieldExploreAndLookForGetGoodsCigInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // The procedure string ends in GoodsCfgInfo while the method name ends in
                // GoodsCigInfo, so search by the procedure string when tracing this load.
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadFieldExploreAndLookForGoodsCfgInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;

        }

        public ErrInfo LoadFieldRandEventCfgInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Loads the rows of xspz_LoadFieldRandEventCfgInfo.
                int zrt = _htdbf.ExecStoredProcedure(
                    "xspz_LoadFieldRandEventCfgInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadElflandFightGetGoodsCfgInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {

                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Loads the rows of xsp_LoadElflandFightGetGoodsCfgInfo, with the same error
                // mapping as the other stored-procedure loads.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadElflandFightGetGoodsCfgInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadBuZhouMoutainFightGetEquipmentCfgInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {

                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Loads equipment configuration rows through
                // xsp_LoadBuZhouMoutainFightGetEquipmentCfgInfo. The method and procedure names
                // keep the spelling shown.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadBuZhouMoutainFightGetEquipmentCfgInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadBuzhouMoutainFightGetGoodsCfgInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // The goods counterpart of the equipment load above; the two differ only in
                // procedure name and case.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadBuzhouMoutainFightGetGoodsCfgInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo Loadbuzhoumountainfallgeneralcfginfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // The method name and the procedure string share the same lower-case spelling.
                int zrt = _htdbf.ExecStoredProcedure("xsp_Loadbuzhoumountainfallgeneralcfginfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadFightGetGoodsTimeCfgInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Calls xsp_LoadFightGetGoodsTimeCfg, whose name lacks the Info suffix that the
                // method name carries.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadFightGetGoodsTimeCfg", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadGeneralChestListInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Loads the rows of xsp_LoadGeneralChestListInfo into a single table.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadGeneralChestListInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadHotelRefreshGeneralTimeCfgInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Calls xsp_LoadHotelRefreshGeneralTimeCfg, again without the Info suffix in the
                // procedure name.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadHotelRefreshGeneralTimeCfg", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadMetempsychosisConfigInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // Loads the rows of xspz_LoadMetempsychosisConfigInfo, the last stored-procedure
                // load in this file that returns a single table.
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadMetempsychosisConfigInfo", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Unlike the stored-procedure loads, reads the table directly with a fixed SELECT through
        /// OpenDataTable.
        /// </summary>
        public ErrInfo LoadTheurgyInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {

                // The statement is constant and has no parameters. It selects all columns, so the
                // column set and order follow the theurgy table's definition.
                string cmd = "select * from theurgy;";
                dt = new DataTable();
                // OpenDataTable reports only true or false, so a failure is given ErrCode -9999
                // with its message from GetLastError. This matches how the stored-procedure path
                // reports -9999, so callers can handle both paths the same way.
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadTheurgyEffectInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Every row and column of playertheurgyeffectinfo, in whatever order the database
                // returns them, since there is no ORDER BY.
                string cmd = "select * from playertheurgyeffectinfo;";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadTheurgyOptRecord(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Reads every row of playertheurgyoperate, unsorted and unfiltered.
                string cmd = "select * from playertheurgyoperate";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadGeneralGenGuAddInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Reads every row of generalgenguaddinfo in a single query.
                string cmd = "select * from generalgenguaddinfo";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Returns a DataSet filled by xspz_LoadBourseInfo, so the results are read from ds.Tables.
        /// </summary>
        public ErrInfo LoadBourseInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                ds = new DataSet();
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadBourseInfo", ref al, ref ds, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadPVPWholeInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                ds = new DataSet();
                // The procedure string is xspz_LoadPVPInfo, which differs from the method name
                // LoadPVPWholeInfo.
                int zrt = _htdbf.ExecStoredProcedure("xspz_LoadPVPInfo", ref al, ref ds, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    if (zrt != -9999)
                        ei.ErrMsg = "ErrCode=" + zrt;
                    else
                        ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadGeneralSkillInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Reads every row of citygeneralskillinfo.
                string cmd = "select * from citygeneralskillinfo";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadAllEmperorInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // The rows are sorted by UserID in ascending order, so callers can walk them user
                // by user or match them against other UserID-ordered loads in this file.
                string cmd = "select * from EmperorInfo order by UserID";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadAllPlayerLogoutTime(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Groups the history by user and keeps the latest LogoutTime, giving one row per
                // user. For example, rows (7, 09:00) and (7, 18:00) collapse to (7, 18:00). A user
                // with no history row does not appear. The alias keeps the result column named
                // LogoutTime.
                string cmd = "select UserID, max(LogoutTime) as LogoutTime from OnlineUserHistory group by UserID";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadAllCumulateEffectInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Reads all rows, ordered by UserID like LoadAllEmperorInfo and LoadAllCityInfo.
                string cmd = "select * from playercumulateeffectinfo order by UserID";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        public ErrInfo LoadAllCityInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {

                // Reads every CityInfo row, ordered by UserID.
                string cmd = "select * from CityInfo order by UserID";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, cmd, ""))
                {
                    ei.ErrCode = -9999;
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            // The ErrInfo is returned unchanged on success, so its error fields show only whether
            // OpenDataTable failed.
            return ei;
        }
    }
}
