/*
 * Holds one item attached to a purchase mail: the mail ID, the item ID and a count. The properties
 * are tagged with DataField names for mapping to stored data.
 */
using System;

namespace FengShenServer.Game
{
    /// <summary>
    /// Serializable lets the runtime serializers copy instances of this class by their private
    /// fields.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        //购买邮件编号
        private int id;

        //物品编号
        private int itemId;
        
        //物品数量
        private int itemCount;

        /// <summary>
        /// 购买邮件编号。
        /// </summary>
        [DataField("id")]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// 物品编号。
        /// </summary>
        [DataField("itemId")]
        public int ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
            }
        }

        /// <summary>
        /// 物品数量。
        /// </summary>
        [DataField("itemCount")]
        public int Count
        {
            // The property is named Count, but its DataField key is "itemCount", so code that maps
            // columns by field name must use that key.
            get
            {
                return itemCount;
            }
            set
            {
                itemCount = value;
            }
        }    
    }
}
