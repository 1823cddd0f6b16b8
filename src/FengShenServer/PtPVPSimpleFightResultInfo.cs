/*
 * Holds a compact record of one PVP fight, the attacker side followed by the defender side, and
 * moves it through the stream. Write and Read share one field order with no separators, so the two
 * must be edited together. The winner flag travels as an int and the fight time as a string rather
 * than bool or DateTime, so the receiver has to interpret both.
 */
namespace FengShenServer
{
	public struct PtPVPSimpleFightResultInfo
	{
		public int RecordID;
		public int AttackerUserID;
		public string AttGeneralShowName;
		public string AttEmperorName;
		/// <summary>
		/// This is an int, not a bool, and the struct has no matching flag on the defender side.
		/// </summary>
		public int AttIsWinner;
		public int AttGeneralCredit;
		public int AttEmperorCredit;
		public string DefGeneralShowName;
		public string DefEmperorName;
		public int DefGeneralCredit;
		public int DefEmperorCredit;
		public string FightTime;
		public static void Write(VirtualWorld.InStream ins,PtPVPSimpleFightResultInfo v)
		{
			ins.WriteInt(v.RecordID);
			ins.WriteInt(v.AttackerUserID);
			ins.WriteString(v.AttGeneralShowName);
			ins.WriteString(v.AttEmperorName);
			ins.WriteInt(v.AttIsWinner);
			ins.WriteInt(v.AttGeneralCredit);
			ins.WriteInt(v.AttEmperorCredit);
			ins.WriteString(v.DefGeneralShowName);
			ins.WriteString(v.DefEmperorName);
			ins.WriteInt(v.DefGeneralCredit);
			ins.WriteInt(v.DefEmperorCredit);
			ins.WriteString(v.FightTime);
		}
		public static void Read(VirtualWorld.OutStream os,out PtPVPSimpleFightResultInfo v)
		{
			v=new PtPVPSimpleFightResultInfo();
			v.RecordID=os.ReadInt();
			v.AttackerUserID=os.ReadInt();
			v.AttGeneralShowName=os.ReadString();
			v.AttEmperorName=os.ReadString();
			v.AttIsWinner=os.ReadInt();
			v.AttGeneralCredit=os.ReadInt();
			v.AttEmperorCredit=os.ReadInt();
			v.DefGeneralShowName=os.ReadString();
			v.DefEmperorName=os.ReadString();
			v.DefGeneralCredit=os.ReadInt();
			v.DefEmperorCredit=os.ReadInt();
			v.FightTime=os.ReadString();
		}
	}
}
