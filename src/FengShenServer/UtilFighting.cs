/*
 * Serializes army lists and army records for the wire. PtArmyList is an ArrayList whose Write
 * sends the count and then each PtArmyInfo, and whose Read rebuilds a list of that length.
 * PtArmyInfo.Write and Read handle the fields in the same order. Enums go through the METHOD
 * helpers, and nested time, resource and general lists go through their own Write and Read. A
 * field added or moved must change in both methods and in the peer at once, or every later field
 * is read from the wrong bytes.
 */
using System;
using System.Net.Sockets;
using System.Web;
using System.Collections;

using FengShenServer.Game;
using FengShenServer;
using BattleProtocolServer;
using BattleProtocolServer.BattleRequest;
using BattleProtocolServer.BattleCallback;
using VirtualWorld;
using VirtualWorld.SocketFramework;

namespace FengShenServer
{
    public class PtArmyList: System.Collections.ArrayList
    {
        /// <summary>
        /// The foreach casts each element to PtArmyInfo, so an element of any other type throws
        /// InvalidCastException. A null list throws when Count is read.
        /// </summary>
        public static void Write(InStream ins, PtArmyList v)
	    {
	        ins.WriteInt(v.Count);
		    foreach (PtArmyInfo iter in v)
		    {
			    PtArmyInfo.Write(ins,iter);
		    }
	    }
	    public static void Read(OutStream os, out PtArmyList v)
	    {
	        v = new PtArmyList();
		    // The count is read once and that many records follow. A count of 0 or less produces
		    // an empty list.
		    for (int i = os.ReadInt(), j = 0; j < i; j++)
		    {
			    PtArmyInfo t;
			    PtArmyInfo.Read(os, out t);
			    v.Add(t);
		    }
	    }
    }
    /// <summary>
    /// PtArmyInfo is a struct, so adding it to the ArrayList boxes a copy. Changing the local value
    /// afterwards does not change the stored element.
    /// </summary>
    public struct PtArmyInfo
    {
        public String EmperorName;
        public String League;
        public String ArmyID;						// 军队ID（唯一）
        public EnumArmyTask Task;						// 军队任务
        public EnumArmyStatus Status;						// 军队状态
        public bool IsInBzm;						// 军队是否牧野
        public String BelongName;				// 军队属于的城的名字
        public int BelongPosX;						// 军队所属城的位置
        public int BelongPosY;						// 军队所属城的位置
        public String TargetName;				// 任务对象的名字
        public int TargetPosX;						// 任务对象的位置
        public int TargetPosY;						// 任务对象的位置
        public PtTimeSpend EncampmentTimeSpend;		// 营地（军队休整时）倒计时
        public PtArmyResourceTakeList ResourceTakeList;	// 军队携带的资源列表
        public PtArmyGeneralLeadList GeneralLeadList;	// 军队的各个武将带兵情况列表
        public String TaskStartTime;				// 当前行军开始时间
        public PtTimeSpend TaskTimeSpend;			// 航行时间
        public int TaskTimeSpendLeft;				// 航行剩余时间
        public String ArriveTime;					// 预计到达评传时间
        public String WorkStartTime;				// 援建修建城池开始时间
        public PtTimeSpend WorkTimeSpend;			// 援建修建城池耗时
        public int FightResult;						
        public byte FightOrder;	
        public byte FightType;
	
	    /// <summary>
	    /// Fields are written in declaration order, except that TaskTimeSpendLeft, ArriveTime and
	    /// WorkStartTime sit between the two time spans and the fight fields close the record.
	    /// </summary>
	    public static void Write(InStream ins, PtArmyInfo v)
	    {
		    ins.WriteString(v.EmperorName);
		    ins.WriteString(v.League);
		    ins.WriteString(v.ArmyID);
		    // The byte encoding of the two enums is left to the METHOD helpers, and the matching
		    // Read calls must use the same pair.
		    METHOD.EnumArmyTask_Write(ins,v.Task);
		    METHOD.EnumArmyStatus_Write(ins,v.Status);
		    ins.WriteBool(v.IsInBzm);
		    ins.WriteString(v.BelongName);
		    ins.WriteInt(v.BelongPosX);
		    ins.WriteInt(v.BelongPosY);
		    ins.WriteString(v.TargetName);
		    ins.WriteInt(v.TargetPosX);
		    ins.WriteInt(v.TargetPosY);
		    PtTimeSpend.Write(ins,v.EncampmentTimeSpend);
		    PtArmyResourceTakeList.Write(ins,v.ResourceTakeList);
		    PtArmyGeneralLeadList.Write(ins,v.GeneralLeadList);
		    ins.WriteString(v.TaskStartTime);
		    PtTimeSpend.Write(ins,v.TaskTimeSpend);
	        ins.WriteInt(v.TaskTimeSpendLeft);
	        ins.WriteString(v.ArriveTime);
	        ins.WriteString(v.WorkStartTime);
	        PtTimeSpend.Write(ins,v.WorkTimeSpend);
	        // FightResult is a full int, but FightOrder and FightType go out as single bytes.
	        ins.WriteInt(v.FightResult);
	        ins.WriteByte(v.FightOrder);
	        ins.WriteByte(v.FightType);
	    }
	    public static void Read(OutStream os, out PtArmyInfo v)
	    {
	        // v starts from the zeroed default so that every field is assigned before the out
	        // parameter returns.
	        v = new PtArmyInfo();
		    v.EmperorName = os.ReadString();
		    v.League = os.ReadString();
		    v.ArmyID = os.ReadString();
		    METHOD.EnumArmyTask_Read(os,out v.Task);
		    METHOD.EnumArmyStatus_Read(os,out v.Status);
		    v.IsInBzm = os.ReadBool();
		    v.BelongName = os.ReadString();
		    v.BelongPosX = os.ReadInt();
		    v.BelongPosY = os.ReadInt();
		    v.TargetName = os.ReadString();
		    v.TargetPosX = os.ReadInt();
		    v.TargetPosY = os.ReadInt();
		    PtTimeSpend.Read(os, out v.EncampmentTimeSpend);
		    PtArmyResourceTakeList.Read(os,out v.ResourceTakeList);
		    PtArmyGeneralLeadList.Read(os,out v.GeneralLeadList);
		    v.TaskStartTime = os.ReadString();
		    PtTimeSpend.Read(os,out v.TaskTimeSpend);
	        v.TaskTimeSpendLeft = os.ReadInt();
	        v.ArriveTime = os.ReadString();
	        v.WorkStartTime = os.ReadString();
	        PtTimeSpend.Read(os,out v.WorkTimeSpend);
	        v.FightResult = os.ReadInt();
	        v.FightOrder = os.ReadByte();
	        v.FightType = os.ReadByte();
	    }
    }
}
