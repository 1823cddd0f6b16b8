using System;

namespace FengShenServer.Game
{
    // 施放魔法的结果
    [Serializable]
    public class CastResult : FightSituation
    {
        // 魔法编号
        public int MagicId;

        // 目标位置，战局外面可用DualteRow(int)换算行
        public int Target1;
        public int Target2;

        // 第 0 或 1 层的魔法效果，任何一层不存在，则设为-1
        public int Effect1;
        public int Effect2;

        // 魔法数值，如果 Effect1 == -1, 则 Value1 == -1; 如果Effect2 == -1, 
        // 则 Value2 == -1
        public int Value1;
        /// <summary>
        /// These values reach clients through CastInfo. UsedMana and RemainMana below are not part
        /// of that copy.
        /// </summary>
        public int Value2;

        // 消耗的魔法值
        public int UsedMana;

        // 剩余的魔法值
        public int RemainMana;
        
        // 魔法优先级
        public int Precedence;
    }
}
