/*
 * Loads cumulate groups, goods definitions and mall listings from DataTables into Hashtables, and
 * answers lookups on them through one shared instance. InitCumulateGroupList must run before
 * InitGoodsList, because each goods looks up its CumulateGroup while loading. InitGoodsList must
 * run before InitMallGoodsList, because mall rows whose goods are not loaded are skipped. A reload
 * reuses existing info objects and overwrites their fields, so references handed out earlier see
 * the new values; the previous group, class or mall class is used to move an entry between index
 * tables. Lookups return null for unknown keys, and the list getters return the live tables.
 */
using System;
using System.Collections;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    public class GoodsManager
    {
        /// <summary>
        /// Created once, when the type is first used; every caller works on these same tables.
        /// </summary>
        static GoodsManager _instance = new GoodsManager();
        public static GoodsManager Instance
        {
            get {return _instance;}
        }

        /// <summary>
        /// _cumulateGroupList and _goodsList map an ID straight to its info. The group, class and
        /// mall class tables map a key to an inner Hashtable of GoodsID to info. Class tables are
        /// keyed by EnumGoodsClass and mall class tables by string, so lookups must use the same
        /// key type.
        /// </summary>
        private Hashtable _cumulateGroupList = new Hashtable();
        private Hashtable _goodsList = new Hashtable();
        private Hashtable _groupGoodsList = new Hashtable();
        private Hashtable _classGoodsList = new Hashtable();

        private Hashtable _mallGoodsList = new Hashtable();
        private Hashtable _mallClassGoodsList = new Hashtable();
        /// <summary>
        /// The hot-sell and new-goods tables stay null until InitMallGoodsList first runs;
        /// GetHotGoods, GetNewGoods and the add and delete methods for them need that call first.
        /// </summary>
        private Hashtable _hotSellMallGoodsList = null;
        private Hashtable _discountMallGoodsList = new Hashtable();
        private Hashtable _newGoodsMallGoodsList = null;

        /// <summary>
        /// A null table returns false, while an empty one still returns true. A row whose GroupID
        /// is already loaded updates the existing object in place, so goods that already point to
        /// it see the new name.
        /// </summary>
        public bool InitCumulateGroupList(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    int groupID = HTBaseFunc.NullToInt(dt.Rows[i]["GroupID"]);

                    CumulateGroupInfo info = GetCumulateGroup(groupID);
                    if (info == null)
                    {
                        info = new CumulateGroupInfo();    
                    }
                    info.GroupID = groupID;
                    info.GroupName = HTBaseFunc.NullToStr(dt.Rows[i]["GroupName"]);
                   
                    if (!AddCumulateGroup(info))
                    {
                        SvLogger.Error("CumulateGroupList Init Fail : Info define error, GroupID = {0}.", info.GroupID);
                    }
                }
                return true;
            }
            else
            {
                SvLogger.Error("CumulateGroupList Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        public bool AddCumulateGroup(CumulateGroupInfo info)
        {
            // The indexer replaces an entry that has the same ID instead of throwing, which is
            // what lets a reload overwrite.
            _cumulateGroupList[info.GroupID] = info;
            return true;
        }

        public CumulateGroupInfo GetCumulateGroup(int groupID)
        {
            return (CumulateGroupInfo)_cumulateGroupList[groupID];
        }
        
        /// <summary>
        /// Each row updates or creates one GoodsInfo and then refreshes the group and class
        /// indexes. If a GoodsID appears twice in one table, the later row overwrites the earlier
        /// one on the same object.
        /// </summary>
        public bool InitGoodsList(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    int goodsID = HTBaseFunc.NullToInt(dt.Rows[i]["GoodsID"]);
              
                    // -1 marks a goods that has not been seen before, so the index methods skip
                    // removing it from an old bucket; for a known goods, the old group and class
                    // are saved here before the row overwrites them.
                    int lastGroupID = -1;
                    int lastGoodsClass = -1;
                    GoodsInfo info = GetGoods(goodsID);
                    if (info == null)
                    {
                        info = new GoodsInfo();
                    }
                    else
                    {
                        lastGroupID = info.GroupID;
                        lastGoodsClass = (int)info.GoodsClass;
                    }
                    info.GoodsID = goodsID;
                    info.GoodsName = HTBaseFunc.NullToStr(dt.Rows[i]["GoodsName"]);
                    info.Describe = HTBaseFunc.NullToStr(dt.Rows[i]["Describe"]);

                    // The int is cast to the enum without a range check, so a value the enum does
                    // not name is kept as a plain number.
                    info.GoodsClass = (EnumGoodsClass)HTBaseFunc.NullToInt(dt.Rows[i]["GoodsClass"]);
                    info.memberPrice = HTBaseFunc.NullToInt(dt.Rows[i]["memberPrice"]);
                    info.BagClass = HTBaseFunc.NullToStr(dt.Rows[i]["BagClass"]);

                    info.Price = HTBaseFunc.NullToInt(dt.Rows[i]["Price"]);
                    // Only the value 1 gives true; 0, null and any other number give false.
                    info.GiftCertificateBuy = HTBaseFunc.NullToInt(dt.Rows[i]["GiftCertificateBuy"]) == 1;

                    info.BackPrice = HTBaseFunc.NullToInt(dt.Rows[i]["BackPrice"]);
                    info.BackMinDukeGrade = HTBaseFunc.NullToInt(dt.Rows[i]["BackMinDukeGrade"]);
                    info.BackMinMarketLevel = HTBaseFunc.NullToInt(dt.Rows[i]["BackMinMarketLevel"]);

                    info.LimitUsePerDay = HTBaseFunc.NullToInt(dt.Rows[i]["LimitUsePerDay"]);
                    info.UseInterval = HTBaseFunc.NullToInt(dt.Rows[i]["UseInterval"]);

                    info.GroupID = HTBaseFunc.NullToInt(dt.Rows[i]["GroupID"]);
                    // Returns null if InitCumulateGroupList did not load this group before this
                    // call.
                    info.CumulateGroup = GetCumulateGroup(info.GroupID);
                    info.UseType = (EnumGoodsUseType)HTBaseFunc.NullToInt(dt.Rows[i]["UseType"]);
                    info.UsePrompt = HTBaseFunc.NullToStr(dt.Rows[i]["UsePrompt"]);

                    // Trimming keeps spaces from the table out of the values that parsers such as
                    // GetEquipList read.
                    info.Data1 = HTBaseFunc.NullToStr(dt.Rows[i]["Data1"]).Trim();
                    info.Data2 = HTBaseFunc.NullToStr(dt.Rows[i]["Data2"]).Trim();
                    info.Data3 = HTBaseFunc.NullToStr(dt.Rows[i]["Data3"]).Trim();
                    info.Data4 = HTBaseFunc.NullToStr(dt.Rows[i]["Data4"]).Trim();
                    info.Data5 = HTBaseFunc.NullToStr(dt.Rows[i]["Data5"]).Trim();
                    info.Data6 = HTBaseFunc.NullToStr(dt.Rows[i]["Data6"]).Trim();
                    info.Data7 = HTBaseFunc.NullToStr(dt.Rows[i]["Data7"]).Trim();
                    info.Data8 = HTBaseFunc.NullToStr(dt.Rows[i]["Data8"]).Trim();
                    info.Data9 = HTBaseFunc.NullToStr(dt.Rows[i]["Data9"]).Trim();
                    info.Data10 = HTBaseFunc.NullToStr(dt.Rows[i]["Data10"]).Trim();
                    info.Data11 = HTBaseFunc.NullToStr(dt.Rows[i]["Data11"]).Trim();
                    info.Data12 = HTBaseFunc.NullToStr(dt.Rows[i]["Data12"]).Trim();
                    info.Data13 = HTBaseFunc.NullToStr(dt.Rows[i]["Data13"]).Trim();
                    info.Data14 = HTBaseFunc.NullToStr(dt.Rows[i]["Data14"]).Trim();
                    info.Data15 = HTBaseFunc.NullToStr(dt.Rows[i]["Data15"]).Trim();
                    info.Data16 = HTBaseFunc.NullToStr(dt.Rows[i]["Data16"]).Trim();
                    info.Data17 = HTBaseFunc.NullToStr(dt.Rows[i]["Data17"]).Trim();
                    info.Data18 = HTBaseFunc.NullToStr(dt.Rows[i]["Data18"]).Trim();
                    info.Data19 = HTBaseFunc.NullToStr(dt.Rows[i]["Data19"]).Trim();
                    info.Data20 = HTBaseFunc.NullToStr(dt.Rows[i]["Data20"]).Trim();

                    info.NeedBroad = HTBaseFunc.NullToInt(dt.Rows[i]["NeedBroad"]);
                    info.CanPresent = HTBaseFunc.NullToInt(dt.Rows[i]["CanPresent"]);
                    if (!AddGoods(info))
                    {
                        SvLogger.Error("GoodsList Init Fail : Info define error, GoodsID = {0}.", info.GoodsID);
                    }
                    else
                    {
                    // Only positive group IDs are indexed by group; a goods with group 0 or below
                    // is indexed by class only.
                    if (info.GroupID > 0)
                        {
                            AddGroupGoods(info, lastGroupID);
                        }
                   
                        AddClassGoods(info, lastGoodsClass);
                    }
                }
                // Called once, after every row is processed, and only when the table is not null.
                HorseManager.Instance.Init();
                return true;
            }
            else
            {
                SvLogger.Error("GoodsList Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        public bool AddGoods(GoodsInfo info)
        {
            _goodsList[info.GoodsID] = info;
            return true;
        }

        /// <summary>
        /// Example: goods 7 that had GroupID 2 and is reloaded with GroupID 3 is removed from group
        /// 2's inner table, then added to group 3's, which is created if absent.
        /// </summary>
        public bool AddGroupGoods(GoodsInfo info, int lastGroupID)
        {
            Hashtable ht;
            if (lastGroupID >= 0 && lastGroupID != info.GroupID)
            {
                ht = (Hashtable)_groupGoodsList[lastGroupID];
                if (ht != null)
                {
                    ht.Remove(info.GoodsID);
                }
            }

            if (_groupGoodsList.Contains(info.GroupID))
            {
                ht = (Hashtable)_groupGoodsList[info.GroupID];
            }
            else
            {
                ht = new Hashtable();
                _groupGoodsList.Add(info.GroupID, ht);
            }

            ht[info.GoodsID] = info;
            return true;
        }

        public bool AddClassGoods(GoodsInfo info, int lastGoodsClass)
        {
            Hashtable ht;
            // Same remove-then-add pattern as AddGroupGoods; the saved class arrives as an int and
            // is cast back to the enum to find the old bucket.
            if (lastGoodsClass >= 0 && lastGoodsClass != (int)info.GoodsClass)
            {
                ht = (Hashtable)_classGoodsList[(EnumGoodsClass)lastGoodsClass];
                if (ht != null)
                {
                    ht.Remove(info.GoodsID);
                }
            }

            if (_classGoodsList.Contains(info.GoodsClass))
            {
                ht = (Hashtable)_classGoodsList[info.GoodsClass];
            }
            else
            {
                ht = new Hashtable();
                _classGoodsList.Add(info.GoodsClass, ht);
            }

            ht[info.GoodsID] = info;
            return true;
        }

        public GoodsInfo GetGoods(int goodsID)
        {
            return (GoodsInfo)_goodsList[goodsID];
        }

        public Hashtable GetGroupGoodsList(int groupID)
        {
            return (Hashtable)_groupGoodsList[groupID];
        }

        public Hashtable GetClassGoodsList(EnumGoodsClass goodsClass)
        {
            return (Hashtable)_classGoodsList[goodsClass];
        }

        /// <summary>
        /// The hot, new and discount tables are rebuilt empty on each call, while _mallGoodsList
        /// and _mallClassGoodsList keep earlier entries and are updated in place.
        /// </summary>
        public bool InitMallGoodsList(DataTable dt)
        {

            _newGoodsMallGoodsList = new Hashtable();
            _hotSellMallGoodsList = new Hashtable();
            _discountMallGoodsList = new Hashtable();
               
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    int goodsID = HTBaseFunc.NullToInt(dt.Rows[i]["GoodsID"]);

                    // The previous mall class is known only for goods found in _mallGoodsList; a
                    // goods that was only hot, new or discounted gets a fresh MallGoodsInfo.
                    string lastMallClass = "";
                    MallGoodsInfo info = GetMallGoods(goodsID);
                    if (info == null)
                    {
                        info = new MallGoodsInfo();
                    }
                    else
                    {
                        lastMallClass = info.MallClass;
                    }

                    info.GoodsID = goodsID;
                    info.Goods = GetGoods(info.GoodsID);
                    // A row whose GoodsID is not in the goods list is skipped without a log, and
                    // its other columns are not read.
                    if (info.Goods != null)
                    {
                        info.MallClass = HTBaseFunc.NullToStr(dt.Rows[i]["MallClass"]);
                        info.DiscountPrice = HTBaseFunc.NullToInt(dt.Rows[i]["DiscountPrice"]);
                        info.IsAvailable = HTBaseFunc.NullToInt(dt.Rows[i]["IsAvailable"]) == 1;
                        info.AvailableTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["AvailableTime"]);
                        info.AvailableNum = HTBaseFunc.NullToInt(dt.Rows[i]["AvailableNum"]);
                        info.UserBuyLimitNumPerDay = HTBaseFunc.NullToInt(dt.Rows[i]["UserBuyLimitNumPerDay"]);
                        info.AllBuyLimitNumPerDay = HTBaseFunc.NullToInt(dt.Rows[i]["AllBuyLimitNumPerDay"]);
                        info.IsHotSell = HTBaseFunc.NullToInt(dt.Rows[i]["IsHotSell"]) == 1;
                        info.AddOnsProp = HTBaseFunc.NullToInt(dt.Rows[i]["AddOnsProp"]);
                        info.IsNewGoods = HTBaseFunc.NullToBool(dt.Rows[i]["IsNewGoods"]);
                        if (info.IsHotSell)
                        {
                            AddHotSellMallGoods(info);
                        }
                        // A goods counts as discounted only when a positive discount differs from
                        // the base price: with Price 100, a DiscountPrice of 80 qualifies, while 0
                        // or 100 do not.
                        if (info.DiscountPrice > 0 && info.DiscountPrice != info.Goods.Price)
                        {
                            AddDiscountMallGoods(info);
                        }
                        // Hot and discount can both apply to one goods. A new goods never enters
                        // the regular mall lists, and those lists take a goods only if it is
                        // neither new, hot nor discounted.
                        if (info.IsNewGoods)
                        {
                            AddNewGoods(info);
                        }
                        else
                        {
                            if(!info.IsHotSell && !(info.DiscountPrice > 0 && info.DiscountPrice != info.Goods.Price))
                            {
                                if (!AddMallGoods(info))
                                {
                                    SvLogger.Error("MallGoodsList Init Fail : Info define error, GoodsID = {0}.", info.GoodsID);
                                }
                                else
                                {
                                    AddMallClassGoods(info, lastMallClass);
                                }
                            }
                        }
                       
                    }
                }
                return true;
            }
            else
            {
                SvLogger.Error("MallGoodsList Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        public bool AddMallGoods(MallGoodsInfo info)
        {
            _mallGoodsList[info.GoodsID] = info;
            return true;
        }

        public bool AddMallClassGoods(MallGoodsInfo info, string lastMallClass)
        {
            Hashtable ht;
            // An empty lastMallClass means there is no previous class to clean up.
            if (lastMallClass != "" && lastMallClass != info.MallClass)
            {
                ht = (Hashtable)_mallClassGoodsList[lastMallClass];
                if (ht != null)
                {
                    ht.Remove(info.GoodsID);
                }
            }
   
            // MallClass is used as the key exactly as read, without trimming, so differences in
            // case or spacing make separate buckets.
            if (_mallClassGoodsList.Contains(info.MallClass))
            {
                ht = (Hashtable)_mallClassGoodsList[info.MallClass];
            }
            else
            {
                ht = new Hashtable();
                _mallClassGoodsList.Add(info.MallClass, ht);
            }

            ht[info.GoodsID] = info;
            return true;
        }
        public bool AddHotSellMallGoods(MallGoodsInfo info)
        {
            // Hashtable.Add throws on an existing key, hence the remove first; the net effect is
            // an overwrite.
            if (_hotSellMallGoodsList.ContainsKey(info.GoodsID))
            {               
                _hotSellMallGoodsList.Remove(info.GoodsID);
                _hotSellMallGoodsList.Add(info.GoodsID, info);
            }
            else
                _hotSellMallGoodsList.Add(info.GoodsID, info);
            return true;
        }
        public bool AddNewGoods(MallGoodsInfo info)
        {
            if (_newGoodsMallGoodsList.ContainsKey(info.GoodsID))
            {
                _newGoodsMallGoodsList.Remove(info.GoodsID);
                _newGoodsMallGoodsList.Add(info.GoodsID, info);
            }
            else
                _newGoodsMallGoodsList.Add(info.GoodsID, info);
            return true;
        }
        public bool DelNewGoods(MallGoodsInfo info)
        {
            // Hashtable.Remove does nothing for a missing key, so both delete paths return true
            // even for unknown goods.
            if (_newGoodsMallGoodsList.ContainsKey(info.GoodsID))
            {                
                _newGoodsMallGoodsList.Remove(info.GoodsID);
            }
            return true;
        }
        public bool DelHotSellMallGoods(MallGoodsInfo info)
        {
            _hotSellMallGoodsList.Remove(info.GoodsID);           
            return true;
        }
        public bool AddDiscountMallGoods(MallGoodsInfo info)
        {
            _discountMallGoodsList[info.GoodsID] = info;
            return true;
        }
        public bool DelDiscountMallGoods(MallGoodsInfo info)
        {
            _discountMallGoodsList.Remove(info.GoodsID);
            return true;
        }

        /// <summary>
        /// Searches only the regular mall table; hot, new and discounted goods are found through
        /// GetHotGoods, GetNewGoods and GetDiscountMallGoods.
        /// </summary>
        public MallGoodsInfo GetMallGoods(int goodsID)
        {
            return (MallGoodsInfo)_mallGoodsList[goodsID];
        }
        public MallGoodsInfo GetNewGoods(int goodsID)
        {
            return (MallGoodsInfo)_newGoodsMallGoodsList[goodsID];
        }
        public MallGoodsInfo GetHotGoods(int goodsID)
        {
            return (MallGoodsInfo)_hotSellMallGoodsList[goodsID];
        }

        public MallGoodsInfo GetDiscountMallGoods(int goodsID)
        {
            return (MallGoodsInfo)_discountMallGoodsList[goodsID];
        }

        /// <summary>
        /// Returns the live inner table, or null for an unknown class; any change the caller makes
        /// alters the manager's data.
        /// </summary>
        public Hashtable GetMallGoodsList(string mallClass)
        {
            return (Hashtable)_mallClassGoodsList[mallClass];
        }

        public Hashtable GetHotSellMallGoodsList()
        {
            return _hotSellMallGoodsList;
        }

        public Hashtable GetDiscountMallGoodsList()
        {
            return _discountMallGoodsList;
        }
        public Hashtable GetNewMallGoodsList()
        {
            return _newGoodsMallGoodsList;
        }

        /// <summary>
        /// A part or quality of zero, or a profession type of ProfessionNull, means that field is
        /// not filtered. Example: (0, 3, ProfessionNull) returns every Equip goods whose Data2
        /// parses to 3. The list order follows Hashtable enumeration, not GoodsID.
        /// </summary>
        public ArrayList GetEquipList(int equipPart, int equipQuality, int equipProfessionType)
        {
            ArrayList list = new ArrayList();
            // Needs the Equip class table to exist, that is, at least one Equip goods must be
            // loaded, because ht is enumerated without a null check.
            Hashtable ht = GetClassGoodsList(EnumGoodsClass.Equip);
            foreach (GoodsInfo info in ht.Values)
            {
                int part = ServerUtility.HTBaseFunc.StringToInt32(info.Data1);
                int quality = ServerUtility.HTBaseFunc.StringToInt32(info.Data2);
                int pType = ServerUtility.HTBaseFunc.StringToInt32(info.Data3);
                if (equipPart == 0 || equipPart == part)
                    if (equipQuality == 0 || equipQuality == quality)
                        if (equipProfessionType == (int)GoodEquipProfessionType.ProfessionNull || equipProfessionType == pType)
                        {
                            list.Add(info);  
                        }
            }

            return list;
        }
    }
}
