/*
 * Config entry pairing an area name with its number of open weeks.
 */
using System.Web;

using ServerUtility;

namespace FengShenServer
{
	public class StrongPointOpenAreaCfg
	{
		public string       Area     = "";    // 区域名称
		public int		  AreaOpenWeeks= 0;	// 区域开放周数
	};
}
