/*
 * Drives a running game server through its client protocol to check the battle requests. Each test
 * makes fresh players. StartFight has the holder's army occupy a field beside his city, waits for
 * that army's status push, then has the robber's army rob the field and waits until it is
 * fighting. The test then sends battle requests keyed by the fight's position string and reads the
 * replies. The constructor and Dispose set and restore the global ConfigInfo march value, which
 * all tests in the "server" collection share. xUnit never runs tests of one collection in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The battle requests on a fight the army requests start: a player robs a field another
    /// player's army holds, and the robber's army fights the holder's (the field is named after the
    /// robber's army). Marches are made short (ConfigInfo.ArmyMoveAdjustValue).
    /// </summary>
    [Collection("server")]
    public class BattleTests : IDisposable
    {
        /// <summary>
        /// Message ids of the requests a client sends during a fight; each is the first int that
        /// Request writes.
        /// </summary>
        internal const int EnterBattleField = -1144432705, ForcingAttack = -1017378092, ChooseMagic = -559383991,
            TrunRoundOver = 297241069, DuelEnd = -419878302, LeaveBattleField = 1042309591, CancelNextAttack = 1960904599;
        /// <summary>
        /// Ids of the replies the server sends during a fight, as matched by Client.Receive.
        /// </summary>
        internal const int InitBattleFeildInfo = -1554628724, ForcingAttackCallback = -2133437387, MagicChanged = -1103224637,
            ReadyPhase = -1781663995, DuelPhase = 113606844, UserReady = -2141198868, BattleEnd = -1489518470,
            BattleError = -1148073971, CancelNextAttackOK = -1728636935, CancelNextAttackFail = 360380365;
        /// <summary>
        /// Pushed to both sides once a fight is over, whether or not they stayed in the field.
        /// </summary>
        internal const int NewReports = 974078478;
        private const int Occupy = 1978184257, OccupyOK = 577289684, OccupyFail = 1249460270;
        /// <summary>
        /// SendArmyInfo is the army status push that WaitArmy reads until an army reaches a wanted
        /// status.
        /// </summary>
        private const int Rob = 403004076, RobOK = -87132451, RobFail = -360556682, SendArmyInfo = -1297097292;
        /// <summary>
        /// A ping pair that AssertSilent uses as a fence after the request under test.
        /// </summary>
        private const int PingRequest = -1631971722, PingReply = 1360438950;

        private readonly ServerFixture _server;
        /// <summary>
        /// The march value found before this test changed it, so that Dispose can put it back.
        /// </summary>
        private readonly int _moveAdjust;

        public BattleTests(ServerFixture server)
        {
            _server = server;
            // xUnit builds a new instance for each test, so each test saves the value, sets it to
            // 1 and restores it afterwards.
            _moveAdjust = ConfigInfo.Instance.ArmyMoveAdjustValue;
            ConfigInfo.Instance.ArmyMoveAdjustValue = 1;
        }

        public void Dispose()
        {
            ConfigInfo.Instance.ArmyMoveAdjustValue = _moveAdjust;
        }

        /// <summary>
        /// Layout of every battle request: the id, then the fight's position string, then any int
        /// arguments. For example, Request(ChooseMagic, position, 1) writes the id, the string and
        /// then 1.
        /// </summary>
        internal static InStream Request(int id, string position, params int[] ints)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            ins.WriteString(position);
            foreach (int i in ints)
                ins.WriteInt(i);
            return ins;
        }

        /// <summary>
        /// Rob / occupy: city, target, the emperor leading soldiers of type 1, encampment time,
        /// speed-up; returns the army id of the OK reply.
        /// </summary>
        private static string GoWar(int id, int ok, int fail, TestPlayer p, MapPosInfo target, int num)
        {
            // Builds the occupy or rob request: the id, the player's city, the target's X and Y,
            // one general leading num soldiers, a time spend and a bool.
            InStream ins = new InStream();
            ins.WriteInt(id);
            ins.WriteInt(p.CityID);
            ins.WriteInt(target.X);
            ins.WriteInt(target.Y);
            PtArmyGeneralLeadList list = new PtArmyGeneralLeadList();
            // The general's name is the emperor name with "_" in front, the same key the stratagem
            // test uses to look the general up.
            list.Add(new PtArmyGeneralLeadInfo { GeneralName = "_" + p.EmperorName, GeneralShowName = "", SoldierID = 1, TakeNum = num, BlearNum = "" });
            PtArmyGeneralLeadList.Write(ins, list);
            // A default PtTimeSpend is the encampment time, and false is the speed-up flag.
            PtTimeSpend.Write(ins, new PtTimeSpend());
            ins.WriteBool(false);
            OutStream os = TestPlayers.Expect(p.Client, ins, ok, fail);
            // Skips the leading int of the OK reply, which comes before the army info.
            os.ReadInt();
            PtArmyInfo army;
            PtArmyInfo.Read(os, out army);
            return army.ArmyID;
        }

        /// <summary>
        /// Loops over status pushes, skipping a leading byte in each, until one names this army
        /// with this status. Pushes for other armies or statuses are dropped.
        /// </summary>
        private static void WaitArmy(TestPlayer p, string armyID, EnumArmyStatus status)
        {
            while (true)
            {
                OutStream os = p.Client.Receive(SendArmyInfo);
                os.ReadByte();
                PtArmyInfo army;
                PtArmyInfo.Read(os, out army);
                if (army.ArmyID == armyID && army.Status == status)
                    return;
            }
        }

        /// <summary>
        /// The holder's army stays on the field beside his city; the robber's army comes to rob it
        /// and the fight starts. Returns the field name (the robber's army id).
        /// </summary>
        internal static string StartFight(TestPlayer holder, TestPlayer robber)
        {
            // The holder gets 10 soldiers and the robber 30. The robber's 30 shows up again in the
            // field's init info.
            ServerFixture.GiveSoldiers(holder, 10);
            MapPosInfo field = ArmyTests.Beside(holder);
            // The holder's army must be resident on the field before the rob is sent, so that
            // there is an army for the robber to fight.
            WaitArmy(holder, GoWar(Occupy, OccupyOK, OccupyFail, holder, field, 10), EnumArmyStatus.Residence);
            ServerFixture.GiveSoldiers(robber, 30);
            ServerFixture.OnServer(delegate { EmperorManager.Instance.GetEmperor(robber.UserID).PlayerStatusEndDone(0, 0, -1, null); });
            // The robber's army id becomes the fight's position, which every later battle request
            // names.
            string position = GoWar(Rob, RobOK, RobFail, robber, field, 30);
            WaitArmy(robber, position, EnumArmyStatus.Fight);
            return position;
        }

        private static void AssertSilent(TestPlayer p, InStream request, params int[] replies)
        {
            // The request goes first and the ping after it. The ping reply therefore marks the
            // point by which a reply to the request would have been seen.
            p.Client.Send(request);
            InStream ping = new InStream();
            ping.WriteInt(PingRequest);
            ping.WriteInt(7);
            p.Client.Send(ping);
            List<int> ids = new List<int>(replies);
            ids.Add(PingReply);
            int id;
            // Takes the first message whose id is in the list. If a listed reply comes before the
            // ping reply, the Assert below fails.
            p.Client.Receive(out id, ids.ToArray());
            Assert.Equal(PingReply, id);
        }

        [Fact]
        public void TheRobberSteersTheFightRoundByRoundToItsEnd()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            using (TestPlayer robber = TestPlayers.New(_server))
            {
                string position = StartFight(holder, robber);

                robber.Client.Send(Request(EnterBattleField, position));
                OutStream os = robber.Client.Receive(InitBattleFeildInfo);
                Assert.Equal(0, os.ReadInt());                 // both sides are players
                Assert.Equal(0, os.ReadInt());                 // the ready phase
                Assert.Equal(0, os.ReadInt());
                // The robber's 30 soldiers, as given in StartFight.
                Assert.Equal(30, os.ReadInt());

                // Forcing an attack, choosing magic 0 and cancelling the next attack are all
                // accepted from a side before the first round.
                robber.Client.Send(Request(ForcingAttack, position, 0));
                Assert.Equal(0, robber.Client.Receive(ForcingAttackCallback).ReadInt());
                robber.Client.Send(Request(ChooseMagic, position, 0));
                os = robber.Client.Receive(MagicChanged);
                Assert.Equal(0, os.ReadInt());                 // the attacker
                Assert.Equal(0, os.ReadInt());
                robber.Client.Send(Request(CancelNextAttack, position, 0));
                os = robber.Client.Receive(CancelNextAttackOK);
                // The OK reply echoes the fight's position and then the argument 0.
                Assert.Equal(position, os.ReadString());
                Assert.Equal(0, os.ReadInt());

                // Each round: ready (the holder is not in the field, his side does not wait), the
                // duel, its animation over, the next ready phase; the same request is taken once a
                // second.
                int round = 0, id;
                while (true)
                {
                    // Waits just over a second so that this request is not taken as a repeat of
                    // the previous one.
                    Thread.Sleep(1100);
                    robber.Client.Send(Request(TrunRoundOver, position));
                    Assert.Equal(0, robber.Client.Receive(UserReady).ReadInt());
                    // The round ends either in a duel or in the end of the battle, so both ids are
                    // awaited.
                    os = robber.Client.Receive(out id, DuelPhase, BattleEnd);
                    if (id == BattleEnd)
                        break;
                    // Duel numbers count up from 1, so the first DuelPhase must carry 1.
                    Assert.Equal(++round, os.ReadInt());
                    Thread.Sleep(1100);
                    robber.Client.Send(Request(DuelEnd, position));
                    os = robber.Client.Receive(out id, ReadyPhase, BattleEnd);
                    if (id == BattleEnd)
                        break;
                    // The ready phase carries the number of the next round: after duel 1 it reads
                    // 2.
                    Assert.Equal(round + 1, os.ReadInt());
                }
                // After the loop, os is the BattleEnd message, and its first int lies between 1
                // and 3.
                Assert.InRange(os.ReadInt(), 1, 3);
                // At least one duel was fought before the battle ended.
                Assert.True(round >= 1);
                // The army's fight-over writes the report of the fight.
                robber.Client.Receive(NewReports);
                // The holder gets the report too, though he never entered the field.
                holder.Client.Receive(NewReports);
            }
        }

        [Fact]
        public void AFightLeftRunsToItsEndByItself()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            using (TestPlayer robber = TestPlayers.New(_server))
            {
                string position = StartFight(holder, robber);
                robber.Client.Send(Request(EnterBattleField, position));
                robber.Client.Receive(InitBattleFeildInfo);
                // Leaving draws no BattleEnd before the ping, yet the report still arrives later,
                // so the fight goes on without the robber.
                AssertSilent(robber, Request(LeaveBattleField, position), BattleEnd);
                robber.Client.Receive(NewReports);
            }
        }

        [Fact]
        public void AStratagemsSecondEffectTakesTheSignOfItsOwnParameter()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            using (TestPlayer robber = TestPlayers.New(_server))
            {
                // The robber carries a stratagem (trump 1901, free): its first effect has the
                // parameter -1 (the holder may not relieve his guard), its second 5 (on the robber,
                // no change). The value sent for the second is 5 and the base (Interior 15 to 20: 1).
                ServerFixture.OnServer(delegate
                {
                    // Registers trump 1901 and a goods item that points to it, then equips the
                    // item on the robber's general so that magic 1 can be chosen.
                    GoodsTrumpInfoManager.Instance.AddItem(new GoodsTrumpInfo { TrumpID = 1901, ConsumeType = 1, ConsumeExpression = "0",
                        ActObject1 = 53, EffectParamBaseNum1 = -1, EffectParamExpression1 = "0",
                        ActObject2 = 3, EffectParamBaseNum2 = 5, EffectParamExpression2 = "0" });
                    GoodsInfo goods = new GoodsInfo { GoodsID = 1901, GoodsName = "Stratagem", Data1 = "6", Data15 = "1901" };
                    GoodsManager.Instance.AddGoods(goods);
                    GeneralInfo general = GeneralManager.Instance.GetGeneral("_" + robber.EmperorName);
                    // A general may have no equip table yet, so one is made before adding.
                    if (general.EquipList == null)
                        general.EquipList = new System.Collections.Hashtable();
                    // Hashtable.Add throws on a duplicate key, so this relies on a fresh general
                    // in each test.
                    general.EquipList.Add(1901, new GeneralEquipInfo { EquipUniqueID = 1901, GoodsID = 1901, Goods = goods, EquipPos = 10 });
                });
                string position = StartFight(holder, robber);
                robber.Client.Send(Request(EnterBattleField, position));
                robber.Client.Receive(InitBattleFeildInfo);
                robber.Client.Send(Request(ChooseMagic, position, 1));
                OutStream os = robber.Client.Receive(MagicChanged);
                os.ReadInt();
                os.ReadInt();
                // The third int of the MagicChanged reply is the chosen magic, 1.
                Assert.Equal(1, os.ReadInt());
                robber.Client.Send(Request(TrunRoundOver, position));
                robber.Client.Receive(UserReady);
                os = robber.Client.Receive(DuelPhase);
                os.ReadInt();
                BattleProtocolServer.DuelInfo attacker;
                // The duel info read here is the attacker's, which carries the cast stratagem.
                BattleProtocolServer.DuelInfo.Read(os, out attacker);
                Assert.Equal(1901, attacker.Cast.MagicId);
                // Base 1 takes the sign of each parameter and is added to it. The first effect
                // gives -1 + -1 = -2, and the second gives 5 + 1 = 6.
                Assert.Equal(-2, attacker.Cast.Value1);
                Assert.Equal(6, attacker.Cast.Value2);
                // Leaves the field so that the fight finishes by itself.
                robber.Client.Send(Request(LeaveBattleField, position));
            }
        }

        [Fact]
        public void BattleRequestsOfNoSuchFightOrOfAnOutsiderChangeNothing()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            using (TestPlayer robber = TestPlayers.New(_server))
            using (TestPlayer outsider = TestPlayers.New(_server))
            {
                // Entering a fight that does not exist draws BattleError with 1.
                outsider.Client.Send(Request(EnterBattleField, "nofight"));
                Assert.Equal(1, outsider.Client.Receive(BattleError).ReadInt());
                // Every steering request naming the missing fight draws none of its usual replies.
                AssertSilent(outsider, Request(ForcingAttack, "nofight", 0), ForcingAttackCallback);
                AssertSilent(outsider, Request(ChooseMagic, "nofight", 0), MagicChanged);
                AssertSilent(outsider, Request(TrunRoundOver, "nofight"), UserReady);
                AssertSilent(outsider, Request(DuelEnd, "nofight"), ReadyPhase);
                AssertSilent(outsider, Request(CancelNextAttack, "nofight", 0), CancelNextAttackOK, CancelNextAttackFail);
                AssertSilent(outsider, Request(LeaveBattleField, "nofight"), BattleEnd);

                // A player who is not one of the sides may watch, but not steer.
                string position = StartFight(holder, robber);
                // An outsider may enter the field and gets the same init info as a side.
                outsider.Client.Send(Request(EnterBattleField, position));
                outsider.Client.Receive(InitBattleFeildInfo);
                AssertSilent(outsider, Request(ForcingAttack, position, 0), ForcingAttackCallback);
                AssertSilent(outsider, Request(ChooseMagic, position, 0), MagicChanged);
                // Unlike the other steering requests, cancelling is answered even to an outsider,
                // but with the fail reply.
                outsider.Client.Send(Request(CancelNextAttack, position, 0));
                OutStream os = outsider.Client.Receive(CancelNextAttackFail);
                Assert.Equal(position, os.ReadString());
                Assert.Equal(0, os.ReadInt());
                // The fail reply carries the position, the argument 0 and then 1.
                Assert.Equal(1, os.ReadInt());
                // The outsider leaves, and the fight between holder and robber is left to run on.
                outsider.Client.Send(Request(LeaveBattleField, position));
            }
        }
    }
}
