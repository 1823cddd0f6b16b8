/*
 * Wire record for one member's offering: who offered, at what level, the offering's type, ID, name
 * and amount, and when it was made.
 */
namespace FengShenServer
{
    public struct PtGuildMemberOfferInfo
    {
        public int UserId;
        public string EmperorName;
        public int Level;
        /// <summary>
        /// OfferType goes out as a single byte, between the Level and OfferID ints.
        /// </summary>
        public byte OfferType;
        public int OfferID;
        public string OfferName;
        public int OfferNum;
        /// <summary>
        /// The time travels as a string, so its format is whatever the sender put there.
        /// </summary>
        public string OfferTime;
        public static void Write(VirtualWorld.InStream ins, PtGuildMemberOfferInfo v)
		{
			ins.WriteInt(v.UserId);
			ins.WriteString(v.EmperorName);
			ins.WriteInt(v.Level);
			ins.WriteByte(v.OfferType);
			ins.WriteInt(v.OfferID);
			ins.WriteString(v.OfferName);
            ins.WriteInt(v.OfferNum);
            ins.WriteString(v.OfferTime);
		}

        /// <summary>
        /// Reads the eight fields in Write's exact order. Mixing the byte and int positions shifts
        /// every field after them.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtGuildMemberOfferInfo v)
        {
            v = new PtGuildMemberOfferInfo();
			v.UserId=os.ReadInt();
			v.EmperorName=os.ReadString();
			v.Level=os.ReadInt();
			v.OfferType=os.ReadByte();
			v.OfferID=os.ReadInt();
            v.OfferName = os.ReadString();
            v.OfferNum = os.ReadInt();
            v.OfferTime = os.ReadString();
        }
	}
}
