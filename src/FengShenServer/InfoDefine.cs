/*
 * Declares two public classes that have no members and no behavior.
 */
namespace FengShenServer
{
    public class ReservedTypeA
    {
    }

    public class ReservedTypeB
    {
    }
}
