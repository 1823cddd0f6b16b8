/*
 * Holds one map field's description and converts it to and from the byte stream. Write sends every
 * field to an InStream, and Read rebuilds a fresh struct from an OutStream. Both walk the fields
 * in exactly the same order and with matching calls: ints as ints, byte fields as single bytes,
 * bools through WriteBool/ReadBool, strings through WriteString/ReadString, and enums through the
 * paired METHOD helpers. Nothing here marks field boundaries, so the sequence itself is the
 * format. Adding, removing or reordering a field must be done in both methods at the same
 * position.
 */
using VirtualWorld;

namespace FengShenServer
{
    /// <summary>
    /// As a struct, every assignment or call argument copies all of these fields, so Write works on
    /// its own copy of v.
    /// </summary>
    public struct PtMapFieldInfo
    {
        /// <summary>
        /// Position and terrain values come first, then city-related values, then the Elfland,
        /// Point, OwnerGuild and AdvField blocks, in the same order both serializers use.
        /// </summary>
        public int PosX;
        public int PosY;
        public string Area;
        public EnumMapFieldType FieldType;
        public byte Level;
        public string Geography;
        public EnumNamed AddResourceID;
        public byte AddRate;
        public EnumGatherStatus GatherState;
        public bool IsNPC;
        public bool HasBuildCity;
        public byte CityType;
        public bool IsMainCity;
        public string CityName;
        public string EmperorName;
        public string FlagName;
        public string Reputation;
        public string League;
        public byte Camp;
        public string FeudName;
        public EnumPeaceStatus PeaceStatus;
        public EnumFieldRelation Relation;
        public byte Wasteland;
        public string StateChangeTime;
        public string CityDescribe;
        /// <summary>
        /// vipType keeps its lower-case name; it is written as an int between CityDescribe and
        /// ElflandID.
        /// </summary>
        public int vipType;
        public int ElflandID;
        public string ElflandName;
        public int ElflandMainPosX;
        public int ElflandMainPosY;
        public string ElflandType;
        public byte ElflandFloorNum;
        public string ElflandDescribe;
        public int PointID;
        public string PointName;
        public int PointMainPosX;
        public int PointMainPosY;
        public int PointIcon;
        public string PointDescribe;
        public int PointItemID;
        public string PointItemName;
        public string OwnerGuild;
        public int OwnerGuildID;
        public byte OwnerGuildLevel;
        public string OwnerGuildLeader;
        public byte OwnerGuildCamp;
        public int OwnerGuildMemberCount;
        public int AdvFieldID;
        public string AdvFieldName;
        public int AdvFieldIcon;
        public string AdvFieldDescribe;
        public int AdvFieldPopulation;
        /// <summary>
        /// The stream opens with PosX and PosY as two ints (for example 3 and 7) before the Area
        /// string. A reader taking any other width for them would misread every later field.
        /// </summary>
        public static void Write(InStream ins, PtMapFieldInfo v)
        {
	        ins.WriteInt(v.PosX);
	        ins.WriteInt(v.PosY);
	        ins.WriteString(v.Area);
	        // Enum values go through METHOD helpers rather than a direct write, so their on-wire
	        // form is decided there and must match the corresponding _Read helper.
	        METHOD.EnumMapFieldType_Write(ins, v.FieldType);
	        ins.WriteByte(v.Level);
	        ins.WriteString(v.Geography);
	        METHOD.EnumNamed_Write(ins, v.AddResourceID);
	        ins.WriteByte(v.AddRate);
	        METHOD.EnumGatherStatus_Write(ins, v.GatherState);
	        // Bools and a byte alternate here (IsNPC, HasBuildCity, CityType, IsMainCity), so each
	        // must keep the same call type as its counterpart in Read.
	        ins.WriteBool(v.IsNPC);
	        ins.WriteBool(v.HasBuildCity);
	        ins.WriteByte(v.CityType);
	        ins.WriteBool(v.IsMainCity);
	        ins.WriteString(v.CityName);
	        ins.WriteString(v.EmperorName);
	        ins.WriteString(v.FlagName);
	        ins.WriteString(v.Reputation);
	        ins.WriteString(v.League);
	        ins.WriteByte(v.Camp);
	        ins.WriteString(v.FeudName);
	        METHOD.EnumPeaceStatus_Write(ins, v.PeaceStatus);
	        METHOD.EnumFieldRelation_Write(ins, v.Relation);
	        ins.WriteByte(v.Wasteland);
	        ins.WriteString(v.StateChangeTime);
	        ins.WriteString(v.CityDescribe);
	        // From here the Elfland, Point, OwnerGuild and AdvField blocks follow, each written as
	        // one contiguous run.
	        ins.WriteInt(v.vipType);
	        ins.WriteInt(v.ElflandID);
	        ins.WriteString(v.ElflandName);
	        ins.WriteInt(v.ElflandMainPosX);
	        ins.WriteInt(v.ElflandMainPosY);
	        ins.WriteString(v.ElflandType);
	        ins.WriteByte(v.ElflandFloorNum);
	        ins.WriteString(v.ElflandDescribe);
	        ins.WriteInt(v.PointID);
	        ins.WriteString(v.PointName);
	        ins.WriteInt(v.PointMainPosX);
	        ins.WriteInt(v.PointMainPosY);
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
	        ins.WriteInt(v.AdvFieldID);
	        ins.WriteString(v.AdvFieldName);
	        ins.WriteInt(v.AdvFieldIcon);
	        ins.WriteString(v.AdvFieldDescribe);
	        // AdvFieldPopulation is the final value. Packets such as OnGiveupCityOK write more
	        // data right after the record, so the record must be read in full before going on.
	        ins.WriteInt(v.AdvFieldPopulation);
        }
        public static void Read(OutStream os, out PtMapFieldInfo v)
        {
	        // Starting from a new struct ensures the out parameter is fully assigned before its
	        // fields are filled one by one.
	        v = new PtMapFieldInfo();
	        v.PosX = os.ReadInt();
	        v.PosY = os.ReadInt();
	        v.Area = os.ReadString();
	        // Passing v.FieldType by out works because it is a field of a variable, not a
	        // property, so the helper writes straight into the struct.
	        METHOD.EnumMapFieldType_Read(os, out v.FieldType);
	        v.Level = os.ReadByte();
	        v.Geography = os.ReadString();
	        METHOD.EnumNamed_Read(os, out v.AddResourceID);
	        v.AddRate = os.ReadByte();
	        METHOD.EnumGatherStatus_Read(os, out v.GatherState);
	        v.IsNPC = os.ReadBool();
	        v.HasBuildCity = os.ReadBool();
	        v.CityType = os.ReadByte();
	        v.IsMainCity = os.ReadBool();
	        v.CityName = os.ReadString();
	        v.EmperorName = os.ReadString();
	        v.FlagName = os.ReadString();
	        v.Reputation = os.ReadString();
	        v.League = os.ReadString();
	        v.Camp = os.ReadByte();
	        v.FeudName = os.ReadString();
	        METHOD.EnumPeaceStatus_Read(os, out v.PeaceStatus);
	        METHOD.EnumFieldRelation_Read(os, out v.Relation);
	        v.Wasteland = os.ReadByte();
	        v.StateChangeTime = os.ReadString();
	        v.CityDescribe = os.ReadString();
	        v.vipType = os.ReadInt();
	        v.ElflandID = os.ReadInt();
	        v.ElflandName = os.ReadString();
	        v.ElflandMainPosX = os.ReadInt();
	        v.ElflandMainPosY = os.ReadInt();
	        v.ElflandType = os.ReadString();
	        v.ElflandFloorNum = os.ReadByte();
	        v.ElflandDescribe = os.ReadString();
	        v.PointID = os.ReadInt();
	        v.PointName = os.ReadString();
	        v.PointMainPosX = os.ReadInt();
	        v.PointMainPosY = os.ReadInt();
	        v.PointIcon = os.ReadInt();
	        v.PointDescribe = os.ReadString();
	        v.PointItemID = os.ReadInt();
	        v.PointItemName = os.ReadString();
	        v.OwnerGuild = os.ReadString();
	        v.OwnerGuildID = os.ReadInt();
	        v.OwnerGuildLevel = os.ReadByte();
	        v.OwnerGuildLeader = os.ReadString();
	        v.OwnerGuildCamp = os.ReadByte();
	        v.OwnerGuildMemberCount = os.ReadInt();
	        v.AdvFieldID = os.ReadInt();
	        v.AdvFieldName = os.ReadString();
	        v.AdvFieldIcon = os.ReadInt();
	        v.AdvFieldDescribe = os.ReadString();
	        // Reading stops at AdvFieldPopulation, leaving the stream positioned at whatever the
	        // enclosing packet wrote next.
	        v.AdvFieldPopulation = os.ReadInt();
        }
	}
}
