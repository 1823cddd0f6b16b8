/*
 * Models a general's state in tower battles. GeneralInTowerInfo carries per-general tower data:
 * rankings, fight counts, carried skill goods, and a tactic list walked by a cursor.
 * PVPGeneralInfo wraps a working GeneralInfo plus that tower data; Init must succeed before
 * anything else, since every other member reads BaseInfo or InTowerInfo. Derived stats are
 * recomputed on each property read from BaseInfo, SealedBookList and the general's proper skill,
 * adding percent bonuses chosen by EffectObject codes. Combat methods roll on the shared
 * FengShenNetwork random, pick skills whose MinNum–MaxNum window holds a 0–999 roll, and
 * PassivelyEffect applies damage to CurrStrength and CurrEnergy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;


namespace FengShenServer.InfoDefine
{
	/// <summary>
	/// 武将推塔中武将信息
	/// </summary>
	class GeneralInTowerInfo
	{
		public string GeneralName = "";					//武将原名
		public string ShowName = "";					//武将名
		public bool isFighting = false;					//是否在比武场中
		public int UserID = 0;							//武将拥有者
		public bool IsTrancesWork = false;				//是否已转职（在描述中显示出来的转职）
		public int Level = 0;							//武将等级
		public int LevelOrder = 0;						//等级排序
		public long Credit = 0;							//武将功勋
		public int CreditOrder = 0;						//功勋排序
		public int FightTimes = 0;						//战斗次数
		public int WinTimes = 0;						//战斗胜利次数
		public int SkillNum = 0;						//可携带天罡术数量
		/// <summary>
		/// Holds goods IDs as boxed ints; Init resolves each one through GoodsManager and the
		/// goods' Data15 into SealedBookList.
		/// </summary>
		public ArrayList SkillList = null;				//携带的天罡术列表
		public int EffectID = 0;						//武将人气效果
		public DateTime EffectEndTime = Convert.ToDateTime("1900-01-01");	//效果结束时间
		public DateTime LastReflashTime = Convert.ToDateTime("1900-01-01");	//上次刷新时间
		/// <summary>
		/// AcctiveEquipSkill reads the slot at TacticIndex: 0 means no tactic and moves the cursor
		/// on, -1 draws a random equipment skill, and any other value is an equipment goods ID to
		/// match.
		/// </summary>
		public int[] TacticList = new int[10];			//战法物品列表
		public int TacticIndex = 0;						//战法物品列表的顺序值
		public PVPGeneralState State = PVPGeneralState.FREE;	//武将当前的战场状态
	}
	
	/// <summary>
	/// 比武场武将信息
	/// </summary>
	class PVPGeneralInfo
	{
		public GeneralInfo BaseInfo = null;						//基本信息
		public GeneralInTowerInfo InTowerInfo = null;			//该武将的推塔信息
		
		/// <summary>
		/// These underscore fields are overwritten on every read of the matching property and only
		/// hold the last computed value; _currCDTime is the one real stored value, set through
		/// CurrCDTime.
		/// </summary>
		private int _physicsAtt = 0;							//物理攻击力（内部计算用）
		private int _physicsRecovery = 0;						//物理防御力（内部计算用）
		private int _magicAtt = 0;								//魔法攻击力（内部计算用）
		private int _magicRecovery = 0;							//魔法防御力（内部计算用）
		private int _totalCDTime = 0;							//总的CD时间
		private int _currCDTime = 0;							//当前CD时间
		private int _magicRam = 0;								//触发天罡术的概率
		/// <summary>
		/// Filled by AddMagicEffect; PassivelyEffect consumes and removes the first entry whose
		/// Effect1.EffectObject is 8.
		/// </summary>
		public ArrayList MagicEffectList = new ArrayList();		//被攻击时触发的天罡术的效果列表
		public ArrayList SealedBookList = new ArrayList();		//天罡术列表

		/// <summary>
		/// 物理攻击（魔力战法中使用）
		/// </summary>
		public int PhysicsAtt
		{
			// Starts from BaseInfo.Att and adds Att*EffectNum/100, truncated, for every effect
			// with EffectObject 20 on each sealed book and on the proper skill, plus a per-mille
			// AddRateSkill(104) term. Example: Att 1000, one book effect of 15 and a rate of 50
			// give 1000+150+50 = 1200.
			get
			{
				//武将基本数据
				_physicsAtt = BaseInfo.Att;
				//获取天罡术（或特技）魔力战法效果（如：“墨门奇技”）
				int temp = 0;
				for(int i=0;i<SealedBookList.Count;i++)
				{
					PVPSkillInfo info = (PVPSkillInfo)SealedBookList[i];
					if (info.Effect1.EffectObject == 20)
						temp += (int)(_physicsAtt * info.Effect1.EffectNum / 100.0);
					if (info.Effect2.EffectObject == 20)
						temp += (int)(_physicsAtt * info.Effect2.EffectNum / 100.0);									
				}
				//获取武将专用特技魔力战法效果（如：“回天术”）；
				PVPSkillInfo tmpInfo2 = PVPProperSkillManager.Instance.GetProperSkill(BaseInfo.ShowName);
				if (tmpInfo2 != null)
				{
					if (tmpInfo2.Effect1.EffectObject == 20)
						temp += (int)(_physicsAtt * tmpInfo2.Effect1.EffectNum / 100.0);
					if (tmpInfo2.Effect2.EffectObject == 20)
						temp += (int)(_physicsAtt * tmpInfo2.Effect2.EffectNum / 100.0);
				}		
				int Energy = _physicsAtt * BaseInfo.AddRateSkill(104) / 1000;
				return _physicsAtt + temp + Energy;
			}
		}
		/// <summary>
		/// 物理防御（魔力战法中使用）
		/// </summary>
		public int PhysicsRecovery
		{
			// Same scheme as PhysicsAtt on BaseInfo.Def, using EffectObject 22 and the per-mille
			// AddRateSkill(103) term.
			get
			{
				//武将基本数据
				_physicsRecovery = BaseInfo.Def;
				//获取天罡术（或特技）魔力战法效果（如：“墨门奇技”）
				int temp = 0;
				for(int i=0;i<SealedBookList.Count;i++)
				{
					PVPSkillInfo tmpInfo = (PVPSkillInfo)SealedBookList[i];
					if (tmpInfo.Effect1.EffectObject == 22)
						temp += (int)(_physicsRecovery * tmpInfo.Effect1.EffectNum / 100.0);
					if (tmpInfo.Effect2.EffectObject == 22)
						temp += (int)(_physicsRecovery * tmpInfo.Effect2.EffectNum / 100.0);				
				}
				//获取武将专用特技魔力战法效果（如：“回天术”）；
				PVPSkillInfo tmpInfo2 = PVPProperSkillManager.Instance.GetProperSkill(BaseInfo.ShowName);
				if (tmpInfo2 != null)
				{
					if (tmpInfo2.Effect1.EffectObject == 22)
						temp += (int)(_physicsRecovery * tmpInfo2.Effect1.EffectNum / 100.0);
					if (tmpInfo2.Effect2.EffectObject == 22)
						temp += (int)(_physicsRecovery * tmpInfo2.Effect2.EffectNum / 100.0);	
				}		

				int black = _physicsRecovery * BaseInfo.AddRateSkill(103) / 1000;
				
				return _physicsRecovery + temp+black;
			}
		}
		/// <summary>
		/// 魔法攻击（魔力战法中使用）
		/// </summary>
		public int MagicAtt
		{
			// Same scheme on BaseInfo.MagicAtt with EffectObject 21, without any per-mille term.
			get
			{
				//武将基本数据
				_magicAtt = BaseInfo.MagicAtt;
				//获取天罡术（或特技）魔力战法效果（如：“墨门奇技”）
				int temp = 0;
				for(int i=0;i<SealedBookList.Count;i++)
				{
					PVPSkillInfo tmpInfo = (PVPSkillInfo)SealedBookList[i];
					if (tmpInfo.Effect1.EffectObject == 21)
						temp += (int)(_magicAtt * tmpInfo.Effect1.EffectNum / 100.0);
					if (tmpInfo.Effect2.EffectObject == 21)
						temp += (int)(_magicAtt * tmpInfo.Effect2.EffectNum / 100.0);					
				}
				//获取武将专用特技魔力战法效果（如：“回天术”）；
				PVPSkillInfo tmpInfo2 = PVPProperSkillManager.Instance.GetProperSkill(BaseInfo.ShowName);
				if (tmpInfo2 != null)
				{
					if (tmpInfo2.Effect1.EffectObject == 21)
						temp += (int)(_magicAtt * tmpInfo2.Effect1.EffectNum / 100.0);
					if (tmpInfo2.Effect2.EffectObject == 21)
						temp += (int)(_magicAtt * tmpInfo2.Effect2.EffectNum / 100.0);
				}					
				return _magicAtt + temp;
			}
		}
		/// <summary>
		/// 魔法防御（魔力战法中使用）
		/// </summary>
		public int MagicRecovery
		{
			// Same scheme on BaseInfo.MagicDef with EffectObject 23, without any per-mille term.
			get
			{
				//武将基本数据
				_magicRecovery = BaseInfo.MagicDef;
				//获取天罡术（或特技）魔力战法效果（如：“墨门奇技”）
				int temp = 0;
				for(int i=0;i<SealedBookList.Count;i++)
				{
					PVPSkillInfo tmpInfo = (PVPSkillInfo)SealedBookList[i];
					if (tmpInfo.Effect1.EffectObject == 23)
						temp += (int)(_magicRecovery * tmpInfo.Effect1.EffectNum / 100.0);
					if (tmpInfo.Effect2.EffectObject == 23)
						temp += (int)(_magicRecovery * tmpInfo.Effect2.EffectNum / 100.0);				
				}
				//获取武将专用特技魔力战法效果（如：“回天术”）；
				PVPSkillInfo tmpInfo2 = PVPProperSkillManager.Instance.GetProperSkill(BaseInfo.ShowName);
				if (tmpInfo2 != null)
				{
					if (tmpInfo2.Effect1.EffectObject == 23)
						temp += (int)(_magicRecovery * tmpInfo2.Effect1.EffectNum / 100.0);
					if (tmpInfo2.Effect2.EffectObject == 23)
						temp += (int)(_magicRecovery * tmpInfo2.Effect2.EffectNum / 100.0);
				}						
				return _magicRecovery + temp;
			}
		}
		/// <summary>
		/// CD总时间
		/// </summary>
		public int TotalCDTime
		{
			get
			{
				//武将自身的CD
				_totalCDTime = (int)((3.51 - BaseInfo.Brains * 0.001) * 1000);
				if (_totalCDTime <= 1500)
					_totalCDTime = 1500;
				return _totalCDTime;
			}
		}
		/// <summary>
		/// CD当前时间
		/// </summary>
		public int CurrCDTime
		{
			get
			{
				return _currCDTime;
			}
			set
			{
				_currCDTime = value;
			}
		}
		/// <summary>
		/// 天罡术触动概率（百分比）
		/// </summary>
		public int MagicRam
		{
			get
			{
				// Forty plus one per 100 Interior, truncated, so Interior 2550 gives 65. Callers
				// compare it with a 0–99 roll, so 100 or more always triggers.
				_magicRam = (int)(40 + BaseInfo.Interior * 0.01);
				return _magicRam;
			}
		}
		/// <summary>
		/// 初始化武将
		/// </summary>
		/// <param name="p_General">武将基本数据</param>
		/// <param name="p_Type">战斗类型</param>
		/// <returns></returns>
		public bool Init(GeneralInfo p_General, int p_Type)
		{
			// A null general or missing tower data returns false; in the second case BaseInfo is
			// already set, so callers should drop the object on false.
			if (p_General == null)
				return false;
			// All later combat writes go to this DbSaveClone result rather than to p_General.
			BaseInfo = p_General.DbSaveClone();
			BaseInfo.ActivePVPEffect = true;			//激活比武场战斗状态
			// Tower data is looked up by Name, while proper skills elsewhere are looked up by
			// ShowName.
			InTowerInfo = FengShenTowerManager.Instance.GetTowerGeneralInfo(p_General.Name, p_Type);
			if (InTowerInfo == null)
				return false;
			// The cooldown starts full.
			CurrCDTime = TotalCDTime;
			if (InTowerInfo.SkillList != null)
			{
				for (int i = 0; i < InTowerInfo.SkillList.Count; i++)
				{
					int index = (int)InTowerInfo.SkillList[i];
					//获取携带物品信息
					GoodsInfo gInfo = GoodsManager.Instance.GetGoods(index);
					// Goods with blank Data15 are skipped; any other Data15 must parse as an int,
					// since int.Parse throws on other text.
					if (gInfo != null && gInfo.Data15.ToString() != "")
					{
						PVPSkillInfo info = PVPSkillManager.Instance.GetSealedBookInfo(int.Parse(gInfo.Data15.ToString()));
						if (info != null)
							SealedBookList.Add(info);
					}
				}
			}
			return true;
		}
		/// <summary>
		/// 武将属性分析
		/// </summary>
		public void AttributeAnalyse()
		{
		}
		/// <summary>
		/// 被攻击时主动技能的触发
		/// </summary>
		/// <returns>技能效果</returns>
		public PVPSkillInfo AcctiveSkillPassivelyWhenAttack()
		{
			// Two rolls: a 0–99 roll under MagicRam, then a 0–999 roll that must fall inside the
			// skill's inclusive MinNum–MaxNum window. Each point of EffectObject 19 bonus widens
			// the window by 10. Example: a window of 0–49 with bonus 5 becomes 0–99, so 100 of
			// 1000 rolls hit.
			Random rdm = FengShenNetwork.Instance._rdm;
			int temp = rdm.Next(0, 100);
			if (temp < MagicRam)
			{
				PVPSkillInfo randomSkill = PVPSkillManager.Instance.GetRandomSkillInfo(11);				//随机技能
				//计算天罡术的总概率
				int totalMagic = 0;
				for (int j = 0; j < SealedBookList.Count; j++)
				{
					PVPSkillInfo pInfo = (PVPSkillInfo)SealedBookList[j];
					if (pInfo.Effect1.EffectObject == 19)
						totalMagic += pInfo.Effect1.EffectNum;
					if (pInfo.Effect2.EffectObject == 19)
						totalMagic += pInfo.Effect2.EffectNum;			
				}
				//获取武将专用特技触发概率
				PVPSkillInfo tmpInfo2 = PVPProperSkillManager.Instance.GetProperSkill(BaseInfo.ShowName);
				if (tmpInfo2 != null)
				{
					if (tmpInfo2.Effect1.EffectObject == 19)
						totalMagic += tmpInfo2.Effect1.EffectNum;
					if (tmpInfo2.Effect2.EffectObject == 19)
						totalMagic += tmpInfo2.Effect2.EffectNum;			
				}
					
				//取出已解封的天罡术中可被随机使用的概率区域
				int beginValue = randomSkill.MinNum;
				int endValue = randomSkill.MaxNum;
				// GemAdd is added only when some EffectObject 19 bonus exists and the general has
				// a proper skill.
				if (totalMagic != 0)
				{
					//Gem加成计算
					if (tmpInfo2 != null)
						totalMagic += GemAdd(tmpInfo2.SkillID);					
					endValue += totalMagic * 10;
				}
				//随机主动技能
				temp = rdm.Next(0, 1000);
				//如果概率在此技能之间，则触发
				if (temp >= beginValue && temp <= endValue)
				{
					return randomSkill;
				}
				return null;
			}
			return null;
		}
		/// <summary>
		/// 被攻击时被动技能的触发
		/// </summary>
		/// <returns>技能效果</returns>
		private PVPSkillInfo AcctiveSkillPassivelyWhenAttacked()
		{
			// Tests every random skill against one shared 0–999 roll and returns the first whose
			// half-open window holds it. Hashtable enumeration order is unspecified, so with
			// overlapping windows which skill wins is not fixed. Skills whose Effect1 is 19 are
			// left out.
			Random rdm = FengShenNetwork.Instance._rdm;
			int temp = rdm.Next(0, 100);
			if (temp < MagicRam)
			{
				Hashtable allProbability = PVPSkillManager.Instance.GetRandomSkillList();
				//随机被动技能的概率
				temp = rdm.Next(0, 1000);
				//技能概率分析
				foreach (PVPSkillInfo rndSkill in allProbability.Values)
				{
					if(rndSkill.Effect1.EffectObject == 19)
						continue;
					int beginValue = rndSkill.MinNum;
					int endValue = rndSkill.MaxNum;
					//计算天罡术的总概率
					int totalMagic = 0;
					for (int j = 0; j < SealedBookList.Count; j++)
					{
						PVPSkillInfo pInfo = (PVPSkillInfo)SealedBookList[j];
						// Books boost a skill when an effect's EffectBaseNum equals that skill's
						// SkillID, not by EffectObject.
						if (pInfo.Effect1.EffectBaseNum == rndSkill.SkillID)
						{
							totalMagic += pInfo.Effect1.EffectNum;
						}
						if (pInfo.Effect2.EffectBaseNum == rndSkill.SkillID)
						{
							totalMagic += pInfo.Effect2.EffectNum;	
						}								
					}
					//获取武将专用特技触发概率
					PVPSkillInfo tmpInfo2 = PVPProperSkillManager.Instance.GetProperSkill(BaseInfo.ShowName);
					if (tmpInfo2 != null)
					{
						if (tmpInfo2.Effect1.EffectBaseNum == rndSkill.SkillID)
						{
							totalMagic += tmpInfo2.Effect1.EffectNum;
						}
						if (tmpInfo2.Effect2.EffectBaseNum == rndSkill.SkillID)
						{
							totalMagic += tmpInfo2.Effect2.EffectNum;	
						}						
						totalMagic += GemAdd(rndSkill.SkillID);
						if (rndSkill.SkillID == 15)
							totalMagic += BaseInfo.AddRateSkill(105) / 1000;
						// This times-ten step sits inside the proper-skill block, so without a
						// proper skill the book bonus is applied unscaled.
						totalMagic=10*totalMagic;
					}
					// 取出已解封天罡术被动几率区域
					if (totalMagic != 0)
					{
						// The window keeps its extra width by sliding down when it would pass
						// 1000. Example: 900–950 with 100 extra gives begin 850, end 1000.
						if (totalMagic + endValue > 1000)
						{
							beginValue -= totalMagic + endValue - 1000;
							endValue = 1000;
						}
						else
						{
							endValue += totalMagic;
						}
					}
					if (beginValue <= temp && temp < endValue)
					{
						return rndSkill;
					}
				}
				return null;
			}
			return null;
		}
		/// <summary>
		/// 属性面板加成
		/// </summary>
		/// <param name="skillID"></param>
		/// <returns></returns>
		public int GemAdd(int skillID)
		{
			// Maps skill IDs 0, 13 and 15 to BaseInfo's RateAttAgain, RateBeatBack and RateBlench;
			// any other ID adds 0.
			int retValue = 0;
			switch (skillID)
			{
				case(0):
					retValue += BaseInfo.RateAttAgain;
					break;
				case(13):
					retValue += BaseInfo.RateBeatBack;
					break;
				case(15):
					retValue += BaseInfo.RateBlench;
					break;
			}
			return retValue;
		}
		/// <summary>
		/// 被攻击时装备的触发
		/// </summary>
		/// <returns></returns>
		public PVPSkillInfo AcctiveEquipSkill()
		{
			// Next(0,100) is always below 100, so only the current tactic slot decides whether
			// equipment is tried at all.
			Random rdm = FengShenNetwork.Instance._rdm;
			int temp = rdm.Next(0, 100);
			//这个战法开启几率开关临时设为100
			if (temp < 100 && InTowerInfo.TacticList[InTowerInfo.TacticIndex] != 0)
			{
				ArrayList allEquipList = PVPEquipManager.Instance.GetPVPGeneralEquipList(BaseInfo.Name);
				// The list is passed by ref and may be replaced, so the null check comes after
				// this call.
				PVPEquipManager.Instance.AccountProbability(ref allEquipList);
				if (allEquipList == null)
					return null;
				int tacticValue = InTowerInfo.TacticList[InTowerInfo.TacticIndex];
				if (tacticValue == -1)//未设置战法 随机出来法宝天罡
				{
					//随机装备技能
					temp = rdm.Next(0, 1000);
					// Half-open windows against a 0–999 roll; entries without SkillInfo get an
					// empty 0–0 window. The cursor does not advance in this branch.
					for(int i=0;i<allEquipList.Count;i++)
					{
						PVPGeneralEquipInfo eInfo = (PVPGeneralEquipInfo)allEquipList[i];
						int beginValue = (eInfo.SkillInfo == null ? 0 : eInfo.SkillInfo.MinNum);
						int endValue = (eInfo.SkillInfo == null ? 0 : eInfo.SkillInfo.MaxNum);
						if (beginValue <= temp && temp < endValue)
						{
							// Records on the returned skill which equipment produced it.
							eInfo.SkillInfo.EquipGoodsID = eInfo.EquipInfo.GoodsID;
							return eInfo.SkillInfo;
						}		
					}
				}
				else//随机出指定装备的天罡
				{
					for(int i=0;i<allEquipList.Count;i++)
					{
						PVPGeneralEquipInfo eInfo = (PVPGeneralEquipInfo)allEquipList[i];
						if (eInfo.EquipInfo.GoodsID == tacticValue)
						{
							// Only a matched goods ID moves the cursor on; an unmatched ID leaves
							// it at the same slot.
							InTowerInfo.TacticIndex++;
							eInfo.SkillInfo.EquipGoodsID = eInfo.EquipInfo.GoodsID;
							return eInfo.SkillInfo;							
						}
					}
				}
				return null;
			}
			InTowerInfo.TacticIndex++;
			return null;
		}
		/// <summary>
		/// 添加一个魔效（如：焚体）
		/// </summary>
		/// <param name="p_SkillInfo"></param>
		public void AddMagicEffect(PVPSkillInfo p_SkillInfo)
		{
			MagicEffectList.Add(p_SkillInfo);
		}
		/// <summary>
		/// 计算被动触发天罡术的效果
		/// </summary>
		/// <param name="p_RebackPhsicDemage"></param>
		/// <param name="p_PhysicsAtt"></param>
		/// <param name="p_AttScale"></param>
		/// <param name="p_StrengthLose"></param>
		/// <param name="p_EnergyLose"></param>
		/// <param name="p_ReverseAtt"></param>
		/// <param name="p_EffectBaseNum"></param>
		/// <param name="p_isDead"></param>
		/// <returns></returns>
		public PVPSkillInfo PassivelyEffect(int p_RebackPhsicDemage, double p_MagicDemage, int p_PhysicsAtt, int p_AttScale, int p_StrengthDemage, int p_EnergyDemage, int p_Level, int p_MagicAtt, out int p_StrengthLose, out int p_EnergyLose, out int p_ReverseAtt, out int p_EffectBaseNum, out bool p_isDead)
		{
			// Default loss is strength plus magic plus physical damage. One passive skill may then
			// reshape it: 11 scales every part by EffectNum percent, 12 keeps the loss and
			// reflects p_RebackPhsicDemage, 13 scales by EffectBaseNum percent and reflects, 14
			// cancels both losses. Example: 100, 50 and 30 with effect 11 at 50 give 50+25+15 =
			// 90, and p_AttScale 120 then gives 108.
			p_isDead = false;
			p_StrengthLose = (int)(p_StrengthDemage + p_MagicDemage + p_PhysicsAtt);	//生命力损失	
			p_EnergyLose = p_EnergyDemage;			//气长
			p_ReverseAtt = 0;						// 损失的生命值

			p_EffectBaseNum = 0;


			//随机主动技能效果
			PVPSkillInfo issuePProac = AcctiveSkillPassivelyWhenAttacked();
			if (issuePProac != null)
			{
				switch (issuePProac.Effect1.EffectObject)
				{
					case (11):
						// 气伤
						p_StrengthLose = (int)(p_StrengthDemage * issuePProac.Effect1.EffectNum / 100.0);
						p_EnergyLose = (int)(p_EnergyDemage * issuePProac.Effect1.EffectNum / 100.0);
						// 气血冲天, 无视物伤和免伤
						p_StrengthLose = p_StrengthLose + (int)(p_MagicDemage * issuePProac.Effect1.EffectNum / 100.0);
						p_StrengthLose = p_StrengthLose + (int)(p_PhysicsAtt * issuePProac.Effect1.EffectNum / 100.0);
						break;
					case (12):
						// 如果实际伤害为免伤时,则把伤害加到生命力损失上
						p_StrengthLose = (int)p_MagicDemage;
						p_StrengthLose = p_StrengthLose + p_StrengthDemage;
						p_StrengthLose = p_StrengthLose + p_PhysicsAtt;
						p_ReverseAtt = p_RebackPhsicDemage;
						p_EffectBaseNum = issuePProac.Effect1.EffectNum;
						break;
					case (13):
						// 气血转移 p_StrengthLose:被自己吸收  p_ReverseAtt:自己损失
						p_StrengthLose = (int)(p_StrengthDemage * issuePProac.Effect1.EffectBaseNum / 100.0);
						p_EnergyLose = (int)(p_EnergyDemage * issuePProac.Effect1.EffectBaseNum / 100.0);
						// 气血冲天, 无视物伤和免伤
						p_StrengthLose = p_StrengthLose + (int)(p_MagicDemage * issuePProac.Effect1.EffectBaseNum / 100.0);
						p_StrengthLose = p_StrengthLose + (int)(p_PhysicsAtt * issuePProac.Effect1.EffectBaseNum / 100.0);
						p_ReverseAtt = p_RebackPhsicDemage;
						p_EffectBaseNum = issuePProac.Effect1.EffectNum;
						break;
					case (14):
						// 气血免疫
						p_StrengthLose = 0;
						p_EnergyLose = 0;
						break;
				}
			}
			// Only the first reduction effect applies; it is removed right away, and the break
			// avoids iterating the list after the removal.
			for (int j = 0; j < MagicEffectList.Count; j++)
			{
				PVPSkillInfo magicInfo = (PVPSkillInfo)MagicEffectList[j];
				int EffectObject1 = magicInfo.Effect1.EffectObject;
				//减损魔效
				if (EffectObject1 == 8)
				{
					p_StrengthLose = (int)(p_StrengthLose * magicInfo.Effect1.EffectNum / 100.0);
					MagicEffectList.Remove(magicInfo);						
					break;
				}
			}
			if (p_AttScale != 0)
				p_StrengthLose = (int)(p_StrengthLose * p_AttScale / 100.0);
			BaseInfo.CurrStrength -= p_StrengthLose;						
			// Strength and energy are clamped at zero, and death is flagged on reaching zero, not
			// only below it.
			if (BaseInfo.CurrStrength <= 0)
			{
				p_isDead = true;
				BaseInfo.CurrStrength = 0;
			}
			//减少气长是否是负数气长
			BaseInfo.CurrEnergy -= p_EnergyLose;
			if (BaseInfo.CurrEnergy <= 0)
			{
				BaseInfo.CurrEnergy = 0;
			}
			// Skill 11 has already applied its effect above but is reported to the caller as no
			// skill, with a zero base number.
			if (issuePProac != null && issuePProac.SkillID == 11)
			{
				p_EffectBaseNum = 0;
				return null;
			}
			return issuePProac;
		}
		/// <summary>
		/// 获取胜率
		/// </summary>
		/// <returns></returns>
		public int GetWinTimeScale()
		{
			// Zero fights return 0 to avoid dividing by zero; otherwise an integer percent, so 7
			// wins of 9 gives 77.
			if (InTowerInfo.FightTimes == 0)
				return 0;
			return InTowerInfo.WinTimes * 100 / InTowerInfo.FightTimes;
		}
		/// <summary>
		/// 获得对抗方武将所能提供的功勋
		/// </summary>
		/// <param name="p_GeneralInfo"></param>
		/// <returns></returns>
		public int GetGeneralWinCredit(PVPGeneralInfo p_GeneralInfo)
		{
			// A general with any transforms counts as 100 levels higher. Credit is 15 plus 0.07
			// per level of gap, truncated, whichever side is higher: 80 against a transformed 60
			// means 80 against 160, so 15+5.6 gives 20.
			int otherLevel = p_GeneralInfo.BaseInfo.Level;
			int level = BaseInfo.Level;
			if(p_GeneralInfo.BaseInfo.TransformWorkTimes != 0)
				otherLevel += 100;
			if(BaseInfo.TransformWorkTimes != 0)
				level += 100;
			int retValue = (int)(15 + Math.Abs(otherLevel - level) * 0.07);
			return retValue;
		}
		/// <summary>
		/// 获取武将处决皇帝后获得的功勋值
		/// </summary>
		/// <param name="p_GeneralInfo"></param>
		/// <returns></returns>
		public int GetEmperorCredit(PVPGeneralInfo p_GeneralInfo)
		{
			// Only a rank gap in the other general's favour adds 1% per place. The base is 100
			// when this general has less current strength than the other, otherwise 500; a gap of
			// 20 on the 500 base gives 600.
			int cOrder = p_GeneralInfo.InTowerInfo.CreditOrder - InTowerInfo.CreditOrder;
			if (cOrder < 0)
				cOrder = 0;
			if (BaseInfo.CurrStrength < p_GeneralInfo.BaseInfo.CurrStrength)
			{
				return (int)(100 * (1 + cOrder * 0.01));
			}
			else
			{
				return (int)(500 * (1 + cOrder * 0.01));
			}
		}
		/// <summary>
		/// 获取天罡术列表
		/// </summary>
		/// <returns></returns>
		public ArrayList GetSealedBookList()
		{
			// Returns the field itself, so callers that change the list change this general's
			// sealed books.
			return SealedBookList;
		}
		/// <summary>
		/// 能否复活
		/// </summary>
		/// <returns></returns>
		public bool CanRelive()
		{
			// Each EffectObject 15 effect on the books (Effect1 before Effect2), then on the
			// proper skill, gets its own 0–99 roll against EffectBaseNum. The first success sets
			// CurrStrength to EffectNum percent of Strength, capped at Strength: 30 of 5000 gives
			// 1500.
			Random rdm = FengShenNetwork.Instance._rdm;
			//天罡术技能复活
			for (int j = 0; j < SealedBookList.Count; j++)
			{
				PVPSkillInfo pInfo = (PVPSkillInfo)SealedBookList[j];
				//技能复活
				if (pInfo.Effect1.EffectObject == 15)
				{
					int ram = rdm.Next(0, 100);
					if (ram < pInfo.Effect1.EffectBaseNum)
					{
						BaseInfo.CurrStrength = (int)(BaseInfo.Strength * pInfo.Effect1.EffectNum / 100.0);
						if (BaseInfo.CurrStrength > BaseInfo.Strength)
							BaseInfo.CurrStrength = BaseInfo.Strength;
						return true;
					}
				}
				if (pInfo.Effect2.EffectObject == 15)
				{
					int ram = rdm.Next(0, 100);
					if (ram < pInfo.Effect2.EffectBaseNum)
					{
						BaseInfo.CurrStrength = (int)(BaseInfo.Strength * pInfo.Effect2.EffectNum / 100.0);
						if (BaseInfo.CurrStrength > BaseInfo.Strength)
							BaseInfo.CurrStrength = BaseInfo.Strength;
						return true;
					}
				}
			}
			//特殊技能复活
			PVPSkillInfo tmpInfo2 = PVPProperSkillManager.Instance.GetProperSkill(BaseInfo.ShowName);
			if (tmpInfo2 != null)
			{
				if (tmpInfo2.Effect1.EffectObject == 15)
				{
					int ram = rdm.Next(0, 100);
					if (ram < tmpInfo2.Effect1.EffectBaseNum)
					{
						BaseInfo.CurrStrength = (int)(BaseInfo.Strength * tmpInfo2.Effect1.EffectNum / 100.0);
						if (BaseInfo.CurrStrength > BaseInfo.Strength)
							BaseInfo.CurrStrength = BaseInfo.Strength;
						return true;
					}
				}
				if (tmpInfo2.Effect2.EffectObject == 15)
				{
					int ram = rdm.Next(0, 100);
					if (ram < tmpInfo2.Effect2.EffectBaseNum)
					{
						BaseInfo.CurrStrength = (int)(BaseInfo.Strength * tmpInfo2.Effect2.EffectNum / 100.0);
						if (BaseInfo.CurrStrength > BaseInfo.Strength)
							BaseInfo.CurrStrength = BaseInfo.Strength;
						return true;
					}
				}
			}			
			return false;
		}
	}
}
