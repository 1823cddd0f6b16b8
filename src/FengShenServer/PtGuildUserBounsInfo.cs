/*
 * Wire struct for a member's guild bonus: a bonus text, the last and current soldier and goods
 * bonuses, and a nested list of general bonuses. Read and Write handle the five scalar fields
 * first and the list last, delegating the list to PtGuildGeneralBounsList.
 */
using VirtualWorld;

namespace FengShenServer
{
    public struct PtGuildUserBounsInfo
    {
        public string Bouns;
        public int LastSoldierBouns;
        public int SoldierBouns;
        public int LastGoodsBouns;
        public int GoodsBouns;

        public PtGuildGeneralBounsList GeneralBouns;

        #region Serialize | Deserialize
        public static void Write(InStream ins, PtGuildUserBounsInfo v)
        {
            ins.WriteString(v.Bouns);
            ins.WriteInt(v.LastSoldierBouns);
            ins.WriteInt(v.SoldierBouns);
            ins.WriteInt(v.LastGoodsBouns);
            ins.WriteInt(v.GoodsBouns);
            PtGuildGeneralBounsList.Write(ins, v.GeneralBouns);
        }

        public static void Read(OutStream os, out PtGuildUserBounsInfo v)
        {
            v = new PtGuildUserBounsInfo();
            v.Bouns = os.ReadString();
            v.LastSoldierBouns = os.ReadInt();
            v.SoldierBouns = os.ReadInt();
            v.LastGoodsBouns = os.ReadInt();
            v.GoodsBouns = os.ReadInt();
            PtGuildGeneralBounsList.Read(os, out v.GeneralBouns);
        }
        #endregion
    }
}
