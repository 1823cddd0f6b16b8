/*
 * Exercises the PVP tower requests against the server shared by the "server" test collection, each
 * test with fresh players. Req writes a request from typed fields, and Call, Ok and Fail send it
 * and then read either the OK reply or the Fail reply with its code. Enter puts a player's tower
 * general into the tower, and most tests call it first. Fight plays a whole challenge: it relays
 * the tactic prompt both clients receive and reads the result. Some tests change live server
 * objects through ServerFixture.OnServer, and reach internal tower types by reflection.
 * FightWithSwordSkill puts the tower data it changes back in a finally block.
 */
using System;
using FengShenServer;
using VirtualWorld;
using Xunit;
using CB = FengShenProtocolServer.PVPRequestBack.SendCallback;

namespace GameServer.Tests
{
    /// <summary>
    /// The PVP tower requests. A player's tower general is his emperor general ("_" + emperor
    /// name, shown as the emperor name); it joins the tower with the self general list.
    /// </summary>
    [Collection("server")]
    public class PVPTests
    {
        /// <summary>
        /// Request ids; each is written as the first int of a request by Req. The replies are
        /// matched by the callback ids of the CB alias, not by these numbers.
        /// </summary>
        private const int SelfGeneralList = 33495626, CanChallengeList = 1791005939, ChallengeInfo = 1692131242,
            PVPOrder = -1174150203, BuyGoods = 1211542520, SealedBookLearn = 2102203269, GeneralEquip = 1389510223,
            GeneralUnEquip = 2141717686, PlayerGeneralList = -2026438519, ListByShowName = -60492674,
            ResetFightTimes = 320914840, FightWith = 1904680094, FightRecord = 284662994, ReflashEnemyList = 2024358125,
            HadFightRecordList = -223201252, ShopGoodsList = 79859076, GeneralPVPEffect = -1793485187,
            RankInfo = 1601247239, SetTactic = 1562546068;
        /// <summary>
        /// Goods ids for BuyGoods. SealedBook is also the id later found in a general's
        /// SealedBookList after learning, and it is passed again to SealedBookLearn.
        /// </summary>
        private const int SealedBook = 1701, TowerSword = 1702;

        /// <summary>
        /// Supplied by xUnit through the "server" collection, so every test in the class talks to
        /// the same running server and must leave its shared data as it found it.
        /// </summary>
        private readonly ServerFixture _server;

        public PVPTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The tower general's name is the emperor name with a leading underscore, e.g. emperor "X"
        /// gives "_X". Tests compare it with general Name fields and send it as the general
        /// argument.
        /// </summary>
        private static string Gen(TestPlayer p)
        {
            return "_" + p.EmperorName;
        }

        /// <summary>
        /// Fields are written in argument order after the id, chosen by runtime type. Any field
        /// that is not an int, string or bool is cast to PtTacticList, so passing another type
        /// throws InvalidCastException here.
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
                else PtTacticList.Write(ins, (PtTacticList)f);
            }
            return ins;
        }

        /// <summary>
        /// Sends the request; returns the reader after the OK id, or null after a Fail reply whose
        /// echoed fields are skipped and whose code goes to <paramref name="code"/>.
        /// </summary>
        private static OutStream Call(TestPlayer p, int id, int ok, int fail, out int code, params object[] fields)
        {
            // Receive waits for either of the two callback ids and reports in got which one
            // arrived, so a single call covers both outcomes.
            p.Client.Send(Req(id, fields));
            int got;
            OutStream os = p.Client.Receive(out got, ok, fail);
            // Zero stands for "no failure code" when the OK reply came back.
            code = 0;
            if (got == ok)
                return os;
            // A Fail reply first echoes the request's fields, so they are skipped in the same
            // order and with the same types Req wrote them. Fields of other types are not read
            // here, which matches SetTactic's fail reply where the code follows the int and
            // string.
            foreach (object f in fields)
            {
                if (f is int) os.ReadInt();
                else if (f is string) os.ReadString();
                else if (f is bool) os.ReadBool();
            }
            // The failure code is the first value after the echoed fields.
            code = os.ReadInt();
            return null;
        }

        /// <summary>
        /// Asserts success and returns the reader positioned after the OK id; the assertion message
        /// carries the failure code so a broken test shows why the server refused.
        /// </summary>
        private static OutStream Ok(TestPlayer p, int id, int ok, int fail, params object[] fields)
        {
            int code;
            OutStream os = Call(p, id, ok, fail, out code, fields);
            Assert.True(os != null, "failed with " + code);
            return os;
        }

        /// <summary>
        /// Asserts the Fail reply and returns its code for the test to compare, e.g. 102 for asking
        /// about a general that never entered the tower.
        /// </summary>
        private static int Fail(TestPlayer p, int id, int ok, int fail, params object[] fields)
        {
            int code;
            Assert.Null(Call(p, id, ok, fail, out code, fields));
            return code;
        }

        /// <summary>
        /// Entering is the self general list request itself. Only the list is read; the values that
        /// follow it in the reply are left unread, which is harmless because each request gets a
        /// fresh reader.
        /// </summary>
        private static PtPVPSelfGeneralList Enter(TestPlayer p)
        {
            OutStream os = Ok(p, SelfGeneralList, CB.CallbackID_OnRequestSelfGeneralListOK, CB.CallbackID_OnRequestSelfGeneralListFail);
            PtPVPSelfGeneralList list;
            PtPVPSelfGeneralList.Read(os, out list);
            return list;
        }

        /// <summary>
        /// Skips the fields an OK reply echoes before the general: ints as ints and anything else
        /// as a string, so a bool echo cannot be skipped by this helper. The general info is then
        /// read.
        /// </summary>
        private static PtPVPGeneralInfo ReadGeneral(OutStream os, params object[] echo)
        {
            foreach (object f in echo)
            {
                if (f is int) os.ReadInt();
                else os.ReadString();
            }
            PtPVPGeneralInfo g;
            PtPVPGeneralInfo.Read(os, out g);
            return g;
        }

        /// <summary>
        /// att challenges def; both set their tactics; returns the fight result att receives.
        /// </summary>
        private static PtPVPFightResultInfo Fight(TestPlayer att, TestPlayer def)
        {
            // The challenge does not answer at once. Both sides first get a BackSetTactic prompt
            // carrying the same tactic id, which the assertion on the defender's prompt checks.
            att.Client.Send(Req(FightWith, att.CityID, Gen(att), Gen(def), false));
            int tactic = att.Client.Receive(CB.CallbackID_BackSetTactic).ReadInt();
            Assert.Equal(tactic, def.Client.Receive(CB.CallbackID_BackSetTactic).ReadInt());
            // Both sides answer with the same two-entry list of -1 values. The fight OK is awaited
            // only after both SetTactic calls have succeeded.
            PtTacticList tactics = new PtTacticList { -1, -1 };
            foreach (TestPlayer p in new TestPlayer[] { att, def })
                Ok(p, SetTactic, CB.CallbackID_OnRequestSetTacticOK, CB.CallbackID_OnRequestSetTacticFail, tactic, Gen(p), tactics);
            // The OK reply echoes the request: attacker city id, the two general names and the
            // bool, before the result.
            OutStream os = att.Client.Receive(CB.CallbackID_OnRequsetFightWithOK);
            Assert.Equal(att.CityID, os.ReadInt());
            os.ReadString();
            os.ReadString();
            os.ReadBool();
            PtPVPFightResultInfo result;
            PtPVPFightResultInfo.Read(os, out result);
            // The defender gets the same callback; it is read and dropped so it does not sit in
            // the defender's queue ahead of later replies.
            def.Client.Receive(CB.CallbackID_OnRequsetFightWithOK);
            return result;
        }

        /// <summary>
        /// The player's tower general wears the tower sword (bought with credit as a win gives).
        /// </summary>
        private static void WearSword(TestPlayer p)
        {
            // The credit is raised on the server through OnServer before the purchase, so a new
            // player can buy the sword without a fight.
            ServerFixture.OnServer(delegate { EmperorManager.Instance.GetEmperor(p.UserID).PVPCredit += 60; });
            OutStream os = Ok(p, BuyGoods, CB.CallbackID_OnRequestPVPBuyGoodsOK, CB.CallbackID_OnRequestPVPBuyGoodsFail, TowerSword, 1);
            // The buy reply starts with two ints ahead of the new item's unique id. That id, not
            // the goods id, is what GeneralEquip expects.
            os.ReadInt(); os.ReadInt();
            int sword = os.ReadInt();
            Ok(p, GeneralEquip, CB.CallbackID_OnRequestPVPGeneralEquipOK, CB.CallbackID_OnRequestPVPGeneralEquipFail, Gen(p), sword, 0);
        }

        /// <summary>
        /// A tower skill (internal types): "Equip" or "Random" by id.
        /// </summary>
        private static object TowerSkill(string kind, int id)
        {
            // The manager type is found by full name in the server assembly and reached through
            // its static Instance property. The method is Get + kind + SkillInfo, so kind "Equip"
            // calls GetEquipSkillInfo. A rename on the server side makes GetType or GetMethod
            // return null and this throws at run time.
            Type manager = typeof(EmperorManager).Assembly.GetType("FengShenServer.InfoDefine.PVPSkillManager");
            return manager.GetMethod("Get" + kind + "SkillInfo").Invoke(manager.GetProperty("Instance").GetValue(null), new object[] { id });
        }

        /// <summary>
        /// Reads a public instance field by name; GetField returns null for a missing or non-public
        /// field, which then throws NullReferenceException.
        /// </summary>
        private static object Get(object o, string field)
        {
            return o.GetType().GetField(field).GetValue(o);
        }

        /// <summary>
        /// Writes a public instance field by name on the object passed in. The objects used here
        /// are the server's own skill data, so the change is seen by every fight until it is put
        /// back.
        /// </summary>
        private static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field).SetValue(o, value);
        }

        /// <summary>
        /// att challenges def while the sword's skill 101 has these effects (the second one
        /// IsPercent percent2 and EffectNum num2) and the random skill 11 never fires; the tower
        /// data is put back afterwards. Returns the fight process.
        /// </summary>
        private static string FightWithSwordSkill(TestPlayer att, TestPlayer def, int obj1, int obj2, bool percent2, int num2)
        {
            // The returned skill objects are the live instances the server fights with, not copies
            // made by this test.
            object skill = TowerSkill("Equip", 101), random = TowerSkill("Random", 11);
            object e1 = Get(skill, "Effect1"), e2 = Get(skill, "Effect2");
            // The six values are captured before anything is changed, so the finally block can
            // restore exactly what was there. The order of this array matches the order of the
            // restores below.
            object[] old = { Get(e1, "EffectObject"), Get(e2, "EffectObject"), Get(e2, "IsPercent"), Get(e2, "EffectNum"), Get(random, "MinNum"), Get(random, "MaxNum") };
            ServerFixture.OnServer(delegate
            {
                Set(e1, "EffectObject", obj1); Set(e2, "EffectObject", obj2); Set(e2, "IsPercent", percent2); Set(e2, "EffectNum", num2);
                // Both bounds of the random skill get the same value, which is what the summary
                // relies on to keep it from firing.
                Set(random, "MinNum", 1000); Set(random, "MaxNum", 1000);
            });
            // The finally restores the data even when Fight throws or an assertion fails inside
            // it; otherwise other tests sharing the server would fight with the changed skills.
            try
            {
                return Fight(att, def).FightProcess;
            }
            finally
            {
                ServerFixture.OnServer(delegate
                {
                    Set(e1, "EffectObject", old[0]); Set(e2, "EffectObject", old[1]); Set(e2, "IsPercent", old[2]); Set(e2, "EffectNum", old[3]);
                    Set(random, "MinNum", old[4]); Set(random, "MaxNum", old[5]);
                });
            }
        }

        /// <summary>
        /// A new player's first self general list both enters and lists the emperor general.
        /// </summary>
        [Fact]
        public void SelfGeneralListPutsTheEmperorGeneralInTheTower()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                OutStream os = Ok(p, SelfGeneralList, CB.CallbackID_OnRequestSelfGeneralListOK, CB.CallbackID_OnRequestSelfGeneralListFail);
                PtPVPSelfGeneralList list;
                PtPVPSelfGeneralList.Read(os, out list);
                // For a new player the reply carries an int of 10 and a long of 0 after the list.
                Assert.Equal(10, os.ReadInt());
                Assert.Equal(0L, os.ReadLong());
                PtPVPGeneralInfo g = (PtPVPGeneralInfo)Assert.Single(list);
                Assert.Equal(Gen(p), g.Name);
                Assert.Equal(p.EmperorName, g.ShowName);
                // A second entry still yields one general, so repeating the request does not add a
                // duplicate.
                Assert.Single(Enter(p));
            }
        }

        [Fact]
        public void ChallengeInfoShowsATowerGeneral()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                // b, who never entered, may still look at a's general; the reply echoes the name
                // before the general info.
                OutStream os = Ok(b, ChallengeInfo, CB.CallbackID_OnRequestChallengeInfoOK, CB.CallbackID_OnRequestChallengeInfoFail, Gen(a));
                Assert.Equal(a.EmperorName, ReadGeneral(os, Gen(a)).ShowName);
                // b's own general has not entered the tower, so asking about it fails with 102.
                Assert.Equal(102, Fail(b, ChallengeInfo, CB.CallbackID_OnRequestChallengeInfoOK, CB.CallbackID_OnRequestChallengeInfoFail, Gen(b)));
            }
        }

        [Fact]
        public void OrderAndShowNameSearchPageTheRanking()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            {
                Enter(a);
                OutStream os = Ok(a, PVPOrder, CB.CallbackID_OnRequestPVPOrderOK, CB.CallbackID_OnRequestPVPOrderFail, 0, 1000);
                // The two echoed ints are skipped; the int after them is asserted to be 1 for this
                // query.
                os.ReadInt(); os.ReadInt();
                Assert.Equal(1, os.ReadInt());
                PtPVPGeneralOrderList order;
                PtPVPGeneralOrderList.Read(os, out order);
                Assert.Contains(order.ToArray(), o => ((PtPVPGeneralOrderInfo)o).ShowName == a.EmperorName);
                // A zero second number is refused with 103, the same code the show-name search
                // gives below for the same zero.
                Assert.Equal(103, Fail(a, PVPOrder, CB.CallbackID_OnRequestPVPOrderOK, CB.CallbackID_OnRequestPVPOrderFail, 0, 0));

                os = Ok(a, ListByShowName, CB.CallbackID_OnRequestPVPGeneralListByShowNameOK, CB.CallbackID_OnRequestPVPGeneralListByShowNameFail, a.EmperorName, 0, 10);
                // The search echoes the name and the two ints before its count and list.
                os.ReadString(); os.ReadInt(); os.ReadInt();
                Assert.Equal(1, os.ReadInt());
                PtPVPGeneralOrderList.Read(os, out order);
                Assert.Equal(a.EmperorName, ((PtPVPGeneralOrderInfo)Assert.Single(order)).EmperorName);
                // An unknown show name gives 122 and an empty one gives 113, so the empty case is
                // checked apart from the lookup.
                Assert.Equal(122, Fail(a, ListByShowName, CB.CallbackID_OnRequestPVPGeneralListByShowNameOK, CB.CallbackID_OnRequestPVPGeneralListByShowNameFail, "nobody" + a.EmperorName, 0, 10));
                Assert.Equal(113, Fail(a, ListByShowName, CB.CallbackID_OnRequestPVPGeneralListByShowNameOK, CB.CallbackID_OnRequestPVPGeneralListByShowNameFail, "", 0, 10));
                Assert.Equal(103, Fail(a, ListByShowName, CB.CallbackID_OnRequestPVPGeneralListByShowNameOK, CB.CallbackID_OnRequestPVPGeneralListByShowNameFail, a.EmperorName, 0, 0));
            }
        }

        [Fact]
        public void AnEmperorsTowerGeneralsAndTheirRanks()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                // b looks up a by emperor name; the reply echoes that name and lists a's tower
                // generals in the self-list format.
                OutStream os = Ok(b, PlayerGeneralList, CB.CallbackID_OnRequestPlayerPVPGeneralListOK, CB.CallbackID_OnRequestPlayerPVPGeneralListFail, a.EmperorName);
                os.ReadString();
                PtPVPSelfGeneralList list;
                PtPVPSelfGeneralList.Read(os, out list);
                Assert.Equal(Gen(a), ((PtPVPGeneralInfo)Assert.Single(list)).Name);

                os = Ok(b, RankInfo, CB.CallbackID_OnRequestGeneralRankInfoByEmperorNameOK, CB.CallbackID_OnRequestGeneralRankInfoByEmperorNameFail, a.EmperorName);
                os.ReadString();
                PtPVPGeneralOrderList order;
                PtPVPGeneralOrderList.Read(os, out order);
                // An entered general has a rank, checked here only as greater than zero.
                Assert.True(((PtPVPGeneralOrderInfo)Assert.Single(order)).OrderID > 0);

                // An unknown emperor name fails with 110 for both requests, while an empty name
                // for the rank request fails with 113.
                Assert.Equal(110, Fail(b, PlayerGeneralList, CB.CallbackID_OnRequestPlayerPVPGeneralListOK, CB.CallbackID_OnRequestPlayerPVPGeneralListFail, "nobody" + a.EmperorName));
                Assert.Equal(113, Fail(b, RankInfo, CB.CallbackID_OnRequestGeneralRankInfoByEmperorNameOK, CB.CallbackID_OnRequestGeneralRankInfoByEmperorNameFail, ""));
                Assert.Equal(110, Fail(b, RankInfo, CB.CallbackID_OnRequestGeneralRankInfoByEmperorNameOK, CB.CallbackID_OnRequestGeneralRankInfoByEmperorNameFail, "nobody" + a.EmperorName));
            }
        }

        [Fact]
        public void EnemyListsHoldTheGeneralsRankedAbove()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                Enter(b);
                // b entered after a, and a's general is expected in b's challengeable list with
                // its emperor name.
                OutStream os = Ok(b, CanChallengeList, CB.CallbackID_OnRequestCanChallengeListOK, CB.CallbackID_OnRequestCanChallengeListFail, Gen(b), 1);
                os.ReadString(); os.ReadInt();
                PtPVPEnemyGeneralList enemies;
                PtPVPEnemyGeneralList.Read(os, out enemies);
                Assert.Contains(enemies.ToArray(), e => ((PtPVPEnemyGeneralInfo)e).Name == Gen(a) && ((PtPVPEnemyGeneralInfo)e).EmperorName == a.EmperorName);

                os = Ok(b, ReflashEnemyList, CB.CallbackID_OnRequestReflashEnemyListOK, CB.CallbackID_OnRequestReflashEnemyListFail, b.CityID, Gen(b), 1);
                // The refresh echoes city id, general name and the int before the list.
                os.ReadInt(); os.ReadString(); os.ReadInt();
                PtPVPEnemyGeneralList.Read(os, out enemies);
                Assert.Contains(enemies.ToArray(), e => ((PtPVPEnemyGeneralInfo)e).Name == Gen(a));

                // Asking with another player's general gives 101, a zero last field gives 102, and
                // a city that is not the caller's gives 111.
                Assert.Equal(101, Fail(b, CanChallengeList, CB.CallbackID_OnRequestCanChallengeListOK, CB.CallbackID_OnRequestCanChallengeListFail, Gen(a), 1));
                Assert.Equal(102, Fail(b, CanChallengeList, CB.CallbackID_OnRequestCanChallengeListOK, CB.CallbackID_OnRequestCanChallengeListFail, Gen(b), 0));
                Assert.Equal(111, Fail(b, ReflashEnemyList, CB.CallbackID_OnRequestReflashEnemyListOK, CB.CallbackID_OnRequestReflashEnemyListFail, a.CityID, Gen(b), 1));
            }
        }

        [Fact]
        public void AFightIsRecordedForBothSides()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                Enter(b);
                // Challenging one's own general fails with 119, and challenging from a's city
                // fails with 111. A tactic id that no fight prompted fails with 112.
                Assert.Equal(119, Fail(b, FightWith, CB.CallbackID_OnRequsetFightWithOK, CB.CallbackID_OnRequsetFightWithFail, b.CityID, Gen(b), Gen(b), false));
                Assert.Equal(111, Fail(b, FightWith, CB.CallbackID_OnRequsetFightWithOK, CB.CallbackID_OnRequsetFightWithFail, a.CityID, Gen(b), Gen(a), false));
                Assert.Equal(112, Fail(b, SetTactic, CB.CallbackID_OnRequestSetTacticOK, CB.CallbackID_OnRequestSetTacticFail, 12345, Gen(b), new PtTacticList()));

                PtPVPFightResultInfo result = Fight(b, a);
                Assert.Equal(Gen(b), result.AttGeneralName);
                Assert.Equal(a.EmperorName, result.DefEmperorName);
                Assert.NotEqual("", result.FightProcess);

                // The attacker's reply is checked through its first list only, which holds the one
                // fight just fought.
                OutStream os = Ok(b, HadFightRecordList, CB.CallbackID_OnRequestHadFightRecordListOK, CB.CallbackID_OnRequestHadFightRecordListFail, Gen(b));
                os.ReadString();
                PtPVPSimpleFightResultList fights;
                PtPVPSimpleFightResultList.Read(os, out fights);
                PtPVPSimpleFightResultInfo fight = (PtPVPSimpleFightResultInfo)Assert.Single(fights);
                Assert.Equal(result.AttIsWinner, fight.AttIsWinner);
                // Matching RecordID ties the live result to the stored record, which FightRecord
                // then fetches by that id.
                Assert.Equal(result.RecordID, fight.RecordID);   // the result sent names the record saved
                // The defender's reply has two lists: the first is empty for a, who attacked no
                // one, and the second holds b's attack.
                os = Ok(a, HadFightRecordList, CB.CallbackID_OnRequestHadFightRecordListOK, CB.CallbackID_OnRequestHadFightRecordListFail, Gen(a));
                os.ReadString();
                PtPVPSimpleFightResultList.Read(os, out fights);
                Assert.Empty(fights);
                PtPVPSimpleFightResultList.Read(os, out fights);
                Assert.Equal(fight.RecordID, ((PtPVPSimpleFightResultInfo)Assert.Single(fights)).RecordID);

                os = Ok(a, FightRecord, CB.CallbackID_OnRequestFightRecordOK, CB.CallbackID_OnRequestFightRecordFail, Gen(a), fight.RecordID);
                os.ReadString(); os.ReadInt();
                PtPVPFightResultInfo record;
                PtPVPFightResultInfo.Read(os, out record);
                Assert.Equal(b.EmperorName, record.AttEmperorName);
                Assert.Equal(result.FightProcess, record.FightProcess);
                // The next record id does not exist and fails with 121. a asking for b's records
                // fails with 101, the code used when the general is not the caller's own.
                Assert.Equal(121, Fail(a, FightRecord, CB.CallbackID_OnRequestFightRecordOK, CB.CallbackID_OnRequestFightRecordFail, Gen(a), fight.RecordID + 1));
                Assert.Equal(101, Fail(a, HadFightRecordList, CB.CallbackID_OnRequestHadFightRecordListOK, CB.CallbackID_OnRequestHadFightRecordListFail, Gen(b)));

                // A second challenge of a by b right after the first is refused with code 4.
                Assert.Equal(4, Fail(b, FightWith, CB.CallbackID_OnRequsetFightWithOK, CB.CallbackID_OnRequsetFightWithFail, b.CityID, Gen(b), Gen(a), false));
            }
        }

        [Fact]
        public void FightRecordsOfEarlierDaysAreNotListed()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            using (TestPlayer c = TestPlayers.New(_server))
            {
                Enter(a);
                Enter(b);
                Enter(c);
                Fight(b, a);
                // a's PVPStartFightTime is moved three minutes back so that c's challenge of a,
                // right after b's, goes through.
                ServerFixture.OnServer(delegate { EmperorManager.Instance.GetEmperor(a.UserID).PVPStartFightTime = DateTime.Now.AddMinutes(-3); });
                Fight(c, a);
                int aged = 0;
                ServerFixture.OnServer(delegate
                {
                    // The tower keeps the records in memory only (internal types): dated a year
                    // back, the same day of the month, two records in a row.
                    Type tower = typeof(EmperorManager).Assembly.GetType("FengShenServer.InfoDefine.FengShenTowerManager");
                    // The record list is fetched by reflection, and each entry's FightTime is set
                    // one year back. The count is asserted as 2 so the test cannot pass with no
                    // records aged.
                    object records = tower.GetMethod("GetGeneralBeFightRecordList").Invoke(tower.GetProperty("Instance").GetValue(null), new object[] { Gen(a) });
                    foreach (object r in (System.Collections.IEnumerable)records)
                    {
                        r.GetType().GetField("FightTime").SetValue(r, DateTime.Now.AddYears(-1));
                        aged++;
                    }
                });
                Assert.Equal(2, aged);
                OutStream os = Ok(a, HadFightRecordList, CB.CallbackID_OnRequestHadFightRecordListOK, CB.CallbackID_OnRequestHadFightRecordListFail, Gen(a));
                os.ReadString();
                PtPVPSimpleFightResultList fights;
                PtPVPSimpleFightResultList.Read(os, out fights);
                // The second list, which holds the fights against a, is the one asserted empty;
                // the first is read only to reach it.
                PtPVPSimpleFightResultList.Read(os, out fights);
                Assert.Empty(fights);
            }
        }

        [Fact]
        public void CreditBuysSealedBooksAndTowerEquipment()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                Enter(b);
                // Before any win b has no credit, so buying a sealed book fails with 106.
                Assert.Equal(106, Fail(b, BuyGoods, CB.CallbackID_OnRequestPVPBuyGoodsOK, CB.CallbackID_OnRequestPVPBuyGoodsFail, SealedBook, 1));
                Fight(b, a);

                OutStream os = Ok(b, ShopGoodsList, CB.CallbackID_OnRequestPVPShopGoodsListOK, CB.CallbackID_OnRequestPVPShopGoodsListFail);
                PtPVPGoodsInTowerList goods;
                PtPVPGoodsInTowerList.Read(os, out goods);
                // The credit long follows the goods list; after one win it is at least 100, and
                // the sealed book is priced at 40.
                long credit = os.ReadLong();
                Assert.True(credit >= 100);
                Assert.Contains(goods.ToArray(), g => ((PtPVPGoodsInTower)g).GoodsID == SealedBook && ((PtPVPGoodsInTower)g).Price == 40);

                os = Ok(b, BuyGoods, CB.CallbackID_OnRequestPVPBuyGoodsOK, CB.CallbackID_OnRequestPVPBuyGoodsFail, SealedBook, 1);
                // After two echoed ints and a 0, the reply gives the credit left: e.g. 100 - 40 =
                // 60 when the win gave exactly 100.
                os.ReadInt(); os.ReadInt();
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(credit - 40, os.ReadLong());
                // Goods 101 is refused with 104, and a count of 2 swords is refused with 103.
                Assert.Equal(104, Fail(b, BuyGoods, CB.CallbackID_OnRequestPVPBuyGoodsOK, CB.CallbackID_OnRequestPVPBuyGoodsFail, 101, 1));
                Assert.Equal(103, Fail(b, BuyGoods, CB.CallbackID_OnRequestPVPBuyGoodsOK, CB.CallbackID_OnRequestPVPBuyGoodsFail, TowerSword, 2));

                os = Ok(b, SealedBookLearn, CB.CallbackID_OnRequestSealedBookLearnOK, CB.CallbackID_OnRequestSealedBookLearnFail, SealedBook, Gen(b));
                // The learn reply echoes the book id and the general name before the general,
                // whose first sealed book is now this one.
                Assert.Equal(SealedBook, (int)ReadGeneral(os, SealedBook, Gen(b)).SealedBookList[0]);
                Assert.Equal(108, Fail(b, SealedBookLearn, CB.CallbackID_OnRequestSealedBookLearnOK, CB.CallbackID_OnRequestSealedBookLearnFail, SealedBook, Gen(b)));
                // Learning the same book again fails with 108, and a fresh self list shows the
                // book kept on the general.
                Assert.Equal(SealedBook, (int)((PtPVPGeneralInfo)Assert.Single(Enter(b))).SealedBookList[0]);

                os = Ok(b, BuyGoods, CB.CallbackID_OnRequestPVPBuyGoodsOK, CB.CallbackID_OnRequestPVPBuyGoodsFail, TowerSword, 1);
                os.ReadInt(); os.ReadInt();
                int sword = os.ReadInt();
                // The equip reply echoes the general name, the unique id and the 0 before the
                // updated general.
                os = Ok(b, GeneralEquip, CB.CallbackID_OnRequestPVPGeneralEquipOK, CB.CallbackID_OnRequestPVPGeneralEquipFail, Gen(b), sword, 0);
                Assert.Contains(ReadGeneral(os, Gen(b), sword, 0).EquipList.ToArray(), e => ((PtGeneralEquipInfo)e).EquipUniqueID == sword);
                // Equipping the same item again with 1 as the last field is refused with 108. a
                // then sees the sword on b's general through the challenge info.
                Assert.Equal(108, Fail(b, GeneralEquip, CB.CallbackID_OnRequestPVPGeneralEquipOK, CB.CallbackID_OnRequestPVPGeneralEquipFail, Gen(b), sword, 1));
                os = Ok(a, ChallengeInfo, CB.CallbackID_OnRequestChallengeInfoOK, CB.CallbackID_OnRequestChallengeInfoFail, Gen(b));
                Assert.Contains(ReadGeneral(os, Gen(b)).EquipList.ToArray(), e => ((PtGeneralEquipInfo)e).EquipUniqueID == sword);

                os = Ok(b, GeneralUnEquip, CB.CallbackID_OnRequestPVPGeneralUnEquipOK, CB.CallbackID_OnRequestPVPGeneralUnEquipFail, Gen(b), sword, 0);
                Assert.Empty(ReadGeneral(os, Gen(b), sword, 0).EquipList);
                // Taking off an item that is no longer worn fails with 118, and a equipping b's
                // general fails with 101.
                Assert.Equal(118, Fail(b, GeneralUnEquip, CB.CallbackID_OnRequestPVPGeneralUnEquipOK, CB.CallbackID_OnRequestPVPGeneralUnEquipFail, Gen(b), sword, 0));
                Assert.Equal(101, Fail(a, GeneralEquip, CB.CallbackID_OnRequestPVPGeneralEquipOK, CB.CallbackID_OnRequestPVPGeneralEquipFail, Gen(b), sword, 0));
            }
        }

        /// <summary>
        /// Money for the player, the way the server pays a reward: in memory and through
        /// xsp_ModifyMoney (a new player has none).
        /// </summary>
        private static void GiveMoney(TestPlayer p, int money)
        {
            // The in-memory money is raised directly, and a money change for the same amount is
            // queued on the main database access. This runs on the test thread, not through
            // OnServer.
            PlayerManager.Instance.GetPlayer(p.UserID).Money += money;
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenModifyMoneyItem(p.UserID, money, DbAccess.MoneyLogOp.SysType, null, null, true));
        }

        [Fact]
        public void MoneyBuysFightsAndTowerEffects()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                Enter(b);
                // Before any fight, reset fails with 114. After a fight but before money is given,
                // reset and the tower effect both fail with 107.
                Assert.Equal(114, Fail(b, ResetFightTimes, CB.CallbackID_OnRequestResetFightTimesOK, CB.CallbackID_OnRequestResetFightTimesFail));
                Fight(b, a);
                Assert.Equal(107, Fail(b, ResetFightTimes, CB.CallbackID_OnRequestResetFightTimesOK, CB.CallbackID_OnRequestResetFightTimesFail));
                Assert.Equal(107, Fail(b, GeneralPVPEffect, CB.CallbackID_OnRequestGeneralPVPEffectOK, CB.CallbackID_OnRequestGeneralPVPEffectFail, Gen(b)));
                GiveMoney(b, 100);

                OutStream os = Ok(b, ResetFightTimes, CB.CallbackID_OnRequestResetFightTimesOK, CB.CallbackID_OnRequestResetFightTimesFail);
                // With 100 money given, the reset reply is 10 and 50, and a second reset at once
                // fails with 114 again.
                Assert.Equal(10, os.ReadInt());
                Assert.Equal(50, os.ReadInt());
                Assert.Equal(114, Fail(b, ResetFightTimes, CB.CallbackID_OnRequestResetFightTimesOK, CB.CallbackID_OnRequestResetFightTimesFail));

                os = Ok(b, GeneralPVPEffect, CB.CallbackID_OnRequestGeneralPVPEffectOK, CB.CallbackID_OnRequestGeneralPVPEffectFail, Gen(b));
                os.ReadString();
                Assert.Equal(10, os.ReadInt());
                // The effect's time left lies just under a day's 86400 seconds. The self list then
                // shows more than 86000 for it as well.
                Assert.InRange(os.ReadInt(), 86000, 86400);
                Assert.Equal(0, os.ReadInt());
                Assert.True(((PtPVPGeneralInfo)Assert.Single(Enter(b))).EffectLeaveTimes > 86000);
                // A second purchase of the effect fails with 107, and asking for a's general fails
                // with 101.
                Assert.Equal(107, Fail(b, GeneralPVPEffect, CB.CallbackID_OnRequestGeneralPVPEffectOK, CB.CallbackID_OnRequestGeneralPVPEffectFail, Gen(b)));
                Assert.Equal(101, Fail(b, GeneralPVPEffect, CB.CallbackID_OnRequestGeneralPVPEffectOK, CB.CallbackID_OnRequestGeneralPVPEffectFail, Gen(a)));
            }
        }

        [Fact]
        public void ASwordSkillWhoseSecondEffectFreezesIsFoughtAndReported()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                Enter(b);
                WearSword(b);
                // physical damage, then a freeze of multiplier 100 that lands on every roll
                string process = FightWithSwordSkill(b, a, 26, 30, false, 100);
                // The fight process is expected to carry b's general name followed by the sword
                // skill id 101.
                Assert.Contains("," + Gen(b) + ",101=", process);
            }
        }

        [Fact]
        public void AFreezeAsSecondEffectLandsByTheMagicAttackInHundreds()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Enter(a);
                Enter(b);
                WearSword(b);
                // Both last the 10 bouts, b acting in 5. A new emperor general's magic attack (110
                // to 125) gives the freeze (multiplier 0) a chance of 1 in 100: b mostly attacks.
                ServerFixture.OnServer(delegate
                {
                    // The strength is raised on the server for these two test generals only and is
                    // not put back; the skill data is restored by FightWithSwordSkill.
                    GeneralManager.Instance.GetGeneral(Gen(a)).BaseStrength += 100000;
                    GeneralManager.Instance.GetGeneral(Gen(b)).BaseStrength += 100000;
                });
                string process = FightWithSwordSkill(b, a, 0, 30, true, 0);
                // The process is expected to show b's general with a -1=1 entry, the mark asserted
                // for an ordinary attack here.
                Assert.Contains("," + Gen(b) + ",-1=1,", process);
            }
        }
    }
}
