/*
 * Defines the misc protocol's records, each with a Write that sends its fields in sequence to a
 * VirtualWorld InStream. ArrayList-based lists send a count and then each element through its
 * struct's Write. DealItem alone also has a Read, taking the same fields back from an OutStream in
 * the same sequence, and it routes its two enum fields through METHOD's DealStatus and DealType
 * helpers instead of the plain int writer. Nested lists are written inline inside their parent
 * record, so a reader must consume each nested count and its elements before the fields that
 * follow.
 */
using System.Collections;
using VirtualWorld;

namespace MiscProtocolServer
{
    /// <summary>
    /// Nearly every value, Level and Cities included, travels as a string; only Friendly is an int,
    /// apart from the nested CityList.
    /// </summary>
    public struct UserDetail
    {
        public string Name;
        public string Rank;
        public string Title;
        public string Reputation;
        public string Guild;
        public string Faction;
        public string Level;
        public string Cost;
        public string Cities;
        public CityDetails CityList;
        public string Lord;
        public string Population;
        public string Heroes;
        public string Lands;
        public string Fields;
        public string Status;
        public string Flag;
        public string Good;
        public string Evil;
        public int Friendly;

        public static void Write(InStream ins, UserDetail v)
        {
            ins.WriteString(v.Name);
            ins.WriteString(v.Rank);
            ins.WriteString(v.Title);
            ins.WriteString(v.Reputation);
            ins.WriteString(v.Guild);
            ins.WriteString(v.Faction);
            ins.WriteString(v.Level);
            ins.WriteString(v.Cost);
            ins.WriteString(v.Cities);
            // The nested list is written between Cities and Lord, so a reader must consume its
            // count and every CityDetail before it reaches Lord.
            CityDetails.Write(ins, v.CityList);
            ins.WriteString(v.Lord);
            ins.WriteString(v.Population);
            ins.WriteString(v.Heroes);
            ins.WriteString(v.Lands);
            ins.WriteString(v.Fields);
            ins.WriteString(v.Status);
            ins.WriteString(v.Flag);
            ins.WriteString(v.Good);
            ins.WriteString(v.Evil);
            ins.WriteInt(v.Friendly);
        }
    }

    public struct CityDetail
    {
        public string Name;
        public string Position;

        public static void Write(InStream ins, CityDetail v)
        {
            ins.WriteString(v.Name);
            ins.WriteString(v.Position);
        }
    }

    /// <summary>
    /// Each element must be a boxed CityDetail for the foreach cast; an empty list writes only the
    /// count zero.
    /// </summary>
    public class CityDetails : ArrayList
    {
        public static void Write(InStream ins, CityDetails v)
        {
            ins.WriteInt(v.Count);
            foreach (CityDetail item in v)
            {
                CityDetail.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Peerage and PeerageID are both sent, as a string and an int in that order, and Reputation is
    /// a string while Cities and Population are ints.
    /// </summary>
    public struct RankInfo
    {
        public int Rank;
        public int UserID;
        public string Name;
        public int Faction;
        public string Peerage;
        public int PeerageID;
        public string Title;
        public string Reputation;
        public int Cities;
        public int Population;
        public string Guild;
        public string GuildLevel;
        public int Vip;

        public static void Write(InStream ins, RankInfo v)
        {
            ins.WriteInt(v.Rank);
            ins.WriteInt(v.UserID);
            ins.WriteString(v.Name);
            ins.WriteInt(v.Faction);
            ins.WriteString(v.Peerage);
            ins.WriteInt(v.PeerageID);
            ins.WriteString(v.Title);
            ins.WriteString(v.Reputation);
            ins.WriteInt(v.Cities);
            ins.WriteInt(v.Population);
            ins.WriteString(v.Guild);
            ins.WriteString(v.GuildLevel);
            ins.WriteInt(v.Vip);
        }
    }

    public class RankInfoList : ArrayList
    {
        public static void Write(InStream ins, RankInfoList v)
        {
            // The count is read before the loop; changing the list during Write makes the
            // ArrayList enumerator throw, and the written count would no longer match.
            ins.WriteInt(v.Count);
            foreach (RankInfo item in v)
            {
                RankInfo.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Unlike GuildDetail, where Rank, Level and Cities are strings, this record sends Rank, Level
    /// and City as ints.
    /// </summary>
    public struct GuildRankInfo
    {
        public int Rank;
        public int Id;
        public string Name;
        public int Faction;
        public string Chairman;
        public string Reputation;
        public int Member;
        public int Level;
        public int City;

        public static void Write(InStream ins, GuildRankInfo v)
        {
            ins.WriteInt(v.Rank);
            ins.WriteInt(v.Id);
            ins.WriteString(v.Name);
            ins.WriteInt(v.Faction);
            ins.WriteString(v.Chairman);
            ins.WriteString(v.Reputation);
            ins.WriteInt(v.Member);
            ins.WriteInt(v.Level);
            ins.WriteInt(v.City);
        }
    }

    public class GuildRankInfoList : ArrayList
    {
        public static void Write(InStream ins, GuildRankInfoList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildRankInfo item in v)
            {
                GuildRankInfo.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Rank leads, then three strings, then seven ints; ProfessionType is an int here, while
    /// PtPVPGeneralInfo holds it as a byte and writes it with WriteByte.
    /// </summary>
    public struct HeroRankInfo
    {
        public int Rank;
        public string ShowName;
        public string EmperorName;
        public string FavorName;
        public int ProfessionType;
        public int Level;
        public int Force;
        public int Brains;
        public int Interior;
        public int GenGu;
        public int TransformWorkTimes;

        public static void Write(InStream ins, HeroRankInfo v)
        {
            ins.WriteInt(v.Rank);
            ins.WriteString(v.ShowName);
            ins.WriteString(v.EmperorName);
            ins.WriteString(v.FavorName);
            ins.WriteInt(v.ProfessionType);
            ins.WriteInt(v.Level);
            ins.WriteInt(v.Force);
            ins.WriteInt(v.Brains);
            ins.WriteInt(v.Interior);
            ins.WriteInt(v.GenGu);
            ins.WriteInt(v.TransformWorkTimes);
        }
    }

    public class HeroRankInfoList : ArrayList
    {
        public static void Write(InStream ins, HeroRankInfoList v)
        {
            ins.WriteInt(v.Count);
            foreach (HeroRankInfo item in v)
            {
                HeroRankInfo.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Emperor and Guild travel as strings, while Id, Level and Population are ints.
    /// </summary>
    public struct CityRankInfo
    {
        public int Rank;
        public int Id;
        public string Name;
        public int Level;
        public string Emperor;
        public string Guild;
        public int Population;

        public static void Write(InStream ins, CityRankInfo v)
        {
            ins.WriteInt(v.Rank);
            ins.WriteInt(v.Id);
            ins.WriteString(v.Name);
            ins.WriteInt(v.Level);
            ins.WriteString(v.Emperor);
            ins.WriteString(v.Guild);
            ins.WriteInt(v.Population);
        }
    }

    public class CityRankInfoList : ArrayList
    {
        public static void Write(InStream ins, CityRankInfoList v)
        {
            ins.WriteInt(v.Count);
            foreach (CityRankInfo item in v)
            {
                CityRankInfo.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// The one record in this file that is also read back; Write and Read must keep the same eleven
    /// steps in the same order.
    /// </summary>
    public struct DealItem
    {
        public int DealID;
        public string User;
        public int Resource;
        public int Price;
        public int Amount;
        public string DealTime;
        public string RemainTime;
        /// <summary>
        /// Carried as its own field; nothing here derives it from Price and Amount, so it goes out
        /// as whatever value it holds.
        /// </summary>
        public int TotalPrice;
        public DealStatus Status;
        public DealType Type;
        public int Guild;

        public static void Write(InStream ins, DealItem v)
        {
            ins.WriteInt(v.DealID);
            ins.WriteString(v.User);
            ins.WriteInt(v.Resource);
            ins.WriteInt(v.Price);
            ins.WriteInt(v.Amount);
            ins.WriteString(v.DealTime);
            ins.WriteString(v.RemainTime);
            ins.WriteInt(v.TotalPrice);
            // Enum fields go through METHOD's helpers, so their encoding is defined there, not by
            // WriteInt.
            METHOD.DealStatus_Write(ins, v.Status);
            METHOD.DealType_Write(ins, v.Type);
            ins.WriteInt(v.Guild);
        }

        public static void Read(OutStream os, out DealItem v)
        {
            v = new DealItem();
            v.DealID = os.ReadInt();
            v.User = os.ReadString();
            v.Resource = os.ReadInt();
            v.Price = os.ReadInt();
            v.Amount = os.ReadInt();
            v.DealTime = os.ReadString();
            v.RemainTime = os.ReadString();
            v.TotalPrice = os.ReadInt();
            // Passing v.Status by out writes straight into the struct being built; Status must be
            // read before Type to match Write.
            METHOD.DealStatus_Read(os, out v.Status);
            METHOD.DealType_Read(os, out v.Type);
            v.Guild = os.ReadInt();
        }
    }

    /// <summary>
    /// Id is the only int; Nick, Guild, Reputation and Status are strings.
    /// </summary>
    public struct FItem
    {
        public int Id;
        public string Nick;
        public string Guild;
        public string Reputation;
        public string Status;

        public static void Write(InStream ins, FItem v)
        {
            ins.WriteInt(v.Id);
            ins.WriteString(v.Nick);
            ins.WriteString(v.Guild);
            ins.WriteString(v.Reputation);
            ins.WriteString(v.Status);
        }
    }

    public class FItems : ArrayList
    {
        public static void Write(InStream ins, FItems v)
        {
            ins.WriteInt(v.Count);
            foreach (FItem item in v)
            {
                FItem.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Every scalar, Id and MembersCount included, is a string; the three nested lists come between
    /// Money and Brief.
    /// </summary>
    public struct GuildDetail
    {
        public string Id;
        public string Name;
        public string Chairman;
        public string Creator;
        public string Cities;
        public string Faction;
        public string Rank;
        public string Reputation;
        public string Level;
        public string MembersCount;
        public string Gold;
        public string Money;
        public GuildLites Friends;
        public GuildLites Enemies;
        public MemberDetails Members;
        public string Brief;
        public string Bulletin;

        public static void Write(InStream ins, GuildDetail v)
        {
            ins.WriteString(v.Id);
            ins.WriteString(v.Name);
            ins.WriteString(v.Chairman);
            ins.WriteString(v.Creator);
            ins.WriteString(v.Cities);
            ins.WriteString(v.Faction);
            ins.WriteString(v.Rank);
            ins.WriteString(v.Reputation);
            ins.WriteString(v.Level);
            ins.WriteString(v.MembersCount);
            ins.WriteString(v.Gold);
            ins.WriteString(v.Money);
            // Friends and Enemies share the GuildLites type, so only their position, Friends
            // first, tells them apart on the stream.
            GuildLites.Write(ins, v.Friends);
            GuildLites.Write(ins, v.Enemies);
            MemberDetails.Write(ins, v.Members);
            ins.WriteString(v.Brief);
            ins.WriteString(v.Bulletin);
        }
    }

    /// <summary>
    /// Id is a string here, as in GuildDetail, while Guild and GuildRankInfo send their Id as an
    /// int.
    /// </summary>
    public struct GuildLite
    {
        public string Id;
        public string Name;

        public static void Write(InStream ins, GuildLite v)
        {
            ins.WriteString(v.Id);
            ins.WriteString(v.Name);
        }
    }

    public class GuildLites : ArrayList
    {
        public static void Write(InStream ins, GuildLites v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildLite item in v)
            {
                GuildLite.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// All five fields are strings, so Money here differs in type from the int Money of
    /// GuildMemberContribute.
    /// </summary>
    public struct MemberDetail
    {
        public string Name;
        public string Cost;
        public string Gold;
        public string Money;
        public string Level;

        public static void Write(InStream ins, MemberDetail v)
        {
            ins.WriteString(v.Name);
            ins.WriteString(v.Cost);
            ins.WriteString(v.Gold);
            ins.WriteString(v.Money);
            ins.WriteString(v.Level);
        }
    }

    /// <summary>
    /// Example: two members write the count 2, then five strings for the first member and five for
    /// the second.
    /// </summary>
    public class MemberDetails : ArrayList
    {
        public static void Write(InStream ins, MemberDetails v)
        {
            ins.WriteInt(v.Count);
            foreach (MemberDetail item in v)
            {
                MemberDetail.Write(ins, item);
            }
        }
    }
}
