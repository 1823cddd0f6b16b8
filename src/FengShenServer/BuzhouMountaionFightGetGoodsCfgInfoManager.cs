/*
 * Stores drop-goods configuration in a three-level dictionary keyed by config class, then by
 * floor, then by floor again. It returns the entry for a floor either under a caller-chosen class
 * or, for the normal lookup, under class 1 on weekends with class 0 otherwise. Init must be given
 * the table before any lookup. A later row with the same class and floor replaces the earlier one.
 */
using System.Collections.Generic;
using System.Data;
using ServerUtility;


namespace FengShenServer
{
    public class BuzhouMountaionFightGetGoodsCfgInfoManager
    {
        /// <summary>
        /// 存放BuzhouMountaionFightGetGoodsCfgInfo的对象的列表
        /// 部墅山配置表 部州山功能数据库的科技掉落物品表
        /// CfgClass -> buzhouMountainFloor -> buzhouMountainFloor -> BuZhouMountainFightGetGoodsCfgInfo
        /// </summary>
        private Dictionary<int, Dictionary<int, Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo>>> _cfgbuzhouList
            = new Dictionary<int, Dictionary<int, Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo>>>();

        /// <summary>
        /// BuzhouMountaionFightGetGoodsCfgInfoManager 的唯一实例
        /// </summary>
        private static BuzhouMountaionFightGetGoodsCfgInfoManager _instance = new BuzhouMountaionFightGetGoodsCfgInfoManager();

        /// <summary>
        /// 获取唯一实例
        /// </summary>
        public static BuzhouMountaionFightGetGoodsCfgInfoManager Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// 初始化一些对象和数据
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool Init(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    BuZhouMountainFightGetGoodsCfgInfo item = new BuZhouMountainFightGetGoodsCfgInfo();
                    item.CfgClass = HTBaseFunc.NullToInt(dt.Rows[i]["CfgClass"]);
                    item.buzhouMountainFloor = HTBaseFunc.NullToInt(dt.Rows[i]["buzhouMountainFloor"]);
                    item.goodsId = HTBaseFunc.NullToInt(dt.Rows[i]["goodsId"]);
                    // Rows are added in table order, and the innermost key equals the floor, so
                    // only the last row for each class and floor pair is kept.
                    if (!AddItem2(item))
                    {
                        SvLogger.Error("BuzhouMountaionFightGetGoodsCfgInfoManager Init Fail : Info define error, buzhoushanfloor = {0}.", item.buzhouMountainFloor);
                        return false;
                    }
                }
                return true;
            }
            else
            {
                SvLogger.Error("BuzhouMountaionFightGetGoodsCfgInfoManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }


        public bool AddItem2(BuZhouMountainFightGetGoodsCfgInfo info)
        {
            // Gets or creates the per-class dictionary, then the per-floor dictionary, so missing
            // levels are created on first use.
            Dictionary<int, Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo>> Dengjipaiming = null;
            if (_cfgbuzhouList.ContainsKey(info.CfgClass))
            {
                Dengjipaiming = _cfgbuzhouList[info.CfgClass];
            }
            else
            {
                Dengjipaiming = new Dictionary<int, Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo>>();
                _cfgbuzhouList[info.CfgClass] = Dengjipaiming;
            }

            //存buzhouFloor,buzhouFloorDic
            Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo> buzhouFloorDic = null;
            if (Dengjipaiming.ContainsKey(info.buzhouMountainFloor))
                buzhouFloorDic = Dengjipaiming[info.buzhouMountainFloor];
            else
            {
                buzhouFloorDic = new Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo>();
                Dengjipaiming[info.buzhouMountainFloor] = buzhouFloorDic;
            }

            //存buzhouFloor,info
            buzhouFloorDic[info.buzhouMountainFloor] = info;
            return true;
        }
        /// <summary>
        /// 普通随机获取物品
        /// </summary>
        /// <param name="buzhouMoutaionFloor"></param>
        /// <param name="isWeekEnd"></param>
        /// <returns></returns>
        public BuZhouMountainFightGetGoodsCfgInfo GetNormalItem2(int buzhouMoutaionFloor, bool isWeekEnd)
        {
            //表中有0
            Dictionary<int, Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo>> floorList = null;
            // Weekend lookups prefer class 1, and class 0 is used when class 1 is absent or it is
            // not a weekend. If class 1 exists but lacks the floor, the result is null and class 0
            // is not tried. Example: weekend, floor 7, class 1 holds floors 1–5 → null.
            if (isWeekEnd && _cfgbuzhouList.ContainsKey(1)) floorList = _cfgbuzhouList[1];
            if (floorList == null && _cfgbuzhouList.ContainsKey(0)) floorList = _cfgbuzhouList[0];
            if (floorList != null && floorList.ContainsKey(buzhouMoutaionFloor))
            {
                Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo> Dengjipaiming = floorList[buzhouMoutaionFloor];
                if (Dengjipaiming != null)
                    if (Dengjipaiming.ContainsKey(buzhouMoutaionFloor)) return Dengjipaiming[buzhouMoutaionFloor];
                    else if (Dengjipaiming.ContainsKey(0)) return Dengjipaiming[0];
                    else return null;
                else return null;
            }
            else
                return null;
        }
        /// <summary>
        /// 返回指定配置类别的掉落物品
        /// </summary>
        /// <param name="cfgClass"></param>
        /// <param name="buzhouMoutaionFloor"></param>
        /// <returns></returns>
        public BuZhouMountainFightGetGoodsCfgInfo GetSpecialItem2(int cfgClass, int buzhouMoutaionFloor)
        {
            Dictionary<int, Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo>> floorList = null;
            // Unlike GetNormalItem2 there is no fallback class, so an unknown class or an unknown
            // floor returns null.
            if (_cfgbuzhouList.ContainsKey(cfgClass)) floorList = _cfgbuzhouList[cfgClass];
            if (floorList == null || !floorList.ContainsKey(buzhouMoutaionFloor)) return null;
            Dictionary<int, BuZhouMountainFightGetGoodsCfgInfo> Dengjipaiming = floorList[buzhouMoutaionFloor];
            if (Dengjipaiming != null)
                if (Dengjipaiming.ContainsKey(buzhouMoutaionFloor)) return Dengjipaiming[buzhouMoutaionFloor];
                else if (Dengjipaiming.ContainsKey(0)) return Dengjipaiming[0];
                else return null;
            else return null;
        }



    }
}
