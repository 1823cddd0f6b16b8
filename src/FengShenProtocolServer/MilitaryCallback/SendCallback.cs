/*
 * Builds outgoing byte packets for military and city actions. Each static method creates a fresh
 * InStream, writes one constant int that differs from every other method's, then writes its
 * arguments in declaration order and returns GetByteStream(). Success methods carry the resulting
 * state, often through a Pt type's static Write. Failure methods start with errCode and errMsg and
 * then echo the request's identifying values, such as the city or coordinates. Nothing is kept
 * between calls, so the bytes depend only on the arguments, and a reader must consume the fields
 * in exactly the same sequence.
 */
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.MilitaryCallback
{
	/// <summary>
	/// Every method here allocates its own stream and touches no fields, so calls share nothing
	/// through this class.
	/// </summary>
	public class SendCallback
	{
        /// <summary>
        /// Layout is the constant, then cityID, then the full favorite record as serialized by
        /// PtFavoriteInfo.Write, so a change to that record's layout changes this packet as well.
        /// </summary>
        public static byte[] OnCollectMapPosOK(int cityID, PtFavoriteInfo favoriteInfo)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-111561619);
	        ins.WriteInt(cityID);
	        PtFavoriteInfo.Write(ins, favoriteInfo);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// The collect and modify failures share the same byte layout: errCode, errMsg, cityID,
        /// posX, posY, collectName. The leading constant is the only thing in the bytes that tells
        /// the two apart.
        /// </summary>
        public static byte[] OnCollectMapPosFail(int errCode, string errMsg, int cityID, int posX, int posY, string collectName)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(2079242238);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        ins.WriteInt(posX);
	        ins.WriteInt(posY);
	        ins.WriteString(collectName);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Same layout as OnCollectMapPosOK, with only the leading constant different.
        /// </summary>
        public static byte[] OnModifyFavoriteOK(int cityID, PtFavoriteInfo favoriteInfo)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(222854270);
	        ins.WriteInt(cityID);
	        PtFavoriteInfo.Write(ins, favoriteInfo);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnModifyFavoriteFail(int errCode, string errMsg, int cityID, int posX, int posY, string collectName)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-523518266);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        ins.WriteInt(posX);
	        ins.WriteInt(posY);
	        ins.WriteString(collectName);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// A delete is reported by position alone, with no favorite record: cityID, posX, posY.
        /// </summary>
        public static byte[] OnDeleteFavoriteOK(int cityID, int posX, int posY)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-1223642157);
	        ins.WriteInt(cityID);
	        ins.WriteInt(posX);
	        ins.WriteInt(posY);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Like the delete success, but prefixed with errCode and errMsg.
        /// </summary>
        public static byte[] OnDeleteFavoriteFail(int errCode, string errMsg, int cityID, int posX, int posY)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-1390352025);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        ins.WriteInt(posX);
	        ins.WriteInt(posY);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// cityID then treatPay, both written as ints.
        /// </summary>
        public static byte[] OnTreatInjuredSoldierOK(int cityID, int treatPay)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(482768353);
	        ins.WriteInt(cityID);
	        ins.WriteInt(treatPay);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// This is the shortest failure form (errCode, errMsg, cityID), and several later failure
        /// methods repeat it under their own constants.
        /// </summary>
        public static byte[] OnTreatInjuredSoldierFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1009961986);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Same shape as the treat success, with suasivePay in place of treatPay.
        /// </summary>
        public static byte[] OnSuasiveFleeSoldierOK(int cityID, int suasivePay)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-611527303);
	        ins.WriteInt(cityID);
	        ins.WriteInt(suasivePay);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnSuasiveFleeSoldierFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-2127488892);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// The two lists are written back to back with no count or separator added here. Any
        /// boundary between them comes only from how each list's Write encodes itself.
        /// </summary>
        public static byte[] OnSetDefenceTacticsOK(int cityID, PtCityDefenceTacticsList defenceTacticsList, PtGeneralAllotSoldierList generalAllotSoldierList)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-558888919);
	        ins.WriteInt(cityID);
	        PtCityDefenceTacticsList.Write(ins, defenceTacticsList);
	        PtGeneralAllotSoldierList.Write(ins, generalAllotSoldierList);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnSetDefenceTacticsFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(50963202);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Three ints follow the constant: cityID, needResumeNum, consumeNum.
        /// </summary>
        public static byte[] OnResumeSpyQueueOK(int cityID, int needResumeNum, int consumeNum)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1803855395);
	        ins.WriteInt(cityID);
	        ins.WriteInt(needResumeNum);
	        ins.WriteInt(consumeNum);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnResumeSpyQueueFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1824674942);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// The flag goes out through WriteBool right after cityID. The failure packet echoes the
        /// same flag, so the requested setting travels even when it was refused.
        /// </summary>
        public static byte[] OnAllowLeagueResidenceInOK(int cityID, bool allowResidenceIn)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-141113473);
	        ins.WriteInt(cityID);
	        ins.WriteBool(allowResidenceIn);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnAllowLeagueResidenceInFail(int errCode, string errMsg, int cityID, bool allowResidenceIn)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-654461808);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        ins.WriteBool(allowResidenceIn);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// dealMode is written last, after the variable-length field record, so it can only be read
        /// once the whole record has been consumed.
        /// </summary>
        public static byte[] OnGiveupCityOK(int cityID, PtMapFieldInfo field, int dealMode)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(259955110);
	        ins.WriteInt(cityID);
	        PtMapFieldInfo.Write(ins, field);
	        ins.WriteInt(dealMode);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// This method and OnEnslaveCityMiss both write three ints: the receiver's city first, then
        /// the other side's user and city. The laird and enslave roles are swapped between the two
        /// methods.
        /// </summary>
        public static byte[] OnLairdCityMiss(int enslaveCityID, int lairdUserID, int lairdCityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1004830987);
	        ins.WriteInt(enslaveCityID);
	        ins.WriteInt(lairdUserID);
	        ins.WriteInt(lairdCityID);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnEnslaveCityMiss(int lairdCityID, int enslaveUserID, int enslaveCityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1409204953);
	        ins.WriteInt(lairdCityID);
	        ins.WriteInt(enslaveUserID);
	        ins.WriteInt(enslaveCityID);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnGiveupCityFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-247697821);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Byte layout is identical to OnGiveupCityOK; only the constant differs.
        /// </summary>
        public static byte[] OnGiveupFieldOK(int cityID, PtMapFieldInfo field, int dealMode)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-1523470901);
	        ins.WriteInt(cityID);
	        PtMapFieldInfo.Write(ins, field);
	        ins.WriteInt(dealMode);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// This failure echoes the field coordinates rather than a field record.
        /// </summary>
        public static byte[] OnGiveupFieldFail(int errCode, string errMsg, int cityID, int fieldPosX, int fieldPosY)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1930620956);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        ins.WriteInt(fieldPosX);
	        ins.WriteInt(fieldPosY);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Writes oldCityID, then armyID as a string, then the city record followed by the field
        /// record.
        /// </summary>
        public static byte[] OnBuildCityOK(int oldCityID, string armyID, PtCityInfo city, PtMapFieldInfo field)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-1185919423);
	        ins.WriteInt(oldCityID);
	        ins.WriteString(armyID);
	        PtCityInfo.Write(ins, city);
	        PtMapFieldInfo.Write(ins, field);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// This failure has no cityID, only the field coordinates.
        /// </summary>
        public static byte[] OnBuildCityFail(int errCode, string errMsg, int fieldPosX, int fieldPosY)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(970515339);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(fieldPosX);
	        ins.WriteInt(fieldPosY);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// resourceID is written as a single byte, between the two city ids and levyNum.
        /// </summary>
        public static byte[] OnEnslaveLevyUponOK(int cityID, int enslaveCityID, byte resourceID, int levyNum)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1688761674);
	        ins.WriteInt(cityID);
	        ins.WriteInt(enslaveCityID);
	        ins.WriteByte(resourceID);
	        ins.WriteInt(levyNum);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// The levy and almsgiving failures share one layout: errCode, errMsg, cityID,
        /// enslaveCityID and the resourceID byte.
        /// </summary>
        public static byte[] OnEnslaveLevyUponFail(int errCode, string errMsg, int cityID, int enslaveCityID, byte resourceID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-629814870);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        ins.WriteInt(enslaveCityID);
	        ins.WriteByte(resourceID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Same prefix as the levy success, with one more int, addReputation, at the end.
        /// </summary>
        public static byte[] OnEnslaveAlmsgivingOK(int cityID, int enslaveCityID, byte resourceID, int almsgivingNum, int addReputation)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-416671263);
	        ins.WriteInt(cityID);
	        ins.WriteInt(enslaveCityID);
	        ins.WriteByte(resourceID);
	        ins.WriteInt(almsgivingNum);
	        ins.WriteInt(addReputation);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnEnslaveAlmsgivingFail(int errCode, string errMsg, int cityID, int enslaveCityID, byte resourceID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(2010578284);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        ins.WriteInt(enslaveCityID);
	        ins.WriteByte(resourceID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// cimeliaID and consumeNum follow cityID as plain ints.
        /// </summary>
        public static byte[] OnEnslaveRansomOK(int cityID, int cimeliaID, int consumeNum)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-95249934);
	        ins.WriteInt(cityID);
	        ins.WriteInt(cimeliaID);
	        ins.WriteInt(consumeNum);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnEnslaveRansomFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-88596911);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// reputation is sent as a string, not an int, before the field record.
        /// </summary>
        public static byte[] OnEnslaveReleaseOK(int lairdCityID, int enslaveCityID, string reputation, PtMapFieldInfo field)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(692256092);
	        ins.WriteInt(lairdCityID);
	        ins.WriteInt(enslaveCityID);
	        ins.WriteString(reputation);
	        PtMapFieldInfo.Write(ins, field);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnEnslaveReleaseFail(int errCode, string errMsg, int lairdCityID, int enslaveCityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(617592948);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(lairdCityID);
	        ins.WriteInt(enslaveCityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Carries only the two city ids, with no reputation or field record as in the release
        /// success.
        /// </summary>
        public static byte[] OnEnslaveReleaseMe(int lairdCityID, int enslaveCityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1074593162);
	        ins.WriteInt(lairdCityID);
	        ins.WriteInt(enslaveCityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Same fields and order as OnEnslaveReleaseOK, under a different constant.
        /// </summary>
        public static byte[] OnEnslaveAutoRelease(int lairdCityID, int enslaveCityID, string reputation, PtMapFieldInfo field)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1252409646);
	        ins.WriteInt(lairdCityID);
	        ins.WriteInt(enslaveCityID);
	        ins.WriteString(reputation);
	        PtMapFieldInfo.Write(ins, field);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// newFrozenEndTime is written as a string, in whatever format the caller built it.
        /// </summary>
        public static byte[] OnFrozenTimeExtensionOK(int cityID, string newFrozenEndTime, int cimeliaID, int consumeNum)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-1423289331);
	        ins.WriteInt(cityID);
	        ins.WriteString(newFrozenEndTime);
	        ins.WriteInt(cimeliaID);
	        ins.WriteInt(consumeNum);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnFrozenTimeExtensionFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1987097521);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Only cityID follows the constant.
        /// </summary>
        public static byte[] OnUnFrozenCityOK(int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-297446569);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        public static byte[] OnUnFrozenCityFail(int errCode, string errMsg, int cityID)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1104710305);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        ins.WriteInt(cityID);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// errCode and errMsg are written with no context values after them.
        /// </summary>
        public static byte[] OnFreeSlaveFail(int errCode, string errMsg)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(1883718174);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// The packet is the constant alone, with no payload.
        /// </summary>
        public static byte[] OnFreeSlaveSucc()
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-60051107);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Same two-field failure shape as OnFreeSlaveFail, under its own constant.
        /// </summary>
        public static byte[] OnRequestLairdQuestFail(int errCode, string errMsg)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(-1526778953);
	        ins.WriteInt(errCode);
	        ins.WriteString(errMsg);
	        return ins.GetByteStream();
        }
	
        /// <summary>
        /// Three ints in this order: slaveID, type, index.
        /// </summary>
        public static byte[] OnShowLairdQuest(int slaveID, int type, int index)
        {
	        InStream ins = new InStream();
	        ins.WriteInt(563173240);
	        ins.WriteInt(slaveID);
	        ins.WriteInt(type);
	        ins.WriteInt(index);
	        return ins.GetByteStream();
        }
}
}
