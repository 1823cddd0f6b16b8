using System;

namespace FengShenServer.InfoDefine
{
	/// <summary>
	/// Stored record of one arena fight. The S prefix marks the side that started the fight and the
	/// E prefix the side that was attacked.
	/// </summary>
	internal class PVPFightInfo
    {
		public int	RecordID     = 0;			// 战报ID
		public int	AttackerUserID= 0;			// 攻击发起人
		public string	SName		= "";	// 发起战斗武将
		public string   EName       = "";   // 被攻击武将
		public int	SUserID      = 0;	// 发起战斗武将所属擂台领主
		public string	SSName       = "";	// 发起战斗武将拥有国家元首
		public string	ESName       = "";	// 被攻击武将拥有国家元首
		public int	EUserID      = 0;	// 被攻击武将所属擂台领主

		/// <summary>
		/// A fixed placeholder date until a real fight time is set.
		/// </summary>
		public DateTime FightTime   = DateTime.Parse("1900-01-01 00:00:00");	// 战斗时间
		public int	Result       = 0;			// 拥有方
		public int	SEBounsAdd   = 0;		//	进攻方君主功绩点
		public int	SGBounsAdd   = 0;		//	进攻方武将功绩点
		public int	EEBounsAdd   = 0;		//	防守方君主功绩点
		public int	EGBounsAdd   = 0;		//	防守方武将功绩点
		public string	FightProcess = "";	// 战斗回合

		public PVPFightInfo()
		{ }
	};
}
