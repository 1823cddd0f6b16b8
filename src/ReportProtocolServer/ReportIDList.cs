/*
 * Writes a list of report IDs as a count followed by one int each, and reads it back in the same
 * order.
 */
#pragma warning disable 1591

namespace ReportProtocolServer
{
    using System;
    using System.Collections;
    using VirtualWorld;

    public class ReportIDList : ArrayList
    {
        public static void Write(InStream ins, ReportIDList v)
        {
            ins.WriteInt(v.Count);
            // Every element must be a boxed int, or the foreach cast throws.
            foreach (int d in v)
                ins.WriteInt(d);
        }
        public static void Read(OutStream os, out ReportIDList v)
        {
            v = new ReportIDList();
            int limit;
            limit = os.ReadInt();
            for (int i = 0; i < limit; i++)
            {
                int d;
                d = os.ReadInt();
                v.Add(d);
            }
        }
    }
}
