/*
 * Drives the mountain through client messages against the shared in-collection server: going up,
 * staying, challenging floors, moving and evacuating. The constructor lowers ArmyMoveAdjustValue
 * to 1 so marches end quickly, and Dispose restores it; xUnit builds one instance per test, so the
 * change lasts for a single test. Climb gives soldiers, sends the order built by GoUp, checks the
 * accept reply and waits for the Residence push. VisitFloor and GotoWhenWon read the state,
 * polling where a fight must finish first. The failing cases are told apart by the error code in
 * the Fail reply: 100, 102, 103, 104 and 202 occur here.
 */
using System;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The BuZhou mountain (db/1E_mountain.sql: mountain 1, floors 1 and 2) as a client climbs it: an
    /// army goes up from the player's own city, stays on a floor, challenges its guards, moves between
    /// floors and is called back. Marches are made short (ConfigInfo.ArmyMoveAdjustValue).
    /// </summary>
    [Collection("server")]
    public class MountainTests : IDisposable
    {
        const int SendArmyInfo = -1297097292, AutoFight = -1232929963, GetArmyList = 352197286, SendArmyList = -1738523782;
        const int BuZhouMountain = 622367864, BuZhouMountainOK = 264301234, BuZhouMountainFail = -136602291;
        const int Visit = 1309643388, VisitOK = -197388148, VisitFail = -669639357;
        const int Count = 1446689431, CountOK = 1971565201, CountFail = -471434482;
        const int Goto = 822811275, GotoOK = -1073117640, GotoFail = 66442458;
        const int Challenge = -625147675, ChallengeOK = -1822455657, ChallengeFail = 235325213;
        const int Evacuate = -974659319, EvacuateOK = -1615054492, EvacuateFail = -1030037704;
        const int Mountain = 1;

        private readonly ServerFixture _server;
        /// <summary>
        /// Holds the configured march adjustment so Dispose can put it back after the test.
        /// </summary>
        private readonly int _moveAdjust;

        public MountainTests(ServerFixture server)
        {
            _server = server;
            _moveAdjust = ConfigInfo.Instance.ArmyMoveAdjustValue;
            // With the value at 1, the marches up and home end within the polling limits the tests
            // use.
            ConfigInfo.Instance.ArmyMoveAdjustValue = 1;
        }

        public void Dispose()
        {
            ConfigInfo.Instance.ArmyMoveAdjustValue = _moveAdjust;
        }

        private static InStream Floor(int id, int floor)
        {
            InStream ins = TestPlayers.Request(id, Mountain);
            ins.WriteByte((byte)floor);
            return ins;
        }

        /// <summary>
        /// The order that sends the emperor (the city's first general) with soldiers of type 1.
        /// </summary>
        private static InStream GoUp(TestPlayer p, int cityID, int num, int type = 0)
        {
            // Any city ID can be passed, so a test can order a climb from another player's city.
            InStream ins = TestPlayers.Request(BuZhouMountain, cityID, Mountain);
            PtArmyGeneralLeadList list = new PtArmyGeneralLeadList();
            list.Add(new PtArmyGeneralLeadInfo { GeneralName = "_" + p.EmperorName, GeneralShowName = "", SoldierID = 1, TakeNum = num, BlearNum = "" });
            PtArmyGeneralLeadList.Write(ins, list);
            PtTimeSpend.Write(ins, new PtTimeSpend());
            ins.WriteBool(false);
            // The climb type is the last int of the order; OneArmyClimbsFloorByFloor passes 2 and
            // reads it back on the server.
            ins.WriteInt(type);
            return ins;
        }

        private static OutStream Expect(TestPlayer p, InStream request, int ok, int fail)
        {
            return TestPlayers.Expect(p.Client, request, ok, fail);
        }

        private static int ExpectFail(TestPlayer p, InStream request, int ok, int fail)
        {
            p.Client.Send(request);
            int id;
            OutStream os = p.Client.Receive(out id, ok, fail);
            Assert.Equal(fail, id);
            return os.ReadInt();
        }

        /// <summary>
        /// Waits for the army info pushed when the army reaches one of the given statuses.
        /// </summary>
        private static PtArmyInfo WaitArmy(TestPlayer p, string armyID, params EnumArmyStatus[] statuses)
        {
            // Reads SendArmyInfo pushes until one is for this army with one of the given statuses.
            // Earlier pushes are consumed and lost, and there is no time limit of its own.
            while (true)
            {
                OutStream os = p.Client.Receive(SendArmyInfo);
                os.ReadByte();
                PtArmyInfo army;
                PtArmyInfo.Read(os, out army);
                if (army.ArmyID == armyID && Array.IndexOf(statuses, army.Status) >= 0)
                    return army;
            }
        }

        /// <summary>
        /// Sends the army up and waits until it stays on the mountain; returns its ID.
        /// </summary>
        private static string Climb(TestPlayer p, int num, int type = 0)
        {
            // The soldiers are added to the city first; without them the order is refused with
            // 202.
            ServerFixture.GiveSoldiers(p, num);
            OutStream os = Expect(p, GoUp(p, p.CityID, num, type), BuZhouMountainOK, BuZhouMountainFail);
            // The accept reply is laid out as city ID, mountain ID, the army in GoUpTo, two ints
            // that are skipped, and an int asserted to be 2.
            Assert.Equal(p.CityID, os.ReadInt());
            Assert.Equal(Mountain, os.ReadInt());
            PtArmyInfo army;
            PtArmyInfo.Read(os, out army);
            Assert.Equal(EnumArmyStatus.GoUpTo, army.Status);
            os.ReadInt();
            os.ReadInt();
            Assert.Equal(2, os.ReadInt());
            WaitArmy(p, army.ArmyID, EnumArmyStatus.Residence);
            return army.ArmyID;
        }

        private static PtBuZhouMountainFloorInfo VisitFloor(TestPlayer p, string armyID)
        {
            OutStream os = Expect(p, TestPlayers.Request(Visit, Mountain), VisitOK, VisitFail);
            Assert.Equal(armyID, os.ReadString());
            PtMountainInfo mountain;
            PtMountainInfo.Read(os, out mountain);
            // The mountain ID and the floor count are checked before the floor the army stays on
            // is returned.
            Assert.Equal(Mountain, mountain.mountainID);
            Assert.Equal(2, mountain.floorCnt);
            PtBuZhouMountainFloorInfo floor;
            PtBuZhouMountainFloorInfo.Read(os, out floor);
            return floor;
        }

        /// <summary>
        /// Asks to go to the floor until the fight below it is over (refused while fighting).
        /// </summary>
        private static OutStream GotoWhenWon(TestPlayer p, int floor)
        {
            // Goto is refused while the fight below the floor runs, so it is resent every 100 ms
            // for up to 15 s. The OK reply is returned positioned at the army ID.
            DateTime until = DateTime.Now.AddSeconds(15);
            while (true)
            {
                p.Client.Send(Floor(Goto, floor));
                int id;
                OutStream os = p.Client.Receive(out id, GotoOK, GotoFail);
                if (id == GotoOK)
                    return os;
                Assert.True(DateTime.Now < until, "the floor below was not won");
                System.Threading.Thread.Sleep(100);
            }
        }

        [Fact]
        public void AnArmyClimbsTheMountainFromItsCityAndComesBack()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string armyID = Climb(p, 100);

                OutStream os = Expect(p, TestPlayers.Request(Count, Mountain), CountOK, CountFail);
                // The Count reply holds the floor count, then the cost, which must equal
                // buZhouMountainUseMoney from the config.
                Assert.Equal(2, os.ReadInt());
                Assert.Equal(ConfigInfo.Instance.buZhouMountainUseMoney, os.ReadInt());

                Assert.Equal(1, VisitFloor(p, armyID).FloorID);

                // The Challenge reply echoes the mountain ID, the floor as a byte, and the army
                // ID.
                os = Expect(p, Floor(Challenge, 1), ChallengeOK, ChallengeFail);
                Assert.Equal(Mountain, os.ReadInt());
                Assert.Equal(1, os.ReadByte());
                Assert.Equal(armyID, os.ReadString());
                // Nobody steers the fight: it runs on by its timers. Floor 1 won, the army, staying
                // on the mountain again, may go up to floor 2.
                p.Client.Send(TestPlayers.Request(AutoFight));
                os = GotoWhenWon(p, 2);
                Assert.Equal(armyID, os.ReadString());
                PtBuZhouMountainFloorInfo floor;
                PtBuZhouMountainFloorInfo.Read(os, out floor);
                Assert.Equal(2, floor.FloorID);
                Assert.Equal(2, VisitFloor(p, armyID).FloorID);

                // Evacuating from floor 2 is accepted, and the army is sent home with status
                // Return.
                os = Expect(p, TestPlayers.Request(Evacuate, p.CityID, Mountain), EvacuateOK, EvacuateFail);
                Assert.Equal(Mountain, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                PtArmyInfo army;
                PtArmyInfo.Read(os, out army);
                Assert.Equal(armyID, army.ArmyID);
                Assert.Equal(EnumArmyStatus.Return, army.Status);
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(Visit, Mountain), VisitOK, VisitFail));
            }
        }

        [Fact]
        public void ALostFloorFightSendsTheArmyHome()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A single soldier is sent so that the floor 1 fight is lost.
                string armyID = Climb(p, 1);
                Expect(p, Floor(Challenge, 1), ChallengeOK, ChallengeFail);
                p.Client.Send(TestPlayers.Request(AutoFight));
                DateTime until = DateTime.Now.AddSeconds(15);
                // Polls every 100 ms, for up to 15 s, until the army is no longer in the list
                // IsOut asks for.
                while (IsOut(p, armyID))
                {
                    Assert.True(DateTime.Now < until, "the army did not come home");
                    System.Threading.Thread.Sleep(100);
                }
                // The climb is over: the mountain is climbed again from floor 1 by a new army.
                Assert.Equal(103, ExpectFail(p, TestPlayers.Request(Visit, Mountain), VisitOK, VisitFail));
                Assert.NotEqual(armyID, Climb(p, 100));
            }
        }

        [Fact]
        public void AFloorFightSettlesWhileThePlayerIsAway()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Climb(p, 100);
                Expect(p, Floor(Challenge, 1), ChallengeOK, ChallengeFail);
                // Away before the fight is joined: it is fought when its first ready phase (30 s)
                // runs out, with the player offline.
                p.Client.Send(TestPlayers.Request(TestPlayers.LogoutRequest));
                // 32 s is past the 30 s ready phase, so the fight runs while no client is signed
                // in.
                System.Threading.Thread.Sleep(32000);
                p.Client.Dispose();
                // The old connection is dropped and a new one signs in and enters the city before
                // the mountain requests.
                p.Client = _server.Connect();
                TestPlayers.Expect(p.Client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                TestPlayers.Expect(p.Client, TestPlayers.Request(TestPlayers.EnterCityRequest, p.CityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail);
                // Floor 2 opens only once floor 1 is won, so this succeeding shows the fight was
                // settled during the absence.
                GotoWhenWon(p, 2);
                // Settled to the end: the fight left its campaign report.
                Assert.NotEmpty(ReportTests.Page(p, ((int)EnumReportType.CampaignLog).ToString()));
            }
        }

        private static bool IsOut(TestPlayer p, string armyID)
        {
            // Asks for the army list filtered by the Idle task and reports whether the army is in
            // it. The reply starts with a byte that is skipped.
            InStream ins = new InStream();
            ins.WriteInt(GetArmyList);
            ins.WriteByte((byte)EnumArmyTask.Idle);
            p.Client.Send(ins);
            OutStream os = p.Client.Receive(SendArmyList);
            os.ReadByte();
            PtArmyList list;
            PtArmyList.Read(os, out list);
            return Array.Exists(list.ToArray(), a => ((PtArmyInfo)a).ArmyID == armyID);
        }

        [Fact]
        public void WithoutAnArmyOnTheMountainOnlyTheCountIsAnswered()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // With no army on the mountain, Count still answers 2 floors. Visit, Goto and
                // Challenge get 102, and Evacuate gets 103.
                OutStream os = Expect(p, TestPlayers.Request(Count, Mountain), CountOK, CountFail);
                Assert.Equal(2, os.ReadInt());
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(Visit, Mountain), VisitOK, VisitFail));
                Assert.Equal(102, ExpectFail(p, Floor(Goto, 1), GotoOK, GotoFail));
                Assert.Equal(102, ExpectFail(p, Floor(Challenge, 1), ChallengeOK, ChallengeFail));
                Assert.Equal(103, ExpectFail(p, TestPlayers.Request(Evacuate, p.CityID, Mountain), EvacuateOK, EvacuateFail));
            }
        }

        [Fact]
        public void TheArmyGoesUpOnlyFromTheOwnCityWithSoldiersItHas()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                // Ordering a climb from another player's city is refused with 100 before any
                // soldier check.
                Assert.Equal(100, ExpectFail(p, GoUp(p, other.CityID, 10), BuZhouMountainOK, BuZhouMountainFail));
                // No soldiers in the city yet.
                Assert.Equal(202, ExpectFail(p, GoUp(p, p.CityID, 10), BuZhouMountainOK, BuZhouMountainFail));
                // The refused orders left no army on the mountain.
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(Visit, Mountain), VisitOK, VisitFail));
            }
        }

        [Fact]
        public void OneArmyClimbsFloorByFloor()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Type 2: the floor fights of this climb yield equipment.
                string armyID = Climb(p, 100, 2);
                int type = -1;
                // The climb type is read inside the server from the player object.
                ServerFixture.OnServer(delegate { type = PlayerManager.Instance.GetPlayer(p.UserID).buzhoushanXiuLianType; });
                Assert.Equal(2, type);
                ServerFixture.GiveSoldiers(p, 10);
                // A second climb is refused with 103 while an army stays on the mountain, even
                // with soldiers in the city.
                Assert.Equal(103, ExpectFail(p, GoUp(p, p.CityID, 10), BuZhouMountainOK, BuZhouMountainFail));
                // Floor 2 is reached only after floor 1 is won; only the floor the army stays on is challenged.
                Assert.Equal(104, ExpectFail(p, Floor(Goto, 2), GotoOK, GotoFail));
                Assert.Equal(104, ExpectFail(p, Floor(Goto, 3), GotoOK, GotoFail));
                Assert.Equal(104, ExpectFail(p, Floor(Challenge, 2), ChallengeOK, ChallengeFail));
                Assert.Equal(1, VisitFloor(p, armyID).FloorID);
                // A city ID the player does not own gets 100 for Evacuate, as it does for going
                // up.
                Assert.Equal(100, ExpectFail(p, TestPlayers.Request(Evacuate, p.CityID + 100000, Mountain), EvacuateOK, EvacuateFail));
            }
        }
    }
}
