/*
 * Lists the requests a GM or payment connection can send: shutdown time, bulletins, chat bans,
 * mail, kicks, recharges, army and general recalls, reloading goods and dirty-word lists, report
 * cleanup, and quest and reputation updates. Each handler takes the request's values followed by
 * the short sessionID of the sending connection. Times such as shutdownTime, startTime and endTime
 * arrive as strings, and the interface does not fix their format.
 */
using FengShenServer;

namespace GmProtocolServer.GmRequest
{
	public interface IReceiveRequest
	{
	    void OnGetServerShutDownTime(short sessionID);

	    void OnSetServerShutDownTime(string shutdownTime, short sessionID);

	    void OnGetBulletinList(short sessionID);

	    void OnSendBulletin(string context, string startTime, string endTime, int sendInterval, short sessionID);

	    void OnRemoveBulletin(int bulletinID, short sessionID);

	    void OnSendInstantBulletin(string context, short sessionID);

	    void OnForbidChat(string emperorName, int forbidMinutes, short sessionID);

	    void OnCancelForbidChat(string emperorName, short sessionID);

        void OnGMSendMail(string Sender, string Receiver, string Title, string Content, short sessionID);

        void OnKickOff(string emperorName, short sessionID);

        void OnOnePlayerRecharge(string accountName, int addedMoney, int getedGiftCertificate, short sessionID);

        void OnGmQueryArmy(string emperorName, short sessionID);

        /// <summary>
        /// The army is named by a string ID, not an int.
        /// </summary>
        void OnGmCallbackArmy(string armyID, bool bForce, short sessionID);

        void OnGmCallbackGeneral(string emperorName, string generalName, short sessionID);

        void OnReloadGoods(short sessionID);

        void OnReloadDirtyWords(short sessionID);

        /// <summary>
        /// Day counts are floats, so fractions such as 0.5 for half a day can be passed.
        /// </summary>
        void OnDelOfflineReports(float NotOnlineDays, short sessionID);
        void OnDelOutTimeReports(float OutDays, short sessionID);

        void OnPresendGoods(string accountName, string presentGoods, short sessionID);
        /// <summary>
        /// Has the same signature as OnPresendGoods, so only the method name tells the two requests
        /// apart.
        /// </summary>
        void OnPresendGoods2(string accountName, string presentGoods, short sessionID);

        void OnQueryConsumeGoodsInWorldChat(short sessionID);
        void OnSetConsumeGoodsInWorldChat(bool consumeGoods, short sessionID);

        void OnGmQueryGeneral(string emperorName, short sessionID);
        void OnGmQueryEmperor(string emperorName, short sessionID);
        void OnGmUpdateQuest(string GMName,short sessionID);

        void OnGmReleaseCaptiveGeneral(string emperorName, string generalName, short sessionID);

        void OnGmUpdateUsersReputation(PtContentionEmperorList ContentionEmperorList, short sessionID);

        void OnGetGuildReputationList(PtGuildReputationList PtGuildReputationList, PtOverTimeGuildUserList PtOverTimeGuildUserList, short sessionID);

        /// <summary>
        /// These web-side handlers carry two IDs: webSessionId as an int and the connection's
        /// sessionID as a short.
        /// </summary>
        void OnRechargeMoney(string userFrom, string orderId, string account, int amount, int webSessionId, short sessionID);
           
        void OnRechargeGift(string userFrom, string orderId, string account, int amount, int webSessionId, short sessionID);

        void OnPresentGoods(string userFrom, string orderId, string account, string goods, int webSessionId, short sessionID);

        void OnCheckAccount(string account, int webSessionId, short sessionID);

        void OnPingPayServer(short sessionID);
    }
}
