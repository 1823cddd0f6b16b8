using System;
using System.Collections.Generic;
using System.Text;
using ServerUtility;
using BattleProtocolServer;
using FengShenServer;

namespace FengShenServer.Game
{
    /// <summary>
    /// One running fight, as FightManager keeps it in BattleFields and forwards the players'
    /// battle requests to it.
    /// </summary>
    public interface IBattleField
    {
        bool Enable { get; set; }

        void Init(int attackControlUserID, object attackArmy, int defenceControlUserID, object defenceArmy);

        void UserEnter(int userID);

        void UserLeave(int userID);

        void ChooseTeam(int userID, int index);

        void CancelChooseTeam(string position, int userID, int index);

        void ChooseMagic(int userID, int index, int immune);

        void Ready(int userID);

        void Duel(int userID);

        void End();

        int GetTargetCityID();
    }

    /// <summary>
    /// 战场: the attacker's and the defender's BattleArray fighting round by round.
    /// Each round has a ready phase (the controlling players choose the next team and the
    /// stratagem, then confirm with Ready) and a duel phase (the server computes the round,
    /// sends DuelPhase, and the players confirm the end of the animation with Duel). A side is
    /// waited for only while its player is in the field; a phase also ends when its timer runs
    /// out, so a fight nobody watches runs to its end by itself. The fight ends when one side has
    /// no standing team or after MaxRound rounds (a draw); the result goes to the armies'
    /// FightResult (1 win, 2 lost, 3 draw, each from its own side) and the army's fight-over
    /// handler gets the report.
    /// </summary>
    public class BattleField : IBattleField
    {
        private const int MaxRound = 30;            // 最大回合数, then the fight is a draw
        private const int ReadyTimeout = 30000;     // 准备回合超时(毫秒) while a player controls a side, and for the first round
        private const int DuelTimeout = 20000;      // 交锋回合超时(毫秒) while a player controls a side
        private const int AutoTimeout = 1000;       // 无人操作时每个阶段的间隔(毫秒)

        private FengShenServer.ArmyInfo _attackArmy;
        private FengShenServer.ArmyInfo _defendArmy;
        private int _attackUserID;
        private int _defendUserID;
        private BattleArray _attack;
        private BattleArray _defend;

        private bool _enable;
        private BattlePhase _phase;
        private int _round;
        private long _timerID = -1;
        private int _targetCityID;
        private bool _isCityBattle;

        private BattleLog _log = new BattleLog();
        private List<AttackAction> _actions = new List<AttackAction>();
        private List<ReboundLog> _rebounds = new List<ReboundLog>();
        private List<int> _users = new List<int>();     // 进入战场的玩家

        public bool Enable
        {
            get { return _enable; }
            set { _enable = value; }
        }

        public int RoundNumber
        {
            get { return _round; }
        }

        #region 初始化
        public void Init(int attackControlUserID, object attackArmy, int defenceControlUserID, object defenceArmy)
        {
            _attackUserID = attackControlUserID;
            _defendUserID = defenceControlUserID;
            _attackArmy = (FengShenServer.ArmyInfo)attackArmy;
            _defendArmy = (FengShenServer.ArmyInfo)defenceArmy;

            // 城池战: the attacker's target field holds a built city.
            MapFieldInfo field = MapManager.Instance.GetField(_attackArmy.TargetPos);
            _targetCityID = (field != null && field.HasBuildCity) ? field.CityID : 0;
            _isCityBattle = _targetCityID > 0;

            // A side without any standing team loses at the first round; the arrays stay null.
            try
            {
                _attack = new BattleArray(BattleType.Attack, _attackArmy, this, _attackUserID);
            }
            catch (ApplicationException)
            {
                _attack = null;
            }
            try
            {
                _defend = new BattleArray(BattleType.Defend, _defendArmy, this, _defendUserID);
            }
            catch (ApplicationException)
            {
                _defend = null;
            }

            _enable = true;
            _round = 0;
            // The first ready phase always gives the players the full time to enter.
            _phase = BattlePhase.Ready;
            _timerID = SortedParamTimer.GetInstance().AddTimer(OnPhaseTimeout, (long)ReadyTimeout);

            SvLogger.Debug("BattleField Init : AttackArmyID = {0}, AttackUserID = {1}, DefendArmyID = {2}, DefendUserID = {3}, TargetCityID = {4}.",
                _attackArmy.ArmyID, _attackUserID, _defendArmy.ArmyID, _defendUserID, _targetCityID);
        }
        #endregion

        #region 玩家请求
        public void UserEnter(int userID)
        {
            if (!_enable)
                return;

            if (!_users.Contains(userID))
                _users.Add(userID);
            BattleArray side = GetSide(userID);
            if (side != null)
                side.Control();

            PlayerInfo p = PlayerManager.Instance.GetPlayer(userID);
            if (p != null)
                FengShenNetwork.Instance.SvSendMsg(p.SessionID, GetBattleFieldInfo());
        }

        public void UserLeave(int userID)
        {
            _users.Remove(userID);
            BattleArray side = GetSide(userID);
            if (side != null && _enable)
            {
                side.LoseControl();
                // The phase may have been waiting for this player only.
                CheckPhase();
            }
        }

        // 选择下回合出战的队伍
        public void ChooseTeam(int userID, int index)
        {
            BattleArray side = GetSide(userID);
            if (!_enable || side == null)
                return;

            side.SetNextTeam(index);
            PlayerInfo p = PlayerManager.Instance.GetPlayer(userID);
            if (p != null)
                FengShenNetwork.Instance.SvSendMsg(p.SessionID, BattleProtocolServer.BattleCallback.SendCallback.ForcingAttackCallback(NextFightIndex(_attack), NextFightIndex(_defend)));
        }

        // 取消下回合攻击
        public void CancelChooseTeam(string position, int userID, int index)
        {
            PlayerInfo p = PlayerManager.Instance.GetPlayer(userID);
            BattleArray side = GetSide(userID);
            if (!_enable || side == null)
            {
                if (p != null)
                    FengShenNetwork.Instance.SvSendMsg(p.SessionID, BattleProtocolServer.BattleCallback.SendCallback.CancelNextAttackFail(position, index, EnumErrorCode.ERROR_FIGHT_NOT_EXIST));
                return;
            }

            side.ResetTeamIndex();
            if (p != null)
                FengShenNetwork.Instance.SvSendMsg(p.SessionID, BattleProtocolServer.BattleCallback.SendCallback.CancelNextAttackOK(position, index));
        }

        // 选择法术; immune 1: the target city's theurgy blocks this player's stratagems
        public void ChooseMagic(int userID, int index, int immune)
        {
            BattleArray side = GetSide(userID);
            if (!_enable || side == null)
                return;

            side.MainTeam.CurrentMagicIndex = index;
            int succ = (immune == 0 && side.MainTeam.CurrentMagicIndex == index) ? 1 : 0;
            PlayerInfo p = PlayerManager.Instance.GetPlayer(userID);
            if (p != null)
                FengShenNetwork.Instance.SvSendMsg(p.SessionID, BattleProtocolServer.BattleCallback.SendCallback.MagicChanged((int)side.Type, side.MainIndex, succ));
        }

        // 回合行动完毕
        public void Ready(int userID)
        {
            BattleArray side = GetSide(userID);
            if (!_enable || side == null || _phase != BattlePhase.Ready)
                return;

            side.Ready();
            Broadcast(BattleProtocolServer.BattleCallback.SendCallback.UserReady((int)side.Type));
            CheckPhase();
        }

        // 交锋动画结束
        public void Duel(int userID)
        {
            BattleArray side = GetSide(userID);
            if (!_enable || side == null || _phase != BattlePhase.Duel)
                return;

            side.Duel();
            CheckPhase();
        }

        public void End()
        {
            if (!_enable)
                return;
            Finish();
        }

        public int GetTargetCityID()
        {
            return _targetCityID;
        }
        #endregion

        #region 战斗日志(BattleArray / BattleTeam)
        public void LogAction(object action)
        {
            if (action is AttackAction)
                _actions.Add((AttackAction)action);
            else if (action is IEnumerable<AttackAction>)
                _actions.AddRange((IEnumerable<AttackAction>)action);
        }

        public void LogRebound(ReboundLog rebound)
        {
            _rebounds.Add(rebound);
        }

        // A main team changed: both sides face a new opponent, so their forcing effects fire again.
        public void NewForcing()
        {
            if (_attack != null)
                _attack.NewForcing();
            if (_defend != null)
                _defend.NewForcing();
        }
        #endregion

        #region 回合流程
        private BattleArray GetSide(int userID)
        {
            if (userID == 0)
                return null;
            if (userID == _attackUserID)
                return _attack;
            if (userID == _defendUserID)
                return _defend;
            return null;
        }

        private bool IsControlled(BattleArray side)
        {
            return side != null && side.IsControl;
        }

        private bool SideDone(BattleArray side)
        {
            if (!IsControlled(side))
                return true;
            return _phase == BattlePhase.Ready ? side.IsReady : side.IsDuel;
        }

        private void CheckPhase()
        {
            if (_enable && SideDone(_attack) && SideDone(_defend))
                Advance();
        }

        private void OnPhaseTimeout(int times, long elapsed, long timerID, object param)
        {
            if (timerID != _timerID || !_enable)
                return;
            _timerID = -1;
            Advance();
        }

        private void KillPhaseTimer()
        {
            if (_timerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(_timerID);
                _timerID = -1;
            }
        }

        private void SetPhaseTimer(int timeout)
        {
            int wait = (IsControlled(_attack) || IsControlled(_defend)) ? timeout : AutoTimeout;
            _timerID = SortedParamTimer.GetInstance().AddTimer(OnPhaseTimeout, (long)wait);
        }

        private void Advance()
        {
            KillPhaseTimer();
            if (_phase == BattlePhase.Ready)
                RunDuel();
            else
                StartReady();
        }

        // 准备回合
        private void StartReady()
        {
            _phase = BattlePhase.Ready;
            Broadcast(BattleProtocolServer.BattleCallback.SendCallback.ReadyPhase(_round + 1));
            SetPhaseTimer(ReadyTimeout);
        }

        // 交锋回合: one round of stratagems and attacks
        private void RunDuel()
        {
            if (_attack == null || _defend == null || _attack.IsDestroy || _defend.IsDestroy)
            {
                Finish();
                return;
            }

            _phase = BattlePhase.Duel;
            _round++;
            _log.AddRound(_round);
            _actions.Clear();
            _rebounds.Clear();
            FightContext.Current.IsCityBattle = _isCityBattle;
            FightContext.Current.FightLog = new AttackAction();

            // The team chosen in the ready phase takes over while the main team may be relieved.
            SwitchTeam(_attack);
            SwitchTeam(_defend);

            _attack.NewRound(_defend);
            _defend.NewRound(_attack);

            // 施放兵书: the higher stratagem precedence casts first
            int attackPrecedence = _attack.MainTeam.Precedence;
            int defendPrecedence = _defend.MainTeam.Precedence;
            CastResult attackCast;
            CastResult defendCast;
            if (_attack >= _defend)
            {
                attackCast = _attack.UseMagic(_defend);
                defendCast = _defend.UseMagic(_attack);
            }
            else
            {
                defendCast = _defend.UseMagic(_attack);
                attackCast = _attack.UseMagic(_defend);
            }
            attackCast.Precedence = attackPrecedence;
            defendCast.Precedence = defendPrecedence;

            // 攻击: both sides strike with their team as it stood before the exchange
            _attack.PrepareAttack();
            _defend.PrepareAttack();
            AttackResult onDefend = _attack.Attack(_defend);
            AttackResult onAttack = _defend.Attack(_attack);

            _attack.ClearAllEffects();
            _defend.ClearAllEffects();

            BattleRound round = _log.GetRound(_round);
            foreach (AttackAction action in _actions)
                action.Effects = action.EffectList.ToArray();
            round.Actions = _actions.ToArray();
            round.Rebounds = _rebounds.ToArray();

            DuelInfo attackInfo = ToDuelInfo(_attack, onAttack, attackCast);
            DuelInfo defendInfo = ToDuelInfo(_defend, onDefend, defendCast);
            Broadcast(BattleProtocolServer.BattleCallback.SendCallback.DuelPhase(_round, attackInfo, defendInfo,
                _attack.MainIndex, _defend.MainIndex, _attack.MainTeam.CurrentMagicIndex, _defend.MainTeam.CurrentMagicIndex,
                _log.ToString(_round)));

            if (_attack.IsDestroy || _defend.IsDestroy || _round >= MaxRound)
                Finish();
            else
                SetPhaseTimer(DuelTimeout);
        }

        private void SwitchTeam(BattleArray side)
        {
            // A main team beaten in the last round (by a stratagem or a rebound, or an NPC side
            // that does not switch at once) is replaced first, by the chosen or the first
            // standing team.
            if (side.MainTeam.IsDefeated)
            {
                side.NextTeam();
                return;
            }
            int next = side.NextIndex2;
            if (next < 0)
                return;
            side.MainIndex = next;
            if (side.MainIndex == next)
                side.ResetTeamIndex();
        }

        private int NextFightIndex(BattleArray side)
        {
            if (side == null)
                return -1;
            int next = side.NextIndex2;
            return next >= 0 ? next : side.MainIndex;
        }

        // 一方的交锋信息: the hit it took and the stratagem it cast
        private DuelInfo ToDuelInfo(BattleArray side, AttackResult hit, CastResult cast)
        {
            DuelInfo info = new DuelInfo();
            Convertor.ResultConvertor(hit, ref info);
            if (!hit.Attacked)
            {
                info.Index = side.MainIndex;
                info.RemainHealth = side.MainTeam.HeroHealth;
                info.RemainAmount = side.MainTeam.ArmyAmount;
                info.Defeat = side.MainTeam.IsDefeated ? 1 : 0;
            }
            info.ChangedMana = cast.UsedMana;
            info.RemainMana = cast.RemainMana;

            info.Cast = new CastInfo();
            info.Cast.MagicId = cast.MagicId;
            info.Cast.Target1 = cast.Target1;
            info.Cast.Target2 = cast.Target2;
            // A layer that was not applied is sent as -1.
            info.Cast.Effect1 = cast.Target1 != 0 ? cast.Effect1 : -1;
            info.Cast.Value1 = cast.Target1 != 0 ? cast.Value1 : -1;
            info.Cast.Effect2 = cast.Target2 != 0 ? cast.Effect2 : -1;
            info.Cast.Value2 = cast.Target2 != 0 ? cast.Value2 : -1;
            info.Cast.Precedence = cast.Precedence;
            return info;
        }
        #endregion

        #region 战斗结束
        private void Finish()
        {
            _enable = false;
            KillPhaseTimer();

            bool attackLost = _attack == null || _attack.IsDestroy;
            bool defendLost = _defend == null || _defend.IsDestroy;
            int attackResult = (!attackLost && defendLost) ? 1 : ((attackLost && !defendLost) ? 2 : 3);
            int defendResult = attackResult == 1 ? 2 : (attackResult == 2 ? 1 : 3);
            _attackArmy.FightResult = attackResult;
            _defendArmy.FightResult = defendResult;

            string winner = "";
            if (attackResult == 1)
                winner = SideName(_attackArmy, _attack);
            else if (attackResult == 2)
                winner = SideName(_defendArmy, _defend);

            foreach (int userID in _users)
            {
                PlayerInfo p = PlayerManager.Instance.GetPlayer(userID);
                if (p != null)
                    FengShenNetwork.Instance.SvSendMsg(p.SessionID, BattleProtocolServer.BattleCallback.SendCallback.BattleEnd(userID == _defendUserID ? defendResult : attackResult, winner));
            }
            _users.Clear();

            string report = _log.ToString();
            SvLogger.Debug("BattleField End : AttackArmyID = {0}, DefendArmyID = {1}, Round = {2}, Result = {3}.",
                _attackArmy.ArmyID, _defendArmy.ArmyID, _round, attackResult);

            // The field is already disabled here, so the handler may start the next fight of
            // the same army under the same field name.
            // 插旗滩头: guild team armies (a point's NPC army too) report to their single battle.
            GuildTeam guildTeam = _attackArmy.GuildTeam != null ? _attackArmy.GuildTeam : _defendArmy.GuildTeam;
            if (guildTeam != null && guildTeam.BigGuild.SingleBattle != null)
                guildTeam.BigGuild.SingleBattle.EndBattle(attackResult, report);
            else if (_attackArmy.City != null)
                _attackArmy.City.Emperor.ArmyFightOver(_attackArmy, _defendArmy, report);
        }

        private string SideName(FengShenServer.ArmyInfo army, BattleArray side)
        {
            if (army.City != null)
                return army.City.Emperor.EmperorName;
            if (army.GuildTeam != null && army.GuildTeam.GuildInfo != null)
                return army.GuildTeam.GuildInfo.Name;
            if (side != null)
                return side.MainTeam.Hero.ShowName;
            return "";
        }
        #endregion

        #region 消息
        private void Broadcast(byte[] msg)
        {
            foreach (int userID in _users)
            {
                PlayerInfo p = PlayerManager.Instance.GetPlayer(userID);
                if (p != null)
                    FengShenNetwork.Instance.SvSendMsg(p.SessionID, msg);
            }
        }

        private TeamInfoList GetTeams(BattleArray side)
        {
            TeamInfoList list = new TeamInfoList();
            if (side != null)
            {
                foreach (BattleTeam team in side._array)
                    list.Add((TeamInfo)team);
            }
            return list;
        }

        // 初始化战场信息: the sides, the phase and the rounds fought so far
        private byte[] GetBattleFieldInfo()
        {
            bool pvp = _attack != null && _defend != null && !_attack.IsNPC && !_defend.IsNPC;
            int timeout = _timerID >= 0 ? SortedParamTimer.GetInstance().GetTimerTime(_timerID) : 0;

            BattleByteStream bytes = new BattleByteStream();
            foreach (byte b in Encoding.UTF8.GetBytes(_log.ToString()))
                bytes.Add(b);

            // Scene: -1 for a city, else the field type.
            MapFieldInfo field = MapManager.Instance.GetField(_attackArmy.TargetPos);
            int fieldInfo = (field == null || field.HasBuildCity) ? -1 : (int)field.FieldType;

            int elflandID = 0;
            bool isBzm = _attackArmy.IsInBuZhouMountainManager || _defendArmy.IsInBuZhouMountainManager;
            if (_attackArmy.Task == EnumArmyTask.Explore && !isBzm)
            {
                ElflandInfo elfland = ElflandManager.Instance.GetElflandInfo(_defendArmy.MapPos);
                if (elfland != null)
                    elflandID = elfland.ElflandID;
            }

            return BattleProtocolServer.BattleCallback.SendCallback.InitBattleFeildInfo(pvp ? 0 : 1, (int)_phase, _round, MaxRound,
                timeout, ReadyTimeout, GetTeams(_attack), GetTeams(_defend),
                _attack != null ? _attack.MainIndex : -1, _defend != null ? _defend.MainIndex : -1,
                false, bytes, fieldInfo, elflandID, isBzm, false, 0);
        }
        #endregion
    }
}
