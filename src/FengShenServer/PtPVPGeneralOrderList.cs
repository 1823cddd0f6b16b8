using System.Collections;

namespace FengShenServer
{
    public class PtPVPGeneralOrderList : ArrayList
    {
    }
}
