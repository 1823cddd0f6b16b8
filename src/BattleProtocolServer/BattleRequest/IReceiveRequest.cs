/*
 * Receives battle requests from players. Each names a position string, attacks, magic and cancels
 * add an int index, and every call carries the caller's session ID.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace BattleProtocolServer.BattleRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
        /// <summary>
        /// BeforeCall returns an object. AfterCall takes an object state plus the same session ID,
        /// MethodInfo and argument array.
        /// </summary>
        object BeforeCall(short sessionID, System.Reflection.MethodInfo method, params object[] arguments);
        void AfterCall(short sessionID, object state, System.Reflection.MethodInfo method, params object[] arguments);

        void OnEnterBattleField(string Position, short sessionID);

        void OnForcingAttack(string Position, int Index, short sessionID);

        void OnChooseMagic(string Position, int Index, short sessionID);

        void OnTrunRoundOver(string Position, short sessionID);

        void OnDuelEnd(string Position, short sessionID);

        void OnLeaveBattleField(string Position, short sessionID);

        void OnCancelNextAttack(string Position, int Index, short sessionID);

    }
}
