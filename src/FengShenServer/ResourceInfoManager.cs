/*
 * Holds resource definitions loaded once from a config DataTable, keyed by EnumNamed, behind one
 * shared instance. Init turns each row into a ResourceInfo, checks that a resource marked for
 * production names a yield, and registers it through AddItem. It stops with false at the first
 * rejected or duplicate row. Lookups return null for unknown IDs, and GetNeedProduceResourceList
 * picks out the resources marked for production.
 */
using System;
using System.Collections;
using ServerUtility;
using System.Data;

namespace FengShenServer
{
	/// <summary>
	/// ResourceInfoManager 的摘要説明。
	/// </summary>
	public class ResourceInfoManager
	{
		private Hashtable _resourceInfoList = new Hashtable();

		//實例
		#region public static ResourceInfoManager Instance
		public static ResourceInfoManager Instance
		{
			get
			{
				return _instance;
			}

		}
		#endregion


		public bool Init(DataTable dt)
		{
			if(dt != null)
			{
				for(int i=0; i<dt.Rows.Count; i++)
				{
					ResourceInfo resource = new ResourceInfo();
					resource.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dt.Rows[i]["NamedID"]);
					resource.ResourceName = HTBaseFunc.NullToStr(dt.Rows[i]["ResourceName"]);
					resource.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]); 
					// NeedProduce is true only when the column converts to exactly 1; any other
					// value, including 2, gives false.
					resource.NeedProduce = HTBaseFunc.NullToInt(dt.Rows[i]["NeedProduce"]) == 1;
					resource.YieldNamedID = (EnumNamed)HTBaseFunc.NullToInt(dt.Rows[i]["YieldNamedID"]);

                    resource.OutputAddNamedID = (EnumNamed)HTBaseFunc.NullToInt(dt.Rows[i]["OutputAddNamedID"]);
                    resource.FieldAddTypes = new ArrayList();

                    // FieldAddTypes is read as a comma-separated list and kept as trimmed strings.
                    // For example, "a, ,b " becomes "a" and "b", because blank pieces are dropped.
                    String szFAT = HTBaseFunc.NullToStr(dt.Rows[i]["FieldAddTypes"]);
                    String[] szFATs = szFAT.Split(',');
                    for (int j = 0; j < szFATs.Length; j++)
                    {
                        if (szFATs[j].Trim() != "")
                            resource.FieldAddTypes.Add(szFATs[j].Trim());
                    }

					// A resource marked for production must have a YieldNamedID above zero. This
					// check runs before AddItem, so a rejected row is never registered.
					if(resource.NeedProduce && resource.YieldNamedID <= 0)
					{
						SvLogger.Error("ResourceInfoManager Init Fail : Info define lack, NamedID = {0}.", resource.NamedID);
						return false;
					}

					//如果未能順利加入，回傳失敗
					if(!AddItem(resource))
					{
						SvLogger.Error("ResourceInfoManager Init Fail : Info define error, NamedID = {0}.", resource.NamedID);
						return false;
					}
				}

				return true;
			}
			else
			{
				SvLogger.Error("ResourceInfoManager Init Fail : Cannot init with empty datatable.");
				return false;
			}
		}

		public ResourceInfoManager()
		{
		}

		#region public bool AddItem(ResourceInfo resource)

		/// <summary>
		/// 添加資源
		/// </summary>
		/// <param name="resource">要添加的資源</param>
		/// <returns>是否成功加入</returns>
		public bool AddItem(ResourceInfo resource)
		{
			//已存在則不加入
			if(_resourceInfoList.Contains(resource.NamedID))
				return false;

			// Keys are boxed EnumNamed values, which is why the int lookup below casts before
			// searching.
			_resourceInfoList.Add(resource.NamedID, resource);

			return true;
		}
		#endregion

		#region public ResourceInfo GetResourceInfo(...)
		/// <summary>
		/// 依特徵法名稱取得資源
		/// </summary>
		/// <param name="iNamedID">特徵法名稱</param>
		/// <returns>資源表</returns>
		public ResourceInfo GetResourceInfo(int iNamedID)
		{
			EnumNamed eNamedID = (EnumNamed)iNamedID;
			return GetResourceInfo(eNamedID);
		}

		/// <summary>
		/// 依特徵法名稱取得資源
		/// </summary>
		/// <param name="eNamedID">特徵法名稱</param>
		/// <returns>資源表</returns>
		public ResourceInfo GetResourceInfo(EnumNamed eNamedID)
		{
			if(_resourceInfoList.Contains(eNamedID))
				return (ResourceInfo)_resourceInfoList[eNamedID];
			else
				return null;
		}

		public ArrayList GetNeedProduceResourceList()
		{
			if(_resourceInfoList != null)
			{
				// A new list is built on each call, so callers may change the list itself. The
				// ResourceInfo objects in it are the ones the manager holds, and their order
				// follows Hashtable enumeration, which is not fixed.
				ArrayList doProduceList = new ArrayList();

				foreach(ResourceInfo info in _resourceInfoList.Values)
				{
					if(info.NeedProduce)
						doProduceList.Add(info);
				}

				return doProduceList;
			}

			return null;
		}

		#endregion

		private static ResourceInfoManager _instance = new ResourceInfoManager();
	}
}
