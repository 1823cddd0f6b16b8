using System.Collections;

namespace FengShenServer
{
    public class PtPVPEnemyGeneralList : ArrayList
    {
    }
}
