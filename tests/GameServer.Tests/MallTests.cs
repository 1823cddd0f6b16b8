/*
 * Drives the server's mall, bag, city-moving, spell and bourse handlers through a client
 * connection and checks each reply. Request builds a message from a protocol id and typed fields,
 * and Ask sends it and blocks for one expected reply id. The parsing helpers (Bag, Equipment,
 * GoodsIDs, EnterCity, Listed) read the shape of those replies. ExchangeCard writes a card row
 * straight into the database and exchanges it, so a test can get goods or gift certificates before
 * it buys, uses or lists them. Until polls for changes that database jobs make after the OK reply
 * has come. MallRestartTests runs a server process with its own database, stops it, starts it
 * again on that database and checks what was reloaded.
 */
using System.Collections.Generic;
using System.Linq;
using FengShenServer;
using VirtualWorld;
using Xunit;
using M = FengShenProtocolServer.MallCallback.EnumProtocol;

namespace GameServer.Tests
{
    /// <summary>
    /// The mall, the bag, moving a city, spells and the bourse, as a client sends them. A new player
    /// has no money, gift certificates or goods; the only client path to them is exchanging a card
    /// (OnExchangeNewCard: its goods and gift certificates), with the card issued in the card
    /// stand-in as OperTests does. No path gives money, so purchases with money and bourse sales
    /// are tested on their refusals.
    /// </summary>
    [Collection("server")]
    public class MallTests
    {
        /// <summary>
        /// Request sends these ids as raw ints. Reply ids that have no member in M are cast to M
        /// when they are passed to Ask, as in (M)SellOK.
        /// </summary>
        internal const int MallGoods = -1282038791, HotSell = 1298488927, NewGoods = 1650500909, Discount = -450477779;
        internal const int BagGoods = -941252661, BagEquip = -684678024, BuyGoods = -1599923928, CumulateEffect = 1709828800;
        internal const int UseBagGoods = -1155417275, MoveCity = -168577232, AdvanceMoveCity = -1279411684;
        internal const int ReclaimGoods = -146914667, ReclaimEquip = 612653394, CityPos = -1646024995;
        internal const int ClickTheurgy = -681806892, UseTheurgy = 1850564533, TheurgyState = -340163962;
        internal const int MerchandiseList = -1049574195, UserMerchandiseList = 314354703, BourseEquipInfo = -484701095;
        internal const int BourseGeneralInfo = 383709255, SellMerchandise = 1302609078, CancelSell = -91991238;
        internal const int BuyMerchandise = 797342987, MerchandiseTax = 119718444;
        internal const int MerchandiseListOK = -2102745635, MerchandiseListFail = 1062791478;
        internal const int UserListOK = -1986039382, UserListFail = -2131274379;
        internal const int EquipInfoOK = -994301617, EquipInfoFail = 425623202, GeneralInfoFail = -1441421559;
        internal const int SellOK = -1237847881, SellFail = -2098354111, CancelOK = -1915685331, CancelFail = -682873153;
        internal const int BuyMerchandiseFail = -95454870, TaxOK = 1880239824, TaxFail = -1032988199;
        internal const int ExchangeNewCard = -444168418, ExchangeNewCardOK = -406681381;

        /// <summary>
        /// Shared by every test in the "server" collection; xUnit runs a collection's tests one
        /// after another against this one fixture, so each test makes its own players rather than
        /// resetting server state.
        /// </summary>
        private readonly ServerFixture _server;

        public MallTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Fields are written in argument order, and the runtime type picks the writer: a string
        /// goes to WriteString, a bool to WriteBool, and anything else is unboxed as int, so
        /// passing a long or an enum would throw InvalidCastException. For example,
        /// Request(BuyGoods, 301, 3, true) writes the id, then 301, 3 and true.
        /// </summary>
        internal static InStream Request(int id, params object[] fields)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (object f in fields)
            {
                if (f is string) ins.WriteString((string)f);
                else if (f is bool) ins.WriteBool((bool)f);
                else ins.WriteInt((int)f);
            }
            return ins;
        }

        /// <summary>
        /// Callers read the returned stream from the reply's first field onward; the int cast turns
        /// the M member into the id that Receive waits for.
        /// </summary>
        internal static OutStream Ask(TestPlayer p, InStream request, M reply)
        {
            p.Client.Send(request);
            return p.Client.Receive((int)reply);
        }

        /// <summary>
        /// Sends the request and returns the error code of the Fail reply (the reply must be it).
        /// </summary>
        private static int FailCode(TestPlayer p, InStream request, M fail)
        {
            // Only the first int of the Fail reply is read. For replies whose code follows other
            // fields, the tests use Ask with Skip instead.
            return Ask(p, request, fail).ReadInt();
        }

        /// <summary>
        /// Exchanges a new card worth the goods and the gift certificates, as the player's client.
        /// </summary>
        internal static void ExchangeCard(TestPlayer p, int goodsID, int giftCertificate)
        {
            // A fresh card id on each call, so a test that exchanges several cards (three in the
            // must-fight test) inserts a separate row for each.
            string card = TestPlayers.UniqueName("card");
            // Box takes the goods id and CouponsID takes the gift certificates; a 0 in either, as
            // in ExchangeCard(p, 0, 200), gives only the other.
            OperTests.Sql("INSERT INTO gameserver_signin.card (CardID, Box, CouponsID) VALUES (@p0, @p1, @p2)", card, goodsID, giftCertificate);
            p.Client.Send(Request(ExchangeNewCard, card));
            // Returning only after the OK reply ensures the next request is sent after the
            // exchange has been answered.
            p.Client.Receive(ExchangeNewCardOK);
        }

        /// <summary>
        /// The bag goods as GoodsID -> Num.
        /// </summary>
        internal static Dictionary<int, int> Bag(TestPlayer p)
        {
            // The class string is sent empty and echoed first in the reply, so it is read off
            // before the list. If a GoodsID appeared twice in the list, the later Num would
            // overwrite the earlier one.
            OutStream os = Ask(p, Request(BagGoods, ""), M.EnumProtocol_MallReceive_SendBagGoods);
            os.ReadString();
            PtBagGoodsList list;
            PtBagGoodsList.Read(os, out list);
            Dictionary<int, int> bag = new Dictionary<int, int>();
            foreach (PtBagGoodsInfo g in list)
                bag[g.GoodsID] = g.Num;
            return bag;
        }

        private static PtBagEquipList Equipment(TestPlayer p)
        {
            PtBagEquipList list;
            // BagEquip takes no fields, and the equipment list is the whole reply.
            PtBagEquipList.Read(Ask(p, Request(BagEquip), M.EnumProtocol_MallReceive_SendBagEquip), out list);
            return list;
        }

        private static List<int> GoodsIDs(OutStream os)
        {
            PtMallGoodsList list;
            PtMallGoodsList.Read(os, out list);
            List<int> ids = new List<int>();
            foreach (PtMallGoodsInfo g in list)
                ids.Add(g.GoodsID);
            return ids;
        }

        [Fact]
        public void MallListsTheGoodsOfAClass()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Class "1" is echoed, then its goods list, then a trailing int that is 0 here.
                OutStream os = Ask(p, Request(MallGoods, "1"), M.EnumProtocol_MallReceive_SendMallGoods);
                Assert.Equal("1", os.ReadString());
                List<int> ids = GoodsIDs(os);
                // A superset check, so the class may hold more goods than these four, but 102 must
                // not be among them.
                Assert.Superset(new HashSet<int> { 101, 201, 301, 302 }, new HashSet<int>(ids));
                Assert.DoesNotContain(102, ids);
                Assert.Equal(0, os.ReadInt());
                // An unknown class is still answered with the normal reply, echoing the name with
                // an empty list.
                os = Ask(p, Request(MallGoods, "no-such-class"), M.EnumProtocol_MallReceive_SendMallGoods);
                Assert.Equal("no-such-class", os.ReadString());
                Assert.Empty(GoodsIDs(os));
            }
        }

        [Fact]
        public void MallListsTheHotNewAndDiscountGoods()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Assert.Contains(4908, GoodsIDs(Ask(p, Request(HotSell), M.EnumProtocol_MallReceive_SendHotSellMallGoods)));
                Assert.Contains(4909, GoodsIDs(Ask(p, Request(NewGoods), M.EnumProtocol_MallReceive_SendNewGoodsMallGoods)));
                PtMallGoodsList list;
                PtMallGoodsList.Read(Ask(p, Request(Discount), M.EnumProtocol_MallReceive_SendDiscountMallGoods), out list);
                // Assert.Single with a predicate requires exactly one entry for 4951 in the
                // discount list. Its current price of 15 is below its original price of 20.
                PtMallGoodsInfo crystal = Assert.Single(list.Cast<PtMallGoodsInfo>(), g => g.GoodsID == 4951);
                Assert.Equal(15, crystal.CurrPrice);
                Assert.Equal(20, crystal.OriginalPrice);
                Assert.False(crystal.IsHotSell);
            }
        }

        [Fact]
        public void BagAndEffectsOfANewPlayerAreEmpty()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // For a new player, each of the three lists starts with a count of 0.
                OutStream os = Ask(p, Request(BagGoods, ""), M.EnumProtocol_MallReceive_SendBagGoods);
                Assert.Equal("", os.ReadString());
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(0, Ask(p, Request(BagEquip), M.EnumProtocol_MallReceive_SendBagEquip).ReadInt());
                Assert.Equal(0, Ask(p, Request(CumulateEffect), M.EnumProtocol_MallReceive_SendCumulateEffect).ReadInt());
            }
        }

        [Fact]
        public void BuyingIsRefusedWithoutMoneyAndTheBagStaysEmpty()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Each request differs from the first in one field, and the expected code is
                // compared exactly as the server sends it: 11 paying with money, 14 paying with
                // certificates, 2 for the unknown id 9999, 4 for 102 (the goods left out of class
                // "1"), and 7 for a count of 0.
                M fail = M.EnumProtocol_MallReceive_BugGoodsFail;
                Assert.Equal(11, FailCode(p, Request(BuyGoods, 301, 1, false), fail));
                Assert.Equal(14, FailCode(p, Request(BuyGoods, 301, 1, true), fail));
                Assert.Equal(2, FailCode(p, Request(BuyGoods, 9999, 1, false), fail));
                Assert.Equal(4, FailCode(p, Request(BuyGoods, 102, 1, false), fail));
                Assert.Equal(7, FailCode(p, Request(BuyGoods, 301, 0, false), fail));
                // None of the five refusals put anything into the bag.
                OutStream os = Ask(p, Request(BagGoods, ""), M.EnumProtocol_MallReceive_SendBagGoods);
                os.ReadString();
                Assert.Equal(0, os.ReadInt());
            }
        }

        [Fact]
        public void BuyingWithGiftCertificatesPutsTheGoodsIntoTheBag()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ExchangeCard(p, 0, 200);
                // The OK reply echoes the goods id, the count and the pay-with-certificates flag,
                // then gives the bag entry and the certificates left.
                OutStream os = Ask(p, Request(BuyGoods, 301, 3, true), M.EnumProtocol_MallReceive_BugGoodsOK);
                Assert.Equal(301, os.ReadInt());
                Assert.Equal(3, os.ReadInt());
                Assert.True(os.ReadBool());
                PtBagGoodsInfo bought;
                PtBagGoodsInfo.Read(os, out bought);
                Assert.Equal(301, bought.GoodsID);
                Assert.Equal(3, bought.Num);
                Assert.Equal(170, os.ReadInt());
                // 101 is equipment: it comes as one piece of equipment each.
                Assert.Equal(101, Ask(p, Request(BuyGoods, 101, 1, true), M.EnumProtocol_MallReceive_BugGoodsOK).ReadInt());
                Assert.Equal(14, FailCode(p, Request(BuyGoods, 101, 1, true), M.EnumProtocol_MallReceive_BugGoodsFail));
                Assert.Equal(3, Bag(p)[301]);
                // Equipment goes to the equipment list, not the goods bag, and a new piece starts
                // with Endure 100.
                PtBagEquipInfo sword = (PtBagEquipInfo)Assert.Single(Equipment(p));
                Assert.Equal(101, sword.GoodsID);
                Assert.Equal(100, sword.Endure);
            }
        }

        [Fact]
        public void BoughtGoodsAreInTheBagAtTheNextLogin()
        {
            // p is declared outside the using so that its LoginName can still be read after the
            // first session is disposed.
            TestPlayer p = TestPlayers.New(_server);
            using (p)
            {
                ExchangeCard(p, 0, 120);
                Ask(p, Request(BuyGoods, 302, 2, true), M.EnumProtocol_MallReceive_BugGoodsOK);
                Ask(p, Request(BuyGoods, 101, 1, true), M.EnumProtocol_MallReceive_BugGoodsOK);
            }
            // The second session logs in again on a new connection under the same name. CityID is
            // left unset because Bag and Equipment do not send it.
            using (TestPlayer again = new TestPlayer { Client = _server.Connect(), LoginName = p.LoginName })
            {
                TestPlayers.Expect(again.Client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                // Polls because the goods may not be back in the bag on the first request after
                // login.
                Until(() => Bag(again).ContainsKey(302));
                Assert.Equal(2, Bag(again)[302]);
                Assert.Equal(101, ((PtBagEquipInfo)Assert.Single(Equipment(again))).GoodsID);
            }
        }

        [Fact]
        public void AChestIsOpenedAndGoodsAndEquipmentAreReclaimedForGold()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Goods 201 is a chest, and the 20 certificates pay for the two 301s bought
                // further down (10 apiece).
                ExchangeCard(p, 201, 20);
                // The reply echoes the goods id and city, then an int and a string that this test
                // skips, then the equipment the chest gave.
                OutStream os = Ask(p, Request(UseBagGoods, 201, p.CityID), M.EnumProtocol_BagReceive_UseBagGoodsOK);
                Assert.Equal(201, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                os.ReadInt();
                os.ReadString();
                PtBagEquipList opened;
                PtBagEquipList.Read(os, out opened);
                PtBagEquipInfo sword = (PtBagEquipInfo)Assert.Single(opened);
                Assert.Equal(101, sword.GoodsID);
                Assert.False(Bag(p).ContainsKey(201));
                // The sword from the chest is the same unique piece that now sits in the equipment
                // list.
                Assert.Equal(sword.EquipUniqueID, ((PtBagEquipInfo)Assert.Single(Equipment(p))).EquipUniqueID);

                // The reply echoes the unique id and city, then the gold given back, 10 here, and
                // the piece leaves the list.
                os = Ask(p, Request(ReclaimEquip, sword.EquipUniqueID, p.CityID), M.EnumProtocol_EmperorReceive_ReclaimEquipOK);
                Assert.Equal(sword.EquipUniqueID, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(10, os.ReadInt());
                Assert.Empty(Equipment(p));

                Ask(p, Request(BuyGoods, 301, 2, true), M.EnumProtocol_MallReceive_BugGoodsOK);
                // The reply echoes the goods id, the count and the city, then a further int that
                // is 1 here. The bag goes from 2 to 1.
                os = Ask(p, Request(ReclaimGoods, 301, 1, p.CityID), M.EnumProtocol_EmperorReceive_ReclaimGoodsOK);
                Assert.Equal(301, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(1, Bag(p)[301]);
                Assert.Equal(2, FailCode(p, Request(ReclaimGoods, 301, 2, p.CityID), M.EnumProtocol_EmperorReceive_ReclaimGoodsFail));
                // A speed-up is used by the request it speeds up, not from the bag.
                Assert.Equal(11, FailCode(p, Request(UseBagGoods, 301, p.CityID), M.EnumProtocol_BagReceive_UseBagGoodsFail));
            }
        }

        [Fact]
        public void TheCityMovesToAFreeTileAndBackToAChosenOne()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // 4908 and 4909 are the two city-moving goods and 4951 is the crystal for finding
                // a city. The 300 certificates pay for the purchases.
                ExchangeCard(p, 4908, 300);
                Ask(p, Request(BuyGoods, 4909, 2, true), M.EnumProtocol_MallReceive_BugGoodsOK);
                Ask(p, Request(BuyGoods, 4951, 1, true), M.EnumProtocol_MallReceive_BugGoodsOK);

                // MoveCity with area "2" uses 4908. The reply gives the city, the goods used, an
                // int that is 1 here, and then the old and new tiles.
                OutStream os = Ask(p, Request(MoveCity, p.CityID, "2"), M.EnumProtocol_FieldReceive_MoveCityOK);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(4908, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                PtMapFieldInfo oldField, newField;
                PtMapFieldInfo.Read(os, out oldField);
                PtMapFieldInfo.Read(os, out newField);
                Assert.Equal("2", newField.Area);
                Assert.Equal(newField.PosX, EnterCity(p).PosX);

                // Back onto the tile it left; the old tile is free now.
                os = Ask(p, Request(AdvanceMoveCity, p.CityID, oldField.PosX, oldField.PosY), M.EnumProtocol_FieldReceive_MoveCityOK);
                // Skip(4) passes the city id and reads the goods used, which is 4909 for a move to
                // a chosen tile.
                Assert.Equal(4909, os.Skip(4));
                PtCityInfo city = EnterCity(p);
                Assert.Equal(oldField.PosX, city.PosX);
                Assert.Equal(oldField.PosY, city.PosY);
                Assert.False(Bag(p).ContainsKey(4908));
                Assert.Equal(1, Bag(p)[4909]);
                Assert.Equal(1, FailCode(p, Request(MoveCity, p.CityID, "2"), M.EnumProtocol_FieldReceive_MoveCityFail));
                // Another player's city or a tile off the map is no free tile.
                PtCityInfo other = EnterCity(q);
                // Code 13 for a tile that q's city holds and 12 for tile 0,0. The next line shows
                // that neither refusal spends a 4909.
                Assert.Equal(13, FailCode(p, Request(AdvanceMoveCity, p.CityID, other.PosX, other.PosY), M.EnumProtocol_FieldReceive_AdvanceMoveCityFail));
                Assert.Equal(12, FailCode(p, Request(AdvanceMoveCity, p.CityID, 0, 0), M.EnumProtocol_FieldReceive_AdvanceMoveCityFail));
                Assert.Equal(1, Bag(p)[4909]);

                // Finding q's city spends the crystal 4951. The reply echoes the emperor name and
                // then the goods id.
                os = Ask(p, Request(CityPos, q.EmperorName), M.EnumProtocol_BagReceive_RequestCityPosSucceed);
                Assert.Equal(q.EmperorName, os.ReadString());
                Assert.Equal(4951, os.ReadInt());
                Assert.False(Bag(p).ContainsKey(4951));
            }
        }

        /// <summary>
        /// Sends the city id and parses the OK reply as the city's info; the tests use it to read
        /// where the city sits on the map.
        /// </summary>
        internal static PtCityInfo EnterCity(TestPlayer p)
        {
            p.Client.Send(Request(TestPlayers.EnterCityRequest, p.CityID));
            PtCityInfo city;
            PtCityInfo.Read(p.Client.Receive(TestPlayers.EnterCityOK), out city);
            return city;
        }

        [Fact]
        public void AnEffectGoodsUsedFromTheBagRunsItsEffect()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ExchangeCard(p, 4980, 0);
                // The reply echoes the goods and city, then an int that is skipped, then the
                // effect's expiry time as a string.
                OutStream os = Ask(p, Request(UseBagGoods, 4980, p.CityID), M.EnumProtocol_BagReceive_UseBagGoodsOK);
                Assert.Equal(4980, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                os.ReadInt();
                string expireTime = os.ReadString();
                Assert.NotEqual("", expireTime);
                PtCumulateEffectList effects;
                PtCumulateEffectList.Read(Ask(p, Request(CumulateEffect), M.EnumProtocol_MallReceive_SendCumulateEffect), out effects);
                // The effect now running is listed with group 60 and the same expiry string that
                // the use reply gave.
                PtCumulateEffectInfo effect = Assert.Single(effects.Cast<PtCumulateEffectInfo>());
                Assert.Equal(60, effect.GroupID);
                Assert.Equal("FoodAdd", effect.GroupName);
                Assert.Equal(expireTime, effect.ExpireTime);
                Assert.False(Bag(p).ContainsKey(4980));
                // The goods was used up, so a second use is refused with 1, the code for goods not
                // in the bag.
                Assert.Equal(1, FailCode(p, Request(UseBagGoods, 4980, p.CityID), M.EnumProtocol_BagReceive_UseBagGoodsFail));
            }
        }

        [Fact]
        public void GoodsNotInTheBagCannotBeUsedOrReclaimed()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                M useFail = M.EnumProtocol_BagReceive_UseBagGoodsFail;
                Assert.Equal(1, FailCode(p, Request(UseBagGoods, 201, p.CityID), useFail));
                Assert.Equal(10, FailCode(p, Request(UseBagGoods, 201, 0), useFail));

                M reclaimFail = M.EnumProtocol_EmperorReceive_ReclaimGoodsFail;
                Assert.Equal(1, FailCode(p, Request(ReclaimGoods, 301, 1, p.CityID), reclaimFail));
                Assert.Equal(2, FailCode(p, Request(ReclaimGoods, 301, 0, p.CityID), reclaimFail));
                // Unknown goods 9999 gives 11 rather than 1, so the server tells unknown goods
                // apart from goods it knows but the player does not hold.
                Assert.Equal(11, FailCode(p, Request(ReclaimGoods, 9999, 1, p.CityID), reclaimFail));
                Assert.Equal(10, FailCode(p, Request(ReclaimGoods, 301, 1, 0), reclaimFail));

                M equipFail = M.EnumProtocol_EmperorReceive_ReclaimEquipFail;
                // 12345 is an equipment unique id this player does not hold.
                Assert.Equal(1, FailCode(p, Request(ReclaimEquip, 12345, p.CityID), equipFail));
                Assert.Equal(10, FailCode(p, Request(ReclaimEquip, 12345, 0), equipFail));
            }
        }

        [Fact]
        public void MovingACityNeedsTheCityAndItsGoods()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                M fail = M.EnumProtocol_FieldReceive_MoveCityFail;
                // For both move requests, the player's own city without the goods gives 1, and
                // city 0 gives 10.
                Assert.Equal(1, FailCode(p, Request(MoveCity, p.CityID, "1"), fail));
                Assert.Equal(10, FailCode(p, Request(MoveCity, 0, "1"), fail));
                M advanceFail = M.EnumProtocol_FieldReceive_AdvanceMoveCityFail;
                Assert.Equal(1, FailCode(p, Request(AdvanceMoveCity, p.CityID, 5, 5), advanceFail));
                Assert.Equal(10, FailCode(p, Request(AdvanceMoveCity, 0, 5, 5), advanceFail));
            }
        }

        [Fact]
        public void FindingACityNeedsAKnownEmperorAndTheCrystal()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A Failed reply carries the name that was asked for, the crystal's goods id and
                // then the code: 10 for an unknown emperor, and 1 for a known one when no crystal
                // is held.
                OutStream os = Ask(p, Request(CityPos, "no-such-emperor"), M.EnumProtocol_BagReceive_RequestCityPosFailed);
                Assert.Equal("no-such-emperor", os.ReadString());
                Assert.Equal(4951, os.ReadInt());
                Assert.Equal(10, os.ReadInt());
                os = Ask(p, Request(CityPos, p.EmperorName), M.EnumProtocol_BagReceive_RequestCityPosFailed);
                os.ReadString();
                os.ReadInt();
                Assert.Equal(1, os.ReadInt());
            }
        }

        [Fact]
        public void SpellsNeedACityOnTheTileAndTheCard()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PtCityInfo city = EnterCity(p);

                // Both the click and the state request on the player's own tile are answered with
                // the city state: user id, city id, and then 0.
                OutStream os = Ask(p, Request(ClickTheurgy, city.PosX, city.PosY), M.EnumProtocol_MiscReceive_SendCityState);
                Assert.Equal(p.UserID, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(0, os.ReadInt());
                os = Ask(p, Request(TheurgyState, city.PosX, city.PosY), M.EnumProtocol_MiscReceive_SendCityState);
                Assert.Equal(p.UserID, os.ReadInt());
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(0, os.ReadInt());

                M fail = M.EnumProtocol_FieldReceive_UseTheurgyFailed;
                // Tile 0,0 holds no city, which gives 6. The spell requests carry the spell id,
                // the caster's city, the caster's name with a "_" prefix, and the target tile.
                Assert.Equal(6, FailCode(p, Request(ClickTheurgy, 0, 0), fail));
                Assert.Equal(6, FailCode(p, Request(TheurgyState, 0, 0), fail));
                // Spell 51 without its card gives 10, and the unknown spell 999 gives 2.
                Assert.Equal(10, FailCode(p, Request(UseTheurgy, 51, p.CityID, "_" + p.EmperorName, city.PosX, city.PosY), fail));
                Assert.Equal(2, FailCode(p, Request(UseTheurgy, 999, p.CityID, "_" + p.EmperorName, city.PosX, city.PosY), fail));

                // With the card: a city of an emperor still new is out of reach, and the card stays.
                using (TestPlayer q = TestPlayers.New(_server))
                {
                    ExchangeCard(p, 51, 0);
                    PtCityInfo target = EnterCity(q);
                    // Code 8 for a target whose emperor is still new, and the bag check shows the
                    // card was not spent.
                    Assert.Equal(8, FailCode(p, Request(UseTheurgy, 51, p.CityID, "_" + p.EmperorName, target.PosX, target.PosY), fail));
                    Assert.Equal(1, Bag(p)[51]);
                }
            }
        }

        [Fact]
        public void TheMustFightSpellStopsAtItsDailyCount()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // The must-fight spell (TheurgyEnum.GuanMian) as a card like 51: 2 casts a day on a
                // city, no cool-down; its target no longer new.
                ServerFixture.OnServer(delegate
                {
                    // The IsTheurgyCard check makes registration happen only once per server,
                    // since the same fixture serves every test in the collection.
                    if (!TheurgyManager.Instance.IsTheurgyCard(61))
                    {
                        System.Data.DataTable spells = new System.Data.DataTable();
                        foreach (string column in new[] { "ID", "name", "level", "duration", "enegyNeed", "data1", "description" })
                            spells.Columns.Add(column);
                        spells.Rows.Add("61", "MustFight", "1", "1", "1", "0", "");
                        TheurgyManager.Instance.InitTheurgyInfo(spells);
                        // The new goods copies GoodsClass and UseType from card 51 so that the
                        // server treats 61 as a spell card as well.
                        GoodsInfo card = GoodsManager.Instance.GetGoods(51);
                        GoodsManager.Instance.AddGoods(new GoodsInfo { GoodsID = 61, GoodsName = "MustFight", GoodsClass = card.GoodsClass,
                            UseType = card.UseType, Data3 = "0", Data6 = "2", Data7 = "0" });
                    }
                    EmperorManager.Instance.GetEmperor(q.UserID).PlayerStatusEndDone(0, 0, -1, null);
                });
                // Three cards, so the third cast does not fail for lack of a card, and its refusal
                // can only come from the daily count.
                for (int i = 0; i < 3; i++)
                    ExchangeCard(p, 61, 0);
                PtCityInfo target = EnterCity(q);
                for (int i = 0; i < 2; i++)
                    Assert.Equal(61, Ask(p, Request(UseTheurgy, 61, p.CityID, "_" + p.EmperorName, target.PosX, target.PosY),
                        M.EnumProtocol_FieldReceive_UseTheurgySucceed).ReadInt());
                p.Client.Send(Request(UseTheurgy, 61, p.CityID, "_" + p.EmperorName, target.PosX, target.PosY));
                int id;
                // The Receive call accepts either reply, so an unexpected success shows up as a
                // wrong id instead of a wait for a Failed reply that never comes.
                OutStream os = p.Client.Receive(out id, (int)M.EnumProtocol_FieldReceive_UseTheurgySucceed, (int)M.EnumProtocol_FieldReceive_UseTheurgyFailed);
                Assert.Equal((int)M.EnumProtocol_FieldReceive_UseTheurgyFailed, id);
                // Code 7 is the refusal for the third cast, unlike the 10 given when the card is
                // missing.
                Assert.Equal(7, os.ReadInt());
            }
        }

        [Fact]
        public void BourseListsAnswerAndUnknownListingsAreRefused()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                OutStream os;
                for (int type = 1; type <= 3; type++)
                {
                    // Types 1 to 3 are answered with OK, echoing the city and the type. The
                    // remaining fields are sent as in Listed.
                    os = Ask(p, Request(MerchandiseList, type, p.CityID, 0, 10, "", 0, 0, 0, 0, 0), (M)MerchandiseListOK);
                    Assert.Equal(p.CityID, os.ReadInt());
                    Assert.Equal(type, os.ReadInt());
                }
                // Skip(4) passes the city id. Type 9 gives code 2, and city 0 gives 1.
                Assert.Equal(2, Ask(p, Request(MerchandiseList, 9, p.CityID, 0, 10, "", 0, 0, 0, 0, 0), (M)MerchandiseListFail).Skip(4));
                Assert.Equal(1, Ask(p, Request(MerchandiseList, 1, 0, 0, 10, "", 0, 0, 0, 0, 0), (M)MerchandiseListFail).Skip(4));

                os = Ask(p, Request(UserMerchandiseList, p.CityID, 0), (M)UserListOK);
                os.ReadInt();
                os.ReadInt();
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(1, Ask(p, Request(UserMerchandiseList, 0, 0), (M)UserListFail).Skip(8));

                // 777 names no listing, so each of these four requests gets code 1. The cancel and
                // buy replies carry two ints before the code.
                Assert.Equal(1, Ask(p, Request(BourseEquipInfo, p.CityID, 777), (M)EquipInfoFail).Skip(4));
                Assert.Equal(1, Ask(p, Request(BourseGeneralInfo, p.CityID, 777), (M)GeneralInfoFail).Skip(4));
                Assert.Equal(1, Ask(p, Request(CancelSell, p.CityID, 777), (M)CancelFail).Skip(8));
                Assert.Equal(1, Ask(p, Request(BuyMerchandise, p.CityID, 777), (M)BuyMerchandiseFail).Skip(8));
            }
        }

        [Fact]
        public void SellingNeedsTheGoodsOrAnIdleGeneral()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The fields are the city, the type, the goods id, a name, an int, the price, a
                // bool and a final int. Selling 301 without holding it gives 3.
                Assert.Equal(3, Ask(p, Request(SellMerchandise, p.CityID, 1, 301, "", 1, 500, false, 2), (M)SellFail).Skip(4));
                // A price of 0 gives 2, even though the goods is missing as well, so the price
                // error is the one reported.
                Assert.Equal(2, Ask(p, Request(SellMerchandise, p.CityID, 1, 301, "", 1, 0, false, 2), (M)SellFail).Skip(4));
                Assert.Equal(1, Ask(p, Request(SellMerchandise, 0, 1, 301, "", 1, 500, false, 2), (M)SellFail).Skip(4));
                // The emperor himself guards his city: not an idle general.
                Assert.Equal(3, Ask(p, Request(SellMerchandise, p.CityID, 3, 0, "_" + p.EmperorName, 1, 5000, false, 2), (M)SellFail).Skip(4));
                OutStream os = Ask(p, Request(UserMerchandiseList, p.CityID, 0), (M)UserListOK);
                os.ReadInt();
                os.ReadInt();
                Assert.Equal(0, os.ReadInt());
            }
        }

        [Fact]
        public void AListingIsShownRefusedWithoutMoneyAndCancelled()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                ExchangeCard(p, 301, 0);
                // Lists the one 301 from the card at price 500. The reply echoes the city and then
                // the listing, which carries a tax of 100.
                OutStream os = Ask(p, Request(SellMerchandise, p.CityID, 1, 301, "", 1, 500, false, 1), (M)SellOK);
                Assert.Equal(p.CityID, os.ReadInt());
                PtMerchandise listing;
                PtMerchandise.Read(os, out listing);
                Assert.Equal(301, listing.GoodsID);
                Assert.Equal(500, listing.Money);
                Assert.Equal(100, listing.tax);
                Assert.Equal(p.EmperorName, listing.SellMan);
                // The listing and the bag change may land after SellOK, so both are polled. Listed
                // is checked through q to show the listing is visible to another player.
                Until(() => Listed(q, listing.BourseID));
                Until(() => !Bag(p).ContainsKey(301));
                os = Ask(p, Request(UserMerchandiseList, p.CityID, 0), (M)UserListOK);
                Assert.Equal(1, os.Skip(8));

                // q holds no money, which gives 4. The seller buying his own listing gives 3, and
                // q cancelling p's listing gives 1.
                Assert.Equal(4, Ask(q, Request(BuyMerchandise, q.CityID, listing.BourseID), (M)BuyMerchandiseFail).Skip(8));
                Assert.Equal(3, Ask(p, Request(BuyMerchandise, p.CityID, listing.BourseID), (M)BuyMerchandiseFail).Skip(8));
                Assert.Equal(1, Ask(q, Request(CancelSell, q.CityID, listing.BourseID), (M)CancelFail).Skip(8));

                // CancelOK gives the bourse id after the city. The check that the listing is gone
                // needs no polling, but the bag must be polled before 301 is back.
                Assert.Equal(listing.BourseID, Ask(p, Request(CancelSell, p.CityID, listing.BourseID), (M)CancelOK).Skip(4));
                Until(() => Bag(p).ContainsKey(301));
                Assert.False(Listed(q, listing.BourseID));
            }
        }

        [Fact]
        public void AListedEquipmentIsShownAndComesBackWhenCancelled()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ExchangeCard(p, 0, 100);
                Ask(p, Request(BuyGoods, 101, 1, true), M.EnumProtocol_MallReceive_BugGoodsOK);
                PtBagEquipInfo sword = (PtBagEquipInfo)Assert.Single(Equipment(p));
                // A tax quote for type 2 names the equipment by its unique id, and its money part
                // is 250 here.
                OutStream os = Ask(p, Request(MerchandiseTax, p.CityID, 2, sword.EquipUniqueID, "", 1, 1, false), (M)TaxOK);
                os.ReadInt();
                PtExpenseInfo expense;
                PtExpenseInfo.Read(os, out expense);
                Assert.Equal(250, expense.money);

                os = Ask(p, Request(SellMerchandise, p.CityID, 2, sword.EquipUniqueID, "", 1, 800, false, 1), (M)SellOK);
                os.ReadInt();
                PtMerchandise listing;
                PtMerchandise.Read(os, out listing);
                Assert.Equal(2, listing.Type);
                // The piece leaves the equipment list through a database job, so the test polls
                // before it asks for the listing's details.
                Until(() => Equipment(p).Count == 0);
                os = Ask(p, Request(BourseEquipInfo, p.CityID, listing.BourseID), (M)EquipInfoOK);
                // The EquipInfoOK reply gives the city, then the bourse id, then the listed piece
                // with its unique id unchanged.
                Assert.Equal(listing.BourseID, os.Skip(4));
                PtBagEquipInfo listed;
                PtBagEquipInfo.Read(os, out listed);
                Assert.Equal(sword.EquipUniqueID, listed.EquipUniqueID);
                Assert.Equal(101, listed.GoodsID);

                Ask(p, Request(CancelSell, p.CityID, listing.BourseID), (M)CancelOK);
                Until(() => Equipment(p).Count == 1);
                // Once the listing is cancelled, the piece is back in the equipment list and the
                // details request for it fails with 1.
                Assert.Equal(1, Ask(p, Request(BourseEquipInfo, p.CityID, listing.BourseID), (M)EquipInfoFail).Skip(4));
            }
        }

        private static bool Listed(TestPlayer p, int bourseID)
        {
            // Lists type 1 with 100 in place of the 10 used elsewhere. Skip(12) passes three ints
            // ahead of the list, so only type-1 listings are searched.
            OutStream os = Ask(p, Request(MerchandiseList, 1, p.CityID, 0, 100, "", 0, 0, 0, 0, 0), (M)MerchandiseListOK);
            os.Skip(12);
            PtMerchandiseList list;
            PtMerchandiseList.Read(os, out list);
            return list.Cast<PtMerchandise>().Any(m => m.BourseID == bourseID);
        }

        /// <summary>
        /// Waits (up to 5 s) for what a finished database job changes.
        /// </summary>
        internal static void Until(System.Func<bool> done)
        {
            // Checks up to 50 times, 100 ms apart. The final Assert calls done once more, so a
            // change that lands during the last sleep still passes.
            for (int i = 0; i < 50 && !done(); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void TheTaxOfAListingIsQuoted()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Quoting goods 301 at price 2 gives gold 10000, money 100 and times 2, and no
                // listing is made.
                OutStream os = Ask(p, Request(MerchandiseTax, p.CityID, 1, 301, "", 1, 2, false), (M)TaxOK);
                Assert.Equal(p.CityID, os.ReadInt());
                PtExpenseInfo expense;
                PtExpenseInfo.Read(os, out expense);
                Assert.Equal(10000, expense.gold);
                Assert.Equal(100, expense.money);
                Assert.Equal(2, expense.times);
                // The unheld equipment id 12345 gives TaxFail, with the city followed by code 2.
                os = Ask(p, Request(MerchandiseTax, p.CityID, 2, 12345, "", 1, 2, false), (M)TaxFail);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(2, os.ReadInt());
            }
        }
    }

    /// <summary>
    /// What the mall jobs change is loaded again when the server starts anew: the city's new tile,
    /// the bag, a running effect and a bourse listing.
    /// </summary>
    public class MallRestartTests
    {
        [Fact]
        public void MovedCityBagEffectAndListingAreThereAfterARestart()
        {
            // A free port and a database of the test's own, so that both server runs share them
            // and nothing else writes to them in between.
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_mallrestart");
            string loginName;
            int cityID;
            PtMapFieldInfo newField;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    cityID = p.CityID;
                    // The 20 certificates pay for the two 301s bought below, and 4980 starts the
                    // effect.
                    MallTests.ExchangeCard(p, 4908, 20);
                    MallTests.ExchangeCard(p, 4980, 0);
                    OutStream os = MallTests.Ask(p, MallTests.Request(MallTests.MoveCity, p.CityID, "2"), M.EnumProtocol_FieldReceive_MoveCityOK);
                    // Skip(8) passes the city id and the goods id; the int it then reads is
                    // discarded, and the two tiles follow.
                    os.Skip(8);
                    PtMapFieldInfo oldField;
                    PtMapFieldInfo.Read(os, out oldField);
                    PtMapFieldInfo.Read(os, out newField);
                    MallTests.Ask(p, MallTests.Request(MallTests.UseBagGoods, 4980, p.CityID), M.EnumProtocol_BagReceive_UseBagGoodsOK);
                    MallTests.Ask(p, MallTests.Request(MallTests.BuyGoods, 301, 2, true), M.EnumProtocol_MallReceive_BugGoodsOK);
                    MallTests.Ask(p, MallTests.Request(MallTests.SellMerchandise, p.CityID, 1, 301, "", 1, 500, false, 1), (M)MallTests.SellOK);
                    // Waits until one 301 has left the bag for the listing, so the listing's
                    // database job has finished before the server is stopped.
                    MallTests.Until(() => MallTests.Bag(p)[301] == 1);
                }
                // The first run must stop with exit value 0 before the second starts on the same
                // port and database.
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestPlayer p = new TestPlayer { Client = server.Connect(), LoginName = loginName, CityID = cityID })
            {
                TestPlayers.Expect(p.Client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                PtCityInfo city = MallTests.EnterCity(p);
                Assert.Equal(newField.PosX, city.PosX);
                Assert.Equal(newField.PosY, city.PosY);
                MallTests.Until(() => MallTests.Bag(p).ContainsKey(301));
                Dictionary<int, int> bag = MallTests.Bag(p);
                Assert.Equal(1, bag[301]);
                Assert.False(bag.ContainsKey(4908));
                PtCumulateEffectList effects;
                PtCumulateEffectList.Read(MallTests.Ask(p, MallTests.Request(MallTests.CumulateEffect), M.EnumProtocol_MallReceive_SendCumulateEffect), out effects);
                Assert.Equal(60, Assert.Single(effects.Cast<PtCumulateEffectInfo>()).GroupID);
                OutStream os = MallTests.Ask(p, MallTests.Request(MallTests.UserMerchandiseList, cityID, 0), (M)MallTests.UserListOK);
                Assert.Equal(1, os.Skip(8));
                server.Stop();
            }
        }
    }

    internal static class OutStreamSkip
    {
        /// <summary>
        /// Skips <paramref name="bytes"/> bytes and reads the int that follows.
        /// </summary>
        public static int Skip(this OutStream os, int bytes)
        {
            // Bytes are read one at a time, so Skip(4) passes one int and Skip(8) passes two; a
            // Fail reply read with Skip(4) returns the code after the city id.
            for (int i = 0; i < bytes; i++)
                os.ReadByte();
            return os.ReadInt();
        }
    }
}
