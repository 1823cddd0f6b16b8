using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.PVPRequestBack
{
    /// <summary>
    /// Replies of the tower (PVP) fights: the tactic window that opens before a fight and the
    /// result of the fight. Each message starts with its callback id, then the fields in order.
    /// </summary>
    public class SendCallback
    {
        public const int CallbackID_BackSetTactic = 1163544056;
        public const int CallbackID_OnRequsetFightWithFail = -1503924823;
        public const int CallbackID_OnRequsetFightWithOK = 1567679309;

        /// <summary>
        /// Asks a player to set the tactics of the fight TacticID: his own general, the opponent,
        /// the seconds he has to answer (SetTime) and the second time value sent with it.
        /// </summary>
        public static byte[] BackSetTactic(int TacticID, int AttUserID, PtPVPGeneralInfo SelfGeneral, PtPVPGeneralInfo EnemyGeneral, int SetTime, int WaitTime)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_BackSetTactic);
            s.WriteInt(TacticID);
            s.WriteInt(AttUserID);
            PtPVPGeneralInfo.Write(s, SelfGeneral);
            PtPVPGeneralInfo.Write(s, EnemyGeneral);
            s.WriteInt(SetTime);
            s.WriteInt(WaitTime);
            return s.GetByteStream();
        }

        /// <summary>
        /// The challenge could not be fought: ErrorCode says why; the two cooldowns are -1 when
        /// there is none to report.
        /// </summary>
        public static byte[] OnRequsetFightWithFail(int CityID, string SelfGeneralName, string EnemyGeneralName, bool UseGold, int ErrorCode, int SelfCDTime, int OtherCDTime)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequsetFightWithFail);
            s.WriteInt(CityID);
            s.WriteString(SelfGeneralName);
            s.WriteString(EnemyGeneralName);
            s.WriteBool(UseGold);
            s.WriteInt(ErrorCode);
            s.WriteInt(SelfCDTime);
            s.WriteInt(OtherCDTime);
            return s.GetByteStream();
        }

        /// <summary>
        /// The result of a fought challenge and the number of fights the player has left.
        /// </summary>
        public static byte[] OnRequsetFightWithOK(int CityID, string SelfGeneralName, string EnemyGeneralName, bool UseGold, PtPVPFightResultInfo ResultInfo, int HadPoint)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_OnRequsetFightWithOK);
            s.WriteInt(CityID);
            s.WriteString(SelfGeneralName);
            s.WriteString(EnemyGeneralName);
            s.WriteBool(UseGold);
            PtPVPFightResultInfo.Write(s, ResultInfo);
            s.WriteInt(HadPoint);
            return s.GetByteStream();
        }
    }
}
