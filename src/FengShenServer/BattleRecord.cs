using System.Xml.Serialization;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
}
