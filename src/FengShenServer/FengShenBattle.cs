/*
 * Runs the flag battle for one stronghold as a series of numbered rounds, and defines the report
 * records and stream converters used to send results. The BeachheadBattle constructor wraps each
 * attacking group and the defence in a BigGuild and starts round 0. In each round the waiting
 * attackers are paired against each other; once a single attacker is left, it faces the defender.
 * Each SingleBeachheadBattle reports back through EndSingleBattle, and the next round starts only
 * when every fight of the current round has been removed. The battle ends by reporting the winner
 * to PointFightManager, sending a cancel-flag message to online members and notifying
 * BeachheadBattleManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ServerUtility;

using FengShenServer.Game;
using FengShenProtocolServer.PointCallback;

namespace FengShenServer
{
    // 一轮信息
    public struct PtBigRound
    {
        public int RoundNum;
        public int Type;//轮次类型
        public PtRoundInfoList RoundInfoList;

        /// <summary>
        /// Writes the fields in declaration order, then the nested list. Read must consume them in
        /// the same order, or every later field is misread.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtBigRound v)
        {
            ins.WriteInt(v.RoundNum);
            ins.WriteInt(v.Type);
            PtRoundInfoList.Write(ins, v.RoundInfoList);
        }

        public static void Read(VirtualWorld.OutStream os, out PtBigRound v)
        {
            v = new PtBigRound();
            v.RoundNum = os.ReadInt();
            v.Type = os.ReadInt();
            PtRoundInfoList.Read(os, out v.RoundInfoList);
        }
    }

    // 插旗滩头战斗
    public class BeachheadBattle
    {
        /// <summary>
        /// The stronghold being fought over; its PointID tags the result and every cancel-flag
        /// message.
        /// </summary>
        StrongPointInfo point = null;
        public StrongPointInfo Point { get { return point; } }
        /// <summary>
        /// One BigGuild per entry of attackList, in the same order. That order decides who is
        /// paired with whom each round.
        /// </summary>
        public List<BigGuild> aGuilds = new List<BigGuild>();
        public BigGuild dGuild = null;
        /// <summary>
        /// Fights of the current round still in progress. StartSingleBattle refuses to start a
        /// round while this is non-empty.
        /// </summary>
        List<SingleBeachheadBattle> singleBattles = new List<SingleBeachheadBattle>();

        /// <summary>
        /// The dictionary comes from the constructor's caller, so rounds added here are visible to
        /// it. Keys are roundNum values, and Add throws if a key repeats.
        /// </summary>
        public Dictionary<int, BigRound> BigRounds = null;

        /// <summary>
        /// Starts at -1 so that the first StartSingleBattle call raises it to round 0.
        /// </summary>
        public int roundNum = -1;
        /// <summary>
        /// 1 while attackers fight each other and 2 once the last attacker faces the defender.
        /// Branches that end the battle leave it unchanged.
        /// </summary>
        public int fightType = 1;

        /// <summary>
        /// The first round starts inside the constructor. On return, BigRounds may already hold
        /// round 0, or the battle may already be over. For example, one attacking group against an
        /// empty defence goes straight to the ending branch and calls BeachheadBattleEnd before the
        /// constructor returns.
        /// </summary>
        public BeachheadBattle(StrongPointInfo point, Dictionary<int, BigRound> BigRounds, List<List<GuildPointInfo>> attackList, List<GuildPointInfo> defence)
        {
            // 保存信息, 开始小战斗
            this.point = point;
            this.BigRounds = BigRounds;
            //初始化部族信息
            for (int i = 0; i < attackList.Count; i++)
            {
                BigGuild tempGuild = new BigGuild(this, true, attackList[i]);
                aGuilds.Add(tempGuild);
            }

            // The defending BigGuild is created even when defence is empty, so dGuild is non-null
            // after construction.
            dGuild = new BigGuild(this, false, defence);
            // A point without an owner has no defending guild: its side counts as beaten.
            if (defence.Count == 0) dGuild.BigGuildState = State.Defeated;
            StartSingleBattle();
        }
        /// <summary>
        /// Chooses the next stage from the attackers still in State.Wait and from the defender's
        /// state. It is private, so it is only reached from the constructor and from
        /// EndSingleBattle.
        /// </summary>
        private void StartSingleBattle()
        {
            if (this.singleBattles.Count != 0)
            {
                SvLogger.Debug("BeachheadErr: StartSingleBattle error, singleBattles.Count != 0");
                return;
            }
            // 开始一组战斗
            this.roundNum++;

            BigRound bRound = new BigRound();
            bRound.RoundNum = this.roundNum;

            // FindAll keeps aGuilds order, so pairing is stable from round to round.
            List<BigGuild> Guilds = aGuilds.FindAll(delegate(BigGuild bGuild) { return State.Wait == bGuild.BigGuildState; });

            int rNum = -1;
            // With two or more waiting attackers they fight in adjacent pairs. With 5 waiting, i
            // takes the values 1 and 3, giving fights (0,1) with RoundID 0 and (2,3) with RoundID
            // 1. Guilds[4] sits out this round and is still waiting for the next.
            if (Guilds.Count > 1)
            {
                this.fightType = 1;
                BigRounds.Add(bRound.RoundNum, bRound);
                bRound.Type = 1;
                // 攻击部族除去防守部族剩下部族数量多于1个
                for (int i = 1; i < Guilds.Count; i = i + 2)
                {
                    rNum++;
                    RoundInfo roundInfo = new RoundInfo();
                    roundInfo.RoundID = rNum;
                    bRound.Rounds.Add(roundInfo.RoundID, roundInfo);

                    // Attacker-versus-attacker fights pass false as the last argument; the
                    // defender fight below passes true.
                    SingleBeachheadBattle sBattle = new SingleBeachheadBattle(Guilds[i - 1], Guilds[i], this, roundInfo, false);
                    this.singleBattles.Add(sBattle);
                }
            }
            else if (1 == Guilds.Count && dGuild != null && dGuild.BigGuildState != State.Defeated)
            {
                this.fightType = 2;
                BigRounds.Add(bRound.RoundNum, bRound);
                rNum++;
                bRound.Type = 2;
                RoundInfo roundInfo = new RoundInfo();
                roundInfo.RoundID = rNum;
                bRound.Rounds.Add(roundInfo.RoundID, roundInfo);
                    
                SingleBeachheadBattle sBattle = new SingleBeachheadBattle(Guilds[0], dGuild, this, roundInfo, true);
                this.singleBattles.Add(sBattle);
            }
            else if (1 == Guilds.Count)
            {
                PointFightManager.Instance.OnePointFightOver
                    (this.point.PointID, Guilds[0].MainGuild.Id, true);

                // Flags are cleared before BeachheadBattleEnd hands this battle back to the
                // manager.
                this.CancelAllPointFalg();

                // 插旗滩头结束
                BeachheadBattleManager.Instance.BeachheadBattleEnd(this);
            }
            else if (dGuild.BigGuildState != State.Defeated)
            {
                PointFightManager.Instance.OnePointFightOver
                    (this.point.PointID, dGuild.MainGuild.Id, true);

                this.CancelAllPointFalg();

                // 插旗滩头结束
                BeachheadBattleManager.Instance.BeachheadBattleEnd(this);
            }
            else
            {
                SvLogger.Debug("BeachheadErr: StartSingleBattle error");
                return;
            }
        }
        /// <summary>
        /// Removes the finished fight; Remove simply returns false if it is not in the list. The
        /// next round starts only when the count reaches zero, so fights of one round can finish in
        /// any order.
        /// </summary>
        public void EndSingleBattle(SingleBeachheadBattle singleBattle)
        {
            // 除去已经战斗完毕的单次战斗
            this.singleBattles.Remove(singleBattle);

            if (0 == singleBattles.Count)
            {
                // 开始下一组战斗
                StartSingleBattle();
            }
        }
        /// <summary>
        /// Asks each attacking BigGuild and then the defender, stopping at the first that answers
        /// true. Returns false when none of them handles the user.
        /// </summary>
        public bool RequestBattleInfo(int userID)
        {
            foreach (BigGuild bigGuild in this.aGuilds)
            {
                if (bigGuild.RequestBattleInfo(userID))
                {
                    return true;
                }
            }
            if (dGuild.RequestBattleInfo(userID))
            {
                return true;
            }
            return false;
        }

        // 通过人物ID得到队伍
        public GuildTeam GetGuildTeam(int userID)
        {
            GuildTeam gTeam;
            int realChairmanId;

            // 先看防守部族
            if (dGuild != null)
            {
                foreach (GuildTeam item in dGuild.guildTeams)
                {
                    gTeam = item;
                    realChairmanId = null != gTeam.GuildInfo ? gTeam.GuildInfo.Chairman : 0;
                    if (gTeam.fillinMan != 0)
                    {
                        realChairmanId = gTeam.fillinMan;
                    }
                    if (null != gTeam.GuildInfo && realChairmanId == userID)
                    {
                        return gTeam;
                    }
                }
            }

            // 防守部族没有寻找口号中的所有部族
            foreach (BigGuild bGuild in this.aGuilds)
            {
                foreach (GuildTeam item in bGuild.guildTeams)
                {
                    gTeam = item;
                    realChairmanId = null != gTeam.GuildInfo ? gTeam.GuildInfo.Chairman : 0;
                    if (gTeam.fillinMan != 0)
                    {
                        realChairmanId = gTeam.fillinMan;
                    }
                    if (null != gTeam.GuildInfo && realChairmanId == userID)
                    {
                        return gTeam;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sends OnCancelPointFlag for this point to every online member of every team on both
        /// sides. Members with no PlayerInfo are skipped. sendCount records only the messages
        /// actually sent, for the closing log line.
        /// </summary>
        private void CancelAllPointFalg()
        {
            SvLogger.Debug
            (
                "CancelAllPointFalg Begin : PointID = {0}, PointName = {1}.",
                this.point.PointID,
                this.point.PointName
            );

            int sendCount = 0;
            if (null != this.aGuilds)
            {
                foreach (BigGuild bigGuild in this.aGuilds)
                {
                    if (null != bigGuild.guildTeams)
                    {
                        foreach (GuildTeam gTeam in bigGuild.guildTeams)
                        {
                            // Membership is looked up by GuildID at send time, not taken from the
                            // team object.
                            List<Member> memberList = Singleton<GuildTable>.Instance.GetMemberListByGuildID(gTeam.GuildID);
                            if (null != memberList)
                            {
                                foreach (Member member in memberList)
                                {
                                    PlayerInfo player = PlayerManager.Instance.GetPlayer(member.UserId);
                                    if (null != player)
                                    {
                                        FengShenNetwork.Instance.SvSendMsg(player.SessionID, 
                                            SendCallback.OnCancelPointFlag(this.point.PointID));
                                        sendCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (null != this.dGuild)
            {
                if (null != this.dGuild.guildTeams)
                {
                    foreach (GuildTeam gTeam in this.dGuild.guildTeams)
                    {
                        List<Member> memberList = Singleton<GuildTable>.Instance.GetMemberListByGuildID(gTeam.GuildID);
                        if (null != memberList)
                        {
                            foreach (Member member in memberList)
                            {
                                PlayerInfo player = PlayerManager.Instance.GetPlayer(member.UserId);
                                if (null != player)
                                {
                                    FengShenNetwork.Instance.SvSendMsg(player.SessionID,
                                       SendCallback.OnCancelPointFlag(this.point.PointID));
                                    sendCount++;
                                }
                            }
                        }
                    }
                }
            }

            SvLogger.Debug
            (
                "CancelAllPointFalg Done : PointID = {0}, PointName = {1}, SendCount = {2}.",
                this.point.PointID,
                this.point.PointName,
                sendCount
            );
        }
    }
    
    // 大一轮
    public class BigRound
    {
        public int RoundNum;
        public int Type;//轮次类型
        public Dictionary<int, RoundInfo> Rounds = new Dictionary<int, RoundInfo>();
    }

    // 调兵信息
    public class AllocateInfo
    {
        private string _name;
        private int _soldierID;
        private int _num;
        private int _magicIndex;

        public AllocateInfo(string name, int soldierID, int num, int magicIndex)
        {
            _name = name;
            _soldierID = soldierID;
            _num = num;
            _magicIndex = magicIndex;
        }

        public string Name
        {
            get { return _name; }
        }

        public int SoldierID
        {
            get { return _soldierID; }
        }

        public int Num
        {
            get { return _num; }
        }

        public int MagicIndex
        {
            get { return _magicIndex; }
        }

        public SoldierInfo SoldierItem
        {
            get { return SoldierInfoManager.Instance.GetItem(_soldierID); }
        }

        /// <summary>
        /// Maps the protocol record field by field; MagicID becomes MagicIndex.
        /// </summary>
        public static AllocateInfo Convert(PtBattleAlloSoldierInfo info)
        {
            AllocateInfo ainfo = new AllocateInfo(
                info.GeneralName,
                info.SoldierID,
                info.SoldierNum,
                info.MagicID);
            return ainfo;
        }

    }

    // 一轮战报
    public class PtRoundInfoList : ArrayList
    {
        /// <summary>
        /// A count prefix followed by each element. Elements are cast to PtRoundInfo by foreach, so
        /// any other type in the list throws InvalidCastException.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtRoundInfoList v)
        {
            ins.WriteInt(v.Count);
            foreach(PtRoundInfo m in v)
            {
                PtRoundInfo.Write(ins,m);
            }
        }
        /// <summary>
        /// Reads the count, then exactly that many elements. A count of zero yields an empty list
        /// rather than null.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtRoundInfoList v)
        {
            v = new PtRoundInfoList();
            int c = os.ReadInt();
            for(int i=0;i<c;i++)
            {
                PtRoundInfo m;
                PtRoundInfo.Read(os, out m);
                v.Add(m);
            }
        }
    }

    // 获取返回某场战斗信息保存
    public class RoundInfo
    {
        public int RoundID;
        public string LeftMainGuild;
        public string RightMainGuild;
        public Dictionary<int, SmallRound> SmallRounds = new Dictionary<int, SmallRound>();
    }
    
    // 一轮战报
    public struct PtRoundInfo
    {
        public int RoundID;
        public string LeftGuildName;
        public string RightMainGuild;
        public PtSmallRoundList SmallRoundList;
        /// <summary>
        /// Field order must match Read: ID, left name, right name, then the nested small-round
        /// list.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtRoundInfo v)
        {
            ins.WriteInt(v.RoundID);
            ins.WriteString(v.LeftGuildName);
            ins.WriteString(v.RightMainGuild);
            PtSmallRoundList.Write(ins, v.SmallRoundList);
        }
        public static void Read(VirtualWorld.OutStream os, out PtRoundInfo v)
        {
            v = new PtRoundInfo();
            v.RoundID = os.ReadInt();
            v.LeftGuildName = os.ReadString();
            v.RightMainGuild = os.ReadString();
            PtSmallRoundList.Read(os, out v.SmallRoundList);
        }
    }

    public class PtSmallRoundList : ArrayList
    {
        public static void Write(VirtualWorld.InStream ins, PtSmallRoundList v)
        {
            ins.WriteInt(v.Count);
            foreach(PtSmallRound m in v)
            {
                PtSmallRound.Write(ins,m);
            }
        }
        /// <summary>
        /// Mirrors Write: the count first, then that many PtSmallRound records.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtSmallRoundList v)
        {
            v = new PtSmallRoundList();
            int c = os.ReadInt();
            for(int i=0;i<c;i++)
            {
                PtSmallRound m;
                PtSmallRound.Read(os, out m);
                v.Add(m);
            }
        }
    }

    // 有相关队伍的信息
    public class SmallRound
    {
        public int SRoundID;
        public string LeftGuildName;
        public bool LeftMain = false;
        public bool LeftWin = false;
        public string RightGuildName;
        public bool RightMain = false;
        public bool RightWin = false;
        public bool IsFighting = false;

        public byte[] BlobReport;
        public string Report = "";
    }
    //行轮情况
    public struct PtSmallRound
    {
        public int SRoundID;
        public string LeftGuildName;
        public bool LeftMain;
        public bool LeftWin;
        public string RightGuildName;
        public bool RightMain;
        public bool RightWin;
        public bool IsFighting;
        /// <summary>
        /// Eight fields in fixed order: an int, a string, two bools, a string, then three bools.
        /// Read depends on exactly this sequence.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtSmallRound v)
        {
            ins.WriteInt(v.SRoundID);
            ins.WriteString(v.LeftGuildName);
            ins.WriteBool(v.LeftMain);
            ins.WriteBool(v.LeftWin);
            ins.WriteString(v.RightGuildName);
            ins.WriteBool(v.RightMain);
            ins.WriteBool(v.RightWin);
            ins.WriteBool(v.IsFighting);
        }
        public static void Read(VirtualWorld.OutStream os, out PtSmallRound v)
        {
            v = new PtSmallRound();
            v.SRoundID = os.ReadInt();
            v.LeftGuildName = os.ReadString();
            v.LeftMain = os.ReadBool();
            v.LeftWin = os.ReadBool();
            v.RightGuildName = os.ReadString();
            v.RightMain = os.ReadBool();
            v.RightWin = os.ReadBool();
            v.IsFighting = os.ReadBool();
        }
    }

    public class TechnologyLevelAddInfo
    {
        public int TargetNamedID = 0;
        public int AddNum = 0;
    }

    /// <summary>
    /// Plain configuration holder. Each effect slot pairs a target with a base number and an
    /// expression string, and consumption uses the same base-plus-expression form.
    /// </summary>
    public class GoodsTrumpInfo
    {
        public int TrumpID = 0;
        public string TrumpDescribe = "";

        public int Pri = 0;
        public int Specific = 0;
        public int ConsumeType = 0;
        public int ConsumeBaseNum = 0;
        public string ConsumeExpression = "";

        public int ActObject1 = 0;
        public int EffectParamBaseNum1 = 0;
        public string EffectParamExpression1 = "";

        public int ActObject2 = 0;
        public int EffectParamBaseNum2 = 0;
        public string EffectParamExpression2 = "";
    }

    /// <summary>
    /// Marked Serializable, so its public fields can go through .NET serialization.
    /// </summary>
    [Serializable]
    public class BuZhouMountainFloorGeneralInfo
    {
        public string generalName = "";
        public int leadSoldierID = 0;
        public int leadSoldierNum = 0;
    }

    // 相克信息
    public class RestraintInfo
    {
        public int AttackerID = 0;
        public int DefenderID = 0;
        public int DamageRate = 0;
    }

    public class SpecialEffectGeneralInfo
    {
        public int Type = 0;
        public string Flage = "";
        public int EffectKind = 0;
        public int EffectObject = 0;
        public int EffectType = 0;
        public int EffectNum = 0;
    }

    /// <summary>
    /// Holds a start and end time together with a configuration class number.
    /// </summary>
    public class FightGetGoodsTimeCfgInfo
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public int CfgClass = 0;
    }
}
