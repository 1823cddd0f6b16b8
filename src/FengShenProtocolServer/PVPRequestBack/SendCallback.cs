using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.PVPRequestBack
{
    /// <summary>
    /// Replies of the tower (PVP) requests: the tactic window that opens before a fight, the result
    /// of the fight, and the OK / Fail reply of each request. Each message starts with its callback
    /// id, then the fields in order; a Fail reply repeats the request's fields, then the error.
    /// </summary>
    public class SendCallback
    {
        public const int CallbackID_BackSetTactic = 1163544056;
        public const int CallbackID_OnRequsetFightWithFail = -1503924823;
        public const int CallbackID_OnRequsetFightWithOK = 1567679309;
        public const int CallbackID_OnRequestSelfGeneralListOK = 1998199804;
        public const int CallbackID_OnRequestSelfGeneralListFail = 1013576293;
        public const int CallbackID_OnRequestCanChallengeListOK = 2088812051;
        public const int CallbackID_OnRequestCanChallengeListFail = -2074981764;
        public const int CallbackID_OnRequestChallengeInfoOK = 778895189;
        public const int CallbackID_OnRequestChallengeInfoFail = 2146694380;
        public const int CallbackID_OnRequestPVPOrderOK = -1117914766;
        public const int CallbackID_OnRequestPVPOrderFail = -695450730;
        public const int CallbackID_OnRequestPVPBuyGoodsOK = 894187856;
        public const int CallbackID_OnRequestPVPBuyGoodsFail = -942394472;
        public const int CallbackID_OnRequestSealedBookLearnOK = -1016557507;
        public const int CallbackID_OnRequestSealedBookLearnFail = 1536898626;
        public const int CallbackID_OnRequestPVPGeneralEquipOK = 1608605304;
        public const int CallbackID_OnRequestPVPGeneralEquipFail = 1278250944;
        public const int CallbackID_OnRequestPVPGeneralUnEquipOK = -1188025712;
        public const int CallbackID_OnRequestPVPGeneralUnEquipFail = -344132852;
        public const int CallbackID_OnRequestPlayerPVPGeneralListOK = -1808356070;
        public const int CallbackID_OnRequestPlayerPVPGeneralListFail = -601448105;
        public const int CallbackID_OnRequestPVPGeneralListByShowNameOK = 298997184;
        public const int CallbackID_OnRequestPVPGeneralListByShowNameFail = 625223744;
        public const int CallbackID_OnRequestResetFightTimesOK = 2126751478;
        public const int CallbackID_OnRequestResetFightTimesFail = -2066952797;
        public const int CallbackID_OnRequestFightRecordOK = 940951493;
        public const int CallbackID_OnRequestFightRecordFail = -1648314924;
        public const int CallbackID_OnRequestReflashEnemyListOK = -1943832750;
        public const int CallbackID_OnRequestReflashEnemyListFail = 236182330;
        public const int CallbackID_OnRequestHadFightRecordListOK = -627918163;
        public const int CallbackID_OnRequestHadFightRecordListFail = -1137049909;
        public const int CallbackID_OnRequestPVPShopGoodsListOK = -810748183;
        public const int CallbackID_OnRequestPVPShopGoodsListFail = -780534879;
        public const int CallbackID_OnRequestGeneralPVPEffectOK = 1738630724;
        public const int CallbackID_OnRequestGeneralPVPEffectFail = 1271960859;
        public const int CallbackID_OnRequestGeneralRankInfoByEmperorNameOK = -109750113;
        public const int CallbackID_OnRequestGeneralRankInfoByEmperorNameFail = -531938982;
        public const int CallbackID_OnRequestSetTacticOK = 1460300524;
        public const int CallbackID_OnRequestSetTacticFail = 1035543139;

        /// <summary>
        /// Asks a player to set the tactics of the fight TacticID: his own general, the opponent,
        /// the seconds he has to answer (SetTime) and the second time value sent with it.
        /// </summary>
        public static byte[] BackSetTactic(int TacticID, int AttUserID, PtPVPGeneralInfo SelfGeneral, PtPVPGeneralInfo EnemyGeneral, int SetTime, int WaitTime)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_BackSetTactic);
            s.WriteInt(TacticID);
            s.WriteInt(AttUserID);
            PtPVPGeneralInfo.Write(s, SelfGeneral);
            PtPVPGeneralInfo.Write(s, EnemyGeneral);
            s.WriteInt(SetTime);
            s.WriteInt(WaitTime);
            return s.GetByteStream();
        }

        /// <summary>
        /// The challenge could not be fought: ErrorCode says why; the two cooldowns are -1 when
        /// there is none to report.
        /// </summary>
        public static byte[] OnRequsetFightWithFail(int CityID, string SelfGeneralName, string EnemyGeneralName, bool UseGold, int ErrorCode, int SelfCDTime, int OtherCDTime)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequsetFightWithFail);
            s.WriteInt(CityID);
            s.WriteString(SelfGeneralName);
            s.WriteString(EnemyGeneralName);
            s.WriteBool(UseGold);
            s.WriteInt(ErrorCode);
            s.WriteInt(SelfCDTime);
            s.WriteInt(OtherCDTime);
            return s.GetByteStream();
        }

        /// <summary>
        /// The result of a fought challenge and the number of fights the player has left.
        /// </summary>
        public static byte[] OnRequsetFightWithOK(int CityID, string SelfGeneralName, string EnemyGeneralName, bool UseGold, PtPVPFightResultInfo ResultInfo, int HadPoint)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequsetFightWithOK);
            s.WriteInt(CityID);
            s.WriteString(SelfGeneralName);
            s.WriteString(EnemyGeneralName);
            s.WriteBool(UseGold);
            PtPVPFightResultInfo.Write(s, ResultInfo);
            s.WriteInt(HadPoint);
            return s.GetByteStream();
        }

        /// <summary>
        /// The player's generals in the tower, the fights he has left today and his PVP credit.
        /// </summary>
        public static byte[] OnRequestSelfGeneralListOK(PtPVPSelfGeneralList GeneralList, int HadPoint, long PVPCredit)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestSelfGeneralListOK);
            PtPVPSelfGeneralList.Write(s, GeneralList);
            s.WriteInt(HadPoint);
            s.WriteLong(PVPCredit);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestSelfGeneralListFail(int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestSelfGeneralListFail);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The generals the named general may challenge (getType 0 by level, else by credit).
        /// </summary>
        public static byte[] OnRequestCanChallengeListOK(string GeneralName, int GetType, PtPVPEnemyGeneralList EnemyList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestCanChallengeListOK);
            s.WriteString(GeneralName);
            s.WriteInt(GetType);
            PtPVPEnemyGeneralList.Write(s, EnemyList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestCanChallengeListFail(string GeneralName, int GetType, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestCanChallengeListFail);
            s.WriteString(GeneralName);
            s.WriteInt(GetType);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// A tower general in full, to look at before a challenge.
        /// </summary>
        public static byte[] OnRequestChallengeInfoOK(string GeneralName, PtPVPGeneralInfo General)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestChallengeInfoOK);
            s.WriteString(GeneralName);
            PtPVPGeneralInfo.Write(s, General);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestChallengeInfoFail(string GeneralName, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestChallengeInfoFail);
            s.WriteString(GeneralName);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// One page of the credit ranking (Page counts from 0) and the number of pages.
        /// </summary>
        public static byte[] OnRequestPVPOrderOK(int Page, int Num, int TotalPage, PtPVPGeneralOrderList OrderList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPOrderOK);
            s.WriteInt(Page);
            s.WriteInt(Num);
            s.WriteInt(TotalPage);
            PtPVPGeneralOrderList.Write(s, OrderList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestPVPOrderFail(int Page, int Num, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPOrderFail);
            s.WriteInt(Page);
            s.WriteInt(Num);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// Goods bought in the tower shop: the new equipment's EquipUniqueID (0 for other goods) and
        /// the credit left.
        /// </summary>
        public static byte[] OnRequestPVPBuyGoodsOK(int GoodsID, int Num, int EquipUniqueID, long PVPCredit)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPBuyGoodsOK);
            s.WriteInt(GoodsID);
            s.WriteInt(Num);
            s.WriteInt(EquipUniqueID);
            s.WriteLong(PVPCredit);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestPVPBuyGoodsFail(int GoodsID, int Num, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPBuyGoodsFail);
            s.WriteInt(GoodsID);
            s.WriteInt(Num);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The general after learning the sealed book.
        /// </summary>
        public static byte[] OnRequestSealedBookLearnOK(int BookID, string GeneralName, PtPVPGeneralInfo General)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestSealedBookLearnOK);
            s.WriteInt(BookID);
            s.WriteString(GeneralName);
            PtPVPGeneralInfo.Write(s, General);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestSealedBookLearnFail(int BookID, string GeneralName, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestSealedBookLearnFail);
            s.WriteInt(BookID);
            s.WriteString(GeneralName);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The general after putting on the tower equipment.
        /// </summary>
        public static byte[] OnRequestPVPGeneralEquipOK(string GeneralName, int EquipID, int EquipPos, PtPVPGeneralInfo General)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPGeneralEquipOK);
            s.WriteString(GeneralName);
            s.WriteInt(EquipID);
            s.WriteInt(EquipPos);
            PtPVPGeneralInfo.Write(s, General);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestPVPGeneralEquipFail(string GeneralName, int EquipID, int EquipPos, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPGeneralEquipFail);
            s.WriteString(GeneralName);
            s.WriteInt(EquipID);
            s.WriteInt(EquipPos);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The general after taking off the tower equipment, which went back to the bag.
        /// </summary>
        public static byte[] OnRequestPVPGeneralUnEquipOK(string GeneralName, int EquipID, int EquipPos, PtPVPGeneralInfo General)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPGeneralUnEquipOK);
            s.WriteString(GeneralName);
            s.WriteInt(EquipID);
            s.WriteInt(EquipPos);
            PtPVPGeneralInfo.Write(s, General);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestPVPGeneralUnEquipFail(string GeneralName, int EquipID, int EquipPos, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPGeneralUnEquipFail);
            s.WriteString(GeneralName);
            s.WriteInt(EquipID);
            s.WriteInt(EquipPos);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// Every tower general of the named emperor.
        /// </summary>
        public static byte[] OnRequestPlayerPVPGeneralListOK(string EmperorName, PtPVPSelfGeneralList GeneralList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPlayerPVPGeneralListOK);
            s.WriteString(EmperorName);
            PtPVPSelfGeneralList.Write(s, GeneralList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestPlayerPVPGeneralListFail(string EmperorName, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPlayerPVPGeneralListFail);
            s.WriteString(EmperorName);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// One page (CurrPage counts from 0) of the tower generals with that shown name, best ranked first.
        /// </summary>
        public static byte[] OnRequestPVPGeneralListByShowNameOK(string GeneralShowName, int CurrPage, int PageNum, int TotalPage, PtPVPGeneralOrderList OrderList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPGeneralListByShowNameOK);
            s.WriteString(GeneralShowName);
            s.WriteInt(CurrPage);
            s.WriteInt(PageNum);
            s.WriteInt(TotalPage);
            PtPVPGeneralOrderList.Write(s, OrderList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestPVPGeneralListByShowNameFail(string GeneralShowName, int CurrPage, int PageNum, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPGeneralListByShowNameFail);
            s.WriteString(GeneralShowName);
            s.WriteInt(CurrPage);
            s.WriteInt(PageNum);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The day's fights are given back: the fights left and the money left.
        /// </summary>
        public static byte[] OnRequestResetFightTimesOK(int HadPoint, int Money)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestResetFightTimesOK);
            s.WriteInt(HadPoint);
            s.WriteInt(Money);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestResetFightTimesFail(int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestResetFightTimesFail);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// One fight of the general, by its record id.
        /// </summary>
        public static byte[] OnRequestFightRecordOK(string GeneralName, int RecordID, PtPVPFightResultInfo ResultInfo)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestFightRecordOK);
            s.WriteString(GeneralName);
            s.WriteInt(RecordID);
            PtPVPFightResultInfo.Write(s, ResultInfo);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestFightRecordFail(string GeneralName, int RecordID, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestFightRecordFail);
            s.WriteString(GeneralName);
            s.WriteInt(RecordID);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The renewed list of generals the named general may challenge.
        /// </summary>
        public static byte[] OnRequestReflashEnemyListOK(int CityID, string GeneralName, int Types, PtPVPEnemyGeneralList EnemyList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestReflashEnemyListOK);
            s.WriteInt(CityID);
            s.WriteString(GeneralName);
            s.WriteInt(Types);
            PtPVPEnemyGeneralList.Write(s, EnemyList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestReflashEnemyListFail(int CityID, string GeneralName, int Types, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestReflashEnemyListFail);
            s.WriteInt(CityID);
            s.WriteString(GeneralName);
            s.WriteInt(Types);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// Today's fights of the general: those it started, then those it was challenged in.
        /// </summary>
        public static byte[] OnRequestHadFightRecordListOK(string GeneralName, PtPVPSimpleFightResultList FightList, PtPVPSimpleFightResultList BeFightList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestHadFightRecordListOK);
            s.WriteString(GeneralName);
            PtPVPSimpleFightResultList.Write(s, FightList);
            PtPVPSimpleFightResultList.Write(s, BeFightList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestHadFightRecordListFail(string GeneralName, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestHadFightRecordListFail);
            s.WriteString(GeneralName);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The goods of the tower shop with their prices in credit, and the player's credit.
        /// </summary>
        public static byte[] OnRequestPVPShopGoodsListOK(PtPVPGoodsInTowerList GoodsList, long PVPCredit)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPShopGoodsListOK);
            PtPVPGoodsInTowerList.Write(s, GoodsList);
            s.WriteLong(PVPCredit);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestPVPShopGoodsListFail(int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestPVPShopGoodsListFail);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The general's bought tower effect: its rate, the seconds it still lasts and the money left.
        /// </summary>
        public static byte[] OnRequestGeneralPVPEffectOK(string GeneralName, int EffectRate, int EffectLeaveTimes, int Money)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestGeneralPVPEffectOK);
            s.WriteString(GeneralName);
            s.WriteInt(EffectRate);
            s.WriteInt(EffectLeaveTimes);
            s.WriteInt(Money);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestGeneralPVPEffectFail(string GeneralName, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestGeneralPVPEffectFail);
            s.WriteString(GeneralName);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The ranking entries of the named emperor's tower generals, best ranked first.
        /// </summary>
        public static byte[] OnRequestGeneralRankInfoByEmperorNameOK(string EmperorName, PtPVPGeneralOrderList OrderList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestGeneralRankInfoByEmperorNameOK);
            s.WriteString(EmperorName);
            PtPVPGeneralOrderList.Write(s, OrderList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestGeneralRankInfoByEmperorNameFail(string EmperorName, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestGeneralRankInfoByEmperorNameFail);
            s.WriteString(EmperorName);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }

        /// <summary>
        /// The tactic list taken for the general in the fight TacticID.
        /// </summary>
        public static byte[] OnRequestSetTacticOK(int TacticID, string GeneralName, PtTacticList TacticList)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestSetTacticOK);
            s.WriteInt(TacticID);
            s.WriteString(GeneralName);
            PtTacticList.Write(s, TacticList);
            return s.GetByteStream();
        }

        /// <summary>
        /// Why the request was refused: ErrorCode and ErrMsg after the request's fields.
        /// </summary>
        public static byte[] OnRequestSetTacticFail(int TacticID, string GeneralName, int ErrorCode, string ErrMsg)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequestSetTacticFail);
            s.WriteInt(TacticID);
            s.WriteString(GeneralName);
            s.WriteInt(ErrorCode);
            s.WriteString(ErrMsg);
            return s.GetByteStream();
        }
    }
}
