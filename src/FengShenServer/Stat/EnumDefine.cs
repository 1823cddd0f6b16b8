/*
 * Defines one result code, OK, with value zero.
 */
namespace FengShenServer.Stat
{
    public enum EnumErrorReturn
    {
        OK = 0
    }
}
