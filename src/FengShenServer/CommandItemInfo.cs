using System.Collections.Generic;

namespace FengShenServer
{
    /// <summary>
    /// One command in a DbAccessChannel's queue: either a list of items run in order, or an
    /// action run on the channel's worker. Push returns the queued command.
    /// </summary>
    public class CommandItemInfo
    {
        internal readonly List<DbAccessItem> Items;
        internal readonly FengShenServer.Game.Action Action;

        internal CommandItemInfo(List<DbAccessItem> items)
        {
            Items = items;
        }

        internal CommandItemInfo(FengShenServer.Game.Action action)
        {
            Action = action;
        }
    }
}
