/*
 * Plain data holder for one point report record: its ints start at 0 and its strings start empty,
 * while contentBytes stays null and RecordTime stays DateTime.MinValue until assigned.
 */
using System;

namespace FengShenServer
{
    public class DBPointReportRecordInfo
    {
        public int PointID = 0;
        public int RoundNum = 0;
        public int RoundID = 0;
        public int SRoundID = 0;
        public int Type = 0;
        public string LeftMainGuild = "";
        public string LeftGuildName = "";
        public int LeftIsWin = 0;
        public string RightMainGuild = "";
        public string RightGuildName = "";

        public string Reprot = "";
        public byte[] contentBytes;
        public DateTime RecordTime;
    }
}
