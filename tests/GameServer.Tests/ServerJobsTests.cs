using System;
using System.IO;
using System.Threading;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// What the server does by itself, seen by a client: the timers re-armed after a restart, the
    /// idle sessions, the point fight at its time.
    /// </summary>
    [Collection("server")]
    public class ServerJobsTests
    {
        private const int Ping = -1631971722, PingReply = 1360438950, ActivePing = 1658061966;
        private const int ActiveTimeOut = -853893500, CloseTimeOut = 826941152;
        private const int BuildUpgrade = -633842058, BuildUpgradeOK = 614447503, BuildUpgradeFail = 1695257369,
            BuildUpgradeDone = -429314519;
        private const int Farm = 9;
        /// <summary>
        /// How far ahead of now a test puts a time: past the start-ups and logins that come first,
        /// also on a loaded machine.
        /// </summary>
        private const int Lead = 75;
        private const int MailNotify = 708157572, UpdateHortationClue = -726455117, ChatMessage = -766932369;
        private const int RefreshResource = -751737688, RefreshResourceReply = -1106786255, Wood = 6;
        private const int EnslaveAutoRelease = 1252409646, EnslaveReleaseMe = 1074593162;
        private const int ReleaseCaptive = -1858897040, ReleaseCaptiveOK = 1553810902, ReleaseCaptiveFail = -761563697;

        private readonly ServerFixture _server;

        public ServerJobsTests(ServerFixture server)
        {
            _server = server;
        }

        private static InStream PingRequest()
        {
            InStream ins = TestPlayers.Request(Ping);
            ins.WriteInt(1);
            return ins;
        }

        /// <summary>
        /// Waits up to the given time for one of the frames, pinging (OnPing, which is no activity)
        /// every 10 s so that no read waits longer than the client's read timeout.
        /// </summary>
        private static int WaitFor(TestClient client, TimeSpan timeout, params int[] ids)
        {
            OutStream reader;
            return WaitFor(client, timeout, out reader, ids);
        }

        private static int WaitFor(TestClient client, TimeSpan timeout, out OutStream reader, params int[] ids)
        {
            int[] all = new int[ids.Length + 1];
            ids.CopyTo(all, 0);
            all[ids.Length] = PingReply;
            DateTime until = DateTime.Now + timeout;
            while (DateTime.Now < until)
            {
                client.Send(PingRequest());
                int id;
                reader = client.Receive(out id, all);
                if (id != PingReply)
                    return id;
                Thread.Sleep(10000);
            }
            throw new TimeoutException("none of the frames came within " + timeout);
        }

        /// <summary>
        /// A farm started before a restart is re-armed from the saved city at start-up: it finishes
        /// at its time, once (one Done, the level goes up by one).
        /// </summary>
        [Fact]
        public void ABuildRunningAtARestartFinishesOnceAfterIt()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobsbuild");
            ServerProcess.Sql(database, "update resourcebuildlevel set BuildSpendSecond = " + Lead + " where NamedID = 9 and Level = 1");
            string loginName;
            int cityID;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    cityID = p.CityID;
                    InStream upgrade = TestPlayers.Request(BuildUpgrade);
                    upgrade.WriteInt(p.CityID);
                    upgrade.WriteInt(Farm);
                    upgrade.WriteByte(2);
                    upgrade.WriteByte(1);
                    TestPlayers.Expect(p.Client, upgrade, BuildUpgradeOK, BuildUpgradeFail);
                }
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                Assert.Equal(BuildUpgradeDone, WaitFor(client, TimeSpan.FromSeconds(2 * Lead), BuildUpgradeDone));
                Thread.Sleep(3000);
                client.Send(PingRequest());
                int id;
                client.Receive(out id, BuildUpgradeDone, PingReply);
                Assert.Equal(PingReply, id);

                InStream enter = TestPlayers.Request(TestPlayers.EnterCityRequest);
                enter.WriteInt(cityID);
                PtCityInfo city;
                PtCityInfo.Read(TestPlayers.Expect(client, enter, TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
                foreach (PtCityResourceBuildInfo build in city.CityResourceBuildList)
                {
                    if (build.Position == 2)
                    {
                        Assert.Equal(Farm, (int)build.BuildNamedID);
                        Assert.Equal(1, build.Level);
                    }
                }
                server.Stop();
            }
        }

        /// <summary>
        /// A player who sends no active ping is asked (OnActiveTimeOut) and, still silent at the
        /// next check, told (OnCloseTimeOut) and closed; one who answers the question stays.
        /// </summary>
        [Fact]
        public void AnIdleSessionIsAskedThenClosed()
        {
            TestPlayer silent = TestPlayers.New(_server);
            try
            {
                using (TestPlayer answering = TestPlayers.New(_server))
                {
                    Assert.Equal(ActiveTimeOut, WaitFor(silent.Client, TimeSpan.FromMinutes(3), ActiveTimeOut));
                    Assert.Equal(ActiveTimeOut, WaitFor(answering.Client, TimeSpan.FromMinutes(1), ActiveTimeOut));
                    answering.Client.Send(TestPlayers.Request(ActivePing));

                    // No pings here: one written after the server closed the session would fail
                    // before the close frame is read. A read times out after a minute.
                    DateTime until = DateTime.Now.AddMinutes(2);
                    while (true)
                    {
                        try
                        {
                            silent.Client.Receive(CloseTimeOut);
                            break;
                        }
                        catch (IOException) when (DateTime.Now < until)
                        {
                        }
                    }
                    Assert.Throws<EndOfStreamException>(() => silent.Client.Receive(PingReply));

                    answering.Client.Send(PingRequest());
                    int id;
                    answering.Client.Receive(out id, CloseTimeOut, PingReply);
                    Assert.Equal(PingReply, id);
                }
            }
            finally
            {
                silent.Client.Dispose();   // closed by the server: no logout to send
            }
        }

        /// <summary>
        /// The round stored for a few seconds from now starts at its time (not before) and, with no
        /// point to fight for, closes at once: the next round is put on the configured week day and
        /// hour.
        /// </summary>
        [Fact]
        public void ThePointFightStartsAtItsTimeAndTheNextRoundIsScheduled()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobspoint");
            DateTime start = DateTime.Now.AddSeconds(Lead);
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            ServerProcess.Sql(database, string.Format("delete from strongpointfighttime; insert into strongpointfighttime(LastStartTime, LastEndTime, NextStartTime, NextEndTime) values ('{0:yyyy-MM-dd HH:mm:ss}', '{1:yyyy-MM-dd HH:mm:ss}', '{2:yyyy-MM-dd HH:mm:ss}', '{3:yyyy-MM-dd HH:mm:ss}')",
                start.AddDays(-7), start.AddDays(-7).AddHours(1), start, start.AddHours(1)));
            using (ServerProcess server = new ServerProcess(port, database))
            {
                string started = "AllPointFightStart : StartTime = " + start.ToString("yyyy-MM-dd HH:mm:ss");
                Assert.DoesNotContain(started, server.Log);
                DateTime until = DateTime.Now.AddSeconds(2 * Lead);
                while (!server.Log.Contains(started) && DateTime.Now < until)
                    Thread.Sleep(200);
                Assert.Contains(started, server.Log);
                Assert.True(DateTime.Now >= start.AddSeconds(-1));   // the database keeps whole seconds

                DateTime next = DateTime.Now.Date.AddHours(20);
                while (next.DayOfWeek != ServerFixture.PointFightWeekDay || next <= DateTime.Now)
                    next = next.AddDays(1);
                until = DateTime.Now.AddSeconds(10);
                string over = "AllPointFightOver : NextStartTime = " + next.ToString("yyyy-MM-dd HH:mm:ss");
                while (!server.Log.Contains(over) && DateTime.Now < until)
                    Thread.Sleep(200);
                Assert.Contains(over, server.Log);
                server.Stop();
            }
        }

        private const int PointInfo = 677794021, PointInfoOK = 803738409, PointInfoFail = 52838268;
        private const int PartIn = 1303719297, PartInOK = 1626330039, PartInFail = 262955069;
        private const int Offer = -1705036840, OfferOK = 865462059, OfferFail = 1301121935;
        private const int GeneralSet = 1070024077, GeneralSetOK = 368023436, GeneralSetFail = 1014428810;
        private const int BattleReady = 237076327, BeachHeadInfo = -1554679461, BattleIcon = -1269914303, OwnerChanged = -1705924973;
        private const int StartTime = -484599226, StartTimeReply = 98482660;
        private const int InfluenceMap = -1377164671, InfluenceMapReply = 1551686966;
        private const int Battle = -607008189, BattleOK = -1373541175, BattleFail = -1270249109;

        /// <summary>
        /// The client founds a guild (its city has the temple and the gold) and reads its id.
        /// </summary>
        private static int FoundGuild(TestClient client)
        {
            InStream create = TestPlayers.Request(GuildProtocolServer.METHOD.RequestID_GuildCreate);
            create.WriteString(TestPlayers.UniqueName("g"));
            create.WriteInt(0);
            create.WriteString("qq");
            client.Send(create);
            Assert.Equal(0, client.Receive(GuildProtocolServer.METHOD.CallbackID_GuildCreateResult).ReadInt());
            for (int i = 0; i < 100; i++)
            {
                client.Send(TestPlayers.Request(PointInfo));
                int id;
                OutStream os = client.Receive(out id, PointInfoOK, PointInfoFail);
                if (id == PointInfoOK)
                {
                    os.ReadBool();
                    PtByteList bytes;
                    PtByteList.Read(os, out bytes);
                    byte[] raw = new byte[bytes.Count];
                    bytes.CopyTo(raw);
                    PtGuildPointInfo info;
                    PtGuildPointInfo.Read(new OutStream(raw), out info);
                    return info.GuildID;
                }
                Thread.Sleep(100);
            }
            throw new Exception("the guild was not founded");
        }

        private static PtStrongPointInfo StrongPoint(TestClient client, int pointID)
        {
            client.Send(TestPlayers.Request(InfluenceMap));
            PtStrongPointList points;
            PtStrongPointList.Read(client.Receive(InfluenceMapReply), out points);
            foreach (PtStrongPointInfo point in points)
            {
                if (point.PointID == pointID)
                    return point;
            }
            throw new Exception("no strong point " + pointID);
        }

        /// <summary>
        /// The one small round of the point's battle, as the battle info request shows it.
        /// </summary>
        private static PtSmallRound PointBattle(TestClient client, int pointID)
        {
            InStream ins = TestPlayers.Request(Battle);
            ins.WriteInt(pointID);
            OutStream os = TestPlayers.Expect(client, ins, BattleOK, BattleFail);
            Assert.Equal(pointID, os.ReadInt());
            PtBigRoundList rounds;
            PtBigRoundList.Read(os, out rounds);
            PtRoundInfo round = (PtRoundInfo)Assert.Single(((PtBigRound)Assert.Single(rounds)).RoundInfoList);
            return (PtSmallRound)Assert.Single(round.SmallRoundList);
        }

        private static DateTime NextPointFight(TestClient client)
        {
            client.Send(TestPlayers.Request(StartTime));
            return DateTime.Parse(client.Receive(StartTimeReply).ReadString());
        }

        /// <summary>
        /// The chairman offers his city's general and soldiers to his guild and places the general
        /// on the point leading them.
        /// </summary>
        private static void PlaceGeneral(TestClient client, int cityID, int pointID, int soldierID, int lead)
        {
            InStream enter = TestPlayers.Request(TestPlayers.EnterCityRequest);
            enter.WriteInt(cityID);
            PtCityInfo city;
            PtCityInfo.Read(TestPlayers.Expect(client, enter, TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
            string general = ((PtGeneralInfo)city.CityGeneralList[0]).Name;
            InStream offer = TestPlayers.Request(Offer);
            offer.WriteInt(cityID);
            PtStringList generals = new PtStringList();
            generals.Add(general);
            PtStringList.Write(offer, generals);
            PtGuildSoldierList soldiers = new PtGuildSoldierList();
            soldiers.Add(new PtGuildSoldierInfo { SoldierID = soldierID, Num = lead });
            PtGuildSoldierList.Write(offer, soldiers);
            PtGuildGoodsTakeList.Write(offer, new PtGuildGoodsTakeList());
            TestPlayers.Expect(client, offer, OfferOK, OfferFail);

            InStream place = TestPlayers.Request(GeneralSet);
            place.WriteInt(pointID);
            PtGuildGeneralSetList set = new PtGuildGeneralSetList();
            set.Add(new PtGuildGeneralSetInfo { OrderID = 1, GeneralName = general, SoldierID = soldierID, TakeNum = lead });
            PtGuildGeneralSetList.Write(place, set);
            PtGuildGoodsTakeList.Write(place, new PtGuildGoodsTakeList());
            TestPlayers.Expect(client, place, GeneralSetOK, GeneralSetFail);
        }

        private static void Login(TestClient client, string loginName)
        {
            TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
        }

        /// <summary>
        /// A guild owning strong point 1 and one that signed up to attack it, each with a general
        /// leading soldiers, fight at the round's time: both chairmen are shown the battle and get
        /// ready, the armies fight, the weaker owner loses, both are told of the new owner, the
        /// winner gets the prize letter, the next round is the configured one; the new owner and
        /// the round's report stay after a restart.
        /// </summary>
        [Fact]
        public void GuildsFightForAPointAndTheWinnerHoldsIt()
        {
            const int point = 1, soldierID = 1;
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobspointfight");
            int ownerGuild, attackGuild;
            TestPlayer[] players = ServerProcess.PlayersOfAFirstRun(port, database, 2);
            string ownerName = players[0].LoginName, attackerName = players[1].LoginName;
            int ownerCityID = players[0].CityID, attackerCityID = players[1].CityID;
            // What founding a guild needs (a level-2 guild temple, 20000 gold), and soldiers to offer.
            ServerProcess.Sql(database, string.Format("insert into citymanagebuildinfo(CityID, Position, NamedID, Level) values ({0}, 99, 29, 2), ({1}, 99, 29, 2); " +
                "update cityinfo set Gold = Gold + 20000 where CityID in ({0}, {1}); " +
                "insert into citysoldierinfo(CityID, SoldierID, Num) values ({0}, {2}, 100), ({1}, {2}, 100) on duplicate key update Num = 100", ownerCityID, attackerCityID, soldierID));
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestClient owner = server.Connect())
                using (TestClient attacker = server.Connect())
                {
                    Login(owner, ownerName);
                    Login(attacker, attackerName);
                    ownerGuild = FoundGuild(owner);
                    attackGuild = FoundGuild(attacker);

                    InStream partIn = TestPlayers.Request(PartIn);
                    partIn.WriteInt(point);
                    partIn.WriteByte(2);   // main attack
                    partIn.WriteInt(0);
                    TestPlayers.Expect(attacker, partIn, PartInOK, PartInFail);

                    PlaceGeneral(attacker, attackerCityID, point, soldierID, 20);
                }
                Assert.Equal(0, server.Stop());
            }
            DateTime start = DateTime.Now.AddSeconds(Lead);
            ServerProcess.Sql(database, string.Format("update strongpointinfo set OwnerGuildID = {0} where PointID = {1}; " +
                "delete from strongpointfighttime; insert into strongpointfighttime(LastStartTime, LastEndTime, NextStartTime, NextEndTime) values ('{2:yyyy-MM-dd HH:mm:ss}', '{3:yyyy-MM-dd HH:mm:ss}', '{4:yyyy-MM-dd HH:mm:ss}', '{5:yyyy-MM-dd HH:mm:ss}')",
                ownerGuild, point, start.AddDays(-7), start.AddDays(-7).AddHours(1), start, start.AddHours(1)));
            DateTime next = DateTime.Now.Date.AddHours(20);   // the config: the tests' week day, 20:00
            while (next.DayOfWeek != ServerFixture.PointFightWeekDay || next <= start)
                next = next.AddDays(1);
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestClient owner = server.Connect())
                using (TestClient attacker = server.Connect())
                {
                    Login(owner, ownerName);
                    Login(attacker, attackerName);
                    PlaceGeneral(owner, ownerCityID, point, soldierID, 1);   // the owner's defence: weaker
                    Assert.Equal(BeachHeadInfo, WaitFor(attacker, TimeSpan.FromSeconds(2 * Lead), BeachHeadInfo));
                    Assert.True(DateTime.Now >= start.AddSeconds(-1));
                    Assert.Equal(BeachHeadInfo, WaitFor(owner, TimeSpan.FromSeconds(10), BeachHeadInfo));
                    foreach (TestClient chairman in new TestClient[] { attacker, owner })
                    {
                        InStream ready = TestPlayers.Request(BattleReady);
                        ready.WriteInt(point);
                        GuildOrderList.Write(ready, new GuildOrderList());
                        PtBattleAlloSoldierInfoList.Write(ready, new PtBattleAlloSoldierInfoList());
                        chairman.Send(ready);
                    }
                    OutStream icon;   // both ready: the two armies fight
                    Assert.Equal(BattleIcon, WaitFor(attacker, TimeSpan.FromSeconds(30), out icon, BattleIcon));
                    Assert.Equal(point, icon.ReadInt());
                    foreach (TestClient chairman in new TestClient[] { owner, attacker })
                    {
                        OutStream changed;
                        Assert.Equal(OwnerChanged, WaitFor(chairman, TimeSpan.FromMinutes(2), out changed, OwnerChanged));
                        Assert.Equal(ownerGuild, changed.ReadInt());
                        Assert.Equal(attackGuild, changed.ReadInt());
                    }
                    Assert.Equal(MailNotify, WaitFor(attacker, TimeSpan.FromSeconds(10), MailNotify));
                    Assert.Equal(attackGuild, StrongPoint(owner, point).OwnerGuildID);
                    Assert.Equal(next, NextPointFight(owner));
                    PtSmallRound fought = PointBattle(owner, point);
                    Assert.True(fought.LeftWin && !fought.RightWin && !fought.IsFighting);
                }
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient owner = server.Connect())
            {
                Login(owner, ownerName);
                Assert.Equal(attackGuild, StrongPoint(owner, point).OwnerGuildID);
                Assert.Equal(next, NextPointFight(owner));
                Assert.True(PointBattle(owner, point).LeftWin);   // the report saved with the round
                server.Stop();
            }
        }

        /// <summary>
        /// A vassal held for EnslaveAutoFreeHours (168, the config) is freed at that time, also when
        /// it was taken before a restart: the laird and the vassal are told.
        /// </summary>
        [Fact]
        public void AVassalIsFreedWhenItsTimeComesAfterARestart()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobsvassal");
            TestPlayer[] players = ServerProcess.PlayersOfAFirstRun(port, database, 2);
            string lairdName = players[0].LoginName, vassalName = players[1].LoginName;
            int lairdUserID = players[0].UserID, lairdCityID = players[0].CityID, vassalUserID = players[1].UserID, vassalCityID = players[1].CityID;
            DateTime enslaved = DateTime.Now.AddHours(-168).AddSeconds(Lead);
            ServerProcess.Sql(database, string.Format("insert into cityenslaveinfo(UserID, CityID, EnslaveTime, LastLevyTime, LairdUserID, LairdCityID) values ({0}, {1}, '{2:yyyy-MM-dd HH:mm:ss}', '{2:yyyy-MM-dd HH:mm:ss}', {3}, {4})",
                vassalUserID, vassalCityID, enslaved, lairdUserID, lairdCityID));
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient laird = server.Connect())
            using (TestClient vassal = server.Connect())
            {
                TestPlayers.Expect(laird, TestPlayers.Login(lairdName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                TestPlayers.Expect(vassal, TestPlayers.Login(vassalName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                OutStream released;
                Assert.Equal(EnslaveAutoRelease, WaitFor(laird, TimeSpan.FromSeconds(2 * Lead), out released, EnslaveAutoRelease));
                Assert.True(DateTime.Now >= enslaved.AddHours(168).AddSeconds(-1));   // the database keeps whole seconds
                Assert.Equal(lairdCityID, released.ReadInt());
                Assert.Equal(vassalCityID, released.ReadInt());
                Assert.Equal(EnslaveReleaseMe, WaitFor(vassal, TimeSpan.FromSeconds(10), out released, EnslaveReleaseMe));
                Assert.Equal(lairdCityID, released.ReadInt());
                Assert.Equal(vassalCityID, released.ReadInt());
                server.Stop();
            }
        }

        private static bool HasGeneral(TestClient client, int cityID, string name)
        {
            InStream enter = TestPlayers.Request(TestPlayers.EnterCityRequest);
            enter.WriteInt(cityID);
            PtCityInfo city;
            PtCityInfo.Read(TestPlayers.Expect(client, enter, TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
            foreach (PtGeneralInfo general in city.CityGeneralList)
            {
                if (general.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A captive general is released seven days after his capture, also when he was taken
        /// before a restart; the release is saved (he is gone after the next restart too), as is one
        /// his captor releases (his equipment to the bag first, no exception in the log).
        /// </summary>
        [Fact]
        public void ACaptiveGeneralIsReleasedWhenHisTimeComesAfterARestart()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobscaptive");
            TestPlayer first = ServerProcess.PlayersOfAFirstRun(port, database, 1)[0];
            string loginName = first.LoginName;
            int cityID = first.CityID;
            string captive = TestPlayers.UniqueName("g"), released = TestPlayers.UniqueName("g");
            DateTime captured = DateTime.Now.AddDays(-7).AddSeconds(Lead);
            ServerProcess.Sql(database, string.Format("create temporary table g as select * from citygeneralinfo where CityID = {0} limit 1; " +
                "update g set Name = '{1}', ShowName = '{1}', State = 2, RaptiveTime = '{2:yyyy-MM-dd HH:mm:ss}'; " +
                "insert into citygeneralinfo select * from g; update g set Name = '{3}', ShowName = '{3}', RaptiveTime = now(); " +
                "insert into citygeneralinfo select * from g; insert into citygeneralequipinfo (EquipUniqueID, GoodsID, EquipPos, isTie, GeneralName) " +
                "values ({0}, 101, 3, 1, '{3}')", cityID, captive, captured, released));
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestClient client = server.Connect())
                {
                    TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                    Assert.True(HasGeneral(client, cityID, captive));
                    InStream release = TestPlayers.Request(ReleaseCaptive, cityID);   // a second one, released by his captor
                    release.WriteString(released);
                    TestPlayers.Expect(client, release, ReleaseCaptiveOK, ReleaseCaptiveFail);
                    Assert.False(HasGeneral(client, cityID, released));
                    DateTime until = DateTime.Now.AddSeconds(2 * Lead);
                    while (HasGeneral(client, cityID, captive) && DateTime.Now < until)
                        Thread.Sleep(2000);
                    Assert.True(DateTime.Now >= captured.AddDays(7).AddSeconds(-1));   // the database keeps whole seconds
                    Assert.False(HasGeneral(client, cityID, captive));
                }
                Assert.Equal(0, server.Stop());
                Assert.DoesNotContain("Exception", server.Log);
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                Assert.False(HasGeneral(client, cityID, captive));
                Assert.False(HasGeneral(client, cityID, released));
                server.Stop();
            }
        }

        /// <summary>
        /// A bourse listing not sold within its wait time (hours, the config's IsBourseSpeed 0) is
        /// taken back when the time comes, also when it was listed before a restart (the seller
        /// online, his bag empty): he gets a letter and the goods back, and it leaves his listings.
        /// </summary>
        [Fact]
        public void AnUnsoldBourseListingExpiresAtItsTimeAfterARestart()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobsbourse");
            TestPlayer first = ServerProcess.PlayersOfAFirstRun(port, database, 1)[0];
            string loginName = first.LoginName;
            int userID = first.UserID;
            DateTime shown = DateTime.Now.AddHours(-1).AddSeconds(Lead);
            ServerProcess.Sql(database, string.Format("insert into boursemerchandise(BourseID, Type, GoodsID, Name, Bargainor, Num, Money, ShowTime, WaitTime) values (1, 1, 1, 'Drill', {0}, 2, 100, '{1:yyyy-MM-dd HH:mm:ss}', 1); " +
                "insert into boursegoods(BourseID, GoodsID, Num) values (1, 1, 2)", userID, shown));
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestClient client = server.Connect())
                {
                    TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                    OutStream notify;
                    Assert.Equal(MailNotify, WaitFor(client, TimeSpan.FromSeconds(2 * Lead), out notify, MailNotify));
                    Assert.True(DateTime.Now >= shown.AddHours(1).AddSeconds(-1));   // the database keeps whole seconds
                    Assert.Equal(1, notify.ReadInt());
                    Thread.Sleep(2000);   // the letter and the goods are saved on two database channels
                    client.Send(TestPlayers.Request(TestPlayers.LogoutRequest));
                }
                using (TestClient client = server.Connect())
                {
                    TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                    TestPlayer seller = new TestPlayer { Client = client };
                    DateTime until = DateTime.Now.AddSeconds(10);   // the bag is loaded after the login reply
                    while (!MallTests.Bag(seller).ContainsKey(1) && DateTime.Now < until)
                        Thread.Sleep(500);
                    Assert.Equal(2, MallTests.Bag(seller)[1]);   // the 2 Drills are back
                    OutStream os = MallTests.Ask(seller, MallTests.Request(MallTests.UserMerchandiseList, first.CityID, 0), (FengShenProtocolServer.MallCallback.EnumProtocol)MallTests.UserListOK);
                    Assert.Equal(0, os.Skip(8));   // and gone from his listings
                }
                server.Stop();
            }
        }

        private static PtCityRefreshInfo Refresh(TestClient client, int cityID)
        {
            InStream ins = TestPlayers.Request(RefreshResource);
            ins.WriteInt(cityID);
            client.Send(ins);
            PtCityRefreshInfo info;
            PtCityRefreshInfo.Read(client.Receive(RefreshResourceReply), out info);
            return info;
        }

        /// <summary>
        /// Waits for a pushed resource refresh that satisfies the check.
        /// </summary>
        private static void WaitForRefresh(TestClient client, TimeSpan timeout, Func<PtCityRefreshInfo, bool> check)
        {
            DateTime until = DateTime.Now + timeout;
            while (true)
            {
                OutStream os;
                WaitFor(client, until - DateTime.Now, out os, RefreshResourceReply);
                PtCityRefreshInfo info;
                PtCityRefreshInfo.Read(os, out info);
                if (check(info))
                    return;
            }
        }

        /// <summary>
        /// A merchant deal under way at a restart (the seller's offer and the buyer's purchase) is
        /// completed at its deal time: the buyer gets the wood, the seller the price.
        /// </summary>
        [Fact]
        public void AMerchantDealUnderWayAtARestartIsCompletedAtItsTime()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobsdeal");
            TestPlayer[] players = ServerProcess.PlayersOfAFirstRun(port, database, 2);
            string sellerName = players[0].LoginName, buyerName = players[1].LoginName;
            int sellerUserID = players[0].UserID, sellerCityID = players[0].CityID, buyerUserID = players[1].UserID, buyerCityID = players[1].CityID;
            DateTime dealTime = DateTime.Now.AddSeconds(Lead);
            // 5000 wood at 10 gold the hundred: 500 gold.
            ServerProcess.Sql(database, string.Format("insert into deal(dealID, userID, cityID, resource, amount, price, dealTime, maxDealSeconds, status, guildDeal, type, relativeID) values " +
                "(1, {0}, {1}, {4}, 5000, 10, '{5:yyyy-MM-dd HH:mm:ss}', 3600, 1, 0, 1, 2), (2, {2}, {3}, {4}, 5000, 10, '{5:yyyy-MM-dd HH:mm:ss}', 60, 1, 0, 0, 1)",
                sellerUserID, sellerCityID, buyerUserID, buyerCityID, Wood, dealTime));
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient seller = server.Connect())
            using (TestClient buyer = server.Connect())
            {
                TestPlayers.Expect(seller, TestPlayers.Login(sellerName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                TestPlayers.Expect(buyer, TestPlayers.Login(buyerName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                int gold = Refresh(seller, sellerCityID).Gold;
                int wood = Refresh(buyer, buyerCityID).CityResource.WoodNum;
                WaitForRefresh(buyer, TimeSpan.FromSeconds(2 * Lead), r => r.CityResource.WoodNum >= wood + 5000);
                Assert.True(DateTime.Now >= dealTime.AddSeconds(-1));   // the database keeps whole seconds
                WaitForRefresh(seller, TimeSpan.FromSeconds(10), r => r.Gold >= gold + 500);
                server.Stop();
            }
        }

        /// <summary>
        /// The online reward: with HortatiOnLineSpeed 300 (the config) the first reward comes after
        /// 1 s online instead of 300; the minute check tells the player it is ready.
        /// </summary>
        [Fact]
        public void AnOnlineRewardIsAnnouncedWhenItsTimeComes()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobsreward");
            using (ServerProcess server = new ServerProcess(port, database, "<HortatiOnLineSpeed>300</HortatiOnLineSpeed>"))
            {
                string loginName;
                using (TestPlayer p = TestPlayers.New(server.Connect))
                    loginName = p.LoginName;
                using (TestClient client = server.Connect())
                {
                    TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                    Assert.Equal(UpdateHortationClue, WaitFor(client, TimeSpan.FromSeconds(75), UpdateHortationClue));
                }
                server.Stop();
            }
        }

        /// <summary>
        /// A bulletin stored to start in a few seconds and repeat every 5 s goes out through the
        /// chat server from its start time on; a player online reads it.
        /// </summary>
        [Fact]
        public void AScheduledBulletinIsSentFromItsStartTime()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_jobsbulletin");
            string context = TestPlayers.UniqueName("bulletin");
            DateTime startTime = DateTime.Now.AddSeconds(Lead);
            ServerProcess.Sql(database, string.Format("insert into bulletininfo(BulletinID, IssueTime, IssueGm, Context, StartTime, EndTime, SendInterval) values (1, '{0:yyyy-MM-dd HH:mm:ss}', 'gm', '{1}', '{2:yyyy-MM-dd HH:mm:ss}', '{3:yyyy-MM-dd HH:mm:ss}', 5)",
                DateTime.Now, context, startTime, startTime.AddHours(1)));
            VirtualWorld.SocketFramework.SocketServer chat = new VirtualWorld.SocketFramework.SocketServer();
            new ChatServer.ChatService(chat);
            int chatPort = ServerFixture.FreePort();
            Assert.True(chat.Start("127.0.0.1", chatPort));
            bool chatRunning = true;
            Thread chatThread = new Thread(() => { while (chatRunning) if (chat.Poll(100) == 0) Thread.Sleep(5); chat.Stop(); }) { IsBackground = true };
            chatThread.Start();
            try
            {
                using (ServerProcess server = new ServerProcess(port, database, "", chatPort))
                {
                    string loginName;
                    using (TestPlayer p = TestPlayers.New(server.Connect))
                        loginName = p.LoginName;
                    using (TestClient client = server.Connect())   // logged in with an emperor: in the world channel
                    {
                        TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                        DateTime until = DateTime.Now.AddSeconds(2 * Lead);
                        string text = "";
                        while (!text.Contains(context))
                        {
                            OutStream os;
                            WaitFor(client, until - DateTime.Now, out os, ChatMessage);
                            os.ReadString();
                            os.ReadString();
                            text = os.ReadString();
                        }
                        Assert.True(DateTime.Now >= startTime.AddSeconds(-1));   // the database keeps whole seconds
                    }
                    server.Stop();
                }
            }
            finally
            {
                chatRunning = false;
                chatThread.Join();
            }
        }
    }
}
