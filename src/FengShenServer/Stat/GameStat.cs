/*
 * Counts logins, new characters and total characters per flag in memory, and queues per-player
 * win, draw and lose updates for field and city looting and conquest. Once a minute, Save writes a
 * fresh per-flag count of active players and the two character tables to the stat database. Start
 * must be called once to begin the timer; each run calls Save and then schedules itself again. All
 * database work is pushed to DbAccessPool.LongOperationDbAccess instead of running on the caller.
 */
using System;
using System.Collections.Generic;
using FengShenServer;
using FengShenServer.Game;
using Action = FengShenServer.Game.Action;

namespace FengShenServer.Stat {
    public class GameStat : Singleton<GameStat> {
        private const char Delimiter='@';
        private const string Calvilia = "Calvilia";
        private Dictionary<string, int> loginTable = new Dictionary<string, int>();
        private Dictionary<string, int> newcharTable = new Dictionary<string, int>();
        private Dictionary<string, int> totalcharTable = new Dictionary<string, int>();

        string GetFlag(string loginname, string password) {
            if (loginname.Length > password.Length + 1 && ServerUtility.HTBaseFunc.RightStr(loginname, password.Length + 1) == (Delimiter + password))
                return password;
            return Calvilia;
        }

        public void LoginStat(string loginname, string password) {
            // Exceptions, such as a null name or password reaching GetFlag, are swallowed so a
            // stats failure does not reach the caller.
            try {
                string flag = GetFlag(loginname, password);
                int count = 0;
                // TryGetValue leaves count at 0 for a new flag, so the first login stores 1.
                loginTable.TryGetValue(flag, out count);
                loginTable[flag] = (count + 1);
            }
            catch {
            }
        }
        public void LogoutStat(string loginname, string password) {
            try {
                string flag = GetFlag(loginname, password);
                int count = 0;
                loginTable.TryGetValue(flag, out count);
                // A count is never taken below zero, so a logout with no matching login leaves the
                // flag at 0 or absent.
                if (count > 0) {
                    loginTable[flag] = (count - 1);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Builds a fresh per-flag count from PlayerManager's active list on each call; a player
        /// whose flag cannot be computed is skipped without stopping the loop.
        /// </summary>
        Dictionary<string, int> ActiveStat() {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            List<PlayerInfo> list = PlayerManager.Instance.GetActiveList();
            foreach (PlayerInfo pi in list) {
                try {
                    string flag = GetFlag(pi.LoginName, pi.Password);
                    int count = 0;
                    dict.TryGetValue(flag, out count);
                    dict[flag] = (count + 1);
                }
                catch {
                }
            }
            return dict;
        }

        public void NewCharStat(string loginname, string password) {
            try {
                string flag = GetFlag(loginname, password);
                int count = 0;
                newcharTable.TryGetValue(flag, out count);
                newcharTable[flag] = (count + 1);
            }
            catch {
            }
        }
        public void TotalCharStat(string loginname, string password) {
            try {
                string flag = GetFlag(loginname, password);
                int count = 0;
                totalcharTable.TryGetValue(flag, out count);
                totalcharTable[flag] = (count + 1);
            }
            catch {
            }
        }

        
        /// <summary>
        /// The update is queued on the long-operation pool, so the caller does not wait on the
        /// database; the methods below follow the same pattern.
        /// </summary>
        public void LootFieldsWin(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateLootFieldsWin(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void LootFieldsDraw(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateLootFieldsDraw(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void LootFieldsLose(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateLootFieldsLose(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }

        public void LootCitiesWin(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateLootCitiesWin(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void LootCitiesDraw(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateLootCitiesDraw(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void LootCitiesLose(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateLootCitiesLose(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }

        public void ConquerFieldsWin(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateConquerFieldsWin(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void ConquerFieldsDraw(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateConquerFieldsDraw(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void ConquerFieldsLose(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateConquerFieldsLose(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }

        public void ConquerCitiesWin(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateConquerCitiesWin(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void ConquerCitiesDraw(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateConquerCitiesDraw(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void ConquerCitiesLose(int userid) {
            Action ac = new Action(delegate() {
                Singleton<StatDataAccess>.Instance.UpdateConquerCitiesLose(userid);
            });
            DbAccessPool.LongOperationDbAccess.Push(ac);
        }
        public void Start() {
            // Targets the start of the next minute: at 10:15:42 the timer is set for 10:16:00, and
            // at 10:15:00 it is also set for 10:16:00.
            DateTime date = DateTime.Now.AddMinutes(1);
            DateTime ev = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, 0);
            ServerUtility.SortedParamTimer.GetInstance().AddTimer(delegate(int id, long ina, long outa, object o) {
                Save();
                // Rescheduling from inside the callback is what keeps the save repeating every
                // minute.
                this.Start();
            }, ev);
        }
        private void Save() {
            Dictionary<string, int> dict = ActiveStat();
            foreach (var kv in dict) {
                // Copying the loop variable gives each queued closure its own pair; older C#
                // compilers reuse one foreach variable, so every closure would otherwise see the
                // last entry.
                KeyValuePair<string, int> kv1 = kv;
                Action ac = new Action(delegate() {
                    Singleton<StatDataAccess>.Instance.SaveLoginLog(kv1.Key,kv1.Value);
                });
                DbAccessPool.LongOperationDbAccess.Push(ac);
            }
            foreach (var kv in newcharTable) {
                KeyValuePair<string, int> kv1 = kv;
                Action ac = new Action(delegate() {
                    Singleton<StatDataAccess>.Instance.SaveNewCharLog(kv1.Key, kv1.Value);
                });
                DbAccessPool.LongOperationDbAccess.Push(ac);
            }
            foreach (var kv in totalcharTable) {
                KeyValuePair<string, int> kv1 = kv;
                Action ac = new Action(delegate() {
                    Singleton<StatDataAccess>.Instance.SaveTotalCharLog(kv1.Key, kv1.Value);
                });
                DbAccessPool.LongOperationDbAccess.Push(ac);
            }
            // Only the new-character table is reset, so each save writes the new characters since
            // the previous save, while totalcharTable keeps growing across saves.
            newcharTable.Clear();
        }

    }
}
