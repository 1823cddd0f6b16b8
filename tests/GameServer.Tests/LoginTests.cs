/*
 * Exercises account, login and session requests against a server shared by the "server"
 * collection. Each test connects a TestClient and sends requests that Request builds: a message id
 * followed by int or string fields. It then waits for a given reply id, or for whichever of an ok
 * or fail id comes first. NewAccount brings a fresh account up to the point where it still needs
 * an emperor, and FailCode turns a fail reply into its error code. Names come from
 * TestPlayers.UniqueName, so accounts created earlier in the same database do not collide. Two
 * tests change state in the server or its config inside the test.
 */
using System;
using System.Text;
using System.Web;
using FengShenServer;
using ServerUtility;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// Tests in this xUnit collection share one ServerFixture and do not run in parallel with each
    /// other.
    /// </summary>
    [Collection("server")]
    public class LoginTests
    {
        /// <summary>
        /// Message ids used here beyond those in TestPlayers. Request writes them as the first int
        /// of a request, and Receive matches them against the id of an incoming reply.
        /// </summary>
        private const int VerifyLoginNameRequest = -767532115, VerifyLoginNameReply = -1331417156;
        private const int LoginTryRequest = 358883332, SendKeyToClient = -137384751, SqueezedOut = 437202746;
        private const int CityTechnologyRequest = 1436588569, SendCityTechnology = -589465090;
        private const int DisableInductRequest = -1040585549, ReportInductStepRequest = -1582747713;
        private const int PLCResultRequest = -1175694024, PLCMessageIn = -558435288, PlayerLimitMessage = 1016591482;
        private const int MapDataRequest = 1965829535, MapDataDone = 555128212, PingRequest = -1631971722, PingReply = 1360438950;

        private readonly ServerFixture _server;

        public LoginTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Each field must be a boxed int or a string. Any other type, a byte for example, reaches
        /// the string cast and throws InvalidCastException. Request(EnterCityRequest, 5) writes the
        /// id and then the int 5.
        /// </summary>
        private static InStream Request(int id, params object[] fields)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (object f in fields)
            {
                if (f is int) ins.WriteInt((int)f);
                else ins.WriteString((string)f);
            }
            return ins;
        }

        /// <summary>
        /// A registered and logged-in account without an emperor.
        /// </summary>
        private TestClient NewAccount(out string loginName, byte age = 20)
        {
            // A fresh login name, so registration cannot fail with the taken-name code 1.
            loginName = TestPlayers.UniqueName("u");
            TestClient client = _server.Connect();
            TestPlayers.Expect(client, TestPlayers.Register(loginName, TestPlayers.Password, age), TestPlayers.RegisterOK, TestPlayers.RegisterFail);
            TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
            // Consumes the NeedInitEmperor message that follows the login of an account without an
            // emperor, so callers start right at the InitEmperor step.
            client.Receive(TestPlayers.NeedInitEmperor);
            return client;
        }

        /// <summary>
        /// Waits for whichever of ok or fail arrives first and fails the test if it is ok. The
        /// first int of the fail reply is the error code that the tests compare, for example 1 for
        /// a taken name.
        /// </summary>
        private static int FailCode(TestClient client, InStream request, int ok, int fail)
        {
            client.Send(request);
            int id;
            OutStream os = client.Receive(out id, ok, fail);
            Assert.Equal(fail, id);
            return os.ReadInt();
        }

        private static PtEmperorInfo ReadEmperor(TestClient client)
        {
            PtEmperorInfo emperor;
            // Reads the next RefreshEmperorAndCityList message. The emperor record comes first in
            // it.
            PtEmperorInfo.Read(client.Receive(TestPlayers.RefreshEmperorAndCityList), out emperor);
            return emperor;
        }

        private static PtCityInfo EnterCity(TestClient client, int cityID)
        {
            PtCityInfo city;
            // Expect returns the stream of the ok reply, and the city record is parsed from its
            // start.
            PtCityInfo.Read(TestPlayers.Expect(client, Request(TestPlayers.EnterCityRequest, cityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
            return city;
        }

        [Fact]
        public void VerifyLoginNameTellsFreeTakenAndInvalidNames()
        {
            using (TestClient client = _server.Connect())
            {
                string name = TestPlayers.UniqueName("v");
                client.Send(Request(VerifyLoginNameRequest, name));
                OutStream os = client.Receive(VerifyLoginNameReply);
                Assert.Equal(name, os.ReadString());
                // Status 0 for a name nobody has registered. The reply first echoes the name back.
                Assert.Equal(0, os.ReadInt());
                TestPlayers.Expect(client, TestPlayers.Register(name, TestPlayers.Password), TestPlayers.RegisterOK, TestPlayers.RegisterFail);
                client.Send(Request(VerifyLoginNameRequest, name));
                os = client.Receive(VerifyLoginNameReply);
                os.ReadString();
                // The same name right after its registration now gives status 1.
                Assert.Equal(1, os.ReadInt());
                client.Send(Request(VerifyLoginNameRequest, ""));
                os = client.Receive(VerifyLoginNameReply);
                os.ReadString();
                // An empty name gives status 2, which differs from both free and taken.
                Assert.Equal(2, os.ReadInt());
            }
        }

        [Fact]
        public void RegisterRefusesATakenNameAnEmptyNameAndAnEmptyPassword()
        {
            using (TestClient client = _server.Connect())
            {
                string name = TestPlayers.UniqueName("r");
                TestPlayers.Expect(client, TestPlayers.Register(name, TestPlayers.Password), TestPlayers.RegisterOK, TestPlayers.RegisterFail);
                // Registering the same name a second time fails with code 1.
                Assert.Equal(1, FailCode(client, TestPlayers.Register(name, TestPlayers.Password), TestPlayers.RegisterOK, TestPlayers.RegisterFail));
                Assert.Equal(10, FailCode(client, TestPlayers.Register("", TestPlayers.Password), TestPlayers.RegisterOK, TestPlayers.RegisterFail));
                // A fresh name makes the empty password the only fault, which the server reports
                // as code 11. An empty name gives code 10.
                Assert.Equal(11, FailCode(client, TestPlayers.Register(TestPlayers.UniqueName("r"), ""), TestPlayers.RegisterOK, TestPlayers.RegisterFail));
            }
        }

        [Fact]
        public void LoginChecksTheAccountAndThePassword()
        {
            using (TestClient client = _server.Connect())
            {
                string name = TestPlayers.UniqueName("l");
                // Login is sent before the name is registered, so code 1 stands for an unknown
                // account. Code 2, further down, is a known account with a wrong password.
                Assert.Equal(1, FailCode(client, TestPlayers.Login(name, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail));
                TestPlayers.Expect(client, TestPlayers.Register(name, TestPlayers.Password), TestPlayers.RegisterOK, TestPlayers.RegisterFail);
                Assert.Equal(2, FailCode(client, TestPlayers.Login(name, "wrong"), TestPlayers.LoginOK, TestPlayers.LoginFail));
            }
        }

        [Fact]
        public void NewPlayerGetsAnEmperorAndEntersHisFirstCity()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PtCityInfo city = EnterCity(p.Client, p.CityID);
                Assert.Equal(p.UserID, city.UserID);
                // The city made by TestPlayers.New belongs to the new user, is marked as the main
                // city, and starts with some gold.
                Assert.True(city.IsMainCity);
                Assert.True(city.Gold > 0);
            }
        }

        [Fact]
        public void LogoutEndsTheSessionAndTheEmperorIsThereAtTheNextLogin()
        {
            // No using block here, because the test logs out and back in on the same connection
            // and disposes the player only at the end.
            TestPlayer p = TestPlayers.New(_server);
            p.Client.Send(Request(TestPlayers.LogoutRequest));
            // After logout, entering the player's own city fails with 14. A connection that never
            // logged in gets the same code for InitEmperor at the end of the placement test.
            Assert.Equal(14, FailCode(p.Client, Request(TestPlayers.EnterCityRequest, p.CityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail));
            TestPlayers.Expect(p.Client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
            // Logging in again on the same connection brings back the existing emperor instead of
            // a NeedInitEmperor.
            Assert.Equal(p.EmperorName, ReadEmperor(p.Client).EmperorName);
            p.Dispose();
        }

        [Fact]
        public void ASecondLoginSqueezesTheFirstSessionOut()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestClient second = _server.Connect())
            {
                // The second connection logs into the same account, and the user id in the LoginOK
                // reply matches the first session's.
                int userID = TestPlayers.Expect(second, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail).ReadInt();
                Assert.Equal(p.UserID, userID);
                // The first connection is told that it was pushed out.
                p.Client.Receive(SqueezedOut);
                // The new session's list names the player's existing city as the current one, and
                // the next line shows that it can enter that city.
                Assert.Equal(p.CityID, TestPlayers.ReadCurrentCityID(second.Receive(TestPlayers.RefreshEmperorAndCityList)));
                Assert.Equal(p.CityID, EnterCity(second, p.CityID).CityID);
            }
        }

        [Fact]
        public void TheSqueezingSessionKeepsItsOnlineRow()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestClient second = _server.Connect())
            {
                // The first session has been online for a minute when the second login squeezes it out.
                ServerFixture.OnServer(delegate { PlayerManager.Instance.GetPlayer(p.UserID).LoginTime = DateTime.Now.AddMinutes(-1); });
                TestPlayers.Expect(second, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                p.Client.Receive(SqueezedOut);
                second.Send(Request(TestPlayers.LogoutRequest));
                // Waits until the user has two history rows: one from the squeezed-out first
                // session and one from the second session's logout. Sql returns the count as text.
                MallTests.Until(() => ServerProcess.Sql(ServerFixture.Database, "select count(*) from onlineuserhistory where UserID = " + p.UserID) == "2");
                // The second session's row was there until its own logout, which took its login IP.
                Assert.NotEqual("", ServerProcess.Sql(ServerFixture.Database, "select LoginIP from onlineuserhistory where UserID = " + p.UserID + " order by ID desc limit 1"));
            }
        }

        [Fact]
        public void InitEmperorPlacesTheCityInTheChosenAreaAndChecksItsRules()
        {
            string name;
            using (TestPlayer other = TestPlayers.New(_server))
            using (TestClient client = NewAccount(out name))
            {
                // Error codes of InitEmperor: 16 when the emperor name is already used (here by
                // the other player's emperor), 21 for an unknown area, and 20 for an empty city
                // name.
                Assert.Equal(16, FailCode(client, TestPlayers.InitEmperor(other.EmperorName, "c"), TestPlayers.InitEmperorOK, TestPlayers.InitEmperorFail));
                Assert.Equal(21, FailCode(client, TestPlayers.InitEmperor(TestPlayers.UniqueName("e"), "c", "no-area"), TestPlayers.InitEmperorOK, TestPlayers.InitEmperorFail));
                Assert.Equal(20, FailCode(client, TestPlayers.InitEmperor(TestPlayers.UniqueName("e"), ""), TestPlayers.InitEmperorOK, TestPlayers.InitEmperorFail));
                // Area "2" is accepted. Its city is checked below to lie at PosX 21 to 40.
                TestPlayers.Expect(client, TestPlayers.InitEmperor(TestPlayers.UniqueName("e"), "c", "2"), TestPlayers.InitEmperorOK, TestPlayers.InitEmperorFail);
                int cityID = TestPlayers.ReadCurrentCityID(client.Receive(TestPlayers.RefreshEmperorAndCityList));
                Assert.InRange(EnterCity(client, cityID).PosX, 21, 40);
                // A second InitEmperor for an account that already has an emperor fails with 15.
                Assert.Equal(15, FailCode(client, TestPlayers.InitEmperor(TestPlayers.UniqueName("e"), "c"), TestPlayers.InitEmperorOK, TestPlayers.InitEmperorFail));
                // Entering another player's city fails with 19.
                Assert.Equal(19, FailCode(client, Request(TestPlayers.EnterCityRequest, other.CityID), TestPlayers.EnterCityOK, TestPlayers.EnterCityFail));
            }
            // This connection never logged in, so InitEmperor fails with 14, the same code as
            // after logout.
            using (TestClient stranger = _server.Connect())
                Assert.Equal(14, FailCode(stranger, TestPlayers.InitEmperor(TestPlayers.UniqueName("e"), "c"), TestPlayers.InitEmperorOK, TestPlayers.InitEmperorFail));
        }

        [Fact]
        public void CityTechnologyIsSentForTheOwnCityOnly()
        {
            using (TestPlayer other = TestPlayers.New(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The request for the other player's city is sent first. The next
                // SendCityTechnology that arrives still carries the own city's id, so no reply
                // came for the other city before it.
                p.Client.Send(Request(CityTechnologyRequest, other.CityID));
                p.Client.Send(Request(CityTechnologyRequest, p.CityID));
                int id;
                OutStream os = p.Client.Receive(out id, SendCityTechnology);
                Assert.Equal(p.CityID, os.ReadInt());
                PtCityTechnologyList list;
                // Parsing the list checks that the rest of the reply is well formed.
                PtCityTechnologyList.Read(os, out list);
            }
        }

        [Fact]
        public void InductStepAndSkipAreKeptForTheNextLogin()
        {
            // Not in a using block, because the player is disposed halfway through and the account
            // is logged into again on a new connection.
            TestPlayer p = TestPlayers.New(_server);
            p.Client.Send(Request(ReportInductStepRequest, p.EmperorName, "step-7"));
            // A step reported under another emperor's name must not overwrite the player's step,
            // as the "step-7" assertion below shows.
            p.Client.Send(Request(ReportInductStepRequest, "someone else", "step-9"));
            p.Client.Send(Request(DisableInductRequest, p.EmperorName));
            p.Dispose();
            using (TestClient client = _server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                PtEmperorInfo emperor = ReadEmperor(client);
                Assert.Equal("step-7", emperor.InductStep);
                // DisableInduct under the own emperor name leaves NewInduct at 0 after the next
                // login.
                Assert.Equal(0, emperor.NewInduct);
            }
        }

        [Fact]
        public void PLCResultOverTheLimitTellsAnUnderAgePlayerHeIsLimited()
        {
            // Sets the two limit times to 60 and 120 for this test only. The finally block resets
            // them to 0.
            ConfigInfo.Instance.LimitTime1 = 60;
            ConfigInfo.Instance.LimitTime2 = 120;
            try
            {
                string name;
                // Age 12 makes the account under age, unlike the default of 20 used by NewAccount.
                using (TestClient client = NewAccount(out name, 12))
                {
                    TestPlayers.Expect(client, TestPlayers.InitEmperor(TestPlayers.UniqueName("e"), "c"), TestPlayers.InitEmperorOK, TestPlayers.InitEmperorFail);
                    // After an under-age player gets an emperor, a PLCMessageIn carrying the login
                    // name arrives.
                    Assert.Equal(name, client.Receive(PLCMessageIn).ReadString());
                    client.Send(Request(PLCResultRequest, name, 30, 1));
                    // The value 30 is below LimitTime1 (60), and 500 is above LimitTime2 (120).
                    // Because the first PlayerLimitMessage received carries 500, the report of 30
                    // did not produce one ahead of it.
                    client.Send(Request(PLCResultRequest, name, 500, 1));
                    OutStream os = client.Receive(PlayerLimitMessage);
                    Assert.Equal(500, os.ReadInt());
                    Assert.Equal(1, os.ReadInt());
                }
            }
            finally
            {
                ConfigInfo.Instance.LimitTime1 = 0;
                ConfigInfo.Instance.LimitTime2 = 0;
            }
        }

        [Fact]
        public void MapDataShowsThePlayersOwnCity()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PtCityInfo city = EnterCity(p.Client, p.CityID);
                // Asks for the map at the city's own coordinates. The reply echoes them back
                // before the field list.
                p.Client.Send(Request(MapDataRequest, city.PosX, city.PosY));
                OutStream os = p.Client.Receive(MapDataDone);
                Assert.Equal(city.PosX, os.ReadInt());
                Assert.Equal(city.PosY, os.ReadInt());
                PtMapFieldList list;
                PtMapFieldList.Read(os, out list);
                // The first field in the list is the player's own city, with relation MySelfCity.
                PtMapFieldInfo own = (PtMapFieldInfo)list[0];
                Assert.Equal(city.CityName, own.CityName);
                Assert.Equal(EnumFieldRelation.MySelfCity, own.Relation);
            }
        }

        /// <summary>
        /// A partner sign-in string for the web account webplayer1 of the sign-in stand-in
        /// (stubs/SignIn), made as the partner does: the Vernam cipher of the fields with the
        /// partner's key of the union key file, base64, url-encoded.
        /// </summary>
        private static string SignInString(string password, DateTime time)
        {
            // The partner key comes from the "demo" entry in the "List" section of the union key
            // file.
            string key = HTBaseFunc.GetIniFileString("Config/UnionKey.ini", "List", "demo", "");
            // The time is written as whole seconds after the Unix epoch, and the cast drops
            // fractions. Callers pass UtcNow, or UtcNow shifted back one hour to get a stale
            // string.
            string src = "username=webplayer1&userpwd=" + password + "&time=" + (long)(time - new DateTime(1970, 1, 1)).TotalSeconds + "&userid=77&usercard=";
            byte[] bytes = Encoding.UTF8.GetBytes(src);
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            // XORs each byte with the key byte at the same index. The key must therefore be at
            // least as long as the UTF-8 field text, or the loop throws IndexOutOfRangeException.
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= keyBytes[i];
            // The base64 text can contain "+", "/" and "=". URL encoding keeps them intact inside
            // the key parameter.
            return "from=demo&key=" + HttpUtility.UrlEncode(Convert.ToBase64String(bytes));
        }

        [Fact]
        public void LoginTrySignsInAWebAccountThroughThePartnerString()
        {
            using (TestClient client = _server.Connect())
            {
                // Only this password, together with a current time, produces the LoginOK below.
                string right = "e10adc3949ba59abbe56e057f20f883e";
                // A key that does not decode, a wrong password and a time one hour old are all
                // refused with code 22.
                Assert.Equal(22, FailCode(client, Request(LoginTryRequest, "from=demo&key=nonsense"), TestPlayers.LoginOK, TestPlayers.LoginFail));
                Assert.Equal(22, FailCode(client, Request(LoginTryRequest, SignInString("bad", DateTime.UtcNow)), TestPlayers.LoginOK, TestPlayers.LoginFail));
                Assert.Equal(22, FailCode(client, Request(LoginTryRequest, SignInString(right, DateTime.UtcNow.AddHours(-1))), TestPlayers.LoginOK, TestPlayers.LoginFail));
                client.Send(Request(LoginTryRequest, SignInString(right, DateTime.UtcNow)));
                OutStream os = client.Receive(TestPlayers.LoginOK);
                os.ReadInt();
                Assert.Equal("webplayer1", os.ReadString());
                // After a partner sign-in, the client also receives a sign-in string in the same
                // "from=demo&key=" form.
                Assert.StartsWith("from=demo&key=", client.Receive(SendKeyToClient).ReadString());
            }
        }
    }
}
