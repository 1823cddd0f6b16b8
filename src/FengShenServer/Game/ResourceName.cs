/*
 * Holds a set of string keys as constants, with each value spelled exactly like its constant's
 * name, so code can refer to a key without repeating a literal. The class is sealed and has only
 * constants, which the compiler copies into each assembly that uses them, so a changed value
 * reaches other assemblies only after they are rebuilt.
 */
using ServerUtility;

namespace FengShenServer.Game
{
    public sealed class ResourceName
    {
        /// <summary>
        /// Renaming a constant leaves its key unchanged, but editing a value changes the key that
        /// every caller passes on.
        /// </summary>
        public const string OfflineLessThanAnHour = "OfflineLessThanAnHour";
        public const string OfflineMoreThanAnHour = "OfflineMoreThanAnHour";
        public const string Online = "Online";
        public const string Offline = "Offline";
        public const string UserNotify = "UserNotify";
        public const string UserOnline = "UserOnline";
        public const string UserOffline = "UserOffline";
        public const string AddFriend = "AddFriend";
        public const string Join = "Join";
        public const string ApplyTitle = "ApplyTitle";
        public const string ApplyContent = "ApplyContent";
        public const string Member = "Member";
        public const string Leader = "Leader";
        /// <summary>
        /// Official here is a string key and is unrelated to the EnumNamed.Official value used for
        /// buildings.
        /// </summary>
        public const string Official = "Official";
        public const string ViceChairman = "ViceChairman";
        public const string Chairman = "Chairman";
        public const string ChangeLevel = "ChangeLevel";
        public const string Quit = "Quit";
        public const string Fire = "Fire";
        public const string GuildReportTitle = "GuildReportTitle";
        public const string FireContent = "FireContent";
        public const string BroadcastChannel = "BroadcastChannel";
        public const string Friend = "Friend";
        public const string Enemy = "Enemy";
        public const string Neutral = "Neutral";
        /// <summary>
        /// Numbered twins such as NewRelationChat1 and NewRelationChat2 are separate keys, not
        /// variants chosen by a parameter.
        /// </summary>
        public const string NewRelationChat1 = "NewRelationChat1";
        public const string NewRelationChat2 = "NewRelationChat2";
        public const string ClaimChat = "ClaimChat";
        public const string DeleteRelationChat1 = "DeleteRelationChat1";
        public const string DeleteRelationChat2 = "DeleteRelationChat2";
        /// <summary>
        /// CoordinateFormat1, 2 and 3 and TimeFormat1 and 2 are likewise independent keys spread
        /// through the list.
        /// </summary>
        public const string CoordinateFormat1 = "CoordinateFormat1";
        public const string LevelupTitle = "LevelupTitle";
        public const string ContributeTitle = "ContributeTitle";
        public const string ProfitTitle = "ProfitTitle";
        public const string PointReward = "PointReward";
        public const string TimeFormat1 = "TimeFormat1";
        public const string TimeFormat2 = "TimeFormat2";
        /// <summary>
        /// ResearchPrepare, Research, ResearchFinish and ResearchTitle, and the matching Make keys,
        /// are separate strings each; none is built from another.
        /// </summary>
        public const string ResearchPrepare = "ResearchPrepare";
        public const string Research = "Research";
        public const string ResearchFinish = "ResearchFinish";
        public const string ResearchTitle = "ResearchTitle";
        public const string MakeTitle = "MakeTitle";
        public const string MakePrepare = "MakePrepare";
        public const string Make = "Make";
        public const string MakeFinish = "MakeFinish";
        public const string ConsumeFail = "ConsumeFail";
        public const string BuyTitle = "BuyTitle";
        public const string SellTitle = "SellTitle";
        public const string CoordinateFormat2 = "CoordinateFormat2";
        public const string Zhou = "Zhou";
        public const string Shang = "Shang";
        public const string CoordinateFormat3 = "CoordinateFormat3";
        public const string PlayChat = "PlayChat";
        public const string GiftMailTitle = "GiftMailTitle";
        public const string GiftMailContent = "GiftMailContent";
    }
}
