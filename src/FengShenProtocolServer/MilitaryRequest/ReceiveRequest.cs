/*
 * Decodes one military or territory request, covering favorites, soldiers, cities, fields,
 * enslavement and laird quests, from a byte array and passes it to an IReceiveRequest handler.
 * Parse reads a leading int request id from a new OutStream, and a switch chooses one static
 * __parse helper. That helper reads the remaining fields in fixed wire order and calls the
 * matching receiver method with the session id appended. The stream's read position is the only
 * state shared between Parse and the helper. An unknown id returns false without any handler call.
 */
using System;
using VirtualWorld;
using FengShenServer;
namespace FengShenProtocolServer
{
namespace MilitaryRequest
{
	/// <summary>
	/// Has only static members and keeps no state between Parse calls.
	/// </summary>
	public sealed class ReceiveRequest
	{
		/// <summary>
		/// Reads three ints (stand type, collection type, object id), then two strings, city name
		/// before object name.
		/// </summary>
		public static void __parseCollectMapPos(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			int __param_CollectionType = os.ReadInt();
			int __param_ObjID = os.ReadInt();
			string __param_CityName = os.ReadString();
			string __param_ObjName = os.ReadString();
			receiver.OnCollectMapPos(__param_StandType, __param_CollectionType, __param_ObjID, __param_CityName, __param_ObjName, sessionID);
		}

		/// <summary>
		/// Uses the same five-field layout as the collect request, so only the request id separates
		/// adding from modifying.
		/// </summary>
		public static void __parseModifyFavorite(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			int __param_CollectionType = os.ReadInt();
			int __param_ObjID = os.ReadInt();
			string __param_CityName = os.ReadString();
			string __param_ObjName = os.ReadString();
			receiver.OnModifyFavorite(__param_StandType, __param_CollectionType, __param_ObjID, __param_CityName, __param_ObjName, sessionID);
		}

		/// <summary>
		/// Reads just the three ints that identify the entry; no names are sent.
		/// </summary>
		public static void __parseDeleteFavorite(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_StandType = os.ReadInt();
			int __param_CollectionType = os.ReadInt();
			int __param_ObjID = os.ReadInt();
			receiver.OnDeleteFavorite(__param_StandType, __param_CollectionType, __param_ObjID, sessionID);
		}

		/// <summary>
		/// The body is a single bank id int.
		/// </summary>
		public static void __parseTreatInjuredSoldier(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_bankID = os.ReadInt();
			receiver.OnTreatInjuredSoldier(__param_bankID, sessionID);
		}

		/// <summary>
		/// Has the same one-int layout as the treatment request.
		/// </summary>
		public static void __parseSuasiveFleeSoldier(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_bankID = os.ReadInt();
			receiver.OnSuasiveFleeSoldier(__param_bankID, sessionID);
		}

		/// <summary>
		/// After the city id, two lists are decoded back to back by their own Read methods. The
		/// second list starts exactly where the first stops, so their order cannot change.
		/// </summary>
		public static void __parseSetDefenceTactics(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_cityID = os.ReadInt();
			FengShenServer.PtCityDefenceTacticsList __param_tacticsList = null;
			FengShenServer.PtCityDefenceTacticsList.Read(os, out __param_tacticsList);
			FengShenServer.PtGeneralAllotSoldierList __param_generalList = null;
			FengShenServer.PtGeneralAllotSoldierList.Read(os, out __param_generalList);
			receiver.OnSetDefenceTactics(__param_cityID, __param_tacticsList, __param_generalList, sessionID);
		}

		public static void __parseResumeSpyQueue(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_queueID = os.ReadInt();
			receiver.OnResumeSpyQueue(__param_queueID, sessionID);
		}

		/// <summary>
		/// Reads a city id followed by a bool that allows or refuses entry.
		/// </summary>
		public static void __parseAllowLeagueResidenceIn(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_cityid = os.ReadInt();
			bool __param_IsAllow = os.ReadBool();
			receiver.OnAllowLeagueResidenceIn(__param_cityid, __param_IsAllow, sessionID);
		}

		/// <summary>
		/// Reads two ints, type then tid, forwarded unchanged.
		/// </summary>
		public static void __parseBuildCity(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_type = os.ReadInt();
			int __param_tid = os.ReadInt();
			receiver.OnBuildCity(__param_type, __param_tid, sessionID);
		}

		public static void __parseGiveupCity(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_cityId = os.ReadInt();
			receiver.OnGiveupCity(__param_cityId, sessionID);
		}

		/// <summary>
		/// Reads a backpack id, then x, then y. Swapping the coordinate reads would mirror the
		/// field position.
		/// </summary>
		public static void __parseGiveupField(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_backPackID = os.ReadInt();
			int __param_posx = os.ReadInt();
			int __param_posy = os.ReadInt();
			receiver.OnGiveupField(__param_backPackID, __param_posx, __param_posy, sessionID);
		}

		/// <summary>
		/// After the city and field ids, a one-byte enslave type is read with ReadByte.
		/// </summary>
		public static void __parseEnslaveLevyUpon(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_cityID = os.ReadInt();
			int __param_fieldID = os.ReadInt();
			byte __param_EnslaveType = os.ReadByte();
			receiver.OnEnslaveLevyUpon(__param_cityID, __param_fieldID, __param_EnslaveType, sessionID);
		}

		/// <summary>
		/// Uses the same int, int, byte layout as the levy request.
		/// </summary>
		public static void __parseEnslaveAlmsgiving(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_cityID = os.ReadInt();
			int __param_fieldID = os.ReadInt();
			byte __param_EnslaveType = os.ReadByte();
			receiver.OnEnslaveAlmsgiving(__param_cityID, __param_fieldID, __param_EnslaveType, sessionID);
		}

		/// <summary>
		/// Takes only a recruit id, not the city and field pair used by the other enslave requests.
		/// </summary>
		public static void __parseEnslaveRansom(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_recruitID = os.ReadInt();
			receiver.OnEnslaveRansom(__param_recruitID, sessionID);
		}

		/// <summary>
		/// Reads city id and field id, with no type byte.
		/// </summary>
		public static void __parseEnslaveRelease(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_cityID = os.ReadInt();
			int __param_fieldID = os.ReadInt();
			receiver.OnEnslaveRelease(__param_cityID, __param_fieldID, sessionID);
		}

		/// <summary>
		/// Reads a single type int.
		/// </summary>
		public static void __parseFrozenTimeExtension(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_type = os.ReadInt();
			receiver.OnFrozenTimeExtension(__param_type, sessionID);
		}

		public static void __parseUnFrozenCity(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_cityID = os.ReadInt();
			receiver.OnUnFrozenCity(__param_cityID, sessionID);
		}

		/// <summary>
		/// Reads no body. The handler receives only the session id.
		/// </summary>
		public static void __parseRequestFreeSlave(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			receiver.OnRequestFreeSlave(sessionID);
		}

		/// <summary>
		/// Reads four ints (backpack, unopened chest, key chest, operation type), then a trailing
		/// isSure bool.
		/// </summary>
		public static void __parseRequestLairdQuest(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			int __param_backPackID = os.ReadInt();
			int __param_unOpenLairdChestID = os.ReadInt();
			int __param_keyChestID = os.ReadInt();
			int __param_operationType = os.ReadInt();
			bool __param_isSure = os.ReadBool();
			receiver.OnRequestLairdQuest(__param_backPackID, __param_unOpenLairdChestID, __param_keyChestID, __param_operationType, __param_isSure, sessionID);
		}

		/// <summary>
		/// Starts with the isSure bool, unlike the laird quest request where it comes last, so the
		/// two bodies are not interchangeable.
		/// </summary>
		public static void __parseRequestShowLairdQuest(IReceiveRequest receiver, VirtualWorld.OutStream os, Int16 sessionID)
		{
			bool __param_isSure = os.ReadBool();
			int __param_backPackID = os.ReadInt();
			int __param_unOpenLairdChestID = os.ReadInt();
			int __param_keyChestID = os.ReadInt();
			receiver.OnRequestShowLairdQuest(__param_isSure, __param_backPackID, __param_unOpenLairdChestID, __param_keyChestID, sessionID);
		}

		/// <summary>
		/// Returns true once a known id has been dispatched and false for any other id. Trailing
		/// bytes are not checked.
		/// </summary>
		public static bool Parse(IReceiveRequest receiver, byte[] stream, Int16 sessionID)
		{
			OutStream os = new OutStream(stream);
			int pid = 0;
			// The first int is always the request id, and the helper reads its body from the next
			// position.
			pid = os.ReadInt();
			// A stream beginning with 507794022 reaches __parseRequestFreeSlave and returns true
			// without reading anything further.
			switch(pid)
			{
				case -1791930951:
					__parseCollectMapPos(receiver, os, sessionID);
					return true;
				case -87443720:
					__parseModifyFavorite(receiver, os, sessionID);
					return true;
				case -677994899:
					__parseDeleteFavorite(receiver, os, sessionID);
					return true;
				case -255282486:
					__parseTreatInjuredSoldier(receiver, os, sessionID);
					return true;
				case -12341397:
					__parseSuasiveFleeSoldier(receiver, os, sessionID);
					return true;
				case -1492787356:
					__parseSetDefenceTactics(receiver, os, sessionID);
					return true;
				case -931104782:
					__parseAllowLeagueResidenceIn(receiver, os, sessionID);
					return true;
				case -369071132:
					__parseGiveupField(receiver, os, sessionID);
					return true;
				case 159969774:
					__parseEnslaveLevyUpon(receiver, os, sessionID);
					return true;
				case -2004121571:
					__parseEnslaveAlmsgiving(receiver, os, sessionID);
					return true;
				case -1395240611:
					__parseEnslaveRansom(receiver, os, sessionID);
					return true;
				case -667234067:
					__parseEnslaveRelease(receiver, os, sessionID);
					return true;
				case -1302364093:
					__parseUnFrozenCity(receiver, os, sessionID);
					return true;
				case 1814414685:
					__parseResumeSpyQueue(receiver, os, sessionID);
					return true;
				case 1704981082:
					__parseBuildCity(receiver, os, sessionID);
					return true;
				case 578879188:
					__parseGiveupCity(receiver, os, sessionID);
					return true;
				case 1090365211:
					__parseFrozenTimeExtension(receiver, os, sessionID);
					return true;
				case 507794022:
					__parseRequestFreeSlave(receiver, os, sessionID);
					return true;
				case 1299029177:
					__parseRequestLairdQuest(receiver, os, sessionID);
					return true;
				case -1123814717:
					__parseRequestShowLairdQuest(receiver, os, sessionID);
					return true;
			}
			// Only ids with no case get here. No receiver method is called.
			return false;
		}
	}
}
}
