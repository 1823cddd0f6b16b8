/*
 * Server-side contract for the mall and bag: browsing goods, buying, using and reclaiming items,
 * moving cities, and theurgy actions, each with the session ID.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.MallRequest
{
    /// <summary>
    /// 商城协议接口
    /// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
        /// <summary>
        /// 请求商城指定类型的商品信息
        /// </summary>
        /// <param name="mallClass"></param>
        /// <param name="sessionID"></param>
		void OnRequestMallGoods( string mallClass, short sessionID);//请求商城指定类别的商品信息

		/// <summary>
		/// The hot, new and discount lists take no filter besides the session.
		/// </summary>
		void OnRequestHotSellMallGoods( short sessionID);//请求商城热销商品信息

		void OnRequestNewGoodsMallGoods( short sessionID);//请求商城新品上架商品信息

		void OnRequestDiscountMallGoods( short sessionID);//请求商城打折促销的商品信息

		void OnRequestBagGoods( string bagClass, short sessionID);//请求背包中指定类别的物品列表

		void OnRequestBagEquip( short sessionID);//请求背包装备列表

		/// <summary>
		/// A purchase names goodsID and buyNum, plus a flag for using a gift certificate.
		/// </summary>
		void OnBugGoods( int goodsID, int buyNum, bool useGiftCertificate, short sessionID);//购物操作

		void OnRequestCumulateEffect( short sessionID);//请求君主当前正在生效的列表

		void OnUseBagGoods( int goodsID, int cityID, short sessionID);//使用背包物品

		/// <summary>
		/// The plain move names a target area, while the advanced move names exact map coordinates.
		/// </summary>
		void OnMoveCity( int cityID, string area, short sessionID);//想同地区内的城市的移城操作

		void OnAdvanceMoveCity( int cityID, int posX, int posY, short sessionID);//向同地区内的城市的移城操作

        void OnReclaimGoods( int goodsID, int reclaimNum, int cityID, short sessionID);//回收物品操作

		void OnReclaimEquip( int equipUniqueID, int cityID, short sessionID);//回收装备操作

        void OnRequestCityPos(string TagetName, short sessionID);//得到目标城的坐标

        /// <summary>
        /// The theurgy check and state query take only a map position. OnUseTheurgy adds the
        /// theurgy ID, the caller's city and a general's name.
        /// </summary>
        void OnClickTheurgyButton(int XPos, int YPos, short sessionID);//查看是否可以执行法术

        void OnUseTheurgy(int theurgyID, int selfCityID, string general, int XPos, int YPos, short sessionID);//执行法术

        void OnGetCityTheurgyState(int XPos, int YPos, short sessionID);//得到城池中法术的状态
    }
}
