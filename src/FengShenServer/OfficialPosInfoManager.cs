/*
 * Loads official positions from a DataSet into a table keyed by lower-cased name. Table 0 gives
 * the positions. Table 1 gives their requirements, split by RequireType 0 to 4. Table 2 gives
 * their salaries. Lookups are by name, which ignores case, or by grade, which is a linear scan.
 */
using System;
using System.Collections;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
	public class OfficialPosInfoManager
	{
		/// <summary>
		/// Keys are lower-cased names; values are OfficialPosInfo instances.
		/// </summary>
		private Hashtable _officialPosList = new Hashtable();
		
		private static OfficialPosInfoManager _instance = new OfficialPosInfoManager();
		public static OfficialPosInfoManager Instance
		{
			get
			{
				return _instance;
			}
		}
		
		/// <summary>
		/// Stops at the first duplicate name and returns false. Positions loaded before that point
		/// stay registered and keep their requirements.
		/// </summary>
		public bool Init(DataSet ds)
		{
			if (ds != null)
			{
				DataTable dt = ds.Tables[0];
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					OfficialPosInfo officialPos = new OfficialPosInfo();
					officialPos.NamedID = EnumNamed.OfficialPos;
					officialPos.Name = HTBaseFunc.NullToStr(dt.Rows[i]["Name"]);
					officialPos.Grade = HTBaseFunc.NullToInt(dt.Rows[i]["Grade"]);
					officialPos.TakeCityLimit = HTBaseFunc.NullToInt(dt.Rows[i]["TakeCityLimit"]);

					// The position is registered before its requirements are attached. It is
					// stored by reference, so the attachments below still reach the registered
					// entry.
					if (!AddItem(officialPos))
					{
						SvLogger.Error("OfficialPosInfoManager Init Fail : Info define error"
							+ ", Name = {0}, Grade = {1}.", 
							officialPos.Name, officialPos.Grade);
						return false;
					}
				
					// RequireType 0 rows become property requirements, and RequireValue is stored
					// as a count. Types 1 and 3 store it as a level, and types 2 and 4 as a count.
					DataView dv = new DataView(ds.Tables[1], "RequireType=" + 0.ToString()
						+ " and OfficialPosName=" + HTBaseFunc.Expr(officialPos.Name), "", DataViewRowState.CurrentRows);
					for (int j = 0; j < dv.Count; j++)
					{
						ProperityRequireInfo require = new ProperityRequireInfo();
						require.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[j]["RequireNamedID"]);
						require.RequireNum = HTBaseFunc.NullToInt(dv[j]["RequireValue"]);
						officialPos.AddProperityRequire(require);
					}
					
					dv = new DataView(ds.Tables[1], "RequireType=" + 1.ToString()
						+ " and OfficialPosName=" + HTBaseFunc.Expr(officialPos.Name), "", DataViewRowState.CurrentRows);
					for (int j = 0; j < dv.Count; j++)
					{
						BuildRequireInfo require = new BuildRequireInfo();
						require.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[j]["RequireNamedID"]);
						require.RequireLevel = HTBaseFunc.NullToInt(dv[j]["RequireValue"]);
						officialPos.AddBuildRequire(require);
					}
					
					dv = new DataView(ds.Tables[1], "RequireType=" + 2.ToString()
						+ " and OfficialPosName=" + HTBaseFunc.Expr(officialPos.Name), "", DataViewRowState.CurrentRows);
					for (int j = 0; j < dv.Count; j++)
					{
						ResourceRequireInfo require = new ResourceRequireInfo();
						require.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[j]["RequireNamedID"]);
						require.RequireNum = HTBaseFunc.NullToInt(dv[j]["RequireValue"]);
						officialPos.AddResourceRequire(require);
					}
					
					dv = new DataView(ds.Tables[1], "RequireType=" + 3.ToString()
						+ " and OfficialPosName=" + HTBaseFunc.Expr(officialPos.Name), "", DataViewRowState.CurrentRows);
					for (int j = 0; j < dv.Count; j++)
					{
						TechnologyRequireInfo require = new TechnologyRequireInfo();
						require.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[j]["RequireNamedID"]);
						require.RequireLevel = HTBaseFunc.NullToInt(dv[j]["RequireValue"]);
						officialPos.AddTechnologyRequire(require);
					}
					
					dv = new DataView(ds.Tables[1], "RequireType=" + 4.ToString()
						+ " and OfficialPosName=" + HTBaseFunc.Expr(officialPos.Name), "", DataViewRowState.CurrentRows);
					for (int j = 0; j < dv.Count; j++)
					{
						// Cimelia rows keep RequireNamedID as a plain integer ID instead of
						// casting it to EnumNamed.
						CimeliaRequireInfo require = new CimeliaRequireInfo();
						require.CimeliaID = HTBaseFunc.NullToInt(dv[j]["RequireNamedID"]);
						require.RequireNum = HTBaseFunc.NullToInt(dv[j]["RequireValue"]);
						officialPos.AddCimeliaRequire(require);
					}

					// Salary rows are matched by position name alone, with no type filter.
					dv = new DataView(ds.Tables[2], "OfficialPosName=" + HTBaseFunc.Expr(officialPos.Name), "", DataViewRowState.CurrentRows);
					for (int j = 0; j < dv.Count; j++)
					{
						SalaryInfo salary = new SalaryInfo();
						salary.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[j]["SalaryNamedID"]);
						salary.PayNum = HTBaseFunc.NullToInt(dv[j]["PayNum"]);
						officialPos.AddSalary(salary);
					}
				}
				
				return true;
			}
			else
			{
				SvLogger.Error("OfficialPosInfoManager Init Fail : Cannot init with empty dataset.");
				return false;
			}
		}
		
		/// <summary>
		/// Unlike the other overload, this one creates empty lists for every requirement kind and
		/// for salaries. A null name throws at ToLower.
		/// </summary>
		public bool AddItem(string name, int grade)
		{
			if (this._officialPosList.Contains(name.ToLower()))
			{
				return false;
			}
			
			OfficialPosInfo officialPos = new OfficialPosInfo();
			officialPos.NamedID = EnumNamed.OfficialPos;
			officialPos.Name = name;
			officialPos.Grade = grade;
			officialPos.ProperityRequireList = new ArrayList();
			officialPos.BuildRequireList = new ArrayList();
			officialPos.ResourceRequireList = new ArrayList();
			officialPos.TechnologyRequireList = new ArrayList();
			officialPos.CimeliaRequireList = new ArrayList();
			officialPos.SalaryList = new ArrayList();
			
			this._officialPosList.Add(name.ToLower(), officialPos);
			
			return true;
		}
		
		/// <summary>
		/// Relies on item.Name being non-null. It adds the item as given, without creating any
		/// lists.
		/// </summary>
		public bool AddItem(OfficialPosInfo item)
		{
			if (this._officialPosList.Contains(item.Name.ToLower()))
			{
				return false;
			}
			
			this._officialPosList.Add(item.Name.ToLower(), item);
			
			return true;
		}
		
		/// <summary>
		/// Lower-casing the lookup key makes names match regardless of case, in line with how
		/// AddItem stores them.
		/// </summary>
		public OfficialPosInfo GetItem(string name)
		{
			if (this._officialPosList.Contains(name.ToLower()))
			{
				return (OfficialPosInfo)(this._officialPosList[name.ToLower()]);
			}
			
			return null;
		}
		
		/// <summary>
		/// If several positions share a grade, the one returned depends on Hashtable enumeration
		/// order, which is unspecified.
		/// </summary>
		public OfficialPosInfo GetItem(int grade)
		{
			foreach (OfficialPosInfo item in this._officialPosList.Values)
			{
				if (item.Grade == grade)
				{
					return item;
				}
			}
			
			return null;
		}
	}
}
