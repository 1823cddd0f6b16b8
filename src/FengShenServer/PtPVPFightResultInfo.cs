/*
 * Network record of a finished PVP fight: the record and attacker IDs, the name, display name and
 * emperor name for each side, the attacker's win flag, credit for each side's general and emperor,
 * and the fight process and time as text. Write and Read handle the fields in the same order, ints
 * through WriteInt/ReadInt and strings through WriteString/ReadString. Moving a field on one side
 * only shifts every later field on the other. For example, reading DefGeneralName before
 * AttIsWinner would read string bytes as an int.
 */
using System;
using VirtualWorld;
		
namespace FengShenServer
{
	public struct PtPVPFightResultInfo
	{
		public Int32 RecordID;
		public Int32 AttackerUserID;
		public string AttGeneralName;
		public string AttGeneralShowName;
		public string AttEmperorName;
		public Int32 AttIsWinner;
		public Int32 AttGeneralCredit;
		public Int32 AttEmperorCredit;
		public string DefGeneralName;
		public string DefGeneralShowName;
		public string DefEmperorName;
		/// <summary>
		/// The defender has no win flag; the outcome is carried only by AttIsWinner.
		/// </summary>
		public Int32 DefGeneralCredit;
		public Int32 DefEmperorCredit;
		public string FightProcess;
		/// <summary>
		/// Sent as a string, not a DateTime, so its format is whatever the sender wrote.
		/// </summary>
		public string FightTime;

		public static void Write(InStream ins, PtPVPFightResultInfo v){
			ins.WriteInt(v.RecordID);
			ins.WriteInt(v.AttackerUserID);
			ins.WriteString(v.AttGeneralName);
			ins.WriteString(v.AttGeneralShowName);
			ins.WriteString(v.AttEmperorName);
			ins.WriteInt(v.AttIsWinner);
			ins.WriteInt(v.AttGeneralCredit);
			ins.WriteInt(v.AttEmperorCredit);
			ins.WriteString(v.DefGeneralName);
			ins.WriteString(v.DefGeneralShowName);
			ins.WriteString(v.DefEmperorName);
			ins.WriteInt(v.DefGeneralCredit);
			ins.WriteInt(v.DefEmperorCredit);
			ins.WriteString(v.FightProcess);
			ins.WriteString(v.FightTime);
		}
		
		public static void Read(OutStream os, out PtPVPFightResultInfo v){
			v = new PtPVPFightResultInfo();
			v.RecordID = os.ReadInt();
			v.AttackerUserID = os.ReadInt();
			v.AttGeneralName = os.ReadString();
			v.AttGeneralShowName = os.ReadString();
			v.AttEmperorName = os.ReadString();
			v.AttIsWinner = os.ReadInt();
			v.AttGeneralCredit = os.ReadInt();
			v.AttEmperorCredit = os.ReadInt();
			v.DefGeneralName = os.ReadString();
			v.DefGeneralShowName = os.ReadString();
			v.DefEmperorName = os.ReadString();
			v.DefGeneralCredit = os.ReadInt();
			v.DefEmperorCredit = os.ReadInt();
			v.FightProcess = os.ReadString();
			v.FightTime = os.ReadString();
		}
	}
}
