using System;
using System.Threading;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The world deals the server runs by itself (the guards made at start-up, the elite-field
    /// refresh), seen by a client of a server process on its own database.
    /// </summary>
    public class WorldDealsTests
    {
        private const int MapData = 1965829535, MapDataDone = 555128212;
        private const int SendArmyInfo = -1297097292;
        private const int ExploreElflandByPos = -1363905977, ExploreElflandOK = -1604180194, ExploreElflandByPosFail = 2047410285;
        private const int VisitElfland = 1999093063, VisitElflandOK = 1727390587, VisitElflandFail = -1659664842;

        /// <summary>
        /// The elite-field troops the map shows on the field at (x, y).
        /// </summary>
        private static int AdvFieldPopulation(TestClient client, int x, int y)
        {
            client.Send(TestPlayers.Request(MapData, x, y));
            OutStream os = client.Receive(MapDataDone);
            os.ReadInt();
            os.ReadInt();
            PtMapFieldList fields;
            PtMapFieldList.Read(os, out fields);
            foreach (PtMapFieldInfo field in fields)
            {
                if (field.PosX == x && field.PosY == y)
                    return field.AdvFieldPopulation;
            }
            throw new Exception("no field at " + x + "*" + y);
        }

        /// <summary>
        /// An elite field that lost troops in a fight (3 of its guard's 10 left, last refreshed
        /// yesterday) keeps them until the configured refresh hour (AdvFieldRefreshTime); from
        /// that hour the guard is restored, and the refresh is saved.
        /// </summary>
        [Fact]
        public void AnEliteFieldIsRefreshedFromItsHourOn()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_dealsadv");
            ServerProcess.Sql(database, string.Format("insert into advfieldinfo(AdvFieldID, PosX, PosY, AdvFieldName, Area, LastRefreshTime) values (1, 5, 8, 'Elite', '1', '{0:yyyy-MM-dd HH:mm:ss}'); " +
                "insert into advfieldgeneralinfo(AdvFieldID, GeneralName, LeadSoldierID, LeadSoldierNum, LeftSoldierNum) values (1, 'MountainGuard', 1, 10, 3)", DateTime.Now.AddDays(-1)));
            if (DateTime.Now.Minute == 59)   // the next hour must not come within the first run
                Thread.Sleep(TimeSpan.FromSeconds(65 - DateTime.Now.Second));
            int hour = DateTime.Now.Hour;
            using (ServerProcess server = new ServerProcess(port, database, "<AdvFieldRefreshTime>" + (hour + 1) + "</AdvFieldRefreshTime>"))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    Thread.Sleep(2000);   // past the first minute check
                    Assert.Equal(3, AdvFieldPopulation(p.Client, 5, 8));   // Swordsmen: population 1
                }
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database, "<AdvFieldRefreshTime>" + hour + "</AdvFieldRefreshTime>"))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                    Assert.Equal(10, AdvFieldPopulation(p.Client, 5, 8));
                Assert.Equal(0, server.Stop());
            }
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + "\t-1", ServerProcess.Sql(database, "select date(LastRefreshTime), LeftSoldierNum from advfieldinfo join advfieldgeneralinfo using (AdvFieldID)"));
        }

        /// <summary>
        /// The guards of an elfland floor are made at start-up from the floor's settings (2 to 2
        /// generals of level 1); an explorer visiting the floor sees them.
        /// </summary>
        [Fact]
        public void AnElflandFloorIsGuardedFromTheStart()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_dealself");
            ServerProcess.Sql(database, "update elflandfloorinfo set GeneralMinNum = 2, GeneralMaxNum = 2 where ElflandID = 1 and FloorID = 1");
            using (ServerProcess server = new ServerProcess(port, database, "<ArmyMoveAdjustValue>1</ArmyMoveAdjustValue>"))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    InStream ins = TestPlayers.Request(ExploreElflandByPos, p.CityID, 10, 31);
                    PtArmyGeneralLeadList generals = new PtArmyGeneralLeadList();
                    generals.Add(new PtArmyGeneralLeadInfo { GeneralName = "_" + p.EmperorName, GeneralShowName = "", SoldierID = 1, TakeNum = 0, BlearNum = "" });
                    PtArmyGeneralLeadList.Write(ins, generals);
                    PtTimeSpend.Write(ins, new PtTimeSpend());
                    ins.WriteBool(false);
                    OutStream os = TestPlayers.Expect(p.Client, ins, ExploreElflandOK, ExploreElflandByPosFail);
                    os.ReadInt();
                    os.ReadInt();
                    PtArmyInfo army;
                    PtArmyInfo.Read(os, out army);
                    do
                    {
                        os = p.Client.Receive(SendArmyInfo);
                        os.ReadByte();
                        PtArmyInfo.Read(os, out army);
                    }
                    while (army.Status != EnumArmyStatus.Residence);

                    os = TestPlayers.Expect(p.Client, TestPlayers.Request(VisitElfland, 1), VisitElflandOK, VisitElflandFail);
                    os.ReadString();
                    PtElflandInfo elfland;
                    PtElflandInfo.Read(os, out elfland);
                    PtElflandFloorInfo floor;
                    PtElflandFloorInfo.Read(os, out floor);
                    Assert.Equal(2, floor.GeneralList.Count);
                    foreach (PtGeneralInfo general in floor.GeneralList)
                        Assert.Equal(1, general.Level);
                }
                Assert.Equal(0, server.Stop());
            }
        }
    }
}
