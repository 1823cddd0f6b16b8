/*
 * Wire form of a general leading an army, written and read field by field. Read must consume
 * exactly the order and widths Write produces, so any new field has to go into both methods at the
 * same position.
 */
namespace FengShenServer
{
    public struct PtArmyGeneralLeadInfo
    {
        public string GeneralName;  
        public string GeneralShowName;
        public int GeneralLevel;          
        public byte ProfessionType;    
        public int MagicUse;        
        public int SoldierID;          
        public int TakeNum;            
        public string BlearNum;       
        public EnumGeneralStatus State;        
        public int TransWorkTimes;
        public static void Write(VirtualWorld.InStream ins, FengShenServer.PtArmyGeneralLeadInfo v)
        {
            ins.WriteString(v.GeneralName);
            ins.WriteString(v.GeneralShowName);
            ins.WriteInt(v.GeneralLevel);
            ins.WriteByte(v.ProfessionType);
            ins.WriteInt(v.MagicUse);
            ins.WriteInt(v.SoldierID);
            ins.WriteInt(v.TakeNum);
            ins.WriteString(v.BlearNum);
            // State is encoded by the METHOD helper for EnumGeneralStatus, and Read decodes it
            // with the matching helper.
            FengShenServer.METHOD.EnumGeneralStatus_Write(ins, v.State);
            ins.WriteInt(v.TransWorkTimes);
        }
        public static void Read(VirtualWorld.OutStream os, out FengShenServer.PtArmyGeneralLeadInfo v)
        {
            // Starts from a default struct, then fills each field in the same order Write used.
            v = new PtArmyGeneralLeadInfo();
            v.GeneralName = os.ReadString();
            v.GeneralShowName = os.ReadString();
            v.GeneralLevel = os.ReadInt();
            v.ProfessionType = os.ReadByte();
            v.MagicUse = os.ReadInt();
            v.SoldierID = os.ReadInt();
            v.TakeNum = os.ReadInt();
            v.BlearNum = os.ReadString();
            FengShenServer.METHOD.EnumGeneralStatus_Read(os, out v.State);
            v.TransWorkTimes = os.ReadInt();
        }
    }
}
