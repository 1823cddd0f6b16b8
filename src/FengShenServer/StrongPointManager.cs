/*
 * Keeps the in-memory model of battlefield strong points: point definitions indexed by both ID and
 * map position, plus configuration tables keyed by guild level, reward class and rank, owned-point
 * count, goods ID, area, and area plus general name. Init fills all of them from a nine-table
 * DataSet in a fixed order. The point table must come first because general rows attach themselves
 * to points that are already registered. StrongPointDeal then stations generals on each point,
 * either the configured famous generals or random common ones. The query methods read the shared
 * dictionaries to answer which points a guild owns, which areas it holds entirely, and which
 * owned-count bonus applies.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Sockets;
using System.Timers;
using ServerUtility;

#endregion

namespace FengShenServer
{
    /// <summary>
    /// 战场据点管理器
    /// </summary>
    public class StrongPointManager
    {
        #region Public Method

        /// <summary>
        /// 获取据点管理器的单件
        /// </summary>
        public static StrongPointManager Instance
        {
            // Returns the single instance created by the static field initializer, so it exists
            // before any caller reads it and Init only has to fill its dictionaries.
            get { return _instance; }
        }

        /// <summary>
        /// 初始化据点管理器
        /// </summary>
        /// <param name="ds">据点数据集</param>
        /// <returns>true/false</returns>
        public bool Init(DataSet ds)
        {
            // A null DataSet is the only case that returns false. Past this check the method
            // returns true even if some rows were rejected, because rejections are only logged.
            if (ds != null)
            {
                // Tables are read by fixed index 0 to 8, so the DataSet must hold at least nine
                // tables in this order; the DataTableCollection indexer throws for an index past
                // the end.
                DataTable dt = ds.Tables[0];

                // The progress line is written without a newline, and each later write moves the
                // cursor back to column 0, so the counter overwrites itself in place on the
                // console.
                Console.Write("{0} [1]DEBUG  - LoadStrongPoint...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        0,
                                                                        dt.Rows.Count
                        );

                // Points are loaded first because the general rows of table 1 find their point
                // through GetStrongPointInfo, which only sees points registered in this loop.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    // Inside the loop the counter shows the zero-based row index. A table of 10
                    // rows shows 0/10 up to 9/10, and only the write after the loop shows 10/10.
                    Console.Write("{0} [1]DEBUG  - LoadStrongPoint...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                            dt.Rows.Count
                            );

                    StrongPointInfo point = new StrongPointInfo();
                    // Columns are read by name, so table 0 must contain every column used here;
                    // the DataRow indexer throws ArgumentException for an unknown column name.
                    point.PointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                    // A new MapPosInfo is created for each row, and this object becomes the key of
                    // the position index in AddStrongPointInfo.
                    point.MapPos = new MapPosInfo();
                    point.MapPos.X = HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]);
                    point.MapPos.Y = HTBaseFunc.NullToInt(dt.Rows[i]["PosY"]);
                    point.PointName = HTBaseFunc.NullToStr(dt.Rows[i]["PointName"]);
                    point.PointIcon = HTBaseFunc.NullToInt(dt.Rows[i]["PointIcon"]);
                    point.PointDescribe = HTBaseFunc.NullToStr(dt.Rows[i]["PointDescribe"]);
                    point.RampartLevel = HTBaseFunc.NullToInt(dt.Rows[i]["RampartLevel"]);
                    point.SignalFireLevel = HTBaseFunc.NullToInt(dt.Rows[i]["SignalFireLevel"]);
                    point.PointItemID = HTBaseFunc.NullToInt(dt.Rows[i]["PointItemID"]);
                    point.GeneralMinLevel = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMinLevel"]);
                    point.GeneralMaxLevel = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMaxLevel"]);
                    point.GeneralLeadPopulation = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralLeadPopulation"]);
                    point.GeneralMinNum = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMinNum"]);
                    point.GeneralMaxNum = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMaxNum"]);
                    point.OwnerGuildID = HTBaseFunc.NullToInt(dt.Rows[i]["OwnerGuildID"]);
                    point.TakeTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["TakeTime"]);
                    point.LastFightTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["LastFightTime"]);
                    point.RewardGetTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["RewardGetTime"]);
                    point.OwnerChangeTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["OwnerChangeTime"]);
                    point.MaxOwnWeeks = HTBaseFunc.NullToInt(dt.Rows[i]["MaxOwnWeeks"]);
                    // Both general collections start empty. PointGeneralList is filled from table
                    // 1 below, and HoldedGeneralList is filled later by StrongPointDeal, which
                    // appends to it without clearing.
                    point.PointGeneralList = new Dictionary<string, StrongPointGeneralInfo>();
                    point.HoldedGeneralList = new Dictionary<string, GeneralInfo>();

                    // A point whose MapPos is already registered is refused, logged, and kept out
                    // of both indexes; loading goes on with the next row.
                    if (!AddStrongPointInfo(point))
                    {
                        SvLogger.Error("StrongPointManager Init Fail : StrongPoint define error, ID = {0}, PosX = {1}, PosY = {2}.", point.PointID, point.MapPos.X, point.MapPos.Y);
                    }
                }

                // After the loop the counter is written once as count/count, so the finished total
                // is visible before the line is blanked.
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPoint...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        dt.Rows.Count,
                                                                        dt.Rows.Count
                        );
                Console.CursorLeft = 0;
                // The run of spaces blanks the progress line, and the cursor returns to column 0
                // so the next table's counter starts on a clean line.
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 1 holds the fixed generals of each point, linked to their point by the
                // PointID column.
                dt = ds.Tables[1];
                Console.Write("{0} [1]DEBUG  - LoadStrongPointGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        0,
                                                                        dt.Rows.Count
                        );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadStrongPointGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                            dt.Rows.Count
                            );

                    // A row whose PointID matches no loaded point is skipped silently, with
                    // nothing logged, unlike rows that AddPointGeneral rejects.
                    int pointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                    StrongPointInfo point = GetStrongPointInfo(pointID);
                    if (point != null)
                    {
                        StrongPointGeneralInfo general = new StrongPointGeneralInfo();
                        general.GeneralName = HTBaseFunc.NullToStr(dt.Rows[i]["GeneralName"]);
                        general.LeadSoldierID = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierID"]);
                        general.LeadSoldierNum = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierNum"]);

                        // AddPointGeneral decides what counts as a duplicate. A false result is
                        // logged with the point's coordinates and the general's name, and loading
                        // continues.
                        if (!point.AddPointGeneral(general))
                        {
                            SvLogger.Error("StrongPointManager Init Fail : StrongPoint general define error, ID = {0}, PosX = {1}, PosY = {2}, General = {3}.", point.PointID, point.MapPos.X, point.MapPos.Y, general.GeneralName);
                        }
                    }
                }

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPointGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        dt.Rows.Count,
                                                                        dt.Rows.Count
                        );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 2 configures guild limits per guild level. GuildLevel is the key, so a
                // second row with the same level is rejected and logged.
                dt = ds.Tables[2];
                Console.Write("{0} [1]DEBUG  - LoadStrongPointGuildCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        0,
                                                                        dt.Rows.Count
                        );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadStrongPointGuildCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                            dt.Rows.Count
                            );

                    StrongPointGuildCfgInfo cfg = new StrongPointGuildCfgInfo();
                    cfg.GuildLevel = HTBaseFunc.NullToInt(dt.Rows[i]["GuildLevel"]);
                    cfg.ItemTakeNum = HTBaseFunc.NullToInt(dt.Rows[i]["ItemTakeNum"]);
                    cfg.SoldierTakeNum = HTBaseFunc.NullToInt(dt.Rows[i]["SoldierTakeNum"]);
                    cfg.AssitNum = HTBaseFunc.NullToInt(dt.Rows[i]["AssitNum"]);
                    cfg.RewardGold = HTBaseFunc.NullToInt(dt.Rows[i]["RewardGold"]);

                    if (!AddStrongPointGuildCfgInfo(cfg))
                    {
                        SvLogger.Error("StrongPointManager Init Fail : StrongPointGuildCfg define error, GuildLevel = {0}.", cfg.GuildLevel);
                    }
                }

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPointGuildCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        dt.Rows.Count,
                                                                        dt.Rows.Count
                        );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 3 holds reward rows, and none are rejected: rows with the same RewardClass
                // and OrderID are all kept, in row order, in one list.
                dt = ds.Tables[3];
                Console.Write("{0} [1]DEBUG  - LoadStrongPointRewardCfgInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            0,
                                                                             dt.Rows.Count
                          );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadStrongPointRewardCfgInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                             i,
                                                                            dt.Rows.Count
                              );

                    StrongPointRewardCfgInfo cfg = new StrongPointRewardCfgInfo();

                    cfg.RewardClass = HTBaseFunc.NullToInt(dt.Rows[i]["RewardClass"]);
                    cfg.OrderID = HTBaseFunc.NullToInt(dt.Rows[i]["OrderID"]);
                    cfg.RewardType = HTBaseFunc.NullToInt(dt.Rows[i]["RewardType"]);
                    cfg.Num = HTBaseFunc.NullToInt(dt.Rows[i]["Num"]);

                    AddStrongPointRewardCfgInfo(cfg);
                }

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPointRewardCfgInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            dt.Rows.Count,
                                                                             dt.Rows.Count
                          );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 4 maps a count of owned points to a bonus row, which
                // GetStrongPointGuildAdd later looks up by that count.
                dt = ds.Tables[4];
                Console.Write("{0} [1]DEBUG  - LoadStrongPointGuildAddCfgInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            0,
                                                                             dt.Rows.Count
                          );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadStrongPointGuildAddCfgInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                             dt.Rows.Count
                              );

                    StrongPointGuildAddCfgInfo cfg = new StrongPointGuildAddCfgInfo();
                    cfg.PointNum = HTBaseFunc.NullToInt(dt.Rows[i]["PointNum"]);
                    cfg.ExpAdd = HTBaseFunc.NullToInt(dt.Rows[i]["ExpAdd"]);
                    cfg.FallAdd = HTBaseFunc.NullToInt(dt.Rows[i]["FallAdd"]);


                    if (!AddStrongPointGuildAddCfgInfo(cfg))
                    {
                        SvLogger.Error("StrongPointManager Init Fail : StrongPointGuildAddCfgInfo define error, PointNum = {0}.", cfg.PointNum);
                    }
                }

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPointGuildAddCfgInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            dt.Rows.Count,
                                                                             dt.Rows.Count
                          );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 5 lists bonus goods keyed by GoodsID; a repeated GoodsID is logged and
                // only the first row is kept.
                dt = ds.Tables[5];
                Console.Write("{0} [1]DEBUG  - LoadStrongPointBounsGoodsInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            0,
                                                                            dt.Rows.Count
                               );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadStrongPointBounsGoodsInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                            dt.Rows.Count
                               );

                    StrongPointBounsGoodsInfo goods = new StrongPointBounsGoodsInfo();
                    goods.GoodsID = HTBaseFunc.NullToInt(dt.Rows[i]["GoodsID"]);
                    goods.GroupType = HTBaseFunc.NullToInt(dt.Rows[i]["GroupType"]);
                    goods.Bouns = HTBaseFunc.NullToInt(dt.Rows[i]["Bouns"]);
                    // IsAvailable is true only when the column converts to exactly 1. Any other
                    // value, such as 2 or -1, leaves the goods unavailable.
                    goods.IsAvailable = (HTBaseFunc.NullToInt(dt.Rows[i]["IsAvailable"]) == 1) ? true : false;
                    goods.AvailableTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["AvailableTime"]);
                    goods.AvailableNum = HTBaseFunc.NullToInt(dt.Rows[i]["AvailableNum"]);
                    goods.WeekLimitNum = HTBaseFunc.NullToInt(dt.Rows[i]["WeekLimitNum"]);
                    goods.DayLimitNum = HTBaseFunc.NullToInt(dt.Rows[i]["DayLimitNum"]);
                    goods.OwnerPointNum = HTBaseFunc.NullToInt(dt.Rows[i]["OwnerPointNum"]);
                    goods.OwnerAreaNum = HTBaseFunc.NullToInt(dt.Rows[i]["OwnerAreaNum"]);
                    if (!AddStrongPointBounsGoodsInfo(goods))
                    {
                        SvLogger.Error("StrongPointManager Init Fail : StrongPointBounsGoodsInfo define error, GoodsID = {0}.", goods.GoodsID);
                    }
                }

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPointBounsGoodsInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            dt.Rows.Count,
                                                                            dt.Rows.Count
                               );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 6 sets per-area opening weeks, keyed by the Area string.
                dt = ds.Tables[6];
                Console.Write("{0} [1]DEBUG  - LoadStrongPointOpenAreaCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        0,
                                                                        dt.Rows.Count
                               );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadStrongPointOpenAreaCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                            dt.Rows.Count
                               );

                    StrongPointOpenAreaCfg cf = new StrongPointOpenAreaCfg();
                    cf.Area = HTBaseFunc.NullToStr(dt.Rows[i]["Area"]);
                    cf.AreaOpenWeeks = HTBaseFunc.NullToInt(dt.Rows[i]["AreaOpenWeeks"]);

                    if (!AddStrongPointOpenAreaCfg(cf))
                    {
                        SvLogger.Error("StrongPointManager Init Fail : StrongPointOpenAreaCfg define error, Area = {0}.", cf.Area);
                    }
                }

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPointOpenAreaCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        dt.Rows.Count,
                                                                        dt.Rows.Count
                               );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 7 sets per-point opening rows, keyed by PointID; a second row for the same
                // point is rejected and logged.
                dt = ds.Tables[7];
                Console.Write("{0} [1]DEBUG  - LoadStrongPointOpenCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        0,
                                                                        dt.Rows.Count
                               );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadStrongPointOpenCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                            dt.Rows.Count
                               );

                    StrongPointOpenCfg cf = new StrongPointOpenCfg();
                    cf.PointID = HTBaseFunc.NullToInt(dt.Rows[i]["PointID"]);
                    cf.OwnOpenWeeks = HTBaseFunc.NullToInt(dt.Rows[i]["OwnOpenWeeks"]);
                    cf.DependPointID = HTBaseFunc.NullToInt(dt.Rows[i]["DependPointID"]);

                    if (!AddStrongPointOpenCfg(cf))
                    {
                        SvLogger.Error("StrongPointManager Init Fail : StrongPointOpenCfg define error, PointID = {0}.", cf.PointID);
                    }
                }
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadStrongPointOpenCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            dt.Rows.Count,
                                                                            dt.Rows.Count
                               );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Table 8 lists area generals keyed first by Area and then by GeneralName; only a
                // repeated pair within one area is rejected.
                dt = ds.Tables[8];
                Console.Write("{0} [1]DEBUG  - LoadPointAreaGeneralCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                        0,
                                                                        dt.Rows.Count
                               );

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadPointAreaGeneralCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            i,
                                                                            dt.Rows.Count
                               );

                    StrongPointAreaGeneralCfg cf = new StrongPointAreaGeneralCfg();
                    cf.Area = HTBaseFunc.NullToStr(dt.Rows[i]["Area"]);
                    cf.GeneralName = HTBaseFunc.NullToStr(dt.Rows[i]["GeneralName"]);
                    cf.OpenRate = HTBaseFunc.NullToInt(dt.Rows[i]["OpenRate"]);

                    if (!AddStrongPointAreaGeneralCfg(cf))
                    {
                        SvLogger.Error("StrongPointManager Init Fail : StrongPointPointAreaGeneralCfg define error, Area = {0}, GeneralName = {1}.", cf.Area, cf.GeneralName);
                    }
                }
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadPointAreaGeneralCfg...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                                                            dt.Rows.Count,
                                                                            dt.Rows.Count
                               );
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;

                // Reaching this point means all nine tables were read. Row-level failures above
                // have already been logged and do not change the result.
                return true;
            }
            else
            {
                SvLogger.Error("StrongPointManager Init Fail : Cannot init map with empty dataset.");
                return false;
            }
        }

        /// <summary>
        /// 追加一个据点信息
        /// </summary>
        /// <param name="point">据点信息</param>
        /// <returns>true/false</returns>
        public bool AddStrongPointInfo(StrongPointInfo point)
        {
            // Only the position index decides uniqueness: a point is refused when its MapPos is
            // already a key, as matched by the equality MapPosInfo has as a dictionary key.
            if (_pointListByPos.ContainsKey(point.MapPos))
            {
                return false;
            }
            else
            {
                _pointListByPos.Add(point.MapPos, point);

                // The ID index uses assignment rather than Add, so a point with a new position but
                // a repeated PointID replaces the earlier one in this index while both stay in the
                // position index. For example, A (ID 7, at 1,1) followed by B (ID 7, at 2,2) makes
                // GetStrongPointInfo(7) return B, while the lookup at 1,1 still returns A.
                _pointListById[point.PointID] = point;

                return true;
            }
        }

        /// <summary>
        /// 获取指定ID的据点
        /// </summary>
        /// <param name="pointID">据点ID</param>
        /// <returns>据点信息</returns>
        public StrongPointInfo GetStrongPointInfo(int pointID)
        {
            // Returns null rather than throwing for an unknown ID; Init relies on that null to
            // skip general rows with no matching point.
            if (_pointListById.ContainsKey(pointID))
                return _pointListById[pointID];
            else
                return null;
        }

        /// <summary>
        /// 获取指定坐标的据点
        /// </summary>
        /// <param name="mainPos">据点坐标</param>
        /// <returns>据点信息</returns>
        public StrongPointInfo GetStrongPointInfo(MapPosInfo mainPos)
        {
            // Follows the same null-on-miss rule as the ID lookup, keyed by map position.
            if (_pointListByPos.ContainsKey(mainPos))
                return _pointListByPos[mainPos];
            else
                return null;
        }

        /// <summary>
        /// 判断坐标指定的据点是否存在
        /// </summary>
        /// <param name="pos">据点坐标</param>
        /// <returns>true/false</returns>
        public bool ExistStrongPoint(MapPosInfo pos)
        {
            return _pointListByPos.ContainsKey(pos);
        }

        /// <summary>
        /// 获取据点列表
        /// </summary>
        /// <param name="rtnOpened">是否返回开通的据点</param>
        /// <returns>据点列表</returns>
        public ArrayList GetStrongPointList(bool rtnOpened)
        {
            // The opened filter keeps points whose OpenTime is strictly after 1900-01-01 and not
            // later than the server time. Points opening in the future, or with an OpenTime at or
            // before that date, are left out, and so is a default DateTime.
            if (rtnOpened)
            {
                // Example of the bounds: with the server time at noon, a point whose OpenTime is
                // 11:00 the same day is listed, one at 13:00 is not, and one at exactly 1900-01-01
                // 00:00 is not.
                DateTime dtStart = Convert.ToDateTime("1900-01-01");
                DateTime dtNow = FengShenNetwork.Instance.GetTime(0);

                ArrayList list = new ArrayList();
                // Both branches walk the ID index, so points that share a PointID appear only
                // once, as the last one added.
                foreach (KeyValuePair<int, StrongPointInfo> kvPair in _pointListById)
                {
                    StrongPointInfo info = kvPair.Value;
                    DateTime dtOpen = info.OpenTime;
                    if (dtOpen > dtStart && dtOpen <= dtNow)
                        list.Add(kvPair.Value);
                }

                return list;
            }
            else
            {
                // The unfiltered branch still builds a new ArrayList, so callers can change the
                // list without touching the index; the point objects themselves are shared.
                ArrayList list = new ArrayList();
                foreach (KeyValuePair<int, StrongPointInfo> kvPair in _pointListById)
                {
                    list.Add(kvPair.Value);
                }

                return list;
            }
        }

        /// <summary>
        /// Dictionary counterpart of GetStrongPointList. When rtnOpened is true it uses the same
        /// open-time window: after 1900-01-01 and no later than now.
        /// </summary>
        public Dictionary<int, StrongPointInfo> GetStrongPointByIdList(bool rtnOpened)
        {
            if (rtnOpened)
            {
                DateTime dtStart = Convert.ToDateTime("1900-01-01");
                DateTime dtNow = FengShenNetwork.Instance.GetTime(0);

                Dictionary<int, StrongPointInfo> dict = new Dictionary<int, StrongPointInfo>();
                foreach (KeyValuePair<int, StrongPointInfo> kvPair in _pointListById)
                {
                    StrongPointInfo info = kvPair.Value;
                    DateTime dtOpen = info.OpenTime;
                    if (dtOpen > dtStart && dtOpen <= dtNow)
                        dict.Add(kvPair.Key, kvPair.Value);
                }

                return dict;
            }
            else
            {
                // Unlike the filtered branch, this returns the manager's own ID index rather than
                // a copy, so adding to or removing from the result changes what every other method
                // here sees.
                return _pointListById;
            }
        }

        /// <summary>
        /// Stores one guild configuration per GuildLevel; a repeated level is refused, so the first
        /// row wins.
        /// </summary>
        public bool AddStrongPointGuildCfgInfo(StrongPointGuildCfgInfo cfg)
        {
            if (_pointGuildCfg.ContainsKey(cfg.GuildLevel))
            {
                return false;
            }
            else
            {
                _pointGuildCfg.Add(cfg.GuildLevel, cfg);

                return true;
            }
        }

        /// <summary>
        /// Returns null for a guild level that has no row; there is no fallback to a lower level.
        /// </summary>
        public StrongPointGuildCfgInfo GetStrongPointGuildCfgInfo(int guildLevel)
        {
            if (_pointGuildCfg.ContainsKey(guildLevel))
                return _pointGuildCfg[guildLevel];
            else
                return null;
        }

        /// <summary>
        /// 添加奖励配置信息
        /// </summary>
        /// <param name="cfg">配置信息</param>
        public void AddStrongPointRewardCfgInfo(StrongPointRewardCfgInfo cfg)
        {
            // Rewards use a two-level index: RewardClass leads to a dictionary keyed by OrderID,
            // and each OrderID holds a list, so several reward entries can share one class and
            // rank.
            Dictionary<int, List<StrongPointRewardCfgInfo>> orderList = null;

            if (_pointRewardCfg.ContainsKey(cfg.RewardClass))
            {
                orderList = _pointRewardCfg[cfg.RewardClass];
            }
            else
            {
                orderList = new Dictionary<int, List<StrongPointRewardCfgInfo>>();
                // Levels are created on first use. The first row for class 3, order 1 creates both
                // the class dictionary and the list; a second row for the same pair only appends.
                _pointRewardCfg.Add(cfg.RewardClass, orderList);
            }

            List<StrongPointRewardCfgInfo> cfgList = null;

            if (orderList.ContainsKey(cfg.OrderID))
            {
                cfgList = orderList[cfg.OrderID];
            }
            else
            {
                cfgList = new List<StrongPointRewardCfgInfo>();
                orderList.Add(cfg.OrderID, cfgList);
            }

            // No duplicate check is made, so identical rows become repeated entries in the same
            // list.
            cfgList.Add(cfg);
        }

        /// <summary>
        /// 获取指定配置的奖励列表
        /// </summary>
        /// <param name="rewardClass">奖励类型</param>
        /// <param name="orderID">排名</param>
        /// <returns>奖励列表</returns>
        public List<StrongPointRewardCfgInfo> GetStrongPointRewardCfgList(int rewardClass, int orderID)
        {
            // Returns the stored list itself, or null when either the class or the rank is
            // unknown. An empty list is never returned, because a list is only created when a row
            // is added to it.
            if (_pointRewardCfg.ContainsKey(rewardClass))
            {
                Dictionary<int, List<StrongPointRewardCfgInfo>> orderList = _pointRewardCfg[rewardClass];

                if (orderList.ContainsKey(orderID))
                    return orderList[orderID];
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// 添加据点加成配置信息
        /// </summary>
        /// <param name="cfg">据点加成配置信息</param>
        /// <returns>true/false</returns>
        public bool AddStrongPointGuildAddCfgInfo(StrongPointGuildAddCfgInfo cfg)
        {
            // Keyed by PointNum, the number of owned points; the first row for a given count wins
            // and later ones are refused.
            if (_pointGuildAddCfg.ContainsKey(cfg.PointNum))
            {
                return false;
            }
            else
            {
                _pointGuildAddCfg.Add(cfg.PointNum, cfg);

                return true;
            }
        }

        /// <summary>
        /// 获取据点加成配置信息
        /// </summary>
        /// <param name="pointNum">据点数量</param>
        /// <returns>据点加成配置信息</returns>
        public StrongPointGuildAddCfgInfo GetStrongPointGuildAddCfgInfo(int pointNum)
        {
            // Matches the exact count only; the step-down search for the nearest lower count is
            // done in GetStrongPointGuildAdd.
            if (_pointGuildAddCfg.ContainsKey(pointNum))
                return _pointGuildAddCfg[pointNum];
            else
                return null;
        }

        /// <summary>
        /// 添加据点占领奖励信息
        /// </summary>
        /// <param name="goods">据点占领奖励信息</param>
        /// <returns>true/false</returns>
        public bool AddStrongPointBounsGoodsInfo(StrongPointBounsGoodsInfo goods)
        {
            // Keeps one entry per GoodsID; a repeated ID is refused and the first row is kept.
            if (_pointBounsGoodsList.ContainsKey(goods.GoodsID))
            {
                return false;
            }
            else
            {
                _pointBounsGoodsList.Add(goods.GoodsID, goods);

                return true;
            }
        }

        /// <summary>
        /// 获取据点占领奖励物品信息
        /// </summary>
        /// <param name="goodsID">物品ID</param>
        /// <returns>据点占领奖励物品信息</returns>
        public StrongPointBounsGoodsInfo GetStrongPointBounsGoodsInfo(int goodsID)
        {
            if (_pointBounsGoodsList.ContainsKey(goodsID))
                return _pointBounsGoodsList[goodsID];
            else
                return null;
        }

        /// <summary>
        /// Returns the manager's own goods dictionary, not a copy, so changes made by callers are
        /// seen by GetStrongPointBounsGoodsInfo.
        /// </summary>
        public Dictionary<int, StrongPointBounsGoodsInfo> GetStrongPointBounsGoodsList()
        {
            return _pointBounsGoodsList;
        }

        /// <summary>
        /// Keeps one opening row per area name. The dictionary uses the default case-sensitive
        /// string comparer, so area names that differ only in case are separate keys.
        /// </summary>
        public bool AddStrongPointOpenAreaCfg(StrongPointOpenAreaCfg cfg)
        {
            if (_pointOpenAreaCfgList.ContainsKey(cfg.Area))
            {
                return false;
            }
            else
            {
                _pointOpenAreaCfgList.Add(cfg.Area, cfg);

                return true;
            }
        }

        /// <summary>
        /// Returns null for an area that has no opening row.
        /// </summary>
        public StrongPointOpenAreaCfg GetStrongPointOpenAreaCfg(string area)
        {
            if (_pointOpenAreaCfgList.ContainsKey(area))
            {
                return _pointOpenAreaCfgList[area];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps one opening row per PointID; a point without a row gets null from
        /// GetStrongPointOpenCfg.
        /// </summary>
        public bool AddStrongPointOpenCfg(StrongPointOpenCfg cfg)
        {
            if (_pointOpenCfgList.ContainsKey(cfg.PointID))
            {
                return false;
            }
            else
            {
                _pointOpenCfgList.Add(cfg.PointID, cfg);

                return true;
            }
        }

        public StrongPointOpenCfg GetStrongPointOpenCfg(int pointID)
        {
            if (_pointOpenCfgList.ContainsKey(pointID))
            {
                return _pointOpenCfgList[pointID];
            }
            else
            {
                return null;
            }
        }

        public bool AddStrongPointAreaGeneralCfg(StrongPointAreaGeneralCfg cfg)
        {
            // The inner dictionary for an area is created before the duplicate check, so the area
            // gets an entry as soon as its first row is seen. Only a repeated general name within
            // the same area returns false.
            Dictionary<string, StrongPointAreaGeneralCfg> cfgList = null;

            if (_pointAreaGeneralCfgList.ContainsKey(cfg.Area))
            {
                cfgList = _pointAreaGeneralCfgList[cfg.Area];
            }
            else
            {
                cfgList = new Dictionary<string, StrongPointAreaGeneralCfg>();
                _pointAreaGeneralCfgList.Add(cfg.Area, cfgList);
            }

            if (cfgList.ContainsKey(cfg.GeneralName))
            {
                return false;
            }
            else
            {
                cfgList.Add(cfg.GeneralName, cfg);

                return true;
            }
        }

        /// <summary>
        /// Returns the stored inner dictionary for the area, keyed by general name, or null when no
        /// row named that area.
        /// </summary>
        public Dictionary<string, StrongPointAreaGeneralCfg> GetStrongPointAreaGeneralCfg(string area)
        {
            if (_pointAreaGeneralCfgList.ContainsKey(area))
            {
                return _pointAreaGeneralCfgList[area];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 据点维护
        /// </summary>
        public void StrongPointDeal()
        {
            DateTime dtNow = FengShenNetwork.Instance.GetTime(0);
            // The random generator is the shared one held by FengShenNetwork, so every point draws
            // from the same sequence during the pass.
            Random rdm = FengShenNetwork.Instance._rdm;

            // Each point first receives its configured famous generals. Random generals are
            // generated only if none of those could be placed.
            foreach (StrongPointInfo point in _pointListById.Values)
            {
                foreach (KeyValuePair<string, StrongPointGeneralInfo> kvPair in point.PointGeneralList)
                {
                    // The key of each PointGeneralList entry is what goes to the famous-general
                    // lookup; a key with no famous-general entry is skipped without logging.
                    FamousGeneralItemInfo fgInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(kvPair.Key);
                    if (fgInfo != null)
                    {
                        GeneralInfo general = GeneralManager.Instance.GenFamousGeneralInfo(fgInfo);
                        // Appending the coordinates gives each point its own name for the general.
                        // The same famous general configured at (3,5) and at (8,2) becomes
                        // Name_3_5 and Name_8_2, so both can be keys.
                        general.Name += "_" + point.MapPos.X.ToString() + "_" + point.MapPos.Y.ToString();
                        general.MapPos = point.MapPos;
                        general.State = EnumGeneralStatus.Yield;

                        //设定统帅信息
                        general.LeadSoldier = SoldierInfoManager.Instance.GetItem(kvPair.Value.LeadSoldierID);
                        // This nested if has no braces, so the first else binds to the inner test
                        // and the second else to the outer one. A configured LeadSoldierNum above
                        // zero is used as is; zero or less falls back to Command divided by the
                        // soldier's Population; a missing soldier type gives 0.
                        if (general.LeadSoldier != null)
                            if (kvPair.Value.LeadSoldierNum > 0)
                            {
                                general.LeadSoldierNum = kvPair.Value.LeadSoldierNum;
                            }
                            else
                            {
                                // Integer division rounds down: Command 1000 with Population 3
                                // gives 333 soldiers. A Command smaller than Population gives 0,
                                // which keeps the general off the point.
                                general.LeadSoldierNum = general.Command / general.LeadSoldier.Population;
                            }
                        else
                            general.LeadSoldierNum = 0;

                        //判断是否为空官
                        if (general.LeadSoldier != null && general.LeadSoldierNum > 0)
                            point.HoldedGeneralList.Add(general.Name, general);
                    }
                }

                //如果没有固定武将则生成随机武将
                if (point.HoldedGeneralList.Count == 0)
                {
                    //判断武将数量
                    int minNum = point.GeneralMinNum;
                    // The bounds are normalised before drawing: a non-positive maximum becomes 5,
                    // a non-positive minimum becomes 1, and a positive minimum above the maximum
                    // is lowered to the maximum.
                    int maxNum = point.GeneralMaxNum;
                    if (maxNum <= 0) maxNum = 5;
                    if (minNum <= 0) minNum = 1;
                    else if (minNum > maxNum) minNum = maxNum;

                    // Random.Next excludes its upper bound, so maxNum + 1 makes the draw
                    // inclusive. A minimum of 2 and maximum of 4 give 2, 3 or 4 attempts; with
                    // both unset the point gets 1 to 5.
                    int num = rdm.Next(minNum, maxNum + 1);

                    //判断武将级别
                    for (int i = 0; i < num; i++)
                    {
                        // A null result from RefreshCommonGeneral is skipped without a retry, so a
                        // point can end up with fewer generals than were drawn, or with none.
                        GeneralInfo general = GeneralManager.Instance.RefreshCommonGeneral(point.GeneralMinLevel, point.GeneralMaxLevel);
                        if (general != null)
                        {
                            general.MapPos = point.MapPos;
                            general.State = EnumGeneralStatus.Yield;
                            // The soldier fields are cleared first, so a general that gets no
                            // soldier type below fails the placement check and is not added.
                            general.LeadSoldier = null;
                            general.LeadSoldierNum = 0;

                            // The soldier pool is always the one returned for level 0, whatever
                            // the point's general levels are.
                            int level = 0;
                            ArrayList soldierList = SoldierInfoManager.Instance.GetSoldierList(level);
                            if (soldierList != null && soldierList.Count > 0)
                            {
                                // Random.Next(0, Count) can pick any index in the list, because
                                // the upper bound is excluded.
                                int index = rdm.Next(0, soldierList.Count);
                                SoldierInfo soldier = (SoldierInfo)soldierList[index];
                                int populationNum = 0;
                                // Without a point-specific population, the general's Command is
                                // the budget; otherwise GeneralLeadPopulation is. Either budget is
                                // divided by the soldier's Population, so GeneralLeadPopulation
                                // 500 with Population 3 gives 166.
                                if (point.GeneralLeadPopulation <= 0)
                                {
                                    populationNum = general.Command / soldier.Population;
                                }
                                else
                                {
                                    populationNum = point.GeneralLeadPopulation / soldier.Population;
                                }
                                general.LeadSoldier = soldier;
                                // Math.Max lifts a zero result to 1, so a general that got a
                                // soldier type always leads at least one soldier and passes the
                                // check below.
                                general.LeadSoldierNum = Math.Max(populationNum, 1);
                            }

                            //判断是否为空官
                            if (general.LeadSoldier != null && general.LeadSoldierNum > 0)
                            {
                                // Generated names can repeat, so a clash gets the loop index
                                // appended once: a second Guard drawn in iteration 2 becomes
                                // Guard_2. Dictionary.Add throws ArgumentException if the suffixed
                                // name is also taken.
                                if (point.HoldedGeneralList.ContainsKey(general.Name))
                                    general.Name = general.Name + "_" + i.ToString();

                                // Added generals accumulate in HoldedGeneralList, which this
                                // method never clears.
                                point.HoldedGeneralList.Add(general.Name, general);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取阵营统领的据点表
        /// </summary>
        /// <param name="guildID">阵营id</param>
        /// <param name="area">区域,使用空字符串可查所有区域</param>
        /// <returns></returns>
        public Dictionary<int, StrongPointInfo> GetGuildOwnerPointList(int guildID, string area)
        {
            // An empty area string skips the map lookup entirely, so points without a map field
            // are included. With a named area, such points are dropped.
            Dictionary<int, StrongPointInfo> dict = new Dictionary<int, StrongPointInfo>();

            foreach (KeyValuePair<int, StrongPointInfo> kvPair in _pointListById)
            {
                if (kvPair.Value.OwnerGuildID == guildID)
                {
                    if (area != "")
                    {
                        // A point's area comes from the map field at its position, not from a
                        // field of the point itself.
                        MapFieldInfo field = MapManager.Instance.GetField(kvPair.Value.MapPos);
                        if (field == null || field.Area != area)
                        {
                            continue;
                        }
                    }
                    dict.Add(kvPair.Key, kvPair.Value);
                }
            }

            return dict;
        }

        /// <summary>
        /// 获取阵营统领的据点表
        /// </summary>
        /// <param name="guildID">阵营id</param>
        /// <returns></returns>
        public Dictionary<int, StrongPointInfo> GetGuildOwnerPointList(int guildID)
        {
            // Shorthand for querying all areas.
            return GetGuildOwnerPointList(guildID, "");
        }


        /// <summary>
        /// 获取阵营统领的据点表
        /// </summary>
        /// <param name="guildID">阵营id</param>
        public Dictionary<string, Dictionary<int, StrongPointInfo>> GetGuildOwnerPointListByArea(int guildID)
        {
            // Groups owned points by the area of their map field. Points whose position has no
            // field are omitted, and an area with no owned point never gets a key.
            Dictionary<string, Dictionary<int, StrongPointInfo>> dict = new Dictionary<string, Dictionary<int, StrongPointInfo>>();

            foreach (KeyValuePair<int, StrongPointInfo> kvPair in _pointListById)
            {
                if (kvPair.Value.OwnerGuildID == guildID)
                {
                    MapFieldInfo field = MapManager.Instance.GetField(kvPair.Value.MapPos);
                    if (field != null)
                    {
                        Dictionary<int, StrongPointInfo> areaPointDict = null;
                        if (dict.ContainsKey(field.Area))
                            areaPointDict = dict[field.Area];
                        else
                        {
                            areaPointDict = new Dictionary<int, StrongPointInfo>();
                            dict.Add(field.Area, areaPointDict);
                        }

                        areaPointDict.Add(kvPair.Key, kvPair.Value);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// 获取当前势力的据点激发
        /// </summary>
        /// <param name="emperor">势力</param>
        /// <param name="pos">据点的坐标</param>
        /// <returns></returns>
        public StrongPointGuildAddCfgInfo GetStrongPointGuildAdd(EmperorInfo emperor, MapPosInfo pos)
        {
            // The result stays null when the position has no field, its area is unknown, the guild
            // owns none of the area's points, or no bonus row exists at or below the owned count.
            StrongPointGuildAddCfgInfo rlt = null;

            MapFieldInfo field = MapManager.Instance.GetField(pos);
            if (field != null)
            {
                FieldAreaInfo area = MapManager.Instance.GetArea(field.Area);
                if (area != null)
                {
                    int ownerNum = 0;
                    // Only points listed in the area's StrongPointList are counted. Ownership is
                    // matched by the owner guild's Name against the emperor's League, not by guild
                    // ID.
                    foreach (MapPosInfo strongPos in area.StrongPointList.Keys)
                    {
                        StrongPointInfo strongPoint = GetStrongPointInfo(strongPos);
                        if (strongPoint != null && strongPoint.OwnerGuild != null && strongPoint.OwnerGuild.Name == emperor.League)
                        {
                            ownerNum++;
                        }
                    }

                    // Steps down from the owned count to the nearest configured row. Owning 5
                    // points with rows for 1 and 3 tries 5, then 4, then 3, and returns the row
                    // for 3; owning 0 never enters the loop.
                    while (ownerNum > 0)
                    {
                        rlt = GetStrongPointGuildAddCfgInfo(ownerNum);
                        if (rlt == null)
                        {
                            ownerNum--;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            return rlt;
        }

        /// <summary>
        /// 获取阵营的区域统一占领的据点表
        /// 注：只加入占领的阵营占满了区域的据点，不包括空白据点和被其他阵营占领的据点
        /// </summary>
        /// <param name="guildID">阵营id</param>
        /// <param name="area">区域,使用空字符串可查所有区域</param>
        /// <returns></returns>
        public Dictionary<string, List<StrongPointInfo>> GetGuildUnifyAreaPointList(int guildID, string area)
        {
            // An area counts as unified only when every point in it that has a map field is owned
            // by the guild. noInAreaList records the areas already disqualified.
            Dictionary<string, List<StrongPointInfo>> dict = new Dictionary<string, List<StrongPointInfo>>();
            List<string> noInAreaList = new List<string>();

            foreach (KeyValuePair<int, StrongPointInfo> kvPair in _pointListById)
            {
                StrongPointInfo strongPoint = kvPair.Value;
                MapFieldInfo field = MapManager.Instance.GetField(strongPoint.MapPos);
                if (field != null && (area == "" || area == field.Area))
                {
                    if (strongPoint.OwnerGuildID == guildID)
                    {
                        // Owned points are collected per area until a point in that area turns up
                        // that is owned by another guild or by none.
                        if (!noInAreaList.Contains(field.Area))
                        {
                            List<StrongPointInfo> strongPointList = null;
                            if (dict.ContainsKey(field.Area))
                            {
                                strongPointList = dict[field.Area];
                            }
                            else
                            {
                                strongPointList = new List<StrongPointInfo>();
                                dict.Add(field.Area, strongPointList);
                            }

                            strongPointList.Add(strongPoint);
                        }
                    }
                    else
                    {
                        // The first foreign or empty point in an area disqualifies the area for
                        // the rest of the pass and drops what was collected. For an area whose
                        // points come in the order owned, unowned, owned, the first is collected,
                        // removed at the second, and the third is skipped.
                        if (!noInAreaList.Contains(field.Area))
                        {
                            noInAreaList.Add(field.Area);

                            // Dictionary.Remove on a missing key just returns false, so an area
                            // disqualified before any owned point was seen is handled the same
                            // way.
                            dict.Remove(field.Area);
                        }
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// 判断据点是否在阵营下属的统一占领区内
        /// </summary>
        public bool IsGuildUnifyAreaPoint(int guildID, string area)
        {
            // The same string is both the filter and the key looked up. An empty area, which means
            // every area to GetGuildUnifyAreaPointList, therefore only matches a field whose Area
            // is itself empty.
            Dictionary<string, List<StrongPointInfo>> dict = GetGuildUnifyAreaPointList(guildID, area);
            if (dict != null && dict.ContainsKey(area))
                return true;
            else
                return false;
        }

        #endregion

        #region Private Field

        /// <summary>
        /// 据点集合(ID索引）
        /// </summary>
        private Dictionary<int, StrongPointInfo> _pointListById = new Dictionary<int, StrongPointInfo>();

        /// <summary>
        /// 据点集合(坐标索引）
        /// </summary>
        private Dictionary<MapPosInfo, StrongPointInfo> _pointListByPos = new Dictionary<MapPosInfo, StrongPointInfo>();

        /// <summary>
        /// 据点阵营占领配置信息（阵营级别索引）
        /// </summary>
        private Dictionary<int, StrongPointGuildCfgInfo> _pointGuildCfg = new Dictionary<int, StrongPointGuildCfgInfo>();

        /// <summary>
        /// 据点奖励配置信息（奖励类型和领取阶位）
        /// </summary>
        private Dictionary<int, Dictionary<int, List<StrongPointRewardCfgInfo>>> _pointRewardCfg = new Dictionary<int, Dictionary<int, List<StrongPointRewardCfgInfo>>>();

        /// <summary>
        /// 据点加成配置信息（据点数量索引）
        /// </summary>
        private Dictionary<int, StrongPointGuildAddCfgInfo> _pointGuildAddCfg = new Dictionary<int, StrongPointGuildAddCfgInfo>();

        /// <summary>
        /// 据点占领奖励物品信息（物品ID索引）
        /// </summary>
        private Dictionary<int, StrongPointBounsGoodsInfo> _pointBounsGoodsList = new Dictionary<int, StrongPointBounsGoodsInfo>();

        /// <summary>
        /// Maps area name to its opening-weeks row, filled from table 6.
        /// </summary>
        private Dictionary<string, StrongPointOpenAreaCfg> _pointOpenAreaCfgList = new Dictionary<string, StrongPointOpenAreaCfg>();

        /// <summary>
        /// Maps PointID to its opening row, filled from table 7.
        /// </summary>
        private Dictionary<int, StrongPointOpenCfg> _pointOpenCfgList = new Dictionary<int, StrongPointOpenCfg>();

        /// <summary>
        /// Maps area name to a dictionary of general name to row, filled from table 8; an inner
        /// dictionary is created on the first row for its area.
        /// </summary>
        private Dictionary<string, Dictionary<string, StrongPointAreaGeneralCfg>> _pointAreaGeneralCfgList = new Dictionary<string, Dictionary<string, StrongPointAreaGeneralCfg>>();

        /// <summary>
        /// Created by the static initializer, so the instance exists before Instance is first read,
        /// and every Init call fills this single object.
        /// </summary>
        private static StrongPointManager _instance = new StrongPointManager();

        #endregion
    }
}
