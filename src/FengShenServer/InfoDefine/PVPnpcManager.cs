/*
 * An eager singleton: one static instance is created at type initialization and returned by the
 * read-only Instance property.
 */
using FengShenServer.InfoDefine;

namespace FengShenServer.InfoDefine
{
    class PVPnpcManager
    {
        private static PVPnpcManager _instance = new PVPnpcManager();

        public static PVPnpcManager Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
