/*
 * Defines the strong-point list and record types together with their stream encoders. Each Write
 * appends fields to an InStream, and the matching Read pulls the same fields back from an
 * OutStream in the same order. The list is written as a count followed by its elements, each
 * record is written field by field, and the relation enum is delegated to the METHOD helpers.
 */
using System;
using System.Collections;
namespace FengShenServer
{
	#region PtStrongPointList
	/// <summary>
	/// The ArrayList base is untyped, but Write casts every element to PtStrongPointInfo in its
	/// foreach. Any other element type throws InvalidCastException.
	/// </summary>
	public class PtStrongPointList : ArrayList
	{
		public static void Write(VirtualWorld.InStream ins, PtStrongPointList v)
		{
			// The count is written first so that Read knows how many records to read.
			ins.WriteInt(v.Count);
			foreach(PtStrongPointInfo ptStrongPointInfo in v)
			{
				PtStrongPointInfo.Write(ins, ptStrongPointInfo);
			}
		}
		public static void Read(VirtualWorld.OutStream os, out PtStrongPointList v)
		{
			v = new PtStrongPointList ();
			// The loop counts down while i is above zero, so a count of 0 or a negative count
			// yields an empty list.
			for ( int i=os.ReadInt () ; i>0 ; i-- )
			{
				PtStrongPointInfo e;
				PtStrongPointInfo.Read( os,out e );
				v.Add(e);
			}
		}
	}
#endregion
	#region PtStrongPointInfo
	public struct PtStrongPointInfo
	{
		public System.Int32	PointID							;
		public System.String	PointName						;
		public System.Int32	MainPosX						;
		public System.Int32	MainPosY						;
		public System.String	MapArea						;
		public System.Int32	PointIcon						;
		public System.String	PointDescribe					;
		public System.Int32	PointItemID						;
		public System.String	PointItemName					;
		public System.String	OwnerGuild						;
		public System.Int32	OwnerGuildID					;
		public System.Byte	OwnerGuildLevel					;
		public System.String	OwnerGuildLeader				;
		public System.Byte	OwnerGuildCamp					;
		public System.Int32	OwnerGuildMemberCount			;
		public FengShenServer.EnumFieldRelation			OwnerGuildRelation				;

		/// <summary>
		/// Field order here must stay identical to Read below. Strings and ints interleave, and
		/// OwnerGuildLevel and OwnerGuildCamp are single bytes.
		/// </summary>
		public static void Write(VirtualWorld.InStream ins, PtStrongPointInfo v)
		{
			ins.WriteInt(v.PointID);
			ins.WriteString(v.PointName);
			ins.WriteInt(v.MainPosX);
			ins.WriteInt(v.MainPosY);
			ins.WriteString(v.MapArea);
			ins.WriteInt(v.PointIcon);
			ins.WriteString(v.PointDescribe);
			ins.WriteInt(v.PointItemID);
			ins.WriteString(v.PointItemName);
			ins.WriteString(v.OwnerGuild);
			ins.WriteInt(v.OwnerGuildID);
			ins.WriteByte(v.OwnerGuildLevel);
			ins.WriteString(v.OwnerGuildLeader);
			ins.WriteByte(v.OwnerGuildCamp);
			ins.WriteInt(v.OwnerGuildMemberCount);
			METHOD.EnumFieldRelation_Write(ins,v.OwnerGuildRelation);
		
		}
		/// <summary>
		/// Builds a fresh struct and fills it in Write's order, ending with the enum read through
		/// METHOD.
		/// </summary>
		public static void Read(VirtualWorld.OutStream os, out PtStrongPointInfo v)
		{
			v = new PtStrongPointInfo () ;

			v.PointID = os.ReadInt () ;

			v.PointName = os.ReadString () ;

			v.MainPosX = os.ReadInt () ;

			v.MainPosY = os.ReadInt () ;

			v.MapArea = os.ReadString () ;

			v.PointIcon = os.ReadInt () ;

			v.PointDescribe = os.ReadString () ;

			v.PointItemID = os.ReadInt () ;

			v.PointItemName = os.ReadString () ;

			v.OwnerGuild = os.ReadString () ;

			v.OwnerGuildID = os.ReadInt () ;

			v.OwnerGuildLevel = os.ReadByte () ;

			v.OwnerGuildLeader = os.ReadString () ;

			v.OwnerGuildCamp = os.ReadByte () ;

			v.OwnerGuildMemberCount = os.ReadInt () ;

			METHOD.EnumFieldRelation_Read(os,out v.OwnerGuildRelation);

		}
	}
#endregion
}
