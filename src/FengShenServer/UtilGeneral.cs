/*
 * Serializes generals for the wire. OnSendCityGuardInfo and OnSendQuestRewardGeneralInfo write one
 * record as their whole body. PtGeneralList writes a count followed by that many PtGeneralInfo
 * records and reads them back the same way. PtGeneralInfo carries identity, level and price
 * values, current and limit pairs, and attribute families that each send an initial, current, base
 * and equipment-bonus value as separate ints. Write and Read visit the fields in the same order,
 * with the enum handled by METHOD and the equipment by PtGeneralEquipList. Changing one side
 * without the other, or without the peer, shifts every later field.
 */
using System;
using System.Net.Sockets;
using System.Web;
using System.Collections;

using VirtualWorld;
using VirtualWorld.SocketFramework;




namespace FengShenServer
{
	public class PtGeneralList: System.Collections.ArrayList
	{
		/// <summary>
		/// Each element is cast to PtGeneralInfo, so the list may hold only those values. A null
		/// list throws on Count.
		/// </summary>
		public static void Write(InStream ins, PtGeneralList v)
		{
			ins.WriteInt(v.Count);
			foreach (PtGeneralInfo iter in v)
			{
				PtGeneralInfo.Write(ins,iter);
			}
		}
		public static void Read(OutStream os, out PtGeneralList v)
		{
			v = new PtGeneralList();
			// The count is read first and that many records are then decoded in sequence. A count
			// of 0 or less leaves the list empty.
			for (int i = os.ReadInt(), j = 0; j < i; j++)
			{
				PtGeneralInfo t;
				PtGeneralInfo.Read(os,out t);
				v.Add(t);
			}
		}
	}

    /// <summary>
    /// PtGeneralInfo is a struct, so lists hold boxed copies and every Write call receives its own
    /// copy.
    /// </summary>
    public struct PtGeneralInfo
    {
        public String Name;
        public String ShowName;
        public byte GeneralType;
        public byte ProfessionType;
        public byte Gender;
        public int Icon;
        public String Describe;
        public int Level;
        public int Price;
        public int Pay;
        public int GenGu;
        /// <summary>
        /// CurrExp goes over the wire as a string, while UpgradeExp is a plain int.
        /// </summary>
        public String CurrExp;
        public int UpgradeExp;
        /// <summary>
        /// Current and plain values such as CurrStrength and Strength are sent as two independent
        /// ints; nothing here checks or computes one from the other.
        /// </summary>
        public int CurrStrength;
        public int Strength;
        public int CurrEnergy;
        public int Energy;
        public int Devotion;
        public int Potential;
        public int Command;
        public int Speed;
        public int Att;
        /// <summary>
        /// The equipment bonuses travel beside the base values instead of being summed into them,
        /// so the receiver gets both parts.
        /// </summary>
        public int AttEquipAdd;
        public int MagicAtt;
        public int MagicAttEquipAdd;
        public int Def;
        public int DefEquipAdd;
        /// <summary>
        /// Interior, Force and Brains each send their Init, current, Base and EquipAdd values in
        /// that order.
        /// </summary>
        public int InitInterior;
        public int Interior;
        public int BaseInterior;
        public int InteriorEquipAdd;
        public int InitForce;
        public int Force;
        public int BaseForce;
        public int ForceEquipAdd;
        public int InitBrains;
        public int Brains;
        public int BaseBrains;
        public int BrainsEquipAdd;
        public int LeadSoldierID;
        public int LeadSoldierNum;
        public bool AutoSupplySoldier;
        public int MetempsychosisState;
        public EnumGeneralStatus State;
        public int TransformWorkTimes;
        public int LevelBeforeTransfromWork;
        public String FavorName;
        public int ReinforceSoldierID;
        public int ReinforceScale;
        public String CaptiveTime;
        public bool isExchange;
        public int money;//战后召唤需要
        public int addPotential;//培养潜力
        /// <summary>
        /// The equipment list is nested near the end, so its length decides where FinalSkill
        /// starts.
        /// </summary>
        public PtGeneralEquipList EquipList;
        public int FinalSkill;
        /// <summary>
        /// The three category fields go out as single bytes. Everything numeric after them is an
        /// int, except the two bools.
        /// </summary>
        public static void Write(InStream ins, PtGeneralInfo v)
        {
            ins.WriteString(v.Name);
            ins.WriteString(v.ShowName);
            ins.WriteByte(v.GeneralType);
            ins.WriteByte(v.ProfessionType);
            ins.WriteByte(v.Gender);
            ins.WriteInt(v.Icon);
            ins.WriteString(v.Describe);
            ins.WriteInt(v.Level);
            ins.WriteInt(v.Price);
            ins.WriteInt(v.Pay);
            ins.WriteInt(v.GenGu);
            ins.WriteString(v.CurrExp);
            ins.WriteInt(v.UpgradeExp);
            ins.WriteInt(v.CurrStrength);
            ins.WriteInt(v.Strength);
            ins.WriteInt(v.CurrEnergy);
            ins.WriteInt(v.Energy);
            ins.WriteInt(v.Devotion);
            ins.WriteInt(v.Potential);
            ins.WriteInt(v.Command);
            ins.WriteInt(v.Speed);
            ins.WriteInt(v.Att);
            ins.WriteInt(v.AttEquipAdd);
            ins.WriteInt(v.MagicAtt);
            ins.WriteInt(v.MagicAttEquipAdd);
            ins.WriteInt(v.Def);
            ins.WriteInt(v.DefEquipAdd);
            ins.WriteInt(v.InitInterior);
            ins.WriteInt(v.Interior);
            ins.WriteInt(v.BaseInterior);
            ins.WriteInt(v.InteriorEquipAdd);
            ins.WriteInt(v.InitForce);
            ins.WriteInt(v.Force);
            ins.WriteInt(v.BaseForce);
            ins.WriteInt(v.ForceEquipAdd);
            ins.WriteInt(v.InitBrains);
            ins.WriteInt(v.Brains);
            ins.WriteInt(v.BaseBrains);
            ins.WriteInt(v.BrainsEquipAdd);
            ins.WriteInt(v.LeadSoldierID);
            ins.WriteInt(v.LeadSoldierNum);
            ins.WriteBool(v.AutoSupplySoldier);
            ins.WriteInt(v.MetempsychosisState);
            // The status enum is encoded by the METHOD helper between MetempsychosisState and
            // TransformWorkTimes. Read calls the matching helper at the same point.
            METHOD.EnumGeneralStatus_Write(ins, v.State);
            ins.WriteInt(v.TransformWorkTimes);
            ins.WriteInt(v.LevelBeforeTransfromWork);
            ins.WriteString(v.FavorName);
            ins.WriteInt(v.ReinforceSoldierID);
            ins.WriteInt(v.ReinforceScale);
            ins.WriteString(v.CaptiveTime);
            ins.WriteBool(v.isExchange);
            ins.WriteInt(v.money);
            ins.WriteInt(v.addPotential);
            // FinalSkill is written after the variable-length equipment list, so it is the last
            // field a reader reaches.
            PtGeneralEquipList.Write(ins, v.EquipList);
            ins.WriteInt(v.FinalSkill);
        }
        /// <summary>
        /// Read mirrors Write field for field, including the byte widths of the three category
        /// fields.
        /// </summary>
        public static void Read(OutStream os, out PtGeneralInfo v)
        {
            // Starting from the zeroed default assigns every field before the out parameter is
            // returned.
            v = new PtGeneralInfo();
            v.Name = os.ReadString();
            v.ShowName = os.ReadString();
            v.GeneralType = os.ReadByte();
            v.ProfessionType = os.ReadByte();
            v.Gender = os.ReadByte();
            v.Icon = os.ReadInt();
            v.Describe = os.ReadString();
            v.Level = os.ReadInt();
            v.Price = os.ReadInt();
            v.Pay = os.ReadInt();
            v.GenGu = os.ReadInt();
            v.CurrExp = os.ReadString();
            v.UpgradeExp = os.ReadInt();
            v.CurrStrength = os.ReadInt();
            v.Strength = os.ReadInt();
            v.CurrEnergy = os.ReadInt();
            v.Energy = os.ReadInt();
            v.Devotion = os.ReadInt();
            v.Potential = os.ReadInt();
            v.Command = os.ReadInt();
            v.Speed = os.ReadInt();
            v.Att = os.ReadInt();
            v.AttEquipAdd = os.ReadInt();
            v.MagicAtt = os.ReadInt();
            v.MagicAttEquipAdd = os.ReadInt();
            v.Def = os.ReadInt();
            v.DefEquipAdd = os.ReadInt();
            v.InitInterior = os.ReadInt();
            v.Interior = os.ReadInt();
            v.BaseInterior = os.ReadInt();
            v.InteriorEquipAdd = os.ReadInt();
            v.InitForce = os.ReadInt();
            v.Force = os.ReadInt();
            v.BaseForce = os.ReadInt();
            v.ForceEquipAdd = os.ReadInt();
            v.InitBrains = os.ReadInt();
            v.Brains = os.ReadInt();
            v.BaseBrains = os.ReadInt();
            v.BrainsEquipAdd = os.ReadInt();
            v.LeadSoldierID = os.ReadInt();
            v.LeadSoldierNum = os.ReadInt();
            v.AutoSupplySoldier = os.ReadBool();
            v.MetempsychosisState = os.ReadInt();
            METHOD.EnumGeneralStatus_Read(os, out v.State);
            v.TransformWorkTimes = os.ReadInt();
            v.LevelBeforeTransfromWork = os.ReadInt();
            v.FavorName = os.ReadString();
            v.ReinforceSoldierID = os.ReadInt();
            v.ReinforceScale = os.ReadInt();
            v.CaptiveTime = os.ReadString();
            v.isExchange = os.ReadBool();
            v.money = os.ReadInt();
            v.addPotential = os.ReadInt();
            // The equipment list must be fully consumed here before FinalSkill can be read.
            PtGeneralEquipList.Read(os, out v.EquipList);
            v.FinalSkill = os.ReadInt();
        }
    }
}
