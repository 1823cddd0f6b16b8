/*
 * Writes and reads a login name and a password as two strings, login name first; Read always
 * builds a new struct before filling it.
 */
using System;
using VirtualWorld;
namespace FengShenServer
{
	public struct PtMainRegisterInfo
	{
		public System.String LoginName;
		public System.String Password;
		public static void Write(InStream ins, PtMainRegisterInfo v)
		{
			ins.WriteString(v.LoginName);
			ins.WriteString(v.Password);
		}
		public static void Read(OutStream os, out PtMainRegisterInfo v)
		{
			v = new PtMainRegisterInfo();
			v.LoginName = os.ReadString();
			v.Password = os.ReadString();
		}

	}
}
