/*
 * Reads and writes trade deals, trade prices, user and guild lookups, guild and elohim
 * configuration, and a few quest and item checks through the _htdbf helper. Most of it calls named
 * stored procedures, and a few methods run SQL text directly. Every method holds the lock on this
 * DbAccess instance for its whole run, so calls on one instance run one at a time. Most methods
 * follow one shape: build an ArrayList of parameters, run the call, turn a failing result into an
 * exception, and map rows into typed objects with DataMapping.RowMapping. Every method catches any
 * exception, logs it as fatal, and returns null, 0, false or nothing, so an empty result and a
 * failure often look the same to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using System.Data;
using FengShenServer.Game;
using FengShenServer.Stat;

namespace FengShenServer
{
    public partial class DbAccess
    {
        /// <summary>
        /// Looks up one deal by id through xsp_DealInfo and maps only the first returned row into a
        /// DealItem; any further rows are ignored. Returns null when the procedure reports failure,
        /// when no row comes back, or when anything throws, so null alone does not say which of
        /// these happened.
        /// </summary>
        public DealItem GetDealInfo(int dealid)
        {
            // Serializes this call with every other method in this class that locks the same
            // instance, so their parameter lists and tables are never in use at the same time on
            // one DbAccess.
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_dealid", "int", dealid, false);
                    arr.Add(para);
                    // A nonzero status counts as failure. The throw below goes straight to the
                    // catch, so the caller gets null after both an Error entry and a Fatal entry
                    // have been logged.
                    int ret = _htdbf.ExecStoredProcedure("xsp_DealInfo", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealInfo Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_DealInfo Fail"));
                    }
                    // A null table is checked alongside an empty one because t is passed by ref
                    // and may be replaced. Both cases mean "no such deal" and give null.
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    DealItem itm = DataMapping.RowMapping<DealItem>(t.Rows[0]);
                    t.Dispose();
                    return itm;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetDeal Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Fetches one user's deals within one city through xsp_DealSelfList and maps every row
        /// into a DealItem. An empty result gives null rather than an empty list, so callers must
        /// check for null before iterating.
        /// </summary>
        public List<DealItem> GetDeal(int userid, int cityid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_cityid", "int", cityid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_DealSelfList", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealSelfList Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_DealSelfList Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    // The list is only created after the empty check, so a non-null return always
                    // holds at least one DealItem.
                    List<DealItem> list = new List<DealItem>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<DealItem>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetDeal Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists deals filtered by status and type through xsp_DealListByStatus. Both codes are
        /// passed through unchanged as ints, and the method returns null both when nothing matches
        /// and on failure.
        /// </summary>
        public List<DealItem> GetDealListByStatus(int status, int type)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_status", "int", status, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_type", "int", type, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_DealListByStatus", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealListByStatus Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_DealListByStatus Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    List<DealItem> list = new List<DealItem>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<DealItem>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetDealListByStatus Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Lists one user's deals of a given type through xsp_DealList. It works like
        /// GetDealListByStatus but is keyed by user id instead of status.
        /// </summary>
        public List<DealItem> GetDealList(int userid, int type)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_type", "int", type, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_DealList", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealList Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_DealList Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    List<DealItem> list = new List<DealItem>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<DealItem>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetDealList Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Loads every deal with xsp_GetAllDeal, which takes no parameters. The empty ArrayList is
        /// still needed because ExecStoredProcedure takes it by ref, and a ref argument must be a
        /// variable.
        /// </summary>
        public List<DealItem> GetAllDeal()
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();

                    int ret = _htdbf.ExecStoredProcedure("xsp_GetAllDeal", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetAllDeal Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_GetAllDeal Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    List<DealItem> list = new List<DealItem>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<DealItem>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetAllDeal Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies the buy and sell fees, the low, high and current price of each of the four
        /// resources, and TradingSpeed from xsp_DealConfig into TradeConfig. Nothing is returned.
        /// Callers only see the effect through TradeConfig, and on failure they see nothing beyond
        /// the log.
        /// </summary>
        public void LoadDealConfig()
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();

                    int ret = _htdbf.ExecStoredProcedure("xsp_DealConfig", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealConfig Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_DealConfig Fail"));
                    }
                    // No rows leaves TradeConfig exactly as it was and returns without logging
                    // anything.
                    if (t == null || t.Rows.Count == 0)
                        return;
                    // The loop body runs once at most because of the break, so the first row is
                    // the configuration and any extra rows have no effect.
                    foreach (DataRow row in t.Rows)
                    {
                        // Each column is unboxed with a direct (int) cast, so a DBNull or a
                        // non-Int32 numeric value throws InvalidCastException. Fields assigned
                        // before the failing column keep their new values, while later fields keep
                        // their old ones.
                        TradeConfig.BuyFee = (int)row["BuyFee"];
                        TradeConfig.SellFee = (int)row["SellFee"];
                        TradeConfig.FoodPriceLow = (int)row["FoodPriceLow"];
                        TradeConfig.FoodPriceHigh = (int)row["FoodPriceHigh"];
                        TradeConfig.FoodPrice = (int)row["FoodPrice"];
                        TradeConfig.WoodPriceLow = (int)row["WoodPriceLow"];
                        TradeConfig.WoodPriceHigh = (int)row["WoodPriceHigh"];
                        TradeConfig.WoodPrice = (int)row["WoodPrice"];
                        TradeConfig.StonePriceLow = (int)row["StonePriceLow"];
                        TradeConfig.StonePriceHigh = (int)row["StonePriceHigh"];
                        TradeConfig.StonePrice = (int)row["StonePrice"];
                        TradeConfig.MetalPriceLow = (int)row["MetalPriceLow"];
                        TradeConfig.MetalPriceHigh = (int)row["MetalPriceHigh"];
                        TradeConfig.MetalPrice = (int)row["MetalPrice"];
                        TradeConfig.TradingSpeed = (int)row["TradingSpeed"];
                        break;
                    }
                    t.Dispose();
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadDealConfig Exception");
                    return;
                }
            }
        }
        /// <summary>
        /// Resolves a user id from a name through xsp_GetUserID by reading the first cell of the
        /// first row. It returns 0 when nothing matches and on any failure, so 0 works as the
        /// not-found value.
        /// </summary>
        public int GetUserIDByName(string name)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_name", "string", name, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetUserID", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetUserID Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_GetUserID Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return 0;
                    // A direct unboxing cast, unlike the Convert.ToInt32 used in GetAuditGuild.
                    // The cell must come back as Int32; a DBNull or a bigint throws, and the
                    // method then returns 0.
                    int v = (int)t.Rows[0][0];
                    t.Dispose();
                    return v;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserIDByName Exception");
                    return 0;
                }
            }
        }
        /// <summary>
        /// The reverse of GetUserIDByName: reads the first cell of the first row from
        /// xsp_GetUserName as a string. Returns null when no row comes back or on failure.
        /// </summary>
        public string GetNameByUserID(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetUserName", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetUserName Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_GetUserName Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    // Casting a DBNull cell to string throws InvalidCastException, so a row
                    // holding a null name also ends in the catch and yields null.
                    string v = (string)t.Rows[0][0];
                    t.Dispose();
                    return v;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserIDByName Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as GetNameByUserID, using xsp_GetUserGuild. A null result
        /// covers no row, a DBNull cell and a failed call alike.
        /// </summary>
        public string GetGuildNameByUserID(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetUserGuild", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetUserGuild Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_GetUserGuild Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    string v = (string)t.Rows[0][0];
                    t.Dispose();
                    return v;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetGuildNameByUserID Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends a city id, a soldier id declared as smallint, and a count to
        /// xsp_SaveSoldierForQuest. This ExecStoredProcedure overload takes no DataTable because
        /// nothing is read back. A true result only means the status was zero.
        /// </summary>
        public bool SaveSoldierForQuest(int city, int soldier, int num)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_cityID", "int", city, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_soldierID", "smallint", soldier, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_recruitNum", "int", num, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_SaveSoldierForQuest", ref arr);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_SaveSoldierForQuest Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_SaveSoldierForQuest Fail"));
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "SaveSoldierForQuest Exception");
                    return false;
                }
            }

        }

        /// <summary>
        /// Reads the whole guildelohimconfig table with SQL text instead of a stored procedure.
        /// OpenDataTable reports failure as false rather than as a nonzero status, so the check is
        /// inverted compared with the procedure-based methods. Because of select *, every column of
        /// the table reaches RowMapping.
        /// </summary>
        public List<Elohim> LoadElohim()
        {
            lock (this)
            {
                try
                {
                    DataTable t = new DataTable();
                    bool ret = _htdbf.OpenDataTable(ref t, "select * from guildelohimconfig ");
                    if (ret == false)
                    {
                        SvLogger.Error("LoadElohim Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("LoadElohim Fail");
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return null;
                    List<Elohim> list = new List<Elohim>();
                    foreach(DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<Elohim>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadElohim Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns one row per elohim and buff pairing, with that buff's config columns attached. A
        /// buff mapped to three elohims therefore yields three GuildElohimBuff objects. Because the
        /// join is inner, mappings whose buffID has no config row are left out.
        /// </summary>
        public List<GuildElohimBuff> LoadElohimBuff()
        {
            lock (this)
            {
                try
                {
                    DataTable t = new DataTable();
                    bool ret = _htdbf.OpenDataTable(ref t, "select a.elohimId,a.buffID,b.* from guildelohimbuffmapping as a inner join guildelohimbuffconfig as b on a.buffID = b.buffID");
                    if (ret == false)
                    {
                        SvLogger.Error("LoadElohimBuff Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("LoadElohimBuff Fail");
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return null;
                    List<GuildElohimBuff> list = new List<GuildElohimBuff>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<GuildElohimBuff>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadElohimBuff Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Loads guild configuration from xsp_LoadGuildConfig, which takes no parameters. It
        /// returns null, not an empty list, when there are no rows or the call fails.
        /// </summary>
        public List<GuildConfig> LoadGuildConfig()
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    int ret = _htdbf.ExecStoredProcedure("xsp_LoadGuildConfig", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildConfig Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_LoadGuildConfig Fail");
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return null;
                    List<GuildConfig> list = new List<GuildConfig>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<GuildConfig>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadGuildConfig Exception");
                    return null;
                }
            }

        }
        /// <summary>
        /// Loads guild rights from xsp_LoadGuildRight with the same parameterless, null-on-empty
        /// pattern as LoadGuildConfig.
        /// </summary>
        public List<GuildRight> LoadGuildRight()
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    int ret = _htdbf.ExecStoredProcedure("xsp_LoadGuildRight", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildRight Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_LoadGuildRight Fail");
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return null;
                    List<GuildRight> list = new List<GuildRight>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<GuildRight>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadGuildRight Exception");
                    return null;
                }
            }

        }
        /// <summary>
        /// Reads all of guildskillconfig as SQL text, as LoadElohim does, and maps each row to a
        /// GuildSkillConfig.
        /// </summary>
        public List<GuildSkillConfig> LoadGuildSkillConfig()
        {
            lock (this)
            {
                try
                {
                    DataTable t = new DataTable();
                    bool ret = _htdbf.OpenDataTable(ref t, "select * from guildskillconfig");
                    if (ret == false)
                    {
                        SvLogger.Error("LoadGuildSkillConfig Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("LoadGuildSkillConfig Fail");
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return null;
                    List<GuildSkillConfig> list = new List<GuildSkillConfig>();
                    foreach (DataRow row in t.Rows)
                    {
                        list.Add(DataMapping.RowMapping<GuildSkillConfig>(row));
                    }
                    t.Dispose();
                    return list;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "LoadGuildSkillConfig Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes a user id, guild name and level through xsp_SaveEmperorGuild without reading any
        /// rows back. Returns false on a nonzero status or any exception, and true otherwise.
        /// </summary>
        public bool SaveEmperorGuild(int userid, string guild, int level)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_guild", "string", guild, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_level", "int", level, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_SaveEmperorGuild", ref arr);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_SaveEmperorGuild Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_SaveEmperorGuild Fail"));
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "SaveEmperorGuild Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads one integer from the first cell that xsp_GetAuditGuild returns for a user. Returns
        /// 0 when no row comes back or on failure.
        /// </summary>
        public int GetAuditGuild(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetAuditGuild", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetAuditGuild Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_GetAuditGuild Fail"));
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return 0;
                    // Convert.ToInt32 accepts any numeric cell type, so a bigint 5 becomes 5. A
                    // value above int.MaxValue throws OverflowException and a DBNull throws
                    // InvalidCastException, and both end in the catch with a result of 0.
                    int v = Convert.ToInt32(t.Rows[0][0]);
                    t.Dispose();
                    return v;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetAuditGuild Exception");
                    return 0;
                }
            }
        }
        /// <summary>
        /// Works like GetAuditGuild but against xsp_GetUserGuildId. A result of 0 stands equally
        /// for no row, an unconvertible cell and a failure.
        /// </summary>
        public int GetUserGuildId(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetUserGuildId", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetUserGuildId Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_GetUserGuildId Fail"));
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return 0;
                    int v = Convert.ToInt32(t.Rows[0][0]);
                    t.Dispose();
                    return v;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetUserGuildId Exception");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Asks xsp_CheckUseItem about a user and a goods id. Returns true only when the first cell
        /// converts to a positive int; 0, a negative value, no row or any failure all give false.
        /// </summary>
        public bool CheckUseItem(int userid, int goodsid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    para = _htdbf.GenStoredProcedureParam("p_goodsid", "int", goodsid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_CheckUseItem", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_CheckUseItem Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_CheckUseItem Fail"));
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return false;
                    int v = Convert.ToInt32(t.Rows[0][0]);
                    t.Dispose();
                    // For example, a returned 3 gives true, while 0 or -1 gives false.
                    return v > 0;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "CheckUseItem Exception");
                    return false;
                }
            }
        }
        /// <summary>
        /// Performs the same positive-number check as CheckUseItem, but through xsp_CheckBuyItem
        /// and keyed only by user id.
        /// </summary>
        public bool CheckBuyItem(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_CheckBuyItem", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_CheckBuyItem Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_CheckBuyItem Fail"));
                    }
                    if (t == null || t.Rows.Count <= 0)
                        return false;
                    int v = Convert.ToInt32(t.Rows[0][0]);
                    t.Dispose();
                    return v > 0;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "CheckBuyItem Exception");
                    return false;
                }
            }
        }




        /// <summary>
        /// Fetches the first row from xsp_EmperorInfo for a user and maps it to EmperorInfo2.
        /// Returns null when no row comes back or on failure.
        /// </summary>
        public EmperorInfo2 GetEmperor(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam para;
                    para = _htdbf.GenStoredProcedureParam("p_userid", "int", userid, false);
                    arr.Add(para);
                    int ret = _htdbf.ExecStoredProcedure("xsp_EmperorInfo", ref arr, ref t);
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_EmperorInfo Fail:{0}", _htdbf.GetLastError());
                        throw (new Exception("xsp_EmperorInfo Fail"));
                    }
                    if (t == null || t.Rows.Count == 0)
                        return null;
                    EmperorInfo2 info = DataMapping.RowMapping<EmperorInfo2>(t.Rows[0]);
                    t.Dispose();
                    return info;
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetEmperor Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Passes each alluser row's LoginName and Password, in that order, to GameStat's
        /// TotalCharStat, one call per row. The bool returned by OpenDataTable is not looked at, so
        /// a null or empty table simply ends the method without work or logging.
        /// </summary>
        public void LoadUserStat()
        {
            lock (this)
            {
                try{
                    ArrayList arr = new ArrayList();
                    DataTable t = new DataTable();

                    _htdbf.OpenDataTable(ref t, "select LoginName, Password from alluser");
                    if (t == null || t.Rows.Count == 0)
                        return;
                    foreach (DataRow row in t.Rows)
                    {
                        // Both cells are cast straight to string. A DBNull in either column
                        // throws, and the catch then skips every remaining row.
                        string loginname = (string)row[0];
                        string password = (string)row[1];
                        // The instance lock is held through the whole loop, so the time spent in
                        // TotalCharStat for every user adds to how long other database calls on
                        // this DbAccess wait.
                        Singleton<GameStat>.Instance.TotalCharStat(loginname, password);
                    }
                    t.Dispose();
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "GetEmperor Exception");
                }
            }

        }

        /// <summary>
        /// Deletes one guildreport row by id using SQL text built with string.Format. Since id is
        /// an int, the text only contains its decimal form; for example, id 42 gives "delete from
        /// guildreport where id=42".
        /// </summary>
        public void RemoveGuildReport(int id)
        {
            lock (this)
            {
                try
                {
                    // Whether any row was actually removed is not reported to the caller, and
                    // exceptions only produce a Fatal log entry.
                    _htdbf.ExecuteNoQuery(string.Format("delete from guildreport where id={0}", id));
                }
                catch (Exception ex)
                {
                    SvLogger.Fatal(ex, "RemoveGuildReport Exception");
                }
            }

        }

    }



}
