/*
 * Buy and Wait are 0, the defaults of their types.
 */
namespace MiscProtocolServer
{
    public enum DealType
    {
        Buy,
        Sell
    }
    public enum DealStatus
    {
        Wait,
        Dealing
    }
}
