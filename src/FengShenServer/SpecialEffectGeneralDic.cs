/*
 * Sums stat bonuses that apply to a general, by name, for a given soldier type and effect type.
 * Init groups the table's rows into two dictionaries keyed by the Flage text. Rows with Type 0 go
 * under the show name and rows with any other Type under the famous name. GetEffectNum scans the
 * lists under both names and adds up every matching EffectNum, so Init must have succeeded before
 * it is called.
 */
using System;
using System.Collections;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    public class SpecialEffectGeneralDic
    {
        //Key为通过猴子特化的武将名字
        private Hashtable _generalNameDic = null;

        //key为通过铸造特化的武将名字
        private Hashtable _generalFamousNameDic = null;

        private static SpecialEffectGeneralDic _instance = new SpecialEffectGeneralDic();
        public static SpecialEffectGeneralDic Instance
        {
            get { return _instance; }
        }
        //属性加成
        public bool Init(DataTable dt)
        {
            // A null table returns false and leaves any earlier dictionaries in place. Otherwise
            // both dictionaries are replaced, discarding earlier data.
            if (dt == null)
                return false;
            _generalNameDic = new Hashtable();
            _generalFamousNameDic = new Hashtable();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                SpecialEffectGeneralInfo info = new SpecialEffectGeneralInfo();
                // Numeric columns go through int.Parse on their text, so an empty, null or
                // non-numeric cell throws instead of defaulting.
                info.Type = int.Parse(dt.Rows[i]["Type"].ToString());
                info.Flage = dt.Rows[i]["Flage"].ToString();
                info.EffectType = int.Parse(dt.Rows[i]["EffectType"].ToString());
                info.EffectObject = int.Parse(dt.Rows[i]["EffectObject"].ToString());
                info.EffectNum = int.Parse(dt.Rows[i]["EffectNum"].ToString());
                info.EffectKind = int.Parse(dt.Rows[i]["EffectKind"].ToString());

                ArrayList temp;
                // Rows sharing a Flage accumulate in one list in table order; no duplicate check
                // is made.
                if (info.Type == 0)
                {
                    if (!_generalNameDic.ContainsKey(info.Flage))
                    {
                        temp = new ArrayList();
                        temp.Add(info);
                        _generalNameDic.Add(info.Flage, temp);
                    }
                    else
                    {
                        temp = (ArrayList)(_generalNameDic[info.Flage]);
                        temp.Add(info);
                        _generalNameDic[info.Flage] = temp;
                    }
                }
                else
                {
                    if (!_generalFamousNameDic.ContainsKey(info.Flage))
                    {
                        temp = new ArrayList();
                        temp.Add(info);
                        _generalFamousNameDic.Add(info.Flage, temp);
                    }
                    else
                    {
                        temp = (ArrayList)(_generalFamousNameDic[info.Flage]);
                        temp.Add(info);
                        _generalFamousNameDic[info.Flage] = temp;
                    }
                }
            }
            return true;
        }

        //EffectKind为0表示兵种为绝对兵种,1表示绝对兵种附属
        public int GetEffectNum(string p_ShowName, string p_FamousName, int p_SoldierID, int p_EffectType)
        {
            // Both names must be non-null, because Hashtable.ContainsKey throws on a null key. A
            // name missing from its dictionary simply adds nothing.
            int result = 0;

            if (_generalNameDic.ContainsKey(p_ShowName))
            {
                ArrayList tArray = (ArrayList)(_generalNameDic[p_ShowName]);
                for (int i = 0; i < tArray.Count; i++)
                {
                    SpecialEffectGeneralInfo tInfor = (SpecialEffectGeneralInfo)(tArray[i]);
                    // EffectKind 0 matches the full soldier ID, and any other kind compares
                    // against its last decimal digit. For example, take soldier 1203 with effect
                    // type 2. An entry with EffectKind 1, EffectObject 3 and EffectType 2 adds its
                    // EffectNum, while an entry with EffectKind 0 would need EffectObject 1203.
                    if (tInfor.EffectKind == 0)
                    {
                        if (tInfor.EffectObject == p_SoldierID && tInfor.EffectType == p_EffectType)
                        {
                            result += tInfor.EffectNum;
                        }
                    }
                    else
                    {
                        // For a negative ID the remainder is negative (-13 % 10 is -3), so it can
                        // only match a negative EffectObject.
                        int tSoldierKind = p_SoldierID % 10;
                        if (tInfor.EffectObject == tSoldierKind && tInfor.EffectType == p_EffectType)
                        {
                            result += tInfor.EffectNum;
                        }
                    }
                }
            }


            // A general with entries in both dictionaries receives the sum of both lists; with no
            // match anywhere the result is 0.
            if (_generalFamousNameDic.ContainsKey(p_FamousName))
            {
                ArrayList tArray = (ArrayList)(_generalFamousNameDic[p_FamousName]);
                for (int i = 0; i < tArray.Count; i++)
                {
                    SpecialEffectGeneralInfo tInfor = (SpecialEffectGeneralInfo)(tArray[i]);
                    if (tInfor.EffectKind == 0)
                    {
                        if (tInfor.EffectObject == p_SoldierID && tInfor.EffectType == p_EffectType)
                        {
                            result += tInfor.EffectNum;
                        }
                    }
                    else
                    {
                        int tSoldierKind = p_SoldierID % 10;
                        if (tInfor.EffectObject == tSoldierKind && tInfor.EffectType == p_EffectType)
                        {
                            result += tInfor.EffectNum;
                        }
                    }
                }
            }
            return result;
        }

    }
}
