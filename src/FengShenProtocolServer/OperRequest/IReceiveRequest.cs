/*
 * Server-side contract for emperor and city settings: renaming, player status, rates, appeasement,
 * levies, depot space, feud names, card exchange and client button limits, each with the session
 * ID.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.OperRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		void OnChangeEmperorName( string newEmperorName, short sessionID);//君主的名字操作

		void OnChangeFlagName( string newFlagName, short sessionID);//势力旗帜的名字操作

		/// <summary>
		/// A status change carries a byte status, an int num and a password string together.
		/// </summary>
		void OnChangePlayerStatus( byte newPlayerStatus, int num, string password, short sessionID);

		void OnChangeCityName( int cityID, string newCityName, short sessionID);

		/// <summary>
		/// Open rates and depot save rates are passed as four separate ints for food, wood, stone
		/// and iron.
		/// </summary>
		void OnModifyOpenRate( int cityID, int foodOpenRate, int woodOpenRate, int stoneOpenRate, int ironOpenRate, short sessionID);

		void OnModifyTaxRate( int cityID, int taxRate, short sessionID);

		void OnAppeasePeople( int cityID, byte appeaseOper, short sessionID);

		void OnLevyResource( int cityID, int resourceID, short sessionID);

		void OnModifyDepotSaveRate( int cityID, byte depotPosition, int foodSaveRate, int woodSaveRate, int stoneSaveRate, int ironSaveRate, short sessionID);

		void OnGetDepotSpace( int cityID, short sessionID);

		void OnChangeFeudName( int cityID, int enslavedCityID, string newFeudName, short sessionID);

		void OnExchangeNewCard( string cardNo, short sessionID);

		void OnLimitClientButton( short sessionID);
    }
}
