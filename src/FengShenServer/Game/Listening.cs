/*
 * Serves talk lines for generals on a player's current cavern floor. Init reloads three tables
 * from the database: message text by id, the message ids each hero name may say, and one quest
 * message id per hero name. Talk calls Init on every request, so database edits show up at once.
 * It then finds the floor, picks a message, sends it to the player's session and records the
 * operation with OperateManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FengShenServer;
using FengShenServer.Game;

namespace FengShenServer.Game
{
    public static
        class Listening
    {
        private static Dictionary<int, string> messages;
        private static Dictionary<string, List<int>> heroesTalk;
        private static Dictionary<string, int> heroesQuestsTalk;
        public static void Init()
        {
            messages = new Dictionary<int, string>();
            heroesTalk = new Dictionary<string, List<int>>();
            heroesQuestsTalk = new Dictionary<string, int>();
            List<Message> messageList = DbAccess.Instance.LoadMessage();
            List<HeroMessage> heroesList = DbAccess.Instance.LoadHeroMessage();
            List<HeroQuestMessage> heroesQuestList = DbAccess.Instance.LoadHeroQuestMessage();
            if (messageList != null)
                foreach (Listening.Message message in messageList)
                    messages.Add(message.Id, message.Content);
            if (heroesList != null)
            {
                foreach (Listening.HeroMessage hero in heroesList)
                {
                    // A hero name can own many message ids, so rows with the same name are
                    // gathered into one list.
                    if (!heroesTalk.ContainsKey(hero.Name))
                        heroesTalk.Add(hero.Name, new List<int>());
                    heroesTalk[hero.Name].Add(hero.Id);
                }
            }
            if (heroesQuestList != null)
            {
                // Each hero name may have only one quest message; a second row with the same name
                // makes Add throw, as does a repeated id in the message table.
                foreach (HeroQuestMessage hero in heroesQuestList)
                    heroesQuestsTalk.Add(hero.Name, hero.Id);
            }
        }
        public static int Talk(PlayerInfo player, int celestialCavernId, TalkType type)
        { 
            Init();
            ElflandInfo floor = ElflandManager.Instance.GetElflandInfo(celestialCavernId);
            // Results: 1 when the cavern id is unknown, 2 when the player has no explore record
            // for it, 3 when the residence floor is missing, 4 when no message list or quest
            // message is found, 5 when the picked id has no text, 0 on success and -1 for any
            // other talk type.
            if (floor == null)
                return 1;
            ElflandExploreInfo explore = player.Emperor.GetElflandExplore(celestialCavernId);
            if (explore == null)
                return 2;
            ElflandFloorInfo result = floor.GetFloor(explore.ResidenceFloor);
            if (result == null)
                return 3;
            string name = "";
            int[] talkableList = Singleton<QuestTable>.Instance.GetTalkableList(player.UserID);
            int messageID = 0;
            // Picks the first held general whose quest message id is in the player's talkable
            // list. For example, with talkable ids 12 and 40, a general mapped to 7 is skipped,
            // and one mapped to 40 sets name and messageID to 40.
            foreach (GeneralInfo info in result.HoldedGeneralList.Values)
            {
                GeneralInfo current = info;
                if (!heroesQuestsTalk.ContainsKey(current.Name))
                    continue;
                int messageId = heroesQuestsTalk[current.Name];
                if (Array.Exists<int>(talkableList, delegate(int i) { return  messageId == i; }))
                {
                    name = current.Name;
                    messageID = messageId;
                    break;
                }
            }
            if (type ==  TalkType.General)
            {
                List<int> list = null;
                // On floors with FloorID below 3, a random hero's list is taken from all heroes
                // regardless of who is held on the floor. Higher floors use the first held general
                // that has lines and take that general's name.
                if (result.FloorID < 3)
                {
                    if (heroesTalk.Values.Count > 0)
                    {
                        // Values is copied to an array so that a random index can pick one list.
                        List<int>[] talkArray = new List<int>[heroesTalk.Values.Count];
                        heroesTalk.Values.CopyTo(talkArray, 0);
                        list = talkArray[new Random().Next(0, talkArray.Length)];
                    }
                }
                else
                {
                    foreach (GeneralInfo general in result.HoldedGeneralList.Values)
                    {
                        GeneralInfo current = general;
                        if (!heroesTalk.TryGetValue(current.Name, out list))
                            continue;
                        name = current.Name;
                        break;
                    }
                }
                if (list == null)
                    return 4;
                // Every list built by Init holds at least one id, and Next's exclusive upper bound
                // keeps the index in range.
                int num3 = list[new Random().Next(0, list.Count)];
                if (!messages.ContainsKey(num3))
                    return 5;

                int nHasQuest = 0;
                // The first value sent is 6 when no quest message matched and 0 when one did.
                if (messageID <= 0)
                    nHasQuest = 6;
                FengShenNetwork.Instance.SvSendMsg(player.SessionID, MiscProtocolServer.MiscCallback.SendCallback.TalkIResult(nHasQuest, name, messages[num3]));
                OperateManager.Instance.AddOperate(player.UserID, "Talk", "Talk", string.Empty);
                return 0;
            }
            else if (type ==  TalkType.Quest)
            {
                // Only the quest message found above is sent; without one the request returns 4.
                if (messageID <= 0)
                    return 4;
                FengShenNetwork.Instance.SvSendMsg(player.SessionID, MiscProtocolServer.MiscCallback.SendCallback.TalkIResult(0, name, messages[messageID]));
                OperateManager.Instance.AddOperate(player.UserID, string.Format("Talk-{0}", messageID), "Talk", string.Empty);
                return 0;
            }
            return -1;
        }
        public enum TalkType
        {
            General,
            Quest
        }
        public class Message
        {
            private int id;
            private string content;
            [DataField("id")]
            public int Id
            {
                get { return id; }
                set { id = value; }
            }
            [DataField("content")]
            public string Content
            {
                get { return content; }
                set { content = value; }
            }
        }
        public class HeroMessage
        {
            private string name;
            private int id;
            [DataField("name")]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            [DataField("id")]
            public int Id
            {
                get { return id; }
                set { id = value; }
            }
        }
        public class HeroQuestMessage
        {
            private string name;
            private int id;
            [DataField("name")]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            [DataField("id")]
            public int Id
            {
                get { return id; }
                set { id = value; }
            }
        }
    }
}
