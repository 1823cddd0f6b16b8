/*
 * Five magic categories, valued zero to four in declaration order.
 */
using ServerUtility;

namespace BattleProtocolServer
{
    public enum MagicType
    {
        Buff,
        Debuff,
        Damage,
        Refresh,
        Other
    }
}
