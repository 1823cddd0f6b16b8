/*
 * Keeps running per-area tallies of map fields, updated one field at a time through CalcAreaInfo.
 * Each Hashtable serves as a set keyed by field position or emperor name with empty-string values,
 * so repeated calls for the same field never count it twice. A private position-to-name table
 * remembers which emperor held each field, so an emperor leaves the gender lists only when his
 * last field in the area changes. EmperorNum and CrowdRate are computed from these sets on each
 * read, and GetPointOpenTime schedules the area's strong points from configuration.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    public struct MapPosInfo
    {
        public int X;
        public int Y;

        public MapPosInfo(int x, int y)
        {
            X = x;
            Y = y;
        }
    };

    //地区对应的平原, 城镇, 皇帝列表
    public class FieldAreaInfo
    {
        //区域id
        public string Area = "";
        //该区域坐标范围
        public int MinX = 0;
        public int MaxX = 0;
        public int MinY = 0;
        public int MaxY = 0;
        //皇帝数
        public int EmperorNum { get { return (MaleEmperorList.Count + FemaleEmperorList.Count); } }
        //繁盛度
        public int CrowdRate { get { return FlatList.Count == 0 ? 0 : (int)((double)CityList.Count * 100.0 / FlatList.Count); } }

        //该区域皇帝列表
        public Hashtable MaleEmperorList = new Hashtable();
        public Hashtable FemaleEmperorList = new Hashtable();
        //平原列表
        public Hashtable FlatList = new Hashtable();
        //所有城市列表
        public Hashtable CityList = new Hashtable();
        //有名气的城市列表
        public Hashtable FamousCityList = new Hashtable();
        //要塞
        public Hashtable StrongPointList = new Hashtable();
        //各地块上的皇帝名
        private Hashtable _emperorFieldList = new Hashtable();

        /// <summary>
        /// Call this whenever a field of this area changes. It reads the name stored for the
        /// field's position before overwriting it, then updates every set for that single field.
        /// Strong points are only ever added here, never removed.
        /// </summary>
        public void CalcAreaInfo(MapFieldInfo field)
        {
            // The name the field carried before this update.
            string oldName = (string)_emperorFieldList[field.MapPos];
            //有皇帝
            if (field.EmperorName != "")
            {
                _emperorFieldList[field.MapPos] = field.EmperorName;
                bool has_male = MaleEmperorList.Contains(field.EmperorName);
                bool has_female = FemaleEmperorList.Contains(field.EmperorName);
                // Gender 0 files a name under the female list and any other value under the male
                // list. A known emperor whose gender changed is moved across, and one already
                // listed under the same gender is left as is.
                if (has_male && field.EmperorGender == 0)
                {
                    MaleEmperorList.Remove(field.EmperorName);
                    FemaleEmperorList.Add(field.EmperorName, "");
                }
                else if (has_female && field.EmperorGender == 1)
                {
                    FemaleEmperorList.Remove(field.EmperorName);
                    MaleEmperorList.Add(field.EmperorName, "");
                }
                else if (!has_male && !has_female)
                {
                    if (field.EmperorGender == 0)
                    {
                        FemaleEmperorList.Add(field.EmperorName, "");
                    }
                    else
                    {
                        MaleEmperorList.Add(field.EmperorName, "");
                    }
                }
            }
            else
            {
                // A field without an emperor forgets its former holder, so the check below can
                // release that name.
                _emperorFieldList.Remove(field.MapPos);
            }
            // A former emperor leaves the lists once no field of the area carries his name.
            if (oldName != null && oldName != field.EmperorName && !_emperorFieldList.ContainsValue(oldName))
            {
                // Example: emperor A holds two fields. When one is taken by B, ContainsValue still
                // finds A on the other field, so A stays listed. Once the second field also
                // changes, A is removed from both lists.
                MaleEmperorList.Remove(oldName);
                FemaleEmperorList.Remove(oldName);
            }
           
            //平原
            if (field.FieldType == EnumMapFieldType.Flat)
            { 
                // The membership check is needed because Hashtable.Add throws on a duplicate key,
                // which would happen on any repeat update of the same field.
                if( FlatList.Contains(field.MapPos) == false )
                FlatList.Add(field.MapPos, "");
            }
            else
            {
                FlatList.Remove(field.MapPos);
            }

            //城池
            if (field.HasBuildCity && field.CityName != "")
            {
                if (CityList.Contains(field.MapPos) == false)
                    CityList.Add(field.MapPos, "");
                
                // A city counts as famous only while CityType is above zero. A downgraded city
                // leaves the famous set but stays in CityList.
                if (field.CityType > 0)
                {
                    if (FamousCityList.Contains(field.MapPos) == false)
                        FamousCityList.Add(field.MapPos, "");
                }
                else
                    FamousCityList.Remove(field.MapPos);
            }
            else
            {
                CityList.Remove(field.MapPos);
                FamousCityList.Remove(field.MapPos);
            }

            //要塞
            if (field.PointID > 0)
            {
                if (StrongPointList.Contains(field.MapPos) == false)
                    StrongPointList.Add(field.MapPos, "");
            }
        }

        public DateTime GetPointOpenTime()
        {
            // The default time doubles as the not-open result for both early returns below.
            DateTime default_time = Convert.ToDateTime("1900-01-01");

            // 第一个要塞的开启时间
            DateTime first_point_time = ConfigInfo.Instance.PointFirstOpenDate;
            if (first_point_time <= default_time)
                return default_time;

            StrongPointOpenAreaCfg cfg = StrongPointManager.Instance.GetStrongPointOpenAreaCfg(Area);
            if (cfg == null)
                return default_time;

            // The area opens a whole number of weeks after the first strong point. For example, an
            // AreaOpenWeeks of 3 gives a time 21 days later.
            DateTime point_time = first_point_time.AddDays(7 * cfg.AreaOpenWeeks);
            return point_time;
        }
    }
}
