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
        const int Occupy = 1978184257, OccupyOK = 577289684, OccupyFail = 1249460270;
        const int LookFor = -633916935, LookForOK = 2009071515, LookForFail = -311284749;
        const int AnnulLookFor = 1359195736, AnnulLookForOK = -1097116259, AnnulLookForFail = 1858454948;
        const int ExploreField = 992931544, ExploreFieldOK = 1999377241, ExploreFieldFail = -1620385711;
        const int AnnulExploreField = -2051054118, AnnulExploreFieldOK = -380476387, AnnulExploreFieldFail = 1977507205;
        const int Cultivate = 805546466, CultivateOK = -1027703905, CultivateFail = -2004740470;
        const int AnnulCultivate = 883933309, AnnulCultivateOK = 1501452360, AnnulCultivateFail = 804395704;
        const int AnnulAllGather = 399109036, AnnulAllGatherOK = 915839625, AnnulAllGatherFail = 1011073108;
        const int AllArmyBack = -1562170484, AllArmyBackOK = 630164884, AllArmyBackFail = 1592567123;
        const int AllExploreField = 1226178614, AllExploreFieldOK = -758005774, AllExploreFieldFail = 231571843;
        const int AllLookFor = 1077110018, AllLookForOK = -1693269762, AllLookForFail = 259953375;
        const int AllCultivate = 2038409548, AllCultivateOK = 411655602, AllCultivateFail = 1950683187;

        private readonly ServerFixture _server;
        private readonly int _moveAdjust;

        public ArmyTests(ServerFixture server)
        {
            _server = server;
            System.IO.StreamWriter dbg = new System.IO.StreamWriter("/tmp/army_test.log", true); dbg.AutoFlush = true; Console.SetOut(dbg); //DEBUG
            _moveAdjust = ConfigInfo.Instance.ArmyMoveAdjustValue;
            ConfigInfo.Instance.ArmyMoveAdjustValue = 1;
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
        /// The generals of an order: the emperor himself (the city's first general) leading
        /// soldiers of type 1.
        /// </summary>
        private static void WriteGenerals(InStream ins, TestPlayer p, int num)
        {
            PtArmyGeneralLeadList list = new PtArmyGeneralLeadList();
            PtArmyGeneralLeadInfo g = new PtArmyGeneralLeadInfo { GeneralName = "_" + p.EmperorName, GeneralShowName = "", SoldierID = 1, TakeNum = num, BlearNum = "" };
            list.Add(g);
            PtArmyGeneralLeadList.Write(ins, list);
        }

        /// <summary>
        /// Rob / occupy / revolt: city, target, generals, encampment time, speed-up.
        /// </summary>
        private static InStream GoWar(int id, TestPlayer p, MapPosInfo target, int num = 0)
        {
            InStream ins = Request(id, p.CityID, target.X, target.Y);
            WriteGenerals(ins, p, num);
            PtTimeSpend.Write(ins, new PtTimeSpend());
            ins.WriteBool(false);
            return ins;
        }

        /// <summary>
        /// Occupies the empty field beside the city and waits until the army stays there.
        /// </summary>
        private static PtArmyInfo OccupyField(TestPlayer p, MapPosInfo field)
        {
            OutStream os = Expect(p, GoWar(Occupy, p, field), OccupyOK, OccupyFail);
            Assert.Equal(p.CityID, os.ReadInt());
            PtArmyInfo army = ReadArmy(os);
            Assert.Equal(EnumArmyTask.Occupy, army.Task);
            return WaitArmy(p, army.ArmyID, EnumArmyStatus.Residence);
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
                ConfigInfo.Instance.ArmyMoveAdjustValue = 1;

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
        [Fact]
        public void OccupiedFieldGathersAndTheArmyComesBack()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo field = Beside(p, 1);
                PtArmyInfo army = OccupyField(p, field);
                int[] pos = { p.CityID, field.X, field.Y };

                Expect(p, Request(LookFor, p.CityID, field.X, field.Y, 1), LookForOK, LookForFail);
                Expect(p, Request(AnnulLookFor, pos), AnnulLookForOK, AnnulLookForFail);
                Expect(p, Request(ExploreField, p.CityID, field.X, field.Y, 4), ExploreFieldOK, ExploreFieldFail);
                Expect(p, Request(AnnulExploreField, pos), AnnulExploreFieldOK, AnnulExploreFieldFail);
                Expect(p, Request(Cultivate, p.CityID, field.X, field.Y, 8, 0), CultivateOK, CultivateFail);
                Expect(p, Request(AnnulCultivate, pos), AnnulCultivateOK, AnnulCultivateFail);
                Assert.Equal(102, ExpectFail(p, Request(AnnulCultivate, pos), AnnulCultivateOK, AnnulCultivateFail));

                Expect(p, Request(AllLookFor, 1), AllLookForOK, AllLookForFail);
                Expect(p, Request(AnnulAllGather), AnnulAllGatherOK, AnnulAllGatherFail);
                Expect(p, Request(AllExploreField, 1), AllExploreFieldOK, AllExploreFieldFail);
                Expect(p, Request(AnnulAllGather), AnnulAllGatherOK, AnnulAllGatherFail);
                Expect(p, Request(AllCultivate, 1), AllCultivateOK, AllCultivateFail);
                Expect(p, Request(AnnulAllGather), AnnulAllGatherOK, AnnulAllGatherFail);
                Assert.Equal(101, ExpectFail(p, Request(AllLookFor, 3), AllLookForOK, AllLookForFail));

                Expect(p, Request(AllArmyBack), AllArmyBackOK, AllArmyBackFail);
                WaitHome(p, army.ArmyID);
                Assert.Equal(102, ExpectFail(p, Request(AllArmyBack), AllArmyBackOK, AllArmyBackFail));
            }
        }
    }
}
