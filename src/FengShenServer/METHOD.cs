/*
 * Translates a fixed family of game enumerations to and from 32-bit integer codes in a stream.
 * Each *_Read method takes one int from an OutStream through ReadInt and switches on it to pick a
 * member. Each *_Write method switches on a member and passes that member's code to
 * InStream.WriteInt. For every member listed, the code a Write emits is the code the matching Read
 * accepts, so a value written and then read by the same pair comes back unchanged. The class keeps
 * no state and its methods can be called in any order. A reader must still call the Read for the
 * type the writer used, because nothing in the stream says which enumeration an int belongs to.
 */
namespace FengShenServer
{
    using System;
    using VirtualWorld;

    /// <summary>
    /// Static conversion table between enumerations and wire integers. Each mapping is spelled out
    /// case by case rather than cast from the enum, so the codes sent do not depend on the members'
    /// underlying numbers. A member added to an enumeration needs a new case in both its Read and
    /// its Write; otherwise Write emits nothing for it and Read throws on its code.
    /// </summary>
    public class METHOD
    {
        /// <summary>
        /// Five return identifiers kept as public constants beside the enumeration codes. Being
        /// const, their values are compiled into every call site that names them, so changing one
        /// here only takes effect in other assemblies after those assemblies are rebuilt.
        /// </summary>
        public const int ReturnID_AppException = 1926371055;
        public const int ReturnID_InvalidParameter = -1310754785;
        public const int ReturnID_ReturnValue = -1050137448;
        public const int ReturnID_SysException = -832147179;
        public const int ReturnID_UnkownMethod = 2008059688;

        /// <summary>
        /// Reads exactly one int and turns it into an EnumArmyStatus through the out parameter. The
        /// caller's variable counts as definitely assigned only after a normal return, so code in a
        /// catch block around this call cannot rely on it.
        /// </summary>
        public static void EnumArmyStatus_Read(OutStream os, out EnumArmyStatus v)
        {
            // ReadInt is called once, before any check, so it runs whether or not the int it
            // yields maps to a member.
            int num = os.ReadInt();
            switch (num)
            {
                // Worked case: if ReadInt yields -1678013943, this label matches, v becomes
                // ExploreField and the method returns at once. Ending each case with return rather
                // than break is what keeps a matched value away from the throw below.
                case -1678013943:
                    v = EnumArmyStatus.ExploreField;
                    return;

                case -1231495955:
                    v = EnumArmyStatus.Residence;
                    return;

                case -1160068552:
                    v = EnumArmyStatus.Return;
                    return;

                case -1044013060:
                    v = EnumArmyStatus.GoUpTo;
                    return;

                case -768581470:
                    v = EnumArmyStatus.CultivateField;
                    return;

                case -678124042:
                    v = EnumArmyStatus.PayMoneyCultivateField;
                    return;

                case -576934274:
                    v = EnumArmyStatus.Disband;
                    return;

                case -476571770:
                    v = EnumArmyStatus.LookForField;
                    return;

                case 421773042:
                    v = EnumArmyStatus.Gather;
                    return;

                case 742876739:
                    v = EnumArmyStatus.Fight;
                    return;
            }
            // Reached only when no label matched, since every case returns. A plain
            // System.Exception with a fixed message is thrown, so the message alone does not say
            // which int was read or which enumeration rejected it.
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes one int for a listed EnumArmyStatus member, using the same codes
        /// EnumArmyStatus_Read accepts. For example, Gather goes out as 421773042 and reads back as
        /// Gather.
        /// </summary>
        public static void EnumArmyStatus_Write(InStream ins, EnumArmyStatus v)
        {
            EnumArmyStatus status = v;
            // There is no default branch. A value outside the ten named members, such as one
            // produced by casting an arbitrary int to the enum, matches nothing, and the method
            // returns without calling WriteInt. No int is then written for this field.
            switch (status)
            {
                case EnumArmyStatus.Residence:
                    ins.WriteInt(-1231495955);
                    break;

                case EnumArmyStatus.GoUpTo:
                    ins.WriteInt(-1044013060);
                    break;

                case EnumArmyStatus.Fight:
                    ins.WriteInt(742876739);
                    break;

                case EnumArmyStatus.Gather:
                    ins.WriteInt(421773042);
                    break;

                case EnumArmyStatus.Return:
                    ins.WriteInt(-1160068552);
                    break;

                case EnumArmyStatus.Disband:
                    ins.WriteInt(-576934274);
                    break;

                case EnumArmyStatus.ExploreField:
                    ins.WriteInt(-1678013943);
                    break;

                case EnumArmyStatus.LookForField:
                    ins.WriteInt(-476571770);
                    break;

                case EnumArmyStatus.CultivateField:
                    ins.WriteInt(-768581470);
                    break;

                case EnumArmyStatus.PayMoneyCultivateField:
                    ins.WriteInt(-678124042);
                    break;
            }
        }

        /// <summary>
        /// Follows the same pattern for EnumArmyTask: one ReadInt, one switch, an assignment
        /// through v and an immediate return. If the int matches none of the ten listed codes, the
        /// method throws instead.
        /// </summary>
        public static void EnumArmyTask_Read(OutStream os, out EnumArmyTask v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1909609636:
                    v = EnumArmyTask.Revolt;
                    return;

                case -1693319030:
                    v = EnumArmyTask.Spy;
                    return;

                case -1283852923:
                    v = EnumArmyTask.Dispatch;
                    return;

                // -690517665 is also the code EnumGatherStatus uses for its Explore member, so
                // this int alone cannot tell the two enumerations apart; which reader runs decides
                // the type.
                case -690517665:
                    v = EnumArmyTask.Explore;
                    return;

                case 387309607:
                    v = EnumArmyTask.BeachhendBattle;
                    return;

                case 547368030:
                    v = EnumArmyTask.Translate;
                    return;

                case 848246114:
                    v = EnumArmyTask.Transit;
                    return;

                case 1112904962:
                    v = EnumArmyTask.Occupy;
                    return;

                // The Idle code 1628612613 appears again under EnumGeneralStatus.Idle, so an Idle
                // written by either writer reads as Idle through either reader.
                case 1628612613:
                    v = EnumArmyTask.Idle;
                    return;

                case 2103272366:
                    v = EnumArmyTask.Rob;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Emits the EnumArmyTask code with one WriteInt call per listed member. A member must keep
        /// the same code here and in EnumArmyTask_Read. Changing only one side makes that member
        /// unreadable, because the reader would throw on the new int.
        /// </summary>
        public static void EnumArmyTask_Write(InStream ins, EnumArmyTask v)
        {
            // The cases are listed in a different order from the reader's. That changes nothing,
            // because each label in a C# switch is a distinct constant and dispatch does not
            // depend on label order.
            switch (v)
            {
                case EnumArmyTask.Idle:
                    ins.WriteInt(1628612613);
                    break;

                case EnumArmyTask.Spy:
                    ins.WriteInt(-1693319030);
                    break;

                case EnumArmyTask.Rob:
                    ins.WriteInt(2103272366);
                    break;

                case EnumArmyTask.Occupy:
                    ins.WriteInt(1112904962);
                    break;

                case EnumArmyTask.Dispatch:
                    ins.WriteInt(-1283852923);
                    break;

                case EnumArmyTask.Transit:
                    ins.WriteInt(848246114);
                    break;

                case EnumArmyTask.Translate:
                    ins.WriteInt(547368030);
                    break;

                case EnumArmyTask.Explore:
                    ins.WriteInt(-690517665);
                    break;

                case EnumArmyTask.Revolt:
                    ins.WriteInt(-1909609636);
                    break;

                case EnumArmyTask.BeachhendBattle:
                    ins.WriteInt(387309607);
                    break;
            }
        }

        /// <summary>
        /// Three codes are accepted, for Att, Non and Def. Any other int, including zero, ends in
        /// the exception, so there is no fallback member for unexpected input.
        /// </summary>
        public static void EnumBuffType_Read(OutStream os, out EnumBuffType v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1740635355:
                    v = EnumBuffType.Att;
                    return;

                case -222326474:
                    v = EnumBuffType.Non;
                    return;

                case 133510664:
                    v = EnumBuffType.Def;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes one of the three EnumBuffType codes. Non is written as -222326474, not as zero,
        /// so a reader that receives 0 throws rather than yielding Non.
        /// </summary>
        public static void EnumBuffType_Write(InStream ins, EnumBuffType v)
        {
            EnumBuffType type = v;
            switch (type)
            {
                case EnumBuffType.Non:
                    ins.WriteInt(-222326474);
                    break;

                case EnumBuffType.Att:
                    ins.WriteInt(-1740635355);
                    break;

                case EnumBuffType.Def:
                    ins.WriteInt(133510664);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumBuildStatus. Here the labels are not in ascending numeric order: 446682791
        /// comes before 406431601. The outcome is the same, since the switch picks the matching
        /// label wherever it sits.
        /// </summary>
        public static void EnumBuildStatus_Read(OutStream os, out EnumBuildStatus v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -929142005:
                    v = EnumBuildStatus.Upgrading;
                    return;

                case 90412917:
                    v = EnumBuildStatus.BackOuting;
                    return;

                // 446682791 is also the Normal code of EnumGatherStatus, EnumPlayerStatus and
                // EnumResearchStatus.
                case 446682791:
                    v = EnumBuildStatus.Normal;
                    return;

                // 406431601 is also EnumTargetType.Building, so the same int means Building in
                // both enumerations.
                case 406431601:
                    v = EnumBuildStatus.Building;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes the four EnumBuildStatus codes with the values its reader expects. A value that
        /// is none of Normal, Building, Upgrading or BackOuting writes nothing.
        /// </summary>
        public static void EnumBuildStatus_Write(InStream ins, EnumBuildStatus v)
        {
            switch (v)
            {
                case EnumBuildStatus.Normal:
                    ins.WriteInt(446682791);
                    break;

                case EnumBuildStatus.Building:
                    ins.WriteInt(406431601);
                    break;

                case EnumBuildStatus.Upgrading:
                    ins.WriteInt(-929142005);
                    break;

                case EnumBuildStatus.BackOuting:
                    ins.WriteInt(90412917);
                    break;
            }
        }

        /// <summary>
        /// Three-way reader for EnumChangeTrend. Example: -839206933 gives Up, 60121331 gives Down,
        /// and an int such as 1 throws.
        /// </summary>
        public static void EnumChangeTrend_Read(OutStream os, out EnumChangeTrend v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -839206933:
                    v = EnumChangeTrend.Up;
                    return;

                case -352932572:
                    v = EnumChangeTrend.Stably;
                    return;

                case 60121331:
                    v = EnumChangeTrend.Down;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Counterpart of EnumChangeTrend_Read. Stably goes out as -352932572, which the reader
        /// maps back to Stably.
        /// </summary>
        public static void EnumChangeTrend_Write(InStream ins, EnumChangeTrend v)
        {
            switch (v)
            {
                case EnumChangeTrend.Up:
                    ins.WriteInt(-839206933);
                    break;

                case EnumChangeTrend.Stably:
                    ins.WriteInt(-352932572);
                    break;

                case EnumChangeTrend.Down:
                    ins.WriteInt(60121331);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumFieldRelation from nineteen codes. The type is written fully qualified as
        /// FengShenServer.EnumFieldRelation here and in its writer, so the reference names the type
        /// in this namespace explicitly, whatever the using VirtualWorld directive also brings into
        /// scope.
        /// </summary>
        public static void EnumFieldRelation_Read(OutStream os, out FengShenServer.EnumFieldRelation v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1865745573:
                    v = FengShenServer.EnumFieldRelation.SelfPoint;
                    return;

                case -1610092307:
                    v = FengShenServer.EnumFieldRelation.EnslavedCity;
                    return;

                case -1589331799:
                    v = FengShenServer.EnumFieldRelation.NeutralField;
                    return;

                case -1571023435:
                    v = FengShenServer.EnumFieldRelation.HostilePoint;
                    return;

                // -1503227594 is the None code here and also in EnumGeneralStatus,
                // EnumLeagueOfficialPos, EnumNamed and EnumTargetType.
                case -1503227594:
                    v = FengShenServer.EnumFieldRelation.None;
                    return;

                case -1461096464:
                    v = FengShenServer.EnumFieldRelation.MySelfField;
                    return;

                case -1354995983:
                    v = FengShenServer.EnumFieldRelation.BuncField;
                    return;

                case -1078659921:
                    v = FengShenServer.EnumFieldRelation.BuncCity;
                    return;

                case -539760025:
                    v = FengShenServer.EnumFieldRelation.ExploringElfland;
                    return;

                case -96999945:
                    v = FengShenServer.EnumFieldRelation.FrientPoint;
                    return;

                case 37716942:
                    v = FengShenServer.EnumFieldRelation.NormalPoint;
                    return;

                case 333441732:
                    v = FengShenServer.EnumFieldRelation.HostileCity;
                    return;

                case 348995891:
                    v = FengShenServer.EnumFieldRelation.AlliedField;
                    return;

                case 549516251:
                    v = FengShenServer.EnumFieldRelation.MySelfCity;
                    return;

                case 1281140678:
                    v = FengShenServer.EnumFieldRelation.UnExploreElfland;
                    return;

                case 1398798844:
                    v = FengShenServer.EnumFieldRelation.AlliedCity;
                    return;

                case 1408151340:
                    v = FengShenServer.EnumFieldRelation.LairdCity;
                    return;

                case 1480482858:
                    v = FengShenServer.EnumFieldRelation.NeutralCity;
                    return;

                case 1485023286:
                    v = FengShenServer.EnumFieldRelation.EmptyField;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes one of the nineteen EnumFieldRelation codes, each matching the reader. For
        /// example, HostileCity goes out as 333441732 and comes back as HostileCity.
        /// </summary>
        public static void EnumFieldRelation_Write(InStream ins, FengShenServer.EnumFieldRelation v)
        {
            switch (v)
            {
                case FengShenServer.EnumFieldRelation.None:
                    ins.WriteInt(-1503227594);
                    break;

                case FengShenServer.EnumFieldRelation.NeutralCity:
                    ins.WriteInt(1480482858);
                    break;

                case FengShenServer.EnumFieldRelation.MySelfCity:
                    ins.WriteInt(549516251);
                    break;

                case FengShenServer.EnumFieldRelation.AlliedCity:
                    ins.WriteInt(1398798844);
                    break;

                case FengShenServer.EnumFieldRelation.EnslavedCity:
                    ins.WriteInt(-1610092307);
                    break;

                case FengShenServer.EnumFieldRelation.LairdCity:
                    ins.WriteInt(1408151340);
                    break;

                case FengShenServer.EnumFieldRelation.HostileCity:
                    ins.WriteInt(333441732);
                    break;

                case FengShenServer.EnumFieldRelation.EmptyField:
                    ins.WriteInt(1485023286);
                    break;

                case FengShenServer.EnumFieldRelation.NeutralField:
                    ins.WriteInt(-1589331799);
                    break;

                case FengShenServer.EnumFieldRelation.MySelfField:
                    ins.WriteInt(-1461096464);
                    break;

                case FengShenServer.EnumFieldRelation.AlliedField:
                    ins.WriteInt(348995891);
                    break;

                case FengShenServer.EnumFieldRelation.UnExploreElfland:
                    ins.WriteInt(1281140678);
                    break;

                case FengShenServer.EnumFieldRelation.ExploringElfland:
                    ins.WriteInt(-539760025);
                    break;

                case FengShenServer.EnumFieldRelation.BuncCity:
                    ins.WriteInt(-1078659921);
                    break;

                case FengShenServer.EnumFieldRelation.BuncField:
                    ins.WriteInt(-1354995983);
                    break;

                case FengShenServer.EnumFieldRelation.NormalPoint:
                    ins.WriteInt(37716942);
                    break;

                case FengShenServer.EnumFieldRelation.SelfPoint:
                    ins.WriteInt(-1865745573);
                    break;

                case FengShenServer.EnumFieldRelation.FrientPoint:
                    ins.WriteInt(-96999945);
                    break;

                case FengShenServer.EnumFieldRelation.HostilePoint:
                    ins.WriteInt(-1571023435);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumGatherStatus from one int. Two of its five codes are shared: Normal with
        /// the other status enumerations, and Explore with EnumArmyTask.Explore.
        /// </summary>
        public static void EnumGatherStatus_Read(OutStream os, out EnumGatherStatus v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1875645053:
                    v = EnumGatherStatus.LookFor;
                    return;

                case -1522224761:
                    v = EnumGatherStatus.Gathering;
                    return;

                case -690517665:
                    v = EnumGatherStatus.Explore;
                    return;

                case 446682791:
                    v = EnumGatherStatus.Normal;
                    return;

                case 693591300:
                    v = EnumGatherStatus.Cultivate;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes the five EnumGatherStatus codes. Cultivate goes out as 693591300, which is not
        /// the code EnumArmyStatus uses for CultivateField, so similar member names alone do not
        /// imply a shared code.
        /// </summary>
        public static void EnumGatherStatus_Write(InStream ins, EnumGatherStatus v)
        {
            switch (v)
            {
                case EnumGatherStatus.Normal:
                    ins.WriteInt(446682791);
                    break;

                case EnumGatherStatus.Gathering:
                    ins.WriteInt(-1522224761);
                    break;

                case EnumGatherStatus.Explore:
                    ins.WriteInt(-690517665);
                    break;

                case EnumGatherStatus.LookFor:
                    ins.WriteInt(-1875645053);
                    break;

                case EnumGatherStatus.Cultivate:
                    ins.WriteInt(693591300);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumGeneralStatus from ten codes. Three of them match same-named members
        /// elsewhere: None, Fight (as in EnumArmyStatus) and Idle (as in EnumArmyTask).
        /// </summary>
        public static void EnumGeneralStatus_Read(OutStream os, out EnumGeneralStatus v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1807316709:
                    v = EnumGeneralStatus.Captive;
                    return;

                case -1623898698:
                    v = EnumGeneralStatus.Warpath;
                    return;

                case -1503227594:
                    v = EnumGeneralStatus.None;
                    return;

                case -1468868483:
                    v = EnumGeneralStatus.InHotel;
                    return;

                case -1184595622:
                    v = EnumGeneralStatus.Yield;
                    return;

                case 239593190:
                    v = EnumGeneralStatus.ResidenceGuard;
                    return;

                // 742876739 is the EnumArmyStatus.Fight code as well, so a Fight from either
                // writer reads as Fight here.
                case 742876739:
                    v = EnumGeneralStatus.Fight;
                    return;

                case 1480923670:
                    v = EnumGeneralStatus.CityGuard;
                    return;

                case 1628612613:
                    v = EnumGeneralStatus.Idle;
                    return;

                case 1628809227:
                    v = EnumGeneralStatus.Sale;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes an EnumGeneralStatus. For example, Captive goes out as -1807316709, the same int
        /// EnumGeneralStatus_Read maps back to Captive.
        /// </summary>
        public static void EnumGeneralStatus_Write(InStream ins, EnumGeneralStatus v)
        {
            switch (v)
            {
                case EnumGeneralStatus.None:
                    ins.WriteInt(-1503227594);
                    break;

                case EnumGeneralStatus.Yield:
                    ins.WriteInt(-1184595622);
                    break;

                case EnumGeneralStatus.Captive:
                    ins.WriteInt(-1807316709);
                    break;

                case EnumGeneralStatus.InHotel:
                    ins.WriteInt(-1468868483);
                    break;

                case EnumGeneralStatus.Idle:
                    ins.WriteInt(1628612613);
                    break;

                case EnumGeneralStatus.CityGuard:
                    ins.WriteInt(1480923670);
                    break;

                case EnumGeneralStatus.Warpath:
                    ins.WriteInt(-1623898698);
                    break;

                case EnumGeneralStatus.ResidenceGuard:
                    ins.WriteInt(239593190);
                    break;

                case EnumGeneralStatus.Fight:
                    ins.WriteInt(742876739);
                    break;

                case EnumGeneralStatus.Sale:
                    ins.WriteInt(1628809227);
                    break;
            }
        }

        /// <summary>
        /// Four-code reader for EnumItemType. Any int not in this list ends in the exception, even
        /// one that is a valid code for another enumeration in this class.
        /// </summary>
        public static void EnumItemType_Read(OutStream os, out EnumItemType v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -738164840:
                    v = EnumItemType.Speed;
                    return;

                case -437872212:
                    v = EnumItemType.Treasure;
                    return;

                case -128218144:
                    v = EnumItemType.Box;
                    return;

                case 1383471647:
                    v = EnumItemType.Produce;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes the EnumItemType code. Treasure, Speed, Produce and Box each have one fixed int,
        /// and no other value produces output.
        /// </summary>
        public static void EnumItemType_Write(InStream ins, EnumItemType v)
        {
            switch (v)
            {
                case EnumItemType.Treasure:
                    ins.WriteInt(-437872212);
                    break;

                case EnumItemType.Speed:
                    ins.WriteInt(-738164840);
                    break;

                case EnumItemType.Produce:
                    ins.WriteInt(1383471647);
                    break;

                case EnumItemType.Box:
                    ins.WriteInt(-128218144);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumLeagueOfficialPos. Its None shares the code of the other None members, so a
        /// None written by any of those writers also reads here as None.
        /// </summary>
        public static void EnumLeagueOfficialPos_Read(OutStream os, out EnumLeagueOfficialPos v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1894573605:
                    v = EnumLeagueOfficialPos.VicePresident;
                    return;

                case -1503227594:
                    v = EnumLeagueOfficialPos.None;
                    return;

                case 801966425:
                    v = EnumLeagueOfficialPos.Elder;
                    return;

                case 853684670:
                    v = EnumLeagueOfficialPos.Nazir;
                    return;

                case 1586551287:
                    v = EnumLeagueOfficialPos.Member;
                    return;

                case 1771538231:
                    v = EnumLeagueOfficialPos.President;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes one of the six EnumLeagueOfficialPos codes. For example, President goes out as
        /// 1771538231 and Member as 1586551287.
        /// </summary>
        public static void EnumLeagueOfficialPos_Write(InStream ins, EnumLeagueOfficialPos v)
        {
            switch (v)
            {
                case EnumLeagueOfficialPos.None:
                    ins.WriteInt(-1503227594);
                    break;

                case EnumLeagueOfficialPos.Member:
                    ins.WriteInt(1586551287);
                    break;

                case EnumLeagueOfficialPos.Nazir:
                    ins.WriteInt(853684670);
                    break;

                case EnumLeagueOfficialPos.Elder:
                    ins.WriteInt(801966425);
                    break;

                case EnumLeagueOfficialPos.VicePresident:
                    ins.WriteInt(-1894573605);
                    break;

                case EnumLeagueOfficialPos.President:
                    ins.WriteInt(1771538231);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumMapFieldType from eight codes. Any other int throws.
        /// </summary>
        public static void EnumMapFieldType_Read(OutStream os, out EnumMapFieldType v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1432180059:
                    v = EnumMapFieldType.Bog;
                    return;

                case -1100074137:
                    v = EnumMapFieldType.Lake;
                    return;

                case -1083189875:
                    v = EnumMapFieldType.Forest;
                    return;

                case -803934465:
                    v = EnumMapFieldType.Flat;
                    return;

                case -589015907:
                    v = EnumMapFieldType.WonderLand;
                    return;

                case -74075733:
                    v = EnumMapFieldType.Hungriness;
                    return;

                case 349492904:
                    v = EnumMapFieldType.Grassland;
                    return;

                case 717171139:
                    v = EnumMapFieldType.Country;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes the EnumMapFieldType code. For example, Lake becomes -1100074137, which
        /// EnumMapFieldType_Read turns back into Lake.
        /// </summary>
        public static void EnumMapFieldType_Write(InStream ins, EnumMapFieldType v)
        {
            switch (v)
            {
                case EnumMapFieldType.Flat:
                    ins.WriteInt(-803934465);
                    break;

                case EnumMapFieldType.Grassland:
                    ins.WriteInt(349492904);
                    break;

                case EnumMapFieldType.Forest:
                    ins.WriteInt(-1083189875);
                    break;

                case EnumMapFieldType.Hungriness:
                    ins.WriteInt(-74075733);
                    break;

                case EnumMapFieldType.Country:
                    ins.WriteInt(717171139);
                    break;

                case EnumMapFieldType.Bog:
                    ins.WriteInt(-1432180059);
                    break;

                case EnumMapFieldType.Lake:
                    ins.WriteInt(-1100074137);
                    break;

                case EnumMapFieldType.WonderLand:
                    ins.WriteInt(-589015907);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumNamed from the longest table in the class. Several of its codes are the
        /// same ints EnumTargetType uses for members of the same name: those for Stone, Food, Wood,
        /// Gold, Morale, Population, Complain and None.
        /// </summary>
        public static void EnumNamed_Read(OutStream os, out EnumNamed v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1998491959:
                    v = EnumNamed.LeagueTemple;
                    return;

                case -1964113117:
                    v = EnumNamed.City;
                    return;

                case -1849993998:
                    v = EnumNamed.DigTech;
                    return;

                case -1800156153:
                    v = EnumNamed.ReserveTech0;
                    return;

                case -1772313414:
                    v = EnumNamed.SignalFire;
                    return;

                case -1758874610:
                    v = EnumNamed.LeadSoldierTech;
                    return;

                case -1758027238:
                    v = EnumNamed.Barrack;
                    return;

                case -1662997270:
                    v = EnumNamed.OfficialPos;
                    return;

                case -1503227594:
                    v = EnumNamed.None;
                    return;

                case -1417819129:
                    v = EnumNamed.ReserveTech6;
                    return;

                case -1375638172:
                    v = EnumNamed.StoneYield;
                    return;

                case -1373189113:
                    v = EnumNamed.ReserveTech9;
                    return;

                case -1298044629:
                    v = EnumNamed.CityProtectTech;
                    return;

                case -1249449026:
                    v = EnumNamed.DukePos;
                    return;

                case -1224912644:
                    v = EnumNamed.RackTech;
                    return;

                case -1163252301:
                    v = EnumNamed.GrowTech;
                    return;

                case -1154773621:
                    v = EnumNamed.Official;
                    return;

                case -1108546272:
                    v = EnumNamed.Depot;
                    return;

                case -1037807805:
                    v = EnumNamed.General;
                    return;

                case -1035482105:
                    v = EnumNamed.ReserveTech4;
                    return;

                case -996880055:
                    v = EnumNamed.WorkShop;
                    return;

                case -749550601:
                    v = EnumNamed.Stone;
                    return;

                case -730659383:
                    v = EnumNamed.Food;
                    return;

                case -730659368:
                    v = EnumNamed.Wood;
                    return;

                case -353194716:
                    v = EnumNamed.Stable;
                    return;

                case -327374857:
                    v = EnumNamed.Gold;
                    return;

                case -317532331:
                    v = EnumNamed.Morale;
                    return;

                case -313468750:
                    v = EnumNamed.Parade;
                    return;

                case -226178041:
                    v = EnumNamed.ReserveTech3;
                    return;

                case -105419915:
                    v = EnumNamed.SkirmisherBarrack;
                    return;

                case 50052475:
                    v = EnumNamed.AlchemyTech;
                    return;

                case 83017960:
                    v = EnumNamed.Hotel;
                    return;

                case 130867254:
                    v = EnumNamed.IronHouse;
                    return;

                case 141219443:
                    v = EnumNamed.GeneralStrainTech;
                    return;

                case 156158983:
                    v = EnumNamed.ReserveTech1;
                    return;

                case 180826975:
                    v = EnumNamed.Dak;
                    return;

                case 232036662:
                    v = EnumNamed.IronYield;
                    return;

                case 329227631:
                    v = EnumNamed.RecruitHouse;
                    return;

                case 332428660:
                    v = EnumNamed.SmeltTech;
                    return;

                case 417203670:
                    v = EnumNamed.Iron;
                    return;

                case 419108765:
                    v = EnumNamed.FortificationTech;
                    return;

                case 538496007:
                    v = EnumNamed.ReserveTech7;
                    return;

                case 607350048:
                    v = EnumNamed.Reputation;
                    return;

                case 619312182:
                    v = EnumNamed.GeneralHabitusTech;
                    return;

                case 707534625:
                    v = EnumNamed.StorageTech;
                    return;

                case 751463939:
                    v = EnumNamed.ProtectTech;
                    return;

                case 757948734:
                    v = EnumNamed.Population;
                    return;

                case 832558926:
                    v = EnumNamed.Market;
                    return;

                case 892867295:
                    v = EnumNamed.AttackTech;
                    return;

                case 907213864:
                    v = EnumNamed.GodmanTech;
                    return;

                case 920833031:
                    v = EnumNamed.ReserveTech5;
                    return;

                case 965463047:
                    v = EnumNamed.ReserveTech8;
                    return;

                case 1051248553:
                    v = EnumNamed.ClairvoyanceTech;
                    return;

                case 1342494922:
                    v = EnumNamed.FeelTech;
                    return;

                case 1505248275:
                    v = EnumNamed.College;
                    return;

                case 1712802950:
                    v = EnumNamed.FoodYield;
                    return;

                case 1712820527:
                    v = EnumNamed.WoodYield;
                    return;

                case 1748145389:
                    v = EnumNamed.TrainingTech;
                    return;

                case 1805674915:
                    v = EnumNamed.Complain;
                    return;

                case 1911534709:
                    v = EnumNamed.ClairaudientTech;
                    return;

                case 1957967226:
                    v = EnumNamed.House;
                    return;

                case 2044397570:
                    v = EnumNamed.ReinTech;
                    return;

                case 2059757998:
                    v = EnumNamed.Rampart;
                    return;

                case 2091771869:
                    v = EnumNamed.LopTech;
                    return;

                case 2112474119:
                    v = EnumNamed.ReserveTech2;
                    return;
            }
            // Reached when the int is none of the labels above. A new EnumNamed member needs its
            // case added here and in EnumNamed_Write with the same int; otherwise its code throws
            // here.
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes EnumNamed members. ReserveTech0 through ReserveTech9 each have their own fixed
        /// code, like every other member, so they round-trip the same way.
        /// </summary>
        public static void EnumNamed_Write(InStream ins, EnumNamed v)
        {
            switch (v)
            {
                case EnumNamed.None:
                    ins.WriteInt(-1503227594);
                    break;

                case EnumNamed.Reputation:
                    ins.WriteInt(607350048);
                    break;

                case EnumNamed.OfficialPos:
                    ins.WriteInt(-1662997270);
                    break;

                case EnumNamed.DukePos:
                    ins.WriteInt(-1249449026);
                    break;

                case EnumNamed.Gold:
                    ins.WriteInt(-327374857);
                    break;

                case EnumNamed.Food:
                    ins.WriteInt(-730659383);
                    break;

                case EnumNamed.Wood:
                    ins.WriteInt(-730659368);
                    break;

                case EnumNamed.Stone:
                    ins.WriteInt(-749550601);
                    break;

                case EnumNamed.Iron:
                    ins.WriteInt(417203670);
                    break;

                case EnumNamed.FoodYield:
                    ins.WriteInt(1712802950);
                    break;

                case EnumNamed.WoodYield:
                    ins.WriteInt(1712820527);
                    break;

                case EnumNamed.StoneYield:
                    ins.WriteInt(-1375638172);
                    break;

                case EnumNamed.IronYield:
                    ins.WriteInt(232036662);
                    break;

                case EnumNamed.Official:
                    ins.WriteInt(-1154773621);
                    break;

                case EnumNamed.City:
                    ins.WriteInt(-1964113117);
                    break;

                case EnumNamed.House:
                    ins.WriteInt(1957967226);
                    break;

                case EnumNamed.Market:
                    ins.WriteInt(832558926);
                    break;

                case EnumNamed.Hotel:
                    ins.WriteInt(83017960);
                    break;

                case EnumNamed.Depot:
                    ins.WriteInt(-1108546272);
                    break;

                case EnumNamed.RecruitHouse:
                    ins.WriteInt(329227631);
                    break;

                case EnumNamed.College:
                    ins.WriteInt(1505248275);
                    break;

                case EnumNamed.IronHouse:
                    ins.WriteInt(130867254);
                    break;

                case EnumNamed.WorkShop:
                    ins.WriteInt(-996880055);
                    break;

                case EnumNamed.Barrack:
                    ins.WriteInt(-1758027238);
                    break;

                case EnumNamed.SkirmisherBarrack:
                    ins.WriteInt(-105419915);
                    break;

                case EnumNamed.Parade:
                    ins.WriteInt(-313468750);
                    break;

                case EnumNamed.Stable:
                    ins.WriteInt(-353194716);
                    break;

                case EnumNamed.Dak:
                    ins.WriteInt(180826975);
                    break;

                case EnumNamed.SignalFire:
                    ins.WriteInt(-1772313414);
                    break;

                case EnumNamed.LeagueTemple:
                    ins.WriteInt(-1998491959);
                    break;

                case EnumNamed.Rampart:
                    ins.WriteInt(2059757998);
                    break;

                case EnumNamed.GrowTech:
                    ins.WriteInt(-1163252301);
                    break;

                case EnumNamed.LopTech:
                    ins.WriteInt(2091771869);
                    break;

                case EnumNamed.DigTech:
                    ins.WriteInt(-1849993998);
                    break;

                case EnumNamed.SmeltTech:
                    ins.WriteInt(332428660);
                    break;

                case EnumNamed.AlchemyTech:
                    ins.WriteInt(50052475);
                    break;

                case EnumNamed.ReinTech:
                    ins.WriteInt(2044397570);
                    break;

                case EnumNamed.FortificationTech:
                    ins.WriteInt(419108765);
                    break;

                case EnumNamed.StorageTech:
                    ins.WriteInt(707534625);
                    break;

                case EnumNamed.TrainingTech:
                    ins.WriteInt(1748145389);
                    break;

                case EnumNamed.AttackTech:
                    ins.WriteInt(892867295);
                    break;

                case EnumNamed.GeneralHabitusTech:
                    ins.WriteInt(619312182);
                    break;

                case EnumNamed.GeneralStrainTech:
                    ins.WriteInt(141219443);
                    break;

                case EnumNamed.ReserveTech0:
                    ins.WriteInt(-1800156153);
                    break;

                case EnumNamed.ProtectTech:
                    ins.WriteInt(751463939);
                    break;

                case EnumNamed.LeadSoldierTech:
                    ins.WriteInt(-1758874610);
                    break;

                case EnumNamed.FeelTech:
                    ins.WriteInt(1342494922);
                    break;

                case EnumNamed.ClairvoyanceTech:
                    ins.WriteInt(1051248553);
                    break;

                case EnumNamed.ClairaudientTech:
                    ins.WriteInt(1911534709);
                    break;

                case EnumNamed.RackTech:
                    ins.WriteInt(-1224912644);
                    break;

                case EnumNamed.CityProtectTech:
                    ins.WriteInt(-1298044629);
                    break;

                case EnumNamed.GodmanTech:
                    ins.WriteInt(907213864);
                    break;

                case EnumNamed.ReserveTech1:
                    ins.WriteInt(156158983);
                    break;

                case EnumNamed.ReserveTech2:
                    ins.WriteInt(2112474119);
                    break;

                case EnumNamed.ReserveTech3:
                    ins.WriteInt(-226178041);
                    break;

                case EnumNamed.ReserveTech4:
                    ins.WriteInt(-1035482105);
                    break;

                case EnumNamed.ReserveTech5:
                    ins.WriteInt(920833031);
                    break;

                case EnumNamed.ReserveTech6:
                    ins.WriteInt(-1417819129);
                    break;

                case EnumNamed.ReserveTech7:
                    ins.WriteInt(538496007);
                    break;

                case EnumNamed.ReserveTech8:
                    ins.WriteInt(965463047);
                    break;

                case EnumNamed.ReserveTech9:
                    ins.WriteInt(-1373189113);
                    break;

                case EnumNamed.General:
                    ins.WriteInt(-1037807805);
                    break;

                case EnumNamed.Morale:
                    ins.WriteInt(-317532331);
                    break;

                case EnumNamed.Complain:
                    ins.WriteInt(1805674915);
                    break;

                case EnumNamed.Population:
                    ins.WriteInt(757948734);
                    break;
            }
        }

        /// <summary>
        /// Only one code, 1568124358, is accepted, giving Peace; every other int throws. That int
        /// is also EnumPlayerStatus.Peace, so a Peace written as a player status reads here too.
        /// </summary>
        public static void EnumPeaceStatus_Read(OutStream os, out EnumPeaceStatus v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case 1568124358:
                    v = EnumPeaceStatus.Peace;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes Peace as 1568124358. For any other value of this enumeration, no case matches and
        /// nothing is written.
        /// </summary>
        public static void EnumPeaceStatus_Write(InStream ins, EnumPeaceStatus v)
        {
            switch (v)
            {
                case EnumPeaceStatus.Peace:
                    ins.WriteInt(1568124358);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumPlayerStatus. New maps from -2145033991 and Vacation from 807346940, while
        /// Normal and Peace use the codes shared with other enumerations.
        /// </summary>
        public static void EnumPlayerStatus_Read(OutStream os, out EnumPlayerStatus v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -2145033991:
                    v = EnumPlayerStatus.New;
                    return;

                case 446682791:
                    v = EnumPlayerStatus.Normal;
                    return;

                case 807346940:
                    v = EnumPlayerStatus.Vacation;
                    return;

                case 1568124358:
                    v = EnumPlayerStatus.Peace;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes the four EnumPlayerStatus codes. Normal goes out as 446682791, so the same int
        /// also satisfies the Normal case of the other status readers.
        /// </summary>
        public static void EnumPlayerStatus_Write(InStream ins, EnumPlayerStatus v)
        {
            switch (v)
            {
                case EnumPlayerStatus.New:
                    ins.WriteInt(-2145033991);
                    break;

                case EnumPlayerStatus.Normal:
                    ins.WriteInt(446682791);
                    break;

                case EnumPlayerStatus.Peace:
                    ins.WriteInt(1568124358);
                    break;

                case EnumPlayerStatus.Vacation:
                    ins.WriteInt(807346940);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumPointPartInRelation from four codes. For example, 1229702865 yields
        /// MainDefence and -801810019 yields MainAttack.
        /// </summary>
        public static void EnumPointPartInRelation_Read(OutStream os, out EnumPointPartInRelation v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -801810019:
                    v = EnumPointPartInRelation.MainAttack;
                    return;

                case 1044540791:
                    v = EnumPointPartInRelation.AssitAttack;
                    return;

                case 1229702865:
                    v = EnumPointPartInRelation.MainDefence;
                    return;

                case 1522893998:
                    v = EnumPointPartInRelation.AssitDefence;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes the four EnumPointPartInRelation codes that the reader accepts, one WriteInt per
        /// listed member.
        /// </summary>
        public static void EnumPointPartInRelation_Write(InStream ins, EnumPointPartInRelation v)
        {
            switch (v)
            {
                case EnumPointPartInRelation.MainDefence:
                    ins.WriteInt(1229702865);
                    break;

                case EnumPointPartInRelation.AssitDefence:
                    ins.WriteInt(1522893998);
                    break;

                case EnumPointPartInRelation.MainAttack:
                    ins.WriteInt(-801810019);
                    break;

                case EnumPointPartInRelation.AssitAttack:
                    ins.WriteInt(1044540791);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumRequireType from five codes. For example, 437192293 gives Build and
        /// 1972319073 gives Technology; anything else throws.
        /// </summary>
        public static void EnumRequireType_Read(OutStream os, out EnumRequireType v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -872941525:
                    v = EnumRequireType.Resource;
                    return;

                case 437192293:
                    v = EnumRequireType.Build;
                    return;

                case 900140667:
                    v = EnumRequireType.Cimelia;
                    return;

                case 1972319073:
                    v = EnumRequireType.Technology;
                    return;

                case 2037481890:
                    v = EnumRequireType.Properity;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes an EnumRequireType. Properity goes out as 2037481890 and Cimelia as 900140667,
        /// matching the reader's labels exactly.
        /// </summary>
        public static void EnumRequireType_Write(InStream ins, EnumRequireType v)
        {
            switch (v)
            {
                case EnumRequireType.Properity:
                    ins.WriteInt(2037481890);
                    break;

                case EnumRequireType.Build:
                    ins.WriteInt(437192293);
                    break;

                case EnumRequireType.Resource:
                    ins.WriteInt(-872941525);
                    break;

                case EnumRequireType.Technology:
                    ins.WriteInt(1972319073);
                    break;

                case EnumRequireType.Cimelia:
                    ins.WriteInt(900140667);
                    break;
            }
        }

        /// <summary>
        /// Two-code reader. 446682791 gives Normal, the same int other status enumerations use for
        /// Normal, and -787027533 gives Researching.
        /// </summary>
        public static void EnumResearchStatus_Read(OutStream os, out EnumResearchStatus v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -787027533:
                    v = EnumResearchStatus.Researching;
                    return;

                case 446682791:
                    v = EnumResearchStatus.Normal;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes Normal or Researching. Any other value writes nothing, so a following read would
        /// see whatever int comes next in the stream.
        /// </summary>
        public static void EnumResearchStatus_Write(InStream ins, EnumResearchStatus v)
        {
            switch (v)
            {
                case EnumResearchStatus.Normal:
                    ins.WriteInt(446682791);
                    break;

                case EnumResearchStatus.Researching:
                    ins.WriteInt(-787027533);
                    break;
            }
        }

        /// <summary>
        /// Reads an EnumTargetType from twenty-three codes, more than any reader here except
        /// EnumNamed. Many of these codes match same-named members of EnumNamed, so the caller's
        /// choice of reader, not the int, fixes the type.
        /// </summary>
        public static void EnumTargetType_Read(OutStream os, out EnumTargetType v)
        {
            int num = os.ReadInt();
            switch (num)
            {
                case -1692133010:
                    v = EnumTargetType.FlagName;
                    return;

                case -1620373640:
                    v = EnumTargetType.ChatInLeague;
                    return;

                case -1503227594:
                    v = EnumTargetType.None;
                    return;

                case -1474973481:
                    v = EnumTargetType.ChatInPrivate;
                    return;

                case -1165131888:
                    v = EnumTargetType.Spell;
                    return;

                case -935441608:
                    v = EnumTargetType.TaxRate;
                    return;

                // Stone, Food and Wood below use the same ints as EnumNamed.Stone, EnumNamed.Food
                // and EnumNamed.Wood.
                case -749550601:
                    v = EnumTargetType.Stone;
                    return;

                case -730659383:
                    v = EnumTargetType.Food;
                    return;

                case -730659368:
                    v = EnumTargetType.Wood;
                    return;

                case -601870628:
                    v = EnumTargetType.PlayerStatus;
                    return;

                case -327374857:
                    v = EnumTargetType.Gold;
                    return;

                case -317532331:
                    v = EnumTargetType.Morale;
                    return;

                case -245328189:
                    v = EnumTargetType.ChatInWorld;
                    return;

                case -95506744:
                    v = EnumTargetType.OpenRate;
                    return;

                case 406431601:
                    v = EnumTargetType.Building;
                    return;

                case 757948734:
                    v = EnumTargetType.Population;
                    return;

                // Metal is 834715787, a different int from the 417203670 that EnumNamed uses for
                // Iron.
                case 834715787:
                    v = EnumTargetType.Metal;
                    return;

                case 1121459352:
                    v = EnumTargetType.Army;
                    return;

                case 1256528376:
                    v = EnumTargetType.Hero;
                    return;

                case 1805674915:
                    v = EnumTargetType.Complain;
                    return;

                case 1952055683:
                    v = EnumTargetType.EmperorName;
                    return;

                case 2020570903:
                    v = EnumTargetType.Transfer;
                    return;

                case 2056169281:
                    v = EnumTargetType.Training;
                    return;
            }
            throw new Exception("unknown enumeration member!");
        }

        /// <summary>
        /// Writes one of the twenty-three EnumTargetType codes, each identical to the label its
        /// reader maps back to that member. For example, ChatInWorld goes out as -245328189 and
        /// returns as ChatInWorld.
        /// </summary>
        public static void EnumTargetType_Write(InStream ins, EnumTargetType v)
        {
            switch (v)
            {
                case EnumTargetType.None:
                    ins.WriteInt(-1503227594);
                    break;

                case EnumTargetType.Building:
                    ins.WriteInt(406431601);
                    break;

                case EnumTargetType.Wood:
                    ins.WriteInt(-730659368);
                    break;

                case EnumTargetType.Food:
                    ins.WriteInt(-730659383);
                    break;

                case EnumTargetType.Stone:
                    ins.WriteInt(-749550601);
                    break;

                case EnumTargetType.Metal:
                    ins.WriteInt(834715787);
                    break;

                case EnumTargetType.Hero:
                    ins.WriteInt(1256528376);
                    break;

                case EnumTargetType.Gold:
                    ins.WriteInt(-327374857);
                    break;

                case EnumTargetType.Transfer:
                    ins.WriteInt(2020570903);
                    break;

                case EnumTargetType.Training:
                    ins.WriteInt(2056169281);
                    break;

                case EnumTargetType.Army:
                    ins.WriteInt(1121459352);
                    break;

                case EnumTargetType.Morale:
                    ins.WriteInt(-317532331);
                    break;

                case EnumTargetType.Complain:
                    ins.WriteInt(1805674915);
                    break;

                case EnumTargetType.Population:
                    ins.WriteInt(757948734);
                    break;

                case EnumTargetType.Spell:
                    ins.WriteInt(-1165131888);
                    break;

                case EnumTargetType.EmperorName:
                    ins.WriteInt(1952055683);
                    break;

                case EnumTargetType.FlagName:
                    ins.WriteInt(-1692133010);
                    break;

                case EnumTargetType.PlayerStatus:
                    ins.WriteInt(-601870628);
                    break;

                case EnumTargetType.OpenRate:
                    ins.WriteInt(-95506744);
                    break;

                case EnumTargetType.TaxRate:
                    ins.WriteInt(-935441608);
                    break;

                case EnumTargetType.ChatInWorld:
                    ins.WriteInt(-245328189);
                    break;

                case EnumTargetType.ChatInLeague:
                    ins.WriteInt(-1620373640);
                    break;

                case EnumTargetType.ChatInPrivate:
                    ins.WriteInt(-1474973481);
                    break;
            }
        }
    }
}
