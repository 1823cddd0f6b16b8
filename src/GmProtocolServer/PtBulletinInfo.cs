/*
 * Carries a bulletin over the GM protocol as a plain struct. Write and Read move its seven fields
 * in one fixed order: ID, content, start, end, interval, issue time, GM. The times travel as
 * strings, so their format is set by whoever fills the struct.
 */
using VirtualWorld;

namespace GmProtocolServer
{
    #region 公告
    //公告信息
    public struct PtBulletinInfo
    {
        public int BulletinID;
        public string Context;
        public string StartTime;
        public string EndTime;
        public int SendInterval;
        public string IssueTime;
        public string IssueGm;

        /// <summary>
        /// The order of the writes here must match the order of the reads in Read exactly.
        /// Reordering or adding a field on only one side shifts every later field.
        /// </summary>
        public static void Write(InStream ins, PtBulletinInfo v)
        {
            ins.WriteInt(v.BulletinID);
            ins.WriteString(v.Context);
            ins.WriteString(v.StartTime);
            ins.WriteString(v.EndTime);
            ins.WriteInt(v.SendInterval);
            ins.WriteString(v.IssueTime);
            ins.WriteString(v.IssueGm);
        }
        
        public static void Read(OutStream os, out PtBulletinInfo v)
        {
            // The out value starts as a new struct, and each field is then filled by a read in the
            // same order Write used.
            v = new PtBulletinInfo();
            v.BulletinID = os.ReadInt();
            v.Context = os.ReadString();
            v.StartTime = os.ReadString();
            v.EndTime = os.ReadString();
            v.SendInterval = os.ReadInt();
            v.IssueTime = os.ReadString();
            v.IssueGm = os.ReadString();
        }
    }
    #endregion
}
