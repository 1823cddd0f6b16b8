/*
 * Sends the general, equipment and horse requests as a client would, then checks either the typed
 * reply or the first int of the failure reply. The rule tests only use a new player. The later
 * tests first call Arrange to get the live PlayerInfo, PlayerCityInfo and GeneralInfo objects
 * inside the server process. They change those objects directly (experience, bag goods, gold,
 * buildings, soldiers, timestamps), then check the reply, the same objects and, in places, the
 * database. EmperorGeneral reads the general back through the request, so it shows what a client
 * sees.
 */
using System;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The general, equipment and horse requests, sent as a client sends them. A new player has
    /// one general, his emperor's own ("_" + emperor name, level 1, no potential, no goods), so
    /// the jobs that need goods, a hotel, a stable or more experience are tested by their rules.
    /// </summary>
    [Collection("server")]
    public class GeneralTests
    {
        /// <summary>
        /// Request id with its success and failure reply ids. Every other request in this file is
        /// written inline as such a triple.
        /// </summary>
        private const int GetGenerals = 1923608309, GetGeneralsOK = -149005153, GetGeneralsFail = -2124322217;
        private readonly ServerFixture _server;

        public GeneralTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The request id goes first. Each field is then written by its runtime type, so the
        /// caller's literal decides the wire form: 3 is written as an int, (byte)3 as one byte. A
        /// field of any other type, or null, is not written at all, which shifts every field after
        /// it.
        /// </summary>
        private static InStream Req(int id, params object[] fields)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (object f in fields)
            {
                if (f is int) ins.WriteInt((int)f);
                else if (f is string) ins.WriteString((string)f);
                else if (f is bool) ins.WriteBool((bool)f);
                else if (f is byte) ins.WriteByte((byte)f);
            }
            return ins;
        }

        /// <summary>
        /// Sends a request that must fail; returns the first int of the Fail reply.
        /// </summary>
        private static int Fails(TestPlayer p, InStream request, int ok, int fail)
        {
            // Both reply ids are accepted, so a request that wrongly succeeds fails on the id
            // assertion.
            p.Client.Send(request);
            int id;
            OutStream os = p.Client.Receive(out id, ok, fail);
            Assert.Equal(fail, id);
            return os.ReadInt();
        }

        private static PtGeneralInfo Read(OutStream os)
        {
            PtGeneralInfo general;
            PtGeneralInfo.Read(os, out general);
            return general;
        }

        /// <summary>
        /// Fetches the city's generals through the request, not the server objects. It throws if no
        /// general is named "_" plus the emperor name.
        /// </summary>
        private static PtGeneralInfo EmperorGeneral(TestPlayer p)
        {
            OutStream os = TestPlayers.Expect(p.Client, Req(GetGenerals, p.CityID), GetGeneralsOK, GetGeneralsFail);
            Assert.Equal(p.CityID, os.ReadInt());
            PtGeneralList list;
            PtGeneralList.Read(os, out list);
            foreach (PtGeneralInfo g in list)
                if (g.Name == "_" + p.EmperorName)
                    return g;
            throw new Exception("no emperor general");
        }

        [Fact]
        public void GetGeneralsListsTheCityGeneralsOnlyToTheirOwner()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PtGeneralInfo g = EmperorGeneral(p);
                Assert.Equal(1, g.Level);
                // A city id 100000 above the player's own gives code 2.
                Assert.Equal(2, Fails(p, Req(GetGenerals, p.CityID + 100000), GetGeneralsOK, GetGeneralsFail));
            }
            // A connection that never logged in gets code 1, even for city 1.
            using (TestClient anonymous = _server.Connect())
            {
                anonymous.Send(Req(GetGenerals, 1));
                int id;
                OutStream os = anonymous.Receive(out id, GetGeneralsOK, GetGeneralsFail);
                Assert.Equal(GetGeneralsFail, id);
                Assert.Equal(1, os.ReadInt());
            }
        }

        [Fact]
        public void ChangeGeneralNameIsKeptAndChecked()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // Fields are the city, the general's Name and the new display name. Only ShowName
                // changes, so the "_" name keeps working in later requests.
                OutStream os = TestPlayers.Expect(p.Client, Req(347453223, p.CityID, name, "Hero"), -1715311844, 1016353318);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal("Hero", EmperorGeneral(p).ShowName);
                // A whitespace-only name gives 6. An unknown general gives 3.
                Assert.Equal(6, Fails(p, Req(347453223, p.CityID, name, "  "), -1715311844, 1016353318));
                Assert.Equal(3, Fails(p, Req(347453223, p.CityID, "nobody", "Hero"), -1715311844, 1016353318));
            }
        }

        [Fact]
        public void SetCityGuardTakesAndGivesThePost()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // An empty name clears the guard post. The reply echoes the guard name, and the
                // emperor's general stays Idle until it is named.
                OutStream os = TestPlayers.Expect(p.Client, Req(-438054833, p.CityID, ""), 1626762853, 669550669);
                os.ReadInt();
                Assert.Equal("", os.ReadString());
                Assert.Equal(EnumGeneralStatus.Idle, EmperorGeneral(p).State);
                os = TestPlayers.Expect(p.Client, Req(-438054833, p.CityID, name), 1626762853, 669550669);
                os.ReadInt();
                Assert.Equal(name, os.ReadString());
                Assert.Equal(EnumGeneralStatus.CityGuard, EmperorGeneral(p).State);
                Assert.Equal(3, Fails(p, Req(-438054833, p.CityID, "nobody"), 1626762853, 669550669));
            }
        }

        [Fact]
        public void GrowthNeedsExperiencePotentialAndLevels()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // A new general has no experience or potential. Upgrading and spending points fail
                // with 5, and a first point field of -1 gives 6 instead.
                Assert.Equal(5, Fails(p, Req(953053988, p.CityID, name), -1040951509, 1499607529));          // upgrade
                Assert.Equal(5, Fails(p, Req(-224965653, p.CityID, name, 1, 0, 0), 2052506637, 1801700813)); // save point
                Assert.Equal(6, Fails(p, Req(-224965653, p.CityID, name, -1, 0, 0), 2052506637, 1801700813));
                // The washes, advanced wash, transform to 1 and rebirth give 4 at this stage. Wash
                // level 1 and transform to 5 give 6. An unknown general gives 3.
                Assert.Equal(4, Fails(p, Req(1227377488, p.CityID, name), 511471522, -71216166));             // wash point
                Assert.Equal(4, Fails(p, Req(-89794217, p.CityID, name, 0), 643311627, 645236815));          // wash level
                Assert.Equal(6, Fails(p, Req(-89794217, p.CityID, name, 1), 643311627, 645236815));
                Assert.Equal(4, Fails(p, Req(1498311715, p.CityID, name, 0), -1701769304, -554429824));      // adv wash level
                Assert.Equal(4, Fails(p, Req(605475829, p.CityID, name, 1), -1288888623, -1603517543));      // transform
                Assert.Equal(6, Fails(p, Req(605475829, p.CityID, name, 5), -1288888623, -1603517543));
                Assert.Equal(4, Fails(p, Req(-91404827, p.CityID, name, 1, 0, 0, 0), 435637520, -1532820985)); // rebirth
                Assert.Equal(3, Fails(p, Req(953053988, p.CityID, "nobody"), -1040951509, 1499607529));
            }
        }

        [Fact]
        public void GoodsJobsNeedTheRightGoodsInTheBag()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // Goods ids 1101 and 1103 fit their jobs but are not in the bag, giving 11. Ids
                // 101 and 1102 give 7 for these two jobs. The devotion job with 1102 gives 4 for
                // the new general.
                Assert.Equal(11, Fails(p, Req(-2041973557, p.CityID, name, 1101), 93479736, -2060519859));  // GenGu
                Assert.Equal(7, Fails(p, Req(-2041973557, p.CityID, name, 101), 93479736, -2060519859));
                Assert.Equal(7, Fails(p, Req(-2041973557, p.CityID, name, 1102), 93479736, -2060519859)); // no Data4
                Assert.Equal(11, Fails(p, Req(-497293364, p.CityID, name, 1103), 935564671, 345208200));    // medicine
                Assert.Equal(7, Fails(p, Req(-497293364, p.CityID, name, 1102), 935564671, 345208200));
                Assert.Equal(4, Fails(p, Req(1668662957, p.CityID, name, 1102), 91920483, 412628325));      // devotion full
                // These two take no city. 12345 is an equipment unique id the new player does not
                // hold, and both give 7.
                Assert.Equal(7, Fails(p, Req(840339600, 12345, 1104, 0, 0, false, false), 979813431, -474837103)); // inlay
                Assert.Equal(7, Fails(p, Req(2108871893, 12345, 1, 0, false, false, false), -1674362058, -1291706162)); // forging
            }
        }

        [Fact]
        public void EquipmentJobsNeedTheEquipment()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // Equip, unequip, repair and revamp give 7 for an equipment id the general lacks.
                // The two requests that name only the general give 4 while nothing is equipped.
                Assert.Equal(7, Fails(p, Req(29835252, p.CityID, name, 12345, (byte)3), 214643129, 711131895));    // equip
                Assert.Equal(7, Fails(p, Req(1216688878, p.CityID, name, 12345, (byte)3), -139111922, -204589796)); // unequip
                Assert.Equal(7, Fails(p, Req(880383277, p.CityID, name, 12345), -796564620, 1097349355));          // repair
                Assert.Equal(4, Fails(p, Req(-722154034, p.CityID, name), 1324500094, 352733654));
                Assert.Equal(7, Fails(p, Req(1269555230, p.CityID, name, 12345), 1963017552, -1756221723));        // revamp
                Assert.Equal(4, Fails(p, Req(-2128594585, p.CityID, name), -678290953, 1924576001));
            }
        }

        [Fact]
        public void HotelStableAndElflandNeedTheirPlace()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // With no buildings in the city, the hotel list, refresh, firing the emperor's
                // general, the stable and elfland give 4. Naming an unknown general gives 3,
                // buying horse 102 gives 7, and the elfland allot with "army" gives 2.
                Assert.Equal(4, Fails(p, Req(1738284443, p.CityID), 1783653798, -1768018816));           // hotel list
                Assert.Equal(4, Fails(p, Req(947683630, p.CityID), -1077907254, 424180835));             // refresh
                Assert.Equal(3, Fails(p, Req(-1402731919, p.CityID, "nobody"), 2049109930, -1997266596)); // recruit
                Assert.Equal(3, Fails(p, Req(1803100298, p.CityID, "nobody"), 1155985334, -2144186451));  // captive
                Assert.Equal(3, Fails(p, Req(-1858897040, p.CityID, "nobody"), 1553810902, -761563697));  // release
                Assert.Equal(4, Fails(p, Req(884994408, p.CityID, name), -308731355, 183045606));         // fire
                Assert.Equal(3, Fails(p, Req(884994408, p.CityID, "nobody"), -308731355, 183045606));
                Assert.Equal(4, Fails(p, Req(36351218, p.CityID, false), 718901636, 1120968702));         // stable
                Assert.Equal(7, Fails(p, Req(853186628, p.CityID, 102), 1963888249, 1950852818));         // buy horse
                Assert.Equal(4, Fails(p, Req(-148830025, p.CityID, 1), 1902621634, -1043603562));         // elfland
                Assert.Equal(2, Fails(p, Req(-1366809296, "army", 0), -1741620394, -33185259));            // elfland allot
            }
        }

        [Fact]
        public void InfoJobsDescribeTheGeneral()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // Potential info names only the general, yet the reply still starts with the
                // player's city id.
                OutStream os = TestPlayers.Expect(p.Client, Req(2032428185, name), 1208801000, 798498503);   // potential
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(name, os.ReadString());
                // The 2 sent is echoed back, followed by the general's profession type.
                os = TestPlayers.Expect(p.Client, Req(674102014, name, 2), -1196949307, 690846153);          // list info
                Assert.Equal(name, os.ReadString());
                Assert.Equal(2, os.ReadInt());
                Assert.Equal(EmperorGeneral(p).ProfessionType, os.ReadInt());
                Assert.Equal(3, Fails(p, Req(2032428185, "nobody"), 1208801000, 798498503));
                // This request has one reply id. For a new general the int after the name is 0.
                p.Client.Send(Req(-56349156, name));                                                          // effects
                os = p.Client.Receive(913620644);
                Assert.Equal(name, os.ReadString());
                Assert.Equal(0, os.ReadInt());
            }
        }

        [Fact]
        public void PotentialAndFavourFollowTheirRules()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // The offer succeeds. The next two requests each answer on a single reply id,
                // where the third field is the reason: 5 for the money request and 4 for the
                // favour request.
                OutStream os = TestPlayers.Expect(p.Client, Req(-1910050810, p.CityID, name), 1859088219, -180509789); // offer
                os.ReadInt(); os.ReadString();
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(8, os.ReadInt());
                p.Client.Send(Req(1842852996, p.CityID, name));                                               // no money
                os = p.Client.Receive(-839724591);
                os.ReadInt(); os.ReadString();
                Assert.Equal(5, os.ReadInt());
                p.Client.Send(Req(852551408, p.CityID, name));                                                // no favour
                os = p.Client.Receive(1070017791);
                os.ReadInt(); os.ReadString();
                Assert.Equal(4, os.ReadInt());
                // This fieldless request gives 4 for a new player. It succeeds once a general has
                // a favour name and potential, as shown further down.
                Assert.Equal(4, Fails(p, Req(-1611232862), -2129562991, -214010845));
            }
        }

        [Fact]
        public void RefineShowsItsBoxAndNeedsFullEnergy()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // A level-1 general's box has one entry, "101". Refining gives 5 until energy is
                // full, and the energy query by login name answers 4.
                OutStream os = TestPlayers.Expect(p.Client, Req(52822581, p.CityID, name), 2063571970, -384011195);
                os.ReadInt(); os.ReadString();
                Assert.Equal(1, os.ReadInt());
                Assert.Equal("101", os.ReadString());
                Assert.Equal(5, Fails(p, Req(-2132053035, p.CityID, name), 1617044205, -1299803599));
                p.Client.Send(Req(2085089377, p.LoginName));
                os = p.Client.Receive(711960464);
                Assert.Equal(p.LoginName, os.ReadString());
                Assert.Equal(4, os.ReadInt());
            }
        }

        [Fact]
        public void AllotSoldierTakesOnlyWhatTheCityHolds()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string name = "_" + p.EmperorName;
                // Moving 0 soldiers of kind 0 succeeds and echoes the fields. Kind 1 is not held
                // by the city and gives 5; kind 999 gives 6.
                OutStream os = TestPlayers.Expect(p.Client, Req(512472129, p.CityID, name, 0, 0, true), -1998055318, 2012009350);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(name, os.ReadString());
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(0, os.ReadInt());
                Assert.True(os.ReadBool());
                Assert.Equal(5, Fails(p, Req(512472129, p.CityID, name, 1, 10, false), -1998055318, 2012009350));
                Assert.Equal(6, Fails(p, Req(512472129, p.CityID, name, 999, 10, false), -1998055318, 2012009350));
            }
        }

        /// <summary>
        /// The emperor's general of a test player, to give him what the game gives outside these
        /// requests (experience from fights, goods from rewards, gold from taxes).
        /// </summary>
        private static GeneralInfo Arrange(TestPlayer p, out PlayerInfo player, out PlayerCityInfo city)
        {
            // Reads the player from the server's PlayerManager, so later field writes act on the
            // live objects without any request. The general is found by the same "_" name the
            // requests use.
            player = PlayerManager.Instance.GetPlayer(p.UserID);
            city = player.Emperor.GetCity(p.CityID);
            return city.GetRecruitedGeneral("_" + p.EmperorName);
        }

        [Fact]
        public void UpgradeSavePointAndWashesMoveLevelsAndPoints()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                GeneralInfo general = Arrange(p, out player, out city);
                string name = general.Name;
                // With 500 experience the first upgrade gives level 2 and 3 potential. Spending
                // points then leaves Potential 0 and BaseForce at InitForce + 2.
                general.CurrExp = 500;
                OutStream os = TestPlayers.Expect(p.Client, Req(953053988, p.CityID, name), -1040951509, 1499607529);
                os.ReadInt();
                PtGeneralInfo g = Read(os);
                Assert.Equal(2, g.Level);
                Assert.Equal(3, g.Potential);
                os = TestPlayers.Expect(p.Client, Req(-224965653, p.CityID, name, 1, 2, 0), 2052506637, 1801700813);
                os.ReadInt();
                g = Read(os);
                Assert.Equal(g.InitForce + 2, g.BaseForce);
                Assert.Equal(0, g.Potential);
                // Washing points returns BaseForce to InitForce and restores all 3 potential.
                os = TestPlayers.Expect(p.Client, Req(1227377488, p.CityID, name), 511471522, -71216166);
                os.ReadInt();
                g = Read(os);
                Assert.Equal(g.InitForce, g.BaseForce);
                Assert.Equal(3, g.Potential);
                // Washing levels returns to level 1 but keeps the experience: two more upgrades
                // then reach level 3.
                os = TestPlayers.Expect(p.Client, Req(-89794217, p.CityID, name, 0), 643311627, 645236815);
                os.ReadInt();
                Assert.Equal(1, Read(os).Level);
                TestPlayers.Expect(p.Client, Req(953053988, p.CityID, name), -1040951509, 1499607529);
                TestPlayers.Expect(p.Client, Req(953053988, p.CityID, name), -1040951509, 1499607529);
                Assert.Equal(3, EmperorGeneral(p).Level);
                // The advanced wash also returns to level 1, and CurrExp, sent as a string, reads
                // "500" again.
                os = TestPlayers.Expect(p.Client, Req(1498311715, p.CityID, name, 0), -1701769304, -554429824);
                os.ReadInt();
                g = Read(os);
                Assert.Equal(1, g.Level);
                Assert.Equal("500", g.CurrExp);
                Assert.Equal(1, EmperorGeneral(p).Level);
            }
        }

        [Fact]
        public void GoodsWorkOnTheGeneralAndAreUsedUp()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                GeneralInfo general = Arrange(p, out player, out city);
                string name = general.Name;
                // Puts one each of goods 1101, 1102 and 1103 in the bag. Devotion 50 leaves room
                // for the later rise to 60.
                player.AsyncReceiptBagGoods(1101, 1, false, 1, true);
                player.AsyncReceiptBagGoods(1102, 1, false, 1, true);
                player.AsyncReceiptBagGoods(1103, 1, false, 1, true);
                int genGu = general.GenGu;
                general.Devotion = 50;
                OutStream os = TestPlayers.Expect(p.Client, Req(-2041973557, p.CityID, name, 1101), 93479736, -2060519859);
                os.ReadInt();
                int newGenGu = Read(os).GenGu;
                // GenGu grows by one to three, so only a range is asserted. The second use gives
                // 11 because the single 1101 was spent, and the general keeps the new value.
                Assert.InRange(newGenGu, genGu + 1, genGu + 3);
                os = TestPlayers.Expect(p.Client, Req(-497293364, p.CityID, name, 1103), 935564671, 345208200);
                os.ReadInt();
                // The 1103 medicine leaves a general with no experience at CurrExp "500".
                Assert.Equal("500", Read(os).CurrExp);
                os = TestPlayers.Expect(p.Client, Req(1668662957, p.CityID, name, 1102), 91920483, 412628325);
                os.ReadInt();
                Assert.Equal(60, Read(os).Devotion);
                Assert.Equal(11, Fails(p, Req(-2041973557, p.CityID, name, 1101), 93479736, -2060519859));
                Assert.Equal(newGenGu, EmperorGeneral(p).GenGu);
            }
        }

        [Fact]
        public void EquipmentGoesOnIsRepairedForgedAndComesOff()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                GeneralInfo general = Arrange(p, out player, out city);
                string name = general.Name;
                PlayerBagEquipInfo sword;
                // Gives a sword, goods 1111 and 100000 gold. The sword's EquipUniqueID is the id
                // every equipment request below names.
                player.AsyncReceiptBagEquip(101, 0, false, 0, 1, out sword, true);
                player.AsyncReceiptBagGoods(1111, 1, false, 1, true);
                city.BaseInfo.Gold = 100000;
                int id = sword.EquipUniqueID;
                // Byte 1 gives 6, while byte 3 equips the sword. The server general then holds
                // exactly one piece.
                Assert.Equal(6, Fails(p, Req(29835252, p.CityID, name, id, (byte)1), 214643129, 711131895));
                OutStream os = TestPlayers.Expect(p.Client, Req(29835252, p.CityID, name, id, (byte)3), 214643129, 711131895);
                os.ReadInt();
                Assert.Single(Read(os).EquipList);
                Assert.Single(EmperorGeneral(p).EquipList);
                // Repair gives 4 at full endurance, so Endure is lowered to 50 on the live object.
                // Repair then restores 100 and takes gold.
                Assert.Equal(4, Fails(p, Req(880383277, p.CityID, name, id), -796564620, 1097349355));
                general.GetEquip(id).Endure = 50;
                TestPlayers.Expect(p.Client, Req(880383277, p.CityID, name, id), -796564620, 1097349355);
                Assert.Equal(100, general.GetEquip(id).Endure);
                Assert.True(city.BaseInfo.Gold < 100000);
                general.GetEquip(id).Endure = 50;
                // With Endure at 50 again, the request naming only the general succeeds.
                TestPlayers.Expect(p.Client, Req(-722154034, p.CityID, name), 1324500094, 352733654);
                os = TestPlayers.Expect(p.Client, Req(1216688878, p.CityID, name, id, (byte)3), -139111922, -204589796);
                os.ReadInt();
                Assert.Empty(Read(os).EquipList);
                // With the sword unequipped, inlaying 1104 gives 4.
                Assert.Equal(4, Fails(p, Req(840339600, id, 1104, 0, 0, false, false), 979813431, -474837103)); // no open hole
                // The first bool tells whether forging succeeded, and ForgeLevel must be 1 on
                // success or 0 on failure. The retry gives 5 once the single 1111 is gone.
                os = TestPlayers.Expect(p.Client, Req(2108871893, id, 1, 0, false, false, false), -1674362058, -1291706162);
                bool succ = os.ReadBool();
                os.ReadBool(); os.ReadBool();
                PtBagEquipInfo forged;
                PtBagEquipInfo.Read(os, out forged);
                Assert.Equal(succ ? 1 : 0, forged.ForgeLevel);
                Assert.Equal(5, Fails(p, Req(2108871893, id, 1, 0, false, false, false), -1674362058, -1291706162)); // material used up
            }
        }

        [Fact]
        public void RefineSpendsFullEnergyForTheBoxGoods()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                GeneralInfo general = Arrange(p, out player, out city);
                // An old LastSaveCurrTime is what lets refining run. The level-1 box yields
                // "Swordx1", and the energy query then answers on its other reply id with
                // CurrEnergy 0.
                general.LastSaveCurrTime = Convert.ToDateTime("1900-01-01");
                OutStream os = TestPlayers.Expect(p.Client, Req(-2132053035, p.CityID, general.Name), 1617044205, -1299803599);
                Assert.Equal("Swordx1", os.ReadString());
                TestPlayers.Expect(p.Client, Req(2085089377, p.LoginName), -1273481480, 711960464);
                Assert.Equal(0, EmperorGeneral(p).CurrEnergy);
                Assert.Equal(5, Fails(p, Req(-2132053035, p.CityID, general.Name), 1617044205, -1299803599));
                // Adds a box-list 2 entry of two swords, which the level-11 refine uses. The bag
                // then holds 3 pieces: 1 from the first refine plus these 2.
                GoodsChestListInfoManager.Instance.AddItem(new GoodsChestListInfo { ListID = 2, Goods = GoodsManager.Instance.GetGoods(101), Num = 2 });
                general.Level = 11;   // box 2: two swords in one entry, each a piece of its own
                general.LastSaveCurrTime = Convert.ToDateTime("1900-01-01");
                os = TestPlayers.Expect(p.Client, Req(-2132053035, p.CityID, general.Name), 1617044205, -1299803599);
                Assert.Equal("Swordx2", os.ReadString());
                Assert.Equal(3, player.BagEquipList.Count);
                // The bag is written to the database after the reply, so the row count is polled
                // until it reads 3.
                MallTests.Until(() => ServerProcess.Sql(ServerFixture.Database, "select count(*) from playerbagequipinfo where UserID = " + p.UserID) == "3");
            }
        }

        /// <summary>
        /// Adds a level-1 managed building of the named kind at the given position. The assert
        /// fails if the city refuses it.
        /// </summary>
        private static void ArrangeBuild(PlayerCityInfo city, EnumNamed named, int position)
        {
            CityManageBuildInfo build = new CityManageBuildInfo();
            build.Position = position;
            build.Level = 1;
            build.BuildItem = BuildItemInfoManager.Instance.GetManageBuild(named);
            Assert.True(city.AddManageBuild(build));
        }

        [Fact]
        public void HotelGeneralsAreRecruitedGuardAndFired()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                Arrange(p, out player, out city);
                ArrangeBuild(city, EnumNamed.Hotel, 38);
                city.BaseInfo.Gold = 100000;
                OutStream os = TestPlayers.Expect(p.Client, Req(1738284443, p.CityID), 1783653798, -1768018816);
                os.ReadInt();
                PtGeneralList hotel;
                PtGeneralList.Read(os, out hotel);
                // A new hotel lists three generals, and a refresh right away gives 4. The first
                // general is recruited as Idle, and recruiting it again gives 3.
                Assert.Equal(3, hotel.Count);
                Assert.Equal(4, Fails(p, Req(947683630, p.CityID), -1077907254, 424180835)); // refreshed just now
                string name = ((PtGeneralInfo)hotel[0]).Name;
                os = TestPlayers.Expect(p.Client, Req(-1402731919, p.CityID, name), 2049109930, -1997266596);
                os.ReadInt();
                Assert.Equal(EnumGeneralStatus.Idle, Read(os).State);
                Assert.Equal(3, Fails(p, Req(-1402731919, p.CityID, name), 2049109930, -1997266596));
                // Making the recruit guard leaves the emperor's general Idle. Firing the recruit
                // brings the city back to one general.
                TestPlayers.Expect(p.Client, Req(-438054833, p.CityID, name), 1626762853, 669550669);
                Assert.Equal(EnumGeneralStatus.Idle, EmperorGeneral(p).State);
                os = TestPlayers.Expect(p.Client, Req(884994408, p.CityID, name), -308731355, 183045606);
                os.ReadInt();
                Assert.Equal(name, os.ReadString());
                os = TestPlayers.Expect(p.Client, Req(GetGenerals, p.CityID), GetGeneralsOK, GetGeneralsFail);
                os.ReadInt();
                PtGeneralList list;
                PtGeneralList.Read(os, out list);
                Assert.Single(list);
            }
        }

        [Fact]
        public void StableHorsesAreShownAndBought()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                Arrange(p, out player, out city);
                ArrangeBuild(city, EnumNamed.Stable, 39);
                // 1000 gold buys the horse shown first. The int after the list is 1, and buying
                // the same goods id again gives 7.
                city.BaseInfo.Gold = 1000;
                OutStream os = TestPlayers.Expect(p.Client, Req(36351218, p.CityID, false), 718901636, 1120968702);
                os.ReadInt();
                PtBagEquipList horses;
                PtBagEquipList.Read(os, out horses);
                Assert.Equal(1, os.ReadInt());
                int horseID = ((PtBagEquipInfo)horses[0]).GoodsID;
                os = TestPlayers.Expect(p.Client, Req(853186628, p.CityID, horseID), 1963888249, 1950852818);
                os.ReadInt();
                PtBagEquipInfo bought;
                PtBagEquipInfo.Read(os, out bought);
                Assert.Equal(horseID, bought.GoodsID);
                Assert.NotNull(player.GetBagEquip(bought.EquipUniqueID));
                Assert.Equal(7, Fails(p, Req(853186628, p.CityID, horseID), 1963888249, 1950852818)); // sold out
            }
        }

        [Fact]
        public void TransformRebirthAndFavourChangeATopGeneral()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                GeneralInfo general = Arrange(p, out player, out city);
                string name = general.Name;
                city.BaseInfo.Gold = 100000;
                // At level 20 the transform to profession 2 runs. The level resets to 1, the old
                // level is kept in LevelBeforeTransfromWork, and the database row is polled until
                // it shows 2.
                general.Level = 20;
                OutStream os = TestPlayers.Expect(p.Client, Req(605475829, p.CityID, name, 2), -1288888623, -1603517543);
                os.ReadInt();
                PtGeneralInfo g = Read(os);
                Assert.Equal(1, g.Level);
                Assert.Equal(1, g.TransformWorkTimes);
                Assert.Equal(2, g.ProfessionType);
                Assert.Equal(20, g.LevelBeforeTransfromWork);
                MallTests.Until(() => ServerProcess.Sql(ServerFixture.Database, "select ProfessionType from citygeneralinfo where Name = '" + name + "'") == "2");
                general.Level = 10;
                // Rebirth reports success first; the level becomes 1 on success and stays 10
                // otherwise. Transform and rebirth together take 7000 of the 100000 gold.
                os = TestPlayers.Expect(p.Client, Req(-91404827, p.CityID, name, 2, 0, 0, 0), 435637520, -1532820985);
                bool succ = os.ReadBool();
                os.ReadInt();
                Assert.Equal(succ ? 1 : 10, Read(os).Level);
                Assert.Equal(100000 - 2000 - 5000, city.BaseInfo.Gold);
                general.Level = 10;
                // With a favour name and 300 potential on a level-10 general, the favour request
                // answers on its success id with name and potential. The fieldless request then
                // names this general and clears its potential; a second call gives 4.
                general.FavorName = "Star";
                general.Potential = 300;
                os = TestPlayers.Expect(p.Client, Req(852551408, p.CityID, name), -693107163, 1070017791);
                os.ReadInt(); os.ReadString();
                Assert.Equal("Star", os.ReadString());
                Assert.Equal(300, os.ReadInt());
                Assert.Equal(300, os.ReadInt());
                os = TestPlayers.Expect(p.Client, Req(-1611232862), -2129562991, -214010845);
                Assert.Equal(name, os.ReadString());
                Assert.Equal(0, Read(os).Potential);
                Assert.Equal(4, Fails(p, Req(-1611232862), -2129562991, -214010845));   // once a day
            }
        }

        [Fact]
        public void AllotSoldierMovesSoldiersBetweenCityAndGeneral()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                GeneralInfo general = Arrange(p, out player, out city);
                // The city holds 100 soldiers of kind 1. Moving 30 leaves 70 in the city. Asking
                // for 100 then leaves the general with 100 and the city with 0, so the number sent
                // is the general's new total: 30 + 70 more = 100.
                CitySoldierInfo soldiers = new CitySoldierInfo();
                soldiers.City = city;
                soldiers.SoldierItem = SoldierInfoManager.Instance.GetItem(1);
                soldiers.Num = 100;
                city.AddHoldedSoldier(soldiers);
                OutStream os = TestPlayers.Expect(p.Client, Req(512472129, p.CityID, general.Name, 1, 30, false), -1998055318, 2012009350);
                os.ReadInt(); os.ReadString();
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(30, os.ReadInt());
                os.ReadBool(); os.ReadInt(); os.ReadInt();
                Assert.Equal(70, os.ReadInt());
                os = TestPlayers.Expect(p.Client, Req(512472129, p.CityID, general.Name, 1, 100, false), -1998055318, 2012009350);
                os.ReadInt(); os.ReadString(); os.ReadInt();
                Assert.Equal(100, os.ReadInt());
                Assert.Equal(0, soldiers.Num);
                Assert.Equal(100, EmperorGeneral(p).LeadSoldierNum);
            }
        }

        [Fact]
        public void InlayFillsAnOpenHoleWithTheGem()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PlayerInfo player;
                PlayerCityInfo city;
                Arrange(p, out player, out city);
                PlayerBagEquipInfo sword;
                // Gives a sword received with 4 where the forging test passed 0, plus goods 1104
                // and 1113.
                player.AsyncReceiptBagEquip(101, 0, false, 4, 1, out sword, true);
                player.AsyncReceiptBagGoods(1104, 1, false, 1, true);
                player.AsyncReceiptBagGoods(1113, 1, false, 1, true);
                // Goods id 0 gives 6. Gem 1104 with the first flag true fills HoleGem1, and the
                // same gem with that flag false then gives 4.
                Assert.Equal(6, Fails(p, Req(840339600, sword.EquipUniqueID, 0, 0, 0, true, false), 979813431, -474837103));
                OutStream os = TestPlayers.Expect(p.Client, Req(840339600, sword.EquipUniqueID, 1104, 0, 0, true, false), 979813431, -474837103);
                Assert.True(os.ReadBool());
                PtBagEquipInfo equip;
                PtBagEquipInfo.Read(os, out equip);
                Assert.Equal(1104, equip.HoleGem1);
                Assert.Equal(4, Fails(p, Req(840339600, sword.EquipUniqueID, 1104, 0, 0, false, false), 979813431, -474837103)); // hole taken
            }
        }
    }
}
