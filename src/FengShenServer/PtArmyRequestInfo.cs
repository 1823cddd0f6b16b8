/*
 * Army request record with its stream encoding: Write puts the task, target X and Y, encampment
 * time, resource list and general list on an InStream in that order, and Read takes them back from
 * an OutStream in the same order.
 */
using System;
using VirtualWorld;

namespace FengShenServer
{
    public struct PtArmyRequestInfo
    {
        public EnumArmyTask Task;
        public System.Int32 TargetPosX;
        public System.Int32 TargetPosY;
        public PtTimeSpend EncampmentTimeSpend;
        public PtArmyResourceTakeList ResourceTakeList;
        public PtArmyGeneralLeadList GeneralLeadList;

        public static void Write(InStream ins, PtArmyRequestInfo v)
        {
            // Nothing on the stream marks which field is which, so a change in order must be made
            // in Write and Read together.
            METHOD.EnumArmyTask_Write(ins, v.Task);
            ins.WriteInt(v.TargetPosX);
            ins.WriteInt(v.TargetPosY);
            PtTimeSpend.Write(ins, v.EncampmentTimeSpend);
            PtArmyResourceTakeList.Write(ins, v.ResourceTakeList);
            PtArmyGeneralLeadList.Write(ins, v.GeneralLeadList);
        }

        public static void Read(OutStream os, out PtArmyRequestInfo v)
        {
            // Starting from default gives every field a value before each reader fills it in.
            v = default(PtArmyRequestInfo);
            METHOD.EnumArmyTask_Read(os, out v.Task);
            v.TargetPosX = os.ReadInt();
            v.TargetPosY = os.ReadInt();
            PtTimeSpend.Read(os, out v.EncampmentTimeSpend);
            PtArmyResourceTakeList.Read(os, out v.ResourceTakeList);
            PtArmyGeneralLeadList.Read(os, out v.GeneralLeadList);
        }
    }//PtArmyRequestInfo
}
