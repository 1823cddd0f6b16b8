/*
 * Defines an immutable theurgy record, whose fields are set once by the constructor and exposed
 * through read-only properties. It also defines a small mutable pair of an amount and a time.
 */
using System;

namespace FengShenServer
{
	/// <summary>
	/// 神术
	/// </summary>
	public class TheurgyInfo
	{
		#region 变量
		/// <summary>
		/// The -1 and empty defaults are never seen outside, since the only constructor overwrites
		/// every field.
		/// </summary>
		private int _id = -1;
		private string _sName = "";
		private int _iLevel = -1;
		private int _iDuration = -1;
		private string _sDescription = "";
		private int _iEnegyNeed = -1;
		private int _iDate1 = 0;
		#endregion

		#region 属性
		public int ID 
		{ 
			get { return _id; }
		}

		public string Name
		{
			get { return _sName; }
		}

		public int Level
		{
			get { return _iLevel; }
		}

		public int Duration
		{
			get { return _iDuration; }
		}

		public string Description
		{
			get { return _sDescription; }
		}

		public int EnegyNeed
		{
			get { return _iEnegyNeed; }
		}

		public int Date1
		{
			get { return _iDate1; }
		}
		#endregion

		/// <summary>
		/// The parameter order differs from the field order: the energy cost and data1 come before
		/// the description, which is last.
		/// </summary>
		public TheurgyInfo(int id, 
						   string name,
						   int level,
						   int duration,
						   int enegyNeed,
						   int data1,
						   string description)
		{
			_id = id;
			_sName = name;
			_iLevel = level;
			_iDuration = duration;
			_iEnegyNeed = enegyNeed;
			_iDate1 = data1;
			_sDescription = description;
		}
	}

	/// <summary>
	///  半份临时神术信息类
	/// </summary>
	class AddandTime
	{
		public int Add;
		/// <summary>
		/// This 1900-01-01 default is always replaced, because the only constructor assigns Time.
		/// </summary>
		public System.DateTime Time = Convert.ToDateTime("1900-01-01");
		public AddandTime(int add, System.DateTime time)
		{
			Add = add;
			Time = time;
		}
	}
}
