/*
 * Decides how much of an army a given player may see and sends it, holds each army's state, and
 * keeps the server's tunable settings. ArmyManager.SendArmyInformation picks a visibility level
 * from the viewer's relation to the army and its target field. For level 2 it strips the protocol
 * object according to the target city's signal fire level before sending. ArmyInfo derives
 * per-soldier life, attack, defence and weight by stacking technology, general, gem, horse, VIP
 * and guild bonuses on base stats. Most of those bonuses come through the owning City's Emperor.
 * ConfigInfo is one shared object of constants, time windows and rates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FengShenServer.Game;
using FengShenProtocolServer;
using FengShenServer;
using System.Data.SqlTypes;

namespace FengShenServer
{
	public partial class ArmyManager
	{
		#region 军队管理

		#region 各玩家驻扎的军队
		/// <summary>
		/// Untyped Hashtable like the three below, so every read needs a cast back to the stored
		/// type.
		/// </summary>
		Hashtable _armyBelongList = new Hashtable();
		#endregion

		#region 移动中的军队目标坐标
		Hashtable _armyGotoList = new Hashtable();
		#endregion

		#region 布洲山中的军队信息
		Hashtable _armyBuZhouMountainList = new Hashtable();
		#endregion

		#region 各军队信息
		Hashtable _armyList = new Hashtable();
		#endregion

		#region 构造函数
		public ArmyManager()
		{
		}
		#endregion

		/// <summary>
		/// Created once when the type is initialized; because the constructor is public, any other
		/// instance would start with its own empty tables.
		/// </summary>
		private static ArmyManager _instance = new ArmyManager();
		#endregion

		#region 发送军队info
		/// <summary>
		/// 发送军队info
		/// </summary>
		/// <param name="player"></param>
		/// <param name="army"></param>
		public void SendArmyInformation(PlayerInfo player, ArmyInfo army, bool showFight)
		{
			// Nothing is sent when either the player or the army is null.
			if (player == null || army == null) return;

			// Visibility is judged against the army's target field: the emperor who owns it and,
			// if known, the city standing on it.
			MapFieldInfo field = MapManager.Instance.GetField(army.TargetPos);
			EmperorInfo emperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
			PlayerCityInfo city = null;
			// city stays null when the field's owner is not a known emperor, and then only the
			// player-based tests below can match.
			if (emperor != null)
			{
				city = emperor.GetCity(field.CityID);
			}


			// Only level 2 triggers the stripping further down; every other level, including 0
			// when no branch matches or the army has no City, sends the full converted data.
			byte level = 0;
			if (army.City != null)
			{
				// Owner side: the viewer owns the army, or the army's emperor is laird of the
				// target city. Example: an army on GoUpTo, Return or Fight gives 1; one in any
				// other status, such as Residence, gives 3.
				if (player.UserID == army.City.Emperor.UserID || (city != null && army.City.Emperor.UserID == city.LairdUserID))
				{
					if (army.Status == EnumArmyStatus.GoUpTo || army.Status == EnumArmyStatus.Return)
					{
						level = 1;
					}
					else if (army.Status == EnumArmyStatus.Fight)
					{
						level = 1;
					}
					else
					{
						level = 3;
					}

				}
				else
				{
					// Target side: the viewer owns the target field or is laird of the city on it;
					// anyone else leaves level at 0. Tests run in order, so a Spy, Rob, Occupy or
					// Revolt task gives 2 even when both sides share a league.
					if ((emperor != null && emperor.UserID == player.UserID) || (city != null && player.UserID == city.LairdUserID))
					{
						if (army.Task == EnumArmyTask.Spy || army.Task == EnumArmyTask.Rob
							|| army.Task == EnumArmyTask.Occupy || army.Task == EnumArmyTask.Revolt)
						{
							level = 2;
						}
						else if (army.City.Emperor.League == player.Emperor.League && player.Emperor.League != "")
						{
							level = 4;
						}
						else if (army.City.Emperor.IsHoldEnslave(field.MapPos))
						{
							level = 3;
						}
						else if (Singleton<GuildTable>.Instance.IsFriend(army.City.Emperor.UserID, player.Emperor.UserID))
						{
							level = 4;
						}
						else
						{
							level = 1;
						}
					}
				}
			}

			// All hiding below changes ptArmy, the protocol object built here, and not the
			// ArmyInfo fields.
			PtArmyInfo ptArmy = FengShenNetwork.Instance.ConvertArmyInfo(army);
			// The thresholds are cumulative: the lower the signal fire level, the more of the
			// blocks below apply. Example: level 10 fails the 19, 17, 15, 13 and 11 tests, so
			// general details are blanked and the lead list is then emptied. Owner city, emperor
			// name, time left, task and target stay visible.
			if (level == 2)
			{
				// Stays 0 when there is no target city or no signal fire building, which hides
				// everything down to the target position.
				int signalFireLevel = 0;//烽火台等级
				if (city != null)
				{
					CityManageBuildInfo build = city.GetManageBuild(EnumNamed.SignalFire);
					if (build != null)
						signalFireLevel = build.Level;
				}
				if (signalFireLevel < 19)
				{
					// Each entry is cast out, edited and written back by index, so the change
					// reaches the list whether the element type is a struct or a class.
					for (int i = 0; i < ptArmy.GeneralLeadList.Count; i++)
					{
						PtArmyGeneralLeadInfo generalLeadInfo = (PtArmyGeneralLeadInfo)ptArmy.GeneralLeadList[i];
						generalLeadInfo.GeneralName = "";
						generalLeadInfo.GeneralLevel = 0;
						generalLeadInfo.GeneralShowName = "";
						generalLeadInfo.MagicUse = 0;
						ptArmy.GeneralLeadList[i] = generalLeadInfo;
					}
				}
				if (signalFireLevel < 17)
				{
					for (int i = 0; i < ptArmy.GeneralLeadList.Count; i++)
					{
						PtArmyGeneralLeadInfo generalLeadInfo = (PtArmyGeneralLeadInfo)ptArmy.GeneralLeadList[i];
						generalLeadInfo.TakeNum = -1;
						// TakeNum is set to -1 first, so the vague size label is derived from -1
						// and not from the real soldier count.
						generalLeadInfo.BlearNum = GetSoldierBlearNum(generalLeadInfo.TakeNum);
						ptArmy.GeneralLeadList[i] = generalLeadInfo;
					}
				}
				// Below 15 the vague size label is blanked as well.
				if (signalFireLevel < 15)
				{
					for (int i = 0; i < ptArmy.GeneralLeadList.Count; i++)
					{
						PtArmyGeneralLeadInfo generalLeadInfo = (PtArmyGeneralLeadInfo)ptArmy.GeneralLeadList[i];
						generalLeadInfo.BlearNum = "";
						ptArmy.GeneralLeadList[i] = generalLeadInfo;
					}
				}
				if (signalFireLevel < 13)
				{
					for (int i = 0; i < ptArmy.GeneralLeadList.Count; i++)
					{
						PtArmyGeneralLeadInfo generalLeadInfo = (PtArmyGeneralLeadInfo)ptArmy.GeneralLeadList[i];
						generalLeadInfo.SoldierID = -1;
						ptArmy.GeneralLeadList[i] = generalLeadInfo;
					}

				}
				// Below 11 the whole lead list is replaced by an empty one, so the client gets no
				// per-general rows at all.
				if (signalFireLevel < 11)
				{
					ptArmy.GeneralLeadList = new PtArmyGeneralLeadList();
				}
				// Home city name and position are hidden; -1 marks coordinates as unknown, as for
				// the target position further down.
				if (signalFireLevel < 9)
				{
					ptArmy.BelongName = "";
					ptArmy.BelongPosX = -1;
					ptArmy.BelongPosY = -1;
				}
				if (signalFireLevel < 7)
				{
					ptArmy.EmperorName = "";
					ptArmy.League = "";
				}
				if (signalFireLevel < 5)
				{
					ptArmy.TaskTimeSpendLeft = -1;
				}
				// Below 3 the task is reported as Idle, so the real task is hidden.
				if (signalFireLevel < 3)
				{
					ptArmy.Task = EnumArmyTask.Idle;
				}
				// Only level 0 (or no building) also hides the target name and coordinates.
				if (signalFireLevel < 1)
				{
					ptArmy.TargetName = "";
					ptArmy.TargetPosX = -1;
					ptArmy.TargetPosY = -1;
				}
			}
			// The level travels with the data so the client knows which view it received;
			// showFight is passed through unchanged.
			FengShenNetwork.Instance.SvSendMsg(player.SessionID,
				FengShenProtocolServer.ArmyCallback.SendCallback.OnSendArmyInfo(level, ptArmy, showFight));

		}
		#endregion

	}
	/// <summary>
	/// Settings holder reached through Instance. Its fields are public and not readonly, so the
	/// defaults below can be overwritten while the server runs.
	/// </summary>
	public class ConfigInfo
	{
		public static ConfigInfo Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// These are const, so callers compile the value in; changing one needs every reading
		/// assembly rebuilt.
		/// </summary>
		public const bool ProtectNewPlayer = true;
		public const int PosNumInCity = 40;
		public const int OfficialBuildPos = 1;
		public const int RampartBuildPos = 0;
		public const int CalcIntervalByMinute = 6;	//每6分钟运算一次
		public const int DestroyTimePointFromBuild = 2;
		public const int DestroyResourcePointFromBuild = 3;

		/// <summary>
		/// Both bounds are parsed on every read of MergeServering; with the defaults they are the
		/// same instant.
		/// </summary>
		public string MergeServeStartTimeStr = "1900-01-01";
		public string MergeServerEndTimeStr = "1900-01-01";
		/// <summary>
		/// Returns 1 only when the server time from GetTime(0) lies in the closed range [start,
		/// end], and 0 when either string fails to parse. Example: start day D, end day D+2, now
		/// midday of D+1 gives 1, and now exactly at the end instant still gives 1 because both
		/// ends are inclusive.
		/// </summary>
		public int MergeServering
		{
			get
			{
				DateTime now = FengShenNetwork.Instance.GetTime(0);
				DateTime dt2;
				if (!System.DateTime.TryParse(MergeServeStartTimeStr, out dt2))
				{
					return 0; //配置时间有问题则返回
				}
				DateTime dt3;
				if (!System.DateTime.TryParse(MergeServerEndTimeStr, out dt3))
				{
					return 0; //配置时间有问题则返回
				} 
				if (now >= dt2 && now <= dt3)
				{
					return 1;
				}
				return 0;
			}
		}
		public string NotAutoRegPlayerStartTimeStr = "1900-01-01";
		public string NotAutoRegPlayerEndTimeStr = "1900-01-01";
		/// <summary>
		/// Same closed-range test as MergeServering, driven by the NotAutoRegPlayer pair.
		/// </summary>
		public int NotAutoRegPlayer
		{
			get
			{
				DateTime now = FengShenNetwork.Instance.GetTime(0);
				DateTime dt2;
				if (!System.DateTime.TryParse(NotAutoRegPlayerStartTimeStr, out dt2))
				{
					return 0; //配置时间有问题则返回
				}
				DateTime dt3;
				if (!System.DateTime.TryParse(NotAutoRegPlayerEndTimeStr, out dt3))
				{
					return 0; //配置时间有问题则返回
				}
				if (now >= dt2 && now <= dt3)
				{
					return 1;
				}
				return 0;
			}
		}

		//不能创建行会时间段
		public string NotCreateGuildStartTimeStr = "1900-01-01";
		public string NotCreateGuildEndTimeStr = "1900-01-01";
		/// <summary>
		/// Same closed-range test again, driven by the NotCreateGuild pair; 1 means inside the
		/// window.
		/// </summary>
		public int NotCreateGuild
		{
			get
			{
				DateTime now = FengShenNetwork.Instance.GetTime(0);
				DateTime dt2;
				if (!System.DateTime.TryParse(NotCreateGuildStartTimeStr, out dt2))
				{
					return 0; //配置时间有问题则返回
				}
				DateTime dt3;
				if (!System.DateTime.TryParse(NotCreateGuildEndTimeStr, out dt3))
				{
					return 0; //配置时间有问题则返回
				}
				if (now >= dt2 && now <= dt3)
				{
					return 1;
				}
				return 0;
			}
		}

		//ServerAutoShutdown服务器自动关闭变量
		public string ServerAutoShutdownTimeStr = "";
		//ServerAutoShutdown End


		public int MaxOnlineCount = 3000;       // 最大在线人数
		public int BuildSpeedRate = 1;
		public int NewBuffBuildSpeedRate = 100;
		public int NewBuffProduceSoldierSpeedRate = 100;
		public int NewBuffResourceSpeedRate = 100;
		public int NewBuffExperienceSpeedRate = 100;
		public int NewBuffTaxSpeedRate = 100;
		public int LeaguelBuffRate = 10;
		public int ArmyMoveAdjustValue = 6000;
		public int ForbidCommunicate = 0;
		public int NotLoadActiveUser = 0;
		public int NotLoadAllQuest = 0;
		public int BuildSequenceDefaultNum = 2;
		public int ResourceRefreshProtectInterval = 30;		//第一次进到服务器30秒内不执行资源刷新
		public int ChangeNumPerCalcIntervalForMorale = 1;	//每六分钟内士气等的升降数量
		public int ChangeNumPerCalcIntervalForHundredPopulation = 2;	//每六分钟内B降低的数量
		public int MoraleForInitEmperor = 90;
		public int ComplainForInitEmperor = 0;
		public int TaxRateForInitEmperor = 10;
		public int PopulationForInitEmperor = 50;
		public int PopulationNatureUpperLimit = 100;
		public int GoldForInitEmperor = 5000;
		public int ResourceWorkOpenRateForInitEmperor = 80;
		public int ResourceNumForInitEmperor = 5000;
		public int ResourceNatureAdd = 100;
		public int ResourceNatureUpperLimit = 10000;
		public int GoldNatureUpperLimit = 10000;
		public int RampartLevelForInitEmperor = 0;    // 君主的城墙等级
		public int BuildCityNeedResourceNum = 100000;          // 建造都城所需资源
		public int BuildCityGiveResourceNum = 5000;            // 建城后赠送资源
		public int AppeasePeopleInterval = 15;        // 安民间隔（分钟）
		public int LevyResourceInterval = 15;         // 征收间隔（分钟）
		public int PlayerNewStatusContinuanceDays = 7;         // 玩家的新手状态持续天数
		public int BreakAwayEmperorNewStatusOfficialLevel = 10;        // 脱离新手状态君主的官府等级
		public int RateForRefreshFamousGeneralInField = 10;            // 名将在野地刷新出现概率(万分比)
		public int InitDevotionForRecruitInHotelGeneral = 70;          // 客栈降将被招募初始忠诚度
		public int InitDevotionForRecruitCaptivedGeneral = 50;         // 俘将被招募初始忠诚度
		public int ArmyGoWayExpendAdjust = 50;	//军队征途相关费用兵力的调整系数
		public int ArmySpySpeed = 300;				//侦查军队速度
		public int ArmySpyResourceExpend = 100;		//侦查消耗粮草
		public int ArmyTransitSpeed = 50;			//运输军队速度
		public int ArmyTransitResourceExpend = 100;	//运输消耗粮草
		public int SpyQueueResumeExpend = 100;      //侦查兵营恢复加速所需的资源
		public int ArmyInjureRate = 20;
		public int RateToCaptiveGeneral = 10;
		public int RateToCaptiveUserGeneral = 10;
		public int RobDelMorale = 0;				//掠夺掉落士气
		public int RobAddComplain = 1;				//掠夺增加怨愤
		public int OccupyDelMorale = 2;				//占领掉落士气
		public int OccupyAddComplain = 10;				//占领增加怨愤
		public int RevoltDelMorale = 0;				//叛乱掉落士气
		public int RevoltAddComplain = 0;				//叛乱增加怨愤
		public int EnslavedMinOfficialLevel = 10;	//玩家被其它国家设置纳贡最小官府等级
		public int EnslaveAutoFreeHours = 168;		//玩家设置纳贡的自动取消时间 168小时
		public int EnslaveFree2SafeHours = 24;		//玩家在剿匪完国家纳贡损失安全时间
		public int EnslaveFree3SafeHours = 24;		//玩家在其他阶段国家纳贡损失安全时间
		public int MinLevelForRefreshFamousGeneralInField = 10;	//军队到达目标格刷新名将时目标格的最小等级
		/// <summary>
		/// Entries are key=low,high separated by semicolons; the shown ranges cover 0 to 100
		/// without gaps for keys 0 to 10.
		/// </summary>
		public string FieldLevelGenRateList = "0=0,5;1=6,10;2=11,15;3=16,25;4=26,40;5=41,55;6=56,70;7=71,80;8=81,90;9=91,95;10=96,100";
		public string LevelLimitForRefreshFamousGeneralInField = "8=80;9=90;10=100";//军队到达目标格刷新名将时目标格的等级以及产生名将的系数
		public int EquipInlaySuccRate = 90;			//装备镶嵌成功概率
		/// <summary>
		/// At startup this string and the array below hold the same 4 rows of 6 values; nothing in
		/// this class keeps them in step if one is reassigned.
		/// </summary>
		public string EquipForgingNormalMaterialSuccRate = "50,70,86,100,100,100;31,44,54,62,69,76;20,28,34,40,44,48;13,18,23,26,29,32";
		public int[,] EquipForgingNormalMaterialSuccRateArr = new int[,] { { 50, 70, 86, 100, 100, 100 }, { 31, 44, 54, 62, 69, 76 }, { 20, 28, 34, 40, 44, 48 }, { 13, 18, 23, 26, 29, 32 } };
		/// <summary>
		/// Same pairing as above, with 10 rows of 6 values in both the string and the array.
		/// </summary>
		public string EquipForgingAdvanceMaterialSuccRate = "100,100,100,100,100,100;100,100,100,100,100,100;83,100,100,100,100,100;50,70,86,100,100,100;31,44,54,62,69,76;20,28,34,40,44,48;13,18,23,26,29,32;11,15,19,22,24,27;9,13,16,19,21,23;8,11,14,16,18,20";
		public int[,] EquipForgingAdvanceMaterialSuccRateArr = new int[,] { { 100, 100, 100, 100, 100, 100 }, { 100, 100, 100, 100, 100, 100 }, { 83, 100, 100, 100, 100, 100 }, { 50, 70, 86, 100, 100, 100 }, { 31, 44, 54, 62, 69, 76 }, { 20, 28, 34, 40, 44, 48 }, { 13, 18, 23, 26, 29, 32 }, { 11, 15, 19, 22, 24, 27 }, { 9, 13, 16, 19, 21, 23 }, { 8, 11, 14, 16, 18, 20 } };
		public DayOfWeek PointFightStartWeekDay = DayOfWeek.Thursday;
		public int PointFightStartHour = 20;
		public int PointFightEndTims = 6;
		public int PointFightSignupEndTimes = -8;
		public int PointFightStrategyCfgEndTimes = -1;
		public double GuildOfferSoldierBounsRate = 0.01;
		public DateTime PointFirstOpenDate = Convert.ToDateTime("1900-01-01");
		public int LimitTime1 = 0;
		public int LimitParam = 0;
		public int LimitTime2 = 0;
		public DayOfWeek AdvFieldRefreshWeekDay = System.DayOfWeek.Tuesday;
		public int AdvFieldRefreshTime = 1;
		public int HortatiOnLineSpeed = 1;
		/// <summary>
		/// 20 * 60 evaluates to 1200.
		/// </summary>
		public int HortatiTimeOverdue = 20 * 60;
		public int IsOccurCardID = 0;
		public int OfficialPosLevel = 17;
		public int AddLevelNum = 100;
		public int UserBourseMaxNum = 10;
		public int BaseAddNum = 10;
		public int IsBourseSpeed = 0;
		public int InitEmperorPresentMoney = 0;
		public int InitEmperorPresentGiftCertificate = 0;
		public DateTime InitEmperorPresentStartTime = Convert.ToDateTime("1900-01-01");
		public DateTime InitEmperorPresentEndTime = Convert.ToDateTime("1900-01-01");

		public string InitEmperorLetterTitle = "";
		public string InitEmperorLetterContext = "";
		public string InitEmperorProtectLetterTitle = "";
		public string InitEmperorProtectLetterContext = "";
		public string InitEmperorServiceLetterTitle = "";
		public string InitEmperorServiceLetterContext = "";
		public string LeaveNewStateLetterTitle = "";
		public string LeaveNewStateLetterContext = "";
		public string FrozenCityWarnLetterTitle = "";
		public string FrozenCityWarnLetterContext = "";
		public string FrozenCityGiveupLetterTitle = "";
		public string FrozenCityGiveupLetterContext = "";
		public string LosePointFightControlLetterTitle = "";
		public string LosePointFightControlLetterContext = "";
		public string GetPointFightControlLetterTitle = "";
		public string GetPointFightControlLetterContext = "";
		public int LogChat = 1;

		public string BuildLevelLimitForCityType = "0=20,25;1=30,30;2=25,25;3=25,25;4=30,30";	//城池类型限制的建筑最大等级
		/// <summary>
		/// Entries are ascending threshold=label pairs separated by semicolons.
		/// </summary>
		public string SoldierBlearNum = "9=几个;24=少数;49=小队;99=一些;249=一群;499=许多;999=大队;2499=大群;4999=大批;9999=巨量;10000=无数";
		public int ArmyGoWaraxGeneralNum = 5;	//攻打目标格武将数量限制
		public int ArmyGoWarExpendResource = 4;
		public int FieldResdienceArmyMaxNum = 1;	//野地留驻军队的数量
		public double InjuredSoldierPayRate = 0;	//遣散伤兵支付返还资源的系数
		public int CityRobbedCountEveryDay = 3; //1个城市1天内可被掠夺、占领、叛乱的次数
		public int EnslaveRansomPresentGiftCertificateNum = 3; // 赎身返还代金券的数量
		public bool ConsumeGoodsInWorldChat = true;
		public bool TimlySaveEmperorInfo = true; // 定时保存玩家信息是否开启

		public bool RecOperLog = true; // 记录OperLog
		public int EmptyFieldRefreshHours = 1;		//空野地刷新小时数
		public int ResearchSequenceDefaultNum = 1;			//研究队列的初始数量
		public int DefenceBuildSequenceDefaultNum = 1;				//国防建筑队列的初始数量
		public int DefenceBuildWaitSequenceDefaultNum = 2;				//国防建筑等待队列的初始数量
		public bool ReportCompress = true;									//战报是否开启压缩
		public bool ClientDecompressReport = true;							//战报开启压缩而且是否在客户端解压
		public int NormalReportMax = 500;
		public int MinReportMax = 50;
		public int MiddleReportMax = 100;
		public bool PressureDebugMode = false;								//施压测试模式
		public int ClearDownReportSeconds = 60;								//清理超过此秒数的战报
		public int ClearDownReportNum1 = 1000;								//当玩家战报超过此数目时执行第一级清理
		public int ClearDownReportNum2 = 3000;								//当玩家战报超过此数目时执行第二级清理
		public int ClearDownReportNum3 = 5000;								//当玩家战报超过此数目时执行第三级清理
		public int DbAccessPoolCallbackDealInterval = 10;					//数据库并行处理时结果每次处理数量
		public int MapDealNumPerTimes = 200;
		public int PlayerPeaceStatusContinuanceHours = 12;							//玩家安民状态持续时间 12小时
		public int ChangePlayerPeaceStatusInterval = 6;								//玩家安民状态改变的时间间隔
		public string ElflandLevelFmtStrInReport = "";
		public string ElflandFloorLevelFmtStrInReport = "";
		public string FieldLevelFmtStrInReport = "({0}{1})";
		/// <summary>
		/// Three entries keyed 0 to 2, each a comma list of Name-value attribute pairs.
		/// </summary>
		public string InitSelfAsGeneralData = "0=GenGu-35,Strength-50,Energy-0,Interior-15,Force-20,Brains-15;1=GenGu-35,Strength-50,Energy-0,Interior-15,Force-15,Brains-20;2=GenGu-35,Strength-50,Energy-0,Interior-20,Force-15,Brains-15";
		public int iAutoShutDownTimeCheck = 120;
		public bool NoSave = false; //是否跳过DB更新操作
		public string webLoginVerifyTag = "";	//web上校验用户密钥(私钥)，与游戏互通
		public int DataCompressMinSize = 10*1024; //10K以下不压
		public int iWebKeyValidTime = 2;
		public PassKeyInfo PassKey = new PassKeyInfo();
		public VerifyKeyInfo VerifyKey = new VerifyKeyInfo();
		public int pvpFightTimes = 3;
		public int buZhouMountainUseMoney = 0;
		public int ServerTag = 0;
		public string OwnerIp = "203.0.113.10";
		public string OwnerName = "server_owner";
		public int FirstFavorPotential = 300;	//首次缘分激活仙术所需潜力值
		public int SecondFavorPotential = 300;	//第二次缘分激活仙术所需潜力值
		public int MoneyExchangePonRate = 80;
		public int IsUseBourse = 0;	//0不用Bourse管理物品交易，1用bourse管理物品交易
		public List<string> InCoreList = new List<string>();
		public int MinInCoreNum = 2;

		public int SlowSleepNum = 0;	
		public int IpBindRestrictNum = 90;

		/// <summary>
		/// This is the class's only static field, so Instance never returns null once the type is
		/// loaded.
		/// </summary>
		private static ConfigInfo _instance = new ConfigInfo();
	}

	/// <summary>
	/// State of one army plus its combat stat formulas. Most bonus terms read City.Emperor, so they
	/// need City set with a non-null Emperor.
	/// </summary>
	public class ArmyInfo
	{
		#region 军队所属相关


		public string ArmyID = "";											//军队ID
		public PlayerCityInfo City = null;									//所属玩家城池
		public MapPosInfo MapPos;											//当前位置
		public MapPosInfo TargetPos;										//目标位置
		public EnumArmyTask Task = EnumArmyTask.Idle;						//任务
		public EnumArmyStatus Status = EnumArmyStatus.Residence;				//状态
		public EnumArmyStatus LastStatus = EnumArmyStatus.PayMoneyCultivateField;		//最后的任务状态用于任务执行结束或中断后的返回或直接返回之用
		public DateTime TaskStartTime = DateTime.Now;									//任务开始时间
		public TimeSpendInfo EncampmentTimeSpend;//驻扎时刻
		public TimeSpendInfo TaskTimeSpend;		//任务剩余时间
		/// <summary>
		/// Starts null; GetAllSoldierPopulation enumerates it, so it must be filled before that is
		/// called.
		/// </summary>
		public Hashtable GeneralLeadList = null;	//士兵队伍（武将统领的）
		public Hashtable TakeResourceList = null;
		/// <summary>
		/// Starts at -1.
		/// </summary>
		public long TaskTimerID = -1;

		public bool SpeedUp = false;
		/// <summary>
		/// These three times start at 1900-01-01 until assigned.
		/// </summary>
		public DateTime ArriveTime = Convert.ToDateTime("1900-01-01");		//到达目的地时间
		public DateTime WorkStartTime = Convert.ToDateTime("1900-01-01");
		public DateTime WorkEndTime = Convert.ToDateTime("1900-01-01");

		public int FightResult = 0;		// 1:代表胜利方 2:代表失败方 0:代表战斗还未结束
		public int FightOrder = 1;		//打 1 和被打 2 为了在战斗前发送部队信息的
		public int FigthType = 0;		//战斗类型 0兵战，1圈地，2赠金
		public ArmyInfo AdverseArmy = null;	//对手

		public int FrozenCityID = 0;		//上次受伤所在城市ID

		public GuildTeam GuildTeam = null;

		#endregion

		#region 根据兵种获取该兵种的生命值、攻击力、防御力、重量
		/// <summary>
		/// With no City only base life is returned. Otherwise bonuses stack. Example: Life 100 with
		/// league rate 0.4 gives 100 + 10 = 110. Horse armyLifeAdd 20 gives 130. Special effect 10
		/// gives 140. Magic bonus 5 gives 140 * 5 / 100 = 7, for 147.
		/// </summary>
		public double GetSoldierLife(SoldierInfo soldier, GeneralInfo general)
		{
			if (this.City != null)
			{
				int life = 0;
				// Convert.ToInt32 rounds the league bonus to the nearest integer, with .5 going to
				// the even neighbour.
				life = soldier.Life + System.Convert.ToInt32(soldier.Life * 0.25 * City.Emperor.GetEmperorLeagueBuffRate());
				
				life += System.Convert.ToInt32(GetHorseSoldierLifeAdd(soldier, general));
				//特技生命
				int SpecialTechNum = SpecialEffectGeneralDic.Instance.GetEffectNum(general.ShowName, general.FavorName, soldier.SoldierID, 2);
				// Special effect code 2 is a percent of base life; the cast truncates the
				// fraction.
				life += (int)(soldier.Life * SpecialTechNum / 100.0d);
				// A general with TransformWorkTimes 2 and ProfessionType 0 adds a flat tenth of
				// base life.
				if (general.TransformWorkTimes == 2 && general.ProfessionType == 0) life += (int)(soldier.Life / 10.0);	//兵战武将
				int MageicAdd = 0;
				if (general != null)
				{
					MageicAdd = general.GetMageicEquipAdd(4);
                    // The magic bonus scales the running total, not base life, and uses integer
                    // division.
                    life += life * MageicAdd / 100;
				}
				return life;
			}
			else
			{
				return soldier.Life;
			}
		}

		/// <summary>
		/// 获取战马特技带来的兵种生命值增幅
		/// </summary>
		/// <param name="soldier"></param>
		/// <param name="general"></param>
		/// <returns></returns>
		private double GetHorseSoldierLifeAdd(SoldierInfo soldier, GeneralInfo general)
		{
			// Only the first equipped item in part 5 counts; its horse record's armyLifeAdd is a
			// percent of base life.
			if (general.EquipList != null)
			{
				foreach (GeneralEquipInfo gen in general.EquipList.Values)
				{
					if (gen.EquipPart == 5)
					{
						HorseInfo h = HorseManager.Instance.GetHorseInfo(gen.Goods.GoodsID);
						return h.armyLifeAdd * soldier.Life / 100;
					}
				}
			}
			return 0;

		}

		/// <summary>
		/// Additive terms are percentages of base att: transform, attack tech, Force, gem strikes,
		/// skill 100, special effect, battlefield, league and VIP. The guild buff, gem suit 321,
		/// magic equipment and skill 200 then scale the running total, so moving a step changes the
		/// result.
		/// </summary>
		public double GetSoldierAtt(SoldierInfo soldier, GeneralInfo general)
		{
			double att = soldier.Att;
			
			double soldierAtt = att;
			soldierAtt += this.GetGeneralTransformAdd(soldier, general);
			EmperorTechnologyInfo tech;
			int addNum;
			if (this.City != null)
			{
				// 军队科技：攻击技术
				tech = City.Emperor.GetTechnology(EnumNamed.AttackTech);
				if (tech != null)
				{
					addNum = tech.GetAddNum(this.City, EnumNamed.None);
					soldierAtt += att * addNum / 100.0;
				}
			}
			if (general != null)
			{
				//天杀威力=加成前威力攻击力*武将武力*0.5	
				int TianSha = (int)(att * general.Force * 0.5 / 100.0);
				
				int Rate1 = 0, Rate2 = 0, TianSha1 = 0, TianSha2 = 0;
				general.GetGemSuitEffectAdd(254, "", "", out Rate1, out Rate2);
				// Rate1 acts as a percent chance and Rate2 as a percent of TianSha. r1 runs
				// 1..100, so r1 < Rate1 + 1 succeeds Rate1 times in 100. Example: Rate1 20, Rate2
				// 50, TianSha 30 gives a 20% chance of +15.
				if (Rate2 != 0)
				{
					System.Random rdm = FengShenNetwork.Instance._rdm;
					int r1 = rdm.Next(1, 101);
					if (r1 < Rate1 + 1)
					{
						TianSha1 = (int)(TianSha * Rate2 / 100.0d);
					}
				}
				// Suit 256 rolls independently by the same rule, so both extra amounts can apply
				// in one call.
				general.GetGemSuitEffectAdd(256, "", "", out Rate1, out Rate2);
				if (Rate2 != 0)
				{
					System.Random rdm = FengShenNetwork.Instance._rdm;
					int r1 = rdm.Next(1, 101);
					if (r1 < Rate1 + 1)
					{
						TianSha2 = (int)(TianSha * Rate2 / 100.0d);
					}
				}

				// Skill 100 is per mille of base att: a value of 50 adds 5%.
				int AddRateSkill16 = general.AddRateSkill(100);
				soldierAtt += att * AddRateSkill16 / 1000.0;

				if (general.TransformWorkTimes == 2 && general.ProfessionType == 1) 
					soldierAtt += att / 10.0;	//谋战武将

				soldierAtt += TianSha + TianSha1 + TianSha2;
			}
			int SpecialTechNum = SpecialEffectGeneralDic.Instance.GetEffectNum(general.ShowName, general.FavorName, soldier.SoldierID, 0);
			soldierAtt += att * SpecialTechNum / 100.0;
			if (this.City != null)
			{
				//战场军力
				soldierAtt += City.Emperor.GetCumulateEffect_BattleField(1, att);
				//联盟时的武力
				soldierAtt += City.Emperor.GetCumulateEffect_LeagueField(1, att, this.AdverseArmy == null || this.AdverseArmy.City == null);
			}
			//vip的武力加成
			int emperorAttack = 0;
			if (this.City != null && this.City.Emperor != null)
			{
				emperorAttack = this.City.Emperor.GetCumulateEffect_VipAdd(2, 3);
				emperorAttack += this.City.Emperor.GetCumulateEffect_VipAdd(5, 1);
			}
			soldierAtt += att * emperorAttack / 100.0;

			//行会BUFF"祝福"
			if (this.City != null && this.City.Emperor != null)
			{
				if (this.City.Emperor.ElohimBuffList != null && this.City.Emperor.ElohimBuffList.Count != 0)
				{
					foreach (int i in this.City.Emperor.ElohimBuffList.Keys)
					{
						if (i == 7)
						{
							GuildElohimBuff ElohimBuff = (GuildElohimBuff)this.City.Emperor.ElohimBuffList[i];
							DateTime sysTimeNow = DateTime.Now;
							DateTime endTime = DateTime.Now.AddHours(double.Parse(ElohimBuff.BuffContinueTime));
							if (sysTimeNow < endTime)
							{
								int buffEffectValue = System.Convert.ToInt32(((GuildElohimBuff)this.City.Emperor.ElohimBuffList[i]).BuffEffectValue);
								// Applied to the running total, so it also scales every bonus
								// added before it.
								soldierAtt += (soldierAtt * buffEffectValue / 100);
							}
							// The loop stops once key 7 is found, whether or not the buff was
							// applied.
							break;
						}
					}
				}
			}
			
			//end

			soldierAtt += GetHorseSoldierAttAdd(soldier, general);
			int Rate11 = 0, Rate12 = 0;
			if (general != null)
				general.GetGemSuitEffectAdd(321, "", "", out Rate11, out Rate12);
			// Suit 321's first value scales the running total by that percent; its second output
			// is not used.
			soldierAtt += soldierAtt * Rate11 / 100;
			int MageicAdd = 0;
			if (general != null)
			{
                MageicAdd = general.GetMageicEquipAdd(4);
                soldierAtt += soldierAtt * MageicAdd / 100;
			}
			if (general != null && general.TransformWorkTimes == 2)
			{
				int stratageatt = general.AddRateSkill(200);
				// Skill 200 scales the running total in per mille: 100 adds 10%.
				soldierAtt += soldierAtt * stratageatt / 1000;
				//谋战武将超级技能开关
				int stratageType = 0; //0:关 1:开
				int stratageValue = general.AddRateSkill(202);
				if (stratageType > 0)
				{
					Random rd = FengShenNetwork.Instance._rdm;
					if (rd.Next(0, 101) < stratageValue / 10)
						soldierAtt += ((int)soldierAtt / 2);
				}
			}
			return soldierAtt;
		}
		private double GetHorseSoldierAttAdd(SoldierInfo soldier, GeneralInfo general)
		{
			// Same first-horse rule as for life, using armyAttackAdd as a percent of base attack.
			if (general != null && general.EquipList != null)
			{
				foreach (GeneralEquipInfo gen in general.EquipList.Values)
				{
					if (gen.EquipPart == 5)
					{
						HorseInfo h = HorseManager.Instance.GetHorseInfo(gen.Goods.GoodsID);
						return h.armyAttackAdd * soldier.Att / 100;
					}
				}
			}
			return 0;
		}


		/// <summary>
		/// 武将改造对应兵种带来的攻击力增值
		/// </summary>
		/// <param name="soldier"></param>
		/// <param name="general"></param>
		/// <returns></returns>
		private int GetGeneralTransformAdd(SoldierInfo soldier, GeneralInfo general)
		{
			// Applies only when the general is transformed and the soldier is the general's own
			// lead type, and only if ReinforceSoldierID 0 to 3 matches that soldier's class; any
			// other ID gives 0. Example: Att 100, Force 60, ReinforceScale 50 gives 100 * 60 * 0.5
			// / 100 * 50 / 100 = 15.
			if (general.TransformWorkTimes != 0 && soldier.SoldierID == general.LeadSoldier.SoldierID)
			{
				bool isBuff = false;
				int soldierID = soldier.SoldierID;
				
				switch (general.ReinforceSoldierID)
				{
					case 0:
						if (soldier.SoldierClass == EnumSoldierClass.Bow) isBuff = true;
						break;
					case 1:
						if (soldier.SoldierClass == EnumSoldierClass.Sword) isBuff = true;
						break;
					case 2:
						if (soldier.SoldierClass == EnumSoldierClass.Spear) isBuff = true;
						break;
					case 3:
						if (soldier.SoldierClass == EnumSoldierClass.Vehicle) isBuff = true;
						break;
				}

				if (isBuff)
				{
					return (int)((double)soldier.Att * (double)general.Force * 0.5 / 100.0 * (double)general.ReinforceScale/ 100.0);
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		}
		/// <summary>
		/// Non-zero only for a guild-team army on a BeachhendBattle task. The two battling
		/// big-guild teams' main guilds must also be in different factions; then the result is a
		/// fifth of the full attack. Calling GetSoldierAtt again reruns its random gem rolls, so
		/// the base used here can differ from an earlier attack value.
		/// </summary>
		public double GetPointCampAdd(SoldierInfo soldier, GeneralInfo general)
		{
			double pointAtt = 0;
			if (this.GuildTeam != null && this.Task == EnumArmyTask.BeachhendBattle)
			{
				// Each missing link in the big-guild chain returns 0 instead of reading further.
				BigGuild BG = this.GuildTeam.BigGuild;
				if (BG.MainGuild == null) return pointAtt;
				if (BG.SingleBattle == null) return pointAtt;
				if (BG.SingleBattle.BigGuildsTeam == null) return pointAtt;
				if (BG.SingleBattle.BigGuildsTeam[0] == null || BG.SingleBattle.BigGuildsTeam[1] == null) return pointAtt;
				if (BG.SingleBattle.BigGuildsTeam[0].MainGuild.Faction != BG.SingleBattle.BigGuildsTeam[1].MainGuild.Faction)
					pointAtt = GetSoldierAtt(soldier, general) / 5.0;
			}
			return pointAtt;
		}

		/// <summary>
		/// Built like GetSoldierAtt: tech, Brains, skill 101, special effect, battlefield, league
		/// and VIP add from base def. The guild guard buff, horse, gem suit 320 and magic equipment
		/// then act on the running total.
		/// </summary>
		public double GetSoldierDef(SoldierInfo soldier, GeneralInfo general)
		{
			double def = soldier.Def;
			double soldierDef = def;
			// 军队科技：防御技术
			EmperorTechnologyInfo tech;
			int addNum;
			if (this.City != null)
			{
				tech = City.Emperor.GetTechnology(EnumNamed.ProtectTech);
				if (tech != null)
				{
					addNum = tech.GetAddNum(this.City, EnumNamed.None);
					soldierDef += def * addNum / 100.0;
				}
			}
			if (general != null)
			{
				// Brains is a straight percent of base def: Brains 40 on def 50 adds 20.
				soldierDef += def * general.Brains * 1 / 100.0;
				double buffValue = general.AddRateSkill(101);
				// Skill 101 is per mille of base def.
				soldierDef += def * buffValue / 1000.0;
				if (general.TransformWorkTimes == 2 && general.ProfessionType == 0) soldierDef += def / 10.0;	//兵战武将
			}
			int SpecialTechNum = SpecialEffectGeneralDic.Instance.GetEffectNum(general.ShowName, general.FavorName, soldier.SoldierID, 1);
			soldierDef += def * SpecialTechNum / 100.0;
			if (this.City != null)
			{
				//战场军力
				soldierDef += City.Emperor.GetCumulateEffect_BattleField(2, def);
				//联盟时的武力
				soldierDef += City.Emperor.GetCumulateEffect_LeagueField(2, def, this.AdverseArmy == null || this.AdverseArmy.City == null);
			}
			//vip的武防加成
			int emperorDenfeceValue = 0;
			if (this.City != null && this.City.Emperor != null)
			{
				emperorDenfeceValue = this.City.Emperor.GetCumulateEffect_VipAdd(2, 4);
				emperorDenfeceValue += this.City.Emperor.GetCumulateEffect_VipAdd(5, 2);
			}
			soldierDef += def * emperorDenfeceValue / 100.0;

			//行会BUFF"守护"
			if (this.City != null && this.City.Emperor != null)
			{
				if (this.City.Emperor.ElohimBuffList != null && this.City.Emperor.ElohimBuffList.Count != 0)
				{
					foreach (int i in this.City.Emperor.ElohimBuffList.Keys)
					{
						// Key 8 is looked up the same way as key 7 for attack, and the loop ends
						// once it is found.
						if (i == 8)
						{
							GuildElohimBuff ElohimBuff = (GuildElohimBuff)this.City.Emperor.ElohimBuffList[i];
							DateTime sysTimeNow = DateTime.Now;
							DateTime endTime = DateTime.Now.AddHours(double.Parse(ElohimBuff.BuffContinueTime));
							if (sysTimeNow < endTime)
							{
								int buffEffectValue = System.Convert.ToInt32(((GuildElohimBuff)this.City.Emperor.ElohimBuffList[i]).BuffEffectValue);
								soldierDef += soldierDef * buffEffectValue / 100;
							}
							break;
						}
					}
				}
			}

			//end

			soldierDef += GetHorseSoldierDefAdd(soldier, general);
			int RateValue31 = 0;
			int TransFormWorkTimes = 0;
			if (general != null)
				general.GetGemSuitEffectAdd(320, "", "", out RateValue31, out TransFormWorkTimes);
			// Only the first output of suit 320 is used; the second lands in a local that nothing
			// reads.
			soldierDef += RateValue31 * soldierDef / 100;
			int MageicAdd = 0;
			if (general != null)
			{
				MageicAdd = general.GetMageicEquipAdd(4);
				soldierDef += soldierDef * MageicAdd / 100;
			}
			return soldierDef;
		}
		private double GetHorseSoldierDefAdd(SoldierInfo soldier, GeneralInfo general)
		{
			if (general != null && general.EquipList != null)
			{
				foreach (GeneralEquipInfo gen in general.EquipList.Values)
				{
					// Same first-horse rule again, with armyDefendAdd as a percent of base
					// defence.
					if (gen.EquipPart == 5)
					{
						HorseInfo h = HorseManager.Instance.GetHorseInfo(gen.Goods.GoodsID);
						return h.armyDefendAdd * soldier.Def / 100;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// 返回被攻打城减去的军队攻击力减少比率
		/// </summary>
		/// <returns></returns>
		public int GetSoldierAttReduceRate()
		{
			// The rate comes from the rampart level table for the target city, and only while that
			// city's Endurance is non-zero. A target without a city, an unknown owner or city,
			// Endurance 0 or a missing rampart entry all give 0.
			MapFieldInfo field = MapManager.Instance.GetField(this.TargetPos);
			if (field != null && field.HasBuildCity)
			{
				EmperorInfo emperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
				if (emperor != null)
				{
					PlayerCityInfo playercity = emperor.GetCity(field.CityID);
					if (playercity != null)
					{
						if (playercity.Endurance != 0)
						{
							RampartLevelInfo info = RampartLevelInfoManager.Instance.GetItem(playercity.BaseInfo.RampartLevel);
							if (info != null) return info.RecoveryAddRate;
						}
						else
						{
							return 0;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		///  获取兵种重量
		/// </summary>
		public double GetSoldierHeft(SoldierInfo soldier, GeneralInfo general)
		{
			// Battlefield and league effects use code 6 here, against 1 for attack and 2 for
			// defence.
			double heft = soldier.Heft;
			double soldierHeft = heft;
			if (this.City != null)
			{
				soldierHeft += City.Emperor.GetCumulateEffect_BattleField(6, heft);
				soldierHeft += City.Emperor.GetCumulateEffect_LeagueField(6, heft, this.AdverseArmy == null || this.AdverseArmy.City == null);
			}
			// Spear soldiers also gain suit 305's first value as a percent of base heft: heft 10
			// with Rate01 30 adds 3.
			if (soldier.SoldierClass == EnumSoldierClass.Spear && general != null)
			{
				int Rate01 = 0, Value02 = 0;
				general.GetGemSuitEffectAdd(305, "", "", out Rate01, out Value02);
				soldierHeft += heft * Rate01 / 100;
			}
			return soldierHeft;
		}
		#endregion
		/// <summary>
		/// Sums Num times the population cost of each lead's expected soldier; leads without one
		/// add nothing. Example: 200 soldiers costing 2 plus 50 costing 3 give 550.
		/// </summary>
		public int GetAllSoldierPopulation()
		{
			int population = 0;
			foreach (ArmyGeneralLeadInfo generalLead in this.GeneralLeadList.Values)
			{
				if (generalLead.ExpectLeadSoldier != null)
				{
					population += generalLead.Num * generalLead.ExpectLeadSoldier.Population;
				}
			}
			return population;
		}
		#region 守城结束后战前准备用到的变量赋值
		public DateTime _SaveBeforeFightstart = Convert.ToDateTime("1900-01-01 00:00:00");
		public DateTime _SaveBeforeFightend = Convert.ToDateTime("1900-01-01 00:00:00");
		public bool IsInBuZhouMountainManager = false;//是否在布洲山的军队
		#endregion
	}

	/// <summary>
	/// One general's detachment inside an army: the soldier type, count, magic use, losses,
	/// injuries and a kill table of its own.
	/// </summary>
	public class ArmyGeneralLeadInfo
	{
		public int OrderID = 0;//攻击队列顺序
		public GeneralInfo General = null;
		public SoldierInfo ExpectLeadSoldier = null;
		public int MagicUse = 0;
		public int Num = 0;
		public int LossNum = 0;
		public int InjuredRate = 0;
		public int InjuredNum = 0;
		/// <summary>
		/// Each detachment gets its own empty table, so kill records are never shared between
		/// instances.
		/// </summary>
		public Hashtable KillList = new Hashtable();
		public bool fightType = false;//true为同族战斗产生的胜败，false正常的胜败
	}
}
