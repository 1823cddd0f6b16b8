/*
 * Loads building definitions from a config DataSet into two in-memory tables, one for resource
 * buildings and one for manage buildings, and serves them by EnumNamed key through one shared
 * instance. Init has to run at startup before any lookup. It reads the base rows, then each
 * building's level rows, then each level's requirement rows, joining them with DataView filters on
 * NamedID and Level. Tables 0 to 2 feed the resource list and tables 3 to 5 feed the manage list,
 * and both groups have the same three-table shape. A duplicate NamedID stops Init with false, and
 * entries added before that point stay in the lists.
 */
using System;
using System.Collections;
using ServerUtility;
using System.Data;


namespace FengShenServer
{
	/// <summary>
	/// BuildItemInfoManager 的摘要説明。
	/// </summary>
	public class BuildItemInfoManager
	{
		//實例
		#region public static BuildItemInfoManager Instance

		/// <summary>
		/// BuildItemInfoManager實例
		/// </summary>
		public static BuildItemInfoManager Instance
		{
			// Returns the object created by the static initializer of _instance, so every caller
			// shares the same two lists; no locking is done here.
			get
			{
				return _instance;
			}
		}

		#endregion

		//儲存內容
		#region private Hashtable _resourceBuildList, _manageBuildList

		private Hashtable _resourceBuildList = new Hashtable();
		/// <summary>
		/// Both Hashtables are keyed by the boxed EnumNamed value and hold BuildItemInfo objects.
		/// _resourceBuildList is filled from tables 0 to 2 and _manageBuildList from tables 3 to 5.
		/// </summary>
		private Hashtable _manageBuildList = new Hashtable();

		#endregion

		//建構與初始化
		#region public BuildItemInfoManager()

		/// <summary>
		/// BuildItemInfoManager的建構式
		/// </summary>
		public BuildItemInfoManager()
		{
		}

		/// <summary>
		/// BuildItemInfoManager的初始化
		/// 因為有使用Config資料庫，需在啟動時載入
		/// </summary>
		/// <param name="ds">要讀取的DataSet</param>
		/// <returns>是否順利讀取完資料</returns>
		public bool Init(DataSet ds)
		{
			// A null DataSet goes to the else branch, which logs and returns false. A non-null
			// DataSet must hold at least six tables in this order, because Tables[0] to Tables[5]
			// are indexed directly.
			if(ds != null)
			{
				// Each row of table 0 is one resource building. Its NamedID is the join key into
				// the level rows of table 1 and the requirement rows of table 2.
				DataTable dt = ds.Tables[0];
				//先讀取建築基本資料
				for(int i=0; i<dt.Rows.Count; i++)
				{
					BuildItemInfo buildItemInfo = new BuildItemInfo();
					// Casting the int to EnumNamed accepts any value, even one the enum does not
					// declare, so unknown IDs are stored rather than rejected.
					buildItemInfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dt.Rows[i]["NamedID"]);
					buildItemInfo.BuildName = HTBaseFunc.NullToStr(dt.Rows[i]["BuildName"]);
					buildItemInfo.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]);
					buildItemInfo.BuildLimit = HTBaseFunc.NullToInt(dt.Rows[i]["BuildLimit"]);

					//如果未能順利加入，回傳失敗
					if(!AddResourceBuild(buildItemInfo))
					{
						// AddResourceBuild returns false only when the NamedID is already in the
						// list, so this path means two base rows share one NamedID. Init returns
						// at once, and buildings loaded before this row stay registered.
						SvLogger.Error("BuildItemInfoManager Init Fail : Info define error, NamedID = {0}.", buildItemInfo.NamedID);
						return false;
					}

					//讀取等級細節
					DataView detailData = new DataView(ds.Tables[1], String.Concat("NamedID=",((int)buildItemInfo.NamedID).ToString()), "", DataViewRowState.CurrentRows);
					// A building with no matching level rows is still kept, just with no levels
					// attached.
					for(int j = 0; j < detailData.Count; j++)
					{
						ResourceBuildLevelInfo buildLevel = new ResourceBuildLevelInfo();
						
						buildLevel.Level = HTBaseFunc.NullToInt(detailData[j]["Level"]);
						buildLevel.Describe = HTBaseFunc.NullToStr(detailData[j]["Describe"]);
						buildLevel.NeedPopulation = HTBaseFunc.NullToInt(detailData[j]["NeedPopulation"]);

						// The build time is read from four separate day, hour, minute and second
						// columns. They are not combined into one duration here.
						buildLevel.BuildSpend = new TimeSpendInfo();
						buildLevel.BuildSpend.Day = HTBaseFunc.NullToInt(detailData[j]["BuildSpendDay"]);
						buildLevel.BuildSpend.Hour = HTBaseFunc.NullToInt(detailData[j]["BuildSpendHour"]);
						buildLevel.BuildSpend.Minute = HTBaseFunc.NullToInt(detailData[j]["BuildSpendMinute"]);
						buildLevel.BuildSpend.Second = HTBaseFunc.NullToInt(detailData[j]["BuildSpendSecond"]);

						buildLevel.Output = HTBaseFunc.NullToInt(detailData[j]["Output"]);
						buildLevel.UpperLimit = HTBaseFunc.NullToInt(detailData[j]["UpperLimit"]);

						//加到指定的建築裡去
						buildItemInfo.AddResourceBuildLevel(buildLevel);

						//讀條件清單
						//內政名條件
						DataView requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.BuildRequireType.Properity.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						// Requirement rows are filtered on three columns at once: for NamedID 12
						// at Level 3, the filter is the category's RequireType value followed by "
						// and Level=3 and NamedID=12". The same pattern repeats below for the
						// other four categories, each with its own RequireType.
						for(int k = 0; k < requireDataView.Count; k++)
						{
							ProperityRequireInfo info = new ProperityRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddProperityRequire(info);
						}

						//建築要求
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.BuildRequireType.MainBuild.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						// In this category RequireValue is stored as a required level
						// (RequireLevel). In the Properity and Resource categories the same column
						// is stored as RequireNum.
						for(int k = 0; k < requireDataView.Count; k++)
						{
							BuildRequireInfo info = new BuildRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireLevel = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddBuildRequire(info);
						}

						//資源要求
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.BuildRequireType.Resource.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							ResourceRequireInfo info = new ResourceRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddResourceRequire(info);
						}

						//技術條件
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.BuildRequireType.Technology.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							TechnologyRequireInfo info = new TechnologyRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireLevel = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddTechnologyRequire(info);
						}

						//寶物條件
						requireDataView = new DataView(ds.Tables[2], "RequireType=" + 
							ConstParameter.BuildRequireType.Cimelia.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							CimeliaRequireInfo info = new CimeliaRequireInfo();
							// Unlike the other categories, this requirement keeps RequireNamedID
							// as a plain int in CimeliaID, without the EnumNamed cast.
							info.CimeliaID = HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddCimeliaRequire(info);
						}
					}
				}

                // The manage-building pass mirrors the resource pass, with base rows in table 3,
                // levels in table 4 and requirements in table 5. It differs in its level type and
                // in reading SupperAmout and SupperNumber instead of Output and UpperLimit.
                dt = ds.Tables[3];
                //讀取經營建築基本資料
                Console.Write("{0} [1]DEBUG  - LoadBuildItemInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(FengShenNetwork.GetTimeType.DateTime).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadBuildItemInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(FengShenNetwork.GetTimeType.DateTime).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
					BuildItemInfo buildItemInfo = new BuildItemInfo();
					buildItemInfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dt.Rows[i]["NamedID"]);
					buildItemInfo.BuildName = HTBaseFunc.NullToStr(dt.Rows[i]["BuildName"]);
					buildItemInfo.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]);
					buildItemInfo.BuildLimit = HTBaseFunc.NullToInt(dt.Rows[i]["BuildLimit"]);

					//如果未能順利加入，回傳失敗
					if(!AddManageBuild(buildItemInfo))
					{
						// As in the resource pass, a duplicate NamedID within table 3 ends Init
						// with false. Only _manageBuildList is checked, so the same NamedID may
						// appear in both lists.
						SvLogger.Error("BuildItemInfoManager Init Fail : Info define error, NamedID = {0}.", buildItemInfo.NamedID);
						return false;
					}

					//讀取等級細節
					DataView detailData = new DataView(ds.Tables[4], String.Concat("NamedID=",((int)buildItemInfo.NamedID).ToString()), "", DataViewRowState.CurrentRows);
					for(int j = 0; j < detailData.Count; j++)
					{
						ManageBuildLevelInfo buildLevel = new ManageBuildLevelInfo();
						
						buildLevel.Level = HTBaseFunc.NullToInt(detailData[j]["Level"]);
						buildLevel.Describe = HTBaseFunc.NullToStr(detailData[j]["Describe"]);
						buildLevel.NeedPopulation = HTBaseFunc.NullToInt(detailData[j]["NeedPopulation"]);

						buildLevel.BuildSpend = new TimeSpendInfo();
						buildLevel.BuildSpend.Day = HTBaseFunc.NullToInt(detailData[j]["BuildSpendDay"]);
						buildLevel.BuildSpend.Hour = HTBaseFunc.NullToInt(detailData[j]["BuildSpendHour"]);
						buildLevel.BuildSpend.Minute = HTBaseFunc.NullToInt(detailData[j]["BuildSpendMinute"]);
						buildLevel.BuildSpend.Second = HTBaseFunc.NullToInt(detailData[j]["BuildSpendSecond"]);

						// These two columns take the place of Output and UpperLimit that resource
						// levels read at the same step.
						buildLevel.SupperAmout = HTBaseFunc.NullToInt(detailData[j]["SupperAmout"]);
						buildLevel.SupperNumber = HTBaseFunc.NullToInt(detailData[j]["SupperNumber"]);

						//加到指定的建築裡去
						buildItemInfo.AddManageBuildLevel(buildLevel);

						//讀條件清單
						//內政名條件
						DataView requireDataView = new DataView(ds.Tables[5], "RequireType=" + 
							ConstParameter.BuildRequireType.Properity.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							ProperityRequireInfo info = new ProperityRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddProperityRequire(info);
						}

						//建築要求
						requireDataView = new DataView(ds.Tables[5], "RequireType=" + 
							ConstParameter.BuildRequireType.MainBuild.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							BuildRequireInfo info = new BuildRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireLevel = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddBuildRequire(info);
						}

						//資源要求
						requireDataView = new DataView(ds.Tables[5], "RequireType=" + 
							ConstParameter.BuildRequireType.Resource.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							ResourceRequireInfo info = new ResourceRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddResourceRequire(info);
						}

						//技術條件
						requireDataView = new DataView(ds.Tables[5], "RequireType=" + 
							ConstParameter.BuildRequireType.Technology.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							TechnologyRequireInfo info = new TechnologyRequireInfo();
							info.NamedID = (EnumNamed)HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireLevel = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddTechnologyRequire(info);
						}

						//寶物條件
						requireDataView = new DataView(ds.Tables[5], "RequireType=" + 
							ConstParameter.BuildRequireType.Cimelia.ToString() + 
							" and Level=" + buildLevel.Level.ToString() + 
							" and NamedID=" + 
							((int)buildItemInfo.NamedID).ToString(), "", 
							DataViewRowState.CurrentRows);

						for(int k = 0; k < requireDataView.Count; k++)
						{
							CimeliaRequireInfo info = new CimeliaRequireInfo();
							info.CimeliaID = HTBaseFunc.NullToInt(requireDataView[k]["RequireNamedID"]);
							info.RequireNum = HTBaseFunc.NullToInt(requireDataView[k]["RequireValue"]);
							buildLevel.AddCimeliaRequire(info);
						}
					}
				}
                // After the loop the line is written once more as total/total. It is then
                // overwritten with spaces and the cursor is moved back to column 0, so the next
                // console output starts on a blank line.
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadBuildItemInfo...{1}/{2}", FengShenNetwork.Instance.GetTime(FengShenNetwork.GetTimeType.DateTime).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
				return true;
			}
			else
			{
				// Reached only when ds is null. An empty but non-null DataSet takes the branch
				// above and throws when Tables[0] is read.
				SvLogger.Error("BuildItemInfoManager Init Fail : Cannot init with empty dataset.");
				return false;
			}
		}

		#endregion

		//添加項目
		#region public bool AddResourceBuild(...)

		/// <summary>
		/// 添加項目
		/// </summary>
		/// <param name="iNamedID">NamedID</param>
		/// <param name="describe">描述</param>
		/// <param name="buildLimit">建築上限</param>
		/// <returns>是否成功加入</returns>
		public bool AddResourceBuild(int iNamedID, String describe, int buildLimit)
		{
			// The int is cast before the lookup because the keys are boxed EnumNamed values, and a
			// boxed int never equals a boxed enum, so Contains(iNamedID) would miss existing
			// entries.
			EnumNamed eNamedID = (EnumNamed)iNamedID;
			if(_resourceBuildList.Contains(eNamedID))
				return false;

			// Items built by this overload get an empty BuildLevelList and no BuildName. No levels
			// are read from any table here.
			BuildItemInfo buildItem = new BuildItemInfo();
			buildItem.NamedID = eNamedID;
			buildItem.Describe = describe;
			buildItem.BuildLimit = buildLimit;
			buildItem.BuildLevelList = new Hashtable();
			_resourceBuildList.Add(buildItem.NamedID, buildItem);

			return true;
		}

		public bool AddResourceBuild(BuildItemInfo buildItem)
		{
			// Only the key is checked. The passed object itself is stored, so later changes the
			// caller makes to it show through the manager.
			if(_resourceBuildList.Contains(buildItem.NamedID))
				return false;

			_resourceBuildList.Add(buildItem.NamedID, buildItem);

			return true;
		}

		#endregion

		//取得項目
		#region public BuildItemInfo GetResourceBuild(...)
		/// <summary>
		/// 取得建築
		/// </summary>
		/// <param name="iNamedID">NamedID</param>
		/// <returns>建築</returns>
		/// 
		public BuildItemInfo GetResourceBuild(int iNamedID)
		{
			// Forwards to the EnumNamed overload after the cast, for the same key-type reason as
			// in AddResourceBuild.
			return GetResourceBuild((EnumNamed)iNamedID);
		}

		/// <summary>
		/// 取得建築
		/// </summary>
		/// <param name="eNamedID">NamedID</param>
		/// <returns>建築</returns>
		/// 
		public BuildItemInfo GetResourceBuild(EnumNamed eNamedID)
		{
			// An unknown NamedID returns null instead of throwing, so callers must check the
			// result.
			if(_resourceBuildList.Contains(eNamedID))
				return (BuildItemInfo)_resourceBuildList[eNamedID];
			else
				return null;
		}

		#endregion

		//取得儲存內容
		#region public Hashtable GetResourceBuildList()
		/// <summary>
		/// 取得建築清單
		/// </summary>
		/// <returns>建築清單</returns>
		public Hashtable GetResourceBuildList()
		{
			// Returns the internal Hashtable itself, not a copy. Adding or removing through it
			// changes what the manager serves.
			return _resourceBuildList;
		}

		#endregion

		#region public bool AddManageBuild(...)

		/// <summary>
		/// 添加項目
		/// </summary>
		/// <param name="iNamedID">NamedID</param>
		/// <param name="describe">描述</param>
		/// <param name="buildLimit">建築上限</param>
		/// <returns>是否成功加入</returns>
		public bool AddManageBuild(int iNamedID, String describe, int buildLimit)
		{
			// Same steps as the matching AddResourceBuild overload, but checked against and stored
			// in _manageBuildList only.
			EnumNamed eNamedID = (EnumNamed)iNamedID;
			if(_manageBuildList.Contains(eNamedID))
				return false;

			BuildItemInfo buildItem = new BuildItemInfo();
			buildItem.NamedID = eNamedID;
			buildItem.Describe = describe;
			buildItem.BuildLimit = buildLimit;
			buildItem.BuildLevelList = new Hashtable();
			_manageBuildList.Add(buildItem.NamedID, buildItem);

			return true;
		}

		public bool AddManageBuild(BuildItemInfo buildItem)
		{
			// The passed object is stored as is, keyed by its own NamedID.
			if(_manageBuildList.Contains(buildItem.NamedID))
				return false;

			_manageBuildList.Add(buildItem.NamedID, buildItem);

			return true;
		}

		#endregion

		//取得項目
		#region public BuildItemInfo GetManageBuild(...)
		/// <summary>
		/// 取得建築
		/// </summary>
		/// <param name="iNamedID">NamedID</param>
		/// <returns>建築</returns>
		/// 
		public BuildItemInfo GetManageBuild(int iNamedID)
		{
			return GetManageBuild((EnumNamed)iNamedID);
		}

		/// <summary>
		/// 取得建築
		/// </summary>
		/// <param name="eNamedID">NamedID</param>
		/// <returns>建築</returns>
		/// 
		public BuildItemInfo GetManageBuild(EnumNamed eNamedID)
		{
			// Returns null for a NamedID missing from the manage list, even if the same ID exists
			// in the resource list.
			if(_manageBuildList.Contains(eNamedID))
				return (BuildItemInfo)_manageBuildList[eNamedID];
			else
				return null;
		}

		#endregion

		//取得儲存內容
		#region public Hashtable GetManageBuildList()
		/// <summary>
		/// 取得建築清單
		/// </summary>
		/// <returns>建築清單</returns>
		public Hashtable GetManageBuildList()
		{
			// This is the live manage table, not a copy.
			return _manageBuildList;
		}

		#endregion

		/// <summary>
		/// Created by the static field initializer before Instance is first read, and nothing
		/// reassigns it, so Instance does not return null.
		/// </summary>
		private static BuildItemInfoManager _instance = new BuildItemInfoManager();
	}

}
