/*
 * A value type that holds a duration as days, hours, minutes, seconds and milliseconds. It
 * converts to and from a total millisecond count and can add itself to a DateTime. CalcTargetTime
 * goes through the millisecond total, so field values outside their usual ranges, such as 90
 * minutes, still add correctly.
 */
using System;
using System.Net.Sockets;
using System.Web;

using FengShenServer;
using FengShenServer.Game;
using FengShenProtocolServer.MallRequest;
using FengShenProtocolServer.MallCallback;
using VirtualWorld;
using VirtualWorld.SocketFramework;

namespace FengShenServer
{
    public struct TimeSpendInfo
    {
        public int Day;
        public int Hour;
        public int Minute;
        public int Second;
        public int Millisecond;
        /// <summary>
        /// Millisecond is set to 0 because every field of a struct must be assigned in a
        /// constructor.
        /// </summary>
        public TimeSpendInfo(int day, int hour, int minute, int second)
        {
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
            Millisecond = 0;
        }

        public DateTime CalcTargetTime(DateTime dtSrc)
        {
            long delta = ConvertTimeSpendInfoToMilliseconds(this);
            return dtSrc.AddMilliseconds(delta);
        }

        public static TimeSpendInfo ConvertTimeSpendInfoFromMilliseconds(long milliseconds)
        {
            TimeSpendInfo timeSpendInfo = new TimeSpendInfo();
            // For example, 90061001 ms gives Millisecond 1 and a seconds total of 90061. That
            // splits into Second 1 and 1501 minutes, then Minute 1 and 25 hours, then Hour 1 and
            // Day 1. For negative input only Millisecond is set, to a value of 0 or less, because
            // the > 0 guards leave the other fields at 0.
            timeSpendInfo.Millisecond = (int)(milliseconds % 1000);

            int timeTotalInSeconds = (int)(milliseconds / 1000);
            if (timeTotalInSeconds > 0)
            {
                timeSpendInfo.Second = timeTotalInSeconds % 60;
                timeTotalInSeconds /= 60;

                if (timeTotalInSeconds > 0)
                {
                    timeSpendInfo.Minute = timeTotalInSeconds % 60;
                    timeTotalInSeconds /= 60;
                    if (timeTotalInSeconds > 0)
                    {
                        timeSpendInfo.Hour = timeTotalInSeconds % 24;
                        timeTotalInSeconds /= 24;
                        if (timeTotalInSeconds > 0)
                        {
                            timeSpendInfo.Day = timeTotalInSeconds;
                        }
                    }
                }
            }

            return timeSpendInfo;
        }

        public static long ConvertTimeSpendInfoToMilliseconds(TimeSpendInfo timeSpendInfo)
        {
            // The 24L literal makes the whole expression long, so large day counts do not overflow
            // int on the way to milliseconds.
            return (((timeSpendInfo.Day * 24L
                + timeSpendInfo.Hour) * 60
                + timeSpendInfo.Minute) * 60
                + timeSpendInfo.Second) * 1000
                + timeSpendInfo.Millisecond;
        }
    }
}
