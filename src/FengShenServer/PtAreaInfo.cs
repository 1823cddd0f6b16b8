/*
 * Carries per-area counts across a VirtualWorld stream. Write puts the area string and five ints
 * into an InStream, and Read takes them back from an OutStream in the same order, so any new field
 * must be added at the same position in both methods.
 */
using System;

namespace FengShenServer
{
    public struct PtAreaInfo
    {
        public String Area;
        public int MaleEmperorCount;
        public int FemaleEmperorCount;
        public int FlatCount;
        public int CityCount;
        public int FamousCityCount;

        public static void Write(VirtualWorld.InStream ins, PtAreaInfo v)
        {
            ins.WriteString(v.Area);
            ins.WriteInt(v.MaleEmperorCount);
            ins.WriteInt(v.FemaleEmperorCount);
            ins.WriteInt(v.FlatCount);
            ins.WriteInt(v.CityCount);
            ins.WriteInt(v.FamousCityCount);
        }

        public static void Read(VirtualWorld.OutStream os, out PtAreaInfo v)
        {
            v = new PtAreaInfo();
            v.Area = os.ReadString();
            v.MaleEmperorCount = os.ReadInt();
            v.FemaleEmperorCount = os.ReadInt();
            v.FlatCount = os.ReadInt();
            v.CityCount = os.ReadInt();
            v.FamousCityCount = os.ReadInt();
        }
    }
}
