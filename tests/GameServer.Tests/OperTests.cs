/*
 * Checks emperor and city management requests on the shared server by raw message IDs. Ask writes
 * the request ID, lets a lambda write the fields, sends, and returns whichever of the listed
 * replies comes. FailCode requires the Fail reply and returns its first int as the error code. Sql
 * runs a statement on the fixture database, binding its arguments by position. Tests that need a
 * city the player does not own create a second player, q.
 */
using System;
using MySqlConnector;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    [Collection("server")]
    public class OperTests
    {
        private readonly ServerFixture _server;

        public OperTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Sends the request (id, then the fields) and returns the reply among ok / fail.
        /// </summary>
        internal static OutStream Ask(TestClient client, int request, Action<InStream> fields, out int id, params int[] replies)
        {
            // The lambda writes the fields straight after the request ID, in the order the server
            // reads them.
            InStream ins = new InStream();
            ins.WriteInt(request);
            fields(ins);
            client.Send(ins);
            // id receives which of the listed reply IDs arrived; a single ID, as in
            // LimitClientButtonReportsTheLimitState, waits for that reply alone.
            return client.Receive(out id, replies);
        }

        internal static int FailCode(TestClient client, int request, Action<InStream> fields, int ok, int fail)
        {
            int id;
            OutStream os = Ask(client, request, fields, out id, ok, fail);
            // Reaching this point with the OK reply fails the test here rather than misreading its
            // fields as an error code.
            Assert.Equal(fail, id);
            return os.ReadInt();
        }

        internal static void Sql(string sql, params object[] args)
        {
            using (MySqlConnection c = new MySqlConnection("Server=127.0.0.1;Port=3306;User ID=gameserver;Password=gameserver;Database=" + ServerFixture.Database))
            {
                c.Open();
                MySqlCommand cmd = new MySqlCommand(sql, c);
                // Arguments are bound by position as @p0, @p1 and so on, so the SQL must name them
                // that way.
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void ChangeEmperorNameRenamesAndTheNameIsTakenAfterwards()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // A unique name keeps reruns on the same database from colliding with names taken
                // earlier.
                string name = TestPlayers.UniqueName("n");
                int id;
                OutStream os = Ask(p.Client, 449557001, s => s.WriteString(name), out id, 1411788548, 1623810871);
                Assert.Equal(1411788548, id);
                Assert.Equal(name, os.ReadString());
                // A name already taken by p gets 14, a blank name gets 11, and a filtered word
                // gets 13.
                Assert.Equal(14, FailCode(q.Client, 449557001, s => s.WriteString(name), 1411788548, 1623810871));
                Assert.Equal(11, FailCode(q.Client, 449557001, s => s.WriteString(" "), 1411788548, 1623810871));
                Assert.Equal(13, FailCode(q.Client, 449557001, s => s.WriteString("a dirtyword"), 1411788548, 1623810871));
            }
        }

        [Fact]
        public void ChangeFlagNameAndChangeCityNameCheckTheNameAndTheCity()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                int id;
                Assert.Equal("Qi", Ask(p.Client, 287219716, s => s.WriteString("Qi"), out id, -1387518245, 892525381).ReadString());
                Assert.Equal(13, FailCode(p.Client, 287219716, s => s.WriteString("dirtyword"), -1387518245, 892525381));
                // Renaming a city echoes the city ID and the new name; the same request for q's
                // city gets 21.
                OutStream os = Ask(p.Client, -1227852158, s => { s.WriteInt(p.CityID); s.WriteString("Chang An"); }, out id, 389518453, -659685220);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal("Chang An", os.ReadString());
                Assert.Equal(21, FailCode(p.Client, -1227852158, s => { s.WriteInt(q.CityID); s.WriteString("Mine"); }, 389518453, -659685220));
            }
        }

        [Fact]
        public void ChangePlayerStatusNeedsThePasswordAndStartsFromNormal()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Fields are the target status byte, an int, and the password; peace asks for
                // status 2, normal for status 1.
                Action<InStream> peace = s => { s.WriteByte(2); s.WriteInt(1); s.WriteString(TestPlayers.Password); };
                Action<InStream> normal = s => { s.WriteByte(1); s.WriteInt(0); s.WriteString(TestPlayers.Password); };
                // Traced in order: peace first gets 35, a wrong password 31, normal is accepted,
                // normal again gets 32, status 0 gets 33, peace is then accepted, peace again gets
                // 35, normal is accepted, and peace now gets 36.
                Assert.Equal(35, FailCode(p.Client, -237318833, peace, -619810357, 1322629542));
                Assert.Equal(31, FailCode(p.Client, -237318833, s => { s.WriteByte(1); s.WriteInt(0); s.WriteString("wrong"); }, -619810357, 1322629542));
                int id;
                Assert.Equal(1, Ask(p.Client, -237318833, normal, out id, -619810357, 1322629542).ReadByte());
                Assert.Equal(32, FailCode(p.Client, -237318833, normal, -619810357, 1322629542));
                Assert.Equal(33, FailCode(p.Client, -237318833, s => { s.WriteByte(0); s.WriteInt(1); s.WriteString(TestPlayers.Password); }, -619810357, 1322629542));
                OutStream os = Ask(p.Client, -237318833, peace, out id, -619810357, 1322629542);
                Assert.Equal(-619810357, id);
                Assert.Equal(2, os.ReadByte());
                Assert.Equal(1, os.ReadInt());
                // The accepted peace reply ends with an end time, expected more than an hour
                // ahead.
                Assert.True(DateTime.Parse(os.ReadString()) > DateTime.Now.AddHours(1));
                Assert.Equal(35, FailCode(p.Client, -237318833, peace, -619810357, 1322629542));
                Assert.Equal(1, Ask(p.Client, -237318833, normal, out id, -619810357, 1322629542).ReadByte());
                Assert.Equal(36, FailCode(p.Client, -237318833, peace, -619810357, 1322629542));
            }
        }

        [Fact]
        public void OpenRateAndTaxRateAreSetWithinTheirRange()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int id;
                // City ID and four values of 50, 60, 70 and 80 are echoed in the same order.
                OutStream os = Ask(p.Client, -1055332188, s => { s.WriteInt(p.CityID); s.WriteInt(50); s.WriteInt(60); s.WriteInt(70); s.WriteInt(80); }, out id, -1265354177, 321874423);
                Assert.Equal(-1265354177, id);
                Assert.Equal(new[] { p.CityID, 50, 60, 70, 80 }, new[] { os.ReadInt(), os.ReadInt(), os.ReadInt(), os.ReadInt(), os.ReadInt() });
                // 101 in the first value gets 41, and city ID -5 gets 21, the code for a city that
                // is not the player's.
                Assert.Equal(41, FailCode(p.Client, -1055332188, s => { s.WriteInt(p.CityID); s.WriteInt(101); s.WriteInt(0); s.WriteInt(0); s.WriteInt(0); }, -1265354177, 321874423));
                Assert.Equal(21, FailCode(p.Client, -1055332188, s => { s.WriteInt(-5); s.WriteInt(1); s.WriteInt(1); s.WriteInt(1); s.WriteInt(1); }, -1265354177, 321874423));
                os = Ask(p.Client, -1706829676, s => { s.WriteInt(p.CityID); s.WriteInt(25); }, out id, -1601400504, -1748539911);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(25, os.ReadInt());
                // The tax rate of 25 is echoed, and -1 gets 43.
                Assert.Equal(43, FailCode(p.Client, -1706829676, s => { s.WriteInt(p.CityID); s.WriteInt(-1); }, -1601400504, -1748539911));
            }
        }

        [Fact]
        public void AppeaseAndLevyWaitTheirIntervals()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int id;
                // Appease with byte 0 gets 45, and byte 2 is accepted. Asking again with byte 1
                // gets 44, the code also returned by the second levy below.
                Assert.Equal(45, FailCode(p.Client, 1070017371, s => { s.WriteInt(p.CityID); s.WriteByte(0); }, 1193019489, -1723445905));
                OutStream os = Ask(p.Client, 1070017371, s => { s.WriteInt(p.CityID); s.WriteByte(2); }, out id, 1193019489, -1723445905);
                Assert.Equal(1193019489, id);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(2, os.ReadByte());
                Assert.Equal(44, FailCode(p.Client, 1070017371, s => { s.WriteInt(p.CityID); s.WriteByte(1); }, 1193019489, -1723445905));

                // Levy 99 gets 47. Levy 5 is accepted and returns the city, 5, an int in 0 to 95
                // and a positive int. A second levy of 4 gets 44.
                Assert.Equal(47, FailCode(p.Client, 1504271496, s => { s.WriteInt(p.CityID); s.WriteInt(99); }, -461640448, -1461175719));
                os = Ask(p.Client, 1504271496, s => { s.WriteInt(p.CityID); s.WriteInt(5); }, out id, -461640448, -1461175719);
                Assert.Equal(-461640448, id);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(5, os.ReadInt());
                Assert.InRange(os.ReadInt(), 0, 95);
                Assert.True(os.ReadInt() > 0);
                Assert.Equal(44, FailCode(p.Client, 1504271496, s => { s.WriteInt(p.CityID); s.WriteInt(4); }, -461640448, -1461175719));
            }
        }

        [Fact]
        public void DepotSpaceAndSaveRatesNeedTheCityAndADepot()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                int id;
                OutStream os = Ask(p.Client, 1209219324, s => s.WriteInt(p.CityID), out id, 1118282827, 1490881295);
                Assert.Equal(1118282827, id);
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.True(os.ReadInt() >= 0);
                // For q's city the Fail reply carries that city ID as its first int, not an error
                // code.
                os = Ask(p.Client, 1209219324, s => s.WriteInt(q.CityID), out id, 1118282827, 1490881295);
                Assert.Equal(1490881295, id);
                Assert.Equal(q.CityID, os.ReadInt());
                // Byte 99 gets 51, and q's city gets 21.
                Assert.Equal(51, FailCode(p.Client, -2076205528, s => { s.WriteInt(p.CityID); s.WriteByte(99); s.WriteInt(10); s.WriteInt(10); s.WriteInt(10); s.WriteInt(10); }, -80112581, 1389644205));
                Assert.Equal(21, FailCode(p.Client, -2076205528, s => { s.WriteInt(q.CityID); s.WriteByte(1); s.WriteInt(10); s.WriteInt(10); s.WriteInt(10); s.WriteInt(10); }, -80112581, 1389644205));
            }
        }

        [Fact]
        public void ChangeFeudNameNeedsAVassalCity()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                int id;
                // Naming a feud over q's city gets the Fail reply with 22, then a string that is
                // skipped, then p's city, q's city and the name.
                OutStream os = Ask(p.Client, -1720746528, s => { s.WriteInt(p.CityID); s.WriteInt(q.CityID); s.WriteString("East"); }, out id, -1714248538, -104132024);
                Assert.Equal(-104132024, id);
                Assert.Equal(22, os.ReadInt());
                os.ReadString();
                Assert.Equal(p.CityID, os.ReadInt());
                Assert.Equal(q.CityID, os.ReadInt());
                Assert.Equal("East", os.ReadString());
            }
        }

        [Fact]
        public void ExchangeNewCardGivesItsGoodsOnce()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string card = TestPlayers.UniqueName("card");
                // The card row goes into the sign-in database with goods 9001 and value 7, which
                // the OK reply must return.
                Sql("INSERT INTO gameserver_signin.card (CardID, Box, CouponsID) VALUES (@p0, 9001, 7)", card);
                int id;
                OutStream os = Ask(p.Client, -444168418, s => s.WriteString(card), out id, -406681381, 850615800);
                Assert.Equal(-406681381, id);
                Assert.Equal(card, os.ReadString());
                FengShenServer.PtBagGoodsList goods;
                FengShenServer.PtBagGoodsList.Read(os, out goods);
                Assert.Equal(9001, ((FengShenServer.PtBagGoodsInfo)goods[0]).GoodsID);
                Assert.Equal(7, os.ReadInt());
                // A card already used gets 2, and an unknown card gets 1.
                Assert.Equal(2, FailCode(p.Client, -444168418, s => s.WriteString(card), -406681381, 850615800));
                Assert.Equal(1, FailCode(p.Client, -444168418, s => s.WriteString("no-such-card"), -406681381, 850615800));
            }
        }

        [Fact]
        public void LimitClientButtonReportsTheLimitState()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int id;
                // The request has no fields. The reply holds an int, expected 0 for a new player,
                // and a string.
                OutStream os = Ask(p.Client, 871417464, s => { }, out id, -1222192640);
                Assert.Equal(0, os.ReadInt());
                Assert.NotNull(os.ReadString());
            }
        }
    }
}
