/*
 * Serializes a registration profile to an InStream and reads it back from an OutStream. Write and
 * Read use the same fixed order, a bool, then a byte, then five strings, so any added field must
 * go in the same position in both methods.
 */
using System;
using VirtualWorld;
namespace FengShenServer
{
	public struct PtAttendRegisterInfo
	{
		public System.Boolean Gender;
		/// <summary>
		/// Age is a byte, so it is limited to the range 0 through 255.
		/// </summary>
		public System.Byte Age;
		public System.String Birthday;
		public System.String Constellation;
		public System.String BloodType;
		public System.String BirthCity;
		public System.String BideCity;
		public static void Write(InStream ins, PtAttendRegisterInfo v)
		{
			ins.WriteBool(v.Gender);
			ins.WriteByte(v.Age);
			ins.WriteString(v.Birthday);
			ins.WriteString(v.Constellation);
			ins.WriteString(v.BloodType);
			ins.WriteString(v.BirthCity);
			ins.WriteString(v.BideCity);
		}
		public static void Read(OutStream os, out PtAttendRegisterInfo v)
		{
			v = new PtAttendRegisterInfo();
			v.Gender = os.ReadBool();
			v.Age = os.ReadByte();
			v.Birthday = os.ReadString();
			v.Constellation = os.ReadString();
			v.BloodType = os.ReadString();
			v.BirthCity = os.ReadString();
			v.BideCity = os.ReadString();
		}
	}
}
