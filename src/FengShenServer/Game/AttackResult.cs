/*
 * Holds the outcome of one attack: hit flag, index, health and amount changes with remainders, and
 * defeat.
 */
using System;
using BattleProtocolServer;

namespace FengShenServer.Game
{
	[Serializable]
	public class AttackResult : FightSituation
	{
		public bool Attacked;
		public int Index;
		public int ChangedHealth;
		public int RemainHealth;
		public int ChangedAmount;
		public int RemainAmount;
		public bool Defeat;


	}
}
