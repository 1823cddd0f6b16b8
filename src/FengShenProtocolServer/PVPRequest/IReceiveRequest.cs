/*
 * Server-side contract for PVP: general and challenge lists, fights and records, rankings, shop
 * buys, sealed books, equipment and tactic groups, each with the session ID. Generals are named by
 * string, and only the fight and enemy-list refresh requests also take a CityID.
 */
using System.Diagnostics.CodeAnalysis;


namespace FengShenProtocolServer.PVPRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		void OnRequestSelfGeneralList( short sessionID);//请求自己武将数据列表
       
		void OnRequestCanChallengeList( string generalName,int getType, short sessionID);//请求可挑战列表

		void OnRequestChallengeInfo( string generalName, short sessionID);//请求挑战信息

		/// <summary>
		/// Paging here uses page and num, while the show-name lookup uses CurrPage and PageNum.
		/// </summary>
		void OnRequestPVPOrder( int page, int num, short sessionID);//军团  条件查看

		void OnRequestPVPBuyGoods( int goodsID, int num, short sessionID);//PVP购买物品

		void OnRequestSealedBookLearn( int BookID, string GeneralName, short sessionID);//请求封天书学习

        /// <summary>
        /// Equip and unequip share one signature, with the slot as an int EquipPos.
        /// </summary>
        void OnRequestPVPGeneralEquip(string GeneralName, int EquipID, int EquipPos, short sessionID);//请求装备装备
        void OnRequestPVPGeneralUnEquip(string GeneralName, int EquipID, int EquipPos, short sessionID);//请求卸载装备

        void OnRequestPlayerPVPGeneralList(string EmperorName, short sessionID);//获取玩家排行版上所有武将的列表并置军团表.

		void OnRequestPVPGeneralListByShowName( string GeneralShowName, int CurrPage, int PageNum, short sessionID);//获取排行数据

		void OnRequestResetFightTimes( short sessionID);//重置挑战次数

		/// <summary>
		/// The challenge pairs SelfGeneralName against EnemyGeneralName and adds a UseGold flag.
		/// </summary>
		void OnRequsetFightWith( int CityID, string SelfGeneralName, string EnemyGeneralName, bool UseGold, short sessionID);//请求挑战

		void OnRequestFightRecord( string GeneralName, int RecordID, short sessionID);//请求战报

		void OnRequestReflashEnemyList( int CityID, string GeneralName, int Types, short sessionID);//请求刷新可挑战列表

		void OnRequestHadFightRecordList( string GeneralName, short sessionID);//请求已经挑战的记录

		void OnRequestPVPShopGoodsList( short sessionID);//请求PVP商品列表

		void OnRequestGeneralPVPEffect( string GeneralName, short sessionID);//请求武将的PVP效果

		void OnRequestGeneralRankInfoByEmperorName( string EmperorName, short sessionID);//请求玩家某名武将的排行信息（进入排行榜时请求）

		/// <summary>
		/// A tactic is set by TacticID for one general, together with a full PtTacticList.
		/// </summary>
		void OnRequestSetTactic( int TacticID, string GeneralName, FengShenServer.PtTacticList TacticList, short sessionID);//设置战术组

    }
}
