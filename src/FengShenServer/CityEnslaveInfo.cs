/*
 * Holds the record of one captured territory: the owner's user ID, the territory ID, the feud
 * name, the capture time and the last levy time. It also keeps cached copies of the owner's and
 * the territory's display data. Each cached getter looks up the owner through
 * EmperorManager.Instance by UserID, and for territory fields it also looks up GetCity(CityID).
 * When the lookup succeeds, the getter refreshes its backing field; otherwise it returns the last
 * stored value. UserID and CityID must therefore be set before the getters can return live data.
 * CalcAddReputation is a separate static helper that turns elapsed hours and official level into
 * reputation.
 */
namespace FengShenServer
{
    /// <summary>
    /// 领地被俘获信息
    /// </summary>
    public class CityEnslaveInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID = 0;
        /// <summary>
        /// 用户名
        /// </summary>
        private string _EmperorName = "";
        public string EmperorName
        {
            get
            {
                // The emperor is looked up on every read. If no emperor matches UserID, the value
                // last set or cached is returned, which starts as an empty string.
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    _EmperorName = emperorInfo.EmperorName;
                }
                return _EmperorName;
            }
            set
            {
                _EmperorName = value;
            }
        }
        /// <summary>
        /// 性别(0:男; 1:女) 
        /// </summary>
        private int _Gender = 0;
        public int Gender
        {
            get
            {
                // Gender follows the same pattern, falling back to the stored value, which
                // defaults to 0 when no emperor is found.
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    _Gender = emperorInfo.Gender;
                }
                return _Gender;
            }
            set
            {
                _Gender = value;
            }
        }
        /// <summary>
        /// 头像
        /// </summary>
        private int _Icon = 0;
        public int Icon
        {
            get
            {
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    // This assigns through the Icon setter rather than the field, but the setter
                    // only stores into _Icon, so the fresh value is still what gets returned.
                    Icon = emperorInfo.Icon;
                }
                return _Icon;
            }
            set
            {
                _Icon = value;
            }
        }
        /// <summary>
        /// 声望
        /// </summary>
        private long _Reputation = 0;
        public long Reputation
        {
            get
            {
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    // The same setter route applies here, so _Reputation ends up holding the
                    // emperor's current reputation.
                    Reputation = emperorInfo.Reputation;
                }
                return _Reputation;
            }
            set
            {
                _Reputation = value;
            }
        }
        /// <summary>
        /// 领地ID
        /// </summary>
        public int CityID = 0;
        /// <summary>
        /// 领地名称
        /// </summary>
        private string _CityName = "";
        public string CityName
        {
            get
            {
                // Territory fields need both the emperor and the city with CityID. If either
                // lookup returns null, _CityName keeps its previous value.
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    PlayerCityInfo cityInfo = emperorInfo.GetCity(CityID);
                    if (cityInfo != null)
                    {
                        _CityName = cityInfo.CityName;
                    }
                }
                return _CityName;
            }
            set
            {
                _CityName = value;
            }
        }
        /// <summary>
        /// 坐标
        /// </summary>
        private MapPosInfo _Position = new MapPosInfo();
        public MapPosInfo Position
        {
            get
            {
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    PlayerCityInfo cityInfo = emperorInfo.GetCity(CityID);
                    if (cityInfo != null)
                    {
                        // This stores whatever cityInfo.Position returns. If the lookup fails, the
                        // MapPosInfo created with this object is returned instead.
                        _Position = cityInfo.Position;
                    }
                }
                return _Position;
            }
            set
            {
                _Position = value;
            }
        }
        /// <summary>
        /// 官衔等级
        /// </summary>
        private int _OfficialLevel = 0;
        public int OfficialLevel
        {
            get
            {
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    PlayerCityInfo cityInfo = emperorInfo.GetCity(CityID);
                    if (cityInfo != null)
                    {
                        // The official level is read from the city's BaseInfo, not from the
                        // emperor.
                        OfficialLevel = cityInfo.BaseInfo.OfficialLevel;
                    }
                }
                return _OfficialLevel;
            }
            set
            {
                _OfficialLevel = value;
            }
        }
        /// <summary>
        /// 人口
        /// </summary>
        private int _Population = 0;
        public int Population
        {
            get
            {
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(UserID);
                if (emperorInfo != null)
                {
                    PlayerCityInfo cityInfo = emperorInfo.GetCity(CityID);
                    if (cityInfo != null)
                    {
                        // The explicit cast narrows BaseInfo.Population to fit this int field.
                        Population = (int)cityInfo.BaseInfo.Population;
                    }
                }
                return _Population;
            }
            set
            {
                _Population = value;
            }
        }
        /// <summary>
        /// 所属封国名
        /// </summary>
        public string FeudName = "";
        /// <summary>
        /// 被俘获时间 
        /// </summary>
        public System.DateTime EnslaveTime = System.Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// 最后一次征税时间
        /// </summary>
        public System.DateTime LastLevyTime = System.Convert.ToDateTime("1900-01-01");

        /// <summary>
        /// 计算当前值得领地交付声望值
        /// </summary>
        public static int CalcAddReputation(System.DateTime dtCalcTime, System.DateTime dtEnslaveTime, int officialLevel)
        {
            // The cast to int truncates TotalHours, so partial hours don't count; for example, 5.9
            // elapsed hours becomes 5.
            int hours = (int)(dtCalcTime - dtEnslaveTime).TotalHours;
            // A calculation time earlier than the capture time would give negative hours. Clamping
            // to zero keeps the result at zero in that case.
            if (hours < 0) hours = 0;
            // With officialLevel 3 and 5 whole hours, the result is 3 * 10 * 5 = 150 reputation.
            return officialLevel * 10 * hours;
        }
    }
}
