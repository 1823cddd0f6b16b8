/*
 * Records one completed sale. Init takes the buyer ID and a Merchandise, copies its fields into a
 * new object owned by the log, and stamps the current time. Because the log keeps a copy,
 * reassigning fields on the caller's Merchandise afterwards does not change the log.
 */
using System;

namespace FengShenServer.Bourse
{
    public class BourseLog
    {
        public Merchandise merchandiseInfo;
        public int purchaser;
        public DateTime saleTime;

        /// <summary>
        /// merchandiseInfo is cleared before the null check, so a null source leaves it null and
        /// the method returns false.
        /// </summary>
        private bool MerchandiseCopy(Merchandise t_m)
        {
            merchandiseInfo = null;
            if (t_m != null)
            {
                merchandiseInfo = new Merchandise();
                merchandiseInfo.bourseID = t_m.bourseID;
                merchandiseInfo.type = t_m.type;
                merchandiseInfo.goodsID = t_m.goodsID;
                merchandiseInfo.generalName = t_m.generalName;
                merchandiseInfo.name = t_m.name;
                merchandiseInfo.bargainor = t_m.bargainor;
                merchandiseInfo.guildBuy = t_m.guildBuy;
                merchandiseInfo.num = t_m.num;
                merchandiseInfo.money = t_m.money;
                merchandiseInfo.showTime = t_m.showTime;
                merchandiseInfo.waitTime = t_m.waitTime;
                merchandiseInfo.tax = t_m.tax;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// On null input this returns false without touching purchaser or saleTime; on success, all
        /// three fields are set.
        /// </summary>
        public bool Init(int t_purchaser, Merchandise t_m)
        {
            if (t_m == null)
                return false;

            bool err = MerchandiseCopy(t_m);
            if (err == false)
                return false;

            purchaser = t_purchaser;
            // DateTime.Now gives local server time, not UTC.
            saleTime = DateTime.Now;
            return true;
        }

    }
}
