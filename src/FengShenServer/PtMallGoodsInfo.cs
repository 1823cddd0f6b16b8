/*
 * Serializes mall goods listings for the wire and holds the server-side record of a mall item.
 * PtMallGoodsList writes an int count followed by each PtMallGoodsInfo, and reads it back by
 * looping that count through PtMallGoodsInfo.Read. MallGoodsInfo carries pricing, availability and
 * purchase-limit settings. Its CurrPrice picks between the discount and the base price of the
 * attached GoodsInfo.
 */
using System;
using VirtualWorld;
using System;
using System.Collections;
using System.Net.Sockets;
using ServerUtility;


namespace FengShenServer
{
    /// <summary>
    /// Pt MallGoodsList
    /// </summary>
    public class PtMallGoodsList : ArrayList
    {
        /// <summary>
        /// Every element is cast to PtMallGoodsInfo in the foreach, so the list must contain only
        /// that struct or the cast throws after part of the list is written.
        /// </summary>
        public static void Write(InStream ins, PtMallGoodsList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtMallGoodsInfo item in v)
            {
                PtMallGoodsInfo.Write(ins, item);
            }
        }

        /// <summary>
        /// A count of zero or less leaves the loop unrun and yields an empty list, not null.
        /// </summary>
        public static void Read(OutStream os, out PtMallGoodsList v)
        {
            v = new PtMallGoodsList();
            int TheCount = os.ReadInt();
            for (int i = 0; i < TheCount; i++)
            {
                PtMallGoodsInfo TempItem;
                PtMallGoodsInfo.Read(os, out TempItem);
                v.Add(TempItem);
            }
        }
    }

    /// <summary>
    /// Record Information of Mall's Goods
    /// </summary>
    public class MallGoodsInfo
    {
        /// <summary>Mall Goods ID</summary>
        public int GoodsID = 0;
        /// <summary>Goods Information</summary>
        public GoodsInfo Goods = null;
        /// <summary>Mall Class</summary>
        public string MallClass = "";
        /// <summary>Discount Price</summary>
        public int DiscountPrice = 0;
        /// <summary>Current Can Be Bought</summary>
        public bool IsAvailable = false;
        /// <summary>Available Time</summary>
        public DateTime AvailableTime = Convert.ToDateTime("1900-01-01");
        /// <summary>Available Number</summary>
        public int AvailableNum = 0;
        /// <summary>User Buy Limit Number Per Day</summary>
        public int UserBuyLimitNumPerDay = 0;
        /// <summary>All Buy Limit Number Per Day</summary>
        public int AllBuyLimitNumPerDay = 0;
        /// <summary>Hot Sell</summary>
        public bool IsHotSell = false;
        /// <summary>Add-ons egift, rebate 0:no addons</summary>
        public int AddOnsProp = 0;

        /// <summary>New Goods</summary>
        public bool IsNewGoods = false; 

        /// <summary>
        /// A positive DiscountPrice overrides the base price. With DiscountPrice 80 and Goods.Price
        /// 100 the result is 80, while a discount of 0 or any negative value gives 100. Goods
        /// starts as null, so it must be set whenever no positive discount exists.
        /// </summary>
        public int CurrPrice
        {
            get 
            {
                if (DiscountPrice > 0)
                    return DiscountPrice;
                else
                    return Goods.Price; 
            }
        }
    }

    /// <summary>
    /// The wire layout is a string, four ints, a bool, a byte, a bool, a string and a bool, in the
    /// order Write sends them and Read consumes them.
    /// </summary>
    public struct PtMallGoodsInfo
    {
        public string MallClass;
        public int GoodsID;
        public int CurrPrice;
        public int memberPrice;
        public int OriginalPrice;
        public bool IsHotSell;
        /// <summary>
        /// This is a byte here but an int on MallGoodsInfo, so only values 0 to 255 can be carried
        /// on the wire.
        /// </summary>
        public byte AddOnsProp;
        /// <summary>Can Gift</summary>
        public bool CanGift;
        public string ExtraInfo;
        
        /// <summary>New Goods</summary>
        public bool IsNewGoods;  

        /// <summary>
        /// Field order must stay in step with Read, since nothing in the stream marks which field
        /// is which.
        /// </summary>
        public static void Write(InStream ins, PtMallGoodsInfo v)
        {
            ins.WriteString(v.MallClass);
            ins.WriteInt(v.GoodsID);
            ins.WriteInt(v.CurrPrice);
            ins.WriteInt(v.memberPrice);
            ins.WriteInt(v.OriginalPrice);
            ins.WriteBool(v.IsHotSell);
            ins.WriteByte(v.AddOnsProp);
            ins.WriteBool(v.CanGift);
            ins.WriteString(v.ExtraInfo);
            ins.WriteBool(v.IsNewGoods);
        }

        public static void Read(OutStream os, out PtMallGoodsInfo v)
        {
            v = new PtMallGoodsInfo();
            v.MallClass = os.ReadString();
            v.GoodsID = os.ReadInt();
            v.CurrPrice = os.ReadInt();
            v.memberPrice = os.ReadInt();
            v.OriginalPrice = os.ReadInt();
            v.IsHotSell = os.ReadBool();
            v.AddOnsProp = os.ReadByte();
            v.CanGift = os.ReadBool();
            v.ExtraInfo = os.ReadString();
            v.IsNewGoods = os.ReadBool();
        }
    }
}
