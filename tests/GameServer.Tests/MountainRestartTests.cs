using System;
using FengShenServer;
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
        const int BuZhouMountain = 622367864, BuZhouMountainOK = 264301234, BuZhouMountainFail = -136602291;
        const int Visit = 1309643388, VisitOK = -197388148, VisitFail = -669639357;
        const int Count = 1446689431, CountOK = 1971565201, CountFail = -471434482;
        const int Evacuate = -974659319, EvacuateOK = -1615054492, EvacuateFail = -1030037704;
        const int Mountain = 1;

        private static InStream Request(int id, params int[] ints)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (int i in ints)
                ins.WriteInt(i);
            return ins;
        }

        /// <summary>
        /// The emperor alone (the city's first general, no soldiers) goes up the mountain.
        /// </summary>
        private static string Climb(TestPlayer p)
        {
            InStream ins = Request(BuZhouMountain, p.CityID, Mountain);
            PtArmyGeneralLeadList list = new PtArmyGeneralLeadList();
            list.Add(new PtArmyGeneralLeadInfo { GeneralName = "_" + p.EmperorName, GeneralShowName = "", SoldierID = 1, TakeNum = 0, BlearNum = "" });
            PtArmyGeneralLeadList.Write(ins, list);
            PtTimeSpend.Write(ins, new PtTimeSpend());
            ins.WriteBool(false);
            ins.WriteInt(0);
            OutStream os = TestPlayers.Expect(p.Client, ins, BuZhouMountainOK, BuZhouMountainFail);
            os.ReadInt();
            os.ReadInt();
            PtArmyInfo army;
            PtArmyInfo.Read(os, out army);
            while (true)
            {
                os = p.Client.Receive(SendArmyInfo);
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
            OutStream os = TestPlayers.Expect(client, Request(Visit, Mountain), VisitOK, VisitFail);
            Assert.Equal(armyID, os.ReadString());
            PtMountainInfo mountain;
            PtMountainInfo.Read(os, out mountain);
            Assert.Equal(2, mountain.floorCnt);
            PtBuZhouMountainFloorInfo floor;
            PtBuZhouMountainFloorInfo.Read(os, out floor);
            return floor.FloorID;
        }

        [Fact]
        public void TheArmyOnTheMountainIsStillThereAfterARestart()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.CreateDatabase((Environment.GetEnvironmentVariable("GAMESERVER_DB") ?? "gameserver") + "_mountain");
            string loginName, armyID;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    armyID = Climb(p);
                    Assert.Equal(1, VisitFloor(p.Client, armyID));
                }
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                int cityID = TestPlayers.ReadCurrentCityID(client.Receive(TestPlayers.RefreshEmperorAndCityList));
                TestPlayers.Expect(client, Request(TestPlayers.EnterCityRequest, cityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail);

                Assert.Equal(1, VisitFloor(client, armyID));
                Assert.Equal(2, TestPlayers.Expect(client, Request(Count, Mountain), CountOK, CountFail).ReadInt());
                OutStream os = TestPlayers.Expect(client, Request(Evacuate, cityID, Mountain), EvacuateOK, EvacuateFail);
                Assert.Equal(Mountain, os.ReadInt());
                Assert.Equal(cityID, os.ReadInt());
                PtArmyInfo army;
                PtArmyInfo.Read(os, out army);
                Assert.Equal(armyID, army.ArmyID);
                Assert.Equal(EnumArmyStatus.Return, army.Status);
                client.Send(Request(Visit, Mountain));
                int id;
                os = client.Receive(out id, VisitOK, VisitFail);
                Assert.Equal(VisitFail, id);
                Assert.Equal(102, os.ReadInt());
                server.Stop();
            }
        }
    }
}
