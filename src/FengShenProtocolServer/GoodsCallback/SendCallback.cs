using VirtualWorld;
using FengShenServer;

namespace Goods.GoodsCallback
{
    /// <summary>
    /// Tells the player that goods were put into his bag (a picked mail attachment).
    /// </summary>
    public class SendCallback
    {
        public const int CallbackID_AddItem = -710144307;

        /// <summary>
        /// Writes the callback id, then the goods id and the count added.
        /// </summary>
        public static byte[] AddItem(BagItem Item)
        {
            InStream s = new InStream();
            s.WriteInt(CallbackID_AddItem);
            s.WriteInt(Item.ItemId);
            s.WriteInt(Item.ItemCount);
            return s.GetByteStream();
        }
    }
}
