/*
 * Defines the guild protocol's record structs and the ArrayList-based lists that send them through
 * a VirtualWorld InStream. Each struct's Write emits its fields one after another with the
 * stream's int, string and byte writers. Each list writes its count and then passes every element
 * to its item struct's Write, so a reader takes the count first to know how many records follow.
 * Only ExInfo goes the other way, with a Read from an OutStream. The one nested list,
 * GuildReportDetail's BlobContent, is written in place inside its record.
 */
using System.Collections;
using VirtualWorld;

namespace GuildProtocolServer
{
    /// <summary>
    /// One guild as the guild view, the guild list and the diplomacy list show it. Write sends
    /// the fields in declaration order.
    /// </summary>
    public struct Guild
    {
        public int Id;
        public int Rank;
        public string Name;
        public string Chairman;
        public int Faction;
        public string Reputation;
        public int Member;
        public int Online;
        public string Creator;
        public string Brief;
        public string Bulletin;
        public int exp;

        public static void Write(InStream ins, Guild v)
        {
            ins.WriteInt(v.Id);
            ins.WriteInt(v.Rank);
            ins.WriteString(v.Name);
            ins.WriteString(v.Chairman);
            ins.WriteInt(v.Faction);
            ins.WriteString(v.Reputation);
            ins.WriteInt(v.Member);
            ins.WriteInt(v.Online);
            ins.WriteString(v.Creator);
            ins.WriteString(v.Brief);
            ins.WriteString(v.Bulletin);
            ins.WriteInt(v.exp);
        }
    }

    /// <summary>
    /// Elements are cast to Guild in the foreach, so each must be a boxed Guild, and a null list
    /// throws a NullReferenceException at v.Count.
    /// </summary>
    public class GuildList : ArrayList
    {
        public static void Write(InStream ins, GuildList v)
        {
            // The count is taken before the loop; changing the list while Write runs makes the
            // ArrayList enumerator throw, so the list must not be shared with a writer during
            // sending.
            ins.WriteInt(v.Count);
            foreach (Guild item in v)
            {
                Guild.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// A log entry goes out as exactly two strings, Event before Occur, with no id or number.
    /// </summary>
    public struct GuildLog
    {
        public string Event;
        public string Occur;

        public static void Write(InStream ins, GuildLog v)
        {
            ins.WriteString(v.Event);
            ins.WriteString(v.Occur);
        }
    }

    public class GuildLogList : ArrayList
    {
        public static void Write(InStream ins, GuildLogList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildLog item in v)
            {
                GuildLog.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Id is the only numeric field; Date and every other field travel as strings, so any
    /// formatting is done before Write.
    /// </summary>
    public struct GuildReport
    {
        public int Id;
        public string Type;
        public string Title;
        public string Guild1;
        public string User1;
        public string Guild2;
        public string User2;
        public string Date;

        public static void Write(InStream ins, GuildReport v)
        {
            ins.WriteInt(v.Id);
            ins.WriteString(v.Type);
            ins.WriteString(v.Title);
            ins.WriteString(v.Guild1);
            ins.WriteString(v.User1);
            ins.WriteString(v.Guild2);
            ins.WriteString(v.User2);
            ins.WriteString(v.Date);
        }
    }

    public class GuildReportList : ArrayList
    {
        public static void Write(InStream ins, GuildReportList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildReport item in v)
            {
                GuildReport.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Holds raw bytes in an ArrayList, each boxed. Unboxing in the foreach needs an exact byte, so
    /// an int element throws even when its value is small. Example: a three-byte blob writes the
    /// count 3 and then three single bytes.
    /// </summary>
    public class PtGuildReportBytes : ArrayList
    {
        public static void Write(InStream ins, PtGuildReportBytes v)
        {
            ins.WriteInt(v.Count);
            foreach (byte item in v)
            {
                ins.WriteByte(item);
            }
        }
    }

    /// <summary>
    /// Content is the report text; BlobContent carries the compressed report bytes (empty when
    /// the server sends the text).
    /// </summary>
    public struct GuildReportDetail
    {
        public int Id;
        public string Title;
        public string Start;
        public string Occur;
        public string Date;
        public string Content;
        public PtGuildReportBytes BlobContent;

        public static void Write(InStream ins, GuildReportDetail v)
        {
            ins.WriteInt(v.Id);
            ins.WriteString(v.Title);
            ins.WriteString(v.Start);
            ins.WriteString(v.Occur);
            ins.WriteString(v.Date);
            ins.WriteString(v.Content);
            // Written after Content; an empty list still puts its count, zero, on the stream.
            PtGuildReportBytes.Write(ins, v.BlobContent);
        }
    }

    /// <summary>
    /// Gold is a string while Money is an int, so the two amounts are sent with different writers.
    /// </summary>
    public struct GuildExtraInfo
    {
        public int Level;
        public string Gold;
        public int Money;
        public int Cities;

        public static void Write(InStream ins, GuildExtraInfo v)
        {
            ins.WriteInt(v.Level);
            ins.WriteString(v.Gold);
            ins.WriteInt(v.Money);
            ins.WriteInt(v.Cities);
        }
    }

    /// <summary>
    /// Id leads the record; Cost and Gold go as strings and Money as an int.
    /// </summary>
    public struct GuildMemberContribute
    {
        public int Id;
        public string Name;
        public string Cost;
        public string Gold;
        public int Money;

        public static void Write(InStream ins, GuildMemberContribute v)
        {
            ins.WriteInt(v.Id);
            ins.WriteString(v.Name);
            ins.WriteString(v.Cost);
            ins.WriteString(v.Gold);
            ins.WriteInt(v.Money);
        }
    }

    public class GuildMemberContributeList : ArrayList
    {
        public static void Write(InStream ins, GuildMemberContributeList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildMemberContribute item in v)
            {
                GuildMemberContribute.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Here Gold is an int, unlike in GuildExtraInfo and GuildMemberContribute, so each struct's
    /// field types must match what its own reader expects.
    /// </summary>
    public struct GuildUp
    {
        public int Level;
        public int Gold;
        public int Money;

        public static void Write(InStream ins, GuildUp v)
        {
            ins.WriteInt(v.Level);
            ins.WriteInt(v.Gold);
            ins.WriteInt(v.Money);
        }
    }

    public class GuildUpList : ArrayList
    {
        public static void Write(InStream ins, GuildUpList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildUp item in v)
            {
                GuildUp.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Twelve fields with strings (Name, Time, Desc, Status) placed between the ints, so Write's
    /// sequence is the only map of the record.
    /// </summary>
    public struct GuildSkill
    {
        public int Id;
        public int Level;
        public string Name;
        public int PriceUnit;
        public int BasePrice;
        public int Fee;
        public int Unit;
        public string Time;
        public string Desc;
        public int Class;
        public int Price;
        public string Status;

        public static void Write(InStream ins, GuildSkill v)
        {
            ins.WriteInt(v.Id);
            ins.WriteInt(v.Level);
            ins.WriteString(v.Name);
            ins.WriteInt(v.PriceUnit);
            ins.WriteInt(v.BasePrice);
            ins.WriteInt(v.Fee);
            ins.WriteInt(v.Unit);
            ins.WriteString(v.Time);
            ins.WriteString(v.Desc);
            ins.WriteInt(v.Class);
            ins.WriteInt(v.Price);
            ins.WriteString(v.Status);
        }
    }

    public class GuildSkillList : ArrayList
    {
        public static void Write(InStream ins, GuildSkillList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildSkill item in v)
            {
                GuildSkill.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// Strings and ints alternate in blocks: Name and Type, then Unit and Amount, then Time.
    /// </summary>
    public struct GuildManifest
    {
        public string Name;
        public string Type;
        public int Unit;
        public int Amount;
        public string Time;

        public static void Write(InStream ins, GuildManifest v)
        {
            ins.WriteString(v.Name);
            ins.WriteString(v.Type);
            ins.WriteInt(v.Unit);
            ins.WriteInt(v.Amount);
            ins.WriteString(v.Time);
        }
    }

    public class GuildManifestList : ArrayList
    {
        public static void Write(InStream ins, GuildManifestList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildManifest item in v)
            {
                GuildManifest.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// All four fields, Cost included, are strings, unlike the int Money in GuildMemberContribute.
    /// </summary>
    public struct GuildContributeHistory
    {
        public string Name;
        public string Type;
        public string Cost;
        public string Time;

        public static void Write(InStream ins, GuildContributeHistory v)
        {
            ins.WriteString(v.Name);
            ins.WriteString(v.Type);
            ins.WriteString(v.Cost);
            ins.WriteString(v.Time);
        }
    }

    public class GuildContributeHistoryList : ArrayList
    {
        public static void Write(InStream ins, GuildContributeHistoryList v)
        {
            ins.WriteInt(v.Count);
            foreach (GuildContributeHistory item in v)
            {
                GuildContributeHistory.Write(ins, item);
            }
        }
    }

    /// <summary>
    /// What a member offers to the guild deity: resources, silver and one bag equipment
    /// (EquipID -1 for none). It is only received.
    /// </summary>
    public struct ExInfo
    {
        public int Gold;
        public int Money;
        public int Food;
        public int Wood;
        public int Stone;
        public int Metal;
        public int EquipID;

        /// <summary>
        /// Seven ints read in declaration order; a sender must put EquipID last, after the six
        /// amounts.
        /// </summary>
        public static void Read(OutStream os, out ExInfo v)
        {
            v = new ExInfo();
            v.Gold = os.ReadInt();
            v.Money = os.ReadInt();
            v.Food = os.ReadInt();
            v.Wood = os.ReadInt();
            v.Stone = os.ReadInt();
            v.Metal = os.ReadInt();
            v.EquipID = os.ReadInt();
        }
    }
}
