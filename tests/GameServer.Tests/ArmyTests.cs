using System;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// Army orders as a client sends them. Marches are made short (ConfigInfo.ArmyMoveAdjustValue)
    /// so that an army's whole course (out, arrival, back) runs within a test.
    /// </summary>
    [Collection("server")]
    public class ArmyTests : IDisposable
    {
        const int GetMainCityID = 969243328, SendMainCityID = 1833942211;
        const int GetArmyList = 352197286, SendArmyList = -1738523782, SendArmyInfo = -1297097292;
        const int Callback = -1518890347, CallbackOK = 663824631, CallbackFail = -1243382589;
        const int Spy = -1977919485, SpyOK = -763352347, SpyFail = -1220748478;
        const int Transit = -1226724791, TransitOK = 8583270, TransitFail = -1561939906;

        private readonly ServerFixture _server;
        private readonly int _moveAdjust;

        public ArmyTests(ServerFixture server)
        {
            _server = server;
            System.IO.StreamWriter dbg = new System.IO.StreamWriter("/tmp/army_test.log", true); dbg.AutoFlush = true; Console.SetOut(dbg); //DEBUG
            _moveAdjust = ConfigInfo.Instance.ArmyMoveAdjustValue;
            ConfigInfo.Instance.ArmyMoveAdjustValue = 30;
        }

        public void Dispose()
        {
            ConfigInfo.Instance.ArmyMoveAdjustValue = _moveAdjust;
        }

        private static MapPosInfo CityPos(TestPlayer p)
        {
            return EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID).Position;
        }

        /// <summary>
        /// A field beside the city (x + dx, y) on the map.
        /// </summary>
        private static MapPosInfo Beside(TestPlayer p, int dx)
        {
            MapPosInfo pos = CityPos(p);
            return new MapPosInfo(pos.X + (pos.X + dx < 40 ? dx : -dx), pos.Y);
        }

        private static InStream Request(int id, params int[] ints)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (int i in ints)
                ins.WriteInt(i);
            return ins;
        }

        private static PtArmyInfo ReadArmy(OutStream os)
        {
            PtArmyInfo army;
            PtArmyInfo.Read(os, out army);
            return army;
        }

        private static PtArmyList ArmyList(TestPlayer p, EnumArmyTask task)
        {
            InStream ins = new InStream();
            ins.WriteInt(GetArmyList);
            ins.WriteByte((byte)task);
            p.Client.Send(ins);
            OutStream os = p.Client.Receive(SendArmyList);
            Assert.Equal((byte)task, os.ReadByte());
            PtArmyList list;
            PtArmyList.Read(os, out list);
            return list;
        }

        /// <summary>
        /// Waits for the army info pushed when the army reaches the given status.
        /// </summary>
        private static PtArmyInfo WaitArmy(TestPlayer p, string armyID, EnumArmyStatus status)
        {
            while (true)
            {
                OutStream os = p.Client.Receive(SendArmyInfo);
                os.ReadByte();
                PtArmyInfo army = ReadArmy(os);
                if (army.ArmyID == armyID && army.Status == status)
                    return army;
            }
        }

        /// <summary>
        /// Asks for the list until the army is back home and gone from it.
        /// </summary>
        private static void WaitHome(TestPlayer p, string armyID)
        {
            DateTime until = DateTime.Now.AddSeconds(15);
            while (Array.Exists(ArmyList(p, EnumArmyTask.Idle).ToArray(), a => ((PtArmyInfo)a).ArmyID == armyID))
            {
                Assert.True(DateTime.Now < until, "the army did not come home");
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sends the request; returns the reader after the id of the OK reply, or fails with the
        /// Fail reply's code and message.
        /// </summary>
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

        [Fact]
        public void MainCityIDIsTheFirstCity()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                p.Client.Send(Request(GetMainCityID));
                Assert.Equal(p.CityID, p.Client.Receive(SendMainCityID).ReadInt());
            }
        }

        [Fact]
        public void SpyGoesOutAndItsCourseEnds()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ConfigInfo.Instance.ArmyMoveAdjustValue = 600;
                MapPosInfo target = Beside(p, 1);
                OutStream os = Expect(p, Request(Spy, p.CityID, target.X, target.Y), SpyOK, SpyFail);
                Assert.Equal(p.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Spy, army.Task);
                Assert.Equal(target.X, army.TargetPosX);

                PtArmyList list = ArmyList(p, EnumArmyTask.Spy);
                Assert.Single(list);
                Assert.Equal(army.ArmyID, ((PtArmyInfo)list[0]).ArmyID);

                // A scout of a city without a skirmisher barrack is caught at the target.
                WaitHome(p, army.ArmyID);
                Assert.Empty(ArmyList(p, EnumArmyTask.Spy));
            }
        }

        [Fact]
        public void SpyFromACityNotThePlayersFails()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                MapPosInfo target = Beside(p, 1);
                Assert.Equal(100, ExpectFail(p, Request(Spy, other.CityID, target.X, target.Y), SpyOK, SpyFail));
                Assert.Equal(102, ExpectFail(p, Request(Spy, p.CityID, 500, 500), SpyOK, SpyFail));
                Assert.Empty(ArmyList(p, EnumArmyTask.Spy));
            }
        }

        [Fact]
        public void CallbackTurnsAnArmyHome()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ConfigInfo.Instance.ArmyMoveAdjustValue = 300000;
                MapPosInfo target = Beside(p, 1);
                OutStream os = Expect(p, Request(Spy, p.CityID, target.X, target.Y), SpyOK, SpyFail);
                os.ReadInt();
                string armyID = ReadArmy(os).ArmyID;
                ConfigInfo.Instance.ArmyMoveAdjustValue = 30;

                InStream cb = new InStream();
                cb.WriteInt(Callback);
                cb.WriteString(armyID);
                os = Expect(p, cb, CallbackOK, CallbackFail);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(EnumArmyStatus.Return, ReadArmy(os).Status);
                WaitHome(p, armyID);

                cb = new InStream();
                cb.WriteInt(Callback);
                cb.WriteString(armyID);
                Assert.Equal(101, ExpectFail(p, cb, CallbackOK, CallbackFail));
            }
        }
    }
}
