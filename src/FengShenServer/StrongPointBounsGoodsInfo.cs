/*
 * Settings and state for a bonus goods item at a stronghold: weekly and daily limits, available
 * count and time, and owned point and area counts. Goods is looked up by ID on every access.
 */
using System;

namespace FengShenServer
{
    public class StrongPointBounsGoodsInfo
    {
        public GoodsInfo Goods { get { return GoodsManager.Instance.GetGoods(GoodsID); } }

        public int GoodsID = 0;
        public int GroupType = 0;
        public int Bouns = 0;
        public bool IsAvailable = false;
        public DateTime AvailableTime = Convert.ToDateTime("1900-01-01");
        public int AvailableNum = 0;
        public int WeekLimitNum = 0;
        public int DayLimitNum = 0;
        public int OwnerPointNum = 0;
        public int OwnerAreaNum = 0;
    }
}
