/*
 * PtExpenseInfo writes its seven fields to the project's stream types and reads them back in one
 * fixed order. PointFightTimeInfo works out from the server clock and ConfigInfo settings (start
 * weekday, start hour and hour offsets) whether the weekly event is running, and whether signup,
 * strategy and general settings are still open. The checks use NextStartTime and NextEndTime set
 * by callers. Once NextEndTime has passed, they fall back to a start date computed from the
 * weekday rule.
 */
using System;
using System.Web;


using VirtualWorld;

namespace FengShenServer
{
    #region for mark
     /// <summary>
    /// PtExpenseInfo  积分消费类型。
    /// </summary>
    public struct PtExpenseInfo
    {
        /// <summary>
        ///  消费种类
        /// </summary>
        public int type;
        public int goodsID;
        public string name;
        public int num;
        public int times;
        public int gold;
        public int money;

        /// <summary>
        /// Read must consume fields in exactly this order: type, goodsID, name, num, times, gold,
        /// money.
        /// </summary>
        public static void Write(InStream ins, PtExpenseInfo v)
        {
            ins.WriteInt(v.type);
            ins.WriteInt(v.goodsID);
            ins.WriteString(v.name);
            ins.WriteInt(v.num);
            ins.WriteInt(v.times);
            ins.WriteInt(v.gold);
            ins.WriteInt(v.money);
        }

        public static void Read(OutStream os, out PtExpenseInfo v)
        {
            v = new PtExpenseInfo();
            v.type = os.ReadInt();
            v.goodsID = os.ReadInt();
            v.name = os.ReadString();
            v.num = os.ReadInt();
            v.times = os.ReadInt();
            v.gold = os.ReadInt();
            v.money = os.ReadInt();
        }
    }
    #endregion

    #region for PointFightTimeInfo 活动时间管理类
    /// <summary>
    /// PointFightTimeInfo
    /// </summary>
    public class PointFightTimeInfo
    {
        /// <summary>
        /// Sunday is 0. Take a start weekday of Wednesday (3) at 10:00. On Monday, addDays is 2. On
        /// Friday, 6-5+3+1 gives 5. On Wednesday before 10:00 the start is today, and at 10:00 or
        /// later it is 7 days ahead.
        /// </summary>
        public DateTime GetNextPointFightStartTime()
        {
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            int addDays = 0;
            if (now.DayOfWeek < ConfigInfo.Instance.PointFightStartWeekDay)
            {
                addDays = (int)ConfigInfo.Instance.PointFightStartWeekDay - (int)now.DayOfWeek;
            }
            else if (now.DayOfWeek > ConfigInfo.Instance.PointFightStartWeekDay ||
                (now.DayOfWeek == ConfigInfo.Instance.PointFightStartWeekDay && now >= now.Date.AddHours(ConfigInfo.Instance.PointFightStartHour)))
            {
                addDays = 6 - (int)now.DayOfWeek + (int)ConfigInfo.Instance.PointFightStartWeekDay + 1;
            }
            DateTime ret = (now.Date.AddDays(addDays)).AddHours(ConfigInfo.Instance.PointFightStartHour);

            return ret;
        }

        /// <summary>
        /// With Wednesday (3) at 10:00, Friday gives 2 days back and Monday gives 6-3+1+1 = 5.
        /// Wednesday before 10:00 gives 7, and at 10:00 or later gives today.
        /// </summary>
        public DateTime GetLastPointFightStartTime()
        {
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            int subDays = 0;
            if (now.DayOfWeek > ConfigInfo.Instance.PointFightStartWeekDay)
            {
                subDays = (int)now.DayOfWeek - (int)ConfigInfo.Instance.PointFightStartWeekDay;
            }
            else if (now.DayOfWeek < ConfigInfo.Instance.PointFightStartWeekDay ||
                (now.DayOfWeek == ConfigInfo.Instance.PointFightStartWeekDay && now < now.Date.AddHours(ConfigInfo.Instance.PointFightStartHour)))
            {
                subDays = 6 - (int)ConfigInfo.Instance.PointFightStartWeekDay + (int)now.DayOfWeek + 1;
            }
            DateTime ret = (now.Date.AddDays(-subDays)).AddHours(ConfigInfo.Instance.PointFightStartHour);

            return ret;
        }

        /// <summary>
        /// Both ends are inclusive. If the stored end has passed, the latest computed start is
        /// used, and when it is later than that end, the end becomes start plus PointFightEndTims
        /// hours.
        /// </summary>
        public bool InStrongPointFighting()
        {
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            DateTime start = NextStartTime;
            DateTime end = NextEndTime;
            if (end < now)
            {
                start = GetLastPointFightStartTime();
                if (start > end)
                {
                    end = start.AddHours(ConfigInfo.Instance.PointFightEndTims);
                }
            }
            if (now >= start && now <= end)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Signup stays open until PointFightSignupEndTimes hours after the start. Once the stored
        /// end has passed, the next computed start is used.
        /// </summary>
        public bool CanSignupForStrongPointFight()
        {
            if (InStrongPointFighting() == true)
            {
                return false; ;
            }
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            DateTime start = NextStartTime;
            DateTime end = NextEndTime;
            if (end < now)
            {
                start = GetNextPointFightStartTime();
            }
            if (start.AddHours(ConfigInfo.Instance.PointFightSignupEndTimes) > now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like the signup check but uses the most recent start and the
        /// PointFightStrategyCfgEndTimes offset.
        /// </summary>
        public bool CanSetStrategyCfgForStrongPointFight()
        {
            if (InStrongPointFighting() == true)
            {
                return false; ;
            }
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            DateTime start = NextStartTime;
            DateTime end = NextEndTime;
            if (end < now)
            {
                start = GetLastPointFightStartTime();
                if (start > end)
                {
                    end = start.AddHours(ConfigInfo.Instance.PointFightEndTims);
                }
            }
            if (start.AddHours(ConfigInfo.Instance.PointFightStrategyCfgEndTimes) > now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// General settings can change only while the chosen start is still in the future.
        /// </summary>
        public bool CanSetGeneralCfgForStrongPointFight()
        {
            if (InStrongPointFighting() == true)
            {
                return false; ;
            }
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            DateTime start = NextStartTime;
            DateTime end = NextEndTime;
            if (end < now)
            {
                start = GetLastPointFightStartTime();
                if (start > end)
                {
                    end = start.AddHours(ConfigInfo.Instance.PointFightEndTims);
                }
            }
            if (start > now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The 1900 defaults leave NextEndTime in the past until it is set, so every check takes
        /// the computed-start path.
        /// </summary>
        public DateTime LastStartTime = Convert.ToDateTime("1900-01-01");
        public DateTime LastEndTime = Convert.ToDateTime("1900-01-01");
        public DateTime NextStartTime = Convert.ToDateTime("1900-01-01");
        public DateTime NextEndTime = Convert.ToDateTime("1900-01-01");

        public PointFightTimeInfo()
        {
        }
    }
    #endregion
}
