/*
 * Holds per-opponent fight timestamps and untyped node lists for two separate fight kinds, all set
 * at construction.
 */
using System;
using System.Collections;

namespace FengShenServer.InfoDefine
{
	/// <summary>
	/// 停留在帮会关卡中对手的信息
	/// </summary>
	class FightObjectInfo
	{
		public DateTime LevelLastFightTime = DateTime.Now;
		public DateTime BounsLastFightTime = DateTime.Now;
		public ArrayList LevelGeneralNodeList = new ArrayList();
		public ArrayList BounsGeneralNodeList = new ArrayList();
	}
}
