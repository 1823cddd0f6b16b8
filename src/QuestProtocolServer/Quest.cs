/*
 * Defines wire formats for quests, their conditions, rewards and online rewards. Each struct
 * writes its fields to an InStream and reads them back from an OutStream in matching order. Each
 * list class prefixes its elements with an int count and reads a zero or negative count as an
 * empty list. A quest embeds two ConditionLists, so reading a QuestList walks the quest, then its
 * conditions, then its rewards for each entry.
 */
using System;
using VirtualWorld;
using FengShenServer.Game;

namespace QuestProtocolServer
{
    public class RewardList : System.Collections.ArrayList
    {
        public static new void Write(InStream ins, RewardList v)
        {
            ins.WriteInt(System.Convert.ToInt32(v.Count));
            foreach (Reward iter in v)
            {
                Reward.Write(ins, iter);
            }
        }

        public static new void Read(OutStream os, out RewardList v)
        {
            v = new RewardList();
            for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
            {
                Reward tmp;
                Reward.Read(os, out tmp);
                v.Add(tmp);
            }
        }
    }
    public struct Reward
    {
        public EnumRewardType Type;
        public string Value;

        public static void Write(InStream ins, Reward v)
        {
            // A Reward is its enum type, written through the METHOD helper, followed by a string
            // value; Read takes them back in that order.
            METHOD.EnumRewardType_Write(ins, v.Type);
            ins.WriteString(v.Value);
        }

        public static void Read(OutStream os, out Reward v)
        {
            v = new Reward();
            METHOD.EnumRewardType_Read(os, out v.Type);
            v.Value = os.ReadString();
        }
    }

    public class QuestList : System.Collections.ArrayList
    {
        public static new void Write(InStream ins, QuestList v)
        {
            // The count is written first so that Read knows how many Quest records follow; for
            // example, a list of three quests writes 3, then three full Quest records with two
            // condition lists each.
            ins.WriteInt(System.Convert.ToInt32(v.Count));
            foreach (Quest iter in v)
            {
                Quest.Write(ins, iter);
            }
        }

        public static new void Read(OutStream os, out QuestList v)
        {
            v = new QuestList();
            for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
            {
                Quest tmp;
                Quest.Read(os, out tmp);
                v.Add(tmp);
            }
        }
    }

    /// <summary>
    /// A Quest writes its id, title, content, brief and target, then its type, conditions and
    /// rewards, with the completion flag last.
    /// </summary>
    public struct Quest
    {
      public static void Write(InStream ins, Quest v)
      {
        ins.WriteInt(v.QuestId);
        ins.WriteString(v.Title);
        ins.WriteString(v.Content);
        ins.WriteString(v.Brief);
        ins.WriteString(v.Target);
        METHOD.EnumQuestType_Write(ins, v.Type);
        ConditionList.Write(ins, v.Conditions);
        // Rewards is a ConditionList, not a RewardList, so each reward on the wire is a Condition
        // record of title, tag and remaining value rather than a Reward.
        ConditionList.Write(ins, v.Rewards);
        ins.WriteBool(v.Completion);
      }

      public static void Read(OutStream os, out Quest v)
      {
        v = new Quest();
        v.QuestId = os.ReadInt();
        v.Title = os.ReadString();
        v.Content = os.ReadString();
        v.Brief = os.ReadString();
        v.Target = os.ReadString();
        METHOD.EnumQuestType_Read(os, out v.Type);
        // Both lists must be read in the order they were written, conditions before rewards,
        // because neither carries a marker.
        ConditionList.Read(os, out v.Conditions);
        ConditionList.Read(os, out v.Rewards);
        v.Completion = os.ReadBool();
      }

      public int QuestId;
      public string Title;
      public string Content;
      public string Brief;
      public string Target;
      public EnumQuestType Type;
      public ConditionList Conditions;
      public ConditionList Rewards;
      public bool Completion;
    }

    /// <summary>
    /// A Condition carries only a title, a tag and a remaining value. Because it is a struct,
    /// copies taken from a ConditionList are unboxed values, and edits to them do not reach the
    /// list.
    /// </summary>
    public struct Condition
    {
      public static void Write(InStream ins, Condition v)
      {
        ins.WriteString(v.Title);
        ins.WriteInt(v.Tag);
        ins.WriteInt(v.Remain);
      }

      public static void Read(OutStream os, out Condition v)
      {
        v = new Condition();
        v.Title = os.ReadString();
        v.Tag = os.ReadInt();
        v.Remain = os.ReadInt();
      }

      public string Title;
      public int Tag;
      public int Remain;
    }

    public class ConditionList : System.Collections.ArrayList
    {
      public static new void Write(InStream ins, ConditionList v)
      {
        ins.WriteInt(System.Convert.ToInt32(v.Count));
        foreach (Condition iter in v)
        {
          Condition.Write(ins, iter);
        }
      }

      public static new void Read(OutStream os, out ConditionList v)
      {
        v = new ConditionList();
        for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
        {
          Condition tmp;
          Condition.Read(os, out tmp);
          v.Add(tmp);
        }
      }
    }
    /// <summary>
    /// One online reward entry, with Hortation, HortationText, ComHortation and NeedTime serialized
    /// in that order.
    /// </summary>
    public struct OnLineHortation
    {
        public int Hortation;
        public string HortationText;
        public int ComHortation;
        public int NeedTime;

        public static void Write(InStream ins, OnLineHortation v)
        {
            ins.WriteInt(v.Hortation);
            ins.WriteString(v.HortationText);
            ins.WriteInt(v.ComHortation);
            ins.WriteInt(v.NeedTime);
        }

        public static void Read(OutStream os, out OnLineHortation v)
        {
            v = new OnLineHortation();
            v.Hortation = os.ReadInt();
            v.HortationText = os.ReadString();
            v.ComHortation = os.ReadInt();
            v.NeedTime = os.ReadInt();
        }
    }
    public class OnLineHortationList : System.Collections.ArrayList
    {
        /// <summary>
        /// v must be non-null, and each element is unboxed as OnLineHortation in the loop.
        /// </summary>
        public static new void Write(InStream ins, OnLineHortationList v)
        {
            ins.WriteInt(System.Convert.ToInt32(v.Count));
            foreach (OnLineHortation iter in v)
            {
                OnLineHortation.Write(ins, iter);
            }
        }

        public static new void Read(OutStream os, out OnLineHortationList v)
        {
            v = new OnLineHortationList();
            for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
            {
                OnLineHortation tmp;
                OnLineHortation.Read(os, out tmp);
                v.Add(tmp);
            }
        }
    }
}
