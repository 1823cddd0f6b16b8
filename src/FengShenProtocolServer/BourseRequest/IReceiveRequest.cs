/*
 * Server-side contract for exchange trading: listing, inspecting, selling, cancelling, buying and
 * tax pricing, each with the session ID. Listed items are addressed by cityID and bourseID.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.BourseRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		/// <summary>
		/// A paged listing filtered by name, goods type, a level range from LowLevel to HightLevel,
		/// quality and position.
		/// </summary>
		void OnRequestMerchandiseList( int type,int cityID, int pageNum, int MaxIndex, string Name, int GoodsType,int LowLevel, int HightLevel, int Quality, int Pos, short sessionID);

		void OnRequestUserMerchandiseList( int cityID, int PosID, short sessionID);

		void OnRequestBourseEquipInfo( int cityID, int bourseID, short sessionID);

		void OnRequestBourseGeneralInfo( int cityID, int bourseID, short sessionID);

		void OnRequestSellMerchandise( int cityID, int type, int goodsID, string name, int num, int money, bool guildBuy, int waitTime, short sessionID);

		void OnRequestCancelSell( int cityID, int bourseID, short sessionID);

		void OnRequestBuyMerchandise( int cityID, int bourseID, short sessionID);

		/// <summary>
		/// Mirrors the sell request's goods fields, but takes times instead of money and waitTime.
		/// </summary>
		void OnRequestMerchandiseTax( int cityID, int type, int goodsID, string name, int num, int times, bool guildBuy, short sessionID);
    }
}
