/*
 * Runs the game server as a separate process on a database of its own, stops it, and starts it
 * again on the same port and database, to check that the mountain state is read back. The first
 * test climbs with no soldiers, restarts, then finds the same army on floor 1, evacuates it and
 * sees Visit refused. The second test writes 100 soldiers of type 1 into the stopped database,
 * climbs, wins floor 1, restarts, and checks that floor 2 is open while the army still stays on
 * floor 1. Each helper reads reply fields in the order the server writes them, so a skipped or
 * extra Read misaligns every field after it.
 */
using System;
using FengShenServer;
using MySqlConnector;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The BuZhou mountain across a restart (a server process on a database of its own): the army that
    /// stays on the mountain keeps its player's copy of the mountain and the floors it reached.
    /// </summary>
    public class MountainRestartTests
    {
        const int SendArmyInfo = -1297097292;
        /// <summary>
        /// Each request ID is listed with its OK and Fail reply IDs; Expect and ExpectFail wait for
        /// whichever of the pair arrives first.
        /// </summary>
        const int BuZhouMountain = 622367864, BuZhouMountainOK = 264301234, BuZhouMountainFail = -136602291;
        const int Visit = 1309643388, VisitOK = -197388148, VisitFail = -669639357;
        const int Count = 1446689431, CountOK = 1971565201, CountFail = -471434482;
        const int Evacuate = -974659319, EvacuateOK = -1615054492, EvacuateFail = -1030037704;
        const int Goto = 822811275, GotoOK = -1073117640, GotoFail = 66442458, AutoFight = -1232929963;
        const int Challenge = -625147675, ChallengeOK = -1822455657, ChallengeFail = 235325213;
        /// <summary>
        /// Mountain ID sent in every mountain request; the test database holds mountain 1 with two
        /// floors.
        /// </summary>
        const int Mountain = 1;

        private static InStream Floor(int id, int floor)
        {
            // The floor is written as a single byte after the mountain ID, so a floor number above
            // 255 would be cut to its low byte.
            InStream ins = TestPlayers.Request(id, Mountain);
            ins.WriteByte((byte)floor);
            return ins;
        }

        /// <summary>
        /// The emperor (the city's first general) goes up the mountain with soldiers of type 1 and stays there.
        /// </summary>
        private static string Climb(TestClient client, int cityID, string emperorName, int num)
        {
            InStream ins = TestPlayers.Request(BuZhouMountain, cityID, Mountain);
            PtArmyGeneralLeadList list = new PtArmyGeneralLeadList();
            // The general is named by the emperor's name with a leading underscore and leads
            // TakeNum soldiers of type 1; the first test passes 0, so the emperor goes alone.
            list.Add(new PtArmyGeneralLeadInfo { GeneralName = "_" + emperorName, GeneralShowName = "", SoldierID = 1, TakeNum = num, BlearNum = "" });
            PtArmyGeneralLeadList.Write(ins, list);
            PtTimeSpend.Write(ins, new PtTimeSpend());
            ins.WriteBool(false);
            // This last int is the climb type, the slot MountainTests fills from its type
            // argument; 0 here.
            ins.WriteInt(0);
            OutStream os = TestPlayers.Expect(client, ins, BuZhouMountainOK, BuZhouMountainFail);
            // The two leading ints are skipped; MountainTests checks them as the city ID and the
            // mountain ID.
            os.ReadInt();
            os.ReadInt();
            PtArmyInfo army;
            PtArmyInfo.Read(os, out army);
            // The accept reply only starts the march, so this loop reads SendArmyInfo pushes until
            // this army reports Residence. Pushes for other armies or other statuses are dropped,
            // and the loop has no time limit of its own.
            while (true)
            {
                os = client.Receive(SendArmyInfo);
                // A leading byte comes before the army info in every SendArmyInfo push.
                os.ReadByte();
                PtArmyInfo pushed;
                PtArmyInfo.Read(os, out pushed);
                if (pushed.ArmyID == army.ArmyID && pushed.Status == EnumArmyStatus.Residence)
                    return army.ArmyID;
            }
        }

        /// <summary>
        /// Visits the mountain: the army on it and the floor it stays on.
        /// </summary>
        private static int VisitFloor(TestClient client, string armyID)
        {
            // The Visit reply holds the ID of the army on the mountain, then the mountain info,
            // then the floor the army stays on.
            OutStream os = TestPlayers.Expect(client, TestPlayers.Request(Visit, Mountain), VisitOK, VisitFail);
            Assert.Equal(armyID, os.ReadString());
            PtMountainInfo mountain;
            PtMountainInfo.Read(os, out mountain);
            Assert.Equal(2, mountain.floorCnt);
            PtBuZhouMountainFloorInfo floor;
            PtBuZhouMountainFloorInfo.Read(os, out floor);
            return floor.FloorID;
        }

        /// <summary>
        /// The player, signed in again on a new server, in his city; returns the city ID.
        /// </summary>
        private static int Enter(TestClient client, string loginName)
        {
            TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
            // The city ID comes from the RefreshEmperorAndCityList push sent after login, because
            // the new process may not match the city the test remembers. The city is entered
            // before any mountain request.
            int cityID = TestPlayers.ReadCurrentCityID(client.Receive(TestPlayers.RefreshEmperorAndCityList));
            TestPlayers.Expect(client, TestPlayers.Request(TestPlayers.EnterCityRequest, cityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail);
            return cityID;
        }

        /// <summary>
        /// Waits for either reply, fails the test unless it is the Fail reply, and returns that
        /// reply's first int as the error code (for example 102 when no army is on the mountain).
        /// </summary>
        private static int ExpectFail(TestClient client, InStream request, int ok, int fail)
        {
            client.Send(request);
            int id;
            OutStream os = client.Receive(out id, ok, fail);
            Assert.Equal(fail, id);
            return os.ReadInt();
        }

        [Fact]
        public void TheArmyOnTheMountainIsStillThereAfterARestart()
        {
            // One port and one database are used for both server runs, so the second process reads
            // what the first one saved.
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_mountain");
            string loginName, armyID;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    armyID = Climb(p.Client, p.CityID, p.EmperorName, 0);
                    Assert.Equal(1, VisitFloor(p.Client, armyID));
                }
                // Stop must return 0 before the second process is started on the same database.
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                int cityID = Enter(client, loginName);
                Assert.Equal(1, VisitFloor(client, armyID));
                // The first int of the Count reply is the number of floors, 2 for this mountain.
                Assert.Equal(2, TestPlayers.Expect(client, TestPlayers.Request(Count, Mountain), CountOK, CountFail).ReadInt());
                // The Evacuate reply echoes the mountain and the city, then gives the army, now
                // marching home with status Return.
                OutStream os = TestPlayers.Expect(client, TestPlayers.Request(Evacuate, cityID, Mountain), EvacuateOK, EvacuateFail);
                Assert.Equal(Mountain, os.ReadInt());
                Assert.Equal(cityID, os.ReadInt());
                PtArmyInfo army;
                PtArmyInfo.Read(os, out army);
                Assert.Equal(armyID, army.ArmyID);
                Assert.Equal(EnumArmyStatus.Return, army.Status);
                // Once the army has left, Visit gets 102, the same code as when no army ever
                // climbed.
                Assert.Equal(102, ExpectFail(client, TestPlayers.Request(Visit, Mountain), VisitOK, VisitFail));
                server.Stop();
            }
        }

        [Fact]
        public void TheFloorsWonAreRememberedAfterARestart()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_mountain2");
            string loginName, emperorName, armyID;
            int cityID;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    emperorName = p.EmperorName;
                    cityID = p.CityID;
                }
                Assert.Equal(0, server.Stop());
            }
            // Soldiers of type 1 in the city, as training them would leave them.
            using (MySqlConnection c = new MySqlConnection("Server=127.0.0.1;Port=3306;User ID=gameserver;Password=gameserver;Database=" + database))
            {
                c.Open();
                // The row is inserted while no server runs, so the next start finds 100 soldiers,
                // enough for the climb of 100 below.
                MySqlCommand cmd = new MySqlCommand("INSERT INTO citysoldierinfo (CityID, SoldierID, Num) VALUES (@p0, 1, 100)", c);
                cmd.Parameters.AddWithValue("@p0", cityID);
                cmd.ExecuteNonQuery();
            }
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestClient client = server.Connect())
                {
                    Enter(client, loginName);
                    armyID = Climb(client, cityID, emperorName, 100);
                    TestPlayers.Expect(client, Floor(Challenge, 1), ChallengeOK, ChallengeFail);
                    client.Send(TestPlayers.Request(AutoFight));
                    // Floor 1 is won when the army may go up to floor 2.
                    DateTime until = DateTime.Now.AddSeconds(15);
                    while (true)
                    {
                        client.Send(Floor(Goto, 2));
                        int id;
                        client.Receive(out id, GotoOK, GotoFail);
                        if (id == GotoOK)
                            break;
                        Assert.True(DateTime.Now < until, "floor 1 was not won");
                        System.Threading.Thread.Sleep(100);
                    }
                }
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                Enter(client, loginName);
                // The army stays on the floor it last fought on; floor 1 is still won, so floor 2 is open.
                Assert.Equal(1, VisitFloor(client, armyID));
                // The army stays on floor 1, so challenging floor 2 gets 104: only the floor the
                // army stays on can be challenged.
                Assert.Equal(104, ExpectFail(client, Floor(Challenge, 2), ChallengeOK, ChallengeFail));
                // The Goto reply starts with the ID of the army that moved.
                Assert.Equal(armyID, TestPlayers.Expect(client, Floor(Goto, 2), GotoOK, GotoFail).ReadString());
                Assert.Equal(2, VisitFloor(client, armyID));
                server.Stop();
            }
        }
    }
}
