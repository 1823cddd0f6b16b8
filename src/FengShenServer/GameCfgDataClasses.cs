/*
 * Defines requirement records, fight-log and random-event rows, and the drop tables for fields,
 * the BuZhou mountain and the Elfland. The three drop classes share one scheme. A roll count is
 * chosen between OpenMinNum and OpenMaxNum. Each roll draws a number from 1 to RandBaseNum and
 * checks it against the GoodsChestRdmList bands in list order, and the first band containing it
 * yields a random entry from its ChestList. Results come back as a dictionary from goods ID to
 * quantity. FieldFightGetGoodsCfgInfo also widens every band by a rate derived from iRate, and its
 * AdvFieldFallDown filters Loot goods against a per-player list from QuestTable.
 */
using System;
using System.Collections.Generic;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// Pairs a named entry with a required count; NamedID starts as EnumNamed.None and RequireNum
    /// as 0.
    /// </summary>
    public class ProperityRequireInfo
    {
        public EnumNamed NamedID = EnumNamed.None;
        public int RequireNum = 0;
    }//!public class ProperityRequireInfo

    /// <summary>
    /// Pairs a named entry with a minimum level; defaults are EnumNamed.None and 0.
    /// </summary>
    public class BuildRequireInfo
    {
        public EnumNamed NamedID = EnumNamed.None;
        public int RequireLevel = 0;
    }//!public class BuildRequireInfo

    /// <summary>
    /// Same shape as BuildRequireInfo: a named entry and the level it must reach.
    /// </summary>
    public class TechnologyRequireInfo
    {
        public EnumNamed NamedID = EnumNamed.None;
        public int RequireLevel = 0;
    }//!public class TechnologyRequireInfo

    /// <summary>
    /// Pairs an int CimeliaID, not an EnumNamed value, with a required count.
    /// </summary>
    public class CimeliaRequireInfo
    {
        public int CimeliaID = 0;
        public int RequireNum = 0;
    }//!public class CimeliaRequireInfo

    /// <summary>
    /// Drop table for one field: the fields at the bottom of the class set both how many drops are
    /// rolled and which bands those rolls can land in.
    /// </summary>
    public class FieldFightGetGoodsCfgInfo
    {
        /// <summary>
        /// Rolls a batch of drops and returns goods ID to total quantity. iRate widens every band,
        /// so a higher rate makes each roll more likely to land in some band.
        /// </summary>
        public Dictionary<int, int> FallDown(Random rdm, int iRate)
        {
            int cimeliaOpenNum = 0;
            int startRate = 0;
            int endRate = 0;

            int minNum = OpenMinNum;
            int maxNum = OpenMaxNum;

            // Both bounds are raised to at least 1 and max is lifted to min, so at least one roll
            // always happens; e.g. OpenMinNum 3 with OpenMaxNum 0 gives max 1, then 3, so exactly
            // 3 rolls.
            if (minNum < 1) minNum = 1;
            if (maxNum < 1) maxNum = 1;

            if (maxNum < minNum) maxNum = minNum;

            // Random.Next excludes its upper bound, hence maxNum + 1 so that maxNum itself can be
            // drawn; bounds 1 and 3 give 1, 2 or 3 rolls.
            if (maxNum == minNum)
                cimeliaOpenNum = minNum;
            else
                cimeliaOpenNum = rdm.Next(minNum, maxNum + 1);

            SvLogger.Debug("FallDown Start : cimeliaOpenNum = {0}, OpenMinNum = {1}, OpenMaxNum = {2}.",
                cimeliaOpenNum, OpenMinNum, OpenMaxNum);

            int tmpRandBaseNum = 0;
            int adjustRate = 0;


            tmpRandBaseNum = RandBaseNum;
            // The product is divided by 100 in integer arithmetic before halving and truncation.
            // RandBaseNum 1000 with iRate 30 gives 30000 / 100 = 300, then 150. RandBaseNum 10
            // with iRate 15 gives 1, then 0, so small bases get no widening.
            adjustRate = (int)((((int)RandBaseNum * iRate) / 100) * 0.5);


            // A negative base is treated as 0; rdm.Next(1, 1) then returns 1, so every roll is 1.
            if (tmpRandBaseNum <= 0)
                tmpRandBaseNum = 0;


            Dictionary<int, int> cimeliaOpenList = new Dictionary<int,int>();

            // Each iteration is one roll. A roll that lands in no band, or in a band with an empty
            // ChestList, still uses up its iteration, so the result can hold fewer entries than
            // cimeliaOpenNum.
            for (int i = 0;i < cimeliaOpenNum;i++)
            {


                int openRdm = rdm.Next(1, (tmpRandBaseNum + 1));

                // The first band containing the roll wins, so where widening makes bands overlap
                // the earlier band takes the shared values. Bands 1-100 and 101-200 with
                // adjustRate 10 become 1-110 and 91-200, and a roll of 95 goes to the first.
                foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)
                {
                    startRate = info.StartRate;
                    endRate = info.EndRate;

                    // Widened bounds are kept in locals and clamped into 1..RandBaseNum; the
                    // StartRate and EndRate stored in the list stay as configured.
                    startRate -= adjustRate;
                    endRate += adjustRate;

                    if (startRate < 1)
                    {
                        startRate = 1;
                    }
                    if (endRate >= RandBaseNum)
                    {
                        endRate = RandBaseNum;
                    }

                    int getGoodsId = 0;
                    int getGoodsNum = 0;

                    if ((openRdm >= startRate) && (openRdm <= endRate))
                    {
                        // Entries are drawn from a copy and none is removed, so a redraw can land
                        // on the same entry again.
                        System.Collections.ArrayList tmpChestList
                            = (System.Collections.ArrayList)info.ChestList.Clone();

                        // Allows exactly one redraw when the first pick is a goods ID already in
                        // the result. The second pick is kept whatever it is, and if it is again a
                        // repeat its Num is added to the existing total.
                        bool bTryDouble = false;

                        while (true)
                        {
                            if (tmpChestList.Count <= 0)
                            {
                                break;
                            }

                            int rndIdx = rdm.Next(0, tmpChestList.Count);

                            GoodsChestListInfo listinfo 
                                = (GoodsChestListInfo)tmpChestList[rndIdx];

                            // A goods ID seen for the first time is stored with its entry's Num,
                            // and that ends this roll's draw.
                            if (!cimeliaOpenList.ContainsKey(listinfo.Goods.GoodsID))
                            {
                                cimeliaOpenList[listinfo.Goods.GoodsID] = listinfo.Num;

                                getGoodsId = listinfo.Goods.GoodsID;
                                getGoodsNum = listinfo.Num;

                                break;
                            }
                            else
                            {
                                if (bTryDouble)
                                {
                                    cimeliaOpenList[listinfo.Goods.GoodsID] 
                                        += listinfo.Num;

                                    getGoodsId = listinfo.Goods.GoodsID;
                                    getGoodsNum = listinfo.Num;

                                    break;
                                }
                                else
                                {
                                    bTryDouble = true;
                                }
                            }
                        }//!while (true)
                        SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, getGoodsId = {4}, getGoodsNum = {5}.",
                        i, openRdm, startRate, endRate, getGoodsId, getGoodsNum);
                        // Stops scanning bands once one has matched, so one roll yields at most
                        // one entry.
                        break;
                    }

                    // Logged for every band checked before the match, and for all bands when the
                    // roll matches none.
                    SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, NoFallDown.",
                        i, openRdm, startRate, endRate);
                }//!foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)

            }//!for (int i = 0;i < cimeliaOpenNum;i++)

            SvLogger.Debug(
                "FallDown End : cimeliaOpenListCount = {0} ,iRate = {1}.",
                cimeliaOpenList.Count,
                iRate);

            // Can be empty if no roll hit a band with entries.
            return cimeliaOpenList;

        }//!public Dictionary<int, int> FallDown(Random rdm, int iRate)


        //----战场物品掉落----
        public Dictionary<int, int> AdvFieldFallDown(Random rdm,int iRate,
            EmperorInfo emperor,int Num)
        {
            //掉落结果个数
            int cimeliaOpenNum = 0;
            int startRate = 0;
            int endRate = 0;


            //最低掉落数量
            int minNum = OpenMinNum;
            //最高掉落数量
            int maxNum = OpenMaxNum;


            if (minNum < 1) minNum = 1;
            if (maxNum < 1) maxNum = 1;

            if (maxNum < minNum) maxNum = minNum;

            //计算掉落随机数
            if (maxNum == minNum)
                cimeliaOpenNum = minNum;
            else
                cimeliaOpenNum = rdm.Next(minNum, maxNum + 1);

            SvLogger.Debug("FallDown Start : cimeliaOpenNum = {0}, OpenMinNum = {1}, OpenMaxNum = {2}.",
                cimeliaOpenNum, OpenMinNum, OpenMaxNum);

            //可掉落总几率
            int tmpRandBaseNum = 0;
            //总掉落调整几率
            int adjustRate = 0;
            tmpRandBaseNum = RandBaseNum;
            // Same widening amount as FallDown, e.g. 150 for RandBaseNum 1000 and iRate 30.
            adjustRate = (int)((((int)RandBaseNum * iRate) / 100) * 0.5);


            if (tmpRandBaseNum <= 0)
                tmpRandBaseNum = 0;


            Dictionary<int, int> cimeliaOpenList = new Dictionary<int, int>();

            // Counts goods actually added. Unlike FallDown, the loop below keeps rolling until
            // this reaches the target, so misses, repeats and unqualified Loot entries do not use
            // up a drop.
            int num = 0;

            // The target is capped at the distinct goods that some roll can reach and the player
            // may get, so the loop below can always finish. Any exception or null result of the
            // lootable list becomes a one-element list holding 0.
            int[] lootableAll = null;
            try
            {
                lootableAll = Singleton<QuestTable>.Instance.GetLootableList(emperor.UserID);
            }
            catch { }
            if (null == lootableAll)
            {
                // With this one-element list, a Loot-class entry qualifies only if its GoodsID is
                // 0.
                lootableAll = new int[1] { 0 };
            }
            HashSet<int> dropIds = new HashSet<int>();
            // For each band k, p starts at its widened start and is pushed past any earlier
            // widened band containing it, until it rests on a value no earlier band claims.
            // Because earlier bands win every roll, a band with no such value is never reached.
            // Band 0 at 1-110 and band 1 at 91-200 move p for band 1 from 91 to 111, still within
            // 200, so band 1 counts.
            for (int k = 0; k < this.GoodsChestRdmList.Count; k++)
            {
                int p = Math.Max(this.GoodsChestRdmList[k].StartRate - adjustRate, 1);
                int e = Math.Min(this.GoodsChestRdmList[k].EndRate + adjustRate, RandBaseNum);
                bool moved = true;
                // The scan repeats because jumping past one earlier band can land inside another
                // earlier band placed later in the list.
                while (p <= e && moved)
                {
                    moved = false;
                    for (int j = 0; j < k; j++)
                    {
                        int sj = Math.Max(this.GoodsChestRdmList[j].StartRate - adjustRate, 1);
                        int ej = Math.Min(this.GoodsChestRdmList[j].EndRate + adjustRate, RandBaseNum);
                        if (p >= sj && p <= ej) { p = ej + 1; moved = true; }
                    }
                }
                // p beyond e means every value of band k is taken by earlier bands, so its goods
                // are not counted.
                if (p > e) continue;
                foreach (GoodsChestListInfo chestInfo in this.GoodsChestRdmList[k].ChestList)
                {
                    // Counts only entries the selection loop would accept: non-Loot goods, or Loot
                    // goods whose ID is in the lootable list.
                    if (EnumGoodsClass.Loot != chestInfo.Goods.GoodsClass
                        || Array.IndexOf<int>(lootableAll, chestInfo.Goods.GoodsID) >= 0)
                        dropIds.Add(chestInfo.Goods.GoodsID);
                }
            }
            // Rolling 4 drops with only 2 reachable IDs sets the target to 2; with none reachable
            // the target is 0 and the loop is skipped.
            if (cimeliaOpenNum > dropIds.Count) cimeliaOpenNum = dropIds.Count;

            while (num<cimeliaOpenNum)
            {
                //随机掉落几率
                int openRdm = rdm.Next(1, (tmpRandBaseNum + 1));

                //开箱判断
                foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)
                {

                    //可掉落概率开始值
                    startRate = info.StartRate;
                    //可掉落概率结束值
                    endRate = info.EndRate;

                    //调整掉落
                    startRate -= adjustRate;
                    endRate += adjustRate;

                    if (startRate < 1)
                    {
                        startRate = 1;
                    }
                    if (endRate >= RandBaseNum)
                    {
                        endRate = RandBaseNum;
                    }

                    //掉落物品ID,数量
                    int getGoodsId = 0;
                    int getGoodsNum = 0;

                    // 可掉落历练: the list fetched once above, before the cap.
                    int[] lootable = lootableAll;


                    if ((openRdm >= startRate) && (openRdm <= endRate))
                    {
                        System.Collections.ArrayList tmpChestList
                            = (System.Collections.ArrayList)info.ChestList.Clone();

                        // One pick per roll with no redraw. A repeat ID, or a Loot entry missing
                        // from the lootable list, adds nothing and leaves num unchanged, so the
                        // outer loop rolls again.
                        if (tmpChestList.Count > 0)
                        {

                            int rndIdx = rdm.Next(0, tmpChestList.Count);

                            GoodsChestListInfo listinfo
                                = (GoodsChestListInfo)tmpChestList[rndIdx];

                            // Repeats never stack here, so each value in the result is a single
                            // entry's Num.
                            if (!cimeliaOpenList.ContainsKey(listinfo.Goods.GoodsID))
                            {
                                // 历练检查
                                if (EnumGoodsClass.Loot == listinfo.Goods.GoodsClass)
                                {
                                    // 玩家还没有就掉落
                                    if (Array.IndexOf<int>(lootable, listinfo.Goods.GoodsID) >= 0)
                                    {
                                        cimeliaOpenList[listinfo.Goods.GoodsID] = listinfo.Num;

                                        getGoodsId = listinfo.Goods.GoodsID;
                                        getGoodsNum = listinfo.Num;
                                        num++;
                                    }
                                }
                                else
                                {
                                    cimeliaOpenList[listinfo.Goods.GoodsID] = listinfo.Num;

                                    getGoodsId = listinfo.Goods.GoodsID;
                                    getGoodsNum = listinfo.Num;
                                    num++;
                                }
                            }
                        }//!if (tmpChestList.Count > 0)
                        // The log index is num, the count of goods added so far, so several rolls
                        // can log under the same index.
                        SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, getGoodsId = {4}, getGoodsNum = {5}.",
                        num, openRdm, startRate, endRate, getGoodsId, getGoodsNum);
                        break;
                    }

                    SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, NoFallDown.",
                        num, openRdm, startRate, endRate);
                }//!foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)

            }//!while (num<cimeliaOpenNum)

            // The end log also records the emperor's name and the Num argument.
            SvLogger.Debug(
                "FallDown End : cimeliaOpenListCount = {0},iRate = {1}, EmperorName = {2}, Num = {3}.",
                cimeliaOpenList.Count,
                iRate, emperor.EmperorName,Num);

            return cimeliaOpenList;

        }//!public Dictionary<int, int> AdvFieldFallDown(Random rdm, int iRate,EmperorInfo emperor,int Num)

        public int CfgClass = 0;
        public int FieldLevel = 0;
        /// <summary>
        /// Upper bound of every roll and cap for widened band ends; it also scales adjustRate.
        /// </summary>
        public int RandBaseNum = 0;
        /// <summary>
        /// Both counts are raised to at least 1 before use, so a configured 0 still gives one roll.
        /// </summary>
        public int OpenMinNum = 0;
        public int OpenMaxNum = 0;
        /// <summary>
        /// Bands are matched in list order; each StartRate..EndRate range is inclusive and its
        /// ChestList holds GoodsChestListInfo entries.
        /// </summary>
        public List<GoodsChestRdmInfo> GoodsChestRdmList = new List<GoodsChestRdmInfo>();
    }//!public class FieldFightGetGoodsCfgInfo

    /// <summary>
    /// Record of a floor ID and a general's guid, name, Gengu and level, with zero and empty-string
    /// defaults.
    /// </summary>
    public class BuZhouMountainFallgeneralinfo
    {
        public int floorId = 0;
        public int guid = 0;//武将ID
        public string generalName = "";//武将名
        public int Gengu = 0;//武将根骨
        public int Level = 0;//武将级
    }//!public class BuZhouMountainFallgeneralinfo

    /// <summary>
    /// Maps a CfgClass and mountain floor to a single goods ID, with no rates or counts.
    /// </summary>
    public class BuZhouMountainFightGetGoodsCfgInfo
    {
        public int CfgClass = 0;
        public int buzhouMountainFloor = 0;
        public int goodsId = 0;//物品ID

    }//!public class BuZhouMountainFightGetGoodsCfgInfo

    public class BuZhouMountainFightGetEquipmentCfgInfo
    {
        /// <summary>
        /// Same rolling and one-redraw scheme as FieldFightGetGoodsCfgInfo.FallDown but with no
        /// iRate, so bands are matched exactly as configured, with no widening or clamping.
        /// </summary>
        public Dictionary<int, int> FallDown(Random rdm)
        {
            int equipmentOpenNum = 0;
            int startRate = 0;
            int endRate = 0;

            int minNum = OpenMinNum;
            int maxNum = OpenMaxNum;

            if (minNum < 1) minNum = 1;
            if (maxNum < 1) maxNum = 1;

            if (maxNum < minNum) maxNum = minNum;

            if (maxNum == minNum)
                equipmentOpenNum = minNum;
            else
                equipmentOpenNum = rdm.Next(minNum, maxNum + 1);

            SvLogger.Debug("FallDown Start : cimeliaOpenNum = {0}, OpenMinNum = {1}, OpenMaxNum = {2}.",
                equipmentOpenNum, OpenMinNum, OpenMaxNum);

            int tmpRandBaseNum = 0;

            tmpRandBaseNum = RandBaseNum;
            if (tmpRandBaseNum <= 0)
                tmpRandBaseNum = 0;


            Dictionary<int, int> equipmentOpenList = new Dictionary<int, int>();

            for (int i = 0; i < equipmentOpenNum; i++)
            {


                // Roll is uniform in 1..RandBaseNum, or always 1 when the base is 0 or less.
                int openRdm = rdm.Next(1, (tmpRandBaseNum + 1));

                foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)
                {
                    startRate = info.StartRate;
                    endRate = info.EndRate;

                    int getGoodsId = 0;
                    int getGoodsNum = 0;

                    // A roll in a gap between bands, or above every band, gives nothing for this
                    // iteration.
                    if ((openRdm >= startRate) && (openRdm <= endRate))
                    {
                        System.Collections.ArrayList tmpChestList
                            = (System.Collections.ArrayList)info.ChestList.Clone();

                        // As in the field table, one redraw on a repeat, then the second pick is
                        // kept and stacks if repeated.
                        bool bTryDouble = false;

                        while (true)
                        {
                            if (tmpChestList.Count <= 0)
                            {
                                break;
                            }

                            int rndIdx = rdm.Next(0, tmpChestList.Count);

                            GoodsChestListInfo listinfo
                                = (GoodsChestListInfo)tmpChestList[rndIdx];

                            if (!equipmentOpenList.ContainsKey(listinfo.Goods.GoodsID))
                            {
                                equipmentOpenList[listinfo.Goods.GoodsID] = listinfo.Num;

                                getGoodsId = listinfo.Goods.GoodsID;
                                getGoodsNum = listinfo.Num;

                                break;
                            }
                            else
                            {
                                if (bTryDouble)
                                {
                                    equipmentOpenList[listinfo.Goods.GoodsID]
                                        += listinfo.Num;

                                    getGoodsId = listinfo.Goods.GoodsID;
                                    getGoodsNum = listinfo.Num;

                                    break;
                                }
                                else
                                {
                                    bTryDouble = true;
                                }
                            }
                        }//!while (true)
                        SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, getGoodsId = {4}, getGoodsNum = {5}.",
                        i, openRdm, startRate, endRate, getGoodsId, getGoodsNum);
                        break;
                    }

                    SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, NoFallDown.",
                        i, openRdm, startRate, endRate);
                }//!foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)
            }//!for (int i = 0;i < equipmentOpenNum;i++)

            // The fixed tag in this log is all that separates these lines from the Elfland ones.
            SvLogger.Debug(
               "FallDown End : cimeliaOpenListCount = {0},Pos = {1}.",
               equipmentOpenList.Count, "BuZhouShan");

            return equipmentOpenList;

        }//!public Dictionary<int, int> FallDown(Random rdm)

        public int CfgClass = 0;
        public int buZhouMountainFloor = 0;
        public int RandBaseNum = 0;
        public int OpenMinNum = 0;
        public int OpenMaxNum = 0;
        public List<GoodsChestRdmInfo> GoodsChestRdmList = new List<GoodsChestRdmInfo>();
    }//!public class BuZhouMountainFightGetEquipmentCfgInfo

    public class ElflandFightGetGoodsCfgInfo
    {
        /// <summary>
        /// Identical to BuZhouMountainFightGetEquipmentCfgInfo.FallDown; only the tag in the final
        /// log differs.
        /// </summary>
        public Dictionary<int, int> FallDown(Random rdm)
        {
            int cimeliaOpenNum = 0;
            int startRate = 0;
            int endRate = 0;

            int minNum = OpenMinNum;
            int maxNum = OpenMaxNum;

            if (minNum < 1) minNum = 1;
            if (maxNum < 1) maxNum = 1;

            if (maxNum < minNum) maxNum = minNum;

            if (maxNum == minNum)
                cimeliaOpenNum = minNum;
            else
                cimeliaOpenNum = rdm.Next(minNum, maxNum + 1);

            SvLogger.Debug("FallDown Start : cimeliaOpenNum = {0}, OpenMinNum = {1}, OpenMaxNum = {2}.",
                cimeliaOpenNum, OpenMinNum, OpenMaxNum);

            int tmpRandBaseNum = 0;

            tmpRandBaseNum = RandBaseNum;
            if (tmpRandBaseNum <= 0)
                tmpRandBaseNum = 0;


            Dictionary<int, int> cimeliaOpenList = new Dictionary<int, int>();

            for (int i = 0; i < cimeliaOpenNum; i++)
            {


                int openRdm = rdm.Next(1, (tmpRandBaseNum + 1));

                foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)
                {
                    startRate = info.StartRate;
                    endRate = info.EndRate;

                    int getGoodsId = 0;
                    int getGoodsNum = 0;

                    if ((openRdm >= startRate) && (openRdm <= endRate))
                    {
                        System.Collections.ArrayList tmpChestList
                            = (System.Collections.ArrayList)info.ChestList.Clone();

                        bool bTryDouble = false;

                        while (true)
                        {
                            if (tmpChestList.Count <= 0)
                            {
                                break;
                            }

                            int rndIdx = rdm.Next(0, tmpChestList.Count);

                            GoodsChestListInfo listinfo
                                = (GoodsChestListInfo)tmpChestList[rndIdx];

                            if (!cimeliaOpenList.ContainsKey(listinfo.Goods.GoodsID))
                            {
                                cimeliaOpenList[listinfo.Goods.GoodsID] = listinfo.Num;

                                getGoodsId = listinfo.Goods.GoodsID;
                                getGoodsNum = listinfo.Num;

                                break;
                            }
                            else
                            {
                                if (bTryDouble)
                                {
                                    cimeliaOpenList[listinfo.Goods.GoodsID]
                                        += listinfo.Num;

                                    getGoodsId = listinfo.Goods.GoodsID;
                                    getGoodsNum = listinfo.Num;

                                    break;
                                }
                                else
                                {
                                    bTryDouble = true;
                                }
                            }
                        }//!while (true)
                        SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, getGoodsId = {4}, getGoodsNum = {5}.",
                        i, openRdm, startRate, endRate, getGoodsId, getGoodsNum);
                        break;
                    }

                    SvLogger.Debug(
                        "FallDown Open {0} : openRdm = {1}, StartRate = {2}, EndRate = {3}, NoFallDown.",
                        i, openRdm, startRate, endRate);
                }//!foreach (GoodsChestRdmInfo info in this.GoodsChestRdmList)

            }//!for (int i = 0;i < cimeliaOpenNum;i++)

            SvLogger.Debug(
               "FallDown End : cimeliaOpenListCount = {0},Pos = {1}.",
               cimeliaOpenList.Count, "ElflandFight");

            return cimeliaOpenList;

        }//!public Dictionary<int, int> FallDown(Random rdm)

        public int CfgClass = 0;
        public int ElflandLevel = 0;
        public int ElflandFloor = 0;
        /// <summary>
        /// Upper bound for rolls; ranges in GoodsChestRdmList are compared against it unwidened.
        /// </summary>
        public int RandBaseNum = 0;
        public int OpenMinNum = 0;
        public int OpenMaxNum = 0;
        public List<GoodsChestRdmInfo> GoodsChestRdmList = new List<GoodsChestRdmInfo>();
    }//!public class ElflandFightGetGoodsCfgInfo

    /// <summary>
    /// Fight log row; recordTime is filled by parsing a fixed string with Convert.ToDateTime each
    /// time an instance is created.
    /// </summary>
    public class FightRecordInfo
    {
        public int id = 0;//战报ID
        public int userID = 0;//君主ID
        public int fightType = 0;//战报类型(1=历练,2=远征)
        public int level = 0;//级别(历练级别)
        public int beKillNum = 0;//被灭士兵数量
        public int KillNum = 0;//杀死士兵数量
        public int result = 0;//战斗结果
        public string GoodsList = "";//掉落物品列表
        public string killsList = "";//杀死敌人列表
        public DateTime recordTime = Convert.ToDateTime("1900-01-01");//战报时间
    }//!public class FightRecordInfo 

    /// <summary>
    /// Every field is an int with no initializer, so each starts at 0 until filled from
    /// configuration.
    /// </summary>
    public class FieldRandEventCfgInfo//战场随机事件配置信息
    {
        public int ID;//随机事件ID
        public int iType;//事件类型
        public int CfgClass;//随机事件归属,判断随机事件是属于某个战场的
        public int RandBaseNum;//几率系数
        public int CfgClassRandBegin;//事件归属几率开始
        public int CfgClassRandEnd;//事件归属合计及最大值
        public int RandEventBegin;//事件几率开始
        public int RandEventEnd;//事件几率合计及最大值
        public int EffectBegin;//事件效果开始
        public int EffectEnd;//事件效果合计及最大值
    }//!public class FieldRandEventCfgInfo 

}//!FengShenServer namespace
