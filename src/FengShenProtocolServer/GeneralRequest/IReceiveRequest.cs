/*
 * Server-side contract for general management: hotel hiring, captives, upgrades and points,
 * equipment, refining, soldiers and stables. Most requests name a general by cityID plus
 * generalName, and a few use the name alone, an army ID or no general. Every method ends with the
 * session ID.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.GeneralRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		/// <summary>
		/// The hotel list has separate get and refresh requests, both keyed only by cityID.
		/// </summary>
		void OnRequestGetGeneralsInHotel( int cityID, short sessionID);//请求酒馆武将列表
        void OnRequestRefreshGeneralsInHotel(int cityID, short sessionID);

        void OnRequestRecruitInHotelGeneral( int cityID, string generalName, short sessionID);//招聘武将

		void OnRequestRecruitCaptivedGeneral( int cityID, string generalName, short sessionID);//劝降武将

		void OnRequestFireGeneral( int cityID, string generalName, short sessionID);//解雇武将

		void OnRequestReleaseCaptivedGeneral( int cityID, string generalName, short sessionID);//放走武将

		void OnRequestSetCityGuard( int cityID, string cityGuardName, short sessionID);//设置城守

		void OnChangeGeneralName( int cityID, string generalName, string newShowName, short sessionID);//修改武将的显示姓名

		void OnRequestGetGenerals( int cityID, short sessionID);//请求武将列表

		void OnGeneralUpgrade( int cityID, string generalName, short sessionID);//武将升级

		void OnGeneralWashPoint( int cityID, string generalName, short sessionID);//武将洗点

		/// <summary>
		/// The normal and advanced level washes share the same parameters, including an int
		/// TransformWork.
		/// </summary>
		void OnGeneralWashLevel( int cityID, string generalName,int TransformWork, short sessionID);//洗等级

		void OnGeneralAdvWashLevel(int cityID, string generalName, int TransformWork, short sessionID);//武将高级洗等级

		/// <summary>
		/// The point amounts arrive as three separate ints for interior, force and brains.
		/// </summary>
		void OnGeneralSavePoint( int cityID, string generalName, int addInterior, int addForce, int addBrains, short sessionID);//武将加点

		void OnGeneralChangeGengu( int cityID, string generalName, int cimeliaID, short sessionID);//武将脱胎变更（武将根骨变更）

		/// <summary>
		/// This request and OnGeneralPotential take no cityID, so an implementation has only the
		/// general name to locate the general.
		/// </summary>
		void OnRequestGeneralCumulateEffect( string generalName, short sessionID);//请求武将当前正在生效的效果

		void OnGeneralUseCimelia( int cityID, string generalName, int cimeliaID, short sessionID);//使用武将物品

		void OnGeneralLargess( int cityID, string generalName, int largessID, short sessionID);//赠送武将的奖励

		void OnGeneralAllotSoldier( int cityID, string generalName, int leadSoldierID, int leadSoldierNum, bool autoSupplySoldier, short sessionID);//武将分配兵力

		/// <summary>
		/// Soldier allotment here goes by string ArmyID and an AlloSolderInfoList, not by city and
		/// general name.
		/// </summary>
		void OnGeneralAllotSoldierElfland( string ArmyID, FengShenServer.AlloSolderInfoList infoList, short sessionID);//神仙地分兵

		/// <summary>
		/// Equip and unequip take the same parameter list, with the item as equipUniqueID and the
		/// slot as a byte equipPos.
		/// </summary>
		void OnGeneralEquip( int cityID, string generalName, int equipUniqueID, byte equipPos, short sessionID);//武将装备装备

		void OnGeneralUnEquip( int cityID, string generalName, int equipUniqueID, byte equipPos, short sessionID);//武将装备卸载

		/// <summary>
		/// Bag equipment operations act on an item by equipUniqueID alone, with no city or general.
		/// Inlay takes three gem IDs and two rune flags.
		/// </summary>
		void OnBagEquipInlayGem( int equipUniqueID, int inlayGemID1, int inlayGemID2, int inlayGemID3, bool useRune1, bool useRune2, short sessionID);//背包装备镶嵌宝石

		void OnRepairGeneralEquip( int cityID, string generalName, int equipUniqueID, short sessionID);//修理武将装备

		void OnRepairAllGeneralEquip( int cityID, string generalName, short sessionID);//修理武将所有装备

		void OnRevampGeneralEquip( int cityID, string generalName, int equipUniqueID, short sessionID);//改造武将装备属性

		void OnRevampAllGeneralEquip( int cityID, string generalName, short sessionID);//改造武将所有装备属性

		void OnBagEquipForging( int equipUniqueID, int normalMaterialNum, int advanceMaterialNum, bool useRune1, bool useRune2, bool useRune3, short sessionID);//背包装备洗炼

		void OnGeneralRefine( int cityID, string generalName, short sessionID);//武将炼气

		/// <summary>
		/// Unlike the bag operations, the three rune arguments here are ints rather than bools.
		/// </summary>
		void OnGeneralMetempsychosis( int cityID, string generalName, int furnaceID, int useRune1, int useRune2, int useRune3,short sessionID);//武将投胎

		void OnGeneralTransformWork( int cityID, string generalName, int type, short sessionID);//武将改造

		void OnHorseInStable( int cityID, bool useGoods, short sessionID);//查看马厩数据

		void OnBuyHorseInStable( int cityID, int horseID, short sessionID);//购买马厩中的马匹

		void OnReflashElflandField( int cityID, int elflandID, short sessionID);//神仙地刷新某洞府采集玩法

        void OnRequestGeneralFavorName(int cityID, string generalName, short sessionID);//点击幸运星，所产生的请求

        void OnGeneralRefineGoodsList(int cityID, string generalName, short sessionID);

        /// <summary>
        /// The only request here keyed by a login name instead of a city or general.
        /// </summary>
        void OnGeneralRefineCheck(string LoginName, short sessionID); //新人物向导，检查武将是否已经点石成金

        void OnGeneralMoneyExchangePotential(int CityID, string generalName, short sessionID);    //武将金钱转换为潜力

        void OnGeneralExchangePotentialInfo(int CityID, string generalName, short sessionID);    //武将转换为潜力信息

        //查询武将列表中的某一武将的信息
        void OnGetGeneralListInfo(string name/*武将名字*/, int Type, short sessionID);

        void OnGeneralFavor(short sessionID);   //检查已成幸运星的武将
        void OnGeneralPotential(string generalName, short sessionID);   //武将潜力信息请求
    }
}
