/*
 * Sends report data as a length-prefixed run of bytes. Write puts the count and then each element
 * as one byte, and Read rebuilds the list in the same order.
 */
#pragma warning disable 1591
namespace ReportProtocolServer
{
    using System;
    using System.Collections;
    using VirtualWorld;

    public class PtReportBytes : ArrayList
    {
        public static void Write(InStream ins, PtReportBytes v)
        {
            ins.WriteInt(v.Count);
            // Each element is unboxed as a byte, so a list holding any other type throws
            // InvalidCastException.
            foreach (byte d in v)
                ins.WriteByte(d);
        }
        public static void Read(OutStream os, out PtReportBytes v)
        {
            v = new PtReportBytes();
            int limit;
            limit = os.ReadInt();
            // A count of zero or less reads nothing and returns an empty list.
            for (int i = 0; i < limit; i++)
            {
                byte d;
                d = os.ReadByte();
                v.Add(d);
            }
        }
    }
}
