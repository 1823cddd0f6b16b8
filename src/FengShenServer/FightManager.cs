/*
 * Routes battle actions from client sessions to live battlefields and keeps a separate table of
 * FightInfo records by fight id. Battlefields live in a BattleFields collection keyed by the
 * string from GetFieldName, which is the attacking army's ID. InitFight builds a field through
 * BFLoader and adds it. EndFight calls End on it, and DestroyFight removes it. Each On* handler
 * finds the player by session and returns silently if there is none. It then looks up the field by
 * the client-sent Position, forwards the action if the field exists, and writes a PVE operation
 * log entry whether or not a field was found.
 */
using System;
using System.Net.Sockets;
using System.Web;
using System.Reflection;
using System.Collections;


using FengShenServer;
using FengShenServer.Game;
using BattleProtocolServer;
using BattleProtocolServer.BattleRequest;
using BattleProtocolServer.BattleCallback;
using VirtualWorld;
using VirtualWorld.SocketFramework;

namespace FengShenServer
{
    public class FightManager: Singleton<FightManager>, IReceiveRequest
    {
        /// <summary>
        /// Builds "attackID_defenceID_time" with the time from FengShenNetwork formatted to
        /// milliseconds, then returns the string's hash. Two different keys can still hash to the
        /// same int.
        /// </summary>
        private int GenFightID(string attackArmyID, string defenceArmyID)
        {
            string time = FengShenNetwork.Instance.GetTime(0).ToString("yyyyMMddHHmmssfff");
            string keyStr = attackArmyID.ToString() + "_" + defenceArmyID + "_" + time;

            return keyStr.GetHashCode();
        }

        /// <summary>
        /// Returns false and keeps the existing entry when the id is already present. Checking
        /// Contains first keeps Hashtable.Add from throwing on a duplicate key.
        /// </summary>
        public bool AddFight(FightInfo fight)
        {
            if (_fightList.Contains(fight.FightID))
                return false;

            _fightList.Add(fight.FightID, fight);
            return true;
        }

        /// <summary>
        /// Hashtable.Remove does nothing for an id that is not present.
        /// </summary>
        public void RemoveFight(int fightID)
        {
            _fightList.Remove(fightID);
        }

        /// <summary>
        /// For an id that is not present, the Hashtable indexer returns null before the cast.
        /// </summary>
        public FightInfo GetFight(int fightID)
        {
            return (FightInfo)_fightList[fightID];
        }

        /// <summary>
        /// defenceId is ignored, so the key depends only on the attacking army. InitFight, EndFight
        /// and DestroyFight reach the same field only when given the same attack army.
        /// </summary>
        public String GetFieldName(String attackId, String defenceId)
        {
            return attackId;
        }

        // 战斗初始化
        public bool InitFight(int attackControlUserID, ArmyInfo attackArmy, int defenceControlUserID, ArmyInfo defenceArmy)
        {
            String Position = GetFieldName(attackArmy.ArmyID, defenceArmy.ArmyID);
            // Returns true no matter what AddField does with a key that is already present.
            fields.AddField(Position, BFLoader.GetBattleField(attackControlUserID, attackArmy, defenceControlUserID, defenceArmy));
            return true;
        }

        public void DestroyFight(String aid, String did)
        {
            // Uses the same key rule as InitFight, so passing the defender's id first would target
            // a different field.
            String Position = GetFieldName(aid, did);
            fields.RemoveField(Position);
        }

        // 战斗结束
        public void EndFight(ArmyInfo attackArmy, ArmyInfo defenceArmy)
        {
            String Position = GetFieldName(attackArmy.ArmyID, defenceArmy.ArmyID);
            IBattleField field = fields.GetField(Position);
            // When no field exists this does nothing. End does not remove the field; only
            // DestroyFight does.
            if (field != null)
            {
                field.End();
            }
        }

        // 玩家进入战场
        public void OnEnterBattleField(String Position, short sessionID)
        {
            // An unknown session returns here, before any log entry is written.
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            // When the field is missing, only this handler sends the client an error. The leave,
            // attack, magic, ready, duel and cancel handlers ignore a missing field.
            IBattleField field = fields.GetField(Position);
            if (field != null)
            {
                field.UserEnter(p.UserID);
            }
            else
            {
                //该战场不存在
                FengShenNetwork.Instance.SvSendMsg((UInt16)sessionID, BattleProtocolServer.BattleCallback.SendCallback.BattleError(EnumErrorCode.ERROR_FIGHT_NOT_EXIST));
            }

            // The log entry is written even when the error was sent because the field did not
            // exist.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (byte)OperationLogSecondClass.PVE, "EnterBattleField", DateTime.Now);
        }

        // 玩家离开战场
        public void OnLeaveBattleField(String Position, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            IBattleField field = fields.GetField(Position);
            if (field != null)
            {
                field.UserLeave(p.UserID);
            }

            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (byte)OperationLogSecondClass.PVE, "LeaveBattleField", DateTime.Now);
        }

        // 强制攻击
        public void OnForcingAttack(String Position, int Index, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            IBattleField field = fields.GetField(Position);
            if (field != null)
            {
                field.ChooseTeam(p.UserID, Index);
            }
            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (byte)OperationLogSecondClass.PVE, "ForcingAttack", DateTime.Now);
        }

        // 选择法术
        public void OnChooseMagic(String Position, int Index, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            // The field is fetched here but only null-checked after the army scan below, so the
            // scan runs even for a missing field.
            IBattleField field = fields.GetField(Position);

            ArmyInfo Army = null;
            Hashtable EmperorCityList = null;
            if (p.Emperor != null)
                EmperorCityList = p.Emperor.CityList;

            // Set to true when any army returned for the player's cities has an ArmyID equal to
            // Position, the field key. The loop does not stop at the first match and overwrites
            // Army on each city.
            bool isOwnerBZ = false;
            if (EmperorCityList != null)
            {
                foreach (PlayerCityInfo city in p.Emperor.CityList.Values)
                {
                    Army = ArmyManager.Instance.GetArmyExploreBuZhouMountain(p.Emperor, 1, city);
                    if (Army != null)
                    {
                        if (Army.ArmyID == Position)
                            isOwnerBZ = true;
                    }
                }
            }

            if (field != null)
            {
                // 天书效果(免疫牧野法术)///////////////////////////////
                int TargetCityID = field.GetTargetCityID();  //城池战和干掉守护城才会有 nnn cityID
                // A target city id of 0 skips the effect check and forwards the player's Index
                // unchanged, with a last argument of 0.
                if (TargetCityID == 0)
                {
                    field.ChooseMagic(p.UserID, Index, 0);
                }
                else
                {
                    // When effect 68 on the target city returns 1, a caster without a matching
                    // army has Index forced to 0 and a last argument of 1. For example, a city id
                    // of 5, an effect of 1 and isOwnerBZ false gives ChooseMagic(uid, 0, 1).
                    if (TheurgyManager.Instance.GetTheurgyEffect(68, TargetCityID) == 1)
                    {
                        //如果是牧野而且放法术的人不是牧野上的
                        if (isOwnerBZ == false)
                        {
                            Index = 0;
                            field.ChooseMagic(p.UserID, Index, 1);
                        }
                        else
                        {
                            field.ChooseMagic(p.UserID, Index, 0);
                        } 
                    }
                    else
                    {
                        field.ChooseMagic(p.UserID, Index, 0);
                    }
                }
                //////////////////////////////////////////////////////
            }

            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (byte)OperationLogSecondClass.PVE, "ChooseMagic", DateTime.Now);
        }

        // 回合行动完毕
        public void OnTrunRoundOver(String Position, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            IBattleField field = fields.GetField(Position);
            if (field != null)
            {
                field.Ready(p.UserID);
            }
            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (byte)OperationLogSecondClass.PVE, "TrunRoundOver", DateTime.Now);
        }

        // 单挑结束（异常时）
        public void OnDuelEnd(String Position, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            IBattleField field = fields.GetField(Position);
            if (field != null)
            {
                field.Duel(p.UserID);
            }
            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (byte)OperationLogSecondClass.PVE, "DuelEnd", DateTime.Now);
        }

        // 取消下回合攻击（自动战斗被打断）
        public void OnCancelNextAttack(String Position, int Index, short sessionID)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(sessionID);
            if (p == null)
                return;

            IBattleField field = fields.GetField(Position);
            if (field != null)
            {
                // Unlike the other forwarding calls, CancelChooseTeam also receives the Position
                // key.
                field.CancelChooseTeam(Position, p.UserID, Index);
            }
            Singleton<StatDataAccess>.Instance.SaveOperationLog(p.UserID, (byte)OperationLogSecondClass.PVE, "CancelNextAttack", DateTime.Now);
        }

        /// <summary>
        /// Maps FightID to FightInfo. It is a non-generic Hashtable, so GetFight has to cast, and
        /// AddFight guards against duplicate keys.
        /// </summary>
        private Hashtable _fightList = new Hashtable();

        /// <summary>
        /// Keyed by the string from GetFieldName, which is the attacking army's ID.
        /// </summary>
        private BattleFields fields = new BattleFields();
    }
}
