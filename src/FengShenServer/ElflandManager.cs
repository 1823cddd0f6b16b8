/*
 * Loads map locations called elflands from a three-table DataSet and periodically fills each floor
 * with generals. Init reads the tables in order: elflands first, then floors, then floor generals.
 * Each later pass finds its parent through the ID index, so the order of the passes matters.
 * AddElflandInfo keeps two indexes, one by ID and one by map position. ElflandDeal walks the ID
 * index on each call and puts generals into every floor's HoldedGeneralList. It also records the
 * last replaced general in the shared RevertGeneral object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
	/// <summary>
	/// Accessed through the static Instance; no other constructor call appears here, so all callers
	/// share one set of indexes.
	/// </summary>
	public class ElflandManager
	{
		/// <summary>
		/// Written with the indexer, so a later elfland with the same ID replaces the earlier one
		/// here while both stay in the position index.
		/// </summary>
		private Dictionary<Int32, ElflandInfo> _elflandListById = new Dictionary<Int32, ElflandInfo>();
		/// <summary>
		/// Lookups depend on how MapPosInfo compares as a dictionary key; this index alone decides
		/// whether AddElflandInfo accepts an elfland.
		/// </summary>
		private Dictionary<MapPosInfo, ElflandInfo> _elflandListByPos = new Dictionary<MapPosInfo, ElflandInfo>();
		/// <summary>
		/// Overwritten in place by ElflandDeal for every replacement, so after a tick it describes
		/// only the last general swapped in.
		/// </summary>
		public RevertGeneralInfo RevertGeneral = new RevertGeneralInfo();
		
		private static ElflandManager _instance = new ElflandManager();
		public static ElflandManager Instance
		{
			get
			{
				return _instance;
			}
		}
		
		/// <summary>
		/// Builds the same structure as Init, but attaches floors and generals through nested
		/// DataView filters before the elfland is registered.
		/// </summary>
		public bool Init_old(DataSet ds)
		{
			if (ds != null)
			{
				DataTable dt = ds.Tables[0];
				Console.Write("{0} [1]DEBUG  - LoadElfland...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					// Moving the cursor to column 0 rewrites the progress text on the same console
					// line instead of printing a new one.
					Console.CursorLeft = 0;
					Console.Write("{0} [1]DEBUG  - LoadElfland...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
					ElflandInfo elfland = new ElflandInfo();
					elfland.ElflandID = HTBaseFunc.NullToInt(dt.Rows[i]["ElflandID"]);
					elfland.MapPos = new MapPosInfo();
					elfland.MapPos.X = HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]);
					elfland.MapPos.Y = HTBaseFunc.NullToInt(dt.Rows[i]["PosY"]);
					elfland.ElflandName = HTBaseFunc.NullToStr(dt.Rows[i]["ElflandName"]);
					elfland.ElflandType = HTBaseFunc.NullToStr(dt.Rows[i]["ElflandType"]);
					elfland.ElflandLevel = HTBaseFunc.NullToInt(dt.Rows[i]["ElflandLevel"]);
					elfland.FloorNum = HTBaseFunc.NullToInt(dt.Rows[i]["FloorNum"]);
					elfland.ElflandDescribe = HTBaseFunc.NullToStr(dt.Rows[i]["ElflandDescribe"]);
					// Selects the table-1 rows whose ElflandID matches, so floors never attach to
					// the wrong elfland.
					DataView dv1 = new DataView(ds.Tables[1], "ElflandID=" + elfland.ElflandID.ToString(), "", DataViewRowState.CurrentRows);
					for (int j = 0; j < dv1.Count; j++)
					{
						ElflandFloorInfo floor = new ElflandFloorInfo();
						floor.FloorID = HTBaseFunc.NullToInt(dv1[j]["FloorID"]);
						floor.FloorName = HTBaseFunc.NullToStr(dv1[j]["FloorName"]);
						floor.FloorDescribe = HTBaseFunc.NullToStr(dv1[j]["FloorDescribe"]);
						floor.IsFight = HTBaseFunc.NullToInt(dv1[j]["IsFight"]);
						floor.GeneralMinLevel = HTBaseFunc.NullToInt(dv1[j]["GeneralMinLevel"]);
						floor.GeneralMaxLevel = HTBaseFunc.NullToInt(dv1[j]["GeneralMaxLevel"]);
						floor.GeneralLeadPopulation = HTBaseFunc.NullToInt(dv1[j]["GeneralLeadPopulation"]);
						floor.GeneralMinNum = HTBaseFunc.NullToInt(dv1[j]["GeneralMinNum"]);
						floor.GeneralMaxNum = HTBaseFunc.NullToInt(dv1[j]["GeneralMaxNum"]);
						
						// Filters on both ElflandID and FloorID, because floor IDs are only unique
						// within one elfland.
						DataView dv2 = new DataView(ds.Tables[2], "ElflandID=" + elfland.ElflandID.ToString() + 
							" and FloorID=" + floor.FloorID.ToString(), "", DataViewRowState.CurrentRows);
						for (int k = 0; k < dv2.Count; k++)
						{
							ElflandFloorGeneralInfo floorGeneral = new ElflandFloorGeneralInfo();
							floorGeneral.GeneralName = HTBaseFunc.NullToStr(dv2[k]["GeneralName"]);
							floorGeneral.LeadSoldierID = HTBaseFunc.NullToInt(dv2[k]["LeadSoldierID"]);
							floorGeneral.LeadSoldierNum = HTBaseFunc.NullToInt(dv2[k]["LeadSoldierNum"]);
							
							if (!floor.AddFloorGeneral(floorGeneral))
							{
								SvLogger.Error("ElflandManager Init Fail : Elfland floor general define error"
									+ ", ID = {0}, PosX = {1}, PosY = {2}, FloorID = {3}, General = {4}.", 
									elfland.ElflandID, elfland.MapPos.X, elfland.MapPos.Y, floor.FloorID, floorGeneral.GeneralName);
							}
						}
						
						if (!elfland.AddFloor(floor))
						{
							SvLogger.Error("ElflandManager Init Fail : Elfland floor define error"
								+ ", ID = {0}, PosX = {1}, PosY = {2}, FloorID = {3}.", 
								elfland.ElflandID, elfland.MapPos.X, elfland.MapPos.Y, floor.FloorID);
						}
					}

					// The elfland is added only after all its floors are attached; a rejected
					// elfland drops all that work.
					if (!this.AddElflandInfo(elfland))
					{
						SvLogger.Error("ElflandManager Init Fail : Elfland define error"
							+ ", ID = {0}, PosX = {1}, PosY = {2}.", 
							elfland.ElflandID, elfland.MapPos.X, elfland.MapPos.Y);
					}
				}
				
				Console.CursorLeft = 0;
				Console.Write("{0} [1]DEBUG  - LoadElfland...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
				Console.CursorLeft = 0;
				// Blank padding erases the progress line so the next console output starts on a
				// clean line.
				Console.Write("                                                                               ");
				Console.CursorLeft = 0;
				
				return true;
			}
			else
			{
				SvLogger.Error("ElflandManager Init Fail : Cannot init map with empty dataset.");
				return false;
			}
		}
		
		/// <summary>
		/// Returns true whenever the DataSet is non-null: rejected rows are logged and skipped, not
		/// treated as a failure.
		/// </summary>
		public bool Init(DataSet ds)
		{
			if (ds != null)
			{
				DataTable dt = ds.Tables[0];
				Console.Write("{0} [1]DEBUG  - LoadElfland...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					Console.CursorLeft = 0;
					Console.Write("{0} [1]DEBUG  - LoadElfland...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
					ElflandInfo elfland = new ElflandInfo();
					elfland.ElflandID = HTBaseFunc.NullToInt(dt.Rows[i]["ElflandID"]);
					elfland.MapPos = new MapPosInfo();
					elfland.MapPos.X = HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]);
					elfland.MapPos.Y = HTBaseFunc.NullToInt(dt.Rows[i]["PosY"]);
					elfland.ElflandName = HTBaseFunc.NullToStr(dt.Rows[i]["ElflandName"]);
					elfland.ElflandType = HTBaseFunc.NullToStr(dt.Rows[i]["ElflandType"]);
					elfland.ElflandLevel = HTBaseFunc.NullToInt(dt.Rows[i]["ElflandLevel"]);
					elfland.FloorNum = HTBaseFunc.NullToInt(dt.Rows[i]["FloorNum"]);
					elfland.ElflandDescribe = HTBaseFunc.NullToStr(dt.Rows[i]["ElflandDescribe"]);

					// A duplicate map position is logged and skipped; loading of the remaining
					// rows continues.
					if (!AddElflandInfo(elfland))
					{
						SvLogger.Error("ElflandManager Init Fail : Elfland define error"
							+ ", ID = {0}, PosX = {1}, PosY = {2}.", 
							elfland.ElflandID, elfland.MapPos.X, elfland.MapPos.Y);
					}
				}
				
				Console.CursorLeft = 0;
				Console.Write("{0} [1]DEBUG  - LoadElfland...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
				Console.CursorLeft = 0;
				Console.Write("                                                                               ");
				Console.CursorLeft = 0;


				// Floors are read only after every elfland is registered, because each floor row
				// finds its parent through GetElflandInfo.
				dt = ds.Tables[1];
				Console.Write("{0} [1]DEBUG  - LoadElflandFloor...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					Console.CursorLeft = 0;
					Console.Write("{0} [1]DEBUG  - LoadElflandFloor...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);

					int elflandID = HTBaseFunc.NullToInt(dt.Rows[i]["ElflandID"]);
					// A floor row whose ElflandID matches no registered elfland is skipped without
					// a log entry.
					ElflandInfo elfland = this.GetElflandInfo(elflandID);
					if (elfland != null)
					{
						ElflandFloorInfo floor = new ElflandFloorInfo();
						floor.FloorID = HTBaseFunc.NullToInt(dt.Rows[i]["FloorID"]);
						floor.FloorName = HTBaseFunc.NullToStr(dt.Rows[i]["FloorName"]);
						floor.FloorDescribe = HTBaseFunc.NullToStr(dt.Rows[i]["FloorDescribe"]);
						floor.IsFight = HTBaseFunc.NullToInt(dt.Rows[i]["IsFight"]);
						floor.GeneralMinLevel = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMinLevel"]);
						floor.GeneralMaxLevel = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMaxLevel"]);
						floor.GeneralLeadPopulation = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralLeadPopulation"]);
						floor.GeneralMinNum = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMinNum"]);
						floor.GeneralMaxNum = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralMaxNum"]);

						if (!elfland.AddFloor(floor))
						{
							SvLogger.Error("ElflandManager Init Fail : Elfland floor define error"
								+ ", ID = {0}, PosX = {1}, PosY = {2}, FloorID = {3}.", 
								elfland.ElflandID, elfland.MapPos.X, elfland.MapPos.Y, floor.FloorID);
						}
					}
				}

				Console.CursorLeft = 0;
				Console.Write("{0} [1]DEBUG  - LoadElflandFloor...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
				Console.CursorLeft = 0;
				Console.Write("                                                                               ");
				Console.CursorLeft = 0;
				
				
				// Generals need both the elfland and the floor from the earlier passes; a row
				// missing either parent is skipped silently.
				dt = ds.Tables[2];
				Console.Write("{0} [1]DEBUG  - LoadElflandFloorGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					Console.CursorLeft = 0;
					Console.Write("{0} [1]DEBUG  - LoadElflandFloorGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);

					int elflandID = HTBaseFunc.NullToInt(dt.Rows[i]["ElflandID"]);
					ElflandInfo elfland = this.GetElflandInfo(elflandID);
					if (elfland != null)
					{
						int floorID = HTBaseFunc.NullToInt(dt.Rows[i]["FloorID"]);
						ElflandFloorInfo floor = elfland.GetFloor(floorID);
						if (floor != null)
						{
							ElflandFloorGeneralInfo floorGeneral = new ElflandFloorGeneralInfo();
							floorGeneral.GeneralName = HTBaseFunc.NullToStr(dt.Rows[i]["GeneralName"]);
							floorGeneral.LeadSoldierID = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierID"]);
							floorGeneral.LeadSoldierNum = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierNum"]);
							
							if (!floor.AddFloorGeneral(floorGeneral))
							{
								SvLogger.Error("ElflandManager Init Fail : Elfland floor general define error"
									+ ", ID = {0}, PosX = {1}, PosY = {2}, FloorID = {3}, General = {4}.", 
									elfland.ElflandID, elfland.MapPos.X, elfland.MapPos.Y, floor.FloorID, floorGeneral.GeneralName);
							}
						}
					}
				}
				
				Console.CursorLeft = 0;
				Console.Write("{0} [1]DEBUG  - LoadElflandFloorGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
				Console.CursorLeft = 0;
				Console.Write("                                                                               ");
				Console.CursorLeft = 0;
				
				return true;
			}
			else
			{
				SvLogger.Error("ElflandManager Init Fail : Cannot init map with empty dataset.");
				return false;
			}
		}
		
		/// <summary>
		/// Rejects only duplicate positions; a duplicate ID is accepted and replaces the ID index
		/// entry.
		/// </summary>
		public bool AddElflandInfo(ElflandInfo elfland)
		{
			if (this._elflandListByPos.ContainsKey(elfland.MapPos))
			{
				return false;
			}
			
			this._elflandListByPos.Add(elfland.MapPos, elfland);
			this._elflandListById[elfland.ElflandID] = elfland;
			return true;
		}
		
		/// <summary>
		/// Returns null for unknown IDs, which the Init passes rely on to skip orphan rows.
		/// </summary>
		public ElflandInfo GetElflandInfo(int elflandID)
		{
			if (this._elflandListById.ContainsKey(elflandID))
			{
				return this._elflandListById[elflandID];
			}
			
			return null;
		}
		
		public ElflandInfo GetElflandInfo(MapPosInfo mainPos)
		{
			if (this._elflandListByPos.ContainsKey(mainPos))
			{
				return this._elflandListByPos[mainPos];
			}
			
			return null;
		}

		public bool ExistElfland(MapPosInfo pos)
		{
			return _elflandListByPos.ContainsKey(pos);
		}

		/// <summary>
		/// Builds a fresh RevertGeneralInfo and leaves the shared RevertGeneral untouched.
		/// </summary>
		public RevertGeneralInfo GetRevertInfo(int ElfLandID, int floorID, GeneralInfo general, GeneralInfo revertgeneral)
		{
			RevertGeneralInfo gInfo = new RevertGeneralInfo();
			gInfo.ElflandID = ElfLandID;
			gInfo.FloorID = floorID;
			gInfo._general = general;
			gInfo._revertgeneral = revertgeneral;
			return gInfo;
		}
		
		/// <summary>
		/// Runs two steps per floor: it generates the floor's listed generals on every call, then
		/// spawns random common generals only when the floor holds none.
		/// </summary>
		public void ElflandDeal()
		{
			DateTime curTime = FengShenNetwork.Instance.GetTime(0);
			Random rdm = FengShenNetwork.Instance._rdm;
			foreach (ElflandInfo elfland in this._elflandListById.Values)
			{
				foreach (ElflandFloorInfo floor in elfland.FloorList.Values)
				{
					//重生出唯一还不存活的武将
					if (floor.FloorGeneralList.Count > 0)
					{
						// A null result leaves genName empty, and then no replacement can happen:
						// every generated name ends in the position suffix, so none can equal "".
						GeneralInfo general = GeneralManager.Instance.RefreshOnlyGeneral(floor);
						string genName = "";
						ArrayList al = new ArrayList();
						if (general != null)
						{
							general.Name += "_" + elfland.MapPos.X.ToString() + "_" + elfland.MapPos.Y.ToString();
							general.MapPos = elfland.MapPos;
							general.State = EnumGeneralStatus.Yield;
							
							foreach (string gName in floor.FloorGeneralList.Keys)
							{
								if (!al.Contains(gName))
								{
									al.Add(gName);
								}
							}
							
							// Picks one listed general name at random, which becomes the only
							// candidate for replacement by the refreshed general.
							int dice = FengShenNetwork.Instance._rdm.Next(0, al.Count);
							genName = (string)al[dice] + "_" + elfland.MapPos.X.ToString() + "_" + elfland.MapPos.Y.ToString();
						}
						
						// Every listed general whose FamousGeneralItemInfo exists is regenerated
						// and added on each call, not only when the floor is empty.
						foreach (System.Collections.Generic.KeyValuePair<string, ElflandFloorGeneralInfo> item in floor.FloorGeneralList)
						{
							FamousGeneralItemInfo famousInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(item.Key);
							if (famousInfo != null)
							{
								GeneralInfo onlyGeneral = GeneralManager.Instance.GenFamousGeneralInfo(famousInfo);
								onlyGeneral.Name += "_" + elfland.MapPos.X.ToString() + "_" + elfland.MapPos.Y.ToString();
								onlyGeneral.MapPos = elfland.MapPos;
								onlyGeneral.State = EnumGeneralStatus.Yield;
								//新生成的武将带的兵与重伤的不一样
								onlyGeneral.LeadSoldier = SoldierInfoManager.Instance.GetItem(item.Value.LeadSoldierID);
								if (onlyGeneral.LeadSoldier != null)
								{
									if (item.Value.LeadSoldierNum > 0)
									{
										onlyGeneral.LeadSoldierNum = item.Value.LeadSoldierNum;
									}
									else
									{
										// Without a configured count, the number comes from
										// integer division. For example, Command 250 with
										// Population 100 gives 2 soldiers.
										onlyGeneral.LeadSoldierNum = (onlyGeneral.Command / onlyGeneral.LeadSoldier.Population);
                                    }
								}
								else
								{
									onlyGeneral.LeadSoldierNum = 0;
                                }

								// Only IsFight values 0 and 1 admit a general. On a fight floor,
								// the general also needs a soldier type and a positive count.
								if ((floor.IsFight == 1 && onlyGeneral.LeadSoldier != null && onlyGeneral.LeadSoldierNum > 0) ||
								floor.IsFight == 0)
								floor.HoldedGeneralList.Add(onlyGeneral.Name, onlyGeneral);

								// A match needs the generated name, with its suffix, to equal the
								// chosen list key plus the same suffix.
								if (onlyGeneral.Name == genName && floor.HoldedGeneralList.ContainsKey(genName))
								{
									RevertGeneralInfo rInfo = Instance.RevertGeneral;
									rInfo.ElflandID = elfland.ElflandID;
									rInfo.FloorID = floor.FloorID;
									rInfo._general = floor.HoldedGeneralList[genName];
									rInfo._revertgeneral = general;
									// The refreshed general takes over the held general's
									// position, state and soldier type. Both branches below copy
									// the held soldier count unchanged.
									rInfo._revertgeneral.MapPos = rInfo._general.MapPos;
									rInfo._revertgeneral.State = rInfo._general.State;
									rInfo._revertgeneral.LeadSoldier = rInfo._general.LeadSoldier;
									if (rInfo._revertgeneral.LeadSoldier != null)
									{
									    if (item.Value.LeadSoldierNum > 0)
										{
											rInfo._revertgeneral.LeadSoldierNum = rInfo._general.LeadSoldierNum;
									    }
										else
										{
											rInfo._revertgeneral.LeadSoldierNum = rInfo._general.LeadSoldierNum;
									    }
									}
									else
									{
										rInfo._revertgeneral.LeadSoldierNum = 0;
									}
									// The held general is removed by its own name and the
									// refreshed one is added under its name, which already has the
									// position suffix.
									floor.HoldedGeneralList.Remove(rInfo._general.Name);
									floor.HoldedGeneralList.Add(rInfo._revertgeneral.Name, rInfo._revertgeneral);
									
									SvLogger.Info("OnlyGeneral Elfland MapPos: X={0}, Y={1}. FloorID={2}", 
									               elfland.MapPos.X, elfland.MapPos.Y, floor.FloorID);
								}
							}
						}
					}

					// Common generals are spawned only when nothing is held. This includes a
					// listed-general floor where none passed the admission check above.
					if (floor.HoldedGeneralList.Count == 0)
					{
						int genMinNum = floor.GeneralMinNum;
						int genMaxNum = floor.GeneralMaxNum;

						// Default limits: a maximum of 0 or less becomes 5, and a minimum of 0 or
						// less becomes 1. For example, min 0 and max 0 give 1 to 5 generals.
						if (genMaxNum <= 0)
						{
							genMaxNum = 5;
						}
						
						if (genMinNum <= 0)
						{
							genMinNum = 1;
						}
						else
						{
							// For example, min 8 and max 3 clamp to 3..3, so exactly 3 generals
							// are attempted.
							if (genMinNum > genMaxNum)
							{
								genMinNum = genMaxNum;
							}
						}
						
						// The upper bound of Random.Next is exclusive, so adding 1 makes
						// GeneralMaxNum itself reachable.
						int genNum = rdm.Next(genMinNum, genMaxNum + 1);
						for (int k = 0; k < genNum; k++)
						{
							// A null result is skipped, so a floor can end up with fewer than
							// genNum generals.
							GeneralInfo general = GeneralManager.Instance.RefreshCommonGeneral(floor.GeneralMinLevel, floor.GeneralMaxLevel);
							if (general != null)
							{
								general.MapPos = elfland.MapPos;
								general.State = EnumGeneralStatus.Yield;
								
								general.LeadSoldier = null;
								general.LeadSoldierNum = 0;
								if (floor.IsFight == 1)
								{
									int i = 0;
									// The soldier list is always requested with argument 0. If it
									// is empty, a fight floor gets no soldier, and the general is
									// rejected below.
									ArrayList al = SoldierInfoManager.Instance.GetSoldierList(i);
									if (al != null && al.Count > 0)
									{
										int dice = rdm.Next(0, al.Count);
										SoldierInfo soldierInfo = (SoldierInfo)al[dice];
										int soldierNum = 0;
										// For example, GeneralLeadPopulation 350 with Population
										// 100 gives 3. Command 50 with Population 100 gives 0,
										// which Math.Max raises to 1.
										if (floor.GeneralLeadPopulation <= 0)
										{
											soldierNum = general.Command / soldierInfo.Population;
									    }
										else
										{
											soldierNum = floor.GeneralLeadPopulation / soldierInfo.Population;
									    }
										
										general.LeadSoldier = soldierInfo;
										general.LeadSoldierNum = Math.Max(soldierNum, 1);
									}
								}
								
								if ((floor.IsFight == 1 && general.LeadSoldier != null && general.LeadSoldierNum > 0) ||
								floor.IsFight == 0)
								{
									// Common generals carry no position suffix. A clashing name
									// gets "_k" appended once, and the new name is not checked
									// again.
									if (floor.HoldedGeneralList.ContainsKey(general.Name))
									{
										general.Name += "_" + k.ToString();
									}
									floor.HoldedGeneralList.Add(general.Name, general);
								}
							}
						}
					}
				}
			}
		}
	}
}
