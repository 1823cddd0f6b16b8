/*
 * Decodes one client request about generals, equipment, horses and related actions from a byte
 * array and passes its fields to an IReceiveRequest handler. Parse wraps the bytes in an
 * OutStream, reads a leading int request id and uses a switch to pick one static __parse helper.
 * That helper reads its fields from the same stream in a fixed order and calls the matching
 * receiver method with those values plus the caller's session id. The stream's read position is
 * the only shared state, so each read picks up where the previous one stopped. An id with no case
 * returns false, and no handler runs.
 */
using System;
using VirtualWorld;
using FengShenServer;
namespace FengShenProtocolServer
{
namespace GeneralRequest
{
	/// <summary>
	/// Has only static members and no fields, so it keeps no state between Parse calls and needs no
	/// instance.
	/// </summary>
	public sealed class ReceiveRequest
	{
		/// <summary>
		/// Reads a single int, the stand type, and forwards it unchecked. For a body holding the
		/// int 2, the call is OnRequestGetGeneralsInHotel(2, sessionID).
		/// </summary>
		public static void __parseRequestGetGeneralsInHotel(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			receiver.OnRequestGetGeneralsInHotel(__param_StandType, sessionID);
		}

		/// <summary>
		/// Has the same layout as the hotel listing request: one stand-type int. Any bytes after it
		/// are left unread.
		/// </summary>
		public static void __parseRequestRefreshGeneralsInHotel(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			receiver.OnRequestRefreshGeneralsInHotel(__param_StandType, sessionID);
		}

		/// <summary>
		/// The int must be read before the string, matching wire order. If the two reads were
		/// swapped, the stand type's bytes would be taken as part of the general id string and
		/// every later value would shift.
		/// </summary>
		public static void __parseRequestRecruitInHotelGeneral(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnRequestRecruitInHotelGeneral(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Has the same stand-type-then-string layout as the in-hotel recruit, but it is dispatched
		/// to its own receiver method.
		/// </summary>
		public static void __parseRequestRecruitCaptivedGeneral(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_CaptivedGeneralID = os.ReadString();
			receiver.OnRequestRecruitCaptivedGeneral(__param_StandType, __param_CaptivedGeneralID, sessionID);
		}

		/// <summary>
		/// Reads stand type, then general id, with no further fields.
		/// </summary>
		public static void __parseRequestFireGeneral(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnRequestFireGeneral(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Shares the fire request's int-then-string layout. Only the id read in Parse tells the
		/// two apart.
		/// </summary>
		public static void __parseRequestReleaseCaptivedGeneral(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnRequestReleaseCaptivedGeneral(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// The string in the usual general-id slot is handed over as the carbon-copy general id.
		/// </summary>
		public static void __parseRequestSetCityGuard(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_CarbonCopyGeneralID = os.ReadString();
			receiver.OnRequestSetCityGuard(__param_StandType, __param_CarbonCopyGeneralID, sessionID);
		}

		/// <summary>
		/// Reads two strings back to back, general id first and new name second. Nothing else
		/// distinguishes them, so their order on the wire decides which value is which.
		/// </summary>
		public static void __parseChangeGeneralName(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			string __param_Name = os.ReadString();
			receiver.OnChangeGeneralName(__param_StandType, __param_GeneralID, __param_Name, sessionID);
		}

		/// <summary>
		/// Reads only the stand type, like the hotel listing requests, but calls a different
		/// receiver method.
		/// </summary>
		public static void __parseRequestGetGenerals(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			receiver.OnRequestGetGenerals(__param_StandType, sessionID);
		}

		/// <summary>
		/// Reads stand type, then general id. Any level check is left to the handler.
		/// </summary>
		public static void __parseGeneralUpgrade(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnGeneralUpgrade(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Uses the same two-field layout as the upgrade request.
		/// </summary>
		public static void __parseGeneralWashPoint(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnGeneralWashPoint(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Reads int, string, int. The trailing int is passed as an attribute cimelia id, whereas
		/// the advanced variant and the cimelia-use request name the same slot a template id.
		/// </summary>
		public static void __parseGeneralWashLevel(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_AttributeCimeliaID = os.ReadInt();
			receiver.OnGeneralWashLevel(__param_StandType, __param_GeneralID, __param_AttributeCimeliaID, sessionID);
		}

		/// <summary>
		/// Reads the same three fields as the plain wash-level request but goes to the advanced
		/// handler.
		/// </summary>
		public static void __parseGeneralAdvWashLevel(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_AttrCimeliaTempleteID = os.ReadInt();
			receiver.OnGeneralAdvWashLevel(__param_StandType, __param_GeneralID, __param_AttrCimeliaTempleteID, sessionID);
		}

		/// <summary>
		/// Reads five fields in order: stand type, general id, then three ints passed as sol id,
		/// count and prop id. None is range-checked here, so a zero or negative count reaches the
		/// handler as sent.
		/// </summary>
		public static void __parseGeneralSavePoint(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_SolId = os.ReadInt();
			int __param_Count = os.ReadInt();
			int __param_PropID = os.ReadInt();
			receiver.OnGeneralSavePoint(__param_StandType, __param_GeneralID, __param_SolId, __param_Count, __param_PropID, sessionID);
		}

		/// <summary>
		/// The string in second place is forwarded as computeParam rather than a general id, and
		/// the final int as guguNums.
		/// </summary>
		public static void __parseGeneralChangeGengu(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_computeParam = os.ReadString();
			int __param_guguNums = os.ReadInt();
			receiver.OnGeneralChangeGengu(__param_StandType, __param_computeParam, __param_guguNums, sessionID);
		}

		/// <summary>
		/// Unlike most requests in this class, no stand type comes first: the body is only the
		/// general id string.
		/// </summary>
		public static void __parseRequestGeneralCumulateEffect(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			string __param_GeneralID = os.ReadString();
			receiver.OnRequestGeneralCumulateEffect(__param_GeneralID, sessionID);
		}

		/// <summary>
		/// Reads stand type, general id and a template id int, the same shape as the advanced
		/// wash-level request.
		/// </summary>
		public static void __parseGeneralUseCimelia(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_AttrCimeliaTempleteID = os.ReadInt();
			receiver.OnGeneralUseCimelia(__param_StandType, __param_GeneralID, __param_AttrCimeliaTempleteID, sessionID);
		}

		/// <summary>
		/// NumPoint is forwarded unchecked, so zero or negative values reach OnGeneralLargess
		/// unchanged.
		/// </summary>
		public static void __parseGeneralLargess(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_NumPoint = os.ReadInt();
			receiver.OnGeneralLargess(__param_StandType, __param_GeneralID, __param_NumPoint, sessionID);
		}

		/// <summary>
		/// After the soldier id and count, a trailing bool IsAllot is read. One receiver method
		/// receives both values of that flag.
		/// </summary>
		public static void __parseGeneralAllotSoldier(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_SoldierID = os.ReadInt();
			int __param_SoldierNum = os.ReadInt();
			bool __param_IsAllot = os.ReadBool();
			receiver.OnGeneralAllotSoldier(__param_StandType, __param_GeneralID, __param_SoldierID, __param_SoldierNum, __param_IsAllot, sessionID);
		}

		/// <summary>
		/// Has no stand type. After the general id, the rest of the body is decoded by
		/// AlloSolderInfoList.Read, which must assign its out parameter, so the null initializer is
		/// always replaced before the receiver call.
		/// </summary>
		public static void __parseGeneralAllotSoldierElfland(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			string __param_GeneralID = os.ReadString();
			FengShenServer.AlloSolderInfoList __param_list = null;
			FengShenServer.AlloSolderInfoList.Read(os, out __param_list);
			receiver.OnGeneralAllotSoldierElfland(__param_GeneralID, __param_list, sessionID);
		}

		/// <summary>
		/// The int after the general id is a bag id. It is followed by a one-byte material type,
		/// read with ReadByte rather than ReadInt.
		/// </summary>
		public static void __parseGeneralEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_BagID = os.ReadInt();
			byte __param_MaterType = os.ReadByte();
			receiver.OnGeneralEquip(__param_StandType, __param_GeneralID, __param_BagID, __param_MaterType, sessionID);
		}

		/// <summary>
		/// Mirrors the equip request, except the int slot holds an equip index rather than a bag
		/// id. The trailing byte is read the same way.
		/// </summary>
		public static void __parseGeneralUnEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_EquipIndex = os.ReadInt();
			byte __param_MaterType = os.ReadByte();
			receiver.OnGeneralUnEquip(__param_StandType, __param_GeneralID, __param_EquipIndex, __param_MaterType, sessionID);
		}

		/// <summary>
		/// No general id is read. The equipment and the gem are addressed by bag ids, then come a
		/// hole id and two flags, auto-buy before replace.
		/// </summary>
		public static void __parseBagEquipInlayGem(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			int __param_EquipBagID = os.ReadInt();
			int __param_GemBagID = os.ReadInt();
			int __param_HoleID = os.ReadInt();
			bool __param_IsAutoBuy = os.ReadBool();
			bool __param_IsReplace = os.ReadBool();
			receiver.OnBagEquipInlayGem(__param_StandType, __param_EquipBagID, __param_GemBagID, __param_HoleID, __param_IsAutoBuy, __param_IsReplace, sessionID);
		}

		/// <summary>
		/// The single-item repair reads an equip bag id after the general id. The all-equipment
		/// variant below stops at the general id.
		/// </summary>
		public static void __parseRepairGeneralEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_EquipBagID = os.ReadInt();
			receiver.OnRepairGeneralEquip(__param_StandType, __param_GeneralID, __param_EquipBagID, sessionID);
		}

		/// <summary>
		/// Reads only stand type and general id. The handler decides which of that general's
		/// equipment is affected.
		/// </summary>
		public static void __parseRepairAllGeneralEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnRepairAllGeneralEquip(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Uses the same layout as the single-item repair: stand type, general id, equip bag id.
		/// </summary>
		public static void __parseRevampGeneralEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_EquipBagID = os.ReadInt();
			receiver.OnRevampGeneralEquip(__param_StandType, __param_GeneralID, __param_EquipBagID, sessionID);
		}

		/// <summary>
		/// Uses the same two-field layout as the repair-all request.
		/// </summary>
		public static void __parseRevampAllGeneralEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnRevampAllGeneralEquip(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Reads stand type and two bag ids, then three bools in the fixed order auto-buy,
		/// use-silver, show-tip.
		/// </summary>
		public static void __parseBagEquipForging(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			int __param_EquipBagID = os.ReadInt();
			int __param_StoneBagID = os.ReadInt();
			bool __param_IsAutoBuy = os.ReadBool();
			bool __param_IsUseSilver = os.ReadBool();
			bool __param_IsShowTip = os.ReadBool();
			receiver.OnBagEquipForging(__param_StandType, __param_EquipBagID, __param_StoneBagID, __param_IsAutoBuy, __param_IsUseSilver, __param_IsShowTip, sessionID);
		}

		/// <summary>
		/// Reads stand type, then general id.
		/// </summary>
		public static void __parseGeneralRefine(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnGeneralRefine(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Reads six fields. The driver general id is read as a string, but the destiny general id
		/// is read with ReadInt, so the sender must encode the two ids differently.
		/// </summary>
		public static void __parseGeneralMetempsychosis(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_DriverGeneralID = os.ReadString();
			int __param_DriverCardType = os.ReadInt();
			int __param_DriverBagID = os.ReadInt();
			int __param_DestinyGeneralStandType = os.ReadInt();
			int __param_DestinyGeneralID = os.ReadInt();
			receiver.OnGeneralMetempsychosis(__param_StandType, __param_DriverGeneralID, __param_DriverCardType, __param_DriverBagID, __param_DestinyGeneralStandType, __param_DestinyGeneralID, sessionID);
		}

		/// <summary>
		/// The third field is an int status, forwarded without interpretation.
		/// </summary>
		public static void __parseGeneralTransformWork(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			int __param_Status = os.ReadInt();
			receiver.OnGeneralTransformWork(__param_StandType, __param_GeneralID, __param_Status, sessionID);
		}

		/// <summary>
		/// A position index replaces the usual stand type and general id. A stream whose id is
		/// 36351218, followed by an int and a bool, ends up here as OnHorseInStable(index, flag,
		/// sessionID).
		/// </summary>
		public static void __parseHorseInStable(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_PosIndex = os.ReadInt();
			bool __param_IsInStable = os.ReadBool();
			receiver.OnHorseInStable(__param_PosIndex, __param_IsInStable, sessionID);
		}

		/// <summary>
		/// Reads a position index and a price. The price comes from the message and is forwarded as
		/// sent.
		/// </summary>
		public static void __parseBuyHorseInStable(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_PosIndex = os.ReadInt();
			int __param_Price = os.ReadInt();
			receiver.OnBuyHorseInStable(__param_PosIndex, __param_Price, sessionID);
		}

		/// <summary>
		/// Reads two ints in the order type, then soldier type.
		/// </summary>
		public static void __parseReflashElflandField(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_type = os.ReadInt();
			int __param_soldierType = os.ReadInt();
			receiver.OnReflashElflandField(__param_type, __param_soldierType, sessionID);
		}

		/// <summary>
		/// The leading int is a favor type rather than a stand type. The general id string follows
		/// it.
		/// </summary>
		public static void __parseRequestGeneralFavorName(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_FavorType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnRequestGeneralFavorName(__param_FavorType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Reads stand type, then a general id string, named GeneralId here.
		/// </summary>
		public static void __parseGeneralRefineGoodsList(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralId = os.ReadString();
			receiver.OnGeneralRefineGoodsList(__param_StandType, __param_GeneralId, sessionID);
		}

		/// <summary>
		/// Reads only the general id string, with no stand type before it.
		/// </summary>
		public static void __parseGeneralRefineCheck(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			string __param_GeneralId = os.ReadString();
			receiver.OnGeneralRefineCheck(__param_GeneralId, sessionID);
		}

		/// <summary>
		/// Reads stand type and general id, the same layout as the exchange-info request.
		/// </summary>
		public static void __parseGeneralMoneyExchangePotential(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnGeneralMoneyExchangePotential(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Reads the same two fields as the money exchange request but goes to the info handler.
		/// </summary>
		public static void __parseGeneralExchangePotentialInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			string __param_GeneralID = os.ReadString();
			receiver.OnGeneralExchangePotentialInfo(__param_StandType, __param_GeneralID, sessionID);
		}

		/// <summary>
		/// Reverses the usual order: the string id comes first and the int query type second.
		/// </summary>
		public static void __parseGetGeneralListInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			string __param_InfoID = os.ReadString();
			int __param_QueryType = os.ReadInt();
			receiver.OnGetGeneralListInfo(__param_InfoID, __param_QueryType, sessionID);
		}

		/// <summary>
		/// Reads nothing after the request id. The stream argument goes unused, and the handler
		/// receives only the session id.
		/// </summary>
		public static void __parseGeneralFavor(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			receiver.OnGeneralFavor(sessionID);
		}

		/// <summary>
		/// The body is a single string, forwarded as the info id.
		/// </summary>
		public static void __parseGeneralPotential(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			string __param_InfoID = os.ReadString();
			receiver.OnGeneralPotential(__param_InfoID, sessionID);
		}

		/// <summary>
		/// Returns true as soon as a known id has been dispatched, regardless of the handler's
		/// outcome. Leftover bytes after the helper finishes are not checked.
		/// </summary>
		public static bool Parse(IReceiveRequest receiver, byte[] stream, Int16 sessionID)
		{
			// A fresh OutStream is made for each call and handed to the chosen helper, which
			// continues reading right after the request id.
			OutStream os = new OutStream(stream);
			int pid = 0;
			// The request id is always the first int of the message; the body starts immediately
			// after it.
			pid = os.ReadInt();
			// Each case compares the exact id. For a stream holding 1738284443 followed by the int
			// 2, control goes to __parseRequestGetGeneralsInHotel, the receiver gets
			// OnRequestGetGeneralsInHotel(2, sessionID), and Parse returns true.
			switch(pid)
			{
				case 1738284443:
					__parseRequestGetGeneralsInHotel(receiver, os, sessionID);
					return true;
				case 947683630:
					__parseRequestRefreshGeneralsInHotel(receiver, os, sessionID);
					return true;
				case -1402731919:
					__parseRequestRecruitInHotelGeneral(receiver, os, sessionID);
					return true;
				case 1803100298:
					__parseRequestRecruitCaptivedGeneral(receiver, os, sessionID);
					return true;
				case 884994408:
					__parseRequestFireGeneral(receiver, os, sessionID);
					return true;
				case -1858897040:
					__parseRequestReleaseCaptivedGeneral(receiver, os, sessionID);
					return true;
				case -438054833:
					__parseRequestSetCityGuard(receiver, os, sessionID);
					return true;
				case 347453223:
					__parseChangeGeneralName(receiver, os, sessionID);
					return true;
				case 1923608309:
					__parseRequestGetGenerals(receiver, os, sessionID);
					return true;
				case 953053988:
					__parseGeneralUpgrade(receiver, os, sessionID);
					return true;
				case 1227377488:
					__parseGeneralWashPoint(receiver, os, sessionID);
					return true;
				case -89794217:
					__parseGeneralWashLevel(receiver, os, sessionID);
					return true;
				case 1498311715:
					__parseGeneralAdvWashLevel(receiver, os, sessionID);
					return true;
				case -224965653:
					__parseGeneralSavePoint(receiver, os, sessionID);
					return true;
				case -2041973557:
					__parseGeneralChangeGengu(receiver, os, sessionID);
					return true;
				case 1668662957:
					__parseGeneralLargess(receiver, os, sessionID);
					return true;
				case 1216688878:
					__parseGeneralUnEquip(receiver, os, sessionID);
					return true;
				case 840339600:
					__parseBagEquipInlayGem(receiver, os, sessionID);
					return true;
				case 880383277:
					__parseRepairGeneralEquip(receiver, os, sessionID);
					return true;
				case 1269555230:
					__parseRevampGeneralEquip(receiver, os, sessionID);
					return true;
				case 2108871893:
					__parseBagEquipForging(receiver, os, sessionID);
					return true;
				case 605475829:
					__parseGeneralTransformWork(receiver, os, sessionID);
					return true;
				case 853186628:
					__parseBuyHorseInStable(receiver, os, sessionID);
					return true;
				case 852551408:
					__parseRequestGeneralFavorName(receiver, os, sessionID);
					return true;
				case 2085089377:
					__parseGeneralRefineCheck(receiver, os, sessionID);
					return true;
				case 1842852996:
					__parseGeneralMoneyExchangePotential(receiver, os, sessionID);
					return true;
				case 674102014:
					__parseGetGeneralListInfo(receiver, os, sessionID);
					return true;
				case 2032428185:
					__parseGeneralPotential(receiver, os, sessionID);
					return true;
				case -56349156:
					__parseRequestGeneralCumulateEffect(receiver, os, sessionID);
					return true;
				case -497293364:
					__parseGeneralUseCimelia(receiver, os, sessionID);
					return true;
				case 512472129:
					__parseGeneralAllotSoldier(receiver, os, sessionID);
					return true;
				case -1366809296:
					__parseGeneralAllotSoldierElfland(receiver, os, sessionID);
					return true;
				case 29835252:
					__parseGeneralEquip(receiver, os, sessionID);
					return true;
				case -722154034:
					__parseRepairAllGeneralEquip(receiver, os, sessionID);
					return true;
				case -2128594585:
					__parseRevampAllGeneralEquip(receiver, os, sessionID);
					return true;
				case -2132053035:
					__parseGeneralRefine(receiver, os, sessionID);
					return true;
				case -91404827:
					__parseGeneralMetempsychosis(receiver, os, sessionID);
					return true;
				case 36351218:
					__parseHorseInStable(receiver, os, sessionID);
					return true;
				case -148830025:
					__parseReflashElflandField(receiver, os, sessionID);
					return true;
				case 52822581:
					__parseGeneralRefineGoodsList(receiver, os, sessionID);
					return true;
				case -1910050810:
					__parseGeneralExchangePotentialInfo(receiver, os, sessionID);
					return true;
				case -1611232862:
					__parseGeneralFavor(receiver, os, sessionID);
					return true;
			}
			// Reached only for ids with no case. No receiver method is called, and nothing beyond
			// the id is read.
			return false;
		}
	}
}
}
