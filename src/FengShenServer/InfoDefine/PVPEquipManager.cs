/*
 * Keeps arena equipment per general in one shared Hashtable that maps a general name to an
 * ArrayList of PVPGeneralEquipInfo. Init, or the merge variant that renames generals, fills the
 * table from a DataTable and replaces whatever was there. Lookups read these lists directly. Equip
 * and unequip change them in memory, queue a write on DbAccessPool.MainDbAccess, and move the item
 * out of or into the player's bag. Database results arrive later through the two private
 * callbacks, which only log a non-zero error code. Items whose goods Data1 is "6" get a skill
 * record from PVPSkillManager, which AccountProbability turns into trigger ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using FengShenServer.InfoDefine;

namespace FengShenServer.InfoDefine
{
    /// <summary>
    /// 竞技场装备管理类，类为单例
    /// </summary>
    class PVPEquipManager
    {
        /// <summary>
        /// for Singleton pattern
        /// </summary>
        public static PVPEquipManager Instance
        {
            // Returns the single instance created when the type is first used.
            get { return _instance; }
        }

        /// <summary>
        /// _equipList is replaced before the loop. If a row fails partway, the table keeps the rows
        /// read so far and the method returns false or throws.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (dt == null) { return false; };

            _equipList = new Hashtable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                PVPGeneralEquipInfo geq = new PVPGeneralEquipInfo();
                geq.EquipInfo = new GeneralEquipInfo();
                // Every numeric column must hold an integer. A DBNull value becomes an empty
                // string, which Int32.Parse rejects with an exception.
                geq.EquipInfo.CurrMaxEndure = Int32.Parse(dt.Rows[i]["CurrMaxEndure"].ToString());
                geq.EquipInfo.Endure = Int32.Parse(dt.Rows[i]["Endure"].ToString());
                geq.EquipInfo.EquipUniqueID = Int32.Parse(dt.Rows[i]["EquipUniqueID"].ToString());
                geq.EquipInfo.ForgeLevel = Int32.Parse(dt.Rows[i]["ForgeLevel"].ToString());
                // Any non-zero value counts as true, for example 2 gives true.
                geq.EquipInfo.GiftCertificateOpen = Int32.Parse(dt.Rows[i]["GiftCertificateOpen"].ToString()) == 0 ? false : true;
                geq.EquipInfo.GoodsID = Int32.Parse(dt.Rows[i]["GoodsID"].ToString());
                //to get goods info by GoodsID, goodsmanager
                geq.EquipInfo.Goods = GoodsManager.Instance.GetGoods(geq.EquipInfo.GoodsID);
                // A GoodsID that GoodsManager does not know aborts the whole load after logging,
                // so no later rows are read.
                if (geq.EquipInfo.Goods == null)
                {
                    SvLogger.Error("PVPEquipManager Error: Goods not in GoodsManager; GoodsID={0}.", geq.EquipInfo.GoodsID);
                    return false;
                }
                geq.EquipInfo.HoleGem1 = Int32.Parse(dt.Rows[i]["HoleGem1"].ToString());
                geq.EquipInfo.HoleGem2 = Int32.Parse(dt.Rows[i]["HoleGem2"].ToString());
                geq.EquipInfo.HoleGem3 = Int32.Parse(dt.Rows[i]["HoleGem3"].ToString());
                geq.EquipInfo.isTie = Int32.Parse(dt.Rows[i]["isTie"].ToString()) == 0 ? false : true;
                geq.EquipInfo.EquipPos = Int32.Parse(dt.Rows[i]["EquipPos"].ToString());
                // Only goods with Data1 equal to "6" get SkillInfo. Data15 must parse as an
                // integer, and it is used as the key for PVPSkillManager.
                if (geq.EquipInfo.Goods != null && geq.EquipInfo.Goods.Data1 == "6")   //it's equipment
                {
                    int goodsID = Int32.Parse(geq.EquipInfo.Goods.Data15);
                    geq.SkillInfo = PVPSkillManager.Instance.GetEquipSkillInfo(goodsID);
                }
                // Rows are grouped by general name and keep their DataTable order within each
                // list.
                geq.GeneralName = dt.Rows[i]["GeneralName"].ToString();
                if (_equipList.ContainsKey(geq.GeneralName) == true)
                {
                    ArrayList al = (ArrayList)_equipList[geq.GeneralName];
                    al.Add(geq);
                }
                else
                {
                    ArrayList al = new ArrayList();
                    al.Add(geq);
                    _equipList.Add(geq.GeneralName, al);
                }
            }

            return true;
        }

       /// <summary>
        /// 重新初始化竞技场装备信息，按上层传下来的角色姓名映射表更改  added/2009-05-22
        /// </summary>
        /// <param name="dt">竞技场装备信息的DataTable</param>
        /// <param name="emperor">帝王信息</param>
        /// <param name="generalnamechgs">角色姓名映射表</param>
        /// <returns></returns>
        public bool InitGeneralEquipForMergeServer(DataTable dt, EmperorInfo emperor, Dictionary<String, String> generalnamechgs)
        {
            // Reads rows the same way as Init. The difference is that each row's general name is
            // renamed through generalnamechgs, and rows are skipped, not failed, when no mapping
            // exists or the renamed general is not registered.
            if (dt == null) { return false; };

            _equipList = new Hashtable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                PVPGeneralEquipInfo geq = new PVPGeneralEquipInfo();
                geq.EquipInfo = new GeneralEquipInfo();
                geq.EquipInfo.CurrMaxEndure = Int32.Parse(dt.Rows[i]["CurrMaxEndure"].ToString());
                geq.EquipInfo.Endure = Int32.Parse(dt.Rows[i]["Endure"].ToString());
                geq.EquipInfo.EquipUniqueID = Int32.Parse(dt.Rows[i]["EquipUniqueID"].ToString());
                geq.EquipInfo.ForgeLevel = Int32.Parse(dt.Rows[i]["ForgeLevel"].ToString());
                geq.EquipInfo.GiftCertificateOpen = Int32.Parse(dt.Rows[i]["GiftCertificateOpen"].ToString()) == 0 ? false : true;
                geq.EquipInfo.GoodsID = Int32.Parse(dt.Rows[i]["GoodsID"].ToString());
                //to get goods info by GoodsID, goodsmanager
                geq.EquipInfo.Goods = GoodsManager.Instance.GetGoods(geq.EquipInfo.GoodsID);
                if (geq.EquipInfo.Goods == null)
                {
                    SvLogger.Error("PVPEquipManager Error: Goods not in GoodsManager; GoodsID={0}.", geq.EquipInfo.GoodsID);
                    return false;
                }
                geq.EquipInfo.HoleGem1 = Int32.Parse(dt.Rows[i]["HoleGem1"].ToString());
                geq.EquipInfo.HoleGem2 = Int32.Parse(dt.Rows[i]["HoleGem2"].ToString());
                geq.EquipInfo.HoleGem3 = Int32.Parse(dt.Rows[i]["HoleGem3"].ToString());
                geq.EquipInfo.isTie = Int32.Parse(dt.Rows[i]["isTie"].ToString()) == 0 ? false : true;
                geq.EquipInfo.EquipPos = Int32.Parse(dt.Rows[i]["EquipPos"].ToString());
                if (geq.EquipInfo.Goods != null && geq.EquipInfo.Goods.Data1 == "6")   //it's equipment
                {
                    int goodsID = Int32.Parse(geq.EquipInfo.Goods.Data15);
                    geq.SkillInfo = PVPSkillManager.Instance.GetEquipSkillInfo(goodsID);
                }
                geq.GeneralName = dt.Rows[i]["GeneralName"].ToString();
                // Keys are the names in the table and values are the names to store under. For
                // example, a row for "A" with the mapping "A"→"B" is filed under "B".
                if (generalnamechgs.ContainsKey(geq.GeneralName))
                {
                    geq.GeneralName = generalnamechgs[geq.GeneralName];
                }
                else 
                {
                    continue;           //无对应映射表信息，视为无效数据
                }

                // The lookup uses the new name, so the general must already be registered in
                // GeneralManager under its renamed form.
                GeneralInfo p_gen = GeneralManager.Instance.GetGeneral(geq.GeneralName);
                if (p_gen == null)
                    continue;

                if (_equipList.ContainsKey(geq.GeneralName) == true)
                {
                    ArrayList al = (ArrayList)_equipList[geq.GeneralName];
                    al.Add(geq);
                }
                else
                {
                    ArrayList al = new ArrayList();
                    al.Add(geq);
                    _equipList.Add(geq.GeneralName, al);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the stored list itself, so changes a caller makes to it alter this manager's
        /// state. Returns null before initialisation or for an unknown general.
        /// </summary>
        public ArrayList GetPVPGeneralEquipList(string p_GeneralName)
        {
            if (_equipList == null) return null;

            return (ArrayList)_equipList[p_GeneralName];
        }

        /// <summary>
        /// 装备概率统计
        /// </summary>
        /// <param name="p_PVPEquipList"></param>
        public void AccountProbability(ref ArrayList p_PVPEquipList)
        {
            // Overwrites MinNum and MaxNum in place to split 0..1000 into one trigger range per
            // item. SpringScale is read as the weight, so a second call on the same list gives the
            // same split. Example: two items with SpringScale of 2 and 3 give a
            // sum of 5 and a factor of 200. The ranges come out as 0-399 and 400-999, and the last
            // is then raised to 1000.
            if (p_PVPEquipList == null) return;
            float springSum = 0;
            int index = 0;
            for (; index < p_PVPEquipList.Count; index++)
            {
                PVPGeneralEquipInfo pvpgeneInfo = (PVPGeneralEquipInfo)p_PVPEquipList[index];
                springSum += pvpgeneInfo.SkillInfo.SpringScale;
            }

            springSum = 1000 / springSum;
            int maxInterval = 0;
            index = 0;
            for (; index < p_PVPEquipList.Count; index++)
            {
                PVPGeneralEquipInfo pvpgeneInfo = (PVPGeneralEquipInfo)p_PVPEquipList[index];
                pvpgeneInfo.SkillInfo.MinNum = maxInterval;
                // Each MinNum is the previous running total, so the ranges are contiguous.
                // Truncation can leave a gap at the top. For example, three equal weights give a
                // factor of 333.33 and widths of 333, so the last MaxNum is 998 before it is
                // raised.
                maxInterval = pvpgeneInfo.SkillInfo.MinNum + (int)(springSum * pvpgeneInfo.SkillInfo.SpringScale);
                pvpgeneInfo.SkillInfo.MaxNum = maxInterval - 1;
                if (index == p_PVPEquipList.Count - 1)
                {
                    if (pvpgeneInfo.SkillInfo.MaxNum < 1000) pvpgeneInfo.SkillInfo.MaxNum = 1000;
                }
            }
        }

        /// <summary>
        /// Searches linearly by EquipUniqueID within one general's list. Returns null when there is
        /// no table, no list, or no match.
        /// </summary>
        public PVPGeneralEquipInfo GetPVPGeneralEquipInfo(string p_GeneralName, int p_EquipID)
        {
            if (_equipList == null) return null;

            ArrayList al = (ArrayList)_equipList[p_GeneralName];
            if (al == null) return null;
            for (int index = 0; index < al.Count; index++)
            {
                PVPGeneralEquipInfo temp = (PVPGeneralEquipInfo)al[index];
                if (temp.EquipInfo.EquipUniqueID == p_EquipID)
                {
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// Return codes are 0 when the general already wears four items, -2 when an item with the
        /// same GoodsID is already worn, 1 when the slot equipPos is taken, -1 when GeneralManager
        /// does not know the general, and 2 on success. The checks run in that order.
        /// </summary>
        public int AddPVPGeneralEquip(PlayerCityInfo p_city, string p_GeneralName, byte equipPos, PlayerBagEquipInfo p_EquipInfo)
        {
            /*装备佩戴后：PVPGeneralEquip表中增加佩戴记录
                          并从PlayerBagEquip表中去除此装备*/
            GeneralEquipInfo equip = new GeneralEquipInfo();
            // Copies the bag item's fields into a new record, taking the slot from equipPos. The
            // Goods reference is shared with the bag item.
            equip.EquipUniqueID = p_EquipInfo.EquipUniqueID;
            equip.GoodsID = p_EquipInfo.GoodsID;
            equip.Goods = p_EquipInfo.Goods;
            equip.ForgeLevel = p_EquipInfo.ForgeLevel;
            equip.Endure = p_EquipInfo.Endure;
            equip.CurrMaxEndure = p_EquipInfo.CurrMaxEndure;
            equip.GiftCertificateOpen = p_EquipInfo.GiftCertificateOpen;
            equip.EquipPos = equipPos;
            equip.HoleGem1 = p_EquipInfo.HoleGem1;
            equip.HoleGem2 = p_EquipInfo.HoleGem2;
            equip.HoleGem3 = p_EquipInfo.HoleGem3;
            equip.isTie = p_EquipInfo.isTie;

            PVPGeneralEquipInfo geq = new PVPGeneralEquipInfo();
            geq.EquipInfo = equip;
            geq.GeneralName = p_GeneralName;

            // Skill records are attached with the same Data1/Data15 rule as in Init.
            if (equip.Goods != null && equip.Goods.Data1 == "6")   //it's equipment
            {
                int goodsID = Int32.Parse(geq.EquipInfo.Goods.Data15);
                geq.SkillInfo = PVPSkillManager.Instance.GetEquipSkillInfo(goodsID);
            }
            if (_equipList.ContainsKey(p_GeneralName) == true)
            {
                ArrayList al = (ArrayList)_equipList[p_GeneralName];
                // Each general can wear at most four items. A general with no list yet skips every
                // limit and gets a new one-item list.
                if (al.Count >= 4)
                {
                    return 0;
                }
        
                for(int n=0;n<al.Count;n++)
                {
                    // The GoodsID check comes before the slot check, so a same-goods item in
                    // another slot returns -2, not 1.
                    if(((PVPGeneralEquipInfo)al[n]).EquipInfo.GoodsID == p_EquipInfo.GoodsID) return -2;
                }
                for(int n=0;n<al.Count;n++)
                {
                    if(((PVPGeneralEquipInfo)al[n]).EquipInfo.EquipPos == equipPos) return 1;
                }
                al.Add(geq);
            }
            else
            {
                ArrayList al = new ArrayList();
                al.Add(geq);
                _equipList.Add(geq.GeneralName, al);
            }

            GeneralInfo p_gen = GeneralManager.Instance.GetGeneral(p_GeneralName);
            if (p_gen == null)
                return -1;

            // The write is only queued, and the method returns 2 before the result is known. The
            // object array must keep the order general, equipPos, equip, userID, because
            // OnSavePVPGeneralEquipFinish reads it by index.
            DbAccessItem dbAccessItem =
                DbAccessItemGen.Instance.GenSavePVPGeneralEquipItem(p_city.Emperor.UserID, p_gen, equip, OnSavePVPGeneralEquipFinish, new object[] { p_gen, equipPos, equip, p_city.Emperor.UserID }, true);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            // The bag entry is removed only when PlayerManager returns a player for the emperor's
            // UserID.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(p_city.Emperor.UserID);
            if (player != null)
                player.DelBagEquip(p_EquipInfo.EquipUniqueID);
            return 2;
        }

        private void OnSavePVPGeneralEquipFinish(DbAccessItem dbAccessItem)
        {
            // The casts follow the array built in AddPVPGeneralEquip. equipPos was boxed as a byte
            // there, so it must be unboxed as a byte here.
            GeneralInfo p_general = (GeneralInfo)dbAccessItem.FinishParams[0];
            byte equipPos = (byte)dbAccessItem.FinishParams[1];
            GeneralEquipInfo newGeneralEquip = (GeneralEquipInfo)dbAccessItem.FinishParams[2];
            int userID = (int)dbAccessItem.FinishParams[3];

            // A failure is only logged, so the in-memory list and bag keep the state set when the
            // request was queued.
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SavePVPGeneralEquip Fail : UserID = {5}, GeneralName = {0}, equipPos = {1}, newGeneralEquip = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    p_general.Name, equipPos, newGeneralEquip.EquipUniqueID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg, userID);
            }
        }

        /// <summary>
        /// Takes off the first item whose EquipPos matches. Returns false when the general has no
        /// list, no item is in that slot, or GeneralManager does not know the general.
        /// </summary>
        public bool RemovePVPGeneralEquip(PlayerCityInfo p_city, string p_GeneralName, byte equipPos)
        {
            /*装备脱下后：PVPGeneralEquip表中删除佩戴记录
                          增加PlayerBagEquip表中装备*/
            if (_equipList.ContainsKey(p_GeneralName) == false) return false;
            ArrayList al = (ArrayList)_equipList[p_GeneralName];
            for (int i = 0; i < al.Count; i++)
            {
                if (((PVPGeneralEquipInfo)al[i]).EquipInfo.EquipPos == equipPos)
                {
                    GeneralEquipInfo equip = ((PVPGeneralEquipInfo)al[i]).EquipInfo;
                    if (equip == null) return false;
                    GeneralInfo p_gen = GeneralManager.Instance.GetGeneral(p_GeneralName);
                    if (p_gen == null)
                        return false;

                    // The parameter order userID, EquipUniqueID, EquipPos, name must match the
                    // indexes read in OnSavePVPGeneralUnEquipFinish.
                    DbAccessItem dbAccessItem =
                        DbAccessItemGen.Instance.GenSavePVPBagEquipItem(p_city.Emperor.UserID, equip.EquipUniqueID, equip.EquipPos, p_GeneralName, OnSavePVPGeneralUnEquipFinish, new object[] { p_city.Emperor.UserID, equip.EquipUniqueID, equip.EquipPos, p_GeneralName }, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);

                    // The list entry is removed right after the write is queued, before the result
                    // arrives.
                    al.Remove(al[i]);
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(p_city.Emperor.UserID);
                    if (player != null)
                    {
                        // The bag copy carries every field except the slot, and it is added only
                        // when the player is found.
                        PlayerBagEquipInfo temp = new PlayerBagEquipInfo();
                        temp.GoodsID = equip.GoodsID;
                        temp.Goods = equip.Goods;
                        temp.EquipUniqueID = equip.EquipUniqueID;
                        temp.ForgeLevel = equip.ForgeLevel;
                        temp.CurrMaxEndure = equip.CurrMaxEndure;
                        temp.Endure = equip.Endure;
                        temp.GiftCertificateOpen = equip.GiftCertificateOpen;
                        temp.HoleGem1 = equip.HoleGem1;
                        temp.HoleGem2 = equip.HoleGem2;
                        temp.HoleGem3 = equip.HoleGem3;
                        temp.isTie = equip.isTie;
                        player.AddBagEquip(temp);
                    }
                    return true;
                }
            }
            return false;
        }

        private void OnSavePVPGeneralUnEquipFinish(DbAccessItem dbAccessItem)
        {
            // Reads the parameters in the order RemovePVPGeneralEquip packed them. A non-zero
            // ErrCode is only logged.
            int userID = (int)dbAccessItem.FinishParams[0];
            int equipID = (int)dbAccessItem.FinishParams[1];
            int equipPos = (int)dbAccessItem.FinishParams[2];
            string generalName = dbAccessItem.FinishParams[3].ToString();

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("OnSavePVPGeneralUnEquipFinish Fail : UserID = {0}, EqupID = {1}, EquipPos = {2}, GeneralName = {3}, ErrMsg = {4}.",
                    userID, equipID, equipPos, generalName, dbAccessItem.Result.ErrMsg);
            }
       

        }

        /// <summary>
        /// {GeneralName,List}
        /// </summary>
        private Hashtable _equipList = null;

        #region singleton declare
        /// <summary>
        /// The instance is created eagerly by the static initializer, so Instance never needs a
        /// null check.
        /// </summary>
        private static PVPEquipManager _instance = new PVPEquipManager();

        public PVPEquipManager() { }
        #endregion

    }
}
