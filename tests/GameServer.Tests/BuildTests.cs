/*
 * These are integration tests for the city job requests: buildings, research, recruiting,
 * defences, rampart repair and speed-up items. Each test makes a fresh player against the shared
 * server with TestPlayers.New and builds requests with small helpers that write the request id,
 * the city id, then the fields. Replies go through Ask, which yields 0 for the OK reply or the
 * Fail reply's code. Reply fields are read in the order the server writes them, so bare Read calls
 * skip the fields in front of the one a test checks. Timed jobs are awaited by blocking on their
 * Done reply, so several tests take as long as the server's job timers. The last test runs a
 * server of its own and restarts it to check what was saved.
 */
using System;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// Buildings, research, soldiers and defences of a city (BuildRequest), sent as a client does.
    /// The seed's jobs take 10 s a level (5 s a soldier or defence); doubleNum 2 halves that.
    /// Positions used: 2 Farm, 3 Sawmill, 4 Barrack, 5 Quarry.
    /// </summary>
    [Collection("server")]
    public class BuildTests
    {
        // Requests (BuildRequest/ReceiveRequest.cs).
        private const int RefreshResource = -751737688, BuildUpgradeQuery = -1157108191, BuildUpgrade = -633842058,
            CancelBuildUpgrade = -1596898201, BackoutBuild = 1374656495, CancelBackoutBuild = -1707369664,
            BuildAccelerate = -636704653, TechQuery = 861212936, TechResearch = 605666520, CancelTech = -623118251,
            TechAccelerate = -78396548, RecruitQuery = -899197513, Recruit = 1488434999, CancelRecruit = -1884546041,
            RecruitAccelerate = 1383073817, Dismiss = -718714691, DefenceQuery = -108723785, BuildDefence = -510288175,
            CancelDefence = -438773424, BackoutDefence = 417884645, RepairRampart = -1734844610;

        // Replies (BuildCallback/SendCallback.cs).
        private const int RefreshResourceReply = -1106786255, BuildQueryDone = -1777473562, BuildUpgradeOK = 614447503,
            BuildUpgradeFail = 1695257369, BuildUpgradeDone = -429314519, CancelBuildUpgradeOK = -444292414,
            CancelBuildUpgradeFail = -1687188796, BackoutOK = -1979273386, BackoutFail = -922518248,
            BackoutDone = 645782298, CancelBackoutOK = 202909774, CancelBackoutFail = 2048731436,
            AccelerateOK = -809615001, AccelerateFail = -1062145738, TechQueryDone = 456411820, TechOK = 1911808448,
            TechFail = -1409544534, TechDone = 2114410831, CancelTechOK = 1752987380, CancelTechFail = -433889985,
            TechAccelerateOK = 1944109208, TechAccelerateFail = -307378862, RecruitQueryDone = 128446533,
            RecruitOK = -360427754, RecruitFail = -917129333, TrainDone = 1832155038, CancelRecruitOK = -643885932,
            CancelRecruitFail = 1557661505, RecruitAccelerateOK = -1159237635, RecruitAccelerateFail = 98642508,
            DismissOK = 2037213844, DismissFail = -424151568, DefenceQueryDone = 1085422409, DefenceOK = 1632563904,
            DefenceFail = -204847028, DefenceDone = 1997679032, CancelDefenceOK = 212938509,
            CancelDefenceFail = 787396869, BackoutDefenceOK = 1417573176, BackoutDefenceFail = -1381349944,
            RepairOK = -1381276111, RepairFail = -979555744;

        /// <summary>
        /// Buildings are NamedIDs and pair with the fixed positions in the class summary; the tech,
        /// soldier, defence and goods ids come from the same seed. Swordsman and Trap both equal 1,
        /// but they only go to different requests (recruit and dismiss, or defence), so these tests
        /// never mix them up.
        /// </summary>
        private const int Farm = 9, Sawmill = 10, Quarry = 11, Barrack = 23, Official = 13, Rampart = 30,
            GrowTech = 31, LopTech = 32, Swordsman = 1, Trap = 1, SpeedUp = 301, ResearchSpeedUp = 303,
            RecruitSpeedUp = 304, Demolish = 4918;

        /// <summary>
        /// xUnit gives every class in the "server" collection this one instance and does not run
        /// those classes in parallel, so all players here live on the same server.
        /// </summary>
        private readonly ServerFixture _server;

        public BuildTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Every request starts with its id and then the city id, and callers append the rest.
        /// RefreshResource and RepairRampart need nothing more than these two ints.
        /// </summary>
        private static InStream Request(int id, int cityID)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            ins.WriteInt(cityID);
            return ins;
        }

        /// <summary>
        /// The query requests take a list, so a single item is wrapped in one. The result list in
        /// the reply then holds that item's answer at index 0.
        /// </summary>
        private static void WriteQuery(InStream ins, int namedID, int targetLevel, byte doubleNum)
        {
            PtUpgradeQueryList list = new PtUpgradeQueryList();
            PtUpgradeQueryItem item = new PtUpgradeQueryItem();
            item.NamedID = namedID;
            item.TargetLevel = targetLevel;
            item.DoubleNum = doubleNum;
            list.Add(item);
            PtUpgradeQueryList.Write(ins, list);
        }

        /// <summary>
        /// BuildUpgrade is laid out as id, city, NamedID, position byte, doubleNum byte. doubleNum
        /// multiplies the cost and divides the time: a farm at doubleNum 2 costs 100 wood instead
        /// of 50 and takes 5 s instead of 10.
        /// </summary>
        private static InStream Upgrade(int cityID, int namedID, byte pos, byte doubleNum)
        {
            InStream ins = Request(BuildUpgrade, cityID);
            ins.WriteInt(namedID);
            ins.WriteByte(pos);
            ins.WriteByte(doubleNum);
            return ins;
        }

        /// <summary>
        /// This is the common shape for requests that name a building and its position without a
        /// doubleNum: cancel, backout, cancel backout and accelerate. Backout appends a bool and
        /// accelerate appends a goods id after it.
        /// </summary>
        private static InStream Build(int id, int cityID, int namedID, byte pos)
        {
            InStream ins = Request(id, cityID);
            ins.WriteInt(namedID);
            ins.WriteByte(pos);
            return ins;
        }

        /// <summary>
        /// Sends the request and reads the OK or the Fail reply; a Fail's code (read after the id)
        /// is returned, 0 for OK (the reader then stands after the OK's id).
        /// </summary>
        private static int Ask(TestClient client, InStream request, int ok, int fail, out OutStream reply)
        {
            // Receive waits for either reply id and hands back the stream with the id already
            // read.
            client.Send(request);
            int id;
            reply = client.Receive(out id, ok, fail);
            // A Fail reply's code is read here, so on failure the caller's reader stands after the
            // code. On OK nothing is read past the id.
            return id == ok ? 0 : reply.ReadInt();
        }

        /// <summary>
        /// This overload is for callers that only need the code and drop the reply stream.
        /// </summary>
        private static int Ask(TestClient client, InStream request, int ok, int fail)
        {
            OutStream reply;
            return Ask(client, request, ok, fail, out reply);
        }

        /// <summary>
        /// Builds (or upgrades) a building with doubleNum 2 and waits for its finish.
        /// </summary>
        private static void BuildAndWait(TestPlayer p, int namedID, byte pos)
        {
            // The job is doubled, so a seed building finishes in about 5 s rather than 10, which
            // keeps the tests that need a finished building short.
            Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, namedID, pos, 2), BuildUpgradeOK, BuildUpgradeFail));
            OutStream done = p.Client.Receive(BuildUpgradeDone);
            // Checking the city and NamedID of the Done reply catches a Done that belongs to some
            // other job.
            Assert.Equal(p.CityID, done.ReadInt());
            Assert.Equal(namedID, done.ReadInt());
        }

        private static PtCityRefreshInfo Refresh(TestPlayer p)
        {
            // The reply is decoded whole into PtCityRefreshInfo, so callers read the resources
            // through its fields rather than the stream.
            p.Client.Send(Request(RefreshResource, p.CityID));
            PtCityRefreshInfo info;
            PtCityRefreshInfo.Read(p.Client.Receive(RefreshResourceReply), out info);
            return info;
        }

        [Fact]
        public void RefreshResourceSendsTheCitysResources()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PtCityRefreshInfo info = Refresh(p);
                Assert.Equal(p.CityID, info.CityID);
                // A new player's city starts with wood, and the cost checks further down depend on
                // that.
                Assert.True(info.CityResource.WoodNum > 0);
            }
        }

        [Fact]
        public void BuildUpgradeQueryAnswersRequirementsAndTime()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                InStream ins = Request(BuildUpgradeQuery, p.CityID);
                WriteQuery(ins, Farm, 1, 1);
                p.Client.Send(ins);
                OutStream reply = p.Client.Receive(BuildQueryDone);
                Assert.Equal(p.CityID, reply.ReadInt());
                // This byte is the status of the whole query. It is 0 here, and the foreign-city
                // case below shows it as 1.
                Assert.Equal(0, reply.ReadByte());
                PtUpgradeQueryResultList list;
                PtUpgradeQueryResultList.Read(reply, out list);
                PtUpgradeQueryResultItem item = (PtUpgradeQueryResultItem)list[0];
                Assert.Equal(0, item.Result);
                Assert.InRange(item.TimeSpend.Second, 1, 10);       // 10 s, less the city's bonuses
                Assert.Equal(2, item.DissatisfyReasonList.Count);   // Wood and Stone

                // A level the building does not have, and a city that is not the player's.
                ins = Request(BuildUpgradeQuery, p.CityID);
                WriteQuery(ins, Farm, 99, 1);
                p.Client.Send(ins);
                reply = p.Client.Receive(BuildQueryDone);
                // The city id and the status byte are skipped to reach the result list.
                reply.ReadInt();
                reply.ReadByte();
                PtUpgradeQueryResultList.Read(reply, out list);
                // A result of 2 comes back per item for a target level the building kind does not
                // have, while the query as a whole still answers.
                Assert.Equal(2, ((PtUpgradeQueryResultItem)list[0]).Result);
                // Adding 100000 to the player's own city id gives a city id the player does not
                // hold.
                ins = Request(BuildUpgradeQuery, p.CityID + 100000);
                WriteQuery(ins, Farm, 1, 1);
                p.Client.Send(ins);
                reply = p.Client.Receive(BuildQueryDone);
                reply.ReadInt();
                // For a foreign city the status byte is 1, and the test reads nothing after it.
                Assert.Equal(1, reply.ReadByte());
            }
        }

        [Fact]
        public void BuildUpgradeFinishesAndCostsResources()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int wood = Refresh(p).CityResource.WoodNum;
                OutStream reply;
                // The OK reply carries city, NamedID, position byte and target level byte, in that
                // order.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 2), BuildUpgradeOK, BuildUpgradeFail, out reply));
                Assert.Equal(p.CityID, reply.ReadInt());
                Assert.Equal(Farm, reply.ReadInt());
                Assert.Equal(2, reply.ReadByte());
                Assert.Equal(1, reply.ReadByte());                  // target level
                // The refresh is sent only after the OK has arrived, so the assert needs the cost
                // to be taken by the time the OK is sent. It allows for the amount to be at least
                // the doubled cost.
                Assert.True(Refresh(p).CityResource.WoodNum <= wood - 100);   // 50 wood, doubled

                // The Done reply repeats the OK's layout, with the level the building has now
                // reached.
                OutStream done = p.Client.Receive(BuildUpgradeDone);
                Assert.Equal(p.CityID, done.ReadInt());
                Assert.Equal(Farm, done.ReadInt());
                Assert.Equal(2, done.ReadByte());
                Assert.Equal(1, done.ReadByte());

                // The next upgrade reads the saved level back: it aims at level 2.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail, out reply));
                // This skips the city, NamedID and position so that the target level is read.
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte();
                Assert.Equal(2, reply.ReadByte());
                // Cancelling the upgrade of a building that already stands returns it to its
                // finished level instead of removing it, unlike the new sawmill cancelled in the
                // rules test.
                Assert.Equal(0, Ask(p.Client, Build(CancelBuildUpgrade, p.CityID, Farm, 2), CancelBuildUpgradeOK, CancelBuildUpgradeFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte();
                Assert.Equal(1, reply.ReadByte());                  // the level it keeps
            }
        }

        [Fact]
        public void AFamousCitysRestoreKeepsItsBuildingsBehindASaveQueuedBefore()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Rows for the famous-city tables are placed by hand: farm at level 3 on position
                // 2 and sawmill at level 4 on position 3 as resource buildings, and barrack at
                // level 5 on position 4 as a management building.
                OperTests.Sql("INSERT INTO famouscityresourcebuildinfo_unite (UserID, CityID, Position, NamedID, Level) VALUES (@p0, @p1, 2, @p2, 3), (@p0, @p1, 3, @p3, 4)", p.UserID, p.CityID, Farm, Sawmill);
                OperTests.Sql("INSERT INTO famouscitymanagebuildinfo_unite (UserID, CityID, Position, NamedID, Level) VALUES (@p0, @p1, 4, @p2, 5)", p.UserID, p.CityID, Barrack);
                // gate holds the database queue shut, and done marks the point where every action
                // pushed before it has run. The test relies on the queue running its actions in
                // push order.
                using (System.Threading.ManualResetEventSlim gate = new System.Threading.ManualResetEventSlim())
                using (System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim())
                {
                    // The farm's save waits on the database queue while the city is restored.
                    DbAccessPool.MainDbAccess.Push(new FengShenServer.Game.Action(delegate { gate.Wait(20000); }));
                    // Both upgrades queue their saves behind the blocked action, so the saves are
                    // still pending when the restore runs.
                    Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                    Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Barrack, 4, 1), BuildUpgradeOK, BuildUpgradeFail));
                    // The restore runs on the server's own thread and loads the famous-city rows
                    // into the city, putting both building tables back.
                    ServerFixture.OnServer(delegate
                    {
                        System.Data.DataTable table;
                        DbAccess.Instance.LoadAndChangeFamousResBuildInfo(p.UserID, p.CityID, out table);
                        DbAccess.Instance.LoadAndChangeFamousCityManageBuildInfo(p.UserID, p.CityID, out table);
                    });
                    // Releasing the gate lets the held saves run only after the restore has taken
                    // place.
                    gate.Set();
                    // The last action pushed sets done, so waiting on it means the earlier saves
                    // have finished. The 20000 ms limits stop a stuck queue from hanging the test.
                    DbAccessPool.MainDbAccess.Push(new FengShenServer.Game.Action(delegate { done.Set(); }));
                    Assert.True(done.Wait(20000));
                }
                // The expected string is "2:9:3,3:10:4", since Farm is 9 and Sawmill is 10. The
                // restored levels must outlast the farm save that was queued before the restore.
                Assert.Equal("2:" + Farm + ":3," + "3:" + Sawmill + ":4", ServerProcess.Sql(ServerFixture.Database,
                    "select group_concat(concat(Position, ':', NamedID, ':', Level) order by Position) from cityresourcebuildinfo where CityID = " + p.CityID));
                // The filter limits the check to the barrack's position, so no other management
                // building of the city enters the string.
                Assert.Equal("4:" + Barrack + ":5", ServerProcess.Sql(ServerFixture.Database,
                    "select group_concat(concat(Position, ':', NamedID, ':', Level) order by Position) from citymanagebuildinfo where CityID = " + p.CityID + " and Position = 4"));
            }
        }

        [Fact]
        public void BuildUpgradeRulesAndErrors()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Not the player's city, unknown building, a position outside the city, doubleNum 0.
                Assert.Equal(201, Ask(p.Client, Upgrade(p.CityID + 100000, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                // 205 stands for a request whose arguments do not fit: an unknown NamedID,
                // position 40 (outside the city) or doubleNum 0.
                Assert.Equal(205, Ask(p.Client, Upgrade(p.CityID, 999, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                Assert.Equal(205, Ask(p.Client, Upgrade(p.CityID, Farm, 40, 1), BuildUpgradeOK, BuildUpgradeFail));
                Assert.Equal(205, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 0), BuildUpgradeOK, BuildUpgradeFail));
                // Not enough resources: 255 times the cost.
                Assert.Equal(204, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 255), BuildUpgradeOK, BuildUpgradeFail));

                // Two builds fill the queue; the position is then taken and the building busy.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                // Position 2 already holds the farm under construction, so a sawmill may not go
                // there, and the code is 205.
                Assert.Equal(205, Ask(p.Client, Upgrade(p.CityID, Sawmill, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                // The same building while it is busy gets 202.
                Assert.Equal(202, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                // A different position gives the second job, and this fills the queue.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Sawmill, 3, 1), BuildUpgradeOK, BuildUpgradeFail));
                // A third job gets 203 whatever building or position it names.
                Assert.Equal(203, Ask(p.Client, Upgrade(p.CityID, Quarry, 5, 1), BuildUpgradeOK, BuildUpgradeFail));

                // Cancelling a new building takes it away: cancelling again finds nothing.
                Assert.Equal(0, Ask(p.Client, Build(CancelBuildUpgrade, p.CityID, Sawmill, 3), CancelBuildUpgradeOK, CancelBuildUpgradeFail));
                // The new sawmill was taken away by the cancel, so no building is found at
                // position 3.
                Assert.Equal(205, Ask(p.Client, Build(CancelBuildUpgrade, p.CityID, Sawmill, 3), CancelBuildUpgradeOK, CancelBuildUpgradeFail));
                // No backout is running on the farm, so cancelling one is answered 202.
                Assert.Equal(202, Ask(p.Client, Build(CancelBackoutBuild, p.CityID, Farm, 2), CancelBackoutOK, CancelBackoutFail));
            }
        }

        [Fact]
        public void ABuildingKindIsKeptToItsBuildLimit()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // One barrack a city (BuildLimit 1): the one under construction counts.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Barrack, 4, 1), BuildUpgradeOK, BuildUpgradeFail));
                // The limit shares code 204 with the lack of resources, so the code alone cannot
                // tell the two apart.
                Assert.Equal(204, Ask(p.Client, Upgrade(p.CityID, Barrack, 6, 1), BuildUpgradeOK, BuildUpgradeFail));
            }
        }

        [Fact]
        public void JobsOnAnotherPlayersCityFail()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                // Each job kind below is pointed at the other player's city and must fail with 201
                // before any other check.
                int city = other.CityID;
                Assert.Equal(201, Ask(p.Client, Upgrade(city, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                Assert.Equal(201, Ask(p.Client, Build(CancelBuildUpgrade, city, Official, 1), CancelBuildUpgradeOK, CancelBuildUpgradeFail));
                InStream research = Request(TechResearch, city);
                research.WriteInt(GrowTech);
                research.WriteByte(1);
                Assert.Equal(201, Ask(p.Client, research, TechOK, TechFail));
                // Position 4 is taken as the barrack position even though the other city has none,
                // since the ownership check must come first.
                Assert.Equal(201, Ask(p.Client, RecruitRequest(city, 4, Swordsman, 1, 1), RecruitOK, RecruitFail));
                InStream dismiss = Request(Dismiss, city);
                dismiss.WriteInt(Swordsman);
                dismiss.WriteInt(1);
                Assert.Equal(201, Ask(p.Client, dismiss, DismissOK, DismissFail));
                Assert.Equal(201, Ask(p.Client, DefenceRequest(city, Trap, 1, 1), DefenceOK, DefenceFail));
                int id;
                // Repair is checked only by the reply id here, because its Fail code is not read.
                p.Client.Send(Request(RepairRampart, city));
                p.Client.Receive(out id, RepairOK, RepairFail);
                Assert.Equal(RepairFail, id);
            }
        }

        [Fact]
        public void BackoutBuildTakesALevelDownAndCanBeCancelled()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // This gives a finished level 1 farm to take down.
                BuildAndWait(p, Farm, 2);
                // While it is being taken down it cannot be upgraded; the take-down can be cancelled.
                InStream backout = Build(BackoutBuild, p.CityID, Farm, 2);
                // false asks for a timed take-down; true would take the building down at once with
                // the demolition item, as the next test shows.
                backout.WriteBool(false);
                OutStream reply;
                // The BackoutOK reply carries city, NamedID, position, the direct flag, then the
                // target level.
                Assert.Equal(0, Ask(p.Client, backout, BackoutOK, BackoutFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte();
                Assert.False(reply.ReadBool());
                Assert.Equal(0, reply.ReadByte());                  // target level
                // The take-down makes the building busy, so an upgrade gets 202.
                Assert.Equal(202, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));

                // Cancelling returns the farm to level 1, the level it had before the take-down.
                Assert.Equal(0, Ask(p.Client, Build(CancelBackoutBuild, p.CityID, Farm, 2), CancelBackoutOK, CancelBackoutFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte();
                Assert.Equal(1, reply.ReadByte());

                backout = Build(BackoutBuild, p.CityID, Farm, 2);
                backout.WriteBool(false);
                Assert.Equal(0, Ask(p.Client, backout, BackoutOK, BackoutFail));
                // This waits for the take-down timer, and BackoutDone has the same layout, ending
                // in the new level.
                OutStream done = p.Client.Receive(BackoutDone);
                done.ReadInt(); done.ReadInt(); done.ReadByte();
                Assert.Equal(0, done.ReadByte());
                // Down to level 0 the building is gone.
                backout = Build(BackoutBuild, p.CityID, Farm, 2);
                backout.WriteBool(false);
                // A building at level 0 no longer exists, so a further backout finds nothing and
                // gets 205.
                Assert.Equal(205, Ask(p.Client, backout, BackoutOK, BackoutFail));
            }
        }

        [Fact]
        public void DirectBackoutAndAccelerateNeedTheItem()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                BuildAndWait(p, Farm, 2);
                InStream backout = Build(BackoutBuild, p.CityID, Farm, 2);
                // true asks for an immediate take-down, which needs the demolition item that the
                // bag lacks.
                backout.WriteBool(true);
                Assert.Equal(11, Ask(p.Client, backout, BackoutOK, BackoutFail));     // no demolition item in the bag

                // The farm upgrade is left running; it only gives the accelerate requests below a
                // job to target.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                InStream accelerate = Build(BuildAccelerate, p.CityID, Farm, 2);
                accelerate.WriteInt(SpeedUp);
                Assert.Equal(11, Ask(p.Client, accelerate, AccelerateOK, AccelerateFail));  // no speed-up in the bag
                accelerate = Build(BuildAccelerate, p.CityID, Farm, 2);
                // An id that is no known goods is rejected as a bad argument, 205, rather than as
                // a missing item, 11.
                accelerate.WriteInt(99999);
                Assert.Equal(205, Ask(p.Client, accelerate, AccelerateOK, AccelerateFail));

                // With the item a sawmill comes down at once, and is gone.
                BuildAndWait(p, Sawmill, 3);
                // The item is added only after the failed attempts above, so they saw an empty
                // bag.
                GiveGoods(p, Demolish);
                backout = Build(BackoutBuild, p.CityID, Sawmill, 3);
                backout.WriteBool(true);
                OutStream reply;
                // The reply's direct flag is true and the target level is 0, and there is no
                // BackoutDone to wait for.
                Assert.Equal(0, Ask(p.Client, backout, BackoutOK, BackoutFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte();
                Assert.True(reply.ReadBool());
                Assert.Equal(0, reply.ReadByte());
                // After the immediate take-down, nothing is left at position 3 to cancel.
                Assert.Equal(205, Ask(p.Client, Build(CancelBuildUpgrade, p.CityID, Sawmill, 3),
                    CancelBuildUpgradeOK, CancelBuildUpgradeFail));
            }
        }

        /// <summary>
        /// Puts one goodsID in the player's bag the way a player gets it from a card (the card
        /// stand-in holds the card, the Oper group's exchange request gives its goods).
        /// </summary>
        private static void GiveGoods(TestPlayer p, int goodsID)
        {
            // A fresh card id keeps the card row from clashing with rows from other tests or runs,
            // and each card gives one item, so a test calls this once for each item it needs.
            string card = TestPlayers.UniqueName("card");
            // The card's Box column carries the goods id that the exchange hands out.
            OperTests.Sql("INSERT INTO gameserver_signin.card (CardID, Box, CouponsID) VALUES (@p0, @p1, 0)", card, goodsID);
            InStream exchange = new InStream();
            exchange.WriteInt(-444168418);
            // The exchange request names only the card id, and the server looks up the goods from
            // the row inserted above.
            exchange.WriteString(card);
            TestPlayers.Expect(p.Client, exchange, -406681381, 850615800);
        }

        [Fact]
        public void AccelerateShortensBuildResearchAndRecruit()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // All three items are placed first: a building speed-up, a research speed-up and a
                // recruit speed-up, each used once below.
                GiveGoods(p, SpeedUp);
                GiveGoods(p, ResearchSpeedUp);
                GiveGoods(p, RecruitSpeedUp);

                // A barrack (10 s): 300 s taken off finishes it at once.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Barrack, 4, 1), BuildUpgradeOK, BuildUpgradeFail));
                // The barrack job was not doubled, so 10 s are left when the speed-up is applied.
                InStream accelerate = Build(BuildAccelerate, p.CityID, Barrack, 4);
                accelerate.WriteInt(SpeedUp);
                OutStream reply;
                Assert.Equal(0, Ask(p.Client, accelerate, AccelerateOK, AccelerateFail, out reply));
                // This skips city, NamedID, position and one more int, then reads the time block,
                // to reach the prolongTime in milliseconds.
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte(); reply.ReadInt();
                PtTimeSpend spend;
                PtTimeSpend.Read(reply, out spend);
                Assert.Equal(300000, reply.ReadInt());             // prolongTime
                DateTime start = DateTime.Now;
                // 300 s taken off a 10 s job ends it, so Done arrives within seconds.
                p.Client.Receive(BuildUpgradeDone);
                Assert.True((DateTime.Now - start).TotalSeconds < 5);
                accelerate = Build(BuildAccelerate, p.CityID, Barrack, 4);
                accelerate.WriteInt(SpeedUp);
                // Once the barrack is finished, no job is left to speed up, and the code is 202.
                Assert.Equal(202, Ask(p.Client, accelerate, AccelerateOK, AccelerateFail));   // nothing running

                InStream research = Request(TechResearch, p.CityID);
                research.WriteInt(GrowTech);
                research.WriteByte(1);
                // doubleNum 1 leaves the research at its full 10 s, so only the speed-up can
                // explain a finish within 5 s.
                Assert.Equal(0, Ask(p.Client, research, TechOK, TechFail));
                accelerate = Request(TechAccelerate, p.CityID);
                accelerate.WriteInt(GrowTech);
                accelerate.WriteInt(ResearchSpeedUp);
                // Research takes its own item kind, ResearchSpeedUp. The building speed-up is
                // refused for research in the technology test.
                Assert.Equal(0, Ask(p.Client, accelerate, TechAccelerateOK, TechAccelerateFail));
                start = DateTime.Now;
                p.Client.Receive(TechDone);
                Assert.True((DateTime.Now - start).TotalSeconds < 5);

                // Ten soldiers take 50 s; half of what is left is taken off.
                Assert.Equal(0, Ask(p.Client, RecruitRequest(p.CityID, 4, Swordsman, 10, 1), RecruitOK, RecruitFail, out reply));
                // The reply is read as city, barrack position, soldier, number, then the order's
                // id string. The accelerate and cancel requests name the order by that id.
                reply.ReadInt(); reply.ReadByte(); reply.ReadInt(); reply.ReadInt();
                string recruitID = reply.ReadString();
                // Recruit acceleration names the barrack position and the order id rather than a
                // NamedID.
                accelerate = Request(RecruitAccelerate, p.CityID);
                accelerate.WriteByte(4);
                accelerate.WriteString(recruitID);
                accelerate.WriteInt(RecruitSpeedUp);
                // The recruit accelerate OK is read as city, position, order id and one int, then
                // the time block and the prolongTime.
                Assert.Equal(0, Ask(p.Client, accelerate, RecruitAccelerateOK, RecruitAccelerateFail, out reply));
                reply.ReadInt(); reply.ReadByte(); reply.ReadString(); reply.ReadInt();
                PtTimeSpend.Read(reply, out spend);
                // Half of about 50 s remaining is about 25000 ms, so more than 10000 ms must be
                // taken off.
                Assert.True(reply.ReadInt() > 10000);               // prolongTime
                // The item is used up.
                Assert.Equal(11, Ask(p.Client, accelerate, RecruitAccelerateOK, RecruitAccelerateFail));
            }
        }

        [Fact]
        public void OfficialAndRampartUpgradeAndRepair()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The rampart (position 0) can be repaired once it stands, and only while worn.
                int id;
                // Repair is tried before any rampart stands, so it must fail.
                p.Client.Send(Request(RepairRampart, p.CityID));
                p.Client.Receive(out id, RepairOK, RepairFail);
                Assert.Equal(RepairFail, id);                        // no rampart
                // The rampart's building position is 0.
                BuildAndWait(p, Rampart, 0);
                // Stone is read just before the repair so that its cost can be measured.
                int stone = Refresh(p).CityResource.StoneNum;
                p.Client.Send(Request(RepairRampart, p.CityID));
                OutStream reply = p.Client.Receive(out id, RepairOK, RepairFail);
                Assert.Equal(RepairOK, id);
                Assert.Equal(p.CityID, reply.ReadInt());
                Assert.Equal(1000, reply.ReadInt());                // Endure of level 1
                // The repair's cost must be at least 1000 stone.
                Assert.True(Refresh(p).CityResource.StoneNum <= stone - 1000);
                p.Client.Send(Request(RepairRampart, p.CityID));
                p.Client.Receive(out id, RepairOK, RepairFail);
                Assert.Equal(RepairFail, id);                        // nothing left to repair

                // The official building (position 1) goes up a level and back.
                Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Official, 1, 2), BuildUpgradeOK, BuildUpgradeFail, out reply));
                // The level is read from the reply rather than fixed, so the check holds whatever
                // level the official building starts at.
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte();
                int level = reply.ReadByte();
                Assert.Equal(0, Ask(p.Client, Build(CancelBuildUpgrade, p.CityID, Official, 1), CancelBuildUpgradeOK, CancelBuildUpgradeFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadByte();
                // Cancelling returns the level from before the upgrade, one below its target.
                Assert.Equal(level - 1, reply.ReadByte());
            }
        }

        [Fact]
        public void TechnologyResearchFinishesAndIsQueued()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The technology query is the building query's list with the tech id in NamedID,
                // and here only its status byte is checked.
                InStream ins = Request(TechQuery, p.CityID);
                WriteQuery(ins, GrowTech, 1, 1);
                p.Client.Send(ins);
                OutStream reply = p.Client.Receive(TechQueryDone);
                reply.ReadInt();
                Assert.Equal(0, reply.ReadByte());

                InStream research = Request(TechResearch, p.CityID);
                research.WriteInt(GrowTech);
                // The last byte is doubleNum, not a level: the reply still aims at level 1, and
                // doubling halves the research to about 5 s.
                research.WriteByte(2);
                Assert.Equal(0, Ask(p.Client, research, TechOK, TechFail, out reply));
                reply.ReadInt(); reply.ReadInt();
                // The reply is read as two ints, then the target level byte.
                Assert.Equal(1, reply.ReadByte());

                // One research at a time, and not the same one twice.
                research = Request(TechResearch, p.CityID);
                research.WriteInt(LopTech);
                research.WriteByte(1);
                // A second research of a different tech during a running one gets 203, one
                // research at a time.
                Assert.Equal(203, Ask(p.Client, research, TechOK, TechFail));
                research = Request(TechResearch, p.CityID);
                research.WriteInt(GrowTech);
                research.WriteByte(1);
                // The same tech while it runs gets 202.
                Assert.Equal(202, Ask(p.Client, research, TechOK, TechFail));
                research = Request(TechResearch, p.CityID);
                research.WriteInt(999);
                research.WriteByte(1);
                Assert.Equal(205, Ask(p.Client, research, TechOK, TechFail));

                InStream accelerate = Request(TechAccelerate, p.CityID);
                accelerate.WriteInt(GrowTech);
                accelerate.WriteInt(SpeedUp);
                p.Client.Send(accelerate);
                // The tech accelerate Fail carries code 2 for an item of the wrong kind. The test
                // listens for the Fail id alone, since it expects no OK.
                Assert.Equal(2, p.Client.Receive(TechAccelerateFail).ReadInt());    // a building speed-up

                OutStream done = p.Client.Receive(TechDone);
                // TechDone starts with the user id, where the building replies start with the city
                // id.
                Assert.Equal(p.UserID, done.ReadInt());
                Assert.Equal(GrowTech, done.ReadInt());
                Assert.Equal(1, done.ReadByte());

                // Level 1 is kept: the next research aims at 2, and cancelling keeps 1.
                research = Request(TechResearch, p.CityID);
                research.WriteInt(GrowTech);
                research.WriteByte(1);
                // The finished level 1 was saved, so the next research aims at 2 even though its
                // byte is 1.
                Assert.Equal(0, Ask(p.Client, research, TechOK, TechFail, out reply));
                reply.ReadInt(); reply.ReadInt();
                Assert.Equal(2, reply.ReadByte());
                InStream cancel = Request(CancelTech, p.CityID);
                cancel.WriteInt(GrowTech);
                Assert.Equal(0, Ask(p.Client, cancel, CancelTechOK, CancelTechFail, out reply));
                reply.ReadInt(); reply.ReadInt();
                Assert.Equal(1, reply.ReadByte());
                cancel = Request(CancelTech, p.CityID);
                cancel.WriteInt(GrowTech);
                // After the cancel no research is running, so a second cancel gets 202.
                Assert.Equal(202, Ask(p.Client, cancel, CancelTechOK, CancelTechFail));
            }
        }

        private static InStream RecruitRequest(int cityID, byte barrackPos, int soldierID, int num, byte doubleNum)
        {
            // Recruit is laid out as id, city, barrack position byte, soldier id, number,
            // doubleNum byte.
            InStream ins = Request(Recruit, cityID);
            ins.WriteByte(barrackPos);
            ins.WriteInt(soldierID);
            ins.WriteInt(num);
            ins.WriteByte(doubleNum);
            return ins;
        }

        [Fact]
        public void SoldiersAreRecruitedCancelledAndDismissed()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // No barrack yet.
                Assert.Equal(205, Ask(p.Client, RecruitRequest(p.CityID, 4, Swordsman, 1, 1), RecruitOK, RecruitFail));
                // Recruiting needs the barrack at position 4 to be finished, not just under
                // construction.
                BuildAndWait(p, Barrack, 4);

                // The recruit query puts the barrack position before the usual query list.
                InStream query = Request(RecruitQuery, p.CityID);
                query.WriteByte(4);
                WriteQuery(query, Swordsman, 2, 1);
                p.Client.Send(query);
                OutStream reply = p.Client.Receive(RecruitQueryDone);
                reply.ReadInt(); reply.ReadByte();
                Assert.Equal(0, reply.ReadByte());

                Assert.Equal(205, Ask(p.Client, RecruitRequest(p.CityID, 4, 999, 1, 1), RecruitOK, RecruitFail));
                // 100000 soldiers cost more than a new city holds, and the code is 204.
                Assert.Equal(204, Ask(p.Client, RecruitRequest(p.CityID, 4, Swordsman, 100000, 1), RecruitOK, RecruitFail));

                // The first order trains, the second waits and is cancelled.
                Assert.Equal(0, Ask(p.Client, RecruitRequest(p.CityID, 4, Swordsman, 2, 2), RecruitOK, RecruitFail, out reply));
                // Two soldiers at 5 s each, doubled, take about 5 s in all, and this order trains
                // first.
                reply.ReadInt(); reply.ReadByte(); reply.ReadInt();
                Assert.Equal(2, reply.ReadInt());
                string first = reply.ReadString();
                // The second order's reply goes on past the order id with a time block and a
                // waiting flag.
                Assert.Equal(0, Ask(p.Client, RecruitRequest(p.CityID, 4, Swordsman, 1, 1), RecruitOK, RecruitFail, out reply));
                reply.ReadInt(); reply.ReadByte(); reply.ReadInt(); reply.ReadInt();
                string second = reply.ReadString();
                PtTimeSpend spend;
                PtTimeSpend.Read(reply, out spend);
                Assert.True(reply.ReadBool());                      // waiting
                // One training order plus one waiting order fill the barrack, so a third gets 203.
                Assert.Equal(203, Ask(p.Client, RecruitRequest(p.CityID, 4, Swordsman, 1, 1), RecruitOK, RecruitFail));

                InStream accelerate = Request(RecruitAccelerate, p.CityID);
                accelerate.WriteByte(4);
                accelerate.WriteString(first);
                accelerate.WriteInt(SpeedUp);
                // A building speed-up on a recruit order is the wrong item kind, code 2.
                Assert.Equal(2, Ask(p.Client, accelerate, RecruitAccelerateOK, RecruitAccelerateFail));   // a building speed-up

                InStream cancel = Request(CancelRecruit, p.CityID);
                cancel.WriteByte(4);
                cancel.WriteString(second);
                Assert.Equal(0, Ask(p.Client, cancel, CancelRecruitOK, CancelRecruitFail));
                // Resending the same cancel finds the order gone, 205.
                Assert.Equal(205, Ask(p.Client, cancel, CancelRecruitOK, CancelRecruitFail));

                // The Done reply names the first order's id, showing that the cancelled second
                // order did not train.
                OutStream done = p.Client.Receive(TrainDone);
                Assert.Equal(p.CityID, done.ReadInt());
                done.ReadByte();
                Assert.Equal(Swordsman, done.ReadInt());
                Assert.Equal(first, done.ReadString());

                // Two soldiers are held: one is dismissed, three cannot be.
                InStream dismiss = Request(Dismiss, p.CityID);
                dismiss.WriteInt(Swordsman);
                dismiss.WriteInt(1);
                // The dismiss reply's last int is the number of that soldier left, 2 − 1 = 1.
                Assert.Equal(0, Ask(p.Client, dismiss, DismissOK, DismissFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadInt();
                Assert.Equal(1, reply.ReadInt());
                dismiss = Request(Dismiss, p.CityID);
                dismiss.WriteInt(Swordsman);
                dismiss.WriteInt(3);
                // Three is more than the one soldier left, so it gets 205.
                Assert.Equal(205, Ask(p.Client, dismiss, DismissOK, DismissFail));
            }
        }

        private static InStream DefenceRequest(int cityID, int defenceID, int num, byte doubleNum)
        {
            // BuildDefence names no position: it is id, city, defence id, number, doubleNum byte.
            InStream ins = Request(BuildDefence, cityID);
            ins.WriteInt(defenceID);
            ins.WriteInt(num);
            ins.WriteByte(doubleNum);
            return ins;
        }

        [Fact]
        public void DefencesAreBuiltCancelledAndTakenDown()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Without a rampart there is no room for defences.
                Assert.Equal(204, Ask(p.Client, DefenceRequest(p.CityID, Trap, 1, 1), DefenceOK, DefenceFail));
                // The rampart at position 0 gives the space that the defences use.
                BuildAndWait(p, Rampart, 0);

                InStream query = Request(DefenceQuery, p.CityID);
                WriteQuery(query, Trap, 2, 1);
                p.Client.Send(query);
                OutStream reply = p.Client.Receive(DefenceQueryDone);
                reply.ReadInt();
                Assert.Equal(0, reply.ReadByte());

                Assert.Equal(205, Ask(p.Client, DefenceRequest(p.CityID, 999, 1, 1), DefenceOK, DefenceFail));
                // 1000 traps go past the rampart's space, and the code is the same 204 as for no
                // rampart.
                Assert.Equal(204, Ask(p.Client, DefenceRequest(p.CityID, Trap, 1000, 1), DefenceOK, DefenceFail));   // rampart space 100

                // The OK reply is read as three ints, then the order id that cancel and Done use.
                Assert.Equal(0, Ask(p.Client, DefenceRequest(p.CityID, Trap, 2, 2), DefenceOK, DefenceFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadInt();
                string first = reply.ReadString();
                Assert.Equal(0, Ask(p.Client, DefenceRequest(p.CityID, Trap, 1, 1), DefenceOK, DefenceFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadInt();
                string second = reply.ReadString();
                // Cancel names only the order id, without a defence id or a number.
                InStream cancel = Request(CancelDefence, p.CityID);
                cancel.WriteString(second);
                Assert.Equal(0, Ask(p.Client, cancel, CancelDefenceOK, CancelDefenceFail));
                Assert.Equal(205, Ask(p.Client, cancel, CancelDefenceOK, CancelDefenceFail));

                // DefenceDone carries the id of the first order, which confirms that the second
                // was cancelled.
                OutStream done = p.Client.Receive(DefenceDone);
                done.ReadInt();
                Assert.Equal(Trap, done.ReadInt());
                Assert.Equal(first, done.ReadString());

                InStream backout = Request(BackoutDefence, p.CityID);
                backout.WriteInt(Trap);
                backout.WriteInt(1);
                // The backout reply ends in the number of that defence left, 2 − 1 = 1.
                Assert.Equal(0, Ask(p.Client, backout, BackoutDefenceOK, BackoutDefenceFail, out reply));
                reply.ReadInt(); reply.ReadInt(); reply.ReadInt();
                Assert.Equal(1, reply.ReadInt());                   // left
                backout = Request(BackoutDefence, p.CityID);
                backout.WriteInt(Trap);
                backout.WriteInt(5);
                // Five traps is more than the one left, so it gets 205.
                Assert.Equal(205, Ask(p.Client, backout, BackoutDefenceOK, BackoutDefenceFail));
            }
        }

        /// <summary>
        /// A server process of its own: what the jobs built, researched, trained, repaired and
        /// started is loaded again after a restart (SIGTERM), a work still running included.
        /// </summary>
        [Fact]
        public void TheCityKeepsItsBuildingsAcrossARestart()
        {
            // A separate port and database let this server be stopped and started again without
            // touching the shared server that the other tests use.
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_buildrestart");
            string loginName;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                // The login name is kept because the second process must log back in as the same
                // player, not make a new one.
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    // Barrack and rampart are doubled, each about 5 s, and both are waited for
                    // below.
                    Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Barrack, 4, 2), BuildUpgradeOK, BuildUpgradeFail));
                    Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Rampart, 0, 2), BuildUpgradeOK, BuildUpgradeFail));
                    InStream research = Request(TechResearch, p.CityID);
                    research.WriteInt(GrowTech);
                    research.WriteByte(2);
                    Assert.Equal(0, Ask(p.Client, research, TechOK, TechFail));
                    // The two Done replies are read without checking their order or their content.
                    p.Client.Receive(BuildUpgradeDone);
                    p.Client.Receive(BuildUpgradeDone);
                    p.Client.Receive(TechDone);
                    p.Client.Send(Request(RepairRampart, p.CityID));
                    p.Client.Receive(RepairOK);
                    // The repair comes after the rampart has finished, since it needs a rampart
                    // standing.
                    Assert.Equal(0, Ask(p.Client, RecruitRequest(p.CityID, 4, Swordsman, 2, 2), RecruitOK, RecruitFail));
                    Assert.Equal(0, Ask(p.Client, DefenceRequest(p.CityID, Trap, 2, 2), DefenceOK, DefenceFail));
                    p.Client.Receive(TrainDone);
                    p.Client.Receive(DefenceDone);
                    // The farm upgrade with doubleNum 1 is still running when the server stops,
                    // which gives the unfinished job the restart must keep.
                    Assert.Equal(0, Ask(p.Client, Upgrade(p.CityID, Farm, 2, 1), BuildUpgradeOK, BuildUpgradeFail));
                }
                // The second process reuses the port and database, so the first is stopped, and
                // its result checked, before that.
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                // The login uses the saved name and the shared test password, and the list reply
                // that follows gives the current city.
                TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                InStream enter = new InStream();
                enter.WriteInt(TestPlayers.EnterCityRequest);
                enter.WriteInt(TestPlayers.ReadCurrentCityID(client.Receive(TestPlayers.RefreshEmperorAndCityList)));
                PtCityInfo city;
                PtCityInfo.Read(TestPlayers.Expect(client, enter, TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
                // Index 0 is taken as the barrack, and the position check confirms that it is the
                // one at 4.
                PtCityManageBuildInfo barrack = (PtCityManageBuildInfo)city.CityManageBuildList[0];
                Assert.Equal(4, barrack.Position);
                Assert.Equal(1, barrack.Level);
                Assert.Equal(1, city.RampartLevel);
                Assert.Equal(1000, city.Endurance);
                Assert.Equal(1, ((PtCityTechnologyInfo)city.CityTechnologyList[0]).Level);
                Assert.Equal(2, ((PtCitySoldierInfo)city.CitySoldierList[0]).Num);
                Assert.Equal(2, ((PtCityDefenceInfo)city.CityDefenceList[0]).Num);
                PtCityResourceBuildInfo farm = (PtCityResourceBuildInfo)city.CityResourceBuildList[0];
                // The unfinished farm is loaded with its building status rather than dropped or
                // finished.
                Assert.Equal(EnumBuildStatus.Building, farm.BuildStatus);   // still being built
                server.Stop();
            }
        }
    }
}
