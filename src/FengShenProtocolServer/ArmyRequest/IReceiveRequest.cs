/*
 * Server-side contract for army requests, where an implementation receives one call per request
 * and every method ends with the sender's session ID. Most movement requests name a source city, a
 * target map position, the leading generals and a PtTimeSpend for encampment, plus a speedUp flag.
 * Gathering requests come as start and annul pairs, plus All variants that name no city or field.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.ArmyRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
        void OnAutoFight(short sessionID);

		void OnGetMainCityID( short sessionID);

		void OnGetArmyList( byte armyType, short sessionID);

		void OnCallbackArmy( string armyID, short sessionID);

		void OnRequestSpy( int cityID, int targetPosX, int targetPosY, short sessionID);

		/// <summary>
		/// Transit is the only positional move with a resource list and time spend but no general
		/// lead list and no speedUp flag.
		/// </summary>
		void OnRequestTransit( int cityID, int targetPosX, int targetPosY, FengShenServer.PtArmyResourceTakeList ptResourceTakeList, FengShenServer.PtTimeSpend encampmentTimeSpend, short sessionID);

		/// <summary>
		/// Translate and Dispatch have identical parameter lists, so they differ only in which
		/// method the request reaches.
		/// </summary>
		void OnRequestTranslate( int cityID, int targetPosX, int targetPosY, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtArmyResourceTakeList ptResourceTakeList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID);

		void OnRequestDispatch( int cityID, int targetPosX, int targetPosY, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtArmyResourceTakeList ptResourceTakeList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID);

		/// <summary>
		/// Rob, Occupy and Revolt drop the resource list and take generals, time spend and speedUp.
		/// </summary>
		void OnRequestRob( int cityID, int targetPosX, int targetPosY, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID);

		void OnRequestOccupy( int cityID, int targetPosX, int targetPosY, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID);

		/// <summary>
		/// Selects by cacheID and frozenCityID instead of by city and position.
		/// </summary>
		void OnSelFrozenCityForOccupy( int cacheID, int frozenCityID, short sessionID);

		void OnRequestRevolt( int cityID, int targetPosX, int targetPosY, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID);

		/// <summary>
		/// The target is a residence position plus the string armyID of an existing army.
		/// </summary>
		void OnRequestRepatriate( int cityID, int residencePosX, int residencePosY, string armyID, short sessionID);

		/// <summary>
		/// Elfland exploration can be requested by elflandID or by map position, and both methods
		/// carry the same generals, time spend and speedUp.
		/// </summary>
		void OnRequestExploreElfland( int cityID, int elflandID, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID);

		void OnRequestExploreElflandByPos( int cityID, int elflandPosX, int elflandPosY, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp, short sessionID);

		/// <summary>
		/// Shaped like the Elfland explore request but keyed by mountainID, with an extra int type
		/// before the session ID.
		/// </summary>
		void OnRequestBuZhouMountain( int cityID, int mountainID, FengShenServer.PtArmyGeneralLeadList ptGeneralLeadList, FengShenServer.PtTimeSpend encampmentTimeSpend, bool speedUp,int type, short sessionID);

		void OnRequestVisitElfland( int elflandID, short sessionID);

		void OnRequestVisitBuZhouMountain( int mountainID, short sessionID);

        /// <summary>
        /// Takes the same mountainID-only parameters as OnRequestVisitBuZhouMountain, and the two
        /// differ only by name.
        /// </summary>
        void OnRequestVisitBuZhouMountainCount(int mountainID, short sessionID);

		void OnRequestVisitElflandByMainPos( int posX, int posY, short sessionID);

		/// <summary>
		/// Floor IDs are bytes, so floor numbers run from 0 through 255.
		/// </summary>
		void OnRequestGotoElflandFloor( int elflandID, byte targetFloorID, short sessionID);

		void OnRequestGotoBuZhouMountainFloor( int mountainID, byte targetFloorID, short sessionID);

		void OnRequestChallengeElflandFloor( int elflandID, byte floorID, short sessionID);

		void OnRequestChallengeBuZhouMountainFloor( int mountainID, byte floorID, short sessionID);

		void OnRequestChallengeElflandByMainPos( int posX, int posY, short sessionID);

		void OnElflandEvacuateArmy( int elflandID, short sessionID);

		/// <summary>
		/// Unlike Elfland evacuation, which needs only elflandID, this one also takes the source
		/// cityID.
		/// </summary>
		void OnBuZhouMountainEvacuateArmy( int cityID, int mountainID, short sessionID);

		/// <summary>
		/// The start requests for look-for, explore and cultivate take a holdTime, while their
		/// annul counterparts identify the field by city and position only.
		/// </summary>
		void OnRequestLookFor( int cityID, int fieldPosX, int fieldPosY, int holdTime, short sessionID);

		void OnRequestAnnulLookFor( int cityID, int fieldPosX, int fieldPosY, short sessionID);

		void OnRequestExploreField( int cityID, int fieldPosX, int fieldPosY, int holdTime, short sessionID);

		void OnRequestAnnulExploreField( int cityID, int fieldPosX, int fieldPosY, short sessionID);

		/// <summary>
		/// Cultivate is the only gathering start request that also takes money.
		/// </summary>
		void OnRequestCultivate( int cityID, int fieldPosX, int fieldPosY, int holdTime,int money, short sessionID);

		void OnRequestAnnulCultivate( int cityID, int fieldPosX, int fieldPosY, short sessionID);

		void OnRequestAnnulAllGather( short sessionID);

		void OnRequestAllArmyBack( short sessionID);

		/// <summary>
		/// The batch forms take only holdTime. OnRequestAnnulAllGather and OnRequestAllArmyBack
		/// take nothing but the session.
		/// </summary>
		void OnRequestAllExploreField( int holdTime, short sessionID);

		void OnRequestAllLookFor( int holdTime, short sessionID);

        void OnRequestAllCultivate(int holdTime, short sessionID);
    }
}
