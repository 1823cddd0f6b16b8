/*
 * Server-side contract for military and city-holding requests: favourites, injured and fled
 * soldiers, defence tactics, spying, city founding and abandonment, enslavement duties and
 * frozen-city timers, each with the session ID.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.MilitaryRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		/// <summary>
		/// Favourites are keyed by cityID and position. Add and modify send a name and description,
		/// while delete sends only the key.
		/// </summary>
		void OnCollectMapPos( int cityID, int posX, int posY, string collectName, string describe, short sessionID);//收藏某一坐标信息

		void OnModifyFavorite( int cityID, int posX, int posY, string collectName, string describe, short sessionID);//修改收藏

		void OnDeleteFavorite( int cityID, int posX, int posY, short sessionID);//删除某一城市的收藏

		void OnTreatInjuredSoldier( int cityID, short sessionID);//治疗伤兵

		void OnSuasiveFleeSoldier( int cityID, short sessionID);//劝回逃兵

		/// <summary>
		/// The tactics order and the soldier allotment arrive together in one request.
		/// </summary>
		void OnSetDefenceTactics( int cityID, FengShenServer.PtCityDefenceTacticsList defenceTacticsList, FengShenServer.PtGeneralAllotSoldierList generalAllotSoldierList, short sessionID);//设置防御手段顺序，并且分配城防兵力

		void OnResumeSpyQueue( int cityID, short sessionID);//恢复侦察列表

		void OnAllowLeagueResidenceIn( int cityID, bool allowResidenceIn, short sessionID);//允许联盟外迁居

		void OnBuildCity( int fieldPosX, int fieldPosY, short sessionID);//建立新城

		void OnGiveupCity( int cityID, short sessionID);//放弃城池

		void OnGiveupField( int cityID, int fieldPosX, int fieldPosY, short sessionID);//放弃城池领地

		/// <summary>
		/// Levy and almsgiving share one signature: own city, enslaveCityID and a byte resource ID.
		/// </summary>
		void OnEnslaveLevyUpon( int cityID, int enslaveCityID, byte resourceID, short sessionID);
        void OnEnslaveAlmsgiving( int cityID, int enslaveCityID, byte resourceID, short sessionID);

		void OnEnslaveRansom( int cityID, short sessionID);//缴纳贡赋

		/// <summary>
		/// Release is keyed by lairdCityID and enslaveCityID, not by a single cityID.
		/// </summary>
		void OnEnslaveRelease( int lairdCityID, int enslaveCityID, short sessionID);//放弃义务

		void OnFrozenTimeExtension( int cityID, short sessionID);//冷却时间延期申请

		void OnUnFrozenCity( int cityID, short sessionID);//提前解除冷却

		void OnRequestFreeSlave( short sessionID);//请求自由身玩家列表

        /// <summary>
        /// Saving takes user, laird and slave city IDs, a type and bShow. Showing takes bShow,
        /// slaveID, type and an index.
        /// </summary>
        void OnRequestLairdQuest(int userID, int lairdCityID, int slaveCityID, int type, bool bShow, short sessionID);//君主请求保存领地动态消息

		void OnRequestShowLairdQuest(bool bShow, int slaveID, int type, int index, short sessionID);//君主请求显示领地动态消息

    }
}
