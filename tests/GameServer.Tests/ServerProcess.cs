using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer.Tests
{
    /// <summary>
    /// The server as its own process (the built GameServer, as the README starts it), for what must
    /// outlive a restart. Stop sends SIGTERM, as the service host expects.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        public readonly int Port;
        private readonly Process _process;
        private readonly StringWriter _log = new StringWriter();

        /// <summary>
        /// A database of its own (db/setup.sh makes it), so that the in-process server, which keeps
        /// its own next city id, never meets the cities this one makes.
        /// </summary>
        private static readonly object _setupLock = new object();

        public static string CreateDatabase(string name)
        {
            // db/setup.sh also reloads the sign-in stand-in: one run at a time.
            lock (_setupLock)
                return RunSetup(name);
        }

        private static string RunSetup(string name)
        {
            string setup = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "db", "setup.sh"));
            ProcessStartInfo start = new ProcessStartInfo("bash", setup);
            start.Environment["GAMESERVER_DB"] = name;
            start.RedirectStandardOutput = true;
            using (Process p = Process.Start(start))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception("db/setup.sh failed for " + name);
            }
            return name;
        }

        /// <summary>
        /// A database of the test's own, named after the run's database.
        /// </summary>
        public static string OwnDatabase(string suffix)
        {
            return CreateDatabase(ServerFixture.Database + suffix);
        }

        /// <summary>
        /// SQL in a test's own database, through the client db/setup.sh uses (times set near now);
        /// returns what it prints.
        /// </summary>
        public static string Sql(string database, string sql)
        {
            ProcessStartInfo start = new ProcessStartInfo("mariadb");
            foreach (string arg in new string[] { "-h127.0.0.1", "-ugameserver", "-pgameserver", "-N", "-B", database, "-e", sql })
                start.ArgumentList.Add(arg);
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception(err);
                return output.Trim();
            }
        }

        /// <summary>
        /// Players made (emperor and first city) in a first run of a server process on the
        /// database, which is then stopped; their names and ids stay readable.
        /// </summary>
        public static TestPlayer[] PlayersOfAFirstRun(int port, string database, int count)
        {
            TestPlayer[] players = new TestPlayer[count];
            using (ServerProcess server = new ServerProcess(port, database))
            {
                for (int i = 0; i < count; i++)
                {
                    players[i] = TestPlayers.New(server.Connect);
                    players[i].Dispose();
                }
                int exitCode = server.Stop();
                if (exitCode != 0)
                    throw new Exception("the first run ended with " + exitCode + ":\n" + server.Log);
            }
            return players;
        }

        /// <param name="configInfo">ConfigInfo children put into the config file, e.g. "&lt;IsBourseSpeed&gt;1&lt;/IsBourseSpeed&gt;".</param>
        /// <param name="chatPort">the chat server's port, 0 for none.</param>
        public ServerProcess(int port, string database, string configInfo = "", int chatPort = 0)
        {
            Port = port;
            string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config", "GameServer.exe.xml"))
                .Replace("Port=\"7001\"", "Port=\"" + port + "\"")
                .Replace("Port=\"7010\"", "Port=\"" + chatPort + "\"")
                .Replace("Database=\"gameserver\"", "Database=\"" + database + "\"")
                .Replace("<ConfigInfo>", "<ConfigInfo>" + ServerFixture.PointFightDay + configInfo);
            string path = Path.Combine(Path.GetTempPath(), "GameServer.Process." + port + ".xml");
            File.WriteAllText(path, config);
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "GameServer.dll " + path);
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            _process = Process.Start(start);
            _process.StandardInput.Close();
            _process.OutputDataReceived += (s, e) => { lock (_log) _log.WriteLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_log) _log.WriteLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            DateTime until = DateTime.Now.AddMinutes(3);
            while (!Listening())
            {
                if (DateTime.Now > until || _process.HasExited)
                    throw new Exception("the server process did not start listening:\n" + Log);
                Thread.Sleep(200);
            }
        }

        public string Log
        {
            get { lock (_log) return _log.ToString(); }
        }

        private bool Listening()
        {
            try
            {
                using (TcpClient c = new TcpClient())
                {
                    c.Connect(IPAddress.Loopback, Port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public TestClient Connect()
        {
            return new TestClient(Port);
        }

        /// <summary>
        /// SIGTERM, then waits for the process to end; returns its exit code.
        /// </summary>
        public int Stop()
        {
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            if (!_process.WaitForExit(60000))
                throw new Exception("the server process did not stop:\n" + Log);
            return _process.ExitCode;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.Dispose();
        }
    }
}
