/*
 * Holds per-floor general drop rows loaded from a DataTable in one flat list, and answers queries
 * by filtering that list on floor id. Init must run before GetFallGeneralInfo returns anything.
 * Rows are only appended, so calling Init twice keeps both copies of every row.
 */
using System.Collections.Generic;
using System.Data;
using ServerUtility;



namespace FengShenServer
{
    /// <summary>
    /// 部州山掉落管理类
    /// </summary>
    public class BuZhouMountainFallgeneralinfoManager
    {
        /// <summary>
        /// 部州山掉落武将列表
        /// </summary>
        private List<BuZhouMountainFallgeneralinfo> _cfgList = new List<BuZhouMountainFallgeneralinfo>();

        /// <summary>
        /// BuZhouMountainFallgeneralinfoManager 的唯一实例
        /// </summary>
        private static BuZhouMountainFallgeneralinfoManager _instance = new BuZhouMountainFallgeneralinfoManager();

        /// <summary>
        /// 获取唯一实例
        /// </summary>
        public static BuZhouMountainFallgeneralinfoManager Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// 部州山掉落武将初始化
        /// </summary>
        /// <param name="dt">定义部州山掉落武将信息</param>
        /// <returns></returns>
        public bool Init(DataTable dt)
        {
            // A null table is accepted silently and Init still reports success, leaving the list
            // unchanged.
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    BuZhouMountainFallgeneralinfo item = new BuZhouMountainFallgeneralinfo();
                    item.floorId = HTBaseFunc.NullToInt(dt.Rows[i]["floorId"]);
                    item.generalName = HTBaseFunc.NullToStr(dt.Rows[i]["generalName"]);
                    item.Gengu = HTBaseFunc.NullToInt(dt.Rows[i]["Gengu"]);
                    item.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
                    // There is no duplicate check: two rows with the same floor and general are
                    // both kept and both returned by GetFallGeneralInfo.
                    AddFallGeneralInfo(item);
                }
            }
            return true;
        }

        /// <summary>
        /// 部州山掉落武将函数添加
        /// </summary>
        /// <param name="fallgeneralinfo"></param>
        /// <returns></returns>
        public bool AddFallGeneralInfo(BuZhouMountainFallgeneralinfo fallgeneralinfo)
        {
            _cfgList.Add(fallgeneralinfo);
            return true;
        }
        /// <summary>
        /// 获取指定层的掉落武将
        /// </summary>
        /// <param name="floorId"></param>
        /// <returns></returns>
        public List<BuZhouMountainFallgeneralinfo> GetFallGeneralInfo( int floorId)
        {
            // A new list is built on each call, so callers may add or remove entries without
            // touching the stored list, though the element objects themselves are shared. An
            // unknown floor yields an empty list, not null.
            List<BuZhouMountainFallgeneralinfo> DorpGenaral = new List<BuZhouMountainFallgeneralinfo>();
            foreach (BuZhouMountainFallgeneralinfo vari in _cfgList)
            {
                if (vari.floorId == floorId)
                {
                    DorpGenaral.Add(vari);
                }
            }
            return DorpGenaral;
        }

    }
}
