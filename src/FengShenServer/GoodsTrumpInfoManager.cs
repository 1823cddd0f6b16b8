/*
 * Builds a process-wide lookup of trump definitions from one data table, keyed by TrumpID. Init
 * copies each row's columns into a GoodsTrumpInfo and registers it through AddItem; GetItem then
 * serves definitions by ID. The copied columns include the consume and effect expression strings.
 */
using System;
using ServerUtility;
using System.Data;

namespace FengShenServer
{
    public class GoodsTrumpInfoManager
    {
        /// <summary>
        /// Maps TrumpID to GoodsTrumpInfo; AddItem keeps the keys unique.
        /// </summary>
        private System.Collections.Hashtable _trumpList = new System.Collections.Hashtable();
        private static GoodsTrumpInfoManager _instance = new GoodsTrumpInfoManager();
        public static GoodsTrumpInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A null table is logged and returns false. The first duplicate TrumpID stops loading and
        /// returns false, while the rows before it stay registered. A second call with the same
        /// data therefore fails on its first row.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    GoodsTrumpInfo trump = new GoodsTrumpInfo();

                    trump.TrumpID = HTBaseFunc.NullToInt(dt.Rows[i]["TrumpID"]);
                    trump.TrumpDescribe = HTBaseFunc.NullToStr(dt.Rows[i]["TrumpDescribe"]);
                    trump.Pri = HTBaseFunc.NullToInt(dt.Rows[i]["Pri"]);
                    trump.Specific = HTBaseFunc.NullToInt(dt.Rows[i]["Specific"]);
                    trump.ConsumeType = HTBaseFunc.NullToInt(dt.Rows[i]["ConsumeType"]);
                    trump.ConsumeBaseNum = HTBaseFunc.NullToInt(dt.Rows[i]["ConsumeBaseNum"]);
                    // Expression columns are kept as text; nothing here evaluates them.
                    trump.ConsumeExpression = HTBaseFunc.NullToStr(dt.Rows[i]["ConsumeExpression"]);
                    trump.ActObject1 = HTBaseFunc.NullToInt(dt.Rows[i]["ActObject1"]);
                    trump.EffectParamBaseNum1 = HTBaseFunc.NullToInt(dt.Rows[i]["EffectParamBaseNum1"]);
                    trump.EffectParamExpression1 = HTBaseFunc.NullToStr(dt.Rows[i]["EffectParamExpression1"]);
                    trump.ActObject2 = HTBaseFunc.NullToInt(dt.Rows[i]["ActObject2"]);
                    trump.EffectParamBaseNum2 = HTBaseFunc.NullToInt(dt.Rows[i]["EffectParamBaseNum2"]);
                    trump.EffectParamExpression2 = HTBaseFunc.NullToStr(dt.Rows[i]["EffectParamExpression2"]);

                    if (!AddItem(trump))
                    {
                        SvLogger.Error("GoodsTrumpInfoManager Init Fail : Info define error, TrumpID = {0}.",
                            trump.TrumpID);
                        return false;
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("GoodsTrumpInfoManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// Refuses an ID that is already present: it returns false and leaves the stored entry
        /// unchanged.
        /// </summary>
        public bool AddItem(GoodsTrumpInfo item)
        {
            if (_trumpList.Contains(item.TrumpID))
                return false;

            _trumpList.Add(item.TrumpID, item);

            return true;
        }

        /// <summary>
        /// Returns null for an ID that was never registered.
        /// </summary>
        public GoodsTrumpInfo GetItem(int trumpID)
        {
            if (_trumpList.Contains(trumpID))
                return (GoodsTrumpInfo)(_trumpList[trumpID]);
            return null;
        }
    }

}
