/*
 * Pairs a named rank with its pay amount, defaulting to none and zero.
 */
namespace FengShenServer
{
	/// <summary>
	/// 俸禄数据对象
	/// </summary>
	public class SalaryInfo
	{
		public EnumNamed NamedID = EnumNamed.None;
		public int PayNum = 0;
	}
}
