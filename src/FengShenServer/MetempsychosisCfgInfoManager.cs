/*
 * Stores rows of three double values keyed by UseType and GeneralLevel, loaded from a DataTable,
 * and finds a row by that pair.
 */
using System.Data;

using ServerUtility;

namespace FengShenServer
{    
    public class MetempsychosisCfgInfoManager
    {
        /// <summary>
        /// Fixed capacity of 100 slots; _cfgNum counts the filled slots, and only those are
        /// searched.
        /// </summary>
        private MetempsychosisCfgInfo[] _cfgList = new MetempsychosisCfgInfo[100];
        private int _cfgNum = 0;

        static private MetempsychosisCfgInfoManager _instance = new MetempsychosisCfgInfoManager();
        public static MetempsychosisCfgInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Each call appends after the rows already stored, since _cfgNum is not reset. A table
        /// with zero rows returns true, and a null table logs and returns false.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (null != dt)            
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    _cfgList[_cfgNum] = new MetempsychosisCfgInfo();
                    _cfgList[_cfgNum].UseType = HTBaseFunc.NullToInt(dt.Rows[i]["UseType"]);
                    _cfgList[_cfgNum].GeneralLevel = HTBaseFunc.NullToInt(dt.Rows[i]["GeneralLevel"]);
                    _cfgList[_cfgNum].Data1 = HTBaseFunc.NullToDouble(dt.Rows[i]["Data1"]);
                    _cfgList[_cfgNum].Data2 = HTBaseFunc.NullToDouble(dt.Rows[i]["Data2"]);
                    _cfgList[_cfgNum].Data3 = HTBaseFunc.NullToDouble(dt.Rows[i]["Data3"]);

                    _cfgNum++;
                }

                return true;
            }

            SvLogger.Error("MetempsychosisCfgInfoManager Init Fail : Cannot init with empty datatable.");
            return false;
        }

        /// <summary>
        /// Linear scan of the filled slots; the first row matching both values wins, and null means
        /// no match.
        /// </summary>
        public MetempsychosisCfgInfo GetItem(int userType, int generalLevel)
        {
            for (int i = 0; i < _cfgNum; ++i)
            {
                if (_cfgList[i].UseType == userType && _cfgList[i].GeneralLevel == generalLevel)
                    return _cfgList[i];
            }

            return null;
        }
    }
}
