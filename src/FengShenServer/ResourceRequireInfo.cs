/*
 * One resource requirement: an EnumNamed target, defaulting to None, and a required count.
 */
namespace FengShenServer
{
    public class ResourceRequireInfo
    {
        public EnumNamed NamedID = EnumNamed.None;
        public int RequireNum = 0;
    }
}
