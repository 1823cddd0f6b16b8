/*
 * Describes one official position: a grade that maps onto the inherited requirement level, a
 * city-taking limit and a lazily created salary list.
 */
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
	/// <summary>
	/// Requirement lists come from LevelRequireBase; this class adds a name, a salary list and
	/// TakeCityLimit.
	/// </summary>
	public class OfficialPosInfo : LevelRequireBase
	{
		public EnumNamed NamedID = EnumNamed.OfficialPos;
		public string Name = "";
		/// <summary>
		/// Grade is an alias of the inherited Level, so setting either changes both.
		/// </summary>
		public int Grade
		{
			get{return Level;}
			set{Level = value;}
		}
		public int TakeCityLimit = 0;
		public ArrayList SalaryList = null;
		
		/// <summary>
		/// The integer is cast to EnumNamed without a range check. Both overloads create the list
		/// on first use and always return true.
		/// </summary>
		public bool AddSalary(int iNamedID, int payNum)
		{
			SalaryInfo salary = new SalaryInfo();
			salary.NamedID = (EnumNamed)iNamedID;
			salary.PayNum = payNum;
			if (this.SalaryList == null) this.SalaryList = new ArrayList();
			this.SalaryList.Add(salary);
			
			return true;
		}
		
		public bool AddSalary(SalaryInfo salary)
		{
			if (this.SalaryList == null) this.SalaryList = new ArrayList();
			this.SalaryList.Add(salary);
			
			return true;
		}
	}
}
