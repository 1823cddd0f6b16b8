using System.Web;
using System.Data.SqlClient;
using ServerUtility;
using VirtualWorld;
using FengShenServer;

namespace FengShenServer.Game.AI
{
	#region METHOD
	#endregion
}
