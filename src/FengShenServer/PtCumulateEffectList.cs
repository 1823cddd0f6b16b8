/*
 * Serializes a player's cumulative effect list for sending: an int count followed by each entry as
 * GroupID and three strings. Read consumes exactly that order, so Write and Read must change
 * together.
 */
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
    /// <summary>
    /// 查看玩家当前叠加效果列表使用的结构体
    /// </summary>
    public class PtCumulateEffectList : ArrayList
    {
        public static void Write(InStream ins, PtCumulateEffectList v)
        {
            // The count prefix lets Read know how many entries follow, and a count of 0 reads back
            // as an empty list.
            ins.WriteInt(v.Count);

            // Every element must be a PtCumulateEffectInfo, because the foreach casts each item to
            // that struct.
            foreach (PtCumulateEffectInfo item in v)
            {
                PtCumulateEffectInfo.Write(ins, item);
            }
        }

        public static void Read(OutStream os, out PtCumulateEffectList v)
        {
            v = new PtCumulateEffectList();

            int nCount = os.ReadInt();

            for (int ii = 0; ii < nCount; ++ii)
            {
                PtCumulateEffectInfo single;
                PtCumulateEffectInfo.Read(os, out single);
                v.Add(single);
            }
        }
    }

    /// <summary>
    /// 查看玩家当前叠加效果列表使用的结构体中的结构体
    /// 有点绕，不过为了易理解就只好如此了
    /// </summary>
    public struct PtCumulateEffectInfo
    {
        public int GroupID;
        public string GroupName;
        public string ExpireTime;//为null表示送出的药不会超时
        public string Describe;

        /// <summary>
        /// Field order here (GroupID, GroupName, ExpireTime, Describe) must match Read field for
        /// field.
        /// </summary>
        public static void Write(InStream ins, PtCumulateEffectInfo v)
        {
            ins.WriteInt(v.GroupID);
            ins.WriteString(v.GroupName);
            ins.WriteString(v.ExpireTime);
            ins.WriteString(v.Describe);
        }

        public static void Read(OutStream os, out PtCumulateEffectInfo v)
        {
            v = new PtCumulateEffectInfo();

            v.GroupID = os.ReadInt();
            v.GroupName = os.ReadString();
            v.ExpireTime = os.ReadString();
            v.Describe = os.ReadString();
        }
    }

}
