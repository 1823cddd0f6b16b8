/*
 * Drives the military request handlers end to end. Each test creates fresh players through
 * TestPlayers, builds a request with Request, sends it and checks either the fields of the OK
 * reply or, through Fail, the error code in the Fail reply. Some cases need state a new player
 * lacks: an enslaved vassal, a held field with an army, a frozen city or goods in the bag. For
 * these the test writes the state into the server's managers with ServerFixture.OnServer before
 * sending the next request. Replies are read field by field in order, and Skipped steps over
 * leading bytes the test does not check, so each read must follow the reply's layout exactly.
 */
using System;
using System.Threading;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The MilitaryRequest jobs, sent as a client sends them.
    /// </summary>
    [Collection("server")]
    public class MilitaryTests
    {
        /// <summary>
        /// Each line groups one request ID with its OK and Fail reply IDs. Fail and
        /// TestPlayers.Expect take the OK and Fail pair so a test can wait for whichever of them
        /// arrives.
        /// </summary>
        private const int CollectMapPos = -1791930951, CollectOK = -111561619, CollectFail = 2079242238;
        private const int ModifyFavorite = -87443720, ModifyOK = 222854270, ModifyFail = -523518266;
        private const int DeleteFavorite = -677994899, DeleteOK = -1223642157, DeleteFail = -1390352025;
        private const int TreatInjured = -255282486, TreatOK = 482768353, TreatFail = 1009961986;
        private const int SuasiveFlee = -12341397, SuasiveOK = -611527303, SuasiveFail = -2127488892;
        private const int SetDefence = -1492787356, DefenceOK = -558888919, DefenceFail = 50963202;
        private const int ResumeSpy = 1814414685, SpyOK = 1803855395, SpyFail = 1824674942;
        private const int AllowResidence = -931104782, AllowOK = -141113473, AllowFail = -654461808;
        private const int BuildCity = 1704981082, BuildOK = -1185919423, BuildFail = 970515339;
        /// <summary>
        /// EnslaveCityMiss is not a reply to GiveupCity. The ransom test receives it on the laird's
        /// connection after the vassal buys itself free.
        /// </summary>
        private const int GiveupCity = 578879188, GiveupCityOK = 259955110, GiveupCityFail = -247697821, EnslaveCityMiss = 1409204953;
        private const int GiveupField = -369071132, GiveupFieldOK = -1523470901, GiveupFieldFail = 1930620956;
        private const int LevyUpon = 159969774, LevyOK = 1688761674, LevyFail = -629814870;
        private const int Almsgiving = -2004121571, AlmsOK = -416671263, AlmsFail = 2010578284;
        private const int Ransom = -1395240611, RansomOK = -95249934, RansomFail = -88596911;
        /// <summary>
        /// ReleaseMe arrives on the vassal's connection, not the laird's, after a release or
        /// FreeSlave succeeds. The tests read the laird's city ID as its first int and the vassal's
        /// city ID as its second.
        /// </summary>
        private const int Release = -667234067, ReleaseOK = 692256092, ReleaseFail = 617592948, ReleaseMe = 1074593162;
        private const int FreeSlave = 507794022, FreeSlaveSucc = -60051107, FreeSlaveFail = 1883718174;
        /// <summary>
        /// LairdQuest and ShowLairdQuest are both answered with ShowLairdQuestReply, which reaches
        /// the laird and the vassal alike. LairdQuestFail is the error reply the tests expect for
        /// both.
        /// </summary>
        private const int LairdQuest = 1299029177, ShowLairdQuest = -1123814717, ShowLairdQuestReply = 563173240, LairdQuestFail = -1526778953;
        private const int FrozenExtension = 1090365211, FrozenExtOK = -1423289331, FrozenExtFail = 1987097521;
        private const int UnFrozen = -1302364093, UnFrozenOK = -297446569, UnFrozenFail = 1104710305;
        /// <summary>
        /// Declared as byte so that Request writes it as a single byte, the same width the alms
        /// test uses for (byte)99. An int literal in its place would be written as four bytes.
        /// </summary>
        private const byte Gold = 4;

        /// <summary>
        /// Shared by every test in the "server" collection, which xUnit does not run in parallel.
        /// Each test still creates its own players, so every test starts from fresh cities.
        /// </summary>
        private readonly ServerFixture _server;

        public MilitaryTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Writes the message ID as an int, then writes each field by its runtime type: int, byte,
        /// bool, and anything else cast to string. For example, Request(LevyUpon, 7, 8, Gold)
        /// writes three ints and one byte. A field of any other type, such as a long, fails the
        /// string cast with InvalidCastException.
        /// </summary>
        private static InStream Request(int id, params object[] fields)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (object f in fields)
            {
                if (f is int) ins.WriteInt((int)f);
                else if (f is byte) ins.WriteByte((byte)f);
                else if (f is bool) ins.WriteBool((bool)f);
                else ins.WriteString((string)f);
            }
            return ins;
        }

        /// <summary>
        /// Sends the request, expects the Fail reply and returns its error code.
        /// </summary>
        private static int Fail(TestClient client, InStream request, int ok, int fail)
        {
            // Receive is given both the OK and the Fail ID. An unexpected success is therefore
            // caught by the assertion below rather than read as an error code.
            client.Send(request);
            int id;
            OutStream os = client.Receive(out id, ok, fail);
            Assert.Equal(fail, id);
            return os.ReadInt();
        }

        /// <summary>
        /// Skips count bytes of fixed-width fields.
        /// </summary>
        private static OutStream Skipped(OutStream os, int count)
        {
            // Reads and discards one byte at a time, so count is in bytes. For example,
            // Skipped(os, 9) steps over nine bytes, whatever fields they hold.
            for (int i = 0; i < count; i++)
                os.ReadByte();
            return os;
        }

        private static PtCityInfo EnterCity(TestPlayer p)
        {
            PtCityInfo city;
            // Sends the enter-city request for the player's city, requires the OK reply and parses
            // the whole city snapshot from it. Tests call it again after a change to read the
            // server's current view.
            PtCityInfo.Read(TestPlayers.Expect(p.Client, Request(TestPlayers.EnterCityRequest, p.CityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
            return city;
        }

        /// <summary>
        /// The city of vassal becomes a vassal of the city of laird, enslaved hours ago.
        /// </summary>
        private static void Enslave(TestPlayer laird, TestPlayer vassal, int hours)
        {
            // Writes the same bond into three places: the laird city's enslave list, the vassal
            // city's laird fields and the map field under the vassal city. All three get one
            // EnslaveTime of now minus hours, so they agree; for example, hours = 2 stamps the
            // bond two hours in the past.
            ServerFixture.OnServer(delegate
            {
                PlayerCityInfo lairdCity = EmperorManager.Instance.GetEmperor(laird.UserID).GetCity(laird.CityID);
                PlayerCityInfo city = EmperorManager.Instance.GetEmperor(vassal.UserID).GetCity(vassal.CityID);
                CityEnslaveInfo enslave = new CityEnslaveInfo { UserID = vassal.UserID, CityID = vassal.CityID, EnslaveTime = DateTime.Now.AddHours(-hours) };
                lairdCity.AddEnslaveCity(enslave);
                city.LairdUserID = laird.UserID;
                city.LairdCityID = laird.CityID;
                city.LairdCityPos = lairdCity.Position;
                city.EnslaveTime = enslave.EnslaveTime;
                MapFieldInfo field = MapManager.Instance.GetField(city.Position);
                field.LairdUserID = laird.UserID;
                field.LairdCityID = laird.CityID;
                field.EnslaveTime = enslave.EnslaveTime;
            });
        }

        /// <summary>
        /// One of the goods lies in the player's bag (as after buying it in the mall).
        /// </summary>
        private static void GiveGoods(TestPlayer p, int goodsID)
        {
            ServerFixture.OnServer(delegate
            {
                // Puts exactly one of the goods, looked up by ID in GoodsManager, straight into
                // the bag without any purchase request.
                PlayerManager.Instance.GetPlayer(p.UserID).AddBagGoods(new PlayerBagGoodsInfo { GoodsID = goodsID, Goods = GoodsManager.Instance.GetGoods(goodsID), Num = 1 });
            });
        }

        [Fact]
        public void FavouritesAreCollectedModifiedDeletedAndKeptForTheNextLogin()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PtFavoriteInfo fav;
                // The OK reply begins with four bytes that the test steps over before reading the
                // favourite itself.
                PtFavoriteInfo.Read(Skipped(TestPlayers.Expect(p.Client, Request(CollectMapPos, p.CityID, 5, 6, "camp", "river"), CollectOK, CollectFail), 4), out fav);
                Assert.Equal("camp", fav.CollectName);
                // A modify at the same tile (5,6) replaces both the name and the description, as
                // the reload below confirms.
                PtFavoriteInfo.Read(Skipped(TestPlayers.Expect(p.Client, Request(ModifyFavorite, p.CityID, 5, 6, "fort", "hill"), ModifyOK, ModifyFail), 4), out fav);
                Assert.Equal("hill", fav.Describe);
                // A second favourite at (7,8) exists only to be deleted. After four bytes, the
                // first int of the delete reply is its X, which is 7.
                TestPlayers.Expect(p.Client, Request(CollectMapPos, p.CityID, 7, 8, "gone", ""), CollectOK, CollectFail);
                Assert.Equal(7, Skipped(TestPlayers.Expect(p.Client, Request(DeleteFavorite, p.CityID, 7, 8), DeleteOK, DeleteFail), 4).ReadInt());

                // A new connection logs in with the same name and reads the favourites back from
                // the emperor info sent after login. Only the modified entry at (5,6) remains,
                // showing the changes outlived the first session's requests.
                using (TestClient again = _server.Connect())
                {
                    TestPlayers.Expect(again, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                    PtEmperorInfo emperor;
                    PtEmperorInfo.Read(again.Receive(TestPlayers.RefreshEmperorAndCityList), out emperor);
                    Assert.Single(emperor.FavoriteList);
                    PtFavoriteInfo kept = (PtFavoriteInfo)emperor.FavoriteList[0];
                    Assert.Equal(new object[] { 5, 6, "fort", "hill" }, new object[] { kept.PosX, kept.PosY, kept.CollectName, kept.Describe });
                }
            }
        }

        [Fact]
        public void FavouritesNeedTheOwnCityATileAndANameAndCannotBeTakenTwice()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Each failing request differs from a valid one in a single field, so the code
                // shows which check caught it. The codes are 2 for a city the player does not own,
                // 3 for tile (0,0) and 4 for an empty name.
                Assert.Equal(2, Fail(p.Client, Request(CollectMapPos, p.CityID + 100000, 5, 6, "a", ""), CollectOK, CollectFail));
                Assert.Equal(3, Fail(p.Client, Request(CollectMapPos, p.CityID, 0, 0, "a", ""), CollectOK, CollectFail));
                Assert.Equal(4, Fail(p.Client, Request(CollectMapPos, p.CityID, 5, 6, "", ""), CollectOK, CollectFail));
                // With one favourite at (5,6), a second collect there fails with 5 even under
                // another name. Modify and delete at (9,9), where no favourite exists, fail with
                // 6.
                TestPlayers.Expect(p.Client, Request(CollectMapPos, p.CityID, 5, 6, "a", ""), CollectOK, CollectFail);
                Assert.Equal(5, Fail(p.Client, Request(CollectMapPos, p.CityID, 5, 6, "b", ""), CollectOK, CollectFail));
                Assert.Equal(6, Fail(p.Client, Request(ModifyFavorite, p.CityID, 9, 9, "b", ""), ModifyOK, ModifyFail));
                Assert.Equal(6, Fail(p.Client, Request(DeleteFavorite, p.CityID, 9, 9), DeleteOK, DeleteFail));
            }
        }

        [Fact]
        public void RequestsOfASessionWithoutLoginFail()
        {
            // On a bare connection with no login, three unrelated requests all fail with code 1,
            // whatever their fields.
            using (TestClient client = _server.Connect())
            {
                Assert.Equal(1, Fail(client, Request(TreatInjured, 1), TreatOK, TreatFail));
                Assert.Equal(1, Fail(client, Request(BuildCity, 5, 5), BuildOK, BuildFail));
                Assert.Equal(1, Fail(client, Request(FreeSlave), FreeSlaveSucc, FreeSlaveFail));
            }
        }

        [Fact]
        public void ANewCityHasNoWoundedFledOrLostScoutsAndNoLeagueTemple()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The fresh player's own city fails with 3 on each of these jobs. A city ID that
                // is not the player's fails with 2 instead, as in the favourite tests.
                Assert.Equal(3, Fail(p.Client, Request(TreatInjured, p.CityID), TreatOK, TreatFail));
                Assert.Equal(3, Fail(p.Client, Request(SuasiveFlee, p.CityID), SuasiveOK, SuasiveFail));
                Assert.Equal(3, Fail(p.Client, Request(ResumeSpy, p.CityID), SpyOK, SpyFail));
                Assert.Equal(3, Fail(p.Client, Request(AllowResidence, p.CityID, false), AllowOK, AllowFail));
                Assert.Equal(2, Fail(p.Client, Request(TreatInjured, p.CityID + 100000), TreatOK, TreatFail));
            }
        }

        /// <summary>
        /// Builds a SetDefence request: the city ID, then one tactics entry with only General1 set
        /// and the other four generals empty, then an allot list. The allot list is empty when
        /// allotGeneral is null and otherwise holds one entry. Both lists are written with their
        /// own Write methods after the fields from Request.
        /// </summary>
        private static InStream DefenceRequest(int cityID, byte defenceClass, string general, string allotGeneral, int soldierID, int num)
        {
            InStream ins = Request(SetDefence, cityID);
            PtCityDefenceTacticsList tactics = new PtCityDefenceTacticsList();
            tactics.Add(new PtCityDefenceTacticsInfo { DefenceClass = defenceClass, TacticsType = 2, GoWarOrder = 1, GoWarWithSoldier = true,
                General1 = general, MagicUse1 = 5, General2 = "", General3 = "", General4 = "", General5 = "" });
            PtCityDefenceTacticsList.Write(ins, tactics);
            PtGeneralAllotSoldierList allot = new PtGeneralAllotSoldierList();
            if (allotGeneral != null)
                allot.Add(new PtGeneralAllotSoldierInfo { General = allotGeneral, SoldierID = soldierID, Num = num });
            PtGeneralAllotSoldierList.Write(ins, allot);
            return ins;
        }

        [Fact]
        public void DefenceTacticsAreSetAndTheCityShowsThem()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Takes the first general of the player's own city, so the request names a general
                // the city has.
                string general = ((PtGeneralInfo)EnterCity(p).CityGeneralList[0]).Name;
                TestPlayers.Expect(p.Client, DefenceRequest(p.CityID, 1, general, general, 0, 0), DefenceOK, DefenceFail);
                // Entering the city again shows the stored tactics: class 1, tactics type 2, the
                // general and magic use 5, all as sent by DefenceRequest.
                PtCityDefenceTacticsInfo tactics = (PtCityDefenceTacticsInfo)EnterCity(p).CityDefenceTacticsList[0];
                Assert.Equal(new object[] { (byte)1, (byte)2, general, 5 }, new object[] { tactics.DefenceClass, tactics.TacticsType, tactics.General1, tactics.MagicUse1 });

                // Each failure changes one input. Class 7 gives 3, an unknown general gives 5, and
                // allotting 10 of soldier ID 12345 gives 9.
                Assert.Equal(3, Fail(p.Client, DefenceRequest(p.CityID, 7, general, null, 0, 0), DefenceOK, DefenceFail));
                Assert.Equal(5, Fail(p.Client, DefenceRequest(p.CityID, 0, "nobody", null, 0, 0), DefenceOK, DefenceFail));
                Assert.Equal(9, Fail(p.Client, DefenceRequest(p.CityID, 0, general, general, 12345, 10), DefenceOK, DefenceFail));
            }
        }

        [Fact]
        public void CitiesAndFieldsAreBuiltAndGivenUpOnlyWhereThePlayerMay()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // For a fresh player, building at (0,0) fails with 3 and at (1,2) with 4. Even a
                // random empty flat field fails with 5.
                Assert.Equal(3, Fail(p.Client, Request(BuildCity, 0, 0), BuildOK, BuildFail));
                Assert.Equal(4, Fail(p.Client, Request(BuildCity, 1, 2), BuildOK, BuildFail));
                MapPosInfo free = new MapPosInfo();
                // The field is picked on the server. The value of free set inside the delegate is
                // read only after OnServer returns.
                ServerFixture.OnServer(delegate { free = MapManager.Instance.GetEmptyFlatFieldRandom("").MapPos; });
                Assert.Equal(5, Fail(p.Client, Request(BuildCity, free.X, free.Y), BuildOK, BuildFail));
                // Giving up the player's city fails with 3 and giving up a foreign city fails with
                // 2. Giving up field (2,2), which the city does not hold, fails with 3.
                Assert.Equal(3, Fail(p.Client, Request(GiveupCity, p.CityID), GiveupCityOK, GiveupCityFail));
                Assert.Equal(2, Fail(p.Client, Request(GiveupCity, p.CityID + 100000), GiveupCityOK, GiveupCityFail));
                Assert.Equal(3, Fail(p.Client, Request(GiveupField, p.CityID, 2, 2), GiveupFieldOK, GiveupFieldFail));
            }
        }

        [Fact]
        public void AnArmyOnAHeldFieldBuildsACityThatCanBeGivenUp()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo pos = new MapPosInfo();
                ServerFixture.OnServer(delegate
                {
                    // The city holds a free flat field where an army led by its emperor's general stays.
                    PlayerCityInfo city = EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID);
                    // The field is bound both ways: it is added to the city's field list and
                    // marked on the map with the owner and city IDs.
                    MapFieldInfo field = MapManager.Instance.GetEmptyFlatFieldRandom("");
                    pos = field.MapPos;
                    city.AddField(new CityFieldInfo { MapField = field, TakeTime = DateTime.Now });
                    field.OwnerID = p.UserID;
                    field.CityID = p.CityID;
                    // The emperor's general is set to ResidenceGuard and made the sole leader of
                    // an army with task Occupy and status Residence, whose target is pos.
                    GeneralInfo general = city.GetEmperorGeneral();
                    general.State = EnumGeneralStatus.ResidenceGuard;
                    System.Collections.Hashtable leads = new System.Collections.Hashtable();
                    leads[general.Name] = new ArmyGeneralLeadInfo { General = general };
                    ArmyManager.Instance.AddArmy(new ArmyInfo { ArmyID = TestPlayers.UniqueName("a"), City = city, MapPos = city.Position, TargetPos = pos,
                        Task = EnumArmyTask.Occupy, Status = EnumArmyStatus.Residence, GeneralLeadList = leads });
                    // Tops each resource that needs producing up to the configured amount for
                    // building a city.
                    foreach (ResourceInfo resource in ResourceInfoManager.Instance.GetNeedProduceResourceList())
                        city.BaseInfo.GetResource(resource.NamedID).Num = ConfigInfo.Instance.BuildCityNeedResourceNum;
                });
                // Even with the field, army and resources in place, building fails with 8. After
                // the emperor is given official position item 2, the next attempt succeeds.
                Assert.Equal(8, Fail(p.Client, Request(BuildCity, pos.X, pos.Y), BuildOK, BuildFail));
                ServerFixture.OnServer(delegate { EmperorManager.Instance.GetEmperor(p.UserID).OfficialPos = OfficialPosInfoManager.Instance.GetItem(2); });

                // The OK reply holds the player's first city ID, then a string the test skips,
                // then the new city. The new city lies at pos, is not a main city and has one
                // general.
                OutStream built = TestPlayers.Expect(p.Client, Request(BuildCity, pos.X, pos.Y), BuildOK, BuildFail);
                Assert.Equal(p.CityID, built.ReadInt());
                built.ReadString();
                PtCityInfo city;
                PtCityInfo.Read(built, out city);
                Assert.Equal(new object[] { pos.X, pos.Y, false, 1 }, new object[] { city.PosX, city.PosY, city.IsMainCity, city.CityGeneralList.Count });
                // A second build on the same tile fails with 4, the same code as the occupied tile
                // (1,2) above.
                Assert.Equal(4, Fail(p.Client, Request(BuildCity, pos.X, pos.Y), BuildOK, BuildFail));
                TestPlayers.Expect(p.Client, Request(TestPlayers.EnterCityRequest, city.CityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail);

                // Giving up returns the city's ID. Afterwards another give-up fails with 2, and
                // entering the city gets the Fail reply, which Fail asserts even though the code
                // is ignored.
                Assert.Equal(city.CityID, TestPlayers.Expect(p.Client, Request(GiveupCity, city.CityID), GiveupCityOK, GiveupCityFail).ReadInt());
                Assert.Equal(2, Fail(p.Client, Request(GiveupCity, city.CityID), GiveupCityOK, GiveupCityFail));
                Fail(p.Client, Request(TestPlayers.EnterCityRequest, city.CityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail);
            }
        }

        [Fact]
        public void ALairdLeviesOnceADayAndReleasesHisVassal()
        {
            using (TestPlayer laird = TestPlayers.New(_server))
            using (TestPlayer vassal = TestPlayers.New(_server))
            {
                // Before Enslave, the vassal city is not under this laird, so the levy fails with
                // 3.
                Assert.Equal(3, Fail(laird.Client, Request(LevyUpon, laird.CityID, vassal.CityID, Gold), LevyOK, LevyFail));
                Enslave(laird, vassal, 2);
                // After the bond is stamped two hours back, the levy succeeds, and past nine bytes
                // the next int in the reply is above zero. An almsgiving right after fails with 5.
                OutStream levy = Skipped(TestPlayers.Expect(laird.Client, Request(LevyUpon, laird.CityID, vassal.CityID, Gold), LevyOK, LevyFail), 9);
                Assert.True(levy.ReadInt() > 0);
                Assert.Equal(5, Fail(laird.Client, Request(Almsgiving, laird.CityID, vassal.CityID, Gold), AlmsOK, AlmsFail));
                Assert.Equal(2, Fail(laird.Client, Request(Release, laird.CityID + 100000, vassal.CityID), ReleaseOK, ReleaseFail));

                // A release is answered on both connections. After eight bytes the laird reads a
                // string that parses as a non-negative int, and the vassal receives ReleaseMe
                // carrying the laird's city. With the bond gone, a second release fails with 3.
                OutStream release = Skipped(TestPlayers.Expect(laird.Client, Request(Release, laird.CityID, vassal.CityID), ReleaseOK, ReleaseFail), 8);
                Assert.True(int.Parse(release.ReadString()) >= 0);
                Assert.Equal(laird.CityID, vassal.Client.Receive(ReleaseMe).ReadInt());
                Assert.Equal(3, Fail(laird.Client, Request(Release, laird.CityID, vassal.CityID), ReleaseOK, ReleaseFail));
            }
        }

        [Fact]
        public void AlmsEarnTheLairdReputationAndFreeSlaveReleasesAll()
        {
            using (TestPlayer laird = TestPlayers.New(_server))
            using (TestPlayer vassal = TestPlayers.New(_server))
            {
                // FreeSlave fails with 3 while the laird has no vassal.
                Assert.Equal(3, Fail(laird.Client, Request(FreeSlave), FreeSlaveSucc, FreeSlaveFail));
                Enslave(laird, vassal, 1);
                // Resource byte 99 fails with 4. With Gold, the reply after nine bytes gives a
                // value and then that value divided by 100 in integer division; for example, 250
                // gives 2.
                Assert.Equal(4, Fail(laird.Client, Request(Almsgiving, laird.CityID, vassal.CityID, (byte)99), AlmsOK, AlmsFail));
                OutStream alms = Skipped(TestPlayers.Expect(laird.Client, Request(Almsgiving, laird.CityID, vassal.CityID, Gold), AlmsOK, AlmsFail), 9);
                int given = alms.ReadInt();
                Assert.Equal(given / 100, alms.ReadInt());

                // FreeSlave releases the vassal, which receives ReleaseMe whose second int is the
                // vassal's own city. With no vassal left, FreeSlave fails with 3 again.
                TestPlayers.Expect(laird.Client, Request(FreeSlave), FreeSlaveSucc, FreeSlaveFail);
                Assert.Equal(vassal.CityID, Skipped(vassal.Client.Receive(ReleaseMe), 4).ReadInt());
                Assert.Equal(3, Fail(laird.Client, Request(FreeSlave), FreeSlaveSucc, FreeSlaveFail));
            }
        }

        [Fact]
        public void AVassalBuysItselfFreeWithTheRansomGoods()
        {
            using (TestPlayer laird = TestPlayers.New(_server))
            using (TestPlayer vassal = TestPlayers.New(_server))
            {
                // Before the bond, ransom fails with 3. After it, with no goods in the bag, ransom
                // fails with 11.
                Assert.Equal(3, Fail(vassal.Client, Request(Ransom, vassal.CityID), RansomOK, RansomFail));
                Enslave(laird, vassal, 1);
                Assert.Equal(11, Fail(vassal.Client, Request(Ransom, vassal.CityID), RansomOK, RansomFail));
                // With one of goods 4961 in the bag, ransom succeeds and its reply gives the
                // vassal city, the goods ID and the count 1. The laird is told through
                // EnslaveCityMiss, which carries its own city, the vassal's user ID and the
                // vassal's city.
                GiveGoods(vassal, 4961);
                OutStream ransom = TestPlayers.Expect(vassal.Client, Request(Ransom, vassal.CityID), RansomOK, RansomFail);
                Assert.Equal(new object[] { vassal.CityID, 4961, 1 }, new object[] { ransom.ReadInt(), ransom.ReadInt(), ransom.ReadInt() });
                OutStream miss = laird.Client.Receive(EnslaveCityMiss);
                Assert.Equal(new object[] { laird.CityID, vassal.UserID, vassal.CityID }, new object[] { miss.ReadInt(), miss.ReadInt(), miss.ReadInt() });
                // The laird can no longer release the vassal and fails with 3, so the bond is gone
                // on the laird's side too.
                Assert.Equal(3, Fail(laird.Client, Request(Release, laird.CityID, vassal.CityID), ReleaseOK, ReleaseFail));
            }
        }

        [Fact]
        public void ALairdQuestIsShownToBothAndDoneOnceADay()
        {
            using (TestPlayer laird = TestPlayers.New(_server))
            using (TestPlayer vassal = TestPlayers.New(_server))
            {
                // Without a bond the quest fails with 3. Its OK ID here is ShowLairdQuestReply.
                Assert.Equal(3, Fail(laird.Client, Request(LairdQuest, vassal.UserID, laird.CityID, vassal.CityID, 2, true), ShowLairdQuestReply, LairdQuestFail));
                Enslave(laird, vassal, 1);
                // The quest is sent with Send rather than through Expect because the reply reaches
                // both players. The laird's copy gives the vassal city, the 2 that was sent and an
                // int from 1 to 3, and the vassal's copy starts with its own city.
                laird.Client.Send(Request(LairdQuest, vassal.UserID, laird.CityID, vassal.CityID, 2, true));
                OutStream shown = laird.Client.Receive(ShowLairdQuestReply);
                Assert.Equal(new object[] { vassal.CityID, 2 }, new object[] { shown.ReadInt(), shown.ReadInt() });
                Assert.InRange(shown.ReadInt(), 1, 3);
                Assert.Equal(vassal.CityID, vassal.Client.Receive(ShowLairdQuestReply).ReadInt());
                // Repeating the quest fails with 11.
                Assert.Equal(11, Fail(laird.Client, Request(LairdQuest, vassal.UserID, laird.CityID, vassal.CityID, 2, true), ShowLairdQuestReply, LairdQuestFail));

                // ShowLairdQuest from the laird with 4 reaches both players, and each reply
                // carries 4 after its first four bytes. When the vassal sends the same request
                // naming the laird's city, it fails with 3.
                laird.Client.Send(Request(ShowLairdQuest, true, vassal.CityID, 4, 2));
                Assert.Equal(4, Skipped(laird.Client.Receive(ShowLairdQuestReply), 4).ReadInt());
                Assert.Equal(4, Skipped(vassal.Client.Receive(ShowLairdQuestReply), 4).ReadInt());
                Assert.Equal(3, Fail(vassal.Client, Request(ShowLairdQuest, true, laird.CityID, 4, 2), ShowLairdQuestReply, LairdQuestFail));
            }
        }

        [Fact]
        public void AFrozenCityIsUnfrozenOnceAndItsDeadlineMovesWithTheGoods()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Before the city is frozen, both the unfreeze and the extension requests fail
                // with 3.
                Assert.Equal(3, Fail(p.Client, Request(UnFrozen, p.CityID), UnFrozenOK, UnFrozenFail));
                Assert.Equal(3, Fail(p.Client, Request(FrozenExtension, p.CityID), FrozenExtOK, FrozenExtFail));
                // Marks the city frozen, with state 1 and its deadline three days ahead.
                ServerFixture.OnServer(delegate
                {
                    PlayerCityInfo city = EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID);
                    city.State = 1;
                    city.StateChangeTime = DateTime.Now.AddDays(3);
                });
                // The extension fails with 11 without the goods, as ransom does without its goods.
                Assert.Equal(11, Fail(p.Client, Request(FrozenExtension, p.CityID), FrozenExtOK, FrozenExtFail));
                GiveGoods(p, 4960);
                // With goods 4960, the reply after four bytes gives the new deadline as a string,
                // then the goods ID. The deadline must lie in the minute before now plus six days,
                // which is the three days set above plus three more.
                OutStream extended = Skipped(TestPlayers.Expect(p.Client, Request(FrozenExtension, p.CityID), FrozenExtOK, FrozenExtFail), 4);
                Assert.InRange(DateTime.Parse(extended.ReadString()), DateTime.Now.AddDays(6).AddMinutes(-1), DateTime.Now.AddDays(6));
                Assert.Equal(4960, extended.ReadInt());
                // Unfreezing returns the city ID and succeeds only once; a second try fails with
                // 3, like a city that was never frozen.
                Assert.Equal(p.CityID, TestPlayers.Expect(p.Client, Request(UnFrozen, p.CityID), UnFrozenOK, UnFrozenFail).ReadInt());
                Assert.Equal(3, Fail(p.Client, Request(UnFrozen, p.CityID), UnFrozenOK, UnFrozenFail));
            }
        }
    }
}
