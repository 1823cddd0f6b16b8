/*
 * Server-side contract for city construction: buildings, technology research, soldier recruitment
 * and dismissal, defences and rampart repair, each with the session ID. Every queue has a query
 * method taking a PtUpgradeQueryList, a start request with a byte doubleNum, and a cancel. All but
 * defences also have an accelerate request taking a cimeliaID.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.BuildRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		void OnRequestRefreshResource( int cityID, short sessionID);

		void OnBuildUpgradeQuery( int cityID, FengShenServer.PtUpgradeQueryList upgradeQueryList, short sessionID);

		/// <summary>
		/// Building requests identify the target by buildNamedID and byte buildPos together.
		/// </summary>
		void OnRequestBuildUpgrade( int cityID, int buildNamedID, byte buildPos, byte doubleNum, short sessionID);

		void OnRequestCancelBuildUpgrade( int cityID, int buildNamedID, byte buildPos, short sessionID);

		void OnRequestBackoutBuild( int cityID, int buildNamedID, byte buildPos, bool directBackout, short sessionID);

		void OnRequestCancelBackoutBuild( int cityID, int buildNamedID, byte buildPos, short sessionID);

		void OnRequestBuildAccelerate( int cityID, int buildNamedID, byte buildPos, int cimeliaID, short sessionID);

		void OnTechnologyResearchQuery( int cityID, FengShenServer.PtUpgradeQueryList upgradeQueryList, short sessionID);

		void OnRequestTechnologyResearch( int cityID, int techNamedID, byte doubleNum, short sessionID);

		void OnRequestCancelTechnologyResearch( int cityID, int techNamedID, short sessionID);

		void OnRequestTechnologyResearchAccelerate( int cityID, int techNamedID, int cimeliaID, short sessionID);

		/// <summary>
		/// Recruitment is tied to a barrack position. Starting uses soldierID, while cancel and
		/// accelerate use a string recruitID.
		/// </summary>
		void OnSoliderRecruitQuery( int cityID, byte barrackPosPos, FengShenServer.PtUpgradeQueryList upgradeQueryList, short sessionID);

		void OnRequestRecruitSolider( int cityID, byte barrackPos, int soldierID, int recruitNum, byte doubleNum, short sessionID);

		void OnRequestCancelRecruitSolider( int cityID, byte barrackPos, string recruitID, short sessionID);

		void OnRequestRecruitSoliderAccelerate( int cityID, byte barrackPos, string recruitID, int cimeliaID, short sessionID);

		void OnRequestDismissSolider( int cityID, int soldierID, int dismissNum, short sessionID);

		void OnDefenceBuildQuery( int cityID, FengShenServer.PtUpgradeQueryList upgradeQueryList, short sessionID);

		/// <summary>
		/// Defences are built and backed out by int defenceID, but a pending build is cancelled by
		/// string buildID.
		/// </summary>
		void OnRequestBuildDefence( int cityID, int defenceID, int buildNum, byte doubleNum, short sessionID);

		void OnRequestCancelBuildDefence( int cityID, string buildID, short sessionID);

		void OnRequestBackoutDefence( int cityID, int defenceID, int backoutNum, short sessionID);

		void OnRequestRepairRampart( int cityID, short sessionID);
    }
}
