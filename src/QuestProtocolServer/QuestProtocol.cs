/*
 * Defines quest and reward categories and the quest request contract. OnGetQuests takes a category
 * as EnumQuestType; the other methods take Int32 IDs or paging values.
 */
namespace QuestProtocolServer {

	/// <summary>
	/// Every member has an explicit value, so reordering members keeps their numbers, but
	/// renumbering one changes its Int32 cast.
	/// </summary>
	public enum EnumQuestType {
		Newbie=0,
		Normal=1,
		Hero=2,
		Crusade=3,
		Epic=4,
		Train=5,
		Legend=6,
		Daily=7,
		Lord=8,
	}

	public enum EnumRewardType {
		Gold=0,
		Food=1,
		Wood=2,
		Stone=3,
		Metal=4,
		Population=5,
		Item=6,
		NPC=7,
		Money=8,
		Gift=9,
		Reputation=10,
		Rank=11,
	}

}

namespace QuestProtocolServer.QuestRequest {

	public interface IReceiveRequest {
		object BeforeCall(short sessionID, System.Reflection.MethodInfo method, params object[] arguments);
		void AfterCall(short sessionID, object state, System.Reflection.MethodInfo method, params object[] arguments);
		/// <summary>
		/// C# enums accept any Int32, so a Type outside Newbie through Lord can still arrive.
		/// </summary>
		void OnGetQuests(QuestProtocolServer.EnumQuestType Type,short sessionID);
		void OnGetFinishQuests(System.Int32 Page,System.Int32 Size,short sessionID);
		void OnCompleteQuest(System.Int32 QuestId,short sessionID);
		void OnCompleteHortation(System.Int32 HortationID,short sessionID);
		void OnGetHortation(short sessionID);
	}

}
