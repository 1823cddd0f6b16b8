/*
 * Signs a new player in over a TestClient the way a client does. New registers, logs in, waits for
 * the emperor set-up prompt, creates the emperor and first city, reads the city id from the list
 * refresh, then enters that city, in that order. Each step goes through Expect, which sends one
 * request and waits for its OK or Fail reply, skipping every other frame. The request builders
 * write the request id first, then the fields in a fixed order. TestPlayer keeps the open
 * connection and the ids, and its Dispose sends a logout and then closes the socket.
 */
using System;
using FengShenServer;
using VirtualWorld;

namespace GameServer.Tests
{
    /// <summary>
    /// A logged-in player with an emperor and a first city. Dispose logs out and closes.
    /// </summary>
    public sealed class TestPlayer : IDisposable
    {
        public TestClient Client;
        public string LoginName;
        /// <summary>
        /// Filled from the first int after the LoginOK id.
        /// </summary>
        public int UserID;
        public string EmperorName;
        /// <summary>
        /// Filled from the last int of the RefreshEmperorAndCityList frame.
        /// </summary>
        public int CityID;

        public void Dispose()
        {
            try
            {
                InStream logout = new InStream();
                logout.WriteInt(TestPlayers.LogoutRequest);
                // No reply is awaited; if Send throws, the finally still closes the socket.
                Client.Send(logout);
            }
            finally
            {
                Client.Dispose();
            }
        }
    }

    /// <summary>
    /// Registers a fresh account, logs in, sets up the emperor (the first city on a free field)
    /// and enters the city, as a client does.
    /// </summary>
    public static class TestPlayers
    {
        /// <summary>
        /// The same value is sent at register and at login.
        /// </summary>
        public const string Password = "0123456789abcdef0123456789abcdef";
        /// <summary>
        /// Each id is the first int of a frame; Receive and Expect pick frames by comparing against
        /// these.
        /// </summary>
        public const int RegisterRequest = 1910639542, LoginRequest = -809877798, LogoutRequest = -424132879;
        public const int InitEmperorRequest = 896773610, EnterCityRequest = -1569389378;
        public const int RegisterOK = -938749333, RegisterFail = -1216464421;
        public const int LoginOK = -224699831, LoginFail = 37377083, NeedInitEmperor = 1748707605;
        public const int InitEmperorOK = -399652714, InitEmperorFail = 1256025017, RefreshEmperorAndCityList = 1577649378;
        public const int EnterCityOK = -1989413877, EnterCityFail = -1721139447;

        public static string UniqueName(string prefix)
        {
            // For example, the prefix "u" gives a 13-character name, unique across runs and
            // parallel tests.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static TestPlayer New(ServerFixture server)
        {
            return New(server.Connect);
        }

        /// <summary>
        /// Taking a connect function lets the same flow run against the fixture or a ServerProcess.
        /// </summary>
        public static TestPlayer New(Func<TestClient> connect)
        {
            TestPlayer p = new TestPlayer();
            p.LoginName = UniqueName("u");
            p.EmperorName = UniqueName("e");
            p.Client = connect();
            try
            {
                Expect(p.Client, Register(p.LoginName, Password), RegisterOK, RegisterFail);
                p.UserID = Expect(p.Client, Login(p.LoginName, Password), LoginOK, LoginFail).ReadInt();
                // Nothing is sent here: the server pushes this frame after a successful login, and
                // Receive drops anything before it.
                p.Client.Receive(NeedInitEmperor);
                Expect(p.Client, InitEmperor(p.EmperorName, UniqueName("c")), InitEmperorOK, InitEmperorFail);
                // The InitEmperorOK reply is left unread; the city id comes in a separate refresh
                // frame.
                p.CityID = ReadCurrentCityID(p.Client.Receive(RefreshEmperorAndCityList));
                InStream enter = new InStream();
                enter.WriteInt(EnterCityRequest);
                enter.WriteInt(p.CityID);
                Expect(p.Client, enter, EnterCityOK, EnterCityFail);
                return p;
            }
            catch
            {
                // Closes the socket on any failed step before rethrowing, so a half-made player
                // never stays connected.
                p.Client.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Sends the request and returns the reader after the id of the OK reply; a Fail reply
        /// (code, message first) throws with its message.
        /// </summary>
        public static OutStream Expect(TestClient client, InStream request, int ok, int fail)
        {
            client.Send(request);
            int id;
            // Waits for either id; frames with any other id are read and discarded.
            OutStream os = client.Receive(out id, ok, fail);
            if (id == fail)
            {
                // A Fail payload holds an int code followed by a message string.
                int code = os.ReadInt();
                throw new Exception("request failed: " + code + " " + os.ReadString());
            }
            return os;
        }

        /// <summary>
        /// A request frame: the id, then the ints.
        /// </summary>
        public static InStream Request(int id, params int[] ints)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (int i in ints)
                ins.WriteInt(i);
            return ins;
        }

        public static InStream Register(string loginName, string password, byte age = 20)
        {
            InStream ins = new InStream();
            ins.WriteInt(RegisterRequest);
            PtMainRegisterInfo main = new PtMainRegisterInfo { LoginName = loginName, Password = password };
            PtMainRegisterInfo.Write(ins, main);
            // Only age varies; every string field is sent empty.
            PtAttendRegisterInfo attend = new PtAttendRegisterInfo { Gender = true, Age = age, Birthday = "", Constellation = "", BloodType = "", BirthCity = "", BideCity = "" };
            PtAttendRegisterInfo.Write(ins, attend);
            return ins;
        }

        public static InStream Login(string loginName, string password)
        {
            InStream ins = new InStream();
            ins.WriteInt(LoginRequest);
            ins.WriteString(loginName);
            ins.WriteString(password);
            return ins;
        }

        /// <summary>
        /// The area defaults to the empty string, leaving the placement to the server.
        /// </summary>
        public static InStream InitEmperor(string emperorName, string cityName, string area = "")
        {
            InStream ins = new InStream();
            ins.WriteInt(InitEmperorRequest);
            ins.WriteString(emperorName);
            ins.WriteByte(1);
            ins.WriteInt(3);
            ins.WriteByte(0);
            ins.WriteString("F");
            ins.WriteString(area);
            ins.WriteString(cityName);
            ins.WriteByte(0);
            return ins;
        }

        /// <summary>
        /// RefreshEmperorAndCityList: the emperor, the compressed flag, the city list bytes, the
        /// current city id.
        /// </summary>
        public static int ReadCurrentCityID(OutStream os)
        {
            PtEmperorInfo emperor;
            PtEmperorInfo.Read(os, out emperor);
            // The flag is read only to move past it; the city list is likewise read and ignored so
            // that the reader reaches the final int.
            os.ReadBool();
            PtByteList cities;
            PtByteList.Read(os, out cities);
            return os.ReadInt();
        }
    }
}
