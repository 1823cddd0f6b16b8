/*
 * Declares the handler contract for miscellaneous client requests. Each On method takes the
 * request's fields followed by the caller's short session ID and returns void. BeforeCall and
 * AfterCall take the session ID first, then a reflected MethodInfo and an object array of
 * arguments.
 */
namespace MiscProtocolServer.MiscRequest {

	public interface IReceiveRequest {
		/// <summary>
		/// Because arguments come through params object[], one hook signature fits every On method
		/// whatever its parameter count.
		/// </summary>
		object BeforeCall(short sessionID, System.Reflection.MethodInfo method, params object[] arguments);
		/// <summary>
		/// Besides the parameters BeforeCall takes, it receives an object state in second position;
		/// that type matches BeforeCall's return type.
		/// </summary>
		void AfterCall(short sessionID, object state, System.Reflection.MethodInfo method, params object[] arguments);
		void OnGetUserDetail(System.String Name,short sessionID);
		/// <summary>
		/// Rank requests come in three selector shapes: an Int32 Page, an Int32 Rank or a String
		/// name. Each shape is a separate method, not one method with a mode argument.
		/// </summary>
		void OnGetAllRank(System.Int32 Page,short sessionID);
		void OnGetSelfRank(short sessionID);
		void OnGetRank(System.Int32 Rank,short sessionID);
		void OnGetUserRank(System.String Name,short sessionID);
		void OnGetGuildRankAll(System.Int32 Page,short sessionID);
		void OnGetGuildRankByRank(System.Int32 Rank,short sessionID);
		void OnGetGuildRankByGuild(System.String Guild,short sessionID);
		void OnGetHeroRankLevel(System.Int32 Page,short sessionID);
		void OnGetHeroRankForce(System.Int32 Page,short sessionID);
		void OnGetHeroRankBrains(System.Int32 Page,short sessionID);
		void OnGetHeroRankInterior(System.Int32 Page,short sessionID);
		void OnGetHeroRankLevelByRank(System.Int32 Rank,short sessionID);
		void OnGetHeroRankLevelByName(System.String Name,short sessionID);
		void OnGetHeroRankForceByRank(System.Int32 Rank,short sessionID);
		void OnGetHeroRankForceByName(System.String Name,short sessionID);
		void OnGetHeroRankBrainsByRank(System.Int32 Rank,short sessionID);
		void OnGetHeroRankBrainsByName(System.String Name,short sessionID);
		void OnGetHeroRankInteriorByRank(System.Int32 Rank,short sessionID);
		void OnGetHeroRankInteriorByName(System.String Name,short sessionID);
		void OnGetHeroRankGenGuByRank(System.Int32 Rank,short sessionID);
		void OnGetHeroRankGenGuByName(System.String Name,short sessionID);
		void OnGetCityRank(System.Int32 Page,short sessionID);
		void OnGetCityRankByRank(System.Int32 Rank,short sessionID);
		/// <summary>
		/// This and OnGetHeroRankLevelByNamePage are the only rank requests taking both a name and
		/// a Page.
		/// </summary>
		void OnGetCityRankByName(System.String Name,System.Int32 Page,short sessionID);
		void OnGetHeroRankLevelByNamePage(System.String Name,System.Int32 Page,short sessionID);
		void OnGetTradeConfig(short sessionID);
		void OnSelfTradeList(System.Int32 City,short sessionID);
		/// <summary>
		/// Takes six request fields before the session ID, the most here. Guild is an Int32 here,
		/// while OnGetGuild takes a guild as a String.
		/// </summary>
		void OnTradeList(System.Int32 City,System.Int32 Page,System.Int32 Resource,System.String Name,System.Int32 Guild,System.Int32 Size,short sessionID);
		void OnTrade(System.Int32 City,System.Int32 Resource,System.Int32 Amount,System.Int32 Price,System.Int32 Time,System.Int32 Guild,short sessionID);
		void OnCancelTrade(System.Int32 City,System.Int32 DealID,short sessionID);
		void OnDeal(System.Int32 City,System.Int32 DealID,short sessionID);
		/// <summary>
		/// OnDirectBuy and OnDirectSell share the same four quantities in the same order: Food,
		/// Wood, Stone, Metal.
		/// </summary>
		void OnDirectBuy(System.Int32 City,System.Int32 Food,System.Int32 Wood,System.Int32 Stone,System.Int32 Metal,short sessionID);
		void OnDirectSell(System.Int32 City,System.Int32 Food,System.Int32 Wood,System.Int32 Stone,System.Int32 Metal,short sessionID);
		void OnGetFreeQueue(System.Int32 City,short sessionID);
		void OnUseItem(System.Int32 DealID,short sessionID);
		/// <summary>
		/// Friend and black list requests mirror each other: list by Page and Size, add by a Nick
		/// string, remove by an Int32 Id.
		/// </summary>
		void OnFriendList(System.Int32 Page,System.Int32 Size,short sessionID);
		void OnBlackList(System.Int32 Page,System.Int32 Size,short sessionID);
		void OnAddFriend(System.String Nick,short sessionID);
		void OnAddBlack(System.String Nick,short sessionID);
		void OnRemoveFriend(System.Int32 Id,short sessionID);
		void OnRemoveBlack(System.Int32 Id,short sessionID);
		void OnApplyFriend(System.Int32 MailId,short sessionID);
		void OnGetGuild(System.String Name,short sessionID);
		void OnPlay(System.Int32 Type,short sessionID);
		void OnCanGift(System.Int32 GoodsID,short sessionID);
		/// <summary>
		/// This is the only method here taking a Boolean.
		/// </summary>
		void OnBuyGoods(System.Int32 goodsID,System.Int32 buyNum,System.Boolean useGiftCertificate,System.String Name,short sessionID);
		void OnTalkI(System.Int32 CelestialCavernId,short sessionID);
		void OnTalkII(System.Int32 CelestialCavernId,short sessionID);
	}


}
