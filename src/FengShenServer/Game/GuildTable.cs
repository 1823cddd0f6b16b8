/*
 * Holds the loaded guilds in memory and handles guild requests: membership and ranks, diplomacy,
 * logs and battle reports, treasury contributions and payouts, guild and member skills, and the
 * Elohim offering and buff system. The static constructor loads the configuration tables once.
 * LoadAllGuild fills guilds and restarts pending skill timers, and LoadUserGuild must put a player
 * into onlineUser before most member actions accept them. Public On* handlers resolve the player
 * from a session id, check rights through Check where needed, call a worker method and answer with
 * FengShenNetwork.SvSendMsg. Workers change memory and queue database writes on DbAccessPool; some
 * apply the memory change only after the write succeeds, through AsyncQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Text;
using ServerUtility;
using FengShenServer;
using GuildProtocolServer;
using GuildCallback = GuildProtocolServer.GuildCallback;

namespace FengShenServer.Game
{
    /// <summary>
    /// A Singleton, so request handlers share one instance. The configuration dictionaries are
    /// static and filled by the static constructor; the guild state (guilds, onlineUser,
    /// makeskilltimer) lives in instance fields of that one instance.
    /// </summary>
    public class GuildTable : Singleton<GuildTable>, GuildProtocolServer.GuildRequest.IReceiveRequest
    {
        /// <summary>
        /// Turns the database configuration lists into lookup tables: Config and LevelUpConfig
        /// keyed by guild level, SkillConfig by skill id, Right grouped by role, GuildElohim
        /// grouped by GuildElohimID. A null list leaves its dictionary empty. In the keyed tables a
        /// repeated key keeps the last row, because the indexer assignment overwrites the earlier
        /// one.
        /// </summary>
        private static void Init()
        {
            List<GuildConfig> config = DbAccess.Instance.LoadGuildConfig();
            List<GuildRight> right = DbAccess.Instance.LoadGuildRight();
            List<GuildSkillConfig> skillconfig = DbAccess.Instance.LoadGuildSkillConfig();
            List<GuildLevelUpConfig> levelupconfig = DbAccess.Instance.LoadGuildLevelUpConfig();
            List<Elohim> eloconfig = DbAccess.Instance.LoadElohim(); 
            List<GuildElohimBuff> guildeloconfig = DbAccess.Instance.LoadElohimBuff(); 
            // Every dictionary is created before any list is read, so later lookups meet an empty
            // table rather than null when the database returned nothing.
            Config = new Dictionary<int, GuildConfig>();
            MemberLevelConfig = new Dictionary<int, Dictionary<int, int>>();
            Right = new Dictionary<int, List<GuildRight>>();
            SkillConfig = new Dictionary<int, GuildSkillConfig>();
            LevelUpConfig = new Dictionary<int, GuildLevelUpConfig>();
            GuildElohim = new Dictionary<int, List<GuildElohimBuff>>();
            if (config != null)
            {
                foreach (GuildConfig item in config)
                {
                    Config[item.Level] = item;
                    // MemberLevelConfig maps a guild level to a cap per rank index: 0 Chairman, 1
                    // ViceChairman, 2 Official, 3 Leader, taken from the same config row. For
                    // example, a row for level 2 with ViceChairman 2 gives MemberLevelConfig[2][1]
                    // = 2. ChangeLevel reads these caps; a rank with no key in the map has no cap.
                    Dictionary<int, int> memlevelcfg = new Dictionary<int, int>();
                    memlevelcfg.Add(0, item.Chairman);
                    memlevelcfg.Add(1, item.ViceChairman);
                    memlevelcfg.Add(2, item.Official);
                    memlevelcfg.Add(3, item.Leader);
                    MemberLevelConfig[item.Level] = memlevelcfg;
                }
            }
            if (right != null)
            {
                foreach (GuildRight item in right)
                {
                    // Rows are grouped by role so Check can ask whether any row for a member's
                    // level grants a given right.
                    if (!Right.ContainsKey(item.Role))
                    {
                        Right[item.Role] = new List<GuildRight>();
                    }
                    Right[item.Role].Add(item);
                }
            }
            if (skillconfig != null)
            {
                foreach (GuildSkillConfig item in skillconfig)
                {
                    SkillConfig[item.SkillId] = item;
                }
            }
            if (levelupconfig != null)
            {
                foreach (GuildLevelUpConfig item in levelupconfig)
                {
                    LevelUpConfig[item.Level] = item;
                }
            }
            if (guildeloconfig != null)
            {
                foreach (GuildElohimBuff item in guildeloconfig)
                {
                    // Several buff rows share one GuildElohimID. Grouping keeps them in load
                    // order, which is the order the buff list is sent in and searched by
                    // OnBuyElohimBuffRq.
                    if (!GuildElohim.ContainsKey(item.GuildElohimID))
                    {
                        GuildElohim[item.GuildElohimID] = new List<GuildElohimBuff>();
                    }
                    GuildElohim[item.GuildElohimID].Add(item);
                }
            }
        }

        /// <summary>
        /// Length cap for a guild's Log list (GuildAddLog) and for the lists trimmed by AdjustList.
        /// When a list has reached it, entries from index MAX - 1 onward are dropped before the new
        /// entry goes in front.
        /// </summary>
        private const int MAX = 5000;
        
        /// <summary>
        /// Age in days at which AdjustList drops report and HR log entries.
        /// </summary>
        private const int DURATIONDAYS = 7;

        /// <summary>
        /// UserJoin multiplies the chairman's LeagueTemple level by this value to get the member
        /// cap, so a level 3 temple allows 30 members.
        /// </summary>
        private const int ItemsPerPage = 10;

        /// <summary>
        /// Gold the creator's current city must hold, and loses once OnGuildCreate gets a 0 from
        /// Create.
        /// </summary>
        private const int CreateGold = 20000;

        /// <summary>
        /// Minimum LeagueTemple level in the creator's current city for OnGuildCreate.
        /// </summary>
        private const int CreateLevel = 2;

        /// <summary>
        /// Minimum LeagueTemple level in the player's current city for OnGuildApply and
        /// OnGuildInviteAccept.
        /// </summary>
        private const int JoinLevel = 1;

        /// <summary>
        /// Role, that is member Level, to its GuildRight rows. Check indexes it directly with a
        /// member's Level.
        /// </summary>
        private static Dictionary<int, List<GuildRight>> Right;

        /// <summary>
        /// Guild level to its GuildConfig row.
        /// </summary>
        private static Dictionary<int, GuildConfig> Config;

        /// <summary>
        /// Guild level to the per-rank member caps built in Init and used by ChangeLevel.
        /// </summary>
        private static Dictionary<int, Dictionary<int, int>> MemberLevelConfig;

        /// <summary>
        /// Skill id to its configuration. GetGuildSkill indexes it directly, so callers must pass
        /// an id that exists.
        /// </summary>
        private static Dictionary<int, GuildSkillConfig> SkillConfig;

        /// <summary>
        /// Guild level to the requirements and costs of reaching that level. LevelUp looks up
        /// current level + 1, and a missing key means the guild is at the top.
        /// </summary>
        private static Dictionary<int, GuildLevelUpConfig> LevelUpConfig;

        /// <summary>
        /// GuildElohimID to its buffs, read by the Elohim info and purchase handlers.
        /// </summary>
        private static Dictionary<int, List<GuildElohimBuff>> GuildElohim;

        /// <summary>
        /// User id to the timer id of that member's running skill make. OnMakeGuildSkill sets the
        /// entry, SkillMakeFinished removes it, and Quit uses it to kill the timer. Timers
        /// restarted by LoadAllGuild are not recorded here.
        /// </summary>
        private Dictionary<int, long> makeskilltimer = new Dictionary<int, long>();

        /// <summary>
        /// Runs Init once before the type is first used, so the configuration tables exist before
        /// any instance method runs.
        /// </summary>
        static GuildTable()
        {
            Init();
        }

        /// <summary>
        /// User id to guild id for players recorded by LoadUserGuild, Create or UserJoin. Most
        /// member actions look the caller up here rather than scanning guilds. They fail with -1,
        /// false or null when the id is absent, so a player must be loaded before acting.
        /// </summary>
        private Dictionary<int, int> onlineUser = new Dictionary<int, int>();

        /// <summary>
        /// Guild id to Guild for every guild loaded or created. A guild whose MemberCount drops to
        /// 0 stays in this dictionary, but GetGuild returns null for it.
        /// </summary>
        internal Dictionary<int, Guild> guilds = new Dictionary<int, Guild>();

        public GuildTable()
        {
        }

        /// <summary>
        /// Loads all guilds at start-up. For each guild it attaches each member's skills from one
        /// per-guild query. It restarts a SkillMakeFinished timer for each member skill still in
        /// Research and a SkillResearchFinished timer for each guild skill in Research, so work
        /// interrupted by a restart still ends at its stored time. It also adds each member's
        /// emperor reputation to the guild's reputation.
        /// </summary>
        public void LoadAllGuild()
        {
            List<int> guildids = DbAccess.Instance.LoadAllGuild();
            if (guildids != null)
            {
                Guild guild;
                List<MemberSkill> msklist, list;
                foreach (int id in guildids)
                {
                    // A guild the database cannot load (null) is skipped and not added to guilds.
                    guild = DbAccess.Instance.LoadGuild(id);
                    if (guild != null)
                    {
                        msklist = DbAccess.Instance.GetGuildMemberSkill(id);
                        foreach (Member member in guild.Members)
                        {
                            // Picks this member's rows out of the per-guild skill list by member
                            // id.
                            list = msklist.FindAll((ms) => ms.MemberId == member.UserId);
                            if (list == null)
                            {
                                list = new List<MemberSkill>();
                            }
                            member.Skills = list;
                            foreach (MemberSkill ms in member.Skills)
                            {
                                if (ms.Status == (int)SkillStatus.Research)
                                {
                                    // The timer carries the MemberSkill itself; SkillMakeFinished
                                    // casts its object argument back to that type.
                                    SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(this.SkillMakeFinished), ms.Finish, ms);
                                }
                            }
                            // Added on top of whatever reputation LoadGuild set, and only for
                            // members whose Emperor is present.
                            if (member.Emperor != null)
                                guild.Reputation += member.Emperor.Reputation;
                        }
                        foreach (GuildSkill gs in guild.Skills)
                        {
                            if (gs.Status == (int)SkillStatus.Research)
                            {
                                SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(this.SkillResearchFinished), gs.FinishTime, gs);
                            }
                        }
                        // Dictionary.Add throws on a repeated key, so the ids from LoadAllGuild
                        // must be distinct.
                        guilds.Add(id, guild);
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback for a guild skill's research. It marks the skill Finish, which
        /// OnMakeGuildSkill and OnGetMemberSkill require before members can make it, and then
        /// queues the status write on the secondary DB queue. o must be the GuildSkill that was
        /// passed to AddTimer.
        /// </summary>
        private void SkillResearchFinished(int times, long elapsed, long timerId, object o)
        {
            GuildSkill gskill = o as GuildSkill;
            gskill.Status = (int)SkillStatus.Finish;
            Action dba = delegate
            {
                DbAccess.Instance.UpdateGuildSkill(gskill.GuildId, gskill.SkillId, gskill.Status, gskill.FinishTime);
            };
            DbAccessPool.SecdDbAccess.Push(dba);
        }

        /// <summary>
        /// Timer callback for a member's skill make. It sets the status back to Prepare so the
        /// member can make the same skill again, and drops the makeskilltimer entry. It then gives
        /// one unit of goods item SkillId: to the live player's bag when online, otherwise through
        /// ReceiptMoreBagGoods. Finally it persists the status.
        /// </summary>
        private void SkillMakeFinished(int times, long elapsed, long timerId, object o)
        {
            MemberSkill mskill = o as MemberSkill;
            mskill.Status = (int)SkillStatus.Prepare;
            makeskilltimer.Remove(mskill.MemberId);
            PlayerInfo player = PlayerManager.Instance.GetPlayer(mskill.MemberId);
            if (player != null)
            {
                player.AsyncReceiptBagGoods(mskill.SkillId, 1, false, (int)EnumReceiptBagGoodsParam.GuildSkill, false);
            }
            else
            {
                ArrayList lstGoodsCount;
                // The offline path takes an 'id=count' string; SkillId 1201 would give '1201=1'.
                PlayerInfo.ReceiptMoreBagGoods(mskill.MemberId, string.Format("{0}={1}", mskill.SkillId, 1), false, (int)EnumReceiptBagGoodsParam.GuildSkill, out lstGoodsCount);
            }
            Action dba = delegate
            {
                DbAccess.Instance.UpdateMemberSkill(mskill.GuildId, mskill.MemberId, mskill.SkillId, mskill.Status, mskill.Finish);
            };
            DbAccessPool.SecdDbAccess.Push(dba);
        }

        /// <summary>
        /// Returns the guild with this id, or null when the id is unknown or the guild's
        /// MemberCount is 0. An emptied guild is therefore hidden from callers that use this
        /// method, such as AddGuildHRLog, GetMember and GetGuildReputation.
        /// </summary>
        public Guild GetGuild(int guildid)
        {
            Guild guild = null;
            if (!guilds.TryGetValue(guildid, out guild))
            {
                return null;
            }
            if (guild.MemberCount == 0)
                return null;
            return guild;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. The first guild with that name decides the
        /// result, so if that guild is empty the method returns null without looking further.
        /// </summary>
        public Guild GetGuild(string name)
        {
            foreach (Guild guild in guilds.Values)
            {
                if (guild.Name == name)
                {
                    if (guild.MemberCount == 0)
                        return null;
                    return guild;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans every guild's member list and returns the id of the first guild that contains the
        /// user, or 0 when none does. HasGuild, GetUserGuild and GetMember rely on 0 meaning no
        /// guild. The cost grows with the total number of members across all guilds.
        /// </summary>
        public int GetGuildId(int userid)
        {
            foreach (Guild guild in guilds.Values)
            {
                if (guild.Members.Exists((m) => m.UserId == userid))
                    return guild.Id;
            }
            return 0;
        }

        /// <summary>
        /// True only when all of these hold: the user is in onlineUser, that guild is loaded, the
        /// user is still a member, and a GuildRight row for the member's Level carries the
        /// requested right. The member's Level is used as a key into Right, so every level a member
        /// can hold needs rows loaded.
        /// </summary>
        public bool Check(int userid, int right)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return false;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return false;
            }
            Guild g = guilds[onlineUser[userid]];
            Member m = g.Members.Find((mem) => mem.UserId == userid);
            if (m == null || m.UserId != userid)
                return false;
            return Right[m.Level].Exists((r) => r.Right == right);
        }

        /// <summary>
        /// Adds userid to guildid at the given rank. Returns null with ret 1 if the user already
        /// belongs to a guild. Returns null with ret 6 if no city of the chairman has a
        /// LeagueTemple whose level times ItemsPerPage exceeds MemberCount. Otherwise it sets the
        /// emperor's League and position, clears the user's invites and applications everywhere,
        /// queues the DB writes, logs, and returns the new Member with ret 0. guildid must already
        /// be in guilds.
        /// </summary>
        private Member UserJoin(int userid, int guildid, GuildLevel level, out int ret)
        {
            ret = 0;
            if (GetGuildId(userid) != 0)
            {
                ret = 1;
                return null;
            }
            EmperorInfo emp;
            emp = Misc.Instance.GetEmperor(guilds[guildid].Chairman);
            bool flag = false;
            // One qualifying city is enough. For example, a level 2 temple gives 20, so the join
            // passes while MemberCount is 19 or less.
            foreach (PlayerCityInfo cityinfo in emp.CityList.Values)
            {
                CityManageBuildInfo buildInfo = cityinfo.GetManageBuild(EnumNamed.LeagueTemple);
                if (buildInfo != null && buildInfo.Level * ItemsPerPage > guilds[guildid].MemberCount)
                {
                    flag = true;
                    break;
                }

            }
            if (!flag)
            {
                ret = 6;
                return null;
            }
            emp = EmperorManager.Instance.GetEmperor(userid);
            if (emp != null)
            {
                emp.League = guilds[guildid].Name;
                // Translates the guild rank into the emperor's league position, which is also what
                // SaveEmperorGuild stores below.
                switch (level)
                {
                    case GuildLevel.GuildLevel_Chairman:
                        emp.LeagueOfficialPos = EnumLeagueOfficialPos.President;
                        break;
                    case GuildLevel.GuildLevel_Leader:
                        emp.LeagueOfficialPos = EnumLeagueOfficialPos.Nazir;
                        break;
                    case GuildLevel.GuildLevel_Member:
                        emp.LeagueOfficialPos = EnumLeagueOfficialPos.Member;
                        break;
                    case GuildLevel.GuildLevel_Official:
                        emp.LeagueOfficialPos = EnumLeagueOfficialPos.Elder;
                        break;
                    case GuildLevel.GuildLevel_ViceChairman:
                        emp.LeagueOfficialPos = EnumLeagueOfficialPos.VicePresident;
                        break;
                }
            }
            // The delegate runs later on the main DB queue and reads guilds[guildid].Name at that
            // moment, not at the time of the join.
            Action dba = delegate
            {
                DbAccess.Instance.GuildAddMember(guildid, userid, (int)level);
                DbAccess.Instance.GuildClearInvite(userid);
                DbAccess.Instance.GuildClearAudit(userid);
                DbAccess.Instance.SaveEmperorGuild(userid, guilds[guildid].Name, (int)emp.LeagueOfficialPos);
                DbAccess.Instance.ContentionGuildAddLog(userid, guildid, guilds[guildid].Name);
            };
            DbAccessPool.MainDbAccess.Push(dba);
            // Drops the user's pending invites and applications from every guild in memory,
            // matching the GuildClearInvite and GuildClearAudit writes queued above.
            foreach (Guild g in guilds.Values)
            {
                g.Invites.RemoveAll((it) => it.UserId == userid);
                g.Audits.RemoveAll((ai) => ai.UserId == userid);
            }
            // The new member starts with empty contribution, history and skill objects;
            // Contribute, Quit and the skill handlers use them without null checks.
            Member m = new Member();
            m.GuildId = guildid;
            m.Level = (int)level;
            m.UserId = userid;
            m.Contributor = new GuildContributor();
            m.ContributorHistory = new List<Game.GuildContributorHistory>();
            m.Skills = new List<MemberSkill>();
            // An existing onlineUser entry is left unchanged; only a missing one is added.
            if (!onlineUser.ContainsKey(userid))
            {
                onlineUser[userid] = guildid;
            }
            AddGuildHRLog(guildid, string.Format(ResourceManager.GetString("Join"), emp.EmperorName));
            guilds[guildid].Members.Add(m);
            OperateManager.Instance.AddOperate(userid, "JoinGuild", "", guildid.ToString());
            return m;
        }

        /// <summary>
        /// Called when a player comes online. It records the player's guild in onlineUser so Check
        /// and the member actions can find it. It does nothing if the player is already recorded or
        /// belongs to no loaded guild.
        /// </summary>
        public void LoadUserGuild(PlayerInfo player)
        {
            int userid = player.UserID;
            if (onlineUser.ContainsKey(userid))
            {
                return;
            }
            int guildid = GetGuildId(userid);
            if (guildid <= 0) return;
            if (guilds.ContainsKey(guildid))
            {
                onlineUser[userid] = guildid;
            }
        }

        /// <summary>
        /// Forgets the player's onlineUser entry when they go offline; their membership in guilds
        /// is untouched.
        /// </summary>
        public void DisposeUserGuild(int userid)
        {
            int guildid = 0;
            if (onlineUser.ContainsKey(userid))
            {
                onlineUser.Remove(userid);
            }
            if (guildid > 0)
            {
                if (!onlineUser.ContainsValue(guildid))
                {
                    guilds.Remove(guildid);
                }
            }
        }

        public bool HasGuild(int userid)
        {
            return GetGuildId(userid) != 0;
        }

        /// <summary>
        /// Returns 1 if the user already has a guild and 5 if a loaded guild already uses the name.
        /// Otherwise it queues the DB insert and returns 0 at once. When GuildCreate returns a
        /// guild, an AsyncQueue job creates its lists, adds it to guilds and onlineUser, and runs
        /// UserJoin as Chairman. So 0 means queued: the guild appears later, and a failed insert is
        /// not reported.
        /// </summary>
        public int Create(int userid, string name, int faction, string guilderQQ)
        {
            if (HasGuild(userid)) return 1;
            foreach (Guild guild in guilds.Values)
            {
                if (guild.Name == name) return 5;
            }
            Action dba = delegate
            {
                Guild g = DbAccess.Instance.GuildCreate(userid, name, faction, guilderQQ);
                if (g != null)
                {
                    AsyncQueue.Instance.AddJob(delegate(object content)
                    {
                        // Most later code adds to or searches these lists without a null check, so
                        // each list is created before the guild becomes visible in guilds.
                        g.Friends = new List<GuildLite>();
                        g.Neutrals = new List<GuildLite>();
                        g.Enemies = new List<GuildLite>();
                        g.Members = new List<Member>();
                        g.Log = new List<GuildLog>();
                        g.Audits = new List<AuditItem>();
                        g.Invites = new List<InviteItem>();
                        g.Reports = new List<GuildReport>();
                        g.HRLog = new List<GuildHRLog>();
                        g.Asset = new GuildAsset();
                        // ProfitTime starts at creation, so Profit refuses any payout during the
                        // guild's first 30 days.
                        g.Asset.ProfitTime = System.DateTime.Now;
                        g.IncomeManifest = new List<GuildManifest>();
                        g.PayoutManifest = new List<GuildManifest>();
                        g.Skills = new List<GuildSkill>();
                        guilds.Add(g.Id, g);
                        if (!onlineUser.ContainsKey(userid))
                        {
                            onlineUser[userid] = g.Id;
                        }
                        int ret;
                        // UserJoin's ret is ignored here; the creator is already in onlineUser, so
                        // its onlineUser step changes nothing.
                        UserJoin(userid, g.Id, GuildLevel.GuildLevel_Chairman, out ret);
                    }, null);
                }

            };
            DbAccessPool.MainDbAccess.Push(dba);
            return 0;

        }

        /// <summary>
        /// Changes the faction of a guild GetGuild can see and returns false otherwise. The Elohim
        /// is not checked here; CheckElohimIDvalidity corrects it the next time OnGetGuilEloHimInfo
        /// runs.
        /// </summary>
        public bool ChangeFaction(int guildid, int faction)
        {
            Guild g = GetGuild(guildid);
            if (g == null) return false;
            g.Faction = faction;
            Action dba = delegate { DbAccess.Instance.UpdateFaction(guildid, faction); };
            DbAccessPool.SecdDbAccess.Push(dba);
            return true;
        }

        /// <summary>
        /// Returns the user's guild found by a member scan, or null when the user is in no guild.
        /// Unlike GetGuild, it does not filter out empty guilds, and unlike GetMemberList it does
        /// not need an onlineUser entry.
        /// </summary>
        public Guild GetUserGuild(int userid)
        {
            if (!HasGuild(userid)) return null;
            int guildid = GetGuildId(userid);
            if (guildid <= 0) return null;
            return guilds[guildid];
        }

        /// <summary>
        /// The caller's guild's diplomacy log, newest first, or null when the caller is not in
        /// onlineUser. guilds must hold the recorded guild id.
        /// </summary>
        public List<GuildLog> GetUserGuildLog(int userid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return null;
            }
            int guildid = onlineUser[userid];
            return guilds[guildid].Log;
        }

        /// <summary>
        /// Codes: 1 the target already has a guild, -1 the caller is not in onlineUser, 3 this
        /// guild has already invited the target, 0 queued. The InviteItem is added to the guild's
        /// Invites only after GuildInvite returns true, through an AsyncQueue job.
        /// </summary>
        public int Invite(int userid, int targetid)
        {
            if (HasGuild(targetid))
            {
                return 1;
            }
            if (!onlineUser.ContainsKey(userid))
            {
                return -1;
            }
            int guildid = onlineUser[userid];
            if (guilds[guildid].Invites.Exists((item) => item.UserId == targetid))
                return 3;
            Action dba = delegate
            {
                bool ret = DbAccess.Instance.GuildInvite(guildid, targetid, userid);
                if (ret)
                {
                    AsyncQueue.Instance.AddJob(delegate
                    {
                        InviteItem item = new InviteItem();
                        item.GuildId = guildid;
                        item.UserId = targetid;
                        item.InviteId = userid;
                        item.InviteTime = DateTime.Now;
                        guilds[guildid].Invites.Add(item);
                    }, null);
                }
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return 0;
        }

        /// <summary>
        /// The invites sent by the caller's guild, as the guild's own list, or null when the caller
        /// is not in onlineUser.
        /// </summary>
        public List<InviteItem> GetInviteList(int userid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return null;
            }
            int guildid = onlineUser[userid];
            return guilds[guildid].Invites;
        }

        /// <summary>
        /// Collects the invites addressed to this user from every guild. The result is a new list,
        /// never null, and empty when there are none.
        /// </summary>
        public List<InviteItem> GetUserInviteList(int userid)
        {
            List<InviteItem> ret = new List<InviteItem>();
            foreach (Guild guild in guilds.Values)
            {
                ret.AddRange(guild.Invites.FindAll((item) => item.UserId == userid));
            }
            return ret;
        }

        /// <summary>
        /// Withdraws the caller's guild invite to targetid. Memory changes only after the DB
        /// removal succeeds. The method returns true as soon as the removal is queued, so false
        /// means only that the caller is not in onlineUser.
        /// </summary>
        public bool Cancel(int userid, int targetid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return false;
            }
            int guildid = onlineUser[userid];
            Action dba = delegate
            {
                bool ret = DbAccess.Instance.GuildInviteRemove(guildid, targetid);
                if (ret)
                {
                    AsyncQueue.Instance.AddJob(delegate
                    {
                        guilds[guildid].Invites.RemoveAll((item) => item.UserId == targetid);
                    }, null);
                }
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return true;
        }

        /// <summary>
        /// Codes: 1 the user already has a guild, -1 the guild is unknown or empty, 2 no invite
        /// from that guild, 0 queued. After the DB removal succeeds, the user's invites are dropped
        /// from every guild and UserJoin adds them as Member. A UserJoin failure at that point,
        /// such as the capacity code 6, is not reported to the client.
        /// </summary>
        public int InviteAccept(int userid, int guildid)
        {
            if (HasGuild(userid)) return 1;
            Guild guild = GetGuild(guildid);
            if (guild == null) return -1;
            if (!guild.Invites.Exists((item) => item.UserId == userid))
            {
                return 2;
            }
            Action dba = delegate
            {
                bool ret = DbAccess.Instance.GuildInviteRemove(guildid, userid);
                if (ret)
                {
                    AsyncQueue.Instance.AddJob(delegate
                    {
                        foreach (Guild g in guilds.Values)
                        {
                            g.Invites.RemoveAll((item) => item.UserId == userid);
                        }
                        int ret2;
                        UserJoin(userid, guildid, GuildLevel.GuildLevel_Member, out ret2);
                    }, null);
                }
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return 0;
        }

        /// <summary>
        /// Drops this guild's invite to the user in memory right away and queues the DB removal.
        /// Returns false only when the guild id is unknown.
        /// </summary>
        public bool InviteReject(int userid, int guildid)
        {
            if (!guilds.ContainsKey(guildid)) return false;
            guilds[guildid].Invites.RemoveAll((item) => item.UserId == userid);
            Action dba = delegate
            {
                DbAccess.Instance.GuildInviteRemove(guildid, userid);
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return true;
        }

        /// <summary>
        /// Returns the caller's guild's pending applications after pruning any applicant who has
        /// since joined some guild. Each pruned applicant is removed in memory and gets a queued DB
        /// delete. The list returned is the guild's own list, not a copy.
        /// </summary>
        public List<AuditItem> GetAuditList(int userid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return null;
            }
            int guildid = onlineUser[userid];
            List<AuditItem> list = guilds[guildid].Audits;
            if (list != null)
            {
                list.RemoveAll((item) =>
                {
                    int tmpguildid = GetGuildId(item.UserId);
                    if (tmpguildid != 0)
                    {
                        Action dba = delegate
                        {
                            DbAccess.Instance.GuildAuditRemove(guildid, item.UserId);
                        };
                        DbAccessPool.MainDbAccess.Push(dba);
                        return true;
                    }
                    return false;
                });
            }
            return list;
        }

        /// <summary>
        /// Codes: 1 the user already has a guild, -1 the guild is unknown or empty, 3 the user has
        /// a pending application to any guild, 0 queued. The AuditItem appears, and
        /// GuildApplyResult(0) reaches the applicant, only after GuildAuditApply succeeds.
        /// OnGuildApply sends only non-zero codes, so the success message comes from here.
        /// </summary>
        public int Apply(int userid, int guildid)
        {
            if (HasGuild(userid)) return 1;
            if (GetGuild(guildid) == null) return -1;
            foreach (Guild guild in guilds.Values)
            {
                if (guild.Audits.Exists((item) => item.UserId == userid))
                    return 3;
            }
            Action dba = delegate
            {
                bool ret = DbAccess.Instance.GuildAuditApply(userid, guildid);
                if (ret)
                {
                    AsyncQueue.Instance.AddJob(delegate
                    {
                        AuditItem item = new AuditItem();
                        item.CreateTime = DateTime.Now;
                        item.UserId = userid;
                        guilds[guildid].Audits.Add(item);

                        // The applicant may have gone offline while the write was queued, so both
                        // the player and a valid SessionID are checked before sending.
                        PlayerInfo player = PlayerManager.Instance.GetPlayer(userid);
                        if (player != null && player.SessionID >= 0)
                        {
                            FengShenNetwork.Instance.SvSendMsg(player.SessionID,GuildProtocolServer.GuildCallback.SendCallback.GuildApplyResult(0));
                        }

                    }, null);
                }
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return 0;
        }

        /// <summary>
        /// Codes: 1 the target already has a guild, -1 the caller is not in onlineUser, 2 no
        /// application from the target, otherwise UserJoin's ret. The application is removed in
        /// memory and in the DB before UserJoin runs, so a UserJoin failure such as 6 still
        /// consumes it. On success the new member receives a report built from the ApplyContent
        /// resource.
        /// </summary>
        public int Accept(int userid, int targetid)
        {
            if (HasGuild(targetid)) return 1;
            if (!onlineUser.ContainsKey(userid))
            {
                return -1;
            }
            int guildid = onlineUser[userid];
            if (!guilds[guildid].Audits.Exists((item) => item.UserId == targetid))
            {
                return 2;
            }
            Action dba = delegate { DbAccess.Instance.GuildAuditRemove(guildid, targetid); };
            DbAccessPool.MainDbAccess.Push(dba);
            guilds[guildid].Audits.RemoveAll((item) => item.UserId == targetid);
            int ret;
            Member m = UserJoin(targetid, guildid, GuildLevel.GuildLevel_Member, out ret);
            if (m != null)
            {
                ReportTable.Instance.AddReport(targetid, "3", ResourceManager.GetString("ApplyTitle"), string.Empty, string.Empty, string.Empty, string.Empty, string.Format("<Report>{0}</Report>", string.Format(ResourceManager.GetString("ApplyContent"), guilds[guildid].Name)));
            }
            else
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// Drops the target's application to the caller's guild in memory and queues the DB delete.
        /// Returns false only when the caller is not in onlineUser.
        /// </summary>
        public bool Reject(int userid, int targetid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return false;
            }
            int guildid = onlineUser[userid];
            guilds[guildid].Audits.RemoveAll((item) => item.UserId == targetid);
            Action dba = delegate { DbAccess.Instance.GuildAuditRemove(guildid, targetid); };
            DbAccessPool.MainDbAccess.Push(dba);
            return true;
        }

        /// <summary>
        /// The caller's guild's member list itself, not a copy. OnGuildMemberListView sorts it in
        /// place, so its order can change between calls.
        /// </summary>
        public List<Member> GetMemberList(int userid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return null;
            }
            int guildid = onlineUser[userid];
            if (guilds.ContainsKey(guildid))
            {
                return guilds[guildid].Members;
            }
            return null;
        }

        /// <summary>
        /// Like GetMemberList, but by guild id and without an onlineUser entry; empty guilds are
        /// included.
        /// </summary>
        public List<Member> GetMemberListByGuildID(int guildid)
        {
            if (guilds.ContainsKey(guildid))
            {
                return guilds[guildid].Members;
            }
            return null;
        }

        /// <summary>
        /// Returns the user ids of all members of the caller's guild, whether they are online or
        /// not. Returns null when the caller is not in onlineUser or the guild is not loaded.
        /// </summary>
        public List<int> GetOnlineUser(int userid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return null;
            }
            int guildid = onlineUser[userid];
            if (guilds.ContainsKey(guildid))
            {
                return guilds[guildid].Members.ConvertAll<int>(m => m.UserId);
            }
            return null;
        }

        /// <summary>
        /// Sets targetid's rank in the caller's guild; lower numbers are higher ranks, with 0 the
        /// Chairman. Raising to Chairman is refused, because GiveChairman does that. The caller
        /// must rank strictly above both the new level and the target's current level, and the
        /// target cannot be the Chairman. The caps in MemberLevelConfig for the guild's level are
        /// checked against the counts after the move.
        /// </summary>
        public bool ChangeLevel(int userid, int targetid, GuildProtocolServer.GuildLevel level)
        {
            if (level == GuildLevel.GuildLevel_Chairman) return false;
            if (!onlineUser.ContainsKey(userid))
            {
                return false;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return false;
            }
            Guild g = guilds[onlineUser[userid]];
            Dictionary<int, int> levelconfig;
            // A guild level with no config row blocks every rank change.
            if (!MemberLevelConfig.TryGetValue(g.Level, out levelconfig))
            {
                return false;
            }
            Member mo = g.Members.Find((m) => { return m.UserId == userid; });
            if (mo == null) return false;
            if (!(mo.Level < (int)level))
            {
                return false;
            }
            Member mt = g.Members.Find((m) => m.UserId == targetid);
            if (mt == null) return false;
            if (mt.UserId == targetid)
            {
                int olevel = mt.Level;
                int tlevel = (int)level;
                if (mt.Level == 0) return false;
                if (!(mt.Level > mo.Level)) return false;
                // The counts are taken before the move and then adjusted: the old rank loses one
                // and the new rank gains one. For example, with a ViceChairman cap of 2 and two
                // ViceChairmen already, levelcount becomes 3, which is above 2, so the method
                // returns false.
                int currcount = g.Members.FindAll((m) => m.Level == olevel).Count;
                int levelcount = g.Members.FindAll((m) => m.Level == tlevel).Count;
                currcount--;
                levelcount++;
                if (levelconfig.ContainsKey(olevel) && (levelconfig[olevel] < currcount))
                    return false;
                if (levelconfig.ContainsKey(tlevel) && (levelconfig[tlevel] < levelcount))
                    return false;
                mt.Level = (int)level;
                EnumLeagueOfficialPos newpos = EnumLeagueOfficialPos.None;
                string title = string.Empty;
                // Maps the new rank to the emperor position and to the title used in the HR log
                // line.
                switch (level)
                {
                    case GuildLevel.GuildLevel_Member:
                        newpos = EnumLeagueOfficialPos.Member;
                        title = ResourceManager.GetString("Member");
                        break;
                    case GuildLevel.GuildLevel_Leader:
                        newpos = EnumLeagueOfficialPos.Elder;
                        title = ResourceManager.GetString("Leader");
                        break;
                    case GuildLevel.GuildLevel_Official:
                        newpos = EnumLeagueOfficialPos.Nazir;
                        title = ResourceManager.GetString("Official");
                        break;
                    case GuildLevel.GuildLevel_ViceChairman:
                        newpos = EnumLeagueOfficialPos.VicePresident;
                        title = ResourceManager.GetString("ViceChairman");
                        break;
                    case GuildLevel.GuildLevel_Chairman:
                        newpos = EnumLeagueOfficialPos.President;
                        title = ResourceManager.GetString("Chairman");
                        break;
                }
                EmperorInfo emp = EmperorManager.Instance.GetEmperor(targetid);
                if (emp != null)
                {
                    emp.LeagueOfficialPos = newpos;
                }
                // An exception while building the log line, such as a missing emperor, is
                // swallowed so the rank change below is still saved.
                try
                {
                    AddGuildHRLog(g.Id, string.Format(ResourceManager.GetString("ChangeLevel"), EmperorManager.Instance.GetEmperor(userid).EmperorName, emp.EmperorName, title));
                }
                catch
                {
                }
                Action dba = delegate
                {
                    DbAccess.Instance.GuildChangeLevel(g.Id, targetid, (int)level);
                    DbAccess.Instance.SaveEmperorGuild(targetid, g.Name, (int)newpos);
                };
                DbAccessPool.MainDbAccess.Push(dba);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hands the chair to targetid. Both the caller and the target must be members of the
        /// caller's guild, so passing one's own id finds only one member and returns 2. The old
        /// chairman becomes a plain Member and the target becomes Chairman, in memory and through
        /// five queued writes. Rights and point-fight rules are checked by OnGuildGiveChairman
        /// before this runs.
        /// </summary>
        public int GiveChairman(int userid, int targetid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return -1;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return 2;
            }
            Guild g = guilds[onlineUser[userid]];
            List<Member> list = g.Members.FindAll((m) => { return m.UserId == targetid || m.UserId == userid; });
            if (list.Count != 2) return 2;
            g.Chairman = targetid;
            Member oldc = null, newc = null;
            list.ForEach(m =>
            {
                if (m.UserId == userid) oldc = m;
                if (m.UserId == targetid) newc = m;
            });
            oldc.Level = (int)GuildLevel.GuildLevel_Member;
            newc.Level = (int)GuildLevel.GuildLevel_Chairman;
            EmperorInfo oldE = EmperorManager.Instance.GetEmperor(oldc.UserId);
            EmperorInfo newE = EmperorManager.Instance.GetEmperor(newc.UserId);
            if (oldE != null)
            {
                oldE.LeagueOfficialPos = EnumLeagueOfficialPos.Member;
            }
            if (newE != null)
            {
                newE.LeagueOfficialPos = EnumLeagueOfficialPos.President;
            }
            Action dba = delegate
            {
                DbAccess.Instance.GuildChangeChairman(g.Id, targetid);
                DbAccess.Instance.GuildChangeLevel(g.Id, oldc.UserId, oldc.Level);
                DbAccess.Instance.GuildChangeLevel(g.Id, newc.UserId, newc.Level);
                DbAccess.Instance.SaveEmperorGuild(oldc.UserId, g.Name, (int)EnumLeagueOfficialPos.Member);
                DbAccess.Instance.SaveEmperorGuild(newc.UserId, g.Name, (int)EnumLeagueOfficialPos.President);
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return 0;
        }

        /// <summary>
        /// Lets the caller step down from an office to Member. Codes: -1 not in onlineUser; 1 guild
        /// not loaded, caller not found, or caller already a Member; 2 the caller is the chairman,
        /// who must hand over first; 0 done.
        /// </summary>
        public int Revoke(int userid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return -1;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return 1;
            }
            Guild g = guilds[onlineUser[userid]];
            if (g.Chairman == userid) return 2;
            Member m = g.Members.Find((mem) => { return mem.UserId == userid; });
            if (m == null || m.Level == (int)GuildLevel.GuildLevel_Member) return 1;
            m.Level = (int)GuildLevel.GuildLevel_Member;
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(userid);
            if (emp != null)
            {
                emp.LeagueOfficialPos = EnumLeagueOfficialPos.Member;
            }
            Action dba = delegate
            {
                DbAccess.Instance.GuildChangeLevel(g.Id, userid, (int)GuildLevel.GuildLevel_Member);
                DbAccess.Instance.SaveEmperorGuild(userid, g.Name, (int)EnumLeagueOfficialPos.Member);
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return 0;
        }

        /// <summary>
        /// Repatriates, through RepatriateArmy, the armies ArmyManager lists as stationed by the
        /// player in the league and by the league with the player. Quit and Fire call it before
        /// removing a member.
        /// </summary>
        public void ClearArmy(int userid)
        {
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(userid);
            if (emp == null) return;
            ArrayList al = ArmyManager.Instance.GetArmyListResidenceInLeagueFromPlayer(emp);
            foreach (ArmyInfo ai in al)
            {
                FengShenNetwork.Instance.RepatriateArmy(ai.City, ai.TargetPos, ai);
            }
            ArrayList al2 = ArmyManager.Instance.GetArmyListResidenceInPlayerFromLeague(emp);
            foreach (ArmyInfo ai in al2)
            {
                FengShenNetwork.Instance.RepatriateArmy(ai.City, ai.TargetPos, ai);
            }
        }

        /// <summary>
        /// Same as ClearArmy but for stationings between the player and friend leagues;
        /// RemoveRelation calls it when a friendship ends.
        /// </summary>
        public void ClearArmy2(int userid)
        {
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(userid);
            if (emp == null) return;
            ArrayList al = ArmyManager.Instance.GetArmyListResidenceInFriendLeagueFromPlayer(emp);
            foreach (ArmyInfo ai in al)
            {
                FengShenNetwork.Instance.RepatriateArmy(ai.City, ai.TargetPos, ai);
            }
            ArrayList al2 = ArmyManager.Instance.GetArmyListResidenceInPlayerFromFriendLeague(emp);
            foreach (ArmyInfo ai in al2)
            {
                FengShenNetwork.Instance.RepatriateArmy(ai.City, ai.TargetPos, ai);
            }
        }

        /// <summary>
        /// Codes: -1 not in onlineUser; 1 guild or member not found; 2 chairman while others
        /// remain; 3 an officer, who must Revoke first; 0 left. Leaving cancels a running make,
        /// resets researching member skills, repatriates armies, removes the member and clears the
        /// emperor's League. When the chairman leaves as the last member, the guild's diplomacy,
        /// invites and applications are cleared here and in every other guild. The empty guild
        /// stays in guilds.
        /// </summary>
        public int Quit(int userid)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return -1;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return 1;
            }
            Guild g = guilds[onlineUser[userid]];
            if (g.Members.Count > 1 && g.Chairman == userid) return 2;
            Member m = g.Members.Find((mem) => { return mem.UserId == userid; });
            if (m == null) return 1;
            if (m.Level != (int)GuildLevel.GuildLevel_Member && m.Level != (int)GuildLevel.GuildLevel_Chairman) return 3;
            m.ContributorHistory.Clear();
            // Only makes started this session are in makeskilltimer. Killing the timer stops
            // SkillMakeFinished from delivering the item after the member has left.
            if (makeskilltimer.ContainsKey(userid))
            {
                SortedParamTimer.GetInstance().KillTimer(makeskilltimer[userid]);
                makeskilltimer.Remove(userid);
            }
            // Each researching member skill returns to Prepare with Finish = MaxValue, and the
            // member's skill rows are deleted by member id.
            foreach (MemberSkill ms in m.Skills)
            {
                if (ms.Status == (int)SkillStatus.Research)
                {
                    ms.Status = (int)SkillStatus.Prepare;
                    ms.Finish = DateTime.MaxValue;
                    Action dbai = delegate { DbAccess.Instance.DeleteMemberSkill(ms.MemberId); };
                    DbAccessPool.SecdDbAccess.Push(dbai);
                }
            }
            ClearArmy(userid);
            g.Members.RemoveAll((mem) => { return mem.UserId == userid; });
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(userid);
            if (emp != null)
            {
                emp.League = string.Empty;
                emp.LeagueOfficialPos = EnumLeagueOfficialPos.None;
            }
            AddGuildHRLog(g.Id, string.Format(ResourceManager.GetString("Quit"), emp.EmperorName));
            // g.Chairman still names the leaver here only in the last-member case, because the
            // check above rejects a chairman who has other members.
            if (g.Chairman == userid)
            {
                // Every other guild loses the invites this user sent, the applications this user
                // made, and any diplomatic entry naming this guild.
                foreach (Guild g2 in guilds.Values)
                {
                    g2.Invites.RemoveAll((it) => it.InviteId == userid);
                    g2.Audits.RemoveAll((ai) => ai.UserId == userid);
                    g2.Friends.RemoveAll((glite) => glite.Id == g.Id);
                    g2.Neutrals.RemoveAll((glite) => glite.Id == g.Id);
                    g2.Enemies.RemoveAll((glite) => glite.Id == g.Id);
                }
                g.Friends.Clear();
                g.Neutrals.Clear();
                g.Enemies.Clear();
                g.Audits.Clear();
                g.Invites.Clear();
                Action dba = delegate
                {
                    DbAccess.Instance.GuildClearGuildInvite(g.Id);
                    DbAccess.Instance.GuildClearGuildAudit(g.Id);
                    DbAccess.Instance.GuildClearDiplomatism(g.Id);
                };
                DbAccessPool.MainDbAccess.Push(dba);
            }
            Action dba2 = delegate
            {
                DbAccess.Instance.GuildQuit(g.Id, userid);
                DbAccess.Instance.SaveEmperorGuild(userid, string.Empty, (int)EnumLeagueOfficialPos.None);
                DbAccess.Instance.ClearMember(g.Id, userid);
            };
            DbAccessPool.MainDbAccess.Push(dba2);
            // The onlineUser entry is removed last because the lookups above depend on it.
            onlineUser.Remove(userid);
            return 0;

        }

        /// <summary>
        /// userid is the member being removed and opid the operator; OnGuildFire passes them in
        /// that order. Codes: 3 not in the same guild; 4 the target's Level is not greater than the
        /// operator's, meaning the operator does not rank above; 0 done. The method removes the
        /// member, their manifest entries and their onlineUser entry, repatriates their armies and
        /// clears the emperor's League. It then logs, queues the DB writes and sends the member a
        /// report.
        /// </summary>
        public int Fire(int userid, int opid)
        {
            int guildid = GetGuildId(userid);
            int opguildid = GetGuildId(opid);
            if (guildid != opguildid) return 3;
            if (GetMember(userid).Level <= GetMember(opid).Level)
            {
                return 4;
            }
            ClearArmy(userid);
            string gname = string.Empty;
            if (guilds.ContainsKey(guildid))
            {
                Guild g = guilds[guildid];
                g.Members.RemoveAll((m) => { return m.UserId == userid; });
                g.IncomeManifest.RemoveAll((m) => m.UserId == userid);
                g.PayoutManifest.RemoveAll((m) => m.UserId == userid);
                gname = guilds[guildid].Name;
            }
            if (onlineUser.ContainsKey(userid))
            {
                onlineUser.Remove(userid);
            }
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(userid);
            if (emp != null)
            {
                emp.League = string.Empty;
                emp.LeagueOfficialPos = EnumLeagueOfficialPos.None;
            }
            try
            {
                AddGuildHRLog(guildid, string.Format(ResourceManager.GetString("Fire"), EmperorManager.Instance.GetEmperor(opid).EmperorName, emp.EmperorName));
            }
            catch
            { 
            }
            Action dba = delegate
            {
                DbAccess.Instance.GuildQuit(guildid, userid);
                DbAccess.Instance.SaveEmperorGuild(userid, string.Empty, (int)EnumLeagueOfficialPos.None);
                DbAccess.Instance.ClearMember(guildid, userid);
            };
            DbAccessPool.MainDbAccess.Push(dba);
            ReportTable.Instance.AddReport(userid, "3", ResourceManager.GetString("GuildReportTitle"), string.Empty, string.Empty, string.Empty, string.Empty, string.Format("<Report>{0}</Report>", string.Format(ResourceManager.GetString("FireContent"), gname, EmperorManager.Instance.GetEmperor(opid).EmperorName)));
            return 0;
        }

        /// <summary>
        /// Updates the name, brief and bulletin of the caller's guild. A new name is rejected if it
        /// contains a dirty word or any loaded guild already uses it. The League of each member
        /// whose emperor is found is then rewritten and saved, because GetGuild(string) callers
        /// look guilds up by that string. Memory keeps the brief and bulletin as passed; the copies
        /// written to the DB are filtered when the filter is active.
        /// </summary>
        public bool ModifyInfo(int userid, string name, string brief, string bulletin)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return false;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return false;
            }
            Guild g = guilds[onlineUser[userid]];
            if (g.Name != name)
            {
                if (DirtyWordsManager.Instance.CheckDirtyWord(name)) return false;
                foreach (Guild guild in guilds.Values)
                {
                    if (guild.Name == name) return false;
                }
                foreach (Member m in g.Members)
                {
                    EmperorInfo emp = EmperorManager.Instance.GetEmperor(m.UserId);
                    if (emp == null) continue;
                    emp.League = name;
                    Action dbm = delegate { DbAccess.Instance.SaveEmperorGuild(emp.UserID, name, (int)emp.LeagueOfficialPos); };
                    DbAccessPool.MainDbAccess.Push(dbm);
                }
            }
            g.Name = name;
            g.Brief = brief;
            g.Bulletin = bulletin;
            if (!DirtyWordsManager.Invaild)
            {
                brief = DirtyWordsManager.Instance.FilterDirtyWord2(brief);
                bulletin = DirtyWordsManager.Instance.FilterDirtyWord2(bulletin);
            }
            Action dba = delegate { DbAccess.Instance.GuildModifyInfo(g.Id, name, brief, bulletin); };
            DbAccessPool.MainDbAccess.Push(dba);
            return true;
        }

        /// <summary>
        /// Sends a league chat line to each member who is online with a non-negative SessionID. It
        /// iterates over a copy so a member list change during the loop does not break enumeration.
        /// Each send is queued as a job that captures that member's own player variable.
        /// </summary>
        private void GuildBroadcast(int guildId, string content)
        {
            if (!guilds.ContainsKey(guildId))
            {
                return;
            }

            if (guilds[guildId].Members == null)
            {
                return;
            }
            foreach (Member m in new List<Member>(guilds[guildId].Members))
            {
                PlayerInfo player = PlayerManager.Instance.GetPlayer(m.UserId);
                if (player != null && player.SessionID >= 0)
                {
                    AsyncQueue.Instance.AddJob(delegate
                    {
                        FengShenNetwork.Instance.SvSendMsg((ushort)player.SessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnOneChatInLeague(string.Empty,content));
                    }, null);
                }
            }
        }

        /// <summary>
        /// Sends content on the chat server's broadcast channel. It does nothing when there is no
        /// chat server session, shown by a negative id.
        /// </summary>
        public void WorldBroadcast(string content)
        {
            short chat = FengShenNetwork.Instance.GetChatServerSessionID();
            if (chat < 0) return;
            AsyncQueue.Instance.AddJob(delegate
            {
                FengShenNetwork.Instance.SvSendMsg(chat, ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(ResourceManager.GetString("BroadcastChannel"), -1, "0" + content));
            }, null);
        }

        /// <summary>
        /// Checks in one direction only: it looks at userid1's guild's Friends list, matching
        /// AddRelation, which records a relation only in the guild that made it.
        /// </summary>
        public bool IsFriend(int userid1, int userid2)
        {
            Guild g1 = GetUserGuild(userid1);
            Guild g2 = GetUserGuild(userid2);
            if (g1 != null && g2 != null && g1.Friends != null && g2.Id != 0)
            {
                return g1.Friends.Exists(g => g.Id == g2.Id);
            }
            return false;
        }

        /// <summary>
        /// One-way like IsFriend, using userid1's guild's Enemies list.
        /// </summary>
        public bool IsEnemy(int userid1, int userid2)
        {
            Guild g1 = GetUserGuild(userid1);
            Guild g2 = GetUserGuild(userid2);
            if (g1 != null && g2 != null && g1.Enemies != null && g2.Id != 0)
            {
                return g1.Enemies.Exists(g => g.Id == g2.Id);
            }
            return false;
        }

        /// <summary>
        /// Codes: -1 caller not found, or target already Neutral; 6 no such non-empty guild; 7 own
        /// guild; 1 Friend across factions; 3 the target's chairman is an NPC, or declaring Enemy
        /// on an existing enemy; 2 Friend on an existing friend; 4 Enemy on an existing friend; 5
        /// Friend on an existing enemy; 0 added. Only the caller's guild gets the entry. Both
        /// guilds get a log entry and a chat line, and an Enemy declaration is broadcast to the
        /// world.
        /// </summary>
        public int AddRelation(int userid, string guildname, GuildProtocolServer.GuildDiplomatismType dtype)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return -1;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return -1;
            }
            Guild g = guilds[onlineUser[userid]];
            if (g == null) return -1;
            Guild gl = GetGuild(guildname);
            if (gl == null) return 6;
            if (g.Id == gl.Id) return 7;
            if (dtype == GuildDiplomatismType.GuildDiplomatismType_Friend)
            {
                if (g.Faction != gl.Faction)
                    return 1;
            }
            EmperorInfo ei = EmperorManager.Instance.GetEmperor(gl.Chairman);
            if (ei != null && ei.IsNPC)
                return 3;
            // Each relation list is created if missing, so the Add in the final switch finds a
            // list.
            if (g.Friends != null)
            {
                bool flag = g.Friends.Exists(o => o.Id == gl.Id);
                if (flag)
                {
                    if (dtype == GuildDiplomatismType.GuildDiplomatismType_Friend)
                    {
                        return 2;
                    }
                    if (dtype == GuildDiplomatismType.GuildDiplomatismType_Enemy)
                    {
                        return 4;
                    }
                }
            }
            else
            {
                g.Friends = new List<GuildLite>();
            }
            if (g.Neutrals != null)
            {
                bool flag = g.Neutrals.Exists(o => o.Id == gl.Id);
                if (flag) return -1;
            }
            else
            {
                g.Neutrals = new List<GuildLite>();
            }
            if (g.Enemies != null)
            {
                bool flag = g.Enemies.Exists(o => o.Id == gl.Id);
                if (flag)
                {
                    if (dtype == GuildDiplomatismType.GuildDiplomatismType_Friend)
                    {
                        return 5;
                    }
                    if (dtype == GuildDiplomatismType.GuildDiplomatismType_Enemy)
                    {
                        return 3;
                    }
                }
            }
            else
            {
                g.Enemies = new List<GuildLite>();
            }
            // The caller must be online in PlayerManager with an Emperor, because the name is read
            // without null checks.
            string user = PlayerManager.Instance.GetPlayer(userid).Emperor.EmperorName;
            Action dba = delegate { DbAccess.Instance.GuildAddRelation(g.Id, gl.Id, (int)dtype); };
            DbAccessPool.MainDbAccess.Push(dba);
            // Log entries are XML fragments. SecurityElement.Escape escapes the names so that
            // quotes or angle brackets in them do not break the attribute values.
            GuildAddLog(g.Id, string.Format("<Log Action=\"Active\" OpType=\"Add\" SelfGuild=\"{0}\" AgainstGuild=\"{1}\" OpName=\"{2}\" Type=\"{3}\"/>", SecurityElement.Escape(g.Name), SecurityElement.Escape(gl.Name), SecurityElement.Escape(user), (int)dtype));
            GuildAddLog(gl.Id, string.Format("<Log Action=\"Passive\" OpType=\"Add\" SelfGuild=\"{0}\" AgainstGuild=\"{1}\" OpName=\"{2}\" Type=\"{3}\"/>", SecurityElement.Escape(gl.Name), SecurityElement.Escape(g.Name), SecurityElement.Escape(user), (int)dtype));

            // Chooses the label for the chat lines: a dtype whose integer value is 0 is labelled
            // Friend, Enemy is labelled Enemy, and anything else Neutral.
            string relationtype = (int)dtype == 0 ? ResourceManager.GetString("Friend") : dtype == GuildDiplomatismType.GuildDiplomatismType_Enemy ? ResourceManager.GetString("Enemy") : ResourceManager.GetString("Neutral");
            GuildBroadcast(g.Id, string.Format(ResourceManager.GetString("NewRelationChat1"), user, gl.Name, relationtype));
            GuildBroadcast(gl.Id, string.Format(ResourceManager.GetString("NewRelationChat2"), g.Name, relationtype));
            switch (dtype)
            {
                case GuildDiplomatismType.GuildDiplomatismType_Friend:
                    g.Friends.Add(gl);
                    break;
                case GuildDiplomatismType.GuildDiplomatismType_Neutral:
                    g.Neutrals.Add(gl);
                    break;
                case GuildDiplomatismType.GuildDiplomatismType_Enemy:
                    g.Enemies.Add(gl);
                    WorldBroadcast(string.Format(ResourceManager.GetString("ClaimChat"), g.Name, gl.Name));
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Removes gl from the caller's list for dtype. Returns false when the caller or the target
        /// guild is not found, or when the relation is absent. Ending a friendship repatriates the
        /// armies stationed between the operating user and friend leagues. The index found first is
        /// used for RemoveAt at the end, so nothing in between may change that list.
        /// </summary>
        public bool RemoveRelation(int userid, string guildname, GuildProtocolServer.GuildDiplomatismType dtype)
        {
            if (!onlineUser.ContainsKey(userid))
            {
                return false;
            }
            if (!guilds.ContainsKey(onlineUser[userid]))
            {
                return false;
            }
            Guild g = guilds[onlineUser[userid]];
            Guild gl = GetGuild(guildname);
            if (gl == null) return false;
            int ret = -1;
            string user = PlayerManager.Instance.GetPlayer(userid).Emperor.EmperorName;
            switch (dtype)
            {
                case GuildDiplomatismType.GuildDiplomatismType_Friend:
                    ret = g.Friends.FindIndex((o) => o.Id == gl.Id);
                    break;
                case GuildDiplomatismType.GuildDiplomatismType_Neutral:
                    ret = g.Neutrals.FindIndex((o) => o.Id == gl.Id);
                    break;
                case GuildDiplomatismType.GuildDiplomatismType_Enemy:
                    ret = g.Enemies.FindIndex((o) => o.Id == gl.Id);
                    break;
            }
            if (ret < 0) return false;
            if (dtype == GuildDiplomatismType.GuildDiplomatismType_Friend)
            {
                ClearArmy2(userid);
            }
            Action dba = delegate { DbAccess.Instance.GuildRemoveRelation(g.Id, gl.Id, (int)dtype); };
            DbAccessPool.MainDbAccess.Push(dba);
            GuildAddLog(g.Id, string.Format("<Log Action=\"Active\" OpType=\"Remove\" SelfGuild=\"{0}\" AgainstGuild=\"{1}\" OpName=\"{2}\" Type=\"{3}\"/>", SecurityElement.Escape(g.Name), SecurityElement.Escape(gl.Name), SecurityElement.Escape(user), (int)dtype));
            GuildAddLog(gl.Id, string.Format("<Log Action=\"Passive\" OpType=\"Remove\" SelfGuild=\"{0}\" AgainstGuild=\"{1}\" OpName=\"{2}\" Type=\"{3}\"/>", SecurityElement.Escape(gl.Name), SecurityElement.Escape(g.Name), SecurityElement.Escape(user), (int)dtype));
            string relationtype = (int)dtype == 0 ? ResourceManager.GetString("Friend") : dtype == GuildDiplomatismType.GuildDiplomatismType_Enemy ? ResourceManager.GetString("Enemy") : ResourceManager.GetString("Neutral");
            GuildBroadcast(g.Id, string.Format(ResourceManager.GetString("DeleteRelationChat1"), user, gl.Name, relationtype));
            GuildBroadcast(gl.Id, string.Format(ResourceManager.GetString("DeleteRelationChat2"), g.Name, relationtype));
            switch (dtype)
            {
                case GuildDiplomatismType.GuildDiplomatismType_Friend:
                    g.Friends.RemoveAt(ret);
                    break;
                case GuildDiplomatismType.GuildDiplomatismType_Neutral:
                    g.Neutrals.RemoveAt(ret);
                    break;
                case GuildDiplomatismType.GuildDiplomatismType_Enemy:
                    g.Enemies.RemoveAt(ret);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Inserts the entry newest first and keeps Log at no more than MAX entries. For example,
        /// with 5000 entries RemoveRange(4999, 1) leaves 4999, and the insert brings the count back
        /// to 5000. guildid must be in guilds, which is the case for the callers in this class.
        /// </summary>
        private bool GuildAddLog(int guildid, string log)
        {
            GuildLog item = new GuildLog();
            item.LogTime = DateTime.Now;
            item.Name = log;
            if (!(guilds[guildid].Log.Count < MAX))
            {
                guilds[guildid].Log.RemoveRange(MAX - 1, guilds[guildid].Log.Count - MAX + 1);
            }
            guilds[guildid].Log.Insert(0, item);
            Action dba = delegate { DbAccess.Instance.GuildAddLog(guildid, log); };
            DbAccessPool.MainDbAccess.Push(dba);
            return true;
        }

        /// <summary>
        /// Checks in this order: faction must be Shu or Wei (2); the current city's LeagueTemple
        /// must be at CreateLevel or above (2); the city must hold CreateGold (3); creation must
        /// not be disabled by NotCreateGuild (8); the name must be free of dirty words (4). Then
        /// Create returns 0, 1 or 5. On 0 the gold is taken at once and a resource refresh is sent,
        /// before the queued insert completes.
        /// </summary>
        public void OnGuildCreate(string Name, int Faction, string GuilderQQ, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;

            int cityid = -1;
            bool flag = false;
            if (Faction != (int)EnumFaction.Shu && Faction != (int)EnumFaction.Wei)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildCreateResult(2));
                return;
            }
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildCreate", DateTime.Now);
            // Despite its name, emp is the current city. The gold check uses it, and the deduction
            // finds the same city again through its CityID.
            PlayerCityInfo emp = player.Emperor.CurrentCity;
            CityManageBuildInfo buildInfo = emp.GetManageBuild(EnumNamed.LeagueTemple);
            if (buildInfo != null && buildInfo.Level >= CreateLevel)
            {
                flag = true;
            }
            else
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildCreateResult(2));
                return;
            }
            if (emp.BaseInfo.Gold >= CreateGold)
            {
                cityid = emp.CityID;
            }
            else
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildCreateResult(3));
                return;
            }
            if (ConfigInfo.Instance.NotCreateGuild == 1)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildCreateResult(8));
                return;
            }
            int ret = -1;
            if (cityid >= 0 && flag)
            {
                if (DirtyWordsManager.Instance.CheckDirtyWord(Name))
                {
                    FengShenNetwork.Instance.SvSendMsg(sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildCreateResult(4));
                    return;
                }
                ret = Create(player.UserID, Name, Faction, GuilderQQ);
                if (ret == 0)
                {
                    player.Emperor.GetCity(cityid).BaseInfo.Gold -= CreateGold;
                    FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnRefreshResource(FengShenNetwork.Instance.ConvertCityRefreshInfo(emp)));
                }

                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildCreateResult(ret));
            }
            return;
        }

        /// <summary>
        /// Sends the caller's guild with Rank and Reputation refreshed from Misc's guild ranking. A
        /// player without a guild receives an empty Guild object rather than no reply.
        /// </summary>
        public void OnGuildEnter(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildEnter", DateTime.Now);
            Guild g = GetUserGuild(player.UserID);
            GuildProtocolServer.Guild clientg = new GuildProtocolServer.Guild();
            if (g != null)
            {
                // When ranking data exists it overwrites the guild's stored Rank and Reputation,
                // replacing the member sum built by LoadAllGuild.
                GuildRank r = Misc.Instance.GetGuildRank(g.Id);
                if (r != null)
                {
                    g.Rank = (int)r.Rank;
                    g.Reputation = (long)r.Reputation;
                }
                Convertor.GuildConvertor(g, ref clientg);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildInfoRetrieve(clientg));
        }

        /// <summary>
        /// Same as OnGuildEnter but for any guild id. TryGetValue here also finds empty guilds,
        /// which GetGuild would hide.
        /// </summary>
        public void OnGuildView(int GuildId, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildView", DateTime.Now);
            Guild g;
            guilds.TryGetValue(GuildId, out g);
            GuildProtocolServer.Guild clientg = new GuildProtocolServer.Guild();
            if (g != null)
            {
                GuildRank r = Misc.Instance.GetGuildRank(g.Id);
                if (r != null)
                {
                    g.Rank = (int)r.Rank;
                    g.Reputation = (long)r.Reputation;
                }
                Convertor.GuildConvertor(g, ref clientg);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildInfoRetrieve(clientg));
        }

        /// <summary>
        /// Lists the caller's friends, neutrals or enemies, skipping guilds that are now gone or
        /// empty. The relation list is copied first, and each entry is converted from the guild
        /// currently in guilds.
        /// </summary>
        public void OnGuildDiplomatismView(GuildDiplomatismType Type, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildDiplomatismView", DateTime.Now);
            Guild g = GetUserGuild(player.UserID);
            GuildList guildlist = new GuildList();
            if (g != null)
            {
                List<GuildLite> list = null;
                switch (Type)
                {
                    case GuildDiplomatismType.GuildDiplomatismType_Friend:
                        list = new List<GuildLite>(g.Friends);
                        break;
                    case GuildDiplomatismType.GuildDiplomatismType_Neutral:
                        list = new List<GuildLite>(g.Neutrals);
                        break;
                    case GuildDiplomatismType.GuildDiplomatismType_Enemy:
                        list = new List<GuildLite>(g.Enemies);
                        break;
                }
                if (list != null)
                {
                    foreach (GuildLite gl in list)
                    {
                        Guild g2 = GetGuild(gl.Id);
                        if (g2 == null || g2.MemberCount == 0)
                        {
                            continue;
                        }
                        GuildProtocolServer.Guild clientg = new GuildProtocolServer.Guild();
                        GuildRank r = Misc.Instance.GetGuildRank(g2.Id);
                        if (r != null)
                        {
                            g2.Rank = (int)r.Rank;
                            g2.Reputation = (long)r.Reputation;
                        }
                        Convertor.GuildConvertor(guilds[gl.Id], ref clientg);
                        guildlist.Add(clientg);
                    }
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildDiplomatismRetrieve(Type, guildlist));
        }

        /// <summary>
        /// Sizes below 1 become 1. pages = (count - 1) / Size + 1, so 25 entries at Size 10 give 3
        /// pages, and an empty log gives 1 page because -1 / 10 is 0 in integer division. Page is
        /// clamped to 1..pages, and entries start to stop - 1 are sent, newest first.
        /// </summary>
        public void OnGuildLogView(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildLogView", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            List<GuildLog> list = guild == null ? null : guild.Log;
            GuildLogList clientList = new GuildLogList();
            int pages = 0;
            if (list != null)
            {
                if (!(Size > 0)) Size = 1;
                pages = (list.Count - 1) / Size + 1;
                if (Page > pages) Page = pages;
                if (Page < 1) Page = 1;
                int start = (Page - 1) * Size;
                int stop = start + Size;
                if (start < list.Count)
                {
                    for (int i = start; i < stop && i < list.Count; i++)
                    {
                        GuildProtocolServer.GuildLog log = new GuildProtocolServer.GuildLog();
                        log.Event = list[i].Name;
                        log.Occur = list[i].LogTime.ToString();
                        clientList.Add(log);
                    }
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildLogRetrieve(pages, clientList));
        }

        /// <summary>
        /// Lists guilds whose chairman is a known non-NPC emperor and which have members, in the
        /// enumeration order of guilds. A non-zero Rank picks the page holding that position: Rank
        /// 23 at Size 10 gives start 20. Otherwise a Name picks the page containing that guild, or
        /// the first page if it is not found; otherwise Page is used. Size is not clamped here, so
        /// it must be positive.
        /// </summary>
        public void OnGuildListView(int Rank, string Name, int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildListView", DateTime.Now);
            List<Guild> list = new List<Guild>(guilds.Values);
            list = list.FindAll(delegate(Guild g)
            {
                EmperorInfo emp = EmperorManager.Instance.GetEmperor(g.Chairman);
                if (emp != null && !emp.IsNPC)
                    return g.MemberCount > 0;
                else
                    return false;
            });
            int pages = 0;
            GuildList clientList = new GuildList();
            if (list != null)
            {
                int start = 0, stop = 0;
                pages = (list.Count - 1) / Size + 1;
                if (Page > pages) Page = pages;
                if (Page < 1) Page = 1;
                if (Rank != 0)
                {
                    start = (Rank - 1) / Size * Size;
                }
                else if (!string.IsNullOrEmpty(Name))
                {
                    int index = list.FindIndex(g => g.Name == Name);
                    start = index < 0 ? 0 : index / Size * Size;
                }
                else
                {
                    start = (Page - 1) * Size;
                }
                stop = start + Size;
                if (start < list.Count)
                {
                    for (int i = start; i < stop && i < list.Count; i++)
                    {
                        GuildProtocolServer.Guild guild = new GuildProtocolServer.Guild();
                        Convertor.GuildConvertor(list[i], ref guild);
                        clientList.Add(guild);
                    }
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildListRetrieve(pages, clientList));
        }

        /// <summary>
        /// Sorts the guild's own member list in place by Level, then UserId, so the new order stays
        /// for other readers. It then pages the list as OnGuildLogView does, except that Size must
        /// be positive here.
        /// </summary>
        public void OnGuildMemberListView(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildMemberListView", DateTime.Now);
            VaryParameters<GuildMemberList, int> vp = new VaryParameters<GuildMemberList, int>();
            List<Member> list = GetMemberList(player.UserID);
            GuildMemberList clientList = new GuildMemberList();
            int pages = 0;
            if (list != null)
            {
                list.Sort((m1, m2) =>
                {
                    int o = m1.Level.CompareTo(m2.Level);
                    if (o == 0)
                    {
                        o = m1.UserId.CompareTo(m2.UserId);
                    }
                    return o;
                });
                pages = (list.Count - 1) / Size + 1;
                if (Page > pages) Page = pages;
                if (Page < 1) Page = 1;
                int start = (Page - 1) * Size;
                int stop = start + Size;
                if (start < list.Count)
                {
                    for (int i = start; i < stop && i < list.Count; i++)
                    {
                        Member m = list[i];
                        GuildProtocolServer.GuildMember guild = new GuildProtocolServer.GuildMember();
                        Convertor.MemberConvertor(m, ref guild);
                        clientList.Add(guild);
                    }
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildMemberListRetrieve(pages, clientList));
        }

        /// <summary>
        /// Returns one page of the given guild's members with SelUserID placed first, and sets
        /// pages through the out parameter. The sort reorders the guild's own list.
        /// </summary>
        public GuildProtocolServer.GuildMemberList GetGuildMemberListOnSel(int guildID, int Page, int Size, int SelUserID, out int pages)
        {
            GuildMemberList clientList = new GuildMemberList();
            List<Member> list = GetMemberListByGuildID(guildID);
            pages = 0;
            if (list != null)
            {
                // Comparer order: SelUserID first; then Level ascending, so higher ranks come
                // first; then, when both emperors are known, OfficialPos level descending and then
                // Reputation descending; finally UserId ascending, which makes the order total.
                list.Sort((m1, m2) =>
                {
                    int o = 0;
                    if (m2.UserId == SelUserID)
                    {
                        o = 1;
                    }
                    else if (m1.UserId == SelUserID)
                    {
                        o = -1;
                    }
                    if (o == 0)
                    {
                        o = m1.Level.CompareTo(m2.Level);
                        if (o == 0)
                        {
                            if (m1.Emperor != null && m2.Emperor != null)
                            {
                                o = -m1.Emperor.OfficialPos.Level.CompareTo(m2.Emperor.OfficialPos.Level);
                                if (o == 0)
                                {
                                    o = -m1.Emperor.Reputation.CompareTo(m2.Emperor.Reputation);
                                }
                            }
                            if (o == 0)
                                o = m1.UserId.CompareTo(m2.UserId);
                        }
                    }
                    return o;
                });
                pages = (list.Count - 1) / Size + 1;
                if (Page > pages) Page = pages;
                if (Page < 1) Page = 1;
                int start = (Page - 1) * Size;
                int stop = start + Size;
                if (start < list.Count)
                {
                    for (int i = start; i < stop && i < list.Count; i++)
                    {
                        Member m = list[i];
                        GuildProtocolServer.GuildMember guild = new GuildProtocolServer.GuildMember();
                        Convertor.MemberConvertor(m, ref guild);
                        clientList.Add(guild);
                    }
                }
            }
            return clientList;
        }

        /// <summary>
        /// Pages the caller's pending applications. GetAuditList prunes applicants who have already
        /// joined a guild before paging.
        /// </summary>
        public void OnGuildAuditListView(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildAuditListView", DateTime.Now);
            List<AuditItem> list = GetAuditList(player.UserID);
            int pages = 0;
            GuildMemberList clientList = new GuildMemberList();
            if (list != null)
            {
                pages = (list.Count - 1) / Size + 1;
                if (Page > pages) Page = pages;
                if (Page < 1) Page = 1;
                int start = (Page - 1) * Size;
                int stop = start + Size;
                if (start < list.Count)
                {
                    for (int i = start; i < stop && i < list.Count; i++)
                    {
                        GuildProtocolServer.GuildMember member = new GuildProtocolServer.GuildMember();
                        // Each applicant is wrapped in a temporary Member with Level 0 only so
                        // MemberConvertor can fill the display fields; RecordTime then carries the
                        // application time.
                        Convertor.MemberConvertor(new Member() { UserId = list[i].UserId, Level = 0 }, ref member);
                        member.RecordTime = list[i].CreateTime.ToString();
                        clientList.Add(member);
                    }
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildAuditListRetrieve(pages, clientList));
        }

        /// <summary>
        /// Lists the invites sent by the caller's guild. Title carries the inviter's emperor name,
        /// taken from Misc.GetEmperor2.
        /// </summary>
        public void OnGuildInviteListView(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildInviteListView", DateTime.Now);
            List<InviteItem> list = GetInviteList(player.UserID);
            GuildMemberList clientList = new GuildMemberList();
            if (list != null)
            {
                foreach (InviteItem item in list)
                {
                    GuildProtocolServer.GuildMember member = new GuildProtocolServer.GuildMember();
                    Convertor.MemberConvertor(new Member() { UserId = item.UserId, Level = 0 }, ref member);
                    member.RecordTime = item.InviteTime.ToString();
                    EmperorInfo2 emp = Misc.Instance.GetEmperor2(item.InviteId);
                    member.Title = emp.EmperorName;
                    clientList.Add(member);
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildInviteListRetrieve(clientList));
        }

        /// <summary>
        /// Lists the guilds that have invited the caller, with refreshed rank. Each invite's
        /// GuildId is read from guilds directly.
        /// </summary>
        public void OnGuildUserInviteListView(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildUserInviteListView", DateTime.Now);
            List<InviteItem> list = GetUserInviteList(player.UserID);
            GuildList clientList = new GuildList();
            if (list != null)
            {
                foreach (InviteItem item in list)
                {
                    Guild g = guilds[item.GuildId];
                    GuildProtocolServer.Guild clientg = new GuildProtocolServer.Guild();
                    GuildRank r = Misc.Instance.GetGuildRank(g.Id);
                    if (r != null)
                    {
                        g.Rank = (int)r.Rank;
                        g.Reputation = (long)r.Reputation;
                    }
                    Convertor.GuildConvertor(g, ref clientg);
                    clientList.Add(clientg);
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildUserInviteListRetrieve(clientList));
        }

        /// <summary>
        /// Resolves the invitee by emperor name. An unknown name or a user id of 0 gives 2;
        /// otherwise the result is Invite's code.
        /// </summary>
        public void OnGuildInvite(string User, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildInvite", DateTime.Now);
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(User);
            int ret = 2;
            if (emp != null)
            {
                int userid = emp.UserID;
                if (userid != 0)
                {
                    ret = Invite(player.UserID, userid);
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildInviteResult(ret));
        }

        /// <summary>
        /// Requires a LeagueTemple at JoinLevel in the current city, or sends 2, the same code
        /// InviteAccept uses for a missing invite. Otherwise sends InviteAccept's code.
        /// </summary>
        public void OnGuildInviteAccept(int Guild, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildInviteAccept", DateTime.Now);
            bool flag = false;
            PlayerCityInfo emp = player.Emperor.CurrentCity;
            CityManageBuildInfo buildInfo = emp.GetManageBuild(EnumNamed.LeagueTemple);
            if (buildInfo != null && buildInfo.Level >= JoinLevel)
            {
                flag = true;
            }
            int ret = - 1;
            if (flag)
            {
                ret = InviteAccept(player.UserID, Guild);
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildInviteAcceptResult(ret));
            }
            else
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildInviteAcceptResult(2));
            }
            return;
        }

        /// <summary>
        /// Sends 0 when the guild exists and its invite was dropped, and 1 when the guild id is
        /// unknown.
        /// </summary>
        public void OnGuildInviteReject(int Guild, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildInviteReject", DateTime.Now);
            bool ret = InviteReject(player.UserID, Guild);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildInviteRejectResult(ret ? 0 : 1));
        }

        /// <summary>
        /// Requires a LeagueTemple at JoinLevel in the current city, or sends 2. Apply's success
        /// reply is sent later from inside Apply, so this handler sends only non-zero codes.
        /// </summary>
        public void OnGuildApply(int Guild, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildApply", DateTime.Now);
            bool flag = false;
            PlayerCityInfo emp = player.Emperor.CurrentCity;
            CityManageBuildInfo buildInfo = emp.GetManageBuild(EnumNamed.LeagueTemple);
            if (buildInfo != null && buildInfo.Level >= JoinLevel)
            {
                flag = true;
            }
            int ret = -1;
            if (flag)
            {
                ret = Apply(player.UserID, Guild);
                if (ret != 0)
                {
                    FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildApplyResult(ret));
                }
            }
            else
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildApplyResult(2));
            }
            return;
        }

        /// <summary>
        /// Accepting an application needs Right_AcceptInvite; without it the caller gets
        /// GuildForbidden.
        /// </summary>
        public void OnGuildAccept(int UserId, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildAccept", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_AcceptInvite))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            int ret = Accept(player.UserID, UserId);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildAcceptResult(ret));
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so Reject runs only when the right check passes; failing
        /// either one sends 1.
        /// </summary>
        public void OnGuildReject(int UserId, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildReject", DateTime.Now);
            bool ret = Check(player.UserID, (int)GuildRightType.Right_AcceptInvite) && Reject(player.UserID, UserId);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildRejectResult(ret ? 0 : 1));
        }

        /// <summary>
        /// Needs Right_ChangeLevel. ChangeLevel's boolean becomes 0 for success or 1 for failure.
        /// </summary>
        public void OnGuildChangeLevel(int UserId, GuildProtocolServer.GuildLevel Level, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildChangeLevel", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_ChangeLevel))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            bool ret = ChangeLevel(player.UserID, UserId, Level);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildChangeLevelResult(ret ? 0 : 1));
        }

        /// <summary>
        /// The guild is looked up by the caller's League name. GuildPointManager can block the
        /// transfer with -2. An unknown target name sends 2 and returns; a user id of 0 gives 1. On
        /// success the emperor and city info of both players is refreshed, the new chairman's only
        /// if they are online.
        /// </summary>
        public void OnGuildGiveChairman(string User, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildGiveChairman", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_GiveChairman))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            int ret = 0;
            Guild g = GetGuild(player.Emperor.League);
            if (g != null)
            {
                if (!GuildPointManager.Instance.CanGiveChairman())
                    ret = -2;
            }
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(User);
            if (emp == null)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildGiveChairmanResult(2));
                return;
            }
            int userid = emp.UserID;
            if (ret == 0 && userid != 0)
            {
                ret = GiveChairman(player.UserID, userid);
            }
            else if (ret == 0)
            {
                ret = 1;
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildGiveChairmanResult(ret));
            if (ret == 0)
            {
                player.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(player, player.Emperor.CurrentCity);
                PlayerInfo giveplayer = PlayerManager.Instance.GetPlayer(emp.UserID);
                if(giveplayer!=null)
                    emp.RefreshEmperorAndCityInfoAfterFightToClient(giveplayer,emp.CurrentCity);
            }
            return;
        }

        /// <summary>
        /// Needs Right_Revoke, then sends Revoke's code.
        /// </summary>
        public void OnGuildRevoke(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildRevoke", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_Revoke))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            int ret = Revoke(player.UserID);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildRevokeResult(ret));
        }

        /// <summary>
        /// Codes before Quit runs: -2 the chairman's guild takes part in a point fight, -3
        /// GuildPointManager will not release the member's offered generals, -4 no guild under the
        /// caller's League name. Otherwise the result is Quit's code.
        /// </summary>
        public void OnGuildQuit(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildQuit", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_Quit))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            int ret = 0;
            Guild g = GetGuild(player.Emperor.League);
            if (g != null)
            {
                if (player.UserID == g.Chairman)
                {
                    if (GuildPointManager.Instance.IsGuildPartInPointFight(player.Emperor.League))
                        ret = -2;
                }
                else
                {
                    if (!GuildPointManager.Instance.CanRemoveUserOfferGeneral(player.Emperor))
                        ret = -3;
                }
            }
            else
            {
                ret = -4;
            }
            if (ret == 0)
            {
                ret = Quit(player.UserID);
                // g was found before Quit cleared the League, so it still names the guild. The
                // chairman branch removes the guild's point participation; the member branch
                // removes the member's offered generals.
                if (ret == 0 && player.UserID == g.Chairman)
                    GuildPointManager.Instance.RemoveGuildAllPartInPoint(g);
                else if (ret == 0)
                    GuildPointManager.Instance.RemoveUserOfferGeneral(player.Emperor, g);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildQuitResult(ret));
        }

        /// <summary>
        /// Fires the member named User. Codes before Fire runs: 1 unknown name, 2 firing oneself,
        /// -3 GuildPointManager will not release the target's offered generals. Otherwise the
        /// result is Fire's code. On success the target's offered generals are removed.
        /// </summary>
        public void OnGuildFire(string User, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildFire", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_Fire))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            EmperorInfo emp = EmperorManager.Instance.GetEmperor(User);
            // ret first holds the target's UserID and is reused afterwards as the result code.
            int ret = emp == null ? 0 : emp.UserID;
            if (ret == 0) { FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildFireResult(1)); return; }
            int ret2 = 0;
            Guild g = GetGuild(emp.League);
            if (g != null)
            {
                if (!GuildPointManager.Instance.CanRemoveUserOfferGeneral(emp))
                    ret2 = -3;
            }
            if (ret != 0 && ret != player.UserID)
            {
                ret = ret2 != 0 ? ret2 : Fire(ret, player.UserID);
            }
            else if (ret == 0)
            {
                ret = 1;
            }
            else if (ret == player.UserID)
            {
                ret = 2;
            }
            if (ret == 0)
            {
                GuildPointManager.Instance.RemoveUserOfferGeneral(emp, g);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildFireResult(ret));
        }

        /// <summary>
        /// Brief and bulletin are filtered before ModifyInfo runs, so memory holds the filtered
        /// text. The name is not filtered here, but ModifyInfo rejects a name that contains a dirty
        /// word.
        /// </summary>
        public void OnGuildModifyInfo(string Name, string Brief, string Bulletin, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildModifyInfo", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_ModifyInfo))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            if (!DirtyWordsManager.Invaild)
            {
                Brief = DirtyWordsManager.Instance.FilterDirtyWord2(Brief);
                Bulletin = DirtyWordsManager.Instance.FilterDirtyWord2(Bulletin);
            }
            bool ret = ModifyInfo(player.UserID, Name, Brief, Bulletin);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildModifyInfoResult(ret ? 0 : 1));
        }

        /// <summary>
        /// Needs Right_Diplomatism, then sends AddRelation's code unchanged.
        /// </summary>
        public void OnGuildAddRelation(string Name, GuildProtocolServer.GuildDiplomatismType Type, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildAddRelation", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_Diplomatism))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            int ret = AddRelation(player.UserID, Name, Type);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildAddRelationResult(ret));
        }

        /// <summary>
        /// Needs Right_Diplomatism; RemoveRelation's boolean becomes 0 or 1.
        /// </summary>
        public void OnGuildRemoveRelation(string Name, GuildProtocolServer.GuildDiplomatismType Type, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildRemoveRelation", DateTime.Now);
            if (!Check(player.UserID, (int)GuildRightType.Right_Diplomatism))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildForbidden());
                return;
            }
            bool ret = RemoveRelation(player.UserID, Name, Type);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildRemoveRelationResult(ret ? 0 : 1));
        }

        /// <summary>
        /// Reports the first guild found holding an application from the caller. Nothing is sent
        /// when there is none, so the client gets no reply in that case.
        /// </summary>
        public void OnMyAudit(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "MyAudit", DateTime.Now);
            int guildid = 0;
            foreach (Guild g in guilds.Values)
            {
                if (g.Audits.Exists((item) => item.UserId == player.UserID))
                {
                    guildid = g.Id;
                    break;
                }
            }
            if (guildid != 0)
            {
                Guild g = guilds[guildid];
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MyAuditResult(g.Id, g.Name));
            }
            return;
        }

        /// <summary>
        /// Removes the caller's application to GuildId, queues the DB delete and reports 0 even
        /// when there was no application.
        /// </summary>
        public void OnCancelAudit(int GuildId, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "CancelAudit", DateTime.Now);
            if (guilds.ContainsKey(GuildId)) guilds[GuildId].Audits.RemoveAll((item) => item.UserId == player.UserID);
            Action dba = delegate { DbAccess.Instance.GuildAuditRemove(GuildId, player.UserID); };
            DbAccessPool.MainDbAccess.Push(dba);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.CancelAuditResult(0));
        }

        /// <summary>
        /// Sends the caller's guild and their rank level; the level is -1 when the caller is in no
        /// guild or is not found among its members.
        /// </summary>
        public void OnMyGuild(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "MyGuild", DateTime.Now);
            int guildid = GetGuildId(player.UserID);
            GuildProtocolServer.Guild clientg = new GuildProtocolServer.Guild();
            Guild g = GetUserGuild(player.UserID);
            int level = -1;
            if (g != null)
            {
                Member m = g.Members.Find(m1 => m1.UserId == player.UserID);
                if (m != null)
                {
                    level = m.Level;
                }
                GuildRank r = Misc.Instance.GetGuildRank(g.Id);
                if (r != null)
                {
                    g.Rank = (int)r.Rank;
                    g.Reputation = (long)r.Reputation;
                }
                Convertor.GuildConvertor(g, ref clientg);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MyGuildResult(clientg, level));
        }

        /// <summary>
        /// Writes the HR log row first. Only when the DB returns a positive id is the entry
        /// inserted at the front of HRLog, through AsyncQueue, so each in-memory entry carries the
        /// id that RemoveGuildHRLog needs. Guilds that GetGuild hides, that is empty ones, get no
        /// log.
        /// </summary>
        public void AddGuildHRLog(int guildid, string log)
        {
            Guild g = GetGuild(guildid);
            if (g == null) return;
            Action dba = delegate
            {
                int logid = DbAccess.Instance.AddGuildHRLog(guildid, log);
                if (logid > 0)
                {
                    AsyncQueue.Instance.AddJob(delegate
                    {
                        GuildHRLog glog = new GuildHRLog();
                        glog.Id = logid;
                        glog.Log = log;
                        glog.LogTime = System.DateTime.Now;
                        g.HRLog.Insert(0, glog);
                    }, null);
                }
            };
            DbAccessPool.MainDbAccess.Push(dba);
        }

        /// <summary>
        /// Trims list in place and passes each dropped item to a, which runs later on the secondary
        /// DB queue. It first caps the list at MAX as GuildAddLog does, then drops items whose
        /// date, as returned by p, is DURATIONDAYS or more days old. For example, a report created
        /// 8 days ago is removed and handed to a.
        /// </summary>
        public void AdjustList<T>(List<T> list, Func<DateTime, T> p, Action<T> a)
        {
            List<T> removed = new List<T>();
            if (!(list.Count < MAX))
            {
                removed.AddRange(list.GetRange(MAX - 1, list.Count - MAX + 1));
                list.RemoveRange(MAX - 1, list.Count - MAX + 1);
            }
            DateTime now = System.DateTime.Now;
            // now is read once so that FindAll and RemoveAll agree on which items count as old.
            removed.AddRange(list.FindAll((t) => (now - p(t)).TotalDays >= DURATIONDAYS));
            list.RemoveAll((t) => (now - p(t)).TotalDays >= DURATIONDAYS);
            Action dba = delegate
            {
                removed.ForEach(x => a(x));
            };
            DbAccessPool.SecdDbAccess.Push(dba);
        }

        /// <summary>
        /// Prunes old reports, then pages them with Misc.GetPage, which may adjust Page. Guild1
        /// falls back to the caller's guild name when the report's guild is unknown or empty.
        /// </summary>
        public void OnGetGuildReport(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildReport", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGetGuildReport Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            // The removal callback itself queues a removal item, so the database delete runs after
            // two queue hops.
            AdjustList<GuildReport>(guild.Reports, r => r.CreateTime, (r) =>
            {
                DbAccessItem rr = DbAccessItemGen.Instance.GenRemoveGuildReportItem(r.ReportId, null, null, true);
                DbAccessPool.SecdDbAccess.Push(rr);
            });
            int pages;
            var list = Misc.Instance.GetPage(ref Page, Size, guild.Reports, out pages);
            GuildReportList reportlist = new GuildReportList();
            foreach (GuildReport report in list)
            {
                GuildProtocolServer.GuildReport clientreport = new GuildProtocolServer.GuildReport();
                Guild attacker = GetGuild(report.GuildId);
                clientreport.Id = report.ReportId;
                clientreport.Type = report.Category;
                clientreport.Title = report.Title;
                clientreport.Guild1 = (attacker ?? guild).Name;
                clientreport.User1 = report.StartUser;
                clientreport.Guild2 = report.OpponentGuild;
                clientreport.User2 = report.OccurUser;
                clientreport.Date = report.CreateTime.ToString();
                reportlist.Add(clientreport);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildReportResult(pages, Page, reportlist));
        }

        /// <summary>
        /// Report content is cached on the report in memory. When both the text and the blob are
        /// empty, they are read from the guildreport table first, and ReadGuildReportFromDbFinish
        /// continues the send; otherwise the cached content is sent directly.
        /// </summary>
        public void OnViewGuildReport(int Id, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "ViewGuildReport", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnViewGuildReport Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            GuildReport report = guild.Reports.Find(r => r.ReportId == Id);
            if (report == null) return;
            // Both empty means the content was never loaded or was cleared by
            // AutoCleanContextTimerDeal.
            if (HTBaseFunc.NullToStr(report.Content) == ""
                && (report.BlobContent == null || report.BlobContent.Length == 0))
            {
                string dbOP = string.Format("select content, blobContent from guildreport where id={0};", Id);
                // The player, report and guild travel as FinishParams in this order, and the
                // callback reads them back by index.
                DbAccessPool.ReadDbAccess.Push(new DbAccessItem(dbOP, ReadGuildReportFromDbFinish, new object[] { player, report, guild }, true));
            }
            else
                ViewGuildReportEnd(player, report);
        }

        /// <summary>
        /// On success, copies content and blobContent from the first row; DBNull becomes a null
        /// blob. On an error or an empty result the report keeps its empty content and is still
        /// sent, so the client gets a detail with empty text.
        /// </summary>
        private void ReadGuildReportFromDbFinish(DbAccessItem dbi)
        {
            PlayerInfo player = (PlayerInfo)dbi.FinishParams[0];
            GuildReport report = (GuildReport)dbi.FinishParams[1];

            Guild guild = (Guild)dbi.FinishParams[2];
            if (dbi.Result.ErrCode == 0)
            {
                if (dbi.OutDs != null && dbi.OutDs.Tables.Count > 0 && dbi.OutDs.Tables[0].Rows.Count > 0)
                {
                    report.Content = HTBaseFunc.NullToStr(dbi.OutDs.Tables[0].Rows[0]["content"]);
                    object oblob = dbi.OutDs.Tables[0].Rows[0]["blobContent"];
                    if (oblob == null || oblob == DBNull.Value) report.BlobContent = null; else report.BlobContent = (byte[])oblob;
                }
            }
            ViewGuildReportEnd(player, report);
        }

        /// <summary>
        /// When ClientDecompressReport is set, the text and blob go out as stored. Otherwise the
        /// server sends text: Content if present, else the blob decompressed by DecompressStr,
        /// falling back to Content when decompression fails, and it sends an empty blob.
        /// </summary>
        private void ViewGuildReportEnd(PlayerInfo player, GuildReport report)
        {
            GuildProtocolServer.GuildReportDetail clientreport = new GuildProtocolServer.GuildReportDetail();
            clientreport.Id = report.ReportId;
            clientreport.Title = report.Title;
            clientreport.Start = string.Format(ResourceManager.GetString("CoordinateFormat1"), report.Start, report.StartPos);
            clientreport.Occur = string.Format(ResourceManager.GetString("CoordinateFormat1"), report.Occur, report.OccurPos);
            clientreport.Date = report.CreateTime.ToString();
            if (ConfigInfo.Instance.ClientDecompressReport)
            {
                clientreport.Content = report.Content;
                clientreport.BlobContent = new GuildProtocolServer.PtGuildReportBytes();
                if (report.BlobContent != null) clientreport.BlobContent.AddRange(report.BlobContent);
            }
            else
            {
                string s = null;
                if (HTBaseFunc.NullToStr(report.Content) != "")
                    s = report.Content;
                else if (report.BlobContent != null)
                {
                    if (!HTBaseFunc.DecompressStr(report.BlobContent, ref s))
                        s = report.Content;
                }
                else
                    s = HTBaseFunc.NullToStr(report.Content);
                clientreport.Content = s;
                clientreport.BlobContent = new GuildProtocolServer.PtGuildReportBytes();
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)player.SessionID, GuildProtocolServer.GuildCallback.SendCallback.ViewGuildReportResult(clientreport));
            // Each view restarts the clean-up. An existing timer is killed, and if content is
            // present a new timer is set for 3,600,000 ms, one hour, carrying the guild id and
            // report id. Repeated views therefore keep the content cached.
            if (report.AutoCleanContentTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(report.AutoCleanContentTimerID);
                report.AutoCleanContentTimerID = -1;
            }
            if (HTBaseFunc.NullToStr(report.Content) != "" || (report.BlobContent != null && report.BlobContent.Length > 0))
                report.AutoCleanContentTimerID = SortedParamTimer.GetInstance().AddTimer(AutoCleanContextTimerDeal, 1 * 60 * 60 * 1000, 1, new object[] { report.GuildId, report.ReportId });
        }

        /// <summary>
        /// Clears the cached content an hour after the last view. The report is found again by its
        /// ids, so a guild emptied or a report pruned in the meantime is skipped. The next view
        /// reloads the content from the table.
        /// </summary>
        private void AutoCleanContextTimerDeal(int times, long elapsed, long TimerID, object param)
        {
            object[] os = (object[])param;
            int guildid = (int)os[0];
            int reportid = (int)os[1];
            Guild guild = GetGuild(guildid);
            if (guild == null)
                return;
            GuildReport report = guild.Reports.Find(r => r.ReportId == reportid);
            if (report == null)
                return;
            report.AutoCleanContentTimerID = -1;
            report.Content = "";
            report.BlobContent = null;
        }

        /// <summary>
        /// Sends report detail from memory only. It does not load from the table or schedule
        /// clean-up; the content it sends is built as in ViewGuildReportEnd.
        /// </summary>
        public void OnViewGuildReport_old(int Id, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "ViewGuildReport", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnViewGuildReport_Old Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            GuildReport report = guild.Reports.Find(r => r.ReportId == Id);
            if (report == null) return;
            GuildProtocolServer.GuildReportDetail clientreport = new GuildProtocolServer.GuildReportDetail();
            clientreport.Id = report.ReportId;
            clientreport.Title = report.Title;
            clientreport.Start = string.Format(ResourceManager.GetString("CoordinateFormat1"), report.Start, report.StartPos);
            clientreport.Occur = string.Format(ResourceManager.GetString("CoordinateFormat1"), report.Occur, report.OccurPos);
            clientreport.Date = report.CreateTime.ToString();
            if (ConfigInfo.Instance.ClientDecompressReport)
            {
                clientreport.Content = report.Content;
                clientreport.BlobContent = new GuildProtocolServer.PtGuildReportBytes();
                if (report.BlobContent != null) clientreport.BlobContent.AddRange(report.BlobContent);
            }
            else
            {
                string s = null;
                if (HTBaseFunc.NullToStr(report.Content) != "")
                    s = report.Content;
                else if (report.BlobContent != null)
                {
                    if (!HTBaseFunc.DecompressStr(report.BlobContent, ref s))
                        s = report.Content;
                }
                else
                    s = HTBaseFunc.NullToStr(report.Content);
                clientreport.Content = s;
                clientreport.BlobContent = new GuildProtocolServer.PtGuildReportBytes();
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ViewGuildReportResult(clientreport));
        }

        /// <summary>
        /// Sends level, treasury and city count. Cities sums the city counts of the members whose
        /// emperor EmperorManager returns.
        /// </summary>
        public void OnGetGuildExtraInfo(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildExtraInfo", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGetGuildExtraInfo Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            GuildProtocolServer.GuildExtraInfo info = new GuildProtocolServer.GuildExtraInfo();
            info.Level = guild.Level;
            info.Gold = guild.Asset.Gold.ToString();
            info.Money = guild.Asset.Money;
            info.Cities = 0;
            foreach (Member member in guild.Members)
            {
                EmperorInfo emp = EmperorManager.Instance.GetEmperor(member.UserId);
                if (emp != null)
                    info.Cities = info.Cities + emp.CityList.Count;
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildExtraInfoResult(info));
        }

        /// <summary>
        /// Prunes old HR log entries, then pages them. Here the removal callback calls DbAccess
        /// directly, because AdjustList already runs it on the secondary queue.
        /// </summary>
        public void OnGetGuildHRLog(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildHRLog", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGetGuildHRLog Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            AdjustList<GuildHRLog>(guild.HRLog, log => log.LogTime, log =>
            {
                DbAccess.Instance.RemoveGuildHRLog(log.Id);
            });
            int pages;
            var list = Misc.Instance.GetPage(ref Page, Size, guild.HRLog, out pages);
            GuildLogList loglist = new GuildLogList();
            foreach (GuildHRLog log in list)
            {
                GuildProtocolServer.GuildLog clientlog = new GuildProtocolServer.GuildLog();
                clientlog.Event = log.Log;
                clientlog.Occur = log.LogTime.ToString();
                loglist.Add(clientlog);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildLogRetrieve(pages, loglist));
        }

        /// <summary>
        /// Sorts the guild's own member list in place by Contributor.Cost, largest first, then
        /// pages it. Each listed member needs an emperor for the name.
        /// </summary>
        public void OnGetGuildContributes(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildContributes", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGetGuildContributes Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            guild.Members.Sort((m1, m2) => m2.Contributor.Cost.CompareTo(m1.Contributor.Cost));
            int pages;
            var list = Misc.Instance.GetPage(ref Page, Size, guild.Members, out pages);
            GuildMemberContributeList conlist = new GuildMemberContributeList();
            foreach (Member member in list)
            {
                GuildProtocolServer.GuildMemberContribute cm = new GuildProtocolServer.GuildMemberContribute();
                cm.Id = member.UserId;
                cm.Name = EmperorManager.Instance.GetEmperor(member.UserId).EmperorName;
                cm.Cost = member.Contributor.Cost.ToString();
                cm.Gold = member.Contributor.Gold.ToString();
                cm.Money = member.Contributor.Money;
                conlist.Add(cm);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildContributesResult(pages, Page, conlist));
        }

        /// <summary>
        /// Sends the whole level-up table for a caller who belongs to a guild.
        /// </summary>
        public void OnGetGuildUp(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildUp", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGetGuildUp Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            GuildUpList conlist = new GuildUpList();
            foreach (GuildLevelUpConfig item in LevelUpConfig.Values)
            {
                GuildProtocolServer.GuildUp cm = new GuildProtocolServer.GuildUp();
                cm.Level = item.Level;
                cm.Gold = (int)item.Gold;
                cm.Money = item.Money;
                conlist.Add(cm);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildUpResult(conlist));
        }

        /// <summary>
        /// Sum of the members' emperor Reputation for a guild GetGuild can see, else 0. Each member
        /// needs an emperor in EmperorManager.
        /// </summary>
        public long GetGuildReputation(int guildid)
        {
            Guild guild = GetGuild(guildid);
            long rep = 0;
            if (guild != null)
            {
                guild.Members.ForEach(m => rep += EmperorManager.Instance.GetEmperor(m.UserId).Reputation);
            }
            return rep;
        }

        /// <summary>
        /// Codes: 1 no config row for the next level, that is the top is reached; 2 member
        /// reputation sum below the requirement; 3 too few members; 4 treasury short of gold or
        /// money; 0 levelled. On success the costs are taken from the treasury and recorded as a
        /// payout by the requesting player.
        /// </summary>
        private int LevelUp(PlayerInfo p, Guild g)
        {
            int newlevel = g.Level + 1;
            GuildLevelUpConfig cfg;
            if (!LevelUpConfig.TryGetValue(newlevel, out cfg))
            {
                return 1;
            }
            long rep = GetGuildReputation(g.Id);

            if (rep < cfg.Reputation)
            {
                return 2;
            }
            if (g.MemberCount < cfg.MemberCount)
            {
                return 3;
            }
            // Both costs must be covered; when either falls short, nothing is taken.
            if (g.Asset.Gold >= cfg.Gold && g.Asset.Money >= cfg.Money)
            {
                g.Level = newlevel;
                g.Asset.Gold -= cfg.Gold;
                g.Asset.Money -= cfg.Money;
                AddPayoutManifest(g, p.UserID, ResourceManager.GetString("LevelupTitle"), cfg.Money, (int)cfg.Gold);
                Action a = delegate
                {
                    DbAccess.Instance.UpdateGuildLevel(g.Id, g.Level);
                    DbAccess.Instance.UpdateGuildAsset(g.Id, g.Asset.Gold, g.Asset.Money);
                };
                DbAccessPool.MainDbAccess.Push(a);
                return 0;
            }
            return 4;
        }

        public void OnGuildLevelUp(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildLevelUp", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGuildLevelUp Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            int ret = LevelUp(player, guild);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildLevelUpResult(ret));
            SvLogger.Debug("OnGuildLevelUp Secc : SessionID = {0}, Result = {1}.", sessionID, ret);
        }

        /// <summary>
        /// The member entry for userid in g, or null.
        /// </summary>
        private Member GetMember(Guild g, int userid)
        {
            return g.Members.Find(m => m.UserId == userid);
        }

        /// <summary>
        /// Codes: 1 a negative amount or both zero, 2 not enough gold in the current city, 3 not
        /// enough money, 0 done. Moves the gold and money from the player into the treasury and
        /// raises the member's contribution, then records history and an income entry. The player
        /// must be a member of g, because GetMember's result is used without a check.
        /// </summary>
        private int Contribute(Guild g, PlayerInfo p, int gold, int money)
        {
            if (gold < 0 || money < 0 || (gold == 0 && money == 0))
            {
                return 1;
            }
            if (p.Emperor.CurrentCity.BaseInfo.Gold < gold)
            {
                return 2;
            }
            if (p.Money < money)
            {
                return 3;
            }
            Member m = GetMember(g, p.UserID);
            m.Contributor.Gold += gold;
            m.Contributor.Money += money;
            // Contribution value is gold + money × 10000, computed in long. For example, 5000 gold
            // and 3 money give 35000.
            long cost = gold + money * 10000L;
            m.Contributor.Cost += cost;
            p.Emperor.CurrentCity.BaseInfo.Gold -= gold;
            p.Money -= money;
            g.Asset.Gold += gold;
            g.Asset.Money += money;
            Action dba = delegate
            {
                // ModifyMoney receives a positive amount for money leaving the player; Profit
                // passes a negative amount when paying money out.
                DbAccess.Instance.ModifyMoney(p.UserID, money, DbAccess.MoneyLogOp.GuildType);
                DbAccess.Instance.UpdateGuildMemberContribute(g.Id, m.UserId, m.Contributor.Cost, m.Contributor.Gold, m.Contributor.Money);
                DbAccess.Instance.UpdateGuildAsset(g.Id, g.Asset.Gold, g.Asset.Money);
            };
            DbAccessPool.MainDbAccess.Push(dba);
            Singleton<Misc>.Instance.RefreshEmperorInfo(p);
            AddContributeHistory(g, p.UserID, ResourceManager.GetString("ContributeTitle"), cost);
            AddIncomingManifest(g, p.UserID, ResourceManager.GetString("ContributeTitle"), money, gold);
            return 0;
        }

        /// <summary>
        /// Friendship value of one bag item for an Elohim offering: a base per quality plus a step
        /// per forge level. White gives 200 + 20 × forge, up to Orange at 10000 + 1000 × forge; for
        /// example, Blue at forge 3 gives 1500 + 450 = 1950.
        /// </summary>
        public long ConvertEloHimFriendValueFromEquip(PlayerInfo player, int iEquipID)
        {
            PtBagEquipList equiplist = new PtBagEquipList();
            PlayerBagEquipInfo equipInfo = null;
            long ilEquipFriendvalue = 0;
            if (player.BagEquipList != null)
            {
                // Scans the whole bag, and the last item with the id wins. The method returns 0
                // when no item matches or the quality is not one of the five handled.
                foreach (PlayerBagEquipInfo item in player.BagEquipList.Values)
                {
                    if (item.EquipUniqueID == iEquipID)
                    {
                        equipInfo = item;
                    }
                }
            }
            if (equipInfo != null)
            {
                int ilForgeLevel = 0;
                ilForgeLevel = equipInfo.ForgeLevel;
                switch (equipInfo.EquipQuality)
                {
                    case (int)GoodsQualityType.White:
                        ilEquipFriendvalue = 200 + 20 * ilForgeLevel;
                        break;
                    case (int)GoodsQualityType.Green:
                        ilEquipFriendvalue = 500 + 50 * ilForgeLevel;
                        break;
                    case (int)GoodsQualityType.Blue:
                        ilEquipFriendvalue = 1500 + 150 * ilForgeLevel;
                        break;
                    case (int)GoodsQualityType.Purple:
                        ilEquipFriendvalue = 5000 + 500 * ilForgeLevel;
                        break;
                    case (int)GoodsQualityType.Orange:
                        ilEquipFriendvalue = 10000 + 1000 * ilForgeLevel;
                        break;
                }
            }
            return ilEquipFriendvalue;
        }

        /// <summary>
        /// Pays part of the treasury to the members in proportion to their contribution Cost.
        /// Codes: 1 a negative amount or both zero; 2 gold below 10,000,000; 3 money below 10,000;
        /// 4 and 5 the treasury is short; 6 less than 30 days since ProfitTime; 0 paid. Shares are
        /// floored, and the chairman receives what is left.
        /// </summary>
        private int Profit(Guild g, int gold, int money)
        {
            if (gold < 0 || money < 0 || (gold == 0 && money == 0))
            {
                return 1;
            }
            if (gold > 0 && gold < 10000000)
            {
                return 2;
            }
            if (money > 0 && money < 10000)
            {
                return 3;
            }
            if (g.Asset.Gold < gold)
            {
                return 4;
            }
            if (g.Asset.Money < money)
            {
                return 5;
            }
            // A payout is allowed only when 30 days have passed since ProfitTime, which Create
            // sets and each payout resets.
            if (g.Asset.ProfitTime.AddDays(30) > System.DateTime.Now)
            {
                return 6;
            }
            g.Asset.Gold -= gold;
            g.Asset.Money -= money;
            g.Asset.ProfitTime = System.DateTime.Now;
            // Total Cost of all members, including the chairman, who is skipped in the loop; the
            // chairman's proportional share therefore stays in the remainder.
            long totalcost = GetGuildTotalCost(g);
            int remaingold = gold;
            int remainmoney = money;
            g.Members.ForEach((m) =>
            {
                if (g.Chairman != m.UserId)
                {
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(m.UserId);
                    // For example, with gold 10,000,000 and a total cost of 1000, a member with
                    // Cost 300 gets floor(0.3 × 10,000,000) = 3,000,000. Rounding leftovers and
                    // the chairman's share stay in remaingold.
                    double prop = m.Contributor.Cost * 1.0 / totalcost;
                    int gprofit = 0;
                    int mprofit = 0;
                    SvLogger.Debug("Profit Error : MermberID = {0}, Cost = {1}, Totalcost = {2}.", m.UserId, m.Contributor.Cost, totalcost);
                    if (gold > 0)
                    {
                        gprofit = (int)Math.Floor(prop * gold);
                        if (gprofit > 0)
                        {
                            remaingold -= gprofit;
                            // Gold goes to the member's current city through EmperorManager,
                            // whether the member is online or not.
                            EmperorManager.Instance.GetEmperor(m.UserId).CurrentCity.BaseInfo.Gold += gprofit;
                        }
                    }
                    if (money > 0)
                    {
                        mprofit = (int)Math.Floor(prop * money);
                        if (mprofit > 0)
                        {
                            remainmoney -= mprofit;
                            if (player != null)
                            {
                                // Live money changes only for online players; the DB item below
                                // applies the change either way.
                                player.Money += mprofit;

                            }
                            int userId = m.UserId;
                            // Persisted as a negative change, matching Contribute, where a
                            // positive amount means money leaving the player. The finish callback
                            // only logs failures.
                            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenModifyMoneyItem(userId, -mprofit, DbAccess.MoneyLogOp.GuildType, OnModifyMoneyInProfitFinish, new object[] { m.UserId, -mprofit, DbAccess.MoneyLogOp.GuildType }, true);
                            DbAccessPool.MainDbAccess.Push(dbAccessItem);
                        }
                    }
                    if (gprofit + mprofit > 0)
                    {
                        if (player != null)
                        {
                            Singleton<Misc>.Instance.RefreshEmperorInfo(player);
                        }
                        AddPayoutManifest(g, m.UserId, ResourceManager.GetString("ProfitTitle"), mprofit, gprofit);
                            
                    }
                }
            });
            SvLogger.Debug("Profit Error : Remainmoney = {0}", remainmoney);
            // The remainder goes to the chairman: gold to their current city, money to the live
            // player if online and always to the DB.
            if (remaingold > 0)
            {
                EmperorManager.Instance.GetEmperor(g.Chairman).CurrentCity.BaseInfo.Gold += remaingold;
            }
            if (remainmoney > 0)
            {
                PlayerInfo chairman = PlayerManager.Instance.GetPlayer(g.Chairman);
                if (chairman != null)
                {
                    chairman.Money += remainmoney;
                }
                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenModifyMoneyItem(g.Chairman, -remainmoney, DbAccess.MoneyLogOp.GuildType, OnModifyMoneyInProfitFinish, new object[] { g.Chairman, -remainmoney, DbAccess.MoneyLogOp.GuildType }, true);

                DbAccessPool.MainDbAccess.Push(dbAccessItem);
            }
            if (remaingold + remainmoney > 0)
            {
                AddPayoutManifest(g, g.Chairman, ResourceManager.GetString("ProfitTitle"), remainmoney, remaingold);
            }
            Action dba = delegate
            {
                // The treasury write passes Gold cast to int.
                DbAccess.Instance.UpdateGuildAssetForProfit(g.Id, (int)g.Asset.Gold, g.Asset.Money);
            };
            DbAccessPool.MainDbAccess.Push(dba);
            return 0;
        }

        /// <summary>
        /// Finish callback for Profit's money writes. It only logs a failure with the user, the
        /// change and the error; the in-memory payout is not undone.
        /// </summary>
        private void OnModifyMoneyInProfitFinish(DbAccessItem dbAccessItem)
        {
            int userID = (int)dbAccessItem.FinishParams[0];
            int changeNum = (int)dbAccessItem.FinishParams[1];
            int modifyType = (int)dbAccessItem.FinishParams[2];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveModifyMoneyInProfit Fail : UserID = {0}, ChangeNum = {1}, ModifyType = {2}, ErrCode = {3}, ErrMsg = {4}.", userID, changeNum, modifyType, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Any member may contribute, since there is no right check; Contribute's code is sent
        /// back.
        /// </summary>
        public void OnGuildContribute(int Gold, int Money, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGuildContribute Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}, Money = {3}, PlayerMoney = {4}.", sessionID, player.LoginName, guild.Id, Money, player.Money);
            int ret = Contribute(guild, player, Gold, Money);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildContributeResult(ret));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildContribute", DateTime.Now);
        }

        /// <summary>
        /// Sum of all members' contribution Cost, the denominator of Profit's shares.
        /// </summary>
        private long GetGuildTotalCost(Guild g)
        {
            long cost = 0;
            g.Members.ForEach(m => cost += m.Contributor.Cost);
            return cost;
        }

        /// <summary>
        /// Adds a contribution entry, newest first, and queues the DB insert. Nothing happens when
        /// the user is not a member.
        /// </summary>
        public void AddContributeHistory(Guild g, int userid, string category, long cost)
        {
            Member m = GetMember(g, userid);
            if (m == null) return;
            GuildContributorHistory h = new GuildContributorHistory();
            h.UserId = userid;
            h.Category = category;
            h.Cost = cost;
            h.CreateTime = System.DateTime.Now;
            m.ContributorHistory.Insert(0, h);
            Action dba = delegate { DbAccess.Instance.AddGuildContributeHistory(g.Id, userid, category, cost); };
            DbAccessPool.MainDbAccess.Push(dba);
        }

        /// <summary>
        /// Unit holds the money amount and Amount the gold, the same layout AddPayoutManifest and
        /// the manifest views use. Entries go in newest first.
        /// </summary>
        public void AddIncomingManifest(Guild g, int userid, string category, int money, int gold)
        {
            GuildManifest m = new GuildManifest();
            m.UserId = userid;
            m.Category = category;
            m.Unit = money;
            m.Amount = gold;
            m.CreateTime = System.DateTime.Now;
            g.IncomeManifest.Insert(0, m);
            Action dba = delegate { DbAccess.Instance.AddGuildManifest(g.Id, userid, (int)GuildManifestType.Incoming, category, money, gold); };
            DbAccessPool.MainDbAccess.Push(dba);
        }

        /// <summary>
        /// Same layout as AddIncomingManifest, stored in PayoutManifest with the Payout type.
        /// </summary>
        public void AddPayoutManifest(Guild g, int userid, string category, int money, int gold)
        {
            GuildManifest m = new GuildManifest();
            m.UserId = userid;
            m.Category = category;
            m.Unit = money;
            m.Amount = gold;
            m.CreateTime = System.DateTime.Now;
            g.PayoutManifest.Insert(0, m);
            Action dba = delegate { DbAccess.Instance.AddGuildManifest(g.Id, userid, (int)GuildManifestType.Payout, category, money, gold); };
            DbAccessPool.MainDbAccess.Push(dba);
        }

        /// <summary>
        /// Requires Right_SetPrice, or sends -1; otherwise sends Profit's code.
        /// </summary>
        public void OnGuildProfit(int Gold, int Money, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnGuildProfit Begin : SessionID = {0}, LoginName = {1}, Money = {2} , GuildID = {3}, PlayerMoney = {4}.", sessionID, player.LoginName, Money, guild.Id, player.Money);
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GuildProfit", DateTime.Now);

            if (!Check(player.UserID, (int)GuildRightType.Right_SetPrice))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildProfitResult(-1));
                return;
            }
            int ret = Profit(guild, Gold, Money);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GuildProfitResult(ret));

        }

        /// <summary>
        /// skillid must exist in SkillConfig, because the indexer throws otherwise. Returns null
        /// when the guild's Level is below the skill's SkillLevel. Otherwise returns the guild's
        /// record, which is created on the first request in Prepare with the config price and
        /// FinishTime MaxValue, and persisted. Merely listing skills therefore creates records.
        /// </summary>
        private GuildSkill GetGuildSkill(Guild g, int skillid)
        {
            if (g.Level < SkillConfig[skillid].SkillLevel) return null;
            GuildSkill gs = g.Skills.Find(k => skillid == k.SkillId);
            if (gs == null)
            {
                gs = new GuildSkill();
                gs.SkillId = skillid;
                gs.Price = SkillConfig[skillid].Price;
                gs.FinishTime = DateTime.MaxValue;
                gs.Status = (int)SkillStatus.Prepare;
                g.Skills.Add(gs);
                Action dba = delegate
                {
                    DbAccess.Instance.AddGuildSkill(g.Id, gs.SkillId, gs.Price, gs.Status, gs.FinishTime);
                };
                DbAccessPool.SecdDbAccess.Push(dba);
            }
            return gs;
        }

        /// <summary>
        /// Lists the guild skills the guild's level allows; skills above that level are left out
        /// because GetGuildSkill returns null. A skill in research shows its remaining seconds.
        /// </summary>
        public void OnGetGuildSkill(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildSkill", DateTime.Now);
            Guild g = GetUserGuild(player.UserID);
            if (g == null) return;
            SvLogger.Debug("OnGetGuildSkill Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, g.Id);
            GuildSkillList gsl = new GuildSkillList();
            foreach (GuildSkillConfig config in SkillConfig.Values)
            {
                GuildProtocolServer.GuildSkill cgs = new GuildProtocolServer.GuildSkill();
                GuildSkill gs = GetGuildSkill(g, config.SkillId);
                cgs.Id = config.SkillId;
                cgs.Level = config.SkillLevel;
                cgs.Name = config.SkillName;
                cgs.PriceUnit = config.PriceUnit;
                cgs.BasePrice = config.Price;
                cgs.Fee = (int)config.Fee;
                cgs.Unit = config.Unit;
                cgs.Time = string.Format(ResourceManager.GetString("TimeFormat1"), config.ResearchHours);
                cgs.Desc = config.Description;
                cgs.Class = (int)GoodsManager.Instance.GetGoods(config.SkillId).GoodsClass;
                if (gs != null)
                {
                    cgs.Price = (int)gs.Price;
                    switch ((SkillStatus)gs.Status)
                    {
                        case SkillStatus.Prepare:
                            cgs.Status = ResourceManager.GetString("ResearchPrepare");
                            break;
                        case SkillStatus.Research:
                            cgs.Status = string.Format(ResourceManager.GetString("Research"), (gs.FinishTime - System.DateTime.Now).TotalSeconds);
                            break;
                        case SkillStatus.Finish:
                            cgs.Status = ResourceManager.GetString("ResearchFinish");
                            break;
                    }
                    gsl.Add(cgs);
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildSkillResult(gsl));
        }

        /// <summary>
        /// Chairman only (-1). An unknown skill gives 1. A price outside 50% to 150% of the config
        /// price gives 2: a base of 1000 allows 500 to 1500 inclusive. A skill above the guild's
        /// level gives 3; otherwise 0.
        /// </summary>
        public void OnSetGuildSkillPrice(int Id, int Price, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild g = GetUserGuild(player.UserID);
            if (g == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "SetGuildSkillPrice", DateTime.Now);
            SvLogger.Debug("OnSetGuildSkillPrice Begin : SessionID = {0}, LoginName = {1}, GuildID = {2} Price = {3}.", sessionID, player.LoginName, g.Id, Price);

            if (g.Chairman != player.UserID)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.SetGuildSkillPriceResult(-1));
                return;
            }
            if (!SkillConfig.ContainsKey(Id))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.SetGuildSkillPriceResult(1));
                return;
            }
            if (Price < SkillConfig[Id].Price * 0.5 || Price > SkillConfig[Id].Price * 1.5)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.SetGuildSkillPriceResult(2));
                return;
            }
            GuildSkill gs = GetGuildSkill(g, Id);
            if (gs != null)
            {
                gs.Price = Price;
                Action dba = delegate
                {
                    DbAccess.Instance.GuildSetSkillPrice(g.Id, gs.SkillId, gs.Price);
                };
                DbAccessPool.SecdDbAccess.Push(dba);
            }
            else
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.SetGuildSkillPriceResult(3));
                return;
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.SetGuildSkillPriceResult(0));
        }

        /// <summary>
        /// Codes: -1 no Right_Research, 1 unknown skill, 5 another guild skill is already in
        /// research, 3 the guild's level is too low, 2 the skill is not in Prepare, 4 the treasury
        /// cannot pay the fee, 0 started. A timer then calls SkillResearchFinished after
        /// ResearchHours.
        /// </summary>
        public void OnResearchGuildSkill(int Id, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild g = GetUserGuild(player.UserID);
            if (g == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "ResearchGuildSkill", DateTime.Now);
            SvLogger.Debug("OnResearchGuildSkill Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}, SkillID = {3}.", sessionID, player.LoginName, g.Id, Id);

            if (!Check(player.UserID, (int)GuildRightType.Right_Research))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(-1));
                return;
            }
            if (!SkillConfig.ContainsKey(Id))
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(1));
                return;
            }
            // Only one guild skill may be in research at a time.
            foreach (GuildSkill gsitem in g.Skills)
            {
                if ((int)gsitem.Status == (int)SkillStatus.Research)
                {
                    FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(5));
                    return;
                }
            }
            GuildSkill gs = GetGuildSkill(g, Id);
            if (gs == null)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(3));
                return;
            }
            else if (gs.Status != (int)SkillStatus.Prepare)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(2));
                return;
            }
            int consumemoney = 0;
            int consumegold = 0;
            // The fee comes from the treasury in money or gold according to Unit. A Unit outside
            // both cases leaves the cost at 0.
            switch (SkillConfig[Id].Unit)
            {
                case (int)ResearchUnit.Money:
                    if (g.Asset.Money < SkillConfig[Id].Fee)
                    {
                        FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(4));
                        return;
                    }
                    consumemoney = (int)SkillConfig[Id].Fee;
                    break;
                case (int)ResearchUnit.Gold:
                    if (g.Asset.Gold < SkillConfig[Id].Fee)
                    {
                        FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(4));
                        return;
                    }
                    consumegold = (int)SkillConfig[Id].Fee;
                    break;
            }
            gs.Status = (int)SkillStatus.Research;
            gs.FinishTime = DateTime.Now.AddHours(SkillConfig[Id].ResearchHours);
            g.Asset.Money -= consumemoney;
            g.Asset.Gold -= consumegold;
            Action dba = delegate
            {
                DbAccess.Instance.UpdateGuildAsset(g.Id, g.Asset.Gold, g.Asset.Money);
                DbAccess.Instance.UpdateGuildSkill(g.Id, gs.SkillId, gs.Status, gs.FinishTime);
            };
            DbAccessPool.SecdDbAccess.Push(dba);
            AddPayoutManifest(g, player.UserID, ResourceManager.GetString("ResearchTitle"), consumemoney, consumegold);
            SortedParamTimer.GetInstance().AddTimer(SkillResearchFinished, gs.FinishTime, gs);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.ResearchGuildSkillResult(0));
        }

        /// <summary>
        /// Pages the income entries. Entries whose Category equals the PointReward resource text
        /// and whose UserId names a known strong point show the point's name; other entries show
        /// the emperor's name.
        /// </summary>
        public void OnGetGuildIncomeManifest(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildIncomeManifest", DateTime.Now);
            SvLogger.Debug("OnGetGuildIncomeManifest Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            int pages;
            var list = Misc.Instance.GetPage(ref Page, Size, guild.IncomeManifest, out pages);
            GuildManifestList manifestlist = new GuildManifestList();
            foreach (GuildManifest manifest in list)
            {
                GuildProtocolServer.GuildManifest cmanifest = new GuildProtocolServer.GuildManifest();
                if (manifest.Category == ResourceManager.GetString("PointReward") && StrongPointManager.Instance.GetStrongPointInfo(manifest.UserId) != null)
                    cmanifest.Name = StrongPointManager.Instance.GetStrongPointInfo(manifest.UserId).PointName;
                else
                    cmanifest.Name = EmperorManager.Instance.GetEmperor(manifest.UserId).EmperorName;
                cmanifest.Type = manifest.Category;
                cmanifest.Unit = manifest.Unit;
                cmanifest.Amount = (int)manifest.Amount;
                cmanifest.Time = manifest.CreateTime.ToString();
                manifestlist.Add(cmanifest);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildManifestResult(pages, Page, manifestlist));
        }

        /// <summary>
        /// Pages the payout entries; each UserId must have an emperor for the name.
        /// </summary>
        public void OnGetGuildPayoutManifest(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildPayoutManifest", DateTime.Now);
            SvLogger.Debug("OnGetGuildPayoutManifest Begin : SessionID = {0}, LoginName = {1}, GuildID = {2}.", sessionID, player.LoginName, guild.Id);
            int pages;
            var list = Misc.Instance.GetPage(ref Page, Size, guild.PayoutManifest, out pages);
            GuildManifestList manifestlist = new GuildManifestList();
            foreach (GuildManifest manifest in list)
            {
                GuildProtocolServer.GuildManifest cmanifest = new GuildProtocolServer.GuildManifest();
                cmanifest.Name = EmperorManager.Instance.GetEmperor(manifest.UserId).EmperorName;
                cmanifest.Type = manifest.Category;
                cmanifest.Unit = manifest.Unit;
                cmanifest.Amount = (int)manifest.Amount;
                cmanifest.Time = manifest.CreateTime.ToString();
                manifestlist.Add(cmanifest);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildManifestResult(pages, Page, manifestlist));
        }

        /// <summary>
        /// The contributions of every member of the player's guild, newest first.
        /// </summary>
        public void OnGetGuildContributeHistory(int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildContributeHistory", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            List<GuildContributorHistory> all = new List<GuildContributorHistory>();
            foreach (Member m in guild.Members)
                all.AddRange(m.ContributorHistory);
            all.Sort((a, b) => b.CreateTime.CompareTo(a.CreateTime));
            SendContributeHistory(all, Page, Size, sessionID);
        }

        /// <summary>
        /// Pages the history of one member of the caller's guild. Nothing is sent when UserId is
        /// not a member.
        /// </summary>
        public void OnGetGuildMemberContributeHistory(int UserId, int Page, int Size, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetGuildMemberContributeHistory", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            Member mem = guild.Members.Find(mem1 => mem1.UserId == UserId);
            if (mem == null) return;
            SendContributeHistory(mem.ContributorHistory, Page, Size, sessionID);
        }

        /// <summary>
        /// Pages a history list and sends it. Each entry's UserId must have an emperor for the
        /// name.
        /// </summary>
        private void SendContributeHistory(List<GuildContributorHistory> history, int Page, int Size, short sessionID)
        {
            int pages;
            List<GuildContributorHistory> list = Misc.Instance.GetPage<GuildContributorHistory>(ref Page, Size, history, out pages);
            GuildContributeHistoryList clientList = new GuildContributeHistoryList();
            foreach (GuildContributorHistory item in list)
            {
                GuildProtocolServer.GuildContributeHistory clientItem = new GuildProtocolServer.GuildContributeHistory();
                clientItem.Name = EmperorManager.Instance.GetEmperor(item.UserId).EmperorName;
                clientItem.Type = item.Category;
                clientItem.Cost = item.Cost.ToString();
                clientItem.Time = item.CreateTime.ToString();
                clientList.Add(clientItem);
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetGuildContributeHistoryResult(pages, Page, clientList));
        }

        /// <summary>
        /// Returns the member's record for skillid, creating it in Prepare with Finish MaxValue and
        /// persisting it when it is missing.
        /// </summary>
        private MemberSkill GetMemberSkill(Member m, int skillid)
        {
            MemberSkill ms = m.Skills.Find(mskill => mskill.SkillId == skillid);
            if (ms == null)
            {
                ms = new MemberSkill();
                ms.GuildId = m.GuildId;
                ms.MemberId = m.UserId;
                ms.SkillId = skillid;
                ms.Status = (int)SkillStatus.Prepare;
                ms.Finish = DateTime.MaxValue;
                m.Skills.Add(ms);
                Action dba = delegate
                {
                    DbAccess.Instance.UpdateMemberSkill(ms.GuildId, ms.MemberId, ms.SkillId, ms.Status, ms.Finish);
                };
                DbAccessPool.SecdDbAccess.Push(dba);
            }
            return ms;
        }

        /// <summary>
        /// Codes: 1 the guild skill has not finished research, 3 the caller is not a member, 4
        /// another make is running, 2 this skill's make is not in Prepare, 5 the player cannot pay,
        /// 0 started. Id must exist in SkillConfig and the guild's level must allow it, because
        /// gskill is used without a null check. The price goes from the player to the treasury.
        /// </summary>
        public void OnMakeGuildSkill(int Id, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "MakeGuildSkill", DateTime.Now);
            GuildSkill gskill = GetGuildSkill(guild, Id);
            SvLogger.Debug("OnMakeGuildSkill Begin : SessionID = {0}, SkillID = {1}, LoginName = {2}.", sessionID, guild.Id, player.LoginName);
            if (gskill.Status != (int)SkillStatus.Finish)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MakeGuildSkillResult(1));
                return;
            }
            Member m = GetMember(player.UserID);
            if (m == null)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MakeGuildSkillResult(3));
                return;
            }
            foreach (MemberSkill ms in m.Skills)
            {
                if (ms.Status == (int)SkillStatus.Research)
                {
                    FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MakeGuildSkillResult(4));
                    return;
                }
            }
            MemberSkill mskill = GetMemberSkill(m, gskill.SkillId);
            if (mskill.Status != (int)SkillStatus.Prepare)
            {
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MakeGuildSkillResult(2));
                return;
            }
            int paymoney = 0;
            int paygold = 0;
            // The member pays the guild's set Price in money or in current city gold, according to
            // PriceUnit.
            switch (SkillConfig[Id].PriceUnit)
            {
                case (int)MakeUnit.Money:
                    if (player.Money < gskill.Price)
                    {
                        FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MakeGuildSkillResult(5));
                        return;
                    }
                    paymoney = (int)gskill.Price;
                    break;
                case (int)MakeUnit.Gold:
                    if (player.Emperor.CurrentCity.BaseInfo.Gold < gskill.Price)
                    {
                        FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MakeGuildSkillResult(5));
                        return;
                    }
                    paygold = (int)gskill.Price;
                    break;
            }
            // Finish is set MakeMinutes from now; SkillMakeFinished then delivers the item and
            // returns the skill to Prepare.
            mskill.Status = (int)SkillStatus.Research;
            mskill.Finish = DateTime.Now.AddMinutes(SkillConfig[Id].MakeMinutes);
            player.Money -= paymoney;
            player.Emperor.CurrentCity.BaseInfo.Gold -= paygold;
            guild.Asset.Money += paymoney;
            guild.Asset.Gold += paygold;
            Action dba = delegate
            {
                if (paymoney >= 0)
                {
                    DbAccess.Instance.ModifyMoney(player.UserID, paymoney, DbAccess.MoneyLogOp.GuildType);
                    DbAccess.Instance.AddMemberSkill(guild.Id, mskill.MemberId, mskill.SkillId, mskill.Status, mskill.Finish);
                }
                DbAccess.Instance.UpdateGuildAsset(guild.Id, guild.Asset.Gold, guild.Asset.Money);
            };
            DbAccessPool.SecdDbAccess.Push(dba);
            AddIncomingManifest(guild, player.UserID, ResourceManager.GetString("MakeTitle"), paymoney, paygold);
            // The timer id is kept in makeskilltimer so Quit can cancel it. Add needs the user to
            // have no entry; the entry is removed when the timer fires, and the Research check
            // above turns away a second concurrent make.
            long timerid = SortedParamTimer.GetInstance().AddTimer(SkillMakeFinished, mskill.Finish, mskill);
            makeskilltimer.Add(player.UserID, timerid);
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.MakeGuildSkillResult(0));
            Singleton<Misc>.Instance.RefreshEmperorInfo(player);
            Singleton<Misc>.Instance.RefreshCityInfo(player);
        }

        /// <summary>
        /// Lists the skills the guild has finished researching, with the caller's make status for
        /// each. Member records are created on demand, which requires the caller to be a member.
        /// </summary>
        public void OnGetMemberSkill(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.Guild, "GetMemberSkill", DateTime.Now);
            GuildSkillList gsl = new GuildSkillList();
            foreach (GuildSkillConfig config in SkillConfig.Values)
            {
                GuildProtocolServer.GuildSkill cgs = new GuildProtocolServer.GuildSkill();
                GuildSkill gskill = GetGuildSkill(guild, config.SkillId);
                cgs.Id = config.SkillId;
                cgs.Level = config.SkillLevel;
                cgs.Name = config.SkillName;
                cgs.PriceUnit = config.PriceUnit;
                cgs.BasePrice = config.Price;
                cgs.Fee = (int)config.Fee;
                cgs.Unit = config.Unit;
                cgs.Time = string.Format(ResourceManager.GetString("TimeFormat2"), config.MakeMinutes);
                cgs.Desc = config.Description;
                cgs.Class = (int)GoodsManager.Instance.GetGoods(config.SkillId).GoodsClass;
                if (gskill != null && gskill.Status == (int)SkillStatus.Finish)
                {
                    MemberSkill mskill = GetMemberSkill(GetMember(player.UserID), gskill.SkillId);
                    cgs.Price = (int)gskill.Price;
                    switch ((SkillStatus)mskill.Status)
                    {
                        case SkillStatus.Prepare:
                            cgs.Status = ResourceManager.GetString("MakePrepare");
                            break;
                        case SkillStatus.Research:
                            cgs.Status = string.Format(ResourceManager.GetString("Make"), (mskill.Finish - System.DateTime.Now).TotalSeconds);
                            break;
                        case SkillStatus.Finish:
                            cgs.Status = ResourceManager.GetString("MakeFinish");
                            break;
                    }
                    gsl.Add(cgs);
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildProtocolServer.GuildCallback.SendCallback.GetMemberSkillResult(gsl));
        }

        /// <summary>
        /// Resets a guild's Elohim when it does not fit its faction. Wei guilds may have ZhuJiao or
        /// DaoRen and default to ZhuJiao; other guilds may have TianZun or XianWen and default to
        /// TianZun. A reset also sets level 1 and friendship 0. A level outside 1..5 is reset the
        /// same way. Each reset is persisted.
        /// </summary>
        private void CheckElohimIDvalidity(Guild g)
        {
            if (g.Faction == (int)EnumFaction.Wei)
            {
                if ((g.ElohimID != (int)EnumElohim.ZhuJiao) && (g.ElohimID != (int)EnumElohim.DaoRen))
                {
                    g.ElohimID = (int)EnumElohim.ZhuJiao;
                    g.ElohimLev = 1;
                    g.ElohimFriendValue = 0;

                    Action dba = delegate
                    {
                        DbAccess.Instance.UpdateGuildElohim(g.Id, g.ElohimID, g.ElohimLev, g.ElohimFriendValue);
                    };
                    DbAccessPool.MainDbAccess.Push(dba);
                }
            }
            else
            {
                if ((g.ElohimID != (int)EnumElohim.TianZun) && (g.ElohimID != (int)EnumElohim.XianWen))
                {
                    g.ElohimID = (int)EnumElohim.TianZun;
                    g.ElohimLev = 1;
                    g.ElohimFriendValue = 0;

                    Action dba = delegate
                    {
                        DbAccess.Instance.UpdateGuildElohim(g.Id, g.ElohimID, g.ElohimLev, g.ElohimFriendValue);
                    };
                    DbAccessPool.MainDbAccess.Push(dba);
                }
            }

            if (g.ElohimLev < 1 || g.ElohimLev > 5)
            {
                g.ElohimLev = 1;
                g.ElohimFriendValue = 0;

                Action dba = delegate
                {
                    DbAccess.Instance.UpdateGuildElohim(g.Id, g.ElohimID, g.ElohimLev, g.ElohimFriendValue);
                };
                DbAccessPool.MainDbAccess.Push(dba);
            }
        }

        /// <summary>
        /// Reports whether ElohimID is allowed for the guild's faction under the same rule as the
        /// overload above. As a side effect it resets an out-of-range level in memory without
        /// persisting it.
        /// </summary>
        private bool CheckElohimIDvalidity(Guild g, int ElohimID)
        {
            if (g.Faction == (int)EnumFaction.Wei)
            {
                if ((ElohimID != (int)EnumElohim.ZhuJiao) && (ElohimID != (int)EnumElohim.DaoRen))
                {
                    return false;
                }
            }
            else
            {
                if ((ElohimID != (int)EnumElohim.TianZun) && (ElohimID != (int)EnumElohim.XianWen))
                {
                    return false;
                }
            }

            if (g.ElohimLev < 1 || g.ElohimLev > 5)
            {
                g.ElohimLev = 1;
                g.ElohimFriendValue = 0;
            }

            return true;
        }

        /// <summary>
        /// Returns a new list holding the guild's Elohim buffs: null when the player has no guild,
        /// empty when the guild's Elohim has no buffs configured.
        /// </summary>
        public List<GuildElohimBuff> GetGuildElohimInfo(PlayerInfo player)
        {
            List<GuildElohimBuff> datas = new List<GuildElohimBuff>();
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null)
            {
                return null;
            }

            if (GuildElohim.ContainsKey(guild.ElohimID))
            {
                foreach (GuildElohimBuff buff in GuildElohim[guild.ElohimID])
                {
                    datas.Add(buff);
                }
            }

            return datas;
        }

        /// <summary>
        /// Sends the player's money and the current city's gold and resources, which are the
        /// amounts an offering can use. Convert.ToInt32 throws OverflowException on values beyond
        /// int range.
        /// </summary>
        public void OnShowOblationExInfo(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;

            GuildProtocolServer.OblationExResourceInfo info = default(GuildProtocolServer.OblationExResourceInfo);

            info.Money = player.Money;
            EmperorInfo emp = PlayerManager.Instance.GetPlayer(player.UserID).Emperor;
            if (emp != null)
            {
                PlayerCityInfo city = emp.CurrentCity;
                if (city != null)
                {
                    CityBaseInfo bi = city.BaseInfo;
                    info.Gold = System.Convert.ToInt32(city.BaseInfo.Gold);
                    info.Food = System.Convert.ToInt32(bi.GetResource(EnumNamed.Food).Num);
                    info.Wood = System.Convert.ToInt32(bi.GetResource(EnumNamed.Wood).Num);
                    info.Stone = System.Convert.ToInt32(bi.GetResource(EnumNamed.Stone).Num);
                    info.Metal = System.Convert.ToInt32(bi.GetResource(EnumNamed.Iron).Num);
                }
            }
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildCallback.SendCallback.ShowOblationExInfoRsp(info));

            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.GuildOBlation, "ShowOblationExInfo", System.DateTime.Now);
        }

        /// <summary>
        /// Sends the guild's Elohim, level, friendship and buffs, after CheckElohimIDvalidity has
        /// corrected an invalid Elohim. The caller must be a member, because minfo is used without
        /// a check.
        /// </summary>
        public void OnGetGuilEloHimInfo(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;

            Member minfo = null;

            minfo = GetMember(guild, player.UserID);
            long ContributeValue = minfo.Contributor.Cost;
            GuildElohimBuffInfo elohimInfo = default(GuildElohimBuffInfo);

            elohimInfo.elohimInfo.buffInfo = new buffLst();
            CheckElohimIDvalidity(guild);
            elohimInfo.factionName = guild.Faction;
            elohimInfo.elohimInfo.id = guild.ElohimID;
            elohimInfo.contributeValue = ContributeValue.ToString();
            elohimInfo.elohimInfo.friendLev = guild.ElohimLev;
            elohimInfo.elohimInfo.friendValue = System.Convert.ToString(guild.ElohimFriendValue);
            if (GuildElohim.ContainsKey(guild.ElohimID))
            {
                foreach (GuildElohimBuff buff in GuildElohim[guild.ElohimID])
                {
                    GuildProtocolServer.buff buffInfo = default(GuildProtocolServer.buff);
                    buffInfo.id = buff.BuffID;
                    buffInfo.name = buff.BuffName;
                    buffInfo.type = buff.BuffType;
                    buffInfo.desc = buff.BuffDesc;
                    buffInfo.reqFriendLev = buff.BuffReqFriendLev;
                    buffInfo.contributeCost = System.Convert.ToString(buff.ContributeCost);
                    // canLastTime is -1 when a buff has no duration configured; otherwise it is
                    // the configured value converted to an int.
                    if (buff.BuffContinueTime != null)
                    {
                        buffInfo.canLastTime = System.Convert.ToInt32(buff.BuffContinueTime);
                    }
                    else
                    {
                        buffInfo.canLastTime = -1;
                    }
                    // A buff can be taken only when both the guild's friendship and the member's
                    // own contribution reach its ContributeCost. For example, a cost of 5000 with
                    // guild friendship 6000 and member Cost 4000 gives false.
                    if (guild.ElohimFriendValue >= buff.ContributeCost)
                    {
                        if (minfo.Contributor.Cost >= buff.ContributeCost)
                        {
                            buffInfo.bCanGet = true;
                        }
                        else
                        {
                            buffInfo.bCanGet = false;
                        }
                    }
                    else
                    {
                        buffInfo.bCanGet = false;
                    }
                    elohimInfo.elohimInfo.buffInfo.Add(buffInfo);
                }
            }

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, GuildCallback.SendCallback.GetGuidElohimRsp(elohimInfo));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.GuildOBlation, "GetGuilEloHimInfo", DateTime.Now);
        }

        /// <summary>
        /// Only the guild President may change the Elohim. Choosing the current Elohim, or one the
        /// faction does not allow, is refused. A change resets friendship to 0 and level to 1 and
        /// is persisted; each outcome is answered with a StringConfig message keyed by its code.
        /// </summary>
        public void OnChangeGuildElohimReq(EnumElohim newElohim, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.GuildOBlation, "ChangeGuildElohimReq", DateTime.Now);
            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnChangeGuildElohimReq Begin : SessionID = {0}, GuildID = {1}, LoginName = {2}.", sessionID, guild.Id, player.LoginName);

            if (!(player.Emperor.LeagueOfficialPos == EnumLeagueOfficialPos.President))
            {
                int ret = 8061;
                string optResult = StringConfig.Instance.GetString(ret.ToString());
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.ChangeGuildElohimRsp(ret, optResult));
                SvLogger.Debug("OnChangeGuildElohimReq Fail : SessionID ={0} , LoginName = {1} ,OptResult = {2}.", sessionID, player.LoginName, optResult);
                return;
            }
            if ((int)newElohim == guild.ElohimID)
            {
                int ret = 8062;
                string optResult = StringConfig.Instance.GetString(ret.ToString());
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.ChangeGuildElohimRsp(ret, optResult));
                SvLogger.Debug("OnChangeGuildElohimReq Fail : SessionID ={0} , LoginName = {1} ,OptResult = {2}.", sessionID, player.LoginName, optResult);
                return;
            }
            if (CheckElohimIDvalidity(guild, (int)newElohim))
            {
                guild.ElohimID = (int)newElohim;
                guild.ElohimFriendValue = 0;
                guild.ElohimLev = 1;

                int ret = 8016;
                string optResult = StringConfig.Instance.GetString(ret.ToString());
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.ChangeGuildElohimRsp(ret, optResult));

                Action dba = delegate
                {
                    DbAccess.Instance.UpdateGuildElohim(guild.Id, guild.ElohimID, guild.ElohimLev, guild.ElohimFriendValue);
                };
                DbAccessPool.MainDbAccess.Push(dba);

                SvLogger.Debug("OnChangeGuildElohimReq  : SessionID ={0} , LoginName = {1} ,OptResult = {2}.", sessionID, player.LoginName, optResult);
            }
            else
            {
                int ret = 8015;
                string optResult = StringConfig.Instance.GetString(ret.ToString());
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.ChangeGuildElohimRsp(ret, optResult));
                SvLogger.Debug("OnChangeGuildElohimReq  : SessionID ={0} , LoginName = {1} ,OptResult = {2}.", sessionID, player.LoginName, optResult);
            }
        }

        /// <summary>
        /// Rejects any negative amount. Amounts above what the player holds are lowered to the
        /// holding: money from the player, the rest from the current city. EquipID must name an
        /// item in the bag that is not a horse-kind equipment, or be -1 for no item. ref lets the
        /// caller use the lowered amounts.
        /// </summary>
        private bool CheckExInfo(ref ExInfo _exInfo, PlayerInfo player)
        {
            bool bdFlag = false;

            if (_exInfo.Food < 0) return false;
            if (_exInfo.Gold < 0) return false;
            if (_exInfo.Metal < 0) return false;
            if (_exInfo.Money < 0) return false;
            if (_exInfo.Stone < 0) return false;
            if (_exInfo.Wood < 0) return false;

            if (_exInfo.Money > player.Money)
            {
                _exInfo.Money = player.Money;
            }
            EmperorInfo emp = PlayerManager.Instance.GetPlayer(player.UserID).Emperor;

            PlayerCityInfo city = emp.CurrentCity;
            CityBaseInfo bi = city.BaseInfo;
            if (_exInfo.Gold > city.BaseInfo.Gold)
            {
                _exInfo.Gold = (int)city.BaseInfo.Gold;
            }
            CityResourceInfo food = bi.GetResource(EnumNamed.Food);
            if (_exInfo.Food > food.Num)
            {
                _exInfo.Food = (int)food.Num;
            }
            CityResourceInfo wood = bi.GetResource(EnumNamed.Wood);
            if (_exInfo.Wood > wood.Num)
            {
                _exInfo.Wood = (int)wood.Num;
            }
            CityResourceInfo stone = bi.GetResource(EnumNamed.Stone);
            if (_exInfo.Stone > stone.Num)
            {
                _exInfo.Stone = (int)stone.Num;
            }
            CityResourceInfo metal = bi.GetResource(EnumNamed.Iron);
            if (_exInfo.Metal > metal.Num)
            {
                _exInfo.Metal = (int)metal.Num;
            }

            if (player.BagEquipList != null)
            {
                foreach (PlayerBagEquipInfo item in player.BagEquipList.Values)
                {
                    if (item.EquipUniqueID == _exInfo.EquipID)
                    {
                        if ((item.Goods.GoodsClass == EnumGoodsClass.Equip) && (HTBaseFunc.NullToInt(item.Goods.Data1) == (int)EnumGoodsKind.Horse))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }

            if (!bdFlag)
            {
                if (_exInfo.EquipID != -1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns an offering into Elohim friendship. Amounts are validated and lowered by
        /// CheckExInfo and converted to a value; the guild's level and friendship are advanced;
        /// then the resources, money and item are taken from the player, the result is persisted,
        /// and the new level and value are sent back.
        /// </summary>
        public void OnExEloHimFriendData(ExInfo _exInfo, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;

            if (!CheckExInfo(ref _exInfo, player))
            {
                int ret = 8014;
                string optResult = StringConfig.Instance.GetString(ret.ToString());
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.ExElohimFriendValueFail(ret, optResult));
                return;
            }

            // Value is computed before the guild lookup; a player without a guild is dropped
            // afterwards with nothing deducted.
            long lOblationValue = ConvertEloHimFriendValue(player, _exInfo);

            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;
            SvLogger.Debug("OnExEloHimFriendData Begin : SessionID = {0}, LoginName = {1}, Money = {2}, GildID = {3}, PlayerMoney = {4}. ", sessionID, player.LoginName, _exInfo.Money, guild.Id, player.Money);
            // Level thresholds are checked in turn on the running total, and a step subtracts its
            // threshold. For example, level 1 holding 60000 plus an offering of 20000 gives 80000,
            // which becomes level 2 with 10000. At 500000 or more the level becomes 5 and the
            // value is capped at 500000.
            long _lFriendValueTotal = guild.ElohimFriendValue + lOblationValue;
            int _iFriendLev = guild.ElohimLev;

            if (_lFriendValueTotal >= 0 && _lFriendValueTotal < 70000 && _iFriendLev <= 1)
            {
                _iFriendLev = 1;
            }
            if (_lFriendValueTotal >= 70000 && _lFriendValueTotal < 150000 && _iFriendLev <= 1)
            {
                _iFriendLev = 2;
                _lFriendValueTotal = _lFriendValueTotal - 70000;
            }
            if (_lFriendValueTotal >= 150000 && _lFriendValueTotal < 300000 && _iFriendLev <= 2)
            {
                _iFriendLev = 3;
                _lFriendValueTotal = _lFriendValueTotal - 150000;
            }
            if (_lFriendValueTotal >= 300000 && _lFriendValueTotal < 500000 && _iFriendLev <= 3)
            {
                _iFriendLev = 4;
                _lFriendValueTotal = _lFriendValueTotal - 300000;
            }
            if (_lFriendValueTotal >= 500000)
            {
                _iFriendLev = 5;
                _lFriendValueTotal = 500000;
            }

            // Deductions use the amounts CheckExInfo may have lowered, so they do not exceed what
            // the player held.
            player.Emperor.CurrentCity.BaseInfo.Gold -= _exInfo.Gold;
            CityResourceInfo tmpcityF = null;
            tmpcityF = player.Emperor.CurrentCity.BaseInfo.GetResource(EnumNamed.Food);
            if (tmpcityF != null)
                tmpcityF.Num -= _exInfo.Food;
            CityResourceInfo tmpcityW = null;
            tmpcityW = player.Emperor.CurrentCity.BaseInfo.GetResource(EnumNamed.Wood);
            if (tmpcityW != null)
                tmpcityW.Num -= _exInfo.Wood;
            CityResourceInfo tmpcityS = null;
            tmpcityS = player.Emperor.CurrentCity.BaseInfo.GetResource(EnumNamed.Stone);
            if (tmpcityS != null)
                tmpcityS.Num -= _exInfo.Stone;
            CityResourceInfo tmpcityI = null;
            tmpcityI = player.Emperor.CurrentCity.BaseInfo.GetResource(EnumNamed.Iron);
            if (tmpcityI != null)
                tmpcityI.Num -= _exInfo.Metal;
            guild.ElohimLev = _iFriendLev;
            guild.ElohimFriendValue = _lFriendValueTotal;
            player.Money -= _exInfo.Money;
            PlayerInfo p = PlayerManager.Instance.GetPlayer(player.UserID);
            p.AsyncConsumeBagEquip(_exInfo.EquipID, 0, "", true);

            // The DB delegate writes the friendship and level computed above, and the money change
            // as a positive amount, as Contribute does.
            Action dba = delegate
            {
                DbAccess.Instance.ModifyMoney(player.UserID, _exInfo.Money, DbAccess.MoneyLogOp.GuildType);
                DbAccess.Instance.UpdateGuildElohimInfo(guild.Id, _lFriendValueTotal, _iFriendLev);
            };
            DbAccessPool.MainDbAccess.Push(dba);

            string tmpstr = string.Format(StringConfig.Instance.GetString("8013"), lOblationValue);
            FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.UpdateElohimFriendValue(_iFriendLev, _lFriendValueTotal.ToString(), tmpstr, _exInfo.Money));

            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.GuildOBlation, "ExEloHimFriendData", DateTime.Now);
        }

        /// <summary>
        /// Friendship from an offering: money × 10, gold × 0.0003, and food, wood, stone and metal
        /// × 0.0001 each, plus the item's value. For example, 5 money and 100000 gold give 50 + 30
        /// = 80. Convert.ToInt64 rounds each term to the nearest integer, with halves going to the
        /// even neighbour.
        /// </summary>
        public long ConvertEloHimFriendValue(PlayerInfo player, ExInfo _exInfo)
        {
            long lResult = 0;
            long lClientExMoney = _exInfo.Money;
            lResult = lResult + lClientExMoney * 10;
            lResult = lResult + System.Convert.ToInt64(_exInfo.Gold * 0.0003);
            lResult = lResult + System.Convert.ToInt64(_exInfo.Food * 0.0001);
            lResult = lResult + System.Convert.ToInt64(_exInfo.Wood * 0.0001);
            lResult = lResult + System.Convert.ToInt64(_exInfo.Stone * 0.0001);
            lResult = lResult + System.Convert.ToInt64(_exInfo.Metal * 0.0001);

            lResult = lResult + ConvertEloHimFriendValueFromEquip(player, _exInfo.EquipID);
            return lResult;
        }

        /// <summary>
        /// Buys one buff of the guild's Elohim with the member's contribution. Type 11 and the
        /// other types each allow one purchase per day, tracked as separate OperateManager entries.
        /// The member's Cost must reach ContributeCost. Then the buff is added to the emperor,
        /// types 9 and 10 and those above 11 take effect at once, type 11 also grants the equipment
        /// BuffID, and the Cost is reduced and persisted.
        /// </summary>
        public void OnBuyElohimBuffRq(int iBuffID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null) return;
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, (int)EnumFunction.GuildOBlation, "BuyElohimBuffRq", System.DateTime.Now);
            SvLogger.Debug("OnBuyElohimBuffRq  : SessionID ={0} , LoginName = {1} ,ElohimBuffID = {2}.", sessionID, player.LoginName, iBuffID);

            Guild guild = GetUserGuild(player.UserID);
            if (guild == null) return;

            Member _mInfo = null;

            _mInfo = GetMember(guild, player.UserID);

            GuildElohimBuff buff = null;
            if (GuildElohim.ContainsKey(guild.ElohimID))
            {
                foreach (GuildElohimBuff item in GuildElohim[guild.ElohimID])
                {
                    if (item.BuffID == iBuffID)
                    {
                        // Works on the DeepClone result, so the ExpireTime set below is written to
                        // the returned object and not to the GuildElohim entry that other guilds
                        // read.
                        buff = item.DeepClone();
                        break;
                    }
                }

            }
            else
            {
                return;
            }
            if (buff == null)
            {
                return;
            }

            if (buff.BuffType != 11)
            {
                OperateInfo op = OperateManager.Instance.GetOperate(player.UserID, "BuyElohimBuff");
                if (op != null)
                {
                    // Blocked while the last purchase time plus one day is still at or after now.
                    DateTime etime = System.Convert.ToDateTime(op.OperateTime);
                    etime = etime.AddDays(1);
                    DateTime stime = System.DateTime.Now;
                    if (etime >= stime)
                    {
                        int ret = 8012;
                        string optResult = StringConfig.Instance.GetString(ret.ToString());
                        FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.BuyElohimBuffFail(ret, optResult));
                        return;
                    }
                }
            }
            if (buff.BuffType == 11)
            {
                OperateInfo op = OperateManager.Instance.GetOperate(player.UserID, "BuyElohimBuffHorse");
                if (op != null)
                {
                    DateTime etime = System.Convert.ToDateTime(op.OperateTime);
                    etime = etime.AddDays(1);
                    DateTime stime = System.DateTime.Now;
                    if (etime >= stime)
                    {
                        int ret = 8012;
                        string optResult = StringConfig.Instance.GetString(ret.ToString());
                        FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.BuyElohimBuffFail(ret, optResult));
                        return;
                    }
                }
            }

            if (!(_mInfo.Contributor.Cost >= buff.ContributeCost))
            {
                int ret = 8018;
                string optResult = StringConfig.Instance.GetString(ret.ToString());
                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.BuyElohimBuffFail(ret, optResult));
                return;
            }
            else
            {
                int iBuffTypeTmp = buff.BuffType;
                DateTime ExpireTimeTemp = System.DateTime.MinValue;
                buff.ExpireTime = System.DateTime.Now.AddHours(ConvertContinueTime(buff.BuffContinueTime));
                player.Emperor.AddElohimBuff(iBuffTypeTmp, buff);

                // Types below 9 record an expiry of now plus the duration. Other types record now,
                // because their effect is applied at once or, for type 11, is the item itself.
                if (buff.BuffType < 9)
                {
                    ExpireTimeTemp = System.DateTime.Now.AddHours(ConvertContinueTime(buff.BuffContinueTime));
                }
                else
                {
                    if (buff.BuffType != 11)
                    {
                        ExpireTimeTemp = System.DateTime.Now;
                        MakeEffectForSpecialBuff(player, buff);
                    }
                    else
                    {
                        ExpireTimeTemp = System.DateTime.Now;
                    }
                }

                if (buff.BuffType == 11)
                {
                    PlayerBagEquipInfo bei;
                    player.AsyncReceiptBagEquip(buff.BuffID, 0, false, 0, (int)EnumReceiptBagEquipParam.ElohimBuff, out bei, true);
                    string strType = "BuyElohimBuffHorse";
                    OperateManager.Instance.AddOperate(player.UserID, strType, buff.BuffName, "");
                }
                else
                {
                    string strType = "BuyElohimBuff";
                    OperateManager.Instance.AddOperate(player.UserID, strType, buff.BuffName, ExpireTimeTemp.ToString());
                }

                // The check above guarantees Cost ≥ ContributeCost, so the reduction takes effect.
                _mInfo.Contributor.Cost = ReduceContributeValue(player, _mInfo.Contributor.Cost, buff.ContributeCost);

                Action dba = delegate { DbAccess.Instance.UpdateGuildMemberContribute(guild.Id, _mInfo.UserId, _mInfo.Contributor.Cost, _mInfo.Contributor.Gold, _mInfo.Contributor.Money); };
                DbAccessPool.MainDbAccess.Push(dba);


                int ret1 = 8017;
                string optResult1 = string.Format(StringConfig.Instance.GetString(ret1.ToString()), buff.ContributeCost);

                FengShenNetwork.Instance.SvSendMsg(sessionID, GuildCallback.SendCallback.BuyElohimBuffSucc(ret1, optResult1));
            }

        }

        /// <summary>
        /// Buff duration in hours: 0 for null, otherwise the string parsed by double.Parse, which
        /// throws FormatException on text that is not a number.
        /// </summary>
        private double ConvertContinueTime(string continueTime)
        {
            if (continueTime == null)
            {
                return 0.0;
            }
            return double.Parse(continueTime);
        }

        /// <summary>
        /// Returns the value minus reduceValue, or the value unchanged when it is smaller than
        /// reduceValue; both cases are logged.
        /// </summary>
        private long ReduceContributeValue(PlayerInfo player, long playerContributeValue, long reduceValue)
        {
            if (playerContributeValue < reduceValue)
            {
                SvLogger.Debug("ReduceContributeValue  fail: LoginName = {0} ,PlayerContribute = {1},ReduceValue = {2}", player.LoginName, playerContributeValue, reduceValue);
                return playerContributeValue;
            }
            else
            {
                SvLogger.Debug("ReduceContributeValue  successfully: LoginName = {0} ,PlayerContribute = {1},ReduceValue = {2}", player.LoginName, playerContributeValue, reduceValue);
                return playerContributeValue - reduceValue;
            }
        }

        /// <summary>
        /// Applies the instant buffs to every general, including captive ones, in each of the
        /// player's cities. RecoverArmy sets CurrStrength to Strength, and RecoverMorale sets
        /// CurrEnergy to Energy. Other buff types change nothing here.
        /// </summary>
        private void MakeEffectForSpecialBuff(PlayerInfo player, GuildElohimBuff buff)
        {
            if (buff.BuffType == (int)ElohimBuffType.RecoverArmy)
            {
                PlayerCityInfo cityinfo;
                GeneralInfo generalinfo;
                if (player.Emperor.CityList != null)
                {
                    foreach (object item in player.Emperor.CityList.Values)
                    {
                        cityinfo = (PlayerCityInfo)item;
                        if (cityinfo.GeneralList != null)
                        {
                            foreach (object item1 in cityinfo.GeneralList.Values)
                            {
                                generalinfo = (GeneralInfo)item1;
                                generalinfo.CurrStrength = generalinfo.Strength;
                            }
                        }

                        if (cityinfo.CaptivedGeneralList != null)
                        {
                            foreach (object item1 in cityinfo.CaptivedGeneralList.Values)
                            {
                                generalinfo = (GeneralInfo)item1;
                                generalinfo.CurrStrength = generalinfo.Strength;
                            }
                        }

                    }
                }
            }
            if (buff.BuffType == (int)ElohimBuffType.RecoverMorale)
            {
                PlayerCityInfo cityinfo;
                GeneralInfo generalinfo;
                if (player.Emperor.CityList != null)
                {
                    foreach (object item in player.Emperor.CityList.Values)
                    {
                        cityinfo = (PlayerCityInfo)item;
                        if (cityinfo.GeneralList != null)
                        {
                            foreach (object item1 in cityinfo.GeneralList.Values)
                            {
                                generalinfo = (GeneralInfo)item1;
                                generalinfo.CurrEnergy = generalinfo.Energy;
                            }
                        }

                        if (cityinfo.CaptivedGeneralList != null)
                        {
                            foreach (object item1 in cityinfo.CaptivedGeneralList.Values)
                            {
                                generalinfo = (GeneralInfo)item1;
                                generalinfo.CurrEnergy = generalinfo.Energy;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the user's member entry through a member scan. Returns null when the user is in no
        /// guild or the guild is empty.
        /// </summary>
        public Member GetMember(int userid)
        {
            int guildid = GetGuildId(userid);
            Guild guild = GetGuild(guildid);
            if (guild == null) return null;
            return GetMember(guild, userid);
        }
    }
}
