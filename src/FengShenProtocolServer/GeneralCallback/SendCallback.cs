/*
 * Builds the byte payloads for replies about generals, their equipment, horses and related item
 * use, with one static method per outcome. Each method creates a new InStream, writes a fixed int
 * constant first, then writes its arguments in a set order through the stream's typed writers or
 * the Write helpers of the Pt types, and returns GetByteStream(). Calls share no state and the
 * methods never call one another, so they can be used in any order and from separate requests.
 * Most requests have an OK builder and a Fail builder, and most Fail builders begin with errCode
 * and errMsg and then repeat the request's identifying fields.
 */
namespace FengShenProtocolServer.GeneralCallback
{
	using System;
	using VirtualWorld;
	using FengShenServer;
	using FengShenProtocolServer;
	
    /// <summary>
    /// Holds only static builders and no fields, so nothing here needs an instance and no call
    /// depends on an earlier one.
    /// </summary>
    public class SendCallback
    {
		#region general
		
		#region SceneGetGeneralsInHotel
		/// <summary>
		/// The general list is written after cityID by PtGeneralList.Write and nothing follows it,
		/// so the list's encoding forms the tail of this payload.
		/// </summary>
		public static byte[] OnRequestGetGeneralsInHotelOK(int cityID, PtGeneralList generalList)
		{
			InStream stream = new InStream();
			// Each builder writes its own leading constant before any field. The layout that
			// follows only makes sense paired with that constant, so a change to either one needs
			// a matching change on the reading side.
			stream.WriteInt(1783653798);
			stream.WriteInt(cityID);
	 		PtGeneralList.Write(stream, generalList);
			return stream.GetByteStream();
		} 
		/// <summary>
		/// The Fail layout is errCode, errMsg, cityID. No list is written, so only errMsg's length
		/// varies between payloads.
		/// </summary>
		public static byte[] OnRequestGetGeneralsInHotelFail(int errCode, string errMsg, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1768018816);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneRefreshGeneralsInHotel
		/// <summary>
		/// Starts with the same fields as the Get OK reply, cityID then the list. It then adds two
		/// trailing ints for the item spent on the refresh, so the two payloads differ in their
		/// last eight bytes of ints as well as in the constant.
		/// </summary>
		public static byte[] OnRequestRefreshGeneralsInHotelOK(int cityID, PtGeneralList generalList,int cimeliaID,int cimeliaConsumeNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1077907254);
			stream.WriteInt(cityID);
	 		PtGeneralList.Write(stream, generalList);
	 		stream.WriteInt(cimeliaID);//返回道具ID
	 		stream.WriteInt(cimeliaConsumeNum);//返回道具使用数量
			return stream.GetByteStream();
		}
		public static byte[] OnRequestRefreshGeneralsInHotelFail(int errCode, string errMsg, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(424180835);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneRecruitInHotelGeneral
		/// <summary>
		/// Sends one PtGeneralInfo rather than a PtGeneralList, so the reply carries just the
		/// recruited general's record after cityID.
		/// </summary>
		public static byte[] OnRequestRecruitInHotelGeneralOK(int cityID, PtGeneralInfo general)
		{
			InStream stream = new InStream();
			stream.WriteInt(2049109930);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, general);
			return stream.GetByteStream();
		}
		/// <summary>
		/// The common Fail layout is errCode, errMsg, cityID, generalName. Echoing the name lets
		/// the reply identify which general the failed request referred to. Several later Fail
		/// builders repeat this exact order.
		/// </summary>
		public static byte[] OnRequestRecruitInHotelGeneralFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1997266596);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneRecruitCaptivedGeneral
		/// <summary>
		/// Has the same field layout as the hotel recruit OK reply. Only the leading constant
		/// differs, so the two replies are told apart by that constant alone.
		/// </summary>
		public static byte[] OnRequestRecruitCaptivedGeneralOK(int cityID, PtGeneralInfo general)
		{
			InStream stream = new InStream();
			stream.WriteInt(1155985334);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, general);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Has the same field layout as the hotel recruit Fail reply, again differing only in its
		/// constant.
		/// </summary>
		public static byte[] OnRequestRecruitCaptivedGeneralFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-2144186451);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneFireGeneral
		/// <summary>
		/// Writes only the general's name after cityID and no PtGeneralInfo, because the reply
		/// names the general rather than sending its full record.
		/// </summary>
		public static byte[] OnRequestFireGeneralOK(int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-308731355);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		public static byte[] OnRequestFireGeneralFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(183045606);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneReleaseCaptivedGeneral
		/// <summary>
		/// Uses the same cityID-then-name layout as the fire OK reply.
		/// </summary>
		public static byte[] OnRequestReleaseCaptivedGeneralOK(int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(1553810902);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		public static byte[] OnRequestReleaseCaptivedGeneralFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-761563697);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneSetCityGuard
		/// <summary>
		/// The guard is identified by the name string passed in. This builder does not read or
		/// change any other guard data.
		/// </summary>
		public static byte[] OnRequestSetCityGuardOK(int cityID, string cityGuardName)
		{
			InStream stream = new InStream();
			stream.WriteInt(1626762853);
			stream.WriteInt(cityID);
			stream.WriteString(cityGuardName);
			return stream.GetByteStream();
		}
		public static byte[] OnRequestSetCityGuardFail(int errCode, string errMsg, int cityID, string cityGuardName)
		{
			InStream stream = new InStream();
			stream.WriteInt(669550669);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(cityGuardName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneChangeGeneralName
		/// <summary>
		/// The old generalName is written before newShowName. Swapping these two WriteString calls
		/// would swap the names as read, because both fields are strings and nothing else tells
		/// them apart.
		/// </summary>
		public static byte[] OnChangeGeneralNameOK(int cityID, string generalName, string newShowName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1715311844);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteString(newShowName);
			return stream.GetByteStream();
		}
		/// <summary>
		/// This Fail reply carries only errCode and errMsg, with no cityID or name, unlike most
		/// Fail builders in this class.
		/// </summary>
		public static byte[] OnChangeGeneralNameFail(int errCode, string errMsg)
		{
			InStream stream = new InStream();
			stream.WriteInt(1016353318);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneGetGenerals
		/// <summary>
		/// pageid and pagecount follow the list and are written exactly as passed. For example,
		/// page 2 of 5 appends the ints 2 and 5 after the list, and no range check happens here.
		/// </summary>
		public static byte[] OnRequestGetGeneralsOK(int cityID, PtGeneralList generalList, int pageid, int pagecount)
		{
			InStream stream = new InStream();
			stream.WriteInt(-149005153);
			stream.WriteInt(cityID);
	 		PtGeneralList.Write(stream, generalList);
			stream.WriteInt(pageid);
			stream.WriteInt(pagecount);	
			return stream.GetByteStream();
		}
		public static byte[] OnRequestGetGeneralsFail(int errCode, string errMsg, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-2124322217);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneGeneralUpgrade
		/// <summary>
		/// The tpc string is appended after the general record, so its position depends on how long
		/// the PtGeneralInfo encoding is.
		/// </summary>
		public static byte[] OnGeneralUpgradeOK(int cityID, PtGeneralInfo generalInfo, string tpc)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1040951509);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		stream.WriteString(tpc);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralUpgradeFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(1499607529);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneGeneralWashPoint
		/// <summary>
		/// The consumed item ID and count follow the updated general record. The wash-level and
		/// advanced-wash-level OK builders use this same layout with different constants.
		/// </summary>
		public static byte[] OnGeneralWashPointOK(int cityID, PtGeneralInfo generalInfo, int cimeliaID, int consumeNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(511471522);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		stream.WriteInt(cimeliaID);
	 		stream.WriteInt(consumeNum);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Uses the common Fail layout of errCode, errMsg, cityID, generalName.
		/// </summary>
		public static byte[] OnGeneralWashPointFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-71216166);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneGeneralWashLevel
		/// <summary>
		/// Has the same layout as the wash-point OK reply: cityID, general record, item ID, item
		/// count.
		/// </summary>
		public static byte[] OnGeneralWashLevelOK(int cityID, PtGeneralInfo generalInfo, int cimeliaID, int consumeNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(643311627);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		stream.WriteInt(cimeliaID);
	 		stream.WriteInt(consumeNum);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralWashLevelFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(645236815);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneGeneralAdvWashLevel
		/// <summary>
		/// Has the same layout again. Only the leading constant marks this as the advanced variant.
		/// </summary>
		public static byte[] OnGeneralAdvWashLevelOK(int cityID, PtGeneralInfo generalInfo, int cimeliaID, int consumeNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1701769304);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		stream.WriteInt(cimeliaID);
	 		stream.WriteInt(consumeNum);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralAdvWashLevelFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-554429824);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneGeneralSavePoint
		/// <summary>
		/// Sends only cityID and the updated record, with no item fields.
		/// </summary>
		public static byte[] OnGeneralSavePointOK(int cityID, PtGeneralInfo generalInfo)
		{
			InStream stream = new InStream();
			stream.WriteInt(2052506637);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralSavePointFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(1801700813);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneGeneralChangeGengu
		/// <summary>
		/// Uses the same four-part layout as the wash builders: city, record, item ID, consumed
		/// count.
		/// </summary>
		public static byte[] OnGeneralChangeGenguOK(int cityID, PtGeneralInfo generalInfo, int cimeliaID, int consumeNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(93479736);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		stream.WriteInt(cimeliaID);//返回道具ID
	 		stream.WriteInt(consumeNum);//返回道具使用数量
			return stream.GetByteStream();
		}
		/// <summary>
		/// Unlike the common Fail layout, this one ends with cimeliaID, so the failure reply still
		/// names the item the request tried to use.
		/// </summary>
		public static byte[] OnGeneralChangeGenguFail(int errCode, string errMsg, int cityID, string generalName, int cimeliaID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-2060519859);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(cimeliaID);//返回道具ID
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneSendGeneralCumulateEffect
		/// <summary>
		/// Not part of an OK/Fail pair. It starts with generalName instead of cityID and then
		/// writes the effect list through PtCumulateEffectList.Write.
		/// </summary>
		public static byte[] OnSendGeneralCumulateEffect(string generalName, PtCumulateEffectList cumulateEffectList)
		{
			InStream stream = new InStream();
			stream.WriteInt(913620644);
			stream.WriteString(generalName);
	 		PtCumulateEffectList.Write(stream, cumulateEffectList);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneGeneralGeneralLargess
		/// <summary>
		/// Has the same layout as the ChangeGengu OK reply, with a different constant.
		/// </summary>
		public static byte[] OnGeneralUseCimeliaOK(int cityID, PtGeneralInfo generalInfo, int cimeliaID, int consumeNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(935564671);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		stream.WriteInt(cimeliaID);//返回道具ID
	 		stream.WriteInt(consumeNum);//返回道具使用数量
			return stream.GetByteStream();
		}
		/// <summary>
		/// Has the same layout as the ChangeGengu Fail reply, ending with the item ID.
		/// </summary>
		public static byte[] OnGeneralUseCimeliaFail(int errCode, string errMsg, int cityID, string generalName, int cimeliaID)
		{
			InStream stream = new InStream();
			stream.WriteInt(345208200);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(cimeliaID);//返回道具ID
			return stream.GetByteStream();
		}
		/// <summary>
		/// expireTime is written as the caller formatted it, as one string after the two item ints.
		/// Nothing here parses or validates it.
		/// </summary>
		public static byte[] OnGeneralLargessOK(int cityID, PtGeneralInfo generalInfo, int largessID, int consumeNum, string expireTime)
		{
			InStream stream = new InStream();
			stream.WriteInt(91920483);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		stream.WriteInt(largessID);//返回道具ID
	 		stream.WriteInt(consumeNum);//返回道具使用数量
	 		stream.WriteString(expireTime);//时间字符串
			return stream.GetByteStream();
		}
		/// <summary>
		/// Ends with largessID, so the Fail reply echoes the item in the same way the cimelia Fail
		/// builders do.
		/// </summary>
		public static byte[] OnGeneralLargessFail(int errCode, string errMsg, int cityID, string generalName, int largessID)
		{
			InStream stream = new InStream();
			stream.WriteInt(412628325);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(largessID);//返回道具ID
			return stream.GetByteStream();
		}
		#endregion
		#region SceneOnGeneralExchange
		/// <summary>
		/// Carries only the name and the two new values, with no cityID and no full PtGeneralInfo.
		/// </summary>
		public static byte[] OnGeneralExchangeOK(string generalName, int newExp, int newPotential)
		{
			InStream stream = new InStream();
			stream.WriteInt(673511582);
			stream.WriteString(generalName);
			stream.WriteInt(newExp);
			stream.WriteInt(newPotential);
			return stream.GetByteStream();
		}
		/// <summary>
		/// This Fail reply has only the code and the message.
		/// </summary>
		public static byte[] OnGeneralExchangeFail(int errcode, string errMsg)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1055373090);
			stream.WriteInt(errcode);
			stream.WriteString(errMsg);
			return stream.GetByteStream();
		}
		#endregion
		
		#region SceneGeneralAllotSoldier
		/// <summary>
		/// The eight fields are written in parameter order: cityID, generalName, leadSoldierID,
		/// leadSoldierNum, autoSupplySoldier, lastLeadCitySoldierID, lastLeadCitySoldierCurrNum,
		/// newLeadCitySoldierCurrNum. The bool is written with WriteBool between two ints, so
		/// changing its position shifts every later field.
		/// </summary>
		public static byte[] OnGeneralAllotSoldierOK(int cityID, string generalName, int leadSoldierID, int leadSoldierNum, 
			                                         bool autoSupplySoldier, int lastLeadCitySoldierID, int lastLeadCitySoldierCurrNum, 
			                                         int newLeadCitySoldierCurrNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1998055318);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);		
			stream.WriteInt(leadSoldierID);
			stream.WriteInt(leadSoldierNum);
			stream.WriteBool(autoSupplySoldier);
			stream.WriteInt(lastLeadCitySoldierID);
			stream.WriteInt(lastLeadCitySoldierCurrNum);
			stream.WriteInt(newLeadCitySoldierCurrNum);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralAllotSoldierFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(2012009350);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		
		#region SceneGeneralEquip
		/// <summary>
		/// The general record is written before the equip record. Both helpers append to the same
		/// stream, so their order here fixes the order in which they must be read.
		/// </summary>
		public static byte[] OnGeneralEquipOK(int cityID, PtGeneralInfo general, PtGeneralEquipInfo generalEquip)
		{
			InStream stream = new InStream();
			stream.WriteInt(214643129);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, general);
	 		PtGeneralEquipInfo.Write(stream, generalEquip);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Writes only armyID, as a string, after its constant.
		/// </summary>
		public static byte[] OnGeneralAllotSoldierElflandOK(string armyID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1741620394);
			stream.WriteString(armyID);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Uses errCode, errMsg and then cityID, with no general name.
		/// </summary>
		public static byte[] OnGeneralAllotSoldierElflandFail(int errCode, string errMsg, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-33185259);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		/// <summary>
		/// equipPos is written with WriteByte to match its byte type, not with WriteInt.
		/// equipUniqueID comes just before it.
		/// </summary>
		public static byte[] OnGeneralEquipFail(int errCode, string errMsg, int cityID, string generalName, int equipUniqueID, byte equipPos)
		{
			InStream stream = new InStream();
			stream.WriteInt(711131895);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(equipUniqueID);
			stream.WriteByte(equipPos);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneGeneralUnEquip
		/// <summary>
		/// The removed item is sent in its bag form, PtBagEquipInfo, between the general record and
		/// the trailing equipPos byte.
		/// </summary>
		public static byte[] OnGeneralUnEquipOK(int cityID, PtGeneralInfo general, PtBagEquipInfo bagEquip, byte equipPos)
		{
			InStream stream = new InStream();
			stream.WriteInt(-139111922);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, general);
	 		PtBagEquipInfo.Write(stream, bagEquip);
			stream.WriteByte(equipPos);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralUnEquipFail(int errCode, string errMsg, int cityID, string generalName, int equipUniqueID, byte equipPos)
		{
			InStream stream = new InStream();
			stream.WriteInt(-204589796);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(equipUniqueID);
			stream.WriteByte(equipPos);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneBagEquipInlayGem
		/// <summary>
		/// The OK reply carries its own success flag first. The consumed list and the received list
		/// follow, and both share the PtIntList type, so only their order tells them apart.
		/// </summary>
		public static byte[] OnBagEquipInlayGemOK(bool inlaySucc, PtBagEquipInfo bagEquip, PtIntList consumeList, PtIntList receiveList)
		{
			InStream stream = new InStream();
			stream.WriteInt(979813431);
			stream.WriteBool(inlaySucc);
	 		PtBagEquipInfo.Write(stream, bagEquip);
	 		PtIntList.Write(stream, consumeList);
	 		PtIntList.Write(stream, receiveList);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Echoes every request input: the equipment ID, three gem IDs, and two rune flags written
		/// as bools.
		/// </summary>
		public static byte[] OnBagEquipInlayGemFail(int errCode, string errMsg, int equipUniqueID, int inlayGemID1, int inlayGemID2, int inlayGemID3, bool useRune1, bool useRune2)
		{
			InStream stream = new InStream();
			stream.WriteInt(-474837103);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(equipUniqueID);
			stream.WriteInt(inlayGemID1);
			stream.WriteInt(inlayGemID2);
			stream.WriteInt(inlayGemID3);
			stream.WriteBool(useRune1);
			stream.WriteBool(useRune2);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneRepairGeneralEquip
		/// <summary>
		/// Sends generalName as a string and also the full PtGeneralInfo, followed by the single
		/// repaired equip record.
		/// </summary>
		public static byte[] OnRepairGeneralEquipOK(int cityID, string generalName, PtGeneralInfo general, PtGeneralEquipInfo generalEquip)
		{
			InStream stream = new InStream();
			stream.WriteInt(-796564620);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
	 		PtGeneralInfo.Write(stream, general);
	 		PtGeneralEquipInfo.Write(stream, generalEquip);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Ends with equipUniqueID so the failure reply names the item.
		/// </summary>
		public static byte[] OnRepairGeneralEquipFail(int errCode, string errMsg, int cityID, string generalName, int equipUniqueID)
		{
			InStream stream = new InStream();
			stream.WriteInt(1097349355);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(equipUniqueID);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneRepairAllGeneralEquip
		/// <summary>
		/// Same as the single repair reply, except that the whole equip set is written with
		/// PtGeneralEquipList.
		/// </summary>
		public static byte[] OnRepairAllGeneralEquipOK(int cityID, string generalName, PtGeneralInfo general, PtGeneralEquipList generalEquipList)
		{
			InStream stream = new InStream();
			stream.WriteInt(1324500094);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
	 		PtGeneralInfo.Write(stream, general);
	 		PtGeneralEquipList.Write(stream, generalEquipList);
			return stream.GetByteStream();
		}
		public static byte[] OnRepairAllGeneralEquipFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(352733654);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		
		#region SceneRevampGeneralEquip
		/// <summary>
		/// consumeMoney comes last, after the equip record, exactly as the caller computed it.
		/// </summary>
		public static byte[] OnRevampGeneralEquipOK(int cityID, string generalName, PtGeneralInfo general, PtGeneralEquipInfo generalEquip,int consumeMoney)
		{
			InStream stream = new InStream();
			stream.WriteInt(1963017552);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
	 		PtGeneralInfo.Write(stream, general);
	 		PtGeneralEquipInfo.Write(stream, generalEquip);
	 		stream.WriteInt(consumeMoney);
			return stream.GetByteStream();
		}
		public static byte[] OnRevampGeneralEquipFail(int errCode, string errMsg, int cityID, string generalName, int equipUniqueID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1756221723);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(equipUniqueID);
			return stream.GetByteStream();
		}
		#endregion		
		#region SceneRevampAllGeneralEquip
		/// <summary>
		/// Uses the list form of the revamp reply, with consumeMoney again trailing.
		/// </summary>
		public static byte[] OnRevampAllGeneralEquipOK(int cityID, string generalName, PtGeneralInfo general, PtGeneralEquipList generalEquipList, int consumeMoney)
		{
			InStream stream = new InStream();
			stream.WriteInt(-678290953);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
	 		PtGeneralInfo.Write(stream, general);
	 		PtGeneralEquipList.Write(stream, generalEquipList);
	 		stream.WriteInt(consumeMoney);
			return stream.GetByteStream();
		}
		public static byte[] OnRevampAllGeneralEquipFail(int errCode, string errMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(1924576001);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		#endregion		
		
		#region SceneBagEquipForging
		/// <summary>
		/// All three flags are always written, in the order forgingSucc, degrade, equipMiss,
		/// whatever their values. The bag item record and the consumed list follow them.
		/// </summary>
		public static byte[] OnBagEquipForgingOK(bool forgingSucc, bool degrade, bool equipMiss, PtBagEquipInfo bagEquip, PtIntList consumeList)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1674362058);
			stream.WriteBool(forgingSucc);
			stream.WriteBool(degrade);
			stream.WriteBool(equipMiss);
	 		PtBagEquipInfo.Write(stream, bagEquip);
	 		PtIntList.Write(stream, consumeList);
			return stream.GetByteStream();
		}
		/// <summary>
		/// The three rune flags are bools written in order after the two material counts.
		/// </summary>
		public static byte[] OnBagEquipForgingFail(int errCode, string errMsg, int equipUniqueID, int normalMaterialNum, int advanceMaterialNum, bool useRune1, bool useRune2, bool useRune3)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1291706162);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(equipUniqueID);
			stream.WriteInt(normalMaterialNum);
			stream.WriteInt(advanceMaterialNum);
			stream.WriteBool(useRune1);
			stream.WriteBool(useRune2);
			stream.WriteBool(useRune3);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneGeneralRefine
		/// <summary>
		/// backMsg is written first, before cityID. This differs from the other OK builders, which
		/// put cityID right after the constant.
		/// </summary>
		public static byte[] OnGeneralRefineOK(string backMsg, int cityID, string generalName)
		{
			InStream stream = new InStream();
			stream.WriteInt(1617044205);
			stream.WriteString(backMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralRefineFail(int errCode, string errMsg)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1299803599);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneGeneralMetempsychosis
		/// <summary>
		/// Like the forging and inlay OK replies, this one starts with a success flag, followed by
		/// the city, the general record and the consumed list.
		/// </summary>
		public static byte[] OnGeneralMetempsychosisOK(bool metempsychosisSucc, int cityID, PtGeneralInfo generalInfo, PtIntList consumeList)
		{
			InStream stream = new InStream();
			stream.WriteInt(435637520);
			stream.WriteBool(metempsychosisSucc);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		PtIntList.Write(stream, consumeList);
			return stream.GetByteStream();
		}
		/// <summary>
		/// The rune arguments here are ints written with WriteInt. The inlay and forging Fail
		/// builders write their rune flags as bools instead.
		/// </summary>
		public static byte[] OnGeneralMetempsychosisFail(int errCode, string errMsg, int cityID, string generalName, int furnaceID, int useRune1, 
			                                             int useRune2, int useRune3)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1532820985);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(furnaceID);
			stream.WriteInt(useRune1);
			stream.WriteInt(useRune2);
			stream.WriteInt(useRune3);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneGeneralTransformWork
		public static byte[] OnGeneralTransformWorkOK(int cityID, PtGeneralInfo generalInfo, PtIntList consumeList)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1288888623);
			stream.WriteInt(cityID);
	 		PtGeneralInfo.Write(stream, generalInfo);
	 		PtIntList.Write(stream, consumeList);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Carries errCode and cityID only, with no message string.
		/// </summary>
		public static byte[] OnGeneralTransformWorkFail(int errCode, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1603517543);
			stream.WriteInt(errCode);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneHorseInStable
		/// <summary>
		/// horseNum is passed and written separately after the list. This builder does not derive
		/// it from horseList.
		/// </summary>
		public static byte[] OnHorseInStableOK(int cityID, PtBagEquipList horseList, int horseNum)
		{
			InStream stream = new InStream();
			stream.WriteInt(718901636);
			stream.WriteInt(cityID);
	 		PtBagEquipList.Write(stream, horseList);
			stream.WriteInt(horseNum);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Sends only the code and the city.
		/// </summary>
		public static byte[] OnHorseInStableFail(int errCode, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(1120968702);
			stream.WriteInt(errCode);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneBuyHorseInStable
		/// <summary>
		/// Sends the bought horse as a single PtBagEquipInfo after cityID.
		/// </summary>
		public static byte[] OnBuyHorseInStableOK(int cityID, PtBagEquipInfo horseInfo)
		{
			InStream stream = new InStream();
			stream.WriteInt(1963888249);
			stream.WriteInt(cityID);
	 		PtBagEquipInfo.Write(stream, horseInfo);
			return stream.GetByteStream();
		}
		public static byte[] OnBuyHorseInStableFail(int errCode, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(1950852818);
			stream.WriteInt(errCode);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneElflandInfo
		/// <summary>
		/// Writes three plain ints in order: city, elfland, goods.
		/// </summary>
		public static byte[] OnReflashElflandFieldOK(int cityID, int elflandID, int goodsID)
		{
			InStream stream = new InStream();
			stream.WriteInt(1902621634);
			stream.WriteInt(cityID);
			stream.WriteInt(elflandID);
			stream.WriteInt(goodsID);
			return stream.GetByteStream();
		}
		public static byte[] OnReflashElflandFieldFail(int errCode, int cityID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1043603562);
			stream.WriteInt(errCode);
			stream.WriteInt(cityID);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneGeneralFavorName
		/// <summary>
		/// CurrPoint and NextPoint are written after the two strings, as given.
		/// </summary>
		public static byte[] OnRequestGeneralFavorNameOK(int cityID, string generalName, string favorName, int CurrPoint, int NextPoint)
		{
			InStream stream = new InStream();
			stream.WriteInt(-693107163);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteString(favorName);
			stream.WriteInt(CurrPoint);
			stream.WriteInt(NextPoint);
			return stream.GetByteStream();
		}
		/// <summary>
		/// Puts the error value last, after cityID and generalName, and writes no message. This is
		/// the reverse of the errCode-first Fail builders.
		/// </summary>
		public static byte[] OnRequestGeneralFavorNameFail(int cityID, string generalName, int errID)
		{
			InStream stream = new InStream();
			stream.WriteInt(1070017791);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(errID);
			return stream.GetByteStream();
		}
		#endregion
		#region SceneGeneralRefine2
		/// <summary>
		/// goodIDList is sent as a single string as given, not as a PtIntList.
		/// </summary>
		public static byte[] OnGeneralRefineGoodsListOK(int cityID,string generalName, int boxID, string goodIDList)
		{
			InStream stream = new InStream();
			stream.WriteInt(2063571970);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(boxID);
			stream.WriteString(goodIDList);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralRefineGoodsListFail(int cityID, string generalName, int errID)
		{
			InStream stream = new InStream();
			stream.WriteInt(-384011195);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
			stream.WriteInt(errID);
			return stream.GetByteStream();
		}

		/// <summary>
		/// Carries only the login name string.
		/// </summary>
		public static byte[] OnGeneralRefineCheckOK(string LoginName)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1273481480);
			stream.WriteString(LoginName);
			return stream.GetByteStream();
		}
		/// <summary>
		/// The login name comes first and the error value follows it.
		/// </summary>
		public static byte[] OnGeneralRefineCheckFail(string LoginName, int errID)
		{
			InStream stream = new InStream();
			stream.WriteInt(711960464);
			stream.WriteString(LoginName);
			stream.WriteInt(errID);
			return stream.GetByteStream();
		}
		#endregion
		#region RequestGeneralMoneyExchangePotential
		/// <summary>
		/// GeneralInfo is written last, after Money and Potential. Most other builders place the
		/// record straight after the city and name.
		/// </summary>
		public static byte[] OnGeneralMoneyExchangePotentialOK(int CityID, string GeneralName, int Money,int Potential, PtGeneralInfo GeneralInfo)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1663486025);
			stream.WriteInt(CityID);
			stream.WriteString(GeneralName);
			stream.WriteInt(Money);
			stream.WriteInt(Potential);
			PtGeneralInfo.Write(stream, GeneralInfo);
			return stream.GetByteStream();
		}
		/// <summary>
		/// errCode is written last here, after the city and the name.
		/// </summary>
		public static byte[] OnGeneralMoneyExchangePotentialFail(int CityID, string GeneralName, int errCode)
		{
			InStream stream = new InStream();
			stream.WriteInt(-839724591);
			stream.WriteInt(CityID);
			stream.WriteString(GeneralName);
			stream.WriteInt(errCode);
			return stream.GetByteStream();
		}
		#endregion
		#region RequestGeneralExchangePotentialInfo
		/// <summary>
		/// Uses the same first four fields as the money-exchange OK reply, but without the general
		/// record.
		/// </summary>
		public static byte[] OnGeneralExchangePotentialInfoOK(int CityID, string GeneralName, int Money, int Potential)
		{
			InStream stream = new InStream();
			stream.WriteInt(1859088219);
			stream.WriteInt(CityID);
			stream.WriteString(GeneralName);
			stream.WriteInt(Money);
			stream.WriteInt(Potential);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralExchangePotentialInfoFail(int CityID, string GeneralName, int errCode)
		{
			InStream stream = new InStream();
			stream.WriteInt(-180509789);
			stream.WriteInt(CityID);
			stream.WriteString(GeneralName);
			stream.WriteInt(errCode);
			return stream.GetByteStream();
		}
		#endregion
		#region RequestGetGeneralListInfo
		/// <summary>
		/// The name comes first, then the two ints, then the skill list through
		/// PtGeneralSkillInfoList.Write.
		/// </summary>
		public static byte[] OnGetGeneralListInfoOK(string name, int Type, int ProfessionType, PtGeneralSkillInfoList SkillList)
		{
			InStream stream = new InStream();
			stream.WriteInt(-1196949307);
			stream.WriteString(name);
			stream.WriteInt(Type);
			stream.WriteInt(ProfessionType);
			PtGeneralSkillInfoList.Write(stream, SkillList);
			return stream.GetByteStream();
		}
		public static byte[] OnGetGeneralListInfoFail(string name, int ErrCode)
		{
			InStream stream = new InStream();
			stream.WriteInt(690846153);
			stream.WriteString(name);
			stream.WriteInt(ErrCode);
			return stream.GetByteStream();
		}
		#endregion
		#region RequestGeneralFavor
		/// <summary>
		/// The tps string follows the general record, so its position depends on the size of that
		/// record.
		/// </summary>
		public static byte[] OnGeneralFavorOK(string generalName, PtGeneralInfo general, string tps)
		{
			InStream stream = new InStream();
			stream.WriteInt(-2129562991);
			stream.WriteString(generalName);
	 		PtGeneralInfo.Write(stream, general);
	 		stream.WriteString(tps);
			return stream.GetByteStream();
		}
		public static byte[] OnGeneralFavorFail(int errCode, string errMsg)
		{
			InStream stream = new InStream();
			stream.WriteInt(-214010845);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			return stream.GetByteStream();
		}
		#endregion
		
		#region RequestGeneralPotential
		/// <summary>
		/// Writes cityID and generalName, then the full updated record.
		/// </summary>
		public static byte[] OnGeneralPotentialOK(int cityID, string generalName, PtGeneralInfo general)
		{
			InStream stream = new InStream();
			stream.WriteInt(1208801000);
			stream.WriteInt(cityID);
			stream.WriteString(generalName);
	 		PtGeneralInfo.Write(stream, general);
			return stream.GetByteStream();
		}
		/// <summary>
		/// This Fail reply has only the code and the message.
		/// </summary>
		public static byte[] OnGeneralPotentialFail(int errCode, string errMsg)
		{
			InStream stream = new InStream();
			stream.WriteInt(798498503);
			stream.WriteInt(errCode);
			stream.WriteString(errMsg);
			return stream.GetByteStream();
		}
		#endregion
		#endregion
	}
}
