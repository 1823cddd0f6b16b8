/*
 * Plain data holder pairing a map field with a take time, a hold count and gathering state.
 */
using System;

namespace FengShenServer
{
	public class CityFieldInfo
	{
		public MapFieldInfo MapField = null;
		/// <summary>
		/// Both date fields start at 1900-01-01, not DateTime.MinValue.
		/// </summary>
		public DateTime TakeTime = Convert.ToDateTime("1900-01-01");
        public int holdTime = 0;
		public EnumGatherStatus GatherStatus = EnumGatherStatus.Normal;
		public DateTime GatherStartTime = Convert.ToDateTime("1900-01-01");
	}
}
