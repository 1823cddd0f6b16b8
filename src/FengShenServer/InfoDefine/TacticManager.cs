/*
 * Runs the tactic-setting step that comes before a PVP fight between an attacking and a defending
 * general. AddOneTactic builds a TacticInfo and stores it in the singleton's shared table.
 * StartTime then marks both generals SETING and asks each online owner to set tactics, counting
 * offline owners as already set. If both sides are set at once, PVPManager.FightInit runs straight
 * away. Otherwise a one-shot 22-second timer calls OnSetTacticTimeOver, which starts the fight
 * whatever each side has set. Within this class, entries leave the table only through
 * DeleteOneTactic.
 */
using System;
using System.Collections;
using ServerUtility;
namespace FengShenServer.InfoDefine
{
	internal class TacticInfo
	{
		public int ID = 0;
		public string AttName = "";
		public bool AttIsSet = false;
		/// <summary>
		/// Ten tactic slots per side; InitOneTactic fills each with -1 until a player sets them.
		/// </summary>
		public int[] AttTactic = new int[10];
		public string DefName = "";
		public bool DefIsSet = false;
		public int[] DefTactic = new int[10];

		public int Type = 0;
		public bool UseMoney = false;

		/// <summary>
		/// Stays -1 unless StartTime has to register the timeout timer.
		/// </summary>
		public long SetTimerID = -1;
	}
	
	internal class TacticManager
	{
		// 单件
		private static TacticManager _instance = new TacticManager();
		public static TacticManager Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Maps a TacticInfo.ID (boxed int) to its TacticInfo; shared by every caller of the
		/// singleton, and reads need a cast.
		/// </summary>
		private Hashtable _tacticDic = new Hashtable();

		public bool AddOneTactic(PVPGeneralInfo p_Att, PVPGeneralInfo p_Def, int p_type, bool p_useMoney)
		{
			try
			{
				TacticInfo info = InitOneTactic(p_Att.BaseInfo.Name, p_Def.BaseInfo.Name, p_type, p_useMoney);

				// On a duplicate ID nothing is scheduled and the generals' states are left as they
				// were.
				if (_tacticDic.ContainsKey(info.ID))
					return false;

				// 添加到调度表
				_tacticDic.Add(info.ID, info);

				StartTime(info, p_Att, p_Def, p_useMoney);
			
				return true;
			}
			catch (Exception e)
			{
				// Any exception puts both generals back to FREE and clears their tactics so
				// neither stays in SETING; if the Add already succeeded, the entry remains in the
				// table.
				p_Att.InTowerInfo.State = PVPGeneralState.FREE;
				PVPManager.Instance.ClearGeneralTactic(p_Att);
				p_Def.InTowerInfo.State = PVPGeneralState.FREE;
				PVPManager.Instance.ClearGeneralTactic(p_Def);
				SvLogger.Debug("AddOneTactic Exception: ErrMsg={0}.", e.Message);
				return false;
			}
		}

		public TacticInfo GetOneTactic(int p_TacticID)
		{
			if (_tacticDic.ContainsKey(p_TacticID))
				return (TacticInfo)_tacticDic[p_TacticID];

			return null;
		}

		public void DeleteOneTactic(int p_TacticID)
		{
			if (_tacticDic.ContainsKey(p_TacticID))
				_tacticDic.Remove(p_TacticID);
		}

		// 检查是否所有玩家都设好了，是否可以开打
		public bool IsAllReady(int p_TacticID)
		{
			if (!_tacticDic.ContainsKey(p_TacticID))
				return false;

			TacticInfo info = (TacticInfo)_tacticDic[p_TacticID];

            if (info.AttIsSet && info.DefIsSet)
				return true;

			return false;
		}

		//初始化战术
		private TacticInfo InitOneTactic(string p_AttName, string p_DefName, int p_type, bool p_useMoney)
		{
			// The ID is the hash of attacker name, defender name and DateTime.Now as a string, so
			// the same pair set up twice while that string is unchanged gets the same ID, and
			// AddOneTactic rejects the second.
			TacticInfo info = new TacticInfo();

			// 配置
			info.ID = (p_AttName + "_" + p_DefName + "_" + DateTime.Now).GetHashCode();
			info.AttName = p_AttName;
			info.AttIsSet = false;
			for (int i = 0; i < 10; i++)
				info.AttTactic[i] = -1;

			info.DefName = p_DefName;
			info.DefIsSet = false;
			for (int i = 0; i < 10; i++)
				info.DefTactic[i] = -1;

			info.Type = p_type;
			info.UseMoney = p_useMoney;

			info.SetTimerID = -1;
			return info;
		}

		private void StartTime(TacticInfo p_tactic, PVPGeneralInfo p_Att, PVPGeneralInfo p_Def, bool p_UseMoney)
		{
			// Both generals are marked SETING before any message goes out, so they count as busy
			// while the owners choose.
			p_Att.InTowerInfo.State = PVPGeneralState.SETING;
			p_Def.InTowerInfo.State = PVPGeneralState.SETING;

			PtPVPGeneralInfo AttGeneral = FengShenTowerManager.Instance.ConvertGeneral(p_Att);
			PtPVPGeneralInfo DefGeneral = FengShenTowerManager.Instance.ConvertGeneral(p_Def);

			short SvID = 0;
            // An offline attacker counts as set and keeps the -1 slots; an online one gets the
            // tactic ID with its own general first and the opponent second.
            bool IsOnLine = PVPManager.Instance.PlayerIsOnLine(p_Att.BaseInfo.UserID, out SvID);
			if(!IsOnLine)
				p_tactic.AttIsSet = true;
			else
				FengShenNetwork.Instance.SvSendMsg(SvID, FengShenProtocolServer.PVPRequestBack.SendCallback.BackSetTactic(p_tactic.ID,
                                                                                                                            p_Att.BaseInfo.UserID, 
																															AttGeneral, DefGeneral, 
																															20, 
																															120));

			
			SvID = 0;
			IsOnLine = PVPManager.Instance.PlayerIsOnLine(p_Def.BaseInfo.UserID, out SvID);
			if(!IsOnLine)
				p_tactic.DefIsSet = true;
			else
				FengShenNetwork.Instance.SvSendMsg(SvID, FengShenProtocolServer.PVPRequestBack.SendCallback.BackSetTactic(p_tactic.ID,
                                                                                                                            p_Att.BaseInfo.UserID, 
																															DefGeneral, AttGeneral, 
																															20, 
																															120));
			// Both owners offline: the fight starts at once and no timer is created.
			if(p_tactic.AttIsSet && p_tactic.DefIsSet)
			{
				PVPManager.Instance.FightInit(p_tactic.ID, p_Att, p_Def, 1, p_UseMoney);
			}
			else
			{
				// Fires once after 22000 ms; the object array order (tactic, attacker, defender,
				// useMoney) must match the unpacking in OnSetTacticTimeOver.
				p_tactic.SetTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnSetTacticTimeOver), 22000L, 1, new object[]{p_tactic, p_Att, p_Def, p_UseMoney});	
			}
		}

		private void OnSetTacticTimeOver(int times, long elapsed, long TimerID, object param)  //执行时间到回调函数
		{
			object[] paraobj = (object[])param;

			TacticInfo tactic = (TacticInfo)paraobj[0];
			PVPGeneralInfo p_Att   = (PVPGeneralInfo)paraobj[1];
			PVPGeneralInfo p_Def   = (PVPGeneralInfo)paraobj[2];
			bool p_UseMoney   = (bool)paraobj[3];

			// Assigns the array reference, so the general's TacticList is the same array held by
			// the TacticInfo; the fight then starts even if IsAllReady would still be false.
			p_Att.InTowerInfo.TacticList = tactic.AttTactic;
			p_Att.InTowerInfo.State = PVPGeneralState.FIGHTING;

			p_Def.InTowerInfo.TacticList = tactic.DefTactic;
			p_Def.InTowerInfo.State = PVPGeneralState.FIGHTING;
			
			PVPManager.Instance.FightInit(tactic.ID, p_Att, p_Def, 1, p_UseMoney);
		}
	}
}
