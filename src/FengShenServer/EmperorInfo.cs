/*
 * Holds one player's account state: cities, technologies, timed cumulative effects, mountains,
 * explorations, favourite positions and buffs, each kept in a Hashtable that is created on the
 * first add. The add, get and delete helpers return false or null when a list was never created or
 * a key is missing. Guild-derived values such as camp, contribution and league level are looked up
 * live through GuildTable by UserID. Cumulative effects are keyed "GroupID_Target". Vip() and the
 * GetCumulateEffect_* bonus methods turn each unexpired effect into goods rows from GoodsManager
 * and read numbers out of the DataN string fields, comparing expiry against
 * FengShenNetwork.Instance.GetTime().
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ServerUtility;
using FengShenServer;
using FengShenServer.Game;
namespace FengShenServer
{
	/// <summary>
	/// 玩家账号信息实体类
	/// </summary>
	public partial class EmperorInfo
	{
		/// <summary>
		/// 用户ID
		/// </summary>
		public int UserID;
		/// <summary>
		/// 最后登出时间
		/// </summary>
		public DateTime LogoutTime
		{
			get{return _LogoutTime;}
			set{_LogoutTime=value;}
		}


        /// <summary>
        /// 所属阵营
        /// </summary>
        public int Camp
        {
            get
            {
                // Camp is computed on every read rather than stored, so it follows guild changes
                // at once: faction 0 maps to camp 1, faction 1 to camp 2, and no guild or any
                // other faction value gives 0.
                FengShenServer.Game.Guild guild=GuildTable.Instance.GetUserGuild(this.UserID);
                if(guild==null)return 0;
                else 
                {
                    if (guild.Faction == 0) return 1;
                    else if (guild.Faction == 1) return 2;
                    return 0;
                }
            }
        }
        /// <summary>
        /// 联盟贡献
        /// </summary>
        public int LeagueProffer
        {
            get
            {
                // The contribution comes from the guild member record's Contributor.Cost, cast to
                // int, so any fractional part is dropped; a user who is not a guild member reads
                // as 0.
                FengShenServer.Game.Member member = GuildTable.Instance.GetMember(this.UserID);
                if (member == null) return 0;
                else return (int)member.Contributor.Cost;
            }
            set
            {
            }

        }

        /// <summary>
        /// 限制状态
        /// </summary>
        public int LimitState
        {
            get
            {
                return _limitstate;
            }
            set
            {
                _limitstate = value;
            }
        }

		/// <summary>
		/// 修改玩家名
		/// </summary>
		public void ChangeEmperorName(string newName)
		{
			// The new name is pushed down to every owned city as well, because each PlayerCityInfo
			// keeps its own copy through its ChangeEmperorName.
			EmperorName = newName;
			if (CityList != null) 
			{
				foreach(PlayerCityInfo city in CityList.Values)
				{
					city.ChangeEmperorName(newName);
				}
			}
		}

		/// <summary>
		/// 玩家添加城池
		/// </summary>
		public bool AddCity(PlayerCityInfo city)
		{
			// A null city is rejected with false, and the city table is not created in that case.
			if (city != null)
			{
				if (this.CityList == null) this.CityList = new System.Collections.Hashtable();
				// Cities are keyed by CityID, so a second city with an existing ID is refused and
				// the stored one is kept.
				if (this.CityList.Contains(city.CityID)) return false;
				this.CityList.Add(city.CityID, city);
				// PlayerCityInfo.SetMaxCityID receives the ID only for cities that were actually
				// added, not for rejected duplicates.
				PlayerCityInfo.SetMaxCityID(city.CityID);
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 玩家删除城池
		/// </summary>
		public bool DelCity(int cityID)
		{
			// Removing a city does not clear _CurrentCity; the CurrentCity getter checks through
			// GetCity that its stored city is still owned, so a deleted current city is skipped
			// there.
			if (this.CityList == null) return false;
			if (this.CityList.Contains(cityID))
			{
				this.CityList.Remove(cityID);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 主城
		/// </summary>
		public PlayerCityInfo MainCity
		{
			get
			{
				// Returns the first city flagged IsMainCity in hashtable enumeration order, or
				// null if no city carries the flag or the player has no cities.
				if (this.CityList != null)
				{
					foreach(PlayerCityInfo city in this.CityList.Values)
					{
						if (city.IsMainCity) return city;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// 当前城池
		/// </summary>
		public PlayerCityInfo CurrentCity
		{
			get
			{
				// The stored current city is used only while a city with its CityID is still in
				// CityList. Otherwise the main city is used, then any owned city. A player with no
				// cities gets null.
				if (_CurrentCity != null && this.GetCity(_CurrentCity.CityID) != null)
					return _CurrentCity;
				else if (this.MainCity != null)
					return MainCity;
				else
				{
					if (this.CityList != null)
					{
						foreach(PlayerCityInfo city in this.CityList.Values)
						{
							// Returns whatever city the Hashtable enumerates first, since no main
							// city exists to prefer.
							return city;
						}
					}
					return null;
				}
			}
			set{_CurrentCity=value;}
		}


		/// <summary>
		/// 用户取城池
		/// </summary>
		public PlayerCityInfo GetCity(int cityID)
		{
			if (this.CityList == null) return null;
			// The Hashtable indexer yields null for an unknown cityID, so a missing city and an
			// empty table both return null without throwing.
			return (PlayerCityInfo)this.CityList[cityID];
		}
		
		/// <summary>
		/// 玩家天赋科技
		/// </summary>
		public bool AddTechnology(EmperorTechnologyInfo technology)
		{
            if (TechnologyList == null) TechnologyList = new Hashtable();

            // Technologies are keyed by the NamedID of their TechnologyItem, so adding a second
            // entry for the same technology replaces the first, and the method reports true in
            // both cases.
            TechnologyList[technology.TechnologyItem.NamedID] = technology;
            return true;
		}
		/// <summary>
		/// 玩家删除科技
		/// </summary>
		public bool RemoveTechnology(EnumNamed eNamedID)
		{
			if (TechnologyList == null) return false;

			// The key must be the same EnumNamed value that AddTechnology took from
			// TechnologyItem.NamedID.
			if (this.TechnologyList.Contains(eNamedID))
			{
                this.TechnologyList.Remove(eNamedID);
				return true;
			}
			else
			{
				return false;
			}
		}
        

		/// <summary>
		/// 用户取天赋科技
        /// ・技術研究中、技術研究完了、執政官能力獲得が対象。
		/// </summary>
		public EmperorTechnologyInfo GetTechnology(EnumNamed technologyNamedID)
		{
			if (this.TechnologyList != null)
			{
				if (this.TechnologyList.Contains(technologyNamedID))
				{
					return (EmperorTechnologyInfo)this.TechnologyList[technologyNamedID];
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

        /// <summary>
        /// 指定したペシテロディフィニートの研究中の技術を取得。
        /// 該当する技術が無ければnullを返す
        /// </summary>
        /// <param name="cityID"></param>
        /// <returns></returns>
        public EmperorTechnologyInfo GetCityResearchingTechnology(int cityID)
        {
            if (this.TechnologyList != null)
            {
                // Scans all technologies and returns the first one whose status is Researching and
                // whose ResearchCityID matches; if several match, which one comes back depends on
                // hashtable order.
                foreach (EmperorTechnologyInfo item in this.TechnologyList.Values)
                {
                    if (item.ResearchStatus == EnumResearchStatus.Researching && item.ResearchCityID == cityID)
                        return item;
                }
            }

            return null;
        }

        /// <summary>
        /// 指定したペシテロディフィニートの研究中の技術有無。
        /// </summary>
        public bool ExistResearchingTechnology(int cityID)
        {
            if (this.TechnologyList != null)
            {
                // Uses the same match as GetCityResearchingTechnology but only answers whether one
                // exists.
                foreach (EmperorTechnologyInfo item in this.TechnologyList.Values)
                {
                    if (item.ResearchStatus == EnumResearchStatus.Researching && cityID == item.ResearchCityID)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
		/// 玩家的エロヒムバフ情報追加
        /// （乱世の時代のエロヒムサマンサの加護用）
		/// </summary>
        public bool AddElohimBuff(int iType, GuildElohimBuff elohimBuff)
        {
            if (this.ElohimBuffList == null)
            {
                ElohimBuffList = new Hashtable();
            }
            // Each buff type holds one GuildElohimBuff; adding the same iType again overwrites the
            // old buff, so the method always returns true.
            ElohimBuffList[iType] = elohimBuff;
            return true;
        }


		/// <summary>
		/// 玩家添加累计效果
		/// </summary>
		public bool AddCumulateEffect(PlayerCumulateEffectInfo cumulateEffect)
		{
			if (cumulateEffect != null)
			{
				if (this.CumulateEffectList == null) this.CumulateEffectList = new System.Collections.Hashtable();
				// The key joins GroupID and Target with an underscore. For example, group 101 with
				// an empty target becomes "101_", which is the key Vip() and
				// GetCumulateEffect_VipAdd later look up.
				if (this.CumulateEffectList.Contains(cumulateEffect.GroupID.ToString() + "_" + cumulateEffect.Target))
				{
					PlayerCumulateEffectInfo eInfo = (PlayerCumulateEffectInfo)this.CumulateEffectList[cumulateEffect.GroupID + "_" + cumulateEffect.Target];
					// For a duplicate key only the expiry moves, and only later: a stored expiry
					// of 10:00 with a new one of 12:00 becomes 12:00, while a new one of 09:00 is
					// ignored. All other fields of the incoming object are discarded.
					if (eInfo.ExpireTime < cumulateEffect.ExpireTime)
					{
						eInfo.ExpireTime = cumulateEffect.ExpireTime;
					}
				}
				else
					this.CumulateEffectList.Add(cumulateEffect.GroupID + "_" + cumulateEffect.Target, cumulateEffect);

				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 玩家删除累计效果
		/// </summary>
		public bool DelCumulateEffect(int groupID, string target)
		{
			if (this.CumulateEffectList == null) return false;
			// The groupID and target must match the pair used when the effect was added, since
			// they rebuild the same "GroupID_Target" key.
			if (this.CumulateEffectList.Contains(groupID.ToString() + "_" + target))
			{
				this.CumulateEffectList.Remove(groupID.ToString() + "_" + target);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 用户取累计效果
		/// </summary>
		public PlayerCumulateEffectInfo GetCumulateEffect(int groupID, string target)
		{
			if (this.CumulateEffectList == null) return null;
			// Returns null for a missing key; expiry is not checked here, so callers compare
			// ExpireTime themselves.
			return (PlayerCumulateEffectInfo)this.CumulateEffectList[groupID.ToString() + "_" + target];
		}

		/// <summary>
		/// 玩家增加弼州山
		/// </summary>
		public bool AddMountain(BuZhouMountainInfo mountainInfo)
		{
			if (mountainInfo != null)
			{
				if (this.mountainList == null) this.mountainList = new System.Collections.Hashtable();
				// Mountains are keyed by mountainID and duplicates are refused, leaving the first
				// stored entry in place.
				if (this.mountainList.Contains(mountainInfo.mountainID)) return false;
				this.mountainList.Add(mountainInfo.mountainID, mountainInfo);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 玩家取弼州山
		/// </summary>
		public BuZhouMountainInfo GetBuZhouMountainInfo(int mountainID)
		{
			if (this.mountainList == null) return null;
			// Looks up the mountain table filled by AddMountain, which is separate from the
			// held-mountain dictionary used by GetHoldBuZhouMountainInfo.
			return (BuZhouMountainInfo)this.mountainList[mountainID];
		}
		
		/// <summary>
		/// 玩家额外探索异民族
		/// </summary>
		public bool AddElflandExplore(ElflandExploreInfo item)
		{
			if (item != null)
			{
				// The table is created before the Elfland check, so an item without an Elfland
				// still leaves an empty table behind while returning false.
				if (this.ElflandExploreList == null) this.ElflandExploreList = new System.Collections.Hashtable();
				if (item.Elfland == null)
                {
                    return false;
                }
				// Explorations are keyed by the target Elfland's ID, so one exploration per
				// elfland is allowed and a second is refused.
				if (this.ElflandExploreList.Contains(item.Elfland.ElflandID)) return false;
				this.ElflandExploreList.Add(item.Elfland.ElflandID, item);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 玩家添加弼州山额外探索
		/// </summary>
		public bool AddBuZhouMountainExplore(BuZhouMountainExploreInfo item)
		{
			if (item != null)
			{
                if (this.mountainExploreList == null) this.mountainExploreList = new Hashtable();
				// The key is the mountainID of the exploration's buZhouMountainInfo, so at most
				// one exploration per mountain can be stored.
				if (this.mountainExploreList.Contains(item.buZhouMountainInfo.mountainID)) return false;
                this.mountainExploreList.Add(item.buZhouMountainInfo.mountainID, item);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 玩家添加拥有的弼州山
		/// </summary>
		public bool AddHoldBuZhouMountainInfo(BuZhouMountainInfo buZhouMountainInfo)
		{
            // Held mountains are keyed by mountainID and overwritten on re-add; this dictionary is
            // not created here, so it must already exist.
            holdMountainListById[buZhouMountainInfo.mountainID] = buZhouMountainInfo;
			return true;
		}

        /// <summary>
        /// 帝にロードされてる弼州山情報クリア。
        /// SendOwnBuZhouMountainListと一緒に呼びたし。
        /// </summary>
        public void DelHoldBuZhouMountainInfo()
        {
            // Empties the held-mountain dictionary entirely so it can be refilled from scratch
            // through AddHoldBuZhouMountainInfo.
            holdMountainListById.Clear();
        }

		/// <summary>
		/// 玩家拥有的弼州山字典(key: mountainID, value:BuZhouMountainInfo)
		/// </summary>
		public BuZhouMountainInfo GetHoldBuZhouMountainInfo(int mountainID)
		{
			BuZhouMountainInfo buZhouMountainInfo = new BuZhouMountainInfo();
            // ContainsKey is checked first so that an unknown ID gives null instead of the
            // exception a generic dictionary indexer throws.
            if (holdMountainListById.ContainsKey(mountainID))
                return holdMountainListById[mountainID];
            else
                return null;
		}
		
		/// <summary>
		/// 玩家取弼州山额外探索异民族
		/// </summary>
		public BuZhouMountainExploreInfo GetBuZhouMountainExplore(int mountainID)
		{
			if (this.mountainExploreList == null) return null;
			// Unknown mountain IDs give null through the Hashtable indexer.
			return (BuZhouMountainExploreInfo)this.mountainExploreList[mountainID];
		}

		/// <summary>
		/// 根据mountainID从堕神の山探索列表中删除堕神の山探索
		/// </summary>
		public void DelBuZhouMountainExplore(int mountainID)
		{
			// Hashtable.Remove does nothing for a missing key, so this call is silent whether or
			// not the exploration exists.
			if (this.mountainExploreList != null) this.mountainExploreList.Remove(mountainID);
		}


		/// <summary>
		/// 玩家删除额外探索异民族
		/// </summary>
		public bool DelElflandExplore(int elflandID)
		{
			if (this.ElflandExploreList == null) return false;
			// The elflandID must be the Elfland.ElflandID that AddElflandExplore used as the key.
			if (this.ElflandExploreList.Contains(elflandID))
			{
				this.ElflandExploreList.Remove(elflandID);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 玩家取额外探索异民族
		/// </summary>
		public ElflandExploreInfo GetElflandExplore(int elflandID)
		{
			if (this.ElflandExploreList == null) return null;
			return (ElflandExploreInfo)this.ElflandExploreList[elflandID];
		}
		
		/// <summary>
		/// 玩家设置友军领地信息
		/// </summary>
		public bool AddFavoriteInfo(FavoriteInfo item)
		{
			if (item != null)
			{
				if (this.FavoriteInfoList == null) this.FavoriteInfoList = new System.Collections.Hashtable();
				// Favourites are keyed by MapPos and assigned through the indexer, so saving a
				// position again replaces the earlier entry instead of failing.
				this.FavoriteInfoList[item.MapPos] = item;
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// 玩家删除友军领地信息
		/// </summary>
		public bool DelFavoriteInfo(MapPosInfo pos)
		{
			if (this.FavoriteInfoList == null) return false;
			// The lookup works through MapPosInfo's own equality and hashing, so a fresh
			// MapPosInfo matches a stored one only if that type compares by coordinates.
			if (this.FavoriteInfoList.Contains(pos))
			{
				this.FavoriteInfoList.Remove(pos);
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// 玩家取友军领地信息
		/// </summary>
		public FavoriteInfo GetFavoriteInfo(MapPosInfo pos)
		{
			if (this.FavoriteInfoList == null) return null;
			return (FavoriteInfo)this.FavoriteInfoList[pos];
		}

		/// <summary>
		/// 玩家是否占有该领地
		/// </summary>
		public bool IsHoldField(MapPosInfo fieldPos)
		{
			// Checks every owned city's FieldList with Contains on the position key; cities
			// without a field list are skipped.
			if (this.CityList != null)
			{
				foreach(PlayerCityInfo city in this.CityList.Values)
				{
					if (city.FieldList != null)
					{
						if (city.FieldList.Contains(fieldPos)) return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 玩家是否奴役该城池
		/// </summary>
		public bool IsHoldEnslave(MapPosInfo fieldPos)
		{
			if (this.CityList != null)
			{
				foreach(PlayerCityInfo city in this.CityList.Values)
				{
					if (city.EnslaveCityList != null)
					{
						foreach(CityEnslaveInfo enslave in city.EnslaveCityList.Values)
						{
							// Enslaved cities are matched by comparing X and Y directly rather
							// than by key lookup, across every enslave entry of every city.
							if (enslave.Position.X == fieldPos.X && enslave.Position.Y == fieldPos.Y) return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 玩家状态
		/// </summary>
		public EnumPlayerStatus PlayerStatus
		{
			get
			{
				// A non-Normal status expires lazily: once PlayerStatusEndTime is earlier than the
				// server time, Normal is reported, but _playerStatus itself is left unchanged.
				if (_playerStatus != EnumPlayerStatus.Normal && this.PlayerStatusEndTime<FengShenNetwork.Instance.GetTime())
				{
					return EnumPlayerStatus.Normal;
				}

				return _playerStatus;
			}
			set{_playerStatus=value;}
		}

		/// <summary>
		/// 帝王官衔, 原来多个'帝'，现在只允许一个场所
		/// </summary>
        public DukePosInfo DukePos
        {
            set
            {
                // DukePos simply forwards to BaseDukePos, so both names read and write the same
                // value.
                BaseDukePos = value;
            }
            get
            {
                return BaseDukePos;
            }
        }

        /// <summary>
        /// 当前空闲城池数量
        /// </summary>
		public int GetAvailableCityCount()
		{
			int num=0;
			if (this.CityList != null)
			{
				foreach(PlayerCityInfo city in this.CityList.Values)
				{
					// A city counts as available only when its State is 0; every other state is
					// treated as busy.
					if (city.State == 0) num ++;
				}
			}
			return num;
		}


        /// <summary>
        /// 皇帝将军
        /// </summary>
        public GeneralInfo GetEmperorGeneral()
        {
            // Returns the first general in the main city whose name starts with an underscore.
            // MainCity must be non-null, because the loop dereferences it directly.
            foreach (GeneralInfo gInfo in MainCity.GeneralList.Values)
            {
                if (gInfo.Name.StartsWith("_"))
                { return gInfo; }
            }
            return null;
        }

		/// <summary>
		/// 玩家对象的 vip 等级
		/// </summary>
		public int Vip()
		{
			// The five VIP marks are cumulative effects in groups 101 to 105, all stored with an
			// empty target, so their keys are "101_" through "105_".
			PlayerCumulateEffectInfo todayItem = GetCumulateEffect(101, "");
			PlayerCumulateEffectInfo todayActivity = GetCumulateEffect(102, "");
			PlayerCumulateEffectInfo forever = GetCumulateEffect(103, "");
			PlayerCumulateEffectInfo foreverActivity = GetCumulateEffect(104, "");
			PlayerCumulateEffectInfo forActivity = GetCumulateEffect(105, "");

			// Groups 103, 104 and 105 are checked first and outrank the daily 101 and 102. All
			// three active gives 10. Pairs give 7 for 103+104, 8 for 103+105 and 9 for 104+105. A
			// single one gives 4, 5 or 6.
			if (forever != null && forever.ExpireTime > FengShenNetwork.Instance.GetTime() &&
				foreverActivity != null && foreverActivity.ExpireTime > FengShenNetwork.Instance.GetTime() &&
				forActivity != null && forActivity.ExpireTime > FengShenNetwork.Instance.GetTime()
				)
			{
				return 10;
			}
			else if (forever != null && forever.ExpireTime > FengShenNetwork.Instance.GetTime() &&
				foreverActivity != null && foreverActivity.ExpireTime > FengShenNetwork.Instance.GetTime()
				)
			{
				return 7;
			}
			else if (forever != null && forever.ExpireTime > FengShenNetwork.Instance.GetTime() &&
			forActivity != null && forActivity.ExpireTime > FengShenNetwork.Instance.GetTime()
			)
			{
				return 8;
			}
			else if (foreverActivity != null && foreverActivity.ExpireTime > FengShenNetwork.Instance.GetTime() &&
				forActivity != null && forActivity.ExpireTime > FengShenNetwork.Instance.GetTime()
				)
			{
				return 9;
			}

			else if (forever != null && forever.ExpireTime > FengShenNetwork.Instance.GetTime())
			{
				return 4;
			}
			else if (foreverActivity != null && foreverActivity.ExpireTime > FengShenNetwork.Instance.GetTime())
			{
				return 5;
			}
			else if (forActivity != null && forActivity.ExpireTime > FengShenNetwork.Instance.GetTime())
			{
				return 6;
			}

			// Only when none of 103 to 105 is active do the daily groups decide: both active gives
			// 3, 101 alone gives 1, 102 alone gives 2, and nothing active gives 0.
			if (todayItem != null && todayItem.ExpireTime > FengShenNetwork.Instance.GetTime() &&
				todayActivity != null && todayActivity.ExpireTime > FengShenNetwork.Instance.GetTime())
			{
				return 3;
			}
			else if (todayItem != null && todayItem.ExpireTime > FengShenNetwork.Instance.GetTime())
			{
				return 1;
			}
			if (todayActivity != null && todayActivity.ExpireTime > FengShenNetwork.Instance.GetTime())
			{
				return 2;
			}

			return 0;
		}

        /// <summary>
        /// 取消城池所有领地的采集
        /// </summary>
        public void AnnulAllGather(PlayerCityInfo city)
        {
            // Each field's coordinates go to StopGather, which looks the owning city up again from
            // the map field's CityID rather than using this argument. city.FieldList must be
            // non-null.
            int cityID = city.CityID;
            foreach (CityFieldInfo field in city.FieldList.Values)
            {
                StopGather(cityID, field.MapField.MapPos.X, field.MapField.MapPos.Y);
            }
        }

        /// <summary>
        /// 停止领地的采集
        /// </summary>
        private void StopGather(int cityID, int fieldPosX, int fieldPosY)
        {
            MapPosInfo pos = new MapPosInfo(fieldPosX, fieldPosY);
            // Processing stops quietly at any missing link: no map field, a map field whose city
            // this player does not own, or no matching field in that city.
            MapFieldInfo mapField = MapManager.Instance.GetField(pos);
            if (mapField != null)
            {
                PlayerCityInfo city = GetCity(mapField.CityID);
                if (city != null)
                {
                    CityFieldInfo field = city.GetField(pos);
                    if (field != null)
                    {
                        System.Collections.ArrayList armyList = ArmyManager.Instance.GetFieldResidenceArmyList(pos);
                        // Only the first army residing at the position is considered. A cancel is
                        // sent only when the field's gather status and the army's status describe
                        // the same activity.
                        if (armyList.Count != 0)
                        {
                            ArmyInfo army = (ArmyInfo)armyList[0];
                            ErrInfo err;
                            if (field.GatherStatus == EnumGatherStatus.Explore && army.Status == EnumArmyStatus.ExploreField)
                            {
                                err = ArmyManager.Instance.ArmyAnnulExploreFieldDeal(city, army, pos);
                            }
                            else if (field.GatherStatus == EnumGatherStatus.LookFor && army.Status == EnumArmyStatus.LookForField)
                            {
                                err = ArmyManager.Instance.ArmyAnnulLookForFieldDeal(city, army, pos);
                            }
                            else if (field.GatherStatus == EnumGatherStatus.Cultivate && army.Status == EnumArmyStatus.CultivateField)
                            {
                                err = ArmyManager.Instance.ArmyAnnulCultivateDeal(city, army, pos);
                            }
                            else if (field.GatherStatus == EnumGatherStatus.Cultivate && army.Status == EnumArmyStatus.PayMoneyCultivateField)
                            {
                                err = ArmyManager.Instance.ArmyAnnulCultivateDealPayUser(city, army, pos);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 召回驻扎的军队
        /// </summary>
        private void CallBackAllArmy(ArmyInfo army)
        {
            if (army != null)
            {
                // Only armies in Residence status are recalled. The return speed comes from the
                // army's city, its target position and its leading generals.
                if (army.Status == EnumArmyStatus.Residence)
                {
                    int speed = 0;
                    speed = ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList);
                    ErrInfo err = ArmyManager.Instance.ArmyCallbackDeal(army, speed);
                    // A failed callback is logged with emperor, city and error details but does
                    // not stop or change anything else.
                    if (err.ErrCode != 0)
                    {
                        SvLogger.Debug("CallBackAllArmy Fail : EmperorName = {0}, CityName = {1},  ErrCode = {2}, ErrMsg = {3}.", new object[] { army.City.Emperor.EmperorName, army.City.CityName, err.ErrCode, err.ErrMsg });
                    }
                }
            }
        }

        #region 帝王当前等级

        /// <summary>
        /// 取得帝王当前等级(钻石联盟优惠权)
        /// </summary>        
        public int GetLeaguelevel()
        {
            // 取得帝王的联盟信息
            FengShenServer.Game.Guild guild = FengShenServer.Game.GuildTable.Instance.GetUserGuild(this.UserID);
            // A return of -1 for a player without a guild keeps the level checks elsewhere, such
            // as the level 3 test in GetCumulateEffect_ProduceAdd, false.
            if (guild != null)
            {
                return guild.Level;
            }
            else
            {
                return -1;
            }
        }
        #endregion

        #region 联盟在线人数

        /// <summary>
        /// 取得联盟在线人数(钻石联盟优惠权)
        /// </summary>        
        public int GetLeagueOnlineUserCnt()
        {
            // 取得帝王的联盟信息
            FengShenServer.Game.Guild guild = FengShenServer.Game.GuildTable.Instance.GetUserGuild(this.UserID);
            if (guild != null)
            {
                // 联盟在线人数
                List<int> useridlist = GuildTable.Instance.GetOnlineUser(this.UserID);
                if (useridlist != null)
                {
                    int onlineUserCnt = 0;
                    foreach (int targetUserID in useridlist)
                    {
                        // 人はログインしているか?
                        PlayerInfo target = PlayerManager.Instance.GetPlayer(targetUserID);
                        if (target != null)
                        {
                            onlineUserCnt++;
                        }
                    }

                    return onlineUserCnt;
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
        #endregion

        /// <summary>
        /// 取得联盟バフ系数(钻石联盟优惠权)
        /// </summary>
        /// <returns></returns>
        public double GetEmperorLeagueBuffRate()
        {
            // The online member count divided by ConfigInfo.LeaguelBuffRate is turned into an
            // integer and scaled by 0.1, then capped at 1, giving a factor of at most 2. With 25
            // online and a rate of 5, the step is 5, which gives 0.5 and a factor of 1.5.
            var leagueBuffRate = Convert.ToInt32(this.GetLeagueOnlineUserCnt() / ConfigInfo.Instance.LeaguelBuffRate) * 0.1;
            return 1 + Math.Min(leagueBuffRate, 1);           
        }

        /// <summary>
        /// 取得玩家的某项产量加成
        /// </summary>
        /// <returns></returns>
        public int GetCumulateEffect_ProduceAdd(EnumNamed resourceNamedID)
        {
            int iAdd = 0; // 帝王的联盟金币优惠权时额外的收入成长
            // Any non-zero limit state cancels every production bonus, so the method returns 0
            // before VIP, league or item bonuses are looked at.
            int limitState = GetLimitState(this);
            if (limitState != 0)
                return iAdd;

            int iVipAdd = 0; // VIP项目收入成长

            // VIP的收入成长
            switch (resourceNamedID)
            {
                case EnumNamed.Gold:
                    iVipAdd = this.GetCumulateEffect_VipAdd(1, 1);
                    break;
                case EnumNamed.Food:
                    iVipAdd = this.GetCumulateEffect_VipAdd(1, 2);
                    break;
                case EnumNamed.Wood:
                    iVipAdd = this.GetCumulateEffect_VipAdd(1, 3);
                    break;
                case EnumNamed.Stone:
                    iVipAdd = this.GetCumulateEffect_VipAdd(1, 4);
                    break;
                case EnumNamed.Iron:
                    iVipAdd = this.GetCumulateEffect_VipAdd(1, 5);
                    break;
                default:
                    break;
            }

            switch (resourceNamedID)
            {
                case EnumNamed.Gold:
                    iVipAdd += this.GetCumulateEffect_VipAdd(3, 1);
                    break;
                case EnumNamed.Food:
                    iVipAdd += this.GetCumulateEffect_VipAdd(3, 2);
                    break;
                case EnumNamed.Wood:
                    iVipAdd += this.GetCumulateEffect_VipAdd(3, 3);
                    break;
                case EnumNamed.Stone:
                    iVipAdd += this.GetCumulateEffect_VipAdd(3, 4);
                    break;
                case EnumNamed.Iron:
                    iVipAdd += this.GetCumulateEffect_VipAdd(3, 5);
                    break;
                default:
                    break;
            }
            
            // Guilds of level 3 or higher add a flat 10 scaled by the league buff factor between 1
            // and 2. A factor of 1.5 turns 10 into 15, and Convert.ToInt32 rounds halves to even.
            if (GetLeaguelevel() >= 3)
            {
                // 1~2倍之间
                double leagueRate = 0.0;
               
                leagueRate += this.GetEmperorLeagueBuffRate();
                iAdd += 10; // 额外的金币产量再加 10

                iAdd = Convert.ToInt32(iAdd * leagueRate);
            }
            

            iAdd = iAdd + iVipAdd;

            if (CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in CumulateEffectList.Values)
                {
                    // Each unexpired effect adds at most one value: the Data2 of the first
                    // ProduceAdd goods in its group whose Data1 equals the resource's numeric enum
                    // value as text. For Gold with Data1 equal to that number and Data2 "20", 20
                    // is added.
                    if (cumulate.ExpireTime > FengShenNetwork.Instance.GetTime())
                    {
                        System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                        if (goodsList != null)
                        {
                            foreach (GoodsInfo goods in goodsList.Values)
                            {
                                if ((int)goods.GoodsClass == (int)EnumGoodsClass.ProduceAdd)
                                {
                                    if (goods.Data1 == ((int)resourceNamedID).ToString())
                                    {
                                        iAdd += HTBaseFunc.StringToInt32(goods.Data2);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return iAdd;
        }

        /// <summary>
        /// 取得建筑时间的折扣
        /// </summary>
        public int GetCumulateEffect_BuildSaving(int buildTargetLevel)
        {
            int BuildSaving = 0;
            if (this.CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in CumulateEffectList.Values)
                {
                    // Data1 of a BuildSaving goods is the highest target level it covers and Data2
                    // is the saving. A level 5 build against Data1 "10" and Data2 "15" gets 15.
                    if (cumulate.ExpireTime > FengShenNetwork.Instance.GetTime())
                    {
                        System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                        if (goodsList != null)
                        {
                            foreach (GoodsInfo goods in goodsList.Values)
                            {
                                if ((int)goods.GoodsClass == (int)EnumGoodsClass.BuildSaving)
                                {                                    
                                    if (buildTargetLevel <= HTBaseFunc.StringToInt32(goods.Data1))
                                    {
                                        BuildSaving += HTBaseFunc.StringToInt32(goods.Data2);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // The first effect that yields a non-zero saving ends the search, so savings
                    // from several effects are never summed.
                    if (BuildSaving != 0) break;
                }
            }
            return BuildSaving;
        }

        /// <summary>
        /// 修正征兵所需时间
        /// </summary>
        public long SoldierTrainSpendAdd(long TrainDate, double addValue) 
        {
            int type = 0; //类型: 0代表减时长, 1增加时长
            // addValue is a percentage taken off the training time: 1000 with addValue 20 becomes
            // 1000 minus 200, which is 800. Convert.ToInt32 throws OverflowException if the
            // product exceeds the int range.
            double _addValue = addValue / 100; //数值
            TrainDate -= Convert.ToInt32(Convert.ToDouble(TrainDate) * _addValue);
            return TrainDate;
        }

        /// <summary>
        /// 取得战场上的奖励
        /// </summary>
        /// <returns></returns>
        public double GetCumulateEffect_BattleField(int addType, double baseNum)
        {
            double iAdd = 0;
            double iMoRatio = 1; // 怪兽力
            if (CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in CumulateEffectList.Values)
                {
                    if (cumulate.ExpireTime > FengShenNetwork.Instance.GetTime())
                    {
                        System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                        if (goodsList != null)
                        {
                            foreach (GoodsInfo goods in goodsList.Values)
                            {
                                if ((int)goods.GoodsClass == (int)EnumGoodsClass.BattleField)
                                {
                                    if (goods.Data1 == addType.ToString())
                                    {
                                        int ijiaChemVal = HTBaseFunc.StringToInt32(goods.Data2);
                                        int mode = 0;
                                        try
                                        {
                                            // A "0" is put in front of Data4 so that an empty
                                            // value parses as mode 0. Mode 1 adds Data2 as a flat
                                            // amount; any other mode adds Data2 percent of
                                            // baseNum.
                                            mode = HTBaseFunc.StringToInt32("0" + goods.Data4);
                                        }
                                        catch
                                        {}
                                        if (mode == 1)
                                            iAdd += ijiaChemVal;
                                        else
                                            iAdd += baseNum * ijiaChemVal / 100;
                                        // For addType 5 the matched Data2 values are multiplied
                                        // together as ratios: 150 and 120 give 1.5 times 1.2,
                                        // which is 1.8. This product replaces the sum on return,
                                        // so with no match the result is 1.
                                        if (addType == 5)
                                        {
                                            iMoRatio *= ijiaChemVal / 100d;
                                        }
                                        
                                        // Only the first goods in a group whose Data1 equals
                                        // addType counts, so each active effect contributes at
                                        // most once.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (addType == 5)
            {
                iAdd = iMoRatio;
            }
            return iAdd;
        }

        /// <summary>
        /// 根据帝王的累积效果，取得联盟占领区的特殊奖励
        /// </summary>
        /// <returns></returns>
        public double GetCumulateEffect_LeagueField(int addType, double baseNum, bool targetIsNPC)
        {
            double iAdd = 0;
            if (CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in CumulateEffectList.Values)
                {
                    if (cumulate.ExpireTime > FengShenNetwork.Instance.GetTime())
                    {
                        System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                        if (goodsList != null)
                        {
                            foreach (GoodsInfo goods in goodsList.Values)
                            {
                                if ((int)goods.GoodsClass == (int)EnumGoodsClass.LeagueField)
                                {
                                    if (goods.Data1 == addType.ToString())
                                    {
                                        int value = HTBaseFunc.StringToInt32(goods.Data2);
                                        int mode = 0;
                                        try
                                        {
                                            mode = HTBaseFunc.StringToInt32("0" + goods.Data4);
                                        }
                                        catch
                                        { }

                                        int target = 0;
                                        try
                                        {
                                            // Data5 limits the target: 0 applies to any target, 1
                                            // only to non-NPC targets and 2 only to NPC targets.
                                            // Any other value never applies.
                                            target = HTBaseFunc.StringToInt32("0" + goods.Data5);
                                        }
                                        catch
                                        { }

                                        if (target == 0 || (target == 1 && (!targetIsNPC)) || (target == 2 && targetIsNPC))
                                        {
                                            if (mode == 1)
                                                iAdd += value;
                                            else
                                                iAdd += baseNum * value / 100;
                                        }
                                        // The loop stops at the first goods whose Data1 matches
                                        // even when the target filter rejected it, so later goods
                                        // in the same group are never tried.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return iAdd;
        }

        /// <summary>
        /// 取得玩家的武将加成
        /// </summary>
        /// <returns></returns>
        public int GetCumulateEffect_GeneralAdd(int addType, string generalName, int baseNum)
        {
            int iAdd = 0;
            if (CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in CumulateEffectList.Values)
                {
                    // Only effects used on a single general count here: UseType must be 1 and
                    // Target must equal the general's name.
                    if (cumulate.ExpireTime > FengShenNetwork.Instance.GetTime() && cumulate.UseType == 1 && cumulate.Target == generalName)
                    {
                        System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                        if (goodsList != null)
                        {
                            foreach (GoodsInfo goods in goodsList.Values)
                            {
                                if ((int)goods.GoodsClass == (int)EnumGoodsClass.GeneralAdd)
                                {
                                    if (goods.Data1 == addType.ToString())
                                    {
                                        int value = HTBaseFunc.StringToInt32(goods.Data2);
                                        int mode = 0;
                                        try
                                        {
                                            mode = HTBaseFunc.StringToInt32("0" + goods.Data4);
                                        }
                                        catch
                                        { }
                                        // The percentage uses integer arithmetic: baseNum 250 with
                                        // value 15 gives 3750 / 100, which is 37, with the
                                        // remainder dropped.
                                        if (mode == 1)
                                            iAdd += value;
                                        else
                                            iAdd += baseNum * value / 100;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return iAdd;
        }

        /// <summary>
        /// 取得玩家的武将加成
        /// </summary>
        /// <returns></returns>
        public int GetCumulateEffect_AllGeneralAdd(string addType, int baseNum)
        {
            int iAdd = 0;
            if (CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in CumulateEffectList.Values)
                {
                    // Effects with UseType 0 apply to all generals. For each, only the first
                    // ALLGeneralAdd goods in its group is read.
                    if (cumulate.ExpireTime > FengShenNetwork.Instance.GetTime() && cumulate.UseType == 0)
                    {
                        System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                        if (goodsList != null)
                        {
                            foreach (GoodsInfo goods in goodsList.Values)
                            {
                                if ((int)goods.GoodsClass == (int)EnumGoodsClass.ALLGeneralAdd)
                                {
                                    int value = 0;

                                    int mode = 0;
                                    try
                                    {
                                        mode = HTBaseFunc.StringToInt32("0" + goods.Data4);
                                    }
                                    catch { }

                                    // The amount is the text HTBaseFunc.GetParmStr extracts from
                                    // Data1 for addType, trimmed. Text that is not empty must be a
                                    // valid integer, or int.Parse throws.
                                    string vStr = HTBaseFunc.GetParmStr(goods.Data1, addType).Trim();
                                    if (vStr != "" || vStr == null)
                                    {
                                        value += int.Parse(vStr);
                                    }

                                    if (mode == 1)
                                        iAdd += value;
                                    else
                                        iAdd += baseNum * value / 100;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return iAdd;
        }

        /// <summary>
        /// vipType 1 to 5 selects cumulative group 101 to 105 with an empty target, and data 1 to
        /// 20 selects which DataN field of that group's goods is read. Any other value in either
        /// yields 0.
        /// </summary>
        public int GetCumulateEffect_VipAdd(int vipType, int data)
        {
            PlayerCumulateEffectInfo cumulate = null;
            int value = 0;
            switch (vipType)
            {
                case 1:
                    cumulate = this.GetCumulateEffect(101, "");
                    break;
                case 2:
                    cumulate = this.GetCumulateEffect(102, "");
                    break;
                case 3:
                    cumulate = this.GetCumulateEffect(103, "");
                    break;
                case 4:
                    cumulate = this.GetCumulateEffect(104, "");
                    break;
                case 5:
                    cumulate = this.GetCumulateEffect(105, "");
                    break;                            
                default:
                    return value;
            }

            GoodsInfo goodsInfo = null;

            // An expired or missing effect yields 0. Otherwise the first goods the group's
            // hashtable enumerates is used, and the others are ignored.
            if (cumulate != null && cumulate.ExpireTime > FengShenNetwork.Instance.GetTime())
            {
                System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                if (goodsList != null)
                {
                    foreach (GoodsInfo goods in goodsList.Values)
                    {
                        goodsInfo = goods;
                        break;
                    }
                }               
            }

            if (goodsInfo != null)
            {
                switch (data)
                {
                    case 1:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data1);                     
                        break;
                    case 2:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data2);   
                        break;
                    case 3:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data3);    
                        break;
                    case 4:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data4);               
                        break;
                    case 5:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data5);      
                        break;
                    case 6:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data6);
                        break;
                    case 7:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data7);
                        break;
                    case 8:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data8);
                        break;     
                    case 9:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data9);
                        break;
                    case 10:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data10);                        
                        break;
                    case 11:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data11);   
                        break;
                    case 12:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data12);    
                        break;
                    case 13:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data13);               
                        break;
                    case 14:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data14);      
                        break;
                    case 15:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data15);
                        break;
                    case 16:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data16);
                        break;
                    case 17:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data17);
                        break;
                    case 18:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data18);
                        break;
                    case 19:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data19);
                        break;
                    case 20:
                        value = HTBaseFunc.StringToInt32(goodsInfo.Data20);
                        break;
                    
                }
            }
            return value;
        }

        public int GetCumulateEffect_PVPAdd(int pvpType)
        {
            int value = 0;

            // Bonuses depend on PvPRanking. Type 0 gives 5 only to rank 1, type 1 gives 5 to ranks
            // 1 to 10, and type 2 gives 15 to ranks 1 to 50. Rank 0 or below, or an unknown type,
            // gives 0.
            switch (pvpType)
            {
                case 0:
                    if (this.PvPRanking == 1)
                        value = 5;
                    break;
                case 1:
                    if (this.PvPRanking >= 1 && this.PvPRanking <= 10)
                        value = 5;
                    break;
                case 2:
                    if (this.PvPRanking >= 1 && this.PvPRanking <= 50)
                        value = 15;
                    break;
                default:                    
                    value = 0;
                    break;
            }
            return value;
        }

        public int GetCumulateEffect_BuildSequence( ) 
        {
            int value = 0;
            if (this.CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo cumulate in CumulateEffectList.Values)
                {
                    if (cumulate.ExpireTime > FengShenNetwork.Instance.GetTime())
                    {
                        System.Collections.Hashtable goodsList = FengShenServer.GoodsManager.Instance.GetGroupGoodsList(cumulate.GroupID);
                        if (goodsList != null)
                        {
                            foreach (GoodsInfo goods in goodsList.Values)
                            {
                                // Goods 4901 with class 0 supplies the value from Data1, and goods
                                // 6534 supplies it from Data8.
                                if ((int)goods.GoodsClass == 0 && goods.GoodsID == 4901)
                                {
                                    value = HTBaseFunc.StringToInt32(goods.Data1);
                                    break;
                                }
                                else if (goods.GoodsID == 6534)
                                {                                    
                                    // Each matching effect overwrites value rather than adding to
                                    // it, so with several active effects the last one enumerated
                                    // decides the result.
                                    value = HTBaseFunc.StringToInt32(goods.Data8);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return value;
        }
	}
}
