/*
 * Loads technology definitions from a config DataSet into one Hashtable keyed by EnumNamed and
 * serves them through one shared instance. Init reads table 0 for base rows, table 1 for each
 * technology's levels, table 2 for each level's requirements in five categories, and table 3 for
 * per-level additions. Rows are joined on NamedID and Level with DataView filters. A duplicate
 * NamedID ends Init with false, and technologies loaded before it stay registered.
 */
using System;
using System.Collections;
using ServerUtility;
using System.Data;

namespace FengShenServer
{
	/// <summary>
	/// TechnologyInfoManager 的摘要説明。
	/// </summary>
	public class TechnologyInfoManager
	{
		#region public static TechnologyInfoManager Instance

		/// <summary>
		/// TechnologyInfoManager實例
		/// </summary>
		public static TechnologyInfoManager Instance
		{
			get
			{
				return _instance;
			}
		}

		#endregion

		//儲存內容
		#region private Hashtable _technologyList

		private Hashtable _technologyList = new Hashtable();

		#endregion


		#region public bool Init()

		/// <summary>
		/// TechnologyInfoManager的初始化
		/// 因為有使用Config資料庫，需在啟動時載入
		/// </summary>
		/// <param name="ds">要讀取的DataSet</param>
		/// <returns>是否順利讀取完資料</returns>
		public bool Init(DataSet ds)
		{
			if(ds != null)
			{
				// A non-null DataSet must hold at least four tables, because Tables[0] to
				// Tables[3] are indexed directly.
				DataTable dt = ds.Tables[0];
                Console.Write("{0} [1]DEBUG  - LoadTechnologyInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(FengShenNetwork.GetTimeType.DateTime).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
				//先讀取技術基本資料
				for(int i=0; i<dt.Rows.Count; i++)
				{
                    // Moving the cursor back to column 0 lets each "current/total" count overwrite
                    // the previous one on the same console line.
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadTechnologyInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(FengShenNetwork.GetTimeType.DateTime).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
					TechnologyInfo technologyInfo = new TechnologyInfo();
					technologyInfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dt.Rows[i]["NamedID"]);
					technologyInfo.TechnologyName = HTBaseFunc.NullToStr(dt.Rows[i]["TechnologyName"]);
					technologyInfo.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]);

					//如果未能順利加入，回傳失敗
					if(!AddItem(technologyInfo))
					{
						// AddItem returns false only when the NamedID is already registered, so
						// this means two base rows share one NamedID.
						SvLogger.Error("TechnologyInfoManager Init Fail : Info define error, NamedID = {0}.", technologyInfo.NamedID);
						return false;
					}

					//讀取等級細節
					DataView detailData = new DataView(ds.Tables[1], String.Concat("NamedID=",((int)technologyInfo.NamedID).ToString()), "", DataViewRowState.CurrentRows);
					for(int j = 0; j < detailData.Count; j++)
					{
						TechnologyLevelInfo technologyLevel = new TechnologyLevelInfo();
						
						technologyLevel.Level = HTBaseFunc.NullToInt(detailData[j]["Level"]);
						technologyLevel.Describe = HTBaseFunc.NullToStr(detailData[j]["Describe"]);

						// The time is kept as four separate day, hour, minute and second values,
						// as read from the columns.
						technologyLevel.BuildSpend = new TimeSpendInfo();
						technologyLevel.BuildSpend.Day = HTBaseFunc.NullToInt(detailData[j]["BuildSpendDay"]);
						technologyLevel.BuildSpend.Hour = HTBaseFunc.NullToInt(detailData[j]["BuildSpendHour"]);
						technologyLevel.BuildSpend.Minute = HTBaseFunc.NullToInt(detailData[j]["BuildSpendMinute"]);
						technologyLevel.BuildSpend.Second = HTBaseFunc.NullToInt(detailData[j]["BuildSpendSecond"]);

						//加到指定的技術裡去
						technologyInfo.AddTechnologyLevel(technologyLevel);

						//讀條件清單
						//內政名條件
						DataView requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.TechnologyRequireType.Properity.ToString() + 
							" and Level=" + technologyLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)technologyInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						// The categories use ConstParameter.TechnologyRequireType, not the
						// building enum. For NamedID 7 at Level 2, the filter is that category's
						// value followed by " and Level=2 and NamedID=7".
						for(int k = 0; k < requireDataView.Count; k++)
						{
							ProperityRequireInfo info = new ProperityRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							technologyLevel.AddProperityRequire(info);
						}

						//建築要求
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.TechnologyRequireType.Build.ToString() + 
							" and Level=" + technologyLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)technologyInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						// Building requirements store RequireValue as a required level, not as a
						// count.
						for(int k = 0; k < requireDataView.Count; k++)
						{
							BuildRequireInfo info = new BuildRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireLevel = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							technologyLevel.AddBuildRequire(info);
						}

						//資源要求
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.TechnologyRequireType.Resource.ToString() + 
							" and Level=" + technologyLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)technologyInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							ResourceRequireInfo info = new ResourceRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							technologyLevel.AddResourceRequire(info);
						}

						//技術條件
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.TechnologyRequireType.Technology.ToString() + 
							" and Level=" + technologyLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)technologyInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							TechnologyRequireInfo info = new TechnologyRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireLevel = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							technologyLevel.AddTechnologyRequire(info);
						}

						//寶物條件
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.TechnologyRequireType.Cimelia.ToString() + 
							" and Level=" + technologyLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)technologyInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							CimeliaRequireInfo info = new CimeliaRequireInfo();
							// RequireNamedID is kept as a plain int here, with no EnumNamed cast.
							info.CimeliaID = HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							technologyLevel.AddCimeliaRequire(info);
						}

						//等級增加讀取
						requireDataView = new DataView(ds.Tables[3], "Level=" + technologyLevel.Level.ToString() + " and NamedID=" + ((int)technologyInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						// Table 3 rows are matched on Level and NamedID only, without RequireType.
						// For example, Level 2 of NamedID 7 takes every table 3 row with Level=2
						// and NamedID=7, and each row becomes one TechnologyLevelAddInfo.
						for(int k = 0; k < requireDataView.Count; k++)
						{
							TechnologyLevelAddInfo info = new TechnologyLevelAddInfo();
							info.TargetNamedID = HTBaseFunc.NullToInt(requireDataView[k]["TargetNamedID"]);
							info.AddNum = HTBaseFunc.NullToInt(requireDataView[k]["AddNum"]);
							technologyLevel.AddLevelAdd(info);
						}
					}
				}
                // Shows total/total once, then blanks the line and returns the cursor to column 0
                // so later output starts on a clean line.
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadTechnologyInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(FengShenNetwork.GetTimeType.DateTime).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
				return true;
			}
			else
			{
				// Reached only when ds is null. An empty non-null DataSet throws at Tables[0]
				// instead.
				SvLogger.Error("TechnologyInfoManager Init Fail : Cannot init with empty dataset.");
				return false;
			}
		}

		#endregion

		//添加項目
		#region public bool AddItem(...)
		/// <summary>
		/// 添加項目
		/// </summary>
		/// <param name="iNamedID">NamedID</param>
		/// <param name="techName">技術名稱</param>
		/// <param name="describe">描述</param>
		/// <returns>是否成功加入</returns>
		public bool AddItem(int iNamedID, String techName, String describe)
		{
			// The int is cast first because keys are boxed EnumNamed values, and a boxed int key
			// would never match them.
			EnumNamed eNamedID = (EnumNamed)iNamedID;
			if(_technologyList.Contains(eNamedID))
				return false;

			TechnologyInfo technologyItem = new TechnologyInfo();
			technologyItem.NamedID = eNamedID;
			technologyItem.TechnologyName = techName;
			technologyItem.Describe = describe;
			// Items made by this overload start with an empty level list and get no levels from
			// any table.
			technologyItem.TechnologyLevelList = new Hashtable();
			_technologyList.Add(technologyItem.NamedID, technologyItem);

			return true;
		}

		/// <summary>
		/// 添加項目
		/// </summary>
		/// <param name="technologyItem">要添加的項目</param>
		/// <returns>是否成功加入</returns>
		public bool AddItem(TechnologyInfo technologyItem)
		{
			if(_technologyList.Contains(technologyItem.NamedID))
				return false;

			// The given object itself is stored, so the caller's later changes to it are visible
			// through GetTechnology.
			_technologyList.Add(technologyItem.NamedID, technologyItem);

			return true;
		}
		#endregion

		//取得項目
		#region public TechnologyInfo GetTechnology(...)
		/// <summary>
		/// 取得技術
		/// </summary>
		/// <param name="iNamedID">NamedID</param>
		/// <returns>技術</returns>
		/// 
		public TechnologyInfo GetTechnology(int iNamedID)
		{
			return GetTechnology((EnumNamed)iNamedID);
		}

		/// <summary>
		/// 取得技術
		/// </summary>
		/// <param name="eNamedID">NamedID</param>
		/// <returns>技術</returns>
		/// 
		public TechnologyInfo GetTechnology(EnumNamed eNamedID)
		{
			// An unknown NamedID returns null instead of throwing.
			if(_technologyList.Contains(eNamedID))
				return (TechnologyInfo)_technologyList[eNamedID];
			else
				return null;
		}
		#endregion

		//取得儲存內容
		#region public Hashtable GetTechnologyList()
		/// <summary>
		/// 取得技術清單
		/// </summary>
		/// <returns>技術清單</returns>
		public Hashtable GetTechnologyList()
		{
			// This is the internal Hashtable, not a copy, so changes through it alter what the
			// manager serves.
			return _technologyList;
		}

		#endregion

		public TechnologyInfoManager()
		{
		}

		/// <summary>
		/// Built by the static initializer and never reassigned, so every Instance read returns
		/// this one object.
		/// </summary>
		private static TechnologyInfoManager _instance = new TechnologyInfoManager();
	}

}
