/*
 * Holds a general that a user has offered to a guild, together with the wire struct sent for it.
 * GuildGeneralInfo keeps only IDs and a general name. Its properties look up the guild, emperor,
 * general, strong point and lead soldier type through the singleton managers on every read,
 * without caching. PtGuildGeneralInfo serializes one entry field by field, and Read must consume
 * exactly the order that Write produced.
 */
using System;
using FengShenServer.Game;

namespace FengShenServer
{
    public class GuildGeneralInfo
    {
        public GuildGeneralInfo()
        {
            GuildID = 0;
            UserID = 0;
            GeneralName = "";
            // Defaults OfferTime to a fixed 1900-01-01 date rather than DateTime.MinValue.
            // Convert.ToDateTime parses the string with the current culture.
            OfferTime = Convert.ToDateTime("1900-01-01");
            ForPointID = 0;
            OrderID = 0;
            MagicUse = 0;
            LeadSoldierID = 0;
            LeadSoldierNum = 0;
        }

        public Guild Guild
        {
            get
            {
                return Singleton<GuildTable>.Instance.GetGuild(GuildID);
            }
        }

        public EmperorInfo UserEmperor
        {
            get
            {
                return EmperorManager.Instance.GetEmperor(UserID);
            }
        }

        public GeneralInfo General
        {
            get
            {
                return GeneralManager.Instance.GetGeneral(GeneralName);
            }
        }

        public StrongPointInfo ForPoint
        {
            get
            {
                return StrongPointManager.Instance.GetStrongPointInfo(ForPointID);
            }
        }

        public SoldierInfo LeadSoldierItem
        {
            get
            {
                return SoldierInfoManager.Instance.GetItem(LeadSoldierID);
            }
        }

        public int GuildID;
        public int UserID;
        public string GeneralName;
        public DateTime OfferTime;
        public int ForPointID;
        public int OrderID;
        public int MagicUse;
        public int LeadSoldierID;
        public int LeadSoldierNum;
    }

    public struct PtGuildGeneralInfo
    {
        public int UserID;
        public string EmperorName;
        public PtGeneralInfo General;
        public int ForPointID;
        public int OrderID;
        public int MagicUse;
        public int LeadSoldierID;
        public int LeadSoldierNum;

        /// <summary>
        /// Sends UserID, EmperorName, the nested PtGeneralInfo and then five ints. This order is
        /// the wire format.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtGuildGeneralInfo v)
        {
            ins.WriteInt(v.UserID);
            ins.WriteString(v.EmperorName);
            PtGeneralInfo.Write(ins, v.General);
            ins.WriteInt(v.ForPointID);
            ins.WriteInt(v.OrderID);
            ins.WriteInt(v.MagicUse);
            ins.WriteInt(v.LeadSoldierID);
            ins.WriteInt(v.LeadSoldierNum);
        }

        /// <summary>
        /// Mirrors Write step by step, starting from a fresh struct so every field is assigned
        /// here. Reordering either side shifts every later field on the other side.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtGuildGeneralInfo v)
        {
            v = new PtGuildGeneralInfo();
            v.UserID = os.ReadInt();
            v.EmperorName = os.ReadString();
            PtGeneralInfo.Read(os, out v.General);
            v.ForPointID = os.ReadInt();
            v.OrderID = os.ReadInt();
            v.MagicUse = os.ReadInt();
            v.LeadSoldierID = os.ReadInt();
            v.LeadSoldierNum = os.ReadInt();
        }
    }
} /* namespace FengShenServer */
