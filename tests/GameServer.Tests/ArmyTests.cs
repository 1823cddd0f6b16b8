/*
 * Tests army orders end to end, as a client sends them. Each test makes players through
 * TestPlayers and builds requests with TestPlayers.Request, adding payloads from the helpers here
 * (generals, carried resources, encampment time, speed-up flag). It then checks either the OK
 * reply's fields or the code that begins the Fail reply. Helpers find free map fields by probing
 * around a city, and read pushed army info until an army reaches a status. They also poll the army
 * list until an army has left it. The constructor shortens marches by setting ArmyMoveAdjustValue
 * to 1, and Dispose puts the saved value back. ServerFixture.OnServer changes server state
 * directly when the wire offers no way to set it up.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Message ids: a request writes one as its first int, and replies are matched by them.
        /// Most orders come as a triple of request, OK reply and Fail reply, and Expect and
        /// ExpectFail take the last two. These values must equal the ones the server uses; nothing
        /// here derives them.
        /// </summary>
        const int GetMainCityID = 969243328, SendMainCityID = 1833942211;
        const int GetArmyList = 352197286, SendArmyList = -1738523782, SendArmyInfo = -1297097292;
        /// <summary>
        /// FairyLandArmyInfo is an extra push checked after calling back an army that stays in an
        /// elfland.
        /// </summary>
        const int Callback = -1518890347, CallbackOK = 663824631, CallbackFail = -1243382589, FairyLandArmyInfo = -704084579;
        const int Spy = -1977919485, SpyOK = -763352347, SpyFail = -1220748478;
        const int Transit = -1226724791, TransitOK = 8583270, TransitFail = -1561939906;
        const int Dispatch = -626199920, DispatchOK = -117583459, DispatchFail = -334652400;
        const int Translate = 1409700922, TranslateOK = -101416252, TranslateFail = -1854271785;
        const int Rob = 403004076, RobOK = -87132451, RobFail = -360556682;
        const int Revolt = 149661918, RevoltOK = -1429872314, RevoltFail = 1245931596;
        /// <summary>
        /// AutoFight has no reply id here: tests send it and then wait on army pushes or on the
        /// army list, never on an answer to it.
        /// </summary>
        const int AutoFight = -1232929963;
        const int BuildCity = 1704981082, BuildCityOK = -1185919423, BuildCityFail = 970515339;
        /// <summary>
        /// SelFrozenCity is answered with OccupyOK or OccupyFail. NeedSelFrozenCity is what arrives
        /// in place of OccupyOK when an occupy order has to wait for the player to pick a city to
        /// freeze.
        /// </summary>
        const int SelFrozenCity = 1753443469, NeedSelFrozenCity = 1767308975;
        const int HotelGenerals = 1738284443, HotelGeneralsOK = 1783653798, HotelGeneralsFail = -1768018816;
        const int RecruitInHotel = -1402731919, RecruitInHotelOK = 2049109930, RecruitInHotelFail = -1997266596;
        const int Repatriate = -1383653420, RepatriateOK = 526846007, RepatriateFail = 696120886;
        const int BuZhouMountain = 622367864, BuZhouMountainOK = 264301234, BuZhouMountainFail = -136602291;
        const int VisitBuZhouMountain = 1309643388, VisitBuZhouMountainOK = -197388148, VisitBuZhouMountainFail = -669639357;
        const int VisitBuZhouMountainCount = 1446689431, BuZhouMountainCountOK = 1971565201, BuZhouMountainCountFail = -471434482;
        const int GotoBuZhouMountainFloor = 822811275, GotoBuZhouMountainFloorOK = -1073117640, GotoBuZhouMountainFloorFail = 66442458;
        const int ChallengeBuZhouMountainFloor = -625147675, ChallengeBuZhouMountainFloorOK = -1822455657, ChallengeBuZhouMountainFloorFail = 235325213;
        const int BuZhouMountainEvacuate = -974659319, BuZhouMountainEvacuateOK = -1615054492, BuZhouMountainEvacuateFail = -1030037704;
        /// <summary>
        /// ExploreElflandByPos has a Fail id of its own but shares ExploreElflandOK with
        /// ExploreElfland.
        /// </summary>
        const int ExploreElfland = -915435565, ExploreElflandByPos = -1363905977, ExploreElflandOK = -1604180194, ExploreElflandFail = -2138257598, ExploreElflandByPosFail = 2047410285;
        const int VisitElfland = 1999093063, VisitElflandByMainPos = -1161755141, VisitElflandOK = 1727390587, VisitElflandFail = -1659664842;
        const int GotoElflandFloor = -674796731, GotoElflandFloorOK = -79316380, GotoElflandFloorFail = 1591888799;
        /// <summary>
        /// ChallengeElflandByMainPos shares both reply ids with ChallengeElflandFloor, as
        /// VisitElflandByMainPos does with VisitElfland.
        /// </summary>
        const int ChallengeElflandFloor = -397955662, ChallengeElflandByMainPos = -1054591624, ChallengeElflandFloorOK = 482538570, ChallengeElflandFloorFail = 1568280696;
        const int ElflandEvacuate = -31377277, ElflandEvacuateOK = 53380938, ElflandEvacuateFail = 1853000400;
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
        const int GiveupCity = 578879188, GiveupCityOK = 259955110, GiveupCityFail = -247697821;
        const int ChangeEmperorName = 449557001, ChangeEmperorNameOK = 1411788548, ChangeEmperorNameFail = 1623810871;

        private readonly ServerFixture _server;
        /// <summary>
        /// The ArmyMoveAdjustValue in force before this test, saved so Dispose can restore it.
        /// </summary>
        private readonly int _moveAdjust;

        /// <summary>
        /// xUnit builds a new instance for each test, so the save and override below run before
        /// every test in the class.
        /// </summary>
        public ArmyTests(ServerFixture server)
        {
            _server = server;
            _moveAdjust = ConfigInfo.Instance.ArmyMoveAdjustValue;
            // A value of 1 keeps each march short enough for an army's whole course to finish
            // inside the waits of WaitHome.
            ConfigInfo.Instance.ArmyMoveAdjustValue = 1;
        }

        public void Dispose()
        {
            // Restores the saved value even when a test set another one midway
            // (SpyGoesOutAndItsCourseEnds, CallbackTurnsAnArmyHome).
            ConfigInfo.Instance.ArmyMoveAdjustValue = _moveAdjust;
        }

        private static MapPosInfo CityPos(TestPlayer p)
        {
            // Reads the in-process server state directly, not over the wire. The player's emperor
            // and city must already exist there.
            return EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID).Position;
        }

        /// <summary>
        /// A free flat field: no owner, city, elfland, point or mountain.
        /// </summary>
        private static bool IsFree(MapFieldInfo f)
        {
            // A null field counts as not free, so the caller can probe positions without checking
            // them first.
            return f != null && f.FieldType == EnumMapFieldType.Flat && f.OwnerID == 0 && !f.HasBuildCity && f.ElflandID == 0 && f.PointID == 0 && !f.bMountain;
        }

        /// <summary>
        /// The n-th nearest free flat field around home (no owner, city, elfland, point or mountain).
        /// </summary>
        private static MapPosInfo FreeField(MapPosInfo home, int n = 0)
        {
            // Probes only the four points straight out along the axes at each distance d (+X, -X,
            // +Y, -Y, in that order); fields on diagonals are never chosen. Example, n = 0: at d =
            // 1, if only (X-1,Y) and (X,Y+1) are free, both are added and (X-1,Y) is returned.
            List<MapPosInfo> free = new List<MapPosInfo>();
            // The loop stops after the first distance at which the list holds more than n entries;
            // that distance can add several fields at once. free[n] is then the n-th in the order
            // they were found.
            for (int d = 1; free.Count <= n; d++)
                foreach (MapPosInfo pos in new MapPosInfo[] { new MapPosInfo(home.X + d, home.Y), new MapPosInfo(home.X - d, home.Y), new MapPosInfo(home.X, home.Y + d), new MapPosInfo(home.X, home.Y - d) })
                {
                    if (IsFree(MapManager.Instance.GetField(pos)))
                        free.Add(pos);
                }
            return free[n];
        }

        internal static MapPosInfo Beside(TestPlayer p, int n = 0)
        {
            // The result depends on the map as it is at the time of the call. Two calls with n = 0
            // and n = 1 give two different free fields when both exist.
            return FreeField(CityPos(p), n);
        }

        private static PtArmyInfo ReadArmy(OutStream os)
        {
            PtArmyInfo army;
            // Reads one army from the stream's current position, so the caller must already have
            // read any fields that come before it, such as the city id.
            PtArmyInfo.Read(os, out army);
            return army;
        }

        private static PtArmyList ArmyList(TestPlayer p, EnumArmyTask task)
        {
            InStream ins = new InStream();
            // The request is the id followed by one byte holding the task to list.
            ins.WriteInt(GetArmyList);
            ins.WriteByte((byte)task);
            p.Client.Send(ins);
            OutStream os = p.Client.Receive(SendArmyList);
            // The reply echoes the task byte before the list. Asserting it ties this reply to this
            // request's task.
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
            // No deadline of its own: it reads army pushes one after another and returns at the
            // first push for this army in this status.
            while (true)
            {
                OutStream os = p.Client.Receive(SendArmyInfo);
                // The byte before each pushed army is read and ignored.
                os.ReadByte();
                PtArmyInfo army = ReadArmy(os);
                // Pushes for other armies, or for this army in another status, are dropped, so a
                // status this army passed earlier is lost to later waits.
                if (army.ArmyID == armyID && army.Status == status)
                    return army;
            }
        }

        /// <summary>
        /// The generals of an order: the emperor himself (the city's first general) leading
        /// soldiers of type 1.
        /// </summary>
        private static void WriteGenerals(InStream ins, TestPlayer p, int num, string general = null)
        {
            PtArmyGeneralLeadList list = new PtArmyGeneralLeadList();
            // Exactly one general leads the order. With general null it is the name "_" plus the
            // emperor name, and a passed name such as a recruited general replaces it. TakeNum is
            // the soldier count of type 1, and 0 sends the general with no soldiers.
            PtArmyGeneralLeadInfo g = new PtArmyGeneralLeadInfo { GeneralName = general ?? "_" + p.EmperorName, GeneralShowName = "", SoldierID = 1, TakeNum = num, BlearNum = "" };
            list.Add(g);
            PtArmyGeneralLeadList.Write(ins, list);
        }

        /// <summary>
        /// Rob / occupy / revolt: city, target, generals, encampment time, speed-up.
        /// </summary>
        private static InStream GoWar(int id, TestPlayer p, MapPosInfo target, int num = 0, string general = null, bool speedUp = false)
        {
            // The server reads these fields in the order they are written: the header with city
            // and target, then generals, encampment time, speed-up flag. Changing the order breaks
            // every war order.
            InStream ins = TestPlayers.Request(id, p.CityID, target.X, target.Y);
            WriteGenerals(ins, p, num, general);
            // A default PtTimeSpend, so no encampment time is asked for.
            PtTimeSpend.Write(ins, new PtTimeSpend());
            // True asks for the speed-up, which RobWithSpeedUpUsesTheGoodsAndMarchesFaster shows
            // needs a goods item in the bag.
            ins.WriteBool(speedUp);
            return ins;
        }

        /// <summary>
        /// Dispatch: city, target, generals, the resources taken (none when null), encampment time, speed-up.
        /// </summary>
        private static InStream DispatchTo(TestPlayer p, MapPosInfo target, int num, PtArmyResourceTakeList resources = null)
        {
            InStream ins = TestPlayers.Request(Dispatch, p.CityID, target.X, target.Y);
            WriteGenerals(ins, p, num);
            // Dispatch carries a resource list between generals and time; null writes an empty
            // list, not a missing one.
            PtArmyResourceTakeList.Write(ins, resources ?? new PtArmyResourceTakeList());
            PtTimeSpend.Write(ins, new PtTimeSpend());
            // Dispatch is always sent without speed-up.
            ins.WriteBool(false);
            return ins;
        }

        /// <summary>
        /// Ends the new player's protection, as its timer does, so that he may attack players.
        /// </summary>
        private static void EndProtection(TestPlayer p)
        {
            // Runs on the server's side through OnServer, calling the same end handler the
            // protection timer would.
            ServerFixture.OnServer(delegate { EmperorManager.Instance.GetEmperor(p.UserID).PlayerStatusEndDone(0, 0, -1, null); });
        }

        /// <summary>
        /// A general recruited in the hotel of the player's city (a hotel built there first).
        /// </summary>
        private static string RecruitGeneral(TestPlayer p)
        {
            ServerFixture.OnServer(delegate
            {
                PlayerCityInfo city = EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID);
                // A level-1 hotel is built directly at build position 38, and the city gets 100000
                // gold, before anything is asked of the hotel.
                CityManageBuildInfo hotel = new CityManageBuildInfo { Position = 38, Level = 1, BuildItem = BuildItemInfoManager.Instance.GetManageBuild(EnumNamed.Hotel) };
                city.AddManageBuild(hotel);
                city.BaseInfo.Gold += 100000;
            });
            OutStream os = Expect(p, TestPlayers.Request(HotelGenerals, p.CityID), HotelGeneralsOK, HotelGeneralsFail);
            // The int before the hotel's general list is read and ignored.
            os.ReadInt();
            PtGeneralList hotelList;
            PtGeneralList.Read(os, out hotelList);
            // Takes the first general the hotel offers; the list must not be empty, or the index
            // throws and the test fails.
            string name = ((PtGeneralInfo)hotelList[0]).Name;
            InStream recruit = TestPlayers.Request(RecruitInHotel, p.CityID);
            recruit.WriteString(name);
            Expect(p, recruit, RecruitInHotelOK, RecruitInHotelFail);
            return name;
        }

        /// <summary>
        /// A second city of the player, built on the field his army occupies (an office that
        /// allows two cities and the resources a city costs).
        /// </summary>
        private static int SecondCity(TestPlayer p, out MapPosInfo field, MapPosInfo? at = null)
        {
            // With no position given, the field is the nearest free one beside the first city,
            // chosen before the occupation changes the map.
            field = at ?? Beside(p);
            // The city is built where the player's army is already staying, so the occupation
            // comes first.
            OccupyField(p, field);
            ServerFixture.OnServer(delegate
            {
                EmperorInfo emperor = EmperorManager.Instance.GetEmperor(p.UserID);
                // Official position item 2 stands in for the office the existing summary says
                // allows two cities.
                emperor.OfficialPos = OfficialPosInfoManager.Instance.GetItem(2);
                foreach (ResourceInfo resource in ResourceInfoManager.Instance.GetNeedProduceResourceList())
                    emperor.GetCity(p.CityID).BaseInfo.GetResource(resource.NamedID).Num += ConfigInfo.Instance.BuildCityNeedResourceNum;
            });
            OutStream os = Expect(p, TestPlayers.Request(BuildCity, field.X, field.Y), BuildCityOK, BuildCityFail);
            // The int and the string before the new city in the BuildCity reply are skipped.
            os.ReadInt();
            os.ReadString();
            PtCityInfo city;
            PtCityInfo.Read(os, out city);
            return city.CityID;
        }

        /// <summary>
        /// Occupies the empty field beside the city and waits until the army stays there.
        /// </summary>
        private static PtArmyInfo OccupyField(TestPlayer p, MapPosInfo field)
        {
            // Sent with num 0, so the emperor goes alone, without soldiers.
            OutStream os = Expect(p, GoWar(Occupy, p, field), OccupyOK, OccupyFail);
            Assert.Equal(p.CityID, os.ReadInt());
            PtArmyInfo army = ReadArmy(os);
            Assert.Equal(EnumArmyTask.Occupy, army.Task);
            // Returns the army as pushed on reaching Residence, not as it was in the OK reply.
            return WaitArmy(p, army.ArmyID, EnumArmyStatus.Residence);
        }

        /// <summary>
        /// Waits for the army info pushed when the army reaches one of the given statuses.
        /// </summary>
        private static PtArmyInfo WaitArmyAny(TestPlayer p, string armyID, params EnumArmyStatus[] statuses)
        {
            // Used where the result of arriving is not fixed: the army may fight, turn back or
            // stay.
            while (true)
            {
                OutStream os = p.Client.Receive(SendArmyInfo);
                os.ReadByte();
                PtArmyInfo army = ReadArmy(os);
                if (army.ArmyID == armyID && Array.IndexOf(statuses, army.Status) >= 0)
                    return army;
            }
        }

        /// <summary>
        /// Asks for the list until the army is back home and gone from it.
        /// </summary>
        private static void WaitHome(TestPlayer p, string armyID)
        {
            // A 15-second deadline on the local clock. Each round is a full list request and
            // reply, then a 100 ms pause.
            DateTime until = DateTime.Now.AddSeconds(15);
            // The army is taken as home once it no longer appears in the list asked for with the
            // Idle task.
            while (Array.Exists(ArmyList(p, EnumArmyTask.Idle).ToArray(), a => ((PtArmyInfo)a).ArmyID == armyID))
            {
                // Fails the test with this message when the deadline passes while the army is
                // still listed.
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
            // Whichever of the two replies arrives first is taken. If it is the OK reply, the
            // assertion fails and the reply is left unread.
            p.Client.Send(request);
            int id;
            OutStream os = p.Client.Receive(out id, ok, fail);
            Assert.Equal(fail, id);
            // The first int of the Fail reply is its code, which callers compare with the expected
            // value.
            return os.ReadInt();
        }

        [Fact]
        public void MainCityIDIsTheFirstCity()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                p.Client.Send(TestPlayers.Request(GetMainCityID));
                // The first city made for a new player must be the one the server reports as his
                // main city.
                Assert.Equal(p.CityID, p.Client.Receive(SendMainCityID).ReadInt());
            }
        }

        [Fact]
        public void SpyGoesOutAndItsCourseEnds()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A larger value lengthens the march (CallbackTurnsAnArmyHome relies on the same),
                // so the spy is still listed when the list is asked for. Dispose restores the
                // value afterwards.
                ConfigInfo.Instance.ArmyMoveAdjustValue = 600;
                MapPosInfo target = Beside(p);
                OutStream os = Expect(p, TestPlayers.Request(Spy, p.CityID, target.X, target.Y), SpyOK, SpyFail);
                Assert.Equal(p.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Spy, army.Task);
                // Only the X of the target is compared with the order.
                Assert.Equal(target.X, army.TargetPosX);

                PtArmyList list = ArmyList(p, EnumArmyTask.Spy);
                Assert.Single(list);
                // The list holds this player's single spy, and it is the army the OK reply named.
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
                MapPosInfo target = Beside(p);
                // Code 100: the order names a city of another player.
                Assert.Equal(100, ExpectFail(p, TestPlayers.Request(Spy, other.CityID, target.X, target.Y), SpyOK, SpyFail));
                // Code 102: the target (500,500) lies outside the map.
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(Spy, p.CityID, 500, 500), SpyOK, SpyFail));
                // Neither refused order leaves an army behind.
                Assert.Empty(ArmyList(p, EnumArmyTask.Spy));
            }
        }

        [Fact]
        public void CallbackTurnsAnArmyHome()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A very long march keeps the spy out long enough for the callback to reach it
                // before it arrives.
                ConfigInfo.Instance.ArmyMoveAdjustValue = 300000;
                MapPosInfo target = Beside(p);
                OutStream os = Expect(p, TestPlayers.Request(Spy, p.CityID, target.X, target.Y), SpyOK, SpyFail);
                os.ReadInt();
                string armyID = ReadArmy(os).ArmyID;
                // Set back to 1 before the callback so that the way home is short.
                ConfigInfo.Instance.ArmyMoveAdjustValue = 1;

                InStream cb = new InStream();
                cb.WriteInt(Callback);
                cb.WriteString(armyID);
                os = Expect(p, cb, CallbackOK, CallbackFail);
                Assert.Equal(p.CityID, os.ReadInt());
                // The callback reply carries the army already in Return status.
                Assert.Equal(EnumArmyStatus.Return, ReadArmy(os).Status);
                WaitHome(p, armyID);

                cb = new InStream();
                cb.WriteInt(Callback);
                cb.WriteString(armyID);
                // Code 101: the army is gone once it is home, so a second callback of its id is
                // refused.
                Assert.Equal(101, ExpectFail(p, cb, CallbackOK, CallbackFail));
            }
        }
        [Fact]
        public void OccupiedFieldGathersAndTheArmyComesBack()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo field = Beside(p);
                PtArmyInfo army = OccupyField(p, field);
                // City id and field coordinates, the whole payload of each annul request below.
                int[] pos = { p.CityID, field.X, field.Y };

                Expect(p, TestPlayers.Request(LookFor, p.CityID, field.X, field.Y, 1), LookForOK, LookForFail);
                Expect(p, TestPlayers.Request(AnnulLookFor, pos), AnnulLookForOK, AnnulLookForFail);
                Expect(p, TestPlayers.Request(ExploreField, p.CityID, field.X, field.Y, 4), ExploreFieldOK, ExploreFieldFail);
                Expect(p, TestPlayers.Request(AnnulExploreField, pos), AnnulExploreFieldOK, AnnulExploreFieldFail);
                // Each gathering order carries its values as the request shows them; every one is
                // cancelled before the next, so at most one runs at a time.
                Expect(p, TestPlayers.Request(Cultivate, p.CityID, field.X, field.Y, 8, 0), CultivateOK, CultivateFail);
                Expect(p, TestPlayers.Request(AnnulCultivate, pos), AnnulCultivateOK, AnnulCultivateFail);
                // Code 102: no cultivation is running any more to annul.
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(AnnulCultivate, pos), AnnulCultivateOK, AnnulCultivateFail));

                Expect(p, TestPlayers.Request(AllLookFor, 1), AllLookForOK, AllLookForFail);
                Expect(p, TestPlayers.Request(AnnulAllGather), AnnulAllGatherOK, AnnulAllGatherFail);
                Expect(p, TestPlayers.Request(AllExploreField, 1), AllExploreFieldOK, AllExploreFieldFail);
                Expect(p, TestPlayers.Request(AnnulAllGather), AnnulAllGatherOK, AnnulAllGatherFail);
                Expect(p, TestPlayers.Request(AllCultivate, 1), AllCultivateOK, AllCultivateFail);
                Expect(p, TestPlayers.Request(AnnulAllGather), AnnulAllGatherOK, AnnulAllGatherFail);
                // Code 101 for AllLookFor with 3 where 1 was accepted.
                Assert.Equal(101, ExpectFail(p, TestPlayers.Request(AllLookFor, 3), AllLookForOK, AllLookForFail));

                Expect(p, TestPlayers.Request(AllArmyBack), AllArmyBackOK, AllArmyBackFail);
                WaitHome(p, army.ArmyID);
                // Code 102: with every army home, there is none left to call back.
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(AllArmyBack), AllArmyBackOK, AllArmyBackFail));
            }
        }
        [Fact]
        public void DispatchToTheOwnFieldStaysThereUntilCalledBack()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo field = Beside(p);
                PtArmyInfo occupier = OccupyField(p, field);
                // The emperor stays with the occupying army and cannot be sent twice.
                Assert.Equal(101, ExpectFail(p, DispatchTo(p, field, 0), DispatchOK, DispatchFail));
                // Brings the occupying army home so that the emperor is free for the dispatch.
                Expect(p, TestPlayers.Request(AllArmyBack), AllArmyBackOK, AllArmyBackFail);
                WaitHome(p, occupier.ArmyID);

                // Gives 20 soldiers so that the 10 taken below are on hand.
                ServerFixture.GiveSoldiers(p, 20);
                PtArmyResourceTakeList resources = new PtArmyResourceTakeList();
                resources.Add(new PtArmyResourceTakeInfo { ResourceNamedID = EnumNamed.Gold, TakeNum = 100 });
                // Dispatches to the player's own, now empty, field, carrying 100 gold.
                OutStream os = Expect(p, DispatchTo(p, field, 10, resources), DispatchOK, DispatchFail);
                Assert.Equal(p.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Dispatch, army.Task);
                // The army reply echoes the soldier count taken by the general.
                Assert.Equal(10, ((PtArmyGeneralLeadInfo)army.GeneralLeadList[0]).TakeNum);
                WaitArmy(p, army.ArmyID, EnumArmyStatus.Residence);

                InStream cb = new InStream();
                cb.WriteInt(Callback);
                cb.WriteString(army.ArmyID);
                Expect(p, cb, CallbackOK, CallbackFail);
                WaitHome(p, army.ArmyID);
            }
        }

        [Fact]
        public void DispatchAndTransitNeedTheirOwnKindOfTarget()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo wild = Beside(p);
                // Code 105: a wild field is not a valid dispatch target.
                Assert.Equal(105, ExpectFail(p, DispatchTo(p, wild, 0), DispatchOK, DispatchFail));

                // The player's own home city is used as a transit target and refused with 105 as
                // well.
                MapPosInfo home = CityPos(p);
                InStream transit = TestPlayers.Request(Transit, p.CityID, home.X, home.Y);
                // Transit carries no generals and no speed-up flag: city, target, resources,
                // encampment time only.
                PtArmyResourceTakeList.Write(transit, new PtArmyResourceTakeList());
                PtTimeSpend.Write(transit, new PtTimeSpend());
                Assert.Equal(105, ExpectFail(p, transit, TransitOK, TransitFail));

                InStream translate = TestPlayers.Request(Translate, p.CityID, wild.X, wild.Y);
                WriteGenerals(translate, p, 5);
                PtArmyResourceTakeList.Write(translate, new PtArmyResourceTakeList());
                PtTimeSpend.Write(translate, new PtTimeSpend());
                translate.WriteBool(false);
                // Translate writes the same fields as dispatch and is refused with 105 on a wild
                // field.
                Assert.Equal(105, ExpectFail(p, translate, TranslateOK, TranslateFail));
                // None of the three refused orders leaves an army.
                Assert.Empty(ArmyList(p, EnumArmyTask.Idle));
            }
        }

        [Fact]
        public void RobOfAFieldHeldByAnotherPlayerIsFoughtOut()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            using (TestPlayer robber = TestPlayers.New(_server))
            {
                // The holder's 10 soldiers stay on the field, so the robbery below needs a fight.
                ServerFixture.GiveSoldiers(holder, 10);
                MapPosInfo field = Beside(holder);
                OutStream os = Expect(holder, GoWar(Occupy, holder, field, 10), OccupyOK, OccupyFail);
                os.ReadInt();
                WaitArmy(holder, ReadArmy(os).ArmyID, EnumArmyStatus.Residence);

                ServerFixture.GiveSoldiers(robber, 30);
                // A new player is protected and may not attack other players.
                Assert.Equal(109, ExpectFail(robber, GoWar(Rob, robber, field, 30), RobOK, RobFail));
                EndProtection(robber);
                os = Expect(robber, GoWar(Rob, robber, field, 30), RobOK, RobFail);
                Assert.Equal(robber.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Rob, army.Task);

                // The robber's army must reach Fight before AutoFight is sent.
                WaitArmy(robber, army.ArmyID, EnumArmyStatus.Fight);
                // Nobody steers the fight: it runs on by its timers.
                robber.Client.Send(TestPlayers.Request(AutoFight));
                WaitHome(robber, army.ArmyID);
            }
        }

        [Fact]
        public void OccupyRaidOverTheDailyLimitStillComesHome()
        {
            int robbedCount = ConfigInfo.Instance.CityRobbedCountEveryDay;
            // A daily limit of 0 means any raid is already over the limit. The finally block puts
            // the configured value back even when the test fails.
            ConfigInfo.Instance.CityRobbedCountEveryDay = 0;
            try
            {
                using (TestPlayer holder = TestPlayers.New(_server))
                using (TestPlayer robber = TestPlayers.New(_server))
                using (TestPlayer raider = TestPlayers.New(_server))
                {
                    ServerFixture.GiveSoldiers(holder, 10);
                    MapPosInfo field = Beside(holder);
                    OutStream os = Expect(holder, GoWar(Occupy, holder, field, 10), OccupyOK, OccupyFail);
                    os.ReadInt();
                    WaitArmy(holder, ReadArmy(os).ArmyID, EnumArmyStatus.Residence);
                    ServerFixture.GiveSoldiers(robber, 30);
                    EndProtection(robber);
                    EndProtection(raider);
                    os = Expect(robber, GoWar(Rob, robber, field, 30), RobOK, RobFail);
                    os.ReadInt();
                    PtArmyInfo fighter = ReadArmy(os);
                    WaitArmy(robber, fighter.ArmyID, EnumArmyStatus.Fight);
                    // The fight is left running on its timers while the third player's order
                    // arrives.
                    robber.Client.Send(TestPlayers.Request(AutoFight));

                    // An occupy order meeting the running fight turns into a raid, over the limit here.
                    os = Expect(raider, GoWar(Occupy, raider, field), OccupyOK, OccupyFail);
                    // The raider is sent with num 0, so the emperor goes without soldiers.
                    os.ReadInt();
                    WaitHome(raider, ReadArmy(os).ArmyID);
                    // Both the raider's and the robber's armies must come home; neither is left
                    // stuck by the other.
                    WaitHome(robber, fighter.ArmyID);
                }
            }
            finally
            {
                ConfigInfo.Instance.CityRobbedCountEveryDay = robbedCount;
            }
        }

        [Fact]
        public void RobWithSpeedUpUsesTheGoodsAndMarchesFaster()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo field = Beside(p);
                Assert.Equal(501, ExpectFail(p, GoWar(Rob, p, field, 0, null, true), RobOK, RobFail));   // no goods in the bag
                // Puts goods item 4933 into the player's bag through the mall test helper, so the
                // same order can now use the speed-up.
                MallTests.ExchangeCard(p, 4933, 0);
                OutStream os = Expect(p, GoWar(Rob, p, field, 0, null, true), RobOK, RobFail);
                os.ReadInt();
                Assert.Equal(0, ReadArmy(os).TaskTimeSpend.Second);   // the march of 1 s (no soldiers), cut
                // After the army, the reply names the goods item used for the speed-up.
                Assert.Equal(4933, os.ReadInt());
                // The item is gone from the bag once it has been used.
                Assert.False(MallTests.Bag(p).ContainsKey(4933));
            }
        }

        [Fact]
        public void OrdersToATileOffTheMapAreRefused()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // (500,500) is outside the map, as in SpyFromACityNotThePlayersFails.
                MapPosInfo off = new MapPosInfo(500, 500);
                Assert.Equal(102, ExpectFail(p, GoWar(Rob, p, off), RobOK, RobFail));
                Assert.Equal(102, ExpectFail(p, DispatchTo(p, off, 0), DispatchOK, DispatchFail));
                // The emperor named in both is free for the next order.
                Expect(p, GoWar(Rob, p, Beside(p)), RobOK, RobFail);
            }
        }

        [Fact]
        public void TranslateToATileOffTheMapIsRefused()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Soldiers are given so that the 5 taken below are on hand; the only refusal left
                // is then the target.
                ServerFixture.GiveSoldiers(p, 10);
                MapPosInfo off = new MapPosInfo(500, 500);
                InStream translate = TestPlayers.Request(Translate, p.CityID, off.X, off.Y);
                WriteGenerals(translate, p, 5);
                PtArmyResourceTakeList.Write(translate, new PtArmyResourceTakeList());
                PtTimeSpend.Write(translate, new PtTimeSpend());
                translate.WriteBool(false);
                // Code 102 for the translate, with no army left in the list afterwards.
                Assert.Equal(102, ExpectFail(p, translate, TranslateOK, TranslateFail));
                Assert.Empty(ArmyList(p, EnumArmyTask.Idle));
            }
        }

        [Fact]
        public void RevoltOfACityWithoutLairdComesBackUndone()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Code 105: a wild field beside the city is not a revolt target; the player's own
                // city is accepted.
                Assert.Equal(105, ExpectFail(p, GoWar(Revolt, p, Beside(p)), RevoltOK, RevoltFail));
                OutStream os = Expect(p, GoWar(Revolt, p, CityPos(p)), RevoltOK, RevoltFail);
                Assert.Equal(p.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Revolt, army.Task);
                // The revolt army comes home without any further order.
                WaitHome(p, army.ArmyID);
            }
        }
        /// <summary>
        /// The elfland of the map (db/02_state.sql): ID 1 at 10*31, one floor without guards.
        /// </summary>
        [Fact]
        public void ElflandIsExploredVisitedChallengedAndLeft()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Elfland id 2 is refused with 102, and visiting elfland 1 before any army is
                // there with 103.
                InStream ins = TestPlayers.Request(ExploreElfland, p.CityID, 2);
                WriteGenerals(ins, p, 0);
                PtTimeSpend.Write(ins, new PtTimeSpend());
                ins.WriteBool(false);
                Assert.Equal(102, ExpectFail(p, ins, ExploreElflandOK, ExploreElflandFail));
                Assert.Equal(103, ExpectFail(p, TestPlayers.Request(VisitElfland, 1), VisitElflandOK, VisitElflandFail));

                ins = TestPlayers.Request(ExploreElflandByPos, p.CityID, 10, 31);
                WriteGenerals(ins, p, 0);
                PtTimeSpend.Write(ins, new PtTimeSpend());
                ins.WriteBool(false);
                // The ByPos order uses its own Fail id, so ExpectFail with ExploreElflandFail
                // would not match its refusals.
                OutStream os = Expect(p, ins, ExploreElflandOK, ExploreElflandByPosFail);
                Assert.Equal(p.CityID, os.ReadInt());
                // After the city id, the reply names the elfland found at 10,31, which is id 1.
                Assert.Equal(1, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Explore, army.Task);
                WaitArmy(p, army.ArmyID, EnumArmyStatus.Residence);

                // Visiting by id and by the main position both answer with the id of the army
                // staying there.
                os = Expect(p, TestPlayers.Request(VisitElfland, 1), VisitElflandOK, VisitElflandFail);
                Assert.Equal(army.ArmyID, os.ReadString());
                os = Expect(p, TestPlayers.Request(VisitElflandByMainPos, 10, 31), VisitElflandOK, VisitElflandFail);
                Assert.Equal(army.ArmyID, os.ReadString());

                ins = TestPlayers.Request(GotoElflandFloor, 1);
                ins.WriteByte(1);
                Assert.Equal(army.ArmyID, Expect(p, ins, GotoElflandFloorOK, GotoElflandFloorFail).ReadString());
                ins = TestPlayers.Request(GotoElflandFloor, 1);
                // Floor 3 is refused with 104; floor 1 is accepted.
                ins.WriteByte(3);
                Assert.Equal(104, ExpectFail(p, ins, GotoElflandFloorOK, GotoElflandFloorFail));

                ins = TestPlayers.Request(ChallengeElflandFloor, 1);
                ins.WriteByte(1);
                os = Expect(p, ins, ChallengeElflandFloorOK, ChallengeElflandFloorFail);
                // The challenge reply carries the elfland id 1 and then the byte 1; the ByMainPos
                // variant below is checked only for the id.
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(1, os.ReadByte());
                os = Expect(p, TestPlayers.Request(ChallengeElflandByMainPos, 10, 31), ChallengeElflandFloorOK, ChallengeElflandFloorFail);
                Assert.Equal(1, os.ReadInt());

                os = Expect(p, TestPlayers.Request(ElflandEvacuate, 1), ElflandEvacuateOK, ElflandEvacuateFail);
                // Evacuation answers with the elfland id and then the city id, and sends the army
                // home.
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                WaitHome(p, army.ArmyID);
                // Code 103: with the army gone, there is nothing to evacuate.
                Assert.Equal(103, ExpectFail(p, TestPlayers.Request(ElflandEvacuate, 1), ElflandEvacuateOK, ElflandEvacuateFail));

                // Sent again and called back: the elfland view is updated as well.
                ins = TestPlayers.Request(ExploreElfland, p.CityID, 1);
                WriteGenerals(ins, p, 0);
                PtTimeSpend.Write(ins, new PtTimeSpend());
                ins.WriteBool(false);
                os = Expect(p, ins, ExploreElflandOK, ExploreElflandFail);
                os.ReadInt();
                os.ReadInt();
                army = WaitArmy(p, ReadArmy(os).ArmyID, EnumArmyStatus.Residence);
                InStream cb = new InStream();
                cb.WriteInt(Callback);
                cb.WriteString(army.ArmyID);
                Expect(p, cb, CallbackOK, CallbackFail);
                // After the callback, FairyLandArmyInfo is pushed with the player's city id before
                // the army comes home.
                Assert.Equal(p.CityID, p.Client.Receive(FairyLandArmyInfo).ReadInt());
                WaitHome(p, army.ArmyID);
            }
        }
        [Fact]
        public void OccupyOfAnotherPlayersCityRunsItsCourse()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            using (TestPlayer attacker = TestPlayers.New(_server))
            {
                // Only the attacker's protection ends first; the holder's still protects his city.
                EndProtection(attacker);
                ServerFixture.GiveSoldiers(attacker, 30);
                // The cities of a new player are protected.
                Assert.Equal(108, ExpectFail(attacker, GoWar(Occupy, attacker, CityPos(holder), 30), OccupyOK, OccupyFail));
                EndProtection(holder);
                OutStream os = Expect(attacker, GoWar(Occupy, attacker, CityPos(holder), 30), OccupyOK, OccupyFail);
                Assert.Equal(attacker.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Occupy, army.Task);
                // On arrival the army may fight, be turned back or stay. AutoFight is sent in
                // every case, and only an army that is not staying is waited home.
                PtArmyInfo arrived = WaitArmyAny(attacker, army.ArmyID, EnumArmyStatus.Fight, EnumArmyStatus.Return, EnumArmyStatus.Residence);
                attacker.Client.Send(TestPlayers.Request(AutoFight));
                if (arrived.Status != EnumArmyStatus.Residence)
                    WaitHome(attacker, army.ArmyID);

                // An occupy order waiting for a city to freeze is known only to its player.
                InStream sel = TestPlayers.Request(SelFrozenCity, 12345, attacker.CityID);
                Assert.Equal(101, ExpectFail(attacker, sel, OccupyOK, OccupyFail));
            }
        }

        [Fact]
        public void RepatriateSendsOnlyStrangersHome()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo field = Beside(p);
                PtArmyInfo army = OccupyField(p, field);
                InStream ins = TestPlayers.Request(Repatriate, p.CityID, field.X, field.Y);
                ins.WriteString(army.ArmyID);
                // Code 101 when the repatriated army is the player's own.
                Assert.Equal(101, ExpectFail(p, ins, RepatriateOK, RepatriateFail));
                ins = TestPlayers.Request(Repatriate, p.CityID, field.X, field.Y);
                ins.WriteString("no-such-army");
                // Code 101 for an unknown army id too; after both refusals the occupying army is
                // still listed.
                Assert.Equal(101, ExpectFail(p, ins, RepatriateOK, RepatriateFail));
                Assert.Single(ArmyList(p, EnumArmyTask.Occupy));
            }
        }

        [Fact]
        public void PaidCultivationNeedsTheMoney()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo field = Beside(p);
                OccupyField(p, field);
                // Code 103 for the paid cultivation with cost 1000000; code 101 for value 3.
                Assert.Equal(103, ExpectFail(p, TestPlayers.Request(Cultivate, p.CityID, field.X, field.Y, 8, 1000000), CultivateOK, CultivateFail));
                Assert.Equal(101, ExpectFail(p, TestPlayers.Request(Cultivate, p.CityID, field.X, field.Y, 3, 0), CultivateOK, CultivateFail));
                MapPosInfo other = Beside(p, 1);
                // Code 101 on the second free field, which the player does not hold.
                Assert.Equal(101, ExpectFail(p, TestPlayers.Request(Cultivate, p.CityID, other.X, other.Y, 8, 0), CultivateOK, CultivateFail));
            }
        }

        [Fact]
        public void UnknownMountainIsRefused()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                InStream ins = TestPlayers.Request(BuZhouMountain, p.CityID, 99);
                WriteGenerals(ins, p, 0);
                PtTimeSpend.Write(ins, new PtTimeSpend());
                ins.WriteBool(false);
                // The mountain order ends with an extra int after the speed-up flag, which the
                // other war orders do not have.
                ins.WriteInt(0);
                Assert.Equal(102, ExpectFail(p, ins, BuZhouMountainOK, BuZhouMountainFail));
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(VisitBuZhouMountain, 99), VisitBuZhouMountainOK, VisitBuZhouMountainFail));
                Assert.Equal(102, ExpectFail(p, TestPlayers.Request(VisitBuZhouMountainCount, 99), BuZhouMountainCountOK, BuZhouMountainCountFail));
                ins = TestPlayers.Request(GotoBuZhouMountainFloor, 99);
                ins.WriteByte(1);
                Assert.Equal(102, ExpectFail(p, ins, GotoBuZhouMountainFloorOK, GotoBuZhouMountainFloorFail));
                ins = TestPlayers.Request(ChallengeBuZhouMountainFloor, 99);
                ins.WriteByte(1);
                Assert.Equal(102, ExpectFail(p, ins, ChallengeBuZhouMountainFloorOK, ChallengeBuZhouMountainFloorFail));
                // Evacuating the unknown mountain answers 103, where every other request about it
                // answers 102.
                Assert.Equal(103, ExpectFail(p, TestPlayers.Request(BuZhouMountainEvacuate, p.CityID, 99), BuZhouMountainEvacuateOK, BuZhouMountainEvacuateFail));
                Assert.Empty(ArmyList(p, EnumArmyTask.Idle));
            }
        }
        [Fact]
        public void TransitAndTranslateCarryToTheOtherCityAndComeBack()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo other;
                // The second city is the transit and translate target; such orders were refused
                // with 105 on other targets.
                int otherCityID = SecondCity(p, out other);
                PtArmyResourceTakeList resources = new PtArmyResourceTakeList();
                resources.Add(new PtArmyResourceTakeInfo { ResourceNamedID = EnumNamed.Gold, TakeNum = 100 });
                InStream transit = TestPlayers.Request(Transit, p.CityID, other.X, other.Y);
                PtArmyResourceTakeList.Write(transit, resources);
                PtTimeSpend.Write(transit, new PtTimeSpend());
                OutStream os = Expect(p, transit, TransitOK, TransitFail);
                Assert.Equal(p.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Transit, army.Task);
                // The army carries the 100 gold asked for.
                Assert.Equal(100, ((PtArmyResourceTakeInfo)army.ResourceTakeList[0]).TakeNum);
                WaitHome(p, army.ArmyID);

                resources[0] = new PtArmyResourceTakeInfo { ResourceNamedID = EnumNamed.Gold, TakeNum = 100000000 };
                transit = TestPlayers.Request(Transit, p.CityID, other.X, other.Y);
                PtArmyResourceTakeList.Write(transit, resources);
                PtTimeSpend.Write(transit, new PtTimeSpend());
                // Code 301 when the gold asked for is far more than the city holds.
                Assert.Equal(301, ExpectFail(p, transit, TransitOK, TransitFail));

                ServerFixture.GiveSoldiers(p, 10);
                InStream translate = TestPlayers.Request(Translate, p.CityID, other.X, other.Y);
                WriteGenerals(translate, p, 5);
                PtArmyResourceTakeList.Write(translate, new PtArmyResourceTakeList());
                PtTimeSpend.Write(translate, new PtTimeSpend());
                translate.WriteBool(false);
                os = Expect(p, translate, TranslateOK, TranslateFail);
                Assert.Equal(p.CityID, os.ReadInt());
                army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Translate, army.Task);
                Assert.Equal(5, ((PtArmyGeneralLeadInfo)army.GeneralLeadList[0]).TakeNum);
                WaitHome(p, army.ArmyID);
                // Checks that the two cities really are different ones.
                Assert.NotEqual(p.CityID, otherCityID);
            }
        }
        /// <summary>
        /// The server as a process of its own (its own config: a march without soldiers takes 1 s).
        /// </summary>
        [Fact]
        public void AnArmyStayingOnAFieldIsThereAfterARestart()
        {
            // A free port and an own database let this server process run beside the shared
            // fixture.
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_army");
            string loginName;
            PtArmyInfo army;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    PtCityInfo city;
                    PtCityInfo.Read(Expect(p, TestPlayers.Request(TestPlayers.EnterCityRequest, p.CityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
                    // The city position is taken from the EnterCity reply, because CityPos reads
                    // in-process emperor data, which does not hold this process's players. The
                    // free field is still sought on the in-process map.
                    MapPosInfo field = FreeField(new MapPosInfo(city.PosX, city.PosY));
                    OutStream os = Expect(p, GoWar(Occupy, p, field), OccupyOK, OccupyFail);
                    os.ReadInt();
                    army = WaitArmy(p, ReadArmy(os).ArmyID, EnumArmyStatus.Residence);
                }
                // The first server must stop with exit code 0, so that the army is kept before the
                // second one loads the same database.
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestPlayer p = new TestPlayer { Client = server.Connect() })
            {
                // No new player is made: the same login name and the shared password log back in.
                TestPlayers.Expect(p.Client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                PtArmyInfo loaded = (PtArmyInfo)ArmyList(p, EnumArmyTask.Occupy)[0];
                // Compared as two object arrays, so that a single assertion shows every field that
                // differs.
                Assert.Equal(new object[] { army.ArmyID, EnumArmyStatus.Residence, army.TargetPosX, army.TargetPosY, army.GeneralLeadList.Count },
                    new object[] { loaded.ArmyID, loaded.Status, loaded.TargetPosX, loaded.TargetPosY, loaded.GeneralLeadList.Count });
                server.Stop();
            }
        }
        [Fact]
        public void OccupyAtTheCityLimitFreezesTheCityThePlayerPicks()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The second city brings the player to the city limit this test needs.
                MapPosInfo field;
                int secondCityID = SecondCity(p, out field);
                // The recruited general leads the occupy orders below in place of the emperor.
                string general = RecruitGeneral(p);
                EndProtection(p);
                EndProtection(holder);

                p.Client.Send(GoWar(Occupy, p, CityPos(holder), 0, general));
                // Instead of OccupyOK, the server answers with a cache id and the list of cities
                // that may be frozen.
                OutStream os = p.Client.Receive(NeedSelFrozenCity);
                int cacheID = os.ReadInt();
                PtIntList canFrozen;
                PtIntList.Read(os, out canFrozen);
                // Only the second city can be frozen.
                Assert.Equal(new object[] { secondCityID }, canFrozen.ToArray());
                // The main city cannot be frozen.
                Assert.Equal(103, ExpectFail(p, TestPlayers.Request(SelFrozenCity, cacheID, p.CityID), OccupyOK, OccupyFail));

                // A fresh order, and a fresh cache id, for the real choice.
                p.Client.Send(GoWar(Occupy, p, CityPos(holder), 0, general));
                cacheID = p.Client.Receive(NeedSelFrozenCity).ReadInt();
                os = Expect(p, TestPlayers.Request(SelFrozenCity, cacheID, secondCityID), OccupyOK, OccupyFail);
                Assert.Equal(p.CityID, os.ReadInt());
                PtArmyInfo army = ReadArmy(os);
                Assert.Equal(EnumArmyTask.Occupy, army.Task);
                // The order is used up.
                Assert.Equal(101, ExpectFail(p, TestPlayers.Request(SelFrozenCity, cacheID, secondCityID), OccupyOK, OccupyFail));
                PtArmyInfo arrived = WaitArmyAny(p, army.ArmyID, EnumArmyStatus.Fight, EnumArmyStatus.Return, EnumArmyStatus.Residence);
                p.Client.Send(TestPlayers.Request(AutoFight));
                // As in OccupyOfAnotherPlayersCityRunsItsCourse, only an army that is not staying
                // is waited home.
                if (arrived.Status != EnumArmyStatus.Residence)
                    WaitHome(p, army.ArmyID);
            }
        }

        private static bool Listed(FieldAreaInfo area, string emperorName)
        {
            bool listed = false;
            // The lists are read on the server's side. The result is read after OnServer returns,
            // so the delegate must have run by then.
            ServerFixture.OnServer(delegate { listed = area.MaleEmperorList.Contains(emperorName) || area.FemaleEmperorList.Contains(emperorName); });
            return listed;
        }

        /// <summary>
        /// An area lists the emperors whose name one of its fields carries: giving up his only city
        /// in the other area takes the emperor off its list, and a new name takes the old one's
        /// place in his home area.
        /// </summary>
        [Fact]
        public void AnAreaListsOnlyTheEmperorsItsFieldsCarry()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo home = CityPos(p);
                FieldAreaInfo homeArea = MapManager.Instance.GetField(home).AreaInfo;
                // The first area in the map's list that is not the home area.
                FieldAreaInfo otherArea = MapManager.Instance.GetAreaList().Find(a => a != homeArea);
                MapPosInfo? nearest = null;
                // Scans the whole rectangle of that area for the free field nearest home by X and
                // Y distance. With the strict <, the first field found wins a tie.
                for (int x = otherArea.MinX; x <= otherArea.MaxX; x++)
                    for (int y = otherArea.MinY; y <= otherArea.MaxY; y++)
                    {
                        MapFieldInfo f = MapManager.Instance.GetField(new MapPosInfo(x, y));
                        if (IsFree(f)
                            && (nearest == null || Math.Abs(x - home.X) + Math.Abs(y - home.Y) < Math.Abs(nearest.Value.X - home.X) + Math.Abs(nearest.Value.Y - home.Y)))
                            nearest = f.MapPos;
                    }
                MapPosInfo field;
                // If the other area has no free field, nearest stays null and SecondCity falls
                // back to the field beside the first city.
                int cityID = SecondCity(p, out field, nearest);
                Assert.True(Listed(otherArea, p.EmperorName));
                // Giving up the city answers with its id.
                Assert.Equal(cityID, Expect(p, TestPlayers.Request(GiveupCity, cityID), GiveupCityOK, GiveupCityFail).ReadInt());
                Assert.False(Listed(otherArea, p.EmperorName));

                // A unique name, so that no other test's emperor can carry it.
                string name = TestPlayers.UniqueName("n");
                InStream rename = TestPlayers.Request(ChangeEmperorName);
                rename.WriteString(name);
                Expect(p, rename, ChangeEmperorNameOK, ChangeEmperorNameFail);
                // The new name is listed in the home area, and the old one is no longer.
                Assert.True(Listed(homeArea, name));
                Assert.False(Listed(homeArea, p.EmperorName));
            }
        }
    }
}
