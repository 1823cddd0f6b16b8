/*
 * Loads PVP skills from a data table into three ID-keyed tables chosen by the row's kind column,
 * and serves lookups from them through one shared instance. RandomSkill rolls a number from 0 to
 * 999. It returns the first random skill whose half-open MinNum..MaxNum band holds that number,
 * after widening bands by bonuses from the caller's owned skills. Init fills the tables the other
 * methods read, so it has to run first. A second Init adds to the same tables without clearing
 * them.
 */
using System;
using System.Collections;
using System.Data;

namespace FengShenServer.InfoDefine
{
	class PVPSkillManager
	{
		public static PVPSkillManager Instance 
		{ 
			get { return _instance; }
		}
		public void Init(DataTable dt)
		{
			for(int i = 0;i<dt.Rows.Count;i++)
			{			
				PVPSkillInfo skill = new PVPSkillInfo();
				skill.SkillID = int.Parse(dt.Rows[i]["id"].ToString());
				int kind = int.Parse(dt.Rows[i]["kind"].ToString());
				skill.SkillName = dt.Rows[i]["name"].ToString();
				skill.SkillDes = dt.Rows[i]["des"].ToString();
				skill.Mana = int.Parse(dt.Rows[i]["mana"].ToString());
				skill.Effect1 = new EffectInfo();
				// A nonzero ispercent means percent, while fromself uses the opposite mapping: a
				// stored 0 sets FromSelf true.
				skill.Effect1.IsPercent = ((int.Parse(dt.Rows[i]["ispercent1"].ToString())==0) ?false:true);
				skill.Effect1.EffectObject = int.Parse(dt.Rows[i]["effectobject1"].ToString());
				skill.Effect1.FromSelf = ((int.Parse(dt.Rows[i]["fromself1"].ToString())==0) ?true:false);
				skill.Effect1.EffectFromObject = (eEffectType)int.Parse(dt.Rows[i]["effectfromobject1"].ToString());
				skill.Effect1.EffectBaseNum = int.Parse(dt.Rows[i]["effectbasenum1"].ToString());
				skill.Effect1.EffectNum =int.Parse(dt.Rows[i]["effectnum1"].ToString());
				skill.Effect2 = new EffectInfo();
				skill.Effect2.IsPercent = ((int.Parse(dt.Rows[i]["ispercent2"].ToString())==0) ?false:true);
				skill.Effect2.EffectObject = int.Parse(dt.Rows[i]["effectobject2"].ToString());
				skill.Effect2.FromSelf = ((int.Parse(dt.Rows[i]["fromself2"].ToString())==0) ?true:false);
				skill.Effect2.EffectFromObject = (eEffectType)int.Parse(dt.Rows[i]["effectfromobject2"].ToString());
				skill.Effect2.EffectBaseNum = int.Parse(dt.Rows[i]["effectbasenum2"].ToString());
				skill.Effect2.EffectNum = int.Parse(dt.Rows[i]["effectnum2"].ToString());

				// The probability column is split on commas, and its first and second parts become
				// MinNum and MaxNum, the band that RandomSkill tests.
				string num = dt.Rows[i]["probability"].ToString();
				skill.MinNum = ServerUtility.HTBaseFunc.StringToInt32(ServerUtility.HTBaseFunc.DepartStr(num,",",0));
				skill.MaxNum =ServerUtility.HTBaseFunc.StringToInt32(ServerUtility.HTBaseFunc.DepartStr(num,",",1));
				// Kinds other than 0, 1 or 2 are dropped, and a repeated ID within one kind keeps
				// only its first row.
				switch(kind)
				{
					case 0:
						if(!_randomSkillDic.ContainsKey(skill.SkillID))_randomSkillDic.Add(skill.SkillID,skill);
						break;
					case 1:
						if(!_equipSkillDic.ContainsKey(skill.SkillID))
						{
							// Equip skills take their trigger scale from MinNum alone.
							skill.SpringScale = skill.MinNum;
							_equipSkillDic.Add(skill.SkillID,skill);
						}
						break;
					case 2:
						if(!_sealedBookDic.ContainsKey(skill.SkillID))_sealedBookDic.Add(skill.SkillID,skill);
						break;
				}				
			}
		}

		public PVPSkillInfo RandomSkill(ArrayList p_SkillInfoList)
		{
			// Maps a random skill's ID to the extra band width granted by every matching effect in
			// p_SkillInfoList.
			Hashtable num_add = new Hashtable();//暂时记录额外的技能概率增量
			int num = 0;//概率增量暂时变量
			if(p_SkillInfoList != null)
			{
				for(int j = 0;j<p_SkillInfoList.Count;j++)
				{
					PVPSkillInfo pvpskillinfo = (PVPSkillInfo)p_SkillInfoList[j];

					// Only effects whose EffectObject lies in 16..19 add a bonus. EffectBaseNum
					// names the random skill to boost, and EffectNum is the percent of its band
					// width to add. Example: a band of 100..250 (width 150) with EffectNum 20 adds
					// (int)(150*20/100.0) = 30.
					if(15<pvpskillinfo.Effect1.EffectObject && pvpskillinfo.Effect1.EffectObject<20)
					{
						if(_randomSkillDic.ContainsKey(pvpskillinfo.Effect1.EffectBaseNum))
						{
							PVPSkillInfo pvpskill = (PVPSkillInfo)_randomSkillDic[pvpskillinfo.Effect1.EffectBaseNum];
							num = pvpskill.MaxNum - pvpskill.MinNum;
							num = (int)(num*pvpskillinfo.Effect1.EffectNum/100.0);
							// Bonuses aimed at the same random skill from several effects add up.
							if(num_add.ContainsKey(pvpskill.SkillID))
							{
								num+=(int)num_add[pvpskill.SkillID];
								num_add[pvpskill.SkillID] = num;
							}
							else
							{
								num_add.Add(pvpskill.SkillID,num);
							}
						}
					}
					// Effect2 is handled the same way, so one owned skill can boost two random
					// skills, or the same one twice.
					if(15<pvpskillinfo.Effect2.EffectObject && pvpskillinfo.Effect2.EffectObject<20)
					{						
						if(_randomSkillDic.ContainsKey(pvpskillinfo.Effect2.EffectBaseNum))
						{
							PVPSkillInfo pvpskill = (PVPSkillInfo)_randomSkillDic[pvpskillinfo.Effect2.EffectBaseNum];
							num = pvpskill.MaxNum - pvpskill.MinNum;
							num = (int)(num*pvpskillinfo.Effect2.EffectNum/100.0);
							if(num_add.ContainsKey(pvpskill.SkillID))
							{
								num+=(int)num_add[pvpskill.SkillID];
								num_add[pvpskill.SkillID] = num;
							}
							else
							{
								num_add.Add(pvpskill.SkillID,num);
							}
						}
					}
				}
			}

			System.Random rdm = FengShenNetwork.Instance._rdm;
			// The roll is 0..999 and bands are half-open, so a MaxNum of 1000 is the highest bound
			// that can matter.
			num = rdm.Next(0,1000);		
			int MinNum,MaxNum;
			// Hashtable enumeration order is not fixed, so when bands overlap, which skill is
			// returned is not determined by the table contents alone.
			foreach (PVPSkillInfo pvpskill in _randomSkillDic.Values)
			{
				if(num_add.ContainsKey(pvpskill.SkillID))
				{
					MinNum = pvpskill.MinNum;
					MaxNum = pvpskill.MaxNum;
					// A widened band that would pass 1000 is shifted down instead: the overflow is
					// taken off MinNum (floored at 0) and MaxNum is capped. Example: 900..980 with
					// a bonus of 50 gives 1030, so the band becomes 870..1000.
					if(MaxNum+(int)num_add[pvpskill.SkillID]>1000)
					{
						MinNum -= (MaxNum+(int)num_add[pvpskill.SkillID]-1000);
						if(MinNum<0)MinNum = 0;
						MaxNum = 1000;
					}
					else
					{
						MaxNum +=(int)num_add[pvpskill.SkillID];
					}
					if(MinNum<=num && num<MaxNum)
					{
						return pvpskill;
					}
				}
				// Skills without a bonus, and bonused skills whose widened band missed, are tested
				// against their unmodified band.
				if(pvpskill.MinNum<=num && num<pvpskill.MaxNum)
				{
					return pvpskill;
				}
			}
			// Null when the roll falls in no band, for example when the bands leave gaps below
			// 1000.
			return null;
		}
		/// <summary>
		/// The type codes here are 0 random, 1 sealed book and 2 equip, which differs from Init's
		/// kind codes (1 equip, 2 sealed book). Any other type returns false.
		/// </summary>
		public bool InureSoon(int p_Type,int p_SkillID)
		{
			Hashtable hashTable = null;
			switch(p_Type)
			{
				case 0:
					hashTable = _randomSkillDic;
					break;
				case 1:
					hashTable = _sealedBookDic;
					break;
				case 2:
					hashTable = _equipSkillDic;
					break;
			}
			if(hashTable!=null)
			{
				foreach (PVPSkillInfo pvpskill in hashTable.Values)
				{
					if(pvpskill.SkillID == p_SkillID)
					{
						return true;
					}
				}
			}
			return false;
		}
		public PVPSkillInfo GetRandomSkillInfo(int p_SkillID)
		{
			if(_randomSkillDic.ContainsKey(p_SkillID))return (PVPSkillInfo)_randomSkillDic[p_SkillID];
			return null;
		}
		public PVPSkillInfo GetEquipSkillInfo(int p_SkillID)
		{
			if(_equipSkillDic.ContainsKey(p_SkillID))return (PVPSkillInfo)_equipSkillDic[p_SkillID];
			return null;
		}
		public PVPSkillInfo GetSealedBookInfo(int p_SkillID)
		{
			if(_sealedBookDic.ContainsKey(p_SkillID))return (PVPSkillInfo)_sealedBookDic[p_SkillID];
			return null;
		}
		/// <summary>
		/// These return the live tables, so a caller that modifies one changes the manager's state.
		/// </summary>
		public Hashtable GetRandomSkillList()
		{			
			return _randomSkillDic;
		}		
		public Hashtable GetEquipSkillList()
		{			
			return _equipSkillDic;
		}

		private Hashtable _randomSkillDic = new Hashtable();
		private Hashtable _sealedBookDic = new Hashtable();
		private Hashtable _equipSkillDic = new Hashtable();
		private static PVPSkillManager _instance = new PVPSkillManager();
	}	
}
