/*
 * Loads NeedGenGu and MaxGenGu values per name from one table into a lookup keyed by general name,
 * which GetSpecialInfo serves.
 */
using System.Collections;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    public class SpecialGenGuGeneralDic
    {
        private Hashtable _generalDic = null;
        private static SpecialGenGuGeneralDic _instance = new SpecialGenGuGeneralDic();
        public static SpecialGenGuGeneralDic Instance
        {
            get { return _instance; }
        }

        public bool Init(DataTable dt)
        {
            if (dt == null)
                return false;

            _generalDic = new Hashtable();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                SpecialGenGuGeneralInfo sInfo = new SpecialGenGuGeneralInfo();

                sInfo.Name = dt.Rows[i]["Name"].ToString();
                sInfo.NeedInitGenGu = int.Parse(dt.Rows[i]["NeedGenGu"].ToString());
                sInfo.MaxGenGu = int.Parse(dt.Rows[i]["MaxGenGu"].ToString());

                // If GeneralManager finds the name and that general's TransformWorkTimes is 2, the
                // table's MaxGenGu is replaced by 50; otherwise the table value is kept.
                GeneralInfo gInfo = GeneralManager.Instance.GetGeneral(sInfo.Name);
                if (gInfo != null &&  gInfo.TransformWorkTimes == 2)
                {
                    sInfo.MaxGenGu = 50;
                }

                // Only the first row for a name is kept; later rows with that name are dropped and
                // Init still returns true.
                if (!_generalDic.ContainsKey(sInfo.Name))
                    _generalDic.Add(sInfo.Name, sInfo);
            }
            return true;
        }

        public SpecialGenGuGeneralInfo GetSpecialInfo(string p_ShowName)
        {
            // Before a successful Init this returns null for every name.
            if (_generalDic == null)
                return null;
            if (_generalDic.ContainsKey(p_ShowName))
                return (SpecialGenGuGeneralInfo)_generalDic[p_ShowName];
            return null;
        }

    }
}
