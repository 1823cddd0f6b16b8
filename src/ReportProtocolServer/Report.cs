/*
 * Wire form of report lists. ReportList writes a count and then each Report, and Report writes its
 * ID as an int followed by eight strings, with all times already turned into text. Read mirrors
 * Write field for field, so adding or moving a field means changing both together.
 */
#pragma warning disable 1591

namespace ReportProtocolServer
{
    using System;
    using System.Collections;
    using VirtualWorld;
    using ReportProtocolServer.ReportCallback;

    public class ReportList : ArrayList
    {
        public static void Write(InStream ins, ReportList v)
        {
            ins.WriteInt(v.Count);
            foreach (Report d in v)
                Report.Write(ins, d);
        }
        public static void Read(OutStream os, out ReportList v)
        {
            v = new ReportList();
            int limit;
            limit = os.ReadInt();
            // A count of zero or less reads nothing and yields an empty list.
            for (int i = 0; i < limit; i++)
            {
                Report d;
                Report.Read(os, out d);
                v.Add(d);
            }
        }
    }
    public struct Report
    {
        public int ReportID;
        public string Category;
        public string Title;
        public string Start;
        public string StartPos;
        public string Occur;
        public string OccurPos;
        public string CreateTime;
        public string ReadTime;

        /// <summary>
        /// The field order here is the wire order, and Read below must match it exactly.
        /// </summary>
        public static void Write(InStream ins, Report v)
        {
            ins.WriteInt(v.ReportID);
            ins.WriteString(v.Category);
            ins.WriteString(v.Title);
            ins.WriteString(v.Start);
            ins.WriteString(v.StartPos);
            ins.WriteString(v.Occur);
            ins.WriteString(v.OccurPos);
            ins.WriteString(v.CreateTime);
            ins.WriteString(v.ReadTime);
        }
        public static void Read(OutStream os, out Report v)
        {
            v = new Report();
            v.ReportID = os.ReadInt();
            v.Category = os.ReadString();
            v.Title = os.ReadString();
            v.Start = os.ReadString();
            v.StartPos = os.ReadString();
            v.Occur = os.ReadString();
            v.OccurPos = os.ReadString();
            v.CreateTime = os.ReadString();
            v.ReadTime = os.ReadString();
        }
    }
}
