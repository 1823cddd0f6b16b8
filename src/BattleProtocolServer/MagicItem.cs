//this is auto-generated file don't modify it!
using VirtualWorld;
using FengShenServer;
namespace BattleProtocolServer
{
    public struct MagicItem
    {
    		public int ItemId;	
		public string ItemName;	
		public string ItemDesc;	
		public int ItemConsume;	
		public MagicType ItemType;	


        /// <summary>
        /// Field order here defines the wire layout. Read must follow it, with ints and strings in
        /// these exact positions.
        /// </summary>
        static public void Write(InStream ins, MagicItem v)
        {
            //ItemId int
            ins.WriteInt(v.ItemId);	

            //ItemName string
            ins.WriteString(v.ItemName);	

            //ItemDesc string
            ins.WriteString(v.ItemDesc);	

            //ItemConsume int
            ins.WriteInt(v.ItemConsume);	

            //ItemType MagicType
            METHOD.MagicType_Write(ins, v.ItemType);

        }

        /// <summary>
        /// Must consume the fields in Write's order. The stream carries no field tags, so a
        /// mismatch misreads every later value.
        /// </summary>
        static public void Read(OutStream os, out MagicItem v)
            {
            v = new MagicItem();
            //ItemId int
            v.ItemId = os.ReadInt();	

            //ItemName string
            v.ItemName = os.ReadString();	

            //ItemDesc string
            v.ItemDesc = os.ReadString();	

            //ItemConsume int
            v.ItemConsume = os.ReadInt();	

            //ItemType MagicType
            MagicType ItemType;
            // The enum goes through the METHOD helper rather than a plain ReadInt.
            METHOD.MagicType_Read(os, out ItemType);
            v.ItemType = ItemType;

        }
    }
}
