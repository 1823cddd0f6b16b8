/*
 * Loads elite wild-field definitions and their garrison generals from a two-table DataSet, and
 * keeps each field indexed both by ID and by main map position. It then turns each definition into
 * live generals and a garrison army. Init must run first: it fills the two dictionaries through
 * AddAdvFieldInfo, creating a map tile where none exists, and then attaches general rows to fields
 * already loaded, matched by ID. AdvFieldDeal reads those dictionaries to build up to five
 * equipped generals per field, registers them with GeneralManager and stores the resulting army on
 * the field. AdvFieldRefresh is meant for repeated calls: once per calendar day, after the
 * configured hour, it restores troop counts and equipment endurance of idle garrisons and queues a
 * database update.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ServerUtility;

// 精英野怪管理器
namespace FengShenServer
{
    /// <summary>
    /// 精英野怪管理器
    /// </summary>
    public class AdvFieldManager
    {
        #region 属性访问器
        /// <summary>
        /// 单件实例
        /// </summary>
        public static AdvFieldManager Instance
        {
            // Returns the one instance created by the static field initializer, so every caller
            // going through Instance shares the same two lookup dictionaries.
            get { return AdvFieldManager._instance; }
        }
        #endregion

        #region init加载
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <returns>操作是否成功</returns>
        public bool Init(DataSet ds)
        {
            // A null DataSet is logged and reported as failure; any other DataSet returns true,
            // even when individual rows are rejected below.
            if (ds != null)
            {
                // Table 0 holds one row per elite field and must be loaded before table 1, whose
                // general rows are matched to fields by AdvFieldID; the DataSet therefore needs at
                // least two tables.
                DataTable dt = ds.Tables[0];
                // Progress is written without a newline and redrawn in place by resetting
                // CursorLeft to 0 before each write, so the row counter updates on a single
                // console line.
                Console.Write("{0} [1]DEBUG  - LoadAdvField...{1}/{2}", FengShenNetwork.Instance.GetTime(EnumTimeType.Gen).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
                int i = 0;
                AdvFieldInfo advField;
                MapFieldInfo field;
                int advFieldID;
                AdvFieldGeneralInfo advFieldGeneral;
                for (; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadAdvField...{1}/{2}", FengShenNetwork.Instance.GetTime(EnumTimeType.Gen).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);

                    advField = new AdvFieldInfo();
                    advField.AdvFieldID = HTBaseFunc.NullToInt(dt.Rows[i]["AdvFieldID"]);
                    advField.MapPos = new MapPosInfo();
                    advField.MapPos.X = HTBaseFunc.NullToInt(dt.Rows[i]["PosX"]);
                    advField.MapPos.Y = HTBaseFunc.NullToInt(dt.Rows[i]["PosY"]);
                    advField.AdvFieldName = HTBaseFunc.NullToStr(dt.Rows[i]["AdvFieldName"]);
                    advField.AdvFieldIcon = HTBaseFunc.NullToInt(dt.Rows[i]["AdvFieldIcon"]);
                    advField.AdvFieldDescribe = HTBaseFunc.NullToStr(dt.Rows[i]["AdvFieldDescribe"]);
                    advField.Area = HTBaseFunc.NullToStr(dt.Rows[i]["Area"]);
                    advField.Geography = HTBaseFunc.NullToStr(dt.Rows[i]["Geography"]);
                    advField.FallCfgClass = HTBaseFunc.NullToInt(dt.Rows[i]["FallCfgClass"]);
                    advField.ExpAdd = HTBaseFunc.NullToInt(dt.Rows[i]["ExpAdd"]);
                    advField.SignalFireLevel = HTBaseFunc.NullToInt(dt.Rows[i]["SignalFireLevel"]);
                    advField.AttSoldierMinRate = HTBaseFunc.NullToInt(dt.Rows[i]["AttSoldierMinRate"]);
                    // LastRefreshTime is loaded so that AdvFieldRefresh can tell whether this
                    // field was already refreshed on the current calendar day.
                    advField.LastRefreshTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["LastRefreshTime"]);
                    // A row whose main position is already taken is logged and skipped; it is
                    // neither indexed nor given a map tile, and loading continues with the next
                    // row.
                    if (!AddAdvFieldInfo(advField))
                    {
                        SvLogger.Error("AdvFieldManager Init Fail : AdvField define error, ID = {0}, PosX = {1}, PosY = {2}.", advField.AdvFieldID, advField.MapPos.X, advField.MapPos.Y);
                    }
                    else
                    {
                        // If the map has no tile at the field's position, a grassland tile of
                        // level 0 is created with the field's area and geography so the position
                        // exists on the map; an existing tile is left unchanged.
                        field = MapManager.Instance.GetField(advField.MapPos);
                        if (field == null)
                        {
                            field = new MapFieldInfo();
                            field.MapPos = advField.MapPos;
                            field.Area = advField.Area;
                            field.AreaInfo = MapManager.Instance.GetArea(advField.Area);
                            field.FieldType = EnumMapFieldType.Grassland;
                            field.Level = 0;
                            field.Geography = advField.Geography;
                            MapManager.Instance.AddField(field);
                        }
                    }
                }
                // Shows the final count, then overwrites the line with spaces and returns the
                // cursor, so the next progress message starts on a clean line.
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAdvField...{1}/{2}", FengShenNetwork.Instance.GetTime(EnumTimeType.Gen).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
                // Second pass: garrison generals, one row per general, each attached to the field
                // with the matching ID.
                dt = ds.Tables[1];
                Console.Write("{0} [1]DEBUG  - LoadAdvFieldGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(EnumTimeType.Gen).ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dt.Rows.Count);
                i = 0;
                for (; i < dt.Rows.Count; i++)
                {
                    Console.CursorLeft = 0;
                    Console.Write("{0} [1]DEBUG  - LoadAdvFieldGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(EnumTimeType.Gen).ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dt.Rows.Count);
                    advFieldID = HTBaseFunc.NullToInt(dt.Rows[i]["AdvFieldID"]);
                    // Rows whose AdvFieldID matches no loaded field are dropped without a log
                    // entry.
                    advField = GetAdvFieldInfo(advFieldID);
                    if (advField != null)
                    {
                        advFieldGeneral = new AdvFieldGeneralInfo();
                        advFieldGeneral.GeneralName = HTBaseFunc.NullToStr(dt.Rows[i]["GeneralName"]);
                        advFieldGeneral.LeadSoldierID = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierID"]);
                        advFieldGeneral.LeadSoldierNum = HTBaseFunc.NullToInt(dt.Rows[i]["LeadSoldierNum"]);
                        // LeftSoldierNum is copied unchanged; AdvFieldDeal treats a negative value
                        // as no stored remainder and a value of 0 or more as the troop count to
                        // use.
                        advFieldGeneral.LeftSoldierNum = HTBaseFunc.NullToInt(dt.Rows[i]["LeftSoldierNum"]);
                        advFieldGeneral.EquipID1 = HTBaseFunc.NullToInt(dt.Rows[i]["EquipID1"]);
                        advFieldGeneral.ForgeLevel1 = HTBaseFunc.NullToInt(dt.Rows[i]["ForgeLevel1"]);
                        advFieldGeneral.EquipID2 = HTBaseFunc.NullToInt(dt.Rows[i]["EquipID2"]);
                        advFieldGeneral.ForgeLevel2 = HTBaseFunc.NullToInt(dt.Rows[i]["ForgeLevel2"]);
                        advFieldGeneral.EquipID3 = HTBaseFunc.NullToInt(dt.Rows[i]["EquipID3"]);
                        advFieldGeneral.ForgeLevel3 = HTBaseFunc.NullToInt(dt.Rows[i]["ForgeLevel3"]);
                        advFieldGeneral.EquipID4 = HTBaseFunc.NullToInt(dt.Rows[i]["EquipID4"]);
                        advFieldGeneral.ForgeLevel4 = HTBaseFunc.NullToInt(dt.Rows[i]["ForgeLevel4"]);
                        advFieldGeneral.EquipID5 = HTBaseFunc.NullToInt(dt.Rows[i]["EquipID5"]);
                        advFieldGeneral.ForgeLevel5 = HTBaseFunc.NullToInt(dt.Rows[i]["ForgeLevel5"]);
                        advFieldGeneral.Magic1 = HTBaseFunc.NullToInt(dt.Rows[i]["Magic1"]);
                        advFieldGeneral.Magic2 = HTBaseFunc.NullToInt(dt.Rows[i]["Magic2"]);
                        advFieldGeneral.Magic3 = HTBaseFunc.NullToInt(dt.Rows[i]["Magic3"]);
                        advFieldGeneral.Magic4 = HTBaseFunc.NullToInt(dt.Rows[i]["Magic4"]);
                        // A rejected general is logged and skipped; the field keeps the generals
                        // already attached to it.
                        if (!advField.AddAdvFieldGeneral(advFieldGeneral))
                        {
                            SvLogger.Error("AdvFieldManager Init Fail : AdvField general define error, ID = {0}, PosX = {1}, PosY = {2}, General = {3}.", advField.AdvFieldID, advField.MapPos.X, advField.MapPos.Y, advFieldGeneral.GeneralName);
                        }
                    }
                }
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAdvFieldGeneral...{1}/{2}", FengShenNetwork.Instance.GetTime(EnumTimeType.Gen).ToString("yyyy-MM-dd HH:mm:ss,fff"), dt.Rows.Count, dt.Rows.Count);
                Console.CursorLeft = 0;
                Console.Write("                                                                               ");
                Console.CursorLeft = 0;
            }
            else
            {
                // Nothing is loaded on this path and both dictionaries stay as they were.
                SvLogger.Error("AdvFieldManager Init Fail : Cannot init map with empty dataset.", new object[0]);
                return false;
            }
            return true;
        }
        #endregion

        #region 数据访问
        /// <summary>
        /// 依精英野怪添加信息，并返回操作是否成功
        /// </summary>
        /// <param name="advField">精英野怪信息</param>
        /// <returns>操作是否成功</returns>
        public bool AddAdvFieldInfo(AdvFieldInfo advField)
        {
            // 先按位置增加
            if (_advFieldListByPos.ContainsKey(advField.MapPos))
                return false;
            // Position is checked first and is the only uniqueness rule. The ID index uses the
            // indexer, so a second field with a used ID but a new position is accepted and
            // replaces the first in _advFieldListById, while both stay in _advFieldListByPos.
            // Example: ID 7 at (3,4), then ID 7 at (5,6), gives two position entries and one ID
            // entry pointing at (5,6).
            _advFieldListByPos.Add(advField.MapPos, advField);
            // 再按ID增加
            _advFieldListById[advField.AdvFieldID] = advField;
            return true;
        }

        /// <summary>
        /// 依ID获取精英野怪信息
        /// </summary>
        /// <param name="advFieldID">精英野怪ID</param>
        /// <returns>精英野怪信息</returns>
        public AdvFieldInfo GetAdvFieldInfo(int advFieldID)
        {
            // Returns null for an unknown ID instead of throwing, which Init relies on to drop
            // unmatched general rows.
            if (_advFieldListById.ContainsKey(advFieldID))
                return _advFieldListById[advFieldID];
            return null;
        }

        /// <summary>
        /// 依主坐标获取精英野怪信息
        /// </summary>
        /// <param name="mainPos">精英野怪始点坐标</param>
        /// <returns>精英野怪信息</returns>
        public AdvFieldInfo GetAdvFieldInfo(MapPosInfo mainPos)
        {
            // Matches only the field's main position, as MapPosInfo's equality defines it; any
            // other position returns null.
            if (_advFieldListByPos.ContainsKey(mainPos))
                return _advFieldListByPos[mainPos];
            return null;
        }

        /// <summary>
        /// 判断位置的上是否有精英野怪存在
        /// </summary>
        /// <param name="pos">坐标</param>
        /// <returns></returns>
        public bool ExistAdvField(MapPosInfo pos)
        {
            // 按格查找
            if (_advFieldListByPos.ContainsKey(pos))
                return true;
            // 默认不存在
            return false;
        }
        #endregion

        #region 精英野怪刷新处理
        /// <summary>
        /// 精英野怪刷新处理
        /// </summary>
        public void AdvFieldDeal()
        {
            // Read once for the whole pass, so every equipment ID string built in this call shares
            // the same time text.
            DateTime currTime = FengShenNetwork.Instance.GetTime(EnumTimeType.Gen);
            Random rnd = FengShenNetwork.Instance._rdm;
            ArrayList generalList;
            FamousGeneralItemInfo item;
            GeneralInfo general;
            int equipPos;
            GoodsInfo goodsInfo;
            GeneralEquipInfo equip;
            ArmyInfo army;
            // Each loaded field gets a new set of generals and a new army every time this method
            // runs; nothing here checks whether the field already holds an army.
            foreach (AdvFieldInfo advField in _advFieldListById.Values)
            {
                // Collects only the generals successfully registered with GeneralManager; it is
                // capped at five below.
                generalList = new ArrayList();
                foreach (KeyValuePair<string, AdvFieldGeneralInfo> advFieldGeneral in advField.AdvFieldGeneralList)
                {
                    // The key of each entry is a general name used to look up a famous-general
                    // template; names without a template are skipped and do not count toward the
                    // five.
                    item = GeneralManager.Instance.GetFamousGeneralItemInfo(advFieldGeneral.Key);
                    if (item != null)
                    {
                        general = GeneralManager.Instance.GenFamousGeneralInfo(item);
                        // The field's coordinates are appended so that generals built from the
                        // same template for different fields get distinct names, e.g. a field at
                        // (12, 34) turns Name into Name_12_34; this name also feeds the equipment
                        // ID strings.
                        general.Name += "_" + advField.MapPos.X + "_" + advField.MapPos.Y;
                        general.MapPos = advField.MapPos;
                        general.State = EnumGeneralStatus.Yield;
                        // An unknown soldier ID leaves LeadSoldier null, which sets LeadSoldierNum
                        // to 0 and later keeps the general out of both GeneralManager and the
                        // army.
                        general.LeadSoldier = SoldierInfoManager.Instance.GetItem(advFieldGeneral.Value.LeadSoldierID);
                        // 带兵量设置
                        if (general.LeadSoldier != null)
                        {
                            // A negative LeftSoldierNum means no stored remainder, so the count
                            // falls back to the configured or the Command-based value; a value of
                            // 0 or more is used as is, so 0 gives a general with no soldiers.
                            if (advFieldGeneral.Value.LeftSoldierNum < 0)
                            {
                                // 初始值为-1，表示前13个武将有固定兵数，余下武将的兵数等于武将的统帅
                                if (advFieldGeneral.Value.LeadSoldierNum > 0)
                                {
                                    // A positive configured LeadSoldierNum takes precedence over
                                    // the Command-based count.
                                    general.LeadSoldierNum = advFieldGeneral.Value.LeadSoldierNum;
                                }
                                else
                                {
                                    // Integer division of the general's Command by the soldier
                                    // type's Population, e.g. Command 300 and Population 2 give
                                    // 150 soldiers; a Population of 0 throws
                                    // DivideByZeroException, which nothing in this method catches.
                                    general.LeadSoldierNum = general.Command / general.LeadSoldier.Population;
                                }
                            }
                            else
                            {
                                // 不为-1，表示不区分前13
                                general.LeadSoldierNum = advFieldGeneral.Value.LeftSoldierNum;
                            }
                        }
                        else
                            general.LeadSoldierNum = 0;
                        // 设置武器
                        if (advFieldGeneral.Value.EquipID1 > 0)
                        {
                            // Each of the five equipment slots follows one pattern: a positive
                            // goods ID known to GoodsManager becomes a new item at full endurance
                            // (100 of 100), with no gems, not bound, placed in the slot given by
                            // equipPos. Unknown or non-positive IDs leave the slot empty without
                            // logging.
                            equipPos = (int)EnumGeneralEquipPos.Weapon;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.EquipID1);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                // The unique ID is the int hash code of a string made from the
                                // general name, the goods ID and the pass timestamp.
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                // The forge level from the definition is clamped to 0..10, e.g. 12
                                // becomes 10 and -3 becomes 0.
                                equip.ForgeLevel = advFieldGeneral.Value.ForgeLevel1;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置防具
                        if (advFieldGeneral.Value.EquipID2 > 0)
                        {
                            // Same steps as the weapon slot, using EquipID2 and ForgeLevel2 with
                            // the same clamping.
                            equipPos = (int)EnumGeneralEquipPos.Clothing;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.EquipID2);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = advFieldGeneral.Value.ForgeLevel2;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置头盔
                        if (advFieldGeneral.Value.EquipID3 > 0)
                        {
                            // Same steps as the weapon slot, using EquipID3 and ForgeLevel3.
                            equipPos = (int)EnumGeneralEquipPos.Helmet;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.EquipID3);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = advFieldGeneral.Value.ForgeLevel3;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置坐骑
                        if (advFieldGeneral.Value.EquipID4 > 0)
                        {
                            // Same steps as the weapon slot, using EquipID4 and ForgeLevel4.
                            equipPos = (int)EnumGeneralEquipPos.Mount;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.EquipID4);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = advFieldGeneral.Value.ForgeLevel4;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置饰品
                        if (advFieldGeneral.Value.EquipID5 > 0)
                        {
                            // Same steps as the weapon slot, using EquipID5 and ForgeLevel5.
                            equipPos = (int)EnumGeneralEquipPos.Jewelry;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.EquipID5);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = advFieldGeneral.Value.ForgeLevel5;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置法宝1
                        if (advFieldGeneral.Value.Magic1 > 0)
                        {
                            // Magic slots take no forge level from the definition: ForgeLevel is
                            // fixed at 0, so the clamp that follows never changes it.
                            equipPos = (int)EnumGeneralEquipPos.Magic1;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.Magic1);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                // Unlike the equipment slots, the slot number is part of the hash
                                // string, so the same goods in two magic slots produces two
                                // different strings.
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + equipPos + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = 0;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置法宝2
                        if (advFieldGeneral.Value.Magic2 > 0)
                        {
                            // Same steps as the first magic slot, using Magic2.
                            equipPos = (int)EnumGeneralEquipPos.Magic2;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.Magic2);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + equipPos + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = 0;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置法宝3
                        if (advFieldGeneral.Value.Magic3 > 0)
                        {
                            // Same steps as the first magic slot, using Magic3.
                            equipPos = (int)EnumGeneralEquipPos.Magic3;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.Magic3);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + equipPos + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = 0;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // 设置法宝4
                        if (advFieldGeneral.Value.Magic4 > 0)
                        {
                            // Same steps as the first magic slot, using Magic4.
                            equipPos = (int)EnumGeneralEquipPos.Magic4;
                            goodsInfo = GoodsManager.Instance.GetGoods(advFieldGeneral.Value.Magic4);
                            if (goodsInfo != null)
                            {
                                equip = new GeneralEquipInfo();
                                equip.EquipUniqueID = ("AdvField_" + general.Name + "-" + goodsInfo.GoodsID + "-" + equipPos + "-" + currTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();
                                equip.GoodsID = goodsInfo.GoodsID;
                                equip.Goods = goodsInfo;
                                equip.ForgeLevel = 0;
                                if (equip.ForgeLevel < 0)
                                    equip.ForgeLevel = 0;
                                else if (equip.ForgeLevel > 10)
                                    equip.ForgeLevel = 10;
                                equip.Endure = 100;
                                equip.CurrMaxEndure = 100;
                                equip.GiftCertificateOpen = false;
                                equip.EquipPos = equipPos;
                                equip.HoleGem1 = 0;
                                equip.HoleGem2 = 0;
                                equip.HoleGem3 = 0;
                                equip.isTie = false;
                                general.AddEquip(equip);
                            }
                        }
                        // Only generals with a soldier type are registered; a general that
                        // GeneralManager.AddGeneral rejects is not added to the army either.
                        if (general.LeadSoldier != null)
                        {
                            if (GeneralManager.Instance.AddGeneral(general))
                            {
                                generalList.Add(general);
                                // After five registered generals the inner loop stops, so further
                                // entries of this field are never built; which five are built
                                // depends on the enumeration order of AdvFieldGeneralList.
                                if (generalList.Count >= 5)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                // The army is built even when generalList is empty.
                army = ArmyManager.Instance.BuildupAdvFieldArmy(advField, generalList);
                // On success the army becomes the field's garrison, which AdvFieldRefresh later
                // checks. On failure the field's population is set to 0, HoldArmy is not assigned
                // here, and generals already registered with GeneralManager are not removed.
                if (ArmyManager.Instance.AddArmy(army))
                {
                    advField.HoldArmy = army;
                }
                else
                {
                    advField.CurrTotalPopulation = 0;
                }
            }
        }

        /// <summary>
        /// 计算精英野怪刷新时间（刷新时指刷新带兵数，重新坐镇）
        /// </summary>
        /// <param name="dtTime">起始时间</param>
        /// <returns>刷新时间</returns>
        public DateTime CalcAdvFieldPreRefreshTime(DateTime dtTime)
        {
            // Gives midnight of the most recent configured refresh weekday on or before dtTime's
            // date, using DayOfWeek numbering from Sunday = 0 to Saturday = 6.
            DayOfWeek advFieldRefreshWeekDay = ConfigInfo.Instance.AdvFieldRefreshWeekDay;
            int minusDay = 0;
            // Same or later weekday: step back refresh - current days, which is 0 on the refresh
            // day itself. Earlier weekday: step back into the previous week by refresh - current -
            // 7. With Monday (1), Wednesday (3) gives -2 and Sunday (0) gives 1 - 6 - 0 - 1 = -6;
            // both land on a Monday.
            if (dtTime.DayOfWeek >= advFieldRefreshWeekDay)
                minusDay = (int)advFieldRefreshWeekDay - (int)dtTime.DayOfWeek;
            else
                minusDay = (int)advFieldRefreshWeekDay - 6 - (int)dtTime.DayOfWeek - 1;
            // Date drops the time of day, so the result is always at 00:00.
            return dtTime.Date.AddDays(minusDay);
        }

        /// <summary>
        /// 计算精英野怪刷新时间（刷新时指刷新带兵数，重新坐镇）
        /// </summary>
        /// <param name="dtTime">起始时间</param>
        /// <returns>刷新时间</returns>
        public DateTime CalcAdvFieldNexRefreshTime(DateTime dtTime)
        {
            // Gives midnight of the next configured refresh weekday strictly after dtTime's date;
            // on the refresh day itself it moves a full week ahead.
            DayOfWeek advFieldRefreshWeekDay = ConfigInfo.Instance.AdvFieldRefreshWeekDay;
            int minusDay = 0;
            // Earlier weekday: refresh - current days ahead. Same or later weekday: refresh -
            // current + 7, written as 6 - current + refresh + 1. With Monday (1), Sunday (0) gives
            // 1, Monday gives 7 and Wednesday (3) gives 5.
            if (dtTime.DayOfWeek < advFieldRefreshWeekDay)
                minusDay = (int)advFieldRefreshWeekDay - (int)dtTime.DayOfWeek;
            else
                minusDay = 6 - (int)dtTime.DayOfWeek + (int)advFieldRefreshWeekDay + 1;
            return dtTime.Date.AddDays(minusDay);
        }

        /// <summary>
        /// 精英野怪刷新（恢复兵量）
        /// </summary>
        public void AdvFieldRefresh()
        {
            // Read once, so every field in this pass is compared against the same moment.
            DateTime currTime = FengShenNetwork.Instance.GetTime(EnumTimeType.Gen);
            // A LastRefreshCheckTime at or before this date counts as never checked and passes the
            // hour test below whatever its hour.
            DateTime dtTime = Convert.ToDateTime("1900-01-01");
            if (_advFieldListById != null)
            {
                ArmyInfo army;
                string sqlAdvField;
                AdvFieldGeneralInfo genInAdv;
                DbAccessItem access;
                foreach (AdvFieldInfo advField in _advFieldListById.Values)
                {
                    // Each field runs in its own try block, so an exception for one field is
                    // logged as fatal and the loop continues with the next field.
                    try
                    {
                        // 只有不处于战斗状态的野怪可以刷新
                        army = advField.HoldArmy;
                        // Fields without a garrison army, for example when AddArmy failed in
                        // AdvFieldDeal, are skipped, as are armies in Fight status; their check
                        // time is not touched, so they are examined again on a later call.
                        if (army != null && army.Status != EnumArmyStatus.Fight)
                        {
                            // Only the Hour component of the last check is compared, so a field is
                            // examined at most once per clock hour: a last check at 10:05 skips a
                            // call at 10:50 and lets one at 11:01 through. Time must also have
                            // moved past the last check.
                            if (currTime > advField.LastRefreshCheckTime &&
                                (advField.LastRefreshCheckTime.Hour != currTime.Hour ||
                                advField.LastRefreshCheckTime <= dtTime))
                            {
                                // The check time is stamped before the daily test, so a call that
                                // finds the daily refresh not yet due still waits for the next
                                // hour.
                                advField.LastRefreshCheckTime = currTime;

                                // The refresh runs once per calendar day, and only when the
                                // current hour has reached ConfigInfo.AdvFieldRefreshTime. With a
                                // value of 5, a field last refreshed yesterday refreshes on the
                                // first check at or after 05:00 today.
                                if (advField.LastRefreshTime.Date != currTime.Date
                                    && ConfigInfo.Instance.AdvFieldRefreshTime <= currTime.Hour
                                    )
                                {
                                    // The in-memory time is set before the database write is
                                    // queued, so the field counts as refreshed today even if that
                                    // write later fails.
                                    advField.LastRefreshTime = currTime;
                                    // The statement ends with a semicolon so that the general
                                    // reset below can be appended into the same batch.
                                    sqlAdvField = string.Format("update advfieldinfo set LastRefreshTime='{0}' where AdvFieldID={1};",
                                       advField.LastRefreshTime.ToString("yyyy-MM-dd HH:mm:ss"), advField.AdvFieldID);
                                    // 计算总兵数
                                    advField.CurrTotalPopulation = 0;
                                    // Total population is rebuilt from zero: for each general with
                                    // a soldier type, its soldier count times that type's
                                    // Population is added.
                                    if (army.GeneralLeadList != null)
                                    {
                                        foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
                                        {
                                            if (generalLead.General.LeadSoldier != null)
                                            {
                                                // The general's ShowName is the key into the field's
                                                // definition; the stored LeftSoldierNum is ignored
                                                // here, so the count returns to the configured or
                                                // Command-based value.
                                                genInAdv = advField.GetAdvFieldGeneral(generalLead.General.ShowName);
                                                if (genInAdv.LeadSoldierNum > 0)
                                                {
                                                    generalLead.General.LeadSoldierNum = genInAdv.LeadSoldierNum;
                                                }
                                                else
                                                {
                                                    // Same rule as in AdvFieldDeal: the configured
                                                    // LeadSoldierNum if positive, otherwise Command /
                                                    // Population. LeadSoldierNum 0, Command 300 and
                                                    // Population 2 give 150 soldiers and add 300 to
                                                    // CurrTotalPopulation.
                                                    generalLead.General.LeadSoldierNum = generalLead.General.Command / generalLead.General.LeadSoldier.Population;
                                                }
                                                advField.CurrTotalPopulation += (generalLead.General.LeadSoldierNum * generalLead.General.LeadSoldier.Population);
                                            }
                                            // The army's per-general count is synced for every
                                            // general, including those without a soldier type,
                                            // whose LeadSoldierNum is not changed here.
                                            generalLead.Num = generalLead.General.LeadSoldierNum;
                                            if (generalLead.General.EquipList != null)
                                            {
                                                // Every piece of equipment is repaired to its
                                                // current maximum endurance.
                                                foreach (GeneralEquipInfo equip in generalLead.General.EquipList.Values)
                                                {
                                                    equip.Endure = equip.CurrMaxEndure;
                                                }
                                            }
                                        }
                                    }
                                    // Resets LeftSoldierNum to -1 for every general of the field,
                                    // so a later Init and AdvFieldDeal take the negative-value
                                    // path and use full counts instead of a stored remainder.
                                    sqlAdvField += string.Format("update advfieldgeneralinfo set LeftSoldierNum=-1 where AdvFieldID={0};", advField.AdvFieldID);
                                    // The batch is queued on the main database pool with the field
                                    // as its finish parameter and SaveAdvFieldRefreshFinish as the
                                    // completion callback.
                                    access = new DbAccessItem(sqlAdvField,
                                        new DbAccessItem.OnFinishAsync(this.SaveAdvFieldRefreshFinish), new object[]
                    { advField }, true);
                                    DbAccessPool.MainDbAccess.Push(access);

                                    SvLogger.Info("AdvFieldRefresh : AdvFieldID = {0}, AdvFieldName = {1}.", advField.AdvFieldID, advField.AdvFieldName);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SvLogger.Fatal(ex, "AdvFieldRefresh Fail : {0}.", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 执行刷新精英野怪收尾操作
        /// </summary>
        /// <param name="dbi">数据库异步访问数据项</param>
        private void SaveAdvFieldRefreshFinish(DbAccessItem dbi)
        {
            // FinishParams[0] is the field that AdvFieldRefresh passed when it built the access
            // item.
            AdvFieldInfo advField = (AdvFieldInfo)dbi.FinishParams[0];
            // A non-zero ErrCode is only logged; the in-memory refresh already applied is not
            // rolled back, and no retry is queued here.
            if (dbi.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveAdvFieldRefresh Fail : AdvFieldID = {0}, PosX = {1}, PosY = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    advField.AdvFieldID, advField.MapPos.X, advField.MapPos.Y, dbi.Result.ErrCode, dbi.Result.ErrMsg);
            }
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// 按精英野怪ID序的精英野怪队列
        /// </summary>
        private Dictionary<int, AdvFieldInfo> _advFieldListById = new Dictionary<int, AdvFieldInfo>();

        /// <summary>
        /// 以坐标为key的精英野怪队列
        /// </summary>
        private Dictionary<MapPosInfo, AdvFieldInfo> _advFieldListByPos = new Dictionary<MapPosInfo, AdvFieldInfo>();

        /// <summary>
        /// 精英野怪刷新时间
        /// </summary>
        private DateTime _lastRefreshCheckTime = Convert.ToDateTime("1900-01-01");
        #endregion
        #region 单件实例
        /// <summary>
        /// 单件实例
        /// </summary>
        private static AdvFieldManager _instance = new AdvFieldManager();

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public AdvFieldManager()
        {
        }
        #endregion
    }
}
