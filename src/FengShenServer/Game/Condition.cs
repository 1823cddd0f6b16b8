/*
 * Gives typed views over a generic Condition record: each class copies a Condition through the
 * base constructor and reads its numbered Data slots as named values. Every view starts at Data2,
 * but which slot means what differs by class, so check the getter before reading a slot. The
 * Condition base used here has Data slots, so it is not the QuestProtocolServer struct of that
 * name, which has none and, being a struct, cannot be derived from.
 */
using VirtualWorld;
using QuestProtocolServer;
using FengShenServer.Game;

namespace FengShenServer.Game
{
    #region Condition Types

    public class ConditionResource : Condition
    {
        public ConditionResource(Condition c) : base(c) { }

        /// <summary>
        /// The cast does not check the value, so an int with no matching ResourceType member comes
        /// back as an undefined enum value rather than failing.
        /// </summary>
        public ResourceType ResourceType { get { return (ResourceType)Data2; } }
        public int Amount { get { return Data3; } }
        public int Increment { get { return Data4; } }
    }
    public class ConditionTreasure : Condition
    {
        public ConditionTreasure(Condition c) : base(c) { }
        /// <summary>
        /// Treasure uses four slots: type in Data2, id in Data3, amount in Data4 and level in
        /// Data5.
        /// </summary>
        public TreasureType TreasureType { get { return (TreasureType)Data2; } }
        public int Id { get { return Data3; } }
        public int Amount { get { return Data4; } }
        public int Level { get { return Data5; } }
    }
    public class ConditionState : Condition
    {
        public ConditionState(Condition c) : base(c) { }

        public StateType StateType { get { return (StateType)Data2; } }
        public int State { get { return Data3; } }
    }
    public class ConditionMoney : Condition
    {
        public ConditionMoney(Condition c) : base(c) { }
        /// <summary>
        /// Amount comes first here, in Data2, with the MoneyType in Data3; this is the reverse of
        /// ConditionResource's type-then-amount order.
        /// </summary>
        public int Amount { get { return Data2; } }
        public MoneyType MoneyType { get { return (MoneyType)Data3; } }
    }
    public class ConditionQuest : Condition
    {
      public ConditionQuest(Condition c) : base(c) { }

      public int PrevQuest { get { return Data2; } }
    }

    public class ConditionTime : Condition
    {
      public ConditionTime(Condition c) : base(c) { }

      /// <summary>
      /// Uses seven slots, Data2 to Data8: the time type, a time value, month, day, hour, minute
      /// and interval.
      /// </summary>
      public TimeType TimeType { get { return (TimeType)Data2; } }
      public int Time { get { return Data3; } }
      public int Month { get { return Data4; } }
      public int Day { get { return Data5; } }
      public int Hour { get { return Data6; } }
      public int Minute { get { return Data7; } }
      public int interval { get { return Data8; } }
    }

    public class ConditionBuilding : Condition
    {
      public ConditionBuilding(Condition c) : base(c) { }

      public int Id { get { return Data2; } }
      public int Level { get { return Data3; } }
    }

    public class ConditionRank : Condition
    {
      public ConditionRank(Condition c) : base(c) { }

      public int Rank { get { return Data2; } }
      public int Requirement { get { return Data3; } }
    }

    public class ConditionSkill : Condition
    {
      public ConditionSkill(Condition c) : base(c) { }

      public int Id { get { return Data2; } }
      public int Level { get { return Data3; } }
    }

    public class ConditionAction : Condition
    {
      public ConditionAction(Condition c) : base(c) { }

      public ActionType ActionType { get { return (ActionType)Data2; } }
      public int Value { get { return Data3; } }
    }

    public class ConditionBattle : Condition
    {
      public ConditionBattle(Condition c) : base(c) { }
      public BattleStatType BattleType { get { return (BattleStatType)Data2; } }
      public int Count { get { return Data3; } }
      public int Opponent { get { return Data4; } }
    }
    public class ConditionReputation : Condition
    {
      public ConditionReputation(Condition c) : base(c) { }
      public int Id { get { return Data2; } }
      /// <summary>
      /// Data3 is widened to long, so the stored reputation never exceeds int range even though the
      /// property is long.
      /// </summary>
      public long Reputation { get { return Data3; } }
    }
    public class ConditionTechnology : Condition
    {
        public ConditionTechnology(Condition c) : base(c) { }
        public int Id { get { return Data2; } }
        public int Level { get { return Data3; } }
    }
    public class ConditionEmperorEffect : Condition
    {
        public ConditionEmperorEffect(Condition c) : base(c) { }
        public int EffectId { get { return Data2; } }
    }
    #endregion
}
