/*
 * Holds one soldier type's total, injured and fled counts for a city, and can copy itself onto
 * another city object for saving.
 */
namespace FengShenServer
{
    public class CitySoldierInfo
    {
        public PlayerCityInfo City = null;
        public SoldierInfo SoldierItem = null;
        public int Num = 0;
        public int InjuredNum = 0;
        public int FleeNum = 0;

        /// <summary>
        /// Builds a new object tied to cityCopy instead of City. SoldierItem and the three counts
        /// are assigned as they stand.
        /// </summary>
        public CitySoldierInfo DbSaveClone(PlayerCityInfo cityCopy)
        {
            return new CitySoldierInfo
            {
                City = cityCopy,
                SoldierItem = this.SoldierItem,
                Num = this.Num,
                InjuredNum = this.InjuredNum,
                FleeNum = this.FleeNum
            };
        }
    }
}
