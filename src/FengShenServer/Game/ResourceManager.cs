/*
 * Wraps a file-based .NET ResourceManager that reads resources with the base name GameServer from
 * the res directory, and returns strings by name.
 */
using System.Text;
using System.Resources;
namespace FengShenServer.Game
{
    public static class ResourceManager
    {
        static ResourceManager()
        {
            Init();
        }

        public static void Init()
        {
            if (rm == null)
            {
                // This double-checked lock lets concurrent Init calls create only one manager.
                lock (typeof(ResourceManager))
                {
                    if (rm == null)
                    {
                        rm = System.Resources.ResourceManager.CreateFileBasedResourceManager("GameServer", "res", null);
                    }
                }
            }
        }

        private static System.Resources.ResourceManager rm;
        public static string GetString(string name)
        {
            // Any exception while reading becomes an empty string. A name that is missing gives
            // the library's null instead.
            try
            {
                return rm.GetString(name);
            }
            catch { return ""; }
        }
    }
}
