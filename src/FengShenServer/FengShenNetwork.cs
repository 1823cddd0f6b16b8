/*
 * Starts and runs the game server process. InitInstance reads the XML config into fields and into
 * the ConfigInfo singleton, opens the direct database connections and the pooled channels, and
 * loads the config tables and the saved world in dependent groups. Only after that does it open
 * the listening socket and the chat-server link. Every received frame goes through
 * OnSessionMessage, which hands it to the first protocol decoder that accepts it, with this class,
 * FightManager, GuildTable, Mail, Misc, QuestTable or ReportTable as the receiver. Update is
 * called repeatedly: it polls the socket, drives the shared timer, runs finished database and
 * queued jobs, and retries the chat link. DestoryInstance shuts down in the order socket, players,
 * pooled channels, direct connections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Xml;
using ServerUtility;
using VirtualWorld.SocketFramework;
using FengShenServer.Bourse;
using FengShenServer.Game;
using FengShenServer.InfoDefine;
using FengShenServer.Stat;

namespace FengShenServer
{
    /// <summary>
    /// 服务器核心: reads the config, connects the databases, loads the config tables and the saved
    /// world, listens for clients and hands every frame to the request decoders. Update is called
    /// by the service loop and runs the timers and the finished database work on the main thread.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.FengShenRequest.IReceiveRequest
    {
        /// <summary>
        /// Every GetTime overload ignores this argument, so the member chosen changes nothing.
        /// </summary>
        public enum GetTimeType
        {
            DateTime = 0,
        }

        /// <summary>
        /// Created eagerly when the type is first used. BattleField and the request handlers send
        /// through this one instance, so SvSendMsg delivers nothing until InitInstance has a
        /// listening socket.
        /// </summary>
        private static FengShenNetwork _instance = new FengShenNetwork();
        public static FengShenNetwork Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// One generator for any caller that reaches it through Instance; it is built once,
        /// together with the singleton.
        /// </summary>
        public Random _rdm = new Random();

        private FengShenService _service = null;
        private SocketServer _socket = null;
        /// <summary>
        /// Defaults used only when the config has no Listen element.
        /// </summary>
        private string _listenAddress = "127.0.0.1";
        private int _listenPort = 7001;
        /// <summary>
        /// A port of 0 (no ChatServer element) turns the chat link off, because ConnectChatServer
        /// and the retry check in Update both require a positive port.
        /// </summary>
        private string _chatServerAddress = "";
        private int _chatServerPort = 0;
        /// <summary>
        /// -1 means no chat link. OnSessionMessage and OnSessionDisconnected compare each session
        /// against this value to tell the chat server apart from players.
        /// </summary>
        private short _chatSessionID = -1;
        /// <summary>
        /// Earliest time Update may retry the chat link; MinValue lets the first check pass at
        /// once.
        /// </summary>
        private DateTime _chatRetryTime = DateTime.MinValue;
        /// <summary>
        /// Maps a Database element's Name to five strings in the order server, port, database,
        /// user, password. ConnectDatabases and NewChannel read them by position.
        /// </summary>
        private Hashtable _dbSettings = new Hashtable();

        #region 版本检查
        /// <summary>
        /// The program runs only on the runtime version it was built for, or a later one.
        /// </summary>
        public static bool VersionCheck()
        {
            // Reads the target framework the assembly was built for. Without that attribute the
            // required version cannot be known, so the check fails.
            TargetFrameworkAttribute target = (TargetFrameworkAttribute)Attribute.GetCustomAttribute(typeof(FengShenNetwork).Assembly, typeof(TargetFrameworkAttribute));
            if (target == null)
            {
                SvLogger.Error("VersionCheck Fail : the assembly names no target framework.");
                return false;
            }
            string name = target.FrameworkName;
            // Takes the text after "Version=v" as the required version. For a FrameworkName ending
            // in Version=v4.5 this gives 4.5, and a runtime reporting 4.0 then fails the
            // comparison below.
            Version required = new Version(name.Substring(name.IndexOf("Version=v") + "Version=v".Length));
            if (Environment.Version < required)
            {
                SvLogger.Error("VersionCheck Fail : Runtime = {0}, Required = {1}.", Environment.Version, required);
                return false;
            }
            return true;
        }
        #endregion

        #region 时间
        /// <summary>
        /// Local wall-clock time. Every overload below returns this same reading, so chat retry
        /// times and bulletin loading follow the machine's clock and time zone.
        /// </summary>
        public DateTime GetTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// This overload and the next two ignore their argument and return local time unchanged.
        /// </summary>
        public DateTime GetTime(int timeType)
        {
            return GetTime();
        }

        public DateTime GetTime(EnumTimeType timeType)
        {
            return GetTime();
        }

        public DateTime GetTime(GetTimeType timeType)
        {
            return GetTime();
        }

        /// <summary>
        /// SpecifyKind only relabels the value and does not convert it. Asking for Utc on a machine
        /// at UTC+8 returns the local reading marked as Utc, eight hours ahead of true UTC.
        /// </summary>
        public DateTime GetTime(DateTimeKind kind)
        {
            return DateTime.SpecifyKind(GetTime(), kind);
        }
        #endregion

        #region 启动
        /// <summary>
        /// Each failure path returns without throwing and leaves _socket null. Update then skips
        /// polling and the chat retry, and the caller is not told that start-up failed.
        /// </summary>
        public void InitInstance(FengShenService service, string configPath)
        {
            _service = service;
            try
            {
                // Backslashes in the path become the host's separator, so a Windows-style path
                // also resolves on Unix.
                ReadConfig(configPath.Replace('\\', Path.DirectorySeparatorChar));
                // Runs before LoadAll, since every load step reads through DbAccess.Instance.
                ConnectDatabases();
                if (!LoadAll())
                {
                    SvLogger.Error("InitInstance Fail : a load step failed, the server does not start.");
                    return;
                }
                _socket = new SocketServer();
                // Handlers are attached before Start, so connections and frames that arrive as
                // soon as listening begins are not missed.
                _socket.OnConnected += new SessionHandler(OnSessionConnected);
                _socket.OnDisconnected += new SessionHandler(OnSessionDisconnected);
                _socket.OnMessage += new MessageHandler(OnSessionMessage);
                if (!_socket.Start(_listenAddress, _listenPort))
                {
                    SvLogger.Error("InitInstance Fail : cannot listen on {0}:{1}.", _listenAddress, _listenPort);
                    // Cleared so that Update and SvSendMsg treat the server as not running.
                    _socket = null;
                    return;
                }
                SvLogger.Info("Listening on {0}:{1}.", _listenAddress, _listenPort);
                // Runs only after the socket is listening, because the chat link is opened as an
                // outgoing session on the same SocketServer.
                ConnectChatServer();
            }
            catch (Exception e)
            {
                // Any exception from config parsing (for example a non-numeric Port), database
                // connection or loading ends start-up here and is logged with the path.
                SvLogger.Fatal(e, "InitInstance Fail : ConfigPath = {0}.", configPath);
            }
        }

        /// <summary>
        /// The config file holds the listening address, the chat server, one Database element for
        /// each database (Game, Stat, Web, Card; a missing one falls back to Game) and a ConfigInfo
        /// element whose children are named after the public fields of ConfigInfo.
        /// </summary>
        private void ReadConfig(string configPath)
        {
            SvLogger.Info("ReadConfig : {0}.", configPath);
            XmlDocument doc = new XmlDocument();
            // A missing or malformed file throws from Load, and InitInstance's handler catches it.
            doc.Load(configPath);
            XmlElement root = doc.DocumentElement;
            // The given SQL writes dates with DateTime.ToString(): the culture must put the year first.
            if (root.GetAttribute("Culture") != "")
            {
                // Set both as the default for threads created later and for the current thread.
                // Convert.ToDateTime in ConvertConfigValue runs further down and therefore already
                // parses with this culture.
                CultureInfo culture = new CultureInfo(root.GetAttribute("Culture"));
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.CurrentCulture = culture;
            }

            // A missing Listen element keeps the defaults. A present one must carry a numeric
            // Port, or int.Parse throws.
            XmlElement listen = root["Listen"];
            if (listen != null)
            {
                _listenAddress = listen.GetAttribute("Address");
                _listenPort = int.Parse(listen.GetAttribute("Port"));
            }
            XmlElement chat = root["ChatServer"];
            if (chat != null)
            {
                _chatServerAddress = chat.GetAttribute("Address");
                _chatServerPort = int.Parse(chat.GetAttribute("Port"));
            }
            // GetElementsByTagName searches the whole document, not only the root's children. A
            // repeated Name overwrites the earlier entry.
            foreach (XmlElement db in root.GetElementsByTagName("Database"))
            {
                _dbSettings[db.GetAttribute("Name")] = new string[] { db.GetAttribute("Server"), db.GetAttribute("Port"),
                    db.GetAttribute("Database"), db.GetAttribute("User"), db.GetAttribute("Password") };
            }

            XmlElement config = root["ConfigInfo"];
            if (config == null)
                return;
            // Only element children count; comments and text between them are skipped.
            foreach (XmlNode node in config.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                // Matched by exact, case-sensitive name against public instance fields only, so a
                // property of the same name is not found.
                FieldInfo field = typeof(ConfigInfo).GetField(node.Name, BindingFlags.Public | BindingFlags.Instance);
                if (field == null)
                {
                    SvLogger.Warn("ReadConfig : unknown ConfigInfo field {0}.", node.Name);
                    continue;
                }
                // The text is trimmed first, so indented values parse the same way. A value that
                // cannot be converted throws and ends start-up.
                field.SetValue(ConfigInfo.Instance, ConvertConfigValue(field.FieldType, node.InnerText.Trim()));
            }
            // Parsed after the loop so the tables reflect any rate strings set from the config. A
            // config without a ConfigInfo element returns above and skips both lines.
            ConfigInfo.Instance.EquipForgingNormalMaterialSuccRateArr = ParseRateTable(ConfigInfo.Instance.EquipForgingNormalMaterialSuccRate);
            ConfigInfo.Instance.EquipForgingAdvanceMaterialSuccRateArr = ParseRateTable(ConfigInfo.Instance.EquipForgingAdvanceMaterialSuccRate);
        }

        private static object ConvertConfigValue(Type type, string text)
        {
            if (type == typeof(string))
                return text;
            // Only "1" or "true" in any letter case give true; "yes", "0" and any other text give
            // false.
            if (type == typeof(bool))
                return text == "1" || text.ToLower() == "true";
            // Matching is case-insensitive and numeric text is accepted too. A name that is not in
            // the enum throws.
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            // Parsed with the current culture, which ReadConfig may have just replaced.
            if (type == typeof(DateTime))
                return Convert.ToDateTime(text);
            // Empty entries are dropped, so "a,,b," gives two items, a and b. Entries are not
            // trimmed: "a, b" keeps the leading space in " b".
            if (type == typeof(List<string>))
                return new List<string>(text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Numbers use the invariant culture, so "1.5" parses as one and a half whatever
            // culture the Culture attribute chose.
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "a,b,c;d,e,f" gives one row per ';' part.
        /// </summary>
        private static int[,] ParseRateTable(string text)
        {
            // Example: "10,20,30;40,50" gives a 2 by 3 table holding {10,20,30} and {40,50,0}.
            string[] rows = text.Split(';');
            // The first row fixes the column count. Shorter later rows leave zeros, and extra
            // cells in longer rows are dropped. An empty string becomes one row with one empty
            // cell, which int.Parse rejects.
            int cols = rows[0].Split(',').Length;
            int[,] table = new int[rows.Length, cols];
            for (int i = 0; i < rows.Length; i++)
            {
                string[] cells = rows[i].Split(',');
                for (int j = 0; j < cols && j < cells.Length; j++)
                    table[i, j] = int.Parse(cells[j]);
            }
            return table;
        }

        private string[] GetDbSetting(string name)
        {
            // A name with no Database element falls back to Game. If Game is absent too, the
            // Hashtable gives null and the caller's indexing throws.
            if (_dbSettings.Contains(name))
                return (string[])_dbSettings[name];
            return (string[])_dbSettings["Game"];
        }

        /// <summary>
        /// Every channel is a MySQL connection; name labels the channel and dbName picks the
        /// settings.
        /// </summary>
        private DbAccessChannel NewChannel(string name, string dbName)
        {
            string[] s = GetDbSetting(dbName);
            return new DbAccessChannel(name, HTDBBaseFunc.ConnectionTypeEnum.MySql, s[0], s[1], s[2], s[3], s[4]);
        }

        private void ConnectDatabases()
        {
            // DbAccess and StatDataAccess keep their own direct connections, which LoadAll uses.
            // The seven pooled channels below are separate connections.
            string[] game = GetDbSetting("Game");
            DbAccess.Instance.ConnectDatabase(game[0], game[1], game[2], game[3], game[4]);
            string[] stat = GetDbSetting("Stat");
            Singleton<StatDataAccess>.Instance.ConnectDatabase(stat[0], stat[1], stat[2], stat[3], stat[4]);

            // Four channels share the Game settings. Web and Card also use Game's settings when
            // the config has no element of that name.
            DbAccessPool.MainDbAccess = NewChannel("Main", "Game");
            DbAccessPool.SecdDbAccess = NewChannel("Secd", "Game");
            DbAccessPool.ReadDbAccess = NewChannel("Read", "Game");
            DbAccessPool.LongOperationDbAccess = NewChannel("LongOperation", "Game");
            DbAccessPool.StatDbAccess = NewChannel("Stat", "Stat");
            DbAccessPool.WebDbAccess = NewChannel("Web", "Web");
            DbAccessPool.CardDbAccess = NewChannel("Card", "Card");
        }

        /// <summary>
        /// Logs the step and reports whether it loaded.
        /// </summary>
        private bool LoadStep(string name, ErrInfo ei, bool inited)
        {
            // A load error takes precedence over the manager's answer; ei may be null for a step
            // that reports no error object.
            if (ei != null && ei.ErrCode != 0)
            {
                SvLogger.Error("Load {0} Fail : ErrCode = {1}, ErrMsg = {2}.", name, ei.ErrCode, ei.ErrMsg);
                return false;
            }
            // Reached only when the load itself succeeded, so this reports the manager's Init
            // returning false.
            if (!inited)
            {
                SvLogger.Error("Load {0} Fail : the manager refused the data.", name);
                return false;
            }
            SvLogger.Info("Load {0} Succ.", name);
            return true;
        }

        /// <summary>
        /// Config tables first, then the map, the world objects, emperors and cities, guilds and the
        /// point fight, armies, the economy and PVP, and the services.
        /// </summary>
        private bool LoadAll()
        {
            DbAccess db = DbAccess.Instance;
            DataTable dt;
            DataSet ds;
            ErrInfo ei;
            // Steps are combined with &=, which does not short-circuit. Every step of a group runs
            // and logs even after an earlier failure, so one start-up reports all bad tables, and
            // the check after each group stops before the next group runs.
            bool ok = true;

            // In the third argument && does short-circuit, so a manager's Init is never called
            // with a table whose load failed.
            ei = db.LoadResourceInfo(out dt); ok &= LoadStep("ResourceInfo", ei, ei.ErrCode == 0 && ResourceInfoManager.Instance.Init(dt));
            ei = db.LoadBuildItemInfo(out ds); ok &= LoadStep("BuildItemInfo", ei, ei.ErrCode == 0 && BuildItemInfoManager.Instance.Init(ds));
            ei = db.LoadTechnologyInfo(out ds); ok &= LoadStep("TechnologyInfo", ei, ei.ErrCode == 0 && TechnologyInfoManager.Instance.Init(ds));
            ei = db.LoadSoldierInfo(out ds); ok &= LoadStep("SoldierInfo", ei, ei.ErrCode == 0 && SoldierInfoManager.Instance.Init(ds));
            ei = db.LoadRestraintInfo(out dt); ok &= LoadStep("RestraintInfo", ei, ei.ErrCode == 0 && RestraintInfoManager.Instance.Init(dt));
            ei = db.LoadDefenceInfo(out ds); ok &= LoadStep("DefenceInfo", ei, ei.ErrCode == 0 && DefenceInfoManager.Instance.Init(ds));
            ei = db.LoadOfficialLevelInfo(out ds); ok &= LoadStep("OfficialLevelInfo", ei, ei.ErrCode == 0 && OfficialLevelInfoManager.Instance.Init(ds));
            ei = db.LoadOfficialPosInfo(out ds); ok &= LoadStep("OfficialPosInfo", ei, ei.ErrCode == 0 && OfficialPosInfoManager.Instance.Init(ds));
            ei = db.LoadDukePosInfo(out ds); ok &= LoadStep("DukePosInfo", ei, ei.ErrCode == 0 && DukePosInfoManager.Instance.Init(ds));
            ei = db.LoadRampartLevelInfo(out ds); ok &= LoadStep("RampartLevelInfo", ei, ei.ErrCode == 0 && RampartLevelInfoManager.Instance.Init(ds));
            ei = db.LoadMapFieldLevelInfo(out dt); ok &= LoadStep("MapFieldLevelInfo", ei, ei.ErrCode == 0 && MapFieldLevelInfoManager.Instance.Init(dt));
            ei = db.LoadFieldArmyGenLevelInfo(out dt); ok &= LoadStep("FieldArmyGenLevelInfo", ei, ei.ErrCode == 0 && FieldArmyGenLevelInfoManager.Instance.Init(dt));
            ei = db.LoadCumulateGroupInfo(out dt); ok &= LoadStep("CumulateGroupInfo", ei, ei.ErrCode == 0 && GoodsManager.Instance.InitCumulateGroupList(dt));
            ei = db.LoadGoodsInfo(out dt); ok &= LoadStep("GoodsInfo", ei, ei.ErrCode == 0 && GoodsManager.Instance.InitGoodsList(dt));
            ei = db.LoadMallGoodsInfo(out dt); ok &= LoadStep("MallGoodsInfo", ei, ei.ErrCode == 0 && GoodsManager.Instance.InitMallGoodsList(dt));
            ei = db.LoadGoodsTrumpInfo(out dt); ok &= LoadStep("GoodsTrumpInfo", ei, ei.ErrCode == 0 && GoodsTrumpInfoManager.Instance.Init(dt));
            ei = db.LoadGoodsChestListInfo(out dt); ok &= LoadStep("GoodsChestListInfo", ei, ei.ErrCode == 0 && GoodsChestListInfoManager.Instance.Init(dt));
            ei = db.LoadGeneralChestListInfo(out dt); ok &= LoadStep("GeneralChestListInfo", ei, ei.ErrCode == 0 && GeneralChestListInfoManager.Instance.Init(dt));
            ei = db.LoadFieldFightGetGoodsCfgInfo(out dt); ok &= LoadStep("FieldFightGetGoodsCfgInfo", ei, ei.ErrCode == 0 && FieldFightGetGoodsCfgInfoManager.Instance.Init(dt));
            ei = db.LoadElflandFightGetGoodsCfgInfo(out dt); ok &= LoadStep("ElflandFightGetGoodsCfgInfo", ei, ei.ErrCode == 0 && ElflandFightGetGoodsCfgInfoManager.Instance.Init(dt));
            ei = db.LoadFieldExploreAndLookForGetGoodsCigInfo(out dt); ok &= LoadStep("FieldExploreAndLookForGetGoodsCfgInfo", ei, ei.ErrCode == 0 && FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.Init(dt));
            ei = db.LoadFieldRandEventCfgInfo(out dt); ok &= LoadStep("FieldRandEventCfgInfo", ei, ei.ErrCode == 0 && FieldRandEventCfgInfoManager.Instance.Init(dt));
            ei = db.LoadBuZhouMoutainFightGetEquipmentCfgInfo(out dt); ok &= LoadStep("BuZhouMountainFightGetEquipmentCfgInfo", ei, ei.ErrCode == 0 && BuZhouMountainFightGetEquipmentCfgInfoManager.Instance.Init(dt));
            ei = db.LoadBuzhouMoutainFightGetGoodsCfgInfo(out dt); ok &= LoadStep("BuzhouMountainFightGetGoodsCfgInfo", ei, ei.ErrCode == 0 && BuzhouMountaionFightGetGoodsCfgInfoManager.Instance.Init(dt));
            ei = db.Loadbuzhoumountainfallgeneralcfginfo(out dt); ok &= LoadStep("BuZhouMountainFallGeneralInfo", ei, ei.ErrCode == 0 && BuZhouMountainFallgeneralinfoManager.Instance.Init(dt));
            ei = db.LoadFightGetGoodsTimeCfgInfo(out dt); ok &= LoadStep("FightGetGoodsTimeCfgInfo", ei, ei.ErrCode == 0 && FightGetGoodsTimeCfgInfoManager.Instance.Init(dt));
            ei = db.LoadGeneralSkillInfo(out dt); ok &= LoadStep("GeneralSkillInfo", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitSkill(dt));
            ei = db.LoadGeneralName(out ds); ok &= LoadStep("GeneralName", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitGeneralName(ds));
            ei = db.LoadGeneralLevelInfo(out dt); ok &= LoadStep("GeneralLevelInfo", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitGeneralLevelInfo(dt));
            ei = db.LoadGeneralRefreshLevelLimitInfo(out dt); ok &= LoadStep("GeneralRefreshLevelLimitInfo", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitGeneralRefreshLevelLimitInfo(dt));
            ei = db.LoadFamousGeneralItemInfo(out dt); ok &= LoadStep("FamousGeneralItemInfo", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitFamousGeneralItemInfo(dt));
            ei = db.LoadSpecialGneralItemInfo(out dt); ok &= LoadStep("SpecialGeneralItemInfo", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitSpecialGeneralItemInfo(dt));
            ei = db.LoadUsedCommonGeneralNameList(out dt); ok &= LoadStep("UsedCommonGeneralNameList", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitUsedCommonGeneralNameList(dt));
            ei = db.LoadOnlyFamousGeneralInfo(out dt); ok &= LoadStep("OnlyFamousGeneralInfo", ei, ei.ErrCode == 0 && GeneralManager.Instance.InitOnlyFamousGeneralInfo(dt));
            ei = db.LoadSpecialGenGuGeneralInfo(out dt); ok &= LoadStep("SpecialGenGuGeneralInfo", ei, ei.ErrCode == 0 && SpecialGenGuGeneralDic.Instance.Init(dt));
            ei = db.LoadSpecialEffectGneralInfo(out dt); ok &= LoadStep("SpecialEffectGeneralInfo", ei, ei.ErrCode == 0 && SpecialEffectGeneralDic.Instance.Init(dt));
            ei = db.LoadHotelRefreshGeneralTimeCfgInfo(out dt); ok &= LoadStep("HotelRefreshGeneralTimeCfgInfo", ei, ei.ErrCode == 0 && HotelRefreshGeneralTimeCfgInfoManager.Instance.Init(dt));
            ei = db.LoadMetempsychosisConfigInfo(out dt); ok &= LoadStep("MetempsychosisConfigInfo", ei, ei.ErrCode == 0 && MetempsychosisCfgInfoManager.Instance.Init(dt));
            ei = db.LoadGeneralGenGuAddInfo(out dt); ok &= LoadStep("GeneralGenGuAddInfo", ei, ei.ErrCode == 0 && GeneralGenGuAddManage.Instance.Init(dt));
            ei = db.LoadTheurgyInfo(out dt); ok &= LoadStep("TheurgyInfo", ei, ei.ErrCode == 0 && TheurgyManager.Instance.InitTheurgyInfo(dt));
            ei = db.LoadTheurgyEffectInfo(out dt); ok &= LoadStep("TheurgyEffectInfo", ei, ei.ErrCode == 0 && TheurgyManager.Instance.InitTheurgyEffect(dt));
            ei = db.LoadTheurgyOptRecord(out dt); ok &= LoadStep("TheurgyOptRecord", ei, ei.ErrCode == 0 && TheurgyManager.Instance.InitTheurgyOptRecord(dt));
            // The world groups below start only when every config table has loaded.
            if (!ok)
                return false;

            ei = db.LoadElfland(out ds); ok &= LoadStep("Elfland", ei, ei.ErrCode == 0 && ElflandManager.Instance.Init(ds));
            ei = db.LoadStrongPoint(out ds); ok &= LoadStep("StrongPoint", ei, ei.ErrCode == 0 && StrongPointManager.Instance.Init(ds));
            // The map returns only an error code, so inited is passed as true and the code alone
            // decides.
            ei = MapManager.Instance.Init(); ok &= LoadStep("Map", ei, true);
            ei = db.LoadMaxCityID(out dt);
            // The highest saved city id is set only when the query returns a row; an empty table
            // leaves PlayerCityInfo's own starting value. The step passes whenever the query
            // itself succeeded.
            if (ei.ErrCode == 0 && dt.Rows.Count > 0)
                PlayerCityInfo.SetMaxCityID(HTBaseFunc.NullToInt(dt.Rows[0][0]));
            ok &= LoadStep("MaxCityID", ei, true);
            ei = db.LoadAdvField(out ds); ok &= LoadStep("AdvField", ei, ei.ErrCode == 0 && AdvFieldManager.Instance.Init(ds));
            ei = db.LoadBuZhouMountain(out ds); ok &= LoadStep("BuZhouMountain", ei, ei.ErrCode == 0 && BuZhouMountainManager.Instance.Init(ds));
            if (!ok)
                return false;

            // Emperors and guilds return no result here, so they only log success and cannot fail
            // the load.
            EmperorManager.Instance.InitForLaunchAll();
            SvLogger.Info("Load Emperors Succ.");

            MapManager.Instance.InitEnslaveAutoFreeTimer();
            Singleton<GuildTable>.Instance.LoadAllGuild();
            SvLogger.Info("Load Guilds Succ.");
            // The point-fight times load first because the guild-point query below is bounded by
            // the last and next start and end times they provide.
            ei = db.LoadPointFightTime(out dt); ok &= LoadStep("PointFightTime", ei, ei.ErrCode == 0 && PointFightManager.Instance.InitPointFightTime(dt));
            PointFightTimeInfo pft = PointFightManager.Instance.GetPointFightTime();
            ei = db.LoadGuildPoint(pft.LastStartTime, pft.LastEndTime, pft.NextStartTime, pft.NextEndTime, out ds);
            ok &= LoadStep("GuildPoint", ei, ei.ErrCode == 0 && GuildPointManager.Instance.Init(ds));
            ei = db.LoadPointFightInfo(out dt); ok &= LoadStep("PointFightInfo", ei, ei.ErrCode == 0 && BeachheadBattleManager.Instance.LoadPointFightReprot(dt));

            ei = db.LoadArmyInfo(out ds); ok &= LoadStep("ArmyInfo", ei, ei.ErrCode == 0 && ArmyManager.Instance.Init(ds));
            ei = db.LoadBuZhouMountainExplore(out dt); ok &= LoadStep("BuZhouMountainExplore", ei, ei.ErrCode == 0 && InitBuZhouMountainExplore(dt));
            ei = db.LoadBourseInfo(out ds); ok &= LoadStep("BourseInfo", ei, ei.ErrCode == 0 && BourseManager.Instance.Init(ds));
            Singleton<Merchant>.Instance.LoadMerchant();
            SvLogger.Info("Load Merchant Succ.");
            ei = db.LoadPVPWholeInfo(out ds); ok &= LoadStep("PVPWholeInfo", ei, ei.ErrCode == 0 && PVPManager.Instance.Init(ds));
            // StartWorldDeals runs only when armies, exchange and PVP all loaded.
            if (!ok)
                return false;
            StartWorldDeals();

            Singleton<QuestTable>.Instance.Init();
            Singleton<ReportTable>.Instance.Init();
            Singleton<Misc>.Instance.Load();
            Singleton<Misc>.Instance.LoadAllRank();
            // Bulletins are selected against the current local time from GetTime.
            ei = db.LoadBulletinInfo(GetTime(), out dt); ok &= LoadStep("BulletinInfo", ei, ei.ErrCode == 0 && BulletinManager.Instance.Init(dt));
            db.LoadUserStat();
            Singleton<GameStat>.Instance.Start();
            Singleton<FengShenServer.Game.AI.AI>.Instance.Init();
            ScriptCore.Load();
            SvLogger.Info("Load Services Succ.");
            // The last group has no early return: all of its steps run, and a failure there still
            // makes InitInstance refuse to listen.
            return ok;
        }
        #endregion

        #region 主循环
        /// <summary>
        /// One pass of the main loop. Socket frames, timers and finished database callbacks all run
        /// on the calling thread, one after another.
        /// </summary>
        public void Update()
        {
            try
            {
                // Skipped when start-up failed or has not run yet.
                if (_socket != null)
                    _socket.Poll(1000);
                // Fires due timers, including the phase timers that BattleField sets.
                SortedParamTimer.GetInstance().Update();
            }
            catch (Exception e)
            {
                SvLogger.Fatal(e, "Update Fail.");
            }
            // Socket and timer exceptions are caught above, so a failing frame still lets finished
            // database work run. The pool is drained only once ConnectDatabases has created the
            // channels, and both calls use the same interval setting.
            if (DbAccessPool.MainDbAccess != null)
                DbAccessPool.DealFinishedItems(ConfigInfo.Instance.DbAccessPoolCallbackDealInterval);
            AsyncQueue.Instance.DealJobs(ConfigInfo.Instance.DbAccessPoolCallbackDealInterval);
            try
            {
                // Server and GM jobs share one handler, so an exception in DealServerJobs skips
                // DealGmJobs for this pass.
                DealServerJobs();
                DealGmJobs();
            }
            catch (Exception e)
            {
                SvLogger.Fatal(e, "DealServerJobs Fail.");
            }
            // Retries the chat link only while listening, not connected, configured with a port,
            // and past the retry time set on the last failure or disconnect.
            if (_socket != null && _chatSessionID < 0 && _chatServerPort > 0 && GetTime() >= _chatRetryTime)
                ConnectChatServer();
        }

        /// <summary>
        /// The socket stops first so no new frames arrive while players are logged out. The pools
        /// stop before the direct connections close.
        /// </summary>
        public void DestoryInstance()
        {
            if (_socket != null)
            {
                _socket.Stop();
                _socket = null;
            }
            // Players are logged out from a copy of the list, so the loop does not iterate the
            // manager's own collection while PlayerLogout runs. With _socket already null,
            // anything sent during logout is dropped.
            foreach (PlayerInfo player in new ArrayList(PlayerManager.Instance.GetPlayerList().Values))
                PlayerLogout(player, "Server stopped");
            DbAccessPool.StopAll();
            DbAccess.Instance.DisconnectDatabase();
            Singleton<StatDataAccess>.Instance.DisconnectDatabase();
            SvLogger.Info("DestoryInstance Succ.");
        }
        #endregion

        #region 网络
        private void OnSessionConnected(short sessionID)
        {
            SvLogger.Debug("Session Connected : SessionID = {0}, Address = {1}.", sessionID, _socket.GetRemoteAddress(sessionID));
        }

        private void OnSessionDisconnected(short sessionID)
        {
            // The chat link's session is not a player. It is cleared, and a retry is scheduled
            // five seconds later for Update to act on.
            if (sessionID == _chatSessionID)
            {
                SvLogger.Warn("ChatServer Disconnected : SessionID = {0}.", sessionID);
                _chatSessionID = -1;
                _chatRetryTime = GetTime().AddSeconds(5);
                return;
            }
            SvLogger.Debug("Session Disconnected : SessionID = {0}.", sessionID);
            // A session with no player attached needs no further handling.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player != null)
                PlayerLogout(player, "Disconnected");
        }

        /// <summary>
        /// Request ids are distinct across the groups, so the first decoder that knows the id takes
        /// the frame.
        /// </summary>
        private void OnSessionMessage(short sessionID, byte[] message)
        {
            try
            {
                // Frames on the chat link go to the chat handler and never reach the client
                // decoders.
                if (sessionID == _chatSessionID)
                {
                    OnChatServerMessage(message);
                    return;
                }
                // Each Parse returns whether it recognised the request, and order only sets which
                // decoder is tried first. The first fourteen use this class as receiver; the
                // remaining six hand the frame to the named singleton.
                if (FengShenProtocolServer.FengShenRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.LoginRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.MapRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.BuildRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.GeneralRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.MilitaryRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.ArmyRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.MallRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.BourseRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.OperRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.ChatRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.PVPRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (FengShenProtocolServer.PointRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (GmProtocolServer.GmRequest.ReceiveRequest.Parse(this, message, sessionID)) return;
                if (BattleProtocolServer.BattleRequest.ReceiveRequest.Parse(Singleton<FightManager>.Instance, message, sessionID)) return;
                if (GuildProtocolServer.GuildRequest.ReceiveRequest.Parse(Singleton<GuildTable>.Instance, message, sessionID)) return;
                if (MailProtocolServer.MailRequest.ReceiveRequest.Parse(Singleton<Mail>.Instance, message, sessionID)) return;
                if (MiscProtocolServer.MiscRequest.ReceiveRequest.Parse(Singleton<Misc>.Instance, message, sessionID)) return;
                if (QuestProtocolServer.QuestRequest.ReceiveRequest.Parse(Singleton<QuestTable>.Instance, message, sessionID)) return;
                if (ReportProtocolServer.ReportRequest.ReceiveRequest.Parse(Singleton<ReportTable>.Instance, message, sessionID)) return;
                // No decoder took the frame; it is only logged, and the session is left open.
                SvLogger.Warn("Unknown request : SessionID = {0}, Length = {1}.", sessionID, message.Length);
            }
            catch (Exception e)
            {
                // Caught per frame, so a handler's exception does not propagate into
                // SocketServer's message callback.
                SvLogger.Fatal(e, "Request Fail : SessionID = {0}, Length = {1}.", sessionID, message.Length);
            }
        }

        public void SvSendMsg(short sessionID, byte[] msg)
        {
            // Messages are dropped without notice when the socket is not running, after a failed
            // start-up or after DestoryInstance.
            if (_socket != null)
                _socket.Send(sessionID, msg);
        }

        /// <summary>
        /// Narrowed with C#'s default unchecked conversion, so 70000 becomes 4464.
        /// </summary>
        public void SvSendMsg(int sessionID, byte[] msg)
        {
            SvSendMsg((short)sessionID, msg);
        }

        /// <summary>
        /// The same narrowing turns 40000 into -25536.
        /// </summary>
        public void SvSendMsg(ushort sessionID, byte[] msg)
        {
            SvSendMsg((short)sessionID, msg);
        }
        #endregion

        #region 聊天服务器
        /// <summary>
        /// Returns -1 while the chat link is down.
        /// </summary>
        public short GetChatServerSessionID()
        {
            return _chatSessionID;
        }

        private void ConnectChatServer()
        {
            // With no chat port configured there is no link and no retry.
            if (_chatServerPort <= 0)
                return;
            // A negative id from Connect means the attempt failed. The value is stored either way,
            // so a failure leaves it negative and Update's retry check applies.
            _chatSessionID = _socket.Connect(_chatServerAddress, _chatServerPort);
            if (_chatSessionID < 0)
            {
                SvLogger.Warn("ChatServer Connect Fail : {0}:{1}, retry in 5 seconds.", _chatServerAddress, _chatServerPort);
                // Update retries once this time has passed.
                _chatRetryTime = GetTime().AddSeconds(5);
                return;
            }
            SvLogger.Info("ChatServer Connected : {0}:{1}, SessionID = {2}.", _chatServerAddress, _chatServerPort, _chatSessionID);
        }
        #endregion

        #region FengShenRequest
        /// <summary>
        /// The active ping has no reply: it only marks the session active, so the idle-session
        /// check does not close it.
        /// </summary>
        public void OnActivePing(short sessionID)
        {
            PlayerManager.Instance.AddActivePlayer(sessionID);
        }

        public void OnPing(int tick, short sessionID)
        {
            // Echoes the client's tick back unchanged; nothing on the server is updated.
            SvSendMsg(sessionID, FengShenProtocolServer.FengShenCallback.SendCallback.OnPing(tick));
        }
        #endregion
    }
}
