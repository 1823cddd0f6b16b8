/*
 * Records a battle report round by round and renders it as XML text. BattleLog keeps its rounds in
 * a private list that AddRound fills and that is searched by round number; ToString copies that
 * list into the public Rounds array and serializes the whole log, while ToString(int) serializes
 * one round. Both paths drop the first line of the serializer output before returning.
 * AttackAction, BattleRound, EffectLog and ReboundLog map their fields onto XML attributes and
 * arrays for that output.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace FengShenServer.Game
{
    // 战报
    public class BattleLog
    {
        /// <summary>
        /// Serialized form of the rounds; it is only refreshed from the private list when
        /// ToString() runs, so it can lag behind AddRound.
        /// </summary>
        [XmlArray("Rounds")]
        [XmlArrayItem("Round", typeof(BattleRound))]
        public BattleRound[] Rounds;
        private List<BattleRound> rounds;
        /// <summary>
        /// Shared serializers, built once per type with an empty default namespace and reused by
        /// every instance.
        /// </summary>
        private static XmlSerializer logXmlSerializer =
            new XmlSerializer(typeof(BattleLog), String.Empty);
        private static XmlSerializer roundXmlSerializer =
            new XmlSerializer(typeof(BattleRound), String.Empty);
        public BattleLog()
        {
            rounds = new List<BattleRound>();
        }

        // 添加一个回合战报
        public void AddRound(int round)
        {
            // No check for an existing round number, so duplicates are kept and GetRound returns
            // the first one added.
            rounds.Add(new BattleRound(round));
        }

        // 转化某个回合的战报成XML数据
        private string Serialize(BattleRound round)
        {
            // The writer fills sb; after flushing and closing the writer, the builder still holds
            // the text, which is returned.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            using (System.IO.StringWriter writer = new System.IO.StringWriter(sb))
            {
                roundXmlSerializer.Serialize(writer, round);
                writer.Flush();
                writer.Close();
                return sb.ToString();
            }
        }

        // 转化全部战报成XML数据
        private string Serialize(BattleLog log)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            using (System.IO.StringWriter writer = new System.IO.StringWriter(sb))
            {
                logXmlSerializer.Serialize(writer, log);
                writer.Flush();
                writer.Close();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Drops the first line, which is where XmlSerializer puts the XML declaration, and returns
        /// the rest; a declaration line followed by the root element returns the root element
        /// onward.
        /// </summary>
        private string DontNeedWellFormed(string xml)
        {   // 兼容老版本的xml文档要求格式良好
            using (System.IO.StringReader reader = new System.IO.StringReader(xml))
            {
                reader.ReadLine();
                return reader.ReadToEnd();
            }
        }

        // 转化全部战报成XML数据
        public override string ToString()
        {
            // Copies the list into Rounds first, since the serializer writes the public array and
            // ignores the private list.
            Rounds = rounds.ToArray();
            return DontNeedWellFormed(Serialize(this));
        }

        // 转化某个回合的战报
        public string ToString(int round)
        {
            // GetRound yields null when no round has that number.
            BattleRound r = GetRound(round);
            return DontNeedWellFormed(Serialize(r));
        }

        // 取得某个回合的战报
        public BattleRound GetRound(int round)
        {
            // List.Find returns the first round whose Round matches, or null if none does.
            return rounds.Find(delegate(BattleRound r) { return r.Round == round; });
        }

    }

    // 攻击动作
    public class AttackAction
    {
        [XmlAttribute("Type")]
        public BattleType Type;
        [XmlAttribute("Forcing")]
        public string Forcing; // 行动人名字
        [XmlAttribute("Hit")]
        public bool Hit;
        [XmlAttribute("ActiveIndex")]
        public int ActiveIndex;
        [XmlAttribute("AttNameID")]
        public string AttNameID;
        [XmlAttribute("ActiveHero")]
        public string ActiveHero;
        [XmlAttribute("Active")]
        public string Active;
        [XmlAttribute("LoseMana")]
        public int LoseMana;
        [XmlAttribute("RemainMana")]
        public int RemainMana;

        // 被动
        [XmlAttribute("PassiveIndex")]
        public int PassiveIndex;
        [XmlAttribute("PassNameID")]
        public string PassNameID;
        [XmlAttribute("PassiveHero")]
        public string PassiveHero;
        [XmlAttribute("Passive")]
        public string Passive;
        [XmlAttribute("LoseHealth")]
        public int LoseHealth;
        [XmlAttribute("RemainHealth")]
        public int RemainHealth;

        // 伤害
        [XmlAttribute("DamageType")]
        public DamageType DamageType;
        [XmlAttribute("Damage")]
        public int Damage; // 计算出的伤害
        [XmlAttribute("Lose")]
        public int Lose;    // 实际丢失
        [XmlAttribute("Amount")]
        public int Amount; // 本兵数
        [XmlAttribute("Defeat")]
        public bool Defeat; // 是否战败
        /// <summary>
        /// Only Effects is written; EffectList is skipped by the serializer, so effect entries
        /// reach the XML only when they are placed in this array.
        /// </summary>
        [XmlArray("Effects")]
        [XmlArrayItem("Effect", typeof(EffectLog))]
        public EffectLog[] Effects;
        [XmlIgnore]
        public List<EffectLog> EffectList;

        public AttackAction()
        {
            EffectList = new List<EffectLog>();
        }

    }

    // 一个回合
    public class BattleRound
    {
    	[XmlAttribute("Round")]
        public int Round;
        [XmlArray("Actions")]
        [XmlArrayItem("Action", typeof(AttackAction))]
        public AttackAction[] Actions;

        [XmlArray("ReboundLogs")]
        [XmlArrayItem("ReboundLog", typeof(ReboundLog))]
        public ReboundLog[] Rebounds;

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs in order to create rounds.
        /// </summary>
        public BattleRound()
        {
        }

        public BattleRound(int round)
        {
            Round = round;
        }
    }

    // 技能效果
    public class EffectLog
    {
        [XmlAttribute("Id")]
        public int Id;  // 技能逻辑编号
        [XmlAttribute("Type")]
        public EffectType Type; // 类型：持续，瞬间
        [XmlAttribute("Data")]
        public int Data;    // 数据
    }

    // 战法反弹效果
    public class ReboundLog
    {
        [XmlAttribute("Type")]
        public BattleType Type;
        [XmlAttribute("ActiveIndex")]
        public int ActiveIndex;
        [XmlAttribute("ActiveHero")]
        public string ActiveHero;
        [XmlAttribute("PassiveIndex")]
        public int PassiveIndex;
        [XmlAttribute("PassiveHero")]
        public string PassiveHero;
        [XmlAttribute("SoldierID")]
        public int SoldierID;   // 攻方兵种
        [XmlAttribute("KillNum")]
        public int KillNum; // 攻方杀敌数量
    }

    internal class AllDefeatedException : ApplicationException
    {
        public AllDefeatedException()
        {
        }
    }


}
