using System.Web;
using ServerUtility;
using VirtualWorld;
using FengShenServer;

namespace FengShenServer.Game.AI
{
	#region METHOD
	#endregion
}
