/*
 * Holds one bourse listing and moves it to and from a stream. Write emits the sixteen fields in
 * declaration order and Read takes them back in that same order, so the two must change together.
 */
using System;
using VirtualWorld;

namespace FengShenServer
{
	public struct PtMerchandise
	{
		public int BourseID;
		public int Type;
		public int GoodsID;
		public string Name;
		public int Money;
		public int Num;
		public int LeaveTime;
		public string SellMan;
		public bool guildBuy;
		public int level;
		public int tranceWork;
		public int profession;
		public int GenGu;
		public int Part;
		public int Quality;
		public int tax;

		/// <summary>
		/// v is a struct passed by value, so Write works on a copy and leaves the caller's value
		/// untouched.
		/// </summary>
		public static void Write(InStream ins, PtMerchandise v)
		{
			ins.WriteInt(v.BourseID);
			ins.WriteInt(v.Type);
			ins.WriteInt(v.GoodsID);
			ins.WriteString(v.Name);
			ins.WriteInt(v.Money);
			ins.WriteInt(v.Num);
			ins.WriteInt(v.LeaveTime);
			ins.WriteString(v.SellMan);
			ins.WriteBool(v.guildBuy);
			ins.WriteInt(v.level);
			ins.WriteInt(v.tranceWork);
			ins.WriteInt(v.profession);
			ins.WriteInt(v.GenGu);
			ins.WriteInt(v.Part);
			ins.WriteInt(v.Quality);
			ins.WriteInt(v.tax);
		}

		public static void Read(OutStream os, out PtMerchandise v)
		{
			// Resetting v to default assigns every field of the out parameter before any read. A
			// field later added to the struct but not read here would keep its default.
			v = default(PtMerchandise);
			v.BourseID = os.ReadInt();
			v.Type = os.ReadInt();
			v.GoodsID = os.ReadInt();
			v.Name = os.ReadString();
			v.Money = os.ReadInt();
			v.Num = os.ReadInt();
			v.LeaveTime = os.ReadInt();
			v.SellMan = os.ReadString();
			v.guildBuy = os.ReadBool();
			v.level = os.ReadInt();
			v.tranceWork = os.ReadInt();
			v.profession = os.ReadInt();
			v.GenGu = os.ReadInt();
			v.Part = os.ReadInt();
			v.Quality = os.ReadInt();
			v.tax = os.ReadInt();
		}
	}
}
