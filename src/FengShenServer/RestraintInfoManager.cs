/*
 * Stores damage-rate entries for pairs of attacker and defender IDs, loaded from one data table.
 * It uses a two-level table: attacker ID maps to an inner table of defender ID to RestraintInfo.
 * Init registers each row through AddItem and stops with false at the first repeated pair; GetItem
 * looks a pair up.
 */
using System;
using System.Data;
using System.Collections;




using ServerUtility;


namespace FengShenServer
{
    public class RestraintInfoManager
    {
        /// <summary>
        /// Outer keys are AttackerID; each value is an inner Hashtable keyed by DefenderID.
        /// </summary>
        private Hashtable _restraintList = new Hashtable();
        private static RestraintInfoManager _instance = new RestraintInfoManager();
        public static RestraintInfoManager Instance
        {
            get { return _instance; }
        }

        public bool Init(System.Data.DataTable dt)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    RestraintInfo rs = new RestraintInfo();
                    rs.AttackerID = HTBaseFunc.NullToInt(dt.Rows[i]["AttackerID"]);
                    rs.DefenderID = HTBaseFunc.NullToInt(dt.Rows[i]["DefenderID"]);
                    rs.DamageRate = HTBaseFunc.NullToInt(dt.Rows[i]["DamageRate"]);
                    if (!AddItem(rs))
                    {
                        SvLogger.Error("RestraintInfoManager Init Fail : Info define error, AttackerID = {0}, DefenderID = {1}.",
                            rs.AttackerID, rs.DefenderID);
                        return false;
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("RestraintInfoManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        public bool AddItem(RestraintInfo item)
        {
            // The inner table is created on the first entry for an attacker, so attacker 3 against
            // defenders 1 and 2 shares one inner table. Only a repeated attacker and defender pair
            // is refused.
            Hashtable hs = (Hashtable)(_restraintList[item.AttackerID]);
            if (hs == null)
            {
                hs = new Hashtable();
                _restraintList.Add(item.AttackerID, hs);
            }
            if (hs.Contains(item.DefenderID))
                return false;

            hs.Add(item.DefenderID, item);

            return true;
        }

        public RestraintInfo GetItem(int attackerID, int defenderID)
        {
            // Returns null when the attacker has no entries at all.
            Hashtable hs = (Hashtable)(_restraintList[attackerID]);
            if (hs == null)
                return null;
            return (RestraintInfo)hs[defenderID];
        }
    }
}
