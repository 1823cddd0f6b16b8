/*
 * Holds fixed integer ids for the battle protocol's requests, callbacks and return codes, and
 * converts MagicType values to and from the int each one is sent as. MagicType_Write puts one int
 * on an InStream for the member given, and MagicType_Read takes one int off an OutStream and maps
 * it back, so the pairs in the two switches must stay identical.
 */
using System;

namespace BattleProtocolServer
{
    public class METHOD
    {
        /// <summary>
        /// Being const, these values are copied into every assembly compiled against them, so
        /// changing one also needs those assemblies rebuilt.
        /// </summary>
        public const int CallbackID_DuelPhase = 113606844;
        public const int CallbackID_ReadyPhase = -1781663995;
        public const int CallbackID_MagicChanged = -1103224637;
        public const int RequestID_LeaveBattleField = 1042309591;
        public const int ReturnID_InvalidParameter = -1310754785;
        public const int CallbackID_UserReady = -2141198868;
        public const int CallbackID_BattleError = -1148073971;
        public const int CallbackID_ForcingAttackCallback = -2133437387;
        public const int CallbackID_InitBattleFeildInfo = -1554628724;
        public const int RequestID_DuelEnd = -419878302;
        public const int ReturnID_ReturnValue = -1050137448;
        public const int RequestID_CancelNextAttack = 1960904599;
        public const int RequestID_EnterBattleField = -1144432705;
        public const int RequestID_ChooseMagic = -559383991;
        public const int CallbackID_CancelNextAttackFail = 360380365;
        public const int ReturnID_SysException = -832147179;
        public const int ReturnID_UnkownMethod = 2008059688;
        public const int ReturnID_AppException = 1926371055;
        public const int RequestID_TrunRoundOver = 297241069;
        public const int CallbackID_BattleEnd = -1489518470;
        public const int RequestID_ForcingAttack = -1017378092;
        public const int CallbackID_CancelNextAttackOK = -1728636935;
        /// <summary>
        /// Each of the five members writes its own int, which MagicType_Read maps back to the same
        /// member.
        /// </summary>
        public static void MagicType_Write(VirtualWorld.InStream ins, MagicType v)
        {
            switch (v)
            {
                case MagicType.Buff: ins.WriteInt(809973258); break;
                case MagicType.Debuff: ins.WriteInt(-1609883624); break;
                case MagicType.Damage: ins.WriteInt(-360523504); break;
                case MagicType.Refresh: ins.WriteInt(839939657); break;
                case MagicType.Other: ins.WriteInt(-1862561193); break;
            }
        }//end  MagicType_Write()

        public static void MagicType_Read(VirtualWorld.OutStream os, out MagicType v)
        {
            // The cases below are in a different order than in MagicType_Write, but each int maps
            // to the same member as there.
            Int32 v2 = os.ReadInt();
            int v1 = (int)v2;
            switch (v1)
            {
                case 809973258: v = MagicType.Buff; break;
                case 839939657: v = MagicType.Refresh; break;
                case -1862561193: v = MagicType.Other; break;
                case -1609883624: v = MagicType.Debuff; break;
                case -360523504: v = MagicType.Damage; break;
                // An int listed for no member stops reading here with an exception, and v is never
                // set.
                default: throw new Exception("unknown enumeration member!");
            }
        }//end  MagicType_Read()
    }//end class METHOD
}
