/*
 * Wire formats for guild battle data, read from and written to the VirtualWorld streams. Each
 * struct writes its fields in declaration order with Write and reads them back in the same order
 * with Read. Each ArrayList subclass writes an int count followed by its elements, and reads that
 * count back to know how many elements to read. Records nest: a PtBattleGuildInfo carries a
 * soldier list and a general list, and each general carries a MagicInfoList, so one Write call
 * emits the whole tree. Both ends rely on field order alone, with no field names or per-record
 * markers.
 */
using System;
using System.Collections.Generic;
using BattleProtocolServer;

namespace FengShenServer
{
	public struct EnemyGuildInfo	
	{
 			public String	GuildName;	
	 			public int	OrderId;	
	 			public Boolean	MainGuild;	
	 			public Boolean	IsDefeated;	
	 			public int	EnemyGuildID;	


	/// <summary>
	/// Field order here must match Read exactly: string, int, bool, bool, int; reordering either
	/// side shifts every following read.
	/// </summary>
	static public void Write(VirtualWorld.InStream ins, EnemyGuildInfo v)
	{
		ins.WriteString(v.GuildName);
 		ins.WriteInt(v.OrderId);
 		ins.WriteBool(v.MainGuild);
 		ins.WriteBool(v.IsDefeated);
 		ins.WriteInt(v.EnemyGuildID);
  	}	

	static public void Read(VirtualWorld.OutStream os, out EnemyGuildInfo v)
	{
		// v is reset first so the out parameter is fully assigned, even though every field is then
		// overwritten.
		v = new EnemyGuildInfo();
		//GuildName string
		v.GuildName = os.ReadString();
		//OrderId int
		v.OrderId = os.ReadInt();
		//MainGuild bool
		v.MainGuild = os.ReadBool();
		//IsDefeated bool
		v.IsDefeated = os.ReadBool();
		//EnemyGuildID int
		v.EnemyGuildID = os.ReadInt();
	}
}
	public struct PtBattleGood	
	{
 			public int	Id;	
	 			public int	Amount;	
	 			public String	Name;	


	/// <summary>
	/// Writes Id, Amount and Name in that order; Read expects the same sequence.
	/// </summary>
	static public void Write(VirtualWorld.InStream ins, PtBattleGood v)
	{
		ins.WriteInt(v.Id);
 		ins.WriteInt(v.Amount);
 		ins.WriteString(v.Name);
  	}	

	/// <summary>
	/// Reads Id, Amount and Name in the order PtBattleGood.Write emits them.
	/// </summary>
	static public void Read(VirtualWorld.OutStream os, out PtBattleGood v)
	{
		v = new PtBattleGood();
		//Id int
		v.Id = os.ReadInt();
		//Amount int
		v.Amount = os.ReadInt();
		//Name string
		v.Name = os.ReadString();
	}
}
	public struct PtBattleGuildInfo	
	{
 			public int	GuildId;	
	 			public String	GuildName;	
	 			public int	GuildLevel;	
	 			public int	ChairManId;	
	 			public int	OrderId;	
	 			public Boolean	MainGuild;	
	 			public Boolean	IsDefeated;	
	 			public PtBattleSoldierInfoList	Soldiers;	
	 			public PtBattleGeneralInfoList	generals;	


	/// <summary>
	/// The two nested lists come last, soldiers before generals; both must be non-null, since each
	/// list's Write reads its Count.
	/// </summary>
	static public void Write(VirtualWorld.InStream ins, PtBattleGuildInfo v)
	{
		ins.WriteInt(v.GuildId);
 		ins.WriteString(v.GuildName);
 		ins.WriteInt(v.GuildLevel);
 		ins.WriteInt(v.ChairManId);
 		ins.WriteInt(v.OrderId);
 		ins.WriteBool(v.MainGuild);
 		ins.WriteBool(v.IsDefeated);
 		PtBattleSoldierInfoList.Write(ins, v.Soldiers);
 		PtBattleGeneralInfoList.Write(ins, v.generals);
  	}	

	/// <summary>
	/// Mirrors Write: seven scalar fields, then the soldier list and the general list, each read as
	/// its own count-prefixed block.
	/// </summary>
	static public void Read(VirtualWorld.OutStream os, out PtBattleGuildInfo v)
	{
		v = new PtBattleGuildInfo();
		//GuildId int
		v.GuildId = os.ReadInt();
		//GuildName string
		v.GuildName = os.ReadString();
		//GuildLevel int
		v.GuildLevel = os.ReadInt();
		//ChairManId int
		v.ChairManId = os.ReadInt();
		//OrderId int
		v.OrderId = os.ReadInt();
		//MainGuild bool
		v.MainGuild = os.ReadBool();
		//IsDefeated bool
		v.IsDefeated = os.ReadBool();
		//Soldiers PtBattleSoldierInfoList
		{
			PtBattleSoldierInfoList Soldiers;
			PtBattleSoldierInfoList.Read(os,out Soldiers);
			v.Soldiers = Soldiers;
		}
		//generals PtBattleGeneralInfoList
		{
			PtBattleGeneralInfoList generals;
			PtBattleGeneralInfoList.Read(os,out generals);
			v.generals = generals;
		}
	}
}
	public struct PtBattleMyGeneralInfo	
	{
 			public String	GeneralName;	
	 			public String	GeneralShowName;	
	 			public int	GeneralLevel;	
	 			public int	SoldierID;	
	 			public int	SoldierNum;	
	 			public int	MaxPopulation;	
	 			public int	CurrentMagic;	
	 			public MagicInfoList	Magics;	


	/// <summary>
	/// Seven scalar fields precede the magic list, which must be non-null for the same reason as
	/// the guild lists.
	/// </summary>
	static public void Write(VirtualWorld.InStream ins, PtBattleMyGeneralInfo v)
	{
		ins.WriteString(v.GeneralName);
 		ins.WriteString(v.GeneralShowName);
 		ins.WriteInt(v.GeneralLevel);
 		ins.WriteInt(v.SoldierID);
 		ins.WriteInt(v.SoldierNum);
 		ins.WriteInt(v.MaxPopulation);
 		ins.WriteInt(v.CurrentMagic);
 		MagicInfoList.Write(ins, v.Magics);
  	}	

	/// <summary>
	/// Reads two strings and five ints, then the nested magic list, mirroring the order Write uses.
	/// </summary>
	static public void Read(VirtualWorld.OutStream os, out PtBattleMyGeneralInfo v)
	{
		v = new PtBattleMyGeneralInfo();
		//GeneralName string
		v.GeneralName = os.ReadString();
		//GeneralShowName string
		v.GeneralShowName = os.ReadString();
		//GeneralLevel int
		v.GeneralLevel = os.ReadInt();
		//SoldierID int
		v.SoldierID = os.ReadInt();
		//SoldierNum int
		v.SoldierNum = os.ReadInt();
		//MaxPopulation int
		v.MaxPopulation = os.ReadInt();
		//CurrentMagic int
		v.CurrentMagic = os.ReadInt();
		//Magics MagicInfoList
		{
			MagicInfoList Magics;
			MagicInfoList.Read(os,out Magics);
			v.Magics = Magics;
		}
	}
}
	public struct MagicInfo	
	{
 			public int	Id;	
	 			public String	MagicName;	


	static public void Write(VirtualWorld.InStream ins, MagicInfo v)
	{
		ins.WriteInt(v.Id);
 		ins.WriteString(v.MagicName);
  	}	

	/// <summary>
	/// MagicInfo reads Id, then MagicName; swapping them on either side would misread both.
	/// </summary>
	static public void Read(VirtualWorld.OutStream os, out MagicInfo v)
	{
		v = new MagicInfo();
		//Id int
		v.Id = os.ReadInt();
		//MagicName string
		v.MagicName = os.ReadString();
	}
}
	public struct PtBattleMySoldierInfo	
	{
 			public int	Id;	
	 			public int	RemainAmount;	


	static public void Write(VirtualWorld.InStream ins, PtBattleMySoldierInfo v)
	{
		ins.WriteInt(v.Id);
 		ins.WriteInt(v.RemainAmount);
  	}	

	/// <summary>
	/// Reads Id, then RemainAmount, matching Write.
	/// </summary>
	static public void Read(VirtualWorld.OutStream os, out PtBattleMySoldierInfo v)
	{
		v = new PtBattleMySoldierInfo();
		//Id int
		v.Id = os.ReadInt();
		//RemainAmount int
		v.RemainAmount = os.ReadInt();
	}
}


	/// <summary>
	/// Holds boxed EnemyGuildInfo values; Write casts each one back, so an element of any other
	/// type throws InvalidCastException.
	/// </summary>
	public class EnemyGuildInfoList : System.Collections.ArrayList
	{
	
		static public void Write(VirtualWorld.InStream ins, EnemyGuildInfoList v)
		{
			// The count goes first; for example, three guilds write 3 followed by three
			// EnemyGuildInfo records.
			ins.WriteInt(v.Count);	//count
			System.Collections.IEnumerator iter = v.GetEnumerator();
			while (iter.MoveNext() == true) {
				//Result  EnemyGuildInfo
				EnemyGuildInfo.Write(ins, (EnemyGuildInfo)iter.Current);
			}
		}
		
		static public void Read(VirtualWorld.OutStream os, out EnemyGuildInfoList v)
		{
			v = new EnemyGuildInfoList();
			int count = os.ReadInt();
			// Reads exactly count records; a count of zero or a negative count leaves the new list
			// empty.
			for (int iter = 0; iter < count; iter++)
			{
				EnemyGuildInfo Result;
				EnemyGuildInfo.Read(os, out Result);
				v.Add(Result);
			}
		}
	}
	/// <summary>
	/// Same count-then-elements layout, for boxed PtBattleGood values.
	/// </summary>
	public class PtBattleGoodList : System.Collections.ArrayList
	{
	
		static public void Write(VirtualWorld.InStream ins, PtBattleGoodList v)
		{
			ins.WriteInt(v.Count);	//count
			System.Collections.IEnumerator iter = v.GetEnumerator();
			while (iter.MoveNext() == true) {
				//Result  PtBattleGood
				PtBattleGood.Write(ins, (PtBattleGood)iter.Current);
			}
		}
		
		static public void Read(VirtualWorld.OutStream os, out PtBattleGoodList v)
		{
			v = new PtBattleGoodList();
			int count = os.ReadInt();
			for (int iter = 0; iter < count; iter++)
			{
				PtBattleGood Result;
				PtBattleGood.Read(os, out Result);
				v.Add(Result);
			}
		}
	}
	/// <summary>
	/// Top-level list of guilds; each element's Write in turn emits its soldier and general lists,
	/// so the count here covers guilds only, not nested entries.
	/// </summary>
	public class PtBattleGuildInfoList : System.Collections.ArrayList
	{
	
		static public void Write(VirtualWorld.InStream ins, PtBattleGuildInfoList v)
		{
			ins.WriteInt(v.Count);	//count
			System.Collections.IEnumerator iter = v.GetEnumerator();
			while (iter.MoveNext() == true) {
				//Result  PtBattleGuildInfo
				PtBattleGuildInfo.Write(ins, (PtBattleGuildInfo)iter.Current);
			}
		}
		
		static public void Read(VirtualWorld.OutStream os, out PtBattleGuildInfoList v)
		{
			v = new PtBattleGuildInfoList();
			int count = os.ReadInt();
			for (int iter = 0; iter < count; iter++)
			{
				PtBattleGuildInfo Result;
				PtBattleGuildInfo.Read(os, out Result);
				v.Add(Result);
			}
		}
	}
	/// <summary>
	/// The elements are PtBattleMyGeneralInfo values, and Write casts each one to that type.
	/// </summary>
	public class PtBattleGeneralInfoList : System.Collections.ArrayList
	{
	
		static public void Write(VirtualWorld.InStream ins, PtBattleGeneralInfoList v)
		{
			ins.WriteInt(v.Count);	//count
			System.Collections.IEnumerator iter = v.GetEnumerator();
			while (iter.MoveNext() == true) {
				//Result  PtBattleMyGeneralInfo
				PtBattleMyGeneralInfo.Write(ins, (PtBattleMyGeneralInfo)iter.Current);
			}
		}
		
		static public void Read(VirtualWorld.OutStream os, out PtBattleGeneralInfoList v)
		{
			v = new PtBattleGeneralInfoList();
			int count = os.ReadInt();
			// Each general read here also reads its own count-prefixed MagicInfoList before the
			// next general starts.
			for (int iter = 0; iter < count; iter++)
			{
				PtBattleMyGeneralInfo Result;
				PtBattleMyGeneralInfo.Read(os, out Result);
				v.Add(Result);
			}
		}
	}
	/// <summary>
	/// Holds boxed MagicInfo values, written as the count followed by Id and name pairs.
	/// </summary>
	public class MagicInfoList : System.Collections.ArrayList
	{
	
		static public void Write(VirtualWorld.InStream ins, MagicInfoList v)
		{
			ins.WriteInt(v.Count);	//count
			System.Collections.IEnumerator iter = v.GetEnumerator();
			while (iter.MoveNext() == true) {
				//Result  MagicInfo
				MagicInfo.Write(ins, (MagicInfo)iter.Current);
			}
		}
		
		static public void Read(VirtualWorld.OutStream os, out MagicInfoList v)
		{
			v = new MagicInfoList();
			int count = os.ReadInt();
			for (int iter = 0; iter < count; iter++)
			{
				MagicInfo Result;
				MagicInfo.Read(os, out Result);
				v.Add(Result);
			}
		}
	}
	/// <summary>
	/// Elements are PtBattleMySoldierInfo values, each written as Id then RemainAmount; for
	/// example, two soldiers emit 2 and then four ints.
	/// </summary>
	public class PtBattleSoldierInfoList : System.Collections.ArrayList
	{
	
		static public void Write(VirtualWorld.InStream ins, PtBattleSoldierInfoList v)
		{
			ins.WriteInt(v.Count);	//count
			System.Collections.IEnumerator iter = v.GetEnumerator();
			while (iter.MoveNext() == true) {
				//Result  PtBattleMySoldierInfo
				PtBattleMySoldierInfo.Write(ins, (PtBattleMySoldierInfo)iter.Current);
			}
		}
		
		static public void Read(VirtualWorld.OutStream os, out PtBattleSoldierInfoList v)
		{
			v = new PtBattleSoldierInfoList();
			// Read allocates a fresh list even when count is 0, so callers never get null from it.
			int count = os.ReadInt();
			for (int iter = 0; iter < count; iter++)
			{
				PtBattleMySoldierInfo Result;
				PtBattleMySoldierInfo.Read(os, out Result);
				v.Add(Result);
			}
		}
	}
}
