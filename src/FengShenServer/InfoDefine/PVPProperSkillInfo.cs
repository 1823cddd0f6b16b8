/*
 * Defines the PVP skill record and a singleton that maps a show name to a skill ID read from a
 * data table. It resolves that ID through PVPSkillManager's sealed-book table. Init must run
 * before GetProperSkill, because the map stays null until then.
 */
using System;
using System.Collections;
using System.Data;

namespace FengShenServer.InfoDefine
{
	class PVPSkillInfo
	{
		public int SkillID = 0;
		public int SkillType = 0;
		public string SkillName = "";
		public string SkillDes = "";
		public int Mana = 0;
		public EffectInfo Effect1;
		public EffectInfo Effect2;
		public int SpringScale = 0;
		public int MinNum = 0;
		public int MaxNum = 0;
		public int EquipGoodsID = 0;
	}

	class PVPProperSkillManager
	{
		public static PVPProperSkillManager Instance
		{
			get { return _instance; }
		}

		public bool Init(DataTable dt)
		{
			if(dt == null)return false;

			_properSkillList = new Hashtable();
			for(int i = 0 ; i < dt.Rows.Count; i ++)
			{
				string ShowName = dt.Rows[i]["ShowName"].ToString();
				int skillID = int.Parse(dt.Rows[i]["SkillID"].ToString());
				// Only the first row for a given show name is kept, and later duplicates are
				// ignored.
				if( !_properSkillList.ContainsKey(ShowName)) _properSkillList.Add(ShowName, skillID);
			}
			return true;
		}

		public PVPSkillInfo GetProperSkill(String p_ShowName)
		{
			if(_properSkillList.ContainsKey(p_ShowName))
			{
				int skillID = (int)_properSkillList[p_ShowName];
				// Returns null when the ID is not among the sealed-book skills, even though the
				// name was found.
				PVPSkillInfo skillinfo = PVPSkillManager.Instance.GetSealedBookInfo(skillID);
				return skillinfo;
			}
			return null;
		}
		
		//正向对应：key = 将领名字,Value = 技能ID
		private Hashtable _properSkillList = null;
		private static PVPProperSkillManager _instance = new PVPProperSkillManager();
	}
}
